using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using GT.Core.Games;

namespace GT.Windows.Views.Games
{
    /// <summary>
    /// The racetrack road: an endless grass-and-tarmac track scrolling past your car, with every
    /// racer's car on its own lane. Cars sit at their relative distance from you, so you always
    /// see how far ahead or behind each one is. Scenery only scrolls while you are really
    /// typing — the road never moves without your words.
    /// </summary>
    public class RaceRoad : IRoad
    {
        /// <summary>
        /// Spot maps progress to pixels over w - Car, with Span of progress filling that width. On
        /// a 1070 px road the usable width is 1000 px: your car's left edge sits at 300 px, and a
        /// rival 0.16 ahead sits at 0.3 + 0.16 / 0.32 = 0.8, which is 800 px. Span 0.32 with TrackM
        /// 1000 shows 320 m across the road. Ease is the per-second easing rate of the road's
        /// speed, and Grass is the height of each verge in px.
        /// </summary>
        private const double Car = 70       // car sprite width
		           , YouAt = 0.3            // where your car sits: a pocket over from the left
		           , Span = 0.32            // track fraction across the road's width
		           , TrackM = 1000.0        // the track is 1 km of typing — for the gap chips
		           , Tile = 240             // px per scenery tile
		           , LaneDash = 52          // the dashed lane line between cars
		           , Boost = 5200           // px/s the road slides per 1.0 text/sec of typing
		           , Ease = 3
		           , Grass = 40
		           , Lane = 64;             // px per lane band

        /// <summary>
        /// Lane i shows _racers[i]. The field's height is fixed from the count at construction.
        /// </summary>
        private readonly List<Racer> _racers;
        private readonly Border _view;
        private StageTick _t;
        private double _tickAt;             // ms at which _t arrived — ..Ms flows between ticks
        private readonly Stopwatch _clock = Stopwatch.StartNew();   // whole-view clock, so flames pulse
        private readonly Random _rnd = new Random();
        private double _last                // ms of the last frame, to turn a frame into dt
		               , _prev              // your progress a frame ago, for how much you did of it
		               , _rate              // your typing pace, text lengths a second
		               , _speed             // px/s the road is rolling right now
		               , _x                 // the road's x, pixels travelled — every car moves with it
		               , _nitroUntil        // flame is out to here
		               , _nextNitro;        // nothing flares before this; random gap after
        /// <summary>
        /// True while Frame is subscribed to CompositionTarget.Rendering.
        /// </summary>
        private bool _hooked;
        // The verge trees are drawn once and cached, so a frame only blits them.
        private System.Windows.Media.Drawing _treesTop           // cached grass verge, top of the road
			           , _treesBottom;     // …bottom of it (shifted, so the verges don't line up)

        public FrameworkElement View => _view;
        public double YouTyped => _t.Progress;   // the bar mirrors where your car is — the road drives

        // One DrawField draws the whole road each render frame.
        private readonly DrawField _field = new DrawField();

        public RaceRoad(List<Racer> racers)
        {
            _racers = racers;
            // Two 40 px verges plus one 64 px lane per racer, so four racers give 80 + 256 = 336
            // px.
            _field.Height = 80 + Lane * racers.Count;
            _field.Paint = Paint;

            _view = new Border
            {
                // The track's own raised border.
                CornerRadius = new CornerRadius(16),
                BorderBrush = Ui.B("Line"),
                BorderThickness = new Thickness(2, 2, 2, 4),
                ClipToBounds = true,
                Child = _field,
                Background = Ui.B("Screen"),
                ToolTip = null
            };
            AutomationProperties.SetName(_view, L.T("Race road", "रेस की सड़क"));

            // Stops drawing when it is unloaded — a detached road would paint for nothing.
            _view.Loaded += (s, e) => Hook(true);
            // CompositionTarget.Rendering is a static event, so it holds Frame, and with it this
            // road, until the handler is removed. Unhooking on unload lets a closed race stop
            // painting.
            _view.Unloaded += (s, e) => Hook(false);
        }

