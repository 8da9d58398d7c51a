// Stand-in for the Tesseract OCR .NET wrapper (the "Tesseract" NuGet package, not served here): only the members the
// reader calls, handed on to libtesseract's C API (Debian: libtesseract5; Windows: the tesseract DLL beside the program).
namespace Tesseract
{
    /// <summary>How Tesseract splits an image into text before reading it.</summary>
    public enum PageSegMode
    {
        SingleWord = 8,
    }
}
