using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using CloudClient.Export;
using CloudClient.Model;
using Stubs;
using Xunit;
using Tests.Common;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MediaFire.Tests
{
    /// <summary>
    /// Part 007 (MediaFire) through the plug-in as the program loads it, against the stand-in
    /// stubs/MediaFire. Each test works in a folder of its own under the stand-in's root.
    /// </summary>
    public class MediaFireTests
    {
        static readonly MediaFireServer Server = StartServer();

        static MediaFireServer StartServer()
        {
            var server = new MediaFireServer(Path.Combine(Path.GetTempPath(), "mediafire-" + Guid.NewGuid().ToString("N")));
            server.Start();
            ServiceRedirect.Apply("https://api.mediafire.com/=" + server.BaseUrl + ";https://www.mediafire.com/=" + server.BaseUrl);
            return server;
        }

        readonly string name = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);

        string Disk(params string[] parts)
        {
            return Path.Combine(new[] { Server.Root, name }.Concat(parts).ToArray());
        }

        static Account NewAccount(string password = MediaFireServer.Password)
        {
            var account = new Account { Provider = "MediaFire", Name = MediaFireServer.Email };
            account.SetProperty("AccountType", Utils.ProtectString(MediaFireServer.Email));
            account.SetProperty("OauthToken", Utils.ProtectString(password));
            return account;
        }

        static ICloudProvider SignedIn()
        {
            ICloudProvider provider = PluginLoader.CreateProvider("MediaFire");
            Assert.True(provider.DoLogin(NewAccount()));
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

        static byte[] Bytes(int size)
        {
            var data = new byte[size];
            new Random(size).NextBytes(data);
            return data;
        }

        static Exception Upload(ICloudFolder folder, Stream stream, string fileName, long size, string hash = "")
        {
            IUploader uploader = folder.CreateUploader(stream, fileName, size, DateTime.Now, DateTime.Now, hash);
            var done = new ManualResetEvent(false);
            Exception error = null;
            uploader.UploadFileCompleted += (s, e) => { error = e.Error; done.Set(); };
            Assert.True(uploader.StartUpload());
            Assert.True(done.WaitOne(60000));
            return error;
        }

        [Fact]
        public void SignIn_WithStoredPassword_ReadsQuotaFromTheFolder()
        {
            Directory.CreateDirectory(Disk());
            File.WriteAllBytes(Disk("q.bin"), Bytes(1000));
            long used = Directory.GetFiles(Server.Root, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
            ICloudProvider provider = SignedIn();
            Assert.Equal(MediaFireServer.StorageLimit, provider.Quota);
            Assert.Equal(MediaFireServer.StorageLimit - used, provider.Available);
            Assert.Equal("My Files", provider.Roots[0].Name);
        }

        /// <summary>Answers the sign-in form when it opens, as the user would: e-mail, the given password, OK.</summary>
        static void AnswerLoginForm(string password)
        {
            new Thread(() =>
            {
                for (int i = 0; i < 300; i++)
                {
                    Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "FormLoginMediaFire" && f.Visible);
                    if (form != null)
                    {
                        form.Invoke(new Action(() =>
                        {
                            form.Controls["textBoxLogin"].Text = MediaFireServer.Email;
                            form.Controls["textBoxPassword"].Text = password;
                            ((Button)form.Controls["btnOk"]).PerformClick();
                        }));
                        return;
                    }
                    Thread.Sleep(100);
                }
            }) { IsBackground = true }.Start();
        }

        [Fact]
        public void AddAccount_SignsInThroughTheLoginForm()
        {
            ICloudProvider provider = PluginLoader.CreateProvider("MediaFire");
            AnswerLoginForm(MediaFireServer.Password);
            Account account = provider.AddAccount();
            Assert.NotNull(account);
            Assert.Equal(MediaFireServer.Email, account.Name);
            Assert.Equal(MediaFireServer.Password, Utils.UnProtectString(account.GetPropertyString("OauthToken", "")));
        }

        [Fact]
        public void RefusedPassword_FailsTheSignIn()
        {
            ICloudProvider provider = PluginLoader.CreateProvider("MediaFire");
            int refused = Server.LoginsRefused;
            AnswerLoginForm("wrong too");
            Assert.False(provider.DoLogin(NewAccount("wrong")));
            Assert.Equal(refused + 2, Server.LoginsRefused);
        }

        [Fact]
        public void ExpiredSession_IsRenewedWithTheStoredPassword()
        {
            ICloudProvider provider = SignedIn();
            int issued = Server.SessionsIssued;
            // Nine minutes later: the provider's own clock says the session is over.
            provider.GetType().GetField("_sessionExpiration", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(provider, DateTime.Now.AddSeconds(-1));
            Assert.True(provider.RefreshQuota());
            Assert.Equal(issued + 1, Server.SessionsIssued);
        }

        [Fact]
        public void RejectedSession_IsReportedAsAFailedRequest()
        {
            ICloudProvider provider = SignedIn();
            Server.ExpireSessions();
            Assert.False(provider.RefreshQuota());
            Assert.False(provider.Roots[0].Refresh());
        }

        [Fact]
        public void Browse_ListsFoldersAndFilesOverSeveralPages()
        {
            Directory.CreateDirectory(Disk("sub"));
            for (int i = 0; i < MediaFireServer.ChunkSize + 5; i++) File.WriteAllText(Disk("f" + i.ToString("000") + ".txt"), "x" + i);
            ICloudFolder folder = Folder(SignedIn());
            Assert.Equal(new[] { "sub" }, folder.SubDirectories.Select(f => f.Name));
            Assert.Equal(MediaFireServer.ChunkSize + 5, folder.Files.Count);
            Assert.Equal("My Files/" + name + "/sub", folder.SubDirectories[0].FullPath);
            Assert.Equal(2, folder.GetFileByName("f002.txt").Size);
        }

        [Fact]
        public void CreateRenameAndDeleteFolder()
        {
            ICloudFolder folder = Folder(SignedIn());
            Assert.True(folder.CreateSubfolder("new"));
            Assert.True(Directory.Exists(Disk("new")));
            ICloudFolder created = folder.GetSubfolderByName("new");
            Assert.True(folder.Refresh());
            created = folder.GetSubfolderByName("new");
            Assert.True(created.Rename("renamed"));
            Assert.True(Directory.Exists(Disk("renamed")));
            Assert.True(created.Delete());
            Assert.False(Directory.Exists(Disk("renamed")));
        }

        [Fact]
        public void MoveAndCopyFolder()
        {
            Directory.CreateDirectory(Disk("a"));
            Directory.CreateDirectory(Disk("b"));
            Directory.CreateDirectory(Disk("c", "inner"));
            File.WriteAllText(Disk("c", "inner", "x.txt"), "x");
            ICloudFolder folder = Folder(SignedIn());
            Assert.True(folder.GetSubfolderByName("a").Move(folder.GetSubfolderByName("b")));
            Assert.True(Directory.Exists(Disk("b", "a")));
            Assert.False(Directory.Exists(Disk("a")));
            Assert.True(folder.GetSubfolderByName("c").Copy(folder.GetSubfolderByName("b")));
            Assert.Equal("x", File.ReadAllText(Disk("b", "c", "inner", "x.txt")));
            Assert.True(Directory.Exists(Disk("c", "inner")));
        }

        [Fact]
        public void RenameMoveCopyAndDeleteFile()
        {
            Directory.CreateDirectory(Disk("dst"));
            File.WriteAllText(Disk("one.txt"), "one");
            ICloudFolder folder = Folder(SignedIn());
            ICloudFolder dst = folder.GetSubfolderByName("dst");
            Assert.True(dst.Refresh());
            ICloudFile file = folder.GetFileByName("one.txt");
            Assert.True(file.Rename("two.txt"));
            Assert.Equal("one", File.ReadAllText(Disk("two.txt")));
            Assert.True(file.Copy(dst));
            Assert.Equal("one", File.ReadAllText(Disk("dst", "two.txt")));
            Assert.NotNull(dst.GetFileByName("two.txt"));
            Assert.True(folder.GetFileByName("two.txt").Delete());
            Assert.False(File.Exists(Disk("two.txt")));
            File.WriteAllText(Disk("three.txt"), "three");
            Assert.True(folder.Refresh());
            Assert.True(folder.GetFileByName("three.txt").Move(dst));
            Assert.Equal("three", File.ReadAllText(Disk("dst", "three.txt")));
            Assert.False(File.Exists(Disk("three.txt")));
        }

        [Fact]
        public void ResumableUpload_SendsEveryUnitAndLeavesTheFile()
        {
            ICloudFolder folder = Folder(SignedIn());
            byte[] data = Bytes(MediaFireServer.UnitSize * 2 + 12345);
            Assert.Null(Upload(folder, new MemoryStream(data), "big.bin", data.Length));
            Assert.Equal(data, File.ReadAllBytes(Disk("big.bin")));
            Assert.Equal(data.Length, folder.GetFileByName("big.bin").Size);
        }

        [Fact]
        public void ResumableUpload_ALastUnitOneByteShortOfFull()
        {
            ICloudFolder folder = Folder(SignedIn());
            byte[] data = Bytes(MediaFireServer.UnitSize * 2 - 1);
            Assert.Null(Upload(folder, new MemoryStream(data), "edge.bin", data.Length));
            Assert.Equal(data, File.ReadAllBytes(Disk("edge.bin")));
        }

        [Fact]
        public void ResumableUpload_OfAFileChangedSinceItsHash_FailsWhenThePollRefusesIt()
        {
            ICloudFolder folder = Folder(SignedIn());
            byte[] data = Bytes(5000);
            string hashBefore = BitConverter.ToString(SHA256.Create().ComputeHash(data)).Replace("-", "").ToLower();
            data[0] ^= 1;
            Assert.NotNull(Upload(folder, new MemoryStream(data), "changed.bin", data.Length, hashBefore));
            Assert.False(File.Exists(Disk("changed.bin")));
        }

        class OneWayStream : MemoryStream
        {
            public OneWayStream(byte[] data) : base(data) { }
            public override bool CanSeek { get { return false; } }
        }

        [Fact]
        public void SimpleUpload_OfAStreamThatCannotSeekAndOfAnEmptyFile()
        {
            ICloudFolder folder = Folder(SignedIn());
            byte[] data = Bytes(70000);
            Assert.Null(Upload(folder, new OneWayStream(data), "plain.bin", data.Length));
            Assert.Equal(data, File.ReadAllBytes(Disk("plain.bin")));
            Assert.Null(Upload(folder, new MemoryStream(), "empty.txt", 0));
            Assert.Equal(0, new FileInfo(Disk("empty.txt")).Length);
        }

        [Fact]
        public void RefusedUpload_IsReportedAndDoesNotHoldBackTheNextOne()
        {
            ICloudProvider provider = SignedIn();
            ICloudFolder folder = Folder(provider);
            Directory.Delete(Disk(), true);
            Assert.NotNull(Upload(folder, new OneWayStream(Bytes(100)), "gone.bin", 100));
            // The error answer clears the time of the last upload, so the next one need not wait.
            Assert.Equal(DateTime.MinValue, provider.GetType().GetField("_lastRequestTime", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(provider));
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
            byte[] data = Bytes(300000);
            File.WriteAllBytes(Disk("d.bin"), data);
            ICloudFile file = Folder(SignedIn()).GetFileByName("d.bin");
            Assert.Equal(data, Download(file, new byte[0]));
            Assert.Equal(data, Download(file, data.Take(123456).ToArray()));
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
            string sha = BitConverter.ToString(SHA256.Create().ComputeHash(File.ReadAllBytes(Disk("s.txt")))).Replace("-", "").ToLower();
            Assert.Equal(sha, file.GetHash(HashEnum.SHA256).Value);
        }

        [Fact]
        public void Search_FindsFilesAndFolders()
        {
            Directory.CreateDirectory(Disk("needle-dir"));
            File.WriteAllText(Disk("a-needle.txt"), "n");
            ICloudProvider provider = SignedIn();
            var hits = provider.Search("needle").Select(i => i.Name).ToList();
            Assert.Contains("needle-dir", hits);
            Assert.Contains("a-needle.txt", hits);
        }
    }
}
