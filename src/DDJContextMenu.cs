/*
 * Adds a "Convert to PNG" command to the right-click menu of .ddj files. Each selected file is
 * decoded and saved as a PNG beside it with the same base name. A failure shows a message box for
 * that file, and the loop then goes on with the next one.
 */
using SharpShell.Attributes;
using SharpShell.SharpContextMenu;
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DDJThumbnail
{
    [ComVisible(true)]
    [Guid("B2C3D4E5-2345-6789-ABCD-EF0123456789")]
    [COMServerAssociation(AssociationType.ClassOfExtension, ".ddj")]
    public class DDJContextMenu : SharpContextMenu
    {
        protected override bool CanShowMenu()
        {
            // 简单只对已选文件显示菜单
            return true;
        }

        protected override ContextMenuStrip CreateMenu()
        {
            var menu = new ContextMenuStrip();

            var convertItem = new ToolStripMenuItem("Convert to PNG");
            convertItem.Click += (s, e) =>
            {
                ConvertToPng();
            };

            menu.Items.Add(convertItem);

            return menu;
        }

        private void ConvertToPng()
        {
            foreach (var path in SelectedItemPaths)
            {
                try
                {
                    var bytes = File.ReadAllBytes(path);
                    // 解码
                    // The using releases the bitmap when the save throws as well.
                    using (Bitmap bmp = DDJCodec.DecodeDDJ(bytes))
                    // A null bitmap writes nothing and shows no message for that file.
                    if (bmp != null)
                    {
                        // 输出到同目录，改后缀
                        string outPath = Path.ChangeExtension(path, ".png");
                        // ChangeExtension keeps the folder and base name, so "C:\tex\a.ddj"
                        // becomes "C:\tex\a.png"; an existing PNG of that name is written over.
                        bmp.Save(outPath, System.Drawing.Imaging.ImageFormat.Png);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error: {ex.Message}", "DDJ Convert Error");
                }
            }
        }
    }
}
