using System;
using System.IO;
using System.Windows.Forms;
using CloudClient.Export;
using CloudClient.Model;
using Xunit;

namespace FtpSftp.Tests
{
    /// <summary>Part 005 (SFTP) against OpenSSH's sshd on 127.0.0.1, one test per job.</summary>
    public class SftpTests : IClassFixture<SftpServer>
    {
        readonly SftpServer S;

        public SftpTests(SftpServer server)
        {
            S = server;
        }

        /// <summary>An account as the login dialog stores it.</summary>
        Account Account(string password, string keyFile = "")
        {
            var a = new Account { Provider = "SFTP", Name = LocalServer.User + "@127.0.0.1" };
            a.SetProperty("SFTP.Username", Utils.ProtectString(LocalServer.User));
            a.SetProperty("SFTP.Password", Utils.ProtectString(password));
            a.SetProperty("SFTP.Host", Utils.ProtectString("127.0.0.1"));
            a.SetProperty("SFTP.Port", S.Port.ToString());
            a.SetProperty("SFTP.ssh_key_file", Utils.ProtectString(keyFile));
            a.SetProperty("SFTP.ssh_pass_file", Utils.ProtectString(""));
            return a;
        }

        ICloudProvider Provider(Account a)
        {
            ICloudProvider p = Plugin.Create("SFTP");
            Assert.True(p.DoLogin(a));
            Assert.True(p.Initialize());
            return p;
        }

        /// <summary>The server's whole file system is the account's root: walks down to the test folder.</summary>
        ICloudFolder Home(ICloudProvider p = null)
        {
            S.Own();
            ICloudFolder f = (p ?? Provider(Account(LocalServer.Password))).Roots[0];
            foreach (string part in S.Root.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                f = f.GetSubfolderByName(part);
                Assert.True(f.Refresh());
            }
            return f;
        }

        void FillLogin(Form f, string password)
        {
            Plugin.Field(f, "textBoxServer").Text = "127.0.0.1";
            ((NumericUpDown)Plugin.Field(f, "numericUpDownPort")).Value = S.Port;
            Plugin.Field(f, "textBoxUser").Text = LocalServer.User;
            Plugin.Field(f, "textBoxPassword").Text = password;
        }

        [Fact]
        public void AddAccount_ThroughTheLoginDialog()
        {
            ICloudProvider p = Plugin.Create("SFTP");
            var dialog = Plugin.Answer("FormSFTPLogin", f => FillLogin(f, LocalServer.Password), "btnOk");
            Account a = p.AddAccount();
            Assert.True(dialog.Result);
            Assert.Equal("airtest@127.0.0.1", a.Name);
            Assert.Equal(LocalServer.Password, Utils.UnProtectString(a.GetPropertyString("SFTP.Password", "")));
        }

        [Fact]
        public void WrongPassword_IsRefused()
        {
            ICloudProvider p = Plugin.Create("SFTP");
            var dialog = Plugin.Answer("FormSFTPLogin", f => FillLogin(f, "wrong"), "btnOk");
            Assert.False(p.DoLogin(Account("also-wrong")));
            Assert.True(dialog.Result);
        }

        [Fact]
        public void Login_WithAKeyFile()
        {
            Assert.NotNull(Home(Provider(Account("", S.KeyFile))));
        }

        [Fact]
        public void EditParameters_StoresWhatTheDialogHolds()
        {
            Account a = Account("old");
            var dialog = Plugin.Answer("FormSFTPLogin", f => FillLogin(f, LocalServer.Password), "btnOk");
            Plugin.Create("SFTP").EditParameters(a);
            Assert.True(dialog.Result);
            Assert.Equal(LocalServer.Password, Utils.UnProtectString(a.GetPropertyString("SFTP.Password", "")));
            Assert.True(Plugin.Create("SFTP").DoLogin(a));
        }

        /// <summary>A passphrase typed in the dialog is kept for the next login with that key.</summary>
        [Fact]
        public void EditParameters_StoresTheKeyPassphrase()
        {
            string key = S.Root + ".sshd/key-pp";
            File.Copy(S.KeyFile, key, true);
            System.Diagnostics.Process.Start("ssh-keygen", "-q -p -P \"\" -N pp -f " + key).WaitForExit();
            Account a = Account("", key);
            var dialog = Plugin.Answer("FormSFTPLogin", f => Plugin.Field(f, "textBoxPrivateKeyPassword").Text = "pp", "btnOk");
            Plugin.Create("SFTP").EditParameters(a);
            Assert.True(dialog.Result);
            Assert.Equal("pp", Utils.UnProtectString(a.GetPropertyString("SFTP.ssh_pass_file", "")));
            Assert.NotNull(Home(Provider(a)));
        }

        [Fact]
        public void Browse_ListsFoldersAndFiles()
        {
            Directory.CreateDirectory(S.Disk("browse/inner"));
            File.WriteAllBytes(S.Disk("browse/inner/b.bin"), new byte[1234]);
            ICloudFolder browse = Home().GetSubfolderByName("browse");
            Assert.True(browse.Refresh());
            ICloudFolder inner = browse.GetSubfolderByName("inner");
            Assert.True(inner.Refresh());
            Assert.Equal(1234, inner.GetFileByName("b.bin").Size);
        }

