using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CloudClient.Export;
using CloudClient.Model;
using Stubs;
using Xunit;
using Tests.Common;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mega.Tests
{
    /// <summary>
    /// Part 020 (MEGA) through the plug-in as the program loads it, against the stand-in
    /// stubs/Mega: the sign-in runs the part's own key derivation and RSA session against an account
    /// the stand-in made. Each test works in a folder of its own under the stand-in's root.
    /// </summary>
    public class MegaTests
    {
        static readonly MegaServer Server = StartServer();

        static MegaServer StartServer()
        {
            var server = new MegaServer(Path.Combine(Path.GetTempPath(), "mega-" + Guid.NewGuid().ToString("N")));
            server.Start();
            // As the program's start does, so that the uploader's parallel chunks each get a connection.
            ServicePointManager.DefaultConnectionLimit = 300;
            ServiceRedirect.Apply("https://g.api.mega.co.nz/=" + server.BaseUrl);
            return server;
        }

        readonly string name = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);

        string Disk(params string[] parts)
        {
            return Path.Combine(new[] { Server.Root, name }.Concat(parts).ToArray());
        }

        static Account NewAccount(string password = MegaServer.Password)
        {
            var account = new Account { Provider = "Mega" };
            account.SetProperty("Mega.Login", Utils.ProtectString(MegaServer.Email));
            account.SetProperty("Mega.Password", Utils.ProtectString(password));
            return account;
        }

        static ICloudProvider SignedIn(Account account = null)
        {
            ICloudProvider provider = PluginLoader.CreateProvider("Mega");
            Assert.True(provider.DoLogin(account ?? NewAccount()));
            Assert.True(provider.Initialize());
            return provider;
        }

        /// <summary>The test's own folder, as the tree loaded at sign-in holds it.</summary>
        ICloudFolder Folder(ICloudProvider provider)
        {
            return provider.Roots[0].GetSubfolderByName(name);
        }

        [Fact]
        public void SignIn_WithPassword_OpensASessionAndLoadsTheTree()
        {
            Directory.CreateDirectory(Disk());
            File.WriteAllBytes(Disk("q.bin"), new byte[1000]);
            Account account = NewAccount();
            ICloudProvider provider = SignedIn(account);
            long used = Directory.GetFiles(Server.Root, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
            Assert.Equal(MegaServer.QuotaBytes, provider.Quota);
            Assert.Equal(MegaServer.QuotaBytes - used, provider.Available);
            Assert.Equal(MegaServer.Email, account.Name);
            Assert.NotEqual("", Utils.UnProtectString(account.GetPropertyString("Mega.Ses", "")));
            Assert.Equal(16, Convert.FromBase64String(Utils.UnProtectString(account.GetPropertyString("Mega.Mkey", ""))).Length);
            Assert.Equal(2, provider.Roots.Count);
            Assert.NotNull(provider.Roots[0].GetSubfolderByName(name));
        }

        /// <summary>Answers the login dialog when it opens, as the user would: e-mail, the given password, OK.</summary>
        static void AnswerLoginDialog(string password)
        {
            new Thread(() =>
            {
                for (int i = 0; i < 300; i++)
                {
                    Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "FormSimpleLogin" && f.Visible);
                    if (form != null)
                    {
                        form.Invoke(new Action(() =>
                        {
                            Field(form, "textBoxUser").Text = MegaServer.Email;
                            Field(form, "textBoxPassword").Text = password;
                            ((Button)form.AcceptButton).PerformClick();
                        }));
                        return;
                    }
                    Thread.Sleep(100);
                }
            }) { IsBackground = true }.Start();
        }

        static TextBox Field(Form form, string name)
        {
            return (TextBox)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        [Fact]
        public void AddAccount_SignsInThroughTheLoginDialog()
        {
            AnswerLoginDialog(MegaServer.Password);
            Account account = PluginLoader.CreateProvider("Mega").AddAccount();
            Assert.NotNull(account);
            Assert.Equal(MegaServer.Email, account.Name);
            Assert.Equal(MegaServer.Password, Utils.UnProtectString(account.GetPropertyString("Mega.Password", "")));
        }

        [Fact]
        public void RefusedPassword_FailsTheSignIn()
        {
            int accepted = Server.LoginsAccepted, refused = Server.LoginsRefused;
            AnswerLoginDialog("wrong too");
            Account account = NewAccount("wrong");
            Assert.False(PluginLoader.CreateProvider("Mega").DoLogin(account));
            Assert.Equal(accepted, Server.LoginsAccepted);
            Assert.Equal(refused + 2, Server.LoginsRefused);
            Assert.Equal("", account.GetPropertyString("Mega.Ses", ""));
        }

        [Fact]
        public void StoredSession_IsReused_AndAnExpiredOneRenewedWithTheStoredPassword()
        {
            Account account = NewAccount();
            SignedIn(account);
            int logins = Server.LoginsAccepted;
            ICloudProvider provider = SignedIn(account);
            Assert.Equal(logins, Server.LoginsAccepted);
            Server.ExpireSessions();
            Assert.True(provider.RefreshQuota());
            Assert.Equal(logins + 1, Server.LoginsAccepted);
        }

        [Fact]
        public void Browse_DecryptsTheNames()
        {
            Directory.CreateDirectory(Disk("sub", "inner"));
            File.WriteAllText(Disk("sub", "a.txt"), "abc");
            ICloudFolder folder = Folder(SignedIn());
            Assert.Equal(new[] { "sub" }, folder.SubDirectories.Select(f => f.Name));
            ICloudFolder sub = folder.SubDirectories[0];
            Assert.Equal(new[] { "inner" }, sub.SubDirectories.Select(f => f.Name));
            Assert.Equal(new[] { "a.txt" }, sub.Files.Select(f => f.Name));
            Assert.Equal(3, sub.Files[0].Size);
        }

        [Fact]
        public void RenameCopyMoveAndDeleteFile()
        {
            Directory.CreateDirectory(Disk("dst"));
            File.WriteAllText(Disk("one.txt"), "one");
            ICloudFolder folder = Folder(SignedIn());
            ICloudFolder dst = folder.GetSubfolderByName("dst");
            ICloudFile file = folder.GetFileByName("one.txt");
            Assert.True(file.Rename("two.txt"));
            Assert.Equal("one", File.ReadAllText(Disk("two.txt")));
            Assert.True(file.Copy(dst));
            Assert.Equal("one", File.ReadAllText(Disk("dst", "two.txt")));
            Assert.NotNull(dst.GetFileByName("two.txt"));
            Assert.True(dst.GetFileByName("two.txt").Delete());
            Assert.False(File.Exists(Disk("dst", "two.txt")));
            Assert.True(File.Exists(Path.Combine(Server.TrashPath, "two.txt")));
            Assert.False(file.Move(folder));
            Assert.True(file.Move(dst));
            Assert.Equal("one", File.ReadAllText(Disk("dst", "two.txt")));
            Assert.False(File.Exists(Disk("two.txt")));
        }

        [Fact]
        public void RenameFileInASharedFolder_UsesTheSharedKey()
        {
            Directory.CreateDirectory(Disk("shared"));
            File.WriteAllText(Disk("shared", "one.txt"), "one");
            Server.Share(Disk("shared"));
            ICloudFile file = Folder(SignedIn()).GetSubfolderByName("shared").GetFileByName("one.txt");
            Assert.True(file.Rename("two.txt"));
            Assert.Equal("one", File.ReadAllText(Disk("shared", "two.txt")));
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
        public void Download_DecryptsWholeAndResumed()
        {
            Directory.CreateDirectory(Disk());
            var data = new byte[300000];
            new Random(2).NextBytes(data);
            File.WriteAllBytes(Disk("d.bin"), data);
            ICloudFile file = Folder(SignedIn()).GetFileByName("d.bin");
            Assert.Equal(data, Download(file, new byte[0]));
            Assert.Equal(data, Download(file, data.Take(123457).ToArray()));
        }

        [Fact]
        public void Upload_SendsTheFileEncryptedInChunks_AndDownloadsItBack()
        {
            Directory.CreateDirectory(Disk());
            ICloudFolder folder = Folder(SignedIn());
            var data = new byte[1500000];
            new Random(3).NextBytes(data);
            Assert.Null(Upload(folder, data, "up.bin"));
            Assert.Equal(data, File.ReadAllBytes(Disk("up.bin")));
            ICloudFile file = folder.GetFileByName("up.bin");
            Assert.Equal(data.Length, file.Size);
            Assert.Equal(data, Download(file, new byte[0]));
            // A second upload of the name replaces the file; the first goes to the trash.
            Assert.Null(Upload(folder, new byte[] { 1, 2, 3 }, "up.bin"));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Disk("up.bin")));
            Assert.Single(folder.Files, f => f.Name == "up.bin");
            Assert.Single(Directory.GetFiles(Server.TrashPath, "up.bin~*"), f => new FileInfo(f).Length == data.Length);
        }

        static Exception Upload(ICloudFolder folder, byte[] data, string fileName)
        {
            IUploader uploader = folder.CreateUploader(new MemoryStream(data), fileName, data.Length, DateTime.Now, DateTime.Now, "");
            var done = new ManualResetEvent(false);
            Exception error = null;
            uploader.UploadFileCompleted += (s, e) => { error = e.Error; done.Set(); };
            Assert.True(uploader.StartUpload());
            Assert.True(done.WaitOne(60000));
            return error;
        }

        [Fact]
        public void ShareLink_CarriesThePublicHandleAndTheFileKey()
        {
            Directory.CreateDirectory(Disk());
            File.WriteAllText(Disk("s.txt"), "shared");
            ICloudFile file = Folder(SignedIn()).GetFileByName("s.txt");
            string link = file.GetShareLink();
            Assert.Matches("^https://mega.nz/file/[A-Za-z0-9_-]{8}#[A-Za-z0-9_-]{43}$", link);
            Assert.Equal(link, file.GetShareLink());
        }

        [Fact]
        public void CreateMoveAndCopyFolder()
        {
            Directory.CreateDirectory(Disk("b"));
            Directory.CreateDirectory(Disk("c", "inner"));
            ICloudFolder folder = Folder(SignedIn());
            Assert.True(folder.CreateSubfolder("a"));
            Assert.True(Directory.Exists(Disk("a")));
            ICloudFolder b = folder.GetSubfolderByName("b");
            Assert.True(folder.GetSubfolderByName("a").Move(b));
            Assert.True(Directory.Exists(Disk("b", "a")));
            Assert.False(Directory.Exists(Disk("a")));
            Assert.True(folder.GetSubfolderByName("c").Copy(b));
            Assert.True(Directory.Exists(Disk("b", "c", "inner")));
        }

        [Fact]
        public void Delete_MovesToTheTrash_ThenDeletesFromThere_OrAtOnceWithTheSettingOff()
        {
            Directory.CreateDirectory(Disk("gone"));
            Directory.CreateDirectory(Disk("direct"));
            ICloudProvider provider = SignedIn();
            ICloudFolder folder = Folder(provider);
            ICloudFolder gone = folder.GetSubfolderByName("gone");
            Assert.True(gone.Delete());
            Assert.False(Directory.Exists(Disk("gone")));
            Assert.True(Directory.Exists(Path.Combine(Server.TrashPath, "gone")));
            Assert.True(gone.Delete());
            Assert.False(Directory.Exists(Path.Combine(Server.TrashPath, "gone")));
            // With the account's trash setting off, a delete is for good at once.
            provider.LoggedAccount.SetProperty("ForceDelete", "False");
            Assert.True(folder.GetSubfolderByName("direct").Delete());
            Assert.False(Directory.Exists(Disk("direct")));
            Assert.False(Directory.Exists(Path.Combine(Server.TrashPath, "direct")));
        }

        [Fact]
        public void RefusedCommand_IsReportedAsAFailure()
        {
            Directory.CreateDirectory(Disk("a"));
            Directory.CreateDirectory(Disk("b"));
            ICloudFolder folder = Folder(SignedIn());
            ICloudFolder b = folder.GetSubfolderByName("b");
            Assert.True(b.Delete());
            Assert.True(b.Delete());
            Assert.False(folder.GetSubfolderByName("a").Move(b));
            Assert.True(Directory.Exists(Disk("a")));
        }

        [Fact]
        public void Rename_ReachesTheServiceThenStopsAtAHiddenString()
        {
            Directory.CreateDirectory(Disk("old"));
            CloudResult result = Folder(SignedIn()).GetSubfolderByName("old").Rename("new");
            Assert.True(Directory.Exists(Disk("new")));
            Assert.False(result);
            Assert.Contains("hidden string 2400", (string)result.ResultInfo);
        }

        [Fact]
        public void Search_FindsFoldersInTheTree()
        {
            Directory.CreateDirectory(Disk("x", "a-needle"));
            var handler = new SearchHandler("NEEDLE");
            var found = new List<ICloudItem>();
            handler.ResultsFound += (s, e) => found.AddRange(e.CloudItems);
            ICloudProvider provider = SignedIn();
            provider.Search(handler);
            Assert.Contains(found, i => i.Name == "a-needle" && i.Parent.Name == "x");
        }
    }
}
