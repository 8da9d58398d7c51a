using System;
using System.Windows.Controls;
using GT.Core.Typing;

namespace GT.Windows.Typing
{
    /// <summary>The exam screen's text box as the box a typing session reads keys from and writes to.</summary>
    public sealed class TextBoxTypingBox : ITypingBox
    {
        public TextBoxTypingBox(TextBox box, PhysicalKeys keys)
        {
            throw new NotImplementedException();
        }

        public TypingSession Session { get; set; }

        public void Focus()
        {
            throw new NotImplementedException();
        }
    }
}
