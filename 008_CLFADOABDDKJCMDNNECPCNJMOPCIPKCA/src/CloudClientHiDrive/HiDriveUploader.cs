/*
 * Uploads one file to a HiDrive folder with a single streamed PUT, then merges the server's reply
 * into the folder's cached file list. StartUpload opens the request with the exact content length
 * and then calls the inherited m_ContinueUpload. m_ProcessResponse turns the JSON reply into a
 * HiDriveFile, replaces any entry with the same name, stamps the file's times and clears
 * RefreshFolderOnFinish. m_ProcessErrorResponse raises the server's code and message as an
 * exception.
 */
using System;
using System.Net;
using System.IO;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using System.Web;
using System.Text.RegularExpressions;
using CloudClient.Model;

namespace CloudClientHiDrive
{
    /// <summary>
    /// Uploads one file into the folder held by folder and, once the server replies, puts the
    /// returned entry into that folder's file list.
    /// </summary>
    internal class HiDriveUploader : IHttpUploader
    {
        private ICloudFolder folder;

        public HiDriveUploader(ICloudFolder folder, Stream stream, string name, long size, DateTime created, DateTime modified)
            : base(stream, name, size, created, modified, "")
        {
            this.folder = folder;
        }

        public override bool StartUpload()
        {
            m_HTTPRequest = null;
            m_UploadStream = null;

            try
            {
                // The file name is URL-encoded, but the folder id is inserted as it is.
                m_HTTPRequest = (HttpWebRequest)WebRequest.Create("https://api.hidrive.strato.com/2.1/file?dir_id=" + folder.Id + "&name=" + HttpUtility.UrlEncode(m_Filename));
                m_HTTPRequest.Headers.Add("Authorization", "Bearer " + ((folder.CloudProvider as CloudProviderHiDrive).GetAccessToken()));
                m_HTTPRequest.Method = "PUT";
                m_HTTPRequest.KeepAlive = true;
                // Each read or write may take 260000 ms (260 s), and the whole request may take
                // 86400000 ms (24 hours).
                m_HTTPRequest.ReadWriteTimeout = 260000;
                m_HTTPRequest.Timeout = 86400000;
                m_HTTPRequest.ContentLength = m_Size;
                // Without buffering, the bytes written must match ContentLength, which is m_Size
                // here.
                m_HTTPRequest.AllowWriteStreamBuffering = false;
                m_UploadStream = m_HTTPRequest.GetRequestStream();

                m_ContinueUpload();
            }
            catch
            {
                // Any failure while opening the request, including one inside m_ContinueUpload, is
                // reported as false.
                return false;
            }

            return true;
        }

        protected override bool m_ProcessResponse(string value)
        {
            HiDriveFile uploadedFile;
            var dic = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(value);
            uploadedFile = new HiDriveFile(dic, folder);

            // With a null list nothing is merged, but the new file is still touched below.
            if (folder.Files != null)
            {
                // The lock makes the find, remove and add a single step for other threads that
                // also lock this list.
                lock (folder.Files)
                {
                    // The name comparison is exact and case-sensitive, and only the first match is
                    // removed.
                    var existingitem = folder.Files.Find(file => file.Name == uploadedFile.Name);
                    if (existingitem != null)
                    {
                        folder.Files.Remove(existingitem);
                    }

                    folder.Files.Add(uploadedFile);
                }
            }

            uploadedFile.Touch(m_CreatedTime, m_UpdatedTime);

            // Cleared because this method has already updated the folder's list itself.
            RefreshFolderOnFinish = false;

            return true;
        }

        internal static string GetRegexResult(string input, string pattern, string replacement)
        {
            Regex regexObj = new Regex(pattern, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            Match matchResult = regexObj.Match(input);
            if (matchResult.Success)
            {
                return matchResult.Result(replacement);
            }
            return "";
        }

        protected override void m_ProcessErrorResponse(string responseText, WebResponse response)
        {
            base.m_ProcessErrorResponse(responseText, response);

            // For a body {"code": "403", "msg": "Forbidden"} the exception text is "403:
            // Forbidden"; a body without exactly that quoted form yields an empty code, and
            // nothing is thrown here.
            string code = GetRegexResult(responseText, "\"code\": \"([^\"]+)", "${1}");
            string msg = GetRegexResult(responseText, "\"msg\": \"([^\"]+)", "${1}");
            if (code.Length > 0)
            {
                throw new Exception(code + ": " + msg);
            }
        }
    }
}
