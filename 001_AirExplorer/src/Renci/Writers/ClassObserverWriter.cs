/*
 * Runs a small HTTP server on the loopback address, port 5151, that serves registered content
 * under random URL keys. ViewException and DeleteException store an entry in the shared key table
 * and return its local URL. A key maps either to a remote URL, fetched with stored headers,
 * cookies and credentials, or to a MapperCode item that is streamed from a given offset. Start
 * opens the listener and arms the accept callback, which re-arms itself for each request and
 * passes the context to SortException; Stop ends listening.
 */
using AirExplorer.Lists;
using AirExplorer.Roles;
using Renci.Instances;
using Renci.Schemes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Renci.Writers
{
    internal class ClassObserverWriter
    {
        /// <summary>
        /// One registered entry: when instanceParam is set the item is served directly, otherwise
        /// ruleParam is the remote address to fetch.
        /// </summary>
        private class InfoTokenList
        {
            public string ruleParam;
            public string m_InterceptorParam;
            public List<KeyValuePair<string, string>> _ParameterParam;
            public CookieContainer m_RegistryParam;
            public ICredentials watcherParam;
            public MapperCode instanceParam;
        }

        HttpListener _StubInstance;
        /// <summary>
        /// Keyed by the 32-character hex string from CreateKey, which is the same text that follows
        /// the slash in the returned URL.
        /// </summary>
        Dictionary<string, InfoTokenList> filterInstance;

        public ClassObserverWriter()
        {
            this._StubInstance = new HttpListener();
            this._StubInstance.Prefixes.Add(String.Format("http://{0}:{1}/", IPAddress.Loopback, 5151));
            this.filterInstance = new Dictionary<string, InfoTokenList>();
        }

        public void Start() 
        {
            this._StubInstance.Start();
            this._StubInstance.BeginGetContext(new AsyncCallback(MoveException), null);
        }

        public string ViewException(string config, List<KeyValuePair<string, string>> second, ICredentials dir, CookieContainer map2)
        {
            string key = CreateKey();

            this.filterInstance[key] = new InfoTokenList() { m_InterceptorParam = key, ruleParam = config, m_RegistryParam = map2, _ParameterParam = second, watcherParam = dir, };

            return String.Format("http://{0}:{1}/{2}", IPAddress.Loopback, 5151, key);
        }

        public string DeleteException(MapperCode mapperCode)
        {
            string key = CreateKey();

            this.filterInstance[key] = new InfoTokenList() { m_InterceptorParam = key, instanceParam = mapperCode};

            return String.Format("http://{0}:{1}/{2}", IPAddress.Loopback, 5151, key);
        }

        /// <summary>
        /// Sixteen random bytes from the cryptographic generator become 32 lowercase hex digits,
        /// two per byte; for example, byte 10 gives "0a".
        /// </summary>
        private static string CreateKey()
        {
            byte[] bytes = new byte[16];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// After Stop the pending callback still fires, and returning while not listening avoids
        /// calling EndGetContext on a closed listener.
        /// </summary>
        private void MoveException(IAsyncResult asset)
        {
            if (!this._StubInstance.IsListening)
            {
                return;
            }

            HttpListenerContext context = this._StubInstance.EndGetContext(asset);

            // The next accept is armed before this request is handled, so a slow transfer does not
            // block other requests.
            this._StubInstance.BeginGetContext(new AsyncCallback(MoveException), null);

            this.SortException(context);
        }

        private void SortException(HttpListenerContext key)
        {
            MapperCode local_meta = null;

            StatusPredicate _local_meta = null;

            try
            {
                // Drops the leading slash but keeps the query string, so /key?x=1 matches no
                // registered key and the response is simply closed.
                string url = key.Request.Url.PathAndQuery.Substring(1);

                if (filterInstance.ContainsKey(url))
                {
                    local_meta = filterInstance[url].instanceParam;
                    if (local_meta != null)
                    {
                        long partialLength = 0;
                        string range = key.Request.Headers["Range"];

                        key.Response.ProtocolVersion = new Version("1.1");
                        key.Response.StatusCode = 200;
                        // Only the start offset of the Range header is read. For bytes=100- on an
                        // item of Size 1000, the reply is 206 with Content-Range bytes
                        // 100-999/1000 and length 900; without a range that parses, the offset
                        // stays 0 and the whole item is sent with status 200.
                        if (!string.IsNullOrEmpty(range) && Int64.TryParse(Regex.Match(range, @"bytes=(\d+)").Groups[1].Value, out partialLength))
                        {
                            key.Response.Headers.Add(HttpResponseHeader.ContentRange, string.Format("bytes {0}-{1}/{2}", partialLength, local_meta.Size - 1, local_meta.Size));
                            key.Response.StatusCode = (int)HttpStatusCode.PartialContent;
                        }
                        key.Response.ContentLength64 = local_meta.Size - partialLength;
                        key.Response.ContentType = ContainerStrategy.SortStatus(local_meta.Name);
                        key.Response.Headers.Add("Accept-Ranges", "bytes");

                        string name = local_meta.Name;
                        // WriteBatchCreator receives the name by reference. Its result is kept so
                        // the catch block can cancel it, and a false return from the copy closes
                        // the response.
                        _local_meta = local_meta.WriteBatchCreator(ref name);
                        if (!_local_meta.ViewBatchCreator(key.Response.OutputStream, partialLength))
                        {
                            key.Response.Close();
                        }
                    }
                    else
                    {
                        var request = (HttpWebRequest)WebRequest.Create(filterInstance[url].ruleParam);

                        // Incoming headers other than Host are copied through ForgotException,
                        // which puts restricted headers on request properties.
                        foreach (string item in key.Request.Headers)
                        {
                            if (item == "Host")
                            {
                                continue;
                            }
                            string str = key.Request.Headers[item];

                            request.ForgotException(item, str);

                        }

                        // Stored pairs are applied after the copied headers. Referer and
                        // User-Agent are matched case-insensitively and set through their
                        // properties; other names are added to the header collection.
                        if (filterInstance[url]._ParameterParam != null)
                        {
                            foreach (KeyValuePair<string, string> pair in filterInstance[url]._ParameterParam)
                            {
                                string _item = pair.Key.ToLower();
                                if (_item == "referer")
                                {
                                    request.Referer = pair.Value;
                                }
                                else if (_item == "user-agent")
                                {
                                    request.UserAgent = pair.Value;
                                }
                                else
                                {
                                    request.Headers.Add(pair.Key, pair.Value);
                                }
                            }
                        }

                        if (filterInstance[url].m_RegistryParam != null)
                        {
                            request.CookieContainer = filterInstance[url].m_RegistryParam;
                        }
                        if (filterInstance[url].watcherParam != null)
                        {
                            request.Credentials = filterInstance[url].watcherParam;
                        }

                        // GetResponse throws a WebException for error status codes, which lands in
                        // the outer catch and closes the client response.
                        var response = (HttpWebResponse)request.GetResponse();

                        Stream stream2 = key.Response.OutputStream;

                        try
                        {
                            key.Response.ProtocolVersion = response.ProtocolVersion;
                            key.Response.StatusCode = (int)response.StatusCode;

                            // Transfer-Encoding and Keep-Alive are left to HttpListener, and
                            // Content-Length is set through ContentLength64 rather than as a raw
                            // header.
                            foreach (string name in response.Headers.AllKeys)
                            {
                                if (name == "Content-Length")
                                {
                                    key.Response.ContentLength64 = long.Parse(response.Headers[name]);
                                }
                                else if (!(name == "Transfer-Encoding" || name == "Keep-Alive"))
                                {
                                    key.Response.Headers.Add(name, response.Headers[name]);
                                }
                            }

                            using (Stream stream = response.GetResponseStream())
                            {
                                // A positive ContentLength replaces the value taken from the
                                // header; -1, which means unknown, leaves it unchanged.
                                if (response.ContentLength > 0)
                                {
                                    key.Response.ContentLength64 = response.ContentLength;
                                }

                                int num = GetException(stream,key.Response.OutputStream);

                                Console.WriteLine("Copied {0} bytes", num);
                            }

                        }
                        finally
                        {
                            // Disposing the output stream completes the client response.
                            if (stream2 != null)
                            {
                                stream2.Dispose();
                            }
                        }
                    }
                }
                else
                {
                    key.Response.Close();
                }
            }
            catch
            {

                // Errors during cleanup are ignored. A started item transfer is cancelled and the
                // response is closed, so the client sees the connection end.
                try
                {
                    if (_local_meta != null)
                    {
                        _local_meta.Cancel();
                    }
                    key.Response.Close();
                }
                catch
                {
                }
            }
        }

        internal void Stop()
        {
            try
            {
                this._StubInstance.Stop();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies in 32,768-byte chunks until Read returns 0, and returns the total number of bytes
        /// written.
        /// </summary>
        public static int GetException(Stream last,Stream cust)
        {
            byte[] buffer = new byte[0x8000];
            int num = 0;
            int count;
            while ((count = last.Read(buffer, 0, buffer.Length)) > 0)
            {
                cust.Write(buffer, 0, count);
                num += count;
            }
            return num;
        }

    }
}
