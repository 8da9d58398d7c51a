/*
 * Drives the game logic in GT.Core.Games and GT.Core.Learn with no screen: the typing stage for
 * strict and free rows, the analysis after a game, the A to Z letter sets, the Bubbles and
 * WordTris states, the Vocab deck, race standings and ghosts, and score display. Time is passed in
 * as plain millisecond or second values, and randomness through Fixed, which always returns one
 * value, so every outcome repeats exactly. Rows turns plain lines into qwerty rows, and Type
 * replays a string through StageCore.Key one key every 100 ms, carrying the time forward so a test
 * can go on from where the typing stopped.
 */
using System.Collections.Generic;
using System.Linq;
using GT.Core.Games;
using GT.Core.Learn;
using Xunit;

namespace GT.Core.Tests
{
    public class GamesTests
    {
        /// <summary>
        /// Row ids are r0, r1, … in line order, which the reported row lists below refer to.
        /// </summary>
        private static List<Row> Rows(params string[] lines) =>
            lines.Select((l, i) => new Row { Id = "r" + i, Units = LearnKeys.LineUnits("qwerty", l, false) }).ToList();

        /// <summary>Presses the keys of <paramref name="text"/> as the stage does, one every 100 ms; the last event.</summary>
        private static StageEvent Type(StageCore core, string text, ref double t)
        {
            // StageEvent.None is returned when the text yields no keys.
            var last = StageEvent.None;
            foreach (var key in LearnKeys.LineUnits("qwerty", text, false).SelectMany(u => u.Keys))
            {
                // The space flag is set only for the Space key id; t is passed by ref so the
                // caller's clock continues after the last key.
                last = core.Key(key.Id, key.Id == "Space", t);
                t += 100;
            }
            return last;
        }

        /// <summary>
        /// A random source that always yields the same value, so spawns and deals are repeatable.
        /// </summary>
        private static System.Func<double> Fixed(double value) => () => value;

        // ---- Stage and engine

        [Fact]
        public void StrictStageWaitsForTheRightKeyAndFinishesWithoutPenalty()
        {
            // In a strict stage a wrong key is a Miss: the cursor stays on unit 0, and the press
            // records which key was wanted.
            var core = new StageCore("qwerty", Rows("ab"), false, null);
            Assert.Equal(StageEvent.Miss, core.Key("KeyQ", false, 0));
            Assert.Equal("KeyA", core.Presses.Last().Want);
            Assert.Equal(0, core.Cur.Unit);
            Assert.Equal(StageEvent.Hit, core.Key("KeyA", false, 100));
            Assert.Equal(StageEvent.Won, core.Key("KeyB", false, 400));
            Assert.True(core.Ended);
            var done = core.Finish(400);
            Assert.Equal(0.4, done.Seconds);
            Assert.Equal(400, done.FinishMs);
            Assert.Equal(new List<double> { 100, 400 }, done.DoneAt);
            // Worked score: 2 right keys are 0.4 words, and over 0.4 s that is 60 wpm; 2 of 3
            // presses right gives 66.7% accuracy.
            Assert.Equal((2, 1, 60.0, 66.7), Engine.Score(done.Presses, 0.4));
            // Per-letter times are gaps between DoneAt entries: b took 400 − 100 = 300 ms.
            Assert.Equal(new[] { ("b", 0.3) }, AtoZ.Slowest(new List<string> { "a", "b" }, done.DoneAt));
        }

        [Fact]
        public void StrictStageTakesAShiftedKey()
        {
            var core = new StageCore("qwerty", Rows("A"), false, null);
            // A shifted key is written with a trailing "+", so unshifted KeyA misses a capital A.
            Assert.Equal("KeyA+", Engine.WantedKey(core.Rows, core.Cur));
            Assert.Equal(StageEvent.Miss, core.Key("KeyA", false, 0));
            Assert.Equal(StageEvent.Won, core.Key("KeyA+", false, 50));
        }

