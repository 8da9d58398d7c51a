using System.Collections.Generic;
using GT.Core.Learn;

namespace GT.Core.Games
{
    /// <summary>One line of text on a game stage, with its category chip and hint.</summary>
    public class Row
    {
        public string Id;
        public List<TextUnit> Units;
        public string Tag;
        public string Hint;
        public bool? Top;
    }
}
