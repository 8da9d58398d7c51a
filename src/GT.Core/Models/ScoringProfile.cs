namespace GT.Core.Models
{
    /// <summary>One marking profile of an exam variant, such as a candidate category.</summary>
    public class ScoringProfile
    {
        public string Label { get; set; }
    }
}
