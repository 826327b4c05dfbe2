using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CloudClient;
using CloudClient.Model;
using AirExplorer.Core;
using CloudClient.CmdLine;

// What the command handlers call on the renamed copy's per-account session (Renci/Common/DefinitionTokenizer) and
// task engine, which stay out of the build (they rest on the renamed copy's missing hubs): written from those calls
// on the program's own per-account manager (src/Start/Engine.cs AccountManager), its folder look-ups
// (src/Sync/SyncTransfers.cs AccountFolders.CreateSubfolder), its queue (Kernel.Tasks) and its transfers (src/Explorer/QueuedTransfers.cs).
// The handlers' encryption switches go to the uploads as their UploadEncryption (src/Sync/SyncTransfers.cs).
// In the global namespace, so that the handlers of every namespace reach these calls; built into the program, whose
// cloud pane uploads through them too (Sources.Explorer.props).
internal static class CommandSession
{
    private static AirExplorer.Expressions.TestsBaseExpression taskCallback;

    /// <summary>
    /// The accounts an alias names (the renamed copy's account store, SchemaCandidateProperty.QueryParser, on the
    /// program's): by display name, else by account Id when the alias is a number.
    /// </summary>
    public static List<Account> QueryParser(this ZALRIZO.AccountManager store, string alias)
    {
        List<Account> accounts = store.List.FindAll(account => account.DisplayName == alias);
        uint id;
        if (accounts.Count == 0 && uint.TryParse(alias, out id))
        {
            accounts = store.List.FindAll(account => account.Id == id).Take(1).ToList();
        }
        return accounts;
    }

    /// <summary>
    /// The file or folder at a path of the account, or null: the path starts with the name of one of the provider's
    /// roots, the segments after it name its folders; the last one is looked up among the files first. Names compare
    /// in form C, ignoring case where the provider is case-insensitive.
    /// </summary>
    public static ICloudItem LoginAuthentication(this AccountManager account, string path)
    {
        string remaining;
        ICloudFolder root = FindRoot(account, path, out remaining);
        return root == null ? null : remaining.Length > 0 ? Find(account, root, remaining) : root;
    }

    /// <summary>
    /// The root whose name the path starts with, followed by "/" or the end (the longest such name: a root's name may
    /// hold "/", as Dropbox's and Mail.ru's do), and the rest of the path after it; null when none.
    /// </summary>
    private static ICloudFolder FindRoot(AccountManager account, string path, out string remaining)
    {
        ICloudFolder found = null;
        remaining = "";
        foreach (ICloudFolder root in account.Provider.Roots)
        {
            int length = root.Name.Length;
            if (path.Length >= length && (path.Length == length || path[length] == '/') && SameName(account, root.Name, path.Substring(0, length)) && (found == null || length > found.Name.Length))
            {
                found = root;
                remaining = path.Substring(Math.Min(path.Length, length + 1));
            }
        }
        return found;
    }

    private static ICloudItem Find(AccountManager account, ICloudFolder folder, string path)
    {
        if (folder.Files == null && !folder.Refresh())
        {
            return null;
        }
        string segment = path.Contains('/') ? path.Substring(0, path.IndexOf('/')) : path;
        string remaining = path.Contains('/') ? path.Substring(path.IndexOf('/') + 1) : "";
        if (remaining.Length > 0)
        {
            ICloudFolder subfolder = folder.SubDirectories.FirstOrDefault(f => SameName(account, f.Name, segment));
            return subfolder == null ? null : Find(account, subfolder, remaining);
        }
        return (ICloudItem)folder.Files.FirstOrDefault(f => SameName(account, f.Name, segment)) ?? folder.SubDirectories.FirstOrDefault(f => SameName(account, f.Name, segment));
    }

    private static bool SameName(AccountManager account, string name, string segment)
    {
        return string.Equals(name.Normalize(System.Text.NormalizationForm.FormC), segment.Normalize(System.Text.NormalizationForm.FormC), account.Provider.SupportsFeature(CloudFeatures.CaseInsensitive) ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture);
    }

    /// <summary>Folder-only form of LoginAuthentication.</summary>
    public static ICloudFolder PushAuthentication(this AccountManager account, string path)
    {
        return account.LoginAuthentication(path) as ICloudFolder;
    }

    /// <summary>The folder at a path (starting with a root's name), creating the missing folders below the root.</summary>
    public static ICloudFolder PrintAuthentication(this AccountManager account, string path)
    {
        string remaining;
        ICloudFolder root = FindRoot(account, path, out remaining);
        if (root != null)
        {
            ICloudFolder folder = root;
            foreach (string name in remaining.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (folder.Files == null && !folder.Refresh())
                {
                    return null;
                }
                if (folder.GetSubfolderByName(name) == null)
                {
                    account.CreateSubfolder(folder, name);
                }
                folder = folder.GetSubfolderByName(name);
                if (folder == null)
                {
                    return null;
                }
            }
            return folder;
        }
        return null;
    }

    /// <summary>Queues the deletion of an item.</summary>
    public static void FillGetter(this AccountManager account, ICloudItem item)
    {
        Kernel.Instance.Tasks.Add(new ItemTransferJob(new[] { item }, account));
    }

