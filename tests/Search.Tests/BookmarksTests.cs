using System;
using System.IO;
using System.Linq;
using Bookmarks;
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

        [Fact]
        public void Bookmark_AddedRenamedAndDeleted_IsKeptInBookmarksXml()
        {
            BookmarkStore store = BookmarkStore.GetInstance();
            store.ChangeAttr(new Bookmark("FTP", "airtest@127.0.0.1", "/docs/reports", null));
            Assert.StartsWith(data, File);
            Bookmark saved = new BookmarkStore().List.Single(b => b.Path == "/docs/reports");
            Assert.Equal("FTP - airtest@127.0.0.1 - reports", saved.DisplayName);

            saved.DisplayName = "Reports";
            store.ChangeAttr(saved);
            Assert.Equal("Reports", new BookmarkStore().List.Single(b => b.Path == "/docs/reports").DisplayName);

            store.ListAttr(saved);
            store.ConnectAttr();
            Assert.Empty(new BookmarkStore().List);
        }
    }
}
