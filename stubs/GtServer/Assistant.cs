// Plain stand-in for the support assistant (the site's AI answer): it is never online here. It answers that it
// is offline and offers to hand the question on to the team as a ticket.
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace GtServer
{
    /// <summary>The support assistant, offline: every question is offered to the team.</summary>
    public static class AssistantApi
    {
        public static void Map(RouteGroupBuilder api)
        {
            api.MapPost("/support/ask", (JsonObject body) =>
            {
                var question = (body["chat"] as JsonArray)?.LastOrDefault(m => (string)m?["from"] == "you");
                var text = ((string)question?["text"] ?? "").Trim();
                if (text.Length == 0) return Results.BadRequest(new { problem = "text" });
                bool hindi = text.Any(c => c >= '\u0900' && c <= '\u097F');
                return Results.Ok(new
                {
                    reply = hindi
                        ? "हमारा सहायक अभी ऑफ़लाइन है। अपना सवाल हमारी टीम को भेजें, हम जवाब देंगे।"
                        : "Our assistant is offline right now. Send your question to our team and we'll reply.",
                    offline = true,
                    handoff = true,
                });
            });
        }
    }
}
