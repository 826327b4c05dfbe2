/*
 * Opens a local file with its associated program and, once that program exits, sends the file back
 * if it was edited and then deletes the local copy. Open records the last write time, optionally
 * marks the file read-only, and starts the shell process whose Exited event runs CancelAttr.
 * ForgotAttr compares the current write time with the recorded one and, if the file can be opened,
 * queues a transfer task through PredicateCandidateProperty. InterruptAttr runs when that task
 * reports back; after the process has exited, it either queues another task for newer edits or
 * deletes the file.
 */
namespace AirExplorer.Properties
{
    using System;
    using System.IO;
    using System.Diagnostics;
    using Annotations;
    using Expressions;
    using Lists;

    internal class DefinitionInstance
    {
        /// <summary>
        /// Process started by Open; it stays null if the shell returned no process, and then Exited
        /// never fires.
        /// </summary>
        private Process m_RoleInstance;

        private string _RecordInstance;
        public string Path
        {
            get { return _RecordInstance; }
            private set { _RecordInstance = value; }
        }
        private MapperCode m_BridgeInstance;
        /// <summary>
        /// When true, the file is opened read-only and ForgotAttr never queues a task for it.
        /// </summary>
        private bool ruleInstance;
        /// <summary>
        /// Baseline write time: set at open, by SortAttr, and after each queued task.
        /// </summary>
        private DateTime interceptorInstance;
        /// <summary>
        /// Set once the opened program has exited; InterruptAttr acts only after that.
        /// </summary>
        private bool _ParameterInstance;
        /// <summary>
        /// True while a queued task has not yet reported back, which blocks a second task.
        /// </summary>
        private bool m_RegistryInstance;
        private SetterBaseExpression watcherInstance;

        /// <summary>
        /// Becomes true once ComputeAttr has deleted the local file.
        /// </summary>
        private bool _InstanceInstance;
        public bool CheckAttr()
        {
            return _InstanceInstance;
        }
        private void ExcludeAttr(bool isi)
        {
            _InstanceInstance = isi;
        }

        public DefinitionInstance(string def, bool addcont , MapperCode role)
        {
            m_BridgeInstance = role;
            Path = def;
            ruleInstance = addcont;
            _ParameterInstance = false;
            m_RegistryInstance = false;
            ExcludeAttr(false);
        }
        /// <summary>
        /// Resets the baseline so edits made before this call are not treated as changes, then
        /// passes ReadAttr to AuthenticationInterpreterListener.RemoveSetter.
        /// </summary>
        public void SortAttr()
        {
            interceptorInstance = File.GetLastWriteTime(Path);
            AuthenticationInterpreterListener.RemoveSetter(ReadAttr);
        }

        public void Open()
        {
            interceptorInstance = File.GetLastWriteTime(Path);

            if (ruleInstance)
            {
                File.SetAttributes(Path, FileAttributes.ReadOnly);
            }

            ProcessStartInfo info = new ProcessStartInfo(Path);
            info.UseShellExecute = true;
            m_RoleInstance = Process.Start(info);

            if (m_RoleInstance != null)
            {
                m_RoleInstance.EnableRaisingEvents = true;
                m_RoleInstance.Exited += CancelAttr;
            }
        }

        /// <summary>
        /// Succeeds only if the file can be opened for reading while allowing others to read and
        /// write.
        /// </summary>
        private bool GetAttr()
        {
            try
            {
                var fs = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                fs.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true when a task was queued or an exception occurred, and false otherwise.
        /// Callers delete the local file only on false.
        /// </summary>
        public bool ForgotAttr()
        {
            try
            {
                if (!ruleInstance && !m_RegistryInstance && !CheckAttr())
                {
                    DateTime lastWriteTime = File.GetLastWriteTime(Path);
                    if (lastWriteTime != interceptorInstance)
                    {
                        if (GetAttr())
                        {
                            Renci.Common.DefinitionTokenizer _mcTaskItem = PredicateCandidateProperty.PublishConfig().ChangeConfig(m_BridgeInstance);
                            Renci.Common.AdvisorDatabase _mcvkItem = new Renci.Common.AdvisorDatabase(m_BridgeInstance.PostMap(), new System.Collections.Generic.List<string>() { Path }, CloudClient.ConflictOptions.Overwrite); ;

                            var f_decrypt = false;
                            var f_decrypthref = false;
                            // f_decrypthref is set when the remote name is not just the local path
                            // plus a suffix. For example, a local a.txt with remote
                            // a.txt.cloudencoded leaves it false.
                            if (m_BridgeInstance.Name.EndsWith(".cloudencoded") || m_BridgeInstance.Name.EndsWith(".cloudencoded2"))
                            {
                                f_decrypt = true;
                                if (!(Path + ".cloudencoded").EndsWith(m_BridgeInstance.Name) && !(Path + ".cloudencoded2").EndsWith(m_BridgeInstance.Name))
                                    f_decrypthref = true;
                            }

                            watcherInstance = new SetterBaseExpression(m_BridgeInstance.PostMap(), Path, _mcvkItem, _mcTaskItem, null, false, f_decrypt, f_decrypthref, false, null, null);
                            watcherInstance.MapReg(new RegValueAnnotation(InterruptAttr));
                            m_RegistryInstance = true;
                            // Moves the baseline to the write time just sent, so only later edits
                            // trigger another task.
                            interceptorInstance = lastWriteTime;
                            PredicateCandidateProperty.PublishConfig().Tasks.LoginComparator(watcherInstance, null);
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Unsubscribes and clears the in-flight flag before re-checking, so ForgotAttr can queue a
        /// follow-up task for edits made during the transfer.
        /// </summary>
        private void InterruptAttr(InitializerBaseExpression reference)
        {
            if (watcherInstance != null)
            {
                watcherInstance.FlushReg(new RegValueAnnotation(InterruptAttr));
            }
            watcherInstance = null;
            m_RegistryInstance = false;
            reference.CalcReg().RemoveGetter(reference);
            if (_ParameterInstance)
            {
                if (!ForgotAttr())
                {
                    ComputeAttr();
                }
            }
        }

        /// <summary>
        /// Clears the read-only attribute, which Open may have set, so the delete can succeed. Any
        /// failure is ignored and the deleted flag stays false.
        /// </summary>
        private void ComputeAttr()
        {
            try
            {
                FileInfo filePathInfo = new FileInfo(Path);
                filePathInfo.IsReadOnly = false;
                File.Delete(Path);
                ExcludeAttr(true);
            }
            catch
            {
            }
        }

        private void ReadAttr()
        {
            Renci.Schemes.PoolObserverSchema.CollectFilter( Renci.Writers.RoleObserverWriter.VerifyStruct().UpdateStruct().Handle, Path);
        }

        /// <summary>
        /// Acts only if the program ran for more than 5 seconds and no task is in flight. A pending
        /// task is handled later by InterruptAttr.
        /// </summary>
        private void CancelAttr(object key, EventArgs col)
        {
            _ParameterInstance = true;
            if ((DateTime.Now - m_RoleInstance.StartTime) > new TimeSpan(0, 0, 5) && !m_RegistryInstance)
            {
                if (!ForgotAttr())
                {
                    ComputeAttr();
                }
            }
            m_RoleInstance.Dispose();
            m_RoleInstance = null;
        }
    }
}
