// Small working replacement for the System.Net.FtpClient library, which NuGet does not serve:
// only the types and members that part 004 (CloudFTP) calls, each handing on to the served
// package FluentFTP for the real FTP work. As in that library, a file opened for reading or
// writing gets a connection of its own, so the client stays free while a transfer runs, and
// closing a transfer's stream waits for the server's reply to the transfer and fails on an
// error reply or none (a download the server cut off, too).
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace System.Net.FtpClient
{
    public enum FtpDataConnectionType { AutoPassive = 0, AutoActive = 4 }

    public enum FtpDataType { ASCII = 0, Binary = 1 }

    public enum FtpEncryptionMode { None = 0, Implicit = 1, Explicit = 2 }

    public enum FtpFileSystemObjectType { File = 0, Directory = 1, Link = 2 }

    public enum FtpListOption { SizeModify }

    public enum FtpCapability { MFMT }

    public class FtpReply
    {
        public bool Success { get; internal set; }
        public string Code { get; internal set; }
        public string Message { get; internal set; }
    }

    public class FtpListItem
    {
        public string Name { get; internal set; }
        public string FullName { get; internal set; }
        public FtpFileSystemObjectType Type { get; internal set; }
        public long Size { get; internal set; }
        public DateTime Created { get; internal set; }
        public DateTime Modified { get; internal set; }
    }

    public class FtpClient : IDisposable
    {
        FluentFTP.FtpClient m_Client;

        public string Host { get; set; }
        public int Port { get; set; }
        public NetworkCredential Credentials { get; set; }
        public FtpDataConnectionType DataConnectionType { get; set; }
        public FtpEncryptionMode EncryptionMode { get; set; }

        FluentFTP.FtpClient NewConnection()
        {
            var c = new FluentFTP.FtpClient(Host, Credentials, Port);
            c.Config.DataConnectionType = DataConnectionType == FtpDataConnectionType.AutoActive ? FluentFTP.FtpDataConnectionType.AutoActive : FluentFTP.FtpDataConnectionType.AutoPassive;
            c.Config.EncryptionMode = (FluentFTP.FtpEncryptionMode)EncryptionMode;
            c.Connect();
            return c;
        }

        FluentFTP.FtpClient Client
        {
            get
            {
                lock (this)
                {
                    if (m_Client == null || !m_Client.IsConnected)
                        Connect();
                    return m_Client;
                }
            }
        }

        public void Connect()
        {
            var c = NewConnection();
            m_Client?.Dispose();
            m_Client = c;
        }

        public FtpListItem[] GetListing(string path, FtpListOption options)
        {
            return Client.GetListing(path, FluentFTP.FtpListOption.Modify | FluentFTP.FtpListOption.Size).Select(i => new FtpListItem
            {
                Name = i.Name,
                FullName = i.FullName,
                Type = i.Type == FluentFTP.FtpObjectType.Directory ? FtpFileSystemObjectType.Directory : i.Type == FluentFTP.FtpObjectType.Link ? FtpFileSystemObjectType.Link : FtpFileSystemObjectType.File,
                Size = i.Size,
                Created = i.Created,
                Modified = i.Modified
            }).ToArray();
        }

        public void SetWorkingDirectory(string path) => Client.SetWorkingDirectory(path);

        public void Rename(string path, string dest) => Client.Rename(path, dest);

        /// <summary>Fails with the server's reply when the folder was not made, unless it is there already.</summary>
        public void CreateDirectory(string path)
        {
            if (!Client.CreateDirectory(path))
            {
                var reply = Client.LastReply;
                if (!Client.DirectoryExists(path))
                    throw new FluentFTP.Exceptions.FtpCommandException(reply);
            }
        }

        public void DeleteDirectory(string path, bool force)
        {
            if (force)
                Client.DeleteDirectory(path);
            else
                Check(Client.Execute("RMD " + path));
        }

        public void DeleteFile(string path) => Client.DeleteFile(path);

        public bool HasFeature(FtpCapability cap) => Client.HasFeature((FluentFTP.FtpCapability)Enum.Parse(typeof(FluentFTP.FtpCapability), cap.ToString()));

        public FtpReply Execute(string command, params object[] args)
        {
            var r = Client.Execute(string.Format(command, args));
            return new FtpReply { Success = r.Success, Code = r.Code, Message = r.Message };
        }

        public Stream OpenWrite(string path, FtpDataType type)
        {
            var c = NewConnection();
            return new TransferStream(c, c.OpenWrite(path, (FluentFTP.FtpDataType)type, false));
        }

        public IAsyncResult BeginOpenRead(string path, long restart, AsyncCallback callback, object state)
        {
            var t = Task.Factory.StartNew(s =>
            {
                var c = NewConnection();
                return (Stream)new TransferStream(c, c.OpenRead(path, FluentFTP.FtpDataType.Binary, restart, true));
            }, state);
            if (callback != null)
                t.ContinueWith(x => callback(x));
            return t;
        }

        public Stream EndOpenRead(IAsyncResult ar) => ((Task<Stream>)ar).GetAwaiter().GetResult();

        static void Check(FluentFTP.FtpReply r)
        {
            if (!r.Success)
                throw new FluentFTP.Exceptions.FtpCommandException(r);
        }

        public void Dispose()
        {
            m_Client?.Dispose();
            m_Client = null;
        }

        /// <summary>A transfer on its own connection; closing it ends the transfer and the connection.</summary>
        class TransferStream : Stream
        {
            FluentFTP.FtpClient m_Connection;
            readonly Stream m_Stream;

            public TransferStream(FluentFTP.FtpClient connection, Stream stream)
            {
                m_Connection = connection;
                m_Stream = stream;
            }

            public override bool CanRead => m_Stream.CanRead;
            public override bool CanSeek => false;
            public override bool CanWrite => m_Stream.CanWrite;
            public override long Length => m_Stream.Length;
            public override long Position { get => m_Stream.Position; set => throw new NotSupportedException(); }
            public override void Flush() => m_Stream.Flush();
            public override int Read(byte[] buffer, int offset, int count) => m_Stream.Read(buffer, offset, count);
            public override void Write(byte[] buffer, int offset, int count) => m_Stream.Write(buffer, offset, count);
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            /// <summary>How long the connection waits for a reply, the one to the transfer when the stream closes too.</summary>
            public override int ReadTimeout { get => m_Connection.Config.ReadTimeout; set => m_Connection.Config.ReadTimeout = value; }
            public override void SetLength(long value) => throw new NotSupportedException();

            protected override void Dispose(bool disposing)
            {
                if (disposing && m_Connection != null)
                {
                    var c = m_Connection;
                    m_Connection = null;
                    try
                    {
                        m_Stream.Dispose();
                        Check(c.GetReply());
                    }
                    finally
                    {
                        c.Dispose();
                    }
                }
                base.Dispose(disposing);
            }
        }
    }
}
