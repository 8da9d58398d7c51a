using System;
using System.Collections.Generic;
using GT.Core.Learn;

namespace GT.Core.Games
{
    /// <summary>The analysis of one game round: the key presses, the words as typed, a summary and the speed by thirds.</summary>
    public static class GameAnalysis
    {
        public static List<Press> KeyPresses(List<Press> presses)
        {
            throw new NotImplementedException();
        }

        public static List<List<Word>> TypedWords(List<Row> textRows, Cursor cursor, List<Press> presses)
        {
            throw new NotImplementedException();
        }

        public static Summary WordSummary(List<List<Word>> wordRows)
        {
            throw new NotImplementedException();
        }

        public static double[] SpeedThirds(List<Press> presses, double seconds)
        {
            throw new NotImplementedException();
        }

        /// <summary>One word of the round as typed: its text, the wrong keys pressed in it and how it went.</summary>
        public class Word
        {
            public string Text;
            public List<string> Misses;
            public bool Cut;
            public bool Left;
            public bool Slow;
            public bool Drill;
        }

        /// <summary>The counts over all words of a round.</summary>
        public class Summary
        {
            public int Words;
            public int Slipped;
            public int Left;
            public int CleanRun;
            public int Stops;
            public int Drills;
            public int DrillSlips;
        }
    }
}
