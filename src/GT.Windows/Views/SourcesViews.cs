/*
 * Builds WPF element trees for three pieces: a site-wide footer, an official-sources page, and a
 * small source card for each exam. SiteFooter.Build places a brand column and link columns taken
 * from a static table. When exams are supplied, it adds a block of exam links grouped by category,
 * then a disclaimer line. SourcesView draws its fixed text at once, then fetches exams when it
 * loads and redraws the whole column. Box builds a compact card for one exam from the same
 * OfficialSources lookups. Every internal link goes through Nav.Go, and user-facing text is passed
 * to L.T as English and Hindi pairs.
 */
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using GT.Core.Models;
using GT.Core.Services;

namespace GT.Windows.Views
{
    /// <summary>Global footer</summary>
    public static class SiteFooter
    {
        /// <summary>
        /// The same constant feeds both the visible support label and the mailto: URI, so changing
        /// it changes both.
        /// </summary>
        public const string ContactEmail = "support@garsaria.com";

        /// <summary>
        /// Each entry is a column heading in English and Hindi plus its links as (route, English
        /// label, Hindi label). Build puts entry i in grid column i + 1 because column 0 holds the
        /// brand block. The grid defines exactly three columns, so adding an entry here also needs
        /// a new ColumnDefinition in Build.
        /// </summary>
        private static readonly (string en, string hi, (string Href, string En, string Hi)[] Items)[] Cols = {
            ("What we offer", "हम क्या देते हैं", new[] {
                ("/exams", "Exam typing tests", "परीक्षा टाइपिंग टेस्ट"),
                ("/practice", "Custom typing practice", "कस्टम टाइपिंग अभ्यास"),
                ("/practice?kb=qwerty", "English typing (QWERTY)", "अंग्रेज़ी टाइपिंग (QWERTY)"),
                ("/practice?kb=krutidev", "Hindi: Kruti Dev", "हिंदी: कृतिदेव"),
                ("/practice?kb=mangal-remington", "Hindi: Mangal Remington Gail", "हिंदी: मंगल रेमिंगटन गेल"),
                ("/practice?kb=mangal-inscript", "Hindi: Mangal Inscript", "हिंदी: मंगल इनस्क्रिप्ट"),
                ("/learn", "Learn touch typing", "टच टाइपिंग सीखें"),
                ("/history", "Your typing history", "आपकी टाइपिंग हिस्ट्री")}),
            ("Company", "कंपनी", new[] {
                ("/about", "About us", "हमारे बारे में"),
                ("/support", "Help & Support", "सहायता"),
                ("/contact", "Contact", "संपर्क करें"),
                ("/pricing", "Pricing", "प्राइसिंग"),
                ("/billing", "Billing", "बिलिंग"),
                ("/privacy", "Privacy policy", "प्राइवेसी पॉलिसी"),
                ("/terms", "Terms of use", "उपयोग की शर्तें"),
                ("/disclaimer", "Disclaimer", "अस्वीकरण"),
                ("/sources", "Official sources", "आधिकारिक स्रोत"),
                ("/dmca", "DMCA", "DMCA"),
                ("/cookies", "Cookie policy", "कुकी पॉलिसी"),
                ("/delete-account", "Delete account", "अकाउंट डिलीट करें")})
        };

        /// <summary>
        /// Clickable bold text that turns Blue on hover and goes back to the brush named by brush
        /// on mouse leave. brush is a resource key passed to Ui.B, not a Brush. Navigation happens
        /// on MouseLeftButtonUp, so it fires when the button is released.
        /// </summary>
        public static TextBlock Link(string text, string href, double size = 14, string brush = "Ink")
        {
            var t = Ui.Text(text, size, System.Windows.FontWeights.Bold, brush);
            t.Cursor = System.Windows.Input.Cursors.Hand;
            // Each lambda captures its own t, so every link restores only its own colour.
            t.MouseEnter += (s, e) => t.Foreground = Ui.B("Blue");
            t.MouseLeave += (s, e) => t.Foreground = Ui.B(brush);
            t.MouseLeftButtonUp += (s, e) => Nav.Go(href);
            return t;
        }

