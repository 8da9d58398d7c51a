using System;
using System.Collections.Generic;
using System.Linq;
using GT.Core.Learn;
using GT.Core.Text;
using Newtonsoft.Json.Linq;

namespace GT.Core.Games
{
    /// <summary>The Typing Race rules: tracks, the grid of cars, lane progress and the standings.</summary>
    public static class Race
    {
        /// <summary>Cars on the grid: you, the ghosts, then pace bots.</summary>
        public const int GridSize = 4;

        /// <summary>The longest line of race text, in characters.</summary>
        private const int RowChars = 40;

        private static JObject Data => GameData.Read("games-race.json");

        /// <summary>The leaderboard and run mode of a race in a language.</summary>
        public static string RaceMode(string language) => language == "hindi" ? "words-hi" : "words-en";

        internal static List<Track> Tracks(string lang) =>
            Data["tracks"].ToObject<List<Track>>().Where(t => t.Language == lang).ToList();

        /// <summary>A random track of the language not raced lately; <paramref name="recent"/> is updated in place.</summary>
        public static Track PickTrack(string lang, List<string> recent, Func<double> rng)
        {
            var tracks = Tracks(lang);
            if (tracks.Count == 0) return null;
            var fresh = tracks.Where(t => !recent.Contains(t.Id)).ToList();
            if (fresh.Count == 0)
            {
                // All raced lately: only the last one is kept out.
                fresh = tracks.Where(t => recent.Count == 0 || t.Id != recent[recent.Count - 1]).ToList();
                if (fresh.Count == 0) fresh = tracks;
            }
            var pick = fresh[Math.Min(fresh.Count - 1, (int)(rng() * fresh.Count))];
            recent.Remove(pick.Id);
            recent.Add(pick.Id);
            int keep = Math.Max(1, tracks.Count / 2);
            while (recent.Count > keep) recent.RemoveAt(0);
            return pick;
        }

        /// <summary>The text of a track at a level: level 0 is the words only; each higher level puts a number or symbol after fewer words.</summary>
        public static string TrackAtLevel(Track t, int level)
        {
            if (level <= 0) return t.Text;
            var drills = Data["drills"][t.Language].Select(d => (string)d).ToList();
            int every = Math.Max(2, 7 - level);
            var words = Js.SplitWords(t.Text);
            var output = new List<string>();
            for (int i = 0; i < words.Count; i++)
            {
                output.Add(words[i]);
                if ((i + 1) % every == 0 && i < words.Count - 1) output.Add(drills[(i / every) % drills.Count]);
            }
            return string.Join(" ", output);
        }

        /// <summary>The text as stage lines of up to 40 characters, each but the last ending in a space; null when this keyboard cannot type it.</summary>
        public static List<Row> RaceRows(string text, string keyboard)
        {
            var words = Js.SplitWords(text ?? "");
            if (words.Count == 0) return null;
            var lines = new List<string>();
            var line = "";
            foreach (var w in words)
            {
                if (line.Length > 0 && line.Length + 1 + w.Length > RowChars)
                {
                    lines.Add(line + " ");
                    line = w;
                }
                else line = line.Length == 0 ? w : line + " " + w;
            }
            lines.Add(line);
            var rows = new List<Row>();
            for (int i = 0; i < lines.Count; i++)
            {
                var units = LearnKeys.LineUnits(keyboard, lines[i], false);
                if (units == null) return null;
                rows.Add(new Row { Id = "line-" + i, Units = units });
            }
            return rows;
        }

        public static int WordCount(List<Row> rows) => Words(rows).Count;

        /// <summary>
        /// The grid: the entrants, then pace bots up to four cars. Bots drive near <paramref name="nearWpm"/>
        /// (30 wpm when unknown), one a little slower, one level, one a little faster.
        /// </summary>
        public static List<Racer> FullGrid(List<Racer> entrants, List<Row> rows, double? nearWpm, int seed)
        {
            var grid = entrants.ToList();
            var rnd = new Random(seed);
            double near = nearWpm is double n && n > 0 ? n : 30;
            var names = Data["bots"].Select(b => (string)b).OrderBy(_ => rnd.Next()).ToList();
            var paces = new[] { 0.85, 1.0, 1.12 }.OrderBy(_ => rnd.Next()).ToList();
            var words = Words(rows);
            for (int k = 0; grid.Count < GridSize; k++)
            {
                double wpm = Js.Round(near * paces[k % paces.Count] * (0.95 + rnd.NextDouble() * 0.1));
                double msPerKey = 60000 / (wpm * 5);
                double at = 0;
                var trace = new List<double>();
                foreach (var keys in words)
                {
                    at += keys * msPerKey;
                    trace.Add(Js.Round(at));
                }
                grid.Add(new Racer { Id = "bot-" + k, Kind = "bot", Name = names[k % names.Count], Wpm = wpm, Trace = trace });
            }
            return grid;
        }

