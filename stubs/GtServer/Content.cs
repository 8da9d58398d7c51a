using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace GtServer
{
    /// <summary>The catalogue, passages, home page order, popular exams and showcase.</summary>
    public static class ContentApi
    {
        const int PopularCount = 6;

        public static void Map(RouteGroupBuilder api)
        {
            api.MapGet("/exams", (Site site) => site.Exams.DeepClone());

            api.MapGet("/exams/{slug}/variants/{variant}/passages", (Site site, string slug, string variant) =>
            {
                if (!site.Passages.TryGetValue(slug + "/" + variant, out var group)) return new JsonArray();
                return new JsonArray(group.Select(p =>
                {
                    var listed = p.DeepClone().AsObject();
                    listed.Remove("text");
                    listed.Remove("kruti");
                    return (JsonNode)listed;
                }).ToArray());
            });

            api.MapGet("/passages/random", (Site site, string language, string key, int? minWords, string exclude) =>
            {
                var groups = key != null && site.Passages.ContainsKey(key)
                    ? new[] { site.Passages[key] }
                    : site.Passages.Values.ToArray();
                var fits = groups.SelectMany(g => g).Where(p =>
                    (language == null || (string)p["language"] == language)
                    && Words(p) >= (minWords ?? 0)
                    && (exclude == null || (string)p["title"] != exclude)).ToList();
                return fits.Count == 0 ? Results.NotFound() : Results.Json(fits[Random.Shared.Next(fits.Count)].DeepClone());
            });

            api.MapGet("/passages/{idOrSlug}", (Site site, string idOrSlug) =>
                site.Passage(idOrSlug) is JsonObject p ? Results.Json(p.DeepClone()) : Results.NotFound());

            // Every published exam, the most taken first; catalogue order among equals (so at first, catalogue order).
            api.MapGet("/exams/home-order", (Site site) =>
            {
                lock (site.Lock)
                {
                    var slugs = site.Published.Select(e => (string)e["slug"]).ToList();
                    return slugs.OrderByDescending(s => site.Results.Count(r => r.Exam == s)).ThenBy(slugs.IndexOf).ToList();
                }
            });

            // The exams the most people took in the last 30 days, filled up in catalogue order.
            api.MapGet("/exams/popular", (Site site) =>
            {
                lock (site.Lock)
                {
                    var since = site.Now.AddDays(-30);
                    var slugs = site.Published.Select(e => (string)e["slug"]).ToList();
                    return slugs.OrderByDescending(s => site.Results.Where(r => r.Exam == s && r.At >= since)
                                                                .Select(r => r.Person.Key).Distinct().Count())
                                .ThenBy(slugs.IndexOf).Take(PopularCount).ToList();
                }
            });

            api.MapGet("/showcase", () => Site.ReadData("showcase.json"));
        }

        static int Words(JsonObject p) =>
            (int?)p["wordCount"] ?? ((string)p["text"] ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
    }
}
