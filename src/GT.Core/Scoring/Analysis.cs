using System.Collections.Generic;

namespace GT.Core.Scoring
{
    /// <summary>An attempt compared with its passage: the word alignment and the counts scoring needs.</summary>
    public class Analysis
    {
        public bool KrutiRaw;
        public List<DiffOp> Ops = new List<DiffOp>();
        public int Full;
        public int Half;
        public int Backspaces;
        public int Keystrokes;
        public int ExtraSpaces;
        public double ElapsedSec;
        public double DurationSec;
    }
}
