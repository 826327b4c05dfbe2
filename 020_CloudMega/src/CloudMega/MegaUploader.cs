using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using App.Mega.Files;
using CloudClient.Export;
using CloudClient.Model;
using Extensions;
using MegaCrypto;

namespace CloudMega
{
    /// <summary>
    /// Uploads a file encrypted as it is read, in the MAC's chunks, up to 10 at a time, then
    /// registers the upload as a file node of the folder. The part's own copy
    /// (CloudMega/MegaHTTPRequest.cs) builds its requests from hidden strings; this is the plain
    /// copy, moved here from the program's filler (001 AirExplorer/Items/ClientWrapperItem.cs) onto
    /// the shared model's and the part's names. The copy's fingerprint attribute ("c", from a class that
    /// stands nowhere) and its thumbnail upload are not carried over.
    /// </summary>
    internal class MegaUploader : IUploader
    {
        private const int MaxChunks = 10;
        private ICloudFolder folder;
        private MegaEncryptStream encryptStream;
        private Stream originalStream;
        private string uploadUrl;
        private long[] chunkSizes;
        private int chunkIndex;
        private long chunkOffset;
        private long uploaded;
        private bool failed;
        private bool cancelled;
        private List<MegaChunkUploader> chunks;

        public MegaUploader(ICloudFolder folder, Stream stream, string name, long size, DateTime created, DateTime modified)
            : base(stream, name, size, created, modified, "")
        {
            this.folder = folder;
            chunks = new List<MegaChunkUploader>();
        }

        private CloudProviderMega Provider
        {
            get { return (CloudProviderMega)folder.CloudProvider; }
        }

