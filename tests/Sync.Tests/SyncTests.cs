using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AirExplorer.Core;
using AirExplorer.Synchronization;
using AppConfiguration;
using SyncTasks;
using CloudClient.Export;
using CloudClient.Model;
using CloudClient.Sync;
using FolderSync;
using FtpSftp.Tests;
using SyncSettings;
using Xunit;

namespace Sync.Tests
{
    /// <summary>
    /// The sync task of the program between a temporary local folder (left) and a folder of an FTP account
    /// (right) on pyftpdlib, the account made and logged in through the program's kernel and plug-in loader.
    /// Each test starts from the same four files: both.txt (newer on the right), leftnew.txt (newer on the
    /// left), onlyleft.txt and onlyright.txt.
    /// </summary>
    public partial class SyncTests : IClassFixture<FtpServer>
    {
        readonly FtpServer S;
        readonly ICloudFolder Root;
        static readonly DateTime Old = DateTime.UtcNow.AddDays(-2), New = DateTime.UtcNow.AddDays(2);

        public SyncTests(FtpServer server)
        {
            S = server;
            // The settings the program loads at start (the sync reads its retry counts from them).
            AppSettings.GetInstance();
            var a = FtpServer.AccountFor(S.Port);
            // The kernel's loader looks for Plugins/ beside the start file, which in the test host is the SDK's
            // folder: the plug-in is loaded here as that loader does, and the kernel gets it as it keeps its own.
            var m = new AccountManager(Plugin.Create("FTP"), a);
            ((List<AccountManager>)typeof(Kernel).GetField("managers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Kernel.Instance)).Add(m);
            Assert.True(m.Provider.DoLogin(a));
            Assert.True(m.Provider.Initialize());
            Root = m.Provider.Roots[0];
        }

        /// <summary>A fresh pair: the local folder and the FTP folder of the same name, with the four files.</summary>
        (LocalFolder left, ICloudFolder right, string local, string remote) Pair()
        {
            string name = "s" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string local = Path.Combine(Path.GetTempPath(), name), remote = S.Disk(name);
            Directory.CreateDirectory(local);
            Directory.CreateDirectory(remote);
            Write(local, "both.txt", "left both", Old);
            Write(remote, "both.txt", "right both", DateTime.UtcNow);
            Write(local, "leftnew.txt", "left new", New);
            Write(remote, "leftnew.txt", "right old", Old);
            Write(local, "onlyleft.txt", "only left", DateTime.UtcNow);
            Write(remote, "onlyright.txt", "only right", DateTime.UtcNow);
            Root.Refresh();
            return (new LocalFolder(local), Root.GetSubfolderByName(name), local, remote);
        }

        static void Write(string folder, string name, string text, DateTime modified)
        {
            File.WriteAllText(Path.Combine(folder, name), text);
            File.SetLastWriteTimeUtc(Path.Combine(folder, name), modified);
        }

        static string Read(string folder, string name)
        {
            string path = Path.Combine(folder, name);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        static FolderSyncTask Compare(IFileSystemItem left, IFileSystemItem right, SyncConfig options)
        {
            var task = new FolderSyncTask(left, right);
            task.SetOptions(options, false);
            Assert.False(task.RunComparison());
            return task;
        }

        static FolderSyncTask Sync(IFileSystemItem left, IFileSystemItem right, SyncConfig options)
        {
            return Run(Compare(left, right, options));
        }

        /// <summary>Runs the compared task to its end.</summary>
        static FolderSyncTask Run(FolderSyncTask task)
        {
            var done = new ManualResetEventSlim();
            task.Finished += t => done.Set();
            task.Start2();
            Assert.True(done.Wait(60000));
            return task;
        }

        static Dictionary<string, SyncAction> Actions(FolderSyncTask task)
        {
            return task.Items.Where(k => k.Key.Length > 0).ToDictionary(k => k.Key, k => k.Value.SyncActionValue);
        }

        [Fact]
        public void CompareOnly_ListsTheActionsAndChangesNothing()
        {
            var p = Pair();
            FolderSyncTask task = Compare(p.left, p.right, new DefaultSyncOptions());
            Assert.Equal(new Dictionary<string, SyncAction> {
                { "/both.txt", SyncAction.CopyToRight }, { "/leftnew.txt", SyncAction.CopyToRight },
                { "/onlyleft.txt", SyncAction.CopyToRight }, { "/onlyright.txt", SyncAction.DeleteRight } }, Actions(task));
            Assert.Equal(4, task.GetPendingCount());
            Assert.Equal("right both", Read(p.remote, "both.txt"));
            Assert.Equal("only right", Read(p.remote, "onlyright.txt"));
            Assert.Null(Read(p.local, "onlyright.txt"));
        }

        [Fact]
        public void Mirror_MakesTheRightSideTheLeftOne_AndCountsTheSummary()
        {
            var p = Pair();
            FolderSyncTask task = Sync(p.left, p.right, new DefaultSyncOptions());
            foreach (string f in new[] { "both.txt", "leftnew.txt", "onlyleft.txt" })
                Assert.Equal(Read(p.local, f), Read(p.remote, f));
            Assert.Equal("left both", Read(p.remote, "both.txt"));
            Assert.Null(Read(p.remote, "onlyright.txt"));
            Assert.Null(Read(p.local, "onlyright.txt"));
            Assert.Equal(4, task.GetCompletedCount());
            SyncStatistics stats = task.GetStatistics();
            Assert.Equal(3, stats.UploadedFiles);
            Assert.Equal(1, stats.DeletedFiles);
            Assert.Equal(0, stats.FailedFiles);
        }

        /// <summary>A folder deleted with what it holds reports each item under it as done, so the window redraws those rows too.</summary>
        [Fact]
        public void Mirror_DeletingAFolder_ReportsEachItemUnderIt()
        {
            var p = Pair();
            Directory.CreateDirectory(Path.Combine(p.remote, "extra"));
            Write(Path.Combine(p.remote, "extra"), "x.txt", "x", DateTime.UtcNow);
            Assert.True(p.right.Refresh());
            FolderSyncTask task = Compare(p.left, p.right, new DefaultSyncOptions());
            var reported = new List<CloudSync.ViewModels.SyncItemViewModel>();
            task.ItemCompleted += item => { lock (reported) reported.Add(item); };
            Run(task);
            Assert.False(Directory.Exists(Path.Combine(p.remote, "extra")));
            Assert.Contains(task.Items["/extra/x.txt"], reported);
        }

        /// <summary>Cloud to local: a folder only on the cloud side is made in the local folder, with its files.</summary>
        [Fact]
        public void Mirror_FromTheCloud_MakesACloudOnlySubfolderLocally()
        {
            var p = Pair();
            Directory.CreateDirectory(Path.Combine(p.remote, "sub"));
            Write(Path.Combine(p.remote, "sub"), "in.txt", "in sub", DateTime.UtcNow);
            FolderSyncTask task = Sync(p.right, p.left, new DefaultSyncOptions());
            Assert.Equal("in sub", Read(Path.Combine(p.local, "sub"), "in.txt"));
            Assert.Equal("only right", Read(p.local, "onlyright.txt"));
            Assert.Equal(0, task.GetStatistics().FailedFiles);
        }

        [Fact]
        public void MirrorUpdate_KeepsANewerRightFile()
        {
            var p = Pair();
            Sync(p.left, p.right, new MirrorUpdateSyncConfig());
            Assert.Equal("right both", Read(p.remote, "both.txt"));
            Assert.Equal("left both", Read(p.local, "both.txt"));
            Assert.Equal("left new", Read(p.remote, "leftnew.txt"));
            Assert.Equal("only left", Read(p.remote, "onlyleft.txt"));
            Assert.Null(Read(p.remote, "onlyright.txt"));
        }

        [Fact]
        public void Update_DeletesNothing()
        {
            var p = Pair();
            Sync(p.left, p.right, new UpdateSyncConfig());
            Assert.Equal("only right", Read(p.remote, "onlyright.txt"));
            Assert.Null(Read(p.local, "onlyright.txt"));
            Assert.Equal("right both", Read(p.remote, "both.txt"));
            Assert.Equal("left new", Read(p.remote, "leftnew.txt"));
            Assert.Equal("only left", Read(p.remote, "onlyleft.txt"));
        }

        [Fact]
        public void Bidirectional_TheNewerSideWinsBothWays()
        {
            var p = Pair();
            Sync(p.left, p.right, new BidirectionalSyncConfig());
            Assert.Equal("right both", Read(p.local, "both.txt"));
            Assert.Equal("right both", Read(p.remote, "both.txt"));
            Assert.Equal("left new", Read(p.remote, "leftnew.txt"));
            Assert.Equal("only right", Read(p.local, "onlyright.txt"));
            Assert.Equal("only left", Read(p.remote, "onlyleft.txt"));
        }

        [Fact]
        public void Custom_DeletesOnTheLeftAsSaved()
        {
            var p = Pair();
            var custom = new CustomSyncConfig { OnlyExistsOnLeft = SyncAction.DeleteLeft, OnlyExistsOnRight = SyncAction.CopyToLeft, LeftIsNewer = SyncAction.NoAction, RightIsNewer = SyncAction.CopyToLeft };
            Sync(p.left, p.right, custom);
            Assert.Null(Read(p.local, "onlyleft.txt"));
            Assert.Null(Read(p.remote, "onlyleft.txt"));
            Assert.Equal("only right", Read(p.local, "onlyright.txt"));
            Assert.Equal("right both", Read(p.local, "both.txt"));
            Assert.Equal("right old", Read(p.remote, "leftnew.txt"));
            Assert.Equal("left new", Read(p.local, "leftnew.txt"));
        }

        [Fact]
        public void Filter_LeavesMatchingItemsAlone_OldFilesToo()
        {
            var p = Pair();
            var mirror = new DefaultSyncOptions { Filter = "only*" + Environment.NewLine + "*.tmp" };
            Dictionary<string, SyncAction> actions = Actions(Compare(p.left, p.right, mirror));
            Assert.Equal(SyncAction.NoAction, actions["/onlyleft.txt"]);
            Assert.Equal(SyncAction.NoAction, actions["/onlyright.txt"]);
            Assert.Equal(SyncAction.CopyToRight, actions["/both.txt"]);
            // Files older than a day are left as they are: both.txt and leftnew.txt have an old side.
            var recent = new DefaultSyncOptions { DontSyncOldFiles = true, OldFilesValue = 1, OldFilesUnit = TimeUnits.Days };
            actions = Actions(Compare(p.left, p.right, recent));
            Assert.Equal(SyncAction.NoAction, actions["/both.txt"]);
            Assert.Equal(SyncAction.NoAction, actions["/leftnew.txt"]);
            Assert.Equal(SyncAction.CopyToRight, actions["/onlyleft.txt"]);
        }

        /// <summary>Hashes need both sides to give one: FTP gives none, so this pair is two local folders.</summary>
        [Fact]
        public void CompareHash_SameContentIsEqualWhateverTheDates()
        {
            string a = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), b = a + "b";
            Directory.CreateDirectory(a);
            Directory.CreateDirectory(b);
            Write(a, "same.txt", "same", New);
            Write(b, "same.txt", "same", Old);
            Write(a, "diff.txt", "left", New);
            Write(b, "diff.txt", "right", Old);
            var options = new DefaultSyncOptions { CompareHash = true };
            Dictionary<string, SyncAction> actions = Actions(Compare(new LocalFolder(a), new LocalFolder(b), options));
            Assert.Equal(SyncAction.NoAction, actions["/same.txt"]);
            Assert.Equal(SyncAction.CopyToRight, actions["/diff.txt"]);
            Assert.Equal(SyncAction.CopyToRight, Actions(Compare(new LocalFolder(a), new LocalFolder(b), new DefaultSyncOptions()))["/same.txt"]);
        }

        /// <summary>A transfer that fails counts as failed in the totals (the command line's exit code reads them) and is listed in the report.</summary>
        [Fact]
        public void Summary_CountsAndListsAFailedTransfer()
        {
            var p = Pair();
            FolderSyncTask task = Compare(p.left, p.right, new UpdateSyncConfig());
            File.Delete(Path.Combine(p.local, "onlyleft.txt"));
            Run(task);
            Assert.Null(Read(p.remote, "onlyleft.txt"));
            Assert.Equal("left new", Read(p.remote, "leftnew.txt"));
            SyncStatistics stats = task.GetStatistics();
            Assert.Equal(1, stats.FailedFiles);
            Assert.Equal(1, stats.UploadedFiles);
            Assert.Contains("onlyleft.txt", task.CreateReport());
        }

        /// <summary>Cloud to local twice: the downloaded files keep the cloud's dates, so the second run has nothing to do.</summary>
        [Fact]
        public void Mirror_FromTheCloudAgain_TransfersNothing()
        {
            var p = Pair();
            Sync(p.right, p.left, new DefaultSyncOptions());
            Assert.All(Actions(Compare(p.right, new LocalFolder(p.local), new DefaultSyncOptions())).Values, a => Assert.Equal(SyncAction.NoAction, a));
        }

        /// <summary>
        /// Files that can't be transferred fail alone and the sync goes on: a local dangling link (can't be read), a
        /// local file in a folder where the cloud has a file of that name (no folder to upload to), a
        /// cloud file whose local folder is a file (can't be written) and one gone from the server since the
        /// comparison, which leaves no empty file; a refused upload's log line tells the server's reason and the file.
        /// </summary>
        [Fact]
        public void FilesThatCantBeTransferred_FailAlone()
        {
            var p = Pair();
            System.Diagnostics.Process.Start("ln", "-s /nonexistent " + Path.Combine(p.local, "dangling.txt")).WaitForExit();
            Directory.CreateDirectory(Path.Combine(p.local, "top.txt"));
            Write(Path.Combine(p.local, "top.txt"), "inner.txt", "inner", DateTime.UtcNow);
            Write(p.remote, "top.txt", "a file", DateTime.UtcNow);
            SyncStatistics stats = Sync(p.left, p.right, new UpdateSyncConfig()).GetStatistics();
            Assert.Equal(2, stats.FailedFiles);
            Assert.Equal("only left", Read(p.remote, "onlyleft.txt"));

            Directory.CreateDirectory(Path.Combine(p.remote, "sub"));
            Write(Path.Combine(p.remote, "sub"), "in.txt", "in sub", DateTime.UtcNow);
            File.WriteAllText(Path.Combine(p.local, "sub"), "a file");
            Write(p.remote, "gone.txt", "gone", DateTime.UtcNow);
            Write(p.remote, "new.txt", "new", DateTime.UtcNow);
            // Written beside the program, as in Pair(), after the sync above listed the folder again (looking for top.txt).
            p.right.Refresh();
            FolderSyncTask task = Compare(p.right, new LocalFolder(p.local), new UpdateSyncConfig());
            File.Delete(Path.Combine(p.remote, "gone.txt"));
            stats = Run(task).GetStatistics();
            Assert.Equal(2, stats.FailedFiles);
            Assert.False(File.Exists(Path.Combine(p.local, "gone.txt")));
            Assert.Equal("new", Read(p.local, "new.txt"));

            File.WriteAllText(Path.Combine(p.local, "refused.txt"), "refused");
            task = Compare(new LocalFolder(p.local), p.right, new UpdateSyncConfig());
            Directory.Delete(p.remote, true);
            Run(task);
            Assert.Contains(Log.Instance.GetItems(), i => i.Message.Contains("No such file or directory") && i.Message.Contains(Path.Combine(p.local, "refused.txt")));
        }

        /// <summary>Two folders of the one FTP account: the file copied to the right stays on the left.</summary>
        [Fact]
        public void Mirror_WithinOneAccount_KeepsTheSourceFile()
        {
            var p = Pair();
            string name = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Directory.CreateDirectory(S.Disk(name));
            Root.Refresh();
            Sync(p.right, Root.GetSubfolderByName(name), new DefaultSyncOptions());
            Assert.Equal("only right", Read(S.Disk(name), "onlyright.txt"));
            Assert.Equal("only right", Read(p.remote, "onlyright.txt"));
        }

        /// <summary>Saved syncs are behind the licence check in the program (the tests start behind it).</summary>
        [Fact]
        public void SaveAndLoad_ThroughSyncTasksXml_AndUnknownNameIsNotFound()
        {
            string data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            AppSettings.GetInstance().configStore.Folder = data;
            var p = Pair();
            var task = new FolderSyncTask(p.left, p.right);
            task.SetOptions(new BidirectionalSyncConfig { CompareHash = true, Filter = "*.tmp" }, false);
            new SyncTaskManager().AddOrReplace(task.CreateSyncSummary("Daily"));
            Assert.True(File.Exists(Path.Combine(data, "synctasks.xml")));

            SyncModel.SyncEntry saved = new SyncTaskManager().FindByName("Daily");
            Assert.Equal(p.local, saved.LeftPath);
            Assert.Equal("Local", saved.LeftProvider);
            Assert.Equal("FTP", saved.RightProvider);
            Assert.Equal(LocalServer.User + "@127.0.0.1", saved.RightAccount);
            Assert.Equal(p.right.FullPath, saved.RightPath);
            Assert.IsType<BidirectionalSyncConfig>(saved.Options);
            Assert.True(saved.Options.CompareHash);
            Assert.Equal("*.tmp", saved.Options.Filter);
            // -runsync NAME looks the name up here; an unknown one is "not found".
            Assert.Null(new SyncTaskManager().FindByName("Weekly"));
        }
    }
}
