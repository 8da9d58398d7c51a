/*
 * Exercises the practice page's settings, exam building and own-text handling through xUnit facts
 * and theories. Raw JSON goes through Practice.Sanitize. Sanitized settings plus an optional rule
 * source, found with RuleSources and FindSource, go to Build, ApplySource, WithKeyboard and Query.
 * User text goes through OwnText.Prepare, SplitParts, Make and OwnPassage, and the tests check the
 * id round trip, list trimming, store filtering and untypeable-character reports. The only shared
 * state is the static Catalogue built with the Variant helper.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GT.Core.Models;
using GT.Core.Typing;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GT.Core.Tests
{
    public class PracticeTests
    {
        /// <summary>
        /// Builds a 900-second variant with a 25 wpm target, one "General" profile and a
        /// 2000-character passage. Only lockSubmit varies, so tests can tell which screen rules
        /// came from a source and which from the page.
        /// </summary>
        private static ExamVariant Variant(string id, string language, string keyboard, bool lockSubmit = false) => new ExamVariant
        {
            Id = id, Label = id, Language = language, Keyboards = new List<string> { keyboard },
            DurationSec = 900, TargetWpm = 25, SpeedBasis = "duration",
            Profiles = new List<ScoringProfile> { new ScoringProfile { Label = "General" } },
            Passage = new PassageSpec { Size = 2000, Unit = "chars" },
            Screen = new ScreenRules { Look = "standard", Backspace = "disabled", LockSubmit = lockSubmit, StopAtLimit = true, HighlightCurrentWord = false },
        };

        /// <summary>
        /// Three exams, so RuleSources has something to skip. The draft exam and the "practice"
        /// exam are expected to be left out, leaving the two ssc-chsl variants: English with
        /// LockSubmit on and Hindi with it off.
        /// </summary>
        private static readonly List<Exam> Catalogue = new List<Exam>
        {
            new Exam { Slug = "ssc-chsl", ShortName = "SSC CHSL", Status = "published", Variants = new List<ExamVariant> { Variant("english", "english", "qwerty", true), Variant("hindi", "hindi", "mangal-inscript") } },
            new Exam { Slug = "draft-exam", ShortName = "Draft", Status = "draft", Variants = new List<ExamVariant> { Variant("english", "english", "qwerty") } },
            new Exam { Slug = "practice", ShortName = "Practice", Status = "published", Variants = new List<ExamVariant> { Variant("custom", "english", "qwerty") } },
        };

        // ---- settings as stored

        [Fact]
        public void SanitizeKeepsValidSettingsWhateverTheKeyCase()
        {
            // JObject.FromObject keeps the C# property names, so the first form has PascalCase
            // keys while the web form uses camelCase; Sanitize must read both to the same
            // settings.
            var c = Practice.Default.With(x => { x.Keyboard = "krutidev"; x.DurationMin = 2.5; x.Limit = 3000; x.Rules = "ssc-chsl:hindi"; x.Backspace = "current-word"; x.Look = "standard"; x.Sound = true; x.Highlight = false; x.TargetWpm = 27; });
            var web = new JObject { ["keyboard"] = "krutidev", ["durationMin"] = 2.5, ["limit"] = 3000, ["rules"] = "ssc-chsl:hindi", ["backspace"] = "current-word", ["look"] = "standard", ["sound"] = true, ["highlight"] = false, ["targetWpm"] = 27 };
            // Comparing the serialised strings checks every property at once, including those left
            // at their defaults.
            foreach (var raw in new[] { JObject.FromObject(c), web })
                Assert.Equal(JObject.FromObject(c).ToString(), JObject.FromObject(Practice.Sanitize(raw)).ToString());
        }

        /// <summary>
        /// Empty or non-object input falls back to qwerty, 10 minutes, 35 wpm, no limit, "standard"
        /// rules, "allowed" backspace and "tcs" look. Out-of-range numbers clamp: 0.01 minutes
        /// becomes 10/60 and 999 becomes 180, while target 500 becomes 80 and 1 becomes 10. Unknown
        /// keyboard, rules, backspace and look values revert. A limit of 1234 or 2000.5 becomes 0,
        /// and the string "5" for minutes is ignored. The default target follows the keyboard: 30
        /// for mangal-remington against 35 for qwerty.
        /// </summary>
        [Theory]
        [InlineData("{}", "qwerty", 10.0, 35.0, 0, "standard", "allowed", "tcs")]
        [InlineData("[1,2]", "qwerty", 10.0, 35.0, 0, "standard", "allowed", "tcs")]
        [InlineData("{\"keyboard\":\"dvorak\",\"durationMin\":0.01,\"targetWpm\":500,\"limit\":1234,\"rules\":\"drop table\",\"backspace\":\"x\",\"look\":\"x\"}", "qwerty", 10 / 60.0, 80.0, 0, "standard", "allowed", "tcs")]
        [InlineData("{\"keyboard\":\"mangal-inscript\",\"durationMin\":999,\"targetWpm\":1}", "mangal-inscript", 180.0, 10.0, 0, "standard", "allowed", "tcs")]
        [InlineData("{\"keyboard\":\"mangal-remington\",\"durationMin\":\"5\",\"limit\":2000.5}", "mangal-remington", 10.0, 30.0, 0, "standard", "allowed", "tcs")]
        public void SanitizeClampsAndDefaults(string json, string keyboard, double minutes, double target, int limit, string rules, string backspace, string look)
        {
            // JToken.Parse rather than JObject.Parse, so the array row reaches Sanitize as a
            // non-object token.
            var c = Practice.Sanitize(JToken.Parse(json));
            Assert.Equal((keyboard, minutes, target, limit, rules, backspace, look), (c.Keyboard, c.DurationMin, c.TargetWpm, c.Limit, c.Rules, c.Backspace, c.Look));
        }

        [Fact]
        public void SanitizeTakesOnlyTrueBooleans()
        {
            // A non-boolean is ignored rather than coerced: "yes" leaves Helpers false, 0 leaves
            // Highlight true, and a real true turns Fullscreen on.
            var c = Practice.Sanitize(JObject.Parse("{\"helpers\":\"yes\",\"highlight\":0,\"fullscreen\":true}"));
            Assert.Equal((false, true, true), (c.Helpers, c.Highlight, c.Fullscreen));
        }

        // ---- the practice exam

        [Fact]
        public void BuildGivesThePracticeExamAndCustomVariant()
        {
            // With no source, Build makes the "practice" exam with a "custom" variant. Its
            // language comes from the keyboard, and DurationMin 2.5 becomes 2.5 × 60 = 150
            // seconds.
            var c = Practice.Default.With(x => { x.Keyboard = "mangal-inscript"; x.DurationMin = 2.5; x.TargetWpm = 28; x.Limit = 0; x.Backspace = "disabled"; x.Sound = true; });
            var (exam, v) = Practice.Build(c, null);
            Assert.Equal(("practice", "custom", "hindi", 150.0, 28.0), (exam.Slug, v.Id, v.Language, v.DurationSec, v.TargetWpm));
            // The practice exam has one variant, so looking one up with a null id returns it.
            Assert.Same(v, exam.FindVariant(null));
            Assert.Equal(new[] { "mangal-inscript" }, v.Keyboards);
            Assert.NotNull(v.Custom);
            Assert.Single(v.Profiles);
            Assert.Equal((0, "chars"), (v.Passage.Size, v.Passage.Unit));
            // With Limit 0 the passage size is 0, StopAtLimit is false and the passage may repeat.
            // Backspace carries over as is, and Sound true becomes SoundDefault "on".
            Assert.Equal((true, false, "disabled", "on"), (v.Screen.AllowRepeatPassage, v.Screen.StopAtLimit, v.Screen.Backspace, v.Screen.SoundDefault));

            // A limit flips those three: size 2000, stop at the limit, no repeat.
            var limited = Practice.Build(c.With(x => x.Limit = 2000), null).Variant;
            Assert.Equal((2000, true, false), (limited.Passage.Size, limited.Screen.StopAtLimit, limited.Screen.AllowRepeatPassage));
        }

        [Fact]
        public void BuildScoresLikeTheSourceButKeepsThePageSettings()
        {
            // The English source has LockSubmit on, which the page settings cannot set, so it
            // shows which screen rules are taken from the source.
            var source = Practice.FindSource(Practice.RuleSources(Catalogue), "ssc-chsl:english");
            var c = Practice.Default.With(x => { x.Rules = source.Key; x.StopAtLimit = false; x.Look = "tcs"; });
            var v = Practice.Build(c, source).Variant;
            // Assert.Same: the source's profile list is shared, not copied.
            Assert.Same(source.Variant.Profiles, v.Profiles);
            Assert.Equal(("duration", 2000, "chars"), (v.SpeedBasis, v.Passage.Size, v.Passage.Unit));
            // LockSubmit, speed basis and passage size come from the source, while StopAtLimit and
            // Look stay as the page set them.
            Assert.Equal((true, false, "tcs"), (v.Screen.LockSubmit, v.Screen.StopAtLimit, v.Screen.Look));
            // The source variant's own Look is untouched by Build.
            Assert.Equal("standard", source.Variant.Screen.Look);

            // A source of the other language does not apply.
            var hindi = Practice.FindSource(Practice.RuleSources(Catalogue), "ssc-chsl:hindi");
            // Default settings use qwerty, so a Hindi source is ignored and the single profile
            // falls back to "Standard".
            Assert.Equal("Standard", Practice.Build(c, hindi).Variant.Profiles.Single().Label);
        }

        [Fact]
        public void RuleSourcesAreThePublishedExamVariants()
        {
            var sources = Practice.RuleSources(Catalogue);
            // Keys are slug:variantId in catalogue order, and neither the draft exam nor the
            // "practice" exam appears.
            Assert.Equal(new[] { "ssc-chsl:english", "ssc-chsl:hindi" }, sources.Select(s => s.Key));
            // "standard" and unknown keys give null, and a null catalogue gives an empty list.
            Assert.Null(Practice.FindSource(sources, "standard"));
            Assert.Null(Practice.FindSource(sources, "gone:english"));
            Assert.Empty(Practice.RuleSources(null));
        }

        [Fact]
        public void ApplySourceCopiesTheExamsTimeTargetAndScreen()
        {
            var source = Practice.FindSource(Practice.RuleSources(Catalogue), "ssc-chsl:hindi");
            // ApplySource takes the key, the variant's first keyboard, 900 seconds as 15.0
            // minutes, the 25 wpm target and the screen's look, backspace, highlight and
            // stop-at-limit.
            var c = Practice.ApplySource(Practice.Default, source);
            Assert.Equal(("ssc-chsl:hindi", "mangal-inscript", 15.0, 25.0), (c.Rules, c.Keyboard, c.DurationMin, c.TargetWpm));
            Assert.Equal(("standard", "disabled", false, true), (c.Look, c.Backspace, c.Highlight, c.StopAtLimit));
            // A null source resets Rules to "standard".
            Assert.Equal("standard", Practice.ApplySource(c, null).Rules);
        }

        [Fact]
        public void WithKeyboardMovesTheRulesToTheOtherLanguage()
        {
            var sources = Practice.RuleSources(Catalogue);
            var english = Practice.ApplySource(Practice.Default, sources[0]);
            // A keyboard of the same language keeps the current rules.
            Assert.Equal("ssc-chsl:english", Practice.WithKeyboard(english, "qwerty", sources).Rules);
            // Switching to a Hindi keyboard finds the same exam's Hindi variant by its slug.
            var hindi = Practice.WithKeyboard(english, "krutidev", sources);
            Assert.Equal(("krutidev", "ssc-chsl:hindi"), (hindi.Keyboard, hindi.Rules));

            // No twin in the other language: standard scoring and that language's usual target.
            var alone = Practice.WithKeyboard(english, "mangal-remington", sources.Take(1).ToList());
            // 30.0 is the same default target that Sanitize gives mangal-remington.
            Assert.Equal(("mangal-remington", "standard", 30.0), (alone.Keyboard, alone.Rules, alone.TargetWpm));
            // An unknown keyboard returns the settings object itself, unchanged.
            Assert.Same(english, Practice.WithKeyboard(english, "dvorak", sources));
        }

        [Fact]
        public void QueryAsksForTheKeyboardsLanguageAndTheExamsLength()
        {
            var sources = Practice.RuleSources(Catalogue);
            // Language follows the keyboard, and without a source no minimum word count is asked.
            var plain = Practice.Query(Practice.Default.With(x => x.Keyboard = "krutidev"), null);
            Assert.Equal(("hindi", 0), (plain.Language, plain.MinWords));
            var exam = Practice.Query(Practice.Default, sources[0]);
            // The English ssc-chsl source asks for at least 400 words.
            Assert.Equal(("english", 400), (exam.Language, exam.MinWords));
            Assert.NotEqual(plain.Key, exam.Key);
            // Changing only the duration keeps the key, so the passage request does not depend on
            // time.
            Assert.Equal(exam.Key, Practice.Query(Practice.Default.With(x => x.DurationMin = 5), sources[0]).Key);
        }

        /// <summary>
        /// Whole minutes and leftover seconds are named separately, with a zero part left out and
        /// "minute" singular for one: 2.5 gives 2 minutes and 0.5 × 60 = 30 seconds.
        /// </summary>
        [Theory]
        [InlineData(0.5, "30 seconds")]
        [InlineData(1, "1 minute")]
        [InlineData(2.5, "2 minutes 30 seconds")]
        [InlineData(10, "10 minutes")]
        public void FmtDurationSaysMinutesAndSeconds(double minutes, string want) => Assert.Equal(want, Practice.FmtDuration(minutes));

        // ---- own texts

        [Theory]
        [InlineData("Hello  “world”\r\nIt’s\u00a0fine — really…\r\n\r\n\r\n\u200bEnd", "Hello \"world\"\nIt's fine - really...\n\nEnd", "english", false)]
        [InlineData(" मेरा नाम  राम है।\n", "मेरा नाम राम है।", "hindi", false)]
        [InlineData("esjk uke jke gSA ;g vPNk gSA", "मेरा नाम राम है। यह अच्छा है।", "hindi", true)]
        [InlineData("The dk and ds of the test", "The dk and ds of the test", "english", false)]
        public void PrepareNormalisesConvertsKrutiDevAndFindsTheLanguage(string raw, string text, string language, bool kruti)
        {
            // Row one: curly quotes, the typographic apostrophe, the no-break space, the em dash
            // and the ellipsis become ASCII, CRLF becomes LF, a run of blank lines shrinks to one,
            // doubled spaces collapse and the zero-width space goes. Row two: Hindi is trimmed and
            // recognised. Row three: Kruti Dev-encoded text is converted and flagged. Row four:
            // English containing a few short letter pairs stays English and is not converted.
            var p = OwnText.Prepare(raw);
            Assert.Equal((text, language, kruti, false), (p.Text, p.Language, p.Kruti, p.Cut));
        }

        [Fact]
        public void PrepareCutsLongTextAtAWord()
        {
            // 7000 × 10 = 70000 characters, more than the cap, so the text must be cut.
            var p = OwnText.Prepare(string.Concat(Enumerable.Repeat("abcdefghi ", 7000)));
            Assert.True(p.Cut);
            Assert.EndsWith("abcdefghi", p.Text);
            // The cut ends on a whole word with no trailing space and lands between 59000
            // characters and MaxChars.
            Assert.InRange(p.Text.Length, 59000, OwnText.MaxChars);
        }

        /// <summary>
        /// Size counts words or characters per part, and size 0 keeps the whole text, newline
        /// included, as one part. "aaa bbb" is exactly 7 characters, so it fits one part. A word
        /// longer than the size stands alone rather than being split, and blank text gives no
        /// parts.
        /// </summary>
        [Theory]
        [InlineData("one two three four five", 2, "words", new[] { "one two", "three four", "five" })]
        [InlineData("one two\nthree four", 0, "words", new[] { "one two\nthree four" })]
        [InlineData("aaa bbb ccc dddd", 7, "chars", new[] { "aaa bbb", "ccc", "dddd" })]
        [InlineData("toolongword ab", 4, "chars", new[] { "toolongword", "ab" })]
        [InlineData("  ", 4, "chars", new string[0])]
        public void SplitPartsCutsAtWordEnds(string text, double size, string unit, string[] want) =>
            Assert.Equal(want, OwnText.SplitParts(text, size, unit));

        [Fact]
        public void AnOwnPassageCarriesAnIdThatLeadsBackToItsPart()
        {
            // An empty title makes Make take one from the text.
            var item = OwnText.Make("", "मेरा नाम राम है। यह अच्छा है।", "hindi", 1700000000000);
            Assert.Matches("^[a-z0-9]{4,20}$", item.Id);
            Assert.Equal("मेरा नाम राम है। यह अच्छा है।", item.Title);
            var parts = OwnText.SplitParts(item.Text, 3, "words");
            var passage = OwnText.OwnPassage(item, parts, 1);
            // The passage id built from the item and part index parses back to exactly that pair.
            Assert.True(OwnText.IsOwnId(passage.Id));
            Assert.Equal((item.Id, 1), OwnText.ParseOwnId(passage.Id).Value);
            // Part 1 of three-word parts is words four to six. Each passage also carries a Kruti
            // Dev form of its text, seen here starting part 0.
            Assert.Equal(("है। यह अच्छा", "esjk", "hindi"), (passage.Text, OwnText.OwnPassage(item, parts, 0).Kruti.Substring(0, 4), passage.Language));
            // Ids not in the own-passage form give null.
            Assert.Null(OwnText.ParseOwnId("own-x-1"));
            Assert.Null(OwnText.ParseOwnId("ssc-chsl-1"));
        }

        [Fact]
        public void WithTextPutsTheTextFirstAndKeepsTen()
        {
            // Ten items fill the list. The edited item reuses item 4's id, so WithText must
            // replace that item, not add beside it.
            var list = Enumerable.Range(0, 10).Select(i => OwnText.Make("t" + i, "text " + i, "english", 1000 + i)).ToList();
            var edited = OwnText.Make("new", "changed", "english", 5000);
            edited.Id = list[4].Id;
            var next = OwnText.WithText(list, edited);
            Assert.Equal(10, next.Count);
            Assert.Same(edited, next[0]);
            Assert.Single(next, x => x.Id == edited.Id);
            // A new eleventh item drops one so the list stays at ten.
            Assert.Equal(10, OwnText.WithText(next, OwnText.Make("more", "more", "english", 9000)).Count);
        }

        [Fact]
        public void ForStoreKeepsOnlyWhatCanBeReadBack()
        {
            var good = OwnText.Make("a", "text", "english", 1);
            var list = new List<OwnTextItem> { good, null, new OwnTextItem { Id = "BAD!", Text = "x", Language = "english" }, new OwnTextItem { Id = good.Id, Text = "again", Language = "english" }, new OwnTextItem { Id = "abcd", Text = "x", Language = "tamil" } };
            // Dropped are the null entry, an id that fails the id pattern, a second item with
            // good's id and an unsupported language; the earlier of the two same-id items wins.
            Assert.Equal(new[] { good.Id }, OwnText.ForStore(list).Select(x => x.Id));
        }

        [Theory]
        [InlineData("qwerty", "café naïve café ok", "é:2 ï:1")]
        [InlineData("mangal-inscript", "क्या यह ठीक है? हाँ, abc ठीक।", "a:1 b:1 c:1")]
        [InlineData("krutidev", "यह “सही” है।", "“:1 ”:1")]
        public void UntypeableListsWhatTheKeyboardCannotType(string keyboard, string text, string want)
        {
            // Each untypeable character is counted and listed in order of first appearance. For
            // mangal-inscript only the Latin letters count, while "?", "," and the danda pass. For
            // krutidev the curly quotes count.
            var got = OwnText.Untypeable(text, keyboard);
            Assert.Equal(want, string.Join(" ", got.Select(x => x.Ch + ":" + x.N)));
        }

        [Fact]
        public void WithoutWordsDropsTheWordsThatHaveThem()
        {
            // Every word holding a listed character goes, along with its space, but the line break
            // stays.
            Assert.Equal("ok go\nfine", OwnText.WithoutWords("café ok go naïve\nfine", new List<string> { "é", "ï" }));
        }

        /// <summary>
        /// Lowercase digits with a leading minus for negatives, as JavaScript's toString(36) gives.
        /// For example 36 gives "10", and 71 = 1 × 36 + 35 gives "-1z" once negated.
        /// </summary>
        [Theory]
        [InlineData(0, "0")]
        [InlineData(35, "z")]
        [InlineData(36, "10")]
        [InlineData(1700000000000, "loyw3v28")]
        [InlineData(-71, "-1z")]
        public void Base36IsJavaScriptsToString36(long value, string want) => Assert.Equal(want, OwnText.Base36(value));

        [Fact]
        public void TitleOfTakesTheFirstWordsOfTheFirstLine()
        {
            // Leading blank lines and spaces are skipped and only the first line is used.
            Assert.Equal("The Indian Constitution", OwnText.TitleOf("\n  The Indian Constitution\nIt was adopted in 1949."));
            // A longer line keeps its first eight words and ends with an ellipsis.
            Assert.Equal("one two three four five six seven eight…", OwnText.TitleOf("one two three four five six seven eight nine"));
            // Blank text gets the fallback title "My text".
            Assert.Matches(new Regex("^My text$"), OwnText.TitleOf(" "));
        }
    }
}
