/*
 * Downloads a cloud file's content with an HTTP GET, resuming from a byte offset when one is
 * given. On a WebException whose message contains "404", the provider session is renewed and the
 * request is repeated, up to three attempts. Any other WebException is rethrown.
 */
using CloudClient.Export;
using CloudClient.Model;
using CloudNaver;
using System;
using System.Linq;

using System.Web;
using System.Net;
using System.IO;

namespace NaverDownloads
{
    class NaverFileDownloader : IHttpDownloader
    {
        ICloudFile mOwnerFile;
        public NaverFileDownloader(ICloudFile file)
        {
            mOwnerFile = file;
        }

        public override bool StartDownload(Stream fileStream, long startPoint)
        {
            bool bRetDownload = false;
            int tryTime = 0;
            do
            {
                // The base-class request state is reset on each attempt so a retry starts clean.
                m_StartPoint = startPoint;
                m_OutputStream = fileStream;
                m_HTTPRequest = null;
                m_HTTPResponse = null;

                try
                {
                    // The URL uses Id without its leading slash plus the provider's user id;
                    // session cookies are added next.
                    m_HTTPRequest = (HttpWebRequest)WebRequest.Create("https://api.cloud.naver.com/v1/storages/STORAGE_ID_PLACEHOLDER/" + mOwnerFile.Id.Substring(1) + "?userid=" + ((CloudProviderNaver)mOwnerFile.CloudProvider).GetUserId() + "&signature=" + HttpUtility.UrlEncode("SIGNATURE_PLACEHOLDER"));
                    ((CloudProviderNaver)mOwnerFile.CloudProvider).AddSessionCookies(m_HTTPRequest);

                    // A positive startPoint resumes a partial download through a range request.
                    if (startPoint > 0)
                        Utils.AddRangeToHttpRequest(startPoint, m_HTTPRequest);

                    m_HTTPRequest.Method = "GET";
                    m_HTTPRequest.KeepAlive = true;
                    // 160000 ms gives each read and the response 160 seconds.
                    m_HTTPRequest.ReadWriteTimeout = 160000;
                    m_HTTPRequest.Timeout = 160000;

                    m_HTTPResponse = (HttpWebResponse)m_HTTPRequest.GetResponse();
                    m_ContinueDownload();
                    bRetDownload = true;
                }
                catch (WebException exp)
                {
                    // The 404 is detected from the message text; after three such failures the
                    // method returns false.
                    if (exp.Message.Contains("404"))
                    {
                        tryTime += 1;
                        bRetDownload = false;
                        ((CloudProviderNaver)mOwnerFile.CloudProvider).RenewSession();
                    }
                    else
                    {
                        throw;
                    }
                }
            } while (bRetDownload == false && tryTime < 3);
            return bRetDownload;
        }
    }
}