    /// <summary>Queues the renaming of an item.</summary>
    public static void DeleteGetter(this AccountManager account, ICloudItem item, string newName)
    {
        Kernel.Instance.Tasks.Add(new RenameItemTask(() => item.Rename(newName)));
    }

    /// <summary>
    /// Copies an item into a folder of the same account: the service copies it where it can (as the explorer's paste
    /// does); else (FTP has no copy on the server) the copy is queued as a download and upload. With /S or /R, a name
    /// the folder holds already goes the queued way, whose resolver skips it or copies it under a free name.
    /// </summary>
    public static void MoveGetter(this AccountManager account, ICloudItem item, ICloudFolder folder, ConflictOptions options = ConflictOptions.Overwrite)
    {
        bool clash = options != ConflictOptions.Overwrite && (item is ICloudFolder ? folder.GetSubfolderByName(item.Name) != null : folder.GetFileByName(item.Name) != null);
        if (clash || !item.Copy(folder))
            QueuedTransfers.Copy(account, item, folder, new FileConflictExport.ConflictResolver(folder, new List<ICloudItem> { item }, options));
    }

    /// <summary>Queues the move of an item into a folder of the same account.</summary>
    public static void SortGetter(this AccountManager account, ICloudItem item, ICloudFolder folder)
    {
        Kernel.Instance.Tasks.Add(new MoveItemTask(() => item.Move(folder)));
    }

    /// <summary>
    /// Queues the upload of local files and folders into a folder; with zip options, each one as a zip upload. A file
    /// that is there already goes as the conflict switch says: skipped (reported as the callback's cancelled upload),
    /// uploaded under a free name "name (n).ext", or replaced.
    /// </summary>
    public static void InterruptGetter(this AccountManager account, string[] paths, ICloudFolder folder, bool unused, bool encryptContent, bool encryptName, bool encryptFileName, string password, ConflictOptions options, AirExplorer.Classes.ZipOptions zip = null)
    {
        int queued = Kernel.Instance.Tasks.GetList().Count;
        AirExplorer.Expressions.TestsBaseExpression callback = taskCallback;
        foreach (string path in paths)
        {
            if (zip != null)
            {
                Kernel.Instance.Tasks.Add(new ZipUploadTask(folder, path, zip) { Source = path, Destination = folder.FullPath, Account = account.Account });
            }
            else if (options == ConflictOptions.Skip || options == ConflictOptions.Rename)
            {
                // The resolver knows the files of a folder by their full paths.
                string full = Path.GetFullPath(path);
                ZALRIZO.UploadConflictResolver resolver = new ZALRIZO.UploadConflictResolver(folder, new List<string> { full }, options);
                QueuedTransfers.Upload(account, folder, full, resolver, Encryption(account, encryptContent, encryptName, encryptFileName, password));
                foreach (string file in Directory.Exists(full) ? Directory.GetFiles(full, "*", SearchOption.AllDirectories) : new[] { full })
                {
                    if (callback != null && resolver.GetAction(file) == ConflictOptions.Skip)
                    {
                        callback(folder, false, new object[] { file, TaskState.Cancelled });
                    }
                }
            }
            else
            {
                QueuedTransfers.Upload(account, folder, path, null, Encryption(account, encryptContent, encryptName, encryptFileName, password));
            }
        }
        if (callback != null)
        {
            foreach (CloudTask task in Kernel.Instance.Tasks.GetList().Skip(queued).ToList())
            {
                task.Completed += t => callback(folder, t.State == TaskState.Completed, new object[] { t.Source, t.State });
            }
        }
    }

    /// <summary>Queues the download of cloud items into a local folder, which is created when missing; a file that is
    /// there already goes as the conflict switch says (the file-exists rules of the explorer's downloads).</summary>
    public static void ComputeGetter(List<ICloudItem> items, string folder, bool unused, ConflictOptions options)
    {
        Directory.CreateDirectory(folder);
        FileConflicts.FileConflictResolver resolver = new FileConflicts.FileConflictResolver(folder, items, options);
        foreach (ICloudItem item in items)
        {
            QueuedTransfers.Download(Kernel.Instance.GetManager(item), item, folder, resolver);
        }
    }

    /// <summary>Queues the copy of cloud items of another account into a folder of this one; a file that is there already
    /// goes as the conflict switch says (the resolver of the explorer's transfers).</summary>
    public static void CancelGetter(this AccountManager account, List<ICloudItem> items, ICloudFolder folder, bool unused, bool encryptContent, bool encryptName, bool encryptFileName, string password, ConflictOptions options)
    {
        FileConflictExport.ConflictResolver resolver = new FileConflictExport.ConflictResolver(folder, items, options);
        foreach (ICloudItem item in items)
        {
            QueuedTransfers.Copy(account, item, folder, resolver, Encryption(account, encryptContent, encryptName, encryptFileName, password));
        }
    }

