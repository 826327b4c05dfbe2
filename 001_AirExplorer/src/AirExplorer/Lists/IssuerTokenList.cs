/*
 * Downloads one remote file into a local folder as a queued task. Bytes go into a ".part" file so
 * an interrupted transfer can resume, and that file is renamed into place when the transfer ends.
 * A task is built either from a live remote item or from a saved XML node. Start runs
 * PublishReader on a thread pool thread, which resolves the item, settles name conflicts, opens
 * the .part stream and starts the transfer object. That object reports progress through TestReader
 * and completion through ViewReader, which moves the file, decrypts encoded files through
 * DeleteReader and sets the final state. The State value and the _VisitorAdvisor flag, shared by
 * Cancel, Stop and these callbacks, decide whether an interrupted transfer ends as cancelled,
 * paused or failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Drawing;
using AirExplorer.Expressions;
using AirExplorer.Listeners;
using AirExplorer.Properties;
using AirExplorer.Roles;
using CloudClient;
using Renci.Common;
using Renci.Consumers;
using Renci.Instances;
using System.Security.Cryptography;
using System.ComponentModel;
using System.Threading;
using AirExplorer.Annotations;
using AirExplorer.Items;
using System.Windows.Forms;
using AirExplorer.Filter;
using AirExplorer.Resolver;

namespace AirExplorer.Lists
{
    /// <summary>
    /// Download a file from Cloud provider
    /// </summary>
    class IssuerTokenList : InitializerBaseExpression
    {
        /// <summary>
        /// Static lock shared by every instance, so only one thread at a time runs the password
        /// prompt and check loop in DeleteReader.
        /// </summary>
        private static object exceptionAdvisor = new object();
        /// <summary>
        /// Databases keyed by destination directory, so XML-restored tasks in the same folder that
        /// were given no database share one instance, which later answers name conflicts through
        /// VisitParser.
        /// </summary>
        private static Dictionary<string, ValueDatabase> _ParserAdvisor = new Dictionary<string, ValueDatabase>();

        /// <summary>
        /// Transfer object created in PublishReader and cleared when the transfer ends. Cancel,
        /// Stop and PopBatchProxy test it for null to tell whether a transfer is active.
        /// </summary>
        private StatusPredicate _ContainerAdvisor;
        /// <summary>
        /// UTC time of the last applied progress report, used by TestReader to throttle updates to
        /// one every 300 ms.
        /// </summary>
        private DateTime composerAdvisor;
        /// <summary>
        /// Set by Cancel while a transfer is active, so that the failure or cancellation that
        /// follows deletes the partial files instead of being reported as an error.
        /// </summary>
        private bool _VisitorAdvisor;
        /// <summary>
        /// Remote item being downloaded. It is null for XML-restored tasks until PublishReader
        /// resolves it from consumerAdvisor.
        /// </summary>
        private MapperCode configurationAdvisor;
        private ValueDatabase _EventAdvisor;
        /// <summary>
        /// Source string read from XML, used both to resolve the item and to save the task while
        /// the item is unresolved.
        /// </summary>
        private string consumerAdvisor;
        /// <summary>
        /// When true, a successful download ends with FillGetter being called on the account with
        /// this item.
        /// </summary>
        private bool m_PrinterAdvisor;

        /// <summary>
        /// Stream on the .part file. It is closed in ViewReader and SortReader before the file is
        /// moved or the task is marked failed.
        /// </summary>
        private FileStream attrAdvisor;

        /// <summary>
        /// Uses the same extension test that DeleteReader applies to decide whether a finished file
        /// must be decrypted.
        /// </summary>
        public bool GetReader()
        {
            return Destination.EndsWith(".cloudencoded") || Destination.EndsWith(".cloudencoded2");
        }


        /// <summary>
        /// Builds a task from a live remote item: the destination is the selected folder plus the
        /// item name passed through ResolveIndexer, and the size is taken from the item.
        /// </summary>
        public IssuerTokenList(MapperCode def, string selection, ValueDatabase filter, InitializerBaseExpression key2, bool isinstance3)
            : base(PredicateCandidateProperty.PublishConfig().ChangeConfig(def), key2)
        {
            _EventAdvisor = filter;
            Operation = TaskOperation.Download;
            Destination = Path.Combine(selection, FacadeIdentifier.ResolveIndexer(def.Name));
            State = TaskState.Queued;
            Source = def.OrderBatchCreator();
            Size = def.Size;

            configurationAdvisor = def;
            m_PrinterAdvisor = isinstance3;

            // A .part file left by an earlier attempt sets the bytes done and the starting
            // progress. For example, a 25,000,000-byte part of a 100,000,000-byte file gives (25e6
            // / 1e8) * 100 = 25.
            if (File.Exists(Destination + ".part"))
            {
                FileInfo fileInfo = new FileInfo(Destination + ".part");
                PrintReg(fileInfo.Length);
                Progress = (int)(((float)IncludeReg() / (float)Size) * 100.0f);
            }

            RateReg();
        }

        /// <summary>
        /// Restores a saved task. Every attribute read below must be present, because a missing one
        /// makes SelectSingleNode return null and the .Value access then throws.
        /// </summary>
        public IssuerTokenList(XmlNode def, InitializerBaseExpression connection, ValueDatabase state)
            : base(null, connection)
        {
            string state2 = def.SelectSingleNode("property/@State").Value;
            string destination = def.SelectSingleNode("property/@Destination").Value;
            string src = def.SelectSingleNode("property/@Source").Value;
            string account = def.SelectSingleNode("property/@Account").Value;
            string provider = def.SelectSingleNode("property/@Provider").Value;
            string size = def.SelectSingleNode("property/@Size").Value;

            // The saved source string is passed through CompareStub with the provider before it is
            // used.
            src = FacadeIdentifier.CompareStub(provider, src);
            ReflectReg(PredicateCandidateProperty.PublishConfig().OrderConfig(provider, account));
            State = (TaskState)Enum.Parse(typeof(TaskState), state2, true);
            // A task saved while it was fetching its link or not yet started has no worker after a
            // restore, so it goes back to Queued.
            if (State == TaskState.GettingLink || State == TaskState.NotStarted)
            {
                State = TaskState.Queued;
            }
            Operation = TaskOperation.Download;
            Destination = destination;
            Source = src;
            Size = long.Parse(size);
            configurationAdvisor = null;
            consumerAdvisor = src;
            m_PrinterAdvisor = false;

            _EventAdvisor = state;

            // With no database supplied, the per-directory cache is reused or filled, so all tasks
            // restored into the same folder share one database.
            if (state == null)
            {
                string dir = Path.GetDirectoryName(destination);
                if (_ParserAdvisor.ContainsKey(dir))
                {
                    _EventAdvisor = _ParserAdvisor[dir];
                }
                else
                {
                    _EventAdvisor = new ValueDatabase(dir, new List<PrototypeCode>(), ConflictOptions.NotSelected);
                    _ParserAdvisor[dir] = _EventAdvisor;
                }
            }

            _EventAdvisor.CalculateParser(Destination);

            if (File.Exists(Destination + ".part"))
            {
                FileInfo fileInfo = new FileInfo(Destination + ".part");
                PrintReg(fileInfo.Length);
                Progress = (int)(((float)IncludeReg() / (float)Size) * 100.0f);
            }

            // A completed task has no .part file left after the final move, so its progress and
            // byte count are set from Size directly.
            if (State == TaskState.Completed)
            {
                Progress = 100;
                PrintReg(Size);
            }


            RateReg();
        }

        /// <summary>
        /// Counts a retry, publishes the GettingLink state and hands the rest of the work to a pool
        /// thread. PublishReader reads configurationAdvisor from the field, not from the passed
        /// parameter.
        /// </summary>
        public override void Start()
        {
            Retries++;
            State = TaskState.GettingLink;
            RateReg();

            ThreadPool.QueueUserWorkItem(PublishReader, configurationAdvisor);
        }

        private void PublishReader(object param)
        {
            // Cancel may already have marked the task Cancelled before the pool thread ran.
            if (State == TaskState.Cancelled) return;

            // Clears the cancel flag left over from a previous attempt.
            _VisitorAdvisor = false;
            string dir;
            try
            {
                // GetDirectoryName throws for an over-long path, and that failure is reported as
                // the task's error.
                dir = Path.GetDirectoryName(Destination);
            }
            catch
            {
                SortReader("Path too long, please select another target folder");
                return;
            }

            // A restored task knows only its source string, so the item is looked up through the
            // account and then registered with the database, or placed in a new database holding
            // just this item.
            if (configurationAdvisor == null)
            {
                configurationAdvisor = (MapperCode)CalcReg().LoginAuthentication(consumerAdvisor);
                if (configurationAdvisor != null)
                {
                    if (_EventAdvisor != null)
                    {
                        _EventAdvisor.StopParser(configurationAdvisor, Destination, dir);
                    }
                    else
                    {
                        _EventAdvisor = new ValueDatabase(dir, new List<PrototypeCode>() { configurationAdvisor }, ConflictOptions.NotSelected);
                    }
                }
                else
                {
                    SortReader("Source file not found");
                    return;
                }
            }

            long size = 0;

            try
            {
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

                // Both Cancel and Skip leave the task Cancelled, Rename picks a new destination
                // through WriteIndexer, and OnlyNewer compares modification times.
                if (File.Exists(Destination))
                {
                    ConflictOptions result = _EventAdvisor.VisitParser(configurationAdvisor);
                    if (result == ConflictOptions.Cancel)
                    {
                        State = TaskState.Cancelled;
                        return;
                    }
                    else if (result == ConflictOptions.Skip)
                    {
                        State = TaskState.Cancelled;
                        return;
                    }
                    else if (result == ConflictOptions.Rename)
                    {
                        Destination = FacadeIdentifier.WriteIndexer(Destination);
                    }
                    else if (result == ConflictOptions.OnlyNewer)
                    {
                        try
                        {
                            FileInfo fi = new FileInfo(Destination);
                            DateTime local = configurationAdvisor.WriteMock();
                            // Both times drop their sub-second ticks so that times equal to the
                            // second compare equal. For example, a remote time of 12:00:00.7 and a
                            // local time of 12:00:00.2 both become 12:00:00, and the download is
                            // skipped. Any failure in this comparison is swallowed, and the
                            // download then goes ahead.
                            local = local.AddTicks(-(configurationAdvisor.WriteMock().Ticks % TimeSpan.TicksPerSecond));
                            DateTime time = local.ToLocalTime();
                            local = FileInfoExtensions.CustomizeStub(fi);
                            local = local.AddTicks(-(fi.LastWriteTime.Ticks % TimeSpan.TicksPerSecond));
                            if (time <= local.ToLocalTime())
                            {
                                State = TaskState.Cancelled;
                                RemoveConfig();
                                return;
                            }
                        }
                        catch { }
                    }
                }

                // Stop or Cancel may have run while this thread was resolving the item or checking
                // conflicts, so the method returns before a transfer object is created.
                if (State == TaskState.Paused || State == TaskState.Cancelled || _VisitorAdvisor) return;
                string Target = Path.GetFileName(Destination);
                string originalName = Target;
                // WriteBatchCreator may change the target name. The destination's file name is
                // then swapped by matching it after a backslash.
                _ContainerAdvisor = configurationAdvisor.WriteBatchCreator(ref Target);

                // The completion and progress handlers are attached before ViewBatchCreator starts
                // the transfer.
                _ContainerAdvisor.DeleteMock(new AsyncCompletedEventHandler(ViewReader));
                _ContainerAdvisor.GetMock(new DecoratorObject(TestReader));

                if (Target != originalName)
                {
                    Destination = Destination.Replace("\\" + originalName, "\\" + Target);

                }
                // The length of an existing .part file is passed as the starting offset.
                // OpenOrCreate keeps the bytes already written, and FileShare.Read lets other
                // readers open the file meanwhile.
                if (File.Exists(Destination + ".part"))
                {
                    FileInfo finfo = new FileInfo(Destination + ".part");
                    size = finfo.Length;
                }
                attrAdvisor = new FileStream(Destination + ".part", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);

                State = TaskState.Running;
                // A false return means the transfer did not start. After a user cancel the partial
                // files are removed, and otherwise a connection error is shown.
                if (_ContainerAdvisor.ViewBatchCreator(attrAdvisor, size) == false)
                {
                    _ContainerAdvisor = null;
                    if (!_VisitorAdvisor)
                    {
                        SortReader(RuleListenerFilter.MoveTest().InterruptTest("ERRORCONNECTING"));
                    }
                    else
                    {
                        SortReader("");
                        FillReader();
                    }
                }
                else
                {
                    _ListenerIdentifier = DateTime.Now;
                    // MinValue makes the first progress report pass TestReader's 300 ms throttle.
                    composerAdvisor = DateTime.MinValue;
                }
            }
            catch (Exception ex)
            {
                _ContainerAdvisor = null;
                // Exceptions follow the same split as a failed start: a user cancel cleans up
                // quietly, and anything else becomes the error message.
                if (_VisitorAdvisor)
                {
                    SortReader("");
                    FillReader();
                }
                else
                {
                    SortReader(ex.Message);
                }
            }
        }

        private void TestReader(object task, CustomerSchema caller)
        {
            if (_ListenerIdentifier == DateTime.MinValue) _ListenerIdentifier = DateTime.UtcNow;
            // A report is applied when 300 ms have passed, when it says 100, or when its byte
            // count equals Size, so the final report is never throttled away. A positive total
            // replaces Size. With a zero total and a known Size, progress is recomputed from
            // bytes, e.g. 30,000 * 100 / 120,000 = 25.
            if ((DateTime.UtcNow - composerAdvisor > new TimeSpan(0, 0, 0, 0, 300)) || caller._MessageSchema == 100 || caller.m_DecoratorSchema == Size)
            {
                Progress = caller._MessageSchema;
                if (caller.managerSchema > 0)
                {
                    Size = caller.managerSchema;
                }
                else if (caller.managerSchema == 0 && Size > 0)
                {
                    Progress = (int)(((caller.m_DecoratorSchema * 100L) / Size));
                }
                PrintReg(caller.m_DecoratorSchema);
                _ErrorIdentifier = caller.writerSchema;
                RateReg();
                RevertConfig();
                composerAdvisor = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Removes the .part and .part.segments files, each attempt ignoring errors on its own, and
        /// marks the task Cancelled. It runs when a transfer ends through a user cancel.
        /// </summary>
        private void FillReader()
        {
            try { File.Delete(Destination + ".part"); }
            catch { }

            try { if (File.Exists(Destination + ".part.segments")) File.Delete(Destination + ".part.segments"); }
            catch { }

            State = TaskState.Cancelled;
            RateReg();
        }

        private void ViewReader(object v, AsyncCompletedEventArgs attr)
        {
            // The .part stream must be closed before the File.Move below can rename the file.
            try { if (attrAdvisor != null) { attrAdvisor.Close(); } attrAdvisor = null; }
            catch { }

            _ErrorIdentifier = 0;
            expressionIdentifier.Clear();
            Speed = 0;
            if (attr.Cancelled)
            {
                // Stop sets Paused before cancelling the transfer, so a paused task keeps its
                // .part file for resuming, while any other cancellation deletes it.
                if (State != TaskState.Paused)
                {
                    FillReader();
                }
            }
            else if (attr.Error == null)
            {

                try
                {
                    // An existing file at the destination is replaced by the finished .part file.
                    if (File.Exists(Destination)) File.Delete(Destination);
                    File.Move(Destination + ".part", Destination);
                }
                catch (Exception ex)
                {
                    SortReader(ex.Message);
                    // When the move fails, the method cleans up here and returns early, skipping
                    // decryption and the time stamps.
                    RemoveConfig();
                    _ContainerAdvisor = null;
                    return;
                }

                Progress = 100;
                RateReg();
                // DeleteReader may decrypt the file and change Destination, so the time stamps
                // below are applied to the final name.
                bool success = DeleteReader();
                try
                {
                    // The item's creation time is used when it is set, and its write time
                    // otherwise. Failures to set the times are ignored.
                    if (configurationAdvisor.CollectMock() > DateTime.MinValue)
                    {
                        File.SetCreationTime(Destination, configurationAdvisor.CollectMock());
                    }
                    else
                    {
                        File.SetCreationTime(Destination, configurationAdvisor.WriteMock());
                    }
                    File.SetLastWriteTime(Destination, configurationAdvisor.WriteMock());
                }
                catch { }

                // A failed decryption leaves the task in Error even though the download itself
                // completed.
                if (success == false)
                {
                    State = TaskState.Error;
                }
                else
                {
                    if (m_PrinterAdvisor)
                    {
                        CalcReg().FillGetter(new PrototypeCode[] { configurationAdvisor });
                    }
                    State = TaskState.Completed;
                    RateReg();
                }
            }
            else
            {
                SortReader(attr.Error.Message);
            }
            RemoveConfig();
            _ContainerAdvisor = null;
        }

        /// <summary>
        /// Decrypts the downloaded file in place and renames it. Files without an encoded
        /// extension, or whose first 8 bytes are not the expected marker, are left unchanged and
        /// count as success. A second value other than 1, a missing or rejected password, or any
        /// exception returns false. The layout read here is an 8-byte marker, an 8-byte version, a
        /// 64-byte header, a 16-byte checksum, and then the data.
        /// </summary>
        private bool DeleteReader()
        {
            if (!Destination.EndsWith(".cloudencoded") && !Destination.EndsWith(".cloudencoded2")) return true;

            try
            {
                FileStream writeStream = new FileStream(Destination, FileMode.Open, FileAccess.ReadWrite);
                BinaryReader writeBinaryReader = new BinaryReader(writeStream);

                if (writeBinaryReader.ReadInt64() != 0xCEFCEF00000000)
                {
                    writeStream.Close();
                    return true;
                }

                if (writeBinaryReader.ReadInt64() != 0x01)
                {
                    writeStream.Close();
                    return false;
                }

                string password;
                byte[] salt, key, iv;
                AesCtrTransform rijndael;

                byte[] header = writeBinaryReader.ReadBytes(64);
                byte[] data, pass;
                byte[] writeToCheckSumInBytes;

                var writeToPasswordInBytes = writeBinaryReader.ReadBytes(16);
                salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

                // Inside the lock, the account's saved password is used, or the user is prompted
                // and the answer is stored. If no password is given, a warning is shown and false
                // is returned.
                lock (exceptionAdvisor)
                {
                    password = CalcReg().Account.Password;

                    while (true)
                    {
                        if (password == null || password.Length == 0)
                        {
                            password = MoveReader();
                            if (password != null)
                            {
                                CalcReg().Account.Password = password;
                            }
                        }

                        if (password == null || password.Length == 0)
                        {
                            writeStream.Close();
                            ContainerStrategy.ShowMessage(RuleListenerFilter.MoveTest().ViewTest("UNECRYPTERROR", new object[] { configurationAdvisor.Name }),
                                FacadeIdentifier.CalcStub(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }

                        // Derives a 32-byte key from the password. The IV is key bytes
                        // 2,1,4,3,5,6,7,8 followed by eight zero bytes.
                        key = new PasswordDeriveBytes(password, salt).GetBytes(32);
                        iv = new byte[] { key[2], key[1], key[4], key[3], key[5], key[6], key[7], key[8], 0, 0, 0, 0, 0, 0, 0, 0 };

                        rijndael = new AesCtrTransform(key, iv);

                        pass = rijndael.Transform(header);

                        MD5CryptoServiceProvider md5Csp = new MD5CryptoServiceProvider();

                        // The decrypted header's MD5 hash must match the stored 16-byte checksum.
                        // On a mismatch the saved password is cleared and the loop prompts again,
                        // until the hash matches or the user gives no password.
                        writeToCheckSumInBytes = md5Csp.ComputeHash(pass, 0, header.Length);

                        if (writeToCheckSumInBytes.SequenceEqual(writeToPasswordInBytes))
                        {
                            break;
                        }

                        ContainerStrategy.ShowMessage(RuleListenerFilter.MoveTest().ViewTest("INVALIDPASSWORD", new object[] { configurationAdvisor.Name }), FacadeIdentifier.CalcStub(),
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        CalcReg().Account.Password = null;
                        password = null;
                    }

                }

                if (!writeToCheckSumInBytes.SequenceEqual(writeToPasswordInBytes))
                {
                    writeStream.Close();
                    return false;
                }



                // Decrypts in place. Each block is read at readStreamPos and written at
                // writeStreamPos, which starts 96 header bytes behind, so unread data is never
                // overwritten. The first block, for example, is read from offset 96 and written at
                // offset 0.
                byte[] buffer = new byte[8192];
                int count = writeStream.Read(buffer, 0, buffer.Length);
                long writeStreamPos = 0;
                long readStreamPos = writeStream.Position;

                while (count > 0)
                {
                    // The last short block is trimmed to the bytes actually read, so Transform
                    // only sees real data.
                    if (count < buffer.Length)
                    {
                        byte[] chunk = new byte[count];
                        Buffer.BlockCopy(buffer, 0, chunk, 0, count);
                        buffer = chunk;
                    }

                    data = rijndael.Transform(buffer);

                    writeStream.Seek(writeStreamPos, SeekOrigin.Begin);
                    writeStream.Write(data, 0, data.Length);
                    writeStreamPos += data.Length;

                    writeStream.Seek(readStreamPos, SeekOrigin.Begin);
                    Progress = (int)((readStreamPos * 100L) / writeStream.Length);
                    RateReg();

                    count = writeStream.Read(buffer, 0, buffer.Length);
                    readStreamPos = writeStream.Position;
                }

                // Cuts off the tail left over once the 96 header bytes are dropped from the front.
                writeStream.SetLength(writeStreamPos);
                writeStream.Close();

                string destPath = null;
                // For ".cloudencoded" files the extension is simply removed.
                if (Destination.EndsWith(".cloudencoded"))
                {
                    destPath = Destination.Replace(".cloudencoded", "");
                }
                else if (Destination.EndsWith(".cloudencoded2"))
                {
                    string name = Path.GetFileName(Destination);
                    string dir = Path.GetDirectoryName(Destination);
                    // For ".cloudencoded2" files the file name is mapped back ("_" to "+", "-" to
                    // "/") and decrypted with the password. If the result ends with the
                    // 6-character "-vrfy-", that suffix is removed and the rest becomes the name.
                    // Otherwise only the extension is dropped. A decryption failure throws, and
                    // the method then returns false.
                    name = name.Replace("_", "+").Replace("-", "/").Replace(".cloudencoded2", "");
                    name = StringEncryption.Decrypt(name, password, false);
                    if (name.EndsWith("-vrfy-"))
                    {
                        name = name.Remove(name.Length - 6);
                        destPath = Path.Combine(dir, name);
                    }
                    else
                    {
                        destPath = Destination.Replace(".cloudencoded2", "");
                    }
                }

                if (destPath != null)
                {
                    if (File.Exists(destPath))
                    {
                        // Attributes are reset to Normal before the delete, so a read-only
                        // existing file can still be replaced.
                        File.SetAttributes(destPath, FileAttributes.Normal);
                        File.Delete(destPath);
                    }
                    File.Move(Destination, destPath);
                    Destination = destPath;

                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// When the setting flag is true, the user is told to save the password in the account and
        /// null is returned without a prompt. Otherwise a modal dialog supplies the password on OK,
        /// and null is returned on any other result.
        /// </summary>
        public static string MoveReader()
        {
            if (StrategyCandidateProperty.AddAuthentication().paramsTokenizer)
            {
                ContainerStrategy.ShowMessage("Encryption password not specified, the file can not be decrypted. Please save the encryption password in the account with the user interface", "", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return null;
            }

            using (ServiceDatabase passwordForm = new ServiceDatabase())
            {
                if (passwordForm.ShowDialog() == DialogResult.OK) return passwordForm.Password;
            }

            return null;
        }

        /// <summary>
        /// Records a failure. A queued task being cancelled ends as Cancelled with no message, and
        /// a paused task keeps its Paused state because its own cancelled transfer reports a
        /// failure.
        /// </summary>
        protected void SortReader(string instance)
        {
            if (attrAdvisor != null) { try { attrAdvisor.Close(); attrAdvisor = null; } catch { } }

            if (State == TaskState.Queued && _VisitorAdvisor)
            {
                State = TaskState.Cancelled;
                RateReg();
                return;
            }
            else if (State != TaskState.Paused)
            {
                SetReg(instance);
                State = TaskState.Error;
                RateReg();
            }
        }

        public override void Cancel()
        {
            // Idle, failed or paused tasks have no transfer, so their partial files are deleted
            // directly.
            if (State == TaskState.Queued || State == TaskState.Error || State == TaskState.Paused)
            {
                try
                {
                    if (File.Exists(Destination + ".part")) File.Delete(Destination + ".part");
                }
                catch { }

                try
                {
                    if (File.Exists(Destination + ".part.segments")) File.Delete(Destination + ".part.segments");
                }
                catch { }

                State = TaskState.Cancelled;
            }
            else if (State == TaskState.Completed)
            {
                return;
            }
            else if (State == TaskState.NotStarted || State == TaskState.GettingLink || State == TaskState.Running)
            {
                // During a running transfer only the flag is set and the transfer cancelled, and
                // the completion callbacks then set the final state. Without a transfer the task
                // is marked Cancelled at once, which PublishReader checks before it creates one.
                if (_ContainerAdvisor != null)
                {
                    _VisitorAdvisor = true;

                    _ContainerAdvisor.Cancel();
                }
                else
                {
                    State = TaskState.Cancelled;
                    RateReg();
                }
            }
            else if (State == TaskState.Error)
            {
                State = TaskState.Paused;

            }
            RateReg();
        }
        /// <summary>
        /// True for every state except Completed.
        /// </summary>
        public override bool ManageBatchProxy()
        {
            if (State != TaskState.Completed)
                return true;
            return false;
        }

        /// <summary>
        /// False only while the task has not started or is still fetching its link.
        /// </summary>
        public override bool ResolveBatchProxy()
        {
            if (State != TaskState.NotStarted && State != TaskState.GettingLink)
                return true;
            return false;
        }

        /// <summary>
        /// Runs the task again through Start.
        /// </summary>
        public override void DeleteBatchProxy()
        {
            Start();
        }

        /// <summary>
        /// States from which Stop can pause the task.
        /// </summary>
        public override bool ChangeBatchProxy()
        {
            if (State == TaskState.NotStarted || State == TaskState.GettingLink || State == TaskState.Queued)
                return true;
            return false;
        }

        /// <summary>
        /// A task can resume only after its last transfer's completion callback has cleared the
        /// transfer object.
        /// </summary>
        public override bool PopBatchProxy()
        {
            if ((State == TaskState.Paused || State == TaskState.Error) && (_ContainerAdvisor == null))
                return true;
            return false;
        }

        public override void Stop()
        {
            // Paused is set before the transfer is cancelled, so ViewReader keeps the .part file
            // and SortReader does not mark the task failed.
            if (ChangeBatchProxy())
            {
                State = TaskState.Paused;
                if (_ContainerAdvisor != null)
                {
                    _ContainerAdvisor.Cancel();
                }
            }
        }

        public override void Resume()
        {
            // Resuming only puts the task back in the Queued state.
            if (PopBatchProxy())
            {
                State = TaskState.Queued;
                RateReg();
            }
        }

        public override void Save(XmlElement tasks)
        {
            XmlDocument doc = tasks.OwnerDocument;
            XmlElement root = doc.CreateElement("Task");
            XmlAttribute attribute;
            attribute = doc.CreateAttribute("type");
            attribute.Value = "Download";
            root.Attributes.Append(attribute);

            XmlElement transport = doc.CreateElement("property");
            attribute = doc.CreateAttribute("State");
            attribute.Value = State.ToString();
            transport.Attributes.Append(attribute);

            root.AppendChild(transport);
            transport = doc.CreateElement("property");
            attribute = doc.CreateAttribute("Destination");
            attribute.Value = Destination;
            transport.Attributes.Append(attribute);

            root.AppendChild(transport);
            transport = doc.CreateElement("property");
            attribute = doc.CreateAttribute("Source");
            // An unresolved task saves its stored source string, and a resolved one saves the
            // item's current source.
            if (configurationAdvisor == null)
            {
                attribute.Value = consumerAdvisor;
            }
            else
            {
                attribute.Value = configurationAdvisor.OrderBatchCreator();
            }
            transport.Attributes.Append(attribute);

            root.AppendChild(transport);
            transport = doc.CreateElement("property");
            attribute = doc.CreateAttribute("Size");
            attribute.Value = Size.ToString();
            transport.Attributes.Append(attribute);

            root.AppendChild(transport);
            transport = doc.CreateElement("property");
            attribute = doc.CreateAttribute("Account");
            attribute.Value = CalcReg().Account.Name;
            transport.Attributes.Append(attribute);
            attribute = doc.CreateAttribute("Provider");
            attribute.Value = CalcReg().Account.Provider;
            transport.Attributes.Append(attribute);

            root.AppendChild(transport);
            tasks.AppendChild(root);
        }

        public override Image DisableBatchProxy()
        {
            // Icon for the local computer, at small size.
            return HelperAdvisor.VisitReader().VerifyReader(".MYCOMPUTER", ThumbSize.Small).ToBitmap();
        }

        public override string CustomizeBatchProxy()
        {
            // Fixed label for the local side of the transfer.
            return "Local";
        }
    }
}
