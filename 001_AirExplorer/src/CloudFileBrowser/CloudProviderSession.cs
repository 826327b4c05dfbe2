/*
 * Wraps one cloud provider and the account it logs into, exposing folder, search, quota, transfer
 * and clipboard or drag-and-drop operations to the file browser. Most mutating operations build
 * task objects, subscribe OnTaskCompleted to their upo4zOK5s9 event and hand them to
 * AppServices.taLkZVMeVk().Tasks.eeHQtQSZJK. OnTaskCompleted later turns each finished task into
 * one of the item events. Path lookups first connect through EnsureConnected when no roots are
 * loaded, then walk '/'-separated segments from a root folder. The instance lock is shared by
 * EnsureConnected and TrackBytesWritten.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CloudClient.Export;
using CloudClient.Model;
using System.ComponentModel;
using System.Linq;

namespace CloudFileBrowser
{
	internal class CloudProviderSession
	{
		public ICloudProvider Provider
		{
			get
			{
				var result = provider;
				return result;
			}
			private set
			{
				provider = value;
			}
		}

		/// <summary>
		/// Raised from the BackgroundWorker completion of RefreshFolderAsync, from overwrite-upload
		/// and folder-transfer tasks, and from CreateFolder on success (with a null state).
		/// </summary>
		public event EventHandlers.FolderRefreshedHandler FolderRefreshed;

		public event ItemEventHandler TransferCompleted;

		public event ItemEventHandler ItemUpdated;

		/// <summary>
		/// Raised by DeleteItem on success and once per item when a delete task completes.
		/// </summary>
		public event ItemEventHandler ItemDeleted;

		public event ItemEventHandler ItemMoved;

		public event ItemEventHandler ItemRelocated;

		public event SearchCompletedHandler SearchCompleted;

		public event QuotaRefreshedHandler QuotaRefreshed;

		public Account Account
		{
			get
			{
				var result = account;
				return result;
			}
		}

		public CloudProviderSession(ICloudProvider cloudProvider, Account cloudAccount)
		{
			account = cloudAccount;
			Provider = cloudProvider;
		}

		/// <summary>
		/// Unlike EnsureConnected, this tolerates a null Provider and never tries to log in.
		/// </summary>
		public bool HasRoots()
		{
			return Provider != null && Provider.Roots != null && Provider.Roots.Count > 0;
		}

		/// <summary>
		/// Returns immediately once roots exist. Otherwise it logs in, initializes the provider and
		/// logs the outcome. The lock on this keeps concurrent callers, such as a search worker and
		/// a path lookup, from logging in at the same time.
		/// </summary>
		public bool EnsureConnected()
		{
			lock (this)
			{
				if (Provider.Roots != null && Provider.Roots.Count > 0)
				{
					return true;
				}
				var flag = Provider.DoLogin(account);
				if (flag)
				{
					flag = Provider.Initialize();
					// Runs after a successful login even when Initialize returned false.
					SettingsManager.DHynx2gLli().fTH1pt3mM0();
				}
				if (flag)
				{
					Log.Instance.DoLog(Log.LogImportance.Normal, "Connected successfully to " + Provider.Name + " " + account.Name + " id:" + account.Id);
				}
				else
				{
					var text = "Error connecting to " + Provider.Name;
					if (!string.IsNullOrEmpty(Provider.LastError))
					{
						text = text + " : " + Provider.LastError;
					}
					Log.Instance.DoLog(Log.LogImportance.Normal, text);
				}
				return flag;
			}
		}

		/// <summary>
		/// The folder and caller state travel in an object[] so the completion handler can hand
		/// both back through FolderRefreshed. In a WinForms app, RunWorkerCompleted runs on the
		/// thread that started the worker when that thread has a synchronization context.
		/// </summary>
		public void RefreshFolderAsync(ICloudFolder folder, object state)
		{
			var backgroundWorker = new BackgroundWorker();
			backgroundWorker.DoWork += RefreshFolderWorker_DoWork;
			backgroundWorker.RunWorkerCompleted += RefreshFolderWorker_Completed;
			var arguments = new[]
			{
				folder,
				state
			};
			backgroundWorker.RunWorkerAsync(arguments);
		}

		private void RefreshFolderWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			var array = e.Argument as object[];
			var cloudFolder = (ICloudFolder)array[0];
			// Runs on the worker thread; the folder's FullRefresh result becomes the success flag
			// at index 2 of the result array.
			bool flag = cloudFolder.FullRefresh();
			e.Result = new[]
			{
				cloudFolder,
				array[1],
				flag
			};
		}

		private void RefreshFolderWorker_Completed(object sender, RunWorkerCompletedEventArgs e)
		{
			(sender as BackgroundWorker).Dispose();
			if (FolderRefreshed != null)
			{
				var array = e.Result as object[];
				FolderRefreshed((array[0] as ICloudFolder), array[1], (bool)array[2]);
			}
		}

		/// <summary>
		/// Fire-and-forget: QuotaRefreshed is raised on a thread-pool thread, not the UI thread.
		/// </summary>
		public void RefreshQuotaAsync()
		{
			ThreadPool.QueueUserWorkItem(RefreshQuotaWorker);
		}

		private void RefreshQuotaWorker(object state)
		{
			try
			{
				// Any exception from the refresh or from a QuotaRefreshed handler is swallowed, so
				// callers get no event at all on failure.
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
		/// An empty array creates no task; a non-empty one becomes a single DeleteItemsTask
		/// covering all the items.
		/// </summary>
		public void DeleteItems(ICloudItem[] items)
		{
			if (items.Length == 0)
			{
				return;
			}
			var task = new DeleteItemsTask(items, this);
			task.upo4zOK5s9 += OnTaskCompleted;
			AppServices.taLkZVMeVk().Tasks.eeHQtQSZJK(task, null);
		}

		/// <summary>
		/// Synchronous counterpart of DeleteItems; ItemDeleted is raised only when the delete
		/// succeeded.
		/// </summary>
		public bool DeleteItem(ICloudItem item)
		{
			bool result = item.Delete();
			if (result && ItemDeleted != null)
			{
				ItemDeleted(item, result, null);
			}
			return result;
		}

		public void RenameItem(ICloudItem item, string newName)
		{
			var task = new RenameTask(item, newName, this);
			task.upo4zOK5s9 += OnTaskCompleted;
			AppServices.taLkZVMeVk().Tasks.eeHQtQSZJK(task, null);
		}

		public void CopyItem(ICloudItem item, ICloudFolder destination)
		{
			var task = new CopyTask(item, destination, this);
			task.upo4zOK5s9 += OnTaskCompleted;
			AppServices.taLkZVMeVk().Tasks.eeHQtQSZJK(task, null);
		}

		public void MoveItem(ICloudItem item, ICloudFolder destination)
		{
			var task = new MoveTask(item, destination, this);
			task.upo4zOK5s9 += OnTaskCompleted;
			AppServices.taLkZVMeVk().Tasks.eeHQtQSZJK(task, null);
		}

		/// <summary>
		/// All paths share one UploadBatch, so the upload tasks belong to a single batch with one
		/// conflict mode. Paths that exist neither as file nor as directory are skipped without
		/// logging.
		/// </summary>
		public void UploadFiles(string[] paths, ICloudFolder destination, bool move, bool firstUploadFlag, bool secondUploadFlag, ConflictMode conflictMode = default(ConflictMode))
		{
			try
			{
				var fileXferInfo = new UploadBatch(destination, new List<string>(paths), conflictMode);
				string[] array2;
				array2 = paths;
				foreach (var text in array2)
				{
					if (File.Exists(text) || Directory.Exists(text))
					{
						// AppInfo.ILiK6ZprIk decides between a plain UploadFileTask and an
						// OverwriteUploadTask; only the latter also forwards its BG38YjYfJ2 event
						// to FolderRefreshed.
						if (!AppInfo.ILiK6ZprIk(text))
						{
							var uploadTask = new UploadFileTask(destination, text, fileXferInfo, this, null, move, firstUploadFlag, secondUploadFlag, null);
							uploadTask.upo4zOK5s9 += OnTaskCompleted;
							AppServices.taLkZVMeVk().Tasks.eeHQtQSZJK(uploadTask, null);
						}
						else
						{
							var overwriteTask = new OverwriteUploadTask(destination, text, fileXferInfo, this, move, firstUploadFlag, secondUploadFlag);
							overwriteTask.upo4zOK5s9 += OnTaskCompleted;
							overwriteTask.BG38YjYfJ2 += OnFolderRefreshed;
							AppServices.taLkZVMeVk().Tasks.eeHQtQSZJK(overwriteTask, null);
						}
					}
				}
			}
			catch (FileNotFoundException ex)
			{
				// A FileNotFoundException ends the loop; tasks already handed over for earlier
				// paths stay in place.
				Log.Instance.DoLog(Log.LogImportance.Normal, ex.Message + " " + ex.FileName);
			}
		}

		/// <summary>
		/// Static, so the download tasks are not wired to any session's OnTaskCompleted and raise
		/// no session events. Items that are neither ICloudFile nor ICloudFolder are skipped.
		/// </summary>
		public static void QueueCopyItems(List<ICloudItem> sources, string destinationPath, bool move, ConflictMode conflictMode = default(ConflictMode))
		{
			var xferDestQueue = new ItemTransferBatch(destinationPath, sources, conflictMode);
			foreach (var cloudItem in sources)
			{
				if (cloudItem is ICloudFile)
				{
					var fileTask = new DownloadFileTask(
						cloudItem as ICloudFile, destinationPath, xferDestQueue, null, move);
					AppServices.taLkZVMeVk().Tasks.eeHQtQSZJK(fileTask, null);
				}
				else if (cloudItem is ICloudFolder)
				{
					var folderTask = new DownloadFolderTask(
						cloudItem as ICloudFolder, destinationPath, xferDestQueue, move);
					AppServices.taLkZVMeVk().Tasks.eeHQtQSZJK(folderTask, null);
				}
			}
		}

		/// <summary>
		/// Despite the name, the move flag decides between copying and moving. All items share one
		/// FolderTransferBatch, and folder tasks also forward n3U8lgEiD3 to FolderRefreshed.
		/// </summary>
		public void MoveItems(List<ICloudItem> sources, ICloudFolder destination, bool move, ConflictMode conflictMode = default(ConflictMode))
		{
			var xferDestQueue = new FolderTransferBatch(destination, sources, conflictMode);
			foreach (var cloudItem in sources)
			{
				if (cloudItem is ICloudFile)
				{
					var fileTask = new FileTransferTask(
						cloudItem as ICloudFile, destination, xferDestQueue, this, null, move, null);
					fileTask.upo4zOK5s9 += OnTaskCompleted;
					AppServices.taLkZVMeVk().Tasks.eeHQtQSZJK(fileTask, null);
				}
				else if (cloudItem is ICloudFolder)
				{
					var folderTask = new FolderTransferTask(
						cloudItem as ICloudFolder, destination, xferDestQueue, this, move);
					folderTask.upo4zOK5s9 += OnTaskCompleted;
					folderTask.n3U8lgEiD3 += OnFolderRefreshed;
					AppServices.taLkZVMeVk().Tasks.eeHQtQSZJK(folderTask, null);
				}
			}
		}

		/// <summary>
		/// searchPending stays true until the worker has finished any connection attempt, which is
		/// the window in which CancelSearch handles cancellation locally.
		/// </summary>
		public void SearchAsync(string query)
		{
			searchPending = true;
			searchCancelled = false;
			ThreadPool.QueueUserWorkItem(SearchWorker, query);
		}

		private void SearchWorker(object query)
		{
			// A cancel that arrives before the worker starts suppresses both the connection
			// attempt and the SearchCompleted event, because CancelSearch has already raised it.
			if (searchCancelled)
			{
				return;
			}
			if (!HasRoots())
			{
				EnsureConnected();
			}
			searchPending = false;
			if (!searchCancelled)
			{
				List<ICloudItem> searchResult = null;
				if (HasRoots())
				{
					var text = (string)query;
					searchResult = Provider.Search(text);
				}
				// If the provider still has no roots after connecting, handlers receive a null
				// list rather than an empty one.
				if (SearchCompleted != null)
				{
					SearchCompleted(this, searchResult);
				}
			}
		}

		/// <summary>
		/// While the worker is still connecting, cancelling raises SearchCompleted with an empty
		/// list at once and the worker stays silent. Once the provider search has begun, the
		/// request goes to Provider.CancelSearch instead.
		/// </summary>
		public void CancelSearch()
		{
			if (searchPending)
			{
				searchCancelled = true;
				if (SearchCompleted != null)
				{
					SearchCompleted(this, new List<ICloudItem>());
				}
			}
			else
			{
				Provider.CancelSearch();
			}
		}

		/// <summary>
		/// Adapter so task events and CreateFolder can reuse the public FolderRefreshed event.
		/// </summary>
		private void OnFolderRefreshed(ICloudFolder folder, object state, bool success)
		{
			if (FolderRefreshed != null)
			{
				FolderRefreshed(folder, state, success);
			}
		}

		/// <summary>
		/// Dispatches on task.Operation to one event per kind. Success is State == Completed,
		/// except for deletes, which always report true. Copy and move pass {source folder, target
		/// folder} as the extra argument; upload and transfer pass {Source, State}.
		/// </summary>
		public void OnTaskCompleted(TaskEventArgs task)
		{
			if (task.Operation == TaskOperation.Delete)
			{
				if (ItemDeleted != null)
				{
					foreach (var cloudItem in (task as DeleteItemsTask).Hl5mYvx368())
					{
						ItemDeleted(cloudItem, true, null);
					}
				}
			}
			else if (task.Operation == TaskOperation.Rename)
			{
				if (ItemUpdated != null)
				{
					var cloudItem = (task as RenameTask).YhtQG7laCQ();
					var succeeded = task.State == TaskState.Completed;
					ItemUpdated(cloudItem, succeeded, null);
				}
			}
			else if (task.Operation == TaskOperation.Copy)
			{
				if (ItemRelocated != null)
				{
					var cloudItem = (task as CopyTask).oB6mNqaEK5();
					var sourceFolder = (task as CopyTask).RbAm2prDJm();
					var targetFolder = (task as CopyTask).Eotmr9TOac();
					var succeeded = task.State == TaskState.Completed;
					ItemRelocated(cloudItem, succeeded, new object[]
					{
						sourceFolder,
						targetFolder
					});
				}
			}
			else if (task.Operation == TaskOperation.Move)
			{
				if (ItemMoved != null)
				{
					var cloudItem = (task as MoveTask).NJ1QTiwgmk();
					var sourceFolder = (task as MoveTask).FZLQ3Lxyej();
					var targetFolder = (task as MoveTask).M7eQNe5kNu();
					var succeeded = task.State == TaskState.Completed;
					ItemMoved(cloudItem, succeeded, new object[]
					{
						sourceFolder,
						targetFolder
					});
				}
			}
			else if (task.Operation == TaskOperation.Upload)
			{
				if (TransferCompleted != null)
				{
					var targetFolder = (task as UploadFileTask).TDx8mMTjPn();
					var succeeded = task.State == TaskState.Completed;
					TransferCompleted(targetFolder, succeeded, new object[]
					{
						(task as UploadFileTask).Source,
						(task as UploadFileTask).State
					});
				}
			}
			else if (task.Operation == TaskOperation.Transfer && TransferCompleted != null)
			{
				var targetFolder = (task as FileTransferTask).AvH7ypX0SB();
				var succeeded = task.State == TaskState.Completed;
				TransferCompleted(targetFolder, succeeded, new object[]
				{
					(task as FileTransferTask).Source,
					(task as FileTransferTask).State
				});
			}
		}

		/// <summary>
		/// Tests direct membership in Files or SubDirectories by Contains, then recurses
		/// depth-first into every subfolder. A null SubDirectories ends that branch with false.
		/// </summary>
		public static bool ContainsItemRecursive(ICloudItem item, ICloudFolder folder)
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
			if (folder.SubDirectories.Any(subfolder => ContainsItemRecursive(item, subfolder)))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only folders can be targets, and an item cannot be dropped on itself. A folder may be
		/// dropped only if the target is not somewhere beneath it. For example, dragging A onto
		/// A/B/C fails because C is found recursively inside A.
		/// </summary>
		public static bool CanDropItem(ICloudItem item, ICloudItem target)
		{
			var targetFolder = target as ICloudFolder;
			if (targetFolder == null)
			{
				return false;
			}
			if (item == target)
			{
				return false;
			}
			if (item is ICloudFile)
			{
				return true;
			}
			if (item is ICloudFolder && !ContainsItemRecursive(targetFolder, item as ICloudFolder))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// An empty selection is rejected. Otherwise every item must pass CanDropItem for the same
		/// target.
		/// </summary>
		public static bool CanDropAll(List<ICloudItem> sources, ICloudItem target)
		{
			if (sources.Count == 0)
			{
				return false;
			}
			if (sources.Any(item => !CanDropItem(item, target)))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Refreshes the folder when it needs it or when force is set, then recurses over a copy of
		/// SubDirectories so the list can change during nested refreshes. Because of the &amp;&amp;
		/// short-circuit, after the first failing subtree the remaining siblings are not refreshed.
		/// </summary>
		public static bool RefreshTree(ICloudFolder folder, bool force)
		{
			if ((folder.RefreshNeeded() || force) && !folder.Refresh())
			{
				return false;
			}
			var flag = true;
			foreach (var cloudFolder in new List<ICloudFolder>(folder.SubDirectories))
			{
				flag = (flag && RefreshTree(cloudFolder, force));
			}
			return flag;
		}

		/// <summary>
		/// Resolves a relative path one segment at a time. For "docs/a.txt", leftPart is "docs" and
		/// rightPart is "a.txt", so the call recurses into subfolder docs with "a.txt". A folder
		/// whose Files is null is refreshed first, and a failed refresh returns null.
		/// </summary>
		private ICloudItem FindItemInFolder(ICloudFolder folder, string path)
		{
			if (folder.Files == null && !folder.Refresh())
			{
				return null;
			}
			var leftPart = path.Contains('/') ? path.Substring(0, path.IndexOf('/')) : path;
			var rightPart = path.Contains('/') ? path.Substring(path.IndexOf('/') + 1) : "";
			// On the last segment, files are searched before subfolders, so a file wins over a
			// folder with the same name.
			if (rightPart.Length == 0)
			{
				lock (folder.Files)
				{
					var cloudItem = folder.Files.FirstOrDefault(file => file.Name == leftPart);
					if (cloudItem != null)
					{
						return cloudItem;
					}
				}
				lock (folder.SubDirectories)
				{
					return folder.SubDirectories.FirstOrDefault(subfolder => subfolder.Name == leftPart);
				}
			}
			// Intermediate segments match subfolders only; the first folder with a matching name
			// is followed even if the rest of the path fails there.
			foreach (var cloudFolder in folder.SubDirectories)
			{
				if (cloudFolder.Name == leftPart)
				{
					return FindItemInFolder(cloudFolder, rightPart);
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null both when nothing matches and when the path names a file.
		/// </summary>
		public ICloudFolder FindFolder(string path)
		{
			var cloudItem = FindItem(path);
			if (cloudItem is ICloudFolder)
			{
				return cloudItem as ICloudFolder;
			}
			return null;
		}

		/// <summary>
		/// The first segment must equal a root folder's name. For example, "Root/x/y" picks the
		/// root named Root and hands "x/y" to FindItemInFolder, while "Root" alone returns the root
		/// itself. It returns null when connecting fails.
		/// </summary>
		public ICloudItem FindItem(string path)
		{
			var flag = true;
			if (!HasRoots())
			{
				flag = EnsureConnected();
			}
			if (!flag)
			{
				return null;
			}
			var leftPart = path.Contains('/') ? path.Substring(0, path.IndexOf('/')) : path;
			var rightPart = path.Contains('/') ? path.Substring(path.IndexOf('/') + 1) : "";
			foreach (var cloudFolder in Provider.Roots)
			{
				if (cloudFolder.Name == leftPart)
				{
					if (rightPart.Length == 0)
					{
						return cloudFolder;
					}
					return FindItemInFolder(cloudFolder, rightPart);
				}
			}
			return null;
		}

		/// <summary>
		/// Walks the path like FindItemInFolder but creates each missing folder through
		/// CreateFolder, then looks it up again by name. When creation fails, the parent is
		/// refreshed so its listing reflects the server, and null is returned.
		/// </summary>
		private ICloudFolder ResolveSubfolder(ICloudFolder folder, string path)
		{
			if (folder.Files == null && !folder.Refresh())
			{
				return null;
			}
			var leftPart = path.Contains('/') ? path.Substring(0, path.IndexOf('/')) : path;
			var rightPart = path.Contains('/') ? path.Substring(path.IndexOf('/') + 1) : "";
			ICloudFolder cloudFolder;
			if (rightPart.Length == 0)
			{
				cloudFolder = folder.GetSubfolderByName(leftPart);
				if (cloudFolder != null)
				{
					return cloudFolder;
				}
				// CreateFolder's CloudResult is used directly as the condition here.
				if (CreateFolder(folder, leftPart))
				{
					return folder.GetSubfolderByName(leftPart);
				}
				folder.Refresh();
				return null;
			}
			var cloudFolder2 = folder.GetSubfolderByName(leftPart);
			if (cloudFolder2 == null)
			{
				if (CreateFolder(folder, leftPart))
				{
					cloudFolder2 = folder.GetSubfolderByName(leftPart);
				}
				else
				{
					folder.Refresh();
				}
			}
			if (cloudFolder2 != null)
			{
				return ResolveSubfolder(cloudFolder2, rightPart);
			}
			return null;
		}

		/// <summary>
		/// Same root matching as FindItem, but the rest of the path is created as needed instead of
		/// only being looked up.
		/// </summary>
		public ICloudFolder ResolveFolder(string path)
		{
			var flag = true;
			if (!HasRoots())
			{
				flag = EnsureConnected();
			}
			if (!flag)
			{
				return null;
			}
			var leftPart = path.Contains('/') ? path.Substring(0, path.IndexOf('/')) : path;
			var rightPart = path.Contains('/') ? path.Substring(path.IndexOf('/') + 1) : "";
			foreach (var cloudFolder in Provider.Roots)
			{
				if (cloudFolder.Name == leftPart)
				{
					if (rightPart.Length == 0)
					{
						return cloudFolder;
					}
					return ResolveSubfolder(cloudFolder, rightPart);
				}
			}
			return null;
		}

		/// <summary>
		/// Logs the start at Detailed level and the result at Normal level. On success it raises
		/// FolderRefreshed for the parent with a null state. Any exception yields a
		/// CloudResultError built from null instead of propagating.
		/// </summary>
		public CloudResult CreateFolder(ICloudFolder parent, string folderName)
		{
			try
			{
				Log.Instance.DoLog(Log.LogImportance.Detailed,
					"CreateFolder",
					AppInfo.AKsKo7lCoV(TaskState.Started),
					null,
					parent.FullPath,
					folderName);
				var cloudResult = parent.CreateSubfolder(folderName);
				if (cloudResult)
				{
					OnFolderRefreshed(parent, null, cloudResult);
				}
				Log.Instance.DoLog(Log.LogImportance.Normal,
					"CreateFolder",
					AppInfo.AKsKo7lCoV(cloudResult
						? TaskState.Completed
						: TaskState.Failed),
					cloudResult.ResultInfo,
					parent.FullPath,
					folderName);
				return cloudResult;
			}
			catch
			{
				return new CloudResultError(null);
			}
		}

		/// <summary>
		/// The move flag is taken from the incoming effect before e.Effect is overwritten with
		/// Copy, so a file-drop upload still honours a Move effect. Internal "cloudfiles" data
		/// takes priority over a shell file drop.
		/// </summary>
		public static void HandleDragDrop(ICloudFolder destination, DragEventArgs e, bool firstUploadFlag, bool secondUploadFlag)
		{
			var move = e.Effect == DragDropEffects.Move;
			if (e.Data.GetDataPresent("cloudfiles"))
			{
				PasteCloudFiles((ClipboardFileData)e.Data.GetData("cloudfiles"), destination, move);
				return;
			}
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effect = DragDropEffects.Copy;
				var array = (string[])e.Data.GetData(DataFormats.FileDrop);
				// A null session for the destination means the drop is ignored.
				var session = AppServices.taLkZVMeVk().ihyk7nsD3l(destination);
				if (session != null)
				{
					session.UploadFiles(array, destination, move, firstUploadFlag, secondUploadFlag, default(ConflictMode));
				}
			}
		}

		/// <summary>
		/// Returns false only when an entry from the destination's own session fails to resolve,
		/// already sits in the destination, or cannot be dropped there. Entries from other sessions
		/// are not checked, and an exception falls through to true.
		/// </summary>
		public static bool CanPasteFromClipboard(ICloudFolder destination)
		{
			try
			{
				if (Clipboard.ContainsData("cloudfiles"))
				{
					var clipboardData = (ClipboardFileData)Clipboard.GetData("cloudfiles");
					if (clipboardData != null)
					{
						var session = AppServices.taLkZVMeVk().ihyk7nsD3l(destination);
						foreach (var entry in clipboardData.Qp8n6fAJhl)
						{
							if (AppServices.taLkZVMeVk().FfCk4fc9Cy(
								    entry.iapnvD5jkM,
								    entry.VIwn2hfaRb,
								    entry.liUnr6Y9Bv) == session)
							{
								var cloudItem = session.FindItem(entry.Xj7nePM6lB);
								if (cloudItem == null || cloudItem.Parent == destination || !CanDropItem(cloudItem, destination))
								{
									return false;
								}
							}
						}
					}
				}
			}
			catch
			{
			}
			return true;
		}

		public static void PasteFromClipboard(ICloudFolder destination, bool firstUploadFlag, bool secondUploadFlag)
		{
			var dataObject = Clipboard.GetDataObject() as DataObject;
			// "Preferred DropEffect" holds a little-endian 32-bit DragDropEffects value; bytes
			// 2,0,0,0 equal DragDropEffects.Move, meaning the files were cut rather than copied.
			var obj = dataObject.GetData("Preferred DropEffect") as MemoryStream;
			var flag = false;
			if (obj != null)
			{
				var array = new byte[4];
				obj.Read(array, 0, 4);
				flag = (array[0] == 2 && array[1] == 0 && array[2] == 0 && array[3] == 0);
			}
			if (Clipboard.ContainsData("cloudfiles"))
			{
				var clipboardData = (ClipboardFileData)Clipboard.GetData("cloudfiles");
				if (clipboardData != null)
				{
					PasteCloudFiles(clipboardData, destination, flag);
				}
				// After a cut-and-paste of cloud items the clipboard is cleared, so the same items
				// cannot be moved twice.
				if (flag)
				{
					Clipboard.Clear();
					return;
				}
			}
			else if (Clipboard.ContainsFileDropList())
			{
				var array2 = new List<string>(dataObject.GetFileDropList().Cast<string>()).ToArray();
				AppServices.taLkZVMeVk().ihyk7nsD3l(destination).UploadFiles(array2, destination, flag, firstUploadFlag, secondUploadFlag);
			}
		}

		/// <summary>
		/// Entries from the destination's own session are copied or moved one by one with CopyItem
		/// or MoveItem, after the same checks as CanPasteFromClipboard. Entries from other sessions
		/// are collected and transferred together through MoveItems, with move deciding copy versus
		/// move.
		/// </summary>
		public static void PasteCloudFiles(ClipboardFileData clipboardData, ICloudFolder destination, bool move)
		{
			var list = new List<ICloudItem>();
			var servicePasteFileSystemToProvider =
				AppServices.taLkZVMeVk().ihyk7nsD3l(destination);
			foreach (var entry in clipboardData.Qp8n6fAJhl)
			{
				var sourceSession =
					AppServices.taLkZVMeVk().FfCk4fc9Cy(entry.iapnvD5jkM,
						entry.VIwn2hfaRb,
						entry.liUnr6Y9Bv);
				if (sourceSession == servicePasteFileSystemToProvider)
				{
					var cloudItem = servicePasteFileSystemToProvider.FindItem(entry.Xj7nePM6lB);
					if (cloudItem != null && cloudItem.Parent != destination && CanDropItem(cloudItem, destination))
					{
						if (!move)
						{
							servicePasteFileSystemToProvider.CopyItem(cloudItem, destination);
						}
						else
						{
							servicePasteFileSystemToProvider.MoveItem(cloudItem, destination);
						}
					}
				}
				else if (sourceSession != null)
				{
					var cloudItem = sourceSession.FindItem(entry.Xj7nePM6lB);
					if (cloudItem != null)
					{
						list.Add(cloudItem);
					}
				}
			}
			if (list.Count > 0)
			{
				servicePasteFileSystemToProvider.MoveItems(list, destination, move);
			}
		}

		/// <summary>
		/// Defaults to Copy, or to Move when the first dragged item shares the destination's
		/// provider. With all items droppable, Ctrl (KeyState bit 8) swaps between Copy and Move if
		/// the source allows it; otherwise the result is None. Shell file drops are Copy unless
		/// Ctrl is held and Move is allowed.
		/// </summary>
		public static DragDropEffects GetDragEffect(DragEventArgs e, ICloudFolder destination)
		{
			var dragDropEffects = DragDropEffects.Copy;
			if (e.Data.GetDataPresent(typeof (List<ICloudItem>)))
			{
				var list = e.Data.GetData(typeof (List<ICloudItem>)) as List<ICloudItem>;
				if (list[0].CloudProvider == destination.CloudProvider)
				{
					dragDropEffects = DragDropEffects.Move;
				}
				if (CanDropAll(list, destination))
				{
					if ((e.KeyState & 8) == 8)
					{
						if (dragDropEffects == DragDropEffects.Copy &&
						    (e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
						{
							dragDropEffects = DragDropEffects.Move;
						}
						else if (dragDropEffects == DragDropEffects.Move &&
						         (e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
						{
							dragDropEffects = DragDropEffects.Copy;
						}
					}
				}
				else
				{
					dragDropEffects = DragDropEffects.None;
				}
			}
			else if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				if ((e.KeyState & 8) == 8 && (e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
				{
					dragDropEffects = DragDropEffects.Move;
				}
			}
			else
			{
				dragDropEffects = DragDropEffects.None;
			}
			return dragDropEffects;
		}

		/// <summary>
		/// Re-wires completion handlers the same way UploadFiles and MoveItems do, then hands the
		/// task over. Download tasks and any other task types are passed on without subscriptions.
		/// </summary>
		internal void RegisterTask(TaskEventArgs task)
		{
			if (!(task is DownloadFileTask) && !(task is DownloadFolderTask))
			{
				if (task is UploadFileTask)
				{
					task.upo4zOK5s9 += OnTaskCompleted;
				}
				else if (task is OverwriteUploadTask overwriteTask)
				{
					task.upo4zOK5s9 += OnTaskCompleted;
					overwriteTask.BG38YjYfJ2 += OnFolderRefreshed;
				}
				else if (task is FileTransferTask)
				{
					task.upo4zOK5s9 += OnTaskCompleted;
				}
				else if (task is FolderTransferTask folderTask)
				{
					task.upo4zOK5s9 += OnTaskCompleted;
					folderTask.n3U8lgEiD3 += OnFolderRefreshed;
				}
			}
			AppServices.taLkZVMeVk().Tasks.eeHQtQSZJK(task, null);
		}

		/// <summary>
		/// Local-to-local always uses SHA1. Otherwise it picks the first hash from the source's
		/// list that the target also supports. For example, source [MD5, SHA1] and target [SHA1]
		/// give SHA1. An unknown item type contributes an empty list, which makes the result null.
		/// </summary>
		internal static HashEnum? GetCommonHash(IFileSystemItem source, IFileSystemItem target)
		{
			if (source is LocalFileSystemItem && target is LocalFileSystemItem)
			{
				return HashEnum.SHA1;
			}
			List<HashEnum> list;
			if (target is ICloudItem)
			{
				list = (target as ICloudItem).CloudProvider.SupportedHashes;
			}
			else if (target is LocalFileSystemItem)
			{
				list = Hash.AllTypes();
			}
			else
			{
				list = new List<HashEnum>();
			}
			List<HashEnum> list2;
			if (source is ICloudItem)
			{
				list2 = (source as ICloudItem).CloudProvider.SupportedHashes;
			}
			else if (source is LocalFileSystemItem)
			{
				list2 = Hash.AllTypes();
			}
			else
			{
				list2 = new List<HashEnum>();
			}
			var list3 = list2.Intersect(list).ToList();
			if (list3.Count > 0)
			{
				return list3[0];
			}
			return null;
		}

		/// <summary>
		/// Counts written bytes and refreshes the quota at a threshold: 10,485,760 bytes, or
		/// 104,857,600 when more than 1,073,741,824 are available. It also refreshes earlier once
		/// the bytes exceed two thirds of the available space. With 3,000,000 available, a total of
		/// 2,100,000 already triggers because 900,000 is less than 1,000,000.
		/// </summary>
		public void TrackBytesWritten(long bytes)
		{
			try
			{
				// When this configuration flag is set, no bytes are counted at all.
				if (AppConfiguration.zA4sVJe5VU().hlGsZGi5Yy)
				{
					return;
				}
				lock (this)
				{
					bytesSinceQuotaRefresh += bytes;
					var available = Provider.Available;
					var num = 10485760L;
					if (available > 1073741824L)
					{
						num = 104857600L;
					}
					// A non-positive Available never triggers a refresh; the counter is reset
					// before queuing so concurrent writers do not queue duplicate refreshes.
					if (available > 0L && (available - bytesSinceQuotaRefresh < available / 3L || bytesSinceQuotaRefresh > num))
					{
						bytesSinceQuotaRefresh = 0L;
						RefreshQuotaAsync();
					}
				}
			}
			catch
			{
			}
		}

		private ICloudProvider provider;

		private Account account;

		/// <summary>
		/// True from SearchAsync until the worker has finished connecting; it selects between local
		/// cancellation and provider cancellation.
		/// </summary>
		private bool searchPending;

		private bool searchCancelled;

		/// <summary>
		/// Bytes written since the last queued quota refresh, guarded by the instance lock in
		/// TrackBytesWritten.
		/// </summary>
		private long bytesSinceQuotaRefresh;
	}
}
