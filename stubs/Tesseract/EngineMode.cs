// Stand-in for the Tesseract OCR .NET wrapper: only the members the reader calls, handed on to libtesseract later.
namespace Tesseract
{
    /// <summary>Which recognition engine Tesseract runs.</summary>
    public enum EngineMode
    {
        LstmOnly = 1,
    }
}