        [Fact]
        public void ListingAFolderGoneFromTheServer_Fails()
        {
            Directory.CreateDirectory(S.Disk("gone"));
            ICloudFolder gone = Home().GetSubfolderByName("gone");
            Directory.Delete(S.Disk("gone"));
            Assert.False(gone.Refresh());
        }

        [Fact]
        public void CreateFolder()
        {
            ICloudFolder home = Home();
            Assert.True(home.CreateSubfolder("made"));
            Assert.True(Directory.Exists(S.Disk("made")));
            Assert.NotNull(home.GetSubfolderByName("made"));
        }

        [Fact]
        public void Rename_FileAndFolder()
        {
            Directory.CreateDirectory(S.Disk("ren/dir"));
            File.WriteAllText(S.Disk("ren/dir/in.txt"), "x");
            File.WriteAllText(S.Disk("ren/f.txt"), "x");
            ICloudFolder ren = Home().GetSubfolderByName("ren");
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
        public void Rename_AFolderTwice()
        {
            Directory.CreateDirectory(S.Disk("ren2/dir"));
            ICloudFolder ren = Home().GetSubfolderByName("ren2");
            Assert.True(ren.Refresh());
            ICloudFolder dir = ren.GetSubfolderByName("dir");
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
            ICloudFolder home = Home();
            ICloudFolder target = home.GetSubfolderByName("mv-target");
            Assert.True(home.GetFileByName("mv.txt").Move(target));
            ICloudFolder dir = home.GetSubfolderByName("mv-dir");
            Assert.True(dir.Move(target));
            Assert.True(File.Exists(S.Disk("mv-target/mv.txt")));
            Assert.True(File.Exists(S.Disk("mv-target/mv-dir/in.txt")));
            // The moved folder is listed again under its new path.
            Assert.True(dir.Refresh());
            Assert.NotNull(dir.GetFileByName("in.txt"));
        }

        [Fact]
        public void Copy_FileAndFolder()
        {
            Directory.CreateDirectory(S.Disk("cp-target"));
            Directory.CreateDirectory(S.Disk("cp-dir/sub"));
            File.WriteAllText(S.Disk("cp-dir/sub/f.txt"), "deep");
            File.WriteAllText(S.Disk("cp.txt"), "x");
            ICloudFolder home = Home();
            ICloudFolder target = home.GetSubfolderByName("cp-target");
            Assert.True(home.GetFileByName("cp.txt").Copy(target));
            Assert.True(home.GetSubfolderByName("cp-dir").Copy(target));
            Assert.Equal("x", File.ReadAllText(S.Disk("cp-target/cp.txt")));
            Assert.Equal("deep", File.ReadAllText(S.Disk("cp-target/cp-dir/sub/f.txt")));
            Assert.True(File.Exists(S.Disk("cp.txt")));
            Assert.NotNull(target.GetFileByName("cp.txt"));
        }

        [Fact]
        public void Delete_FileAndFolderWithContent()
        {
            Directory.CreateDirectory(S.Disk("del-dir/sub"));
            File.WriteAllText(S.Disk("del-dir/sub/f.txt"), "x");
            File.WriteAllText(S.Disk("del.txt"), "x");
            ICloudFolder home = Home();
            Assert.True(home.GetFileByName("del.txt").Delete());
            Assert.True(home.GetSubfolderByName("del-dir").Delete());
            Assert.False(File.Exists(S.Disk("del.txt")));
            Assert.False(Directory.Exists(S.Disk("del-dir")));
        }

        [Fact]
        public void Upload_StoresTheContentAndTheTime()
        {
            byte[] data = Plugin.Bytes(100000, 3);
            var modified = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            Plugin.Upload(Home(), "up.bin", data, modified);
            Assert.Equal(data, File.ReadAllBytes(S.Disk("up.bin")));
            Assert.Equal(modified, File.GetLastWriteTimeUtc(S.Disk("up.bin")));
        }

        [Fact]
        public void Download_AndResume()
        {
            byte[] data = Plugin.Bytes(100000, 4);
            File.WriteAllBytes(S.Disk("down.bin"), data);
            ICloudFile file = Home().GetFileByName("down.bin");
            Assert.Equal(data, Plugin.Download(file, new byte[0]));
            byte[] head = new byte[30000];
            Array.Copy(data, head, head.Length);
            Assert.Equal(data, Plugin.Download(file, head));
        }

        [Fact]
        public void Quota_FromTheServersFileSystem()
        {
            ICloudProvider p = Plugin.Create("SFTP");
            Assert.True(p.DoLogin(Account(LocalServer.Password)));
            Assert.True(p.RefreshQuota());
            Assert.Equal(new DriveInfo("/").TotalSize, p.Quota);
            Assert.True(p.Available > 0 && p.Available <= p.Quota);
        }
    }
}
