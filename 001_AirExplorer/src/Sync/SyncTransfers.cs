using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using CloudClient;
using CloudClient.Model;

// The transfers a sync row starts (CloudSync/ViewModels/SyncItemViewModel.Execute), written from those calls on
// the task base of the transfer queue (src/Start/Engine.cs): download a cloud file into a local folder, upload a
// local file or copy a cloud file into a cloud folder, move a file within one account, delete cloud items. The
// arguments the row passes as null or false (the queue's options) are taken and not used.

namespace AirExplorer.Core
{
    internal delegate void FileTaskEventHandler(CloudTask task);

    /// <summary>What the sync classes call on a task beside what the queue's base holds (src/Start/Engine.cs).</summary>
    internal abstract partial class CloudTask
    {
        private TaskGroup group = new TaskGroup();

        protected string errorMessage;

        /// <summary>The transfer the task runs, which Cancel stops.</summary>
        private IUploader uploader;

        protected IDownloader downloader;

        /// <summary>Runs from the transfer's start, for its speed.</summary>
        protected readonly System.Diagnostics.Stopwatch clock = new System.Diagnostics.Stopwatch();

        public int Progress { get; protected set; }

        public TaskOperation Operation { get; protected set; }

        public event FileTaskEventHandler ProgressChanged;

        public event FileTaskEventHandler Completed;

        public string GetErrorMessage()
        {
            return errorMessage;
        }

        public bool IsRunning()
        {
            return State == TaskState.Running;
        }

        /// <summary>A cancelled task stops its transfer and stays cancelled: its end neither fails nor completes it.</summary>
        public virtual void Cancel()
        {
            State = TaskState.Cancelled;
            uploader?.Cancel();
            downloader?.Cancel();
        }

        public TaskGroup GetGroup()
        {
            return group;
        }

        protected void SetGroup(TaskGroup value)
        {
            group = value;
            group.Add(this);
        }

        protected internal void Fail(string message)
        {
            if (State != TaskState.Cancelled && State != TaskState.Paused)
            {
                errorMessage = message;
                errorTime = DateTime.UtcNow;
                Retries++;
                State = TaskState.Error;
                CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Normal, Operation.ToString(), FolderSync.SyncText.StateName(State), message, Source, Destination);
            }
            Completed?.Invoke(this);
        }

