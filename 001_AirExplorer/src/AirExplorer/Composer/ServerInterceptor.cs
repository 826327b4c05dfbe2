using System.Net.FtpClient;
using AirExplorer.Dictionaries;
using AirExplorer.Items;
using AirExplorer.Lists;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Renci.Writers;

namespace AirExplorer.Composer
{
    /// <summary>
    /// Uploads a stream to the FTP server in 40960-byte chunks with asynchronous writes, each
    /// chained from the completion of the previous one.
    /// </summary>
    internal class ServerInterceptor : ProcessErrorDic
    {
        // Token: 0x04001EA4 RID: 7844
        protected Stream callbackInterceptor;

        // Token: 0x04001EA5 RID: 7845
        protected byte[] taskInterceptor;

        // Token: 0x04001EA6 RID: 7846
        protected int stateInterceptor;

        // Token: 0x04001EA7 RID: 7847
        protected long _SpecificationInterceptor;

        // Token: 0x04001EA8 RID: 7848
        protected long itemInterceptor;

        // Token: 0x04001EA9 RID: 7849
        protected bool m_BroadcasterInterceptor;

        // Token: 0x04001EAA RID: 7850
        private AccountTokenList _IssuerInterceptor;

        // Token: 0x060035B3 RID: 13747 RVA: 0x000D0A66 File Offset: 0x000CEC66
        public ServerInterceptor(AccountTokenList def, Stream pol, string tag, long meanvisitor2, DateTime caller3, DateTime key4) : base(pol, tag, meanvisitor2, caller3, key4, "")
        {
            _IssuerInterceptor = def;
        }

        // Token: 0x060035B4 RID: 13748 RVA: 0x000D0A7C File Offset: 0x000CEC7C
        public override bool SortBatchCreator()
        {
            bool result;
            try
            {
                // The remote path is the folder Id joined to the file name with "/". Any failure
                // to open the stream or start the first write returns false.
                callbackInterceptor = (_IssuerInterceptor.SetupMap() as WriterInterceptor).CustomizeContainer().InterruptBatchParameter(_IssuerInterceptor.Id + "/" + _CandidateCode, FtpDataType.Binary);
                CalculateContainer();
                result = true;
            }
            catch
            {
                result = false;
            }
            return result;
        }

        // Token: 0x060035B5 RID: 13749 RVA: 0x000D0AF0 File Offset: 0x000CECF0
        protected override void UpdateBatchCreator(AsyncCompletedEventArgs spec)
        {
            base.UpdateBatchCreator(spec);
        }

        // Token: 0x060035B6 RID: 13750 RVA: 0x000D0AF9 File Offset: 0x000CECF9
        protected override void OrderBatchDescriptor(object sender, CustomerSchema result)
        {
            base.OrderBatchDescriptor(sender, result);
        }

        // Token: 0x060035B7 RID: 13751 RVA: 0x000D0B04 File Offset: 0x000CED04
        protected void CalculateContainer()
        {
            // The cancel flag is checked before the first read, so a cancel raised before starting
            // fails the start.
            if (m_BroadcasterInterceptor)
            {
                throw new Exception("Cancelled");
            }
            taskInterceptor = new byte[40960];
            stateInterceptor = valueCode.Read(taskInterceptor, 0, 40960);
            // A write still pending after 160000 ms makes StartContainer close the remote stream,
            // and the failure then surfaces through EndWrite. The wait is registered to run only
            // once.
            ThreadPool.RegisterWaitForSingleObject(callbackInterceptor.BeginWrite(taskInterceptor, 0, stateInterceptor, StopContainer, null).AsyncWaitHandle, StartContainer, callbackInterceptor, 160000, true);
        }

        // Token: 0x060035B8 RID: 13752 RVA: 0x00014E21 File Offset: 0x00013021
        protected virtual int CreateBatchCreator()
        {
            return valueCode.Read(taskInterceptor, 0, 40960);
        }

