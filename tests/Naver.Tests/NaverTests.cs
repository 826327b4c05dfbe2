using System;
using System.IO;
using System.Linq;
using System.Threading;
using CloudClient.Export;
using CloudClient.Model;
using Stubs;
using Xunit;
using Tests.Common;

namespace Naver.Tests
{
    /// <summary>One stand-in for the whole class; its hosts are redirected once per process.</summary>
    public class NaverFixture : IDisposable
    {
        public NaverServer Server { get; private set; }

        public NaverFixture()
        {
            Server = new NaverServer(Path.Combine(Path.GetTempPath(), "naver-stub-" + Guid.NewGuid().ToString("N")));
            Server.Start();
            ServiceRedirect.Apply(Server.Redirects);
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(Server.Root, true);
        }
    }

    public class NaverTests : IClassFixture<NaverFixture>
    {
        private readonly NaverServer server;

        public NaverTests(NaverFixture fixture)
        {
            server = fixture.Server;
        }

        private string Disk(string path) => Path.Combine(server.Root, path);

        /// <summary>An account as the program keeps it: the user name and the password, protected.</summary>
        private static Account NaverAccount(string password)
        {
            Account account = new Account { Provider = "Naver", Name = NaverServer.User };
            account.SetProperty("Username", Utils.ProtectString(NaverServer.User));
            account.SetProperty("Password", Utils.ProtectString(password));
            return account;
        }

        /// <summary>Signs in, starts the account and returns the loaded top folder of the given name.</summary>
        private ICloudFolder Folder(string name, out ICloudProvider provider)
        {
            provider = PluginLoader.CreateProvider("Naver");
            Assert.True(provider.DoLogin(NaverAccount(NaverServer.Password)));
            Assert.True(provider.Initialize());
            ICloudFolder folder = provider.Roots.Single().GetSubfolderByName(name);
            Assert.True(folder.Refresh());
            return folder;
        }

        private ICloudFolder Folder(string name) => Folder(name, out _);

        [Fact]
        public void SignInTakesTheUserNameAndPasswordAndRefusesAWrongPassword()
        {
            ICloudProvider provider = PluginLoader.CreateProvider("Naver");
            Assert.False(provider.DoLogin(NaverAccount("wrong")));
            Assert.NotNull(provider.LastError);

            Assert.True(provider.DoLogin(NaverAccount(NaverServer.Password)));
        }

