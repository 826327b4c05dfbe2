using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CloudClient.Export;
using CloudClient.Forms;
using CloudClient.Model;
using FtpSftp.Tests;
using Xunit;

namespace Search.Tests
{
    /// <summary>The main window's jobs on an FTP account (pyftpdlib on 127.0.0.1), as the program's windows do them.</summary>
    public class FtpTests : IClassFixture<FtpServer>
    {
        static readonly string folder = Path.GetDirectoryName(new Uri(typeof(FtpTests).Assembly.CodeBase).LocalPath);

        readonly FtpServer server;

        readonly string data = Path.Combine(Path.GetTempPath(), "search-data-" + Guid.NewGuid().ToString("N"));

        public FtpTests(FtpServer server)
        {
            this.server = server;
            foreach (string entry in Directory.GetFileSystemEntries(server.Root))
            {
                if (Directory.Exists(entry)) Directory.Delete(entry, true); else File.Delete(entry);
            }
            Directory.CreateDirectory(server.Disk("docs/reports/2020"));
            File.WriteAllBytes(server.Disk("docs/a.txt"), new byte[100]);
            File.WriteAllBytes(server.Disk("docs/reports/b.txt"), new byte[20]);
            File.WriteAllBytes(server.Disk("docs/reports/2020/report-c.txt"), new byte[3]);
            File.WriteAllBytes(server.Disk("report-top.txt"), new byte[7]);
        }

        /// <summary>An account as the login form stores it, logged in as the program does at start.</summary>
        ICloudProvider Login()
        {
            var a = FtpServer.AccountFor(server.Port);
            ICloudProvider p = Plugin.Create("FTP");
            Assert.True(p.DoLogin(a));
            Assert.True(p.Initialize());
            return p;
        }

        string Run(string name)
        {
            return Run(name, server.Port.ToString(), data);
        }

        /// <summary>Runs Search.Tests.exe CASE ARGUMENT [TOKEN] from this folder with a per-user folder of its own; returns its output.</summary>
        internal static string Run(string name, string argument, string data, string token = "")
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "Search.Tests.exe") + "\" " + name + " \"" + argument + "\" " + token);
            info.WorkingDirectory = folder;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = data;
            using (Process process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(180000), name + " did not end");
                Assert.True(process.ExitCode == 0, output + error.Result);
                return output;
            }
        }

        [Fact]
        public void SearchAllAccounts_FindsFilesAndFoldersByName()
        {
            string output = Run("all");
            Assert.Contains("result ROOT/report-top.txt", output);
            Assert.Contains("result ROOT/docs/reports\n", output.Replace("\r", ""));
            Assert.Contains("result ROOT/docs/reports/2020/report-c.txt", output);
            Assert.DoesNotContain("a.txt", output);
        }

        /// <summary>
        /// The view's filters, one after another: folders only; the size dialog (at least 5 bytes); the type dialog (.txt);
        /// the date dialog (modified up to yesterday).
        /// </summary>
        [Fact]
        public void SearchFilters_TypeSizeAndDate_LimitTheResults()
        {
            string[] output = Run("filters").Split(new[] { "--" }, StringSplitOptions.None);
            Assert.Contains("result ROOT/docs/reports\n", output[0].Replace("\r", ""));
            Assert.DoesNotContain("report-top.txt", output[0]);
            Assert.Contains("result ROOT/report-top.txt", output[1]);
            Assert.DoesNotContain("report-c.txt", output[1]);
            Assert.Contains("result ROOT/docs/reports/2020/report-c.txt", output[2]);
            Assert.DoesNotContain("result ROOT/docs/reports\n", output[2].Replace("\r", ""));
            Assert.DoesNotContain("result ", output[3]);
        }

        [Fact]
        public void SearchWithNoAccount_LeavesTheViewUsable()
        {
            string[] output = Run("noaccount").Split(new[] { "--" }, StringSplitOptions.None);
            Assert.DoesNotContain("result ", output[0]);
            Assert.Contains("result ROOT/report-top.txt", output[1]);
        }

        [Fact]
        public void SearchInFolder_FindsOnlyBelowTheFolder()
        {
            string output = Run("folder");
            Assert.Contains("result ROOT/docs/reports/2020/report-c.txt", output);
            Assert.DoesNotContain("report-top.txt", output);
        }

        [Fact]
        public void Bookmark_OfTheCurrentFolder_IsSavedAndOpens()
        {
            string output = Run("bookmark");
            Assert.Contains("bookmark FTP - airtest@127.0.0.1 - reports", output);
            Assert.Contains("opened reports", output);
            Assert.Contains("reports", File.ReadAllText(Path.Combine(data, "AirExplorer", "Bookmarks.xml")));
        }

        [Fact]
        public void SearchResult_OpenLocation_ShowsItsFolderInTheExplorer()
        {
            Assert.Contains("opened 2020", Run("open"));
        }

        static void Pump(Func<bool> done)
        {
            for (int i = 0; i < 600 && !done(); i++) { Application.DoEvents(); Thread.Sleep(50); }
            Assert.True(done());
        }

        [Fact]
        public void FolderProperties_CountsTheFolderTree()
        {
            ICloudFolder root = Login().Roots[0];
            root.Refresh();
            ICloudFolder docs = root.GetSubfolderByName("docs");
            using (var form = new FormFolderProperties(docs))
            {
                form.Show();
                TextBox contains = (TextBox)Plugin.Field(form, "textBoxContains");
                // The counts grow with each folder listed; the walk has ended when the loading image is hidden.
                Pump(() => contains.Text.Length > 0 && !Plugin.Field(form, "pictureBox1").Visible);
                Assert.Equal("3 FILES, 2 FOLDERS", contains.Text);
                Assert.EndsWith("(123 bytes)", Plugin.Field(form, "textBoxSize").Text);
            }
        }
    }
}
