using System.Collections.Generic;

namespace GT.Core.Reader
{
    /// <summary>The text of cleaned pages, the title found and the lines left out.</summary>
    public class CleanedPages
    {
        public string Text;
        public string Title;
        public List<string> Dropped = new List<string>();
    }
}
