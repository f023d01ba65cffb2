/*
 * Gives Explorer a thumbnail for each .ddj file: the selected item's stream is read fully into
 * memory and the bytes go to the DDJ decoder along with the requested size. Any failure returns
 * null, so no exception leaves the handler.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;
using SharpShell.Attributes;
using SharpShell.SharpThumbnailHandler;

namespace DDJThumbnail
{
    [ComVisible(true)]
    [Guid("A1B2C3D4-1234-5678-9ABC-DEF012345678")]
    [COMServerAssociation(AssociationType.ClassOfExtension, ".ddj")]
    public class DDJThumbnailHandler : SharpThumbnailHandler
    {
        protected override Bitmap GetThumbnailImage(uint width)
        {
            try
            {
                using (var stream = SelectedItemStream)
                {
                    using (var ms = new MemoryStream())
                    {
                        // The decoder takes a byte array, so the whole stream is buffered before
                        // decoding.
                        stream.CopyTo(ms);
                        byte[] bytes = ms.ToArray();
                        return DDJCodec.DecodeDDJ(bytes, (int)width);
                    }
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
