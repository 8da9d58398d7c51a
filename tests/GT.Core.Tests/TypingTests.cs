/*
 * Tests for the live typing session: keys go into TypingSession through Type and Backspace, the
 * session shows text through a fake box, and the attempt it hands to OnFinish is checked against
 * the rules set in SessionOptions, such as Backspace limits, double spaces, word limits, passage
 * end and clock, pauses and the 5-second timeline. The clock is a field the tests move by hand, so
 * every time-dependent result is exact. Later tests cover saving and resuming, per-user screen
 * overrides on top of exam rules, counting words within a passage limit and warm-up passages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GT.Core.Keyboards;
using GT.Core.Learn;
using GT.Core.Models;
using GT.Core.Typing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GT.Core.Tests
{
    public class TypingTests
    {
        /// <summary>
        /// Stands in for the on-screen box and keeps the last text the session showed.
        /// </summary>
        private sealed class Box : ITypingBox
        {
            public string Text = "";
            public void ShowText(string text) => Text = text;
        }

        /// <summary>
        /// The fake clock in milliseconds, read by every session through the lambda passed in
        /// Start.
        /// </summary>
        private long _now;
        private readonly Box _box = new Box();
        private RawAttempt _raw;
        private readonly List<SessionState> _saves = new List<SessionState>();

        /// <summary>
        /// English on a qwerty engine with Backspace allowed and the clock starting on mount;
        /// OnSave collects every saved state and OnFinish keeps the final attempt.
        /// </summary>
        private SessionOptions Options(string text = "ab cd ef gh", double seconds = 60) => new SessionOptions
        {
            Text = text, Language = "english", Engine = KeyboardEngine.For("qwerty"), DurationSec = seconds,
            Backspace = "allowed", StartOnMount = true,
            OnSave = s => _saves.Add(s), OnFinish = r => _raw = r,
        };

        private TypingSession Start(SessionOptions o)
        {
            var s = new TypingSession(o, _box, () => _now);
            // One tick at the current clock lets a session set to start on mount begin its timing.
            s.Tick();
            return s;
        }

        /// <summary>Types a script key by key as the exam box hands keys on: '&lt;' is Backspace.</summary>
        private static void Keys(TypingSession s, string script)
        {
            foreach (var ch in script)
            {
                if (ch == '<') { s.Backspace(); continue; }
                // Looks up the key code and Shift state for the character, as the exam box would
                // pass them on; a character with no key sends a null code.
                var key = LearnKeys.KeyFor(ch.ToString(), "english");
                s.Type(key?.Code, key?.Shift ?? false, false, ch.ToString());
            }
        }

        [Fact]
        public void TypingAPassageAndSubmittingGivesTheAttempt()
        {
            var s = Start(Options());
            // "cx<d" types x, erases it and types d, so 7 key presses leave "ab cd" with one
            // Backspace and 6 character keys.
            Keys(s, "ab cx<d");
            _now = 30_000;
            s.Finish();

            Assert.Equal("ab cd", _box.Text);
            Assert.Equal("ab cd ef gh", _raw.Original);
            Assert.Equal("ab cd", _raw.Typed);
            // The clock moved from 0 to 30 000 ms before Finish, which gives 30 seconds.
            Assert.Equal(30, _raw.ElapsedSec);
            Assert.Equal((1, 7, 6), (_raw.Backspaces, _raw.KeyPresses, _raw.RawKeys.Value));
            Assert.Equal("english", _raw.Language);
            Assert.True(s.Snapshot().Finished);
        }

        [Fact]
        public void ABundledExamStopsTypingAfterTheWordThatCrossesItsKeystrokeLimit()
        {
            T Bundled<T>(string name) => JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", name)));
            // Uses a shipped exam and passage, so the test follows whatever limit the data sets.
            var variant = Bundled<List<Exam>>("exams.json").First(e => e.Slug == "up-police-computer-operator").FindVariant("english");
            var passage = Bundled<Dictionary<string, List<Passage>>>("passages.json")["up-police-computer-operator/english"][0];
            var ui = ResolvedUi.For(variant);
            var o = Options(passage.Text, variant.DurationSec);
            o.Backspace = ui.Backspace;
            o.BlockDoubleSpace = ui.BlockDoubleSpace;
            // The word limit applies only when the exam says to stop at its limit; otherwise none
            // is set.
            o.StopAtWords = ui.StopAtLimit ? ResolvedUi.WordsWithinLimit(passage.Text, variant.Passage) : (int?)null;
            var s = Start(o);
            Keys(s, passage.Text);

            var words = GT.Core.Text.Js.SplitWords(passage.Text);
            // The limit must fall inside the passage, so typing the whole passage is really
            // stopped.
            Assert.InRange(o.StopAtWords.Value, 2, words.Count - 1);
            Assert.Equal(string.Join(" ", words.Take(o.StopAtWords.Value)), s.TypedText);
            Assert.True(s.Snapshot().Chars >= variant.Passage.Size);
            // The stop comes on the first word whose end reaches the limit: with it the count is
            // at or over the size, and without it and its space the count is under.
            Assert.True(s.Snapshot().Chars - words[o.StopAtWords.Value - 1].Length - 1 < variant.Passage.Size);
        }

        [Fact]
        public void KrutiDevIsShownAsDevanagariAndMarkedAsTyped()
        {
            var o = Options("dke gS");
            o.Language = "hindi";
            o.Engine = KeyboardEngine.For("krutidev");
            o.OriginalRaw = "dke gS";
            var s = Start(o);
            // Keys go in as Kruti Dev letters on their own codes; the capital S goes in separately
            // with Shift held.
            foreach (var ch in "dke g")
                s.Type(ch == ' ' ? "Space" : "Key" + char.ToUpperInvariant(ch), false, false, ch.ToString());
            s.Type("KeyS", true, false, "S");

            // The session shows Unicode Devanagari while keeping the Kruti Dev keys as the typed
            // text of the attempt.
            Assert.Equal(KrutiDev.ToUnicode("dke gS"), s.TypedText);
            Assert.Equal(s.TypedText, _box.Text);
            s.Finish();
            Assert.Equal(("dke gS", "dke gS"), (_raw.Typed, _raw.Original));
        }

        [Theory]
        [InlineData("gekjs xk¡o esa ik¡p rkykc gSaA ¼iqjkus½ „å„†", 0)]
        [InlineData("gekj xk¡o esa ik¡p rkykc gSaA ¼iqjkus½ „å„†", 1)]
        public void AnOwnHindiTextWithAltCodeSignsIsMarkedLikeForLikeOnKrutiDev(string keys, int mistakes)
        {
            // Prepares an own Hindi passage with Devanagari digits and brackets, and types its
            // Kruti Dev form using the alt-code signs.
            var text = OwnText.Prepare("हमारे गाँव में पाँच तालाब हैं। (पुराने) २०२४").Text;
            var passage = OwnText.OwnPassage(OwnText.Make("", text, "hindi", 1), new List<string> { text }, 0);
            var o = Options(passage.Text);
            o.Language = "hindi";
            o.Engine = KeyboardEngine.For("krutidev");
            o.OriginalRaw = passage.Kruti;
            var s = Start(o);
            // Only Space has a key code; every other sign arrives as text with a null code, as an
            // alt-code entry would.
            foreach (var ch in keys) s.Type(ch == ' ' ? "Space" : null, false, false, ch.ToString());
            s.Finish();
            // The second line leaves the last letter off the first word, which is one full
            // mistake.
            Assert.Equal(mistakes, GT.Core.Scoring.Analyzer.AnalyzeAttempt(_raw, 60, false).Full);
        }

        [Theory]
        [InlineData("allowed", "abx")]
        [InlineData("disabled", "ab cd efx")]
        [InlineData("current-word", "ab cd x")]
        [InlineData("current-and-previous-word", "ab x")]
        public void BackspaceRules(string rule, string typed)
        {
            var o = Options();
            o.Backspace = rule;
            var s = Start(o);
            // The script types "ab cd ef" and then six Backspaces before x; how many of them take
            // effect depends on the rule.
            Keys(s, "ab cd ef<<<<<<x");
            // Allowed erases back to "ab", disabled erases nothing, current-word stops at the
            // start of "ef" and current-and-previous-word stops at the start of "cd".
            Assert.Equal(typed, s.TypedText);
        }

        [Theory]
        [InlineData(true, "a b")]
        [InlineData(false, "a  b")]
        public void DoubleSpace(bool block, string typed)
        {
            var o = Options();
            o.BlockDoubleSpace = block;
            var s = Start(o);
            Keys(s, "a  b");
            // Blocking drops the second space of the pair.
            Assert.Equal(typed, s.TypedText);
        }

        [Fact]
        public void AfterTheWordAtTheLimitOnlyBackspaceWorks()
        {
            var o = Options();
            o.StopAtWords = 2;
            var s = Start(o);
            Keys(s, "ab cd");
            // Once the second word is complete, neither a space nor a new letter is taken, and
            // Type reports the refusal by returning false.
            Assert.False(s.Type("Space", false, false, " "));
            Assert.False(s.Type("KeyE", false, false, "e"));
            Assert.True(s.Backspace());
            Assert.Equal("ab c", s.TypedText);

            // The screen lowers the limit mid-test: no new word may start.
            o.StopAtWords = 1;
            Keys(s, "<x");
            // The Backspace erases "c" and the word is emptied, so with a limit of one word the x
            // is refused.
            Assert.Equal("ab ", s.TypedText);
        }

        [Theory]
        [InlineData(true, false, "ab cd", 1)]
        [InlineData(false, true, "ab cd ab", 0)]
        public void EndOfThePassageLocksSpaceOrRepeats(bool lockSpace, bool repeat, string typed, int words)
        {
            var o = Options("ab cd");
            o.LockSpaceAtEnd = lockSpace;
            o.AllowRepeat = repeat;
            var s = Start(o);
            Keys(s, "ab cd ab");
            // With the space locked the final "ab" lands on the last word, so only the start of
            // the text is checked.
            Assert.StartsWith(typed, s.TypedText);
            // Current is the index of the word being typed: the lock keeps it on the last word,
            // while repeating starts the passage over at word 0.
            Assert.Equal(words, s.Snapshot().Current);
            s.Finish();
            // With repeat on, the attempt's passage grows by another copy so the extra words are
            // marked against it.
            Assert.Equal(repeat ? "ab cd ab cd" : "ab cd", _raw.Original);
        }

        [Theory]
        [InlineData(true, 0)]
        [InlineData(false, 5)]
        public void TheClockStartsOnMountOrAtTheFirstKeyAndEndsTheTest(bool onMount, double leftAt65)
        {
            var o = Options();
            o.StartOnMount = onMount;
            int started = 0;
            o.OnStart = () => started++;
            var s = Start(o);
            _now = 10_000;
            // A clock that starts on mount began at 0; otherwise it starts at the first key here,
            // at 10 seconds.
            s.Tick();
            Keys(s, "ab");
            _now = 65_000;
            // A 60-second test started at 0 has run out by 65 seconds, and reading the snapshot
            // already finishes it; one started at 10 still has 5 seconds left.
            Assert.Equal(leftAt65, s.Snapshot().RemainingSec, 3);
            Assert.Equal(onMount, _raw != null);
            _now = 80_000;
            s.Tick();

            Assert.Equal(1, started);
            // The session stops at the test length, not the clock time of the later Tick, and
            // OnStart fires once either way.
            Assert.Equal(60, _raw.ElapsedSec);
            Assert.False(s.Type("KeyC", false, false, "c"));
        }

        [Fact]
        public void PausesAreCountedAndPausedTimeIsLeftOut()
        {
            var s = Start(Options());
            Keys(s, "ab");
            _now = 10_000;
            s.Pause();
            _now = 40_000;
            // The pause at 10 seconds freezes the remaining time at 50, however long it lasts.
            Assert.Equal((true, 0, 50.0), (s.Snapshot().Paused, s.Snapshot().Countdown, s.Snapshot().RemainingSec));
            s.Resume();
            _now = 41_500;
            // Resuming starts a short countdown, during which keys are refused.
            Assert.Equal(2, s.Snapshot().Countdown);
            Assert.False(s.Type("KeyC", false, false, "c"));
            // Pausing during the countdown cancels it, and a new countdown starts on the next
            // Resume.
            s.Pause();                     // stops the countdown; not another pause
            s.Resume();
            _now = 44_600;
            Assert.False(s.Snapshot().Paused);
            Keys(s, "c");
            _now = 54_600;
            s.Finish();

            Assert.Equal("abc", _raw.Typed);
            // The second countdown ran from 41.5 to 44.5 seconds, so 10 seconds before the pause
            // and 10.1 after give 20.1, and the 34.5 seconds from 10 to 44.5 count as paused.
            Assert.Equal(20.1, _raw.ElapsedSec, 3);
            Assert.Equal(1, _raw.Pauses);
            Assert.Equal(34.5, _raw.PausedSec.Value, 3);
            // A state is saved while paused with the text typed so far.
            Assert.Contains(_saves, x => x.Paused && x.Pauses == 1 && x.Typed == "ab");
        }

        [Fact]
        public void TheTimelineCountsTypedCharactersEveryFiveSeconds()
        {
            var s = Start(Options());
            for (int i = 0; i < 12; i++)
            {
                // One key every second at half past, with the key at 7.5 seconds a Backspace.
                _now = i * 1000 + 500;
                Keys(s, i == 7 ? "<" : "a");
            }
            _now = 12_000;
            s.Finish();
            // Each full 5-second step records the characters typed so far: five by 5 seconds and
            // nine by 10, where the Backspace is not counted and takes nothing off; the last 2
            // seconds up to the finish add no entry.
            Assert.Equal(new List<int> { 5, 9 }, _raw.Timeline);
            Assert.Equal(11, _raw.RawKeys);
        }

        [Fact]
        public void ResumingASavedTestGivesTheSameResult()
        {
            RawAttempt Run(bool fromSave)
            {
                _now = 0; _raw = null; _saves.Clear();
                var s = Start(Options());
                Keys(s, "ab cd<");
                _now = 10_000;
                s.Pause();
                if (fromSave)
                {
                    // Sends the last saved state through JSON, as it would be stored, before
                    // building a new session from it.
                    var json = JsonConvert.SerializeObject(_saves[_saves.Count - 1]);
                    var o = Options();
                    o.Resume = JsonConvert.DeserializeObject<SessionState>(json);
                    s = new TypingSession(o, _box, () => _now);
                }
                _now = 20_000;
                s.Resume();
                _now = 23_000;
                Keys(s, "d<d e");
                _now = 33_000;
                s.Finish();
                return _raw;
            }

            var straight = Run(false);
            var resumed = Run(true);
            // The attempt from the resumed session must serialise the same as the one that never
            // stopped.
            Assert.Equal(JsonConvert.SerializeObject(straight), JsonConvert.SerializeObject(resumed));
            Assert.Equal("ab cd e", resumed.Typed);
        }

        [Fact]
        public void ScreenOverridesRoundTripAndReportTheTypingRules()
        {
            var exam = ResolvedUi.For(new ExamVariant { Screen = new ScreenRules { Backspace = "disabled", Look = "tcs" } });
            // The overrides carry a look equal to the exam's, a Backspace change, word marks, a
            // stop-at-limit value given as a string, blocked double spaces and an unknown key.
            var raw = JObject.Parse("{\"look\":\"tcs\",\"backspace\":\"allowed\",\"wordMarks\":true,\"stopAtLimit\":\"yes\",\"blockDoubleSpace\":true,\"other\":1}");
            var o = ScreenOverrides.Clean(exam, raw);

            // Clean keeps only the values that are valid and differ from the exam, in a fixed
            // order, and cleaning its own output again changes nothing.
            Assert.Equal("{\"wordMarks\":true,\"backspace\":\"allowed\",\"blockDoubleSpace\":true}", o.ToJson().ToString(Formatting.None));
            Assert.Equal(o.ToJson().ToString(), ScreenOverrides.Clean(exam, o.ToJson()).ToJson().ToString());

            var ui = o.Apply(exam);
            Assert.Equal(("allowed", "tcs", true, true), (ui.Backspace, ui.Look, ui.WordMarks, ui.BlockDoubleSpace));
            // Apply builds new rules and leaves the exam's own rules as they were.
            Assert.Equal("disabled", exam.Backspace);

            var changes = o.RuleChanges(exam);
            // Word marks change the screen and not a typing rule, so only two rule changes are
            // reported; their codes turn back into the same English text.
            Assert.Equal(new[] { "backspace-allowed", "block-double-space" }, changes.ConvertAll(c => c.Code));
            Assert.Equal(changes.ConvertAll(c => c.En), ScreenOverrides.RulesFromCodes(changes.ConvertAll(c => c.Code)).ConvertAll(c => c.En));
            Assert.Empty(ScreenOverrides.RulesFromCodes(null));

            var back = o.Copy();
            back.Backspace = "disabled";
            back.WordMarks = false;
            back.BlockDoubleSpace = false;
            // Setting every value back to the exam's own and dropping them leaves no override,
            // while the copy's changes do not reach the original.
            back.DropExamValues(exam);
            Assert.True(back.IsEmpty);
            Assert.Equal("allowed", o.Backspace);
        }

        [Fact]
        public void ExamRulesTakeDefaultsForWhatTheVariantLeavesOut()
        {
            var ui = ResolvedUi.For(new ExamVariant { Screen = new ScreenRules { StopAtLimit = true, ShowPassage = false } });
            // A variant that sets only some screen rules gets defaults for the rest, and a variant
            // with no screen rules still shows the passage.
            Assert.Equal(("allowed", "standard", "off"), (ui.Backspace, ui.Look, ui.SoundDefault));
            Assert.Equal((true, false, true, false), (ui.StopAtLimit, ui.ShowPassage, ui.PassageScroll, ui.LockSubmit));
            Assert.True(ResolvedUi.For(new ExamVariant()).ShowPassage);
        }

        /// <summary>
        /// The passage has a leading and a double space; counting "ab" as 2, "ab cd" as 5 and "ab
        /// cd ef" as 8 shows the limit stops on the word that reaches the size, while a size of 0
        /// keeps all four words.
        /// </summary>
        [Theory]
        [InlineData("words", 2, 2)]
        [InlineData("words", 10, 4)]
        [InlineData("keystrokes", 4, 2)]
        [InlineData("keystrokes", 5, 2)]
        [InlineData("keystrokes", 6, 3)]
        [InlineData("keystrokes", 0, 4)]
        public void WordsWithinLimit(string unit, int size, int words) =>
            Assert.Equal(words, ResolvedUi.WordsWithinLimit(" ab  cd ef gh", new PassageSpec { Unit = unit, Size = size }));

        [Theory]
        [InlineData("english", 120.0, true)]
        [InlineData("hindi", 60.0, true)]
        [InlineData("english", null, false)]
        [InlineData("urdu", 60.0, false)]
        public void WarmupOnlyWhereTheVariantHasOne(string language, double? seconds, bool has)
        {
            var w = WarmupRules.For(new ExamVariant { Language = language, WarmupSec = seconds });
            Assert.Equal(has, w != null);
            if (!has) return;
            // The warm-up gives its length in seconds and a passage in the variant's language of
            // more than 30 words.
            Assert.Equal(seconds.Value, w.Item1);
            Assert.Equal(language, w.Item2.Language);
            Assert.True(GT.Core.Text.Js.SplitWords(w.Item2.Text).Count > 30);
        }
    }
}
