/*
 * Builds the WPF screen every typing game runs on, and turns key presses into judged moves on a
 * StageCore. Keys caught by OnKey are filtered, mapped to a key id by PressedKeyId and passed to
 * Press, which asks the core to judge the press and reacts to the resulting StageEvent with a
 * beep, a red flash or Finish. Render rebuilds the clock, countdown lights, text area and hints
 * from the core's rows and cursor after each change, while a 100 ms tick keeps the clock and the
 * optional road moving. Shared state is the clock start (_start), the flashed wanted key (_wrong),
 * the countdown number (_count) and, during a finish hold, the raw and penalised finish times
 * (_rawMs, _doneMs).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GT.Core.Games;
using GT.Core.Learn;
using GT.Core.Services;
using GT.Core.Text;
using GT.Windows.Views.Learn;
using Cursor = GT.Core.Games.Cursor;

namespace GT.Windows.Views.Games
{
    /// <summary>
    /// The standard game stage every typing game shares - a header with quit / restart, the running
    /// clock, and the central area the per-game layout fills: Text (one scrolling line),
    /// Letters (key caps), Stack (masked lines around the wanted one).
    /// </summary>
    public class GameStageView : UserControl
    {
        private readonly StageOptions _o;
        public StageCore Core => _core;
        private readonly StageCore _core;
        /// <summary>
        /// Started at construction; every time in the class is read from it, and _start is the
        /// reading at which the run began.
        /// </summary>
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        /// <summary>
        /// Any keyboard other than "qwerty" switches the typed text to the Hindi font family.
        /// </summary>
        private readonly bool _hindi;

        /// <summary>
        /// Upper bound in ms on the penalty part of the finish hold, so a large penalty never
        /// stretches the wait past 4000 ms plus FinishHoldMs.
        /// </summary>
        private const int PenaltyWait = 4000;
        /// <summary>
        /// Null until the first judged press, or until a countdown reaches zero; OnTick, TickNow
        /// and RenderClock all treat null as not started.
        /// </summary>
        private double? _start;
        /// <summary>
        /// The wanted character of the latest miss; while non-null the current unit is drawn red
        /// and the "Press" hint shows. _wrongTimer clears it after 600 ms, and a Wrong or accepted
        /// press clears it at once.
        /// </summary>
        private string _wrong;
        /// <summary>
        /// Number shown by the start lights; null hides them, 0 shows "Go!".
        /// </summary>
        private int? _count;
        /// <summary>
        /// Penalised finish time in ms, set only when Finish starts a hold; its presence keeps the
        /// tick running after the core has ended.
        /// </summary>
        private double? _doneMs;
        /// <summary>
        /// Finish time in ms without penalty; the gap up to _doneMs is the penalty the clock and
        /// road play out.
        /// </summary>
        private double _rawMs;

        private readonly DispatcherTimer _wrongTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(600) };
        /// <summary>
        /// Runs every 100 ms; Finish drops it to 33 ms during a hold so the clock and road move
        /// smoothly.
        /// </summary>
        private readonly DispatcherTimer _tick = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
        /// <summary>
        /// Made only when a countdown or hold starts, which is why Stop reaches them through ?.
        /// </summary>
        private DispatcherTimer _countTimer, _holdTimer;
        private readonly TextBlock _clockText = new TextBlock { FontSize = 15, FontWeight = FontWeights.Black, VerticalAlignment = VerticalAlignment.Center };
        private readonly ContentControl _text = new ContentControl { HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch };
        private readonly StackPanel _hints = new StackPanel { Margin = new Thickness(0, 24, 0, 0), MinHeight = 40 };
        private readonly Grid _roadHost = new Grid { Margin = new Thickness(0, 0, 0, 24), MaxWidth = 1024 };
        private readonly ContentControl _lights = new ContentControl { IsHitTestVisible = false };
        /// <summary>
        /// The negative bottom margin pushes the badge down over the lower edge of the road.
        /// </summary>
        private readonly ContentControl _finishBadge = new ContentControl { IsHitTestVisible = false, VerticalAlignment = VerticalAlignment.Bottom, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, -14) };

        public GameStageView(StageOptions o)
        {
            _o = o;
            // The core holds the rows, cursor, presses and end state that every judge and render
            // step reads.
            _core = new StageCore(o.Keyboard, o.Rows, o.Free, o.TimeSec) { More = o.More };
            _hindi = o.Keyboard != "qwerty";
            // With a countdown, _count starts at CountdownFrom so the first Render already shows
            // the lights.
            _count = o.Countdown ? (int?)o.CountdownFrom : null;
            Background = Ui.B("Bg");
            // Needed so Loaded can give the control keyboard focus and OnKey receives the keys.
            Focusable = true;
            FocusVisualStyle = null;

            var root = new DockPanel();
            var bar = new DockPanel { LastChildFill = true };

            // The header strip: a bordered, padded bar holding close, title and clock.
            var strip = new Border { BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(0, 0, 0, 2), Padding = new Thickness(16, 8, 16, 8), Child = bar };
            DockPanel.SetDock(strip, Dock.Top);
            root.Children.Add(strip);

            // Focusable is off so a click does not move keyboard focus onto the button.
            var close = new Button
            {
                Style = Ui.S("BtnGhost"),
                Content = P.Icon("✕", 18, "Muted"),
                ToolTip = L.T("Close the game", "गेम बंद करें"),
                Padding = new Thickness(8),
                Focusable = false,
            };
            // Quit stops every timer before handing control back through OnQuit.
            close.Click += (s, e) => Quit();
            DockPanel.SetDock(close, Dock.Left);
            bar.Children.Add(close);

            // The optional header extra, then the running clock in its own pill.
            var right = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            if (o.HeaderExtra != null) right.Children.Add(o.HeaderExtra);
            var clockPill = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            clockPill.Children.Add(P.M(P.Icon("⏱", 14, "InkStrong"), 0, 0, 6, 0));
            _clockText.Foreground = Ui.B("InkStrong");
            clockPill.Children.Add(_clockText);
            // A corner radius of 999 rounds the border into a pill at any height.
            right.Children.Add(new Border { BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(2), CornerRadius = new CornerRadius(999), Padding = new Thickness(12, 4, 12, 4), Child = clockPill, VerticalAlignment = VerticalAlignment.Center });
            var reset = new Button
            {
                Style = Ui.S("BtnGhost"),
                Content = P.Icon("↻", 18, "Muted"),
                Padding = new Thickness(8),
                Focusable = false,
                ToolTip = o.Free ? L.T("Start again (Esc)", "फिर से शुरू (Esc)") : L.T("Start again (Tab, Enter or Esc)", "फिर से शुरू (Tab, Enter या Esc)"),
            };
            reset.Click += (s, e) => Restart();
            right.Children.Add(reset);
            DockPanel.SetDock(right, Dock.Right);
            bar.Children.Add(right);

            // Each game's name sits mid-header, between the buttons.
            var label = Ui.Text(o.Title.ToUpperInvariant(), 13, FontWeights.ExtraBold, "Muted");
            label.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            label.VerticalAlignment = VerticalAlignment.Center;
            label.TextTrimming = TextTrimming.CharacterEllipsis;
            bar.Children.Add(label);

            var stage = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(16, 0, 16, 0) };
            // With a road, lights and badge share the road's Grid cell and so sit over it; without
            // one, the lights stand above the text.
            if (o.Road != null)
            {
                _roadHost.Children.Add(o.Road.View);
                _lights.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                _lights.VerticalAlignment = VerticalAlignment.Center;
                _roadHost.Children.Add(_lights);
                _roadHost.Children.Add(_finishBadge);
                stage.Children.Add(_roadHost);
            }
            else
            {
                _lights.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                stage.Children.Add(_lights);
            }
            stage.Children.Add(_text);
            stage.Children.Add(_hints);
            root.Children.Add(stage);
            Content = root;

            // One-shot: the flash ends 600 ms after the latest miss and the stage redraws without
            // the red.
            _wrongTimer.Tick += (s, e) => { _wrongTimer.Stop(); _wrong = null; Render(); };
            _tick.Tick += (s, e) => OnTick();
            // PreviewKeyDown sees keys on the tunnelling pass, before any child element does.
            PreviewKeyDown += OnKey;
            // The clock tick and countdown start only once the view is loaded, and focus is taken
            // here so typing works at once.
            Loaded += (s, e) =>
            {
                _tick.Start();
                Keyboard.Focus(this);
                if (o.Countdown) StartCountdown();
            };
            // Stops all timers so none fires into a view that has left the tree.
            Unloaded += (s, e) => Stop();
            // The first render shows the stage before any key or tick.
            Render();
        }

        private double Now => _clock.Elapsed.TotalMilliseconds;

        /// <summary>
        /// Shared by Quit, Restart, Finish and Unloaded; the null checks cover timers never
        /// created.
        /// </summary>
        private void Stop() { _tick.Stop(); _wrongTimer.Stop(); _countTimer?.Stop(); _holdTimer?.Stop(); }

        private void Quit() { Stop(); _o.OnQuit(); }
        private void Restart() { Stop(); _o.OnRestart(); }

        private static void Beep(double f, double d, double v = 0.04) { LearnWidgets.Beep(f, d, v); }

        /// <summary>
        /// The tick lambda captures n and lowers it once a second. With CountdownFrom 5 the lights
        /// show 5, then 4, 3, 2, 1 with a low beep from 3 down, and on the fifth tick the clock
        /// starts with a high beep.
        /// </summary>
        private void StartCountdown()
        {
            int n = _o.CountdownFrom;
            // A countdown starting at 3 or below beeps on its first number too.
            if (n <= 3) Beep(440, 0.12);
            _countTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _countTimer.Tick += (s, e) =>
            {
                n--;
                if (n > 0)
                {
                    _count = n;
                    if (n <= 3) Beep(440, 0.12);
                    Render();
                    return;
                }
                _countTimer.Stop();
                _count = 0;
                Beep(880, 0.25);
                // The clock starts here rather than at the first key; presses before this point
                // are dropped by OnKey and Press.
                _start = Now;
                _o.OnStart?.Invoke();
                Render();
                // "Go!" stays up for 700 ms, then _count goes null and the lights disappear.
                var off = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(700) };
                off.Tick += (s2, e2) => { off.Stop(); _count = null; Render(); };
                off.Start();
            };
            _countTimer.Start();
        }

        /// <summary>
        /// Reuses the core's result if it has already finished, otherwise asks it to finish at the
        /// given ms; a null result leaves the stage as it is.
        /// </summary>
        private void Finish(double at)
        {
            var d = _core.Done ?? _core.Finish(at);
            if (d == null) return;
            // A hold runs only for untimed runs with FinishHoldMs set and an end time in the core;
            // the clock then counts on through the penalty before OnDone.
            if (_o.FinishHoldMs > 0 && !_o.TimeSec.HasValue && _core.EndAt.HasValue)
            {
                _rawMs = d.Seconds * 1000;
                _doneMs = d.FinishMs;
                _tick.Interval = TimeSpan.FromMilliseconds(33);
                // The hold is the penalty, capped at PenaltyWait, plus FinishHoldMs. Raw 42300 ms,
                // FinishMs 45300 and hold 1500 give 3000 + 1500 = 4500 ms; a 6000 ms penalty is
                // capped, giving 4000 + 1500 = 5500 ms.
                var iv = Math.Min(d.FinishMs - d.Seconds * 1000, PenaltyWait) + _o.FinishHoldMs;
                _holdTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(iv) };
                _holdTimer.Tick += (s, e) => { _holdTimer.Stop(); Stop(); _o.OnDone(d); };
                _holdTimer.Start();
                Render();
            }
            else
            {
                // Without a hold the result is reported at once.
                Stop();
                _o.OnDone(d);
            }
        }

        private void OnTick()
        {
            // Does nothing before the start, or after the end unless a finish hold is playing out.
            if (!_start.HasValue || (_core.Ended && !_doneMs.HasValue)) return;
            // A timed run ends the moment its time runs out.
            var sec = (Now - _start.Value) / 1000.0;
            // Finishes at exactly the time limit rather than the tick's later reading, so a late
            // tick never adds time.
            if (_o.TimeSec.HasValue && _o.TimeSec.Value - sec <= 0) { Finish(_o.TimeSec.Value * 1000); return; }
            RenderClock();
            _o.Road?.Tick(TickNow());
        }

        /// <summary>
        /// The press code for a key. A number-pad press is judged by the character its digit types on
        /// the game's keyboard; every other key by its code.
        /// </summary>
        private string PressedKeyId(string code, Key key, bool shift)
        {
            // Number-pad digits are looked up as the digit text on the game's layout; "hindi" is
            // used only for the mangal-inscript keyboard, and every other keyboard uses "english".
            if (key >= Key.NumPad0 && key <= Key.NumPad9)
            {
                var k = LearnKeys.KeyFor(((int)key - (int)Key.NumPad0).ToString(), _o.Keyboard == "mangal-inscript" ? "hindi" : "english");
                // If the digit has no key on that layout, the press falls back to its own code.
                if (k.HasValue) return LearnKeys.KeyId(k.Value.Item1, k.Value.Item2);
            }
            return LearnKeys.KeyId(code, shift);
        }

        private void OnKey(object sender, KeyEventArgs e)
        {
            var mods = Keyboard.Modifiers;
            // With Alt held WPF reports Key.System and puts the real key in SystemKey.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            var ctrl = (mods & ModifierKeys.Control) != 0;
            var alt = (mods & ModifierKeys.Alt) != 0;
            // Marked handled before any return, so every key stops here and none goes on to
            // default handling.
            e.Handled = true;
            // Checked before the modifier filter, so Ctrl+Backspace reaches Erase with ctrl set; a
            // render follows only when something was erased.
            if (_o.Free && key == Key.Back && !_core.Ended)
            {
                if (_core.Erase(ctrl)) Render();
                return;
            }
            // After the end, or with Ctrl, Alt or Windows held, no key does anything.
            if (_core.Ended || ctrl || alt || (mods & ModifierKeys.Windows) != 0) return;
            // Esc, or outside the free drills a fresh Tab/Enter, starts the game again.
            if (key == Key.Escape || (!_o.Free && !e.IsRepeat && (key == Key.Tab || key == Key.Return)))
            { Restart(); return; }
            // Modifiers and control keys are not typed.
            if (key == Key.LeftShift || key == Key.RightShift || key == Key.LeftCtrl || key == Key.RightCtrl
                || key == Key.LeftAlt || key == Key.RightAlt || key == Key.LWin || key == Key.RWin
                || key == Key.CapsLock || key == Key.Tab || key == Key.Return || key == Key.Back) return;
            // The key code comes from the main window's key tracker, not from the event.
            var code = MainWindow.Current.Keys.LastCode;
            var numpad = key >= Key.NumPad0 && key <= Key.NumPad9;
            // A number-pad key may go on without a code because PressedKeyId resolves it from the
            // Key value.
            if (string.IsNullOrEmpty(code) && !numpad) return;
            // Free drills drop any code not starting with one of the Types prefixes.
            if (_o.Free && !numpad && !Types.IsMatch(code)) return;
            // Free drills ignore auto-repeat, so holding a key types it once.
            if (_o.Free && e.IsRepeat) return;
            if (_o.Countdown && !_start.HasValue) return;
            // In free drills a Space code maps straight to "Space" with no shift; the space flag
            // is set whenever the id is "Space".
            var id = _o.Free && code == "Space" ? "Space" : PressedKeyId(code, key, (mods & ModifierKeys.Shift) != 0);
            Press(id, id == "Space");
        }

        /// <summary>
        /// Anchored only at the start, so any code beginning with a listed prefix passes, such as
        /// "KeyQ", "Digit5" or "BracketLeft".
        /// </summary>
        private static readonly Regex Types = new Regex("^(Key|Digit|Numpad|Space|Backquote|Minus|Equal|Bracket|Backslash|Semicolon|Quote|Comma|Period|Slash|Intl)");

        // Judges one press and updates the stage.
        public void Press(string got, bool space)
        {
            // Presses after the end, or with the cursor past the last row, are ignored.
            if (_core.Ended || _core.Cur.Row >= _core.Rows.Count) return;
            if (_o.Countdown && !_start.HasValue) return;
            var now = Now;
            // Without a countdown, the first judged press starts the clock and fires OnStart.
            if (!_start.HasValue) { _start = now; _o.OnStart?.Invoke(); }
            // Press time is the rounded ms since the start, the unit the core and Finish work in.
            var t = Js.Round(now - _start.Value);
            switch (_core.Key(got, space, t))
            {
                // None means nothing changed, so no redraw happens.
                case StageEvent.None: return;
                case StageEvent.Won:
                    // Timed runs get no chime; untimed ones play a second, higher note 110 ms
                    // after the first.
                    if (!_o.TimeSec.HasValue)
                    {
                        // A rising two-note chime for a finished text.
                        Beep(660, 0.10);
                        var chime = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(110) };
                        chime.Tick += (s, e) => { chime.Stop(); Beep(880, 0.16); };
                        chime.Start();
                    }
                    Finish(t); break;
                case StageEvent.Miss:
                // Both events flash the wanted character of the latest recorded press and play the
                // low error beep.
                case StageEvent.Mishit: Flash(_core.Presses[_core.Presses.Count - 1].Want); Beep(190, 0.08, 0.05); break;
                // Wrong clears any flash but still beeps.
                case StageEvent.Wrong: _wrong = null; Beep(190, 0.08, 0.05); break;
                default: _wrong = null; break;
            }
            Render();
        }

        // The character the next key should type on this row.
        public string WantedKey => Engine.WantedKey(_core.Rows, _core.Cur);

        /// <summary>
        /// Restarting the timer makes each new miss keep the flash up for a full 600 ms from that
        /// miss.
        /// </summary>
        private void Flash(string want)
        {
            _wrong = want;
            _wrongTimer.Stop();
            _wrongTimer.Start();
        }

        /// <summary>
        /// Builds the road's tick. Progress is the core's share until a finish hold, then moves
        /// from share to 1 as elapsed ms runs from _rawMs to _doneMs, and stays at 1 afterwards.
        /// </summary>
        private StageTick TickNow()
        {
            // Example: share 0.8, raw 40000, done 44000 and ms 42000 give 0.8 + 0.2 × (2000 /
            // 4000) = 0.9.
            var share = _core.Share();
            var ms = !_start.HasValue ? 0 : Math.Max(0, Now - _start.Value);
            if (_doneMs.HasValue && _core.Ended && _start.HasValue) ms = Math.Max(0, Now - _start.Value);
            // True only while a hold is still counting toward the penalised time; DoneMs is
            // withheld until then.
            var running = _doneMs.HasValue && ms < _doneMs.Value;
            var at = running
                ? share + (1 - share) * Math.Min(1, Math.Max(0, ms - _rawMs) / Math.Max(1, _doneMs.Value - _rawMs))
                : _doneMs.HasValue ? 1 : share;
            return new StageTick { Progress = at, Ms = ms, Started = _start.HasValue, DoneMs = running ? (double?)null : _doneMs };
        }

        private void RenderClock()
        {
            // Seconds shown: 0 before the start, the core's frozen result once ended without a
            // hold, otherwise the live reading.
            var sec = !_start.HasValue ? 0 : (_core.Ended && !_doneMs.HasValue ? (_core.Done?.Seconds ?? 0) * 1000 : Now - _start.Value) / 1000.0;
            if (_o.TimeSec.HasValue)
            {
                // A timed game prints the time left on its clock instead of the elapsed time.
                var left = !_start.HasValue ? _o.TimeSec.Value : Math.Max(0, (int)Math.Ceiling(_o.TimeSec.Value - sec));
                // Rounded up so a partial second still counts: a 60 s limit with 12.3 s gone shows
                // ceil(47.7) = 48 as "0:48", and before the start it shows "1:00".
                _clockText.Text = left / 60 + ":" + (left % 60).ToString("00");
            }
            else
            {
                // While a finish holds, the clock keeps running until the penalty time is reached...
                var rm = sec * 1000;
                var wait = _doneMs.HasValue && rm < _doneMs.Value;
                // During a hold the live time is shown until it passes the penalised finish, then
                // the clock freezes at _doneMs.
                _clockText.Text = Js.ToFixed(!_doneMs.HasValue || wait ? sec : _doneMs.Value / 1000, 1) + " s";
            }
            // ...and the badge on the road shows the penalty, then the final time.
            if (_o.Road != null && _doneMs.HasValue)
            {
                // The badge is rebuilt on every tick of the hold. Raw 42300 and done 45300 show
                // "+3.0 s" with the penalty wording until 45300 ms, then "Finish!" with 45.3 s.
                var raw = _start.HasValue ? Now - _start.Value : 0;
                var wait = raw < _doneMs.Value;
                _finishBadge.Content = new Border
                {
                    CornerRadius = new CornerRadius(999), BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(2, 2, 2, 4),
                    Background = Ui.B("Surface"), Padding = new Thickness(16, 4, 16, 4),
                    Child = P.Hi(Ui.Text(wait
                            ? "+" + Js.ToFixed((_doneMs.Value - _rawMs) / 1000, 1) + " s " + L.T("for letters left wrong", "गलत छोड़े अक्षरों के लिए")
                            : L.T("Finish!", "फ़िनिश!") + " " + Js.ToFixed(_doneMs.Value / 1000, 1) + " s",
                        14, FontWeights.Black, "InkStrong")),
                };
            }
        }

        /// <summary>
        /// Rebuilds the whole central area from the core's state on every call; it is called after
        /// each press, flash change, countdown step and finish.
        /// </summary>
        private void Render()
        {
            RenderClock();
            _o.Road?.Tick(TickNow());
            _lights.Content = _count.HasValue ? StartLights(_count.Value, _o.Road != null) : null;
            var rows = _core.Rows;
            var c = _core.Cur;
            var marks = _core.Marks();
            var wrong = _wrong != null;
            switch (_o.Layout)
            {
                // Only the first row is drawn as key caps; the null branch is taken when the row
                // list is empty, which keeps rows[0] from being read.
                case "letters": _text.Content = c.Row >= rows.Count && rows.Count <= 0 ? null : Letters(rows[0], c, wrong); break;
                // Item1 of the marks is the set of "row:unit" keys of missed units that RowText
                // colours red.
                case "stack": _text.Content = Stack(rows, c, wrong, marks?.Item1); break;
                default: _text.Content = LineView(rows, c, wrong, marks?.Item1); break;
            }
            _hints.Children.Clear();
            var want = Engine.WantedKey(rows, c);
            // The "Press" hint needs a flash, a wanted key and a game that is not a free drill.
            if (!_o.Free && wrong && want != null)
            {
                var tx = new TextBlock { FontFamily = Ui.F("Hindi"), FontSize = 14, FontWeight = FontWeights.ExtraBold, Foreground = Ui.B("RedDark"), HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
                var nm = LearnKeys.KeyName(_o.Keyboard, want);
                tx.Inlines.Add(L.T("Press", "दबाएं") + ": ");
                tx.Inlines.Add(new Run(nm) { Foreground = Ui.B("InkStrong") });
                _hints.Children.Add(tx);
            }
            // The start hint shows only before the first key, without a flash or a countdown,
            // since a countdown starts the clock itself.
            if (!_start.HasValue && !wrong && !_o.Countdown)
                _hints.Children.Add(P.Center(P.Hi(Ui.Text(
                    L.T("Start typing. The clock starts at the first key.", "टाइप करना शुरू करें। घड़ी पहले बटन से चलेगी।"), 14, FontWeights.Bold, "Muted", true))));
            // The Tab/Enter tip is shown only where OnKey restarts on those keys.
            if (!_o.Free)
            {
                var tip = new WrapPanel { HorizontalAlignment = System.Windows.HorizontalAlignment.Center, Margin = new Thickness(0, 8, 0, 0) };
                tip.Children.Add(Ui.Text(L.T("Lost your rhythm? Press", "लय बिगड़ गई? दबाएं") + " ", 12, FontWeights.Bold, "Muted"));
                tip.Children.Add(LearnWidgets.Kbd("Tab"));
                tip.Children.Add(Ui.Text(" " + L.T("or", "या") + " ", 12, FontWeights.Bold, "Muted"));
                tip.Children.Add(LearnWidgets.Kbd("Enter"));
                tip.Children.Add(Ui.Text(" " + L.T("to start again", "फिर से शुरू करने के लिए"), 12, FontWeights.Bold, "Muted"));
                foreach (UIElement ch in tip.Children) ((FrameworkElement)ch).VerticalAlignment = VerticalAlignment.Center;
                _hints.Children.Add(tip);
            }
        }

        // The colours of a tagged line and of its category chip.
        private static readonly Dictionary<string, (string, string, string, string)> Tone = new Dictionary<string, (string, string, string, string)>
        { ["keys"] = ("InkStrong", "Orange", "YellowSoft", "InkStrong"), ["syn"] = ("Blue", "Blue", "BlueSoft", "BlueDark"), ["paryay"] = ("Blue", "Blue", "BlueSoft", "BlueDark"), ["ant"] = ("Purple", "Purple", "Surface2", "Purple"), ["vilom"] = ("Purple", "Purple", "Surface2", "Purple") };

        // A solid underline in the given brush, drawn 6 px from the text.
        private static TextDecorationCollection Underline(string brush, double thickness = 4)
            => new TextDecorationCollection
            {
                new TextDecoration(TextDecorationLocation.Underline, new System.Windows.Media.Pen(Ui.B(brush), thickness), 6, TextDecorationUnit.Pixel, TextDecorationUnit.Pixel),
            };

        // The colored marks on each character of one line, shared by the stacked lines and the scrolling strip.
        private static List<Inline> RowText(Row row, int ri, Cursor c, bool wrong, HashSet<string> bad, Action<Inline> nowRef = null)
        {
            var tone = row.Tag != null && Tone.TryGetValue(row.Tag, out var tt) ? tt.Item1 : "Muted";
            var nodes = new List<Inline>();
            for (var ci = 0; ci < row.Units.Count; ci++)
            {
                var u = row.Units[ci];
                var state = ri < c.Row || (ri == c.Row && ci < c.Unit) ? "done"
                    : ri == c.Row && ci == c.Unit ? "now" : "todo";
                var isSpace = u.Text == " ";
                var isLast = isSpace && ci == row.Units.Count - 1;
                // Missed units are looked up by the same "row:unit" key format the marks set uses.
                var missed = bad != null && bad.Contains(ri + ":" + ci);
                // The current unit is drawn wrong while a flash is up, or when it has already been
                // missed.
                var isWrong = wrong && state == "now" || state == "now" && missed;
                Brush fg; Brush bg = null; TextDecorationCollection deco = null;
                if (state == "done" && missed) { fg = Ui.B("RedDark"); bg = Ui.B("RedSoft"); deco = Underline("Red"); }
                else if (state == "done") fg = Ui.B("GreenDark");
                else if (state == "now") { if (isWrong) { fg = Ui.B("RedDark"); bg = Ui.B("RedSoft"); } else { fg = Ui.B("InkStrong"); bg = Ui.B("YellowSoft"); deco = Underline("YellowDark"); } }
                else fg = Ui.B(tone);
                // A space has no glyph to colour, so a missed space gets a translucent red fill
                // instead.
                if (isSpace && missed && state == "done") bg = new SolidColorBrush(Color.FromArgb(0xB3, 0xFF, 0x4B, 0x4B));
                Inline node;
                // A space ending its row becomes a 32 px box, so it shows as a gap with the cursor
                // marker when current.
                if (isLast)
                {
                    var box = new Border { Width = 32, Height = 1, Background = bg ?? Brushes.Transparent };
                    if (state == "now" && !isWrong) box = new Border { Width = 32, Height = 34, Background = bg, BorderBrush = Ui.B("YellowDark"), BorderThickness = new Thickness(0, 0, 0, 4) };
                    else if (bg != null) box.Height = 34;
                    node = new InlineUIContainer(box) { BaselineAlignment = BaselineAlignment.Bottom };
                }
                else node = new Run(isSpace ? "\u00A0" : u.Text) { Foreground = fg, Background = bg, TextDecorations = deco };
                // Hands the current unit's inline back to the caller, which LineView uses to
                // scroll the strip.
                if (state == "now") nowRef?.Invoke(node);
                nodes.Add(node);
            }
            return nodes;
        }

        // The chip above a line: the word's category and the SSC-frequency star.
        private FrameworkElement Tags(Row row)
        {
            // A null tag is looked up as ""; an unknown tag leaves cat at its default, with a null
            // Item1.
            Vocab.Categories.TryGetValue(row.Tag ?? "", out var cat);
            // Returns null only when the row has neither a tag nor a hint; callers then add no
            // chip row.
            if (row.Tag == null && row.Hint == null) return null;
            var tags = new WrapPanel { HorizontalAlignment = System.Windows.HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 8) };
            if (cat.Item1 != null)
            {
                // Tags without a Tone entry fall back to the Primary colours.
                var ts = Tone.TryGetValue(row.Tag, out var t) ? t : ("", "Primary", "PrimarySoft", "PrimaryDark");
                tags.Children.Add(P.M(Ui.Chip(L.T(cat.Item1, cat.Item2), ts.Item4, ts.Item3, ts.Item2), 0, 0, 8, 0));
            }
            if (row.Top == true)
                tags.Children.Add(P.M(Ui.Chip("★ " + L.T("Most asked in SSC", "SSC में सबसे ज़्यादा पूछा गया"), "YellowDark", "YellowSoft", "Yellow"), 0, 0, 8, 0));
            if (row.Hint != null)
            {
                var h = P.Hi(Ui.Text(row.Hint, 14, FontWeights.Bold, "Muted"));
                h.VerticalAlignment = VerticalAlignment.Center;
                tags.Children.Add(h);
            }
            foreach (UIElement ch in tags.Children) ((FrameworkElement)ch).VerticalAlignment = VerticalAlignment.Center;
            return tags;
        }

        // Each unit of the line is one key cap
        private FrameworkElement Letters(Row row, Cursor c, bool wrong)
        {
            // Each unit becomes one cap; the whole row counts as done once the cursor has left row
            // 0.
            var flow = new WrapPanel { HorizontalAlignment = System.Windows.HorizontalAlignment.Center, MaxWidth = 896 };
            for (var i = 0; i < row.Units.Count; i++)
            {
                var state = c.Row > 0 || i < c.Unit ? "done" : i == c.Unit ? "now" : "todo";
                var border = state == "done" ? "Green" : state == "now" ? (wrong ? "Red" : "YellowDark") : "Line";
                var back = state == "done" ? "GreenSoft" : state == "now" ? (wrong ? "RedSoft" : "Yellow") : "Surface";
                var fore = state == "done" ? "GreenDark" : state == "now" ? (wrong ? "RedDark" : "InkStrong") : "Muted";
                var tx = Ui.Text(row.Units[i].Text, 30, FontWeights.Black, fore);
                if (_hindi) tx.FontFamily = Ui.F("Hindi");
                tx.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                tx.VerticalAlignment = VerticalAlignment.Center;
                var cap = new Border
                {
                    Child = tx,
                    MinWidth = 56, Height = 56, Padding = new Thickness(8, 0, 8, 0),
                    CornerRadius = new CornerRadius(12), BorderThickness = new Thickness(2, 2, 2, 4),
                    BorderBrush = Ui.B(border), Background = Ui.B(back), Margin = new Thickness(4),
                };
                // The current cap grows by 10% about its centre, except while it is flashing red.
                if (state == "now" && !wrong)
                {
                    cap.RenderTransformOrigin = new Point(0.5, 0.5);
                    cap.RenderTransform = new ScaleTransform(1.1, 1.1);
                }
                flow.Children.Add(cap);
            }
            return flow;
        }

        // One line of marked units.
        private TextBlock RowBlock(Row row, int ri, Cursor c, bool wrong, HashSet<string> bad,
            double size, bool wrap)
        {
            // Line height is 1.6 times the font size; unwrapped lines are cut with an ellipsis
            // instead of spilling.
            var block = new TextBlock
            {
                FontSize = size, FontWeight = FontWeights.Black, TextAlignment = TextAlignment.Center,
                TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap, LineHeight = size * 1.6,
            };
            if (_hindi) block.FontFamily = Ui.F("Hindi");
            block.Inlines.AddRange(RowText(row, ri, c, wrong, bad));
            if (!wrap) block.TextTrimming = TextTrimming.CharacterEllipsis;
            return block;
        }

        // The wanted line framed, the lines around it smaller
        private FrameworkElement Stack(List<Row> rows, Cursor c, bool wrong, HashSet<string> bad)
        {
            // Shows the previous line dimmed at 20 px, the current line framed at 30 px with its
            // tag chip, and the next line at 20 px.
            var col = new StackPanel { MaxWidth = 896 };
            var prev = c.Row > 0 && c.Row - 1 < rows.Count ? rows[c.Row - 1] : null;
            var now = c.Row < rows.Count ? rows[c.Row] : null;
            var next = c.Row + 1 < rows.Count ? rows[c.Row + 1] : null;
            // The line above keeps its miss marks, but never the flash, which belongs only to the
            // current line.
            var above = prev != null ? RowBlock(prev, c.Row - 1, c, false, bad, 20, false) : new TextBlock();
            // The 32 px minimum keeps the frame from jumping when there is no line above or below.
            above.Opacity = 0.6; above.MinHeight = 32;
            col.Children.Add(above);
            var inner = new StackPanel();
            if (now != null)
            {
                var tag = Tags(now);
                if (tag != null) inner.Children.Add(tag);
                inner.Children.Add(RowBlock(now, c.Row, c, wrong, bad, 30, true));
            }
            col.Children.Add(new Border
            {
                Background = Ui.B("Surface"), BorderBrush = Ui.B("Line"),
                BorderThickness = new Thickness(2, 2, 2, 4), CornerRadius = new CornerRadius(16),
                Padding = new Thickness(16, 20, 16, 20), Margin = new Thickness(0, 16, 0, 16),
                Child = inner,
            });
            // The next line has nothing typed yet, so no miss set is passed.
            var below = next != null ? RowBlock(next, c.Row + 1, c, false, null, 20, false) : new TextBlock();
            below.MinHeight = 32;
            col.Children.Add(below);
            return col;
        }

        // The previous, current and next few lines on one strip. The strip scrolls so the wanted
        // character stays at 30% of the stage from its left.
        private FrameworkElement LineView(List<Row> rows, Cursor c, bool wrong, HashSet<string> bad)
        {
            // The tag chip, or an empty Border in its place, sits above the strip.
            var col = new StackPanel { MaxWidth = 1024 };
            var now = c.Row < rows.Count ? rows[c.Row] : null;
            var tag = now != null ? Tags(now) : null;
            col.Children.Add(tag ?? (FrameworkElement)new Border());
            // The strip holds at most five lines: one before the cursor row and three after it.
            // With the cursor on row 4 it shows rows 3 to 7.
            var first = Math.Max(0, c.Row - 1);
            Inline nowInline = null;
            var strip = new TextBlock { FontSize = 30, FontWeight = FontWeights.Black, TextWrapping = TextWrapping.NoWrap };
            if (_hindi) strip.FontFamily = Ui.F("Hindi");
            for (var i = first; i < Math.Min(rows.Count, c.Row + 4); i++)
                strip.Inlines.AddRange(RowText(rows[i], i, c, wrong, bad, x => nowInline = x));
            // The fixed-height canvas clips the long unwrapped strip, so only the part around the
            // cursor shows.
            var area = new Canvas { Height = 48, ClipToBounds = true };
            area.Children.Add(strip);
            var titled = new Border
            {
                Background = Ui.B("Surface"), BorderBrush = Ui.B("Line"),
                BorderThickness = new Thickness(2, 2, 2, 4), CornerRadius = new CornerRadius(16),
                Padding = new Thickness(16, 24, 16, 24), Child = area,
            };
            // Shifts the strip left so the current character sits at 30% of the area's width,
            // never shifting it right. An area 1000 px wide with the character at x 650 sets the
            // left edge to -350, putting it at 300.
            void Place()
            {
                // Nothing moves until the area has a width and a current unit exists, which is not
                // the case past the last row.
                if (nowInline == null || area.ActualWidth <= 0) return;
                strip.UpdateLayout();
                var x = nowInline.ContentStart.GetCharacterRect(LogicalDirection.Forward).X;
                Canvas.SetLeft(strip, -Math.Max(0, x - area.ActualWidth * 0.30));
            }
            // Render makes a new strip each time, so Loaded fires for every render and SizeChanged
            // covers window resizes.
            area.SizeChanged += (s, e) => Place();
            strip.Loaded += (s, e) => Place();
            col.Children.Add(titled);
            return col;
        }

        // The countdown lights: red at 3, yellow at 2, green from 1 on. Over the road they sit in a dark
        // panel beside the count word; otherwise the word goes below them.
        private static FrameworkElement StartLights(int count, bool overlay)
        {
            // Index of the lit dot: 3 lights red, 2 yellow, 1 and 0 green; above 3 none is lit.
            var lit = count == 3 ? 0 : count == 2 ? 1 : count <= 1 ? 2 : -1;
            var defs = new[] { "Red", "Yellow", "Green" };
            var row = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            for (var x = 0; x < 3; x++)
            {
                // Unlit dots use one fixed colour; the lit dot takes its theme colour and gets a
                // glow.
                var color = x == lit ? ((SolidColorBrush)Ui.B(defs[x])).Color : (Color)ColorConverter.ConvertFromString("#4b5563");
                var dot = new System.Windows.Shapes.Ellipse
                {
                    Width = 44, Height = 44, Fill = new SolidColorBrush(color),
                    Stroke = new SolidColorBrush(Color.FromArgb(0x4D, 0, 0, 0)), StrokeThickness = 2,
                    Margin = new Thickness(x == 0 ? 0 : 12, 0, 0, 0),
                };
                if (x == lit) dot.Effect = new System.Windows.Media.Effects.DropShadowEffect { Color = color, BlurRadius = 18, ShadowDepth = 0, Opacity = 1 };
                row.Children.Add(dot);
            }
            var board = new Border { Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1f2937")), CornerRadius = new CornerRadius(999), Padding = new Thickness(16, 10, 16, 10), Child = row };
            // Above 3 the word is "Get ready", from 3 to 1 it is the number, and at 0 "Go!".
            var word = Ui.Text(count > 3 ? L.T("Get ready", "तैयार हो जाइए") : count > 0 ? count.ToString() : L.T("Go!", "चलो!"), overlay ? 36 : 48, FontWeights.Black, overlay ? "Surface" : "InkStrong");
            if (overlay) word.Foreground = Brushes.White;
            word.VerticalAlignment = VerticalAlignment.Center;
            word.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            // Over the road the lights and word sit side by side on a translucent black panel,
            // with white text so it reads over the road.
            if (overlay)
            {
                word.MinWidth = 72;
                word.Margin = new Thickness(16, 0, 0, 0);
                var both = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
                both.Children.Add(board);
                both.Children.Add(word);
                return new Border { Background = new SolidColorBrush(Color.FromArgb(0x8C, 0, 0, 0)), CornerRadius = new CornerRadius(16), Padding = new Thickness(20, 8, 20, 8), Child = both };
            }
            // Without a road the word goes centred under the lights.
            var stack = new StackPanel { Margin = new Thickness(0, 0, 0, 16) };
            board.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            stack.Children.Add(board);
            stack.Children.Add(P.M(word, 0, 8, 0, 0));
            return stack;
        }
    }
}