        [Fact]
        public void StartReadsTheSpace()
        {
            File.WriteAllBytes(Disk("quota.bin"), new byte[777]);
            long used = Directory.GetFiles(server.Root, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
            ICloudProvider provider = PluginLoader.CreateProvider("Naver");
            Assert.True(provider.DoLogin(NaverAccount(NaverServer.Password)));
            Assert.True(provider.Initialize());

            Assert.Equal(NaverServer.QuotaBytes, provider.Quota);
            Assert.Equal(NaverServer.QuotaBytes - used, provider.Available);
        }

        [Fact]
        public void BrowseListsTheRootAndAFolder()
        {
            Directory.CreateDirectory(Disk("browse/sub"));
            File.WriteAllBytes(Disk("browse/a.txt"), new byte[3]);

            ICloudProvider provider;
            ICloudFolder folder = Folder("browse", out provider);

            Assert.Equal("My NAVER MYBOX", provider.Roots.Single().Name);
            Assert.Equal("/browse/", folder.Id);
            Assert.Equal(new[] { "sub" }, folder.SubDirectories.Select(f => f.Name).ToArray());
            ICloudFile file = folder.Files.Single();
            Assert.Equal("/browse/a.txt", file.Id);
            Assert.Equal(3, file.Size);
        }

        [Fact]
        public void ListingsOfMoreThanOnePageAreReadWhole()
        {
            Directory.CreateDirectory(Disk("paged"));
            for (int i = 0; i < 501; i++) File.WriteAllBytes(Disk("paged/" + i.ToString("000") + ".txt"), new byte[0]);

            Assert.Equal(501, Folder("paged").Files.Count);
        }

        [Fact]
        public void CreateFolder()
        {
            Directory.CreateDirectory(Disk("create"));

            Assert.True(Folder("create").CreateSubfolder("new"));

            Assert.True(Directory.Exists(Disk("create/new")));
        }

        [Fact]
        public void RenameFolder()
        {
            Directory.CreateDirectory(Disk("rename/old"));
            File.WriteAllText(Disk("rename/old/f.txt"), "x");

            Assert.True(Folder("rename").GetSubfolderByName("old").Rename("renamed"));

            Assert.True(File.Exists(Disk("rename/renamed/f.txt")));
            Assert.False(Directory.Exists(Disk("rename/old")));
        }

        [Fact]
        public void MoveFolder()
        {
            Directory.CreateDirectory(Disk("movefolder/a"));
            Directory.CreateDirectory(Disk("movefolder/b"));
            ICloudFolder parent = Folder("movefolder");

            Assert.True(parent.GetSubfolderByName("a").Move(parent.GetSubfolderByName("b")));

            Assert.True(Directory.Exists(Disk("movefolder/b/a")));
            Assert.False(Directory.Exists(Disk("movefolder/a")));
        }

        [Fact]
        public void CopyFolder()
        {
            Directory.CreateDirectory(Disk("copyfolder/a"));
            File.WriteAllText(Disk("copyfolder/a/f.txt"), "x");
            Directory.CreateDirectory(Disk("copyfolder/b"));
            ICloudFolder parent = Folder("copyfolder");

            Assert.True(parent.GetSubfolderByName("a").Copy(parent.GetSubfolderByName("b")));

            Assert.Equal("x", File.ReadAllText(Disk("copyfolder/b/a/f.txt")));
            Assert.True(File.Exists(Disk("copyfolder/a/f.txt")));
        }

        [Fact]
        public void DeleteFolder()
        {
            Directory.CreateDirectory(Disk("deletefolder/gone"));
            ICloudFolder parent = Folder("deletefolder");

            Assert.True(parent.GetSubfolderByName("gone").Delete());

            Assert.False(Directory.Exists(Disk("deletefolder/gone")));
        }

        [Fact]
        public void RenameFile()
        {
            Directory.CreateDirectory(Disk("renamefile"));
            File.WriteAllText(Disk("renamefile/a.txt"), "x");

            Assert.True(Folder("renamefile").Files.Single().Rename("b.txt"));

            Assert.Equal(new[] { "b.txt" }, Directory.GetFiles(Disk("renamefile")).Select(Path.GetFileName).ToArray());
        }

        [Fact]
        public void MoveFile()
        {
            Directory.CreateDirectory(Disk("movefile/dst"));
            File.WriteAllText(Disk("movefile/a.txt"), "x");
            ICloudFolder folder = Folder("movefile");

            Assert.True(folder.Files.Single().Move(folder.GetSubfolderByName("dst")));

            Assert.True(File.Exists(Disk("movefile/dst/a.txt")));
            Assert.False(File.Exists(Disk("movefile/a.txt")));
        }

        [Fact]
        public void CopyFile()
        {
            Directory.CreateDirectory(Disk("copyfile/dst"));
            File.WriteAllText(Disk("copyfile/a.txt"), "x");
            ICloudFolder folder = Folder("copyfile");

            Assert.True(folder.Files.Single().Copy(folder.GetSubfolderByName("dst")));

            Assert.Equal("x", File.ReadAllText(Disk("copyfile/dst/a.txt")));
            Assert.True(File.Exists(Disk("copyfile/a.txt")));
        }

        [Fact]
        public void DeleteFile()
        {
            Directory.CreateDirectory(Disk("deletefile"));
            File.WriteAllText(Disk("deletefile/a.txt"), "x");
            ICloudFolder folder = Folder("deletefile");

            Assert.True(folder.Files.Single().Delete());

            Assert.False(File.Exists(Disk("deletefile/a.txt")));
            Assert.Empty(folder.Files);
        }

        [Fact]
        public void AFailedRequestIsReportedWithTheServicesStatus()
        {
            Directory.CreateDirectory(Disk("failing"));
            File.WriteAllText(Disk("failing/a.txt"), "a");
            File.WriteAllText(Disk("failing/b.txt"), "b");

            CloudResult result = Folder("failing").GetFileByName("a.txt").Rename("b.txt");

            Assert.False(result);
            Assert.Equal("duplicated", result.ResultInfo);
            Assert.Equal("b", File.ReadAllText(Disk("failing/b.txt")));
        }

        [Fact]
        public void Upload()
        {
            Directory.CreateDirectory(Disk("upload"));
            byte[] data = Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray();
            ICloudFolder folder = Folder("upload");

            IUploader uploader = folder.CreateUploader(new MemoryStream(data), "up load.bin", data.Length, DateTime.Now, DateTime.Now);
            var done = new ManualResetEvent(false);
            Exception error = null;
            uploader.UploadFileCompleted += (s, e) => { error = e.Error; done.Set(); };
            Assert.True(uploader.StartUpload());
            Assert.True(done.WaitOne(30000));

            Assert.Null(error);
            Assert.Equal(data, File.ReadAllBytes(Disk("upload/up load.bin")));
        }

        private byte[] Download(ICloudFile file, byte[] already)
        {
            string url = "";
            IDownloader downloader = file.CreateDownloader(ref url);
            var output = new MemoryStream();
            output.Write(already, 0, already.Length);
            var done = new ManualResetEvent(false);
            Exception failure = null;
            downloader.DownloadFileCompleted += (s, e) => { failure = e.Error; done.Set(); };
            Assert.True(downloader.StartDownload(output, already.Length));
            Assert.True(done.WaitOne(30000));
            Assert.Null(failure);
            return output.ToArray();
        }

        [Fact]
        public void DownloadResumesWhereTheFileStops()
        {
            Directory.CreateDirectory(Disk("download"));
            byte[] data = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Disk("download/d.bin"), data);

            Assert.Equal(data, Download(Folder("download").Files.Single(), data.Take(1000).ToArray()));
        }

