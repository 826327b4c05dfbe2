/*
 * Wraps one cloud file as a downloader. StartDownload asks the file for its download URL and
 * passes the stream, the expected size, that URL, an empty header set and the file's Size to
 * base._startDownload; any exception becomes false.
 */
using System.Collections.Generic;
using CloudClient.Export;
using CloudClient.Model;

namespace App.Downloading
{
    class HttpFileDownloader : IHttpDownloader
    {
        ICloudFile file;

        public HttpFileDownloader(ICloudFile file)
        {

            this.file = file;
        }

        public override bool StartDownload(System.IO.Stream s, long sz)
        {
            try
            {
                var url = file.GetDownloadUrl();
               
                var dictHeaders = new Dictionary<string, string>();
                
                base._startDownload(s, sz, url, dictHeaders, file.Size);
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