        /// <summary>The finish table: you at your finish time (penalty included), the others at the end of their trace; places in finish order.</summary>
        public static List<Standing> Standings(List<Racer> racers, double youFinishMs)
        {
            return racers
                .Select((r, i) => (Racer: r, Index: i, Ms: r.Kind == "you" ? youFinishMs
                    : r.Trace != null && r.Trace.Count > 0 ? r.Trace[r.Trace.Count - 1] : double.PositiveInfinity))
                .OrderBy(x => x.Ms).ThenBy(x => x.Index)
                .Select((x, place) => new Standing { Racer = x.Racer, Place = place + 1, Ms = x.Ms })
                .ToList();
        }

        public static List<VocabItem> ExamItems(Track t) => t?.Items ?? new List<VocabItem>();

        /// <summary>A lane's progress at a time: yours as given; a ghost or bot along its per-word trace, running on past the line once done.</summary>
        public static double ProgressOf(Racer r, double youProgress, double ms)
        {
            if (r.Kind == "you") return youProgress;
            var trace = r.Trace;
            if (trace == null || trace.Count == 0 || ms <= 0) return 0;
            int n = trace.Count;
            if (ms >= trace[n - 1]) return 1 + RunOut(ms - trace[n - 1]);
            int i = 0;
            while (trace[i] <= ms) i++;
            double from = i > 0 ? trace[i - 1] : 0;
            double part = trace[i] > from ? (ms - from) / (trace[i] - from) : 1;
            return (i + part) / n;
        }

        /// <summary>How far past the line a car coasts, easing to a stop.</summary>
        public static double RunOut(double msSinceDone) => msSinceDone <= 0 ? 0 : 0.06 * (1 - Math.Exp(-msSinceDone / 700));

        /// <summary>The first name, cut to ten characters.</summary>
        public static string ShortName(string name)
        {
            var first = Js.SplitWords(name ?? "").FirstOrDefault() ?? "";
            var letters = Js.CodePoints(first).ToList();
            return letters.Count > 10 ? string.Concat(letters.Take(9)) + "…" : first;
        }

        /// <summary>The words of the rows, each as its number of key presses with the space after it.</summary>
        private static List<int> Words(List<Row> rows)
        {
            var words = new List<int>();
            bool inWord = false;
            foreach (var unit in rows.SelectMany(r => r.Units))
            {
                bool space = unit.Text == " ";
                if (!space && !inWord) words.Add(0);
                if (words.Count > 0) words[words.Count - 1] += unit.Keys.Count;
                inWord = !space;
            }
            return words;
        }
    }

    /// <summary>One race track of exam words.</summary>
    public class Track
    {
        public string Id;
        public string Language;
        public string Text;
        public List<VocabItem> Items;
    }

    /// <summary>One car in a race: you, a ghost replay or a pace bot.</summary>
    public class Racer
    {
        public string Id;
        public string Kind;
        public string Name;
        public string User;
        public string Skin;
        public double? Wpm;
        public double? Accuracy;
        public List<double> Trace;
        public string Keyboard;

        /// <summary>A copy of the racer with another skin.</summary>
        public Racer With(string skin)
        {
            var copy = (Racer)MemberwiseClone();
            copy.Skin = skin;
            return copy;
        }
    }

    /// <summary>A replay of an earlier race on the same track, from the server.</summary>
    public class Ghost
    {
        public string Name;
        public string User;
        public double? Wpm;
        public double? Accuracy;
        public string Keyboard;
        public List<double> Trace;
    }

    /// <summary>One line of the finish table: the racer, the place and the finish time.</summary>
    public class Standing
    {
        public Racer Racer;
        public int Place;
        public double Ms;
    }

    /// <summary>A signed-in player's race level in one language.</summary>
    public class LevelState
    {
    }
}
