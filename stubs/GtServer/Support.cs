using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;

namespace GtServer
{
    /// <summary>Support tickets: questions to the team with screenshots, replies, close, and the team's answers.</summary>
    public static class SupportApi
    {
        const int MaxOpen = 5, MaxShots = 3, TextMin = 2, TextMax = 4000, MaxMessages = 50, SubjectMax = 80;
        const int ShotMaxBytes = 20 * 1024 * 1024;

        sealed class Ticket
        {
            public string Id { get; init; }
            public string Owner { get; init; }
            public string Subject { get; init; }
            public string Language { get; init; }
            public string Context { get; init; }
            public JsonNode Transcript { get; init; }
            public bool Closed { get; set; }
            public List<Message> Messages { get; } = new List<Message>();
            public DateTimeOffset UpdatedAt { get; set; }
            /// <summary>The team wrote since the owner last opened it.</summary>
            public bool Unread { get; set; }

            /// <summary>"closed", "answered" when the team spoke last, else "open" (waiting for the team).</summary>
            public string Status => Closed ? "closed" : Messages[^1].From == "support" ? "answered" : "open";
        }

        sealed record Message(string From, string Text, List<string> Shots);

        sealed record Shot(byte[] Bytes, string Type);

        public static void Map(RouteGroupBuilder api)
        {
            var tickets = new List<Ticket>();
            var shots = new Dictionary<string, Shot>();

            api.MapGet("/support/tickets", (Site site, HttpRequest request) =>
            {
                lock (site.Lock)
                {
                    var owner = Owner(site, request);
                    if (owner == null) return Results.Unauthorized();
                    return Results.Ok(new
                    {
                        tickets = tickets.Where(t => t.Owner == owner).OrderByDescending(t => t.UpdatedAt)
                            .Select(t => Json(t, request, false)).ToList(),
                    });
                }
            });

            api.MapPost("/support/tickets", (Site site, HttpRequest request, JsonObject body) =>
            {
                lock (site.Lock)
                {
                    var owner = Owner(site, request);
                    if (owner == null) return Results.Unauthorized();
                    var text = ((string)body["text"] ?? "").Trim();
                    List<string> ids = null;
                    var problem = TextProblem(text)
                        ?? (tickets.Count(t => t.Owner == owner && !t.Closed) >= MaxOpen ? "too_many_open" : null)
                        ?? TakeShots(body["shots"], shots, out ids);
                    if (problem != null) return Problem(problem);
                    var firstLine = text.Split('\n')[0].Trim();
                    var ticket = new Ticket
                    {
                        Id = Guid.NewGuid().ToString("N").Substring(0, 12),
                        Owner = owner,
                        Subject = firstLine.Length > SubjectMax ? firstLine.Substring(0, SubjectMax - 1) + "…" : firstLine,
                        Language = (string)body["lang"],
                        Context = (string)body["context"],
                        Transcript = body["transcript"]?.DeepClone(),
                        UpdatedAt = site.Now,
                    };
                    ticket.Messages.Add(new Message("you", text, ids));
                    tickets.Add(ticket);
                    return Results.Created("/api/v1/support/tickets/" + ticket.Id, new { ticket = Json(ticket, request, true) });
                }
            });

            api.MapGet("/support/tickets/{id}", (Site site, HttpRequest request, string id) =>
            {
                lock (site.Lock)
                {
                    var owner = Owner(site, request);
                    if (owner == null) return Results.Unauthorized();
                    var ticket = tickets.FirstOrDefault(t => t.Id == id && t.Owner == owner);
                    if (ticket == null) return Results.NotFound();
                    ticket.Unread = false;
                    return Results.Ok(Json(ticket, request, true));
                }
            });

            // Writing to a closed question opens it again.
            api.MapPost("/support/tickets/{id}/replies", (Site site, HttpRequest request, string id, JsonObject body) =>
            {
                lock (site.Lock)
                {
                    var owner = Owner(site, request);
                    if (owner == null) return Results.Unauthorized();
                    var ticket = tickets.FirstOrDefault(t => t.Id == id && t.Owner == owner);
                    if (ticket == null) return Results.NotFound();
                    var text = ((string)body["text"] ?? "").Trim();
                    List<string> ids = null;
                    var problem = TextProblem(text)
                        ?? (ticket.Messages.Count >= MaxMessages ? "full" : null)
                        ?? (ticket.Closed && tickets.Count(t => t.Owner == owner && !t.Closed) >= MaxOpen ? "too_many_open" : null)
                        ?? TakeShots(body["shots"], shots, out ids);
                    if (problem != null) return Problem(problem);
                    ticket.Messages.Add(new Message("you", text, ids));
                    ticket.Closed = ticket.Unread = false;
                    ticket.UpdatedAt = site.Now;
                    return Results.Ok(new { ticket = Json(ticket, request, true) });
                }
            });

            api.MapPost("/support/tickets/{id}/close", (Site site, HttpRequest request, string id) =>
            {
                lock (site.Lock)
                {
                    var owner = Owner(site, request);
                    if (owner == null) return Results.Unauthorized();
                    var ticket = tickets.FirstOrDefault(t => t.Id == id && t.Owner == owner);
                    if (ticket == null) return Results.NotFound();
                    ticket.Closed = true;
                    ticket.Unread = false;
                    ticket.UpdatedAt = site.Now;
                    return Results.Ok(new { ticket = Json(ticket, request, true) });
                }
            });

            // The team's answer. Open only when the server was started with a team key (--TeamKey=...), sent as X-Team-Key.
            api.MapPost("/support/team/tickets/{id}/replies", (Site site, IConfiguration config, HttpRequest request, string id, JsonObject body) =>
            {
                var key = config["TeamKey"];
                if (string.IsNullOrEmpty(key) || (string)request.Headers["X-Team-Key"] != key) return Results.Unauthorized();
                lock (site.Lock)
                {
                    var ticket = tickets.FirstOrDefault(t => t.Id == id);
                    if (ticket == null) return Results.NotFound();
                    var text = ((string)body["text"] ?? "").Trim();
                    if (TextProblem(text) != null) return Problem("text");
                    ticket.Messages.Add(new Message("support", text, new List<string>()));
                    ticket.Closed = false;
                    ticket.Unread = true;
                    ticket.UpdatedAt = site.Now;
                    return Results.Ok(new { ticket = Json(ticket, request, true) });
                }
            });

            // Screenshots are fetched by their unguessable id, as the app's image control sends no token.
            api.MapGet("/support/shots/{id}", (Site site, string id) =>
            {
                lock (site.Lock)
                    return shots.TryGetValue(id, out var shot) ? Results.Bytes(shot.Bytes, shot.Type) : Results.NotFound();
            });
        }

