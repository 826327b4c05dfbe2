/*
 * Opens an HTTP GET on a Drive file's download URL, authorised with a bearer token and optionally
 * resumed from a byte offset. It stores the stream, offset, request and response in base-class
 * fields, then passes control to the base class to copy the body. Any exception during setup makes
 * StartDownload return false.
 */
using System.Net;
using System.IO;
using CloudClient.Model;
using CloudClient.Export;
using CloudClientGoogleDrive;
using GoogleDriveFiles;

namespace Downloads
{
    class HttpFileDownloader : IHttpDownloader
    {
        ICloudFile m_file;

        public HttpFileDownloader(ICloudFile file)
        {
            this.m_file = file;
        }
        public override bool StartDownload(Stream stream, long start)
        {
            this.m_OutputStream = stream;
            this.m_StartPoint = start; // save current position
            this.m_HTTPRequest = null;
            this.m_HTTPResponse = null;

            try
            {
                // The cast only succeeds for GoogleDriveFile instances; any other ICloudFile
                // throws, and the catch turns that into false.
                m_HTTPRequest = (HttpWebRequest)WebRequest.Create(((GoogleDriveFile)this.m_file).GetDownloadBaseUrl());

                // A Range header is added only when resuming. A start of 0 fetches the whole file.
                if (m_StartPoint > 0)
                {
                    Utils.AddRangeToHttpRequest(m_StartPoint, m_HTTPRequest);
                    
                }

                m_HTTPRequest.Method = "GET";

                m_HTTPRequest.KeepAlive = false;
                m_HTTPRequest.ReadWriteTimeout = 160000;
                m_HTTPRequest.Timeout = 160000;

                // If the provider is not a CloudProviderGoogleDrive, the as-cast yields null. The
                // resulting NullReferenceException also ends in false.
                m_HTTPRequest.Headers.Add("Authorization", "Bearer " + (this.m_file.CloudProvider as CloudProviderGoogleDrive).GetAccessToken());
                m_HTTPResponse = (HttpWebResponse)m_HTTPRequest.GetResponse();



                // This runs only after GetResponse has returned, so the base transfer always has a
                // live response to read from.
                base.m_ContinueDownload();
                return true;



            }
            catch
            {
                return false;
            }
        }
    }
}
