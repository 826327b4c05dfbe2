/*
 * Uploads a file into a OneDrive for Business folder over HTTP and keeps the in-memory folder
 * listing in step. StartUpload builds a files/add URL under the folder's path and opens an
 * authorized POST request. It then passes the open request stream to the base class to write the
 * body. A JSON success reply becomes a file object that replaces any same-named entry in the
 * folder's file list. On an error reply, the XML code and message are extracted and raised as an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Script.Serialization;
using System.IO;

using CloudApiPublic.Model;
using CloudApiPublic.Interfaces;
using CloudApiPublic.Static;
using CloudApiPublic.Support;
using System.Web;

using CloudClient.Model;
using CloudClientOneDriveForBusiness;
using OneDriveBusinessFolders;
using OneDriveForBusiness.Items;

namespace OneDriveUploads
{
    internal class OneDriveUploader : IHttpUploader
    {
        ICloudFolder m_folder;

        public OneDriveUploader(ICloudFolder folder, Stream file, string fileName, long fileSize, DateTime createdTime, DateTime updatedTime)
            : base(file, fileName, fileSize, createdTime, updatedTime, "")
        {
            m_folder = folder;
        }

		public override bool StartUpload()
        {

            // Both fields are reset first, so a failed attempt never leaves a previous request or
            // stream behind.
            this.m_HTTPRequest = null;
            this.m_UploadStream = null;

            try
            {
                string parentPath = (m_folder as OneDriveFolder).BuildItemPath();

                // Backslashes become slashes and single quotes are doubled for the quoted literal,
                // then %2F is restored after escaping. For example, "a\b c.txt" becomes
                // "a%2Fb%20c.txt" and ends as "a/b%20c.txt".
                string url = (this.m_folder.CloudProvider as CloudProviderOneDriveForBusiness).m_BaseURI +
                    parentPath +
                    "/files/add(overwrite=true," +
                    "url='" +
                    Uri.EscapeDataString(this.m_Filename.Replace(@"\", "/").Replace("'", "''")).Replace("%2F", "/") +
                    "')";

                this.m_HTTPRequest = (HttpWebRequest)WebRequest.Create(url);
                this.m_HTTPRequest.Headers.Add("Authorization", GlobalConst.APIUse + (m_folder.CloudProvider as CloudProviderOneDriveForBusiness).GetAccessToken());

                this.m_HTTPRequest.Method = "POST";
                this.m_HTTPRequest.KeepAlive = true;
                // 260000 ms is 260 seconds per read or write, while the overall Timeout works out
                // to 86,400,000 ms, which is 24 hours.
                this.m_HTTPRequest.ReadWriteTimeout = 260000;
                this.m_HTTPRequest.Timeout = 1440 * 60 * 1000;
                this.m_HTTPRequest.ContentLength = this.m_Size;
                // With buffering off, the body streams straight to the connection, which requires
                // the ContentLength set above.
                this.m_HTTPRequest.AllowWriteStreamBuffering = false;

                this.m_UploadStream = this.m_HTTPRequest.GetRequestStream();
                this.m_ContinueUpload();
            }
            catch
            {
                // Any exception while building or opening the request is reported only as false.
                return false;
            }

            return true;
        }


        /// <summary>
        /// Applies the replacement to the first case-insensitive match, and returns an empty string
        /// when nothing matches. Singleline lets "." cross newlines.
        /// </summary>
        static internal string ExtractRegexGroup(string source, string pattern, string replacement)
        {
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(pattern,
                System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
            System.Text.RegularExpressions.Match m = r.Match(source);

            if (m.Success)
            {
                return m.Result(replacement);
            }
            return "";
        }

        protected override void m_ProcessErrorResponse(string response, WebResponse webResp)
        {
            base.m_ProcessErrorResponse(response, webResp);
            string error_code = ExtractRegexGroup(response, "<code>(.*?)</code>", "$1");
            string error_message = ExtractRegexGroup(response, "<message.*?>(.*?)</message>", "$1");

            if (error_message == "An internal error has occurred")
            {
                error_message = "There is already a different file with the same name or the filename is too long.";
            }

            // If no error code is found, the base handling is the only reaction.
            if (error_code.Length > 0)
            {
                throw new System.Exception(error_code + ": " + error_message);
            }
        }

        protected override bool m_ProcessResponse(string response)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            serializer.MaxJsonLength = Int32.MaxValue;

            Dictionary<string, object> obj = serializer.Deserialize<Dictionary<string, object>>(response);

            OneDriveFile newFile = new OneDriveFile(obj, m_folder);
            // Applies the original creation and update times to the new entry.
            newFile.Touch(this.m_CreatedTime, this.m_UpdatedTime);
            if (m_folder.Files != null)
            {
                lock (m_folder.Files)
                {
                    // Replacing any entry with the same name keeps one entry per name.
                    var fileToDelete = m_folder.Files.Find(file => file.Name == newFile.Name);

                    if (fileToDelete != null)
                    {
                        m_folder.Files.Remove(fileToDelete);
                    }
                    m_folder.Files.Add(newFile);
                }
            }
            // A refresh is unnecessary because the list was already updated above.
            this.RefreshFolderOnFinish = false; // No need to refresh

            return true;
        }
    }
}
