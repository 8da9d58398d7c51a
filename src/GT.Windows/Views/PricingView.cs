/*
 * Builds the pricing page as one scrollable column: a title, a row of plan cards, status notes, a
 * free-versus-pass comparison table and a fine-print paragraph. The constructor renders once with
 * placeholders, and the first Loaded event fetches the plan list and the ads flag. It then stores
 * them in the fields and calls Render again. Render never patches the existing tree; it builds
 * every element from the current field values and replaces Content. The card buttons either
 * navigate inside the app or open the site's login page in the system browser.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using GT.Core.Api;
using GT.Core.Text;
using H = GT.Windows.Views.Learn.P;

namespace GT.Windows.Views
{
    /// <summary>
    /// The same page as /pricing. The plans and the ad line come from the server, and the legal footer is
    /// static text.
    /// </summary>
    public class PricingView : UserControl
    {
        /// <summary>
        /// Base address for the browser sign-in link; the login path and the return path to
        /// /pricing are appended to it.
        /// </summary>
        const string Site = "https://exam-practice.example";
        GtApi.PlanList _plans;
        /// <summary>
        /// Set only after both fetches finish; Render reads it to choose between placeholder boxes
        /// and load-status notes.
        /// </summary>
        bool _loaded;
        bool _adsOn = true;

        public PricingView()
        {
            // The first render runs with _loaded false and _plans null, so the user sees the free
            // card and two grey placeholders at once.
            Render();
            Loaded += async (s, e) =>
            {
                // WPF raises Loaded again each time the control re-enters the visual tree, so this
                // stops a second fetch after a successful one.
                if (_loaded) return;
                // Both tasks start before either is awaited, so the two requests run concurrently.
                var plansTask = Services.Api.Plans();
                var adsTask = Services.Api.AdsOn();
                // A null plan list becomes an empty one, so code after this point can read
                // _plans.Plans without null checks.
                _plans = await plansTask ?? new GtApi.PlanList { Plans = new List<GtApi.Plan>() };
                _adsOn = await adsTask;
                _loaded = true;
                Render();
            };
        }

        static void Browse(string url)
        {
            // Shell execution hands the URL to the default browser; any failure to launch is
            // ignored, so the click does nothing visible.
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); } catch (Exception) { }
        }

        static TextBlock T(string text, double size, FontWeight weight, string brush)
            => H.Hi(Ui.Text(text, size, weight, brush));

        /// <summary>A plan card.</summary>
        FrameworkElement PlanCard(string title, string price, string len, Button btn)
        {
            // LastChildFill is off so the button docks at the bottom instead of filling the
            // leftover space. Cards in a row share the UniformGrid cell height, so their buttons
            // line up.
            var stack = new DockPanel { LastChildFill = false };
            var head = new StackPanel();
            head.Children.Add(T(title, 16, FontWeights.Black, "InkStrong"));
            head.Children.Add(H.M(Ui.Text(price, 30, FontWeights.Black, "InkStrong"), 0, 8, 0, 0));
            head.Children.Add(T(len, 14, FontWeights.SemiBold, "Muted"));
            DockPanel.SetDock(head, Dock.Top);
            stack.Children.Add(head);
            btn.HorizontalAlignment = HorizontalAlignment.Stretch;
            btn.Margin = new Thickness(0, 16, 0, 0);
            btn.Focusable = false;
            DockPanel.SetDock(btn, Dock.Bottom);
            stack.Children.Add(btn);
            var card = Ui.Card(stack, new Thickness(20));
            // The 16-unit right and bottom gutter is cancelled on the right edge by the grid's -16
            // right margin.
            card.Margin = new Thickness(0, 0, 16, 16);
            return card;
        }

        void Render()
        {
            var page = Ui.Column(1024);
            page.Margin = new Thickness(24, 48, 24, 48);

            page.Children.Add(T(L.T("Pricing", "प्राइसिंग"), 36, FontWeights.Black, "InkStrong"));
            var intro = T(
                L.T("Practice is free, always. A pass is for people who want no ads and a deeper history. One-time payment, no auto-renew.",
                    "प्रैक्टिस हमेशा फ़्री है। पास उनके लिए है जिन्हें विज्ञापन नहीं चाहिए और ज़्यादा हिस्ट्री चाहिए। एक बार का भुगतान, ऑटो-रिन्यू नहीं।"),
                16, FontWeights.SemiBold, "Muted");
            intro.MaxWidth = 672;
            intro.HorizontalAlignment = HorizontalAlignment.Left;
            intro.Margin = new Thickness(0, 8, 0, 0);
            page.Children.Add(intro);

            // ---- plans ------------------------------------------------------------------------------
            var grid = new UniformGrid { Columns = 3, Margin = new Thickness(0, 32, -16, 0) };
            grid.Children.Add(PlanCard(
                L.T("Free", "फ़्री"), "₹0", L.T("forever", "हमेशा"),
                H.Btn(L.T("Start typing", "टाइपिंग शुरू करें"), "BtnSecondary", () => Nav.Go("/exams"), true)));

            // Before loading, _plans is null and this loop runs zero times.
            foreach (var p in (_plans == null ? null : _plans.Plans) ?? new List<GtApi.Plan>())
            {
                (string title, string titleHi, string len, string lenHi) txt;
                // Ids found in PlanText get fixed two-language titles and lengths; any other id
                // falls back to the server's Name and "<Days> days".
                bool named = PlanText.TryGetValue(p.Id, out txt);
                // Every paid plan gets the same button, which opens the browser login page with a
                // return path to /pricing.
                var btn = H.Btn(L.T("Sign in to buy", "खरीदने के लिए लॉगिन करें"), "BtnPrimary",
                    () => Browse(Site + "/login?next=/pricing"), true);
                btn.ToolTip = L.T("Opens exam-practice.example in your browser",
                    "आपके ब्राउज़र में exam-practice.example खुलेगा");
                // Amount is divided by 100 before formatting, so an Amount of 4900 becomes 49.0
                // and is shown after the rupee sign.
                grid.Children.Add(PlanCard(
                    named ? L.T(txt.title, txt.titleHi) : p.Name,
                    "₹" + Js.ToJsString(p.Amount / 100.0),
                    named ? L.T(txt.len, txt.lenHi) : p.Days + " days",
                    btn));
            }
            if (!_loaded)
            {
                // Two placeholders plus the free card fill one three-column row while the plans
                // load.
                for (int i = 0; i < 2; i++)
                    grid.Children.Add(new Border
                    {
                        Height = 180, CornerRadius = new CornerRadius(16), Background = Ui.B("Surface2"),
                        Margin = new Thickness(0, 0, 16, 16),
                    });
            }
            page.Children.Add(grid);

            // _plans is never null here because _loaded is only set after the constructor replaced
            // a null result. An empty list covers both a failed request and a server that returned
            // no plans.
            if (_loaded && _plans.Plans.Count == 0)
                page.Children.Add(H.M(T(L.T("Plans could not load. Please refresh.", "प्लान लोड नहीं हुए। रीफ़्रेश करें।"), 15, FontWeights.Bold, "Muted"), 0, 8, 0, 0));
            // Shown independently of the empty-list note, so both can appear together.
            if (_loaded && !_plans.Configured)
                page.Children.Add(H.M(T(L.T("Payments are not switched on yet.", "भुगतान अभी चालू नहीं हुआ है।"), 15, FontWeights.Bold, "Muted"), 0, 8, 0, 0));
            page.Children.Add(H.M(T(
                L.T("Pay by UPI, card or net banking through Razorpay. Lifetime means for as long as Government Typing runs.",
                    "UPI, कार्ड या नेट बैंकिंग से भुगतान, Razorpay के ज़रिए। लाइफ़टाइम यानी जब तक Government Typing चलता है।"),
                14, FontWeights.SemiBold, "Muted"), 0, 4, 0, 0));

            // Appears only after loading and only when the server reports ads off for everyone.
            if (_loaded && !_adsOn)
            {
                var note = Ui.Card(T(
                    L.T("Ads are switched off for everyone today, so a pass would only add the deeper history and the second device for now. If ads come back, a pass keeps them off for you.",
                        "आज विज्ञापन सबके लिए बंद हैं, इसलिए अभी पास से सिर्फ़ ज़्यादा हिस्ट्री और दूसरा डिवाइस मिलेगा। विज्ञापन लौटे तो पास आपके लिए उन्हें बंद रखेगा।"),
                    15, FontWeights.SemiBold, "InkStrong"), new Thickness(16));
                note.Margin = new Thickness(0, 16, 0, 0);
                page.Children.Add(note);
            }

            // ---- comparison table -------------------------------------------------------------------
            var rows = new[]
            {
                (L.T("All exams, unlimited tests, leaderboards", "सभी परीक्षाएँ, अनलिमिटेड टेस्ट, लीडरबोर्ड"),
                 "✓", "✓"),
                (L.T("Ads", "विज्ञापन"), L.T("May be shown (never while typing)", "दिख सकते हैं (टाइपिंग के दौरान कभी नहीं)"), L.T("None", "कोई नहीं")),
                (L.T("Detailed analysis kept for", "विस्तृत विश्लेषण सुरक्षित"), L.T("Last 5 attempts", "पिछले 5 प्रयास"), L.T("Last 100 attempts", "पिछले 100 प्रयास")),
                (L.T("Devices signed in at once", "एक साथ लॉगिन डिवाइस"), "1", "2"),
            };
            var table = new Grid();
            // Each cell is wrapped in a padded Border and placed by row and column. The bottom
            // rule is 2 units under the header row, 1 under body rows and 0 when line is false.
            void Cell(UIElement el, int row, int col, bool line)
            {
                var b = new Border { Child = el, Padding = new Thickness(16, 12, 16, 12), BorderBrush = Ui.B("Line"), BorderThickness = new Thickness(0, 0, 0, line ? (row == 0 ? 2 : 1) : 0) };
                Grid.SetRow(b, row); Grid.SetColumn(b, col); table.Children.Add(b);
            }
            table.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            table.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.4, GridUnitType.Star) });
            table.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.4, GridUnitType.Star) });
            table.RowDefinitions.Add(new RowDefinition());
            // An empty first header cell keeps the thick header rule continuous across all three
            // columns.
            Cell(new TextBlock(), 0, 0, true);
            Cell(T(L.T("Free", "फ़्री").ToUpperInvariant(), 12, FontWeights.Black, "Muted"), 0, 1, true);
            Cell(T(L.T("Any pass", "कोई भी पास").ToUpperInvariant(), 12, FontWeights.Black, "Muted"), 0, 2, true);
            // Body rows start at grid row 1, below the header. For four rows, r = 0..2 get a rule
            // and r = 3 has none, so the last row sits directly on the card edge.
            for (int r = 0; r < rows.Length; r++)
            {
                table.RowDefinitions.Add(new RowDefinition());
                bool line = r < rows.Length - 1;
                Cell(T(rows[r].Item1, 14, FontWeights.Bold, "InkStrong"), r + 1, 0, line);
                Cell(T(rows[r].Item2, 14, FontWeights.SemiBold, "Muted"), r + 1, 1, line);
                Cell(T(rows[r].Item3, 14, FontWeights.SemiBold, "InkStrong"), r + 1, 2, line);
            }
            // Zero padding lets the cell borders run to the card edges.
            var tableCard = Ui.Card(table, new Thickness(0));
            tableCard.Margin = new Thickness(0, 40, 0, 0);
            page.Children.Add(tableCard);

            // ---- fine print -------------------------------------------------------------------------
            var fine = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap, FontSize = 14, FontWeight = FontWeights.SemiBold,
                Foreground = Ui.B("Muted"), Margin = new Thickness(0, 24, 0, 0),
            };
            // The Hindi font family is set only when L.Hi is true, because this TextBlock is built
            // directly and not through T.
            if (L.Hi) fine.FontFamily = Ui.F("Hindi");
            fine.Inlines.Add(L.T(
                "Passes are one-time and non-recurring. We do not offer refunds. If a payment fails or is not completed, the bank returns the money to you, usually within 7 working days. For help, ",
                "पास एक बार के हैं, दोबारा नहीं कटते। हम रिफ़ंड नहीं देते। अगर भुगतान फ़ेल हो या पूरा न हो, तो बैंक आमतौर पर 7 कार्यदिवस में पैसा लौटा देता है। मदद के लिए "));
            // Inline hyperlink inside the paragraph; it navigates in-app to /contact instead of
            // opening the browser.
            var contact = new Hyperlink(new Run(L.T("contact us", "हमसे संपर्क करें")))
                          { Foreground = Ui.B("Muted") };
            contact.Click += (s, e) => Nav.Go("/contact");
            fine.Inlines.Add(contact);
            fine.Inlines.Add(".");
            page.Children.Add(fine);

            Content = Ui.Scroll(page);
        }

        /// <summary>Pass names in two languages, keyed by plan id.</summary>
        static readonly Dictionary<string, (string title, string titleHi, string len, string lenHi)> PlanText =
            new Dictionary<string, (string, string, string, string)>
            {
                // Keys must match plan ids exactly; a plan whose id is missing here still renders,
                // using the server's name and day count.
                ["pass_7d"] = ("7-day pass", "7 दिन का पास", "one time, for 7 days", "एक बार, 7 दिन के लिए"),
                ["pass_30d"] = ("30-day pass", "30 दिन का पास", "one time, for 30 days", "एक बार, 30 दिन के लिए"),
                ["pass_6m"] = ("6-month pass", "6 महीने का पास", "one time, for 6 months", "एक बार, 6 महीने के लिए"),
                ["pass_365d"] = ("1-year pass", "1 साल का पास", "one time, for 1 year", "एक बार, 1 साल के लिए"),
                ["pass_life"] = ("Lifetime pass", "लाइफ़टाइम पास", "one time, no expiry", "एक बार, कोई समाप्ति नहीं"),
            };
    }
}
