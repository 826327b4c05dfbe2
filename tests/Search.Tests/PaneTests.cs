using System;
using System.IO;
using System.Linq;
using Stubs;
using Xunit;

namespace Search.Tests
{
    /// <summary>The cloud pane's recycle bin (pCloud on stubs/PCloud) and the account's space (MediaFire on stubs/MediaFire).</summary>
    public class PaneTests
    {
        static string Data() => Path.Combine(Path.GetTempPath(), "search-data-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void Trash_ListedRestoredAndEmptied()
        {
            using (var server = new PCloudServer(Path.Combine(Path.GetTempPath(), "search-pcloud-" + Guid.NewGuid().ToString("N"))))
            {
                server.Start();
                Directory.CreateDirectory(Path.Combine(server.Root, "Docs"));
                File.WriteAllBytes(Path.Combine(server.Root, "Docs", "back.txt"), new byte[12]);
                File.WriteAllBytes(Path.Combine(server.Root, "Docs", "gone.txt"), new byte[5]);
                server.MoveToTrash("Docs/back.txt");
                server.MoveToTrash("Docs/gone.txt");

                string output = FtpTests.Run("trash", server.Redirects, Data(), server.IssueToken());

                Assert.Contains("entry back.txt", output);
                Assert.Contains("entry gone.txt", output);
                Assert.Contains("emptied 0", output);
                Assert.True(File.Exists(Path.Combine(server.Root, "Docs", "back.txt")));
                Assert.False(File.Exists(Path.Combine(server.Root, "Docs", "gone.txt")));
                Assert.Empty(Directory.GetFileSystemEntries(server.TrashPath));
            }
        }

        [Fact]
        public void ShareLink_OfAFolder_IsOfferedAndShown()
        {
            using (var server = new PCloudServer(Path.Combine(Path.GetTempPath(), "search-pcloud-" + Guid.NewGuid().ToString("N"))))
            {
                server.Start();
                Directory.CreateDirectory(Path.Combine(server.Root, "Docs"));

                string output = FtpTests.Run("share", server.Redirects, Data(), server.IssueToken());

                Assert.Contains("link http", output);
            }
        }

        [Fact]
        public void Space_ShowsTheAccountsQuota()
        {
            using (var server = new MediaFireServer(Path.Combine(Path.GetTempPath(), "search-mediafire-" + Guid.NewGuid().ToString("N"))))
            {
                server.Start();
                File.WriteAllBytes(Path.Combine(server.Root, "q.bin"), new byte[1024 * 1024]);

                string output = FtpTests.Run("quota", "https://api.mediafire.com/=" + server.BaseUrl + ";https://www.mediafire.com/=" + server.BaseUrl, Data(), MediaFireServer.Password);

                Assert.Contains("10.00 GB|", output);
                Assert.Contains("|99", output);
            }
        }

        [Fact]
        public void SearchInAMediaFirePane_FindsTheFile()
        {
            using (var server = new MediaFireServer(Path.Combine(Path.GetTempPath(), "search-mediafire-" + Guid.NewGuid().ToString("N"))))
            {
                server.Start();
                Directory.CreateDirectory(Path.Combine(server.Root, "sub"));
                File.WriteAllText(Path.Combine(server.Root, "sub", "a-needle.txt"), "n");

                string output = FtpTests.Run("search", "https://api.mediafire.com/=" + server.BaseUrl + ";https://www.mediafire.com/=" + server.BaseUrl, Data(), MediaFireServer.Password);

                Assert.Contains("result ", output);
                Assert.Contains("a-needle.txt", output);
            }
        }
    }
}
