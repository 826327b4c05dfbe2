using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Bookmarks;
using Renci.Consumers;
using Xunit;

namespace Search.Tests
{
    /// <summary>The saved bookmarks (Bookmarks.xml in the program's per-user folder) as the explorer window keeps them.</summary>
    public class BookmarksTests
    {
        static readonly string data = Path.Combine(Path.GetTempPath(), "search-tests-" + Guid.NewGuid().ToString("N"));

        static BookmarksTests()
        {
            // Mono takes the per-user folder (ApplicationData) from XDG_CONFIG_HOME.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", data);
        }

        static string File => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppInfo.GetAppFolderName(), "Bookmarks.xml");

        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>Clicks the window's button; the bookmark editor it opens is answered by the given action once it shows.</summary>
        static void Click(Form form, string button, Action<FormEditBookmark> answer)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                FormEditBookmark editor = Application.OpenForms.OfType<FormEditBookmark>().FirstOrDefault();
                if (editor != null && editor.Visible)
                {
                    timer.Stop();
                    answer(editor);
                }
            };
            timer.Start();
            ((Button)form.Controls.Find(button, true).Single()).PerformClick();
            timer.Dispose();
        }

        /// <summary>The explorer's "Edit bookmarks" window: rename one in the editor, delete another, move one up.</summary>
        [Fact]
        public void BookmarksWindow_RenamesDeletesAndMovesBookmarks()
        {
            BookmarkStore store = BookmarkStore.GetInstance();
            store.ChangeAttr(new Bookmark("FTP", "airtest@127.0.0.1", "/docs/reports", null));
            store.ChangeAttr(new Bookmark("FTP", "airtest@127.0.0.1", "/docs/old", null));
            store.ChangeAttr(new Bookmark("FTP", "airtest@127.0.0.1", "/music", null));
            Assert.StartsWith(data, File);
            using (var form = new FileTransfer.FormManageBookmarks())
            {
                form.Show();
                ListBox list = Field<ListBox>(form, "listBoxBookmarks");
                Assert.Equal("FTP - airtest@127.0.0.1 - reports", ((Bookmark)list.Items[0]).DisplayName);

                list.SelectedIndex = 0;
                Click(form, "buttonEDIT", editor => { Field<TextBox>(editor, "textBoxDisplayName").Text = "Reports"; Field<Button>(editor, "buttonOK").PerformClick(); });
                list.SelectedIndex = 1;
                Click(form, "buttonEDIT", editor => Field<Button>(editor, "buttonDelete").PerformClick());
                list.SelectedIndex = 1;
                Click(form, "buttonMOVEUP", null);
            }
            var saved = new BookmarkStore().List;
            Assert.Equal(new[] { "/music", "/docs/reports" }, saved.Select(b => b.Path));
            Assert.Equal("Reports", saved[1].DisplayName);
        }
    }
}
