namespace GT.Core.Models
{
    /// <summary>One marking profile of an exam variant, such as a candidate category.</summary>
    public class ScoringProfile
    {
        public string Label { get; set; }

        /// <summary>The marking rule: "net-speed" (net speed against the target), "error-limit" (also disqualified past an error percentage) or "marks" (marks out of a total).</summary>
        public string Rule { get; set; }

        /// <summary>The qualifying net speed; when not set, the variant's target.</summary>
        public double? TargetWpm { get; set; }

        /// <summary>The error percentage allowed by the "error-limit" rule.</summary>
        public double? MaxErrorPct { get; set; }

        /// <summary>The marks of the "marks" rule: the total, the net speed that earns all of them, and the pass mark.</summary>
        public double? MarksTotal { get; set; }

        public double? FullMarksWpm { get; set; }

        public double? PassMarks { get; set; }

        /// <summary>The official rule is not published: this is the closest known rule.</summary>
        public bool Estimated { get; set; }

        /// <summary>In Kruti Dev, a capital/small slip types another letter and counts as a full mistake.</summary>
        public bool KrutiCaseFull { get; set; }
    }
}
