using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CloudClient.Model;

// What the search panel's result list (CloudClient/Controls/SearchListView) names and no file of the tree
// holds, written from its calls: only the members it uses.

/// <summary>The end of an operation on one item, raised by the account's manager (AirExplorer.Core.AccountManager).</summary>
internal delegate void ItemOperationHandler(ICloudItem item, bool success, object tag);

namespace CloudClient.Controls
{
    /// <summary>Orders the result rows by the clicked column: size and date by value, the others by text.</summary>
    internal class ListViewColumnSorter : IComparer
    {
        public int SortColumn { get; set; }

        public bool Ascending { get; set; } = true;

        public int Compare(object x, object y)
        {
            ListViewItem a = (ListViewItem)x;
            ListViewItem b = (ListViewItem)y;
            ICloudItem itemA = a.Tag as ICloudItem;
            ICloudItem itemB = b.Tag as ICloudItem;
            int result;
            if (SortColumn == 1 && itemA != null && itemB != null)
            {
                result = itemA.Size.CompareTo(itemB.Size);
            }
            else if (SortColumn == 2 && itemA != null && itemB != null)
            {
                result = itemA.UpdatedTime.CompareTo(itemB.UpdatedTime);
            }
            else
            {
                result = string.Compare(a.SubItems[SortColumn].Text, b.SubItems[SortColumn].Text, StringComparison.CurrentCultureIgnoreCase);
            }
            return Ascending ? result : -result;
        }
    }

    /// <summary>The list's icons: the folder's at index 0, then one per file extension, from the icon provider.</summary>
    internal class FileIconList
    {
        readonly Dictionary<string, int> indexes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        readonly IconSize size;

        public ImageList ImageList { get; } = new ImageList();

        public FileIconList(int pixels)
        {
            size = pixels <= 16 ? IconSize.Small : pixels <= 32 ? IconSize.Large : pixels <= 48 ? IconSize.ExtraLarge : IconSize.Jumbo;
            ImageList.ColorDepth = ColorDepth.Depth32Bit;
            ImageList.ImageSize = new Size(pixels, pixels);
            ImageList.Images.Add(IconProvider.GetInstance().GetIcon(".FOLDER", size));
        }

        public int GetIconIndex(ICloudFile file)
        {
            string extension = System.IO.Path.GetExtension(file.Name);
            int index;
            if (!indexes.TryGetValue(extension, out index))
            {
                index = ImageList.Images.Count;
                ImageList.Images.Add(IconProvider.GetInstance().GetIcon(extension, size));
                indexes.Add(extension, index);
            }
            return index;
        }
    }

    internal static class Utilities
    {
        public static int GetIconPixelSize(IconSize size)
        {
            return size == IconSize.Small ? 16 : size == IconSize.Large ? 32 : size == IconSize.ExtraLarge ? 48 : 256;
        }
    }

    internal static class ListViewHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        struct HDITEM
        {
            public int mask;
            public int cxy;
            public IntPtr pszText;
            public IntPtr hbm;
            public int cchTextMax;
            public int fmt;
            public IntPtr lParam;
            public int iImage;
            public int iOrder;
            public uint type;
            public IntPtr pvFilter;
            public uint state;
        }

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, ref HDITEM lParam);

        /// <summary>Shows the sort arrow in the sorted column's header and clears the others (LVM_GETHEADER, HDM_GETITEM/HDM_SETITEM).</summary>
        public static void SetSortIcon(ListView listView, int column, SortOrder order)
        {
            IntPtr header = AirExplorer.NativeMethods.SendMessage(listView.Handle, 0x101F, IntPtr.Zero, IntPtr.Zero);
            for (int i = 0; i < listView.Columns.Count; i++)
            {
                HDITEM item = new HDITEM { mask = 0x4 };
                SendMessage(header, 0x120B, (IntPtr)i, ref item);
                item.fmt &= ~(0x400 | 0x200);
                if (i == column && order != SortOrder.None)
                {
                    item.fmt |= order == SortOrder.Ascending ? 0x400 : 0x200;
                }
                SendMessage(header, 0x120C, (IntPtr)i, ref item);
            }
        }

        public static void SelectAll(ListView listView)
        {
            foreach (ListViewItem item in listView.Items)
            {
                item.Selected = true;
            }
        }
    }

    /// <summary>
    /// The cloud items cut or copied from a list (the search results, a cloud pane), and the drag data that
    /// carries them; they take the system clipboard's place, so a local pane's paste downloads them.
    /// </summary>
    internal class ClipboardManager
    {
        static readonly ClipboardManager instance = new ClipboardManager();

        public static ClipboardManager GetInstance() { return instance; }

        public List<ICloudItem> Items { get; private set; }

        public bool IsCut { get; private set; }

        public void Cut(List<ICloudItem> items)
        {
            Items = items;
            IsCut = true;
            Clipboard.Clear();
        }

        public void Copy(List<ICloudItem> items)
        {
            Items = items;
            IsCut = false;
            Clipboard.Clear();
        }

        public object CreateDataObject(List<ICloudItem> items)
        {
            return items.Count == 0 ? null : new DataObject(typeof(List<ICloudItem>).FullName, items);
        }
    }
}

namespace CloudClient.Properties
{
    /// <summary>The search panel's and its list's images (not in the tree: blank).</summary>
    internal static partial class Resources
    {
        internal static Bitmap folder16 { get { return Blank(16); } }
        internal static Bitmap all16 { get { return Blank(16); } }
        internal static Bitmap lupa16 { get { return Blank(16); } }
        internal static Bitmap cancel16 { get { return Blank(16); } }
        internal static Bitmap FolderOpen { get { return Blank(16); } }
        internal static Bitmap Cut { get { return Blank(16); } }
        internal static Bitmap Copy { get { return Blank(16); } }
        internal static Bitmap Paste { get { return Blank(16); } }
        internal static Bitmap Rename { get { return Blank(16); } }
        internal static Bitmap Delete { get { return Blank(16); } }
        internal static Bitmap WebBrowser { get { return Blank(16); } }
    }
}
