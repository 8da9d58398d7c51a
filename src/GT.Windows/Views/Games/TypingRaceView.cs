/*
 * Runs the typing-race game screen: a setup card with car and keyboard choice, a full-screen race
 * stage, a results page and a garage overlay, all redrawn from scratch by Render whenever state
 * changes. Play picks a track and word rows, fetches recorded ghost runs, fills the grid with pace
 * cars, gives every car a skin and shows a GameStageView overlay. OnDone scores the run, ranks it
 * and switches to the results page. The fields _phase, _garage, _run and _outcome are shared by
 * every handler and decide what Render draws, and _run lets Leave or a newer Play cancel a Play
 * still waiting on the network.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GT.Core.Games;
using GT.Core.Learn;
using GT.Core.Text;
using GT.Core.Typing;
using GT.Windows.Views.Learn;
using Track = GT.Core.Games.Track;

namespace GT.Windows.Views.Games
{
    /// <summary>
    /// A user control whose whole visual tree lives in _root and is rebuilt by Render. The race
    /// stage itself is shown through MainWindow's overlay rather than inside _root.
    /// </summary>
    public class TypingRaceView : UserControl
    {
        /// <summary>
        /// _phase moves through "setup", "loading", "play" and "done". Render, the Start button and
        /// the GameParts key handler all read it, so each change of phase is followed by a Render
        /// call.
        /// </summary>
        string _keyboard = "qwerty", _skin = "red", _phase = "setup";
        /// <summary>
        /// _garage draws the garage on top of the normal page, and the key handler then sees the
        /// phase as "garage". _sound gates the engine sound and is saved to the race store.
        /// </summary>
        bool _garage, _sound = true;
        /// <summary>
        /// Run counter: each Play takes a new number and Leave bumps it. An awaiting Play whose
        /// number no longer matches drops its result.
        /// </summary>
        int _run;
        Track _track;
        List<Row> _rows;
        List<Racer> _racers;
        Outcome _outcome;
        RaceRoad _road;
        EngineSound _engine;
        /// <summary>
        /// Samples typing progress for the engine sound during a race. StartEngine creates it and
        /// StopEngine clears it.
        /// </summary>
        System.Windows.Threading.DispatcherTimer _engineTimer;
        readonly System.Random _rnd = new System.Random();
        readonly Grid _root = new Grid();
        /// <summary>
        /// The stage built by the latest Play. Each race replaces it.
        /// </summary>
        public GameStageView Stage;

        /// <summary>
        /// Loads saved preferences, wires keys and lifecycle events, and draws once at once so the
        /// control has content before the car list has loaded.
        /// </summary>
        public TypingRaceView()
        {
            var p = Store.GetGamePrefs();
            // A saved keyboard is used only if it still matches a known keyboard id, so a stale
            // value falls back to "qwerty".
            if (p.Keyboard != null && Practice.Keyboards.Any(k => k.Id == p.Keyboard)) _keyboard = p.Keyboard;
            var race = Store.GetRace();
            if (race.Skin != null) _skin = race.Skin;
            // Only an explicit false mutes. Any other saved value, including no value, keeps sound
            // on.
            if (race.Sound == false) _sound = false;

            Content = _root;
            // The phase callback reports "garage" while the garage is open, so the shared key
            // handling can act on that state rather than on the underlying phase.
            GameParts.StartKeys(this, () => _garage ? "garage" : _phase, () => Play());
            PreviewKeyDown += (s, e) =>
            {
                // Escape closes only the garage. It is marked handled so it does not reach other
                // handlers in the same key press.
                if (_garage && e.Key == System.Windows.Input.Key.Escape) { _garage = false; Render(); e.Handled = true; }
            };
            // The first Render runs before the car catalogue exists, so this second Render redraws
            // the setup card and garage once RaceCars.Load finishes.
            Loaded += async (s, e) =>
            {
                await RaceCars.Load();
                Render();
            };
            // Stops the engine timer and sound when the control leaves the tree, so nothing keeps
            // ticking for a view no longer shown.
            Unloaded += (s, e) => StopEngine();
            Render();
        }

        /// <summary>
        /// The language comes from the chosen keyboard. It keys the saved best speed, the race mode
        /// and the leaderboard title.
        /// </summary>
        string Language => Practice.LanguageOf(_keyboard);
        string Mode => Race.RaceMode(Language);
        /// <summary>
        /// Resolves the skin the player actually races with. When DrivingSkin gives nothing, a
        /// priced skin or a car-style skin falls back to "red", and anything else is used as
        /// stored.
        /// </summary>
        string Driving
        {
            get
            {
                var id = RaceCars.DrivingSkin(_skin);
                if (id == null)
                {
                    if (RaceCars.SkinById(_skin).Price != 0 || RaceCars.ParseCarSkin(_skin) != null) return "red";
                    id = _skin;
                }
                return id;
            }
        }

        /// <summary>
        /// Starts a race end to end: choose a track, load ghosts, build the grid and skins, then
        /// open the stage overlay. It can be re-entered from Enter, the Start button, Race again or
        /// the stage's restart.
        /// </summary>
        public async Task Play()
        {
            // Ignores calls while a previous Play is still preparing, so double presses do not
            // start two loads.
            if (_phase == "loading") return;
            // Captures this run's number. Leave or a later Play bumps _run, and the check after
            // the ghost download then drops this run.
            int me = ++_run;
            _outcome = null;
            _phase = "loading";
            Render();
            var lang = Language;
            Track tr = null; List<Row> rs = null;
            var store = Store.GetRace();
            // Tries up to six random tracks until one yields word rows at level 0 for this
            // keyboard. The loop stops at the first success, so tr and rs describe the same track.
            for (int tries = 0; rs == null && tries < 6; tries++)
            {
                tr = Race.PickTrack(lang, store.Recent, _rnd.NextDouble);
                rs = Race.RaceRows(Race.TrackAtLevel(tr, 0), _keyboard);
            }
            // Saves the Recent list that was handed to each PickTrack call back into the race
            // store.
            Store.SaveRace(x => x.Recent = store.Recent);
            // If all six picks fail, the view goes back to setup without opening a stage.
            if (rs == null || tr == null) { _phase = "setup"; Render(); return; }
            // The saved best speed for this language, or null before any race. It is sent both to
            // the ghost request and to FullGrid.
            var near = store.Best.TryGetValue(lang, out var b) ? (double?)b : null;
            int words = Race.WordCount(rs);

            List<Ghost> ghosts;
            // The ghost request is cancelled after 4000 ms. Any failure, including that timeout,
            // leaves an empty ghost list so the race still starts with pace cars only.
            using (var cts = new System.Threading.CancellationTokenSource(4000))
            {
                try { ghosts = await Services.Api.Ghosts(tr.Id, Store.ClientId, near, cts.Token); }
                catch { ghosts = new List<Ghost>(); }
            }
            // A Leave or newer Play happened during the await, so this stale run must not touch
            // the shared fields or open a second overlay.
            if (_run != me) return;
            // Seed for FullGrid from the clock, kept to the range 0–99999. For example, a
            // millisecond count ending in …12345 gives 12345.
            int seed = (int)(System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() % 100000L);

            string driving = Driving;
            // The car id inside the player's skin, or null when the driving skin is not a car
            // skin. It keeps the player's own model out of the opponents' pool.
            var mine = RaceCars.ParseCarSkin(driving)?.Id;
            // In-place Fisher–Yates shuffle. For i = 3 and NextDouble 0.6, j = floor(0.6 × 4) = 2,
            // so items 3 and 2 swap. Each index is swapped only with itself or an earlier one.
            List<string> Shuffle(List<string> list)
            {
                for (int i = list.Count - 1; i > 0; i--)
                {
                    int j = (int)System.Math.Floor(_rnd.NextDouble() * (i + 1));
                    var t = list[i]; list[i] = list[j]; list[j] = t;
                }
                return list;
            }
            // Every catalogue car other than the player's, each in a random paint, shuffled so
            // opponents differ between races.
            var real = Shuffle(RaceCars.Now.Where(c => c.Id != mine).Select(c => RaceCars.CarSkin(c.Id, RaceCars.RandomPaint())).ToList());
            // With three or more real cars, only those are used. With fewer, the shuffled built-in
            // skins, minus the one being driven, are appended to pad the pool.
            var pool = real
                .Concat(real.Count >= 3 ? new List<string>() : Shuffle(RaceCars.Skins.Select(k => k.Id).Where(id => id != driving).ToList()))
                .ToList();
            var given = new Dictionary<string, string>();
            // Hands out pool entries in first-asked order and remembers them per racer id. Asking
            // twice for the same id returns the same skin.
            string Assign(string id)
            {
                // The modulo wraps around the pool. With a pool of two, the third racer asked gets
                // the same skin as the first.
                if (!given.ContainsKey(id)) given[id] = pool[given.Count % pool.Count];
                return given[id];
            }
            // A ghost is used only if its trace has one entry per word of this track and its
            // accuracy is at least 50. A missing accuracy counts as 100. At most three ghosts are
            // kept.
            var picks = ghosts.Where(g => g.Trace.Count == words && (g.Accuracy ?? 100) >= 50).Take(3).ToList();

            // The player always races in the driving skin, with an empty name that the results
            // table shows as "You".
            var entrants = new List<Racer>
            {
                new Racer { Id = "you", Kind = "you", Name = "", Skin = driving },
            };
            // Ghosts get their skins here, while AddRange enumerates, before any bot asks. So
            // ghosts take the first pool entries.
            entrants.AddRange(picks.Select((g, i) => new Racer
            {
                Id = $"ghost-{i}", Kind = "ghost", Name = g.Name ?? "", User = g.User,
                Skin = Assign($"ghost-{i}"), Wpm = g.Wpm, Accuracy = g.Accuracy, Trace = g.Trace, Keyboard = g.Keyboard,
            }));
            // FullGrid completes the field around the entrants. Only racers of kind "bot" are
            // re-skinned from the pool, and the player and ghosts keep their skins.
            _racers = Race.FullGrid(entrants, rs, near, seed).Select(c => c.Kind == "bot" ? c.With(Assign(c.Id)) : c).ToList();

            // These are set only after the run check passed, so Result and StartEngine always see
            // the track and rows of the race in progress.
            _track = tr; _rows = rs; _phase = "play";
            // The road shared with the stage. StartEngine reads the player's progress from it.
            _road = new RaceRoad(_racers);
            // Not focusable, so clicking it during the race does not pull keyboard focus from the
            // typing stage.
            var soundBtn = new Button
            {
                Style = Ui.S("BtnGhost"), Padding = new Thickness(8), Focusable = false,
                Margin = new Thickness(0, 0, 8, 0),
                Content = GT.Windows.Views.Learn.P.Icon(_sound ? "🔊" : "🔇", 18, "Muted"),
                ToolTip = _sound ? L.T("Engine sound: on", "इंजन की आवाज़: चालू") : L.T("Engine sound: off", "इंजन की आवाज़: बंद"),
            };
            // Flips and saves the sound setting, redraws the icon and tooltip in place, and starts
            // or stops the engine at once.
            soundBtn.Click += (s, e) =>
            {
                _sound = !_sound;
                Store.SaveRace(x => x.Sound = _sound);
                soundBtn.Content = GT.Windows.Views.Learn.P.Icon(_sound ? "🔊" : "🔇", 18, "Muted");
                soundBtn.ToolTip = _sound ? L.T("Engine sound: on", "इंजन की आवाज़: चालू") : L.T("Engine sound: off", "इंजन की आवाज़: बंद");
                if (_sound) StartEngine(); else StopEngine();
            };
            // The stage counts down from 6, keeps the finished view for 2200 ms, then calls
            // OnDone. Quit leads to Leave and restart to a fresh Play.
            Stage = new GameStageView(new StageOptions
            {
                Keyboard = _keyboard,
                Rows = rs,
                Layout = "line",
                Free = true,
                Countdown = true,
                CountdownFrom = 6,
                FinishHoldMs = 2200,
                Road = _road,
                HeaderExtra = soundBtn,
                Title = "Typing Race · " + tr.Id,
                OnDone = OnDone,
                OnQuit = Leave,
                OnRestart = () => Play(),
            });
            // The stage covers the window while _root stays underneath. OnDone and Leave both
            // close this overlay.
            MainWindow.Current.ShowOverlay(Stage);
            // Engine sound starts with the stage when enabled. StartEngine itself checks that the
            // phase is "play".
            if (_sound) StartEngine();
            Render();
        }

        /// <summary>
        /// Builds a fresh engine sound and a 160 ms timer that turns the player's recent progress
        /// into a speed for the sound.
        /// </summary>
        void StartEngine()
        {
            // Clears any earlier engine first, so toggling sound or restarting never leaves two
            // timers or sounds running.
            StopEngine();
            // Nothing plays outside an active race or before a road exists.
            if (_phase != "play" || _road == null) return;
            var engine = new EngineSound();
            engine.Start();
            // Total keys in the whole text. The road's progress fraction is multiplied by it to
            // get keys typed.
            int keys = _rows.Sum(r => r.Units.Sum(u => u.Keys.Count));
            double last = _road.YouTyped;
            var at = System.DateTime.UtcNow;
            // The timer keeps this road, not the field, so it keeps reading the race it was made
            // for.
            var road = _road;
            _engineTimer = new System.Windows.Threading.DispatcherTimer { Interval = System.TimeSpan.FromMilliseconds(160) };
            _engineTimer.Tick += (s, e) =>
            {
                var now = System.DateTime.UtcNow;
                double p = road.YouTyped;
                // Progress gained since the last tick, in keys, over 5 keys per word and scaled to
                // a minute. With 500 keys, a gain of 0.002 is 1 key, or 0.2 words, and over 160 ms
                // that is 0.2 × 60000 / 160 = 75 wpm. Negative steps count as 0, and the elapsed
                // time is at least 1 ms.
                double wpm = System.Math.Max(0, p - last) * keys / 5.0 * 60000.0
                    / System.Math.Max(1, (now - at).TotalMilliseconds);
                last = p; at = now;
                // The speed drops to 0 once the player has finished. The second argument is true
                // while the main window is not active.
                engine.SetWpm(p >= 1 ? 0 : wpm, !MainWindow.Current.IsActive);
                // Stops the sound when progress reaches 1. The timer itself runs until StopEngine.
                if (p >= 1) engine.Stop();
            };
            _engineTimer.Start();
            _engine = engine;
        }
        /// <summary>
        /// Safe to call repeatedly: both parts are null-checked and cleared.
        /// </summary>
        void StopEngine()
        {
            _engineTimer?.Stop(); _engineTimer = null;
            _engine?.Stop(); _engine = null;
        }

        /// <summary>
        /// Quits from the stage and also cancels a Play still waiting for ghosts by bumping the run
        /// number.
        /// </summary>
        void Leave()
        {
            _run++;
            StopEngine();
            MainWindow.Current.CloseOverlay();
            _phase = "setup";
            Render();
        }

        /// <summary>
        /// Everything the results page needs about one finished race. Render builds the results
        /// page only when this is set and the phase is "done".
        /// </summary>
        class Outcome
        {
            /// <summary>
            /// Seconds is the stage's finish time. Penalty is that minus the typing time the
            /// presses were scored over, the time added for letters left wrong.
            /// </summary>
            public double Wpm, Accuracy, Seconds, Penalty;
            public int Keys, Place;
            public List<Standing> Table;
            public double? PrevBest;
            public StageDone Done;
        }

        /// <summary>
        /// Called once by the stage when the race ends. It scores, ranks, saves the best speed and
        /// a history record, then swaps the overlay for the results page.
        /// </summary>
        void OnDone(StageDone d)
        {
            StopEngine();
            // The speed, accuracy, key and mistake counts come only from the recorded key presses
            // and the typing seconds, not from the penalised finish time.
            var (keys, mistakes, wpm, accuracy) = Engine.Score(d.Presses, d.Seconds);
            var table = Race.Standings(_racers, d.FinishMs);
            // If the player is missing from the standings, the place falls back to the number of
            // racers, that is last.
            int place = table.FirstOrDefault(r => r.Racer.Kind == "you")?.Place ?? _racers.Count;
            // Confetti only for a win.
            if (place == 1) Confetti.Play(true);
            var before = Store.GetRace().Best.TryGetValue(Language, out var b) ? (double?)b : null;
            // The best is saved only when there was none or this race is strictly faster. The old
            // value is kept in the outcome so the footer can compare.
            if (before == null || wpm > before) Store.SaveRace(x => x.Best[Language] = wpm);
            _outcome = new Outcome
            {
                Wpm = wpm, Accuracy = accuracy, Seconds = d.FinishMs / 1000.0,
                Penalty = (d.FinishMs / 1000.0) - d.Seconds, Keys = keys, Place = place,
                Table = table, PrevBest = before, Done = d,
            };
            // Records the run for the race mode and keyboard, with the track id when known.
            GameParts.Keep("race", Mode, _keyboard, d.Seconds, keys, mistakes, 0, 0, 0, _track?.Id);
            _phase = "done";
            // Closes the stage after the outcome is stored, so the Render that follows shows the
            // results.
            MainWindow.Current.CloseOverlay();
            Render();
        }

        /// <summary>
        /// Changes the skin for this view and for later sessions. Callers redraw afterwards.
        /// </summary>
        void ChooseSkin(string id)
        {
            _skin = id;
            Store.SaveRace(x => x.Skin = id);
        }

        static Border TileBox(string label, string value) => GT.Windows.Views.Learn.LearnWidgets.Tile(label, value);

        /// <summary>
        /// Ordinal labels for places 1–4. Result shows "#n" for any higher place.
        /// </summary>
        static readonly string[] OrdEn = { "1st", "2nd", "3rd", "4th" };
        static readonly string[] OrdHi = { "पहला", "दूसरा", "तीसरा", "चौथा" };

        /// <summary>
        /// A right-aligned, vertically centred bold text used for the standings columns. The brush
        /// is a named theme colour.
        /// </summary>
        internal static TextBlock Cell(string s, double size, string brush = "InkStrong")
        {
            var t = Ui.Text(s, size, FontWeights.Black, brush);
            t.HorizontalAlignment = HorizontalAlignment.Right;
            t.VerticalAlignment = VerticalAlignment.Center;
            return t;
        }

        /// <summary>
        /// Builds a medal icon for places 1–3 and a plain muted number for any other place. It is
        /// used at 30 px in the table and 72 px on the results page.
        /// </summary>
        public static FrameworkElement Medal(int place, double size)
        {
            // Turns a hex colour string into a solid brush.
            System.Windows.Media.Brush C(string hex)
            {
                return new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
            }

            // Gold, silver and bronze, picked by place − 1.
            var colours = new[] {
                new { Ring = "#e0a100", Fill = "#ffd23f", Star = "#fff1a8" },
                new { Ring = "#8e9aa6", Fill = "#d5dde5", Star = "#ffffff" },
                new { Ring = "#a45a1f", Fill = "#d98b4a", Star = "#f3c79e" },
            };
            // Places outside 1–3, including 0 or negatives, get only the number and no medal
            // drawing.
            if (place < 1 || place > 3)
                return GT.Windows.Views.Learn.P.Center(
                    Ui.Text(place.ToString(), 14, FontWeights.Black, "Muted"));
            var c = colours[place - 1];
            var dg = new System.Windows.Media.DrawingGroup();
            // An invisible 32×32 square fixes the drawing's bounds, so the ribbons and disc keep
            // their positions when the image is scaled to size.
            dg.Children.Add(new System.Windows.Media.GeometryDrawing(
                System.Windows.Media.Brushes.Transparent, null,
                new System.Windows.Media.RectangleGeometry(
                    new System.Windows.Rect(0, 0, 32, 32))));
            // The two ribbon shapes, blue on the left and red on the right, meet above the disc.
            dg.Children.Add(new System.Windows.Media.GeometryDrawing(C("#3b82f6"), null,
                System.Windows.Media.Geometry.Parse("M9 1h6l3 10h-6z")));
            dg.Children.Add(new System.Windows.Media.GeometryDrawing(C("#ef4444"), null,
                System.Windows.Media.Geometry.Parse("M23 1h-6l-3 10h6z")));
            // Outer ring, radius 11 around (16, 20), then a fill of radius 8.6 inside it, leaving
            // a coloured rim.
            dg.Children.Add(new System.Windows.Media.GeometryDrawing(C(c.Ring), null,
                new System.Windows.Media.EllipseGeometry(new System.Windows.Point(16, 20), 11, 11)));
            dg.Children.Add(new System.Windows.Media.GeometryDrawing(C(c.Fill), null,
                new System.Windows.Media.EllipseGeometry(new System.Windows.Point(16, 20), 8.6, 8.6)));
            // A short arc drawn in the star colour across the upper left of the disc.
            dg.Children.Add(new System.Windows.Media.GeometryDrawing(null,
                new System.Windows.Media.Pen(C(c.Star), 1.6)
                {
                    StartLineCap = System.Windows.Media.PenLineCap.Round,
                    EndLineCap = System.Windows.Media.PenLineCap.Round,
                },
                System.Windows.Media.Geometry.Parse("M9.5 17.5a7.5 7.5 0 0 1 9-5")));
            var grid = new Grid
            {
                Width = size, Height = size,
                ToolTip = $"#{place}",
            };
            grid.Children.Add(new System.Windows.Controls.Image
            {
                Source = new System.Windows.Media.DrawingImage(dg),
                Width = size, Height = size,
            });
            // Number size and top offset both scale with size from a 32 px base. At size 72 each
            // is 12.5 × 72 / 32 = 28.125.
            var num = Ui.Text(place.ToString(), 12.5 * size / 32, FontWeights.Black, "Ink");
            num.Foreground = C(c.Ring);
            num.HorizontalAlignment = HorizontalAlignment.Center;
            num.VerticalAlignment = VerticalAlignment.Top;
            num.Margin = new Thickness(0, 12.5 * size / 32, 0, 0);
            grid.Children.Add(num);
            return grid;
        }

        /// <summary>
        /// Rebuilds the whole page from the current state. Every state change in this view ends by
        /// calling it.
        /// </summary>
        void Render()
        {
            var col = Ui.Column(768);
            var boardLang = L.T("Typing Race leaderboard · " + (Language == "hindi" ? "Hindi" : "English"),
                "टाइपिंग रेस लीडरबोर्ड · " + (Language == "hindi" ? "हिंदी" : "अंग्रेज़ी"));
            var driving = Driving;
            // Shows results only in the "done" phase with an outcome. Every other phase, including
            // "loading" and "play" behind the overlay, shows setup.
            if (_phase == "done" && _outcome != null) col.Children.Add(Result(_outcome, driving));
            else col.Children.Add(Setup(driving));
            col.Children.Add(GT.Windows.Views.Learn.P.M(
                GameParts.Board("race", Mode, _keyboard, boardLang), 0, 32, 0, 0));
            // Old content is thrown away, so event handlers on earlier elements stop mattering.
            _root.Children.Clear();
            _root.Children.Add(Ui.Scroll(col));
            // The garage is added to the same grid cell after the page, so it draws over it as a
            // modal layer.
            if (_garage) _root.Children.Add(Garage(driving));
        }

        /// <summary>
        /// Setup card: the current car with a garage link, the keyboard chips, a sign-in hint and
        /// the Start button.
        /// </summary>
        FrameworkElement Setup(string driving)
        {
            var card = new StackPanel();
            var car = new Grid();
            car.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            car.ColumnDefinitions.Add(new ColumnDefinition());
            var carBox = new StackPanel { Margin = new Thickness(0, 0, 16, 0), VerticalAlignment = VerticalAlignment.Center };
            carBox.Children.Add(RaceCars.Image(driving, 110));
            // Opening the garage only sets the flag and redraws. Render then layers the garage on
            // top.
            var changeCar = GT.Windows.Views.Learn.P.Link(L.T("Change car", "कार बदलें"), () => { _garage = true; Render(); }, 12);
            changeCar.HorizontalAlignment = HorizontalAlignment.Center;
            carBox.Children.Add(changeCar);
            car.Children.Add(carBox);
            var hero = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            hero.Children.Add(GT.Windows.Views.Learn.P.Hi(Ui.Text(L.T("Typing Race", "टाइपिंग रेस"), 30, FontWeights.Black, "InkStrong", wrap: true)));
            hero.Children.Add(GT.Windows.Views.Learn.P.Hi(Ui.Text(L.T(
                "Four cars, the same exam words. First to the flag wins.",
                "चार कारें, परीक्षा के वही शब्द। जो पहले झंडे तक पहुँचे, वही जीते।"),
                15, FontWeights.Bold, "Muted", wrap: true)));
            Grid.SetColumn(hero, 1);
            car.Children.Add(hero);
            card.Children.Add(car);

            var panel = new StackPanel
            {
                Children =
                {
                    GameParts.Label(L.T("Keyboard", "कीबोर्ड")),
                    GameParts.KeyboardChips(_keyboard, k =>
                    {
                        // A keyboard change is saved and redrawn at once, which also changes the
                        // language, the mode and the leaderboard shown below.
                        _keyboard = k; Store.SaveGamePrefs(p => p.Keyboard = k); Render();
                    }),
                    GT.Windows.Views.Learn.P.M(GameParts.Label(L.T("Numbers & symbols", "अंक और चिह्न")), 0, 8, 0, 8),
                },
            };
            var hint = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 14, FontWeight = FontWeights.SemiBold, Foreground = Ui.B("Muted"), FontFamily = Ui.F("Hindi") };
            hint.Inlines.Add(L.T("Guest races are words only. ", "गेस्ट रेस में केवल शब्द होते हैं। "));
            var signIn = new System.Windows.Documents.Hyperlink(new System.Windows.Documents.Run(L.T("Sign in", "साइन इन करें")))
            {
                Foreground = Ui.B("Blue"), FontWeight = FontWeights.ExtraBold, TextDecorations = null,
            };
            // After sign-in the login page is given this game's route as the place to return to.
            signIn.Click += (s, e) => Nav.Go("/login?next=/games/typing-race");
            hint.Inlines.Add(signIn);
            hint.Inlines.Add(L.T(" to practise numbers and symbols between the words, a little harder as you improve.",
                " और शब्दों के बीच अंक और चिह्न का अभ्यास करें, जैसे-जैसे आप सुधरें, थोड़ा कठिन।"));
            panel.Children.Add(hint);

            var dock = new DockPanel { LastChildFill = false, Margin = new Thickness(0, 16, 0, 0) };
            // While a Play is preparing, the button reads "Getting ready…" and is disabled,
            // matching the guard at the top of Play.
            var start = GT.Windows.Views.Learn.P.Btn("▶  " + (_phase == "loading" ? L.T("Getting ready…", "तैयारी हो रही है…") : L.T("Start race", "रेस शुरू करें")),
                "BtnPrimary", () => Play());
            start.Padding = new Thickness(32, 12, 32, 12);
            start.IsEnabled = _phase != "loading";
            start.Focusable = false;
            DockPanel.SetDock(start, Dock.Right);
            dock.Children.Add(start);
            var meta = GT.Windows.Views.Learn.P.Hi(Ui.Text(L.T("You race real students' runs and pace cars.", "आप असली छात्रों की रेस और पेस कारों से रेस करेंगे।"),
                12, FontWeights.SemiBold, "Muted", wrap: true));
            meta.VerticalAlignment = VerticalAlignment.Center;
            meta.MaxWidth = 384;
            meta.HorizontalAlignment = HorizontalAlignment.Left;
            dock.Children.Add(meta);
            panel.Children.Add(new Border
            {
                BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(0, 2, 0, 0),
                Margin = new Thickness(0, 16, 0, 0), Child = dock,
            });
            card.Children.Add(GT.Windows.Views.Learn.P.M(Ui.Card(panel, new Thickness(20)), 0, 24, 0, 0));
            return card;
        }

        /// <summary>
        /// A thin wrapper over a UniformGrid with a fixed column count, used for the garage's car
        /// tiles.
        /// </summary>
        private sealed class ColumnGrid
        {
            public readonly UniformGrid Panel;
            public ColumnGrid(int cols) { Panel = new UniformGrid { Columns = cols }; }
            public void Add(UIElement e) { Panel.Children.Add(e); }
        }

        /// <summary>
        /// Results page: place and medal, speed, accuracy and time tiles, the penalty note, a
        /// best-speed footer, a garage prompt, the finish table, an optional analysis and the
        /// track's words.
        /// </summary>
        FrameworkElement Result(Outcome o, string driving)
        {
            var stack = new StackPanel();
            var box = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            // The mascot pose depends on the place: first, second, or anything else.
            var pingu = Ui.Pingu(o.Place == 1 ? "king" : (o.Place == 2 ? "cheer" : "curious"), 120);
            pingu.HorizontalAlignment = HorizontalAlignment.Center;
            box.Children.Add(pingu);
            box.Children.Add(GT.Windows.Views.Learn.P.M(GT.Windows.Views.Learn.P.Center(GT.Windows.Views.Learn.P.Hi(Ui.Eyebrow(L.T("You finished", "आप आए")))), 0, 8, 0, 0));
            // The large medal appears only for the top three, even though Medal handles any place.
            if (o.Place <= 3)
            {
                var medal = Medal(o.Place, 72);
                medal.HorizontalAlignment = HorizontalAlignment.Center;
                box.Children.Add(medal);
            }
            // Place 3 reads "3rd". Place 5 has no ordinal entry and reads "#5". The Hindi text
            // always gets the word for "place" appended.
            box.Children.Add(GT.Windows.Views.Learn.P.Center(GT.Windows.Views.Learn.P.Hi(Ui.Text(
                L.T(o.Place - 1 < OrdEn.Length ? OrdEn[o.Place - 1] : $"#{o.Place}",
                    (o.Place - 1 < OrdHi.Length ? OrdHi[o.Place - 1] : $"#{o.Place}") + " स्थान"),
                48, FontWeights.Black, "InkStrong"))));
            var stats = GT.Windows.Views.Learn.P.Cols(3, new UIElement[]
            {
                TileBox(L.T("Speed", "स्पीड"), $"{Js.Round(o.Wpm)} wpm"),
                TileBox(L.T("Accuracy", "शुद्धता"), Js.ToFixed(o.Accuracy, 1) + "%"),
                TileBox(L.T("Time", "समय"), Js.ToFixed(o.Seconds, 1) + " s"),
            });
            stats.MaxWidth = 512;
            stats.Margin = new Thickness(0, 20, 0, 0);
            box.Children.Add(stats);
            // The penalty note appears only when at least 0.05 s was added.
            if (o.Penalty >= 0.05)
                box.Children.Add(GT.Windows.Views.Learn.P.M(GT.Windows.Views.Learn.P.Center(GT.Windows.Views.Learn.P.Hi(Ui.Text(
                    L.T("Time includes +" + Js.ToFixed(o.Penalty, 1) + " s for letters left wrong.",
                        "समय में गलत छोड़े अक्षरों के +" + Js.ToFixed(o.Penalty, 1) + " सेकंड जुड़े हैं।"),
                    14, FontWeights.Bold, "RedDark", wrap: true))), 0, 8, 0, 0));
            // PrevBest is the best before this race, so a faster run reads as a new best with the
            // gain in wpm.
            double? best = o.PrevBest;
            string foot;
            if (best == null) foot = L.T("Your first race.", "आपकी पहली रेस।");
            else if (o.Wpm > best) foot = L.T($"New best race speed! +{Js.Round(o.Wpm - best.Value)} wpm", $"नई बेस्ट रेस स्पीड! +{Js.Round(o.Wpm - best.Value)} wpm");
            else foot = L.T($"Your best race: {Js.Round(best.Value)} wpm", $"आपकी बेस्ट रेस: {Js.Round(best.Value)} wpm");
            box.Children.Add(GT.Windows.Views.Learn.P.M(GT.Windows.Views.Learn.P.Center(GT.Windows.Views.Learn.P.Hi(Ui.Text(foot, 14, FontWeights.Bold, "Muted", wrap: true))), 0, 8, 0, 0));
            box.Children.Add(GameParts.RankNote());
            var again = GT.Windows.Views.Learn.P.Btn("↻  " + L.T("Race again", "फिर से रेस"), "BtnPrimary", () => Play());
            again.Padding = new Thickness(32, 12, 32, 12);
            again.Focusable = false;
            again.HorizontalAlignment = HorizontalAlignment.Center;
            again.Margin = new Thickness(0, 24, 0, 0);
            box.Children.Add(again);
            box.Children.Add(GT.Windows.Views.Learn.P.M(GT.Windows.Views.Learn.P.Center(GT.Windows.Views.Learn.P.Hi(Ui.Text(
                L.T("Press Enter to race again", "फिर से रेस के लिए Enter दबाएं"),
                12, FontWeights.Bold, "Muted", wrap: true))), 0, 8, 0, 0));

            var makeCar = new Grid();
            makeCar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            makeCar.ColumnDefinitions.Add(new ColumnDefinition());
            makeCar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            makeCar.Children.Add(GT.Windows.Views.Learn.P.M(RaceCars.Image(driving, 96), 0, 0, 12, 0));
            var makeText = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            makeText.Children.Add(GT.Windows.Views.Learn.P.Hi(Ui.Text(L.T("Make the car yours", "कार को अपना बनाइए"), 15, FontWeights.Black, "InkStrong", wrap: true)));
            // The garage prompt names the number of real cars when the catalogue has loaded any,
            // and otherwise offers a generic prompt.
            int n = RaceCars.Now.Count;
            makeText.Children.Add(GT.Windows.Views.Learn.P.Hi(Ui.Text(
                n > 0 ? L.T($"{n} real cars, any colour you like.", $"{n} असली कारें, जो रंग पसंद हो।") :
                L.T("Pick another car for your next race.", "अगली रेस के लिए दूसरी कार चुनें।"),
                14, FontWeights.SemiBold, "Muted", wrap: true)));
            Grid.SetColumn(makeText, 1);
            makeCar.Children.Add(makeText);
            var choose = GT.Windows.Views.Learn.P.Btn(L.T("Open garage", "गैराज खोलें"), "BtnSecondary", () => { _garage = true; Render(); });
            // All standings rows, header included, share these columns: 36 px for the medal, the
            // rest for the name, and 80 px each for WPM, accuracy and time.
            Grid StandingsRow() => new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(36) },
                    new ColumnDefinition(),
                    new ColumnDefinition { Width = new GridLength(80) },
                    new ColumnDefinition { Width = new GridLength(80) },
                    new ColumnDefinition { Width = new GridLength(80) },
                },
            };
            // Places an element in a column of a standings row.
            void Put(Grid g, UIElement e, int c) { Grid.SetColumn(e, c); g.Children.Add(e); }
            choose.Focusable = false;
            choose.VerticalAlignment = VerticalAlignment.Center;
            choose.Margin = new Thickness(12, 0, 0, 0);
            Grid.SetColumn(choose, 2);
            makeCar.Children.Add(choose);
            box.Children.Add(new Border
            {
                Child = makeCar, MaxWidth = 512, Margin = new Thickness(0, 24, 0, 0),
                Padding = new Thickness(12), CornerRadius = new CornerRadius(16),
                BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(2, 2, 2, 4),
                Background = Ui.B("Surface2"),
            });
            stack.Children.Add(box);
            var card = new StackPanel();
            var head = new StackPanel { Orientation = Orientation.Horizontal };
            head.Children.Add(GT.Windows.Views.Learn.P.M(GT.Windows.Views.Learn.P.Icon("⚑", 18, "InkStrong"), 0, 0, 8, 0));
            head.Children.Add(GT.Windows.Views.Learn.P.Hi(Ui.Text(L.T("Finish line", "फ़िनिश लाइन"), 16, FontWeights.Black, "InkStrong")));
            card.Children.Add(head);
            var tblH = StandingsRow();
            tblH.Margin = new Thickness(8, 8, 8, 4);
            Put(tblH, Cell("WPM", 11, "Muted"), 2);
            Put(tblH, GT.Windows.Views.Learn.P.Hi(Cell(L.T("Accuracy", "शुद्धता").ToUpperInvariant(), 11, "Muted")), 3);
            Put(tblH, GT.Windows.Views.Learn.P.Hi(Cell(L.T("Time", "समय").ToUpperInvariant(), 11, "Muted")), 4);
            card.Children.Add(tblH);
            foreach (var standing in o.Table)
            {
                var c = standing.Racer;
                // A racer who has not finished has an infinite time and is shown as "racing" with
                // no derived speed.
                bool done = !double.IsInfinity(standing.Ms);
                bool you = c.Kind == "you";
                // The player uses the scored speed. Others use their own recorded speed, or, if
                // they finished without one, the player's key count over their time: 250 keys in
                // 60000 ms gives 250 / 5 / 1 = 50 wpm.
                double? speed = you ? o.Wpm : (c.Wpm ?? (done ? (double?)(o.Keys / 5.0 / (standing.Ms / 60000.0)) : null));
                double? acc = you ? o.Accuracy : c.Accuracy;
                var row = StandingsRow();
                Put(row, Medal(standing.Place, 30), 0);
                var who = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
                who.Children.Add(GT.Windows.Views.Learn.P.M(RaceCars.Image(c.Skin, 46), 0, 0, 8, 0));
                var nm = GT.Windows.Views.Learn.P.Hi(Ui.Text(
                    you ? L.T("You", "आप") : string.IsNullOrEmpty(c.Name) ? L.T("Guest", "गेस्ट") : c.Name,
                    15, FontWeights.ExtraBold, "InkStrong"));
                nm.TextTrimming = TextTrimming.CharacterEllipsis;
                nm.VerticalAlignment = VerticalAlignment.Center;
                who.Children.Add(nm);
                if (c.Kind == "bot")
                    who.Children.Add(GT.Windows.Views.Learn.ObjectExtensions.Also(
                        GT.Windows.Views.Learn.P.M(GT.Windows.Views.Learn.P.Hi(Ui.Text(
                            L.T("pace car", "पेस कार"), 12, FontWeights.Bold, "Muted")), 8, 0, 0, 0),
                        t => t.VerticalAlignment = VerticalAlignment.Center));
                Put(row, who, 1);
                // A null or zero speed or accuracy shows a dash instead of a number.
                Put(row, Cell(speed == null || speed == 0 ? "–" : Js.Round(speed.Value).ToString(), 15, "InkStrong"), 2);
                Put(row, Cell(acc == null || acc == 0 ? "–" : Js.ToFixed(acc.Value, 1) + "%", 14, "InkStrong"), 3);
                Put(row, GT.Windows.Views.Learn.P.Hi(Cell(done ? Js.ToFixed(standing.Ms / 1000.0, 1) + " s" : L.T("racing", "दौड़ रहे"), 14, "InkStrong")), 4);
                // Each row has a top rule, and the player's row is highlighted.
                card.Children.Add(new Border
                {
                    Child = row, Padding = new Thickness(8), CornerRadius = new CornerRadius(12),
                    Background = you ? Ui.B("BlueSoft") : System.Windows.Media.Brushes.Transparent,
                    BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(0, 2, 0, 0),
                });
            }
            var listing = Ui.Card(card, new Thickness(20));
            listing.Margin = new Thickness(0, 32, 0, 0);
            stack.Children.Add(listing);

            // The analysis of the recorded presses is added only when Build returns something.
            var analysis = GameAnalysisView.Build(_keyboard, o.Done);
            if (analysis != null) stack.Children.Add(analysis);

            // _track is set by Play, so the word list reflects the race just run.
            if (_track != null)
            {
                var exam = new StackPanel();
                exam.Children.Add(GT.Windows.Views.Learn.P.Hi(Ui.Text(L.T("Words from this race", "इस रेस के शब्द"), 16, FontWeights.Black, "InkStrong", wrap: true)));
                foreach (var it in Race.ExamItems(_track))
                {
                    var item = new StackPanel();
                    item.Children.Add(GT.Windows.Views.Learn.P.Hi(Ui.Text(it.L, 15, FontWeights.ExtraBold, "InkStrong", wrap: true)));
                    // An item without a category looks up the empty key. When no category is
                    // found, cat.En is empty and only the item's own detail appears under it.
                    Vocab.Categories.TryGetValue(it.C ?? "", out var cat);
                    var sub = (cat.En != null ? L.T(cat.En, cat.Hi) : "") + (!string.IsNullOrEmpty(it.H) ? " · " + it.H : "");
                    item.Children.Add(GT.Windows.Views.Learn.P.Hi(Ui.Text(sub, 13, FontWeights.SemiBold, "Muted", wrap: true)));
                    exam.Children.Add(new Border
                    {
                        Child = item, Padding = new Thickness(0, 8, 0, 8),
                        BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(0, 2, 0, 0),
                        Margin = new Thickness(0, 0, 0, 0),
                    });
                }
                var examCard = Ui.Card(exam, new Thickness(20));
                examCard.Margin = new Thickness(0, 24, 0, 0);
                stack.Children.Add(examCard);
            }
            return stack;
        }

        /// <summary>
        /// A dimmed full-window layer holding a scrolling panel. It shows either the list of cars
        /// or one car's colour picker, switched by local state and redrawn by Inner.
        /// </summary>
        FrameworkElement Garage(string driving)
        {
            // Black at alpha 179 of 255 darkens the page underneath.
            var dim = new Grid { Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(179, 0, 0, 0)) };
            // Only clicks on the dim layer itself close the garage. Clicks inside the panel have a
            // different original source and are ignored.
            dim.MouseLeftButtonDown += (s, e) => { if (e.OriginalSource == dim) { _garage = false; Render(); } };
            var box = new StackPanel();
            var panel = new Border
            {
                Background = Ui.B("Surface"), BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(2),
                CornerRadius = new CornerRadius(16), MaxWidth = 832, Margin = new Thickness(16),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new System.Windows.Controls.ScrollViewer { VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto, Content = box },
            };
            dim.Children.Add(panel);

            // openCar and color are the garage's own state. They live only while this overlay
            // exists and reset each time Render builds a new garage.
            RealCar openCar = null;
            var cars = RaceCars.Now;
            var picked = RaceCars.ParseCarSkin(driving);
            string color = null;

            // Clears and rebuilds the panel content from openCar and color. Every garage
            // interaction calls it again instead of updating elements.
            void Inner()
            {
                box.Children.Clear();
                var head = new DockPanel { Margin = new Thickness(20, 12, 20, 12) };
                // The close button first steps back from a car's detail to the list, and closes
                // the garage only from the list.
                var close = GT.Windows.Views.Learn.P.Btn("✕", "BtnSecondary", () =>
                {
                    if (openCar != null) { openCar = null; Inner(); }
                    else { _garage = false; Render(); }
                });
                close.Padding = new Thickness(8);
                close.Focusable = false;
                close.ToolTip = L.T("Close", "बंद करें");
                DockPanel.SetDock(close, Dock.Right);
                head.Children.Add(close);
                var title = new StackPanel();
                if (openCar == null)
                {
                    title.Children.Add(GT.Windows.Views.Learn.P.Hi(Ui.Text(L.T("Your garage", "आपका गैराज"), 20, FontWeights.Black, "InkStrong", wrap: true)));
                    title.Children.Add(GT.Windows.Views.Learn.P.Hi(Ui.Text(cars.Count > 0 ? L.T("Click a car to pick its colour.", "कार पर क्लिक करें और रंग चुनें।") : L.T("Pick the car you race with.", "वह कार चुनें जिससे आप रेस करेंगे।"), 14, FontWeights.Bold, "Muted", wrap: true)));
                }
                else
                {
                    title.Children.Add(Ui.Text(openCar.Name, 20, FontWeights.Black, "InkStrong", wrap: true));
                    title.Children.Add(Ui.Text(string.Join(" · ",
                        new[] { openCar.Brand, openCar.Year?.ToString() }.Where(x => !string.IsNullOrEmpty(x))),
                        14, FontWeights.Bold, "Muted", wrap: true));
                }
                head.Children.Add(title);
                box.Children.Add(new Border { Child = head, BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(0, 0, 0, 2) });

                var body = new StackPanel { Margin = new Thickness(20) };
                box.Children.Add(body);
                // Detail view: a large preview in the chosen colour, paint swatches, a button that
                // commits the choice, and credits.
                if (openCar != null)
                {
                    var previewImg = RaceCars.Image(RaceCars.CarSkin(openCar.Id, color), 360);
                    previewImg.HorizontalAlignment = HorizontalAlignment.Center;
                    body.Children.Add(new Border
                    {
                        Background = Ui.B("Surface2"), CornerRadius = new CornerRadius(16), Padding = new Thickness(16),
                        Child = previewImg,
                    });
                    // A colour that is not among the paints has no named entry, so its label falls
                    // back to the raw hex in upper case.
                    var current = RaceCars.Paints.FirstOrDefault(p => p.Hex == color);
                    body.Children.Add(GT.Windows.Views.Learn.P.Hi(GT.Windows.Views.Learn.P.M(GameParts.Label(
                        L.T("Colour", "रंग") + ": " + (current.Hex != null ? L.T(current.En, current.Hi) : color.ToUpperInvariant())), 0, 16, 0, 8)));
                    var row = new WrapPanel();
                    foreach (var p in RaceCars.Paints)
                    {
                        // The selected swatch gets a thicker blue border.
                        bool on = p.Hex == color;
                        var sw = new Border
                        {
                            Width = 36, Height = 36, CornerRadius = new CornerRadius(18), Margin = new Thickness(0, 0, 8, 8),
                            Cursor = System.Windows.Input.Cursors.Hand, ToolTip = L.T(p.En, p.Hi),
                            Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(p.Hex)),
                            BorderBrush = Ui.B(on ? "Blue" : "LineStrong"), BorderThickness = new Thickness(on ? 4 : 2),
                        };
                        string hex = p.Hex;
                        // Picking a swatch changes only the local colour and redraws. Nothing is
                        // saved until the confirm button.
                        sw.MouseLeftButtonUp += (s, e) => { color = hex; Inner(); };
                        row.Children.Add(sw);
                    }
                    body.Children.Add(row);
                    var dock = new DockPanel { LastChildFill = false, Margin = new Thickness(0, 12, 0, 0) };
                    // Saves the car and colour as the race skin, then closes the garage so the
                    // setup card shows the new car.
                    var choose = GT.Windows.Views.Learn.P.Btn(L.T("Race with this car", "इस कार से रेस करें"), "BtnPrimary", () =>
                    {
                        ChooseSkin(RaceCars.CarSkin(openCar.Id, color));
                        _garage = false; Render();
                    });
                    choose.Focusable = false;
                    DockPanel.SetDock(choose, Dock.Right);
                    dock.Children.Add(choose);
                    // Author and licence joined by " · ". The credit line is left out when both
                    // are empty.
                    var credit = string.Join(" · ", new[] { openCar.Credit?.Author, openCar.Credit?.Licence }.Where(x => !string.IsNullOrEmpty(x)));
                    if (credit.Length > 0)
                    {
                        var cr = GT.Windows.Views.Learn.P.Hi(Ui.Text(L.T("3D model", "3D मॉडल") + ": " + credit, 12, FontWeights.SemiBold, "Muted", wrap: true));
                        cr.VerticalAlignment = VerticalAlignment.Center;
                        cr.MaxWidth = 440;
                        dock.Children.Add(cr);
                    }
                    body.Children.Add(dock);
                    return;
                }
                // Car list in three columns: catalogue cars when any are loaded, otherwise only
                // the free built-in skins.
                var grid = new ColumnGrid(3);
                if (cars.Count > 0)
                {
                    foreach (var c in cars)
                    {
                        // The car the player is driving is marked, and its tile shows the player's
                        // paint instead of the default colour.
                        var on = picked != null && picked.Value.Id == c.Id;
                        var skin = RaceCars.CarSkin(c.Id, on ? picked.Value.Hex : c.Color);
                        var sc = new StackPanel();
                        sc.Children.Add(new Border { Background = Ui.B("Surface2"), CornerRadius = new CornerRadius(12), Child = RaceCars.Image(skin, 220) });
                        var nm = Ui.Text(c.Name, 14, FontWeights.ExtraBold, "InkStrong");
                        nm.TextTrimming = TextTrimming.CharacterEllipsis;
                        nm.Margin = new Thickness(0, 6, 0, 0);
                        sc.Children.Add(nm);
                        var dock = new DockPanel();
                        dock.Children.Add(GT.Windows.Views.Learn.P.Hi(Ui.Text(
                            L.T("Free", "फ्री"), 12, FontWeights.Bold, "GreenDark")));
                        DockPanel.SetDock(dock.Children[0], Dock.Right);
                        dock.Children.Add(GT.Windows.Views.Learn.P.Hi(Ui.Text(L.T("Pick a colour", "रंग चुनें"), 12, FontWeights.Bold, "Muted")));
                        sc.Children.Add(dock);
                        var card = new Border
                        {
                            Child = sc, Padding = new Thickness(8), Margin = new Thickness(0, 0, 8, 8),
                            CornerRadius = new CornerRadius(12), BorderThickness = new Thickness(2, 2, 2, 4),
                            Cursor = System.Windows.Input.Cursors.Hand,
                            BorderBrush = Ui.B(on ? "Blue" : "Line"), Background = Ui.B(on ? "BlueSoft" : "Surface"),
                        };
                        card.MouseLeftButtonUp += (s, e) =>
                        {
                            // Opening a car starts the picker on the player's current paint for
                            // that car, or on the car's default colour.
                            openCar = c; color = on ? picked.Value.Hex : c.Color; Inner();
                        };
                        grid.Add(card);
                    }
                }
                else
                {
                    // Without a catalogue, only skins priced at 0 are offered. Picking one saves
                    // it and closes the garage at once.
                    foreach (var skin in RaceCars.Skins.Where(k => k.Price == 0))
                    {
                        // The current skin is marked by comparing with the resolved driving skin,
                        // not the stored one.
                        bool on = driving == skin.Id;
                        var sc = new StackPanel();
                        sc.Children.Add(RaceCars.Image(skin.Id, 150));
                        sc.Children.Add(GT.Windows.Views.Learn.P.M(GT.Windows.Views.Learn.P.Hi(Ui.Text(L.T(skin.En, skin.Hi), 14, FontWeights.ExtraBold, "InkStrong")), 0, 6, 0, 0));
                        var card = new Border
                        {
                            Child = sc, Padding = new Thickness(8), Margin = new Thickness(0, 0, 8, 8),
                            CornerRadius = new CornerRadius(12), BorderThickness = new Thickness(2, 2, 2, 4),
                            Cursor = System.Windows.Input.Cursors.Hand,
                            BorderBrush = Ui.B(on ? "Blue" : "Line"), Background = Ui.B(on ? "BlueSoft" : "Surface"),
                        };
                        string id = skin.Id;
                        card.MouseLeftButtonUp += (s, e) => { ChooseSkin(id); _garage = false; Render(); };
                        grid.Add(card);
                    }
                }
                body.Children.Add(grid.Panel);
            }
            Inner();
            return dim;
        }
    }
}
