/*
 * Runs a falling-words typing game in which words drop into a pit. The player locks onto a word by
 * typing its first key, then completes it key by key, and play ends when the pit fills. The
 * constructor moves FieldBox into a bordered pit with a side rail, and for exam modes it loads a
 * larger deck in the background before the countdown. Each Step and key press has the Arcade
 * engine advance the WordTrisState; Handle turns the returned events into sounds, shakes, flashes
 * and banners, then refreshes the HUD. Paint redraws the board from state every frame and keeps
 * per-word eased positions that OnChar reads to place its clear effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using GT.Core.Games;
using GT.Core.Learn;
using GT.Windows.Games;
using Run = System.Windows.Documents.Run;
using Block = GT.Core.Games.Block;
using U = GT.Windows.Views.Learn.P;

namespace GT.Windows.Views.Games
{
    public class WordTrisPlay : ArcadePlay
    {
        public readonly WordTrisState Game;
        readonly string _mode;
        List<Card> _deck;
        /// <summary>
        /// _shaking maps a block id to the game time until which it shakes; _shownY maps a block id
        /// to its last drawn top in pixels, eased and pruned by Paint and read by OnChar.
        /// </summary>
        readonly Dictionary<int, double> _shaking = new(), _shownY = new();
        readonly Func<double> _rng = new Random().NextDouble;
        /// <summary>
        /// _flash and _jolt are game-time deadlines; _rowH and _w cache the last painted row height
        /// and pit width so OnChar can place effects in pixels, starting at 50 and 300 before the
        /// first paint.
        /// </summary>
        double _flash, _jolt, _rowH = 50, _w = 300;
        readonly Button _letGo;
        /// <summary>
        /// Last HUD state string, letting SyncHud skip rebuilding when nothing visible changed.
        /// </summary>
        string _hudKey;
        readonly TextBlock _typing = new()
            { FontSize = 24, FontWeight = FontWeights.Black, TextWrapping = TextWrapping.Wrap,
              MinHeight = 36 };
        readonly TextBlock _cleared = new()
            { FontSize = 24, FontWeight = FontWeights.Black, Foreground = Ui.B("InkStrong") };
        readonly TextBlock _streak = new()
            { FontSize = 24, FontWeight = FontWeights.Black, Foreground = Ui.B("InkStrong") };
        readonly ContentControl _loadLayer = new();

        public WordTrisPlay(string mode, string keyboard, Action onQuit, Action onRestart)
            : base("WordTris", keyboard, onQuit, onRestart)
        {
            _mode = mode;
            Game = Arcade.NewWordTris(mode, Skill.Boost("wordtris"));
            // Hindi keyboards get a deck built for that layout; otherwise the common English word
            // list is wrapped into cards.
            _deck = Hindi ? Arcade.CommonHindiCards(keyboard)
                : Arcade.CommonWords.Select(Card.Of).ToList();
            _letGo = U.Btn("✋ " + L.T("Let go", "छोड़ें"), "BtnSecondary", () => LetGo(), false);
            _letGo.Padding = new Thickness(12, 6, 12, 6); _letGo.FontSize = 12;
            // Not focusable, so clicking it leaves keyboard focus where the game's typing input
            // expects it.
            _letGo.Focusable = false;
            _letGo.ToolTip = L.T("Let go of the word you are typing", "जो शब्द टाइप कर रहे हैं उसे छोड़ें");

            // The side rail sits beside the pit. Column 2 collapses when the
            // window is too narrow to hold it.
            var pitHost = new Grid { Margin = new Thickness(24, 8, 24, 8) };
            pitHost.ColumnDefinitions.Add(new ColumnDefinition());            // left rail
            pitHost.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            pitHost.ColumnDefinitions.Add(new ColumnDefinition());            // right rail
            // FieldBox must leave its grid before the pit border can take it as a child, since a
            // WPF element has only one logical parent.
            var host = (Grid)FieldBox.Parent;
            host.Children.Remove(FieldBox);
            var pit = new Border
            {
                BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(2, 2, 2, 4),
                CornerRadius = new CornerRadius(16), Background = Ui.B("Surface2"),
                Child = FieldBox, ClipToBounds = true
            };
            // The pit is at most 448 wide and shrinks with narrow windows.
            pitHost.SizeChanged += (s, e) =>
                pit.Width = Math.Min(448, Math.Max(100, pitHost.ActualWidth));
            FieldBox.Children.Add(_loadLayer);
            Grid.SetColumn(pit, 1);
            pitHost.Children.Add(pit);
            var side = SidePanel();
            Grid.SetColumn(side, 2);
            pitHost.Children.Add(side);
            // The rail shows only when the host is at least 976 wide.
            pitHost.SizeChanged += (s, e) =>
                side.Visibility = pitHost.ActualWidth >= 976
                    ? Visibility.Visible : Visibility.Collapsed;
            // Inserted at index 0 so it draws beneath the host's other children.
            host.Children.Insert(0, pitHost);
            SyncHud();
            Loaded += (s, e) =>
            {
                // Loaded can fire again when the view is re-added; the guard blocks a second
                // countdown or deck load once play has begun or a load is showing.
                if (State != Status.Ready || _loadLayer.Content != null)
                    return;
                // Non-exam modes start the countdown at once with the common deck.
                if (!mode.EndsWith("exam"))
                {
                    Countdown();
                    return;
                }
                _loadLayer.Content = new Grid
                {
                    Background = new SolidColorBrush(Pal.Bg.Alpha(0.7)),
                    Children = { U.Center(U.Hi(Ui.Text(L.T("Loading exam words…", "परीक्षा के शब्द लोड हो रहे हैं…"),
                        15, FontWeights.ExtraBold, "InkStrong", true))) }
                };
                ((FrameworkElement)((Grid)_loadLayer.Content).Children[0]).VerticalAlignment =
                    VerticalAlignment.Center;
                // Exam decks are built in the background while the loading layer shows.
                Task.Run(() => Arcade.WordTrisDeck(mode, keyboard)).ContinueWith(t =>
                {
                    // The exam deck replaces the common deck only if the task completed and
                    // returned more than 200 cards; on a fault or short list play goes on with
                    // common words.
                    if (t.Status == TaskStatus.RanToCompletion && t.Result.Count > 200)
                        _deck = t.Result;
                    _loadLayer.Content = null;
                    // State may have changed while the deck loaded, so the countdown starts only
                    // if the game is still waiting.
                    if (State == Status.Ready)
                        Countdown();
                }, TaskScheduler.FromCurrentSynchronizationContext());
            };
        }

        // Side rail: the word being typed, words cleared, the clean streak, and a
        // line on the controls.
        FrameworkElement SidePanel()
        {
            var col = new StackPanel { Width = 224, Margin = new Thickness(24, 0, 0, 0),
                                       HorizontalAlignment = HorizontalAlignment.Left,
                                       VerticalAlignment = VerticalAlignment.Top };
            // Wraps the given elements in a card, appends it to the column with a 12 bottom
            // margin, and returns the inner panel.
            StackPanel Card(params UIElement[] kids)
            {
                var sp = new StackPanel();
                foreach (var k in kids)
                    sp.Children.Add(k);
                col.Children.Add(U.M(Ui.Card(sp, new Thickness(16)), 0, 0, 0, 12));
                return sp;
            }
            Card(U.Hi(Ui.Text(L.T("TYPING NOW", "अभी टाइप कर रहे हैं"), 12, FontWeights.ExtraBold, "Muted", true)),
                 U.M(_typing, 0, 4, 0, 0));
            Card(U.Hi(Ui.Text(L.T("WORDS CLEARED", "साफ़ किए शब्द"), 12, FontWeights.ExtraBold, "Muted", true)),
                 _cleared,
                 U.M(U.Hi(Ui.Text(L.T("CLEAN STREAK", "बिना गलती"), 12,
                        FontWeights.ExtraBold, "Muted", true)), 0, 8, 0, 0),
                 _streak);
            col.Children.Add(U.M(U.Hi(Ui.Text(L.T("Backspace lets go of a word. Esc pauses.",
                "Backspace से शब्द छोड़ें। Esc से रोकें।"), 12, FontWeights.Bold, "Muted", true)), 4, 0, 4, 0));
            return col;
        }

        protected override double GameT => Game.T;
        /// <summary>
        /// Pace is level plus boost minus one over 22, e.g. level 3 with boost 1 gives 3/22.
        /// </summary>
        protected override double Pace() => (Game.Level + Game.Boost - 1) / 22.0;
        protected override (string, int) OverInfo() =>
            (L.T("Pit full!", "गड्ढा भर गया!"), Game.Points);
        /// <summary>
        /// No hint once a word is locked.
        /// </summary>
        protected override string StartHint() => Game.Lock.HasValue ? null :
            L.T("Type the first letter of a word", "किसी शब्द का पहला अक्षर टाइप करें");

        /// <summary>
        /// Null when nothing is locked or the locked id is no longer among the blocks.
        /// </summary>
        Block Locked => Game.Lock is int id ? Arcade.Blocks(Game).FirstOrDefault(x => x.Id == id) : null;

        void SyncHud()
        {
            var g = Game;
            // Level progress is the remainder of Cleared over WordsPerLevel as a fraction, so it
            // drops back to 0 at each level boundary.
            SetHud(g.Points, g.Level, g.Cleared % Arcade.WordsPerLevel / (double)Arcade.WordsPerLevel);
            // Key on the lock too: a change of only which word is locked must
            // still repaint the word and the button.
            var l = Locked;
            var key = $"{g.Streak}/{l?.Id}/{g.Typed}/{g.Cleared}";
            if (key == _hudKey)
                return;
            _hudKey = key;
            _letGo.IsEnabled = l != null;
            // The flame badge appears only from a streak of 2 upward.
            SetHudExtra(g.Streak >= 2 ? Flame(g.Streak, L.T($"Streak {g.Streak}",
                $"स्ट्रीक {g.Streak}")) : null, _letGo);
            _typing.Inlines.Clear();
            if (l != null)
            {
                // The typed part is painted green and the remainder in the normal ink.
                var (done, left) = Arcade.SplitTyped(l, g.Typed);
                _typing.FontFamily = Ui.F(Hindi ? "Hindi" : "Sans");
                _typing.FontSize = 24;
                _typing.Inlines.Add(new Run(done) { Foreground = Ui.B("GreenDark") });
                _typing.Inlines.Add(new Run(left) { Foreground = Ui.B("InkStrong") });
            }
            else
            {
                // The placeholder uses the Hindi font since its text may be the Hindi string.
                _typing.FontFamily = Ui.F("Hindi");
                _typing.FontSize = 15;
                _typing.Inlines.Add(new Run(L.T("Type any first letter", "कोई भी पहला अक्षर टाइप करें"))
                    { Foreground = Ui.B("Muted"), FontWeight = FontWeights.Bold });
            }
            _cleared.Text = g.Cleared.ToString();
            _streak.Text = "×" + g.Streak;
        }

        void Handle(List<WordTrisEvent> evs)
        {
            // An empty list skips the HUD refresh as well.
            if (evs.Count == 0)
                return;
            var g = Game;
            foreach (var ev in evs)
            {
                if (ev.Kind == "lock")
                    ArcadeAudio.Sfx("lock");
                else if (ev.Kind == "letter")
                    ArcadeAudio.Sfx("pop", ev.Typed - 1);
                else if (ev.Kind == "clear")
                    ArcadeAudio.Sfx("clear", ev.Streak - 1);
                else if (ev.Kind == "land")
                {
                    ArcadeAudio.Sfx("land");
                    // Paint shifts the board down while game time is before this deadline, 0.10 s
                    // after the landing.
                    _jolt = g.T + 0.10;
                }
                else if (ev.Kind == "wrong")
                {
                    // Red flash for 0.15 s, and the offending block, when the event names one,
                    // shakes for 0.30 s.
                    _flash = g.T + 0.15;
                    if (ev.Id is int wid)
                        _shaking[wid] = g.T + 0.30;
                    ArcadeAudio.Sfx("wrong");
                }
                else if (ev.Kind == "level")
                {
                    Banner(ev.Level);
                    ArcadeAudio.Sfx("level");
                }
                else if (ev.Kind == "over")
                    End();
            }
            SyncHud();
        }

        protected override void Step(double dt) =>
            Handle(Arcade.Tick(Game, dt, _deck, _rng));
        protected override void OnChar(string ch)
        {
            var g = Game;
            var all = Arcade.Blocks(g);
            // Single characters are lowercased to match first keys; multi-character input passes
            // unchanged.
            var first = ch.Length == 1 ? ch.ToLowerInvariant() : ch;
            // On a Hindi keyboard a shortcut key may cover several steps of the
            // locked word; find how many it advances.
            var l = g.Lock is int
                ? all.FirstOrDefault(b => b.Id == g.Lock)
                : all.FirstOrDefault(b => Arcade.KeysOf(b)[0] == first);
            // Number of key steps this press advances; 1 unless a Hindi shortcut covers more.
            var forced = 1;
            if (Hindi && l != null && g.Lock.HasValue)
            {
                var keys = Arcade.KeysOf(l);
                // Only a press that differs from the next expected key is tried as a shortcut.
                if (keys[g.Typed] != ch)
                {
                    var chord = LearnKeys.ShortcutSteps(Keyboard, ch, keys.Select(LearnKeys.ParseKeyId).ToList(), g.Typed);
                    // A result of 0 or less falls back to a single step.
                    forced = chord > 0 ? chord : 1;
                }
            }
            var evs = Arcade.Press(g, ch, forced);
            // Effects are added only when this press cleared a word and a block was resolved for
            // it.
            if (evs.FirstOrDefault(e => e.Kind == "clear") is { } cl && l != null)
            {
                var c = Pal.Hue(l.Hue);
                // Vertical centre of the word's last drawn card, or half a row from the top if it
                // was never drawn.
                var cy = (_shownY.TryGetValue(l.Id, out var s) ? s : 0.0) + _rowH / 2;
                // Burst and a floating score at the cleared word.
                Effects.Add(Fx.Burst(_w / 2, cy, c, g.T, 14, 1.3));
                Effects.Add(new Fx { Kind = "float", X = _w / 2, Y = cy, Born = g.T, Life = 0.9,
                                     Color = Colors.White,
                                     Stroke = Palette.Mix(c, Colors.Black, 0.5),
                                     Text = "+" + cl.Points });
            }
            Handle(evs);
        }

        void LetGo()
        {
            // Ignored unless the game is running, so Backspace during countdown or pause does
            // nothing.
            if (State == Status.Run)
                Handle(Arcade.Release(Game));
        }

        protected override void OnBackspace() => LetGo();

        // The next key wanted: the locked word's next key, else the first key of
        // the word closest to landing.
        public override string DevWanted()
        {
            var all = Arcade.Blocks(Game);
            var locked = all.FirstOrDefault(b => b.Id == Game.Lock);
            // With no lock, stacked blocks score 100 and falling ones score their Y, and the
            // highest score is chosen.
            var l = locked ?? all.OrderByDescending(
                b => Game.Stack.Contains(b) ? 100 : b.Y).FirstOrDefault();
            if (l == null)
                return null;
            var keys = Arcade.KeysOf(l);
            return locked != null ? keys[Game.Typed] : keys[0];
        }

        // Rounded rectangle with the radius clamped to half the shorter side.
        static RectangleGeometry Round(double x, double y, double w, double h, double r) =>
            new(new Rect(x, y, Math.Max(0, w), Math.Max(0, h)), Math.Min(r, Math.Min(w, h) / 2), Math.Min(r, Math.Min(w, h) / 2));

        protected override void Paint(DrawingContext dc, double w, double h)
        {
            if (w <= 0 || h <= 0)
                return;
            var P = Pal;
            // Rows split the pit height evenly; row height and width are cached for OnChar.
            double H = h / Arcade.PitRows;
            _rowH = H;
            _w = w;
            var g = Game;
            // Seven or more settled words make the danger line pulse.
            var top = g.Stack.Count >= 7;
            var jolted = _jolt > g.T;
            if (jolted)
                dc.PushTransform(new TranslateTransform(0, 2.5));
            // Board
            dc.DrawRectangle(new SolidColorBrush(P.Dark ? P.Surface.Mix(Colors.Black, 0.25) : P.PrimarySoft.Mix(Colors.White, 0.45)),
                null, new Rect(-4, -4, w + 8, h + 8));
            var line = new Pen(new SolidColorBrush(P.Line.Alpha(0.7)), 1);
            for (int r = 1; r < Arcade.PitRows; r++)
                dc.DrawLine(line, new Point(0, r * H), new Point(w, r * H));
            // The pulse swings alpha between 0.20 and 0.90 with a period of about 0.94 s.
            var lp = new Pen(new SolidColorBrush(P.Red.Alpha(top ? 0.55 + 0.35 * Math.Sin(NowMs / 150.0) : 0.35)), 2);
            lp.DashStyle = new DashStyle(new double[] { 4, 3 }, 0);
            // The dashed danger line sits three rows below the top.
            dc.DrawLine(lp, new Point(0, 3 * H), new Point(w, 3 * H));
            // Font size follows the row height.
            double fs = Math.Max(14, Math.Min(30, H * 0.50));
            // Cards take 84% of a row and are centred in it by the (H - bh) / 2 offset.
            var bh = H * 0.84;
            var live = new HashSet<int>();
            foreach (var (b, settled) in g.Stack.Select(b => (b, true))
                .Concat(g.Falling.Select(b => (b, false))).ToList())
            {
                live.Add(b.Id);
                // Settled blocks fill rows upward from row 9 by stack index, so index 0 sits at
                // row 9 and index 1 at row 8; falling blocks use their fractional Y.
                double ty = (settled ? 9 - g.Stack.IndexOf(b) : b.Y) * H + (H - bh) / 2;
                double y = ty;
                if (settled)
                {
                    // Shelf settle: glide to the row rather than snap a whole row at once.
                    double cy = _shownY.TryGetValue(b.Id, out var p) ? p : ty;
                    // Each frame closes LastDt × 14 of the gap, capped at the whole gap, and snaps
                    // under half a pixel; e.g. a 40 px gap at LastDt 0.016 moves about 9 px.
                    y = Math.Abs(cy - ty) < 0.5 ? ty : cy + (ty - cy) * Math.Min(1, LastDt * 14);
                }
                // Recorded for falling blocks too, so a block that just settled glides from where
                // it was last drawn.
                _shownY[b.Id] = y;
                bool mine = g.Lock == b.Id;
                var (done, left) = Arcade.SplitTyped(b, mine ? g.Typed : 0);
                var fDone = ArcadeText.Formatted(done, fs, new SolidColorBrush(P.GreenDark), FontWeights.ExtraBold);
                var fLeft = ArcadeText.Formatted(left, fs, new SolidColorBrush(P.InkStrong), FontWeights.ExtraBold);
                // Width is measured on the whole word so the card does not resize as letters are
                // typed.
                double bw = ArcadeText.Formatted(b.Word, fs, Brushes.Black, FontWeights.ExtraBold)
                    .WidthIncludingTrailingWhitespace;
                // Card width is the word plus 0.32 row of padding per side, capped at the pit
                // width less 8.
                double px = H * 0.32, cw = Math.Min(w - 8, bw + px * 2);
                // b.X scales the free horizontal space, so 0 places the card at the left inset and
                // 1 at the right.
                double bx = 4 + b.X * Math.Max(0, w - cw - 8);
                if (_shaking.TryGetValue(b.Id, out var sh) && sh > g.T)
                    bx += Math.Sin(g.T * 70) * 4;
                var c = P.Hue(b.Hue);
                if (mine)
                {
                    // A translucent blue halo, larger than the card, marks the locked word.
                    dc.DrawGeometry(new SolidColorBrush(P.Blue.Alpha(0.25)), null,
                        Round(bx - 6, y - 6, cw + 12, bh + 16, H * 0.2 + 6));
                }
                // Shadow plate, then the card face.
                dc.DrawGeometry(new SolidColorBrush(c.Mix(Colors.Black, P.Dark ? 0.10 : 0.25)), null,
                    Round(bx, y + 4, cw, bh, H * 0.2));
                // The locked card blends less with the surface and gets a thicker blue border.
                dc.DrawGeometry(new SolidColorBrush(c.Mix(P.Surface, mine ? 0.7 : 0.82)),
                    new Pen(new SolidColorBrush(mine ? P.Blue : c), mine ? 3 : 2),
                    Round(bx, y, cw, bh, H * 0.2));
                // Both halves start from the centred x of the whole word, so split text lines up
                // with the full-word measurement.
                double tx = bx + (cw - bw) / 2;
                double tyv = y + bh / 2 + 1 - fLeft.Height / 2;
                dc.DrawText(fDone, new Point(tx, tyv));
                dc.DrawText(fLeft, new Point(tx + fDone.WidthIncludingTrailingWhitespace, tyv));
            }
            // Ids not drawn this frame are dropped so _shownY holds only live blocks.
            foreach (var k in _shownY.Keys.Where(k => !live.Contains(k)).ToList())
                _shownY.Remove(k);
            Fx.Draw(dc, Effects, g.T, Math.Round(fs * 1.1));
            if (_flash > g.T)
                dc.DrawRectangle(new SolidColorBrush(P.Red.Alpha(0.10 * Math.Min(1, (_flash - g.T) / 0.1))),
                    null, new Rect(-4, -4, w + 8, h + 8));
            // Pops the jolt transform pushed above; push and pop must pair for later drawing to
            // sit in place.
            if (jolted)
                dc.Pop();
        }
    }
}
