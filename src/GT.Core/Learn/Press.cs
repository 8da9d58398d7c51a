namespace GT.Core.Learn
{
    /// <summary>One key press in a lesson: the key wanted, the key pressed, when, and whether help was showing.</summary>
    public class Press
    {
        public string Want;
        public string Got;
        public double T;
        public bool? Help;
    }
}
