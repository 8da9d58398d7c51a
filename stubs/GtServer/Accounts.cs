using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace GtServer
{
    /// <summary>Accounts with hashed passwords, reset codes, sessions per device, the profile and its achievements.</summary>
    public static class AccountsApi
    {
        const int NameMin = 2, NameMax = 60, PasswordMin = 8, PasswordMax = 200;
        /// <summary>Failed sign-ins (or reset codes) per email within the window before it answers too_many.</summary>
        const int TriesAllowed = 5;
        static readonly TimeSpan TriesWindow = TimeSpan.FromMinutes(15);
        const int CodesPerHour = 5;
        const int CodeTries = 5;
        static readonly TimeSpan CodeLife = TimeSpan.FromMinutes(10);

        static readonly Regex Email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        static readonly HashSet<string> Common = new HashSet<string>
        {
            "password", "password1", "12345678", "123456789", "1234567890", "87654321", "qwertyui", "qwerty123",
            "iloveyou", "abcd1234", "11111111", "00000000", "asdfghjk", "letmein1", "welcome1", "india123",
        };

        public static void Map(RouteGroupBuilder api)
        {
            api.MapPost("/auth/signup", (Site site, HttpRequest request, JsonObject body) =>
            {
                string name = ((string)body["name"] ?? "").Trim(), email = Normal((string)body["email"]), password = (string)body["password"] ?? "";
                var problem = !Email.IsMatch(email) || email.Length > 254 ? "bad_email"
                    : name.Length < NameMin || name.Length > NameMax ? "bad_name"
                    : PasswordProblem(password, email);
                if (problem != null) return Error(problem);
                lock (site.Lock)
                {
                    var book = AccountBook.Of(site);
                    if (book.Members.ContainsKey(email)) return Error("exists");
                    var member = book.Add(name, email);
                    member.SetPassword(password);
                    return SignedIn(site, book, member, request);
                }
            });

            api.MapPost("/auth/login", (Site site, HttpRequest request, JsonObject body) =>
            {
                string email = Normal((string)body["email"]), password = (string)body["password"] ?? "";
                if (!Email.IsMatch(email)) return Error("bad_email");
                lock (site.Lock)
                {
                    var book = AccountBook.Of(site);
                    if (TooMany(site, book, email)) return Error("too_many");
                    if (!book.Members.TryGetValue(email, out var member) || !member.PasswordIs(password))
                    {
                        Failed(site, book, email);
                        return Error("wrong");
                    }
                    book.Failures.Remove(email);
                    return SignedIn(site, book, member, request);
                }
            });

            // The stand-in sends no mail: the code is printed on the server's console.
            api.MapPost("/auth/reset/code", (Site site, JsonObject body) =>
            {
                var email = Normal((string)body["email"]);
                if (!Email.IsMatch(email)) return Error("bad_email");
                lock (site.Lock)
                {
                    var book = AccountBook.Of(site);
                    var sent = book.CodesSent.TryGetValue(email, out var list) ? list : book.CodesSent[email] = new List<DateTimeOffset>();
                    sent.RemoveAll(at => site.Now - at > TimeSpan.FromHours(1));
                    if (sent.Count >= CodesPerHour) return Error("too_many");
                    sent.Add(site.Now);
                    // The answer is the same whether or not the email has an account.
                    if (book.Members.TryGetValue(email, out var member))
                    {
                        member.Code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
                        member.CodeUntil = site.Now + CodeLife;
                        member.CodeTries = CodeTries;
                        Console.WriteLine("Password reset code for " + email + ": " + member.Code);
                    }
                    return Results.Ok(new { ok = true });
                }
            });

            api.MapPost("/auth/reset", (Site site, HttpRequest request, JsonObject body) =>
            {
                string email = Normal((string)body["email"]), code = ((string)body["code"] ?? "").Trim(),
                       password = (string)body["password"] ?? "", by = (string)body["by"];
                if (!Email.IsMatch(email)) return Error("bad_email");
                var problem = PasswordProblem(password, email);
                if (problem != null) return Error(problem);
                lock (site.Lock)
                {
                    var book = AccountBook.Of(site);
                    if (TooMany(site, book, email)) return Error("too_many");
                    book.Members.TryGetValue(email, out var member);
                    if (by == "app")
                    {
                        // No account here has an authenticator app set up, so no app code can match.
                        Failed(site, book, email);
                        return Error("wrong_code");
                    }
                    if (member?.Code == null || site.Now > member.CodeUntil) return Error("start_again");
                    if (!CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(code), Encoding.ASCII.GetBytes(member.Code)))
                    {
                        // A code takes a few wrong tries; then a new one must be asked for.
                        if (--member.CodeTries <= 0) member.Code = null;
                        Failed(site, book, email);
                        return Error("wrong_code");
                    }
                    member.Code = null;
                    member.SetPassword(password);
                    book.Failures.Remove(email);
                    return SignedIn(site, book, member, request);
                }
            });

            api.MapPost("/auth/logout", (Site site, HttpRequest request) =>
            {
                lock (site.Lock)
                {
                    var book = AccountBook.Of(site);
                    var device = book.Current(site, request);
                    if (device == null) return Results.Unauthorized();
                    book.End(site, device);
                    return Results.Ok(new { ok = true });
                }
            });

            api.MapPost("/auth/logout-everywhere", (Site site, HttpRequest request) =>
            {
                lock (site.Lock)
                {
                    var book = AccountBook.Of(site);
                    var device = book.Current(site, request);
                    if (device == null) return Results.Unauthorized();
                    foreach (var d in book.Devices.Values.Where(d => d.Member == device.Member).ToList()) book.End(site, d);
                    return Results.Ok(new { ok = true });
                }
            });

            api.MapGet("/me", (Site site, HttpRequest request) =>
            {
                lock (site.Lock)
                {
                    var device = AccountBook.Of(site).Current(site, request);
                    return device == null ? Results.Unauthorized() : Results.Ok(device.Member.Profile());
                }
            });

            api.MapMethods("/me", new[] { "PATCH" }, (Site site, HttpRequest request, JsonObject body) =>
            {
                lock (site.Lock)
                {
                    var device = AccountBook.Of(site).Current(site, request);
                    if (device == null) return Results.Unauthorized();
                    var member = device.Member;
                    // Only the fields sent change; each is checked before any is kept.
                    var name = body.ContainsKey("name") ? ((string)body["name"] ?? "").Trim() : member.Name;
                    var language = body.ContainsKey("language") ? (string)body["language"] : member.Language;
                    var hidden = body.ContainsKey("boardsHidden") ? body["boardsHidden"]?.GetValueKind() : null;
                    if (name.Length < NameMin || name.Length > NameMax) return Error("bad_name");
                    if (body.ContainsKey("language") && language != "hi" && language != "en") return Error("bad_language");
                    if (hidden != null && hidden != System.Text.Json.JsonValueKind.True && hidden != System.Text.Json.JsonValueKind.False)
                        return Error("bad_boards_hidden");
                    member.Name = name;
                    member.Language = language;
                    if (hidden != null) member.BoardsHidden = hidden == System.Text.Json.JsonValueKind.True;
                    member.UpdateFace();
                    return Results.Ok(member.Profile());
                }
            });

            api.MapGet("/me/sessions", (Site site, HttpRequest request) =>
            {
                lock (site.Lock)
                {
                    var book = AccountBook.Of(site);
                    var device = book.Current(site, request);
                    if (device == null) return Results.Unauthorized();
                    return Results.Ok(book.Devices.Values.Where(d => d.Member == device.Member).OrderByDescending(d => d.LastSeenAt)
                        .Select(d => new { d.Id, d.UserAgent, Current = d == device, LastSeenAt = d.LastSeenAt.UtcDateTime }).ToList());
                }
            });

            api.MapDelete("/me/sessions/{id}", (Site site, HttpRequest request, string id) =>
            {
                lock (site.Lock)
                {
                    var book = AccountBook.Of(site);
                    var device = book.Current(site, request);
                    if (device == null) return Results.Unauthorized();
                    var other = book.Devices.Values.FirstOrDefault(d => d.Id == id && d.Member == device.Member);
                    if (other == null) return Results.NotFound();
                    book.End(site, other);
                    return Results.Ok(new { ok = true });
                }
            });

            // The test streak, in India days, from the results posted while signed in.
            api.MapGet("/me/achievements", (Site site, HttpRequest request) =>
            {
                lock (site.Lock)
                {
                    var device = AccountBook.Of(site).Current(site, request);
                    if (device == null) return Results.Unauthorized();
                    var mine = site.Results.Where(r => r.Person.Key == "account:" + device.Member.Id).ToList();
                    var days = mine.Select(r => Site.India(r.At).Date).Distinct().OrderBy(d => d).ToList();
                    var today = site.IndiaNow.Date;
                    int longest = 0, run = 0;
                    for (int i = 0; i < days.Count; i++)
                    {
                        run = i > 0 && days[i - 1] == days[i].AddDays(-1) ? run + 1 : 1;
                        longest = Math.Max(longest, run);
                    }
                    // The streak still stands on a day not yet typed, until that day ends.
                    int streak = days.Count > 0 && days[^1] >= today.AddDays(-1) ? run : 0;
                    return Results.Ok(new
                    {
                        streak,
                        longest,
                        activeDays = days.Count,
                        examsTried = mine.Select(r => r.Exam).Distinct().Count(),
                        typedToday = days.Count > 0 && days[^1] == today,
                    });
                }
            });
        }

        /// <summary>Opens a session for the member on this device; a device over the account's limit, the one used longest ago, is signed out.</summary>
        internal static IResult SignedIn(Site site, AccountBook book, Member member, HttpRequest request)
        {
            var devices = book.Devices.Values.Where(d => d.Member == member).OrderBy(d => d.LastSeenAt).ToList();
            for (int i = 0; i <= devices.Count - member.DeviceLimit(site.Now); i++) book.End(site, devices[i]);
            var device = new Device
            {
                Id = Guid.NewGuid().ToString("N").Substring(0, 12),
                Token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)),
                Member = member,
                UserAgent = request.Headers.UserAgent.ToString(),
                LastSeenAt = site.Now,
            };
            book.Devices[device.Token] = device;
            site.Sessions[device.Token] = member.Face;
            return Results.Ok(new { token = device.Token, me = member.Profile() });
        }

        static IResult Error(string code) =>
            Results.Json(new { error = code }, statusCode: code == "too_many" ? StatusCodes.Status429TooManyRequests : StatusCodes.Status400BadRequest);

        static string Normal(string email) => (email ?? "").Trim().ToLowerInvariant();

        static string PasswordProblem(string password, string email)
        {
            if (password.Length < PasswordMin) return "password_short";
            if (password.Length > PasswordMax) return "password_long";
            var lower = password.ToLowerInvariant();
            if (Common.Contains(lower) || lower.Distinct().Count() <= 2 || lower == email || lower == email.Split('@')[0])
                return "password_easy";
            return null;
        }

        static bool TooMany(Site site, AccountBook book, string email)
        {
            if (!book.Failures.TryGetValue(email, out var list)) return false;
            list.RemoveAll(at => site.Now - at > TriesWindow);
            return list.Count >= TriesAllowed;
        }

        static void Failed(Site site, AccountBook book, string email)
        {
            (book.Failures.TryGetValue(email, out var list) ? list : book.Failures[email] = new List<DateTimeOffset>()).Add(site.Now);
        }
    }

    /// <summary>The accounts and their sessions, kept for each running site.</summary>
    public sealed class AccountBook
    {
        static readonly ConditionalWeakTable<Site, AccountBook> Books = new ConditionalWeakTable<Site, AccountBook>();

        public static AccountBook Of(Site site) => Books.GetValue(site, _ => new AccountBook());

        /// <summary>By email, lower case.</summary>
        public Dictionary<string, Member> Members { get; } = new Dictionary<string, Member>();
        /// <summary>By session token.</summary>
        public Dictionary<string, Device> Devices { get; } = new Dictionary<string, Device>();
        public Dictionary<string, List<DateTimeOffset>> Failures { get; } = new Dictionary<string, List<DateTimeOffset>>();
        public Dictionary<string, List<DateTimeOffset>> CodesSent { get; } = new Dictionary<string, List<DateTimeOffset>>();

        public Member Add(string name, string email)
        {
            var member = new Member { Id = (Members.Count + 1).ToString(), Name = name, Email = email };
            member.UpdateFace();
            Members[email] = member;
            return member;
        }

        /// <summary>The session of the request's bearer token, marked as seen now; null when it has none.</summary>
        public Device Current(Site site, HttpRequest request)
        {
            var header = (string)request.Headers.Authorization;
            if (header == null || !header.StartsWith("Bearer ", StringComparison.Ordinal)
                || !Devices.TryGetValue(header.Substring(7), out var device)) return null;
            device.LastSeenAt = site.Now;
            return device;
        }

        public void End(Site site, Device device)
        {
            Devices.Remove(device.Token);
            site.Sessions.Remove(device.Token);
        }
    }

    /// <summary>A site account.</summary>
    public sealed class Member
    {
        const int HashRounds = 100000;

        public string Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Picture { get; set; }
        public string Language { get; set; }
        public bool BoardsHidden { get; set; }
        /// <summary>When a pass ends; nothing here grants one.</summary>
        public DateTimeOffset? PassUntil { get; set; }
        public byte[] Salt { get; set; }
        /// <summary>PBKDF2-SHA256 of the password; null for an account that signs in with Google only.</summary>
        public byte[] PasswordHash { get; set; }
        public string Code { get; set; }
        public DateTimeOffset CodeUntil { get; set; }
        public int CodeTries { get; set; }
        /// <summary>How the account shows on the boards.</summary>
        public Account Face { get; } = new Account();

        public void SetPassword(string password)
        {
            Salt = RandomNumberGenerator.GetBytes(16);
            PasswordHash = Hash(password, Salt);
        }

        public bool PasswordIs(string password) =>
            PasswordHash != null && CryptographicOperations.FixedTimeEquals(Hash(password, Salt), PasswordHash);

        static byte[] Hash(string password, byte[] salt) =>
            Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, HashRounds, HashAlgorithmName.SHA256, 32);

        /// <summary>A free account stays signed in on one device, a pass on two.</summary>
        public int DeviceLimit(DateTimeOffset now) => PassUntil > now ? 2 : 1;

        /// <summary>The boards show "Asha S.", or a guest when the member hides the name.</summary>
        public void UpdateFace()
        {
            var parts = Name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Face.Id = Id;
            Face.Name = BoardsHidden ? "" : parts.Length > 1 ? parts[0] + " " + char.ToUpperInvariant(parts[^1][0]) + "." : Name;
            Face.Handle = BoardsHidden ? null : "u" + Id;
        }

        public object Profile() => new
        {
            name = Name, email = Email, picture = Picture, language = Language, boardsHidden = BoardsHidden,
            passUntil = PassUntil?.UtcDateTime,
        };
    }

    /// <summary>One signed-in device of an account.</summary>
    public sealed class Device
    {
        public string Id { get; set; }
        public string Token { get; set; }
        public Member Member { get; set; }
        public string UserAgent { get; set; }
        public DateTimeOffset LastSeenAt { get; set; }
    }
}
