/*
 * Uploads a stream to the parent folder's cloud provider as a multipart HTTP request body, either
 * replacing the content of an existing file with the same name or creating a new file. StartUpload
 * opens a chunked request, writes the leading boundary and part headers, then calls
 * m_ContinueUpload; m_FinishUpload later writes the closing boundary. A successful JSON response
 * becomes a new file entry that replaces any same-named entry in the folder's cached list, while
 * error responses are scanned with two regex patterns and turned into an exception. The boundary
 * field is set by StartUpload and reused by m_FinishUpload, so StartUpload must run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Linq;
using CloudClient.Model;
using CloudAmazon;
using Items;

namespace CloudUploads
{
    internal class AmazonMultipartUploader : IHttpUploader
    {
        /// <summary>
        /// Used to find an existing file by name, to supply the folder Id for new-file metadata,
        /// and to receive the new file entry after the response.
        /// </summary>
        private ICloudFolder parentFolder;

        /// <summary>
        /// Created anew on each StartUpload call, and m_FinishUpload must close the body with this
        /// same value.
        /// </summary>
        private string boundary;

        public AmazonMultipartUploader(ICloudFolder folder, Stream stream, string fileName, long size, DateTime created, DateTime modified)
            : base(stream, fileName, size, created, modified, "")
        {
            this.parentFolder = folder;
        }

        public override bool StartUpload()
        {
            // Cleared first so that a failed attempt leaves no request or stream from an earlier
            // call.
            this.m_HTTPRequest = null;
            this.m_UploadStream = null;
            try
            {
                ICloudFile file = this.parentFolder.GetFileByName(this.m_Filename);
                string url;
                string method;
                // An existing file gets a request addressed by its Id and only the file part; a
                // new file gets a metadata part naming the file and the parent folder Id before
                // the file part.
                if (file != null)
                {
                    url = (this.parentFolder.CloudProvider as CloudProviderAmazon).ContentUrl + eN.EncodedStrings.qZH(0) + file.Id + eN.EncodedStrings.qZH(16);
                    method = eN.EncodedStrings.qZH(388);
                }
                else
                {
                    url = (this.parentFolder.CloudProvider as CloudProviderAmazon).ContentUrl + eN.EncodedStrings.qZH(2438);
                    method = eN.EncodedStrings.qZH(498);
                }
                string text = eN.EncodedStrings.qZH(2498) + this.m_Filename + eN.EncodedStrings.qZH(2520) + this.parentFolder.Id + eN.EncodedStrings.qZH(1062);
                // Built from the current tick count, so calls made at different moments get
                // different boundaries.
                this.boundary = eN.EncodedStrings.qZH(2580) + DateTime.Now.Ticks.ToString(eN.EncodedStrings.qZH(2638));
                byte[] bytes = Encoding.ASCII.GetBytes(eN.EncodedStrings.qZH(2644) + this.boundary + eN.EncodedStrings.qZH(2656));
                string format = eN.EncodedStrings.qZH(2664);
                string s = string.Format(format, eN.EncodedStrings.qZH(2766), text);
                byte[] bytes2 = Encoding.UTF8.GetBytes(s);
                string format2 = eN.EncodedStrings.qZH(2786);
                string s2 = string.Format(format2, eN.EncodedStrings.qZH(2952), this.m_Filename, eN.EncodedStrings.qZH(2970));
                byte[] bytes3 = Encoding.UTF8.GetBytes(s2);
                this.m_HTTPRequest = (HttpWebRequest)WebRequest.Create(url);
                // Chunked sending without write buffering lets file bytes go out as they are
                // written, without holding the whole body in memory.
                this.m_HTTPRequest.SendChunked = true;
                this.m_HTTPRequest.AllowWriteStreamBuffering = false;
                this.m_HTTPRequest.ContentType = eN.EncodedStrings.qZH(3022) + this.boundary;
                this.m_HTTPRequest.Headers.Add(eN.EncodedStrings.qZH(36), eN.EncodedStrings.qZH(66) + (this.parentFolder.CloudProvider as CloudProviderAmazon).GetAccessToken());
                this.m_HTTPRequest.Method = method;
                this.m_HTTPRequest.KeepAlive = false;
                // 260000 ms is about 4.3 minutes per read or write, and 86400000 ms is 24 hours
                // for the request.
                this.m_HTTPRequest.ReadWriteTimeout = 260000;
                this.m_HTTPRequest.Timeout = 86400000;
                this.m_UploadStream = this.m_HTTPRequest.GetRequestStream();
                // Body order: boundary, then for a new file the metadata part and another
                // boundary, then the file part header; the file bytes follow after this method
                // returns.
                this.m_UploadStream.Write(bytes, 0, bytes.Length);
                if (file == null)
                {
                    this.m_UploadStream.Write(bytes2, 0, bytes2.Length);
                    this.m_UploadStream.Write(bytes, 0, bytes.Length);
                }
                this.m_UploadStream.Write(bytes3, 0, bytes3.Length);
                m_ContinueUpload();
                return true;
            }
            catch
            {
            }
            // Reached when any step above throws.
            return false;
        }

        protected override void m_FinishUpload()
        {
            // Uses the same prefix and stored boundary as the opening one, with a different
            // suffix, and is written before the base class finishes the request.
            byte[] bytes = Encoding.ASCII.GetBytes(eN.EncodedStrings.qZH(2644) + this.boundary + eN.EncodedStrings.qZH(3086));
            this.m_UploadStream.Write(bytes, 0, bytes.Length);
            base.m_FinishUpload();
        }

        protected override bool m_ProcessResponse(string response)
        {
            JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer
            {
                MaxJsonLength = int.MaxValue
            };
            Dictionary<string, object> dictionary = javaScriptSerializer.Deserialize<Dictionary<string, object>>(response);
            // The cache is updated only when the folder's file list is already present.
            if (this.parentFolder.Files != null)
            {
              ICloudFile newFile = new AmazonFile(dictionary, this.parentFolder);

              lock (parentFolder.Files)
              {
                  List<ICloudFile> list = this.parentFolder.Files;
                  // Removing the first entry with the same name keeps a single entry for the
                  // uploaded name after an overwrite.
                  var toremove = list.FirstOrDefault(file => file.Name == newFile.Name);
                  if (toremove != null)
                      this.parentFolder.Files.Remove(toremove);

                  list.Add(newFile);

              }
            }
            // Cleared whether or not the cached list was updated.
            this.RefreshFolderOnFinish = false;
            return true;
        }

        /// <summary>
        /// Matching ignores case, and Singleline lets "." cross newlines; for example, pattern
        /// "code=(\d+)" with replacement "$1" on "code=42" returns "42", and any input that does
        /// not match returns "".
        /// </summary>
        internal static string ExtractRegexGroup(string input, string pattern, string replacement)
        {
            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match match = regex.Match(input);
            if (match.Success)
            {
                return match.Result(replacement);
            }
            return "";
        }

        protected override void m_ProcessErrorResponse(string response)
        {
            string item = AmazonMultipartUploader.ExtractRegexGroup(response, eN.EncodedStrings.qZH(3098), eN.EncodedStrings.qZH(3138));
            string item2 = AmazonMultipartUploader.ExtractRegexGroup(response, eN.EncodedStrings.qZH(3150), eN.EncodedStrings.qZH(3138));
            // When neither pattern matches, the method returns without throwing.
            if (item.Length > 0 || item2.Length > 0)
            {
                throw new Exception(item2 + eN.EncodedStrings.qZH(3196) + item);
            }
        }
    }
}
