using System;
using System.Collections.Generic;
using System.Linq;

namespace GT.Core.Scoring
{
    /// <summary>Buckets results per day for the progress charts.</summary>
    public static class Trends
    {
        private static readonly int[] RangeDays = { 7, 30, 90 };

        /// <summary>The ranges of days the charts offer.</summary>
        public static IEnumerable<int> Ranges => RangeDays;

        /// <summary>The earliest date charted: the longest range and the equal period before it, for the comparison.</summary>
        public static DateTime Since(DateTime now) => now.Date.AddDays(-(2 * RangeDays.Max() - 1));

        /// <summary>
        /// The last <paramref name="days"/> days up to today, each day's stats, and the period's stats against the
        /// equal period before it. With <paramref name="lowerWins"/> the best is the lowest value. The earlier
        /// period is left out when the history was cut short (<paramref name="reach"/>) inside it.
        /// </summary>
        public static TrendResult Of(List<TrendPoint> points, int days, DateTime now, bool lowerWins = false, DateTime? reach = null)
        {
            DateTime first = now.Date.AddDays(-(days - 1));
            DateTime before = first.AddDays(-days);
            DateTime end = now.Date.AddDays(1);
            var result = new TrendResult
            {
                Now = Stats(points.Where(p => p.At >= first && p.At < end), lowerWins),
                Before = reach.HasValue && reach.Value > before ? null : Stats(points.Where(p => p.At >= before && p.At < first), lowerWins),
            };
            for (int i = 0; i < days; i++)
            {
                DateTime date = first.AddDays(i);
                result.Days.Add(new TrendDay { Date = date, Stats = Stats(points.Where(p => p.At.Date == date), lowerWins) });
            }
            return result;
        }

        /// <summary>The top of a value axis: the next multiple of ten, at least ten.</summary>
        public static double AxisTop(double max) => Math.Max(10, Math.Ceiling(max / 10) * 10);

        /// <summary>The bottom of the accuracy axis: a multiple of ten below the lowest accuracy.</summary>
        public static double AccuracyFloor(double min) => Math.Max(0, Math.Floor((min - 1) / 10) * 10);

        private static TrendStats Stats(IEnumerable<TrendPoint> points, bool lowerWins)
        {
            var list = points.ToList();
            if (list.Count == 0) return null;
            return new TrendStats
            {
                Count = list.Count,
                Value = list.Average(p => p.Value),
                Best = lowerWins ? list.Min(p => p.Value) : list.Max(p => p.Value),
                Accuracy = list.Average(p => p.Accuracy),
            };
        }
    }
}
