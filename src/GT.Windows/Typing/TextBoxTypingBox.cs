using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GT.Core.Keyboards;
using GT.Core.Text;
using GT.Core.Typing;

namespace GT.Windows.Typing
{
    /// <summary>The exam screen's text box as the box a typing session reads keys from and writes to.</summary>
    public sealed class TextBoxTypingBox : ITypingBox
    {
        private readonly TextBox _box;
        private readonly PhysicalKeys _keys;

        /// <summary>The physical key of the press whose text is on its way, or null when text comes without a key (an IME, a composition).</summary>
        private string _pendingCode;

        /// <summary>Space was typed from its key press, so the same press's text is not typed again.</summary>
        private bool _spaceTyped;

        public TextBoxTypingBox(TextBox box, PhysicalKeys keys)
        {
            _box = box;
            _keys = keys;
            // Closes every way text could arrive other than typing at the end: Enter, Tab, undo,
            // drag and drop, the context menu and paste.
            _box.AcceptsReturn = false;
            _box.AcceptsTab = false;
            _box.IsUndoEnabled = false;
            _box.AllowDrop = false;
            _box.ContextMenuOpening += (s, e) => e.Handled = true;
            DataObject.AddPastingHandler(_box, (s, e) => e.CancelCommand());
            _box.PreviewKeyDown += OnPreviewKeyDown;
            _box.PreviewTextInput += OnPreviewTextInput;
        }

        public TypingSession Session { get; set; }

        public void Focus()
        {
            _box.Focus();
            Keyboard.Focus(_box);
            // Only the end of the text is ever edited, so the caret is kept there.
            _box.CaretIndex = _box.Text.Length;
        }

        public void ShowText(string text)
        {
            _box.Text = text;
            _box.CaretIndex = text.Length;
            _box.ScrollToEnd();
        }

        private static bool Shift => (Keyboard.Modifiers & ModifierKeys.Shift) != 0;

        private static bool AltGr => (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Alt)) == (ModifierKeys.Control | ModifierKeys.Alt);

        /// <summary>Backspace and Space go to the session here; keys that would edit elsewhere than the end, or paste, are refused.</summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            // Reset on every press, so the flag never outlives the press that set it.
            _spaceTyped = false;
            // The text an IME produces has no physical key of its own.
            if (key == Key.ImeProcessed) { _pendingCode = null; return; }
            switch (key)
            {
                case Key.Back:
                    e.Handled = true;
                    Session?.Backspace();
                    return;
                case Key.Space:
                    e.Handled = true;
                    _spaceTyped = true;
                    // Space is typed here. The text input of the same press is then dropped
                    // through _spaceTyped.
                    Session?.Type("Space", Shift, AltGr, " ");
                    return;
                case Key.Delete: case Key.Insert: case Key.Enter: case Key.Tab:
                case Key.Left: case Key.Right: case Key.Up: case Key.Down:
                case Key.Home: case Key.End: case Key.PageUp: case Key.PageDown:
                    e.Handled = true;
                    return;
            }
            // InScript's AltGr characters: Windows' English layout types nothing for them, so the key itself goes to the session.
            var engine = Session?.Opts.Engine;
            // Modifiers pass, so holding AltGr alone types nothing.
            if (AltGr && engine != null && engine.Kind == EngineKind.Inscript && !engine.OsInscript && !IsModifier(key))
            {
                e.Handled = true;
                // The filter saw this press before PreviewKeyDown, so LastCode is this key. A null
                // text leaves the session to map it.
                Session.Type(_keys?.LastCode, Shift, true, null);
                return;
            }
            // Ctrl shortcuts (paste, cut, undo, select all) are refused; Ctrl + Alt is AltGr and types.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0 && (Keyboard.Modifiers & ModifierKeys.Alt) == 0)
            {
                e.Handled = true;
                return;
            }
            // Taken by the PreviewTextInput that follows this press.
            _pendingCode = _keys?.LastCode;
        }

        private static bool IsModifier(Key key) =>
            key == Key.LeftCtrl || key == Key.RightCtrl || key == Key.LeftAlt || key == Key.RightAlt
            || key == Key.LeftShift || key == Key.RightShift || key == Key.LWin || key == Key.RWin;

        /// <summary>Typed text never reaches the TextBox itself: the session maps it through the keyboard engine and shows the result.</summary>
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Handled always, so the TextBox never changes its own text.
            e.Handled = true;
            // Alt-held input arrives in SystemText and Ctrl input in ControlText, so these are
            // tried in turn.
            var text = !string.IsNullOrEmpty(e.Text) ? e.Text : !string.IsNullOrEmpty(e.SystemText) ? e.SystemText : e.ControlText;
            var code = _pendingCode;
            // A key code is used for one text event at most.
            _pendingCode = null;
            if (Session == null || string.IsNullOrEmpty(text) || _box.IsReadOnly) return;
            // Whitespace text from a Space press that was already typed is dropped.
            if (_spaceTyped && text.Trim().Length == 0) { _spaceTyped = false; return; }
            var points = Js.CodePoints(text);
            int count = Js.CodePointCount(text);
            foreach (var point in points)
            {
                // Control characters (below U+0020) are skipped.
                if (point.Length == 1 && point[0] < ' ') continue;
                // One key press gives one character; text of several characters came without a key of its own.
                if (point == " ") Session.Type("Space", false, false, " ");
                else Session.Type(count == 1 ? code : null, Shift, AltGr, point);
            }
        }
    }
}
