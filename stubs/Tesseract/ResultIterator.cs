// Stand-in for the Tesseract OCR .NET wrapper: only the members the reader calls, handed on to libtesseract later.
using System;

namespace Tesseract
{
    /// <summary>Walks the recognised words and lines of a page.</summary>
    public class ResultIterator : IDisposable
    {
        public void Begin()
        {
            throw new NotImplementedException();
        }

        public bool Next(PageIteratorLevel level)
        {
            throw new NotImplementedException();
        }

        public bool IsAtBeginningOf(PageIteratorLevel level)
        {
            throw new NotImplementedException();
        }

        public bool TryGetBoundingBox(PageIteratorLevel level, out Rect bounds)
        {
            throw new NotImplementedException();
        }

        public string GetText(PageIteratorLevel level)
        {
            throw new NotImplementedException();
        }

        public float GetConfidence(PageIteratorLevel level)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }
}
