/*
 * Installs a system-wide low-level keyboard hook while turned on and discards key presses that
 * would switch away from or close the foreground app. All other keys are passed down the hook
 * chain. Set(true) registers the hook against the current process's main module and Set(false) or
 * Dispose removes it. The hook handle doubles as the On flag. The callback reads each event's
 * virtual-key code and Alt flag, raising Blocked only on the key-down half of a swallowed key
 * while still discarding the key-up half.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace GT.Windows.Typing
{
    /// Low-level keyboard hook that keeps the user inside the app while it is on.
    ///
    /// Swallowed (return 1):
    ///   the Windows keys and the Apps key
    ///   Alt+Tab / Alt+Esc / Alt+F4
    ///   Ctrl+Esc
    ///
    /// Ctrl+Alt+Del cannot be hooked and is left to the system.
    /// Raises Blocked for each swallowed key press.
    public sealed class HallLock : IDisposable
    {
        private const int WH_KEYBOARD_LL = 13, WM_KEYDOWN = 0x100, WM_SYSKEYDOWN = 0x104;
        private const int VK_TAB = 0x09, VK_ESCAPE = 0x1B, VK_LWIN = 0x5B, VK_RWIN = 0x5C;
        private const int VK_F4 = 0x73, VK_CONTROL = 0x11, VK_SHIFT = 0x10, VK_APPS = 0x5D;
        /// <summary>
        /// Flag bit Windows sets on the event when Alt is held, so Alt combinations are read from
        /// the event itself rather than polled.
        /// </summary>
        private const int LLKHF_ALTDOWN = 0x20;

        [StructLayout(LayoutKind.Sequential)]
        private struct KBDLLHOOKSTRUCT { public int vkCode, scanCode, flags, time; public IntPtr extra; }

        private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int id, HookProc fn, IntPtr mod, uint thread);
        [DllImport("user32.dll")] private static extern bool UnhookWindowsHookEx(IntPtr h);
        [DllImport("user32.dll")] private static extern IntPtr CallNextHookEx(IntPtr h, int n, IntPtr w, IntPtr l);
        [DllImport("user32.dll")] private static extern short GetAsyncKeyState(int vk);
        [DllImport("kernel32.dll")] private static extern IntPtr GetModuleHandle(string? name);

        public event Action? Blocked;

        private readonly HookProc _proc;
        private IntPtr _hook = IntPtr.Zero;

        public HallLock() { _proc = Hook; }     // keep the delegate alive or GC collects it

        public bool On => _hook != IntPtr.Zero;

        public void Set(bool on)
        {
            // Repeated calls with the same value do nothing, so turning on twice never installs a
            // second hook and turning off twice never unhooks a zero handle.
            if (on == On) return;
            if (on)
            {
                using var proc = Process.GetCurrentProcess();
                using var module = proc.MainModule!;
                // Thread id 0 makes the hook global; if registration fails the handle stays zero
                // and On remains false.
                _hook = SetWindowsHookEx(WH_KEYBOARD_LL, _proc, GetModuleHandle(module.ModuleName), 0);
            }
            else
            {
                UnhookWindowsHookEx(_hook);
                _hook = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The high bit means the key is held at the moment of the call; Ctrl is polled this way
        /// because the event flags only carry Alt.
        /// </summary>
        private static bool Down(int vk) => (GetAsyncKeyState(vk) & 0x8000) != 0;

        private IntPtr Hook(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // Negative codes must be passed on untouched under the hook contract.
            if (nCode >= 0)
            {
                var k = Marshal.PtrToStructure<KBDLLHOOKSTRUCT>(lParam);
                var down = wParam.ToInt32() == WM_KEYDOWN || wParam.ToInt32() == WM_SYSKEYDOWN;
                var alt = (k.flags & LLKHF_ALTDOWN) != 0;
                var swallowed =
                    k.vkCode == VK_LWIN || k.vkCode == VK_RWIN || k.vkCode == VK_APPS
                    || (alt && (k.vkCode == VK_TAB || k.vkCode == VK_ESCAPE || k.vkCode == VK_F4))
                    || (k.vkCode == VK_ESCAPE && Down(VK_CONTROL));   // plain Esc stays free
                if (swallowed)
                {
                    if (down) Blocked?.Invoke();
                    // Returning nonzero without calling the next hook keeps the key from reaching
                    // any window.
                    return (IntPtr)1;
                }
            }
            return CallNextHookEx(_hook, nCode, wParam, lParam);
        }

        public void Dispose() => Set(false);
    }
}
