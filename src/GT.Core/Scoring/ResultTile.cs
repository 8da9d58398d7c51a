namespace GT.Core.Scoring
{
    /// <summary>One figure on the result screen, with an optional hint and tone.</summary>
    public class ResultTile
    {
        public string Label;
        public string Value;
        public string Hint;
        public string Tone;
    }
}