        private void Hook(bool on)
        {
            // Loaded can fire more than once for the same element. Without this guard Frame would
            // be added twice and the road would advance twice per frame.
            if (on == _hooked) return;
            _hooked = on;
            if (on)
            {
                // Restart the frame clock so the first dt after a reload does not count the time
                // spent detached.
                _last = _clock.Elapsed.TotalMilliseconds;
                System.Windows.Media.CompositionTarget.Rendering += Frame;
            }
            else
            {
                System.Windows.Media.CompositionTarget.Rendering -= Frame;
            }
        }

        public void Tick(StageTick t)
        {
            _t = t;
            _tickAt = _clock.Elapsed.TotalMilliseconds;
        }

        // Time as ticks feed it. Between ticks, keep flowing on the wall clock, capped at 150 ms
        // so the road extrapolates no further than the next tick corrects it.
        private double Ms => !_t.Started ? _t.Ms
			                : _t.Ms + Math.Min(150, _clock.Elapsed.TotalMilliseconds - _tickAt);
        // Once you are done, your car keeps running on past the line.
        private double YouProgress(double ms) => _t.DoneMs is double d ? 1.0 + Race.RunOut(ms - d) : _t.Progress;

        private void Frame(object sender, EventArgs e)
        {
            double now = _clock.Elapsed.TotalMilliseconds;
            // Capped at 0.1 s, so a stalled frame cannot move the road in one jump or push the
            // easing below past its target.
            double dt = Math.Min(0.1, (now - _last) / 1000.0);   // seconds this frame
            _last = now;

            double you = YouProgress(Ms);
            bool live = _t.Started;

            // How fast has your typing actually been advancing, in text lengths a second. Eased,
            // so the road settles rather than jitters.
            if (dt > 0)
                _rate += (Math.Max(0, you - _prev) / dt - _rate) * Math.Min(1, dt * 4);
            // Recorded after the rate update, so each frame measures only its own advance. A fall
            // in progress counts as no advance, so the rate, and the road, never run backwards.
            _prev = you;

            // Nitro. Flares now and then while you are rolling, for 1.3 s, then waits a random
            // 4.5 to 11.5 seconds.
            if (live && now > _nextNitro && _rate > 0.012 && _rnd.NextDouble() < dt * 0.6)
            {
                // The dt * 0.6 chance gives about 0.6 flares a second once one is allowed,
                // whatever the frame rate. At 60 fps that is about 1% a frame.
                _nitroUntil = now + 1300;
                _nextNitro = now + 1300 + 4500 + _rnd.NextDouble() * 7000;
            }

            // A whole text in 100 s is a rate of 0.01, so the road wants 52 px/s. Whenever the
            // stage is not started, the road eases down to a halt.
            double wanted = live ? _rate * Boost : 0;
            // With Ease 3 the speed closes about 5% of the gap per 60 fps frame. The factor is
            // capped at 1, so a long frame lands on the target and never past it.
            _speed += (wanted - _speed) * Math.Min(1, dt * Ease);
            _x += _speed * dt;

            _field.InvalidateVisual();
        }

        private double Prog(Racer r, double you, double ms) => Race.ProgressOf(r, you, ms);
        /// <summary>
        /// Car is taken off the width so a racer at Place 1.0 ends flush with the right edge. px
        /// nudges a drawing off the car's left edge.
        /// </summary>
        private static double Spot(double w, double p, double you, double px) =>
            (w - Car) * (YouAt + (p - you) / Span) + px;
        /// <summary>
        /// 0 is the road's left edge and 1 its right; values outside that range are off screen.
        /// </summary>
        private static double Place(double p, double you) => YouAt + (p - you) / Span;

