// Stand-in for the Tesseract OCR .NET wrapper: only the members the reader calls, handed on to libtesseract later.
namespace Tesseract
{
    /// <summary>The level a result iterator steps or reports at.</summary>
    public enum PageIteratorLevel
    {
        TextLine = 2,
        Word = 3,
    }
}
