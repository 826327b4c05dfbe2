/*
 * Wraps one cloud account and its provider in a connection that logs in lazily, resolves
 * slash-separated paths to items, and turns user operations into tasks on the shared task list of
 * ConnectionManager. Rename, copy, move, delete, upload and transfer tasks created here get
 * OnTaskFinished attached to Finished. When they end, OnTaskFinished raises the matching item
 * event so views can update. Folder refresh, quota refresh and search run off the calling thread
 * and report back through events. Static helpers pick drop effects and valid drop targets, and
 * turn drag data or clipboard contents into uploads, same-account copies or moves, or
 * cross-account transfers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using CloudClient;
using CloudClient.Model;
using System.Collections.Specialized;
using System.Security.Cryptography;

namespace DORRANEX
{
	/// <summary>
	/// Holds one account and its provider; Connect serializes callers by locking on the instance
	/// itself.
	/// </summary>
	internal class CloudConnection
	{
		private Account account;

		private ICloudProvider provider;

		public ICloudProvider Provider
		{
			get
			{
				return provider;
			}
			private set
			{
				provider = value;
			}
		}

		/// <summary>
		/// Raised when RefreshFolderAsync completes, when CreateFolder finishes, and when forwarded
		/// from upload or transfer folder tasks.
		/// </summary>
		public event FolderRefreshedHandler FolderRefreshed;

		/// <summary>
		/// Also raised for finished transfer tasks; the item passed is the destination folder, not
		/// the uploaded item.
		/// </summary>
		public event ItemOperationHandler UploadCompleted;

		public event ItemOperationHandler ItemRenamed;

		public event ItemOperationHandler ItemDeleted;

		public event ItemOperationHandler ItemMoved;

		public event ItemOperationHandler ItemCopied;

		public event SearchCompletedHandler SearchCompleted;

		public event QuotaRefreshedHandler QuotaRefreshed;

		public Account Account
		{
			get
			{
				return account;
			}
		}

		public CloudConnection(ICloudProvider provider, Account account)
		{
			this.account = account;
			Provider = provider;
		}

		/// <summary>
		/// Connected means the provider has at least one root, so a null provider, null Roots or an
		/// empty Roots list all count as not connected.
		/// </summary>
		public bool IsConnected()
		{
			if (Provider != null && Provider.Roots != null)
			{
				return Provider.Roots.Count > 0;
			}
			return false;
		}

		/// <summary>
		/// A null Roots list marks a provider that is not yet initialized, so only then are login
		/// and Initialize run. Settings are saved after any successful login, even if Initialize
		/// then fails. With a non-null but empty Roots list this returns true while IsConnected
		/// stays false.
		/// </summary>
		public bool Connect()
		{
			Monitor.Enter(this);
			try
			{
				if (Provider.Roots == null)
				{
					bool result = Provider.DoLogin(account);
					if (result)
					{
						result = Provider.Initialize();
						AccountSettings.GetInstance().Save();
					}
					return result;
				}
				return true;
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// The caller's state is carried through untouched and handed back in FolderRefreshed. When
		/// this is started from the UI thread, BackgroundWorker runs the completion handler back on
		/// that thread.
		/// </summary>
		public void RefreshFolderAsync(ICloudFolder folder, object state)
		{
			BackgroundWorker backgroundWorker = new BackgroundWorker();
			backgroundWorker.DoWork += RefreshFolderWorker_DoWork;
			backgroundWorker.RunWorkerCompleted += RefreshFolderWorker_RunWorkerCompleted;
			object[] argument = new object[2] { folder, state };
			backgroundWorker.RunWorkerAsync(argument);
		}

		private void RefreshFolderWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// The argument array is laid out as [folder, caller state], as built in
			// RefreshFolderAsync.
			object[] array = e.Argument as object[];
			ICloudFolder cloudFolder = (ICloudFolder)array[0];
			bool refreshed;
			try
			{
				refreshed = cloudFolder.Refresh();
			}
			catch
			{
				refreshed = false;
			}
			e.Result = new object[3] { cloudFolder, array[1], refreshed };
		}

		private void RefreshFolderWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (FolderRefreshed != null)
			{
				object[] obj = e.Result as object[];
				// The cast of obj[2] relies on DoWork always storing a bool in that slot.
				FolderRefreshed(obj[0] as ICloudFolder, obj[1], (bool)obj[2]);
			}
		}

		public void RefreshQuotaAsync()
		{
			ThreadPool.QueueUserWorkItem(RefreshQuotaCallback);
		}

		/// <summary>
		/// Runs on a thread-pool thread, so QuotaRefreshed handlers are called on that thread. The
		/// event fires only if RefreshQuota did not throw, and any exception, including one from a
		/// handler, is swallowed.
		/// </summary>
		private void RefreshQuotaCallback(object state)
		{
			try
			{
				Provider.RefreshQuota();
				if (QuotaRefreshed != null)
				{
					QuotaRefreshed();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// An empty array queues nothing.
		/// </summary>
		public void DeleteItems(ICloudItem[] items)
		{
			if (items.Length != 0)
			{
				DeleteTask deleteTask = new DeleteTask(items, this);
				deleteTask.Finished += OnTaskFinished;
				ConnectionManager.GetInstance().Tasks.AddTask(deleteTask, null);
			}
		}

		/// <summary>
		/// Runs synchronously on the caller's thread. ItemDeleted is raised only on success, so its
		/// second argument is always true here.
		/// </summary>
		public bool DeleteItem(ICloudItem item)
		{
			bool num = item.Delete();
			if (num && ItemDeleted != null)
			{
				ItemDeleted(item, num, null);
			}
			return num;
		}

		public void RenameItem(ICloudItem item, string newName)
		{
			RenameTask renameTask = new RenameTask(item, newName, this);
			renameTask.Finished += OnTaskFinished;
			ConnectionManager.GetInstance().Tasks.AddTask(renameTask, null);
		}

		public void CopyItem(ICloudItem item, ICloudFolder destination)
		{
			CopyTask copyTask = new CopyTask(item, destination, this);
			copyTask.Finished += OnTaskFinished;
			ConnectionManager.GetInstance().Tasks.AddTask(copyTask, null);
		}

		public void MoveItem(ICloudItem item, ICloudFolder destination)
		{
			MoveTask moveTask = new MoveTask(item, destination, this);
			moveTask.Finished += OnTaskFinished;
			ConnectionManager.GetInstance().Tasks.AddTask(moveTask, null);
		}

		/// <summary>
		/// All paths share one UploadGroup, including paths that are skipped because they exist
		/// neither as a file nor as a directory. Folder tasks also forward their FolderRefreshed
		/// events through this connection.
		/// </summary>
		public void UploadPaths(string[] paths, ICloudFolder destination, bool move, bool replaceExisting)
		{
			UploadGroup uploadGroup = new UploadGroup(destination, new List<string>(paths));
			string[] array = paths;
			foreach (string text in array)
			{
				if (File.Exists(text) || Directory.Exists(text))
				{
					if (!FileUtils.IsDirectory(text))
					{
						UploadFileTask uploadFileTask = new UploadFileTask(destination, text, uploadGroup, this, null, move, replaceExisting);
						uploadFileTask.Finished += OnTaskFinished;
						ConnectionManager.GetInstance().Tasks.AddTask(uploadFileTask, null);
					}
					else
					{
						UploadFolderTask uploadFolderTask = new UploadFolderTask(destination, text, uploadGroup, this, move, replaceExisting);
						uploadFolderTask.Finished += OnTaskFinished;
						uploadFolderTask.FolderRefreshed += OnFolderRefreshed;
						ConnectionManager.GetInstance().Tasks.AddTask(uploadFolderTask, null);
					}
				}
			}
		}

		/// <summary>
		/// Static, and it subscribes no Finished handler, so finished downloads raise none of this
		/// class's events.
		/// </summary>
		public static void DownloadItems(List<ICloudItem> sources, string localPath, bool move)
		{
			DownloadGroup downloadGroup = new DownloadGroup(localPath, sources);
			foreach (ICloudItem item in sources)
			{
				if (item is ICloudFile)
				{
					DownloadFileTask downloadFileTask = new DownloadFileTask(item as ICloudFile, localPath, downloadGroup, null, move);
					ConnectionManager.GetInstance().Tasks.AddTask(downloadFileTask, null);
				}
				else if (item is ICloudFolder)
				{
					DownloadFolderTask downloadFolderTask = new DownloadFolderTask(item as ICloudFolder, localPath, downloadGroup, move);
					ConnectionManager.GetInstance().Tasks.AddTask(downloadFolderTask, null);
				}
			}
		}

		public void TransferItems(List<ICloudItem> sources, ICloudFolder destination, bool move)
		{
			// Only the first source's provider is checked. If its Name is "Mega", a localized
			// message is shown and nothing is queued.
			if (sources[0].CloudProvider.Name == "Mega")
			{
				MessageBox.Show(Localization.GetInstance().GetFormattedString("CLOUDSOURCEERROR", "Mega"), Localization.GetInstance().GetString("TRANSFER"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			TransferGroup transferGroup = new TransferGroup(destination, sources);
			foreach (ICloudItem item in sources)
			{
				if (item is ICloudFile)
				{
					TransferFileTask transferFileTask = new TransferFileTask(item as ICloudFile, destination, transferGroup, this, null, move);
					transferFileTask.Finished += OnTaskFinished;
					ConnectionManager.GetInstance().Tasks.AddTask(transferFileTask, null);
				}
				else if (item is ICloudFolder)
				{
					TransferFolderTask transferFolderTask = new TransferFolderTask(item as ICloudFolder, destination, transferGroup, this, move);
					transferFolderTask.Finished += OnTaskFinished;
					transferFolderTask.FolderRefreshed += OnFolderRefreshed;
					ConnectionManager.GetInstance().Tasks.AddTask(transferFolderTask, null);
				}
			}
		}

		public void SearchAsync(string query)
		{
			ThreadPool.QueueUserWorkItem(SearchCallback, query);
		}

		/// <summary>
		/// Connects first if needed. The list stays null when the connection cannot be made or the
		/// search throws. SearchCompleted is still raised in those cases, on the pool thread, so
		/// handlers must treat null as "no result".
		/// </summary>
		private void SearchCallback(object state)
		{
			List<ICloudItem> list = null;
			try
			{
				if (!IsConnected())
				{
					Connect();
				}
				if (IsConnected())
				{
					string query = (string)state;
					list = Provider.Search(query);
				}
			}
			catch
			{
				list = null;
			}
			if (SearchCompleted != null)
			{
				SearchCompleted(this, list);
			}
		}

		private void OnFolderRefreshed(ICloudFolder folder, object state, bool success)
		{
			if (FolderRefreshed != null)
			{
				FolderRefreshed(folder, state, success);
			}
		}

		/// <summary>
		/// Delete reports every item as deleted with true, whatever the task's State. The other
		/// operations pass whether State is Completed. Copy and move pass an object array of
		/// [destination folder, source folder] as the third argument.
		/// </summary>
		public void OnTaskFinished(CloudTask task)
		{
			if (task.Operation == TaskOperation.Delete)
			{
				if (ItemDeleted == null)
				{
					return;
				}
				List<ICloudItem> list = (task as DeleteTask).GetItems();
				{
					foreach (ICloudItem item in list)
					{
						ItemDeleted(item, true, null);
					}
					return;
				}
			}
			if (task.Operation == TaskOperation.Rename)
			{
				if (ItemRenamed != null)
				{
					ICloudItem renamedItem = (task as RenameTask).GetRenamedItem();
					bool completed = task.State == TaskState.Completed;
					ItemRenamed(renamedItem, completed, null);
				}
				return;
			}
			if (task.Operation == TaskOperation.Copy)
			{
				if (ItemCopied != null)
				{
					ICloudItem copiedItem = (task as CopyTask).GetSourceItem();
					ICloudFolder destinationFolder = (task as CopyTask).GetDestinationFolder();
					ICloudFolder sourceFolder = (task as CopyTask).GetSourceFolder();
					ItemCopied(copiedItem, task.State == TaskState.Completed, new object[] { destinationFolder, sourceFolder });
				}
			}
			else if (task.Operation == TaskOperation.Move)
			{
				if (ItemMoved != null)
				{
					ICloudItem movedItem = (task as MoveTask).GetSourceItem();
					ICloudFolder destinationFolder = (task as MoveTask).GetDestinationFolder();
					ICloudFolder sourceFolder = (task as MoveTask).GetSourceFolder();
					bool completed = task.State == TaskState.Completed;
					ItemMoved(movedItem, completed, new object[] { destinationFolder, sourceFolder });
				}
			}
			else if (task.Operation == TaskOperation.Upload)
			{
				if (UploadCompleted != null)
				{
					// Upload tasks are unpacked as UploadFileTask to get the destination folder.
					ICloudFolder destinationFolder = (task as UploadFileTask).GetDestinationFolder();
					bool completed = task.State == TaskState.Completed;
					UploadCompleted(destinationFolder, completed, null);
				}
			}
			else if (task.Operation == TaskOperation.Transfer && UploadCompleted != null)
			{
				ICloudFolder destinationFolder = (task as TransferFileTask).GetDestinationFolder();
				bool completed = task.State == TaskState.Completed;
				UploadCompleted(destinationFolder, completed, null);
			}
		}

		/// <summary>
		/// Depth-first search that covers only the parts of the tree already loaded: folders whose
		/// SubDirectories is null are not descended or refreshed. Files are matched only against
		/// Files lists and folders only against SubDirectories lists. For example, a file two
		/// levels down is found by the recursive call on its grandparent's subfolder.
		/// </summary>
		public static bool ContainsItem(ICloudItem item, ICloudFolder folder)
		{
			if (item is ICloudFile)
			{
				if (folder.Files != null && folder.Files.Contains(item as ICloudFile))
				{
					return true;
				}
			}
			else if (item is ICloudFolder && folder.SubDirectories != null && folder.SubDirectories.Contains(item as ICloudFolder))
			{
				return true;
			}
			if (folder.SubDirectories == null)
			{
				return false;
			}
			foreach (ICloudFolder subDirectory in folder.SubDirectories)
			{
				if (ContainsItem(item, subDirectory))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The target must be a folder and must not be the item itself. Files can always be
		/// dropped. A folder can be dropped only when the target is not somewhere inside it, so a
		/// folder can never be dropped into its own subtree.
		/// </summary>
		public static bool CanDropOn(ICloudItem item, ICloudItem target)
		{
			if (!(target is ICloudFolder))
			{
				return false;
			}
			if ((object)item == (object)target)
			{
				return false;
			}
			if (item is ICloudFile)
			{
				return true;
			}
			if (item is ICloudFolder && !ContainsItem(target, item as ICloudFolder))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// An empty list is never droppable, and one invalid item rejects the whole drop.
		/// </summary>
		public static bool CanDropOn(List<ICloudItem> items, ICloudItem target)
		{
			if (items.Count == 0)
			{
				return false;
			}
			foreach (ICloudItem item in items)
			{
				if (!CanDropOn(item, target))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Refreshes this folder only when it is unloaded or forceRefresh is set, but always forces
		/// a refresh of every subfolder below it. The loop walks a copy of SubDirectories, so
		/// changes to the live list during recursion do not disturb it. Because of the
		/// short-circuit &amp;&amp;, no further subfolders are loaded once one load fails.
		/// </summary>
		public static bool LoadFolderTree(ICloudFolder folder, bool forceRefresh)
		{
			if (folder.Files == null || folder.SubDirectories == null || forceRefresh)
			{
				if (!folder.Refresh())
				{
					return false;
				}
			}
			bool result = true;
			List<ICloudFolder> list = new List<ICloudFolder>(folder.SubDirectories);
			foreach (ICloudFolder subfolder in list)
			{
				result = result && LoadFolderTree(subfolder, true);
			}
			return result;
		}

		/// <summary>
		/// Splits the path at the first '/'. For example, "docs/a.txt" gives head "docs" and rest
		/// "a.txt", and the method recurses into the subfolder named "docs". On the last segment,
		/// files are searched before subfolders, so a file shadows a folder with the same name. A
		/// folder is refreshed only when its Files list is null.
		/// </summary>
		private ICloudItem FindItem(ICloudFolder folder, string path)
		{
			if (folder.Files == null && !folder.Refresh())
			{
				return null;
			}
			string text = (path.Contains("/") ? path.Substring(0, path.IndexOf('/')) : path);
			string text2 = (path.Contains("/") ? path.Substring(path.IndexOf('/') + 1) : "");
			if (text2.Length == 0)
			{
				lock (folder.Files)
				{
					ICloudFile cloudFile = folder.Files.FirstOrDefault((ICloudFile file) => file.Name == text);
					if (cloudFile != null)
					{
						return cloudFile;
					}
				}
				lock (folder.SubDirectories)
				{
					return folder.SubDirectories.FirstOrDefault((ICloudFolder subfolder) => subfolder.Name == text);
				}
			}
			foreach (ICloudFolder subDirectory in folder.SubDirectories)
			{
				if (subDirectory.Name == text)
				{
					return FindItem(subDirectory, text2);
				}
			}
			return null;
		}

		/// <summary>
		/// The first segment must equal a root's name. "Root" alone returns that root, while
		/// "Root/docs/a.txt" is resolved under it by FindItem. It returns null when connecting
		/// fails or no root matches.
		/// </summary>
		public ICloudItem GetItem(string path)
		{
			bool flag = true;
			if (!IsConnected())
			{
				flag = Connect();
			}
			if (!flag)
			{
				return null;
			}
			string text = (path.Contains("/") ? path.Substring(0, path.IndexOf('/')) : path);
			string text2 = (path.Contains("/") ? path.Substring(path.IndexOf('/') + 1) : "");
			foreach (ICloudFolder root in Provider.Roots)
			{
				if (root.Name == text)
				{
					if (text2.Length == 0)
					{
						return root;
					}
					return FindItem(root, text2);
				}
			}
			return null;
		}

		/// <summary>
		/// Only the last segment is created. Every earlier segment must already exist, so "a/b/new"
		/// creates "new" only if "a/b" is found, and returns null otherwise.
		/// </summary>
		private ICloudFolder FindOrCreateFolder(ICloudFolder folder, string path)
		{
			if (folder.Files == null && !folder.Refresh())
			{
				return null;
			}
			string text = (path.Contains("/") ? path.Substring(0, path.IndexOf('/')) : path);
			string text2 = (path.Contains("/") ? path.Substring(path.IndexOf('/') + 1) : "");
			if (text2.Length == 0)
			{
				ICloudFolder subfolderByName = folder.GetSubfolderByName(text);
				if (subfolderByName != null)
				{
					return subfolderByName;
				}
				// After creating the folder, the new subfolder is looked up again by name in the
				// parent.
				if (CreateFolder(folder, text))
				{
					return folder.GetSubfolderByName(text);
				}
				return null;
			}
			foreach (ICloudFolder subDirectory in folder.SubDirectories)
			{
				if (subDirectory.Name == text)
				{
					return FindOrCreateFolder(subDirectory, text2);
				}
			}
			return null;
		}

		public ICloudFolder GetOrCreateFolder(string path)
		{
			bool flag = true;
			if (!IsConnected())
			{
				flag = Connect();
			}
			if (!flag)
			{
				return null;
			}
			string text = (path.Contains("/") ? path.Substring(0, path.IndexOf('/')) : path);
			string text2 = (path.Contains("/") ? path.Substring(path.IndexOf('/') + 1) : "");
			foreach (ICloudFolder root in Provider.Roots)
			{
				if (root.Name == text)
				{
					if (text2.Length == 0)
					{
						return root;
					}
					return FindOrCreateFolder(root, text2);
				}
			}
			return null;
		}

		/// <summary>
		/// FolderRefreshed is raised on the parent with the creation result. If CreateSubfolder
		/// throws, false is returned and no event is raised.
		/// </summary>
		public bool CreateFolder(ICloudFolder parent, string name)
		{
			try
			{
				bool num = parent.CreateSubfolder(name);
				OnFolderRefreshed(parent, null, num);
				return num;
			}
			catch
			{
				return false;
			}
		}

		public static void HandleDrop(ICloudFolder target, DragEventArgs e, bool replaceExisting)
		{
			// The move flag is taken from the effect chosen during the drag, before a file drop
			// overwrites e.Effect with Copy, so local files may still be uploaded with move set.
			bool move = e.Effect == DragDropEffects.Move;
			if (e.Data.GetDataPresent("cloudfiles"))
			{
				CloudClipboardData clipboardData = (CloudClipboardData)e.Data.GetData("cloudfiles");
				PasteCloudItems(clipboardData, target, move);
				return;
			}
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effect = DragDropEffects.Copy;
				string[] paths = (string[])e.Data.GetData(DataFormats.FileDrop);
				CloudConnection connection = ConnectionManager.GetInstance().GetConnection(target);
				if (connection != null)
				{
					connection.UploadPaths(paths, target, move, replaceExisting);
				}
			}
		}

		/// <summary>
		/// The "Preferred DropEffect" stream holds a four-byte little-endian value. A value of 2
		/// equals DragDropEffects.Move and marks the clipboard contents as cut rather than copied.
		/// </summary>
		public static void PasteFromClipboard(ICloudFolder target, bool replaceExisting)
		{
			DataObject dataObject = Clipboard.GetDataObject() as DataObject;
			MemoryStream memoryStream = dataObject.GetData("Preferred DropEffect") as MemoryStream;
			bool flag = false;
			if (memoryStream != null)
			{
				byte[] array = new byte[4];
				memoryStream.Read(array, 0, 4);
				flag = ((array[0] == 2 && array[1] == 0 && array[2] == 0 && array[3] == 0) ? true : false);
			}
			if (Clipboard.ContainsData("cloudfiles"))
			{
				CloudClipboardData clipboardData = (CloudClipboardData)Clipboard.GetData("cloudfiles");
				if (clipboardData != null)
				{
					PasteCloudItems(clipboardData, target, flag);
				}
				// After a cut, the clipboard is cleared, so a later paste finds nothing to move
				// again.
				if (flag)
				{
					Clipboard.Clear();
				}
			}
			else if (Clipboard.ContainsFileDropList())
			{
				StringCollection fileDropList = dataObject.GetFileDropList();
				string[] paths = new List<string>(fileDropList.Cast<string>()).ToArray();
				CloudConnection connection = ConnectionManager.GetInstance().GetConnection(target);
				connection.UploadPaths(paths, target, flag, replaceExisting);
			}
		}

		/// <summary>
		/// Items from the destination's own connection are copied or moved one task each. Items
		/// that cannot be resolved, or that already sit directly in the destination, are skipped.
		/// Items from other connections are collected and sent in one TransferItems call, so they
		/// share one transfer group. Items whose source connection cannot be found are dropped.
		/// </summary>
		public static void PasteCloudItems(CloudClipboardData clipboardData, ICloudFolder destination, bool move)
		{
			List<ICloudItem> list = new List<ICloudItem>();
			CloudConnection destinationConnection = ConnectionManager.GetInstance().GetConnection(destination);
			foreach (CloudClipboardItem clipboardItem in clipboardData.Items)
			{
				CloudConnection sourceConnection = ConnectionManager.GetInstance().GetConnection(clipboardItem.ProviderName, clipboardItem.AccountName);
				if (sourceConnection == destinationConnection)
				{
					ICloudItem cloudItem = destinationConnection.GetItem(clipboardItem.Path);
					if (cloudItem == null || cloudItem.Parent == destination)
					{
						continue;
					}
					if (!move)
					{
						destinationConnection.CopyItem(cloudItem, destination);
					}
					else
					{
						destinationConnection.MoveItem(cloudItem, destination);
					}
				}
				else
				{
					if (sourceConnection == null)
					{
						continue;
					}
					ICloudItem cloudItem2 = sourceConnection.GetItem(clipboardItem.Path);
					if (cloudItem2 != null)
					{
						list.Add(cloudItem2);
					}
				}
			}
			if (list.Count > 0)
			{
				destinationConnection.TransferItems(list, destination, move);
			}
		}

		/// <summary>
		/// For dragged cloud items, the default is Move within the same provider and Copy across
		/// providers. Holding Ctrl (KeyState bit 8) swaps to the other effect if it is allowed. For
		/// example, a same-provider drag with Ctrl and Copy allowed gives Copy. An invalid target
		/// gives None. Files from disk default to Copy and become Move with Ctrl when allowed. Any
		/// other data gives None.
		/// </summary>
		public static DragDropEffects GetDropEffect(DragEventArgs e, ICloudFolder target)
		{
			DragDropEffects result = DragDropEffects.Copy;
			if (e.Data.GetDataPresent(typeof(List<ICloudItem>)))
			{
				List<ICloudItem> list = e.Data.GetData(typeof(List<ICloudItem>)) as List<ICloudItem>;
				if (list[0].CloudProvider == target.CloudProvider)
				{
					result = DragDropEffects.Move;
				}
				if (CanDropOn(list, target))
				{
					if ((e.KeyState & 8) == 8)
					{
						if (result == DragDropEffects.Copy && (e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
						{
							result = DragDropEffects.Move;
						}
						else if (result == DragDropEffects.Move && (e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
						{
							result = DragDropEffects.Copy;
						}
					}
				}
				else
				{
					result = DragDropEffects.None;
				}
			}
			else if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				if ((e.KeyState & 8) == 8 && (e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
				{
					result = DragDropEffects.Move;
				}
			}
			else
			{
				result = DragDropEffects.None;
			}
			return result;
		}

		/// <summary>
		/// Attaches the same handlers that the creating methods use for upload and transfer tasks.
		/// Download tasks, like those from DownloadItems, and any other task types are queued
		/// without handlers.
		/// </summary>
		internal void QueueTask(CloudTask task)
		{
			if (!(task is DownloadFileTask) && !(task is DownloadFolderTask))
			{
				if (task is UploadFileTask)
				{
					task.Finished += OnTaskFinished;
				}
				else if (task is UploadFolderTask)
				{
					task.Finished += OnTaskFinished;
					((UploadFolderTask)task).FolderRefreshed += OnFolderRefreshed;
				}
				else if (task is TransferFileTask)
				{
					task.Finished += OnTaskFinished;
				}
				else if (task is TransferFolderTask)
				{
					task.Finished += OnTaskFinished;
					((TransferFolderTask)task).FolderRefreshed += OnFolderRefreshed;
				}
			}
			ConnectionManager.GetInstance().Tasks.AddTask(task, null);
		}
	}
}
