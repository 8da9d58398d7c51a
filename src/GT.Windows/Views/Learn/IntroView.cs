/*
 * Shows a slide-by-slide introduction to a typing course that ends once the learner presses F and
 * then J. The constructor fills _slides with a face name or null, an English/Hindi title pair and
 * a factory for the slide body. A slide about the keyboard layout is added only for Hindi courses.
 * Render rebuilds the whole control from _slides[_i], so every state change (Go moving _i,
 * PressCode appending to _pressed) ends by calling it. OnKey routes keys; two correct presses
 * record the lesson through FinishIntro and turn the hint into a "First lesson" button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using GT.Core.Learn;

namespace GT.Windows.Views.Learn
{
    public class IntroView : UserControl
    {
        /// <summary>
        /// The first four codes are left-hand keys and the last four right-hand keys; the Hindi
        /// home-row slide splits them with Take(4) and Skip(4).
        /// </summary>
        private static readonly string[] Home = { "KeyA", "KeyS", "KeyD", "KeyF", "KeyJ", "KeyK", "KeyL", "Semicolon" };
        private readonly Course _c;
        /// <summary>
        /// Route opened by the "First lesson" button once the F/J step is done.
        /// </summary>
        private readonly string _nextHref;
        /// <summary>
        /// Course map route built from the course id; the close button navigates here.
        /// </summary>
        private readonly string _map;
        private readonly Func<string, string, string> t;

        /// <summary>
        /// Index of the slide shown; Go keeps it between 0 and _slides.Count - 1.
        /// </summary>
        private int _i;
        /// <summary>
        /// Codes accepted on the last slide, in order: empty, then KeyF, then KeyF and KeyJ, so
        /// Count is only ever 0, 1 or 2.
        /// </summary>
        private readonly List<string> _pressed = new List<string>();
        /// <summary>
        /// Content is a factory, not an element, so each Render builds a fresh body; the "Try it"
        /// slide depends on this to read the current _pressed.
        /// </summary>
        private readonly List<(string face, string[] title, Func<UIElement> content)> _slides
            = new List<(string face, string[] title, Func<UIElement> content)>();

        public IntroView(Course c, string nextHref)
        {
            _c = c;
            _nextHref = nextHref;
            _map = "/learn/" + c.Id;
            t = LearnWidgets.TFor(c);
            Background = Ui.B("Bg");
            // The view takes keyboard focus itself, without a focus outline, so PreviewKeyDown
            // reaches OnKey; Render refocuses it after every rebuild.
            Focusable = true;
            FocusVisualStyle = null;
            // Hindi courses get two extras: key caps under the home-row text and the
            // keyboard-layout slide.
            var hindi = c.Language == "hindi";

            _slides.Add(("wink", new[] { "Sit like this", "ऐसे बैठें" }, () => Rows(
                ("🦶", t("Sit straight, feet flat on the floor.",
                    "सीधे बैठें, पैर ज़मीन पर सीधे रखें।")),
                ("🖥", t("Screen at eye level, about an arm away.",
                    "स्क्रीन आँखों के सामने, लगभग एक हाथ दूर।")),
                ("◎", t("Wrists float above the keys. Don't rest them on the table.",
                    "कलाई बटनों के ऊपर रहे। मेज़ पर न टिकाएं।")))));
            // All eight Home codes map to the same "PrimarySoft" entry, and the hands widget gets
            // eight finger codes in the same left-to-right order as Home.
            _slides.Add((null, new[] { "The home row", "होम रो" }, () =>
            {
                var col = new StackPanel();
                var text = P.Center(P.Hi(Ui.Text(
                    t("Left hand on A S D F, right hand on J K L ;. Feel the small bumps on F and J: your index fingers always come back there.",
                      "बायाँ हाथ A S D F पर, दायाँ हाथ J K L ; पर। F और J पर छोटे उभार महसूस करें: तर्जनी हमेशा वहीं लौटती है।"),
                    18, FontWeights.Bold, "Ink", true)));
                text.MaxWidth = 512;
                col.Children.Add(text);
                if (hindi)
                {
                    // Shows this course's caps for the left four and right four home keys, joined
                    // by " · ".
                    col.Children.Add(P.M(P.Center(P.Hi(Ui.Text(
                        KeyCap(Home.Take(4)) + " · " + KeyCap(Home.Skip(4)),
                        20, FontWeights.Black, "PrimaryDark", true))), 0, 8, 0, 0));
                }
                var kb = LearnWidgets.Keyboard(_c.Keyboard, null, null, null, false,
                    Home.ToDictionary(h => h, h => "PrimarySoft"), true);
                kb.MaxWidth = 672;
                kb.Margin = new Thickness(0, 16, 0, 0);
                col.Children.Add(kb);
                col.Children.Add(P.M(LearnWidgets.Hands(new[] { "lp", "lr", "lm", "li", "ri", "rm", "rr", "rp" }), 0, 8, 0, 0));
                return col;
            }));
            _slides.Add((null, new[] { "Every key has its finger", "हर बटन की अपनी उंगली" }, () =>
            {
                var col = new StackPanel();
                var text = P.Center(P.Hi(Ui.Text(
                    t("The colour of a key shows the finger that presses it. The hands use the same colours. Thumbs press Space.",
                      "बटन का रंग बताता है कि कौन सी उंगली उसे दबाएगी। हाथों पर भी वही रंग हैं। स्पेस अंगूठे से।"),
                    18, FontWeights.Bold, "Ink", true)));
                text.MaxWidth = 512;
                col.Children.Add(text);
                var kb = LearnWidgets.Keyboard(_c.Keyboard, null, null, null, false, null, true);
                kb.MaxWidth = 672;
                kb.Margin = new Thickness(0, 16, 0, 0);
                col.Children.Add(kb);
                col.Children.Add(P.M(LearnWidgets.Hands(new string[0], false), 0, 8, 0, 0));
                return col;
            }));
            _slides.Add(("cool", new[] { "Four rules", "चार नियम" }, () => Rows(
                ("👁", t("Look at the screen, not your hands. It feels slow at first. That's normal.",
                    "स्क्रीन देखें, हाथ नहीं। शुरू में धीमा लगेगा। यह सामान्य है।")),
                ("◎", t("Right first, fast later. Speed comes by itself.",
                    "पहले सही, फिर तेज़। स्पीड अपने आप आएगी।")),
                ("⏱", t("10 minutes every day beats 2 hours once a week.",
                    "रोज़ 10 मिनट, हफ़्ते में एक बार 2 घंटे से बेहतर है।")),
                ("T", t("Read letter by letter, not whole words. Short word or long, type it one letter at a time.",
                    "पूरा शब्द नहीं, अक्षर-अक्षर पढ़ें। शब्द छोटा हो या बड़ा, एक-एक अक्षर करके टाइप करें।")))));
            // Because this slide is conditional, there are 5 slides for other courses and 6 for
            // Hindi; "Try it" is still added last, which Last relies on.
            if (hindi)
            {
                _slides.Add(("curious", new[] { "Your keyboard", "आपका कीबोर्ड" }, () =>
                {
                    var col = new StackPanel { MaxWidth = 512 };
                    // Any keyboard id other than "mangal-inscript" gets the Remington text.
                    string[] lines = _c.Keyboard == "mangal-inscript"
                        ? new[]
                        {
                            t("Mangal Inscript is the Government of India layout. It types Unicode, so the text works everywhere.",
                              "मंगल इनस्क्रिप्ट भारत सरकार का लेआउट है। यह यूनिकोड टाइप करता है, इसलिए टेक्स्ट हर जगह चलता है।"),
                            t("Letters are on the right hand, vowel signs on the left. A vowel sign is typed after its letter: क then ि = कि.",
                              "अक्षर दाएँ हाथ पर, मात्राएँ बाएँ हाथ पर। मात्रा अक्षर के बाद टाइप होती है: क फिर ि = कि।"),
                        }
                        : new[]
                        {
                            t("Kruti Dev and Mangal Remington use the same keys (Remington Gail). Learn once, type both.",
                              "कृतिदेव और मंगल रेमिंगटन के बटन एक जैसे हैं (रेमिंगटन गेल)। एक बार सीखें, दोनों में टाइप करें।"),
                            t("Two rules make it different: ि is typed before the letter (f d = कि), and र् on top is typed after the syllable (e Z = र्म).",
                              "दो नियम अलग हैं: ि अक्षर से पहले टाइप होती है (f d = कि), और ऊपर वाला र् अक्षर के बाद (e Z = र्म)।"),
                            t("Don't worry: the screen shows every key, one by one.",
                              "चिंता न करें: स्क्रीन हर बटन एक-एक करके दिखाएगी।"),
                        };
                    foreach (var l in lines)
                    {
                        col.Children.Add(P.M(P.Hi(Ui.Text(l, 16, FontWeights.Bold, "Ink", true)), 0, 0, 0, 12));
                    }
                    return col;
                }));
            }
            _slides.Add((null, new[] { "Try it", "करके देखें" }, () =>
            {
                var col = new StackPanel();
                col.Children.Add(P.Center(P.Hi(Ui.Text(
                    t("Put your fingers on the home row. Press F, then J.",
                      "उंगलियाँ होम रो पर रखें। F दबाएं, फिर J।"),
                    18, FontWeights.Bold, "Ink", true))));
                var row = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 16, 0, 0) };
                // The order here must match the order PressCode demands.
                string[] need = { "KeyF", "KeyJ" };
                for (int i = 0; i < 2; i++)
                {
                    // A box is done once its code is in _pressed, and next when its index equals
                    // _pressed.Count; after F is pressed, Count is 1, so F is green and J yellow.
                    bool done = _pressed.Contains(need[i]), next = i == _pressed.Count;
                    // Substring(3) drops the "Key" prefix, so the caps read F and J.
                    row.Children.Add(new Border
                    {
                        Width = 64, Height = 64, Margin = new Thickness(6, 0, 6, 0),
                        CornerRadius = new CornerRadius(16), BorderThickness = new Thickness(2, 2, 2, 4),
                        BorderBrush = Ui.B(done ? "GreenDark" : next ? "YellowDark" : "Line"),
                        Background = Ui.B(done ? "Green" : next ? "Yellow" : "Bg"),
                        Child = new TextBlock
                        {
                            Text = need[i].Substring(3), FontSize = 24, FontWeight = FontWeights.Black,
                            Foreground = done ? Brushes.White : Ui.B("InkStrong"),
                            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
                        },
                    });
                }
                col.Children.Add(row);
                // The highlighted finger follows progress: left index before F, right index before
                // J, none after both.
                col.Children.Add(P.M(LearnWidgets.Hands(_pressed.Count == 0 ? new[] { "li" } : _pressed.Count == 1 ? new[] { "ri" } : new string[0]), 0, 12, 0, 0));
                return col;
            }));
            // Hooked before the first Render so keys work from the first slide.
            PreviewKeyDown += OnKey;
            Render();
        }

        /// <summary>
        /// True only on the final "Try it" slide.
        /// </summary>
        private bool Last { get { return _i == _slides.Count - 1; } }
        /// <summary>
        /// Stays true for the life of this view, even after moving back to earlier slides.
        /// </summary>
        private bool Done { get { return _pressed.Count == 2; } }

        // Key caps of the given codes on this course's keyboard, space separated.
        private string KeyCap(IEnumerable<string> codes)
        {
            // Only Item1 of each pair returned by LearnKeys.KeyCap is used.
            return string.Join(" ", codes.Select(x => LearnKeys.KeyCap(_c.Keyboard, x).Item1));
        }

        // Icon + text rows, each in its own bordered box.
        private UIElement Rows(params (string icon, string text)[] rows)
        {
            // Each row puts a fixed 24-wide icon column next to a text column that takes the rest
            // of the width.
            var col = new StackPanel { MaxWidth = 448 };
            foreach (var (icon, text) in rows)
            {
                var inner = new Grid();
                inner.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                inner.ColumnDefinitions.Add(new ColumnDefinition());
                var i = P.Icon(icon, 20, "PrimaryDark"); i.VerticalAlignment = VerticalAlignment.Top; i.Width = 24;
                inner.Children.Add(i);
                var txt = P.Hi(Ui.Text(text, 16, FontWeights.Bold, "Ink", true));
                txt.Margin = new Thickness(12, 0, 0, 0);
                Grid.SetColumn(txt, 1);
                inner.Children.Add(txt);
                col.Children.Add(new Border
                {
                    CornerRadius = new CornerRadius(16), BorderThickness = new Thickness(2),
                    BorderBrush = Ui.B("Line"), Background = Brushes.White, Padding = new Thickness(12), Margin = new Thickness(0, 0, 0, 12),
                    Child = inner,
                });
            }
            return col;
        }

        private void FinishIntro()
        {
            // The stats are fixed: 1 star, 0 wpm, 100 accuracy and 5 xp for lesson "u0-start".
            Store.RecordLesson(new LessonRecord { Course = _c.Id, Lesson = "u0-start", Stars = 1, Wpm = 0, Accuracy = 100, Xp = 5 });
        }

        // The typed flow: F before J on the last slide finishes the intro.
        public void PressCode(string code)
        {
            // Input counts only on the last slide before completion; since Done never resets,
            // FinishIntro runs at most once per view.
            if (!Last || Done) return;
            // The Done guard keeps Count at 0 or 1 here, so the index is always in range.
            string need = new[] { "KeyF", "KeyJ" }[_pressed.Count];
            // A wrong key is ignored without resetting progress; pressing J first leaves _pressed
            // empty.
            if (code != need) return;
            _pressed.Add(need);
            // The lesson is recorded before Render so the rebuilt view already shows the finished
            // state.
            if (_pressed.Count == 2) FinishIntro();
            Render();
        }

        public void Go(int delta)
        {
            // Clamped, so Go(1) on the last slide and Go(-1) on the first leave _i unchanged but
            // still re-render.
            _i = Math.Max(0, Math.Min(_slides.Count - 1, _i + delta));
            Render();
        }

        private void OnKey(object sender, KeyEventArgs e)
        {
            // Shortcuts with Alt, Ctrl or Windows pass through untouched; Shift does not block
            // handling.
            if ((Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Windows)) != 0) return;
            if (Last && !Done)
            {
                // F and J are matched by the code in MainWindow.Current.Keys.LastCode, not by
                // e.Key; during this step only F, J and Left are handled, so Right and Return do
                // nothing.
                string code = MainWindow.Current.Keys.LastCode;
                if (code == "KeyF" || code == "KeyJ") { e.Handled = true; PressCode(code); }
                else if (e.Key == Key.Left) { e.Handled = true; Go(-1); }
            }
            else
            {
                // Return advances only before the last slide; on the last slide after completion,
                // Right calls Go(1), which stays clamped.
                if (e.Key == Key.Right || (e.Key == Key.Return && !Last)) { e.Handled = true; Go(1); }
                if (e.Key == Key.Left) { e.Handled = true; Go(-1); }
            }
        }

        private void Render()
        {
            var (face, title, content) = _slides[_i];
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Close button and slide dots.
            var head = new DockPanel { MaxWidth = 1024, Height = 56, Margin = new Thickness(12, 0, 12, 0) };
            var close = new Button
            {
                Style = Ui.S("BtnGhost"),
                Content = P.Icon("✕", 18, "Muted"),
                ToolTip = t("Close", "बंद करें"),
                Padding = new Thickness(8), Focusable = false,
            };
            close.Click += (o, e) => Nav.Go(_map);
            DockPanel.SetDock(close, Dock.Left);
            head.Children.Add(close);
            var dots = new UniformGrid { Rows = 1, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0) };
            for (int i = 0; i < _slides.Count; i++)
            {
                // Slides up to and including the current one get "Primary", so slide 3 of 5 fills
                // three dots.
                dots.Children.Add(new Border { Height = 10, CornerRadius = new CornerRadius(5), Margin = new Thickness(3, 0, 3, 0), Background = Ui.B(i <= _i ? "Primary" : "Surface2") });
            }
            head.Children.Add(dots);
            grid.Children.Add(new Border { BorderThickness = new Thickness(0, 0, 0, 2), BorderBrush = Ui.B("Line"), Child = head });

            var body = new StackPanel { MaxWidth = 768, Margin = new Thickness(16, 24, 16, 24), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
            // After completion every slide with a face shows "joy" in place of its own face.
            if (face != null) body.Children.Add(Ui.Pingu(Done ? "joy" : face, 110));
            body.Children.Add(P.M(P.Center(P.Hi(Ui.Text(t(title[0], title[1]), 30, FontWeights.Black, "InkStrong", true))), 0, 12, 0, 16));
            // Calling the factory here builds the body from the state as it is right now.
            UIElement col = content();
            if (col is FrameworkElement fe) fe.HorizontalAlignment = HorizontalAlignment.Center;
            body.Children.Add(col);
            // Done does not depend on _i, so the success message shows on whatever slide is open
            // after completion.
            if (Done)
            {
                body.Children.Add(P.M(Ui.Pingu("joy", 90), 0, 24, 0, 0));
                body.Children.Add(P.M(P.Center(P.Hi(Ui.Text(t("Well done! You're ready.", "शाबाश! आप तैयार हैं।"), 20, FontWeights.Black, "GreenDark", true))), 0, 8, 0, 0));
            }
            var sc = Ui.Scroll(body);
            Grid.SetRow(sc, 1);
            grid.Children.Add(sc);

            // Back always goes back; the last slide asks for F then J.
            var nav = new Grid { MaxWidth = 768, Margin = new Thickness(16, 12, 16, 12) };
            var back = P.Btn("← " + t("Back", "पीछे"), "BtnSecondary", () => Go(-1), true);
            // Disabled on the first slide, where Go(-1) would not move anyway.
            back.IsEnabled = _i > 0;
            // Buttons stay unfocusable so focus remains on the view and keys keep reaching OnKey.
            back.Focusable = false;
            back.HorizontalAlignment = HorizontalAlignment.Left;
            nav.Children.Add(back);
            FrameworkElement next;
            if (Last)
            {
                // On the last slide a plain hint replaces the button until both keys are pressed;
                // afterwards the button goes to _nextHref.
                next = Done ? (FrameworkElement)P.Btn(t("First lesson", "पहला लेसन") + " →", "BtnPrimary", () => Nav.Go(_nextHref), true)
                    : Ui.Text(t("Press F, then J", "F दबाएं, फिर J"), 14, FontWeights.Bold, "Muted", false);
            }
            else
            {
                next = P.Btn(t("Next", "आगे") + " →", "BtnPrimary", () => Go(1), true);
            }
            next.HorizontalAlignment = HorizontalAlignment.Right;
            next.VerticalAlignment = VerticalAlignment.Center;
            if (next is Button nb) nb.Focusable = false;
            nav.Children.Add(next);
            var navBorder = new Border { BorderThickness = new Thickness(0, 2, 0, 0), BorderBrush = Ui.B("Line"), Child = nav };
            Grid.SetRow(navBorder, 2);
            grid.Children.Add(navBorder);

            // Replacing Content drops the previous tree, so no element survives between renders.
            Content = grid;
            Keyboard.Focus(this);
        }
    }
}
