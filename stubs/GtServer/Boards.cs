using System;
using System.Collections.Generic;
using System.Linq;

namespace GtServer
{
    /// <summary>A leaderboard answer, in the shape GtApi's Board reads.</summary>
    public sealed class BoardAnswer
    {
        public int People { get; set; }
        public List<EntryAnswer> Top { get; set; } = new List<EntryAnswer>();
        public RankAnswer Mine { get; set; }
        public RankAnswer You { get; set; }
        public StatsAnswer Stats { get; set; }
        public double HeldAbove { get; set; }
    }

    /// <summary>One row of a board.</summary>
    public sealed class EntryAnswer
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

    /// <summary>A place on a board, "#n of N".</summary>
    public sealed class RankAnswer
    {
        public int Rank { get; set; }
        public int Of { get; set; }
        public double? Net { get; set; }
        public double? Accuracy { get; set; }
        public bool? Qualified { get; set; }
        public double? Score { get; set; }
    }

    /// <summary>A passage's statistics.</summary>
    public sealed class StatsAnswer
    {
        public double QualifiedPct { get; set; }
        public double AvgNet { get; set; }
        public double MedianNet { get; set; }
        public Metrics Topper { get; set; }
        public Metrics Average { get; set; }
        public List<HistBar> Hist { get; set; }
    }

    /// <summary>The you / topper / average comparison row.</summary>
    public sealed record Metrics(double Net, double Gross, double Accuracy, double Full, double Half, double Backspaces);

    /// <summary>One net-speed bucket: From inclusive, To exclusive.</summary>
    public sealed record HistBar(double From, double To, int Count);

    /// <summary>Ranking shared by the exam, passage and live boards.</summary>
    public static class Boards
    {
        public const int TopCount = 10;

        /// <summary>Best first: higher net, then higher accuracy, then the earlier result.</summary>
        public static List<Result> Order(IEnumerable<Result> results) =>
            results.OrderByDescending(r => r.Net).ThenByDescending(r => r.Accuracy).ThenBy(r => r.At).ToList();

        /// <summary>A board of one result per person, already ordered; Mine is the asker's place.</summary>
        public static BoardAnswer Of(List<Result> ordered, Person asker, string language)
        {
            var board = new BoardAnswer { People = ordered.Count, HeldAbove = Site.HeldAbove(language) };
            for (int i = 0; i < ordered.Count; i++)
            {
                var r = ordered[i];
                bool me = asker != null && r.Person.Key == asker.Key;
                if (i < TopCount)
                    board.Top.Add(new EntryAnswer
                    {
                        Rank = i + 1, Name = r.Person.Name, User = r.Person.User, Net = r.Net, Accuracy = r.Accuracy,
                        Qualified = r.Qualified, Score = r.Net, Me = me,
                    });
                if (me)
                    board.Mine = new RankAnswer { Rank = i + 1, Of = ordered.Count, Net = r.Net, Accuracy = r.Accuracy, Qualified = r.Qualified, Score = r.Net };
            }
            return board;
        }

        /// <summary>Where a score would stand among the others' results.</summary>
        public static RankAnswer Place(List<Result> ordered, Person asker, double net, double accuracy, bool qualified)
        {
            var others = ordered.Where(r => asker == null || r.Person.Key != asker.Key).ToList();
            int better = others.Count(r => r.Net > net || (r.Net == net && r.Accuracy > accuracy));
            return new RankAnswer { Rank = better + 1, Of = others.Count + 1, Net = net, Accuracy = accuracy, Qualified = qualified, Score = net };
        }

        /// <summary>Qualified share, average and median net, topper and average metrics, and the net histogram.</summary>
        public static StatsAnswer Stats(List<Result> ordered)
        {
            if (ordered.Count == 0) return null;
            var nets = ordered.Select(r => r.Net).OrderBy(n => n).ToList();
            int n = nets.Count;
            double median = n % 2 == 1 ? nets[n / 2] : (nets[n / 2 - 1] + nets[n / 2]) / 2;
            var top = ordered[0];
            double low = Math.Floor(nets[0] / 10) * 10, high = Math.Floor(nets[n - 1] / 10) * 10 + 10;
            var hist = new List<HistBar>();
            for (double from = low; from < high; from += 10)
                hist.Add(new HistBar(from, from + 10, nets.Count(x => x >= from && x < from + 10)));
            return new StatsAnswer
            {
                QualifiedPct = Round(100.0 * ordered.Count(r => r.Qualified) / n),
                AvgNet = Round(nets.Average()),
                MedianNet = Round(median),
                Topper = new Metrics(top.Net, top.Gross, top.Accuracy, top.Full, top.Half, top.Backspaces),
                Average = new Metrics(Round(ordered.Average(r => r.Net)), Round(ordered.Average(r => r.Gross)),
                                      Round(ordered.Average(r => r.Accuracy)), Round(ordered.Average(r => r.Full)),
                                      Round(ordered.Average(r => r.Half)), Round(ordered.Average(r => r.Backspaces))),
                Hist = hist,
            };
        }

        static double Round(double x) => Math.Round(x, 2, MidpointRounding.AwayFromZero);
    }
}
