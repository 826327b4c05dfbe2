using System;
using System.IO;
using System.Linq;
using System.Threading;
using CloudClient.Export;
using CloudClient.Model;
using Xunit;
using Tests.Common;

namespace WebDav.Tests
{
    /// <summary>One server for the whole class; the Yandex.Disk variant's fixed address is redirected to it.</summary>
    public class WebDavFixture : IDisposable
    {
        public WebDavServer Server { get; } = new WebDavServer();

        public WebDavFixture()
        {
            ServiceRedirect.Apply("https://webdav.yandex.ru/=" + Server.Url + "/");
        }

        public void Dispose() => Server.Dispose();
    }

    public class WebDavTests : IClassFixture<WebDavFixture>
    {
        private readonly WebDavServer server;

        public WebDavTests(WebDavFixture fixture)
        {
            server = fixture.Server;
        }

        /// <summary>An account as the program keeps it: server, user name and password, protected.</summary>
        private Account DavAccount(string password, string provider = "WebDav")
        {
            Account account = new Account { Provider = provider, Name = WebDavServer.User };
            account.SetProperty("Server", Utils.ProtectString(server.Url));
            account.SetProperty("Username", Utils.ProtectString(WebDavServer.User));
            account.SetProperty("Password", Utils.ProtectString(password));
            return account;
        }

        /// <summary>Signs in, starts the account and returns the loaded top folder of the given name.</summary>
        private ICloudFolder Folder(string name)
        {
            ICloudProvider provider = PluginLoader.CreateProvider("WebDav");
            Assert.True(provider.DoLogin(DavAccount(WebDavServer.Password)));
            Assert.True(provider.Initialize());
            ICloudFolder folder = provider.Roots.Single().GetSubfolderByName(name);
            Assert.True(folder.Refresh());
            return folder;
        }

        [Fact]
        public void SignInChecksTheServerUserAndPasswordAndRefusesAWrongPassword()
        {
            ICloudProvider provider = PluginLoader.CreateProvider("WebDav");
            Assert.False(provider.DoLogin(DavAccount("wrong")));
            Assert.Contains("401", provider.LastError);

            Assert.True(provider.DoLogin(DavAccount(WebDavServer.Password)));
        }

        [Fact]
        public void BrowseListsFoldersAndFilesWithDecodedNames()
        {
            Directory.CreateDirectory(server.Disk("browse/my folder"));
            File.WriteAllBytes(server.Disk("browse/a b.txt"), new byte[5]);

            ICloudFolder folder = Folder("browse");

            Assert.Equal("/browse/", folder.Id);
            Assert.Equal("my folder", folder.SubDirectories.Single().Name);
            Assert.Equal("/browse/my%20folder/", folder.SubDirectories.Single().Id);
            ICloudFile file = folder.Files.Single();
            Assert.Equal("a b.txt", file.Name);
            Assert.Equal(5, file.Size);
        }

        [Fact]
        public void CreateFolder()
        {
            Directory.CreateDirectory(server.Disk("create"));

            Assert.True(Folder("create").CreateSubfolder("new one"));

            Assert.True(Directory.Exists(server.Disk("create/new one")));
        }

        [Fact]
        public void RenameFolderMovesItsFilesAlong()
        {
            Directory.CreateDirectory(server.Disk("rename/old"));
            File.WriteAllText(server.Disk("rename/old/f.txt"), "x");
            ICloudFolder old = Folder("rename").GetSubfolderByName("old");
            Assert.True(old.Refresh());

            Assert.True(old.Rename("renamed"));

            Assert.True(File.Exists(server.Disk("rename/renamed/f.txt")));
            Assert.Equal("/rename/renamed/f.txt", old.Files.Single().Id);
            Assert.True(old.Files.Single().Rename("g.txt"));
            Assert.True(File.Exists(server.Disk("rename/renamed/g.txt")));
        }

        [Fact]
        public void AFolderRenamedToANameWithASpaceListsItsOwnContents()
        {
            Directory.CreateDirectory(server.Disk("renamespace/old"));
            File.WriteAllText(server.Disk("renamespace/old/f.txt"), "x");
            ICloudFolder old = Folder("renamespace").GetSubfolderByName("old");

            Assert.True(old.Rename("new name"));

            Assert.True(old.Refresh());
            Assert.Empty(old.SubDirectories);
            Assert.Equal("f.txt", old.Files.Single().Name);
        }

        [Fact]
        public void MoveFolder()
        {
            Directory.CreateDirectory(server.Disk("movefolder/a"));
            Directory.CreateDirectory(server.Disk("movefolder/b"));
            ICloudFolder parent = Folder("movefolder");

            Assert.True(parent.GetSubfolderByName("a").Move(parent.GetSubfolderByName("b")));

            Assert.True(Directory.Exists(server.Disk("movefolder/b/a")));
            Assert.False(Directory.Exists(server.Disk("movefolder/a")));
        }

