/*
 * Runs a timed game where the player types a keyboard's letter set in order, and reports the time
 * taken. The _phase field moves from "setup" to "play", where Play opens a GameStageView overlay
 * holding one row of units. It reaches "done" when OnDone scores the presses, records the best
 * time, stores an Outcome, closes the overlay and re-renders. Render rebuilds the whole screen
 * from _phase, _outcome, _keyboard and _mode, so every state change is followed by a Render call.
 * Lower times are better, and the keyboard and the per-language letter set are kept in game prefs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GT.Core.Games;
using GT.Core.Learn;
using GT.Core.Typing;
using GT.Windows.Views.Learn;
using static GT.Core.Text.Js;

namespace GT.Windows.Views.Games
{
    /// <summary>Type your keyboard's letters in order, as fast as you can. Play → Result → Play again.</summary>
    public class AtoZView : UserControl
    {
        string _keyboard = "qwerty", _mode = "az";
        string _phase = "setup";
        Outcome _outcome;
        public GameStageView Stage;

        /// <summary>
        /// Derived from _keyboard each time it is read, so picking a keyboard also changes which
        /// letter sets and which saved mode apply.
        /// </summary>
        string Language => Practice.LanguageOf(_keyboard);

        public AtoZView()
        {
            // Validate so a stale or hand-edited entry can't strand the screen with no selection.
            var prefs = Store.GetGamePrefs();
            if (prefs.Keyboard != null && Practice.Keyboards.Any(k => k.Id == prefs.Keyboard))
                _keyboard = prefs.Keyboard;
            prefs.AtoZ.TryGetValue(Language, out var saved);
            // A saved mode is used only if the current language still lists it. Otherwise the
            // default is "swar" for Hindi and "az" for any other language.
            _mode = saved != null && AtoZ.ModesFor(Language).Any(m => m.Id == saved) ? saved
                : Language == "hindi" ? "swar" : "az";
            // The phase is passed as a getter rather than a value, so the key handling reads
            // whichever phase is current when a key arrives.
            GameParts.StartKeys(this, () => _phase, Play);
            Render();
        }
        void PickKeyboard(string k)
        {
            _keyboard = k;
            Store.SaveGamePrefs(p => p.Keyboard = k);
            // Modes are saved per language. After a keyboard change, the mode is reloaded for the
            // new language, or the language default is used when nothing has been saved for it.
            Store.GetGamePrefs().AtoZ.TryGetValue(Language, out var m);
            _mode = m ?? (Language == "hindi" ? "swar" : "az");
            Render();
        }
        /// <summary>
        /// The mode is stored under the current language's key, so each language keeps its own last
        /// choice.
        /// </summary>
        void PickMode(string m) { _mode = m; Store.SaveGamePrefs(p => p.AtoZ[Language] = m); Render(); }

        public void Play()
        {
            // Clearing the previous outcome makes sure a stale result can't be rendered while this
            // run is under way.
            _outcome = null;
            _phase = "play";
            // The same unit list is handed to OnDone, so slowest-letter timings line up with
            // exactly the units the player typed.
            var units = AtoZ.Units(_mode, _keyboard).Units;
            var mode = AtoZ.ModesFor(Language).FirstOrDefault(x => x.Id == _mode);
            // The plain "az" mode keeps the bare title, and other modes append their localized
            // name. Quitting closes the overlay and returns to setup without recording anything,
            // while restart simply calls Play again.
            Stage = new GameStageView(new StageOptions
            {
                Keyboard = _keyboard,
                Rows = new List<Row> { new Row { Units = units } },
                Layout = "letters",
                Title = _mode == "az" || mode.Id == null ? "A to Z" : "A to Z · " + L.T(mode.En, mode.Hi),
                OnDone = d => OnDone(d, units),
                OnQuit = () => { MainWindow.Current!.CloseOverlay(); _phase = "setup"; Render(); },
                OnRestart = Play,
            });
            MainWindow.Current!.ShowOverlay(Stage);
        }

        void OnDone(StageDone d, List<TextUnit> units)
        {
            // Only the correct and wrong key counts and the accuracy are taken from the score; the
            // time comes from the stage's own seconds.
            var (c, w, wpm, acc) = Engine.Score(d.Presses, d.Seconds);
            // The time is rounded to hundredths before it is stored or compared. For example,
            // 12.3456 s becomes Round(1234.56) / 100, which is 12.35.
            double time = Round(d.Seconds * 100) / 100.0;
            var (prev, isBest) = Store.RecordBest("atoz", _mode, _keyboard, time, acc);
            // Confetti plays only when an earlier record was beaten, not on a first recorded time.
            if (isBest && prev != null) Confetti.Play(true);
            // Slow holds the slowest letters with their seconds, worked out from the unit texts
            // and the stage's per-unit completion times.
            _outcome = new Outcome
            {
                Seconds = time, Accuracy = acc, Wrong = w,
                Slow = AtoZ.Slowest(units.Select(u => u.Text).ToList(), d.DoneAt),
                Prev = prev, IsBest = isBest,
            };
            GameParts.Keep("atoz", _mode, _keyboard, time, c, w, 0, 0, 0);
            // The phase must be "done" and _outcome set before Render runs, because the result
            // branch requires both.
            _phase = "done";
            MainWindow.Current!.CloseOverlay();
            Render();
        }

        void Render()
        {
            var col = Ui.Column(768);
            var mode = AtoZ.ModesFor(Language).FirstOrDefault(x => x.Id == _mode);
            // The leaderboard follows the letter set, since best times differ between sets.
            var lbTitle = L.T("A to Z leaderboard · " + mode.En, "A to Z लीडरबोर्ड · " + mode.Hi);

            if (_phase == "done" && _outcome != null)
            {
                var o = _outcome;
                bool newBest = o.IsBest && o.Prev != null;
                var score = Ui.Text(ToFixed(o.Seconds, 2) + " s", 48, FontWeights.Black, "InkStrong");
                score.HorizontalAlignment = HorizontalAlignment.Center;
                // The improvement is the previous best minus this time. For example, a best of
                // 14.20 and a run of 12.35 gives "1.85 s faster".
                var note = newBest ? L.T("New best! " + ToFixed(o.Prev.Score - o.Seconds, 2) + " s faster.", "नया बेस्ट! " + ToFixed(o.Prev.Score - o.Seconds, 2) + " सेकंड तेज़।")
                    : o.Prev != null ? L.T("Your best: " + GameScores.ShowScore("atoz", o.Prev.Score), "आपका बेस्ट: " + ToFixed(o.Prev.Score, 2) + " सेकंड")
                    : L.T("Your first time. Now beat it!", "पहला समय। अब इसे हराइए!");
                // King for a new best, cheer at 95% accuracy or above, otherwise curious.
                var inner = GameParts.ResultTop(newBest ? "king" : o.Accuracy >= 95 ? "cheer" : "curious",
                    L.T("Your time", "आपका समय"), score, note);

                var stats = P.Cols(2,
                    LearnWidgets.Tile(L.T("Accuracy", "शुद्धता"), ToFixed(o.Accuracy, 1) + "%"),
                    LearnWidgets.Tile(L.T("Wrong keys", "गलत बटन"), o.Wrong.ToString()));
                stats.MaxWidth = 448;
                stats.Margin = new Thickness(0, 20, 0, 0);
                inner.Children.Add(stats);

                // The slowest-letter row appears only when Slowest returned something, and each
                // letter becomes a bordered chip with its seconds in smaller muted text.
                if (o.Slow.Count > 0)
                {
                    var slow = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 16, 0, 0) };
                    var lbl = P.Hi(Ui.Text(L.T("Slowest letters:", "सबसे धीमे अक्षर:") + " ", 14, FontWeights.Bold, "Ink"));
                    lbl.VerticalAlignment = VerticalAlignment.Center;
                    slow.Children.Add(lbl);
                    foreach (var (ch, sec) in o.Slow)
                    {
                        var t = new TextBlock { FontFamily = Ui.F("Hindi"), FontWeight = FontWeights.Black, FontSize = 14, Foreground = Ui.B("InkStrong") };
                        t.Inlines.Add(ch + " ");
                        t.Inlines.Add(new System.Windows.Documents.Run(ToFixed(sec, 2) + " s") { FontSize = 12, Foreground = Ui.B("Muted") });
                        slow.Children.Add(new Border
                        {
                            Child = t, BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(2), CornerRadius = new CornerRadius(8),
                            Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(4, 0, 4, 0),
                        });
                    }
                    inner.Children.Add(slow);
                }
                inner.Children.Add(GameParts.RankNote());
                // Change game only sets the phase back to "setup" and re-renders. The old outcome
                // stays in memory but is ignored outside the "done" phase.
                inner.Children.Add(GameParts.ResultButtons(L.T("Play again", "फिर से खेलें"), Play,
                    L.T("Change game", "गेम बदलें"), () => { _phase = "setup"; Render(); }, L.T("Press Enter to play again", "फिर से खेलने के लिए Enter दबाएं")));
                col.Children.Add(inner);
            }
            else
            {
                col.Children.Add(GameParts.Header("wink", "A to Z", L.T("Type the alphabet as fast as you can. Beat your own best time.", "पूरी वर्णमाला जितनी तेज़ हो सके टाइप करें। अपना ही रिकॉर्ड तोड़िए।")));
                var setup = new StackPanel();
                setup.Children.Add(GameParts.Label(L.T("Keyboard", "कीबोर्ड")));
                setup.Children.Add(GameParts.KeyboardChips(_keyboard, PickKeyboard));
                setup.Children.Add(P.M(GameParts.Label(L.T("Letters", "अक्षर")), 0, 8, 0, 8));
                setup.Children.Add(GameParts.Chips(_mode,
                    AtoZ.ModesFor(Language).Select(m => (m.Id, L.T(m.En, m.Hi))), PickMode));
                // Letters in the set that this keyboard can't produce directly are listed, so the
                // player knows the run skips them.
                var skipped = AtoZ.Units(_mode, _keyboard).Missing;
                if (skipped.Count > 0)
                    setup.Children.Add(P.M(P.Hi(Ui.Text(L.T("Left out on this keyboard (they need Alt codes): " + string.Join(" ", skipped),
                        "इस कीबोर्ड पर छोड़े गए (इनके लिए Alt कोड चाहिए): " + string.Join(" ", skipped)), 12, FontWeights.Bold, "Muted", true)),
                        0, 0, 0, 8));
                // The best is looked up by mode and keyboard, the same key RecordBest uses, so
                // each pair has its own record.
                var best = Store.GetBest("atoz", _mode, _keyboard);
                setup.Children.Add(GameParts.StartRow(best != null ? L.T("Your best: " + GameScores.ShowScore("atoz", best.Score), "आपका बेस्ट: " + ToFixed(best.Score, 2) + " सेकंड") : L.T("No best time yet.", "अभी कोई बेस्ट समय नहीं।"), Play));
                var card = Ui.Card(setup, new Thickness(20));
                card.Margin = new Thickness(0, 24, 0, 0);
                col.Children.Add(card);
            }

            // The leaderboard is appended under both the setup and result views, titled by the
            // current letter set.
            col.Children.Add(P.M(GameParts.Board("atoz", _mode, _keyboard, lbTitle), 0, 32, 0, 0));
            Content = Ui.Scroll(col);
        }

        /// <summary>
        /// The result of the last finished run as Render needs it. Prev is the record before this
        /// run, or null when none existed.
        /// </summary>
        class Outcome
        {
            public double Seconds;
            public double Accuracy;
            public int Wrong;
            public List<(string Ch, double Sec)> Slow;
            public Best Prev;
            public bool IsBest;
        }
    }
}
