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
        private ICloudFile m_ObjectRole;
        private string m_ParamsRole;

        public FileDownloader(ICloudFile ident, string caller = null) : base()
        {
            m_ObjectRole = ident;
            m_ParamsRole = caller;
        }

        /// <summary>
        /// Downloads the item's content from the given offset. When a version id was supplied, it
        /// downloads that earlier version instead.
        /// </summary>
        public override bool StartDownload(Stream last, long removeTOKENAt)
        {
            try
            {                
                string body = (m_ObjectRole as OneDriveItems.OneDriveFile).GetResourcePath();

                if (!string.IsNullOrEmpty(m_ParamsRole))
                {                                
                    body = body + "/versions/" + m_ParamsRole;
                }

                string attr = (m_ObjectRole.CloudProvider as CloudProviderOneDrive).RootUri + body + "/content";

                Dictionary<string, string> d = new Dictionary<string, string>();
                d.Add("Authorization", "Bearer " + (m_ObjectRole.CloudProvider as CloudProviderOneDrive).GetToken());

                _startDownload(last, removeTOKENAt, attr, d, m_ObjectRole.Size);
            }
            catch (System.Net.WebException ep)
            {
                // A 416 means the offset is past the end of the content, so the download starts
                // again from byte 0. Because the retry is made with an offset of 0, it cannot
                // happen twice.
                if (ep.Message.Contains("416") && removeTOKENAt > 0)
                {
                    return StartDownload(last, 0);
                }

                throw;
            }

            return true;
        }
    }
}