        [Fact]
        public void CopyFolder()
        {
            Directory.CreateDirectory(server.Disk("copyfolder/a"));
            File.WriteAllText(server.Disk("copyfolder/a/f.txt"), "x");
            Directory.CreateDirectory(server.Disk("copyfolder/b"));
            ICloudFolder parent = Folder("copyfolder");

            Assert.True(parent.GetSubfolderByName("a").Copy(parent.GetSubfolderByName("b")));

            Assert.Equal("x", File.ReadAllText(server.Disk("copyfolder/b/a/f.txt")));
            Assert.True(File.Exists(server.Disk("copyfolder/a/f.txt")));
        }

        [Fact]
        public void DeleteFolder()
        {
            Directory.CreateDirectory(server.Disk("deletefolder/gone"));
            ICloudFolder parent = Folder("deletefolder");

            Assert.True(parent.GetSubfolderByName("gone").Delete());

            Assert.False(Directory.Exists(server.Disk("deletefolder/gone")));
            Assert.Empty(parent.SubDirectories);
        }

        [Fact]
        public void MoveFile()
        {
            Directory.CreateDirectory(server.Disk("movefile/dst"));
            File.WriteAllText(server.Disk("movefile/a.txt"), "x");
            ICloudFolder folder = Folder("movefile");

            Assert.True(folder.Files.Single().Move(folder.GetSubfolderByName("dst")));

            Assert.True(File.Exists(server.Disk("movefile/dst/a.txt")));
            Assert.False(File.Exists(server.Disk("movefile/a.txt")));
        }

        [Fact]
        public void CopyFile()
        {
            Directory.CreateDirectory(server.Disk("copyfile/dst"));
            File.WriteAllText(server.Disk("copyfile/a.txt"), "x");
            ICloudFolder folder = Folder("copyfile");

            Assert.True(folder.Files.Single().Copy(folder.GetSubfolderByName("dst")));

            Assert.Equal("x", File.ReadAllText(server.Disk("copyfile/dst/a.txt")));
            Assert.True(File.Exists(server.Disk("copyfile/a.txt")));
        }

        [Fact]
        public void DeleteFile()
        {
            Directory.CreateDirectory(server.Disk("deletefile"));
            File.WriteAllText(server.Disk("deletefile/a.txt"), "x");
            ICloudFolder folder = Folder("deletefile");

            Assert.True(folder.Files.Single().Delete());

            Assert.False(File.Exists(server.Disk("deletefile/a.txt")));
            Assert.Empty(folder.Files);
        }

        [Fact]
        public void AFailedRequestIsReported()
        {
            Directory.CreateDirectory(server.Disk("failing/a"));
            ICloudFolder a = Folder("failing").GetSubfolderByName("a");
            Directory.Delete(server.Disk("failing/a"));

            CloudResult result = a.Rename("b");

            Assert.False(result);
            Assert.Contains("The remote server returned an error", (string)result.ResultInfo);
            Assert.False(Directory.Exists(server.Disk("failing/b")));
        }

        [Fact]
        public void DownloadResumesWhereTheFileStops()
        {
            Directory.CreateDirectory(server.Disk("download"));
            byte[] data = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(server.Disk("download/d.bin"), data);
            string url = "";
            IDownloader downloader = Folder("download").Files.Single().CreateDownloader(ref url);
            var output = new MemoryStream();
            output.Write(data, 0, 1000);
            var done = new ManualResetEvent(false);
            Exception failure = null;
            downloader.DownloadFileCompleted += (s, e) => { failure = e.Error; done.Set(); };

            Assert.True(downloader.StartDownload(output, 1000));
            Assert.True(done.WaitOne(30000));

            Assert.Null(failure);
            Assert.Equal(data, output.ToArray());
        }

        [Fact]
        public void TheYandexDiskVariantIsListedApartFromYandexDiskRestAndUsesItsFixedServer()
        {
            Directory.CreateDirectory(server.Disk("yandex"));
            ICloudProvider provider = PluginLoader.CreateProvider("Yandex.Webdav");
            Account account = DavAccount(WebDavServer.Password, "Yandex.Webdav");
            account.SetProperty("Server", Utils.ProtectString("http://127.0.0.1:1"));

            Assert.Equal("CloudWebDav.CloudProviderWebDav", provider.GetType().BaseType.FullName);
            Assert.True(provider.DoLogin(account));
            Assert.True(provider.Initialize());
            Assert.NotNull(provider.Roots.Single().GetSubfolderByName("yandex"));
        }
    }
}
