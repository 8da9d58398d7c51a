/*
 * Each rule is a nullable flag or a string, so null means the variant did not set it and a default
 * applies. A stored false is an explicit off, not a missing value.
 */
namespace GT.Core.Models
{
    /// <summary>The typing-screen rules an exam variant sets; what it leaves out takes the defaults.</summary>
    public class ScreenRules
    {
        /// <summary>
        /// These strings are stored as given with no check of their values, and null means unset
        /// here too.
        /// </summary>
        public string Backspace { get; set; }
        public string Look { get; set; }
        public string SoundDefault { get; set; }
        /// <summary>
        /// Read each flag with HasValue or ?? and its default; treating null as false would switch
        /// off any rule whose default is on.
        /// </summary>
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
}
