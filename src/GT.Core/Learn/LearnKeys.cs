using System.Collections.Generic;
using System.Linq;
using System.Text;
using GT.Core.Keyboards;
using GT.Core.Text;

namespace GT.Core.Learn
{
    /// <summary>Key ids, layouts and fingers: what each key types on each course keyboard.</summary>
    public static class LearnKeys
    {
        private static readonly string[] FingerIds = { "lp", "lr", "lm", "li", "ri", "rm", "rr", "rp", "th" };

        public static IReadOnlyList<string> Fingers => FingerIds;

        public static IDictionary<string, string[]> FingerLabel { get; } = new Dictionary<string, string[]>
        {
            ["lp"] = new[] { "Left little finger", "बायीं छोटी उंगली" },
            ["lr"] = new[] { "Left ring finger", "बायीं अनामिका" },
            ["lm"] = new[] { "Left middle finger", "बायीं मध्यमा" },
            ["li"] = new[] { "Left index finger", "बायीं तर्जनी" },
            ["ri"] = new[] { "Right index finger", "दायीं तर्जनी" },
            ["rm"] = new[] { "Right middle finger", "दायीं मध्यमा" },
            ["rr"] = new[] { "Right ring finger", "दायीं अनामिका" },
            ["rp"] = new[] { "Right little finger", "दायीं छोटी उंगली" },
            ["th"] = new[] { "Thumb", "अंगूठा" },
        };

        /// <summary>The finger of each key in touch typing.</summary>
        private static readonly Dictionary<string, string> FingerByCode = Assign(
            ("lp", "Backquote Digit1 KeyQ KeyA KeyZ Tab CapsLock ShiftLeft ControlLeft"),
            ("lr", "Digit2 KeyW KeyS KeyX"),
            ("lm", "Digit3 KeyE KeyD KeyC"),
            ("li", "Digit4 Digit5 KeyR KeyT KeyF KeyG KeyV KeyB"),
            ("ri", "Digit6 Digit7 KeyY KeyU KeyH KeyJ KeyN KeyM"),
            ("rm", "Digit8 KeyI KeyK Comma"),
            ("rr", "Digit9 KeyO KeyL Period"),
            ("rp", "Digit0 Minus Equal KeyP BracketLeft BracketRight Backslash Semicolon Quote Slash Backspace Enter ShiftRight ControlRight"),
            ("th", "Space AltLeft AltRight"));

        public static string FingerOf(string keyId)
        {
            var code = (keyId ?? "").TrimEnd('+');
            return FingerByCode.TryGetValue(code, out var finger) ? finger : "th";
        }

        public static (string Char, string Label, bool Shift) KeyCap(string keyboard, string keyId)
        {
            var step = ParseKeyId(keyId);
            var shown = Shown(keyboard, step.Code, step.Shift);
            return (shown ?? (step.Code == "Space" ? "␣" : Layouts.Label(step.Code)), Layouts.Label(step.Code), step.Shift);
        }

        /// <summary>A readable name of the key: "F", "Shift + A"; on Hindi layouts the letter first, "इ (Shift + F)".</summary>
        public static string KeyName(string keyboard, string keyId)
        {
            var step = ParseKeyId(keyId);
            var key = (step.Shift ? "Shift + " : "") + Layouts.Label(step.Code);
            var shown = Shown(keyboard, step.Code, step.Shift);
            if (keyboard == "qwerty" || string.IsNullOrEmpty(shown) || shown == Layouts.Label(step.Code)) return key;
            return shown + " (" + key + ")";
        }

        public static (string Code, bool Shift)? KeyFor(string ch, string language)
        {
            if (string.IsNullOrEmpty(ch)) return null;
            if (ch == " ") return ("Space", false);
            bool hindi = language == "hindi";
            if (hindi && ch.Length == 1 && ch[0] >= '०' && ch[0] <= '९') return ("Digit" + (ch[0] - '०'), false);
            var table = hindi ? Layouts.Inscript : Layouts.English;
            foreach (var code in Layouts.Codes)
            {
                if (table[code][0] == ch) return (code, false);
                if (table[code][1] == ch) return (code, true);
            }
            return null;
        }

