// Stand-in for the Tesseract OCR .NET wrapper: only the members the reader calls, handed on to libtesseract later.
namespace Tesseract
{
    /// <summary>How Tesseract splits an image into text before reading it.</summary>
    public enum PageSegMode
    {
        SingleWord = 8,
    }
}
