using System.Collections.Generic;

namespace GT.Core.Reader
{
    /// <summary>One page as positioned text lines.</summary>
    public class PageLines
    {
        public List<Line> Lines = new List<Line>();
        public double Width;
        public double Height;
    }
}
