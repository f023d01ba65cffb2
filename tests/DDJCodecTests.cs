/*
 * Checks DDJCodec on its own output and on hand-built bytes: pixels survive a round trip, DXT1
 * blocks decode through Pfim, and malformed headers give null.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using Xunit;
using static DDJThumbnail.Tests.Pictures;

namespace DDJThumbnail.Tests
{
    public class DDJCodecTests
    {
        [Theory]
        [InlineData(PixelFormat.Format32bppArgb)]
        [InlineData(PixelFormat.Format24bppRgb)]
        public void EncodeThenDecodeKeepsEveryPixel(PixelFormat format)
        {
            using (Bitmap picture = Make(5, 3, format))
            {
                byte[] bytes = DDJCodec.EncodeDDJ(picture);

                Assert.Equal("JMXVDDJ 1000DDS ", Encoding.ASCII.GetString(bytes, 0, 12) + Encoding.ASCII.GetString(bytes, 20, 4));
                // The length field counts everything after the signature: for 5x3 pixels, 128 + 60
                // + 8 = 196, and the file is 208 bytes.
                Assert.Equal(bytes.Length - 12, BitConverter.ToInt32(bytes, 12));
                Assert.Equal(3, BitConverter.ToInt32(bytes, 16));
                // In the 24-bit case, both sides read every pixel as opaque.
                Assert.Equal(Pixels(picture), Pixels(DDJCodec.DecodeDDJ(bytes)));
                // A picture that already fits the thumbnail size stays as decoded.
                Assert.Equal(Pixels(picture), Pixels(DDJCodec.DecodeDDJ(bytes, 5)));
            }
        }

        [Fact]
        public void DecodesDxt1BlocksToTheirColours()
        {
            // Two 4x4 blocks side by side: red and blue in RGB565, every index on the first colour.
            byte[] blocks = { 0x00, 0xF8, 0, 0, 0, 0, 0, 0, 0x1F, 0x00, 0, 0, 0, 0, 0, 0 };

            // Pixels (3,3) and (4,0) sit on either side of the boundary between the two blocks.
            using (Bitmap bitmap = DDJCodec.DecodeDDJ(Ddj(8, 4, "DXT1", blocks)))
            {
                Assert.Equal(new Size(8, 4), bitmap.Size);
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(3, 3).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(4, 0).ToArgb());
            }
        }

        /// <summary>
        /// Each case fails a different check: too short, no "DDS " at byte 20, or a wrong
        /// signature.
        /// </summary>
        [Theory]
        [InlineData("JMXVDDJ 1000")]
        [InlineData("JMXVDDJ 1000\0\0\0\0\0\0\0\0PNG image follows")]
        [InlineData("JMXVDDJ 1001\0\0\0\0\0\0\0\0DDS ")]
        public void BytesThatAreNotDdjGiveNull(string text)
        {
            Assert.Null(DDJCodec.DecodeDDJ(Encoding.ASCII.GetBytes(text)));
        }
    }
}
