/*
 * Hosts the play screen shared by the arcade typing games. It has a top bar with close, sound and
 * pause buttons, a HUD row with points, level and a progress bar, and a field area with stacked
 * hint, banner, countdown, pause and game-over layers. A subclass draws through Paint, advances
 * through Step and receives input through OnChar. The base drives these from the WPF per-frame
 * Rendering event, which it hooks on Loaded and unhooks in Stop. Every state change goes through
 * SetStatus, which also switches music, the pause button, the overlays and the wall clock:
 * Countdown leads into Run, and End moves to Over, shows the over sheet and later reports the wall
 * time through OnFinish. With a Hindi keyboard, input comes from key ids in PreviewKeyDown; with
 * any other keyboard it comes from the characters in PreviewTextInput.
 */
namespace GT.Windows.Views.Games
{
    using GT.Core.Text;
    using GT.Core.Typing;
    using GT.Windows.Views.Learn;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Threading;

    /// <summary>Play-screen shell shared by the arcade games.</summary>
    public abstract class ArcadePlay: UserControl
    {
        // Upper limit on a game's wall-clock time, in seconds.
        protected const double MaxWallSec = 3500;

        /// <summary>
        /// Read once per control. Its Bg colour, passed through Palette.Alpha, gives the
        /// translucent backdrops behind the countdown, pause card and over sheet.
        /// </summary>
        protected readonly Palette Pal = Palette.Read();
        protected readonly string Keyboard;
        /// <summary>
        /// Fixed at construction. It picks the input path: OnKeyDown sends key ids for Hindi, and
        /// OnTextInput sends characters for every other language.
        /// </summary>
        protected readonly bool Hindi;
        /// <summary>
        /// Kept for subclasses; nothing in this class reads or writes the list.
        /// </summary>
        protected readonly List<Fx> Effects = new List<Fx>();

        /// <summary>
        /// Starts at Load. Only SetStatus should change it, so that music, overlays and the pause
        /// button stay in step with the state. Load, None and Ready are the same enum value.
        /// </summary>
        protected ArcadePlay.Status State = ArcadePlay.Status.Load;
        /// <summary>
        /// Seconds on _frames at the previous frame. OnFrame subtracts it from the current time to
        /// get the step.
        /// </summary>
        private double _last;
        /// <summary>
        /// UTC time at which End ran. The Try again button waits 500 ms after it and the Enter key
        /// waits 1000 ms, so a keystroke or click meant for the game does not restart it.
        /// </summary>
        private DateTime _overAt;
        /// <summary>
        /// The drawing surface. Its Paint delegate forwards to the abstract Paint, and OnFrame
        /// invalidates it on every frame so it redraws.
        /// </summary>
        protected readonly DrawField Field = new DrawField();
        protected readonly Random Rnd = new Random();
        /// <summary>
        /// Game time. It starts on the first switch to Run and stops on Over. Pausing does not stop
        /// it, so paused time counts toward MaxWallSec and toward the value given to OnFinish.
        /// </summary>
        protected readonly Stopwatch Wall = new Stopwatch();
        /// <summary>
        /// Started when the control is built and never stopped. It gives the frame-step clock and
        /// NowMs in every state.
        /// </summary>
        private readonly Stopwatch _frames = Stopwatch.StartNew();
        /// <summary>
        /// Step length of the latest frame after clamping. Its 0.016 starting value is about one 60
        /// Hz frame and is what subclasses see before the first frame.
        /// </summary>
        protected double LastDt = 0.016;
        /// <summary>
        /// Stops Loaded from adding the Rendering and Deactivated handlers twice, and tells Stop
        /// whether there are handlers to remove.
        /// </summary>
        private bool _hooked;
        /// <summary>
        /// Holds FieldBox and _overLayer in the same cell. The over layer is added last, so the
        /// game-over sheet draws above the field and all its layers.
        /// </summary>
        private readonly Grid _body = new Grid();
        /// <summary>
        /// Right-hand HUD column. Its children are replaced through SetHudExtra.
        /// </summary>
        private readonly StackPanel _hudRight = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center
        };
        private readonly TextBlock _points = new TextBlock { FontSize = 20, FontWeight = FontWeights.Black, Foreground = Ui.B("InkStrong") };
        private readonly TextBlock _level = new TextBlock
        {
            FontSize = 18,
            FontWeight = FontWeights.Black,
            Foreground = Ui.B("Blue"),
            HorizontalAlignment = HorizontalAlignment.Right
        };
        /// <summary>
        /// Fill of the level progress bar. It is left-aligned over the grey track so it grows from
        /// the left, and SetHud sets its width.
        /// </summary>
        private readonly Border _levelFill = new Border
        {
            Background = Ui.B("Blue"),
            CornerRadius = new CornerRadius(4),
            HorizontalAlignment = HorizontalAlignment.Left,
            Width = 0
        };
        /// <summary>
        /// Each layer shows content only while its moment applies and is set back to null
        /// afterwards. The banner and hint layers take no hits, so clicks pass through them to the
        /// field.
        /// </summary>
        private readonly ContentControl _countLayer = new ContentControl();
        private readonly ContentControl _bannerLayer = new ContentControl { IsHitTestVisible = false };
        private readonly ContentControl _pauseLayer = new ContentControl();
        private readonly ContentControl _overLayer = new ContentControl();
        private readonly ContentControl _hintLayer = new ContentControl { IsHitTestVisible = false };
        /// <summary>
        /// Protected, so subclasses can add their own elements over the field.
        /// </summary>
        protected readonly Grid FieldBox = new Grid();
        private readonly string _title;
        private readonly Action _onQuit;
        private readonly Action _onRestart;
        private readonly Button _sound;
        private readonly Button _pauseBtn;
        /// <summary>
        /// The three timers are kept as fields so that Stop can halt them when the screen is left
        /// mid-countdown, mid-banner or before OnFinish fires.
        /// </summary>
        private DispatcherTimer _bannerTimer;
        private DispatcherTimer _endTimer;
        private DispatcherTimer _countTimer;
        /// <summary>
        /// Called at most once per game, from End's timer, with the wall-clock seconds. If it is
        /// null, the game ends without a callback.
        /// </summary>
        public Action<double> OnFinish;
        /// <summary>
        /// Set by ShowSheet when it is given a result. Enter restarts the game only while it is
        /// true.
        /// </summary>
        private bool _resultShown;
        /// <summary>
        /// IsRepeat of the latest keydown on the non-Hindi path. OnTextInput reads it to drop
        /// characters from held-down keys, because TextCompositionEventArgs has no repeat flag.
        /// </summary>
        private bool _repeat;

