using System;

namespace GT.Core.Scoring
{
    /// <summary>One result on a progress chart.</summary>
    public class TrendPoint
    {
        public DateTime At;
        public double Value;
        public double Accuracy;
    }
}
