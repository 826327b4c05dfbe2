#nullable disable
using CloudClient;
using CloudClient.Export;
using Microsoft.Win32.TaskScheduler;
using Renci.Common;
using AirExplorer.Classes;
using AirExplorer.Core;
using AirExplorer.Utils;
using AppConfiguration;
using Localization2;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;

namespace Renci.Consumers
{
    internal class ScheduledTask
    {
        private ScheduledTask.OperationTypes _operation;
        private string _source;
        private string _destination;
        private string _syncName;
        private string _logFile;
        private string _name;
        private bool _enableLog;
        private bool _overwrite;
        private uint _sourceAccountId;
        private uint _destinationAccountId;
        private bool _enabled;
        private bool _interactiveLogon;
        private bool _isNew;
        private bool _createReport;
        private string _reportFile;
        private string _preCommand;
        private bool _sendEmail;
        private bool _limitSpeed;
        private string _speedLimit;
        private int _encryptionMode;
        private string _encryptionPassword;
        private string _zipPassword;
        private ZipOptions.CompressionLevels _compressionLevel;
        private System.Diagnostics.ProcessPriorityClass _priority;
        private TaskDefinition _definition;
        private Task _task;

        public ScheduledTask.OperationTypes Operation
        {
            get
            {
                return this._operation;
            }
            set
            {
                this._operation = value;
            }
        }

        public string DisableCreator()
        {
            return this._source;
        }

        public void ValidateCreator(string value)
        {
            this._source = value;
        }

        public string VisitCreator()
        {
            return this._destination;
        }

        public void AwakeCreator(string value)
        {
            this._destination = value;
        }

        public string StopCreator()
        {
            return this._syncName;
        }

        public void StartCreator(string value)
        {
            this._syncName = value;
        }

        public string PostCreator()
        {
            return this._logFile;
        }

        public void ResetCreator(string value)
        {
            this._logFile = value;
        }

        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        public bool EnableLog
        {
            get
            {
                return this._enableLog;
            }
            set
            {
                this._enableLog = value;
            }
        }

        public bool Overwrite
        {
            get
            {
                return this._overwrite;
            }
            set
            {
                this._overwrite = value;
            }
        }

        public uint FlushCreator()
        {
            return this._sourceAccountId;
        }

        public void AddCreator(uint value)
        {
            this._sourceAccountId = value;
        }

        public uint PublishCreator()
        {
            return this._destinationAccountId;
        }

        public void TestCreator(uint value)
        {
            this._destinationAccountId = value;
        }

        public bool Enabled
        {
            get
            {
                return this._enabled;
            }
            set
            {
                this._enabled = value;
            }
        }

        public bool MoveCreator()
        {
            return this._interactiveLogon;
        }

        public void SortCreator(bool value)
        {
            this._interactiveLogon = value;
        }

        public bool InterruptCreator()
        {
            return this._isNew;
        }

        private void SetIsNew(bool value)
        {
            this._isNew = value;
        }

        public bool CancelCreator()
        {
            return this._createReport;
        }

        public void RunCreator(bool value)
        {
            this._createReport = value;
        }

        public string CheckCreator()
        {
            return this._reportFile;
        }

        public void ExcludeCreator(string value)
        {
            this._reportFile = value;
        }

        public string RemoveCreator()
        {
            return this._preCommand;
        }

        public void ResolveCreator(string value)
        {
            this._preCommand = value;
        }

        public bool SendEmail
        {
            get
            {
                return this._sendEmail;
            }
            set
            {
                this._sendEmail = value;
            }
        }

        public bool ConcatCustomer()
        {
            return this._limitSpeed;
        }

        public void PushCustomer(bool value)
        {
            this._limitSpeed = value;
        }

        public string LoginCustomer()
        {
            return this._speedLimit;
        }

        public void QueryCustomer(string value)
        {
            this._speedLimit = value;
        }

        public int AssetCustomer()
        {
            return this._encryptionMode;
        }

