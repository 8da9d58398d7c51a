/*
 * Carries what a TypingSession reads when it is built and while it runs: the passage and its raw
 * original, the keyboard engine, the time and typing rules, a saved state to resume from, and the
 * start, save and finish callbacks.
 */
using System;
using GT.Core.Keyboards;
using GT.Core.Models;

namespace GT.Core.Typing
{
    /// <summary>What a typing session runs with: the passage, keyboard, time, rules and the callbacks.</summary>
    public class SessionOptions
    {
        public string Text;
        public string Language;
        public KeyboardEngine Engine;
        public double DurationSec;
        public string Backspace;
        public bool LockSpaceAtEnd;
        public bool AllowRepeat;
        public bool BlockDoubleSpace;
        public int? StopAtWords;
        public string OriginalRaw;
        public bool StartOnMount;
        public bool Sound;
        public SessionState Resume;
        public Action<SessionState> OnSave;
        public Action OnStart;
        public Action<RawAttempt> OnFinish;
    }
}
