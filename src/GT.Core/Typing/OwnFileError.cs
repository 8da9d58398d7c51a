using System;

namespace GT.Core.Typing
{
    /// <summary>A file the user picked could not be read; the code says why.</summary>
    public class OwnFileError : Exception
    {
        public OwnFileError(string code) : base(code)
        {
            Code = code;
        }

        public string Code { get; }
    }
}
