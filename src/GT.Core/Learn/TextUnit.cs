using System.Collections.Generic;

namespace GT.Core.Learn
{
    /// <summary>A piece of a line typed as one unit (a character or an akshara), with its key steps.</summary>
    public class TextUnit
    {
        public string Text;
        public List<KeyStep> Keys;
    }
}
