using System.Collections.Generic;

namespace GT.Core.Typing
{
    /// <summary>A saved snapshot of an unfinished test, enough to resume it.</summary>
    public class SessionState
    {
        public string Typed;
        /// <summary>What each accepted key added, in order (Remington keeps keystrokes, not the text they show).</summary>
        public List<string> Units = new List<string>();
        public long ElapsedMs;
        public long PausedMs;
        public int Pauses;
        public bool Paused;
        public int KeyPresses;
        public int Backspaces;
        public int RawKeys;
        public int FurthestWord;
        public List<int> Timeline = new List<int>();
        public string StartToken;
        public long SavedAt;
    }
}
