/*
 * Builds the home page as one long scrolling column of sections, and Render rebuilds the whole
 * column whenever data arrives. The constructor renders once with empty lists so the page appears
 * at once. Load then fetches exams, ordering, popularity and showcase data concurrently and
 * renders again. LoadToppers separately fills a ContentControl that Render re-adds on every
 * rebuild, so the toppers banner survives those rebuilds. Each DispatcherTimer a section builder
 * starts is recorded in _timers, which Render and the Unloaded handler stop so that only the
 * latest build animates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using GT.Core.Api;
using GT.Core.Models;
using GT.Core.Text;

namespace GT.Windows.Views
{
    /// <summary>
    /// Home page: Hindi and English masthead, exam finder, upcoming dates, live toppers,
    /// exam screens, learn path, practice, games, analysis, selections, comparison, faq.
    /// </summary>
    public class HomeView : UserControl
    {
        /// <summary>
        /// Minimum People count a live board needs before its test appears in the toppers banner. A
        /// board with 19 people is dropped; one with 20 is shown.
        /// </summary>
        const int MinPeople = 20;
        /// <summary>
        /// Single content root inside the scroll host. Render clears and refills its children on
        /// every rebuild.
        /// </summary>
        readonly StackPanel _root = new StackPanel();
        /// <summary>
        /// HeroTyper and ExamScreens register every DispatcherTimer they create here, so Render and
        /// Unloaded can stop them. A timer left running would keep updating elements of a build
        /// that is no longer shown.
        /// </summary>
        readonly List<DispatcherTimer> _timers = new List<DispatcherTimer>();
        /// <summary>
        /// Starts empty so the first Render, which runs before Load finishes, builds every section
        /// with zero exams. Load then replaces it with the exams whose Status is "published".
        /// </summary>
        List<Exam> _published = new List<Exam>();
        /// <summary>
        /// Slug ranking from HomeOrder. Hero and Finder only use it when it holds at least 5 slugs;
        /// otherwise they fall back to HomeRanked.
        /// </summary>
        List<string> _order = new List<string>();
        /// <summary>
        /// Slugs from PopularExams. In the finder sort they rank after every slug of the chosen
        /// ranking list.
        /// </summary>
        List<string> _popular = new List<string>();
        /// <summary>
        /// Showcase data for the selections wall. Selections leaves the section out when its stats,
        /// selections and reviews are all empty.
        /// </summary>
        Showcase _showcase = new Showcase();
        /// <summary>
        /// A field rather than part of a build, so toppers loaded once stay on screen. Render
        /// re-adds this same control after clearing _root, and LoadToppers only ever sets its
        /// Content.
        /// </summary>
        readonly ContentControl _toppers = new ContentControl();

        /// <summary>
        /// Phrases cycled by HeroTyper. TypedHi holds the matching phrases at the same indexes, and
        /// HeroTyper picks one of the two arrays by L.Hi.
        /// </summary>
        static readonly string[] Typed = new[]
        {
            "UPSSSC screen.", "Hindi keyboard.", "High Court rules.", "SSC CHSL marking.",
        };
        static readonly string[] TypedHi = new[]
        {
            "UPSSSC की स्क्रीन।", "हिंदी कीबोर्ड।", "हाई कोर्ट के नियम।", "SSC CHSL की मार्किंग।",
        };

        // letter, left ratio, top ratio, rotation, right side
        static readonly (string Ch, double Left, double Top, double Rot, bool Right)[] Keycaps =
        {
            ("क", .05, .14, -12, false), ("f", .16, .04, 6, false), ("म", .03, .48, 3, false),
            ("A", .11, .78, 12, false), ("ट", .06, .1, 12, true), ("j", .17, .03, -6, true),
            ("ग", .03, .36, -3, true), ("त", .09, .56, 8, true),
        };

        /// <summary>
        /// Fallback slug ranking used by the hero's popular chips and by the finder sort whenever
        /// the server order has fewer than 5 slugs. Slugs not found among published exams are
        /// skipped, so the chips can show fewer than four.
        /// </summary>
        static readonly string[] HomeRanked =
        {
            "upsssc-assistant", "ssc-chsl", "ssc-cgl-deo", "rrb-ntpc", "capf-hcm",
            "delhi-high-court", "rssb-ldc", "up-police-computer-operator", "punjab-haryana-high-court",
            "allahabad-high-court", "air-force-group-c", "bssc-inter-level", "supreme-court",
            "dsssb-ldc-ja", "uttarakhand-high-court", "wbssc-clerkship", "mp-cpct",
        };

        /// <summary>
        /// Rows of the comparison table. Each value cell is an object that must be either a bool,
        /// drawn as a tick or a cross, or an (English, Hindi) string tuple. Cell inside Comparison
        /// casts anything else to that tuple, which throws InvalidCastException.
        /// </summary>
        static readonly ((string En, string Hi) Feature, object Gt, object Paid)[] Compare =
        {
            (("Exam-specific rules and pass/fail", "हर परीक्षा के अपने नियम और पास/फ़ेल"), true, true),
            (("Full and half mistake analysis", "फुल और हाफ़ गलतियों का विश्लेषण"), true, true),
            (("Unlimited tests every day", "हर दिन अनगिनत टेस्ट"), true, ("Paid", "पैसे देकर")),
            (("Hindi Mangal (Inscript) typing", "हिंदी मंगल (इनस्क्रिप्ट) टाइपिंग"), true, true),
            (("Interactive learn course", "इंटरैक्टिव सीखने का कोर्स"), true, ("Some", "कुछ में")),
            (("Modern, mobile-friendly design", "आधुनिक, मोबाइल के लायक डिज़ाइन"), true, false),
            (("Price", "कीमत"), ("₹0 forever", "हमेशा ₹0"), ("₹59/month to ₹399/90 days", "₹59/महीना से ₹399/90 दिन")),
        };

        public HomeView()
        {
            // The order matters. The scroll host wraps _root before Render fills it, and the first
            // Render shows the page at once with empty data. The two async loads then start, and
            // each returns to the constructor at its first await, so construction never waits on
            // the network.
            Content = Ui.Scroll(_root);
            // Stops the timers of the current build when the view leaves the tree; nothing here
            // starts them again.
            Unloaded += (_, _) => { foreach (var t in _timers) t.Stop(); };
            Render();
            Load();
            LoadToppers();
        }

        /// <summary>Toppers banner: yesterday's live tests taken by at least MinPeople students.</summary>
        async void LoadToppers()
        {
            // LoadToppers is async void, so no caller can observe its exceptions. The catch at the
            // end absorbs every failure and leaves _toppers with whatever content it already had.
            try
            {
                // A null result means there is nothing to show, and the banner area stays empty.
                var info = await Services.Api.Live();
                if (info == null) return;
                // Starts one LiveBoardOf request per test for info.Yesterday, awaits them all
                // together with Task.WhenAll, and pairs each test with its board. Only non-null
                // boards with at least MinPeople survive, so boards of 35, 12 and null leave one
                // card. If any request throws, WhenAll rethrows and the catch leaves no banner at
                // all.
                var ready = (await Task.WhenAll(info.Tests.Select(async x =>
                    (x, board: await Services.Api.LiveBoardOf(x.TrackId, info.Yesterday))))).Where(b => b.board != null && b.board.People >= MinPeople).ToList();
                // With no qualifying board the banner is left out entirely, rather than showing a
                // heading over an empty grid.
                if (ready.Count == 0) return;
                var banner = new StackPanel();
                var head = new DockPanel();
                // The label depends on info.Open: an open test invites the student to take today's
                // test, otherwise the button offers to show the live test. Both labels navigate to
                // /live.
                var button = Learn.P.Btn(info.Open ? T("● Take today's test", "● आज का टेस्ट दें") : T("See the live test", "लाइव टेस्ट देखें"), "BtnPrimary", () => Nav.Go("/live"), false);
                // The button is docked right and added before the heading, because the DockPanel's
                // last child fills the remaining width.
                DockPanel.SetDock(button, Dock.Right);
                head.Children.Add(button);
                var heading = new TextBlock { FontSize = 24, FontWeight = FontWeights.Black, Foreground = Ui.B("InkStrong"), VerticalAlignment = VerticalAlignment.Center };
                if (L.Hi) heading.FontFamily = HindiFont;
                heading.Inlines.Add(new Run("◉ ") { Foreground = Ui.B("Red") }); heading.Inlines.Add(T("Yesterday's live toppers", "कल के लाइव टॉपर"));
                head.Children.Add(heading);
                banner.Children.Add(head);
                // Three columns for three or more cards and two otherwise, so a single card takes
                // half the width. The -16 right margin cancels each card's 16 px right margin, so
                // the last column lines up with the heading edge.
                var cards = new UniformGrid { Columns = ready.Count > 2 ? 3 : 2, Margin = new Thickness(0, 16, -16, 0) };
                // Crown brushes for the first, second and third positions. Take(3) below keeps the
                // position counter r inside this array.
                string[] glyph = { "YellowDark", "Muted", "Orange" };
                foreach (var (test, board) in ready)
                {
                    var panel = new StackPanel();
                    // Card label in capitals. For example, a Hindi test with 42 people reads HINDI
                    // · exam name · 42 STUDENTS. Any Language other than "hindi" is labelled as
                    // English.
                    panel.Children.Add(Learn.P.Hi(Ui.Text(((test.Language == "hindi" ? T("Hindi", "हिन्दी") : T("English", "अंग्रेज़ी")) + " · " + test.ExamName + " · " + T($"{board.People} students", $"{board.People} छात्र")).ToUpperInvariant(), 12, FontWeights.Black, "Muted", wrap: true)));
                    int r = 0;
                    foreach (var e in board.Top.Take(3))
                    {
                        var row = new DockPanel { Margin = new Thickness(0, 8, 0, 0) };
                        // The tooltip shows the entry's own Rank value, while the crown colour
                        // comes from its position r in the list.
                        var crown = Ui.Text("♛", 18, FontWeights.Black, glyph[r]); crown.ToolTip = "#" + e.Rank;
                        DockPanel.SetDock(crown, Dock.Left); crown.Margin = new Thickness(0, 0, 12, 0); row.Children.Add(crown);
                        var speed = new TextBlock { FontSize = 16, FontWeight = FontWeights.Black, Foreground = Ui.B("InkStrong") };
                        // Net speed is formatted with the invariant culture to two decimals, so
                        // 41.5 prints as 41.50 with a dot whatever the system locale.
                        speed.Inlines.Add(e.Net.ToString("0.00", CultureInfo.InvariantCulture) + " "); speed.Inlines.Add(new Run("wpm") { FontSize = 12, Foreground = Ui.B("Muted") });
                        DockPanel.SetDock(speed, Dock.Right); row.Children.Add(speed);
                        // Entries without a name get a generic student label. Long names are cut
                        // with an ellipsis, because the speed, docked right, must keep its space.
                        var who = Learn.P.Hi(Ui.Text(string.IsNullOrEmpty(e.Name) ? T("Student", "छात्र") : e.Name, 16, FontWeights.ExtraBold, "InkStrong"));
                        who.TextTrimming = TextTrimming.CharacterEllipsis;
                        row.Children.Add(who);
                        panel.Children.Add(row); r++;
                    }
                    cards.Children.Add(new Border { CornerRadius = new CornerRadius(16), BorderThickness = new Thickness(2), BorderBrush = Ui.B("Line"), Padding = new Thickness(16), Margin = new Thickness(0, 0, 16, 16), Child = panel });
                }
                banner.Children.Add(cards);
                // The banner is built completely before it is assigned, so _toppers changes only
                // once, from empty to the finished card.
                var column = Column(1152, 40);
                column.Margin = new Thickness(24, 40, 24, 40);
                column.Children.Add(Ui.Card(banner, new Thickness(24)));
                _toppers.Content = column;
            }
            catch (Exception) { /* toppers is a bonus, never blocks Home */ }
        }

        /// <summary>
        /// Fetches the page data once after construction and then redraws. It is async void, so the
        /// catch below is the only place its errors are handled.
        /// </summary>
        async void Load()
        {
            try
            {
                // All four requests start before any of them is awaited, so they run concurrently.
                // Awaiting them one by one afterwards only fixes the order of the assignments.
                var te = Services.Api.Exams();
                var to = Services.Api.HomeOrder();
                var tp = Services.Api.PopularExams();
                var ts = Services.Api.Showcase();
                var all = await te;
                // Only exams whose Status is exactly "published" are kept. The hero count, popular
                // chips, finder, calendar and footer all read this filtered list.
                _published = all.Where(e => e.Status == "published").ToList();
                // If a later await throws, the fields assigned before it keep their new values and
                // the later ones keep their old values; the catch does not undo anything.
                _order = await to;
                _popular = await tp;
                _showcase = await ts;
            }
            catch (Exception) { /* offline: keep what we have */ }
            // This runs after success and after failure alike. The offline flag follows
            // Services.Api.Online, and Render redraws from whatever the fields hold at that point.
            MainWindow.Current?.SetOffline(!Services.Api.Online);
            Render();
        }

        /// <summary>
        /// Shorthand for the English/Hindi pairs used throughout the page; it only forwards both
        /// strings to L.T.
        /// </summary>
        static string T(string en, string hi) => L.T(en, hi);
        /// <summary>
        /// Looked up through Ui.F on each access rather than stored.
        /// </summary>
        static FontFamily HindiFont => Ui.F("Hindi");

        void Render()
        {
            // Stops and forgets the previous build's timers first. HeroTyper and ExamScreens each
            // add a new timer during this build; without this step the old timers would keep
            // ticking on discarded elements, and the list would grow with every rebuild.
            foreach (var t in _timers) t.Stop();
            _timers.Clear();
            _root.Children.Clear();

            // Sections are appended in page order from top to bottom. Each builder returns a fresh
            // element tree, and only _toppers carries over from the previous build.
            _root.Children.Add(Hero());
            _root.Children.Add(Finder());

            // The calendar appears only when NextTests.ExamsWithUpcoming returns at least one
            // exam. Upcoming reads the first element without checking, so this guard is its
            // precondition.
            var upcoming = NextTests.ExamsWithUpcoming(_published);
            if (upcoming.Count > 0) _root.Children.Add(Upcoming(upcoming));

            // yesterday's live toppers, filled in once loaded
            _root.Children.Add(_toppers);

            // Keyboard demo
            var demo = new KeyboardDemo { Margin = new Thickness(24, 64, 24, 64) };
            // A new KeyboardDemo is created on every rebuild, like every other section.
            _root.Children.Add(demo);

            _root.Children.Add(ExamScreens());
            _root.Children.Add(HomeLearn());
            _root.Children.Add(HomePractice());
            _root.Children.Add(HomeGames());
            _root.Children.Add(Analysis());
            var selections = Selections();
            // Selections returns null when the showcase has nothing to show, and the section is
            // then skipped.
            if (selections != null) _root.Children.Add(selections);
            _root.Children.Add(Comparison());
            _root.Children.Add(Questions());
            _root.Children.Add(Cta());
            _root.Children.Add(SiteFooter.Build(_published));
        }

        /// <summary>
        /// Content column used by most sections, capped at max with 24 px gutters on each side and
        /// an optional top gap. The bottom margin is always 0, so the gap between sections comes
        /// from the top margin of the next one.
        /// </summary>
        static StackPanel Column(double max = 1152, double top = 0) =>
            new StackPanel { MaxWidth = max, Margin = new Thickness(24, top, 24, 0) };

        /// <summary>
        /// Pill label with an optional icon separated from the text by two spaces; for example,
        /// icon 📅 and text Exam calendar give "📅  Exam calendar". Alignment and margin are reset so
        /// the chip sits flush left above a heading.
        /// </summary>
        static Border Chip(string text, string icon = null, string line = "Line", string fg = "Muted")
        {
            var c = Ui.Chip((icon != null ? icon + "  " : "") + text, fg, null, line);
            c.HorizontalAlignment = HorizontalAlignment.Left;
            c.Margin = new Thickness(0);
            return c;
        }

        /// <summary>
        /// Section heading. The 12 px top margin separates it from a chip above; center also
        /// centres the wrapped lines.
        /// </summary>
        static TextBlock H2(string text, double size = 30, bool center = false)
        {
            var t = Ui.Text(text, size, FontWeights.Black, "InkStrong", wrap: true);
            t.Margin = new Thickness(0, 12, 0, 0);
            if (center) t.TextAlignment = TextAlignment.Center;
            return t;
        }

        /// <summary>
        /// Body paragraph capped at max. With center, both the block and its lines are centred,
        /// because a capped block would otherwise sit at the left of a wider column.
        /// </summary>
        static TextBlock P(string text, double max = 672, bool center = false)
        {
            var t = Ui.Text(text, 16, FontWeights.SemiBold, "Muted", wrap: true);
            t.Margin = new Thickness(0, 12, 0, 0);
            t.MaxWidth = max;
            t.HorizontalAlignment = center ? HorizontalAlignment.Center : HorizontalAlignment.Left;
            if (center) t.TextAlignment = TextAlignment.Center;
            return t;
        }

        /// <summary>
        /// Bullet row of a tick and wrapped text. Callers may replace the 8 px bottom margin, as
        /// the hero's trust row does.
        /// </summary>
        static UIElement CheckLine(string text)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
            row.Children.Add(Ui.Text("✓", 15, FontWeights.Black, "Primary"));
            var t = Ui.Text(text, 14, FontWeights.Bold, "Ink", wrap: true);
            t.Margin = new Thickness(8, 0, 0, 0);
            row.Children.Add(t);
            return row;
        }

        /// <summary>
        /// Button that navigates to href when clicked. big adds the larger padding and 16 pt text,
        /// and left alignment stops it stretching across a StackPanel.
        /// </summary>
        static Button Btn(string text, string style, string href, bool big = true)
        {
            var b = Ui.Button(text, style, (_, _) => Nav.Go(href));
            if (big) { b.Padding = new Thickness(32, 16, 32, 18); b.FontSize = 16; }
            b.HorizontalAlignment = HorizontalAlignment.Left;
            return b;
        }

        /// <summary>
        /// Clickable text that is underlined only while the pointer is over it and navigates on
        /// left button release. wrap is false, so the label stays on one line.
        /// </summary>
        static TextBlock Link(string text, string href, string brush = "Blue", double size = 14)
        {
            var t = Ui.Text(text, size, FontWeights.Black, brush, wrap: false);
            t.Cursor = Cursors.Hand;
            t.MouseEnter += (_, _) => t.TextDecorations = System.Windows.TextDecorations.Underline;
            t.MouseLeave += (_, _) => t.TextDecorations = null;
            t.MouseLeftButtonUp += (_, _) => Nav.Go(href);
            return t;
        }

        /// <summary>
        /// Wraps child in a card whose border takes the hover brush on enter and returns on leave.
        /// The brush restored is the one captured when the card was created, so any later change to
        /// BorderBrush is overwritten at the next leave.
        /// </summary>
        static Border LinkCard(UIElement child, string href, Thickness padding, string hover = "Primary")
        {
            var card = Ui.Card(child, padding);
            card.Cursor = Cursors.Hand;
            var line = card.BorderBrush;
            card.MouseEnter += (_, _) => card.BorderBrush = Ui.B(hover);
            card.MouseLeave += (_, _) => card.BorderBrush = line;
            card.MouseLeftButtonUp += (_, _) => Nav.Go(href);
            return card;
        }

        // Exam logo tile (Emblem, neutral).
        public static Border Emblem(string body, double size)
        {
            // Keeps at most five letters. A longer body is cut to its first word, and a word that
            // is still longer is cut to its first five characters: "Railway Recruitment Board"
            // gives "Railway", then "Railw". A null body yields an empty tile.
            string letters = (body ?? "").Trim(); if (letters.Length > 5) letters = letters.Split(' ')[0]; if (letters.Length > 5) letters = letters.Substring(0, 5);
            // The font scales with the tile but never drops below 8: size 44 gives 10.12, while
            // size 30 gives 6.9, raised to 8.
            var t = new TextBlock { Text = letters.ToUpperInvariant(), FontSize = Math.Max(8, size * .23), FontWeight = FontWeights.Black, Foreground = new SolidColorBrush(Color.FromRgb(100, 116, 139)), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            // A corner radius of half the size turns the square into a circle. The full body text
            // stays as the tooltip, since the label may be cut.
            return new Border { Width = size, Height = size, CornerRadius = new CornerRadius(size / 2), BorderThickness = new Thickness(2), BorderBrush = Ui.B("Line"), Background = Brushes.White, Child = t, ToolTip = body };
        }

        /// <summary>
        /// Circular photo for the 80 px selection tile. The 40 px radius is half that size, and
        /// UniformToFill crops the image instead of stretching it.
        /// </summary>
        sealed class RoundPhoto : Border
        {
            public RoundPhoto(ImageSource src)
            {
                CornerRadius = new CornerRadius(40);
                BorderThickness = new Thickness(2);
                BorderBrush = Ui.B("Line");
                Background = new ImageBrush(src) { Stretch = Stretch.UniformToFill };
            }
        }

        // ---------- Hero ----------

        // Masthead: keycaps (Devanagari + Latin) scattered across the hero on wide
        // windows, the bobbing Pingu, and a cycling phrase under the headline.
        UIElement Hero()
        {
            // The keycaps sit behind the content column, so cycling words cannot
            // move the masthead or push them off.
            var host = new Grid { ClipToBounds = true };
            // Not hit-testable, so the decorative caps never take clicks meant for the content
            // drawn above them.
            var keys = new Canvas { IsHitTestVisible = false };
            host.Children.Add(keys);
            // Rebuilt from scratch on every resize because the positions are fractions of the
            // current size. Below 900 px wide, no caps are drawn.
            host.SizeChanged += (_, _) =>
            {
                keys.Children.Clear();
                if (host.ActualWidth < 900) return;
                foreach (var (ch, pos, top, rot, right) in Keycaps)
                {
                    var cap = new Border
                    {
                        Width = 48, Height = 48, CornerRadius = new CornerRadius(12),
                        BorderThickness = new Thickness(2, 2, 2, 4), BorderBrush = Ui.B("Line"), Background = Brushes.White,
                        Child = new TextBlock { Text = ch, FontSize = 20, FontWeight = FontWeights.Black, Foreground = Ui.B("LineStrong"), FontFamily = HindiFont, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center },
                        RenderTransform = new RotateTransform(rot, 24, 24),
                    };
                    // Right-side caps measure their ratio from the right edge, minus the 48 px cap
                    // width, so that the cap's right edge sits at that distance. At width 1200,
                    // ratio .05 gives 1200 * .95 - 48 = 1092, so the cap spans 1092 to 1140, which
                    // is 60 px from the edge.
                    Canvas.SetLeft(cap, right ? host.ActualWidth * (1 - pos) - 48 : host.ActualWidth * pos);
                    // Top is a fraction of the host height; for example, .48 of a 700 px hero is
                    // 336 px.
                    Canvas.SetTop(cap, host.ActualHeight * top);
                    keys.Children.Add(cap);
                }
            };

            var pingu = Ui.Pingu("wink", 160);
            pingu.HorizontalAlignment = HorizontalAlignment.Right;
            pingu.VerticalAlignment = VerticalAlignment.Bottom;
            pingu.Margin = new Thickness(0, 0, 16, 40);
            var bob = new TranslateTransform();
            pingu.RenderTransform = bob;
            // Moves 8 px up and back every 1.6 s, forever, with sine easing. This is a WPF
            // animation rather than a timer, so it is not recorded in _timers.
            bob.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(0, -8, TimeSpan.FromSeconds(1.6)) { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever, EasingFunction = new SineEase() });
            // A second SizeChanged handler, separate from the keycap one, shows the mascot only
            // when the hero is at least 1100 px wide.
            host.SizeChanged += (_, _) => pingu.Visibility = host.ActualWidth >= 1100 ? Visibility.Visible : Visibility.Collapsed;
            host.Children.Add(pingu);

            // MaxWidth with centre alignment keeps the headline column narrow while the keycap
            // canvas behind it spans the full width.
            var content = new StackPanel { MaxWidth = 1152, Margin = new Thickness(24, 56, 24, 64), HorizontalAlignment = HorizontalAlignment.Center };
            var chip = new Border
            {
                CornerRadius = new CornerRadius(999), BorderThickness = new Thickness(2),
                BorderBrush = new SolidColorBrush(Color.FromArgb(77, 43, 151, 221)), Background = Ui.B("PrimarySoft"),
                Padding = new Thickness(16, 6, 16, 6), HorizontalAlignment = HorizontalAlignment.Center,
                Child = Ui.Text("🎓  " + T("Built by IITians", "IIT वालों ने बनाया"), 14, FontWeights.ExtraBold, "PrimaryDark"),
            };
            content.Children.Add(chip);
            var brand = Ui.Text("GARSARIA", 26, FontWeights.ExtraBold, "Primary");
            brand.HorizontalAlignment = HorizontalAlignment.Center;
            brand.Margin = new Thickness(0, 24, 0, 12);
            content.Children.Add(brand);
            var title = Ui.Text(T("Practise on the real", "असली परीक्षा जैसा अभ्यास:"), 64, FontWeights.Black, "InkStrong", true);
            title.TextAlignment = TextAlignment.Center;
            title.LineHeight = 70;
            content.Children.Add(title);
            content.Children.Add(HeroTyper());
            // The exam count is read while the hero is built, so the first Render shows 0 and the
            // real count appears after Load renders again.
            var body = Ui.Text(T($"GarsaRia has free typing tests for {_published.Count} government exams, in Hindi and English. The same screen, keyboard, timer and marking as your exam centre, then a report of every mistake.", $"GarsaRia पर {_published.Count} सरकारी परीक्षाओं के मुफ़्त टाइपिंग टेस्ट, हिंदी और अंग्रेज़ी में। परीक्षा केंद्र जैसी ही स्क्रीन, कीबोर्ड, टाइमर और मार्किंग, फिर हर गलती की रिपोर्ट।"), 18, FontWeights.SemiBold, "Muted", true);
            body.TextAlignment = TextAlignment.Center;
            body.MaxWidth = 672;
            body.Margin = new Thickness(0, 24, 0, 0);
            content.Children.Add(body);
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 32, 0, 0) };
            buttons.Children.Add(Btn(T("Start a free test  →", "मुफ़्त टेस्ट शुरू करें  →"), "BtnPrimary", "/exams"));
            var beginner = Btn(T("I’m a beginner", "मैं अभी नया हूँ"), "BtnSecondary", "/learn");
            beginner.Margin = new Thickness(12, 0, 0, 0);
            buttons.Children.Add(beginner);
            content.Children.Add(buttons);
            // Takes the first four slugs of the server order, or of HomeRanked when that order has
            // fewer than 5, and keeps only those that match a published exam. If the second slug
            // is not published, three chips appear; the fifth slug does not take its place.
            var popular = (_order.Count >= 5 ? _order : HomeRanked.ToList()).Take(4).Select(s => _published.FirstOrDefault(e => e.Slug == s)).Where(e => e != null).ToList();
            // With no matching exams the Popular row is left out. This is always so on the first
            // Render, while _published is still empty.
            if (popular.Count > 0)
            {
                var chips = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 24, 0, 0) };
                var label = Ui.Text(T("Popular:", "लोकप्रिय:"), 14, FontWeights.Bold, "Muted"); label.VerticalAlignment = VerticalAlignment.Center; label.Margin = new Thickness(0, 0, 8, 0); chips.Children.Add(label);
                foreach (var p in popular)
                {
                    var t = Ui.Text(p.ShortName, 14, FontWeights.ExtraBold, "InkStrong");
                    var cc = new Border
                    {
                        CornerRadius = new CornerRadius(999), BorderThickness = new Thickness(2), BorderBrush = Ui.B("Line"),
                        Background = Brushes.White, Padding = new Thickness(12, 4, 12, 5), Margin = new Thickness(0, 0, 8, 0),
                        Cursor = Cursors.Hand, Child = t,
                    };
                    cc.MouseEnter += (_, _) => t.Foreground = Ui.B("PrimaryDark");
                    cc.MouseLeave += (_, _) => t.Foreground = Ui.B("InkStrong");
                    // Each chip's click handler navigates with its own exam's slug.
                    var slug = p.Slug;
                    cc.MouseLeftButtonUp += (_, _) => Nav.Go("/exams/" + slug);
                    chips.Children.Add(cc);
                }
                content.Children.Add(chips);
            }
            var trust = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 24, 0, 0) };
            foreach (var (en, hi) in new[] { ("Free forever", "हमेशा मुफ़्त"), ("No sign-up needed", "साइन अप की ज़रूरत नहीं"), ("Kruti Dev, Mangal and English", "कृतिदेव, मंगल और अंग्रेज़ी") })
            {
                // CheckLine returns a UIElement, so a cast is needed to swap its bottom margin for
                // side spacing in this horizontal row.
                UIElement t = CheckLine(T(en, hi));
                ((FrameworkElement)t).Margin = new Thickness(10, 0, 10, 0);
                trust.Children.Add(t);
            }
            content.Children.Add(trust);
            // Added last, so the content column draws above the keycap canvas and the mascot that
            // share its Grid cell.
            host.Children.Add(content);
            return host;
        }

        // Cycling phrase with a blinking caret.
        UIElement HeroTyper()
        {
            // L.Hi decides which phrase set this build cycles through.
            var phrases = L.Hi ? TypedHi : Typed;
            // A fixed height keeps the hero from jumping as the phrase shrinks to nothing and
            // grows back.
            var line = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Height = 76 };
            var text = Ui.Text(phrases[0], 64, FontWeights.Black, "Primary");
            if (L.Hi) text.FontFamily = HindiFont;
            var caret = new Border { Width = 6, Height = 52, CornerRadius = new CornerRadius(3), Background = Ui.B("Orange"), Margin = new Thickness(6, 8, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            // The caret blinks through discrete keyframes: fully visible for the first half of
            // each second and hidden for the second half.
            caret.BeginAnimation(OpacityProperty, new DoubleAnimationUsingKeyFrames { RepeatBehavior = RepeatBehavior.Forever, Duration = TimeSpan.FromSeconds(1), KeyFrames = { new DiscreteDoubleKeyFrame(1, KeyTime.FromPercent(0)), new DiscreteDoubleKeyFrame(0, KeyTime.FromPercent(.5)) } });
            line.Children.Add(text); line.Children.Add(caret);
            // When the system has client area animation switched off, the first phrase stays typed
            // out and no timer is created.
            if (!SystemParameters.ClientAreaAnimation) return line;
            // Typing state shared with the tick handler: i is the phrase index, n the number of
            // characters shown, and deleting the direction. It starts with the first phrase fully
            // shown.
            int i = 0, n = phrases[0].Length; bool deleting = false;
            var timer = new DispatcherTimer(); _timers.Add(timer);
            // Each tick stops the timer, and Set restarts it with the next delay. For a
            // 15-character phrase the cycle runs: a 2200 ms pause, a tick that switches to
            // deleting, 15 deletions at 35 ms, a 300 ms pause while empty, a tick that moves to
            // the next phrase, then typing at 80 ms per character up to the next 2200 ms pause.
            timer.Tick += (_, _) =>
            {
                timer.Stop();
                var p = phrases[i];
                // Once the full phrase has had its pause, this tick switches to deleting without
                // removing a character yet.
                if (!deleting && n == p.Length) { deleting = true; Set(35); return; }
                // Once the empty line has had its pause, this tick advances to the next phrase,
                // wrapping from the last back to the first, and typing begins.
                if (deleting && n == 0) { deleting = false; i = (i + 1) % phrases.Length; Set(80); return; }
                n += deleting ? -1 : 1; text.Text = phrases[i].Substring(0, n);
                // Delay after this step: 2200 ms when the phrase has just been completed, 300 ms
                // when it has just emptied, otherwise 35 ms per deletion or 80 ms per typed
                // character.
                Set(!deleting && n == phrases[i].Length ? 2200 : deleting && n == 0 ? 300 : deleting ? 35 : 80);
            };
            void Set(int ms) { timer.Interval = TimeSpan.FromMilliseconds(ms); timer.Start(); }
            // The first tick waits the full pause, because the first phrase is already on screen.
            Set(2200);
            return line;
        }

        // ---------- Exam finder ----------
        UIElement Finder()
        {
            // The 44 px left padding leaves room for the icon and the placeholder, which are laid
            // over the box in the same Grid cell.
            var box = new TextBox
            {
                Style = Ui.S("Field"), FontSize = 16, Padding = new Thickness(44, 14, 16, 14),
            };
            var hint = Ui.Text(T("Search your exam: UPSSSC, SSC, RRB…", "अपनी परीक्षा खोजें: UPSSSC, SSC, RRB…"), 16, FontWeights.SemiBold, "Muted", wrap: false);
            // The placeholder and the icon ignore hit tests, so clicks on them reach the TextBox
            // underneath.
            hint.IsHitTestVisible = false;
            hint.VerticalAlignment = VerticalAlignment.Center;
            hint.Margin = new Thickness(46, 0, 0, 0);
            var icon = Ui.Text("🔍", 16, FontWeights.Bold, "Muted", wrap: false);
            icon.IsHitTestVisible = false;
            icon.VerticalAlignment = VerticalAlignment.Center;
            icon.Margin = new Thickness(16, 0, 0, 0);
            var field = new Grid { MaxWidth = 576, Margin = new Thickness(0, 32, 0, 0) };
            field.Children.Add(box); field.Children.Add(hint); field.Children.Add(icon);

            var results = new ContentControl { Margin = new Thickness(0, 32, 0, 0) };

            // Same fallback rule as in the hero: the server order is used only when it lists at
            // least 5 slugs.
            List<string> ranked = _order.Count >= 5 ? _order : HomeRanked.ToList();
            // A slug's rank is its position in ranked; failing that, ranked.Count plus its
            // position in _popular; failing that, int.MaxValue. With the 17 fallback slugs, index
            // 2 of _popular ranks 19, after every ranked slug, and unlisted slugs come last.
            int Rank(string slug) { int i = ranked.IndexOf(slug); if (i >= 0) return i; int j = _popular.IndexOf(slug); return j < 0 ? int.MaxValue : ranked.Count + j; }

            // Sorted once per build: by Rank, then by the category's index in
            // Labels.CategoryOrder, then by original position. A category not in that array gets
            // index -1 and sorts ahead of the listed categories within the same rank.
            var sorted = _published
                .Select((e, idx) => new { e, idx })
                .OrderBy(x => Rank(x.e.Slug))
                .ThenBy(x => Array.IndexOf(Labels.CategoryOrder, x.e.Category))
                .ThenBy(x => x.idx)
                .Select(x => x.e)
                .ToList();

            // Rebuilds the result area from the current box text. It runs once during the build
            // and again on every text change.
            void Refresh()
            {
                var q = box.Text.Trim();
                // Shows at most 12 results, which fill three rows of the four-column grid.
                var found = ExamSearch.Search(sorted, q).Take(12).ToList();
                // With no results, a message quotes the query and links to the full exam list
                // searching for it, with the query escaped for the URL.
                if (found.Count == 0)
                {
                    var msg = new TextBlock { TextAlignment = TextAlignment.Center, FontSize = 16, FontWeight = FontWeights.SemiBold, Foreground = Ui.B("Muted"), TextWrapping = TextWrapping.Wrap };
                    msg.Inlines.Add(new Run(T("No exam matches “" + q + "” yet. ", "“" + q + "” से अभी कोई परीक्षा नहीं मिली। ")));
                    var link = new Hyperlink(new Run(T("Search all exams", "सभी परीक्षाओं में खोजें"))) { FontWeight = FontWeights.Black, Foreground = Ui.B("Blue") };
                    link.Click += delegate { Nav.Go("/exams?q=" + Uri.EscapeDataString(q)); };
                    msg.Inlines.Add(link);
                    results.Content = msg;
                    return;
                }
                var grid = new UniformGrid { Columns = 4 };
                foreach (var e in found)
                {
                    var row = new Grid
                    {
                        ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition(), new ColumnDefinition { Width = GridLength.Auto } },
                        Children = { Emblem(e.Body, 36) },
                    };
                    var text = new StackPanel { Margin = new Thickness(12, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };
                    var nameText = Ui.Text(e.ShortName, 14, FontWeights.Black, "InkStrong"); nameText.TextTrimming = TextTrimming.CharacterEllipsis;
                    text.Children.Add(nameText);
                    // Duration and speed come from the first variant only; an exam with no
                    // variants shows just its name. A DurationSec of 600 reaches Js.Round as 10.0
                    // minutes.
                    var v = e.Variants.FirstOrDefault();
                    if (v != null) text.Children.Add(Ui.Text($"{Js.Round(v.DurationSec / 60.0)} {T("min", "मिनट")} · {Js.ToJsString(v.TargetWpm)} wpm", 12, FontWeights.Bold, "Muted"));
                    Grid.SetColumn(text, 1); row.Children.Add(text);
                    var arrow = Ui.Text("›", 20, FontWeights.Black, "LineStrong"); arrow.VerticalAlignment = VerticalAlignment.Center; Grid.SetColumn(arrow, 2); row.Children.Add(arrow);
                    var card = LinkCard(row, "/exams/" + e.Slug, new Thickness(12), "Primary");
                    card.Margin = new Thickness(6);
                    grid.Children.Add(card);
                }
                results.Content = grid;
            }

            // The placeholder is visible only while the box is empty, and every change rebuilds
            // the results.
            box.TextChanged += (_, _) => { hint.Visibility = box.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed; Refresh(); };
            // Enter leaves for the full exam list with the trimmed query, whatever the results
            // currently show.
            box.KeyDown += (_, e) => { if (e.Key == Key.Return) Nav.Go("/exams?q=" + Uri.EscapeDataString(box.Text.Trim())); };
            // Initial fill with the still-empty query, before any typing.
            Refresh();

            // The exam count in the link text is taken at build time, like the hero's.
            var all = Link(T($"SEE ALL {_published.Count} EXAM TYPING TESTS →", $"सभी {_published.Count} परीक्षा टाइपिंग टेस्ट देखें →"), "/exams", "Blue");
            all.HorizontalAlignment = HorizontalAlignment.Center;
            all.Margin = new Thickness(0, 24, 0, 0);

            var content = new StackPanel
            {
                MaxWidth = 1024, Margin = new Thickness(24, 64, 24, 64),
                Children =
                {
                    H2(T("Find your exam. Practise on its real screen.", "अपनी परीक्षा चुनें। उसकी असली स्क्रीन पर अभ्यास करें।"), 34, center: true),
                    P(T("Every exam has its own page, with the same time, keyboard and scoring rules.", "हर परीक्षा का अपना पेज है, उसी समय, कीबोर्ड और अंक देने के नियमों के साथ।"), 1024, center: true),
                    field, results, all,
                },
            };
            return new Border
            {
                Background = Ui.B("Surface2"), BorderBrush = Ui.B("Line"),
                BorderThickness = new Thickness(0, 2, 0, 2),
                Child = content,
            };
        }

        // ---------- Upcoming exams (date-first calendar) ----------
        static (string Text, string Soft, string Line, string Tile, string Cell) Tone(string tone) =>
            tone == "live"
                ? ("GreenDark", "GreenSoft", "Green", "Green", "Green")
                : tone == "soon"
                    ? ("YellowDark", "YellowSoft", "Yellow", "Orange", "Orange")
                    : ("Blue", "BlueSoft", "Blue", "Blue", "Blue");

        /// <summary>
        /// Badge label built from the days until the test and its span. Negative days mean the test
        /// has begun: days -2 with span 5 gives day 3 of 5. 0 gives Today, 1 gives Tomorrow, and
        /// any larger value gives In N days.
        /// </summary>
        static string When(int days, int span) =>
            days < 0 ? T($"On now · day {-days + 1} of {span}", $"चल रहा है · {span} में से दिन {-days + 1}")
            : days == 0 ? T("Today", "आज")
            : days == 1 ? T("Tomorrow", "कल")
            : T($"In {days} days", $"{days} दिन बाकी");

        static Border Badge(int days, int span)
        {
            // Tone maps the urgency "live" to green, "soon" to yellow with orange tiles, and
            // anything else to blue. The badge uses the first three names (text, soft, line),
            // while DateTile uses the last two (tile, cell).
            var (text, soft, border, _, _) = Tone(NextTests.Urgency(days));
            // Only the live urgency gets a leading dot before the label.
            var t = Ui.Text((NextTests.Urgency(days) == "live" ? "● " : "") + When(days, span), 12, FontWeights.Black, text);
            return new Border
            {
                CornerRadius = new CornerRadius(999), BorderThickness = new Thickness(2), BorderBrush = Ui.B(border),
                Background = Ui.B(soft),
                Padding = new Thickness(10, 2, 10, 3), HorizontalAlignment = HorizontalAlignment.Left, Child = t,
            };
        }

        static Border DateTile(NextTest t, string tone, bool big)
        {
            // NextTests.CalendarTile supplies the header strip text, the day text and the month
            // line.
            var (upper, day, month) = NextTests.CalendarTile(t, L.Hi);
            // Callers compute tone with NextTests.Urgency from the same day count as the badge, so
            // the tile and badge colours match.
            var (_, _, _, text, cell) = Tone(tone);
            var panel = new StackPanel();
            panel.Children.Add(new Border
            {
                Background = Ui.B(cell), Padding = new Thickness(0, 4, 0, 4),
                Child = new TextBlock { Text = upper, FontSize = 11, FontWeight = FontWeights.Black, Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center },
            });
            // The day text shrinks as it gets longer so that ranges fit the fixed tile width, 128
            // for big tiles and 88 for small ones. Up to 2 characters use 36 or 24 pt, 3 to 6
            // characters use 28 or 18, and longer text uses 18 or 14. For example, "12" in a big
            // tile is 36 pt and a 5-character range is 28.
            double fs = big ? 36 : 24;
            if (day.Length > 6) fs = big ? 18 : 14;
            else if (day.Length > 2) fs = big ? 28 : 18;
            panel.Children.Add(new TextBlock { Text = day, FontSize = fs, FontWeight = FontWeights.Black, Foreground = Ui.B("InkStrong"), HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(4, big ? 12 : 8, 4, big ? 12 : 8) });
            panel.Children.Add(new TextBlock { Text = month, FontSize = 11, FontWeight = FontWeights.Bold, Foreground = Ui.B("Muted"), HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 6) });
            return new Border
            {
                Width = big ? 128 : 88, CornerRadius = new CornerRadius(16), BorderThickness = new Thickness(2, 2, 2, 4),
                BorderBrush = Ui.B(text), Background = Brushes.White, ClipToBounds = true, VerticalAlignment = VerticalAlignment.Top,
                Child = panel,
            };
        }

        static UIElement Facts(Exam e)
        {
            var facts = new WrapPanel();
            // Distinct languages in variant order; each is labelled through Labels.Language using
            // "hi" or "en" according to L.Hi.
            var langs = e.Variants.Select(v => v.Language).Distinct().ToList();
            var items = new List<string> { "🌐 " + string.Join(" · ", langs.Select(l => L.Hi ? Labels.Language(l, "hi") : Labels.Language(l, "en"))) };
            // Minutes come from the first variant's DurationSec. No variants gives 0, and 0
            // minutes leaves the time fact out.
            int m = (int)Js.Round((e.Variants.FirstOrDefault()?.DurationSec ?? 0) / 60.0);
            if (m > 0) items.Add("⏱ " + T($"{m} min", $"{m} मिनट"));
            // One speed per language, taken from that language's first variant; speeds 25 and 35
            // give "25 / 35 wpm". First always finds a match, because each language came from some
            // variant.
            items.Add("⚡ " + string.Join(" / ", langs.Select(l => Js.ToJsString(e.Variants.First(v => v.Language == l).TargetWpm))) + " wpm");
            foreach (var f in items)
            {
                var t = Ui.Text(f, 12, FontWeights.Bold, "Muted");
                t.Margin = new Thickness(0, 0, 16, 4);
                facts.Children.Add(t);
            }
            return facts;
        }

        /// <summary>
        /// Lays out the calendar: a large lead card for the first exam and a three-column grid for
        /// the rest, all counted from one shared today.
        /// </summary>
        UIElement Upcoming(List<Exam> live)
        {
            // One value from NextTests.TodayIST is used for every card, so all the day counts
            // agree.
            var today = NextTests.TodayIST();
            var col = Column(1152, 56);

            var head = new Grid();
            head.ColumnDefinitions.Add(new ColumnDefinition());
            head.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var left = new StackPanel();
            left.Children.Add(Chip(T("Exam calendar", "परीक्षा कैलेंडर"), "📅", "Line", "Muted"));
            left.Children.Add(H2(T("Upcoming typing tests", "आने वाले टाइपिंग टेस्ट"), 34));
            left.Children.Add(P(T("Dates from the official notices. Practise on the same screen, keyboard and marking before your day."
                                 , "तारीखें आधिकारिक नोटिस से। अपने दिन से पहले उसी स्क्रीन, कीबोर्ड और मार्किंग पर अभ्यास करें।")));
            head.Children.Add(left);
            var note = Ui.Text(T("Dates in India time", "तारीखें भारतीय समय से"), 12, FontWeights.Bold, "Muted");
            note.VerticalAlignment = VerticalAlignment.Bottom;
            Grid.SetColumn(note, 1);
            head.Children.Add(note);
            col.Children.Add(head);

            // Next up highlight
            var first = live[0];
            // The first exam in the list becomes the large lead card, and the caller only builds
            // this section when the list is non-empty. days and span feed both its badge and its
            // countdown.
            var days = NextTests.DaysUntil(first.NextTest, today);
            var span = NextTests.Span(first.NextTest);
            var lead = new Grid { ColumnDefinitions = { new ColumnDefinition() } };
            lead.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var leadLeft = new Grid();
            leadLeft.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            leadLeft.ColumnDefinitions.Add(new ColumnDefinition());
            leadLeft.Children.Add(DateTile(first.NextTest, NextTests.Urgency(days), big: true));
            var meta = new StackPanel { Margin = new Thickness(20, 0, 0, 0) };
            var tags = new StackPanel { Orientation = Orientation.Horizontal };
            tags.Children.Add(new Border { CornerRadius = new CornerRadius(999), Background = Ui.B("Primary"), Padding = new Thickness(10, 2, 10, 3), Margin = new Thickness(0, 0, 8, 0),
                Child = Ui.Text(T("NEXT UP", "सबसे पहले"), 11, FontWeights.Black, "Bg") });
            tags.Children.Add(Badge(days, span));
            meta.Children.Add(tags);
            var name = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 12, 0, 0) };
            name.Children.Add(Emblem(first.Body, 44));
            var nameStack = new StackPanel { Margin = new Thickness(12, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            nameStack.Children.Add(Ui.Text(T(first.ShortName + " typing test", first.ShortName + " टाइपिंग टेस्ट"), 22, FontWeights.Black, "InkStrong", true));
            // The full name is added below the title only when it does not already contain "typing
            // test", ignoring case, so the words are not shown twice.
            if (first.Name.IndexOf("typing test", StringComparison.OrdinalIgnoreCase) < 0)
                nameStack.Children.Add(Ui.Text(first.Name, 14, FontWeights.Bold, "Muted"));
            name.Children.Add(nameStack);
            meta.Children.Add(name);
            var formatted = Ui.Text(NextTests.FormatDates(first.NextTest, L.Hi), 14, FontWeights.ExtraBold, "InkStrong", wrap: true);
            formatted.Margin = new Thickness(0, 12, 0, 0);
            meta.Children.Add(formatted);
            if (!string.IsNullOrEmpty(first.NextTest.Note))
            {
                var noteText = Ui.Text(first.NextTest.Note, 14, FontWeights.SemiBold, "Muted", wrap: true);
                noteText.Margin = new Thickness(0, 4, 0, 0);
                meta.Children.Add(noteText);
            }
            // Facts returns a UIElement, so its margin is set through a cast.
            var leadFacts = Facts(first);
            ((FrameworkElement)leadFacts).Margin = new Thickness(0, 12, 0, 0);
            meta.Children.Add(leadFacts);
            Grid.SetColumn(meta, 1);
            leadLeft.Children.Add(meta);
            lead.Children.Add(leadLeft);

            var cta = new StackPanel { VerticalAlignment = VerticalAlignment.Center, MinWidth = 224 };
            // Future dates get a countdown, with "day" for exactly 1 and "days" otherwise. A day
            // count of 0 or less shows Today or On now in green instead of a number.
            if (days > 0)
            {
                var num = Ui.Text(days.ToString(), 60, FontWeights.Black, "InkStrong"); num.HorizontalAlignment = HorizontalAlignment.Center;
                cta.Children.Add(num);
                var lab = Ui.Eyebrow(days == 1 ? T("day to go", "दिन बाकी") : T("days to go", "दिन बाकी")); lab.HorizontalAlignment = HorizontalAlignment.Center;
                cta.Children.Add(lab);
            }
            else
            {
                var one = Ui.Text(days == 0 ? T("Today", "आज") : T("On now", "चल रहा है"), 30, FontWeights.Black, "GreenDark"); one.HorizontalAlignment = HorizontalAlignment.Center;
                cta.Children.Add(one);
                var lab = Ui.Eyebrow(T("Best of luck!", "शुभकामनाएँ!")); lab.HorizontalAlignment = HorizontalAlignment.Center;
                cta.Children.Add(lab);
            }
            var practise = Ui.Button(T("Practise now  →", "अभी अभ्यास करें  →"), "BtnPrimary", (_, _) => Nav.Go("/exams/" + first.Slug));
            practise.Margin = new Thickness(0, 12, 0, 0);
            cta.Children.Add(practise);
            var ctaCell = new Border { BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(2, 0, 0, 0), Padding = new Thickness(24, 0, 0, 0), Margin = new Thickness(24, 0, 0, 0), Child = cta };
            Grid.SetColumn(ctaCell, 1);
            lead.Children.Add(ctaCell);

            var highlight = Ui.Card(lead, new Thickness(24));
            highlight.Margin = new Thickness(0, 24, 0, 0);
            col.Children.Add(highlight);

            if (live.Count > 1)
            {
                // The remaining exams go three to a row. The -8 side margins cancel each card's 8
                // px margin, so the outer cards line up with the lead card.
                var rest = new UniformGrid { Columns = 3, Margin = new Thickness(-8, 8, -8, 0) };
                foreach (var e in live.Skip(1))
                {
                    var d = NextTests.DaysUntil(e.NextTest, today);
                    var sp = NextTests.Span(e.NextTest);
                    var card = new DockPanel();
                    var row = new Grid();
                    row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    row.ColumnDefinitions.Add(new ColumnDefinition());
                    row.Children.Add(DateTile(e.NextTest, NextTests.Urgency(d), big: false));
                    var meta2 = new StackPanel { Margin = new Thickness(16, 0, 0, 0) };
                    var emblem = new StackPanel { Orientation = Orientation.Horizontal };
                    emblem.Children.Add(Emblem(e.Body, 32));
                    var short_ = Ui.Text(e.ShortName, 18, FontWeights.Black, "InkStrong");
                    short_.Margin = new Thickness(8, 0, 0, 0);
                    short_.VerticalAlignment = VerticalAlignment.Center;
                    emblem.Children.Add(short_);
                    meta2.Children.Add(emblem);
                    var formatted2 = Ui.Text(NextTests.FormatDates(e.NextTest, L.Hi), 12, FontWeights.Bold, "Muted", wrap: true);
                    formatted2.Margin = new Thickness(0, 4, 0, 8);
                    meta2.Children.Add(formatted2);
                    meta2.Children.Add(Badge(d, sp));
                    Grid.SetColumn(meta2, 1);
                    row.Children.Add(meta2);
                    DockPanel.SetDock(row, Dock.Top);
                    card.Children.Add(row);
                    if (!string.IsNullOrEmpty(e.NextTest.Note))
                    {
                        var n = Ui.Text(e.NextTest.Note, 14, FontWeights.SemiBold, "Muted", wrap: true);
                        // Long notes are capped at 40 px of height and cut at a word boundary with
                        // an ellipsis.
                        n.MaxHeight = 40;
                        n.TextTrimming = TextTrimming.WordEllipsis;
                        n.Margin = new Thickness(0, 12, 0, 0);
                        DockPanel.SetDock(n, Dock.Top);
                        card.Children.Add(n);
                    }
                    // facts + CTA pinned to the card bottom so every card lines up
                    var footer = new Grid { Margin = new Thickness(0, 16, 0, 0), VerticalAlignment = VerticalAlignment.Bottom };
                    footer.ColumnDefinitions.Add(new ColumnDefinition());
                    footer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    footer.Children.Add(Facts(e));
                    var practiseLink = Ui.Text(T("Practise →", "अभ्यास →"), 14, FontWeights.Black, "PrimaryDark");
                    practiseLink.VerticalAlignment = VerticalAlignment.Bottom;
                    Grid.SetColumn(practiseLink, 1);
                    footer.Children.Add(practiseLink);
                    card.Children.Add(footer);
                    // The whole card links to the exam page. The Practise text has no handler of
                    // its own and relies on this card's click.
                    var linked = LinkCard(card, "/exams/" + e.Slug, new Thickness(16), "Primary");
                    linked.Margin = new Thickness(8);
                    rest.Children.Add(linked);
                }
                col.Children.Add(rest);
            }

            var foot = Ui.Text(T("Check your admit card or e-call letter for your own date and shift. Logos identify the recruiting body only; we are not affiliated with any government organisation.", "अपनी तारीख और शिफ़्ट अपने एडमिट कार्ड या ई-कॉल लेटर में देखें। लोगो सिर्फ़ भर्ती करने वाली संस्था की पहचान के लिए हैं; हम किसी सरकारी संस्था से संबद्ध नहीं हैं।"), 12, FontWeights.SemiBold, "Muted", wrap: true);
            foot.Margin = new Thickness(0, 20, 0, 56);
            col.Children.Add(foot);

            return new Border { BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(0, 2, 0, 0), Child = col };
        }

        // ---------- Exam screens ----------
        // The screens students get at the exam centre (Assets/screens/*.jpg), one tab
        // each; the player cycles to the next tab every 10 seconds.
        static readonly (string Key, string Tag, string Name, string Sub, string SubHi, string Title, string Body, string BodyHi, string Href)[] Screens =
        {
            ("tcs", "TCS", "TCS iON", "SSC, RRB, KVS · Hindi", "SSC, RRB, KVS · हिंदी", "SSC CHSL Hindi Typing Test", "Passage on top, green typing box below, the timer and A− A A+ in the blue bar. The TCS iON look of SSC and RRB centres.", "ऊपर पैसेज, नीचे हरा टाइपिंग बॉक्स, नीली पट्टी में टाइमर और A− A A+। SSC और RRB केंद्रों का TCS iON रूप।", "/exams/ssc-chsl"),
            ("upsssc", "UP", "UPSSSC", "Kruti Dev, Inscript", "कृतिदेव, इनस्क्रिप्ट", "UPSSSC Assistant Hindi Typing Test", "Keyboard and language bar, a fixed passage box, and UPSSSC's backspace rule: only the word you are typing and the one before.", "कीबोर्ड और भाषा की पट्टी, स्थिर पैसेज बॉक्स, और UPSSSC का बैकस्पेस नियम: सिर्फ़ चल रहा शब्द और उससे पहले वाला।", "/exams/upsssc-assistant"),
            ("court", "HC", "High Court", "Allahabad, Delhi · English", "इलाहाबाद, दिल्ली · अंग्रेज़ी", "Allahabad HC Clerk English Typing Test", "The court test screen: keyboard and language bar, a serif passage and a plain typing box.", "कोर्ट टेस्ट की स्क्रीन: कीबोर्ड और भाषा की पट्टी, सेरिफ़ फ़ॉन्ट में पैसेज और सादा टाइपिंग बॉक्स।", "/exams/allahabad-high-court"),
            ("standard", "STD", "Standard", "UP Police · Hindi, English", "UP पुलिस · हिंदी, अंग्रेज़ी", "UP Police SI/ASI/CO English Typing Test", "Sound, full screen and font size in the toolbar, the passage above and the green box below.", "टूलबार में साउंड, फ़ुल स्क्रीन और फ़ॉन्ट साइज़, ऊपर पैसेज और नीचे हरा बॉक्स।", "/exams/up-police-computer-operator"),
        };

        UIElement ExamScreens()
        {
            // Dark section: headline and intro, then a split of a 288 px tab list and a player
            // that crossfades screenshots.
            var shell = Column(1152); shell.Margin = new Thickness(24, 72, 24, 80);
            var eyebrow = Ui.Text(T("EXAM SCREENS", "परीक्षा की स्क्रीन"), 11, FontWeights.Black, "ScreenAccent");
            shell.Children.Add(eyebrow);
            var head = new TextBlock { FontSize = 44, FontWeight = FontWeights.Black, Foreground = Ui.B("ScreenInk"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 12, 0, 0) };
            head.Inlines.Add(new Run(T("Your exam screen. ", "आपकी परीक्षा की स्क्रीन। "))); head.Inlines.Add(new Run(T("Exactly.", "हूबहू।")) { Foreground = Ui.B("Primary") });
            shell.Children.Add(head);
            var p = Ui.Text(T("TCS iON, UPSSSC, High Court and the standard exam software. Kruti Dev, Remington Gail, Inscript and English keyboards. The same timer, backspace rule and scoring formula you will get at the exam centre.", "TCS iON, UPSSSC, हाई कोर्ट और सामान्य परीक्षा सॉफ़्टवेयर। कृतिदेव, रेमिंगटन गेल, इनस्क्रिप्ट और अंग्रेज़ी कीबोर्ड। वही टाइमर, बैकस्पेस नियम और अंक देने का फ़ॉर्मूला जो परीक्षा केंद्र पर मिलेगा।"), 16, FontWeights.SemiBold, "ScreenMuted", wrap: true);
            p.MaxWidth = 672; p.HorizontalAlignment = HorizontalAlignment.Left; p.Margin = new Thickness(0, 16, 0, 40);
            shell.Children.Add(p);

            var split = new Grid();
            split.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(288) });
            split.ColumnDefinitions.Add(new ColumnDefinition());
            var tabs = new StackPanel { Margin = new Thickness(0, 0, 32, 0) };
            split.Children.Add(tabs);

            var caption = Ui.Text("", 14, FontWeights.SemiBold, "ScreenMuted", wrap: true);
            var cta = Ui.Text(T("Try this screen →", "यह स्क्रीन आज़माएँ →"), 14, FontWeights.Black, "ScreenAccent");
            cta.Cursor = Cursors.Hand;
            // active is shared by the call-to-action click, the timer tick and Show, so the link
            // always opens the screen currently displayed.
            int active = 0; cta.MouseLeftButtonUp += (_, _) => Nav.Go(Screens[active].Href);

            var title = Ui.Text("", 14, FontWeights.Bold, "ScreenInk");
            var images = new Grid(); // crossfade stack

            // The Select lambda adds each image to the crossfade Grid as a side effect. ToList
            // runs it exactly once and in Screens order, so shots, the Grid's children and Screens
            // share indexes.
            var shots = Screens.Select(s =>
            {
                var img = new Image { Stretch = Stretch.UniformToFill, VerticalAlignment = VerticalAlignment.Top, Opacity = 0 };
                // If creating the bitmap throws, the image keeps no source and stays in the stack
                // as an empty layer.
                try { img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Assets/screens/" + s.Key + ".jpg")); } catch { }
                RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.HighQuality);
                images.Children.Add(img);
                return img;
            }).ToList();

            // Advances to the next screen every 10 seconds, wrapping from the last back to the
            // first.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };
            _timers.Add(timer);
            timer.Tick += (_, _) => Show((active + 1) % Screens.Length);

            // Rebuilds every tab rather than restyling it, fades the images, updates the title and
            // caption, and restarts the timer. Tab clicks and timer ticks both call it.
            void Show(int i)
            {
                active = i;
                tabs.Children.Clear();
                for (int k = 0; k < Screens.Length; k++)
                {
                    var s = Screens[k]; bool on = k == active;
                    var tile = new Border { Width = 36, Height = 36, CornerRadius = new CornerRadius(8), Background = on ? Ui.B("Screen") : new SolidColorBrush(Color.FromArgb(26, 241, 247, 252)),
                        Child = new TextBlock { Text = s.Tag, FontSize = 11, FontWeight = FontWeights.Black, Foreground = Ui.B(on ? "ScreenInk" : "ScreenMuted"), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center } };
                    var text = new StackPanel { Margin = new Thickness(12, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
                    text.Children.Add(Ui.Text(s.Name, 14, FontWeights.Black, on ? "Screen" : "ScreenInk"));
                    text.Children.Add(Ui.Text(T(s.Sub, s.SubHi), 12, FontWeights.SemiBold, on ? "ScreenSub" : "ScreenMuted"));
                    Grid.SetColumn(text, 1);
                    var row = new Grid(); row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); row.ColumnDefinitions.Add(new ColumnDefinition());
                    row.Children.Add(tile); row.Children.Add(text);
                    // progress bar along the bottom of the active tab, filling over 10 seconds
                    var progress = new Border { Height = 4, Background = Ui.B("Primary"), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Bottom, Width = 0, Visibility = on ? Visibility.Visible : Visibility.Collapsed };
                    var g = new Grid(); g.Children.Add(new Border { Padding = new Thickness(12), Child = row }); g.Children.Add(progress);
                    var tab = new Border { CornerRadius = new CornerRadius(16), BorderThickness = new Thickness(2), ClipToBounds = true, Margin = new Thickness(0, 0, 0, 12), Cursor = Cursors.Hand,
                        BorderBrush = on ? Ui.B("ScreenInk") : new SolidColorBrush(Color.FromArgb(26, 241, 247, 252)),
                        Background = on ? Ui.B("ScreenInk") : new SolidColorBrush(Color.FromArgb(13, 241, 247, 252)), Child = g };
                    // idx copies the loop counter. A for-loop variable is shared across
                    // iterations, so capturing k would make every tab open index Screens.Length.
                    int idx = k;
                    tab.MouseLeftButtonUp += (_, _) => Show(idx);
                    tabs.Children.Add(tab);
                    // The progress bar needs the tab's real width, which is known only after
                    // layout, so its 10 s grow starts in SizeChanged. Each later resize restarts
                    // it from zero.
                    if (on) tab.SizeChanged += (_, _) => progress.BeginAnimation(WidthProperty, new DoubleAnimation(0, tab.ActualWidth, TimeSpan.FromSeconds(10)));
                }
                for (int k = 0; k < shots.Count; k++)
                    shots[k].BeginAnimation(OpacityProperty, new DoubleAnimation(k == active ? 1 : 0, TimeSpan.FromMilliseconds(500)));
                title.Text = Screens[active].Name + ": " + Screens[active].Title;
                caption.Text = T(Screens[active].Body, Screens[active].BodyHi);
                // Stop followed by Start resets the interval, so a tab picked by hand also gets a
                // full 10 seconds before auto-advance, in step with its progress bar.
                timer.Stop(); timer.Start();
            }

            var panel = new DockPanel();
            var chrome = new Grid();
            chrome.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            chrome.ColumnDefinitions.Add(new ColumnDefinition());
            chrome.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var dots = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            foreach (var c in new[] { "Red", "Yellow", "Green" }) dots.Children.Add(new Ellipse { Width = 12, Height = 12, Fill = Ui.B(c), Margin = new Thickness(0, 0, 6, 0) });
            chrome.Children.Add(dots);
            title.Margin = new Thickness(8, 0, 8, 0); title.VerticalAlignment = VerticalAlignment.Center; title.TextTrimming = TextTrimming.CharacterEllipsis; Grid.SetColumn(title, 1);
            chrome.Children.Add(title);
            var tag = Ui.Text("● " + T("EXAM RULES", "परीक्षा के नियम"), 11, FontWeights.Black, "Green"); tag.VerticalAlignment = VerticalAlignment.Center; Grid.SetColumn(tag, 2);
            chrome.Children.Add(tag);
            var bar = new Border { BorderBrush = new SolidColorBrush(Color.FromArgb(26, 241, 247, 252)), BorderThickness = new Thickness(0, 0, 0, 1), Padding = new Thickness(16, 10, 16, 10), Child = chrome };
            DockPanel.SetDock(bar, Dock.Top);
            panel.Children.Add(bar);

            var foot = new Grid();
            foot.ColumnDefinitions.Add(new ColumnDefinition());
            foot.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            foot.Children.Add(caption);
            cta.Margin = new Thickness(16, 0, 0, 0); cta.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(cta, 1); foot.Children.Add(cta);
            var footer = new Border { BorderBrush = new SolidColorBrush(Color.FromArgb(26, 241, 247, 252)), BorderThickness = new Thickness(0, 1, 0, 0), Padding = new Thickness(16, 12, 16, 12), Child = foot };
            DockPanel.SetDock(footer, Dock.Bottom);
            panel.Children.Add(footer);

            var frame = new Border { Background = Ui.B("ScreenInk"), Child = images, ClipToBounds = true };
            // Keeps the 1366 by 768 screenshot ratio: width 800 gives 800 * 768 / 1366, about
            // 449.8. Height is reassigned only when it is unset or more than 1 px off, because
            // each assignment raises another size change.
            frame.SizeChanged += (_, _) => { if (double.IsNaN(frame.Height) || Math.Abs(frame.Height - frame.ActualWidth * 768 / 1366) > 1) frame.Height = frame.ActualWidth * 768 / 1366; };
            panel.Children.Add(frame);

            var player = new Border { CornerRadius = new CornerRadius(16), BorderThickness = new Thickness(1), BorderBrush = new SolidColorBrush(Color.FromArgb(26, 241, 247, 252)), Background = Ui.B("Screen"), ClipToBounds = true, Child = panel };
            Grid.SetColumn(player, 1);
            split.Children.Add(player);
            shell.Children.Add(split);

            // Draws the first tab set, shows the first screen and starts the timer. Render's next
            // rebuild stops this timer.
            Show(0);
            return new Border { Background = Ui.B("Screen"), Child = shell };
        }

        // ---------- Learn ----------
        UIElement HomeLearn()
        {
            // Two equal columns with a 40 px gutter: the path card goes in column 0 and the text
            // in column 2.
            var grid = new Grid { MaxWidth = 1152, Margin = new Thickness(24, 80, 24, 0) };
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            var path = new StackPanel();
            var headRow = new StackPanel { Orientation = Orientation.Horizontal };
            headRow.Children.Add(new Border { Width = 44, Height = 44, CornerRadius = new CornerRadius(16), BorderThickness = new Thickness(2, 2, 2, 4), BorderBrush = new SolidColorBrush(Color.FromArgb(77, 43, 151, 221)), Background = Ui.B("PrimarySoft"),
                Child = new TextBlock { Text = "🛣", FontSize = 20, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center } });
            var pathText = new StackPanel { Margin = new Thickness(12, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            pathText.Children.Add(Ui.Eyebrow(T("Your path", "आपका रास्ता"))); pathText.Children.Add(Ui.Text(T("From the first key to exam speed", "पहले बटन से परीक्षा की स्पीड तक"), 15, FontWeights.Black, "InkStrong", wrap: true)); headRow.Children.Add(pathText);
            path.Children.Add(headRow);

            var steps = new (int Level, string En, string Hi, string NoteEn, string NoteHi, Color From, Color To, string Pose)[]
            {
                (1, "Foundation", "बुनियाद", "Every key, finger by finger", "हर बटन, उंगली दर उंगली", C("#2b97dd"), C("#1c6fb0"), "curious"),
                (2, "Eyes off", "बिना देखे", "No keyboard on screen. Type from memory.", "स्क्रीन पर कीबोर्ड नहीं। याद से टाइप करें।", C("#2f80ed"), C("#1f66c9"), "cool"),
                (3, "Speed", "स्पीड", "Timed sprints. Faster, still accurate.", "समय वाले स्प्रिंट। तेज़, फिर भी सही।", C("#ff9f1c"), C("#ea2b2b"), "sled"),
                (4, "Stamina", "दम-खम", "5 and 10-minute real passages", "5 और 10 मिनट के असली पैराग्राफ", C("#ce82ff"), C("#1f66c9"), "king"),
            };
            var stack = new StackPanel();
            var rail = new Grid { Margin = new Thickness(0, 20, 0, 0) };
            // Dashed vertical rail at x 30 running behind the level badges, starting 24 px down.
            var railLine = new Line { X1 = 30, X2 = 30, Y1 = 24, StrokeThickness = 4, Stroke = Ui.B("LineStrong"), StrokeDashArray = new System.Windows.Media.DoubleCollection { 1.5, 1.5 }, VerticalAlignment = VerticalAlignment.Stretch, Stretch = Stretch.None };
            // The rail's end follows the Grid's height, 24 px short of the bottom and never above
            // its start, so a 400 px rail ends at 376.
            rail.SizeChanged += (_, e) => railLine.Y2 = Math.Max(24, e.NewSize.Height - 24);
            rail.Children.Add(railLine);
            // Every level card navigates to /learn; only the gradient, the pose and the texts
            // differ between them.
            foreach (var s in steps)
            {
                var row = new Grid();
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                row.ColumnDefinitions.Add(new ColumnDefinition());
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                var badge = new Border { Width = 40, Height = 40, CornerRadius = new CornerRadius(20), Background = new SolidColorBrush(Color.FromArgb(64, 255, 255, 255)), VerticalAlignment = VerticalAlignment.Center };
                badge.Child = new TextBlock { Text = s.Level.ToString(), FontSize = 18, FontWeight = FontWeights.Black, Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                row.Children.Add(badge);
                var mid = new StackPanel { Margin = new Thickness(12, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };
                mid.Children.Add(new TextBlock { Text = T($"LEVEL {s.Level}", $"लेवल {s.Level}"), FontSize = 11, FontWeight = FontWeights.Black, Foreground = new SolidColorBrush(Color.FromArgb(204, 255, 255, 255)) });
                mid.Children.Add(new TextBlock { Text = T(s.En, s.Hi), FontSize = 18, FontWeight = FontWeights.Black, Foreground = Brushes.White, FontFamily = HindiFont });
                mid.Children.Add(new TextBlock { Text = T(s.NoteEn, s.NoteHi), FontSize = 12, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromArgb(230, 255, 255, 255)), FontFamily = HindiFont, TextWrapping = TextWrapping.Wrap });
                Grid.SetColumn(mid, 1); row.Children.Add(mid);
                var pingu = Ui.Pingu(s.Pose, 58);
                Grid.SetColumn(pingu, 2); row.Children.Add(pingu);
                var badgeCard = new Border { CornerRadius = new CornerRadius(16), BorderThickness = new Thickness(0, 0, 0, 4), BorderBrush = new SolidColorBrush(Color.FromArgb(51, 0, 0, 0)), Background = new LinearGradientBrush(s.From, s.To, 0), Padding = new Thickness(12, 8, 4, 8), Margin = new Thickness(0, 0, 0, 12), Cursor = Cursors.Hand, Child = row };
                badgeCard.MouseLeftButtonUp += (_, _) => Nav.Go("/learn");
                stack.Children.Add(badgeCard);
            }
            rail.Children.Add(stack);
            path.Children.Add(rail);

            var finish = new Grid();
            finish.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            finish.ColumnDefinitions.Add(new ColumnDefinition());
            finish.Children.Add(new Border { Width = 40, Height = 40, CornerRadius = new CornerRadius(20), Background = Ui.B("Yellow"), Child = new TextBlock { Text = "🏆", FontSize = 18, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center } });
            var finText = new StackPanel { Margin = new Thickness(12, 0, 0, 0) };
            finText.Children.Add(Ui.Text(T("Finish line: 40 wpm in English, 30 in Hindi, at 95% accuracy", "फ़िनिश लाइन: अंग्रेज़ी में 40, हिंदी में 30 शब्द प्रति मिनट, 95% सटीकता पर"), 14, FontWeights.Black, "InkStrong", wrap: true));
            finText.Children.Add(Ui.Text(T("Plus a free practice certificate", "साथ में मुफ़्त प्रैक्टिस सर्टिफ़िकेट"), 12, FontWeights.Bold, "Muted", wrap: true));
            Grid.SetColumn(finText, 1); finish.Children.Add(finText);
            path.Children.Add(new Border { CornerRadius = new CornerRadius(16), BorderThickness = new Thickness(2, 2, 2, 4), BorderBrush = new SolidColorBrush(Color.FromArgb(102, 229, 180, 0)), Background = Ui.B("YellowSoft"), Padding = new Thickness(12, 10, 12, 10), Child = finish });
            grid.Children.Add(Ui.Card(path, new Thickness(24)));

            var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            text.Children.Add(Chip(T("Learn typing", "टाइपिंग सीखें"), "🎓", "Line", "Muted"));
            text.Children.Add(H2(T("Never typed before? Start here.", "कभी टाइप नहीं किया? यहाँ से शुरू करें।"), 34));
            text.Children.Add(P(T("Short lessons that take you from where your fingers go to exam speed. English, Kruti Dev, Mangal Remington and Mangal Inscript. Free, and you can start without signing in.", "छोटे लेसन, जो उंगलियाँ रखने से लेकर परीक्षा की स्पीड तक ले जाते हैं। अंग्रेज़ी, कृतिदेव, मंगल रेमिंगटन और मंगल इनस्क्रिप्ट। मुफ़्त, और बिना साइन-इन के शुरू करें।"), 576));
            var bullets = new StackPanel { Margin = new Thickness(0, 20, 0, 0) };
            foreach (var (a, e) in new[] { ("A finger guide on screen for every key", "हर बटन के लिए स्क्रीन पर उंगली की मदद"), ("Four levels: every key, eyes off, speed, stamina", "चार लेवल: हर बटन, बिना देखे, स्पीड, दम-खम"), ("A report after each lesson on where you lose time", "हर लेसन के बाद रिपोर्ट कि समय कहाँ जा रहा है") })
                bullets.Children.Add(CheckLine(T(a, e)));
            text.Children.Add(bullets);
            var langs = new UniformGrid { Columns = 2, Margin = new Thickness(-6, 18, -6, 0) };
            // Language cards pass a null glyph and tile, so ArrowCard draws no tile, only the
            // name, the note and the arrow.
            foreach (var (slug, name, note) in new[] { ("english", "English", "SSC, RRB, Courts, Banks"), ("kruti-dev", "Kruti Dev", "UPSSSC, UP Police, Courts, CPCT"), ("mangal-inscript", "Mangal Inscript", "SSC CHSL, SSC CGL, RRB NTPC"), ("mangal-remington", "Mangal Remington", "MP, Rajasthan, Bihar, Courts") })
                langs.Children.Add(ArrowCard(null, null, name, note, "/learn/" + slug));
            text.Children.Add(langs);
            var cta = Btn(T("Start learning  →", "सीखना शुरू करें  →"), "BtnPrimary", "/learn");
            cta.Margin = new Thickness(0, 24, 0, 0);
            text.Children.Add(cta);
            Grid.SetColumn(text, 2);
            grid.Children.Add(text);
            return grid;
        }

        /// <summary>
        /// Parses a colour string through ColorConverter. An unparsable string throws, so only
        /// literal hex values are passed here.
        /// </summary>
        static Color C(string hex) => (Color)ColorConverter.ConvertFromString(hex);

        /// <summary>
        /// Card row with an optional glyph tile, a name over a note, and an arrow. The tile is
        /// skipped when glyph is null. Hover recolours the border and the name, and leaving
        /// restores the fixed defaults.
        /// </summary>
        static UIElement ArrowCard(string glyph, string tile, string name, string note, string href)
        {
            var row = new Grid();
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            if (glyph != null)
                row.Children.Add(new Border { Width = 44, Height = 44, CornerRadius = new CornerRadius(12), BorderThickness = new Thickness(0, 0, 0, 4), BorderBrush = new SolidColorBrush(Color.FromArgb(51, 0, 0, 0)), Background = Ui.B(tile), Margin = new Thickness(0, 0, 12, 0),
                    Child = new TextBlock { Text = glyph, FontFamily = HindiFont, FontSize = 18, FontWeight = FontWeights.Black, Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center } });
            var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            var nameText = Ui.Text(name, 15, FontWeights.Black, "InkStrong", wrap: true); nameText.FontFamily = HindiFont;
            text.Children.Add(nameText);
            var noteText = Ui.Text(note, 12, FontWeights.SemiBold, "Muted", wrap: true); noteText.Margin = new Thickness(0, 2, 0, 0);
            text.Children.Add(noteText);
            Grid.SetColumn(text, 1); row.Children.Add(text);
            var arrow = Ui.Text("→", 18, FontWeights.Bold, "Muted"); arrow.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(arrow, 2); row.Children.Add(arrow);
            var card = new Border { CornerRadius = new CornerRadius(16), BorderThickness = new Thickness(2, 2, 2, 4), BorderBrush = Ui.B("Line"), Background = Brushes.White, Padding = new Thickness(16), Margin = new Thickness(6), Cursor = Cursors.Hand, Child = row };
            card.MouseEnter += (_, _) => { card.BorderBrush = Ui.B("Primary"); nameText.Foreground = Ui.B("PrimaryDark"); };
            card.MouseLeave += (_, _) => { card.BorderBrush = Ui.B("Line"); nameText.Foreground = Ui.B("InkStrong"); };
            card.MouseLeftButtonUp += (_, _) => Nav.Go(href);
            return card;
        }

        // ---------- Practice ----------
        UIElement HomePractice()
        {
            var grid = new Grid { MaxWidth = 1152, Margin = new Thickness(24, 80, 24, 0) };
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            var left = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            left.Children.Add(Chip(T("Custom practice", "कस्टम अभ्यास"), "🎚", "Line", "Muted"));
            left.Children.Add(H2(T("Or build your own test.", "या अपना टेस्ट खुद बनाएँ।"), 34));
            left.Children.Add(P(T("Pick your language and keyboard, set the time, backspace rule and input limit, and score it with any exam's formula. Change only what you want; the rest stays standard.", "अपनी भाषा और कीबोर्ड चुनें, समय, बैकस्पेस नियम और टाइपिंग सीमा तय करें, और किसी भी परीक्षा के फ़ॉर्मूले से जाँचें। जो चाहें वही बदलें; बाकी स्टैंडर्ड रहता है।"), 576));
            var bullets = new StackPanel { Margin = new Thickness(0, 20, 0, 0) };
            foreach (var (en, hi) in new[] { ("Use your own paragraph, PDF, Word file or photo", "अपना पैराग्राफ़, PDF, Word फ़ाइल या फ़ोटो लें"),
                ("No instructions, no warm-up: start in one click", "न निर्देश, न वार्म-अप: एक क्लिक में शुरू"), ("Your settings are remembered for next time", "आपकी सेटिंग अगली बार के लिए याद रहती है"), ("Full result with every mistake, like the exam tests", "हर गलती के साथ पूरा रिज़ल्ट, परीक्षा टेस्ट की तरह") })
                bullets.Children.Add(CheckLine(T(en, hi)));
            left.Children.Add(bullets);
            var boards = new UniformGrid { Columns = 2, Margin = new Thickness(-6, 18, -6, 0) };
            // Glyph and tile colour for each keyboard Id. Every Id in Practice.Keyboards must be
            // one of these four keys, or the indexer throws KeyNotFoundException.
            var glyphs = new Dictionary<string, (string G, string T)> { ["qwerty"] = ("Aa", "Blue"), ["mangal-inscript"] = ("क", "Orange"), ["krutidev"] = ("क", "Purple"), ["mangal-remington"] = ("क", "Green") };
            foreach (var k in GT.Core.Typing.Practice.Keyboards)
                boards.Children.Add(ArrowCard(glyphs[k.Id].G, glyphs[k.Id].T, T(k.En, k.Hi), T(k.NoteEn, k.NoteHi), "/practice?kb=" + k.Id));
            left.Children.Add(boards);
            var cta = Btn(T("Open custom practice  →", "कस्टम अभ्यास खोलें  →"), "BtnPrimary", "/practice");
            cta.Margin = new Thickness(0, 24, 0, 0);
            left.Children.Add(cta);
            // Goes straight to the practice page with own=file in the query.
            var fileLink = Link("📄  " + T("Use your own text or PDF", "अपना टेक्स्ट या PDF लें"), "/practice?own=file", "Blue");
            fileLink.Margin = new Thickness(0, 16, 0, 0);
            left.Children.Add(fileLink);
            grid.Children.Add(left);

            // right: settings panel
            var panel = new StackPanel();
            var head = new Grid();
            head.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            head.ColumnDefinitions.Add(new ColumnDefinition());
            head.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            head.Children.Add(Ui.Pingu("music", 64));
            var pingText = new StackPanel { Margin = new Thickness(12, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            pingText.Children.Add(Ui.Eyebrow(T("Your settings", "आपकी सेटिंग")));
            pingText.Children.Add(Ui.Text(T("Your test, your way", "आपका टेस्ट, आपके तरीके से"), 15, FontWeights.Black, "InkStrong", wrap: true));
            Grid.SetColumn(pingText, 1); head.Children.Add(pingText);
            // The Saved chip is fixed, and the settings rows below are for display only; none of
            // them has a handler.
            var saved = new Border { CornerRadius = new CornerRadius(999), BorderThickness = new Thickness(2), BorderBrush = new SolidColorBrush(Color.FromArgb(102, 88, 204, 2)), Background = Ui.B("GreenSoft"), Padding = new Thickness(10, 2, 10, 3), VerticalAlignment = VerticalAlignment.Center,
                Child = Ui.Text("✓ " + T("Saved", "सेव"), 11, FontWeights.Black, "GreenDark") };
            Grid.SetColumn(saved, 2); head.Children.Add(saved);
            panel.Children.Add(head);

            // Six display rows, each holding an English and Hindi label, an English and Hindi
            // value, a glyph and a tile colour name.
            var rows = new[]
            {
                ("Time", "समय", "1 to 30 min", "1 से 30 मिनट", "⏱", "Blue"),
                ("Score like", "किस तरह जाँचें", "Standard or any exam", "स्टैंडर्ड या कोई भी परीक्षा", "⚖", "Green"),
                ("Backspace", "बैकस्पेस", "On, off or current word", "चालू, बंद या मौजूदा शब्द", "⌫", "Orange"),
                ("Input limit", "टाइपिंग सीमा", "None or 1,000 to 4,000 keys", "कोई नहीं या 1,000 से 4,000 की", "⏲", "Purple"),
                ("Screen", "स्क्रीन", "TCS iON or Standard", "TCS iON या स्टैंडर्ड", "🖥", "Primary"),
                ("Helpers", "सहायक", "Live speed, word marks", "लाइव स्पीड, शब्द निशान", "✨", "Pink"),
            };
            var rowsStack = new StackPanel { Margin = new Thickness(0, 16, 0, 0) };
            foreach (var (en, hi, value, valueHi, glyph, tile) in rows)
            {
                var row = new Grid();
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                row.ColumnDefinitions.Add(new ColumnDefinition());
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                row.Children.Add(new Border { Width = 36, Height = 36, CornerRadius = new CornerRadius(12), BorderThickness = new Thickness(0, 0, 0, 4), BorderBrush = new SolidColorBrush(Color.FromArgb(51, 0, 0, 0)), Background = Ui.B(tile),
                    Child = new TextBlock { Text = glyph, FontSize = 16, Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center } });
                var label = Ui.Text(T(en, hi), 14, FontWeights.Black, "InkStrong"); label.VerticalAlignment = VerticalAlignment.Center; label.Margin = new Thickness(12, 0, 8, 0);
                Grid.SetColumn(label, 1); row.Children.Add(label);
                // The tile brush's colour is reused at alpha 102 (40%) for the tag border and 26
                // (about 10%) for its fill. The cast requires that brush to be a SolidColorBrush.
                var c = ((SolidColorBrush)Ui.B(tile)).Color;
                var tag = new Border { CornerRadius = new CornerRadius(12), BorderThickness = new Thickness(2), BorderBrush = new SolidColorBrush(Color.FromArgb(102, c.R, c.G, c.B)), Background = new SolidColorBrush(Color.FromArgb(26, c.R, c.G, c.B)), Padding = new Thickness(12, 4, 12, 4), VerticalAlignment = VerticalAlignment.Center,
                    Child = Ui.Text(T(value, valueHi), 12, FontWeights.ExtraBold, "InkStrong") };
                Grid.SetColumn(tag, 2); row.Children.Add(tag);
                rowsStack.Children.Add(new Border { CornerRadius = new CornerRadius(16), BorderThickness = new Thickness(2), BorderBrush = Ui.B("Line"), Padding = new Thickness(10, 8, 10, 8), Margin = new Thickness(0, 0, 0, 8), Child = row });
            }
            panel.Children.Add(rowsStack);
            // The START TYPING block is a styled Border, not a button, and has no click handler.
            panel.Children.Add(new Border { CornerRadius = new CornerRadius(16), BorderThickness = new Thickness(0, 0, 0, 4), BorderBrush = new SolidColorBrush(Color.FromArgb(51, 0, 0, 0)), Margin = new Thickness(0, 8, 0, 0), Padding = new Thickness(0, 12, 0, 12), Background = new LinearGradientBrush(C("#2b97dd"), C("#1c6fb0"), 0),
                Child = new TextBlock { Text = "▶  " + T("START TYPING", "टाइपिंग शुरू करें"), FontSize = 14, FontWeight = FontWeights.Black, Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center } });
            var right = Ui.Card(panel, new Thickness(24));
            Grid.SetColumn(right, 2);
            grid.Children.Add(right);
            return grid;
        }

        // ---------- Games ----------
        UIElement HomeGames()
        {
            var col = Column(1152, 80);
            var topRow = new Grid();
            topRow.ColumnDefinitions.Add(new ColumnDefinition());
            topRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var left = new StackPanel();
            left.Children.Add(Chip(T("Typing games", "टाइपिंग गेम्स"), "🎮", "Line", "Muted"));
            left.Children.Add(H2(T("Tired of passages? Play a round.", "पैसेज से थक गए? एक राउंड खेलिए।"), 34));
            left.Children.Add(P(T("Short games that make your fingers faster. Every game has its own leaderboard. Free.", "छोटे गेम जो उंगलियाँ तेज़ बनाते हैं। हर गेम का अपना लीडरबोर्ड है। मुफ़्त।"), 576));
            topRow.Children.Add(left);
            var browse = Ui.Button("🏆  " + T("All games", "सभी गेम"), "BtnSecondary", (_, _) => Nav.Go("/games"));
            browse.VerticalAlignment = VerticalAlignment.Bottom;
            Grid.SetColumn(browse, 1);
            topRow.Children.Add(browse);
            col.Children.Add(topRow);

            // The -10 side margins cancel the 10 px margin around each tile, so the outer tiles
            // line up with the heading.
            var grid = new UniformGrid { Columns = 3, Margin = new Thickness(-10, 22, -10, 0) };
            var games = new[]
            {
                ("/games/typing-race", "Typing Race", "Race other students, car against car, on exam words.", "परीक्षा के शब्दों पर दूसरे छात्रों से कार रेस।"),
                ("/games/vocab-racer", "Vocab Racer", "Type SSC and Railway words against the clock. You learn while you type.", "घड़ी से रेस लगाकर SSC और रेलवे के शब्द टाइप करें। टाइप करते-करते सीखें।"),
                ("/games/a-to-z", "A to Z", "Type the whole alphabet as fast as you can. Hindi too.", "पूरी वर्णमाला जितनी तेज़ हो सके टाइप करें। हिंदी में भी।"),
                ("/games/bubbles", "Bubbles", "Pop floating letter bubbles. It never gets easier.", "तैरते अक्षर वाले बुलबुले फोड़ें। यह कभी आसान नहीं होता।"),
                ("/games/wordtris", "WordTris", "Words fall and stack up. Type them away in time.", "शब्द गिरकर ढेर बनाते हैं। समय रहते उन्हें टाइप करें।"),
            };
            foreach (var (href, name, note, noteHi) in games)
            {
                // href.Substring(7) drops the 7-character "/games/" prefix. Three slugs map to
                // shorter cover keys (typing-race to race, vocab-racer to vocab, a-to-z to atoz),
                // and the rest pass through unchanged; bubbles stays bubbles.
                var card = new StackPanel
                {
                    Children =
                    {
                        GT.Windows.Views.Games.GamesView.Cover(href.Substring(7) == "typing-race" ? "race" : href.Substring(7) == "vocab-racer" ? "vocab" : href.Substring(7) == "a-to-z" ? "atoz" : href.Substring(7)),
                    },
                };
                var text = new StackPanel { Margin = new Thickness(16) };
                text.Children.Add(Ui.Text(name, 18, FontWeights.Black, "InkStrong"));
                var noteText = Ui.Text(T(note, noteHi), 14, FontWeights.SemiBold, "Muted", wrap: true);
                noteText.FontFamily = HindiFont;
                noteText.Margin = new Thickness(0, 4, 0, 0);
                // MinHeight keeps one-line and two-line notes the same height, so the PLAY line
                // sits at the same level in every tile.
                noteText.MinHeight = 40;
                text.Children.Add(noteText);
                var play = Ui.Text(T("PLAY →", "खेलें →"), 14, FontWeights.ExtraBold, "Blue");
                play.Margin = new Thickness(0, 12, 0, 0);
                text.Children.Add(play);
                card.Children.Add(text);
                var tile = LinkCard(card, href, new Thickness(0), "Blue");
                // Clipping keeps the cover from drawing outside the card.
                tile.ClipToBounds = true;
                tile.Margin = new Thickness(10);
                grid.Children.Add(tile);
            }
            col.Children.Add(grid);
            return col;
        }

        // ---------- Analysis ----------
        UIElement Analysis()
        {
            var grid = new Grid { MaxWidth = 1152, Margin = new Thickness(24, 80, 24, 0) };
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            var left = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            left.Children.Add(Chip(T("Analysis", "विश्लेषण"), "📊", "Line", "Muted"));
            left.Children.Add(H2(T("Know exactly where you lose marks", "जानिए अंक ठीक कहाँ कटते हैं"), 30));
            left.Children.Add(P(T("Gross and net speed, full and half mistakes, extra spaces, backspaces, error % for your category, and a word-by-word comparison of your passage, with the formula in plain words.", "ग्रॉस और नेट स्पीड, फुल और हाफ़ गलतियाँ, अतिरिक्त स्पेस, बैकस्पेस, आपकी श्रेणी का त्रुटि %, और पैसेज की शब्द-दर-शब्द तुलना, फ़ॉर्मूला आसान शब्दों में।"), 672));
            grid.Children.Add(left);

            var stats = new UniformGrid { Columns = 2 };
            // Fixed sample figures written as literals, not read from any test result.
            foreach (var (en, hi, v, vHi, c) in new[] { ("Net speed", "नेट स्पीड", "44 wpm", "44 wpm", "PrimaryDark"), ("Accuracy", "शुद्धता", "92.31%", "92.31%", "Orange"),
                ("Full mistakes", "फुल गलतियाँ", "1", "1", "Red"), ("Half mistakes", "हाफ़ गलतियाँ", "1", "1", "Orange"), ("Backspaces", "बैकस्पेस", "4", "4", "InkStrong"), ("Status", "स्थिति", "Qualified", "पास", "PrimaryDark") })
            {
                var t = new StackPanel { Children = { Ui.Eyebrow(T(en, hi)) } };
                var value = Ui.Text(T(v, vHi), 24, FontWeights.Black, c); value.Margin = new Thickness(0, 4, 0, 0);
                t.Children.Add(value);
                var card = Ui.Card(t, new Thickness(16));
                card.Margin = new Thickness(6);
                stats.Children.Add(card);
            }
            Grid.SetColumn(stats, 2);
            grid.Children.Add(stats);
            return grid;
        }

        // ---------- Wall of selected students + reviews ----------
        UIElement Selections()
        {
            var sc = _showcase;
            // Returning null tells Render to leave the section out when stats, selections and
            // reviews are all empty.
            if (sc.Stats.Count == 0 && sc.Selections.Count == 0 && sc.Reviews.Count == 0) return null;
            var col = Column(1152, 80);
            var badge = Chip(T("Selections", "चयन"), "🏆", "Yellow", "InkStrong");
            badge.HorizontalAlignment = HorizontalAlignment.Center;
            col.Children.Add(badge);
            col.Children.Add(H2(T("They practised with us. Then they got selected.", "इन्होंने हमारे साथ अभ्यास किया। फिर इनका चयन हुआ।"), 30, center: true));
            col.Children.Add(P(T("These candidates prepared on ExamForge, our sister platform, where our typing test started. GarsaRia is its dedicated typing site.", "इन उम्मीदवारों ने ExamForge पर तैयारी की, हमारा साथी प्लेटफ़ॉर्म जहाँ से हमारा टाइपिंग टेस्ट शुरू हुआ। GarsaRia उसकी अलग टाइपिंग साइट है।"), 672, center: true));

            if (sc.Stats.Count > 0)
            {
                // Three columns from three stats upward, two for one or two stats.
                var stats = new UniformGrid { Columns = sc.Stats.Count >= 3 ? 3 : 2, Margin = new Thickness(-6, 26, -6, 0) };
                foreach (var it in sc.Stats)
                {
                    var t = new StackPanel();
                    var v = Ui.Text(it.Value, 30, FontWeights.Black, "InkStrong"); v.HorizontalAlignment = HorizontalAlignment.Center;
                    t.Children.Add(v);
                    var lb = Ui.Eyebrow(it.Label ?? ""); lb.HorizontalAlignment = HorizontalAlignment.Center; lb.Margin = new Thickness(0, 4, 0, 0);
                    t.Children.Add(lb);
                    var c = Ui.Card(t, new Thickness(20));
                    c.Margin = new Thickness(6);
                    stats.Children.Add(c);
                }
                col.Children.Add(stats);
            }

            if (sc.Selections.Count > 0)
            {
                var wall = new UniformGrid { Columns = 6, Margin = new Thickness(-6, 18, -6, 0) };
                foreach (var it in sc.Selections)
                {
                    var tile = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
                    var photo = new Grid { Width = 80, Height = 80, HorizontalAlignment = HorizontalAlignment.Center };
                    // A letter placeholder is always drawn first: the first character of Name, or
                    // ? when the name is empty.
                    photo.Children.Add(new Border { CornerRadius = new CornerRadius(40), BorderThickness = new Thickness(2), BorderBrush = Ui.B("Line"), Background = Ui.B("Surface2"),
                        Child = new TextBlock { Text = string.IsNullOrEmpty(it.Name) ? "?" : it.Name.Substring(0, 1), FontSize = 28, FontWeight = FontWeights.Black, Foreground = Ui.B("Muted"), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center } });
                    // Only https URLs are loaded. The photo is layered over the placeholder, and
                    // if creating it throws, the placeholder stays visible.
                    if (!string.IsNullOrEmpty(it.Img) && it.Img.StartsWith("https://", StringComparison.Ordinal))
                    {
                        try { photo.Children.Add(new RoundPhoto(new System.Windows.Media.Imaging.BitmapImage(new Uri(it.Img)))); } catch { }
                    }
                    // The badge text uses Mark, falling back to Exam when Mark is null.
                    var emblem = Emblem(it.Mark ?? it.Exam, 30);
                    emblem.HorizontalAlignment = HorizontalAlignment.Right; emblem.VerticalAlignment = VerticalAlignment.Bottom; emblem.Margin = new Thickness(0, 0, -4, -4);
                    photo.Children.Add(emblem);
                    tile.Children.Add(photo);
                    // Ranks that start with AIR (case-sensitive) get blue styling; other ranks use
                    // the primary colours, and a null rank gives an empty chip.
                    bool air = (it.Rank ?? "").StartsWith("AIR", StringComparison.Ordinal);
                    var chip = new Border { CornerRadius = new CornerRadius(999), BorderThickness = new Thickness(2), BorderBrush = Ui.B(air ? "Blue" : "Primary"), Background = Ui.B(air ? "BlueSoft" : "PrimarySoft"),
                        Padding = new Thickness(10, 1, 10, 2), Margin = new Thickness(0, 12, 0, 0), HorizontalAlignment = HorizontalAlignment.Center, Child = Ui.Text((it.Rank ?? "").ToUpperInvariant(), 11, FontWeights.Black, air ? "Blue" : "PrimaryDark") };
                    tile.Children.Add(chip);
                    var name = Ui.Text(it.Name, 13, FontWeights.Black, "InkStrong", wrap: true); name.TextAlignment = TextAlignment.Center; name.Margin = new Thickness(0, 8, 0, 0);
                    tile.Children.Add(name);
                    var exam = Ui.Text(it.Exam + (string.IsNullOrEmpty(it.Year) ? "" : " · " + it.Year), 12, FontWeights.Bold, "Muted", wrap: true); exam.TextAlignment = TextAlignment.Center; exam.Margin = new Thickness(0, 4, 0, 0);
                    tile.Children.Add(exam);
                    if (it.Typing) { var chip2 = Ui.Text("⌨ " + T("Practised typing", "टाइपिंग का अभ्यास किया"), 11, FontWeights.Black, "PrimaryDark", wrap: true); chip2.TextAlignment = TextAlignment.Center; chip2.Margin = new Thickness(0, 8, 0, 0); tile.Children.Add(chip2); }
                    if (!string.IsNullOrEmpty(it.RollNo))
                    {
                        var roll = new TextBlock { Text = T("Roll", "रोल") + " " + it.RollNo, FontFamily = new FontFamily("Consolas"), FontSize = 10.5, Foreground = Ui.B("Muted"), TextAlignment = TextAlignment.Center, Margin = new Thickness(0, 8, 0, 0) };
                        tile.Children.Add(roll);
                    }
                    var card = Ui.Card(tile, new Thickness(16));
                    card.Margin = new Thickness(6);
                    wall.Children.Add(card);
                }
                col.Children.Add(wall);
            }

            if (sc.Reviews.Count > 0)
            {
                var reviews = new UniformGrid { Columns = 2, Margin = new Thickness(-6, 18, -6, 0) };
                foreach (var it in sc.Reviews)
                {
                    var row = new Grid();
                    row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    row.ColumnDefinitions.Add(new ColumnDefinition());
                    row.Children.Add(Ui.Text("❝", 20, FontWeights.Black, "Primary"));
                    var text = new StackPanel { Margin = new Thickness(12, 0, 0, 0) };
                    text.Children.Add(Ui.Text("“" + it.Text + "”", 18, FontWeights.Black, "InkStrong", wrap: true));
                    // The byline is the name, or a generic label when the name is empty, followed
                    // by " · " and each non-empty part among Exam and "on " + Source. An empty
                    // name with Exam X and Source Y gives "A selected candidate · X · on Y".
                    var by = Ui.Text((string.IsNullOrEmpty(it.Name) ? T("A selected candidate", "एक चयनित उम्मीदवार") : it.Name) + string.Concat(new[] { it.Exam, string.IsNullOrEmpty(it.Source) ? null : "on " + it.Source }.Where(x => !string.IsNullOrEmpty(x)).Select(x => " · " + x)), 12, FontWeights.Bold, "Muted", wrap: true); by.Margin = new Thickness(0, 4, 0, 0);
                    text.Children.Add(by);
                    Grid.SetColumn(text, 1); row.Children.Add(text);
                    var card = Ui.Card(row, new Thickness(20));
                    card.Margin = new Thickness(6);
                    reviews.Children.Add(card);
                }
                col.Children.Add(reviews);
            }

            var foot = Ui.Text(T("Roll numbers can be checked against the official result lists. Logos identify the exam only. We are not affiliated with any government organisation.", "रोल नंबर आधिकारिक रिज़ल्ट सूची से मिलाए जा सकते हैं। लोगो सिर्फ़ परीक्षा की पहचान के लिए हैं। हमारा किसी सरकारी संस्था से संबंध नहीं है।"), 12, FontWeights.SemiBold, "Muted", wrap: true);
            foot.TextAlignment = TextAlignment.Center;
            foot.Margin = new Thickness(0, 16, 0, 0);
            col.Children.Add(foot);
            return col;
        }

        // ---------- Comparison ----------
        UIElement Comparison()
        {
            // A cell is either a tick/cross or an English/Hindi text pair.
            UIElement Cell(object v, string brush)
            {
                // A bool draws a tick in the primary colour or a red cross.
                if (v is bool b) return Ui.Text(b ? "✓" : "✕", 18, FontWeights.Black, b ? "Primary" : "Red");
                // Any value that is not a bool must be an (English, Hindi) string pair; another
                // type throws InvalidCastException here.
                var (en, hi) = ((string, string))v;
                return Ui.Text(T(en, hi), 14, FontWeights.ExtraBold, brush);
            }

            var col = Column(896, 80);
            col.Children.Add(H2(T("Everything the paid apps do. Free.", "पैसे वाले ऐप जो करते हैं, सब कुछ। मुफ़्त।"), 30, center: true));
            var table = new Grid();
            // The feature column is 1.4 times as wide as each value column, so a 340 px table
            // splits into 140, 100 and 100.
            table.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.4, GridUnitType.Star) });
            table.ColumnDefinitions.Add(new ColumnDefinition());
            table.ColumnDefinitions.Add(new ColumnDefinition());
            // r is the next free grid row, shared by every Row call and advanced after each one.
            int r = 0;
            // Each call adds an Auto-height row and places three bordered cells in it.
            void Row(UIElement a, UIElement g, UIElement o, bool header, bool last)
            {
                table.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var cells = new[] { a, g, o };
                for (int i = 0; i < 3; i++)
                {
                    // Bottom border is 2 px under the header, none under the last row and 1 px
                    // between the others.
                    var b = new Border { Padding = new Thickness(16, 12, 16, 12), BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(0, 0, 0, last ? 0 : header ? 2 : 1), Child = cells[i] };
                    // The value columns are centred; the feature column stays left-aligned.
                    if (cells[i] is FrameworkElement f && i > 0) f.HorizontalAlignment = HorizontalAlignment.Center;
                    Grid.SetRow(b, r); Grid.SetColumn(b, i); table.Children.Add(b);
                }
                r++;
            }
            Row(Ui.Eyebrow(T("Feature", "सुविधा")), Ui.Text("GARSARIA", 11, FontWeights.Black, "PrimaryDark", wrap: false), Ui.Eyebrow(T("Typical paid platforms", "आम पेड प्लेटफ़ॉर्म")), header: true, last: false);
            for (int i = 0; i < Compare.Length; i++)
            {
                var (f, g, o) = Compare[i];
                // last is true only for the final Compare entry.
                Row(Ui.Text(T(f.En, f.Hi), 14, FontWeights.Bold, "Ink", wrap: true), Cell(g, "PrimaryDark"), Cell(o, "Muted"), false, i == Compare.Length - 1);
            }
            var box = new Border { Style = Ui.S("Card"), Child = table, Margin = new Thickness(0, 24, 0, 0) };
            col.Children.Add(box);
            return col;
        }

        // ---------- FAQ ----------
        UIElement Questions()
        {
            var col = Column(768, 80);
            var ping = Ui.Pingu("curious", 96);
            ping.HorizontalAlignment = HorizontalAlignment.Center;
            col.Children.Add(ping);
            var heading = H2(T("Questions", "सवाल"), 30, center: true);
            heading.Margin = new Thickness(0, 0, 0, 12);
            col.Children.Add(heading);
            // Each question is its own collapsed card, so several can be open at once.
            foreach (var (q, a, qHi, aHi) in Faq)
            {
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.Children.Add(Ui.Text(T(q, qHi), 16, FontWeights.Black, "InkStrong", wrap: true));
                var plus = Ui.Text("+", 18, FontWeights.Black, "Muted");
                // Rotates around its centre so the plus turns in place.
                plus.RenderTransformOrigin = new Point(.5, .5);
                plus.RenderTransform = new RotateTransform(0);
                Grid.SetColumn(plus, 1);
                grid.Children.Add(plus);
                var body = Ui.Text(T(a, aHi), 14, FontWeights.SemiBold, "Muted", wrap: true);
                body.Margin = new Thickness(0, 8, 0, 0);
                body.Visibility = Visibility.Collapsed;
                var panel = new StackPanel { Children = { grid, body } };
                var card = Ui.Card(panel, new Thickness(16));
                card.Margin = new Thickness(0, 12, 0, 0);
                card.Cursor = Cursors.Hand;
                card.MouseLeftButtonUp += (_, _) =>
                {
                    // A click flips the answer's visibility and turns the plus 45 degrees into a
                    // cross when open, back to 0 when closed.
                    bool open = body.Visibility != Visibility.Visible;
                    body.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
                    ((RotateTransform)plus.RenderTransform).Angle = open ? 45 : 0;
                };
                col.Children.Add(card);
            }
            return col;
        }

        // ---------- CTA ----------
        UIElement Cta()
        {
            // Closing call to action: a centred card in the primary tint with one button to
            // /exams.
            var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            var ping2 = Ui.Pingu("wow", 90);
            ping2.HorizontalAlignment = HorizontalAlignment.Center;
            panel.Children.Add(ping2);
            var text = Ui.Text(T("Your first test takes 10 minutes.", "आपका पहला टेस्ट बस 10 मिनट का है।"), 24, FontWeights.Black, "InkStrong", wrap: true);
            text.TextAlignment = TextAlignment.Center; text.Margin = new Thickness(0, 16, 0, 16);
            panel.Children.Add(text);
            var cta = Btn(T("Start now", "अभी शुरू करें"), "BtnPrimary", "/exams");
            cta.HorizontalAlignment = HorizontalAlignment.Center;
            cta.Padding = new Thickness(40, 16, 40, 18);
            panel.Children.Add(cta);
            var card = Ui.Card(panel, new Thickness(32));
            card.BorderBrush = Ui.B("Primary");
            card.Background = Ui.B("PrimarySoft");
            var col = Column(896, 80);
            col.Children.Add(card);
            return col;
        }

        /// <summary>
        /// Each entry holds the question and answer in English, then in Hindi. Questions
        /// deconstructs the tuple in this same order.
        /// </summary>
        static readonly (string Q, string A, string QHi, string AHi)[] Faq =
        {
            ("What is GarsaRia?", "GarsaRia (exam-drill.example, also written GarsaRia or Govt Typing) is a free website for practising the typing skill test of Indian government exams, with each exam's own time, keyboard and scoring rules.", "GarsaRia क्या है?", "GarsaRia (exam-drill.example, जिसे GarsaRia या Govt Typing भी लिखते हैं) सरकारी परीक्षाओं के टाइपिंग स्किल टेस्ट के अभ्यास की मुफ़्त वेबसाइट है, जिसमें हर परीक्षा का अपना समय, कीबोर्ड और अंक देने के नियम हैं।"),
            ("Is it really free?", "Yes. Every test, passage, lesson and analysis is free. A few non-intrusive ads keep the lights on, and they never appear while you type.", "क्या यह सच में मुफ़्त है?", "हाँ। हर टेस्ट, पैसेज, लेसन और विश्लेषण मुफ़्त है। कुछ हल्के विज्ञापनों से खर्च चलता है, और टाइप करते समय वे कभी नहीं दिखते।"),
            ("Which exams are covered?", "UPSSSC, UP Police, Allahabad High Court, SSC CHSL, SSC CGL DEST, RRB NTPC, CAPF HCM, Delhi Police, DSSSB, KVS, Supreme Court and more. See the full list on the Exams page.", "कौन-सी परीक्षाएँ शामिल हैं?", "UPSSSC, UP Police, इलाहाबाद हाई कोर्ट, SSC CHSL, SSC CGL DEST, RRB NTPC, CAPF HCM, दिल्ली पुलिस, DSSSB, KVS, सुप्रीम कोर्ट और भी कई। पूरी सूची टाइपिंग टेस्ट पेज पर है।"),
            ("Do I need to install a Hindi font?", "No. You can type Hindi with Kruti Dev (Remington Gail), Mangal Remington or Mangal Inscript right in the browser.", "क्या हिंदी फ़ॉन्ट इंस्टॉल करना होगा?", "नहीं। आप कृतिदेव (रेमिंगटन गेल), मंगल रेमिंगटन या मंगल इनस्क्रिप्ट से सीधे ब्राउज़र में हिंदी टाइप कर सकते हैं।"),
            ("Can I set up my own typing test?", "Yes. Custom Practice lets you pick English, Hindi Mangal, Kruti Dev or Remington Gail, the time, the backspace rule, an input limit and any exam's scoring formula. Your settings are remembered for next time.", "क्या मैं अपना टाइपिंग टेस्ट खुद सेट कर सकता हूँ?", "हाँ। कस्टम अभ्यास में आप अंग्रेज़ी, हिंदी मंगल, कृतिदेव या रेमिंगटन गेल, समय, बैकस्पेस नियम, टाइपिंग सीमा और किसी भी परीक्षा का अंक-फ़ॉर्मूला चुन सकते हैं। आपकी सेटिंग अगली बार के लिए याद रहती है।"),
            ("How is net speed calculated?", "Each exam has its own formula. After every test we show the exact calculation with your numbers, so you know where you lost marks.", "नेट स्पीड कैसे निकलती है?", "हर परीक्षा का अपना फ़ॉर्मूला है। हर टेस्ट के बाद हम आपके नंबरों के साथ पूरा हिसाब दिखाते हैं, ताकि पता चले अंक कहाँ कटे।"),
        };
    }
}