        /// <summary>
        /// Stacks up to three sections into root: the brand and link grid, an exam directory that
        /// appears only when at least one exam matches a known category, and a disclaimer. All
        /// three are wrapped in an outer bordered Border.
        /// </summary>
        public static System.Windows.UIElement Build(IList<Exam> exams)
        {
            var root = new StackPanel();
            // The first column is 1.4* against 1* and 1*. Out of 3.4 stars, the brand column gets
            // about 41% of the width, which is capped at 1152.
            var grid = new Grid { MaxWidth = 1152, Margin = new System.Windows.Thickness(24, 48, 24, 48) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1.4, System.Windows.GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            // The right margin of 32 keeps the brand text from running into the first link column.
            var brand = new StackPanel { Margin = new System.Windows.Thickness(0, 0, 32, 0) };
            brand.Children.Add(Logo());
            var tag = Ui.Text(L.T("Free, exam-accurate typing practice for Indian government exams. No subscriptions, ever.", "सरकारी परीक्षाओं के लिए मुफ़्त टाइपिंग अभ्यास, असली परीक्षा के नियमों के साथ। कोई सब्सक्रिप्शन नहीं।"),
                14, System.Windows.FontWeights.SemiBold, "Muted"); tag.Margin = new System.Windows.Thickness(0, 12, 0, 0);
            brand.Children.Add(tag);
            var peek = Ui.Pingu("love", 84); peek.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            peek.Margin = new System.Windows.Thickness(0, 16, 0, 0);
            brand.Children.Add(peek);
            var mail = Ui.Text("✉ " + L.T("Support:", "सहायता:") + " " + ContactEmail, 14, System.Windows.FontWeights.Bold, "Muted");
            mail.Margin = new System.Windows.Thickness(0, 12, 0, 0);
            mail.Cursor = System.Windows.Input.Cursors.Hand;
            // The mailto URI needs UseShellExecute so the default mail handler opens it. Any
            // exception is swallowed so a failed launch does nothing instead of crashing the click
            // handler.
            mail.MouseLeftButtonUp += (s, e) => { try { Process.Start(new ProcessStartInfo("mailto:" + ContactEmail) { UseShellExecute = true }); } catch { } };
            brand.Children.Add(mail);
            grid.Children.Add(brand);
            for (int i = 0; i < Cols.Length; i++)
            {
                var col = new StackPanel();
                var h = Ui.Eyebrow(L.T(Cols[i].en, Cols[i].hi));
                h.Margin = new System.Windows.Thickness(0, 0, 0, 12);
                col.Children.Add(h);
                foreach (var it in Cols[i].Items)
                {
                    var l = Link(L.T(it.En, it.Hi), it.Href);
                    l.Margin = new System.Windows.Thickness(0, 0, 0, 8);
                    col.Children.Add(l);
                }
                // The offset of one skips column 0, which the brand block occupies.
                Grid.SetColumn(col, i + 1);
                grid.Children.Add(col);
            }
            root.Children.Add(grid);
            // All typing exams, grouped by category
            var cats = Labels.CategoryOrder.Select(c => (Cat: c,
                    List: exams.Where(e => e.Category == c).ToList()))
                .Where(g => g.List.Count > 0).ToList();
            // cats walks Labels.CategoryOrder and keeps only categories that have at least one
            // exam, so they appear in that order. Exams whose Category is not in that list appear
            // nowhere in the footer. If no category matches, including when exams is empty, the
            // whole directory block and its top border are left out.
            if (cats.Count > 0)
            {
                var app = new StackPanel
                {
                    MaxWidth = 1152,
                    Margin = new System.Windows.Thickness(24, 40, 24, 40)
                };
                var allh = Ui.Text(L.T("ALL TYPING EXAMS ON GARSARIA", "GarsaRia पर सभी टाइपिंग परीक्षाएँ"),
                    14, System.Windows.FontWeights.Black, "Blue");
                allh.Margin = new System.Windows.Thickness(0, 0, 0, 24);
                app.Children.Add(allh);
                // UniformGrid fills cells row by row with five columns, so six categories put the
                // sixth one alone on a second row.
                var cgrid = new System.Windows.Controls.Primitives.UniformGrid { Columns = 5 };
                foreach (var g in cats)
                {
                    var col = new StackPanel { Margin = new System.Windows.Thickness(0, 0, 24, 0) };
                    // Labels.Category takes a language code, here "hi" or "en" depending on L.Hi.
                    var h = Ui.Eyebrow(Labels.Category(g.Cat, L.Hi ? "hi" : "en"));
                    h.Margin = new System.Windows.Thickness(0, 0, 0, 12);
                    col.Children.Add(h);
                    foreach (var e in g.List)
                    {
                        // Exam names are shown as they are, with no language choice, and each
                        // links to its slug route.
                        var l = Link(e.Name, "/exams/" + e.Slug);
                        l.Margin = new System.Windows.Thickness(0, 0, 0, 8);
                        col.Children.Add(l);
                    }
                    cgrid.Children.Add(col);
                }
                app.Children.Add(cgrid);
                // Passing "Blue" as the brush key means both hover and leave show Blue, so this
                // link does not change colour on hover. Its weight is raised from Link's Bold to
                // Black afterwards.
                var viewAll = Link(L.T("View all exams →", "सभी परीक्षाएँ देखें →"), "/exams", 14, "Blue");
                viewAll.FontWeight = System.Windows.FontWeights.Black;
                viewAll.Margin = new System.Windows.Thickness(0, 24, 0, 0);
                app.Children.Add(viewAll);
                root.Children.Add(new System.Windows.Controls.Border
                {
                    BorderBrush = Ui.B("Line"),
                    BorderThickness = new System.Windows.Thickness(0, 2, 0, 0),
                    Child = app
                });
            }
            var disc = new TextBlock
            {
                TextWrapping = System.Windows.TextWrapping.Wrap,
                TextAlignment = System.Windows.TextAlignment.Center,
                FontSize = 12,
                FontWeight = System.Windows.FontWeights.SemiBold,
                Foreground = Ui.B("Muted"),
                Margin = new System.Windows.Thickness(24, 20, 24, 20)
            };
            // The year is read from the local clock when the footer is built. A footer that stays
            // on screen keeps that year until Build runs again.
            disc.Inlines.Add(new Run($"© {System.DateTime.Now.Year} GarsaRia (GarsaRia.com, Govt Typing) · " +
                L.T("An independent practice platform, not a government app. It does not represent, and is not affiliated with, SSC, RRB, BSF, CRPF or any government entity.",
                    "एक स्वतंत्र अभ्यास प्लेटफ़ॉर्म, सरकारी ऐप नहीं। SSC, RRB, BSF, CRPF या किसी भी सरकारी संस्था का प्रतिनिधित्व नहीं करता और उनसे संबद्ध नहीं।") + " "));
            // Unlike SiteFooter.Link, this Hyperlink navigates through its Click handler, not
            // through NavigateUri.
            var lnk = new Hyperlink(new Run(L.T("Official sources", "आधिकारिक स्रोत")))
            {
                FontWeight = System.Windows.FontWeights.Black,
                Foreground = Ui.B("Blue")
            };
            lnk.Click += (s, e) => Nav.Go("/sources");
            disc.Inlines.Add(lnk);
            root.Children.Add(new System.Windows.Controls.Border { BorderBrush = Ui.B("Line"), BorderThickness = new System.Windows.Thickness(0, 2, 0, 0), Child = disc });
            // The top margin of 80 separates the footer from the page above. The Surface2
            // background and the 2-pixel top border frame every section in root.
            return new System.Windows.Controls.Border
            {
                Margin = new System.Windows.Thickness(0, 80, 0, 0),
                BorderBrush = Ui.B("Line"), BorderThickness = new System.Windows.Thickness(0, 2, 0, 0),
                Background = Ui.B("Surface2"),
                Child = root
            };
        }

        /// <summary>
        /// The logo image is loaded from a pack URI inside the application's resources. The image
        /// and the two-colour wordmark share one horizontal panel, so clicking either one navigates
        /// to "/".
        /// </summary>
        public static System.Windows.UIElement Logo()
        {
            var sp = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Cursor = System.Windows.Input.Cursors.Hand };
            var img = new System.Windows.Controls.Image
            {
                Width = 36, Height = 30,
                Margin = new System.Windows.Thickness(0, 0, 8, 0),
                Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/Assets/logo.png"))
            };
            sp.Children.Add(img);
            var lab = new TextBlock { FontSize = 20, FontWeight = System.Windows.FontWeights.Black, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            lab.Inlines.Add(new Run("Government") { Foreground = Ui.B("PrimaryDark") });
            lab.Inlines.Add(new Run("Typing") { Foreground = Ui.B("InkStrong") });
            sp.Children.Add(lab);
            sp.MouseLeftButtonUp += (s, e) => Nav.Go("/");
            return sp;
        }
    }

