/*
 * Holds one user file and turns chosen pages of it into text to type. Open loads the bytes and
 * kind through OwnFile; for a PDF it also copies the bytes into unmanaged memory, opens them with
 * Pdfium and records the page count. Read dispatches on Kind on a worker thread: PDFs page by
 * page, images through Ocr, and any other kind as docx text or UTF-8 text. For PDF pages, the text
 * layer is used directly unless the page has little text over a large picture or contains
 * Devanagari. Those pages are rendered and scanned, with the chosen language carried on to later
 * pages. Every Pdfium call runs under Pdfium.Lock, and Dispose closes the document and frees the
 * memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using GT.Core.Reader;
using GT.Core.Text;
using GT.Core.Typing;

namespace GT.Windows.Reader
{
    /// <summary>Everything Read needs to know to choose text to type, plus a way to read the
    /// chosen pages and a way to throw the document away.</summary>
    public sealed class OpenedFile : IDisposable
    {
        /// <summary>
        /// A single read covers at most this many pages, counted from the first requested page.
        /// </summary>
        public const int MaxPages = 20;
        /// <summary>
        /// Limits both how many pages are scanned per read and how many preview pictures are
        /// returned.
        /// </summary>
        public const int MaxOcrPages = 10;
        public string Kind { get; private set; }
        public string Name { get; private set; }
        /// <summary>
        /// Stays 1 for non-PDF kinds; OpenPdf sets it to the document's page count.
        /// </summary>
        public int Pages { get; private set; } = 1;

        private byte[] _bytes;
        /// <summary>
        /// Pdfium document handle over _mem; zero when no PDF is open.
        /// </summary>
        private IntPtr _doc;
        /// <summary>
        /// Unmanaged copy of _bytes that Pdfium reads from while _doc is open, so Free closes _doc
        /// before releasing it.
        /// </summary>
        private IntPtr _mem;

        private static string BaseName(string name)
        {
            // Drops a 1 to 5 character extension and turns runs of underscores or whitespace into
            // single spaces. Example: "my_report  final.pdf" becomes "my report final".
            return Regex.Replace(Regex.Replace(System.IO.Path.GetFileName(name), @"\.[a-z0-9]{1,5}$", "",
                RegexOptions.IgnoreCase), @"[_\s]+", " ").Trim();
        }

        /// <summary>
        /// Any character in the Devanagari Unicode block marks a PDF page's text layer as Hindi.
        /// </summary>
        private static readonly Regex Devanagari = new Regex("[\u0900-\u097F]");

        // ----- Open -----

        public static async Task<OpenedFile> Open(string path, CancellationToken stop)
        {
            var (kind, bytes) = await Task.Run(() => OwnFile.Open(path), stop);
            var file = new OpenedFile { Kind = kind, Name = System.IO.Path.GetFileName(path), _bytes = bytes };

            // Only PDFs need this step; images and text keep their bytes until Read.
            if (kind == "pdf")
                await Task.Run(() => file.OpenPdf(), stop);

            return file;
        }

        // ----- Read -----

        public Task<ReadResult> Read(int from, int to, string prefer, CancellationToken stop, IProgress<ReadProgress> on)
        {
            return Task.Run(() =>
            {
                switch (Kind)
                {
                    case "pdf": return ReadPdf(from, to, prefer, stop, on);
                    case "image": return ReadImage(prefer, stop, on);
                    default:
                    {
                        // Text that is not docx is decoded as UTF-8, and a leading byte-order mark
                        // that survives decoding is trimmed off.
                        var text = Kind == "docx"
                            ? OwnFile.DocxText(_bytes)
                            : new UTF8Encoding(false).GetString(_bytes).TrimStart('\uFEFF');
                        // Whitespace-only content is reported as the "empty" error instead of
                        // yielding a blank result.
                        if (Js.Trim(text).Length == 0) throw new OwnFileError("empty");
                        return Plain(Kind, Name, text);
                    }
                }
            }, stop);
        }

        private ReadResult ReadImage(string prefer, CancellationToken stop, IProgress<ReadProgress> on)
        {
            // An image counts as a single page, so each progress stage reports 1 of 1.
            if (on != null) on.Report(new ReadProgress("open", 1, 1));

            var picture = Picture.FromPhoto(_bytes);
            if (on != null) on.Report(new ReadProgress("look", 1, 1));

            using (var ocr = new Ocr(stop))
            {
                var page = ocr.Read(picture, prefer);
                // The single OCR page goes through the same page cleaning as PDF pages, which
                // supplies the title and the dropped lines.
                var cleaned = PageText.CleanPages(new PageLines[] { page });
                if (Js.Trim(cleaned.Text).Length == 0) throw new OwnFileError("empty");

                var result = Plain("image", Name, cleaned.Text);
                result.Title = cleaned.Title.Length > 0 ? cleaned.Title : BaseName(Name);
                // Lines the cleaner dropped come first, then the rows Ocr rejected as noise.
                result.Dropped = cleaned.Dropped.Concat(page.Noise).ToList();
                result.Doubtful = page.Doubtful;
                result.Pictures.Add(picture.Preview());
                result.Looked = true;
                return result;
            }
        }

        private static ReadResult Plain(string kind, string name, string text)
        {
            return new ReadResult { Kind = kind, Title = BaseName(name), Text = text };
        }

        // ----- PDF -----

        private void OpenPdf()
        {
            // Initialization failure is reported as "load", the same code used for an unreadable
            // document.
            if (!Pdfium.Init()) throw new OwnFileError("load");
            lock (Pdfium.Lock)
            {
                // Pdfium reads the document from this buffer for as long as it is open, so the
                // buffer lives until Free.
                _mem = Marshal.AllocHGlobal(_bytes.Length);
                Marshal.Copy(_bytes, 0, _mem, _bytes.Length);
                _doc = Pdfium.FPDF_LoadMemDocument(_mem, _bytes.Length, null);
                if (_doc == IntPtr.Zero)
                {
                    // The error code is read before Free, because closing handles could change
                    // Pdfium's last error.
                    var error = Pdfium.FPDF_GetLastError();
                    Free();
                    // Pdfium error codes map to user-facing kinds: password, broken for format or
                    // file errors, and load for anything else.
                    throw new OwnFileError(error == Pdfium.ErrPassword ? "password"
                        : error == Pdfium.ErrFormat || error == Pdfium.ErrFile ? "broken" : "load");
                }
                Pages = Pdfium.FPDF_GetPageCount(_doc);
                // A document without pages is freed at once and reported as empty.
                if (Pages < 1) { Free(); throw new OwnFileError("empty"); }
            }
        }

        private ReadResult ReadPdf(int from, int to, string prefer, CancellationToken stop, IProgress<ReadProgress> on)
        {
            // The range is clamped to real pages and to MaxPages. Example: from 0, to 50, with 30
            // pages gives first 1, last min(30, min(50, 20)) = 20, count 20.
            var first = Math.Max(1, from);
            var last = Math.Min(Pages, Math.Min(to, first + MaxPages - 1));
            var count = last - first + 1;
            var kept = new List<PageLines>();
            var doubtful = new List<string>();
            var pictures = new List<System.Windows.Media.Imaging.BitmapSource>();
            int ocrPages = 0, skipped = 0;
            string footer = "";
            var extraDropped = new List<string>();

            using (var ocr = new Ocr(stop))
            {
                for (var n = first; n <= last; n++)
                {
                    stop.ThrowIfCancellationRequested();
                    // Progress counts are relative to the clamped range, not to document page
                    // numbers.
                    if (on != null) on.Report(new ReadProgress("read", n - first + 1, count));

                    PageLines layer;
                    Box area;
                    double coverage, width, height;
                    lock (Pdfium.Lock)
                    {
                        // Pdfium page indexes are zero-based, while n is one-based.
                        var page = Pdfium.FPDF_LoadPage(_doc, n - 1);
                        if (page == IntPtr.Zero) throw new OwnFileError("broken");
                        try
                        {
                            width = Pdfium.FPDF_GetPageWidthF(page);
                            height = Pdfium.FPDF_GetPageHeightF(page);
                            layer = TextLayer(page, width, height);
                            var tuple = PictureArea(page, width, height);
                            area = tuple.Item1;
                            coverage = tuple.Item2;
                        }
                        finally { Pdfium.FPDF_ClosePage(page); }
                    }

                    var raw = string.Join(" ", layer.Lines.Select(l => l.Text));
                    var body = PageText.CleanPages(new[] { layer });
                    // A page counts as starved when its cleaned text layer has under 200
                    // characters while pictures cover more than 5% of the page, which suggests the
                    // text is inside an image.
                    bool starved = body.Text.Length < 200 && coverage > 0.05;
                    // Devanagari in the raw layer forces a scan, even when the layer has plenty of
                    // text.
                    bool hindi = Devanagari.IsMatch(raw);

                    if (!starved && !hindi)
                    {
                        if (layer.Lines.Count > 0) kept.Add(layer);
                        continue;
                    }
                    // Once MaxOcrPages scans are used, later pages that need scanning are counted
                    // as skipped, and their text layer is not kept either.
                    if (ocrPages >= MaxOcrPages) { skipped++; continue; }
                    ocrPages++;
                    if (on != null) on.Report(new ReadProgress("look", n - first + 1, count));

                    // Starved pages render only the picture area, which is non-null because
                    // coverage exceeded 0.05. Hindi pages that are not starved render the whole
                    // page.
                    var picture = Draw(n - 1, starved ? area : null, width, height);
                    var scanned = ocr.Read(picture, hindi ? "hindi" : prefer);
                    // The language the scan settled on becomes the preference for the following
                    // pages.
                    prefer = scanned.Language;
                    kept.Add(scanned);
                    doubtful.AddRange(scanned.Doubtful);
                    extraDropped.AddRange(scanned.Noise);

                    if (starved)
                    {
                        // The starved page's own text layer is replaced by the scan and listed as
                        // dropped. Its last line that the cleaner did not drop becomes the footer,
                        // used as a title fallback.
                        extraDropped.AddRange(layer.Lines.Select(l => l.Text));
                        var picked = layer.Lines.Where(l => !body.Dropped.Contains(l.Text)).ToList();
                        if (footer == "" && picked.Count > 0) footer = picked[picked.Count - 1].Text;
                    }
                    if (pictures.Count < MaxOcrPages) pictures.Add(picture.Preview());
                }
            }

            var cleaned = PageText.CleanPages(kept);
            if (Js.Trim(cleaned.Text).Length == 0) throw new OwnFileError("empty");

            // Title falls back from the cleaned title, to the first starved page's footer, to the
            // file's base name. Dropped and Doubtful are de-duplicated across pages.
            return new ReadResult
            {
                Kind = "pdf",
                Title = cleaned.Title.Length > 0 ? cleaned.Title : footer.Length > 0 ? footer : BaseName(Name),
                Text = cleaned.Text,
                Dropped = extraDropped.Concat(cleaned.Dropped).Distinct().ToList(),
                Doubtful = doubtful.Distinct().ToList(),
                Pictures = pictures,
                Looked = ocrPages > 0,
                Pages = count,
                Skipped = skipped
            };
        }

        // ----- pdfium page objects -----

        private sealed class Box { public double X0, Y0, X1, Y1; }

        /// <summary>
        /// Builds word items from Pdfium characters: whitespace ends a word, and a line or column
        /// jump also ends one. PageText.ToLines then groups the items into lines.
        /// </summary>
        private static PageLines TextLayer(IntPtr page, double width, double height)
        {
            var items = new List<Item>();
            var text = Pdfium.FPDFText_LoadPage(page);
            // A page whose text cannot be loaded yields no lines but keeps its size, so it can
            // still be judged for scanning.
            if (text == IntPtr.Zero) return new PageLines { Width = width, Height = height };

            try
            {
                int count = Pdfium.FPDFText_CountChars(text);
                var sb = new StringBuilder();
                double x0 = 0, x1 = 0, y = 0, h = 0;
                void Flush()
                {
                    // Items take the first character's height, or 10 when none is known, and never
                    // a negative width.
                    if (sb.Length > 0) items.Add(new Item(sb.ToString(), x0, y, Math.Max(0, x1 - x0), h > 0 ? h : 10));
                    sb.Clear();
                }
                for (var i = 0; i < count; i++)
                {
                    uint ch = Pdfium.FPDFText_GetUnicode(text, i);
                    // Spaces, line breaks, tabs, no-break spaces, NUL and the two non-characters
                    // all end the current word without being added to it.
                    if (ch == 0x20 || ch == 0x0D || ch == 0x0A || ch == 0x09 || ch == 0xA0 || ch == 0 || ch == 0xFFFE || ch == 0xFFFF) { Flush(); continue; }
                    double left, right, bottom, top;
                    // Characters without a box are skipped and neither start nor end a word.
                    if (Pdfium.FPDFText_GetCharBox(text, i, out left, out right, out bottom, out top) == 0) continue;
                    double ox, oy;
                    Pdfium.FPDFText_GetCharOrigin(text, i, out ox, out oy);
                    // PDF y grows upward, so the origin is flipped to a top-down y that matches
                    // the picture boxes.
                    var charY = height - oy;
                    // The word is split when the baseline moves more than max(2, h/2), or when the
                    // character starts left of the word's right edge by more than max(2, h).
                    // Example: with h 10, a 6-unit drop or stepping back past x1 - 10 splits it.
                    if (sb.Length > 0 && (Math.Abs(charY - y) > Math.Max(2, 0.5 * h) || left < x1 - Math.Max(2, h))) Flush();
                    // Values above 0xFFFF become a surrogate pair, which is why the
                    // first-character check compares against c.Length.
                    var c = ch > 0xFFFF ? char.ConvertFromUtf32((int)ch) : ((char)ch).ToString();
                    // The first character fixes the word's left edge and baseline. Its height is
                    // the font size, or the box height when the size is not positive.
                    if (sb.Length == 0) { x0 = left; y = charY; var fs = Pdfium.FPDFText_GetFontSize(text, i); h = fs > 0 ? fs : top - bottom; }
                    sb.Append(c);
                    x1 = Math.Max(x1, right);
                    if (sb.Length == c.Length) x1 = right; // first character keeps its own right edge
                }
                Flush();
            }
            finally { Pdfium.FPDFText_ClosePage(text); }

            return new PageLines { Lines = PageText.ToLines(items), Width = width, Height = height };
        }

        /// <summary>The page image area, merged in PDF space, and its share of the page.</summary>
        private static Tuple<Box, double> PictureArea(IntPtr page, double width, double height)
        {
            // Form objects are searched for images up to 8 levels deep.
            bool HasImage(IntPtr form, int depth)
            {
                var count = Pdfium.FPDFFormObj_CountObjects(form);
                for (var i = 0; i < count; i++)
                {
                    var obj = Pdfium.FPDFFormObj_GetObject(form, (uint)i);
                    var kind = Pdfium.FPDFPageObj_GetType(obj);
                    if (kind == Pdfium.ObjImage) return true;
                    if (kind == Pdfium.ObjForm && depth < 8 && HasImage(obj, depth + 1)) return true;
                }
                return false;
            }

            Box box = null;
            void Add(IntPtr obj)
            {
                float l, b, r, t;
                // Objects whose bounds cannot be read are ignored.
                if (Pdfium.FPDFPageObj_GetBounds(obj, out l, out b, out r, out t) == 0) return;
                // Converts bounds to top-down page space and clamps them to the page.
                var a = new Box
                {
                    X0 = Math.Max(0, l),
                    Y0 = Math.Max(0, height - t),
                    X1 = Math.Min(width, r),
                    Y1 = Math.Min(height, height - b)
                };
                // Only pictures at least 40% of the page wide and 12 units tall count, so small
                // pictures do not widen the area.
                if (a.X1 - a.X0 < width * 0.4 || a.Y1 - a.Y0 < 12) return;
                // The area is the union of all qualifying pictures.
                box = box == null ? a : new Box
                {
                    X0 = Math.Min(box.X0, a.X0), Y0 = Math.Min(box.Y0, a.Y0),
                    X1 = Math.Max(box.X1, a.X1), Y1 = Math.Max(box.Y1, a.Y1)
                };
            }

            var objects = Pdfium.FPDFPage_CountObjects(page);
            for (var i = 0; i < objects; i++)
            {
                var obj = Pdfium.FPDFPage_GetObject(page, i);
                var kind = Pdfium.FPDFPageObj_GetType(obj);
                if (kind == Pdfium.ObjImage || (kind == Pdfium.ObjForm && HasImage(obj, 0))) Add(obj);
            }
            // Coverage is the union's share of the page. Example: a 500 by 400 area on a 600 by
            // 800 page gives 200000 / 480000 ≈ 0.42.
            return Tuple.Create(box, box == null ? 0 : (box.X1 - box.X0) * (box.Y1 - box.Y0) / (width * height));
        }

        /// <summary>The page or its image area at <see cref="Ocr.OcrWidth"/>, on white.</summary>
        private Picture Draw(int index, Box box, double width, double height)
        {
            var crop = box ?? new Box { X0 = 0, Y0 = 0, X1 = width, Y1 = height };
            var w = crop.X1 - crop.X0;
            var h = crop.Y1 - crop.Y0;
            // The scale is the smallest of width to OcrWidth, height to 4000 pixels and 8×.
            // Example: a 612 by 792 page gives min(3.92, 5.05, 8) = 3.92, for a 2400 by 3106
            // bitmap.
            var scale = Math.Min(Ocr.OcrWidth / w, Math.Min(4000 / h, 8));
            int bw = Math.Max(1, (int)Math.Round(w * scale));
            int bh = Math.Max(1, (int)Math.Round(h * scale));

            lock (Pdfium.Lock)
            {
                var page = Pdfium.FPDF_LoadPage(_doc, index);
                if (page == IntPtr.Zero) throw new OwnFileError("broken");
                var bitmap = Pdfium.FPDFBitmap_Create(bw, bh, 0);
                if (bitmap == IntPtr.Zero) { Pdfium.FPDF_ClosePage(page); throw new OwnFileError("pixels"); }
                try
                {
                    // The bitmap is filled white before rendering, so transparent page areas scan
                    // as white.
                    Pdfium.FPDFBitmap_FillRect(bitmap, 0, 0, bw, bh, 0xFFFFFFFF);
                    // Scales the page and shifts it so the crop's top-left corner lands at the
                    // bitmap origin; anything outside the clip is not drawn.
                    var matrix = new Pdfium.FsMatrix
                    {
                        A = (float)scale, D = (float)scale,
                        E = (float)(-crop.X0 * scale), F = (float)(-crop.Y0 * scale)
                    };
                    var clip = new Pdfium.FsRect { Left = 0, Top = 0, Right = bw, Bottom = bh };
                    Pdfium.FPDF_RenderPageBitmapWithMatrix(bitmap, page, ref matrix, ref clip, 0);
                    var stride = Pdfium.FPDFBitmap_GetStride(bitmap);
                    var pixels = new byte[bw * 4 * bh];
                    var buffer = Pdfium.FPDFBitmap_GetBuffer(bitmap);
                    // Pdfium's stride can exceed bw*4, so rows are copied one at a time into a
                    // tightly packed buffer.
                    for (var y = 0; y < bh; y++) Marshal.Copy(buffer + y * stride, pixels, y * bw * 4, bw * 4);
                    return new Picture(bw, bh, pixels, bw * 4);
                }
                finally { Pdfium.FPDFBitmap_Destroy(bitmap); Pdfium.FPDF_ClosePage(page); }
            }
        }

        /// <summary>
        /// Zeroes each handle after releasing it, so repeated calls (from OpenPdf and then Dispose)
        /// do nothing further.
        /// </summary>
        private void Free()
        {
            if (_doc != IntPtr.Zero) { Pdfium.FPDF_CloseDocument(_doc); _doc = IntPtr.Zero; }
            if (_mem != IntPtr.Zero) { Marshal.FreeHGlobal(_mem); _mem = IntPtr.Zero; }
        }

        public void Dispose()
        {
            // Takes the Pdfium lock so closing cannot overlap a page being read or rendered.
            lock (Pdfium.Lock) Free();
        }
    }
}
