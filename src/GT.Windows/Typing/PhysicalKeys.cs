/*
 * Watches every message the WPF thread filter sees and keeps only key-down and system-key-down
 * messages aimed at the attached window or a window it owns. For each one it reads the scan code
 * and extended flag from lParam and maps them through two static tables to a DOM code, which it
 * stores in LastCode. LastCode keeps that value until the next matching key-down, so a reader
 * takes whatever key came last. Nothing here marks a message handled, so each key still reaches
 * WPF's own processing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace GT.Windows.Typing
{
    /// <summary>Tracks the physical key last pressed in a window, as a DOM-style code whatever the OS layout.</summary>
    public sealed class PhysicalKeys
    {
        /// <summary>
        /// Win32 message ids; WM_SYSKEYDOWN comes for keys pressed with Alt held and for F10, so
        /// both must be read to see every key.
        /// </summary>
        private const int WM_KEYDOWN = 0x100, WM_SYSKEYDOWN = 0x104;

        /// <summary>
        /// Zero means detached; Filter compares each message's target window against this handle.
        /// </summary>
        private IntPtr _window;

        /// <summary>
        /// Null before any key; an empty string when the scan code is in neither table.
        /// </summary>
        public string LastCode { get; private set; }

        public void Attach(Window window)
        {
            // Detaching first means a second Attach replaces the earlier subscription rather than
            // adding another one.
            Detach();
            _window = new WindowInteropHelper(window).Handle;
            // WPF raises PreviewKeyDown while the message pump pre-processes WM_KEYDOWN, before the window's
            // own hooks see it; the thread filter comes first of all.
            ComponentDispatcher.ThreadFilterMessage += Filter;
        }

        public void Detach()
        {
            // Nothing is attached, so there is nothing to unsubscribe.
            if (_window == IntPtr.Zero) return;
            ComponentDispatcher.ThreadFilterMessage -= Filter;
            _window = IntPtr.Zero;
        }

        private void Filter(ref MSG msg, ref bool handled)
        {
            if (msg.message != WM_KEYDOWN && msg.message != WM_SYSKEYDOWN) return;
            // Keys go to the focused window of this thread: the main window or a popup it owns.
            if (msg.hwnd != _window && GetAncestor(msg.hwnd, GA_ROOTOWNER) != _window) return;
            // lParam bits 16 to 23 hold the scan code and bit 24 marks an extended key. For
            // example, 0x011C0001 gives scan 0x1C with the flag set, which maps to "NumpadEnter",
            // while 0x001C0001 gives "Enter".
            long bits = msg.lParam.ToInt64();
            int scan = (int)((bits >> 16) & 0xFF);
            bool extended = ((bits >> 24) & 1) != 0;
            LastCode = CodeOf(scan, extended);
        }

        private const uint GA_ROOTOWNER = 3;

        [DllImport("user32.dll")]
        private static extern IntPtr GetAncestor(IntPtr hwnd, uint flags);

        /// <summary>The DOM code of a set-1 scan code: the key's place on the board, not what the layout types.</summary>
        private static string CodeOf(int scan, bool extended)
        {
            // Extended keys reuse plain scan codes: 0x48 is ArrowUp when extended and Numpad8 when
            // plain. An extended code with no entry in Extended falls back to Plain.
            if (extended && Extended.TryGetValue(scan, out var ext)) return ext;
            return Plain.TryGetValue(scan, out var code) ? code : "";
        }

        private static readonly Dictionary<int, string> Plain = Build();

        private static readonly Dictionary<int, string> Extended = new Dictionary<int, string>
        {
            [0x1C] = "NumpadEnter", [0x1D] = "ControlRight", [0x35] = "NumpadDivide", [0x38] = "AltRight",
            [0x47] = "Home", [0x48] = "ArrowUp", [0x49] = "PageUp", [0x4B] = "ArrowLeft", [0x4D] = "ArrowRight",
            [0x4F] = "End", [0x50] = "ArrowDown", [0x51] = "PageDown", [0x52] = "Insert", [0x53] = "Delete",
            [0x5B] = "MetaLeft", [0x5C] = "MetaRight", [0x5D] = "ContextMenu",
        };

        private static Dictionary<int, string> Build()
        {
            var map = new Dictionary<int, string>
            {
                [0x01] = "Escape", [0x0C] = "Minus", [0x0D] = "Equal", [0x0E] = "Backspace", [0x0F] = "Tab",
                [0x1A] = "BracketLeft", [0x1B] = "BracketRight", [0x1C] = "Enter", [0x1D] = "ControlLeft",
                [0x27] = "Semicolon", [0x28] = "Quote", [0x29] = "Backquote", [0x2A] = "ShiftLeft", [0x2B] = "Backslash",
                [0x33] = "Comma", [0x34] = "Period", [0x35] = "Slash", [0x36] = "ShiftRight", [0x37] = "NumpadMultiply",
                [0x38] = "AltLeft", [0x39] = "Space", [0x3A] = "CapsLock", [0x45] = "NumLock", [0x46] = "ScrollLock",
                [0x47] = "Numpad7", [0x48] = "Numpad8", [0x49] = "Numpad9", [0x4A] = "NumpadSubtract",
                [0x4B] = "Numpad4", [0x4C] = "Numpad5", [0x4D] = "Numpad6", [0x4E] = "NumpadAdd",
                [0x4F] = "Numpad1", [0x50] = "Numpad2", [0x51] = "Numpad3", [0x52] = "Numpad0", [0x53] = "NumpadDecimal",
                [0x56] = "IntlBackslash", [0x57] = "F11", [0x58] = "F12", [0x73] = "IntlRo", [0x7D] = "IntlYen",
            };
            // Digit1 to Digit9 sit at 0x02 to 0x0A, and Digit0 comes after them at 0x0B.
            for (int i = 0; i < 9; i++) map[0x02 + i] = "Digit" + (i + 1);
            map[0x0B] = "Digit0";
            // Letter rows: Q at 0x10 through P at 0x19, A at 0x1E through L at 0x26, and Z at 0x2C
            // through M at 0x32.
            Row(map, 0x10, "QWERTYUIOP");
            Row(map, 0x1E, "ASDFGHJKL");
            Row(map, 0x2C, "ZXCVBNM");
            // F1 at 0x3B through F10 at 0x44; F11 and F12 sit apart at 0x57 and 0x58 in the
            // initializer.
            for (int i = 0; i < 10; i++) map[0x3B + i] = "F" + (i + 1);
            return map;
        }

        private static void Row(Dictionary<int, string> map, int first, string letters)
        {
            for (int i = 0; i < letters.Length; i++) map[first + i] = "Key" + letters[i];
        }
    }
}
