using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using AirExplorer.Licensing;
using AirExplorer.Listeners;
using AirExplorer.Filter;

namespace AirExplorer.Serialization
{
    class AttrDispatcherSerializer
    {
        TcpListener listener;
        int port;

        /// <summary>
        /// Raised with the sender and either the rebuilt redirect URL or an error message text.
        /// </summary>
        public event Action<object, string> MessageReceived;

        /// <summary>
        /// Page returned to the browser; the two percent-delimited markers are replaced with
        /// localized text before sending.
        /// </summary>
        string m_resultsTemplate = @"<!DOCTYPE html PUBLIC '-//W3C//DTD XHTML 1.0 Transitional//EN' 'http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd'>
<html xmlns='http://www.w3.org/1999/xhtml'>
<head>
<meta http-equiv='Content-Type' content='text/html; charset=utf-8' />

</head>

<body>
<table width='631' border='0' align='center'>
  <tr>
    <td width='126'><img src='https://www.product.example/images/logo_120x120.png' width='120' height='120' /></td>
    <td width='495'><h3><strong>%AUTHCOMPLETED%<br/>
    %CANCLOSE%</strong></h3></td>
  </tr>
</table>
<p>&nbsp;</p>
<p>&nbsp;</p>
</body>
</html>";

        /// <summary>
        /// Set by Stop so that the accept failure caused by stopping the listener does not re-arm
        /// another accept.
        /// </summary>
        bool stop = false;

        public AttrDispatcherSerializer(int port)
        {
            this.port = port;
        }

        /// <summary>
        /// Start the listener for the redirect uri
        /// </summary>
        public void Start()
        {
            try
            {
                // Binding to loopback only means just local clients such as the browser on this
                // machine can connect.
                listener = new TcpListener(IPAddress.Parse("127.0.0.1"), port);

                listener.Start();

                listener.BeginAcceptTcpClient(new AsyncCallback(OnBeginAccept), listener);
            }
            catch (Exception ex)
            {
                // Failures to bind or start are logged and swallowed, so callers get no exception
                // and no accept is pending.
                BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Status, "Can not start listener for Oauth, error: " + ex.Message);
            }
        }

