using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using AirExplorer.Licensing;
using AirExplorer.Properties;

namespace Renci.Writers
{
    /// <summary>
    /// Sends one upload chunk as a single POST, retrying the connection and the whole chunk on
    /// failure.
    /// </summary>
    internal class AttributeObserverWriter : TagPredicate
    {
        private int advisorRecord;
        private string identifierRecord;
        private long objectRecord;
        private string paramsRecord;
        private long _RefRecord;

        public string AwakeIterator()
        {
            return paramsRecord;
        }

        private void CalculateIterator(string v)
        {
            paramsRecord = v;
        }

        public long Progress
        {
            get
            {
                return _RefRecord;
            }
            private set
            {
                _RefRecord = value;
            }
        }

        public long Size
        {
            get
            {
                return m_ClassCode;
            }
        }

        /// <summary>
        /// The base gets the stream length as size; comp is the chunk's offset, used for keep-alive
        /// choice and logging.
        /// </summary>
        public AttributeObserverWriter(Stream info, string visitor, long comp)
            : base(info, "", info.Length, DateTime.MinValue, DateTime.MinValue, "")
        {
            advisorRecord = 0;
            identifierRecord = visitor;
            objectRecord = comp;
        }

        /// <summary>
        /// Opens the request and its body stream; WebExceptions are retried up to 10 tries with 3
        /// seconds between them, any other error returns false at once.
        /// </summary>
        public override bool SortBatchCreator()
        {
            bool result = false;
            int i = 1;
            while (!result)
            {
                try
                {
                    // Counts every attempt, including those made from the completion retry, so
                    // that path stops after 5.
                    advisorRecord++;
                    m_FactoryCode = null;
                    utilsCode = null;
                    m_FactoryCode = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(identifierRecord);
                    m_FactoryCode.Method = "POST";
                    // Keep-alive is dropped for chunks at or beyond 419430400 bytes (400 MiB) of
                    // offset.
                    m_FactoryCode.KeepAlive = objectRecord < 419430400L;
                    m_FactoryCode.ReadWriteTimeout = 260000;
                    m_FactoryCode.Timeout = 86400000;
                    m_FactoryCode.ContentLength = valueCode.Length;
                    m_FactoryCode.ContentType = "application/octet-stream";
                    m_FactoryCode.UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 5.1; es-ES; rv:1.9.0.6) Gecko/2009011913 Firefox/3.0.6";
                    // Expect is cleared and 100-continue turned off so the body is sent without
                    // waiting for an interim reply.
                    m_FactoryCode.Expect = "";
                    m_FactoryCode.ServicePoint.Expect100Continue = false;
                    m_FactoryCode.SendChunked = false;
                    // Write buffering is off, so ContentLength must match the bytes written
                    // exactly.
                    m_FactoryCode.AllowWriteStreamBuffering = false;

                    utilsCode = m_FactoryCode.GetRequestStream();

                    AssetCallback();
                    result = true;
                    return true;
                }
                catch (System.Net.WebException)
                {
                    if (i < 10)
                    {
                        Thread.Sleep(3000);
                        i++;
                    }
                    else
                        return false;
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// On an error that was not a cancel, the chunk is resent from its start while fewer than 5
        /// attempts were made; otherwise the source stream is closed and completion is passed on.
        /// </summary>
        protected override void UpdateBatchCreator(AsyncCompletedEventArgs param)
        {
            if (param.Error != null && !_ErrorCode && advisorRecord < 5)
            {
                bool result = true;
                try
                {
                    // Rewinds the source so a retry sends the whole chunk again.
                    valueCode.Seek(0L, SeekOrigin.Begin);

                    BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, "Mega chunk upload error " + param.Error.Message + " Retry "
                        + advisorRecord.ToString() + " chunk: " + objectRecord.ToString());

                    result = SortBatchCreator();
                }
                catch
                {

                    try
                    {
                        valueCode.Close();
                    }
                    catch
                    {
                    }
                    result = false;
                }

                if (!result)
                {
                    // Completion is reported only when the retry could not even be started.
                    base.UpdateBatchCreator(param);
                }
            }
            else
            {
                try
                {
                    valueCode.Close();
                    valueCode = null;
                }
                catch
                {
                }
                base.UpdateBatchCreator(param);
            }
        }

        /// <summary>
        /// Closes the request stream and aborts the request before reporting, then clears the
        /// cancel flag for the next use.
        /// </summary>
        protected override void LogoutBatchDescriptor(Exception param)
        {
            try
            {
                if (utilsCode != null)
                {
                    utilsCode.Close();
                    utilsCode = null;
                }
                if (m_FactoryCode != null)
                    m_FactoryCode.Abort();
            }
            catch
            {
            }
            UpdateBatchCreator(new AsyncCompletedEventArgs(param, _ErrorCode, this));
            _ErrorCode = false;
        }

        protected override void OrderBatchDescriptor(object task, AirExplorer.Items.CustomerSchema pred)
        {
            // Progress is passed on only after at least 51200 bytes (50 KiB) more have gone since
            // the last report.
            if (pred.m_DecoratorSchema - Progress >= 51200L)
            {
                Progress = pred.m_DecoratorSchema;
                base.OrderBatchDescriptor(task, pred);
            }
        }

        protected override bool CompareBatchDescriptor(string def)
        {
            // Keeps the server reply text for callers of AwakeIterator.
            CalculateIterator(def);

            return base.CompareBatchDescriptor(def);
        }
    }
}
