using System.Collections.Generic;

namespace GT.Core.Models
{
    /// <summary>One variant of an exam: its language, time, keyboards, passage size and marking.</summary>
    public class ExamVariant
    {
        public string Id { get; set; }
        public string Label { get; set; }
        public string Language { get; set; }
        public List<string> Keyboards { get; set; }
        public double DurationSec { get; set; }
        public double TargetWpm { get; set; }
        public List<ScoringProfile> Profiles { get; set; }
        public PassageSpec Passage { get; set; }
        public string SpeedBasis { get; set; }
        public object Custom { get; set; }
        public ScreenRules Screen { get; set; }
        public double? WarmupSec { get; set; }
    }

    /// <summary>The passage length an exam sets: a size in words or keystrokes.</summary>
    public class PassageSpec
    {
        public int Size { get; set; }
        public string Unit { get; set; }
    }
}
