/*
 * Stand-in for the SharpShell library: the base of a thumbnail handler. Explorer's COM calls are
 * not rebuilt; a host hands over the item's stream and the size through GetThumbnail.
 */
using System.Drawing;
using System.IO;

namespace SharpShell.SharpThumbnailHandler
{
    public abstract class SharpThumbnailHandler
    {
        protected Stream SelectedItemStream { get; private set; }

        protected abstract Bitmap GetThumbnailImage(uint width);

        // What Explorer does when it needs a thumbnail of the item at most width pixels wide.
        public Bitmap GetThumbnail(Stream selectedItemStream, uint width)
        {
            SelectedItemStream = selectedItemStream;
            return GetThumbnailImage(width);
        }
    }
}