        [Fact]
        public void FreeStageMovesOnPastAWrongLetterAndAddsItsPenalty()
        {
            // Free mode moves on past a wrong letter: a wrong key on b takes the cursor to unit 2
            // (a, b, space, c, d) and marks "0:1", as row:unit, bad.
            var core = new StageCore("qwerty", Rows("ab cd"), true, null);
            double t = 0;
            Assert.Equal(StageEvent.Hit, core.Key("KeyA", false, t));
            Assert.Equal(StageEvent.Wrong, core.Key("KeyQ", false, 100));
            Assert.Equal(2, core.Cur.Unit);
            Assert.Contains("0:1", core.Marks().Value.Bad);
            t = 200;
            Assert.Equal(StageEvent.Won, Type(core, " cd", ref t));
            // Finish is given 0, yet FinishMs follows the last key at 400 ms and adds one
            // PenaltyMs for the bad letter.
            var done = core.Finish(0);
            Assert.Equal(400 + StageCore.PenaltyMs, done.FinishMs);
            Assert.Equal(1.0, core.Share());
            // The row is reported with false after the bad letter; the clean row in the timed test
            // reports true.
            Assert.Equal(new[] { ("r0", false) }, done.Rows);
        }

        [Fact]
        public void FreeStageBackspaceFixesALetterAndCtrlErasesTheWord()
        {
            var core = new StageCore("qwerty", Rows("ab cd"), true, null);
            core.Key("KeyA", false, 0);
            core.Key("KeyQ", false, 100);
            // One Backspace moves the cursor back to unit 1 and moves that unit's mark from Bad to
            // Fixed.
            Assert.True(core.Erase(false));
            Assert.Equal(1, core.Cur.Unit);
            Assert.Contains("0:1", core.Marks().Value.Fixed);
            Assert.Empty(core.Marks().Value.Bad);
            double t = 200;
            Type(core, "b c", ref t);
            // After "b c" the cursor is at 4; a Ctrl erase goes back to the start of the current
            // word (3), and another goes back to the start of the previous word (0).
            Assert.True(core.Erase(true));
            Assert.Equal(3, core.Cur.Unit);
            Assert.True(core.Erase(true));
            Assert.Equal(0, core.Cur.Unit);
            Assert.False(core.Erase(false));
            // Erase reports false with nothing left to erase, and a strict stage never erases.
            Assert.False(new StageCore("qwerty", Rows("ab"), false, null).Erase(false));
        }

        [Fact]
        public void FreeStageSpaceInsideAWordLeavesTheRestOut()
        {
            var core = new StageCore("qwerty", Rows("abc de"), true, null);
            // Space at the start of a word does nothing.
            Assert.Equal(StageEvent.None, core.Key("Space", true, 0));
            core.Key("KeyA", false, 0);
            // Space in the middle of "abc" is a Mishit: the cursor jumps to the next word at unit
            // 4, and b and c are marked bad.
            Assert.Equal(StageEvent.Mishit, core.Key("Space", true, 100));
            Assert.Equal(4, core.Cur.Unit);
            Assert.Equal(new[] { "0:1", "0:2" }, core.Marks().Value.Bad.OrderBy(x => x));
            double t = 200;
            Type(core, "de", ref t);
            var done = core.Finish(0);
            var words = GameAnalysis.TypedWords(done.TextRows, done.Cursor, done.Presses).SelectMany(w => w).ToList();
            Assert.Equal(new[] { "abc", "de" }, words.Select(w => w.Text));
            // The cut word is flagged Cut and Left, but the skipped letters are not counted as
            // misses, and KeyPresses drops the space pressed where a letter was wanted.
            Assert.True(words[0].Cut && words[0].Left);
            Assert.Empty(words[0].Misses);
            Assert.DoesNotContain(GameAnalysis.KeyPresses(done.Presses), p => p.Got == "Space" && p.Want != "Space");
        }

        [Fact]
        public void TimedStageTakesMoreRowsAndReportsTheRowsTyped()
        {
            int asked = 0;
            // The stage asks More for rows as it goes; after the first row is typed it has asked
            // twice and holds four rows.
            var core = new StageCore("qwerty", Rows("ab ", "cd "), true, 60) { More = () => { asked++; return Rows("ef "); } };
            double t = 0;
            Type(core, "ab ", ref t);
            Assert.Equal(2, asked);
            Assert.Equal(4, core.Rows.Count);
            core.Key("KeyQ", false, t);
            var done = core.Finish(60000);
            // A timed stage reports its fixed 60 seconds, and only the row reached is listed.
            Assert.Equal(60, done.Seconds);
            Assert.Equal(new[] { ("r0", true) }, done.Rows);
            // Finishing again returns the same result object; a timed stage with no keys finishes
            // as null.
            Assert.Same(done, core.Finish(1));
            Assert.Null(new StageCore("qwerty", Rows("ab"), true, 60).Finish(60000));
        }

