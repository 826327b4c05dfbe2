using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using AirExplorer.Core;
using CloudClient;
using CloudClient.Export;
using CloudClient.Model;
using Xunit;

namespace FtpSftp.Tests
{
    /// <summary>Part 004 (FTP) against pyftpdlib on 127.0.0.1 (a file past 1 MiB fails there), one test per job.</summary>
    public class FtpTests : IClassFixture<FullFtpServer>
    {
        readonly FtpServer S;

        public FtpTests(FullFtpServer server)
        {
            S = server;
        }

        /// <summary>Logs in as the program does at start, and opens the account's root folder (of this class's server or the one given).</summary>
        ICloudFolder Root(LocalServer server = null)
        {
            ICloudProvider p = Plugin.Create("FTP");
            Assert.True(p.DoLogin(FtpServer.AccountFor((server ?? S).Port)));
            Assert.True(p.Initialize());
            return p.Roots[0];
        }

        void FillLogin(Form f, string password)
        {
            Plugin.Field(f, "textBoxServer").Text = "127.0.0.1";
            ((NumericUpDown)Plugin.Field(f, "numericUpDownPort")).Value = S.Port;
            Plugin.Field(f, "textBoxUserName").Text = LocalServer.User;
            Plugin.Field(f, "textBoxPassword").Text = password;
        }

        [Fact]
        public void AddAccount_ThroughTheLoginDialog()
        {
            ICloudProvider p = Plugin.Create("FTP");
            var dialog = Plugin.Answer("FormLoginFTP", f => FillLogin(f, LocalServer.Password), "btnOk");
            Account a = p.AddAccount();
            Assert.True(dialog.Result);
            Assert.Equal("airtest@127.0.0.1", a.Name);
            Assert.Same(a, p.LoggedAccount);
            Assert.Equal(LocalServer.Password, Utils.UnProtectString(a.GetPropertyString("FTP.Password", "")));
            Assert.Equal(S.Port.ToString(), a.GetPropertyString("FTP.Port", ""));
        }

        [Fact]
        public void WrongPassword_IsRefused()
        {
            ICloudProvider p = Plugin.Create("FTP");
            // The stored password fails, so the dialog opens; a wrong one typed there fails too.
            var dialog = Plugin.Answer("FormLoginFTP", f => FillLogin(f, "wrong"), "btnOk");
            Assert.False(p.DoLogin(FtpServer.AccountFor(S.Port, "also-wrong")));
            Assert.True(dialog.Result);
        }

        [Fact]
        public void EditParameters_StoresWhatTheDialogHolds()
        {
            ICloudProvider p = Plugin.Create("FTP");
            Account a = FtpServer.AccountFor(S.Port, "old");
            var dialog = Plugin.Answer("FormLoginFTP", f => FillLogin(f, LocalServer.Password), "btnOk");
            p.EditParameters(a);
            Assert.True(dialog.Result);
            Assert.Equal(LocalServer.Password, Utils.UnProtectString(a.GetPropertyString("FTP.Password", "")));
            Assert.True(Plugin.Create("FTP").DoLogin(a));
        }

        /// <summary>An account with SSL on: the client asks the server for TLS before it sends the user name.</summary>
        [Fact]
        public void Ssl_AsksForTlsBeforeTheUserName()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var first = System.Threading.Tasks.Task.Run(() =>
            {
                using (var c = listener.AcceptTcpClient())
                {
                    c.GetStream().Write(System.Text.Encoding.ASCII.GetBytes("220 ready\r\n"), 0, 11);
                    return new StreamReader(c.GetStream()).ReadLine();
                }
            });
            Account a = FtpServer.AccountFor(((System.Net.IPEndPoint)listener.LocalEndpoint).Port);
            a.SetProperty("FTP.SSL", "True");
            var dialog = Plugin.Answer("FormLoginFTP", f => { }, "btnCancel");
            Assert.False(Plugin.Create("FTP").DoLogin(a));
            listener.Stop();
            Assert.Equal("AUTH TLS", first.Result);
        }

