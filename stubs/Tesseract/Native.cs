// Stand-in for the Tesseract OCR .NET wrapper (the "Tesseract" NuGet package, not served here): only the members the
// reader calls, handed on to libtesseract's C API (Debian: libtesseract5; Windows: the tesseract DLL beside the program).
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Tesseract
{
    /// <summary>The calls of libtesseract's C API that the stand-in uses.</summary>
    internal static class Native
    {
        private const string Library = "tesseract";

#if NET
        static Native()
        {
            // Debian ships only the versioned name of the library.
            NativeLibrary.SetDllImportResolver(typeof(Native).Assembly, (name, assembly, path) =>
            {
                if (name != Library) return IntPtr.Zero;
                foreach (var candidate in new[] { name, "libtesseract.so.5" })
                    if (NativeLibrary.TryLoad(candidate, assembly, path, out var handle)) return handle;
                return IntPtr.Zero;
            });
        }
#endif

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr TessBaseAPICreate();
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)] public static extern void TessBaseAPIDelete(IntPtr handle);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)] public static extern void TessBaseAPIEnd(IntPtr handle);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)] public static extern int TessBaseAPIInit2(IntPtr handle, byte[] datapath, byte[] language, int oem);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)] public static extern void TessBaseAPISetPageSegMode(IntPtr handle, int mode);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)] public static extern void TessBaseAPISetImage(IntPtr handle, byte[] pixels, int width, int height, int bytesPerPixel, int bytesPerLine);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)] public static extern void TessBaseAPISetSourceResolution(IntPtr handle, int ppi);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)] public static extern void TessBaseAPISetRectangle(IntPtr handle, int left, int top, int width, int height);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)] public static extern int TessBaseAPIRecognize(IntPtr handle, IntPtr monitor);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)] public static extern int TessBaseAPIMeanTextConf(IntPtr handle);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr TessBaseAPIGetUTF8Text(IntPtr handle);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr TessBaseAPIGetIterator(IntPtr handle);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)] public static extern void TessBaseAPIClear(IntPtr handle);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)] public static extern void TessDeleteText(IntPtr text);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)] public static extern void TessResultIteratorDelete(IntPtr iterator);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)] public static extern int TessResultIteratorNext(IntPtr iterator, int level);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr TessResultIteratorGetUTF8Text(IntPtr iterator, int level);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)] public static extern float TessResultIteratorConfidence(IntPtr iterator, int level);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr TessResultIteratorGetPageIterator(IntPtr iterator);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)] public static extern void TessPageIteratorBegin(IntPtr iterator);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)] public static extern int TessPageIteratorIsAtBeginningOf(IntPtr iterator, int level);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)] public static extern int TessPageIteratorBoundingBox(IntPtr iterator, int level, out int left, out int top, out int right, out int bottom);

        /// <summary>A C string for the library: UTF-8, ending in a zero byte.</summary>
        public static byte[] Utf8(string text) => Encoding.UTF8.GetBytes((text ?? "") + "\0");

        /// <summary>A UTF-8 string the library made, freed after reading; null for none.</summary>
        public static string TakeText(IntPtr text)
        {
            if (text == IntPtr.Zero) return null;
            try
            {
                var length = 0;
                while (Marshal.ReadByte(text, length) != 0) length++;
                var bytes = new byte[length];
                Marshal.Copy(text, bytes, 0, length);
                return Encoding.UTF8.GetString(bytes);
            }
            finally { TessDeleteText(text); }
        }
    }
}
