namespace GT.Core.Scoring
{
    /// <summary>Count, average, best and accuracy of results over a span.</summary>
    public class TrendStats
    {
        public int Count;
        public double Value;
        public double Best;
        public double Accuracy;
    }
}
