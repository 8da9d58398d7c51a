/*
 * Compares a typed attempt with its passage and returns the counts that scoring needs.
 * AnalyzeAttempt splits both texts into words and checks whether a Hindi passage is in Kruti Dev.
 * It counts keystrokes and extra whitespace, then calls Align. Align builds a dynamic-programming
 * cost table over Word objects, which hold each word's comparison forms. It then walks back from
 * the cheapest end point in the passage to produce the DiffOps. Classify judges single word pairs,
 * both while the table is filled and again through Compare during the walk back. Last,
 * AnalyzeAttempt may turn a trailing cut-off word into Same, and it counts full and half mistakes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GT.Core.Keyboards;
using GT.Core.Models;
using GT.Core.Text;

namespace GT.Core.Scoring
{
    /// <summary>Compares a typed attempt with its passage word by word.</summary>
    public static class Analyzer
    {
        /// <summary>
        /// These strings go into DiffOp.Reason. KeyErrors compares Reason against TransposedWords
        /// to skip swapped pairs, so changing a value here also changes that check.
        /// </summary>
        internal const string Capitalisation = "Capitalisation";
        internal const string Punctuation = "Punctuation";
        internal const string CapitalisationAndPunctuation = "Capitalisation & punctuation";
        internal const string WrongWord = "Wrong / misspelt word";
        internal const string ExtraWord = "Extra word added";
        internal const string WordOmitted = "Word omitted";
        internal const string ExtraSpaceInside = "Extra space inside word";
        internal const string MissingSpace = "Missing space";
        internal const string TransposedWords = "Transposed words";

        // Costs in half mistakes, so that the alignment works in whole numbers.
        private const int FullCost = 2;
        /// <summary>
        /// A half mistake costs half a full one. A capital or punctuation slip, a split or joined
        /// word, or a swapped pair therefore costs 1, and wrong, omitted and extra words cost 2.
        /// </summary>
        private const int HalfCost = 1;

        /// <summary>
        /// None stays only on cell (0,0), which the walk back never reads because its loop stops
        /// there.
        /// </summary>
        private enum Step : byte { None, Pair, Omitted, Extra, SplitWord, JoinedWords, Swapped }

        /// <summary>
        /// Keystrokes counts the code points of the typed words plus one space between each pair of
        /// words. For example, "ab cd" gives 4 + 1 = 5.
        /// </summary>
        public static Analysis AnalyzeAttempt(RawAttempt raw, double durationSec, bool krutiCaseFull)
        {
            string original = raw.Original ?? "";
            string typedText = raw.Typed ?? "";
            bool kruti = IsKrutiText(original, raw.Language);
            List<string> o = Js.SplitWords(original);
            List<string> t = Js.SplitWords(typedText);
            var a = new Analysis
            {
                KrutiRaw = kruti,
                Backspaces = raw.Backspaces,
                ElapsedSec = raw.ElapsedSec,
                DurationSec = durationSec,
                ExtraSpaces = ExtraSpacesIn(typedText),
                Keystrokes = t.Sum(w => Js.CodePointCount(w)) + Math.Max(0, t.Count - 1),
            };
            a.Ops = Align(o, t, kruti, krutiCaseFull);
            // A last word cut off by the clock, right as far as it goes, is unfinished, not wrong.
            DiffOp last = a.Ops.LastOrDefault();
            // The check needs a word still open at the end of the typing, with no trailing
            // whitespace. For example, "exam" typed as "exa" with the clock running out becomes
            // Same. "exa " with a space after it stays Wrong.
            if (last != null && last.Kind == OpKind.Wrong && !Js.IsWs(typedText[typedText.Length - 1]) && last.Original.StartsWith(last.Typed, StringComparison.Ordinal))
                (last.Kind, last.Reason) = (OpKind.Same, null);
            // Wrong, Missing and Extra are full mistakes. Transposed, which covers every half
            // mistake, goes to Half.
            a.Full = a.Ops.Count(x => IsFull(x.Kind));
            a.Half = a.Ops.Count(x => x.Kind == OpKind.Transposed);
            return a;
        }

        /// <summary>
        /// Used for the Full count. Transposed is deliberately left out, because every half mistake
        /// carries that kind.
        /// </summary>
        internal static bool IsFull(OpKind k) => k == OpKind.Wrong || k == OpKind.Missing || k == OpKind.Extra;

        /// <summary>Hindi text without a single Devanagari letter is Kruti Dev legacy text.</summary>
        internal static bool IsKrutiText(string text, string language) =>
            Labels.Devanagari(language) && text.Any(char.IsLetter) && !text.Any(c => c >= '\u0900' && c <= '\u097F');

        /// <summary>Whitespace beyond one between words, and any before the first word.</summary>
        private static int ExtraSpacesIn(string typed)
        {
            // run holds the current stretch of whitespace. Whitespace at the end of the text is
            // never added, because only a following non-space character flushes run.
            int extra = 0, run = 0;
            bool seenWord = false;
            foreach (char c in typed)
            {
                if (Js.IsWs(c)) { run++; continue; }
                // The first word has nothing before it to need a space, so the whole leading run
                // counts. For example, "  a  b " gives 2 for the leading run, 1 for the double gap
                // and 0 for the trailing space, 3 in all.
                if (run > 0) extra += seenWord ? run - 1 : run;
                run = 0;
                seenWord = true;
            }
            return extra;
        }

        /// <summary>The forms of a word the comparison needs, worked out once per word.</summary>
        private class Word
        {
            public string Text, Folded, Shown, Lower, Plain, PlainLower;

            /// <summary>
            /// The forms build on each other. Curly quotes are folded first. Kruti Dev text is then
            /// converted to Unicode for Shown, and punctuation is stripped from Shown to make
            /// Plain, so the punctuation tests compare the converted text.
            /// </summary>
            public Word(string text, bool kruti)
            {
                Text = text;
                Folded = Fold(text);
                Lower = Folded.ToLowerInvariant();
                Shown = kruti ? KrutiDev.ToUnicode(Folded) : Folded;
                Plain = StripPunctuation(Shown);
                PlainLower = Plain.ToLowerInvariant();
            }
        }

        private static List<DiffOp> Align(List<string> original, List<string> typed, bool kruti, bool krutiCaseFull)
        {
            // Reading past twice the typed words would cost more omitted words than all the typed words wrong,
            // so the attempted part cannot lie beyond them.
            int n = Math.Min(original.Count, 2 * typed.Count + 1), m = typed.Count;
            // Only the first n passage words become Word objects. The walk back still uses the raw
            // strings in original and typed for the combined ops.
            Word[] o = original.Take(n).Select(w => new Word(w, kruti)).ToArray();
            Word[] t = typed.Select(w => new Word(w, kruti)).ToArray();
            var cost = new int[n + 1, m + 1];
            var step = new Step[n + 1, m + 1];
            for (int i = 0; i <= n; i++)
            {
                for (int j = 0; j <= m; j++)
                {
                    if (i == 0 && j == 0) continue;
                    int best = int.MaxValue;
                    Step how = Step.None;
                    // Try accepts only a strictly lower cost, so on a tie the step tried first
                    // wins. The order is Pair, SplitWord, JoinedWords, Swapped, Omitted, then
                    // Extra.
                    void Try(int c, Step s)
                    {
                        if (c < best) { best = c; how = s; }
                    }
                    if (i > 0 && j > 0)
                        Try(cost[i - 1, j - 1] + Cost(Classify(o[i - 1], t[j - 1], kruti, krutiCaseFull).Item1), Step.Pair);
                    // A passage word typed in two parts, such as "something" typed as "some
                    // thing", matches at a half mistake.
                    if (i > 0 && j > 1 && t[j - 2].Folded + t[j - 1].Folded == o[i - 1].Folded)
                        Try(cost[i - 1, j - 2] + HalfCost, Step.SplitWord);
                    if (i > 1 && j > 0 && o[i - 2].Folded + o[i - 1].Folded == t[j - 1].Folded)
                        Try(cost[i - 2, j - 1] + HalfCost, Step.JoinedWords);
                    // The two passage words must differ. Two equal adjacent words typed back in
                    // place are two plain pairs, not a swap.
                    if (i > 1 && j > 1 && o[i - 2].Folded != o[i - 1].Folded
                        && t[j - 2].Folded == o[i - 1].Folded && t[j - 1].Folded == o[i - 2].Folded)
                        Try(cost[i - 2, j - 2] + HalfCost, Step.Swapped);
                    // Row 0 can only take Extra, and column 0 can only take Omitted. The edges of
                    // the table therefore hold 2 per word.
                    if (i > 0) Try(cost[i - 1, j] + FullCost, Step.Omitted);
                    if (j > 0) Try(cost[i, j - 1] + FullCost, Step.Extra);
                    cost[i, j] = best;
                    step[i, j] = how;
                }
            }

            // Only the attempted part counts: the passage ends where the typing ends. On a tie the longer part
            // wins, so that a last word typed wrong reads as wrong, not as extra.
            int end = 0;
            // The loop scans the last column for the cheapest passage prefix. For example, with
            // typed "a b" against "a b c d", cost[2,2] is 0 and larger i cost 2 or more, so end is
            // 2 and "c d" is not counted as omitted.
            for (int i = 1; i <= n; i++) if (cost[i, m] <= cost[end, m]) end = i;

            var ops = new List<DiffOp>();
            int x = end, y = m;
            // The walk follows the stored steps back to (0,0), so the ops come out last first and
            // are reversed below.
            while (x > 0 || y > 0)
            {
                switch (step[x, y])
                {
                    case Step.Pair:
                        // Compare runs Classify again to get the reason, because the table keeps
                        // only the step and not the kind.
                        ops.Add(Compare(o[x - 1], t[y - 1], kruti, krutiCaseFull));
                        x--; y--;
                        break;
                    case Step.SplitWord:
                        ops.Add(new DiffOp { Kind = OpKind.Transposed, Reason = ExtraSpaceInside, Original = original[x - 1], Typed = typed[y - 2] + " " + typed[y - 1] });
                        x--; y -= 2;
                        break;
                    case Step.JoinedWords:
                        ops.Add(new DiffOp { Kind = OpKind.Transposed, Reason = MissingSpace, Original = original[x - 2] + " " + original[x - 1], Typed = typed[y - 1] });
                        x -= 2; y--;
                        break;
                    case Step.Swapped:
                        ops.Add(new DiffOp { Kind = OpKind.Transposed, Reason = TransposedWords, Original = original[x - 2] + " " + original[x - 1], Typed = typed[y - 2] + " " + typed[y - 1] });
                        x -= 2; y -= 2;
                        break;
                    case Step.Omitted:
                        ops.Add(new DiffOp { Kind = OpKind.Missing, Reason = WordOmitted, Original = original[x - 1] });
                        x--;
                        break;
                    // Extra is the only step that reaches this branch, because None appears only
                    // at (0,0), where the loop has already ended.
                    default:
                        ops.Add(new DiffOp { Kind = OpKind.Extra, Reason = ExtraWord, Typed = typed[y - 1] });
                        y--;
                        break;
                }
            }
            ops.Reverse();
            return ops;
        }

        /// <summary>
        /// This maps a classified pair onto the same half-mistake scale as the combined steps.
        /// </summary>
        private static int Cost(OpKind k) => k == OpKind.Same ? 0 : k == OpKind.Transposed ? HalfCost : FullCost;

        private static DiffOp Compare(Word want, Word got, bool kruti, bool krutiCaseFull)
        {
            (OpKind kind, string reason) = Classify(want, got, kruti, krutiCaseFull);
            return new DiffOp { Kind = kind, Reason = reason, Original = want.Text, Typed = got.Text };
        }

        /// <summary>One passage word against one typed word: same, a half mistake (capitals, punctuation) or wrong.</summary>
        private static (OpKind, string) Classify(Word want, Word got, bool kruti, bool krutiCaseFull)
        {
            // Without Kruti Dev, Shown is the same as Folded. With Kruti Dev, two different glyph
            // strings that convert to the same Unicode also count as Same.
            if (want.Folded == got.Folded || want.Shown == got.Shown) return (OpKind.Same, null);
            if (want.Lower == got.Lower)
                // In Kruti Dev a capital types another glyph, so the text itself changes.
                return (kruti && krutiCaseFull ? OpKind.Wrong : OpKind.Transposed, Capitalisation);
            // This test is case-sensitive, so "Hello," against "hello" fails here and in the
            // capital test. It is caught below instead.
            if (want.Plain == got.Plain) return (OpKind.Transposed, Punctuation);
            // Kruti Dev text never gets this combined half mistake, because case there changes the
            // glyph. It falls through to Wrong.
            if (!kruti && want.PlainLower == got.PlainLower) return (OpKind.Transposed, CapitalisationAndPunctuation);
            return (OpKind.Wrong, WrongWord);
        }

        /// <summary>Curly quotes count as the straight ones, as on the typing screen.</summary>
        internal static string Fold(string w) =>
            w.Replace('“', '"').Replace('”', '"').Replace('‘', '\'').Replace('’', '\'');

        /// <summary>
        /// Each char is kept unless it is punctuation or a symbol. For example, "don't," becomes
        /// "dont".
        /// </summary>
        internal static string StripPunctuation(string w)
        {
            var sb = new StringBuilder(w.Length);
            foreach (char c in w) if (!char.IsPunctuation(c) && !char.IsSymbol(c)) sb.Append(c);
            return sb.ToString();
        }
    }
}
