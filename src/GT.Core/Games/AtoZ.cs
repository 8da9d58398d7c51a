using System.Collections.Generic;
using System.Linq;
using GT.Core.Learn;
using GT.Core.Text;
using Newtonsoft.Json.Linq;

namespace GT.Core.Games
{
    /// <summary>The A to Z game: its letter sets per language and the slowest letters of a run.</summary>
    public static class AtoZ
    {
        private static IEnumerable<JToken> Sets => GameData.Read("games-letters.json")["atoz"];

        public static List<(string Id, string En, string Hi)> ModesFor(string language) =>
            Sets.Where(s => (string)s["lang"] == language)
                .Select(s => ((string)s["id"], (string)s["en"], (string)s["hi"]))
                .ToList();

        /// <summary>The letters of a set as units of this keyboard; those it cannot type in one unit are left out.</summary>
        public static LetterSet Units(string mode, string keyboard)
        {
            var set = Sets.FirstOrDefault(s => (string)s["id"] == mode);
            var result = new LetterSet { Units = new List<TextUnit>(), Missing = new List<string>() };
            if (set == null) return result;
            foreach (var letter in Letters((string)set["letters"]))
            {
                var units = LearnKeys.LineUnits(keyboard, letter, true);
                if (units != null && units.Count == 1) result.Units.Add(units[0]);
                else result.Missing.Add(letter);
            }
            return result;
        }

        /// <summary>The three letters that took longest, from the time each letter was done (ms from the first key).</summary>
        public static List<(string Ch, double Sec)> Slowest(List<string> letters, List<double> doneAt)
        {
            var times = new List<(string Ch, double Sec)>();
            for (int i = 1; i < letters.Count && i < doneAt.Count; i++)
                times.Add((letters[i], (doneAt[i] - doneAt[i - 1]) / 1000));
            return times.OrderByDescending(t => t.Sec).Take(3).ToList();
        }

        /// <summary>A letter list written with spaces between (Hindi) or as one run of characters (English).</summary>
        internal static List<string> Letters(string text) =>
            text.Contains(" ") ? text.Split(' ').Where(l => l.Length > 0).ToList() : Js.CodePoints(text).ToList();
    }

    /// <summary>The letters of one A to Z set on one keyboard, and those it cannot type without Alt codes.</summary>
    public class LetterSet
    {
        public List<TextUnit> Units;
        public List<string> Missing;
    }
}
