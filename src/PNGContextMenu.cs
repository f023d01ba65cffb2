/*
 * Adds a "Convert to DDJ" command to the right-click menu of .png files. Each selected image is
 * loaded into a Bitmap, encoded to DDJ bytes and written next to the source with a .ddj extension.
 * Any failure skips that file with no message, and the loop goes on with the rest.
 */
using SharpShell.Attributes;
using SharpShell.SharpContextMenu;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DDJThumbnail
{
    [ComVisible(true)]
    [Guid("C3D4E5F6-3456-789A-BCDE-F01234567890")]
    [COMServerAssociation(AssociationType.ClassOfExtension, ".png")]
    public class PNGContextMenu : SharpContextMenu
    {
        protected override bool CanShowMenu()
        {
            // 简单只对已选PNG文件显示菜单
            return true;
        }

        protected override ContextMenuStrip CreateMenu()
        {
            var menu = new ContextMenuStrip();

            var convertItem = new ToolStripMenuItem("Convert to DDJ");
            convertItem.Click += (s, e) =>
            {
                ConvertToDdj();
            };

            menu.Items.Add(convertItem);

            return menu;
        }

        private void ConvertToDdj()
        {
            foreach (var path in SelectedItemPaths)
            {
                try
                {
                    // The using block releases the Bitmap, and with it the open source file, once
                    // the bytes are written or an exception leaves the block.
                    using (var bitmap = new Bitmap(path))
                    {
                        // 输出到同目录，改后缀
                        string outPath = System.IO.Path.ChangeExtension(path, ".ddj");
                        
                        // 编码为DDJ
                        byte[] ddjData = DDJCodec.EncodeDDJ(bitmap);
                        
                        // 保存
                        System.IO.File.WriteAllBytes(outPath, ddjData);
                    }
                }
                catch
                {
                    // 忽略解码或编码失败的转换
                }
            }
        }
    }
}
