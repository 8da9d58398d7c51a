using System;

namespace GT.Core.Models
{
    /// <summary>The next official typing-test date of an exam.</summary>
    public class NextTest
    {
        public DateTime Start { get; set; }
        public DateTime? End { get; set; }
        public string Note { get; set; }
    }
}
