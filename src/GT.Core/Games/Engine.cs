using System;
using System.Collections.Generic;
using GT.Core.Learn;

namespace GT.Core.Games
{
    /// <summary>The shared rules of the stage games: the key wanted next and the score of a run.</summary>
    public static class Engine
    {
        public static string WantedKey(List<Row> rows, Cursor cur)
        {
            throw new NotImplementedException();
        }

        public static (int Keys, int Wrong, double Wpm, double Accuracy) Score(List<Press> presses, double seconds)
        {
            throw new NotImplementedException();
        }
    }
}