    /// <summary>Official sources page</summary>
    public class SourcesView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// _col is the only container of the page body. Render clears and refills it, so repeated
        /// renders replace the content instead of adding to it.
        /// </summary>
        private readonly StackPanel _col = Ui.Column(768);
        public SourcesView()
        {
            _col.Margin = new System.Windows.Thickness(24, 48, 24, 48);
            Content = Ui.Scroll(_col);
            // The first pass uses an empty list, so the static heading and paragraphs show before
            // any network call finishes.
            Render(new List<Exam>()); // render the text immediately, fill in from the API
            // WPF can raise Loaded again when the control is put back into the visual tree. Each
            // time, this fetches and renders again, and Render's Clear keeps the content from
            // being duplicated. If the fetch fails, the error is swallowed and the text-only page
            // stays.
            Loaded += async (s, e) =>
            {
                // Only exams whose Status is exactly "published" are kept; the ordinal comparison
                // is case-sensitive.
                try { var all = await Services.Api.Exams(); Render(all.Where(x => x.Status == "published").ToList()); }
                catch { }
            };
        }
        /// <summary>
        /// The link text defaults to the host taken by OfficialSources.HostOf, followed by an
        /// arrow, and the tooltip shows the full URL. The URL is read into url once, so the click
        /// opens the address as it was when the link was created.
        /// </summary>
        public static Hyperlink Link(OfficialSite s, string text = null)
        {
            var h = new Hyperlink(new Run((text ?? OfficialSources.HostOf(s.Url)) + " ↗"))
            {
                Foreground = Ui.B("Blue"), FontWeight = System.Windows.FontWeights.Bold,
                ToolTip = s.Url
            };
            var url = s.Url;
            h.Click += (o, e) =>
            {
                // Shell execute opens the URL with the system's default handler. Any failure is
                // ignored so the click cannot throw.
                try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); } catch { }
            };
            return h;
        }
        /// <summary>
        /// Line height is 1.6 times the font size: 16 gives 25.6 and 15 gives 24. The top margin of
        /// 14 spaces consecutive paragraphs.
        /// </summary>
        private static TextBlock Para(double size = 16) => new TextBlock
        {
            TextWrapping = System.Windows.TextWrapping.Wrap, FontSize = size,
            Foreground = Ui.B("Ink"), LineHeight = size * 1.6,
            Margin = new System.Windows.Thickness(0, 14, 0, 0)
        };

        /// <summary>
        /// Draws the fixed bilingual text and then one section per official site. With an empty
        /// list, only the fixed text appears.
        /// </summary>
        private void Render(List<Exam> exams)
        {
            _col.Children.Clear();
            _col.Children.Add(Ui.Text("Official sources", 36, System.Windows.FontWeights.Black, "InkStrong"));
            var p1 = Para(); p1.Inlines.Add(new Bold(new Run("GarsaRia is a private practice platform. It is not a government app or website, and it does not represent or work for any government entity.")));
            _col.Children.Add(p1);
            var p1h = Para(); p1h.FontFamily = Ui.F("Hindi");
            p1h.Inlines.Add(new Bold(new Run("GarsaRia एक निजी अभ्यास प्लेटफ़ॉर्म है। यह सरकारी ऐप या वेबसाइट नहीं है, और किसी सरकारी संस्था का प्रतिनिधित्व या उसकी ओर से काम नहीं करता।")));
            _col.Children.Add(p1h);
            var p2 = Para(); p2.Inlines.Add("Exam information on this site comes from the websites below, and from common practice settings where a notice does not state a detail. Rules change between notifications, so always confirm on the official website. Read our ");
            var dl = new Hyperlink(new Run("disclaimer")) { Foreground = Ui.B("Blue"), FontWeight = System.Windows.FontWeights.Bold };
            dl.Click += (o, e) => Nav.Go("/disclaimer");
            p2.Inlines.Add(dl);
            p2.Inlines.Add(".");
            _col.Children.Add(p2);
            // Each exam is paired with its site, and exams without a site are dropped. Groups are
            // keyed by site URL, so exams with the same URL share one heading, which shows the
            // first exam's site name. Sites are sorted by Name with a case-sensitive "en" culture
            // comparer. Exams inside a group keep the order the API returned.
            foreach (var g in exams.Select(e => (Site: OfficialSources.SiteOf(e), Exam: e))
                .Where(x => x.Site != null).GroupBy(x => x.Site.Url)
                .Select(g => (SiteInfo: g.First().Site, List: g.Select(x => x.Exam).ToList()))
                .OrderBy(g => g.SiteInfo.Name, System.StringComparer.Create(System.Globalization.CultureInfo.GetCultureInfo("en"), false)))
            {
                _col.Children.Add(Learn.P.M(Ui.Text(g.SiteInfo.Name, 22, System.Windows.FontWeights.Black, "InkStrong"), 0, 28, 0, 0));
                // Here the link text is the full URL instead of the host-only default.
                var p = Para(); p.Inlines.Add(Link(g.SiteInfo, g.SiteInfo.Url));
                _col.Children.Add(p);
                foreach (var e in g.List)
                {
                    var pe = Para(); pe.Margin = new System.Windows.Thickness(8, 6, 0, 0);
                    pe.Inlines.Add("•  ");
                    var hl = new Hyperlink(new Run(e.Name)) { Foreground = Ui.B("Blue"), FontWeight = System.Windows.FontWeights.Bold };
                    // The slug is copied into a local so each handler navigates to its own exam.
                    var slug = e.Slug;
                    hl.Click += (o, ev) => Nav.Go("/exams/" + slug);
                    pe.Inlines.Add(hl);
                    _col.Children.Add(pe);
                    // Notices appear under their exam with a deeper indent of 32 and a smaller
                    // 15-point font.
                    foreach (var n in OfficialSources.Notices(e))
                    {
                        var pn = Para(15); pn.Margin = new System.Windows.Thickness(32, 4, 0, 0);
                        pn.Inlines.Add("◦  ");
                        pn.Inlines.Add(Link(n, n.Name));
                        _col.Children.Add(pn);
                    }
                }
            }
        }

        /// <summary>Per-exam source box. Returns null for exams with no source.</summary>
        public static System.Windows.FrameworkElement Box(Exam exam)
        {
            // The card is built only when the exam has a site or at least one notice. Otherwise
            // null is returned, and the caller has to handle that.
            var site = OfficialSources.SiteOf(exam);
            var notices = OfficialSources.Notices(exam);
            if (site == null && notices.Count == 0) return null;
            var sp = new StackPanel();
            if (site != null)
            {
                var h1 = new TextBlock { TextWrapping = System.Windows.TextWrapping.Wrap, FontSize = 14, FontWeight = System.Windows.FontWeights.SemiBold, Foreground = Ui.B("Ink") };
                // The Hindi font family is set only when L.Hi is true, so English text keeps the
                // default font.
                if (L.Hi) h1.FontFamily = Ui.F("Hindi");
                h1.Inlines.Add(L.T("Official source:", "आधिकारिक स्रोत:") + " ");
                h1.Inlines.Add(SourcesView.Link(site));
                // After the host link, the site's display name follows in muted brackets.
                h1.Inlines.Add(new Run(" (" + site.Name + ")") { Foreground = Ui.B("Muted") });
                sp.Children.Add(h1);
            }
            if (notices.Count > 0)
            {
                // The notice list is indented 20 from the left and lives inside a collapsed
                // Expander whose header shows the count.
                var list = new StackPanel { Margin = new System.Windows.Thickness(20, 4, 0, 0) };
                foreach (var n in notices)
                {
                    var li = new TextBlock { TextWrapping = System.Windows.TextWrapping.Wrap, FontSize = 14, Margin = new System.Windows.Thickness(0, 2, 0, 0) };
                    li.Inlines.Add("•  ");
                    li.Inlines.Add(SourcesView.Link(n, n.Name));
                    list.Children.Add(li);
                }
                // Expander, closed by default
                var ex = new System.Windows.Controls.Expander
                {
                    Header = Learn.P.Hi(Ui.Text(L.T($"Official notices ({notices.Count})", $"आधिकारिक अधिसूचनाएँ ({notices.Count})"), 14, System.Windows.FontWeights.Black, "InkStrong", false)),
                    Content = list,
                    Margin = new System.Windows.Thickness(0, 8, 0, 0)
                };
                sp.Children.Add(ex);
            }
            // The disclaimer and the link to the full sources page are added to every card,
            // whichever sections appear above them.
            var p = new TextBlock { TextWrapping = System.Windows.TextWrapping.Wrap, FontSize = 12, FontWeight = System.Windows.FontWeights.SemiBold, Foreground = Ui.B("Muted"), Margin = new System.Windows.Thickness(0, 8, 0, 0) };
            if (L.Hi) p.FontFamily = Ui.F("Hindi");
            p.Inlines.Add(L.T("GarsaRia is a private practice platform, not a government app. It does not represent any government entity.", "GarsaRia निजी अभ्यास प्लेटफ़ॉर्म है, सरकारी ऐप नहीं। यह किसी सरकारी संस्था का प्रतिनिधित्व नहीं करता।") + " ");
            var link = new Hyperlink(new Run(L.T("All official sources", "सभी आधिकारिक स्रोत"))) { Foreground = Ui.B("Blue"), FontWeight = System.Windows.FontWeights.Bold };
            link.Click += (o, e) => Nav.Go("/sources");
            p.Inlines.Add(link);
            sp.Children.Add(p);
            // Ui.Card wraps the stack with 16 of padding, and the top margin of 16 separates the
            // card from content above it.
            var box = Ui.Card(sp, new System.Windows.Thickness(16));
            box.Margin = new System.Windows.Thickness(0, 16, 0, 0);
            return box;
        }
    }
}
