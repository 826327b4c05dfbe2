namespace Downloads
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using CloudClient.Model;
    using CloudClientOneDrive;

    /// <summary>
    /// Downloads a file's content, or one of its earlier versions. The part's own copy of this class
    /// (Downloads/DownloadFile.cs.cs) builds its request from hidden strings; this is the plain copy,
    /// moved here from the program's filler (001 Renci/Schemes/InitializerObserverSchema.cs) onto the
    /// shared model's and the part's names.
    /// </summary>
    class FileDownloader : IHttpDownloader
    {
        private ICloudFile ownerFile;
        private string versionId;

        public FileDownloader(ICloudFile file, string version = null) : base()
        {
            ownerFile = file;
            versionId = version;
        }

        /// <summary>
        /// Downloads the item's content from the given offset. When a version id was supplied, it
        /// downloads that earlier version instead.
        /// </summary>
        public override bool StartDownload(Stream stream, long startPoint)
        {
            try
            {                
                string resourcePath = (ownerFile as OneDriveItems.OneDriveFile).GetResourcePath();

                if (!string.IsNullOrEmpty(versionId))
                {                                
                    resourcePath = resourcePath + "/versions/" + versionId;
                }

                string url = (ownerFile.CloudProvider as CloudProviderOneDrive).RootUri + resourcePath + "/content";

                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + (ownerFile.CloudProvider as CloudProviderOneDrive).GetToken());

                _startDownload(stream, startPoint, url, headers, ownerFile.Size);
            }
            catch (System.Net.WebException ep)
            {
                // A 416 means the offset is past the end of the content, so the download starts
                // again from byte 0. Because the retry is made with an offset of 0, it cannot
                // happen twice.
                if (ep.Message.Contains("416") && startPoint > 0)
                {
                    return StartDownload(stream, 0);
                }

                throw;
            }

            return true;
        }
    }
}
