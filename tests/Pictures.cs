using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

namespace DDJThumbnail.Tests
{
    // Pictures and DDJ bytes that the tests make, and their pixels to compare.
    static class Pictures
    {
        public static Bitmap Make(int width, int height, PixelFormat format = PixelFormat.Format32bppArgb)
        {
            var bitmap = new Bitmap(width, height, format);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    bitmap.SetPixel(x, y, (x + y) % 3 == 0 ? Color.FromArgb(0, 0, 0, 0) : Color.FromArgb(255, x * 50 % 256, y * 80 % 256, 200));
            return bitmap;
        }

        public static int[] Pixels(Bitmap bitmap) =>
            Enumerable.Range(0, bitmap.Width * bitmap.Height).Select(i => bitmap.GetPixel(i % bitmap.Width, i / bitmap.Width).ToArgb()).ToArray();

        public static int[] Pixels(string path)
        {
            using (var bitmap = new Bitmap(path))
                return Pixels(bitmap);
        }

        // A DDJ around a DDS of the given FourCC and blocks.
        public static byte[] Ddj(int width, int height, string fourCC, byte[] blocks)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(Encoding.ASCII.GetBytes("JMXVDDJ 1000"));
            writer.Write(128 + blocks.Length + 8);
            writer.Write(3);
            writer.Write(Encoding.ASCII.GetBytes("DDS "));
            foreach (int value in new[] { 124, 0x81007, height, width, blocks.Length })
                writer.Write(value);
            writer.Write(new byte[13 * 4]);
            writer.Write(32);
            writer.Write(4);
            writer.Write(Encoding.ASCII.GetBytes(fourCC));
            writer.Write(new byte[5 * 4]);
            writer.Write(0x1000);
            writer.Write(new byte[4 * 4]);
            writer.Write(blocks);
            return stream.ToArray();
        }

        // A DDJ header and the start of a DDS that is cut short, which the DDS decoder rejects.
        public static readonly byte[] Broken = Encoding.ASCII.GetBytes("JMXVDDJ 1000\0\0\0\0\0\0\0\0DDS cut short");
    }
}
