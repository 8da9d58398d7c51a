using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GT.Core.Keyboards
{
    /// <summary>Converts Kruti Dev legacy-font text to Unicode Devanagari.</summary>
    public static class KrutiDev
    {
        // Stand-ins while converting: the ि glyph (typed before its consonant) and the reph (typed after its syllable).
        private const char IMark = '\uE000';
        private const char RephMark = '\uE001';

        /// <summary>Kruti Dev 010 glyph sequences and the Unicode they show, longest match first.</summary>
        private static readonly (string Kruti, string Unicode)[] Glyphs =
        {
            // Vowels
            ("vkW", "ऑ"), ("v‚", "ऑ"), ("vks", "ओ"), ("vkS", "औ"), ("vk", "आ"), ("v", "अ"),
            ("bZ", "ई"), ("b±", "ईं"), ("Ã", "ई"), ("b", "इ"), ("m", "उ"), ("Å", "ऊ"), (",s", "ऐ"), (",", "ए"), ("_", "ऋ"),
            // Consonants, full (with the ा stroke) and half
            ("d+", "क़"), ("[+k", "ख़"), ("[+", "ख़्"), ("x+", "ग़"), ("t+", "ज़"), ("T+", "ज़्"), ("M+", "ड़"), ("<+", "ढ़"),
            ("Q+", "फ़"), ("¶+", "फ़्"), (";+", "य़"), ("j+", "ऱ"), ("u+", "ऩ"),
            ("d", "क"), ("Dk", "क"), ("D", "क्"), ("[k", "ख"), ("[", "ख्"), ("x", "ग"), ("Xk", "ग"), ("X", "ग्"),
            ("Ä", "घ"), ("?k", "घ"), ("?", "घ्"), ("³", "ङ"),
            ("p", "च"), ("Pk", "च"), ("P", "च्"), ("N", "छ"), ("t", "ज"), ("Tk", "ज"), ("T", "ज्"), (">", "झ"), ("÷", "झ्"), ("¥", "ञ"),
            ("V", "ट"), ("B", "ठ"), ("M", "ड"), ("<", "ढ"), (".k", "ण"), (".", "ण्"),
            ("r", "त"), ("Rk", "त"), ("R", "त्"), ("Fk", "थ"), ("F", "थ्"), ("n", "द"), ("/k", "ध"), ("èk", "ध"), ("/", "ध्"), ("è", "ध्"),
            ("u", "न"), ("Uk", "न"), ("U", "न्"),
            ("i", "प"), ("Ik", "प"), ("I", "प्"), ("Q", "फ"), ("¶", "फ्"), ("c", "ब"), ("Ck", "ब"), ("C", "ब्"), ("Hk", "भ"), ("H", "भ्"),
            ("e", "म"), ("Ek", "म"), ("E", "म्"),
            (";", "य"), ("¸", "य्"), ("j", "र"), ("y", "ल"), ("Yk", "ल"), ("Y", "ल्"), ("G", "ळ"), ("o", "व"), ("Ok", "व"), ("O", "व्"),
            ("'k", "श"), ("'", "श्"), ("\"k", "ष"), ("\"", "ष्"), ("l", "स"), ("Lk", "स"), ("L", "स्"), ("g", "ह"), ("º", "ह्"),
            // Conjuncts
            ("{k", "क्ष"), ("{", "क्ष्"), ("=", "त्र"), ("«", "त्र्"), ("K", "ज्ञ"), ("J", "श्र"), ("Ø", "क्र"), ("Ý", "फ्र"),
            ("æ", "द्र"), ("ç", "प्र"), ("Á", "प्र"), ("#", "रु"), (":", "रू"), (")", "द्ध"), ("|", "द्य"), ("}", "द्व"),
            ("Ùk", "त्त"), ("Ù", "त्त्"), ("Ì", "द्द"), ("í", "द्द"), ("Í", "ट्ट"), ("ê", "ट्ट"), ("Î", "ट्ठ"), ("ë", "ट्ठ"),
            ("Ï", "ड्ड"), ("ì", "ड्ड"), ("Ô", "ड्ढ"), ("ï", "ड्ढ"), ("Ñ", "कृ"), ("—", "कृ"), ("–", "दृ"), ("é", "न्न"), ("™", "न्न्"),
            ("à", "ह्न"), ("á", "ह्य"), ("â", "हृ"), ("ã", "ह्म"), ("ô", "क्क"), ("Ò", "भ"),
            // Vowel signs and marks
            ("kW", "ॉ"), ("‚", "ॉ"), ("ks", "ो"), ("kS", "ौ"), ("k", "ा"), ("h", "ी"), ("q", "ु"), ("w", "ू"), ("`", "ृ"),
            ("s", "े"), ("S", "ै"), ("a", "ं"), ("¡", "ँ"), ("%", "ः"), ("W", "ॅ"), ("±", "ं"),
            ("z", "्र"), ("ª", "्र"), ("î", "्य"), ("Ó", "्य"), ("~", "्"), ("+", "़"),
            ("f", IMark.ToString()), ("Z", RephMark.ToString()),
            // Punctuation and digits
            ("A", "।"), ("-", "."), ("&", "-"), ("]", ","), ("@", "/"), ("(", ";"), ("\\", "?"), ("¼", "("), ("½", ")"),
            ("¿", "{"), ("À", "}"), ("¾", "="), ("^", "‘"), ("*", "’"), ("Þ", "“"), ("ß", "”"), ("•", "ऽ"), ("·", "ऽ"),
            ("å", "०"), ("ƒ", "१"), ("„", "२"), ("…", "३"), ("†", "४"), ("‡", "५"), ("ˆ", "६"), ("‰", "७"), ("Š", "८"), ("‹", "९"),
        };

        private static readonly Dictionary<char, List<(string Kruti, string Unicode)>> ByFirst = Glyphs
            .GroupBy(g => g.Kruti[0])
            .ToDictionary(g => g.Key, g => g.OrderByDescending(x => x.Kruti.Length).ToList());

        /// <summary>
        /// Unicode pieces and the keys that type them on the Remington (Kruti Dev) keyboard, longest first.
        /// Only what the keyboard types without Alt codes.
        /// </summary>
        private static readonly List<(string Unicode, string Kruti)> Keys = Glyphs
            .Where(g => g.Kruti.All(c => c < 128) && g.Unicode[0] != IMark && g.Unicode[0] != RephMark)
            .GroupBy(g => g.Unicode)
            .Select(g => (g.Key, g.OrderBy(x => x.Kruti.Length).First().Kruti))
            .OrderByDescending(x => x.Item1.Length)
            .ToList();

        public static string ToUnicode(string legacy)
        {
            if (string.IsNullOrEmpty(legacy)) return legacy;
            var text = new StringBuilder();
            int i = 0;
            while (i < legacy.Length)
            {
                var match = ByFirst.TryGetValue(legacy[i], out var options)
                    ? options.FirstOrDefault(o => string.CompareOrdinal(legacy, i, o.Kruti, 0, o.Kruti.Length) == 0)
                    : default;
                if (match.Kruti == null)
                {
                    text.Append(legacy[i]);
                    i++;
                }
                else
                {
                    text.Append(match.Unicode);
                    i += match.Kruti.Length;
                }
            }
            // A half letter followed by the ा stroke is the full letter.
            var s = text.ToString().Replace("्ा", "").Replace("अा", "आ");
            s = PlaceI(s);
            s = PlaceReph(s);
            return s.Replace("ाे", "ो").Replace("ाै", "ौ").Replace("ाॅ", "ॉ").Replace("आे", "ओ").Replace("आै", "औ").Replace("एे", "ऐ");
        }

        /// <summary>The keys of the Remington keyboard that type one akshara, or null when it needs Alt codes.</summary>
        internal static string FromUnicode(string akshara)
        {
            string rest = akshara;
            bool reph = rest.Length > 2 && rest[0] == 'र' && rest[1] == '्' && IsConsonant(rest[2]);
            if (reph) rest = rest.Substring(2);
            bool i = rest.Length > 1 && rest.IndexOf('ि') > 0 && IsConsonant(rest[0]);
            if (i) rest = rest.Replace("ि", "");
            var keys = new StringBuilder();
            int at = 0;
            while (at < rest.Length)
            {
                // A consonant with ्र under it is the full letter and z, not its half form and र.
                var piece = Keys.FirstOrDefault(k => string.CompareOrdinal(rest, at, k.Unicode, 0, k.Unicode.Length) == 0
                    && !(k.Unicode.Length > 1 && k.Unicode.EndsWith("्") && at + k.Unicode.Length < rest.Length && rest[at + k.Unicode.Length] == 'र'));
                if (piece.Unicode == null)
                {
                    if (rest[at] < 128 && !KrutiOutputs.Contains(rest[at]) && ToUnicode(rest[at].ToString()) == rest[at].ToString())
                    {
                        keys.Append(rest[at]);
                        at++;
                        continue;
                    }
                    return null;
                }
                keys.Append(piece.Kruti);
                at += piece.Unicode.Length;
            }
            var typed = keys.ToString();
            if (reph)
            {
                // The reph is typed after the syllable, before a closing ं or ँ.
                int end = typed.Length;
                while (end > 0 && typed[end - 1] == 'a') end--;
                typed = typed.Insert(end, "Z");
            }
            return (i ? "f" : "") + typed;
        }

        /// <summary>Latin characters that the keys show as something else (their own keys type Devanagari).</summary>
        private static readonly HashSet<char> KrutiOutputs = new HashSet<char>(Glyphs.Where(g => g.Unicode.Length == 1 && g.Unicode[0] < 128).Select(g => g.Unicode[0]));

        internal static bool IsConsonant(char c) => (c >= 'क' && c <= 'ह') || (c >= '\u0958' && c <= '\u095F') || c == 'ळ';

        private static bool IsSign(char c) => (c >= '\u093E' && c <= '\u094C') || c == 'ं' || c == 'ँ' || c == 'ः' || c == '़';

        /// <summary>Moves each ि from before its consonant cluster to after it.</summary>
        private static string PlaceI(string s)
        {
            var chars = new List<char>(s);
            for (int p = 0; p < chars.Count; p++)
            {
                if (chars[p] != IMark) continue;
                int j = p + 1;
                if (j >= chars.Count || !IsConsonant(chars[j])) { chars[p] = 'ि'; continue; }
                int end = ClusterEnd(chars, j);
                chars.RemoveAt(p);
                chars.Insert(end - 1, 'ि');
                p = end - 1;
            }
            return new string(chars.ToArray());
        }

        /// <summary>The index after the consonant cluster starting at <paramref name="j"/> (half letters, nukta, ्र).</summary>
        private static int ClusterEnd(List<char> chars, int j)
        {
            while (true)
            {
                j++;
                if (j < chars.Count && chars[j] == '़') j++;
                if (j + 1 < chars.Count && chars[j] == '्' && IsConsonant(chars[j + 1])) { j++; continue; }
                return j;
            }
        }

        /// <summary>Moves each reph from after its syllable to before its consonant cluster.</summary>
        private static string PlaceReph(string s)
        {
            var chars = new List<char>(s);
            for (int p = 0; p < chars.Count; p++)
            {
                if (chars[p] != RephMark) continue;
                int c = p - 1;
                while (c >= 0 && IsSign(chars[c]) && chars[c] != '्') c--;
                if (c < 0 || !IsConsonant(chars[c]))
                {
                    chars[p] = 'र';
                    chars.Insert(p + 1, '्');
                    continue;
                }
                while (c >= 2 && chars[c - 1] == '्' && IsConsonant(chars[c - 2])) c -= 2;
                if (c >= 1 && chars[c - 1] == '्' && c >= 2 && chars[c - 2] == '़' && c >= 3 && IsConsonant(chars[c - 3])) c -= 3;
                chars.RemoveAt(p);
                chars.Insert(c, 'र');
                chars.Insert(c + 1, '्');
                p++;
            }
            return new string(chars.ToArray());
        }
    }
}
