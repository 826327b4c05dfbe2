/*
 * Uploads a file to MediaFire in fixed-size units. A resumable check returns the unit count, the
 * unit size and a bitmap of the units the server already holds. Each missing unit goes out as its
 * own POST, carrying its index and its SHA-256. StartUpload hashes the whole file if no hash was
 * given, runs that check, and tries an instant upload by hash when the file is resumable. It then
 * seeds progress from the bitmap and sends the lowest missing unit. After each unit,
 * m_FinishUpload reads the reply, refreshes the bitmap and calls m_PerformUpload again. This
 * repeats until no unit is missing, and then m_PollUpload waits for the server and adds the file
 * to the parent folder's list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CloudClient.Export;
using CloudClient.Model;
using CloudClient.Export.CredentialsProviders;
using System.Net;
using System.IO;
using CloudClientCloudMediaFire;
using CloudFiles;
using System.Drawing;
using System.Threading;
using System.Security.Cryptography;
using System.Web;
using System.Web.Script;
using System.Web.Script.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace Uploaders
{
    internal class ChunkedUploader : IHttpUploader
    {
        #region Variables initialization


        private ICloudFolder m_parentFolder;
        /// <summary>
        /// Bytes per unit, parsed from the server's chunk_size.
        /// </summary>
        private int m_unitSize;
        /// <summary>
        /// Unit count parsed from the server reply; m_parseUpload trims the bitmap to this many
        /// bits.
        /// </summary>
        private int m_hashCount;
        /// <summary>
        /// Index of the unit being sent, or -1 when every bit is set.
        /// </summary>
        private int m_currentHashNumber;
        /// <summary>
        /// Bit i set means the server already holds unit i.
        /// </summary>
        private System.Collections.BitArray m_hashesBitmap;
        /// <summary>
        /// Lowercase hex SHA-256 of the whole file, sent as quickkey and as the x-filehash header.
        /// </summary>
        private string m_fileHash;
        /// <summary>
        /// Last byte offset of the current unit; m_GetMoreData stops reading once the stream
        /// position passes it.
        /// </summary>
        private long m_currentHashEnd;
        /// <summary>
        /// Key taken from the last unit reply and used by m_PollUpload.
        /// </summary>
        private string m_pollKey;
        private bool m_isResume;
        /// <summary>
        /// Base target for unit POSTs; the query string is appended to it without a separator.
        /// </summary>
        private string m_uploadUrl;

        #endregion

        /// <summary>
        /// Implements chunked uploading of files
        /// </summary>
        /// <param name="p_parentFolder">Destination folder</param>
        /// <param name="p_streamToUpload">Source stream of the file to upload</param>
        /// <param name="p_fileName">Destination file name</param>
        /// <param name="p_streamSize">Size of the byte stream content</param>
        public ChunkedUploader(ICloudFolder p_parentFolder, Stream p_streamToUpload, String p_fileName, Int64 p_streamSize, 
            DateTime p_createdTime, DateTime p_updatedTime, string p_hash)
            : base(p_streamToUpload, p_fileName, p_streamSize, p_createdTime, p_updatedTime, p_hash)
        {
            m_parentFolder = p_parentFolder;
            m_fileHash = p_hash;
        }

        #region Helper methods

        /// <summary>
        /// Seeks to the start and hashes to the end, returning 64 lowercase hex characters with no
        /// dashes; the stream is left at its end.
        /// </summary>
        internal static string ComputeFileHash(Stream p_inputStream)
        {
            p_inputStream.Seek(0, SeekOrigin.Begin);
            SHA256Managed sha256 = new SHA256Managed();
            return BitConverter.ToString(sha256.ComputeHash(p_inputStream)).Replace("-", String.Empty).ToLower();
        }

        /// <summary>
        /// Hashes a buffer of p_bytesToRead bytes filled by one Read from p_startPosition, and
        /// leaves the stream past that range.
        /// </summary>
        private string ReadHash(Int64 p_startPosition, Int64 p_bytesToRead)
        {
            m_InputStream.Seek(p_startPosition, SeekOrigin.Begin);
            Byte[] hashContainer = new Byte[p_bytesToRead];
            m_InputStream.Read(hashContainer, 0, (Int32)p_bytesToRead);
            SHA256Managed sha2 = new SHA256Managed();
            return BitConverter.ToString(sha2.ComputeHash(hashContainer)).Replace("-", String.Empty).ToLower();
        }



        /// <summary>
        /// Registers the file by its hash through add_web_upload without sending any bytes. It
        /// succeeds only if the raw reply contains the exact text "result": "Success" with that
        /// spacing. It then closes the input, sets progress to the full size and raises progress
        /// and completion. There is no time-zone fallback here, so a missing zone, like any other
        /// exception, returns false.
        /// </summary>
        private Boolean m_UploadInstant(String p_quickKey)
        {
            try
            {
                DateTime updated = m_UpdatedTime;
                updated = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(updated, "Europe/Madrid");
                String uploadedTime = updated.ToString("yyyy-MM-dd HH:mm:ss");

                String remoteUri = "https://www.mediafire.com/api/upload/add_web_upload.php";
                String postData = "file_size=" + m_Size + "&filename=" + HttpUtility.UrlEncode(m_Filename) + "&mtime=" + HttpUtility.UrlEncode(uploadedTime) + "&quickkey=" + p_quickKey + "&folder_key=" + m_parentFolder.Id + "&session_token=" + ((CloudProviderMediaFire)m_parentFolder.CloudProvider).GetSessionToken() + "&response_format=json";

                using (WebClient client = new WebClient())
                {
                    if (!client.UploadString(remoteUri, postData).Contains("\"result\": \"Success\""))
                    {
                        return false;
                    }

                    // Closed because no bytes from this stream will be sent.
                    m_InputStream.Close();
                    m_TotalWritten = m_Size;
                    m_SessionReceived = m_Size;
                }

                OnUploadProgressChanged(this, new TransferProgressChangedEventArgs(m_TotalWritten, m_Size, m_SessionReceived));
                OnUploadFileCompleted(new System.ComponentModel.AsyncCompletedEventArgs(null, false, this));
            }
            catch
            {
                return false;
            }
            return true;
        }



        /// <summary>
        /// Polls with m_pollKey until status "99". A non-empty error or a result starting with "-"
        /// returns false. After the n-th unfinished poll it sleeps n seconds, so 60 polls sleep
        /// 1+…+60 = 1,830 s, about 30.5 minutes, before it returns false.
        /// </summary>
        private Boolean m_PollUpload()
        {
            using (WebClient client = new WebClient())
            {
                String remoteUrl = "https://www.mediafire.com/api/upload/poll_upload.php";
                String queryString = "?key=" + m_pollKey + "&session_token=" + ((CloudProviderMediaFire)m_parentFolder.CloudProvider).GetSessionToken() + "&response_format=json";

                Boolean success = false;
                Int32 pollCount = 1;

                while (!success)
                {
                    String pollResponse = client.DownloadString(remoteUrl + queryString);

                    Dictionary<String, Object> convertedValue = (Dictionary<String, Object>)new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize(pollResponse, typeof(Dictionary<String, Object>));
                    convertedValue = (Dictionary<String, Object>)convertedValue["response"];
                    convertedValue = (Dictionary<String, Object>)convertedValue["doupload"];

                    if ((convertedValue.ContainsKey("error") && !String.IsNullOrEmpty(convertedValue["error"] as String))
                        || ((convertedValue["result"] as String).StartsWith("-")))
                    {
                        return false;
                    }

                    if ((convertedValue["status"] as String) == "99")
                    {
                        ICloudFile file = new MediaFireFile(convertedValue, m_parentFolder);
                        if (m_parentFolder.Files != null)
                        {
                            // Under a lock on the list, a file with the same name is replaced; a
                            // null list is skipped.
                            lock (m_parentFolder.Files)
                            {
                                ICloudFile oldFile = m_parentFolder.Files.Find((ICloudFile x) => x.Name == file.Name);

                                if (oldFile != null)
                                {
                                    m_parentFolder.Files.Remove(oldFile);
                                }

                                m_parentFolder.Files.Add(file);
                            }
                        }
                        RefreshFolderOnFinish = false;

                        return true;
                    }

                    Thread.Sleep(pollCount * 1000);
                    pollCount++;
                    if (pollCount > 60)
                    {
                        success = true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Reads the word list under "bitmap" in the passed object; callers pass rupload["bitmap"],
        /// so the words sit one level deeper. Each word becomes two bytes in the machine's byte
        /// order, and BitArray takes the lowest bit of each byte first. On little-endian machines
        /// word w bit b is unit w×16+b, so a single word "5" marks units 0 and 2 as present.
        /// Setting Length to m_hashCount drops extra bits or pads with false.
        /// </summary>
        private void m_parseUpload(Dictionary<String, Object> uploadMainObject)
        {
            List<Byte> bigBitByte = new List<Byte>();

            foreach (Object part in CloudProviderMediaFire.ConvertToArray(uploadMainObject["bitmap"]))
            {
                Byte[] primitiveByte = BitConverter.GetBytes(UInt16.Parse(part as string));
                bigBitByte.AddRange(primitiveByte);
            }

            Byte[] bitmap = bigBitByte.ToArray();

            m_hashesBitmap = new System.Collections.BitArray(bitmap);
            m_hashesBitmap.Length = m_hashCount;
        }



        /// <summary>
        /// Posts name, size and, when known, the hash as quickkey to the resumable endpoint, and
        /// stores the resumable flag and upload target. It returns true only when the server
        /// reports the file already present, and completes without sending data. Otherwise it loads
        /// unit count, unit size and bitmap and returns false so the caller goes on.
        /// </summary>
        private Boolean m_ResumeUpload()
        {
            String remoteUri = "https://www.mediafire.com/api/upload/resumable.php";

            String postData;
            if (!String.IsNullOrEmpty(m_fileHash))
            {
                postData = "filename=" + HttpUtility.UrlEncode(m_Filename) + "&size=" + m_Size + "&quickkey=" + m_fileHash + "&folder_key=" + m_parentFolder.Id + "&session_token=" + ((CloudProviderMediaFire)m_parentFolder.CloudProvider).GetSessionToken() + "&response_format=json";
            }
            else
            {
                postData = "filename=" + HttpUtility.UrlEncode(m_Filename) + "&size=" + m_Size + "&folder_key=" + m_parentFolder.Id + "&session_token=" + ((CloudProviderMediaFire)m_parentFolder.CloudProvider).GetSessionToken() + "&response_format=json";
            }

            using (WebClient client = new WebClient())
            {
                String response = client.UploadString(remoteUri, postData);

                Dictionary<String, Object> convertedValue = (Dictionary<String, Object>)new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize(response, typeof(Dictionary<String, Object>));
                convertedValue = (Dictionary<String, Object>)convertedValue["response"];

                Boolean isError = (convertedValue["result"] as String) == "yes";
                // StartUpload tries the instant upload only when this flag is set.
                m_isResume = (convertedValue["resumable"] as String) == "yes";

                Dictionary<String, Object> request = (convertedValue["request"] as Dictionary<String, Object>);
                m_uploadUrl = (String)request["hash"];

                if (isError)
                {
                    throw new Exception("Resumable failed");
                }

                // All five conditions must hold for the upload to be treated as done with nothing
                // sent.
                if (((m_isResume) && ((convertedValue["isimage"] as String) == "yes")) && ((convertedValue["instant"] as String) == "yes") && ((convertedValue["duplicate"] as String) == "yes") && ((convertedValue["filedeleted"] as String) == "new"))
                {
                    m_InputStream.Close();
                    m_TotalWritten = m_Size;
                    m_SessionReceived = m_Size;

                    OnUploadProgressChanged(this, new TransferProgressChangedEventArgs(m_TotalWritten, m_Size, m_SessionReceived));
                    OnUploadFileCompleted(new System.ComponentModel.AsyncCompletedEventArgs(null, false, this));
                    return true;
                }

                convertedValue = (Dictionary<String, Object>)convertedValue["rupload"];

                m_hashCount = Int32.Parse((convertedValue["chunk_port"] as String));
                m_unitSize = Int32.Parse((convertedValue["chunk_size"] as String));

                m_parseUpload((Dictionary<String, Object>)convertedValue["bitmap"]);
            }
            return false;
        }



        /// <summary>
        /// Picks the lowest unset bit as the next unit and sends it as one POST, returning true
        /// once the body has started. When no bit is unset it polls instead, raises completion and
        /// returns true; a failed poll returns false.
        /// </summary>
        private Boolean m_PerformUpload()
        {
            m_currentHashNumber = -1;

            for (Int32 i = 0; i < m_hashesBitmap.Count; i++)
            {
                if (m_hashesBitmap[i] == false)
                {
                    m_currentHashNumber = i;
                    break;
                }
            }

            if (m_currentHashNumber == -1)
            {
                if (!m_PollUpload())
                {
                    return false;
                }
                OnUploadFileCompleted(new System.ComponentModel.AsyncCompletedEventArgs(null, false, this));
                return true;
            }

            if (m_Cancelled)
            {
                return false;
            }

            // Example with unit size 1000 and m_Size 2500: unit 0 spans 0–999 and sends 1000
            // bytes. Unit 2 starts at 2000, its end 2999 is at or past 2500, so the end becomes
            // 2500 and 500 bytes are sent.
            Int64 m_currentHashStart = (Int64)m_currentHashNumber * m_unitSize;
            m_currentHashEnd = m_currentHashStart + m_unitSize - 1;
            Int64 bytesToUpload = m_unitSize;

            if (m_currentHashEnd >= m_Size)
            {
                m_currentHashEnd = m_Size;
                bytesToUpload = m_currentHashEnd - m_currentHashStart;
            }

            String currentHash = ReadHash(m_currentHashStart, bytesToUpload);
            // ReadHash moved the position past the unit, so it is set back to the unit start
            // before the body is streamed.
            m_InputStream.Seek(m_currentHashStart, SeekOrigin.Begin);

            String remoteUri = m_uploadUrl;

            DateTime updated = m_UpdatedTime;
            try
            {
                updated = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(updated, "Europe/Madrid");
            }
            catch (TimeZoneNotFoundException)
            {
                updated = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(updated, "Romance Standard Time");
            }
            String uploadedTime = updated.ToString("yyyy-MM-dd HH:mm:ss");

            String postData = "folder_key=" + m_parentFolder.Id + "&mtime=" + HttpUtility.UrlEncode(uploadedTime) + "&session_token=" + ((CloudProviderMediaFire)m_parentFolder.CloudProvider).GetSessionToken() + "&response_format=json";
            remoteUri += postData;

            m_HTTPRequest = (HttpWebRequest)WebRequest.Create(remoteUri);
            // Here the filename header is sent without URL encoding.
            m_HTTPRequest.Headers.Add("x-filename", m_Filename);
            m_HTTPRequest.Headers.Add("x-filehash", m_fileHash);
            m_HTTPRequest.Headers.Add("x-filesize", m_Size.ToString());
            // Index and size of this unit plus its own hash, alongside the whole-file hash and
            // size.
            m_HTTPRequest.Headers.Add("x-unit-id", m_currentHashNumber.ToString());
            m_HTTPRequest.Headers.Add("x-unit-size", bytesToUpload.ToString());
            m_HTTPRequest.Headers.Add("x-unit-hash", currentHash);
            m_HTTPRequest.UserAgent = "MediaFireDesktop_Roe_0.0.65410.0,2015-05-04_v0.9.28-37_(dist:99) Windows-5.1.2600_Service_pack_2 hwcrc:HWCRC_PLACEHOLDER,2015-03-24_ffid:FFID_PLACEHOLDER";
            m_HTTPRequest.AllowWriteStreamBuffering = false;
            m_HTTPRequest.ContentType = "application/octet-stream";
            m_HTTPRequest.Method = "POST";
            m_HTTPRequest.KeepAlive = true;
            m_HTTPRequest.ReadWriteTimeout = 260000;
            m_HTTPRequest.Timeout = 86400000;
            m_HTTPRequest.ServicePoint.Expect100Continue = false;
            // Only this unit's bytes form the body, so m_GetMoreData must yield exactly
            // bytesToUpload bytes.
            m_HTTPRequest.ContentLength = bytesToUpload;

            m_UploadStream = m_HTTPRequest.GetRequestStream();

            m_ContinueUpload();

            return true;
        }
        #endregion

        #region Upload related methods

        /// <summary>
        /// Entry point. It returns true if the file finished at once or the first unit started, and
        /// false when cancelled or when m_PerformUpload finds nothing it can send.
        /// </summary>
        public override Boolean StartUpload()
        {
            // Without a seekable stream no hash is computed, and the resumable request goes
            // without a quickkey.
            if (String.IsNullOrEmpty(m_fileHash) && m_InputStream.CanSeek)
            {
                m_fileHash = ComputeFileHash(m_InputStream);
            }

            if (m_Cancelled)
            {
                return false;
            }

            if (m_ResumeUpload())
            {
                return true;
            }

            if (m_isResume && m_UploadInstant(m_fileHash))
            {
                return true;
            }

            Int64 initialProgress = 0;
            // Starting progress adds a full m_unitSize for each unit the server already holds.
            foreach (Boolean part in m_hashesBitmap)
            {
                if (part)
                {
                    initialProgress += m_unitSize;
                }
            }

            m_TotalWritten = initialProgress;
            m_SessionReceived = initialProgress;
            
            return m_PerformUpload();
        }

        /// <summary>
        /// For seekable streams it reads at most 40,960 bytes and never past m_currentHashEnd. For
        /// example, with the end at 999 and the position at 980, 20 bytes are requested. Once the
        /// position is past the end it returns 0. Non-seekable streams use the base implementation.
        /// </summary>
        protected override Int32 m_GetMoreData()
        {
            if (!m_InputStream.CanSeek)
            {
                return base.m_GetMoreData();
            }

            Int64 remaining = m_currentHashEnd - m_InputStream.Position + 1;
            return remaining > 0 ? m_InputStream.Read(m_SendBuffer, 0, remaining > 40960 ? 40960 : (Int32)remaining) : 0;
        }

        /// <summary>
        /// Runs after each unit body has been written. It closes the request stream, reads the JSON
        /// reply and keeps doupload.key for polling. On "Error" it passes the message to
        /// m_AsyncError. Otherwise it refreshes the bitmap and sends the next unit, which links the
        /// units into one chain. Any exception ends in m_AsyncError.
        /// </summary>
        protected override void m_FinishUpload()
        {
            try
            {
                WebResponse response = null;
                try
                {
                    m_UploadStream.Close();
                    response = m_HTTPRequest.GetResponse();

                    Stream resStream = response.GetResponseStream();
                    StreamReader reader = new StreamReader(resStream);
                    String processed = reader.ReadToEnd();
                    response.Close();
                    reader.Close();
                    resStream.Close();

                    Dictionary<String, Object> convertedValue = (Dictionary<String, Object>)((Dictionary<String, Object>)new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize(processed, typeof(Dictionary<String, Object>)))["response"];
                    Dictionary<String, Object> value = (Dictionary<String, Object>)convertedValue["doupload"];

                    m_pollKey = value["key"] as String;

                    // The poll key is stored before this check, so it is already set even when the
                    // reply reports an error.
                    if ((convertedValue["result"] as String) == "Error")
                    {
                        m_AsyncError(new Exception(convertedValue["message"] as String));
                        return;
                    }
                    convertedValue = (Dictionary<String, Object>)convertedValue["rupload"];
                    m_parseUpload((Dictionary<String, Object>)convertedValue["bitmap"]);

                    if (m_Cancelled)
                    {
                        return;
                    }
                    // Its return value is ignored; the call reloads bitmap, unit size, unit count
                    // and upload target from the server before the next unit is picked.
                    m_ResumeUpload();

                    if (m_Cancelled)
                    {
                        return;
                    }

                    // True here means either that the next unit started or that the final poll
                    // finished.
                    if (!m_PerformUpload())
                    {
                        m_AsyncError(new Exception("Not uploaded"));
                        return;
                    }
                }
                catch (WebException eWEx)
                {
                    // The error body is read and discarded before the exception is rethrown to the
                    // outer handler, which passes it to m_AsyncError.
                    if (eWEx.Response != null)
                    {
                        using (Stream resStream = eWEx.Response.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(resStream))
                            {
                                reader.ReadToEnd();
                            }
                        }
                    }
                    throw eWEx;
                }
            }
            catch (Exception eEx)
            {
                m_AsyncError(eEx);
                return;
            }
        }
        #endregion
    }
}
