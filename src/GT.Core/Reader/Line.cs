namespace GT.Core.Reader
{
    /// <summary>One text line on a page, with its box.</summary>
    public class Line
    {
        public string Text;
        public double X0;
        public double X1;
        public double Y;
        public double H;
    }
}
