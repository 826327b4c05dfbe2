using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using CloudClient.Export;
using CloudClient.Model;
using FtpSftp.Tests;
using Xunit;

namespace Cli.Tests
{
    /// <summary>
    /// The real servers and a settings folder of the program's own (XDG_CONFIG_HOME, shared with the program's runs so
    /// that the accounts' protected passwords open there): command line enabled with a password, and the accounts
    /// "ftp", "sftp", "badftp" (a wrong password) and "mailru" (Mail.ru's stand-in, through the ServiceRedirects
    /// setting) as the program keeps them in Accounts.xml.
    /// </summary>
    public class CliFixture : IDisposable
    {
        public const string CmdPassword = "cli-pw";
        public readonly FtpServer Ftp = new FtpServer();
        public readonly SftpServer Sftp = new SftpServer();
        public readonly SmtpServer Smtp = new SmtpServer();
        public readonly Stubs.MailRuServer MailRu = new Stubs.MailRuServer(Path.Combine(Config, "mailru"));
        public static readonly string Config = Path.Combine(Path.GetTempPath(), "cli-" + Guid.NewGuid().ToString("N"));

        static CliFixture()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Config);
        }

        public CliFixture()
        {
            string folder = Path.Combine(Config, AppInfo.GetProductName());
            Directory.CreateDirectory(folder);
            MailRu.Start();
            var settings = new AirExplorer.XmlSettings(folder, AppInfo.GetProductName().ToLower() + ".xml");
            settings.SetValue("EnableCommandLine", true);
            settings.SetValue("CommandLinePassword", AppInfo.ComputeMd5Hash(CmdPassword));
            settings.SetValue("email.server", "127.0.0.1");
            settings.SetValue("email.port", Smtp.Port.ToString());
            settings.SetValue("email.enablessl", false);
            settings.SetValue("email.from", "cli@mail.example");
            settings.SetValue("email.destination", "reports@mail.example");
            settings.SetValue("ServiceRedirects", MailRu.Redirects);
            settings.Save();
            var doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\"?>\n<CloudAccounts version = \"1.0\" />");
            XmlElement accounts = doc.CreateElement("accounts");
            var mailRu = new Account { Provider = "Mail.ru", Name = Stubs.MailRuServer.User, DisplayName = "mailru", Description = "" };
            mailRu.SetProperty("Username", Utils.ProtectString(Stubs.MailRuServer.User));
            mailRu.SetProperty("Password", Utils.ProtectString(Stubs.MailRuServer.Password));
            foreach (Account a in new[] { FtpAccount("ftp", LocalServer.Password), FtpAccount("badftp", "wrong"), SftpAccount("sftp"), mailRu })
                accounts.AppendChild(a.ExportToXmlElement(accounts));
            doc.DocumentElement.AppendChild(accounts);
            doc.Save(Path.Combine(folder, "Accounts.xml"));
        }

        Account FtpAccount(string alias, string password)
        {
            var a = FtpServer.AccountFor(Ftp.Port, password, alias);
            a.DisplayName = alias;
            a.Description = "";
            return a;
        }

        Account SftpAccount(string alias)
        {
            var a = new Account { Provider = "SFTP", Name = alias + "@127.0.0.1", DisplayName = alias, Description = "" };
            a.SetProperty("SFTP.Username", Utils.ProtectString(LocalServer.User));
            a.SetProperty("SFTP.Password", Utils.ProtectString(LocalServer.Password));
            a.SetProperty("SFTP.Host", Utils.ProtectString("127.0.0.1"));
            a.SetProperty("SFTP.Port", Sftp.Port.ToString());
            a.SetProperty("SFTP.ssh_key_file", Utils.ProtectString(""));
            a.SetProperty("SFTP.ssh_pass_file", Utils.ProtectString(""));
            return a;
        }

        /// <summary>Runs build/app/AirExplorerCmd.exe under mono as a user does; gives its exit code and what it printed.</summary>
        public static (int Code, string Output) Run(params string[] args) => RunIn(Config, args);

        public static (int Code, string Output) RunIn(string config, params string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "build/app/AirExplorerCmd.exe")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            var psi = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(dir, "build/app/AirExplorerCmd.exe") }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = config;
            using (Process p = Process.Start(psi))
            {
                var error = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(120000));
                return (p.ExitCode, output.Replace("\uFEFF", "") + error.Result);
            }
        }

        public void Dispose()
        {
            Ftp.Dispose();
            Sftp.Dispose();
            Smtp.Dispose();
            MailRu.Dispose();
            try { Directory.Delete(Config, true); } catch { }
        }
    }

    /// <summary>One test per command. A path's first segment names the account's root folder as the plug-in names it (FTP: "ROOT";
    /// SFTP: "[root]", the server's whole file system, so that its paths go on with the server's folder), through the dispatcher of the program as a user runs it.</summary>
    public class CliTests : IClassFixture<CliFixture>
    {
        readonly CliFixture F;
        const string Pw = "/password=" + CliFixture.CmdPassword;

        public CliTests(CliFixture fixture)
        {
            F = fixture;
        }

        static (int Code, string Output) Run(params string[] args) => CliFixture.Run(args);

        string Local(string name)
        {
            string path = Path.Combine(CliFixture.Config, "local-" + Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        [Fact]
        public void Help_ListsTheCommands()
        {
            var r = Run("help");
            Assert.True(r.Code == 0, r.Output);
            foreach (string c in new[] { "accounts", "dir", "quota", "mkdir", "upload", "zipupload", "download", "transfer", "copy", "move", "rename", "delete", "startsync", "runsavedsync" })
                Assert.Contains(c + " ", r.Output);
        }

        [Fact]
        public void Accounts_ListsTheAliases()
        {
            var r = Run("accounts", Pw);
            Assert.True(r.Code == 0, r.Output);
            Assert.Contains("FTP", r.Output);
            Assert.Contains("sftp@127.0.0.1", r.Output);
            Assert.Contains("badftp", r.Output);
        }

        [Fact]
        public void Dir_ListsAFolderAndItsSubfolders()
        {
            Directory.CreateDirectory(F.Ftp.Disk("dir/sub"));
            File.WriteAllText(F.Ftp.Disk("dir/a.txt"), "12345");
            File.WriteAllText(F.Ftp.Disk("dir/sub/b.txt"), "1");
            var r = Run("dir", "ftp", "ROOT/dir", Pw);
            Assert.True(r.Code == 0, r.Output);
            Assert.Contains("<DIR>", r.Output);
            Assert.Contains("a.txt", r.Output);
            Assert.DoesNotContain("b.txt", r.Output);
            Assert.Contains("b.txt", Run("dir", "ftp", "ROOT/dir", "/s", Pw).Output);
        }

        /// <summary>Mail.ru's root is named "WebDAV - user - https://cloud.mail.ru": a path starts with the whole name.</summary>
        [Fact]
        public void Mkdir_ReachesARootWhoseNameHoldsSlashes()
        {
            var r = Run("mkdir", "mailru", "WebDAV - " + Stubs.MailRuServer.User + " - https://cloud.mail.ru/rooted/deep", Pw);
            Assert.True(r.Code == 0, r.Output);
            Assert.True(Directory.Exists(Path.Combine(F.MailRu.Root, "rooted", "deep")));
        }

        [Fact]
        public void Quota_Shows()
        {
            var r = Run("quota", "sftp", Pw);
            Assert.True(r.Code == 0, r.Output);
            Assert.Contains("Free space:", r.Output);
        }

        [Fact]
        public void Mkdir_CreatesTheFolderOnce()
        {
            var r = Run("mkdir", "ftp", "ROOT/made/deep", Pw);
            Assert.True(r.Code == 0, r.Output);
            Assert.True(Directory.Exists(F.Ftp.Disk("made/deep")));
            var again = Run("mkdir", "ftp", "ROOT/made/deep", Pw);
            Assert.Equal(2, again.Code);
            Assert.Contains("Folder already exists", again.Output);
        }

        [Fact]
        public void Upload_PutsAFileAndAFolder()
        {
            string file = Local("up.txt");
            File.WriteAllText(file, "uploaded");
            Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(file), "tree"));
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(file), "tree", "t.txt"), "tree");
            var r = Run("upload", file, "sftp", "[root]" + F.Sftp.Root + "/upl", Pw);
            Assert.True(r.Code == 0, r.Output);
            Assert.Contains("uploaded successfully", r.Output);
            Assert.Equal("uploaded", File.ReadAllText(F.Sftp.Disk("upl/up.txt")));
            Assert.Equal(0, Run("upload", Path.Combine(Path.GetDirectoryName(file), "tree"), "sftp", "[root]" + F.Sftp.Root + "/upl", Pw).Code);
            Assert.Equal("tree", File.ReadAllText(F.Sftp.Disk("upl/tree/t.txt")));
        }

        [Fact]
        public void Upload_SkipsOrRenamesAnExistingFile()
        {
            string file = Local("same.txt");
            File.WriteAllText(file, "new");
            Directory.CreateDirectory(F.Ftp.Disk("clash"));
            File.WriteAllText(F.Ftp.Disk("clash/same.txt"), "old");
            var r = Run("upload", file, "ftp", "ROOT/clash", "/S", Pw);
            Assert.True(r.Code == 0, r.Output);
            Assert.Contains("File already exists, ignoring upload", r.Output);
            Assert.Equal("old", File.ReadAllText(F.Ftp.Disk("clash/same.txt")));
            Assert.Equal(0, Run("upload", file, "ftp", "ROOT/clash", "/R", Pw).Code);
            Assert.Equal("old", File.ReadAllText(F.Ftp.Disk("clash/same.txt")));
            Assert.Equal("new", File.ReadAllText(F.Ftp.Disk("clash/same (1).txt")));
        }

        /// <summary>A wildcard source (a path with "/" and no backslash) uploads the files of its folder that match.</summary>
        [Fact]
        public void Upload_PutsTheFilesAWildcardMatches()
        {
            string file = Local("w.txt");
            File.WriteAllText(file, "matched");
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(file), "w.log"), "other");
            var r = Run("upload", Path.Combine(Path.GetDirectoryName(file), "*.txt"), "ftp", "ROOT/wild", Pw);
            Assert.True(r.Code == 0, r.Output);
            Assert.Equal("matched", File.ReadAllText(F.Ftp.Disk("wild/w.txt")));
            Assert.False(File.Exists(F.Ftp.Disk("wild/w.log")));
        }

        [Fact]
        public void ZipUpload_ZipsAFolderAndAFileWithAPassword()
        {
            string file = Local("z.txt");
            File.WriteAllText(file, "zipped");
            string tree = Path.Combine(Path.GetDirectoryName(file), "ztree");
            Directory.CreateDirectory(Path.Combine(tree, "in"));
            File.WriteAllText(Path.Combine(tree, "in", "t.txt"), "tree");
            var r = Run("zipupload", tree, "ftp", "ROOT/zipto", Pw);
            Assert.True(r.Code == 0, r.Output);
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(F.Ftp.Disk("zipto/ztree.zip")))
                Assert.Equal("tree", new StreamReader(zip.GetInputStream(zip.GetEntry("in/t.txt"))).ReadToEnd());
            r = Run("zipupload", file, "ftp", "ROOT/zipto", "/zippassword=secret", Pw);
            Assert.True(r.Code == 0, r.Output);
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(F.Ftp.Disk("zipto/z.txt.zip")) { Password = "secret" })
            {
                Assert.True(zip.GetEntry("z.txt").IsCrypted);
                Assert.Equal("zipped", new StreamReader(zip.GetInputStream(zip.GetEntry("z.txt"))).ReadToEnd());
            }
        }

        /// <summary>/speedlimit=: a bandwidth schedule file (25 KB/s every upload hour) applied before the upload, which then takes
        /// at least the time its limit implies.</summary>
        [Fact]
        public void SpeedLimit_AppliesTheScheduleToTheUpload()
        {
            string file = Local("limited.bin");
            File.WriteAllBytes(file, new byte[150 * 1024]);
            string schedule = Local("limits.xml");
            var tables = AirExplorer.Properties.BandwidthTables.PrintIssuer(schedule);
            foreach (var day in tables.UpdateIssuer.Day)
                foreach (var hour in day.RestartIssuer)
                    hour.Value = "25";
            Assert.True(tables.DefineIssuer(schedule));
            var watch = Stopwatch.StartNew();
            var r = Run("upload", file, "ftp", "ROOT/limited", "/speedlimit=" + schedule, Pw);
            Assert.True(r.Code == 0, r.Output);
            Assert.Contains("Changing upload speed limit to", r.Output);
            Assert.True(watch.Elapsed.TotalSeconds >= 5.5, watch.Elapsed.TotalSeconds + " s");
            Assert.Equal(150 * 1024, new FileInfo(F.Ftp.Disk("limited/limited.bin")).Length);
        }

        /// <summary>/encrypt=: the files and folders of a folder go up encrypted under encrypted names; the download decrypts them
        /// with the account's encryption password (Accounts.xml's Password), and with a wrong one leaves the file and its folder
        /// as they came and says why.</summary>
        [Fact]
        public void Upload_EncryptNameAndDownloadDecrypts()
        {
            string tree = Path.GetDirectoryName(Local("e.txt"));
            File.WriteAllText(Path.Combine(tree, "e.txt"), "secret one");
            Directory.CreateDirectory(Path.Combine(tree, "in"));
            File.WriteAllText(Path.Combine(tree, "in", "f.txt"), "secret two");
            var r = Run("upload", tree, "ftp", "ROOT/enc", "/encrypt=pw", Pw);
            Assert.True(r.Code == 0, r.Output);
            string[] up = Directory.GetFiles(F.Ftp.Disk("enc"), "*", SearchOption.AllDirectories);
            Assert.Equal(2, up.Length);
            Assert.All(up, f => Assert.DoesNotContain("secret", File.ReadAllText(f)));
            Assert.All(up, f => Assert.Matches(@"^[^.]+\.cloudencoded2$", Path.GetFileName(f)));
            Assert.All(up, f => Assert.EndsWith(".cl2", Path.GetDirectoryName(f)));
            Action<string> accountPassword = password =>
            {
                string accounts = Path.Combine(CliFixture.Config, AppInfo.GetProductName(), "Accounts.xml");
                var doc = new XmlDocument();
                doc.Load(accounts);
                ((XmlElement)doc.SelectSingleNode("//account[@DisplayName='ftp']")).SetAttribute("Password", password);
                doc.Save(accounts);
            };
            accountPassword("pw");
            string target = Path.GetDirectoryName(Local("x"));
            r = Run("download", "ftp", "ROOT/enc", target, Pw);
            Assert.True(r.Code == 0, r.Output);
            string down = Path.Combine(target, "enc", Path.GetFileName(tree));
            Assert.Equal("secret one", File.ReadAllText(Path.Combine(down, "e.txt")));
            Assert.Equal("secret two", File.ReadAllText(Path.Combine(down, "in", "f.txt")));
            accountPassword("wrong");
            string encrypted = up.OrderBy(f => f.Length).Last();
            string folder = Path.GetDirectoryName(encrypted);
            r = Run("download", "ftp", "ROOT/enc" + folder.Substring(F.Ftp.Disk("enc").Length), target, Pw);
            Assert.Equal(4, r.Code);
            Assert.Contains("Encryption password not specified, the file can not be decrypted", r.Output);
            Assert.Equal(File.ReadAllBytes(encrypted), File.ReadAllBytes(Path.Combine(target, Path.GetFileName(folder), Path.GetFileName(encrypted))));
        }

        [Fact]
        public void Download_FetchesAFolder()
        {
            Directory.CreateDirectory(F.Ftp.Disk("down/in"));
            File.WriteAllText(F.Ftp.Disk("down/in/d.txt"), "downloaded");
            string target = Path.GetDirectoryName(Local("x"));
            var r = Run("download", "ftp", "ROOT/down", Path.Combine(target, "new"), Pw);
            Assert.True(r.Code == 0, r.Output);
            Assert.Equal("downloaded", File.ReadAllText(Path.Combine(target, "new", "down", "in", "d.txt")));
        }

        [Fact]
        public void Copy_WithinTheAccount()
        {
            Directory.CreateDirectory(F.Ftp.Disk("cp"));
            File.WriteAllText(F.Ftp.Disk("cp/c.txt"), "copied");
            var r = Run("copy", "ftp", "ROOT/cp/c.txt", "ROOT/cpto", Pw);
            Assert.True(r.Code == 0, r.Output);
            Assert.Equal("copied", File.ReadAllText(F.Ftp.Disk("cpto/c.txt")));
            Assert.True(File.Exists(F.Ftp.Disk("cp/c.txt")));
        }

        [Fact]
        public void Move_WithinTheAccount()
        {
            Directory.CreateDirectory(F.Ftp.Disk("mv"));
            File.WriteAllText(F.Ftp.Disk("mv/m.txt"), "moved");
            var r = Run("move", "ftp", "ROOT/mv/m.txt", "ROOT/mvto", Pw);
            Assert.True(r.Code == 0, r.Output);
            Assert.Equal("moved", File.ReadAllText(F.Ftp.Disk("mvto/m.txt")));
            Assert.False(File.Exists(F.Ftp.Disk("mv/m.txt")));
        }

        [Fact]
        public void Rename_AFile()
        {
            File.WriteAllText(F.Ftp.Disk("old.txt"), "r");
            var r = Run("rename", "ftp", "ROOT/old.txt", "new.txt", Pw);
            Assert.True(r.Code == 0, r.Output);
            Assert.True(File.Exists(F.Ftp.Disk("new.txt")));
            Assert.False(File.Exists(F.Ftp.Disk("old.txt")));
        }

        [Fact]
        public void Delete_AFolder()
        {
            Directory.CreateDirectory(F.Ftp.Disk("del/x"));
            File.WriteAllText(F.Ftp.Disk("del/x/y.txt"), "d");
            var r = Run("delete", "ftp", "ROOT/del", Pw);
            Assert.True(r.Code == 0, r.Output);
            Assert.False(Directory.Exists(F.Ftp.Disk("del")));
        }

        [Fact]
        public void Transfer_FromSftpToFtp()
        {
            File.WriteAllText(F.Sftp.Disk("tr.txt"), "transferred");
            F.Sftp.Own();
            var r = Run("transfer", "sftp", "[root]" + F.Sftp.Root + "/tr.txt", "ftp", "ROOT/trto", Pw);
            Assert.True(r.Code == 0, r.Output);
            Assert.Equal("transferred", File.ReadAllText(F.Ftp.Disk("trto/tr.txt")));
        }

        [Fact]
        public void Transfer_SkipsOrRenamesAnExistingFile()
        {
            File.WriteAllText(F.Sftp.Disk("keep.txt"), "new");
            F.Sftp.Own();
            Directory.CreateDirectory(F.Ftp.Disk("kept"));
            File.WriteAllText(F.Ftp.Disk("kept/keep.txt"), "old");
            string source = "[root]" + F.Sftp.Root + "/keep.txt";
            var r = Run("transfer", "sftp", source, "ftp", "ROOT/kept", "/S", Pw);
            Assert.True(r.Code == 0, r.Output);
            Assert.Equal("old", File.ReadAllText(F.Ftp.Disk("kept/keep.txt")));
            Assert.Equal(0, Run("transfer", "sftp", source, "ftp", "ROOT/kept", "/R", Pw).Code);
            Assert.Equal("old", File.ReadAllText(F.Ftp.Disk("kept/keep.txt")));
            Assert.Equal("new", File.ReadAllText(F.Ftp.Disk("kept/keep (1).txt")));
        }

        [Fact]
        public void StartSync_MirrorsALocalFolderToFtp()
        {
            string left = Path.GetDirectoryName(Local("s.txt"));
            File.WriteAllText(Path.Combine(left, "s.txt"), "synced");
            Directory.CreateDirectory(F.Ftp.Disk("syncto"));
            File.WriteAllText(F.Ftp.Disk("syncto/extra.txt"), "gone");
            var r = Run("startsync", "Local", left, "ftp", "ROOT/syncto", "Mirror", "/compareonly", Pw);
            Assert.True(r.Code == 0, r.Output);
            Assert.Contains("Sync tasks: 2", r.Output);
            Assert.False(File.Exists(F.Ftp.Disk("syncto/s.txt")));
            r = Run("startsync", "Local", left, "ftp", "ROOT/syncto", "Mirror", Pw);
            Assert.True(r.Code == 0, r.Output);
            Assert.Equal("synced", File.ReadAllText(F.Ftp.Disk("syncto/s.txt")));
            Assert.False(File.Exists(F.Ftp.Disk("syncto/extra.txt")));
            Assert.Equal(4, Run("startsync", "Local", left, "ftp", "ROOT/syncto", "Sideways", Pw).Code);
        }

        [Fact]
        public void StartSync_SyncRootOnlyAndDoNotReadFilteredLeaveSubfoldersOut()
        {
            string left = Path.GetDirectoryName(Local("top.txt"));
            File.WriteAllText(Path.Combine(left, "top.txt"), "top");
            Directory.CreateDirectory(Path.Combine(left, "sub"));
            File.WriteAllText(Path.Combine(left, "sub", "deep.txt"), "deep");
            Directory.CreateDirectory(F.Ftp.Disk("rootonly"));
            var r = Run("startsync", "Local", left, "ftp", "ROOT/rootonly", "Mirror", "/syncrootonly", Pw);
            Assert.True(r.Code == 0, r.Output);
            Assert.Equal("top", File.ReadAllText(F.Ftp.Disk("rootonly/top.txt")));
            Assert.False(Directory.Exists(F.Ftp.Disk("rootonly/sub")));
            Directory.CreateDirectory(F.Ftp.Disk("unread"));
            r = Run("startsync", "Local", left, "ftp", "ROOT/unread", "Mirror", "/filter=sub", "/donotreadfiltered", Pw);
            Assert.True(r.Code == 0, r.Output);
            Assert.Equal("top", File.ReadAllText(F.Ftp.Disk("unread/top.txt")));
            Assert.False(File.Exists(F.Ftp.Disk("unread/sub/deep.txt")));
        }

        [Fact]
        public void RunSavedSync_RunsTheSyncSavedInSynctasks()
        {
            string left = Path.GetDirectoryName(Local("saved.txt"));
            File.WriteAllText(Path.Combine(left, "saved.txt"), "saved sync");
            Directory.CreateDirectory(F.Ftp.Disk("saved"));
            var entry = new SyncModel.SyncEntry("nightly") { LeftProvider = "Local", LeftAccount = "Local", LeftPath = left, RightProvider = "FTP", RightAccount = "ftp@127.0.0.1", RightAlias = "ftp", RightPath = "ROOT/saved", Options = new AirExplorer.Synchronization.DefaultSyncOptions() };
            SyncTasks.SyncTaskManager.Instance.AddOrReplace(entry);
            SyncTasks.SyncTaskManager.Instance.Save();
            var r = Run("runsavedsync", "nightly", Pw);
            Assert.True(r.Code == 0, r.Output);
            Assert.Equal("saved sync", File.ReadAllText(F.Ftp.Disk("saved/saved.txt")));
            var unknown = Run("runsavedsync", "nosuch", Pw);
            Assert.Equal(4, unknown.Code);
            Assert.Contains("Saved syncrhonization nosuch not found", unknown.Output);
        }

        /// <summary>A task line as the scheduler's task editor writes it (ScheduledTask's own arguments and key), run as the task runs it.</summary>
        [Fact]
        public void RunScheduledTask_RunsTheDecodedCommand()
        {
            string left = Path.GetDirectoryName(Local("planned.txt"));
            File.WriteAllText(Path.Combine(left, "planned.txt"), "scheduled");
            Directory.CreateDirectory(F.Ftp.Disk("planned"));
            var entry = new SyncModel.SyncEntry("planned") { LeftProvider = "Local", LeftAccount = "Local", LeftPath = left, RightProvider = "FTP", RightAccount = "ftp@127.0.0.1", RightAlias = "ftp", RightPath = "ROOT/planned", Options = new AirExplorer.Synchronization.DefaultSyncOptions() };
            SyncTasks.SyncTaskManager.Instance.AddOrReplace(entry);
            SyncTasks.SyncTaskManager.Instance.Save();
            var task = new Renci.Consumers.ScheduledTask { Operation = Renci.Consumers.ScheduledTask.OperationTypes.Sync };
            task.SetSyncName("planned");
            var build = typeof(Renci.Consumers.ScheduledTask).GetMethod("BuildArguments", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var r = Run(AppInfo.SplitArguments((string)build.Invoke(task, null)));
            Assert.True(r.Code == 0, r.Output);
            Assert.Equal("scheduled", File.ReadAllText(F.Ftp.Disk("planned/planned.txt")));
            // A planned zip upload with a speed limit: the limit is a switch, not the zip's password.
            string accounts = Path.Combine(CliFixture.Config, AppInfo.GetProductName(), "Accounts.xml");
            var doc = new XmlDocument();
            doc.Load(accounts);
            ((XmlElement)doc.SelectSingleNode("//account[@DisplayName='ftp']")).SetAttribute("Id", "4242");
            doc.Save(accounts);
            var zip = new Renci.Consumers.ScheduledTask { Operation = Renci.Consumers.ScheduledTask.OperationTypes.ZipUpload };
            zip.SetSource(Path.Combine(left, "planned.txt"));
            zip.SetDestinationAccountId(4242);
            zip.SetDestination("ROOT/plannedzip");
            zip.SetLimitSpeed(true);
            zip.SetSpeedLimit(Local("limits.xml"));
            r = Run(AppInfo.SplitArguments((string)build.Invoke(zip, null)));
            Assert.True(r.Code == 0, r.Output);
            using (var archive = new ICSharpCode.SharpZipLib.Zip.ZipFile(F.Ftp.Disk("plannedzip/planned.txt.zip")))
                Assert.False(archive.GetEntry("planned.txt").IsCrypted);
            var forged = Run("runscheduledtask", "abc", "def");
            Assert.Equal(4, forged.Code);
            Assert.Contains("Invalid scheduled task definition", forged.Output);
        }

        [Fact]
        public void Errors_UnknownAccountMissingPathWrongAccountPassword()
        {
            var unknown = Run("dir", "nosuch", "/", Pw);
            Assert.Equal(4, unknown.Code);
            Assert.Contains("Account alias nosuch not found", unknown.Output);
            var missing = Run("delete", "ftp", "ROOT/not/there", Pw);
            Assert.Equal(4, missing.Code);
            Assert.Contains("Path not found ROOT/not/there", missing.Output);
            var refused = Run("mkdir", "badftp", "/x", Pw);
            Assert.Equal(4, refused.Code);
            Assert.Contains("Cloud account not found badftp", refused.Output);
            Assert.False(Directory.Exists(F.Ftp.Disk("x")));
        }

        /// <summary>/emailresult: the result mails reach Debian's aiosmtpd (its maildir) through the program's mail settings.</summary>
        [Fact]
        public void EmailResult_MailsTheResultOfACommandAndOfASync()
        {
            var r = Run("mkdir", "ftp", "ROOT/mailed", "/emailresult", Pw);
            Assert.True(r.Code == 0, r.Output);
            string left = Path.GetDirectoryName(Local("m.txt"));
            File.WriteAllText(Path.Combine(left, "m.txt"), "mailed");
            r = Run("startsync", "Local", left, "ftp", "ROOT/mailed", "Mirror", "/emailresult", Pw);
            Assert.True(r.Code == 0, r.Output);
            string[] mails = Directory.GetFiles(F.Smtp.Disk("mail/new")).Select(File.ReadAllText).ToArray();
            Assert.Contains(mails, mail => mail.Contains("Subject: [AirExplorer] mkdir task executed - Success") && mail.Contains("To: reports@mail.example"));
            Assert.Contains(mails, mail => mail.Contains("Subject: [AirExplorer] Synchronization report Local - ftp - Success"));
        }

        [Fact]
        public void CommandLinePassword_IsRequiredAndChecked()
        {
            var none = Run("accounts");
            Assert.Equal(4, none.Code);
            Assert.Contains("/password=[password]", none.Output);
            var wrong = Run("accounts", "/password=nope");
            Assert.Equal(4, wrong.Code);
            Assert.Contains("Invalid password.", wrong.Output);
        }

        [Fact]
        public void CommandLineDisabled_RefusesAllButHelp()
        {
            string config = Path.Combine(CliFixture.Config, "disabled");
            var r = CliFixture.RunIn(config, "accounts");
            Assert.Equal(4, r.Code);
            Assert.Contains("Command line support is disabled", r.Output);
            Assert.Equal(0, CliFixture.RunIn(config, "help").Code);
        }

        [Fact]
        public void Switches_LogFileAndPreCommand()
        {
            string log = Local("cli-{DATE}.log");
            string marker = Local("pre-ran");
            var r = Run("accounts", Pw, "/logfile=" + log, "/pre=touch " + marker);
            Assert.True(r.Code == 0, r.Output);
            Assert.DoesNotContain("badftp", r.Output);
            string written = File.ReadAllText(log.Replace("{DATE}", DateTime.Now.ToString("yyyMMdd")));
            Assert.Contains("badftp", written);
            Assert.Contains("Executing command: touch", written);
            Assert.True(File.Exists(marker));

            // A pre-command that fills its error pipe before its output ends runs to its end
            // (the timeout only stops one that hangs).
            string script = Local("loud.sh"), log2 = Local("loud-{DATE}.log");
            File.WriteAllText(script, "i=0; while [ $i -lt 20000 ]; do echo \"error line $i\" >&2; i=$((i+1)); done; echo pre-done\n");
            r = Run("accounts", Pw, "/logfile=" + log2, "/pre=timeout 30 sh " + script);
            Assert.True(r.Code == 0, r.Output);
            written = File.ReadAllText(log2.Replace("{DATE}", DateTime.Now.ToString("yyyMMdd")));
            Assert.Contains("pre-done", written);
            Assert.Contains("error line 19999", written);
            Assert.Contains("badftp", written);
        }

        [Fact]
        public void UnknownCommand_PointsAtHelp()
        {
            var r = Run("frobnicate", Pw);
            Assert.Equal(4, r.Code);
            Assert.Contains("Unknown command frobnicate", r.Output);
        }

        [Fact]
        public void OnlySwitches_AnswerAsWithNoArguments()
        {
            var r = Run(Pw);
            Assert.True(r.Code == 0, r.Output);
            Assert.Contains("startsync ", r.Output);
        }

        [Fact]
        public void MissingArguments_PrintUsage()
        {
            var r = Run("upload", Pw);
            Assert.True(r.Code == 0, r.Output);
            Assert.Contains("AirExplorerCmd upload source cloud destination", r.Output);
        }
    }
}
