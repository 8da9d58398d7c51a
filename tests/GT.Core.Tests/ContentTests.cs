/*
 * Checks the bundled JSON data and the pure helpers in GT.Core that read it: exam search, the
 * India-time calendar of upcoming tests, number and clock labels, variant lookup, the instruction
 * rules shown before a test, and official source links. Catalogue is loaded once from
 * Data/exams.json beside the test binary and is shared by the tests. Nothing here touches the
 * network or the server; each test calls a helper with fixed input and compares its exact output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GT.Core.Content;
using GT.Core.Models;
using GT.Core.Services;
using GT.Core.Typing;
using Newtonsoft.Json;
using Xunit;

namespace GT.Core.Tests
{
    public class ContentTests
    {
        /// <summary>
        /// File.ReadAllText throws when the file is absent, so missing bundled data fails the test
        /// instead of giving null.
        /// </summary>
        static T Bundled<T>(string name) =>
            JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", name)));

        /// <summary>
        /// Static, so exams.json is read once when the class is first used.
        /// </summary>
        static readonly List<Exam> Catalogue = Bundled<List<Exam>>("exams.json");

        /// <summary>
        /// First throws when the slug is absent, so a renamed exam fails loudly.
        /// </summary>
        static Exam ExamOf(string slug) => Catalogue.First(e => e.Slug == slug);

        // ---------- the bundled data ----------

        [Fact]
        public void BundledCatalogueLoadsAndEveryVariantIsWellFormed()
        {
            // Passages are keyed "examSlug/variantId", the same key used below to find a variant's
            // list.
            var passages = Bundled<Dictionary<string, List<Passage>>>("passages.json");
            var keyboards = new[] { "qwerty", "krutidev", "mangal-remington", "mangal-inscript" };
            foreach (var slug in new[] { "upsssc-assistant", "ssc-chsl", "allahabad-high-court", "up-police-computer-operator" })
                Assert.Contains(Catalogue, e => e.Slug == slug);
            // The keyboards used across all variants must be exactly these four, none missing and
            // none extra.
            Assert.Equal(keyboards.OrderBy(k => k), Catalogue.SelectMany(e => e.Variants).SelectMany(v => v.Keyboards).Distinct().OrderBy(k => k));
            Assert.Equal(Catalogue.Count, Catalogue.Select(e => e.Slug).Distinct().Count());
            // Passage ids must be unique across the whole catalogue, not just within one variant.
            var ids = new HashSet<string>();
            foreach (var e in Catalogue)
            {
                Assert.Equal("published", e.Status);
                Assert.Contains(e.Category, Labels.CategoryOrder);
                Assert.All(new[] { e.ShortName, e.Name, e.Body }, text => Assert.False(string.IsNullOrEmpty(text)));
                Assert.Equal(new[] { "english", "hindi" }, e.Variants.Select(v => v.Language).OrderBy(l => l));
                Assert.NotNull(OfficialSources.SiteOf(e));
                foreach (var v in e.Variants)
                {
                    Assert.Same(v, e.FindVariant(v.Id));
                    Assert.NotEmpty(v.Label);
                    Assert.True(v.DurationSec > 0 && v.TargetWpm > 0);
                    Assert.NotEmpty(v.Keyboards);
                    // Every English variant uses only qwerty and every Hindi variant never does.
                    Assert.All(v.Keyboards, k => Assert.Equal(k == "qwerty", v.Language == "english"));
                    Assert.NotEmpty(v.Profiles);
                    Assert.All(v.Profiles, p => Assert.False(string.IsNullOrEmpty(p.Label)));
                    Assert.True(v.Passage.Size > 0);
                    Assert.Contains(v.Passage.Unit, new[] { "words", "keystrokes" });
                    Assert.Contains(v.SpeedBasis, new[] { "duration", "taken" });
                    Assert.Contains(v.Screen.Look, new[] { "standard", "tcs" });
                    Assert.NotNull(v.Screen.Backspace);
                    var list = passages[e.Slug + "/" + v.Id];
                    // Each variant needs at least two passages, so a random draw that excludes one
                    // title still has an answer.
                    Assert.True(list.Count >= 2);
                    foreach (var p in list)
                    {
                        Assert.True(ids.Add(p.Id), p.Id);
                        Assert.Equal(v.Language, p.Language);
                        Assert.False(string.IsNullOrEmpty(p.Title) || string.IsNullOrEmpty(p.Slug) || string.IsNullOrEmpty(p.Key));
                        // WordCount must equal the number of single-space splits, so texts cannot
                        // hold double spaces or leading or trailing spaces.
                        Assert.Equal(p.Text.Split(' ').Length, p.WordCount);
                        // Hindi passages carry a Kruti text and English ones do not.
                        Assert.Equal(v.Language == "hindi", !string.IsNullOrEmpty(p.Kruti));
                        // Every bundled passage is at least as long as its exam's passage.
                        Assert.True((v.Passage.Unit == "words" ? p.WordCount : p.CharCount) >= v.Passage.Size, p.Id);
                    }
                }
            }
        }

        [Fact]
        public void BundledPagesHaveEveryTextPageInBothLanguages()
        {
            // Nested as page id, then language code, then a list of blocks, each a loose
            // key-to-value map.
            var pages = Bundled<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>("pages.json");
            foreach (var id in new[] { "about", "terms", "contact", "privacy", "cookies", "disclaimer", "dmca", "delete-account" })
                foreach (var lang in new[] { "en", "hi" })
                    Assert.All(pages[id][lang], b => Assert.True((string)b["t"] == "pingu" ? b.ContainsKey("pose") : b.ContainsKey("runs"), id + " " + lang));
        }

        // ---------- search ----------

        [Theory]
        [InlineData("", "upsssc-assistant ssc-chsl allahabad-high-court up-police-computer-operator")]
        [InlineData("CHSL", "ssc-chsl")]
        [InlineData("high court", "allahabad-high-court")]
        [InlineData("ssc", "upsssc-assistant ssc-chsl")]
        [InlineData("ssc ldc", "ssc-chsl")]
        [InlineData("हाई कोर्ट", "allahabad-high-court")]
        [InlineData("यूपी पुलिस", "up-police-computer-operator")]
        [InlineData("railway", "")]
        public void SearchMatchesEveryWordInEnglishOrHindi(string query, string slugs)
        {
            // Results are joined in catalogue order. An empty query returns every exam, and every
            // word of the query must match, so "ssc ldc" keeps only ssc-chsl while "ssc" alone
            // also matches upsssc-assistant.
            Assert.Equal(slugs, string.Join(" ", ExamSearch.Search(Catalogue, query).Select(e => e.Slug)));
        }

        [Fact]
        public void SearchKeepsTheInputOrderAndOneUnicodeForm()
        {
            var backwards = Enumerable.Reverse(Catalogue).ToList();
            // A whitespace-only query returns every exam in the order given, not a sorted order.
            Assert.Equal(backwards.Select(e => e.Slug), ExamSearch.Search(backwards, "  ").Select(e => e.Slug));
            // Keywords is null here, so search must cope without keywords.
            var exam = new Exam { Slug = "x", Name = "फ़ॉर्म", Keywords = null, Variants = new List<ExamVariant>() };
            // The query is spelled as separate escaped code points while the name is a literal;
            // the single match shows that search compares both in one Unicode normalisation form.
            Assert.Single(ExamSearch.Search(new[] { exam }, "\u092b\u093c\u0949\u0930\u094d\u092e"));
        }

        // ---------- the India-time calendar ----------

        static NextTest Window(DateTime start, int days) => new NextTest { Start = start, End = start.AddDays(days - 1) };

        [Fact]
        public void UpcomingListsOpenWindowsSoonestFirstInIndiaTime()
        {
            // TodayIST is the UTC date after adding 330 minutes (5 h 30).
            var today = NextTests.TodayIST();
            Assert.Equal(DateTime.UtcNow.AddMinutes(330).Date, today);
            Exam Dated(string slug, NextTest t) => new Exam { Slug = slug, NextTest = t };
            // The "ended" window runs from 5 days ago to yesterday, so it and the null window drop
            // out, and the rest sort by start: 2 days ago, today, then 10 days ahead.
            var exams = new[]
            {
                Dated("later", Window(today.AddDays(10), 1)),
                Dated("ended", Window(today.AddDays(-5), 5)),
                Dated("none", null),
                Dated("today", Window(today, 1)),
                Dated("under-way", Window(today.AddDays(-2), 4)),
            };
            Assert.Equal(new[] { "under-way", "today", "later" }, NextTests.ExamsWithUpcoming(exams).Select(e => e.Slug));
            var running = exams[4].NextTest;
            // A window under way gives a negative DaysUntil (-2), and Span counts whole days
            // inclusive, so a start 2 days back with 4 days ends the day after tomorrow.
            Assert.Equal(-2, NextTests.DaysUntil(running, today));
            Assert.Equal(4, NextTests.Span(running));
            // With no End, Span counts one day.
            Assert.Equal(1, NextTests.Span(new NextTest { Start = today }));
            Assert.Equal(10, NextTests.DaysUntil(exams[0].NextTest, today));
        }

        /// <summary>
        /// Zero or fewer days left reads "live", 1 to 7 reads "soon", and 8 or more reads "later".
        /// </summary>
        [Theory]
        [InlineData(-3, "live")]
        [InlineData(0, "live")]
        [InlineData(1, "soon")]
        [InlineData(7, "soon")]
        [InlineData(8, "later")]
        public void UrgencyFollowsTheDaysLeft(int days, string tone) => Assert.Equal(tone, NextTests.Urgency(days));

        /// <summary>
        /// Ranges use an en dash and name the month or year once when the ends share it; the start
        /// 30 January with 3 days crosses into February, so the tile shows "30–1" and "Jan–Feb
        /// 2027", and a year change prints both years in full.
        /// </summary>
        [Theory]
        [InlineData("2027-01-12", 1, false, "Tuesday, 12 January 2027", "TUE", "12", "Jan 2027")]
        [InlineData("2027-01-12", 3, false, "12–14 January 2027", "TUE–THU", "12–14", "Jan 2027")]
        [InlineData("2027-01-30", 3, false, "30 January – 1 February 2027", "SAT–MON", "30–1", "Jan–Feb 2027")]
        [InlineData("2026-12-31", 2, false, "31 December 2026 – 1 January 2027", "THU–FRI", "31–1", "Dec–Jan 2027")]
        [InlineData("2027-01-12", 1, true, "मंगलवार, 12 जनवरी 2027", "मंगल", "12", "जनवरी 2027")]
        [InlineData("2027-03-01", 5, true, "1–5 मार्च 2027", "सोम–शुक्र", "1–5", "मार्च 2027")]
        public void DatesAndCalendarTilesInEnglishAndHindi(string start, int days, bool hi, string dates, string upper, string day, string month)
        {
            var test = Window(DateTime.Parse(start), days);
            Assert.Equal(dates, NextTests.FormatDates(test, hi));
            Assert.Equal((upper, day, month), NextTests.CalendarTile(test, hi));
        }

        // ---------- labels ----------

        [Theory]
        [InlineData(0, "0")]
        [InlineData(999, "999")]
        [InlineData(1750, "1,750")]
        [InlineData(100000, "1,00,000")]
        [InlineData(12345678, "1,23,45,678")]
        [InlineData(-1500, "-1,500")]
        public void IndianNumberGroupsThreeThenTwo(long n, string text) => Assert.Equal(text, Labels.IndianNumber(n));

        /// <summary>
        /// Part seconds round up, so 599.2 shows "10:00"; negative time shows "00:00"; minutes and
        /// seconds are padded to two digits.
        /// </summary>
        [Theory]
        [InlineData(600, "10:00")]
        [InlineData(599.2, "10:00")]
        [InlineData(65, "01:05")]
        [InlineData(-4, "00:00")]
        public void ClockCountsDownWholeSeconds(double seconds, string text) => Assert.Equal(text, Labels.Clock(seconds));

        [Fact]
        public void LabelsForLanguagesKeyboardsCategoriesAndSizes()
        {
            // PassageSize uses the variant's unit and size with Indian grouping, so 1750
            // keystrokes prints as "1,750 keystrokes".
            var chsl = ExamOf("ssc-chsl").FindVariant("english");
            Assert.Equal("1,750 keystrokes", Labels.PassageSize(chsl, "en"));
            Assert.Equal("250 शब्द", Labels.PassageSize(ExamOf("upsssc-assistant").FindVariant("hindi"), "hi"));
            Assert.Equal("Hindi", Labels.Language("hindi"));
            Assert.Equal("हिंदी", Labels.Language("hindi", "hi"));
            Assert.Equal("Kruti Dev", Labels.Keyboard("krutidev"));
            Assert.Equal("हाई कोर्ट", Labels.Category("court", "hi"));
            Assert.True(Labels.Devanagari("Hindi"));
            // Devanagari matches "Hindi" whatever its case, and gives false for English and for
            // null.
            Assert.False(Labels.Devanagari("english") || Labels.Devanagari(null));
        }

        // ---------- variants ----------

        [Fact]
        public void FindVariantByIdNullForAnUnknownIdFirstForNone()
        {
            // An unknown id gives null, while a null id gives the first variant.
            var exam = ExamOf("allahabad-high-court");
            Assert.Equal("hindi", exam.FindVariant("hindi").Id);
            Assert.Null(exam.FindVariant("marathi"));
            Assert.Same(exam.Variants[0], exam.FindVariant(null));
        }

        // ---------- instructions ----------

        static ResolvedUi Screen(Action<ResolvedUi> change = null)
        {
            var ui = new ResolvedUi { Backspace = "allowed", Look = "standard", ShowPassage = true };
            change?.Invoke(ui);
            return ui;
        }

        /// <summary>
        /// Four words, so rules that print the passage length say "4 words".
        /// </summary>
        const string Text = "one two three four";

        [Fact]
        public void InstructionsDescribeTheExamAsSet()
        {
            var v = ExamOf("ssc-chsl").FindVariant("hindi");
            // The arguments after the keyboard are the passage text, the practice-helpers flag,
            // the passage-on-screen choice and the warm-up seconds (null for none), as the other
            // Instructions tests show.
            var rules = Instructions.Rules(v, Screen(), "krutidev", Text, false, false, null);
            // The first rule always gives the duration; for the Hindi CHSL variant it is 10
            // minutes, marked up to 1,500 keystrokes, with 30 wpm over the full time for UR
            // (General).
            Assert.StartsWith("The test lasts **10 minutes**. The clock starts as soon", rules[0]);
            Assert.Contains(rules, r => r.Contains("**Hindi** with the **Kruti Dev** keyboard") && r.Contains("Remington"));
            Assert.Contains(rules, r => r.StartsWith("The passage has **4 words**. Your typing is marked up to **1,500 keystrokes**.") && !r.Contains("stops"));
            Assert.Contains(rules, r => r.Contains("**30 wpm**, worked out over the full test time") && r.Contains("**UR (General)**"));
            // With helpers off and no warm-up, neither line appears.
            Assert.DoesNotContain(rules, r => r.Contains("warm-up") || r.Contains("helpers are on"));
        }

        [Theory]
        [InlineData("allowed", "works throughout")]
        [InlineData("disabled", "switched off")]
        [InlineData("current-word", "only inside the word you are typing")]
        [InlineData("current-and-previous-word", "and the one before it")]
        public void InstructionsStateTheBackspaceRule(string code, string text)
        {
            var rules = Instructions.Rules(ExamOf("up-police-computer-operator").Variants[0], Screen(u => u.Backspace = code), "mangal-inscript", Text, false, false, null);
            // Exactly one rule talks about Backspace, and its wording follows the code.
            Assert.Single(rules, r => r.Contains("Backspace") && r.Contains(text));
        }

        [Theory]
        [InlineData(false, false, "**not shown on the screen**. Keep the printout")]
        [InlineData(true, false, "You chose to practise with it on the screen")]
        [InlineData(false, true, "shown above the typing box and scrolls as you type. The word you are on is highlighted.")]
        public void InstructionsForPaperAndScreenPassages(bool onScreen, bool screenExam, string text)
        {
            // PaperMode is on unless the exam itself shows the passage, and together with the
            // on-screen choice this gives the three wordings.
            var ui = Screen(u => { u.PaperMode = !screenExam; u.PassageScroll = true; u.HighlightCurrentWord = true; });
            var rules = Instructions.Rules(ExamOf("allahabad-high-court").FindVariant("hindi"), ui, "krutidev", Text, false, onScreen, null);
            Assert.Contains(rules, r => r.Contains(text));
        }

        [Fact]
        public void InstructionsForLimitsSubmitHelpersAndWarmup()
        {
            var v = ExamOf("up-police-computer-operator").FindVariant("english");
            var ui = Screen(u => { u.StopAtLimit = true; u.SubmitAtLimit = true; u.BlockDoubleSpace = true; });
            // A 120-second warm-up is stated as 2 minutes, and stop, submit and double-space
            // blocking each add a line quoting the 750-keystroke limit.
            var exam = Instructions.Rules(v, ui, "qwerty", Text, false, false, 120);
            Assert.Contains(exam, r => r.Contains("**750 keystrokes**. Typing stops after the word that crosses this limit"));
            Assert.Contains(exam, r => r == "The **Submit** button opens once you have typed 750 keystrokes.");
            Assert.Contains(exam, r => r.Contains("**one space**"));
            Assert.Contains(exam, r => r.Contains("**warm-up of 2 minutes**"));

            var practice = Instructions.Rules(v, Screen(u => u.LockSubmit = true), "qwerty", null, true, false, null);
            // With helpers on, the clock starts on the first key press; LockSubmit still yields
            // the no-early-submit line, ending with submit at any time; and a null text drops the
            // passage-length line.
            Assert.StartsWith("The test lasts **5 minutes**. With practice helpers on, the clock starts with your first key press.", practice[0]);
            Assert.Contains(practice, r => r.StartsWith("There is no early submit") && r.EndsWith("you can submit at any time."));
            Assert.Contains(practice, r => r.StartsWith("**Practice helpers are on:**"));
            Assert.DoesNotContain(practice, r => r.StartsWith("The passage has"));
        }

        // ---------- official sources ----------

        [Theory]
        [InlineData("https://www.allahabadhighcourt.in/", "allahabadhighcourt.in")]
        [InlineData("https://ssc.gov.in/notice?id=1", "ssc.gov.in")]
        [InlineData("not a link", "not a link")]
        [InlineData(null, "")]
        public void HostOfShowsTheSiteName(string url, string host) => Assert.Equal(host, OfficialSources.HostOf(url));

        [Fact]
        public void SourcesOfAnExamFromTheBundledList()
        {
            // Sources come from a bundled list keyed by exam, so an exam that is not listed has no
            // site (null) and an empty notice list.
            var site = OfficialSources.SiteOf(ExamOf("ssc-chsl"));
            Assert.Equal("Staff Selection Commission", site.Name);
            Assert.Equal("ssc.gov.in", OfficialSources.HostOf(site.Url));
            Assert.NotEmpty(OfficialSources.Notices(ExamOf("ssc-chsl")));
            var unknown = new Exam { Slug = "practice" };
            Assert.Null(OfficialSources.SiteOf(unknown));
            Assert.Empty(OfficialSources.Notices(unknown));
        }
    }
}
