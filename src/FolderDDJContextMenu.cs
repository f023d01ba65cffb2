/*
 * On a folder's right-click menu, converts every .ddj file in the selected folders and their
 * subfolders to PNG, in an output folder the user picks, keeping the subfolder layout. A first
 * pass counts the files to size the progress bar and to stop early when there are none. The
 * conversion then runs on a background task so the click returns at once. A second task runs the
 * progress window's message loop, and the worker updates that window through Invoke. At the end
 * the worker closes the window, logs failed paths and shows a topmost summary.
 */
using SharpShell.Attributes;
using SharpShell.SharpContextMenu;
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DDJThumbnail
{
    [ComVisible(true)]
    [Guid("D4E5F6A7-4567-89AB-CDEF-012345678901")]
    [COMServerAssociation(AssociationType.Directory)]
    public class FolderDDJContextMenu : SharpContextMenu
    {
        protected override bool CanShowMenu()
        {
            // Shown for every directory; whether it holds any .ddj files is checked only after the
            // click.
            return true;
        }

        protected override ContextMenuStrip CreateMenu()
        {
            var menu = new ContextMenuStrip();

            var convertItem = new ToolStripMenuItem("Convert all DDJ to PNG");
            convertItem.Click += (s, e) =>
            {
                ConvertFolderDDJToPNG();
            };

            menu.Items.Add(convertItem);

            return menu;
        }

        private void ConvertFolderDDJToPNG()
        {
            var folders = SelectedItemPaths.ToList();
            // Counted up front so the bar's Maximum is known; the files are listed again during
            // conversion.
            int totalFiles = 0;
            foreach (string folder in folders)
            {
                try
                {
                    // A folder tree that cannot be listed adds nothing here and raises no message.
                    totalFiles += Directory.GetFiles(folder, "*.ddj", SearchOption.AllDirectories).Length;
                }
                catch { }
            }
            if (totalFiles == 0)
            {
                MessageBox.Show("No DDJ files found in selected folder(s).", "DDJ Converter", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // 选择输出目录
            string outputFolder = ModernFolderDialog.Show("Select output folder for PNG files");
            // A null or empty path means no folder was chosen, and nothing is converted.
            if (string.IsNullOrEmpty(outputFolder))
                return;
            // 启动后台任务（不使用await，避免阻塞）
            Task.Run(() => {
                int success = 0;
                List<string> errors = new List<string>();
                int processedFiles = 0;
                // 进度条窗体
                Form progressForm = new Form
                {
                    Text = "Converting DDJ to PNG...",
                    Size = new Size(400, 120),
                    StartPosition = FormStartPosition.CenterScreen,
                    FormBorderStyle = FormBorderStyle.FixedDialog,
                    MaximizeBox = false,
                    MinimizeBox = false,
                    TopMost = true
                };
                ProgressBar progressBar = new ProgressBar
                {
                    Minimum = 0,
                    Maximum = totalFiles,
                    Value = 0,
                    Location = new Point(20, 20),
                    Size = new Size(340, 25)
                };
                Label label = new Label
                {
                    Text = $"0 / {totalFiles}",
                    Location = new Point(20, 50),
                    Size = new Size(340, 20),
                    TextAlign = ContentAlignment.MiddleCenter
                };
                progressForm.Controls.Add(progressBar);
                progressForm.Controls.Add(label);
                // Set once the window is shown; Invoke needs the window's handle, which a late start
                // of the task below would not have made yet.
                var shown = new System.Threading.ManualResetEventSlim();
                progressForm.Shown += (s, e) => shown.Set();
                // 启动进度窗体
                Task.Run(() => {
                    // Application.Run gives the progress window its own message loop on a separate
                    // task, so it keeps responding while the worker is busy.
                    Application.Run(progressForm);
                });
                // 确保进度条窗体准备好
                shown.Wait();
                // 遍历每个文件夹
                foreach (string folder in folders)
                {
                    try
                    {
                        // If listing this folder fails, the outer catch skips the whole folder and
                        // adds no error-log entry.
                        var ddjFiles = Directory.GetFiles(folder, "*.ddj", SearchOption.AllDirectories);
                        foreach (string ddjPath in ddjFiles)
                        {
                            try
                            {
                                // The using releases the bitmap when the folder or the save throws too.
                                using (Bitmap bmp = DDJCodec.DecodeDDJ(File.ReadAllBytes(ddjPath)))
                                if (bmp != null)
                                {
                                    // 计算相对路径，保持目录结构
                                    string relativePath = ddjPath.Substring(folder.Length).TrimStart('\\', '/');
                                    string pngPath = Path.ChangeExtension(relativePath, ".png");
                                    string outputPath = Path.Combine(outputFolder, pngPath);
                                    string outputDir = Path.GetDirectoryName(outputPath);
                                    // Files with the same relative path under two selected folders
                                    // map to one output path, and the later one replaces the
                                    // earlier.
                                    if (!Directory.Exists(outputDir))
                                        Directory.CreateDirectory(outputDir);
                                    // 保存为PNG
                                    bmp.Save(outputPath, System.Drawing.Imaging.ImageFormat.Png);
                                    success++;
                                }
                                else
                                {
                                    // A null result from the decoder counts as a failure, not a
                                    // success.
                                    errors.Add($"{ddjPath} (decode failed)");
                                }
                            }
                            catch (Exception ex)
                            {
                                errors.Add($"{ddjPath} ({ex.Message})");
                            }
                            // Advanced after success and failure alike, so the bar reaches
                            // totalFiles once every listed file has been tried.
                            processedFiles++;
                            
                            // 更新进度条
                            try
                            {
                                // Invoke runs the update on the window's thread and waits for it;
                                // if the window's handle is already gone, Invoke
                                // throws and the empty catch drops only this update.
                                progressForm.Invoke(new Action(() => 
                                {
                                    progressBar.Value = processedFiles;
                                    label.Text = $"{processedFiles} / {totalFiles}";
                                }));
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
                // 关闭进度条窗体
                try
                {
                    // Close runs on the window's own thread, which ends its Application.Run loop.
                    progressForm.Invoke(new Action(() => 
                    {
                        progressForm.Close();
                    }));
                }
                catch { }
                string errorLog = "";
                if (errors.Count > 0)
                {
                    // Written only when something failed, with one "path (reason)" line per file,
                    // replacing any earlier log of that name in the output folder.
                    string logPath = Path.Combine(outputFolder, "_conversion_errors.log");
                    // A log that cannot be written leaves its line out of the summary, which still shows.
                    try
                    {
                        File.WriteAllLines(logPath, errors);
                        errorLog = $"\n\nError log: {logPath}";
                    }
                    catch { }
                }
                // 使用自定义辅助类显示消息对话框
                UIHelper.ShowTopMostMessage($"Conversion completed!\n\nSuccess: {success}\nErrors: {errors.Count}{errorLog}", 
                    "DDJ Converter", errors.Count > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
            });
        }
    }
}
