/*
 * Builds the collapsible "Detailed insights" card shown under a typing-test result. Build makes a
 * header button and an empty body host. The body is created by Body the first time the card opens,
 * or at once when OpenByDefault is set. Body stacks titled blocks from Insights analyses of the
 * attempt's diff ops. Two of those blocks, the qualifying margin and the mistake costs, are
 * computed on the thread pool and filled in on the UI thread once they finish. The Group and
 * Family tables supply the English and Hindi labels and tips that the blocks look up by key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using GT.Core.Models;
using GT.Core.Scoring;

namespace GT.Windows.Views
{
    public static class InsightsView
    {
        /// <summary>
        /// Read by every later Build call: when true, the body is built and shown at once instead
        /// of waiting for the first click on the header.
        /// </summary>
        public static bool OpenByDefault;

        static string F2(double x) { return Formulas.F2(x); }
        /// <summary>
        /// Chooses the singular word only for exactly 1, so 1 gives "1 more word" and both 0 and 3
        /// take the plural form.
        /// </summary>
        static string Plural(int n, string one, string many)
        {
            return string.Format("{0} {1}", n, n == 1 ? one : many);
        }

        /// <summary>
        /// Wraps any block body in a card with an upper-cased title above it and 14 units of space
        /// below, so the stacked sections read as separate blocks.
        /// </summary>
        static Border Block(string title, UIElement body)
        {
            var inner = new StackPanel();
            var label = Ui.Text(title.ToUpperInvariant(), 13, FontWeights.Black, "Muted", true);
            label.Margin = new Thickness(0, 0, 0, 8);
            inner.Children.Add(label);
            inner.Children.Add(body);
            var block = Ui.Card(inner);
            block.Margin = new Thickness(0, 0, 0, 14);
            return block;
        }

        static TextBlock Line(string s, string brush = "InkStrong")
        {
            return Ui.Text(s, 14, FontWeights.Bold, brush, true);
        }

        /// <summary>
        /// Placeholder shown in a block until its background computation finishes and replaces the
        /// host's content.
        /// </summary>
        static TextBlock Wait()
        {
            return Ui.Text("…", 14, FontWeights.Bold, "Muted", true);
        }

        /// <summary>
        /// Returns only the card shell. The analysis arguments are captured by the click handler so
        /// the costly Body can be built later; nothing is computed until the card is opened.
        /// </summary>
        public static UIElement Build(ResultContext c, Analysis a, FormulaResult r,
            ScoringProfile profile, string basis, string savedId)
        {
            var card = new Border { BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(2, 2, 2, 4),
                CornerRadius = new CornerRadius(16), Background = Brushes.White, Margin = new Thickness(0, 24, 0, 0) };
            var stack = new StackPanel();

            // The whole header is one ghost-styled button stretched across the card, so a click
            // anywhere on it toggles the body.
            var header = new Button { Style = Ui.S("BtnGhost"), HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Padding = new Thickness(16) };
            var hd = new DockPanel();
            var chev = Ui.Text("▾", 18, FontWeights.Black, "Ink", true);
            DockPanel.SetDock(chev, Dock.Right);
            hd.Children.Add(chev);
            var star = Ui.Text("✨", 18, FontWeights.Bold, "Blue", true);
            star.Margin = new Thickness(0, 0, 12, 0);
            DockPanel.SetDock(star, Dock.Left);
            hd.Children.Add(star);
            var ht = new StackPanel();
            ht.Children.Add(Ui.Text(L.T("Detailed insights", "विस्तृत विश्लेषण"), 16, FontWeights.Black, "InkStrong", true));
            ht.Children.Add(Ui.Text(L.T("What held you back, what each mistake cost, and what to practise next.",
                "किस वजह से रुके, हर गलती की कीमत, और आगे क्या अभ्यास करें।"), 12, FontWeights.Bold, "Muted", true));
            hd.Children.Add(ht);
            header.Content = hd;
            stack.Children.Add(header);

            // The body host starts collapsed and empty; its top border separates it from the
            // header once it is shown.
            var bodyHost = new Border { BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(0, 2, 0, 0),
                Padding = new Thickness(16), Visibility = Visibility.Collapsed };
            stack.Children.Add(bodyHost);
            card.Child = stack;

            // Toggles on each click. The body is built only on the first opening, because Child is
            // still null then; later clicks just flip visibility and the chevron, so the analyses
            // are not rerun and the async results are not lost.
            header.Click += (s, e) =>
            {
                bool open = bodyHost.Visibility != Visibility.Visible;
                if (open && bodyHost.Child == null)
                    bodyHost.Child = Body(c, a, r, profile, basis, savedId);
                bodyHost.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
                chev.Text = open ? "▴" : "▾";
            };

            // The eager path fills the same host, so a later header click sees a non-null Child
            // and only collapses it.
            if (OpenByDefault)
            {
                bodyHost.Child = Body(c, a, r, profile, basis, savedId);
                bodyHost.Visibility = Visibility.Visible;
                chev.Text = "▴";
            }

            return card;
        }

        /// <summary>
        /// Builds every insight block in a fixed order: disclaimer, margin, mistake costs, letter
        /// or matra slips, repeated words, passage thirds, speed over time, correction habits and
        /// recent trend. The margin and cost blocks are added right away with placeholders, so
        /// their position does not depend on when the background tasks end.
        /// </summary>
        static UIElement Body(ResultContext c, Analysis a, FormulaResult r,
            ScoringProfile profile, string basis, string savedId)
        {
            RawAttempt raw = c.Raw;
            ExamVariant variant = c.Variant;
            // The Devanagari check on the attempt's language picks the matra block over the letter
            // block and switches some runs to the Hindi font.
            bool hindi = Labels.Devanagari(raw.Language);
            bool kruti = a.KrutiRaw;
            // Costs are shown in marks when the result carries marks, otherwise in WPM.
            string unit = r.Marks != null ? L.T("marks", "अंक") : "WPM";
            var body = new StackPanel();

            body.Children.Add(new Border { Background = Ui.B("BlueSoft"), CornerRadius = new CornerRadius(12),
                Padding = new Thickness(12, 8, 12, 8), Margin = new Thickness(0, 0, 0, 14),
                Child = Ui.Text(L.T(
                    "Extra insights from GovernmentTyping, worked out with this exam's own rule. They are not part of the exam's result.",
                    "GovernmentTyping का अतिरिक्त विश्लेषण, इसी परीक्षा के नियम से निकाला गया। यह परीक्षा के रिज़ल्ट का हिस्सा नहीं है।"),
                    12, FontWeights.Bold, "InkStrong", true) });

            // Needed + costs compute off the UI thread, fill in when done.
            var neededHost = new ContentControl { Content = Wait() };
            // Both hosts are created before the tasks start, so each continuation has a fixed
            // target to write into.
            var costsHost = new ContentControl { Content = Wait() };
            // The block title depends on the result: a qualified attempt shows its spare room, a
            // failed one shows what it would have taken.
            body.Children.Add(Block(r.Qualified ? L.T("Your margin", "आपकी गुंजाइश")
                : L.T("What it would take to qualify", "पास होने के लिए क्या चाहिए था"), neededHost));
            body.Children.Add(Block(L.T("What your mistakes cost", "आपकी गलतियों की कीमत"), costsHost));
            // The same scorer is handed to both background analyses, so margin and cost figures
            // come from one scoring rule built from the variant, profile and basis.
            RescoreFn score = Insights.MakeScorer(variant, profile, basis);
            // Under the "duration" basis the exam's set length is used, otherwise the time
            // actually taken. The floor of 1 second keeps minutes above zero: 0 s becomes 1/60
            // min, and 300 s gives 5.0.
            double minutes = Math.Max(basis == "duration" ? variant.DurationSec : raw.ElapsedSec, 1) / 60.0;
            // Ops is copied to a local so the background lambdas capture the list, not the
            // Analysis object.
            List<DiffOp> ops = a.Ops;
            // The continuation uses the scheduler of the current synchronization context, so it
            // runs on the UI thread and may touch neededHost. This needs Body to be called on the
            // UI thread, and FromCurrentSynchronizationContext throws when no context is current.
            Task.Run(() => Insights.NeededFor(raw, ops, score, minutes)).ContinueWith(t =>
            {
                // A faulted task shows a muted "not available" line instead of the result.
                neededHost.Content = t.IsFaulted ? Line(L.T("Not available for this test.", "इस टेस्ट के लिए उपलब्ध नहीं।"), "Muted") : NeededText(t.Result);
                return (object)null;
            }, TaskScheduler.FromCurrentSynchronizationContext());
            // Same pattern as the margin task. The extra-spaces data from the analysis is passed
            // along so spacing can be costed.
            Task.Run(() => Insights.MistakeCosts(raw, ops, a.ExtraSpaces, score)).ContinueWith(t =>
            {
                costsHost.Content = t.IsFaulted ? Line(L.T("Not available for this test.", "इस टेस्ट के लिए उपलब्ध नहीं।"), "Muted") : Costs(t.Result, unit, hindi);
                return (object)null;
            }, TaskScheduler.FromCurrentSynchronizationContext());

            // Only one of the two slip sections appears: matra mix-ups for Devanagari text, shown
            // with the keyboard for key hints, or repeated letter slips for other languages.
            if (hindi)
                body.Children.Add(Block(L.T("Matra and letter mix-ups", "मात्रा और अक्षरों की गड़बड़ी"),
                    Matras(Insights.MatraSlips(ops, kruti), c.Keyboard)));
            else
                body.Children.Add(Block(L.T("Letter slips you repeat", "बार-बार होने वाली अक्षर की गलतियाँ"), Letters(Insights.LetterSlips(ops, kruti))));

            // This block is added only when some word went wrong more than once; with an empty
            // list it is skipped.
            var repeated = Insights.RepeatedWords(ops, kruti);
            if (repeated.Count > 0)
            {
                var wrap = new WrapPanel();
                foreach (RepeatedWord rw in repeated)
                {
                    var tb = new TextBlock { FontSize = 14, FontWeight = FontWeights.Bold };
                    // Each chip shows the word, its count in red, and the wrong forms typed in
                    // brackets when any were recorded. Hindi text gets the Hindi font so the
                    // Devanagari renders.
                    tb.Inlines.Add(new Run(rw.Word) { FontWeight = FontWeights.Black, Foreground = Ui.B("InkStrong"),
                        FontFamily = hindi ? Ui.F("Hindi") : Ui.F("Sans") });
                    tb.Inlines.Add(new Run(string.Format(" {0}×", rw.Count)) { Foreground = Ui.B("Red") });
                    if (rw.Typed.Count > 0)
                        tb.Inlines.Add(new Run(" (" + string.Join(", ", rw.Typed) + ")") { FontSize = 12,
                            Foreground = Ui.B("Muted"), FontFamily = hindi ? Ui.F("Hindi") : Ui.F("Sans") });
                    wrap.Children.Add(new Border { BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(2),
                        CornerRadius = new CornerRadius(12), Padding = new Thickness(12, 6, 12, 6),
                        Margin = new Thickness(0, 0, 8, 8), Child = tb });
                }
                body.Children.Add(Block(L.T("Words you got wrong more than once", "जो शब्द एक से ज़्यादा बार गलत हुए"), wrap));
            }

            // A null result skips the passage-thirds block entirely.
            Thirds thirds = Insights.ThirdsOf(ops);
            if (thirds != null)
                body.Children.Add(Block(L.T("Where in the passage you slipped", "पैसेज में कहाँ गलतियाँ हुईं"), Thirds(thirds)));

            List<int> timeline = raw.Timeline;
            // The timeline of ints is turned into doubles, or passed as null when none was
            // recorded. The key count falls back to the code-point count of the typed text when
            // RawKeys is null.
            SpeedOverTime sp = Insights.SpeedOverTimeOf(timeline == null ? null : timeline.Select(x => (double)x).ToList(), raw.ElapsedSec, raw.RawKeys ?? GT.Core.Text.Js.CodePointCount(raw.Typed), 5);
            // Whether a timeline exists is passed on so Speed can tell an unrecorded test from one
            // that is too short.
            body.Children.Add(Block(L.T("Your speed through the test", "पूरे टेस्ट में आपकी स्पीड"), Speed(sp, raw.Timeline != null)));
            body.Children.Add(Block(L.T("Correcting as you type", "टाइप करते हुए सुधार"),
                Line(CorrectionText(Insights.CorrectionOf(raw, ops, GT.Core.Typing.ResolvedUi.For(variant).Backspace)), "InkStrong")));
            body.Children.Add(Block(L.T("Your last 5 tests of this exam", "इस परीक्षा के आपके पिछले 5 टेस्ट"), Trend(c, a, savedId)));

            return body;
        }

        /// <summary>
        /// Builds the margin text from the Needed result. Null means no figure; a qualified result
        /// reports spare full mistakes; a failed one lists up to three ways to pass, in order:
        /// fewer mistakes, more correct words, or both.
        /// </summary>
        static UIElement NeededText(Needed n)
        {
            if (n == null)
                return Line(L.T("Not available for this test.", "इस टेस्ट के लिए उपलब्ध नहीं।"), "Muted");
            if (n.Qualified)
            {
                // A null Spare on a qualified result means mistakes alone could not have failed
                // it, which is a different message from a spare count of 0.
                if (n.Spare == null)
                    return Line(L.T("You qualified, and mistakes alone would not have changed that.", "आप पास हुए, और सिर्फ़ गलतियों से यह नहीं बदलता।"), "InkStrong");
                if (n.Spare == 0)
                    return Line(L.T("You qualified with no room to spare: one more full mistake would have failed you.", "आप बिल्कुल किनारे पर पास हुए: एक और फुल गलती होती तो फ़ेल हो जाते।"), "InkStrong");
                return Line(L.T("You could have made " + Plural(n.Spare.Value, "more full mistake", "more full mistakes")
                    + " and still qualified.", string.Format("आप {0} और फुल गलतियाँ करके भी पास रहते।", n.Spare.Value)), "InkStrong");
            }
            var lines = new List<string>();
            // Fix holds full and half mistakes to remove. The half part is added only when
            // positive, so (2, 0) reads "2 full mistakes fewer" and (2, 1) reads "2 full mistakes
            // and 1 half fewer".
            if (n.Fix != null)
            {
                string half = n.Fix.Value.Item2 > 0 ? L.T(string.Format(" and {0} half", n.Fix.Value.Item2),
                    string.Format(" और {0} हाफ़", n.Fix.Value.Item2)) : "";
                lines.Add(L.T(Plural(n.Fix.Value.Item1, "full mistake", "full mistakes") + half + " fewer, and you would have qualified.",
                    string.Format("{0} फुल{1} गलतियाँ कम होतीं, तो आप पास होते।", n.Fix.Value.Item1, half)));
            }
            // More holds extra correct words and the WPM gain. "Or" is prefixed only when a Fix
            // line comes before it, so the lines read as alternatives.
            if (n.More != null)
                lines.Add(L.T((n.Fix != null ? "Or " : "") + Plural(n.More.Value.Item1, "more word", "more words")
                    + " typed correctly in the same time (about +" + F2(n.More.Value.Item2) + " WPM).",
                    string.Format("{0}उसी समय में {1} शब्द और सही टाइप होते (लगभग +{2} WPM)।",
                        n.Fix != null ? "या " : "", n.More.Value.Item1, F2(n.More.Value.Item2))));
            if (n.Both != null)
                lines.Add(L.T("Every mistake fixed and " + Plural(n.Both.Value.Item1, "more word", "more words")
                    + " in the same time (about +" + F2(n.Both.Value.Item2) + " WPM).",
                    string.Format("हर गलती ठीक और उसी समय में {0} शब्द और (लगभग +{1} WPM)।", n.Both.Value.Item1, F2(n.Both.Value.Item2))));
            // With no line at all, neither fix nor extra words would reach the pass mark, and a
            // fallback sentence is shown.
            if (lines.Count == 0)
                return Line(L.T("This attempt is far from the pass mark on this passage. Build speed with shorter tests first.",
                    "यह प्रयास इस पैसेज पर पास होने से काफ़ी दूर है। पहले छोटे टेस्ट से स्पीड बढ़ाएँ।"), "InkStrong");

            var stackPanel = new StackPanel();
            foreach (string l in lines)
            {
                var tb = Line(l, "InkStrong");
                tb.Margin = new Thickness(0, 0, 0, 4);
                stackPanel.Children.Add(tb);
            }
            return stackPanel;
        }

        /// <summary>
        /// Lists each mistake group with its count, its cost in the result's unit, and a bar scaled
        /// to the largest cost. The first entry is tagged "Fix this first" and gets a tip when its
        /// cost is positive. Every group key must be present in the Group table, or the dictionary
        /// lookup throws.
        /// </summary>
        static UIElement Costs(List<MistakeCost> costs, string unit, bool hindi)
        {
            if (costs.Count == 0)
                return Line(L.T("No mistakes in this test.", "इस टेस्ट में कोई गलती नहीं।"), "PrimaryDark");
            // Only list order decides which entry is flagged: the first one, and only when its
            // cost is above zero.
            MistakeCost biggest = costs[0].Cost > 0 ? costs[0] : null;
            // The 0.01 floor avoids dividing by zero when every cost is 0. Then each bar becomes 0
            // star filled against 1 star empty.
            double maxC = Math.Max(costs.Max(x => x.Cost), 0.01);
            var stackPanel = new StackPanel();
            foreach (MistakeCost m in costs)
            {
                var row = new DockPanel { Margin = new Thickness(0, 0, 0, 4) };
                // A positive cost is shown as a red loss such as "−1.50 marks"; zero shows a muted
                // "0 marks".
                var cost = Ui.Text(m.Cost > 0 ? "−" + F2(m.Cost) + " " + unit : "0 " + unit, 14, FontWeights.Bold,
                    m.Cost > 0 ? "Red" : "Muted", true);
                DockPanel.SetDock(cost, Dock.Right);
                row.Children.Add(cost);
                var head = new TextBlock { FontSize = 14, FontWeight = FontWeights.Bold, Foreground = Ui.B("InkStrong") };
                head.Inlines.Add(new Run(L.T(Group[m.Group].Item1, Group[m.Group].Item3)));
                head.Inlines.Add(new Run(string.Format(" · {0}", m.Count)) { Foreground = Ui.B("Muted") });
                if (m == biggest)
                {
                    head.Inlines.Add(new InlineUIContainer(new Border
                    {
                        Background = Ui.B("RedSoft"), BorderBrush = Ui.B("Red"), BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(10), Padding = new Thickness(8, 0, 8, 0), Margin = new Thickness(8, 0, 0, 0),
                        Child = Ui.Text(L.T("Fix this first", "पहले इसे सुधारें"), 11, FontWeights.Black, "RedDark", true)
                    }) { BaselineAlignment = BaselineAlignment.Center });
                }
                row.Children.Add(head);
                stackPanel.Children.Add(row);

                // Two star columns split the bar in the ratio cost/maxC to the rest. With costs
                // 2.0 and 0.5, maxC is 2, so the second bar is 0.25 filled and 0.75 empty.
                var bar = new Grid { Height = 8, Margin = new Thickness(0, 0, 0, 10) };
                bar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(m.Cost / maxC, GridUnitType.Star) });
                bar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1 - (m.Cost / maxC), GridUnitType.Star) });
                // The grey track spans both columns. The red fill sits only in column 0, so its
                // width equals that column's star share, and it is left out for zero cost.
                var track = new Border { Background = Ui.B("Surface2"), CornerRadius = new CornerRadius(4) };
                Grid.SetColumnSpan(track, 2);
                bar.Children.Add(track);
                if (m.Cost > 0)
                    bar.Children.Add(new Border { Background = Ui.B("Red"), CornerRadius = new CornerRadius(4) });
                stackPanel.Children.Add(bar);
            }

            if (biggest != null)
            {
                // For Hindi text, when spelling costs most, the tip points to the matra section
                // below instead of the general spelling tip.
                string tip = hindi && biggest.Group == "spelling"
                    ? L.T("Most of it is spelling: see the matra mix-ups below.", "ज़्यादातर नुकसान स्पेलिंग से है: नीचे मात्रा की गड़बड़ी देखें।")
                    : L.T(Group[biggest.Group].Item2, Group[biggest.Group].Item4);
                stackPanel.Children.Add(new Border { Background = Ui.B("YellowSoft"), CornerRadius = new CornerRadius(12),
                    Padding = new Thickness(12, 8, 12, 8), Margin = new Thickness(0, 4, 0, 8),
                    Child = Line(tip, "InkStrong") });
            }
            stackPanel.Children.Add(Ui.Text(L.T("How much higher your score would be with that type of mistake alone typed correctly.",
                "सिर्फ़ उस तरह की गलती सही होती तो स्कोर कितना ज़्यादा होता।"), 12, FontWeights.SemiBold, "Muted", true));
            return stackPanel;
        }

        /// <summary>
        /// Shows one card per matra or letter family: the family name, how often it slipped, want →
        /// got examples, and optional key hints and tip. Every slip's family must be a key in both
        /// Family and Insights.FamilyChars.
        /// </summary>
        static UIElement Matras(List<MatraSlip> slips, string keyboard)
        {
            if (slips.Count == 0)
                return Line(L.T("No matra mix-ups in this test.", "इस टेस्ट में मात्रा की कोई गड़बड़ी नहीं।"), "PrimaryDark");
            // Only these three keyboard ids map to a layout name; any other keyboard gives null,
            // and the key-hint line is skipped.
            string keyLayout = keyboard == "mangal-inscript" ? "Inscript"
                : keyboard == "krutidev" || keyboard == "mangal-remington" ? "Remington" : null;
            var stackPanel = new StackPanel();
            foreach (MatraSlip s in slips)
            {
                var f = Family[s.Family];
                var cardPanel = new StackPanel();
                var head = new DockPanel();
                var n = Ui.Text(string.Format("{0}×", s.Count), 14, FontWeights.Black, "Red", true);
                DockPanel.SetDock(n, Dock.Right);
                head.Children.Add(n);
                var name = Ui.Text(L.T(f.Item1, f.Item3), 14, FontWeights.Black, "InkStrong", true);
                name.FontFamily = Ui.F("Hindi");
                head.Children.Add(name);
                cardPanel.Children.Add(head);

                var examples = new TextBlock { FontFamily = Ui.F("Hindi"), FontSize = 14, FontWeight = FontWeights.Bold,
                    Foreground = Ui.B("Ink"), Margin = new Thickness(0, 4, 0, 0), TextWrapping = TextWrapping.Wrap };
                // Examples are separated by middots. Only the typed form is shown in red, after
                // the wanted form and an arrow.
                for (int i = 0; i < s.Examples.Count; i++)
                {
                    if (i > 0) examples.Inlines.Add(new Run(" · "));
                    examples.Inlines.Add(new Run(s.Examples[i].Want + " → "));
                    examples.Inlines.Add(new Run(s.Examples[i].Got) { Foreground = Ui.B("Red") });
                }
                cardPanel.Children.Add(examples);

                if (keyLayout != null)
                {
                    // Pairs each character of the family with its key on this keyboard. Characters
                    // without a key are dropped, and the line is omitted when none remain.
                    var keys = Insights.FamilyChars[s.Family]
                        .Select(ch => new { Ch = ch, Key = Insights.HindiKey(ch, keyboard) })
                        .Where(p => p.Key != null).ToList();
                    if (keys.Count > 0)
                    {
                        var keyText = new TextBlock { FontFamily = Ui.F("Hindi"), FontSize = 12, FontWeight = FontWeights.Bold,
                            Foreground = Ui.B("Muted"), Margin = new Thickness(0, 4, 0, 0), TextWrapping = TextWrapping.Wrap };
                        keyText.Inlines.Add(new Run(keyLayout + " " + L.T("keys", "कुंजियाँ") + ": "));
                        for (int i = 0; i < keys.Count; i++)
                        {
                            if (i > 0) keyText.Inlines.Add(new Run(" · "));
                            keyText.Inlines.Add(new Run(keys[i].Ch) { Foreground = Ui.B("InkStrong") });
                            keyText.Inlines.Add(new Run(" = "));
                            keyText.Inlines.Add(new Run(keys[i].Key) { FontFamily = new FontFamily("Consolas"),
                                Foreground = Ui.B("InkStrong"), Background = Ui.B("Surface2") });
                        }
                        // Extra note only for the short-i family on Remington layouts, telling
                        // that the sign is typed before the letter.
                        if (s.Family == "i" && keyLayout == "Remington")
                            keyText.Inlines.Add(new Run(L.T(" (ि is pressed before the letter)", " (ि अक्षर से पहले दबती है)")));
                        cardPanel.Children.Add(keyText);
                    }
                }

                // Families whose tip is null in the Family table get no tip line.
                if (f.Item2 != null)
                {
                    var tip = Ui.Text(L.T(f.Item2, f.Item4), 12, FontWeights.Bold, "BlueDark", true);
                    tip.FontFamily = Ui.F("Hindi");
                    tip.Margin = new Thickness(0, 4, 0, 0);
                    cardPanel.Children.Add(tip);
                }
                stackPanel.Children.Add(new Border { BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(2),
                    CornerRadius = new CornerRadius(12), Padding = new Thickness(12), Margin = new Thickness(0, 0, 0, 10),
                    Child = cardPanel });
            }
            return stackPanel;
        }

        /// <summary>
        /// Turns a character edit into a quoted label by its Kind: "sub" is a substitution, "swap"
        /// a swap, "del" a left-out character. Any other kind is treated as an extra character.
        /// </summary>
        static string SlipLabel(LetterSlip s)
        {
            Func<string, string> q = x => "“" + x + "”";
            CharEdit e = s.Edit;
            if (e.Kind == "sub")
                return L.T(q(e.Got) + " typed for " + q(e.Want), q(e.Want) + " की जगह " + q(e.Got));
            if (e.Kind == "swap")
                return L.T(q(e.Want) + " typed as " + q(e.Got), q(e.Want) + " उलटा " + q(e.Got));
            if (e.Kind == "del")
                return L.T(q(e.Want) + " left out", q(e.Want) + " छूटा");
            return L.T("Extra " + q(e.Got), "अतिरिक्त " + q(e.Got));
        }

        /// <summary>
        /// The empty message says no slip came up twice, so the list reaching this method holds
        /// only slips that repeated.
        /// </summary>
        static UIElement Letters(List<LetterSlip> slips)
        {
            if (slips.Count == 0)
                return Line(L.T("No letter slip came up twice in this test.", "इस टेस्ट में कोई अक्षर की गलती दो बार नहीं हुई।"), "PrimaryDark");
            var stackPanel = new StackPanel();
            foreach (LetterSlip s in slips)
            {
                var tb = new TextBlock { FontSize = 14, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 0, 0, 6) };
                tb.Inlines.Add(new Run(SlipLabel(s)) { FontWeight = FontWeights.Black, Foreground = Ui.B("InkStrong") });
                tb.Inlines.Add(new Run(string.Format("   {0}×   ", s.Count)) { Foreground = Ui.B("Red") });
                // Examples are joined as "want → got" pairs, separated by middots, in smaller
                // muted text after the count.
                tb.Inlines.Add(new Run(string.Join(" · ", s.Examples.Select(x => x.Want + " → " + x.Got)))
                    { FontSize = 12, Foreground = Ui.B("Muted") });
                stackPanel.Children.Add(tb);
            }
            return stackPanel;
        }

        /// <summary>
        /// Draws a vertical bar of fixed height filled from the bottom. The top row takes 1 − frac
        /// stars and the bottom row frac stars, so frac must stay between 0 and 1. Callers divide
        /// by the largest value and clamp the low end. At 0 the fill is left out and only the
        /// padded track shows.
        /// </summary>
        static Border Bar(double frac, string brush, double height, double opacity = 1)
        {
            var barGrid = new Grid { Height = height };
            barGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1 - frac, GridUnitType.Star) });
            barGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(frac, GridUnitType.Star) });
            var fill = new Border { Background = Ui.B(brush), CornerRadius = new CornerRadius(6), Opacity = opacity };
            Grid.SetRow(fill, 1);
            if (frac > 0) barGrid.Children.Add(fill);
            return new Border { Background = Ui.B("Surface2"), CornerRadius = new CornerRadius(10), Padding = new Thickness(4), Child = barGrid };
        }

        /// <summary>
        /// Shows three bars for the start, middle and end of the passage, each sized against the
        /// worst part, with a verdict sentence under them. Parts must hold at least three entries,
        /// and Verdict must be one of the four keys in the sentence table.
        /// </summary>
        static UIElement Thirds(Thirds data)
        {
            string[] labels = { L.T("Start", "शुरू"), L.T("Middle", "बीच"), L.T("End", "अंत") };
            // A half mistake counts as half a full one: 3 full and 2 half weigh 4. The floor of 1
            // keeps a clean passage from dividing by zero.
            double scale = Math.Max(data.Parts.Max(p => p.Full + p.Half / 2.0), 1);
            string sentence = new Dictionary<string, string> {
                { "end", L.T("Most mistakes came at the end: you tire out. Practise full-length tests and keep one pace to the finish.",
                    "ज़्यादातर गलतियाँ आख़िर में हुईं: आप थक जाते हैं। पूरे समय के टेस्ट दें और अंत तक एक ही रफ़्तार रखें।") },
                { "start", L.T("Most mistakes came at the start: settle in first. The warm-up before the test helps.",
                    "ज़्यादातर गलतियाँ शुरू में हुईं: पहले लय पकड़ें। टेस्ट से पहले वाला वार्म-अप मदद करता है।") },
                { "even", L.T("Mistakes are spread across the passage: it is accuracy, not tiredness.",
                    "गलतियाँ पूरे पैसेज में फैली हैं: बात शुद्धता की है, थकान की नहीं।") },
                { "clean", L.T("No mistakes anywhere in the passage.", "पूरे पैसेज में कोई गलती नहीं।") } }[data.Verdict];
            var stackPanel = new StackPanel();
            var grid = new UniformGrid { Columns = 3 };
            for (int i = 0; i < 3; i++)
            {
                Third p = data.Parts[i];
                double w = p.Full + p.Half / 2.0;
                var cell = new StackPanel { Margin = new Thickness(6, 0, 6, 0) };
                // A part with any mistakes is drawn at least 8% tall so it stays visible next to a
                // much worse part; a clean part gets no fill.
                cell.Children.Add(Bar(w == 0 ? 0 : Math.Max(0.08, w / scale), "Red", 72));
                var n = Ui.Text(labels[i].ToUpperInvariant(), 11, FontWeights.Black, "Muted", true);
                n.HorizontalAlignment = HorizontalAlignment.Center;
                n.Margin = new Thickness(0, 4, 0, 0);
                cell.Children.Add(n);
                var val = Ui.Text(L.T(string.Format("{0} full · {1} half", p.Full, p.Half),
                    string.Format("{0} फुल · {1} हाफ़", p.Full, p.Half)), 12, FontWeights.Bold, "Ink", true);
                val.HorizontalAlignment = HorizontalAlignment.Center;
                cell.Children.Add(val);
                grid.Children.Add(cell);
            }
            stackPanel.Children.Add(grid);
            var s = Line(sentence, "InkStrong");
            s.Margin = new Thickness(0, 12, 0, 0);
            stackPanel.Children.Add(s);
            return stackPanel;
        }

        /// <summary>
        /// From the value Js.Round returns, minutes are the floor of /60 and seconds are the
        /// remainder padded to two digits, so 125 gives "2:05".
        /// </summary>
        static string Clock(double sec)
        {
            return string.Format("{0}:{1:00}", Math.Floor(GT.Core.Text.Js.Round(sec) / 60.0), GT.Core.Text.Js.Round(sec) % 60);
        }

        /// <summary>
        /// Draws one bar per time slice with its WPM above and its end time below, then a verdict
        /// sentence, an optional stall line and a note on how speed is measured.
        /// </summary>
        static UIElement Speed(SpeedOverTime s, bool recorded)
        {
            // A null result uses the recorded flag to choose its message: a test with a timeline
            // was too short, while one without a timeline was taken before timelines were
            // recorded.
            if (s == null)
                return Line(recorded
                    ? L.T("This test is too short to show speed over time.", "यह टेस्ट समय के साथ स्पीड दिखाने के लिए बहुत छोटा है।")
                    : L.T("Speed over time is recorded for tests taken from now on.", "समय के साथ स्पीड अब से दिए गए टेस्ट के लिए दर्ज होती है।"), "Muted");
            // Bars are scaled to the fastest slice. The floor of 1 avoids dividing by zero when
            // every slice is 0 WPM.
            double top = Math.Max(s.Bars.Max(b => b.Wpm), 1);
            string sentence = new Dictionary<string, string> {
                { "slower", L.T(string.Format("In the last third of the time you typed {0}% slower than in the first third. Practise full-length tests and hold one steady pace to the end.", -s.Change),
                    string.Format("समय के आख़िरी तिहाई में आपकी स्पीड पहले तिहाई से {0}% कम रही। पूरे समय के टेस्ट दें और अंत तक एक-सी रफ़्तार रखें।", -s.Change)) },
                { "faster", L.T(string.Format("You typed {0}% faster in the last third than in the first: you take time to settle in. Use the warm-up and start at your real pace.", s.Change),
                    string.Format("आख़िरी तिहाई में आप पहले तिहाई से {0}% तेज़ रहे: आपको लय पकड़ने में समय लगता है। वार्म-अप करें और शुरू से अपनी असली रफ़्तार पर टाइप करें।", s.Change)) },
                { "uneven", L.T("Your speed goes up and down a lot. A steady rhythm makes fewer mistakes than fast bursts.",
                    "आपकी स्पीड बहुत ऊपर-नीचे होती है। तेज़ झटकों की बजाय एक-सी लय में गलतियाँ कम होती हैं।") },
                { "steady", L.T("You kept a steady speed from start to end.", "आपने शुरू से अंत तक एक-सी स्पीड रखी।") } }[s.Verdict];
            var stackPanel = new StackPanel();
            var grid = new UniformGrid { Columns = s.Bars.Count, Rows = 1 };
            foreach (SpeedBar b in s.Bars)
            {
                var cell = new StackPanel { Margin = new Thickness(3, 0, 3, 0) };
                var n = Ui.Text(GT.Core.Text.Js.Round(b.Wpm).ToString(), 11, FontWeights.Black, "InkStrong", true);
                n.HorizontalAlignment = HorizontalAlignment.Center;
                cell.Children.Add(n);
                // Every slice gets at least 3% of the height, so a slice with no typing still
                // shows a stub.
                cell.Children.Add(Bar(Math.Max(0.03, b.Wpm / top), "Blue", 104));
                var tl = Ui.Text(Clock(b.ToSec), 10, FontWeights.Bold, "Muted", true);
                tl.HorizontalAlignment = HorizontalAlignment.Center;
                cell.Children.Add(tl);
                grid.Children.Add(cell);
            }
            stackPanel.Children.Add(grid);
            var verdict = Line(sentence, "InkStrong");
            verdict.Margin = new Thickness(0, 12, 0, 0);
            stackPanel.Children.Add(verdict);
            // The stall line appears only when stalls were counted. English chooses "time" or
            // "times"; the Hindi wording uses one form for any count.
            if (s.Stalls > 0)
            {
                var tb = Line(L.T(string.Format("{0} {1} you made no progress for {2} s or more ({3} s in all): stopping to look at the passage, or deleting.", s.Stalls, s.Stalls == 1 ? "time" : "times", 5, s.StallSec),
                    string.Format("{0} बार {1} सेकंड या ज़्यादा तक टाइपिंग आगे नहीं बढ़ी (कुल {2} सेकंड): पैसेज देखने के लिए रुके, या मिटाते रहे।", s.Stalls, 5, s.StallSec)), "Ink");
                tb.Margin = new Thickness(0, 6, 0, 0);
                stackPanel.Children.Add(tb);
            }
            var note = Ui.Text(L.T("Speed here is the text added ÷ 5 per minute, mistakes included, time on the bottom. Paused time is left out.",
                "यहाँ स्पीड = हर मिनट जुड़ा टेक्स्ट ÷ 5, गलतियों समेत, नीचे समय। रोका गया समय नहीं गिना।"), 12, FontWeights.SemiBold, "Muted", true);
            note.Margin = new Thickness(0, 6, 0, 0);
            stackPanel.Children.Add(note);
            return stackPanel;
        }

        /// <summary>
        /// Maps the correction verdict to advice. Any verdict other than "off", "many" or "few"
        /// falls to the default balanced message with counts, share and seconds.
        /// </summary>
        static string CorrectionText(Correction c)
        {
            switch (c.Verdict)
            {
                case "off": return L.T("Backspace is off in this exam, so every slip stays. Here accuracy matters more than speed.",
                    "इस परीक्षा में बैकस्पेस बंद है, इसलिए हर गलती रह जाती है। यहाँ स्पीड से ज़्यादा शुद्धता ज़रूरी है।");
                case "many": return L.T(string.Format("{0}% of your key presses were backspace: about {1} s spent deleting and typing again. Slowing down a little usually saves more than it costs.", c.Share, c.Seconds),
                    string.Format("आपके {0}% की-प्रेस बैकस्पेस थे: लगभग {1} सेकंड मिटाने और दोबारा टाइप करने में गए। थोड़ा धीमे टाइप करना अक्सर फ़ायदेमंद रहता है।", c.Share, c.Seconds));
                case "few": return L.T(string.Format("You rarely corrected ({0} backspaces) but left {1} wrong words. Fix a slip while you are still in the word.", c.Backspaces, c.Wrong),
                    string.Format("आपने कम सुधारा ({0} बैकस्पेस) लेकिन {1} गलत शब्द रह गए। शब्द में रहते हुए ही गलती सुधारें।", c.Backspaces, c.Wrong));
                default: return L.T(string.Format("{0} backspaces ({1}% of key presses, about {2} s). A good balance between correcting and moving on.", c.Backspaces, c.Share, c.Seconds),
                    string.Format("{0} बैकस्पेस ({1}% की-प्रेस, लगभग {2} सेकंड)। सुधारने और आगे बढ़ने में अच्छा संतुलन।", c.Backspaces, c.Share, c.Seconds));
            }
        }

        /// <summary>
        /// Shows net WPM and accuracy for up to four earlier saved tests of the same exam and
        /// language, plus this attempt, as bars coloured by whether each qualified.
        /// </summary>
        static UIElement Trend(ResultContext c, Analysis a, string savedId)
        {
            ExamVariant variant = c.Variant;
            // The current attempt is rescored with the variant's first profile, its own speed
            // basis and "en", independent of the profile and basis passed to Build.
            FormulaResult r = Formulas.Evaluate(a, variant.Profiles[0], variant, variant.SpeedBasis, "en");
            // With no review date every history entry is allowed. Otherwise only tests dated
            // strictly before the review date are kept, compared in UTC.
            DateTime until = c.ReviewDate ?? DateTime.MaxValue;
            // Excluding savedId keeps this attempt's own saved copy from appearing twice. Entries
            // whose date fails to parse are skipped.
            var points = Store.History().Where(h => h.ExamSlug == c.Exam.Slug && h.Language == c.Raw.Language && h.Id != savedId
                    && DateTime.TryParse(h.Date, null, System.Globalization.DateTimeStyles.RoundtripKind, out var t)
                    && t.ToUniversalTime() < until.ToUniversalTime())
                .Take(4)
                .Select(h => new { Net = h.NetWpm, h.Accuracy, h.Qualified, Current = false })
                .ToList();
            points.Reverse();
            // The current point must match the anonymous type of the history points in property
            // names, types and order, or Add would not compile against the list.
            points.Add(new { Net = r.NetWpm, r.Accuracy, r.Qualified, Current = true });
            // Only the current point present means no earlier test matched, so a prompt is shown
            // instead of a one-bar chart.
            if (points.Count < 2)
                return Line(L.T("Take more tests of this exam to see your trend here.", "अपना ट्रेंड यहाँ देखने के लिए इस परीक्षा के और टेस्ट दें।"), "Muted");
            double scale = Math.Max(points.Max(p => p.Net), 1);
            var stackPanel = new StackPanel();
            var grid = new UniformGrid { Columns = points.Count, Rows = 1 };
            for (int i = 0; i < points.Count; i++)
            {
                var p = points[i];
                var cell = new StackPanel { Margin = new Thickness(4, 0, 4, 0) };
                var n = Ui.Text(F2(p.Net), 12, FontWeights.Black, "InkStrong", true);
                n.HorizontalAlignment = HorizontalAlignment.Center;
                cell.Children.Add(n);
                // Earlier tests are drawn at 60% opacity so the current attempt stands out. The 4%
                // floor also keeps zero or negative net WPM from giving a negative fraction.
                cell.Children.Add(Bar(Math.Max(0.04, p.Net / scale), p.Qualified ? "Primary" : "Red", 88, p.Current ? 1 : 0.6));
                var pc = Ui.Text(F2(p.Accuracy) + "%", 11, FontWeights.Bold, "Muted", true);
                pc.HorizontalAlignment = HorizontalAlignment.Center;
                cell.Children.Add(pc);
                // History bars are numbered from 1 in display order; the current one is labelled
                // "THIS".
                var tl = Ui.Text(p.Current ? L.T("This", "यह").ToUpperInvariant() : string.Format("#{0}", i + 1),
                    11, FontWeights.Black, p.Current ? "Blue" : "Muted", true);
                tl.HorizontalAlignment = HorizontalAlignment.Center;
                cell.Children.Add(tl);
                grid.Children.Add(cell);
            }
            stackPanel.Children.Add(grid);
            var tb = Ui.Text(L.T("Net WPM (bar) and accuracy, oldest on the left. Blue = qualified, red = not.",
                "नेट WPM (बार) और शुद्धता, सबसे पुराना बाईं ओर। नीला = पास, लाल = पास नहीं।"), 12, FontWeights.SemiBold, "Muted", true);
            tb.Margin = new Thickness(0, 8, 0, 0);
            stackPanel.Children.Add(tb);
            return stackPanel;
        }

        /// <summary>
        /// Mistake groups by key: Item1 is the English name, Item2 the English tip, Item3 the Hindi
        /// name and Item4 the Hindi tip. Costs reads names and tips from here for every group it
        /// shows.
        /// </summary>
        static readonly Dictionary<string, Tuple<string, string, string, string>> Group = new Dictionary<string, Tuple<string, string, string, string>>
        {
            { "spelling", Tuple.Create("Wrong or misspelt words", "Read a word ahead and type what is written, not what you expect.", "गलत शब्द / स्पेलिंग", "एक शब्द आगे पढ़ें और जो लिखा है वही टाइप करें, जो आप सोचते हैं वह नहीं।") },
            { "missed", Tuple.Create("Words left out", "You lose your place in the passage. Keep your eyes moving line by line.", "छूटे शब्द", "आप पैसेज में जगह खो देते हैं। नज़र लाइन-दर-लाइन चलाएँ।") },
            { "extra", Tuple.Create("Extra words", "Watch for words typed twice and words the passage doesn't have.", "अतिरिक्त शब्द", "दो बार टाइप हुए शब्दों और पैसेज में न होने वाले शब्दों पर ध्यान दें।") },
            { "capitals", Tuple.Create("Capital letters", "Hold Shift with the other hand. Watch names and the first word after a full stop.", "कैपिटल / स्मॉल अक्षर", "Shift दूसरे हाथ से दबाएँ। नाम और फ़ुल स्टॉप के बाद का पहला शब्द देखें।") },
            { "punctuation", Tuple.Create("Punctuation", "Type every comma and full stop. Slow down a little at the end of each sentence.", "विराम चिह्न", "हर कॉमा और पूर्ण विराम टाइप करें। वाक्य के अंत में थोड़ा धीमे चलें।") },
            { "spacing", Tuple.Create("Spaces", "One space after each word, never two, and none inside a word.", "स्पेस", "हर शब्द के बाद एक ही स्पेस, दो नहीं, और शब्द के बीच कोई नहीं।") },
            { "order", Tuple.Create("Words in the wrong order", "Read the next two words together before you type them.", "शब्दों का क्रम उलटा", "अगले दो शब्द साथ पढ़ें, फिर टाइप करें।") } };

        /// <summary>
        /// Matra and letter families by key, with the same order as Group: English name, English
        /// tip, Hindi name, Hindi tip. A null tip means Matras shows no tip line for that family.
        /// </summary>
        static readonly Dictionary<string, Tuple<string, string, string, string>> Family = new Dictionary<string, Tuple<string, string, string, string>>
        {
            { "i", Tuple.Create("Short ि and long ी mixed up", "Say the word in your head: a short sound is ि, a long one is ी.", "छोटी इ (ि) और बड़ी ई (ी) की मात्रा में गड़बड़", "शब्द मन में बोलें: छोटी आवाज़ ि, लंबी आवाज़ ी।") },
            { "u", Tuple.Create("Short ु and long ू mixed up", "A short sound is ु, a long one is ू.", "छोटा उ (ु) और बड़ा ऊ (ू) की मात्रा में गड़बड़", "छोटी आवाज़ ु, लंबी आवाज़ ू।") },
            { "e", Tuple.Create("े and ै mixed up", (string)null, "ए (े) और ऐ (ै) की मात्रा में गड़बड़", (string)null) },
            { "o", Tuple.Create("ो and ौ mixed up", (string)null, "ओ (ो) और औ (ौ) की मात्रा में गड़बड़", (string)null) },
            { "aa", Tuple.Create("ा left out or added", (string)null, "आ की मात्रा (ा) छूटी या ज़्यादा लगी", (string)null) },
            { "bindu", Tuple.Create("Bindu ं or chandrabindu ँ left out or mixed up", "Check the end of words like हैं, में, नहीं.", "बिंदी (ं) या चंद्रबिंदु (ँ) छूटी या बदली", "हैं, में, नहीं जैसे शब्दों का अंत देखें।") },
            { "halant", Tuple.Create("Half letters (्) left out or added", "Words like राष्ट्र, प्रधान, स्थान: type the half letter first.", "आधा अक्षर (्) छूटा या ज़्यादा लगा", "राष्ट्र, प्रधान, स्थान जैसे शब्द: आधा अक्षर पहले टाइप करें।") },
            { "nukta", Tuple.Create("Dot below (़) left out or added", (string)null, "नुक़्ता (़) छूटा या ज़्यादा लगा", (string)null) },
            { "matra", Tuple.Create("Other vowel signs left out, added or swapped", (string)null, "दूसरी मात्राएँ छूटीं, ज़्यादा लगीं या बदलीं", (string)null) },
            { "sh", Tuple.Create("श, ष and स mixed up", (string)null, "श, ष और स में गड़बड़", (string)null) },
            { "bv", Tuple.Create("ब and व mixed up", (string)null, "ब और व में गड़बड़", (string)null) },
            { "n", Tuple.Create("न and ण mixed up", (string)null, "न और ण में गड़बड़", (string)null) },
            { "d", Tuple.Create("ड, ढ, ड़ and ढ़ mixed up", (string)null, "ड, ढ, ड़ और ढ़ में गड़बड़", (string)null) }
        };
    }
}
