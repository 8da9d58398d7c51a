/*
 * Holds the settings that Practice sanitizes, edits and builds into an exam. Every edit goes
 * through With, which makes a shallow clone; since every field is a string, number or bool, a
 * changed copy never changes the original.
 */
using System;

namespace GT.Core.Typing
{
    /// <summary>The user's custom practice settings.</summary>
    public class PracticeConfig
    {
        public string Keyboard;
        public string Rules;
        public string Look;
        public string Backspace;
        public double DurationMin;
        public double TargetWpm;
        public int Limit;
        public bool OsInscript;
        public bool Helpers;
        public bool StopAtLimit;
        public bool Highlight;
        public bool WordMarks;
        public bool BlockDoubleSpace;
        public bool Sound;
        public bool Fullscreen;

        /// <summary>A copy with the change made to it.</summary>
        public PracticeConfig With(Action<PracticeConfig> change)
        {
            var next = (PracticeConfig)MemberwiseClone();
            change(next);
            return next;
        }
    }
}
