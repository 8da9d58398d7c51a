using System;
using System.Collections.Generic;
using System.Linq;
using GT.Core.Learn;
using GT.Core.Text;

namespace GT.Core.Games
{
    /// <summary>The analysis of one game round: the key presses, the words as typed, a summary and the speed by thirds.</summary>
    public static class GameAnalysis
    {
        /// <summary>A stop before a word longer than this (and than three times the usual gap) marks it slow.</summary>
        private const double StopMs = 1500;

        /// <summary>The presses of real keys for the key analysis: a Space that cut a word short is left out.</summary>
        public static List<Press> KeyPresses(List<Press> presses)
        {
            return presses.Where(p => !(p is StagePress s && s.Cut))
                .Select(p => new Press { Want = p.Want, Got = p.Got, T = p.T, Help = p.Help })
                .ToList();
        }

        /// <summary>The words of the rows up to where the run stopped, one list per row, each with how it was typed.</summary>
        public static List<List<Word>> TypedWords(List<Row> textRows, Cursor cursor, List<Press> presses)
        {
            var stage = presses.OfType<StagePress>().ToList();
            var gaps = new List<double>();
            for (int i = 1; i < presses.Count; i++) gaps.Add(presses[i].T - presses[i - 1].T);
            double usual = gaps.Count > 0 ? gaps.OrderBy(g => g).ElementAt(gaps.Count / 2) : 0;

            var result = new List<List<Word>>();
            for (int r = 0; r < textRows.Count && r <= cursor.Row; r++)
            {
                var units = textRows[r].Units;
                var words = new List<Word>();
                int u = 0;
                while (u < units.Count)
                {
                    if (units[u].Text == " ") { u++; continue; }
                    int start = u;
                    while (u < units.Count && units[u].Text != " ") u++;
                    // A word not yet reached is not part of the round.
                    if (r == cursor.Row && start >= cursor.Unit && cursor.Step == 0) break;
                    int row = r, from = start, to = u;
                    var mine = stage.Where(p => p.Row == row && p.Unit >= from && p.Unit < to).ToList();
                    var text = string.Concat(units.Skip(start).Take(u - start).Select(x => x.Text));
                    var first = mine.FirstOrDefault();
                    int at = first != null ? presses.IndexOf(first) : -1;
                    double gap = at > 0 ? presses[at].T - presses[at - 1].T : 0;
                    bool left = false;
                    for (int k = from; k < to; k++)
                    {
                        var last = mine.LastOrDefault(p => p.Unit == k && !p.Erased);
                        if (last != null && (last.Cut || last.Got != last.Want)) left = true;
                    }
                    words.Add(new Word
                    {
                        Text = text,
                        Misses = mine.Where(p => !p.Cut && p.Got != p.Want).Select(p => p.Got).ToList(),
                        Cut = mine.Any(p => p.Cut && !p.Erased),
                        Left = left,
                        Slow = gap > StopMs && gap > usual * 3,
                        Drill = Js.CodePoints(text).Any(ch => !char.IsLetter(ch, 0) && !IsMark(ch[0])),
                    });
                }
                result.Add(words);
            }
            return result;
        }

        /// <summary>The counts over all words of a round.</summary>
        public static Summary WordSummary(List<List<Word>> wordRows)
        {
            var all = wordRows.SelectMany(w => w).ToList();
            int run = 0, best = 0;
            foreach (var w in all)
            {
                run = Slipped(w) ? 0 : run + 1;
                best = Math.Max(best, run);
            }
            return new Summary
            {
                Words = all.Count,
                Slipped = all.Count(Slipped),
                Left = all.Count(w => w.Left),
                CleanRun = best,
                Stops = all.Count(w => w.Slow),
                Drills = all.Count(w => w.Drill),
                DrillSlips = all.Count(w => w.Drill && Slipped(w)),
            };
        }

        /// <summary>The speed over the first, middle and last third of the round, in wpm.</summary>
        public static double[] SpeedThirds(List<Press> presses, double seconds)
        {
            var thirds = new double[3];
            if (seconds <= 0) return thirds;
            double span = seconds * 1000 / 3;
            var right = new int[3];
            foreach (var p in presses.Where(p => p.Got == p.Want))
                right[Math.Min(2, Math.Max(0, (int)(p.T / span)))]++;
            for (int i = 0; i < 3; i++) thirds[i] = Js.Round(right[i] / 5.0 / (span / 60000));
            return thirds;
        }

        private static bool Slipped(Word w) => w.Misses.Count > 0 || w.Cut || w.Left;

        private static bool IsMark(char c) => char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.NonSpacingMark
            || char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.SpacingCombiningMark;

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
