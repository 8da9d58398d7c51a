namespace GT.Core.Typing
{
    /// <summary>The text box a typing session reads keys from and writes typed text to.</summary>
    public interface ITypingBox
    {
        /// <summary>Shows the text typed so far, with the caret at its end.</summary>
        void ShowText(string text);
    }
}
