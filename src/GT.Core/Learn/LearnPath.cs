using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GT.Core.Text;

namespace GT.Core.Learn
{
    /// <summary>The learner's path through a course: done share, levels, lesson locks and placement.</summary>
    public static class LearnPath
    {
        /// <summary>The pace (WPM) a timed lesson's text is sized for, so that fast typists do not run out.</summary>
        private const double FillPace = 60;

        /// <summary>Where a placement test puts the learner: the checkpoint passed, the lesson to start at and its unit.</summary>
        public class Placement
        {
            public string Checkpoint;
            public Lesson Next;
            public int UnitNo;
        }

        /// <summary>The share (0 to 100) of the course's lessons done.</summary>
        public static double CourseDone(Course course, CourseState state)
        {
            List<Lesson> lessons = course.Units.SelectMany(u => u.Lessons).ToList();
            return Share(lessons, state);
        }

        /// <summary>The level of the current lesson; the last level once every lesson is done.</summary>
        public static int CurrentLevel(Course course, CourseState state)
        {
            IDictionary<string, string> statuses = LessonStatuses(course, state);
            Unit unit = course.Units.FirstOrDefault(u => u.Lessons.Any(l => statuses[l.Id] == "current"));
            return unit?.Level ?? course.Units[course.Units.Count - 1].Level;
        }

        public static List<(int N, double Pct)> LevelsDone(Course course, CourseState state)
        {
            return Courses.Levels
                .Select(level => (level.N, Share(course.Units.Where(u => u.Level == level.N).SelectMany(u => u.Lessons).ToList(), state)))
                .ToList();
        }

        /// <summary>
        /// Every lesson id with "done", "current" (the first open lesson not done), "open" or "locked".
        /// A lesson opens when the one before it is done; a passed checkpoint opens every lesson before it.
        /// The current lesson is the first open one past the furthest passed checkpoint, else the first open one.
        /// </summary>
        public static IDictionary<string, string> LessonStatuses(Course course, CourseState state)
        {
            List<Lesson> lessons = course.Units.SelectMany(u => u.Lessons).ToList();
            bool[] done = lessons.Select(l => Done(state, l.Id)).ToArray();
            int lastPassedTest = -1;
            for (int i = 0; i < lessons.Count; i++)
                if (done[i] && lessons[i].Kind == "test") lastPassedTest = i;

            var statuses = new Dictionary<string, string>();
            for (int i = 0; i < lessons.Count; i++)
            {
                bool open = i == 0 || done[i - 1] || i < lastPassedTest;
                statuses[lessons[i].Id] = done[i] ? "done" : open ? "open" : "locked";
            }
            Lesson current = lessons.Skip(lastPassedTest + 1).FirstOrDefault(l => statuses[l.Id] == "open")
                ?? lessons.FirstOrDefault(l => statuses[l.Id] == "open");
            if (current != null) statuses[current.Id] = "current";
            return statuses;
        }

        /// <summary>Open lessons can be started, and so can a locked checkpoint test (to test out).</summary>
        public static bool CanStart(Lesson lesson, string status)
        {
            return status != "locked" || lesson.Kind == "test";
        }

        /// <summary>The two-minute eyes-off placement test.</summary>
        public static Lesson PlacementLesson()
        {
            return new Lesson
            {
                Id = "placement",
                Kind = "test",
                Title = new[] { "Placement test", "लेवल जाँच" },
                Tip = new[]
                {
                    "Type for two minutes with no keyboard on screen. Your speed and accuracy open the lessons you already know.",
                    "स्क्रीन पर कीबोर्ड के बिना दो मिनट टाइप करें। आपकी स्पीड और शुद्धता से वे लेसन खुल जाएंगे जो आप पहले से जानते हैं।",
                },
                Blind = true,
                TimeSec = 120,
            };
        }

        public static List<string> PlacementLines(Course course)
        {
            return Courses.PlacementText(course, PlacementLesson());
        }

        /// <summary>The furthest checkpoint (not a final) whose pass rule the result meets, and where to go on.</summary>
        public static Placement PlaceFor(Course course, double wpm, double accuracy)
        {
            var placement = new Placement();
            foreach (LessonRef r in Courses.AllLessons(course))
            {
                if (r.Lesson.Kind != "test" || r.Lesson.Final) continue;
                var rule = Courses.PassRule(r.Lesson);
                if (accuracy < rule.MinAcc || wpm < rule.MinWpm) continue;
                placement.Checkpoint = r.Lesson.Id;
                placement.Next = r.Next;
            }
            if (placement.Checkpoint == null) return placement;
            Lesson start = placement.Next ?? Courses.FindLesson(course, placement.Checkpoint).Lesson;
            // Units[0] holds the intro, so "Unit k" of the map is Units[k]: UnitNo + 1 is shown.
            placement.UnitNo = course.Units.IndexOf(Courses.UnitOf(course, start)) - 1;
            return placement;
        }

        /// <summary>How many words of passage fill a timed lesson.</summary>
        public static double WordsNeeded(Lesson lesson)
        {
            return Math.Ceiling((lesson.TimeSec ?? 0) / 60 * FillPace);
        }

        /// <summary>A server passage cleaned to what the course keyboard can type, or null when too little is left.</summary>
        public static string TypeablePassage(Course course, string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            string plain = text
                .Replace('\u2018', '\'').Replace('\u2019', '\'')
                .Replace('\u201C', '"').Replace('\u201D', '"')
                .Replace('\u2013', '-').Replace('\u2014', '-')
                .Replace("\u2026", "...");
            plain = Regex.Replace(plain, @"\s+", " ").Trim();
            // Sentences the keyboard cannot type are left out whole, never cut into.
            List<string> sentences = Regex.Split(plain, @"(?<=[.?!।])\s+")
                .Where(s => LearnKeys.LineUnits(course.Keyboard, s, false) != null)
                .ToList();
            string result = string.Join(" ", sentences);
            return Js.SplitWords(result).Count >= 10 ? result : null;
        }

        private static bool Done(CourseState state, string lessonId)
        {
            return state != null && state.Stars.TryGetValue(lessonId, out int stars) && stars >= 1;
        }

        private static double Share(List<Lesson> lessons, CourseState state)
        {
            if (lessons.Count == 0) return 0;
            return Js.Round(lessons.Count(l => Done(state, l.Id)) * 100.0 / lessons.Count);
        }
    }
}
