/*
 * Builds a scrollable text page from a bundled JSON tree that is chosen by page id and by
 * language. Pages are read from pages.json once and cached. Each block becomes a heading, bullet
 * row, button, mascot image or paragraph inside a fixed-width column. Links and buttons all go
 * through Open, which sends root-relative and portal URLs to in-app navigation and hands other
 * URLs to the shell. A footer listing published exams is filled in after the view loads.
 */
using GT.Core.Models;
using GT.Windows.Views.Learn;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GT.Windows.Views
{
    /// <summary>
    /// pages.json main har page ka EN + HI tree saath.
    /// </summary>
    public class TextPageView : UserControl
    {
        /// <summary>
        /// One inline span: its text, a bold flag, and an optional link target that turns it into a
        /// hyperlink.
        /// </summary>
        public class Run { [JsonProperty("text")] public string Text; [JsonProperty("b")] public bool B; [JsonProperty("href")] public string Href; }
        /// <summary>
        /// The value in T picks how a block is rendered. Any other or missing value falls through
        /// to the paragraph case.
        /// </summary>
        public class Block
        {
            [JsonProperty("t")] public string T;                 // h1 | h2 | h3 | li | btn | pingu
            [JsonProperty("runs")] public List<Run> Runs;
            [JsonProperty("href")] public string Href;
            [JsonProperty("pose")] public string Pose;
        }

        private static Dictionary<string, Dictionary<string, List<Block>>> _pages;
        /// <summary>
        /// The file is deserialized on first access and cached after that. If the file is missing,
        /// "{}" is parsed, so every id lookup misses and pages render empty.
        /// </summary>
        private static Dictionary<string, Dictionary<string, List<Block>>> Pages =>
            _pages ?? (_pages = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Block>>>>(
                Services.ReadBundled("pages.json") ?? "{}"));

        public static bool Has(string id) => Pages.ContainsKey(id);

        /// <summary>/exams, /qa, /navigate waghera bhi — site ke andar jao; in-app route pe
        /// seedha, externally pe browser main.</summary>
        public static void Open(string href)
        {
            if (string.IsNullOrEmpty(href)) return;
            // A leading "//" is excluded, so protocol-relative URLs do not count as in-app routes.
            if (href.StartsWith("/") && !href.StartsWith("//")) { Nav.Go(href); return; }
            if (href.StartsWith("https://exam-portal.example/") || href.StartsWith("https://www.exam-portal.example/"))
            { Nav.Go(href.Substring(href.IndexOf(".example/") + 8)); return; }
            // Any other href is opened by the shell, and failures are ignored.
            try { Process.Start(new ProcessStartInfo(href) { UseShellExecute = true }); } catch { }
        }

        public TextPageView(string id)
        {
            var col = Ui.Column(768);
            col.Margin = new Thickness(24, 48, 24, 48);

            // The Hindi tree is used only when Hindi is active and the page has a "hi" entry.
            // Otherwise the "en" entry is required. An unknown id renders an empty column.
            var tree = Pages.TryGetValue(id, out var bi) ? (L.Hi && bi.TryGetValue("hi", out var h) ? h : bi["en"]) : new List<Block>();
            FrameworkElement pingu = null;

            foreach (var b in tree)
                switch (b.T)
                {
                    case "pingu":
                        pingu = Ui.Pingu(b.Pose, 110);
                        pingu.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                        // The negative bottom margin equals the image height, so the blocks that
                        // follow move up beside the mascot instead of below it.
                        pingu.Margin = new Thickness(16, 0, 0, -110);
                        col.Children.Add(pingu);
                        break;
                    case "h1":
                        col.Children.Add(Rich(b.Runs, 36, FontWeights.Black, "InkStrong"));
                        break;
                    case "h2": case "h3":
                        // While a mascot exists and the column has fewer than 6 children, a 130
                        // right margin keeps the heading clear of it. For example, an h2 added as
                        // the third child gets a margin of 130.
                        col.Children.Add(Rich(b.Runs, b.T == "h2" ? 22 : 18, FontWeights.Black, "InkStrong").M(0, 28, pingu != null && col.Children.Count < 6 ? 130 : 0, 4));
                        break;
                    case "li":
                        {
                            var row = new Grid { Margin = new Thickness(8, 6, 0, 0) };
                            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
                            row.ColumnDefinitions.Add(new ColumnDefinition());
                            row.Children.Add(Ui.Text("•", 16, FontWeights.Black, "Muted", false));
                            var txt = Rich(b.Runs, 16, FontWeights.Normal, "Ink");
                            Grid.SetColumn(txt, 1);
                            row.Children.Add(txt);
                            col.Children.Add(row);
                        }
                        break;
                    case "btn":
                        {
                            // Button text joins all run texts. A mailto link is always secondary.
                            // Otherwise only the first button in the column is primary.
                            var btn = P.Btn(string.Join("", b.Runs.Select(r => r.Text)),
                                b.Href?.StartsWith("mailto:") == true ? "BtnSecondary" : (col.Children.OfType<Button>().Any() ? "BtnSecondary" : "BtnPrimary"),
                                () => Open(b.Href), false);
                            btn.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            btn.Margin = new Thickness(0, 8, 0, 8);
                            col.Children.Add(btn);
                        }
                        break;
                    default:
                        // A single-run paragraph starting with "Last updated:" is shown as small
                        // muted bold text with tighter spacing.
                        bool small = b.Runs.Count == 1 && b.Runs[0].Text.StartsWith("Last updated:");
                        var p = small ? Rich(b.Runs, 14, FontWeights.Bold, "Muted") : Rich(b.Runs, 16, FontWeights.Normal, "Ink");
                        p.Margin = new Thickness(0, small ? 8 : 14, pingu != null && col.Children.Count < 6 ? 130 : 0, small ? 12 : 0);
                        col.Children.Add(p);
                        break;
                }

            var stack = new StackPanel();
            stack.Children.Add(col);
            var foot = new ContentControl();
            stack.Children.Add(foot);
            Content = Ui.Scroll(stack);

            // Footer = live exams — render ke baad
            Loaded += async (_, __) =>
            {
                // Loaded can fire again when the view re-enters the tree, and this check keeps the
                // footer from being fetched twice.
                if (foot.Content != null) return;
                try
                {
                    // Only exams with status "published" are listed. If the request fails, an
                    // empty footer is built instead.
                    var exams = await Services.Api.Exams();
                    foot.Content = SiteFooter.Build(exams.Where(x => x.Status == "published").ToList());
                }
                catch { foot.Content = SiteFooter.Build(new List<Exam>()); }
            };
        }

        private static TextBlock Rich(List<Run> runs, double size, FontWeight weight, string brush)
        {
            // Line height scales with font size, so size 16 gives 25.6.
            var tb = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = size, FontWeight = weight, Foreground = Ui.B(brush), LineHeight = size * 1.6 };
            if (L.Hi) tb.FontFamily = Ui.F("Hindi");
            // Null runs produce an empty TextBlock.
            foreach (var r in runs ?? new List<Run>())
            {
                var run = new System.Windows.Documents.Run(r.Text);
                if (r.B) run.FontWeight = FontWeights.ExtraBold;
                if (r.Href != null)
                {
                    var href = r.Href;
                    var link = new System.Windows.Documents.Hyperlink(run) { Foreground = Ui.B("Blue"), FontWeight = FontWeights.Bold };
                    link.Click += (_, __) => Open(href);
                    // Root-relative routes get no tooltip, while external targets show their URL.
                    link.ToolTip = href.StartsWith("/") ? null : href;
                    tb.Inlines.Add(link);
                }
                else tb.Inlines.Add(run);
            }
            return tb;
        }
    }
}
