using System;
using System.IO;
using System.Linq;
using System.Threading;
using CloudClient.Export;
using CloudClient.Model;
using Stubs;
using Xunit;
using Tests.Common;

namespace HiDrive.Tests
{
    /// <summary>One stand-in for the whole class; its host is redirected once per process.</summary>
    public class HiDriveFixture : IDisposable
    {
        public HiDriveServer Server { get; private set; }

        public HiDriveFixture()
        {
            Server = new HiDriveServer(Path.Combine(Path.GetTempPath(), "hidrive-stub-" + Guid.NewGuid().ToString("N")));
            Server.Start();
            ServiceRedirect.Apply(Server.Redirects);
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(Server.Root, true);
        }
    }

    /// <summary>
    /// Part 008 (HiDrive) as the program loads it, from an account that holds the bearer token the
    /// stand-in issued (the sign-in window's embedded browser shows nothing under Mono).
    /// </summary>
    public class HiDriveTests : IClassFixture<HiDriveFixture>
    {
        private readonly HiDriveServer server;

        public HiDriveTests(HiDriveFixture fixture)
        {
            server = fixture.Server;
        }

        private ICloudProvider Provider(string token)
        {
            ICloudProvider provider = PluginLoader.CreateProvider("HiDrive");
            var account = new Account { Provider = "HiDrive", Name = "user" };
            account.SetProperty("HiDrive_AccessToken", Utils.ProtectString(token));
            Assert.True(provider.DoLogin(account));
            return provider;
        }

        /// <summary>A new folder under Root holding the given files (name, size), listed through the part.</summary>
        private ICloudFolder Folder(params object[] files)
        {
            string name = "f" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Directory.CreateDirectory(Path.Combine(server.Root, name));
            for (int i = 0; i < files.Length; i += 2) File.WriteAllBytes(Path.Combine(server.Root, name, (string)files[i]), Bytes((int)files[i + 1]));
            ICloudProvider provider = Provider(server.IssueToken());
            Assert.True(provider.Initialize());
            ICloudFolder folder = provider.Roots[0].GetSubfolderByName(name);
            Assert.True(folder.Refresh());
            return folder;
        }

        private string Disk(ICloudFolder folder, params string[] names)
        {
            return Path.Combine(new[] { server.Root, folder.Name }.Concat(names).ToArray());
        }

        private static byte[] Bytes(int size)
        {
            var data = new byte[size];
            new Random(size).NextBytes(data);
            return data;
        }

        [Fact]
        public void SignIn_UsesTheStoredBearerToken_AndFailsWithoutOne()
        {
            ICloudProvider provider = PluginLoader.CreateProvider("HiDrive");
            var account = new Account { Provider = "HiDrive", Name = "user" };
            Assert.False(provider.DoLogin(account));
            account.SetProperty("HiDrive_AccessToken", Utils.ProtectString("token-1"));
            Assert.True(provider.DoLogin(account));
            Assert.Equal("HiDrive", provider.Name);
        }

