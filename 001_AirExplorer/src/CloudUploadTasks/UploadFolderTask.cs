/*
 * Uploads a local directory tree to a cloud folder by turning each file into a FileUploadTask
 * subtask, and can save itself to XML and be restored from it. Start queues Run on the thread
 * pool. Run finds or creates the destination folder, then CollectFiles walks the source tree to
 * build file tasks and record empty folders, and CreateEmptyFolders creates those folders
 * remotely. Run then registers each new file task, or resumes a matching earlier one. Cancel,
 * Stop, Resume and WriteXml act on the shared subtask list while holding its lock, and the worker
 * loops check State to stop early.
 */
using System;
using System.Xml;
using System.Threading;
using System.Drawing;
using System.Linq;

using System.IO;
using System.Collections.Generic;

using CloudClient.Model;
using FolderCallbacks;

namespace CloudUploadTasks
{
	class UploadFolderTask : CloudTask
	{
		private ICloudFolder destinationFolder;
		private FolderLocation folderLocation;
		/// <summary>
		/// Taken from the caller in the main constructor; a task restored from XML always uses
		/// false.
		/// </summary>
		private bool overwrite;
		private bool onTheFlyEncryption;
		private bool encryptFileNames;
		/// <summary>
		/// Remote paths of source folders that had no visible files or subfolders. CollectFiles
		/// fills this list and CreateEmptyFolders reads it, since such folders get no file upload
		/// to create them.
		/// </summary>
		private List<string> emptyFolders;
		
		public event FolderCompletedHandler StateChanged;
		
		/// <summary>
		/// Sets State to Waiting; no work starts until Start queues Run.
		/// </summary>
		public UploadFolderTask(ICloudFolder destinationfolder, string source, FolderLocation taskSet, CloudAccount account, bool overwrite, bool otf_encryption, bool e2e_encryption) : base(account, null)
		{
			this.folderLocation = taskSet;

			base.Operation = TaskOperation.UploadFolder;
			base.State = TaskState.Waiting;
			
			base.Destination = destinationfolder.FullPath;
			base.Source = source;
			this.destinationFolder = destinationfolder;
			
			this.overwrite = overwrite;
			this.onTheFlyEncryption = otf_encryption;
			this.encryptFileNames = e2e_encryption;
			this.emptyFolders = new List<string>();
			
			NotifyChanged();
		}

		/// <summary>
		/// Restores a saved task from the elements that WriteXml produces. State, Destination,
		/// Source, Account, Provider and Size must be present, because Value is read with no null
		/// check. EncryptFileNames and Ciphered are optional and default to false.
		/// </summary>
		public UploadFolderTask(XmlNode e) : base(null, null)
		{
			string state = e.SelectSingleNode("property/@State").Value;
			string destination = e.SelectSingleNode("property/@Destination").Value;
			string sourcePath = e.SelectSingleNode("property/@Source").Value;
			string accountName = e.SelectSingleNode("property/@Account").Value;
			string provider = e.SelectSingleNode("property/@Provider").Value;
			string size = e.SelectSingleNode("property/@Size").Value;
			XmlNode encryptNode = e.SelectSingleNode("property/@EncryptFileNames");
			if (encryptNode != null)
			{
				this.encryptFileNames = bool.Parse(encryptNode.Value);
			}
			else
			{
				this.encryptFileNames = false;
			}
			XmlNode otfNode = e.SelectSingleNode("property/@Ciphered");
			this.onTheFlyEncryption = otfNode != null && bool.Parse(otfNode.Value);
			this.emptyFolders = new List<string>();
			destination = PathHelper.NormalizePath(provider, destination);
			this.SetAccount(AppHost.GetInstance().FindAccount(provider, accountName));
			base.Operation = TaskOperation.UploadFolder;
			base.Destination = destination;
			base.Source = sourcePath;
			base.Size = long.Parse(size);
			// Left null so that Run looks up or creates the remote folder from Destination when
			// the task is started.
			this.destinationFolder = null;
			this.overwrite = false;
			base.State = (TaskState)Enum.Parse(typeof(TaskState), state, true);
			this.folderLocation = new FolderLocation(base.Destination);
			XmlNodeList xmlNodeList = e.SelectNodes("Subtasks/*");
			this.SetSubtasks(new List<CloudTask>());
			List<CloudTask> subtasks = new List<CloudTask>();
			foreach (XmlNode node in xmlNodeList)
			{
				// A saved subtask that fails to parse is dropped, and the other subtasks still
				// load.
				try
				{
					FileUploadTask subtask = new FileUploadTask(node, this, this.folderLocation);
					subtasks.Add(subtask);
				}
				catch
				{
				}
			}
			AppHost.GetInstance().Tasks.AddRange(subtasks);
			// If the subtask list is still empty after the restored tasks were handed to the host,
			// a task saved mid-run goes back to Waiting so it can be started again.
			if (base.State == TaskState.Working || base.State == TaskState.Pending)
			{
				if (GetSubtasks().Count == 0)
				{
					base.State = TaskState.Waiting;
				}
			}
			if (base.State == TaskState.Completed)
			{
				base.Progress = 100;
			}
			NotifyChanged();
		}
		
