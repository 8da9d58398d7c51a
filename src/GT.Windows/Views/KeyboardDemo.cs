/*
 * Runs a typing demo for a chosen keyboard layout, then hands it over to the user. DemoSteps turns
 * a fixed phrase into one key code and one shift code per code point. Tick walks through those
 * steps on a timer, typing forward and then erasing with Backspace, in a loop. Any accepted key
 * press or on-screen tap goes through Press, which ends the demo and starts an idle timer that
 * brings the demo back after ten seconds. Draw rebuilds the caption, the text line, the keyboard
 * and the layout chips from the shared fields. It is called after every change of state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using GT.Core.Keyboards;
using GT.Core.Learn;
using GT.Core.Text;
using GT.Windows.Views.Learn;

namespace GT.Windows.Views;

/// <summary>
/// Pick a layout, watch it type, then take over with your own keyboard.
/// </summary>
public class KeyboardDemo : UserControl
{
    /// <summary>
    /// After this many milliseconds without a press in free typing, the idle timer returns the
    /// control to the demo.
    /// </summary>
    const int IdleMs = 10000;
    /// <summary>
    /// Free typing keeps only this many units and drops the oldest first.
    /// </summary>
    const int MaxUnits = 60;

    /// <summary>
    /// Sets the chip order, and gives the mode caption its name in Draw. Draw uses First, so
    /// _layout must be one of these ids or it throws.
    /// </summary>
    static readonly (string Id, string Name)[] DemoLayouts =
    {
        ("krutidev", "Kruti Dev"),
        ("mangal-remington", "Mangal Remington"),
        ("mangal-inscript", "Mangal Inscript"),
        ("qwerty", "English"),
    };

    /// <summary>
    /// Phrase typed by the demo for each layout. DemoSteps indexes this dictionary directly, so a
    /// layout missing here throws.
    /// </summary>
    static readonly Dictionary<string, string> BrandKeys = new()
    {
        ["qwerty"] = "Government Typing",
        ["krutidev"] = "xouZesaV Vkbfiax",
        ["mangal-remington"] = "xouZesaV Vkbfiax",
        ["mangal-inscript"] = "गवर्नमेंट टाइपिंग",
    };

    string _layout = "krutidev";
    /// <summary>
    /// Text on screen, one code point per entry. Joined in Draw before rendering.
    /// </summary>
    List<string> _units;
    /// <summary>
    /// Key code to highlight and the shift key to highlight with it. Null means nothing is lit.
    /// </summary>
    string _lit, _litShift;
    bool _shiftLock, _shiftHeld;

    /// <summary>
    /// Number of demo steps currently shown. The constructor starts it at the full phrase length.
    /// </summary>
    int _count;
    /// <summary>
    /// Demo direction: true types forward, false erases.
    /// </summary>
    bool _typing;
    bool _demo = true;

    struct Step { public string Unit, Code, ShiftCode; }
    /// <summary>
    /// Each code point must map to a key, because .Value on a missing lookup throws. Every Tick and
    /// every Loaded recomputes the list.
    /// </summary>
    static List<Step> DemoSteps(string layout)
    {
        // Only Inscript looks its phrase up as Hindi. Kruti Dev and Remington phrases are Latin
        // characters on English key positions.
        var language = layout == "mangal-inscript" ? "hindi" : "english";
        return Js.CodePoints(BrandKeys[layout])
            .Select(u =>
            {
                var (code, shift) = GT.Core.Learn.LearnKeys.KeyFor(u, language).Value;
                return new Step { Unit = u, Code = code, ShiftCode = GT.Core.Learn.LearnKeys.Step(code, shift).ShiftCode };
            })
            .ToList();
    }

    readonly TextBlock _mode = Ui.Text("", 11, FontWeights.Black, "ScreenAccent");
    readonly TextBlock _text = new()
    {
        FontFamily = Ui.F("Hindi"), FontSize = 30, FontWeight = FontWeights.Black,
        Foreground = Ui.B("ScreenInk"), VerticalAlignment = VerticalAlignment.Center,
    };
    readonly TextBlock _hint = Ui.Text("", 11, FontWeights.Black, "ScreenMuted");
    readonly ContentControl _keys = new();
    readonly WrapPanel _chips = new() { HorizontalAlignment = HorizontalAlignment.Center, Margin = new(0, 20, 0, 0) };
    /// <summary>
    /// _tick paces the demo and gets its interval from Restart. _flash clears a press highlight
    /// after 160 ms.
    /// </summary>
    readonly DispatcherTimer _tick = new(), _idle = new() { Interval = TimeSpan.FromMilliseconds(IdleMs) }, _flash = new() { Interval = TimeSpan.FromMilliseconds(160) };
    readonly Random _rnd = new();

    public KeyboardDemo()
    {
        // Starts with the whole phrase shown, so the first Loaded sees _typing false, holds it for
        // 2400 ms and then erases.
        _units = DemoSteps(_layout).Select(s => s.Unit).ToList();
        _count = _units.Count;
        MaxWidth = 768;

        var root = new StackPanel();
        var start = P.Hi(Ui.Text(L.T("Just start typing!", "बस टाइप करना शुरू करें!"), 14, FontWeights.Black, "PrimaryDark"));
        start.HorizontalAlignment = HorizontalAlignment.Right;
        start.Margin = new(0, 0, 8, 8);
        start.RenderTransform = new RotateTransform(-4);
        root.Children.Add(start);

        // Mode on the opposite side from the hint, so Remington's long caption
        // cannot collide with it or spill out of the card.
        var caption = new DockPanel();
        // A DockPanel's last child fills the rest, so the hint is docked right and added before
        // the mode.
        DockPanel.SetDock(_hint, Dock.Right);
        caption.Children.Add(_hint);
        caption.Children.Add(_mode);

        var bar = new Border { Width = 3, Height = 26, CornerRadius = new(2), Background = Ui.B("Orange"), Margin = new(2, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        // Kruti Dev is wider than the card and shows only its tail; an Hindi line stays
        // left. Measure once laid out and right-align only on overflow.
        var line = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        line.Children.Add(_text);
        line.Children.Add(bar);
        var lineBox = new Grid { Height = 48, ClipToBounds = true, Margin = new(0, 8, 0, 0) };
        lineBox.Children.Add(line);
        // Either size can change the overflow test, so both re-run Align.
        lineBox.SizeChanged += (s, e) => Align(line, lineBox);
        line.SizeChanged += (s, e) => Align(line, lineBox);

        var screenContent = new StackPanel();
        screenContent.Children.Add(caption);
        screenContent.Children.Add(lineBox);
        var screen = new Border { Background = Ui.B("Screen"), Padding = new(24, 16, 24, 20), Child = screenContent };
        var frameSp = new StackPanel();
        frameSp.Children.Add(screen);
        frameSp.Children.Add(_keys);
        var frame = new Border
        {
            CornerRadius = new(24), BorderThickness = new(2), BorderBrush = Ui.B("Line"),
            Child = frameSp, ClipToBounds = true,
            Effect = new DropShadowEffect { Color = Color.FromRgb(88, 204, 2), Opacity = 0.12, BlurRadius = 30, ShadowDepth = 8, Direction = 270 },
        };
        // Corner radius 22 is the frame's 24 less its 2-pixel border, so the keyboard corners sit
        // inside the outline.
        frameSp.SizeChanged += (s, e) => frameSp.Clip = new RectangleGeometry(new Rect(frameSp.RenderSize), 22, 22);
        root.Children.Add(frame);
        root.Children.Add(_chips);
        var pick = P.Hi(Ui.Text(L.T("Pick a layout, then type on your keyboard or tap the keys.", "लेआउट चुनें, फिर अपने कीबोर्ड पर टाइप करें या कुंजियाँ दबाएँ।"), 14, FontWeights.SemiBold, "Muted", true));
        pick.HorizontalAlignment = HorizontalAlignment.Center;
        pick.TextAlignment = TextAlignment.Center;
        pick.Margin = new(0, 12, 0, 0);
        root.Children.Add(pick);
        Content = root;

        _tick.Tick += (s, e) => Tick();
        // Idle timeout: clear the user's text and restart the demo from an empty line after 500
        // ms.
        _idle.Tick += (s, e) =>
        {
            _idle.Stop();
            _units.Clear();
            _demo = true;
            _count = 0;
            _typing = true;
            Restart(500);
            Draw();
        };
        _flash.Tick += (s, e) => { _flash.Stop(); _lit = null; Draw(); };

        // Key handlers go on the window, so keys are seen wherever focus is inside it.
        Loaded += (s, e) =>
        {
            if (Window.GetWindow(this) is not { } win) return;
            win.PreviewKeyDown += OnKeyDown;
            win.PreviewKeyUp += OnKeyUp;
            win.Deactivated += OnBlur;
            // Returning should resume where the demo paused, not replay the first
            // second from the top.
            _typing = _count < DemoSteps(_layout).Count;
            Restart(_typing ? 400 : 2400);
        };
        Unloaded += (s, e) =>
        {
            // Removes handlers from MainWindow.Current, not from the window that Loaded subscribed
            // to.
            if (MainWindow.Current is { } mw)
            {
                mw.PreviewKeyDown -= OnKeyDown;
                mw.PreviewKeyUp -= OnKeyUp;
                mw.Deactivated -= OnBlur;
            }
            _tick.Stop(); _idle.Stop(); _flash.Stop();
        };
        Draw();
    }

    /// Right-align only when the line is too wide to show from its start.
    static void Align(FrameworkElement line, FrameworkElement box) =>
        line.HorizontalAlignment = line.ActualWidth > box.ActualWidth ? HorizontalAlignment.Right : HorizontalAlignment.Left;

    /// <summary>
    /// Counts as visible only when at least 30% of the control's height lies within the window
    /// vertically.
    /// </summary>
    bool Visible()
    {
        if (!IsVisible || ActualHeight <= 0) return false;
        if (Window.GetWindow(this) is not { } win || win.WindowState == WindowState.Minimized) return false;
        try
        {
            var b = TransformToAncestor(win).TransformBounds(new Rect(RenderSize));
            // Example: height 400, top at -300 and window height 800 give min(100, 800) -
            // max(-300, 0) = 100, which is under 120, so false.
            return Math.Min(b.Bottom, win.ActualHeight) - Math.Max(b.Top, 0) >= ActualHeight * 0.3;
        }
        catch (InvalidOperationException) { return false; }
    }

    void Restart(double ms)
    {
        // Stopping first makes the new interval count from now, not from the previous start.
        _tick.Stop();
        _tick.Interval = TimeSpan.FromMilliseconds(ms);
        _tick.Start();
    }

    /// <summary>
    /// Four states. Typing takes 110 to 220 ms per unit and 280 ms for a space. When typing
    /// finishes, it pauses 2400 ms. Erasing takes 45 ms per unit with Backspace lit. When the line
    /// is empty, it waits 500 ms and types again.
    /// </summary>
    void Tick()
    {
        // Once the user has taken over, the tick shuts itself off instead of running.
        if (!_demo) { _tick.Stop(); return; }
        if (!Visible()) { Restart(500); return; } // off-screen: wait, do not spin
        var steps = DemoSteps(_layout);
        if (_typing && _count < steps.Count)
        {
            var s = steps[_count++];
            // _units is rebuilt from the step prefix, so the screen always matches _count.
            _units = steps.Take(_count).Select(x => x.Unit).ToList();
            _lit = s.Code; _litShift = s.ShiftCode;
            Restart(s.Unit == " " ? 280 : 110 + _rnd.NextDouble() * 110);
        }
        else if (_typing) { _typing = false; _lit = _litShift = null; Restart(2400); }
        else if (_count > 0)
        {
            _count--;
            _units = steps.Take(_count).Select(x => x.Unit).ToList();
            _lit = "Backspace"; _litShift = null;
            Restart(45);
        }
        else { _typing = true; _lit = _litShift = null; Restart(500); }
        Draw();
    }

    void Flash(string code)
    {
        _lit = code; _litShift = null;
        // Restarting means every press gets the full 160 ms, even in a fast run.
        _flash.Stop();
        _flash.Start();
    }

    /// Any press takes over from the demo: clear the offered letters, tap away.
    void Press(string code, bool shift, string typed = null)
    {
        var wasDemo = _demo;
        if (code == "Backspace")
        {
            if (wasDemo) _units.Clear();
            else if (_units.Count > 0) _units.RemoveAt(_units.Count - 1);
        }
        else
        {
            var u = typed ?? GT.Core.Learn.LearnKeys.UnitFor(_layout, code, shift);
            // A key with no unit on this layout returns before leaving demo mode or touching any
            // timer.
            if (string.IsNullOrEmpty(u)) return;
            if (wasDemo) _units = new() { u }; else { _units.Add(u); if (_units.Count > MaxUnits) _units.RemoveAt(0); }
        }
        _demo = false;
        _tick.Stop();
        // Restarting the idle timer makes the ten seconds count from the last press.
        _idle.Stop(); _idle.Start();
        Flash(code);
        Draw();
    }

    void OnKeyDown(object sender, KeyEventArgs e)
    {
        // Keys pressed with Alt arrive as Key.System, with the real key in SystemKey.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        // The held Shift is tracked before the visibility test, so the keyboard's shift state
        // stays correct while scrolled away.
        if (key is Key.LeftShift or Key.RightShift)
        {
            _shiftHeld = true;
            Draw();
        }
        if (!Visible()) return;
        var mods = Keyboard.Modifiers;
        // Shortcuts and typing in text fields are left alone.
        if ((mods & (ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Windows)) != 0 ||
            e.OriginalSource is TextBox or PasswordBox) return;
        // Any non-Backspace code comes from MainWindow.Current.Keys.LastCode. Without a window it
        // is empty, and the label check below rejects it.
        var code = key == Key.Back ? "Backspace" : MainWindow.Current?.Keys.LastCode ?? "";
        var labels = GT.Core.Learn.LearnKeys.KeyLabels(_layout);
        // Only Backspace, Space and keys with labels on this layout are handled. Other keys keep
        // flowing to the rest of the window.
        if (code != "Backspace" && code != "Space" && !labels.ContainsKey(code)) return;
        e.Handled = true;
        var shift = (mods & ModifierKeys.Shift) != 0;
        // CapsLock only matters on English: on a letter key it inverts Shift.
        string typed = null;
        if (_layout == "qwerty" && code.StartsWith("Key", StringComparison.Ordinal) &&
            Keyboard.IsKeyToggled(Key.Capital))
            typed = GT.Core.Learn.LearnKeys.UnitFor(_layout, code, !shift);
        Press(code, shift, typed);
    }

    void OnKeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key is Key.LeftShift or Key.RightShift)
        {
            _shiftHeld = false;
            Draw();
        }
    }

    /// <summary>
    /// A key-up can be lost while another window has focus, so deactivation clears the held Shift.
    /// </summary>
    void OnBlur(object sender, EventArgs e)
    {
        _shiftHeld = false;
        Draw();
    }

    /// <summary>
    /// Tapping either on-screen Shift toggles the shift lock instead of typing.
    /// </summary>
    static readonly HashSet<string> Shifts = new() { "ShiftLeft", "ShiftRight" };
    /// <summary>
    /// Tapping one of these keys does nothing.
    /// </summary>
    static readonly HashSet<string> Dead = new() { "Tab", "CapsLock", "Enter", "ControlLeft", "ControlRight", "AltLeft", "AltRight" };

    void Tap(string code)
    {
        if (Shifts.Contains(code)) { _shiftLock = !_shiftLock; Draw(); return; }
        if (Dead.Contains(code)) return;
        // The tap uses the on-screen shift lock, not the physical Shift state.
        Press(code, _shiftLock);
        // One tap is one shifted letter, not a latch that silently shifts the rest.
        if (code != "Backspace") { _shiftLock = false; Draw(); }
    }

    /// <summary>
    /// Switching layout always restarts the demo from an empty line after 400 ms and drops any
    /// shift lock or highlight.
    /// </summary>
    void PickLayout(string id)
    {
        _layout = id;
        _demo = true;
        _units = new();
        _count = 0;
        _typing = true;
        _lit = _litShift = null;
        _shiftLock = false;
        _idle.Stop();
        Restart(400);
        Draw();
    }

    /// <summary>
    /// Rebuilds the keyboard and every chip on each call, so no state survives in the widgets
    /// themselves.
    /// </summary>
    void Draw()
    {
        _mode.Text = $"{DemoLayouts.First(l => l.Id == _layout).Name} · {(_demo ? L.T("Live", "लाइव") : L.T("Free type", "खुद टाइप करें"))}".ToUpperInvariant();
        _hint.Text = (_demo ? L.T("Demo", "डेमो") : L.T("Type anything", "कुछ भी टाइप करें")).ToUpperInvariant();
        // The caption is the one place Hindi text joins the Latin mode name, so let
        // it render in the Hindi font rather than falling through to the sans-serif.
        if (L.Hi) _mode.FontFamily = _hint.FontFamily = Ui.F("Hindi");
        var buffer = string.Join("", _units);
        // The Remington and Kruti Dev engines both pass the buffer through the Remington renderer.
        // Other layouts show the raw code points.
        _text.Text = KeyboardEngine.For(_layout).Kind is EngineKind.Remington or EngineKind.KrutiDev ? KeyboardEngine.Remington.Render(buffer) : buffer;

        // Shifted labels show while Shift is held, locked, or needed by the current demo key.
        var mods = _shiftHeld || _shiftLock || _litShift != null;
        var lockedShifts = new List<string>();
        if (_shiftLock) { lockedShifts.Add("ShiftLeft"); lockedShifts.Add("ShiftRight"); }
        var kbd = LearnWidgets.Keyboard(_layout, _lit, _litShift, mods: mods, onTap: Tap, locked: lockedShifts);
        // The layout fills the frameless box.
        if (kbd is Border bd) { bd.CornerRadius = new(0); bd.BorderThickness = new(0); bd.Padding = new(14); }
        _keys.Content = kbd;

        _chips.Children.Clear();
        foreach (var (id, name) in DemoLayouts)
        {
            var on = id == _layout;
            var chip = new Border
            {
                CornerRadius = new(999), BorderThickness = new(2), Padding = new(16, 8, 16, 8), Margin = new(4),
                BorderBrush = Ui.B(on ? "InkStrong" : "Line"), Background = Ui.B(on ? "InkStrong" : "Surface"),
                Cursor = Cursors.Hand,
                Child = Ui.Text(name, 14, FontWeights.Black, on ? "Bg" : "Ink")
            };
            // Each chip captures its own id from the loop variable.
            chip.MouseLeftButtonUp += (s, e) => PickLayout(id);
            _chips.Children.Add(chip);
        }
    }
}
