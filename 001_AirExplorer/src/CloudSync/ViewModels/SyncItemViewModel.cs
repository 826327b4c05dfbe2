/*
 * Represents one row of a comparison between a left and a right folder tree, where each side can
 * be local or cloud, and the two sides are matched by a path relative to their own root. The
 * constructor fills in one side and UpdateRight can add the right one. Compare then picks a
 * SyncAction from the config, CycleSyncAction lets the user step through the allowed actions, and
 * Execute carries the chosen action out. Execute either does the work inline or returns a
 * CloudTask whose progress and completion feed StateStr and JobChanged, and FinishJob later copies
 * that task's final state back and detaches it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;

using CloudClient.Model;
using CloudClient;
using CloudClient.Sync;
using SyncSettings;
using AirExplorer.Core;
using FolderSync;
using Localization2;

namespace CloudSync.ViewModels
{
	/// <summary>
	/// Raises PropertyChanged only under the name StateStr (from the State setter and from job
	/// progress), so bindings to other properties are not refreshed by this class.
	/// </summary>
	internal class SyncItemViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// The side items and roots are null for a side where the row has no item; every property
		/// below treats a null item as absent on that side.
		/// </summary>
		private IFileSystemItem leftItem;
		private IFileSystemItem rightItem;
		private IFileSystemItem leftRoot;
		private IFileSystemItem rightRoot;
		private string leftRootPath;
		private string rightRootPath;
        /// <summary>
        /// One value serves both sides: it is set once in the constructor with a leading '/' (or
        /// empty for the root itself) and is appended to a target root's FullPath in Execute.
        /// </summary>
        private string relativePath; // Relative path
		private SyncAction syncAction = SyncAction.NoAction;
		private bool isEqual;
		/// <summary>
		/// Set only when Compare finds matching hashes, and makes StateStr show the FILESARESAME
		/// text instead of the plain Completed name.
		/// </summary>
		private bool filesAreSame = false;
		/// <summary>
		/// Holds the ResultInfo of the last failed cloud folder creation; StateStr shows it with
		/// the Error state when no job is attached.
		/// </summary>
		private string errorMessage;
		/// <summary>
		/// While a job is attached, State and StateStr read from it rather than from the stored
		/// state.
		/// </summary>
		private CloudTask currentJob;
		private TaskState state;
		private PropertyChangedEventHandler propertyChanged;
		private JobEventHandler jobChanged;

        public string GetRelativePath()
	    {
		    return relativePath;
	    }

        private void SetRelativePath(string path)
	    {
		    relativePath = path;
	    }

        public CloudTask GetCurrentJob()
	    {
		    return currentJob;
	    }

        public void SetCurrentJob(CloudTask job)
	    {
		    currentJob = job;
	    }

        public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				// Lock-free subscribe: builds the combined delegate from a snapshot and swaps it
				// in only if the field still holds that snapshot; if another thread changed it in
				// between, the loop retries with the newer value so no handler is lost.
				PropertyChangedEventHandler propertyChangedEventHandler = propertyChanged;
				PropertyChangedEventHandler propertyChangedEventHandler2;
				do
				{
					propertyChangedEventHandler2 = propertyChangedEventHandler;
					PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Combine(propertyChangedEventHandler2, value);
					propertyChangedEventHandler = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref propertyChanged, value2, propertyChangedEventHandler2);
				}
				while (propertyChangedEventHandler != propertyChangedEventHandler2);
			}
			remove {
				// Same compare-and-swap retry loop as add, using Delegate.Remove on the snapshot.
				PropertyChangedEventHandler propertyChangedEventHandler = propertyChanged;
				PropertyChangedEventHandler propertyChangedEventHandler2;
				do
				{
					propertyChangedEventHandler2 = propertyChangedEventHandler;
					PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Remove(propertyChangedEventHandler2, value);
					propertyChangedEventHandler = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref propertyChanged, value2, propertyChangedEventHandler2);
				}
				while (propertyChangedEventHandler != propertyChangedEventHandler2);
		      }
	    }

        public event JobEventHandler JobChanged {
			add
			{
			    // Same compare-and-swap loop as PropertyChanged, for the JobChanged handler list
			    // that OnJobCompleted invokes.
			    JobEventHandler jobEventHandler = jobChanged;
				JobEventHandler jobEventHandler2;
				do
				{
					jobEventHandler2 = jobEventHandler;
					JobEventHandler combinedHandler = (JobEventHandler)Delegate.Combine(jobEventHandler2, value);
					jobEventHandler = Interlocked.CompareExchange<JobEventHandler>(ref jobChanged, combinedHandler, jobEventHandler2);
				}
				while (jobEventHandler != jobEventHandler2);
			}
			remove {
			    JobEventHandler jobEventHandler = jobChanged;
				JobEventHandler jobEventHandler2;
				do
				{
					jobEventHandler2 = jobEventHandler;
					JobEventHandler combinedHandler = (JobEventHandler)Delegate.Remove(jobEventHandler2, value);
					jobEventHandler = Interlocked.CompareExchange<JobEventHandler>(ref jobChanged, combinedHandler, jobEventHandler2);
				}
				while (jobEventHandler != jobEventHandler2);
			}
		}

        public TaskState State {
			// An attached job overrides the stored value, so assigning State while a job is set
			// does not change what this getter returns until FinishJob detaches it.
			get {
				if (GetCurrentJob() != null)
				{
					return GetCurrentJob().State;
				}
				return state;
			}
			set {
				// Notifies StateStr rather than State because the text is what is displayed;
				// exceptions thrown by handlers are swallowed so a failing subscriber cannot break
				// a state change.
				state = value;
				try {
					if (propertyChanged != null) {
						propertyChanged(this, new PropertyChangedEventArgs("StateStr"));
					}
				} catch {
				}
			}
		}

        public string StateStr
		{
			get {
			    // For a running job the text is progress and, when known, speed, for example "42%
			    // - " followed by the formatted speed. A job in error shows the state name, " -"
			    // and the job's message. Without a job, a stored Error with a message is shown the
			    // same way; otherwise it falls through to the plain state name.
			    if (GetCurrentJob() != null)
				{
					if (GetCurrentJob().State == TaskState.Running) {
						string text = GetCurrentJob().Progress + "%";
						if (GetCurrentJob().Speed > 0.0) {
							text = text + " - " + SyncText.FormatSpeed(GetCurrentJob().Speed);
						}
						return text;
					}
					if (GetCurrentJob().State == TaskState.Error) 
					{
					    return SyncText.StateName(State) + " -" + GetCurrentJob().GetErrorMessage();
					}
				} else if (State == TaskState.Error && !System.String.IsNullOrEmpty(errorMessage))
				{
				    return SyncText.StateName(State) + " -" + errorMessage;
				}
				if (State == TaskState.Completed && filesAreSame) 
				{
					return Localizer.GetInstance().Translate("FILESARESAME");
				}
				return SyncText.StateName(State);
			}
		}

        public string ModifiedLeft
		{
			get {
				// Folders and missing items give null, so only files show a time; the time is
				// converted to local time and printed with the default format.
				if (leftItem != null && !(leftItem is LocalFolder) && !(leftItem is ICloudFolder))
				{
					return leftItem.UpdatedTime.ToLocalTime().ToString();
				}
				return null;
			}
		}

        public string ModifiedRight
		{
			get {
				if (rightItem != null && !(rightItem is LocalFolder) && !(rightItem is ICloudFolder))
				{
					return rightItem.UpdatedTime.ToLocalTime().ToString();
				}
				return null;
			}
		}

        /// <summary>
        /// Counts only the file that the chosen copy would transfer: the right file for CopyToLeft,
        /// the left file for CopyToRight. Folders, deletes and NoAction give 0.
        /// </summary>
        public long GetActionSize()
	    {
	        if (syncAction == SyncAction.CopyToLeft) {
			    if (rightItem != null && (rightItem is LocalFile || rightItem is ICloudFile)) {
				    return rightItem.Size;
			    }
		    }
	        else {
			    if (syncAction == SyncAction.CopyToRight && leftItem != null && (leftItem is LocalFile || leftItem is ICloudFile)) {
				       return leftItem.Size;
			    }
		    }
		    return 0L;
	    }

        public long Size
		{
			get {
				// Unlike GetActionSize, actions other than the two copies fall back to the right
				// file's size, then the left file's, so a NoAction row still shows a size.
				if (syncAction == SyncAction.CopyToLeft) {
					if (rightItem != null && (rightItem is LocalFile || rightItem is ICloudFile)) {
						return rightItem.Size;
					}
					return 0L;
				}
				if (syncAction == SyncAction.CopyToRight) {
					if (leftItem != null && (leftItem is LocalFile || leftItem is ICloudFile)) {
						return leftItem.Size;
					}
					return 0L;
				}
				if (rightItem != null && (rightItem is LocalFile || rightItem is ICloudFile)) {
					return rightItem.Size;
				}
				if (leftItem != null && (leftItem is LocalFile || leftItem is ICloudFile)) {
					return leftItem.Size;
				}
				return 0L;
			}
		}

        public string SizeLeft
		{
			get {
			    if (leftItem != null && (leftItem is LocalFile || leftItem is ICloudFile)) {
					return SyncText.FormatSize(leftItem.Size);
				}
				return null;
			}
		}

        public string SizeRight
		{
			get {
				if (rightItem != null && (rightItem is LocalFile || rightItem is ICloudFile)) {
					return SyncText.FormatSize(rightItem.Size);
				}
				return null;
			}
		}

        public string RelativePathLeft
		{
			get {
				// Both sides share one relative path, so these differ only in returning null when
				// that side has no item.
				if (leftItem != null)
				{
					return GetRelativePath();
				}
				return null;
			}
		}

        public string RelativePathRight
		{
			get {
				if (rightItem != null)
				{
					return GetRelativePath();
				}
				return null;
			}
		}

        public string GetSyncActionName()
		{
		    return SyncText.ActionName(syncAction);
        }

        public SyncAction SyncActionValue
		{
			get
			{
				return syncAction;
			}
			set
			{
				syncAction = value;
			}
		}

        public bool Equal
		{
			get
			{
				return isEqual;
			}
		}

        public static string NormalizePath(IFileSystemItem item)
		{
			// Only local items have backslashes turned into '/', so that local and cloud relative
			// paths look alike; cloud paths are returned unchanged.
			if (item is FileSystemItem)
			{
				return item.FullPath.Replace('\\', '/');
			}
			return item.FullPath;
		}

        public SyncItemViewModel(IFileSystemItem item, bool isLeft, IFileSystemItem root)
		{
			// Goes through the State setter, so PropertyChanged fires if a handler is already
			// attached, which it cannot be yet.
			State = TaskState.Queued;
			isEqual = false;
			filesAreSame = false;
            if (isLeft) 
            {
				leftItem = item;
				leftRoot = root;
				// Example: root "C:\Data\" normalizes to "C:/Data/" and is trimmed to "C:/Data";
				// item "C:\Data\a\b.txt" then yields the relative path "/a/b.txt". This relies on
				// the item's path starting with the root's path.
				leftRootPath = NormalizePath(root);
				if (leftRootPath.EndsWith("/")) {
					leftRootPath = leftRootPath.Remove(leftRootPath.Length - 1);
				}
				SetRelativePath(NormalizePath(item).Remove(0, leftRootPath.Length));
				// An item equal to a root that ends in '/' leaves just "/", which is turned into
				// empty so the root row has the same relative path as a root without the trailing
				// slash.
				if (GetRelativePath() == "/")
				{
				    SetRelativePath("");
				}

			}
            else 
            {
				rightItem = item;
				rightRoot = root;
				rightRootPath = NormalizePath(root);
				if (rightRootPath.EndsWith("/")) {
					rightRootPath = rightRootPath.Remove(rightRootPath.Length - 1);
				}
				SetRelativePath(NormalizePath(item).Remove(0, rightRootPath.Length));
				if (GetRelativePath() == "/")
				{
				    SetRelativePath("");
				}
			}
			syncAction = SyncAction.NoAction;
		}

        /// <summary>
        /// Attaches the matching right-side item to a row built from the left; the relative path is
        /// kept from construction and is not recomputed from this item.
        /// </summary>
        internal void UpdateRight(IFileSystemItem item, IFileSystemItem root)
		{
			rightItem = item;
			rightRoot = root;
			rightRootPath = NormalizePath(rightRoot);
			if (rightRootPath.EndsWith("/")) {
				rightRootPath = rightRootPath.Remove(rightRootPath.Length - 1);
			}
		}

        public bool IsFolderInvolved()
		{
			// True if either side is a local or cloud folder; Compare treats such rows as needing
			// no action, and CycleSyncAction leaves them unchanged when both sides exist.
			return leftItem is LocalFolder || rightItem is LocalFolder || leftItem is ICloudFolder || rightItem is ICloudFolder;
		}

        private bool HashesMatch(HashEnum hashType)
		{
			// Both hashes come from the same algorithm, chosen by CommonHash, and are compared
			// with Hash's == operator.
			Hash leftHash = SyncText.GetHash(leftItem, hashType);
			Hash rightHash = SyncText.GetHash(rightItem, hashType);
			return leftHash == rightHash;
		}

        /// <summary>
        /// The checks run in a fixed order and the first match wins: filter match on either side,
        /// age limit on either side, item present on one side only, hash match, and then
        /// timestamps. The state field is written directly rather than through State, so no
        /// PropertyChanged is raised here.
        /// </summary>
        public void Compare(SyncConfig config) 
		{
			PathFilter filter = new PathFilter(config.Filter);
			// An item whose relative path matches the configured filter gets no action and is
			// marked done.
			if (leftItem != null && filter.Matches(RelativePathLeft)) 
			{
				isEqual = true;
				syncAction = SyncAction.NoAction;
				state = TaskState.Completed;
				return;
			}
            if (rightItem != null && filter.Matches(RelativePathRight)) 
            {
				isEqual = true;
				syncAction = SyncAction.NoAction;
				state = TaskState.Completed;
				return;
			}
            // With DontSyncOldFiles, a side whose last change is older than OldFilesSpan() makes
            // the whole row a no-op, even if the other side is newer.
            if (leftItem != null && config.DontSyncOldFiles && (DateTime.Now - leftItem.UpdatedTime) > config.OldFilesSpan()) 
            {
				isEqual = true;
				syncAction = SyncAction.NoAction;
				state = TaskState.Completed;
				return;
			}
            if (rightItem != null && config.DontSyncOldFiles && (DateTime.Now - rightItem.UpdatedTime) > config.OldFilesSpan()) 
            {
				isEqual = true;
				syncAction = SyncAction.NoAction;
				state = TaskState.Completed;
				return;
			}
            if (leftItem != null && rightItem == null) 
            {
				syncAction = config.OnlyExistsOnLeft;
			}
            else if (leftItem == null && rightItem != null) 
            {
				syncAction = config.OnlyExistsOnRight;
			}
            else if (!IsFolderInvolved()) 
            {
				// Hashes are checked only when sizes are equal and both items share a hash type; a
				// null CommonHash falls through to the timestamp comparison.
				if (config.CompareHash && leftItem.Size == rightItem.Size)
				{
					HashEnum? commonHash = SyncText.CommonHash(leftItem, rightItem);
                    if (commonHash != null && HashesMatch(commonHash.Value))
                    {
						isEqual = true;
						syncAction = SyncAction.NoAction;
						state = TaskState.Completed;
						filesAreSame = true;
						return;
					}
				}
                // Ticks are 100 ns, so subtracting Ticks % 10000000 cuts each time down to whole
                // seconds. For example, 12:00:00.7 and 12:00:00.2 both become 12:00:00 and compare
                // equal, which reaches the final else branch and makes the row NoAction.
                if (leftItem.UpdatedTime.AddTicks(-leftItem.UpdatedTime.Ticks % 10000000).ToLocalTime() > rightItem.UpdatedTime.AddTicks(-rightItem.UpdatedTime.Ticks % 10000000).ToLocalTime()) 
                {
					syncAction = config.LeftIsNewer;
                }
                else if (rightItem.UpdatedTime.AddTicks(-rightItem.UpdatedTime.Ticks % 10000000).ToLocalTime() > leftItem.UpdatedTime.AddTicks(-leftItem.UpdatedTime.Ticks % 10000000).ToLocalTime()) 
                {
					syncAction = config.RightIsNewer;
                }
                else {
					isEqual = true;
					syncAction = SyncAction.NoAction;
					state = TaskState.Completed;
				}
			}
            else {
				isEqual = true;
				syncAction = SyncAction.NoAction;
				state = TaskState.Completed;
			}
			// Any non-NoAction result puts the row back to Queued, so rows compared again after an
			// earlier run can be executed again.
			if (syncAction == SyncAction.NoAction)
			{
			    state = TaskState.Completed;
			}
			else
			{
			    state = TaskState.Queued;
			}
		}

        internal void CycleSyncAction()
		{
			// The allowed actions depend on which sides exist. Both sides: CopyToLeft,
			// CopyToRight, NoAction. Left only: DeleteLeft, CopyToRight, NoAction. Right only:
			// DeleteRight, CopyToLeft, NoAction.
			List<SyncAction> list = new List<SyncAction>();
            if (leftItem != null && rightItem != null) {
				if (IsFolderInvolved())
				{
					return;
				}
				list.Add(SyncAction.CopyToLeft);
				list.Add(SyncAction.CopyToRight);
				list.Add(SyncAction.NoAction);
			}
            else if (leftItem != null && rightItem == null) 
            {
				list.Add(SyncAction.DeleteLeft);
				list.Add(SyncAction.CopyToRight);
				list.Add(SyncAction.NoAction);
			}
            else if (leftItem == null && rightItem != null) 
            {
				list.Add(SyncAction.DeleteRight);
				list.Add(SyncAction.CopyToLeft);
				list.Add(SyncAction.NoAction);
			}
			// An action not in the list gives IndexOf -1, which becomes 0, so it starts at the
			// first entry. Example with both sides present: CopyToRight at 1 moves to 2
			// (NoAction), and NoAction at 2 moves to 3, which wraps to 0 (CopyToLeft).
			int index = list.IndexOf(syncAction);
			index++;
			if (index >= list.Count)
			{
			    index = 0;
			}
			syncAction = list[index];
		    State = TaskState.Queued;
		}

        /// <summary>The row has an action left to do (anything but NoAction).</summary>
        internal bool IsActionPending()
        {
            return syncAction != SyncAction.NoAction;
        }

        internal void FinishJob()
		{
			if (GetCurrentJob() != null)
			{
				// Copies the job's final state into the stored state before detaching, because
				// once currentJob is null, State and StateStr read the stored value.
				State = GetCurrentJob().State;
				SetCurrentJob(null);
			}
		}

        /// <summary>
        /// Blocks the calling thread: each attempt starts a new ItemTransferJob and polls it every
        /// 500 ms until it completes, fails or is cancelled. Execute uses it for delete actions on
        /// cloud folders.
        /// </summary>
        private void RunItemJobWithRetries(ICloudFolder folder, AccountManager manager)
		{
			// Retries is the total number of attempts; with the default of 6, up to six jobs run.
			// A value of 0 or less runs none and ends in Error.
			int retriesLeft = AppServices.AppContext.Instance.Settings.GetInt("Retries", 6);
			int attempt = 1;
			bool succeeded = false;
			while (retriesLeft > 0) {
				ItemTransferJob transfer = new ItemTransferJob(new ICloudItem[]
				{
					folder
				}, manager);
				transfer.Start();
				while (transfer.State != TaskState.Completed) {
					if (transfer.State == TaskState.Error) {
						break;
					}
					if (transfer.State == TaskState.Cancelled) {
						break;
					}
					Thread.Sleep(500);
				}
				if (transfer.State == TaskState.Completed) {
					succeeded = true;
					break;
				}
				// The wait grows after each failed attempt: 2 s, then 3 s, then 4 s, and so on. It
				// also happens after the last failure, before Error is set.
				attempt++;
				retriesLeft--;
				Thread.Sleep(attempt * 1000);
			}
			if (succeeded) 
			{
				State = TaskState.Completed;
				// Success raises JobChanged directly because no CloudTask is attached whose
				// Completed event could do it.
				OnJobCompleted(null);
			}
            else
            {
				State = TaskState.Error;
			}
		}

        private void CreateCloudFolder(AccountManager manager, ICloudFolder parent, string name)
		{
			State = TaskState.Running;
			// A folder that already exists under the parent counts as done, so a rerun does not
			// try to create it again.
			if (parent.GetSubfolderByName(name) != null) {
				State = TaskState.Completed;
				OnJobCompleted(null);
				return;
			}
			
			int retriesLeft = AppServices.AppContext.Instance.Settings.GetInt("Retries", 6);
			int attempt = 1;
			while (retriesLeft > 0) 
            {
                CloudResult item = manager.CreateSubfolder(parent, name);
				// CloudResult is converted explicitly to bool to test success; on failure its
				// ResultInfo is kept so StateStr can show the last error.
				if ((bool)item)
				{
					errorMessage = null;
					State = TaskState.Completed;
					OnJobCompleted(null);
					return;
				}
				errorMessage = item.ResultInfo;
				attempt++;
				retriesLeft--;
				Thread.Sleep(attempt*1000);
			}
			State = TaskState.Error;
		}
        
        /// <summary>
        /// Carries out syncAction between the two roots. Folder creation, local copies and local
        /// deletes run inline and return null. Cloud transfers and cloud file deletes return a
        /// CloudTask that this method has wired to OnJobProgress and OnJobCompleted and attached as
        /// the current job. Any exception that reaches the outer catch sets Error and returns null.
        /// </summary>
        public CloudTask Execute(IFileSystemItem leftRootFolder, IFileSystemItem rightRootFolder)
		{
		    CloudTask result;
            try 
            {
                if (syncAction == SyncAction.NoAction) 
                {
                    State = TaskState.Completed;
                    result = null;
                }
                else
                {
				    // DeleteLeft skips this block and is handled after it; the inner else below
				    // handles DeleteRight.
				    if (syncAction != SyncAction.DeleteLeft) 
				    {
					    if (syncAction != SyncAction.DeleteRight) {
					        IFileSystemItem item;
					        IFileSystemItem sourceRoot;
					        IFileSystemItem targetRoot;
    						// Copies read from the side named by the action and write into the
    						// other root under the same relative path.
    						if (syncAction == SyncAction.CopyToRight) {
						        item = leftItem;
						        sourceRoot = leftRootFolder;
						        targetRoot = rightRootFolder;
						    }
						    else {
    						    item = rightItem;
						        sourceRoot = rightRootFolder;
						        targetRoot = leftRootFolder;
						    }
                            if (item is ICloudItem) 
                            {
                                // Both cloud and local paths here end in the forward-slash
                                // relative path.
                                string text = targetRoot.FullPath + GetRelativePath();
                                if (targetRoot is FileSystemItem) {
                                    if (item is ICloudFolder) {
                                        try {
                                            // The target path was built with '/' from the relative
                                            // path, so it is converted to the local separator
                                            // before the directory is created.
                                            text = text.Replace('/', Path.DirectorySeparatorChar);
                                            Directory.CreateDirectory(text);
                                            CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Detailed, "CreateFolderLocalItem", SyncText.StateName(TaskState.Completed), "", text, "");
                                            State = TaskState.Completed;
                                            OnJobCompleted(null);
                                        }
                                        catch (Exception e) {
                                            CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Detailed, "CreateFolderLocalItem", SyncText.StateName(TaskState.Error), e.Message, text, "");
                                            State = TaskState.Error;
                                        }
                                        result = null;
                                    }
                                    else {
                                        try {
                                            // The download is given the parent directory of the
                                            // target path, not the full file path.
                                            text = Path.GetDirectoryName(text);
                                            DownloadJob bundleToDownload = new DownloadJob(text, new List<ICloudItem>(), default(TransferMode));
                                            DownloadFileTask value = new DownloadFileTask(item as ICloudFile, text, bundleToDownload, null, false);
                                            SetCurrentJob(value);
                                            GetCurrentJob().ProgressChanged += new FileTaskEventHandler(OnJobProgress);
                                            GetCurrentJob().Completed += new FileTaskEventHandler(OnJobCompleted);
                                            result = value;
                                        }
                                        catch {
                                            State = TaskState.Error;
                                            result = null;
                                        }
                                    }
                                }
                                else {
                                    AccountManager targetAccount = Kernel.Instance.GetManager(targetRoot as ICloudItem);
                                    if (item is ICloudFolder) {
                                        string name = item.Name;
                                        // Example: target root "/Backup" and relative path
                                        // "/docs/new" give "/Backup/docs/new"; cutting at the last
                                        // '/' leaves the parent "/Backup/docs", and "new" is
                                        // created inside it.
                                        text = text.Substring(0, text.LastIndexOf('/'));
                                        ICloudFolder folderPath = targetAccount.GetFolder(text);
                                        CreateCloudFolder(targetAccount, folderPath, name);
                                        result = null;
                                    }
                                    else {
                                        text = text.Substring(0, text.LastIndexOf('/'));
                                        ICloudFolder cloudFolder = targetAccount.GetFolder(text);
                                        if (cloudFolder == null) {
                                            // For files the parent folder chain is created if it
                                            // does not exist, whereas the folder branch above uses
                                            // GetFolder's result as it is.
                                            cloudFolder = targetAccount.CreateFolderPath(text);
                                        }
                                        // Within one account too the file is copied, so the source
                                        // side keeps its file.
                                        TransferJob folder = new TransferJob(cloudFolder, new List<ICloudItem>(), default(TransferMode));
                                        FileUploadJob value2 = new FileUploadJob(item as ICloudFile, cloudFolder, folder, targetAccount, null, false, null);
                                        SetCurrentJob(value2);
                                        GetCurrentJob().ProgressChanged += new FileTaskEventHandler(OnJobProgress);
                                        GetCurrentJob().Completed += new FileTaskEventHandler(OnJobCompleted);
                                        result = value2;
                                    }
                                }
                            }
                            else 
                            {
						        // Local source: the target path is the target root's path plus the
						        // '/'-separated relative path, used without separator conversion.
						        string text2 = targetRoot.FullPath + GetRelativePath();
						        if (targetRoot is FileSystemItem) 
						        {
							        if (item is LocalFolder) {
								        try {
									        Directory.CreateDirectory(text2);
									        State = TaskState.Completed;
									        CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Detailed, "CreateFolderLocalItem", SyncText.StateName(TaskState.Completed), "", text2, "");
									        OnJobCompleted(null);
								        }
								        catch (Exception e2) {
									        CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Detailed, "CreateFolderLocalItem", SyncText.StateName(TaskState.Error), e2.Message, text2, "");
									        State = TaskState.Error;
								        }
								        result = null;
							        }
							        else {
								        try {
    									    CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Detailed, "CopyLocalItem", SyncText.StateName(TaskState.Running), "", item.FullPath, text2);
								            // Overwrites an existing target file, which is what a
								            // copy in the newer-wins direction needs.
								            File.Copy(item.FullPath, text2, true);
									        CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Detailed, "CopyLocalItem", SyncText.StateName(TaskState.Completed), "", item.FullPath, text2);
									        State = TaskState.Completed;
									        State = TaskState.Completed;
									        OnJobCompleted(null);
								        }
								        catch (Exception e3) {
									        CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Detailed, "CopyLocalItem", SyncText.StateName(TaskState.Error), e3.Message, item.FullPath, text2);
									        State = TaskState.Error;
									        result = null;
								        }
								        result = null;
							        }
						        }
						        else {
							        AccountManager targetAccount2 = Kernel.Instance.GetManager(targetRoot as ICloudItem);
							        if (item is LocalFolder) 
							        {
                                        string name2 = item.Name;
								        text2 = text2.Substring(0, text2.LastIndexOf('/'));
								        ICloudFolder folderPath2 = targetAccount2.GetFolder(text2);
								        CreateCloudFolder(targetAccount2, folderPath2, name2);
								        result = null;
							        }
						        	else {
								        // The upload is given the parent folder, found by cutting
								        // the target path at its last '/', in the same way as the
								        // cloud-to-cloud branch.
								        text2 = text2.Substring(0, text2.LastIndexOf('/'));
								        ICloudFolder parentFolder = targetAccount2.GetFolder(text2);
								        FolderLocation source2 = new FolderLocation(text2);
								        FileUploadTask transfer2 = new FileUploadTask(parentFolder, item.FullPath, source2, targetAccount2, null, false, false, false, null);
								        SetCurrentJob(transfer2);
								        GetCurrentJob().ProgressChanged += new FileTaskEventHandler(OnJobProgress);
								        GetCurrentJob().Completed += new FileTaskEventHandler(OnJobCompleted);
								        result = transfer2;
							        }
						        }
						    }
					    }
					    else 
					    {
						    // Inside this else the action can only be DeleteRight, so this picks
						    // rightItem; the same selection code is used for DeleteLeft below.
						    object obj = (syncAction == SyncAction.DeleteLeft) ? leftItem : rightItem;
						    if (obj is ICloudItem) {
							    ICloudItem cloudItem = obj as ICloudItem;
							    AccountManager account = Kernel.Instance.GetManager(cloudItem);
							    // With no account manager for the item, the row is marked
							    // Completed without raising JobChanged.
							    if (account == null) {
								    State = TaskState.Completed;
								    result = null;
							    }
                                else if (cloudItem is ICloudFolder) {
                                    RunItemJobWithRetries(cloudItem as ICloudFolder, account);
                                    result = null;
                                }
                                else {
                                    ItemTransferJob itemJob = new ItemTransferJob(new ICloudItem[]
                                    {
                                        cloudItem
                                    }, account);
                                    SetCurrentJob(itemJob);
                                    GetCurrentJob().ProgressChanged += new FileTaskEventHandler(OnJobProgress);
                                    GetCurrentJob().Completed += new FileTaskEventHandler(OnJobCompleted);
                                    result = itemJob;
                                }
							}
						    else {
							    // An item that is already gone from disk counts as deleted, so the
							    // row completes instead of failing.
							    if (!Directory.Exists((obj as FileSystemItem).FullPath) && !File.Exists((obj as FileSystemItem).FullPath))
							    {
									State = TaskState.Completed;
									OnJobCompleted(null);
									result = null;
								}
								else {
									if ((obj as FileSystemItem).Delete()) {
									    CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Detailed, "DeleteLocalItem", SyncText.StateName(TaskState.Completed), null, (obj as FileSystemItem).FullPath, "");
									    State = TaskState.Completed;
									    OnJobCompleted(null);
								    }
								    else {
									    CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Detailed, "DeleteLocalItem", SyncText.StateName(TaskState.Error), null, (obj as FileSystemItem).FullPath, "");
									    State = TaskState.Error;
								    }
								    result = null;
							    }
						    }
					    }
					    return result;
				    }
				    // Only DeleteLeft reaches here; the steps mirror the DeleteRight branch above:
				    // account lookup, folder retries or job, or local delete.
				    object obj2 = (syncAction == SyncAction.DeleteLeft) ? leftItem : rightItem;
				    if (obj2 is ICloudItem) {
					    ICloudItem cloudItem2 = obj2 as ICloudItem;
					    AccountManager account2 = Kernel.Instance.GetManager(cloudItem2);
					    if (account2 == null) {
						    State = TaskState.Completed;
						    result = null;
						} else if (cloudItem2 is ICloudFolder) {
						    RunItemJobWithRetries(cloudItem2 as ICloudFolder, account2);
						    result = null;
						}
						else {
						    ItemTransferJob itemJob2 = new ItemTransferJob(new ICloudItem[]
						    {
							    cloudItem2
						    }, account2);
						    SetCurrentJob(itemJob2);
						    GetCurrentJob().ProgressChanged += new FileTaskEventHandler(OnJobProgress);
						    GetCurrentJob().Completed += new FileTaskEventHandler(OnJobCompleted);
						    result = itemJob2;
						}
					}
                    else {
					    if (!Directory.Exists((obj2 as FileSystemItem).FullPath) && !File.Exists((obj2 as FileSystemItem).FullPath))
					    {
							State = TaskState.Completed;
							OnJobCompleted(null);
							result = null;
						}
						else 
						{
							if ((obj2 as FileSystemItem).Delete()) {
							    CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Detailed, "DeleteLocalItem", SyncText.StateName(TaskState.Completed), null, (obj2 as FileSystemItem).FullPath, "");
							    State = TaskState.Completed;
							    OnJobCompleted(null);
							}
							else {
							    CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Detailed, "DeleteLocalItem", SyncText.StateName(TaskState.Error), null, (obj2 as FileSystemItem).FullPath, "");
							    State = TaskState.Error;
							}
							result = null;
						}
					}
				    return result;
				}
			}
			catch {
				State = TaskState.Error;
				result = null;
			}
			return result;
		}

        /// <summary>
        /// The task argument is ignored, which lets the inline paths pass null; subscribers get
        /// only this row.
        /// </summary>
        private void OnJobCompleted(CloudTask task)
        {
            if (jobChanged != null)
            {
                jobChanged(this);
            }
        }

        private void OnJobProgress(CloudTask task)
        {
	        // Progress from a cancelled task is ignored, so the displayed text is not refreshed
	        // after cancellation.
	        if (task.State == TaskState.Cancelled)
	        {
	            return;
	        }
	        try {
			    if (propertyChanged != null) {
				    propertyChanged(this, new PropertyChangedEventArgs("StateStr"));
			    }
		    }
		    catch {
		    }
		}
    }
}
