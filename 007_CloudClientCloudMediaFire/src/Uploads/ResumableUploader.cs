/*
 * Uploads a file to MediaFire in units that the server tracks with a bitmap, so an interrupted
 * transfer can resume with only the missing units. StartUpload hashes the whole stream if no hash
 * was given, asks the server what it already has, and may finish at once without sending data.
 * Otherwise it sets progress from the units already held and sends the first missing one. Each
 * unit is its own multipart POST; m_FinishUpload reads the reply, refreshes the bitmap and starts
 * the next unit, so the units form a chain. When no unit is missing, the upload key is polled
 * until the server reports the stored file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Web.Script.Serialization;
using System.Web;
using System.ComponentModel;
using System.Collections;
using CloudClient.Export;
using System.Security.Cryptography;
using CloudClient.Model;
using CloudClientCloudMediaFire;
using MediaFire.Files;
namespace Uploads
{
    class ResumableUploader : IHttpUploader
    {
        ICloudFolder m_ParentFolder;
        /// <summary>
        /// Unit size in bytes and the unit count, both taken from the server's upload check.
        /// </summary>
        int chunk_size;
        int chunk_number;
        /// <summary>
        /// Index of the unit being sent, or -1 when every bit in bitmap is set.
        /// </summary>
        int next_chunk;
        /// <summary>
        /// Bit k is set when the server already holds unit k; its length is trimmed to
        /// chunk_number.
        /// </summary>
        System.Collections.BitArray bitmap;

        /// <summary>
        /// Lowercase hex SHA-256 of the whole file, passed in or computed in StartUpload; sent as
        /// key and as x-filehash.
        /// </summary>
        string m_HashString;
        /// <summary>
        /// Inclusive offset of the last byte of the current unit; m_GetMoreData stops reading past
        /// it.
        /// </summary>
        long m_End;
        string m_Boundary;
        /// <summary>
        /// Key from the latest unit reply, used when polling for the finished file.
        /// </summary>
        string paramsQuickKey;
        /// <summary>
        /// Set from in_account by each upload check; StartUpload uses it to try the resize request
        /// before sending data.
        /// </summary>
        bool fieldsContainHash;

        public ResumableUploader(ICloudFolder folder, Stream stream, string filename, long size, DateTime createdTime, DateTime updatedTime, string calculateHash)
            : base (stream, filename, size, createdTime, updatedTime, calculateHash)
        {
            m_ParentFolder = folder;
            m_HashString = calculateHash;
        }
        /// <summary>
        /// Hashes the whole stream from its start with SHA-256 and returns 64 lowercase hex digits;
        /// the stream is left at its end.
        /// </summary>
        internal static String ComputeFileHash(Stream s)
        {
            s.Seek(0, SeekOrigin.Begin);
            SHA256Managed sha256 = new SHA256Managed();

            byte[] bytes = sha256.ComputeHash(s);
            return BitConverter.ToString(bytes).Replace("-", string.Empty).ToLower();
        }
        /// <summary>
        /// Reads one unit into memory and hashes it the same way for the x-unit-hash header. This
        /// moves the stream position, so the caller seeks back to chunk_start before sending.
        /// </summary>
        private string CalculateChunkHash(long chunk_start, long chunk_size)
        {
            m_InputStream.Seek(chunk_start, SeekOrigin.Begin);
            byte[] chunkContent = new byte[chunk_size];
            m_InputStream.Read(chunkContent, 0, (int)chunk_size);
            SHA256Managed sha256 = new SHA256Managed();
            byte[] bytes = sha256.ComputeHash(chunkContent);
            string hash = BitConverter.ToString(bytes).Replace("-", string.Empty).ToLower();
            return hash;
        }
        /// <summary>
        /// Posts the file size, name, UTC time and whole-file hash to the resumable resize
        /// endpoint. A reply containing 'Success' anywhere counts as done: the input stream is
        /// closed, progress is reported at the full size and the completed event is raised without
        /// sending data. Any other reply, or an exception, returns false, and StartUpload goes on
        /// to send units.
        /// </summary>
        private bool StartResumableUpload(string hash)
        {
            try
            {
                DateTime UTCtime = m_UpdatedTime;
                UTCtime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(UTCtime, "UTC");
                string UTCTime = UTCtime.ToString("dd/MM/yyyy HH:mm:ss");


                String resumableUploadUrl = "https://www.mediafire.com/api/resumable/upload/resumable_resize_post.php";
                String resumableParams = "file_size=" +m_Size + "&filename=" + HttpUtility.UrlEncode(m_Filename)+"&created="+HttpUtility.UrlEncode(UTCTime)+ "&unit_hash="+hash+ "&folder_key=" +m_ParentFolder.Id + "&response_format=json&session_token=" + (m_ParentFolder.CloudProvider as CloudProviderMediaFire).GetSessionToken() + "&debug=1";
                WebClient c = new WebClient();
                string st = c.UploadString(resumableUploadUrl, resumableParams);
                if (!st.Contains("Success"))
                {
                    return false;
                }
                m_InputStream.Close();

                m_TotalWritten = m_Size;
                m_SessionReceived = m_Size;
                OnUploadProgressChanged(this, new TransferProgressChangedEventArgs(m_TotalWritten, m_Size, m_SessionReceived));
                OnUploadFileCompleted(new AsyncCompletedEventArgs(null, false, this));

                return true;

            }
            catch
            { return false; }
        }

        /// <summary>
        /// Polls with paramsQuickKey until the upload reports status 200; an error text or a result
        /// starting with '-' returns false. On success, the new file replaces any same-named entry
        /// in the parent's list, under a lock on that list.
        /// </summary>
        private bool ProcessResumableUploadLastresponse()
        {
            WebClient wc = new WebClient();
            string instantUploadURL = "https://www.mediafire.com/api/resumable/poll_upload.php";
            String resumableParams = "?quick_key=" + paramsQuickKey + "&response_format=json&session_token=" + (m_ParentFolder.CloudProvider as CloudProviderMediaFire).GetSessionToken() + "&debug=1";
            bool finished = false;
            int count = 1;
            while (!finished)
            {
                string st = wc.DownloadString(instantUploadURL + resumableParams);
                JavaScriptSerializer json_serializer = new JavaScriptSerializer();
                json_serializer.MaxJsonLength = Int32.MaxValue;
                Dictionary<string, object> reply = json_serializer.Deserialize<Dictionary<string, object>>(st);
                Dictionary<string, object> resumable_upload = (Dictionary<string, object>)reply["response"];
                Dictionary<string, object> doupload = (Dictionary<string, object>)resumable_upload["doupload"];
                if (!string.IsNullOrEmpty(doupload["error"] as string) || (doupload["result"] as string).StartsWith("-"))
                {

                    return false;
                }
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
                    RefreshFolderOnFinish = false;
                    return true;

                }
                else
                    Thread.Sleep(count * 1000);
                // Sleeps 1, 2, up to 60 seconds between polls. After the 60th poll the loop ends
                // with false, after about 1830 seconds of waiting in all.
                count++;
                if (count > 60)
                {
                    finished = true;
                }
            }
            return false;
        }

       
        /// <summary>
        /// Each bitmap entry is a decimal 16-bit word. Its bytes are appended in the machine's byte
        /// order, and BitArray reads the bits lowest first within each byte. On a little-endian
        /// machine, ["3","0"] gives bytes 03 00 00 00, which marks units 0 and 1 as held. Setting
        /// Length to chunk_number drops padding bits past the last unit, or adds false bits if
        /// there are too few words.
        /// </summary>
        private void ParseBitmap(Dictionary<string, object> bitmap_desc)
        {
            List<byte> final_bitmap = new List<byte>();
            ArrayList unit_hashes = (ArrayList)bitmap_desc["bitmap"];
            foreach (object unit in unit_hashes)
            {
                ushort result = ushort.Parse(unit as string);
                byte[] byte_hex = BitConverter.GetBytes(result);
                final_bitmap.AddRange(byte_hex);
            }
            {
                byte[] bit_array = final_bitmap.ToArray();
                bitmap = new System.Collections.BitArray(bit_array);
                bitmap.Length = chunk_number;
            }
        }
        /// <summary>
        /// Asks the server whether the file can be skipped and how it is split into units; the hash
        /// is sent as key only when one is known. A hash_exists of yes throws, and StartUpload
        /// passes that to its caller. The method returns true, after reporting full progress and
        /// completion, only when in_account, resumable_upload_possible, storage_limit_exceeded and
        /// storage_limit are yes and storage_available_space is no. Otherwise it stores the unit
        /// count, unit size and bitmap and returns false.
        /// </summary>
        private bool DoUploadCheck()
        {
            string url,postfields;
            if (m_HashString.Length > 0)
            {
                url = "https://www.mediafire.com/api/upload/upload_check.php";
                postfields = "filename=" + HttpUtility.UrlEncode(m_Filename) + "&size=" + m_Size + "&key=" + m_HashString + "&folder_key=" + m_ParentFolder.Id + "&response_format=json&session_token=" + (m_ParentFolder.CloudProvider as CloudProviderMediaFire).GetSessionToken() + "&debug=1";
            }
            else
            {
                 url = "https://www.mediafire.com/api/upload/upload_check.php";
                 postfields = "filename=" + HttpUtility.UrlEncode(m_Filename) + "&size=" + m_Size + "&folder_key=" + m_ParentFolder.Id + "&response_format=json&session_token=" + (m_ParentFolder.CloudProvider as CloudProviderMediaFire).GetSessionToken() + "&debug=1";
            }
            WebClient c = new WebClient();
            string st = c.UploadString(url, postfields);
            JavaScriptSerializer json_serializer = new JavaScriptSerializer();
            json_serializer.MaxJsonLength = Int32.MaxValue;
            Dictionary<string, object> reply = json_serializer.Deserialize<Dictionary<string, object>>(st);
            Dictionary<string, object> uploadCheck = (Dictionary<string, object>)reply["response"];

            bool needFiledCheck = (uploadCheck["hash_exists"] as string) == "yes";
            fieldsContainHash = (uploadCheck["in_account"] as string) == "yes";
            if ( needFiledCheck) {
                throw new Exception("File with same name exists");
            }
            if (fieldsContainHash && (uploadCheck["resumable_upload_possible"] as string) == "yes" && (uploadCheck["storage_limit_exceeded"] as string) == "yes" && (uploadCheck["storage_limit"] as string) == "yes" && (uploadCheck["storage_available_space"] as string) == "no")
            {
                
                m_InputStream.Close();
                m_TotalWritten = m_Size;
                m_SessionReceived = m_Size;
                OnUploadProgressChanged(this, new TransferProgressChangedEventArgs(m_TotalWritten, m_Size, m_SessionReceived));
                OnUploadFileCompleted(new AsyncCompletedEventArgs(null, false, this));
                return true;
            }

            uploadCheck = (Dictionary<string, object>)uploadCheck["resumable_upload"];
            {
                chunk_number = int.Parse(uploadCheck["number_of_units"] as string);
                chunk_size = int.Parse(uploadCheck["unit_size"] as string);
                ParseBitmap((Dictionary<string, object>)uploadCheck["bitmap"]);
            }
            return false;

        }

        /// <summary>
        /// Finds the lowest unit whose bit is clear and starts a POST carrying just that unit;
        /// m_ContinueUpload writes the data, and m_FinishUpload calls back here for the next unit.
        /// With no clear bit, it polls for the finished file and raises completion. Returns false
        /// on cancel, or on any exception before the body is handed off.
        /// </summary>
        private bool UploadResumableChunk()
        {
            try
            {
                next_chunk = -1;
                for (int k = 0; k < bitmap.Count; k++)
                {
                    if (!bitmap[k])
                    {
                        next_chunk = k;
                        break;
                    }  
                }
                if (next_chunk == -1)
                {
                    if (!ProcessResumableUploadLastresponse())
                        return false;
                    OnUploadFileCompleted(new AsyncCompletedEventArgs(null, false, this));
                    return true;
                }


                if (m_Cancelled)
                    return false;
                // With chunk_size 1048576 and next_chunk 2, the unit spans offsets 2097152 to
                // 3145727. For a 2500000-byte file m_End would pass the size, so it becomes
                // 2500000 and unit_size becomes 402848.
                long chunk_start = (long)next_chunk * chunk_size;
                m_End = chunk_start + chunk_size - 1;
                long unit_size = chunk_size;
                if (m_End >= m_Size)
                {
                    m_End = m_Size;
                    unit_size = m_End - chunk_start;
                }
                string unt_hash = CalculateChunkHash(chunk_start, unit_size);
                // Hashing moved the position, so it is set back to the unit's start before
                // m_GetMoreData reads from it.
                m_InputStream.Seek(chunk_start, SeekOrigin.Begin);
                String r = "https://www.mediafire.com/api/upload/resumable";
                DateTime UTCtime = m_UpdatedTime;
                UTCtime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(UTCtime, "UTC");
                string UTCTime = UTCtime.ToString("dd/MM/yyyy HH:mm:ss");
                string querystring2 = "?folder_key=" + m_ParentFolder.Id+ "&created=" + HttpUtility.UrlEncode(UTCTime)  + "&response_format=json&session_token=" + (m_ParentFolder.CloudProvider as CloudProviderMediaFire).GetSessionToken() + "&debug=1";
                r = r + querystring2;
                // Ten dashes plus the tick count in hex, so each unit request gets a new boundary.
                m_Boundary = "----------" + DateTime.Now.Ticks.ToString("x");

                byte[] formitembytes = System.Text.Encoding.ASCII.GetBytes("--" + m_Boundary + "\r\n");

                string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
                string formitem = string.Format(headerTemplate, "file", this.m_Filename, "application/octet-stream");
                byte[] boundaryformitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);

                

                m_HTTPRequest = (HttpWebRequest)(HttpWebRequest)WebRequest.Create(r);
                // The x- headers give the unit's index, size and hash, along with the whole file's
                // name, hash and size.
                m_HTTPRequest.Headers.Add("x-filename", this.m_Filename);
                m_HTTPRequest.Headers.Add("x-filehash", this.m_HashString);
                m_HTTPRequest.Headers.Add("x-filesize", this.m_Size.ToString());
                m_HTTPRequest.Headers.Add("x-unit-id", next_chunk.ToString());
                m_HTTPRequest.Headers.Add("x-unit-size", unit_size.ToString());
                m_HTTPRequest.Headers.Add("x-unit-hash", unt_hash);

                m_HTTPRequest.AllowWriteStreamBuffering = false;

                m_HTTPRequest.ContentType = "multipart/form-data; boundary=" + m_Boundary;
                m_HTTPRequest.Method = "POST";
                m_HTTPRequest.KeepAlive = false;

                m_HTTPRequest.ReadWriteTimeout = 260 * 1000;
                m_HTTPRequest.Timeout = 24 * 3600 * 1000;

                m_HTTPRequest.ServicePoint.Expect100Continue = false;
                // formitembytes is the boundary plus 4 bytes, and the closing line is the boundary
                // plus 6, so the second formitembytes.Length plus 2 covers the closing line. With
                // a 25-character boundary, that is 29 + 2 = 31 bytes.
                m_HTTPRequest.ContentLength = unit_size + formitembytes.Length + boundaryformitembytes.Length + formitembytes.Length + 2;

                m_UploadStream = m_HTTPRequest.GetRequestStream();
                m_UploadStream.Write(formitembytes, 0, formitembytes.Length);
                m_UploadStream.Write(boundaryformitembytes, 0, boundaryformitembytes.Length);
                m_ContinueUpload();
               
                
            }
            catch
            {
                return false;
            }
            return true;
        }

        public override bool StartUpload()
        {
            // Hashing needs a seekable stream; a non-seekable stream with no hash given keeps the
            // hash it was given.
            if (string.IsNullOrEmpty(m_HashString)&& m_InputStream.CanSeek)
            {
                m_HashString = ComputeFileHash(m_InputStream);
            }

            if (m_Cancelled)
            {
                return false;
            }
            // A true result means the server already has the file and completion was raised;
            // otherwise the unit layout and bitmap are now set.
            bool result = DoUploadCheck();
            if (result) { return true; }
            // When the account already holds this content, the resize request may finish without
            // sending data; if it fails, units are sent as usual.
            if (fieldsContainHash)
            {
                result = StartResumableUpload(m_HashString);
                if (result) { return true; }
            }
            // Progress starts from the units already held, counting a full chunk_size per set bit;
            // for example, 3 set bits of 1048576 give 3145728 bytes.
            long valid_written = 0;
            foreach (bool bit in bitmap)
            {
                if (bit)
                    valid_written += chunk_size;
            }
            m_TotalWritten = valid_written;
            m_SessionReceived = valid_written;
            return UploadResumableChunk();
        }

        /// <summary>
        /// Reads at most 0xA000 (40960) bytes per call and never past m_End, so only the current
        /// unit goes into the request body; with 50000 bytes left it reads 40960, then 9040.
        /// Returns 0 once the position is past m_End, and non-seekable streams use the base reader.
        /// </summary>
        protected override int m_GetMoreData()
        {
            if (!m_InputStream.CanSeek)
                return base.m_GetMoreData();
            long l = m_End - m_InputStream.Position + 1L;
            if (l > 0L)
                return m_InputStream.Read(m_SendBuffer, 0, l > 0x0A000L ? 0x0A000: (int)l);
            return 0;
        }

        protected override void m_FinishUpload()
        {
            // This closing boundary, on its own line after the unit, must match the length already
            // counted in ContentLength.
            byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + m_Boundary + "--");
            m_UploadStream.Write(boundarybytes, 0, boundarybytes.Length);
            try
            {

                WebResponse response = null;
                try
                {

                    // Closing the request stream ends the body before the response is read.
                    m_UploadStream.Close();
                    response = m_HTTPRequest.GetResponse();
                    Stream responseStream = response.GetResponseStream();
                    StreamReader sr = new StreamReader(responseStream);
                    string result = sr.ReadToEnd();
                    response.Close();
                    sr.Close();
                    responseStream.Close();
                   
                    JavaScriptSerializer json_serializer = new JavaScriptSerializer();
                    json_serializer.MaxJsonLength = Int32.MaxValue;
                    Dictionary<string, object> reply = json_serializer.Deserialize<Dictionary<string, object>>(result);
                    Dictionary<string, object> upload = (Dictionary<string, object>)reply["response"];
                    Dictionary<string, object> doUpload = (Dictionary<string, object>)upload["doupload"];
                    // The key is kept before the result is checked, and
                    // ProcessResumableUploadLastresponse polls with it once every unit is in.
                    paramsQuickKey = doUpload["key"] as string;
                    if ((upload["result"] as string) == "Error")
                    {
                        m_AsyncError(new Exception(upload["message"] as string));
                        return;
                    }
                    // The reply carries a fresh bitmap, which marks the unit just sent.
                    upload = (Dictionary<string, object>)upload["resumable_upload"];
                    ParseBitmap((Dictionary<string, object>)upload["bitmap"]);
                    if (m_Cancelled)
                    {
                        return;
                    }
                    // A second upload check refreshes the unit count, size and bitmap from the
                    // server; anything it throws reaches m_AsyncError through the outer catch.
                    DoUploadCheck();
                    if (m_Cancelled)
                    {
                        return;
                    }
                    // Starts the next missing unit, or polls for completion when none remain;
                    // since each unit's finish begins the next, the chain runs through here.
                    if (!UploadResumableChunk())
                    {
                        m_AsyncError(new Exception("UploadResumableChunk failed"));
                        return;
                    }
                }
                catch (WebException wexp)
                {
                    // The error body is read and discarded before the exception is thrown again;
                    // the outer catch then reports it through m_AsyncError.
                    if (wexp.Response != null)
                    {
                        using (Stream respon_stream = wexp.Response.GetResponseStream())
                        {
                            using (StreamReader resp_reader = new StreamReader(respon_stream))
                            {
                                resp_reader.ReadToEnd();
                            }
                        }
                    }
                    throw wexp;
                }

            }
            catch (Exception exp)
            {
                m_AsyncError(exp);
                return;
            }
        }
    }
}
