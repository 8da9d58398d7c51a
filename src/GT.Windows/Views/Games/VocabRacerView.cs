/*
 * Runs a timed vocabulary typing game with setup, loading, play and result screens, switched by
 * the string in _phase. The constructor restores the saved setup choices, and each chip handler
 * saves its change again. Play loads the word pool on a background thread, updates the stored deck
 * pass and deals the round into a queue. It then opens a GameStageView overlay, which pulls rows
 * from that queue through Take. When the stage calls OnDone, the code scores the round, updates
 * the deck and best score, and stores an Outcome. Render rebuilds the whole content from _phase
 * and _outcome after every change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GT.Core.Games;
using GT.Core.Text;
using GT.Core.Typing;
using GT.Windows.Views.Learn;

namespace GT.Windows.Views.Games
{
    public class VocabRacerView : UserControl
    {
        // ===== setup (selections persist between rounds) =====
        private string _keyboard = "qwerty";
        /// <summary>
        /// Round length in seconds. Mode turns it into a string key, so best scores and the
        /// leaderboard are kept apart for each time.
        /// </summary>
        private int _time = 60;
        private string _layout = "stack";
        /// <summary>
        /// Word-kind choices are kept per language, so moving between an English and a Hindi
        /// keyboard keeps each language's own selection. Only these two keys exist, so Kinds throws
        /// KeyNotFoundException if Language returns any other value.
        /// </summary>
        private readonly Dictionary<string, List<string>> _kindsBy = new Dictionary<string, List<string>>
        {
            { "english", new List<string>() },
            { "hindi", new List<string>() }
        };

        /// <summary>
        /// Follows the current keyboard, so changing the keyboard also changes which kind list
        /// Kinds returns.
        /// </summary>
        private string Language => Practice.LanguageOf(_keyboard);
        private List<string> Kinds => _kindsBy[Language];
        /// <summary>
        /// For example, a 60-second round gives the mode key "60".
        /// </summary>
        private string Mode => _time.ToString();

        // ===== round =====
        private string _phase = "setup";
        /// <summary>
        /// Items dealt for the current round, in the order they will be typed; Take consumes them
        /// as the stage asks for rows.
        /// </summary>
        private readonly Queue<VocabItem> _queue = new Queue<VocabItem>();
        /// <summary>
        /// Looks up items by Id, so the rows OnDone reports can be matched back to their items.
        /// Play replaces it each round.
        /// </summary>
        private Dictionary<string, VocabItem> _items = new Dictionary<string, VocabItem>();
        /// <summary>
        /// Size of the whole loaded pool, not of the round; it is passed to Vocab.SaveRound.
        /// </summary>
        private int _total;
        private Outcome _outcome;
        private readonly Random _rnd = new Random();

        public GameStageView Stage;

        public VocabRacerView()
        {
            // Each stored pref is used only if it is still valid: the keyboard must be in
            // Practice.Keyboards, the time in Vocab.Times, and the layout "stack" or "line".
            // Otherwise the field keeps its default.
            var p = Store.GetGamePrefs();
            if (p.Keyboard != null && Practice.Keyboards.Any(k => k.Id == p.Keyboard)) _keyboard = p.Keyboard;
            if (p.VocabTime.HasValue && Vocab.Times.Contains(p.VocabTime.Value)) _time = p.VocabTime.Value;
            if (p.Layout == "stack" || p.Layout == "line") _layout = p.Layout;
            foreach (var lang in new[] { "english", "hindi" })
            {
                List<string> kinds;
                // Passes null to CleanKinds when no list was stored for that language.
                _kindsBy[lang] = Vocab.CleanKinds(lang,
                    p.VocabKinds.TryGetValue(lang, out kinds) ? kinds : null);
            }
            // The key handler gets a getter for the phase, so it always sees the current one; the
            // task Play returns is discarded.
            GameParts.StartKeys(this, () => _phase, () => _ = Play());
            Render();
        }

        /// <summary>
        /// Dequeues until n rows are built or the queue is empty. Items for which Vocab.Row returns
        /// null are dropped and not counted. For example, asking for 6 rows with 3 items left, one
        /// of them null, returns 2 rows; an empty queue returns an empty list.
        /// </summary>
        private List<Row> Take(int n)
        {
            var rows = new List<Row>();
            while (rows.Count < n && _queue.Count > 0)
            {
                var row = Vocab.Row(_queue.Dequeue(), _keyboard);
                if (row != null) rows.Add(row);
            }
            return rows;
        }

        public async Task Play()
        {
            // Stops a second Play while a round is being built. The phase is set to "loading"
            // before the await, so repeated key or button presses return here.
            if (_phase == "loading") return;
            _outcome = null;
            _phase = "loading";
            Render();

            // The settings are copied into locals before Task.Run, so the background work uses the
            // values from when Play started. The kinds list is copied with ToList.
            var lang = Language;
            var kinds = Kinds.ToList();
            var kb = _keyboard;
            var prep = await Task.Run(() =>
            {
                var loaded = Vocab.Load(lang);
                return (pool: loaded, round: Vocab.RoundPool(loaded, kinds, kb));
            });
            var pool = prep.pool;
            var round = prep.round;
            // Grouping by Id keeps the first item for each Id, so duplicate Ids in the pool don't
            // make ToDictionary throw.
            _items = pool.GroupBy(i => i.Id).ToDictionary(g => g.Key, g => g.First());
            _total = pool.Count;

            var deckIn = Store.GetDeck(lang);
            // The new pass is saved before the round is dealt, so the stored deck reflects this
            // round even if the player quits early.
            var pass = Vocab.StartPass(deckIn, round);
            Store.SaveDeck(lang, pass);

            _queue.Clear();
            // The shared Random is passed as a NextDouble delegate to the dealing code.
            foreach (var item in Vocab.DealRound(round, pass, _rnd.NextDouble)) _queue.Enqueue(item);

            _phase = "play";
            // The stage starts with 8 rows and pulls 6 more through More each time it needs them,
            // all from the same queue.
            Stage = new GameStageView(new StageOptions
            {
                Keyboard = _keyboard,
                Rows = Take(8),
                More = () => Take(6),
                Layout = _layout,
                TimeSec = _time,
                Free = true,
                Title = "Vocab Racer · " + TimeLabel(_time),
                OnDone = OnDone,
                OnQuit = () => { MainWindow.Current.CloseOverlay(); _phase = "setup"; Render(); },
                OnRestart = () => _ = Play()
            });
            MainWindow.Current.ShowOverlay(Stage);
            Render();
        }

        /// <summary>
        /// Engine.Score returns a tuple. Item3 is used as wpm and Item4 as accuracy; Item1 and
        /// Item2 are only passed on to GameParts.Keep.
        /// </summary>
        private void OnDone(StageDone d)
        {
            var result = Engine.Score(d.Presses, d.Seconds);

            // The deck is read again from the store, so it includes the pass Play saved.
            var deck = Store.GetDeck(Language);
            var seen = new HashSet<string>(deck.Seen);
            // Rows with a null Id or an Id not in _items are skipped. Item2 is kept as the clean
            // flag, meaning the line was typed with no mistake.
            var lines = d.Rows.Where(r => r.Item1 != null && _items.ContainsKey(r.Item1))
                              .Select(r => (item: _items[r.Item1], clean: r.Item2)).ToList();
            // New words are counted against the deck's Seen set before SaveRound stores this
            // round, so they count as fresh.
            var fresh = lines.Count(l => !seen.Contains(l.item.Id));
            Store.SaveDeck(Language, Vocab.SaveRound(deck, _total, lines.Select(l => (l.item.Id, l.clean)).ToList()));

            var (prev, isBest) = Store.RecordBest("vocab", Mode, _keyboard, result.Item3, result.Item4);
            // Confetti plays only when an earlier best was beaten, not on the first recorded
            // round.
            if (isBest && prev != null) Confetti.Play(true);

            _outcome = new Outcome
            {
                Wpm = result.Item3,
                Accuracy = result.Item4,
                Lines = lines,
                Fresh = fresh,
                Prev = prev,
                IsBest = isBest,
                Done = d
            };
            GameParts.Keep("vocab", Mode, _keyboard, d.Seconds, result.Item1, result.Item2, lines.Count);
            _phase = "done";
            // The overlay is closed before Render, so the result page shows once the stage is
            // gone.
            MainWindow.Current.CloseOverlay();
            Render();
        }

        // ===== render =====
        private void Render()
        {
            // Each call builds a new page and replaces Content, so no control from an earlier
            // render is reused.
            var page = Ui.Column(768);
            var board = L.T("Vocab Racer leaderboard · " + TimeLabel(_time), "वोकैब रेसर लीडरबोर्ड · " + TimeLabel(_time));

            // The result page needs both the "done" phase and an outcome. Setup, loading and play
            // all show the setup card.
            if (_phase == "done" && _outcome != null)
            {
                var o = _outcome;
                var beat = o.IsBest && o.Prev != null;
                var num = new TextBlock { FontSize = 48, FontWeight = FontWeights.Black, Foreground = Ui.B("InkStrong"),
                    HorizontalAlignment = HorizontalAlignment.Center };
                num.Inlines.Add(Js.Round(o.Wpm) + " ");
                num.Inlines.Add(new System.Windows.Documents.Run("wpm") { FontSize = 24, Foreground = Ui.B("Muted") });
                // The gain is rounded after subtracting. For example, 52.4 wpm against a best of
                // 48.6 gives Js.Round(3.8), shown as "+4 wpm".
                var line = beat
                    ? L.T("New best! +" + Js.Round(o.Wpm - o.Prev.Score) + " wpm.", "नया बेस्ट! +" + Js.Round(o.Wpm - o.Prev.Score) + " wpm।")
                    : o.Prev != null
                        ? L.T("Your best: " + Js.Round(o.Prev.Score) + " wpm", "आपका बेस्ट: " + Js.Round(o.Prev.Score) + " wpm")
                        : L.T("Your first round. Now beat it!", "पहला राउंड। अब इसे हराइए!");
                // A beaten best shows "king", accuracy of 95 or more shows "cheer", and anything
                // else shows "curious".
                var top = GameParts.ResultTop(beat ? "king" : o.Accuracy >= 95 ? "cheer" : "curious",
                    L.T("Your speed", "आपकी स्पीड"), num, line);

                var tiles = P.Cols(3,
                    LearnWidgets.Tile(L.T("Accuracy", "शुद्धता"), Js.ToFixed(o.Accuracy, 1) + "%", null),
                    LearnWidgets.Tile(L.T("Lines", "लाइनें"), o.Lines.Count.ToString(), null),
                    LearnWidgets.Tile(L.T("New today", "नए"), o.Fresh.ToString(), null));
                tiles.MaxWidth = 512;
                tiles.Margin = new Thickness(0, 20, 0, 0);
                top.Children.Add(tiles);
                top.Children.Add(GameParts.RankNote());
                top.Children.Add(GameParts.ResultButtons(
                    L.T("Next round", "अगला राउंड"), () => _ = Play(),
                    L.T("Change settings", "सेटिंग बदलें"), () => { _phase = "setup"; Render(); },
                    L.T("Press Enter for the next round", "अगले राउंड के लिए Enter दबाएं")));
                page.Children.Add(top);

                var analysis = GameAnalysisView.Build(_keyboard, o.Done);
                if (analysis != null) page.Children.Add(analysis);

                if (o.Lines.Count > 0)
                {
                    var mistakes = o.Lines.Where(l => !l.clean).ToList();
                    var words = new StackPanel();
                    words.Children.Add(Ui.Text(L.T("Words from this round", "इस राउंड के शब्द"), 16, FontWeights.Black, "InkStrong", true));
                    words.Children.Add(P.M(P.Hi(Ui.Text(
                        mistakes.Count > 0
                            ? L.T(mistakes.Count + " with a mistake: they will come back in a later round.",
                                  mistakes.Count + " में गलती हुई: ये आगे के राउंड में फिर आएंगे।")
                            : L.T("No mistakes. Well typed!", "कोई गलती नहीं। बढ़िया!"),
                        14, FontWeights.SemiBold, "Muted", true)), 0, 4, 0, 8));

                    // Lines with a mistake are listed first, followed by the clean ones.
                    foreach (var x in mistakes.Concat(o.Lines.Where(l => l.clean)))
                    {
                        var item = x.item;
                        var clean = x.clean;
                        var grid = new Grid();
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition());
                        var mark = P.Icon(clean ? "✓" : "✕", 16, clean ? "Green" : "Red");
                        mark.VerticalAlignment = VerticalAlignment.Top;
                        mark.HorizontalAlignment = HorizontalAlignment.Left;
                        mark.FontWeight = FontWeights.Black;
                        mark.ToolTip = clean ? L.T("No mistake", "सही") : L.T("Had a mistake", "गलती हुई");
                        grid.Children.Add(mark);
                        var body = new StackPanel();
                        body.Children.Add(P.Hi(Ui.Text(item.L, 15, FontWeights.ExtraBold, "InkStrong", true)));
                        // If the category is missing, cat keeps its default value. Its Item1 is
                        // then null, so only the optional H text is shown.
                        Vocab.Categories.TryGetValue(item.C, out var cat);
                        body.Children.Add(P.Hi(Ui.Text(
                            (cat.Item1 != null ? L.T(cat.Item1, cat.Item2) : "") + (item.H != null ? " · " + item.H : ""),
                            13, FontWeights.SemiBold, "Muted", true)));
                        Grid.SetColumn(body, 1);
                        grid.Children.Add(body);
                        words.Children.Add(new Border
                        {
                            Child = grid,
                            Padding = new Thickness(0, 10, 0, 10),
                            BorderBrush = Ui.B("Line"),
                            BorderThickness = new Thickness(0, 2, 0, 0)
                        });
                    }

                    var card = Ui.Card(words, new Thickness(20));
                    card.Margin = new Thickness(0, 32, 0, 0);
                    page.Children.Add(card);
                }
            }
            else
            {
                page.Children.Add(GameParts.Header("cool", "Vocab Racer",
                    L.T("Race the clock while you learn exam words: one-word substitutions, idioms, synonyms and more.",
                        "घड़ी से रेस लगाइए और परीक्षा के शब्द सीखिए: एक शब्द, मुहावरे, पर्यायवाची और भी बहुत कुछ।")));
                var setup = new StackPanel();
                setup.Children.Add(GameParts.Label(L.T("Keyboard", "कीबोर्ड")));
                setup.Children.Add(GameParts.KeyboardChips(_keyboard, k =>
                {
                    if (_phase == "loading") return;   // the round being built is for this keyboard
                    _keyboard = k;
                    Store.SaveGamePrefs(p => p.Keyboard = k);
                    Render();
                }));
                setup.Children.Add(P.M(GameParts.Label(L.T("Words", "शब्द")), 0, 8, 0, 8));
                setup.Children.Add(GameParts.MultiChips(Kinds,
                    Vocab.WordKinds[Language].Select(k => (k.Item1, L.T(k.Item2, k.Item3))),
                    v =>
                    {
                        // The choice goes through CleanKinds before it is stored, and both
                        // languages are saved together each time.
                        _kindsBy[Language] = Vocab.CleanKinds(Language, v);
                        Store.SaveGamePrefs(p =>
                        {
                            p.VocabKinds["english"] = _kindsBy["english"];
                            p.VocabKinds["hindi"] = _kindsBy["hindi"];
                        });
                        Render();
                    }, L.T("All (mixed)", "सभी (मिले-जुले)")));
                setup.Children.Add(P.M(Ui.Text(L.T("Pick one or more.", "एक या ज़्यादा चुनिए।"), 12, FontWeights.Bold, "Muted", true), 0, 0, 0, 8));
                setup.Children.Add(P.M(GameParts.Label(L.T("Time", "समय")), 0, 8, 0, 8));
                setup.Children.Add(GameParts.Chips(_time, Vocab.Times.Select(s => (s, TimeLabel(s))), v =>
                {
                    _time = v;
                    Store.SaveGamePrefs(p => p.VocabTime = v);
                    Render();
                }));
                setup.Children.Add(P.M(GameParts.Label(L.T("Lines", "लाइनें")), 0, 8, 0, 8));
                setup.Children.Add(GameParts.Chips(_layout, new[]
                {
                    ("stack", L.T("Three lines", "तीन लाइनें")),
                    ("line", L.T("One long line", "एक लंबी लाइन"))
                }, v =>
                {
                    _layout = v;
                    Store.SaveGamePrefs(p => p.Layout = v);
                    Render();
                }));
                // The best score is read for the current time and keyboard, so changing either
                // chip shows the matching best on the next render.
                var best = Store.GetBest("vocab", Mode, _keyboard);
                setup.Children.Add(GameParts.StartRow(
                    best != null ? L.T("Your best: " + Js.Round(best.Score) + " wpm", "आपका बेस्ट: " + Js.Round(best.Score) + " wpm") : L.T("No best yet.", "अभी कोई बेस्ट नहीं।"),
                    () => _ = Play(), _phase == "loading"));
                var card = Ui.Card(setup, new Thickness(20));
                card.Margin = new Thickness(0, 24, 0, 0);
                page.Children.Add(card);
            }

            // The leaderboard is added in both branches and follows the current time and keyboard.
            page.Children.Add(P.M(GameParts.Board("vocab", Mode, _keyboard, board), 0, 32, 0, 0));

            Content = Ui.Scroll(page);
        }

        /// <summary>
        /// Uses integer division: 60 gives "1 min", 90 also gives "1 min", and 30 gives "30 sec".
        /// </summary>
        private static string TimeLabel(int s) => s >= 60 ? (s / 60) + " min" : s + " sec";

        /// <summary>
        /// Holds the finished round's figures for the result page. Play clears it when the next
        /// round starts.
        /// </summary>
        private class Outcome
        {
            public double Wpm;
            public double Accuracy;
            public List<(VocabItem item, bool clean)> Lines;
            public int Fresh;
            public Best Prev;
            public bool IsBest;
            public StageDone Done;
        }
    }
}