        public override bool StartUpload()
        {
            try
            {
                string response = Provider.DoMegaRequest("[{\"a\":\"u\",\"s\":" + m_Size + "}]");
                if (response.StartsWith("-") || response.StartsWith("[-"))
                {
                    return false;
                }
                uploadUrl = Regex.Match(response, "\"p\"\\s*?:\\s*?\"(https?.*?)\"").Result("${1}");
                encryptStream = new MegaEncryptStream(m_InputStream);
                // The chunks are the MAC's: from 0 to each boundary, then to the end.
                long[] bounds = new[] { 0L }.Concat(encryptStream.ChunkBoundaries).Concat(new[] { encryptStream.Length }).ToArray();
                chunkSizes = bounds.Skip(1).Select((end, i) => end - bounds[i]).ToArray();
                chunkIndex = 0;
                chunkOffset = 0;
                originalStream = m_InputStream;
                m_InputStream = encryptStream;
                StartChunks();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Starts chunks until 10 run or all are sent; each goes to the upload URL plus its offset.</summary>
        private bool StartChunks()
        {
            lock (this)
            {
                while (chunks.Count < MaxChunks && chunkIndex < chunkSizes.Length)
                {
                    long chunkSize = chunkSizes[chunkIndex];
                    var chunk = new MemoryStream();
                    var buffer = new byte[chunkSize];
                    int read = 0;
                    while (read < chunkSize)
                    {
                        int n = m_InputStream.Read(buffer, read, (int)(chunkSize - read));
                        if (n == 0)
                        {
                            break;
                        }
                        read += n;
                    }
                    chunk.Write(buffer, 0, read);
                    if (chunk.Length == 0)
                    {
                        return false;
                    }
                    chunk.Seek(0, SeekOrigin.Begin);
                    var writer = new MegaChunkUploader(chunk, uploadUrl + "/" + chunkOffset, chunkOffset);
                    writer.UploadFileCompleted += ChunkCompleted;
                    writer.UploadProgressChanged += ChunkProgress;
                    if (!writer.StartUpload())
                    {
                        writer.UploadFileCompleted -= ChunkCompleted;
                        writer.UploadProgressChanged -= ChunkProgress;
                        return false;
                    }
                    chunks.Add(writer);
                    chunkOffset += chunkSize;
                    chunkIndex++;
                }
            }
            return true;
        }

        private void ChunkProgress(object sender, TransferProgressChangedEventArgs e)
        {
            lock (this)
            {
                long sent = uploaded + chunks.Sum(c => c.Progress);
                OnUploadProgressChanged(this, new TransferProgressChangedEventArgs(sent, m_Size, sent));
            }
        }

        private void ChunkCompleted(object sender, AsyncCompletedEventArgs e)
        {
            var writer = (MegaChunkUploader)sender;
            writer.UploadFileCompleted -= ChunkCompleted;
            writer.UploadProgressChanged -= ChunkProgress;
            lock (this)
            {
                chunks.Remove(writer);
                if (e.Cancelled)
                {
                    if (chunks.Count == 0 && !failed)
                    {
                        OnUploadFileCompleted(new AsyncCompletedEventArgs(null, true, this));
                    }
                }
                else if (e.Error != null)
                {
                    failed = true;
                    foreach (MegaChunkUploader other in chunks)
                    {
                        other.Cancel();
                    }
                    OnUploadFileCompleted(new AsyncCompletedEventArgs(e.Error, false, this));
                }
                else
                {
                    uploaded += writer.Size;
                    // The service answers the chunk that completes the upload with the upload's
                    // 27-byte handle.
                    if (EncodingHelper.FromUrlSafeBase64(writer.Response).Length == 27)
                    {
                        Finish(writer.Response);
                    }
                    else if (cancelled)
                    {
                        if (chunks.Count == 0 && !failed)
                        {
                            OnUploadFileCompleted(new AsyncCompletedEventArgs(null, true, this));
                        }
                    }
                    else if (!StartChunks())
                    {
                        OnUploadFileCompleted(new AsyncCompletedEventArgs(new Exception("Error starting chunks"), false, this));
                    }
                }
            }
        }

        public override void Cancel()
        {
            cancelled = true;
            ThreadPool.QueueUserWorkItem(delegate
            {
                lock (this)
                {
                    foreach (MegaChunkUploader writer in chunks)
                    {
                        writer.Cancel();
                    }
                }
            });
        }

        /// <summary>Registers the upload as a file node, under a key that holds the file key, the nonce and the meta-MAC.</summary>
        private void Finish(string uploadHandle)
        {
            byte[] attributes = CryptoHelper.encrypt_attr("{\"n\":\"" + m_Filename + "\"}", encryptStream.GetKey());
            byte[] header = new byte[32];
            for (int i = 0; i < 8; i++)
            {
                header[i] = (byte)(encryptStream.GetKey()[i] ^ encryptStream.GetNonce()[i]);
                header[i + 16] = encryptStream.GetNonce()[i];
            }
            for (int i = 8; i < 16; i++)
            {
                header[i] = (byte)(encryptStream.GetKey()[i] ^ encryptStream.GetMetaMac()[i - 8]);
                header[i + 16] = encryptStream.GetMetaMac()[i - 8];
            }
            encryptStream.Close();
            m_InputStream = originalStream;
            byte[] key = CryptoHelper.encrypt_key(header, Provider.GetMasterKey());
            string response = Provider.DoMegaRequest("[{\"a\":\"p\",\"t\":\"" + folder.Id + "\",\"n\":[{\"h\":\"" + uploadHandle + "\", \"t\":0, \"a\":\"" + EncodingHelper.ToUrlSafeBase64(attributes) + "\", \"k\":\"" + EncodingHelper.ToUrlSafeBase64(key) + "\"}] }]");
            if (!response.StartsWith("-") && !response.StartsWith("[-"))
            {
                // A file of the same name is replaced by the new one.
                ICloudFile existing = folder.GetFileByName(m_Filename);
                if (existing != null)
                {
                    existing.Delete();
                }
                var nodes = (object[])(((object[])new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(response))[0] as Dictionary<string, object>)["f"];
                folder.Files.Add(new MegaFile((Dictionary<string, object>)nodes[0], folder));
                RefreshFolderOnFinish = false;
                OnUploadFileCompleted(new AsyncCompletedEventArgs(null, false, this));
            }
            else
            {
                OnUploadFileCompleted(new AsyncCompletedEventArgs(new Exception("Create node failed"), false, this));
            }
        }
    }
}
