using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GT.Core.Typing;
using Tesseract;

namespace GT.Windows.Reader
{
    // An image held as opaque 32-bit BGR pixels: a rendered page or a photo
    // that was brought in.
    public sealed class Picture
    {
        public readonly int Width;
        public readonly int Height;
        public readonly int Stride;
        /// <summary>
        /// Kept as given, not copied, so later changes by the caller show through. Each row takes
        /// Stride bytes at 4 bytes per pixel.
        /// </summary>
        public readonly byte[] Pixels;

        public Picture(int width, int height, byte[] pixels, int stride)
        {
            Width = width;
            Height = height;
            Pixels = pixels;
            Stride = stride;
        }

        // Tesseract's input: the pixels encoded as a 24-bit BMP.
        public Pix ToPix()
        {
            var raw = BitmapSource.Create(Width, Height, 96, 96,
                PixelFormats.Bgr32, null, Pixels, Stride);
            var encoder = new BmpBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(
                new FormatConvertedBitmap(raw, PixelFormats.Bgr24, null, 0)));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return Pix.LoadFromMemory(stream.ToArray());
            }
        }

        // Scaled down to at most 1000 pixels wide for the screen, and frozen.
        public BitmapSource Preview()
        {
            var raw = BitmapSource.Create(Width, Height, 96, 96,
                PixelFormats.Bgr32, null, Pixels, Stride);
            BitmapSource shown = raw;
            // A 2400-wide picture scales by 0.4167 to 1000 wide; 1000 or narrower is left as is.
            if (Width > 1000) shown = new TransformedBitmap(raw,
                new ScaleTransform(1000.0 / Width, 1000.0 / Width));
            var frozen = new WriteableBitmap(shown);
            // Frozen so the bitmap can be handed to the UI thread.
            frozen.Freeze();
            return frozen;
        }

        // A photograph brought in place of a scan or an export: the orientation
        // the camera recorded is applied, the picture is brought to a working
        // size, and any transparency is laid on white. Files that cannot be
        // decoded, and pictures with too many pixels, are reported as errors.
        public static Picture FromPhoto(byte[] bytes)
        {
            BitmapFrame frame;
            try
            {
                frame = BitmapDecoder.Create(new MemoryStream(bytes),
                    BitmapCreateOptions.PreservePixelFormat
                    | BitmapCreateOptions.IgnoreColorProfile,
                    BitmapCacheOption.OnLoad).Frames[0];
            }
            catch (Exception e) when (e is NotSupportedException
                || e is FileFormatException || e is ArgumentException
                || e is InvalidOperationException || e is IOException)
            {
                throw new OwnFileError("broken");
            }
            // Multiplied as long because 50000 × 50000 overflows int. 8000 × 5000 passes; 8001 ×
            // 5000 fails.
            if ((long)frame.PixelWidth * frame.PixelHeight > 40000000) throw new OwnFileError("pixels");
            BitmapSource upright = Upright(frame);
            // Fits within 2400 wide and 4000 high, and never enlarges past 2×. For example,
            // 6000×8000 becomes 2400×3200 (0.4), and 800×600 becomes 1600×1200 (2). This uses the
            // turned size.
            double factor = Math.Min(2, Math.Min(2400.0 / upright.PixelWidth,
                4000.0 / upright.PixelHeight));
            // Near 1, resampling is skipped.
            if (Math.Abs(factor - 1) > 0.001)
                upright = new TransformedBitmap(upright, new ScaleTransform(factor, factor));
            return OnWhite(upright);
        }

        // The camera wrote the orientation into the picture's EXIF; each of the
        // eight values maps to a fixed turn or flip that makes it upright.
        static BitmapSource Upright(BitmapFrame frame)
        {
            // This is the EXIF Orientation tag. When the tag is absent or the metadata cannot be
            // read, the value stays 1 and the picture is used as it is.
            int orientation = 1;
            try
            {
                var meta = frame.Metadata as BitmapMetadata;
                if (meta != null && meta.ContainsQuery("/app1/ifd/{ushort=274}"))
                    orientation = Convert.ToInt32(meta.GetQuery("/app1/ifd/{ushort=274}"));
            }
            catch (Exception) { }
            Transform turn;
            switch (orientation)
            {
                case 2: turn = new ScaleTransform(-1, 1); break;
                case 3: turn = new RotateTransform(180); break;
                case 4: turn = new ScaleTransform(1, -1); break;
                // The children apply in order: first the turn, then the mirror.
                case 5: turn = new TransformGroup { Children =
                    { new RotateTransform(90), new ScaleTransform(-1, 1) } }; break;
                case 6: turn = new RotateTransform(90); break;
                case 7: turn = new TransformGroup { Children =
                    { new RotateTransform(270), new ScaleTransform(-1, 1) } }; break;
                case 8: turn = new RotateTransform(270); break;
                default: return frame;
            }
            return new TransformedBitmap(frame, turn);
        }

        // Composites any transparency onto white, giving opaque 32-bit pixels.
        static Picture OnWhite(BitmapSource bmp)
        {
            var src = new FormatConvertedBitmap(bmp, PixelFormats.Bgra32, null, 0);
            int w = src.PixelWidth, h = src.PixelHeight, stride = w * 4;
            var raw = new byte[stride * h];
            src.CopyPixels(raw, stride, 0);
            for (int i = 0; i < raw.Length; i += 4)
            {
                int alpha = raw[i + 3];
                if (alpha == 255) continue;
                // This blends toward white. Alpha 0 gives 255, and alpha 128 over 0 gives 127
                // (integer division truncates).
                raw[i]     = (byte)((raw[i] * alpha + 255 * (255 - alpha)) / 255);
                raw[i + 1] = (byte)((raw[i + 1] * alpha + 255 * (255 - alpha)) / 255);
                raw[i + 2] = (byte)((raw[i + 2] * alpha + 255 * (255 - alpha)) / 255);
                raw[i + 3] = 255;
            }
            return new Picture(w, h, raw, stride);
        }
    }
}
