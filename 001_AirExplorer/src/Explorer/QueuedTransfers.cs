using System.Collections.Generic;
using System.IO;
using System.Linq;
using CloudClient;
using CloudClient.Model;

namespace AirExplorer.Core
{
    /// <summary>
    /// The transfers an explorer pane hands to the queue (src/Start/Engine.cs), with the file tasks of
    /// src/Sync/SyncTransfers.cs: one task per file; a folder is made on the other side first and its
    /// content follows. tasks.xml brings uploads, downloads and copies back through Restore.
    /// </summary>
    internal static class QueuedTransfers
    {
        /// <summary>An upload kept in tasks.xml; with a name, under that name (the file-exists prompt's keep both); encrypted with the encryption given.</summary>
        public static CloudTask UploadFile(AccountManager manager, ICloudFolder folder, string path, string name = null, UploadEncryption encryption = null)
        {
            CloudTask task = new FileUploadTask(folder, path, new FolderLocation(folder?.FullPath), manager, null, false, false, false, null, name, encryption);
            task.Source = path;
            task.Destination = folder?.FullPath;
            task.Account = manager.Account;
            task.NewName = name;
            return task;
        }

        public static CloudTask DownloadFile(AccountManager manager, ICloudFile file, string folder, string name = null)
        {
            return new DownloadFileTask(file, folder, new DownloadJob(folder, new List<ICloudItem> { file }, TransferMode.Normal), null, false, name) { Source = file.FullPath, Destination = folder, Account = manager.Account, NewName = name };
        }

