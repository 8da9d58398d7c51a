using System;

namespace GT.Core.Keyboards
{
    /// <summary>Converts Kruti Dev legacy-font text to Unicode Devanagari.</summary>
    public static class KrutiDev
    {
        public static string ToUnicode(string legacy)
        {
            throw new NotImplementedException();
        }
    }
}
