/*
 * Drives KeyboardEngine and LearnKeys for the four keyboards: qwerty, mangal-inscript,
 * mangal-remington and krutidev. Text is turned into keys with LearnKeys.KeyFor, typed through
 * engine.Type with no OS text, and joined and passed through Render. The tests check that the
 * result is the text again. They also check that LineUnits splits a line into units that each
 * carry their keys, and that it refuses text a keyboard cannot type. KrutiDev.ToUnicode is checked
 * separately, turning kept Latin keystrokes into Devanagari by moving ि and reph and joining half
 * letters.
 */
using System.Collections.Generic;
using System.Linq;
using GT.Core.Keyboards;
using GT.Core.Learn;
using GT.Core.Text;
using Xunit;

namespace GT.Core.Tests
{
    public class KeyboardTests
    {
        /// <summary>Types a buffer key by key as the exam box does: each key's physical code, Shift, and no OS text.</summary>
        private static string TypeKeys(KeyboardEngine engine, IEnumerable<(string Code, bool Shift, bool AltGr)> keys) =>
            engine.Render(string.Concat(keys.Select(k => engine.Type(k.Code, k.Shift, k.AltGr, null))));

        /// <summary>
        /// Maps each code point to its key and Shift state, with AltGr always off. The call to
        /// .Value throws if a character has no key in the given language, so the test text must be
        /// fully typeable.
        /// </summary>
        private static IEnumerable<(string, bool, bool)> KeysOf(string text, string language) =>
            Js.CodePoints(text).Select(ch => LearnKeys.KeyFor(ch, language).Value).Select(k => (k.Code, k.Shift, false));

        // ---- qwerty

        [Fact]
        public void QwertyTypesAnEnglishSentence()
        {
            const string sentence = "The Quick (brown) fox: 42 jumps!";
            Assert.Equal(sentence, TypeKeys(KeyboardEngine.For("qwerty"), KeysOf(sentence, "english")));
        }

        /// <summary>
        /// When Windows supplies text, that text wins for Latin letters, for example with Caps Lock
        /// on. Non-Latin text is replaced by the layout's own character for the physical key, and
        /// keys the layout does not map keep the Windows text unchanged.
        /// </summary>
        [Theory]
        [InlineData("KeyA", false, "A", "A")]     // Caps Lock on: Windows' own letter stays
        [InlineData("KeyF", false, "ि", "f")]     // Windows types Hindi: the physical key decides
        [InlineData("Numpad5", false, "5", "5")]  // a key the layout does not map keeps Windows' text
        public void QwertyKeepsLatinTextFromWindowsAndMapsTheRest(string code, bool shift, string os, string want) =>
            Assert.Equal(want, KeyboardEngine.For("qwerty").Type(code, shift, false, os));

        [Fact]
        public void QwertyLineUnitsAreCharactersWithTheirShift()
        {
            // H is pressed with the left Shift and A with the right one, so Shift goes on the hand
            // opposite the letter. A shifted key gets a "+" suffix in its id. LineUnits returns
            // null when the keyboard cannot type the line, as qwerty cannot type Devanagari.
            var units = LearnKeys.LineUnits("qwerty", "Hi A", false);
            Assert.Equal(new[] { "H", "i", " ", "A" }, units.Select(u => u.Text));
            var h = units[0].Keys.Single();
            Assert.Equal(("KeyH+", "KeyH", "ShiftLeft"), (h.Id, h.Code, h.ShiftCode));
            Assert.Equal("ShiftRight", units[3].Keys.Single().ShiftCode);   // Shift on the other hand
            Assert.Equal("Space", units[2].Keys.Single().Id);
            Assert.Null(LearnKeys.LineUnits("qwerty", "नमस्ते", false));
        }

        [Theory]
        [InlineData("qwerty", "KeyA+", "Shift + A")]
        [InlineData("qwerty", "Digit1", "1")]
        [InlineData("mangal-inscript", "KeyF+", "इ (Shift + F)")]
        [InlineData("mangal-inscript", "Digit7+", "क्ष (Shift + 7)")]
        [InlineData("krutidev", "KeyZ+", "र् (Shift + Z)")]
        [InlineData("mangal-remington", "KeyD+", "क् (Shift + D)")]
        [InlineData("krutidev", "Space", "Space")]
        public void KeyNameSaysTheShiftAndTheLetter(string keyboard, string id, string want) =>
            Assert.Equal(want, LearnKeys.KeyName(keyboard, id));

