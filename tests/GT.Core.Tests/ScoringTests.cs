/*
 * Tests for the scoring side: how typed text is aligned against the passage and each mistake
 * classed, how net speed, accuracy and marks decide a result under each exam rule, and the
 * insights built from the aligned ops, such as how far an attempt was from passing, which slips
 * repeat, where in the passage and when in time mistakes fell, and how much Backspace was used.
 * Later checks cover key error counts, progress against earlier attempts and day-by-day trends.
 * Most cases feed an attempt through Analyzer.AnalyzeAttempt first and hand the resulting ops on
 * to Formulas or Insights, so each later stage depends on the alignment shown in the first group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GT.Core.Models;
using GT.Core.Scoring;
using Xunit;

namespace GT.Core.Tests
{
    public class ScoringTests
    {
        /// <summary>
        /// Builds an attempt with a default of 60 seconds elapsed, which the speed checks below
        /// treat as the time taken, so that 5 characters make one word per minute.
        /// </summary>
        private static RawAttempt Raw(string original, string typed, double elapsed = 60, string language = "english") =>
            new RawAttempt { Original = original, Typed = typed, ElapsedSec = elapsed, Language = language };

        /// <summary>
        /// Builds one aligned op directly, skipping the analyzer, for tests that only need a run of
        /// kinds.
        /// </summary>
        private static DiffOp Op(OpKind kind, string original = "w", string typed = "w") =>
            new DiffOp { Kind = kind, Original = original, Typed = typed };

        // ---- the word alignment

        [Theory]
        [InlineData("The cat sat", "the cat sat", OpKind.Transposed, "Capitalisation")]
        [InlineData("cat, sat", "cat sat", OpKind.Transposed, "Punctuation")]
        [InlineData("Cat, sat", "cat sat", OpKind.Transposed, "Capitalisation & punctuation")]
        [InlineData("cat sat", "cot sat", OpKind.Wrong, "Wrong / misspelt word")]
        [InlineData("cat sat", "cat big sat", OpKind.Extra, "Extra word added")]
        [InlineData("cat big sat", "cat sat", OpKind.Missing, "Word omitted")]
        [InlineData("cats sat", "ca ts sat", OpKind.Transposed, "Extra space inside word")]
        [InlineData("cat sat down", "catsat down", OpKind.Transposed, "Missing space")]
        [InlineData("cat sat down", "sat cat down", OpKind.Transposed, "Transposed words")]
        [InlineData("“quoted” it", "\"quoted\" it", OpKind.Same, null)]
        public void EachMistakeGetsItsKindAndReason(string original, string typed, OpKind kind, string reason)
        {
            // Each case is scored against a 600-second test with case slips not counted as full
            // mistakes, so a capital slip comes out as Transposed.
            Analysis a = Analyzer.AnalyzeAttempt(Raw(original, typed), 600, false);
            List<DiffOp> mistakes = a.Ops.Where(o => o.Kind != OpKind.Same).ToList();
            // A case expects exactly one mistake, or none when the kind is Same; the last case
            // shows curly and straight quotes are treated as the same character.
            Assert.Equal(kind == OpKind.Same ? 0 : 1, mistakes.Count);
            if (kind != OpKind.Same)
            {
                Assert.Equal(kind, mistakes[0].Kind);
                Assert.Equal(reason, mistakes[0].Reason);
            }
        }

        [Fact]
        public void CountsCoverOnlyTheAttemptedPart()
        {
            // The typed text starts with a space, has a double space before "five", drops "four"
            // and stops partway through "eig".
            var raw = Raw("One two three four five six seven eight nine ten eleven twelve", " one two three  five sixx seven eig");
            raw.Backspaces = 4;
            Analysis a = Analyzer.AnalyzeAttempt(raw, 600, false);
            Assert.Equal(8, a.Ops.Count);                       // ends at "eight": the rest was not attempted
            Assert.Equal(2, a.Full);                            // "four" omitted, "sixx"; "eig" is cut off, not wrong
            Assert.Equal(1, a.Half);                            // "one"
            Assert.Equal(2, a.ExtraSpaces);                     // the leading one and the double one
            // 27 letters in "one two three five sixx seven eig" plus 6 single spaces give 33; the
            // extra spaces are counted separately and not added here.
            Assert.Equal(33, a.Keystrokes);                     // the typed words with one space between
            Assert.Equal(4, a.Backspaces);
            Assert.Equal(600, a.DurationSec);
            Assert.False(a.KrutiRaw);
        }

        [Theory]
        [InlineData(true, OpKind.Wrong)]
        [InlineData(false, OpKind.Transposed)]
        public void KrutiDevCaseSlipIsFullWhenTheExamSaysSo(bool caseFull, OpKind kind)
        {
            // "Dk" and "d" both show क, so only the capital slip of the first word is a mistake.
            Analysis a = Analyzer.AnalyzeAttempt(Raw("dye Dkj", "Dye dj", language: "hindi"), 600, caseFull);
            Assert.True(a.KrutiRaw);
            DiffOp slip = Assert.Single(a.Ops, o => o.Kind != OpKind.Same);
            // With caseFull true the capital slip counts as Wrong, a full mistake; otherwise it
            // stays Transposed, a half mistake, but the reason is the same either way.
            Assert.Equal(kind, slip.Kind);
            Assert.Equal("Capitalisation", slip.Reason);
        }

        // ---- the marking rules

        /// <summary>40 passage words, 39 typed right and one misspelt, in one minute of a two-minute test.</summary>
        private static Analysis Worked() =>
            Analyzer.AnalyzeAttempt(Raw(string.Join(" ", Enumerable.Repeat("abcd", 40)),
                string.Join(" ", Enumerable.Repeat("abcd", 39)) + " abce"), 120, false);

        /// <summary>
        /// Every variant here is a 120-second test with a speed basis of "taken"; the basis passed
        /// to Evaluate is what each case varies.
        /// </summary>
        private static ExamVariant Variant(ScoringProfile p, double target = 35) =>
            new ExamVariant { DurationSec = 120, TargetWpm = target, Profiles = new List<ScoringProfile> { p }, SpeedBasis = "taken" };

        [Theory]
        [InlineData("net-speed", 35.0, null, "taken", true, false, 38.8)]
        [InlineData("net-speed", 40.0, null, "taken", false, false, 38.8)]
        [InlineData("net-speed", 35.0, null, "duration", false, false, 19.4)]
        [InlineData("error-limit", 35.0, 5.0, "taken", true, false, 38.8)]
        [InlineData("error-limit", 35.0, 2.0, "taken", false, true, 38.8)]
        public void SpeedRulesQualifyFailOrDisqualify(string rule, double target, double? maxError, string basis,
            bool qualified, bool disqualified, double net)
        {
            var p = new ScoringProfile { Label = "General", Rule = rule, MaxErrorPct = maxError };
            // 40 words of four letters joined by 39 spaces give 199 characters, which is 39.8
            // gross wpm over the 60 seconds taken; the misspelt "abce" takes off 1 for 38.8 net.
            // Over the 120-second duration both halve to 19.9 and 19.4, which falls short of 35.
            FormulaResult r = Formulas.Evaluate(Worked(), p, Variant(p, target), basis, "en");
            Assert.Equal(net, r.NetWpm, 6);
            Assert.Equal(basis == "taken" ? 39.8 : 19.9, r.GrossWpm, 6);
            // 39 of the 40 words are right, which is 97.5 percent.
            Assert.Equal(97.5, r.Accuracy, 6);
            // Under error-limit the 2.5 percent error passes a 5 percent limit but breaks a 2
            // percent one, and breaking it disqualifies rather than merely failing.
            Assert.Equal(qualified, r.Qualified);
            Assert.Equal(disqualified, r.Disqualified);
            // TypedWpm is reported only for a disqualified attempt, where it carries the net speed
            // that no longer counts.
            Assert.Equal(disqualified ? net : (double?)null, r.TypedWpm);
            Assert.Null(r.Marks);
            // The calculation lines shown to the user must end with the net speed in two-decimal
            // form.
            Assert.Contains(r.Calc, l => l.Contains("= " + Formulas.F2(net) + " wpm"));
        }

        [Theory]
        [InlineData(15.0, true)]
        [InlineData(20.0, false)]
        public void MarksRuleScoresOutOfTheTotal(double pass, bool qualified)
        {
            var p = new ScoringProfile { Rule = "marks", MarksTotal = 25, FullMarksWpm = 50, PassMarks = pass, Estimated = true };
            FormulaResult r = Formulas.Evaluate(Worked(), p, Variant(p), "taken", "hi");
            Assert.Equal(19.4, r.Marks.Value, 6);              // 25 × 38.8 ÷ 50
            Assert.Equal(25, r.Marks.Total);
            // The 19.4 marks reach a pass mark of 15 but not one of 20.
            Assert.Equal(qualified, r.Qualified);
            Assert.True(r.Estimated);
            // Asking for "hi" gives a reason with at least one character in the Devanagari block.
            Assert.Contains(r.Reason, c => c >= '\u0900' && c <= '\u097F');
            Assert.Equal("19.40", Formulas.F2(r.Marks.Value));
        }

        [Fact]
        public void EveryBundledExamHasARealRuleAndEveryRuleIsUsed()
        {
            // Reads the exam list copied to the test output's Data folder, so this test checks the
            // shipped data and not a fixture.
            var exams = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Exam>>(
                System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "Data", "exams.json")));
            List<(ExamVariant Variant, ScoringProfile Profile)> all = exams
                .SelectMany(e => e.Variants.SelectMany(v => v.Profiles.Select(p => (v, p)))).ToList();
            Assert.All(all, x => Assert.Contains(x.Profile.Rule, new[] { "net-speed", "error-limit", "marks" }));
            // The three accepted rules must all appear at least once across the bundled profiles.
            Assert.Equal(3, all.Select(x => x.Profile.Rule).Distinct().Count());
            Assert.Contains(all, x => x.Profile.Estimated);
            Assert.All(all.Where(x => x.Profile.Rule == "error-limit"), x => Assert.NotNull(x.Profile.MaxErrorPct));
            // Every bundled marks profile must have enough settings for Evaluate to produce marks.
            Assert.All(all.Where(x => x.Profile.Rule == "marks"), x =>
                Assert.NotNull(Formulas.Evaluate(Worked(), x.Profile, x.Variant, "taken", "en").Marks));
        }

        // ---- insights

        private static RescoreFn Scorer(double target) =>
            Insights.MakeScorer(Variant(new ScoringProfile { Rule = "net-speed" }, target), new ScoringProfile { Rule = "net-speed" }, "taken");

        [Fact]
        public void NeededForAnAttemptThatJustFails()
        {
            var raw = Raw(string.Join(" ", Enumerable.Repeat("abcd", 40)), string.Join(" ", Enumerable.Repeat("abcd", 39)) + " abce");
            List<DiffOp> ops = Analyzer.AnalyzeAttempt(raw, 120, false).Ops;
            // Against a target of 39 the net 38.8 just misses it.
            Needed n = Insights.NeededFor(raw, ops, Scorer(39), 1);
            Assert.False(n.Qualified);
            // Fixing the one full mistake and no half mistakes would be enough to pass.
            Assert.Equal((1, 0), n.Fix.Value);
            Assert.Equal(1, n.More.Value.Words);               // one more "abcd": 40.8 − 1 = 39.8 wpm
            Assert.Equal(1.0, n.More.Value.Wpm, 6);
            // No combined suggestion is given when either change alone would do.
            Assert.Null(n.Both);

            Needed spare = Insights.NeededFor(raw, ops, Scorer(35), 1);
            Assert.True(spare.Qualified);
            // The spare count is how many more full mistakes the attempt could take and still
            // qualify.
            Assert.Equal(3, spare.Spare);                      // 38.8 − 3 = 35.8; one more fails
        }

        [Fact]
        public void MistakeCostsAreSortedBiggestFirst()
        {
            var raw = Raw("One two three four five six seven eight nine ten", "one two three five sixx seven eight nine ten");
            Analysis a = Analyzer.AnalyzeAttempt(raw, 120, false);
            // "four" is missed, "sixx" misspelt, "One" typed in lower case, over a 2-minute
            // duration, against a target of 30 wpm.
            List<MistakeCost> costs = Insights.MistakeCosts(raw, a.Ops, 2, Scorer(30));
            // Groups come back in order of their cost, highest first, so a group that costs
            // nothing, here spacing, sits last.
            Assert.Equal(new[] { "missed", "spelling", "capitals", "spacing" }, costs.Select(c => c.Group));
            Assert.Equal(new[] { 2.0, 0.8, 0.5, 0 }, costs.Select(c => c.Cost));
            Assert.Equal(2, costs.Last().Count);
        }

        [Fact]
        public void HindiSlipsFallIntoTheirFamilies()
        {
            var ops = new List<DiffOp>
            {
                new DiffOp { Kind = OpKind.Wrong, Reason = "Wrong / misspelt word", Original = "किताब", Typed = "कीताब" },
                new DiffOp { Kind = OpKind.Wrong, Reason = "Wrong / misspelt word", Original = "नहीं", Typed = "नही" },
                new DiffOp { Kind = OpKind.Wrong, Reason = "Wrong / misspelt word", Original = "में", Typed = "मे" },
                new DiffOp { Kind = OpKind.Wrong, Reason = "Wrong / misspelt word", Original = "राष्ट्र", Typed = "राश्ट्र" },
            };
            List<MatraSlip> slips = Insights.MatraSlips(ops, false);
            // The two dropped bindus make one family with a count of 2 and come first; the
            // short-for-long vowel and the ष typed as श make one family each.
            Assert.Equal(new[] { "bindu", "i", "sh" }, slips.Select(s => s.Family));
            Assert.Equal(2, slips[0].Count);
            Assert.Equal("नहीं", slips[0].Examples[0].Want);
        }

        [Fact]
        public void LetterSlipsAndRepeatedWordsNeedTwoTimes()
        {
            var ops = new List<DiffOp>
            {
                new DiffOp { Kind = OpKind.Wrong, Reason = "Wrong / misspelt word", Original = "their", Typed = "thier" },
                new DiffOp { Kind = OpKind.Wrong, Reason = "Wrong / misspelt word", Original = "receive", Typed = "recieve" },
                new DiffOp { Kind = OpKind.Wrong, Reason = "Wrong / misspelt word", Original = "cat", Typed = "cot" },
                new DiffOp { Kind = OpKind.Missing, Reason = "Word omitted", Original = "the" },
                new DiffOp { Kind = OpKind.Wrong, Reason = "Wrong / misspelt word", Original = "the,", Typed = "teh" },
            };
            // "ei" typed as "ie" happens twice and is the only slip listed; "cat" as "cot" and
            // "the" as "teh" happen once each and are dropped.
            LetterSlip slip = Assert.Single(Insights.LetterSlips(ops, false));
            Assert.Equal(("swap", "ei", "ie"), (slip.Edit.Kind, slip.Edit.Want, slip.Edit.Got));
            Assert.Equal(2, slip.Count);
            // "the" missed and "the," misspelt count as the same word, so the trailing comma is
            // not part of it; only the misspelt one has a typed form to list.
            RepeatedWord word = Assert.Single(Insights.RepeatedWords(ops, false));
            Assert.Equal(("the", 2), (word.Word, word.Count));
            Assert.Equal(new[] { "teh" }, word.Typed);
        }

        [Theory]
        [InlineData("......FFF", "end")]
        [InlineData("FFH......", "start")]
        [InlineData("F..F..F..", "even")]
        [InlineData(".........", "clean")]
        public void ThirdsVerdicts(string marks, string verdict)
        {
            // Each character stands for one op: F a full mistake, H a half one and a dot a correct
            // word; the nine ops split into three thirds of three.
            var ops = marks.Select(c => Op(c == 'F' ? OpKind.Wrong : c == 'H' ? OpKind.Transposed : OpKind.Same)).ToList();
            Thirds t = Insights.ThirdsOf(ops);
            Assert.Equal(verdict, t.Verdict);
            // The last third is the final three ops, so its full count is the number of F
            // characters from position 6 on.
            Assert.Equal(marks.Substring(6).Count(c => c == 'F'), t.Parts[2].Full);
        }

        [Theory]
        [InlineData("25,25,25,25,25,25,25,25,25,25,25,25", "steady")]
        [InlineData("30,30,30,30,30,30,10,10,10,10,10,10", "slower")]
        [InlineData("10,10,10,10,10,10,30,30,30,30,30,30", "faster")]
        [InlineData("40,5,40,5,40,5,40,5,40,5,40,5", "uneven")]
        public void SpeedOverTimeVerdicts(string perStep, string verdict)
        {
            double total = 0;
            // Each step's count is added to a running total, since the session records the
            // timeline as cumulative characters.
            List<double> timeline = perStep.Split(',').Select(x => total += double.Parse(x)).ToList();
            SpeedOverTime s = Insights.SpeedOverTimeOf(timeline, 60, (int)total, 5);
            Assert.Equal(verdict, s.Verdict);
            Assert.Equal(12, s.Bars.Count);
            // Change compares the second half with the first in whole percent: 30 falling to 10 is
            // −67, 10 rising to 30 is +200, and the uneven case averages 22.5 in both halves so it
            // shows 0.
            Assert.Equal(verdict == "slower" ? -67 : verdict == "faster" ? 200 : 0, s.Change);
        }

        [Fact]
        public void SpeedOverTimeCountsStallsAndNeedsATimeline()
        {
            // The counts rise 25, 25, 0, 0, 25, 25 per 5-second step, so the two flat steps form
            // one stall of 10 seconds.
            SpeedOverTime s = Insights.SpeedOverTimeOf(new List<double> { 25, 50, 50, 50, 75, 100 }, 30, 100, 5);
            Assert.Equal(1, s.Stalls);
            Assert.Equal(10, s.StallSec);
            Assert.Equal(60, s.Bars[0].Wpm, 6);                // 25 characters in 5 s
            Assert.Null(Insights.SpeedOverTimeOf(null, 30, 100, 5));
            // A null timeline, or one of only two steps for a 10-second test, gives no result.
            Assert.Null(Insights.SpeedOverTimeOf(new List<double> { 25, 50 }, 10, 50, 5));
        }

        [Theory]
        [InlineData("disabled", 0, 0, "off")]
        [InlineData("allowed", 100, 0, "many")]
        [InlineData("allowed", 2, 3, "few")]
        [InlineData("allowed", 20, 3, "balanced")]
        public void CorrectionVerdicts(string rule, int backspaces, int wrong, string verdict)
        {
            var raw = Raw("x", "x");
            raw.Backspaces = backspaces;
            raw.KeyPresses = 500;
            // Every attempt has 500 key presses, and the wrong-word count is the number of Wrong
            // ops passed in.
            Correction c = Insights.CorrectionOf(raw, Enumerable.Repeat(OpKind.Wrong, wrong).Select(k => Op(k)).ToList(), rule);
            Assert.Equal(verdict, c.Verdict);
            // Share is backspaces as a percentage of the 500 key presses, 100 giving 20.
            Assert.Equal(backspaces / 5.0, c.Share, 6);
            // Seconds values each Backspace at 0.24 seconds, rounded to a whole number.
            Assert.Equal(Math.Round(backspaces * 0.24), c.Seconds);
        }

        /// <summary>
        /// Each Hindi layout maps a vowel sign to the key that types it, and a non-Hindi layout has
        /// no key to give.
        /// </summary>
        [Theory]
        [InlineData("ि", "mangal-inscript", "F")]
        [InlineData("ी", "mangal-inscript", "R")]
        [InlineData("ा", "mangal-remington", "K")]
        [InlineData("ि", "krutidev", "F")]
        [InlineData("ि", "qwerty", null)]
        public void HindiKeyOnEachHindiKeyboard(string ch, string keyboard, string key) =>
            Assert.Equal(key, Insights.HindiKey(ch, keyboard));

        // ---- key errors

        [Fact]
        public void KeyErrorsCountTheMissedKeys()
        {
            // The slips are the capital T lost, "cat" typed as "cot" and the space lost between
            // "sat" and "down".
            Analysis a = Analyzer.AnalyzeAttempt(Raw("The cat sat down now", "the cot satdown now"), 600, false);
            KeyErrors k = KeyErrors.From(a.Ops, "english");
            Assert.Equal(1, k.ByKey["ShiftRight"]);            // T is a left-hand key
            Assert.Equal(1, k.ByKey["KeyA"]);
            Assert.Equal(1, k.ByKey["Space"]);
            Assert.Equal((3, 1), (k.Total, k.Max));

            // Both words type न where म was wanted, and the missed key is counted once per word.
            KeyErrors hindi = KeyErrors.From(new List<DiffOp> { Op(OpKind.Wrong, "कम", "कन"), Op(OpKind.Wrong, "हम", "हन") }, "hindi");
            Assert.Equal(2, hindi.ByKey["KeyC"]);
            Assert.Equal(2, hindi.Max);
        }

        // ---- progress against earlier attempts

        [Theory]
        [InlineData(45, 80, "record")]
        [InlineData(35, 97, "accuracy")]
        [InlineData(38, 90, "better")]
        [InlineData(32, 90, "slower")]
        [InlineData(35, 90, "same")]
        public void ProgressKinds(double net, double accuracy, string kind)
        {
            // The earlier attempts are 40 wpm at 95 and 30 wpm at 90: beating 40 is a record,
            // passing 95 accuracy at lower speed is an accuracy gain, and 35, midway between them,
            // counts as the same.
            Progress p = Progress.Compare(new List<(double W, double A)> { (40, 95), (30, 90) }, net, accuracy);
            Assert.Equal(kind, p.Kind);
            Assert.False(string.IsNullOrEmpty(p.Message));
            Assert.False(string.IsNullOrEmpty(p.MessageHi));
        }

        /// <summary>
        /// With no earlier attempts the kind is "first" whatever the scores.
        /// </summary>
        [Fact]
        public void ProgressOfTheFirstTest() =>
            Assert.Equal("first", Progress.Compare(new List<(double W, double A)>(), 30, 90).Kind);

        // ---- trends

        [Fact]
        public void TrendsBucketDaysAndComparePreviousPeriod()
        {
            var now = new DateTime(2026, 12, 10, 12, 0, 0);
            var points = new List<TrendPoint>
            {
                new TrendPoint { At = now.AddHours(-1), Value = 40, Accuracy = 90 },
                new TrendPoint { At = now.AddHours(-2), Value = 50, Accuracy = 94 },
                new TrendPoint { At = now.AddDays(-3), Value = 30, Accuracy = 80 },
                new TrendPoint { At = now.AddDays(-10), Value = 20, Accuracy = 70 },
                new TrendPoint { At = now.AddDays(-20), Value = 10, Accuracy = 60 },
            };
            // Over 7 days the current week holds the points one hour, two hours and three days
            // back, with mean 40, best 50 and mean accuracy 88; the point 10 days back falls in
            // the week before and the one 20 days back in neither.
            TrendResult t = Trends.Of(points, 7, now);
            Assert.Equal((3, 40.0, 50.0, 88.0), (t.Now.Count, t.Now.Value, t.Now.Best, t.Now.Accuracy));
            Assert.Equal((1, 20.0), (t.Before.Count, t.Before.Value));
            Assert.Equal(7, t.Days.Count);
            // The day buckets run oldest first and end on the day of now; a day with no points has
            // null stats.
            Assert.Equal(now.Date, t.Days[6].Date);
            Assert.Equal(2, t.Days[6].Stats.Count);
            Assert.Null(t.Days[5].Stats);

            // With lowerWins the best is the smallest value, 30.
            Assert.Equal(30, Trends.Of(points, 7, now, lowerWins: true).Now.Best);
            // A reach that stops 8 days back does not cover the whole earlier week, so there is no
            // comparison.
            Assert.Null(Trends.Of(points, 7, now, reach: now.AddDays(-8)).Before);   // the earlier week was cut short
            // A week 40 days later holds none of the points.
            Assert.Null(Trends.Of(points, 7, now.AddDays(40)).Now);
            Assert.Contains(7, Trends.Ranges);
            Assert.Contains(30, Trends.Ranges);
            // Since reaches back far enough for the widest range and the period before it.
            Assert.True(Trends.Since(now) <= now.AddDays(-2 * Trends.Ranges.Max() + 1));
        }

        /// <summary>
        /// The top is the next multiple of ten at or above the maximum, with a floor of 10 when the
        /// maximum is 0.
        /// </summary>
        [Theory]
        [InlineData(47, 50)]
        [InlineData(50, 50)]
        [InlineData(0, 10)]
        public void AxisTopRoundsUpToTen(double max, double top) => Assert.Equal(top, Trends.AxisTop(max));

        /// <summary>
        /// The floor is a multiple of ten under the lowest accuracy, so 100 drops to 90 rather than
        /// staying at 100, and 5 goes to 0.
        /// </summary>
        [Theory]
        [InlineData(92.3, 90)]
        [InlineData(100, 90)]
        [InlineData(5, 0)]
        public void AccuracyFloorSitsBelowTheLowest(double min, double floor) => Assert.Equal(floor, Trends.AccuracyFloor(min));
    }
}
