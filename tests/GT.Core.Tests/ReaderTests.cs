/*
 * Tests the reader for users' own files. OwnFile.Open sorts a file on disk by size and leading
 * bytes into docx, text, pdf or image, or throws OwnFileError with a code, and OwnFile.DocxText
 * pulls paragraph text out of a Word package. PageText tests feed hand-placed lines and runs into
 * CleanPages and ToLines and check MaybeNumber and IsNumber on single tokens. Each test instance
 * writes into its own temporary directory, which Dispose deletes with its contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using GT.Core.Reader;
using GT.Core.Typing;
using Xunit;

namespace GT.Core.Tests
{
    public class ReaderTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so every test gets a fresh directory.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("gt-reader-").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        private const string W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        /// <summary>
        /// Builds a zip holding a content types entry and a word/document.xml that wraps the given
        /// body. The inner using block disposes the archive before ToArray, which is when the zip's
        /// central directory is written into the stream.
        /// </summary>
        private static byte[] Docx(string body)
        {
            using var memory = new MemoryStream();
            using (var zip = new ZipArchive(memory, ZipArchiveMode.Create))
            {
                using (var w = new StreamWriter(zip.CreateEntry("[Content_Types].xml").Open())) w.Write("<Types/>");
                using (var w = new StreamWriter(zip.CreateEntry("word/document.xml").Open()))
                    w.Write($"<?xml version=\"1.0\" encoding=\"UTF-8\"?><w:document xmlns:w=\"{W}\"><w:body>{body}</w:body></w:document>");
            }
            return memory.ToArray();
        }

        private string Save(string name, byte[] bytes)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Requires the action to throw OwnFileError and returns its Code for comparison.
        /// </summary>
        private static string Code(Action read) => Assert.Throws<OwnFileError>(read).Code;

        // ---- opening a file

        [Fact]
        public void OpensASmallWordFileAndReadsItsParagraphs()
        {
            // Covers several rules at once. Runs in one paragraph join, and xml:space="preserve"
            // keeps " line"'s leading space. The empty paragraph becomes a blank line, w:tab a
            // space and w:br a newline. Tab stops in paragraph properties add nothing, and deleted
            // text is dropped.
            var path = Save("notes.docx", Docx(
                "<w:p><w:pPr><w:tabs><w:tab w:val=\"left\" w:pos=\"720\"/></w:tabs></w:pPr><w:r><w:t>First</w:t></w:r><w:r><w:t xml:space=\"preserve\"> line</w:t></w:r></w:p>" +
                "<w:p/>" +
                "<w:p><w:r><w:t>Tab</w:t><w:tab/><w:t>then</w:t><w:br/><w:t>break</w:t></w:r><w:del><w:r><w:delText>gone</w:delText></w:r></w:del></w:p>"));
            var (kind, bytes) = OwnFile.Open(path);
            Assert.Equal("docx", kind);
            Assert.Equal("First line\n\nTab then\nbreak", OwnFile.DocxText(bytes));
        }

        [Fact]
        public void OpensATextFileAsIsAndRefusesBinaryText()
        {
            var (kind, bytes) = OwnFile.Open(Save("passage.txt", Encoding.UTF8.GetBytes("मेरा नाम")));
            Assert.Equal(("text", "मेरा नाम"), (kind, Encoding.UTF8.GetString(bytes)));
            // Bytes with zeros between the letters are not taken as text and give "type".
            Assert.Equal("type", Code(() => OwnFile.Open(Save("odd.txt", new byte[] { 65, 0, 66, 0 }))));
        }

        [Theory]
        [InlineData("scan.pdf", "%PDF-1.7", 21, "size")]
        [InlineData("photo.jpg", "\xFF\xD8\xFF\xE0", 13, "size")]
        [InlineData("notes.docx", "PK\x03\x04", 11, "size")]
        [InlineData("old.doc", "\xD0\xCF\x11\xE0", 1, "olddoc")]
        [InlineData("renamed.pdf.txt", "\xD0\xCF\x11\xE0", 1, "olddoc")]
        [InlineData("sheet.xlsx", "PK\x03\x04", 1, "type")]
        [InlineData("picture.gif", "GIF89a", 1, "type")]
        public void RefusesOldWordFilesTooBigFilesAndOtherKinds(string name, string head, int megabytes, string code)
        {
            var path = Path.Combine(_dir, name);
            using (var f = File.Create(path))
            {
                // Only the leading bytes are written; SetLength pads the file to one byte over the
                // row's MiB count.
                f.Write(head.Select(c => (byte)c).ToArray());
                f.SetLength(megabytes * 1024L * 1024 + 1);
            }
            // An old Word header gives "olddoc" even at 1 MiB and even under a .txt name, so the
            // bytes decide before the extension. Other file kinds give "type".
            Assert.Equal(code, Code(() => OwnFile.Open(path)));
        }

        [Theory]
        [InlineData("scan.pdf", "%PDF-1.4\n", "pdf")]
        [InlineData("page.png", "\x89PNG\r\n\x1A\n", "image")]
        [InlineData("page.JPEG", "\xFF\xD8\xFF\xE1", "image")]
        public void TellsTheKindByTheFirstBytes(string name, string head, string kind) =>
            Assert.Equal(kind, OwnFile.Open(Save(name, head.Select(c => (byte)c).ToArray())).Kind);

        [Fact]
        public void ADamagedWordFileIsBroken()
        {
            // Both a zip signature without a real archive and a real zip with malformed XML give
            // "broken".
            Assert.Equal("broken", Code(() => OwnFile.DocxText(Encoding.ASCII.GetBytes("PK\x03\x04 not a zip"))));
            Assert.Equal("broken", Code(() => OwnFile.DocxText(Docx("<w:p><w:t>unclosed</w:p>"))));
        }

        // ---- pages into text

        private static Line L(string text, double y, double h = 10, double x0 = 50, double x1 = 550) => new Line { Text = text, Y = y, H = h, X0 = x0, X1 = x1 };

        [Fact]
        public void CleanPagesDropsRunningHeadersFootersAndPageNumbers()
        {
            var pages = new List<PageLines>();
            for (int n = 1; n <= 3; n++)
            {
                var page = new PageLines { Width = 600, Height = 800 };
                page.Lines.Add(L("Typing Notes · Chapter " + n, 20, 8));
                if (n == 1) page.Lines.Add(L("The River", 60, 16, 250, 350));
                page.Lines.Add(L(new[] { "", "Rivers feed the plains", "Farmers wait for the mon\u0002", "Cities grow by water" }[n], 100));
                page.Lines.Add(L(new[] { "", "and is exam-", "soon and its rain.", "and runs to the sea-" }[n], 112));
                if (n != 2) page.Lines.Add(L(n == 1 ? "ple text." : "side.", 124));
                page.Lines.Add(L(n == 3 ? "- 3 -" : "Page " + n + " of 3", 770, 8));
                pages.Add(page);
            }
            // Three pages share a header at y 20 and a footer at y 770 that differ only in the
            // page number; even "- 3 -" in another form counts. Page 1 adds a tall, centred "The
            // River" as the title. "exam-" joins "ple" to form "example", the control character
            // after "mon" lets it join "soon" with no space, and each page's body comes out as its
            // own line.
            var c = PageText.CleanPages(pages);
            Assert.Equal("The River", c.Title);
            Assert.Equal("Rivers feed the plains and is example text.\nFarmers wait for the monsoon and its rain.\nCities grow by water and runs to the seaside.", c.Text);
            // Dropped lines are listed in page order, header before footer.
            Assert.Equal(new[] { "Typing Notes · Chapter 1", "Page 1 of 3", "Typing Notes · Chapter 2", "Page 2 of 3", "Typing Notes · Chapter 3", "- 3 -" }, c.Dropped);
        }

        [Fact]
        public void CleanPagesKeepsAOnePageTextWithoutAHeadingWhole()
        {
            var page = new PageLines { Width = 600, Height = 800 };
            page.Lines.Add(L("Typing Notes", 20));
            page.Lines.Add(L("The body.", 32));
            page.Lines.Add(L("A new paragraph", 70));
            var c = PageText.CleanPages(new[] { page, null });
            Assert.Equal(("", "Typing Notes The body.\nA new paragraph"), (c.Title, c.Text));
            Assert.Empty(c.Dropped);
            Assert.Equal("", PageText.CleanPages(new PageLines[0]).Text);
        }

        [Fact]
        public void ToLinesJoinsRunsOnABaselineLeftToRight()
        {
            // Items 100 and 100.5 count as one baseline and join in x order with a space; the
            // blank item is ignored.
            var lines = PageText.ToLines(new List<Item>
            {
                new Item("world", 60, 100.5, 30, 10), new Item("Hello", 20, 100, 30, 10),
                new Item("Next", 20, 115, 25, 10), new Item(" ", 50, 115, 3, 10),
            });
            Assert.Equal(new[] { "Hello world", "Next" }, lines.Select(l => l.Text));
            // The first line spans 20 (Hello's start) to 60 + 30 = 90 (world's end), and its Y
            // comes out as 90 from items at y 100 with height 10.
            Assert.Equal((20.0, 90.0, 90.0, 10.0), (lines[0].X0, lines[0].X1, lines[0].Y, lines[0].H));
        }

        /// <summary>
        /// Devanagari digits are doubtful only at low confidence (70, not 95). Digits mixed with
        /// letters are doubtful even at 95, and a word without digits never is.
        /// </summary>
        [Theory]
        [InlineData("२०२४", 95, false)]
        [InlineData("२०२४", 70, true)]
        [InlineData("1९ab", 95, true)]
        [InlineData("नमस्ते", 20, false)]
        public void MaybeNumberPicksDoubtfulDigits(string text, double confidence, bool want) =>
            Assert.Equal(want, PageText.MaybeNumber(text, confidence));

        /// <summary>
        /// Digits with brackets, a percent sign, a decimal point, a rupee sign, a thousands comma
        /// or a trailing period count at confidence 70 or more. Confidence 40 or a letter among the
        /// digits rejects the token.
        /// </summary>
        [Theory]
        [InlineData("2024", 90, true)]
        [InlineData("(12.5%)", 80, true)]
        [InlineData("₹1,200.", 70, true)]
        [InlineData("2024", 40, false)]
        [InlineData("20a4", 90, false)]
        public void IsNumberTakesConfidentNumbers(string text, double confidence, bool want) =>
            Assert.Equal(want, PageText.IsNumber(text, confidence));
    }
}
