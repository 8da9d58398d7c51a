using System;
using System.Collections.Generic;

namespace GT.Core.Games
{
    /// <summary>The Typing Race rules: tracks, the grid of cars, lane progress and the standings.</summary>
    public static class Race
    {
        public static string RaceMode(string language)
        {
            throw new NotImplementedException();
        }

        public static Track PickTrack(string lang, List<string> recent, Func<double> rng)
        {
            throw new NotImplementedException();
        }

        public static string TrackAtLevel(Track t, int level)
        {
            throw new NotImplementedException();
        }

        public static List<Row> RaceRows(string text, string keyboard)
        {
            throw new NotImplementedException();
        }

        public static int WordCount(List<Row> rows)
        {
            throw new NotImplementedException();
        }

        public static List<Racer> FullGrid(List<Racer> entrants, List<Row> rows, double? nearWpm, int seed)
        {
            throw new NotImplementedException();
        }

        public static List<Standing> Standings(List<Racer> racers, double youFinishMs)
        {
            throw new NotImplementedException();
        }

        public static List<VocabItem> ExamItems(Track t)
        {
            throw new NotImplementedException();
        }

        public static double ProgressOf(Racer r, double youProgress, double ms)
        {
            throw new NotImplementedException();
        }

        public static double RunOut(double msSinceDone)
        {
            throw new NotImplementedException();
        }

        public static string ShortName(string name)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>One race track of exam words.</summary>
    public class Track
    {
        public string Id;
    }

    /// <summary>One car in a race: you, a ghost replay or a pace bot.</summary>
    public class Racer
    {
        public string Id;
        public string Kind;
        public string Name;
        public string User;
        public string Skin;
        public double? Wpm;
        public double? Accuracy;
        public List<double> Trace;
        public string Keyboard;

        public Racer With(string skin)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>A replay of an earlier race on the same track, from the server.</summary>
    public class Ghost
    {
        public string Name;
        public string User;
        public double? Wpm;
        public double? Accuracy;
        public string Keyboard;
        public List<double> Trace;
    }

    /// <summary>One line of the finish table: the racer, the place and the finish time.</summary>
    public class Standing
    {
        public Racer Racer;
        public int Place;
        public double Ms;
    }

    /// <summary>A signed-in player's race level in one language.</summary>
    public class LevelState
    {
    }
}
