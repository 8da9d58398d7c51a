// Stand-in for the Tesseract OCR .NET wrapper (the "Tesseract" NuGet package, not served here): only the members the
// reader calls, handed on to libtesseract's C API (Debian: libtesseract5; Windows: the tesseract DLL beside the program).
using System;

namespace Tesseract
{
    /// <summary>A Tesseract engine loaded for one language from a data folder.</summary>
    public class TesseractEngine : IDisposable
    {
        private const int AutoSegmentation = 3;

        private IntPtr _handle;
        private Page _page;

        /// <summary>Loads <paramref name="language"/>.traineddata from the folder <paramref name="datapath"/>.</summary>
        public TesseractEngine(string datapath, string language, EngineMode engineMode)
        {
            _handle = Native.TessBaseAPICreate();
            if (Native.TessBaseAPIInit2(_handle, Native.Utf8(datapath), Native.Utf8(language), (int)engineMode) != 0)
            {
                Native.TessBaseAPIDelete(_handle);
                _handle = IntPtr.Zero;
                throw new InvalidOperationException("Tesseract could not load the language '" + language + "' from " + datapath + ".");
            }
        }

        /// <summary>Reads the whole image, finding its blocks and lines itself.</summary>
        public Page Process(Pix image)
        {
            return Run(image, null, AutoSegmentation);
        }

        /// <summary>Reads one part of the image, split as <paramref name="pageSegMode"/> says.</summary>
        public Page Process(Pix image, Rect region, PageSegMode pageSegMode)
        {
            return Run(image, region, (int)pageSegMode);
        }

        private Page Run(Pix image, Rect? region, int mode)
        {
            if (_handle == IntPtr.Zero) throw new ObjectDisposedException(nameof(TesseractEngine));
            if (_page != null && !_page.Disposed) throw new InvalidOperationException("Only one image can be read at a time: dispose the last page first.");
            Native.TessBaseAPISetPageSegMode(_handle, mode);
            Native.TessBaseAPISetImage(_handle, image.Grey, image.Width, image.Height, 1, image.Width);
            if (image.Resolution > 0) Native.TessBaseAPISetSourceResolution(_handle, image.Resolution);
            if (region is Rect r) Native.TessBaseAPISetRectangle(_handle, r.X1, r.Y1, r.X2 - r.X1, r.Y2 - r.Y1);
            if (Native.TessBaseAPIRecognize(_handle, IntPtr.Zero) != 0)
            {
                Native.TessBaseAPIClear(_handle);
                throw new InvalidOperationException("Tesseract could not read the image.");
            }
            _page = new Page(_handle);
            return _page;
        }

        public void Dispose()
        {
            if (_handle == IntPtr.Zero) return;
            _page?.Dispose();
            Native.TessBaseAPIEnd(_handle);
            Native.TessBaseAPIDelete(_handle);
            _handle = IntPtr.Zero;
        }
    }
}
