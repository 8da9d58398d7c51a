namespace GT.Core.Learn
{
    /// <summary>One of the course levels: its number, title and subtitle.</summary>
    public class Level
    {
        public int N;
        public string[] Title;
        public string[] Sub;
    }
}
