using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using App.Mega.Files;
using CloudClient.Export;
using CloudClient.Model;
using CloudMega;
using MegaCrypto;

namespace App.Mega.Download
{
    /// <summary>
    /// Download for one stored file: asks the API for a link, then wraps the response stream in a
    /// decrypting stream. The part's own copy (App/Mega/Download/MegaFileDownloader.cs) asks for the
    /// link through hidden strings; this is the plain copy, moved here from the program's filler (001
    /// AirExplorer/Annotations/ParserValueAnnotation.cs) onto the shared model's and the part's names.
    /// </summary>
    internal class MegaFileDownloader : IHttpDownloader
    {
        private ICloudFile file;

        public MegaFileDownloader(ICloudFile f)
        {
            file = f;
        }

        /// <summary>
        /// startPoint is a start offset; WebExceptions are retried with 2 seconds pause up to 6
        /// tries, but never when starting from 0.
        /// </summary>
        public override bool StartDownload(Stream outputStream, long startPoint)
        {
            int retries = 0;
            bool done = false;
            while (!done)
            {
                retries++;
                try
                {
                    string response = ((CloudProviderMega)file.CloudProvider).DoMegaRequest(@"[{""a"":""g"",""g"":""1"",""ssl"":1,""n"":""" + file.Id + @"""}]");
                    // A reply starting with "-" or "[-" is an API error code, so no retry is made.
                    if (response.StartsWith("-") || response.StartsWith("[-"))
                    {
                        return false;
                    }
                    string url = Regex.Match(response, "\"g\"\\s*?:\\s*?\"(https?.*?)\"").Result("${1}");
                    m_StartPoint = startPoint;
                    m_OutputStream = outputStream;
                    m_HTTPRequest = null;
                    m_HTTPResponse = null;
                    m_HTTPRequest = (HttpWebRequest)WebRequest.Create(url);
                    if (startPoint > 0)
                    {
                        // The range start is rounded down to a multiple of 16, e.g. 37 becomes 32,
                        // so decryption starts on a block edge.
                        Utils.AddRangeToHttpRequest((startPoint / 16L) * 16L, m_HTTPRequest);
                    }
                    m_HTTPRequest.Method = "GET";
                    m_HTTPRequest.KeepAlive = true;
                    m_HTTPRequest.ReadWriteTimeout = 160000;
                    m_HTTPRequest.Timeout = 160000;
                    m_HTTPResponse = (HttpWebResponse)m_HTTPRequest.GetResponse();
                    m_ContinueDownload();
                    done = true;
                }
                catch (WebException)
                {
                    if (retries > 5 || startPoint == 0)
                    {
                        throw;
                    }
                    Thread.Sleep(2000);
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the stored file key when present, otherwise decrypts the encrypted key with the
        /// account key first.
        /// </summary>
        protected override Stream GetDownloadStream()
        {
            Stream stream = base.GetDownloadStream();
            byte[] nodeKey;
            if ((file as MegaFile).GetBase64Key() != null)
            {
                nodeKey = Convert.FromBase64String((file as MegaFile).GetBase64Key());
            }
            else
            {
                nodeKey = CryptoHelper.decrypt_key_new((file as MegaFile).NodeKey, ((CloudProviderMega)file.CloudProvider).GetMasterKey());
            }
            byte[] key;
            byte[] iv;
            byte[] mac;
            CryptoHelper.split_file_key(nodeKey, out key, out iv, out mac);
            var decrypting = new MegaDecryptStream(stream, file.Size, iv, key, mac);
            // Tells the stream the requested offset so it can skip to it inside the first block.
            decrypting.SetStartOffset(m_StartPoint);
            return decrypting;
        }
    }
}
