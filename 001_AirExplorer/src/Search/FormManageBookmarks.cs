using System;
using System.Windows.Forms;
using Bookmarks;
using Localization2;
using Renci.Consumers;

namespace FileTransfer
{
    /// <summary>
    /// The bookmarks window the explorer's "Edit bookmarks" entry opens (no file of the tree holds it; written from its
    /// callers and the store's members): the saved bookmarks in their order; Edit opens the bookmark editor
    /// (FormEditBookmark: OK keeps the new name, its delete button removes the bookmark); Up and Down move one.
    /// </summary>
    internal class FormManageBookmarks : Form
    {
        private ListBox listBoxBookmarks = new ListBox { Dock = DockStyle.Fill, DisplayMember = "DisplayName" };
        private FlowLayoutPanel panelButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };

        public FormManageBookmarks()
        {
            Text = Localizer.GetInstance().Translate("EDITBOOKMARKS");
            StartPosition = FormStartPosition.CenterParent;
            panelButtons.Controls.Add(new Button { Text = Localizer.GetInstance().Translate("OK"), DialogResult = DialogResult.OK, Name = "buttonOK" });
            AddButton("MOVEDOWN", delegate { Move(false); });
            AddButton("MOVEUP", delegate { Move(true); });
            AddButton("EDIT", delegate { EditSelected(); });
            listBoxBookmarks.DoubleClick += delegate { EditSelected(); };
            Controls.Add(listBoxBookmarks);
            Controls.Add(panelButtons);
            FillList(null);
        }

        private void AddButton(string key, EventHandler click)
        {
            Button button = new Button { Text = Localizer.GetInstance().Translate(key), AutoSize = true, Name = "button" + key };
            button.Click += click;
            panelButtons.Controls.Add(button);
        }

        private void FillList(Bookmark selected)
        {
            listBoxBookmarks.Items.Clear();
            foreach (Bookmark bookmark in BookmarkStore.GetInstance().List)
            {
                listBoxBookmarks.Items.Add(bookmark);
            }
            listBoxBookmarks.SelectedItem = selected;
        }

        private void EditSelected()
        {
            Bookmark bookmark = listBoxBookmarks.SelectedItem as Bookmark;
            if (bookmark == null)
            {
                return;
            }
            using (FormEditBookmark form = new FormEditBookmark(bookmark))
            {
                // The editor's delete button closes it with Cancel.
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    BookmarkStore.GetInstance().ChangeAttr(form.GetBookmark());
                }
                else
                {
                    BookmarkStore.GetInstance().ListAttr(bookmark);
                    BookmarkStore.GetInstance().ConnectAttr();
                    bookmark = null;
                }
            }
            FillList(bookmark);
        }

        private void Move(bool up)
        {
            Bookmark bookmark = listBoxBookmarks.SelectedItem as Bookmark;
            BookmarkStore.GetInstance().PublishAttr(bookmark, up);
            FillList(bookmark);
        }
    }
}
