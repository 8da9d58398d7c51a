// Stand-in for the Tesseract OCR .NET wrapper (the "Tesseract" NuGet package, not served here): only the members the
// reader calls, handed on to libtesseract's C API (Debian: libtesseract5; Windows: the tesseract DLL beside the program).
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
            return new Rect { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2 };
        }
    }
}
