/*
 * Runs the GtApi client against a real GtServer app hosted in-process on a loopback port, with a
 * clock the tests move by hand so that India-time days and windows come out the same on every run.
 * xUnit's IAsyncLifetime gives each test a fresh server and cache folder: InitializeAsync builds
 * and starts the app, and DisposeAsync stops it and deletes the cache. Most tests submit attempts
 * through Take, which follows the client's order of calls: ask for a start token, move the shared
 * clock on 600 seconds, then post the result. Boards are then read back and checked. Offline paths
 * are reached by aiming a client at a refused port or by stopping the server, so answers must come
 * from the cache or the bundled Data files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using GT.Core.Api;
using GT.Core.Models;
using GT.Core.Typing;
using GtServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GT.Core.Tests
{
    public class ApiTests : IAsyncLifetime
    {
        /// <summary>A clock the tests move by hand.</summary>
        sealed class ManualClock : TimeProvider
        {
            /// <summary>
            /// Tests assign or advance this field directly, and GetUtcNow returns it unchanged, so
            /// server time moves only when a test moves it.
            /// </summary>
            public DateTimeOffset Now;
            public override DateTimeOffset GetUtcNow() => Now;
        }

        /// <summary>
        /// India is UTC+5:30 with no daylight saving, so IndiaTime(3, 10, 10) is 10:00 local on the
        /// 10th of March 2026, or 04:30 UTC.
        /// </summary>
        static readonly TimeSpan India = TimeSpan.FromHours(5.5);
        static DateTimeOffset IndiaTime(int month, int day, int hour, int minute = 0) =>
            new DateTimeOffset(2026, month, day, hour, minute, 0, India);

        /// <summary>
        /// The default instant for each test; tests that depend on the day or the live window set
        /// their own time first.
        /// </summary>
        readonly ManualClock _clock = new ManualClock { Now = IndiaTime(3, 10, 10) };
        /// <summary>
        /// A GUID suffix gives each test instance its own cache folder, so one test's cached
        /// answers never feed another's offline checks.
        /// </summary>
        readonly string _cacheDir = Path.Combine(Path.GetTempPath(), "gt-api-tests-" + Guid.NewGuid().ToString("N"));
        WebApplication _app;
        string _url;

        public async Task InitializeAsync()
        {
            // Port 0 lets the OS pick a free port, and passing _clock makes the server read the
            // hand-moved time.
            _app = GtServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" }, _clock);
            await _app.StartAsync();
            // Read only after StartAsync, because only then does the address list carry the port
            // that was actually bound.
            _url = _app.Urls.First() + "/api/v1";
        }

        public async Task DisposeAsync()
        {
            // The app is disposed before the cache folder is deleted; the folder may not exist if
            // no call ever wrote to the cache.
            await _app.DisposeAsync();
            if (Directory.Exists(_cacheDir)) Directory.Delete(_cacheDir, true);
        }

        /// <summary>
        /// Returns null rather than throwing when a file is absent, and GtApi takes that null to
        /// mean there is no bundled copy.
        /// </summary>
        static string ReadBundled(string name)
        {
            var path = Path.Combine(AppContext.BaseDirectory, "Data", name);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        /// <summary>
        /// Each call builds a new client on the same cache folder; a null token makes it a guest.
        /// </summary>
        GtApi Api(string clientToken = null) => new GtApi(_url, _cacheDir, ReadBundled) { SessionToken = clientToken };

        /// <summary>
        /// Binds a loopback listener on port 0 to learn a free port, then releases it, so requests
        /// to the returned URL are refused and the client takes its offline path.
        /// </summary>
        static string ClosedPortUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port + "/api/v1";
        }

        /// <summary>Takes a test as the app does: a start token, the typing time, then the upload.</summary>
        async Task<int> Take(GtApi api, string clientId, string passage, double net, double accuracy = 95, bool qualified = true,
                             string exam = "ssc-chsl", string variant = "english", bool custom = false, bool withToken = true)
        {
            // With withToken false no token is asked for and the upload carries a null StartToken.
            string token = withToken ? await api.StartAttempt(exam, variant, passage) : null;
            // The 600 seconds match the ElapsedSec sent below; the start-token theory shows that a
            // 60-second gap against this claim is rejected with 422.
            _clock.Now += TimeSpan.FromSeconds(600);
            // Returns the HTTP status of the upload, 201 when stored; GrossWpm is always net + 3,
            // which the passage-board topper check relies on.
            return await api.PostResult(ResultBody.Build(new ResultBody.Input
            {
                ClientId = clientId, LocalId = Guid.NewGuid().ToString("N"), ExamSlug = exam, VariantId = variant,
                PassageId = passage, Language = variant, ElapsedSec = 600, NetWpm = net, GrossWpm = net + 3, Accuracy = accuracy,
                Qualified = qualified, CustomSetup = custom, CustomRules = new List<string>(),
                Raw = new RawAttempt { StartToken = token, ElapsedSec = 600 },
            }));
        }

        // ---------- results and the exam board ----------

        [Fact]
        public async Task ExamBoardRanksEachPersonsBestFirstAttempt()
        {
            var api = Api();
            Assert.Equal(201, await Take(api, "a", "p103", 40));
            await Take(api, "a", "p103", 70);             // a retake of the same passage is not ranked
            await Take(api, "a", "p104", 50);
            await Take(api, "b", "p103", 45);
            await Take(api, "c", "p103", 95);             // above the held line: waits for a check
            await Take(api, "d", "p103", 60, custom: true);

            // Expected ranking: a's first tries are 40 on p103 and 50 on p104, so a ranks on 50
            // and the 70 retake is ignored; b has 45. c's 95 is above HeldAbove (90), and d's run
            // used a custom setup, so neither is counted. That gives two people, with b second of
            // two.
            var board = await api.ExamBoard("ssc-chsl", "english", "all", "b");

            Assert.Equal(2, board.People);
            Assert.Equal(new[] { (1, 50.0, false), (2, 45.0, true) }, board.Top.Select(e => (e.Rank, e.Net, e.Me)));
            Assert.Equal((2, 2), (board.Mine.Rank, board.Mine.Of));
            Assert.Equal(90, board.HeldAbove);
        }

        [Theory]
        [InlineData("day", 1)]
        [InlineData("month", 2)]
        [InlineData("all", 3)]
        public async Task ExamBoardPeriodsFollowIndiaDates(string period, int people)
        {
            var api = Api();
            // The three tries land on the 20th of February, the 5th of March and, in India, the
            // 10th of March, and the board is read late on the 10th, so "day" counts c, "month"
            // counts b and c, and "all" counts all three.
            _clock.Now = IndiaTime(2, 20, 10);
            await Take(api, "a", "p103", 40);
            _clock.Now = IndiaTime(3, 5, 10);
            await Take(api, "b", "p103", 41);
            // 19:00 UTC on the 9th plus 5:30 is 00:30 on the 10th in India, so the server must
            // bucket this try by India date, not by UTC date.
            _clock.Now = new DateTimeOffset(2026, 3, 9, 19, 0, 0, TimeSpan.Zero);   // already 10 March in India
            await Take(api, "c", "p103", 42);
            _clock.Now = IndiaTime(3, 10, 23);

            Assert.Equal(people, (await api.ExamBoard("ssc-chsl", "english", period, "c")).People);
        }

        // ---------- the passage board ----------

        [Fact]
        public async Task PassageBoardStatsHistogramAndWhereAScoreWouldStand()
        {
            // a's first try (35 wpm, 90% accuracy, not qualified) is the one ranked; the 60 is a
            // retake. b has 42, c has 58 at 97%, and d's 95 is held above the line.
            var api = Api();
            await Take(api, "a", "p103", 35, 90, false);
            await Take(api, "a", "p103", 60);
            await Take(api, "b", "p103", 42);
            await Take(api, "c", "p103", 58, 97);
            await Take(api, "d", "p103", 95);

            // "e" has no attempt, so Mine is null, while You places the asked-for score of 50:
            // behind c's 58 and ahead of 42 and 35, which is rank 2 of 4.
            var board = await api.PassageBoard("p103", "ssc-chsl", "english", "e", 50, 96, true);
            var mine = (await api.PassageBoard("p103", "ssc-chsl", "english", "a", 60, 95, true)).Mine;

            Assert.Equal(3, board.People);
            Assert.Null(board.Mine);
            Assert.Equal((2, 4), (board.You.Rank, board.You.Of));
            // Worked stats over a, b and c: 2 of 3 qualified gives 66.67%, (35 + 42 + 58) / 3 = 45
            // average, a median of 42, and c is topper with gross 58 + 3 = 61. Histogram buckets
            // are 10 wpm wide, and empty ones are left out.
            Assert.Equal(66.67, board.Stats.QualifiedPct);
            Assert.Equal(45, board.Stats.AvgNet);
            Assert.Equal(42, board.Stats.MedianNet);
            Assert.Equal((58.0, 61.0, 97.0), (board.Stats.Topper.Net, board.Stats.Topper.Gross, board.Stats.Topper.Accuracy));
            Assert.Equal(new[] { (30.0, 40.0, 1), (40.0, 50.0, 1), (50.0, 60.0, 1) }, board.Stats.Hist.Select(h => (h.From, h.To, h.Count)));
            // Asking as a shows a's first try, 35, in third place; the later 60 does not replace
            // it.
            Assert.Equal((3, 35.0), (mine.Rank, mine.Net.Value));
        }

        // ---------- start tokens ----------

        [Theory]
        [InlineData("fresh", 201, 1)]
        [InlineData("none", 201, 0)]
        [InlineData("reused", 422, 1)]
        [InlineData("other passage", 422, 0)]
        [InlineData("too quick", 422, 0)]
        public async Task StartTokenIsCheckedWhenTheResultComesBack(string kind, int status, int people)
        {
            // Outcomes expected: a fresh token is accepted and ranked; no token is accepted but
            // not ranked; a token already spent by "a" is rejected, and the one person counted is
            // a; a token issued for p104 but posted for p103 is rejected; 60 seconds of real time
            // against a claimed 600 is rejected.
            var api = Api();
            string token = await api.StartAttempt("ssc-chsl", "english", kind == "other passage" ? "p104" : "p103");
            Assert.False(string.IsNullOrEmpty(token));
            _clock.Now += TimeSpan.FromSeconds(kind == "too quick" ? 60 : 600);
            if (kind == "reused") await Post(api, "a", token);

            Assert.Equal(status, await Post(api, "b", kind == "none" ? null : token));
            // The board is always read for p103, which is why the "other passage" case counts
            // nobody.
            Assert.Equal(people, (await api.PassageBoard("p103", "ssc-chsl", "english", "b", null, null, false)).People);
        }

        /// <summary>
        /// Posts a bare result with LocalId "1" for p103, passing the token as given, including
        /// null.
        /// </summary>
        static Task<int> Post(GtApi api, string clientId, string token) => api.PostResult(ResultBody.Build(new ResultBody.Input
        {
            ClientId = clientId, LocalId = "1", ExamSlug = "ssc-chsl", VariantId = "english", PassageId = "p103",
            Language = "english", ElapsedSec = 600, NetWpm = 40, Accuracy = 95, Raw = new RawAttempt { StartToken = token },
        }));

        // ---------- the live test ----------

        [Theory]
        [InlineData(7, false, false, 10)]
        [InlineData(12, true, false, 10)]
        [InlineData(21, false, true, 11)]
        public async Task LiveWindowIsInIndiaTime(int hour, bool open, bool closed, int opensOnDay)
        {
            // At 07:00 the window has not opened and opens later the same day; at 12:00 it is
            // open; at 21:00 it has closed and next opens on the 11th. info.From is the opening
            // hour and OpensAt is compared in UTC.
            _clock.Now = IndiaTime(3, 10, hour);

            var info = await Api().Live("a");

            Assert.Equal((open, closed), (info.Open, info.Closed));
            Assert.Equal(IndiaTime(3, opensOnDay, info.From).UtcDateTime, info.OpensAt);
            // Day and Yesterday are India-date strings taken from the clock, not from the server
            // machine's zone.
            Assert.Equal(("2026-03-10", "2026-03-09"), (info.Day, info.Yesterday));
            Assert.Equal(new[] { "english", "hindi" }, info.Tests.Select(t => t.Language).OrderBy(l => l));
        }

        [Fact]
        public async Task LiveBoardRanksSignedInTriesAndYesterdayKeepsThem()
        {
            // Puts a session straight into the Site service's Sessions map, so requests carrying
            // "asha-token" are treated as signed in as Asha without any sign-in call.
            _app.Services.GetRequiredService<Site>().Sessions["asha-token"] = new Account { Id = "1", Name = "Asha", Handle = "asha" };
            var asha = Api("asha-token");
            var guest = Api();
            var test = (await guest.Live("g")).Tests.First(t => t.TrackId == "english");
            await Take(asha, "x", test.PassageId, 40, exam: test.Exam, variant: test.Variant);
            await Take(asha, "x", test.PassageId, 48, exam: test.Exam, variant: test.Variant);
            await Take(guest, "g", test.PassageId, 52, exam: test.Exam, variant: test.Variant);
            _clock.Now = IndiaTime(3, 10, 21);
            // 21:00 is past the window, so this try must not reach the board.
            await Take(guest, "late", test.PassageId, 30, exam: test.Exam, variant: test.Variant);   // after the window

            var today = await guest.LiveBoardOf("english", "2026-03-10", "g");
            _clock.Now = IndiaTime(3, 11, 9);
            var info = await guest.Live("g");
            var yesterday = await guest.LiveBoardOf("english", info.Yesterday);

            // People counts Asha and the guest "g", but Top lists only the signed-in Asha, with
            // her best of 40 and 48. Mine still places the guest's 52 first of two.
            Assert.Equal(2, today.People);
            Assert.Equal(new[] { ("Asha", "asha", 48.0) }, today.Top.Select(e => (e.Name, e.User, e.Net)));
            Assert.Equal((1, 2), (today.Mine.Rank, today.Mine.Of));
            // After the day rolls over to the 11th, yesterday's count and board still hold the
            // previous day's entries.
            Assert.Equal(2, info.YesterdayPeople.First(p => p.TrackId == "english").People);
            Assert.Equal(48, yesterday.Top.Single().Net);
        }

        // ---------- random passages ----------

        [Theory]
        [InlineData(true, "hindi", 0, null, null, null)]
        [InlineData(true, "english", 0, "ssc-chsl/english", "Railways and the growth of towns", "Digital payments in daily life")]
        [InlineData(true, "english", 100000, null, null, "")]
        [InlineData(false, "hindi", 0, null, null, null)]
        [InlineData(false, "english", 0, "ssc-chsl/english", "Digital payments in daily life", "Railways and the growth of towns")]
        public async Task RandomPassageHonoursQueryAndExclusion(bool online, string language, int minWords, string key, string exclude, string only)
        {
            // The same expectations hold online and offline, where the bundled passages answer. An
            // only of "" means every draw must be null, and a non-null only means the one title
            // every draw must return.
            var api = online ? Api() : new GtApi(ClosedPortUrl(), _cacheDir, ReadBundled);
            var query = new PassageQuery { Language = language, MinWords = minWords, Key = key };

            // Eight draws make it unlikely that the random pick matches only by chance; with the
            // ssc-chsl/english key there are two passages, so excluding one leaves exactly the
            // other.
            for (int i = 0; i < 8; i++)
            {
                var p = await api.RandomPassage(query, exclude);
                if (only == "") { Assert.Null(p); continue; }
                Assert.Equal(language, p.Language);
                Assert.False(string.IsNullOrEmpty(p.Text));
                Assert.NotEqual(exclude, p.Title);
                if (only != null) Assert.Equal(only, p.Title);
            }
        }

        // ---------- games: boards, cars and race ghosts ----------

        [Fact]
        public async Task GameCallsAnswerInTheShapesTheGamesRead()
        {
            var api = Api();
            // A fresh server has no game runs, so boards come back empty with no Mine, and there
            // are no race ghosts.
            var board = await api.GameBoard("atoz", "az", "qwerty", "all", "client-a");
            Assert.Empty(board.Top);
            Assert.Null(board.Mine);
            var cars = await api.Cars();
            Assert.Equal(new[] { "city-hatch", "road-sedan" }, cars.Select(c => c.Id));
            // Colours must be lowercase six-digit hex with a leading #.
            Assert.All(cars, c => Assert.Matches("^#[0-9a-f]{6}$", c.Color));
            Assert.Empty(await api.Ghosts("en-budget", "client-a", 40, default));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task PracticeScoredLikeEveryExamFindsTwoPassages(bool online)
        {
            var api = online ? Api() : new GtApi(ClosedPortUrl(), _cacheDir, ReadBundled);
            // For every rule source derived from the exam list, the practice query built from the
            // default settings must find one passage and then a second one when the first title is
            // excluded.
            foreach (var source in Practice.RuleSources(await api.Exams()))
            {
                var query = Practice.Query(Practice.ApplySource(Practice.Default, source), source);
                var first = await api.RandomPassage(query, null);
                Assert.True(first != null, source.Key);
                Assert.NotNull(await api.RandomPassage(query, first.Title));
            }
        }

        // ---------- offline: the cache, then the bundled data ----------

        [Fact]
        public async Task OfflineAnswersFromCacheThenBundledAndOnlineFollows()
        {
            // A one-exam exams.json stands in for the bundled list, so a count of 4 proves the
            // answer came from the server or cache, and 1 proves it came from the bundled data.
            string bundledExams = "[{\"slug\":\"bundled-only\",\"variants\":[]}]";
            string Bundled(string name) => name == "exams.json" ? bundledExams : ReadBundled(name);
            var api = new GtApi(_url, _cacheDir, Bundled);
            var variant = new ExamVariant { Id = "english" };
            // These online calls fill the cache folder that the offline calls below read.
            Assert.Equal(4, (await api.Exams()).Count);
            Assert.Equal(2, (await api.PassagesFor("ssc-chsl", variant)).Count);
            Assert.NotEmpty((await api.Passage("p103")).Text);
            Assert.True(api.Online);

            await _app.StopAsync();

            // With the server stopped, the cache still gives 4 exams and Online turns false.
            Assert.Equal(4, (await api.Exams()).Count);
            Assert.False(api.Online);
            // railway-towns is not fetched earlier in this test, so its text must come from the
            // bundled data.
            Assert.NotEmpty((await api.Passage("railway-towns")).Text);
            Assert.Null(await api.Passage("p999"));
            // Offline uploads report status 0, and boards and the live info come back as null
            // rather than throwing.
            Assert.Equal(0, await api.PostResult(new Newtonsoft.Json.Linq.JObject()));
            Assert.Null(await api.ExamBoard("ssc-chsl", "english", "all", "a"));
            Assert.Null(await api.Live());

            // A client on an empty cache folder falls straight to the bundled data: one exam,
            // passage lists without text, and full text only when a single passage is asked for.
            var fresh = new GtApi(_url, Path.Combine(_cacheDir, "empty"), Bundled);
            Assert.Equal("bundled-only", (await fresh.Exams()).Single().Slug);
            Assert.All(await fresh.PassagesFor("ssc-chsl", variant), p => Assert.Null(p.Text));
            Assert.NotEmpty((await fresh.Passage("p104")).Text);

            await _app.DisposeAsync();
            // Removing "/api/v1" restarts the server on the same base address and port, so the
            // existing client reaches it again, and its next call sets Online back to true.
            _app = GtServerApp.Build(new[] { "--urls", _url.Replace("/api/v1", "") }, _clock);
            await _app.StartAsync();
            await api.Exams();
            Assert.True(api.Online);
        }
    }
}
