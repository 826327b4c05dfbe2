using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using FtpSftp.Tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Explorer.Tests
{
    /// <summary>
    /// The explorer window's jobs between the local panel and an FTP account (pyftpdlib on 127.0.0.1), and the
    /// branches of the transfer queue they rest on. Each case runs in a process of its own (ExplorerCases).
    /// </summary>
    public class ExplorerTests : IClassFixture<FtpServer>
    {
        static readonly string folder = Path.GetDirectoryName(new Uri(typeof(ExplorerTests).Assembly.CodeBase).LocalPath);

        readonly FtpServer server;

        readonly string local = Path.Combine(Path.GetTempPath(), "explorer-tests-" + Guid.NewGuid().ToString("N"));

        readonly string data = Path.Combine(Path.GetTempPath(), "explorer-data-" + Guid.NewGuid().ToString("N"));

        public ExplorerTests(FtpServer server)
        {
            this.server = server;
            foreach (string entry in Directory.GetFileSystemEntries(server.Root))
            {
                if (Directory.Exists(entry)) Directory.Delete(entry, true); else File.Delete(entry);
            }
            Directory.CreateDirectory(Path.Combine(local, "dir"));
            File.WriteAllText(Path.Combine(local, "a.txt"), "local a");
            File.WriteAllText(Path.Combine(local, "dir", "b.txt"), "local b");
            Directory.CreateDirectory(server.Disk("rdir"));
            File.WriteAllText(server.Disk("r.txt"), "remote r");
            File.WriteAllText(server.Disk("gone.txt"), "remote gone");
            File.WriteAllText(server.Disk("rdir/s.txt"), "remote s");
        }

        /// <summary>Runs Explorer.Tests.exe CASE from this folder with the per-user folder of this test; returns its output.</summary>
        string Run(string name)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "Explorer.Tests.exe") + "\" " + name + " " + server.Port + " \"" + server.Root + "\" \"" + local + "\"");
            info.WorkingDirectory = folder;
            info.UseShellExecute = false;
            info.RedirectStandardError = true;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = data;
            // The case writes its output to this file: under Mono a pipe's last lines may come after the wait for the process.
            string file = Path.GetTempFileName();
            info.EnvironmentVariables["EXPLORER_CASE_OUTPUT"] = file;
            using (Process process = Process.Start(info))
            {
                // Read as it comes: a program the case opens (through xdg-open) holds the pipe after the case ends.
                StringBuilder error = new StringBuilder();
                process.ErrorDataReceived += (sender, e) => { lock (error) error.AppendLine(e.Data); };
                process.BeginErrorReadLine();
                Assert.True(process.WaitForExit(180000), name + " did not end");
                string output = File.ReadAllText(file);
                File.Delete(file);
                lock (error)
                {
                    Assert.True(process.ExitCode == 0, output + error);
                    return output;
                }
            }
        }

        [Fact]
        public void CopyToLeft_UploadsLocalFileAndFolder()
        {
            string output = Run("upload");
            Assert.DoesNotContain(" Error", output);
            Assert.Contains("entry /a.txt local a", output);
            Assert.Contains("entry /dir/b.txt local b", output);
        }

        [Fact]
        public void CopyToRight_DownloadsCloudFileAndFolder()
        {
            string output = Run("download");
            Assert.DoesNotContain(" Error", output);
            Assert.Contains("entry /r.txt remote r", output);
            Assert.Contains("entry /rdir/s.txt remote s", output);
        }

        [Fact]
        public void CopyToRight_CopiesBetweenTwoAccounts()
        {
            string output = Run("between");
            Assert.DoesNotContain(" Error", output);
            Assert.Contains("entry /r.txt remote r", output);
            Assert.Contains("entry /rdir/s.txt remote s", output);
        }

        [Fact]
        public void CloudPane_ShareLink()
        {
            Assert.Contains("link True mediafire m", Run("share"));
        }

        [Fact]
        public void CloudPane_NewFolderRenameDelete()
        {
            string output = Run("fileops");
            Assert.Contains("entry /made/", output);
            Assert.Contains("entry /renamed.txt remote r", output);
            Assert.DoesNotContain("entry /r.txt", output);
            Assert.DoesNotContain("gone.txt", output);
            Assert.DoesNotContain("entry /rdir", output);
            Assert.Contains("dialog MessageBoxForm", output);
            Assert.Contains("listed made,renamed.txt selected 2", output);
        }

        [Fact]
        public void LocalPane_OpensAFileWithItsProgram()
        {
            Assert.Contains("opened " + Path.Combine(local, "a.txt"), Run("localopen"));
        }

        [Fact]
        public void LocalPane_NewFolderRenameCopyCutPasteDeleteSortView()
        {
            string output = Run("localops");
            Assert.Contains("entry /made/dir/b.txt local b", output);
            Assert.Contains("entry /renamed.txt local a", output);
            Assert.DoesNotContain("entry /a.txt", output);
            Assert.DoesNotContain("entry /dir", output);
            Assert.Contains("entry /Copy of renamed.txt local a", output);
            Assert.DoesNotContain("gone", output);
            Assert.Contains("listed ..,made,renamed.txt,Copy of renamed.txt selected 3 List", output);
        }

        [Fact]
        public void CloudPane_OpenDownloadsIntoTemporaryFolderReadOnly()
        {
            Assert.Contains("opened remote r", Run("open"));
        }

        [Fact]
        public void DragAndDropBetweenPanes_UploadsAndDownloads()
        {
            Run("dragdrop");
            Assert.Equal("local a", File.ReadAllText(server.Disk("a.txt")));
            Assert.Equal("local b", File.ReadAllText(server.Disk("dir/b.txt")));
            Assert.Equal("remote r", File.ReadAllText(Path.Combine(local, "r.txt")));
            Assert.Equal("remote s", File.ReadAllText(Path.Combine(local, "rdir", "s.txt")));
        }

        [Fact]
        public void CloudPane_CutPasteIntoFolder()
        {
            string output = Run("cloudpaste");
            Assert.Contains("entry /rdir/r.txt remote r", output);
            Assert.DoesNotContain("entry /r.txt", output);
        }

        /// <summary>FTP makes no copy on its server: the paste goes through the queue, and the copy stands beside the original.</summary>
        [Fact]
        public void CloudPane_CopyPasteIntoFolder()
        {
            string output = Run("cloudcopy");
            Assert.Contains("entry /rdir/r.txt remote r", output);
            Assert.Contains("entry /r.txt remote r", output);
        }

        /// <summary>Local files on the clipboard take the place of an older cloud copy; a local cut leaves the disk once uploaded.</summary>
        [Fact]
        public void LocalCopyAndCut_PastedInCloudPaneUpload()
        {
            string output = Run("localpaste");
            Assert.Contains("entry /rdir/a.txt local a", output);
            Assert.Contains("entry /rdir/dir/b.txt local b", output);
            Assert.DoesNotContain("entry /rdir/r.txt", output);
            Assert.Contains("entry /a.txt local a", output);
        }

        /// <summary>A folder pasted in the FTP pane afterwards is made though the cut one, where the connection last listed, is gone.</summary>
        [Fact]
        public void CloudCut_PastedInLocalPaneLeavesTheServer()
        {
            Directory.CreateDirectory(server.Disk("keep"));
            string output = Run("cloudcut");
            Assert.Contains("entry /r.txt remote r", output);
            Assert.Contains("entry /rdir/s.txt remote s", output);
            Assert.Contains("clipboard 0", output);
            Assert.Contains("entry /keep/dir/b.txt local b", output);
        }

        [Fact]
        public void CloudPane_FolderPastedIntoItselfEnds()
        {
            string output = Run("pasteinto");
            Assert.Contains("entry /rdir/rdir/s.txt remote s", output);
            Assert.DoesNotContain("/rdir/rdir/rdir", output);
        }

        /// <summary>A folder copy whose folder can't be made (a file has its name there) fails its files' copies in the queue.</summary>
        [Fact]
        public void CloudPane_FolderThatCannotBeMadeFailsItsCopies()
        {
            File.WriteAllText(server.Disk("rdir/rdir"), "remote file");
            Assert.Contains("task Transfer Error Destination folder not found", Run("pasteinto"));
        }

        [Fact]
        public void QueueView_MoveStopCancelResumeClear()
        {
            string output = Run("queue");
            Assert.Contains("order a.txt,d.txt,c.txt", output);
            Assert.Contains("states Paused,Completed,Cancelled", output);
            Assert.Contains("rows 0", output);
            Assert.Contains("entry /a.txt local a", output);
            Assert.Contains("entry /d.txt local d", output);
            Assert.DoesNotContain("entry /c.txt", output);
        }

        [Fact]
        public void Queue_RunsNoMoreThanTheSimultaneousUploadsSetting()
        {
            string output = Run("simultaneous");
            Assert.Contains("most running 1", output);
            Assert.Contains("uploaded z.bin " + (64 << 20), output);
        }

        [Fact]
        public void Queue_RunsNoMoreCopiesThanTheSimultaneousSettings()
        {
            foreach (string name in new[] { "x.bin", "y.bin", "z.bin" })
            {
                File.WriteAllBytes(server.Disk(name), new byte[64 << 20]);
            }
            string output = Run("simultaneouscopy");
            Assert.Contains("most running 1", output);
            Assert.Contains("copied z.bin " + (64 << 20), output);
        }

        [Fact]
        public void QueueView_RetryRunsFailedTaskAtOnce()
        {
            string output = Run("queueretry");
            Assert.Contains("retried within 20 s True", output);
            Assert.Contains("entry /target/a.txt local a", output);
        }

        [Fact]
        public void ClosingWithPendingUpload_AsksAndKeepsItForTheNextStart()
        {
            File.WriteAllText(server.Disk("a.txt"), "remote a");
            string output = Run("exit");
            Assert.Contains("dialog FormClosingApp", output);
            Assert.Contains("operation=\"Upload\"", output);
            Assert.Contains("newname=\"a (1).txt\"", output);
            Assert.False(File.Exists(server.Disk("a (1).txt")));
            Run("restart");
            Assert.Equal("local a", File.ReadAllText(server.Disk("a (1).txt")));
            Assert.Equal("remote a", File.ReadAllText(server.Disk("a.txt")));
        }

        [Fact]
        public void ClosingWithPendingCopy_KeepsItForTheNextStart()
        {
            string output = Run("exitcopy");
            Assert.Contains("operation=\"Transfer\"", output);
            Assert.False(File.Exists(server.Disk("rdir/r.txt")));
            Run("restart");
            Assert.Equal("remote r", File.ReadAllText(server.Disk("rdir/r.txt")));
        }

        [Fact]
        public void UploadFileExistsPrompt_SkipKeepBothReplaceForAll()
        {
            File.WriteAllText(Path.Combine(local, "c.txt"), "local c");
            File.WriteAllText(Path.Combine(local, "d.txt"), "local d");
            File.WriteAllText(server.Disk("a.txt"), "remote a");
            File.WriteAllText(server.Disk("c.txt"), "remote c");
            File.WriteAllText(server.Disk("d.txt"), "remote d");
            Directory.CreateDirectory(server.Disk("dir"));
            File.WriteAllText(server.Disk("dir/b.txt"), "remote b");
            string output = Run("uploadconflict");
            Assert.Equal(3, output.Split(new[] { "prompt " }, StringSplitOptions.None).Length - 1);
            Assert.Contains("entry /dir/b.txt remote b", output);
            Assert.Contains("entry /a.txt remote a", output);
            Assert.Contains("entry /a (1).txt local a", output);
            Assert.Contains("entry /c.txt local c", output);
            Assert.Contains("entry /d.txt local d", output);
        }

        [Fact]
        public void CopyFileExistsPrompt_KeepBothReplace()
        {
            File.WriteAllText(server.Disk("rdir/r.txt"), "old r");
            File.WriteAllText(server.Disk("rdir/gone.txt"), "old gone");
            string output = Run("copyconflict");
            Assert.Equal(2, output.Split(new[] { "prompt " }, StringSplitOptions.None).Length - 1);
            Assert.Contains("entry /r.txt old r", output);
            Assert.Contains("entry /r (1).txt remote r", output);
            Assert.Contains("entry /gone.txt remote gone", output);
        }

        [Fact]
        public void FailedUpload_IsRetried()
        {
            string output = Run("retry");
            Assert.Contains("failed 1", output);
            Assert.Contains("task Upload Completed", output);
            Assert.Contains("entry /target/a.txt local a", output);
        }

        [Fact]
        public void FileExistsPrompt_ReplaceSkipKeepBoth()
        {
            Directory.CreateDirectory(Path.Combine(local, "rdir"));
            File.WriteAllText(Path.Combine(local, "r.txt"), "local r");
            File.WriteAllText(Path.Combine(local, "rdir", "s.txt"), "local s");
            File.WriteAllText(Path.Combine(local, "rdir", "u.txt"), "local u");
            File.WriteAllText(server.Disk("rdir/u.txt"), "remote u");
            string output = Run("conflict");
            Assert.Equal(3, output.Split(new[] { "prompt " }, StringSplitOptions.None).Length - 1);
            Assert.Contains("entry /r.txt remote r", output);
            Assert.Contains("entry /rdir/s.txt local s", output);
            Assert.Contains("entry /rdir/s (1).txt remote s", output);
            Assert.Contains("entry /rdir/u.txt local u", output);
        }

        [Fact]
        public void HiddenFiles_ListedAndUploadedOnlyWithTheSetting()
        {
            string[] listed = Run("hidden").Split('\n').Where(line => line.StartsWith("listed ")).ToArray();
            Assert.DoesNotContain(".h.txt", listed[0]);
            Assert.Contains(".h.txt", listed[1]);
            Assert.Equal("local b", File.ReadAllText(server.Disk("dir/b.txt")));
            Assert.False(File.Exists(server.Disk("dir/.g.txt")));
            Assert.Equal("local k", File.ReadAllText(server.Disk("dir2/.k.txt")));
        }

        [Fact]
        public void CloudPane_RenameSeveralInTheMultiRenameDialog()
        {
            string output = Run("multirename");
            Assert.Contains("shown gone.md,r.md", output);
            Assert.Contains("entry /r.md remote r", output);
            Assert.Contains("entry /gone.md remote gone", output);
            Assert.DoesNotContain("entry /r.txt", output);
            Assert.DoesNotContain("entry /gone.txt", output);
        }

        [Fact]
        public void SearchResultCopied_PastedInLocalPaneDownloads()
        {
            Run("searchpaste");
            Assert.Equal("remote s", File.ReadAllText(Path.Combine(local, "s.txt")));
        }

        [Fact]
        public void QueueView_CancelStopsARunningUpload()
        {
            Assert.Contains("state Cancelled False", Run("cancel"));
        }

        [Fact]
        public void ThrottledUploadAfterIdle_HoldsTheLimitAndTheStatusBarMoves()
        {
            string output = Run("status");
            Assert.Contains("moving Running", output);
            Assert.DoesNotContain(" 0 B", output);
            Assert.Contains("took 2 s True", output);
        }

        [Fact]
        public void QueueView_StopPausesARunningUploadAndResumeRunsIt()
        {
            string output = Run("stop");
            Assert.Contains("stopped Paused False", output);
            Assert.Contains("resumed " + (4 << 20), output);
        }

        [Fact]
        public void CloudPane_OpenFileGoneFromTheServer_FailsItsDownload()
        {
            string output = Run("opengone");
            Assert.Contains("log Download Error ", output);
            Assert.Contains("550", output);
        }

        [Fact]
        public void LinkedBrowsing_FollowsTheFolderEnteredAndGoingUp()
        {
            string output = Run("link");
            Assert.Contains("followed /rdir", output);
            Assert.Contains("up False", output);
        }

        [Fact]
        public void LocalPane_PastingTwiceNumbersTheSecondCopy()
        {
            Assert.Contains("entry /Copy of a (1).txt local a", Run("pastetwice"));
        }

        [Fact]
        public void UploadTheServiceRefuses_FailsThatTransferOnly()
        {
            Assert.Contains("task Upload Error File with same name exists", Run("samecontent"));
        }

        [Fact]
        public void SftpFilePastedInFtpPane_ArrivesOnTheFtpServerOnly()
        {
            Directory.CreateDirectory(server.Disk("tmp"));
            Assert.Contains("ftp True host False sftp 1", Run("sftppaste"));
        }

        [Fact]
        public void SftpFileCutAndPastedInFtpPane_MovesToTheFtpServer()
        {
            Directory.CreateDirectory(server.Disk("tmp"));
            Assert.Contains("ftp True host False sftp 0", Run("sftpcut"));
        }

        [Fact]
        public void FreeEdition_RefusesSecondAccountOfProvider()
        {
            string output = Run("limit");
            Assert.Contains("dialog ServiceRequest", output);
            Assert.Contains("tabs 2", output);
        }
    
        [Fact]
        public void EncryptUploads_DroppedFilesArriveEncrypted_ViewOriginalNamesListsThemPlain()
        {
            string output = Run("encrypt");
            Assert.Contains("dialog FormEncryptionSettings", output);
            Assert.DoesNotContain(" Error", output);
            Assert.DoesNotContain("entry /a.txt", output);
            Assert.DoesNotContain("local", output);
            Assert.Matches("entry /[^/]+\\.cl2/[^/]+\\.cloudencoded2 ", output);
            Assert.Contains("dialog FormGetPassword", output);
            Assert.Contains("listed a.txt,dir,gone.txt,r.txt,rdir", output);
            string stored = output.Split('\n').Single(line => line.StartsWith("stored "));
            Assert.Contains(".cloudencoded2", stored);
            Assert.DoesNotContain("a.txt", stored);
        }

        [Fact]
        public void ZipUploads_DroppedFolderArrivesAsOneZip()
        {
            string output = Run("zipupload");
            Assert.Contains("dialog FormZipOptions", output);
            Assert.Contains("entry /dir.zip", output);
            Assert.DoesNotContain("entry /dir/", output);
            Assert.Contains("zipped b.txt local b", output);
        }

        [Fact]
        public void ZipUploads_EnterInTheDialogKeepsItsSettings()
        {
            string output = Run("zipenter");
            Assert.Contains("dialog FormZipOptions", output);
            Assert.Contains("zip True password pw", output);
        }

        [Fact]
        public void FreeEdition_ToolbarSwitchesShowTheProDialogAndStayOff()
        {
            string output = Run("pro");
            Assert.Equal(3, output.Split('\n').Count(line => line == "dialog ServiceRequest"));
            Assert.Contains("checked False,False,False zip False", output);
        }
    }
}
