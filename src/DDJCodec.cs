/*
 * Reads and writes DDJ textures. A DDJ file is a 20-byte header (the text "JMXVDDJ 1000", the
 * length of what follows it, and 3) in front of a whole DDS file. Decoding hands the DDS to Pfim
 * and copies its pixels into a Bitmap; encoding writes the Bitmap as an uncompressed 32-bit
 * A8R8G8B8 DDS, which decoding reads back pixel for pixel.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace DDJThumbnail
{
    public static class DDJCodec
    {
        private const string Signature = "JMXVDDJ 1000";
        private const int HeaderSize = 20;

        // 解码DDJ；width大于0时按比例缩小到width x width以内
        public static Bitmap DecodeDDJ(byte[] data, int width = 0)
        {
            // Bytes that are not a DDJ with a DDS inside give null, not an exception.
            if (data.Length < HeaderSize + 4 || Encoding.ASCII.GetString(data, 0, Signature.Length) != Signature
                || Encoding.ASCII.GetString(data, HeaderSize, 4) != "DDS ")
                return null;
            Bitmap bitmap;
            using (var image = Pfim.Pfim.FromStream(new MemoryStream(data, HeaderSize, data.Length - HeaderSize)))
            {
                PixelFormat format = image.Format == Pfim.ImageFormat.Rgba32 ? PixelFormat.Format32bppArgb
                    : image.Format == Pfim.ImageFormat.Rgb24 ? PixelFormat.Format24bppRgb
                    : throw new NotSupportedException($"DDS pixel format {image.Format} is not supported");
                bitmap = new Bitmap(image.Width, image.Height, format);
                BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, format);
                // Pfim's rows are BGR(A), as GDI+ keeps them, but the two strides may differ.
                for (int y = 0; y < image.Height; y++)
                    Marshal.Copy(image.Data, y * image.Stride, bits.Scan0 + y * bits.Stride, image.Width * image.BitsPerPixel / 8);
                bitmap.UnlockBits(bits);
            }
            if (width <= 0 || (bitmap.Width <= width && bitmap.Height <= width))
                return bitmap;
            double scale = Math.Min((double)width / bitmap.Width, (double)width / bitmap.Height);
            var thumbnail = new Bitmap(Math.Max(1, (int)Math.Round(bitmap.Width * scale)), Math.Max(1, (int)Math.Round(bitmap.Height * scale)));
            using (Graphics graphics = Graphics.FromImage(thumbnail))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(bitmap, 0, 0, thumbnail.Width, thumbnail.Height);
            }
            bitmap.Dispose();
            return thumbnail;
        }

        // 编码为DDJ：未压缩的32位A8R8G8B8 DDS
        public static byte[] EncodeDDJ(Bitmap bitmap)
        {
            int width = bitmap.Width, height = bitmap.Height;
            var pixels = new byte[width * height * 4];
            // Asking for 32-bit ARGB converts any pixel format, paletted and 24-bit included.
            BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < height; y++)
                Marshal.Copy(bits.Scan0 + y * bits.Stride, pixels, y * width * 4, width * 4);
            bitmap.UnlockBits(bits);
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Encoding.ASCII.GetBytes(Signature));
                writer.Write(128 + pixels.Length + 8);
                writer.Write(3);
                writer.Write(Encoding.ASCII.GetBytes("DDS "));
                // Header size, flags (caps, height, width, pitch, pixel format), height, width, pitch.
                foreach (int value in new[] { 124, 0x100F, height, width, width * 4 })
                    writer.Write(value);
                writer.Write(new byte[13 * 4]); // depth, mipmap count, reserved
                // Pixel format: size, flags (RGB with alpha), no FourCC, 32 bits, then the R, G, B
                // and A masks; then caps (texture).
                foreach (int value in new[] { 32, 0x41, 0, 32, 0xFF0000, 0xFF00, 0xFF, unchecked((int)0xFF000000), 0x1000 })
                    writer.Write(value);
                writer.Write(new byte[4 * 4]); // caps2, caps3, caps4, reserved
                writer.Write(pixels);
                return stream.ToArray();
            }
        }
    }
}
