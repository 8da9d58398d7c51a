using System;

namespace GT.Core.Keyboards
{
    /// <summary>Maps physical keys to a keyboard layout's characters.</summary>
    public class KeyboardEngine
    {
        public EngineKind Kind { get; }

        public static KeyboardEngine For(string keyboard, bool osInscript = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>Shows a Remington key buffer as the text it stands for.</summary>
        public static class Remington
        {
            public static string Render(string buffer)
            {
                throw new NotImplementedException();
            }
        }
    }
}
