// Replacement for the TaskScheduler package (Microsoft.Win32.TaskScheduler), which drives the Windows Task Scheduler
// through COM: no COM and no Task Scheduler service here (under Mono the package's TaskService.Instance already throws
// NotSupportedException "The Task Scheduler library version for this system cannot be determined").
// Only the members the program calls, written from its calls.
// The tasks are kept in one XML file (TASKSCHEDULER_STORE, else <LocalApplicationData>/TaskScheduler/tasks.xml),
// folders as path prefixes; running a task starts its first action's program with its arguments.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskState { Unknown, Disabled, Queued, Ready, Running }

    public enum TaskCreation { Create = 2, Update = 4, CreateOrUpdate = 6 }

    public enum TaskLogonType { None, Password, S4U, InteractiveToken, Group, ServiceAccount, InteractiveTokenOrPassword }

    public enum TaskActionType { Execute = 0 }

    public enum TaskTriggerType { Event = 0, Time, Daily, Weekly, Monthly, MonthlyDOW, Idle, Registration, Boot, Logon }

    [Flags]
    public enum DaysOfTheWeek : short
    {
        Sunday = 1, Monday = 2, Tuesday = 4, Wednesday = 8, Thursday = 16, Friday = 32, Saturday = 64, AllDays = 127
    }

    public class TaskService
    {
        static readonly TaskService instance = new TaskService();

        public static TaskService Instance { get { return instance; } }

        public TaskFolder RootFolder { get { return new TaskFolder(this, ""); } }

        public TaskDefinition NewTask() { return new TaskDefinition(); }

        /// <summary>The tasks of every folder (searchAllFolders) or of the root only that the filter accepts.</summary>
        public Task[] FindAllTasks(Predicate<Task> filter, bool searchAllFolders = true)
        {
            return Load().Where(t => (searchAllFolders || t.Folder.Path == "") && (filter == null || filter(t))).ToArray();
        }

        internal static string StorePath
        {
            get
            {
                return Environment.GetEnvironmentVariable("TASKSCHEDULER_STORE")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TaskScheduler", "tasks.xml");
            }
        }

        internal static readonly Dictionary<string, Process> running = new Dictionary<string, Process>(StringComparer.OrdinalIgnoreCase);

        internal List<Task> Load()
        {
            List<Task> list = new List<Task>();
            lock (running)
            {
                if (!File.Exists(StorePath))
                    return list;
                foreach (XElement e in XDocument.Load(StorePath).Root.Elements("Task"))
                    list.Add(Task.FromXml(this, e));
            }
            return list;
        }

        internal void Save(List<Task> tasks)
        {
            lock (running)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
                new XDocument(new XElement("Tasks", tasks.Select(t => t.ToXml()))).Save(StorePath);
            }
        }

        internal static string Normalize(string path)
        {
            return path.Replace('/', '\\').Trim('\\');
        }

        internal void Update(Task task)
        {
            lock (running)
            {
                List<Task> tasks = Load();
                int i = tasks.FindIndex(t => string.Equals(t.Path, task.Path, StringComparison.OrdinalIgnoreCase));
                if (i >= 0) tasks[i] = task; else tasks.Add(task);
                Save(tasks);
            }
        }
    }

    public class TaskFolder
    {
        readonly TaskService service;

        internal TaskFolder(TaskService service, string path)
        {
            this.service = service;
            Path = path;
        }

        /// <summary>Full path without the leading backslash ("" for the root).</summary>
        public string Path { get; }

        public string Name { get { return Path == "" ? "\\" : Path.Substring(Path.LastIndexOf('\\') + 1); } }

        public Task RegisterTaskDefinition(string path, TaskDefinition definition)
        {
            return RegisterTaskDefinition(path, definition, TaskCreation.CreateOrUpdate, null, null, TaskLogonType.InteractiveToken, null);
        }

        /// <summary>Stores the definition under path (relative to this folder); Create fails on an existing task, Update on a missing one.</summary>
        public Task RegisterTaskDefinition(string path, TaskDefinition definition, TaskCreation createType, string userId, string password, TaskLogonType logonType, string sddl)
        {
            string full = Combine(path);
            Task old = service.Load().FirstOrDefault(t => string.Equals(t.Path, full, StringComparison.OrdinalIgnoreCase));
            if (old != null && createType == TaskCreation.Create)
                throw new InvalidOperationException("The task " + full + " already exists.");
            if (old == null && createType == TaskCreation.Update)
                throw new FileNotFoundException("The task " + full + " does not exist.");
            definition.Principal.LogonType = logonType;
            definition.Principal.UserId = userId;
            Task task = new Task(service, full, TaskDefinition.FromXml(definition.ToXml()));
            task.enabled = old == null || old.enabled;
            if (old != null)
            {
                task.lastRunTime = old.lastRunTime;
                task.lastRunCommand = old.lastRunCommand;
                task.lastTaskResult = old.lastTaskResult;
            }
            service.Update(task);
            return task;
        }

        public void DeleteTask(string path, bool exceptionOnNotExists = true)
        {
            string full = Combine(path);
            List<Task> tasks = service.Load();
            if (tasks.RemoveAll(t => string.Equals(t.Path, full, StringComparison.OrdinalIgnoreCase)) == 0)
            {
                if (exceptionOnNotExists)
                    throw new FileNotFoundException("The task " + full + " does not exist.");
                return;
            }
            service.Save(tasks);
        }

        string Combine(string path)
        {
            return TaskService.Normalize(Path == "" ? path : Path + "\\" + path);
        }
    }

    public class Task
    {
        readonly TaskService service;
        internal bool enabled = true;
        internal DateTime lastRunTime = DateTime.MinValue;
        internal string lastRunCommand = "";
        internal int lastTaskResult = 0x41303;

        internal Task(TaskService service, string path, TaskDefinition definition)
        {
            this.service = service;
            Path = path;
            Definition = definition;
        }

        public string Path { get; }

        public string Name { get { return Path.Substring(Path.LastIndexOf('\\') + 1); } }

        public TaskFolder Folder { get { return new TaskFolder(service, Path.LastIndexOf('\\') < 0 ? "" : Path.Substring(0, Path.LastIndexOf('\\'))); } }

        public TaskDefinition Definition { get; }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; service.Update(this); }
        }

        public TaskState State
        {
            get
            {
                Process p;
                lock (TaskService.running)
                    if (TaskService.running.TryGetValue(Path, out p) && !p.HasExited)
                        return TaskState.Running;
                return enabled ? TaskState.Ready : TaskState.Disabled;
            }
        }

        public DateTime LastRunTime { get { return lastRunTime; } }

        /// <summary>The exit code of the last run once it ended (0x41303 before any run, 0x41301 while running).</summary>
        public int LastTaskResult { get { return lastTaskResult; } }

        /// <summary>The earliest next start of an enabled trigger; MinValue when none will fire on time.</summary>
        public DateTime NextRunTime
        {
            get
            {
                if (!enabled)
                    return DateTime.MinValue;
                DateTime now = DateTime.Now;
                DateTime[] next = Definition.Triggers.Where(t => t.Enabled).Select(t => t.NextAfter(now)).Where(d => d != DateTime.MinValue).ToArray();
                return next.Length == 0 ? DateTime.MinValue : next.Min();
            }
        }

        /// <summary>Starts the first action's program with its arguments (the parameters are not passed on: $(Arg0) is not used).</summary>
        public RunningTask Run(params string[] parameters)
        {
            ExecAction action = Definition.Actions.OfType<ExecAction>().FirstOrDefault();
            if (action == null)
                throw new InvalidOperationException("The task has no action to run.");
            ProcessStartInfo info = new ProcessStartInfo(action.Path, action.Arguments ?? "") { UseShellExecute = false };
            if (!string.IsNullOrEmpty(action.WorkingDirectory))
                info.WorkingDirectory = action.WorkingDirectory;
            Process process = new Process { StartInfo = info, EnableRaisingEvents = true };
            // The run's end is written to the store as the exit code of the task (if the task still exists).
            process.Exited += delegate
            {
                lock (TaskService.running)
                {
                    Task stored = service.Load().FirstOrDefault(t => t.Path == Path);
                    if (stored != null)
                    {
                        stored.lastTaskResult = process.ExitCode;
                        service.Update(stored);
                    }
                }
            };
            lock (TaskService.running)
            {
                process.Start();
                TaskService.running[Path] = process;
                lastRunTime = DateTime.Now;
                lastRunCommand = info.FileName + " " + info.Arguments;
                lastTaskResult = 0x41301;
                service.Update(this);
            }
            return new RunningTask(process);
        }

        public void Stop()
        {
            Process p;
            lock (TaskService.running)
                if (TaskService.running.TryGetValue(Path, out p) && !p.HasExited)
                    p.Kill();
        }

        internal XElement ToXml()
        {
            XElement e = Definition.ToXml();
            e.Name = "Task";
            e.Add(new XAttribute("Path", Path), new XAttribute("Enabled", enabled), new XAttribute("LastRun", lastRunTime.ToString("o")),
                new XAttribute("LastRunCommand", lastRunCommand), new XAttribute("LastResult", lastTaskResult));
            return e;
        }

        internal static Task FromXml(TaskService service, XElement e)
        {
            Task task = new Task(service, (string)e.Attribute("Path"), TaskDefinition.FromXml(e));
            task.enabled = (bool)e.Attribute("Enabled");
            task.lastRunTime = DateTime.Parse((string)e.Attribute("LastRun"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            task.lastRunCommand = (string)e.Attribute("LastRunCommand");
            task.lastTaskResult = (int)e.Attribute("LastResult");
            return task;
        }
    }

    public class RunningTask
    {
        internal RunningTask(Process process) { Process = process; }

        public Process Process { get; }
    }

    public class TaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();

        public TaskSettings Settings { get; } = new TaskSettings();

        public TaskPrincipal Principal { get; } = new TaskPrincipal();

        public TriggerCollection Triggers { get; } = new TriggerCollection();

        public ActionCollection Actions { get; } = new ActionCollection();

        internal XElement ToXml()
        {
            return new XElement("Definition",
                new XElement("Description", RegistrationInfo.Description), new XElement("Source", RegistrationInfo.Source),
                new XElement("Date", RegistrationInfo.Date.ToString("o")),
                new XElement("Priority", Settings.Priority), new XElement("ExecutionTimeLimit", Settings.ExecutionTimeLimit.Ticks),
                new XElement("DisallowStartIfOnBatteries", Settings.DisallowStartIfOnBatteries), new XElement("StopIfGoingOnBatteries", Settings.StopIfGoingOnBatteries),
                new XElement("LogonType", Principal.LogonType), new XElement("UserId", Principal.UserId),
                new XElement("Triggers", Triggers.Select(t => t.ToXml())),
                new XElement("Actions", Actions.OfType<ExecAction>().Select(a => new XElement("Exec", new XAttribute("Path", a.Path ?? ""), new XAttribute("Arguments", a.Arguments ?? ""), new XAttribute("WorkingDirectory", a.WorkingDirectory ?? "")))));
        }

        internal static TaskDefinition FromXml(XElement e)
        {
            TaskDefinition d = new TaskDefinition();
            d.RegistrationInfo.Description = (string)e.Element("Description");
            d.RegistrationInfo.Source = (string)e.Element("Source");
            d.RegistrationInfo.Date = DateTime.Parse((string)e.Element("Date"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            d.Settings.Priority = (ProcessPriorityClass)Enum.Parse(typeof(ProcessPriorityClass), (string)e.Element("Priority"));
            d.Settings.ExecutionTimeLimit = TimeSpan.FromTicks((long)e.Element("ExecutionTimeLimit"));
            d.Settings.DisallowStartIfOnBatteries = (bool)e.Element("DisallowStartIfOnBatteries");
            d.Settings.StopIfGoingOnBatteries = (bool)e.Element("StopIfGoingOnBatteries");
            d.Principal.LogonType = (TaskLogonType)Enum.Parse(typeof(TaskLogonType), (string)e.Element("LogonType"));
            d.Principal.UserId = (string)e.Element("UserId");
            foreach (XElement t in e.Element("Triggers").Elements())
                d.Triggers.Add(Trigger.FromXml(t));
            foreach (XElement a in e.Element("Actions").Elements("Exec"))
                d.Actions.Add(new ExecAction((string)a.Attribute("Path"), (string)a.Attribute("Arguments"), (string)a.Attribute("WorkingDirectory")));
            return d;
        }
    }

    public class RegistrationInfo
    {
        public string Description { get; set; }

        public string Source { get; set; }

        public DateTime Date { get; set; } = DateTime.MinValue;
    }

    public class TaskSettings
    {
        public ProcessPriorityClass Priority { get; set; } = ProcessPriorityClass.BelowNormal;

        public TimeSpan ExecutionTimeLimit { get; set; } = TimeSpan.FromDays(3);

        public bool DisallowStartIfOnBatteries { get; set; } = true;

        public bool StopIfGoingOnBatteries { get; set; } = true;
    }

    public class TaskPrincipal
    {
        public TaskLogonType LogonType { get; set; } = TaskLogonType.InteractiveToken;

        public string UserId { get; set; }
    }

    public class TriggerCollection : List<Trigger> { }

    public class ActionCollection : List<Action> { }

    public abstract class Action
    {
        public abstract TaskActionType ActionType { get; }
    }

    public class ExecAction : Action
    {
        public ExecAction(string path, string arguments = null, string workingDirectory = null)
        {
            Path = path;
            Arguments = arguments;
            WorkingDirectory = workingDirectory;
        }

        public override TaskActionType ActionType { get { return TaskActionType.Execute; } }

        public string Path { get; set; }

        public string Arguments { get; set; }

        public string WorkingDirectory { get; set; }
    }

    public abstract class Trigger
    {
        public abstract TaskTriggerType TriggerType { get; }

        public DateTime StartBoundary { get; set; } = DateTime.Now;

        public bool Enabled { get; set; } = true;

        /// <summary>The first start strictly after the given time, or MinValue when the trigger has none.</summary>
        internal abstract DateTime NextAfter(DateTime time);

        protected string At { get { return StartBoundary.ToString("t", CultureInfo.CurrentCulture); } }

        internal virtual XElement ToXml()
        {
            return new XElement(GetType().Name, new XAttribute("Start", StartBoundary.ToString("o")), new XAttribute("Enabled", Enabled));
        }

        internal static Trigger FromXml(XElement e)
        {
            Trigger t;
            switch (e.Name.LocalName)
            {
                case "DailyTrigger": t = new DailyTrigger((short)(int)e.Attribute("Interval")); break;
                case "WeeklyTrigger": t = new WeeklyTrigger((DaysOfTheWeek)(short)(int)e.Attribute("Days"), (short)(int)e.Attribute("Interval")); break;
                case "LogonTrigger": t = new LogonTrigger(); break;
                case "BootTrigger": t = new BootTrigger(); break;
                default: t = new TimeTrigger(); break;
            }
            t.StartBoundary = DateTime.Parse((string)e.Attribute("Start"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            t.Enabled = (bool)e.Attribute("Enabled");
            return t;
        }
    }

    public class TimeTrigger : Trigger
    {
        public TimeTrigger() { }

        public TimeTrigger(DateTime startBoundary) { StartBoundary = startBoundary; }

        public override TaskTriggerType TriggerType { get { return TaskTriggerType.Time; } }

        internal override DateTime NextAfter(DateTime time) { return StartBoundary > time ? StartBoundary : DateTime.MinValue; }

        public override string ToString() { return "At " + At + " on " + StartBoundary.ToString("d", CultureInfo.CurrentCulture); }
    }

    public class DailyTrigger : Trigger
    {
        public DailyTrigger(short daysInterval = 1) { DaysInterval = daysInterval; }

        public override TaskTriggerType TriggerType { get { return TaskTriggerType.Daily; } }

        public short DaysInterval { get; set; }

        internal override DateTime NextAfter(DateTime time)
        {
            if (StartBoundary > time)
                return StartBoundary;
            long periods = (long)Math.Floor((time - StartBoundary).TotalDays / DaysInterval) + 1;
            return StartBoundary.AddDays(periods * DaysInterval);
        }

        public override string ToString() { return "At " + At + (DaysInterval == 1 ? " every day" : " every " + DaysInterval + " days"); }

        internal override XElement ToXml() { XElement e = base.ToXml(); e.Add(new XAttribute("Interval", DaysInterval)); return e; }
    }

    public class WeeklyTrigger : Trigger
    {
        public WeeklyTrigger(DaysOfTheWeek daysOfWeek = DaysOfTheWeek.Sunday, short weeksInterval = 1)
        {
            DaysOfWeek = daysOfWeek;
            WeeksInterval = weeksInterval;
        }

        public override TaskTriggerType TriggerType { get { return TaskTriggerType.Weekly; } }

        public DaysOfTheWeek DaysOfWeek { get; set; }

        public short WeeksInterval { get; set; }

        /// <summary>Weeks are counted from the week (Sunday first) of the start boundary; only every WeeksInterval-th week fires.</summary>
        internal override DateTime NextAfter(DateTime time)
        {
            DateTime weekStart = StartBoundary.Date.AddDays(-(int)StartBoundary.DayOfWeek);
            DateTime end = (StartBoundary > time ? StartBoundary.Date : time.Date).AddDays(7 * WeeksInterval + 7);
            for (DateTime day = StartBoundary.Date; day < end; day = day.AddDays(1))
            {
                DateTime start = day + StartBoundary.TimeOfDay;
                bool week = ((int)(day - weekStart).TotalDays / 7) % WeeksInterval == 0;
                if (week && (DaysOfWeek & (DaysOfTheWeek)(1 << (int)day.DayOfWeek)) != 0 && start >= StartBoundary && start > time)
                    return start;
            }
            return DateTime.MinValue;
        }

        public override string ToString()
        {
            return "At " + At + " every " + DaysOfWeek.ToString().Replace(",", "") + (WeeksInterval == 1 ? " of every week" : " every " + WeeksInterval + " weeks");
        }

        internal override XElement ToXml() { XElement e = base.ToXml(); e.Add(new XAttribute("Interval", WeeksInterval), new XAttribute("Days", (short)DaysOfWeek)); return e; }
    }

    public class LogonTrigger : Trigger
    {
        public override TaskTriggerType TriggerType { get { return TaskTriggerType.Logon; } }

        internal override DateTime NextAfter(DateTime time) { return DateTime.MinValue; }

        public override string ToString() { return "At log on of any user"; }
    }

    public class BootTrigger : Trigger
    {
        public override TaskTriggerType TriggerType { get { return TaskTriggerType.Boot; } }

        internal override DateTime NextAfter(DateTime time) { return DateTime.MinValue; }

        public override string ToString() { return "At system startup"; }
    }
}
