using System;

namespace GT.Core.Reader
{
    /// <summary>Opens a file the user picked: its kind and bytes, and the text of a Word file.</summary>
    public static class OwnFile
    {
        public static (string Kind, byte[] Bytes) Open(string path)
        {
            throw new NotImplementedException();
        }

        public static string DocxText(byte[] bytes)
        {
            throw new NotImplementedException();
        }
    }
}
