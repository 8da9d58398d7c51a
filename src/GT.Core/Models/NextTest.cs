namespace GT.Core.Models
{
    /// <summary>The next official typing-test date of an exam.</summary>
    public class NextTest
    {
        public string Note { get; set; }
    }
}