        [Fact]
        public void AnalysisSummarisesTheWordsAndTheSpeedByThirds()
        {
            // Timeline: "ab " at 0–200 ms, a wrong Q at 5000 then erased, "cd 1" at 5100–5400, and
            // a wrong Q at 5500, finished at 6000.
            var core = new StageCore("qwerty", Rows("ab cd 12 "), true, null);
            double t = 0;
            Type(core, "ab ", ref t);
            core.Key("KeyQ", false, 5000);
            core.Erase(false);
            t = 5100;
            Type(core, "cd 1", ref t);
            core.Key("KeyQ", false, t);
            var done = core.Finish(6000);
            var rows = GameAnalysis.TypedWords(done.TextRows, done.Cursor, done.Presses);
            var words = rows.Single();
            Assert.Equal(new[] { "ab", "cd", "12" }, words.Select(w => w.Text));
            // The 4.8 s pause before "cd" marks it slow, and the erased Q still counts as its
            // miss.
            Assert.True(words[1].Slow);
            Assert.Equal(new[] { "KeyQ" }, words[1].Misses);
            Assert.False(words[1].Left);
            // The wrong Q on "12" moves past its last digit, so the word is left unfinished; it is
            // also flagged as a Drill.
            Assert.True(words[2].Left && words[2].Drill);
            var s = GameAnalysis.WordSummary(rows);
            Assert.Equal((3, 2, 1, 1, 1, 1, 1), (s.Words, s.Slipped, s.Left, s.CleanRun, s.Stops, s.Drills, s.DrillSlips));
            Assert.Equal(1, done.Backspaces);
            // Thirds of 6 s are 2 s each, and only right keys count: a, b and space give 3 / 5
            // words in 2 s = 18 wpm; nothing in the middle; c, d, space and 1 give 0.8 words = 24
            // wpm.
            Assert.Equal(new double[] { 18, 0, 24 }, GameAnalysis.SpeedThirds(done.Presses, 6));
        }

        // ---- A to Z

        [Theory]
        [InlineData("az", "qwerty", 26, "")]
        [InlineData("swar", "mangal-inscript", 13, "")]
        [InlineData("vyanjan", "krutidev", 34, "ङ ञ")]
        public void AtoZLeavesOutLettersTheKeyboardCannotType(string mode, string keyboard, int units, string missing)
        {
            // Letters the keyboard cannot type are dropped from Units and listed in Missing
            // instead.
            var set = AtoZ.Units(mode, keyboard);
            Assert.Equal(units, set.Units.Count);
            Assert.Equal(missing, string.Join(" ", set.Missing));
        }

        // ---- Bubbles

        private static BubblesState Bubbles(params string[] labels)
        {
            // A Bubbles state with ids from 1 and heights rising 0.1 per bubble, so a later bubble
            // sits higher.
            var s = Arcade.NewBubbles("letters", 0, Arcade.BubblePool("letters", "qwerty"));
            s.Bubbles.AddRange(labels.Select((ch, i) => new Bubble { Id = i + 1, Ch = ch, Y = 0.1 * (i + 1) }));
            return s;
        }

        [Fact]
        public void BubblesPopTheTypedLetterAndBreakTheComboOnAWrongKey()
        {
            var s = Bubbles("a", "b", "a");
            // Input is matched without regard to case, and of two "a" bubbles the higher one (id
            // 3) pops.
            var pop = Arcade.Press(s, "A").Single();
            Assert.Equal(("pop", 10, 1), (pop.Kind, pop.Points, pop.Combo));
            Assert.Equal(new[] { 1, 2 }, s.Bubbles.Select(b => b.Id));
            // Each pop in a row adds 5 points: 10, then 15.
            Assert.Equal(15, Arcade.Press(s, "b").Single().Points);
            Assert.Equal("wrong", Arcade.Press(s, "z").Single().Kind);
            Assert.Equal((0, 2, 1), (s.Combo, s.BestCombo, s.Wrong));
            Assert.Equal("wrong", Arcade.Stray(s).Single().Kind);
            Assert.Equal("pop", Arcade.Tap(s, 1).Single().Kind);
            // Three pops out of five actions (two wrong) gives 60% accuracy.
            Assert.Equal(60, Arcade.AccuracyOf(s));
        }

