using System;
using System.Drawing;
using System.Windows.Forms;
using CloudClient.Model;

// Places on the start chain that no file of the tree fills: the main window, the context and the
// explorer window name them, and no file holds a class under that name that fits. Each holds only
// the members its callers use and does no more than its comment says.

namespace AppForms
{
    /// <summary>Logs viewer (no candidate in the tree): this run's log entries, oldest first.</summary>
    internal class LogsForm : Form
    {
        public LogsForm()
        {
            ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            list.Columns.Add("Time", 130);
            list.Columns.Add("Importance", 80);
            list.Columns.Add("Message", 560);
            foreach (CloudClient.Export.LogItem item in CloudClient.Export.Log.Instance.GetItems())
            {
                list.Items.Add(new ListViewItem(new[] { item.Time.ToString(), item.Importance.ToString(), item.Message }));
            }
            Controls.Add(list);
            ClientSize = new Size(800, 400);
            StartPosition = FormStartPosition.CenterParent;
            Text = Localization2.Localizer.GetInstance().Translate("LOGS");
        }
    }

}

namespace FileTransfer
{
    internal delegate void PathChangedHandler(object sender, string path);

    internal delegate void CountChangedHandler(int count);

    internal delegate void FolderRequestedHandler(object sender, Bookmarks.Bookmark bookmark);

    /// <summary>Where a cloud pane downloads to.</summary>
    internal class TransferTarget
    {
        public string Path { get; set; }
    }
}

namespace CloudClient.AccountPanels
{
    internal delegate void AccountSelectedHandler(Account account);
}

internal delegate void LicenseActivatedHandler();

internal enum IconSize
{
    Small,
    Large,
    ExtraLarge,
    Jumbo
}

/// <summary>
/// Shell icons by extension or special name (candidate AirExplorer/IconCache,
/// whose shell calls give no icons here). Blank icons of the asked size.
/// </summary>
internal class IconProvider
{
    static readonly IconProvider instance = new IconProvider();

    public static IconProvider GetInstance() { return instance; }

    /// <summary>Draws a panel's tool strip as the main window draws its own.</summary>
    public static void ToolStripRender(ToolStrip toolStrip)
    {
        toolStrip.Renderer = new CloudClient.Win10ToolStripRenderer();
    }

    /// <summary>A toolbar or menu image by file name at the asked size (the images are not in the tree: blank).</summary>
    public static Image GetIconFromName(string name, int size, Control control, Image fallback)
    {
        return fallback ?? new Bitmap(size, size);
    }

    /// <summary>The type shown for a name: its extension (the shell's type names are not here).</summary>
    public string GetAssociatedType(string name)
    {
        return System.IO.Path.GetExtension(name).TrimStart('.').ToUpper();
    }

    public Icon GetIcon(string name, IconSize size)
    {
        int pixels = size == IconSize.Small ? 16 : size == IconSize.Large ? 32 : size == IconSize.ExtraLarge ? 48 : 256;
        using (Bitmap bitmap = new Bitmap(pixels, pixels))
        {
            return Icon.FromHandle(bitmap.GetHicon());
        }
    }
}
