/*
 * Builds the learning landing page in code: a greeting with an optional resume button and streak
 * pill, one clickable card per course, a "how it works" section beside a fixed lesson mock-up, and
 * a strip linking to exam tests. The constructor reads the stored day streak and each course's
 * saved state once, stacks the sections into one column and sets it as Content through Ui.Scroll.
 * CourseCard, Step and LessonPreview are static builders with no shared state. Every visible
 * string goes through the t delegate as an English and Hindi pair, and clicks navigate with Nav.Go
 * using route strings built from course ids.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using GT.Core.Learn;

namespace GT.Windows.Views.Learn
{
    /// <summary>
    /// Holds no fields; every value it shows is read during construction, so progress made later
    /// appears only when a new instance is built.
    /// </summary>
    public class LearnView : UserControl
    {
        public LearnView()
        {
            // The delegate is captured once and handed to each builder, so text pairs are always
            // given in the same English-then-Hindi order.
            Func<string, string, string> t = L.T;
            // The streak is only compared with zero below, deciding whether the pill is shown at
            // all.
            var streak = Progress.Streak(Store.Learn.Days);
            // Picks the first course in Courses.All order whose completion is strictly between 0
            // and 100. Untouched courses (0) and finished ones (100) are skipped. For example,
            // completions of 100, 40 and 10 select the second course, and if none qualifies resume
            // stays null and no Continue button is added.
            var resume = Courses.All.FirstOrDefault(c =>
            {
                var p = LearnPath.CourseDone(c, P.State(c));
                return p > 0 && p < 100;
            });
            var col = Ui.Column();

            // Hero
            var hero = new Grid();
            // The Auto column sizes to the mascot, and the star column after it takes the rest of
            // the width for the heading text.
            hero.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            hero.ColumnDefinitions.Add(new ColumnDefinition());
            hero.Children.Add(Ui.Pingu("cheer", 96));
            var right = new StackPanel { Margin = new Thickness(24, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            // Only the text panel is moved to column 1; the mascot stays in the default column 0.
            Grid.SetColumn(right, 1);
            right.Children.Add(Ui.Text(t("Learn typing from zero", "ज़ीरो से टाइपिंग सीखें"), 36, FontWeights.Black, "InkStrong"));
            right.Children.Add(P.M(Ui.Text(t("Short lessons, a finger guide for every key and a report that shows where you lose time. English and Hindi. Free, no catch.",
                "छोटे लेसन, हर बटन के लिए उंगली की मदद, और एक रिपोर्ट जो बताती है कि समय कहाँ जा रहा है। अंग्रेज़ी और हिंदी। पूरी तरह मुफ़्त।"),
                15, FontWeights.SemiBold, "Muted"), 0, 8, 0, 0));
            var ctas = new WrapPanel { Margin = new Thickness(0, 12, 0, 0) };
            // The label joins the course name in each language, and the click routes to /learn/
            // plus the course id. The lambda captures resume, which is non-null inside this
            // branch.
            if (resume != null) ctas.Children.Add(P.M(P.Btn(t("Continue " + resume.Name + " →", resume.NameHi + " जारी रखें →"), "BtnPrimary", () => Nav.Go("/learn/" + resume.Id)), 0, 0, 12, 0));
            // A corner radius far larger than the pill's height makes both ends fully round.
            if (streak > 0) ctas.Children.Add(new Border
            {
                CornerRadius = new CornerRadius(999),
                Background = Ui.B("YellowSoft"),
                Padding = new Thickness(16, 6, 16, 6),
                VerticalAlignment = VerticalAlignment.Center,
                Child = Ui.Text("🔥 " + t($"{streak} day streak. Keep it going!", $"{streak} दिन लगातार। जारी रखें!"), 13, FontWeights.Black, "InkStrong", false),
            });
            right.Children.Add(ctas);
            hero.Children.Add(right);
            col.Children.Add(hero);

            // Choose a keyboard
            col.Children.Add(P.M(P.Center(Ui.Eyebrow(t("Pick your keyboard", "अपना कीबोर्ड चुनें"))), 0, 32, 0, 16));
            // UniformGrid gives every card the same cell size, so with an odd number of courses
            // the last row has an empty second cell.
            var courses = new UniformGrid { Columns = 2 };
            foreach (var c in Courses.All) courses.Children.Add(CourseCard(c, t));
            col.Children.Add(courses);
            col.Children.Add(P.M(P.Center(Ui.Text(t("Not sure? Your exam notice names the keyboard. Kruti Dev and Mangal Remington use the same keys.",
                "पक्का नहीं? परीक्षा के नोटिस में कीबोर्ड लिखा होता है। कृतिदेव और मंगल रेमिंगटन में बटन एक जैसे हैं।"),
                14, FontWeights.SemiBold, "Muted")), 0, 12, 0, 0));

            // How it works
            col.Children.Add(P.M(P.Center(Ui.Text(t("How it works", "यह कैसे काम करता है"), 26, FontWeights.Black, "InkStrong")), 0, 56, 0, 20));
            var how = new Grid();
            how.ColumnDefinitions.Add(new ColumnDefinition());
            how.ColumnDefinitions.Add(new ColumnDefinition());
            // The preview sits in the default column 0 with a 12 right margin and the steps panel
            // has a 12 left margin, giving a 24 gap between the halves.
            how.Children.Add(P.M(LessonPreview(t), 0, 0, 12, 0));
            var steps = new StackPanel { Margin = new Thickness(12, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(steps, 1);
            steps.Children.Add(Step("✋", t("See the finger", "उंगली देखें"), t("The screen shows the key and the finger for every letter.", "हर अक्षर के लिए स्क्रीन पर बटन और उंगली दिखती है।")));
            steps.Children.Add(Step("⌨", t("Two keys at a time", "एक बार में दो बटन"), t("Each lesson adds a few keys and repeats the old ones.", "हर लेसन में कुछ नए बटन जुड़ते हैं और पुराने दोहराए जाते हैं।")));
            steps.Children.Add(Step("📊", t("Know your weak keys", "कमज़ोर बटन जानें"), t("Your report shows slow keys, mix-ups and your rhythm.", "रिपोर्ट में धीमे बटन, गड़बड़ और आपकी लय दिखती है।")));
            steps.Children.Add(Step("🎁", t("Free certificate", "मुफ़्त सर्टिफ़िकेट"), t("Pass the final test and print your practice certificate.", "फ़ाइनल टेस्ट पास करें और अपना प्रैक्टिस सर्टिफ़िकेट प्रिंट करें।")));
            how.Children.Add(steps);
            col.Children.Add(how);

            // Fast track
            var fast = new Grid();
            // Three columns: icon at its natural width, text filling the middle, and the button at
            // its natural width on the right.
            fast.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            fast.ColumnDefinitions.Add(new ColumnDefinition());
            fast.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            fast.Children.Add(P.Icon("◎", 28, "PrimaryDark"));
            var fastText = Ui.Text(t("Already type a little? Open a course and pass any checkpoint to skip ahead.",
                "थोड़ा टाइप करना आता है? कोर्स खोलें और किसी भी चेकपॉइंट को पास करके आगे बढ़ें।"),
                15, FontWeights.SemiBold, "Ink");
            fastText.Margin = new Thickness(12, 0, 12, 0);
            fastText.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(fastText, 1);
            fast.Children.Add(fastText);
            // The button goes into column 2 so it stays pinned to the right edge of the strip.
            var exams = P.Btn(t("Exam tests", "परीक्षा टेस्ट"), "BtnSecondary", () => Nav.Go("/exams"));
            Grid.SetColumn(exams, 2);
            fast.Children.Add(exams);
            col.Children.Add(P.M(Ui.Card(fast, new Thickness(20)), 0, 40, 0, 0));

            Content = Ui.Scroll(col);
        }

        /// <summary>
        /// Builds one course card with a cover, title, language badge, blurb, exam list, a row of
        /// per-level progress cells and a footer call to action. The course state is read once into
        /// st, and the three LearnPath results derived from it drive all the progress display.
        /// </summary>
        static UIElement CourseCard(Course c, Func<string, string, string> t)
        {
            var st = P.State(c);
            // done means the course has been started (completion above zero), not finished. It
            // switches the footer between Start and the level line and enables the current-level
            // highlight.
            var done = LearnPath.CourseDone(c, st) > 0;
            var level = LearnPath.CurrentLevel(c, st);
            var levels = LearnPath.LevelsDone(c, st);
            // LevelsDone yields pairs of level number (Item1) and percent (Item2). now is the
            // percent of the current level, or 0 when no pair matches. For example, with level 2
            // and pairs (1,100), (2,35), now is 35.
            var now = done ? levels.Where(l => l.Item1 == level).Select(l => l.Item2).FirstOrDefault() : 0;

            var inner = new StackPanel();
            // Only the top corners are rounded so the cover lines up with the card's top edge
            // while its bottom meets the body.
            inner.Children.Add(new Border
            {
                ClipToBounds = true,
                CornerRadius = new CornerRadius(14, 14, 0, 0),
                Child = LearnWidgets.Cover(c.Id),
            });
            var body = new StackPanel { Margin = new Thickness(20) };
            var head = new Grid();
            head.ColumnDefinitions.Add(new ColumnDefinition());
            head.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var titles = new StackPanel();
            titles.Children.Add(P.Hi(Ui.Text(c.Name, 24, FontWeights.Black, "InkStrong")));
            // The second, Hindi-named title line appears only for Hindi courses.
            if (c.Language == "hindi") titles.Children.Add(P.Hi(Ui.Text(c.NameHi, 13, FontWeights.Bold, "Muted")));
            head.Children.Add(titles);
            // Badge colour, label and text colour all test Language == "hindi"; any other value,
            // including null, is treated as English.
            var badge = new Border
            {
                CornerRadius = new CornerRadius(10),
                Background = Ui.B(c.Language == "hindi" ? "YellowSoft" : "BlueSoft"),
                Padding = new Thickness(8, 4, 8, 4),
                VerticalAlignment = VerticalAlignment.Top,
                Child = Ui.Text((c.Language == "hindi" ? t("Hindi", "हिंदी") : t("English", "अंग्रेज़ी")).ToUpperInvariant(),
                    11, FontWeights.Black, c.Language == "hindi" ? "InkStrong" : "BlueDark", false),
            };
            Grid.SetColumn(badge, 1);
            head.Children.Add(badge);
            body.Children.Add(head);
            // Blurb is read at index 0 and 1 as an English and Hindi pair, so it needs at least
            // two entries.
            body.Children.Add(P.M(P.Hi(Ui.Text(t(c.Blurb[0], c.Blurb[1]), 14, FontWeights.SemiBold, "Ink")), 0, 8, 0, 0));
            body.Children.Add(P.M(Ui.Text(t("Used in:", "इनमें:") + " " + c.Exams, 12, FontWeights.Bold, "Muted"), 0, 8, 0, 0));
            // One column per level, so the cells split the width equally whatever the level count.
            var bar = new UniformGrid { Columns = Courses.Levels.Count, Margin = new Thickness(0, 16, 0, 0) };
            foreach (var l in Courses.Levels)
            {
                // A level with no matching pair shows as 0.
                var pct = levels.Where(x => x.Item1 == l.N).Select(x => x.Item2).FirstOrDefault();
                var cell = new StackPanel { Margin = new Thickness(0, 0, 6, 0) };
                // A level at 100 or above draws green and anything lower uses the primary colour.
                cell.Children.Add(LearnWidgets.Bar(pct, pct >= 100 ? "Green" : "Primary", 10));
                var txt = Ui.Text(t(l.Title[0], l.Title[1]).ToUpperInvariant(), 11, FontWeights.Black,
                    done && l.N == level ? "PrimaryDark" : "Muted", false);
                txt.TextTrimming = TextTrimming.CharacterEllipsis;
                txt.Margin = new Thickness(0, 4, 0, 0);
                cell.Children.Add(P.Hi(txt));
                bar.Children.Add(cell);
            }
            body.Children.Add(bar);
            // For example, level 3 with now at 62 renders "Level 3 · 62% · Continue →". An
            // unstarted course shows "Start →".
            var go = Ui.Text((done
                ? t($"Level {level} · {P.N(now)}% · Continue", $"लेवल {level} · {P.N(now)}% · जारी रखें")
                : t("Start", "शुरू करें")) + " →", 14, FontWeights.Black, "PrimaryDark", false);
            go.HorizontalAlignment = HorizontalAlignment.Right;
            go.Margin = new Thickness(0, 12, 0, 0);
            body.Children.Add(go);
            inner.Children.Add(body);

            // The thicker bottom border (4 against 2) gives the card a raised lower edge.
            var card = new Border
            {
                Style = Ui.S("Card"),
                Padding = new Thickness(0),
                Margin = new Thickness(10),
                Cursor = Cursors.Hand,
                Child = inner,
                BorderThickness = new Thickness(2, 2, 2, 4),
            };
            // Hover sets the Primary brush, and leaving clears the local value so whatever brush
            // the Card style supplies comes back without storing the old one.
            card.MouseEnter += (s, e) => card.BorderBrush = Ui.B("Primary");
            card.MouseLeave += (s, e) => card.ClearValue(Border.BorderBrushProperty);
            // A left-button release anywhere on the card opens that course's route.
            card.MouseLeftButtonUp += (s, e) => Nav.Go("/learn/" + c.Id);
            return card;
        }

        /// <summary>
        /// Lays out one numbered-style step: an icon tile in an Auto column and a title over a
        /// description in the star column. The 12 bottom margin spaces the stacked steps apart.
        /// </summary>
        static UIElement Step(string icon, string title, string text)
        {
            var g = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition() },
                Children =
                {
                    new Border
                    {
                        // A fixed 44 square keeps all icon tiles the same size whatever the glyph.
                        Width = 44, Height = 44,
                        CornerRadius = new CornerRadius(16),
                        Background = Ui.B("PrimarySoft"),
                        Child = P.Icon(icon, 20, "PrimaryDark"),
                    },
                },
            };
            var s = new StackPanel { Margin = new Thickness(12, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(s, 1);
            s.Children.Add(Ui.Text(title, 15, FontWeights.Black, "InkStrong"));
            s.Children.Add(Ui.Text(text, 13, FontWeights.SemiBold, "Muted"));
            g.Children.Add(s);
            return P.M(Ui.Card(g, new Thickness(14)), 0, 0, 0, 12);
        }

        /// <summary>A picture of what a lesson and its report look like.</summary>
        static FrameworkElement LessonPreview(Func<string, string, string> t)
        {
            var col = new StackPanel();
            var lesson = new StackPanel();
            lesson.Children.Add(Ui.Text(t("Lesson 2 · D and K", "लेसन 2 · D और K").ToUpperInvariant(),
                11, FontWeights.Black, "ScreenMuted"));
            // A monospaced font keeps the sample letters evenly spaced, like a typing line.
            var line = new TextBlock
            {
                FontFamily = new FontFamily("Consolas"),
                FontSize = 24,
                FontWeight = FontWeights.Black,
                Margin = new Thickness(0, 8, 0, 0),
            };
            // Three runs mimic progress through the line: typed text in green, the current key
            // highlighted in yellow, and the remainder muted.
            line.Inlines.Add(new Run("dkdk ") { Foreground = Ui.B("Green") });
            line.Inlines.Add(new Run("k") { Background = Ui.B("Yellow"), Foreground = Ui.B("Screen") });
            line.Inlines.Add(new Run("dk kdk") { Foreground = Ui.B("ScreenMuted") });
            lesson.Children.Add(line);

            var kb = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 16, 0, 0) };
            // Draws the home row; K is styled as the key to press and D as the green hint, and
            // every other key is plain.
            foreach (var ch in "ASDFGHJKL")
            {
                var on = ch == 'K'; var hint = ch == 'D';
                kb.Children.Add(new Border
                {
                    Width = 36, Height = 36, Margin = new Thickness(3, 0, 3, 0),
                    CornerRadius = new CornerRadius(8),
                    BorderThickness = new Thickness(0, 0, 0, 4),
                    BorderBrush = Ui.B(on ? "YellowDark" : hint ? "GreenDark" : "LineStrong"),
                    Background = Ui.B(on ? "Yellow" : hint ? "Green" : "Bg"),
                    Child = Ui.Text(ch.ToString(), 14, FontWeights.Black, on || hint ? "Screen" : "Muted", false)
                            .Also(x => { x.HorizontalAlignment = HorizontalAlignment.Center; x.VerticalAlignment = VerticalAlignment.Center; }),
                });
            }
            lesson.Children.Add(kb);
            lesson.Children.Add(P.M(P.Center(Ui.Text(t("Press K with your right middle finger", "K को दाएँ हाथ की बीच वाली उंगली से दबाएँ"),
                12, FontWeights.Bold, "ScreenMuted")), 0, 8, 0, 0));
            col.Children.Add(new Border { Background = Ui.B("Screen"), Padding = new Thickness(16), CornerRadius = new CornerRadius(14, 14, 0, 0), Child = lesson });
            var stats = new StackPanel { Margin = new Thickness(16) };
            stats.Children.Add(Ui.Eyebrow(t("Your report: slow keys", "आपकी रिपोर्ट: धीमे बटन")));
            // The report rows use fixed sample values, not the user's data; each percent is passed
            // straight to the bar.
            foreach (var (key, pct) in new[] { ("K", 78.0), ("D", 54.0), ("A", 32.0) })
            {
                var row = new Grid { Margin = new Thickness(0, 6, 0, 0) };
                // A fixed 20-wide key column makes all three bars start at the same x position.
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
                row.ColumnDefinitions.Add(new ColumnDefinition());
                row.Children.Add(Ui.Text(key, 14, FontWeights.Black, "InkStrong", false));
                var b = LearnWidgets.Bar(pct, "Orange", 10);
                b.Margin = new Thickness(8, 0, 0, 0);
                Grid.SetColumn(b, 1);
                row.Children.Add(b);
                stats.Children.Add(row);
            }
            col.Children.Add(stats);
            // Uses the same style and 2,2,2,4 border as the course cards so the preview matches
            // them.
            return new Border { Style = Ui.S("Card"), Padding = new Thickness(0), BorderThickness = new Thickness(2, 2, 2, 4), Child = col };
        }
    }

    /// <summary>
    /// Holds Also, which runs an action on a value and returns that same value, so a property can
    /// be adjusted inside an object initializer, as done for the key letters above.
    /// </summary>
    static class ObjectExtensions
    {
        /// <summary>
        /// The action runs before the return, so any changes it makes are already applied to the
        /// returned object.
        /// </summary>
        public static T Also<T>(this T x, Action<T> a) { a(x); return x; }
    }
}