        [Fact]
        public void BubblesGoUpALevelEverySixPops()
        {
            var s = Bubbles("a", "b", "c", "d", "e", "f");
            var events = "abcdef".SelectMany(c => Arcade.Press(s, c.ToString())).ToList();
            // The sixth pop brings a level event and level 2.
            Assert.Equal("level", events.Last().Kind);
            Assert.Equal(2, s.Level);
        }

        [Fact]
        public void BubblesReachingTheTopCostALifeAndTheThirdEndsTheRound()
        {
            var s = Bubbles("a", "b");
            // A huge NextAt stops new bubbles from spawning; bubbles near the top escape on the
            // next tick.
            s.NextAt = 1e9;
            s.Bubbles[0].Y = s.Bubbles[1].Y = 0.999;
            Assert.Equal(new[] { "miss", "miss" }, Arcade.Tick(s, 0.1, Fixed(0.5)).Select(e => e.Kind));
            // Two escapes cost two of three lives; the third ends the round, after which Press and
            // Tick give nothing.
            Assert.Equal(1, s.Lives);
            s.Bubbles.Add(new Bubble { Id = 9, Ch = "c", Y = 0.999 });
            Assert.Equal(new[] { "miss", "over" }, Arcade.Tick(s, 0.1, Fixed(0.5)).Select(e => e.Kind));
            Assert.Empty(Arcade.Press(s, "c"));
            Assert.Empty(Arcade.Tick(s, 0.1, Fixed(0.5)));
        }

        [Fact]
        public void BubblesSendUpLabelsNotAlreadyInTheAir()
        {
            var s = Arcade.NewBubbles("home", 0, Arcade.BubblePool("home", "qwerty"));
            // Ten half-second ticks spawn at least three bubbles and never two with the same label
            // at once.
            for (int i = 0; i < 10; i++) Arcade.Tick(s, 0.5, Fixed(0));
            Assert.True(s.Bubbles.Count >= 3);
            Assert.Equal(s.Bubbles.Count, s.Bubbles.Select(b => b.Ch).Distinct().Count());
        }

        [Theory]
        [InlineData(new int[0], 0)]
        [InlineData(new[] { 1, 2 }, 0)]
        [InlineData(new[] { 9, 9, 1, 5, 5, 5, 5 }, 3)]
        public void BoostComesFromTheLastFiveLevels(int[] levels, int boost)
        {
            // Only the last five levels count, so the early 9s do not lift the boost; fewer levels
            // give 0.
            Assert.Equal(boost, Arcade.BoostFrom(levels.ToList()));
        }

        // ---- WordTris

        private static WordTrisState Pit(params string[] stacked)
        {
            // A huge NextAt keeps new words from falling, so only the stacked blocks take part;
            // ids count up from LastId.
            var s = Arcade.NewWordTris("common", 0);
            s.NextAt = 1e9;
            foreach (var w in stacked) s.Stack.Add(new Block { Id = ++s.LastId, Word = w, Card = Card.Of(w) });
            return s;
        }

        [Fact]
        public void WordTrisLocksByFirstLetterAndClearsTheFinishedWord()
        {
            var s = Pit("cat", "dog", "egg");
            // A first letter locks the block it starts (dog, id 2), and SplitTyped then shows the
            // typed and untyped parts.
            Assert.Equal("lock", Arcade.Press(s, "D", 1).Single().Kind);
            Assert.Equal(2, s.Lock);
            Assert.Equal(("d", "og"), Arcade.SplitTyped(s.Stack[1], s.Typed));
            var wrong = Arcade.Press(s, "x", 1).Single();
            Assert.Equal(("wrong", (int?)2), (wrong.Kind, wrong.Id));
            Assert.Equal("letter", Arcade.Press(s, "o", 1).Single().Kind);
            var clear = Arcade.Press(s, "g", 1);
            Assert.Equal(new[] { "letter", "clear" }, clear.Select(e => e.Kind));
            // Clearing the word scores 30, removes it from the stack and frees the lock; 3 of 4
            // presses right gives 75%.
            Assert.Equal(30, clear[1].Points);
            Assert.Equal(new[] { "cat", "egg" }, s.Stack.Select(b => b.Word));
            Assert.Null(s.Lock);
            Assert.Equal(75, Arcade.AccuracyOf(s));
        }