        [Fact]
        public void ALapsedSessionIsRenewedForListingsAndDownloads()
        {
            Directory.CreateDirectory(Disk("lapsed"));
            File.WriteAllText(Disk("lapsed/a.txt"), "abc");
            ICloudFolder folder = Folder("lapsed");

            server.ExpireSessions();
            Assert.True(folder.Refresh());
            server.ExpireSessions();
            Assert.Equal(new byte[] { 97, 98, 99 }, Download(folder.Files.Single(), new byte[0]));
        }

        [Fact]
        public void ShareLinkOfAFileIsCreatedOnceAndThenRead()
        {
            Directory.CreateDirectory(Disk("share"));
            File.WriteAllText(Disk("share/a.txt"), "x");
            ICloudFile file = Folder("share").Files.Single();

            string link = file.GetShareLink();

            Assert.Equal(server.LinkUrl(server.LinkOf("/share/a.txt")), link);
            Assert.Equal(link, Folder("share").Files.Single().GetShareLink());
        }

        [Fact]
        public void ThumbnailOfAnImage()
        {
            Directory.CreateDirectory(Disk("thumbs"));
            File.WriteAllBytes(Disk("thumbs/p.jpg"), new byte[] { 1, 2, 3 });
            File.WriteAllBytes(Disk("thumbs/t.txt"), new byte[] { 1 });
            ICloudFolder folder = Folder("thumbs");

            Assert.Equal(new byte[] { 1, 2, 3 }, folder.GetFileByName("p.jpg").GetThumbnail());
            Assert.Null(folder.GetFileByName("t.txt").GetThumbnail());
        }
    }
}
