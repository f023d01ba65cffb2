/*
 * Runs each conversion job through its menu class against real files in a fresh temporary folder,
 * then checks the files and messages it leaves. Watchers from Windows answer the job's windows.
 * They are started before the click so they are already polling when a window opens, and their
 * Result waits until that window has been answered. Tests run one at a time, because a watcher
 * takes the first matching form open anywhere in the process.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using SharpShell.SharpContextMenu;
using Xunit;
using static DDJThumbnail.Tests.Pictures;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DDJThumbnail.Tests
{
    // Each job started as Explorer starts it: the class gets the selection, gives its menu, and the
    // user clicks the item.
    public class JobTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder, which Dispose
        /// removes.
        /// </summary>
        private readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        /// <summary>
        /// Make mixes fully transparent and opaque pixels, so the comparisons also check alpha.
        /// </summary>
        private readonly Bitmap picture = Make(6, 4);

        public void Dispose() => Directory.Delete(root, true);

        /// <summary>
        /// Creates the parent folders first, so names such as one/sub/b.ddj work.
        /// </summary>
        private string Write(string name, byte[] bytes)
        {
            string path = Path.Combine(root, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private string Folder(string name) => Directory.CreateDirectory(Path.Combine(root, name)).FullName;

        private static void Click(SharpContextMenu handler, params string[] paths) =>
            handler.GetMenu(paths).Items[0].PerformClick();

        [Fact]
        public void DdjMenuWritesPngBesideEachFileAndShowsFailures()
        {
            string first = Write("a.ddj", DDJCodec.EncodeDDJ(picture));
            string broken = Write("b.ddj", Broken);
            string last = Write("c.ddj", DDJCodec.EncodeDDJ(picture));
            var error = Windows.CloseMessage();

            Click(new DDJContextMenu(), first, broken, last);

            // Answer joins caption and message with ": ", so this is the caption DDJ Convert Error
            // and a message that starts with Error: .
            Assert.StartsWith("DDJ Convert Error: Error: ", error.Result);
            Assert.Equal(Pixels(picture), Pixels(Path.Combine(root, "a.png")));
            Assert.Equal(Pixels(picture), Pixels(Path.Combine(root, "c.png")));
            // The broken file in the middle gives no PNG but does not stop c.ddj from being
            // converted.
            Assert.False(File.Exists(Path.Combine(root, "b.png")));
        }

        [Fact]
        public void PngMenuWritesDdjBesideEachFileAndSkipsFailures()
        {
            // b.png holds only a PNG signature, so it cannot be read; a and c are written from
            // picture below.
            string[] paths = { Path.Combine(root, "a.png"), Write("b.png", new byte[] { 0x89, 0x50, 0x4E, 0x47 }), Path.Combine(root, "c.png") };
            picture.Save(paths[0]);
            picture.Save(paths[2]);

            Click(new PNGContextMenu(), paths);

            Assert.Equal(Pixels(picture), Pixels(DDJCodec.DecodeDDJ(File.ReadAllBytes(Path.Combine(root, "a.ddj")))));
            Assert.Equal(Pixels(picture), Pixels(DDJCodec.DecodeDDJ(File.ReadAllBytes(Path.Combine(root, "c.ddj")))));
            Assert.False(File.Exists(Path.Combine(root, "b.ddj")));
        }

        [Fact]
        public void FolderDdjMenuConvertsBothTreesIntoChosenFolderAndLogsFailures()
        {
            // Files sit at several depths in two selected folders, and each output keeps the
            // file's path relative to its own selected folder.
            Write("one/a.ddj", DDJCodec.EncodeDDJ(picture));
            Write("one/sub/b.ddj", DDJCodec.EncodeDDJ(picture));
            Write("two/deep/c.ddj", DDJCodec.EncodeDDJ(picture));
            string broken = Write("two/bad.ddj", Broken);
            string output = Folder("out");
            Windows.Pick(output, "OK");
            var summary = Windows.CloseMessage();

            Click(new FolderDDJContextMenu(), Path.Combine(root, "one"), Path.Combine(root, "two"));

            Assert.StartsWith("DDJ Converter: Conversion completed!\n\nSuccess: 3\nErrors: 1", summary.Result);
            foreach (string png in new[] { "a.png", "sub/b.png", "deep/c.png" })
                Assert.Equal(Pixels(picture), Pixels(Path.Combine(output, png)));
            // The log holds one line per failed file, beginning with its full path.
            Assert.StartsWith(broken + " (", File.ReadAllLines(Path.Combine(output, "_conversion_errors.log")).Single());
            Assert.False(File.Exists(Path.Combine(output, "bad.png")));
        }

        [Fact]
        public void FolderPngMenuConvertsBothTreesIntoChosenFolder()
        {
            picture.Save(Path.Combine(Folder("one/sub"), "a.png"));
            picture.Save(Path.Combine(Folder("two"), "b.png"));
            string output = Folder("out");
            Windows.Pick(output, "OK");
            var summary = Windows.CloseMessage();

            Click(new FolderPNGContextMenu(), Path.Combine(root, "one"), Path.Combine(root, "two"));

            Assert.StartsWith("DDJ Converter: Conversion completed!\n\nSuccess: 2\nErrors: 0", summary.Result);
            foreach (string ddj in new[] { "sub/a.ddj", "b.ddj" })
                Assert.Equal(Pixels(picture), Pixels(DDJCodec.DecodeDDJ(File.ReadAllBytes(Path.Combine(output, ddj)))));
            // Without failures, no log file is written.
            Assert.False(File.Exists(Path.Combine(output, "_conversion_errors.log")));
        }

        [Fact]
        public void FolderMenuStopsWithoutFilesOrWithoutFolder()
        {
            // An empty folder ends the job with a message before any folder dialog appears.
            var none = Windows.CloseMessage();
            Click(new FolderDDJContextMenu(), Folder("empty"));
            Assert.Equal("DDJ Converter: No DDJ files found in selected folder(s).", none.Result);

            Write("ddjs/a.ddj", DDJCodec.EncodeDDJ(picture));
            var cancelled = Windows.Pick(Folder("out"), "Cancel");
            Click(new FolderDDJContextMenu(), Path.Combine(root, "ddjs"));
            // Waits until Cancel is pressed, then gives any conversion that still ran time to
            // write before looking for PNGs.
            cancelled.Wait();
            Thread.Sleep(500);
            Assert.Empty(Directory.GetFiles(root, "*.png", SearchOption.AllDirectories));
        }

        [Fact]
        public void ThumbnailFitsTheSizeOrIsNull()
        {
            // Scale is min(16/64, 16/32) = 0.25, so 64x32 becomes 16x8.
            using (Bitmap wide = Make(64, 32))
            using (Bitmap thumbnail = new DDJThumbnailHandler().GetThumbnail(new MemoryStream(DDJCodec.EncodeDDJ(wide)), 16))
                Assert.Equal(new Size(16, 8), thumbnail.Size);
            // Broken passes DecodeDDJ's header checks, so the DDS decoding itself fails here, and
            // the handler is expected to give null instead of throwing.
            Assert.Null(new DDJThumbnailHandler().GetThumbnail(new MemoryStream(Broken), 16));
        }
    }
}