        public void LogoutCustomer(int value)
        {
            this._encryptionMode = value;
        }

        public string EncryptionPassword
        {
            get
            {
                return this._encryptionPassword;
            }
            set
            {
                this._encryptionPassword = value;
            }
        }

        public string IncludeCustomer()
        {
            return this._zipPassword;
        }

        public void PrintCustomer(string value)
        {
            this._zipPassword = value;
        }

        public ZipOptions.CompressionLevels NewCustomer()
        {
            return this._compressionLevel;
        }

        public void RegisterCustomer(ZipOptions.CompressionLevels value)
        {
            this._compressionLevel = value;
        }

        public System.Diagnostics.ProcessPriorityClass Priority
        {
            get
            {
                return this._priority;
            }
            set
            {
                this._priority = value;
            }
        }

        /// <summary>
        /// Reads and writes the first trigger only. New instances always add one. A loaded task
        /// with no triggers would throw here.
        /// </summary>
        public Trigger Trigger
        {
            get
            {
                return this._definition.Triggers[0];
            }
            set
            {
                this._definition.Triggers[0] = value;
            }
        }

        /// <summary>
        /// Null when no registered task backs this instance.
        /// </summary>
        public DateTime? UpdateCustomer()
        {
            return this._task?.LastRunTime;
        }

        /// <summary>
        /// Null when no registered task backs this instance.
        /// </summary>
        public DateTime? PopCustomer()
        {
            return this._task?.NextRunTime;
        }

        /// <summary>
        /// The defaults for a new task are a trigger starting one hour after midnight today, local
        /// on both sides (account 0), overwrite, logging, enabled, the definition's priority and
        /// Normal compression.
        /// </summary>
        public ScheduledTask()
        {
            this._definition = TaskService.Instance.NewTask();
            this._definition.RegistrationInfo.Description = AppInfo.GetProductName();
            Trigger productInstance = new DailyTrigger((short)1);
            productInstance.StartBoundary = DateTime.Today.AddHours(1.0);
            this._definition.Triggers.Add(productInstance);
            this.AddCreator(0U);
            this.TestCreator(0U);
            this.Overwrite = true;
            this.SetIsNew(true);
            this.EnableLog = true;
            this.Enabled = true;
            this.Priority = this._definition.Settings.Priority;
            this.SortCreator(false);
            this.PushCustomer(false);
            this.QueryCustomer("");
            // The log and report paths keep the literal "{DATE}" text in the file name.
            this.ResetCreator(ScheduledTask.RegisterCreator());
            this.RunCreator(false);
            this.ExcludeCreator(ScheduledTask.SelectCreator());
            this.SendEmail = false;
            this.LogoutCustomer(0);
            this.EncryptionPassword = "";
            this.RegisterCustomer(ZipOptions.CompressionLevels.Normal);
            this.PrintCustomer("");
        }

        public static string RegisterCreator()
        {
            return System.IO.Path.Combine(System.IO.Path.Combine(AppSettings.GetInstance().configStore.GetDataFolder(), "Logs"), "ScheduledTasksLog-{DATE}.txt");
        }

        public static string SelectCreator()
        {
            return System.IO.Path.Combine(System.IO.Path.Combine(AppSettings.GetInstance().configStore.GetDataFolder(), "Logs"), "SyncReport-{DATE}.html");
        }

        /// <summary>
        /// Loads an existing task. Options are parsed only when the first action is an executable.
        /// Otherwise the defaults of the fields apply, mostly false, 0 or null.
        /// </summary>
        public ScheduledTask(Task value)
        {
            this._task = value;
            this._definition = value.Definition;
            this.Name = this._definition.RegistrationInfo.Description;
            this.Enabled = this._task.Enabled;
            // Password logon is recorded through SortCreator. This value picks the registration
            // branch in CreateCreator.
            this.SortCreator(this._task.Definition.Principal.LogonType == TaskLogonType.Password);
            this.Priority = this._definition.Settings.Priority;
            if (this._definition.Actions.Count > 0 && this._definition.Actions[0].ActionType == TaskActionType.Execute)
            {
                ExecAction actions = this._definition.Actions[0] as ExecAction;
                this.ParseArguments(actions.Arguments);
            }
            this.SetIsNew(false);
        }

