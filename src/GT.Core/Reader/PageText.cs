using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GT.Core.Text;

namespace GT.Core.Reader
{
    /// <summary>Turns read pages into typeable text: lines, headers and footers, titles, numbers.</summary>
    public static class PageText
    {
        /// <summary>How many lines at the top and at the bottom of a page can be a header or footer.</summary>
        private const int Margin = 2;

        private static readonly Regex PageNumber = new Regex(
            @"^(page|pg\.?|p\.|पृष्ठ|पेज)?\s*[-–—(\[]?\s*[0-9०-९]{1,4}\s*[-–—)\]]?\s*((of|/|का)\s*[0-9०-९]{1,4})?$",
            RegexOptions.IgnoreCase);
        private static readonly Regex Digits = new Regex(@"[0-9०-९]+");
        private static readonly Regex NumberWord = new Regex(@"^[(\[]?[₹$]?[0-9][0-9,./:-]*%?[)\]]?[.,;:।]?$");
        private static readonly char[] SentenceEnd = { '.', '?', '!', '।', '"', '\'', ')' };

        /// <summary>
        /// The pages as one text: repeated headers and footers and page numbers left out (and listed), a heading at the
        /// top taken as the title, lines joined into paragraphs (one a line) and words broken by a hyphen mended.
        /// </summary>
        public static CleanedPages CleanPages(IEnumerable<PageLines> pages)
        {
            var result = new CleanedPages { Title = "" };
            var all = (pages ?? Enumerable.Empty<PageLines>()).Where(p => p != null).Select(p => new
            {
                Page = p,
                Lines = (p.Lines ?? new List<Line>()).Where(l => l != null && Js.Trim(l.Text).Length > 0).OrderBy(l => l.Y).ToList(),
            }).ToList();

            // A line is a running header or footer when its shape (numbers aside) is at the edge of at least half the pages.
            var edgeCount = new Dictionary<string, int>();
            foreach (var p in all)
                foreach (var shape in Edges(p.Lines).Select(l => Shape(l.Text)).Distinct())
                    edgeCount[shape] = edgeCount.TryGetValue(shape, out var n) ? n + 1 : 1;
            var needed = Math.Max(2, (all.Count + 1) / 2);

            var kept = new List<(PageLines Page, List<Line> Lines)>();
            foreach (var p in all)
            {
                var edges = new HashSet<Line>(Edges(p.Lines));
                var body = new List<Line>();
                foreach (var line in p.Lines)
                {
                    var text = Js.Trim(line.Text);
                    var running = all.Count >= 2 && edgeCount.TryGetValue(Shape(text), out var seen) && seen >= needed;
                    if (edges.Contains(line) && (running || PageNumber.IsMatch(text)))
                    {
                        if (!result.Dropped.Contains(line.Text)) result.Dropped.Add(line.Text);
                    }
                    else body.Add(line);
                }
                kept.Add((p.Page, body));
            }

            var first = kept.FirstOrDefault(k => k.Lines.Count > 0);
            if (first.Lines != null && kept.Sum(k => k.Lines.Count) > 1 && IsHeading(first.Lines, first.Page))
            {
                result.Title = Js.Trim(first.Lines[0].Text);
                first.Lines.RemoveAt(0);
            }

            var joined = new StringBuilder();
            foreach (var (page, lines) in kept)
            {
                if (lines.Count == 0) continue;
                if (joined.Length > 0) joined.Append(EndsSentence(joined.ToString()) ? '\n' : ' ');
                var height = Median(lines.Select(l => l.H));
                Line previous = null;
                foreach (var line in lines)
                {
                    var words = Js.Trim(line.Text).Replace('\u0002', '-'); // PDFium's own sign for a hyphen that ends a line
                    if (previous != null)
                    {
                        var gap = line.Y - (previous.Y + previous.H);
                        if (height > 0 && gap > 0.8 * height) joined.Append('\n');
                        else if (Hyphenated(joined, words)) joined.Length--;
                        else joined.Append(' ');
                    }
                    joined.Append(words);
                    previous = line;
                }
            }
            result.Text = joined.ToString();
            return result;
        }

