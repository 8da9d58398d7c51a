using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GT.Core.Keyboards;
using GT.Core.Learn;
using GT.Core.Models;
using GT.Core.Text;

namespace GT.Core.Typing
{
    /// <summary>The user's own texts: preparing, splitting into parts, ids and storage.</summary>
    public static class OwnText
    {
        /// <summary>The most characters of an own text kept for typing.</summary>
        public const int MaxChars = 60000;

        /// <summary>The most characters a stored text may hold, and the most texts kept.</summary>
        private const int StoreChars = 120000;
        private const int StoreCount = 10;

        private static readonly Regex OwnPassageId = new Regex("^own-([a-z0-9]{4,20})-([0-9]{1,6})$");
        private static readonly Regex ItemId = new Regex("^[a-z0-9]{4,20}$");
        private static readonly Regex Spaces = new Regex(" {2,}");
        private static readonly Regex BlankLines = new Regex("\n{3,}");

        /// <summary>Common Hindi words as Kruti Dev keys (है, का, के, की, में, और, से, को, यह, पर, भी, कि, था, ...).</summary>
        private static readonly HashSet<string> KrutiWords = new HashSet<string>
        {
            "gS", "gSa", "dk", "ds", "dh", "esa", "vkSj", "ls", "dks", "ij", "Hkh", "fd", "Fkk", "Fks", "Fkh", "gks",
            "rFkk", "bl", "mu", "tks", "dqN", ",d", "ugha", "fd;k", "fy,", "x;k", "lkFk", "vius", "og", "djus", "}kjk",
            "Hkkjr", "ljdkj", ";g", ";s", "gq,", "dj", "tkrk", "jgk",
        };

        private static readonly HashSet<string> EnglishWords = new HashSet<string>
        {
            "the", "of", "and", "to", "in", "is", "that", "for", "it", "was", "on", "are", "be", "with", "as", "by", "this", "from",
        };

        /// <summary>The own text and part an own passage id names, or null when it is not one.</summary>
        public static (string Id, int Part)? ParseOwnId(string passageId)
        {
            var m = OwnPassageId.Match(passageId ?? "");
            if (!m.Success) return null;
            var part = int.Parse(m.Groups[2].Value) - 1;
            return part < 0 ? ((string, int)?)null : (m.Groups[1].Value, part);
        }

        public static bool IsOwnId(string passageId)
        {
            return passageId != null && passageId.StartsWith("own", StringComparison.Ordinal);
        }

        /// <summary>The text cut at word ends into parts of at most <paramref name="size"/> words or keystrokes; 0 keeps it whole.</summary>
        public static List<string> SplitParts(string text, double size, string unit)
        {
            var parts = new List<string>();
            var whole = Js.Trim(text);
            if (whole.Length == 0) return parts;
            if (size <= 0)
            {
                parts.Add(whole);
                return parts;
            }
            var byWords = unit == "words";
            var current = new StringBuilder();
            int count = 0;
            foreach (Match m in Regex.Matches(whole, @"(\s*)(\S+)"))
            {
                var word = m.Groups[2].Value;
                var adds = byWords ? 1 : Js.CodePointCount(current.Length == 0 ? word : m.Value);
                if (current.Length > 0 && count + adds > size)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                    count = 0;
                    adds = byWords ? 1 : Js.CodePointCount(word);
                }
                current.Append(current.Length == 0 ? word : m.Value);
                count += adds;
            }
            parts.Add(current.ToString());
            return parts;
        }

        /// <summary>One part of an own text as a passage to type; its id starts with "own".</summary>
        public static Passage OwnPassage(OwnTextItem item, List<string> parts, int part)
        {
            var count = parts == null ? 0 : parts.Count;
            var at = Math.Max(0, Math.Min(part, count - 1));
            var text = count > 0 ? parts[at] : item.Text;
            var id = "own-" + item.Id + "-" + (at + 1);
            return new Passage
            {
                Id = id,
                Key = id,
                Title = count > 1 ? item.Title + " (" + (at + 1) + "/" + count + ")" : item.Title,
                Text = text,
                Kruti = item.Language == "hindi" ? KrutiKeys(text) : null,
                Language = item.Language,
            };
        }