    /// <summary>
    /// The encryption of /encryptContent (the content), /encryptName (and the file's name), /encrypt (and the names of the
    /// folders made), with the switch's password or else the account's; none without a switch.
    /// </summary>
    private static UploadEncryption Encryption(AccountManager account, bool encryptContent, bool encryptName, bool encryptFileName, string password)
    {
        return encryptContent ? new UploadEncryption { Password = string.IsNullOrEmpty(password) ? account.Account.Password : password, Names = encryptName, Folders = encryptFileName } : null;
    }

    /// <summary>The callback each upload queued afterwards reports to when it ends.</summary>
    public static void DisableAuthentication(this AccountManager account, AirExplorer.Expressions.TestsBaseExpression callback)
    {
        taskCallback = callback;
    }

    /// <summary>Counts the finished tasks of the queue, and of them the cancelled and the failed ones.</summary>
    public static void UpdateComparator(this TaskList tasks, out int completedCount, out int runningCount, out int cancelledCount, out int errorCount)
    {
        List<CloudTask> list = CalculateComparator(tasks);
        completedCount = list.Count(t => t.State == TaskState.Completed || t.State == TaskState.Error);
        runningCount = list.Count(t => t.State == TaskState.Running);
        cancelledCount = list.Count(t => t.State == TaskState.Cancelled);
        errorCount = list.Count(t => t.State == TaskState.Error);
    }

    public static List<CloudTask> CalculateComparator(this TaskList tasks)
    {
        lock (tasks.GetList())
        {
            return tasks.GetList().ToList();
        }
    }

    /// <summary>A rename of one item as a task of the queue.</summary>
    private class RenameItemTask : RenameTask
    {
        private readonly Func<CloudResult> action;

        public RenameItemTask(Func<CloudResult> action)
        {
            Operation = TaskOperation.Rename;
            this.action = action;
        }

        public override void Start()
        {
            State = TaskState.Running;
            Finish(action());
        }
    }

    /// <summary>
    /// A local file or folder zipped into the temporary zip folder (AirExplorer/Structs/Zipper) and uploaded as
    /// "name.zip" (the renamed copy's zip-upload task, AirExplorer/Structs/ConfigurationInstance); the archive is deleted
    /// once the upload is done.
    /// </summary>
    private class ZipUploadTask : UploadTask
    {
        private readonly ICloudFolder folder;
        private readonly string localPath;
        private readonly AirExplorer.Classes.ZipOptions options;
        private string archive;

        public ZipUploadTask(ICloudFolder folder, string localPath, AirExplorer.Classes.ZipOptions options)
        {
            this.folder = folder;
            this.localPath = localPath;
            this.options = options;
            ZipOptions = options;
            Operation = TaskOperation.ZipUpload;
            Completed += task => { if (State == TaskState.Completed) File.Delete(archive); };
        }

        public override void Start()
        {
            State = TaskState.Compressing;
            try
            {
                archive = new AirExplorer.Structs.Zipper().ZipToTempFile(localPath, options);
            }
            catch (Exception e)
            {
                Fail(e.Message);
                return;
            }
            State = TaskState.Running;
            FileInfo info = new FileInfo(archive);
            Size = info.Length;
            Upload(folder, File.OpenRead(archive), Path.GetFileName(localPath) + ".zip", info.Length, info.CreationTimeUtc, info.LastWriteTimeUtc);
        }
    }

    /// <summary>A move of one item (file or folder) as a task of the queue.</summary>
    private class MoveItemTask : MoveTask
    {
        private readonly Func<CloudResult> action;

        public MoveItemTask(Func<CloudResult> action)
        {
            Operation = TaskOperation.Move;
            this.action = action;
        }

        public override void Start()
        {
            State = TaskState.Running;
            Finish(action());
        }
    }
}

namespace AirExplorer.Items
{
    /// <summary>The renamed copy's progress of a zip run (AirExplorer/Structs/Zipper): the model's transfer progress.</summary>
    internal class CustomerSchema : CloudClient.Export.TransferProgressChangedEventArgs
    {
        public CustomerSchema(long transferred, long total, long session) : base(transferred, total, session)
        {
        }
    }

    internal delegate void DecoratorObject(object sender, CustomerSchema e);
}

namespace AirExplorer.Expressions
{
    /// <summary>What an upload reports when it ends: the target folder, success, and its source path and state.</summary>
    internal delegate void TestsBaseExpression(ICloudFolder item, bool success, object tag);
}

namespace CloudClient.CmdLine
{
    // Taken unchanged from Amazon/S3/IO/++.cs (a collection of enums of many namespaces beside interfaces that need
    // the renamed classes, which stays out of the build).
    /// <summary>
    /// The non-zero codes are distinct bits, so several outcomes can be ORed into one result. For
    /// example, OKSOMEFILESIGNORED | PARTIALERROR is 9. OK is 0 only when no bit is set.
    /// </summary>
    internal enum CmdError
{
        OK = 0,
        OKSOMEFILESIGNORED = 1,
        NOCOPYDONE = 2,
        ERROR = 4,
        PARTIALERROR = 8
}
}

namespace CloudClient.Sync
{
    // Taken unchanged from Amazon/S3/IO/++.cs, as CmdError above.
    internal enum LogCompareEvents
{
        No,
        ShowAll,
        ShowDifferences
}
}
