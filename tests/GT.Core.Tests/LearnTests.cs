/*
 * Exercises the learning path. This covers course structure and lesson lines from Courses, and
 * stars, pass rules and keystroke analysis from Metrics. It also covers lesson statuses, placement
 * and typeable passages from LearnPath, and progress bookkeeping from Progress. Progress and
 * LearnPath work on CourseState and LearnProgress. In these tests Progress.Add* calls leave their
 * input untouched and return a new object, or the same one when nothing changes. Lesson lines
 * depend on a seed string, so the same seed gives the same lines and a different suffix gives
 * fresh ones. Key statistics travel as arrays in the order [N, Miss, Ms, Timed].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GT.Core.Keyboards;
using GT.Core.Learn;
using GT.Core.Text;
using Xunit;

namespace GT.Core.Tests
{
    public class LearnTests
    {
        private static Course English => Courses.ById("english");

        /// <summary>
        /// FindLesson returns null for an unknown id, so LessonOf throws rather than returning
        /// null.
        /// </summary>
        private static Lesson LessonOf(string course, string id) => Courses.FindLesson(Courses.ById(course), id).Lesson;

        /// <summary>
        /// One star per lesson is enough for LessonStatuses to treat that lesson as passed.
        /// </summary>
        private static CourseState Passed(params string[] lessons)
        {
            var state = new CourseState();
            foreach (string id in lessons) state.Stars[id] = 1;
            return state;
        }

        // ---- Courses and lesson lines

        [Fact]
        public void EveryCourseStartsWithTheIntroAloneAndEndsWithTheProFinal()
        {
            // Course ids differ from keyboard ids: the course is "kruti-dev" while its keyboard is
            // "krutidev".
            Assert.Equal(new[] { "english", "kruti-dev", "mangal-inscript", "mangal-remington" }, Courses.All.Select(c => c.Id));
            foreach (Course c in Courses.All)
            {
                Assert.Equal("u0-start", Assert.Single(c.Units[0].Lessons).Id);
                Lesson last = Courses.AllLessons(c).Last().Lesson;
                Assert.True(last.Final && last.Pro);
                // Exactly one final lesson per course is not the pro one, and the pro final closes
                // the course.
                Assert.Single(Courses.AllLessons(c), r => r.Lesson.Final && !r.Lesson.Pro);
                // Distinct keeps first appearance, so units must run through levels 1 to 4 in
                // order.
                Assert.Equal(new[] { 1, 2, 3, 4 }, c.Units.Select(Courses.LevelOf).Distinct());
            }
        }

        /// <summary>
        /// u3-final closes level 1 and u6-pro closes level 4. A checkpoint that is not a level's
        /// last lesson, such as u1-test, gives null, and so does an unknown id.
        /// </summary>
        [Theory]
        [InlineData("u0-start", null)]
        [InlineData("u1-test", null)]
        [InlineData("u3-final", 1)]
        [InlineData("u4-test", 2)]
        [InlineData("u6-pro", 4)]
        [InlineData("nope", null)]
        public void LevelEndOfIsTheLastLessonOfALevel(string lessonId, int? level) =>
            Assert.Equal(level, Courses.LevelEndOf(English, lessonId));

        [Fact]
        public void FindLessonGivesTheNextLessonAcrossUnits()
        {
            // Next crosses unit borders and is null after the last lesson. An id outside the
            // course, such as "weak", finds nothing at all.
            Assert.Equal("u1-fj", Courses.FindLesson(English, "u0-start").Next.Id);
            Assert.Equal("u2-ru", Courses.FindLesson(English, "u1-test").Next.Id);
            Assert.Null(Courses.FindLesson(English, "u6-pro").Next);
            Assert.Null(Courses.FindLesson(English, "weak"));
        }

        [Fact]
        public void WithCopiesTheLessonUnderANewId()
        {
            Lesson template = LessonOf("english", "u1-fj");
            // With must give the copy its own Keys list, so adding to it leaves the course's
            // template unchanged.
            Lesson copy = template.With("weak");
            copy.Keys.Add("KeyQ");
            Assert.Equal("weak", copy.Id);
            Assert.Equal("u1-fj", template.Id);
            Assert.DoesNotContain("KeyQ", template.Keys);
        }

        [Fact]
        public void KeysLessonDrillsItsNewKeysWithTheKeysTaughtBefore()
        {
            Lesson lesson = LessonOf("english", "u1-dk");
            // With an empty seed, u1-dk lines use only f, j, d, k and space. Generating again
            // gives the same lines, so the output is deterministic.
            List<string> lines = Courses.LessonLines(English, lesson, "");
            Assert.NotEmpty(lines);
            Assert.All(lines, l => Assert.Matches("^[fjdk ]+$", l));
            Assert.Contains(lines, l => l.Contains("d") && l.Contains("k"));
            Assert.Equal(lines, Courses.LessonLines(English, lesson, ""));
        }

        /// <summary>What the keys type: on Kruti Dev and Remington the Devanagari their Latin keystrokes stand for.</summary>
        private static string Typed(Course c, IEnumerable<KeyStep> keys)
        {
            // Remington lines are also converted through KrutiDev.ToUnicode, because both
            // keyboards type Latin keystrokes.
            string typed = string.Concat(keys.Select(k => LearnKeys.UnitFor(c.Keyboard, k.Code, k.Shift)));
            return c.Keyboard == "mangal-inscript" ? typed : KrutiDev.ToUnicode(typed);
        }

        [Theory]
        [InlineData("mangal-inscript")]
        [InlineData("kruti-dev")]
        [InlineData("mangal-remington")]
        public void HindiKeysLessonAsksOnlyForTheKeysTaughtSoFar(string course)
        {
            Course c = Courses.ById(course);
            var taught = new List<string>();
            // Walks level 1 in course order, adding each lesson's keys to taught before checking
            // its lines, so a line may use only keys from this lesson or earlier ones. When
            // lesson.Keys is null, the weak drill falls back to all keys taught so far.
            foreach (Lesson lesson in c.Units.Where(u => u.Level == 1).SelectMany(u => u.Lessons).Where(l => l.Kind != "intro"))
            {
                taught.AddRange(lesson.Keys ?? new List<string>());
                // The lesson's lines, and a weak-key drill on its keys within those taught: each unit shows what its keys type.
                List<string> lines = Courses.LessonLines(c, lesson, "").Concat(Courses.LessonLines(c, lesson, "/1"))
                    .Concat(Courses.WeakLines(c, lesson.Keys ?? taught, new HashSet<string>(taught), lesson.Id)).ToList();
                foreach (TextUnit unit in lines.SelectMany(l => LearnKeys.LineUnits(c.Keyboard, l, lesson.Pool == "onePress")))
                {
                    Assert.All(unit.Keys, k => Assert.Contains(k.Id, taught));
                    Assert.Equal(unit.Text, Typed(c, unit.Keys));
                }
            }
        }

        [Theory]
        [InlineData("kruti-dev", "u1-fj")]
        [InlineData("mangal-inscript", "u2-ru")]
        [InlineData("mangal-remington", "u3-words")]
        [InlineData("mangal-inscript", "u4-text")]
        public void HindiLessonLinesAreTypeableOnTheCourseKeyboard(string course, string lessonId)
        {
            Course c = Courses.ById(course);
            Lesson lesson = LessonOf(course, lessonId);
            List<string> lines = Courses.LessonLines(c, lesson, "");
            Assert.NotEmpty(lines);
            // Every line is split into units and its keys are typed back, which must rebuild the
            // line exactly.
            Assert.All(lines, l => Assert.Equal(l, Typed(c, LearnKeys.LineUnits(c.Keyboard, l, lesson.Pool == "onePress").SelectMany(u => u.Keys))));
        }

        [Fact]
        public void TimedLessonGetsFreshWordsEnoughForItsTime()
        {
            Lesson sprint = LessonOf("english", "u5-sprint");
            // The seeds "/1" and "/2" must give different lines. Each set must hold enough words
            // for the lesson's time, with lines at most 44 characters long.
            List<string> one = Courses.LessonLines(English, sprint, "/1");
            List<string> two = Courses.LessonLines(English, sprint, "/2");
            Assert.NotEqual(one, two);
            Assert.True(one.Sum(l => Js.SplitWords(l).Count) >= LearnPath.WordsNeeded(sprint));
            Assert.All(one, l => Assert.True(l.Length <= 44));
        }

        /// <summary>
        /// Parts are joined with spaces and broken at the last space that fits. With width 6, "ab
        /// cd ef" breaks after "ab cd". A word longer than the width, like "abcdefgh" at width 4,
        /// stays whole on its own line.
        /// </summary>
        [Theory]
        [InlineData(new[] { "ab cd", "ef" }, 5, new[] { "ab cd", "ef" })]
        [InlineData(new[] { "ab cd ef" }, 6, new[] { "ab cd", "ef" })]
        [InlineData(new[] { "abcdefgh ij" }, 4, new[] { "abcdefgh", "ij" })]
        public void WrapTextJoinsAndBreaksAtSpaces(string[] parts, int width, string[] want) =>
            Assert.Equal(want, Courses.WrapText(parts.ToList(), width));

        [Fact]
        public void TypeablePassageDropsWhatTheKeyboardCannotTypeAndRejectsTooLittle()
        {
            // Curly quotes become straight quotes and double spaces close up. The sentence with
            // Devanagari, which the English keyboard cannot type, is dropped whole, and a text too
            // short after cleaning gives null.
            string text = "The clerk typed \u201Cten\u201D  orders today, one by one. Then \u0915\u092E\u0932 came. Every order was typed before noon by the clerk.";
            string clean = LearnPath.TypeablePassage(English, text);
            Assert.Equal("The clerk typed \"ten\" orders today, one by one. Every order was typed before noon by the clerk.", clean);
            Assert.Null(LearnPath.TypeablePassage(English, "Too short."));
        }

        // ---- Stars, pass rules and XP

        [Theory]
        [InlineData(99, 95, 3)]
        [InlineData(98, 89, 2)]
        [InlineData(95, 100, 2)]
        [InlineData(94.9, 100, 1)]
        [InlineData(89.9, 100, 0)]
        public void StarsFollowAccuracyAndUnaidedShare(double accuracy, double unaided, int stars) =>
            Assert.Equal(stars, Metrics.Stars(accuracy, unaided));

        /// <summary>
        /// The intro has no bar at all. Hindi courses ask for fewer wpm at the same accuracy: 15
        /// against 20 at u3-final, and 30 against 40 at u6-pro.
        /// </summary>
        [Theory]
        [InlineData("english", "u0-start", 0, 0)]
        [InlineData("english", "u1-fj", 90, 0)]
        [InlineData("english", "u3-final", 93, 20)]
        [InlineData("kruti-dev", "u3-final", 93, 15)]
        [InlineData("english", "u6-pro", 95, 40)]
        [InlineData("mangal-inscript", "u6-pro", 95, 30)]
        public void PassRulesDependOnTheLessonAndLanguage(string course, string lessonId, double acc, double wpm) =>
            Assert.Equal((acc, wpm), Courses.PassRule(LessonOf(course, lessonId)));

        [Fact]
        public void SyntheticLessonsHaveTheirRules()
        {
            Assert.Equal((0d, 0d), Courses.PassRule(LearnPath.PlacementLesson()));
            // A lesson built on the fly, such as a weak-key drill with Kind "keys", gets the same
            // 90 accuracy and no speed bar as u1-fj.
            Assert.Equal((90d, 0d), Courses.PassRule(new Lesson { Id = "weak", Kind = "keys" }));
        }

        [Fact]
        public void AddLessonKeepsTheBestAndAddsKeysAndTodaysXp()
        {
            var start = new LearnProgress();
            // The second run of u1-fj has fewer stars, more wpm and less accuracy. The intro adds
            // 5 XP on top.
            var first = Progress.AddLesson(start, new LessonRecord
            {
                Course = "english", Lesson = "u1-fj", Stars = 3, Wpm = 12, Accuracy = 99, Xp = 25,
                Keys = new Dictionary<string, KeyStat> { ["KeyF"] = new KeyStat { N = 5, Miss = 1, Ms = 800, Timed = 4 } },
            });
            var second = Progress.AddLesson(first, new LessonRecord
            {
                Course = "english", Lesson = "u1-fj", Stars = 1, Wpm = 15, Accuracy = 91, Xp = 15,
                Keys = new Dictionary<string, KeyStat> { ["KeyF"] = new KeyStat { N = 2, Miss = 0, Ms = 300, Timed = 2 } },
            });
            var intro = Progress.AddLesson(second, new LessonRecord { Course = "english", Lesson = "u0-start", Stars = 1, Accuracy = 100, Xp = 5 });

            // AddLesson returns a new progress object and leaves start empty.
            Assert.Empty(start.Courses);
            CourseState s = intro.Courses["english"];
            // Stars keep the maximum, 3 over 1. Best ends as the second run's 15 wpm and 91
            // accuracy, not the first run's 12 and 99.
            Assert.Equal(3, s.Stars["u1-fj"]);
            Assert.Equal(new[] { 15d, 91d }, s.Best["u1-fj"]);
            // Key stats add up per field: N 5+2=7, Miss 1+0=1, Ms 800+300=1100, Timed 4+2=6.
            Assert.Equal(new[] { 7d, 1d, 1100d, 6d }, s.Keys["KeyF"]);
            // XP of all three runs, 25+15+5=45, lands on today's India day.
            Assert.Equal(45, intro.Days[Progress.IndiaDay()]);
            Assert.Equal(45, Progress.TotalXp(intro.Days));
        }

        // ---- Statuses, CanStart and testing out

        [Fact]
        public void NewLearnerStartsAtTheIntroWithTheRestLocked()
        {
            // A null state means nothing has been started. Every lesson still gets a status.
            var statuses = LearnPath.LessonStatuses(English, null);
            Assert.Equal(Courses.AllLessons(English).Count(), statuses.Count);
            Assert.Equal("current", statuses["u0-start"]);
            Assert.Equal("locked", statuses["u1-fj"]);
            Assert.Equal(1, LearnPath.CurrentLevel(English, null));
            Assert.Equal(0, LearnPath.CourseDone(English, null));
        }

        [Fact]
        public void EachDoneLessonOpensTheNext()
        {
            var statuses = LearnPath.LessonStatuses(English, Passed("u0-start", "u1-fj"));
            Assert.Equal("done", statuses["u1-fj"]);
            Assert.Equal("current", statuses["u1-dk"]);
            Assert.Equal("locked", statuses["u1-sl"]);
        }

        [Fact]
        public void PassingACheckpointOpensEverythingBeforeItAndMovesOn()
        {
            // Only u2-test has a star. Everything before it becomes "open", the lesson right after
            // it is the only "current" one, and the rest stay locked.
            CourseState state = Passed("u2-test");
            var statuses = LearnPath.LessonStatuses(English, state);
            Assert.Equal("open", statuses["u0-start"]);
            Assert.Equal("open", statuses["u2-words"]);
            Assert.Equal("current", statuses["u3-vm"]);
            Assert.Equal("locked", statuses["u3-c"]);
            Assert.Single(statuses.Values, "current");
            var levels = LearnPath.LevelsDone(English, state);
            Assert.Equal(new[] { 1, 2, 3, 4 }, levels.Select(l => l.N));
            // Opened lessons earn no share. Level 1 counts only the starred u2-test, as one in 24,
            // so Round(100.0 / 24) gives 4. Level 2 has nothing passed and gives 0.
            Assert.Equal(Js.Round(100.0 / 24), levels[0].Pct);
            Assert.Equal(0, levels[1].Pct);
        }

        [Fact]
        public void CurrentLevelFollowsTheCurrentLessonAndEndsAtTheLast()
        {
            // u3-final closes level 1, so the current lesson after it lies in level 2. With every
            // lesson passed, the level stays at the last one, 4, instead of going past it.
            Assert.Equal(2, LearnPath.CurrentLevel(English, Passed("u3-final")));
            CourseState all = Passed(Courses.AllLessons(English).Select(r => r.Lesson.Id).ToArray());
            Assert.Equal(4, LearnPath.CurrentLevel(English, all));
            Assert.Equal(100, LearnPath.CourseDone(English, all));
        }

        /// <summary>
        /// A locked lesson cannot start unless it is a test, which can always be taken to skip
        /// ahead.
        /// </summary>
        [Theory]
        [InlineData("keys", "open", true)]
        [InlineData("keys", "current", true)]
        [InlineData("keys", "locked", false)]
        [InlineData("test", "locked", true)]
        public void LockedLessonsCannotStartButTestsCanBeTestedOut(string kind, string status, bool can) =>
            Assert.Equal(can, LearnPath.CanStart(new Lesson { Kind = kind }, status));

        // ---- Placement

        [Theory]
        [InlineData("english", 5, 99, null, null, 0)]
        [InlineData("english", 9, 95, "u1-test", "u2-ru", 1)]
        [InlineData("english", 12, 91, null, null, 0)]
        [InlineData("english", 60, 99, "u5-test", "u6-passage", 5)]
        [InlineData("kruti-dev", 9, 93, "u2-test", "u3-vm", 2)]
        public void PlacementReachesTheFurthestCheckpointMet(string course, double wpm, double acc, string checkpoint, string next, int unitNo)
        {
            LearnPath.Placement p = LearnPath.PlaceFor(Courses.ById(course), wpm, acc);
            Assert.Equal(checkpoint, p.Checkpoint);
            Assert.Equal(next, p.Next?.Id);
            Assert.Equal(unitNo, p.UnitNo);
        }

        [Fact]
        public void PlacementIsATwoMinuteEyesOffTestWithTextEnoughForIt()
        {
            Lesson placement = LearnPath.PlacementLesson();
            // Blind means eyes-off typing. The test lasts 120 seconds, and the lines must supply
            // at least WordsNeeded words for that time.
            Assert.True(placement.Blind);
            Assert.Equal(120, placement.TimeSec);
            List<string> lines = LearnPath.PlacementLines(Courses.ById("mangal-inscript"));
            Assert.True(lines.Sum(l => Js.SplitWords(l).Count) >= LearnPath.WordsNeeded(placement));
        }

        [Fact]
        public void AddPlacementPassesTheCheckpointOnce()
        {
            var start = new LearnProgress();
            // AddPlacement marks the checkpoint passed in a new object, so the lesson after it
            // becomes current. Repeating the same placement changes nothing and returns the very
            // same instance.
            var placed = Progress.AddPlacement(start, "english", "u2-test");
            Assert.NotSame(start, placed);
            Assert.Empty(start.Courses);
            Assert.Equal("current", LearnPath.LessonStatuses(English, placed.Courses["english"])["u3-vm"]);
            Assert.Same(placed, Progress.AddPlacement(placed, "english", "u2-test"));
        }

        // ---- Analysis, weak keys and "not enough yet"

        [Fact]
        public void AnalyzeCountsRightMissedTimeAndMixUps()
        {
            // T is milliseconds since the first press. Four presses are right (one of them with
            // Help) and two are J mistyped as K.
            var presses = new List<Press>
            {
                new Press { Want = "KeyF", Got = "KeyF", T = 0 },
                new Press { Want = "KeyJ", Got = "KeyK", T = 300 },
                new Press { Want = "KeyJ", Got = "KeyJ", T = 500, Help = true },
                new Press { Want = "KeyF", Got = "KeyF", T = 2900 },
                new Press { Want = "KeyJ", Got = "KeyK", T = 3000 },
                new Press { Want = "KeyJ", Got = "KeyJ", T = 3200 },
            };
            LessonResult r = Metrics.Analyze(presses);
            // Seconds is the last T. Wpm counts right presses at 5 per word: 4/5 words over 3.2/60
            // minutes gives 15.
            Assert.Equal(3.2, r.Seconds);
            Assert.Equal(Js.Round(4 / 5.0 / (3.2 / 60)), r.Wpm);
            // Accuracy is 4 right of 6 presses, 66.7. Unaided is 3 of the 4 right presses made
            // without help, 75.
            Assert.Equal(66.7, r.Accuracy);
            Assert.Equal(75, r.Unaided);
            // For J, N counts the 2 right presses and Miss the 2 wrong ones. Ms sums the gaps
            // before its right presses, 200+200=400. F's first press has no earlier press, so only
            // one F press is timed.
            Assert.Equal(2, r.Keys["KeyJ"].N);
            Assert.Equal(2, r.Keys["KeyJ"].Miss);
            Assert.Equal(400, r.Keys["KeyJ"].Ms);
            Assert.Equal(1, r.Keys["KeyF"].Timed);
            // Misses go to the finger of the wanted key, J under "ri". The 2400 ms wait before the
            // second F is the one hesitation.
            Assert.Equal(("KeyJ", "KeyK", 2), Assert.Single(r.Confusions));
            Assert.Equal(2, r.Fingers["ri"].Miss);
            Assert.Equal(2, r.Fingers["li"].N);
            Assert.Equal(new double[] { 300, 200, 2400, 100, 200 }, r.Gaps);
            Assert.Equal(("KeyF", 2400d), Assert.Single(r.Hesitations));
            Assert.InRange(r.Rhythm, 1, 100);
        }

        [Fact]
        public void AnalyzeOfNothingIsZero()
        {
            // With no presses, nothing is divided by zero: speed, accuracy and rhythm all come out
            // 0.
            LessonResult r = Metrics.Analyze(new List<Press>());
            Assert.Equal(0, r.Wpm);
            Assert.Equal(0, r.Accuracy);
            Assert.Equal(0, r.Rhythm);
        }

        [Fact]
        public void WeakKeysRankMissesAndSlownessAmongKeysPressedEnough()
        {
            // Each array is [N, Miss, Ms, Timed]. D, pressed once, falls below the minimum of 5.
            // Space drops out too. J ranks first with 2 misses. K follows with no misses but
            // 12000/10 = 1200 ms a press, and F is last with weakness 0.
            var keys = new Dictionary<string, double[]>
            {
                ["KeyF"] = new double[] { 20, 0, 20 * 300, 20 },
                ["KeyJ"] = new double[] { 18, 2, 18 * 300, 18 },
                ["KeyK"] = new double[] { 10, 0, 10 * 1200, 10 },
                ["KeyD"] = new double[] { 1, 3, 0, 0 },
                ["Space"] = new double[] { 5, 5, 0, 0 },
            };
            List<WeakKey> weak = Metrics.WeakKeys(keys, 5).ToList();
            Assert.Equal(new[] { "KeyJ", "KeyK", "KeyF" }, weak.Select(k => k.Id));
            Assert.Equal(10, weak[0].Weakness);
            Assert.Equal(8, weak[1].Weakness);
            Assert.Equal(1200, weak[1].Ms);
            Assert.Equal(0, weak[2].Weakness);
        }

        [Fact]
        public void WeakLinesStressTheWeakKeysWithinThePool()
        {
            // Lines may use only the pool's keys, and every line must stress the weak key k.
            var pool = new HashSet<string> { "KeyF", "KeyJ", "KeyD", "KeyK", "KeyA", "KeyS", "KeyL" };
            List<string> lines = Courses.WeakLines(English, new List<string> { "KeyK" }, pool, "english/weak/1");
            Assert.NotEmpty(lines);
            Assert.All(lines, l => Assert.Matches("^[fjdkasl ]+$", l));
            Assert.All(lines, l => Assert.Contains("k", l));
        }

        /// <summary>
        /// Space alone types no letter, so no drill lines can be made.
        /// </summary>
        [Fact]
        public void NoWeakLinesWithoutAKeyThatTypesSomething() =>
            Assert.Empty(Courses.WeakLines(English, new List<string> { "Space" }, new HashSet<string> { "Space" }, "x"));

        // ---- India days, streak and XP

        [Theory]
        [InlineData("2026-03-01T18:29:00Z", "2026-03-01")]
        [InlineData("2026-03-01T18:30:00Z", "2026-03-02")]
        public void IndiaDayTurnsAtMidnightIst(string utc, string day) =>
            Assert.Equal(day, Progress.IndiaDay(DateTimeOffset.Parse(utc)));

        [Theory]
        [InlineData(new[] { "2026-03-10", "2026-03-09", "2026-03-08" }, 3)]
        [InlineData(new[] { "2026-03-09", "2026-03-08" }, 2)]
        [InlineData(new[] { "2026-03-10", "2026-03-08" }, 1)]
        [InlineData(new[] { "2026-03-08" }, 0)]
        public void StreakCountsIndiaDaysInARowUpToToday(string[] days, int streak)
        {
            // Now is morning of the latest listed day in India. The extra day with 0 XP does not
            // extend the run. A missing today still keeps yesterday's run alive. A one-day gap
            // ends it, and a run that ends before yesterday counts 0.
            var xp = days.ToDictionary(d => d, d => 10.0);
            xp["2026-03-07"] = 0;
            Assert.Equal(streak, Progress.Streak(xp, DateTimeOffset.Parse("2026-03-10T04:00:00Z")));
        }

        /// <summary>
        /// 17:30:05.007 at +5:30 becomes 12:00:05.007 UTC, always with three millisecond digits and
        /// a Z.
        /// </summary>
        [Fact]
        public void IsoIsUtcWithMilliseconds() =>
            Assert.Equal("2026-03-01T12:00:05.007Z", Progress.Iso(new DateTimeOffset(2026, 3, 1, 17, 30, 5, 7, TimeSpan.FromHours(5.5))));

        // ---- Certificates

        [Fact]
        public void CertificatesAreKeptPerKindAndReplacedOnlyByAFasterRun()
        {
            var start = new LearnProgress();
            // The "cert" and "pro" kinds are stored separately, and setting one leaves the other
            // as it was.
            var cert = Progress.SetCertificate(start, "english", new Certificate { Id = "GT-EN-A", Wpm = 22 }, "cert");
            var pro = Progress.SetCertificate(cert, "english", new Certificate { Id = "GT-EN-PRO-B", Wpm = 41 }, "pro");
            Assert.Equal("GT-EN-A", pro.Courses["english"].Cert.Id);
            Assert.Equal("GT-EN-PRO-B", pro.Courses["english"].Pro.Id);
            Assert.Null(cert.Courses["english"].Pro);

            // A slower run (20 wpm against 22) returns the same instance unchanged. A faster run
            // replaces the Id but keeps the Name already set on the certificate it replaces.
            pro.Courses["english"].Cert.Name = "Asha";
            Assert.Same(pro, Progress.SetCertificate(pro, "english", new Certificate { Id = "GT-EN-C", Wpm = 20 }, "cert"));
            var faster = Progress.SetCertificate(pro, "english", new Certificate { Id = "GT-EN-D", Wpm = 25 }, "cert");
            Assert.Equal("GT-EN-D", faster.Courses["english"].Cert.Id);
            Assert.Equal("Asha", faster.Courses["english"].Cert.Name);
        }
    }
}
