using System;
using System.Collections.Generic;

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
        public static Dictionary<string, (string En, string Hi, string Href)> Info => throw new NotImplementedException();

        public static string ShowScore(string game, double score)
        {
            throw new NotImplementedException();
        }

        public static GameRun MakeRun(string game, string mode, string keyboard, double seconds, int keys, int wrong, int words = 0, double points = 0, int level = 0, string track = null)
        {
            throw new NotImplementedException();
        }

        public static string BestKey(string game, string mode, string kb)
        {
            throw new NotImplementedException();
        }

        public static bool Beats(string game, double score, double prevScore)
        {
            throw new NotImplementedException();
        }

        public static bool IsPoints(string game)
        {
            throw new NotImplementedException();
        }

        public static bool LowerWins(string game)
        {
            throw new NotImplementedException();
        }

        public static (string En, string Hi) ModeLabel(string game, string mode)
        {
            throw new NotImplementedException();
        }
    }
}
