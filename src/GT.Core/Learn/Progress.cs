using System;
using System.Collections.Generic;

namespace GT.Core.Learn
{
    /// <summary>Learn progress math: India dates, streaks, XP and the updates of the saved progress.</summary>
    public static class Progress
    {
        public static string IndiaDay(DateTimeOffset? at = null)
        {
            throw new NotImplementedException();
        }

        public static int Streak(IDictionary<string, double> days, DateTimeOffset? at = null)
        {
            throw new NotImplementedException();
        }

        public static string Iso(DateTimeOffset t)
        {
            throw new NotImplementedException();
        }

        public static double TotalXp(IDictionary<string, double> days)
        {
            throw new NotImplementedException();
        }

        public static LearnProgress AddLesson(LearnProgress progress, LessonRecord record)
        {
            throw new NotImplementedException();
        }

        public static LearnProgress AddPlacement(LearnProgress progress, string course, string checkpoint)
        {
            throw new NotImplementedException();
        }

        public static LearnProgress SetCertificate(LearnProgress progress, string course, Certificate certificate, string kind)
        {
            throw new NotImplementedException();
        }
    }
}
