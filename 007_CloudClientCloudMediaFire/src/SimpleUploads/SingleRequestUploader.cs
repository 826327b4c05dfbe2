/*
 * Uploads a file to MediaFire in one streamed HTTP POST, then polls until the server reports the
 * file finished. StartUpload sends a zero-length seekable stream to UploadEmptyFile. Otherwise it
 * waits until at least four seconds have passed since the provider's last recorded request and
 * records a new request time. It then builds the target from GetUploadUrl and opens the POST,
 * whose body the base class writes through m_ContinueUpload. When the response arrives,
 * m_ProcessResponse takes its upload key and PollUpload repeats the poll call until status 99,
 * then places the new file in the parent folder's list.
 */
using CloudClient.Export;
using CloudClient.Export.CredentialsProviders;
using CloudClient.Model;
using CloudClientCloudMediaFire;
using CloudFiles;
using MediaFire;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace SimpleUploads
{
    internal class SingleRequestUploader : IHttpUploader
    {
        /// <summary>
        /// Destination folder; its Id is sent as folder_key, and its provider supplies the session
        /// token and the shared last-request time.
        /// </summary>
        private ICloudFolder m_parentFolder;

        /// <summary>
        /// The base receives an empty hash, so this uploader sends no whole-file hash.
        /// </summary>
        public SingleRequestUploader(ICloudFolder p_parentFolder, Stream p_streamToUpload, string p_fileName, long p_streamSize, DateTime p_createdTime, DateTime p_updatedTime)
            : base(p_streamToUpload, p_fileName, p_streamSize, p_createdTime, p_updatedTime, "")
        {
            m_parentFolder = p_parentFolder;
        }

        /// <summary>
        /// Posts name, size, folder key and token to the resumable endpoint and returns the
        /// request's "hash" field from the JSON reply; any exception, including a missing key or a
        /// failed cast, turns into an empty string.
        /// </summary>
        private string GetUploadUrl()
        {
            try
            {
                string d = "https://file3.mediafire.com/upload/upload_resumable.php";
                // Only the filename is URL-encoded; the folder id and session token go in as they
                // are.
                string postData = "filename=" + HttpUtility.UrlEncode(m_Filename) + "&size=" + m_Size + "&folder_key=" + m_parentFolder.Id + "&token=" + ((CloudProviderMediaFire)m_parentFolder.CloudProvider).GetSessionToken() + "&response_format=json";
                using (WebClient client = new WebClient())
                {
                    string res = client.UploadString(d, postData);
                    Dictionary<string, object> emterval = (Dictionary<string, object>)new JavaScriptSerializer
                    {
                        MaxJsonLength = int.MaxValue
                    }.Deserialize(res, typeof(Dictionary<string, object>));
                    // Every field read below sits under the top-level "response" object.
                    emterval = (Dictionary<string, object>)emterval["response"];
                    bool val = (emterval["result"] as string) == "yes";
                    bool val2 = (emterval["resumable"] as string) == "yes";
                    Dictionary<string, object> dictionary = (Dictionary<string, object>)emterval["request"];
                    return (string)dictionary["hash"];
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Registers the file through add_web_upload with an empty quickkey and raises completion
        /// without sending any bytes. The reply is deserialized but not inspected, so any parseable
        /// reply counts as success; any exception returns false.
        /// </summary>
        private bool UploadEmptyFile()
        {
            try
            {
                string d = "https://www.mediafire.com/api/upload/add_web_upload.php";
                string postData = "filename=" + HttpUtility.UrlEncode(m_Filename) + "&quickkey=" + "" + "&folder_key=" + m_parentFolder.Id + "&token=" + ((CloudProviderMediaFire)m_parentFolder.CloudProvider).GetSessionToken() + "&response_format=json";
                using (WebClient client = new WebClient())
                {
                    string text = client.UploadString(d, postData);
                    JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer
                    {
                        MaxJsonLength = int.MaxValue
                    };
                    Dictionary<string, object> dictionary = (Dictionary<string, object>)javaScriptSerializer.Deserialize(text, typeof(Dictionary<string, object>));
                }
                OnUploadFileCompleted(new AsyncCompletedEventArgs(null, false, this));
            }
            catch
            {
                return false;
            }
            return true;
        }

        public override bool StartUpload()
        {
            // Length is read only when CanSeek is true, because Stream.Length throws on
            // non-seekable streams; an empty non-seekable stream takes the normal path.
            if (m_InputStream.CanSeek && m_InputStream.Length == 0)
            {
                return UploadEmptyFile();
            }
            // Throttle shared through the provider: it sleeps in 200 ms steps until four seconds
            // have passed since the last request, and cancellation leaves the loop early.
            while (DateTime.Now - ((CloudProviderMediaFire)m_parentFolder.CloudProvider).GetLastRequestTime() < new TimeSpan(0, 0, 0, 4))
            {
                Thread.Sleep(200);
                if (base.m_Cancelled)
                {
                    break;
                }
            }
            ((CloudProviderMediaFire)m_parentFolder.CloudProvider).SetLastRequestTime(DateTime.Now);
            // Checked after the new request time is recorded, so even a cancelled attempt makes
            // the next uploader wait.
            if (base.m_Cancelled)
            {
                return false;
            }
            DateTime updatedTime = base.m_UpdatedTime;
            try
            {
                // The modification time is converted into the zone with this id before it is sent.
                updatedTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(updatedTime, "Europe/Madrid");
            }
            catch (TimeZoneNotFoundException)
            {
                // Fallback to the Windows id when the system does not know the first one.
                updatedTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(updatedTime, "Romance Standard Time");
            }
            // The space is written as a literal %20 because this text goes into the URL without
            // further encoding.
            string text = updatedTime.ToString("yyyy-MM-dd'%20'HH:mm:ss");
            string currentHash = GetUploadUrl();
            string postData = "folder_key=" + m_parentFolder.Id + "&mtime=" + text + "&token=" + ((CloudProviderMediaFire)m_parentFolder.CloudProvider).GetSessionToken() + "&response_format=json";
            // The request URL is the GetUploadUrl result followed by "&uploadkey=" and the whole
            // folder/mtime/token query.
            currentHash += "&uploadkey=" + postData;
            base.m_HTTPRequest = (HttpWebRequest)WebRequest.Create(currentHash);
            base.m_HTTPRequest.Headers.Add("x-filesize", base.m_Size.ToString());
            base.m_HTTPRequest.Headers.Add("x-filename", HttpUtility.UrlEncode(base.m_Filename));
            base.m_HTTPRequest.UserAgent = "MediaFireDesktop_Roe_0.0.65410.0,2015-05-04_v0.9.28-37_(dist:99) Windows-5.1.2600_Service_pack_2 hwcrc:HWCRC_PLACEHOLDER,2015-03-24_ffid:FFID_PLACEHOLDER";
            base.m_HTTPRequest.ContentType = "application/octet-stream";
            base.m_HTTPRequest.Method = "POST";
            base.m_HTTPRequest.KeepAlive = true;
            // ReadWriteTimeout is 260 s per read or write; Timeout is 86,400,000 ms, which is 24
            // hours.
            base.m_HTTPRequest.ReadWriteTimeout = 260000;
            base.m_HTTPRequest.Timeout = 86400000;
            // With buffering off and ContentLength fixed to the full size, the body streams
            // straight to the connection, and the base must write exactly m_Size bytes.
            base.m_HTTPRequest.ContentLength = base.m_Size;
            base.m_HTTPRequest.AllowWriteStreamBuffering = false;
            base.m_HTTPRequest.ServicePoint.Expect100Continue = false;
            base.m_UploadStream = base.m_HTTPRequest.GetRequestStream();
            // The base write loop takes over from here; true means the transfer started, not that
            // it finished.
            base.m_ContinueUpload();
            return true;
        }

        /// <summary>
        /// Resets the provider's last request time to DateTime.MinValue, so the four-second wait in
        /// the next StartUpload ends at once.
        /// </summary>
        protected override void m_ProcessErrorResponse(string p_ResponseRead, WebResponse p_Response)
        {
            ((CloudProviderMediaFire)m_parentFolder.CloudProvider).SetLastRequestTime(DateTime.MinValue);
            base.m_ProcessErrorResponse(p_ResponseRead, p_Response);
        }

        /// <summary>
        /// Reads doupload.key before checking the result. A result of "Error" passes the server
        /// message to m_AsyncError and returns false; otherwise the key is handed to PollUpload.
        /// </summary>
        protected override bool m_ProcessResponse(string p_ResponseRead)
        {
            JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer
            {
                MaxJsonLength = int.MaxValue
            };
            Dictionary<string, object> dictionary = (Dictionary<string, object>)javaScriptSerializer.Deserialize(p_ResponseRead, typeof(Dictionary<string, object>));
            Dictionary<string, object> dictionary2 = (Dictionary<string, object>)dictionary["response"];
            string currentHash = ((Dictionary<string, object>)dictionary2["doupload"])["key"] as string;
            if ((dictionary2["result"] as string) == "Error")
            {
                m_AsyncError(new Exception(dictionary2["message"] as string));
                return false;
            }
            return PollUpload(currentHash);
        }

        /// <summary>
        /// Waits 500 ms, then polls with the key. A non-empty error or a result starting with "-"
        /// returns false. After the i-th unfinished poll it sleeps i×300 ms, so 60 polls sleep
        /// 300×(1+…+60) = 549,000 ms, about 9 minutes, before it gives up and returns false.
        /// </summary>
        private bool PollUpload(string currentHash)
        {
            Thread.Sleep(500);
            using (WebClient client = new WebClient())
            {
                string text = "https://www.mediafire.com/api/upload/poll_upload.php";
                // Starts with "?" because it is appended directly to the endpoint URL.
                string postData = "?key=" + currentHash + "&token=" + ((CloudProviderMediaFire)m_parentFolder.CloudProvider).GetSessionToken() + "&response_format=json";
                bool flag = false;
                for (int i = 1; !flag; i++)
                {
                    string input = client.DownloadString(text + postData);
                    Dictionary<string, object> dictionary = (Dictionary<string, object>)new JavaScriptSerializer
                    {
                        MaxJsonLength = int.MaxValue
                    }.Deserialize(input, typeof(Dictionary<string, object>));
                    dictionary = (Dictionary<string, object>)dictionary["response"];
                    Dictionary<string, object> dictionary2 = (Dictionary<string, object>)dictionary["doupload"];
                    if ((dictionary2.ContainsKey("error") && !string.IsNullOrEmpty(dictionary2["error"] as string)) || (dictionary2["result"] as string).StartsWith("-"))
                    {
                        return false;
                    }
                    // Status "99" is the finished state; any other status keeps polling.
                    if ((dictionary2["status"] as string) == "99")
                    {
                        ICloudFile addme = new MediaFireFile(dictionary2, m_parentFolder);
                        if (m_parentFolder.Files != null)
                        {
                            // Under a lock on the list, a file with the same name is replaced. A
                            // null list is skipped, but LoadChildren still runs.
                            lock (m_parentFolder.Files)
                            {
                                ICloudFile cloudFile = m_parentFolder.Files.Find((ICloudFile file) => file.Name == addme.Name);
                                if (cloudFile != null)
                                {
                                    m_parentFolder.Files.Remove(cloudFile);
                                }
                                m_parentFolder.Files.Add(addme);
                            }
                        }
                        ((MediaFireFolder)m_parentFolder).LoadChildren(false);
                        // Cleared here, after this method has already updated the folder's file
                        // list itself.
                        base.RefreshFolderOnFinish = false;
                        return true;
                    }
                    Thread.Sleep(i * 300);
                    if (i >= 60)
                    {
                        flag = true;
                    }
                }
            }
            return false;
        }
    }
}
