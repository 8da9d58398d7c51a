namespace GT.Core.Scoring
{
    /// <summary>Marks scored out of a total, for exams that give marks.</summary>
    public class ScoreMarks
    {
        public double Value;
        public double Total;
    }
}
