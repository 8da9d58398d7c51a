// Stand-in for the Tesseract OCR .NET wrapper (the "Tesseract" NuGet package, not served here): only the members the
// reader calls, handed on to libtesseract's C API (Debian: libtesseract5; Windows: the tesseract DLL beside the program).
using System;

namespace Tesseract
{
    /// <summary>Walks the recognised words and lines of a page.</summary>
    public class ResultIterator : IDisposable
    {
        private IntPtr _iterator;

        internal ResultIterator(IntPtr iterator)
        {
            _iterator = iterator;
        }

        /// <summary>The same iterator seen as a page iterator, for the calls about layout.</summary>
        private IntPtr Layout => _iterator == IntPtr.Zero ? IntPtr.Zero : Native.TessResultIteratorGetPageIterator(_iterator);

        public void Begin()
        {
            if (_iterator != IntPtr.Zero) Native.TessPageIteratorBegin(Layout);
        }

        public bool Next(PageIteratorLevel level)
        {
            return _iterator != IntPtr.Zero && Native.TessResultIteratorNext(_iterator, (int)level) != 0;
        }

        public bool IsAtBeginningOf(PageIteratorLevel level)
        {
            return _iterator != IntPtr.Zero && Native.TessPageIteratorIsAtBeginningOf(Layout, (int)level) != 0;
        }

        public bool TryGetBoundingBox(PageIteratorLevel level, out Rect bounds)
        {
            bounds = default;
            if (_iterator == IntPtr.Zero || Native.TessPageIteratorBoundingBox(Layout, (int)level, out var left, out var top, out var right, out var bottom) == 0) return false;
            bounds = Rect.FromCoords(left, top, right, bottom);
            return true;
        }

        /// <summary>The text of the element at this level; null when there is none.</summary>
        public string GetText(PageIteratorLevel level)
        {
            return _iterator == IntPtr.Zero ? null : Native.TakeText(Native.TessResultIteratorGetUTF8Text(_iterator, (int)level));
        }

        /// <summary>The confidence of the element at this level, from 0 to 100.</summary>
        public float GetConfidence(PageIteratorLevel level)
        {
            return _iterator == IntPtr.Zero ? 0 : Native.TessResultIteratorConfidence(_iterator, (int)level);
        }

        public void Dispose()
        {
            if (_iterator == IntPtr.Zero) return;
            Native.TessResultIteratorDelete(_iterator);
            _iterator = IntPtr.Zero;
        }
    }
}
