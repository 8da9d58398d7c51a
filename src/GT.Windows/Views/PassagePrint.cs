/*
 * Builds a printable sheet for one exam passage and sends it to the printer the user picks. A
 * masthead table, the title, word and character counts, a rule and the body paragraphs go into a
 * FlowDocument. The dialog must run first, because the page size comes from the chosen printer.
 * The document's paginator is then wrapped by FooterPaginator, which draws a centred "Page n of N"
 * line onto every page as it is printed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using GT.Core.Models;

namespace GT.Windows.Views
{
    /// <summary>Print the test passage as a standalone sheet with a footer.</summary>
    public static class PassagePrint
    {
        public static bool Print(Exam exam, ExamVariant variant, Passage passage)
        {
            // Returns false for a null passage or a cancelled dialog, so true means a print job
            // was sent.
            if (passage == null) return false;
            var pd = new PrintDialog();
            if (pd.ShowDialog() != true) return false;

            var langName = Labels.Language(variant.Language, "en");
            // The font is set on the document itself so every run and table cell inherits it,
            // unless a block such as the masthead overrides it.
            var font = Labels.Devanagari(variant.Language) ? Ui.F("Hindi") : Ui.F("ExamPassage");

            // Page size follows the printer's printable area. Padding is in 1/96-inch units, so 72
            // is three quarters of an inch. An infinite ColumnWidth keeps the text in a single
            // column instead of letting FlowDocument split it into several.
            var doc = new FlowDocument
            {
                PageWidth = pd.PrintableAreaWidth,
                PageHeight = pd.PrintableAreaHeight,
                PagePadding = new Thickness(72, 64, 72, 72),
                ColumnWidth = double.PositiveInfinity,
                FontFamily = font,        // inherits to all runs/tables
                FontSize = 15
            };

            // Masthead with the brand mark.
            var table = new Table { CellSpacing = 0 };
            table.Columns.Add(new TableColumn());
            table.Columns.Add(new TableColumn());
            var head = new TableRow();
            var brand = new Paragraph { FontFamily = Ui.F("Sans"), FontSize = 16, Margin = new Thickness(0) };
            brand.Inlines.Add(new Run("Government"));
            brand.Inlines.Add(new Bold(new Run("Typing")));
            brand.Inlines.Add(new LineBreak());
            brand.Inlines.Add(new Run("practice.example · free garsaria tests")
                { FontSize = 10, Foreground = Brushes.DimGray });
            var meta = new Paragraph { FontFamily = Ui.F("Sans"), FontSize = 11, TextAlignment = TextAlignment.Right, Margin = new Thickness(0) };
            meta.Inlines.Add(new Run(exam.ShortName + " Typing Test"));
            meta.Inlines.Add(new LineBreak());
            // The duration is shown in whole minutes: 600 s gives 10, and 630 s gives 10.5, which
            // Math.Round's default to-even rounding turns into 10.
            meta.Inlines.Add(new Run(langName + " · " + Math.Round(variant.DurationSec / 60.0) + " minutes"));
            head.Cells.Add(new TableCell(brand));
            head.Cells.Add(new TableCell(meta));
            var grp = new TableRowGroup();
            grp.Rows.Add(head);
            table.RowGroups.Add(grp);
            doc.Blocks.Add(table);

            // Title.
            var titlePara = new Paragraph { TextAlignment = TextAlignment.Center, FontWeight = FontWeights.Bold,
                FontSize = 18, Margin = new Thickness(0, 28, 0, 6) };
            titlePara.Inlines.Add(new Run(langName + " Passage"));
            titlePara.Inlines.Add(new LineBreak());
            titlePara.Inlines.Add(new Run(passage.Title));
            doc.Blocks.Add(titlePara);

            // The counts use the trimmed text, but the body below splits the untrimmed passage
            // text.
            var body = GT.Core.Text.Js.Trim(passage.Text);
            var counts = new Paragraph(new Run(
                "Words: " + GT.Core.Text.Js.SplitWords(body).Count +
                ", Characters: " + GT.Core.Text.Js.CodePointCount(body)))
            { TextAlignment = TextAlignment.Center, FontSize = 12, Margin = new Thickness(0, 0, 0, 8) };
            doc.Blocks.Add(counts);

            // A one-unit-high black Border inside a BlockUIContainer draws the horizontal rule.
            doc.Blocks.Add(new BlockUIContainer(new Border { Height = 1, Background = Brushes.Black }));

            // Body.
            foreach (var para in passage.Text.Split('\n'))
            {
                doc.Blocks.Add(new Paragraph(new Run(para))
                {
                    TextAlignment = TextAlignment.Justify,
                    LineHeight = 30,
                    Margin = new Thickness(0, 12, 0, 0)
                });
            }

            // Footer with page numbers: decorate each paginated page.
            var paginator = new FooterPaginator(((IDocumentPaginatorSource)doc).DocumentPaginator);
            pd.PrintDocument(paginator, "GarsaRia " + exam.ShortName + " passage - " + passage.Title);
            return true;
        }

        /// <summary>
        /// Wraps the document's own paginator and passes size and count queries through to it
        /// unchanged.
        /// </summary>
        private sealed class FooterPaginator : DocumentPaginator
        {
            private readonly DocumentPaginator _inner;
            public FooterPaginator(DocumentPaginator inner) { _inner = inner; }

            public override DocumentPage GetPage(int n)
            {
                var page = _inner.GetPage(n);
                // The "of N" total needs a valid count, so the whole document is paginated here if
                // that has not happened yet.
                if (!_inner.IsPageCountValid) _inner.ComputePageCount();
                var container = new ContainerVisual();
                container.Children.Add(page.Visual);

                var dv = new DrawingVisual();
                using (var dc = dv.RenderOpen())
                {
                    var ft = new FormattedText(
                        "practice.example | Page " + (n + 1) + " of " + _inner.PageCount,
                        CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                        new Typeface("Arial"), 10, Brushes.DimGray, 1.0);
                    // The footer is centred across the full page width and sits 40 units above the
                    // bottom edge, inside the 72-unit bottom padding.
                    dc.DrawText(ft, new Point((page.Size.Width - ft.Width) / 2, page.Size.Height - 40));
                }
                container.Children.Add(dv);
                // The new page keeps the original size and bleed and content boxes, so the layout
                // is not shifted.
                return new DocumentPage(container, page.Size, page.BleedBox, page.ContentBox);
            }

            public override bool IsPageCountValid { get { return _inner.IsPageCountValid; } }
            public override int PageCount { get { return _inner.PageCount; } }
            public override Size PageSize { get { return _inner.PageSize; } set { _inner.PageSize = value; } }
            public override IDocumentPaginatorSource Source { get { return _inner.Source; } }
        }
    }
}
