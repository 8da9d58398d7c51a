using System.Collections.Generic;
using System.Linq;
using GT.Core.Learn;
using GT.Core.Text;

namespace GT.Core.Games
{
    /// <summary>The shared rules of the stage games: the key wanted next and the score of a run.</summary>
    public static class Engine
    {
        /// <summary>The key id wanted at the cursor, or null past the end of the rows.</summary>
        public static string WantedKey(List<Row> rows, Cursor cur)
        {
            if (rows == null || cur.Row >= rows.Count || cur.Unit >= rows[cur.Row].Units.Count) return null;
            var keys = rows[cur.Row].Units[cur.Unit].Keys;
            return cur.Step < keys.Count ? keys[cur.Step].Id : null;
        }

        /// <summary>Right keys, wrong keys, speed (5 right keys to a word) and accuracy of a run.</summary>
        public static (int Keys, int Wrong, double Wpm, double Accuracy) Score(List<Press> presses, double seconds)
        {
            int keys = presses.Count(p => p.Got == p.Want);
            int wrong = presses.Count - keys;
            return (keys, wrong, WpmOf(keys, seconds), AccuracyOf(keys, wrong));
        }

        internal static double WpmOf(int keys, double seconds) => seconds > 0 ? Js.Round(keys / 5.0 / (seconds / 60)) : 0;

        internal static double AccuracyOf(int right, int wrong) => right + wrong > 0 ? Js.Round(right * 1000.0 / (right + wrong)) / 10 : 0;
    }
}
