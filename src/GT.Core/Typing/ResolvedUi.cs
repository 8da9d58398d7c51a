using System;
using GT.Core.Models;

namespace GT.Core.Typing
{
    /// <summary>An exam's typing-screen rules, with defaults filled in.</summary>
    public class ResolvedUi
    {
        public string Backspace;
        public string Look;
        public string SoundDefault;
        public bool PaperMode;
        public bool LockSpaceAtEnd;
        public bool AllowRepeatPassage;
        public bool BlockDoubleSpace;
        public bool StopAtLimit;
        public bool HighlightCurrentWord;
        public bool WordMarks;
        public bool ShowPassage;
        public bool GreenBox;
        public bool PassageScroll;
        public bool Toolbar;
        public bool FontResize;
        public bool KeyboardBar;
        public bool LockSubmit;
        public bool SubmitAtLimit;
        public bool ShowKeystrokeCounter;
        public bool FullscreenOnStart;

        public static ResolvedUi For(ExamVariant v)
        {
            throw new NotImplementedException();
        }

        public static int WordsWithinLimit(string text, PassageSpec limit)
        {
            throw new NotImplementedException();
        }
    }
}