        public static string KeyId(string code, bool shift) => code + (shift ? "+" : "");

        public static KeyStep Step(string code, bool shift) => new KeyStep
        {
            Id = KeyId(code, shift),
            Code = code,
            Shift = shift,
            // Shift is held by the other hand than the key's.
            ShiftCode = shift ? (FingerOf(code).StartsWith("l") ? "ShiftRight" : "ShiftLeft") : null,
        };

        public static KeyStep ParseKeyId(string id)
        {
            id = id ?? "";
            bool shift = id.Length > 1 && id.EndsWith("+");
            return Step(shift ? id.Substring(0, id.Length - 1) : id, shift);
        }

        /// <summary>
        /// What a key adds to the typed text: the InScript character, or on English, Kruti Dev and
        /// Remington the Latin keystroke (Remington shows it through KeyboardEngine.Remington.Render).
        /// </summary>
        public static string UnitFor(string keyboard, string code, bool shift)
        {
            if (code == "Space") return " ";
            var table = keyboard == "mangal-inscript" ? Layouts.Inscript : Layouts.English;
            return code != null && table.TryGetValue(code, out var chars) ? chars[shift ? 1 : 0] : null;
        }

        public static IDictionary<string, string> KeyLabels(string keyboard) =>
            Layouts.Codes.ToDictionary(code => code, code => Shown(keyboard, code, false));

        /// <summary>
        /// A line split into the units typed one after another (a character, or on Hindi layouts an akshara)
        /// with the keys of each; null when a character cannot be typed on this keyboard. With
        /// <paramref name="onePress"/>, InScript types ्र र् ज्ञ त्र क्ष श्र with their single Shift key.
        /// </summary>
        public static List<TextUnit> LineUnits(string keyboard, string line, bool onePress)
        {
            if (line == null) return null;
            var units = new List<TextUnit>();
            var pieces = keyboard == "qwerty" ? Js.CodePoints(line).ToList() : Aksharas(line);
            foreach (var piece in pieces)
            {
                var keys = KeysOf(keyboard, piece, onePress);
                if (keys == null) return null;
                units.Add(new TextUnit { Text = piece, Keys = keys });
            }
            return units;
        }

        /// <summary>
        /// How many steps of the unit, from <paramref name="at"/>, the press <paramref name="got"/> completes:
        /// 1 for the wanted key, more when its one key types what several steps type (InScript Shift + 7 for
        /// क ् ष), 0 for a wrong key.
        /// </summary>
        public static int ShortcutSteps(string keyboard, string got, List<KeyStep> unitKeys, int at)
        {
            if (got == null || unitKeys == null || at < 0 || at >= unitKeys.Count) return 0;
            if (unitKeys[at].Id == got) return 1;
            var press = ParseKeyId(got);
            var text = UnitFor(keyboard, press.Code, press.Shift);
            if (string.IsNullOrEmpty(text)) return 0;
            var steps = new StringBuilder();
            for (int n = at; n < unitKeys.Count && steps.Length < text.Length; n++)
            {
                steps.Append(UnitFor(keyboard, unitKeys[n].Code, unitKeys[n].Shift));
                if (steps.ToString() == text) return n - at + 1;
            }
            return 0;
        }

        /// <summary>What the keys type one after another: on Kruti Dev and Remington the Devanagari their keystrokes stand for.</summary>
        internal static string Typed(string keyboard, IEnumerable<KeyStep> keys)
        {
            var typed = string.Concat(keys.Select(k => UnitFor(keyboard, k.Code, k.Shift)));
            return keyboard == "krutidev" || keyboard == "mangal-remington" ? KrutiDev.ToUnicode(typed) : typed;
        }

