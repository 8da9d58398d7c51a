using System.Collections.Generic;

namespace GT.Core.Typing
{
    /// <summary>A saved snapshot of an unfinished test, enough to resume it.</summary>
    public class SessionState
    {
        public string Typed;
        public long ElapsedMs;
        public long PausedMs;
        public int Pauses;
        public int KeyPresses;
        public int Backspaces;
        public List<int> Timeline = new List<int>();
        public string StartToken;
        public long SavedAt;
    }
}
