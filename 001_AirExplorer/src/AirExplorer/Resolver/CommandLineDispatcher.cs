/*
 * Runs one command-line invocation from start to end and holds the logging and helpers that the
 * command classes share. RunSpecification strips the global switches from the arguments, checks
 * the command-line password, unpacks a scheduled task if one is named, and runs an optional
 * external pre-command. It then dispatches on the command name, passing up to eight positional
 * arguments. Commands report through PrepareItem and PushItem, which write to the log file
 * RateItem opened, or to the console; the static stream, writer and rollover counter are shared
 * state. Cloud commands call CountSpecification, ResolveSpecification, CollectSpecification and
 * RemoveSpecification in that order.
 */
namespace AirExplorer.Resolver {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using AirExplorer;
    using AirExplorer.Annotations;
    using AirExplorer.Composer;
    using AirExplorer.Expressions;
    using AirExplorer.Licensing;
    using AirExplorer.Listeners;
    using AirExplorer.Serialization;
    using AirExplorer.Services;
    using AirExplorer.Structs;
    using CloudClient;
    using CloudClient.CmdLine;
    using CloudClient.Sync;
    using Renci.Common;
    using Renci.Consumers;
    using Renci.Instances;
    using Renci.Schemes;

    internal class CommandLineDispatcher {
        /// <summary>
        /// Open log file stream; PrepareItem reads its length for rollover and locks on it.
        /// </summary>
        private static Stream _RegRequest;

        /// <summary>
        /// Help text for the cloud alias argument, used in each command's usage output.
        /// </summary>
        internal static string _AuthenticationRequest = "cloud account alias as definded in " + AppInfo.GetProductName() + " GUI, check \"accounts\" command to get a list of configured clouds";
        /// <summary>
        /// Executable name shown in usage and unknown-command messages.
        /// </summary>
        internal static string m_InvocationRequest = "AirExplorerCmd";
        /// <summary>
        /// Count of log rollovers so far; each rollover adds one and appends it as a "-N" suffix to
        /// the file name.
        /// </summary>
        private static int configRequest = 0;
        /// <summary>
        /// Log path as given, with date macros still unexpanded, so a rollover expands them again
        /// at the current time.
        /// </summary>
        internal static string m_StructRequest;
        /// <summary>
        /// Synchronized writer over the log stream; while it is null, messages go to the console.
        /// </summary>
        internal static TextWriter _ReaderRequest;

