using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using AppConfiguration;
using CloudClient;
using CloudClient.Model;

namespace AirExplorer.Core
{
    // What the task engine (Kernel) and the main window call on the transfer queue, written from
    // those calls: the queue itself, the task base and the task kinds the kernel tells apart, the
    // per-account manager, the scheduler it stops. The queue keeps its pending transfers in
    // tasks.xml beside the settings (the transfers: src/Explorer/QueuedTransfers.cs).

    internal delegate void QueueSizeChangedHandler(int newSize);

    internal abstract partial class CloudTask
    {
        public TaskState State { get; protected internal set; }

        /// <summary>What tasks.xml keeps of a transfer: where it reads, where it writes, whose account.</summary>
        public string Source { get; set; }

        public string Destination { get; set; }

        public Account Account { get; set; }

        /// <summary>The account a copy between accounts reads from (Account is the one it writes to).</summary>
        public Account SourceAccount { get; set; }

        /// <summary>A zip upload's zip options (kept when it is scheduled), else null.</summary>
        public AirExplorer.Classes.ZipOptions ZipOptions { get; set; }

        /// <summary>The name a transfer gives its copy instead of the file's (the file-exists prompt's keep both), or null.</summary>
        public string NewName { get; set; }

        public int Retries { get; protected set; }

        public long Size { get; protected set; }

        public long Transferred { get; protected set; }

        public long Speed { get; protected set; }

        protected DateTime errorTime;

        public DateTime GetErrorTime()
        {
            return errorTime;
        }

        public abstract void Start();

        /// <summary>A task waiting its turn is held, a running one stops its transfer and is held; the kernel starts only queued ones.</summary>
        public void Stop()
        {
            if (State == TaskState.Queued || State == TaskState.Running)
            {
                State = TaskState.Paused;
                uploader?.Cancel();
                downloader?.Cancel();
            }
        }

        public void Resume()
        {
            if (State == TaskState.Paused)
            {
                State = TaskState.Queued;
            }
        }
    }

    internal abstract class DownloadTask : CloudTask { }

    internal abstract class UploadTask : CloudTask { }

    internal abstract class CloudTransferTask : CloudTask { }

    internal abstract class CopyTask : CloudTask { }

    internal abstract class MoveTask : CloudTask { }

    internal abstract class CreateFolderTask : CloudTask { }

    internal abstract class RenameTask : CloudTask { }

    internal abstract class DeleteTask : CloudTask { }

    internal abstract class ServerCopyTask : CloudTask { }

    internal abstract class ShareLinkTask : CloudTask { }

    /// <summary>
    /// The queue of transfer tasks; the list object is the lock every reader and writer takes.
    /// </summary>
    internal class TaskList
    {
        private readonly List<CloudTask> tasks = new List<CloudTask>();

        private int lastSize;

        public event QueueSizeChangedHandler QueueSizeChanged;

        /// <summary>A task of the queue ended (on its transfer's thread); the explorer shows its target folder again.</summary>
        public event FileTaskEventHandler TaskEnded;

        public List<CloudTask> GetList()
        {
            return tasks;
        }

        /// <summary>
        /// A task enters the queue waiting for its turn; the kernel starts it.
        /// </summary>
        public void Add(CloudTask task)
        {
            task.State = TaskState.Queued;
            task.Completed += delegate { TaskEnded?.Invoke(task); };
            lock (tasks)
            {
                tasks.Add(task);
            }
        }

        /// <summary>
        /// Drops completed tasks unless asked to keep them (the ClearCompleted setting is 1 when the
        /// options dialog's "clear completed" box is off) and reports a new queue size; returns how
        /// many tasks left the queue.
        /// </summary>
        public int Update(bool keepCompleted)
        {
            int removed = 0;
            int size;
            lock (tasks)
            {
                if (!keepCompleted)
                {
                    removed = tasks.RemoveAll(task => task.State == TaskState.Completed);
                }
                size = tasks.Count;
            }
            if (size != lastSize)
            {
                lastSize = size;
                QueueSizeChanged?.Invoke(size);
            }
            return removed;
        }

        /// <summary>
        /// A task not yet done is cancelled: the queue neither starts nor keeps it.
        /// </summary>
        public void Cancel(CloudTask task)
        {
            if (task.State != TaskState.Completed)
            {
                task.Cancel();
                task.State = TaskState.Cancelled;
            }
        }

        /// <summary>
        /// A failed task is queued again at once, without waiting for the kernel's next retry.
        /// </summary>
        public void Retry(CloudTask task)
        {
            if (task.State == TaskState.Error)
            {
                task.State = TaskState.Queued;
            }
        }

        /// <summary>Drops the completed and cancelled tasks.</summary>
        public void ClearCompleted()
        {
            lock (tasks)
            {
                tasks.RemoveAll(task => task.State == TaskState.Completed || task.State == TaskState.Cancelled);
            }
        }

        public void ClearFailed()
        {
            lock (tasks)
            {
                tasks.RemoveAll(task => task.State == TaskState.Error);
            }
        }

        /// <summary>
        /// Moves a task one place (or to an end) of the queue, which the kernel starts in order;
        /// returns its new index.
        /// </summary>
        public int Move(CloudTask task, MoveDirection direction)
        {
            lock (tasks)
            {
                int index = tasks.IndexOf(task);
                int target = direction == MoveDirection.Up ? Math.Max(index - 1, 0) : direction == MoveDirection.Down ? Math.Min(index + 1, tasks.Count - 1) : direction == MoveDirection.First ? 0 : tasks.Count - 1;
                tasks.RemoveAt(index);
                tasks.Insert(target, task);
                return target;
            }
        }

