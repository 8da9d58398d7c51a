/*
 * Shows a local history screen with two tabs: typing tests from Store.History() and game rounds
 * from Store.GameRuns(). Each Render() clears the shared column _col and rebuilds the whole view
 * from the view-state fields: tab, exam filter, search text, page, progress series, range, hovered
 * day and clear confirmation. Every click, hover and search tick changes those fields and then
 * calls Render() again, so no control is patched in place except the reused search box. The tests
 * tab also hands rows off to the analysis screen, which is reached through OpenAnalysis and
 * PracticeExam, and to retakes through Retake.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using GT.Core.Models;
using GT.Core.Typing;
using GT.Core.Scoring;
using GT.Core.Text;
using GT.Core.Games;

namespace GT.Windows.Views
{
    public class HistoryView : UserControl
    {
        /// <summary>
        /// DayLabel, Time, DayLine and the chart dates all format through India, so dates change
        /// language with L.Hi. Neither culture is the machine's own culture.
        /// </summary>
        static readonly CultureInfo EnIn = new CultureInfo("en-IN");
        static readonly CultureInfo HiIn = new CultureInfo("hi-IN");
        /// <summary>
        /// Reads L.Hi on every access, so a language switch takes effect at the next Render without
        /// rebuilding any field.
        /// </summary>
        static CultureInfo India => L.Hi ? HiIn : EnIn;
        /// <summary>
        /// Rows per page in both tables. Pager and the Skip/Take slicing in Render and RenderGames
        /// depend on the same value.
        /// </summary>
        const int PageSize = 25;
        // One chart per language, plus one per (game, level) for games.
        class Series
        {
            /// <summary>
            /// Id is the key that _series remembers across renders. Tests use the language, such as
            /// "english"; games use "game:key", such as "atoz:&lt;mode&gt;". Label is the text on
            /// the picker pill.
            /// </summary>
            public string Id, Label;
            /// <summary>
            /// LowerWins flips the progress view into time mode, with seconds, two decimals and
            /// "slower/faster" wording. Pts switches the units and labels to points. When neither
            /// is set, the values are wpm.
            /// </summary>
            public bool LowerWins, Pts;
            public List<TrendPoint> Points = new List<TrendPoint>();
        }

        /// <summary>
        /// Either "tests" or "games". The constructor and ChangeTab are the only places that change
        /// it.
        /// </summary>
        string _tab = "tests";
        /// <summary>
        /// The exam filter. An empty string means "All". Otherwise it holds an ExamSlug that must
        /// match rows exactly.
        /// </summary>
        string _exam = "";
        /// <summary>
        /// The raw text of the search box, updated on every keystroke. The table filters by _q,
        /// which only catches up with this value when _searchWait ticks.
        /// </summary>
        string _query = "";
        string _q = "";
        List<Exam> _exams = new List<Exam>();
        /// <summary>
        /// A zero-based page index. Render and RenderGames clamp it against the current page count
        /// before slicing, so a stale value left over from a bigger list is safe.
        /// </summary>
        int _page;
        /// <summary>
        /// Both tabs share this flag, which makes the first click on Clear ask for confirmation.
        /// ChangeTab resets it, so a pending confirmation never carries over to the other tab's
        /// data.
        /// </summary>
        bool _confirmClear;
        /// <summary>
        /// Each Render empties and refills this column. It is the only child of the scroll viewer
        /// that becomes Content.
        /// </summary>
        readonly StackPanel _col = Ui.Column(1152);
        /// <summary>
        /// Debounces search. Every keystroke restarts it, so the table is filtered only after 300
        /// ms without typing.
        /// </summary>
        readonly DispatcherTimer _searchWait =
            new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
        /// <summary>
        /// Created once and reused across renders so typing keeps its focus and caret. The hint
        /// label, by contrast, is rebuilt every time.
        /// </summary>
        TextBox _search;
        TextBlock _searchHint;
        // The progress-over-time charts, one series per language.
        string _series;
        /// <summary>
        /// When null, Progress chooses the range and the selected day itself. Picking a range or a
        /// series resets _day to null, so the selection falls back to the latest day with data.
        /// </summary>
        int? _range, _day;

        public HistoryView(string tab = null)
        {
            // Any value other than "games", null included, leaves the default "tests" tab.
            if (tab == "games") _tab = "games";
            Content = Ui.Scroll(_col);
            // The debounce tick commits the trimmed query and returns to page 0, because the
            // filtered row count may have shrunk below the current page.
            _searchWait.Tick += (s, e) =>
            {
                _searchWait.Stop();
                _q = _query.Trim();
                _page = 0;
                Render();
            };
            // The first render uses an empty exam list. Exam pills and rows then fall back to the
            // stored ExamName until the fetch below completes.
            Render();
            Loaded += async (s, e) =>
            {
                // A failed fetch is swallowed and the empty list kept. The view still renders,
                // using stored names, and OpenAnalysis and Retake fetch exams again on their own.
                try { _exams = await Services.Api.Exams(); } catch (Exception) { }
                Render();
            };
        }

        Exam ExamOf(string slug) => _exams.FirstOrDefault(x => x.Slug == slug);

        /// <summary>
        /// Parses the stored date with the invariant culture and round-trip kind, then converts it
        /// to local time. An unparsable date becomes DateTime.MinValue, which falls before any
        /// Trends.Since cut-off, so the entry is left out of the charts but still listed.
        /// </summary>
        public static DateTime When(HistoryEntry h) =>
            DateTime.TryParse(h.Date, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind,
                out var d) ? d.ToLocalTime() : DateTime.MinValue;

        /// <summary>
        /// Uses the exam variant's label when the exam is loaded and the variant id matches.
        /// Otherwise it falls back to the entry's language name with "en" passed to
        /// Labels.Language.
        /// </summary>
        static string VariantLabel(HistoryEntry h, Exam e) =>
            e?.Variants.FirstOrDefault(v => v.Id == h.VariantId)?.Label ??
            Labels.Language(h.Language, "en");

        static string DayLabel(DateTime d)
        {
            // Compares calendar dates, not times, so 11 pm yesterday against 1 am today is 1 day.
            // A future date gives a negative count and falls through to the full date.
            int days = (int)Math.Round((DateTime.Now.Date - d.Date).TotalDays);
            if (days == 0) return L.T("Today", "आज");
            if (days == 1) return L.T("Yesterday", "कल");
            return d.ToString("d MMM yyyy", India);
        }
        static string Time(DateTime d) =>
            d.ToString("hh:mm tt", India).ToLowerInvariant();

        /// <summary>
        /// A rounded toggle used for tabs, exam filters, ranges and series. `on` only chooses
        /// colours, and clicks run `click` on mouse-up. The optional count is appended in muted
        /// text, as in "All 12".
        /// </summary>
        static Border Pill(string text, bool on, Action click, string count = null)
        {
            var tb = new TextBlock { FontSize = 14, FontWeight = FontWeights.Bold, Foreground = Ui.B(on ? "PrimaryDark" : "Ink") };
            tb.Inlines.Add(new Run(text));
            if (count != null) tb.Inlines.Add(new Run(" " + count) { Foreground = Ui.B("Muted") });
            var pill = new Border
            {
                CornerRadius = new CornerRadius(999),
                BorderThickness = new Thickness(2),
                BorderBrush = Ui.B(on ? "Primary" : "Line"),
                Background = on ? Ui.B("PrimarySoft") : Brushes.White,
                Padding = new Thickness(12, 6, 12, 6),
                Margin = new Thickness(0, 0, 8, 8),
                Cursor = Cursors.Hand,
                Child = tb
            };
            pill.MouseLeftButtonUp += (s, e) => click();
            return pill;
        }

        void Render()
        {
            // Rebuilding from scratch means every element is fresh on each call. Handlers attached
            // below capture locals such as slug per iteration, not shared loop state.
            _col.Children.Clear();
            _col.Children.Add(Ui.H1(L.T("Your typing history", "आपका टाइपिंग इतिहास")));
            var lead = Ui.Lead(_tab == "games"
                ? L.T("Every game round you played, newest first.",
                    "आपके खेले सभी गेम राउंड, नए पहले।")
                : L.T("Every test you took, newest first. The detailed analysis is kept for your " +
                    "last 5 tests. Older ones keep their scores.",
                    "आपके सभी टेस्ट, नए पहले। पूरा विश्लेषण आपके पिछले 5 टेस्ट के लिए रहता है। पुराने टेस्ट के सिर्फ़ स्कोर रहते हैं।"));
            lead.Margin = new Thickness(0, 8, 0, 0);
            lead.MaxWidth = 680;
            lead.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            _col.Children.Add(lead);

            var banner = new DockPanel();
            var img = Ui.Pingu("blanket", 56);
            img.Margin = new Thickness(0, 0, 16, 0);
            banner.Children.Add(img);
            var note = Ui.Text(
                L.T("Saved on this computer only. Sign in to keep your history on every device (sign-in is coming to the app).",
                    "सिर्फ़ इस कंप्यूटर में सेव है। हर डिवाइस पर इतिहास रखने के लिए साइन इन करें (साइन इन जल्द ही ऐप में आ रहा है)।"),
                14, FontWeights.SemiBold, "Muted", true);
            note.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            banner.Children.Add(note);
            var card = Ui.Card(banner, new Thickness(20));
            card.Margin = new Thickness(0, 24, 0, 0);
            _col.Children.Add(card);

            var tabs = new WrapPanel { Margin = new Thickness(0, 24, 0, 0) };
            tabs.Children.Add(Pill("📋  " + L.T("Typing tests", "टाइपिंग टेस्ट"),
                _tab == "tests", () => ChangeTab("tests")));
            tabs.Children.Add(Pill("🎮  " + L.T("Games", "गेम्स"),
                _tab == "games", () => ChangeTab("games")));
            _col.Children.Add(tabs);

            // The games tab shares the heading, banner and tab pills above, then hands the rest of
            // the page to RenderGames.
            if (_tab == "games") { RenderGames(); return; }

            var history = Store.History();
            if (history.Count == 0)
            {
                _col.Children.Add(Empty("sleepy",
                    L.T("No tests yet. Your results will show up here.", "अभी कोई टेस्ट नहीं। आपके रिज़ल्ट यहाँ दिखेंगे।"),
                    L.T("Take your first test", "पहला टेस्ट दें"),
                    () => MainWindow.Current.Show(new ExamsView())));
                return;
            }

            // One pill per distinct ExamSlug, in the order slugs first appear in the history. The
            // name comes from that slug's first entry, and count is the number of its entries.
            var exams = history.GroupBy(h => h.ExamSlug)
                .Select(g => new { slug = g.Key, name = g.First().ExamName, count = g.Count() })
                .ToList();
            var tabBar = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
            tabBar.Children.Add(Pill(L.T("All", "सभी"), _exam == "", () => { _exam = ""; _page = 0; Render(); }, history.Count.ToString()));
            foreach (var ex in exams)
            {
                // Copied into a local so each pill's lambda keeps its own slug.
                var slug = ex.slug;
                tabBar.Children.Add(Pill(ExamOf(slug)?.ShortName ?? ex.name,
                    _exam == slug, () => { _exam = slug; _page = 0; Render(); }, ex.count.ToString()));
            }
            _col.Children.Add(tabBar);

            // Only entries on or after this cut-off, filtered by the current exam pill, feed the
            // progress charts. The table below lists all of history regardless.
            var since = GT.Core.Scoring.Trends.Since(DateTime.Now);
            var recent = history.Where(h => (_exam == "" || h.ExamSlug == _exam) && When(h) >= since).ToList();
            // Builds at most two series, English and Hindi. A language with no recent points is
            // dropped, and entries in any other language never reach a chart.
            var series = new[] { ("english", L.T("English", "अंग्रेज़ी")), ("hindi", L.T("Hindi", "हिंदी")) }
                .Select(x => new Series { Id = x.Item1, Label = x.Item2,
                    Points = recent.Where(h => h.Language == x.Item1)
                        .Select(h => new TrendPoint { At = When(h), Value = h.NetWpm, Accuracy = h.Accuracy }).ToList() })
                .Where(x => x.Points.Count > 0).ToList();
            // When the history has reached Store.HistoryKeep entries, reach holds the date of the
            // last entry. Progress uses it to warn that days before that date may be incomplete.
            // Below the cap it stays null and no warning is shown.
            DateTime? reach = history.Count < Store.HistoryKeep ? (DateTime?)null : When(history[history.Count - 1]);
            if (series.Count > 0) _col.Children.Add(Progress(series, reach, "test"));

            var head = Ui.H2(L.T("All your tests", "आपके सभी टेस्ट"));
            head.Margin = new Thickness(0, 32, 0, 0);
            _col.Children.Add(head);
            _col.Children.Add(SearchBox());

            // The search matches a lowercase substring of either the passage title or the exam
            // name, treating a null as empty. Because it is combined with the exam filter, "No
            // tests match" can come from either filter.
            string q = _q.ToLowerInvariant();
            var rows = history.Where(h => (_exam == "" || h.ExamSlug == _exam) &&
                (q == "" || (h.PassageTitle ?? "").ToLowerInvariant().Contains(q) ||
                    (h.ExamName ?? "").ToLowerInvariant().Contains(q))).ToList();
            if (rows.Count == 0)
            {
                _col.Children.Add(Empty("confused", L.T("No tests match these filters.", "इन फ़िल्टर से कोई टेस्ट नहीं मिला।"), null, null));
            }
            else
            {
                var found = Ui.Text(L.T($"{rows.Count} test{(rows.Count == 1 ? "" : "s")}", $"{rows.Count} टेस्ट"),
                    14, FontWeights.Bold, "Muted", true);
                found.Margin = new Thickness(0, 20, 0, 0);
                _col.Children.Add(found);

                // Example: 60 rows gives ceil(60 / 25) = 3 pages. If _page was 5, the clamp makes
                // it 2 and the slice skips 50 rows and shows the last 10. Since rows is non-empty
                // here, pages is at least 1 and the clamp never goes below 0.
                int pages = (int)Math.Ceiling(rows.Count / (double)PageSize);
                _page = Math.Max(0, Math.Min(_page, pages - 1));
                // The ids of entries whose detailed analysis is still stored. RowActions shows the
                // Analysis button only for these.
                var details = new HashSet<string>(Store.Details().Select(d => d.Id));
                _col.Children.Add(Table(rows.Skip(_page * PageSize).Take(PageSize).ToList(), details));
                if (pages > 1) _col.Children.Add(Pager(pages));
            }

            var clear = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Margin = new Thickness(0, 40, 0, 0)
            };
            // Clearing is two steps. The ghost button only sets _confirmClear, and only "Yes"
            // calls Store.ClearHistory and returns to page 0.
            if (_confirmClear)
            {
                var t = Ui.Text(L.T("Delete all history?", "पूरा इतिहास मिटाएँ?"), 14, FontWeights.Bold, "Ink");
                t.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                t.Margin = new Thickness(0, 0, 8, 0);
                clear.Children.Add(t);
                var yes = Ui.Button(L.T("Yes", "हाँ"), "BtnPrimary", (s, e) => { _confirmClear = false; Store.ClearHistory(); _page = 0; Render(); });
                yes.Background = Ui.B("Red"); yes.Padding = new Thickness(14, 6, 14, 6);
                yes.Margin = new Thickness(0, 0, 8, 0);
                clear.Children.Add(yes);
                var no = Ui.Button(L.T("No", "नहीं"), "BtnSecondary", (s, e) => { _confirmClear = false; Render(); });
                no.Padding = new Thickness(14, 6, 14, 6);
                clear.Children.Add(no);
            }
            else
            {
                var btn = Ui.Button("🗑  " + L.T("Clear history", "इतिहास मिटाएँ"), "BtnGhost",
                    (s, e) => { _confirmClear = true; Render(); });
                clear.Children.Add(btn);
            }
            _col.Children.Add(clear);
        }

        void ChangeTab(string t)
        {
            // Clicking the active tab does nothing. Switching resets every filter and selection
            // that depends on the tab's data, except _exam and the search text.
            if (_tab == t) return;
            _tab = t; _page = 0; _series = null;
            _range = null; _day = null;
            _confirmClear = false;
            Render();
        }

        // ===================== Games tab =====================

        static DateTime WhenRun(GameRun g) =>
            DateTime.TryParse(g.At, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind,
                out var d) ? d.ToLocalTime() : DateTime.MinValue;

        /// <summary>
        /// Groups game runs into chart series in one pass. For "atoz" and points games the key is
        /// the run's Mode; for the others it is the language of its keyboard. So the same game
        /// played on an English and a Hindi keyboard yields two series, such as
        /// "&lt;game&gt;:english" and "&lt;game&gt;:hindi".
        /// </summary>
        static List<Series> GameSeries(IEnumerable<GameRun> runs)
        {
            var result = new List<Series>();
            foreach (var r in runs)
            {
                bool atoz = r.Game == "atoz", pts = GameScores.IsPoints(r.Game);
                string key = atoz || pts ? r.Mode : GT.Core.Typing.Practice.LanguageOf(r.Keyboard);
                string id = r.Game + ":" + key;
                var s = result.FirstOrDefault(x => x.Id == id);
                if (s == null)
                {
                    // Unknown games fall back to the game id for both label texts and to "/games"
                    // as the replay link, so a run never fails just because its game is missing
                    // from GameScores.Info.
                    var gi = GameScores.Info.TryGetValue(r.Game, out var known) ? known : (r.Game, r.Game, "/games");
                    var lv = GameScores.ModeLabel(r.Game, r.Mode);
                    string lang = atoz || pts ? L.T(lv.Item1, lv.Item2)
                        : key == "hindi" ? L.T("Hindi", "हिंदी") : L.T("English", "अंग्रेज़ी");
                    s = new Series { Id = id, Label = L.T(gi.Item1, gi.Item2) + " · " + lang,
                        LowerWins = GameScores.LowerWins(r.Game), Pts = pts };
                    result.Add(s);
                }
                // The value plotted depends on the game type: Score for points games, Seconds for
                // "atoz" (with LowerWins deciding the direction), and Wpm for the rest.
                s.Points.Add(new TrendPoint { At = WhenRun(r),
                    Value = pts ? r.Score : atoz ? r.Seconds : r.Wpm, Accuracy = r.Accuracy });
            }
            return result;
        }

        void RenderGames()
        {
            // Unlike the tests tab, the games tab has no exam filter or search. Every run is
            // counted and paged.
            var runs = Store.GameRuns();
            if (runs.Count == 0)
            {
                _col.Children.Add(Empty("sleepy",
                    L.T("No games yet. Your rounds will show up here.", "अभी कोई गेम नहीं। आपके राउंड यहाँ दिखेंगे।"),
                    L.T("Play a game", "गेम खेलें"),
                    () => Nav.Go("/games")));
                return;
            }

            var since = Trends.Since(DateTime.Now);
            // The games tab applies the same reach warning as the tests tab, but with a cap of 100
            // runs in place of Store.HistoryKeep.
            DateTime? reach = runs.Count < 100 ? (DateTime?)null : WhenRun(runs[runs.Count - 1]);
            var series = GameSeries(runs.Where(g => WhenRun(g) >= since));
            if (series.Count > 0) _col.Children.Add(Progress(series, reach, "round"));

            var head = Ui.H2(L.T("All your rounds", "आपके सभी राउंड"));
            head.Margin = new Thickness(0, 32, 0, 0);
            _col.Children.Add(head);
            var found = Ui.Text(L.T($"{runs.Count} round{(runs.Count == 1 ? "" : "s")}", $"{runs.Count} राउंड"),
                14, FontWeights.Bold, "Muted", true);
            found.Margin = new Thickness(0, 4, 0, 0);
            _col.Children.Add(found);

            int pages = (int)Math.Ceiling(runs.Count / (double)PageSize);
            _page = Math.Max(0, Math.Min(_page, pages - 1));
            _col.Children.Add(GameTable(runs.Skip(_page * PageSize).Take(PageSize).ToList()));
            if (pages > 1) _col.Children.Add(Pager(pages));

            var clear = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Margin = new Thickness(0, 40, 0, 0)
            };
            // Shares the _confirmClear flag with the tests tab, but confirming calls
            // Store.ClearGameRuns, which leaves test history untouched.
            if (_confirmClear)
            {
                var t = Ui.Text(L.T("Delete all game history from this computer?", "इस कंप्यूटर से पूरा गेम इतिहास मिटाएँ?"),
                    14, FontWeights.Bold, "Ink");
                t.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                t.Margin = new Thickness(0, 0, 8, 0);
                clear.Children.Add(t);
                var yes = Ui.Button(L.T("Yes", "हाँ"), "BtnPrimary", (s, e) =>
                { _confirmClear = false; Store.ClearGameRuns(); _page = 0; Render(); });
                yes.Background = Ui.B("Red"); yes.Padding = new Thickness(14, 6, 14, 6);
                yes.Margin = new Thickness(0, 0, 8, 0);
                clear.Children.Add(yes);
                var no = Ui.Button(L.T("No", "नहीं"), "BtnSecondary", (s, e) => { _confirmClear = false; Render(); });
                no.Padding = new Thickness(14, 6, 14, 6);
                clear.Children.Add(no);
            }
            else
            {
                clear.Children.Add(Ui.Button("🗑  " + L.T("Clear game history", "गेम इतिहास मिटाएँ"),
                    "BtnGhost", (s, e) => { _confirmClear = true; Render(); }));
            }
            _col.Children.Add(clear);
        }

        UIElement GameTable(List<GameRun> rows)
        {
            // A local header maker for single-line headings. The static Head below adds an
            // optional second line.
            UIElement Head(string t) => Ui.Text(t.ToUpperInvariant(), 11, FontWeights.Black, "Muted");
            var g = new Grid();
            // Eight columns. Only the game column (index 1) stretches, and the others size to
            // their content.
            foreach (var w in new[] { GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto,
                GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto })
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = w });

            int row = 0;
            g.RowDefinitions.Add(new RowDefinition());
            var header = Ui.B("Surface2");
            // All header cells are created with the header brush. The row counter is passed by
            // ref, so cells go into whichever row it currently points to.
            void H(UIElement el, int c, bool right = false) => Th(el, c, right, header, ref row, g);
            H(Head(L.T("Date", "तारीख़")), 0);
            H(Head(L.T("Game", "गेम")), 1);
            H(Head(L.T("Score", "स्कोर")), 2, true);
            H(Head(L.T("Accuracy", "शुद्धता")), 3, true);
            H(Head(L.T("Words", "शब्द") + " / " + L.T("Level", "लेवल")), 4, true);
            H(Head(L.T("Time", "समय")), 5, true);
            H(Head(L.T("Leaderboard", "लीडरबोर्ड")), 6);
            H(new TextBlock(), 7);

            foreach (var r in rows)
            {
                // The counter is advanced before adding the row definition, so each run lands one
                // row below the header and below the previous run.
                row++;
                g.RowDefinitions.Add(new RowDefinition());
                var at = WhenRun(r);
                void C(UIElement el, int c, bool right = false) => Th(el, c, right, null, ref row, g);
                C(new StackPanel { Children =
                {
                    Ui.Text(DayLabel(at), 14, FontWeights.ExtraBold, "InkStrong"),
                    Ui.Text(Time(at), 12, FontWeights.Bold, "Muted")
                }}, 0);
                var info = GameScores.Info.TryGetValue(r.Game, out var known) ? known : (r.Game, r.Game, "/games");
                var level = GameScores.ModeLabel(r.Game, r.Mode);
                var kb = Practice.Keyboards.FirstOrDefault(k => k.Id == r.Keyboard);
                var who = new StackPanel();
                who.Children.Add(Learn.P.Hi(Ui.Text(L.T(info.Item1, info.Item2), 14, FontWeights.ExtraBold, "InkStrong", true)));
                // Joins the mode label and the keyboard name. Distinct drops the keyboard name
                // when it repeats the mode label, and an unknown keyboard's empty string is
                // filtered out.
                var bits = new[] { L.T(level.Item1, level.Item2), kb != null ? L.T(kb.En, kb.Hi) : "" }
                    .Distinct().Where(x => x != "");
                who.Children.Add(Learn.P.Hi(Ui.Text(string.Join(" · ", bits),
                    12, FontWeights.Bold, "Muted", true)));
                C(who, 1);
                C(Ui.Text(GameScores.ShowScore(r.Game, r.Score), 18, FontWeights.Black, "InkStrong"), 2, true);
                C(Ui.Text(Js.ToJsString(r.Accuracy) + "%", 14, FontWeights.ExtraBold, "InkStrong"), 3, true);
                // When a level is set the cell reads "words · L<level>", with missing words shown
                // as 0. Otherwise it shows the word count when positive, or a dash.
                C(Ui.Text(r.Level > 0 ? $"{r.Words.GetValueOrDefault()} · L{r.Level}" : (r.Words > 0 ? r.Words.ToString() : "–"), 14, FontWeights.Bold, "Ink"), 4, true);
                C(Ui.Text($"{Js.Round(r.Seconds)} {L.T("s", "से.")}", 14, FontWeights.Bold, "Ink"), 5, true);
                C(r.Ranked ? Ui.Text("🏆 " + L.T("Counted", "गिना गया"), 14, FontWeights.Bold, "PrimaryDark")
                           : Ui.Text("–", 14, FontWeights.Bold, "Muted"), 6);
                // The link is copied out so each row's Play again button navigates to its own
                // game's route.
                var href = info.Item3;
                var play = Ui.Button("↻ " + L.T("Play again", "फिर से खेलें").ToUpperInvariant(),
                    "BtnSecondary", (s, e) => Nav.Go(href));
                play.Padding = new Thickness(12, 6, 12, 6);
                play.FontSize = 12;
                C(play, 7);
            }
            var card = Ui.Card(g, new Thickness(0));
            card.Margin = new Thickness(0, 12, 0, 0);
            return card;
        }

        UIElement SearchBox()
        {
            // The box is created once; later renders only re-parent it. The TextChanged handler
            // records the raw text, toggles the hint and restarts the debounce timer. It does not
            // filter anything itself.
            if (_search == null)
            {
                _search = new TextBox
                {
                    Style = Ui.S("Field"), FontSize = 16,
                    Padding = new Thickness(44, 14, 40, 14),
                };
                _search.TextChanged += (s, e) =>
                {
                    _query = _search.Text;
                    if (_searchHint != null)
                        _searchHint.Visibility = _query == "" ? Visibility.Visible : Visibility.Collapsed;
                    _searchWait.Stop();
                    _searchWait.Start();
                };
            }
            // Keep the box (and the typing caret) alive across re-renders.
            if (_search.Parent is Panel parent) parent.Children.Remove(_search);

            var box = new Grid { Margin = new Thickness(0, 12, 0, 0) };
            box.Children.Add(_search);
            var icon = Ui.Text("🔍", 16, FontWeights.Normal, "Muted");
            // The icon and hint sit on top of the TextBox in the same Grid cell. Turning off hit
            // testing lets clicks pass through to the box.
            icon.IsHitTestVisible = false;
            icon.Margin = new Thickness(16, 0, 0, 0);
            icon.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            box.Children.Add(icon);
            _searchHint = Ui.Text(L.T("Search by passage or exam", "पैसेज या परीक्षा से खोजें"),
                16, FontWeights.Normal, "Muted");
            _searchHint.IsHitTestVisible = false;
            // The 46 px left margin lines the hint up with the text start after the box's 44 px
            // left padding, clearing the icon.
            _searchHint.Margin = new Thickness(46, 0, 0, 0);
            _searchHint.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            _searchHint.Visibility = _query == "" ? Visibility.Visible : Visibility.Collapsed;
            box.Children.Add(_searchHint);
            if (_query != "")
            {
                // The clear button only empties the text. That raises TextChanged, which restarts
                // the debounce, and the tick then re-renders with an empty query.
                var clear = Ui.Button("✕", "BtnGhost", (s, e) => { _search.Text = ""; });
                clear.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                clear.Margin = new Thickness(0, 0, 6, 0);
                clear.ToolTip = "Clear search";
                box.Children.Add(clear);
            }
            if (_query != "")
            {
                // Focus is deferred to Input priority so the freshly re-parented box is in the
                // visual tree first. The caret is then placed at the end so typing continues where
                // it stopped after a debounce re-render.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    _search.Focus();
                    _search.CaretIndex = _search.Text.Length;
                }), DispatcherPriority.Input);
            }
            return box;
        }

        /// <summary>
        /// A centred card with an image and a message, plus an action button when button is not
        /// null. Its callers pass null for both button and click when no action applies, as for an
        /// empty search.
        /// </summary>
        static UIElement Empty(string pose, string text, string button, Action click)
        {
            var col = new StackPanel { HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
            var img = Ui.Pingu(pose, 110);
            img.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            col.Children.Add(img);
            var tb = Ui.Text(text, 15, FontWeights.Bold, "Muted", true);
            tb.Margin = new Thickness(0, 12, 0, 0);
            tb.TextAlignment = TextAlignment.Center;
            col.Children.Add(tb);
            if (button != null)
            {
                var b = Ui.Button(button, "BtnPrimary", (s, e) => click());
                b.Margin = new Thickness(0, 16, 0, 0);
                b.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                col.Children.Add(b);
            }
            var card = Ui.Card(col, new Thickness(32));
            card.Margin = new Thickness(0, 24, 0, 0);
            return card;
        }

        static UIElement Status(bool qualified) => Ui.Text(
            qualified ? "✔ " + L.T("Qualified", "पास") : "✖ " + L.T("Not yet", "अभी नहीं"),
            14, FontWeights.Bold, qualified ? "PrimaryDark" : "Red");

        static UIElement CustomRulesTag(List<string> codes)
        {
            // Returns null when the codes map to no rules, and the caller then adds no tag. The
            // tooltip lists the English names of the rules, whatever language is active.
            var rules = ScreenOverrides.RulesFromCodes(codes);
            if (rules.Count == 0) return null;
            return new Border
            {
                Background = Ui.B("YellowSoft"),
                CornerRadius = new CornerRadius(999),
                Padding = new Thickness(8, 1, 8, 2),
                Margin = new Thickness(0, 4, 0, 0),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                ToolTip = string.Join(" · ", rules.Select(r => r.En)),
                Child = Ui.Text("⚙ " + L.T("Custom rules", "अपने नियम"), 11, FontWeights.Black, "Ink")
            };
        }

        /// <summary>
        /// Analysis appears only when detailed is true. Retake appears only for non-practice
        /// entries that have a passage id, so a row can end up with neither button.
        /// </summary>
        UIElement RowActions(HistoryEntry h, bool detailed)
        {
            var box = new StackPanel { HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
            if (detailed)
            {
                var b = Ui.Button("📊 " + L.T("Analysis", "विश्लेषण").ToUpperInvariant(),
                    "BtnPrimary", (s, e) => OpenAnalysis(h));
                b.Padding = new Thickness(12, 6, 12, 6);
                b.FontSize = 12;
                b.Margin = new Thickness(0, 0, 0, 8);
                box.Children.Add(b);
            }
            if (!string.IsNullOrEmpty(h.PassageId) && h.ExamSlug != "practice")
            {
                var b = Ui.Button("↻ " + L.T("Retake", "फिर से दें").ToUpperInvariant(),
                    "BtnSecondary", async (s, e) => await Retake(h));
                b.Padding = new Thickness(12, 6, 12, 6);
                b.FontSize = 12;
                box.Children.Add(b);
            }
            return box;
        }

        UIElement Table(List<HistoryEntry> rows, HashSet<string> details)
        {
            var g = new Grid();
            // Column specs as strings: "*" stretches, "Auto" sizes to content, and any other value
            // would be parsed as a fixed pixel width. The list has only "*" and "Auto".
            string[] cols = { "Auto", "*", "Auto", "Auto", "Auto", "Auto", "Auto", "Auto" };
            foreach (var c in cols)
                g.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = c == "*" ? new GridLength(1, GridUnitType.Star)
                        : c == "Auto" ? GridLength.Auto
                        : new GridLength(double.Parse(c, CultureInfo.InvariantCulture))
                });

            int row = 0;
            g.RowDefinitions.Add(new RowDefinition());
            var header = Ui.B("Surface2");
            // Unlike GameTable, this table places its cells with Td, which only sets right
            // alignment and leaves vertical alignment at the element's default.
            void H(UIElement el, int c, bool right = false) => Td(el, c, right, header, ref row, g);
            H(Head(L.T("Date", "तारीख़")), 0);
            H(Head(L.T("Test", "टेस्ट")), 1);
            H(Head(L.T("Speed", "स्पीड"), L.T("net wpm", "नेट wpm")), 2, true);
            H(Head(L.T("Accuracy", "शुद्धता")), 3, true);
            H(Head(L.T("Gross", "ग्रॉस"), "wpm"), 4, true);
            H(Head(L.T("Mistakes", "गलतियाँ"), L.T("full / half", "फुल / हाफ़")), 5, true);
            H(Head(L.T("Result", "नतीजा")), 6);
            H(new TextBlock(), 7);

            foreach (var h in rows)
            {
                row++;
                g.RowDefinitions.Add(new RowDefinition());
                // Looks up the loaded exam for its short name and variant label. When exams are
                // not loaded, the row falls back to the stored ExamName and language name.
                var exam = ExamOf(h.ExamSlug);
                var at = When(h);
                void C(UIElement el, int c, bool right = false) => Td(el, c, right, null, ref row, g);

                C(new StackPanel { Children =
                {
                    Ui.Text(DayLabel(at), 14, FontWeights.ExtraBold, "InkStrong"),
                    Ui.Text(Time(at), 12, FontWeights.Bold, "Muted")
                }}, 0);

                var who = new StackPanel();
                who.Children.Add(Ui.Text(exam?.ShortName ?? h.ExamName, 14, FontWeights.ExtraBold, "InkStrong", true));
                who.Children.Add(Ui.Text(VariantLabel(h, exam), 12, FontWeights.Bold, "Muted", true));
                var passage = Ui.Text(string.IsNullOrEmpty(h.PassageTitle) ? L.T("Passage", "पैसेज") : h.PassageTitle,
                    12, FontWeights.SemiBold, "Muted");
                passage.TextTrimming = TextTrimming.CharacterEllipsis;
                // Long titles are cut with an ellipsis, and the tooltip keeps the full title
                // available.
                passage.ToolTip = h.PassageTitle;
                // Passage titles in a Devanagari-script language get the "Hindi" font so their
                // glyphs render with it.
                if (Labels.Devanagari(h.Language)) passage.FontFamily = Ui.F("Hindi");
                who.Children.Add(passage);
                var rules = CustomRulesTag(h.CustomRules);
                if (rules != null) who.Children.Add(rules);
                C(who, 1);

                C(Ui.Text(Js.ToJsString(h.NetWpm), 18, FontWeights.Black, "InkStrong"), 2, true);
                C(Ui.Text(Js.ToJsString(h.Accuracy) + "%", 14, FontWeights.ExtraBold, "InkStrong"), 3, true);
                C(Ui.Text(Js.ToJsString(h.GrossWpm), 14, FontWeights.Bold, "Ink"), 4, true);
                C(Ui.Text($"{Js.ToJsString(h.FullMistakes)} / {Js.ToJsString(h.HalfMistakes)}", 14, FontWeights.Bold, "Ink"), 5, true);
                C(Status(h.Qualified), 6);
                // Looking up the row id in the set built in Render decides whether the Analysis
                // button appears.
                C(RowActions(h, details.Contains(h.Id)), 7);
            }

            var card = Ui.Card(g, new Thickness(0));
            card.Margin = new Thickness(0, 12, 0, 0);
            return card;
        }

        static void Th(UIElement el, int c, bool right, Brush bg, ref int row, Grid g)
        {
            // Puts the element in a Border with a bottom rule and an optional background, then
            // places it at the given row and column. Non-FrameworkElement children skip alignment.
            // Row arrives by ref but is only read.
            if (el is FrameworkElement fe)
            {
                if (right) fe.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                fe.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            }
            var border = new Border
            {
                Child = el, Padding = new Thickness(12),
                BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(0, 0, 0, 2),
                Background = bg
            };
            Grid.SetRow(border, row); Grid.SetColumn(border, c);
            g.Children.Add(border);
        }

        static void Td(UIElement el, int c, bool right, Brush bg, ref int row, Grid g)
        {
            if (el is FrameworkElement fe && right)
                fe.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            var border = new Border
            {
                Child = el, Padding = new Thickness(12),
                BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(0, 0, 0, 2),
                Background = bg
            };
            Grid.SetRow(border, row); Grid.SetColumn(border, c);
            g.Children.Add(border);
        }

        static UIElement Head(string a, string sub = null)
        {
            var s = new StackPanel();
            s.Children.Add(Ui.Text(a.ToUpperInvariant(), 11, FontWeights.Black, "Muted"));
            if (sub != null) s.Children.Add(Ui.Text(sub, 11, FontWeights.Bold, "Muted"));
            return s;
        }

        /// <summary>
        /// Rounds to one decimal, as in 97.46 to 97.5. Accuracy uses the same rounding both where
        /// it is displayed and where its change is computed.
        /// </summary>
        static double Round1(double x) => Js.Round(x * 10) / 10;

        /// <summary>
        /// Prev and Next change _page by one and re-render. The buttons are disabled at the ends,
        /// so _page stays inside 0 to pages - 1 even before Render clamps it.
        /// </summary>
        UIElement Pager(int pages)
        {
            var p = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Margin = new Thickness(0, 16, 0, 0)
            };

            var prev = Ui.Button("‹", "BtnSecondary", (s, e) => { _page--; Render(); ScrollTop(); });
            prev.Padding = new Thickness(14, 6, 14, 6);
            prev.IsEnabled = _page > 0;
            prev.ToolTip = "Previous page";
            var next = Ui.Button("›", "BtnSecondary", (s, e) => { _page++; Render(); ScrollTop(); });
            next.Padding = new Thickness(14, 6, 14, 6);
            next.IsEnabled = _page < pages - 1;
            next.ToolTip = "Next page";
            var num = Ui.Text(L.T($"Page {_page + 1} of {pages}", $"पेज {_page + 1} / {pages}"),
                14, FontWeights.Bold, "Muted");
            num.Margin = new Thickness(12, 0, 12, 0);
            num.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            p.Children.Add(prev);
            p.Children.Add(num);
            p.Children.Add(next);
            return p;
        }

        void ScrollTop()
        {
            // Content is the ScrollViewer set in the constructor. Moving to the top after a page
            // change shows the new page from its start.
            if (Content is ScrollViewer v) v.ScrollToTop();
        }

        UIElement Progress(List<Series> series, DateTime? reach, string noun)
        {
            // Sorts series by their newest point, so the default active series is the one
            // practised most recently. Every series here has at least one point, because callers
            // drop empty ones, and ordered[0] always exists because callers check series.Count >
            // 0.
            var ordered = series.OrderByDescending(x => x.Points.Max(p => p.At)).ToList();
            var active = ordered.FirstOrDefault(x => x.Id == _series) ?? ordered[0];
            // An explicit range choice wins. Otherwise the view shows 7 days when the last 7 have
            // data, and 30 days when they do not, so a user who only practised weeks ago still
            // sees something.
            int range = _range ?? (Trends.Of(active.Points, 7, DateTime.Now).Now != null ? 7 : 30);

            bool lower = active.LowerWins;
            bool pts = active.Pts;
            var t = Trends.Of(active.Points, range, DateTime.Now, lower, reach);
            string unit = lower ? "s" : pts ? "pts" : "wpm";
            string avgWord = lower ? L.T("average time", "औसत समय")
                : pts ? L.T("average score", "औसत स्कोर") : L.T("average speed", "औसत स्पीड");

            // Time series show two decimals and other series show whole numbers. Val parses that
            // text back, so tile changes are taken between the figures as displayed: if 42.4 and
            // 41.6 both display as 42, the change is 0 and "Same as" is shown.
            string Num(double x) => lower ? Js.ToFixed(x, 2)
                : Js.Round(x).ToString(CultureInfo.InvariantCulture);
            double Val(double x) => double.Parse(Num(x), CultureInfo.InvariantCulture);
            string N(int n) => L.T($"{n} {noun}{(n == 1 ? "" : "s")}", $"{n} {(noun == "test" ? "टेस्ट" : "राउंड")}");
            string DayLine(TrendDay d)
            {
                string when = d.Date.ToString("ddd, d MMM", India);
                if (d.Stats == null) return when + ": " + (noun == "test" ? L.T("no tests", "कोई टेस्ट नहीं") : L.T("no rounds", "कोई राउंड नहीं"));
                var s = d.Stats;
                return $"{when}: {N(s.Count)} · {avgWord} {Num(s.Value)} {unit} " +
                    $"({L.T("best", "बेस्ट")} {Num(s.Best)}) · {L.T("accuracy", "शुद्धता")} {Js.ToJsString(Round1(s.Accuracy))}%";
            }

            // Finds the index of the last day with stats. With no such day it stays -1, which
            // becomes 0 below.
            int at = -1;
            for (int i = 0; i < t.Days.Count; i++) if (t.Days[i].Stats != null) at = i;
            // A remembered hovered day is clamped to the current list, because switching from a
            // 30-day to a 7-day range would otherwise leave an index past the end.
            int day = Math.Min(_day ?? Math.Max(0, at), t.Days.Count - 1);

            var col = new StackPanel();
            var head = new DockPanel { LastChildFill = false };
            head.Children.Add(Ui.H2(L.T("Your progress", "आपकी प्रगति")));
            var ranges = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            // Choosing a range also clears _day, so the summary moves to the latest active day of
            // the new range.
            foreach (var r in GT.Core.Scoring.Trends.Ranges)
            {
                ranges.Children.Add(Pill(L.T($"Past {r} days", $"पिछले {r} दिन"),
                    range == r, () => { _range = r; _day = null; Render(); }));
            }
            DockPanel.SetDock(ranges, Dock.Right);
            head.Children.Add(ranges);
            col.Children.Add(head);

            if (ordered.Count > 1)
            {
                var pick = new WrapPanel { Margin = new Thickness(0, 12, 0, 0) };
                // Pills are sorted by Id with ordinal comparison so their order stays fixed as the
                // active series changes. The default active series, by contrast, follows recency.
                foreach (var x in ordered.OrderBy(x => x.Id, StringComparer.Ordinal))
                    pick.Children.Add(Pill(x.Label, x.Id == active.Id, () => { _series = x.Id; _day = null; Render(); }));
                col.Children.Add(pick);
            }

            // No data in the chosen range hides the tiles and charts, but the range and series
            // pickers stay visible so the user can widen the range.
            if (t.Now == null)
            {
                var none = Ui.Text(noun == "test"
                    ? L.T($"No tests in the past {range} days.", $"पिछले {range} दिनों में कोई टेस्ट नहीं।")
                    : L.T($"No rounds in the past {range} days.", $"पिछले {range} दिनों में कोई राउंड नहीं।"),
                    15, FontWeights.Bold, "Muted", true);
                none.TextAlignment = TextAlignment.Center;
                none.Margin = new Thickness(0, 32, 0, 32);
                col.Children.Add(none);
            }
            else
            {
                var tiles = new System.Windows.Controls.Primitives.UniformGrid { Columns = 4, Margin = new Thickness(0, 16, 0, 0) };
                // When t.Before is null, which means there is no earlier period to compare with,
                // every tile gets a null change and shows no delta line.
                var prev = t.Before;
                tiles.Children.Add(Tile(noun == "test" ? L.T("Tests taken", "दिए गए टेस्ट") : L.T("Rounds played", "खेले गए राउंड"),
                    t.Now.Count.ToString(), prev == null ? (double?)null : t.Now.Count - prev.Count, range, "", neutral: true));
                tiles.Children.Add(Tile(lower ? L.T("Average time", "औसत समय") : pts ? L.T("Average score", "औसत स्कोर") : L.T("Average speed", "औसत स्पीड"),
                    Num(t.Now.Value) + " " + unit,
                    prev == null ? (double?)null : Val(t.Now.Value) - Val(prev.Value), range, unit, lower: lower));
                tiles.Children.Add(Tile(lower ? L.T("Best time", "सबसे कम समय") : pts ? L.T("Best score", "बेस्ट स्कोर") : L.T("Best speed", "बेस्ट स्पीड"),
                    Num(t.Now.Best) + " " + unit,
                    prev == null ? (double?)null : Val(t.Now.Best) - Val(prev.Best), range, unit, lower: lower));
                tiles.Children.Add(Tile(L.T("Average accuracy", "औसत शुद्धता"),
                    Js.ToJsString(Round1(t.Now.Accuracy)) + "%",
                    prev == null ? (double?)null : Round1(t.Now.Accuracy) - Round1(prev.Accuracy), range, "%"));
                col.Children.Add(tiles);

                var summary = new Border
                {
                    Background = Ui.B("Surface2"), CornerRadius = new CornerRadius(12),
                    Padding = new Thickness(12, 8, 12, 8),
                    Margin = new Thickness(0, 20, 0, 0),
                    MinHeight = 40,
                    Child = Ui.Text(DayLine(t.Days[day]), 14, FontWeights.Bold, "InkStrong", true)
                };
                col.Children.Add(summary);

                // Each chart gets its own scale: speed up to the period's highest
                // point, accuracy from its lowest.
                var vals = t.Days.Where(p => p.Stats != null).Select(p => p.Stats.Value).ToList();
                // Only days with stats feed the scales. The value chart runs from 0 to the AxisTop
                // of the highest daily value, and the accuracy chart runs from the AccuracyFloor
                // of the lowest daily accuracy up to 100.
                var accs = t.Days.Where(p => p.Stats != null).Select(p => p.Stats.Accuracy).ToList();
                double top = Trends.AxisTop(Math.Max(0, vals.Count > 0 ? vals.Max() : 0));
                double floor = accs.Count > 0 ? Trends.AccuracyFloor(accs.Min()) : 0;

                var both = new Grid { Margin = new Thickness(0, 16, 0, 0) };
                both.ColumnDefinitions.Add(new ColumnDefinition());
                both.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
                both.ColumnDefinitions.Add(new ColumnDefinition());
                var speed = Chart(lower ? L.T("Time each day (seconds, lower is better)", "हर दिन का समय (सेकंड, कम बेहतर)")
                    : pts ? L.T("Score each day (points)", "हर दिन का स्कोर (अंक)")
                    : L.T("Speed each day (wpm)", "हर दिन की स्पीड (wpm)"), t.Days, day, 0, top,
                    d => d.Stats?.Value, Num, bars: true);
                // The accuracy chart is drawn with dots and a line rather than bars, and its
                // labels are rounded whole numbers.
                var acc = Chart(L.T("Accuracy each day (%)", "हर दिन की शुद्धता (%)"), t.Days, day, floor, 100,
                    d => d.Stats?.Accuracy, x => Js.Round(x).ToString(CultureInfo.InvariantCulture), bars: false);
                // Column 1 is the fixed 24 px gap between the two charts, so the accuracy chart
                // goes in column 2.
                Grid.SetColumn(acc, 2);
                both.Children.Add(speed);
                both.Children.Add(acc);
                col.Children.Add(both);

                var note = L.T("Each day shows its average. Point at a day to see its numbers.",
                    "हर दिन का औसत दिखता है। किसी दिन के आँकड़े देखने के लिए उस पर माउस ले जाएँ।");
                // The warning is added only when the period starts before reach, the date of the
                // last stored entry at the cap. Days earlier than that may be missing entries that
                // are no longer kept.
                if (reach != null && t.Days[0].Date < reach.Value)
                    note += " " + L.T($"Only your newest {active.Points.Count} are counted here, from " +
                        $"{reach.Value.ToString("d MMM", India)}.", $"यहाँ केवल आपके नए {active.Points.Count} गिने गए हैं, {reach.Value.ToString("d MMM", India)} से।");
                var cap = Ui.Text(note, 12, FontWeights.SemiBold, "Muted", true);
                cap.Margin = new Thickness(0, 12, 0, 0);
                col.Children.Add(cap);
            }
            var card = Ui.Card(col, new Thickness(20));
            card.Margin = new Thickness(0, 16, 0, 0);
            return card;
        }

        static UIElement Tile(string label, string value, double? change, int range,
            string unit, bool neutral = false, bool lower = false)
        {
            var s = new StackPanel();
            s.Children.Add(Ui.Text(label.ToUpperInvariant(), 11, FontWeights.Black, "Muted", true));
            s.Children.Add(Ui.Text(value, 24, FontWeights.Black, "InkStrong", true));
            if (change != null)
            {
                // Compare what is displayed, so identical figures never show a delta.
                double diff = Js.Round(change.Value * 100) / 100;
                // Takes its colour from the rounded diff. Neutral tiles, such as a count of tests,
                // and zero changes are muted. Otherwise the colour is green when the direction is
                // good: higher for speed and score, lower for time. For example, a time diff of
                // +1.5 with lower=true gives RedDark and "slower".
                string arrow = diff > 0 ? "↑" : diff < 0 ? "↓" : "–";
                string color = neutral || diff == 0 ? "Muted"
                    : (diff > 0) != lower ? "GreenDark" : "RedDark";
                // The percent sign is attached directly ("2%"), other units follow a space ("3
                // wpm"), and an empty unit adds nothing.
                string amount = Js.ToJsString(Math.Abs(diff)) + (unit == "%" ? "%" : unit != "" ? " " + unit : "");
                s.Children.Add(Ui.Text(diff != 0
                    ? $"{arrow} " + L.T($"{amount} {(diff > 0 ? (lower ? "slower" : "more") : (lower ? "faster" : "less"))} than the {range} days before",
                        $"पिछले {range} दिनों से {amount} {(diff > 0 ? (lower ? "धीमा" : "ज़्यादा") : (lower ? "तेज़" : "कम"))}")
                    : $"{arrow} " + L.T($"Same as the {range} days before", $"पिछले {range} दिनों जितना ही"),
                    12, FontWeights.Bold, color, true));
            }
            return new Border
            {
                BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(2), CornerRadius = new CornerRadius(16),
                Padding = new Thickness(12), Margin = new Thickness(0, 0, 12, 0),
                Child = s
            };
        }

        // One chart of the given days, drawn with Border/Canvas (no charting
        // control). Days without a value leave a gap.
        UIElement Chart(string title, List<TrendDay> days, int at, double min, double max,
            Func<TrendDay, double?> value, Func<double, string> text, bool bars)
        {
            // Maps a value to a pixel height within the 144 px plot. Example: accuracy 95 with min
            // 90 and max 100 gives 5 / 10 × 144 = 72 px. Math.Max(1, …) avoids dividing by zero
            // when max equals min.
            double V(double v) => (v - min) / Math.Max(1, max - min) * 144;
            int n = days.Count;
            // Charts of up to seven days get wide bars, a value label on each day, and a weekday
            // plus date under every column. Longer charts get thin bars and sparse date labels.
            bool small = n <= 7;
            var col = new StackPanel();
            col.Children.Add(Ui.Text(title, 14, FontWeights.Black, "InkStrong", true));

            var both = new Grid { Margin = new Thickness(0, 24, 0, 0) };
            both.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(36) });
            both.ColumnDefinitions.Add(new ColumnDefinition());

            var axis = new Canvas { Height = 144 };
            var rulings = new[] { max, (max + min) / 2, min };
            for (int i = 0; i < 3; i++)
            {
                var tb = Ui.Text(Js.ToJsString(Js.Round(rulings[i] * 10) / 10), 11, FontWeights.Bold, "Muted", false);
                // Places the max, middle and min labels at 0, 72 and 144 px, shifted up 8 px so
                // each one is centred on its rule.
                Canvas.SetTop(tb, i * 144 / 2 - 8);
                Canvas.SetRight(tb, 6);
                axis.Children.Add(tb);
            }
            both.Children.Add(axis);

            var plot = new Grid { Height = 144 };
            foreach (var rule in new[] { 0.0, 0.5, 1.0 })
                plot.Children.Add(new Border
                {
                    BorderBrush = Ui.B(rule == 1 ? "LineStrong" : "Line"),
                    BorderThickness = new Thickness(0, 1, 0, 0),
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Margin = new Thickness(0, rule * 144, 0, 0)
                });

            var cells = new Grid();
            for (int i = 0; i < n; i++) cells.ColumnDefinitions.Add(new ColumnDefinition());
            var linePts = new List<(int i, double y)>();
            for (int i = 0; i < n; i++)
            {
                // Copied per iteration so each cell's handlers keep their own day index.
                int idx = i;
                var d = days[i];
                double? v = value(d);
                var cell = new Grid { Background = i == at ? Ui.B("PrimarySoft") : Brushes.Transparent, Cursor = Cursors.Hand };
                // Hovering selects the day and re-renders the whole view. The equality check skips
                // that when the day is already selected, as when the pointer enters the rebuilt
                // cell for the same day.
                cell.MouseEnter += (s, e) => { if (_day != idx) { _day = idx; Render(); } };
                cell.MouseLeftButtonUp += (s, e) => { _day = idx; Render(); };
                if (v != null)
                {
                    double y = V(v.Value);
                    if (bars)
                    {
                        cell.Children.Add(new Border
                        {
                            Background = Ui.B("Primary"),
                            CornerRadius = new CornerRadius(3, 3, 0, 0),
                            VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                            Width = small ? 32 : 9,
                            Height = Math.Max(2.16, y)
                        });
                    }
                    else
                    {
                        cell.Children.Add(new Ellipse
                        {
                            Width = 10, Height = 10,
                            Fill = Ui.B("Primary"), Stroke = Brushes.White, StrokeThickness = 2,
                            VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                            Margin = new Thickness(0, 0, 0, Math.Max(0, y - 5))
                        });
                        // Stores the raw value, not the pixel height. The polyline converts it
                        // again once the plot's width is known.
                        linePts.Add((idx, v.Value));
                    }
                    if (small)
                    {
                        var label = Ui.Text(text(v.Value), 12, FontWeights.Black, "InkStrong");
                        label.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                        label.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                        label.Margin = new Thickness(0, 0, 0, y + (bars ? 2 : 8));
                        cell.Children.Add(label);
                    }
                }
                Grid.SetColumn(cell, i);
                cells.Children.Add(cell);
            }
            plot.Children.Add(cells);

            if (!bars && linePts.Count > 1)
            {
                var line = new Polyline { Stroke = Ui.B("Primary"), StrokeThickness = 2, StrokeLineJoin = PenLineJoin.Round, IsHitTestVisible = false };
                var overlay = new Canvas { IsHitTestVisible = false };
                overlay.Children.Add(line);
                plot.Children.Add(overlay);
                // Column width is known only after layout, so points are recomputed on every size
                // change. X is the centre of day i, and Y is flipped because the canvas measures
                // down from the top.
                plot.SizeChanged += (s, e) =>
                {
                    double width = plot.ActualWidth / n;
                    line.Points = new PointCollection(linePts.Select(p => new Point((p.i + 0.5) * width, 144 - V(p.y))));
                };
            }
            Grid.SetColumn(plot, 1);
            both.Children.Add(plot);
            col.Children.Add(both);

            var dates = new Grid { Margin = new Thickness(36, 4, 0, 0) };
            for (int i = 0; i < n; i++) dates.ColumnDefinitions.Add(new ColumnDefinition());
            for (int i = 0; i < n; i++)
            {
                // In long charts only every seventh day, counted back from the last, gets a label,
                // so the newest day is always labelled. Example: with 30 days, indexes 29, 22, 15,
                // 8 and 1 are labelled.
                if (!small && (n - 1 - i) % 7 != 0) continue;
                var d = days[i].Date;
                var tb = Ui.Text(small
                    ? d.ToString("ddd", India) + "\n" + d.Day
                    : d.ToString("d MMM", India),
                    11, FontWeights.Bold, "Muted");
                tb.TextAlignment = TextAlignment.Center;
                tb.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                // The negative margins let a "d MMM" label spread past its narrow column instead
                // of wrapping.
                if (!small) tb.Margin = new Thickness(-30, 0, -30, 0);
                Grid.SetColumn(tb, i);
                dates.Children.Add(tb);
            }
            col.Children.Add(dates);
            return col;
        }

        // ===================== Analysis =====================

        public async void OpenAnalysis(HistoryEntry h)
        {
            // Needs both the stored detail and an exam. Practice rows rebuild their exam from
            // saved settings through PracticeExam. Other rows use the loaded exam list and fetch
            // it again when missing. When either piece is absent, a message screen explains which,
            // and no result view opens.
            var raw = Store.GetDetail(h.Id);
            ExamVariant v = null;
            Exam exam = h.ExamSlug == "practice" ? await PracticeExam(h) : ExamOf(h.ExamSlug);
            if (exam == null && h.ExamSlug != "practice")
            {
                try { var all = await Services.Api.Exams(); exam = all.FirstOrDefault(x => x.Slug == h.ExamSlug); }
                catch (Exception) { }
            }
            if (raw == null || exam == null)
            {
                // The "couldn't be opened" message appears only when the detail exists for a
                // non-practice test. All other failures get the message about analysis being kept
                // for the last 5 tests.
                MainWindow.Current.Show(new MessageView(L.T("History", "इतिहास"), raw != null && h.ExamSlug != "practice" ? ExamUnreached :
                    L.T("The detailed analysis is kept for your last 5 tests only. " +
                        "This test keeps its scores.",
                        "पूरा विश्लेषण सिर्फ़ आपके पिछले 5 टेस्ट के लिए रहता है। इस टेस्ट के स्कोर सेव हैं।"), "confused"));
                return;
            }
            v = exam.FindVariant(h.VariantId);
            MainWindow.Current.Show(new ResultView(new ResultContext
            {
                Exam = exam, Variant = v, PassageTitle = h.PassageTitle, PassageId = h.PassageId,
                Keyboard = h.Keyboard ?? v.Keyboards.FirstOrDefault(),
                Raw = raw,
                Rules = ScreenOverrides.RulesFromCodes(h.CustomRules),
                ReviewDate = When(h),
                HistoryId = h.Id,
                OnRetry = async () => await Retake(h),
                OnNext = () => MainWindow.Current.Show(new HistoryView())
            }));
        }

        static string ExamUnreached => L.T("This test's exam couldn't be opened. Check your internet and try again.", "इस टेस्ट की परीक्षा नहीं खुली। इंटरनेट देखकर फिर कोशिश करें।");

        static async Task<Exam> PracticeExam(HistoryEntry h)
        {
            // Custom-time runs have no variant; their settings are stored whole.
            if (h.VariantId != null && h.VariantId != "custom") return null;
            // Settings saved for this run take priority. Otherwise FallbackRun rebuilds plausible
            // settings from the entry itself.
            var cfg = Store.PracticeRun(h.Id) ?? FallbackRun(h);
            RuleSource src = null;
            // The rule source is looked up only for non-"standard" rules. A network failure leaves
            // src null, and Practice.Build is still called with it.
            if (cfg.Rules != "standard")
            {
                try { var sources = Practice.RuleSources(await Services.Api.Exams());
                      src = Practice.FindSource(sources, cfg.Rules); }
                catch (Exception) { }
            }
            return Practice.Build(cfg, src).Item1;
        }

        // A practice attempt saved by an older build, which didn't keep its settings.
        static PracticeConfig FallbackRun(HistoryEntry h)
        {
            // With no stored keyboard, the script of the entry's language picks "mangal-inscript"
            // for Devanagari and "qwerty" for anything else.
            string kb = h.Keyboard ?? (Labels.Devanagari(h.Language) ? "mangal-inscript" : "qwerty");
            double min = h.ElapsedSec / 60.0;
            return Practice.Default.With(x =>
            {
                x.Keyboard = kb;
                // Chooses the first standard duration that is at least the elapsed minutes, less a
                // 0.05 tolerance. Example: 598 s is 9.97 min, so with durations 5 and 10 it picks
                // 10. The cast to double? makes "none matched" come back as null rather than 0, so
                // ?? falls to the longest duration.
                x.DurationMin = Practice.Durations.Cast<double?>()
                    .FirstOrDefault(d => d >= min - 0.05) ?? Practice.Durations.Last();
                x.TargetWpm = Practice.DefaultTarget(kb);
            });
        }

        static async Task Retake(HistoryEntry h)
        {
            // A practice retake opens the practice screen with the same passage id and needs no
            // network.
            if (h.ExamSlug == "practice")
            {
                MainWindow.Current.Show(new PracticeView(h.PassageId));
                return;
            }
            Exam exam = null;
            Passage passage = null;
            try
            {
                var exams = await Services.Api.Exams();
                exam = exams.FirstOrDefault(x => x.Slug == h.ExamSlug);
                // Both fetches sit in one try. A failure in either leaves the values null and is
                // handled by the checks that follow.
                passage = !string.IsNullOrEmpty(h.PassageId) ? await Services.Api.Passage(h.PassageId) : null;
            }
            catch (Exception) { }
            if (exam == null) { MainWindow.Current.Show(new MessageView(L.T("History", "इतिहास"), ExamUnreached, "confused")); return; }
            // If the passage cannot be loaded or has no text, the exam's own page opens so a new
            // passage can be picked. A retake only runs the same passage when its text came back.
            if (passage == null || string.IsNullOrEmpty(passage.Text))
            {
                MainWindow.Current.Show(new ExamView(exam));
                return;
            }
            // Starts the same exam variant with the entry's keyboard and passage, beginning from
            // the instructions screen.
            new ExamRunner(exam, exam.FindVariant(h.VariantId), h.Keyboard, passage).ShowInstructions();
        }
    }
}
