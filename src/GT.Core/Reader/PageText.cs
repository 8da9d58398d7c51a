using System;
using System.Collections.Generic;

namespace GT.Core.Reader
{
    /// <summary>Turns read pages into typeable text: lines, headers and footers, titles, numbers.</summary>
    public static class PageText
    {
        public static CleanedPages CleanPages(IEnumerable<PageLines> pages)
        {
            throw new NotImplementedException();
        }

        public static List<Line> ToLines(List<Item> items)
        {
            throw new NotImplementedException();
        }

        public static bool MaybeNumber(string text, double confidence)
        {
            throw new NotImplementedException();
        }

        public static bool IsNumber(string text, double confidence)
        {
            throw new NotImplementedException();
        }
    }
}
