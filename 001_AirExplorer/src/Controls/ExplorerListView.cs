using System.Windows.Forms;
using System.ComponentModel;
using UmGFIYiiEHwkANciSpc;
using ak9ybqe1DMGbMEecMG2;

namespace Controls
{
    class ExplorerListView : ListView
    {
        private IContainer components;
        /// <summary>
        /// Only this constructor forces the handle and hides focus cues at creation; the container
        /// constructor skips it.
        /// </summary>
        public ExplorerListView()
        {
            InitializeComponent();

            DoubleBuffered = true;
            // 0x127 = WM_CHANGEUISTATE, 0x10001 = UIS_SET | UISF_HIDEFOCUS
            NativeMethods.ARQk16QvW3(Handle, 0x127, 0x10001, 0);
        }

        public ExplorerListView(IContainer container)
        {
            container.Add(this);
            InitializeComponent();

            DoubleBuffered = true;
        }

        protected override void InitLayout()
        {
            base.InitLayout();
            // Setting the explorer theme can fail on systems without it; the list then keeps its
            // default look.
            try
            {
                NativeMethods.SQBkPZE0vr(this.Handle, "explorer", null);
            }
            catch
            {
            }
        }

        protected override void OnGotFocus(System.EventArgs e)
        {
            base.OnGotFocus(e);
            // The hide-focus state is re-sent on focus, selection and enter because the control
            // can show focus cues again after these events.
            NativeMethods.ARQk16QvW3(Handle, 0x127, 0x10001, 0);
        }

        protected override void OnSelectedIndexChanged(System.EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            NativeMethods.ARQk16QvW3(Handle, 0x127, 0x10001, 0);
        }

        protected override void OnEnter(System.EventArgs e)
        {
            base.OnEnter(e);
            NativeMethods.ARQk16QvW3(Handle, 0x127, 0x10001, 0);
        }

        /// <summary>
        /// Keys are prefix plus column index, so the same prefix must be used to restore; the
        /// settings are flushed once after the loop.
        /// </summary>
        public void SaveColumnLayout(string prefix)
        {
            for (int iColumnIndex = 0; iColumnIndex < this.Columns.Count; iColumnIndex++)
            {
                SettingsProvider.XiC8eqUno9().ADr8QcJ5GA.OptOc5Fwv8(prefix + "ColumnWidth-" + iColumnIndex, this.Columns[iColumnIndex].Width);
                SettingsProvider.XiC8eqUno9().ADr8QcJ5GA.OptOc5Fwv8(prefix + "ColumnPosition-" + iColumnIndex, this.Columns[iColumnIndex].DisplayIndex);
            }
            SettingsProvider.XiC8eqUno9().ADr8QcJ5GA.UHs848xZf1();
        }

        protected void RestoreColumnWidths(string prefix)
        {
            for (int iColumnIndex = 0; iColumnIndex < Columns.Count; iColumnIndex++)
            {
                int width = SettingsProvider.XiC8eqUno9().ADr8QcJ5GA.s298gPkGVs(prefix + "ColumnWidth-" + iColumnIndex, -1);
                // Missing, zero, negative or 2000-plus widths are ignored and keep the designer
                // width.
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
                pos = SettingsProvider.XiC8eqUno9().ADr8QcJ5GA.s298gPkGVs(prefix + "ColumnPosition-" + iColumnIndex, -1);
                // If any column has no saved position the whole order is left untouched, so
                // partial layouts are never applied.
                if (pos < 0)
                {
                    return;
                }
                // Duplicate saved positions are pushed to the next free slot; e.g. saved 0,1,1
                // becomes keys 0,1,2.
                while(byPos.Contains(pos))
                {
                    pos++;
                }

                byPos.Add(pos, iColumnIndex);
            }

            int displayIndex;
            // Applied in ascending position so earlier assignments are not disturbed; positions
            // beyond the last column are clamped to it.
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
