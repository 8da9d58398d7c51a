using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace GtServer
{
    /// <summary>Game boards and race ghosts from the stored game runs (none are sent yet, so they start empty), and the cars.</summary>
    public static class GamesApi
    {
        const int GhostCount = 3;

        public static void Map(RouteGroupBuilder api)
        {
            // Each person's best score in the period for one game, mode and keyboard.
            api.MapGet("/games/{game}/board", (Site site, HttpRequest request, string game, string mode, string keyboard,
                                               string period, string clientId) =>
            {
                lock (site.Lock)
                {
                    var today = site.IndiaNow;
                    int sign = game == "atoz" ? -1 : 1;   // A to Z scores are times: the fastest stands first
                    var best = site.GameScores
                        .Where(s => s.Game == game && s.Mode == mode && s.Keyboard == keyboard && Site.InPeriod(Site.India(s.At), today, period))
                        .GroupBy(s => s.Person.Key)
                        .Select(g => g.OrderByDescending(s => sign * s.Score).ThenByDescending(s => s.Accuracy).ThenBy(s => s.At).First())
                        .OrderByDescending(s => sign * s.Score).ThenByDescending(s => s.Accuracy).ThenBy(s => s.At).ToList();
                    var asker = site.Who(request, clientId);
                    var board = new BoardAnswer { People = best.Count };
                    for (int i = 0; i < best.Count; i++)
                    {
                        var s = best[i];
                        bool me = asker != null && s.Person.Key == asker.Key;
                        if (i < Boards.TopCount)
                            board.Top.Add(new EntryAnswer { Rank = i + 1, Name = s.Person.Name, User = s.Person.User, Score = s.Score,
                                                            Accuracy = s.Accuracy, Level = s.Level, Me = me });
                        if (me) board.Mine = new RankAnswer { Rank = i + 1, Of = best.Count, Score = s.Score, Accuracy = s.Accuracy };
                    }
                    return board;
                }
            });

            api.MapGet("/games/cars", () => Site.ReadData("cars.json"));

            // Other players' runs on the track, nearest the asker's speed first (fastest first without one).
            api.MapGet("/games/race/ghosts", (Site site, HttpRequest request, string track, string clientId, double? near) =>
            {
                lock (site.Lock)
                {
                    var asker = site.Who(request, clientId);
                    return site.RaceGhosts
                        .Where(g => g.Track == track && (asker == null || g.Person.Key != asker.Key))
                        .OrderBy(g => near == null ? -g.Wpm : Math.Abs(g.Wpm - near.Value))
                        .Take(GhostCount)
                        .Select(g => new { g.Person.Name, g.Person.User, g.Wpm, g.Accuracy, g.Keyboard, g.Trace })
                        .ToList();
                }
            });
        }
    }
}
