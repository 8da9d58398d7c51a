/*
 * Builds a scrollable progress report for one course from its stored learning state and the shared
 * learn store. A back link always comes first; with no key statistics the page shows only a
 * placeholder, otherwise every figure is computed up front and the sections are appended to one
 * column in display order: summary tiles, weak-key chips, a heat-coloured keyboard, finger bars
 * beside a 14-day practice chart, and a best-speed list per lesson. All visible text goes through
 * a chooser that picks the English or Hindi string for the course.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GT.Core.Learn;
using GT.Core.Text;

namespace GT.Windows.Views.Learn
{
    public class CourseProgressView : UserControl
    {
        public CourseProgressView(Course c)
        {
            var T = LearnWidgets.TFor(c);
            var progress = Store.Learn;
            // Keys maps a key id to counts where [0] is summed as right and [1] as misses below;
            // Best maps a lesson id to an array whose [0] is read as a speed.
            var s = P.State(c);
            var col = Ui.Column(896);
            col.Children.Add(P.Link("← " + T("Course map", "कोर्स मैप"), () => Nav.Go("/learn/" + c.Id), 14));
            // Content is set before the empty check, so the back link still shows on the
            // placeholder page.
            Content = Ui.Scroll(col);

            // Returning here means every later step can rely on s being non-null with at least one
            // key entry.
            if (s == null || s.Keys.Count == 0)
            {
                var empty = Ui.Pingu("sled", 120);
                empty.Margin = new Thickness(0, 24, 0, 0);
                col.Children.Add(empty);
                col.Children.Add(P.M(P.Center(Ui.Text(T("No lessons yet", "अभी कोई लेसन नहीं"), 24, FontWeights.Black, "InkStrong", true)), 0, 12, 0, 0));
                col.Children.Add(P.M(P.Center(Ui.Text(T("Finish a lesson and your report appears here.", "एक लेसन पूरा करें, रिपोर्ट यहाँ दिखेगी।"), 15, FontWeights.SemiBold, "Muted", true)), 0, 4, 0, 0));
                return;
            }

            var lessons = Courses.AllLessons(c).Select(x => x.Lesson).ToList();
            // Lessons with no recorded best, or a best of zero, are dropped, so peak stays 0 when
            // nothing qualifies.
            var bests = lessons.Select(l => s.Best.TryGetValue(l.Id, out var v) ? v : null).Where(v => v != null && v[0] > 0).ToList();
            double peak = bests.Count > 0 ? bests.Max(b => b[0]) : 0, right = 0, miss = 0;
            foreach (var kv in s.Keys.Values) { right += kv[0]; miss += kv[1]; }
            // Percent with one decimal: 197 right and 3 missed gives 197/200*1000 = 985, then
            // 98.5; with no keystrokes at all it is 0 rather than a division by zero.
            double acc = right + miss > 0 ? Js.Round(right / (right + miss) * 1000) / 10.0 : 0;

            // Only entries with a Weakness of at least 6 are kept, and no more than six chips are
            // shown.
            var weak = Metrics.WeakKeys(s.Keys, 8).Where(k => k.Weakness >= 6).Take(6).ToList();
            var heat = s.Keys.ToDictionary(kv => kv.Key, kv => LearnWidgets.HeatOf(kv.Value[0], kv.Value[1]));
            // Every listed finger starts with a zeroed stat, so fingers with no keys still get a
            // bar; FingerOf must return one of these fingers or the lookup below throws.
            var fingers = LearnKeys.Fingers.ToDictionary(f => f, f => new FingerStat());
            foreach (var kv in s.Keys)
            {
                var fs = fingers[LearnKeys.FingerOf(kv.Key)];
                // Counts are truncated to int as they are added.
                fs.N += (int)kv.Value[0];
                fs.Miss += (int)kv.Value[1];
            }

            // The day string is parsed with the same fixed format used for the Days keys, so the
            // lookups below match.
            var today = DateTime.ParseExact(Progress.IndiaDay(), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            // Fourteen dates, oldest first: i = 0 gives today minus 13 and i = 13 gives today; a
            // date missing from Days counts as 0 XP.
            var days = Enumerable.Range(0, 14)
                .Select(i => today.AddDays(i - 13).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture))
                .Select(d => (d, xp: progress.Days.TryGetValue(d, out var v) ? v : 0.0)).ToList();
            // A floor of 30 keeps light days from filling the chart: a best day of 12 XP draws at
            // 12/30*100 = 40%.
            double dayMax = Math.Max(30, days.Max(d => d.xp));
            var trend = lessons.Where(l => s.Best.TryGetValue(l.Id, out var v) && v[0] > 0).Select(l => (l, wpm: s.Best[l.Id][0])).ToList();
            // A floor of 10 does the same for the lesson speed bars.
            double trendMax = Math.Max(10, trend.Count > 0 ? trend.Max(r => r.wpm) : 0);

            // Hero
            col.Children.Add(P.M(P.Hi(Ui.Text(T("My " + c.Name + " progress", "मेरी " + c.NameHi + " प्रगति"), 30, FontWeights.Black, "InkStrong", true)), 0, 8, 0, 14));
            col.Children.Add(P.Cols(4,
                LearnWidgets.Tile(T("Course done", "कोर्स पूरा"), P.N(LearnPath.CourseDone(c, s)) + "%"),
                LearnWidgets.Tile(T("Best speed", "बेस्ट स्पीड"), P.N(peak), "WPM"),
                LearnWidgets.Tile(T("Accuracy", "शुद्धता"), P.N(acc) + "%"),
                LearnWidgets.Tile(T("Day streak", "लगातार दिन"), Progress.Streak(progress.Days).ToString())));

            // Weak keys
            if (weak.Count > 0)
            {
                var sc = new StackPanel();
                sc.Children.Add(Ui.Text("◎ " + T("Your weakest keys", "आपके सबसे कमज़ोर बटन"), 16, FontWeights.Black, "InkStrong", true));
                sc.Children.Add(P.M(Ui.Text(T("Most mistakes or slowest to find, from all your lessons.", "सभी लेसन में सबसे ज़्यादा गलती या सबसे धीमे बटन।"), 13, FontWeights.SemiBold, "Muted", true), 0, 4, 0, 0));
                sc.Children.Add(LearnWidgets.KeyChips(c.Keyboard, weak.Select(k => (k.Id, k.Accuracy, k.Ms)), T));
                var go = P.Btn(T("Practise these keys", "इन बटनों का अभ्यास करें"), "BtnPrimary", () => Nav.Go("/learn/" + c.Id + "/weak"), true);
                go.HorizontalAlignment = HorizontalAlignment.Left;
                go.Margin = new Thickness(0, 12, 0, 0);
                sc.Children.Add(go);
                col.Children.Add(P.M(Ui.Card(sc, new Thickness(20)), 0, 24, 0, 0));
            }

            // Keyboard map
            var kbPanel = new StackPanel();
            kbPanel.Children.Add(Ui.Text(T("Keyboard map", "कीबोर्ड मैप"), 16, FontWeights.Black, "InkStrong", true));
            kbPanel.Children.Add(P.M(Ui.Text(T("Green: 97% or more right. Yellow: 85–97%. Red: under 85%.", "हरा: 97% या ज़्यादा सही। पीला: 85–97%। लाल: 85% से कम।"), 13, FontWeights.SemiBold, "Muted", true), 0, 4, 0, 12));
            kbPanel.Children.Add(LearnWidgets.Keyboard(c.Keyboard, null, null, null, false, heat, true));
            col.Children.Add(P.M(Ui.Card(kbPanel, new Thickness(20)), 0, 24, 0, 0));

            // Fingers + Trend
            var twoCol = new Grid { Margin = new Thickness(0, 24, 0, 0) };
            twoCol.ColumnDefinitions.Add(new ColumnDefinition());
            twoCol.ColumnDefinitions.Add(new ColumnDefinition());
            var fp = new StackPanel();
            fp.Children.Add(Ui.Text(T("Fingers", "उंगलियाँ"), 16, FontWeights.Black, "InkStrong", true));
            fp.Children.Add(LearnWidgets.FingerBars(fingers, T));
            twoCol.Children.Add(P.M(Ui.Card(fp, new Thickness(20)), 0, 0, 12, 0));

            var tp = new StackPanel();
            tp.Children.Add(Ui.Text(T("Practice, last 14 days", "अभ्यास, पिछले 14 दिन"), 16, FontWeights.Black, "InkStrong", true));
            // One row makes every day bar equally wide; the height of 128 equals a full 100% bar
            // scaled by 1.28.
            var bars = new System.Windows.Controls.Primitives.UniformGrid { Rows = 1, Height = 128, Margin = new Thickness(0, 16, 0, 0) };
            foreach (var d in days)
            {
                // Height is the XP percent with a floor of 4, times 1.28: the 40% day above
                // becomes 51.2, and an empty day keeps a 5.12 stub in the muted colour.
                bars.Children.Add(new Border
                {
                    VerticalAlignment = VerticalAlignment.Bottom,
                    Margin = new Thickness(2, 0, 2, 0),
                    CornerRadius = new CornerRadius(4, 4, 0, 0),
                    Background = Ui.B(d.xp > 0 ? "Primary" : "Surface2"),
                    Height = Math.Max(4, d.xp / dayMax * 100) * 1.28,
                    ToolTip = d.d + ": " + P.N(d.xp) + " XP"
                });
            }
            tp.Children.Add(bars);
            var labels = new Grid { Margin = new Thickness(0, 4, 0, 0) };
            // Substring(5) drops the year and its dash, leaving month and day; both labels share
            // one grid cell and are told apart only by alignment.
            labels.Children.Add(Ui.Text(days[0].d.Substring(5), 11, FontWeights.Bold, "Muted"));
            var tday = Ui.Text(T("today", "आज"), 11, FontWeights.Bold, "Muted");
            tday.HorizontalAlignment = HorizontalAlignment.Right;
            labels.Children.Add(tday);
            tp.Children.Add(labels);
            var tc = Ui.Card(tp, new Thickness(20));
            tc.Margin = new Thickness(12, 0, 0, 0);
            // The practice card goes to the right column, while the fingers card stays in the
            // default column 0.
            Grid.SetColumn(tc, 1);
            twoCol.Children.Add(tc);
            col.Children.Add(twoCol);

            // Lesson trend
            if (trend.Count > 1)
            {
                var lt = new StackPanel();
                lt.Children.Add(Ui.Text(T("Best speed per lesson", "हर लेसन की बेस्ट स्पीड"), 16, FontWeights.Black, "InkStrong", true));
                // Only the last twelve qualifying lessons are shown, in course order; with fewer
                // than twelve the skip count is 0.
                foreach (var (l, wpm) in trend.Skip(Math.Max(0, trend.Count - 12)))
                {
                    var row = new Grid { Margin = new Thickness(0, 8, 0, 0) };
                    row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(208) });
                    row.ColumnDefinitions.Add(new ColumnDefinition());
                    row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64) });
                    var name = P.Hi(Ui.Text(T(l.Title[0], l.Title[1]), 14, FontWeights.Bold, "Ink"));
                    name.TextTrimming = TextTrimming.CharacterEllipsis;
                    row.Children.Add(name);
                    // Bar length is relative to trendMax, so with a top speed of 40, a 30 WPM
                    // lesson fills 75%.
                    var bar = LearnWidgets.Bar(wpm / trendMax * 100, "Primary", 12);
                    bar.Margin = new Thickness(8, 0, 8, 0);
                    Grid.SetColumn(bar, 1);
                    row.Children.Add(bar);
                    var w = Ui.Text(P.N(wpm), 14, FontWeights.Black, "InkStrong");
                    w.HorizontalAlignment = HorizontalAlignment.Right;
                    Grid.SetColumn(w, 2);
                    row.Children.Add(w);
                    lt.Children.Add(row);
                }
                col.Children.Add(P.M(Ui.Card(lt, new Thickness(20)), 0, 24, 0, 0));
            }
        }
    }
}
