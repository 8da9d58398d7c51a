/*
 * Builds the WPF analysis panel for one finished round. The round's presses are analysed once at
 * the top: per-key stats from Metrics.Analyze, and words, word summary and speed by thirds from
 * GameAnalysis. The rest of Build stacks cards in a fixed order: headline stats and a Backspace
 * note, word tiles, keyboard heat with mix-ups, keys to work on when any qualify, speed by thirds,
 * rhythm, and fingers. Every visible string goes through L.T with an English and a Hindi form.
 * Card and Stat give the blocks their shared padding and spacing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GT.Core.Games;
using GT.Core.Learn;
using GT.Windows.Views.Learn;

namespace GT.Windows.Views.Games
{
    /// <summary>Post-game analysis of one round: a summary, a word-by-word replay (words left wrong red, fixed slips
    /// yellow), the keys that tripped and the keyboard spots to work on, speed through the round, the rhythm strip and
    /// the fingers.</summary>
    internal static class GameAnalysisView
    {
        private static Func<string, string, string> T => L.T;

        /// <summary>Analysis panel for one round, or null when no keys were pressed (nothing to analyse).</summary>
        public static FrameworkElement Build(string keyboard, StageDone done)
        {
            // With no presses there is nothing to analyse, so the caller gets null rather than an
            // empty panel.
            if (done.Presses.Count == 0) return null;

            // Any layout other than qwerty counts as Hindi here, which only switches the font of
            // the word tiles below.
            bool hi = keyboard != "qwerty";
            // Ids starting with "char:" carry the character itself after that five-character
            // prefix; other ids are looked up as key names for this layout.
            string keyName(string id) => id.StartsWith("char:") ? id.Substring(5) : LearnKeys.KeyName(keyboard, id);
            // Short form for the small label above a word: Space becomes ␣ and a "Shift + " prefix
            // shrinks to ⇧, so several keys fit over one word.
            string keyShort(string id) => id.StartsWith("char:") ? id.Substring(5) : id == "Space" ? "␣" : keyName(id).Replace("Shift + ", "⇧");
            // The Mistakes figure is scored on the full press list with the round's seconds, and
            // only the second item of the result is used.
            int bad = Engine.Score(done.Presses, done.Seconds).Item2;
            // Key stats use KeyPresses, which drops Spaces that cut a word short, so those are not
            // charged to the Space key; the word, summary and speed steps below get every press.
            LessonResult res = Metrics.Analyze(GameAnalysis.KeyPresses(done.Presses));
            var wordRows = GameAnalysis.TypedWords(done.TextRows, done.Cursor, done.Presses);
            GameAnalysis.Summary summary = GameAnalysis.WordSummary(wordRows);
            double[] thirds = GameAnalysis.SpeedThirds(done.Presses, done.Seconds);
            Dictionary<string, string> heat = res.Keys.ToDictionary(kv => kv.Key, kv => LearnWidgets.HeatOf(kv.Value.N, kv.Value.Miss));
            // Keys pressed at least twice (right plus wrong), excluding Space and keys with no
            // misses, sorted by lowest accuracy, then slowest average time, at most six. For
            // example, N=3 and Miss=1 gives 75%; a key with no timed presses gets 0 ms.
            var weak = res.Keys.Where(kv => kv.Key != "Space" && kv.Value.N + kv.Value.Miss >= 2)
                .Select(kv => (K: kv.Key, Acc: kv.Value.N * 100.0 / (kv.Value.N + kv.Value.Miss), Ms: kv.Value.Timed > 0 ? kv.Value.Ms / kv.Value.Timed : 0))
                .Where(k => k.Acc < 100).OrderBy(k => k.Acc).ThenByDescending(k => k.Ms).Take(6).ToList();
            // The floor of 1 keeps the bar division finite when every third is 0 wpm; all bars
            // then show empty.
            double maxT = Math.Max(1, thirds.Max());

            var col = new StackPanel { Margin = new Thickness(0, 32, 0, 0) };

            col.Children.Add(Ui.Text(L.T("How you typed", "आपने कैसे टाइप किया"), 20, FontWeights.Black, "InkStrong", wrap: true));
            // Mistakes counts wrong keys pressed; slips counts words.
            col.Children.Add(P.M(P.Cols(4,
                Stat(L.T("Mistakes", "गलतियाँ"), bad.ToString(), bad > 0 ? "RedDark" : "GreenDark"),
                Stat(L.T("Words with a slip", "गलती वाले शब्द"), $"{summary.Slipped} / {summary.Words}"),
                Stat(L.T("Longest clean run", "बिना गलती लगातार"), L.T($"{summary.CleanRun} words", $"{summary.CleanRun} शब्द")),
                Stat(L.T("Long stops", "लंबे रुकाव"), summary.Stops.ToString())), -6, 12, -6, 0));
            // Left words also count as slipped, so the difference is the words slipped and then
            // put right: 5 slipped with 2 left gives 3 fixed.
            int fixedWords = summary.Slipped - summary.Left;
            // The English text picks singular or plural for "time" and "word"; the Hindi text uses
            // one form.
            string note = L.T("Backspace: " + (done.Backspaces > 0 ? $"used {done.Backspaces} {(done.Backspaces == 1 ? "time" : "times")}" : "not used") + ". "
                              + (summary.Slipped > 0 ? $"{fixedWords} {(fixedWords == 1 ? "word" : "words")} fixed, {summary.Left} left wrong." : "Nothing to fix."),
                "बैकस्पेस: " + (done.Backspaces > 0 ? $"{done.Backspaces} बार दबाया" : "नहीं दबाया") + "। "
                + (summary.Slipped > 0 ? $"{fixedWords} शब्द सुधारे, {summary.Left} गलत छोड़े।" : "सुधारने को कुछ नहीं था।"));
            // Drill words hold a character that is neither a letter nor a combining mark; clean
            // ones are drills minus those that slipped, e.g. 4 drills with 1 slip reads "3 of 4".
            if (summary.Drills > 0)
                note += " " + L.T($"Numbers & symbols: {summary.Drills - summary.DrillSlips} of {summary.Drills} typed clean.",
                                  $"अंक और चिह्न: {summary.Drills} में से {summary.Drills - summary.DrillSlips} बिना गलती।");
            col.Children.Add(P.M(P.Hi(Ui.Text(note, 14, FontWeights.SemiBold, "Muted", wrap: true)), 0, 12, 0, 0));

            var words = new StackPanel();
            words.Children.Add(Ui.Text(L.T("Word by word", "शब्द दर शब्द"), 16, FontWeights.Black, "InkStrong", wrap: true));
            words.Children.Add(P.M(P.Hi(Ui.Text(L.T(
                "Red: left wrong. Yellow: a slip you fixed. The wrong keys you pressed are written above the word (… = letters left out). Orange line: you stopped there. Boxed: numbers & symbols.",
                "लाल: गलत छोड़ा। पीला: गलती सुधारी। दबाए गए गलत बटन शब्द के ऊपर लिखे हैं (… = अक्षर छूटे)। नारंगी लाइन: यहाँ रुके। बॉक्स: अंक और चिह्न।"),
                14, FontWeights.SemiBold, "Muted", wrap: true)), 0, 4, 0, 0));
            var wrap = new WrapPanel { Margin = new Thickness(0, 12, 0, 0) };
            // One tile per word in typing order, with all rows flattened into a single wrapping
            // panel.
            foreach (var word in wordRows.SelectMany(x => x))
            {
                var tile = new StackPanel { Margin = new Thickness(0, 0, 8, 6), VerticalAlignment = VerticalAlignment.Bottom };
                // Repeats of the same wrong key show once. Misses a,b,a,c,d,e become a,b,c,d,e and
                // the label "a b c +2", with " …" added if the word was cut.
                var distinct = word.Misses.Distinct().ToList();
                string keys = string.Join(" ", distinct.Take(3).Select(keyShort))
                    + (distinct.Count > 3 ? $" +{distinct.Count - 3}" : "") + (word.Cut ? " …" : "");
                var missed = Ui.Text(keys, 11, FontWeights.Black, "RedDark", wrap: false);
                // The minimum height keeps an empty label as tall as a filled one, so clean and
                // slipped words sit level in the bottom-aligned tiles.
                missed.MinHeight = 16;
                missed.HorizontalAlignment = HorizontalAlignment.Center;
                tile.Children.Add(missed);
                // The exercise's own text, untouched.
                var t = Ui.Text(word.Text, 16, FontWeights.ExtraBold, word.Left ? "RedDark" : "InkStrong", wrap: false);
                if (hi) t.FontFamily = Ui.F("Hindi");
                // A slow word gets a 3-pixel orange underline set 4 pixels from its usual
                // position.
                if (word.Slow) t.TextDecorations = new TextDecorationCollection { new TextDecoration(TextDecorationLocation.Underline, new Pen(Ui.B("Orange"), 3), 4, TextDecorationUnit.Pixel, TextDecorationUnit.Pixel) };
                // Red for a word left wrong takes priority over yellow. Yellow needs at least one
                // wrong key, so a word that was only cut and not left wrong stays plain. Drill
                // words get a 2-pixel orange border; other words get the same brush at zero
                // thickness.
                var pill = new Border
                {
                    Child = t, CornerRadius = new CornerRadius(6), Padding = new Thickness(4, 4, 4, 4),
                    Background = word.Left ? Ui.B("RedSoft") : word.Misses.Count > 0 ? Ui.B("YellowSoft") : Brushes.Transparent,
                    BorderBrush = Ui.B("Orange"), BorderThickness = new Thickness(word.Drill ? 2 : 0)
                };
                // Unlike the short label, the tooltip lists every wrong key in the order pressed,
                // repeats included, by full key name.
                if (word.Misses.Count > 0) pill.ToolTip = L.T("Pressed: " + string.Join(", ", word.Misses.Select(keyName)),
                    "दबाया: " + string.Join(", ", word.Misses.Select(keyName)));
                tile.Children.Add(pill);
                wrap.Children.Add(tile);
            }
            words.Children.Add(wrap);
            col.Children.Add(Card(words));

            var tp = new StackPanel();
            tp.Children.Add(Ui.Text(L.T("Your keyboard", "आपका कीबोर्ड"), 16, FontWeights.Black, "InkStrong", wrap: true));
            tp.Children.Add(P.M(P.Hi(Ui.Text(L.T("Green: all right. Yellow: a few mistakes. Red: many mistakes.",
                "हरा: सब सही। पीला: कुछ गलतियाँ। लाल: बहुत गलतियाँ।"), 14, FontWeights.SemiBold, "Muted", wrap: true)), 0, 4, 0, 12));
            // The heat map colours each key id from its right and wrong counts computed above.
            tp.Children.Add(LearnWidgets.Keyboard(keyboard, null, null, null, false, heat));
            if (res.Confusions.Count > 0)
            {
                tp.Children.Add(P.M(Ui.Text(L.T("Mix-ups", "गड़बड़ी"), 15, FontWeights.Black, "InkStrong", wrap: true), 0, 16, 0, 8));
                // At most five mix-ups are shown, in the order Metrics returns them; each tuple is
                // the wanted key, the key pressed and the count.
                foreach (var (want, given, n) in res.Confusions.Take(5))
                {
                    var line = new WrapPanel { Margin = new Thickness(0, 0, 0, 6) };
                    line.Children.Add(P.Hi(Ui.Text(L.T("You pressed", "आपने दबाया") + " ", 14, FontWeights.Bold, "Ink", wrap: false)));
                    line.Children.Add(LearnWidgets.Kbd(keyName(given)));
                    line.Children.Add(P.Hi(Ui.Text(" " + L.T("instead of", "की जगह") + " ", 14, FontWeights.Bold, "Ink", wrap: false)));
                    line.Children.Add(LearnWidgets.Kbd(keyName(want)));
                    line.Children.Add(Ui.Text($"  × {n}", 14, FontWeights.Bold, "Muted", wrap: false));
                    // Centring lines up the plain text with the taller key caps in each line.
                    foreach (UIElement ch in line.Children) ((FrameworkElement)ch).VerticalAlignment = VerticalAlignment.Center;
                    tp.Children.Add(line);
                }
            }
            col.Children.Add(Card(tp));

            // The card is left out entirely when no key qualifies as weak.
            if (weak.Count > 0)
            {
                var drill = new StackPanel();
                drill.Children.Add(Ui.Text("◎  " + L.T("Keys to work on", "इन बटनों पर ध्यान दें"), 16, FontWeights.Black, "InkStrong", wrap: true));
                drill.Children.Add(LearnWidgets.KeyChips(keyboard, weak, L.T));
                col.Children.Add(Card(drill));
            }

            var sp = new StackPanel();
            sp.Children.Add(Ui.Text(L.T("Speed through the round", "पूरे राउंड में स्पीड"), 16, FontWeights.Black, "InkStrong", wrap: true));
            string[] labels = { L.T("Start", "शुरुआत"), L.T("Middle", "बीच"), L.T("End", "अंत") };
            for (int i = 0; i < 3; i++)
            {
                // Three columns: a 96-pixel label, a bar filling the middle, and a 72-pixel
                // right-aligned wpm figure. The first row gets extra space below the heading.
                var row = new Grid { Margin = new Thickness(0, i == 0 ? 12 : 8, 0, 0) };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(96) });
                row.ColumnDefinitions.Add(new ColumnDefinition());
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(72) });
                row.Children.Add(P.Hi(Ui.Text(labels[i], 14, FontWeights.Bold, "Ink", wrap: false)));
                // Bar length is a percentage of the fastest third: thirds of 40, 30 and 20 wpm
                // give bars of 100, 75 and 50.
                var bar = LearnWidgets.Bar(thirds[i] / maxT * 100, "Primary", 12);
                bar.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetColumn(bar, 1);
                row.Children.Add(bar);
                var n = Ui.Text($"{thirds[i]} wpm", 14, FontWeights.Black, "InkStrong", wrap: false);
                n.HorizontalAlignment = HorizontalAlignment.Right;
                Grid.SetColumn(n, 2);
                row.Children.Add(n);
                sp.Children.Add(row);
            }
            // The end third is compared with the start third using a 15% band. With a start of 40,
            // an end below 34 reads as slowing and an end above 46 as speeding up. When both are
            // 0, neither test holds, so the steady message shows.
            sp.Children.Add(P.M(P.Hi(Ui.Text(thirds[2] < thirds[0] * 0.85
                    ? L.T("You slowed down at the end: longer races build the stamina for a 10-minute exam.", "अंत में स्पीड घटी: लंबी रेस से 10 मिनट की परीक्षा का दम बनता है।")
                : thirds[2] > thirds[0] * 1.15
                    ? L.T("You got faster as you went: start a little quicker next time.", "आप आगे बढ़ते-बढ़ते तेज़ हुए: अगली बार शुरुआत थोड़ी तेज़ करें।")
                    : L.T("Steady from start to end. Good control.", "शुरू से अंत तक एक जैसी स्पीड। अच्छा नियंत्रण।"),
                14, FontWeights.SemiBold, "Muted", wrap: true)), 0, 8, 0, 0));
            col.Children.Add(Card(sp));

            var rhy = new StackPanel();
            rhy.Children.Add(Ui.Text(L.T("Your rhythm", "आपकी लय"), 16, FontWeights.Black, "InkStrong", wrap: true));
            rhy.Children.Add(P.M(P.Hi(Ui.Text(L.T("Each bar is the time between two keys. Even bars mean a steady rhythm; tall bars are stops.",
                "हर बार दो बटनों के बीच का समय है। एक जैसी बार = अच्छी लय; ऊँची बार = रुकना।"), 14, FontWeights.SemiBold, "Muted", wrap: true)), 0, 4, 0, 0));
            rhy.Children.Add(LearnWidgets.RhythmStrip(res.Gaps, L.T));
            if (res.Hesitations.Count > 0)
            {
                var hw = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
                hw.Children.Add(P.Hi(Ui.Text(L.T("You stopped before:", "इन बटनों से पहले रुके:") + " ", 14, FontWeights.Bold, "Ink", wrap: false)));
                // Only the key ids of hesitations are shown; the second value of each pair is not
                // used here.
                foreach (var (id, _) in res.Hesitations) hw.Children.Add(LearnWidgets.Kbd(keyName(id)));
                rhy.Children.Add(hw);
            }
            col.Children.Add(Card(rhy));

            var fp = new StackPanel();
            fp.Children.Add(Ui.Text(L.T("Fingers", "उंगलियाँ"), 16, FontWeights.Black, "InkStrong", wrap: true));
            fp.Children.Add(LearnWidgets.FingerBars(res.Fingers, L.T));
            col.Children.Add(Card(fp));
            return col;
        }

        /// <summary>A padded card, pushed down from the element above it.</summary>
        private static Border Card(UIElement child)
        {
            // The shared 20-pixel padding is set inside the card, and a 20-pixel top margin
            // separates it from the block above.
            var b = Ui.Card(child, new Thickness(20));
            b.Margin = new Thickness(0, 20, 0, 0);
            return b;
        }

        /// <summary>A small uppercase label over a headline number.</summary>
        private static Border Stat(string label, string value, string tone = "InkStrong")
        {
            var stack = new StackPanel();
            var l = Ui.Text(label.ToUpperInvariant(), 11, FontWeights.ExtraBold, "Muted", wrap: true); l.TextAlignment = TextAlignment.Center;
            stack.Children.Add(l);
            var v = Ui.Text(value, 20, FontWeights.Black, tone, wrap: false); v.HorizontalAlignment = HorizontalAlignment.Center;
            stack.Children.Add(v);
            // The 6-pixel margin puts space between neighbouring stat cards in the row.
            var b = Ui.Card(stack, new Thickness(12)); b.Margin = new Thickness(6);
            return b;
        }
    }
}