        // Token: 0x060035B9 RID: 13753 RVA: 0x000D0B64 File Offset: 0x000CED64
        private void StopContainer(IAsyncResult i)
        {
            try
            {
                // A cancel noticed at chunk completion skips EndWrite and goes straight to
                // cleanup.
                if (m_BroadcasterInterceptor)
                {
                    ManageContainer();
                }
                else
                {
                    callbackInterceptor.EndWrite(i);
                    // Both counters grow by the bytes just written; progress is reported only
                    // after EndWrite confirms the chunk.
                    _SpecificationInterceptor += (long)stateInterceptor;
                    itemInterceptor += (long)stateInterceptor;
                    PostBatchProxy(stateInterceptor);
                    OrderBatchDescriptor(this, new CustomerSchema(_SpecificationInterceptor, m_ClassCode, itemInterceptor));
                    int num;
                    // A zero read means the source is exhausted and the upload finishes. A cancel
                    // flagged during the last chunk goes to cleanup instead.
                    if ((num = CreateBatchCreator()) > 0)
                    {
                        stateInterceptor = num;
                        ThreadPool.RegisterWaitForSingleObject(callbackInterceptor.BeginWrite(taskInterceptor, 0, num, StopContainer, null).AsyncWaitHandle, StartContainer, callbackInterceptor, 160000, true);
                    }
                    else if (!m_BroadcasterInterceptor)
                    {
                        EnableBatchCreator();
                    }
                    else
                    {
                        ManageContainer();
                    }
                }
            }
            catch (Exception ex)
            {
                LogoutBatchDescriptor(ex);
            }
        }

        // Token: 0x060035BA RID: 13754 RVA: 0x000D0C00 File Offset: 0x000CEE00
        protected virtual void EnableBatchCreator()
        {
            try
            {
                // Both streams are closed before MFMT is sent, so the timestamp is applied to the
                // finished file.
                callbackInterceptor.Close();
                valueCode.Close();
                callbackInterceptor = null;
                // The modification time is set only when the server advertises MFMT, and failure
                // to set it does not fail the upload. The "yyyMMddHHmmss" format renders years
                // with at least three digits, so four-digit years print in full.
                bool flag = (_IssuerInterceptor.SetupMap() as WriterInterceptor).CustomizeContainer().UpdateBatchPage(FtpCapability.MFMT);
                if (flag)
                {
                    try
                    {
                        (_IssuerInterceptor.SetupMap() as WriterInterceptor).CustomizeContainer().Execute("MFMT {0} {1}", new object[]
                        {
                            m_DefinitionCode.ToString("yyyMMddHHmmss"),
                            _IssuerInterceptor.Id + "/" + _CandidateCode
                        });
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                LogoutBatchDescriptor(ex);
                return;
            }
            UpdateBatchCreator(new AsyncCompletedEventArgs(null, false, this));
        }

        // Token: 0x060035BB RID: 13755 RVA: 0x000D0CC0 File Offset: 0x000CEEC0
        private static void StartContainer(object reference, bool iscounter)
        {
            // Acts only on timeout; a signal from a completed write leaves the stream open.
            if (iscounter)
            {
                Stream stream = reference as Stream;
                if (stream != null)
                {
                    try
                    {
                        stream.Close();
                    }
                    catch
                    {
                    }
                }
            }
        }

        // Token: 0x060035BC RID: 13756 RVA: 0x000D0CF8 File Offset: 0x000CEEF8
        protected virtual void LogoutBatchDescriptor(Exception error)
        {
            // Close failures are swallowed so the completion event is always raised with the
            // original error.
            try
            {
                if (callbackInterceptor != null)
                {
                    callbackInterceptor.Close();
                    callbackInterceptor = null;
                }
                if (valueCode != null)
                {
                    valueCode.Close();
                }
            }
            catch
            {
            }
            UpdateBatchCreator(new AsyncCompletedEventArgs(error, m_BroadcasterInterceptor, this));
            // The flag is cleared after reporting, so the event carries the cancelled state and
            // the object can run again.
            m_BroadcasterInterceptor = false;
        }

        // Token: 0x060035BD RID: 13757 RVA: 0x000D0D64 File Offset: 0x000CEF64
        private void ManageContainer()
        {
            try
            {
                if (callbackInterceptor != null)
                {
                    // The flag is set again so the completion event reports cancelled even when
                    // entered from the final-chunk path.
                    m_BroadcasterInterceptor = true;
                    callbackInterceptor.Close();
                    callbackInterceptor = null;
                    (_IssuerInterceptor.SetupMap() as WriterInterceptor).CustomizeContainer().MapBatchParameter(_IssuerInterceptor.Id + "/" + _CandidateCode);
                }
            }
            catch (Exception ex)
            {
                // Every other error during cancel cleanup is ignored so the completion event still
                // fires.
                if (ex is OutOfMemoryException || ex is StackOverflowException || ex is ThreadAbortException)
                {
                    throw;
                }
            }
            UpdateBatchCreator(new AsyncCompletedEventArgs(null, m_BroadcasterInterceptor, this));
        }

        // Token: 0x060035BE RID: 13758 RVA: 0x000D0DD4 File Offset: 0x000CEFD4
        public override void Cancel()
        {
            // Only raises the flag; the upload stops at the next chunk boundary or check, not at
            // once.
            m_BroadcasterInterceptor = true;
        }
    }
}