        /// <summary>The lines at the top and bottom edge of a page.</summary>
        private static IEnumerable<Line> Edges(List<Line> lines)
        {
            return lines.Take(Margin).Concat(lines.Skip(Math.Max(Margin, lines.Count - Margin)));
        }

        /// <summary>A line's shape for comparing pages: lower case, numbers as #, single spaces.</summary>
        private static string Shape(string text)
        {
            return string.Join(" ", Js.SplitWords(Digits.Replace(text.ToLowerInvariant(), "#")));
        }

        /// <summary>A short first line with no sentence end that stands out: bigger, followed by a gap, or centred.</summary>
        private static bool IsHeading(List<Line> lines, PageLines page)
        {
            var line = lines[0];
            var text = Js.Trim(line.Text);
            if (Js.SplitWords(text).Count > 12 || text.Length > 100 || text.IndexOfAny(new[] { '.', ',', ';', ':', '?', '!', '।' }, text.Length - 1) >= 0) return false;
            if (PageNumber.IsMatch(text)) return false;
            var height = Median(lines.Select(l => l.H));
            if (height <= 0) return false;
            var bigger = line.H >= 1.15 * height;
            var gap = lines.Count > 1 && lines[1].Y - (line.Y + line.H) > 0.6 * height;
            var centred = page.Width > 0 && line.X1 - line.X0 < 0.7 * page.Width && Math.Abs((line.X0 + line.X1) / 2 - page.Width / 2) < 0.08 * page.Width;
            return bigger || gap || centred;
        }

        private static bool EndsSentence(string text) => text.Length > 0 && Array.IndexOf(SentenceEnd, text[text.Length - 1]) >= 0;

        /// <summary>Does the text so far end in a word broken by a hyphen that the next line finishes?</summary>
        private static bool Hyphenated(StringBuilder text, string next)
        {
            return text.Length > 1 && text[text.Length - 1] == '-' && char.IsLetter(text[text.Length - 2]) && next.Length > 0 && char.IsLower(next[0]);
        }

        private static double Median(IEnumerable<double> values)
        {
            var sorted = values.Where(v => v > 0).OrderBy(v => v).ToList();
            return sorted.Count == 0 ? 0 : sorted[sorted.Count / 2];
        }

        /// <summary>
        /// Text runs gathered into lines: runs whose baselines meet are one line, read left to right.
        /// A line's Y is its top (the baseline less the text height), as the scanned lines give it.
        /// </summary>
        public static List<Line> ToLines(List<Item> items)
        {
            var lines = new List<(double Baseline, List<Item> Items)>();
            foreach (var item in (items ?? new List<Item>()).Where(i => i != null && Js.Trim(i.Text).Length > 0).OrderBy(i => i.Y).ThenBy(i => i.X))
            {
                var last = lines.Count > 0 ? lines[lines.Count - 1] : default;
                var height = last.Items == null ? 0 : Math.Min(last.Items.Max(i => i.Height), item.Height);
                if (last.Items != null && Math.Abs(item.Y - last.Baseline) <= Math.Max(2, 0.5 * height)) last.Items.Add(item);
                else lines.Add((item.Y, new List<Item> { item }));
            }
            return lines.Select(l =>
            {
                var row = l.Items.OrderBy(i => i.X).ToList();
                var h = row.Max(i => i.Height);
                return new Line
                {
                    Text = string.Join(" ", row.Select(i => Js.Trim(i.Text))),
                    X0 = row.Min(i => i.X),
                    X1 = row.Max(i => i.X + i.Width),
                    Y = l.Baseline - h,
                    H = h,
                };
            }).ToList();
        }

        /// <summary>Could a word read with the Hindi model be a number worth reading again with the English one?</summary>
        public static bool MaybeNumber(string text, double confidence)
        {
            var word = Js.Trim(text);
            if (word.Length == 0 || word.Length > 20 || !word.Any(char.IsDigit)) return false;
            // Digits mixed with letters, or digits read without much confidence.
            return word.Any(char.IsLetter) || confidence < 80;
        }

        /// <summary>Is the English model's reading of a word a number, read with enough confidence to keep?</summary>
        public static bool IsNumber(string text, double confidence)
        {
            return confidence >= 60 && NumberWord.IsMatch(Js.Trim(text));
        }
    }
}
