using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GT.Core.Text;

namespace GT.Core.Games
{
    /// <summary>A player's best on one game board: score, accuracy and when it was set.</summary>
    public class Best
    {
        public double Score;
        public double Accuracy;
        public string At;
    }

    /// <summary>One round of a game as kept in the local game history.</summary>
    public class GameRun
    {
        public string Game;
        public string Mode;
        public string Keyboard;
        public string Track;
        public double Score;
        public double Seconds;
        public double Wpm;
        public double Accuracy;
        public int Level;
        public int? Words;
        public string At;
        public bool Ranked;
    }

    /// <summary>How each game scores: the game names, score display, best keys and which score wins.</summary>
    public static class GameScores
    {
        public static Dictionary<string, (string En, string Hi, string Href)> Info { get; } = new Dictionary<string, (string En, string Hi, string Href)>
        {
            ["vocab"] = ("Vocab Racer", "वोकैब रेसर", "/games/vocab-racer"),
            ["atoz"] = ("A to Z", "A to Z", "/games/a-to-z"),
            ["race"] = ("Typing Race", "टाइपिंग रेस", "/games/typing-race"),
            ["bubbles"] = ("Bubbles", "बबल्स", "/games/bubbles"),
            ["wordtris"] = ("WordTris", "वर्डट्रिस", "/games/wordtris"),
        };

        /// <summary>A score as shown: seconds for A to Z, points for the arcade games, wpm for the rest.</summary>
        public static string ShowScore(string game, double score)
        {
            if (LowerWins(game)) return Js.ToFixed(score, 2) + " s";
            if (IsPoints(game)) return Js.ToJsString(Js.Round(score));
            return Js.ToJsString(Js.Round(score)) + " wpm";
        }

        /// <summary>One round for the local history; its score is the game's own measure.</summary>
        public static GameRun MakeRun(string game, string mode, string keyboard, double seconds, int keys, int wrong, int words = 0, double points = 0, int level = 0, string track = null)
        {
            double wpm = Engine.WpmOf(keys, seconds);
            return new GameRun
            {
                Game = game,
                Mode = mode,
                Keyboard = keyboard,
                Track = track,
                Score = LowerWins(game) ? Js.Round(seconds * 100) / 100 : IsPoints(game) ? points : wpm,
                Seconds = seconds,
                Wpm = wpm,
                Accuracy = Engine.AccuracyOf(keys, wrong),
                Level = level,
                Words = words > 0 ? words : (int?)null,
                At = DateTimeOffset.UtcNow.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture),
                Ranked = false,
            };
        }

        public static string BestKey(string game, string mode, string kb) => game + ":" + mode + ":" + kb;

        public static bool Beats(string game, double score, double prevScore) =>
            LowerWins(game) ? score < prevScore : score > prevScore;

        public static bool IsPoints(string game) => game == "bubbles" || game == "wordtris";

        public static bool LowerWins(string game) => game == "atoz";

        /// <summary>The name of a game's mode: the letter set, bubble or word mode, round time or race language.</summary>
        public static (string En, string Hi) ModeLabel(string game, string mode)
        {
            switch (game)
            {
                case "atoz":
                    foreach (var m in AtoZ.ModesFor("english").Concat(AtoZ.ModesFor("hindi")))
                        if (m.Id == mode) return (m.En, m.Hi);
                    break;
                case "bubbles":
                    var b = Arcade.BubblesModes.FirstOrDefault(m => m.Id == mode);
                    if (b != null) return (b.En, b.Hi);
                    break;
                case "wordtris":
                    var w = Arcade.WordTrisModes.FirstOrDefault(m => m.Id == mode);
                    if (w.Id != null) return (w.En, w.Hi);
                    break;
                case "vocab":
                    if (int.TryParse(mode, out var sec))
                        return sec >= 60 ? (sec / 60 + " min", sec / 60 + " मिनट") : (sec + " sec", sec + " सेकंड");
                    break;
                case "race":
                    if (mode == Race.RaceMode("hindi")) return ("Hindi", "हिंदी");
                    if (mode == Race.RaceMode("english")) return ("English", "अंग्रेज़ी");
                    break;
            }
            return (mode, mode);
        }
    }
}
