using System.Collections.Generic;

namespace GT.Core.Api
{
    /// <summary>The home page's selections wall: stats, selected students and reviews.</summary>
    public class Showcase
    {
        public List<ShowcaseStat> Stats { get; set; } = new List<ShowcaseStat>();
        public List<ShowcaseSelection> Selections { get; set; } = new List<ShowcaseSelection>();
        public List<ShowcaseReview> Reviews { get; set; } = new List<ShowcaseReview>();
    }

    /// <summary>One headline number of the showcase.</summary>
    public class ShowcaseStat
    {
        public string Value { get; set; }
        public string Label { get; set; }
    }

    /// <summary>One selected student of the showcase.</summary>
    public class ShowcaseSelection
    {
        public string Name { get; set; }
        public string Img { get; set; }
        public string Mark { get; set; }
        public string Exam { get; set; }
        public string Rank { get; set; }
        public string Year { get; set; }
        public string RollNo { get; set; }
        public bool Typing { get; set; }
    }

    /// <summary>One review of the showcase.</summary>
    public class ShowcaseReview
    {
        public string Text { get; set; }
        public string Name { get; set; }
        public string Exam { get; set; }
        public string Source { get; set; }
    }
}
