/*
 * Uploads a local folder tree as one parent task that owns a list of child upload tasks. It is
 * built either from arguments or from a saved XML "Task" node, and Save writes the same property
 * layout back. Start may ask for an encryption password, sets GettingLink and hands the work to
 * PrintIndexer on a thread-pool thread. PrintIndexer resolves the remote destination, then
 * CompareIndexer walks the local tree and builds one child per file, and CallIndexer creates the
 * remote folders for empty directories. Finally the state becomes Running and each child is
 * registered or resumed. Cancel, Stop and Resume forward to the children while holding a lock on
 * the list CloneReg returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using AirExplorer.Annotations;
using AirExplorer.Expressions;
using AirExplorer.Filter;
using AirExplorer.Licensing;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using AirExplorer.Properties;
using CloudClient;
using Renci.Common;

namespace AirExplorer.Structs
{
	internal class CreatorIdentifier : InitializerBaseExpression
	{
		/// <summary>
		/// Remote folder entry the upload goes into. It is null for a restored task, and
		/// PrintIndexer then looks it up or creates it from Destination.
		/// </summary>
		private AccountTokenList m_CustomerIdentifier;
		/// <summary>
		/// Remote paths of local directories that held no visible files or subfolders.
		/// CompareIndexer fills it and CallIndexer creates each entry.
		/// </summary>
		private List<string> testsIdentifier;
		/// <summary>
		/// Password for name encryption. It comes from task7 when that is non-empty, otherwise from
		/// the account, and Start can replace it from the dialog.
		/// </summary>
		private string _InitializerIdentifier;
		/// <summary>
		/// Set true by Cancel and Stop and false by Start and Resume. NewIndexer deletes nothing
		/// while it is true.
		/// </summary>
		private bool m_SetterIdentifier;
		/// <summary>
		/// Shared AdvisorDatabase handed to every child task CompareIndexer creates.
		/// </summary>
		private AdvisorDatabase decoratorIdentifier;
		/// <summary>
		/// When true, NewIndexer removes the source folder. The XML constructor always sets it
		/// false.
		/// </summary>
		private bool _ManagerIdentifier;
		/// <summary>
		/// Encryption switch. Start clears it when the dialog is cancelled or returns an empty
		/// password.
		/// </summary>
		private bool _MessageIdentifier;
		private bool writerIdentifier;
		/// <summary>
		/// Encrypt-folder-names flag. It also makes CallIndexer create empty folders through
		/// CallAuthentication with the password.
		/// </summary>
		private bool processIdentifier;
		/// <summary>
		/// The destination path is read from reference, so reference must not be null here.
		/// connection2 and its Account may be null.
		/// </summary>
		public CreatorIdentifier(AccountTokenList reference, string selection, AdvisorDatabase c, DefinitionTokenizer connection2, bool isres3, bool ispol4, bool isx5, bool isspec6, string task7) : base(connection2, null)
		{
			this.m_SetterIdentifier = false;
			this.decoratorIdentifier = c;
			this.Operation = CloudClient.TaskOperation.Upload;
			this.State = CloudClient.TaskState.Queued;
			this.Destination = reference.OrderBatchCreator();
			this.Source = selection;
			this.m_CustomerIdentifier = reference;
			this._ManagerIdentifier = isres3;
			this._MessageIdentifier = ispol4;
			this.writerIdentifier = isx5;
			this.processIdentifier = isspec6;
			// An explicit task7 takes precedence over the account password. If both are missing,
			// the password stays null and Start may prompt for one.
			bool flag = !string.IsNullOrEmpty(task7);
			if (flag)
			{
				this._InitializerIdentifier = task7;
			}
			else
			{
				bool flag2 = connection2 != null && connection2.Account != null;
				if (flag2)
				{
					this._InitializerIdentifier = connection2.Account.Password;
				}
			}
			this.testsIdentifier = new List<string>();
			this.RateReg();
		}
		public CreatorIdentifier(System.Xml.XmlNode taskNode) : base(null, null)
		{
			this.m_SetterIdentifier = false;
			// The two encryption attributes are optional and default to false. State, Destination,
			// Source, Account, Provider and Size are required, because a missing one makes .Value
			// throw.
			bool flag = taskNode.SelectSingleNode("property/@EncryptFileNames") == null;
			if (flag)
			{
				this.writerIdentifier = false;
			}
			else
			{
				this.writerIdentifier = bool.Parse(taskNode.SelectSingleNode("property/@EncryptFileNames").Value);
			}
			bool flag2 = taskNode.SelectSingleNode("property/@EncryptFolderNames") == null;
			if (flag2)
			{
				this.processIdentifier = false;
			}
			else
			{
				this.processIdentifier = bool.Parse(taskNode.SelectSingleNode("property/@EncryptFolderNames").Value);
			}
			this.testsIdentifier = new List<string>();
			string text = taskNode.SelectSingleNode("property/@State").Value;
			string text2 = taskNode.SelectSingleNode("property/@Destination").Value;
			string text3 = taskNode.SelectSingleNode("property/@Source").Value;
			string text4 = taskNode.SelectSingleNode("property/@Account").Value;
			string text5 = taskNode.SelectSingleNode("property/@Provider").Value;
			string value = taskNode.SelectSingleNode("property/@Size").Value;
			// The stored destination is passed through CompareStub together with the provider name
			// before use.
			text2 = FacadeIdentifier.CompareStub(text5, text2);
			this.ReflectReg(PredicateCandidateProperty.PublishConfig().OrderConfig(text5, text4));
			this.Operation = CloudClient.TaskOperation.Upload;
			this.Destination = text2;
			this.Source = text3;
			this.Size = long.Parse(value);
			// Left null so that PrintIndexer resolves the remote folder again when the task is
			// started. The source folder is never deleted for a restored task.
			this.m_CustomerIdentifier = null;
			this._ManagerIdentifier = false;
			// The state name is matched case-insensitively, and an unknown name throws.
			this.State = (CloudClient.TaskState)Enum.Parse(typeof(CloudClient.TaskState), text, true);
			this.decoratorIdentifier = new AdvisorDatabase(this.Destination);
			XmlNodeList xmlNodeList = taskNode.SelectNodes("Subtasks/*");
			this.InsertReg(new List<InitializerBaseExpression>());
			List<InitializerBaseExpression> list = new List<InitializerBaseExpression>();
			// Each saved subtask becomes a child task. A node that fails to load is skipped
			// silently, so one bad entry loses only that child.
			foreach (XmlNode node in xmlNodeList)
			{
				try
				{
					SetterBaseExpression sendTask = new SetterBaseExpression(node, this, this.decoratorIdentifier);
					list.Add(sendTask);
				}
				catch
				{
				}
			}
			PredicateCandidateProperty.PublishConfig().Tasks.PrepareComparator(list);
			// A task saved while GettingLink or Running but with nothing in CloneReg goes back to
			// Queued, so it shows as waiting rather than active.
			bool flag3 = this.State == CloudClient.TaskState.GettingLink || this.State == CloudClient.TaskState.Running;
			if (flag3)
			{
				bool flag4 = this.CloneReg().Count == 0;
				if (flag4)
				{
					this.State = CloudClient.TaskState.Queued;
				}
			}
			bool flag5 = this.State == CloudClient.TaskState.Completed;
			if (flag5)
			{
				this.Progress = 100;
			}
			this.RateReg();
		}
		/// <summary>
		/// Cancelled is set before the children are touched, so the background scan stops at its
		/// next state check in CompareIndexer or CallIndexer.
		/// </summary>
		public override void Cancel()
		{
			this.m_SetterIdentifier = true;
			this.State = CloudClient.TaskState.Cancelled;
			this.RateReg();
			bool flag = this.CloneReg() != null;
			if (flag)
			{
				// Children are cancelled while the list is locked, bracketed by VisitReg(true) and
				// VisitReg(false), and then CollectConfig is called for this task.
				lock (this.CloneReg())
				{
					this.VisitReg(true);
					foreach (InitializerBaseExpression current in this.CloneReg())
					{
						current.Cancel();
					}
					this.VisitReg(false);
					InitializerBaseExpression.CollectConfig(this);
				}
			}
		}
		public override void Start()
		{
			this.m_SetterIdentifier = false;
			// The dialog appears only when encryption is on, at least one name flag is set and no
			// password is known yet.
			bool flag = this._MessageIdentifier && (this.writerIdentifier || this.processIdentifier) && string.IsNullOrEmpty(this._InitializerIdentifier);
			if (flag)
			{
				FormEncryptionSettings dialog = new FormEncryptionSettings(this.CalcReg().Account.Password, this.writerIdentifier, this.processIdentifier, this.CalcReg().Account.PushMock(), false);
				bool flag2 = dialog.ShowDialog() == DialogResult.OK;
				if (flag2)
				{
					// The chosen password goes both to the account, along with its save option,
					// and to this task, so child tasks created later receive it.
					this.CalcReg().Account.Password = dialog.Password;
					this.CalcReg().Account.PrepareMock(dialog.GetSavePassword());
					this.writerIdentifier = dialog.EncryptFileNames;
					this.processIdentifier = dialog.EncryptFolderNames;
					this._InitializerIdentifier = dialog.Password;
					bool flag3 = string.IsNullOrEmpty(dialog.Password);
					if (flag3)
					{
						this._MessageIdentifier = false;
					}
				}
				else
				{
					this._MessageIdentifier = false;
				}
				dialog.Dispose();
			}
			// Start returns right after queuing the work. Scanning and uploading happen on a pool
			// thread, and progress is reported through SetReg and RateReg.
			this.State = CloudClient.TaskState.GettingLink;
			this.RateReg();
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.PrintIndexer), this.m_CustomerIdentifier);
		}
		/// <summary>
		/// res is the remote parent path and pred the local directory. The remote path is built
		/// from the last local segment, for example res "/Backup" and pred "C:\Data\Photos" give
		/// "/Backup/Photos".
		/// </summary>
		private void CompareIndexer(string res, string pred, List<SetterBaseExpression> control)
		{
			try
			{
				bool flag = this.State == CloudClient.TaskState.Cancelled || this.State == CloudClient.TaskState.Error;
				if (!flag)
				{
					string path = pred;
					string[] array = path.Split(new char[]
				{
					Path.DirectorySeparatorChar
				}, StringSplitOptions.RemoveEmptyEntries);
					string text = array[array.Length - 1];
					string text2 = res + "/" + text;
					// If the remote folder already exists, children get its entry. Otherwise they
					// get null plus the path text2.
					AccountTokenList accountTokenList = this.CalcReg().PushAuthentication(text2);
					DirectoryInfo directoryInfo = new DirectoryInfo(path);
					IEnumerable<DirectoryInfo> enumerable;
					IEnumerable<FileInfo> enumerable2;
					try
					{
						// Hidden entries are dropped unless the ShowHiddenFiles setting is on.
						// GetDirectories and GetFiles run immediately, so access errors are raised
						// inside this try.
						bool flag2 = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.CheckAuthentication("ShowHiddenFiles", false);
						if (flag2)
						{
							enumerable = directoryInfo.GetDirectories();
						}
						else
						{
							enumerable = from x in directoryInfo.GetDirectories()
							where (x.Attributes & FileAttributes.Hidden) == 0
							select x;
						}
						bool flag3 = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.CheckAuthentication("ShowHiddenFiles", false);
						if (flag3)
						{
							enumerable2 = directoryInfo.GetFiles();
						}
						else
						{
							enumerable2 = from x in directoryInfo.GetFiles()
							where (x.Attributes & FileAttributes.Hidden) == 0
							select x;
						}
					}
					catch (Exception ex)
					{
						// A directory that cannot be listed is logged and skipped. The task itself
						// does not go into Error.
						BridgeTokenLicense.CalcProducer().UpdateProducer(BridgeTokenLicense.LogImportance.Detailed, "RefreshLocalFolder", FacadeIdentifier.DeleteIndexer(CloudClient.TaskState.Error), ex.Message, path, null);
						return;
					}
					bool flag4 = false;
					using (IEnumerator<FileInfo> enumerator = enumerable2.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							FileInfo current = enumerator.Current;
							// Cancellation can stop the scan partway, leaving only the children
							// collected so far in control.
							bool flag5 = this.State == CloudClient.TaskState.Cancelled || this.State == CloudClient.TaskState.Error;
							if (flag5)
							{
								return;
							}
							SetterBaseExpression task;
							bool flag6 = accountTokenList != null;
							if (flag6)
							{
								task = new SetterBaseExpression(accountTokenList, current.FullName, this.decoratorIdentifier, this.CalcReg(), this, this._ManagerIdentifier, this._MessageIdentifier, this.writerIdentifier, this.processIdentifier, null, this._InitializerIdentifier);
							}
							else
							{
								task = new SetterBaseExpression(null, current.FullName, this.decoratorIdentifier, this.CalcReg(), this, this._ManagerIdentifier, this._MessageIdentifier, this.writerIdentifier, this.processIdentifier, text2, this._InitializerIdentifier);
							}
							// IncludeIndexer is attached to each child, and its Size is added to
							// the parent's total.
							task.MapReg(new RegValueAnnotation(this.IncludeIndexer));
							control.Add(task);
							this.Size += task.Size;
							flag4 = true;
						}
					}
					this.RateReg();
					using (IEnumerator<DirectoryInfo> enumerator2 = enumerable.GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							DirectoryInfo current2 = enumerator2.Current;
							bool flag7 = this.State == CloudClient.TaskState.Cancelled || this.State == CloudClient.TaskState.Error;
							if (flag7)
							{
								return;
							}
							bool flag8 = accountTokenList != null;
							if (flag8)
							{
								// Subfolders recurse under the existing remote folder's path when
								// one was found, otherwise under text2.
								this.CompareIndexer(accountTokenList.OrderBatchCreator(), current2.FullName, control);
							}
							else
							{
								this.CompareIndexer(text2, current2.FullName, control);
							}
							flag4 = true;
						}
					}
					// A directory with no visible files and no subfolders is recorded for
					// CallIndexer.
					bool flag9 = !flag4;
					if (flag9)
					{
						this.testsIdentifier.Add(text2);
					}
				}
			}
			catch (Exception error)
			{
				// Any other failure puts the whole task into Error, with the message prefixed by
				// DisableReg().
				this.SetReg(this.DisableReg() + ": " + error.Message);
				this.State = CloudClient.TaskState.Error;
				this.RateReg();
			}
		}
		private void CallIndexer()
		{
			bool flag = false;
			// Attempts per folder equal the Retries setting plus one, so the default of 6 gives 7
			// tries.
			int num = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("Retries", 6) + 1;
			int num2 = 1;
			foreach (string current in this.testsIdentifier)
			{
				num2 = 1;
				flag = false;
				while (!flag)
				{
					// A folder that still fails after every attempt is simply left behind, and the
					// loop moves on to the next one without an error state.
					bool flag2 = num2 > num || this.State == CloudClient.TaskState.Cancelled || this.State == CloudClient.TaskState.Error;
					if (flag2)
					{
						break;
					}
					this.SetReg(RuleListenerFilter.MoveTest().ViewTest("CREATINGFOLDER", new object[]
					{
						current
					}));
					this.RateReg();
					bool flag3 = this.processIdentifier && !string.IsNullOrEmpty(this._InitializerIdentifier);
					if (flag3)
					{
						// A non-null result counts as success for both creation calls.
						flag = (this.CalcReg().CallAuthentication(current, this._InitializerIdentifier) != null);
					}
					else
					{
						flag = (this.CalcReg().PrintAuthentication(current) != null);
					}
					num2++;
					bool flag4 = !flag && num2 <= num;
					if (flag4)
					{
						// The wait grows as 3^attempt * 300 ms. After the first failure num2 is 2,
						// giving 2700 ms, and before the seventh try it reaches 218700 ms. The 333
						// ms pause follows every attempt, successful ones included.
						Thread.Sleep((int)Math.Pow(3.0, (double)num2) * 300);
					}
					Thread.Sleep(333);
				}
			}
		}
		private void IncludeIndexer(InitializerBaseExpression info)
		{
			SetterBaseExpression sendTask = info as SetterBaseExpression;
			// Removes the given child from CalcReg() through RemoveGetter.
			this.CalcReg().RemoveGetter(sendTask);
		}
		private void PrintIndexer(object first)
		{
			bool flag = this.m_CustomerIdentifier == null;
			if (flag)
			{
				// The destination is looked up first. If that fails, PrintAuthentication is
				// called, the same call CallIndexer uses to create folders.
				this.m_CustomerIdentifier = this.CalcReg().PushAuthentication(this.Destination);
				bool flag2 = this.m_CustomerIdentifier == null;
				if (flag2)
				{
					this.m_CustomerIdentifier = this.CalcReg().PrintAuthentication(this.Destination);
				}
			}
			bool flag3 = this.decoratorIdentifier == null;
			if (flag3)
			{
				this.decoratorIdentifier = new AdvisorDatabase(this.m_CustomerIdentifier, new List<string>
			{
				this.Source
			}, CloudClient.ConflictOptions.NotSelected);
			}
			bool flag4 = this.m_CustomerIdentifier != null;
			if (flag4)
			{
				List<SetterBaseExpression> list = new List<SetterBaseExpression>();
				// Size is reset because CompareIndexer adds up the sizes of all files again.
				this.Size = 0L;
				this.SetReg(RuleListenerFilter.MoveTest().InterruptTest("CALCULATING"));
				this.RateReg();
				this.CompareIndexer(this.m_CustomerIdentifier.OrderBatchCreator(), this.Source, list);
				bool flag5 = this.State == CloudClient.TaskState.Cancelled || this.State == CloudClient.TaskState.Error;
				if (!flag5)
				{
					this.CallIndexer();
					this.SetReg("");
					this.RateReg();
					bool flag6 = this.CloneReg() == null;
					if (flag6)
					{
						this.InsertReg(new List<InitializerBaseExpression>());
					}
					else
					{
						// Finished children (Cancelled, Completed or Error) are collected under
						// the lock and removed only after it is released, so the list is not
						// changed while it is being enumerated.
						List<InitializerBaseExpression> list2 = new List<InitializerBaseExpression>();
						lock (this.CloneReg())
						{
							foreach (InitializerBaseExpression current in this.CloneReg())
							{
								bool flag7 = current.State == CloudClient.TaskState.Cancelled || current.State == CloudClient.TaskState.Completed || current.State == CloudClient.TaskState.Error;
								if (flag7)
								{
									list2.Add(current);
								}
							}
						}
						foreach (InitializerBaseExpression current2 in list2)
						{
							PredicateCandidateProperty.PublishConfig().Tasks.IncludeComparator(current2);
						}
					}
					this.State = CloudClient.TaskState.Running;
					this.RateReg();
					InitializerBaseExpression initializerBaseExpression = null;
					// A scanned child that matches an existing one by both Source and Destination
					// resumes that existing task, with the last match winning. Otherwise the new
					// child is registered through LoginComparator. This keeps a restarted restored
					// task from duplicating its subtasks.
					foreach (SetterBaseExpression current3 in list)
					{
						initializerBaseExpression = null;
						lock (this.CloneReg())
						{
							foreach (InitializerBaseExpression current4 in this.CloneReg())
							{
								bool flag8 = current4.Source == current3.Source && current4.Destination == current3.Destination;
								if (flag8)
								{
									initializerBaseExpression = current4;
								}
							}
						}
						bool flag9 = initializerBaseExpression == null;
						if (flag9)
						{
							PredicateCandidateProperty.PublishConfig().Tasks.LoginComparator(current3, this);
						}
						else
						{
							initializerBaseExpression.Resume();
						}
					}
					return;
				}
			}
			else
			{
				// With no resolvable destination the task ends in Error, and nothing is scanned.
				this.State = CloudClient.TaskState.Error;
			}
		}
		public override bool ChangeBatchProxy()
		{
			return this.State == CloudClient.TaskState.Running;
		}
		public override bool PopBatchProxy()
		{
			return this.State == CloudClient.TaskState.Paused;
		}
		/// <summary>
		/// Only acts when this task is Running, and among the children only running ones receive
		/// Stop.
		/// </summary>
		public override void Stop()
		{
			this.m_SetterIdentifier = true;
			bool flag = this.ChangeBatchProxy();
			if (flag)
			{
				lock (this.CloneReg())
				{
					this.VisitReg(true);
					foreach (InitializerBaseExpression current in this.CloneReg())
					{
						bool flag2 = current.ChangeBatchProxy();
						if (flag2)
						{
							current.Stop();
						}
					}
					this.VisitReg(false);
					InitializerBaseExpression.CollectConfig(this);
				}
			}
		}
		/// <summary>
		/// Only acts when this task is Paused, and among the children only paused ones receive
		/// Resume.
		/// </summary>
		public override void Resume()
		{
			this.m_SetterIdentifier = false;
			bool flag = this.PopBatchProxy();
			if (flag)
			{
				lock (this.CloneReg())
				{
					this.VisitReg(true);
					foreach (InitializerBaseExpression current in this.CloneReg())
					{
						bool flag2 = current.PopBatchProxy();
						if (flag2)
						{
							current.Resume();
						}
					}
					this.VisitReg(false);
					InitializerBaseExpression.CollectConfig(this);
				}
			}
		}
		/// <summary>
		/// Returns true when there are no children or when any child returns true. It returns false
		/// only if children exist and all of them return false.
		/// </summary>
		public override bool ManageBatchProxy()
		{
			bool flag = this.CloneReg() != null && this.CloneReg().Count != 0;
			bool result;
			if (flag)
			{
				lock (this.CloneReg())
				{
					foreach (InitializerBaseExpression current in this.CloneReg())
					{
						bool flag2 = current.ManageBatchProxy();
						if (flag2)
						{
							result = true;
							return result;
						}
					}
				}
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}
		public override bool ResolveBatchProxy()
		{
			return false;
		}
		/// <summary>
		/// Runs Start again, including the possible password prompt.
		/// </summary>
		public override void DeleteBatchProxy()
		{
			this.Start();
		}
		public override void Save(System.Xml.XmlElement tasks)
		{
			XmlDocument ownerDocument = tasks.OwnerDocument;
			XmlElement xmlElement = ownerDocument.CreateElement("Task");
			XmlAttribute xmlAttribute = ownerDocument.CreateAttribute("type");
			xmlAttribute.Value = "UploadFolder";
			xmlElement.Attributes.Append(xmlAttribute);
			XmlElement xmlElement2 = ownerDocument.CreateElement("property");
			xmlAttribute = ownerDocument.CreateAttribute("State");
			XmlAttribute stateAttribute = xmlAttribute;
			CloudClient.TaskState state = this.State;
			stateAttribute.Value = state.ToString();
			xmlElement2.Attributes.Append(xmlAttribute);
			xmlElement.AppendChild(xmlElement2);
			xmlElement2 = ownerDocument.CreateElement("property");
			xmlAttribute = ownerDocument.CreateAttribute("Destination");
			xmlAttribute.Value = this.Destination;
			xmlElement2.Attributes.Append(xmlAttribute);
			xmlElement.AppendChild(xmlElement2);
			xmlElement2 = ownerDocument.CreateElement("property");
			xmlAttribute = ownerDocument.CreateAttribute("Source");
			xmlAttribute.Value = this.Source;
			xmlElement2.Attributes.Append(xmlAttribute);
			xmlElement.AppendChild(xmlElement2);
			xmlElement2 = ownerDocument.CreateElement("property");
			xmlAttribute = ownerDocument.CreateAttribute("Size");
			XmlAttribute sizeAttribute = xmlAttribute;
			long num = this.Size;
			sizeAttribute.Value = num.ToString();
			xmlElement2.Attributes.Append(xmlAttribute);
			xmlElement.AppendChild(xmlElement2);
			xmlElement2 = ownerDocument.CreateElement("property");
			xmlAttribute = ownerDocument.CreateAttribute("Account");
			xmlAttribute.Value = this.CalcReg().Account.Name;
			xmlElement2.Attributes.Append(xmlAttribute);
			xmlAttribute = ownerDocument.CreateAttribute("Provider");
			xmlAttribute.Value = this.CalcReg().Account.Provider;
			xmlElement2.Attributes.Append(xmlAttribute);
			xmlElement.AppendChild(xmlElement2);
			System.Xml.XmlElement xmlElement3 = ownerDocument.CreateElement("Subtasks");
			bool flag = this.CloneReg() != null;
			if (flag)
			{
				lock (this.CloneReg())
				{
					// Each child writes its own Task element into Subtasks while the list is
					// locked.
					foreach (InitializerBaseExpression current in this.CloneReg())
					{
						current.Save(xmlElement3);
					}
				}
			}
			xmlElement.AppendChild(xmlElement3);
			tasks.AppendChild(xmlElement);
		}
		/// <summary>
		/// Works bottom-up, so a chain of empty folders collapses. For A/B/C with C empty, C is
		/// deleted first and then B, once it is empty. Folders that still hold files are kept
		/// because Delete is non-recursive.
		/// </summary>
		private static void InitIndexer(string init)
		{
			foreach (string current in Directory.GetDirectories(init))
			{
				CreatorIdentifier.InitIndexer(current);
				bool flag = Directory.GetFileSystemEntries(current).Length == 0;
				if (flag)
				{
					Directory.Delete(current, false);
				}
			}
		}
		/// <summary>
		/// Any IO error, for example files still left in Source, is swallowed, leaving the folder
		/// in place.
		/// </summary>
		public void NewIndexer()
		{
			bool flag = this._ManagerIdentifier && !this.m_SetterIdentifier;
			if (flag)
			{
				try
				{
					CreatorIdentifier.InitIndexer(this.Source);
					Directory.Delete(this.Source, false);
				}
				catch
				{
				}
			}
		}
		public override Image DisableBatchProxy()
		{
			bool flag = this.CalcReg() != null;
			Image result;
			if (flag)
			{
				// Returns the provider's image, or null when CalcReg() has no value.
				result = this.CalcReg().Provider.PublishMap();
			}
			else
			{
				result = null;
			}
			return result;
		}
		public override Image IncludeBatchProxy()
		{
			// Small icon for the ".MYCOMPUTER" entry, shown for the local side of the upload.
			return HelperAdvisor.VisitReader().VerifyReader(".MYCOMPUTER", CloudClient.ThumbSize.Small).ToBitmap();
		}
		public override string CustomizeBatchProxy()
		{
			bool flag = this.CalcReg() != null;
			string result;
			if (flag)
			{
				result = this.CalcReg().Account.DisplayName;
			}
			else
			{
				result = "";
			}
			return result;
		}
		public override string NewBatchProxy()
		{
			return "Local";
		}
	}
}
