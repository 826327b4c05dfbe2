using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using CloudClient.Export;
using CloudClient.Model;
using Stubs;
using Xunit;
using Tests.Common;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Amazon.Tests
{
    /// <summary>
    /// Part 009 (Amazon Cloud Drive) through the plug-in as the program loads it, against the stand-in
    /// stubs/Amazon. The sign-in itself runs in an embedded browser and can't finish here: the accounts
    /// hold the tokens the stand-in issued, as after that sign-in. Each test works in its own folder.
    /// </summary>
    public class AmazonTests
    {
        static readonly AmazonServer Server = StartServer();

        static AmazonServer StartServer()
        {
            var server = new AmazonServer(Path.Combine(Path.GetTempPath(), "amazon-" + Guid.NewGuid().ToString("N")));
            server.Start();
            ServiceRedirect.Apply("https://www.amazon.com/=" + server.BaseUrl + ";https://api.amazon.com/=" + server.BaseUrl + ";https://drive.amazonaws.com/=" + server.BaseUrl);
            return server;
        }

        readonly string name = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);

        string Disk(params string[] parts)
        {
            return Path.Combine(new[] { Server.Root, name }.Concat(parts).ToArray());
        }

        static Account NewAccount(DateTime expiry)
        {
            Dictionary<string, object> tokens = Server.IssueTokens();
            var account = new Account { Provider = "Amazon", Name = "drive" };
            account.SetProperty("Property_Amazon_AccessToken", Utils.ProtectString((string)tokens["access_token"]));
            account.SetProperty("Property_Amazon_Expiry", expiry);
            account.SetProperty("Property_Amazon_RefreshToken", Utils.ProtectString((string)tokens["refresh_token"]));
            return account;
        }

        static ICloudProvider SignedIn()
        {
            ICloudProvider provider = PluginLoader.CreateProvider("Amazon");
            Assert.True(provider.DoLogin(NewAccount(DateTime.Now.AddHours(1))));
            Assert.True(provider.Initialize());
            return provider;
        }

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
        public void SignIn_WithStoredToken_FindsTheRootAndReadsQuota()
        {
            Directory.CreateDirectory(Disk());
            File.WriteAllBytes(Disk("q.bin"), new byte[777]);
            long used = Directory.GetFiles(Server.Root, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
            ICloudProvider provider = SignedIn();
            Assert.Equal(AmazonServer.QuotaBytes, provider.Quota);
            Assert.Equal(AmazonServer.QuotaBytes - used, provider.Available);
            Assert.Contains(name, provider.Roots[0].SubDirectories.Select(f => f.Name));
        }

        [Fact]
        public void ExpiredToken_IsRefreshedAndTheNewTokensAreKept()
        {
            Account account = NewAccount(DateTime.Now.AddMinutes(-1));
            string refresh = account.GetPropertyString("Property_Amazon_RefreshToken", "");
            ICloudProvider provider = PluginLoader.CreateProvider("Amazon");
            Assert.True(provider.DoLogin(account));
            Assert.NotEqual(refresh, account.GetPropertyString("Property_Amazon_RefreshToken", ""));
            Assert.True((DateTime)account.GetProperty("Property_Amazon_Expiry", DateTime.MinValue) > DateTime.Now);
            Assert.True(provider.Initialize());
        }

        [Fact]
        public void RejectedToken_IsReportedAsAFailedRequest()
        {
            ICloudProvider provider = SignedIn();
            Server.ExpireAccessTokens();
            Assert.False(provider.RefreshQuota());
            Assert.False(provider.Roots[0].Refresh());
        }

        [Fact]
        public void Browse_ListsFoldersAndFilesOverSeveralPages()
        {
            Directory.CreateDirectory(Disk("sub"));
            for (int i = 0; i < AmazonServer.PageSize + 5; i++) File.WriteAllText(Disk("f" + i.ToString("000") + ".txt"), "x" + i);
            ICloudFolder folder = Folder(SignedIn());
            Assert.Equal(new[] { "sub" }, folder.SubDirectories.Select(f => f.Name));
            Assert.Equal(AmazonServer.PageSize + 5, folder.Files.Count);
            Assert.Equal("/" + name + "/sub", folder.SubDirectories[0].FullPath);
            Assert.Equal(2, folder.GetFileByName("f002.txt").Size);
        }

        [Fact]
        public void CreateRenameAndTrashFolder()
        {
            ICloudFolder folder = Folder(SignedIn());
            Assert.True(folder.CreateSubfolder("new"));
            Assert.True(Directory.Exists(Disk("new")));
            ICloudFolder created = folder.GetSubfolderByName("new");
            Assert.True(created.Rename("renamed"));
            Assert.True(Directory.Exists(Disk("renamed")));
            Assert.True(created.Delete());
            Assert.False(Directory.Exists(Disk("renamed")));
            Assert.Single(Directory.GetDirectories(Path.Combine(Server.Root, AmazonServer.TrashFolder), "*-renamed"));
        }

        [Fact]
        public void MoveFolderAndFile()
        {
            Directory.CreateDirectory(Disk("a"));
            Directory.CreateDirectory(Disk("b"));
            File.WriteAllText(Disk("m.txt"), "m");
            ICloudFolder folder = Folder(SignedIn());
            ICloudFolder b = folder.GetSubfolderByName("b");
            Assert.True(folder.GetSubfolderByName("a").Move(b));
            Assert.True(Directory.Exists(Disk("b", "a")));
            Assert.True(folder.GetFileByName("m.txt").Move(b));
            Assert.Equal("m", File.ReadAllText(Disk("b", "m.txt")));
            Assert.False(File.Exists(Disk("m.txt")));
        }

        [Fact]
        public void RenameAndTrashFile()
        {
            Directory.CreateDirectory(Disk());
            File.WriteAllText(Disk("one.txt"), "one");
            ICloudFolder folder = Folder(SignedIn());
            ICloudFile file = folder.GetFileByName("one.txt");
            Assert.True(file.Rename("two.txt"));
            Assert.Equal("one", File.ReadAllText(Disk("two.txt")));
            Assert.True(file.Delete());
            Assert.False(File.Exists(Disk("two.txt")));
            Assert.Null(folder.GetFileByName("two.txt"));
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
            new Random(7).NextBytes(data);
            File.WriteAllBytes(Disk("d.bin"), data);
            ICloudFile file = Folder(SignedIn()).GetFileByName("d.bin");
            Assert.Equal(data, Download(file, new byte[0]));
            Assert.Equal(data, Download(file, data.Take(100000).ToArray()));
        }

        [Fact]
        public void ShareLinkAndHash()
        {
            Directory.CreateDirectory(Disk());
            File.WriteAllText(Disk("s.txt"), "shared");
            ICloudFile file = Folder(SignedIn()).GetFileByName("s.txt");
            string link = file.GetShareLink();
            Assert.StartsWith(Server.BaseUrl, link);
            Assert.Equal("shared", new WebClient().DownloadString(link));
            string md5 = BitConverter.ToString(MD5.Create().ComputeHash(File.ReadAllBytes(Disk("s.txt")))).Replace("-", "").ToLower();
            Assert.Equal(md5, file.GetHash(HashEnum.MD5).Value);
        }
    }
}
