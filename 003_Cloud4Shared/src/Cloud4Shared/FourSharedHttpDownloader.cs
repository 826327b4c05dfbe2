/*
 * Downloads a cloud file over HTTP. StartDownload gets the file's download URL, signs it with the
 * owning provider's access token and secret, and opens the request, adding a range when resuming.
 * It then hands off to m_ContinueDownload.
 */
using CloudClient.Export;
using CloudClient.Model;
using Model;
using System;
using System.IO;
using System.Net;
namespace Cloud4Shared
{
    /// <summary>
    /// The file's CloudProvider must be a CloudProvider4Shared, or the casts in StartDownload throw
    /// and the generic catch returns false.
    /// </summary>
    class FourSharedHttpDownloader : IHttpDownloader
    {
        private ICloudFile m_File;
        public FourSharedHttpDownloader(ICloudFile d)
        {
            RuntimeGuard.Current.EnsureInitialized();
            m_File = d;
        }

        public override bool StartDownload(System.IO.Stream d, long o)
        {
            // Offset and stream are stored before the request, and the request and response fields
            // are reset so a failed attempt leaves none from earlier.
            m_StartPoint = o;
            m_OutputStream = d;
            m_HTTPRequest = null;
            m_HTTPResponse = null;
            try
            {
                string a = m_File.GetDownloadUrl();
                // The header is built from the same URL and table entry later used as request
                // method, keeping signature and request consistent.
                string b = FourSharedAuth.BuildAuthorizationHeader(((CloudClientCloud4Shared.CloudProvider4Shared)((ICloudItem)m_File).CloudProvider).GetAccessToken(), ((CloudClientCloud4Shared.CloudProvider4Shared)((ICloudItem)m_File).CloudProvider).GetAccessTokenSecret(), a, StringTable.Default.Get(0));
                m_HTTPRequest = (System.Net.HttpWebRequest)WebRequest.Create(a);
                // Zero means a fresh download; a positive offset such as 1024 is passed to
                // AddRangeToHttpRequest to resume partway.
                if (o > 0)
                {
                    Utils.AddRangeToHttpRequest(o, m_HTTPRequest);
                }
                m_HTTPRequest.Method = StringTable.Default.Get(0);
                m_HTTPRequest.KeepAlive = false;
                // Both timeouts are 160 * 1000 ms, that is 160 seconds.
                m_HTTPRequest.ReadWriteTimeout = 160 * 1000;
                m_HTTPRequest.Timeout = 160 * 1000;
                m_HTTPRequest.Accept = StringTable.Default.Get(10);
                m_HTTPRequest.Headers.Add(StringTable.Default.Get(46), b);
                m_HTTPResponse = (System.Net.HttpWebResponse)m_HTTPRequest.GetResponse();
                m_ContinueDownload();
            }
            catch (WebException e)
            {
                // An error response body is printed to the console, then the download reports
                // false.
                if (e.Response != null)
                {
                    string strResp = new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
                    Console.WriteLine(strResp);
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