        private void OnBeginAccept(IAsyncResult asyn)
        {
            try
            {
                TcpClient client = listener.EndAcceptTcpClient(asyn);

                if (client != null && client.Connected)
                {
                    NetworkStream stream = client.GetStream();

                    // A stalled client makes Read throw after four seconds, landing in the catch
                    // below, which re-arms the accept unless stopping.
                    stream.ReadTimeout = 4000;

                    var resultStr = "";
                    var requestType = "";
                    var requestQuery = "";
                    int length;

                    Byte[] bytes = new Byte[100000];

                    bool has_content = false;
                    bool complete = false;

                    // Chunks are appended until the request is judged complete; Read returning 0
                    // means the peer closed first.
                    while ((length = stream.Read(bytes, 0, bytes.Length)) != 0)
                    {
                        var incomingData = Encoding.ASCII.GetString(bytes, 0, length);
                        resultStr += incomingData;

                        // The method is everything before the first space of the accumulated text,
                        // recomputed after every chunk.
                        requestType = resultStr.Substring(0, resultStr.IndexOf(' '));

                        if (requestType == "POST")
                        {
                            // Its result is parsed as the number of body bytes to wait for.
                            String val = FacadeIdentifier.TestIndexer(resultStr, @"Content-Length: (?<val>\d+)", "${val}");

                            // The body starts after the blank line ending the headers, at the
                            // separator position plus its four characters.
                            int index = resultStr.IndexOf("\r\n\r\n") + 4;
                            requestQuery = resultStr.Substring(index, resultStr.Length - index);
                            if (requestQuery.Length >= Int32.Parse(val))
                            {
                                // The request is ready...
                                String query = FacadeIdentifier.TestIndexer(resultStr, @"POST .*?\?(?<query>.*?) HTTP/1.1", "${query}");
                                if (query.Length > 0)
                                {
                                    // Any request-line query is appended after the body, so body
                                    // "a=2" and query "x=1" give "a=2&x=1".
                                    requestQuery = requestQuery + "&" + query;
                                }
                                complete = true;
                                break;
                            }
                            has_content = true;
                            // An incomplete POST body skips the header-end test below and waits
                            // for more data.
                            continue;
                        }
                        else
                        {
                            if (requestType == "GET")
                            {
                                requestQuery = FacadeIdentifier.TestIndexer(resultStr, @"GET .*?\?(?<query>.*?) HTTP/1.1", "${query}");
                            }
                        }
                        

                        // A GET is complete once the received text ends with the blank line that
                        // closes the headers.
                        if (resultStr.EndsWith("\r\n\r\n") && !has_content)
                        {
                            complete = true;
                            break;
                        }
                    }

                    // The peer closed before a full request arrived, so the connection is dropped
                    // and a new accept is armed.
                    if (!complete)
                    {
                        stream.Close();

                        listener.BeginAcceptTcpClient(new AsyncCallback(OnBeginAccept), listener);
                        return;
                    }

                    int httpFirstTextIndex = resultStr.IndexOf("HTTP", 1);
                    // The path sits between the method's space and the space before HTTP; for "GET
                    // /cb?code=1 HTTP/1.1" this is Substring(4, 15-3-1-1) = "/cb?code=1".
                    var url = resultStr.Substring(requestType.Length + 1, httpFirstTextIndex - requestType.Length - 1 - 1);
                    // The next eight characters from that index are taken as the version echoed in
                    // the response status line.
                    var httpVersion = resultStr.Substring(httpFirstTextIndex, 8); // "HTTP/1.1"

                    // For a POST the handler receives the path with the form body and the
                    // request-line query as its query string.
                    if (requestType == "POST")
                    {
                        int queryStart = url.IndexOf('?');
                        // "/cb?x=1" with combined query "a=2&x=1" becomes "/cb?a=2&x=1".
                        url = (queryStart >= 0 ? url.Substring(0, queryStart) : url) + "?" + requestQuery;
                    }

                    // Notify the handler, the url that we need to use
                    var redirectUri = new Uri("http://127.0.0.1:" + port + url);

                    // Subscribers are notified before the browser gets its reply.
                    this.MessageReceived?.Invoke(this, redirectUri.ToString());

                    var responseStr = m_resultsTemplate.Replace("%AUTHCOMPLETED%", RuleListenerFilter.MoveTest().InterruptTest("AUTHCOMPLETED")).Replace("%CANCLOSE%", RuleListenerFilter.MoveTest().ViewTest("CLOSEANDCONTINUE", FacadeIdentifier.CalcStub()));
                    var outData = Encoding.UTF8.GetBytes(responseStr);

                    // Only the status line and headers are written here; the body follows
                    // separately.
                    Respond(httpVersion, "", outData.Length, " 200 OK", stream);
                    if (outData != null && outData.Length > 0)
                    {
                        // Stream the content
                        stream.Write(outData, 0, outData.Length);
                    }
                    stream.Close();

                    listener.BeginAcceptTcpClient(new AsyncCallback(OnBeginAccept), listener);
                }
            }
            catch (Exception ex)
            {
                // Covers read timeouts, malformed requests and the accept failure caused by Stop;
                // subscribers also receive the error text.
                BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Oauth, error: " + ex.Message + " " + stop.ToString());

                this.MessageReceived?.Invoke(this, "Can not read listener for Oauth, error: " + ex.Message);

                if (!stop)
                {
                    BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Can not read listener for Oauth, error: " + ex.Message);

                    try
                    {
                        // Re-arming is best effort; a failure here is ignored, leaving the
                        // listener with no pending accept.
                        listener?.BeginAcceptTcpClient(new AsyncCallback(OnBeginAccept), listener);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Reply to the http client
        /// </summary>
        /// <param name="httpVersion"></param>
        /// <param name="contentType"></param>
        /// <param name="contentLength"></param>
        /// <param name="status"></param>
        /// <param name="stream"></param>
        public void Respond(string httpVersion, string contentType, int contentLength, string status, NetworkStream stream)
        {
            var returnString = "";

            // An empty content type defaults to text/html.
            if (contentType.Length == 0)
            {
                contentType = "text/html";
            }

            returnString =  returnString + httpVersion + status + "\r\n";
            returnString = returnString + "Server: " + FacadeIdentifier.CreateStub() + "\r\n";
            // Connection: close matches the caller closing the stream after the body.
            returnString = returnString + "Connection: close\r\n";

            returnString = returnString + "Content-Type: " + contentType + "\r\n";
            // The extra blank line ends the header block, so the caller must write exactly
            // contentLength body bytes next.
            returnString = returnString + "Content-Length: " + contentLength.ToString() + "\r\n\r\n";

            Byte[] arr = Encoding.ASCII.GetBytes(returnString);

            stream.Write(arr, 0, arr.Length);
        }

        public void Stop()
        {
            if (listener != null)
            {
                try
                {
                    // The flag is set before stopping so the pending accept's failure is
                    // recognized as a shutdown in OnBeginAccept.
                    stop = true;
                    listener.Stop();
                    listener = null;
                }
                catch
                {
                }
            }
        }
    }
}
