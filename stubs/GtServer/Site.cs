using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace GtServer
{
    /// <summary>Everything the stand-in knows, in memory: the catalogue, passages, sessions, results and game runs.</summary>
    public sealed class Site
    {
        /// <summary>India's time zone: days, months and the live window follow it.</summary>
        public static readonly TimeSpan IndiaOffset = TimeSpan.FromHours(5.5);

        public Site(TimeProvider clock)
        {
            Clock = clock;
            Exams = JsonNode.Parse(Read("exams.json")).AsArray();
            Passages = JsonNode.Parse(Read("passages.json")).AsObject()
                .ToDictionary(g => g.Key, g => g.Value.AsArray().Select(p => p.AsObject()).ToList());
        }

        public TimeProvider Clock { get; }
        public DateTimeOffset Now => Clock.GetUtcNow();
        public DateTime IndiaNow => India(Now);
        public static DateTime India(DateTimeOffset at) => at.ToOffset(IndiaOffset).DateTime;

        /// <summary>The catalogue, as the app bundles it.</summary>
        public JsonArray Exams { get; }
        /// <summary>The passages with their text, by "exam/variant".</summary>
        public Dictionary<string, List<JsonObject>> Passages { get; }

        /// <summary>Signed-in sessions: bearer token to account.</summary>
        public Dictionary<string, Account> Sessions { get; } = new Dictionary<string, Account>();
        public List<Result> Results { get; } = new List<Result>();
        public Dictionary<string, StartToken> StartTokens { get; } = new Dictionary<string, StartToken>();
        public List<GameScore> GameScores { get; } = new List<GameScore>();
        public List<RaceGhost> RaceGhosts { get; } = new List<RaceGhost>();

        /// <summary>Held by every handler while it reads or changes the state.</summary>
        public object Lock { get; } = new object();

        public IEnumerable<JsonObject> Published =>
            Exams.Select(e => e.AsObject()).Where(e => (string)e["status"] is null or "published");

        public JsonObject Passage(string idOrSlug) =>
            Passages.Values.SelectMany(g => g).FirstOrDefault(p => (string)p["id"] == idOrSlug || (string)p["slug"] == idOrSlug);

        /// <summary>Whether an India time falls in the board period ("day", "month", else all time) that holds today.</summary>
        public static bool InPeriod(DateTime at, DateTime today, string period) => period switch
        {
            "day" => at.Date == today.Date,
            "month" => at.Year == today.Year && at.Month == today.Month,
            _ => true,
        };

        /// <summary>The net wpm above which a result waits for the team's check before it is ranked.</summary>
        public static double HeldAbove(string language) => language == "hindi" ? 70 : 90;

        /// <summary>Who is asking: the signed-in account of the bearer token, else the app install's client id.</summary>
        public Person Who(HttpRequest request, string clientId)
        {
            var header = (string)request.Headers.Authorization;
            if (header != null && header.StartsWith("Bearer ", StringComparison.Ordinal)
                && Sessions.TryGetValue(header.Substring(7), out var account))
                return new Person("account:" + account.Id, account.Name, account.Handle, true);
            return string.IsNullOrEmpty(clientId) ? null : new Person("client:" + clientId, "", null, false);
        }

        static string Read(string name)
        {
            using var stream = typeof(Site).Assembly.GetManifestResourceStream("Data." + name)
                ?? throw new FileNotFoundException("Missing data file " + name);
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        public static JsonNode ReadData(string name) => JsonNode.Parse(Read(name));
    }

    /// <summary>A site account, as far as boards need it.</summary>
    public sealed class Account
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Handle { get; set; }
    }

    /// <summary>One person on the boards: an account, or an app install by its client id (a guest).</summary>
    public sealed record Person(string Key, string Name, string User, bool SignedIn);

    /// <summary>A start token: issued when a test's clock starts, used once by its result.</summary>
    public sealed class StartToken
    {
        public string Exam { get; set; }
        public string Variant { get; set; }
        public string Passage { get; set; }
        public DateTimeOffset IssuedAt { get; set; }
        public bool Used { get; set; }
    }

    /// <summary>One posted result.</summary>
    public sealed class Result
    {
        public Person Person { get; set; }
        public string ClientId { get; set; }
        public string LocalId { get; set; }
        public string Exam { get; set; }
        public string Variant { get; set; }
        public string PassageId { get; set; }
        public string Language { get; set; }
        public double Net { get; set; }
        public double Gross { get; set; }
        public double Accuracy { get; set; }
        public double Full { get; set; }
        public double Half { get; set; }
        public double Backspaces { get; set; }
        public double PausedSec { get; set; }
        public bool Qualified { get; set; }
        /// <summary>Own time or rules were used.</summary>
        public bool Custom { get; set; }
        /// <summary>It came back with a valid start token.</summary>
        public bool Verified { get; set; }
        public DateTimeOffset At { get; set; }

        /// <summary>Whether it may stand on the exam and passage boards.</summary>
        public bool Ranked => Verified && !Custom && Net <= Site.HeldAbove(Language);
    }

    /// <summary>One stored game run, for the game boards.</summary>
    public sealed class GameScore
    {
        public Person Person { get; set; }
        public string Game { get; set; }
        public string Mode { get; set; }
        public string Keyboard { get; set; }
        public double Score { get; set; }
        public double Accuracy { get; set; }
        public int? Level { get; set; }
        public DateTimeOffset At { get; set; }
    }

    /// <summary>One stored race run that others race against.</summary>
    public sealed class RaceGhost
    {
        public Person Person { get; set; }
        public string Track { get; set; }
        public double Wpm { get; set; }
        public double Accuracy { get; set; }
        public string Keyboard { get; set; }
        public List<double> Trace { get; set; }
    }
}