        /// <summary>The Kruti Dev keystrokes that type Unicode Hindi text, or null when some of it has no keys.</summary>
        private static string KrutiKeys(string text)
        {
            var lines = new List<string>();
            foreach (var line in text.Split('\n'))
            {
                var units = LearnKeys.LineUnits("krutidev", line, false);
                if (units == null) return null;
                lines.Add(string.Concat(units.SelectMany(u => u.Keys).Select(k => LearnKeys.UnitFor("krutidev", k.Code, k.Shift))));
            }
            return string.Join("\n", lines);
        }

        /// <summary>
        /// Pasted or read text made ready to type: one kind of line break and space, no invisible characters,
        /// Kruti Dev text turned into Unicode Hindi, plain quotes and dashes, and at most <see cref="MaxChars"/> characters.
        /// </summary>
        public static PreparedText Prepare(string raw)
        {
            var text = Invisible(raw ?? "");
            var kruti = IsKruti(text);
            if (kruti) text = KrutiDev.ToUnicode(Quotes(text));
            text = Quotes(text).Replace('–', '-').Replace('—', '-').Replace('‒', '-').Replace('−', '-').Replace("…", "...");
            text = text.Normalize(NormalizationForm.FormC);
            text = string.Join("\n", text.Split('\n').Select(l => Spaces.Replace(l, " ").Trim(' ')));
            text = BlankLines.Replace(text, "\n\n").Trim('\n', ' ');
            var cut = text.Length > MaxChars;
            if (cut)
            {
                var end = MaxChars;
                var space = text.LastIndexOfAny(new[] { ' ', '\n' }, MaxChars);
                if (space > MaxChars - 1000) end = space;
                else if (char.IsLowSurrogate(text[end])) end--;
                text = text.Substring(0, end).TrimEnd(' ', '\n');
            }
            return new PreparedText { Text = text, Language = LanguageOf(text), Cut = cut, Kruti = kruti };
        }

