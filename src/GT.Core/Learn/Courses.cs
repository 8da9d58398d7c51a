using System;
using System.Collections.Generic;

namespace GT.Core.Learn
{
    /// <summary>The bundled course content: courses, levels, lesson lines, pass rules, FAQs and hand art.</summary>
    public static class Courses
    {
        public static IReadOnlyList<Course> All => throw new NotImplementedException();

        public static IReadOnlyList<Level> Levels => throw new NotImplementedException();

        public static HandArt Hands => throw new NotImplementedException();

        public static Course ById(string id)
        {
            throw new NotImplementedException();
        }

        public static int LevelOf(Unit unit)
        {
            throw new NotImplementedException();
        }

        public static int? LevelEndOf(Course course, string lessonId)
        {
            throw new NotImplementedException();
        }

        public static IEnumerable<LessonRef> AllLessons(Course course)
        {
            throw new NotImplementedException();
        }

        public static LessonRef FindLesson(Course course, string lessonId)
        {
            throw new NotImplementedException();
        }

        public static List<string> LessonLines(Course course, Lesson lesson, string seed)
        {
            throw new NotImplementedException();
        }

        public static IEnumerable<string> KeysOfPassed(Course course, Func<string, bool> passed)
        {
            throw new NotImplementedException();
        }

        public static List<string> WeakLines(Course course, List<string> weakKeys, ISet<string> pool, string seed)
        {
            throw new NotImplementedException();
        }

        public static List<string> WrapText(List<string> parts, int width)
        {
            throw new NotImplementedException();
        }

        public static (double MinAcc, double MinWpm) PassRule(Lesson lesson)
        {
            throw new NotImplementedException();
        }

        public static IEnumerable<Faq> Faqs(Course course)
        {
            throw new NotImplementedException();
        }
    }
}
