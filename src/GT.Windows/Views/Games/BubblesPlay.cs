/*
 * A WPF arcade screen in which lettered bubbles rise and the player pops them, by typing the
 * letter or, in tap mode, by clicking them. The rules live in BubblesState and the Arcade helpers.
 * Step, OnChar and taps each pass that state to Arcade.Tick, Press, Tap or Stray, and Handle turns
 * the returned events into effects, sounds and HUD updates. Paint then draws the same state, and
 * it also caches the field size and bubble radius that Px and the tap hit test rely on.
 * EngineSound is a separate synthesized engine loop whose targets are set by SetWpm and smoothed
 * sample by sample inside the callback it registers with ArcadeAudio.SetLive.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GT.Core.Games;

namespace GT.Windows.Views.Games
{
    public class BubblesPlay : ArcadePlay
    {
        public readonly BubblesState Game;
        private readonly bool _tap;
        private double _r = 28, _w = 300, _h = 400, _shake, _flash;
        private int _lastCombo = -1, _lastLives = -1;
        private readonly Border _hearts = new Border { VerticalAlignment = VerticalAlignment.Center };
        private readonly Dictionary<int, Brush> _bubbleFill = new Dictionary<int, Brush>();
        private readonly System.Func<double> _rng = new System.Random().NextDouble;

        public BubblesPlay(string mode, string keyboard, System.Action onQuit, System.Action onRestart)
            : base("Bubbles", Arcade.IsTapMode(mode) ? "qwerty" : keyboard, onQuit, onRestart)
        {
            _tap = Arcade.IsTapMode(mode);
            Game = Arcade.NewBubbles(mode, Skill.Boost("bubbles"), Arcade.BubblePool(mode, keyboard));
            if (_tap) Field.Cursor = Cursors.Hand;
            Field.MouseLeftButtonDown += OnTapField;
            SyncHud();
            Loaded += (s, e) => { if (State == Status.None) Countdown(); };
        }

        protected override double GameT => Game.T;
        /// <summary>
        /// Maps level plus boost to the base class's pace value, e.g. Level 1 and Boost 0 give 0,
        /// and Level 14 and Boost 0 give 0.5.
        /// </summary>
        protected override double Pace() => (Game.Level + Game.Boost - 1) / 26.0;
        protected override (string, int) OverInfo() => (L.T("Game over", "गेम ओवर"), Game.Points);
        protected override string StartHint() => _tap ? L.T("Tap the bubbles!", "बुलबुलों को टैप करें!") : L.T("Type the letter on a bubble", "बुलबुले पर लिखा अक्षर टाइप करें");

        /// <summary>
        /// Converts normalized game coordinates to pixels using the size and radius from the last
        /// Paint. y=0 is the bottom edge and y=1 sits one radius below the top. With _r=28, _w=300
        /// and _h=400, the point (0.5, 1) maps to (150, 28).
        /// </summary>
        private Point Px(double x, double y, double wob = 0) =>
            new Point(_r + x * (_w - 2 * _r) + wob, _r + (1 - y) * (_h - _r));

        private void SyncHud()
        {
            // The progress bar shows pops within the current level, e.g. 7 pops with 5 per level
            // gives 0.4.
            SetHud(Game.Points, Game.Level, (Game.Popped % Arcade.PopsPerLevel) / (double)Arcade.PopsPerLevel);
            // The heart row is rebuilt only when combo or lives change. The -1 initial values
            // force a build on the first call.
            if (Game.Combo == _lastCombo && Game.Lives == _lastLives) return;
            _lastCombo = Game.Combo;
            _lastLives = Game.Lives;
            var row = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                ToolTip = L.T($"{Game.Lives} of {Arcade.Lives} lives left", $"{Arcade.Lives} में से {Game.Lives} जान बाकी")
            };
            for (int i = 0; i < Arcade.Lives; i++)
                row.Children.Add(new TextBlock
                {
                    Text = "♥",
                    FontFamily = new FontFamily("Segoe UI Symbol"),
                    FontSize = 24,
                    Margin = new Thickness(1, 0, 1, 0),
                    Foreground = Ui.B(i < Game.Lives ? "Red" : "LineStrong")
                });
            _hearts.Child = row;
            // A flame badge appears only from a combo of 3 upward. Passing null clears it.
            SetHudExtra(Game.Combo >= 3 ? Flame(Game.Combo, L.T($"Combo {Game.Combo}", $"कॉम्बो {Game.Combo}")) : null, _hearts);
        }

        private void Handle(List<BubblesEvent> evs)
        {
            // An empty tick returns early so SyncHud is not run every frame.
            if (evs.Count == 0) return;
            var s = Game;
            // Events are applied in the order the engine produced them. An "over" event calls End,
            // and any later events in the list are still processed.
            foreach (var ev in evs)
            {
                if (ev.Kind == "pop")
                {
                    var p = Px(ev.X, ev.Y);
                    var c = Pal.Hue(ev.Hue);
                    Effects.Add(new Fx { Kind = "ring", X = p.X, Y = p.Y, Born = s.T, Life = 0.35, Color = c, Size = _r });
                    Effects.Add(Fx.Burst(p.X, p.Y, c, s.T));
                    Effects.Add(new Fx { Kind = "float", X = p.X, Y = p.Y - _r * 0.4, Born = s.T, Life = 0.8, Color = Colors.White, Stroke = Palette.Mix(c, Colors.Black, 0.5), Text = "+" + ev.Points });
                    ArcadeAudio.Sfx("pop", ev.Combo - 1);
                }
                else if (ev.Kind == "miss")
                {
                    // A miss is drawn at the top edge (y=1), where an escaping bubble leaves the
                    // field.
                    var p = Px(ev.X, 1);
                    Effects.Add(Fx.Burst(p.X, p.Y + 6, Pal.Red, s.T, 12, 1.3));
                    // Sets end times on the game clock: the shake lasts 0.3 s and the red flash
                    // 0.35 s, and Paint compares both against Game.T.
                    _shake = s.T + .3; _flash = s.T + .35;
                    ArcadeAudio.Sfx("miss");
                }
                else if (ev.Kind == "wrong") { _flash = s.T + .12; ArcadeAudio.Sfx("wrong"); }
                else if (ev.Kind == "level") { Banner(ev.Level); ArcadeAudio.Sfx("level"); }
                else if (ev.Kind == "over") End();
            }
            SyncHud();
        }

        protected override void Step(double dt) => Handle(Arcade.Tick(Game, dt, _rng));
        protected override void OnChar(string ch) { if (!_tap) Handle(Arcade.Press(Game, ch)); }

        private void OnTapField(object sender, MouseButtonEventArgs e)
        {
            // Clicks count only in tap mode while the game is running, so countdown and game-over
            // clicks are ignored.
            if (!_tap || State != Status.Run) return;
            var p = e.GetPosition(Field);
            int? best = null; double bd = double.MaxValue;
            foreach (var b in Game.Bubbles)
            {
                // Uses the same wobble offset as Paint, so the hit test matches where the bubble
                // is drawn.
                var bp = Px(b.X, b.Y, System.Math.Sin(Game.T * 2 + b.Wob) * _r * .25);
                double d = System.Math.Sqrt((bp.X - p.X) * (bp.X - p.X) + (bp.Y - p.Y) * (bp.Y - p.Y));
                // A tap hits the nearest bubble within 1.35 radii. With equal distances the
                // earlier bubble in the list wins, because the comparison is strict.
                if (d <= _r * 1.35 && d < bd) { best = b.Id; bd = d; }
            }
            // A click that hits no bubble goes to Stray, which lets the engine treat it as a bad
            // tap.
            Handle(best.HasValue ? Arcade.Tap(Game, best.Value) : Arcade.Stray(Game));
        }

        /// <summary>
        /// Returns the key of the highest bubble, falling back to its character when Key is null.
        /// It returns null when there are no bubbles.
        /// </summary>
        public override string DevWanted() => Game.Bubbles.OrderByDescending(b => b.Y).FirstOrDefault()?.Key ?? Game.Bubbles.OrderByDescending(b => b.Y).FirstOrDefault()?.Ch;
        public void DevTap()
        {
            var b = Game.Bubbles.OrderByDescending(x => x.Y).FirstOrDefault();
            if (b != null && State == Status.Run) Handle(Arcade.Tap(Game, b.Id));
        }

        /// <summary>
        /// Builds one frozen radial gradient per hue and reuses it for every frame. It goes from a
        /// light centre through the hue to a darkened rim.
        /// </summary>
        private Brush BubbleFill(int hue)
        {
            if (_bubbleFill.TryGetValue(hue, out var cached)) return cached;
            var c = Pal.Hue(hue);
            var g = new RadialGradientBrush
            {
                GradientOrigin = new Point(.325, .3),
                Center = new Point(.5, .5),
                RadiusX = .5,
                RadiusY = .5
            };
            g.GradientStops.Add(new GradientStop(Palette.Mix(c, Colors.White, .5), 0));
            g.GradientStops.Add(new GradientStop(c, .55));
            g.GradientStops.Add(new GradientStop(Palette.Mix(c, Colors.Black, .3), 1));
            g.Freeze();
            return _bubbleFill[hue] = g;
        }

        protected override void Paint(DrawingContext dc, double w, double h)
        {
            if (w <= 0 || h <= 0) return;
            var th = Pal;
            // Sets the radius to 7.5% of the smaller side, clamped to 24..40, and 15% larger in
            // tap mode. For an 800×600 field that gives 45, clamped to 40, and 46 when tapping.
            double r = System.Math.Max(24, System.Math.Min(40, System.Math.Min(w, h) * .075)) * (_tap ? 1.15 : 1);
            // These cached values feed Px and OnTapField, so a tap uses the size from the most
            // recent paint.
            _w = w; _h = h; _r = r;
            var s = Game; double nowMs = NowMs;
            bool shaking = _shake > s.T;
            // While shaking, the whole frame is offset by up to ±4 px at random. The sky and flash
            // rectangles extend 10 px past the edges so no gap shows.
            if (shaking) dc.PushTransform(new TranslateTransform((Rnd.NextDouble() - .5) * 8, (Rnd.NextDouble() - .5) * 8));

            // sky
            dc.DrawRectangle(new LinearGradientBrush(th.PrimarySoft, th.Dark ? th.Surface : Palette.Mix(th.PrimarySoft, Colors.White, .7), 90), null, new Rect(-10, -10, w + 20, h + 20));
            var dot = new Pen(new SolidColorBrush(Palette.Alpha(th.Blue, th.Dark ? .22 : .16)), 1.5);
            for (int i = 0; i < 16; i++)
            {
                // Dot radii cycle through the values 3 to 8.
                double rr = 3 + (i * 7) % 6;
                // Each dot rises at one of four speeds and wraps around modulo h+40, so it
                // re-enters from below the bottom edge.
                double y = h + 20 - (nowMs * .012 * (.6 + (i % 4) * .25) + i * 61) % (h + 40);
                dc.DrawEllipse(null, dot, new Point(((i * .173 + .05) % 1) * w, y), rr, rr);
            }
            // danger glow
            var glow = new LinearGradientBrush(Palette.Alpha(th.Red, s.Lives <= 1 ? .4 : .22), Palette.Alpha(th.Red, 0), 90);
            // The red band at the top brightens when one life or fewer is left.
            dc.DrawRectangle(glow, null, new Rect(0, 0, w, h * .16));

            var ring = new Pen(new SolidColorBrush(Color.FromArgb(0x99, 255, 255, 255)), 2);
            var highlight = new SolidColorBrush(Color.FromArgb(0x8C, 255, 255, 255));
            foreach (var b in s.Bubbles)
            {
                var p = Px(b.X, b.Y, System.Math.Sin(s.T * 2 + b.Wob) * r * .25);
                var c = th.Hue(b.Hue);
                // Bubbles above 0.78 height get a thick red ring whose alpha pulses between 0.15
                // and 0.95.
                var danger = b.Y > .78 ? new Pen(new SolidColorBrush(Palette.Alpha(th.Red, .55 + .4 * System.Math.Sin(nowMs / 80.0))), 3.5) : ring;
                dc.DrawEllipse(BubbleFill(b.Hue), danger, p, r, r);
                // Rotates the highlight ellipse about its own centre so the glint sits diagonally.
                dc.PushTransform(new RotateTransform(-40.10704565915762, p.X - r * .38, p.Y - r * .45));
                dc.DrawEllipse(highlight, null, new Point(p.X - r * .38, p.Y - r * .45), r * .22, r * .12);
                dc.Pop();
                string lab = b.Ch.ToUpperInvariant();
                double fs = System.Math.Round(r * 1.02);
                ArcadeText.Outlined(dc, lab, fs, false, new Point(p.X, p.Y + r * .05), Colors.White, Palette.Mix(c, Colors.Black, .5), System.Math.Max(3, r * .13));
            }

            Fx.Draw(dc, Effects, s.T, System.Math.Round(r * .6));
            if (_flash > s.T)
                dc.DrawRectangle(new SolidColorBrush(Palette.Alpha(th.Red, .14 * System.Math.Min(1, (_flash - s.T) / .2))), null, new Rect(-10, -10, w + 20, h + 20));
            if (shaking) dc.Pop();
        }
    }

    // Engine loop driven by typing speed: 4 gears with the rev climbing with
    // where you are in the gear. Tone is two detuned saws plus noise through a
    // resonant low-pass tracking the rev, mixed in via ArcadeAudio.SetLive.
    public class EngineSound
    {
        /// <summary>
        /// Volatile targets are written by SetWpm and read inside Fill. The plain doubles below are
        /// the smoothed values, and only Fill touches them.
        /// </summary>
        private volatile float _outT;
        private volatile float _hzT = 26f;
        private volatile float _cutT = 320f;
        private volatile float _noiseT = 0.04f;
        private double _out, _hz = 26, _cut = 320, _noise = 0.04;
        private double _pa, _pb;
        private double _x1, _x2, _y1, _y2;           // biquad state
        private readonly System.Random _rnd = new System.Random();
        private const double IdleHz = 26, MaxHz = 95;
        private const int Gears = 4;
        private const double TopWpm = 90;
        private double _speed, _hidden = 1;
        private bool _on, _stopping;

        /// <summary>
        /// Calling Start while a fade-out is still running cancels the fade and re-registers Fill.
        /// </summary>
        public void Start() { if (_on) return; _on = true; _stopping = false; _outT = .05f; ArcadeAudio.SetLive(Fill); }
        public void SetWpm(double wpm, bool hidden = false)
        {
            if (!_on) return;
            // Speed is smoothed by 35% per call. From rest, 45 wpm gives frac 0.5 and _speed
            // 0.175, which is gear 0 with within 0.7 and rev 0.79. That traces to about 72 Hz and
            // a cutoff near 1189 Hz.
            double frac = System.Math.Max(0, System.Math.Min(1, wpm / TopWpm));
            _speed += (frac - _speed) * .35;
            double s = _speed;
            int g = (int)System.Math.Min(Gears - 1, System.Math.Floor(s * Gears));
            double within = s * Gears - g;
            // Below 2% of top speed the rev drops to idle. Otherwise each gear sweeps the rev from
            // 0.3 to 1.
            double rev = s < .02 ? 0 : .3 + .7 * within;
            _hzT = (float)(IdleHz + 69 * rev * (.85 + g * .05));
            _cutT = (float)(320 + rev * 1100 + g * 120);
            _noiseT = (float)(.03 + rev * .05);
            // Hidden mutes the output but keeps the pitch and filter tracking.
            _outT = hidden ? 0 : (float)(.05 + rev * .05);
        }
        public void Stop()
        {
            if (!_on) return;
            // Output fades toward zero, and Fill detaches itself once the level is effectively
            // silent.
            _on = false; _stopping = true; _speed = 0; _outT = 0;
        }

        /// <summary>
        /// One-pole smoothing coefficient for a time constant of tau seconds. At 48 kHz with tau
        /// 0.08 it is about 0.00026 per sample.
        /// </summary>
        private static double K(double tau, int rate) => 1 - System.Math.Exp(-1.0 / (tau * rate));

        private void Fill(float[] mix, int rate)
        {
            double kH = K(.08, rate), kC = K(.1, rate), kN = K(.1, rate);
            // The fade-in from near silence is slower (0.3 s) than normal changes (0.12 s), and
            // the stop fade uses 0.15 s.
            double kO = K(_stopping ? .15 : (_out < .04 && _outT > 0 ? .3 : .12), rate);
            for (int i = 0; i < mix.Length; i++)
            {
                _hz += (_hzT - _hz) * kH; _cut += (_cutT - _cut) * kC; _noise += (_noiseT - _noise) * kN; _out += (_outT - _out) * kO;
                // Phases are wrapped into [0,1) so the sawtooth 2·phase−1 stays within -1..1.
                _pa += _hz / rate; _pa -= System.Math.Floor(_pa);
                // The second saw runs an octave lower and is detuned slightly sharp, which gives
                // the beating rumble.
                _pb += _hz * .5 * System.Math.Pow(2, 1.0 / 150) / rate; _pb -= System.Math.Floor(_pb);
                double raw = (2 * _pa - 1) * .5 + (2 * _pb - 1) * .35 + (_rnd.NextDouble() * 2 - 1) * _noise;
                // Tanh soft-clips the summed saws and noise before filtering.
                raw = System.Math.Tanh(raw * 2.5);
                // RBJ lowpass, 3 dB resonance, cutoff clamped to .45 of the sample rate.
                double f = System.Math.Min(_cut, rate * .45);
                // The coefficients are recomputed every sample because the cutoff glides
                // continuously. q is about 1.41.
                double w = 2 * System.Math.PI * f / rate, q = System.Math.Pow(10, 3.0 / 20), alpha = System.Math.Sin(w) / (2 * q), cw = System.Math.Cos(w);
                double a1 = 1 + alpha; double b0 = (1 - cw) / 2 / a1, b1 = (1 - cw) / a1, b2 = b0, a2 = -2 * cw / a1, a3 = (1 - alpha) / a1;
                // Direct-form I: the last two inputs and outputs are kept in _x1, _x2, _y1 and
                // _y2.
                double v = b0 * raw + b1 * _x1 + b2 * _x2 - a2 * _y1 - a3 * _y2;
                _x2 = _x1; _x1 = raw; _y2 = _y1; _y1 = v;
                // The sample is added into the shared buffer rather than overwriting it, so other
                // sounds mixed there survive.
                mix[i] += (float)(v * _out);
            }
            if (_stopping && _out < .0005) { _stopping = false; ArcadeAudio.SetLive(null); }
        }
    }
}