        /// <summary>
        /// Local files and folders into a cloud folder; a file whose name is there already goes as the
        /// user answers the file-exists prompt (replace, skip, keep both under a free name); without a
        /// resolver (the command line) it is replaced. The command line's encryption switches encrypt each file.
        /// </summary>
        public static void Upload(AccountManager manager, ICloudFolder folder, string path, ZALRIZO.UploadConflictResolver resolver = null, UploadEncryption encryption = null)
        {
            if (Directory.Exists(path))
            {
                ICloudFolder subfolder = GetOrCreateSubfolder(manager, folder, Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar)), encryption);
                // Hidden entries go only when the ShowHiddenFiles setting is on (off by default), as the local pane lists them.
                bool showHidden = AppConfiguration.AppSettings.GetInstance().configStore.GetBool("ShowHiddenFiles", false);
                foreach (string entry in Directory.GetFileSystemEntries(path).Where(entry => showHidden || (File.GetAttributes(entry) & FileAttributes.Hidden) == 0))
                {
                    Upload(manager, subfolder, entry, resolver, encryption);
                }
                return;
            }
            ConflictOptions action = resolver == null ? ConflictOptions.NoConflict : resolver.GetAction(path);
            if (action == ConflictOptions.Overwrite || action == ConflictOptions.NoConflict)
            {
                Kernel.Instance.Tasks.Add(UploadFile(manager, folder, path, null, encryption));
            }
            else if (action == ConflictOptions.Rename)
            {
                Kernel.Instance.Tasks.Add(UploadFile(manager, folder, path, GetUniqueName(folder, Path.GetFileName(path)), encryption));
            }
        }

        /// <summary>
        /// Cloud files and folders into a local folder; a file that is there already goes as the
        /// user answers the file-exists prompt (replace, skip, keep both under a free name). A folder of an encrypted
        /// upload (".cl2") gets its own name back.
        /// </summary>
        public static void Download(AccountManager manager, ICloudItem item, string folder, FileConflicts.FileConflictResolver resolver)
        {
            if (item is ICloudFolder)
            {
                string path = Path.Combine(folder, DownloadFileTask.FolderName(manager.Account, item.Name));
                Directory.CreateDirectory(path);
                ((ICloudFolder)item).RefreshIfNeeded();
                foreach (ICloudItem child in Children((ICloudFolder)item))
                {
                    Download(manager, child, path, resolver);
                }
                return;
            }
            ConflictOptions action = resolver.ResolveConflict(item);
            if (action == ConflictOptions.Overwrite || action == ConflictOptions.NoConflict)
            {
                Kernel.Instance.Tasks.Add(DownloadFile(manager, (ICloudFile)item, folder));
            }
            else if (action == ConflictOptions.Rename)
            {
                Kernel.Instance.Tasks.Add(DownloadFile(manager, (ICloudFile)item, folder, Path.GetFileName(GetUniqueFileName(Path.Combine(folder, item.Name)))));
            }
        }

        /// <summary>Loads a cloud folder and every folder below it.</summary>
        public static void LoadTree(ICloudFolder folder)
        {
            folder.RefreshIfNeeded();
            foreach (ICloudFolder subfolder in folder.SubDirectories ?? new List<ICloudFolder>())
            {
                LoadTree(subfolder);
            }
        }

        /// <summary>
        /// The path itself when no file is there, else the first free "name (n).ext" beside it
        /// (AirExplorer/Common.GetUniqueFileName, whose file needs WPF).
        /// </summary>
        public static string GetUniqueFileName(string filePath)
        {
            string folder = Path.GetDirectoryName(filePath);
            return Path.Combine(folder, FreeName(Path.GetFileName(filePath), name => File.Exists(Path.Combine(folder, name))));
        }

        /// <summary>
        /// Cloud files and folders into a folder of another account (read from the one, written to the
        /// other); a file whose name is there already goes as the user answers the file-exists prompt
        /// (the command line: as its switch says).
        /// </summary>
        public static void Copy(AccountManager manager, ICloudItem item, ICloudFolder folder, FileConflictExport.ConflictResolver resolver = null, UploadEncryption encryption = null)
        {
            if (item is ICloudFolder)
            {
                // The children are read before the target folder is made: a folder pasted into itself holds it then.
                ((ICloudFolder)item).RefreshIfNeeded();
                List<ICloudItem> children = Children((ICloudFolder)item);
                ICloudFolder subfolder = GetOrCreateSubfolder(manager, folder, item.Name, encryption);
                foreach (ICloudItem child in children)
                {
                    Copy(manager, child, subfolder, resolver, encryption);
                }
                return;
            }
            ConflictOptions action = resolver == null ? ConflictOptions.NoConflict : resolver.ResolveConflict(item);
            if (action == ConflictOptions.Overwrite || action == ConflictOptions.NoConflict)
            {
                Kernel.Instance.Tasks.Add(CopyFile(manager, (ICloudFile)item, folder, null, encryption));
            }
            else if (action == ConflictOptions.Rename)
            {
                Kernel.Instance.Tasks.Add(CopyFile(manager, (ICloudFile)item, folder, GetUniqueName(folder, item.Name), encryption));
            }
        }

        /// <summary>A copy kept in tasks.xml: the source account beside the target's; with a name, under that name (keep both).</summary>
        public static CloudTask CopyFile(AccountManager manager, ICloudFile file, ICloudFolder folder, string name = null, UploadEncryption encryption = null)
        {
            CloudTask task = new FileUploadJob(file, folder, new TransferJob(folder, new List<ICloudItem> { file }, TransferMode.Normal), manager, null, false, null, name, encryption);
            task.Source = file.FullPath;
            task.Destination = folder?.FullPath;
            task.Account = manager.Account;
            task.SourceAccount = Kernel.Instance.GetManager(file).Account;
            task.NewName = name;
            return task;
        }

        /// <summary>The name itself when the cloud folder holds no file of that name, else the first free "name (n).ext".</summary>
        public static string GetUniqueName(ICloudFolder folder, string fileName)
        {
            return FreeName(fileName, name => folder.GetFileByName(name) != null);
        }

        /// <summary>The name itself when it is free, else the first free "name (n).ext" (the cloud and the local pane's rule).</summary>
        public static string FreeName(string fileName, System.Func<string, bool> exists)
        {
            string name = fileName;
            for (int count = 1; exists(name); count++)
            {
                name = Path.GetFileNameWithoutExtension(fileName) + " (" + count + ")" + Path.GetExtension(fileName);
            }
            return name;
        }

        /// <summary>
        /// A transfer of tasks.xml, queued again (under its new name when it has one): the account is logged in
        /// and the item looked up; null when one of them is gone.
        /// </summary>
        public static CloudTask Restore(TaskOperation operation, string source, string destination, string provider, string accountName, string sourceProvider, string sourceAccount, string newName)
        {
            AccountManager manager = Kernel.Instance.GetManager(provider, accountName);
            if (manager == null || !manager.Connect())
            {
                return null;
            }
            if (operation == TaskOperation.Upload)
            {
                ICloudFolder folder = FindFolder(manager, destination);
                return folder == null || !File.Exists(source) ? null : UploadFile(manager, folder, source, newName);
            }
            // A copy reads from its source account.
            AccountManager reader = operation == TaskOperation.Transfer ? Kernel.Instance.GetManager(sourceProvider, sourceAccount) : manager;
            if (reader == null || !reader.Connect())
            {
                return null;
            }
            int slash = source.LastIndexOf('/');
            ICloudFolder parent = FindFolder(reader, source.Substring(0, slash));
            ICloudFile file = parent == null || !parent.RefreshIfNeeded() ? null : parent.GetFileByName(source.Substring(slash + 1));
            if (file == null)
            {
                return null;
            }
            if (operation == TaskOperation.Download)
            {
                return DownloadFile(manager, file, destination, newName);
            }
            ICloudFolder target = operation == TaskOperation.Transfer ? FindFolder(manager, destination) : null;
            return target == null ? null : CopyFile(manager, file, target, newName);
        }

        /// <summary>
        /// The folder at a full path as the items give it (the root's own path first), or null.
        /// </summary>
        public static ICloudFolder FindFolder(AccountManager manager, string path)
        {
            foreach (ICloudFolder root in manager.Provider.Roots)
            {
                if (path == root.FullPath || path.StartsWith(root.FullPath + "/"))
                {
                    ICloudFolder folder = root;
                    foreach (string name in path.Substring(root.FullPath.Length).Split(new char[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries))
                    {
                        folder = folder.GetSubfolderByName(name);
                        if (folder == null)
                        {
                            return null;
                        }
                    }
                    return folder;
                }
            }
            return null;
        }

        private static ICloudFolder GetOrCreateSubfolder(AccountManager manager, ICloudFolder folder, string name, UploadEncryption encryption = null)
        {
            // Null when the folder can't be made, nor below one not made: the copies of the files in it fail in the queue (no folder).
            if (folder == null)
            {
                return null;
            }
            folder.RefreshIfNeeded();
            // With /encrypt a folder not there under its own name is made under its encrypted name (".cl2").
            if (encryption != null && encryption.Folders && folder.GetSubfolderByName(name) == null)
            {
                name = encryption.Encode(name) + ".cl2";
            }
            if (folder.GetSubfolderByName(name) == null)
            {
                manager.CreateSubfolder(folder, name);
            }
            return folder.GetSubfolderByName(name);
        }

        public static List<ICloudItem> Children(ICloudFolder folder)
        {
            List<ICloudItem> items = new List<ICloudItem>();
            if (folder.SubDirectories != null)
            {
                items.AddRange(folder.SubDirectories);
            }
            if (folder.Files != null)
            {
                items.AddRange(folder.Files);
            }
            return items;
        }
    }
}