        /// <summary>
        /// Round-trips every key: UnitFor gives what the key and Shift type, and KeyFor must lead
        /// back to the same key. Inscript is looked up as Hindi, while the other keyboards type
        /// Latin keystrokes and so use English. Space is only tried unshifted.
        /// </summary>
        [Theory]
        [InlineData("qwerty")]
        [InlineData("krutidev")]
        [InlineData("mangal-remington")]
        [InlineData("mangal-inscript")]
        public void KeyForAndUnitForAgreeOnEveryKey(string keyboard)
        {
            var language = keyboard == "mangal-inscript" ? "hindi" : "english";
            foreach (var code in Layouts.KeyRows.SelectMany(r => r).Append("Backslash").Append("Space"))
                foreach (var shift in code == "Space" ? new[] { false } : new[] { false, true })
                    Assert.Equal((code, shift), LearnKeys.KeyFor(LearnKeys.UnitFor(keyboard, code, shift), language));
        }

        [Theory]
        [InlineData("Space", "th")]
        [InlineData("KeyF+", "li")]
        [InlineData("Semicolon", "rp")]
        [InlineData("char:x", "th")]
        public void FingerOfGivesAFingerOfTheList(string id, string want)
        {
            // Both a plain key and a "char:" id must resolve to an entry of LearnKeys.Fingers.
            Assert.Equal(want, LearnKeys.FingerOf(id));
            Assert.Contains(LearnKeys.FingerOf(id), LearnKeys.Fingers);
        }

        // ---- mangal-inscript

        [Fact]
        public void InscriptTypesHindiWithShiftConjunctsAndAltGr()
        {
            // Each tuple is code, Shift, AltGr. Shift+7 gives the whole conjunct क्ष, AltGr on the
            // digit row gives Devanagari digits, Shift+AltGr+Slash gives ?, and Shift+Period gives
            // ।.
            var keys = new[]
            {
                ("KeyK", false, false), ("Digit7", true, false), ("KeyE", false, false), ("Space", false, false),
                ("KeyC", false, false), ("KeyS", false, false), ("KeyX", false, false), ("Space", false, false),
                ("Digit1", false, true), ("Digit2", false, true), ("Slash", true, true), ("Period", true, false),
            };
            Assert.Equal("कक्षा में १२?।", TypeKeys(KeyboardEngine.For("mangal-inscript"), keys));
        }

        [Fact]
        public void InscriptFromWindowsPassesThrough()
        {
            // The second argument makes the engine pass Windows text through unchanged. Without
            // it, the layout maps KeyF to ि even when Windows sends "f".
            var engine = KeyboardEngine.For("mangal-inscript", true);
            Assert.Equal(EngineKind.Inscript, engine.Kind);
            Assert.Equal("ि", engine.Type("KeyF", false, false, "ि"));
            Assert.Equal("ि", KeyboardEngine.For("mangal-inscript").Type("KeyF", false, false, "f"));
        }

        [Fact]
        public void InscriptConjunctIsThreeStepsOrOneShiftKey()
        {
            // By default क्ष is taught as the three steps क, ् and ष. With the last argument true,
            // which LearnTests passes as lesson.Pool == "onePress", the single key Shift+7 is used
            // instead.
            var units = LearnKeys.LineUnits("mangal-inscript", "क्षमा", false);
            Assert.Equal(new[] { "क्ष", "मा" }, units.Select(u => u.Text));
            Assert.Equal(new[] { "KeyK", "KeyD", "Comma+" }, units[0].Keys.Select(k => k.Id));
            Assert.Equal(new[] { "Digit7+" }, LearnKeys.LineUnits("mangal-inscript", "क्षमा", true)[0].Keys.Select(k => k.Id));
        }

        /// <summary>
        /// The expected steps are K, D and Shift+Comma. Shift+7 at step 0 covers all three. K
        /// covers only itself. Shift+3 at step 1 covers none, because it types ्र where ् ष is
        /// expected. J matches nothing.
        /// </summary>
        [Theory]
        [InlineData("Digit7+", 0, 3)]   // Shift + 7 types क्ष at once
        [InlineData("KeyK", 0, 1)]
        [InlineData("Digit3+", 1, 0)]   // ्र is not ् ष
        [InlineData("KeyJ", 0, 0)]
        public void ShortcutStepsCountsWhatOneKeyCovers(string got, int at, int want)
        {
            var keys = new[] { "KeyK", "KeyD", "Comma+" }.Select(LearnKeys.ParseKeyId).ToList();
            Assert.Equal(want, LearnKeys.ShortcutSteps("mangal-inscript", got, keys, at));
        }

