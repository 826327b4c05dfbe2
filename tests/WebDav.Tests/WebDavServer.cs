using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace WebDav.Tests
{
    /// <summary>
    /// A real WebDAV server from Debian's packages: rclone serve webdav (package rclone) on
    /// 127.0.0.1 with one user, serving a fresh temporary folder, its directory cache off so that
    /// what a test writes into the folder shows at once.
    /// </summary>
    public sealed class WebDavServer : IDisposable
    {
        public const string User = "davuser";
        public const string Password = "dav-pass";
        public string Root { get; }
        public string Url { get; }
        readonly Process process;

        public WebDavServer()
        {
            Root = Path.Combine(Path.GetTempPath(), "webdav-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Url = "http://127.0.0.1:" + port;
            process = Process.Start(new ProcessStartInfo("rclone", $"serve webdav --addr 127.0.0.1:{port} --user {User} --pass {Password} --dir-cache-time 0s {Root}")
            { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();
            for (int i = 0; ; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) return; }
                catch (SocketException) when (i < 100 && !process.HasExited) { Thread.Sleep(100); }
            }
        }

        public string Disk(string relative) => Path.Combine(Root, relative);

        public void Dispose()
        {
            try { process.Kill(); } catch { }
            try { Directory.Delete(Root, true); } catch { }
        }
    }
}
