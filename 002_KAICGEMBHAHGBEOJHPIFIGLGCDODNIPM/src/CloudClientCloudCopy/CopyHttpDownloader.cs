/*
 * Downloads one cloud file over HTTP: StartDownload builds a URL from a fixed prefix plus the
 * file's Id, signs it with an OAuth header from the CloudProviderCopy tokens, and adds a range
 * when resuming. It then hands the open response to m_ContinueDownload. Request, response, stream
 * and start point sit in fields inherited from IHttpDownloader and shared with that continuation.
 */
namespace CloudClientCloudCopy
{
    using System;
    using System.IO;
    using System.Net;
    using CloudClient.Export;
    using CloudClient.Model;

    class CopyHttpDownloader : IHttpDownloader
    {
        /// <summary>
        /// If its CloudProvider is not a CloudProviderCopy, the cast yields null, the token call
        /// throws, and StartDownload returns false.
        /// </summary>
        ICloudFile m_CloudFile;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CopyHttpDownloader(ICloudFile cloudFile)
        {
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.HBHGGJJFLGPBFPDLEBOHGDPILGNMOGMKAMPN();
            m_CloudFile = cloudFile;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override bool StartDownload(Stream outputStream, long startPoint)
        {
            // Set the start position in download stream
            m_StartPoint = startPoint;
            // What stream to save the download to
            m_OutputStream = outputStream;
            // Prepaire the request
            m_HTTPRequest = null;
            // Cleared first so a failed attempt keeps no stale request or response from an earlier
            // call.
            m_HTTPResponse = null;
            try
            {
                string url = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0) + m_CloudFile.Id;

                // The signature covers this exact URL and the method string assigned below, so
                // both must stay in step.
                string authorization = OAuthSigner.GetAuthorizationHeader((m_CloudFile.CloudProvider as CloudProviderCopy).GetAccessToken(), (m_CloudFile.CloudProvider as CloudProviderCopy).GetAccessTokenSecret(), url, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(66));

                // Instantiate http request
                m_HTTPRequest = (HttpWebRequest)WebRequest.Create(url);

                // Add range header if needed
                if (startPoint > 0)
                {
                    // Only a positive start point adds a range, so 0 fetches the whole file and
                    // 1024 resumes after the first 1024 bytes.
                    Utils.AddRangeToHttpRequest(startPoint, m_HTTPRequest);
                }

                // Settings for the http request.
                m_HTTPRequest.Method = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(66);
                m_HTTPRequest.KeepAlive = false;
                m_HTTPRequest.ReadWriteTimeout = 160000;
                // Both are in milliseconds, giving 160 seconds.
                m_HTTPRequest.Timeout = 160000;

                m_HTTPRequest.Headers.Add(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(76), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(106));
                m_HTTPRequest.Accept = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(112);
                m_HTTPRequest.Headers.Add(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(148), authorization);

                // Fetch the response
                m_HTTPResponse = (HttpWebResponse)m_HTTPRequest.GetResponse();

                // An error status makes GetResponse throw a WebException, so this runs only after
                // a successful response.
                m_ContinueDownload();
            }
            catch (WebException wex)
            {
                // Failures without a response, such as timeouts, skip the body dump.
                if (wex.Response != null)
                {
                    var errorBody = new StreamReader(wex.Response.GetResponseStream()).ReadToEnd();
                    System.Console.WriteLine(errorBody);
                }
                return false;
            }
            catch (Exception e)
            {
                return false;
            }

            return true;
        }
    }
}
