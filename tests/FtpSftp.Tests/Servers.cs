using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CloudClient.Export;
using CloudClient.Model;

namespace FtpSftp.Tests
{
    /// <summary>A real server from Debian's packages on 127.0.0.1, serving a fresh temporary folder.</summary>
    public abstract class LocalServer : IDisposable
    {
        public const string User = "airtest";
        public const string Password = "air-test-pw";
        public string Root { get; }
        public int Port { get; }
        Process m_Process;

        protected LocalServer(string file, Func<int, string, string> args, int port = 0)
        {
            Root = Path.Combine(Path.GetTempPath(), "ftpsftp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Port = port == 0 ? FreePort() : port;
            m_Process = Process.Start(new ProcessStartInfo(file, args(Port, Root)) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            m_Process.BeginErrorReadLine();
            m_Process.BeginOutputReadLine();
            for (int i = 0; ; i++)
            {
                try { using (new TcpClient("127.0.0.1", Port)) return; }
                catch (SocketException) when (i < 100 && !m_Process.HasExited) { Thread.Sleep(100); }
            }
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public string Disk(string relative) => Path.Combine(Root, relative.TrimStart('/'));

        public void Dispose()
        {
            try { m_Process.Kill(); } catch { }
            try { Directory.Delete(Root, true); } catch { }
            try { Directory.Delete(Root + ".sshd", true); } catch { }
        }
    }

    /// <summary>pyftpdlib (python3-pyftpdlib) with one user, write access and passive mode.</summary>
    public class FtpServer : LocalServer
    {
        public FtpServer() : this("") { }

        protected FtpServer(string limit) : base("/bin/sh", (port, root) =>
            $"-c \"{limit}exec /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p {port} -d {root} -u {User} -P {Password} -w -r 30000-39999\"") { }

        /// <summary>An account of the server at the port as the login form stores it (name: the user's part of its name).</summary>
        public static Account AccountFor(int port, string password = Password, string name = User)
        {
            var a = new Account { Provider = "FTP", Name = name + "@127.0.0.1" };
            a.SetProperty("FTP.UserName", Utils.ProtectString(User));
            a.SetProperty("FTP.Password", Utils.ProtectString(password));
            a.SetProperty("FTP.Server", Utils.ProtectString("127.0.0.1"));
            a.SetProperty("FTP.Port", port.ToString());
            a.SetProperty("FTP.SSL", "False");
            a.SetProperty("FTP.Passive", "True");
            return a;
        }
    }

    /// <summary>The FTP server failing to write a file past 1 MiB (ulimit -f), as on a full disk.</summary>
    public class FullFtpServer : FtpServer
    {
        public FullFtpServer() : base("ulimit -f 2048; ") { }
    }

    /// <summary>The FTP server reading uploads at 50 KB/s, so its reply to one comes long after the client has sent it all.</summary>
    public class SlowFtpServer : LocalServer
    {
        public SlowFtpServer() : base("/usr/bin/python3", (port, root) =>
            $"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "slow-ftp-server.py")} {port} {root} {User} {Password}") { }
    }

    /// <summary>aiosmtpd (python3-aiosmtpd), keeping each mail it receives in the maildir Disk("mail"); on a free port or the one given.</summary>
    public class SmtpServer : LocalServer
    {
        public SmtpServer(int port = 0) : base("/usr/bin/python3", (p, root) =>
            $"-m aiosmtpd -n -l 127.0.0.1:{p} -c aiosmtpd.handlers.Mailbox {root}/mail", port) { }
    }

    /// <summary>OpenSSH's sshd (openssh-server) with sftp and exec, started by sftp-server.sh.</summary>
    public class SftpServer : LocalServer
    {
        public SftpServer() : base("/bin/sh", (port, root) =>
            $"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sftp-server.sh")} {port} {Password} {root}") { }

        /// <summary>The private key that the server takes for the user.</summary>
        public string KeyFile => Root + ".sshd/key";

        /// <summary>Hands what the test wrote into the folder to the server's user.</summary>
        public void Own()
        {
            Process.Start("chown", "-R " + User + " " + Root).WaitForExit();
        }
    }
}
