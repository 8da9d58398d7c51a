// Stand-in for the Tesseract OCR .NET wrapper (the "Tesseract" NuGet package, not served here): only the members the
// reader calls, handed on to libtesseract's C API (Debian: libtesseract5; Windows: the tesseract DLL beside the program).
using System;

namespace Tesseract
{
    /// <summary>An image as Tesseract reads it, held here as 8-bit grey pixels.</summary>
    public class Pix : IDisposable
    {
        private byte[] _grey;

        private Pix(int width, int height, byte[] grey, int resolution)
        {
            Width = width;
            Height = height;
            _grey = grey;
            Resolution = resolution;
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>Pixels per inch, 0 when the file does not say.</summary>
        internal int Resolution { get; }

        /// <summary>One byte per pixel, rows top to bottom.</summary>
        internal byte[] Grey => _grey ?? throw new ObjectDisposedException(nameof(Pix));

        /// <summary>Reads an uncompressed 24- or 32-bit BMP, the form the reader hands over.</summary>
        public static Pix LoadFromMemory(byte[] bytes)
        {
            if (bytes == null || bytes.Length < 54 || bytes[0] != 'B' || bytes[1] != 'M') throw new ArgumentException("Not a BMP image.");
            int offset = BitConverter.ToInt32(bytes, 10);
            int header = BitConverter.ToInt32(bytes, 14);
            int width = BitConverter.ToInt32(bytes, 18);
            int rows = BitConverter.ToInt32(bytes, 22);
            int bits = BitConverter.ToUInt16(bytes, 28);
            int compression = BitConverter.ToInt32(bytes, 30);
            int height = Math.Abs(rows);
            if (width <= 0 || height == 0 || (bits != 24 && bits != 32) || (compression != 0 && compression != 3))
                throw new ArgumentException("Only uncompressed 24- and 32-bit BMP images are read.");
            int stride = (bits * width + 31) / 32 * 4;
            if (offset < 0 || (long)offset + (long)stride * height > bytes.Length) throw new ArgumentException("The BMP image is cut short.");
            int step = bits / 8;
            var grey = new byte[width * height];
            for (int y = 0; y < height; y++)
            {
                // Rows are stored bottom-up unless the height is negative.
                int source = offset + (rows > 0 ? height - 1 - y : y) * stride;
                for (int x = 0; x < width; x++)
                {
                    int at = source + x * step;
                    grey[y * width + x] = (byte)((bytes[at] * 114 + bytes[at + 1] * 587 + bytes[at + 2] * 299) / 1000);
                }
            }
            int resolution = header >= 40 ? (int)Math.Round(BitConverter.ToInt32(bytes, 38) * 0.0254) : 0;
            return new Pix(width, height, grey, resolution);
        }

        public void Dispose()
        {
            _grey = null;
        }
    }
}
