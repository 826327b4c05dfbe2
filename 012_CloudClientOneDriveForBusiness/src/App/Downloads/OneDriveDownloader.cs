/*
 * Downloads a OneDrive for Business file's content by sending an authenticated GET to the
 * provider's API and passing the open response to the base class through m_ContinueDownload. When
 * a version id is supplied, it fetches that version's content instead. A nonzero offset adds a
 * Range header so an interrupted download can resume.
 */
using CloudClient.Export;
using CloudClient.Model;
using OneDriveForBusiness.Items;

using System.IO;
using System.Net;
using CloudClientOneDriveForBusiness;
using System.Web;

namespace App.Downloads
{
    class OneDriveDownloader : IHttpDownloader
    {

        private ICloudFile m_File;
        private string m_ExtraQuery;
        public OneDriveDownloader(ICloudFile file, string extraQuery = null) { this.m_File = file; this.m_ExtraQuery = extraQuery; }
        public override bool StartDownload(Stream stream, long offset)
        {
            // The offset and output stream are stored, and the previous request and response
            // cleared, before anything can fail, so the copy started by m_ContinueDownload works
            // on this attempt only.
            m_StartPoint = offset;
            m_OutputStream = stream;
            m_HTTPRequest = null;
            m_HTTPResponse = null;
            try
            {
                
                
                string res = (m_File as OneDriveFile).GetApiPath();
                // The extra query is a version id (GetVersionDownloader), which addresses that version.
                if (!string.IsNullOrEmpty(m_ExtraQuery)) { res += "/versions/" + m_ExtraQuery; }
                

                m_HTTPRequest = (HttpWebRequest)WebRequest.Create((m_File.CloudProvider as CloudProviderOneDriveForBusiness).mr + res + "/content");



                m_HTTPRequest.Headers.Add("Authorization", "Bearer " + (m_File.CloudProvider as CloudProviderOneDriveForBusiness).GN());

                if (offset > 0)
                {
                    Utils.AddRangeToHttpRequest(offset, m_HTTPRequest);
                }

                m_HTTPRequest.Method = "GET";
                m_HTTPRequest.KeepAlive = true;
                m_HTTPRequest.ReadWriteTimeout = 160000;
                m_HTTPRequest.Timeout = 160000;

                m_HTTPResponse = (HttpWebResponse)m_HTTPRequest.GetResponse();
                m_ContinueDownload();
            }
            catch 
            {
                return false;
            }
            return true;
        }
    }
}