        [Fact]
        public void DemoBrandTypesOnInscript()
        {
            const string brand = "गवर्नमेंट टाइपिंग";
            Assert.Equal(brand, TypeKeys(KeyboardEngine.For("mangal-inscript"), KeysOf(brand, "hindi")));
        }

        // ---- mangal-remington

        [Fact]
        public void RemingtonPutsTheITypedFirstAfterItsLetter()
        {
            var engine = KeyboardEngine.For("mangal-remington");
            Assert.Equal(EngineKind.Remington, engine.Kind);
            // Remington takes ि before its consonant, as "fd" for कि, and Render moves it after
            // the consonant. Kruti-style Latin keystrokes such as "ns'k" come out as Devanagari.
            Assert.Equal("किताब हमारे देश में", TypeKeys(engine, KeysOf("fdrkc gekjs ns'k esa", "english")));
            Assert.Equal("गवर्नमेंट टाइपिंग", KeyboardEngine.Remington.Render("xouZesaV Vkbfiax"));
        }

        [Fact]
        public void RemingtonLineUnitsTypeIBeforeAndRephAfter()
        {
            // Each unit lists its keys in typing order, not text order. कि starts with the ि key
            // (KeyF) and र्म ends with the reph key (Shift+Z). Rebuilding the keystroke text with
            // UnitFor and rendering it must give the line back.
            var units = LearnKeys.LineUnits("mangal-remington", "किताब धर्म", false);
            Assert.Equal(new[] { "कि", "ता", "ब", " ", "ध", "र्म" }, units.Select(u => u.Text));
            Assert.Equal(new[] { "KeyF", "KeyD" }, units[0].Keys.Select(k => k.Id));
            Assert.Equal(new[] { "KeyE", "KeyZ+" }, units[5].Keys.Select(k => k.Id));
            var typed = string.Concat(units.SelectMany(u => u.Keys).Select(k => LearnKeys.UnitFor("mangal-remington", k.Code, k.Shift)));
            Assert.Equal("किताब धर्म", KeyboardEngine.Remington.Render(typed));
        }

        // ---- krutidev

        [Fact]
        public void KrutiDevKeepsTheKeystrokesForThePassageKruti()
        {
            // Unlike Remington, the Kruti Dev engine keeps the Latin keystrokes as typed.
            // Conversion to Unicode is a separate step.
            var engine = KeyboardEngine.For("krutidev");
            Assert.Equal(EngineKind.KrutiDev, engine.Kind);
            var typed = TypeKeys(engine, KeysOf("Hkkjr dk lafo/kku", "english"));
            Assert.Equal("Hkkjr dk lafo/kku", typed);
            Assert.Equal("भारत का संविधान", KrutiDev.ToUnicode(typed));
        }

        /// <summary>
        /// Each pair is typed Kruti Dev keystrokes and the Unicode they must convert to. These
        /// cases cover ि before a half-letter cluster, reph after a syllable, and conjunct
        /// characters outside the plain keys.
        /// </summary>
        [Theory]
        [InlineData("fLFkr", "स्थित")]                 // ि after a cluster of half letters
        [InlineData("fgUnh", "हिन्दी")]
        [InlineData("iz'u i=", "प्रश्न पत्र")]
        [InlineData("dhfrZ", "कीर्ति")]                // ि placed, then the reph before it
        [InlineData("dk;ZØe", "कार्यक्रम")]            // reph and an Alt-code conjunct
        [InlineData("/keZ vkSj", "धर्म और")]
        [InlineData("fo|ky; dksbZ", "विद्यालय कोई")]
        [InlineData("lR; gS-", "सत्य है.")]
        [InlineData("ikl ] Hkh", "पास , भी")]
        [InlineData("lM+d vkWfQl", "सड\u093Cक ऑफिस")]
        [InlineData("jk\"Vªh; fØ;k", "राष्ट्रीय क्रिया")]
        public void ToUnicodeReordersIAndRephAndJoinsHalfLetters(string kruti, string want) =>
            Assert.Equal(want, KrutiDev.ToUnicode(kruti));

        [Fact]
        public void KrutiDevLineUnitsNeedNoAltCodes()
        {
            // प्रकार takes five plain keys in total. ऊपर gets null, meaning LineUnits refuses that
            // text on this keyboard.
            var units = LearnKeys.LineUnits("krutidev", "प्रकार", false);
            Assert.Equal(new[] { "KeyI", "KeyZ", "KeyD", "KeyK", "KeyJ" }, units.SelectMany(u => u.Keys).Select(k => k.Id));
            Assert.Null(LearnKeys.LineUnits("krutidev", "ऊपर", false));
        }
    }
}