        [Fact]
        public void WordTrisReleaseLetsGoAndAWrongFirstLetterLocksNothing()
        {
            var s = Pit("cat");
            Assert.Equal(new[] { "wrong" }, Arcade.Press(s, "z", 1).Select(e => e.Kind));
            // Release with nothing locked gives no event; after locking, it clears both the lock
            // and the typed count.
            Assert.Empty(Arcade.Release(s));
            Arcade.Press(s, "c", 1);
            Assert.Equal("release", Arcade.Release(s).Single().Kind);
            Assert.Null(s.Lock);
            Assert.Equal(0, s.Typed);
        }

        [Fact]
        public void WordTrisCleanWordsBuildAStreakAndThreeWordsALevel()
        {
            var s = Pit("ab", "cd", "ef");
            var events = new[] { "a", "b", "c", "d", "e", "f" }.SelectMany(k => Arcade.Press(s, k, 1)).ToList();
            Assert.Equal(3, s.Streak);
            // Clean words raise the streak, and each clear scores 5 more than the last; the third
            // word brings level 2.
            Assert.Equal(new[] { 20, 25, 30 }, events.Where(e => e.Kind == "clear").Select(e => e.Points));
            Assert.Equal("level", events.Last().Kind);
            Assert.Equal(2, s.Level);
        }

        [Fact]
        public void WordTrisWordsFallLandAndEndTheRoundWhenThePitIsFull()
        {
            var s = Pit("a1", "a2", "a3", "a4", "a5", "a6", "a7", "a8");
            var deck = new List<Card> { Card.Of("zero") };
            s.NextAt = 0;
            // With NextAt at 0 the next card starts falling, and a 5-second tick lands it on the
            // stack.
            Arcade.Tick(s, 0.01, deck, Fixed(0));
            Assert.Equal("zero", s.Falling.Single().Word);
            Assert.Equal(new[] { "land" }, Arcade.Tick(s, 5, deck, Fixed(0)).Select(e => e.Kind));
            Assert.Equal(9, s.Stack.Count);
            Assert.Empty(s.Falling);
            s.NextAt = 0;
            // With nine blocks stacked no new word starts; with eight a word falls, and landing it
            // onto a ninth ends the round, after which presses give nothing.
            Arcade.Tick(s, 0.01, deck, Fixed(0));
            Assert.Empty(s.Falling);
            s.Stack.RemoveAt(8);
            s.NextAt = 0;
            Arcade.Tick(s, 0.01, deck, Fixed(0));
            s.Stack.Add(new Block { Id = 99, Word = "yes", Card = Card.Of("yes") });
            Assert.Equal(new[] { "land", "over" }, Arcade.Tick(s, 5, deck, Fixed(0)).Select(e => e.Kind));
            Assert.Empty(Arcade.Press(s, "z", 1));
        }

        [Fact]
        public void WordTrisHindiCardsStepByKeyAndShowWholeLetters()
        {
            var card = Arcade.CommonHindiCards("mangal-inscript").First(c => c.Word == "किताब");
            var block = new Block { Word = card.Word, Card = card };
            // A Hindi card steps by key, but SplitTyped shows only whole letters, so after one key
            // nothing shows as typed and after two the first letter appears.
            Assert.Equal(new[] { "KeyK", "KeyF", "KeyL", "KeyE", "KeyY" }, Arcade.KeysOf(block));
            Assert.Equal(("", "किताब"), Arcade.SplitTyped(block, 1));
            Assert.Equal(("कि", "ताब"), Arcade.SplitTyped(block, 2));
            Assert.True(Arcade.WordTrisDeck("hi-exam", "mangal-inscript").Count > 200);
            Assert.True(Arcade.WordTrisDeck("ssc-exam", "qwerty").Count > 200);
        }

        // ---- Vocab

        [Fact]
        public void VocabWordTypedWithAMistakeComesBackFirstNextRound()
        {
            var all = Vocab.Load("english");
            // RoundPool keeps only the asked kinds that the keyboard can type.
            var round = Vocab.RoundPool(all, new List<string> { "spell" }, "qwerty");
            Assert.All(round, i => Assert.Equal("spell", i.C));
            var pass = Vocab.StartPass(new DeckState(), round);
            var dealt = Vocab.DealRound(round, pass, Fixed(0));
            var missed = dealt[2].Id;
            var saved = Vocab.SaveRound(pass, all.Count, new List<(string, bool)> { (dealt[0].Id, true), (dealt[1].Id, true), (missed, false) });
            Assert.Equal(3, saved.Seen.Count);
            var next = Vocab.StartPass(saved, round);
            var again = Vocab.DealRound(round, next, Fixed(0));
            // The word missed last round is dealt first, and the rest of the round skips words
            // already seen in this pass.
            Assert.Equal(missed, again[0].Id);
            Assert.DoesNotContain(again.Skip(1).Take(round.Count - 3), i => saved.Seen.Contains(i.Id));
            var fixedIt = Vocab.SaveRound(next, all.Count, new List<(string, bool)> { (missed, true) });
            // Typing the missed word right takes it off Due.
            Assert.Empty(fixedIt.Due);
        }

