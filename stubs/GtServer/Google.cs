// Plain stand-in for Google sign-in: no Google is asked. The start route sends the browser straight back to the
// app's loopback address with a one-time code, and the exchange checks the app's PKCE verifier against the
// challenge it started with, then signs in one stand-in Google account.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.WebUtilities;

namespace GtServer
{
    /// <summary>The desktop app's Google sign-in with PKCE, answered by a stand-in Google account.</summary>
    public static class GoogleApi
    {
        const string Name = "Google Stand-in", Email = "google.user@example.com";
        static readonly TimeSpan CodeLife = TimeSpan.FromMinutes(5);

        sealed record Pending(string Challenge, DateTimeOffset Until);

        public static void Map(RouteGroupBuilder api)
        {
            var pending = new Dictionary<string, Pending>();

            api.MapGet("/auth/google", (Site site, int? port, string challenge, string method) =>
            {
                if (port is not (> 0 and < 65536) || string.IsNullOrEmpty(challenge) || method != "S256")
                    return Results.BadRequest(new { error = "state" });
                var code = WebEncoders.Base64UrlEncode(RandomNumberGenerator.GetBytes(24));
                lock (site.Lock) pending[code] = new Pending(challenge, site.Now + CodeLife);
                return Results.Redirect("http://127.0.0.1:" + port + "/?code=" + code);
            });

            api.MapPost("/auth/google/exchange", (Site site, HttpRequest request, JsonObject body) =>
            {
                string code = (string)body["code"] ?? "", verifier = (string)body["verifier"] ?? "";
                lock (site.Lock)
                {
                    // A code is good once, whatever the outcome.
                    if (!pending.Remove(code, out var started) || site.Now > started.Until)
                        return Results.BadRequest(new { error = "expired" });
                    var challenge = WebEncoders.Base64UrlEncode(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
                    if (challenge != started.Challenge) return Results.BadRequest(new { error = "state" });
                    var book = AccountBook.Of(site);
                    if (!book.Members.TryGetValue(Email, out var member)) member = book.Add(Name, Email);
                    return AccountsApi.SignedIn(site, book, member, request);
                }
            });
        }
    }
}