        /// <summary>The signed-in account of the request, else null.</summary>
        static string Owner(Site site, HttpRequest request)
        {
            var who = site.Who(request, null);
            return who != null && who.SignedIn ? who.Key : null;
        }

        static string TextProblem(string text) => text.Length < TextMin || text.Length > TextMax ? "text" : null;

        /// <summary>Keeps up to 3 JPEG, PNG or WebP pictures of at most 20 MB; the problem code when one is refused.</summary>
        static string TakeShots(JsonNode sent, Dictionary<string, Shot> shots, out List<string> ids)
        {
            ids = new List<string>();
            var list = sent as JsonArray ?? new JsonArray();
            if (list.Count > MaxShots) return "bad_image";
            var taken = new List<Shot>();
            foreach (var item in list)
            {
                byte[] bytes;
                try { bytes = Convert.FromBase64String((string)item ?? ""); }
                catch (Exception e) when (e is FormatException or InvalidOperationException) { return "bad_image"; }
                if (bytes.Length > ShotMaxBytes) return "too_large";
                var type = TypeOf(bytes);
                if (type == null) return "bad_image";
                taken.Add(new Shot(bytes, type));
            }
            foreach (var shot in taken)
            {
                var id = Guid.NewGuid().ToString("N");
                shots[id] = shot;
                ids.Add(id);
            }
            return null;
        }

        static string TypeOf(byte[] b)
        {
            if (b.Length > 3 && b[0] == 0xFF && b[1] == 0xD8 && b[2] == 0xFF) return "image/jpeg";
            if (b.Length > 8 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G') return "image/png";
            if (b.Length > 12 && b[0] == 'R' && b[1] == 'I' && b[2] == 'F' && b[3] == 'F' && b[8] == 'W' && b[9] == 'E' && b[10] == 'B' && b[11] == 'P')
                return "image/webp";
            return null;
        }

        static IResult Problem(string code) =>
            Results.Json(new { problem = code }, statusCode: code == "too_large" ? StatusCodes.Status413PayloadTooLarge : StatusCodes.Status400BadRequest);

        static object Json(Ticket t, HttpRequest request, bool withMessages)
        {
            var shotBase = request.Scheme + "://" + request.Host + request.PathBase + "/api/v1/support/shots/";
            return new
            {
                t.Id, t.Status, t.Unread, t.Subject, UpdatedAt = t.UpdatedAt.UtcDateTime,
                Messages = withMessages ? t.Messages.Select(m => new { m.From, m.Text, Images = m.Shots.Select(s => shotBase + s).ToList() }).ToList() : null,
            };
        }
    }
}
