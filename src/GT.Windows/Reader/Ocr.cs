/*
 * Reads one rendered page image with Tesseract and turns the result into lines, a list of doubtful
 * words and a list of rows dropped as noise. Read runs the model for the preferred language first.
 * When the page's mean confidence is below Sure, it also runs the other model and keeps whichever
 * pass scored higher. On a Hindi result, Numbers re-reads words that may be numbers with the
 * English model and edits them in place before the rows are filtered. Engines are created lazily
 * per Tesseract code, cached in _engines and released together by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using GT.Core.Reader;
using GT.Core.Text;
using GT.Core.Typing;
using Tesseract;

namespace GT.Windows.Reader
{
    /// <summary>One page as the boxes the reader stack works on; <see cref="Language"/> is what the
    /// pass settled on.</summary>
    public sealed class OcrPage : PageLines
    {
        /// <summary>
        /// Selector form of the pass that won: either the value passed as prefer, or the other
        /// language when the second pass scored higher.
        /// </summary>
        public string Language;
        /// <summary>
        /// Distinct trimmed word texts from kept rows that Read flags as uncertain.
        /// </summary>
        public List<string> Doubtful = new List<string>();
        /// <summary>
        /// Joined text of each row dropped because its average word confidence was below 55.
        /// </summary>
        public List<string> Noise = new List<string>();
    }

    /// <summary>The offline scan. It reads a rendered photo or pdf page with Tesseract and returns
    /// its lines, the words it is unsure of and the rows it dropped as noise.</summary>
    public sealed class Ocr : IDisposable
    {
        /// <summary>
        /// Target pixel width that OpenedFile.Draw renders PDF pages to before they are scanned.
        /// </summary>
        public const int OcrWidth = 2400;

        /// <summary>
        /// Threshold on Tesseract's 0..100 scale. A page mean below it triggers the second language
        /// pass, and a word below it is marked doubtful.
        /// </summary>
        private const double Sure = 65;
        /// <summary>
        /// Caps how many words a Numbers call re-reads, because each one costs a separate engine
        /// pass.
        /// </summary>
        private const int MaxNumbers = 60;
        private static readonly Regex LetterOrNumber = new Regex(@"[\p{L}\p{N}]");
        private static readonly Regex Number = new Regex(@"\p{N}");

        private readonly CancellationToken _stop;
        /// <summary>
        /// Keyed by Tesseract code ("hin" or "eng"). Each engine is loaded once and reused for
        /// every later page read through this instance.
        /// </summary>
        private readonly Dictionary<string, TesseractEngine> _engines = new Dictionary<string, TesseractEngine>();

        public Ocr(CancellationToken stop) { _stop = stop; }

        // ----- pack-side boxes -----

        private sealed class OcrWord
        {
            public string Text;
            public double Confidence;
            public Rect Box;
        }

        private sealed class OcrRow
        {
            public Rect Box;
            public List<OcrWord> Words = new List<OcrWord>();
        }

        private sealed class Data
        {
            public double Confidence;
            public List<OcrRow> Rows = new List<OcrRow>();
        }

        // ----- languages -----

        /// <summary>tesseract's own language codes. The selector forms are the pack's.</summary>
        private static string Code(string language)
        {
            // Any value other than "hindi", including unknown ones, falls back to the English
            // model.
            return language == "hindi" ? "hin" : "eng";
        }

        // ----- runtime files -----

        /// <summary>First use unpacks the two bundled models into the data folder, once.</summary>
        private static string DataDir()
        {
            var dir = System.IO.Path.Combine(Services.DataDir, "reader", "v1", "tessdata");
            System.IO.Directory.CreateDirectory(dir);
            foreach (var code in new[] { "hin", "eng" })
            {
                var file = System.IO.Path.Combine(dir, code + ".traineddata");
                // A model is unpacked only when absent. The data is written to a ".part" file and
                // renamed only after decompression finishes, so an interrupted unpack leaves
                // nothing that this Exists check would accept.
                if (System.IO.File.Exists(file)) continue;
                var pack = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tessdata", code + ".traineddata.gz");
                var part = file + ".part";
                using (var gzip = new System.IO.Compression.GZipStream(System.IO.File.OpenRead(pack),
                    System.IO.Compression.CompressionMode.Decompress))
                using (var output = System.IO.File.Create(part)) gzip.CopyTo(output);
                System.IO.File.Move(part, file);
            }
            return dir;
        }

        private TesseractEngine Engine(string code)
        {
            TesseractEngine engine;
            if (_engines.TryGetValue(code, out engine)) return engine;
            // Engine creation failures become OwnFileError: "runtime" when IsMissingRuntime says
            // native libraries cannot load, otherwise "load". Cancellation is left to propagate
            // unchanged.
            try { engine = new TesseractEngine(DataDir(), code, EngineMode.LstmOnly); }
            catch (System.Exception ex) when (IsMissingRuntime(ex)) { throw new OwnFileError("runtime"); }
            catch (System.Exception ex) when (!(ex is OperationCanceledException)) { throw new OwnFileError("load"); }
            // Cached only after a successful load, so a failed load is retried on the next call.
            _engines[code] = engine;
            return engine;
        }

        /// <summary>Does a failure come from a native library the machine cannot load? Only asked
        /// when the Visual C++ runtime files are missing from the system folder.</summary>
        private static bool IsMissingRuntime(System.Exception ex)
        {
            // When every required runtime DLL is present (including vcruntime140_1.dll in a 64-bit
            // process), the answer is false whatever the exception says.
            if (new[] { "vcruntime140.dll", "msvcp140.dll" }.All(file =>
                System.IO.File.Exists(System.IO.Path.Combine(Environment.SystemDirectory, file))))
            {
                // A 64-bit process also needs vcruntime140_1.dll.
                if (!Environment.Is64BitProcess ||
                    System.IO.File.Exists(System.IO.Path.Combine(Environment.SystemDirectory, "vcruntime140_1.dll")))
                    return false;
            }
            // Walks the whole InnerException chain, because the load error is often wrapped by the
            // engine constructor.
            for (var node = ex; node != null; node = node.InnerException)
            {
                if (node is DllNotFoundException || node is BadImageFormatException ||
                    node is EntryPointNotFoundException ||
                    node.Message.IndexOf("Failed to find library", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    node.Message.IndexOf("LoadLibrary", StringComparison.OrdinalIgnoreCase) >= 0) return true;
            }
            return false;
        }

        // ----- recognition -----

        private Data Run(string code, Pix pic)
        {
            _stop.ThrowIfCancellationRequested();
            using (var page = Engine(code).Process(pic))
            {
                // GetMeanConfidence is 0..1, so it is scaled by 100 to compare with Sure and with
                // the per-word confidences, which are already on 0..100.
                var result = new Data { Confidence = page.GetMeanConfidence() * 100 };
                using (var iterator = page.GetIterator())
                {
                    iterator.Begin();
                    OcrRow row = null;
                    do
                    {
                        var text = iterator.GetText(PageIteratorLevel.Word);
                        // In a do-while, continue jumps to the Next condition, so null words are
                        // skipped without stalling the iterator.
                        if (text == null) continue;
                        // A new row starts on the first word seen and whenever the iterator sits
                        // at the start of a text line; all following words join that row.
                        if (row == null || iterator.IsAtBeginningOf(PageIteratorLevel.TextLine))
                        {
                            row = new OcrRow();
                            Rect line;
                            // If the line box cannot be read, the row keeps a default Rect, and
                            // its Line geometry is then zero.
                            if (iterator.TryGetBoundingBox(PageIteratorLevel.TextLine, out line)) row.Box = line;
                            result.Rows.Add(row);
                        }
                        Rect box;
                        // The return value is ignored, so a word without a box keeps a default
                        // Rect, which Numbers later skips because the padded area clamps to
                        // nothing usable or is read as a corner region.
                        iterator.TryGetBoundingBox(PageIteratorLevel.Word, out box);
                        row.Words.Add(new OcrWord { Text = text, Confidence = iterator.GetConfidence(PageIteratorLevel.Word), Box = box });
                    } while (iterator.Next(PageIteratorLevel.Word));
                }
                return result;
            }
        }

        /// <summary>One page, read in the preferred language and, when unsure, in the other one too.</summary>
        public OcrPage Read(Picture picture, string prefer)
        {
            using (var pic = picture.ToPix())
            {
                var code = prefer;
                var data = Run(Code(code), pic);
                // Example: prefer "english" gives a mean of 50 (below 65), the Hindi pass gives
                // 58, so data and code switch to the Hindi pass.
                if (data.Confidence < Sure)
                {
                    var other = prefer == "hindi" ? "english" : "hindi";
                    var second = Run(Code(other), pic);
                    // Strictly greater, so a tie keeps the preferred language.
                    if (second.Confidence > data.Confidence) { data = second; code = other; }
                }
                // Numbers mutates the same OcrWord objects held by data.Rows, so its corrections
                // show up in the lines built below.
                if (code == "hindi") Numbers(pic, data.Rows.SelectMany(r => r.Words).ToList());

                var page = new OcrPage { Width = picture.Width, Height = picture.Height, Language = code };
                var doubtful = new List<string>();
                foreach (var row in data.Rows)
                {
                    var words = row.Words.Where(w => Js.Trim(w.Text).Length > 0).ToList();
                    if (words.Count == 0) continue;
                    // Rows with a low average are treated as noise. Example: word confidences 40,
                    // 60 and 50 average 50, which is below 55, so the row goes to Noise instead of
                    // Lines.
                    if (words.Sum(w => w.Confidence) / words.Count < 55)
                    {
                        page.Noise.Add(string.Join(" ", words.Select(w => Js.Trim(w.Text))));
                        continue;
                    }
                    foreach (var word in words)
                        if (word.Confidence < Sure && LetterOrNumber.IsMatch(word.Text) || code == "hindi" && Number.IsMatch(word.Text))
                            doubtful.Add(Js.Trim(word.Text));
                    // Line geometry comes from the row's box: X0/X1 are its left and right pixel
                    // edges, Y its top and H its height.
                    page.Lines.Add(new Line { Text = string.Join(" ", words.Select(w => Js.Trim(w.Text))),
                        X0 = row.Box.X1, X1 = row.Box.X2, Y = row.Box.Y1, H = row.Box.Y2 - row.Box.Y1 });
                }
                page.Doubtful = doubtful.Distinct().ToList();
                return page;
            }
        }

        /// <summary>Again on a Hindi page: each word that may be a number is read once more with the
        /// English model, one word at a time, and kept when it reads as a number.</summary>
        private void Numbers(Pix pic, List<OcrWord> words)
        {
            // The candidate test comes from PageText, and Take keeps at most MaxNumbers candidates
            // in reading order.
            var doubted = words.Where(w => PageText.MaybeNumber(w.Text, w.Confidence)).Take(MaxNumbers).ToList();
            if (doubted.Count == 0) return;
            TesseractEngine engine;
            // If the English model cannot load, number correction is skipped and the Hindi reading
            // stands.
            try { engine = Engine("eng"); }
            catch (OwnFileError) { return; }
            foreach (var word in doubted)
            {
                _stop.ThrowIfCancellationRequested();
                // The word box is padded by 8 pixels on each side and clamped to the image bounds.
                int x0 = Math.Max(0, word.Box.X1 - 8), y0 = Math.Max(0, word.Box.Y1 - 8);
                int x1 = Math.Min(pic.Width, word.Box.X2 + 8), y1 = Math.Min(pic.Height, word.Box.Y2 + 8);
                // A box that collapses after clamping, or that lies outside the image, is skipped.
                if (x1 <= x0 || y1 <= y0) continue;
                // The region is recognized in single-word mode, so Tesseract treats it as one
                // token instead of laying out a page.
                using (var page = engine.Process(pic, Rect.FromCoords(x0, y0, x1, y1), PageSegMode.SingleWord))
                {
                    var text = Js.Trim(page.GetText() ?? "");
                    double confidence = page.GetMeanConfidence() * 100;
                    // The word is replaced only when PageText accepts the reading as a number;
                    // otherwise the Hindi text and its confidence stay.
                    if (PageText.IsNumber(text, confidence)) { word.Text = text; word.Confidence = confidence; }
                }
            }
        }

        // ----- IDisposable -----

        public void Dispose()
        {
            // Releases every cached engine and empties the cache, so a later Read would load fresh
            // engines.
            foreach (var e in _engines.Values) e.Dispose();
            _engines.Clear();
        }
    }
}
