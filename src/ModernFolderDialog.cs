/*
 * Asks the user for a folder. In its plainest form this is Windows Forms' FolderBrowserDialog with
 * the title as its description; the chosen path comes back, or null when the user cancels.
 */
using System.Windows.Forms;

namespace DDJThumbnail
{
    public static class ModernFolderDialog
    {
        public static string Show(string title)
        {
            using (var dialog = new FolderBrowserDialog { Description = title })
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }
    }
}
