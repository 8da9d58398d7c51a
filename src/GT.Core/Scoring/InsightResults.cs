using System.Collections.Generic;

namespace GT.Core.Scoring
{
    /// <summary>The margin to spare, or what it would have taken to qualify.</summary>
    public class Needed
    {
        public bool Qualified;
        public int? Spare;
        public (int Full, int Half)? Fix;
        public (int Words, double Wpm)? More;
        public (int Words, double Wpm)? Both;
    }

    /// <summary>How much one group of mistakes cost the score.</summary>
    public class MistakeCost
    {
        public string Group;
        public int Count;
        public double Cost;
    }

    /// <summary>A wanted text and what was typed instead.</summary>
    public class SlipExample
    {
        public string Want;
        public string Got;
    }

    /// <summary>A Hindi matra or letter family the user mixed up, with examples.</summary>
    public class MatraSlip
    {
        public string Family;
        public int Count;
        public List<SlipExample> Examples = new List<SlipExample>();
    }

    /// <summary>One character edit between a wanted word and the typed one.</summary>
    public class CharEdit
    {
        public string Kind;
        public string Want;
        public string Got;
    }

    /// <summary>A character edit that happened more than once, with examples.</summary>
    public class LetterSlip
    {
        public CharEdit Edit;
        public int Count;
        public List<SlipExample> Examples = new List<SlipExample>();
    }

    /// <summary>A passage word typed wrong more than once, and the wrong forms.</summary>
    public class RepeatedWord
    {
        public string Word;
        public int Count;
        public List<string> Typed = new List<string>();
    }

    /// <summary>Mistakes in the start, middle and end thirds of the passage, with a verdict.</summary>
    public class Thirds
    {
        public List<Third> Parts = new List<Third>();
        public string Verdict;
    }

    /// <summary>The mistakes in one third of the passage.</summary>
    public class Third
    {
        public int Full;
        public int Half;
    }

    /// <summary>Speed through the test, in bars, with stalls and a verdict.</summary>
    public class SpeedOverTime
    {
        public List<SpeedBar> Bars = new List<SpeedBar>();
        public string Verdict;
        public double Change;
        public int Stalls;
        public double StallSec;
    }

    /// <summary>The speed in one stretch of the test, up to the given second.</summary>
    public class SpeedBar
    {
        public double Wpm;
        public double ToSec;
    }

    /// <summary>How the user corrected while typing, with a verdict.</summary>
    public class Correction
    {
        public string Verdict;
        public double Share;
        public double Seconds;
        public int Backspaces;
        public int Wrong;
    }
}
