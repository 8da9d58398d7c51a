/*
 * Builds the WPF leaderboard views: an exam-wide board with period and variant tabs, and a
 * per-passage board that compares one score with everyone who typed that passage. Both public
 * entry points return a ContentControl and fetch their Board from Services.Api only after the host
 * raises Loaded. When the data arrives, they swap in a card assembled from the private builders.
 * List and Row draw the ranked entries, while RankBadge, VsLeader, NextTarget, Tile, Compare and
 * SpeedChart fill the passage comparison. Per-view state lives in locals captured by lambdas, so
 * each returned host keeps its own board, period and variant, and numbers are formatted through F
 * and Count with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using GT.Core.Api;
using GT.Core.Models;
using GT.Windows;
using GT.Windows.Views.Learn;

namespace GT.Windows.Views
{
    /// <summary>Leaderboards: daily / monthly / all-time / per-test board plus the per-
    /// passage board where you see how you compare.</summary>
    public static class Boards
    {
        /// <summary>
        /// Base address for the profile links built in Row and the login link built in SignInLine.
        /// </summary>
        private const string Site = "https://garsaria.com";
        /// <summary>
        /// Each id is the period value passed to the exam board API and is also matched against the
        /// current period. The two strings are the English and Hindi tab labels handed to L.T.
        /// </summary>
        private static readonly (string id, string en, string hi)[] Periods =
        {
            ("day", "Today", "आज"), ("month", "This month", "इस महीने"), ("all", "All time", "अब तक"),
        };

        // One leaderboard row: the person's name links to their profile, and the row
        // carries their net speed and accuracy. `unit` is "wpm" or a word count.
        public static UIElement List(List<BoardEntry> top, BoardRank mine, bool columns, string unit = "wpm")
        {
            // Rows stack top to bottom. In column mode this panel holds the two-column grid and
            // then the separate "you" block.
            var stack = new StackPanel();
            UIElement you = null;
            // A separate "you" row is built only when the caller has a rank and none of the listed
            // entries is flagged Me. This keeps the person from appearing twice. Missing Net,
            // Accuracy and Qualified values fall back to 0, 0 and false.
            if (mine != null && !top.Any(e => e.Me))
                you = Row(new BoardEntry { Rank = mine.Rank, Net = mine.Net ?? 0, Accuracy = mine.Accuracy ?? 0,
                                             Qualified = mine.Qualified ?? false, Me = true, Name = L.T("You", "आप") },
                          false, unit);

            // Column mode is what PassageBoardView uses. ExamBoard passes false and gets one
            // continuous list.
            if (columns)
            {
                // The first five and the rest, side by side: the board no longer reads
                // as one long list.
                var halves = new[] { top.Take(5).ToList(), top.Skip(5).ToList() }.Where(h => h.Count > 0).ToList();
                // With eight entries, ranks 1–5 go in the left column and 6–8 in the right. With
                // five or fewer, the empty half is filtered out, so only the left grid column is
                // filled.
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                for (int h = 0; h < halves.Count; h++)
                {
                    // The 12-pixel gap is split across the inner sides: right margin on the left
                    // column, left margin on the right column.
                    var col = new StackPanel { Margin = new Thickness(h == 0 ? 0 : 12, 0, h == 0 ? 12 : 0, 0) };
                    // The separator flag restarts at each column's first row, so neither column
                    // begins with a top border.
                    for (int i = 0; i < halves[h].Count; i++) col.Children.Add(Row(halves[h][i], i > 0, unit));
                    Grid.SetColumn(col, h);
                    grid.Children.Add(col);
                }
                stack.Children.Add(grid);
                // In column mode, your own row sits below both columns under a thick top rule
                // instead of after a dots marker.
                if (you != null) stack.Children.Add(new Border
                {
                    Margin = new Thickness(0, 8, 0, 0), Padding = new Thickness(0, 8, 0, 0),
                    BorderThickness = new Thickness(0, 2, 0, 0), BorderBrush = Ui.B("LineStrong"), Child = you,
                });
            }
            else
            {
                // Every row after the first gets a top border, so the rows read as a ruled list.
                for (int i = 0; i < top.Count; i++) stack.Children.Add(Row(top[i], i > 0, unit));
                if (you != null)
                {
                    // The vertical dots mark the skipped ranks between the last listed entry and
                    // your own row.
                    var dots = Ui.Text("⋮", 12, FontWeights.Black, "Muted");
                    dots.HorizontalAlignment = HorizontalAlignment.Center;
                    dots.Margin = new Thickness(0, 4, 0, 4);
                    stack.Children.Add(dots);
                    stack.Children.Add(you);
                }
            }
            return stack;
        }

        /// <summary>
        /// Three columns: a fixed 28-pixel rank cell, a star-sized name cell that takes the
        /// leftover width, and an auto-sized stats cell. The line flag adds the two-pixel top
        /// separator.
        /// </summary>
        private static UIElement Row(BoardEntry e, bool line, string unit)
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Rank: gold/silver/bronze crowns for the podium.
            string[] crownBrush = { "YellowDark", "Muted", "Orange" };
            // Ranks 1 to 3 index crownBrush at Rank − 1, so rank 2 gets the second brush. Any
            // other rank, including 0 or negative values, falls through to plain text.
            var rank = e.Rank >= 1 && e.Rank <= 3
                ? P.Icon("♛", 18, crownBrush[e.Rank - 1])
                : Ui.Text(e.Rank.ToString(), 14, FontWeights.Black, "Muted");
            rank.HorizontalAlignment = HorizontalAlignment.Center;
            rank.VerticalAlignment = VerticalAlignment.Center;
            // The tooltip keeps the numeric rank readable when a crown replaces the number.
            rank.ToolTip = "#" + e.Rank;
            grid.Children.Add(rank);

            // Name — click opens their profile on the website.
            var nameLine = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center,
                                            Margin = new Thickness(12, 0, 12, 0) };
            // An empty or null name is shown as the localized "Guest" in the muted brush, and it
            // gets no profile link.
            var name = T(string.IsNullOrEmpty(e.Name) ? L.T("Guest", "गेस्ट") : e.Name, 15, FontWeights.ExtraBold,
                         string.IsNullOrEmpty(e.Name) ? "Muted" : "InkStrong");
            // No wrapping plus ellipsis trimming keeps long names on one line inside the star
            // column.
            name.TextWrapping = TextWrapping.NoWrap;
            name.TextTrimming = TextTrimming.CharacterEllipsis;
            // The name becomes clickable only when the entry carries a user handle.
            if (!string.IsNullOrEmpty(e.User))
            {
                name.Cursor = Cursors.Hand;
                name.ToolTip = L.T("Opens the profile on garsaria.com", "garsaria.com पर प्रोफ़ाइल खुलेगी");
                // Copying the handle to a local makes the click lambda hold that string rather
                // than the whole entry.
                var user = e.User;
                // The handle is URL-escaped into the path, so "a b" opens Site + "/u/a%20b".
                name.MouseLeftButtonUp += (_, __) => Browse(Site + "/u/" + Uri.EscapeDataString(user));
                // On hover the name turns blue; on leave it is reset to InkStrong, the colour used
                // for named entries.
                name.MouseEnter += (_, __) => name.Foreground = Ui.B("Blue");
                name.MouseLeave += (_, __) => name.Foreground = Ui.B("InkStrong");
            }
            nameLine.Children.Add(name);
            // Your own entry gets an uppercase "You" pill beside the name, with white text on
            // blue.
            if (e.Me)
                nameLine.Children.Add(new Border
                {
                    Background = Ui.B("Blue"), CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(6, 1, 6, 1), Margin = new Thickness(8, 0, 0, 0),
                    Child = T(L.T("You", "आप").ToUpperInvariant(), 10, FontWeights.Black, "Muted").Also(t => t.Foreground = Brushes.White),
                    VerticalAlignment = VerticalAlignment.Center,
                });
            // The name panel goes in the star column, between the rank and the stats.
            Grid.SetColumn(nameLine, 1);
            grid.Children.Add(nameLine);

            // Net speed and accuracy.
            var stats = new StackPanel { HorizontalAlignment = HorizontalAlignment.Right };
            var netLine = new TextBlock { HorizontalAlignment = HorizontalAlignment.Right };
            // Net is always shown with two decimals, for example 48.5 becomes "48.50", followed by
            // the unit in a smaller muted run.
            netLine.Inlines.Add(new Run(F(e.Net, "0.00")) { FontSize = 15, FontWeight = FontWeights.Black, Foreground = Ui.B("InkStrong") });
            netLine.Inlines.Add(new Run(" " + unit) { FontSize = 12, FontWeight = FontWeights.Bold, Foreground = Ui.B("Muted") });
            stats.Children.Add(netLine);
            var pctLine = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            pctLine.Children.Add(Ui.Text(F(e.Accuracy, "0.0") + "%", 12, FontWeights.Bold, "Muted"));
            // A green check or red cross follows the accuracy, depending on Qualified, with a
            // matching tooltip.
            var tick = Ui.Text(e.Qualified ? " ✓" : " ✕", 12, FontWeights.Black, e.Qualified ? "GreenDark" : "Red");
            tick.ToolTip = e.Qualified ? L.T("Qualified", "पास") : L.T("Not qualified", "पास नहीं");
            pctLine.Children.Add(tick);
            stats.Children.Add(pctLine);
            Grid.SetColumn(stats, 2);
            grid.Children.Add(stats);

            // Your own row gets the soft blue background and rounded corners. Other rows stay
            // transparent and square.
            return new Border
            {
                Padding = new Thickness(8, 10, 8, 10), Child = grid,
                Background = e.Me ? Ui.B("BlueSoft") : Brushes.Transparent,
                CornerRadius = new CornerRadius(e.Me ? 12 : 0),
                BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(0, line ? 2 : 0, 0, 0),
            };
        }

        // The pill toggle for day / month / all-time.
        public static UIElement Tabs(IEnumerable<(string id, string label)> items, string current, Action<string> pick)
        {
            // Pills sit side by side inside one rounded outline.
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (var (id, label) in items)
            {
                // The selected state is fixed when the control is built. Selecting another period
                // makes the caller rebuild the tabs.
                bool on = current == id;
                var text = T(label.ToUpperInvariant(), 12, FontWeights.Black, "Muted");
                // The selected pill gets white text on a blue fill. The others stay muted on a
                // transparent background.
                if (on) text.Foreground = Brushes.White;
                var pill = new Border
                {
                    CornerRadius = new CornerRadius(8), Padding = new Thickness(12, 6, 12, 6),
                    Background = on ? Ui.B("Blue") : Brushes.Transparent, Child = text, Cursor = Cursors.Hand,
                };
                // Clicking the pill that is already selected does nothing, so the current board is
                // never reloaded by mistake.
                pill.MouseLeftButtonUp += (_, __) => { if (!on) pick(id); };
                row.Children.Add(pill);
            }
            return new Border
            {
                CornerRadius = new CornerRadius(12), BorderThickness = new Thickness(2),
                BorderBrush = Ui.B("Line"), Padding = new Thickness(2), Child = row,
                VerticalAlignment = VerticalAlignment.Center,
            };
        }

        /// <summary>
        /// Used for the trophy titles on both boards. The text is spaced eight pixels right of the
        /// icon and shares its size.
        /// </summary>
        public static UIElement Heading(string icon, string iconBrush, string text, double size = 20)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            row.Children.Add(P.Icon(icon, size, iconBrush));
            row.Children.Add(P.M(T(text, size, FontWeights.Black, "InkStrong"), 8, 0, 0, 0));
            return row;
        }

        /// <summary>
        /// Bordered message box used when a period has no results.
        /// </summary>
        public static Border Empty(string text) => new Border
        {
            CornerRadius = new CornerRadius(16), BorderThickness = new Thickness(2), BorderBrush = Ui.B("LineStrong"),
            Padding = new Thickness(16), Child = T(text, 14, FontWeights.Bold, "Muted"),
        };

        /// <summary>
        /// Grey placeholder shown while a board is loading.
        /// </summary>
        private static Border Skeleton(double h) => new Border
        {
            Height = h, CornerRadius = new CornerRadius(16), Background = Ui.B("Surface2"),
        };

        /// <summary>
        /// Builds a wrapped line made of a "Sign in" hyperlink followed by the explanation about
        /// showing your name instead of "Guest".
        /// </summary>
        private static UIElement SignInLine(string next)
        {
            var p = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap, FontSize = 12, FontWeight = FontWeights.Bold,
                Foreground = Ui.B("Muted"), FontFamily = Ui.F("Hindi"), Margin = new Thickness(0, 12, 0, 0),
            };
            // The link path is URL-escaped into the login URL's next parameter. For example,
            // "/exams/ssc" becomes "next=%2Fexams%2Fssc".
            var link = new Hyperlink(new Run(L.T("Sign in", "साइन इन करें"))) { Foreground = Ui.B("Blue") };
            link.Click += (_, __) => Browse(Site + "/login?next=" + Uri.EscapeDataString(next));
            p.Inlines.Add(link);
            p.Inlines.Add(" " + L.T("to show your name instead of “Guest”.",
                                    "ताकि “गेस्ट” की जगह आपका नाम दिखे।"));
            return p;
        }

        /// <summary>Top of a static exam page. Period + variant tabs over the all-attempts
        /// board. The first board load waits until the page is shown.</summary>
        public static UIElement ExamBoard(Exam exam)
        {
            // The first variant is the default. An exam with no variants gets "", and Show then
            // never draws the card.
            string variant = exam.Variants.FirstOrDefault()?.Id ?? "";
            // The board opens on the monthly period.
            string period = "month";
            // board holds the last result accepted by Load. loading is true until the first
            // accepted response, and again during each reload.
            Board board = null;
            bool loading = true;
            // Request counter. Load increments it, and only the response whose number still
            // matches is kept. Check also uses it to tell whether any load has started.
            int ask = 0;

            // The host stays in place while Show replaces its Content each time state changes.
            var host = new ContentControl();
            // Rebuilds the whole card from the captured period, variant, board and loading values.
            // There is no partial update.
            void Show()
            {
                // The card is drawn while loading or once a board exists. If a load finishes with
                // a null board, or there is no variant, the card is cleared.
                if ((loading || board != null) && variant != "")
                {
                    var card = new StackPanel();
                    var header = new DockPanel();
                    // Picking a period stores it and reloads. Tabs only calls back for a period
                    // that is not already selected.
                    var tabs = Tabs(Periods.Select(p => (id: p.id, label: L.T(p.en, p.hi))), period,
                                    id => { period = id; Load(); });
                    // The tabs are docked right before the heading is added, so the heading fills
                    // the rest of the header.
                    DockPanel.SetDock(tabs, Dock.Right);
                    header.Children.Add(tabs);
                    header.Children.Add(Heading("🏆", "YellowDark", L.T(exam.ShortName + " leaderboard", exam.ShortName + " लीडरबोर्ड")));
                    card.Children.Add(header);
                    // The variant chips appear only when there is a choice to make.
                    if (exam.Variants.Count > 1)
                    {
                        var pick = new WrapPanel { Margin = new Thickness(0, 12, 0, 0) };
                        foreach (var v in exam.Variants)
                        {
                            bool on = v.Id == variant;
                            var chip = Ui.Chip(v.Label, on ? "Blue" : "Muted", on ? "BlueSoft" : null, on ? "Blue" : "Line");
                            chip.Margin = new Thickness(0, 0, 8, 8);
                            chip.Cursor = Cursors.Hand;
                            // A per-iteration copy of the id, captured by the click handler.
                            var id = v.Id;
                            // Clicking the chip for the current variant is ignored, so no request
                            // is sent.
                            chip.MouseLeftButtonUp += (_, __) => { if (variant != id) { variant = id; Load(); } };
                            pick.Children.Add(chip);
                        }
                        card.Children.Add(pick);
                    }
                    var peopleLine = L.T("Each person's best test on the exam's own rules.",
                                         "परीक्षा के अपने नियमों पर हर व्यक्ति का सबसे अच्छा टेस्ट।");
                    // The count sentence is added only after a board with at least one person has
                    // loaded.
                    if (board != null && board.People > 0)
                    {
                        var p = Periods.First(x => x.id == period);
                        // The English period wording comes from the lowercased label, except the
                        // all-time period, which reads "so far". With People = 1 on "day", the
                        // text reads "1 person took it today."
                        peopleLine += " " + L.T($"{board.People} {(board.People == 1 ? "person" : "people")} took it {(p.id == "all" ? "so far" : p.en.ToLowerInvariant())}.",
                                                $"{p.hi} {board.People} लोगों ने यह टेस्ट दिया।");
                    }
                    card.Children.Add(P.M(T(peopleLine, 14, FontWeights.SemiBold, "Muted"), 0, 8, 0, 0));
                    // The skeleton shows while loading. Once loading is false, board is non-null
                    // (the enclosing condition ensures it), so board.Top is safe to read.
                    UIElement rows = loading ? (UIElement)Skeleton(192)
                                 : board.Top.Count == 0
                                   ? Empty(L.T("No tests yet in this period. Take one and be the first on the board.",
                                               "इस समय में अभी कोई टेस्ट नहीं। एक टेस्ट दें और बोर्ड पर पहले नंबर पर आएँ।"))
                                   : List(board.Top, board.Mine, false, "wpm");
                    card.Children.Add(new Border { Margin = new Thickness(0, 12, 0, 0), Child = rows });
                    // The sign-in hint appears only under a non-empty list.
                    if (!loading && board.Top.Count > 0) card.Children.Add(SignInLine("/exams/" + exam.Slug));
                    host.Content = Ui.Card(card, new Thickness(20)).Also(c => c.Margin = new Thickness(0, 24, 0, 0));
                }
                else host.Content = null;
            }
            // async void because it is fired from UI handlers and nothing awaits it. Each call
            // shows the skeleton first, then the result.
            async void Load()
            {
                // Taking a new number marks every earlier request as stale.
                int me = ++ask;
                loading = true;
                Show();
                var b = await Services.Api.ExamBoard(exam.Slug, variant, period, Store.ClientId);
                // A slower earlier response, for example for the previous period, is dropped so it
                // cannot overwrite the board for the current selection.
                if (me != ask) return;
                board = b;
                loading = false;
                Show();
            }
            // Loaded can fire more than once as the page enters and leaves the visual tree.
            // Loading only while ask is still 0 means just the first Loaded starts a fetch.
            void Check()
            {
                // Later loads come only from the tab and chip handlers.
                if (ask == 0) Load();
            }
            host.Loaded += (_, __) => Check();
            // The initial Show draws the skeleton at once, because loading starts true.
            Show();
            return host;
        }

        /// <summary>
        /// The caller's own result, used for the comparison table and charts. Its fields are public
        /// and filled by the caller.
        /// </summary>
        public sealed class Score
        {
            public double Net, Gross, Accuracy, Full, Half, Backspaces;
            public bool Qualified;
        }

        /// <summary>This passage's own board. A retake doesn't change your rank: your
        /// first attempt is the one ranked. `unranked` marks an attempt made on your own
        /// rules: it is not ranked, and the page says so.</summary>
        public static UIElement PassageBoard(string examSlug, string variantId, string passageId, Score score, bool unranked)
        {
            // Starts with a 192-pixel grey placeholder that holds the space until the board
            // arrives.
            var host = new ContentControl { Content = new Border { Height = 192, CornerRadius = new CornerRadius(24), Background = Ui.B("Surface2"), Margin = new Thickness(0, 24, 0, 0) } };
            // Guards against a second request when Loaded fires again.
            bool asked = false;
            host.Loaded += async (_, __) =>
            {
                if (asked) return;
                asked = true;
                // An unranked attempt sends no net, accuracy or qualified values, only the
                // identifiers.
                var board = unranked
                    ? await Services.Api.PassageBoard(passageId, examSlug, variantId, Store.ClientId, null, null, false)
                    : await Services.Api.PassageBoard(passageId, examSlug, variantId, Store.ClientId,
                                                     score.Net, score.Accuracy, score.Qualified);
                // With no board, or a board with no people and no position for you, the
                // placeholder is removed and nothing is shown.
                if (board == null || (board.People == 0 && board.You == null)) { host.Content = null; return; }
                host.Content = PassageBoardView(board, score, unranked, examSlug);
            };
            return host;
        }

        /// <summary>
        /// Combines the server's view of you (Mine for a ranked record, You for where this score
        /// would stand) with the local score to choose the notes, tiles and charts.
        /// </summary>
        private static UIElement PassageBoardView(Board board, Score score, bool unranked, string examSlug)
        {
            var mine = board.Mine;
            // A stored rank whose net or accuracy differs from this score by more than 0.005 means
            // this attempt is a retake. For example, Mine.Net 45.20 against a score of 48.00
            // counts as a retake.
            bool retake = mine != null && !unranked &&
                (Math.Abs((mine.Net ?? 0) - score.Net) > 0.005 || Math.Abs((mine.Accuracy ?? 0) - score.Accuracy) > 0.005);
            // Unranked attempts show no rank. Otherwise the stored first attempt is used when it
            // matches this score. For a retake, or when there is no stored rank, the server's
            // hypothetical position is used.
            var you = unranked ? null : (mine != null && !retake ? mine : board.You);
            var stats = board.Stats;
            var leader = board.Top.FirstOrDefault();
            // Speeds above the held line wait for a check before they are ranked.
            bool awaiting = !unranked && mine == null && score.Net > board.HeldAbove;

            var card = new StackPanel();
            card.Children.Add(Heading("🏆", "YellowDark", L.T("How you compare on this passage", "इस पैसेज पर आप कहाँ हैं")));
            card.Children.Add(P.M(T(L.T("Everyone who typed this passage on the exam's own rules. Each person's first attempt is the one ranked.",
                                        "परीक्षा के अपने नियमों पर यह पैसेज टाइप करने वाले सभी लोग। हर व्यक्ति का पहला प्रयास ही रैंक होता है।"),
                                 14, FontWeights.SemiBold, "Muted"), 0, 4, 0, 0));
            // At most one of these two notes shows. The held-line note below can appear in
            // addition.
            if (unranked)
                card.Children.Add(NoteBox(L.T("This attempt used your own time or rules, so it is not ranked. Here is how others did on the exam's rules.",
                                              "इस प्रयास में आपका अपना समय या नियम थे, इसलिए इसकी रैंक नहीं बनती। परीक्षा के नियमों पर दूसरों का प्रदर्शन नीचे है।"), "YellowSoft"));
            else if (mine == null)
                card.Children.Add(NoteBox(L.T("The Windows app doesn't send results yet, so this attempt is not on the board. Here is where it would stand.",
                                              "Windows ऐप अभी रिज़ल्ट नहीं भेजता, इसलिए यह प्रयास बोर्ड पर नहीं है। यह होता तो यहाँ होता।"), "BlueSoft"));
            if (awaiting)
                card.Children.Add(NoteBox("🛡  " + L.T($"Speeds above {F(board.HeldAbove, "0.##")} wpm are checked by our team before they go on the leaderboard. Your result is saved; this only affects the ranking.",
                                                      $"{F(board.HeldAbove, "0.##")} wpm से ज़्यादा स्पीड लीडरबोर्ड पर आने से पहले हमारी टीम जाँचती है। आपका रिज़ल्ट सेव है; इसका असर सिर्फ़ रैंकिंग पर है।"), "BlueSoft"));

            if (you != null)
            {
                // The negative right margin cancels the 12-pixel right margin each Box carries, so
                // the last tile lines up with the card edge.
                var grid = new UniformGrid { Columns = 3, Margin = new Thickness(0, 20, -12, 0) };
                grid.Children.Add(RankBadge(you));
                // The leader comparison is skipped when the top list is empty. The three-column
                // grid then holds two items.
                if (leader != null) grid.Children.Add(VsLeader(score, leader, you.Rank == 1));
                grid.Children.Add(NextTarget(you.Rank, score, board.Top));
                card.Children.Add(grid);
            }
            // For a retake, this line contrasts the stored first-attempt rank with the position
            // the retake would have had.
            if (retake && board.You != null)
                card.Children.Add(P.M(T(L.T($"Your first attempt is the one ranked: #{mine.Rank} at {F(mine.Net ?? 0)} wpm. This retake would be #{board.You.Rank}.",
                                             $"रैंक आपके पहले प्रयास की है: #{mine.Rank}, {F(mine.Net ?? 0)} wpm पर। यह दोबारा वाला प्रयास #{board.You.Rank} पर होता।"),
                                      14, FontWeights.Bold, "Ink"), 0, 16, 0, 0));

            if (stats != null)
            {
                var grid = new UniformGrid { Columns = 4, Margin = new Thickness(0, 20, -12, 0) };
                // The percentage is only shown with more than one person. Rank 3 of 40 gives (40 −
                // 3) × 100 / 40 = 92.5, which rounds away from zero to 93%.
                if (you != null && you.Of > 1)
                    grid.Children.Add(Tile("📊", L.T("Better than", "इनसे बेहतर"),
                        $"{Math.Round((double)(you.Of - you.Rank) * 100 / you.Of, MidpointRounding.AwayFromZero)}%",
                        L.T("of everyone", "सभी में से")));
                grid.Children.Add(Tile("🛡", L.T("Qualified", "पास हुए"),
                    $"{Math.Round(stats.QualifiedPct, MidpointRounding.AwayFromZero)}%", L.T("of everyone", "सभी में से")));
                grid.Children.Add(Tile("⏱", L.T("Average", "औसत"), F(stats.AvgNet, "0.0"), L.T("net wpm", "नेट wpm")));
                grid.Children.Add(Tile("⚑", L.T("Median", "मीडियन"), F(stats.MedianNet, "0.0"), L.T("net wpm (middle person)", "नेट wpm (बीच वाला व्यक्ति)")));
                card.Children.Add(grid);

                // The charts use the same negative-margin method with a 20-pixel gutter. An
                // unranked score is left out of both the table and the histogram.
                var charts = new UniformGrid { Columns = 2, Margin = new Thickness(0, 20, -20, 0) };
                charts.Children.Add(new Border { Margin = new Thickness(0, 0, 20, 0), Child = Compare(unranked ? null : score, stats.Topper, stats.Average) });
                charts.Children.Add(new Border { Margin = new Thickness(0, 0, 20, 0),
                    Child = SpeedChart(stats.Hist, unranked ? null : (double?)score.Net, stats.AvgNet, stats.MedianNet) });
                card.Children.Add(charts);
            }

            card.Children.Add(P.M(T(L.T("Top 10 on this passage", "इस पैसेज के टॉप 10").ToUpperInvariant(), 13, FontWeights.Black, "Muted"), 0, 20, 0, 8));
            // Column mode. For unranked attempts no "you" row is added under the top ten.
            card.Children.Add(List(board.Top, unranked ? null : mine, true));
            card.Children.Add(SignInLine("/exams/" + examSlug));
            var frame = Ui.Card(card, new Thickness(24));
            frame.Margin = new Thickness(0, 24, 0, 0);
            return frame;
        }

        /// <summary>
        /// Tinted note strip. bg names the brush key, for example YellowSoft for unranked attempts.
        /// </summary>
        private static UIElement NoteBox(string text, string bg) => new Border
        {
            Margin = new Thickness(0, 16, 0, 0), Padding = new Thickness(12, 8, 12, 8), CornerRadius = new CornerRadius(12),
            Background = Ui.B(bg), Child = T(text, 14, FontWeights.Bold, "Ink"),
        };

        // A result panel: two-pixel border, rounded padded corners.
        private static Border Box(UIElement child, string line = "Line", string bg = null) => new Border
        {
            CornerRadius = new CornerRadius(16), BorderThickness = new Thickness(2), BorderBrush = Ui.B(line),
            Background = bg == null ? Brushes.Transparent : Ui.B(bg), Padding = new Thickness(16),
            Margin = new Thickness(0, 0, 12, 12), Child = child,
        };

        /// <summary>
        /// Small uppercase muted label placed above a tile's value.
        /// </summary>
        private static UIElement Eyebrow(string text) => T(text.ToUpperInvariant(), 11, FontWeights.Black, "Muted");

        // A gold crown for #1, a blue star otherwise, beside the rank as #n of the field.
        private static UIElement RankBadge(BoardRank rank)
        {
            // Rank 1 switches the badge, border and background to the yellow set. Every other rank
            // uses blue.
            bool top = rank.Rank == 1;
            var row = new DockPanel();
            var badge = new Border
            {
                Width = 64, Height = 64, CornerRadius = new CornerRadius(32),
                Background = Ui.B(top ? "YellowDark" : "Blue"), Margin = new Thickness(0, 0, 16, 0),
                Child = Ui.Text(top ? "♛" : "★", 28, FontWeights.Black, "Muted").Also(t =>
                {
                    t.Foreground = Brushes.White;
                    // The symbol font is set so the crown and star glyphs render inside the round
                    // badge.
                    t.FontFamily = new FontFamily("Segoe UI Symbol");
                    t.HorizontalAlignment = HorizontalAlignment.Center;
                    t.VerticalAlignment = VerticalAlignment.Center;
                }),
            };
            DockPanel.SetDock(badge, Dock.Left);
            row.Children.Add(badge);

            var names = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            names.Children.Add(Eyebrow(L.T("Your rank", "आपकी रैंक")));
            var rankLine = new TextBlock();
            rankLine.Inlines.Add(new Run("#" + rank.Rank) { FontSize = 24, FontWeight = FontWeights.Black, Foreground = Ui.B("InkStrong") });
            // English reads "#3 of 40"; the Hindi form uses a slash.
            rankLine.Inlines.Add(new Run(" " + L.T($"of {rank.Of}", $"/ {rank.Of}")) { FontSize = 16, FontWeight = FontWeights.Bold, Foreground = Ui.B("Muted"), FontFamily = Ui.F("Hindi") });
            names.Children.Add(rankLine);
            names.Children.Add(T(top ? L.T("Top of this passage!", "इस पैसेज पर सबसे ऊपर!") : L.T("on this passage", "इस पैसेज पर"), 12, FontWeights.Bold, "Muted"));
            row.Children.Add(names);

            return Box(row, top ? "Yellow" : "Blue", top ? "YellowSoft" : "BlueSoft");
        }

        // A bar with the filled fraction in a rounded eight-pixel track.
        private static UIElement Bar(double frac, string brush)
        {
            var grid = new Grid { Height = 8, Margin = new Thickness(0, 4, 0, 0) };
            // Fill and remainder are star widths summing to 1, so frac 0.75 gives 0.75* and 0.25*.
            // Each is floored at 0.0001, so a fraction outside 0 to 1 still yields positive
            // widths.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Math.Max(0.0001, frac), GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Math.Max(0.0001, 1 - frac), GridUnitType.Star) });
            var track = new Border { CornerRadius = new CornerRadius(4), Background = Ui.B("Surface2") };
            // The track spans both columns. The coloured fill stays in column 0, so it covers only
            // the filled fraction.
            Grid.SetColumnSpan(track, 2);
            grid.Children.Add(track);
            grid.Children.Add(new Border { CornerRadius = new CornerRadius(4), Background = Ui.B(brush) });
            return grid;
        }

        // Your net speed and accuracy against #1, on one shared scale.
        private static UIElement VsLeader(Score you, BoardEntry leader, bool isLeader)
        {
            var panel = new StackPanel();
            panel.Children.Add(Eyebrow(isLeader ? L.T("You set the mark", "आपने पैमाना बनाया") : L.T("You vs #1", "आप बनाम #1")));

            foreach (var (label, mine, theirs, suffix) in new (string, double, double, string)[]
            {
                (L.T("Net speed", "नेट स्पीड"), you.Net, leader.Net, " wpm"),
                (L.T("Accuracy", "शुद्धता"), you.Accuracy, leader.Accuracy, "%"),
            })
            {
                // Each metric gets its own scale, set by the larger value and at least 1, so two
                // zeros cannot divide by zero. You at 40 and the leader at 50 draw bars of 0.8 and
                // 1.0.
                double max = Math.Max(Math.Max(mine, theirs), 1);
                var head = new DockPanel { Margin = new Thickness(0, 8, 0, 0) };
                var values = new TextBlock { FontSize = 12, FontWeight = FontWeights.Bold, Foreground = Ui.B("Muted") };
                values.Inlines.Add(new Run(F(mine, "0.0") + suffix) { FontWeight = FontWeights.Black, Foreground = Ui.B("InkStrong") });
                // Your value is shown in bold before the slash, and the leader's value after it.
                values.Inlines.Add(" / " + F(theirs, "0.0") + suffix);
                DockPanel.SetDock(values, Dock.Right);
                head.Children.Add(values);
                head.Children.Add(T(label, 12, FontWeights.Bold, "Muted"));
                panel.Children.Add(head);
                panel.Children.Add(Bar(mine / max, "Blue"));
                panel.Children.Add(Bar(theirs / max, "Yellow"));
            }

            var legend = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
            // The legend dots use the same blue and yellow as the bars above.
            foreach (var (brush, name) in new (string, string)[] { ("Blue", L.T("You", "आप")), ("Yellow", "#1") })
            {
                legend.Children.Add(new System.Windows.Shapes.Ellipse { Width = 8, Height = 8, Fill = Ui.B(brush), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) });
                legend.Children.Add(P.M(T(name, 11, FontWeights.Bold, "Muted"), 0, 0, 12, 0));
            }
            panel.Children.Add(legend);
            return Box(panel);
        }

        // What it takes to pass the person above you.
        private static UIElement NextTarget(int rank, Score you, List<BoardEntry> top)
        {
            // Takes the last entry in list order that ranks above you and is not flagged Me. With
            // the top list in rank order, that is the nearest person above.
            var above = top.LastOrDefault(e => e.Rank < rank && !e.Me);
            // "Beyond" means a gap of more than one rank, with the person above being the list's
            // last entry. For example, rank 14 with ten entries and the person above at rank 10
            // switches the wording to reaching the top ten.
            bool beyond = above != null && rank - above.Rank > 1 && above.Rank == top.Count;
            string text;
            // When nobody listed ranks above you, the "#1" message is shown as well.
            if (rank == 1 || above == null)
                text = L.T("You are #1. Hold the top spot: keep accuracy high on every test.",
                           "आप #1 हैं। हर टेस्ट में शुद्धता ऊँची रखकर पहला स्थान बनाए रखें।");
            else
            {
                double gap = above.Net - you.Net;
                // Gaps of 0.005 or less count as a tie. Otherwise the gap is shown with two
                // decimals, for example 52.30 − 50.10 gives "+2.20 wpm".
                text = gap > 0.005
                    ? (beyond ? L.T($"+{F(gap)} wpm net to reach the top 10.", $"टॉप 10 में आने के लिए +{F(gap)} wpm नेट।")
                              : L.T($"+{F(gap)} wpm net to pass #{above.Rank}.", $"#{above.Rank} से आगे निकलने के लिए +{F(gap)} wpm नेट।"))
                    : L.T($"Same speed as #{above.Rank}: fewer mistakes puts you ahead.",
                          $"#{above.Rank} जितनी स्पीड: कम गलतियाँ आपको आगे ले जाएँगी।");
            }
            var dock = new DockPanel();
            var badge = new Border
            {
                Width = 40, Height = 40, CornerRadius = new CornerRadius(12), Background = Ui.B("GreenSoft"),
                Margin = new Thickness(0, 0, 12, 0), VerticalAlignment = VerticalAlignment.Top,
                Child = P.Center(P.Icon("◎", 22, "GreenDark")),
            };
            DockPanel.SetDock(badge, Dock.Left);
            dock.Children.Add(badge);
            var lines = new StackPanel();
            lines.Children.Add(Eyebrow(L.T("Next target", "अगला लक्ष्य")));
            lines.Children.Add(P.M(T(text, 15, FontWeights.ExtraBold, "InkStrong"), 0, 2, 0, 0));
            // The retake reminder is added only when a person-above target was shown.
            if (rank > 1 && above != null)
                lines.Children.Add(P.M(T(L.T("Retakes don't change your rank: aim for it on your next new passage.",
                                             "दोबारा देने से रैंक नहीं बदलती: अगले नए पैसेज पर यही लक्ष्य रखें।"), 12, FontWeights.Bold, "Muted"), 0, 4, 0, 0));
            dock.Children.Add(lines);
            return Box(dock);
        }

        // A compact stat card.
        private static UIElement Tile(string icon, string label, string value, string sub)
        {
            // Icon and uppercase label on top, then a large value, then a small caption.
            var lines = new StackPanel();
            var head = new StackPanel { Orientation = Orientation.Horizontal };
            head.Children.Add(P.Icon(icon, 13, "Blue"));
            head.Children.Add(P.M((TextBlock)Eyebrow(label), 6, 0, 0, 0));
            lines.Children.Add(head);
            lines.Children.Add(P.M(Ui.Text(value, 24, FontWeights.Black, "InkStrong"), 0, 4, 0, 0));
            lines.Children.Add(T(sub, 12, FontWeights.Bold, "Muted"));
            // The Box padding is reduced to 12 so four tiles fit across one row.
            return Box(lines).Also(b => b.Padding = new Thickness(12));
        }

        // You against the topper and the average, side by side: a table with your own
        // row highlighted.
        private static UIElement Compare(Score you, BoardMetrics topper, BoardMetrics average)
        {
            var panel = new StackPanel();
            panel.Children.Add(P.M(T(L.T("You vs the topper", "आप बनाम टॉपर").ToUpperInvariant(), 13, FontWeights.Black, "Muted"), 0, 0, 0, 8));

            // Each row holds a label, the metrics, and whether it is your own highlighted row. Any
            // null source is simply left out.
            var rows = new List<(string, BoardMetrics, bool)>();
            if (you != null) rows.Add((L.T("You", "आप"), new BoardMetrics { Net = you.Net, Gross = you.Gross, Accuracy = you.Accuracy, Full = you.Full, Half = you.Half, Backspaces = you.Backspaces }, true));
            if (topper != null) rows.Add((L.T("Topper", "टॉपर"), topper, false));
            if (average != null) rows.Add((L.T("Average", "औसत"), average, false));
            // Each column pairs a header with a formatter. Counts go through Count, so whole
            // numbers show no decimals.
            var metrics = new (string label, Func<BoardMetrics, string> value)[]
            {
                (L.T("Net wpm", "नेट wpm"), m => F(m.Net)),
                (L.T("Accuracy", "शुद्धता"), m => F(m.Accuracy, "0.0") + "%"),
                (L.T("Full", "पूरी"), m => Count(m.Full)),
                (L.T("Half", "आधी"), m => Count(m.Half)),
                (L.T("Backspaces", "बैकस्पेस"), m => Count(m.Backspaces)),
            };

            var grid = new Grid();
            // Places one padded cell. The line flag adds the row's top separator.
            void Cell(UIElement el, int r, int c, string bg, bool line)
            {
                var b = new Border { Padding = new Thickness(12, 9, 12, 9), Child = el,
                    Background = bg == null ? Brushes.Transparent : Ui.B(bg), BorderBrush = Ui.B("Line"),
                    BorderThickness = new Thickness(0, line ? 2 : 0, 0, 0) };
                Grid.SetRow(b, r); Grid.SetColumn(b, c);
                grid.Children.Add(b);
            }
            // Column 0 holds the row labels, then one auto column per metric, then a star filler
            // column that takes the remaining width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            foreach (var _ in metrics) grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            // One header row plus one row per included source.
            for (int r = 0; r <= rows.Count; r++) grid.RowDefinitions.Add(new RowDefinition());
            Cell(new TextBlock(), 0, 0, "Surface2", false);
            // Filler cells continue each row's background across the spare width, so the header
            // and your highlighted row are tinted edge to edge.
            for (int r = 0; r <= rows.Count; r++) Cell(new TextBlock(), r, metrics.Length + 1, r == 0 ? "Surface2" : rows[r - 1].Item3 ? "BlueSoft" : null, r > 0);
            for (int c = 0; c < metrics.Length; c++) Cell(T(metrics[c].label.ToUpperInvariant(), 11, FontWeights.Black, "Muted"), 0, c + 1, "Surface2", false);
            for (int r = 0; r < rows.Count; r++)
            {
                string bg = rows[r].Item3 ? "BlueSoft" : null;
                Cell(T(rows[r].Item1, 14, FontWeights.Black, "InkStrong"), r + 1, 0, bg, true);
                for (int c = 0; c < metrics.Length; c++)
                    Cell(Ui.Text(metrics[c].value(rows[r].Item2), 14, FontWeights.Bold, "Ink"), r + 1, c + 1, bg, true);
            }
            // Clipping keeps the cell backgrounds inside the rounded corners.
            var frame = new Border
            {
                CornerRadius = new CornerRadius(16), BorderThickness = new Thickness(2), BorderBrush = Ui.B("Line"),
                ClipToBounds = true, Child = grid,
            };
            panel.Children.Add(frame);
            panel.Children.Add(P.M(T(L.T("Full and half are mistakes in words.", "पूरी और आधी: शब्दों में गलतियाँ।"), 12, FontWeights.Bold, "Muted"), 0, 8, 0, 0));
            return panel;
        }

        // Where everyone finished by net speed, with your bar marked.
        private static UIElement SpeedChart(List<HistBar> hist, double? you, double avg, double median)
        {
            var panel = new StackPanel();
            panel.Children.Add(T(L.T("Net speed of everyone", "सभी की नेट स्पीड").ToUpperInvariant(), 13, FontWeights.Black, "Muted"));
            // Average and median always appear. Your speed is appended only for a ranked attempt.
            string summary = L.T($"Average {F(avg)} · Median {F(median)} wpm", $"औसत {F(avg)} · मीडियन {F(median)} wpm");
            if (you != null) summary += " · " + L.T($"You {F(you.Value)}", $"आप {F(you.Value)}");
            panel.Children.Add(P.M(T(summary, 12, FontWeights.Bold, "Muted"), 0, 2, 0, 0));
            // With no histogram bars, only the heading and summary are returned.
            if (hist.Count == 0) return panel;

            // The tallest bar sets the scale. The floor of 1 avoids dividing by zero when every
            // count is 0.
            int most = Math.Max(1, hist.Max(h => h.Count));
            // Each bar covers From inclusive to To exclusive.
            int your = you == null ? -1 : hist.FindIndex(h => you.Value >= h.From && you.Value < h.To);
            // A speed at or past the last bar's From that matched no bucket is placed in the last
            // bar. A speed below the first From marks no bar.
            if (your < 0 && you != null && you.Value >= hist[hist.Count - 1].From) your = hist.Count - 1;

            var grid = new Grid { Height = 144, Margin = new Thickness(0, 28, 0, 0) };
            var labels = new Grid { Margin = new Thickness(0, 4, 0, 0) };
            for (int i = 0; i < hist.Count; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                labels.ColumnDefinitions.Add(new ColumnDefinition());
                var h = hist[i];
                bool on = i == your;
                // Heights scale to 144 pixels, so count 5 with a maximum of 20 gives 36. Non-empty
                // bars and your bar get at least 4 pixels; an empty bar that is not yours is 0.
                var height = Math.Max(h.Count > 0 || on ? 4 : 0, 144.0 * h.Count / most);
                var bar = new Border
                {
                    VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(1, 0, 1, 0),
                    CornerRadius = new CornerRadius(4, 4, 0, 0), Height = height,
                    Background = Ui.B(on ? "Blue" : "LineStrong"),
                    ToolTip = string.Format("{0}–{1} wpm: {2} {3}", F(h.From, "0"), F(h.To, "0"), h.Count, L.T(h.Count == 1 ? "person" : "people", "लोग")),
                };
                // Only the other bars react to hover, so your blue bar keeps its colour.
                if (!on)
                {
                    bar.MouseEnter += (_, __) => bar.Background = Ui.B("Muted");
                    bar.MouseLeave += (_, __) => bar.Background = Ui.B("LineStrong");
                }
                Grid.SetColumn(bar, i);
                grid.Children.Add(bar);
                // The tag is drawn only on your bar.
                if (on)
                {
                    // "You" above your bar.
                    var tag = new Border
                    {
                        Background = Ui.B("Blue"), CornerRadius = new CornerRadius(6),
                        Padding = new Thickness(6, 1, 6, 1),
                        VerticalAlignment = VerticalAlignment.Bottom, HorizontalAlignment = HorizontalAlignment.Center,
                        Child = T(L.T("You", "आप"), 10, FontWeights.Black, "Muted").Also(t => t.Foreground = Brushes.White),
                        Margin = new Thickness(-20, 0, -20, height + 4),
                    };
                    // The bottom margin of height + 4 lifts the tag four pixels above its bar. The
                    // negative side margins let it be wider than a narrow column, and the 28-pixel
                    // top margin of the grid leaves room above the tallest bar.
                    Grid.SetColumn(tag, i);
                    grid.Children.Add(tag);
                }
                // Only even-numbered bars get an axis label, their From value, to leave space
                // between labels.
                if (i % 2 == 0)
                {
                    var lab = Ui.Text(F(h.From, "0"), 11, FontWeights.Bold, "Muted");
                    Grid.SetColumn(lab, i);
                    labels.Children.Add(lab);
                }
            }
            // Clipping is turned off so the "You" tag can reach past the grid's column and top
            // edges.
            grid.ClipToBounds = false;
            panel.Children.Add(new Border { BorderThickness = new Thickness(0, 0, 0, 2), BorderBrush = Ui.B("LineStrong"), Child = grid });
            panel.Children.Add(labels);
            var axis = Ui.Text(L.T("net wpm", "नेट wpm"), 11, FontWeights.Bold, "Muted");
            axis.HorizontalAlignment = HorizontalAlignment.Right;
            panel.Children.Add(axis);
            return panel;
        }

        /// <summary>
        /// Whole values print without decimals and fractional ones with one, so 3 becomes "3" and
        /// 2.5 becomes "2.5".
        /// </summary>
        internal static string Count(double v) => F(v, v % 1 != 0 ? "0.0" : "0");
        /// <summary>
        /// The invariant culture always prints a "." decimal point, whatever the system locale.
        /// </summary>
        private static string F(double v, string fmt = "0.00") => v.ToString(fmt, CultureInfo.InvariantCulture);
        private static TextBlock T(string text, double size, FontWeight weight, string brush)
            => P.Hi(Ui.Text(text, size, weight, brush, true));

        /// <summary>
        /// Hands the URL to the shell so the default handler opens it. Any exception from starting
        /// it is swallowed, and the click does nothing.
        /// </summary>
        private static void Browse(string url)
        {
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); } catch { }
        }
    }

    /// <summary>
    /// Holds the Also helper used throughout the board views.
    /// </summary>
    internal static class Extensions
    {
        /// <summary>
        /// Runs f on x and returns the same x, so a property can be set inside an object
        /// initializer or an expression.
        /// </summary>
        public static T Also<T>(this T x, Action<T> f) { f(x); return x; }
    }
}
