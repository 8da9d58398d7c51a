using System.Collections.Generic;

namespace GT.Core.Learn
{
    /// <summary>One lesson of a course: its kind, texts, keys and rules.</summary>
    public class Lesson
    {
        public string Id;
        public string Kind;
        public string[] Title;
        public string[] Tip;
        public List<string> Keys;
        public string Source;
        public double? TimeSec;
        public int? MinWords;
        public bool Blind;
        public string Pool;
        public bool Final;
        public bool Pro;

        /// <summary>A copy of this lesson under another id, with its own key list.</summary>
        public Lesson With(string id)
        {
            Lesson copy = (Lesson)MemberwiseClone();
            copy.Id = id;
            copy.Keys = Keys == null ? null : new List<string>(Keys);
            return copy;
        }
    }

    /// <summary>A lesson found in a course, with the lesson that follows it.</summary>
    public class LessonRef
    {
        public Lesson Lesson;
        public Lesson Next;
    }
}