        /// <summary>
        /// Maps a client task to a scheduled task. Returns null for operations not listed.
        /// Overwrite is always true here.
        /// </summary>
        public static ScheduledTask From(CloudTask task)
        {
            ScheduledTask testsModelConsumer = null;
            if (task.Operation == CloudClient.TaskOperation.Copy)
            {
                testsModelConsumer = new ScheduledTask();
                testsModelConsumer.Operation = ScheduledTask.OperationTypes.Copy;
                // A copy stays in one account, so both sides use the same id.
                testsModelConsumer.AddCreator(task.Account.Id.Value);
                testsModelConsumer.TestCreator(task.Account.Id.Value);
                testsModelConsumer.AwakeCreator(task.Destination);
                testsModelConsumer.ValidateCreator(task.Source);
                testsModelConsumer.Overwrite = true;
            }
            else if (task.Operation != CloudClient.TaskOperation.Download)
            {
                if (task.Operation == CloudClient.TaskOperation.Upload)
                {
                    testsModelConsumer = new ScheduledTask();
                    testsModelConsumer.Operation = ScheduledTask.OperationTypes.Copy;
                    // Upload reads from local disk, so the source account is 0.
                    testsModelConsumer.AddCreator(0U);
                    testsModelConsumer.TestCreator(task.Account.Id.Value);
                    testsModelConsumer.AwakeCreator(task.Destination);
                    testsModelConsumer.ValidateCreator(task.Source);
                    testsModelConsumer.Overwrite = true;
                }
                else if (task.Operation == CloudClient.TaskOperation.ZipUpload)
                {
                    testsModelConsumer = new ScheduledTask();
                    testsModelConsumer.Operation = ScheduledTask.OperationTypes.ZipUpload;
                    testsModelConsumer.AddCreator(0U);
                    testsModelConsumer.TestCreator(task.Account.Id.Value);
                    testsModelConsumer.AwakeCreator(task.Destination);
                    testsModelConsumer.ValidateCreator(task.Source);
                    testsModelConsumer.Overwrite = true;
                    testsModelConsumer.RegisterCustomer(task.ZipOptions.GetCompressionLevel());
                    testsModelConsumer.PrintCustomer(task.ZipOptions.Password);
                }
                else if (task.Operation == CloudClient.TaskOperation.Transfer)
                {
                    testsModelConsumer = new ScheduledTask();
                    testsModelConsumer.Operation = ScheduledTask.OperationTypes.Copy;
                    // A transfer reads from the other account it names.
                    testsModelConsumer.AddCreator(task.SourceAccount.Id.Value);
                    testsModelConsumer.TestCreator(task.Account.Id.Value);
                    testsModelConsumer.AwakeCreator(task.Destination);
                    testsModelConsumer.ValidateCreator(task.Source);
                    testsModelConsumer.Overwrite = true;
                }
            }
            else
            {
                testsModelConsumer = new ScheduledTask();
                testsModelConsumer.Operation = ScheduledTask.OperationTypes.Copy;
                testsModelConsumer.AddCreator(task.Account.Id.Value);
                // Download writes to local disk, so the destination account is 0.
                testsModelConsumer.TestCreator(0U);
                testsModelConsumer.AwakeCreator(task.Destination);
                testsModelConsumer.ValidateCreator(task.Source);
                testsModelConsumer.Overwrite = true;
            }
            return testsModelConsumer;
        }

