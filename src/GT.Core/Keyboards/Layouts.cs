using System;
using System.Collections.Generic;

namespace GT.Core.Keyboards
{
    /// <summary>Keyboard layouts: the key rows and the labels of each physical key.</summary>
    public static class Layouts
    {
        public static readonly IReadOnlyList<string[]> KeyRows = new List<string[]>
        {
            new[] { "Backquote", "Digit1", "Digit2", "Digit3", "Digit4", "Digit5", "Digit6", "Digit7", "Digit8", "Digit9", "Digit0", "Minus", "Equal" },
            new[] { "KeyQ", "KeyW", "KeyE", "KeyR", "KeyT", "KeyY", "KeyU", "KeyI", "KeyO", "KeyP", "BracketLeft", "BracketRight" },
            new[] { "KeyA", "KeyS", "KeyD", "KeyF", "KeyG", "KeyH", "KeyJ", "KeyK", "KeyL", "Semicolon", "Quote" },
            new[] { "KeyZ", "KeyX", "KeyC", "KeyV", "KeyB", "KeyN", "KeyM", "Comma", "Period", "Slash" },
        };

        public static Dictionary<string, string[]> For(string language)
        {
            throw new NotImplementedException();
        }
    }
}
