using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Accounts.Tests
{
    /// <summary>
    /// The accounts dialog's jobs as the program joins them, each case in a process of its own from a
    /// per-user folder that holds the Accounts.xml the test writes first; the stored accounts are
    /// checked as the program reads them back.
    /// </summary>
    public class AccountsTests
    {
        static readonly string folder = Path.GetDirectoryName(new Uri(typeof(AccountsTests).Assembly.CodeBase).LocalPath);

        const string MediaFire = "<account Name=\"user@example.com\" Provider=\"MediaFire\" DisplayName=\"user@example.com\" Description=\"\" />";

        static string Ftp(string name)
        {
            return "<account Name=\"" + name + "\" Provider=\"FTP\" DisplayName=\"" + name + "\" Description=\"\">"
                + "<property key=\"FTP.Server\" value=\"" + name + "\" type=\"string\" /><property key=\"FTP.Port\" value=\"21\" type=\"string\" /></account>";
        }

        /// <summary>Runs Accounts.Tests.exe CASE with a new per-user folder holding these accounts; returns its output.</summary>
        static string Run(string args, params string[] accounts)
        {
            string data = Path.Combine(Path.GetTempPath(), "accounts-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(data, "AirExplorer"));
            if (accounts.Length > 0)
            {
                File.WriteAllText(Path.Combine(data, "AirExplorer", "Accounts.xml"), "<?xml version=\"1.0\"?>\n<CloudAccounts version=\"1.0\"><accounts>" + string.Concat(accounts) + "</accounts></CloudAccounts>");
            }
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "Accounts.Tests.exe") + "\" " + args);
            info.WorkingDirectory = folder;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = data;
            using (Process process = Process.Start(info))
            {
                string error = process.StandardError.ReadToEndAsync().Result;
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000), args + " did not end");
                Assert.True(process.ExitCode == 0, output + error);
                return output;
            }
        }

        static string[] Stored(string output)
        {
            return output.Split('\n').Where(line => line.StartsWith("stored ")).Select(line => line.Substring(7).TrimEnd()).ToArray();
        }

        [Fact]
        public void Add_WithNoAccounts_StartsByItselfAndSavesTheSignedInAccount()
        {
            string output = Run("add");
            Assert.Contains("dialog AddAccountForm2", output);
            Assert.Contains("row user@example.com|user@example.com|MediaFire|", output);
            string account = Assert.Single(Stored(output));
            Assert.StartsWith("MediaFire|user@example.com|user@example.com||", account);
            Assert.Contains("OauthToken=secret", account);
        }

        [Fact]
        public void Add_SignInCancelled_SavesNothing()
        {
            string output = Run("addcancel");
            Assert.Contains("dialog MessageBoxForm The account could not be verified", output);
            Assert.Empty(Stored(output));
        }

        [Fact]
        public void Add_SecondAccountOfAProvider_NeedsPro()
        {
            string output = Run("limit", MediaFire);
            Assert.Contains("dialog ServiceRequest More than one MediaFire account needs the Pro version", output);
            Assert.DoesNotContain("FormLoginMediaFire", output);
            Assert.Single(Stored(output));
        }

        [Fact]
        public void Edit_SavesNamesAndTheProvidersParameters()
        {
            string output = Run("edit", MediaFire, Ftp("files.example.org"));
            Assert.Contains("parameters True", output);
            Assert.Contains("row Backup server|files.example.org|FTP|nightly selected", output);
            Assert.Equal("FTP|files.example.org|Backup server|nightly|FTP.Passive=True,FTP.Password=,FTP.Port=2121,FTP.Server=ftp.example.net,FTP.SSL=False,FTP.UserName=", Stored(output)[1]);
        }

        [Fact]
        public void Remove_AfterYes_DropsTheAccount()
        {
            string output = Run("remove", MediaFire, Ftp("a.example.org"));
            Assert.Contains("dialog MessageBoxForm Do you want to remove the account user@example.com(MediaFire)?", output);
            Assert.StartsWith("FTP|a.example.org|", Assert.Single(Stored(output)));
        }

        [Fact]
        public void MoveDownAndUp_ReorderTheStore()
        {
            string output = Run("move", MediaFire, Ftp("a.example.org"), Ftp("b.example.org"));
            // The moved row stays selected at its new place.
            Assert.Contains("row user@example.com|user@example.com|MediaFire| selected", output);
            Assert.Contains("row b.example.org|b.example.org|FTP| selected", output);
            Assert.Equal(new[] { "a.example.org", "b.example.org", "user@example.com" }, Stored(output).Select(line => line.Split('|')[1]));
        }

        [Fact]
        public void OpenInLeftOrRightPane_SecondAccountOfAProviderNeedsPro()
        {
            string output = Run("open", Ftp("Site A"), Ftp("Site B"), MediaFire);
            Assert.Contains("tab krbTabControlLeft Site A", output);
            Assert.Contains("dialog ServiceRequest More than one FTP account needs the Pro version", output);
            Assert.DoesNotContain("tab krbTabControlRight Site B", output);
            Assert.Contains("tab krbTabControlRight user@example.com", output);
        }

        [Fact]
        public void ExportAndImport_WithoutLicence_ShowThePro()
        {
            string output = Run("exportbuttons", MediaFire);
            Assert.Equal(2, output.Split('\n').Count(line => line.StartsWith("dialog ServiceRequest This feature is only available in the Pro version")));
            Assert.DoesNotContain("FileDialog", output);
        }

        [Fact]
        public void ExportThenImport_RestoresTheAccounts_WrongPasswordAndDuplicatesAddNothing()
        {
            string file = Path.Combine(Path.GetTempPath(), "accounts-" + Guid.NewGuid().ToString("N") + ".airexp");
            string output = Run("exportimport \"" + file + "\"", MediaFire, Ftp("a.example.org"));
            Assert.Contains("dialog MessageBoxForm The accounts were exported", output);
            Assert.DoesNotContain("a.example.org", File.ReadAllText(file));
            Assert.Contains("import wrong\ndialog MessageBoxForm The password is not valid\naccounts 0\n", output);
            Assert.Contains("import right\naccounts 2\n", output);
            Assert.Contains("import again\naccounts 2\n", output);
            Assert.Equal(new[] { "MediaFire|user@example.com|user@example.com||", "FTP|a.example.org|a.example.org||FTP.Port=21,FTP.Server=a.example.org" }, Stored(output));
        }

        [Fact]
        public void Save_KeepsThePasswordOnlyOfAnAccountThatSavesIt()
        {
            string output = Run("savepassword", MediaFire, Ftp("a.example.org"));
            Assert.Contains("password user@example.com=kept\n", output);
            Assert.Contains("password a.example.org=\n", output);
        }

        [Fact]
        public void Import_AnAccountWhoseIdAnotherHas_GetsANewId()
        {
            string output = Run("importid \"" + Path.Combine(Path.GetTempPath(), "accounts-" + Guid.NewGuid().ToString("N") + ".airexp") + "\"", Ftp("a.example.org"));
            Assert.Contains("ids 2 of 2", output);
        }
    }
}
