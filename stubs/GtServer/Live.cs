using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace GtServer
{
    /// <summary>The daily live test: one track per language, its test picked from the catalogue by the India date.</summary>
    public static class LiveApi
    {
        /// <summary>The window, in India hours: open from From until To.</summary>
        const int From = 8, To = 20;
        const int Attempts = 3;
        /// <summary>A try paused for longer than this in all is kept off the board.</summary>
        const double MaxPausedSec = 60;
        static readonly DateTime FirstDay = new DateTime(2024, 1, 1);

        /// <summary>One track's test on one day.</summary>
        sealed record Track(string Id, JsonObject Exam, JsonObject Variant, JsonObject Passage);

        public static void Map(RouteGroupBuilder api)
        {
            api.MapGet("/live", (Site site, string clientId) =>
            {
                lock (site.Lock)
                {
                    var india = site.IndiaNow;
                    var today = india.Date;
                    bool closed = india.Hour >= To;
                    var opensOn = closed ? today.AddDays(1) : today;
                    return new
                    {
                        Open = india.Hour >= From && !closed,
                        Closed = closed,
                        Now = site.Now.UtcDateTime,
                        OpensAt = Utc(opensOn.AddHours(From)),
                        ClosesAt = Utc(opensOn.AddHours(To)),
                        Day = DayId(today),
                        Yesterday = DayId(today.AddDays(-1)),
                        From, To, Attempts,
                        Tests = Tracks(site, today).Select(t => new
                        {
                            TrackId = t.Id,
                            Exam = (string)t.Exam["slug"],
                            Variant = (string)t.Variant["id"],
                            ExamName = (string)t.Exam["shortName"],
                            VariantLabel = (string)t.Variant["label"],
                            Language = (string)t.Variant["language"],
                            PassageId = (string)t.Passage["id"],
                            PassageTitle = (string)t.Passage["title"],
                            DurationSec = (double)t.Variant["durationSec"],
                            People = Tries(site, t, today).Select(r => r.Person.Key).Distinct().Count(),
                        }).ToList(),
                        YesterdayPeople = Tracks(site, today.AddDays(-1)).Select(t => new
                        {
                            TrackId = t.Id,
                            People = Tries(site, t, today.AddDays(-1)).Select(r => r.Person.Key).Distinct().Count(),
                        }).ToList(),
                        BoardLimit = new Dictionary<string, double> { ["english"] = Site.HeldAbove("english"), ["hindi"] = Site.HeldAbove("hindi") },
                    };
                }
            });

            // Signed-in students ranked by their best try; a guest sees where they would stand.
            api.MapGet("/live/{day}/{trackId}/board", (Site site, HttpRequest request, string day, string trackId, string clientId) =>
            {
                if (!DateTime.TryParseExact(day, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                    return Results.BadRequest(new { error = "bad_day" });
                lock (site.Lock)
                {
                    var track = Tracks(site, date).FirstOrDefault(t => t.Id == trackId);
                    if (track == null) return Results.NotFound();
                    var tries = Tries(site, track, date);
                    string language = (string)track.Variant["language"];
                    var best = Boards.Order(tries.Where(r => r.Person.SignedIn && r.Net <= Site.HeldAbove(language))
                        .GroupBy(r => r.Person.Key).Select(g => Boards.Order(g).First()));
                    var asker = site.Who(request, clientId);
                    var board = Boards.Of(best, asker, language);
                    board.People = tries.Select(r => r.Person.Key).Distinct().Count();
                    var mine = asker == null ? null : Boards.Order(tries.Where(r => r.Person.Key == asker.Key)).FirstOrDefault();
                    if (board.Mine == null && mine != null) board.Mine = Boards.Place(best, asker, mine.Net, mine.Accuracy, mine.Qualified);
                    return Results.Json(board);
                }
            });
        }

        /// <summary>The day's tracks: per language, a variant of the catalogue in turn, and in turn one of its passages.</summary>
        static List<Track> Tracks(Site site, DateTime day)
        {
            int n = (day.Date - FirstDay).Days;
            var tests = site.Published.SelectMany(e => e["variants"].AsArray().Select(v => (exam: e, variant: v.AsObject())))
                .Where(t => site.Passages.TryGetValue((string)t.exam["slug"] + "/" + (string)t.variant["id"], out var g) && g.Count > 0)
                .ToList();
            return tests.GroupBy(t => (string)t.variant["language"]).Select(g =>
            {
                var list = g.ToList();
                var (exam, variant) = list[((n % list.Count) + list.Count) % list.Count];
                var passages = site.Passages[(string)exam["slug"] + "/" + (string)variant["id"]];
                var passage = passages[((n / list.Count) % passages.Count + passages.Count) % passages.Count];
                return new Track(g.Key, exam, variant, passage);
            }).ToList();
        }

        /// <summary>The tries that count: the track's test, inside the day's window, on its rules, each person's first few.</summary>
        static List<Result> Tries(Site site, Track track, DateTime day) =>
            site.Results.Where(r =>
                {
                    var at = Site.India(r.At);
                    return at.Date == day.Date && at.Hour >= From && at.Hour < To
                        && r.Exam == (string)track.Exam["slug"] && r.Variant == (string)track.Variant["id"]
                        && r.PassageId == (string)track.Passage["id"]
                        && r.Verified && !r.Custom && r.PausedSec <= MaxPausedSec;
                })
                .GroupBy(r => r.Person.Key).SelectMany(g => g.OrderBy(r => r.At).Take(Attempts)).ToList();

        static DateTime Utc(DateTime india) => new DateTimeOffset(india, Site.IndiaOffset).UtcDateTime;

        static string DayId(DateTime day) => day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }
}