        /// <summary>
        /// Builds the whole visual tree once: a top bar and a HUD bar docked at the top, and the
        /// field body filling the rest. It does not start a game; the state stays at Load until
        /// Countdown or SetStatus moves it on.
        /// </summary>
        protected ArcadePlay(string title, string keyboard, Action onQuit, Action onRestart)
        {
            this._title = title;
            this.Keyboard = keyboard;
            this.Hindi = Practice.LanguageOf(keyboard) == "hindi";
            this._onQuit = onQuit;
            this._onRestart = onRestart;
            this.Background = Ui.B("Bg");
            // Focusable so Keyboard.Focus can land here and the Preview key events arrive. The
            // empty focus visual hides the dashed focus rectangle around the whole screen.
            this.Focusable = true;
            this.FocusVisualStyle = null;
            var outer = new DockPanel();
            var top = new DockPanel();
            var topBar = new Border
            {
                BorderBrush = Ui.B("Line"),
                BorderThickness = new Thickness(0, 0, 0, 2),
                Padding = new Thickness(12, 6, 12, 6),
                Child = top
            };
            DockPanel.SetDock(topBar, Dock.Top);
            outer.Children.Add(topBar);
            // Close goes through Quit, so frames, timers and music stop before the quit callback
            // runs.
            Button close = Ghost("✕", L.T("Close the game", "गेम बंद करें"), this.Quit);
            DockPanel.SetDock(close, Dock.Left);
            top.Children.Add(close);

            var tools = new StackPanel { Orientation = Orientation.Horizontal };
            // The icon reflects the current audio setting. The tip is empty so Ghost sets none,
            // and SoundTip then writes the tip that matches the state.
            this._sound = Ghost(ArcadeAudio.On() ? "🔊" : "🔇", "", this.ToggleSound);
            SoundTip();
            // Shares OnEscape with the Esc key, so the button toggles between pause and resume
            // just as Esc does.
            this._pauseBtn = Ghost("⏸", L.T("Pause (Esc)", "रोकें (Esc)"), this.OnEscape);
            tools.Children.Add(_sound);
            tools.Children.Add(_pauseBtn);
            DockPanel.SetDock(tools, Dock.Right);
            top.Children.Add(tools);
            // Added last, so it fills the space between the close button and the tools, centred.
            TextBlock name = Ui.Text(title.ToUpperInvariant(), 14, FontWeights.ExtraBold, "Muted");
            name.HorizontalAlignment = HorizontalAlignment.Center;
            name.VerticalAlignment = VerticalAlignment.Center;
            top.Children.Add(name);
            // Three columns: the two star columns share the spare width equally and the middle one
            // sizes to the 176-wide progress block, so the level bar stays centred whatever the
            // side columns hold.
            var hud = new Grid();
            hud.ColumnDefinitions.Add(new ColumnDefinition());
            hud.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            hud.ColumnDefinitions.Add(new ColumnDefinition());
            var pts = new StackPanel();
            pts.Children.Add(P.Hi(Ui.Text(L.T("POINTS", "अंक"), 10, FontWeights.ExtraBold, "Muted", true)));
            this._points.Text = "0";
            pts.Children.Add(this._points);
            hud.Children.Add(pts);
            var prog = new StackPanel { Width = 176, VerticalAlignment = VerticalAlignment.Center };
            var head = new DockPanel();
            TextBlock levelL = P.Hi(Ui.Text(L.T("LEVEL", "लेवल"), 10, FontWeights.ExtraBold, "Muted"));
            levelL.VerticalAlignment = VerticalAlignment.Bottom;
            DockPanel.SetDock(levelL, Dock.Left);
            head.Children.Add(levelL);
            this._level.Text = "1";
            head.Children.Add(this._level);
            prog.Children.Add(head);
            // The grey track and the fill share one grid cell, so the fill's width alone shows how
            // much progress has been made.
            var bar = new Grid { Height = 8, Margin = new Thickness(0, 4, 0, 0) };
            bar.Children.Add(new Border { Background = Ui.B("Line"), CornerRadius = new CornerRadius(4) });
            bar.Children.Add(this._levelFill);
            prog.Children.Add(bar);
            Grid.SetColumn(prog, 1);
            hud.Children.Add(prog);
            this._hudRight.HorizontalAlignment = HorizontalAlignment.Right;
            Grid.SetColumn(this._hudRight, 2);
            hud.Children.Add(this._hudRight);
            var hudBar = new Border
            {
                Background = Ui.B("Surface2"),
                BorderBrush = Ui.B("Line"),
                BorderThickness = new Thickness(0, 0, 0, 2),
                Padding = new Thickness(12, 6, 12, 6),
                Child = hud
            };
            DockPanel.SetDock(hudBar, Dock.Top);
            outer.Children.Add(hudBar);
            // The lambda forwards every render of Field to the subclass, with the field's current
            // width and height.
            this.Field.Paint = delegate (DrawingContext dc, double w, double h) { Paint(dc, w, h); };
            // Children are layered in the order they are added: Field at the bottom, then hint,
            // banner and countdown, with the pause layer on top.
            FieldBox.Children.Add(Field);
            FieldBox.Children.Add(_hintLayer);
            FieldBox.Children.Add(_bannerLayer);
            FieldBox.Children.Add(_countLayer);
            FieldBox.Children.Add(_pauseLayer);
            _body.Children.Add(FieldBox);
            _body.Children.Add(_overLayer);
            outer.Children.Add(_body);
            this.Content = outer;
            // Preview events reach this control before any child. Together with the non-focusable
            // buttons, this keeps every keystroke going to the game.
            this.PreviewKeyDown += OnKeyDown;
            this.PreviewTextInput += OnTextInput;
            // Loaded can fire again if the control is put back into the visual tree. Focus is
            // taken each time, while _hooked keeps the handlers from being added twice.
            this.Loaded += delegate
            {
                TakeFocus();
                if (!_hooked)
                {
                    _hooked = true;
                    CompositionTarget.Rendering += OnFrame;
                    // Pause when the main window loses focus.
                    Application.Current.MainWindow.Deactivated += OnDeactivated;
                }
            };
            // CompositionTarget.Rendering is a static event. Without Stop on Unloaded, the frame
            // handler would keep running and would keep this control alive.
            this.Unloaded += delegate { Stop(); };
        }

