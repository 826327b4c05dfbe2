/*
 * A ListView that draws with double buffering and the Explorer window theme and keeps focus cues
 * hidden. It saves and restores column widths and display order in the shared configuration store
 * under a key prefix chosen by the caller. RestoreColumnOrder applies the stored widths first and
 * then the order.
 */
using System.Windows.Forms;
using System.ComponentModel;

namespace Controls
{
    class ExplorerListView : ListView
    {
        private IContainer components;
        public ExplorerListView()
        {
            InitializeComponent();

            DoubleBuffered = true;
            // 0x127 = WM_CHANGEUISTATE, 0x10001 = UIS_SET | UISF_HIDEFOCUS
            AirExplorer.NativeMethods.SendMessage(Handle, 0x127, (System.IntPtr)0x10001, System.IntPtr.Zero);
        }

        /// <summary>
        /// This constructor does not send the hide-focus message. It is sent only later, when the
        /// control gets focus, is entered or changes selection.
        /// </summary>
        public ExplorerListView(IContainer container)
        {
            container.Add(this);
            InitializeComponent();

            DoubleBuffered = true;
        }

        protected override void InitLayout()
        {
            base.InitLayout();
            try
            {
                // Any failure of SetWindowTheme is ignored, and the default look stays.
                AirExplorer.NativeMethods.SetWindowTheme(this.Handle, "explorer", null);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Focus, enter and selection changes each send the same hide-focus message again, so the
        /// state is set anew after each of these events.
        /// </summary>
        protected override void OnGotFocus(System.EventArgs e)
        {
            base.OnGotFocus(e);
            AirExplorer.NativeMethods.SendMessage(Handle, 0x127, (System.IntPtr)0x10001, System.IntPtr.Zero);
        }

        protected override void OnSelectedIndexChanged(System.EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            AirExplorer.NativeMethods.SendMessage(Handle, 0x127, (System.IntPtr)0x10001, System.IntPtr.Zero);
        }

        protected override void OnEnter(System.EventArgs e)
        {
            base.OnEnter(e);
            AirExplorer.NativeMethods.SendMessage(Handle, 0x127, (System.IntPtr)0x10001, System.IntPtr.Zero);
        }

        /// <summary>
        /// Keys are prefix + "ColumnWidth-" or "ColumnPosition-" + column index, so prefix "Main"
        /// gives MainColumnWidth-0. The store is saved once, after every column is written.
        /// </summary>
        public void SaveColumnLayout(string prefix)
        {
            for (int iColumnIndex = 0; iColumnIndex < this.Columns.Count; iColumnIndex++)
            {
                AppConfiguration.AppSettings.GetInstance().configStore.SetValue(prefix + "ColumnWidth-" + iColumnIndex, this.Columns[iColumnIndex].Width);
                AppConfiguration.AppSettings.GetInstance().configStore.SetValue(prefix + "ColumnPosition-" + iColumnIndex, this.Columns[iColumnIndex].DisplayIndex);
            }
            AppConfiguration.AppSettings.GetInstance().configStore.Save();
        }

        protected void RestoreColumnWidths(string prefix)
        {
            for (int iColumnIndex = 0; iColumnIndex < Columns.Count; iColumnIndex++)
            {
                int width = AppConfiguration.AppSettings.GetInstance().configStore.GetInt(prefix + "ColumnWidth-" + iColumnIndex, -1);
                // Only widths from 1 to 1999 are applied. A missing key returns -1 and leaves the
                // current width.
                if (width != -1 && width < 2000 && width > 0)
                {
                    this.Columns[iColumnIndex].Width = width;
                }
            }
        }

        public void RestoreColumnOrder(string prefix)
        {
            RestoreColumnWidths(prefix);
            int pos;
            System.Collections.SortedList byPos = new System.Collections.SortedList();
            for (int iColumnIndex = 0; iColumnIndex < this.Columns.Count; iColumnIndex++)
            {
                pos = AppConfiguration.AppSettings.GetInstance().configStore.GetInt(prefix + "ColumnPosition-" + iColumnIndex, -1);
                // If any column has no stored position, the order stays as it is, although the
                // widths were already restored above.
                if (pos < 0)
                {
                    return;
                }
                // Equal stored positions are moved up to the next free key so that each column
                // gets its own entry: stored 0, 2, 2 become keys 0, 2, 3.
                while(byPos.Contains(pos))
                {
                    pos++;
                }

                byPos.Add(pos, iColumnIndex);
            }

            int displayIndex;
            // SortedList yields keys in ascending order, so display indexes are set from left to
            // right. Keys beyond the last column are clamped to Count - 1, so with three columns
            // key 3 becomes 2.
            foreach (int pos0 in byPos.Keys)
            {
                displayIndex = pos0;
                if (displayIndex >= this.Columns.Count)
                {
                    displayIndex = this.Columns.Count - 1;
                }
                this.Columns[(int)byPos[pos0]].DisplayIndex = displayIndex;
            }
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