        [Fact]
        public void Browse_ListsFoldersAndFiles()
        {
            Directory.CreateDirectory(S.Disk("browse/inner"));
            File.WriteAllBytes(S.Disk("browse/inner/b.bin"), new byte[1234]);
            ICloudFolder browse = Root().GetSubfolderByName("browse");
            Assert.True(browse.Refresh());
            ICloudFolder inner = browse.GetSubfolderByName("inner");
            Assert.True(inner.Refresh());
            Assert.Equal(1234, inner.GetFileByName("b.bin").Size);
            // The listing gives no creation time: the folder's properties show the modified one.
            Assert.Equal(inner.UpdatedTime, inner.CreatedTime);
        }

        [Fact]
        public void Search_FindsTheFilesOfEverySubfolder()
        {
            for (int i = 0; i < 8; i++)
            {
                Directory.CreateDirectory(S.Disk("find/d" + i + "/e"));
                File.WriteAllText(S.Disk("find/d" + i + "/e/hit" + i + ".txt"), "x");
            }
            ICloudFolder find = Root().GetSubfolderByName("find");
            var found = new System.Collections.Concurrent.ConcurrentBag<string>();
            var search = new SearchHandler("hit");
            search.ResultsFound += (s, e) => e.CloudItems.ForEach(item => found.Add(item.Name));
            find.Search(search);
            Assert.Equal(8, found.Count);
        }

        [Fact]
        public void ListingAFolderGoneFromTheServer_Fails()
        {
            Directory.CreateDirectory(S.Disk("gone"));
            ICloudFolder gone = Root().GetSubfolderByName("gone");
            Directory.Delete(S.Disk("gone"));
            Assert.False(gone.Refresh());
        }

        [Fact]
        public void CreateFolder_AndOneWhoseNameAFileHas()
        {
            ICloudFolder root = Root();
            Assert.True(root.CreateSubfolder("made"));
            Assert.True(Directory.Exists(S.Disk("made")));
            Assert.NotNull(root.GetSubfolderByName("made"));
            // A file of that name: the server refuses, nothing is made; a folder made since the listing is no failure.
            File.WriteAllText(S.Disk("taken"), "x");
            Directory.CreateDirectory(S.Disk("late"));
            Assert.False(root.CreateSubfolder("taken"));
            Assert.True(File.Exists(S.Disk("taken")));
            Assert.True(root.CreateSubfolder("late"));
        }

        [Fact]
        public void Rename_FileAndFolder()
        {
            Directory.CreateDirectory(S.Disk("ren/dir"));
            File.WriteAllText(S.Disk("ren/dir/in.txt"), "x");
            File.WriteAllText(S.Disk("ren/f.txt"), "x");
            ICloudFolder ren = Root().GetSubfolderByName("ren");
            Assert.True(ren.Refresh());
            Assert.True(ren.GetFileByName("f.txt").Rename("g.txt"));
            ICloudFolder dir = ren.GetSubfolderByName("dir");
            Assert.True(dir.Rename("dir2"));
            Assert.True(File.Exists(S.Disk("ren/g.txt")));
            Assert.False(File.Exists(S.Disk("ren/f.txt")));
            Assert.True(Directory.Exists(S.Disk("ren/dir2")));
            // The renamed folder is listed again under its new path.
            Assert.True(dir.Refresh());
            Assert.NotNull(dir.GetFileByName("in.txt"));
        }

        [Fact]
        public void Rename_FolderTwice()
        {
            Directory.CreateDirectory(S.Disk("ren2/dir"));
            ICloudFolder dir = Root().GetSubfolderByName("ren2").GetSubfolderByName("dir");
            Assert.True(dir.Rename("dir2"));
            Assert.True(dir.Rename("dir3"));
            Assert.True(Directory.Exists(S.Disk("ren2/dir3")));
        }

        [Fact]
        public void Move_FileAndFolder()
        {
            Directory.CreateDirectory(S.Disk("mv-target"));
            Directory.CreateDirectory(S.Disk("mv-dir"));
            File.WriteAllText(S.Disk("mv-dir/in.txt"), "x");
            File.WriteAllText(S.Disk("mv.txt"), "x");
            ICloudFolder root = Root();
            ICloudFolder target = root.GetSubfolderByName("mv-target");
            Assert.True(root.GetFileByName("mv.txt").Move(target));
            ICloudFolder dir = root.GetSubfolderByName("mv-dir");
            Assert.True(dir.Move(target));
            Assert.True(File.Exists(S.Disk("mv-target/mv.txt")));
            Assert.True(File.Exists(S.Disk("mv-target/mv-dir/in.txt")));
            // The moved folder is listed again under its new path.
            Assert.True(dir.Refresh());
            Assert.NotNull(dir.GetFileByName("in.txt"));
        }

