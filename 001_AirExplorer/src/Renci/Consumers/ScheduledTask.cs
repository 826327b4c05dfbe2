/*
 * Keeps the settings of one Windows Task Scheduler entry that runs the app's command-line program
 * to copy, sync or zip-upload files between the local disk and cloud accounts. A new instance
 * starts from a fresh task definition with one daily trigger and default options. Loading an
 * existing Task works the other way: the arguments of its first exec action are decrypted,
 * verified and parsed back into fields. From turns a CloudTask into a copy or zip-upload task.
 * Save calls BuildArguments to encode the fields as a signed argument string and registers the
 * definition under the app's folder, using either the current user's interactive token or a
 * password typed by the user. Throughout, an account id of 0 stands for the local file system.
 */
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
        /// <summary>
        /// Account id 0 means the local side, as From and the upload and download branches of
        /// BuildArguments treat it.
        /// </summary>
        private uint _sourceAccountId;
        private uint _destinationAccountId;
        private bool _enabled;
        private bool _interactiveLogon;
        /// <summary>
        /// True only for instances made by the parameterless constructor. Save uses it to decide
        /// whether to set the battery options and whether a rename has to remove the old task.
        /// </summary>
        private bool _isNew;
        private bool _createReport;
        private string _reportFile;
        private string _preCommand;
        private bool _sendEmail;
        private bool _limitSpeed;
        /// <summary>
        /// Kept as text. BuildArguments writes it only when _limitSpeed is set and this string is
        /// non-empty.
        /// </summary>
        private string _speedLimit;
        /// <summary>
        /// Values 1, 2 and 3 map to the /encryptContent, /encryptName and /encrypt options in
        /// BuildArguments and ParseArguments. 0 writes no encryption option.
        /// </summary>
        private int _encryptionMode;
        private string _encryptionPassword;
        private string _zipPassword;
        private ZipOptions.CompressionLevels _compressionLevel;
        private System.Diagnostics.ProcessPriorityClass _priority;
        /// <summary>
        /// The definition that Trigger, the constructors and Save all edit. For a new task it stays
        /// unregistered until Save succeeds.
        /// </summary>
        private TaskDefinition _definition;
        /// <summary>
        /// Null for a new task until Save registers it. After that it is the registered task, whose
        /// name Save compares against Name to detect a rename.
        /// </summary>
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

        public string GetSource()
        {
            return this._source;
        }

        public void SetSource(string value)
        {
            this._source = value;
        }

        public string GetDestination()
        {
            return this._destination;
        }

        public void SetDestination(string value)
        {
            this._destination = value;
        }

        public string GetSyncName()
        {
            return this._syncName;
        }

        public void SetSyncName(string value)
        {
            this._syncName = value;
        }

        public string GetLogFile()
        {
            return this._logFile;
        }

        public void SetLogFile(string value)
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

        public uint GetSourceAccountId()
        {
            return this._sourceAccountId;
        }

        public void SetSourceAccountId(uint value)
        {
            this._sourceAccountId = value;
        }

        public uint GetDestinationAccountId()
        {
            return this._destinationAccountId;
        }

        public void SetDestinationAccountId(uint value)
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

        public bool GetInteractiveLogon()
        {
            return this._interactiveLogon;
        }

        public void SetInteractiveLogon(bool value)
        {
            this._interactiveLogon = value;
        }

        public bool GetIsNew()
        {
            return this._isNew;
        }

        private void SetIsNew(bool value)
        {
            this._isNew = value;
        }

        public bool GetCreateReport()
        {
            return this._createReport;
        }

        public void SetCreateReport(bool value)
        {
            this._createReport = value;
        }

        public string GetReportFile()
        {
            return this._reportFile;
        }

        public void SetReportFile(string value)
        {
            this._reportFile = value;
        }

        public string GetPreCommand()
        {
            return this._preCommand;
        }

        public void SetPreCommand(string value)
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

        public bool GetLimitSpeed()
        {
            return this._limitSpeed;
        }

        public void SetLimitSpeed(bool value)
        {
            this._limitSpeed = value;
        }

        public string GetSpeedLimit()
        {
            return this._speedLimit;
        }

        public void SetSpeedLimit(string value)
        {
            this._speedLimit = value;
        }

        public int GetEncryptionMode()
        {
            return this._encryptionMode;
        }

        public void SetEncryptionMode(int value)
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

        public string GetZipPassword()
        {
            return this._zipPassword;
        }

        public void SetZipPassword(string value)
        {
            this._zipPassword = value;
        }

        public ZipOptions.CompressionLevels GetCompressionLevel()
        {
            return this._compressionLevel;
        }

        public void SetCompressionLevel(ZipOptions.CompressionLevels value)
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
        /// Reads and replaces only the first trigger. The parameterless constructor always adds
        /// exactly one, and Save also reads Triggers[0] to check for a logon trigger.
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
        /// Null while the task has not been registered. The value is meant for FormatRunTime, which
        /// turns null into an empty string.
        /// </summary>
        public DateTime? GetLastRunTime()
        {
            return this._task?.LastRunTime;
        }

        public DateTime? GetNextRunTime()
        {
            return this._task?.NextRunTime;
        }

        /// <summary>
        /// Builds an unregistered definition with a trigger that repeats every day, starting at
        /// 01:00 today. Priority is copied from the definition's default settings, so Save writes
        /// the same value back unless a caller changes it.
        /// </summary>
        public ScheduledTask()
        {
            this._definition = TaskService.Instance.NewTask();
            this._definition.RegistrationInfo.Description = AppInfo.GetProductName();
            Trigger productInstance = new DailyTrigger((short)1);
            productInstance.StartBoundary = DateTime.Today.AddHours(1.0);
            this._definition.Triggers.Add(productInstance);
            this.SetSourceAccountId(0U);
            this.SetDestinationAccountId(0U);
            this.Overwrite = true;
            this.SetIsNew(true);
            this.EnableLog = true;
            this.Enabled = true;
            this.Priority = this._definition.Settings.Priority;
            this.SetInteractiveLogon(false);
            this.SetLimitSpeed(false);
            this.SetSpeedLimit("");
            this.SetLogFile(ScheduledTask.GetDefaultLogFile());
            this.SetCreateReport(false);
            this.SetReportFile(ScheduledTask.GetDefaultReportFile());
            this.SendEmail = false;
            this.SetEncryptionMode(0);
            this.EncryptionPassword = "";
            this.SetCompressionLevel(ZipOptions.CompressionLevels.Normal);
            this.SetZipPassword("");
        }

        /// <summary>
        /// The {DATE} token is left in the path as literal text here.
        /// </summary>
        public static string GetDefaultLogFile()
        {
            return System.IO.Path.Combine(System.IO.Path.Combine(AppSettings.GetInstance().configStore.GetDataFolder(), "Logs"), "ScheduledTasksLog-{DATE}.txt");
        }

        public static string GetDefaultReportFile()
        {
            return System.IO.Path.Combine(System.IO.Path.Combine(AppSettings.GetInstance().configStore.GetDataFolder(), "Logs"), "SyncReport-{DATE}.html");
        }

        /// <summary>
        /// Does not run the parameterless constructor, so every field that ParseArguments does not
        /// set keeps its type default. For example, Overwrite stays false and LogFile stays null
        /// when the first action is not an Execute action or its arguments fail verification. Name
        /// is read from the description, which Save fills with Name, so the name survives a save
        /// and reload.
        /// </summary>
        public ScheduledTask(Task value)
        {
            this._task = value;
            this._definition = value.Definition;
            this.Name = this._definition.RegistrationInfo.Description;
            this.Enabled = this._task.Enabled;
            // Password logon is recorded through SetInteractiveLogon. This value picks the registration
            // branch in Save.
            this.SetInteractiveLogon(this._task.Definition.Principal.LogonType == TaskLogonType.Password);
            this.Priority = this._definition.Settings.Priority;
            // Only the first action is inspected. Any later actions are ignored here and left
            // untouched by Save.
            if (this._definition.Actions.Count > 0 && this._definition.Actions[0].ActionType == TaskActionType.Execute)
            {
                ExecAction actions = this._definition.Actions[0] as ExecAction;
                this.ParseArguments(actions.Arguments);
            }
            this.SetIsNew(false);
        }

        /// <summary>
        /// Every operation except ZipUpload becomes a Copy task, and the direction is encoded in
        /// the two account ids. For example, an Upload to account 5 gives source 0 and destination
        /// 5, which BuildArguments writes as "upload". A Copy within one account puts the same id
        /// on both sides, which BuildArguments writes as "copy". Any other operation returns null.
        /// </summary>
        public static ScheduledTask From(CloudTask task)
        {
            ScheduledTask testsModelConsumer = null;
            if (task.Operation == CloudClient.TaskOperation.Copy)
            {
                testsModelConsumer = new ScheduledTask();
                testsModelConsumer.Operation = ScheduledTask.OperationTypes.Copy;
                testsModelConsumer.SetSourceAccountId(task.Account.Id.Value);
                testsModelConsumer.SetDestinationAccountId(task.Account.Id.Value);
                testsModelConsumer.SetDestination(task.Destination);
                testsModelConsumer.SetSource(task.Source);
                testsModelConsumer.Overwrite = true;
            }
            else if (task.Operation != CloudClient.TaskOperation.Download)
            {
                if (task.Operation == CloudClient.TaskOperation.Upload)
                {
                    testsModelConsumer = new ScheduledTask();
                    testsModelConsumer.Operation = ScheduledTask.OperationTypes.Copy;
                    testsModelConsumer.SetSourceAccountId(0U);
                    testsModelConsumer.SetDestinationAccountId(task.Account.Id.Value);
                    testsModelConsumer.SetDestination(task.Destination);
                    testsModelConsumer.SetSource(task.Source);
                    testsModelConsumer.Overwrite = true;
                }
                else if (task.Operation == CloudClient.TaskOperation.ZipUpload)
                {
                    testsModelConsumer = new ScheduledTask();
                    testsModelConsumer.Operation = ScheduledTask.OperationTypes.ZipUpload;
                    testsModelConsumer.SetSourceAccountId(0U);
                    testsModelConsumer.SetDestinationAccountId(task.Account.Id.Value);
                    testsModelConsumer.SetDestination(task.Destination);
                    testsModelConsumer.SetSource(task.Source);
                    testsModelConsumer.Overwrite = true;
                    testsModelConsumer.SetCompressionLevel(task.ZipOptions.GetCompressionLevel());
                    testsModelConsumer.SetZipPassword(task.ZipOptions.Password);
                }
                else if (task.Operation == CloudClient.TaskOperation.Transfer)
                {
                    testsModelConsumer = new ScheduledTask();
                    testsModelConsumer.Operation = ScheduledTask.OperationTypes.Copy;
                    // A transfer reads from the other account it names.
                    testsModelConsumer.SetSourceAccountId(task.SourceAccount.Id.Value);
                    testsModelConsumer.SetDestinationAccountId(task.Account.Id.Value);
                    testsModelConsumer.SetDestination(task.Destination);
                    testsModelConsumer.SetSource(task.Source);
                    testsModelConsumer.Overwrite = true;
                }
            }
            else
            {
                testsModelConsumer = new ScheduledTask();
                testsModelConsumer.Operation = ScheduledTask.OperationTypes.Copy;
                testsModelConsumer.SetSourceAccountId(task.Account.Id.Value);
                testsModelConsumer.SetDestinationAccountId(0U);
                testsModelConsumer.SetDestination(task.Destination);
                testsModelConsumer.SetSource(task.Source);
                testsModelConsumer.Overwrite = true;
            }
            return testsModelConsumer;
        }

        /// <summary>
        /// Lazily yields the text between characters for which the predicate is true, and drops
        /// those separator characters. A final piece is always yielded, so "a  b" yields "a", "",
        /// "b" and an empty input yields one empty string. The predicate is called exactly once for
        /// each character, in order, and SplitArguments relies on that to track its quote state.
        /// </summary>
        public static IEnumerable<string> Split(string param, Func<char, bool> ivk)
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

        /// <summary>
        /// Removes one pair of enclosing characters only when both ends match. For example, "\"x\""
        /// becomes x, while a lone quote character is returned unchanged because its length is
        /// below 2.
        /// </summary>
        public static string StripEnclosing(string init, char second)
        {
            return init.Length >= 2 && init[0] == second && init[init.Length - 1] == second ? init.Substring(1, init.Length - 2) : init;
        }

        /// <summary>
        /// The quote flag is toggled before the space test, so spaces inside quotes do not split.
        /// For example, runscheduledtask "a b" "c" yields runscheduledtask, a b and c. Empty pieces
        /// from repeated spaces are dropped. Only the outer pair of quotes is removed; inner quotes
        /// are kept as they are.
        /// </summary>
        internal static IEnumerable<string> SplitArguments(string res)
        {
            bool inQuotes = false;
            return ScheduledTask.Split(res, c =>
            {
                if (c == '"')
                    inQuotes = !inQuotes;
                return !inQuotes && c == ' ';
            }).Select(s => ScheduledTask.StripEnclosing(s.Trim(), '"')).Where(s => !string.IsNullOrEmpty(s));
        }

        /// <summary>
        /// Expects the form built by BuildArguments: the verb runscheduledtask, then the encrypted
        /// option string, then the check value. With fewer than three tokens, a different verb or a
        /// failed check, the method returns and leaves all fields unchanged.
        /// </summary>
        private void ParseArguments(string ident)
        {
            List<string> list = SplitArguments(ident).ToList<string>();
            if (list.Count < 3 || !(list[0] == "runscheduledtask"))
                return;
            List<string> stringList = ScheduledTask.DecodeArguments(list[1], list[2]);
            if (stringList == null)
                return;
            // Both flags are reset so that only options actually present in the arguments turn
            // them back on.
            this.EnableLog = false;
            this.SetLimitSpeed(false);
            // Collects the /logfile, /pre and encryption tokens, which are removed from the list
            // before the overwrite check and the verb dispatch. The other options stay in the
            // list. They do not shift the positional indexes, because BuildArguments writes every
            // option after the positional arguments.
            List<string> stringList1 = new List<string>();
            foreach (string str in stringList)
            {
                if (str.StartsWith("/logfile="))
                {
                    this.SetLogFile(str.Substring("/logfile=".Length));
                    this.EnableLog = true;
                    stringList1.Add(str);
                }
                if (str.StartsWith("/reportfile="))
                {
                    this.SetReportFile(str.Substring("/reportfile=".Length));
                    this.SetCreateReport(true);
                }
                if (str.StartsWith("/pre="))
                {
                    this.SetPreCommand(str.Substring("/pre=".Length));
                    stringList1.Add(str);
                }
                if (str.StartsWith("/emailresult"))
                    this.SendEmail = true;
                if (str.StartsWith("/encrypt="))
                {
                    this.SetEncryptionMode(3);
                    // The password is everything after the first '=', so a password that itself
                    // contains '=' is kept whole.
                    this.EncryptionPassword = str.Substring(str.IndexOf("=") + 1);
                    stringList1.Add(str);
                }
                if (str.StartsWith("/encrypt="))
                {
                    this.SetEncryptionMode(3);
                    this.EncryptionPassword = str.Substring(str.IndexOf("=") + 1);
                    stringList1.Add(str);
                }
                if (str.StartsWith("/encryptName="))
                {
                    this.SetEncryptionMode(2);
                    this.EncryptionPassword = str.Substring(str.IndexOf("=") + 1);
                    stringList1.Add(str);
                }
                if (str.StartsWith("/encryptContent="))
                {
                    this.SetEncryptionMode(1);
                    this.EncryptionPassword = str.Substring(str.IndexOf("=") + 1);
                    stringList1.Add(str);
                }
                if (str.StartsWith("/speedlimit="))
                {
                    this.SetSpeedLimit(str.Substring("/speedlimit=".Length));
                    if (!string.IsNullOrEmpty(this.GetSpeedLimit()))
                        this.SetLimitSpeed(true);
                }
                if (str.StartsWith("/zippassword="))
                    this.SetZipPassword(str.Substring(str.IndexOf("=") + 1));
                if (str.StartsWith("/compressionlevel="))
                    this.SetCompressionLevel(ZipOptions.ParseCompressionLevel(str.Substring(str.IndexOf("=") + 1)));
            }
            // List.Remove deletes only the first equal entry for each collected token.
            foreach (string str in stringList1)
                stringList.Remove(str);
            this.ReadOverwrite(stringList);
            // Positions depend on the verb. runsavedsync takes a name. upload and zipupload take
            // source, account and destination. download takes account, source and destination.
            // transfer takes account, source, account and destination. copy takes account, source
            // and destination, and reuses the source account for the destination. uint.Parse
            // throws on a non-numeric id, and the exception propagates out of the loading
            // constructor.
            if (stringList[0] == "runsavedsync")
            {
                this.Operation = ScheduledTask.OperationTypes.Sync;
                this.SetSyncName(stringList[1]);
            }
            else if (stringList[0] == "upload")
            {
                this.Operation = ScheduledTask.OperationTypes.Copy;
                this.SetSourceAccountId(0U);
                this.SetSource(stringList[1]);
                this.SetDestinationAccountId(uint.Parse(stringList[2]));
                this.SetDestination(stringList[3]);
            }
            else if (stringList[0] == "zipupload")
            {
                this.Operation = ScheduledTask.OperationTypes.ZipUpload;
                this.SetSourceAccountId(0U);
                this.SetSource(stringList[1]);
                this.SetDestinationAccountId(uint.Parse(stringList[2]));
                this.SetDestination(stringList[3]);
                // A zip task read back with level None is raised to Normal.
                if (this.GetCompressionLevel() == ZipOptions.CompressionLevels.None)
                    this.SetCompressionLevel(ZipOptions.CompressionLevels.Normal);
            }
            else if (stringList[0] == "download")
            {
                this.Operation = ScheduledTask.OperationTypes.Copy;
                this.SetDestinationAccountId(0U);
                this.SetSourceAccountId(uint.Parse(stringList[1]));
                this.SetSource(stringList[2]);
                this.SetDestination(stringList[3]);
            }
            else if (stringList[0] == "transfer")
            {
                this.Operation = ScheduledTask.OperationTypes.Copy;
                this.SetSourceAccountId(uint.Parse(stringList[1]));
                this.SetSource(stringList[2]);
                this.SetDestinationAccountId(uint.Parse(stringList[3]));
                this.SetDestination(stringList[4]);
            }
            else
            {
                // An unknown verb leaves Operation at its current value, which is the enum default
                // Copy for a freshly loaded task.
                if (!(stringList[0] == "copy"))
                    return;
                this.Operation = ScheduledTask.OperationTypes.Copy;
                this.SetSourceAccountId(uint.Parse(stringList[1]));
                this.SetSource(stringList[2]);
                this.SetDestinationAccountId(this.GetSourceAccountId());
                this.SetDestination(stringList[3]);
            }
        }

        /// <summary>
        /// Overwrite stays true unless a token is exactly "/R" or "/S". BuildArguments writes only
        /// "/S".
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
        /// The positional arguments come first and every option is appended after them, which keeps
        /// the indexes used by ParseArguments fixed. A Copy task with an empty source or
        /// destination throws "Invalid task", and Save's outer catch turns that into a false
        /// result.
        /// </summary>
        private string BuildArguments()
        {
            string str = "";
            if (this.Operation == ScheduledTask.OperationTypes.Sync)
            {
                // The report file is written only for Sync tasks, although ParseArguments reads it
                // for any verb.
                str = str + "runsavedsync " + StringExtensions.Quote(this.GetSyncName());
                if (this.GetCreateReport())
                    str = str + " " + StringExtensions.Quote("/reportfile=" + this.GetReportFile());
            }
            else if (this.Operation == ScheduledTask.OperationTypes.Copy)
            {
                if (!string.IsNullOrEmpty(this.GetSource()) && !string.IsNullOrEmpty(this.GetDestination()))
                {
                    // The verb is chosen from the pair of account ids. 0 and n gives upload, n and
                    // 0 gives download, two different non-zero ids give transfer, and equal ids
                    // give copy. For example, source 3 and destination 7 produce: transfer 3 "src"
                    // 7 "dst".
                    if (this.GetSourceAccountId() == 0U && this.GetDestinationAccountId() > 0U)
                        str = str + "upload " + StringExtensions.Quote(this.GetSource()) + " " + this.GetDestinationAccountId().ToString() + " " + StringExtensions.Quote(this.GetDestination());
                    else if (this.GetSourceAccountId() > 0U && this.GetDestinationAccountId() == 0U)
                        str = str + "download " + this.GetSourceAccountId().ToString() + " " + StringExtensions.Quote(this.GetSource()) + " " + StringExtensions.Quote(this.GetDestination());
                    else if (this.GetSourceAccountId() > 0U && this.GetDestinationAccountId() > 0U)
                    {
                        if (this.GetSourceAccountId() != this.GetDestinationAccountId())
                            str = str + "transfer " + this.GetSourceAccountId().ToString() + " " + StringExtensions.Quote(this.GetSource()) + " " + this.GetDestinationAccountId().ToString() + " " + StringExtensions.Quote(this.GetDestination());
                        else
                            str = str + "copy " + this.GetSourceAccountId().ToString() + " " + StringExtensions.Quote(this.GetSource()) + " " + StringExtensions.Quote(this.GetDestination());
                    }
                    else if (this.GetSourceAccountId() == 0U && this.GetDestinationAccountId() == 0U)
                        str = str + "copy " + this.GetSourceAccountId().ToString() + " " + StringExtensions.Quote(this.GetSource()) + " " + StringExtensions.Quote(this.GetDestination());
                }
                else
                    throw new System.Exception("Invalid task");
            }
            else if (this.Operation == ScheduledTask.OperationTypes.ZipUpload)
            {
                if (!string.IsNullOrEmpty(this.GetSource()) && !string.IsNullOrEmpty(this.GetDestination()))
                {
                    str = str + "zipupload " + StringExtensions.Quote(this.GetSource()) + " " + this.GetDestinationAccountId().ToString() + " " + StringExtensions.Quote(this.GetDestination());
                    if (!string.IsNullOrEmpty(this.GetZipPassword()))
                        str = str + " " + StringExtensions.Quote("/zippassword=" + this.GetZipPassword());
                    // The level is written only when it differs from Normal, so a missing option
                    // means Normal.
                    if (this.GetCompressionLevel() != ZipOptions.CompressionLevels.Normal)
                        str = str + " " + StringExtensions.Quote("/compressionlevel=" + ZipOptions.FormatCompressionLevel(this.GetCompressionLevel()));
                }
                else
                    throw new System.Exception("Invalid task");
            }
            if (this.GetEncryptionMode() == 1)
                str = str + " " + StringExtensions.Quote("/encryptContent=" + this.EncryptionPassword);
            else if (this.GetEncryptionMode() == 2)
                str = str + " " + StringExtensions.Quote("/encryptName=" + this.EncryptionPassword);
            else if (this.GetEncryptionMode() == 3)
                str = str + " " + StringExtensions.Quote("/encrypt=" + this.EncryptionPassword);
            // The options that check str.Length are skipped when no verb text was built.
            if (str.Length > 0 && this.SendEmail)
                str += " /emailresult";
            if (!this.Overwrite)
                str += " /S";
            if (str.Length > 0 && this.EnableLog && this.GetLogFile().Length > 0)
                str = str + " " + StringExtensions.Quote("/logfile=" + this.GetLogFile());
            if (str.Length > 0 && !string.IsNullOrEmpty(this.GetPreCommand()))
                str = str + " " + StringExtensions.Quote("/pre=" + this.GetPreCommand());
            if (str.Length > 0 && this.GetLimitSpeed() && this.GetSpeedLimit().Length > 0)
                str = str + " " + StringExtensions.Quote("/speedlimit=" + this.GetSpeedLimit());
            // Thrown when no text at all was built, for example for a Custom task with no options.
            if (str.Length == 0)
                throw new System.Exception("Invalid task");
            string str1 = ScheduledTask.EncryptArguments(str);
            string s = AppInfo.ComputeMd5Hash(str);
            // The token differs from one install to another. A task whose check value was made on
            // another install, or before the token was reset, fails verification in
            // DecodeArguments and loads with default values.
            string key = ScheduledTask.GetInstallToken() + "<ARGUMENTS_KEY>";
            // The scheduled command is "runscheduledtask", then the encrypted option string, then
            // a check value. The check value is AssetStub of the plain options, encrypted with
            // this install's token plus the arguments key. DecodeArguments rebuilds both to verify the
            // task.
            str = "runscheduledtask " + StringExtensions.Quote(str1) + " " + StringExtensions.Quote(StringEncryption.Encrypt(s, key));
            return str;
        }

        /// <summary>
        /// Encrypts the given text with the fixed arguments key alone, with no install token. Only
        /// the check value ties the task to this install.
        /// </summary>
        private static string EncryptArguments(string key)
        {
            return StringEncryption.Encrypt(key, "<ARGUMENTS_KEY>");
        }

        /// <summary>
        /// Returns null when the decrypted check value does not equal the hash of the decrypted
        /// options. Otherwise it returns the option tokens split the same way as the outer command
        /// line.
        /// </summary>
        internal static List<string> DecodeArguments(string instance, string result)
        {
            string reader = StringEncryption.Decrypt(instance, "<ARGUMENTS_KEY>", false);
            string s = AppInfo.ComputeMd5Hash(reader);
            return !(StringEncryption.Decrypt(result, ScheduledTask.GetInstallToken() + "<ARGUMENTS_KEY>", false) != s) ? ScheduledTask.SplitArguments(reader).ToList<string>() : null;
        }

        /// <summary>
        /// On first use it creates 15 hex characters from a new GUID, stores them protected in the
        /// configuration and saves at once, so later calls and later runs return the same token.
        /// </summary>
        internal static string GetInstallToken()
        {
            string str = Utils.UnProtectString(AppSettings.GetInstance().configStore.GetString("Sntoken", ""));
            if (string.IsNullOrEmpty(str))
            {
                str = Guid.NewGuid().ToString("N").Substring(0, 15);
                AppSettings.GetInstance().configStore.SetValue("Sntoken", Utils.ProtectString(str));
                AppSettings.GetInstance().configStore.Save();
            }
            return str;
        }

        /// <summary>
        /// Returns false when Name is empty, when the user cancels the password prompt, when
        /// registration fails, or on any other exception, including the "Invalid task" thrown by
        /// BuildArguments.
        /// </summary>
        public bool Save()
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
                // In the Task Scheduler library a zero limit means the task may run without a time
                // limit.
                this._definition.Settings.ExecutionTimeLimit = TimeSpan.Zero;
                try
                {
                    // Any exception here is ignored, so the save goes on with the priority the
                    // definition already has.
                    this._definition.Settings.Priority = this.Priority;
                }
                catch
                {
                }
                // The battery options are set only for new tasks, so changes made to an existing
                // task in Task Scheduler are kept.
                if (this.GetIsNew())
                {
                    this._definition.Settings.DisallowStartIfOnBatteries = false;
                    this._definition.Settings.StopIfGoingOnBatteries = false;
                }
                // A logon trigger always registers with the interactive token, whatever was chosen
                // before.
                if (this._definition.Triggers[0].TriggerType == TaskTriggerType.Logon)
                    this.SetInteractiveLogon(true);
                string text = null;
                bool flag = false;
                // When an existing task's name has changed, the old name is remembered. The old
                // task is deleted only after the new path registers, so a failed save leaves it in
                // place.
                if (!this.GetIsNew() && this._task != null && (flag = this.Name != this._task.Name))
                    text = this._task.Name;
                try
                {
                    if (this.GetInteractiveLogon())
                    {
                        // CreateOrUpdate overwrites any task that already exists at the same
                        // folder and name.
                        this._task = TaskService.Instance.RootFolder.RegisterTaskDefinition(AppInfo.GetAppFolderName() + "\\" + this.Name, this._definition, TaskCreation.CreateOrUpdate, WindowsIdentity.GetCurrent().Name, (string)null, TaskLogonType.InteractiveToken, (string)null);
                    }
                    else
                    {
                        string password = "";
                        // The password is sent straight to the registration call. Cancelling shows
                        // a message and registers nothing.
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
                    // The access-denied text triggers a second message that suggests running as
                    // administrator.
                    if (ex.Message.Contains("E_ACCESSDENIED"))
                        MessageBox.Show(Localizer.GetInstance().Translate("RUNASADMIN"), AppInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
                // The enabled state is applied to the registered task after registration.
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
        /// Returns an empty string for null, for DateTime.MinValue and for one fixed date. Any
        /// other value is shown with DateTime's default, culture-dependent formatting.
        /// </summary>
        internal static string FormatRunTime(DateTime? def)
        {
            if (def.HasValue && def.Value != DateTime.MinValue && def.Value != new DateTime(1999, 11, 30))
                return def.ToString();
            return "";
        }

        /// <summary>
        /// Custom is never set by From or ParseArguments, and BuildArguments writes no verb for it.
        /// </summary>
        public enum OperationTypes
        {
            Copy,
            Sync,
            Custom,
            ZipUpload,
        }
    }
}
