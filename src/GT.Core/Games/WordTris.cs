using System.Collections.Generic;
using System.Linq;
using GT.Core.Text;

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
        /// <summary>A wrong key was pressed since the locked word was picked.</summary>
        public bool Slipped;
        /// <summary>The pit is full.</summary>
        public bool Over;
        /// <summary>The id of the last word sent down.</summary>
        public int LastId;
        /// <summary>The play time at which the next word may come.</summary>
        public double NextAt;
    }

    /// <summary>One word tile in the WordTris pit.</summary>
    public class Block
    {
        public int Id;
        public string Word;
        public int Hue;
        public double X;
        public double Y;
        /// <summary>The deck card the word came from, with its keys.</summary>
        public Card Card;
    }

    /// <summary>One entry of a WordTris deck.</summary>
    public class Card
    {
        public string Word;
        /// <summary>One key per step: the letter on English, the key id on a Hindi keyboard.</summary>
        public List<string> Keys;
        /// <summary>For each number of steps typed, the length of the word's text done.</summary>
        public List<int> Cuts;

        /// <summary>An English word as a card: one letter per step.</summary>
        public static Card Of(string word)
        {
            var letters = Js.CodePoints(word.ToLowerInvariant()).ToList();
            var cuts = new List<int> { 0 };
            foreach (var letter in letters) cuts.Add(cuts[cuts.Count - 1] + letter.Length);
            return new Card { Word = word, Keys = letters, Cuts = cuts };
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
