using System.Collections.Generic;

namespace GT.Core.Scoring
{
    /// <summary>Progress over a range of days: this period, the one before, and each day.</summary>
    public class TrendResult
    {
        public TrendStats Now;
        public TrendStats Before;
        public List<TrendDay> Days = new List<TrendDay>();
    }
}
