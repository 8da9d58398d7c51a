using System;
using System.Collections.Generic;
using GT.Core.Learn;

namespace GT.Core.Games
{
    /// <summary>The place of the wanted unit on a game stage: its row and its unit in that row.</summary>
    public struct Cursor
    {
        public int Row;
        public int Unit;
    }

    /// <summary>What one press did on a game stage.</summary>
    public enum StageEvent
    {
        None,
        Hit,
        Miss,
        Mishit,
        Wrong,
        Won
    }

    /// <summary>A finished run on a game stage, as handed to the game that started it.</summary>
    public class StageDone
    {
        public double Seconds;
        public double FinishMs;
        public List<Press> Presses;
        public List<double> DoneAt;
        public List<(string RowId, bool Clean)> Rows;
        public List<Row> TextRows;
        public Cursor Cursor;
        public int Backspaces;
    }

    /// <summary>The rules engine of the shared game stage: judges each press against the rows to type.</summary>
    public class StageCore
    {
        public StageCore(string keyboard, List<Row> rows, bool free, int? timeSec)
        {
            throw new NotImplementedException();
        }

        public Func<List<Row>> More { get; set; }

        public List<Row> Rows { get; private set; }

        public Cursor Cur { get; private set; }

        public List<Press> Presses { get; private set; }

        public StageDone Done { get; private set; }

        public double? EndAt { get; private set; }

        public bool Ended => throw new NotImplementedException();

        public StageEvent Key(string keyId, bool space, double tMs)
        {
            throw new NotImplementedException();
        }

        public bool Erase(bool ctrl)
        {
            throw new NotImplementedException();
        }

        public StageDone Finish(double atMs)
        {
            throw new NotImplementedException();
        }

        public double Share()
        {
            throw new NotImplementedException();
        }

        public (HashSet<string> Bad, HashSet<string> Fixed)? Marks()
        {
            throw new NotImplementedException();
        }
    }
}
