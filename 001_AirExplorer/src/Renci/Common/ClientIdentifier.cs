/*
 * Copies one item from a source account to a destination folder as a resumable task, optionally
 * encrypting its content and name. A task is built either from live objects or from a saved XML
 * Task element, and Save writes the attributes that the XML constructor reads back. Start may
 * prompt for a password and then queues AddComparator. AddComparator resolves the source and
 * destination, applies the conflict choice, starts a reader into a circular buffer and an upload
 * out of it. The reader's and upload's callbacks then drive the state, while Cancel, Stop and
 * Resume act through the same state and the cancellation flag.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;
using AirExplorer.Expressions;
using AirExplorer.Annotations;
using AirExplorer.Lists;
using AirExplorer.Properties;
using AirExplorer.Roles;
using AirExplorer.Serialization;
using CloudClient;
using AirExplorer.Dictionaries;
using AirExplorer.Items;
using AirExplorer.Filter;
using AirExplorer.Listeners;
using Renci.Instances;
using Renci.Schemes;
using Renci.Writers;

namespace Renci.Common
{
	internal class ClientIdentifier : InitializerBaseExpression
	{
		private MapperCode importerIdentifier;
		private AccountTokenList _ThreadIdentifier;
		/// <summary>
		/// Shared across all instances and keyed by Destination, so restored tasks aimed at the
		/// same folder use one conflict schema and one conflict decision.
		/// </summary>
		private static Dictionary<string, IssuerObserverSchema> m_ServiceIdentifier = new Dictionary<string, Renci.Schemes.IssuerObserverSchema>();
		private ProcessErrorDic m_AlgoIdentifier;
		private StatusPredicate m_FieldIdentifier;
		/// <summary>
		/// Set when the reader or upload is being cancelled on purpose; AddComparator and
		/// PublishComparator check it to report Cancelled rather than Error.
		/// </summary>
		private bool serializerIdentifier;
		/// <summary>
		/// Time of the last published progress update; ListComparator uses it to throttle updates.
		/// </summary>
		private DateTime paramIdentifier;
		private CircularBufferStream helperIdentifier;
		private IssuerObserverSchema processorIdentifier;
		private DefinitionTokenizer m_DescriptorIdentifier;
		private bool _MapperIdentifier;
		/// <summary>
		/// Encryption switch; the dialog, an empty password or an already encrypted name can turn
		/// it off.
		/// </summary>
		private bool globalIdentifier;
		/// <summary>
		/// Set from the dialog's EncryptFileNames; chooses between appending a suffix and
		/// encrypting the whole name.
		/// </summary>
		private bool iteratorIdentifier;
		/// <summary>
		/// Set from the dialog's EncryptFolderNames; selects the other pair of folder lookup calls
		/// when the destination is resolved.
		/// </summary>
		private bool _DicIdentifier;
		/// <summary>
		/// The password used for encryption: ord9 when given, otherwise the source account's
		/// password.
		/// </summary>
		private string prototypeIdentifier;

		[System.Runtime.CompilerServices.SpecialName]
		public bool DeleteComparator()
		{
			return globalIdentifier;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public DefinitionTokenizer SortComparator()
		{
			return m_DescriptorIdentifier;
		}

		// destination directory
		[System.Runtime.CompilerServices.SpecialName]
		public AccountTokenList ForgotComparator()
		{
			return _ThreadIdentifier;
		}

		public ClientIdentifier(MapperCode task, AccountTokenList pred, IssuerObserverSchema pool, DefinitionTokenizer cust2, InitializerBaseExpression def3, bool comparevis4, bool islast5, bool removeparam6, bool requirespred7, string value8, string ord9)
			: base(cust2, def3)
		{
			processorIdentifier = pool;
			State = TaskState.Queued;
			Operation = TaskOperation.Transfer;
			importerIdentifier = task;
			_ThreadIdentifier = pred;
			if (task != null)
			{
				Source = task.OrderBatchCreator();
			}
			if (pred != null)
			{
				Destination = pred.OrderBatchCreator();
			}
			else if (value8 != null)
			{
				Destination = value8;
			}
			RateReg();
			_MapperIdentifier = comparevis4;
			if (task != null)
			{
				Size = task.Size;
			}
			m_DescriptorIdentifier = PredicateCandidateProperty.PublishConfig().ChangeConfig(importerIdentifier);
			globalIdentifier = islast5;
			iteratorIdentifier = removeparam6;
			_DicIdentifier = requirespred7;
			if (string.IsNullOrEmpty(ord9))
			{
				if (cust2 != null && cust2.Account != null)
				{
					prototypeIdentifier = cust2.Account.Password;
				}
			}
			else
			{
				prototypeIdentifier = ord9;
			}
			if (globalIdentifier)
			{
				// Adds the same 96 that AddComparator adds to the upload's declared length when it
				// wraps the buffer in EncryptingStream, so the shown size matches the bytes sent.
				Size += 96;
			}
		}

		public ClientIdentifier(XmlNode last, InitializerBaseExpression b, IssuerObserverSchema serv)
			: base(null, b)
		{
			// Each read takes the first property element carrying that attribute, matching the
			// layout Save writes; a missing attribute throws because Value is read from a null
			// node.
			string value = last.SelectSingleNode("property/@State").Value;
			string text = last.SelectSingleNode("property/@Destination").Value;
			string text2 = last.SelectSingleNode("property/@Source").Value;
			string m_WriterIdentifier = last.SelectSingleNode("property/@SourceAccount").Value;
			string m_SizeIdentifier = last.SelectSingleNode("property/@SourceProvider").Value;
			string text3 = last.SelectSingleNode("property/@Size").Value;
			string m_CountIdentifier = last.SelectSingleNode("property/@DestAccount").Value;
			string m_ErrorIdentifier = last.SelectSingleNode("property/@DestProvider").Value;
			text = FacadeIdentifier.CompareStub(m_ErrorIdentifier, text);
			text2 = FacadeIdentifier.CompareStub(m_SizeIdentifier, text2);
			ReflectReg(PredicateCandidateProperty.PublishConfig().OrderConfig(m_ErrorIdentifier, m_CountIdentifier));
			m_DescriptorIdentifier = PredicateCandidateProperty.PublishConfig().OrderConfig(m_SizeIdentifier, m_WriterIdentifier);
			State = (TaskState)Enum.Parse(typeof(TaskState), value, true);
			// A task saved while active can't still be running after a reload, so it goes back to
			// Queued to be started again.
			if (State == TaskState.GettingLink || State == TaskState.Running)
			{
				State = TaskState.Queued;
			}
			Operation = TaskOperation.Transfer;
			Destination = text;
			Source = text2;
			Size = long.Parse(text3);
			_MapperIdentifier = false;
			processorIdentifier = serv;
			// Without a caller-supplied schema, a new one is created once per destination and
			// cached in the static dictionary for later tasks.
			if (serv == null)
			{
				if (m_ServiceIdentifier.ContainsKey(Destination))
				{
					processorIdentifier = m_ServiceIdentifier[Destination];
				}
				else
				{
					processorIdentifier = new IssuerObserverSchema(null, new List<PrototypeCode>(), ConflictOptions.NotSelected);
					processorIdentifier.ConnectParser(true);
					m_ServiceIdentifier[Destination] = processorIdentifier;
				}
			}
			if (State == TaskState.Completed)
			{
				Progress = 100;
				PrintReg(Size);
			}
			RateReg();
		}

		public override void Start()
		{
			Retries++;
			// Encryption with no password yet: OK stores the password and options on the
			// destination account, and Cancel or an empty password switches encryption off for
			// this task.
			if (globalIdentifier && (string.IsNullOrEmpty(prototypeIdentifier) || prototypeIdentifier.Length == 0))
			{
				using (FormEncryptionSettings passwordDialog = new FormEncryptionSettings(CalcReg().Account.Password, iteratorIdentifier, _DicIdentifier, CalcReg().Account.PushMock(), false))
				{
					if (passwordDialog.ShowDialog() == DialogResult.OK)
					{
						CalcReg().Account.Password = passwordDialog.Password;
						CalcReg().Account.PrepareMock(passwordDialog.GetSavePassword());
						iteratorIdentifier = passwordDialog.EncryptFileNames;
						_DicIdentifier = passwordDialog.EncryptFolderNames;
						prototypeIdentifier = passwordDialog.Password;
						if (string.IsNullOrEmpty(passwordDialog.Password))
						{
							globalIdentifier = false;
						}
					}
					else
					{
						globalIdentifier = false;
					}
				}
			}
			State = TaskState.GettingLink;
			RateReg();
			ThreadPool.QueueUserWorkItem(AddComparator, _ThreadIdentifier);
		}

		private void AddComparator(object config)
		{
			SetReg("");
			// A fresh buffer each attempt, because TestComparator closes and drops the previous
			// one when an upload ends.
			helperIdentifier = new CircularBufferStream(262144);
			long m_LengthIdentifier = 0L;
			serializerIdentifier = false;
			try
			{
				if (importerIdentifier == null)
				{
					// Restored tasks carry only the Source path, so the item is looked up here; a
					// null result ends the task with an error.
					importerIdentifier = (MapperCode)m_DescriptorIdentifier.LoginAuthentication(Source);
				}
				if (importerIdentifier == null)
				{
					PublishComparator("Source file not found");
					return;
				}
				if (_ThreadIdentifier == null)
				{
					// The lock makes lookup-then-create one step for all tasks locking the same
					// object, so parallel tasks don't each create the same destination folder.
					lock (CalcReg())
					{
						if (Destination == null)
						{
							PublishComparator("Destination folder not found");
							return;
						}
						// Destinations ending in .cl2 always take the plain lookup and create
						// pair, even when folder names are encrypted.
						if (globalIdentifier && _DicIdentifier && !string.IsNullOrEmpty(prototypeIdentifier) && !Destination.EndsWith(".cl2"))
						{
							_ThreadIdentifier = CalcReg().AssetAuthentication(Destination, prototypeIdentifier);
							if (_ThreadIdentifier == null)
							{
								_ThreadIdentifier = CalcReg().CallAuthentication(Destination, prototypeIdentifier);
							}
						}
						else
						{
							_ThreadIdentifier = CalcReg().PushAuthentication(Destination);
							if (_ThreadIdentifier == null)
							{
								_ThreadIdentifier = CalcReg().PrintAuthentication(Destination);
							}
						}
					}
					if (_ThreadIdentifier != null)
					{
						if (processorIdentifier == null)
						{
							processorIdentifier = new IssuerObserverSchema(_ThreadIdentifier, new List<PrototypeCode>
							{
								importerIdentifier
							}, ConflictOptions.NotSelected);
						}
						else
						{
							processorIdentifier.EnableParser(_ThreadIdentifier, importerIdentifier);
						}
					}
				}
				if (_ThreadIdentifier == null)
				{
					PublishComparator("Destination folder not found");
					return;
				}
				string m_NameIdentifier = importerIdentifier.Name;
				// The reader may rewrite the name passed by ref; the later conflict checks and the
				// upload use that rewritten name.
				m_FieldIdentifier = importerIdentifier.WriteBatchCreator(ref m_NameIdentifier);
				m_FieldIdentifier.DeleteMock(ViewComparator);
				m_FieldIdentifier.GetMock(FillComparator);
				string text2;
				int m_DataIdentifier;
				Stream serializationStream;
				long m_SizeIdentifier;
				ConflictOptions m_CloudEncodedIdentifier = processorIdentifier.ResetParser(importerIdentifier);
				// Stop or Cancel may have run while the conflict choice was pending, so the task
				// quits without touching the state they set.
				if (State == TaskState.Paused || State == TaskState.Cancelled || serializerIdentifier)
				{
					return;
				}
				if (m_CloudEncodedIdentifier == ConflictOptions.Cancel)
				{
					State = TaskState.Cancelled;
					return;
				}
				if (m_CloudEncodedIdentifier == ConflictOptions.Skip)
				{
					State = TaskState.Cancelled;
					return;
				}
				switch (m_CloudEncodedIdentifier)
				{
				case ConflictOptions.Rename:
					m_NameIdentifier = FacadeIdentifier.RemoveIndexer(_ThreadIdentifier, m_NameIdentifier);
					break;
				case ConflictOptions.OnlyNewer:
					{
						MapperCode existingFile = _ThreadIdentifier.InitMap(m_NameIdentifier);
						if (existingFile != null)
						{
							DateTime sourceTime = importerIdentifier.WriteMock();
							DateTime sourceTicks = importerIdentifier.WriteMock();
							// Subtracting Ticks % 10000000 drops the sub-second part (10,000,000
							// ticks per second), so 12:00:05.7 and 12:00:05.2 both become
							// 12:00:05, compare as equal, and the copy is skipped.
							sourceTime = sourceTime.AddTicks(-sourceTicks.Ticks % 10000000L);
							DateTime t1 = sourceTime.ToLocalTime();
							DateTime existingTime = existingFile.WriteMock();
							DateTime existingTicks = existingFile.WriteMock();
							existingTime = existingTime.AddTicks(-existingTicks.Ticks % 10000000L);
							DateTime t2 = existingTime.ToLocalTime();
							if (t1 <= t2)
							{
								State = TaskState.Cancelled;
								RemoveConfig();
								return;
							}
						}
						break;
					}
				}
				State = TaskState.Running;
				_ListenerIdentifier = DateTime.Now;
				// MinValue guarantees the first progress event passes the 300 ms throttle in
				// ListComparator.
				paramIdentifier = DateTime.MinValue;
				m_SizeIdentifier = importerIdentifier.Size;
				if (importerIdentifier is MappingDispatcherSerializer)
				{
					m_SizeIdentifier = (importerIdentifier as MappingDispatcherSerializer).LogoutProperty();
				}
				if (m_FieldIdentifier.ViewBatchCreator(helperIdentifier, m_LengthIdentifier))
				{
					helperIdentifier.SetLength(m_SizeIdentifier);
					text2 = m_NameIdentifier;
					if (text2.EndsWith(".cloudencoded") || text2.EndsWith(".cloudencoded2"))
					{
						globalIdentifier = false;
					}
					if (globalIdentifier && !string.IsNullOrEmpty(prototypeIdentifier))
					{
						if (!iteratorIdentifier)
						{
							text2 += ".cloudencoded";
						}
						else
						{
							// The whole name plus the "-vrfy-" marker is encrypted, and '+' and
							// '/' are replaced, so the result contains no path separator; without
							// name encryption, "a.txt" just becomes "a.txt.cloudencoded".
							text2 = StringEncryption.Encrypt(text2 + "-vrfy-", prototypeIdentifier).Replace("+", "_").Replace("/", "-") + ".cloudencoded2";
						}
					}
					m_DataIdentifier = 0;
					if (globalIdentifier && !string.IsNullOrEmpty(prototypeIdentifier))
					{
						serializationStream = new EncryptingStream(helperIdentifier, globalIdentifier, prototypeIdentifier);
						m_DataIdentifier = 96;
					}
					else
					{
						serializationStream = helperIdentifier;
					}
					// The declared length is the source size plus 96 when encrypting, e.g. 1000
					// bytes are announced as 1096.
					m_AlgoIdentifier = _ThreadIdentifier.CompareBatchCreator(serializationStream, text2, m_SizeIdentifier + m_DataIdentifier, importerIdentifier.CollectMock(), importerIdentifier.WriteMock(), "");
					if (m_AlgoIdentifier == null)
					{
						PublishComparator("Destination folder not found");
						if (m_FieldIdentifier != null)
						{
							m_FieldIdentifier.Cancel();
						}
						return;
					}
					m_AlgoIdentifier.RegisterCallback(TestComparator);
					m_AlgoIdentifier.CloneCallback(AddBatchProxy);
					m_AlgoIdentifier.UpdateCallback(ListComparator);
					bool m_LockedIdentifier = true;
					// Default message, replaced by the exception text when starting the upload
					// throws.
					string text3 = RuleListenerFilter.MoveTest().InterruptTest("ERRORCONNECTING");
					try
					{
						m_LockedIdentifier = m_AlgoIdentifier.SortBatchCreator();
					}
					catch (Exception ex)
					{
						text3 = ex.Message;
						m_LockedIdentifier = false;
					}
					if (!m_LockedIdentifier)
					{
						PublishComparator(text3);
						if (m_FieldIdentifier != null)
						{
							m_FieldIdentifier.Cancel();
						}
					}
				}
				else if (serializerIdentifier)
				{
					State = TaskState.Cancelled;
					PublishComparator("");
				}
				else
				{
					PublishComparator(RuleListenerFilter.MoveTest().InterruptTest("ERRORCONNECTING"));
				}
			}
			catch (Exception ex)
			{
				PublishComparator(ex.Message);
			}
		}

		private void ListComparator(object task, CustomerSchema b)
		{
			if (_ListenerIdentifier == DateTime.MinValue)
			{
				_ListenerIdentifier = DateTime.UtcNow;
			}
			// Updates are published at most every 300 ms, plus once at 100 so the final value is
			// never lost to the throttle.
			if (DateTime.UtcNow - paramIdentifier > new TimeSpan(0, 0, 0, 0, 300) || b._MessageSchema == 100)
			{
				Progress = b._MessageSchema;
				Size = b.managerSchema;
				PrintReg(b.m_DecoratorSchema);
				_ErrorIdentifier = b.writerSchema;
				RateReg();
				RevertConfig();
				paramIdentifier = DateTime.UtcNow;
			}
		}

		protected void PublishComparator(string def)
		{
			// A cancel that lands while the task is still Queued becomes Cancelled instead of an
			// error.
			if (State == TaskState.Queued && serializerIdentifier)
			{
				State = TaskState.Cancelled;
				RateReg();
			}
			else if (State != TaskState.Paused && State != TaskState.Cancelled)
			{
				// Keeps the first error message: a later error overwrites it only when none is
				// stored yet. Paused and Cancelled are never turned into Error.
				if (State != TaskState.Error || string.IsNullOrEmpty(DisableReg()))
				{
					SetReg(def);
				}
				State = TaskState.Error;
				RateReg();
			}
		}

		protected virtual void AddBatchProxy(object reference, AsyncCompletedEventArgs pol)
		{
			State = TaskState.Completing;
			RateReg();
		}

		private void TestComparator(object last, AsyncCompletedEventArgs caller)
		{
			// Runs when the upload ends and resets transfer speed data and the buffer whatever the
			// outcome.
			_ErrorIdentifier = 0L;
			expressionIdentifier.Clear();
			Speed = 0.0;
			if (helperIdentifier != null)
			{
				helperIdentifier.Close();
			}
			helperIdentifier = null;
			if (!caller.Cancelled)
			{
				if (caller.Error == null)
				{
					Progress = 100;
					// Only when the flag given as comparevis4 is set is the source item handed to
					// the source side's FillGetter after a successful copy.
					if (_MapperIdentifier)
					{
						m_DescriptorIdentifier.FillGetter(new PrototypeCode[] { importerIdentifier });
					}
					State = TaskState.Completed;
					m_AlgoIdentifier.PostBatchDescriptor(this);
					if (m_AlgoIdentifier.PrintCallback())
					{
						_ThreadIdentifier.Refresh();
					}
					RateReg();
				}
				else
				{
					if (m_FieldIdentifier != null)
					{
						m_FieldIdentifier.Cancel();
					}
					PublishComparator(caller.Error.Message);
				}
				// Success and failure both end with these two calls; a cancelled upload skips
				// them.
				RemoveConfig();
				CalcReg().UpdateAuthentication(Size);
			}
			else
			{
				// Keeps Paused and Error, so a Stop shows as Paused rather than Cancelled once the
				// upload reports its end.
				if (State != TaskState.Paused && State != TaskState.Error)
				{
					State = TaskState.Cancelled;
				}
				RateReg();
			}
			// Dropping both references lets Cancel and Stop see that no transfer is active.
			m_AlgoIdentifier = null;
			m_FieldIdentifier = null;
		}

		private void FillComparator(object setup, CustomerSchema map)
		{
		}

		private void ViewComparator(object task, AsyncCompletedEventArgs visitor)
		{
			// Reader ended by cancellation: the flag is set before cancelling the upload, so the
			// upload's failure is reported as a cancel.
			if (visitor.Cancelled)
			{
				if (m_AlgoIdentifier != null)
				{
					serializerIdentifier = true;
					m_AlgoIdentifier?.Cancel();
				}
				if (State != TaskState.Paused && State != TaskState.Error)
				{
					State = TaskState.Cancelled;
				}
				RateReg();
			}
			else if (visitor.Error != null)
			{
				if (State != TaskState.Error)
				{
					PublishComparator(visitor.Error.Message);
				}
				if (m_AlgoIdentifier != null)
				{
					serializerIdentifier = true;
					m_AlgoIdentifier?.Cancel();
				}
			}
			// Runs on every reader outcome, including normal completion.
			helperIdentifier?.PopParser();
		}

		public override void Cancel()
		{
			// Tasks that aren't transferring are cancelled at once.
			if (State == TaskState.Queued || State == TaskState.Error || State == TaskState.Paused)
			{
				State = TaskState.Cancelled;
			}
			if (State != TaskState.Completed)
			{
				if (State == TaskState.Running || State == TaskState.GettingLink)
				{
					// With a reader running, only the flag and the reader's cancel are set here;
					// the final state comes from the reader and upload callbacks.
					if (m_FieldIdentifier != null)
					{
						serializerIdentifier = true;
						m_FieldIdentifier.Cancel();
					}
					else
					{
						State = TaskState.Cancelled;
						RateReg();
					}
				}
				else if (State == TaskState.Error)
				{
					State = TaskState.Paused;
				}
				RateReg();
			}
		}

		public override bool ChangeBatchProxy()
		{
			// Only queued or active tasks can be paused.
			if (State != TaskState.Running && State != TaskState.GettingLink && State != TaskState.Queued)
			{
				return false;
			}
			return true;
		}

		public override bool PopBatchProxy()
		{
			if (State == TaskState.Paused)
			{
				return true;
			}
			return false;
		}

		public override void Stop()
		{
			if (ChangeBatchProxy())
			{
				State = TaskState.Paused;
				RateReg();
				// Cancelling the reader ends the transfer; the callbacks leave the Paused state as
				// it is.
				if (m_FieldIdentifier != null)
				{
					m_FieldIdentifier.Cancel();
				}
			}
		}

		public override void Resume()
		{
			if (PopBatchProxy())
			{
				// A paused task goes back to Queued and is not started here.
				State = TaskState.Queued;
				RateReg();
			}
		}

		public override bool ManageBatchProxy()
		{
			if (State != TaskState.Completed)
			{
				return true;
			}
			return false;
		}

		public override bool ResolveBatchProxy()
		{
			if (State != TaskState.Running && State != TaskState.GettingLink)
			{
				return true;
			}
			return false;
		}

		public override void DeleteBatchProxy()
		{
			Start();
		}

		/// <summary>
		/// Writes one Task element whose attributes the XML constructor reads back. Account and
		/// provider share one property element for each side. The element is appended only at the
		/// end, so any exception leaves nothing partial in tasks.
		/// </summary>
		public override void Save(XmlElement tasks)
		{
			try
			{
				XmlDocument ownerDocument = tasks.OwnerDocument;
				XmlElement xmlElement = ownerDocument.CreateElement("Task");
				XmlAttribute xmlAttribute = ownerDocument.CreateAttribute("type");
				xmlAttribute.Value = "Transfer";
				xmlElement.Attributes.Append(xmlAttribute);
				XmlElement xmlElement2 = ownerDocument.CreateElement("property");
				xmlAttribute = ownerDocument.CreateAttribute("State");
				xmlAttribute.Value = State.ToString();
				xmlElement2.Attributes.Append(xmlAttribute);
				xmlElement.AppendChild(xmlElement2);
				xmlElement2 = ownerDocument.CreateElement("property");
				xmlAttribute = ownerDocument.CreateAttribute("Destination");
				xmlAttribute.Value = Destination;
				xmlElement2.Attributes.Append(xmlAttribute);
				xmlElement.AppendChild(xmlElement2);
				xmlElement2 = ownerDocument.CreateElement("property");
				xmlAttribute = ownerDocument.CreateAttribute("Source");
				xmlAttribute.Value = Source;
				xmlElement2.Attributes.Append(xmlAttribute);
				xmlElement.AppendChild(xmlElement2);
				xmlElement2 = ownerDocument.CreateElement("property");
				xmlAttribute = ownerDocument.CreateAttribute("Size");
				xmlAttribute.Value = Size.ToString();
				xmlElement2.Attributes.Append(xmlAttribute);
				xmlElement.AppendChild(xmlElement2);
				xmlElement2 = ownerDocument.CreateElement("property");
				xmlAttribute = ownerDocument.CreateAttribute("DestAccount");
				xmlAttribute.Value = CalcReg().Account.Name;
				xmlElement2.Attributes.Append(xmlAttribute);
				xmlAttribute = ownerDocument.CreateAttribute("DestProvider");
				xmlAttribute.Value = CalcReg().Account.Provider;
				xmlElement2.Attributes.Append(xmlAttribute);
				xmlElement.AppendChild(xmlElement2);
				xmlElement2 = ownerDocument.CreateElement("property");
				xmlAttribute = ownerDocument.CreateAttribute("SourceAccount");
				xmlAttribute.Value = m_DescriptorIdentifier.Account.Name;
				xmlElement2.Attributes.Append(xmlAttribute);
				xmlAttribute = ownerDocument.CreateAttribute("SourceProvider");
				xmlAttribute.Value = m_DescriptorIdentifier.Account.Provider;
				xmlElement2.Attributes.Append(xmlAttribute);
				xmlElement.AppendChild(xmlElement2);
				tasks.AppendChild(xmlElement);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Destination provider icon, or null when there is no destination account object.
		/// </summary>
		public override Image DisableBatchProxy()
		{
			if (CalcReg() != null)
			{
				return CalcReg().Provider.PublishMap();
			}
			return null;
		}

		/// <summary>
		/// Source provider icon, or null for a task without a source tokenizer.
		/// </summary>
		public override Image IncludeBatchProxy()
		{
			if (m_DescriptorIdentifier == null)
			{
				return null;
			}
			return m_DescriptorIdentifier.Provider.PublishMap();
		}

		public override string CustomizeBatchProxy()
		{
			if (CalcReg() == null)
			{
				return "";
			}
			// Destination account's display name, or "" when there is none.
			return CalcReg().Account.DisplayName;
		}

		public override string NewBatchProxy()
		{
			if (m_DescriptorIdentifier == null)
			{
				return null;
			}
			// Source account's display name; null, not "", when there is no source tokenizer.
			return m_DescriptorIdentifier.Account.DisplayName;
		}
	}
}
