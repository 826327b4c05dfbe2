/*
 * Streams a file to the folder's cloud provider as a multipart form POST. A start method opens the
 * request, writes the opening boundary and file part header, then hands off to the base class to
 * continue the upload. m_FinishUpload writes the closing delimiter, and m_ProcessResponse turns
 * the JSON reply into a file entry in the folder. StartUploadWithFields puts extra form fields
 * before the file part; StartUpload sends only the file part, with extra request headers. A start
 * method must run first, because it sets m_Boundary and m_UploadStream, which the finish step
 * reuses.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using CloudClient.Baidu;
using CloudClient.Model;

namespace CloudClient.Baidu
{
    internal class BaiduUploader : IHttpUploader
    {
        /// <summary>
        /// Target folder: its Id goes into the URL and form, its provider is cast to
        /// CloudProviderBaidu for the access token, and it receives the new file entry.
        /// </summary>
        private ICloudFolder m_Folder;

        /// <summary>
        /// Set by each start call and reused by m_FinishUpload, so the closing delimiter matches
        /// the opening ones of the same request.
        /// </summary>
        private string m_Boundary;

        public BaiduUploader(ICloudFolder folder, Stream stream, string filename, long size, DateTime created, DateTime modified)
            : base(stream, filename, size, created, modified, "")
        {
            RuntimeInit.Default.Run();
            m_Folder = folder;
        }

        public bool StartUploadWithFields()
        {
            // Cleared before the try so that nothing from an earlier request is reused.
            m_HTTPRequest = null;
            m_UploadStream = null;
            try
            {
                // Folder Id and file name are URL-encoded here; a provider that is not
                // CloudProviderBaidu throws InvalidCastException, which the catch turns into
                // false.
                string path = StringTable.Default.Get(2544) + HttpUtility.UrlEncode(m_Folder.Id) + StringTable.Default.Get(2618) + HttpUtility.UrlEncode(m_Filename) + StringTable.Default.Get(126) + ((CloudProviderBaidu)m_Folder.CloudProvider).AccessToken;
                string url = StringTable.Default.Get(2628) + path;
                NameValueCollection fields = new NameValueCollection();
                fields.Add(StringTable.Default.Get(2716), StringTable.Default.Get(2732));
                fields.Add(StringTable.Default.Get(2748), StringTable.Default.Get(2762));
                // Only the folder Id is URL-encoded in this field value; the file name is inserted
                // as is.
                fields.Add(StringTable.Default.Get(174), HttpUtility.UrlEncode(m_Folder.Id) + StringTable.Default.Get(2618) + m_Filename);
                fields.Add(StringTable.Default.Get(1566), ((CloudProviderBaidu)m_Folder.CloudProvider).AccessToken);
                string fieldTemplate = StringTable.Default.Get(2784);
                // The boundary comes from the current DateTime ticks, so each call gets a new one.
                m_Boundary = StringTable.Default.Get(2886) + DateTime.Now.Ticks.ToString(StringTable.Default.Get(2944));
                byte[] boundaryBytes = System.Text.Encoding.ASCII.GetBytes(StringTable.Default.Get(2950) + m_Boundary + StringTable.Default.Get(2962));
                string fileHeaderTemplate = StringTable.Default.Get(2970);
                string fileHeader = string.Format(fileHeaderTemplate, StringTable.Default.Get(3136), m_Filename, StringTable.Default.Get(3148));
                byte[] fileHeaderBytes = System.Text.Encoding.UTF8.GetBytes(fileHeader);
                MemoryStream fieldStream = new MemoryStream();
                // Each field is written after its own boundary line into memory first, so its
                // total byte count is known before ContentLength is set.
                foreach (string key in fields.Keys)
                {
                    fieldStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                    string field = string.Format(fieldTemplate, key, fields[key]);
                    byte[] fieldBytes = System.Text.Encoding.UTF8.GetBytes(field);
                    fieldStream.Write(fieldBytes, 0, fieldBytes.Length);
                }

                Uri uri = new Uri(url);
                System.Net.ServicePoint servicePoint = System.Net.ServicePointManager.FindServicePoint(uri);
                // Disables Expect: 100-continue, so the body is sent without waiting for an
                // interim server reply.
                servicePoint.Expect100Continue = false;
                m_HTTPRequest = (HttpWebRequest)WebRequest.Create(uri);
                // With write buffering off, ContentLength must be set before GetRequestStream and
                // must equal the bytes actually written.
                m_HTTPRequest.AllowWriteStreamBuffering = false;
                m_HTTPRequest.ContentType = StringTable.Default.Get(3200) + m_Boundary;
                m_HTTPRequest.Method = StringTable.Default.Get(3264);
                m_HTTPRequest.KeepAlive = false;
                // Values are in milliseconds: 260 seconds per read or write, 24 hours for the
                // whole request.
                m_HTTPRequest.ReadWriteTimeout = 260000;
                m_HTTPRequest.Timeout = 86400000;
                // Counts the file, the opening boundary, the part header, the closing delimiter
                // (counted as one more boundary line plus 2 bytes), and the fields. Example: size
                // 1000, boundary 40, header 120, fields 300 gives 1000+40+120+40+2+300 = 1502.
                m_HTTPRequest.ContentLength = m_Size + boundaryBytes.Length + fileHeaderBytes.Length + boundaryBytes.Length + 2L + fieldStream.Length;
                m_UploadStream = m_HTTPRequest.GetRequestStream();

                //send a first boundary
                m_UploadStream.Write(fieldStream.ToArray(), 0, (int)fieldStream.Length);

                // The file part opens with its own boundary after all the fields.
                m_UploadStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                m_UploadStream.Write(fileHeaderBytes, 0, fileHeaderBytes.Length);

                // The open request stream is left to the base class, which continues the upload.
                base.m_ContinueUpload();
            }
            catch
            {
                // Any exception, including a cast or network failure, is reported as false.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same as StartUploadWithFields, but with no form fields, a different third header
        /// argument, and Accept, an extra header and UserAgent set.
        /// </summary>
        public override bool StartUpload()
        {
            m_HTTPRequest = null;
            m_UploadStream = null;
            try
            {
                string path = StringTable.Default.Get(2544) + HttpUtility.UrlEncode(m_Folder.Id) + StringTable.Default.Get(2618) + HttpUtility.UrlEncode(m_Filename) + StringTable.Default.Get(126) + ((CloudProviderBaidu)m_Folder.CloudProvider).AccessToken;
                string url = StringTable.Default.Get(2628) + path;
                m_Boundary = StringTable.Default.Get(2886) + DateTime.Now.Ticks.ToString(StringTable.Default.Get(2944));

                byte[] boundaryBytes = System.Text.Encoding.ASCII.GetBytes(StringTable.Default.Get(2950) + m_Boundary + StringTable.Default.Get(2962));
                string fileHeaderTemplate = StringTable.Default.Get(2970);
                string fileHeader = string.Format(fileHeaderTemplate, StringTable.Default.Get(3136), m_Filename, StringTable.Default.Get(3276));
                byte[] fileHeaderBytes = System.Text.Encoding.UTF8.GetBytes(fileHeader);

                Uri uri = new Uri(url);
                System.Net.ServicePoint servicePoint = System.Net.ServicePointManager.FindServicePoint(uri);
                servicePoint.Expect100Continue = false;
                m_HTTPRequest = (HttpWebRequest)WebRequest.Create(uri);
                m_HTTPRequest.AllowWriteStreamBuffering = false;
                m_HTTPRequest.Accept = StringTable.Default.Get(3328);
                m_HTTPRequest.Headers.Add(StringTable.Default.Get(3338), StringTable.Default.Get(3372));
                m_HTTPRequest.UserAgent = StringTable.Default.Get(3446);
                m_HTTPRequest.ContentType = StringTable.Default.Get(3200) + m_Boundary;
                m_HTTPRequest.Method = StringTable.Default.Get(3264);
                m_HTTPRequest.KeepAlive = false;
                m_HTTPRequest.ReadWriteTimeout = 260000;
                m_HTTPRequest.Timeout = 86400000;
                // Same length sum as with fields, minus the field bytes.
                m_HTTPRequest.ContentLength = m_Size + boundaryBytes.Length + fileHeaderBytes.Length + boundaryBytes.Length + 2L;

                m_UploadStream = m_HTTPRequest.GetRequestStream();
                //send start boundary
                m_UploadStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                m_UploadStream.Write(fileHeaderBytes, 0, fileHeaderBytes.Length);
                base.m_ContinueUpload();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Closes the multipart body before the base class finishes; needs m_Boundary and
        /// m_UploadStream from a successful start call.
        /// </summary>
        protected override void m_FinishUpload()
        {
            byte[] endBoundary = System.Text.Encoding.ASCII.GetBytes(StringTable.Default.Get(2950) + m_Boundary + StringTable.Default.Get(3594));
            m_UploadStream.Write(endBoundary, 0, endBoundary.Length);
            base.m_FinishUpload();
        }

        /// <summary>
        /// Expects a JSON object; a reply that fails to deserialize throws here rather than
        /// returning false.
        /// </summary>
        protected override bool m_ProcessResponse(string response)
        {
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            Dictionary<string, object> values = serializer.Deserialize<Dictionary<string, object>>(response);

            CloudBaiduFile file = new CloudBaiduFile(values, m_Folder);
            m_Folder.Files.Add(file);
            // The new entry is added directly, so the folder is not marked for a refresh after the
            // upload.
            RefreshFolderOnFinish = false;

            return true;
        }
    }
}
