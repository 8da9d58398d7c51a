using System.Collections.Generic;

namespace GT.Core.Keyboards
{
    /// <summary>Keyboard layouts: the key rows and the labels of each physical key.</summary>
    public static class Layouts
    {
        public static readonly IReadOnlyList<string[]> KeyRows = new List<string[]>
        {
            new[] { "Backquote", "Digit1", "Digit2", "Digit3", "Digit4", "Digit5", "Digit6", "Digit7", "Digit8", "Digit9", "Digit0", "Minus", "Equal" },
            new[] { "KeyQ", "KeyW", "KeyE", "KeyR", "KeyT", "KeyY", "KeyU", "KeyI", "KeyO", "KeyP", "BracketLeft", "BracketRight" },
            new[] { "KeyA", "KeyS", "KeyD", "KeyF", "KeyG", "KeyH", "KeyJ", "KeyK", "KeyL", "Semicolon", "Quote" },
            new[] { "KeyZ", "KeyX", "KeyC", "KeyV", "KeyB", "KeyN", "KeyM", "Comma", "Period", "Slash" },
        };

        /// <summary>Every character key: the rows, then Backslash (drawn at the end of the Q row).</summary>
        internal static readonly string[] Codes = Flatten();

        /// <summary>The US English layout: code to [unshifted, shifted] character.</summary>
        internal static readonly Dictionary<string, string[]> English = Table(
            "` 1 2 3 4 5 6 7 8 9 0 - = q w e r t y u i o p [ ] a s d f g h j k l ; ' z x c v b n m , . / \\",
            "~ ! @ # $ % ^ & * ( ) _ + Q W E R T Y U I O P { } A S D F G H J K L : \" Z X C V B N M < > ? |");

        /// <summary>The Windows Hindi (Traditional) InScript layout: code to [unshifted, shifted] text.</summary>
        internal static readonly Dictionary<string, string[]> Inscript = Table(
            "ॊ 1 2 3 4 5 6 7 8 9 0 - ृ ौ ै ा ी ू ब ह ग द ज ड ़ ो े ् ि ु प र क त च ट ॆ ं म न व ल स , . य ॉ",
            "ऒ ऍ ॅ ्र र् ज्ञ त्र क्ष श्र ( ) ः ऋ औ ऐ आ ई ऊ भ ङ घ ध झ ढ ञ ओ ए अ इ उ फ ऱ ख थ छ ठ ऎ ँ ण ऩ ऴ ळ श ष । य़ ऑ");

        /// <summary>
        /// InScript with Ctrl + Alt (right Alt): Hindi digits, and the English marks whose keys type letters
        /// (key id, "+" for Shift, to text).
        /// </summary>
        internal static readonly Dictionary<string, string> InscriptAltGr = AltGr();

        public static Dictionary<string, string[]> For(string language)
        {
            var table = language == "hindi" ? Inscript : English;
            var labels = new Dictionary<string, string[]>();
            foreach (var kv in table) labels[kv.Key] = (string[])kv.Value.Clone();
            return labels;
        }

        /// <summary>The Latin label printed on a key ("F", "1", "Space", "Shift").</summary>
        internal static string Label(string code)
        {
            if (code == null) return "";
            if (code.StartsWith("Key") && code.Length == 4) return code.Substring(3);
            if (code.StartsWith("Digit") && code.Length == 6) return code.Substring(5);
            if (English.TryGetValue(code, out var chars)) return chars[0];
            switch (code)
            {
                case "ShiftLeft": case "ShiftRight": return "Shift";
                case "ControlLeft": case "ControlRight": return "Ctrl";
                case "AltLeft": case "AltRight": return "Alt";
                case "CapsLock": return "Caps Lock";
                default: return code;
            }
        }

        private static string[] Flatten()
        {
            var codes = new List<string>();
            foreach (var row in KeyRows) codes.AddRange(row);
            codes.Add("Backslash");
            return codes.ToArray();
        }

        private static Dictionary<string, string[]> Table(string normal, string shifted)
        {
            var n = normal.Split(' ');
            var s = shifted.Split(' ');
            var table = new Dictionary<string, string[]>();
            for (int i = 0; i < Codes.Length; i++) table[Codes[i]] = new[] { n[i], s[i] };
            return table;
        }

        private static Dictionary<string, string> AltGr()
        {
            var map = new Dictionary<string, string>();
            for (int d = 0; d <= 9; d++) map["Digit" + d] = ((char)('०' + d)).ToString();
            map["Digit1+"] = "!";
            map["Slash+"] = "?";
            map["Semicolon"] = ";";
            map["Semicolon+"] = ":";
            map["Quote"] = "'";
            map["Quote+"] = "\"";
            return map;
        }
    }
}
