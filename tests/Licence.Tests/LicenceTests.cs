using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Licence.Tests
{
    /// <summary>
    /// The licence paths, activation, version check and error report as the program joins them, each case
    /// in a child process with a clean per-user folder, against the stand-ins started here.
    /// </summary>
    public class LicenceTests : IDisposable
    {
        static readonly string folder = Path.GetDirectoryName(new Uri(typeof(LicenceTests).Assembly.CodeBase).LocalPath);

        readonly string data = Path.Combine(Path.GetTempPath(), "licence-tests-" + Guid.NewGuid().ToString("N"));

        readonly LicenceServerServer licences = new LicenceServerServer(Path.Combine(Path.GetTempPath(), "licence-server-" + Guid.NewGuid().ToString("N")));

        readonly VersionServiceServer versions = new VersionServiceServer(Path.Combine(Path.GetTempPath(), "version-service-" + Guid.NewGuid().ToString("N")));

        readonly BugReportServer reports = new BugReportServer(Path.Combine(Path.GetTempPath(), "bug-report-" + Guid.NewGuid().ToString("N")));

        public LicenceTests()
        {
            Directory.CreateDirectory(Path.Combine(data, "AirExplorer"));
            licences.Start();
            versions.Start();
            reports.Start();
        }

        public void Dispose()
        {
            licences.Dispose();
            versions.Dispose();
            reports.Dispose();
        }

        /// <summary>Runs Licence.Tests.exe CASE with the stand-ins behind the program's addresses; returns its output.</summary>
        string Run(string name)
        {
            string redirects = "http://www.vendor.example/=" + licences.BaseUrl + ";http://licensing.example/=" + licences.BaseUrl +
                ";http://www.filesapp.example/=" + versions.BaseUrl + ";http://bugreports.example/=" + reports.BaseUrl;
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "Licence.Tests.exe") + "\" " + name + " \"" + redirects + "\"");
            info.WorkingDirectory = folder;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = data;
            // The main window opens the accounts dialog, which lists the plug-ins: they stay aside, this is the program's own start.
            string plugins = Path.Combine(folder, "Plugins");
            if (name == "window")
            {
                Directory.Move(plugins, plugins + ".away");
            }
            try
            {
                return Run(info);
            }
            finally
            {
                if (name == "window")
                {
                    Directory.Move(plugins + ".away", plugins);
                }
            }
        }

        static string Run(ProcessStartInfo info)
        {
            using (Process process = Process.Start(info))
            {
                string error = process.StandardError.ReadToEndAsync().Result;
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000), info.Arguments + " did not end");
                Assert.True(process.ExitCode == 0, output + error);
                return output;
            }
        }

        /// <summary>A licence as the licence server would issue it, signed by a key the test does not have.</summary>
        void WriteLicence(DateTime expiration)
        {
            byte[] signature = new byte[70];
            new Random(7).NextBytes(signature);
            signature[0] = 0x30; signature[1] = 68; signature[2] = 2; signature[3] = 32; signature[4] = 0x11; signature[36] = 2; signature[37] = 32; signature[38] = 0x22;
            File.WriteAllText(Path.Combine(data, "AirExplorer", "license.xml"),
                "<License><Expiration>" + expiration.ToString("yyyy-MM-ddTHH:mm:ssZ") + "</Expiration><Customer><Name>Test User</Name><Email>user@example.com</Email></Customer>" +
                "<ProductFeatures><Feature name=\"uhid\">0</Feature><Feature name=\"uacid\">AAAA</Feature></ProductFeatures><Signature>" + Convert.ToBase64String(signature) + "</Signature></License>");
        }

        [Fact]
        public void MissingLicenceIsTheFreeEdition()
        {
            string output = Run("check");
            // No licence file is no broken licence: the checks pass, and nothing is licensed.
            Assert.Contains("check True expired False", output);
            Assert.Contains("accounts True", output);
            Assert.Contains("licensed False Free", output);
        }

        [Fact]
        public void TamperedLicenceIsRefusedWithoutAskingTheServer()
        {
            WriteLicence(DateTime.UtcNow.AddYears(1));
            string output = Run("check");
            Assert.Contains("check False expired False", output);
            Assert.Contains("accounts False", output);
            Assert.Contains("licensed False Free", output);
            Assert.False(File.Exists(Path.Combine(licences.Root, "requests.log")));
        }

        [Fact]
        public void ExpiredLicenceIsReportedOnceAtStart()
        {
            WriteLicence(new DateTime(2020, 5, 1, 0, 0, 0, DateTimeKind.Utc));
            string output = Run("check");
            Assert.Contains("check False expired True 2020-05-01", output);
            Assert.Contains("licensed False Free", output);
            output = Run("window");
            Assert.Contains("dialog MessageBoxForm", output);
            Assert.Contains("lastexpiredmsg True", output);
        }

        [Fact]
        public void ActivationIsRefusedByTheLicenceServer()
        {
            string output = Run("activate");
            Assert.Contains("result Activation Code is invalid", output);
            Assert.Contains("licensefile False licensed False", output);
            Assert.Contains("/store/activate.php hd=", File.ReadAllText(Path.Combine(licences.Root, "requests.log")));
            Assert.Contains("act=AAAA-BBBB-CCCC", File.ReadAllText(Path.Combine(licences.Root, "requests.log")));
        }

        [Fact]
        public void UpdatePromptOnlyForANewerVersion()
        {
            string version = typeof(AppConfiguration.AppSettings).Assembly.GetName().Version.ToString();
            File.WriteAllText(Path.Combine(versions.Root, "version.txt"), version);
            string output = Run("window");
            Assert.Contains("newversion \n", output.Replace("\r", ""));
            Assert.DoesNotContain("dialog MessageBoxForm", output);
            File.WriteAllText(Path.Combine(versions.Root, "version.txt"), "99.0.0.0");
            output = Run("window");
            Assert.Contains("newversion http://www.filesapp.example/download/AirExplorer-99.0.0.0.exe", output);
            Assert.Contains("dialog MessageBoxForm", output);
        }

        [Fact]
        public void ErrorReportAtMostOnceAnHour()
        {
            string output = Run("errors");
            Assert.Single(output.Split('\n').Where(line => line.StartsWith("dialog BugReportForm")));
            string[] sent = Directory.GetFiles(Path.Combine(reports.Root, "reports"));
            Assert.Single(sent);
            string report = File.ReadAllText(sent[0]);
            Assert.Contains("exception=System.InvalidOperationException", report);
            Assert.Contains("exceptionmsg=failure 0", report);
            Assert.Contains("version=" + typeof(AppConfiguration.AppSettings).Assembly.GetName().Version + " Free", report);
        }
    
        [Fact]
        public void AboutShowsTheAssemblyVersion()
        {
            string output = Run("about");
            // The label's word comes from the language file (which has no VERSION entry yet: the key shows).
            Assert.Matches("labelVersion \\[\\S+ " + typeof(AppConfiguration.AppSettings).Assembly.GetName().Version.ToString().Replace(".", "\\.") + "\\]", output);
            Assert.Contains("labelLicense []", output);
        }
    }
}
