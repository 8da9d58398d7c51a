// Stand-in for the Tesseract OCR .NET wrapper: only the members the reader calls, handed on to libtesseract later.
using System;

namespace Tesseract
{
    /// <summary>A Tesseract engine loaded for one language from a data folder.</summary>
    public class TesseractEngine : IDisposable
    {
        public TesseractEngine(string datapath, string language, EngineMode engineMode)
        {
            throw new NotImplementedException();
        }

        public Page Process(Pix image)
        {
            throw new NotImplementedException();
        }

        public Page Process(Pix image, Rect region, PageSegMode pageSegMode)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }
}