        private void TakeFocus()
        {
            // Fully qualified because the protected field Keyboard hides the
            // System.Windows.Input.Keyboard class inside this type.
            System.Windows.Input.Keyboard.Focus(this);
        }

        /// <summary>
        /// Builds a flat icon button that cannot take focus, so clicking it leaves keyboard focus
        /// on the game. An empty or null tip leaves the button without a tooltip.
        /// </summary>
        private static Button Ghost(string glyph, string tip, Action click)
        {
            Button b = new Button
            {
                Style = Ui.S("BtnGhost"),
                Content = P.Icon(glyph, 18, "Muted"),
                Padding = new Thickness(8),
                Focusable = false
            };
            if (!string.IsNullOrEmpty(tip))
            {
                b.ToolTip = tip;
            }
            b.Click += delegate { click(); };
            return b;
        }

        private void SoundTip()
        {
            // The tooltip states the current sound setting and what a click will do.
            this._sound.ToolTip = ArcadeAudio.On()
                ? L.T("Sound on. Click to switch it off", "आवाज़ चालू। बंद करने के लिए क्लिक करें")
                : L.T("Sound off. Click to switch it on", "आवाज़ बंद। चालू करने के लिए क्लिक करें");
        }

        private void ToggleSound()
        {
            // Reads the current setting, stores its opposite, then redraws the icon and tooltip to
            // match.
            bool on = !ArcadeAudio.On();
            ArcadeAudio.SetOn(on);
            this._sound.Content = P.Icon(on ? "🔊" : "🔇", 18, "Muted");
            SoundTip();
        }

        /// <summary>
        /// Replaces everything in the right HUD column. Null items are skipped, so callers can pass
        /// optional elements, and calling with no arguments empties the column.
        /// </summary>
        protected void SetHudExtra(params UIElement[] items)
        {
            this._hudRight.Children.Clear();
            foreach (UIElement e in items)
            {
                if (e != null)
                {
                    this._hudRight.Children.Add(e);
                }
            }
        }

        /// <summary>
        /// Shows points with Indian digit grouping and the level as a plain number. Progress is a
        /// fraction of the level done; keep it between 0 and 1 so the fill stays within the track.
        /// </summary>
        protected void SetHud(int points, int level, double progress)
        {
            this._points.Text = Grouped(points);
            this._level.Text = level.ToString();

            // The track has no width before its first layout.
            FrameworkElement track = (FrameworkElement)this._levelFill.Parent;
            // Uses the track's real width once it is known, otherwise the 176 given to the
            // progress block. Progress is scaled by 100 for Js.Round and divided back by 100
            // before the multiplication.
            this._levelFill.Width = Math.Max(0, track.ActualWidth > 0 ? track.ActualWidth : 176) * Js.Round(progress * 100) / 100;
        }

