using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace GtServer
{
    /// <summary>Start tokens, posted results, and the exam and passage boards built from them.</summary>
    public static class ResultsApi
    {
        /// <summary>Seconds a result may claim beyond the time since its token was issued (clock drift, network).</summary>
        const double ClockSlackSec = 5;

        public static void Map(RouteGroupBuilder api)
        {
            api.MapPost("/attempts", (Site site, JsonObject body) =>
            {
                string exam = (string)body["exam"], variant = (string)body["variant"], passage = (string)body["passage"];
                var known = site.Exams.Any(e => (string)e["slug"] == exam
                                                && e["variants"].AsArray().Any(v => (string)v["id"] == variant));
                if (!known || site.Passage(passage) == null) return Results.BadRequest(new { error = "unknown_test" });
                var token = Guid.NewGuid().ToString("N");
                lock (site.Lock)
                    site.StartTokens[token] = new StartToken { Exam = exam, Variant = variant, Passage = passage, IssuedAt = site.Now };
                return Results.Created("/api/v1/attempts/" + token, new { token });
            });

            api.MapPost("/results", (Site site, HttpRequest request, JsonObject body) =>
            {
                string clientId = (string)body["clientId"], localId = (string)body["localId"];
                var who = site.Who(request, clientId);
                if (who == null || string.IsNullOrEmpty(localId) || (string)body["exam"] == null
                    || body["netWpm"] == null || body["accuracy"] == null)
                    return Results.BadRequest(new { error = "bad_result" });
                lock (site.Lock)
                {
                    // The upload queue may send the same result twice.
                    if (site.Results.Any(r => r.ClientId == clientId && r.LocalId == localId)) return Results.Ok(new { duplicate = true });
                    var result = new Result
                    {
                        Person = who, ClientId = clientId, LocalId = localId,
                        Exam = (string)body["exam"], Variant = (string)body["variant"], PassageId = (string)body["passageId"],
                        Language = (string)body["language"],
                        Net = (double)body["netWpm"], Gross = (double?)body["grossWpm"] ?? 0, Accuracy = (double)body["accuracy"],
                        Full = (double?)body["fullMistakes"] ?? 0, Half = (double?)body["halfMistakes"] ?? 0,
                        Backspaces = (double?)body["backspaces"] ?? 0, PausedSec = (double?)body["pausedSec"] ?? 0,
                        Qualified = (bool?)body["qualified"] ?? false,
                        Custom = (bool?)body["customSetup"] == true || (body["customRules"] as JsonArray)?.Count > 0,
                        At = site.Now,
                    };
                    var tokenId = (string)body["startToken"];
                    if (tokenId != null)
                    {
                        // A token is good once, for its own test, and only if the typing fits in the time since it was issued.
                        double elapsed = (double?)body["elapsedSec"] ?? 0;
                        if (!site.StartTokens.TryGetValue(tokenId, out var token) || token.Used
                            || token.Exam != result.Exam || token.Variant != result.Variant || token.Passage != result.PassageId
                            || (site.Now - token.IssuedAt).TotalSeconds + ClockSlackSec < elapsed)
                            return Results.UnprocessableEntity(new { error = "bad_token" });
                        token.Used = true;
                        result.Verified = true;
                    }
                    site.Results.Add(result);
                    return Results.Created("/api/v1/results/" + localId, new { ranked = result.Ranked });
                }
            });

            // Each person's best test in the period, counting only their first attempt at each passage.
            api.MapGet("/boards/exam/{slug}/{variant}", (Site site, HttpRequest request, string slug, string variant, string period, string clientId) =>
            {
                lock (site.Lock)
                {
                    var today = site.IndiaNow;
                    var best = site.Results.Where(r => r.Exam == slug && r.Variant == variant && r.Ranked)
                        .GroupBy(r => (r.Person.Key, r.PassageId)).Select(g => g.OrderBy(r => r.At).First())
                        .Where(r => Site.InPeriod(Site.India(r.At), today, period))
                        .GroupBy(r => r.Person.Key).Select(g => Boards.Order(g).First());
                    return Boards.Of(Boards.Order(best), site.Who(request, clientId), Language(site, slug, variant));
                }
            });

            // Each person's first attempt on the passage, with stats; with a score, where it would stand.
            api.MapGet("/boards/passage/{passageId}", (Site site, HttpRequest request, string passageId, string exam, string variant,
                                                      string clientId, double? net, double? accuracy, bool? qualified) =>
            {
                lock (site.Lock)
                {
                    var firsts = Boards.Order(site.Results
                        .Where(r => r.PassageId == passageId && r.Exam == exam && r.Variant == variant && r.Ranked)
                        .GroupBy(r => r.Person.Key).Select(g => g.OrderBy(r => r.At).First()));
                    var asker = site.Who(request, clientId);
                    var board = Boards.Of(firsts, asker, Language(site, exam, variant));
                    board.Stats = Boards.Stats(firsts);
                    if (net != null) board.You = Boards.Place(firsts, asker, net.Value, accuracy ?? 0, qualified ?? false);
                    return board;
                }
            });
        }

        static string Language(Site site, string exam, string variant) =>
            (string)site.Exams.FirstOrDefault(e => (string)e["slug"] == exam)?["variants"]?.AsArray()
                .FirstOrDefault(v => (string)v["id"] == variant)?["language"];
    }
}