        /// <summary>
        /// Splits wherever the predicate returns true. The separator is dropped and the text after
        /// the last separator is always yielded. So "" gives one empty string, "a  b" gives "a", ""
        /// and "b", and a trailing separator gives a final "".
        /// </summary>
        public static IEnumerable<string> DefineCreator(string param, Func<char, bool> ivk)
        {
            string init = param;
            int startIndex1 = 0;
            int startIndex2 = 0;
            while (true)
            {
                if (startIndex2 < init.Length)
                {
                    if (!ivk(init[startIndex2]))
                    {
                        ++startIndex2;
                        continue;
                    }
                    yield return init.Substring(startIndex1, startIndex2 - startIndex1);
                    startIndex1 = startIndex2 + 1;
                    ++startIndex2;
                    continue;
                }
                break;
            }
            yield return init.Substring(startIndex1);
        }

        public static string CloneCreator(string init, char second)
        {
            // Strips only when the same char is at both ends and the length is at least 2. A lone
            // quote is returned unchanged.
            return init.Length >= 2 && init[0] == second && init[init.Length - 1] == second ? init.Substring(1, init.Length - 2) : init;
        }

        /// <summary>
        /// Splits on spaces outside double quotes, trims each piece, strips one pair of surrounding
        /// quotes and drops empty pieces. For example, runsavedsync "My Sync" /S gives
        /// runsavedsync, My Sync and /S.
        /// </summary>
        internal static IEnumerable<string> InsertCreator(string res)
        {
            bool inQuotes = false;
            // inQuotes is captured by the lambda and flips on every quote character, so an
            // unbalanced quote keeps the rest of the string in one piece.
            return ScheduledTask.DefineCreator(res, c =>
            {
                if (c == '"')
                    inQuotes = !inQuotes;
                return !inQuotes && c == ' ';
            }).Select(s => ScheduledTask.CloneCreator(s.Trim(), '"')).Where(s => !string.IsNullOrEmpty(s));
        }

