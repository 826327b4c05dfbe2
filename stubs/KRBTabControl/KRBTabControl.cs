// Stand-in for the KRBTabControl library (a drawn TabControl with closable, draggable pages),
// which no package registry serves. Only the members the program calls, built on the Windows
// Forms TabControl: the pages are drawn by the control (icon, caption and a close mark on closable
// pages); SelectedIndexChanging can cancel a switch; clicking a page's close mark raises
// TabPageClosing and removes the page unless cancelled; a draggable page dragged onto another
// draggable page moves there; other data dragged over a page raises DraggingOverTab. The look
// settings (TabStyles, UpDownStyle, IsCaptionVisible …) are kept; TabGradient.ColorEnd colours the
// unselected pages.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace KRBTabControl
{
    public class TabPageEx : TabPage
    {
        public TabPageEx()
        {
            IsClosable = true;
            CanDrag = true;
        }

        public TabPageEx(string text) : this()
        {
            Text = text;
        }

        public bool IsClosable { get; set; }

        public bool CanDrag { get; set; }
    }

    public class Hatcher
    {
        public HatchStyle HatchType { get; set; }
    }

    public class GradientTab
    {
        public GradientTab()
        {
            ColorStart = Color.White;
            ColorEnd = Color.Gainsboro;
        }

        public Color ColorStart { get; set; }

        public Color ColorEnd { get; set; }
    }

    public class KRBTabControl : TabControl
    {
        private const int CloseSize = 14;
        private TabPageEx dragPage;
        private Point dragStart;

        public KRBTabControl()
        {
            BackgroundHatcher = new Hatcher();
            TabGradient = new GradientTab();
            DrawMode = TabDrawMode.OwnerDrawFixed;
            Padding = new Point(CloseSize + 4, 4);
        }

        public enum TabStyle
        {
            VS2010
        }

        public enum UpDown32Style
        {
            OfficeOlive
        }

        public class SelectedIndexChangingEventArgs : EventArgs
        {
            public SelectedIndexChangingEventArgs(TabPageEx tabPage, int tabPageIndex)
            {
                TabPage = tabPage;
                TabPageIndex = tabPageIndex;
            }

            public TabPageEx TabPage { get; private set; }

            public int TabPageIndex { get; private set; }

            public bool Cancel { get; set; }
        }

        public class SelectedIndexDraggingEventArgs : EventArgs
        {
            public SelectedIndexDraggingEventArgs(DragEventArgs dragEvent, TabPageEx tabPage, int tabPageIndex)
            {
                DragEvent = dragEvent;
                TabPage = tabPage;
                TabPageIndex = tabPageIndex;
            }

            public DragEventArgs DragEvent { get; private set; }

            public TabPageEx TabPage { get; private set; }

            public int TabPageIndex { get; private set; }
        }

        public event EventHandler<SelectedIndexChangingEventArgs> SelectedIndexChanging;

        public event EventHandler<SelectedIndexChangingEventArgs> TabPageClosing;

        public event EventHandler<SelectedIndexDraggingEventArgs> DraggingOverTab;

        public TabStyle TabStyles { get; set; }

        public UpDown32Style UpDownStyle { get; set; }

        public bool IsCaptionVisible { get; set; }

        public bool IsDocumentTabStyle { get; set; }

        public bool IsDrawHeader { get; set; }

        public bool IsUserInteraction { get; set; }

        public Hatcher BackgroundHatcher { get; private set; }

        public GradientTab TabGradient { get; private set; }

        /// <summary>
        /// A page inserted at the selected index becomes the selected page: show it in place of
        /// the one that was shown there (Mono's TabControl keeps showing the old page).
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            // The page takes its index only after this event, so the pages are set right afterwards.
            if (IsHandleCreated)
            {
                BeginInvoke((MethodInvoker)delegate
                {
                    foreach (TabPage page in TabPages)
                    {
                        if (page == SelectedTab) page.Show(); else page.Hide();
                    }
                });
            }
        }

        protected override void OnSelecting(TabControlCancelEventArgs e)
        {
            if (e.TabPage is TabPageEx && SelectedIndexChanging != null)
            {
                SelectedIndexChangingEventArgs args = new SelectedIndexChangingEventArgs((TabPageEx)e.TabPage, e.TabPageIndex);
                SelectedIndexChanging(this, args);
                e.Cancel = args.Cancel;
            }
            base.OnSelecting(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            Rectangle bounds = GetTabRect(e.Index);
            TabPage page = TabPages[e.Index];
            bool selected = e.Index == SelectedIndex;
            using (Brush back = new SolidBrush(selected ? TabGradient.ColorStart : TabGradient.ColorEnd))
            {
                e.Graphics.FillRectangle(back, bounds);
            }
            int x = bounds.X + 4;
            if (ImageList != null && page.ImageIndex >= 0 && page.ImageIndex < ImageList.Images.Count)
            {
                Image image = ImageList.Images[page.ImageIndex];
                e.Graphics.DrawImage(image, x, bounds.Y + (bounds.Height - image.Height) / 2, image.Width, image.Height);
                x += image.Width + 3;
            }
            Rectangle textBounds = new Rectangle(x, bounds.Y, bounds.Right - x - CloseSize - 2, bounds.Height);
            TextRenderer.DrawText(e.Graphics, page.Text, page.Font, textBounds, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
            if (IsClosable(page))
            {
                Rectangle close = CloseRect(e.Index);
                using (Pen pen = new Pen(selected ? Color.DimGray : Color.Gray, 1.6f))
                {
                    e.Graphics.DrawLine(pen, close.Left + 3, close.Top + 3, close.Right - 3, close.Bottom - 3);
                    e.Graphics.DrawLine(pen, close.Right - 3, close.Top + 3, close.Left + 3, close.Bottom - 3);
                }
            }
            base.OnDrawItem(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            int index = TabIndexAt(e.Location);
            dragPage = e.Button == MouseButtons.Left && index >= 0 && !CloseRect(index).Contains(e.Location) ? TabPages[index] as TabPageEx : null;
            dragStart = e.Location;
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragPage != null && dragPage.CanDrag && e.Button == MouseButtons.Left
                && (Math.Abs(e.X - dragStart.X) > SystemInformation.DragSize.Width || Math.Abs(e.Y - dragStart.Y) > SystemInformation.DragSize.Height))
            {
                TabPageEx page = dragPage;
                dragPage = null;
                DoDragDrop(page, DragDropEffects.Move);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // The MouseUp handlers see the pages as they were clicked; a close follows them.
            base.OnMouseUp(e);
            dragPage = null;
            int index = TabIndexAt(e.Location);
            if (e.Button == MouseButtons.Left && index >= 0 && IsClosable(TabPages[index]) && CloseRect(index).Contains(e.Location))
            {
                TabPage page = TabPages[index];
                SelectedIndexChangingEventArgs args = new SelectedIndexChangingEventArgs(page as TabPageEx, index);
                if (TabPageClosing != null)
                {
                    TabPageClosing(this, args);
                }
                if (!args.Cancel)
                {
                    TabPages.Remove(page);
                }
            }
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            int index = TabIndexAt(PointToClient(new Point(e.X, e.Y)));
            if (index < 0)
            {
                return;
            }
            TabPageEx target = TabPages[index] as TabPageEx;
            TabPageEx dragged = e.Data.GetData(typeof(TabPageEx)) as TabPageEx;
            if (dragged != null && TabPages.Contains(dragged))
            {
                // A page can be moved only onto another page that can be dragged, so pages that
                // can't (such as a fixed last page) keep their place.
                e.Effect = target != null && target.CanDrag ? DragDropEffects.Move : DragDropEffects.None;
                if (e.Effect == DragDropEffects.Move && target != dragged)
                {
                    TabPages.Remove(dragged);
                    TabPages.Insert(index, dragged);
                    SelectedTab = dragged;
                }
                return;
            }
            if (target != null && DraggingOverTab != null)
            {
                DraggingOverTab(this, new SelectedIndexDraggingEventArgs(e, target, index));
            }
        }

        private static bool IsClosable(TabPage page)
        {
            TabPageEx pageEx = page as TabPageEx;
            return pageEx != null && pageEx.IsClosable;
        }

        private Rectangle CloseRect(int index)
        {
            Rectangle bounds = GetTabRect(index);
            return new Rectangle(bounds.Right - CloseSize - 3, bounds.Y + (bounds.Height - CloseSize) / 2, CloseSize, CloseSize);
        }

        private int TabIndexAt(Point location)
        {
            for (int index = 0; index < TabPages.Count; index++)
            {
                if (GetTabRect(index).Contains(location))
                {
                    return index;
                }
            }
            return -1;
        }
    }
}
