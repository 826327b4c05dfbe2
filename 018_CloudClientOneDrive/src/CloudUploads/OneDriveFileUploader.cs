/*
 * Uploads a file into a OneDrive folder with one HTTP PUT to the item's content address, then
 * turns the JSON reply into a file object placed in the folder's cached list. StartUpload builds
 * the request, opens its body stream and hands the streaming to the inherited m_ContinueUpload.
 * m_ProcessResponse handles a successful reply and m_ProcessErrorResponse an error reply, reusing
 * ExtractMatch to pull fields out of the raw JSON text.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Net;
using System.IO;
using CloudClientOneDrive;
using CloudClient.Model;
using System.Web.Script.Serialization;
using System.Threading;
using OneDriveItems;
using Folders;

namespace CloudUploads
{
    class OneDriveFileUploader : IHttpUploader
    {
        /// <summary>
        /// Kept so the request address can be built from it and the uploaded file can be added to
        /// its file list.
        /// </summary>
        ICloudFolder m_ParentFolder;

        public OneDriveFileUploader(ICloudFolder parentFolder, Stream stream, string filename, long size, DateTime createdTime, DateTime updatedTime)
            : base(stream, filename, size, createdTime, updatedTime, "")
        {
            m_ParentFolder = parentFolder;
        }



        public override bool StartUpload()
        {
            m_HTTPRequest = null;
            m_UploadStream = null;

           try
            {
                // Both casts assume a OneDrive folder and provider; any other type yields null
                // here and a NullReferenceException, which the WebException handler below does not
                // catch.
                string currentPath = (m_ParentFolder as OneDriveFolder).GetItemPath();
                string pathIdentifier = ((m_ParentFolder.CloudProvider as CloudProviderOneDrive).RootUri);
              
                // Example: root "R", folder path "/Docs" and name "a b.txt" give
                // "R/Docs:/a%20b.txt:/content"; escaping keeps spaces and reserved characters in
                // the name from breaking the path.
                string url = pathIdentifier + currentPath + ":/" + Uri.EscapeDataString(m_Filename) + ":/content";

                m_HTTPRequest = (HttpWebRequest)WebRequest.Create(url);
                m_HTTPRequest.Headers.Add("Authorization", "Bearer " + (m_ParentFolder.CloudProvider as CloudProviderOneDrive).GetToken());
                m_HTTPRequest.Method = "PUT";
                m_HTTPRequest.KeepAlive = true;
                m_HTTPRequest.ReadWriteTimeout = 260000;
                // One day (86,400,000 ms) for the whole request, while each single read or write
                // may take up to 260 seconds.
                m_HTTPRequest.Timeout = 24 * 60 * 60 * 1000;
                m_HTTPRequest.ContentLength = m_Size;
                // The declared length must match the bytes later written, and with buffering off
                // the body is streamed instead of being held in memory.
                m_HTTPRequest.AllowWriteStreamBuffering = false;

                m_UploadStream = m_HTTPRequest.GetRequestStream();

                m_ContinueUpload();
            }
            catch (WebException ex)
            {
                // Only web errors are translated; every other exception propagates unchanged.
                throw CloudProviderOneDrive.GetWebError(ex);
            }

            return true;
        }


        /// <summary>
        /// Returns an empty string when nothing matches, so callers test Length instead of null.
        /// </summary>
        internal static string ExtractMatch(string responseString, string regexPattern, string result)
        {
            Regex r = new Regex(regexPattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match m = r.Match(responseString);

            if (m.Success)
            {
                return m.Result(result);
            }

            return "";
        }

        protected override void m_ProcessErrorResponse(string responseString, WebResponse response)
        {
            base.m_ProcessErrorResponse(responseString, response);

            // The lazy group stops at the first quote followed by a comma or closing brace.
            string msg = ExtractMatch(responseString, @"""message"":\s*""(?<message>.*?)""[,}]", "${message}");

            string code = ExtractMatch(responseString, @"""code"":\s*""(?<code>.*?)""[,}]", "${code}");
            if (code == "nameAlreadyExists")
                code = "An item with the specified name already exists";

            // With no message found nothing is thrown here, leaving only the base handling.
            if (msg.Length > 0)
                throw new Exception(msg + ": " + code);
        }

        protected override bool m_ProcessResponse(string responseString)
        {
            JavaScriptSerializer json_serializer = new JavaScriptSerializer();
            // Raised to the maximum so a large reply does not exceed the serializer's default
            // length limit.
            json_serializer.MaxJsonLength = int.MaxValue;

            Dictionary<string, object> dict = json_serializer.Deserialize<Dictionary<string, object>>(responseString);

            OneDriveFile newFile = new OneDriveFile(dict, m_ParentFolder);


            int attempt = 0;
            int maxAttempts = 5;
            // Up to five Touch attempts; each failure sleeps one second, so at most about five
            // seconds are spent.
            while (attempt < maxAttempts)
            {
                attempt++;
                if (newFile.Touch(m_CreatedTime, m_UpdatedTime))
                    break;

                //wait 1 second for the cloud to update the datetimes(otherwise we gonna get an exception on the next attempt)
                Thread.Sleep(1000);
            }

            // A null list means the folder's files were never loaded, so there is no cache to
            // update.
            if (m_ParentFolder.Files != null)
            {
                // Under the lock an existing entry with the same name is replaced, keeping one
                // entry per name.
                lock (m_ParentFolder.Files)
                {
                    ICloudFile file = m_ParentFolder.Files.Find(delegate(ICloudFile f) { return f.Name == newFile.Name; });
                    if (file != null)
                        m_ParentFolder.Files.Remove(file);
                    m_ParentFolder.Files.Add(newFile);
                }
            }
            // The cached list already holds the new file, so no folder refresh is requested.
            RefreshFolderOnFinish = false;

            return true;
        }
    }
}
