namespace GT.Core.Reader
{
    /// <summary>One run of text from a PDF text layer, with its place on the page.</summary>
    public class Item
    {
        public Item(string text, double x, double y, double width, double height)
        {
            Text = text;
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public string Text;
        public double X;
        public double Y;
        public double Width;
        public double Height;
    }
}
