using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace GT.Core.Learn
{
    /// <summary>Learn progress math: India dates, streaks, XP and the updates of the saved progress.</summary>
    public static class Progress
    {
        private static readonly TimeSpan IndiaOffset = TimeSpan.FromHours(5.5);

        /// <summary>The date in India (IST) as "yyyy-MM-dd", now or at the given time.</summary>
        public static string IndiaDay(DateTimeOffset? at = null)
        {
            return (at ?? DateTimeOffset.UtcNow).ToOffset(IndiaOffset).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The run of India days in a row with XP, up to today; a day without XP yet today keeps
        /// yesterday's run going.
        /// </summary>
        public static int Streak(IDictionary<string, double> days, DateTimeOffset? at = null)
        {
            DateTimeOffset day = at ?? DateTimeOffset.UtcNow;
            if (!HasXp(days, IndiaDay(day))) day = day.AddDays(-1);
            int streak = 0;
            while (HasXp(days, IndiaDay(day)))
            {
                streak++;
                day = day.AddDays(-1);
            }
            return streak;
        }

        /// <summary>ISO 8601 in UTC with milliseconds, as JavaScript's toISOString writes it.</summary>
        public static string Iso(DateTimeOffset t)
        {
            return t.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
        }

        public static double TotalXp(IDictionary<string, double> days)
        {
            return days.Values.Sum();
        }

        /// <summary>
        /// The progress with a finished lesson added: best stars, best run (WPM, accuracy), key counts
        /// (right, missed, time, timed presses) and the lesson's XP on today's India date.
        /// </summary>
        public static LearnProgress AddLesson(LearnProgress progress, LessonRecord record)
        {
            LearnProgress next = Copy(progress);
            CourseState state = StateOf(next, record.Course);
            state.Stars[record.Lesson] = Math.Max(record.Stars, state.Stars.TryGetValue(record.Lesson, out int stars) ? stars : 0);
            if (!state.Best.TryGetValue(record.Lesson, out double[] best)
                || record.Wpm > best[0] || record.Wpm == best[0] && record.Accuracy > best[1])
                state.Best[record.Lesson] = new[] { record.Wpm, record.Accuracy };
            foreach (var kv in record.Keys ?? new Dictionary<string, KeyStat>())
            {
                double[] sums = state.Keys.TryGetValue(kv.Key, out double[] old) ? old : new double[4];
                state.Keys[kv.Key] = new[] { sums[0] + kv.Value.N, sums[1] + kv.Value.Miss, sums[2] + kv.Value.Ms, sums[3] + kv.Value.Timed };
            }
            string today = IndiaDay();
            next.Days[today] = (next.Days.TryGetValue(today, out double xp) ? xp : 0) + record.Xp;
            return next;
        }

        /// <summary>
        /// The progress with a checkpoint passed by placement: it counts as passed, which opens every
        /// lesson before it. The same instance when it was passed already.
        /// </summary>
        public static LearnProgress AddPlacement(LearnProgress progress, string course, string checkpoint)
        {
            if (progress.Courses.TryGetValue(course, out CourseState had)
                && had.Stars.TryGetValue(checkpoint, out int stars) && stars >= 1)
                return progress;
            LearnProgress next = Copy(progress);
            StateOf(next, course).Stars[checkpoint] = 1;
            return next;
        }

        /// <summary>
        /// The progress with a certificate of the kind ("cert" or "pro") set, kept unless the new one is
        /// faster (then the name given carries over). The same instance when nothing changed.
        /// </summary>
        public static LearnProgress SetCertificate(LearnProgress progress, string course, Certificate certificate, string kind)
        {
            progress.Courses.TryGetValue(course, out CourseState had);
            Certificate old = kind == "pro" ? had?.Pro : had?.Cert;
            if (old != null && old.Wpm >= certificate.Wpm) return progress;
            LearnProgress next = Copy(progress);
            CourseState state = StateOf(next, course);
            Certificate set = Copy(certificate);
            set.Name = set.Name ?? old?.Name;
            if (kind == "pro") state.Pro = set;
            else state.Cert = set;
            return next;
        }

        private static bool HasXp(IDictionary<string, double> days, string day)
        {
            return days.TryGetValue(day, out double xp) && xp > 0;
        }

        private static CourseState StateOf(LearnProgress progress, string course)
        {
            if (!progress.Courses.TryGetValue(course, out CourseState state))
                progress.Courses[course] = state = new CourseState();
            return state;
        }

        private static T Copy<T>(T value)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));
        }
    }
}