        protected void Finish(AsyncCompletedEventArgs e)
        {
            if (e.Error != null || e.Cancelled || State == TaskState.Cancelled)
            {
                Fail(e.Error != null ? e.Error.Message : null);
                return;
            }
            Transferred = Size;
            Progress = 100;
            State = TaskState.Completed;
            CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Detailed, Operation.ToString(), FolderSync.SyncText.StateName(State), "", Source, Destination);
            Completed?.Invoke(this);
        }

        protected void Finish(CloudResult result)
        {
            Finish(new AsyncCompletedEventArgs(result ? null : new Exception(result.ToString()), false, null));
        }

        /// <summary>The transfer's progress, bytes so far and speed since it started, for the queue and the status bar.</summary>
        protected void OnTransferProgress(object sender, CloudClient.Export.TransferProgressChangedEventArgs e)
        {
            Progress = e.ProgressPercentage;
            Transferred = e.BytesTransferred;
            Speed = e.SessionTransferred * 1000 / Math.Max(1, clock.ElapsedMilliseconds);
            ProgressChanged?.Invoke(this);
        }

        protected void Upload(ICloudFolder folder, Stream stream, string name, long size, DateTime created, DateTime modified)
        {
            uploader = folder?.CreateUploader(stream, name, size, created, modified, "");
            if (uploader == null)
            {
                // No folder (a sync's local folder where the cloud has a file of its name), or the plug-in gives no
                // uploader when it can't list the folder (gone, refused).
                stream.Close();
                Fail(folder == null ? "Destination folder not found" : null);
                return;
            }
            clock.Restart();
            uploader.UploadProgressChanged += OnTransferProgress;
            uploader.UploadFileCompleted += delegate(object sender, AsyncCompletedEventArgs e)
            {
                stream.Close();
                folder.ResetContent();
                Finish(e);
            };
            bool started;
            try
            {
                started = uploader.StartUpload();
            }
            catch (Exception e)
            {
                // A plug-in's refusal (e.g. MediaFire: the content is in the account already) fails this transfer only.
                stream.Close();
                Fail(e.Message);
                return;
            }
            if (!started)
            {
                stream.Close();
                Fail(uploader.State);
            }
        }
    }

    internal enum TransferMode
    {
        Normal
    }

    /// <summary>The tasks started for one target; a task leaves it when it is done.</summary>
    internal class TaskGroup
    {
        private readonly List<CloudTask> tasks = new List<CloudTask>();

        public void Add(CloudTask task)
        {
            lock (tasks) tasks.Add(task);
        }

        public void Remove(CloudTask task)
        {
            lock (tasks) tasks.Remove(task);
        }
    }

    internal class DownloadJob : TaskGroup
    {
        public DownloadJob(string folder, List<ICloudItem> items, TransferMode mode) { }
    }

    internal class TransferJob : TaskGroup
    {
        public TransferJob(ICloudFolder folder, List<ICloudItem> items, TransferMode mode) { }
    }

    internal class FolderLocation : TaskGroup
    {
        public FolderLocation(string folder) { }
    }

    internal class DownloadFileTask : DownloadTask
    {
        private readonly ICloudFile file;
        private readonly string folder;
        private readonly string name;

        /// <summary>The file goes into the folder under its own name, or under the name given (the file-exists prompt's keep both).</summary>
        public DownloadFileTask(ICloudFile file, string folder, DownloadJob group, object parent, bool resume, string name = null)
        {
            this.file = file;
            this.folder = folder;
            this.name = name ?? file.Name;
            Size = file.Size;
            Source = file.FullPath;
            Destination = Path.Combine(folder, this.name);
            Operation = TaskOperation.Download;
            SetGroup(group);
        }

        public override void Start()
        {
            State = TaskState.Running;
            string error = null;
            downloader = file.CreateDownloader(ref error);
            if (downloader == null)
            {
                Fail(error);
                return;
            }
            string path = Path.Combine(folder, name);
            FileStream stream;
            try
            {
                stream = new FileStream(path, FileMode.Create);
            }
            catch (Exception e)
            {
                // A local file that can't be written (a file where the folder should be, no right) fails this transfer only.
                Fail(e.Message);
                return;
            }
            // A download that doesn't complete leaves no file; one that does gets the cloud file's time, as a sync compares them.
            Action<string> abort = message => { stream.Close(); File.Delete(path); Fail(message); };
            downloader.DownloadFileCompleted += delegate(object sender, AsyncCompletedEventArgs e)
            {
                if (e.Error != null || e.Cancelled || State == TaskState.Cancelled)
                {
                    abort(e.Error != null ? e.Error.Message : null);
                    return;
                }
                stream.Close();
                // A file of an encrypted upload is decrypted under its own name; one that no password opens stays as it came.
                try
                {
                    if ((path.EndsWith(".cloudencoded") || path.EndsWith(".cloudencoded2")) && !Decrypt(ref path))
                    {
                        Fail(Localization2.Localizer.GetInstance().TranslateFormat("UNECRYPTERROR", file.Name));
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Its own name can't be written (a locked or read-only file there): this transfer fails.
                    Fail(ex.Message);
                    return;
                }
                try
                {
                    File.SetLastWriteTime(path, file.UpdatedTime.ToLocalTime());
                }
                catch (ArgumentException)
                {
                    // A time the disk can't hold (a plug-in's unknown date) leaves the file's own.
                }
                Finish(e);
            };
            clock.Restart();
            downloader.DownloadProgressChanged += OnTransferProgress;
            bool started;
            try
            {
                started = downloader.StartDownload(stream, 0);
            }
            catch (Exception e)
            {
                // A file gone from the server since it was listed (FTP: 550) fails this transfer only.
                abort(e.Message);
                return;
            }
            if (!started)
            {
                abort(null);
            }
        }

        /// <summary>
        /// Decrypts the file in place as the first commit's download task does: the header's check against the account's
        /// password, else the password prompt's (kept in the account; a wrong one is told and asked again), then the name
        /// without ".cloudencoded", or ".cloudencoded2"'s name decrypted when its "-vrfy-" check holds. A file without the
        /// header stays as it is; false when no password is given.
        /// </summary>
        private bool Decrypt(ref string path)
        {
            string password;
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite))
                {
                    BinaryReader reader = new BinaryReader(stream);
                    if (reader.ReadInt64() != 0xCEFCEF00000000)
                    {
                        return true;
                    }
                    if (reader.ReadInt64() != 1)
                    {
                        return false;
                    }
                    byte[] header = reader.ReadBytes(64);
                    byte[] check = reader.ReadBytes(16);
                    Account account = Kernel.Instance.GetManager(file).Account;
                    Renci.Common.AesCtrTransform cipher;
                    lock (passwordLock)
                    {
                        for (; ; account.Password = null)
                        {
                            password = Password(account);
                            if (string.IsNullOrEmpty(password))
                            {
                                return false;
                            }
                            byte[] key = new PasswordDeriveBytes(password, new byte[13]).GetBytes(32);
                            cipher = new Renci.Common.AesCtrTransform(key, new byte[] { key[2], key[1], key[4], key[3], key[5], key[6], key[7], key[8], 0, 0, 0, 0, 0, 0, 0, 0 });
                            if (new MD5CryptoServiceProvider().ComputeHash(cipher.Transform(header)).SequenceEqual(check))
                            {
                                break;
                            }
                            Tell(Localization2.Localizer.GetInstance().TranslateFormat("INVALIDPASSWORD", file.Name));
                        }
                    }
                    // The content, in the cipher's 8 KB blocks, written back 96 bytes before where it was read.
                    byte[] buffer = new byte[8192];
                    long written = 0;
                    for (int count; (count = stream.Read(buffer, 0, buffer.Length)) > 0; written += count)
                    {
                        long read = stream.Position;
                        byte[] data = cipher.Transform(count < buffer.Length ? buffer.Take(count).ToArray() : buffer);
                        stream.Position = written;
                        stream.Write(data, 0, count);
                        stream.Position = read;
                    }
                    stream.SetLength(written);
                }
            }
            catch
            {
                return false;
            }
            string name = Path.GetFileName(path);
            if (name.EndsWith(".cloudencoded2"))
            {
                name = DecryptName(name, ".cloudencoded2", password) ?? name.Replace(".cloudencoded2", "");
            }
            else
            {
                name = name.Replace(".cloudencoded", "");
            }
            string target = Path.Combine(Path.GetDirectoryName(path), name);
            File.Delete(target);
            File.Move(path, target);
            Destination = path = target;
            return true;
        }

        /// <summary>One password prompt at a time, so that the files of one download ask once.</summary>
        private static readonly object passwordLock = new object();

        /// <summary>
        /// The account's password, else the password prompt's (kept in the account); empty when none is given. No lock: the
        /// explorer's download asks on the UI thread, where a file's Decrypt may wait with passwordLock held.
        /// </summary>
        internal static string Password(Account account)
        {
            if (string.IsNullOrEmpty(account.Password))
            {
                account.Password = AskPassword();
            }
            return account.Password;
        }

        /// <summary>The name without its suffix decrypted, when its "-vrfy-" check holds; else null.</summary>
        internal static string DecryptName(string name, string suffix, string password)
        {
            string decoded = Renci.Common.StringEncryption.Decrypt(name.Replace("_", "+").Replace("-", "/").Replace(suffix, ""), password, false);
            return decoded.EndsWith("-vrfy-") ? decoded.Remove(decoded.Length - 6) : null;
        }

        /// <summary>
        /// The local name of a downloaded folder, as the first commit's folder download makes it: a ".cl2" name decrypted
        /// with the password of the files' decryption, kept as it is when it does not decrypt.
        /// </summary>
        public static string FolderName(Account account, string name)
        {
            return name.EndsWith(".cl2") ? DecryptName(name, ".cl2", Password(account)) ?? name : name;
        }

        /// <summary>The password given in the password prompt; on the command line, which has no window, none.</summary>
        private static string AskPassword()
        {
            if (AppServices.AppContext.Instance.AuthenticationRequired)
            {
                Tell("Encryption password not specified, the file can not be decrypted. Please save the encryption password in the account with the user interface");
                return null;
            }
            string password = null;
            CloudClient.Export.Utils.RunOnUIThread(new System.Windows.Forms.MethodInvoker(() =>
            {
                using (FormGetPassword form = new FormGetPassword())
                {
                    if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        password = form.Password;
                    }
                }
            }));
            return password;
        }

        /// <summary>A message box; on the command line, a line of its output.</summary>
        private static void Tell(string message)
        {
            if (AppServices.AppContext.Instance.AuthenticationRequired)
            {
                CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Normal, message);
                return;
            }
            CloudClient.Export.Utils.RunOnUIThread(new System.Windows.Forms.MethodInvoker(() => CloudClient.Platform.PlatformUtils.ShowMessage(message, CloudClient.Export.Utils.ProgramNameShort, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning)));
        }
    }

    internal class FileUploadTask : UploadTask
    {
        private readonly ICloudFolder folder;
        private readonly string localPath;
        private readonly string name;
        private readonly UploadEncryption encryption;

        /// <summary>The file goes into the folder under its own name, or under the name given (the file-exists prompt's keep both); encrypted with the encryption given.</summary>
        public FileUploadTask(ICloudFolder folder, string localPath, FolderLocation group, AccountManager account, object parent, bool a, bool b, bool c, object d, string name = null, UploadEncryption encryption = null)
        {
            this.folder = folder;
            this.localPath = localPath;
            this.name = name ?? Path.GetFileName(localPath);
            this.encryption = encryption;
            Size = new FileInfo(localPath).Length + (encryption != null ? 96 : 0);
            Source = localPath;
            Destination = folder?.FullPath;
            Operation = TaskOperation.Upload;
            SetGroup(group);
        }

        public override void Start()
        {
            State = TaskState.Running;
            Stream stream;
            try
            {
                stream = File.OpenRead(localPath);
            }
            catch (Exception e)
            {
                // A local file that can't be read (a dangling link, no right) fails this transfer only.
                Fail(e.Message);
                return;
            }
            FileInfo info = new FileInfo(localPath);
            string target = name;
            if (encryption != null)
            {
                stream = encryption.Encrypt(stream, ref target);
            }
            Upload(folder, stream, target, stream.Length, info.CreationTimeUtc, info.LastWriteTimeUtc);
        }
    }

    /// <summary>
    /// An upload's encryption (the command line's /encryptContent, /encryptName and /encrypt, as the first commit's upload
    /// task does it): the content behind the 96-byte header of Renci.Writers.EncryptingStream under "name.cloudencoded",
    /// with Names under its encrypted name ".cloudencoded2"; with Folders the folders the upload makes get encrypted names.
    /// </summary>
    internal class UploadEncryption
    {
        public string Password;
        public bool Names;
        public bool Folders;

        public Stream Encrypt(Stream stream, ref string name)
        {
            name = Names ? Encode(name) + ".cloudencoded2" : name + ".cloudencoded";
            return new Renci.Writers.EncryptingStream(stream, true, Password);
        }

        /// <summary>The name encrypted with its "-vrfy-" check, in the characters a path takes.</summary>
        public string Encode(string name)
        {
            return Renci.Common.StringEncryption.Encrypt(name + "-vrfy-", Password).Replace("+", "_").Replace("/", "-");
        }
    }

    /// <summary>A cloud file copied into a folder of another account: read from the one, written to the other.</summary>
    internal class FileUploadJob : CloudTransferTask
    {
        private readonly ICloudFile file;
        private readonly ICloudFolder folder;
        private readonly string name;
        private readonly UploadEncryption encryption;

        /// <summary>The copy goes into the folder under the file's name, or under the name given (keep both); encrypted with the encryption given.</summary>
        public FileUploadJob(ICloudFile file, ICloudFolder folder, TransferJob group, AccountManager account, object parent, bool resume, object state, string name = null, UploadEncryption encryption = null)
        {
            this.file = file;
            this.folder = folder;
            this.name = name ?? file.Name;
            this.encryption = encryption;
            Size = file.Size + (encryption != null ? 96 : 0);
            Source = file.FullPath;
            Destination = folder?.FullPath;
            Operation = TaskOperation.Transfer;
            SetGroup(group);
        }

        public override void Start()
        {
            State = TaskState.Running;
            string error = null;
            downloader = file.CreateDownloader(ref error);
            if (downloader == null)
            {
                Fail(error);
                return;
            }
            MemoryStream buffer = new MemoryStream();
            downloader.DownloadFileCompleted += delegate(object sender, AsyncCompletedEventArgs e)
            {
                if (e.Error != null || e.Cancelled || State == TaskState.Cancelled)
                {
                    Finish(e);
                    return;
                }
                buffer.Position = 0;
                Stream content = buffer;
                string target = name;
                if (encryption != null)
                {
                    content = encryption.Encrypt(buffer, ref target);
                }
                Upload(folder, content, target, content.Length, file.CreatedTime, file.UpdatedTime);
            };
            if (!downloader.StartDownload(buffer, 0))
            {
                Fail(null);
            }
        }
    }

    internal class FileMoveJob : MoveTask
    {
        private readonly ICloudFile file;
        private readonly ICloudFolder folder;

        public FileMoveJob(ICloudFile file, ICloudFolder folder, AccountManager account)
        {
            this.file = file;
            this.folder = folder;
            Operation = TaskOperation.Move;
        }

        public override void Start()
        {
            State = TaskState.Running;
            Finish(file.Move(folder));
        }
    }

    /// <summary>Deletes the given cloud items (the row's delete actions).</summary>
    internal class ItemTransferJob : DeleteTask
    {
        private readonly ICloudItem[] items;

        public ItemTransferJob(ICloudItem[] items, AccountManager account)
        {
            this.items = items;
            Source = items[0].FullPath;
            Operation = TaskOperation.Delete;
        }

        public override void Start()
        {
            State = TaskState.Running;
            CloudResult result = new CloudResultOk();
            foreach (ICloudItem item in items)
            {
                result = item.Delete();
                if (!result)
                {
                    break;
                }
            }
            Finish(result);
        }
    }

    /// <summary>The folder look-ups of an account that the sync row calls.</summary>
    internal static class AccountFolders
    {
        /// <summary>The folder of the account whose FullPath is the given one, or null.</summary>
        public static ICloudFolder GetFolder(this AccountManager account, string path)
        {
            return Walk(account, path, false);
        }

        /// <summary>Creates the folders of a path that don't exist yet and gives the last one.</summary>
        public static ICloudFolder CreateFolderPath(this AccountManager account, string path)
        {
            return Walk(account, path, true);
        }

        /// <summary>From the root the path starts with, down the names that follow it, once the account is logged in.</summary>
        private static ICloudFolder Walk(AccountManager account, string path, bool create)
        {
            if (!account.Connect())
            {
                return null;
            }
            foreach (ICloudFolder root in account.Provider.Roots)
            {
                string rootPath = root.FullPath.TrimEnd('/');
                if (path.TrimEnd('/') != rootPath && !path.StartsWith(rootPath + "/"))
                {
                    continue;
                }
                ICloudFolder folder = root;
                foreach (string name in path.Substring(rootPath.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    folder.RefreshIfNeeded();
                    if (create && folder.GetSubfolderByName(name) == null)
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

        public static CloudResult CreateSubfolder(this AccountManager account, ICloudFolder folder, string name)
        {
            CloudResult result = folder.CreateSubfolder(name);
            folder.Refresh();
            return result;
        }
    }
}
