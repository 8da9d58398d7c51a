using System.Collections.Generic;

namespace GT.Core.Learn
{
    /// <summary>A keyboard course: its names, layout, card text and units of lessons.</summary>
    public class Course
    {
        public string Id;
        public string Name;
        public string NameHi;
        public string Language;
        public string Keyboard;
        public string[] Blurb;
        public string Exams;
        public List<Unit> Units;
    }

    /// <summary>A unit of a course: its level, title, subtitle and lessons.</summary>
    public class Unit
    {
        public int Level;
        public string[] Title;
        public string[] Sub;
        public List<Lesson> Lessons;
    }
}
