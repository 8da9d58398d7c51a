/*
 * Binds the PDFium functions the reader uses through P/Invoke. Init loads pdfium.dll by full path
 * from an x64 or x86 folder chosen by process bitness, then calls FPDF_InitLibrary once. Every
 * other entry here assumes that Init has already succeeded. Lock is public, so callers can take
 * the same lock.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace GT.Windows.Reader
{
    // The PDFium boundary. Only the calls the reader needs are bound: load from
    // memory, count pages, read each page's characters with their geometry,
    // walk page objects (images and forms), and render into bitmaps. The
    // library is loaded by full path from the x64/ or x86/ folder beside the
    // program.
    internal static class Pdfium
    {
        /// <summary>
        /// Read and written only under Lock, and set only after both the load and the init succeed.
        /// A failed load leaves it false, so the next call tries again.
        /// </summary>
        static bool _ready;

        public static bool Init()
        {
            // Serializes first calls so FPDF_InitLibrary cannot run twice.
            lock (Lock)
            {
                if (_ready) return true;
                // For example, a 64-bit process looks for BaseDirectory\x64\pdfium.dll.
                var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    Environment.Is64BitProcess ? "x64" : "x86");
                // With the altered search path, the DLL's own dependencies are looked up in its
                // folder first. On failure Init returns false without initializing PDFium.
                if (LoadLibraryEx(Path.Combine(dir, Dll), IntPtr.Zero,
                        LoadWithAlteredSearchPath) == IntPtr.Zero) return false;
                FPDF_InitLibrary();
                _ready = true;
                return true;
            }
        }

        public static readonly object Lock = new object();

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr LoadLibraryEx(string path, IntPtr file, uint flags);
        const uint LoadWithAlteredSearchPath = 0x00000008;
        const string Dll = "pdfium.dll";

        // FPDF_OBJECT_IMAGE, FPDF_OBJECT_FORM.
        public const int ObjImage = 3;
        public const int ObjForm = 5;

        // FPDF_GetLastError codes: FPDF_ERR_FILE, FPDF_ERR_FORMAT, FPDF_ERR_PASSWORD.
        public const uint ErrPassword = 4;
        public const uint ErrFormat = 3;
        public const uint ErrFile = 2;

        [DllImport(Dll)] static extern void FPDF_InitLibrary();

        /// <summary>
        /// Returns IntPtr.Zero on failure, and FPDF_GetLastError then gives one of the codes above.
        /// PDFium reads the buffer without copying it, so the memory must stay valid until
        /// FPDF_CloseDocument. The password is passed as an ANSI C string.
        /// </summary>
        [DllImport(Dll)]
        public static extern IntPtr FPDF_LoadMemDocument(IntPtr data, int size,
            [MarshalAs(UnmanagedType.LPStr)] string password);

        [DllImport(Dll)] public static extern void FPDF_CloseDocument(IntPtr doc);

        [DllImport(Dll)] public static extern uint FPDF_GetLastError();

        [DllImport(Dll)] public static extern int FPDF_GetPageCount(IntPtr doc);

        [DllImport(Dll)] public static extern IntPtr FPDF_LoadPage(IntPtr doc, int index);
        [DllImport(Dll)] public static extern void FPDF_ClosePage(IntPtr page);
        [DllImport(Dll)] public static extern float FPDF_GetPageWidthF(IntPtr page);
        [DllImport(Dll)] public static extern float FPDF_GetPageHeightF(IntPtr page);

        [DllImport(Dll)] public static extern IntPtr FPDFText_LoadPage(IntPtr page);
        [DllImport(Dll)] public static extern void FPDFText_ClosePage(IntPtr text);
        [DllImport(Dll)] public static extern int FPDFText_CountChars(IntPtr text);
        [DllImport(Dll)] public static extern uint FPDFText_GetUnicode(IntPtr text, int index);
        [DllImport(Dll)] public static extern int FPDFText_IsGenerated(IntPtr text, int index);
        [DllImport(Dll)] public static extern double FPDFText_GetFontSize(IntPtr text, int index);

        /// <summary>
        /// Returns nonzero on success. The out order here is left, right, bottom, top, unlike
        /// FPDFPageObj_GetBounds, which uses left, bottom, right, top.
        /// </summary>
        [DllImport(Dll)]
        public static extern int FPDFText_GetCharBox(IntPtr text, int index,
            out double left, out double right, out double bottom, out double top);

        [DllImport(Dll)]
        public static extern int FPDFText_GetCharOrigin(IntPtr text, int index,
            out double x, out double y);

        [DllImport(Dll)] public static extern int FPDFPage_CountObjects(IntPtr page);
        [DllImport(Dll)] public static extern IntPtr FPDFPage_GetObject(IntPtr page, int index);
        [DllImport(Dll)] public static extern int FPDFPageObj_GetType(IntPtr obj);

        [DllImport(Dll)]
        public static extern int FPDFPageObj_GetBounds(IntPtr obj,
            out float left, out float bottom, out float right, out float top);

        [DllImport(Dll)] public static extern int FPDFFormObj_CountObjects(IntPtr form);

        [DllImport(Dll)]
        public static extern IntPtr FPDFFormObj_GetObject(IntPtr form, uint index);

        /// <summary>
        /// A nonzero alpha gives BGRA and zero gives BGRx, both 4 bytes per pixel. Row length comes
        /// from FPDFBitmap_GetStride.
        /// </summary>
        [DllImport(Dll)]
        public static extern IntPtr FPDFBitmap_Create(int width, int height, int alpha);

        [DllImport(Dll)]
        public static extern void FPDFBitmap_FillRect(IntPtr bitmap, int left, int top,
            int width, int height, uint color);

        [DllImport(Dll)] public static extern IntPtr FPDFBitmap_GetBuffer(IntPtr bitmap);
        [DllImport(Dll)] public static extern int FPDFBitmap_GetStride(IntPtr bitmap);
        [DllImport(Dll)] public static extern void FPDFBitmap_Destroy(IntPtr bitmap);

        /// <summary>
        /// The matrix maps page points to bitmap pixels, and the clip is given in bitmap pixels.
        /// </summary>
        [DllImport(Dll)]
        public static extern void FPDF_RenderPageBitmapWithMatrix(IntPtr bitmap, IntPtr page,
            ref FsMatrix matrix, ref FsRect clip, int flags);

        /// <summary>
        /// Marshaled in declaration order, so these field orders must match PDFium's a to f matrix
        /// and its left, top, right, bottom rectangle.
        /// </summary>
        public struct FsMatrix { public float A, B, C, D, E, F; }
        public struct FsRect { public float Left, Top, Right, Bottom; }
    }
}
