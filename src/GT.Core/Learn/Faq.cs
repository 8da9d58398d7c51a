namespace GT.Core.Learn
{
    /// <summary>A question of a course's FAQ with its answer, in English and Hindi.</summary>
    public class Faq
    {
        public string Q;
        public string QHi;
        public string A;
        public string AHi;
    }
}