        private static Brush Tok(string k) => Ui.B(k);
        /// <summary>
        /// The key must resolve to a SolidColorBrush, or the cast throws. A new brush is made so
        /// the shared resource's opacity is left untouched.
        /// </summary>
        private static Brush Alpha(string k, double a) => new SolidColorBrush(((SolidColorBrush)Ui.B(k)).Color) { Opacity = a };

        private static System.Windows.Media.Drawing Trees(bool bottom)
        {
            var g = new DrawingGroup();
            void C(double x, double y, double r, Brush b) =>
                g.Children.Add(new GeometryDrawing(b, null, new EllipseGeometry(new System.Windows.Point(x, y), r, r)));
            // Shifted by one verge height (40 px). Scenery starts the bottom row one tile earlier
            // to cover the gap this leaves at the left.
            if (bottom) g.Transform = new TranslateTransform(Grass, 0);   // shifted, so the verges differ
            // Round crowns in two greens.
            C(30, 20, 13, Tok("GreenDark"));
            C(36, 16, 7, Alpha("Green", 0.5));
            C(112, 26, 7, Tok("GreenDark"));
            C(122, 27, 5, Tok("GreenDark"));
            C(180, 16, 11, Tok("GreenDark"));
            // Accents, so the verge is not one colour: a few small round flowers.
            C(72, 10, 2, Tok("Yellow"));
            C(150, 33, 2, Tok("Surface"));
            C(214, 8, 2, Tok("Pink"));
            // Frozen, so the cached drawing is immutable and can be redrawn every frame without
            // change tracking.
            g.Freeze();
            return g;
        }

        // Grass verge + one of two cached tree rows, clipped to the verge and scrolled with the road.
        private void Scenery(DrawingContext dc, double w, double top, bool bottom)
        {
            dc.DrawRectangle(Tok("Green"), null, new Rect(0, top, w, Grass));
            System.Windows.Media.Drawing prop;
            if (!bottom) prop = _treesTop ?? (_treesTop = Trees(false));
            else         prop = _treesBottom ?? (_treesBottom = Trees(true));

            // Offset of the first tile, in (-240, 0]. After 1000 px travelled it is -(1000 % 240)
            // = -40.
            double start = -(_x % Tile);
            dc.PushClip(new RectangleGeometry(new Rect(0, top, w, Grass)));
            // The bottom drawing sits 40 px right of its tile origin, so starting at start alone
            // would leave up to 40 px bare at the left edge.
            for (double tx = start - (bottom ? Tile : 0); tx < w; tx += Tile)
            {
                dc.PushTransform(new TranslateTransform(tx, top));
                dc.DrawDrawing(prop);
                dc.Pop();
            }
            dc.Pop();

            // A curb on the road edge, on both verges — without it the grass washes straight into
            // tarmac and the track loses its boundary.
            dc.DrawRectangle(Tok("ScreenInk"), null,
                new Rect(0, bottom ? top : top + Grass - 4, w, 4));
        }

        /// <summary>The short form of a racer's name, for the standings box.</summary>
        private static string ShortName(string name) => Race.ShortName(name);

