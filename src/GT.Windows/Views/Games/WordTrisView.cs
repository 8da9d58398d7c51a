/*
 * Builds the WordTris setup page and starts rounds from it. The player picks a keyboard and a word
 * mode; both choices are saved in the game prefs and each pick redraws the page. The page shows
 * the rules, the best score and the leaderboard for the current mode and keyboard. Play opens a
 * WordTrisPlay overlay, and when the round finishes it records the score and shows a result sheet.
 * _phase moves from setup to play to done, and ToSetup returns it to setup.
 */
using GT.Core.Games;
using GT.Core.Typing;
using GT.Windows.Views.Learn;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GT.Windows.Views.Games {
    /// <summary>WordTris</summary>
    public class WordTrisView : UserControl {
        string _keyboard = "qwerty";
        string _mode = "common";
        /// <summary>
        /// StartKeys gets a lambda that reads this field, so it sees each later change of phase.
        /// </summary>
        string _phase = "setup";

        /// <summary>
        /// Set by Play to the running round and cleared by ToSetup.
        /// </summary>
        public WordTrisPlay Current;

        /// <summary>The language WordTris is typed in; it follows the current keyboard.</summary>
        string Language => Practice.LanguageOf(_keyboard);

        /// <summary>The language's saved word mode, else its default one.</summary>
        static string ModeFor(string lang) {
            Store.GamePrefs g = Store.GetGamePrefs();
            string saved = lang == "hindi" ? g.WordtrisModeHi : g.WordtrisMode;
            // A null saved id, or one not in this language's mode list, falls back to the
            // language's default. For example, a saved id that is missing from
            // WordTrisModesFor("hindi") gives "hi-common".
            return saved is null || !Arcade.WordTrisModesFor(lang).Any(m => m.Id == saved)
                ? (lang == "hindi" ? "hi-common" : "common")
                : saved;
        }

        public WordTrisView() {
            string kb = Store.GetGamePrefs().Keyboard;
            // A null or unknown saved keyboard keeps the "qwerty" default.
            if (kb != null && Practice.Keyboards.Any(k => k.Id == kb)) _keyboard = kb;
            // This must run after the keyboard is restored, because Language is derived from
            // _keyboard.
            _mode = ModeFor(Language);
            GameParts.StartKeys(this, () => _phase, Play);
            Render();
        }

        void PickKeyboard(string k) {
            _keyboard = k;
            // Only the keyboard is saved here. The mode that follows from it is read from prefs,
            // not written.
            Store.SaveGamePrefs(p => p.Keyboard = k);
            // When the keyboard's language changes, the modes follow it
            _mode = ModeFor(Language);
            Render();
        }

        void Pick(string m) {
            // There is no check here; the chips offer only the modes of the current language.
            _mode = m;
            // Hindi modes are saved apart
            Store.SaveGamePrefs(p => { if (Language == "hindi") p.WordtrisModeHi = m; else p.WordtrisMode = m; });
            Render();
        }

        /// <summary>The leaderboard heading, with the mode's name in it</summary>
        string BoardTitle {
            get {
                // The lookup searches every WordTris mode, not just the ones for the current
                // language.
                var m = Arcade.WordTrisModes.FirstOrDefault(x => x.Id == _mode);
                return L.T("WordTris leaderboard · " + m.En, "वर्डट्रिस लीडरबोर्ड · " + m.Hi);
            }
        }

        void ToSetup() {
            // The page is redrawn after the overlay closes, so the best score it shows includes
            // the round that just ended.
            MainWindow.Current.CloseOverlay();
            _phase = "setup";
            Current = null;
            Render();
        }

        public void Play() {
            ArcadeAudio.Unlock();
            _phase = "play";
            // Locals capture the settings at start, so the finish callback records the round under
            // them even if the fields change later.
            string mode = _mode, kb = _keyboard;
            // Play is passed in for replay and ToSetup for leaving, so a replay builds a fresh
            // WordTrisPlay.
            var play = Current = new WordTrisPlay(mode, kb, ToSetup, Play);
            play.OnFinish = wall => {
                WordTrisState s = play.Game;
                double acc = Arcade.AccuracyOf(s);
                Skill.Record("wordtris", s.Level);
                (Best prev, bool isBest) = Store.RecordBest("wordtris", mode, kb, s.Points, acc);
                // A null prev means there was no earlier best, so a first score gets no confetti.
                if (isBest && prev != null) Confetti.Play(true);
                var o = new ArcadeOutcome {
                    Points = s.Points,
                    Level = s.Level,
                    Accuracy = acc,
                    Played = s.T,
                    Prev = prev,
                    IsBest = isBest,
                    Extra = {
                        (L.T("Words cleared", "साफ़ किए शब्द"), s.Cleared.ToString()),
                        (L.T("Best streak", "बेस्ट स्ट्रीक"), "×" + s.BestStreak),
                    },
                };
                _phase = "done";
                // Only rounds with keys and points are kept. Duration is the larger of wall time
                // and game time, at least 0.5; for example, wall 0.2 and T 0.1 give 0.5.
                if (s.Keys > 0 && s.Points > 0)
                    GameParts.Keep("wordtris", mode, kb, Math.Max(Math.Max(wall, s.T), 0.5), s.Keys, s.Wrong, s.Cleared, s.Points, s.Level);
                // The sheet's leaderboard uses the captured mode and keyboard.
                play.ShowSheet(ArcadeResult.Build("wordtris", o, Play, ToSetup, GameParts.Board("wordtris", mode, kb, BoardTitle)));
            };
            MainWindow.Current.ShowOverlay(play);
        }

        void Render() {
            var page = Ui.Column(768);
            page.Children.Add(GameParts.Header("cool", "WordTris", L.T(
                "Words fall and stack up. Type them away before the pit fills. It never gets easier.",
                "शब्द गिरते हैं और ढेर बनता है। गड्ढा भरने से पहले उन्हें टाइप करके हटाएं। यह कभी आसान नहीं होता।")));
            var form = new StackPanel();
            form.Children.Add(GameParts.Label(L.T("Keyboard", "कीबोर्ड")));
            form.Children.Add(GameParts.KeyboardChips(_keyboard, PickKeyboard));
            form.Children.Add(GameParts.Label(L.T("Words", "शब्द")).M(0, 8, 0, 8));
            // Only modes for the keyboard's language are offered as chips.
            form.Children.Add(GameParts.Chips(_mode, Arcade.WordTrisModesFor(Language).Select(m => (m.Id, L.T(m.En, m.Hi))), Pick));
            var mode = Arcade.WordTrisModes.FirstOrDefault(m => m.Id == _mode);
            // The description is added only when the lookup found a mode with a non-null Id.
            if (mode.Id != null) form.Children.Add(Ui.Text(L.T(mode.EnD, mode.HiD), 14, FontWeights.Bold, "Muted", true).Hi().M(0, 0, 0, 4));
            var rules = new StackPanel();
            foreach (string line in new[] {
                "⌨️  " + L.T("Type the first letter of a word to pick it, then finish it. Every word starts with a different letter.", "शब्द चुनने के लिए उसका पहला अक्षर टाइप करें, फिर उसे पूरा करें। हर शब्द अलग अक्षर से शुरू होता है।"),
                "🧱  " + L.T("Words that land stack up. When the stack fills the pit, the round is over.", "जो शब्द नीचे पहुँचते हैं वे ढेर बनाते हैं। ढेर गड्ढा भर दे तो राउंड खत्म।"),
                "🔥  " + L.T("Finish words without a slip for bonus points.", "बिना गलती शब्द पूरे करने पर बोनस अंक।"),
                "📈  " + L.T("Every 3 words is a new level: faster, longer words.", "हर 3 शब्दों पर नया लेवल: तेज़ और लंबे शब्द।"),
                "⌫  " + L.T("Wrong word? Backspace lets go of it.", "गलत शब्द चुन लिया? Backspace से छोड़ दें।"),
            }) rules.Children.Add(BubblesView.Emoji(Ui.Text(line, 14, FontWeights.Bold, "Ink", true)).M(0, 2, 0, 2));
            form.Children.Add(new Border { Background = Ui.B("Surface2"), CornerRadius = new CornerRadius(12), Padding = new Thickness(12), Margin = new Thickness(0, 12, 0, 4), Child = rules });
            // Best scores are kept per mode and keyboard, so switching either one changes this
            // line.
            Best b = Store.GetBest("wordtris", _mode, _keyboard);
            form.Children.Add(GameParts.StartRow(
                b != null ? L.T("Your best: " + GameScores.ShowScore("wordtris", b.Score), "आपका बेस्ट: " + GameScores.ShowScore("wordtris", b.Score)) : L.T("No best score yet.", "अभी कोई बेस्ट स्कोर नहीं।"),
                Play, false));
            var card = Ui.Card(form, new Thickness(20));
            card.Margin = new Thickness(0, 24, 0, 0);
            page.Children.Add(card);
            // The board below the card follows the same mode and keyboard as the best score.
            page.Children.Add(GameParts.Board("wordtris", _mode, _keyboard, BoardTitle).M(0, 32, 0, 0));
            Content = Ui.Scroll(page);
        }
    }
}
