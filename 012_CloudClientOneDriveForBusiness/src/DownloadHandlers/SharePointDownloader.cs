/*
 * Downloads a OneDrive for Business file's content, or a thumbnail's content when a thumbnail path
 * segment is given. It builds the URL from the provider's RouteBase and the item's resource path
 * and passes it, with a bearer token header and the file size, to the base class's _startDownload.
 */
using CloudClient.Export;
using CloudClient.Model;
using OneDriveBusiness.Items;
using System.IO;

namespace DownloadHandlers
{
    /// <summary>
    /// All OneDrive logic based on http://dev.onedrive.com/
    /// </summary>
    internal class SharePointDownloader : IHttpDownloader
    {
        private ICloudFile m_file;
        private string m_PathToTheThumb;

        public SharePointDownloader(ICloudFile _file, string thumbSize = null)
        {
            m_file = _file;
            this.m_PathToTheThumb = thumbSize;
        }

        /// <summary>
        /// start is the byte offset to resume from and is passed straight through. Any exception,
        /// including a file or provider that is not of the OneDrive for Business types, yields
        /// false.
        /// </summary>
        public override bool StartDownload(Stream stream, long start)
        {
            try
            {
                string itemPath = ((m_file as OneDriveFile).GetResourcePath());
                if (!string.IsNullOrEmpty(m_PathToTheThumb))
                {
                    // With a thumbnail segment t, the URL becomes RouteBase + resource path +
                    // /t/content.
                    itemPath = itemPath + "/" + m_PathToTheThumb;
                }
                itemPath = itemPath + "/content";
                string url = (m_file.CloudProvider as CloudClientOneDriveForBusiness.CloudProviderOneDriveForBusiness).RouteBase + itemPath;

                var additional_headers = new System.Collections.Generic.Dictionary<string, string>();
                additional_headers.Add("Authorization", "Bearer " + (this.m_file.CloudProvider as CloudClientOneDriveForBusiness.CloudProviderOneDriveForBusiness).GetAccessToken());

                _startDownload(stream, start, url, additional_headers, m_file.Size);
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
