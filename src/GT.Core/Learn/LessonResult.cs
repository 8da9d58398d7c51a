using System.Collections.Generic;

namespace GT.Core.Learn
{
    /// <summary>The report of one lesson run: speed, accuracy, rhythm and the per-key and per-finger counts.</summary>
    public class LessonResult
    {
        public double Wpm;
        public double Accuracy;
        public double Unaided;
        public double Seconds;
        public double Rhythm;
        public Dictionary<string, KeyStat> Keys;
        public Dictionary<string, FingerStat> Fingers;
        public List<(string Want, string Got, int N)> Confusions;
        public List<double> Gaps;
        public List<(string Key, double Ms)> Hesitations;

        public LessonResult()
        {
            Keys = new Dictionary<string, KeyStat>();
            Fingers = new Dictionary<string, FingerStat>();
            Confusions = new List<(string Want, string Got, int N)>();
            Gaps = new List<double>();
            Hesitations = new List<(string Key, double Ms)>();
        }
    }

    /// <summary>The counts of one key in a run: right, missed, and the timed presses with their total time.</summary>
    public class KeyStat
    {
        public int N;
        public int Miss;
        public double Ms;
        public int Timed;
    }

    /// <summary>The counts of one finger: right and missed presses.</summary>
    public class FingerStat
    {
        public int N;
        public int Miss;
    }

    /// <summary>A key ranked by weakness, with its accuracy and average time.</summary>
    public class WeakKey
    {
        public string Id;
        public double Weakness;
        public double Accuracy;
        public double Ms;
    }
}
