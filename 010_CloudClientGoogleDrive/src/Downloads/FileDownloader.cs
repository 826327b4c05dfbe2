/*
 * Downloads one file version over HTTP into a caller's stream, starting at a byte offset when one
 * is given. StartDownload stores the stream and offset in inherited fields. It then opens a
 * request to the version's download address, with a header built from a fixed prefix and the
 * provider's access token. Once the response is open, the inherited m_ContinueDownload copies the
 * data.
 */
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using KS;
using CloudClient.Model;

namespace Downloads
{
    internal class FileDownloader : CloudClient.Model.IHttpDownloader
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FileDownloader(CloudClient.Model.ICloudFile pFile, CloudClient.Model.FileVersion pVersion)
        {
            this.file = pFile;
            this.version = pVersion;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool StartDownload(Stream pOutputStream, long pStartingPosition)
        {
            m_OutputStream = pOutputStream;
            m_StartPoint = pStartingPosition;
            m_HTTPRequest = null;
            m_HTTPResponse = null;
            try
            {
                // The version must be a FileVersionWithUrl and the provider a
                // CloudProviderGoogleDrive. Any other type raises InvalidCastException, which the
                // general catch turns into false.
                m_HTTPRequest = (HttpWebRequest)WebRequest.Create(((FileVersions.FileVersionWithUrl)this.version).GetDownloadUrl());
                // A range is added only for a positive offset, so a start at 0 asks for the whole
                // file.
                if (m_StartPoint > 0L)
                {
                   CloudClient.Export.Utils.AddRangeToHttpRequest(m_StartPoint, m_HTTPRequest);
                }
                m_HTTPRequest.Method = AppStrings.GetString(742);
                m_HTTPRequest.KeepAlive = true;
                // Both timeouts are 160000 ms, which is 160 seconds.
                m_HTTPRequest.ReadWriteTimeout = 160000;
                m_HTTPRequest.Timeout = 160000;
                m_HTTPRequest.Headers.Add(AppStrings.GetString(752), AppStrings.GetString(782) + ((CloudClientGoogleDrive.CloudProviderGoogleDrive)this.file.CloudProvider).GetAccessToken());
                m_HTTPResponse = (HttpWebResponse)m_HTTPRequest.GetResponse();
                base.m_ContinueDownload();
            }
            catch (WebException ex)
            {
                // A WebException is converted by the provider into its API exception and thrown
                // on. Every other failure only makes the method return false.
                throw CloudClientGoogleDrive.CloudProviderGoogleDrive.ToApiException(ex);
            }
            catch
            {
                return false;
            }
            return true;
        }

        private CloudClient.Model.ICloudFile file;

        private CloudClient.Model.FileVersion version;
    }
}
