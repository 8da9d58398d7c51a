// Stand-in for the Tesseract OCR .NET wrapper (the "Tesseract" NuGet package, not served here): only the members the
// reader calls, handed on to libtesseract's C API (Debian: libtesseract5; Windows: the tesseract DLL beside the program).
namespace Tesseract
{
    /// <summary>The level a result iterator steps or reports at.</summary>
    public enum PageIteratorLevel
    {
        TextLine = 2,
        Word = 3,
    }
}
