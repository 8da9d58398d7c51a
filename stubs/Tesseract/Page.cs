// Stand-in for the Tesseract OCR .NET wrapper: only the members the reader calls, handed on to libtesseract later.
using System;

namespace Tesseract
{
    /// <summary>The recognition result of one image.</summary>
    public class Page : IDisposable
    {
        public float GetMeanConfidence()
        {
            throw new NotImplementedException();
        }

        public ResultIterator GetIterator()
        {
            throw new NotImplementedException();
        }

        public string GetText()
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }
}