        /// <summary>
        /// Maps a result code to the text used in the result e-mail; codes not listed give an empty
        /// string.
        /// </summary>
        internal static string CancelSpecification(CmdError res) {
            switch (res) {
                case CmdError.OK:
                    return "Success";
                case CmdError.OKSOMEFILESIGNORED:
                    return "Success, some files were up to date";
                case CmdError.NOCOPYDONE:
                    return "Success, no copy was done, files were up to date";
                case CmdError.ERROR:
                    return "Error, check the task log file for details";
                case CmdError.PARTIALERROR:
                    return "Error, some files were copied but other files failed, check the task log file for details";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns the result of the dispatched command, or ERROR when the password check or
        /// scheduled-task decoding fails. The log and e-mail switches take effect before dispatch,
        /// and the log is closed on every path that reaches the end.
        /// </summary>
        internal static CmdError RunSpecification(string[] setup) {
            CmdError res = CmdError.OK;
            bool flag = false;
            AppServices.AppContext.Instance.AuthenticationRequired = true;

            // From here on, every library log event passes through ExcludeSpecification into this
            // class's output.
            CloudClient.Export.Log.Instance.OnLog += ExcludeSpecification;
            string password = "";
            string preExecutionCommandFilename = "";
            LogCompareEvents activationItem = LogCompareEvents.No;
            bool donotreadfiltered = false;
            bool syncRootOnly = false;
            List<string> filteredArguments = new List<string>();

            // Each switch is matched by prefix and its value is cut off by the prefix length, e.g.
            // "/logfile=C:\l.log" gives Substring(9) = "C:\l.log". Anything not recognized stays
            // as a positional argument.
            foreach (string s in setup) {
                if (s.StartsWith("/password=")) {
                    password = s.Substring(10);
                } else if (s.StartsWith("/logfile=")) {
                    m_StructRequest = s.Substring(9);
                    RateItem(m_StructRequest);
                } else if (s.StartsWith("/pre=")) {
                    preExecutionCommandFilename = s.Substring(5);
                } else if (s.StartsWith("/emailresult")) {
                    flag = true;
                } else if (s.StartsWith("/speedlimit=")) {
                    string text3 = s.Substring(12);
                    PrepareItem("Applying bandwidth config file settings: " + text3, false);
                    BandwidthScheduler.GetInstance().LoadTables(text3, true);
                } else if (s.StartsWith("/compareonlydiff")) {
                    activationItem = LogCompareEvents.ShowDifferences;
                } else if (s.StartsWith("/compareonly")) {
                    activationItem = LogCompareEvents.ShowAll;
                } else if (s.StartsWith("/donotreadfiltered")) {
                    donotreadfiltered = true;
                } else if (s.StartsWith("/syncrootonly")) {
                    syncRootOnly = true;
                } else {
                    filteredArguments.Add(s);
                }
            }

            setup = filteredArguments.ToArray();
            // Only switches, no command: answered as with no arguments (the help).
            string commandName = setup.Length > 0 ? setup[0] : "help";
            // Missing positions become empty strings, which the command classes treat as absent.
            // Position 5 is the conflict option of upload, zipupload, transfer and startsync.
            string argument1 = setup.Length > 1 ? setup[1] : "";
            string argument2 = setup.Length > 2 ? setup[2] : "";
            string argument3 = setup.Length > 3 ? setup[3] : "";
            string argument4 = setup.Length > 4 ? setup[4] : "";
            string conflictOption = setup.Length > 5 ? setup[5] : "";
            string argument5 = setup.Length > 6 ? setup[6] : "";
            string argument6 = setup.Length > 7 ? setup[7] : "";
            string argument7 = setup.Length > 8 ? setup[8] : "";
            // help and runscheduledtask skip the enable and password checks; every other command
            // needs EnableCommandLine.
            if (commandName != "help" && commandName != "runscheduledtask") {
                if (AppConfiguration.AppSettings.GetInstance().configStore.GetBool("EnableCommandLine")) {
                    string text5 = AppConfiguration.AppSettings.GetInstance().configStore.GetString("CommandLinePassword");
                    // A configured password with none supplied is refused before any hashing.
                    if (password.Length == 0 && !string.IsNullOrEmpty(text5)) {
                        PrepareItem("Please include the configured command line password using the argument /password=[password]", false);
                        return CmdError.ERROR;
                    }
                    // The supplied password is hashed and compared with the stored value, so the
                    // setting must hold the hash. Supplying a password when none is configured is
                    // also refused; with neither set, the check passes.
                    if (!string.IsNullOrEmpty(text5) || !string.IsNullOrEmpty(password)) {
                        password = AppInfo.ComputeMd5Hash(password);
                        if (text5.Length != 0) {
                            if (password != text5) {
                                PrepareItem("Invalid password.", false);
                                return CmdError.ERROR;
                            }
                        } else {
                            PrepareItem("Please enter a password for the command line interface in the " + AppInfo.GetProductName() + " preferences.", false);
                            return CmdError.ERROR;
                        }
                    }
                } else {
                    PrepareItem("Command line support is disabled. To execute command line commands you must enable it in the " + AppInfo.GetProductName() + " preferences.", false);
                    return CmdError.ERROR;
                }
            }

            List<string> scheduledTaskSetup = null;
            if (commandName == "runscheduledtask") {
                // A decoded task is a list whose first element is the command name, followed by
                // its arguments.
                scheduledTaskSetup = ScheduledTask.DecodeArguments(argument1, argument2);
                if (scheduledTaskSetup != null) {
                    commandName = scheduledTaskSetup[0];
                    // Matches are gathered first and removed afterwards, because removing from the
                    // list inside the foreach would throw.
                    List<string> argumentsToRemove = new List<string>();
                    foreach (string s in scheduledTaskSetup) {
                        if (s.StartsWith("/logfile=")) {
                            m_StructRequest = s.Substring(9);
                            RateItem(m_StructRequest);
                            argumentsToRemove.Add(s);
                        } else if (s.StartsWith("/pre=")) {
                            preExecutionCommandFilename = s.Substring(5);
                            argumentsToRemove.Add(s);
                        } else if (s.StartsWith("/emailresult")) {
                            flag = true;
                            argumentsToRemove.Add(s);
                        } else if (s.StartsWith("/speedlimit=")) {
                            string text3 = s.Substring(12);
                            PrepareItem("Applying bandwidth config file settings: " + text3, false);
                            BandwidthScheduler.GetInstance().LoadTables(text3, true);
                            argumentsToRemove.Add(s);
                        }
                    }

                    foreach (string s in argumentsToRemove) {
                        scheduledTaskSetup.Remove(s);
                    }

                    // The positional arguments are read again from the task list, without the
                    // switches removed above.
                    argument1 = scheduledTaskSetup.Count > 1 ? scheduledTaskSetup[1] : "";
                    argument2 = scheduledTaskSetup.Count > 2 ? scheduledTaskSetup[2] : "";
                    argument3 = scheduledTaskSetup.Count > 3 ? scheduledTaskSetup[3] : "";
                    argument4 = scheduledTaskSetup.Count > 4 ? scheduledTaskSetup[4] : "";
                    conflictOption = scheduledTaskSetup.Count > 5 ? scheduledTaskSetup[5] : "";
                    argument5 = scheduledTaskSetup.Count > 6 ? scheduledTaskSetup[6] : "";
                    argument6 = scheduledTaskSetup.Count > 7 ? scheduledTaskSetup[7] : "";
                    argument7 = scheduledTaskSetup.Count > 8 ? scheduledTaskSetup[8] : "";
                } else {
                    // commandName stays "runscheduledtask", which no branch below matches, so the
                    // unknown-command path also runs.
                    PrepareItem("Invalid scheduled task definition, please check it in " + AppInfo.GetProductName(), false);
                    res = CmdError.ERROR;
                }
            }

            PrepareItem(AppInfo.GetProductName() + " " + AppInfo.GetVersion()
                + " command line", false);

            // The pre-command runs after the password check and before the command, and its
            // failure does not stop the command.
            if (!string.IsNullOrEmpty(preExecutionCommandFilename)) {
                CheckSpecification(preExecutionCommandFilename);
            }

            // Left true only for commands that may change account data; accounts, help and unknown
            // commands skip the save below.
            bool setupLoggingLevel2 = true;
            if (commandName == "runsavedsync") {
                res = SyncRunner.SavedSyncRunner.Run(argument1, flag, activationItem);
            } else if (commandName == "upload") {
                res = UploadCommand.DefineItem(argument1, argument2, argument3, argument4, conflictOption);
            } else if (commandName == "zipupload") {
                res = ZipUploadCommand.InsertItem(argument1, argument2, argument3, argument4, conflictOption);
            } else if (commandName == "download") {
                res = DownloadCommand.CloneItem(argument1, argument2, argument3, argument4);
            } else if (commandName == "transfer") {
                res = TransferCommand.TransferItem(argument1, argument2, argument3, argument4, conflictOption, argument5);
            } else if (commandName == "accounts") {
                setupLoggingLevel2 = false;
                res = AccountsCommand.ReadSpecification(argument1);
            } else if (commandName == "delete") {
                res = DeleteCommand.DeleteItem(argument1, argument2);
            } else if (commandName == "rename") {
                res = RenameCommand.PrintItem(argument1, argument2, argument3);
            } else if (commandName == "copy") {
                res = CopyCommand.QueryItem(argument1, argument2, argument3, argument4);
            } else if (commandName == "move") {
                res = MoveCommand.CallItem(argument1, argument2, argument3);
            } else if (commandName == "mkdir") {
                res = InterceptorTokenLicense.CompareItem(argument1, argument2);
            } else if (commandName == "dir") {
                res = DirectoryCommand.ListItems(argument1, argument2, argument3, argument4);
            } else if (commandName == "quota") {
                res = QuotaCommand.IncludeItem(argument1);
            } else if (commandName == "startsync") {
                string text9 = "";
                // The hash, filter and report-file switches of startsync may sit in any of
                // positions 6 to 8; the first match in order wins.
                if (argument5 == "/enablehash" || argument6 == "/enablehash" || argument7 == "/enablehash") {
                    text9 = "/enablehash";
                }

                string text10 = "";
                if (argument5.StartsWith("/filter")) {
                    text10 = argument5;
                } else if (argument6.StartsWith("/filter")) {
                    text10 = argument6;
                } else if (argument7.StartsWith("/filter")) {
                    text10 = argument7;
                }

                string text11 = "";
                if (argument5.StartsWith("/reportfile")) {
                    text11 = argument5;
                } else if (argument6.StartsWith("/reportfile")) {
                    text11 = argument6;
                } else if (argument7.StartsWith("/reportfile")) {
                    text11 = argument7;
                }

                res = CloudSyncCli.SyncCommand.StartSync(argument1, argument2, argument3, argument4, conflictOption, text9, text10, text11, flag, activationItem, donotreadfiltered, syncRootOnly);
            } else if (commandName == "help") {
                setupLoggingLevel2 = false;
                res = HelpCommand.InstantiateItem();
            } else {
                setupLoggingLevel2 = false;
                Console.WriteLine("Unknown command {0}", commandName);
                Console.WriteLine("Run " + CommandLineDispatcher.m_InvocationRequest + " help to get a list of commands");
                res = CmdError.ERROR;
            }

            // The e-mail shows the arguments that actually ran: the task's list when a scheduled
            // task was decoded, otherwise the filtered command line.
            List<string> list3 = scheduledTaskSetup ?? filteredArguments;
            // startsync and runsavedsync receive the e-mail flag and handle e-mail themselves, so
            // they are excluded here.
            if (flag && (commandName != "startsync" && commandName != "runsavedsync")) {
                string errDesc = CancelSpecification(res);
                string text6 = "Command " + string.Join(" ", list3.ToArray()) + " executed" + System.Environment.NewLine;
                text6 = text6 + "Result: " + (int)res + " - " + errDesc + System.Environment.NewLine;
                text6 += "You can check the details in the log file.";
                // The send status that comes back is logged.
                FacadeIdentifier.SendEmail(commandName + " task executed - " + errDesc, text6, false, out string text7);
                PrepareItem(text7, false);
            }

            if (setupLoggingLevel2) {
                ZALRIZO.AccountManager.GetInstance().Save();
            }

            ConcatItem();
            return res;
        }

        /// <summary>
        /// Runs an external program given as one command-line string and copies its output lines
        /// into the log. Any failure, including an empty string whose first token is missing, is
        /// logged and does not reach the caller.
        /// </summary>
        private static void CheckSpecification(string last) {
            try {
                List<string> setup = (from line in AppInfo.SplitArguments(last)
                    select line).ToList();
                // The first token is the program; the rest are joined again with single spaces,
                // leaving a trailing space.
                string fileName = setup[0];
                setup.RemoveAt(0);
                string arguments = "";
                foreach (string line2 in setup) {
                    arguments = arguments + line2 + " ";
                }

                string filename = last;
                // For "net use X Y ..." the logged text is "Connecting X to Y", so the rest of the
                // command line is not written to the log.
                if (fileName == "net" && setup.Count >= 3 && setup[0] == "use") {
                    filename = "Connecting " + setup[1] + " to " + setup[2];
                }

                PrepareItem("Executing command: " + filename, false);
                Process p = new Process();
                p.StartInfo.FileName = fileName;
                p.StartInfo.Arguments = arguments;
                p.EnableRaisingEvents = false;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.RedirectStandardInput = true;
                // Console programs write in the OEM code page, so both pipes are decoded with it
                // instead of the default encoding.
                p.StartInfo.StandardOutputEncoding = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage);
                p.StartInfo.StandardErrorEncoding = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage);
                p.Start();
                StreamReader sr = p.StandardOutput;
                StreamReader standardError = p.StandardError;
                StreamWriter standardInput = p.StandardInput;
                string text;
                // Standard error is drained while standard output is read, so a process that
                // fills the error pipe first cannot block; its lines are logged after the output.
                System.Threading.Tasks.Task<string> errorText = standardError.ReadToEndAsync();
                while (!sr.EndOfStream) {
                    text = sr.ReadLine();
                    if (!string.IsNullOrEmpty(text)) {
                        PrepareItem(text, false);
                    }
                }

                StringReader errorLines = new StringReader(errorText.Result);
                while (errorLines.Peek() >= 0) {
                    text = errorLines.ReadLine();
                    if (!string.IsNullOrEmpty(text)) {
                        PrepareItem(text, false);
                    }
                }

                // Both pipes are fully read by now, so waiting cannot deadlock.
                p.WaitForExit();
                int num = p.ExitCode;
                p.Close();
            } catch (Exception ex) {
                PrepareItem("Could not execute command: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Library log handler: NotLog events are dropped, and OnlyToFile events are written only
        /// when a log file is open.
        /// </summary>
        private static void ExcludeSpecification(CloudClient.Export.Log.LogImportance v, string b) {
            if (v != CloudClient.Export.Log.LogImportance.NotLog) {
                PrepareItem(b, v == CloudClient.Export.Log.LogImportance.OnlyToFile);
            }
        }

        /// <summary>
        /// Polls every 800 ms, with a WaitOne on an event that is never set acting as a sleep,
        /// until every kernel task is Completed, Error or Cancelled. An empty task list ends the
        /// loop after the first wait.
        /// </summary>
        internal static void CollectSpecification() {
            ManualResetEvent mreKey = new ManualResetEvent(false);
            List<AirExplorer.Core.CloudTask> currTasks;

            do {
                mreKey.WaitOne(800);
                currTasks = AirExplorer.Core.Kernel.Instance.Tasks.CalculateComparator();
            } while (!currTasks.All(task => task.State == TaskState.Completed || task.State == TaskState.Error || task.State == TaskState.Cancelled));
        }

        /// <summary>
        /// Cancelled tasks do not affect the result. For example, 3 completed and 3 errors give
        /// ERROR; 3 completed and 1 error give PARTIALERROR; no errors give OK.
        /// </summary>
        internal static CmdError RemoveSpecification() {
            AirExplorer.Core.Kernel.Instance.Tasks.UpdateComparator(out var completedCount, out var _, out var cancelledCount, out var errorCount);
            if (errorCount > 0) {
                if (errorCount == completedCount) {
                    return CmdError.ERROR;
                }

                return CmdError.PARTIALERROR;
            }

            return CmdError.OK;
        }

        /// <summary>
        /// "/S" gives Skip, "/R" gives Rename, and anything else, including "" and "/O", gives
        /// Overwrite.
        /// </summary>
        internal static ConflictOptions ResolveSpecification(string i) {
            ConflictOptions flags = ConflictOptions.Overwrite;
            if (i == "/S") {
                flags = ConflictOptions.Skip;
            } else if (i == "/R") {
                flags = ConflictOptions.Rename;
            }

            return flags;
        }

        /// <summary>
        /// Every failure is written out and returns null, and callers turn null into ERROR. An
        /// alias must match exactly one account before a connection is made.
        /// </summary>
        internal static AirExplorer.Core.AccountManager CountSpecification(string ident) {
            List<CloudClient.Model.Account> models = ZALRIZO.AccountManager.GetInstance().QueryParser(ident);
            if (models.Count != 0) {
                if (models.Count > 1) {
                    PushItem("There are several cloud accounts with the same alias {0} defined, please rename them to be unique", ident);
                    return null;
                } else {
                    AirExplorer.Core.AccountManager password = AirExplorer.Core.Kernel.Instance.ConnectConfig(models[0].Provider, models[0].Name, models[0].DisplayName);
                    if (password == null) {
                        PushItem("Cloud account not found {0}", ident);
                        return null;
                    }

                    return password;
                }
            } else {
                PushItem("Account alias {0} not found, run \"accounts\" command so see a list of all the definded accounts", ident);
                return null;
            }
        }

        /// <summary>
        /// Lays rows out as a text table: each column is as wide as its longest cell plus vis_X.
        /// For rows {"a","bbb"} and {"cc","d"} with vis_X 1, the widths are 3 and 4, giving "a  bbb
        /// " and "cc d   ". Rows are joined by newlines with none at the end. reference must be
        /// non-empty, and every row must have the first row's column count.
        /// </summary>
        internal static string RevertSpecification(List<string[]> reference, int vis_X = 1) {
            int columnCount;
            int[] array = new int[columnCount = reference[0].Length];
            for (int column = 0; column < columnCount; column++) {
                array[column] = reference.Max(x => x[column].Length) + vis_X;
            }

            StringBuilder sb = new StringBuilder();
            bool firstLine = true;
            foreach (string[] line in reference) {
                if (!firstLine) {
                    sb.AppendLine();
                }

                firstLine = false;
                for (int i = 0; i < line.Length; i++) {
                    string text = line[i];
                    sb.Append(text.PadRight(array[i]));
                }
            }

            return sb.ToString();
        }

        /// <summary>The macros {DATE}, {DATETIME} and {DATETIMESECONDS} of a /logfile or /reportfile path, expanded.</summary>
        internal static string ExpandDateMacros(string instance) {
            // All three use local time with the invariant culture; "{DATE}" does not occur inside
            // the other two macros, so the replacement order does not matter.
            instance = instance.Replace("{DATE}", DateTime.Now.ToString("yyyMMdd", CultureInfo.InvariantCulture));
            instance = instance.Replace("{DATETIME}", DateTime.Now.ToString("yyyMMdd-HHmm", CultureInfo.InvariantCulture));
            return instance.Replace("{DATETIMESECONDS}", DateTime.Now.ToString("yyyMMdd-HHmmss", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Opens the log for appending and installs the shared writer; a non-zero counter_start
        /// adds a "-N" suffix before the last dot, e.g. C:\logs\run.log with 2 gives
        /// C:\logs\run-2.log. On failure the writer is left null, so output falls back to the
        /// console.
        /// </summary>
        private static void RateItem(string instance, int counter_start = 0) {
            try {
                // The path is stored before expansion so that a later rollover expands the macros
                // again.
                m_StructRequest = instance;
                string directoryName = System.IO.Path.GetDirectoryName(instance);
                try {
                    // Failure here is ignored; a directory that is still missing makes the
                    // FileStream open fail instead, which is reported.
                    Directory.CreateDirectory(directoryName);
                } catch {
                }

                instance = ExpandDateMacros(instance);
                if (counter_start != 0) {
                    int filenameNo;
                    if ((filenameNo = instance.LastIndexOf('.')) > 1) {
                        instance = instance.Insert(filenameNo, "-" + counter_start);
                    }
                }

                CommandLineDispatcher._RegRequest = new FileStream(instance, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                // OpenOrCreate plus a seek to the end appends to an existing log instead of
                // truncating it.
                CommandLineDispatcher._RegRequest.Seek(0, SeekOrigin.End);

                // Synchronized because log events can arrive from kernel task threads while the
                // main thread also writes.
                CommandLineDispatcher._ReaderRequest = TextWriter.Synchronized(new StreamWriter(CommandLineDispatcher._RegRequest));
            } catch (Exception e) {
                CommandLineDispatcher._ReaderRequest = null;
                PrepareItem("Error opening log file " + e.Message, false);
            }
        }

        /// <summary>
        /// Closing the writer also closes the stream under it; setting the writer to null sends
        /// later messages to the console.
        /// </summary>
        private static void ConcatItem() {
            try {
                if (CommandLineDispatcher._ReaderRequest != null) {
                    CommandLineDispatcher._ReaderRequest.Close();
                    CommandLineDispatcher._ReaderRequest = null;
                }
            } catch {
            }
        }

        /// <summary>
        /// Formats first with the arguments, as string.Format does, and always allows console
        /// output.
        /// </summary>
        internal static void PushItem(string first, params object[] arg) {
            PrepareItem(string.Format(first, arg));
        }

        /// <summary>
        /// Writes one message to the log file with a local-time stamp and a tab, flushing each
        /// line, or to the console when no log is open. requiresivk marks file-only messages, which
        /// are dropped without a log.
        /// </summary>
        internal static void PrepareItem(string v = "", bool requiresivk = false) {
            if (CommandLineDispatcher._ReaderRequest != null) {
                // With LogToNewFile on, the size limit is checked before each write, and the lock
                // keeps the check, the rollover and the write together.
                if (AppConfiguration.AppSettings.GetInstance().configStore.GetBool("LogToNewFile", false)) {
                    lock (CommandLineDispatcher._RegRequest) {
                        try {
                            // LogFileSize is in megabytes, default 100, giving a limit of
                            // 104,857,600 bytes.
                            long settingConst = AppConfiguration.AppSettings.GetInstance().configStore.GetLong("LogFileSize", 100) * 1024 * 1024;
                            if (CommandLineDispatcher._RegRequest.Length > settingConst) {
                                // Rollover closes the current file and opens the next numbered one
                                // from the stored, unexpanded path.
                                CommandLineDispatcher.ConcatItem();
                                configRequest++;

                                CommandLineDispatcher.RateItem(m_StructRequest, configRequest);
                            }
                        } catch (Exception e) {
                            Console.WriteLine(e.ToString());
                        }

                        try {
                            // A write failure, including a writer left null by a failed rollover,
                            // falls back to the console.
                            CommandLineDispatcher._ReaderRequest.WriteLine(DateTime.Now.ToString() + "\t" + v);
                            CommandLineDispatcher._ReaderRequest.Flush();
                        } catch {
                            try {
                                Console.WriteLine(DateTime.Now.ToString() + "\t" + v);
                            } catch {
                            }
                        }
                    }
                } else {
                    try {
                        CommandLineDispatcher._ReaderRequest.WriteLine(DateTime.Now.ToString() + "\t" + v);
                        CommandLineDispatcher._ReaderRequest.Flush();
                    } catch {
                        try {
                            Console.WriteLine(DateTime.Now.ToString() + "\t" + v);
                        } catch {
                        }
                    }
                }
            } else {
                if (!requiresivk) {
                    try {
                        Console.WriteLine(v);
                    } catch {
                    }
                }
            }
        }

        /// <summary>
        /// Reports an unhandled exception: type name, stack trace and inner exception, with the
        /// frame prefixes of several UI languages removed. It writes to the Windows event log under
        /// the program id, retries under "Application Error", then sends the text to the normal
        /// output.
        /// </summary>
        private static void LoginItem(object value, UnhandledExceptionEventArgs col) {
            Exception ex = col.ExceptionObject as Exception;
            string text = ex.GetType().FullName;
            string text2 = ex.Message;
            string text3 = "";
            if (ex.InnerException != null) {
                text3 = ex.InnerException.ToString();
                text3 = text3.Replace("   at ", "");
                text3 = text3.Replace("   en ", "");
                text3 = text3.Replace("   em ", "");
                text3 = text3.Replace("   à ", "");
                text2 = text2 + " inner: " + ex.InnerException.Message;
            }

            string text4 = ex.StackTrace;
            text4 = text4.Replace("   at ", "");
            text4 = text4.Replace("   en ", "");
            text4 = text4.Replace("   em ", "");
            text4 = text4.Replace("   à ", "");
            // For InvalidProgramException the stack trace is replaced with a reinstall hint.
            if (ex is InvalidProgramException) {
                text4 = "Please reinstall Air Explorer";
            }

            string text5 = text + "\r\n" + text4 + "\r\n" + text3;

            try {
                EventLog eventLog = new EventLog();
                eventLog.Source = AppInfo.GetProgramId();
                eventLog.WriteEntry(text5, EventLogEntryType.Warning);
            } catch {
                try {
                    EventLog eventLog = new EventLog();
                    eventLog.Source = "Application Error";
                    eventLog.WriteEntry(text5, EventLogEntryType.Warning);
                } catch {
                }
            }

            PrepareItem(text5);
        }
    }
}