		/// <summary>
		/// State is set to Cancelled before the subtasks are touched, so a worker still inside
		/// CollectFiles or CreateEmptyFolders stops at its next state check.
		/// </summary>
		public override void Cancel()
		{
			base.State = TaskState.Cancelled;
			this.NotifyChanged();
			if (this.GetSubtasks() == null)
			{
				return;
			}
			List<CloudTask> list = this.GetSubtasks();
			Monitor.Enter(list);
			try
			{
				// Updating is set for the whole loop so that subtask changes are batched, and one
				// RaiseTaskUpdated is raised after the loop.
				this.SetUpdating(true);
				List<CloudTask>.Enumerator enumerator = this.GetSubtasks().GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						CloudTask current = enumerator.Current;
						current.Cancel();
					}
				}
				finally
				{
					enumerator.Dispose();
				}
				this.SetUpdating(false);
				CloudTask.RaiseTaskUpdated(this);
			}
			finally
			{
				Monitor.Exit(list);
			}
		}
		
		public override void Start()
		{
			base.State = TaskState.Working;
			this.NotifyChanged();
			// Run ignores its argument and reads destinationFolder directly.
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.Run), this.destinationFolder);
		}
		
		private void CollectFiles(string destinationfolder, string sourcedirectory, List<FileUploadTask> uploadFileTasks)
		{
			try
			{
				if (base.State != TaskState.Cancelled)
				{
					if (base.State != TaskState.Failed)
					{
						// Takes the last path segment as the remote folder name, so
						// "C:\Data\Photos" under destination "/Backup" gives targetPath
						// "/Backup/Photos".
						string[] parts = sourcedirectory.Split(new char[]
						{
							Path.DirectorySeparatorChar
						}, StringSplitOptions.RemoveEmptyEntries);
						string folderName = parts[parts.Length - 1];
						string targetPath = destinationfolder + "/" + folderName;
						// May be null when the remote folder does not exist yet. The file tasks
						// then get targetPath as a string instead of a folder object.
						ICloudFolder cloudFolder = this.GetAccount().GetFolder(targetPath);
						DirectoryInfo directoryInfo = new DirectoryInfo(sourcedirectory);

						IEnumerable<DirectoryInfo> directories;
						// Hidden entries are skipped unless ShowHiddenFiles is on. Skipped entries
						// do not count as content, so a folder holding only hidden items is
						// treated as empty.
						if (AppConfig.GetInstance().Settings.GetBool("ShowHiddenFiles", false))
						{
							directories = directoryInfo.GetDirectories();
						}
						else
						{
							directories = from x in directoryInfo.GetDirectories()
								where (x.Attributes & FileAttributes.Hidden) == 0
								select x;
						}

						IEnumerable<FileInfo> files;
						if (AppConfig.GetInstance().Settings.GetBool("ShowHiddenFiles", false))
						{
							files = directoryInfo.GetFiles();
						}
						else
						{
							files = from x in directoryInfo.GetFiles()
								where (x.Attributes & FileAttributes.Hidden) == 0
								select x;
						}
						bool hasContent = false;
						using (IEnumerator<FileInfo> enumerator = files.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								FileInfo fileInfo = enumerator.Current;
								// Cancel and failures can change State from another thread, so
								// State is checked before each file is queued.
								if (base.State == TaskState.Cancelled)
								{
									return;
								}
								if (base.State == TaskState.Failed)
								{
									return;
								}
								FileUploadTask task;
								if (cloudFolder != null)
								{
									task = new FileUploadTask(cloudFolder, fileInfo.FullName, this.folderLocation, this.GetAccount(), this, this.overwrite, this.onTheFlyEncryption, this.encryptFileNames, null);
								}
								else
								{
									task = new FileUploadTask(null, fileInfo.FullName, this.folderLocation, this.GetAccount(), this, this.overwrite, this.onTheFlyEncryption, this.encryptFileNames, targetPath);
								}
								task.TaskCompleted += this.OnFileTaskCompleted;
								uploadFileTasks.Add(task);
								// Size is built up from every collected file, after Run has reset
								// it to zero.
								base.Size += task.Size;
								hasContent = true;
							}
						}
						this.NotifyChanged();
						using (IEnumerator<DirectoryInfo> enumerator2 = directories.GetEnumerator())
						{
							while (enumerator2.MoveNext())
							{
								DirectoryInfo subdirectory = enumerator2.Current;
								if (base.State == TaskState.Cancelled)
								{
									return;
								}
								if (base.State == TaskState.Failed)
								{
									return;
								}
								if (cloudFolder != null)
								{
									// Recurses with the parent's resolved path, or with the
									// unresolved targetPath, so nested names build on it, for
									// example "/Backup/Photos/2019".
									this.CollectFiles(cloudFolder.FullPath, subdirectory.FullName, uploadFileTasks);
								}
								else
								{
									this.CollectFiles(targetPath, subdirectory.FullName, uploadFileTasks);
								}
								hasContent = true;
							}
						}
						if (!hasContent)
						{
							this.emptyFolders.Add(targetPath);
						}
						return;
					}
					return;
				}
			}
			catch (Exception ex)
			{
				// Any I/O or account error ends the whole collection: the status shows the message
				// and the task becomes Failed, which Run checks before it uploads anything.
				this.SetStatus(this.GetName() + ": " + ex.Message);
				base.State = TaskState.Failed;
				this.NotifyChanged();
			}
		}
		
		private void CreateEmptyFolders()
		{
			bool created = false;
			// Each folder gets up to Retries attempts, default 6. A folder that still fails after
			// the last attempt is skipped, and the task state is left unchanged.
			int retries = AppConfig.GetInstance().Settings.GetInt("Retries", 6);
			int attempt = 1;
			using (List<string>.Enumerator enumerator = this.emptyFolders.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					string foldername = enumerator.Current;
					attempt = 1;
					created = false;
					while (!created)
					{
						if (attempt > retries)
						{
							break;
						}
						if (base.State == TaskState.Cancelled)
						{
							return;
						}
						if (base.State == TaskState.Failed)
						{
							return;
						}
                            
						this.SetStatus(Localizer.GetInstance().Format("CREATINGFOLDER", new object[]
						{
							foldername
						}));
						this.NotifyChanged();
						created = (this.GetAccount().CreateFolder(foldername) != null);
						attempt++;
						if (!created && attempt <= retries)
						{
							// The backoff grows by powers of three: after the first failure
							// attempt is 2, giving 9*300 = 2700 ms, then 8100, 24300 and so on.
							// After the last attempt no backoff is added, only the 333 ms pause
							// that follows every try.
							Thread.Sleep((int)Math.Pow(3.0, (double)attempt) * 300);
						}
						Thread.Sleep(333);
					}
				}
			}
		}
		
		/// <summary>
		/// Passes the completed file's remote folder to StateChanged, so listeners can refresh that
		/// folder.
		/// </summary>
		private void OnFileTaskCompleted(CloudTask t)
		{
			FileUploadTask fileUploadTask = t as FileUploadTask;
			if (this.StateChanged != null)
			{
				this.StateChanged(fileUploadTask.GetDestinationFolder(), null, true);
			}
		}
		
		private void Run(object obj)
		{
			// Reuses an existing remote folder at Destination, or creates one when lookup returns
			// null.
			if (this.destinationFolder == null)
			{
				this.destinationFolder = this.GetAccount().GetFolder(base.Destination);
				if (this.destinationFolder == null)
				{
					this.destinationFolder = this.GetAccount().CreateFolder(base.Destination);
				}
			}
			// Only the main constructor's caller can leave this null; the XML constructor always
			// builds it from Destination.
			if (this.folderLocation == null)
			{
				this.folderLocation = new FolderLocation(this.destinationFolder, new List<string>
				{
					base.Source
				}, TransferMode.Normal);
			}
			if (this.destinationFolder == null)
			{
				base.State = TaskState.Failed;
			}
			else
			{
				List<FileUploadTask> uploadTasks = new List<FileUploadTask>();
				base.Size = 0L;
				this.SetStatus(Localizer.GetInstance().GetString("CALCULATING"));
				this.NotifyChanged();
				this.CollectFiles(this.destinationFolder.FullPath, base.Source, uploadTasks);
				if (base.State != TaskState.Cancelled)
				{
					if (base.State != TaskState.Failed)
					{
						this.CreateEmptyFolders();
						this.SetStatus("");
						this.NotifyChanged();
						// Subtasks left by an earlier run that are Cancelled, Completed or Failed
						// are gathered while the lock is held, then removed from the host's task
						// list after the lock is released.
						if (this.GetSubtasks() == null)
						{
							this.SetSubtasks(new List<CloudTask>());
						}
						else
						{
							List<CloudTask> finished = new List<CloudTask>();
							List<CloudTask> subtasks = this.GetSubtasks();
							Monitor.Enter(subtasks);
							try
							{
								foreach (CloudTask subtask in this.GetSubtasks())
								{
									if (subtask.State == TaskState.Cancelled || subtask.State == TaskState.Completed || subtask.State == TaskState.Failed)
									{
										finished.Add(subtask);
									}
								}
							}
							finally
							{
								Monitor.Exit(subtasks);
							}
							foreach (CloudTask subtask in finished)
							{
								AppHost.GetInstance().Tasks.Remove(subtask);
							}
						}
						// Pending marks the folder task as having handed work to its subtasks;
						// Stop acts only in this state.
						base.State = TaskState.Pending;
						this.NotifyChanged();
						foreach (FileUploadTask task in uploadTasks)
						{
							CloudTask existing = null;
							List<CloudTask> subtasks = this.GetSubtasks();
							Monitor.Enter(subtasks);
							try
							{
								foreach (CloudTask subtask in this.GetSubtasks())
								{
									// A collected file whose Source and Destination match an
									// earlier subtask is not added again; the earlier task is
									// resumed. If several match, the last one found is used.
									if (subtask.Source == task.Source && subtask.Destination == task.Destination)
									{
										existing = subtask;
									}
								}
							}
							finally
							{
								Monitor.Exit(subtasks);
							}
							if (existing == null)
							{
								AppHost.GetInstance().Tasks.AddSubtask(task, this);
							}
							else
							{
								existing.Resume();
							}
						}
						return;
					}
				}
			}
		}
		
		public override bool IsPending()
		{
			return base.State == TaskState.Pending;
		}

		public override bool IsStopped()
		{
			return base.State == TaskState.Stopped;
		}
		
		public override void Stop()
		{
			// Only a Pending folder task passes the stop on, and only to subtasks that are
			// themselves Pending. This method does not change the folder task's own State.
			if (this.IsPending())
			{
				List<CloudTask> list = this.GetSubtasks();
				Monitor.Enter(list);
				try
				{
					this.SetUpdating(true);
					List<CloudTask>.Enumerator enumerator = this.GetSubtasks().GetEnumerator();
					try
					{
						while (enumerator.MoveNext())
						{
							CloudTask current = enumerator.Current;
							if (current.IsPending())
							{
                                current.Stop();
							}
						}
					}
					finally
					{
						enumerator.Dispose();
					}
					this.SetUpdating(false);
					CloudTask.RaiseTaskUpdated(this);
				}
				finally
				{
					Monitor.Exit(list);
				}
			}
		}
		
		public override void Resume()
		{
			// The mirror of Stop: only runs when this task is Stopped, and resumes only the
			// subtasks that report IsStopped.
			if (this.IsStopped())
			{
				List<CloudTask> list = this.GetSubtasks();
				Monitor.Enter(list);
				try
				{
					this.SetUpdating(true);
					List<CloudTask>.Enumerator enumerator = this.GetSubtasks().GetEnumerator();
					try
					{
						while (enumerator.MoveNext())
						{
							CloudTask current = enumerator.Current;
							if (current.IsStopped())
							{
                                current.Resume();
							}
						}
					}
					finally
					{
						enumerator.Dispose();
					}
					this.SetUpdating(false);
					CloudTask.RaiseTaskUpdated(this);
				}
				finally
				{
					Monitor.Exit(list);
				}
			}
		}
		
		public override bool HasResumableSubtask()
		{
			// With no subtask list or an empty one this returns true. Otherwise it returns true
			// only if some subtask reports a resumable subtask.
			if (this.GetSubtasks() != null && this.GetSubtasks().Count != 0)
			{
				List<CloudTask> list = this.GetSubtasks();
				Monitor.Enter(list);
				try
				{
					using (List<CloudTask>.Enumerator enumerator = this.GetSubtasks().GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							if (enumerator.Current.HasResumableSubtask())
							{
								return true;
							}
						}
					}
					return false;
				}
				finally { Monitor.Exit(list); }
			}
			return true;
		}
		
		public override bool SupportsRetry()
		{
			return false;
		}
		
		public override void Restart()
		{
			// Calls Start again, which collects the files again; in Run, file tasks that match
			// existing subtasks are resumed rather than added a second time.
			this.Start();
		}
		
		public override void WriteXml(XmlElement xe)
		{
			XmlDocument ownerDocument = xe.OwnerDocument;
			XmlElement xmlElement = ownerDocument.CreateElement("Task");
			XmlAttribute xmlAttribute = ownerDocument.CreateAttribute("type");
			xmlAttribute.Value = "UploadFolder";
			xmlElement.Attributes.Append(xmlAttribute);
			// Each value goes in its own property element, except Account and Provider, which
			// share one. The XML constructor reads them by attribute name, so the order does not
			// matter.
			XmlElement xmlElement2 = ownerDocument.CreateElement("property");
			xmlAttribute = ownerDocument.CreateAttribute("State");
			xmlAttribute.Value = base.State.ToString();
			xmlElement2.Attributes.Append(xmlAttribute);
			xmlElement.AppendChild(xmlElement2);
			xmlElement2 = ownerDocument.CreateElement("property");
			xmlAttribute = ownerDocument.CreateAttribute("Destination");
			xmlAttribute.Value = base.Destination;
			xmlElement2.Attributes.Append(xmlAttribute);
			xmlElement.AppendChild(xmlElement2);
			xmlElement2 = ownerDocument.CreateElement("property");
			xmlAttribute = ownerDocument.CreateAttribute("Source");
			xmlAttribute.Value = base.Source;
			xmlElement2.Attributes.Append(xmlAttribute);
			xmlElement.AppendChild(xmlElement2);
			xmlElement2 = ownerDocument.CreateElement("property");
			xmlAttribute = ownerDocument.CreateAttribute("Size");
			xmlAttribute.Value = base.Size.ToString();
			xmlElement2.Attributes.Append(xmlAttribute);
			xmlElement.AppendChild(xmlElement2);
			xmlElement2 = ownerDocument.CreateElement("property");
			xmlAttribute = ownerDocument.CreateAttribute("EncryptFileNames");
			xmlAttribute.Value = this.encryptFileNames.ToString();
			xmlElement2.Attributes.Append(xmlAttribute);
			xmlElement.AppendChild(xmlElement2);
			xmlElement2 = ownerDocument.CreateElement("property");
			xmlAttribute = ownerDocument.CreateAttribute("Ciphered");
			xmlAttribute.Value = this.onTheFlyEncryption.ToString();
			xmlElement2.Attributes.Append(xmlAttribute);
			xmlElement.AppendChild(xmlElement2);
			xmlElement2 = ownerDocument.CreateElement("property");
			xmlAttribute = ownerDocument.CreateAttribute("Account");
			// Assumes an account is set; GetProviderIcon checks for null, this line does not.
			xmlAttribute.Value = this.GetAccount().Account.Name;
			xmlElement2.Attributes.Append(xmlAttribute);
			xmlAttribute = ownerDocument.CreateAttribute("Provider");
			xmlAttribute.Value = this.GetAccount().Account.Provider;
			xmlElement2.Attributes.Append(xmlAttribute);
			xmlElement.AppendChild(xmlElement2);
			XmlElement xmlElement3 = ownerDocument.CreateElement("Subtasks");
			if (this.GetSubtasks() != null)
			{
				List<CloudTask> list = this.GetSubtasks();
				Monitor.Enter(list);
				try
				{
					foreach (CloudTask current in this.GetSubtasks())
					{
						// Each subtask writes its own element under Subtasks, and the XML
						// constructor reads these back as FileUploadTask nodes.
						current.WriteXml(xmlElement3);
					}
				}
				finally
				{
					Monitor.Exit(list);
				}
			}
			xmlElement.AppendChild(xmlElement3);
			xe.AppendChild(xmlElement);
		}
		
		public override Image GetProviderIcon()
		{
			if (this.GetAccount() != null)
			{
				return this.GetAccount().Provider.Icon16x16;
			}
			return null;
		}

		public override Image GetComputerIcon()
		{
			// Uses the shared icon resolver's entry for the local computer as the source-side
			// icon.
			return FileIconResolver.GetInstance().GetIcon(".MYCOMPUTER", IconSize.Large).ToBitmap();
		}
    }
}
