/*
 * Streams one file's content from the service over one signed HTTP GET, optionally resuming from a
 * byte offset. StartDownload records the output stream and offset in the base class's fields and
 * builds the request with the WebApi-Token header. It stores the request and response in
 * m_HTTPRequest and m_HTTPResponse, then hands over to m_ContinueDownload.
 */
using System;
using System.IO;
using System.Web;
using System.Net;
using AirExplorer;
using System.Threading;
using CloudClient.Model;
using CloudClient.View;
using CloudClient.ViewModel;
using CloudClient.Export;
using CloudClientCloud4Shared;
using OAuthSigning;
using System.IO.Compression;

namespace HttpDownloads
{
    class HttpFileDownloader : IHttpDownloader
    {
        /// <summary>
        /// The file whose id and provider credentials are used to build the request.
        /// </summary>
        ICloudFile file;

        public HttpFileDownloader(ICloudFile file)
        {
            this.file = file;
        }
        public override bool StartDownload(Stream outputStream, long startPoint)
        {
            m_StartPoint = startPoint;
            m_OutputStream = outputStream;
            // Both fields are cleared first, so a new call does not leave the previous attempt's
            // request or response in place.
            m_HTTPRequest = null;
            m_HTTPResponse = null;

            try
            {
                string requestUri = "https://webdav.4shared.com/" + file.Id + "?dl=true";
                // For another provider type, the as casts give null, which throws here and ends in
                // the false branch.
                string webApiToken = OAuthSigner.BuildSignedQueryLocked(((file.CloudProvider as CloudProvider4Shared)).Username,
                    ((file.CloudProvider as CloudProvider4Shared)).Password, requestUri, "GET");

                m_HTTPRequest = (HttpWebRequest)WebRequest.Create(requestUri);

                // A range is added only when resuming, so a startPoint of 0 fetches the whole
                // file. The range is not part of the signed URL.
                if (startPoint > 0)
                {
                    Utils.AddRangeToHttpRequest(startPoint, m_HTTPRequest);
                }
                m_HTTPRequest.Method = "GET";
                m_HTTPRequest.KeepAlive = true;
                // Both timeouts are 160000 ms, that is 160 seconds.
                m_HTTPRequest.ReadWriteTimeout = 160000;
                m_HTTPRequest.Timeout = 160000;

                m_HTTPRequest.Headers.Add("WebApi-Token", webApiToken);

                m_HTTPResponse = (HttpWebResponse)m_HTTPRequest.GetResponse();

                m_ContinueDownload();
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    Console.WriteLine(new StreamReader(ex.Response.GetResponseStream()).ReadToEnd());
                }
                // Any failure returns false; only WebException replies that carry a body are
                // printed.
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }
    }
}
