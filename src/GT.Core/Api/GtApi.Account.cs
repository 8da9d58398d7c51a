using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GT.Core.Api
{
    public partial class GtApi
    {
        /// <summary>One pass on sale.</summary>
        public class Plan
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public int Amount { get; set; }
            public int Days { get; set; }
        }

        /// <summary>The passes on sale, and whether payments are switched on.</summary>
        public class PlanList
        {
            public List<Plan> Plans { get; set; }
            public bool Configured { get; set; }
        }

        /// <summary>Names this app and its system to the site, which lists it among the account's devices.</summary>
        static readonly string UserAgent = "GarsaRia ("
            + (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "Windows NT " + Environment.OSVersion.Version.ToString(2)
               : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "Mac OS X" : "Linux") + ")";

        static readonly HttpMethod Patch = new HttpMethod("PATCH");

        /// <summary>Who is signed in: 200 with the profile, 401 when the session has ended, 0 when the site could not be asked.</summary>
        public async Task<(Me me, int status)> GetMe()
        {
            var (status, text) = await Send(HttpMethod.Get, "/me").ConfigureAwait(false);
            return (status == 200 ? Parse<Me>(text) : null, status);
        }

        public Task<Answer<Me>> PasswordLogin(string email, string password)
        {
            return SignIn("/auth/login", new JObject { ["email"] = email, ["password"] = password });
        }

        public Task<Answer<Me>> PasswordSignup(string name, string email, string password)
        {
            return SignIn("/auth/signup", new JObject { ["name"] = name, ["email"] = email, ["password"] = password });
        }

        /// <summary>Sets a new password with the emailed code (by "email") or the authenticator app's code (by "app"), and signs in.</summary>
        public Task<Answer<Me>> PasswordReset(string email, string code, string password, string by)
        {
            return SignIn("/auth/reset", new JObject { ["email"] = email, ["code"] = code, ["password"] = password, ["by"] = by });
        }

        public async Task<Answer<bool>> SendResetCode(string email)
        {
            var (status, text) = await Send(HttpMethod.Post, "/auth/reset/code", new JObject { ["email"] = email }).ConfigureAwait(false);
            return status == 200 ? new Answer<bool> { Ok = true, Value = true } : new Answer<bool> { Error = ErrorOf(status, text) };
        }

        /// <summary>Changes only the fields given (an object such as new { language = "hi" }).</summary>
        public async Task<Answer<Me>> PatchMe(object fields)
        {
            var body = JObject.FromObject(fields, JsonSerializer.Create(JsonSettings));
            var (status, text) = await Send(Patch, "/me", body).ConfigureAwait(false);
            var me = status == 200 ? Parse<Me>(text) : null;
            return me != null ? new Answer<Me> { Ok = true, Value = me } : new Answer<Me> { Error = ErrorOf(status, text) };
        }

        /// <summary>Ends this device's session; false when the site could not be told.</summary>
        public Task<bool> Logout()
        {
            return EndSession("/auth/logout");
        }

        /// <summary>Ends every session of the account; false when the site could not be told.</summary>
        public Task<bool> LogoutEverywhere()
        {
            return EndSession("/auth/logout-everywhere");
        }

        /// <summary>A PKCE pair: a random verifier and its S256 challenge.</summary>
        public static (string verifier, string challenge) NewPkce()
        {
            var bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create()) random.GetBytes(bytes);
            var verifier = Base64Url(bytes);
            using (var sha = SHA256.Create())
                return (verifier, Base64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(verifier))));
        }

        /// <summary>The site's Google sign-in for this app; it comes back to http://127.0.0.1:port/ with a code or an error.</summary>
        public string GoogleAppStartUrl(int port, string challenge)
        {
            return _baseUrl + "/auth/google" + Query(("port", port), ("challenge", challenge), ("method", "S256"));
        }

        /// <summary>Swaps the code from the Google redirect, with the PKCE verifier, for a session.</summary>
        public Task<Answer<Me>> GoogleAppExchange(string code, string verifier)
        {
            return SignIn("/auth/google/exchange", new JObject { ["code"] = code, ["verifier"] = verifier });
        }

        /// <summary>The test streak from the account's results: streak, longest, activeDays, examsTried, typedToday.</summary>
        public Task<JObject> Achievements()
        {
            return Get<JObject>("/me/achievements");
        }

        public Task<List<SessionInfo>> Sessions()
        {
            return Get<List<SessionInfo>>("/me/sessions");
        }

        /// <summary>Signs out one of the account's devices.</summary>
        public async Task<bool> RevokeSession(string id)
        {
            return (await Send(HttpMethod.Delete, "/me/sessions/" + Escape(id)).ConfigureAwait(false)).status == 200;
        }

        /// <summary>"Chrome on Windows": the browser (or this app) and the system a user agent names.</summary>
        public static string DescribeDevice(string userAgent)
        {
            var ua = userAgent ?? "";
            string Has(string token, string name) => ua.IndexOf(token, StringComparison.OrdinalIgnoreCase) >= 0 ? name : null;
            var program = Has("GarsaRia", "GarsaRia app") ?? Has("Edg", "Edge") ?? Has("OPR/", "Opera")
                ?? Has("SamsungBrowser", "Samsung Internet") ?? Has("Firefox", "Firefox") ?? Has("FxiOS", "Firefox")
                ?? Has("CriOS", "Chrome") ?? Has("Chrome", "Chrome") ?? Has("Safari", "Safari");
            var system = Has("Windows", "Windows") ?? Has("Android", "Android") ?? Has("iPhone", "iPhone")
                ?? Has("iPad", "iPad") ?? Has("CrOS", "ChromeOS") ?? Has("Mac OS", "Mac") ?? Has("Linux", "Linux");
            if (program != null && system != null) return program + " on " + system;
            return program ?? system ?? "Unknown device";
        }

        public Task<PlanList> Plans()
        {
            return Get<PlanList>("/billing/plans", "plans");
        }

        /// <summary>Whether the site shows ads; taken as on when it cannot be asked.</summary>
        public async Task<bool> AdsOn()
        {
            var answer = await Get<JObject>("/ads").ConfigureAwait(false);
            return (bool?)answer?["on"] ?? true;
        }

        /// <summary>The account's support tickets, newest first; null when they could not be had.</summary>
        public Task<TicketList> MyTickets()
        {
            return Get<TicketList>("/support/tickets");
        }

        /// <summary>Sends a question to the team, with the chat before it, the page it is about and up to 3 JPEG screenshots.</summary>
        public Task<TicketResult> NewTicket(string text, List<ChatMsg> transcript, string lang, string context, List<byte[]> shots)
        {
            return ChangeTicket("/support/tickets", new JObject
            {
                ["text"] = text,
                ["transcript"] = JArray.FromObject(transcript ?? new List<ChatMsg>(), JsonSerializer.Create(JsonSettings)),
                ["lang"] = lang,
                ["context"] = context,
                ["shots"] = Shots(shots),
            });
        }

        /// <summary>A ticket with its thread (marked read); null when it could not be had.</summary>
        public Task<Ticket> GetTicket(string id)
        {
            return Get<Ticket>("/support/tickets/" + Escape(id));
        }

        public Task<TicketResult> ReplyTicket(string id, string text, List<byte[]> shots)
        {
            return ChangeTicket("/support/tickets/" + Escape(id) + "/replies", new JObject { ["text"] = text, ["shots"] = Shots(shots) });
        }

        public Task<TicketResult> CloseTicket(string id)
        {
            return ChangeTicket("/support/tickets/" + Escape(id) + "/close", new JObject());
        }

        /// <summary>Asks the support assistant about the chat so far.</summary>
        public async Task<AskResult> AskSupport(List<ChatMsg> chat)
        {
            var body = new JObject { ["chat"] = JArray.FromObject(chat ?? new List<ChatMsg>(), JsonSerializer.Create(JsonSettings)) };
            var (status, text) = await Send(HttpMethod.Post, "/support/ask", body).ConfigureAwait(false);
            var reply = status == 200 ? Parse<AskReply>(text) : null;
            return reply != null ? new AskResult { Reply = reply } : new AskResult { Problem = ProblemOf(status, text) };
        }

        // ---- Shared by the account and support calls ----

        /// <summary>A sign-in call: on success the site answers with the session token and the profile.</summary>
        async Task<Answer<Me>> SignIn(string path, JObject body)
        {
            var (status, text) = await Send(HttpMethod.Post, path, body).ConfigureAwait(false);
            var answer = status == 200 ? Parse<JObject>(text) : null;
            var token = (string)answer?["token"];
            var me = answer?["me"]?.ToObject<Me>(JsonSerializer.Create(JsonSettings));
            if (string.IsNullOrEmpty(token) || me == null) return new Answer<Me> { Error = ErrorOf(status, text) };
            SessionToken = token;
            return new Answer<Me> { Ok = true, Value = me };
        }

        async Task<bool> EndSession(string path)
        {
            var (status, _) = await Send(HttpMethod.Post, path).ConfigureAwait(false);
            // 401: the session had already ended on the site.
            if (status != 200 && status != 401) return false;
            SessionToken = null;
            return true;
        }

        async Task<TicketResult> ChangeTicket(string path, JObject body)
        {
            var (status, text) = await Send(HttpMethod.Post, path, body).ConfigureAwait(false);
            var ticket = status == 200 || status == 201 ? Parse<JObject>(text)?["ticket"]?.ToObject<Ticket>(JsonSerializer.Create(JsonSettings)) : null;
            return ticket != null ? new TicketResult { Ticket = ticket } : new TicketResult { Problem = ProblemOf(status, text) };
        }

        static JArray Shots(List<byte[]> shots)
        {
            return new JArray((shots ?? new List<byte[]>()).Select(s => Convert.ToBase64String(s)));
        }

        /// <summary>The error code of a failed sign-in or account call.</summary>
        static string ErrorOf(int status, string text)
        {
            if (status == 0) return "offline";
            return (string)Parse<JObject>(text)?["error"] ?? (status == 429 ? "too_many" : status >= 500 ? "busy" : "server");
        }

        /// <summary>The problem code of a failed support call ("offline" when the site could not be reached).</summary>
        static string ProblemOf(int status, string text)
        {
            if (status == 0) return "offline";
            if (status == 401) return "signin";
            return (string)Parse<JObject>(text)?["problem"] ?? "server";
        }

        static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
