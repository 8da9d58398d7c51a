// Stand-in for the Tesseract OCR .NET wrapper (the "Tesseract" NuGet package, not served here): only the members the
// reader calls, handed on to libtesseract's C API (Debian: libtesseract5; Windows: the tesseract DLL beside the program).
using System;

namespace Tesseract
{
    /// <summary>The recognition result of one image.</summary>
    public class Page : IDisposable
    {
        private readonly IntPtr _engine;

        internal Page(IntPtr engine)
        {
            _engine = engine;
        }

        internal bool Disposed { get; private set; }

        /// <summary>The mean confidence of the words, from 0 to 1.</summary>
        public float GetMeanConfidence()
        {
            return Native.TessBaseAPIMeanTextConf(Engine) / 100f;
        }

        public ResultIterator GetIterator()
        {
            return new ResultIterator(Native.TessBaseAPIGetIterator(Engine));
        }

        public string GetText()
        {
            return Native.TakeText(Native.TessBaseAPIGetUTF8Text(Engine)) ?? "";
        }

        private IntPtr Engine => Disposed ? throw new ObjectDisposedException(nameof(Page)) : _engine;

        /// <summary>Frees the result, so that the engine can read the next image.</summary>
        public void Dispose()
        {
            if (Disposed) return;
            Disposed = true;
            Native.TessBaseAPIClear(_engine);
        }
    }
}
