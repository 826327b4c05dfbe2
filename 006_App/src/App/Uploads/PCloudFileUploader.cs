/*
 * Uploads one file's content to a pCloud folder in a single HTTP POST to the uploadfile endpoint,
 * then adds the server's reply to the folder's cached file list. StartUpload builds the request
 * and opens its stream, then hands over to the inherited m_ContinueUpload. Zero-byte files take a
 * separate path through NotifyFailedUpload. When the response arrives, m_ProcessResponse parses it
 * and replaces any cached entry with the same name, so the new file shows up without reloading the
 * folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CloudClient.Model;
using AirExplorer.CloudEngine;
using System.Drawing;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;
using App.Files;

namespace App.Uploads
{
    class PCloudFileUploader : CloudClient.Model.IHttpUploader
    {
        /// <summary>
        /// Destination folder: it supplies the folder id, the provider whose auth string goes into
        /// the request, and the Files list updated after the upload.
        /// </summary>
        ICloudFolder targetFolder;

        public PCloudFileUploader(ICloudFolder folder, Stream fStream, string Filename, long Size, DateTime CreateTime,DateTime UpdateTime)
            : base(fStream, Filename, Size, CreateTime, UpdateTime, "")
        {
            targetFolder = folder;
        }

        /// <summary>
        /// Handles zero-size files by posting an empty upload with a 3-second timeout and
        /// discarding the body. A timeout counts as done: it raises the completed event and returns
        /// true. Any other exception returns false. A normal response returns true without raising
        /// the event.
        /// </summary>
        bool NotifyFailedUpload()
        {
            m_HTTPRequest = null;
            m_UploadStream = null;            
            string requestLink = string.Format("https://api.pcloud.com/uploadfile?folderid={0}&filename={1}&auth={2}", this.targetFolder.Id, HttpUtility.UrlEncode(m_Filename), (targetFolder.CloudProvider as CloudPCloud.CloudProviderPCloud).GetAuthString());
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(requestLink);
                req.Timeout = 3000;
                req.ReadWriteTimeout = 3000;
                req.Method = "POST";

                using (WebResponse resp = req.GetResponse())
                using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
                {
                    sr.ReadToEnd();
                }                
            }
            catch (Exception e)
            {
                if (e is WebException && (e as WebException).Status == WebExceptionStatus.Timeout)
                {
                    OnUploadFileCompleted(new System.ComponentModel.AsyncCompletedEventArgs(null, false, this));
                    return true;
                }
                return false;
            }

            return true;
        }

        public override bool StartUpload()
        {
            // Zero-byte files use the short request in NotifyFailedUpload instead of the streamed
            // request below.
            if (m_Size == 0)
                return NotifyFailedUpload();

            m_HTTPRequest = null;
            m_UploadStream = null;
            const string method1 = "POST";
            string requestLink;

            requestLink = string.Format("https://api.pcloud.com/uploadfile?folderid={0}&filename={1}&auth={2}", this.targetFolder.Id, HttpUtility.UrlEncode(m_Filename), (targetFolder.CloudProvider as CloudPCloud.CloudProviderPCloud).GetAuthString());
            try
            {
                m_HTTPRequest = (HttpWebRequest)WebRequest.Create(requestLink);
                m_HTTPRequest.ContentType = "multipart/form-data";
                m_HTTPRequest.Method = method1;
                m_HTTPRequest.KeepAlive = true;
                // 1000000 * 26 / 100 = 260000 ms, so a single read or write may stall for up to
                // 260 seconds; the overall Timeout below is 28,800,000 ms.
                m_HTTPRequest.ReadWriteTimeout = 1000000 * 26 / 100;
                m_HTTPRequest.Timeout = 1000 * 28800; // 8h
                // ContentLength is fixed to m_Size, and chunking and write buffering are off. The
                // body goes straight to the connection and must be exactly m_Size bytes long.
                m_HTTPRequest.ContentLength = m_Size;
                m_HTTPRequest.SendChunked = false;
                m_HTTPRequest.AllowWriteStreamBuffering = false;
                // Opening the request stream starts the connection. A failure here or in
                // m_ContinueUpload lands in the catch, and StartUpload returns false.
                m_UploadStream = m_HTTPRequest.GetRequestStream();
                m_ContinueUpload();
            }
            catch
            {
                return false;
            }
            return true;
        }

        protected override bool m_ProcessResponse(string result)
        {
            Dictionary<string, object> json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(result);
            // Only the first element of the "metadata" list is read, since a single file was sent.
            Dictionary<string, object> metadata = CloudPCloud.CloudProviderPCloud.ConvertList(json["metadata"])[0] as Dictionary<string, object>;

            if (targetFolder.Files != null)
            {
                // The find, remove and add all run under one lock on the list, so a name is never
                // listed twice after this step.
                lock (targetFolder.Files)
                {
                    CloudClient.Model.ICloudFile s = new CloudFile(metadata, targetFolder);
                    CloudClient.Model.ICloudFile oldFile = targetFolder.Files.Find((file) => file.Name == s.Name);
                    if (oldFile != null)
                    {
                        targetFolder.Files.Remove(oldFile);
                    }

                    targetFolder.Files.Add(s);
                }
            }
            
            // The cached list already holds the new file, so the folder does not need reloading.
            RefreshFolderOnFinish = false;
            return true;
        }
    }
}
