// Stand-in for the Tesseract OCR .NET wrapper: only the members the reader calls, handed on to libtesseract later.
using System;

namespace Tesseract
{
    /// <summary>An image in Leptonica's form, as Tesseract reads it.</summary>
    public class Pix : IDisposable
    {
        public int Width => throw new NotImplementedException();

        public int Height => throw new NotImplementedException();

        public static Pix LoadFromMemory(byte[] bytes)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }
}
