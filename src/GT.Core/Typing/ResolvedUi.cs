/*
 * Resolves an exam variant's nullable screen rules into plain values, with a fixed default for
 * each unset one, and counts how many passage words fit an input limit. ScreenOverrides lays a
 * candidate's changes over a Copy, so the exam's own resolved values stay as they were.
 */
using GT.Core.Models;
using GT.Core.Text;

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
            // A null variant or screen resolves to all defaults. ShowPassage, PassageScroll,
            // FontResize and KeyboardBar default to on and every other flag to off. An empty
            // backspace becomes "allowed", and an unknown look or sound becomes "standard" or
            // "off".
            var s = v?.Screen ?? new ScreenRules();
            return new ResolvedUi
            {
                Backspace = string.IsNullOrEmpty(s.Backspace) ? "allowed" : s.Backspace,
                Look = s.Look == "tcs" ? "tcs" : "standard",
                SoundDefault = s.SoundDefault == "on" ? "on" : "off",
                PaperMode = s.PaperMode ?? false,
                LockSpaceAtEnd = s.LockSpaceAtEnd ?? false,
                AllowRepeatPassage = s.AllowRepeatPassage ?? false,
                BlockDoubleSpace = s.BlockDoubleSpace ?? false,
                StopAtLimit = s.StopAtLimit ?? false,
                HighlightCurrentWord = s.HighlightCurrentWord ?? false,
                WordMarks = s.WordMarks ?? false,
                ShowPassage = s.ShowPassage ?? true,
                GreenBox = s.GreenBox ?? false,
                PassageScroll = s.PassageScroll ?? true,
                Toolbar = s.Toolbar ?? false,
                FontResize = s.FontResize ?? true,
                KeyboardBar = s.KeyboardBar ?? true,
                LockSubmit = s.LockSubmit ?? false,
                SubmitAtLimit = s.SubmitAtLimit ?? false,
                ShowKeystrokeCounter = s.ShowKeystrokeCounter ?? false,
                FullscreenOnStart = s.FullscreenOnStart ?? false,
            };
        }

        /// <summary>The number of passage words up to and including the one that reaches the limit, spaces between words counting as keystrokes.</summary>
        public static int WordsWithinLimit(string text, PassageSpec limit)
        {
            var words = Js.SplitWords(text ?? "");
            // No limit, or a size of zero or less, counts the whole passage.
            if (limit == null || limit.Size <= 0) return words.Count;
            // A word limit is capped at the passage's length.
            if (limit.Unit == "words") return System.Math.Min(limit.Size, words.Count);
            // Otherwise keystrokes are counted: each word's code points, plus one for the space
            // before every word after the first. For example, "ab cd ef" with a limit of 5 reaches
            // 2, then 2+1+2 = 5, and returns 2.
            int keys = 0;
            for (int i = 0; i < words.Count; i++)
            {
                keys += Js.CodePointCount(words[i]) + (i > 0 ? 1 : 0);
                if (keys >= limit.Size) return i + 1;
            }
            // A limit longer than the whole passage returns every word.
            return words.Count;
        }

        /// <summary>
        /// A shallow clone is enough because every field is a string or a bool.
        /// </summary>
        internal ResolvedUi Copy() => (ResolvedUi)MemberwiseClone();
    }
}
