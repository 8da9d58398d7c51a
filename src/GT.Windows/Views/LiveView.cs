/*
 * Shows the daily live typing test page: it fetches the live-test state from the server, draws a
 * header with a countdown, one card per exam track, a leaderboard for the chosen track and day, a
 * rules card and a questions section. Every state change goes through Render, which rebuilds the
 * whole page from the private fields and can keep the scroll position. LoadInfo fetches the live
 * state and measures the offset to the server's clock, then calls LoadBoard. LoadBoard fetches the
 * board for the chosen track and day. A 30-second timer redraws the countdowns and calls LoadInfo
 * again once the current window's open or close time has passed. The practise buttons load the
 * exam, variant and passage and open them in ExamRunner.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GT.Core.Api;
using GT.Core.Models;
using GT.Windows.Views.Learn;
using static GT.Core.Text.Js;
using MW = System.Windows.Media;

namespace GT.Windows.Views
{
    /// <summary>The daily live typing test page. Everyone types the same exam passage on its real
    /// rules, and signed-in students are ranked on a live leaderboard per exam track, for today or
    /// yesterday. The page redraws its countdowns every 30 seconds and reloads from the server
    /// when a test opens or closes.
    ///
    /// In the Windows app the live test is practice only: ranked tries are made on the website.</summary>
    public class LiveView : UserControl
    {
        /// <summary>
        /// Base address for the sign-in link; the banner adds the login path and an escaped return
        /// path to it.
        /// </summary>
        const string Site = "https://exam-practice.example";
        /// The page only says how many students took a test from this many on.
        const int ShowPeopleFrom = 20;

        /// <summary>
        /// Latest server answer, null until the first successful load. A later failed reload keeps
        /// the previous value rather than clearing it.
        /// </summary>
        GtApi.LiveInfo? _info;
        /// <summary>
        /// Set only when the first load fails with nothing to show; it switches Render to the retry
        /// screen.
        /// </summary>
        bool _failed;
        /// <summary>
        /// Board of the track and day chosen when the last request that was not dropped began. It
        /// is null when no track can be chosen.
        /// </summary>
        Board? _board;
        /// <summary>
        /// True from the start of a board request until a response is accepted. A dropped stale
        /// response leaves it true, and the newer request clears it.
        /// </summary>
        bool _boardLoading;
        /// <summary>
        /// Server clock minus local clock, added by Now to every countdown. It stays zero until the
        /// server reports its time.
        /// </summary>
        TimeSpan _skew;
        /// <summary>
        /// Stops Practise from running twice while its network calls are still pending.
        /// </summary>
        bool _opening;
        /// <summary>
        /// Scroll viewer made by the last Render. Render reads its offset before Finish replaces
        /// it.
        /// </summary>
        ScrollViewer? _scroll;
        /// <summary>
        /// Error text shown in red at the top of the leaderboard card. Setting a new board or
        /// opening a practice run clears it.
        /// </summary>
        string? _message;
        /// <summary>
        /// Empty means "follow the default track" (the first test). A chip click sets a real track
        /// id.
        /// </summary>
        string _track = "";
        /// Which day's board is showing ("today" or "yesterday").
        string _day = "today";
        /// <summary>
        /// Runs only while the page is loaded: Loaded starts it and Unloaded stops it.
        /// </summary>
        readonly System.Windows.Threading.DispatcherTimer _tick = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Wires the load, unload and tick events after the first draw.
        /// </summary>
        public LiveView()
        {
            // First draw, with no data yet: _info is null and _failed is false, so Render shows
            // the loading blocks.
            Render();
            Loaded += (_, _) =>
            {
                // Fetches only the first time the page loads. A page that is shown again keeps its
                // data and relies on the timer, and after a failure the retry button does the
                // fetch.
                if (_info == null && !_failed) LoadInfo();
                _tick.Start();
            };
            Unloaded += (_, _) => _tick.Stop();
            // Does nothing before data arrives. After that, each tick either refetches or only
            // redraws.
            _tick.Tick += (_, _) =>
            {
                if (_info == null) return;
                // The deadline is ClosesAt while the test is open and OpensAt while it is shut.
                // For example, if it is open, ClosesAt is 14:00 and Now is 14:00:10, the page
                // reloads to get the new state. Before the deadline it only redraws the
                // countdowns.
                if (Now >= (_info.Open ? _info.ClosesAt : _info.OpensAt)) LoadInfo();
                else Render(keepScroll: true);
            };
        }

        /// The time used for every countdown: our clock plus the measured offset to the server's,
        /// so a fast device can't click into a window a second early (and a slow one not miss it).
        DateTime Now => DateTime.UtcNow + _skew;

        /// <summary>
        /// Text helper behind almost every label on this page, so all text goes through the same
        /// two calls.
        /// </summary>
        static TextBlock T(string text, double size, FontWeight weight, string brush) => P.Hi(Ui.Text(text, size, weight, brush));
        /// <summary>
        /// Opens the address through the shell. Any exception is caught and dropped, so a failed
        /// launch does nothing.
        /// </summary>
        static void Browse(string url) { try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true }); } catch (Exception) { } }
        /// "8:00 AM" for an hour of the day; hour 24 is midnight ending the day.
        static string Hour(int h) => $"{(h + 11) % 12 + 1}:00 {(h < 12 || h == 24 ? "AM" : "PM")}";
        /// "8 AM" in a sentence.
        static string HourShort(int h) => $"{(h % 12 == 0 ? 12 : h % 12)} {(h < 12 || h == 24 ? "AM" : "PM")}";
        /// <summary>
        /// Rounds to the nearest whole minute, halves away from zero, with a floor of 1 minute. So
        /// 89.5 minutes gives "1 h 30 min", 59.4 gives "59 min", and zero or negative times give "1
        /// min".
        /// </summary>
        static string Until(TimeSpan d)
        {
            var mins = Math.Max(1, (int)Math.Round(d.TotalMinutes, MidpointRounding.AwayFromZero));
            int h = mins / 60, m = mins % 60;
            return h <= 0 ? L.T($"{m} min", $"{m} मिनट") : L.T($"{h} h {m} min", $"{h} घंटे {m} मिनट");
        }

        /// <summary>
        /// Only the exact value "hindi" gets the Hindi label; any other language string is labelled
        /// English.
        /// </summary>
        static string LangLabel(string language) => language == "hindi" ? L.T("Hindi", "हिन्दी") : L.T("English", "अंग्रेज़ी");

        /// Which test's leaderboard is being watched. Defaults to the first one; the chips
        /// switch it.
        string Shown => _track != "" ? _track : _info?.Tests.FirstOrDefault()?.TrackId ?? "";

        /// <summary>
        /// Called on load, by the timer, and by retry. It runs as async void, so callers neither
        /// wait for it nor see its exceptions.
        /// </summary>
        async void LoadInfo()
        {
            var info = await Services.Api.Live(Store.ClientId);
            // A null answer sets _failed only when nothing has been loaded yet. With data already
            // showing, the old data stays and the page is just redrawn.
            if (info == null) { if (_info == null) _failed = true; Render(); return; }
            _failed = false;
            _info = info;
            // Skipped when the server sends no time. Example: server 10:00:05, local 10:00:00, so
            // the skew is +5 s and Now runs five seconds ahead of the local clock.
            if (info.Now != default) _skew = info.Now.ToUniversalTime() - DateTime.UtcNow;
            Render();
            // The board depends on the new info (its Day and Yesterday values and the track list),
            // so it is loaded only after _info is set.
            LoadBoard();
        }

        /// <summary>
        /// Fetches the board for Shown and _day. It marks itself loading first so the board card
        /// shows a grey block while waiting.
        /// </summary>
        async void LoadBoard()
        {
            var info = _info; var track = Shown;
            // With no info or no tests there is no track to ask for, so the board is cleared
            // instead of fetched.
            if (info == null || track == "") { _board = null; Render(keepScroll: true); return; }
            _boardLoading = true; Render(keepScroll: true);
            // Saves _track, not Shown, so that a later chip click, even onto the default track,
            // makes this response stale.
            var day = _day; var want = _track;
            // "today" uses the server's Day value and any other day string uses Yesterday.
            var b = await Services.Api.LiveBoardOf(track, day == "today" ? info.Day : info.Yesterday, Store.ClientId);
            if (day != _day || want != _track) return; // a later request already won
            // A fresh board also clears any old error message.
            _board = b; _boardLoading = false; _message = null; Render(keepScroll: true);
        }

        /// <summary>
        /// Builds the whole page again from the fields; nothing is updated in place. Callers pass
        /// keepScroll when the change should not jump the page to the top.
        /// </summary>
        void Render(bool keepScroll = false)
        {
            // The old viewer's offset is read here, before Finish replaces it. Without keepScroll
            // the offset is 0 and the page stays at the top.
            double offset = keepScroll ? _scroll?.VerticalOffset ?? 0 : 0;
            var col = Ui.Column();
            col.Margin = new Thickness(24, 40, 24, 48);

            // Retry screen. It is shown only when the first load failed, so it never hides data
            // that has already loaded.
            if (_failed)
            {
                var box = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 24, 0, 0) };
                box.Children.Add(Ui.Pingu("nap", 110));
                box.Children.Add(P.Center(P.M(T(L.T("Daily live typing test", "डेली लाइव टाइपिंग टेस्ट"), 30, FontWeights.Black, "InkStrong"), 0, 16, 0, 0)));
                box.Children.Add(P.Center(P.M(T(L.T("The live test can't be reached right now. Please try again in a minute.", "लाइव टेस्ट अभी नहीं खुल रहा। एक मिनट बाद फिर कोशिश करें।"), 16, FontWeights.Bold, "Muted"), 0, 16, 0, 0)));
                // Clears the flag and redraws before fetching, so the loading blocks show while
                // the request is in flight. If the request fails again, the retry screen comes
                // back.
                var retry = P.Btn(L.T("Try again", "फिर कोशिश करें"), "BtnSecondary", () => { _failed = false; Render(); LoadInfo(); }, upper: true);
                retry.HorizontalAlignment = HorizontalAlignment.Center;
                retry.Margin = new Thickness(0, 20, 0, 0);
                box.Children.Add(retry);
                col.Children.Add(box);
                Finish(col, offset);
                return;
            }

            // Hero handles a null _info itself, so it goes on the page in both the loading state
            // and the loaded state.
            col.Children.Add(Hero());
            if (_info == null)
            {
                // Loading: one grey block where the content will go.
                col.Children.Add(Grey(160, 24));
                // Two placeholder blocks side by side, standing in for the test cards.
                col.Children.Add(P.Cols(2, Grey(224, 24), Grey(224, 24)));
                Finish(col, offset);
                return;
            }

            // Signing in is how a student gets a rank.
            var sign = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 14, FontWeight = FontWeights.Bold, Foreground = Ui.B("InkStrong"), FontFamily = Ui.F("Hindi") };
            // The link text is a Hyperlink inside the wrapping TextBlock, so it flows with the
            // sentence after it.
            var link = new System.Windows.Documents.Hyperlink(new System.Windows.Documents.Run(L.T("Sign in", "साइन इन करें"))) { FontWeight = FontWeights.Black, Foreground = Ui.B("Blue") };
            // Sends the sign-in page a return path of "/live", escaped as a query value.
            link.Click += (_, _) => Browse(Site + "/login?next=" + Uri.EscapeDataString("/live"));
            sign.Inlines.Add(link);
            sign.Inlines.Add(" " + L.T("to be ranked. Guests can type the test and see where they would stand.", "ताकि रैंक मिले। गेस्ट टेस्ट दे सकते हैं और देख सकते हैं कि वे कहाँ होते।"));
            sign.Inlines.Add(new System.Windows.Documents.LineBreak());
            // Same line of text, set smaller and muted after the line break.
            sign.Inlines.Add(new System.Windows.Documents.Run(L.T("In the Windows app the live test is practice for now: ranked tries are on the website.", "Windows ऐप में अभी लाइव टेस्ट सिर्फ़ अभ्यास है: रैंक वाली कोशिशें वेबसाइट पर होती हैं।")) { FontWeight = FontWeights.SemiBold, Foreground = Ui.B("Muted"), FontSize = 13 });
            col.Children.Add(new Border
            {
                Margin = new Thickness(0, 16, 0, 0),
                Padding = new Thickness(16, 12, 16, 12),
                CornerRadius = new CornerRadius(16),
                BorderThickness = new Thickness(2),
                BorderBrush = Ui.B("Blue"),
                Background = Ui.B("BlueSoft"),
                Child = sign,
            });

            // Today's test cards — one per exam track, up to three side by side. Negative right
            // margin so the grid ends flush (WPF has no gap property).
            var cards = new System.Windows.Controls.Primitives.UniformGrid
            {
                Columns = _info.Tests.Count > 2 ? 3 : 2,
                Margin = new Thickness(0, 24, -16, 0),
            };
            // One card per test in _info.Tests. With four tests the grid uses three columns, so
            // the fourth card starts a second row.
            foreach (var test in _info.Tests) cards.Children.Add(TestCard(test));
            col.Children.Add(cards);

            // The board section reads _board, _boardLoading and _message, so it shows whatever
            // state LoadBoard has reached.
            col.Children.Add(BoardSection());

            // The rules card reads the wpm limits from _info.BoardLimit.
            col.Children.Add(Fair());

            // The questions section comes last; it lists the exam chips and the FAQ.
            col.Children.Add(Questions());

            Finish(col, offset);
        }

        /// <summary>
        /// Puts the new viewer in as Content. The saved offset can only be applied after layout
        /// gives the new viewer its height, so it is queued at Loaded priority.
        /// </summary>
        void Finish(StackPanel col, double offset)
        {
            _scroll = Ui.Scroll(col);
            Content = _scroll;
            // An offset of 0 needs no restore, because a new viewer already starts at the top.
            if (offset > 0) Dispatcher.BeginInvoke(new Action(() => _scroll.ScrollToVerticalOffset(offset)),
                System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Rounded grey placeholder of the given height and top margin, used only while loading.
        /// </summary>
        static Border Grey(double h, double top) => new Border
        {
            Height = h, CornerRadius = new CornerRadius(24), Background = Ui.B("Surface2"),
            Margin = new Thickness(0, top, 16, 0),
        };

        /// A solid dot, drawn as a round Border.
        static FrameworkElement Dot(bool on, double size = 8) => new Border
        {
            Width = size, Height = size, CornerRadius = new CornerRadius(size / 2),
            Background = Ui.B(on ? "Red" : "LineStrong"), VerticalAlignment = VerticalAlignment.Center,
        };

        // ---- Sections --------------------------------------------------------

        UIElement Hero()
        {
            // Mascot docked left with the text beside it. It is drawn in the loading, open and
            // closed states.
            var outer = new DockPanel();
            // Comparing with "== true" makes a null _info count as closed, so the loading state
            // gets the "cozy" mascot.
            var mascot = Ui.Pingu(_info?.Open == true ? "cheer" : "cozy", 96);
            mascot.Margin = new Thickness(0, 0, 20, 0);
            DockPanel.SetDock(mascot, Dock.Left);
            outer.Children.Add(mascot);

            var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            // Without data there are no hours or try counts to show, so only the general
            // description appears.
            if (_info == null)
            {
                text.Children.Add(T(L.T("Daily live typing test", "डेली लाइव टाइपिंग टेस्ट"), 30, FontWeights.Black, "InkStrong"));
                text.Children.Add(P.M(T(L.T("One new passage for everyone, every day, typed on real exam rules and ranked on a live leaderboard.", "हर दिन सबके लिए एक नया पैसेज, असली परीक्षा के नियमों पर, और लाइव लीडरबोर्ड पर रैंक।"), 16, FontWeights.SemiBold, "Muted"), 0, 4, 0, 0));
            }
            else
            {
                // Status pill.
                var pill = new StackPanel { Orientation = Orientation.Horizontal };
                // The dot and the pill border are red only while the test is open.
                pill.Children.Add(Dot(_info.Open));
                pill.Children.Add(P.M(T((_info.Open ? L.T("Live now", "अभी लाइव") : L.T("Closed", "बंद")).ToUpperInvariant(), 12, FontWeights.Black, _info.Open ? "Red" : "Muted"), 8, 0, 0, 0));
                text.Children.Add(new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    CornerRadius = new CornerRadius(999),
                    BorderThickness = new Thickness(2),
                    BorderBrush = Ui.B(_info.Open ? "Red" : "LineStrong"),
                    Padding = new Thickness(12, 4, 12, 4),
                    Child = pill,
                });
                text.Children.Add(P.M(T(L.T("Daily live typing test", "डेली लाइव टाइपिंग टेस्ट"), 30, FontWeights.Black, "InkStrong"), 0, 8, 0, 0));
                // Example: From 8 and To 20 give "8:00 AM – 8:00 PM".
                var hours = Hour(_info.From) + " – " + Hour(_info.To);
                text.Children.Add(P.M(T(L.T($"One new passage for everyone, every day from {hours} (India time). Up to {_info.Attempts} tries; your best one is ranked.", $"हर दिन सबके लिए एक नया पैसेज, {hours} (भारतीय समय)। {_info.Attempts} कोशिशें तक; सबसे अच्छी रैंक होगी।"), 16, FontWeights.SemiBold, "Muted"), 0, 4, 0, 0));
                var when = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
                when.Children.Add(P.Icon("🕒", 15, "Blue"));
                // Counts down with the server-adjusted Now, to ClosesAt while open and to OpensAt
                // otherwise. Example: 95 minutes left shows "Closes in 1 h 35 min". Each 30-second
                // tick redraws this line.
                when.Children.Add(P.M(T(_info.Open ? L.T($"Closes in {Until(_info.ClosesAt - Now)}. Ranks are final at {Hour(_info.To)}.", $"{Until(_info.ClosesAt - Now)} में बंद। रैंक {Hour(_info.To)} पर फ़ाइनल।")
                                        : L.T($"Next test opens in {Until(_info.OpensAt - Now)}.", $"अगला टेस्ट {Until(_info.OpensAt - Now)} में खुलेगा।"), 14, FontWeights.Black, "InkStrong"), 8, 0, 0, 0));
                text.Children.Add(when);
            }

            outer.Children.Add(text);
            return Ui.Card(outer, new Thickness(24));
        }

        /// <summary>
        /// Card for one exam track: details docked at the top and the action button docked at the
        /// bottom. LastChildFill is false so the button stays at the bottom.
        /// </summary>
        UIElement TestCard(GtApi.LiveTest test)
        {
            var inner = new DockPanel { LastChildFill = false };

            var top = new StackPanel();
            // Status dot sits top-right; the docked dot goes in before the label that fills the rest.
            var head = new DockPanel();
            // The null-forgiving operator holds because only Render calls this, and only after its
            // null check.
            if (_info!.Open)
            {
                var dot = Dot(true);
                DockPanel.SetDock(dot, Dock.Right);
                head.Children.Add(dot);
            }
            head.Children.Add(T(LangLabel(test.Language).ToUpperInvariant(), 12, FontWeights.Black, "Muted"));
            top.Children.Add(head);
            top.Children.Add(P.M(T(test.ExamName + " · " + test.VariantLabel, 20, FontWeights.Black, "InkStrong"), 0, 4, 0, 0));
            // Seconds rounded to whole minutes, halves up: 600 s shows "10 min" and 450 s shows "8
            // min".
            var m = (int)Math.Round(test.DurationSec / 60.0, MidpointRounding.AwayFromZero);
            top.Children.Add(P.M(T("🕒 " + L.T($"{m} min", $"{m} मिनट") + "    📅 " + L.T("New passage daily", "रोज़ नया पैसेज"), 14, FontWeights.Bold, "Muted"), 0, 4, 0, 0));

            // News-day chip: the date of the news the passage is from.
            if (!string.IsNullOrEmpty(test.NewsDay) && DateTime.TryParseExact(test.NewsDay, "yyyy-MM-dd",
                 System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var nd))
            {
                // The chip appears only when NewsDay parses exactly as yyyy-MM-dd; any other text
                // leaves it out. The date then shows as day and month, such as "5 March".
                var locale = System.Globalization.CultureInfo.GetCultureInfo(L.Hi ? "hi-IN" : "en-IN");
                top.Children.Add(new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(0, 12, 0, 0),
                    Padding = new Thickness(10, 4, 10, 4),
                    CornerRadius = new CornerRadius(12),
                    Background = Ui.B("BlueSoft"),
                    Child = T("📰 " + L.T("Today's current affairs · news of " + nd.ToString("d MMMM", locale), "आज के करेंट अफ़ेयर्स · " + nd.ToString("d MMMM", locale) + " की खबर"), 12, FontWeights.Black, "Blue"),
                });
            }

            // The title stays on one line and is cut with an ellipsis; the tooltip shows the full
            // title.
            if (!string.IsNullOrEmpty(test.PassageTitle))
            {
                var title = T("“" + test.PassageTitle + "”", 14, FontWeights.ExtraBold, "Ink");
                title.TextWrapping = TextWrapping.NoWrap; // never wrap mid-line
                title.TextTrimming = TextTrimming.CharacterEllipsis;
                title.ToolTip = test.PassageTitle;
                top.Children.Add(P.M(title, 0, 8, 0, 0));
            }
            // Below ShowPeopleFrom (20) the count is not shown at all.
            if (test.People >= ShowPeopleFrom)
                top.Children.Add(P.M(T(L.T($"{test.People} students have typed it today", $"आज {test.People} छात्रों ने टाइप किया"), 14, FontWeights.Bold, "Muted"), 0, 4, 0, 0));

            DockPanel.SetDock(top, Dock.Top);
            inner.Children.Add(top);

            var action = new StackPanel { Margin = new Thickness(0, 16, 0, 0) };
            Button btn;
            // Locked when the test is not open or has no passage id. Closed picks the label:
            // "closed for today" once Closed is set, otherwise "opens at From" (not open and not
            // yet closed).
            if (!_info.Open || string.IsNullOrEmpty(test.PassageId))
            {
                btn = P.Btn("🔒  " + (_info.Closed ? L.T("Closed for today", "आज के लिए बंद") : L.T($"Opens at {Hour(_info.From)}", $"{Hour(_info.From)} पर खुलेगा")),
                    "BtnSecondary", () => { }, upper: true);
                // Disabled and dimmed, and its click action is empty as well.
                btn.IsEnabled = false;
                btn.Opacity = 0.6;
            }
            else
                btn = P.Btn(L.T("Practise it (not ranked)", "अभ्यास करें (रैंक नहीं)"), "BtnPrimary", () => Practise(test), upper: true);
            btn.HorizontalAlignment = HorizontalAlignment.Stretch;
            // Not focusable, so the button does not take keyboard focus when clicked.
            btn.Focusable = false;
            action.Children.Add(btn);
            DockPanel.SetDock(action, Dock.Bottom);
            inner.Children.Add(action);

            // The right and bottom margins space the cards apart; the grid's negative right margin
            // cancels the last column's margin.
            var card = Ui.Card(inner, new Thickness(20));
            card.Margin = new Thickness(0, 0, 16, 16);
            return card;
        }

        /// <summary>Open the exam's typing test on today's passage, for practice.</summary>
        async void Practise(GtApi.LiveTest test)
        {
            // Ignores clicks while a previous open is still loading. The finally block clears the
            // flag on every exit, including early returns and exceptions.
            if (_opening) return;
            _opening = true;
            try
            {
                // Finds the exam by slug and then the variant. The passage is fetched only if both
                // are found.
                var exams = await Services.Api.Exams();
                var exam = exams.FirstOrDefault(e => e.Slug == test.Exam);
                var variant = exam?.FindVariant(test.Variant);
                var passage = exam != null && variant != null ? await Services.Api.Passage(test.PassageId!) : null;
                // Any missing piece, or a passage with empty text, shows an error above the board
                // instead of opening a run.
                if (exam == null || variant == null || passage == null || string.IsNullOrEmpty(passage.Text))
                {
                    MessageText(L.T("Today's passage couldn't be opened. Check your internet and try again.", "आज का पैसेज नहीं खुला। इंटरनेट देखकर फिर कोशिश करें।"));
                    return;
                }
                _message = null;
                // Uses the variant's first keyboard, or "qwerty" when it lists none.
                new ExamRunner(exam, variant, variant.Keyboards.FirstOrDefault() ?? "qwerty", passage).ShowInstructions();
            }
            finally { _opening = false; }
        }

        /// <summary>Dev-console hook: show a day's board (today/yesterday) and optionally open
        /// a test's practice mode, once the page has loaded.</summary>
        public async System.Threading.Tasks.Task Dev(string? day, int practise)
        {
            // Waits at most 50 × 200 ms = 10 seconds for the data or a failure, whichever comes
            // first.
            for (int i = 0; i < 50 && _info == null && !_failed; i++) await System.Threading.Tasks.Task.Delay(200);
            if (_info == null) return;
            // Uses the day string as given; the value "today" selects Day and any other value
            // selects Yesterday in LoadBoard.
            if (day != null) { _day = day; LoadBoard(); }
            // Index into _info.Tests. Values out of range, such as -1, skip practice.
            if (practise >= 0 && practise < _info.Tests.Count) Practise(_info.Tests[practise]);
        }

        /// <summary>
        /// Redraws keeping the scroll position, so the message appears without jumping to the top.
        /// </summary>
        void MessageText(string m) { _message = m; Render(keepScroll: true); }

        /// <summary>
        /// Leaderboard card: an optional message, the title with the day switch, the track chips, a
        /// note, and then the board itself.
        /// </summary>
        UIElement BoardSection()
        {
            var inner = new StackPanel();
            if (_message != null) inner.Children.Add(P.M(T(_message, 14, FontWeights.Bold, "Red"), 0, 0, 0, 12));

            // Section row: title on the left, which day's board on the right.
            var row = new DockPanel();
            var switcher = new StackPanel { Orientation = Orientation.Horizontal };
            // Fixed two-day switch. The selected pill gets a blue background and white text.
            foreach (var d in new[] { "today", "yesterday" })
            {
                var sel = _day == d;
                var lbl = T((d == "today" ? L.T("Today", "आज") : L.T("Yesterday", "कल")).ToUpperInvariant(), 12, FontWeights.Black, "Muted");
                if (sel) lbl.Foreground = MW.Brushes.White;
                var pill = new Border
                {
                    CornerRadius = new CornerRadius(8),
                    Padding = new Thickness(12, 6, 12, 6),
                    Background = sel ? Ui.B("Blue") : MW.Brushes.Transparent,
                    Child = lbl,
                    Cursor = System.Windows.Input.Cursors.Hand,
                };
                // Clicking the pill already selected does nothing. Any other click switches the
                // day and reloads, which first shows the loading block.
                pill.MouseLeftButtonUp += (_, _) => { if (_day != d) { _day = d; LoadBoard(); } };
                switcher.Children.Add(pill);
            }
            var switcherBox = new Border
            {
                CornerRadius = new CornerRadius(12), BorderThickness = new Thickness(2), BorderBrush = Ui.B("Line"),
                Padding = new Thickness(2), Child = switcher, VerticalAlignment = VerticalAlignment.Center,
            };
            DockPanel.SetDock(switcherBox, Dock.Right);
            row.Children.Add(switcherBox);

            var title = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            title.Children.Add(P.Icon("🏆", 20, "YellowDark"));
            title.Children.Add(P.M(T(L.T("Live leaderboard", "लाइव लीडरबोर्ड"), 20, FontWeights.Black, "InkStrong"), 8, 0, 0, 0));
            row.Children.Add(title);
            inner.Children.Add(row);

            // Which test's board: one chip per exam track.
            var chips = new WrapPanel { Margin = new Thickness(0, 12, 0, 0) };
            // Reached only from Render after the null check, so _info is set here.
            foreach (var test in _info!.Tests)
            {
                // Compares with Shown, so while _track is empty the first test's chip is the one
                // shown as selected.
                var sel = Shown == test.TrackId;
                var chip = Ui.Chip(LangLabel(test.Language) + " · " + test.ExamName, sel ? "Blue" : "Muted", sel ? "BlueSoft" : null, sel ? "Blue" : "Line");
                chip.Margin = new Thickness(0, 0, 8, 8);
                chip.Cursor = System.Windows.Input.Cursors.Hand;
                var id = test.TrackId;
                // Compares with Shown too, so clicking the default chip while _track is empty does
                // not start a reload.
                chip.MouseLeftButtonUp += (_, _) => { if (Shown != id) { _track = id; LoadBoard(); } };
                chips.Children.Add(chip);
            }
            inner.Children.Add(chips);

            // Today's board is called provisional until Closed is set, which includes the hours
            // before it opens. Yesterday's board is always final.
            var note = _day == "today" && !_info.Closed
                ? L.T("Each signed-in student's best try so far. Ranks are final when the test closes.", "हर साइन-इन छात्र की अब तक की सबसे अच्छी कोशिश। टेस्ट बंद होने पर रैंक फ़ाइनल।")
                : L.T("Final ranks.", "फ़ाइनल रैंक।");
            // Looks up yesterday's count for the shown track; a missing track counts as 0. The
            // count is added only from ShowPeopleFrom up, for example 35 but not 12.
            if (_day == "yesterday" && (_info.YesterdayPeople.FirstOrDefault(y => y.TrackId == Shown)?.People ?? 0) is var yp && yp >= ShowPeopleFrom)
                note += " " + L.T($"{yp} students took yesterday's test.", $"कल {yp} छात्रों ने टेस्ट दिया।");
            inner.Children.Add(P.M(T(note, 14, FontWeights.SemiBold, "Muted"), 0, 4, 0, 0));

            UIElement content;
            // Grey block of fixed height while LoadBoard is waiting.
            if (_boardLoading) content = new Border { Height = 192, CornerRadius = new CornerRadius(16), Background = Ui.B("Surface2") };
            else if (_board == null || _board.Top.Count == 0)
                content = new Border
                {
                    CornerRadius = new CornerRadius(16), BorderThickness = new Thickness(2), BorderBrush = Ui.B("LineStrong"),
                    Padding = new Thickness(16), Child = T(_day == "today"
                        ? (_info.Open ? L.T("No ranks yet today. Take the test and be the first on the board.", "आज अभी कोई रैंक नहीं। टेस्ट दें और बोर्ड पर पहले आएँ।") : L.T("Today's board fills up when the test opens.", "टेस्ट खुलने पर आज का बोर्ड भरेगा।"))
                        : L.T("No ranks for yesterday.", "कल की कोई रैंक नहीं।"), 14, FontWeights.Bold, "Muted"),
                };
            else
                content = Boards.List(_board.Top, _board.Mine, true, "wpm");
            // Wraps whichever of the three contents was chosen, with the same top margin for each.
            inner.Children.Add(new Border { Margin = new Thickness(0, 12, 0, 0), Child = content });

            var card = Ui.Card(inner, new Thickness(20));
            card.Margin = new Thickness(0, 16, 0, 0);
            return card;
        }

        /// <summary>
        /// Rules card: a heading and four bulleted lines of fixed text. Only the wpm limits come
        /// from the server.
        /// </summary>
        UIElement Fair()
        {
            var inner = new StackPanel();
            var head = new StackPanel { Orientation = Orientation.Horizontal };
            head.Children.Add(P.Icon("🛡", 18, "GreenDark"));
            head.Children.Add(P.M(T(L.T("Fair for everyone", "सबके लिए बराबर"), 18, FontWeights.Black, "InkStrong"), 8, 0, 0, 0));
            inner.Children.Add(head);
            // Per-language wpm limits from the server; a missing key shows as 0.
            double tEn = _info!.BoardLimit.TryGetValue("english", out var a) ? a : 0, tHi = _info.BoardLimit.TryGetValue("hindi", out var b) ? b : 0;
            foreach (var line in new[]
            {
                L.T("Exact exam rules: the exam's own time, passage and backspace rule. Practice helpers are off.", "परीक्षा के असली नियम: उसी का समय, पैसेज और बैकस्पेस नियम। प्रैक्टिस हेल्पर बंद।"),
                L.T("Changing typing rules in Settings, or pausing for more than a minute in total, keeps a try off the board.", "सेटिंग्स में टाइपिंग नियम बदलने या कुल एक मिनट से ज़्यादा रुकने पर कोशिश बोर्ड पर नहीं आती।"),
                L.T("Our server scores every try again and checks its clock, so speed-up tricks don't work.", "हमारा सर्वर हर कोशिश को दोबारा जाँचता है और उसका समय भी, इसलिए स्पीड बढ़ाने वाली चालें काम नहीं करतीं।"),
                L.T($"Very fast tries (above {ToJsString(tEn)} wpm English, {ToJsString(tHi)} wpm Hindi) are checked by our team first.", $"बहुत तेज़ कोशिशें (अंग्रेज़ी {ToJsString(tEn)}, हिन्दी {ToJsString(tHi)} wpm से ऊपर) पहले हमारी टीम जाँचती है।"),
            })
            {
                // The bullet is docked left and the text fills the rest, so wrapped lines stay
                // indented beside the bullet.
                var line_ = new DockPanel { Margin = new Thickness(8, 4, 0, 0) };
                var bullet = Ui.Text("•", 14, FontWeights.Black, "Muted", false);
                bullet.Margin = new Thickness(0, 0, 8, 0);
                DockPanel.SetDock(bullet, Dock.Left);
                line_.Children.Add(bullet);
                line_.Children.Add(T(line, 14, FontWeights.SemiBold, "Muted"));
                inner.Children.Add(line_);
            }
            var card = Ui.Card(inner, new Thickness(20));
            card.Margin = new Thickness(0, 32, 0, 0);
            return card;
        }

        /// <summary>
        /// Exam chips (only when there are tests) and then the FAQ, which takes the hours and the
        /// try limit from _info.
        /// </summary>
        UIElement Questions()
        {
            var stack = new StackPanel { Margin = new Thickness(0, 40, 0, 0) };
            // Each track's exam, variant and length; a chip opens that exam's page.
            if (_info?.Tests.Count > 0)
            {
                stack.Children.Add(T(L.T("Exams in the live test", "लाइव टेस्ट की परीक्षाएँ"), 24, FontWeights.Black, "InkStrong"));
                var chips = new WrapPanel { Margin = new Thickness(0, 12, 0, 24) };
                // One chip per test, showing exam, variant and rounded minutes, the same rounding
                // as on the test cards.
                foreach (var j in _info.Tests)
                {
                    var chip = Ui.Chip($"{j.ExamName} · {j.VariantLabel} · {(int)Math.Round(j.DurationSec / 60.0, MidpointRounding.AwayFromZero)} {L.T("min", "मिनट")}", "Muted", null, "Line");
                    chip.Margin = new Thickness(0, 0, 8, 8);
                    chip.Cursor = System.Windows.Input.Cursors.Hand;
                    // Copied into a local per test, so each click handler goes to its own exam's
                    // page.
                    var slug = j.Exam;
                    chip.MouseLeftButtonUp += (_, _) => Nav.Go("/exams/" + slug);
                    chips.Children.Add(chip);
                }
                stack.Children.Add(chips);
            }
            // Reached only from Render after the null check, so the null-forgiving operator holds.
            int fromH = _info!.From, limit = _info.Attempts;
            stack.Children.Add(T(L.T("Questions and answers", "सवाल-जवाब"), 24, FontWeights.Black, "InkStrong"));
            // Short hour form in sentences: From 8 and To 20 read "from 8 AM to 8 PM".
            stack.Children.Add(P.Faq(new[] {
                (L.T("What is the live typing test?", "लाइव टाइपिंग टेस्ट क्या है?"),
                    L.T($"Everyone types the same new passage on the same exam rules, and signed-in students get a rank on that day's leaderboard.", $"सब एक ही नया पैसेज एक ही परीक्षा के नियमों पर टाइप करते हैं, और साइन इन किए छात्रों को उस दिन के लीडरबोर्ड पर रैंक मिलती है।")),
                (L.T("When is it open, and how many tries do I get?", "यह कब खुलता है और कितनी कोशिशें मिलती हैं?"),
                    L.T($"Every day from {HourShort(fromH)} to {HourShort(_info.To)} (India time). You get up to {limit} ranked tries and your best one counts. Starting a test uses one try.", $"हर दिन {HourShort(fromH)} से {HourShort(_info.To)} (भारतीय समय)। रैंक के लिए {limit} कोशिशें तक, सबसे अच्छी गिनी जाती है। टेस्ट शुरू करते ही एक कोशिश गिनी जाती है।")),
                (L.T("Is it free? Do I need an account?", "क्या यह मुफ़्त है? अकाउंट चाहिए?"),
                    L.T("It is free. You can type without an account, but only signed-in students are ranked.", "यह मुफ़्त है। बिना अकाउंट के भी टाइप कर सकते हैं, पर रैंक सिर्फ़ साइन इन किए छात्रों को मिलती है।")) }));
            // The section has no card, only the top margin set on the stack.
            return stack;
        }
    }
}