        public static string Grouped(int n)
        {
            // The en-IN culture groups the first three digits and then pairs, so 1234567 becomes
            // "12,34,567" and 999 stays "999".
            return n.ToString("#,##0", System.Globalization.CultureInfo.GetCultureInfo("en-IN"));
        }

        /// <summary>
        /// Builds a pill-shaped badge showing a flame and "×n", with label as its tooltip. The
        /// right margin of 8 spaces it from the next HUD item.
        /// </summary>
        protected static Border Flame(int n, string label)
        {
            TextBlock t = Ui.Text("🔥 ×" + n, 14, FontWeights.Black, "InkStrong");

            // Emoji fonts first so the flame renders.
            t.FontFamily = new FontFamily("Segoe UI Emoji, Segoe UI Symbol, " + Ui.F("Sans").Source);
            return new Border
            {
                Background = Ui.B("YellowSoft"),
                CornerRadius = new CornerRadius(999),
                Padding = new Thickness(8, 2, 8, 2),
                Margin = new Thickness(0, 0, 8, 0),
                Child = t,
                ToolTip = label,
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        /// <summary>
        /// Does nothing by default. OnKeyDown calls it once per Backspace or Delete press while
        /// running; held-key repeats are dropped.
        /// </summary>
        protected virtual void OnBackspace()
        {
        }

        /// <summary>
        /// Runs once per WPF render frame while hooked, in every state. Only Run advances the game,
        /// but the hint and the redraw happen every time, so a paused or finished field still
        /// paints.
        /// </summary>
        private void OnFrame(object sender, EventArgs e)
        {
            double now = this._frames.Elapsed.TotalSeconds;
            // Clamps the step to between 0 and 0.1 s. A 0.5 s stall becomes 0.1, so Step never
            // takes a huge jump. The first frame measures from construction, since _last starts at
            // 0, and is capped the same way.
            double dt = Math.Min(Math.Max(0, now - this._last), 0.1);
            this._last = now;
            this.LastDt = dt;
            if (this.State == ArcadePlay.Status.Run)
            {
                // Once past the limit, End replaces Step. End sets Over, so this branch runs at
                // most once.
                if (this.Wall.Elapsed.TotalSeconds > MaxWallSec)
                {
                    End();
                }
                else
                {
                    Step(dt);
                }
            }
            // The start hint shows only while running and during the first 6 seconds of GameT, and
            // only if StartHint returns text. It is rebuilt on each frame, and StartHint is called
            // twice.
            this._hintLayer.Content = State == ArcadePlay.Status.Run && GameT < 6 && StartHint() != null ? Hint(StartHint()) : null;
            this.Field.InvalidateVisual();
        }
        /// <summary>
        /// Milliseconds on the frame clock. Unlike Wall, it keeps counting during the countdown,
        /// pauses and after the game is over.
        /// </summary>
        protected double NowMs
        {
            get
            {
                return this._frames.Elapsed.TotalMilliseconds;
            }
        }
        /// <summary>
        /// Draws the field at the given width and height. It is called whenever Field renders,
        /// including while paused or over.
        /// </summary>
        protected abstract void Paint(DrawingContext dc, double w, double h);
        /// <summary>
        /// Advances the game by dt seconds, at most 0.1. It runs only in Run and only while Wall is
        /// under MaxWallSec.
        /// </summary>
        protected abstract void Step(double dt);
        /// <summary>
        /// Receives one typed character, or a key id on the Hindi path. It is called only in Run.
        /// </summary>
        protected abstract void OnChar(string ch);
        /// <summary>
        /// Gives the heading and the points for the game-over sheet. It is read each time ShowSheet
        /// builds the sheet.
        /// </summary>
        protected abstract ValueTuple<string, int> OverInfo();
        /// <summary>
        /// Passed to ArcadeAudio.StartMusic as a method group, not a computed value.
        /// </summary>
        protected abstract double Pace();
        protected abstract double GameT { get; }
        protected abstract string StartHint();
        /// <summary>
        /// Builds a fresh hint near the bottom of the field at 80% opacity.
        /// </summary>
        private static FrameworkElement Hint(string text)
        {
            TextBlock t = P.Center(P.Hi(Ui.Text(text, 14, FontWeights.ExtraBold, "InkStrong", true)));
            t.Opacity = 0.8;
            t.VerticalAlignment = VerticalAlignment.Bottom;
            t.Margin = new Thickness(0, 0, 0, 12);
            return t;
        }

        /// <summary>
        /// Can run more than once, for example from Quit and then again on Unloaded. _hooked and
        /// the null checks make later calls only stop what is still present.
        /// </summary>
        private void Stop()
        {
            if (_hooked)
            {
                CompositionTarget.Rendering -= OnFrame;
                if (Application.Current.MainWindow != null)
                {
                    Application.Current.MainWindow.Deactivated -= OnDeactivated;
                }
                _hooked = false;
            }
            if (this._bannerTimer != null)
            {
                this._bannerTimer.Stop();
            }
            if (this._endTimer != null)
            {
                this._endTimer.Stop();
            }
            if (this._countTimer != null)
            {
                this._countTimer.Stop();
            }
            // Music is stopped whatever the state.
            ArcadeAudio.StopMusic();
        }

        /// <summary>
        /// Stop runs first, so no frame or timer tick reaches the game after the quit callback.
        /// </summary>
        private void Quit()
        {
            Stop();
            this._onQuit();
        }

        /// <summary>
        /// As with Quit, everything is stopped before the restart callback builds the next game.
        /// </summary>
        private void Restart()
        {
            Stop();
            this._onRestart();
        }

        /// <summary>
        /// Switches the state and applies its side effects: music on only in Run, the pause icon
        /// and tip, the pause overlay, the wall clock and the countdown layer.
        /// </summary>
        protected void SetStatus(ArcadePlay.Status s)
        {
            this.State = s;
            if (s == ArcadePlay.Status.Run)
            {
                // Pace goes in as a delegate, so the music can ask for it again rather than taking
                // one value now.
                ArcadeAudio.StartMusic(Pace);
            }
            else
            {
                ArcadeAudio.StopMusic();
            }
            this._pauseBtn.Content = P.Icon(s == ArcadePlay.Status.Paused ? "▶" : "⏸", 18, "Muted");
            this._pauseBtn.ToolTip = s == ArcadePlay.Status.Paused ? L.T("Resume (Esc)", "फिर से चलाएं (Esc)") : L.T("Pause (Esc)", "रोकें (Esc)");
            // A new overlay is built on every switch to Paused, and any other state removes it.
            this._pauseLayer.Content = s == ArcadePlay.Status.Paused ? PauseOverlay() : null;
            // Because Paused never stops Wall, resuming finds it running and leaves it alone.
            if (s == ArcadePlay.Status.Run && !Wall.IsRunning)
            {
                // The wall clock starts with the first run, so the countdown does not count.
                Wall.Start();
            }
            if (s == ArcadePlay.Status.Over)
            {
                Wall.Stop();
            }
            // Any state other than Count clears the countdown digit, including the switch to Run
            // at the end of the countdown.
            if (s != ArcadePlay.Status.Count)
            {
                this._countLayer.Content = null;
            }
        }

        /// <summary>
        /// Shows 3 at once, then 2 and 1 at 800 ms steps. The third tick plays "go" and switches to
        /// Run, so play starts 2.4 s after the call.
        /// </summary>
        protected void Countdown()
        {
            SetStatus(ArcadePlay.Status.Count);
            int n = 3;
            ShowCount(n);
            ArcadeAudio.Sfx("tick", 0);
            this._countTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(800) };
            this._countTimer.Tick += delegate
            {
                n--;
                if (n > 0)
                {
                    ArcadeAudio.Sfx("tick", 0);
                    ShowCount(n);
                }
                else
                {
                    this._countTimer.Stop();
                    ArcadeAudio.Sfx("go", 0);
                    SetStatus(ArcadePlay.Status.Run);
                }
            };
            this._countTimer.Start();
        }

        /// <summary>
        /// A new layer is built for each digit, so the pop animation plays again for every number.
        /// </summary>
        private void ShowCount(int n)
        {
            var layer = new Grid
            {
                Background = new SolidColorBrush(Palette.Alpha(this.Pal.Bg, 0.6)),
                IsHitTestVisible = false
            };
            var t = new TextBlock
            {
                Text = n.ToString(),
                FontSize = 96,
                FontWeight = FontWeights.Black,
                Foreground = Ui.B("Blue"),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                RenderTransformOrigin = new Point(0.5, 0.5)
            };
            Pop(t, 0.8);
            layer.Children.Add(t);

            TextBlock hint = P.Center(P.Hi(Ui.Text(L.T("Get your fingers ready", "उंगलियाँ तैयार करें"), 14, FontWeights.Bold, "Muted", true)));
            hint.VerticalAlignment = VerticalAlignment.Bottom;
            layer.Children.Add(hint);
            // Keeps the hint 22% of the layer's height above its bottom, updated on every resize.
            layer.SizeChanged += delegate { hint.Margin = new Thickness(0, 0, 0, layer.ActualHeight * 0.22); };
            this._countLayer.Content = layer;
        }

        /// <summary>
        /// Grows the element from 40% to full size with a BackEase overshoot. The duration is
        /// min(0.3, seconds × 0.4): 0.8 gives 0.3, 0.5 gives 0.2, and 0.4 gives 0.16.
        /// </summary>
        private static void Pop(FrameworkElement el, double seconds)
        {
            var st = new ScaleTransform(0.4, 0.4);
            el.RenderTransform = st;
            el.RenderTransformOrigin = new Point(0.5, 0.5);
            var ease = new DoubleAnimation(0.4, 1, TimeSpan.FromSeconds(Math.Min(0.3, seconds * 0.4)))
            {
                EasingFunction = new BackEase { Amplitude = 0.4, EasingMode = EasingMode.EaseOut }
            };
            st.BeginAnimation(ScaleTransform.ScaleXProperty, ease);
            st.BeginAnimation(ScaleTransform.ScaleYProperty, ease);
        }

        /// <summary>
        /// Shows a "Level n" card over the field for 1.3 s. A new banner replaces the one on
        /// screen.
        /// </summary>
        protected void Banner(int level)
        {
            var card = new Border
            {
                Background = Ui.B("Surface"),
                BorderBrush = Ui.B("Blue"),
                BorderThickness = new Thickness(2, 2, 2, 4),
                CornerRadius = new CornerRadius(16),
                Padding = new Thickness(24, 8, 24, 8),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top,
                Child = P.Hi(Ui.Text(L.T("Level", "लेवल") + " " + level, 30, FontWeights.Black, "Blue"))
            };
            Pop(card, 0.5);
            var host = new Grid();
            host.Children.Add(card);

            // Place the card a little below the top of the field.
            host.SizeChanged += delegate { card.Margin = new Thickness(0, host.ActualHeight * 0.28, 0, 0); };
            _bannerLayer.Content = host;
            // The old timer is stopped so it cannot clear the new banner early.
            if (this._bannerTimer != null)
            {
                this._bannerTimer.Stop();
            }
            this._bannerTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1300) };
            this._bannerTimer.Tick += delegate
            {
                this._bannerTimer.Stop();
                this._bannerLayer.Content = null;
            };
            this._bannerTimer.Start();
        }

        /// <summary>
        /// Has an effect only from Run; during the countdown or after the game ends it does
        /// nothing.
        /// </summary>
        protected void Pause()
        {
            if (this.State == ArcadePlay.Status.Run)
            {
                SetStatus(ArcadePlay.Status.Paused);
            }
        }

        /// <summary>
        /// Resumes only from Paused, but always takes focus back so keys reach the game again.
        /// </summary>
        protected void Resume()
        {
            if (this.State == ArcadePlay.Status.Paused)
            {
                SetStatus(ArcadePlay.Status.Run);
            }
            TakeFocus();
        }

        /// <summary>
        /// Toggles between pause and resume. In any state other than Run or Paused, Pause does
        /// nothing.
        /// </summary>
        private void OnEscape()
        {
            if (this.State == ArcadePlay.Status.Paused)
            {
                Resume();
            }
            else
            {
                Pause();
            }
        }

        private void OnDeactivated(object sender, EventArgs e)
        {
            // Pause when the user switches away from the app.
            Pause();
        }

        /// <summary>
        /// Builds a card with a title, a short note and three buttons over an 80% backdrop.
        /// </summary>
        private FrameworkElement PauseOverlay()
        {
            var body = new StackPanel();
            body.Children.Add(P.Center(P.Hi(Ui.Text(L.T("Paused", "रुका हुआ"), 24, FontWeights.Black, "InkStrong", true))));
            body.Children.Add(P.M(P.Center(P.Hi(Ui.Text(L.T(
                "The game waits for you. Press Esc to carry on.",
                "गेम आपका इंतज़ार कर रहा है। जारी रखने के लिए Esc दबाएं।"),
                14, FontWeights.Bold, "Muted", true))), 0, 4, 0, 16));
            // Each entry holds a label, a style key and the action to run on click.
            var buttons = new ValueTuple<string, string, Action>[]
            {
                new ValueTuple<string, string, Action>("▶  " + L.T("Resume", "जारी रखें"), "BtnPrimary", this.Resume),
                new ValueTuple<string, string, Action>("↻  " + L.T("Start again", "फिर से शुरू करें"), "BtnSecondary", this.Restart),
                new ValueTuple<string, string, Action>(L.T("Quit to the menu", "मेन्यू पर जाएं"), "BtnSecondary", this.Quit)
            };
            foreach (ValueTuple<string, string, Action> item in buttons)
            {
                Button btn = P.Btn(item.Item1, item.Item2, item.Item3, true);
                // The buttons cannot take focus, so Esc still reaches this control while the
                // overlay is shown.
                btn.Focusable = false;
                btn.Margin = new Thickness(0, 0, 0, 8);
                body.Children.Add(btn);
            }
            Border card = Ui.Card(body, new Thickness(20));
            card.Width = 320;
            card.HorizontalAlignment = HorizontalAlignment.Center;
            card.VerticalAlignment = VerticalAlignment.Center;
            return new Grid
            {
                Background = new SolidColorBrush(Palette.Alpha(this.Pal.Bg, 0.8)),
                Children = { card }
            };
        }

        /// <summary>
        /// Returns at once if the game is already over, so OnFinish is scheduled only once per
        /// game.
        /// </summary>
        protected void End()
        {
            if (this.State == ArcadePlay.Status.Over)
            {
                return;
            }
            SetStatus(ArcadePlay.Status.Over);
            ArcadeAudio.Sfx("over", 0);
            this._overAt = DateTime.UtcNow;

            // Shows the sheet first without a result. Because ShowSheet is public, it can be
            // called again with one, and the Try again button and Enter restart then appear.
            ShowSheet(null);

            // Waits 1.1 s before reporting. Wall is already stopped, so the reported time is the
            // same as at End.
            this._endTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1100) };
            this._endTimer.Tick += delegate
            {
                this._endTimer.Stop();
                Action<double> finish = this.OnFinish;
                if (finish != null)
                {
                    finish(Wall.Elapsed.TotalSeconds);
                }
            };
            this._endTimer.Start();
        }

        /// <summary>Shows the game-over sheet, with the result below it when one is given.</summary>
        public void ShowSheet(FrameworkElement result)
        {
            // OverInfo is read on every call, so a later call with a result shows fresh points.
            ValueTuple<string, int> info = OverInfo();
            string head = info.Item1;
            int pts = info.Item2;
            // Enables Enter-to-restart in OnKeyDown only when a result is shown.
            this._resultShown = result != null;

            var sv = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Focusable = false
            };
            var stack = new StackPanel();

            var focus = new StackPanel();
            focus.Children.Add(P.Center(P.Hi(Ui.Text(head, 30, FontWeights.Black, "RedDark", true))));
            // Declared before the click handlers capture it and assigned further down. The
            // handlers use ?. so they do nothing when there is no result.
            Border resultBox = null;
            if (result != null)
            {
                focus.Children.Add(P.M(P.Center(P.Hi(Ui.Text(L.T("YOUR SCORE", "आपका स्कोर"), 12, FontWeights.ExtraBold, "Muted", true))), 0, 12, 0, 0));
                focus.Children.Add(P.Center(Ui.Text(Grouped(pts), 36, FontWeights.Black, "InkStrong", true)));
                // The button is created only when a result is given, so it appears only on the
                // second, full sheet.
                Button again = P.Btn("↻  " + L.T("Try again", "फिर से कोशिश करें"), "BtnPrimary", delegate
                {
                    // Ignore a click right after the game ended.
                    if ((DateTime.UtcNow - this._overAt).TotalMilliseconds > 500)
                    {
                        Restart();
                    }
                }, true);
                again.Focusable = false;
                again.Margin = new Thickness(0, 16, 0, 0);
                focus.Children.Add(again);
                TextBlock pull = P.Link("⌄  " + L.T("Scroll down for your result", "अपना नतीजा देखने के लिए नीचे स्क्रॉल करें"), delegate
                {
                   resultBox?.BringIntoView();
                }, 12);
                P.Hi(pull);
                pull.Foreground = Ui.B("Muted");
                pull.HorizontalAlignment = HorizontalAlignment.Center;
                pull.Margin = new Thickness(0, 12, 0, 0);
                focus.Children.Add(pull);
            }
            Border card = Ui.Card(focus, new Thickness(20));
            card.Width = 320;
            card.HorizontalAlignment = HorizontalAlignment.Center;
            card.VerticalAlignment = VerticalAlignment.Center;
            Pop(card, 0.4);
            var top = new Grid
            {
                Background = new SolidColorBrush(Palette.Alpha(this.Pal.Bg, 0.6)),
                Children = { card }
            };
            // The top part is at least the card plus 32. With a result it stops 96 short of the
            // viewport, so the result sheet peeks in below. With a 600-high viewport and a
            // 250-high card: max(282, 504) = 504, leaving 96 visible. Without a result it fills
            // all 600.
            sv.SizeChanged += delegate { top.Height = Math.Max(card.ActualHeight + 32, sv.ActualHeight - (result != null ? 96 : 0)); };
            stack.Children.Add(top);
            if (result != null)
            {
                var panel = new StackPanel();

                // Grab-bar handle; clicking it scrolls the result into view.
                var handle = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 20), Cursor = Cursors.Hand };
                handle.Children.Add(new Border { Width = 48, Height = 6, CornerRadius = new CornerRadius(3), Background = Ui.B("Line") });
                handle.Children.Add(P.M(P.Center(P.Hi(Ui.Text(L.T("YOUR RESULT ⌄", "आपका नतीजा ⌄"), 12, FontWeights.ExtraBold, "PrimaryDark", true))), 0, 4, 0, 0));
                handle.MouseLeftButtonUp += delegate { resultBox?.BringIntoView(); };
                panel.Children.Add(handle);
                panel.Children.Add(result);
                // Assigned after the handlers that use it were made. The clicks come later, so
                // they see this border.
                resultBox = new Border
                {
                    // Opaque, so the sheet covers what lies underneath.
                    Background = Ui.B("Bg"),
                    BorderBrush = Ui.B("Line"),
                    BorderThickness = new Thickness(0, 2, 0, 0),
                    CornerRadius = new CornerRadius(24, 24, 0, 0),
                    Padding = new Thickness(16, 12, 16, 64),
                    Child = panel,
                    Effect = new DropShadowEffect
                    {
                        BlurRadius = 30,
                        ShadowDepth = 10,
                        Direction = 90,
                        Opacity = 0.25,
                        Color = Color.FromRgb(15, 23, 42)
                    }
                };
                stack.Children.Add(resultBox);
                // The handle shows only while the view is within 24 px of the top, and switches
                // off at once with no fade.
                sv.ScrollChanged += delegate { handle.Opacity = sv.VerticalOffset <= 24 ? 1 : 0; };
            }

            sv.Content = stack;
            this._overLayer.Content = sv;
        }

        public abstract string DevWanted();

        /// <summary>
        /// Numpad keys NumPad0 to NumPad9 become their digit, so NumPad7 gives "7". That digit is
        /// looked up with "hindi" only for the "mangal-inscript" keyboard and with "english"
        /// otherwise, and the found key and its flag form the id. Any other key, or a digit with no
        /// match, uses code and shift.
        /// </summary>
        private string PressedKeyId(string code, Key key, bool shift)
        {
            // Numpad digits map to the digit keys of the layout.
            if (key >= Key.NumPad0 && key <= Key.NumPad9)
            {
                ValueTuple<string, bool>? digitKey = Core.Learn.LearnKeys.KeyFor(((int)key - (int)Key.NumPad0).ToString(), this.Keyboard == "mangal-inscript" ? "hindi" : "english");
                if (digitKey != null)
                {
                    return Core.Learn.LearnKeys.KeyId(digitKey.Value.Item1, digitKey.Value.Item2);
                }
            }
            return Core.Learn.LearnKeys.KeyId(code, shift);
        }

        /// <summary>
        /// Drops shortcuts and handles Esc and Backspace. On the Hindi path it sends key ids
        /// straight to OnChar; on every other path it lets keys on to text input.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            ModifierKeys mods = System.Windows.Input.Keyboard.Modifiers;
            // Keys pressed with Alt arrive as Key.System, with the real key in SystemKey.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            // Once the game is over, only Enter is handled; every other key is left unhandled and
            // passes on.
            if (this.State == ArcadePlay.Status.Over)
            {
                // Enter restarts once the result is shown, but not straight after the game ends.
                if (this._resultShown && key == Key.Return && !e.IsRepeat && (DateTime.UtcNow - this._overAt).TotalMilliseconds > 1000)
                {
                    e.Handled = true;
                    Restart();
                    return;
                }
                return;
            }
            // Marked handled by default so keys do not reach other controls. Only the non-Hindi
            // path below clears the flag.
            e.Handled = true;
            // Any press with Alt, Ctrl or Windows held is swallowed without reaching the game.
            if ((mods & (ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Windows)) != ModifierKeys.None)
            {
                return;
            }
            if (key == Key.Escape)
            {
                OnEscape();
                return;
            }
            if (key == Key.Back || key == Key.Delete)
            {
                if (!e.IsRepeat && this.State == ArcadePlay.Status.Run)
                {
                    OnBackspace();
                }
                return;
            }
            if (Hindi)
            {
                // The last key code recorded by the main window's Keys. The checks below treat it
                // as a name such as "Space", or one starting with "Shift".
                string code = MainWindow.Current.Keys.LastCode;
                bool num = key >= Key.NumPad0 && key <= Key.NumPad9;
                // Skips Space, Tab, Enter, CapsLock and modifier keys, and presses with no code
                // unless they come from the numpad.
                if (string.IsNullOrEmpty(code) && !num || code == "Space" || code == "Tab" || code == "Enter" || code != null && (code.StartsWith("Shift") || code.StartsWith("Control") || code.StartsWith("Alt")) || code == "CapsLock")
                {
                    return;
                }
                if (!e.IsRepeat && this.State == ArcadePlay.Status.Run)
                {
                    // Sends the key id of the physical key instead of the character it produces.
                    OnChar(PressedKeyId(code, key, (mods & ModifierKeys.Shift) != ModifierKeys.None));
                }
                return;
            }
            // Other keys go on to text input; Space, Tab and Enter stay swallowed.
            if (key != Key.Space && key != Key.Tab && key != Key.Return)
            {
                e.Handled = false;
            }
            // Stored for the text-input event that follows this keydown.
            this._repeat = e.IsRepeat;
        }

        /// <summary>
        /// Handles every text event. It ignores them on the Hindi path, outside Run and for
        /// held-key repeats. Otherwise it passes each visible, non-space character on its own, so a
        /// composition of several characters gives several OnChar calls.
        /// </summary>
        private void OnTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = true;
            if (Hindi || State != ArcadePlay.Status.Run || _repeat)
            {
                return;
            }
            string text = e.Text;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (!char.IsControl(c) && !char.IsWhiteSpace(c))
                {
                    OnChar(c.ToString());
                }
            }
        }

        /// <summary>
        /// Feeds a character straight to the game, skipping the key filters, and only while
        /// running.
        /// </summary>
        public void DevPress(string ch)
        {
            if (this.State == ArcadePlay.Status.Run)
            {
                OnChar(ch);
            }
        }

        /// <summary>
        /// True only in Run; false during loading, the countdown, a pause or after the game ends.
        /// </summary>
        public bool Running
        {
            get
            {
                return this.State == ArcadePlay.Status.Run;
            }
        }

        /// <summary>
        /// True from End onward, until the screen is rebuilt.
        /// </summary>
        public bool IsOver
        {
            get
            {
                return this.State == ArcadePlay.Status.Over;
            }
        }

        /// <summary>
        /// Load is the starting state. None and Ready have the same value as Load, so any test
        /// against them also matches Load.
        /// </summary>
        protected enum Status
        {
            Load,
            Count,
            Run,
            Paused,
            Over,
            None = Load,
            Ready = Load
        }
    }
}
