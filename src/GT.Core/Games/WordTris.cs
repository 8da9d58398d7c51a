using System;
using System.Collections.Generic;

namespace GT.Core.Games
{
    /// <summary>The state of one WordTris round: the stack, the falling words and the locked word.</summary>
    public class WordTrisState
    {
        public double T;
        public int Level;
        public int Boost;
        public int Points;
        public int Cleared;
        public int Streak;
        public int BestStreak;
        public int Keys;
        public int Wrong;
        public int? Lock;
        public int Typed;
        public List<Block> Stack;
        public List<Block> Falling;
    }

    /// <summary>One word tile in the WordTris pit.</summary>
    public class Block
    {
        public int Id;
        public string Word;
        public int Hue;
        public double X;
        public double Y;
    }

    /// <summary>One entry of a WordTris deck.</summary>
    public class Card
    {
        public string Word;

        public static Card Of(string word)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>Something that happened in a WordTris round: a lock, a letter, a clear, a landing, a slip, a level or the end.</summary>
    public class WordTrisEvent
    {
        public string Kind;
        public int Typed;
        public int Streak;
        public int? Id;
        public int Level;
        public int Points;
    }
}
