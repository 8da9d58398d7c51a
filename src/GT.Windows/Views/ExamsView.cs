/*
 * Two WPF views for picking an exam typing test. ExamsView loads the exam list once it is loaded,
 * keeps only exams with no status or a "published" status, and rebuilds its category chips and
 * card grid on every search keystroke or chip click. Clicking a card opens ExamView for that exam.
 * ExamView draws variant tabs, then Select fills the facts, keyboard choice and passage list for
 * the chosen variant; passages load asynchronously and stale results are dropped. Start fetches
 * the full passage text, saves the Inscript preference and hands everything to ExamRunner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GT.Core.Models;
using static GT.Windows.Services;

namespace GT.Windows.Views
{
    /// <summary>The exam list.</summary>
    public class ExamsView : UserControl
    {
        /// <summary>
        /// Empty until the Loaded handler finishes, so any Render before then shows the "no tests
        /// yet" message instead of the loading text.
        /// </summary>
        List<Exam> _exams = new List<Exam>();
        /// <summary>
        /// Null means the "All" chip is active; otherwise it is compared directly with
        /// Exam.Category.
        /// </summary>
        string _category;
        /// <summary>
        /// Cleared and refilled by every Render, as is _grid.
        /// </summary>
        readonly WrapPanel _chips = new WrapPanel { Margin = new Thickness(0, 12, 0, 8) };
        readonly TextBox _search;
        readonly WrapPanel _grid = new WrapPanel();
        readonly TextBlock _status = Ui.Text(L.T("Loading tests…", "टेस्ट लोड हो रहे हैं…"), 15, brush: "Muted", wrap: true);

        public ExamsView(string query = null)
        {
            var page = Ui.Column(1152);
            page.Children.Add(Ui.Eyebrow(L.T("Practice the real exam screen", "असली परीक्षा जैसी स्क्रीन पर अभ्यास")));
            var h1 = Ui.H1(L.T("Exam typing tests", "परीक्षा टाइपिंग टेस्ट"));
            h1.Margin = new Thickness(0, 4, 0, 6);
            page.Children.Add(h1);
            page.Children.Add(Ui.Lead(L.T("Pick your exam. Every test copies its exam's screen, time, passage size and marking rule.", "अपनी परीक्षा चुनें। हर टेस्ट अपनी परीक्षा की स्क्रीन, समय, पैसेज की लंबाई और अंक देने का नियम अपनाता है।")));

            _search = new TextBox { Style = Ui.S("Field"), MinWidth = 420 };
            // Every keystroke rebuilds the chips and all cards from _exams.
            _search.TextChanged += (s, e) => Render();
            var hint = Ui.Text(L.T("Search: UPSSSC, CHSL, high court, हेड कांस्टेबल…", "खोजें: UPSSSC, CHSL, हाई कोर्ट, हेड कांस्टेबल…"), 15, brush: "Muted", wrap: true);
            // The hint shares the Grid cell with the TextBox and sits on top of it as a
            // placeholder, so it must ignore the mouse for clicks to reach the box.
            hint.IsHitTestVisible = false;
            hint.Margin = new Thickness(14, 0, 0, 0);
            hint.VerticalAlignment = VerticalAlignment.Center;
            _search.TextChanged += (s, e) => hint.Visibility = _search.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            var box = new Grid { HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Margin = new Thickness(0, 20, 0, 0) };
            box.Children.Add(_search);
            box.Children.Add(hint);
            page.Children.Add(box);
            // Setting Text fires both TextChanged handlers, so Render runs here against the
            // still-empty _exams; the explicit collapse keeps the hint hidden either way.
            if (!string.IsNullOrEmpty(query)) { _search.Text = query; hint.Visibility = Visibility.Collapsed; }

            page.Children.Add(_chips);
            page.Children.Add(_status);
            page.Children.Add(_grid);
            Content = Ui.Scroll(page);

            Loaded += async (s, e) =>
            {
                // An exam with a null Status counts as published; any other status is dropped
                // before counting or filtering.
                _exams = (await Api.Exams()).Where(x => x.Status == null || x.Status == "published").ToList();
                // The null-conditional skips the offline flag when no main window exists.
                MainWindow.Current?.SetOffline(!Api.Online);
                Render();
                _search.Focus();
            };
        }

        /// <summary>
        /// Treats null as empty before lowercasing; Render trims the result.
        /// </summary>
        static string Norm(string s) => (s ?? "").ToLowerInvariant();

        /// <summary>
        /// Reuses the list search on a one-element array; the exam is kept when that search returns
        /// at least one hit.
        /// </summary>
        static bool Matches(Exam e, string q) => ExamSearch.Search(new[] { e }, q).Count > 0;

        void Render()
        {
            _chips.Children.Clear();
            // The "All" count is the total loaded, not the number left after the search.
            AddChip(null, string.Format("{0} ({1})", L.T("All", "सभी"), _exams.Count));
            // Chips follow Labels.CategoryOrder and skip empty categories, so exams in a category
            // missing from that order are only reachable via "All". Example: three exams in one
            // category and none in another give "All (3)" plus one category chip.
            foreach (var category in Labels.CategoryOrder)
            {
                int n = _exams.Count(e => e.Category == category);
                if (n > 0) AddChip(category, string.Format("{0} ({1})", Labels.Category(category, L.Code), n));
            }
            string q = Norm(_search.Text).Trim();
            // Category and search filters combine with AND; the chip counts ignore the search.
            var list = _exams.Where(e => (_category == null || e.Category == _category) && Matches(e, q)).ToList();
            // Separates "nothing downloaded" from "nothing matches"; an empty string means results
            // exist and the status is hidden.
            _status.Text = _exams.Count == 0
                ? L.T("No tests yet: connect to the internet once to download them.", "अभी कोई टेस्ट नहीं: उन्हें डाउनलोड करने के लिए एक बार इंटरनेट से जुड़ें।")
                : (list.Count == 0 ? L.T("No test matches that search.", "इस खोज से कोई टेस्ट नहीं मिला।") : "");
            _status.Visibility = _status.Text.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
            _grid.Children.Clear();
            foreach (var e in list) _grid.Children.Add(Card(e));
        }

        void AddChip(string category, string label)
        {
            // With no filter, null equals null, so the "All" chip is the active one.
            bool active = _category == category;
            var chip = Ui.Chip(label, active ? "Blue" : "Muted", active ? "BlueSoft" : null, active ? "Blue" : "Line");
            chip.Cursor = Cursors.Hand;
            // Only the category changes; the search text is kept and both filters apply on the
            // rebuild.
            chip.MouseLeftButtonUp += (s, e) => { _category = category; Render(); };
            _chips.Children.Add(chip);
        }

        UIElement Card(Exam e)
        {
            var stack = new StackPanel();
            stack.Children.Add(Ui.Eyebrow(Labels.Category(e.Category, L.Code)));
            var name = Ui.Text(e.ShortName, 19, FontWeights.Black, "InkStrong", true);
            name.Margin = new Thickness(0, 4, 0, 2);
            stack.Children.Add(name);
            stack.Children.Add(Ui.Text(e.Name, 13, brush: "Muted", wrap: true));
            var chips = new WrapPanel { Margin = new Thickness(0, 10, 0, 0) };
            // One chip per variant. The duration uses Math.Round's default midpoint-to-even rule:
            // 900 s gives 15, 630 s (10.5) gives 10.
            foreach (var v in e.Variants)
                chips.Children.Add(Ui.Chip(string.Format("{0} · {1} {2} · {3} wpm",
                    Labels.Language(v.Language, L.Code), Math.Round(v.DurationSec / 60.0), L.T("min", "मिनट"), v.TargetWpm), "Muted", line: "Line"));
            stack.Children.Add(chips);

            var card = Ui.Card(stack);
            card.Width = 340;
            card.MinHeight = 150;
            card.Margin = new Thickness(0, 0, 14, 14);
            card.Cursor = Cursors.Hand;
            // Cards are recreated on each Render, so hover state does not survive a rebuild.
            card.MouseEnter += (s, ev) => card.BorderBrush = Ui.B("Primary");
            card.MouseLeave += (s, ev) => card.BorderBrush = Ui.B("Line");
            // The lambda captures this card's exam, so each card opens its own guide page.
            card.MouseLeftButtonUp += (s, ev) => MainWindow.Current.Show(new ExamView(e));
            return card;
        }
    }

    /// <summary>One exam's guide page: variant & keyboard choice, passage pick, then start.</summary>
    public class ExamView : UserControl
    {
        readonly Exam _exam;
        /// <summary>
        /// The variant currently shown; Select compares against it after awaiting to discard
        /// results for a variant the user has left.
        /// </summary>
        ExamVariant _variant;
        /// <summary>
        /// Reset to the variant's first keyboard, or "qwerty" if it lists none, each time a variant
        /// is selected.
        /// </summary>
        string _keyboard;
        /// <summary>
        /// Read from stored preferences once; written back only when a test actually starts.
        /// </summary>
        bool _osInscript = Store.Prefs.OsInscript;
        List<Passage> _passages = new List<Passage>();
        /// <summary>
        /// Null means Start falls back to the first passage in the list.
        /// </summary>
        Passage _chosen;
        readonly StackPanel _tabs = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 18, 0, 0) };
        readonly StackPanel _facts = new StackPanel { Margin = new Thickness(0, 14, 0, 0) };
        readonly StackPanel _keyboards = new StackPanel { Margin = new Thickness(0, 14, 0, 0) };
        readonly ListBox _list = new ListBox { MaxHeight = 380, BorderThickness = new Thickness(2), Margin = new Thickness(0, 8, 0, 0) };
        readonly TextBlock _listStatus = Ui.Text("", 14, brush: "Muted", wrap: true);
        readonly Button _start;

        public ExamView(Exam exam)
        {
            _exam = exam;
            var page = Ui.Column(960);
            // Returns to a fresh list with no search query.
            var back = Ui.Button("← " + L.T("All typing tests", "सभी टाइपिंग टेस्ट"), "BtnGhost", (s, e) => MainWindow.Current.Show(new ExamsView()));
            back.Content = "← " + L.T("All typing tests", "सभी टाइपिंग टेस्ट");
            back.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            page.Children.Add(back);
            page.Children.Add(Ui.Eyebrow(Labels.Category(exam.Category, L.Code) + " · " + exam.Body));
            var h1 = Ui.H1(L.T(exam.ShortName + " typing test", exam.ShortName + " टाइपिंग टेस्ट"));
            h1.Margin = new Thickness(0, 4, 0, 6);
            page.Children.Add(h1);
            page.Children.Add(Ui.Lead(string.IsNullOrEmpty(exam.Summary) ? exam.Name : exam.Summary));
            page.Children.Add(_tabs);

            // Select and BuildKeyboards refill these two panels in place.
            var box = new StackPanel { Children = { _facts, _keyboards } };
            var passTitle = Ui.Text(L.T("Passage", "पैसेज"), 13, FontWeights.Black, "InkStrong", true);
            passTitle.Margin = new Thickness(0, 18, 0, 0);
            box.Children.Add(passTitle);
            box.Children.Add(_listStatus);
            box.Children.Add(_list);
            // Each row's Tag holds its Passage; clearing the list makes the selection null, which
            // resets _chosen.
            _list.SelectionChanged += (s, e) => _chosen = (_list.SelectedItem as ListBoxItem)?.Tag as Passage;
            // Double-click starts only when a row is selected, never the fallback passage.
            _list.MouseDoubleClick += (s, e) => { if (_chosen != null) Start(); };
            _start = Ui.Button(L.T("Start a test", "टेस्ट शुरू करें"), "BtnPrimary", (s, e) => Start());
            _start.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            _start.Margin = new Thickness(0, 18, 0, 0);
            box.Children.Add(_start);
            var card = Ui.Card(box, new Thickness(20));
            card.Margin = new Thickness(0, 12, 0, 0);
            page.Children.Add(card);

            page.Children.Add(Boards.ExamBoard(exam));
            var sources = SourcesView.Box(exam);
            if (sources != null) page.Children.Add(sources);

            Content = Ui.Scroll(page);
            // Must run after _start exists, because Select disables it; the tabs are first drawn
            // with none active and Select redraws them.
            BuildTabs();
            // With no variants, Select returns at once and the passage area stays empty.
            Select(exam.Variants.FirstOrDefault());
        }

        void BuildTabs()
        {
            _tabs.Children.Clear();
            foreach (var v in _exam.Variants)
            {
                // Reference comparison against the selected variant decides the highlighted tab
                // style.
                bool on = v == _variant;
                var tab = new Button { Content = v.Label ?? "", Style = Ui.S(on ? "BtnBlue" : "BtnSecondary"), Margin = new Thickness(0, 0, 10, 0), Padding = new Thickness(16, 8, 16, 8) };
                // Each tab captures its own variant, so clicking re-runs the whole selection for
                // it.
                tab.Click += (s, e) => Select(v);
                _tabs.Children.Add(tab);
            }
        }

        async void Select(ExamVariant v)
        {
            if (v == null) return;
            _variant = v;
            // Switching variants always discards the previous keyboard choice.
            _keyboard = v.Keyboards.FirstOrDefault() ?? "qwerty";
            BuildTabs();

            _facts.Children.Clear();
            var chips = new WrapPanel();
            chips.Children.Add(Ui.Chip(L.T(string.Format("{0} min", Math.Round(v.DurationSec / 60.0)), string.Format("{0} मिनट", Math.Round(v.DurationSec / 60.0))), "Muted", line: "Line"));
            chips.Children.Add(Ui.Chip(Labels.PassageSize(v, L.Code), "Muted", line: "Line"));
            chips.Children.Add(Ui.Chip(L.T("Target", "लक्ष्य") + string.Format(" {0} wpm", v.TargetWpm), "Muted", line: "Line"));
            chips.Children.Add(Ui.Chip(Labels.Language(v.Language, L.Code), "Muted", line: "Line"));
            // Only the first marking profile is shown as a chip.
            if (v.Profiles.Count > 0) chips.Children.Add(Ui.Chip(v.Profiles[0].Label, "Muted", line: "Line"));
            _facts.Children.Add(chips);

            BuildKeyboards();

            _list.Items.Clear();
            _chosen = null;
            _listStatus.Text = L.T("Loading passages…", "पैसेज लोड हो रहे हैं…");
            // Start stays disabled while loading so it cannot fall back to the previous variant's
            // _passages, which are replaced only after the await.
            _start.IsEnabled = false;
            var passages = await Api.PassagesFor(_exam.Slug, v);
            // Rapid tab switches can finish out of order; only the load for the still-selected
            // variant may fill the list.
            if (_variant != v) return; // user switched while we waited
            MainWindow.Current?.SetOffline(!Api.Online);
            _passages = passages;
            _listStatus.Text = passages.Count == 0
                ? L.T("No passage for this test yet.", "इस टेस्ट के लिए अभी कोई पैसेज नहीं।")
                : L.T(string.Format("{0} passages · double-click one to start, or press Start for the first", passages.Count),
                      string.Format("{0} पैसेज · शुरू करने के लिए किसी पर डबल-क्लिक करें, या पहले वाले के लिए शुरू करें दबाएँ", passages.Count));
            // Rows are built in the order returned; Start without a selection takes the first.
            foreach (var p in passages)
            {
                var row = new StackPanel { Margin = new Thickness(4, 6, 4, 6) };
                row.Children.Add(Ui.Text(p.Title, 15, FontWeights.Bold, "InkStrong", true));
                var parts = new List<string>();
                if (p.WordCount.HasValue) parts.Add(p.WordCount + " " + L.T("words", "शब्द"));
                if (p.CharCount.HasValue) parts.Add(Labels.IndianNumber(p.CharCount.Value) + " " + L.T("keystrokes", "की-स्ट्रोक"));
                // The three known difficulty values get translated labels; any other value is
                // shown as stored.
                if (!string.IsNullOrEmpty(p.Difficulty)) parts.Add(p.Difficulty == "easy" ? L.T("easy", "आसान") : p.Difficulty == "medium" ? L.T("medium", "मध्यम") : p.Difficulty == "hard" ? L.T("hard", "कठिन") : p.Difficulty);
                row.Children.Add(Ui.Text(string.Join(" · ", parts), 12, brush: "Muted", wrap: true));
                _list.Items.Add(new ListBoxItem { Content = row, Tag = p });
            }
            // With zero passages Start stays disabled.
            _start.IsEnabled = passages.Count > 0;
        }

        void BuildKeyboards()
        {
            _keyboards.Children.Clear();
            // The picker hides when the variant offers at most one keyboard, except for Mangal
            // Inscript, so its checkbox still appears. Example: Keyboards = ["mangal-inscript"]
            // shows the header, one radio button and the checkbox.
            if (_variant.Keyboards.Count <= 1 && _keyboard != "mangal-inscript") return;
            _keyboards.Children.Add(Ui.Text(L.T("Keyboard", "कीबोर्ड"), 13, FontWeights.Black, "InkStrong", true));
            var row = new WrapPanel { Margin = new Thickness(0, 6, 0, 0) };
            foreach (var k in _variant.Keyboards)
            {
                var rb = new RadioButton
                {
                    Content = Labels.Keyboard(k),
                    IsChecked = k == _keyboard,
                    Margin = new Thickness(0, 0, 18, 4),
                    FontWeight = FontWeights.SemiBold,
                    GroupName = "kb",
                };
                // Rebuilding shows or hides the Inscript checkbox; IsChecked is set before this
                // handler is attached, so the rebuild does not re-trigger itself.
                rb.Checked += (s, e) => { _keyboard = k; BuildKeyboards(); };
                row.Children.Add(rb);
            }
            _keyboards.Children.Add(row);
            if (_keyboard == "mangal-inscript")
            {
                var os = new CheckBox { Content = L.T("My computer already types Hindi (Windows Inscript)", "मेरा कंप्यूटर पहले से हिंदी टाइप करता है (Windows इनस्क्रिप्ट)"), IsChecked = _osInscript, Margin = new Thickness(0, 6, 0, 0) };
                // Only the field changes here; the preference is persisted in Start.
                os.Checked += (s, e) => _osInscript = true;
                os.Unchecked += (s, e) => _osInscript = false;
                _keyboards.Children.Add(os);
            }
        }

        async void Start()
        {
            // An explicit selection wins; otherwise the first listed passage is used, and with
            // none the call does nothing.
            var p = _chosen ?? _passages.FirstOrDefault();
            if (p == null) return;
            // Disabled during the fetch so repeated clicks cannot start several runs; it is
            // re-enabled whatever the result.
            _start.IsEnabled = false;
            // The passage Id is preferred and the Slug used when Id is null.
            var full = await Api.Passage(p.Id ?? p.Slug);
            _start.IsEnabled = true;
            // A missing passage or one with empty text is reported in the list status and no
            // runner is created.
            if (full == null || string.IsNullOrEmpty(full.Text))
            {
                _listStatus.Text = L.T("This passage couldn't be opened (no internet and not saved on this computer). Pick another.",
                    "यह पैसेज नहीं खुला (इंटरनेट नहीं है और यह इस कंप्यूटर पर सेव नहीं है)। कोई दूसरा चुनें।");
                return;
            }
            // The Inscript choice is saved only once a passage has opened successfully.
            Store.Prefs.OsInscript = _osInscript;
            Store.SavePrefs();
            // The runner receives the fully fetched passage, not the summary held in the list row.
            new ExamRunner(_exam, _variant, _keyboard, full).ShowInstructions();
        }
    }
}
