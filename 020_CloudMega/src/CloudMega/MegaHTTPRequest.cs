/*
 * Uploads a file to a Mega cloud folder through two requests sent via the provider's
 * DoMegaRequest. StartUpload gets an upload URL for the file size, replaces the input stream with
 * a MegaEncryptStream and opens a streaming HTTP request, then hands over to
 * base.m_ContinueUpload. m_FinishUpload reads the upload handle and builds encrypted attributes
 * and a packed key from the encrypt stream. It then registers the node and adds the returned file
 * to the folder. Both methods put the original input stream back in m_InputStream. MegaWebClient
 * is a WebClient with a long timeout and automatic response decompression.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using CloudClient.Model;
using CloudMega;
using System.Threading;
using System.Text.RegularExpressions;
using System.Web;

namespace CloudMega
{
    class MegaWebClient : WebClient
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override WebRequest GetWebRequest(Uri address) {
            // Timeout is in milliseconds, so 1200000 allows 20 minutes per request, and gzip or
            // deflate responses are inflated before they are read.
            var request = base.GetWebRequest(address) as HttpWebRequest;
            request.Timeout = 1200000;
            request.Headers.Add(HttpRequestHeader.AcceptEncoding, StringTable.Get(3552));
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            return request;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MegaWebClient() {
        }
    }

    class MegaFileUploader : IHttpUploader
    {
        private ICloudFolder m_Folder;
        private MegaEncryptStream m_EncryptStream;
        private System.IO.Stream m_OriginalInputStream;
        /// <summary>
        /// Keeps the folder, which later supplies the provider, the target id and the same-name
        /// lookup.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MegaFileUploader(ICloudFolder folder, Stream inputStream, string filename, long size, DateTime created, DateTime modified) : base(inputStream, filename, size, created, modified, "") {
            this.m_Folder = folder;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override bool StartUpload() {
            this.m_HTTPRequest = null;
            this.m_UploadStream = null;
            try {
                // The request text carries the plain file size between two fixed strings.
                string request = StringTable.Get(3990) + this.m_Size.ToString() + StringTable.Get(2928);
                string response = ((CloudProviderMega)((ICloudItem)this.m_Folder).CloudProvider).DoMegaRequest(request);
                // Either error prefix ends the call before any stream is swapped, so nothing needs
                // restoring.
                if (response.StartsWith(StringTable.Get(560)) || response.StartsWith(StringTable.Get(2386))) {
                    return false;
                }
                // From here the base uploader reads ciphertext through m_InputStream, and the
                // original stream is kept so it can be put back later.
                var encryptStream = new MegaEncryptStream(this.m_InputStream);
                this.m_EncryptStream = encryptStream;
                var originalStream = this.m_InputStream;
                this.m_OriginalInputStream = originalStream;
                this.m_InputStream = encryptStream;
                // A failed match makes Result throw, which lands in the catch below.
                string uploadUrl = Regex.Match(response, StringTable.Get(4022)).Result(StringTable.Get(2448));
                var httpRequest = WebRequest.Create(uploadUrl) as HttpWebRequest;
                this.m_HTTPRequest = httpRequest;
                httpRequest.Method = StringTable.Get(4076);
                this.m_HTTPRequest.KeepAlive = false;
                // Both values are in milliseconds: 260 seconds for each read or write, and 24
                // hours for the whole request.
                this.m_HTTPRequest.ReadWriteTimeout = 260000;
                this.m_HTTPRequest.Timeout = 86400000;
                this.m_HTTPRequest.ContentLength = this.m_Size;
                this.m_HTTPRequest.ContentType = StringTable.Get(4088);
                this.m_HTTPRequest.UserAgent = StringTable.Get(4140);
                this.m_HTTPRequest.Expect = "";
                // With write buffering off, the body streams straight out, so ContentLength must
                // be set beforehand and must equal the byte count written later.
                this.m_HTTPRequest.AllowWriteStreamBuffering = false;
                this.m_UploadStream = this.m_HTTPRequest.GetRequestStream();
                base.m_ContinueUpload();
            } catch {
                // Restores the plain stream only if the swap already happened, because earlier
                // failures leave m_InputStream untouched.
                if (this.m_EncryptStream != null && (object)this.m_InputStream == this.m_EncryptStream) {
                    this.m_InputStream = this.m_OriginalInputStream;
                }
                return false;
            }
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void m_FinishUpload() {
            string uploadHandle = "";
            try {
                // Closing the request stream ends the body, and the response text is the upload
                // handle used in the registration request.
                this.m_UploadStream.Close();
                WebResponse webResponse = this.m_HTTPRequest.GetResponse();
                Stream responseStream = webResponse.GetResponseStream();
                var reader = new StreamReader(responseStream);
                uploadHandle = reader.ReadToEnd();
            } catch (Exception ex) {
                this.m_AsyncError(ex);
                return;
            }

            string attributes = StringTable.Get(4324) + this.m_Filename + StringTable.Get(2620);
            byte[] encryptedAttributes = MegaCrypto.EncryptAttributes(attributes, this.m_EncryptStream.GetFileKey());

            // Packs 32 bytes: bytes 0 to 7 are key XOR IV and bytes 8 to 15 are key XOR meta MAC,
            // then the raw IV and MAC follow at 16 to 31. For example, byte 0 is key[0]^iv[0],
            // byte 16 is iv[0], byte 8 is key[8]^mac[0] and byte 24 is mac[0].
            byte[] fileKey = new byte[32];
            for (int i = 0; i < 8; i++) {
                fileKey[i] = (byte)(this.m_EncryptStream.GetFileKey()[i] ^ this.m_EncryptStream.GetIV()[i]);
                fileKey[i + 16] = this.m_EncryptStream.GetIV()[i];
            }
            for (int i = 8; i < 16; i++) {
                fileKey[i] = (byte)(this.m_EncryptStream.GetFileKey()[i] ^ this.m_EncryptStream.GetMetaMac()[i - 8]);
                fileKey[i + 16] = this.m_EncryptStream.GetMetaMac()[i - 8];
            }

            // Key, IV and MAC are all read before the encrypt stream is closed.
            this.m_EncryptStream.Close();
            this.m_InputStream = this.m_OriginalInputStream;

            var provider = (CloudProviderMega)((ICloudItem)this.m_Folder).CloudProvider;
            // The packed key is encrypted with the master key and sent as URL-safe Base64 with the
            // attributes, folder id and upload handle.
            byte[] encryptedKey = MegaCrypto.EncryptKey(fileKey, provider.GetMasterKey());
            string request = StringTable.Get(2878) + ((ICloudItem)this.m_Folder).Id + StringTable.Get(4348) + uploadHandle + StringTable.Get(4378) + MegaUtils.Base64UrlEncode(encryptedAttributes) + StringTable.Get(3486) + MegaUtils.Base64UrlEncode(encryptedKey) + StringTable.Get(3506);
            string response = provider.DoMegaRequest(request);
            if (response.StartsWith(StringTable.Get(560)) || response.StartsWith(StringTable.Get(2386))) {
                this.m_AsyncError(new Exception(StringTable.Get(4412)));
                return;
            }

            // An older same-name file is deleted only after registration succeeds, so a rejected
            // registration keeps the old copy.
            ICloudFile existingFile = this.m_Folder.GetFileByName(this.m_Filename);
            if (existingFile != null) {
                ((ICloudItem)existingFile).Delete();
            }

            var serializer = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
            object result = serializer.DeserializeObject(response);
            // Expects a JSON array whose first element holds a node list, and the first node
            // becomes the local MegaFile.
            var resultItem = ((object[])result)[0] as Dictionary<string, object>;
            var nodes = (object[])resultItem[StringTable.Get(3292)];
            var node = (Dictionary<string, object>)nodes[0];
            var newFile = new MegaFile(node, this.m_Folder);
            this.m_Folder.Files.Add(newFile);
            // The new file is already in Files, so no folder refresh is requested, and the event
            // reports no error and no cancellation.
            this.RefreshFolderOnFinish = false;
            this.OnUploadFileCompleted(new AsyncCompletedEventArgs(null, false, this));
        }
    }
}
