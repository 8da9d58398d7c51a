/*
 * Turns a list of diff operations between a passage and a typed attempt into a WPF panel. The
 * panel has a legend, two side-by-side cards with each word coloured by its operation kind, and,
 * when any operation is not Same, a numbered mistake table. Build is the entry point: it calls
 * Word for every token, Marking gives Word and Legend the same colour and strikethrough rule, and
 * Clean strips punctuation before a word is spoken. All speech goes through one static
 * SpeechSynthesizer that Voice creates lazily and re-points at a Hindi or English voice on each
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using GT.Core.Scoring;

namespace GT.Windows.Views
{
    // Original passage on the left, what was typed on the right, highlighted by what was
    // wrong, plus a table of every mistake. Words can be played through the installed speech voices.
    public static class ComparisonView
    {
        /// <summary>
        /// Created on first use in Voice and reused afterwards by every panel this class builds, so
        /// starting speech from any button cancels speech started by any other.
        /// </summary>
        private static System.Speech.Synthesis.SpeechSynthesizer _voice;

        /// <summary>
        /// Missing is the only kind struck through, so an omitted word appears crossed out. Same
        /// and any kind not listed fall to (null, null, false), which Word treats as plain unmarked
        /// text.
        /// </summary>
        private static (string Bg, string Fg, bool Strike) Marking(OpKind k) => k switch
        {
            OpKind.Wrong => ("RedSoft", "Red", false),
            OpKind.Transposed => ("YellowSoft", "Orange", false),
            OpKind.Missing => ("RedSoft", "Red", true),
            OpKind.Extra => ("BlueSoft", "Blue", false),
            _ => (null, null, false)
        };

        /// <summary>
        /// Each word sits in its own TextBlock inside an InlineUIContainer so it can carry padding
        /// and a background within the flowing column text; centred baseline alignment lines it up
        /// with the space runs between words.
        /// </summary>
        private static Inline Word(string text, OpKind k, bool hindi)
        {
            var (bg, fg, strike) = Marking(k);
            var tb = new TextBlock { Text = text, FontSize = 16, Padding = new Thickness(2, 0, 2, 0), FontFamily = Ui.F(hindi ? "Hindi" : "Sans") };
            // Only marked kinds get a background, bold weight and the paired foreground; unmarked
            // words use the Ink brush.
            if (bg != null)
            {
                tb.Background = Ui.B(bg);
                tb.Foreground = Ui.B(fg);
                tb.FontWeight = FontWeights.Bold;
            }
            else tb.Foreground = Ui.B("Ink");
            if (strike) tb.TextDecorations = TextDecorations.Strikethrough;
            return new InlineUIContainer(tb) { BaselineAlignment = BaselineAlignment.Center };
        }

        /// <summary>
        /// Uses the same Marking values as Word, so each legend chip looks like the words it
        /// explains.
        /// </summary>
        private static Border Legend(string text, OpKind k)
        {
            var (bg, fg, strike) = Marking(k);
            var tb = Ui.Text(text, 12, FontWeights.Bold, fg, true);
            if (strike) tb.TextDecorations = TextDecorations.Strikethrough;
            return new Border { Background = Ui.B(bg), CornerRadius = new CornerRadius(4), Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 0, 8, 0), Child = tb };
        }

        /// <summary>
        /// Returns the shared synthesizer set to the first enabled installed voice whose culture's
        /// two-letter language is hi (Hindi) or en (otherwise), or null when none matches. Any
        /// exception while creating or querying the synthesizer also yields null, so callers treat
        /// speech as unavailable.
        /// </summary>
        private static SpeechSynthesizer Voice(bool hindi)
        {
            try
            {
                _voice = _voice ?? new SpeechSynthesizer();
                var v = _voice.GetInstalledVoices().Where(x => x.Enabled).Select(x => x.VoiceInfo)
                    .FirstOrDefault(x => hindi ? x.Culture.TwoLetterISOLanguageName == "hi" : x.Culture.TwoLetterISOLanguageName == "en");
                if (v == null) return null;
                _voice.SelectVoice(v.Name);
                return _voice;
            }
            catch { return null; }
        }

        /// <summary>
        /// Cancels anything still queued or playing, then queues each word as a separate
        /// asynchronous utterance so they play in order. Single-word buttons use the default rate
        /// of -2 and the hear-all button passes -3, both slower than the synthesizer's normal rate
        /// of 0.
        /// </summary>
        private static void Say(bool hindi, IEnumerable<string> words, int rate = -2)
        {
            var v = Voice(hindi);
            if (v == null) return;
            v.SpeakAsyncCancelAll();
            v.Rate = rate;
            foreach (var w in words) v.SpeakAsync(w);
        }

        /// <summary>
        /// Trims leading and trailing punctuation, quotes, brackets and the Devanagari full stop,
        /// so "(word." becomes word. A null word becomes "", which callers use to skip speaking.
        /// </summary>
        private static string Clean(string w) => (w ?? "").Trim(new[] { ',', '.', ';', ':', '!', '?', '"', '\'', '(', ')', '।', '“', '”', '‘', '’' });

        public static UIElement Build(List<DiffOp> ops, bool hindi)
        {
            var passage = new List<Inline>();
            var typed = new List<Inline>();
            // An op with a null side adds nothing to that column, so the two columns can hold
            // different numbers of words.
            foreach (var o in ops)
            {
                // On the passage side an Extra op is drawn unmarked, so the extra-word highlight
                // appears only under the typed text.
                if (o.Original != null) passage.Add(Word(o.Original, o.Kind == OpKind.Extra ? OpKind.Same : o.Kind, hindi));
                if (o.Typed != null) typed.Add(Word(o.Typed, o.Kind, hindi));
            }

            // Builds one card with a label and the words separated by single-space runs. Column 0
            // gets a right margin and column 1 a left margin, leaving a 16-unit gap between the
            // cards.
            UIElement Side(string label, IEnumerable<Inline> words, int col)
            {
                var sp = new StackPanel();
                sp.Children.Add(Ui.Eyebrow(label));
                var tb = new TextBlock { TextWrapping = TextWrapping.Wrap, LineHeight = 32, Margin = new Thickness(0, 8, 0, 0) };
                foreach (var w in words) { tb.Inlines.Add(w); tb.Inlines.Add(new Run(" ")); }
                sp.Children.Add(tb);
                var b = Ui.Card(sp);
                b.Margin = col == 0 ? new Thickness(0, 0, 8, 0) : new Thickness(8, 0, 0, 0);
                Grid.SetColumn(b, col);
                return b;
            }

            var panel = new StackPanel { Margin = new Thickness(0, 24, 0, 0) };
            panel.Children.Add(Ui.Text(L.T("Passage comparison", "पैसेज की तुलना"), 18, FontWeights.Black, "InkStrong", true));
            var legend = new WrapPanel { Margin = new Thickness(0, 8, 0, 12) };
            legend.Children.Add(Legend(L.T("Full mistake", "फुल गलती"), OpKind.Wrong));
            legend.Children.Add(Legend(L.T("Half mistake", "हाफ़ गलती"), OpKind.Transposed));
            legend.Children.Add(Legend(L.T("Omitted", "छूटा"), OpKind.Missing));
            legend.Children.Add(Legend(L.T("Extra word", "अतिरिक्त शब्द"), OpKind.Extra));
            panel.Children.Add(legend);
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.Children.Add(Side(L.T("Original passage (attempted part)", "मूल पैसेज (जितना टाइप किया)"), passage, 0));
            grid.Children.Add(Side(L.T("What you typed", "आपने क्या टाइप किया"), typed, 1));
            panel.Children.Add(grid);

            // Every op that is not Same becomes one table row. With none, the panel ends after the
            // comparison cards.
            var mistakes = ops.Where(o => o.Kind != OpKind.Same).ToList();
            if (mistakes.Count == 0) return panel;
            // Checked once to decide whether the Listen column and the speak buttons exist at all;
            // each click selects the voice again through Say.
            var canHear = Voice(hindi) != null;
            // Words for the hear-all button: each mistake's original word is cleaned, empty
            // results such as ops with no original are dropped, and repeats are removed.
            var toHear = mistakes.Select(m => Clean(m.Original)).Where(w => w != "").Distinct().ToList();

            // LastChildFill is off so the right-docked button keeps its own width instead of
            // stretching.
            var head = new DockPanel { Margin = new Thickness(0, 24, 0, 8), LastChildFill = false };
            head.Children.Add(Ui.Text(L.T("Mistake list", "गलतियों की सूची") + $" ({mistakes.Count})", 18, FontWeights.Black, "InkStrong", true));
            if (canHear && toHear.Count > 0)
            {
                var all = Ui.Button("🔊 " + L.T("Hear all correct words", "सभी सही शब्द सुनें"), "BtnSecondary", (s, e) => Say(hindi, toHear, -3));
                all.Padding = new Thickness(12, 6, 12, 6);
                DockPanel.SetDock(all, Dock.Right);
                head.Children.Add(all);
            }
            panel.Children.Add(head);
            // The hint about adding a voice appears only for Hindi with no voice found; an English
            // run without a voice simply has no speak controls.
            if (!canHear && hindi) panel.Children.Add(Ui.Text(L.T("This computer has no Hindi voice, so the words can't be played. Windows 10 and 11 can add one: Settings → Time & language → Speech → Add voices → हिन्दी.", "इस कंप्यूटर में हिंदी आवाज़ नहीं है, इसलिए शब्द नहीं बज सकते। Windows 10 और 11 में आवाज़ जोड़ सकते हैं: Settings → Time & language → Speech → Add voices → हिन्दी।"), 12, FontWeights.Bold, "Muted", true));

            var g = new Grid();
            // Columns are number, expected, typed, type, reason and listen. Take(5) drops Listen
            // when there is no voice, so the header list and the row cells below must follow the
            // same canHear test.
            foreach (var width in new[] { GridLength.Auto, new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star), GridLength.Auto, new GridLength(1.4, GridUnitType.Star), GridLength.Auto }.Take(canHear ? 6 : 5))
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
            // Current row read by Cell. Row 0 is the header, and each mistake increments it before
            // adding its cells.
            var row = 0;

            // Places an element in a padded cell at the current row and column c; passing false
            // for line removes the bottom divider.
            void Cell(UIElement el, int c, bool line = true)
            {
                var cell = new Border { Child = el, Padding = new Thickness(14, 8, 14, 8), BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(0, 0, 0, line ? 1 : 0) };
                Grid.SetRow(cell, row);
                Grid.SetColumn(cell, c);
                g.Children.Add(cell);
            }

            g.RowDefinitions.Add(new RowDefinition());
            var headCells = new List<string> { "#", L.T("Expected", "सही शब्द"), L.T("You typed", "आपने टाइप किया"), L.T("Type", "प्रकार"), L.T("Reason", "कारण") };
            if (canHear) headCells.Add(L.T("Listen", "सुनें"));
            for (var i = 0; i < headCells.Count; i++)
                Cell(Ui.Text(headCells[i].ToUpperInvariant(), 11, FontWeights.Black, "Muted", true), i);

            foreach (var m in mistakes)
            {
                row++;
                g.RowDefinitions.Add(new RowDefinition());
                // row equals mistakes.Count only on the final mistake, so no divider is drawn
                // under the last row. With 3 mistakes, rows 1 and 2 get dividers and row 3 does
                // not.
                var last = row == mistakes.Count;
                Cell(Ui.Text(row.ToString(), 14, FontWeights.Bold, "Muted", true), 0, !last);
                // An em dash stands in when the op has no original word; the typed column does the
                // same below.
                var ok = Ui.Text(m.Original ?? "—", 15, FontWeights.Bold, "InkStrong", true);
                if (hindi) ok.FontFamily = Ui.F("Hindi");
                Cell(ok, 1, !last);
                var bad = Ui.Text(m.Typed ?? "—", 15, FontWeights.Bold, "InkStrong", true);
                if (hindi) bad.FontFamily = Ui.F("Hindi");
                Cell(bad, 2, !last);
                // Only Transposed gets the yellow half badge. Every other non-Same kind, including
                // Missing and Extra, is labelled full.
                var half = m.Kind == OpKind.Transposed;
                Cell(new Border { Background = Ui.B(half ? "YellowSoft" : "RedSoft"), CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(8, 2, 8, 2), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center,
                    Child = Ui.Text((half ? L.T("Half", "हाफ़") : L.T("Full", "फुल")).ToUpperInvariant(), 11, FontWeights.Black, half ? "Orange" : "Red", true) }, 3, !last);
                // A null reason shows as empty. Otherwise the English reason is passed to L.T with
                // its ReasonHi entry, and the English text itself is passed as the Hindi
                // counterpart when no entry exists.
                Cell(Ui.Text(m.Reason == null ? "" : L.T(m.Reason, ReasonHi.TryGetValue(m.Reason, out var hi) ? hi : m.Reason), 14, FontWeights.SemiBold, "Ink", true), 4, !last);
                if (canHear)
                {
                    var word = Clean(m.Original);
                    // When the cleaned original is empty there is nothing to speak, so an empty
                    // cell keeps the row's columns filled.
                    if (word != "")
                    {
                        var play = new Button { Content = "🔊", Style = Ui.S("BtnGhost"), Padding = new Thickness(8, 2, 8, 2), ToolTip = $"Hear “{word}”" };
                        // Each button speaks only its row's word at the default rate and cancels
                        // any speech already running.
                        play.Click += (s, e) => Say(hindi, new[] { word });
                        Cell(play, 5, !last);
                    }
                    else Cell(new TextBlock(), 5, !last);
                }
            }
            panel.Children.Add(Ui.Card(g, new Thickness(0)));
            return panel;
        }

        /// <summary>
        /// Keyed by the exact English reason strings carried on the diff ops; any reason missing
        /// here falls back to its English text.
        /// </summary>
        private static readonly Dictionary<string, string> ReasonHi = new()
        {
            ["Capitalisation"] = "कैपिटल / स्मॉल अक्षर",
            ["Punctuation"] = "विराम चिह्न",
            ["Capitalisation & punctuation"] = "कैपिटल अक्षर और विराम चिह्न",
            ["Wrong / misspelt word"] = "गलत शब्द / गलत स्पेलिंग",
            ["Extra word added"] = "अतिरिक्त शब्द जोड़ा",
            ["Word omitted"] = "शब्द छूटा",
            ["Extra space inside word"] = "शब्द के बीच अतिरिक्त स्पेस",
            ["Missing space"] = "स्पेस छूटा",
            ["Transposed words"] = "शब्दों का क्रम उलटा",
        };
    }
}
