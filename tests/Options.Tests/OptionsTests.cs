using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AppConfiguration;
using CloudClient.Export;
using CloudClient.Model;
using FtpSftp.Tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Options.Tests
{
    /// <summary>
    /// Each setting of the options dialog the main window opens: saved, read back at the next start, and
    /// taking effect where the program applies it.
    /// </summary>
    public class OptionsTests : IClassFixture<FtpServer>
    {
        static readonly string folder = Path.GetDirectoryName(new Uri(typeof(OptionsTests).Assembly.CodeBase).LocalPath);

        readonly FtpServer ftp;

        public OptionsTests(FtpServer ftp)
        {
            this.ftp = ftp;
        }

        /// <summary>Runs Options.Tests.exe CASE from this folder with the given per-user folder; returns its output.</summary>
        static string Run(string name, string data, params string[] environment)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "Options.Tests.exe") + "\" " + name);
            info.WorkingDirectory = folder;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = data;
            using (Process process = Process.Start(info))
            {
                string error = process.StandardError.ReadToEndAsync().Result;
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000), name + " did not end");
                Assert.True(process.ExitCode == 0, output + error);
                return output;
            }
        }

        static string NewData()
        {
            string data = Path.Combine(Path.GetTempPath(), "options-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            return data;
        }

        [Fact]
        public void SettingsAreSavedAndReadBackAtTheNextStart()
        {
            string data = NewData();
            Assert.Contains("result OK", Run("save", data));
            string output = Run("read", data);
            Assert.Contains("dialog language en-US retries 9 downloads 3 uploads 4 hidden True clear True detailed True", output);
            // The keys the transfer engine reads on each pass (Kernel.Run).
            Assert.Contains("store Retries 9 SimultaneousDownloads 3 SimultaneousUploads 4 ClearCompleted 0", output);
        }

        [Fact]
        public void LogOptionsChooseTheKeptEntriesAndTheirFile()
        {
            string output = Run("logs", NewData());
            // The logs window shows the normal entry; the detailed one is kept only with "detailed log" on.
            Assert.Contains("row Normal normal entry", output);
            Assert.Contains(" Normal normal entry", output.Substring(output.IndexOf("file ")));
            Assert.DoesNotContain("detailed entry", output);
        }

        [Fact]
        public void ClearCompletedRemovesFinishedTransfersOnlyWhenChecked()
        {
            string data = NewData();
            Assert.Contains("tasks 1", Run("clear", data));
            Run("save", data);
            Assert.Contains("tasks 0", Run("clear", data));
        }

        [Fact]
        public void ProOptionsShowTheProDialogWithoutALicence()
        {
            string output = Run("pro", NewData());
            foreach (string name in new[] { "checkBoxProtect", "checkBoxDownloadSpeedLimit", "checkBoxUploadSpeedLimit", "checkBoxLogToFile", "checkBoxCommandLine" })
            {
                Assert.Contains(name + " False", output);
            }
            Assert.Contains("downloads 5", output);
            Assert.Equal(6, output.Split(new[] { "dialog ServiceRequest" }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void StartupPasswordIsAskedAndAWrongOneRefused()
        {
            string data = NewData();
            Directory.CreateDirectory(Path.Combine(data, "AirExplorer"));
            // As a licensed user's options dialog saves it.
            AirExplorer.XmlSettings saved = new AirExplorer.XmlSettings(Path.Combine(data, "AirExplorer"), "airexplorer.xml");
            saved.SetValue("EnablePassword", true);
            saved.SetValue("StartupPassword", AppInfo.ComputeMd5Hash("secret"));
            saved.Save();
            // A wrong password is refused: the prompt stays after the warning, and cancelled it starts no window.
            string output = Run("password wrong", data);
            Assert.Contains("dialog FormPasswordInitial", output);
            Assert.Contains("dialog MessageBoxForm", output);
            Assert.Contains("windows 0", output);
            output = Run("password secret", data);
            Assert.DoesNotContain("dialog MessageBoxForm", output);
            Assert.Contains("windows 1", output);
        }

        [Fact]
        public void MailSettingsAreSavedAndTheirMailsReachTheServer()
        {
            // Debian's aiosmtpd on 127.0.0.1; 587 is one of the ports the dialog offers.
            using (SmtpServer smtp = new SmtpServer(587))
            {
                string data = NewData();
                Run("mailsave", data);
                string output = Run("mailsend", data);
                Assert.Contains("port 587 ssl False", output);
                Assert.Contains("dialog MessageBoxForm", output);
                string[] mails = Directory.GetFiles(smtp.Disk("mail/new")).Select(File.ReadAllText).ToArray();
                Assert.Equal(2, mails.Length);
                Assert.Contains(mails, mail => mail.Contains("Subject: [AirExplorer] Test eMail") && mail.Contains("To: reports@mail.example"));
                Assert.Contains(mails, mail => mail.Contains("Subject: [AirExplorer] upload task executed - OK") && mail.Contains("Command upload executed"));
            }
        }

        ICloudFolder FtpRoot()
        {
            ICloudProvider provider = Plugin.Create("FTP");
            Account account = FtpServer.AccountFor(ftp.Port);
            Assert.True(provider.DoLogin(account));
            Assert.True(provider.Initialize());
            return provider.Roots[0];
        }

        static double Time(Action action)
        {
            Stopwatch watch = Stopwatch.StartNew();
            action();
            return watch.Elapsed.TotalSeconds;
        }

        [Fact]
        public void UploadSpeedLimitThrottlesUploads()
        {
            AirExplorer.XmlSettings settings = AppSettings.GetInstance().configStore;
            byte[] data = Plugin.Bytes(300 * 1024, 3);
            ICloudFolder root = FtpRoot();
            double free = Time(() => Plugin.Upload(root, "free.bin", data, DateTime.Now));
            settings.SetValue("UploadSpeedLimit", 100);
            settings.SetValue("EnableUploadSpeedLimit", true);
            try
            {
                double limited = Time(() => Plugin.Upload(root, "limited.bin", data, DateTime.Now));
                Assert.True(limited >= 2.8 && limited > 3 * free, "limited " + limited + " s, free " + free + " s");
            }
            finally
            {
                settings.SetValue("EnableUploadSpeedLimit", false);
            }
            Assert.Equal(data, File.ReadAllBytes(ftp.Disk("limited.bin")));
        }

        [Fact]
        public void DownloadSpeedLimitThrottlesDownloads()
        {
            AirExplorer.XmlSettings settings = AppSettings.GetInstance().configStore;
            byte[] data = Plugin.Bytes(300 * 1024, 4);
            File.WriteAllBytes(ftp.Disk("down.bin"), data);
            ICloudFile file = FtpRoot().GetFileByName("down.bin");
            double free = Time(() => Assert.Equal(data, Plugin.Download(file, new byte[0])));
            settings.SetValue("DownloadSpeedLimit", 100);
            settings.SetValue("EnableDownloadSpeedLimit", true);
            try
            {
                double limited = Time(() => Assert.Equal(data, Plugin.Download(file, new byte[0])));
                Assert.True(limited >= 2.8 && limited > 3 * free, "limited " + limited + " s, free " + free + " s");
            }
            finally
            {
                settings.SetValue("EnableDownloadSpeedLimit", false);
            }
        }
    
        [Fact]
        public void BandwidthScheduleIsSavedByItsDialog()
        {
            string schedule = Path.Combine(NewData(), "limits.taskbandwidth");
            Assert.Contains("result OK file " + schedule, Run("bandwidth \"" + schedule + "\"", NewData()));
            // The hour's limits as the scheduler reads them from the file (Cli.Tests' /speedlimit= applies such a file to an upload).
            AirExplorer.Properties.BandwidthTables tables = AirExplorer.Properties.BandwidthTables.PrintIssuer(schedule);
            Assert.Equal(100, tables.RegisterIssuer());
            Assert.Equal(0, tables.NewIssuer());
        }
    
        /// <summary>
        /// A proxy on 127.0.0.1 that asks for Basic credentials (407) and then answers with the
        /// credentials it was given; returns them, or what it answered without any.
        /// </summary>
        static string ProxyAnswer(string request)
        {
            string[] lines = request.Split(new[] { "\r\n" }, StringSplitOptions.None);
            string authorization = lines.FirstOrDefault(line => line.StartsWith("Proxy-Authorization: Basic "));
            return authorization == null ? null : Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(27)));
        }

        static void ServeProxy(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch { return; }
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    StringBuilder request = new StringBuilder();
                    byte[] buffer = new byte[4096];
                    while (!request.ToString().Contains("\r\n\r\n"))
                    {
                        int read = stream.Read(buffer, 0, buffer.Length);
                        if (read == 0) break;
                        request.Append(Encoding.ASCII.GetString(buffer, 0, read));
                    }
                    string credentials = ProxyAnswer(request.ToString());
                    string body = credentials == null ? "" : request.ToString().Split(' ')[1] + " as " + credentials;
                    string response = credentials == null
                        ? "HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"proxy\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"
                        : "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\nConnection: close\r\n\r\n" + body;
                    byte[] bytes = Encoding.UTF8.GetBytes(response);
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        [Fact]
        public void ProxyCredentialsReachTheProgramsRequests()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() => ServeProxy(listener)) { IsBackground = true }.Start();
            IWebProxy system = WebRequest.DefaultWebProxy;
            // The system's proxy, as the program finds it; the settings give its credentials.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");
            try
            {
                AirExplorer.XmlSettings settings = AppSettings.GetInstance().configStore;
                settings.SetValue("ProxyUser", "proxyuser");
                settings.SetValue("ProxyPass", "proxy-pw");
                settings.SetValue("DefailtProxyAuth", false);
                Assert.Equal("http://www.filesapp.example/checkversion/ as proxyuser:proxy-pw", new WebClient().DownloadString("http://www.filesapp.example/checkversion/"));
            }
            finally
            {
                WebRequest.DefaultWebProxy = system;
                listener.Stop();
            }
        }
    }
}
