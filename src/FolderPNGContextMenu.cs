/*
 * On a folder's right-click menu, encodes every .png in the selected folders and their subfolders
 * to DDJ, in an output folder the user picks, keeping the subfolder layout. A counting pass sizes
 * the progress bar and stops early when there are no files. The encoding then runs on a background
 * task, while a second task runs the progress window's message loop. When the work ends, the
 * worker closes the window, logs failures beside the output and shows a topmost summary.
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
    [Guid("E5F6A7B8-5678-9ABC-DEF0-123456789012")]
    [COMServerAssociation(AssociationType.Directory)]
    public class FolderPNGContextMenu : SharpContextMenu
    {
        protected override bool CanShowMenu()
        {
            // Shown for every directory; PNG files are looked for only after the click.
            return true;
        }

        protected override ContextMenuStrip CreateMenu()
        {
            var menu = new ContextMenuStrip();

            var convertItem = new ToolStripMenuItem("Convert all PNG to DDJ");
            convertItem.Click += (s, e) =>
            {
                ConvertFolderPNGToDDJ();
            };

            menu.Items.Add(convertItem);

            return menu;
        }

        private void ConvertFolderPNGToDDJ()
        {
            var folders = SelectedItemPaths.ToList();
            int totalFiles = 0;
            foreach (string folder in folders)
            {
                try
                {
                    // A tree that cannot be listed adds nothing to the count and raises no
                    // message.
                    totalFiles += Directory.GetFiles(folder, "*.png", SearchOption.AllDirectories).Length;
                }
                catch { }
            }
            if (totalFiles == 0)
            {
                MessageBox.Show("No PNG files found in selected folder(s).", "DDJ Converter", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // 选择输出目录
            string outputFolder = ModernFolderDialog.Show("Select output folder for DDJ files");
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
                    Text = "Converting PNG to DDJ...",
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
                    // Application.Run gives the window its own message loop on a separate task, so
                    // it keeps responding while files are encoded.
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
                        var pngFiles = Directory.GetFiles(folder, "*.png", SearchOption.AllDirectories);
                        foreach (string pngPath in pngFiles)
                        {
                            try
                            {
                                // Disposing the Bitmap at the end of the block releases the open
                                // source PNG.
                                using (Bitmap bitmap = new Bitmap(pngPath))
                                {
                                    // 计算相对路径，保持目录结构
                                    string relativePath = pngPath.Substring(folder.Length).TrimStart('\\', '/');
                                    string ddjPath = Path.ChangeExtension(relativePath, ".ddj");
                                    string outputPath = Path.Combine(outputFolder, ddjPath);
                                    string outputDir = Path.GetDirectoryName(outputPath);
                                    // Matching relative paths under two selected folders end up at
                                    // one output path, and the later file replaces the earlier.
                                    if (!Directory.Exists(outputDir))
                                        Directory.CreateDirectory(outputDir);
                                    // 编码为DDJ
                                    byte[] ddjData = DDJCodec.EncodeDDJ(bitmap);
                                    // 保存
                                    File.WriteAllBytes(outputPath, ddjData);
                                    // Counted only after the bytes are written, so an exception in
                                    // encoding or writing lands in errors instead.
                                    success++;
                                }
                            }
                            catch (Exception ex)
                            {
                                errors.Add($"{pngPath} ({ex.Message})");
                            }
                            // Advanced for successes and failures alike, so the bar reaches
                            // totalFiles once every listed file has been tried.
                            processedFiles++;
                            
                            // 更新进度条
                            try
                            {
                                // Invoke waits for the update on the window's thread; if the
                                // handle is gone, it throws and the empty catch
                                // drops only this update.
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
                    // Close on the window's own thread ends its Application.Run loop.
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
                    // replacing any earlier log of that name.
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
