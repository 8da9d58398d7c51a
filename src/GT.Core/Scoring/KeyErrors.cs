using System;
using System.Collections.Generic;

namespace GT.Core.Scoring
{
    /// <summary>Slips counted per physical key, for the key heat map.</summary>
    public class KeyErrors
    {
        public Dictionary<string, int> ByKey = new Dictionary<string, int>();
        public int Max;
        public int Total;

        public static KeyErrors From(List<DiffOp> ops, string language)
        {
            throw new NotImplementedException();
        }
    }
}
