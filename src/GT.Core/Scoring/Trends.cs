using System;
using System.Collections.Generic;

namespace GT.Core.Scoring
{
    /// <summary>Buckets results per day for the progress charts.</summary>
    public static class Trends
    {
        public static IEnumerable<int> Ranges => throw new NotImplementedException();

        public static DateTime Since(DateTime now)
        {
            throw new NotImplementedException();
        }

        public static TrendResult Of(List<TrendPoint> points, int days, DateTime now, bool lowerWins = false, DateTime? reach = null)
        {
            throw new NotImplementedException();
        }

        public static double AxisTop(double max)
        {
            throw new NotImplementedException();
        }

        public static double AccuracyFloor(double min)
        {
            throw new NotImplementedException();
        }
    }
}
