/*
 * Builds the screen shown before a typing test: a top strip with a back link, a blue title bar
 * with font-size buttons and the candidate name, a scrolling body, and a bottom bar with the start
 * button and an optional warm-up button. The constructor builds this frame once and then calls
 * Render. Render clears and rebuilds only the body from the ExamRunner and Store.Prefs. Each
 * setting change that affects the body (font size, helpers, paper choice, discarding a saved test)
 * writes the new value and calls Render again. Render also decides whether the start and warm-up
 * buttons can be pressed.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GT.Core;
using GT.Core.Content;
using GT.Core.Models;
using GT.Core.Typing;
using GT.Windows.Typing;
using Microsoft.Win32;

namespace GT.Windows.Views
{
    // ---------------- INSTRUCTIONS ----------------
    public class InstructionView : UserControl
    {
        private readonly ExamRunner _r;
        /// <summary>
        /// The only container Render rebuilds; everything else in the view is built once in the
        /// constructor.
        /// </summary>
        private readonly StackPanel _body = new StackPanel();
        private readonly Button _start;
        /// <summary>
        /// Stays null when the runner has no warm-up, so Render checks it before enabling or
        /// disabling it.
        /// </summary>
        private readonly Button _warm;

        public InstructionView(ExamRunner r)
        {
            // _r must be set before Render runs, and Render must come last in the constructor
            // because it sets properties on _start and _warm.
            _r = r;
            Background = Brushes.White;
            FontFamily = Ui.F("ExamUi");
            Foreground = Ui.B("ExText");
            var dock = new DockPanel();

            var classBar = new DockPanel { Background = Ui.B("ExGrey") };
            var back = Link("← Back to the exam page", () => { Store.NoteCancel(); _r.Exit(); });
            // The back link is docked right before the title text is added, so the title, as the
            // DockPanel's last child, fills the remaining width on the left.
            DockPanel.SetDock(back, Dock.Right);
            classBar.Children.Add(back);
            classBar.Children.Add(new TextBlock
            {
                Text = r.Exam.ShortName + " " + r.Variant.Label + " Typing Test",
                FontSize = 12,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x40, 0x40, 0x40))
            });
            var classHost = new Border { Child = classBar, BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xd4, 0xd4, 0xd4)), BorderThickness = new Thickness(0, 0, 0, 1), Padding = new Thickness(16, 6, 16, 6) };
            DockPanel.SetDock(classHost, Dock.Top);
            dock.Children.Add(classHost);

            // title bar with the font-size controls
            var titleBar = new DockPanel { Background = Ui.B("ExBlueTcs") };
            var titleBorder = new Border { Child = titleBar, Padding = new Thickness(16, 8, 16, 8), Background = Ui.B("ExBlueTcs") };
            var aButtons = new StackPanel { Orientation = Orientation.Horizontal };
            // The first tuple's lambda is cast to Action so the array's element type is inferred
            // as (string, Action). Steps are -2 and +2, and 0 resets the size in Font.
            foreach (var (label, act) in new[] { ("A-", (Action)(() => Font(-2))), ("A", () => Font(0)), ("A+", () => Font(2)) })
            {
                var b = new Button { Content = label, Width = 26, Height = 24, Margin = new Thickness(0, 0, 6, 0), Background = Brushes.White, BorderThickness = new Thickness(0), FontWeight = FontWeights.Bold, FontSize = 12 };
                b.Click += (_, __) => act();
                aButtons.Children.Add(b);
            }
            // The candidate block sits after the three font buttons inside the right-docked panel.
            // It is built once, so the name is not refreshed by Render.
            aButtons.Children.Add(Candidate());
            DockPanel.SetDock(aButtons, Dock.Right);
            titleBar.Children.Add(aButtons);
            titleBar.Children.Add(new TextBlock { Text = "Instructions", Foreground = Brushes.White, FontSize = 18, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center });
            DockPanel.SetDock(titleBorder, Dock.Top);
            dock.Children.Add(titleBorder);

            var bottom = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            // Warmup is a tuple whose Item1 is shown as a clock value on the button and later
            // passed to Instructions.Rules as the warm-up length.
            if (r.Warmup != null)
            {
                _warm = new Button { Content = "START WARM-UP (" + Labels.Clock(r.Warmup.Item1) + ")", Style = Ui.S("WarmButton"), Margin = new Thickness(0, 0, 14, 0) };
                _warm.Click += (_, __) => _r.StartWarmup();
                bottom.Children.Add(_warm);
            }
            _start = new Button { Content = "START TEST", Style = Ui.S("StartButton"), Padding = new Thickness(32, 10, 32, 10), FontSize = 15 };
            _start.Click += (_, __) => _r.Start();
            bottom.Children.Add(_start);
            var bottomBar = new Border { Child = bottom, Background = Ui.B("ExGrey"), BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xd4, 0xd4, 0xd4)), BorderThickness = new Thickness(0, 1, 0, 0), Padding = new Thickness(16, 12, 16, 12) };
            DockPanel.SetDock(bottomBar, Dock.Bottom);
            dock.Children.Add(bottomBar);

            // Added last with no dock setting, so the scrolling body fills the space between the
            // top bars and the bottom bar.
            dock.Children.Add(new ScrollViewer { Content = _body, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Focusable = false });
            Content = dock;
            Render();
        }

        /// <summary>
        /// Returns a placeholder avatar glyph and the candidate name from Services.CandidateName,
        /// with the name in a separate Run so only it gets the yellow colour.
        /// </summary>
        private static Border Candidate()
        {
            var sp = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(10, 0, 0, 0) };
            sp.Children.Add(new Border
            {
                Width = 36, Height = 36,
                Background = Brushes.White,
                Child = new TextBlock { Text = "👤", FontSize = 22, Foreground = Brushes.Gray, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }
            });
            var nameBlock = new TextBlock { FontSize = 11, FontWeight = FontWeights.Bold, Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(10, 0, 0, 0) };
            nameBlock.Inlines.Add(new System.Windows.Documents.Run("NAME : "));
            nameBlock.Inlines.Add(new System.Windows.Documents.Run(Services.CandidateName) { Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xfd, 0xe0, 0x47)) });
            sp.Children.Add(nameBlock);
            return new Border { Child = sp };
        }

        /// <summary>
        /// With step 0 the size resets to TypingScreenView.FontDefault. Otherwise it is clamped to
        /// FontMin..FontMax, so pressing A+ when the size is already at FontMax leaves it
        /// unchanged. The value is saved to prefs and the body is rebuilt at the new size.
        /// </summary>
        private void Font(int step)
        {
            var s = Store.Prefs;
            s.FontSize = step == 0 ? TypingScreenView.FontDefault : Math.Max(TypingScreenView.FontMin, Math.Min(TypingScreenView.FontMax, s.FontSize + step));
            Store.SavePrefs();
            Render();
        }

        /// <summary>
        /// A TextBlock styled as a link. It acts on mouse-button release rather than acting as a
        /// focusable button.
        /// </summary>
        private static TextBlock Link(string text, Action click)
        {
            var l = new TextBlock { Text = text, TextDecorations = TextDecorations.Underline, FontSize = 12, Cursor = Cursors.Hand, Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x40, 0x40, 0x40)) };
            l.MouseLeftButtonUp += (_, __) => click();
            return l;
        }

        /// <summary>
        /// The bold lead text is wrapped in ** markup for Ui.Rich. IsChecked is set before the
        /// handlers are attached, so building the box does not call set. After that, both Checked
        /// and Unchecked pass the new state to the same callback.
        /// </summary>
        private static CheckBox Check(string bold, string rest, bool on, Action<bool> set)
        {
            var tb = Ui.Rich("**" + bold + "** " + rest, 13);
            var cb = new CheckBox { Content = tb, IsChecked = on, Margin = new Thickness(0, 6, 0, 0), VerticalContentAlignment = VerticalAlignment.Top };
            cb.Checked += (_, __) => set(true);
            cb.Unchecked += (_, __) => set(false);
            return cb;
        }

        private void Render()
        {
            var r = _r;
            var ui = r.Ui;
            var s = Store.Prefs;
            // The stored size is scaled by 15/18 for this page: a stored 18 gives 15, and a stored
            // 20 gives about 16.67.
            double font = s.FontSize * 15.0 / 18;
            // Without this clear, each re-render would stack another copy of the body under the
            // old one.
            _body.Children.Clear();
            var content = new StackPanel { MaxWidth = 1152, Margin = new Thickness(32, 20, 32, 24) };
            _body.Children.Add(content);

            content.Children.Add(new TextBlock { Text = "Please read the following instructions carefully", FontWeight = FontWeights.Bold, FontSize = font });
            // The rule text depends on the keyboard, the passage text (null when there is no
            // passage), the helper setting, whether the screen was chosen as the paper way, and
            // the warm-up length (null when there is none). For this reason, changing any of these
            // calls Render.
            var rules = Instructions.Rules(r.Variant, ui, r.Keyboard, r.Passage?.Text, s.Helpers, r.PaperWay == "screen", r.Warmup?.Item1);
            var grid = new Grid { Margin = new Thickness(0, 12, 0, 0) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            // Each rule gets its own auto-height row, with a right-aligned number such as "3." in
            // the fixed 30-pixel first column and the rule text in the second.
            for (int i = 0; i < rules.Count; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var n = new TextBlock { Text = (i + 1) + ".", FontSize = font, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 0, 8, 10) };
                Grid.SetRow(n, i);
                grid.Children.Add(n);
                var tb = Ui.Rich(rules[i], font);
                tb.TextAlignment = TextAlignment.Justify;
                // Line spacing is 1.75 times the scaled font, so the gap grows with the A+ and A-
                // buttons.
                tb.LineHeight = font * 1.75;
                tb.Margin = new Thickness(0, 0, 0, 10);
                Grid.SetRow(tb, i);
                Grid.SetColumn(tb, 1);
                grid.Children.Add(tb);
            }
            content.Children.Add(grid);

            // screen or paper
            if (ui.PaperMode)
                content.Children.Add(PaperChoice());

            // practice settings
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = "Practice settings (ours, not in the real exam)", FontWeight = FontWeights.Bold, FontSize = 13 });
            // The nudge appears once the stored run of cancelled starts reaches Store.NudgeAfter.
            // Its advice depends on whether a warm-up exists for this variant.
            if (s.CancelsInARow >= Store.NudgeAfter)
            {
                var hint = new Border { Background = Brushes.White, BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xd4, 0xd4, 0xd4)), BorderThickness = new Thickness(1), Padding = new Thickness(10, 6, 10, 6), Margin = new Thickness(0, 8, 0, 0) };
                hint.Child = Ui.Rich("**Restarting a lot?** That's fine, everyone has bad starts. " + (r.Warmup != null ? "Take the warm-up first to settle your fingers, or try a shorter test (1 or 2 minutes, picked on the exam page)." : "Try a shorter test first (1 or 2 minutes, picked on the exam page), then come back to the full one."), 13);
                panel.Children.Add(hint);
            }
            // When ui.WordMarks is set, the clause about marking and colouring words is left out
            // of the description. Toggling re-renders because the rules above receive s.Helpers.
            panel.Children.Add(Check("Practice helpers.", "Shows live speed and word count" + (ui.WordMarks ? "" : ", marks the word you are on, and turns finished words grey (right) or red (wrong)") + ". The real exam has none of this, so keep it off to practise the real thing.", s.Helpers, (v) => { s.Helpers = v; Store.SavePrefs(); Render(); }));
            // This state is held by HallSound, not by Store.Prefs, and nothing in the body depends
            // on it, so no Render follows.
            panel.Children.Add(Check("Exam hall sound.", "Hear other candidates typing around you, like in the exam hall. Turn it on or off during the test with the \"Hall sound\" button.", HallSound.On, (v) => HallSound.Switch(v)));
            // Saved without re-rendering, since no part of the body reads HallLock.
            panel.Children.Add(Check("Exam hall lock.", "While the clock runs, the Windows key, Alt+Tab and Alt+F4 are switched off and the test covers the whole screen, like the locked computers in the exam hall. Pause unlocks them. (Ctrl+Alt+Del always works: Windows keeps it.)", s.HallLock, (v) => { s.HallLock = v; Store.SavePrefs(); }));
            // Offered only for the mangal-inscript keyboard. The choice is saved straight to
            // prefs.
            if (r.Keyboard == "mangal-inscript")
                panel.Children.Add(Check("My computer already types Hindi (Windows Inscript).", "Tick this only if Windows is set to the Hindi Inscript keyboard. Otherwise we turn your English keyboard into Inscript. As on Windows Hindi: Shift + 3 to 8 type ्र र् ज्ञ त्र क्ष श्र; hold Ctrl + Alt (or right Alt) for ? ! : ; ' \" (with Shift where English needs it) and for Hindi digits १२३.", s.OsInscript, (v) => { s.OsInscript = v; Store.SavePrefs(); }));
            var pauseNote = new TextBlock { Text = "The Pause button and switching to another window stop the clock and hide the passage. The result shows how often you paused. Rules follow the latest public information we could find; always confirm with the official notification.", FontSize = 12, Foreground = Brushes.DimGray, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };
            panel.Children.Add(pauseNote);
            content.Children.Add(new Border { Child = panel, Background = Ui.B("ExGrey"), BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xd4, 0xd4, 0xd4)), BorderThickness = new Thickness(1), Padding = new Thickness(16), Margin = new Thickness(0, 20, 0, 0) });

            // resume from unfinished work
            var unfinished = r.Unfinished();
            // Unfinished returns null when there is no saved run for this test, and then the whole
            // resume box is skipped.
            if (unfinished != null)
            {
                var box = new StackPanel();
                box.Children.Add(new TextBlock { Text = "You have an unfinished test", FontWeight = FontWeights.Bold, FontSize = 13 });
                // The times are in milliseconds, so dividing by 60000 gives whole minutes. For
                // example, 30 seconds gives 0, shown as "just now", and 150 minutes gives "2 h
                // ago" through integer division.
                long mins = (Store.Now - unfinished.State.SavedAt) / 60000;
                string when = mins < 1 ? "just now" : mins < 60 ? mins + " min ago" : (mins / 60) + " h ago";
                // The time left is the variant's full length minus the saved elapsed time. For
                // example, a 600-second test saved at 135000 ms shows 465 seconds left.
                double left = r.Variant.DurationSec - unfinished.State.ElapsedMs / 1000.0;
                box.Children.Add(new TextBlock { Text = Labels.Clock(left) + " left · saved " + when + ". Starting a new test replaces it.", FontSize = 13, Foreground = Brushes.DimGray, Margin = new Thickness(0, 4, 0, 0) });
                var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 10, 0, 0) };
                var go = new Button { Content = "Resume the test", Style = Ui.S("ResumeStart"), Margin = new Thickness(0, 0, 12, 0) };
                go.Click += (_, __) => r.ResumeSaved(unfinished);
                var discard = new Button { Content = "Discard it", Style = Ui.S("LinkButton") };
                // The saved run is cleared by exam slug and variant id. The following Render then
                // calls Unfinished again and drops this box.
                discard.Click += (_, __) => { Store.ClearUnfinished(r.Exam.Slug, r.Variant.Id); Render(); };
                row.Children.Add(go); row.Children.Add(discard);
                box.Children.Add(row);
                content.Children.Add(new Border { Child = box, BorderBrush = Ui.B("ExBlueTcs"), BorderThickness = new Thickness(2), Padding = new Thickness(16), Margin = new Thickness(0, 20, 0, 0) });
            }

            bool hasPassage = r.Passage != null && !string.IsNullOrEmpty(r.Passage.Text);
            // Starting needs a non-empty passage. In paper mode it also needs a print or screen
            // choice, so a paper-mode test with a passage stays disabled until PaperWay is set.
            bool ready = hasPassage && (!ui.PaperMode || r.PaperWay != null);
            _start.IsEnabled = ready;
            // The label only reflects whether a passage exists. A missing paper choice disables
            // the button without changing its text.
            _start.Content = hasPassage ? "START TEST" : "NO PASSAGE AVAILABLE";
            if (_warm != null) _warm.IsEnabled = ready;
        }

        /// <summary>
        /// Builds the paper-mode block. Each choice sets r.PaperWay and calls Render, which
        /// rebuilds this whole block, including the radio buttons that fired, with the new
        /// selection and warning.
        /// </summary>
        private UIElement PaperChoice()
        {
            var r = _r;
            var box = new StackPanel();
            box.Children.Add(new TextBlock { Text = "Your passage on paper: choose one to start", FontWeight = FontWeights.Bold, FontSize = 13 });
            box.Children.Add(Ui.Rich("In this exam the passage is handed out on paper. Print it (or save it as a PDF and print it later), keep the paper next to your keyboard, then press START TEST. The printout has the same passage as this test: **" + r.Passage?.Title + "**.", 13, Brushes.DimGray));
            var print = new Button { Content = "🖨  Print the passage / Save as PDF", Style = Ui.S("ResumeStart"), HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 10, 0, 6) };
            print.Click += (_, __) =>
            {
                // PaperWay becomes "print" only when PassagePrint.Print returns true. Otherwise
                // the choice stays as it was and the start button stays as it was.
                if (PassagePrint.Print(r.Exam, r.Variant, r.Passage))
                {
                    r.PaperWay = "print";
                    Render();
                }
            };
            box.Children.Add(print);
            // Both radios share the group name "paper". IsChecked is set before Checked is hooked,
            // so restoring the selection during a rebuild does not call Render again.
            var gotIt = new RadioButton { Content = Ui.Rich("**I have the printout of this passage.** The passage is not shown on the screen while you type, like the real exam.", 13), IsChecked = r.PaperWay == "print", GroupName = "paper", Margin = new Thickness(0, 6, 0, 0) };
            gotIt.Checked += (_, __) => { r.PaperWay = "print"; Render(); };
            var noPaper = new RadioButton { Content = Ui.Rich("**No printer? Type from the passage on the screen.**", 13), IsChecked = r.PaperWay == "screen", GroupName = "paper", Margin = new Thickness(0, 6, 0, 0) };
            noPaper.Checked += (_, __) => { r.PaperWay = "screen"; Render(); };
            box.Children.Add(gotIt);
            box.Children.Add(noPaper);
            // The warning is shown only after the screen option is chosen, and it disappears on
            // the next Render if the choice changes to print.
            if (r.PaperWay == "screen")
                box.Children.Add(new Border { BorderBrush = Ui.B("ExWarn"), BorderThickness = new Thickness(1), Background = Ui.B("ExWarnBg"), Padding = new Thickness(10, 6, 10, 6), Margin = new Thickness(0, 10, 0, 0), Child = Ui.Rich("**Warning:** in the real exam you will be handed the passage on paper. It is not shown on the screen, and reading from paper is slower. Practise with a printout when you can.", 13) });
            return new Border { Child = box, BorderBrush = Ui.B("ExBlueTcs"), BorderThickness = new Thickness(2), Padding = new Thickness(16), Margin = new Thickness(0, 20, 0, 0) };
        }
    }
}
