/*
 * Shows a message box above other windows by giving it a hidden, topmost, borderless owner form.
 * The call blocks until the user presses OK, and the owner form is disposed afterwards.
 */
using System.Windows.Forms;

namespace DDJThumbnail
{
    public static class UIHelper
    {
        // 显示一个顶层消息对话框，确保显示在所有窗口之上
        public static void ShowTopMostMessage(string text, string caption, MessageBoxIcon icon)
        {
            // 创建一个不可见的顶级窗口作为父窗口
            using (Form topmostForm = new Form())
            {
                // 配置为完全不可见
                topmostForm.TopMost = true;
                topmostForm.ShowInTaskbar = false;
                topmostForm.FormBorderStyle = FormBorderStyle.None;
                topmostForm.StartPosition = FormStartPosition.CenterScreen;
                topmostForm.Size = new System.Drawing.Size(0, 0);
                
                // 显示并激活窗口
                topmostForm.Show();
                // An owned message box stays above its owner, so activating the topmost owner
                // first brings the box to the front.
                topmostForm.Activate();
                
                // 使用该窗口作为父窗口显示消息框
                MessageBox.Show(topmostForm, text, caption, MessageBoxButtons.OK, icon);
            }
        }
    }
}
