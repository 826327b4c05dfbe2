using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using AirExplorer.Composer;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using AirExplorer.Properties;
using Renci.Writers;
using Renci.Schemes;
using Renci.Instances;

namespace AirExplorer.Annotations
{
    /// <summary>
    /// Download for one stored file: asks the API for a link, then wraps the response stream in a
    /// decrypting stream.
    /// </summary>
    internal class ParserValueAnnotation : ComposerUtilsInstance
    {
        private MapperCode methodRecord;

        public ParserValueAnnotation(MapperCode item) : base()
        {
            methodRecord = item;
        }

        /// <summary>
        /// endord is a start offset; WebExceptions are retried with 2 seconds pause up to 6 tries,
        /// but never when starting from 0.
        /// </summary>
        public override bool ViewBatchCreator(Stream config, long endord)
        {
            
            int retries = 0;
            bool done = false;

            while (!done)
            {
                retries++;
                try
                {

                    var byid = @"[{""a"":""g"",""g"":""1"",""ssl"":1,""n"":""" + methodRecord.Id + @"""}]";

                    var answ = ((QueueRecord)methodRecord.SetupMap()).CancelIterator(byid, 30);
                    // A reply starting with "-" or "[-" is an API error code, so no retry is made.
                    if (!answ.StartsWith("-") && !answ.StartsWith("[-"))
                    {
                        var dlurl = System.Text.RegularExpressions.Regex.Match(answ, "\"g\"\\s*?:\\s*?\"(https?.*?)\"").Result("${1}");
                        _ServerPredicate = endord;
                        resolverPredicate = config;

                        repositoryPredicate = null;
                        _ReponsePredicate = null;

                        repositoryPredicate = (System.Net.HttpWebRequest)WebRequest.Create(dlurl);
                        if (endord > 0)
                        {
                            _ServerPredicate = endord;
                            // The range start is rounded down to a multiple of 16, e.g. 37 becomes
                            // 32, so decryption starts on a block edge.
                            AuthenticationInterpreterListener.RevertSetter((endord / 16L) * 16L, repositoryPredicate);
                        }

                        repositoryPredicate.Method = "GET";
                        repositoryPredicate.KeepAlive = true;
                        repositoryPredicate.ReadWriteTimeout = 160000;
                        repositoryPredicate.Timeout = 160000;
                        _ReponsePredicate = (HttpWebResponse)repositoryPredicate.GetResponse();

                        CountMock();
                        done = true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (System.Net.WebException)
                {
                    if (retries > 5 || endord == 0)
                    {
                        throw;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(2000);
                    }
                }
                catch
                {
                    throw;
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the stored file key when present, otherwise decrypts the encrypted key with the
        /// account key first.
        /// </summary>
        protected override Stream ConnectBatchDescriptor()
        {
            Stream trgt = base.ConnectBatchDescriptor();
            byte[] decryptedKey;

            if (((ExpressionObserverWriter)methodRecord).InvokeIterator() != null)
                decryptedKey = Convert.FromBase64String(((ExpressionObserverWriter)methodRecord).InvokeIterator());
            else
                decryptedKey = ProducerObserverSchema.AwakeDic(((ExpressionObserverWriter)methodRecord).EncryptedKey, ((QueueRecord)methodRecord.SetupMap()).PrepareDic());

            byte[] aesKey;
            byte[] macKey;
            byte[] iv;
            ProducerObserverSchema.SetupDic(decryptedKey, out aesKey, out macKey, out iv);

            InfoRecord stream = new InfoRecord(trgt, methodRecord.Size, iv, aesKey, macKey);
            // Tells the stream the requested offset so it can skip to it inside the first block.
            stream.CheckDic(_ServerPredicate);
            return stream;
        }

    }
}