        private static string GetFilePath()
        {
            return Path.Combine(AppSettings.GetInstance().configStore.GetDataFolder(), "tasks.xml");
        }

        /// <summary>
        /// Queues again the transfers tasks.xml holds; one whose item is gone is dropped.
        /// </summary>
        public void Load()
        {
            if (!File.Exists(GetFilePath()))
            {
                return;
            }
            XmlDocument document = new XmlDocument();
            document.Load(GetFilePath());
            foreach (XmlElement element in document.SelectNodes("tasks/task"))
            {
                CloudTask task = QueuedTransfers.Restore((TaskOperation)Enum.Parse(typeof(TaskOperation), element.GetAttribute("operation")), element.GetAttribute("source"), element.GetAttribute("destination"), element.GetAttribute("provider"), element.GetAttribute("account"), element.GetAttribute("sourceprovider"), element.GetAttribute("sourceaccount"), element.HasAttribute("newname") ? element.GetAttribute("newname") : null);
                if (task != null)
                {
                    Add(task);
                }
            }
        }

        /// <summary>
        /// Writes the transfers not yet done; with discard the file keeps none.
        /// </summary>
        public void Save(bool discard)
        {
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("tasks");
            document.AppendChild(root);
            lock (tasks)
            {
                foreach (CloudTask task in tasks)
                {
                    if (!discard && task.Source != null && task.State != TaskState.Completed && task.State != TaskState.Cancelled)
                    {
                        XmlElement element = document.CreateElement("task");
                        element.SetAttribute("operation", task.Operation.ToString());
                        element.SetAttribute("source", task.Source);
                        element.SetAttribute("destination", task.Destination);
                        element.SetAttribute("provider", task.Account.Provider);
                        element.SetAttribute("account", task.Account.Name);
                        if (task.SourceAccount != null)
                        {
                            element.SetAttribute("sourceprovider", task.SourceAccount.Provider);
                            element.SetAttribute("sourceaccount", task.SourceAccount.Name);
                        }
                        if (task.NewName != null)
                        {
                            element.SetAttribute("newname", task.NewName);
                        }
                        root.AppendChild(element);
                    }
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(GetFilePath()));
            document.Save(GetFilePath());
        }

        private long Sum(Func<CloudTask, bool> filter, Func<CloudTask, long> value)
        {
            long total = 0;
            lock (tasks)
            {
                foreach (CloudTask task in tasks)
                {
                    if (filter(task))
                    {
                        total += value(task);
                    }
                }
            }
            return total;
        }

        public long GetUploadSpeed()
        {
            return Sum(task => task.State == TaskState.Running && task is UploadTask, task => task.Speed);
        }

        public long GetDownloadSpeed()
        {
            return Sum(task => task.State == TaskState.Running && task is DownloadTask, task => task.Speed);
        }

        public long GetTransferredBytes()
        {
            return Sum(task => true, task => task.Transferred);
        }

        public long GetTotalBytes()
        {
            return Sum(task => true, task => task.Size);
        }
    }

    /// <summary>
    /// One connected account: the provider object the plug-in created for it.
    /// </summary>
    internal class AccountManager
    {
        public AccountManager(ICloudProvider provider, Account account)
        {
            Provider = provider;
            Account = account;
        }

        public ICloudProvider Provider { get; private set; }

        public Account Account { get; private set; }

        public event ItemOperationHandler DeleteCompleted;

        public event ItemOperationHandler RenameCompleted;

        public event QuotaChangedHandler QuotaChanged;

        /// <summary>
        /// Reads the account's space on a worker once it is logged in, then tells the listeners.
        /// </summary>
        public void RefreshQuota()
        {
            System.Threading.ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    if (Connect())
                    {
                        Provider.RefreshQuota();
                    }
                }
                catch
                {
                }
                QuotaChanged?.Invoke();
            });
        }

        /// <summary>
        /// Searches the account on a worker once it is logged in; a failed login ends the search empty.
        /// </summary>
        public void Search(SearchHandler handler)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    if (Connect())
                    {
                        Provider.Search(handler);
                        return;
                    }
                }
                catch
                {
                    // A login or search that throws ends the search as a failed login does.
                }
                handler.InvokeResultsFound(new List<ICloudItem>(), true);
            });
        }

        /// <summary>
        /// Deletes the items on a worker; each one reports whether it went.
        /// </summary>
        public void DeleteItems(ICloudItem[] items)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(delegate
            {
                foreach (ICloudItem item in items)
                {
                    bool deleted = item.Delete();
                    DeleteCompleted?.Invoke(item, deleted, null);
                }
            });
        }

        /// <summary>
        /// Renames the item on a worker; the renames of several items (the multi-rename dialog) go one at a
        /// time on the account's connection, as its deletes do.
        /// </summary>
        public void RenameItem(ICloudItem item, string name)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(delegate
            {
                bool renamed;
                lock (this)
                {
                    renamed = item.Rename(name);
                }
                RenameCompleted?.Invoke(item, renamed, null);
            });
        }

        /// <summary>
        /// Logs in once; a provider whose roots are loaded counts as connected.
        /// </summary>
        public bool Connect()
        {
            lock (this)
            {
                return Provider.Roots != null || (Provider.DoLogin(Account) && Provider.Initialize());
            }
        }
    }

    /// <summary>
    /// The scheduled-task runner the kernel stops on exit.
    /// </summary>
    internal class Scheduler
    {
        public static Scheduler Instance { get; } = new Scheduler();

        public bool Stopped { get; private set; }

        public void Stop()
        {
            Stopped = true;
        }
    }

    /// <summary>
    /// Prepares the kernel thread; it needs nothing beyond the defaults.
    /// </summary>
    internal static class ThreadSetup
    {
        public static void Initialize()
        {
        }
    }
}