        [Fact]
        public void TheStartReadsTheSpaceOfTheUsersZone()
        {
            ICloudProvider provider = Provider(server.IssueToken());

            Assert.True(provider.Initialize());

            long used = Directory.GetFiles(server.Root, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
            Assert.Equal(HiDriveServer.QuotaBytes, provider.Quota);
            Assert.Equal(HiDriveServer.QuotaBytes - used, provider.Available);
        }

        [Fact]
        public void ATokenTheServiceRefusesFailsTheStart()
        {
            Assert.False(Provider("not-issued").Initialize());
        }

        [Fact]
        public void ListingShowsFoldersAndFiles()
        {
            ICloudFolder folder = Folder("a b.txt", 10, "c.bin", 3000);
            Directory.CreateDirectory(Disk(folder, "Sub"));

            Assert.True(folder.Refresh());

            Assert.Equal(new[] { "a b.txt", "c.bin" }, folder.Files.Select(f => f.Name).OrderBy(n => n));
            Assert.Equal(3000, folder.GetFileByName("c.bin").Size);
            Assert.Equal("Sub", folder.SubDirectories.Single().Name);
        }

        [Fact]
        public void CreatingRenamingAndDeletingAFolder()
        {
            ICloudFolder folder = Folder();

            Assert.True(folder.CreateSubfolder("New one"));
            Assert.True(Directory.Exists(Disk(folder, "New one")));
            ICloudFolder created = folder.GetSubfolderByName("New one");
            Assert.True(created.Rename("Renamed"));
            Assert.True(Directory.Exists(Disk(folder, "Renamed")));
            Assert.True(created.Delete());

            Assert.Empty(Directory.GetFileSystemEntries(Disk(folder)));
            Assert.Empty(folder.SubDirectories);
        }

        [Fact]
        public void MovingAndCopyingAFolder()
        {
            ICloudFolder folder = Folder();
            Directory.CreateDirectory(Disk(folder, "Src", "Inner"));
            File.WriteAllBytes(Disk(folder, "Src", "Inner", "x.bin"), Bytes(21));
            Directory.CreateDirectory(Disk(folder, "Dest"));
            Assert.True(folder.Refresh());
            ICloudFolder dest = folder.GetSubfolderByName("Dest");
            Assert.True(dest.Refresh());

            Assert.True(folder.GetSubfolderByName("Src").Copy(dest));
            Assert.Equal(Bytes(21), File.ReadAllBytes(Disk(folder, "Dest", "Src", "Inner", "x.bin")));
            Assert.True(folder.GetSubfolderByName("Src").Move(dest));

            Assert.True(Directory.Exists(Disk(folder, "Dest", "Src (1)", "Inner")));
            Assert.False(Directory.Exists(Disk(folder, "Src")));
        }

        [Fact]
        public void CopyingAFolderIntoOneNotYetListed()
        {
            ICloudFolder folder = Folder();
            Directory.CreateDirectory(Disk(folder, "Src"));
            Directory.CreateDirectory(Disk(folder, "Dest"));
            Assert.True(folder.Refresh());

            Assert.True(folder.GetSubfolderByName("Src").Copy(folder.GetSubfolderByName("Dest")));
            Assert.True(Directory.Exists(Disk(folder, "Dest", "Src")));
        }

        [Fact]
        public void RenamingMovingCopyingAndDeletingFiles()
        {
            ICloudFolder folder = Folder("one.txt", 11, "two.txt", 22);
            Directory.CreateDirectory(Disk(folder, "Dest"));
            Assert.True(folder.Refresh());
            ICloudFolder dest = folder.GetSubfolderByName("Dest");
            Assert.True(dest.Refresh());

            Assert.True(folder.GetFileByName("one.txt").Rename("uno.txt"));
            Assert.True(folder.GetFileByName("uno.txt").Copy(dest));
            Assert.True(folder.GetFileByName("two.txt").Move(dest));
            Assert.True(folder.GetFileByName("uno.txt").Delete());

            Assert.Equal(Bytes(11), File.ReadAllBytes(Disk(folder, "Dest", "uno.txt")));
            Assert.Equal(Bytes(22), File.ReadAllBytes(Disk(folder, "Dest", "two.txt")));
            Assert.Empty(Directory.GetFiles(Disk(folder)));
            Assert.Empty(folder.Files);
        }

        [Fact]
        public void UploadingStoresTheFileWithItsTime()
        {
            ICloudFolder folder = Folder();
            byte[] data = Bytes(200000);
            var modified = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc);

            IUploader uploader = folder.CreateUploader(new MemoryStream(data), "up load.bin", data.Length, modified, modified, "");
            var done = new ManualResetEvent(false);
            Exception error = null;
            uploader.UploadFileCompleted += (s, e) => { error = e.Error; done.Set(); };
            Assert.True(uploader.StartUpload());
            Assert.True(done.WaitOne(60000));

            Assert.Null(error);
            Assert.Equal(data, File.ReadAllBytes(Disk(folder, "up load.bin")));
            Assert.Equal(modified, File.GetLastWriteTimeUtc(Disk(folder, "up load.bin")));
            Assert.Equal(data.Length, folder.GetFileByName("up load.bin").Size);
        }

        private static byte[] Download(ICloudFile file, byte[] already)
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
        public void DownloadingWholeAndResumed()
        {
            ICloudFile file = Folder("get.bin", 300000).GetFileByName("get.bin");

            Assert.Equal(Bytes(300000), Download(file, new byte[0]));
            Assert.Equal(Bytes(300000), Download(file, Bytes(300000).Take(123456).ToArray()));
        }

        [Fact]
        public void AFileShareLinkAndDownloadLinkGiveItsContent()
        {
            ICloudFile file = Folder("s.bin", 55).GetFileByName("s.bin");

            string link = file.GetShareLink();

            Assert.Equal(link, file.GetShareLink());
            using (var client = new System.Net.WebClient())
            {
                Assert.Equal(Bytes(55), client.DownloadData(link));
                Assert.Equal(Bytes(55), client.DownloadData(file.GetDownloadUrl()));
            }
        }

        [Fact]
        public void AFolderShareLinkIsMadeOnceAndReused()
        {
            ICloudFolder folder = Folder("s.txt", 3);

            string link = folder.GetShareLink();

            Assert.StartsWith(server.BaseUrl, link);
            Assert.Equal(link, folder.GetShareLink());
            using (var client = new System.Net.WebClient())
                Assert.Equal("s.txt", client.DownloadString(link));
        }
    }
}
