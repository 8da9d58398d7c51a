using System;
using System.Collections.Generic;
using System.Linq;
using GT.Core.Text;

namespace GT.Core.Learn
{
    /// <summary>Lesson analysis: the report of a run, its stars, and the weakest keys.</summary>
    public static class Metrics
    {
        /// <summary>A stop before a key longer than this (and than three times the usual gap) is a hesitation.</summary>
        private const double HesitationMs = 1500;

        /// <summary>
        /// The report of a run. A press is right when it gives the key wanted; speed counts right presses
        /// (5 to a word) from the first press to the last; a key's time is the gap before its right presses.
        /// </summary>
        public static LessonResult Analyze(List<Press> presses)
        {
            var result = new LessonResult();
            int right = 0, unaided = 0;
            var confusions = new Dictionary<(string, string), int>();
            var stops = new List<(string Key, double Ms)>();
            for (int i = 0; i < presses.Count; i++)
            {
                Press press = presses[i];
                bool ok = press.Got == press.Want;
                if (!result.Keys.TryGetValue(press.Want, out KeyStat key))
                    result.Keys[press.Want] = key = new KeyStat();
                string finger = LearnKeys.FingerOf(press.Want);
                if (finger != null && !result.Fingers.TryGetValue(finger, out _))
                    result.Fingers[finger] = new FingerStat();
                double? gap = i > 0 ? press.T - presses[i - 1].T : (double?)null;
                if (gap != null) result.Gaps.Add(gap.Value);
                if (ok)
                {
                    right++;
                    if (press.Help != true) unaided++;
                    key.N++;
                    if (finger != null) result.Fingers[finger].N++;
                    if (gap != null)
                    {
                        key.Ms += gap.Value;
                        key.Timed++;
                        stops.Add((press.Want, gap.Value));
                    }
                }
                else
                {
                    key.Miss++;
                    if (finger != null) result.Fingers[finger].Miss++;
                    var pair = (press.Want, press.Got);
                    confusions[pair] = confusions.TryGetValue(pair, out int n) ? n + 1 : 1;
                }
            }
            result.Seconds = presses.Count > 0 ? presses[presses.Count - 1].T / 1000 : 0;
            result.Wpm = result.Seconds > 0 ? Js.Round(right / 5.0 / (result.Seconds / 60)) : 0;
            result.Accuracy = presses.Count > 0 ? Js.Round(right * 1000.0 / presses.Count) / 10 : 0;
            result.Unaided = right > 0 ? Js.Round(unaided * 100.0 / right) : 0;
            result.Rhythm = Rhythm(result.Gaps);
            result.Confusions = confusions
                .OrderByDescending(kv => kv.Value)
                .Select(kv => (kv.Key.Item1, kv.Key.Item2, kv.Value))
                .ToList();
            double usual = Median(result.Gaps);
            result.Hesitations = stops
                .Where(s => s.Ms > HesitationMs && s.Ms > usual * 3)
                .OrderByDescending(s => s.Ms)
                .GroupBy(s => s.Key)
                .Select(g => g.First())
                .Take(5)
                .ToList();
            return result;
        }

        /// <summary>Stars of a passed run: 3 at 98% accuracy with 90% typed unaided, 2 at 95%, 1 at 90%.</summary>
        public static int Stars(double accuracy, double unaided)
        {
            if (accuracy >= 98 && unaided >= 90) return 3;
            if (accuracy >= 95) return 2;
            return accuracy >= 90 ? 1 : 0;
        }

        /// <summary>
        /// Keys (id to [right, missed, time, timed presses]) pressed at least <paramref name="n"/> times, weakest
        /// first. Weakness is the percent missed plus a point for every 100 ms the key takes beyond 400 ms.
        /// </summary>
        public static IEnumerable<WeakKey> WeakKeys(IDictionary<string, double[]> keys, int n)
        {
            return keys
                .Where(kv => kv.Key != "Space" && kv.Value[0] + kv.Value[1] >= n)
                .Select(kv =>
                {
                    double[] v = kv.Value;
                    double accuracy = v[0] * 100 / (v[0] + v[1]);
                    double ms = v.Length > 3 && v[3] > 0 ? v[2] / v[3] : 0;
                    return new WeakKey
                    {
                        Id = kv.Key,
                        Accuracy = accuracy,
                        Ms = ms,
                        Weakness = 100 - accuracy + Math.Max(0, ms - 400) / 100,
                    };
                })
                .OrderByDescending(k => k.Weakness)
                .ToList();
        }

        /// <summary>Evenness of the gaps between presses, 1 to 100; 0 when there are too few to tell.</summary>
        private static double Rhythm(List<double> gaps)
        {
            if (gaps.Count < 5) return 0;
            double mean = gaps.Average();
            if (mean <= 0) return 0;
            double spread = Math.Sqrt(gaps.Sum(g => (g - mean) * (g - mean)) / gaps.Count) / mean;
            return Math.Max(1, Js.Round(100 * (1 - Math.Min(1, spread))));
        }

        private static double Median(List<double> values)
        {
            if (values.Count == 0) return 0;
            List<double> sorted = values.OrderBy(v => v).ToList();
            return sorted[sorted.Count / 2];
        }
    }
}
