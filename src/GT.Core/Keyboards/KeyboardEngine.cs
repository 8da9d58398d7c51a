using System.Linq;

namespace GT.Core.Keyboards
{
    /// <summary>Maps physical keys to a keyboard layout's characters.</summary>
    public class KeyboardEngine
    {
        private KeyboardEngine(string keyboard, EngineKind kind, bool osInscript)
        {
            Keyboard = keyboard;
            Kind = kind;
            OsInscript = osInscript;
        }

        public EngineKind Kind { get; }

        /// <summary>The layout id: "qwerty", "krutidev", "mangal-remington" or "mangal-inscript".</summary>
        public string Keyboard { get; }

        /// <summary>Windows already types InScript: the characters it gives pass through.</summary>
        public bool OsInscript { get; }

        public static KeyboardEngine For(string keyboard, bool osInscript = false)
        {
            switch (keyboard)
            {
                case "mangal-inscript": return new KeyboardEngine(keyboard, EngineKind.Inscript, osInscript);
                case "mangal-remington": return new KeyboardEngine(keyboard, EngineKind.Remington, false);
                case "krutidev": return new KeyboardEngine(keyboard, EngineKind.KrutiDev, false);
                default: return new KeyboardEngine("qwerty", EngineKind.Qwerty, false);
            }
        }

        /// <summary>
        /// The text one key press adds to the typed buffer: the layout's character for the physical key
        /// <paramref name="code"/> (a DOM code such as "KeyF"), with Shift and AltGr (Ctrl + Alt or right Alt).
        /// <paramref name="osText"/> is what Windows typed for the press; it is kept where Windows already
        /// types the layout (English letters as Windows gives them, with Caps Lock; InScript on a Hindi
        /// Windows) and for keys the layout does not map (the number pad).
        /// Remington and Kruti Dev add the Latin keystroke; <see cref="Render"/> shows it.
        /// </summary>
        public string Type(string code, bool shift, bool altGr, string osText)
        {
            if (Kind == EngineKind.Inscript && OsInscript) return osText;
            if (code == "Space") return " ";
            if (Kind == EngineKind.Inscript)
            {
                if (code != null && altGr)
                    return Layouts.InscriptAltGr.TryGetValue(code + (shift ? "+" : ""), out var marked) ? marked : "";
                return code != null && Layouts.Inscript.TryGetValue(code, out var hindi) ? hindi[shift ? 1 : 0] : osText;
            }
            if (!string.IsNullOrEmpty(osText) && osText.All(c => c >= ' ' && c < 127)) return osText;
            return code != null && Layouts.English.TryGetValue(code, out var latin) && !altGr ? latin[shift ? 1 : 0] : osText;
        }

        /// <summary>The text a typed buffer stands for: Remington keystrokes become Unicode; the rest is as typed.</summary>
        public string Render(string buffer) => Kind == EngineKind.Remington ? Remington.Render(buffer) : buffer;

        /// <summary>Shows a Remington key buffer as the text it stands for.</summary>
        public static class Remington
        {
            /// <summary>Remington (GAIL) keys are the Kruti Dev keys: ि typed before its letter, the reph after its syllable.</summary>
            public static string Render(string buffer) => KrutiDev.ToUnicode(buffer);
        }
    }
}
