/*
 * Builds the whole course map once, in the constructor: it reads the course's saved state and the
 * learner's daily XP record, works out lesson statuses, percentages and the current lesson, and
 * then lays out a two-column grid. The left column holds a hero card and, for each unit, an
 * optional level banner, a coloured unit header and a zigzag column of lesson nodes. The right
 * rail holds a next-lesson card, a streak and daily-goal card, and extra links, and a FAQ block
 * sits below both columns. Node and LevelBanner are instance methods because they use the
 * translator t and the course field. No member rebuilds the content later, so what is shown
 * reflects the state at construction. Every click goes to Nav.Go with a path under "/learn/" plus
 * the course id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using GT.Core.Learn;
using GT.Core.Text;
using static GT.Windows.Views.Learn.LearnWidgets;
using static GT.Windows.Views.Ui;

namespace GT.Windows.Views.Learn
{
    /// <summary>
    /// The course map: a zigzag path of nodes, one per lesson, with themed level banners.
    /// </summary>
    public class CourseMapView : UserControl
    {
        // Horizontal zigzag offsets, and each level's banner palette + mascot.
        private static readonly double[] Zigzag = { 0, 44, 70, 44, 0, -44, -70, -44 };

        /// <summary>
        /// Maps a level number to two brush resource keys (gradient start and end) and a mascot
        /// pose name for Ui.Pingu. LevelBanner falls back to the level 1 entry for any number not
        /// listed here.
        /// </summary>
        private static readonly Dictionary<int, (string c1, string c2, string look)> LevelLook =
            new Dictionary<int, (string, string, string)>
            {
                [1] = ("Primary", "PrimaryDark", "curious"),
                [2] = ("Blue",    "BlueDark",    "cool"),
                [3] = ("Orange",  "RedDark",     "sled"),
                [4] = ("Purple",  "BlueDark",    "king"),
            };

        /// <summary>
        /// Kept as a field so that click handlers created in Node can build lesson paths after the
        /// constructor has returned.
        /// </summary>
        private readonly Course _c;
        /// <summary>
        /// Set once from TFor(c). Each call takes an English and a Hindi string and returns the one
        /// to display; Node and LevelBanner depend on it being set before they run.
        /// </summary>
        private Func<string, string, string> t;

        public CourseMapView(Course c)
        {
            _c = c;
            t = TFor(c);
            var learn = Store.Learn;
            // State may be null for a course that was never opened, so every later use guards with
            // ?. or a null check.
            var st = P.State(c);
            // Maps each lesson id to a status string ("done", "current" or "locked" are the values
            // this view tests). The map loop indexes it directly, so every lesson in the course
            // must have an entry or a KeyNotFoundException is thrown.
            var statuses = LearnPath.LessonStatuses(c, st);
            var pct = LearnPath.CourseDone(c, st);
            int cur = LearnPath.CurrentLevel(c, st);
            var levels = LearnPath.LevelsDone(c, st);
            // FirstOrDefault on a double yields 0 when no level entry has N equal to cur, so the
            // hero bar then shows an empty level.
            var levelPct = levels.Where(l => l.N == cur).Select(l => l.Pct).FirstOrDefault();
            // First throws if cur is not one of the configured levels, so CurrentLevel must return
            // a known level number.
            var level = Courses.Levels.First(l => l.N == cur);
            // Counts lessons with at least one star; a null state counts as 0. The count later
            // decides whether the placement-test nudge appears.
            int starCount = st?.Stars.Values.Count(n => n >= 1) ?? 0;
            // XP is stored per day under the key from Progress.IndiaDay(); with no entry for today
            // the value is 0.
            double todayXp = learn.Days.TryGetValue(Progress.IndiaDay(), out var vx) ? vx : 0;
            int streakNow = Progress.Streak(learn.Days);
            // The daily goal is 30 XP. Example: 12 XP gives 12/30*100 = 40; 45 XP gives 150, which
            // Math.Min caps at 100.
            double dailyPct = Math.Min(100, Js.Round(todayXp / 30 * 100));
            // Takes the key of the first "current" entry. With no such entry the default pair's
            // key is null, so next stays null and the next-lesson card is skipped.
            string current = statuses.FirstOrDefault(kv => kv.Value == "current").Key;
            // A state that exists but has no keys counts as not started, which hides the weak-keys
            // button.
            bool started = st != null && st.Keys.Count > 0;
            Lesson next = current == null
                ? null
                : c.Units.SelectMany(u => u.Lessons).FirstOrDefault(l => l.Id == current);

            // Column(1024) is the page column. Below, the grid gets a flexible left column and a
            // fixed 300-wide right rail.
            var col = Column(1024);
            var cols = new Grid();
            cols.ColumnDefinitions.Add(new ColumnDefinition());
            cols.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(300) });

            var left = new StackPanel { Margin = new Thickness(0, 0, 24, 0) };

            // Hero.
            var hero = new Grid();
            hero.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            hero.ColumnDefinitions.Add(new ColumnDefinition());
            // Mascot pose follows whole-course progress: "king" at 100% or more, "cheer" above 0,
            // and "wink" at exactly 0.
            hero.Children.Add(Ui.Pingu(pct >= 100 ? "king" : pct > 0 ? "cheer" : "wink", 84));
            var heroText = new StackPanel { Margin = new Thickness(16, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(heroText, 1);
            var back = P.Link(t("Learn typing", "टाइपिंग सीखें").ToUpperInvariant(), () => Nav.Go("/learn"));
            back.Foreground = Ui.B("Muted");
            heroText.Children.Add(back);
            heroText.Children.Add(P.Hi(Ui.Text(t(c.Name + " typing course", c.NameHi + " टाइपिंग कोर्स"), 28, FontWeights.Black, "InkStrong")));
            // level.Title holds two entries, English at index 0 and Hindi at index 1; the same
            // pair layout is used for unit, lesson and level titles throughout.
            heroText.Children.Add(P.M(P.Hi(Ui.Text(
                            t($"Level {cur} of {levels.Count}: {level.Title[0]}",
                              $"लेवल {cur} / {levels.Count}: {level.Title[1]}"),
                            13, FontWeights.Black, "PrimaryDark")),
                        0, 4, 0, 4));
            heroText.Children.Add(Bar(levelPct));
            heroText.Children.Add(P.M(Ui.Text(t(P.N(levelPct) + "% of this level · " + P.N(pct) + "% of the whole course",
                    "इस लेवल का " + P.N(levelPct) + "% · पूरे कोर्स का " + P.N(pct) + "%"),
                12, FontWeights.Bold, "Muted"), 0, 4, 0, 0));
            hero.Children.Add(heroText);
            left.Children.Add(new Border
            {
                Style = Ui.S("Card"),
                BorderThickness = new Thickness(2, 2, 2, 4),
                Padding = new Thickness(20),
                Child = hero,
            });

            // The map.
            foreach (var (u, unit, ui) in c.Units.Select((u, i) => (u, i, i)))
            {
                var unitBox = new StackPanel { Margin = new Thickness(0, 32, 0, 0) };
                // && binds tighter than ||, so a banner appears when this unit's level differs
                // from the previous unit's, or at index 1 regardless. Index 0 never gets one.
                // Example: unit levels [1,1,1,2] give banners above units 1 and 3.
                if (unit > 0 && Courses.LevelOf(c.Units[unit - 1]) != Courses.LevelOf(u) || unit == 1)
                    unitBox.Children.Add(LevelBanner(Courses.LevelOf(u),
                        levels.Where(l => l.N == Courses.LevelOf(u)).Select(l => l.Pct).FirstOrDefault()));

                var titlePanel = new StackPanel();
                titlePanel.Children.Add(new TextBlock
                {
                    Text = (unit == 0 ? t("Start", "शुरुआत") : t($"Unit {unit}", $"यूनिट {unit}")).ToUpperInvariant(),
                    FontSize = 11, FontWeight = FontWeights.Black, Foreground = Brushes.White, Opacity = 0.8,
                });
                titlePanel.Children.Add(P.Hi(new TextBlock
                {
                    Text = t(u.Title[0], u.Title[1]), FontSize = 20, FontWeight = FontWeights.Black,
                    Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap,
                }));
                titlePanel.Children.Add(P.Hi(new TextBlock
                {
                    Text = t(u.Sub[0], u.Sub[1]), FontSize = 13, FontWeight = FontWeights.Bold,
                    Foreground = Brushes.White, Opacity = 0.9, TextWrapping = TextWrapping.Wrap,
                }));
                // Header colours alternate by index parity: even indexes use Primary and odd
                // indexes use Blue.
                unitBox.Children.Add(new Border
                {
                    CornerRadius = new CornerRadius(16),
                    BorderThickness = new Thickness(0, 0, 0, 4),
                    BorderBrush = Ui.B(ui % 2 == 1 ? "BlueDark" : "PrimaryDark"),
                    Background = Ui.B(ui % 2 == 1 ? "Blue" : "Primary"),
                    Padding = new Thickness(20, 12, 20, 12),
                    Child = titlePanel,
                });

                var nodes = new StackPanel { Margin = new Thickness(0, 20, 0, 0) };
                foreach (var (lesson, idx) in u.Lessons.Select((l, i) => (l, i)))
                {
                    // Lesson ids must be present in statuses; see the note above LessonStatuses.
                    var status = statuses[lesson.Id];
                    // Stars default to 0 when there is no state or no entry for this lesson.
                    var node = Node(lesson, status,
                        st != null && st.Stars.TryGetValue(lesson.Id, out var n) ? n : 0,
                        lesson.Id == current);
                    // Offsets repeat every eight lessons (index 9 uses 9 % 8 = 1, so 44). A
                    // RenderTransform moves the node only when drawn and does not change the
                    // StackPanel's layout size.
                    node.RenderTransform = new TranslateTransform(Zigzag[idx % Zigzag.Length], 0);
                    node.Margin = new Thickness(0, 0, 0, 16);
                    nodes.Children.Add(node);
                }
                unitBox.Children.Add(nodes);
                left.Children.Add(unitBox);
            }
            cols.Children.Add(left);

            // Right rail.
            var right = new StackPanel();
            Grid.SetColumn(right, 1);

            if (next != null)
            {
                var np = new StackPanel();
                np.Children.Add(Ui.Text(t("Next lesson", "अगला लेसन").ToUpperInvariant(), 11, FontWeights.Black, "PrimaryDark"));
                np.Children.Add(P.Hi(Ui.Text(t(next.Title[0], next.Title[1]), 18, FontWeights.Black, "InkStrong")));
                np.Children.Add(P.M(Ui.Text(t("Start", "शुरू करें").ToUpperInvariant() + " →", 13,
                        FontWeights.Black, "PrimaryDark"), 0, 4, 0, 0));
                var b = new Border
                {
                    CornerRadius = new CornerRadius(16),
                    BorderThickness = new Thickness(2, 2, 2, 4),
                    BorderBrush = Ui.B("Primary"),
                    Background = Ui.B("PrimarySoft"),
                    Padding = new Thickness(16),
                    Child = np,
                    Cursor = Cursors.Hand,
                    Margin = new Thickness(0, 0, 0, 16),
                };
                // Clicking the card opens the current lesson at "/learn/{course id}/{lesson id}".
                b.MouseLeftButtonUp += (s, e) => Nav.Go("/learn/" + c.Id + "/" + next.Id);
                right.Children.Add(b);
            }

            var goalBox = new StackPanel();
            var statRow = new UniformGrid { Columns = 2 };
            // The flame turns grey with the "LineStrong" brush when the streak is 0.
            statRow.Children.Add(Stat("🔥", streakNow > 0 ? "Orange" : "LineStrong", streakNow.ToString(), t("day streak", "दिन लगातार")));
            statRow.Children.Add(Stat("⚡", "YellowDark", P.N(todayXp), t("XP today", "आज के XP")));
            goalBox.Children.Add(statRow);
            var goalHead = new Grid { Margin = new Thickness(0, 12, 0, 4) };
            goalHead.Children.Add(Ui.Text(t("Daily goal", "रोज़ का लक्ष्य"), 12, FontWeights.ExtraBold, "Muted", false));
            // The shown XP is capped at the goal, so 45 XP reads "30/30 XP", while the stat above
            // still shows 45.
            var goalTxt = Ui.Text(P.N(Math.Min(todayXp, 30)) + "/" + P.N(30) + " XP", 12,
                FontWeights.ExtraBold, "Muted", false);
            goalTxt.HorizontalAlignment = HorizontalAlignment.Right;
            goalHead.Children.Add(goalTxt);
            goalBox.Children.Add(goalHead);
            // The bar turns green, and the message below appears, once dailyPct reaches 100.
            goalBox.Children.Add(Bar(dailyPct, dailyPct >= 100 ? "Green" : "Yellow"));
            if (dailyPct >= 100)
                goalBox.Children.Add(P.M(Ui.Text(t("Goal done for today!", "आज का लक्ष्य पूरा!"), 12,
                        FontWeights.ExtraBold, "GreenDark"), 0, 4, 0, 0));
            right.Children.Add(P.M(Ui.Card(goalBox, new Thickness(16)), 0, 0, 0, 16));

            var extras = new StackPanel();
            extras.Children.Add(Wide(P.Btn("📊 " + t("My progress", "मेरी प्रगति"), "BtnSecondary",
                        () => Nav.Go("/learn/" + c.Id + "/progress"), true)));
            if (started)
                extras.Children.Add(Wide(P.Btn("◎ " + t("Weak keys practice", "कमज़ोर बटन अभ्यास"), "BtnSecondary",
                        () => Nav.Go("/learn/" + c.Id + "/weak"), true)));
            // st?.Cert != null is only true when st is non-null, so the click handler can read
            // st.Pro directly. "?pro=1" is added when a Pro record exists.
            if (st?.Cert != null || st?.Pro != null)
                extras.Children.Add(Wide(P.Btn("🏅 " + t("My certificate", "मेरा सर्टिफ़िकेट"), "BtnBlue",
                        () => Nav.Go("/learn/" + c.Id + "/certificate" + (st.Pro != null ? "?pro=1" : "")), true)));
            // Fewer than six starred lessons shows the placement-test offer; otherwise only a hint
            // about checkpoints is shown.
            if (starCount < 6)
            {
                var nudge = new StackPanel();
                nudge.Children.Add(Ui.Text(t("Already type a little?", "थोड़ा टाइप करना आता है?"), 14, FontWeights.Black, "InkStrong"));
                nudge.Children.Add(P.M(Ui.Text(t("A 2-minute placement test opens the lessons you already know.",
                    "2 मिनट की लेवल जाँच से वे लेसन खुल जाएंगे जो आप पहले से जानते हैं।"),
                    12, FontWeights.SemiBold, "Ink"), 0, 2, 0, 8));
                nudge.Children.Add(Wide(P.Btn("🧭 " + t("Placement test", "लेवल जाँच"), "BtnBlue",
                            () => Nav.Go("/learn/" + c.Id + "/placement"), true)));
                extras.Children.Add(new Border
                {
                    CornerRadius = new CornerRadius(16),
                    Background = Ui.B("BlueSoft"),
                    Padding = new Thickness(12),
                    Child = nudge,
                });
            }
            else
            {
                extras.Children.Add(P.M(Ui.Text(t("Pass any checkpoint to skip ahead.", "किसी भी चेकपॉइंट को पास करके आगे बढ़ें।"),
                        12, FontWeights.SemiBold, "Muted"), 0, 4, 0, 0));
            }
            right.Children.Add(Ui.Card(extras, new Thickness(16)));

            cols.Children.Add(right);
            col.Children.Add(cols);

            var faq = new StackPanel { MaxWidth = 768, Margin = new Thickness(0, 48, 0, 0) };
            faq.Children.Add(P.Hi(Ui.Text(t("Questions", "सवाल"), 24, FontWeights.Black, "InkStrong")));
            // Each FAQ entry is reduced to a translated question and answer pair before P.Faq
            // renders the list.
            faq.Children.Add(P.Faq(Courses.Faqs(c).Select(f => (t(f.Q, f.QHi), t(f.A, f.AHi)))));
            col.Children.Add(faq);

            // Column, two-column grid and FAQ together become one scrolling page.
            Content = Ui.Scroll(col);
        }

        /// <summary>
        /// Mutates the given button to fill the rail width with an 8-unit gap below it, and returns
        /// that same instance.
        /// </summary>
        private static FrameworkElement Wide(Button b)
        {
            b.HorizontalAlignment = HorizontalAlignment.Stretch;
            b.Margin = new Thickness(0, 0, 0, 8);
            return b;
        }

        /// <summary>
        /// One stat cell: icon tinted with the given brush key, then a large value and a small
        /// label, both centred.
        /// </summary>
        private static UIElement Stat(string icon, string brush, string value, string label)
        {
            var box = new StackPanel();
            box.Children.Add(P.Icon(icon, 22, brush));
            box.Children.Add(P.Center(Ui.Text(value, 20, FontWeights.Black, "InkStrong", false)));
            box.Children.Add(P.Center(Ui.Text(label, 12, FontWeights.Bold, "Muted", false)));
            return box;
        }

        private static string IconFor(Lesson l)
        {
            // A time limit takes priority over kind for every non-test lesson, so a timed "words"
            // lesson shows the stopwatch. Tests always show the trophy.
            if (l.TimeSec.HasValue && l.Kind != "test") return "⏱";
            // Any kind not listed here, including null, falls back to the keyboard glyph.
            return l.Kind switch
            {
                "intro" => "▶", "words" => "📖", "text" => "T", "test" => "🏆", _ => "⌨",
            };
        }

        /// <summary>A lesson circle: done / current / locked, with its three stars under it.</summary>
        private FrameworkElement Node(Lesson lesson, string status, int stars, bool isCurrent)
        {
            bool test = lesson.Kind == "test";
            // Finished ordinary lessons show a tick in place of their kind icon; finished tests
            // keep the trophy.
            string icon = status == "done" && !test ? "✓" : IconFor(lesson);
            // Locked tests are not drawn as locked: they get no lock badge and no dimming, and
            // show a "Test out" caption instead.
            bool locked = status == "locked" && !test;
            // Whether a click opens the lesson depends only on LearnPath.CanStart, not on the
            // locked styling, so a locked node can still be startable.
            bool startable = LearnPath.CanStart(lesson, status);
            string fill, shade, ink;
            // Three palettes: yellow for done, grey surface for locked (tests get a darker edge
            // and ink), and primary for any other status, including "current".
            if (status == "done") { fill = "Yellow"; shade = "YellowDark"; ink = "InkStrong"; }
            else if (status == "locked") { fill = "Surface2"; shade = test ? "LineStrong" : "Line"; ink = test ? "Muted" : "LineStrong"; }
            else { fill = "Primary"; shade = "PrimaryDark"; ink = "Bg"; }

            // Tests are drawn larger, 80 against 64, and their glyph is 30 instead of 24.
            double size = test ? 80 : 64;
            var wrap = new Grid { Width = size, Height = size };
            wrap.Children.Add(new Border
            {
                CornerRadius = new CornerRadius(size / 2), Background = Ui.B(fill),
                BorderBrush = Ui.B(shade), BorderThickness = new Thickness(0, 0, 0, 6),
            });
            // The current lesson gets a translucent ring drawn 4 units outside the circle via a
            // negative margin, with its corner radius grown to match.
            if (isCurrent)
                wrap.Children.Add(new Border
                {
                    CornerRadius = new CornerRadius(size / 2 + 4),
                    Margin = new Thickness(-4),
                    BorderThickness = new Thickness(4),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(0x4D, 0x58, 0xCC, 0x02)),
                });
            var glyph = P.Icon(icon, test ? 30 : 24, ink);
            glyph.FontWeight = FontWeights.Black;
            glyph.Margin = new Thickness(0, 0, 0, 4);
            if (locked) glyph.Opacity = 0.6;
            wrap.Children.Add(glyph);
            if (locked)
                wrap.Children.Add(new Border
                {
                    Width = 24, Height = 24, CornerRadius = new CornerRadius(12),
                    BorderThickness = new Thickness(2),
                    BorderBrush = Ui.B("Line"), Background = Ui.B("Bg"),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(0, -4, -4, 0),
                    Child = P.Icon("🔒", 10, "Muted"),
                });

            var box = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            if (isCurrent)
                box.Children.Add(new Border
                {
                    CornerRadius = new CornerRadius(12), BorderThickness = new Thickness(2),
                    BorderBrush = Ui.B("Line"), Background = Ui.B("Bg"),
                    Padding = new Thickness(12, 4, 12, 4), Margin = new Thickness(0, 0, 0, 4),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Child = Ui.Text(t("Start", "शुरू").ToUpperInvariant(), 12, FontWeights.Black, "PrimaryDark", false),
                });
            wrap.HorizontalAlignment = HorizontalAlignment.Center;
            var nodeTitle = t(lesson.Title[0], lesson.Title[1]);
            // Startable locked nodes get a "test out" tooltip suffix; non-startable nodes get a
            // "locked" suffix and no click handler.
            if (startable)
            {
                wrap.Cursor = Cursors.Hand;
                wrap.ToolTip = nodeTitle + (status == "locked" ? " (" + t("test out", "टेस्ट देकर आगे बढ़ें") + ")" : "");
                // The handler captures this lesson and reads _c at click time to build the path.
                wrap.MouseLeftButtonUp += (s, e) => Nav.Go("/learn/" + _c.Id + "/" + lesson.Id);
            }
            else
            {
                wrap.ToolTip = nodeTitle + " (" + t("locked", "बंद") + ")";
            }
            box.Children.Add(wrap);

            var label = P.Center(P.Hi(Ui.Text(nodeTitle, 12, FontWeights.ExtraBold, "Ink", true)));
            // Caps the caption width at 144 so long titles wrap under the node.
            label.MaxWidth = 144;
            label.Margin = new Thickness(0, 4, 0, 0);
            box.Children.Add(label);

            // Stars are shown only for finished lessons that are neither intros nor tests.
            if (status == "done" && lesson.Kind != "intro" && !test)
            {
                var row = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
                // A star is filled when its position is at most the earned count. Example: 2 stars
                // gives two yellow and one grey; a count above 3 still fills only three.
                for (int i = 1; i <= 3; i++)
                    row.Children.Add(P.Icon("★", 13, i <= stars ? "Yellow" : "LineStrong"));
                box.Children.Add(row);
            }
            // This caption pairs with the unlocked styling given to locked tests above.
            if (test && status == "locked")
                box.Children.Add(P.Center(
                    Ui.Text(t("Test out", "टेस्ट देकर आगे").ToUpperInvariant(), 11, FontWeights.Black, "Muted", false)));
            return box;
        }

        // A level's banner: badge, "LEVEL n · PCT%" line, title and subtitle, and the level's mascot.
        private UIElement LevelBanner(int n, double done)
        {
            // First throws for an unknown level number, so n must come from Courses.LevelOf values
            // that exist in Courses.Levels.
            var level = Courses.Levels.First(l => l.N == n);
            // Levels with no palette entry reuse level 1's colours and mascot.
            var look = LevelLook.TryGetValue(n, out var f) ? f : LevelLook[1];
            var row = new Grid();
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // At 100% or more the badge turns yellow with a tick; below that it is a translucent
            // white circle showing the level number.
            row.Children.Add(new Border
            {
                Width = 48, Height = 48, CornerRadius = new CornerRadius(24),
                VerticalAlignment = VerticalAlignment.Center,
                Background = done >= 100 ? Ui.B("Yellow") : new SolidColorBrush(Color.FromArgb(0x40, 0xFF, 0xFF, 0xFF)),
                Child = new TextBlock
                {
                    Text = done >= 100 ? "✓" : n.ToString(),
                    FontSize = 20, FontWeight = FontWeights.Black,
                    Foreground = done >= 100 ? Ui.B("InkStrong") : Brushes.White,
                    HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
                },
            });
            var labels = new StackPanel { Margin = new Thickness(12, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(labels, 1);
            labels.Children.Add(new TextBlock
            {
                Text = (t($"Level {n}", $"लेवल {n}") + " · " + P.N(done) + "%" + (done >= 100 ? " · " + t("done", "पूरा") : "")).ToUpperInvariant(),
                FontSize = 11, FontWeight = FontWeights.Black, Foreground = Brushes.White, Opacity = 0.8,
            });
            labels.Children.Add(P.Hi(new TextBlock
            {
                Text = t(level.Title[0], level.Title[1]),
                FontSize = 20, FontWeight = FontWeights.Black, Foreground = Brushes.White,
            }));
            labels.Children.Add(P.Hi(new TextBlock
            {
                Text = t(level.Sub[0], level.Sub[1]),
                FontSize = 13, FontWeight = FontWeights.Bold, Foreground = Brushes.White, Opacity = 0.9,
                TextWrapping = TextWrapping.Wrap,
            }));
            row.Children.Add(labels);

            var pingu = Ui.Pingu(look.look, 76);
            Grid.SetColumn(pingu, 2);
            row.Children.Add(pingu);

            // The background is a horizontal gradient between the two palette colours. Both keys
            // must resolve to SolidColorBrush, or the casts throw InvalidCastException.
            return new Border
            {
                CornerRadius = new CornerRadius(16),
                BorderThickness = new Thickness(0, 0, 0, 4),
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x33, 0, 0, 0)),
                Margin = new Thickness(0, 0, 0, 20),
                Padding = new Thickness(16, 12, 8, 12),
                Background = new LinearGradientBrush(((SolidColorBrush)Ui.B(look.c1)).Color,
                    ((SolidColorBrush)Ui.B(look.c2)).Color, 0),
                Child = row,
            };
        }
    }
}
