using System;

namespace GT.Core.Scoring
{
    /// <summary>One day column of a progress chart; no stats means no activity that day.</summary>
    public class TrendDay
    {
        public DateTime Date;
        public TrendStats Stats;
    }
}
