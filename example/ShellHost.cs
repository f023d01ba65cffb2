/*
 * Plays Explorer's part for the shell extensions in DDJThumbnail.dll, since Explorer is not here.
 *   ShellHost "MENU ITEM" PATH...            right-click on the selected paths, then click the item
 *   ShellHost --thumbnail SIZE FILE OUT.png  ask for FILE's thumbnail of SIZE pixels, save it
 * Every conversion, dialog and message is the extensions' own; this only hands them the selection.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SharpShell.Attributes;
using SharpShell.SharpContextMenu;
using SharpShell.SharpThumbnailHandler;

public static class ShellHost
{
    [STAThread]
    public static int Main(string[] args)
    {
        if (args.Length == 4 && args[0] == "--thumbnail")
        {
            var handler = Handlers<SharpThumbnailHandler>(new[] { args[2] }).FirstOrDefault();
            if (handler == null)
            {
                Console.WriteLine($"No thumbnail handler for {args[2]}.");
                return 1;
            }
            using (var stream = File.OpenRead(args[2]))
            using (var thumbnail = handler.GetThumbnail(stream, uint.Parse(args[1])))
            {
                if (thumbnail == null)
                {
                    Console.WriteLine("The handler gave no thumbnail.");
                    return 1;
                }
                thumbnail.Save(args[3], ImageFormat.Png);
                Console.WriteLine($"Thumbnail {thumbnail.Width}x{thumbnail.Height} saved to {args[3]}.");
                return 0;
            }
        }
        if (args.Length < 2)
        {
            Console.WriteLine("Usage: ShellHost \"MENU ITEM\" PATH... | ShellHost --thumbnail SIZE FILE OUT.png");
            return 2;
        }
        var paths = args.Skip(1).Select(Path.GetFullPath).ToList();
        var items = Handlers<SharpContextMenu>(paths).Select(handler => handler.GetMenu(paths))
            .Where(menu => menu != null).SelectMany(menu => menu.Items.OfType<ToolStripMenuItem>()).ToList();
        Console.WriteLine("Menu: " + string.Join(" | ", items.Select(item => item.Text)));
        var chosen = items.FirstOrDefault(item => item.Text == args[0]);
        if (chosen == null)
        {
            Console.WriteLine($"No menu item \"{args[0]}\" for this selection.");
            return 1;
        }
        chosen.PerformClick();
        // Like Explorer, stay up while the folder commands work on in the background.
        Console.WriteLine("Press Enter to quit.");
        Console.ReadLine();
        return 0;
    }

    // Creates each handler in DDJThumbnail.dll whose association fits every selected path.
    private static IEnumerable<T> Handlers<T>(IList<string> paths) =>
        typeof(DDJThumbnail.DDJCodec).Assembly.GetTypes()
            .Where(type => typeof(T).IsAssignableFrom(type) && !type.IsAbstract)
            .Where(type => type.GetCustomAttributes<COMServerAssociationAttribute>().Any(association => paths.All(path => Fits(association, path))))
            .Select(type => (T)Activator.CreateInstance(type));

    private static bool Fits(COMServerAssociationAttribute association, string path) =>
        association.AssociationType == AssociationType.Directory ? Directory.Exists(path)
            : File.Exists(path) && association.Associations.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);
}