        /// <summary>Line breaks as \n, every space as a plain space, invisible marks gone.</summary>
        private static string Invisible(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                var c = s[i];
                if (c == '\r')
                {
                    sb.Append('\n');
                    if (i + 1 < s.Length && s[i + 1] == '\n') i++;
                }
                else if (c == '\u200B' || c == '\u200C' || c == '\u200D' || c == '\u2060' || c == '\uFEFF' || c == '\u00AD') { }
                else if (c == '\u2028' || c == '\u2029') sb.Append('\n');
                else if (c != '\n' && Js.IsWs(c)) sb.Append(' ');
                else sb.Append(c);
            }
            return sb.ToString();
        }

        private static string Quotes(string s) => s.Replace('‘', '\'').Replace('’', '\'').Replace('‚', '\'').Replace('“', '"').Replace('”', '"').Replace('„', '"');

        /// <summary>Text in the Kruti Dev font: no Devanagari, and common Hindi words spelled in its keys.</summary>
        private static bool IsKruti(string text)
        {
            if (text.Any(IsDevanagari)) return false;
            var words = Js.SplitWords(text);
            int kruti = 0, english = 0;
            foreach (var w in words)
            {
                if (EnglishWords.Contains(w.ToLowerInvariant())) english++;
                if (KrutiWords.Contains(w) || KrutiWords.Contains(w.TrimEnd('A', ']', '-', '\\'))) kruti++;
            }
            return kruti > 0 && kruti >= words.Count / 25 && kruti > 2 * english;
        }

        private static bool IsDevanagari(char c) => c >= '\u0900' && c <= '\u097F';

        private static string LanguageOf(string text)
        {
            int hindi = 0, latin = 0;
            foreach (var c in text)
            {
                if (IsDevanagari(c)) hindi++;
                else if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z')) latin++;
            }
            return hindi > latin ? "hindi" : "english";
        }

        /// <summary>A title from the text's first line: its first words.</summary>
        public static string TitleOf(string text)
        {
            var first = (text ?? "").Split('\n').Select(Js.Trim).FirstOrDefault(l => l.Length > 0);
            if (first == null) return "My text";
            var words = Js.SplitWords(first);
            var title = string.Join(" ", words.Take(8));
            if (title.Length > 60) title = title.Substring(0, 60).TrimEnd();
            return title.Length < first.Length ? title + "…" : title;
        }

        /// <summary>A new own text: an id from the time and the text, the title (or one from the text), part 1.</summary>
        public static OwnTextItem Make(string title, string text, string language, long nowMs)
        {
            uint hash = 2166136261;
            foreach (var c in (title ?? "") + "\n" + (text ?? "")) hash = (hash ^ c) * 16777619;
            var tail = Base36(hash % (36L * 36 * 36 * 36)).PadLeft(4, '0');
            var name = Js.Trim(title ?? "");
            if (name.Length == 0) name = TitleOf(text);
            if (name.Length > 80) name = name.Substring(0, 80);
            return new OwnTextItem
            {
                Id = Base36(Math.Abs(nowMs)) + tail,
                Title = name,
                Text = text ?? "",
                Language = language == "hindi" ? "hindi" : "english",
                Part = 0,
            };
        }

        /// <summary>The list with the text first, replacing the one with its id, at most ten kept.</summary>
        public static List<OwnTextItem> WithText(List<OwnTextItem> list, OwnTextItem item)
        {
            return new[] { item }.Concat((list ?? new List<OwnTextItem>()).Where(x => x != null && x.Id != item.Id)).Take(StoreCount).ToList();
        }

        /// <summary>Each character the keyboard cannot type, with how often it comes, most frequent first.</summary>
        public static List<(string Ch, int N)> Untypeable(string text, string keyboard)
        {
            var counts = new Dictionary<string, int>();
            var order = new List<string>();
            foreach (var word in Js.SplitWords(text).GroupBy(w => w))
            {
                if (LearnKeys.LineUnits(keyboard, word.Key, false) != null) continue;
                foreach (var ch in Js.CodePoints(word.Key))
                {
                    if (Typeable(ch, keyboard)) continue;
                    if (!counts.ContainsKey(ch))
                    {
                        counts[ch] = 0;
                        order.Add(ch);
                    }
                    counts[ch] += word.Count();
                }
            }
            return order.OrderByDescending(c => counts[c]).Select(c => (c, counts[c])).ToList();
        }

        private static bool Typeable(string ch, string keyboard)
        {
            if (keyboard == "mangal-inscript" && Layouts.InscriptAltGr.Values.Contains(ch)) return true;
            // A vowel sign or mark is typed on a letter.
            var c = ch[0];
            var sign = ch.Length == 1 && ((c >= '\u0900' && c <= '\u0903') || (c >= '\u093A' && c <= '\u094F') || (c >= '\u0951' && c <= '\u0957') || c == '\u0962' || c == '\u0963');
            return LearnKeys.LineUnits(keyboard, sign ? "क" + ch : ch, false) != null;
        }

        /// <summary>The text without the words that hold any of the characters.</summary>
        public static string WithoutWords(string text, List<string> chars)
        {
            var lines = (text ?? "").Split('\n').Select(line =>
                string.Join(" ", line.Split(' ').Where(w => w.Length > 0 && !chars.Any(ch => w.Contains(ch)))));
            return BlankLines.Replace(string.Join("\n", lines), "\n\n").Trim('\n', ' ');
        }

        /// <summary>The texts as they are kept on disk: valid ones only, each id once, at most ten.</summary>
        public static List<OwnTextItem> ForStore(List<OwnTextItem> list)
        {
            var kept = new List<OwnTextItem>();
            foreach (var item in list ?? new List<OwnTextItem>())
            {
                if (item == null || item.Id == null || !ItemId.IsMatch(item.Id) || string.IsNullOrEmpty(item.Text)) continue;
                if (item.Language != "english" && item.Language != "hindi") continue;
                if (kept.Any(x => x.Id == item.Id)) continue;
                kept.Add(new OwnTextItem
                {
                    Id = item.Id,
                    Title = item.Title ?? "",
                    Text = item.Text.Length > StoreChars ? item.Text.Substring(0, StoreChars) : item.Text,
                    Language = item.Language,
                    Part = Math.Max(0, item.Part),
                });
                if (kept.Count == StoreCount) break;
            }
            return kept;
        }

        /// <summary>The number in base 36 with lower-case letters, as JavaScript's toString(36).</summary>
        public static string Base36(long value)
        {
            const string digits = "0123456789abcdefghijklmnopqrstuvwxyz";
            if (value == 0) return "0";
            var n = value < 0 ? (ulong)(-(value + 1)) + 1 : (ulong)value;
            var sb = new StringBuilder();
            while (n > 0)
            {
                sb.Insert(0, digits[(int)(n % 36)]);
                n /= 36;
            }
            return (value < 0 ? "-" : "") + sb;
        }
    }
}
