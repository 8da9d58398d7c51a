using System;
using System.Collections.Generic;
using GT.Core.Learn;

namespace GT.Core.Games
{
    /// <summary>The A to Z game: its letter sets per language and the slowest letters of a run.</summary>
    public static class AtoZ
    {
        public static List<(string Id, string En, string Hi)> ModesFor(string language)
        {
            throw new NotImplementedException();
        }

        public static LetterSet Units(string mode, string keyboard)
        {
            throw new NotImplementedException();
        }

        public static List<(string Ch, double Sec)> Slowest(List<string> letters, List<double> doneAt)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>The letters of one A to Z set on one keyboard, and those it cannot type without Alt codes.</summary>
    public class LetterSet
    {
        public List<TextUnit> Units;
        public List<string> Missing;
    }
}
