using System;
using System.Collections.Generic;

namespace GT.Core.Learn
{
    /// <summary>The learner's path through a course: done share, levels, lesson locks and placement.</summary>
    public static class LearnPath
    {
        /// <summary>Where a placement test puts the learner: the checkpoint passed, the lesson to start at and its unit.</summary>
        public class Placement
        {
            public string Checkpoint;
            public Lesson Next;
            public int UnitNo;
        }

        public static double CourseDone(Course course, CourseState state)
        {
            throw new NotImplementedException();
        }

        public static int CurrentLevel(Course course, CourseState state)
        {
            throw new NotImplementedException();
        }

        public static List<(int N, double Pct)> LevelsDone(Course course, CourseState state)
        {
            throw new NotImplementedException();
        }

        public static IDictionary<string, string> LessonStatuses(Course course, CourseState state)
        {
            throw new NotImplementedException();
        }

        public static bool CanStart(Lesson lesson, string status)
        {
            throw new NotImplementedException();
        }

        public static Lesson PlacementLesson()
        {
            throw new NotImplementedException();
        }

        public static List<string> PlacementLines(Course course)
        {
            throw new NotImplementedException();
        }

        public static Placement PlaceFor(Course course, double wpm, double accuracy)
        {
            throw new NotImplementedException();
        }

        public static double WordsNeeded(Lesson lesson)
        {
            throw new NotImplementedException();
        }

        public static string TypeablePassage(Course course, string text)
        {
            throw new NotImplementedException();
        }
    }
}
