/*
 * Uploads a stream into a cloud folder as one multipart HTTP request, either creating a new file
 * or replacing an existing file with the same name. StartUpload looks up that name, picks the URL
 * and method, signs them with an OAuth header, opens a chunked request stream and writes the form
 * fields and file-part header before handing off to the inherited m_ContinueUpload. m_FinishUpload
 * writes the closing boundary, and m_ProcessResponse parses the JSON reply and updates the folder.
 * StartUpload must run first, because the boundary, stream and existing-file choice it stores are
 * read by the later methods.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using CloudClient.Model;
using System.Collections.Specialized;
using System.Web;
using System.IO;
using System.Web.Script.Serialization;
namespace CloudClientCloud4Shared
{
    class Uploader4Shared : IHttpUploader
    {
        ICloudFolder m_Folder;
        /// <summary>
        /// Generated once per StartUpload call and reused by m_FinishUpload, so the closing
        /// delimiter matches the opening ones.
        /// </summary>
        string m_Boundary;
        string m_UploadGuid;
        /// <summary>
        /// Null when creating a new file; otherwise it decides the URL, method, form fields and how
        /// the response is handled.
        /// </summary>
        ICloudFile m_ExistingFile;
        /// <summary>
        /// Only the target folder is kept here; the stream, name, size and timestamps go to the
        /// base uploader with an empty final argument.
        /// </summary>
        public Uploader4Shared(ICloudFolder folder, Stream stream, string filename, long size, DateTime created, DateTime modified) : base(stream, filename, size, created, modified, "")
        {
            m_Folder = folder;
        }
        public override bool StartUpload()
        {
            // Cleared first so that a failed start cannot leave a request or stream from an
            // earlier attempt in place.
            m_HTTPRequest = null;
            m_UploadStream = null;
            try
            {
                string method = StringTable.Get(1006);
                string url = StringTable.Get(2098) + CloudClientCloud4Shared.CloudProvider4Shared.RequestSuffix;
                m_ExistingFile = m_Folder.GetFileByName(m_Filename);
                if (m_ExistingFile != null)
                {
                    url = StringTable.Get(206) + m_ExistingFile.Id + StringTable.Get(276) + CloudClientCloud4Shared.CloudProvider4Shared.RequestSuffix;
                    method = StringTable.Get(320);
                }
                // The signature covers the final url and method, so this must come after the
                // replace branch may have changed both.
                string authHeader = OAuthHelper.GetAuthorizationHeader((((CloudClient.Model.ICloudItem)m_Folder).CloudProvider as CloudClientCloud4Shared.CloudProvider4Shared).GetAccessToken(), (((CloudClient.Model.ICloudItem)m_Folder).CloudProvider as CloudClientCloud4Shared.CloudProvider4Shared).GetAccessTokenSecret(), url, method);
                NameValueCollection formFields = new NameValueCollection();
                // Only a new file sends the folder id; a replacement names its target through the
                // file id in the URL.
                if (m_ExistingFile == null)
                {
                    formFields.Add(StringTable.Get(2206), HttpUtility.UrlEncode(((CloudClient.Model.ICloudItem)m_Folder).Id));
                }
                // The tick count makes the boundary differ between calls.
                m_Boundary = StringTable.Get(2226) + DateTime.Now.Ticks.ToString(StringTable.Get(2284));
                byte[] boundaryBytes = Encoding.ASCII.GetBytes(StringTable.Get(2290) + m_Boundary + StringTable.Get(2302));
                m_HTTPRequest = WebRequest.Create(url) as HttpWebRequest;
                // Chunked sending without write buffering streams the body, so its length need not
                // be known in advance.
                m_HTTPRequest.SendChunked = true;
                m_HTTPRequest.AllowWriteStreamBuffering = false;
                m_HTTPRequest.ContentType = StringTable.Get(2310) + m_Boundary;
                m_HTTPRequest.Accept = StringTable.Get(10);
                m_HTTPRequest.Headers.Add(StringTable.Get(46), authHeader);
                m_HTTPRequest.Method = method;
                m_HTTPRequest.KeepAlive = false;
                // 260000 ms is about 4.3 minutes per read or write; the overall timeout of
                // 86400000 ms is 24 hours.
                m_HTTPRequest.ReadWriteTimeout = 260000;
                m_HTTPRequest.Timeout = 86400000;
                m_UploadStream = m_HTTPRequest.GetRequestStream();
                string formTemplate = StringTable.Get(2374);
                // A boundary goes before each field, and one more boundary follows the loop to
                // open the file part.
                foreach (string key in formFields.Keys)
                {
                    m_UploadStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                    string formItem = string.Format(formTemplate, key, formFields[key]);
                    byte[] formItemBytes = Encoding.UTF8.GetBytes(formItem);
                    m_UploadStream.Write(formItemBytes, 0, formItemBytes.Length);
                }
                m_UploadStream.Write(boundaryBytes, 0, boundaryBytes.Length);

                // Both branches write the same file-part header; only the replace branch also
                // generates a GUID.
                if (m_ExistingFile == null)
                {
                    string headerTemplate = StringTable.Get(2476);
                    string header = string.Format(headerTemplate, StringTable.Get(2642), m_Filename
                        , StringTable.Get(2654)
                        );
                    byte[] headerBytes = Encoding.UTF8.GetBytes(header);
                    m_UploadStream.Write(headerBytes, 0, headerBytes.Length);
                }
                else
                {
                    m_UploadGuid = Guid.NewGuid().ToString(StringTable.Get(2706));
                    string headerTemplate = StringTable.Get(2476);
                    string header = string.Format(headerTemplate, StringTable.Get(2642), m_Filename
                        , StringTable.Get(2654)
                        );
                    byte[] headerBytes = Encoding.UTF8.GetBytes(header);
                    m_UploadStream.Write(headerBytes, 0, headerBytes.Length);
                }
                // Any exception from here or from the earlier steps is caught and reported as
                // false, not rethrown.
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
            // Must be written before base.m_FinishUpload ends the request, or the multipart body
            // stays unterminated.
            byte[] trailerBytes = Encoding.ASCII.GetBytes(StringTable.Get(2290) + m_Boundary + StringTable.Get(2712));
            m_UploadStream.Write(trailerBytes, 0, trailerBytes.Length);
            base.m_FinishUpload();
            
        }
		protected override bool m_ProcessResponse(string response)
		{
			// Raising MaxJsonLength keeps large replies within the serializer's limit.
			JavaScriptSerializer serializer = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
			var json = serializer.Deserialize<Dictionary<string, object>>(response);
			// For a replacement, the same name is passed to Rename and a full folder refresh is
			// requested.
			if (m_ExistingFile != null)
			{
				m_ExistingFile.Rename(m_ExistingFile.Name);
				RefreshFolderOnFinish = true;
			}
			else
			{
				{
					CloudFile4Shared newFile = new CloudFile4Shared(json, m_Folder);
					
					{
						
						// Any entry with the same name is removed under the lock before the new
						// one is added, so this path never leaves two entries with that name.
						lock (m_Folder.Files)
						{
							ICloudFile existing = m_Folder.Files.Find(file => file.Name == newFile.Name);

							if (existing != null)
								m_Folder.Files.Remove(existing);

							m_Folder.Files.Add(newFile);
						}
    					// No refresh is requested, because the file list was already updated in
    					// place.
    					RefreshFolderOnFinish = false;
					}
				}
			}
            // Returns true whenever parsing succeeds; a deserialization error is thrown to the
            // caller.
            return true;
		}
    }
}
