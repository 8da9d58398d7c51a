/*
 * Keeps one page at a time in the window's content area, with a separate layer above it that holds
 * either a popup screen or a full-screen exam, and a header of links, language toggle, account
 * menu and update button that is rebuilt from account, language and updater state. The constructor
 * reads launch options, builds the header, shows the home page and subscribes to updater and
 * account changes before starting them. Nav parses website-style paths and query strings and shows
 * the matching page through MainWindow.Current, so the window must exist before any navigation.
 * Exam mode saves the window's style, resize mode and state once on entry and restores them on
 * leave; while it lasts, requests to show or close the popup layer are ignored, so the exam screen
 * cannot be replaced.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using GT.Windows.Typing;
using GT.Windows.Views;

namespace GT.Windows
{
    /// <summary>
    /// One window, pages swapped inside it.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>The window, once created.</summary>
        public static MainWindow Current { get; private set; }

        /// <summary>Physical key tapping.</summary>
        public PhysicalKeys Keys { get; } = new PhysicalKeys();

        /// <summary>
        /// Builds the window, wires its events and shows the first page; the handlers added here
        /// stay attached for the window's whole life.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Nav and other code reach the window only through Current, so it is set before any
            // page is shown or any header button can be clicked.
            Current = this;

            // Once the window exists: start listening to keys; stop on close.
            SourceInitialized += (s, e) => Keys.Attach(this);
            // Pairs with the Attach above, so key listening ends when the window closes.
            Closed += (s, e) => Keys.Detach();

            // --lang hi at launch: used to test Hindi.
            var args = Environment.GetCommandLineArgs();
            // The check i > 0 skips index 0, the executable's own path, and the value must follow
            // the flag: for [exe, --lang, hi], i is 1 and 2 < 3, so Lang becomes "hi"; a trailing
            // --lang with no value changes nothing.
            int i = Array.IndexOf(args, "--lang");
            if (i > 0 && i + 1 < args.Length) Store.Prefs.Lang = args[i + 1];

            // Language is settled before the header and the home page are built, so both show it
            // from the start.
            BuildNav();
            Show(new HomeView());

            // Development helpers.
            Loaded += async (s, e) => await DevOpen.Run(this);

            // BeginInvoke queues the refresh onto the window's dispatcher, so the button is
            // changed on the UI thread whichever thread raises the event.
            Updater.Changed += () => Dispatcher.BeginInvoke((Action)ShowUpdate);
            // Subscribed first, so no state change after starting goes unseen.
            Updater.Start();

            // Signing in or out rebuilds the header: History link, avatar and tooltip all depend
            // on the account.
            Account.Changed += () => Dispatcher.BeginInvoke((Action)BuildNav);
            // The account finishes loading before the uploader starts.
            Loaded += async (s, e) => { await Account.Load(); Uploader.Start(); };

            // For checking it from a capture: --menu opens the popup a moment
            // after it appears (it closes by itself the moment the window is
            // clicked otherwise).
            if (Array.IndexOf(args, "--menu") > 0)
            {
                // Fires once after six seconds; the tick stops the timer before opening the menu.
                var t = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(6) };
                // Menu_Click never reads its sender or arguments, so nulls are fine here.
                t.Tick += (_, _) => { t.Stop(); Menu_Click(null, null); };
                t.Start();
            }
        }

        /// <summary>Pages in the header (same names as the website's links).</summary>
        static readonly (string href, string en, string hi)[] NavLinks =
        {
            ("/exams", "Typing Tests", "टाइपिंग टेस्ट"),
            ("/live", "Live Typing", "लाइव टाइपिंग"),
            ("/practice", "Custom Practice", "कस्टम अभ्यास"),
            ("/learn", "Learn", "सीखें"),
            ("/games", "Games", "गेम्स"),
            ("/history", "History", "इतिहास"),
        };

        /// <summary>
        /// Closes any popup screen first, then swaps in the page and refreshes the offline badge
        /// from the client's state. During an exam CloseOverlay does nothing, so the exam stays
        /// above the new page.
        /// </summary>
        public void Show(UserControl page)
        {
            CloseOverlay();
            Page.Content = page;
            OfflineBadge.Visibility = Services.Api.Online ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Lets other code set the badge directly without changing the page.
        /// </summary>
        public void SetOffline(bool offline)
        {
            OfflineBadge.Visibility = offline ? Visibility.Visible : Visibility.Collapsed;
        }

        // ---------------- exam screen: full screen, nothing else -------------

        bool _prevTopmost;
        /// <summary>
        /// Filled by EnterExam on entry and read back by LeaveExam.
        /// </summary>
        WindowState _prevState = WindowState.Normal;
        WindowStyle _prevStyle = WindowStyle.SingleBorderWindow;
        ResizeMode _prevResize = ResizeMode.CanResize;
        /// <summary>
        /// While true, ShowOverlay and CloseOverlay do nothing and EnterExam does not save the
        /// window settings again.
        /// </summary>
        public bool InExam { get; private set; }

        /// <summary>True while in the exam with the window borderless.</summary>
        public bool IsFullScreen => InExam && WindowStyle == WindowStyle.None;

        /// <summary>Full screen and topmost, or back to a bordered, maximized window.</summary>
        public void SetFullScreen(bool on)
        {
            // Style and resize mode change first; the state is maximized after them.
            if (on)
            {
                WindowStyle = WindowStyle.None;
                ResizeMode = ResizeMode.NoResize;
                //! While maximized WPF keeps the task bar visible and cuts the
                //! window off above it; resetting first goes edge to edge.
                if (WindowState == WindowState.Maximized)
                    WindowState = WindowState.Normal;
                WindowState = WindowState.Maximized;
                // Topmost keeps other windows from covering the exam.
                Topmost = true;
            }
            else
            {
                // Turning it off always leaves a bordered, maximized window; restoring the exact
                // earlier state is done only by LeaveExam.
                Topmost = false;
                WindowStyle = WindowStyle.SingleBorderWindow;
                ResizeMode = ResizeMode.CanResize;
                WindowState = WindowState.Maximized;
            }
        }

        /// <summary>A screen over the page; keyboard focus goes to it. Ignored
        /// during an exam.</summary>
        public void ShowOverlay(UserControl screen)
        {
            // The popup screens and the exam share ExamLayer, so during an exam this would
            // overwrite the exam screen.
            if (InExam) return;
            ExamLayer.Content = screen;
            ExamLayer.Visibility = Visibility.Visible;
            // Keyboard.Focus needs a focusable element, and it is set on Loaded because the screen
            // is not yet in the visual tree when it is placed here.
            screen.Focusable = true;
            screen.Loaded += (s, e) => Keyboard.Focus(screen);
        }

        /// <summary>True while a popup page is over the screen.</summary>
        public bool OverlayOpen => ExamLayer.Visibility == Visibility.Visible;

        /// <summary>Drops just the popup page, returns the page underneath.</summary>
        public void CloseOverlay()
        {
            // Same guard as ShowOverlay: closing would remove the exam screen.
            if (InExam) return;
            ExamLayer.Content = null;
            ExamLayer.Visibility = Visibility.Collapsed;
        }

        /// <summary>Full screen, with the exam over everything else.</summary>
        public void EnterExam(UserControl screen)
        {
            // Settings are saved only on the first entry; a second call with a new screen keeps
            // the pre-exam settings instead of capturing the full-screen ones.
            if (!InExam)
            {
                _prevState = WindowState;
                _prevStyle = WindowStyle;
                _prevResize = ResizeMode;
                InExam = true;
            }
            // Runs on every call, so the window is full screen again even if it was changed during
            // the exam.
            SetFullScreen(true);
            ExamLayer.Content = screen;
            ExamLayer.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Undoes EnterExam: clears the flag and the layer, then restores the saved settings; a
        /// call outside an exam does nothing.
        /// </summary>
        public void LeaveExam()
        {
            if (!InExam) return;
            InExam = false;
            ExamLayer.Content = null;
            ExamLayer.Visibility = Visibility.Collapsed;
            // Topmost is not among the saved settings, so it is simply cleared.
            Topmost = false;
            WindowStyle = _prevStyle;
            ResizeMode = _prevResize;
            WindowState = _prevState;
        }

        private void Home_Click(object sender, RoutedEventArgs e) => Show(new HomeView());

        /// <summary>The header links, center, same order as the website.</summary>
        void BuildNav()
        {
            // Cleared first, so each rebuild after an account or language change does not
            // duplicate the buttons.
            NavItems.Children.Clear();

            // Buttons are added in NavLinks order.
            foreach (var (href, en, hi) in NavLinks)
            {
                //! Signed in: History moves under the profile icon.
                if (href == "/history" && Account.SignedIn) continue;

                // The Hindi font resource is applied only when L.Hi is true; the same pattern
                // repeats for every text built in this class.
                var b = new Button { Style = (Style)FindResource("BtnGhost"), Content = L.T(en, hi) };
                if (L.Hi) b.FontFamily = (System.Windows.Media.FontFamily)FindResource("Hindi");
                // Each loop pass has its own href, so every button navigates to its own link.
                b.Click += (s, e) => Nav.Go(href);
                NavItems.Children.Add(b);
            }

            // The toggle is labelled with the language it switches to.
            LangToggle.Content = L.Hi ? "English" : "हिंदी";

            // Signed in, the tooltip ends with the account's name in parentheses.
            MenuBtn.ToolTip = Account.SignedIn ? L.T("Account menu", "अकाउंट मेनू") + " (" + Account.Me.Name + ")" : L.T("Menu", "मेनू");

            //! Signed in: a circle with the name's first letter (like the website's avatar).
            SignInBtn.Visibility = Account.SignedIn ? Visibility.Collapsed : Visibility.Visible;
            SignInBtn.Content = L.T("Sign in", "साइन इन");
            if (L.Hi) SignInBtn.FontFamily = (System.Windows.Media.FontFamily)FindResource("Hindi");
            if (Account.SignedIn)
            {
                // A null name becomes "?", and a name that is empty after trimming also shows "?";
                // "  qa tester" gives "Q".
                string first = (Account.Me.Name ?? "?").Trim();
                MenuBtn.Content = new Border
                {
                    Width = 34,
                    Height = 34,
                    CornerRadius = new CornerRadius(17),
                    Background = (System.Windows.Media.Brush)FindResource("BlueSoft"),
                    Child = new TextBlock
                    {
                        Text = first.Length > 0 ? first.Substring(0, 1).ToUpperInvariant() : "?",
                        FontSize = 16,
                        FontWeight = FontWeights.Black,
                        Foreground = (System.Windows.Media.Brush)FindResource("Blue"),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                    },
                };
                // Smaller padding fits the 34-pixel circle.
                MenuBtn.Padding = new Thickness(4);
            }
            else
            {
                // Signed out, the button shows the dots glyph with wider side padding.
                MenuBtn.Content = "⋯";
                MenuBtn.Padding = new Thickness(10, 4, 10, 4);
            }

            // The update button's text depends on the language too, so it is refreshed with the
            // header.
            ShowUpdate();
        }

        /// <summary>
        /// Flips the stored language between "en" and "hi" based on the current one.
        /// </summary>
        private void Lang_Click(object sender, RoutedEventArgs e)
        {
            //! Remembered, so the next launch opens in the chosen language.
            Store.Prefs.Lang = L.Hi ? "en" : "hi";
            Store.SavePrefs();
            // The account is patched without waiting for the result.
            if (Account.SignedIn) Account.Patch(new { language = Store.Prefs.Lang });
            // Rebuilding the header changes the link texts.
            BuildNav();
            // Only the home page is rebuilt; any other page keeps its current texts until the next
            // navigation.
            if (Page.Content is HomeView) Show(new HomeView()); // rebuild the texts in the new language
        }

        /// <summary>Shows up only once an update has finished downloading.</summary>
        void ShowUpdate()
        {
            // Visible only in the Ready state; every other state hides it.
            UpdateBtn.Visibility = Updater.Now == Updater.State.Ready ? Visibility.Visible : Visibility.Collapsed;
            UpdateBtn.Content = L.T("Restart to update", "अपडेट के लिए रीस्टार्ट करें");
            if (L.Hi) UpdateBtn.FontFamily = (System.Windows.Media.FontFamily)FindResource("Hindi");
            // No tooltip while no newer version is known.
            UpdateBtn.ToolTip = Updater.Latest == null ? null
                : L.T("Version " + Updater.Latest.Version + " is ready. The app closes, updates and opens again in a few seconds.",
                      "वर्ज़न " + Updater.Latest.Version + " तैयार है। ऐप बंद होगा, अपडेट होगा और कुछ सेकंड में फिर खुलेगा।");
        }

        /// <summary>
        /// Starts installing the downloaded update; the button is shown only once it is Ready.
        /// </summary>
        private void Update_Click(object sender, RoutedEventArgs e) => Updater.Install();

        /// <summary>
        /// Goes through Nav, so a signed-in account is shown the profile instead of the login page.
        /// </summary>
        private void SignIn_Click(object sender, RoutedEventArgs e) => Nav.Go("/login");

        /// <summary>
        /// The menu: the account pages when signed in, then version, update
        /// status and the update button. A small popup under the button, not a window.
        /// </summary>
        void Menu_Click(object sender, RoutedEventArgs e)
        {
            // The panel is built anew on each click, so it shows the account and updater state at
            // the moment of opening.
            var panel = new StackPanel { MinWidth = 260 };
            System.Windows.Media.FontFamily hi = L.Hi ? (System.Windows.Media.FontFamily)FindResource("Hindi") : null;
            // The button handlers below are created before the popup exists, so they read it
            // through this one-slot array, which is filled before the popup opens.
            var popupRef = new Popup[1];
            // Makes a menu text line with a bottom margin of 4, in the Hindi font when it is in
            // use.
            TextBlock Line(string text, double size, FontWeight w, string brush)
            {
                var t = Ui.Text(text, size, w, brush, true);
                if (hi != null) t.FontFamily = hi;
                t.Margin = new Thickness(0, 0, 0, 4);
                return t;
            }

            //! Signed in: the name and the plan first, and the on-site pages.
            if (Account.SignedIn)
            {
                var u = Account.Me;
                panel.Children.Add(Line(u.Name ?? "", 15, FontWeights.Black, "InkStrong"));
                panel.Children.Add(Line(u.Email ?? "", 12, FontWeights.SemiBold, "Muted"));
                // The plan line appears only when PassDaysLeft returns a number; lifetime wins
                // over the count, 1 takes the singular form, and 5 gives "Premium · 5 days left".
                if (u.PassDaysLeft(DateTime.UtcNow) is int days)
                    panel.Children.Add(Line(u.Lifetime(DateTime.UtcNow)
                            ? L.T("Premium · lifetime", "प्रीमियम · लाइफ़टाइम")
                            : days == 1
                                ? L.T("Premium · 1 day left", "प्रीमियम · 1 दिन बाकी")
                                : L.T($"Premium · {days} days left", $"प्रीमियम · {days} दिन बाकी"),
                        12, FontWeights.Bold, "YellowDark"));

                // Log out is the only entry with a null href; the click handler tells it apart
                // from the links by that null.
                foreach (var (icon, en, hiw, href) in new[]
                {
                    ("👤", "Profile", "प्रोफ़ाइल", "/profile"),
                    ("🕘", "History", "इतिहास", "/history"),
                    ("🛟", "Help & Support", "सहायता", "/support"),
                    ("↩", "Log out", "लॉग आउट", (string)null),
                })
                {
                    var b = new Button
                    {
                        Style = (Style)FindResource("BtnGhost"),
                        HorizontalContentAlignment = HorizontalAlignment.Left,
                        Padding = new Thickness(6, 6, 6, 6),
                        Content = icon + "  " + L.T(en, hiw),
                    };
                    if (L.Hi) b.FontFamily = (System.Windows.Media.FontFamily)FindResource("Hindi");
                    var target = href;
                    b.Click += async (s2, e2) =>
                    {
                        // The popup is closed first, whichever entry was chosen.
                        popupRef[0].IsOpen = false;
                        if (target != null) { Nav.Go(target); return; }
                        // A failed logout shows a message and leaves the page alone; a successful
                        // one replaces the profile or history page, if shown, with the home page.
                        if (!await Account.Logout())
                            MessageBox.Show(this, L.T("Not logged out: no connection. Try again.", "लॉग आउट नहीं हुआ: कनेक्शन नहीं है। फिर कोशिश करें।"), "GarsaRia");
                        else if (Page.Content is ProfileView || Page.Content is HistoryView)
                            Show(new HomeView());
                    };
                    panel.Children.Add(b);
                }

                // A thin line separates the account part from the app part.
                panel.Children.Add(new Border { Height = 2, Background = (System.Windows.Media.Brush)FindResource("Line"), Margin = new Thickness(0, 8, 0, 10) });
            }

            panel.Children.Add(Line("GarsaRia", 15, FontWeights.Black, "InkStrong"));
            // The running version comes from the updater.
            panel.Children.Add(Line(L.T("Version ", "वर्ज़न ") + Updater.RunningText, 13, FontWeights.SemiBold, "Muted"));

            // States not listed map to null and add no status line.
            string status = Updater.Now switch
            {
                Updater.State.Checking => L.T("Checking for updates…", "अपडेट देख रहे हैं…"),
                Updater.State.Downloading => L.T("Downloading version " + Updater.Latest?.Version + "…", "वर्ज़न " + Updater.Latest?.Version + " डाउनलोड हो रहा है…"),
                Updater.State.UpToDate => L.T("✓ You have the latest version", "✓ आपके पास नया वर्ज़न है"),
                Updater.State.Ready => L.T("Version " + Updater.Latest?.Version + " is ready to install.", "वर्ज़न " + Updater.Latest?.Version + " इंस्टॉल के लिए तैयार है।"),
                Updater.State.Failed => L.T("Couldn't check for updates. Check your internet.", "अपडेट नहीं देख पाए। इंटरनेट जाँचें।"),
                _ => null,
            };
            // Colour follows the state: green when up to date, primary when ready, red on failure,
            // muted otherwise.
            if (status != null)
                panel.Children.Add(Line(status, 13, FontWeights.SemiBold,
                    Updater.Now == Updater.State.UpToDate ? "GreenDark"
                    : Updater.Now == Updater.State.Ready ? "PrimaryDark"
                    : Updater.Now == Updater.State.Failed ? "RedDark"
                    : "Muted"));

            //! PlacementTarget + Custom callback: the popup opens right under the
            //! button's edge, never detached from it (a screen-made window would
            //! be, when the header has scrolled down).
            var popup = new Popup
            {
                PlacementTarget = MenuBtn,
                StaysOpen = false,
                AllowsTransparency = true,
                Placement = PlacementMode.Custom,
                CustomPopupPlacementCallback = (size, target, offset) =>
                    new[] { new CustomPopupPlacement(new Point(target.Width - size.Width, target.Height + 6), PopupPrimaryAxis.None) },
            };

            // Both flags are read once when the menu opens; a click acts on that snapshot, not on
            // the state at click time.
            bool ready = Updater.Now == Updater.State.Ready;
            bool busy = Updater.Now == Updater.State.Checking || Updater.Now == Updater.State.Downloading;
            // Disabled while checking or downloading, so a second check cannot start.
            var btn = new Button
            {
                Style = (Style)FindResource(ready ? "BtnPrimary" : "BtnSecondary"),
                Margin = new Thickness(0, 10, 0, 0),
                Padding = new Thickness(14, 8, 14, 8),
                Content = ready ? L.T("Restart to update", "अपडेट के लिए रीस्टार्ट करें") : L.T("Check for updates", "अपडेट देखें"),
                IsEnabled = !busy,
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };
            if (hi != null) btn.FontFamily = hi;
            // Closes the menu, then installs if ready or runs a fresh check.
            btn.Click += async (s2, e2) =>
            {
                popup.IsOpen = false;
                if (ready) Updater.Install();
                else await Updater.Check();
            };
            panel.Children.Add(btn);

            // Filled before IsOpen, so the account buttons always find the popup.
            popupRef[0] = popup;
            popup.Child = new Border
            {
                Child = panel,
                Padding = new Thickness(18, 16, 18, 16),
                CornerRadius = new CornerRadius(16),
                Background = System.Windows.Media.Brushes.White,
                BorderBrush = (System.Windows.Media.Brush)FindResource("Line"),
                BorderThickness = new Thickness(2, 2, 2, 4),
                Margin = new Thickness(0, 0, 0, 0),
            };
            // The placement callback lines the popup's right edge up with the button's right edge,
            // 6 pixels below it: a 44-wide button and a 300-wide popup give x = 44 − 300 = −256.
            // StaysOpen false closes it on any click outside.
            popup.IsOpen = true;
        }
    }

    /// <summary>
    /// The website's links, written the way the address bar writes them:
    /// "/games/wordtris", "/practice?p=SSC&kb=hindi". Only the pages that live
    /// in the Windows app open here; anything else stays on the web.
    /// </summary>
    public static class Nav
    {
        public static readonly System.Collections.Generic.HashSet<string> Pages = new()
        {
            "login", "profile", "about", "contact", "privacy", "terms",
            "cookies", "disclaimer", "dmca", "delete-account", "sources",
            "pricing", "support", "live",
        };

        /// <summary>
        /// Opens the URL through the shell's default handler; any failure is swallowed and nothing
        /// happens.
        /// </summary>
        public static void External(string url)
        {
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
            catch (Exception) { }
        }

        /// <summary>
        /// Fire-and-forget wrapper for click handlers: any exception from GoAsync, such as the exam
        /// list fetch failing, falls back to the exams list page.
        /// </summary>
        public static async void Go(string href)
        {
            try { await GoAsync(href); }
            catch (Exception) { MainWindow.Current.Show(new ExamsView()); }
        }

        /// <summary>
        /// Returns the unescaped value of the first part whose key matches, else null. Splitting at
        /// the first '=' only keeps later '=' in the value; a part with no '=' is skipped, so "pro"
        /// alone gives null while "pro=" gives "". For "p=SSC&amp;kb=hindi" and "kb" the result is
        /// "hindi".
        /// </summary>
        static string Param(string query, string key)
        {
            foreach (var part in (query ?? "").Split('&'))
            {
                var kv = part.Split(new[] { '=' }, 2);
                if (kv.Length == 2 && kv[0] == key) return Uri.UnescapeDataString(kv[1]);
            }
            return null;
        }

        /// <summary>
        /// Maps a path such as "/games/wordtris" or "/practice?p=SSC&amp;kb=hindi" to a page: the
        /// first path segment picks the section, later segments and query values pick inside it.
        /// </summary>
        public static async Task GoAsync(string href)
        {
            var w = MainWindow.Current;
            // "/games/wordtris/?x=1" gives path "/games/wordtris", query "x=1" and segments
            // ["games", "wordtris"]; "/" gives no segments and first is "", which opens the home
            // page.
            int q = href.IndexOf('?');
            string path = (q >= 0 ? href.Substring(0, q) : href).TrimEnd('/');
            string query = q >= 0 ? href.Substring(q + 1) : "";
            var seg = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string first = seg.Length > 0 ? seg[0] : "";

            switch (first)
            {
                case "":
                    w.Show(new HomeView());
                    break;

                case "exams":
                    // One segment opens the list filtered by q; a second segment is a slug looked
                    // up in the fetched exams, and an unknown slug falls back to the list.
                    if (seg.Length == 1) w.Show(new ExamsView(Param(query, "q")));
                    else { var ex = (await Services.Api.Exams()).FirstOrDefault(e => e.Slug == seg[1]); w.Show(ex == null ? new ExamsView() : new ExamView(ex)); }
                    break;

                case "practice":
                    w.Show(new PracticeView(Param(query, "p"), Param(query, "kb"), Param(query, "own")));
                    break;

                case "about": case "terms": case "contact": case "privacy":
                case "cookies": case "disclaimer": case "dmca": case "delete-account":
                    w.Show(new TextPageView(first));
                    break;

                case "sources":
                    w.Show(new SourcesView());
                    break;

                case "pricing":
                    w.Show(new PricingView());
                    break;

                case "support":
                    //! ?about= picks the support topic.
                    w.Show(new SupportView(Param(query, "about")));
                    break;

                case "history":
                    w.Show(new HistoryView(Param(query, "tab")));
                    break;

                case "learn":
                    // An unknown or missing course id opens the course list.
                    var course = seg.Length > 1 ? GT.Core.Learn.Courses.ById(seg[1]) : null;
                    if (course == null) w.Show(new GT.Windows.Views.Learn.LearnView());
                    else
                    {
                        // The third segment picks the progress or certificate page; any other
                        // value is treated as a lesson.
                        string sub = seg.Length > 2 ? seg[2] : null;
                        if (sub == "progress") w.Show(new GT.Windows.Views.Learn.CourseProgressView(course));
                        else if (sub == "certificate") w.Show(new GT.Windows.Views.Learn.CertificateView(course, Param(query, "pro") != null));
                        else
                        {
                            w.Show(new GT.Windows.Views.Learn.CourseMapView(course));
                            // The course map is shown first and the lesson is opened over it, so
                            // the map is what remains behind the lesson.
                            if (sub != null) await GT.Windows.Views.Learn.LessonView.Open(course, sub);
                        }
                    }
                    break;

                case "games":
                    // An unknown game name opens the games list, same as no name.
                    switch (seg.Length > 1 ? seg[1] : "")
                    {
                        case "": w.Show(new GT.Windows.Views.Games.GamesView()); break;
                        case "a-to-z": w.Show(new GT.Windows.Views.Games.AtoZView()); break;
                        case "vocab-racer": w.Show(new GT.Windows.Views.Games.VocabRacerView()); break;
                        case "typing-race": w.Show(new GT.Windows.Views.Games.TypingRaceView()); break;
                        case "bubbles": w.Show(new GT.Windows.Views.Games.BubblesView()); break;
                        case "wordtris": w.Show(new GT.Windows.Views.Games.WordTrisView()); break;
                        default: w.Show(new GT.Windows.Views.Games.GamesView()); break;
                    }
                    break;

                case "live":
                    w.Show(new LiveView());
                    break;

                case "login":
                    // Signed in, the login link opens the profile; otherwise next is handed to the
                    // login page.
                    w.Show(Account.SignedIn ? new GT.Windows.Views.ProfileView() : new GT.Windows.Views.LoginView(Param(query, "next")));
                    break;

                case "profile":
                    w.Show(new GT.Windows.Views.ProfileView());
                    break;

                // Any other first segment shows a coming-soon page naming the link on the website.
                default:
                    //! Every other page stays on the website.
                    w.Show(new GT.Windows.Views.ComingSoonView(
                        L.T("Coming soon", "जल्द आ रहा है"),
                        L.T("This page is on the website: garsaria.example" + href, "यह पेज वेबसाइट पर है: garsaria.example" + href)));
                    break;
            }
        }
    }
}
