/*
 * Uploads a stream into a cloud folder as one multipart/form-data POST, to a URL built from the
 * folder id, the file name and the BaiduProvider's access token. StartUpload or SendFormDataChunk
 * opens the request, writes an opening boundary and a file-part header, then calls
 * m_ContinueUpload. m_FinishUpload later writes the closing boundary from the m_Boundary those
 * methods stored. m_ProcessResponse turns the JSON reply into a HostedCloudFile and puts it in the
 * folder's cached file list in place of any entry with the same name.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;
using System.Net;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using CloudClient.Model;
using BaiduCloud;
using CloudStorage;
using xD;


namespace Uploads
{
    class FolderHttpUploader : IHttpUploader
    {
        /// <summary>
        /// Target folder; its Id goes into the URL and its Files list is updated once the reply
        /// arrives.
        /// </summary>
        private ICloudFolder m_Folder;
        /// <summary>
        /// Set by each start method and read again in m_FinishUpload, so the closing boundary
        /// matches the one in the body.
        /// </summary>
        private string m_Boundary;

        /// <summary>
        /// Only the folder is kept here; the stream, name, size and timestamps go to the base
        /// constructor, and this class reads them back as m_Filename and m_Size.
        /// </summary>
        public FolderHttpUploader(ICloudFolder folder, Stream stream, string fileName, long size, DateTime created, DateTime modified) : base(stream, fileName, size, created, modified, "") 
        {
            m_Folder = folder;
        }


        /// <summary>
        /// Sends extra form fields before the file part, and sets no Accept, User-Agent or extra
        /// header, unlike StartUpload.
        /// </summary>
        public bool SendFormDataChunk()
        {

            // Cleared first so a failed start leaves no request or stream from an earlier attempt.
            m_HTTPRequest = null;
            m_UploadStream = null;

           
            try
            {
                // The file name is URL-encoded in the query, but not in the form field below.
                string query = StringDecryptor.Cz(2964) + HttpUtility.UrlEncode(m_Folder.Id) + StringDecryptor.Cz(3038) + HttpUtility.UrlEncode(m_Filename) + StringDecryptor.Cz(256) + (m_Folder.CloudProvider as BaiduProvider).GetAccessToken();
              

                string url = StringDecryptor.Cz(3048) + query;

                // Each field is written after its own copy of the opening boundary, in the
                // collection's key order.
                NameValueCollection formFields = new NameValueCollection
                {
                    { StringDecryptor.Cz(3136), StringDecryptor.Cz(3152)},
                    { StringDecryptor.Cz(3168), StringDecryptor.Cz(3182) },
                    { StringDecryptor.Cz(304), HttpUtility.UrlEncode(m_Folder.Id) + StringDecryptor.Cz(3038) + m_Filename},
                    { StringDecryptor.Cz(1794), (m_Folder.CloudProvider as BaiduProvider).GetAccessToken()}
                };


                string fieldTemplate = StringDecryptor.Cz(3204);
                // Built from the current tick count, so each start gets a new boundary.
                m_Boundary = StringDecryptor.Cz(3306) + DateTime.Now.Ticks.ToString(StringDecryptor.Cz(3364));
                byte[] boundaryBytes = Encoding.ASCII.GetBytes(StringDecryptor.Cz(3370) + m_Boundary + StringDecryptor.Cz(3382));

                string fileHeader = string.Format(StringDecryptor.Cz(3390), StringDecryptor.Cz(3556), m_Filename, StringDecryptor.Cz(3568));
                byte[] fileHeaderBytes = Encoding.UTF8.GetBytes(fileHeader);


                var formStream = new MemoryStream();
                foreach (string key in formFields.Keys)
                {
                    formStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                    string field = string.Format(fieldTemplate, key, formFields[key]);
                    var fieldBytes = Encoding.UTF8.GetBytes(field);
                    formStream.Write(fieldBytes, 0, fieldBytes.Length);
                }

                var uri = new Uri(url);
                ServicePointManager.FindServicePoint(uri).Expect100Continue = false;
                m_HTTPRequest = WebRequest.Create(uri) as HttpWebRequest;
                // With write buffering off, the body is streamed, and the bytes written must add
                // up to exactly ContentLength.
                m_HTTPRequest.AllowWriteStreamBuffering = false;

                m_HTTPRequest.ContentType = StringDecryptor.Cz(3620) + m_Boundary;
                m_HTTPRequest.Method = StringDecryptor.Cz(3684);
                m_HTTPRequest.KeepAlive = true;
                m_HTTPRequest.ReadWriteTimeout = 260000;
                m_HTTPRequest.Timeout = 86400000;
                // The closing boundary is counted as boundaryBytes.Length plus 2. Example: m_Size
                // 1000, boundary 40, header 100, form 300 gives 1000+40+100+40+2+300 = 1482.
                m_HTTPRequest.ContentLength = m_Size + boundaryBytes.Length + fileHeaderBytes.Length + boundaryBytes.Length + 2L + formStream.Length;

                
                m_UploadStream = m_HTTPRequest.GetRequestStream();
                m_UploadStream.Write(formStream.ToArray(),0, (int)formStream.Length);
                m_UploadStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                m_UploadStream.Write(fileHeaderBytes, 0, fileHeaderBytes.Length);
                // The request stream is open and the preamble written; from here the base class's
                // m_ContinueUpload carries on.
                m_ContinueUpload();
            }
            catch
            {             
                // Any exception gives false, including a null from the BaiduProvider cast or a
                // network failure.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same flow as SendFormDataChunk but with no form fields before the file part, so
        /// ContentLength has no formStream term.
        /// </summary>
        public override bool StartUpload()
        {

            m_HTTPRequest = null;
            m_UploadStream = null;
            
                                    

            try
            {
                string query = StringDecryptor.Cz(2964) + HttpUtility.UrlEncode(m_Folder.Id) + StringDecryptor.Cz(3038) + HttpUtility.UrlEncode(m_Filename) + StringDecryptor.Cz(256) + (m_Folder.CloudProvider as BaiduProvider).GetAccessToken();
                string url = StringDecryptor.Cz(3048) + query;
                m_Boundary = StringDecryptor.Cz(3306) + DateTime.Now.Ticks.ToString(StringDecryptor.Cz(3364));
                byte[] boundaryBytes = Encoding.ASCII.GetBytes(StringDecryptor.Cz(3370) + m_Boundary + StringDecryptor.Cz(3382));

                string fileHeader = string.Format(StringDecryptor.Cz(3390), StringDecryptor.Cz(3556), m_Filename, StringDecryptor.Cz(3696));
                byte[] fileHeaderBytes = Encoding.UTF8.GetBytes(fileHeader);

                var uri = new Uri(url);
                ServicePointManager.FindServicePoint(uri).Expect100Continue = false;

                m_HTTPRequest = WebRequest.Create(uri) as HttpWebRequest;
                m_HTTPRequest.AllowWriteStreamBuffering = false;


                // These headers are set only on this path.
                m_HTTPRequest.Accept = StringDecryptor.Cz(3748);
                m_HTTPRequest.Headers.Add(StringDecryptor.Cz(3758), StringDecryptor.Cz(3792));
                m_HTTPRequest.UserAgent = StringDecryptor.Cz(3866);
                m_HTTPRequest.ContentType = StringDecryptor.Cz(3620) + m_Boundary;
                m_HTTPRequest.Method = StringDecryptor.Cz(3684);
                m_HTTPRequest.KeepAlive = true;
                m_HTTPRequest.ReadWriteTimeout = 260000;
                // The read/write timeout is 260 seconds; the overall Timeout is 86,400,000 ms,
                // which is 24 hours.
                m_HTTPRequest.Timeout = 86400000;
                m_HTTPRequest.ContentLength = m_Size + boundaryBytes.Length + fileHeaderBytes.Length + boundaryBytes.Length + 2L;
                
                m_UploadStream = m_HTTPRequest.GetRequestStream();
                m_UploadStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                m_UploadStream.Write(fileHeaderBytes, 0, fileHeaderBytes.Length);
                m_ContinueUpload();
            }
            catch
            {

                return false;
            }
            return true;
        }
        protected override void m_FinishUpload()
        {
            // Same prefix as the opening boundary, with a different suffix; m_UploadStream must
            // still be open from a start method.
            byte[] closingBytes = Encoding.ASCII.GetBytes(StringDecryptor.Cz(3370) + m_Boundary + StringDecryptor.Cz(4014));
            m_UploadStream.Write(closingBytes, 0, closingBytes.Length);
            base.m_FinishUpload();
        }

        protected override bool m_ProcessResponse(string response)
        {
            // MaxJsonLength is raised to int.MaxValue, so large replies do not exceed the
            // serializer's default limit.
            Dictionary<string, object> values = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(response);
            // A null Files list means the folder's listing was never loaded, so there is nothing
            // to update.
            if (m_Folder.Files != null)
            {
                ICloudFile newFile = new HostedCloudFile(values, m_Folder);

                // Find, Remove and Add run under one lock so other users of the list never see it
                // without the file. Only the first entry with a matching Name is replaced.
                lock (m_Folder.Files)
                {
                    ICloudFile file = m_Folder.Files.Find(p => p.Name == newFile.Name);
                    if (file != null)
                    {
                        m_Folder.Files.Remove(file);
                    }
                    m_Folder.Files.Add(newFile);
                }
            }
            // The list was patched in place, so no folder refresh is asked for after the upload.
            RefreshFolderOnFinish = false;
            return true;
        }        
    }
}
