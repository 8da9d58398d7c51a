namespace GT.Core.Typing
{
    /// <summary>The live state of a typing session at one moment, for the screen to show.</summary>
    public class SessionView
    {
        public int Current;
        public int Words;
        public int Chars;
        public double RemainingSec;
        public bool Started;
        public bool Paused;
        public bool Finished;
        public double Wpm;
        public int Keystrokes;
        public int Backspaces;
        public int Countdown;
        public int Pauses;
    }
}
