using System.Collections.Generic;

namespace GT.Core.Api
{
    /// <summary>A leaderboard answer for an exam, a passage, a live track or a game.</summary>
    public class Board
    {
        public int People { get; set; }
        public List<BoardEntry> Top { get; set; } = new List<BoardEntry>();
        public BoardRank Mine { get; set; }
        public BoardRank You { get; set; }
        public BoardStats Stats { get; set; }
        public double HeldAbove { get; set; }
    }

    /// <summary>One row of a leaderboard.</summary>
    public class BoardEntry
    {
        public int Rank { get; set; }
        public string Name { get; set; }
        public string User { get; set; }
        public double Net { get; set; }
        public double Accuracy { get; set; }
        public bool Qualified { get; set; }
        public double Score { get; set; }
        public int? Level { get; set; }
        public bool Me { get; set; }
    }

    /// <summary>A place on a leaderboard, "#n of N".</summary>
    public class BoardRank
    {
        public int Rank { get; set; }
        public int Of { get; set; }
        public double? Net { get; set; }
        public double? Accuracy { get; set; }
        public bool? Qualified { get; set; }
        public double? Score { get; set; }
    }

    /// <summary>Passage-wide statistics of a leaderboard.</summary>
    public class BoardStats
    {
        public double QualifiedPct { get; set; }
        public double AvgNet { get; set; }
        public double MedianNet { get; set; }
        public BoardMetrics Topper { get; set; }
        public BoardMetrics Average { get; set; }
        public List<HistBar> Hist { get; set; } = new List<HistBar>();
    }

    /// <summary>One row of the you, topper and average comparison.</summary>
    public class BoardMetrics
    {
        public double Net { get; set; }
        public double Gross { get; set; }
        public double Accuracy { get; set; }
        public double Full { get; set; }
        public double Half { get; set; }
        public double Backspaces { get; set; }
    }

    /// <summary>One bucket of the net-speed histogram.</summary>
    public class HistBar
    {
        public double From { get; set; }
        public double To { get; set; }
        public int Count { get; set; }
    }
}
