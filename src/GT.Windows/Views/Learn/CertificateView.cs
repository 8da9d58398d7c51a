/*
 * Builds an on-screen practice certificate for a course and lets the user edit the printed name
 * and send it to a printer. The constructor calls Build, which picks the Pro or Level 1
 * certificate from the course's stored state, or shows a "no certificate yet" page when neither
 * exists. Build rebuilds the whole page whenever the level buttons are clicked, and the name typed
 * so far survives those rebuilds in _name. The nested Article class draws the certificate itself,
 * and Print lays a XAML copy of it onto a full printable sheet.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using GT.Core.Learn;

namespace GT.Windows.Views.Learn
{
    public class CertificateView : UserControl
    {
        private readonly Course _c;
        /// <summary>
        /// Read only when both certificates exist; if only one exists, that one is shown whatever
        /// this flag says.
        /// </summary>
        private bool _wantPro;
        /// <summary>
        /// Null until the first certificate is shown, then seeded from the stored name once and
        /// kept across rebuilds.
        /// </summary>
        private string _name;
        public CertificateView(Course c, bool wantPro) { _c = c; _wantPro = wantPro; Build(); }

        private void Build()
        {
            var c = _c; var T = LearnWidgets.TFor(c); var st = P.State(c);
            // The Pro certificate is chosen when it exists and either Pro was asked for or there
            // is no Level 1 certificate. With both present and _wantPro false, Level 1 is shown;
            // with only Pro present, Pro is shown.
            bool inPro = st?.Pro != null && (_wantPro || st?.Cert == null);
            var cert = inPro ? st?.Pro : st?.Cert;
            var page = Ui.Column(896);
            Content = Ui.Scroll(page);

            // Neither certificate exists (or there is no state), so a prompt to pass the final
            // test replaces the certificate.
            if (cert == null)
            {
                page.HorizontalAlignment = HorizontalAlignment.Center;
                page.Children.Add(Ui.Pingu("sailor", 120));
                page.Children.Add(P.M(P.Center(Ui.Text(T("No certificate yet", "अभी सर्टिफ़िकेट नहीं"), 24, FontWeights.Black, "InkStrong")), 0, 12, 0, 0));
                page.Children.Add(P.M(P.Center(Ui.Text(T("Pass the final test of the course to get it.", "इसे पाने के लिए कोर्स का फ़ाइनल टेस्ट पास करें।"), 15, FontWeights.SemiBold, "Muted")), 0, 4, 0, 20));
                var btn = P.Btn(T("Course map", "कोर्स मैप"), "BtnPrimary", () => Nav.Go("/learn/" + c.Id)); btn.HorizontalAlignment = HorizontalAlignment.Center;
                page.Children.Add(btn);
                return;
            }

            if (_name == null) _name = cert.Name ?? "";

            var head = new Grid();
            head.ColumnDefinitions.Add(new ColumnDefinition());
            head.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var back = P.Link("← " + T("Course map", "कोर्स मैप"), () => Nav.Go("/learn/" + c.Id), 14); back.VerticalAlignment = VerticalAlignment.Bottom;
            head.Children.Add(back);
            var right = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Bottom };
            Grid.SetColumn(right, 1);
            // st cannot be null here, because cert came from it; the switch is offered only when
            // there are two levels to switch between.
            if (st.Pro != null && st.Cert != null)
            {
                // Each button stores the choice and calls Build again, which replaces Content with
                // a fresh page; the highlighted style marks the level currently shown.
                right.Children.Add(P.M(P.Btn(T("Level 1", "लेवल 1"), inPro ? "BtnSecondary" : "BtnPrimary", () => { _wantPro = false; Build(); }), 0, 0, 4, 0));
                right.Children.Add(P.M(P.Btn(T("Pro", "प्रो"), inPro ? "BtnPrimary" : "BtnSecondary", () => { _wantPro = true; Build(); }), 0, 0, 8, 0));
            }
            var nameBox = new StackPanel { Margin = new Thickness(0, 0, 8, 0) };
            nameBox.Children.Add(new TextBlock { Text = T("Name on the certificate", "सर्टिफ़िकेट पर नाम"), Style = Ui.S("Label") });
            var field = new TextBox { Style = Ui.S("Field"), Width = 256, Text = _name, MaxLength = 60 };
            nameBox.Children.Add(field);
            right.Children.Add(nameBox);
            // Declared before the print button so its click handler can capture it. It is assigned
            // a few lines below, before any click can happen.
            Article article = null;
            right.Children.Add(P.Btn("🖨 " + T("Print / Save PDF", "प्रिंट / PDF सेव करें"), "BtnPrimary", () => Print(article.Element)));
            head.Children.Add(right);
            page.Children.Add(head);

            // The name function is read once, in the constructor; later edits reach the
            // certificate through SetName instead.
            article = new Article(c, cert, inPro, () => _name);
            // Each keystroke updates both the saved name, so it survives a level switch, and the
            // visible name line.
            field.TextChanged += (s, e) => { _name = field.Text; article.SetName(_name); };

            page.Children.Add(P.M(article.Element, 0, 24, 0, 0));
        }

        /// <summary>Prints the certificate on a white sheet the size of the printable area,
        /// scaled to fit.</summary>
        private static void Print(FrameworkElement el)
        {
            var dlg = new PrintDialog();
            if (dlg.ShowDialog() != true) return;
            // The sheet matches the printer's printable area, so each printer lays out its own
            // page size.
            var size = new Size(dlg.PrintableAreaWidth, dlg.PrintableAreaHeight);
            // The certificate is fixed at 860 wide and scaled uniformly to fit. For example, with
            // a printable area of 816 by 1056, the Viewbox is 768 by 1008 and the certificate
            // shrinks to about 89% width or less if it is tall.
            var view = new Viewbox
            {
                Child = new Border { Width = 860, Background = Brushes.White, Child = Clone(el) },
                Width = size.Width - 48,
                Height = size.Height - 48,
                Stretch = Stretch.Uniform,
            };
            // The 24 padding on each side uses exactly the 48 taken off the Viewbox's width and
            // height.
            var sheet = new Border { Width = size.Width, Height = size.Height, Background = Brushes.White, Padding = new Thickness(24), Child = view };
            // The sheet is never shown on screen, so it is measured, arranged and laid out by hand
            // before printing; otherwise it would print with no size.
            sheet.Measure(size);
            sheet.Arrange(new Rect(size));
            sheet.UpdateLayout();
            dlg.PrintVisual(sheet, "GarsaRia practice certificate");
        }

        /// <summary>An independent copy of the element, so the one on screen keeps its place.</summary>
        private static UIElement Clone(FrameworkElement el) => (UIElement)XamlReader.Parse(XamlWriter.Save(el));

        private sealed class Article
        {
            public readonly FrameworkElement Element;
            private readonly TextBlock _nameText;
            /// <summary>
            /// A null or empty name is shown as a dash, so the name line never collapses.
            /// </summary>
            public void SetName(string n) => _nameText.Text = string.IsNullOrEmpty(n) ? "—" : n;

            public Article(Course c, Certificate cert, bool pro, Func<string> name)
            {
                var stack = new StackPanel();
                var brand = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
                brand.Children.Add(new Image { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Assets/logo.png")), Width = 44, Height = 44 });
                var word = new TextBlock { FontSize = 20, FontWeight = FontWeights.Black, Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
                word.Inlines.Add(new Run("Government") { Foreground = Ui.B("PrimaryDark") });
                word.Inlines.Add(new Run("Typing") { Foreground = Ui.B("InkStrong") });
                brand.Children.Add(word);
                stack.Children.Add(brand);
                // Spaces the letters apart by uppercasing the title and joining its characters
                // with two spaces.
                stack.Children.Add(P.M(P.Center(Ui.Text(string.Join("  ", ((pro ? "Practice certificate · Pro" : "Practice certificate").ToUpperInvariant().ToCharArray())), 13, FontWeights.Black, "Muted")), 0, 24, 0, 0));
                stack.Children.Add(P.M(P.Center(Ui.Text("This is to certify that", 16, FontWeights.SemiBold, "Ink")), 0, 24, 0, 0));
                _nameText = P.Center(Ui.Text("", 36, FontWeights.Black, "InkStrong"));
                SetName(name());
                stack.Children.Add(new Border { BorderThickness = new Thickness(0, 0, 0, 2), BorderBrush = Ui.B("Line"), Padding = new Thickness(0, 0, 0, 8), Margin = new Thickness(40, 8, 40, 0), Child = _nameText });
                var what = new TextBlock { FontSize = 16, FontWeight = FontWeights.SemiBold, Foreground = Ui.B("Ink"), TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 16, 0, 0) };
                void AddRun(string s, bool bold = false) => what.Inlines.Add(new Run(s) { FontWeight = bold ? FontWeights.Bold : FontWeights.SemiBold });
                AddRun(pro ? "completed all four levels of the free " : "completed the Foundation level of the free ");
                AddRun(c.Name, true);
                AddRun(" touch typing course on GarsaRia");
                what.Inlines.Add(new LineBreak());
                AddRun(pro ? "and passed its 10-minute final test at " : "and passed its final test at ");
                // Speed and accuracy go in bold runs inside one wrapping block, so the sentence
                // reflows as a whole.
                AddRun(P.N(cert.Wpm) + " WPM", true); AddRun(" with "); AddRun(P.N(cert.Acc) + "% accuracy", true); AddRun(".");
                stack.Children.Add(what);
                var foot = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 32, 0, 0) };
                // A date with no offset is read as UTC, then shown at a fixed +5:30 offset as day,
                // full month name and year. If it does not parse, the stored text is shown as it
                // is.
                string date = cert.Date; if (DateTimeOffset.TryParse(cert.Date, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var dt)) date = dt.ToOffset(TimeSpan.FromHours(5.5)).ToString("d MMMM yyyy", CultureInfo.GetCultureInfo("en-IN"));
                foot.Children.Add(Ui.Text("Date: " + date, 14, FontWeights.Bold, "Muted", false));
                foot.Children.Add(P.M(Ui.Text("Certificate ID: " + cert.Id, 14, FontWeights.Bold, "Muted", false), 40, 0, 0, 0));
                stack.Children.Add(foot);
                stack.Children.Add(P.M(P.Center(Ui.Text("A practice certificate from garsaria.com. It is not a government qualification and is not issued by any exam body.", 12, FontWeights.SemiBold, "Muted")), 0, 32, 0, 0));
                var inner = new Border { BorderThickness = new Thickness(2), BorderBrush = Ui.B("Primary"), CornerRadius = new CornerRadius(20), Padding = new Thickness(48), Child = stack, Background = Brushes.White };
                // Two nested rounded borders (radius 24 outside, 20 inside, 2 apart) give a double
                // frame. Element is what gets placed on the page and cloned for printing.
                Element = new Border { BorderThickness = new Thickness(2), BorderBrush = Ui.B("Primary"), CornerRadius = new CornerRadius(24), Padding = new Thickness(2), Background = Brushes.White, Child = inner };
            }
        }
    }
}
