using System.Collections.Generic;

namespace GT.Core.Games
{
    /// <summary>The state of one Bubbles round.</summary>
    public class BubblesState
    {
        public string Mode;
        public double T;
        public int Level;
        public int Boost;
        public int Points;
        public int Popped;
        public int Combo;
        public int BestCombo;
        public int Lives;
        public int Wrong;
        public List<Bubble> Bubbles;
        /// <summary>The labels and keys new bubbles are drawn from.</summary>
        public List<(string Ch, string Key)> Pool;
        /// <summary>The id of the last bubble sent up.</summary>
        public int LastId;
        /// <summary>The play time at which the next bubble may come.</summary>
        public double NextAt;
    }

    /// <summary>One rising bubble: where it is, its colour, its label and the key that pops it.</summary>
    public class Bubble
    {
        public int Id;
        public double X;
        public double Y;
        public double Wob;
        public int Hue;
        public string Ch;
        public string Key;
    }

    /// <summary>Something that happened in a Bubbles round: a pop, a miss, a wrong key, a new level or the end.</summary>
    public class BubblesEvent
    {
        public string Kind;
        public double X;
        public double Y;
        public int Hue;
        public int Points;
        public int Combo;
        public int Level;
    }
}
