/*
 * Builds the WPF pieces of the typing lessons: hand art with lit fingers, course cover cards,
 * keycaps and per-key stat chips, a keypress rhythm chart, per-finger accuracy bars, stat tiles,
 * progress bars, a full on-screen keyboard and short synthesized beeps. Each public method is a
 * static factory that returns a new element tree for the caller to place. Keyboard draws the Rows
 * table, asks LearnKeys for each key face, colours cells through HeatFor, and can lay Hands over
 * the lower rows. Apart from constant colour and shape tables and Rows, built once, the only state
 * kept between calls is the lazily loaded hands bitmap and the cache of beep players.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using GT.Core.Learn;
using GT.Core.Text;
using GT.Core.Keyboards;

namespace GT.Windows.Views.Learn
{
    public static class LearnWidgets
    {
        // ---------------- L translator
        public static System.Func<string, string, string> TFor(Course c)
        {
            // Courses in any other language get L.T unchanged. For Hindi courses the setting is
            // read once here and captured, so a delegate obtained earlier keeps its language after
            // the setting changes, and callers must call TFor again to follow it.
            if (c.Language != "hindi") return L.T;
            // Any value other than "en", null included, selects the Hindi wording, which the
            // returned function takes as its second argument.
            bool hi = Store.GetLearnUi().HindiCourseLang != "en";
            return (en, h) => hi ? h : en;
        }

        // ---------------- colours
        private static readonly Dictionary<string, Brush> FingerBg = new Dictionary<string, Brush>
        {
            ["lp"] = Rgba(255, 134, 208, .22), ["lr"] = Rgba(255, 150, 0, .22), ["lm"] = Rgba(255, 200, 0, .25),
            ["li"] = Rgba(88, 204, 2, .22), ["ri"] = Rgba(28, 176, 246, .22), ["rm"] = Rgba(206, 130, 255, .25),
            ["rr"] = Rgba(0, 205, 156, .22), ["rp"] = Rgba(255, 75, 75, .20), ["th"] = Rgba(150, 150, 150, .18),
        };
        /// <summary>
        /// The alpha is given as a fraction from 0 to 1 and scaled to a byte, so .22 becomes
        /// Math.Round(56.1) = 56 and .25 becomes 64.
        /// </summary>
        private static SolidColorBrush Rgba(byte r, byte g, byte b, double a) =>
            new SolidColorBrush(Color.FromArgb((byte)System.Math.Round(a * 255), r, g, b));
        /// <summary>
        /// Parses a colour string with WPF's ColorConverter; a string it cannot parse makes the
        /// converter throw instead of returning a default.
        /// </summary>
        public static Color C(string hex) => (Color)ColorConverter.ConvertFromString(hex);

        /// <summary>
        /// Loaded on the first Hands call and then shared by every hands canvas built afterwards.
        /// </summary>
        private static BitmapImage _handsImg;
        public static FrameworkElement Hands(IEnumerable<string> fingers, bool ghost = false, double maxWidth = 576)
        {
            // A null finger list gives an empty set, so the hands are drawn with no finger lit.
            var fs = new HashSet<string>(fingers ?? Enumerable.Empty<string>());
            var H = Courses.Hands;
            var canvas = new Canvas { Width = H.W, Height = H.H };
            if (_handsImg == null)
            {
                _handsImg = new BitmapImage(new System.Uri("pack://application:,,,/Assets/learn/hands.png"));
                // Freezing makes the bitmap read-only, which lets the one cached instance be
                // shared by many Image elements.
                _handsImg.Freeze();
            }
            // The ghost form, used by Keyboard when it lays the hands over the keys, dims the
            // picture to 62% opacity.
            canvas.Children.Add(new Image { Source = _handsImg, Width = H.W, Height = H.H, Opacity = ghost ? .62 : 1 });
            // The cast requires Ui.B("Yellow") to be a SolidColorBrush; only its colour is kept,
            // because it is reused at full and at half alpha below.
            var highlight = ((SolidColorBrush)Ui.B("Yellow")).Color;
            // Each shape key in Parts is looked up in Courses.Hands.Shapes, so that table must
            // hold all ten keys; both thumb shapes share the id "th", so lighting "th" lights both
            // thumbs.
            foreach (var (key, id) in Parts)
            {
                var sh = H.Shapes[key];
                var g = Geometry.Parse(sh.D);
                // Tip holds the fingertip point in canvas units; thumbs get a 30-unit disc and
                // fingers a 24-unit one.
                double tx = sh.Tip[0], ty = sh.Tip[1], r = id == "th" ? 30 : 24;
                bool on = fs.Contains(id);
                // Lit fingers take the highlight colour at .9 opacity; unlit ones keep their own
                // Tip colour at .55.
                canvas.Children.Add(new Ellipse
                {
                    Width = r * 2, Height = r * 2, Fill = new SolidColorBrush(on ? highlight : Tip[id]),
                    Opacity = on ? .9 : .55, Clip = g,
                });
                // A clip is expressed in the clipped element's own coordinates, while the shape
                // path is in canvas coordinates, so a copy of the path is shifted by minus the
                // disc's top-left corner. The disc then shows only where it overlaps its finger
                // outline.
                var around = g.Clone();
                around.Transform = new TranslateTransform(-(tx - r), -((ty + r * .75) - r));
                (canvas.Children[canvas.Children.Count - 1] as Ellipse).Clip = around;
                // The disc is centred at (tx, ty + .75r), below the tip point. For tx = 100, ty =
                // 50 and r = 24 its top-left is (76, 44) and its centre is (100, 68).
                Canvas.SetLeft(canvas.Children[canvas.Children.Count - 1], tx - r);
                Canvas.SetTop(canvas.Children[canvas.Children.Count - 1], (ty + r * .75) - r);
                // Unlit fingers end at the tip disc; only lit ones get the glowing outline below.
                if (!on) continue;
                bool thumb = id == "th";
                // Fingers fade straight down the canvas over their full Len. A thumb fades over .8
                // Len downward and .45 Len sideways, toward the left when its tip lies in the left
                // half of the canvas. A left thumb with Len 100 ends its gradient at (tx − 45, ty
                // + 80).
                double sx = thumb ? (tx < H.W / 2 ? -1 : 1) * sh.Len * .45 : 0, sy = thumb ? sh.Len * .8 : sh.Len;
                // Absolute mapping puts the gradient end points in the same canvas units as the
                // shape, so the mask follows the real finger instead of its bounding box.
                var grad = new LinearGradientBrush
                {
                    MappingMode = BrushMappingMode.Absolute, StartPoint = new Point(tx, ty), EndPoint = new Point(tx + sx, ty + sy),
                };
                // Used as the path's opacity mask, these stops keep the outline fully visible at
                // the tip, at 80% (alpha 204) just past halfway, and invisible at the far end.
                grad.GradientStops.Add(new GradientStop(Colors.White, 0));
                grad.GradientStops.Add(new GradientStop(Color.FromArgb(204, 255, 255, 255), .55));
                grad.GradientStops.Add(new GradientStop(Color.FromArgb(0, 255, 255, 255), 1));
                // The fill uses the highlight colour at alpha 128, about half strength, with a
                // thick rounded stroke drawn in the full colour.
                canvas.Children.Add(new Path
                {
                    Data = g, Fill = new SolidColorBrush(Color.FromArgb(128, highlight.R, highlight.G, highlight.B)),
                    Stroke = new SolidColorBrush(highlight), StrokeThickness = 7, StrokeLineJoin = PenLineJoin.Round,
                    OpacityMask = grad,
                });
            }
            // Fade the lower edge of the hands out.
            var fade = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(0, 1) };
            // With the default relative mapping this keeps the top 78% of the canvas fully opaque
            // and fades it to transparent at the bottom edge.
            fade.GradientStops.Add(new GradientStop(Colors.White, .78));
            fade.GradientStops.Add(new GradientStop(Colors.Transparent, 1));
            canvas.OpacityMask = fade;
            // The canvas keeps its native size inside the Viewbox, which scales it uniformly and
            // caps the displayed width at maxWidth, 576 by default.
            return new Viewbox { Child = canvas, MaxWidth = maxWidth, Stretch = Stretch.Uniform, HorizontalAlignment = HorizontalAlignment.Center };
        }

        /// <summary>
        /// The same hues as FingerBg at full opacity, used for the tip discs of unlit fingers.
        /// </summary>
        private static readonly Dictionary<string, Color> Tip = new Dictionary<string, Color>
        {
            ["lp"] = Color.FromRgb(255, 134, 208), ["lr"] = Color.FromRgb(255, 150, 0), ["lm"] = Color.FromRgb(255, 200, 0),
            ["li"] = Color.FromRgb(88, 204, 2), ["ri"] = Color.FromRgb(28, 176, 246), ["rm"] = Color.FromRgb(206, 130, 255),
            ["rr"] = Color.FromRgb(0, 205, 156), ["rp"] = Color.FromRgb(255, 75, 75), ["th"] = Color.FromRgb(150, 150, 150),
        };

        // Both thumb shapes map to the single "th" finger id.
        private static readonly (string, string)[] Parts =
        {
            ("lp", "lp"), ("lr", "lr"), ("lm", "lm"), ("li", "li"), ("thL", "th"),
            ("thR", "th"), ("ri", "ri"), ("rm", "rm"), ("rr", "rr"), ("rp", "rp"),
        };

        // ---------------- course covers
        public static FrameworkElement Cover(string courseId)
        {
            // Each course's cover reads its three letter rows from these arrays, which must each
            // hold exactly three rows, since the drawing loop indexes rows 0 to 2.
            string[][] qwerty =
            {
                "QWERTYUIOP".Select(ch => ch.ToString()).ToArray(),
                "ASDFGHJKL".Select(ch => ch.ToString()).ToArray(),
                "ZXCVBNM".Select(ch => ch.ToString()).ToArray(),
            };
            string[][] inscript =
            {
                new[] { "ौ", "ै", "ा", "ी", "ू", "ब", "ह", "ग", "द", "ज" },
                new[] { "ो", "े", "्", "ि", "ु", "प", "र", "क", "त" },
                new[] { "ॆ", "ं", "म", "न", "व", "ल", "स" },
            };
            string[][] kruti =
            {
                new[] { "ु", "ू", "म", "त", "ज", "ल", "न", "प", "व", "च" },
                new[] { "ं", "े", "क", "ि", "ह", "ी", "र", "ा", "स" },
                new[] { "्र", "ग", "ब", "अ", "इ", "द", "उ" },
            };
            // Picks the letter rows, the two background gradient tones, the badge text and whether
            // the Hindi font is used. Both Remington and Kruti Dev covers show the kruti rows, and
            // any unknown id falls through to the QWERTY cover.
            var (keys, bg, bg2, tag, hin) = courseId switch
            {
                "kruti-dev" => (kruti, "Orange", "RedDark", "KRUTI DEV", true),
                "mangal-inscript" => (inscript, "Purple", "BlueDark", "INSCRIPT", true),
                "mangal-remington" => (kruti, "Teal", "BlueDark", "REMINGTON", true),
                _ => (qwerty, "Blue", "BlueDark", "QWERTY", false),
            };
            // One colour for each home-row key, by position; the home row (row 1) of each key set
            // must therefore have at most nine keys, or cols[k] goes out of range.
            string[] cols = { "Pink", "Orange", "Yellow", "Green", "Green", "Green", "Green", "Yellow", "Orange" };
            var c = new Canvas { Width = 400, Height = 210, ClipToBounds = true };
            c.Children.Add(new Rectangle
            {
                Width = 400, Height = 210,
                Fill = new LinearGradientBrush(((SolidColorBrush)Ui.B(bg)).Color, ((SolidColorBrush)Ui.B(bg2)).Color, new Point(0, 0), new Point(1, 1)),
            });
            // Draws a faint disc centred at (cx, cy); the two calls below sit partly outside the
            // canvas, and ClipToBounds trims them to the card.
            void Circle(double cx, double cy, double r)
            {
                var e = new Ellipse { Width = r * 2, Height = r * 2, Fill = Ui.B("ScreenInk"), Opacity = .08 };
                Canvas.SetLeft(e, cx - r); Canvas.SetTop(e, cy - r); c.Children.Add(e);
            }
            Circle(370, 20, 80); Circle(10, 210, 70);
            // Each row starts further right than the one above, like a staggered keyboard.
            int[] off = { 0, 11, 25 };
            for (int row = 0; row < 3; row++)
            {
                for (int k = 0; k < keys[row].Length; k++)
                {
                    // Keys are 30 wide on a 34 pitch, and rows sit 40 apart. Key 3 of row 1 lands
                    // at x = 28 + 11 + 3 × 34 = 141 and y = 26 + 40 = 66.
                    double x = 28 + off[row] + k * 34, y = 26 + row * 40;
                    bool home = row == 1;
                    // The shadow is drawn first and 4 units lower, so the cap added next covers
                    // all of it except a strip along its lower edge, which makes the key look
                    // raised.
                    var sh = new Rectangle { Width = 30, Height = 32, RadiusX = 8, RadiusY = 8, Fill = Ui.B(home ? "Screen" : "LineStrong"), Opacity = home ? .45 : 1 };
                    Canvas.SetLeft(sh, x); Canvas.SetTop(sh, y + 4); c.Children.Add(sh);
                    var cap = new Rectangle
                    {
                        Width = 30, Height = 32, RadiusX = 8, RadiusY = 8,
                        Fill = home ? Ui.B(cols[k]) : Ui.B("Bg"), Opacity = home ? 1 : .92,
                    };
                    Canvas.SetLeft(cap, x); Canvas.SetTop(cap, y); c.Children.Add(cap);
                    var tb = new TextBlock
                    {
                        Text = keys[row][k], Width = 30, TextAlignment = TextAlignment.Center,
                        FontSize = hin ? 17 : 15, FontWeight = FontWeights.Black,
                        Foreground = Ui.B(home ? "Screen" : "ScreenSub"),
                        FontFamily = hin ? Ui.F("Hindi") : Ui.F("Sans"),
                    };
                    Canvas.SetLeft(tb, x); Canvas.SetTop(tb, y + 4); c.Children.Add(tb);
                    // Adds a small bar near the bottom of the fourth and seventh home-row keys; on
                    // the QWERTY cover these are F and J.
                    if (home && (k == 3 || k == 6))
                    {
                        var bump = new Rectangle { Width = 12, Height = 2.5, RadiusX = 1.2, RadiusY = 1.2, Fill = Ui.B("Screen") };
                        Canvas.SetLeft(bump, x + 9); Canvas.SetTop(bump, y + 28); c.Children.Add(bump);
                    }
                }
            }
            // The badge sits in the lower-left corner, below the key rows, which end at about y =
            // 138.
            var badge = new Border
            {
                CornerRadius = new System.Windows.CornerRadius(12), Background = Ui.B("Yellow"),
                Padding = new System.Windows.Thickness(13, 3, 13, 4),
                Child = new TextBlock { Text = tag, FontSize = 13, FontWeight = FontWeights.Black, Foreground = Ui.B("Screen") },
            };
            Canvas.SetLeft(badge, 28); Canvas.SetTop(badge, 170); c.Children.Add(badge);
            // The mascot sits in the lower-right corner, clear of the keys and the badge.
            var pingu = Ui.Pingu("wink", 96);
            Canvas.SetLeft(pingu, 300); Canvas.SetTop(pingu, 116); c.Children.Add(pingu);
            // UniformToFill fills the space given to the cover, cropping whichever side overflows,
            // instead of leaving empty bands.
            return new Viewbox { Child = c, Stretch = Stretch.UniformToFill };
        }

        // ---------------- keycaps
        private static string AccTone(double a) => a >= 97 ? "GreenDark" : a >= 85 ? "InkStrong" : "RedDark";

        /// <summary>The character a key types, with its key name (and Shift mark) beneath.</summary>
        public static Border KeyCap(string keyboard, string id, double size = 18)
        {
            // The key's character, its key name and whether Shift is needed all come from
            // LearnKeys.KeyCap; the name gets a "⇧ " prefix when Shift is needed.
            var (ch, label, shift) = LearnKeys.KeyCap(keyboard, id);
            var stack = new StackPanel();
            stack.Children.Add(new TextBlock
            {
                Text = ch, FontFamily = Ui.F("Hindi"), FontSize = size, FontWeight = FontWeights.Black,
                Foreground = Ui.B("InkStrong"), HorizontalAlignment = HorizontalAlignment.Center,
            });
            stack.Children.Add(new TextBlock
            {
                Text = shift ? "⇧ " + label : label, FontSize = 10, FontWeight = FontWeights.Black,
                Foreground = Ui.B("Muted"), HorizontalAlignment = HorizontalAlignment.Center,
            });
            // The thicker bottom border (4 against 2) gives the cap its pressed-key depth;
            // MinWidth keeps one-letter caps from shrinking narrower than 40.
            return new Border
            {
                MinWidth = 40, CornerRadius = new System.Windows.CornerRadius(8),
                BorderThickness = new System.Windows.Thickness(2, 2, 2, 4), BorderBrush = Ui.B("Line"), Background = Ui.B("Bg"),
                Padding = new System.Windows.Thickness(8, 2, 8, 2), Child = stack,
            };
        }

        /// <summary>A chip per key: its keycap with accuracy and average time.</summary>
        public static UIElement KeyChips(string keyboard, IEnumerable<(string id, double acc, double avgMs)> keys, System.Func<string, string, string> t)
        {
            // Chips wrap onto new lines when the panel is narrow; each chip has an 8-unit right
            // and bottom margin as its gap.
            var panel = new WrapPanel { Margin = new System.Windows.Thickness(0, 12, 0, 0) };
            foreach (var k in keys)
            {
                var row = new StackPanel { Orientation = Orientation.Horizontal };
                row.Children.Add(KeyCap(keyboard, k.id, 18));
                var stats = new StackPanel { Margin = new System.Windows.Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
                // AccTone colours the accuracy by percent: 97 and above takes the dark green tone,
                // 85 to under 97 the strong ink, and anything lower the dark red, so 90 shows in
                // ink.
                stats.Children.Add(Ui.Text($"{Js.Round(k.acc)}%", 14, FontWeights.Black, AccTone(k.acc)));
                // The time line is added only when avgMs is positive. Milliseconds are divided by
                // 1000 before formatting, so 850 ms is passed as 0.85 and followed by the unit the
                // translator picks.
                if (k.avgMs > 0) stats.Children.Add(Ui.Text(Js.ToFixed(k.avgMs / 1000, 2) + " " + t("s", "से."), 12, FontWeights.Bold, "Muted"));
                row.Children.Add(stats);
                panel.Children.Add(new Border
                {
                    CornerRadius = new System.Windows.CornerRadius(16), BorderThickness = new System.Windows.Thickness(2), BorderBrush = Ui.B("Line"),
                    Background = Ui.B("Surface2"), Padding = new System.Windows.Thickness(12, 8, 12, 8), Margin = new System.Windows.Thickness(0, 0, 8, 8),
                    Child = row,
                });
            }
            return panel;
        }

        /// Bars for the time between your keypresses.
        public static UIElement RhythmStrip(IList<double> gaps, System.Func<string, string, string> t)
        {
            // With fewer than five gaps no chart is drawn; a hint asking the user to type more is
            // returned in its place.
            if (gaps.Count < 5)
            {
                var few = Ui.Text(t("Type a little more to see your rhythm.", "लय देखने के लिए थोड़ा और टाइप करें।"), 14, FontWeights.SemiBold, "Muted", true);
                few.Margin = new System.Windows.Thickness(0, 12, 0, 0);
                return few;
            }
            // Only the newest 160 gaps are charted; earlier ones are dropped from the front of the
            // list.
            var g = gaps.Skip(System.Math.Max(0, gaps.Count - 160)).ToList();
            // The chart scale is capped at 3000 ms, so one long pause cannot flatten every other
            // bar; longer gaps are drawn at full height.
            double W = 640, H = 90, max = System.Math.Min(3000, g.Max());
            var s = g.OrderBy(x => x).ToList();
            // The median is the element at index Count / 2 of the sorted copy, the upper middle
            // for even counts: sorted gaps [100, 120, 130, 150, 200, 900] give 150. Each bar's
            // slot is 640 / Count wide, so 160 gaps give 4-unit slots.
            double med = s[s.Count >> 1], barW = W / g.Count;
            var canvas = new Canvas { Width = W, Height = H + 4 };
            // The dashed line's y is measured down from the top, so a larger median draws higher;
            // the median is capped at the scale like the bars.
            double medY = H - System.Math.Min(med, max) / max * H;
            canvas.Children.Add(new Line
            {
                X1 = 0, X2 = W, Y1 = medY, Y2 = medY,
                Stroke = Ui.B("LineStrong"), StrokeDashArray = new DoubleCollection { 4, 4 }, StrokeThickness = 1,
            });
            // Bars are at least 2 units tall and 1 unit wide so very small gaps stay visible. A
            // gap more than 2.5 times the median is drawn orange, so with a median of 150 a 900 ms
            // gap, above 375, is marked as a stop.
            for (int i = 0; i < g.Count; i++)
            {
                double h = System.Math.Max(2, System.Math.Min(g[i], max) / max * H);
                var r = new Rectangle
                {
                    Width = System.Math.Max(1, barW - 2), Height = h,
                    RadiusX = System.Math.Min(2, barW / 3), RadiusY = System.Math.Min(2, barW / 3),
                    Fill = Ui.B(g[i] > med * 2.5 ? "Orange" : "Primary"),
                    // Native tooltip on hover — cheaper than a real hit
                    // target here, and WPF gives us one for free.
                    ToolTip = $"{g[i]} ms",
                };
                // Each bar is inset 1 unit into its slot and hangs from the bottom edge, so its
                // top sits at H minus its height.
                Canvas.SetLeft(r, i * barW + 1); Canvas.SetTop(r, H - h); canvas.Children.Add(r);
            }
            var panel = new StackPanel { Margin = new System.Windows.Thickness(0, 12, 0, 0) };
            panel.Children.Add(new Viewbox { Child = canvas, Stretch = Stretch.Uniform });
            // The legend repeats the median value in milliseconds in both languages.
            var note = Ui.Text(t($"Dashed line: your typical gap, {med} ms. Orange: stops.", $"डैश लाइन: आपका सामान्य अंतर, {med} ms। नारंगी: रुकना।"), 12, FontWeights.Bold, "Muted", true);
            note.Margin = new System.Windows.Thickness(0, 4, 0, 0);
            panel.Children.Add(note);
            return panel;
        }

        /// Per-finger accuracy bars.
        public static UIElement FingerBars(IDictionary<string, FingerStat> fingers, System.Func<string, string, string> t)
        {
            var col = new StackPanel { Margin = new System.Windows.Thickness(0, 12, 0, 0) };
            // Fingers are listed left hand to right hand; "th" is not in this list, so thumbs get
            // no bar.
            var order = new[] { "lp", "lr", "lm", "li", "ri", "rm", "rr", "rp" };
            foreach (var id in order)
            {
                // Fingers absent from the dictionary or with no presses at all are skipped, which
                // also keeps the division below from having a zero divisor.
                if (!fingers.TryGetValue(id, out var f) || f.N + f.Miss == 0) continue;
                // Accuracy is scaled by 1000 and divided by 10 after Js.Round, giving a percentage
                // with one decimal place: 47 hits and 3 misses give 940 / 10 = 94.
                double acc = Js.Round((double)f.N / (f.N + f.Miss) * 1000) / 10;
                var row = new Grid
                {
                    Margin = new System.Windows.Thickness(0, 0, 0, 8),
                    ToolTip = $"{f.N + f.Miss} {t("presses", "बार दबाया")}",
                };
                // The label column is fixed at 176, the percentage at 64, and the bar takes
                // whatever width is left.
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(176) });
                row.ColumnDefinitions.Add(new ColumnDefinition());
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(64) });
                // FingerLabel[id] holds the English label at index 0 and the Hindi one at index 1;
                // the Hindi font is set because either may be shown.
                var label = Ui.Text(t(LearnKeys.FingerLabel[id][0], LearnKeys.FingerLabel[id][1]), 14, FontWeights.Bold, "Ink");
                label.FontFamily = Ui.F("Hindi");
                row.Children.Add(label);
                var bar = new Grid { Height = 12, Margin = new System.Windows.Thickness(8, 0, 8, 0) };
                bar.Children.Add(new Border { CornerRadius = new System.Windows.CornerRadius(6), Background = Ui.B("Surface2") });
                var fill = new Border
                {
                    CornerRadius = new System.Windows.CornerRadius(6),
                    Background = Ui.B(acc >= 97 ? "Green" : acc >= 85 ? "Yellow" : "Red"),
                    HorizontalAlignment = HorizontalAlignment.Left,
                };
                // The fill width can only be set once the bar has an actual width, so it is
                // recalculated on every resize as that width times acc / 100.
                bar.SizeChanged += (sender, ev) => { fill.Width = bar.ActualWidth * acc / 100; };
                bar.Children.Add(fill);
                Grid.SetColumn(bar, 1); row.Children.Add(bar);
                // The percentage text uses the same tones as AccTone, while the bar fill uses the
                // brighter green, yellow and red at the same 97 and 85 cutoffs.
                var pct = Ui.Text(Js.ToJsString(acc) + "%", 14, FontWeights.Black, AccTone(acc), false);
                pct.HorizontalAlignment = HorizontalAlignment.Right;
                Grid.SetColumn(pct, 2);
                row.Children.Add(pct);
                col.Children.Add(row);
            }
            return col;
        }

        /// <summary>
        /// Builds a stat card: a small centred caption above a large value.
        /// </summary>
        public static Border Tile(string label, string value, string unit = null)
        {
            var stack = new StackPanel();
            var eye = Ui.Eyebrow(label);
            eye.HorizontalAlignment = HorizontalAlignment.Center;
            stack.Children.Add(eye);
            var v = new TextBlock
            {
                FontSize = 28, FontWeight = FontWeights.Black, Foreground = Ui.B("InkStrong"),
                HorizontalAlignment = HorizontalAlignment.Center, Margin = new System.Windows.Thickness(0, 4, 0, 0),
            };
            v.Inlines.Add(new Run(value));
            // The unit is an optional run in the same text block, smaller and muted, separated
            // from the value by one space.
            if (unit != null) v.Inlines.Add(new Run(" " + unit) { FontSize = 14, FontWeight = FontWeights.ExtraBold, Foreground = Ui.B("Muted") });
            stack.Children.Add(v);
            var card = Ui.Card(stack, new System.Windows.Thickness(12));
            card.Margin = new System.Windows.Thickness(6);
            return card;
        }

        /// <summary>
        /// A small inline key with the same raised bottom border as KeyCap, for key names in
        /// running text.
        /// </summary>
        public static Border Kbd(string text) => new Border
        {
            CornerRadius = new System.Windows.CornerRadius(6), BorderThickness = new System.Windows.Thickness(2, 2, 2, 4), BorderBrush = Ui.B("Line"),
            Background = Ui.B("Bg"), Padding = new System.Windows.Thickness(6, 0, 6, 0), Margin = new System.Windows.Thickness(2, 0, 2, 0),
            Child = new TextBlock { Text = text, FontFamily = Ui.F("Hindi"), FontSize = 14, FontWeight = FontWeights.Black, Foreground = Ui.B("InkStrong") },
        };

        /// <summary>
        /// A rounded track with a left-aligned fill whose width follows pct.
        /// </summary>
        public static Grid Bar(double pct, string fill = "Primary", double height = 12)
        {
            var g = new Grid { Height = height };
            g.Children.Add(new Border { CornerRadius = new System.Windows.CornerRadius(height / 2), Background = Ui.B("Surface2") });
            var f = new Border { CornerRadius = new System.Windows.CornerRadius(height / 2), Background = Ui.B(fill), HorizontalAlignment = HorizontalAlignment.Left };
            // pct is capped at 100 and the width at 0 below, so 150 fills the whole track and a
            // negative value shows no fill; the width is recalculated whenever the track resizes.
            g.SizeChanged += (s, e) => { f.Width = System.Math.Max(0, g.ActualWidth * System.Math.Min(100, pct) / 100); };
            g.Children.Add(f);
            return g;
        }

        // ---------------- sound
        private static readonly Dictionary<string, System.Media.SoundPlayer> Beeps = new Dictionary<string, System.Media.SoundPlayer>();

        /// <summary>Plays a short sine tone, built once as 16-bit mono WAV and cached.</summary>
        public static void Beep(double freq, double dur, double vol = .04, bool ramp = true)
        {
            try
            {
                // Each distinct frequency, duration, volume and ramp combination is built once and
                // its player cached under this text key.
                var key = $"{freq}/{dur}/{vol}/{ramp}";
                if (!Beeps.TryGetValue(key, out var player))
                {
                    // The tone is sampled at 22050 per second, so a 0.1-second beep has 2205
                    // samples, or 4410 data bytes at two bytes each.
                    int samples = (int)(22050 * dur);
                    var ms = new System.IO.MemoryStream();
                    var w = new System.IO.BinaryWriter(ms);
                    // Writes a standard 44-byte WAV header: the RIFF size is 36 plus the data
                    // size, then a 16-byte PCM fmt chunk with one channel, a 22050 sample rate,
                    // 44100 bytes per second (22050 × 2), 2-byte blocks and 16 bits per sample,
                    // then the data chunk size.
                    w.Write("RIFF".ToCharArray());
                    w.Write(36 + samples * 2);
                    w.Write("WAVE".ToCharArray());
                    w.Write("fmt ".ToCharArray());
                    w.Write(16);
                    w.Write((short)1);
                    w.Write((short)1);
                    w.Write(22050);
                    w.Write(44100);
                    w.Write((short)2);
                    w.Write((short)16);
                    w.Write("data".ToCharArray());
                    w.Write(samples * 2);
                    for (int i = 0; i < samples; i++)
                    {
                        // With the ramp on, the amplitude decays exponentially from vol at the
                        // first sample toward 0.0001 at the end. For vol .04 the halfway amplitude
                        // is .04 × √(.0025) = .002.
                        double amp = ramp ? vol * System.Math.Pow(0.0001 / vol, (double)i / samples) : vol;
                        // The sine is scaled by four times the amplitude before conversion to a
                        // 16-bit sample, so the default .04 peaks at .16 of full scale.
                        w.Write((short)(System.Math.Sin(2 * System.Math.PI * freq * i / 22050) * amp * 4 * 32767));
                    }
                    // The stream is rewound so the player reads the WAV from its start, and Load
                    // reads it in before the first Play.
                    ms.Position = 0;
                    player = new System.Media.SoundPlayer(ms);
                    player.Load();
                    Beeps[key] = player;
                }
                // Any exception while building or playing the tone is caught and discarded, so the
                // call returns without sound.
                player.Play();
            }
            catch (System.Exception)
            {
            }
        }

        // ---------------- keyboard rows
        private static (string, int, string)[][] BuildRows()
        {
            // Each entry is a key code, a width in star units and a fixed caption. A null caption
            // marks a character key whose face is looked up when the keyboard is drawn.
            var a = Layouts.KeyRows;
            return new[]
            {
                a[0].Select(c => (c, 4, (string)null)).Concat(new[] { ("Backspace", 8, "Backspace") }).ToArray(),
                new[] { ("Tab", 6, "Tab") }.Concat(a[1].Take(12).Select(c => (c, 4, (string)null))).Concat(new[] { ("Backslash", 6, (string)null) }).ToArray(),
                new[] { ("CapsLock", 7, "Caps") }.Concat(a[2].Select(c => (c, 4, (string)null))).Concat(new[] { ("Enter", 9, "Enter") }).ToArray(),
                new[] { ("ShiftLeft", 9, "Shift") }.Concat(a[3].Select(c => (c, 4, (string)null))).Concat(new[] { ("ShiftRight", 11, "Shift") }).ToArray(),
                new[] { ("ControlLeft", 6, "Ctrl"), ("AltLeft", 6, "Alt"), ("Space", 36, "Space"), ("AltRight", 6, "Alt"), ("ControlRight", 6, "Ctrl") },
            };
        }

        /// <summary>
        /// Built once when the type initializes and shared by every Keyboard call.
        /// </summary>
        private static readonly (string, int, string)[][] Rows = BuildRows();

        public static FrameworkElement Keyboard(string keyboard, string lit = null, string litShift = null, string wrong = null, bool mods = false,
            IDictionary<string, string> heat = null, bool fingerColours = false, IEnumerable<string> hands = null,
            System.Action<string> onTap = null, IEnumerable<string> locked = null)
        {
            // Keys listed in locked are drawn dark with light text, as held keys.
            var latched = new HashSet<string>(locked ?? Enumerable.Empty<string>());
            // Every keyboard id other than "qwerty" is treated as a Hindi layout, which changes
            // which text goes on the face and adds the Latin key name in the corner.
            bool hindi = keyboard != "qwerty";
            var rows = new StackPanel();
            foreach (var row in Rows)
            {
                var grid = new Grid { Margin = new System.Windows.Thickness(0, 0, 0, 5) };
                // Widths are star units, so each key's share of the row is its width over the row
                // total: in the bottom row Space takes 36 of 60.
                foreach (var (_, width, _) in row)
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(width, System.Windows.GridUnitType.Star) });
                for (int i = 0; i < row.Length; i++)
                {
                    var (code, _, name) = row[i];
                    var face = new Grid();
                    if (name != null)
                        face.Children.Add(new TextBlock
                        {
                            Text = name, FontSize = 12, FontWeight = FontWeights.Bold, Foreground = Ui.B("Muted"),
                            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
                        });
                    else
                    {
                        // LearnKeys.KeyId combines the key code with the mods flag before the key
                        // face is looked up.
                        var (ch, label, _) = LearnKeys.KeyCap(keyboard, LearnKeys.KeyId(code, mods));
                        // English keys show their printed letter; Hindi keys the letter they type, the Latin key in the corner.
                        string main = hindi ? ch : code.StartsWith("Key") ? label : ch;
                        face.Children.Add(new TextBlock
                        {
                            Text = main, FontFamily = Ui.F("Hindi"), FontSize = hindi ? 17 : 15, FontWeight = FontWeights.Black,
                            Foreground = Ui.B(latched.Contains(code) ? "Bg" : "InkStrong"),
                            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
                        });
                        // Hindi layouts add the key's name, from the same lookup, small in the
                        // top-left corner.
                        if (hindi)
                            face.Children.Add(new TextBlock
                            {
                                Text = label, FontSize = 9, FontWeight = FontWeights.Bold, Foreground = Ui.B("Muted"),
                                HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top,
                                Margin = new System.Windows.Thickness(4, 1, 0, 0),
                            });
                    }
                    // Later assignments win: the heat tone, else the finger colour, else a neutral
                    // fill; then the locked look, then the yellow target, and last the red
                    // wrong-key colour, so a key that is both lit and wrong shows red.
                    string tone = HeatFor(heat, code);
                    Brush bg = tone != null ? Ui.B(tone)
                        : fingerColours ? FingerBg[LearnKeys.FingerOf(code)]
                        : Ui.B(name != null ? "Surface2" : "Bg");
                    Brush edge = Ui.B("Line");
                    if (latched.Contains(code)) { bg = Ui.B("InkStrong"); edge = Ui.B("InkStrong"); }
                    if (code == lit || code == litShift) { bg = Ui.B("Yellow"); edge = Ui.B("YellowDark"); }
                    if (code == wrong) { bg = Ui.B("RedSoft"); edge = Ui.B("Red"); }
                    var cell = new Border
                    {
                        Height = 44, CornerRadius = new System.Windows.CornerRadius(8), BorderThickness = new System.Windows.Thickness(1, 1, 1, 3),
                        Margin = new System.Windows.Thickness(0, 0, 5, 0), Background = bg, BorderBrush = edge, Child = face,
                    };
                    if (onTap != null)
                    {
                        cell.Cursor = System.Windows.Input.Cursors.Hand;
                        // Marking the press handled keeps an enclosing handler from also reacting
                        // to the same click; the key code, not its character, is passed on.
                        cell.MouseLeftButtonDown += (s, e) => { e.Handled = true; onTap(code); };
                    }
                    Grid.SetColumn(cell, i);
                    grid.Children.Add(cell);
                }
                rows.Children.Add(grid);
            }
            var body = new Grid();
            body.Children.Add(rows);
            if (hands != null)
            {
                // The hands lie over the lower rows, as on a desk; the keys stay clickable through them.
                var art = Hands(hands, true);
                // The ghost hands are pinned to the bottom and, by hit-test being off, let clicks
                // pass through to the keys beneath.
                art.VerticalAlignment = VerticalAlignment.Bottom;
                art.IsHitTestVisible = false;
                // A negative bottom margin lets the hands run 24 units past the bottom row, so the
                // fingers reach into the padding.
                art.Margin = new System.Windows.Thickness(0, 0, 0, -24);
                body.Children.Add(art);
            }
            // Every cell carries a 5-unit right margin, so the right padding is 12 − 5 = 7 to
            // leave equal space on both sides.
            return new Border
            {
                Child = body, BorderBrush = Ui.B("Line"), BorderThickness = new System.Windows.Thickness(2),
                CornerRadius = new System.Windows.CornerRadius(16), Background = Ui.B("Surface2"),
                Padding = new System.Windows.Thickness(12, 12, 7, 7),
            };
        }

        /// <summary>The heat colour of a key, the worse of its plain and shifted presses.</summary>
        private static string HeatFor(IDictionary<string, string> heat, string code)
        {
            // A null heat map means no key is coloured by heat.
            if (heat == null) return null;
            string[] worse = { "RedSoft", "YellowSoft", "GreenSoft" };
            heat.TryGetValue(code, out var plain);
            // A shifted press of a key is stored under its code followed by "+".
            heat.TryGetValue(code + "+", out var shifted);
            // When only one of the two tones exists it is used as is; when neither exists the
            // result is null.
            if (plain == null || shifted == null) return plain ?? shifted;
            // Tones outside the list rank after all three, so they lose to any known tone. Plain
            // "GreenSoft" against shifted "RedSoft" ranks 2 against 0 and returns "RedSoft"; on a
            // tie the plain tone is kept.
            int Rank(string tone) { int i = System.Array.IndexOf(worse, tone); return i < 0 ? worse.Length : i; }
            return Rank(plain) <= Rank(shifted) ? plain : shifted;
        }

        /// <summary>Heat colour for a key — null when it hasn't been tried yet.</summary>
        public static string HeatOf(double n, double miss)
        {
            // A key with no hits and no misses has no tone, which Keyboard treats as "not coloured
            // by heat".
            double tried = n + miss;
            if (tried == 0) return null;
            double p = n / tried;
            // Uses the same cutoffs as AccTone, as fractions: 9 hits and 1 miss give .9, which is
            // below .97 but at least .85, so "YellowSoft".
            return p >= .97 ? "GreenSoft" : p >= .85 ? "YellowSoft" : "RedSoft";
        }
    }
}
