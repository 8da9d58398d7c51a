/*
 * Shows the setup screen for the Bubbles arcade game and starts runs in a BubblesPlay overlay.
 * When a run finishes, its callback records the reached level for Skill, records the best score,
 * logs the run and shows the ArcadeResult sheet inside the same overlay. The chosen mode is
 * remembered separately for Hindi and for other languages. Tap modes ignore the keyboard, so
 * scores, bests and leaderboards are filed under BoardKb while BubblesPlay still receives the
 * picked keyboard. The _phase string drives the StartKeys handling.
 */
using System;
using GT.Core.Games;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using GT.Core.Text;
using GT.Core.Typing;
using GT.Windows.Views.Learn;

namespace GT.Windows.Views.Games
{
    /// <summary>Pop the bubbles by typing their letters; play → result.</summary>
    public class BubblesView : UserControl
    {
        public BubblesPlay Current;
        string _keyboard = "qwerty";
        string _mode = "letters";
        string _phase = "setup";

        /// <summary>
        /// Tap modes file scores under one fixed layout per language: the Mangal InScript layout
        /// for Hindi and QWERTY otherwise.
        /// </summary>
        static string TapKeyboard(string language) => language == "hindi" ? "mangal-inscript" : "qwerty";

        static string DefaultMode(string language) => language == "hindi" ? "hi-swar" : "letters";

        /// <summary>
        /// Hindi and other languages read different pref fields. A saved mode is accepted only if
        /// this language's list contains it, otherwise the language default is returned.
        /// </summary>
        static string ModeFor(string lang)
        {
            var p = Store.GetGamePrefs();
            var saved = lang == "hindi" ? p.BubblesModeHi : p.BubblesMode;
            return saved != null && Arcade.BubblesModesFor(lang).Any(m => m.Id == saved)
                ? saved
                : DefaultMode(lang);
        }

        string Language => Practice.LanguageOf(_keyboard);
        bool Tapping => Arcade.IsTapMode(_mode);

        // Which keyboard the score is filed under. Tap modes don't use the keyboard,
        // so they file under one fixed layout per language.
        string BoardKb => Tapping ? TapKeyboard(Language) : _keyboard;

        public BubblesView()
        {
            // Validate the saved value, or an old prefs entry could strand the screen with no
            // chip selected.
            var kb = Store.GetGamePrefs().Keyboard;
            if (kb != null && Practice.Keyboards.Any(k => k.Id == kb)) _keyboard = kb;
            _mode = ModeFor(Language);
            GameParts.StartKeys(this, () => _phase, () => Play());
            Render();
        }

        void PickKeyboard(string k)
        {
            _keyboard = k;
            Store.SaveGamePrefs(p => p.Keyboard = k);
            // Switching keyboard can switch language, so the mode is re-read for the new language
            // instead of keeping one that may not apply.
            _mode = ModeFor(Language);
            Render();
        }

        void Pick(string m)
        {
            _mode = m;
            // The mode is written to the field for the current language, mirroring the read in
            // ModeFor.
            Store.SaveGamePrefs(p =>
            {
                if (Language == "hindi") p.BubblesModeHi = m;
                else p.BubblesMode = m;
            });
            Render();
        }

        string BoardTitle
        {
            get
            {
                // Searches the full mode list rather than the per-language one. When no id
                // matches, the null-conditional leaves the title ending in the separator.
                var m = Arcade.BubblesModes.FirstOrDefault(x => x.Id == _mode);
                return L.T("Bubbles leaderboard · " + m?.En, "बबल्स लीडरबोर्ड · " + m?.Hi);
            }
        }

        public void Play()
        {
            ArcadeAudio.Unlock();
            _phase = "play";
            // Mode and board are copied into locals so the finish callback records the run under
            // the settings it started with, even if the fields change later.
            var mode = _mode;
            var board = BoardKb;
            Current = new BubblesPlay(mode, _keyboard,
                () => { MainWindow.Current!.CloseOverlay(); _phase = "setup"; Current = null; Render(); },
                () => Play());

            // The finish callback uses this local instead of Current. A restart or quit replaces
            // Current or sets it to null, but each run's callback still sees its own instance.
            var play = Current;
            play.OnFinish = wall =>
            {
                var g = play.Game!;
                var acc = Arcade.AccuracyOf(g);
                // The level reached is kept in the rolling per-game history that Skill.Boost
                // reads.
                Skill.Record("bubbles", g.Level);
                var (prev, isBest) = Store.RecordBest("bubbles", mode, board, g.Points, acc);
                // Confetti plays only when a previous best was beaten.
                if (isBest && prev != null) Confetti.Play(true);
                var outcome = new ArcadeOutcome
                {
                    Points = g.Points, Level = g.Level, Accuracy = acc, Played = g.T,
                    Prev = prev, IsBest = isBest,
                    Extra = { (L.T("Bubbles popped", "फोड़े बुलबुले"), g.Popped.ToString()),
                              (L.T("Best combo", "बेस्ट कॉम्बो"), "×" + g.BestCombo) },
                };
                _phase = "done";
                // Runs with no pops or no points are not logged. The logged duration is the larger
                // of the wall time and the game clock, with a floor of 0.5 s: a wall time of 0.2
                // and a game time of 0.3 log 0.5.
                if (g.Popped > 0 && g.Points > 0)
                    GameParts.Keep("bubbles", mode, board, Math.Max(Math.Max(wall, g.T), .5),
                        g.Popped, g.Wrong, g.Popped, g.Points, g.Level);
                // The result sheet is shown inside the play overlay, so play-again starts a fresh
                // run, and the menu action closes the overlay and returns to setup.
                play.ShowSheet(ArcadeResult.Build("bubbles", outcome, () => Play(), () =>
                {
                    MainWindow.Current!.CloseOverlay();
                    _phase = "setup"; Current = null; Render();
                }, GameParts.Board("bubbles", mode, board, BoardTitle)));
            };
            MainWindow.Current!.ShowOverlay(play);
        }

