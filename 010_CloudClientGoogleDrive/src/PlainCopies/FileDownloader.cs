using System.IO;
using System.Net;
using CloudClient.Model;

namespace Downloads
{
    /// <summary>
    /// Download source that streams a drive file from its download URL.
    /// The part's own copy (Downloads/FileDownloader.cs) takes its method and header from hidden
    /// strings; this is the plain copy, moved here from the program's filler (001
    /// Renci/Common/ConfigurationRule.cs) onto the shared model's and the part's names.
    /// </summary>
    class FileDownloader : IHttpDownloader
    {
        private ICloudFile file;
        private FileVersion version;

        public FileDownloader(ICloudFile file, FileVersion version)
        {
            this.file = file;
            this.version = version;
        }

        public override bool StartDownload(Stream stream, long startPoint)
        {
            this.m_OutputStream = stream;
            this.m_StartPoint = startPoint;
            this.m_HTTPRequest = null;
            this.m_HTTPResponse = null;
            try
            {
                this.m_HTTPRequest = (HttpWebRequest)HttpWebRequest.Create(((FileVersions.FileVersionWithUrl)this.version).GetDownloadUrl());
                // A positive offset resumes the download partway through instead of starting at
                // byte 0.
                if (this.m_StartPoint > 0)
                {
                    CloudClient.Export.Utils.AddRangeToHttpRequest(this.m_StartPoint, this.m_HTTPRequest);
                }
                this.m_HTTPRequest.Method = "GET";
                this.m_HTTPRequest.KeepAlive = true;
                this.m_HTTPRequest.ReadWriteTimeout = 160000;
                this.m_HTTPRequest.Timeout = 160000;
                this.m_HTTPRequest.Headers.Add("Authorization", "Bearer " + (file.CloudProvider as CloudClientGoogleDrive.CloudProviderGoogleDrive).GetAccessToken());
                this.m_HTTPResponse = (HttpWebResponse)this.m_HTTPRequest.GetResponse();
                this.m_ContinueDownload();
            }
            catch (WebException ex)
            {
                // Web errors are rethrown as converted exceptions so the caller sees the server's
                // message; any other failure just returns false.
                throw CloudClientGoogleDrive.CloudProviderGoogleDrive.ToApiException(ex);
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