        /// <summary>
        /// Ignores the text unless it has at least three tokens starting with "runscheduledtask"
        /// and a matching check value. In that case the defaults from the constructor stay.
        /// </summary>
        private void ParseArguments(string ident)
        {
            List<string> list = InsertCreator(ident).ToList<string>();
            if (list.Count < 3 || !(list[0] == "runscheduledtask"))
                return;
            List<string> stringList = ScheduledTask.CalcCreator(list[1], list[2]);
            if (stringList == null)
                return;
            // Logging and speed limit start off, so only the flags actually present switch them
            // on. Without this reset, the constructor's EnableLog=true would survive a task saved
            // without /logfile.
            this.EnableLog = false;
            this.PushCustomer(false);
            List<string> stringList1 = new List<string>();
            foreach (string str in stringList)
            {
                if (str.StartsWith("/logfile="))
                {
                    this.ResetCreator(str.Substring("/logfile=".Length));
                    this.EnableLog = true;
                    stringList1.Add(str);
                }
                if (str.StartsWith("/reportfile="))
                {
                    this.ExcludeCreator(str.Substring("/reportfile=".Length));
                    this.RunCreator(true);
                }
                if (str.StartsWith("/pre="))
                {
                    this.ResolveCreator(str.Substring("/pre=".Length));
                    stringList1.Add(str);
                }
                if (str.StartsWith("/emailresult"))
                    this.SendEmail = true;
                if (str.StartsWith("/encrypt="))
                {
                    this.LogoutCustomer(3);
                    this.EncryptionPassword = str.Substring(str.IndexOf("=") + 1);
                    stringList1.Add(str);
                }
                if (str.StartsWith("/encrypt="))
                {
                    this.LogoutCustomer(3);
                    this.EncryptionPassword = str.Substring(str.IndexOf("=") + 1);
                    stringList1.Add(str);
                }
                if (str.StartsWith("/encryptName="))
                {
                    this.LogoutCustomer(2);
                    this.EncryptionPassword = str.Substring(str.IndexOf("=") + 1);
                    stringList1.Add(str);
                }
                if (str.StartsWith("/encryptContent="))
                {
                    this.LogoutCustomer(1);
                    this.EncryptionPassword = str.Substring(str.IndexOf("=") + 1);
                    stringList1.Add(str);
                }
                if (str.StartsWith("/speedlimit="))
                {
                    this.QueryCustomer(str.Substring("/speedlimit=".Length));
                    if (!string.IsNullOrEmpty(this.LoginCustomer()))
                        this.PushCustomer(true);
                }
                if (str.StartsWith("/zippassword="))
                    this.PrintCustomer(str.Substring(str.IndexOf("=") + 1));
                if (str.StartsWith("/compressionlevel="))
                    this.RegisterCustomer(ZipOptions.ParseCompressionLevel(str.Substring(str.IndexOf("=") + 1)));
            }
            // Removes the collected flags so that the positional values start at index 0. The
            // other option flags stay in the list, but BuildArguments always appends options after
            // the positional values, so the indices below still line up.
            foreach (string str in stringList1)
                stringList.Remove(str);
            this.ReadOverwrite(stringList);
            // The positional layouts are: runsavedsync name; upload localSrc destId dest;
            // zipupload localSrc destId dest; download srcId src localDest; transfer srcId src
            // destId dest; copy id src dest. Account id 0 stands for the local side. uint.Parse
            // throws on a malformed id.
            if (stringList[0] == "runsavedsync")
            {
                this.Operation = ScheduledTask.OperationTypes.Sync;
                this.StartCreator(stringList[1]);
            }
            else if (stringList[0] == "upload")
            {
                this.Operation = ScheduledTask.OperationTypes.Copy;
                this.AddCreator(0U);
                this.ValidateCreator(stringList[1]);
                this.TestCreator(uint.Parse(stringList[2]));
                this.AwakeCreator(stringList[3]);
            }
            else if (stringList[0] == "zipupload")
            {
                this.Operation = ScheduledTask.OperationTypes.ZipUpload;
                this.AddCreator(0U);
                this.ValidateCreator(stringList[1]);
                this.TestCreator(uint.Parse(stringList[2]));
                this.AwakeCreator(stringList[3]);
                // A stored level of None is raised to Normal, so a zip upload always compresses.
                if (this.NewCustomer() == ZipOptions.CompressionLevels.None)
                    this.RegisterCustomer(ZipOptions.CompressionLevels.Normal);
            }
            else if (stringList[0] == "download")
            {
                this.Operation = ScheduledTask.OperationTypes.Copy;
                this.TestCreator(0U);
                this.AddCreator(uint.Parse(stringList[1]));
                this.ValidateCreator(stringList[2]);
                this.AwakeCreator(stringList[3]);
            }
            else if (stringList[0] == "transfer")
            {
                this.Operation = ScheduledTask.OperationTypes.Copy;
                this.AddCreator(uint.Parse(stringList[1]));
                this.ValidateCreator(stringList[2]);
                this.TestCreator(uint.Parse(stringList[3]));
                this.AwakeCreator(stringList[4]);
            }
            else
            {
                // Any unknown verb leaves Operation and paths at their defaults.
                if (!(stringList[0] == "copy"))
                    return;
                this.Operation = ScheduledTask.OperationTypes.Copy;
                this.AddCreator(uint.Parse(stringList[1]));
                this.ValidateCreator(stringList[2]);
                // "copy" stays within one account, so the destination account is the same as the
                // source.
                this.TestCreator(this.FlushCreator());
                this.AwakeCreator(stringList[3]);
            }
        }