        [Fact]
        public void Delete_FileAndFolderWithContent()
        {
            Directory.CreateDirectory(S.Disk("del-dir/sub"));
            File.WriteAllText(S.Disk("del-dir/sub/f.txt"), "x");
            File.WriteAllText(S.Disk("del.txt"), "x");
            ICloudFolder root = Root();
            Assert.True(root.GetFileByName("del.txt").Delete());
            Assert.True(root.GetSubfolderByName("del-dir").Delete());
            Assert.False(File.Exists(S.Disk("del.txt")));
            Assert.False(Directory.Exists(S.Disk("del-dir")));
        }

        [Fact]
        public void Upload_StoresTheContentAndTheTime()
        {
            byte[] data = Plugin.Bytes(100000, 1);
            var modified = new DateTime(2020, 1, 2, 3, 4, 5);
            Plugin.Upload(Root(), "up.bin", data, modified);
            Assert.Equal(data, File.ReadAllBytes(S.Disk("up.bin")));
            Assert.Equal(modified, File.GetLastWriteTimeUtc(S.Disk("up.bin")));
        }

        /// <summary>The server takes the data but fails the transfer (the file passes its size limit): the upload fails.</summary>
        [Fact]
        public void Upload_TheServerFails_EndsInError()
        {
            byte[] data = new byte[1024 * 1024 + 10000];
            Assert.NotNull(Plugin.TryUpload(Root(), "cut.bin", data, DateTime.UtcNow).Error);
            Assert.True(new FileInfo(S.Disk("cut.bin")).Length < data.Length);
        }

        /// <summary>
        /// 1.5 MB to a server reading 50 KB/s: its reply comes some 20 s after the last write, and the upload completes;
        /// one cancelled while it waits for that reply ends cancelled and leaves no file on the server.
        /// </summary>
        [Fact]
        public void Upload_ToAServerThatReadsSlowly_CompletesOrIsCancelled()
        {
            using (var slow = new SlowFtpServer())
            {
                byte[] data = Plugin.Bytes(1500000, 3);
                Plugin.Upload(Root(slow), "slow.bin", data, DateTime.UtcNow);
                Assert.Equal(data, File.ReadAllBytes(slow.Disk("slow.bin")));
                Assert.True(Plugin.TryUpload(Root(slow), "cancel.bin", Plugin.Bytes(300000, 4), DateTime.UtcNow, up => up.Cancel()).Cancelled);
                Assert.False(File.Exists(slow.Disk("cancel.bin")));
            }
        }

        /// <summary>The server stops 1 s into a download it sends at 50 KB/s: the program's download task ends in Error and leaves no file.</summary>
        [Fact]
        public void Download_CutOffByTheServer_EndsInErrorWithNoFile()
        {
            string local = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(local);
            var slow = new SlowFtpServer();
            File.WriteAllBytes(slow.Disk("cut.bin"), new byte[200000]);
            var task = new DownloadFileTask(Root(slow).GetFileByName("cut.bin"), local, new DownloadJob(local, null, TransferMode.Normal), null, false);
            var done = new ManualResetEventSlim();
            task.Completed += t => done.Set();
            task.Start();
            Thread.Sleep(1000);
            slow.Dispose();
            Assert.True(done.Wait(60000));
            Assert.Equal(TaskState.Error, task.State);
            Assert.False(File.Exists(Path.Combine(local, "cut.bin")));
        }

        [Fact]
        public void Download_AndResume()
        {
            byte[] data = Plugin.Bytes(100000, 2);
            File.WriteAllBytes(S.Disk("down.bin"), data);
            ICloudFile file = Root().GetFileByName("down.bin");
            Assert.Equal(data, Plugin.Download(file, new byte[0]));
            byte[] head = new byte[30000];
            Array.Copy(data, head, head.Length);
            Assert.Equal(data, Plugin.Download(file, head));
        }
    }
}
