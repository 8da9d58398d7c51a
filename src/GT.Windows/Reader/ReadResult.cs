using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace GT.Windows.Reader
{
    /// <summary>Text read from a file, with what was left out, the doubtful words and page previews.</summary>
    public sealed class ReadResult
    {
        public string Kind;
        public string Title;
        public string Text;
        public List<string> Dropped = new List<string>();
        public List<string> Doubtful = new List<string>();
        public List<BitmapSource> Pictures = new List<BitmapSource>();
        public bool Looked;
        public int Pages;
        public int Skipped;
    }
}
