using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DDJThumbnail.Tests
{
    // Answers the windows that a job opens, as a user would: waits on another thread for the first
    // shown form of that kind (MessageBoxForm or the folder dialog's DialogForm), acts on it on its
    // own thread, and gives back its caption and message.
    static class Windows
    {
        public static Task<string> Answer(string kind, Action<Form> act) => Task.Run(() =>
        {
            for (var watch = Stopwatch.StartNew(); watch.Elapsed < TimeSpan.FromSeconds(60); Thread.Sleep(50))
            {
                Form form;
                try
                {
                    form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == kind && f.Visible);
                }
                catch (InvalidOperationException)
                {
                    continue; // the list changed while it was read
                }
                if (form == null)
                    continue;
                string text = form.Text + ": " + form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form);
                form.Invoke(new Action(() => act(form)));
                return text;
            }
            throw new TimeoutException(kind + " did not show");
        });

        public static Task<string> CloseMessage() => Answer("MessageBoxForm", form => form.Close());

        // Selects the folder in the dialog's tree, then presses the button, OK or Cancel.
        public static Task<string> Pick(string folder, string button) => Answer("DialogForm", form =>
        {
            var tree = form.Controls.OfType<TreeView>().Single();
            tree.SelectedNode = Find(tree.Nodes, folder.TrimEnd('/'));
            form.Controls.OfType<Button>().First(control => control.Text == button).PerformClick();
        });

        // Walks down the tree (Desktop, My Computer, /, ...) to the folder, expanding each node on
        // the way as a user would.
        private static TreeNode Find(TreeNodeCollection nodes, string folder)
        {
            foreach (TreeNode node in nodes)
            {
                var path = (string)node.GetType().GetProperty("RealPath", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(node);
                if (path == folder)
                    return node;
                if (node.Level > 0 && !path.Contains("://") && !folder.StartsWith(path.TrimEnd('/') + "/"))
                    continue;
                node.Expand();
                TreeNode found = Find(node.Nodes, folder);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
