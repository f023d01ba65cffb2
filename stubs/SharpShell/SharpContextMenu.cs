/*
 * Stand-in for the SharpShell library: the base of a context menu extension. Explorer's COM calls
 * are not rebuilt; a host hands over the selection through GetMenu and clicks an item itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SharpShell.SharpContextMenu
{
    public abstract class SharpContextMenu
    {
        protected IEnumerable<string> SelectedItemPaths { get; private set; } = Enumerable.Empty<string>();

        protected abstract bool CanShowMenu();

        protected abstract ContextMenuStrip CreateMenu();

        // What Explorer does on a right-click: keeps the selection, then asks for the menu, which
        // is null where the extension shows none.
        public ContextMenuStrip GetMenu(IEnumerable<string> selectedItemPaths)
        {
            SelectedItemPaths = selectedItemPaths.ToList();
            return CanShowMenu() ? CreateMenu() : null;
        }
    }
}
