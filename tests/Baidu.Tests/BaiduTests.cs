using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using CloudClient.Export;
using CloudClient.Model;
using Stubs;
using Xunit;
using Tests.Common;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Baidu.Tests
{
    /// <summary>
    /// Part 019 (Baidu) through the plug-in as the program loads it, against the
    /// stand-in stubs/Baidu. Each test works in a folder of its own under the stand-in's root. The
    /// sign-in window (embedded browser, hidden strings) is not run: the accounts hold a token the
    /// stand-in issued, as a finished sign-in leaves them.
    /// </summary>
    public class BaiduTests
    {
        static readonly BaiduServer Server = StartServer();

        static BaiduServer StartServer()
        {
            var server = new BaiduServer(Path.Combine(Path.GetTempPath(), "baidu-" + Guid.NewGuid().ToString("N")));
            server.Start();
            ServiceRedirect.Apply("https://pcs.baidu.com/=" + server.BaseUrl + ";https://openapi.baidu.com/=" + server.BaseUrl);
            return server;
        }

        readonly string name = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);

        string Disk(params string[] parts)
        {
            return Path.Combine(new[] { Server.Root, name }.Concat(parts).ToArray());
        }

        static Account NewAccount(string token)
        {
            var account = new Account { Provider = "Baidu" };
            account.SetProperty("access_token", Utils.ProtectString(token));
            account.SetProperty("expired", DateTime.Now.AddSeconds(BaiduServer.ExpiresIn));
            return account;
        }

        static ICloudProvider SignedIn(string token = null)
        {
            ICloudProvider provider = PluginLoader.CreateProvider("Baidu");
            Assert.True(provider.DoLogin(NewAccount(token ?? (string)Server.IssueTokens()["access_token"])));
            Assert.True(provider.Initialize());
            return provider;
        }

        /// <summary>The test's own folder, with what the test put on the stand-in's disk beforehand.</summary>
        ICloudFolder Folder(ICloudProvider provider)
        {
            Directory.CreateDirectory(Disk());
            ICloudFolder root = provider.Roots[0];
            Assert.True(root.Refresh());
            ICloudFolder folder = root.GetSubfolderByName(name);
            Assert.True(folder.Refresh());
            return folder;
        }

        [Fact]
        public void SignIn_WithIssuedToken_ReadsQuotaAndUserName()
        {
            Directory.CreateDirectory(Disk());
            File.WriteAllBytes(Disk("q.bin"), new byte[1000]);
            ICloudProvider provider = SignedIn();
            long used = Directory.GetFiles(Server.Root, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
            Assert.Equal(BaiduServer.QuotaBytes, provider.Quota);
            Assert.Equal(BaiduServer.QuotaBytes - used, provider.Available);
            Assert.Equal(BaiduServer.UserName, provider.Roots[0].Name);
            Assert.Equal("/", provider.Roots[0].Id);
        }

        [Fact]
        public void RejectedToken_IsReportedAsAFailedRequest()
        {
            ICloudProvider provider = PluginLoader.CreateProvider("Baidu");
            Assert.True(provider.DoLogin(NewAccount("not-issued")));
            Assert.False(provider.RefreshQuota());
            Assert.False(provider.Initialize());
        }

        [Fact]
        public void Browse_ListsFoldersAndFiles()
        {
            Directory.CreateDirectory(Disk("sub"));
            File.WriteAllText(Disk("a.txt"), "abc");
            ICloudFolder folder = Folder(SignedIn());
            Assert.Equal(new[] { "sub" }, folder.SubDirectories.Select(f => f.Name));
            Assert.Equal(new[] { "a.txt" }, folder.Files.Select(f => f.Name));
            Assert.Equal(3, folder.Files[0].Size);
            Assert.Equal("/" + name + "/sub", folder.SubDirectories[0].Id);
            Assert.Equal(BaiduServer.UserName + "/" + name + "/sub", folder.SubDirectories[0].FullPath);
        }

        [Fact]
        public void CreateRenameCopyAndDeleteFolder()
        {
            Directory.CreateDirectory(Disk("dst"));
            ICloudFolder folder = Folder(SignedIn());
            Assert.True(folder.CreateSubfolder("new"));
            Assert.True(Directory.Exists(Disk("new")));
            ICloudFolder created = folder.GetSubfolderByName("new");
            Assert.True(created.Rename("renamed"));
            Assert.True(Directory.Exists(Disk("renamed")));
            File.WriteAllText(Disk("renamed", "in.txt"), "in");
            Assert.True(created.Copy(folder.GetSubfolderByName("dst")));
            Assert.Equal("in", File.ReadAllText(Disk("dst", "renamed", "in.txt")));
            Assert.True(created.Delete());
            Assert.False(Directory.Exists(Disk("renamed")));
        }

        [Fact]
        public void RenameCopyMoveAndDeleteFile()
        {
            Directory.CreateDirectory(Disk("dst"));
            File.WriteAllText(Disk("one.txt"), "one");
            File.WriteAllText(Disk("dst", "two.txt"), "old");
            ICloudFolder folder = Folder(SignedIn());
            ICloudFolder dst = folder.GetSubfolderByName("dst");
            ICloudFile file = folder.GetFileByName("one.txt");
            Assert.True(file.Rename("two.txt"));
            Assert.Equal("one", File.ReadAllText(Disk("two.txt")));
            Assert.False(file.Move(folder));
            // A file of the same name at the destination is replaced.
            Assert.True(file.Copy(dst));
            Assert.Equal("one", File.ReadAllText(Disk("dst", "two.txt")));
            Assert.True(dst.GetFileByName("two.txt").Delete());
            Assert.False(File.Exists(Disk("dst", "two.txt")));
            Assert.True(file.Move(dst));
            Assert.Equal("one", File.ReadAllText(Disk("dst", "two.txt")));
            Assert.False(File.Exists(Disk("two.txt")));
            Assert.Equal("/" + name + "/dst/two.txt", file.Id);
        }

        static byte[] Download(ICloudFile file, byte[] already)
        {
            string error = "";
            IDownloader downloader = file.CreateDownloader(ref error);
            var output = new MemoryStream();
            output.Write(already, 0, already.Length);
            var done = new ManualResetEvent(false);
            Exception failure = null;
            downloader.DownloadFileCompleted += (s, e) => { failure = e.Error; done.Set(); };
            Assert.True(downloader.StartDownload(output, already.Length));
            Assert.True(done.WaitOne(60000));
            Assert.Null(failure);
            return output.ToArray();
        }

        [Fact]
        public void Download_WholeAndResumed()
        {
            Directory.CreateDirectory(Disk());
            var data = new byte[300000];
            new Random(1).NextBytes(data);
            File.WriteAllBytes(Disk("d.bin"), data);
            ICloudFile file = Folder(SignedIn()).GetFileByName("d.bin");
            Assert.Equal(data, Download(file, new byte[0]));
            Assert.Equal(data, Download(file, data.Take(123456).ToArray()));
        }

        [Fact]
        public void ThumbnailAndHash()
        {
            Directory.CreateDirectory(Disk());
            using (var image = new Bitmap(400, 300)) image.Save(Disk("p.png"), System.Drawing.Imaging.ImageFormat.Png);
            ICloudFile file = Folder(SignedIn()).GetFileByName("p.png");
            using (var thumbnail = Image.FromStream(new MemoryStream(file.GetThumbnail())))
                Assert.True(thumbnail.Width <= 200 && thumbnail.Height <= 200);
            string md5 = BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(File.ReadAllBytes(Disk("p.png")))).Replace("-", "").ToLower();
            Assert.Equal(md5, file.GetHash(HashEnum.MD5).Value);
        }

        [Fact]
        public void Search_FindsFilesAndFoldersInTheRoot()
        {
            Directory.CreateDirectory(Path.Combine(Server.Root, name + "-needle-dir"));
            File.WriteAllText(Path.Combine(Server.Root, name + "-needle.txt"), "n");
            var hits = SignedIn().Search(name + "-needle");
            Assert.Contains(hits, i => i is ICloudFolder && i.Name == name + "-needle-dir");
            Assert.Contains(hits, i => i is ICloudFile && i.Name == name + "-needle.txt");
        }
    }
}
