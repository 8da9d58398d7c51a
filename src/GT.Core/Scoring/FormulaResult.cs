using System.Collections.Generic;

namespace GT.Core.Scoring
{
    /// <summary>The result of one exam's marking rule: speeds, verdict, marks, tiles and the worked calculation.</summary>
    public class FormulaResult
    {
        public double NetWpm;
        public double GrossWpm;
        public double Accuracy;
        public bool Qualified;
        public bool Disqualified;
        public double? TypedWpm;
        public ScoreMarks Marks;
        public string Reason;
        public bool Estimated;
        public List<ResultTile> Tiles = new List<ResultTile>();
        public List<string> Calc = new List<string>();
    }
}