        [Fact]
        public void VocabStartsANewPassOnceEveryWordWasSeen()
        {
            var round = Vocab.RoundPool(Vocab.Load("english"), new List<string> { "ant" }, "qwerty");
            var deck = Vocab.SaveRound(new DeckState(), 100, round.Select(i => (i.Id, true)).ToList());
            // Once every word in the round has been seen, a new pass starts with Seen empty,
            // whether the check is made at StartPass or, when the total matches, at SaveRound.
            Assert.Empty(Vocab.StartPass(deck, round).Seen);
            Assert.Empty(Vocab.SaveRound(new DeckState(), round.Count, round.Select(i => (i.Id, true)).ToList()).Seen);
        }

        [Fact]
        public void VocabRowsCarryTheItemAndSkipWhatTheKeyboardCannotType()
        {
            var item = Vocab.Load("english").First(i => i.Id == "en-ows-1");
            var row = Vocab.Row(item, "qwerty");
            // A row carries the item's id and tag and ends in a space unit.
            Assert.Equal(("en-ows-1", "ows", true, " "), (row.Id, row.Tag, row.Top.Value, row.Units.Last().Text));
            Assert.Null(Vocab.Row(Vocab.Load("hindi")[0], "qwerty"));
            // Items the keyboard cannot type give null, and CleanKinds drops unknown kinds and
            // duplicates.
            Assert.Equal(new List<string> { "syn" }, Vocab.CleanKinds("english", new List<string> { "syn", "gone", "syn" }));
        }

        // ---- Race

        [Fact]
        public void RaceStandingsPlaceEveryCarByItsFinish()
        {
            var you = new Racer { Id = "you", Kind = "you" };
            var ghost = new Racer { Id = "ghost-0", Kind = "ghost", Trace = new List<double> { 1000, 5000 } };
            var lost = new Racer { Id = "ghost-1", Kind = "ghost", Trace = new List<double>() };
            var bot = new Racer { Id = "bot-0", Kind = "bot", Trace = new List<double> { 2000, 3000 } };
            // Standings at 4000 ms: the bot finishes at its last trace time of 3000, you at the
            // 4000 passed in, the ghost at 5000, and a ghost with an empty trace never finishes.
            var table = Race.Standings(new List<Racer> { you, ghost, lost, bot }, 4000);
            Assert.Equal(new[] { "bot-0", "you", "ghost-0", "ghost-1" }, table.Select(s => s.Racer.Id));
            Assert.Equal(new[] { 1, 2, 3, 4 }, table.Select(s => s.Place));
            Assert.True(double.IsPositiveInfinity(table[3].Ms));
        }

        [Theory]
        [InlineData(0, 0.0)]
        [InlineData(500, 0.25)]
        [InlineData(1500, 0.75)]
        [InlineData(2000, 1.0)]
        public void RaceGhostsReplayTheirTraceWordByWord(double ms, double progress)
        {
            var ghost = new Racer { Kind = "ghost", Trace = new List<double> { 1000, 2000 } };
            // A ghost moves evenly within each word of its trace, and the typed share (0.9) is
            // ignored: 500 ms is half of the first of two words = 0.25, and 1500 ms is 0.75.
            Assert.Equal(progress, Race.ProgressOf(ghost, 0.9, ms), 6);
        }

        [Fact]
        public void RaceCarsRunOnPastTheLineAndYouAreWhereYouTyped()
        {
            var ghost = new Racer { Kind = "ghost", Trace = new List<double> { 1000 } };
            // A finished car keeps rolling slightly past the line; your car sits at the share you
            // typed.
            Assert.InRange(Race.ProgressOf(ghost, 0, 3000), 1.01, 1.06);
            Assert.Equal(0.4, Race.ProgressOf(new Racer { Kind = "you" }, 0.4, 3000));
        }