        private void Paint(DrawingContext dc, double w, double h)
        {
            // Read once so every lane, line and standing is drawn at the same instant.
            double ms = Ms;
            double you = YouProgress(ms);
            double t = _clock.Elapsed.TotalMilliseconds;   // for the flame's pulse

            Scenery(dc, w, 0, false);

            double y0 = Grass;                               // the tarmac strip between the verges
            double stripH = Lane * _racers.Count;            // its height — one lane per racer
            // Tarmac
            dc.DrawRectangle(Tok("Screen"), null, new Rect(0, y0, w, stripH));

            // Checkered start and finish lines, placed where progress 0 and 1 fall on the road.
            foreach (double edge in new double[] { 0, 1 })
            {
                // The checker is two 6 px columns, 12 px wide. The start line sits 16 px left of a
                // car at progress 0, just behind its tail. The finish sits 76 px right of a car at
                // progress 1, 6 px past its 70 px nose.
                double ex = Spot(w, edge, you, edge == 0 ? -16 : 76);
                // Skipped when no part of the 12 px checker is on screen.
                if (ex < -12 || ex > w) continue;
                // With 64 px lanes the strip is a multiple of 64, so 11 rows fit per lane: ten of
                // 6 px and a last one of 4 px.
                for (int tile = 0; tile * 6 < stripH; tile++)
                    for (int j = 0; j < 2; j++)
                        dc.DrawRectangle((tile + j) % 2 == 0 ? Tok("ScreenInk") : Tok("Screen"), null,
                            new Rect(ex + j * 6, y0 + tile * 6, 6, Math.Min(6, stripH - tile * 6)));
            }

            var tf = new Typeface(Ui.F("Sans"), FontStyles.Normal, FontWeights.Black, FontStretches.Normal);
            for (int i = 0; i < _racers.Count; i++)
            {
                var r = _racers[i];
                double y = y0 + i * Lane;

                // Dashed lane line above every car but the first — tarmac seams between the lanes.
                if (i > 0)
                {
                    var dash = Alpha("ScreenInk", 0.7);
                    // Dashes are 26 px with a 26 px gap and shift with _x, so the seams scroll
                    // with the road.
                    for (double dx = -(_x % LaneDash); dx < w; dx += LaneDash)
                        dc.DrawRectangle(dash, null, new Rect(dx, y, 26, 3));
                }

                // This lane's typing progress: place on the line and pixel on the strip.
                double p = Prog(r, you, ms);
                var me = r.Kind == "you";
                string who = me ? L.T("You", "आप")
				    : string.IsNullOrEmpty(r.Name) ? L.T("Guest", "गेस्ट") : r.Name;
                double place = Place(p, you);
                // Only other racers become chips. A rival counts as away once it is more than 0.02
                // past either edge.
                bool away = !me && (place < -0.02 || place > 1.02);
                double x = Spot(w, p, you, 0);
                // The car sits 6 px above the lane's bottom. With a 64 px lane and a 35 px sprite
                // it spans y + 23 to y + 58.
                double cy = y + Lane - 6 - Car / 2;
                if (me && t < _nitroUntil)
                {
                    // The flame sits behind the car's tail (cars always face right) and throbs.
                    double alpha = 0.75 + 0.25 * Math.Sin(t / 160);
                    // Opacity swings between 0.5 and 1.0 with a period of about 1 s (2π × 160 ms).
                    dc.PushOpacity(alpha);
                    // The flame is 36 × 24 with its tip at (36, 12). Shifting by x - 28 puts the
                    // tip 8 px into the tail, and cy + 17.5 - 12 centres it on the sprite's 35 px
                    // height.
                    dc.PushTransform(new TranslateTransform(x - 28, cy + 17.5 - 12));
                    dc.DrawGeometry(Tok("Yellow"), null, FlameA);
                    dc.DrawGeometry(Tok("Red"), null, FlameB);
                    dc.DrawGeometry(Tok("Surface"), null, FlameC);
                    dc.Pop();
                    dc.Pop();
                }
                // The top-down sprite and its name tag.
                if (!away || (x > -70 && x < w))
                {
                    // An away car is still drawn while any of its 70 px sprite overlaps the road,
                    // so it slides out rather than vanishing. With no sprite for the skin, only
                    // the name tag is drawn.
                    var s = RaceCars.Top(r.Skin);
                    double sh = Car / 2;
                    if (s != null) dc.DrawImage(s, new Rect(x, cy, Car, sh));

                    // Name above the car.
                    var label = ArcadeText.Formatted(who, 11, me ? Brushes.White : Tok("InkStrong"), FontWeights.Black);
                    label.MaxTextWidth = 132;
                    label.MaxLineCount = 1;
                    label.Trimming = TextTrimming.CharacterEllipsis;
                    // 132 px of text plus 6 px of padding on each side gives the 144 px ceiling.
                    double lw = Math.Min(144, label.Width + 12), lh = label.Height + 2;
                    var lb = new Rect(x + Car / 2 - lw / 2, cy - lh - 2, lw, lh);
                    dc.DrawRoundedRectangle(me ? Tok("Blue") : Tok("Surface"), null, lb, 6, 6);
                    dc.DrawText(label, new System.Windows.Point(lb.X + 6, lb.Y + 1));
                }
                if (away)
                {
                    // Gap in metres on the 1 km track: a rival 0.05 ahead reads 50 m.
                    var dist = $"{Core.Text.Js.Round(Math.Abs(p - you) * TrackM)} m";
                    // The arrow points to the side the racer is off: ‹ for behind, › for ahead.
                    var chip = ArcadeText.Formatted(place < 0 ? "‹ " + dist : dist + " ›", 11,
                        Tok("InkStrong"), FontWeights.Black);
                    double tw = chip.Width + 12, th = chip.Height + 4;
                    // Pinned 4 px in from that side and centred on the lane.
                    var cb = new Rect(place < 0 ? 4 : w - 4 - tw, y + Lane / 2 - th / 2, tw, th);
                    dc.DrawRoundedRectangle(Alpha("Surface", 0.85), null, cb, 6, 6);
                    dc.DrawText(chip, new System.Windows.Point(cb.X + 6, cb.Y + 2));
                }
            }

            // Standings in the corner, in the order the lanes show. Only up against someone —
            // alone it says nothing.
            if (_racers.Count > 1)
            {
                var lines = _racers
                    .Select(r => new { r, p = Prog(r, you, ms) })
                    .OrderByDescending(x => x.p)
                    .ThenBy(x => x.r.Kind == "you" ? 0 : 1)      // a tie puts you ahead
                    .Select((x, i) => ArcadeText.Formatted(
                        $"{i + 1}. {(x.r.Kind == "you" ? L.T("You", "आप") : ShortName(x.r.Name) is { Length: > 0 } s ? s : L.T("Guest", "गेस्ट"))}",
                        11, x.r.Kind == "you" ? Tok("Blue") : Tok("InkStrong"), FontWeights.Black))
                    .ToList();
                // All lines share one font size, so the first line's height spaces every row.
                // lines[0] exists because there are at least two racers.
                double lw = lines.Max(l => l.Width) + 16, lh = lines[0].Height;
                double lbh = lh * lines.Count + 4;
                var box = new Rect(w - 8 - lw, y0 + 4, lw, lbh);
                dc.DrawRoundedRectangle(Alpha("Surface", 0.9), null, box, 6, 6);
                for (int i = 0; i < lines.Count; i++)
                    dc.DrawText(lines[i], new System.Windows.Point(box.X + 8, box.Y + 2 + i * lh));
            }

            // The bottom verge goes last, so it sits on top of anything drawn past the strip's
            // lower edge.
            Scenery(dc, w, y0 + stripH, true);
        }

        // Nitro flame: three nested layers pointing back from the car's tail.
        private static readonly System.Windows.Media.Geometry FlameA =
            System.Windows.Media.Geometry.Parse("M36 12 L14 3 Q20 12 8 12 Q20 12 14 21 Z");
        /// <summary>
        /// Layers are drawn largest first, so each smaller one shows on top. All three share the
        /// tip at (36, 12).
        /// </summary>
        private static readonly System.Windows.Media.Geometry FlameB =
            System.Windows.Media.Geometry.Parse("M36 12 L22 7 Q26 12 16 12 Q26 12 22 17 Z");
        private static readonly System.Windows.Media.Geometry FlameC =
            System.Windows.Media.Geometry.Parse("M36 12 L28 10 Q30 12 26 12 Q30 12 28 14 Z");
    }
}
