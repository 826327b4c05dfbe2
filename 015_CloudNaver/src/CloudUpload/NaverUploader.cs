/*
 * Uploads one file into a remote folder in two requests. PrepareUpload posts the target path to an
 * API and accepts only a state of "success" or "overwritten". StartUpload then opens a
 * fixed-length POST that carries the provider's session cookies and passes the open request stream
 * to the base class through m_ContinueUpload. Both steps reach the provider by casting the
 * folder's CloudProvider to CloudProviderNaver. Error bodies are parsed as JSON and their state is
 * rethrown, while a normal response marks the folder for refresh.
 */
using System;
using System.IO;
using System.Net;
using System.Web;
using CloudClient.Model;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace CloudUpload
{
    class NaverUploader : CloudClient.Model.IHttpUploader
    {
        CloudClient.Model.ICloudFolder folder;

        public NaverUploader(ICloudFolder parentFolder,
            Stream stream, string name, long size, DateTime created, DateTime modified)
            : base(stream, name, size, created, modified, "")
        {
            folder = parentFolder;
        }

        void PrepareUpload(string path)
        {
            
            // The size is the first path segment, ahead of the folder path and name: size 1024
            // with path "docs/a.txt" gives dstPath=/1024/docs/a.txt.
            string url = "https://apis.naver.com/mybox/mybox/uploadToPath_1_0x?c=mybox&dstPath=/" + this.m_Size + "/" + path;
            string response = (folder.CloudProvider as CloudNaver.CloudProviderNaver).SendRequest("POST", url, true, true, false);

            Dictionary<string, object> d = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(response);
            // A response without a "state" key throws from the dictionary indexer before this
            // check is reached.
            if (d["state"] as string != "success" && d["state"] as string != "overwritten")
                throw new Exception(d["state"] as string);

           
        }

        public override bool StartUpload()
        {
            // Substring(1) drops the folder id's first character, so the id must not be empty. For
            // example, id "/docs/" with name "a b.txt" gives "docs/a+b.txt", and the same value is
            // used by both requests.
            string u = folder.Id.Substring(1) + HttpUtility.UrlEncode(m_Filename);
            PrepareUpload(u);

            m_HTTPRequest = null;
            m_UploadStream = null;
            
            m_HTTPRequest = (System.Net.HttpWebRequest)WebRequest.Create("https://u8001.naver.com/" + u);

            (folder.CloudProvider as CloudNaver.CloudProviderNaver).AddSessionCookies(m_HTTPRequest);

            m_HTTPRequest.Method = "POST";
            m_HTTPRequest.KeepAlive = true;
            m_HTTPRequest.ReadWriteTimeout = 260000;
            // The request may run for up to a full day, in milliseconds.
            m_HTTPRequest.Timeout = 24 * 60 * 60 * 1000;
            // Because chunking and write buffering are off, the body written to the stream must be
            // exactly m_Size bytes long.
            m_HTTPRequest.ContentLength = this.m_Size;
            m_HTTPRequest.SendChunked = false;
            m_HTTPRequest.AllowWriteStreamBuffering = false;
            m_HTTPRequest.Headers.Add("Origin", "https://mybox.naver.com");
            m_HTTPRequest.Referer = "https://mybox.naver.com/upload/index.html?path=%2F";
            m_HTTPRequest.Accept = "application/json, text/javascript, */*; q=0.01";
            m_HTTPRequest.Headers.Add("Cache-Control", "no-cache");
            m_HTTPRequest.ContentType = "multipart/form-data; boundary=----WebKitFormBoundaryV2oR2vOCvm4wFlOb";
            // The file's modification time is sent in local time as a 14-digit timestamp.
            m_HTTPRequest.Headers.Add("X-Naver-Mybox-UploadMTime", m_UpdatedTime.ToLocalTime().ToString("yyyyMMddHHmmss"));
            m_UploadStream = m_HTTPRequest.GetRequestStream();
            
            // The base class writes the data from here, so the stream has to be open before this
            // call.
            m_ContinueUpload();
            return true;
        }

        protected override void m_ProcessErrorResponse(string content, WebResponse response)
        {
           
            // An empty error body is ignored, and the base class's handling continues.
            if (String.IsNullOrEmpty(content))
                return;
            
            string res = (new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(content))["state"] as string;

           
                if (!String.IsNullOrEmpty(res))
                    throw new Exception(res);

        }

        protected override bool m_ProcessResponse(string s)
        {
            // Any response that is not an error counts as success.
            RefreshFolderOnFinish = true;
            return true;
        }
    }


}
