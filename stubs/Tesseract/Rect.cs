// Stand-in for the Tesseract OCR .NET wrapper: only the members the reader calls, handed on to libtesseract later.
using System;

namespace Tesseract
{
    /// <summary>A pixel box on an image, given by its corners.</summary>
    public struct Rect
    {
        public int X1;
        public int Y1;
        public int X2;
        public int Y2;

        public static Rect FromCoords(int x1, int y1, int x2, int y2)
        {
            throw new NotImplementedException();
        }
    }
}