        void Render()
        {
            var col = Ui.Column(768);
            col.Children.Add(GameParts.Header("joy", "Bubbles", L.T("Pop the bubbles by typing their letters. It never gets easier: how long can you last?", "बुलबुलों के अक्षर टाइप करके उन्हें फोड़ें। यह कभी आसान नहीं होता: आप कब तक टिकेंगे?")));
            var card = new StackPanel();
            card.Children.Add(GameParts.Label(L.T("Keyboard", "कीबोर्ड")));
            card.Children.Add(GameParts.KeyboardChips(_keyboard, PickKeyboard));
            card.Children.Add(P.M(GameParts.Label(L.T("Bubbles with", "बुलबुलों में")), 0, 8, 0, 8));
            card.Children.Add(GameParts.Chips(_mode,
                Arcade.BubblesModesFor(Language).Select(m => (m.Id, L.T(m.En, m.Hi))), Pick));
            // The description note comes from the full mode list, and nothing is added when the id
            // matches none.
            var chosen = Arcade.BubblesModes.FirstOrDefault(m => m.Id == _mode);
            if (chosen != null)
                card.Children.Add(P.M(P.Hi(Ui.Text(L.T(chosen.NoteEn, chosen.NoteHi), 14, FontWeights.Bold, "Muted", true)),
                    0, 0, 0, 4));
            if (Tapping)
                card.Children.Add(P.M(P.Hi(Ui.Text(L.T(
                    "You can click the bubbles with the mouse too.",
                    "माउस से भी बुलबुलों पर क्लिक कर सकते हैं।"),
                    12, FontWeights.Bold, "Muted", true)), 0, 0, 0, 4));
            var how = new StackPanel();
            foreach (var line in new[]
            {
                "🫧  " + (Tapping ? L.T("Tap a bubble to pop it.", "बुलबुले को फोड़ने के लिए टैप करें।") : L.T("Type the letter on a bubble to pop it.", "बुलबुले का अक्षर टाइप करके उसे फोड़ें।")),
                "❤️  " + L.T("A bubble that reaches the top costs a life. You have 3.", "जो बुलबुला ऊपर पहुँच जाए वह एक जान लेता है। आपके पास 3 जान हैं।"),
                "🔥  " + L.T("Pop several in a row for combo points.", "लगातार कई फोड़ने पर कॉम्बो अंक मिलते हैं।"),
                "📈  " + L.T("Every 6 bubbles is a new level: faster and busier.", "हर 6 बुलबुलों पर नया लेवल: तेज़ और ज़्यादा भीड़।"),
            })
            {
                how.Children.Add(P.M(Emoji(Ui.Text(line, 14, FontWeights.Bold, "Ink", true)),
                    0, 2, 0, 2));
            }
            card.Children.Add(new Border
            {
                Background = Ui.B("Surface2"), CornerRadius = new CornerRadius(12), Padding = new Thickness(12),
                Margin = new Thickness(0, 12, 0, 4), Child = how,
            });
            // The best shown uses BoardKb, the same key the run records under, so tap modes show
            // the per-language record.
            var best = Store.GetBest("bubbles", _mode, BoardKb);
            card.Children.Add(GameParts.StartRow(best != null ? L.T("Your best: " + GameScores.ShowScore("bubbles", best.Score), "आपका बेस्ट: " + GameScores.ShowScore("bubbles", best.Score)) : L.T("No best score yet.", "अभी कोई बेस्ट स्कोर नहीं।"), () => Play()));
            var wrap = Ui.Card(card, new Thickness(20));
            wrap.Margin = new Thickness(0, 24, 0, 0);
            col.Children.Add(wrap);
            col.Children.Add(P.M(GameParts.Board("bubbles", _mode, BoardKb, BoardTitle), 0, 32, 0, 0));
            Content = Ui.Scroll(col);
        }

        // Gives a line a font chain that falls back to colour emoji.
        internal static TextBlock Emoji(TextBlock t)
        {
            // Sans first, then the emoji fonts, then Hindi.
            t.FontFamily = new FontFamily(Ui.F("Sans").Source + ", Segoe UI Emoji, Segoe UI Symbol, " + Ui.F("Hindi").Source);
            return t;
        }
    }
}