        /// <summary>What a key shows on the layout: InScript text, the Kruti Dev glyph in Unicode, or the English character.</summary>
        private static string Shown(string keyboard, string code, bool shift)
        {
            var typed = UnitFor(keyboard, code, shift);
            if (typed == null || typed == " ") return null;
            return keyboard == "krutidev" || keyboard == "mangal-remington" ? KrutiDev.ToUnicode(typed) : typed;
        }

        private static List<KeyStep> KeysOf(string keyboard, string piece, bool onePress)
        {
            if (keyboard == "mangal-inscript") return InscriptKeys(Decompose(piece), onePress);
            // Kruti Dev and Remington type the akshara as its Latin keystrokes.
            var keystrokes = keyboard == "krutidev" || keyboard == "mangal-remington" ? KrutiDev.FromUnicode(Decompose(piece)) : piece;
            if (keystrokes == null) return null;
            var keys = new List<KeyStep>();
            foreach (var ch in Js.CodePoints(keystrokes))
            {
                var key = KeyFor(ch, "english");
                if (key == null) return null;
                keys.Add(Step(key.Value.Code, key.Value.Shift));
            }
            return keys;
        }

        private static List<KeyStep> InscriptKeys(string piece, bool onePress)
        {
            var keys = new List<KeyStep>();
            int at = 0;
            while (at < piece.Length)
            {
                string one = onePress
                    ? Layouts.Inscript.Values.Select(v => v[1]).FirstOrDefault(v => v.Length > 1 && string.CompareOrdinal(piece, at, v, 0, v.Length) == 0)
                    : null;
                var ch = one ?? piece.Substring(at, 1);
                var key = KeyFor(ch, "hindi");
                if (key == null) return null;
                keys.Add(Step(key.Value.Code, key.Value.Shift));
                at += ch.Length;
            }
            return keys;
        }

        /// <summary>Splits Devanagari text into aksharas: a consonant cluster with its signs, or any other character.</summary>
        private static List<string> Aksharas(string line)
        {
            var units = new List<string>();
            var current = new StringBuilder();
            foreach (var cp in Js.CodePoints(line))
            {
                char c = cp[0];
                bool joins = current.Length > 0 && cp.Length == 1
                    && (IsSign(c) || c == '\u200D' || c == '\u200C'
                        || (current[current.Length - 1] == '्' && KrutiDev.IsConsonant(c)));
                if (!joins && current.Length > 0)
                {
                    units.Add(current.ToString());
                    current.Clear();
                }
                current.Append(cp);
            }
            if (current.Length > 0) units.Add(current.ToString());
            return units;
        }

        private static bool IsSign(char c) => (c >= '\u0900' && c <= '\u0903') || (c >= '\u093A' && c <= '\u094F') || (c >= '\u0955' && c <= '\u0957') || c == '\u0962' || c == '\u0963';

        /// <summary>Nukta letters as letter + ़, the way the keys type them.</summary>
        private static string Decompose(string s)
        {
            if (s.IndexOfAny(Precomposed) < 0) return s;
            var sb = new StringBuilder();
            foreach (var c in s)
            {
                int i = System.Array.IndexOf(Precomposed, c);
                sb.Append(i < 0 ? c.ToString() : BaseOf[i] + "़");
            }
            return sb.ToString();
        }

        private static readonly char[] Precomposed = { '\u0958', '\u0959', '\u095A', '\u095B', '\u095C', '\u095D', '\u095E', '\u095F' };
        private static readonly string[] BaseOf = { "क", "ख", "ग", "ज", "ड", "ढ", "फ", "य" };

        private static Dictionary<string, string> Assign(params (string Finger, string Codes)[] groups)
        {
            var map = new Dictionary<string, string>();
            foreach (var (finger, codes) in groups)
                foreach (var code in codes.Split(' ')) map[code] = finger;
            return map;
        }
    }
}
