/*
 * Models one relative path in a two-sided sync between a left root and a right root, each of which
 * may be local or cloud, and carries it from comparison to execution. The constructor fills one
 * side and Update fills the right side when the path exists on both. Compare then picks a
 * TransferAction from a TransferConfiguration, RotateActions cycles a user's manual choice, and
 * Transfer carries the action out. Local work and cloud folder work finish at once and raise
 * Completed; file transfers involving the cloud return a TransferTask whose events are forwarded.
 * State and StateStr follow that task once TransferClient is set, and raise
 * PropertyChanged("StateStr") for data binding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using CloudClient.Model;
using AirExplorer.Transfers;
using AirExplorer.LocalFileSystem;
using AirExplorer.Localization;

namespace AirExplorer.Sync
{
    class TransferItem : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// The plain names hold the left side and the Right names hold the right side; source is
        /// the item found on that side, and target is the root it was found under.
        /// </summary>
        IFileSystemItem source, sourceRight, target, targetRight;
        /// <summary>
        /// Root path strings produced by GetFullPath; the constructor strips them from the item's
        /// path to get RelativePath. Inside Transfer, a local variable named targetPath shadows
        /// this field.
        /// </summary>
        string targetPath;
        string targetPathRight;
        TransferAction syncAction;
        bool equal;
        State state;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        public event TransferItemEventHandler Completed;

        #endregion

        #region Properties

        public string RelativePath { get; private set; }

        public TransferTask TransferClient { get; set; }

        /// <summary>
        /// Reads the attached TransferTask's state when one exists, so the backing field only
        /// matters before Transfer creates a task. The setter stores the field and notifies
        /// bindings through "StateStr", not "State".
        /// </summary>
        public State State
        {
            get
            {
                if (TransferClient != null)
                {
                    return TransferClient.State;
                }
                return state;
            }
            set
            {
                state = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("StateStr"));
                }
            }
        }

        /// <summary>
        /// While the task reports Uploading, the text is the progress with a percent sign, plus the
        /// formatted speed when the speed is positive, e.g. "42%" followed by the speed text. On
        /// Error the task's exception message is appended; every other case uses the plain state
        /// text.
        /// </summary>
        public string StateStr
        {
            get
            {
                if (TransferClient != null)
                {
                    if (TransferClient.State == State.Uploading)
                    {
                        string str = TransferClient.Progress.ToString() + "%";
                        if (TransferClient.Speed > 0)
                        {
                            str += " - " + TransferHelpers.DoubleString(TransferClient.Speed);
                        }
                        return str;
                    }
                    else if (TransferClient.State == State.Error && TransferClient != null)
                    {
                        return TransferHelpers.StateString(State) + " -" + TransferClient.ExceptionMessage;
                    }
                }
                return TransferHelpers.StateString(State);
            }
        }

        /// <summary>
        /// Folders give null so that only files show a modification time, converted to local time.
        /// </summary>
        public string ModifiedLeft
        {
            get
            {
                if (source != null && source is LocalFolder == false && source is ICloudFolder == false)
                {
                    return source.UpdatedTime.ToLocalTime().ToString();
                }
                return null;
            }
        }

        public string ModifiedRight
        {
            get
            {
                if (sourceRight != null && sourceRight is LocalFolder == false && sourceRight is ICloudFolder == false)
                {
                    return sourceRight.UpdatedTime.ToLocalTime().ToString();
                }
                return null;
            }
        }

        /// <summary>
        /// Size of the file that the current action will copy: the right file for UpdateLeft, the
        /// left file for UpdateRight. Folders, deletes and None give 0.
        /// </summary>
        public long Size
        {
            get
            {
                if (syncAction == TransferAction.UpdateLeft)
                {
                    if (sourceRight != null && (sourceRight is LocalFile || sourceRight is ICloudFile))
                    {
                        return sourceRight.Size;
                    }
                }
                else if (syncAction == TransferAction.UpdateRight)
                {
                    if (source != null && (source is LocalFile || source is ICloudFile))
                    {
                        return source.Size;
                    }
                }
                return 0;
            }
        }

        public string SizeLeft
        {
            get
            {
                if (source != null)
                {
                    if (source is LocalFile || source is ICloudFile)
                    {
                        return TransferHelpers.FormattedFileSize(source.Size);
                    }
                }
                return null;
            }
        }

        public string SizeRight
        {
            get
            {
                if (sourceRight != null)
                {
                    if (sourceRight is LocalFile || sourceRight is ICloudFile)
                    {
                        return TransferHelpers.FormattedFileSize(sourceRight.Size);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Both side properties return the same RelativePath; each is null on a side where the item
        /// does not exist, so a one-sided item shows its path in one column only.
        /// </summary>
        public string RelativePathLeft
        {
            get
            {
                if (source != null)
                {
                    return RelativePath;
                }
                return null;
            }
        }

        public string RelativePathRight
        {
            get
            {
                if (sourceRight != null)
                {
                    return RelativePath;
                }
                return null;
            }
        }

        public string SyncAction
        {
            get
            {
                return TransferHelpers.Description(syncAction);
            }
        }

        /// <summary>
        /// Setting this bypasses Compare, and neither State nor any notification changes.
        /// </summary>
        public TransferAction SyncActionValue
        {
            get { return syncAction; }
            set { syncAction = value; }
        }

        public bool Equal
        {
            get { return equal; }
        }

        #endregion

        #region Constructors
        
        /// <summary>
        /// Local paths have their backslashes turned into forward slashes so they share the
        /// separator used in RelativePath and in cloud paths. Cloud paths are returned unchanged.
        /// </summary>
        public static string GetFullPath(IFileSystemItem item)
        {
            if (item is LocalItem)
            {
                return item.FullPath.Replace('\\', '/');
            }
            return item.FullPath;
        }

        /// <summary>
        /// The source path must begin with the root path, because exactly the root's length is
        /// removed. Example: root "C:\Sync" becomes "C:/Sync", and source "C:\Sync\docs\a.txt"
        /// gives RelativePath "/docs/a.txt". A source path shorter than the root makes Remove throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public TransferItem(IFileSystemItem source, bool isLeft, IFileSystemItem target)
        {
            ResHelper.English();
        
            // The property setter is used here, so the initial Queued state is announced to
            // bindings.
            State = State.Queued;
            equal = false;

            if (isLeft)
            {
                this.source = source;
                this.target = target;
                this.targetPath = GetFullPath(target);
                this.RelativePath = GetFullPath(source).Remove(0, this.targetPath.Length);
            }
            else
            {
                this.sourceRight = source;
                this.targetRight = target;
                this.targetPathRight = GetFullPath(target);
                this.RelativePath = GetFullPath(source).Remove(0, this.targetPathRight.Length);
            }
            this.syncAction = TransferAction.None;
        }

        /// <summary>
        /// Fills the right side of an item built from the left side. RelativePath is kept from
        /// construction, so the right item is expected to sit at the same relative path.
        /// </summary>
        internal void Update(IFileSystemItem sourceRight, IFileSystemItem targetRight)
        {
            this.sourceRight = sourceRight;
            this.targetRight = targetRight;
            this.targetPathRight = GetFullPath(targetRight);
        }

        /// <summary>
        /// True when either side is a local or cloud folder; a side that is null simply fails the
        /// type tests.
        /// </summary>
        public bool IsFolder()
        {
            return source is LocalFolder || sourceRight is LocalFolder || source is ICloudFolder || sourceRight is ICloudFolder;
        }

        /// <summary>
        /// Chooses the action by presence first and then by time. An item present on one side only
        /// gets the configured copy action for that direction. Two files are ordered by
        /// modification time, and two items where either is a folder count as equal. The state
        /// field is set directly, so no change notification is raised here.
        /// </summary>
        public void Compare(TransferConfiguration tc)
        {
            if (source != null && sourceRight == null)
            {
                syncAction = tc.CopyTopRight;
            }
            else if (source == null && sourceRight != null)
            {
                syncAction = tc.CopyTopLeft;
            }
            else if (!IsFolder())
            {
                // Dropping the sub-second ticks makes the compare work at whole-second precision.
                // Example: 12:00:00.7 and 12:00:00.2 both become 12:00:00, so the files count as
                // equal rather than the left one being newer.
                DateTime sourceDateTime = source.UpdatedTime.AddTicks(-source.UpdatedTime.Ticks % TimeSpan.TicksPerSecond).ToLocalTime();
                DateTime sourceRightDateTime = sourceRight.UpdatedTime.AddTicks(-sourceRight.UpdatedTime.Ticks % TimeSpan.TicksPerSecond).ToLocalTime();

                if (sourceDateTime > sourceRightDateTime)
                {
                    syncAction = tc.UpdateRight;
                }
                else if (sourceRightDateTime > sourceDateTime)
                {
                    syncAction = tc.UpdateLeft;
                }
                else
                {
                    equal = true;
                    syncAction = TransferAction.None;
                    state = State.Completed;
                }
            }
            else
            {
                equal = true;
                syncAction = TransferAction.None;
                state = State.Completed;
            }

            // The configuration may itself map a case to None, so the final state is derived from
            // the chosen action: None becomes Completed and anything else becomes Queued.
            if (syncAction == TransferAction.None)
            {
                state = State.Completed;
                return;
            }
            state = State.Queued;
        }

        /// <summary>
        /// Cycles the action through three choices suited to which sides exist. When both sides
        /// exist and either is a folder, the method returns and nothing changes.
        /// </summary>
        internal void RotateActions()
        {
            List<TransferAction> actions = new List<TransferAction>();
            // check files
            if (source != null && sourceRight != null)
            {
                if (IsFolder())
                {
                    return;
                }
                actions.Add(TransferAction.UpdateLeft);
                actions.Add(TransferAction.UpdateRight);
                actions.Add(TransferAction.None);
            }
            else if (source != null && sourceRight == null)
            {
                actions.Add(TransferAction.DeleteLeft);
                actions.Add(TransferAction.UpdateRight);
                actions.Add(TransferAction.None);
            }
            else if (source == null && sourceRight != null)
            {
                actions.Add(TransferAction.DeleteRight);
                actions.Add(TransferAction.UpdateLeft);
                actions.Add(TransferAction.None);
            }

            // An action not in the list gives IndexOf -1, so the cycle restarts at the first
            // entry. Example with files on both sides: UpdateLeft goes to UpdateRight, UpdateRight
            // goes to None, and None wraps back to UpdateLeft.
            int index = actions.IndexOf(syncAction);
            index++;
            if (index >= actions.Count)
            {
                index = 0;
            }
            syncAction = actions[index];
            // The property setter is used so the grid refreshes its state text after the user
            // changes the action.
            State = State.Queued;
        }

        /// <summary>
        /// s and t are the left and right roots. Steps that finish at once set State and raise
        /// Completed before returning null, and failures set Error without raising Completed. A
        /// TransferTask is returned only for transfers that still have to run, and the caller must
        /// start it.
        /// </summary>
        public TransferTask Transfer(IFileSystemItem s, IFileSystemItem t)
        {
            TransferTask uploader = null;
            try
            {
                if (syncAction == TransferAction.None)
                {
                    State = State.Completed;
                    return uploader;
                }

                else if (syncAction != TransferAction.DeleteLeft && syncAction != TransferAction.DeleteRight)
                {
                    IFileSystemItem sourcePath, sourceRoot, targetPath;
                    // UpdateRight copies the left item into the right root. Every other non-delete
                    // action takes the opposite direction, right item into the left root.
                    if (syncAction == TransferAction.UpdateRight)
                    {
                        sourcePath = source;
                        sourceRoot = s;
                        targetPath = t;
                    }
                    else
                    {
                        sourcePath = sourceRight;
                        sourceRoot = t;
                        targetPath = s;
                    }
                    if (sourcePath is ICloudItem)
                    {
                        // The destination is the target root plus the relative path, e.g. the root
                        // "/Backup" plus "/docs/a.txt" gives "/Backup/docs/a.txt".
                        var destination = targetPath.FullPath + RelativePath;
                        if (targetPath is LocalItem)
                        {
                            if (sourcePath is ICloudFolder)
                            {
                                var folderName = sourcePath.Name;
                                try
                                {
                                    // Converted to backslashes for the local file system.
                                    // CreateDirectory also succeeds when the folder already
                                    // exists.
                                    destination = destination.Replace('/', '\\');
                                    Directory.CreateDirectory(destination);
                                    State = State.Completed;
                                    OnCompleted(null);
                                }
                                catch { State = State.Error; }
                                return null;
                            }

                            try
                            {
                                // The download receives the parent folder, not the file path, so
                                // the file name comes from the cloud file itself.
                                destination = Path.GetDirectoryName(destination);

                                DownloadGroup group = new DownloadGroup(destination, new List<ICloudItem>());
                                var d = new DownloadTask(sourcePath as ICloudFile, destination, group, null, false);
                                TransferClient = d;
                                TransferClient.StateChanged += d_StateChanged;
                                TransferClient.Completed += OnCompleted;
                                uploader = d;
                                return uploader;
                            }
                            catch
                            {
                                State = State.Error;
                                return null;
                            }
                        }

                        var client = CloudConnectionManager.GetInstance().GetConnection(targetPath as ICloudItem);
                        if (sourcePath is ICloudFolder)
                        {
                            var f = sourcePath.Name;
                            // Cutting at the last '/' gives the parent folder, where the new
                            // folder is created under the source folder's name.
                            destination = destination.Substring(0, destination.LastIndexOf('/'));
                            var t2 = (ICloudFolder)client.GetFolder(destination);
                            if (client.CreateFolder(t2, f))
                            {
                                State = State.Completed;
                                OnCompleted(null);
                            }
                            else
                            {
                                State = State.Error;
                            }
                            return null;
                        }

                        var sourceClient = CloudConnectionManager.GetInstance().GetConnection(sourceRoot as ICloudItem);
                        destination = destination.Substring(0, destination.LastIndexOf('/'));
                        // The parent folder chain is created when the lookup finds nothing, so a
                        // file deep in a new tree can still be placed.
                        var s2 = (ICloudFolder)client.GetFolder(destination);
                        if (s2 == null)
                        {
                            s2 = client.CreateDirectories(destination);
                        }

                        // This is a reference comparison of the connection objects. The same
                        // connection on both ends uses a CloudCopyTask on that connection;
                        // different connections use a CloudToCloudTask driven by the target
                        // client.
                        if (sourceClient == client)
                        {
                            var copyTask = new CloudCopyTask(sourcePath as ICloudFile, s2, sourceClient);
                            TransferClient = copyTask;
                            TransferClient.StateChanged += d_StateChanged;
                            TransferClient.Completed += OnCompleted;
                            uploader = copyTask;
                            return uploader;
                        }

                        var copyGroup = new CloudCopyGroup(s2, new List<ICloudItem>());
                        var cloudToCloudTask = new CloudToCloudTask(sourcePath as ICloudFile, s2, copyGroup, client, null, false);
                        TransferClient = cloudToCloudTask;
                        TransferClient.StateChanged += d_StateChanged;
                        TransferClient.Completed += OnCompleted;
                        uploader = cloudToCloudTask;
                        return uploader;
                    }

                    // From here on the source is local, and t1 is built in the same way as the
                    // cloud destination above.
                    var t1 = targetPath.FullPath + RelativePath;
                    if (targetPath is LocalItem)
                    {
                        #region directory

                        if (sourcePath is LocalFolder)
                        {
                            var folderName = sourcePath.Name;
                            try
                            {
                                Directory.CreateDirectory(t1);
                                State = State.Completed;
                                OnCompleted(null);
                            }
                            catch
                            {
                                State = State.Error;
                            }
                            return null;
                        }

                        #endregion

                        #region file

                        try
                        {
                            // The copy overwrites any existing target file and runs synchronously,
                            // so nothing is returned for the caller to start.
                            File.Copy(sourcePath.FullPath, t1, overwrite: true);
                            State = State.Completed;
                            State = State.Completed;
                            OnCompleted(null);
                        }
                        catch
                        {
                            State = State.Error;
                            return null;
                        }

                        return null;

                        #endregion
                    }

                    var ci = CloudConnectionManager.GetInstance().GetConnection(targetPath as ICloudItem);
                    if (sourcePath is LocalFolder)
                    {
                        var folderName = sourcePath.Name;
                        t1 = t1.Substring(0, t1.LastIndexOf('/'));
                        var parentFolder = (ICloudFolder)ci.GetFolder(t1);
                        // A folder that already exists counts as a success rather than being
                        // created a second time.
                        if (parentFolder.GetSubfolderByName(folderName) != null)
                        {
                            State = State.Completed;
                            OnCompleted(null);
                        }
                        else if (ci.CreateFolder(parentFolder, folderName))
                        {
                            State = State.Completed;
                            OnCompleted(null);
                        }
                        else
                        {
                            State = State.Error;
                        }
                        return null;
                    }

                    // FILE
                    t1 = t1.Substring(0, t1.LastIndexOf('/'));
                    var parent = (ICloudFolder)ci.GetFolder(t1);
                    var uploadGroup = new UploadGroup(t1);

                    var uploadTask = new UploadTask(parent, sourcePath.FullPath, uploadGroup, ci, null, false, false);
                    TransferClient = uploadTask;
                    this.TransferClient.StateChanged += d_StateChanged;
                    this.TransferClient.Completed += OnCompleted;
                    uploader = uploadTask;
                    return uploader;
                }
                else
                {
                    // DeleteLeft removes the left item and DeleteRight removes the right one; the
                    // other side is left as it is.
                    var file = syncAction == TransferAction.DeleteLeft ? source : sourceRight;

                    if (file is ICloudItem)
                    {
                        var cfile = (file as ICloudItem);
                        var client = CloudConnectionManager.GetInstance().GetConnection(cfile);
                        // With no connection for the item, the state becomes Completed, but the
                        // Completed event is not raised on this path.
                        if (client == null)
                        {
                            State = State.Completed;
                            return uploader;
                        }

                        if (client.DeleteItem(cfile))
                        {
                            State = State.Completed;
                            OnCompleted(null);
                        }
                        else
                        {
                            State = State.Error;
                        }

                    }
                    else
                    {

                        // A local item that is already gone counts as deleted and completes
                        // successfully.
                        if (!Directory.Exists((file as LocalItem).FullPath) && !File.Exists((file as LocalItem).FullPath))
                        {
                            State = State.Completed;
                            OnCompleted(null);
                            return uploader;
                        }

                        if ((file as LocalItem).Delete())
                        {
                            State = State.Completed;
                            OnCompleted(null);
                        }
                        else
                        {
                            State = State.Error;
                        }
                    }
                    return uploader;
                }
            }
            catch
            {
                // Any exception not caught above ends here as Error with no task returned; the
                // Completed event is not raised.
                State = State.Error;
            }
            return null;
        }

        #endregion

        #region Others

        /// <summary>
        /// The parameter is unused. The signature matches the task's Completed event so the same
        /// method serves both direct calls with null and task callbacks.
        /// </summary>
        void OnCompleted(TransferTask e)
        {
            if (this.Completed != null)
            {
                this.Completed(this);
            }
        }

        /// <summary>
        /// Cancelled transitions are ignored. Every other state change of the task refreshes the
        /// bound StateStr, which reads the live state from TransferClient.
        /// </summary>
        void d_StateChanged(TransferTask e)
        {
            if (e.State == State.Cancelled) return;
            if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("StateStr"));
        }

        #endregion
    }
}