        [Fact]
        public void RaceGridFillsWithPaceBotsThatFinishAtTheirSpeed()
        {
            // Fifteen words split into two rows, each ending in a space.
            var rows = Race.RaceRows("the quick brown fox jumps over the lazy dog and runs far away from home", "qwerty");
            Assert.Equal(2, rows.Count);
            Assert.Equal(" ", rows[0].Units.Last().Text);
            Assert.Equal(15, Race.WordCount(rows));
            var grid = Race.FullGrid(new List<Racer> { new Racer { Id = "you", Kind = "you" } }, rows, 60, 7);
            Assert.Equal(4, grid.Count);
            var bots = grid.Where(r => r.Kind == "bot").ToList();
            Assert.All(bots, b => Assert.Equal(15, b.Trace.Count));
            int keys = rows.Sum(r => r.Units.Sum(u => u.Keys.Count));
            // Bots log one time per word, and their last time is keys / 5 / wpm minutes in
            // milliseconds.
            Assert.All(bots, b => Assert.Equal(keys / 5.0 / b.Wpm.Value * 60000, b.Trace.Last(), 0));
            // Text the keyboard cannot type gives no rows.
            Assert.Null(Race.RaceRows("नमस्ते", "qwerty"));
        }

        [Fact]
        public void RacePicksATrackNotRacedLately()
        {
            var recent = new List<string>();
            // Each pick is added to recent and is not picked again while listed.
            var first = Race.PickTrack("english", recent, Fixed(0));
            var second = Race.PickTrack("english", recent, Fixed(0));
            Assert.NotEqual(first.Id, second.Id);
            Assert.Equal(new[] { first.Id, second.Id }, recent);
            Assert.NotEmpty(Race.ExamItems(first));
            // Level 0 is the track's own text.
            Assert.Equal(Race.TrackAtLevel(first, 0), first.Text);
            Assert.NotNull(Race.RaceRows(Race.TrackAtLevel(first, 3), "qwerty"));
        }

        // ---- Scores

        [Theory]
        [InlineData("atoz", 9.5, 10.0, true)]
        [InlineData("atoz", 10.5, 10.0, false)]
        [InlineData("bubbles", 120, 100, true)]
        [InlineData("race", 40, 40, false)]
        public void BestsFollowTheGamesMeasure(string game, double score, double prev, bool beats)
        {
            // A to Z is timed, so lower beats; Bubbles is points, so higher beats; a tie never
            // beats.
            Assert.Equal(beats, GameScores.Beats(game, score, prev));
        }

        [Theory]
        [InlineData("atoz", 12.3, "12.30 s")]
        [InlineData("wordtris", 1240, "1240")]
        [InlineData("vocab", 41.6, "42 wpm")]
        public void ScoresShowInTheGamesUnit(string game, double score, string shown)
        {
            Assert.Equal(shown, GameScores.ShowScore(game, score));
        }

        [Fact]
        public void RunsKeepTheGamesScoreAndBestKeysSeparateModesAndKeyboards()
        {
            var atoz = GameScores.MakeRun("atoz", "az", "qwerty", 12.345, 26, 2);
            // Worked A to Z run: 12.345 s rounds to 12.35; 26 keys are 5.2 words over 0.206 min,
            // about 25 wpm; 26 of 28 presses gives 92.9%.
            Assert.Equal((12.35, 25, 92.9, (int?)null), (atoz.Score, atoz.Wpm, atoz.Accuracy, atoz.Words));
            var bubbles = GameScores.MakeRun("bubbles", "letters", "qwerty", 60, 30, 0, words: 30, points: 450, level: 6);
            Assert.Equal((450.0, 6, (int?)30), (bubbles.Score, bubbles.Level, bubbles.Words));
            // A race's score is its speed: 250 keys / 5 = 50 words in one minute.
            Assert.Equal(50, GameScores.MakeRun("race", "words-en", "qwerty", 60, 250, 5, track: "en-budget").Score);
            // Best keys include the mode, so A to Z and Z to A keep separate bests.
            Assert.NotEqual(GameScores.BestKey("atoz", "az", "qwerty"), GameScores.BestKey("atoz", "za", "qwerty"));
            Assert.Equal(("1 min", "1 मिनट"), GameScores.ModeLabel("vocab", "60"));
            Assert.Equal(("Z to A", "Z से A"), GameScores.ModeLabel("atoz", "za"));
        }
    }
}
