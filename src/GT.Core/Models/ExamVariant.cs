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
        public WarmupSpec Warmup { get; set; }
    }

    /// <summary>The passage length an exam sets: a size in words or keystrokes.</summary>
    public class PassageSpec
    {
        public int Size { get; set; }
        public string Unit { get; set; }
    }

    /// <summary>The typing-screen rules an exam variant sets; a value left null takes the usual default.</summary>
    public class ScreenRules
    {
        public string Look { get; set; }
        public string Backspace { get; set; }
        public string SoundDefault { get; set; }
        public bool? PaperMode { get; set; }
        public bool? LockSpaceAtEnd { get; set; }
        public bool? AllowRepeatPassage { get; set; }
        public bool? BlockDoubleSpace { get; set; }
        public bool? StopAtLimit { get; set; }
        public bool? HighlightCurrentWord { get; set; }
        public bool? WordMarks { get; set; }
        public bool? ShowPassage { get; set; }
        public bool? GreenBox { get; set; }
        public bool? PassageScroll { get; set; }
        public bool? Toolbar { get; set; }
        public bool? FontResize { get; set; }
        public bool? KeyboardBar { get; set; }
        public bool? LockSubmit { get; set; }
        public bool? SubmitAtLimit { get; set; }
        public bool? ShowKeystrokeCounter { get; set; }
        public bool? FullscreenOnStart { get; set; }
    }

    /// <summary>The warm-up an exam variant offers before the real test: its length and passage.</summary>
    public class WarmupSpec
    {
        public double Seconds { get; set; }
        public Passage Passage { get; set; }
    }
}