        /// <summary>
        /// Overwrite stays true unless "/R" or "/S" appears anywhere among the remaining tokens.
        /// BuildArguments writes "/S".
        /// </summary>
        private void ReadOverwrite(List<string> value)
        {
            this.Overwrite = true;
            using (List<string>.Enumerator enumerator = value.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    string current = enumerator.Current;
                    if (current == "/R" || current == "/S")
                    {
                        this.Overwrite = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the plain option string, then signs and encrypts it. Throws "Invalid task" when
        /// Copy or ZipUpload lacks a source or destination, and when nothing at all was produced.
        /// </summary>
        private string BuildArguments()
        {
            string str = "";
            if (this.Operation == ScheduledTask.OperationTypes.Sync)
            {
                str = str + "runsavedsync " + AnnotationObject.InvokeStub(this.StopCreator());
                if (this.CancelCreator())
                    str = str + " " + AnnotationObject.InvokeStub("/reportfile=" + this.CheckCreator());
            }
            else if (this.Operation == ScheduledTask.OperationTypes.Copy)
            {
                if (!string.IsNullOrEmpty(this.DisableCreator()) && !string.IsNullOrEmpty(this.VisitCreator()))
                {
                    // The verb comes from the two account ids. With 0 as local: 0 and 5 gives
                    // upload, 5 and 0 gives download, 5 and 7 gives transfer, 5 and 5 gives copy.
                    // 0 and 0 also falls to "copy 0 …".
                    if (this.FlushCreator() == 0U && this.PublishCreator() > 0U)
                        str = str + "upload " + AnnotationObject.InvokeStub(this.DisableCreator()) + " " + this.PublishCreator().ToString() + " " + AnnotationObject.InvokeStub(this.VisitCreator());
                    else if (this.FlushCreator() > 0U && this.PublishCreator() == 0U)
                        str = str + "download " + this.FlushCreator().ToString() + " " + AnnotationObject.InvokeStub(this.DisableCreator()) + " " + AnnotationObject.InvokeStub(this.VisitCreator());
                    else if (this.FlushCreator() > 0U && this.PublishCreator() > 0U)
                    {
                        if (this.FlushCreator() != this.PublishCreator())
                            str = str + "transfer " + this.FlushCreator().ToString() + " " + AnnotationObject.InvokeStub(this.DisableCreator()) + " " + this.PublishCreator().ToString() + " " + AnnotationObject.InvokeStub(this.VisitCreator());
                        else
                            str = str + "copy " + this.FlushCreator().ToString() + " " + AnnotationObject.InvokeStub(this.DisableCreator()) + " " + AnnotationObject.InvokeStub(this.VisitCreator());
                    }
                    else if (this.FlushCreator() == 0U && this.PublishCreator() == 0U)
                        str = str + "copy " + this.FlushCreator().ToString() + " " + AnnotationObject.InvokeStub(this.DisableCreator()) + " " + AnnotationObject.InvokeStub(this.VisitCreator());
                }
                else
                    throw new System.Exception("Invalid task");
            }
            else if (this.Operation == ScheduledTask.OperationTypes.ZipUpload)
            {
                if (!string.IsNullOrEmpty(this.DisableCreator()) && !string.IsNullOrEmpty(this.VisitCreator()))
                {
                    str = str + "zipupload " + AnnotationObject.InvokeStub(this.DisableCreator()) + " " + this.PublishCreator().ToString() + " " + AnnotationObject.InvokeStub(this.VisitCreator());
                    if (!string.IsNullOrEmpty(this.IncludeCustomer()))
                        str = str + " " + AnnotationObject.InvokeStub("/zippassword=" + this.IncludeCustomer());
                    // Normal is omitted because ParseArguments and the constructor both default to
                    // Normal.
                    if (this.NewCustomer() != ZipOptions.CompressionLevels.Normal)
                        str = str + " " + AnnotationObject.InvokeStub("/compressionlevel=" + ZipOptions.FormatCompressionLevel(this.NewCustomer()));
                }
                else
                    throw new System.Exception("Invalid task");
            }
            // Mode 1 means content only, 2 means names only, 3 means both. This matches what
            // ParseArguments assigns for each flag.
            if (this.AssetCustomer() == 1)
                str = str + " " + AnnotationObject.InvokeStub("/encryptContent=" + this.EncryptionPassword);
            else if (this.AssetCustomer() == 2)
                str = str + " " + AnnotationObject.InvokeStub("/encryptName=" + this.EncryptionPassword);
            else if (this.AssetCustomer() == 3)
                str = str + " " + AnnotationObject.InvokeStub("/encrypt=" + this.EncryptionPassword);
            // These options are appended only after a verb exists, so a task with no operation
            // still ends up empty and is rejected.
            if (str.Length > 0 && this.SendEmail)
                str += " /emailresult";
            if (!this.Overwrite)
                str += " /S";
            if (str.Length > 0 && this.EnableLog && this.PostCreator().Length > 0)
                str = str + " " + AnnotationObject.InvokeStub("/logfile=" + this.PostCreator());
            if (str.Length > 0 && !string.IsNullOrEmpty(this.RemoveCreator()))
                str = str + " " + AnnotationObject.InvokeStub("/pre=" + this.RemoveCreator());
            if (str.Length > 0 && this.ConcatCustomer() && this.LoginCustomer().Length > 0)
                str = str + " " + AnnotationObject.InvokeStub("/speedlimit=" + this.LoginCustomer());
            if (str.Length == 0)
                throw new System.Exception("Invalid task");
            string str1 = ScheduledTask.EncryptArguments(str);
            string s = AppInfo.ComputeMd5Hash(str);
            string key = ScheduledTask.ReflectCreator() + "<ARGUMENTS_KEY>";
            // The scheduled command is "runscheduledtask", then the encrypted option string, then
            // a check value. The check value is AssetStub of the plain options, encrypted with
            // this install's token plus the arguments key. CalcCreator rebuilds both to verify the
            // task.
            str = "runscheduledtask " + AnnotationObject.InvokeStub(str1) + " " + AnnotationObject.InvokeStub(FieldAdvisor.PatchReader(s, key));
            return str;
        }

        private static string EncryptArguments(string key)
        {
            return FieldAdvisor.PatchReader(key, "<ARGUMENTS_KEY>");
        }

        internal static List<string> CalcCreator(string instance, string result)
        {
            string reader = FieldAdvisor.PopReader(instance, "<ARGUMENTS_KEY>", false);
            string s = AppInfo.ComputeMd5Hash(reader);
            // Returns null, so nothing is parsed, when the check value does not match the
            // AssetStub of the decrypted options. This covers arguments that were edited by hand
            // and tasks written under a different "Sntoken".
            return !(FieldAdvisor.PopReader(result, ScheduledTask.ReflectCreator() + "<ARGUMENTS_KEY>", false) != s) ? ScheduledTask.InsertCreator(reader).ToList<string>() : null;
        }

        /// <summary>
        /// The per-install token is kept in settings under "Sntoken". On first use a 15-character
        /// value is generated, stored and saved at once. If that setting is lost, every existing
        /// task fails verification.
        /// </summary>
        internal static string ReflectCreator()
        {
            string str = Utils.UnProtectString(AppSettings.GetInstance().configStore.GetString("Sntoken", ""));
            if (string.IsNullOrEmpty(str))
            {
                str = Guid.NewGuid().ToString("N").Substring(0, 15);
                AppSettings.GetInstance().configStore.SetValue("Sntoken", Utils.ProtectString(str));
                // The token is saved straight away so that a task built in this session can still
                // be verified after a restart.
                AppSettings.GetInstance().configStore.Save();
            }
            return str;
        }

        public bool CreateCreator()
        {
            try
            {
                if (string.IsNullOrEmpty(this.Name))
                    return false;
                // The task runs the command-line program beside the executable (it reads
                // "runscheduledtask") with the signed arguments. Only action 0 is replaced, so any
                // further actions are kept.
                ExecAction action = new ExecAction(Path.Combine(Application.StartupPath, AppInfo.GetProgramId() + "Cmd.exe"), this.BuildArguments(), (string)null);
                if (this._definition.Actions.Count == 0)
                    this._definition.Actions.Add(action);
                else
                    this._definition.Actions[0] = action;
                this._definition.RegistrationInfo.Date = DateTime.Now;
                this._definition.RegistrationInfo.Source = AppInfo.GetProductName();
                this._definition.RegistrationInfo.Description = this.Name;
                // A zero limit lets the task run without a time cap.
                this._definition.Settings.ExecutionTimeLimit = TimeSpan.Zero;
                // If setting the priority fails, the exception is swallowed and the task is saved
                // with whatever priority the definition already had.
                try
                {
                    this._definition.Settings.Priority = this.Priority;
                }
                catch
                {
                }
                // These two settings are forced off only for new tasks. Edited tasks keep their
                // stored values.
                if (this.InterruptCreator())
                {
                    this._definition.Settings.DisallowStartIfOnBatteries = false;
                    this._definition.Settings.StopIfGoingOnBatteries = false;
                }
                // A logon trigger always runs in the user's session, so no password is requested.
                if (this._definition.Triggers[0].TriggerType == TaskTriggerType.Logon)
                    this.SortCreator(true);
                // For an edited task whose name changed, the old name is recorded now. It is
                // deleted only after the new registration succeeds, so a failed save leaves the
                // old task in place.
                string text = null;
                bool flag = false;
                if (!this.InterruptCreator() && this._task != null && (flag = this.Name != this._task.Name))
                    text = this._task.Name;
                try
                {
                    if (this.MoveCreator())
                    {
                        // With an interactive token and no password, the task runs only while this
                        // user is logged on.
                        this._task = TaskService.Instance.RootFolder.RegisterTaskDefinition(AppInfo.GetAppFolderName() + "\\" + this.Name, this._definition, TaskCreation.CreateOrUpdate, WindowsIdentity.GetCurrent().Name, (string)null, TaskLogonType.InteractiveToken, (string)null);
                    }
                    else
                    {
                        // Otherwise the Windows password is needed so the task can run with a
                        // stored logon. If the dialog is cancelled, nothing is registered and
                        // false is returned.
                        string password = "";
                        if (InputBox.Show(Localizer.GetInstance().Translate("SAVESCHEDULEDTASK"), Localizer.GetInstance().Translate("ENTERWINDOWSUSER") + " " + WindowsIdentity.GetCurrent().Name, ref password, true) == DialogResult.OK)
                        {
                            this._task = TaskService.Instance.RootFolder.RegisterTaskDefinition(AppInfo.GetAppFolderName() + "\\" + this.Name, this._definition, TaskCreation.CreateOrUpdate, WindowsIdentity.GetCurrent().Name, password, TaskLogonType.Password, (string)null);
                        }
                        else
                        {
                            MessageBox.Show(Localizer.GetInstance().Translate("IMPORTINVALIDPASSWORD"), AppInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return false;
                        }
                    }
                    if (flag && !string.IsNullOrEmpty(text))
                        TaskService.Instance.RootFolder.DeleteTask(AppInfo.GetAppFolderName() + "\\" + text, true);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error saving task: " + ex.Message, AppInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    // Access-denied errors get an extra message suggesting the program be run as
                    // administrator.
                    if (ex.Message.Contains("E_ACCESSDENIED"))
                        MessageBox.Show(Localizer.GetInstance().Translate("RUNASADMIN"), AppInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
                // Enabled is applied to the registered task after registration, and only when it
                // differs.
                if (this._task.Enabled != this.Enabled)
                    this._task.Enabled = this.Enabled;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns "" for null, for DateTime.MinValue and for the fixed sentinel date. These are
        /// treated as "never". Otherwise the value uses the current culture's format.
        /// </summary>
        internal static string FindCreator(DateTime? def)
        {
            if (def.HasValue && def.Value != DateTime.MinValue && def.Value != new DateTime(1999, 11, 30))
                return def.ToString();
            return "";
        }

        public enum OperationTypes
        {
            Copy,
            Sync,
            Custom,
            ZipUpload,
        }
    }
}
