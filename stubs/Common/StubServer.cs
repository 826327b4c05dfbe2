// Stand-in: the shared base of the local stand-in servers in stubs/. The real cloud services
// can't be reached from here; each stand-in answers the requests of one plug-in on 127.0.0.1 and
// does the real work on a folder of its own.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    public abstract class StubServer : IDisposable
    {
        private HttpListener listener;

        protected StubServer(string root)
        {
            Root = Path.GetFullPath(root);
            Directory.CreateDirectory(Root);
        }

        /// <summary>The folder that holds the service's files.</summary>
        public string Root { get; private set; }

        public int Port { get; private set; }

        public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }

        public void Start(int port = 0)
        {
            Port = port != 0 ? port : FreePort();
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            var thread = new Thread(Loop) { IsBackground = true };
            thread.Start();
        }

        private void Loop()
        {
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            try { Handle(context); }
            catch (Exception ex)
            {
                try { WriteText(context, 500, ex.Message); } catch { }
            }
            finally
            {
                try { context.Response.Close(); } catch { }
            }
        }

        /// <summary>Answers one request; the response is closed afterwards.</summary>
        protected abstract void Handle(HttpListenerContext context);

        public void Dispose()
        {
            var l = listener;
            listener = null;
            if (l != null) { try { l.Stop(); l.Close(); } catch { } }
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        protected static string ReadBody(HttpListenerContext context)
        {
            using (var reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding ?? Encoding.UTF8))
                return reader.ReadToEnd();
        }

        protected static byte[] ReadBytes(HttpListenerContext context)
        {
            using (var ms = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        protected static NameValueCollection Form(HttpListenerContext context)
        {
            return System.Web.HttpUtility.ParseQueryString(ReadBody(context));
        }

        protected static void WriteText(HttpListenerContext context, int status, string text, string contentType = "text/plain; charset=utf-8")
        {
            WriteBytes(context, status, Encoding.UTF8.GetBytes(text ?? ""), contentType);
        }

        protected static void WriteJson(HttpListenerContext context, int status, string json)
        {
            WriteText(context, status, json, "application/json; charset=utf-8");
        }

        protected static void WriteBytes(HttpListenerContext context, int status, byte[] data, string contentType = "application/octet-stream")
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
        }

        /// <summary>Serves a file, honouring a "Range: bytes=N-[M]" header.</summary>
        protected static void WriteFile(HttpListenerContext context, string path)
        {
            WriteRange(context, File.ReadAllBytes(path));
        }

        /// <summary>Serves data, honouring a "Range: bytes=N-[M]" header.</summary>
        protected static void WriteRange(HttpListenerContext context, byte[] data)
        {
            string range = context.Request.Headers["Range"];
            if (range != null && range.StartsWith("bytes="))
            {
                string[] parts = range.Substring(6).Split('-');
                long from = long.Parse(parts[0]);
                long to = parts.Length > 1 && parts[1] != "" ? long.Parse(parts[1]) : data.Length - 1;
                var slice = new byte[Math.Max(0, to - from + 1)];
                Array.Copy(data, from, slice, 0, slice.Length);
                context.Response.Headers["Content-Range"] = "bytes " + from + "-" + to + "/" + data.Length;
                WriteBytes(context, 206, slice);
                return;
            }
            WriteBytes(context, 200, data);
        }

        /// <summary>Runs a stand-in from the command line: PORT [ROOT]; stops on Enter or when killed.</summary>
        public static void Run(Func<string, StubServer> create, string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            string root = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "stub-" + Guid.NewGuid().ToString("N"));
            using (var server = create(root))
            {
                server.Start(port);
                Console.WriteLine(server.BaseUrl + " " + server.Root);
                new ManualResetEvent(false).WaitOne();
            }
        }
    }
}
