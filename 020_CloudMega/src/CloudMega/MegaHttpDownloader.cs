/*
 * Downloads a cloud file over HTTP into a caller-supplied stream, then decrypts that stream in
 * place once the download completes. StartDownload asks the provider for a download URL and opens
 * the response. It stores the output stream and start offset in inherited fields, which the
 * completion handler later reads back. The completion handler derives an AES-CTR key and nonce
 * from the file key and rewrites the stream block by block, reporting progress as it goes.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.ComponentModel;
using CloudClient.Model;
using CloudClient.Export;
using System.IO;

namespace CloudMega {
    class MegaHttpDownloader : IHttpDownloader {
        private ICloudFile m_File;

        public MegaHttpDownloader(ICloudFile file) {
            m_File = file;
        }

        public override bool StartDownload(Stream output, long startPoint) {
            var request = "cs" + m_File.Id + "dl";
            string response = ((CloudProviderMega)m_File.CloudProvider).DoMegaRequest(request);
            // A reply starting with "[" or "-" counts as failure, and false is returned before any
            // HTTP request is made.
            if (response.StartsWith("[") || response.StartsWith("-")) return false;

            var url = Regex.Match(response, @"[^""]+(?<=:"")https[^""]+").Result("$0");
            m_StartPoint = startPoint;
            m_OutputStream = output;
            m_HTTPRequest = null;
            m_HTTPResponse = null;

            try {
                m_HTTPRequest = (HttpWebRequest)WebRequest.Create(url);
                // A positive startPoint resumes a partial download by adding a range to the
                // request.
                if (startPoint > 0) Utils.AddRangeToHttpRequest(startPoint, m_HTTPRequest);
                m_HTTPRequest.Method = "GET";
                m_HTTPRequest.KeepAlive = false;
                m_HTTPRequest.ReadWriteTimeout = 160000;
                m_HTTPRequest.Timeout = 160000;
                m_HTTPResponse = (HttpWebResponse)m_HTTPRequest.GetResponse();

                m_ContinueDownload();
            } catch {
                return false;
            }
            return true;
        }

        #region Events

        protected override void OnDownloadFileCompleted(AsyncCompletedEventArgs e) {
            if (bool.Parse(VersionInformation.IsPremium)) {
            } else {
                try {
                    m_OutputStream.Seek(0, SeekOrigin.Begin);
                    byte[] key;
                    if (((MegaFile)m_File).GetFileKey() != null) {
                        key = Convert.FromBase64String(((MegaFile)m_File).GetFileKey());
                    } else {
                        key = MegaCrypto.DecryptKey(((MegaFile)m_File).k, ((CloudProviderMega)m_File.CloudProvider).GetMasterKey());
                    }
                    // The 256-bit key is split into eight 32-bit words. The AES key is the first
                    // four words XORed with the last four; for example, words 1 and 3 give 2. The
                    // nonce is words four and five followed by two zero words.
                    int[] keyWords = MegaCrypto.BytesToInts(key);
                    int[] parts = new int[]{keyWords[0] ^ keyWords[4], keyWords[1] ^ keyWords[5], keyWords[2] ^ keyWords[6], keyWords[3] ^ keyWords[7], keyWords[4], keyWords[5]};
                    byte[] aesKey = MegaCrypto.IntsToBytes(new int[]{parts[0], parts[1], parts[2], parts[3]});
                    int[] nonceWords = new int[]{parts[4], parts[5], 0, 0};
                    byte[] nonce = MegaCrypto.IntsToBytes(nonceWords);
                    int lastPercent = -1;
                    AesCtrCipher cipher = new AesCtrCipher(aesKey, nonce);
                    int bytesRead = 0;
                    byte[] buffer = new byte[128 * 1024];
                    do {
                        long readStart = m_OutputStream.Position;
                        bytesRead = m_OutputStream.Read(buffer, 0, buffer.Length);
                        long readEnd = m_OutputStream.Position;
                        if (bytesRead > 0) {
                            // The last short block is trimmed so that Transform sees only the
                            // bytes actually read.
                            if (bytesRead < buffer.Length) {
                                byte[] chunk = new byte[bytesRead];
                                Buffer.BlockCopy(buffer, 0, chunk, 0, bytesRead);
                                buffer = chunk;
                            }
                            byte[] decrypted = cipher.Transform(buffer);
                            // Each block is written back over its own ciphertext, and the position
                            // is then restored to the end of the read.
                            m_OutputStream.Seek(readStart, SeekOrigin.Begin);
                            m_OutputStream.Write(decrypted, 0, decrypted.Length);
                            m_OutputStream.Seek(readEnd, SeekOrigin.Begin);
                            // For example, 262144 of 1048576 bytes gives 25. An event is raised
                            // only when this whole percentage changes.
                            int percent = (int)(readEnd * 100 / m_OutputStream.Length);
                            if (percent != lastPercent) {
                                OnDownloadProgressChanged(this, new TransferProgressChangedEventArgs(readEnd, m_Filesize, readEnd));
                                lastPercent = percent;
                            }
                        }
                    } while (bytesRead > 0);
                } catch (Exception ex) {
                    // On error, the base completion is skipped.
                    m_AsyncError(ex);
                    return;
                }
                base.OnDownloadFileCompleted(e);
            }
        }

        #endregion
    }
}
