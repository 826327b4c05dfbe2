/*
 * Uploads a file to MediaFire in one multipart POST, then polls until the server reports the
 * stored file. StartUpload sends empty seekable streams through a separate one-call request. Other
 * files first wait until four seconds have passed since the provider's shared last-request time,
 * then stamp that time, write the multipart head and hand off to m_ContinueUpload for the body.
 * m_FinishUpload writes the closing boundary, and m_ProcessResponse reads the returned key and
 * polls until the new file replaces any same-named entry in the parent folder's list. An error
 * response clears the shared timestamp so the next upload need not wait.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Web.Script.Serialization;
using System.Web;
using System.ComponentModel;
using CloudClient.Export;
using CloudClient.Model;
using CloudClientCloudMediaFire;
using CloudMediaFire;
using MediaFire.Files;

namespace Transfers
{
    class SimpleUploader : IHttpUploader
    {
        /// <summary>
        /// Folder the file goes into; its Id is sent as folder_key, and its provider, cast to
        /// CloudProviderMediaFire, supplies the session token and the shared request timestamp.
        /// </summary>
        ICloudFolder m_ParentFolder;

        /// <summary>
        /// Passes an empty hash string to the base; this class sends no whole-file hash.
        /// </summary>
        public SimpleUploader(ICloudFolder folder, Stream stream, string filename, long size, DateTime createdTime, DateTime updatedTime)
            : base(stream, filename, size, createdTime, updatedTime, "")
        {
            m_ParentFolder = folder;

        }


        /// <summary>
        /// Asks the server to register the file by name, size and folder, and returns the key found
        /// under response.doupload.key. Any failure, including a missing key or a reply that is not
        /// JSON, yields an empty string.
        /// </summary>
        private string InstantUpload()
        {
            try
            {

                String r = "https://www.mediafire.com/api/upload/add_web_upload.php";
                string querystring2 = "filename=" + HttpUtility.UrlEncode(m_Filename) + "&size=" + m_Size + "&folder_key=" + m_ParentFolder.Id+ "&response_format=json&session_token=" + (m_ParentFolder.CloudProvider as CloudProviderMediaFire).GetSessionToken() + "&debug=1";
                
                WebClient c = new WebClient();
                string st = c.UploadString(r, querystring2);
                JavaScriptSerializer json_serializer = new JavaScriptSerializer();
                json_serializer.MaxJsonLength = Int32.MaxValue;
                Dictionary<string, object> reply = json_serializer.Deserialize<Dictionary<string, object>>(st);
                Dictionary<string, object> upload = (Dictionary<string, object>)reply["response"];
                bool needFiledCheck = (upload["hash_exists"] as string) == "yes";
                bool fieldsContainHash = (upload["in_account"] as string) == "yes";
                upload = upload["doupload"] as Dictionary<string, object>;
                string key = (string)upload["key"];

                return key;

            }
            catch
            { return ""; }
        }
        /// <summary>
        /// Handles a zero-length file with one form post naming the file and folder. The reply is
        /// parsed but not inspected, so any valid JSON reply counts as success and raises the
        /// completed event. Returns false if the request, the parse or the completed handler
        /// throws.
        /// </summary>
        private bool UploadZero()
        {
            try
            {

                String r = "https://www.mediafire.com/api/upload/solo_file_upload.php";
                String querystring2 = "filename=" + HttpUtility.UrlEncode(m_Filename)+"&folder_key="+m_ParentFolder.Id+ "&response_format=json&session_token=" + (m_ParentFolder.CloudProvider as CloudProviderMediaFire).GetSessionToken() + "&debug=1";
                
                WebClient c = new WebClient();
                string st = c.UploadString(r, querystring2);
                JavaScriptSerializer json_serializer = new JavaScriptSerializer();
                json_serializer.MaxJsonLength = Int32.MaxValue;
                Dictionary<string, object> reply = json_serializer.Deserialize<Dictionary<string, object>>(st);
                this.OnUploadFileCompleted(new AsyncCompletedEventArgs(null, false, this)); 
                
            }
            catch
            { return false; }
            return true;
        }
        public override bool StartUpload()
        {
            // Only a seekable stream can report its length, so an empty non-seekable stream takes
            // the normal multipart path.
            if (m_InputStream.CanSeek && m_InputStream.Length == 0)
            {
                return UploadZero();
            }
            // Spaces uploads at least 4 seconds apart across the provider, re-reading the shared
            // timestamp every 200 ms. If the last request was 1.5 s ago, this sleeps about 13
            // times before going on. Cancelling ends the wait early.
            while (DateTime.Now - (m_ParentFolder.CloudProvider as CloudProviderMediaFire).GetLastRequestTime() < new System.TimeSpan(0, 0, 0, 4, 0))
            {
                System.Threading.Thread.Sleep(200); if (m_Cancelled)
                {
                    break;
                }

            }
            (m_ParentFolder.CloudProvider as CloudProviderMediaFire).SetLastRequestTime(DateTime.Now);
            // The shared timestamp has already been stamped at this point, so even a cancelled
            // attempt makes the next upload wait.
            if (m_Cancelled)
            {
                return false;
            }
            // Reset before a new request is built; if anything below throws, they stay null.
            m_HTTPRequest = null;
            m_UploadStream = null;


            try
            {
                DateTime UTCtime = m_UpdatedTime;
                // The modification time is sent as 'created', converted to UTC and written day
                // before month on a 24-hour clock.
                UTCtime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(UTCtime, "UTC");
                string UTCTime = UTCtime.ToString("dd/MM/yyyy HH:mm:ss");
                String r = "https://www.mediafire.com/api/upload/upload.php";
                string querystring2 = "?folder_key=" + m_ParentFolder.Id+  "&created=" + UTCTime  + "&response_format=json&session_token=" + (m_ParentFolder.CloudProvider as CloudProviderMediaFire).GetSessionToken() + "&debug=1";
                r = r + querystring2;
                // Tick count in hex after two dashes; each boundary line in the body adds two more
                // dashes.
                m_Boundary = "--" + DateTime.Now.Ticks.ToString("x");

                byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("--" + m_Boundary + "\r\n");

                string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
                string header = string.Format(headerTemplate, "file", this.m_Filename, "application/octet-stream");
                byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);



                m_HTTPRequest = (HttpWebRequest)(HttpWebRequest)WebRequest.Create(r);


                // x-filesize carries the file size alone; the body size, which includes the
                // multipart framing, is set separately in ContentLength.
                m_HTTPRequest.Headers.Add("x-filesize", this.m_Size.ToString());

                // With buffering off, the body goes straight to the socket, so ContentLength must
                // be set before GetRequestStream and must equal the bytes written exactly.
                m_HTTPRequest.AllowWriteStreamBuffering = false;

                m_HTTPRequest.ContentType = "multipart/form-data; boundary=" + m_Boundary;
                m_HTTPRequest.Method = "POST";
                m_HTTPRequest.KeepAlive = false;

                // Each read or write may take up to 260 seconds; the whole request may take up to
                // 24 hours.
                m_HTTPRequest.ReadWriteTimeout = 260 * 1000;
                m_HTTPRequest.Timeout = 24 * 3600 * 1000;

                m_HTTPRequest.ServicePoint.Expect100Continue = false;
                // boundarybytes is the boundary plus 4 bytes, and the closing line written in
                // m_FinishUpload is the boundary plus 6. For a 17-character m_Boundary that is 21
                // bytes opening and 23 closing, which equals the second boundarybytes.Length plus
                // 2.
                m_HTTPRequest.ContentLength = m_Size + boundarybytes.Length + headerbytes.Length + boundarybytes.Length + 2; //second 2 is for before last boundary + 2 symbols + '--'

                // Only the opening boundary and the part header are written here; m_ContinueUpload
                // carries on with the file bytes, and m_FinishUpload adds the closing boundary.
                m_UploadStream = m_HTTPRequest.GetRequestStream();
                m_UploadStream.Write(boundarybytes, 0, boundarybytes.Length);
                m_UploadStream.Write(headerbytes, 0, headerbytes.Length);

                m_ContinueUpload();


            }
            catch
            { return false; }




            return true;
        }

        /// <summary>
        /// Boundary of the request in progress, set in StartUpload and reused by m_FinishUpload.
        /// </summary>
        private string m_Boundary;

        /// <summary>
        /// Writes the closing boundary, on its own line after the data, before the base class reads
        /// the response.
        /// </summary>
        protected override void m_FinishUpload()
        {
            byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + m_Boundary + "--");
            m_UploadStream.Write(boundarybytes, 0, boundarybytes.Length);
            base.m_FinishUpload();
        }



        /// <summary>
        /// Setting the shared timestamp to DateTime.MinValue lets the next StartUpload skip its
        /// 4-second wait; the base then handles the error.
        /// </summary>
        protected override void m_ProcessErrorResponse(string r)
        {
            (m_ParentFolder.CloudProvider as CloudProviderMediaFire).SetLastRequestTime(DateTime.MinValue);
            base.m_ProcessErrorResponse(r);
        }

        /// <summary>
        /// On an error result the message goes to m_AsyncError and false is returned; otherwise the
        /// key from response.doupload is polled for the final file.
        /// </summary>
        protected override bool m_ProcessResponse(string r)
        {
            JavaScriptSerializer json_serializer = new JavaScriptSerializer();
            json_serializer.MaxJsonLength = Int32.MaxValue;
            Dictionary<string, object> reply = json_serializer.Deserialize<Dictionary<string, object>>(r);
            Dictionary<string, object> upload = (Dictionary<string, object>)reply["response"];
            Dictionary<string, object> doUpload = (Dictionary<string, object>)upload["doupload"];
            string uploadKey = doUpload["key"] as string;
            if ((upload["result"] as string) == "Error")
            {
                m_AsyncError(new Exception(upload["message"] as string));
                return false;
            }
            return CheckRemoteExistForSoloUploadFile(uploadKey);
        }

        /// <summary>
        /// Polls the upload status with the key until it reports status 200 or fails. An error
        /// entry in doupload, or a result starting with '-', ends the poll with false, and a reply
        /// lacking these keys throws to the caller.
        /// </summary>
        private bool CheckRemoteExistForSoloUploadFile(string uploadKey)
        {
            System.Threading.Thread.Sleep(500);
            WebClient wc = new WebClient();
            string instantUploadURL = "https://www.mediafire.com/api/upload/poll_upload.php";
            String instantParams = "?quick_key=" + uploadKey + "&response_format=json&session_token=" + (m_ParentFolder.CloudProvider as CloudProviderMediaFire).GetSessionToken() + "&debug=1";
            bool finished = false;
            int count = 1;
            while (!finished)
            {
                string st = wc.DownloadString(instantUploadURL + instantParams);
                JavaScriptSerializer json_serializer = new JavaScriptSerializer();
                json_serializer.MaxJsonLength = Int32.MaxValue;
                Dictionary<string, object> reply = json_serializer.Deserialize<Dictionary<string, object>>(st);
                Dictionary<string, object> doupload = (Dictionary<string, object>)reply["response"];
                doupload = (Dictionary<string, object>)doupload["doupload"];
                if (doupload.ContainsKey("error") || (doupload["result"] as string).StartsWith("-"))
                {

                    return false;
                }
                // The reply's doupload map builds the file entry. A same-named entry is removed
                // first, so the list keeps one entry per name, and the work is done under a lock
                // on the list itself.
                if (doupload["status"] as string == "200")
                {
                    var ifile = new MediaFireFile(doupload, m_ParentFolder);
                    if (m_ParentFolder.Files != null)
                    {
                        lock (m_ParentFolder.Files)
                        {
                            var oldFile = m_ParentFolder.Files.Find(file => file.Name == ifile.Name);
                            if (oldFile != null)
                                m_ParentFolder.Files.Remove(oldFile);
                            m_ParentFolder.Files.Add(ifile);
                        }
                    }
                    ((MediaFireFolder)m_ParentFolder).LoadChildren(false);
                    // The folder's Files list already holds the new entry, so the flag is cleared.
                    RefreshFolderOnFinish = false;
                    return true;
                }
                else
                    Thread.Sleep(count * 300);
                // Waits grow by 300 ms per poll: 300, 600, up to 18000 ms. After 60 polls count
                // reaches 61 and the loop ends with false, after about 549 seconds of sleeping in
                // all.
                count++;
                if (count > 60)
                {
                    finished = true;
                }
            }
            return false;
        }

       
    }
}
