/*
 * Compares one or more source/destination folder pairs, builds a collection of sync tasks from
 * them, runs those tasks on a scheduler thread, and renders HTML summary reports. SortDecorator
 * scans both sides of every pair and feeds each folder and file to the task collection in
 * eventMethod. CancelDecorator then starts WriteDecorator on its own thread. That loop picks
 * tasks, retries errored ones after a delay and handles their completion through ExcludeDecorator.
 * The cancel flag m_MappingMethod is shared by the comparison walk, the counting pass and the
 * scheduler. The active-task list m_ContainerMethod is guarded by locking on the list itself.
 * QueryManager reads the counters, timestamps and error list these phases leave behind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using System.Text;
using AirExplorer.Filter;
using CloudClient.Sync;
using AirExplorer.Lists;
using AirExplorer.Items;
using System.Web;
using CloudClient;
using AirExplorer.Resolver;
using Renci.Writers;
using Renci.Schemes;
using Renci.Common;
using Renci.Instances;
using Renci.Consumers;
using AirExplorer.Serialization;
using AirExplorer.Expressions;
using AirExplorer.Properties;
using AirExplorer.Listeners;
using AirExplorer.Annotations;
using AirExplorer.Licensing;

namespace AirExplorer.Services
{
	class QueueMethod
	{
		#region Members

		/// <summary>
		/// One IteratorMethod per pair given to the constructor. The comparison, the scheduler's
		/// start and end logging, and the report header all iterate it. RevertDecorator reads
		/// element 0, so it needs at least one pair.
		/// </summary>
		private List<IteratorMethod> _ContextMethod;
		/// <summary>
		/// Rules object supplying the filter, encryption settings, hash flag, name and description.
		/// The constructor sets a ResolverBaseExpression, and ForgotDecorator replaces it.
		/// </summary>
		private ValMethod _RulesMethod;

		/// <summary>
		/// Cancel flag. Cancel sets it; it is passed by ref to CodePredicate.MapServer;
		/// SortDecorator, CancelDecorator and RateManager clear it. The comparison walk, the
		/// counting pass and the scheduler loop all stop when it is true. The final log entry and
		/// the completion callbacks also depend on it.
		/// </summary>
		private bool m_MappingMethod;
		/// <summary>
		/// Tasks the scheduler has started and not yet removed. CancelDecorator creates it, so it
		/// is null before the first transfer. Most accesses lock on this list.
		/// </summary>
		private List<QueueUtilsInstance> m_ContainerMethod;
		/// <summary>
		/// Report title. While it is null, GetManager builds one from the comparison start time.
		/// </summary>
		private string composerMethod;

		/// <summary>
		/// Task collection produced by the comparison and enumerated as QueueUtilsInstance items.
		/// SortDecorator and RateManager replace it, so earlier tasks are dropped. It is also the
		/// lock object for ResolveWriter calls and for the report's error listing.
		/// </summary>
		public SetterModelConsumer eventMethod;

		/// <summary>
		/// True from CancelDecorator until WriteDecorator ends. While it is set, RateManager
		/// refuses to reset and Cancel stops running writers.
		/// </summary>
		private bool consumerMethod;
		/// <summary>
		/// True while SortDecorator is comparing. It is cleared on every path out of the
		/// comparison.
		/// </summary>
		private bool _PrinterMethod;
		/// <summary>
		/// Set at the start of SortDecorator. It is cleared only when the scan phase returns false,
		/// so it stays true when GetDecorator stops early.
		/// </summary>
		private bool m_AttrMethod;
		/// <summary>
		/// Pause switch set through SearchManager. While it is true, each scheduler pass only
		/// sleeps 333 ms and starts nothing.
		/// </summary>
		private bool m_ExceptionMethod;

		/// <summary>
		/// Bytes of all copy tasks, as summed by InterruptDecorator.
		/// </summary>
		private long m_ParserMethod;
		/// <summary>
		/// Number of tasks whose action is not NoAction, as counted by InterruptDecorator.
		/// </summary>
		private int _MerchantMethod;
		/// <summary>
		/// Tasks finished during the transfer. ExcludeDecorator and RemoveDecorator increment it
		/// under the list lock.
		/// </summary>
		private int m_GetterMethod;
		/// <summary>
		/// Bytes of completed tasks, added in ExcludeDecorator.
		/// </summary>
		private long m_AuthenticationMethod;

		/// <summary>
		/// Folders whose refresh failed, as (path, message) pairs. SortDecorator creates a new list
		/// each time, so it stays null until the first comparison.
		/// </summary>
		private List<KeyValuePair<string, string>> m_InvocationMethod;

		/// <summary>
		/// Comparison start time; also used in the default title.
		/// </summary>
		private DateTime structMethod;
		/// <summary>
		/// Transfer start time, set by CancelDecorator.
		/// </summary>
		private DateTime _ReaderMethod;
		/// <summary>
		/// Transfer end time, set when WriteDecorator leaves its loop.
		/// </summary>
		private DateTime _ConfigMethod;
		/// <summary>
		/// Comparison duration. It is only recorded when SortDecorator completes without stopping
		/// early.
		/// </summary>
		private TimeSpan _RegMethod;

		/// <summary>
		/// Number of times the scheduler restarted an errored task, reported as total retries.
		/// </summary>
		private int comparatorMethod;
		/// <summary>
		/// Status text showing the current path. MapServer may update it through its ref parameter.
		/// </summary>
		private string indexerMethod;

		private LogCompareEvents m_ConfigurationMethod;
		/// <summary>
		/// Completion callbacks. WriteDecorator runs them at the end unless the run was cancelled.
		/// </summary>
		private GlobalMethod m_StubMethod;
		/// <summary>
		/// Per-task callbacks, invoked from ExcludeDecorator and RemoveDecorator.
		/// </summary>
		private PublisherObserverSchema _FilterMethod;

		#endregion

		#region Properties

		public LogCompareEvents LogoutManager()
		{
			return this.m_ConfigurationMethod;
		}

		private void InstantiateManager(LogCompareEvents ident)
		{
			this.m_ConfigurationMethod = ident;
		}

		public Boolean CallManager()
		{
			return this.consumerMethod;
		}

		private void IncludeManager(Boolean islast)
		{
			this.consumerMethod = islast;
		}

		public Boolean InitManager()
		{
			return this._PrinterMethod;
		}
		private void NewManager(Boolean deletetask)
		{
			this._PrinterMethod = deletetask;
		}

		public Boolean SelectManager()
		{
			return this.m_AttrMethod;
		}
		private void DefineManager(Boolean containsconfig)
		{
			this.m_AttrMethod = containsconfig;
		}

		public Boolean InsertManager()
		{
			return this.m_ExceptionMethod;
		}
		public void SearchManager(Boolean islast)
		{
			this.m_ExceptionMethod = islast;
		}

		public Int64 PatchManager()
		{
			return this.m_ParserMethod;
		}

		private void PopManager(Int64 ident_offset)
		{
			this.m_ParserMethod = ident_offset;
		}

		public Int32 ReflectManager()
		{
			return this._MerchantMethod;
		}
		private void CreateManager(Int32 value_Ptr)
		{
			this._MerchantMethod = value_Ptr;
		}

		public Int32 VerifyManager()
		{
			return this.m_GetterMethod;
		}
		private void DestroyManager(Int32 previous_spec)
		{
			this.m_GetterMethod = previous_spec;
		}

		public Int64 SetManager()
		{
			return this.m_AuthenticationMethod;
		}
		private void ValidateManager(Int64 i_high)
		{
			this.m_AuthenticationMethod = i_high;
		}

		public List<KeyValuePair<string, string>> VisitManager()
		{
			return this.m_InvocationMethod;
		}

		private void AwakeManager(List<KeyValuePair<string, string>> param)
		{
			this.m_InvocationMethod = param;
		}

		public DateTime StopManager()
		{
			return this.structMethod;
		}

		private void StartManager(DateTime res)
		{
			this.structMethod = res;
		}

		public DateTime PostManager()
		{
			return this._ReaderMethod;
		}

		private void ResetManager(DateTime task)
		{
			this._ReaderMethod = task;
		}

		public DateTime EnableManager()
		{
			return this._ConfigMethod;
		}

		private void OrderManager(DateTime config)
		{
			this._ConfigMethod = config;
		}

		public TimeSpan InvokeManager()
		{
			return this._RegMethod;
		}

		private void ChangeManager(TimeSpan first)
		{
			this._RegMethod = first;
		}

		/// <summary>
		/// Transfer duration as end time minus transfer start time, e.g. 10:05:30 − 10:00:00 =
		/// 00:05:30. It is only meaningful after WriteDecorator has set the end time.
		/// </summary>
		public TimeSpan FlushManager()
		{
			return (this.EnableManager() - this.PostManager());
		}

		public Int32 ListManager()
		{
			return this.comparatorMethod;
		}

		private void PublishManager(Int32 next_i)
		{
			this.comparatorMethod = next_i;
		}

		public String FillManager()
		{
			return this.indexerMethod;
		}

		private void ViewManager(String spec)
		{
			this.indexerMethod = spec;
		}

		/// <summary>
		/// False when there is no task collection; otherwise the collection's RevertWriter decides.
		/// </summary>
		public Boolean MoveManager()
		{
			return this.eventMethod != null && this.eventMethod.RevertWriter();
		}

		/// <summary>
		/// When no title was given, this yields "Sync_" followed by the start time in the current
		/// culture's default format.
		/// </summary>
		public String GetManager()
		{
			string title = this.composerMethod;

			if (title == null)
				title = "Sync_" + this.StopManager().ToString();

			return title;
		}

		public int EncryptionLevel
		{
			get
			{
				return this._RulesMethod.EncryptionLevel;
			}
		}

		/// <summary>
		/// Lookup order: a non-empty password in the rules wins; otherwise the password reached
		/// through the given cloud item's SetupMap().RevertMap(); with no item, null.
		/// </summary>
		public string Password(PrototypeCode clouditem)
		{
			if (!string.IsNullOrEmpty(this._RulesMethod.EncryptionPassword))
				return this._RulesMethod.EncryptionPassword;

			if (clouditem != null)
				return clouditem.SetupMap().RevertMap().Password;

			return null;
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Last time CheckDecorator refreshed the writers. It starts at MinValue so the first check
		/// always runs.
		/// </summary>
		private DateTime visitorMethod = DateTime.MinValue;

		/// <summary>
		/// Wraps each key/value pair of endpoints through DeleteDecorator; a null list throws when
		/// enumerated. All state flags start false, and the log setting defaults to No.
		/// </summary>
		public QueueMethod(List<KeyValuePair<ExceptionDispatcherSerializer, ExceptionDispatcherSerializer>> first, string vis = null, LogCompareEvents c = LogCompareEvents.No)
		{
			this.composerMethod = vis;

			this._ContextMethod = new List<IteratorMethod>();

			foreach (KeyValuePair<ExceptionDispatcherSerializer, ExceptionDispatcherSerializer> rule in first)
				this.DeleteDecorator(rule.Key, rule.Value);

			this.eventMethod = new SetterModelConsumer(this);
			this._RulesMethod = new ResolverBaseExpression();

			this.m_MappingMethod = false;
			this.IncludeManager(false);
			this.SearchManager(false);
			this.DefineManager(false);
			this.InstantiateManager(c);
		}

		/// <summary>
		/// Builds one pair entry from both endpoints plus the QueueUtilsInstance.LogoutWriter
		/// result for each, and appends it to the pair list.
		/// </summary>
		void DeleteDecorator(ExceptionDispatcherSerializer info, ExceptionDispatcherSerializer second)
		{
			IteratorMethod ic = new IteratorMethod();
			ic.ConnectDecorator(info);
			ic.MapDecorator(second);
			ic.ListDecorator(QueueUtilsInstance.LogoutWriter(info));
			ic.FillDecorator(QueueUtilsInstance.LogoutWriter(second));

			this._ContextMethod.Add(ic);
		}

		/// <summary>
		/// Stores the name as the title and returns a RegistryListenerFilter built from that name,
		/// the pair list and the current rules.
		/// </summary>
		public RegistryListenerFilter MoveDecorator(string def)
		{
			this.composerMethod = def;

			return new RegistryListenerFilter(def, this._ContextMethod) { m_ConfigurationCollection = this._RulesMethod };
		}

		/// <summary>
		/// Runs the comparison. It returns true when the scan or the counting pass stopped early,
		/// and false when the comparison finished and its duration was recorded.
		/// </summary>
		public Boolean SortDecorator()
		{
			// Start time, an empty refresh-error list and the comparing flags are set before
			// scanning, so the report and status readers see the new run.
			this.StartManager(DateTime.Now);
			this.AwakeManager(new List<KeyValuePair<String, String>>());
			this.NewManager(true);
			this.DefineManager(true);

			// A fresh task collection means results of any earlier comparison are discarded.
			this.eventMethod = new SetterModelConsumer(this);

			this.m_MappingMethod = false;
			this.ViewManager("");

			if (!GetDecorator())
			{
				this.DefineManager(false);

				this.ViewManager("Comparing...");
				// Passing the rules makes every task re-apply them through InitWriter before being
				// counted.
				this.InterruptDecorator(this._RulesMethod);

				if (this.m_MappingMethod)
				{
					this.NewManager(false);

					return true;
				}

				this.NewManager(false);
				// The duration is recorded only on the path that finished normally.
				this.ChangeManager(DateTime.Now - this.StopManager());
				this.ViewManager("");

				return false;
			}
			else
				return true;
		}

		/// <summary>
		/// Scans in two phases. First, cloud folders are grouped by their SetupMap().RevertMap()
		/// value, and each group runs on a thread-pool work item; groups run in parallel and the
		/// folders inside a group run in order. If no work item set the flag b, each pair is then
		/// walked sequentially with ReadDecorator, first in one direction and then the other. The
		/// method returns true when either phase stopped early.
		/// </summary>
		private bool GetDecorator()
		{
			// Raising the pool minimum lets many group work items start at once instead of waiting
			// for the pool to grow.
			ThreadPool.SetMinThreads(48, 48);
			Dictionary<SerializerPredicate, List<AccountTokenList>> d = new Dictionary<SerializerPredicate, List<AccountTokenList>>();

			foreach (IteratorMethod pair in this._ContextMethod)
			{
				// Both endpoints of a pair can be cloud folders. Each lands in the list for its
				// own key, e.g. pairs A(X)↔local and B(X)↔C(Y) give X:[A,B] and Y:[C].
				if (pair.OrderDecorator() is AccountTokenList)
					if (d.ContainsKey((pair.OrderDecorator() as AccountTokenList).SetupMap().RevertMap()))
						d[(pair.OrderDecorator() as AccountTokenList).SetupMap().RevertMap()].Add((pair.OrderDecorator() as AccountTokenList));
					else
						d[(pair.OrderDecorator() as AccountTokenList).SetupMap().RevertMap()] = new List<AccountTokenList> { pair.OrderDecorator() as AccountTokenList };

				if (pair.ChangeDecorator() is AccountTokenList)
					if (!d.ContainsKey((pair.ChangeDecorator() as AccountTokenList).SetupMap().RevertMap()))
						d[(pair.ChangeDecorator() as AccountTokenList).SetupMap().RevertMap()] = new List<AccountTokenList> { pair.ChangeDecorator() as AccountTokenList };
					else
						d[(pair.ChangeDecorator() as AccountTokenList).SetupMap().RevertMap()].Add(pair.ChangeDecorator() as AccountTokenList);
			}

			List<ManualResetEvent> finishes = new List<ManualResetEvent>();

			bool b = false;
			// Passed unchanged to every CodePredicate.
			int depCode = 4;

			foreach (KeyValuePair<SerializerPredicate, List<AccountTokenList>> dCont in d)
			{
				ManualResetEvent e = new ManualResetEvent(false);

				// Each work item gets its own group and event, because a foreach variable is fresh
				// per iteration in C# 5 and later.
				ThreadPool.QueueUserWorkItem(delegate
				{
					foreach (AccountTokenList fCont in dCont.Value)
					{
						if (!b)
						{
							// With SyncOnlyRoot set, a folder is only refreshed through PopMap,
							// and MapServer is not called.
							if (this._RulesMethod.Filter.SyncOnlyRoot)
								fCont.PopMap();
							else
							{
								CodePredicate cp = new CodePredicate(depCode);
								// Because of the short-circuit, once b is true no further
								// MapServer calls happen in this item. Other items check b before
								// each folder.
								b = b || cp.MapServer(fCont, ref this.indexerMethod, ref this.m_MappingMethod, this._RulesMethod.Filter);
							}
						}
					}

					e.Set();
				});

				finishes.Add(e);
			}

			// The caller thread blocks here until every group's work item has signalled.
			if (finishes.Count > 0)
			{
				foreach (ManualResetEvent e in finishes)
					e.WaitOne();
			}

			// The sequential walk runs only when no MapServer call returned true.
			if (!b)
			{
				foreach (IteratorMethod pair in this._ContextMethod)
				{
					b = ReadDecorator(true, pair);

					if (b)
						break;

					b = ReadDecorator(false, pair);

					if (b)
						break;
				}

				// Clears the comparing flag here because SortDecorator does not clear it when this
				// method returns true.
				if (b)
					this.NewManager(false);

				return b;
			}
			else
			{
				this.NewManager(false);

				return true;
			}
		}

		/// <summary>
		/// Sets the cancel flag first so the comparison and scheduler loops stop at their next
		/// check. If a transfer is running, the active tasks are copied under the lock and their
		/// writers are cancelled without holding it.
		/// </summary>
		public void Cancel()
		{
			this.m_MappingMethod = true;

			if (this.CallManager())
			{
				List<QueueUtilsInstance> tasks;

				lock (m_ContainerMethod)
				{
					tasks = new List<QueueUtilsInstance>(m_ContainerMethod);
				}

				foreach (QueueUtilsInstance task in tasks)
				{
					if (task.VerifyWriter() != null && task.VerifyWriter().ManageBatchProxy())
						task.VerifyWriter().Cancel(); // Make sure it's raised after setting cancel to true
				}
			}
		}

		#endregion

		#region Methods
		/// <summary>
		/// Replaces the rules. By default it then re-applies them to every task and recounts
		/// actions and bytes.
		/// </summary>
		public void ForgotDecorator(ValMethod instance, Boolean isvis = true)
		{
			this._RulesMethod = instance;

			if (isvis)
				this.InterruptDecorator(instance);
		}

		/// <summary>
		/// A non-null argument only switches on re-applying the rules; InitWriter always receives
		/// the field. Example: CopyToRight 100 bytes, DeleteLeft 50, NoAction 10 gives a count of 2
		/// and 100 bytes. A cancel stops the loop, and the partial totals are still stored.
		/// </summary>
		public void InterruptDecorator(ValMethod value = null)
		{
			Int32 value_1 = 0;
			Int64 value_2 = 0;

			foreach (QueueUtilsInstance statut in this.eventMethod)
			{
				if (value != null)
					statut.InitWriter(this._RulesMethod);

				if (statut.SyncActionValue != SyncAction.NoAction)
					value_1++;

				if (statut.SyncActionValue == SyncAction.CopyToLeft || statut.SyncActionValue == SyncAction.CopyToRight)
					value_2 += statut.MapWriter();

				this.ViewManager(statut.UpdateWriter());

				if (this.m_MappingMethod)
					break;
			}

			this.PopManager(value_2);
			this.CreateManager(value_1);
		}

		public ValMethod ComputeDecorator()
		{
			return this._RulesMethod;
		}

		/// <summary>
		/// Walks one endpoint's tree breadth-first with a queue. The flag picks which endpoint is
		/// walked (fi) and which is the other side (si). Each folder is refreshed, then it and its
		/// files go to ResolveWriter under the task-collection lock. Returns true only when the
		/// cancel flag is seen after a folder. It returns false otherwise, including when the
		/// endpoint is neither supported type.
		/// </summary>
		private Boolean ReadDecorator(Boolean extractinstance, IteratorMethod b)
		{
			var fi = extractinstance ? b.OrderDecorator() : b.ChangeDecorator();
			var si = extractinstance ? b.ChangeDecorator() : b.OrderDecorator();

			if (fi is AccountTokenList)
			{
				Queue<AccountTokenList> folders = new Queue<AccountTokenList>();

				AccountTokenList folder = fi as AccountTokenList;

				folders.Enqueue(folder);

				while (folders.Count > 0)
				{
					folder = folders.Dequeue();

					try
					{
						// A result that tests false through ServerModelConsumer's own ! operator
						// adds the path and SetMock() text to the refresh-error list. An exception
						// is only logged at Detailed level, and the folder is still resolved and
						// descended into.
						ServerModelConsumer result = folder.PopMap();

						if (!result)
							VisitManager().Add(new KeyValuePair<String, String>(folder.OrderBatchCreator(), result.SetMock()));
					}
					catch (System.Exception ex)
					{
						BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, "Error refreshing folder " + folder.Name + ": " + ex.Message);
					}

					this.ViewManager(folder.OrderBatchCreator());

					// The same lock is taken by QueryManager while it lists tasks.
					lock (this.eventMethod)
					{
						this.eventMethod.ResolveWriter(folder, fi, extractinstance, si);
					}

					// The cancel flag is checked after the folder itself is resolved and before
					// its files.
					if (this.m_MappingMethod)
						return true;

					// A null Files list skips both the files and the subfolders of this folder.
					if (folder.Files != null)
					{
						foreach (MapperCode a in folder.Files)
						{
							lock (this.eventMethod)
							{
								this.eventMethod.ResolveWriter(a, fi, extractinstance, si);
							}
						}

						foreach (AccountTokenList subfolder in folder.DestroyMap())
						{
							if (_RulesMethod.Filter != null)
							{
								if (_RulesMethod.Filter.FilterWhileComparing || _RulesMethod.Filter.SyncOnlyRoot)
								{
									// Builds the path relative to the walked root with forward
									// slashes, e.g. root "/Docs" and subfolder "/Docs/Old" give
									// "/Old". A subfolder the filter accepts is never queued, so
									// its whole subtree is skipped.
									string ident_2 = subfolder.OrderBatchCreator().Remove(0, fi.OrderBatchCreator().Length).Replace('\\', '/');
									String erThis;

									if (_RulesMethod.Filter.PrepareMessage(ident_2, out erThis))
										continue;
									else
										folders.Enqueue(subfolder);

									continue;
								}
							}

							folders.Enqueue(subfolder);
						}
					}
				}
			}
			else if (fi is InitializerAttributeService)
			{
				Queue<InitializerAttributeService> folders = new Queue<InitializerAttributeService>();

				InitializerAttributeService folder = fi as InitializerAttributeService;

				folders.Enqueue(folder);

				while (folders.Count > 0)
				{
					folder = folders.Dequeue();

					try
					{
						// A refresh failure records the message, still resolves the folder, and
						// then moves on without checking cancel or walking its children.
						folder.Refresh(true);
					}
					catch (System.Exception ex)
					{
						this.VisitManager().Add(new KeyValuePair<String, String>(folder.OrderBatchCreator(), ex.Message));

						lock (this.eventMethod)
							this.eventMethod.ResolveWriter(folder, fi, extractinstance, si);

						continue;
					}

					this.ViewManager(folder.OrderBatchCreator());

					lock (this.eventMethod)
						this.eventMethod.ResolveWriter(folder, fi, extractinstance, si);

					if (this.m_MappingMethod)
						return true;
					
					foreach (InfoObserverSchema file in folder.Files)
					{
						lock (this.eventMethod)
							this.eventMethod.ResolveWriter(file, fi, extractinstance, si);
					}

					foreach (InitializerAttributeService subfolder in folder.ResetTests())
					{
						if (_RulesMethod.Filter != null)
						{
							if (_RulesMethod.Filter.FilterWhileComparing || _RulesMethod.Filter.SyncOnlyRoot)
							{
								string path = fi.OrderBatchCreator();
								int pathlen = fi.OrderBatchCreator().Length;
								// A drive root such as "C:\" already ends in a separator.
								// Shortening the cut by one keeps a leading slash: "C:\Data" gives
								// "/Data", just as root "C:\Work" with "C:\Work\A" gives "/A".
								if (path.Length == 3 && path.EndsWith(@"\"))
									pathlen--;

								string ident_2 = subfolder.OrderBatchCreator().Remove(0, pathlen).Replace('\\', '/');
								String erThis;

								if (_RulesMethod.Filter.PrepareMessage(ident_2, out erThis))
									continue;
								else
									folders.Enqueue(subfolder);

								continue;
							}
						}

						folders.Enqueue(subfolder);
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Starts the transfer phase. It records the start time and clears the cancel flag and the
		/// completed, bytes and retry counters. It replaces the active list and marks the transfer
		/// running, then starts WriteDecorator on a new thread and returns at once. A new Thread is
		/// foreground by default.
		/// </summary>
		public void CancelDecorator()
		{
			this.ResetManager(DateTime.Now);

			this.m_MappingMethod = false;
			this.DestroyManager(0);
			this.ValidateManager(0);
			this.PublishManager(0);

			if (this.m_ContainerMethod != null)
				this.m_ContainerMethod.Clear();

			this.IncludeManager(true);

			this.m_ContainerMethod = new List<QueueUtilsInstance>();

			Thread th = new Thread(WriteDecorator);

			th.Start();
		}

		/// <summary>
		/// Returns the first errored task that may be retried now. A task without a writer
		/// qualifies at once. Otherwise the wait is 7 s, or 20 s per retry capped at 60 s when the
		/// error text has one of the listed codes or phrases. For example, 2 retries gives 40 s, 4
		/// retries gives 60 s and 0 retries gives 0 s. StartReg() is compared with UtcNow, so it is
		/// treated as UTC.
		/// </summary>
		private QueueUtilsInstance RunDecorator()
		{
			lock (m_ContainerMethod)
			{
				foreach (QueueUtilsInstance item in m_ContainerMethod)
				{
					if (item.State == TaskState.Error)
					{
						if (item.VerifyWriter() == null)
							return item;

						int cseconds = 7;

						if (item.VerifyWriter().DisableReg().Contains("500") || item.VerifyWriter().DisableReg().Contains("502") || item.VerifyWriter().DisableReg().Contains("503") || item.VerifyWriter().DisableReg().Contains("504") || item.VerifyWriter().DisableReg().Contains("Service is temporarily unavailable"))
						{
							if ((cseconds = 20 * item.VerifyWriter().Retries) > 60)
								cseconds = 60;
						}

						TimeSpan tpassed = new TimeSpan(0, 0, cseconds);

						if (DateTime.UtcNow - item.VerifyWriter().StartReg() > tpassed)
							return item;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Scheduler loop for the transfer thread. Each pass counts active tasks per AwakeWriter()
		/// key and asks the task collection for the next task. When nothing is offered and the
		/// collection is not busy, an errored task is retried or dropped, or the loop ends once no
		/// work is left. At exit it logs the final state, clears the running flag, stamps the end
		/// time and, unless cancelled, runs the completion callbacks.
		/// </summary>
		public void WriteDecorator()
		{
			foreach (IteratorMethod pair in _ContextMethod)
			{
				BridgeTokenLicense.CalcProducer().UpdateProducer(BridgeTokenLicense.LogImportance.Normal, "SyncTask", 
					FacadeIdentifier.DeleteIndexer(TaskState.GettingLink), "", pair.AddDecorator(), pair.TestDecorator());
			}

			while (!this.m_MappingMethod)
			{
				if (this.InsertManager())
					Thread.Sleep(333);
				else
				{
					PredicateCandidateProperty.PublishConfig().DeleteConfig().PublishProducer();

					bool thinkSomethingHappened = true;

					var running = new Dictionary<int, int>();

					QueueUtilsInstance queueItemItem = null;
					bool busy = false;
					bool hasPending;

					lock (m_ContainerMethod)
					{
						// Example: two active tasks with key 1 and one with key 2 give {1:2, 2:1},
						// which CountWriter uses to pick the next task and report busy and pending
						// state.
						running = m_ContainerMethod
							.Where(q => q.State == TaskState.GettingLink || q.State == TaskState.Running)
							.GroupBy(g => g.AwakeWriter())
							.ToDictionary(g => g.Key, g => g.Count());

						queueItemItem = this.eventMethod.CountWriter(running, out busy, out hasPending);
					}

					// Select another task to run only if there is no errored task that can retry, because they have higher priority
					if (queueItemItem == null && !busy)
					{
						lock (m_ContainerMethod)
						{
							queueItemItem = this.RunDecorator();
						}

						if (queueItemItem != null)
						{
							// The configured "Retries" value, default 6, plus one; with the
							// default a task is restarted while it has fewer than 7 retries.
							int retries = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("Retries", 6) + 1;

							if (queueItemItem.VerifyWriter().Retries < retries)
							{
								int backup_porcesses = ListManager();

								PublishManager(backup_porcesses + 1);

								// A restarted task skips the normal start path for this pass.
								queueItemItem.State = TaskState.Running;
								queueItemItem.VerifyWriter().Start();
								Thread.Sleep(333);
								continue;
							}
							else
							{
								// A task past the retry limit leaves the active list, so
								// RunDecorator never offers it again.
								lock (m_ContainerMethod)
								{
									this.m_ContainerMethod.Remove(queueItemItem);
									queueItemItem.CancelWriter(this.ExcludeDecorator);
								}

								queueItemItem = null;
							}
						}

						// The loop ends only when no task is active and CountWriter reported
						// nothing pending.
						if (m_ContainerMethod.Count == 0 && !hasPending)
							break;

						this.CheckDecorator();
					}

					// ExcludeDecorator is handed to the task before CloneWriter creates the
					// runnable object. When that object is null, nothing starts and the 10 ms
					// sleep is skipped, so the next pass polls at once.
					if (queueItemItem != null)
					{
						queueItemItem.ReadWriter(this.ExcludeDecorator);

						InitializerBaseExpression newfixedtask = queueItemItem.CloneWriter();
						queueItemItem.DestroyWriter(newfixedtask);

						if (newfixedtask != null)
						{
							lock (m_ContainerMethod)
							{
								this.m_ContainerMethod.Add(queueItemItem);
							}

							queueItemItem.State = TaskState.Running;
							newfixedtask.Start();
						}
						else
							thinkSomethingHappened = false;
					}

					if (thinkSomethingHappened)
						Thread.Sleep(10);
				}
			}

			foreach (IteratorMethod pair in _ContextMethod)
			{
				BridgeTokenLicense.CalcProducer().UpdateProducer(BridgeTokenLicense.LogImportance.Normal, "SyncTask",
						this.m_MappingMethod ? FacadeIdentifier.DeleteIndexer(CloudClient.TaskState.Cancelled) : FacadeIdentifier.DeleteIndexer(CloudClient.TaskState.Completed), "", pair.AddDecorator(), pair.TestDecorator());
			}

			this.IncludeManager(false);
			this.OrderManager(DateTime.Now);

			// Callbacks run only after a run that was not cancelled.
			if (this.m_StubMethod != null && !this.m_MappingMethod)
				this.m_StubMethod(this);
		}

		/// <summary>
		/// Runs at most once every 20 minutes. It calls UpdateBatchProxy on each active task that
		/// has a writer, working from a copy of the list taken under the lock.
		/// </summary>
		private void CheckDecorator()
		{
			if (DateTime.Now - visitorMethod < new TimeSpan(0, 20, 0))
				return;

			visitorMethod = DateTime.Now;

			List<QueueUtilsInstance> queueitems;

			lock (m_ContainerMethod)
			{
				queueitems = new List<QueueUtilsInstance>(m_ContainerMethod);
			}

			foreach (QueueUtilsInstance item in queueitems)
				item.VerifyWriter()?.UpdateBatchProxy();
		}

		/// <summary>
		/// Handles a task's state notification. A completed task is detached from its registry and
		/// its handler is released through CancelWriter. Under the lock its bytes and the completed
		/// count are added and it leaves the active list. Descendants of a completed copy are
		/// passed to CollectDecorator, and a completed delete marks its descendants done. An
		/// errored task past the retry limit (same formula as WriteDecorator) also goes to
		/// CollectDecorator. The per-task callbacks then run for every notification.
		/// </summary>
		private void ExcludeDecorator(QueueUtilsInstance spec)
		{
			if (spec.State == TaskState.Completed)
			{
				if (spec.VerifyWriter() != null)
				{
					spec.VerifyWriter().CalcReg().RemoveGetter(spec.VerifyWriter());
					spec.RegisterWriter();
				}

				spec.CancelWriter(this.ExcludeDecorator);

				lock (m_ContainerMethod)
				{
					this.ValidateManager(this.SetManager() + spec.MapWriter());

					int count = this.VerifyManager();
					this.DestroyManager(count + 1);

					this.m_ContainerMethod.Remove(spec);
				}

				if (spec.CompareWriter())
				{
					if (spec.SyncActionValue == SyncAction.CopyToLeft || spec.SyncActionValue == SyncAction.CopyToRight)
					{
						CollectDecorator(spec, false);
					}
				}

				if (spec.SyncActionValue == SyncAction.DeleteLeft || spec.SyncActionValue == SyncAction.DeleteRight)
					this.RemoveDecorator(spec);
			}
			else if (spec.State == TaskState.Error && spec.CompareWriter() && spec.VerifyWriter().Retries >= (StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("Retries", 6) + 1))
			{
				CollectDecorator(spec, false);
			}

			if (this._FilterMethod != null)
				this._FilterMethod(spec);
		}

		/// <summary>
		/// Calls InterruptWriter on tasks that CallWriter accepts, that share the copy action, and
		/// whose path starts with the parent path plus "/". Example: "/A" matches "/A/b.txt" and
		/// "/A/s/c", but not "/AB/x".
		/// </summary>
		public void CollectDecorator(QueueUtilsInstance param, Boolean ignoreselection)
		{
			if (!param.CompareWriter())
				return;

			if (param.SyncActionValue != SyncAction.CopyToLeft && param.SyncActionValue != SyncAction.CopyToRight)
				return;

			string instanceParent = param.UpdateWriter();

			foreach (QueueUtilsInstance instance in this.eventMethod.Where(keyval => param.CallWriter(keyval) && keyval.UpdateWriter().StartsWith(instanceParent + "/") && keyval.SyncActionValue == param.SyncActionValue))
			{
				instance.InterruptWriter(ignoreselection);
			}
		}

		/// <summary>
		/// When a delete finishes, matching descendant delete tasks are set to Completed and
		/// counted. The per-task callback runs once per descendant and receives the parent task
		/// each time.
		/// </summary>
		private void RemoveDecorator(QueueUtilsInstance task)
		{
			if (task.SyncActionValue != SyncAction.DeleteLeft && task.SyncActionValue != SyncAction.DeleteRight)
				return;

			string path = task.UpdateWriter();

			foreach (QueueUtilsInstance t in this.eventMethod.Where(keyval => task.CallWriter(keyval) && keyval.UpdateWriter().StartsWith(path + "/") && keyval.SyncActionValue == task.SyncActionValue))
			{
				t.State = TaskState.Completed;

				lock (m_ContainerMethod)
				{
					int count = this.VerifyManager();
					this.DestroyManager(count + 1);
				}

				if (this._FilterMethod != null)
					this._FilterMethod(task);
			}
		}

		internal void ResolveDecorator(QueueUtilsInstance ident)
		{
			string instanceParent = ident.UpdateWriter();

			// The match covers the task itself and its descendants only.
			foreach (QueueUtilsInstance d in this.eventMethod.Where(keyval => ident.CallWriter(keyval) && (keyval.UpdateWriter() == instanceParent || keyval.UpdateWriter().StartsWith(instanceParent + "/"))))
				d.SyncActionValue = ident.SyncActionValue;
		}

		/// <summary>
		/// Walks up the parents of a copy task and gives each one the same action unless it is
		/// already Completed. The walk continues past completed parents. Example: "/A/B/c.txt"
		/// gives "/A/B", then "/A", then "", where it stops. A path with no '/' makes LastIndexOf
		/// return -1 and Substring throw, so paths must contain one.
		/// </summary>
		internal void CountDecorator(QueueUtilsInstance init)
		{
			if (init.SyncActionValue == SyncAction.CopyToLeft || init.SyncActionValue == SyncAction.CopyToRight)
			{
				string parent = init.UpdateWriter().Substring(0, init.UpdateWriter().LastIndexOf('/'));

				if (parent.Length > 0)
				{
					QueueUtilsInstance d = this.eventMethod.FirstOrDefault(i => init.CallWriter(i) && i.UpdateWriter() == parent);

					if (d != null)
					{
						if (d.State != TaskState.Completed)
							d.SyncActionValue = init.SyncActionValue;

						CountDecorator(d);
					}
				}
			}
		}

		/// <summary>
		/// Resets using only the first pair.
		/// </summary>
		public bool RevertDecorator()
		{
			return this.RateManager(this._ContextMethod[0]);
		}

		/// <summary>
		/// Refuses while a transfer is running. Otherwise it reloads both endpoints (SelectMap for
		/// cloud folders, Refresh(false) for local ones), discards the task collection, clears the
		/// cancel flag and returns true.
		/// </summary>
		private bool RateManager(IteratorMethod asset)
		{
			if (this.CallManager())
				return false;

			if (asset.OrderDecorator() is AccountTokenList)
				(asset.OrderDecorator() as AccountTokenList).SelectMap();

			if (asset.ChangeDecorator() is AccountTokenList)
				(asset.ChangeDecorator() as AccountTokenList).SelectMap();

			if (asset.OrderDecorator() is InitializerAttributeService)
				(asset.OrderDecorator() as InitializerAttributeService).Refresh(false);

			if (asset.ChangeDecorator() is InitializerAttributeService)
				(asset.ChangeDecorator() as InitializerAttributeService).Refresh(false);

			this.eventMethod = new SetterModelConsumer(this);
			this.m_MappingMethod = false;

			return true;
		}

		internal EventCollection ConcatManager()
		{
			// Uses 0 as the refresh-error count when no comparison has created the list yet.
			return new EventCollection(eventMethod, VisitManager()?.Count ?? 0);
		}

		/// <summary>
		/// Replaces tokens like "&lt;%=LBL_TOTAL%&gt;" with the text InterruptTest returns for
		/// "TOTAL", looking each distinct name up once. StringDictionary keeps keys in lower case,
		/// so the token is rebuilt with ToUpper; a template must therefore write names in upper
		/// case for the case-sensitive Replace to match.
		/// </summary>
		private static String PushManager(string last)
		{
			StringBuilder builder = new StringBuilder(last);

			Regex regexMain = new Regex("<%=LBL_(?<variable>.[^%]+)%>",
							RegexOptions.IgnoreCase
							| RegexOptions.Multiline
							| RegexOptions.Compiled
							| RegexOptions.IgnorePatternWhitespace);

			StringDictionary variables = new StringDictionary();

			for (Match match = regexMain.Match(builder.ToString()); match.Success; match = match.NextMatch())
			{
				string key = match.Groups["variable"].ToString();

				if (!variables.ContainsKey(key))
					variables.Add(key, RuleListenerFilter.MoveTest().InterruptTest(key));
			}

			foreach (DictionaryEntry resDillent in variables)
				builder.Replace("<%=LBL_" + ((string)resDillent.Key).ToUpper() + "%>", (string)resDillent.Value);

			return builder.ToString();
		}

		/// <summary>
		/// Drops fractional seconds, e.g. 1.02:03:04.567 becomes "1.02:03:04" and 00:05:30.25
		/// becomes "00:05:30".
		/// </summary>
		private string PrepareManager(TimeSpan ident)
		{
			return new TimeSpan(ident.Days, ident.Hours, ident.Minutes, ident.Seconds).ToString();
		}

		/// <summary>
		/// Renders one header block per pair. A cloud side shows its account name, account display
		/// name and a cloud icon; a local side shows "Local", "-" and a laptop icon.
		/// </summary>
		private string LoginManager()
		{
			StringBuilder stream = new StringBuilder();

			foreach (IteratorMethod pair in _ContextMethod)
			{
				string tableString = PushManager(CloudClient.Properties.Resources.syncHeader);

				string sourceName = (pair.OrderDecorator() is AccountTokenList) ? (pair.OrderDecorator() as AccountTokenList).SetupMap().Name : "Local";
				string destName = (pair.ChangeDecorator() is AccountTokenList) ? (pair.ChangeDecorator() as AccountTokenList).SetupMap().Name : "Local";
				string sourceAccount = (pair.OrderDecorator() is AccountTokenList) ? PredicateCandidateProperty.PublishConfig().ChangeConfig(pair.OrderDecorator() as AccountTokenList).Account.DisplayName : "-";
				string destAccount = (pair.ChangeDecorator() is AccountTokenList) ? PredicateCandidateProperty.PublishConfig().ChangeConfig(pair.ChangeDecorator() as AccountTokenList).Account.DisplayName : "-";
				string sourceIcon = (pair.OrderDecorator() is AccountTokenList) ? "fa fa-cloud" : "fa fa-laptop";
				string destIcon = (pair.ChangeDecorator() is AccountTokenList) ? "fa fa-cloud" : "fa fa-laptop";

				tableString = tableString.Replace("<%=Source%>", sourceName);
				tableString = tableString.Replace("<%=SourceAccount%>", HttpUtility.HtmlEncode(sourceAccount));
				tableString = tableString.Replace("<%=DestinationAccount%>", HttpUtility.HtmlEncode(destAccount));
				tableString = tableString.Replace("<%=Destination%>", HttpUtility.HtmlEncode(destName));
				tableString = tableString.Replace("<%=SourcePath%>", HttpUtility.HtmlEncode(pair.OrderDecorator().OrderBatchCreator()));
				tableString = tableString.Replace("<%=DestinationPath%>", HttpUtility.HtmlEncode(pair.ChangeDecorator().OrderBatchCreator()));
				tableString = tableString.Replace("<%=SourceIcon%>", sourceIcon);
				tableString = tableString.Replace("<%=DestinationIcon%>", destIcon);

				stream.Append(tableString);
			}

			return stream.ToString();
		}

		/// <summary>
		/// Fills the summary template from the counters, timestamps and task statistics. It expects
		/// a comparison to have run, because it reads the refresh-error list's Count directly.
		/// Example: 3 failed folder tasks, 2 failed files and 1 refresh error give 6 total errors.
		/// </summary>
		public string QueryManager()
		{
			string tableString = PushManager(CloudClient.Properties.Resources.syncSummary);

			tableString = tableString.Replace("<%=Title%>", HttpUtility.HtmlEncode(GetManager()));
			tableString = tableString.Replace("<%=Header%>", LoginManager());
			tableString = tableString.Replace("<%=SyncType%>", HttpUtility.HtmlEncode(this._RulesMethod.Name) + ": " + HttpUtility.HtmlEncode(this._RulesMethod.Description));
			tableString = tableString.Replace("<%=HashEnabled%>", this._RulesMethod.m_WriterMethod.ToString());
			tableString = tableString.Replace("<%=Filter%>", HttpUtility.HtmlEncode(this._RulesMethod.Filter.ToString()));

			tableString = tableString.Replace("<%=Started%>", StopManager().ToString());
			tableString = tableString.Replace("<%=TransferStarted%>", PostManager().ToString());
			tableString = tableString.Replace("<%=Finished%>", EnableManager().ToString());
			tableString = tableString.Replace("<%=TransferDuration%>", PrepareManager(FlushManager()));

			tableString = tableString.Replace("<%=ComparisonDuration%>", PrepareManager(InvokeManager()));

			EventCollection data = this.ConcatManager();

			tableString = tableString.Replace("<%=TotalTasks%>", (data.ValidateProcess() + data.NewProcess()).ToString());
			tableString = tableString.Replace("<%=TotalSize%>", FacadeIdentifier.FillIndexer(data.AwakeProcess()));
			// Transfer size adds the downloaded, uploaded and failed file sizes.
			tableString = tableString.Replace("<%=TransferSize%>", FacadeIdentifier.FillIndexer(data.TestProcess() + data.ChangeProcess() + data.GetProcess()));

			tableString = tableString.Replace("<%=TotalErrors%>", (data.PopProcess() + data.DeleteProcess() + this.VisitManager().Count).ToString());
			tableString = tableString.Replace("<%=TotalFolders%>", data.NewProcess().ToString());
			tableString = tableString.Replace("<%=IgnoredFolders%>", data.DefineProcess().ToString());
			tableString = tableString.Replace("<%=ToRightFolders%>", data.DestroyProcess().ToString());
			tableString = tableString.Replace("<%=ToLeftFolders%>", data.CreateProcess().ToString());
			tableString = tableString.Replace("<%=DeletedFolders%>", data.SearchProcess().ToString());
			tableString = tableString.Replace("<%=FailedFolders%>", (data.PopProcess() + this.VisitManager().Count).ToString());

			tableString = tableString.Replace("<%=TotalFiles%>", data.ValidateProcess().ToString());
			tableString = tableString.Replace("<%=UploadedFiles%>", data.OrderProcess().ToString());
			tableString = tableString.Replace("<%=DownloadedFiles%>", data.AddProcess().ToString());
			tableString = tableString.Replace("<%=IgnoredFiles%>", data.StartProcess().ToString());
			tableString = tableString.Replace("<%=DeletedFiles%>", data.ComputeProcess().ToString());
			tableString = tableString.Replace("<%=FailedFiles%>", data.DeleteProcess().ToString());

			tableString = tableString.Replace("<%=TotalFilesSize%>", FacadeIdentifier.FillIndexer(data.AwakeProcess()));
			tableString = tableString.Replace("<%=UploadedFilesSize%>", FacadeIdentifier.FillIndexer(data.ChangeProcess()));
			tableString = tableString.Replace("<%=DownloadedFilesSize%>", FacadeIdentifier.FillIndexer(data.TestProcess()));
			tableString = tableString.Replace("<%=IgnoredFilesSize%>", FacadeIdentifier.FillIndexer(data.ResetProcess()));
			tableString = tableString.Replace("<%=DeletedFilesSize%>", FacadeIdentifier.FillIndexer(data.RunProcess()));
			tableString = tableString.Replace("<%=FailedFilesSize%>", FacadeIdentifier.FillIndexer(data.GetProcess()));

			tableString = tableString.Replace("<%=TotalRetries%>", this.ListManager().ToString());

			// These two tokens receive CSS display values, so exactly one of the error and
			// no-error sections is shown.
			if (data.DeleteProcess() + data.PopProcess() > 0 || this.VisitManager().Count > 0)
			{
				tableString = tableString.Replace("<%=NOERRORS%>", "none");
				tableString = tableString.Replace("<%=ERRORS%>", "block");
			}
			else
			{
				tableString = tableString.Replace("<%=NOERRORS%>", "block");
				tableString = tableString.Replace("<%=ERRORS%>", "none");
			}

			StringBuilder errortablestream = new StringBuilder();

			lock (this.eventMethod)
			{
				// The flag is shared by both loops, so row colours alternate from white across the
				// refresh errors and the failed tasks alike.
				bool backClBool = true;
				string backColor;

				foreach (KeyValuePair<String, String> error in this.VisitManager())
				{
					backColor = backClBool ? "#fff" : "#becfe0";

					string tableRow = @"
                <div class='row' style='background:<%=BACKCOLOR%>; display:table-row'>
                    <div class='cell' style='display:table-cell; margin-bottom:10px; padding:6px 12px; white-space: pre-wrap;'><%=Operation%></div>
                    <div class='cell_large' style='-moz-hyphens:auto; -ms-hyphens:auto; -ms-word-break:break-all; -webkit-hyphens:auto; display:table-cell; hyphens:auto; margin-bottom:10px; padding:6px 12px; width:300px; word-break:break-word; white-space: pre-wrap;' width='300'><%=Path%></div>
                    <div class='cell_large' style='-moz-hyphens:auto; -ms-hyphens:auto; -ms-word-break:break-all; -webkit-hyphens:auto; display:table-cell; hyphens:auto; margin-bottom:10px; padding:6px 12px; width:300px; word-break:break-word; white-space: pre-wrap;' width='300'><%=ErrorMessage%></div>
                    <div class='cell' style='display:table-cell; margin-bottom:10px; padding:6px 12px; white-space: pre-wrap;'><%=ErrorDate%></div>
                    <div class='cell' style='display:table-cell; margin-bottom:10px; padding:6px 12px; white-space: pre-wrap;'><%=ErrorSize%></div>
                </div>;
";

					tableRow = tableRow.Replace("<%=Operation%>", RuleListenerFilter.MoveTest().InterruptTest("REFRESH"));
					tableRow = tableRow.Replace("<%=Path%>", HttpUtility.HtmlEncode(error.Key));
					tableRow = tableRow.Replace("<%=ErrorMessage%>", HttpUtility.HtmlEncode(error.Value));
					tableRow = tableRow.Replace("<%=ErrorDate%>", "-");
					tableRow = tableRow.Replace("<%=ErrorSize%>", "");
					tableRow = tableRow.Replace("<%=BACKCOLOR%>", backColor);

					backClBool = backClBool ? false : true;

					errortablestream.Append(tableRow);
				}

				foreach (QueueUtilsInstance task in this.eventMethod)
				{
					if (task.State == TaskState.Error)
					{
						string tableRow = @"
                <div class='row' style='background:<%=BACKCOLOR%>; display:table-row'>
                    <div class='cell' style='display:table-cell; margin-bottom:10px; padding:6px 12px; white-space: pre-wrap;'><%=Operation%></div>
                    <div class='cell_large' style='-moz-hyphens:auto; -ms-hyphens:auto; -ms-word-break:break-all; -webkit-hyphens:auto; display:table-cell; hyphens:auto; margin-bottom:10px; padding:6px 12px; width:300px; word-break:break-word; white-space: pre-wrap;' width='300'><%=Path%></div>
                    <div class='cell_large' style='-moz-hyphens:auto; -ms-hyphens:auto; -ms-word-break:break-all; -webkit-hyphens:auto; display:table-cell; hyphens:auto; margin-bottom:10px; padding:6px 12px; width:300px; word-break:break-word; white-space: pre-wrap;' width='300'><%=ErrorMessage%></div>
                    <div class='cell' style='display:table-cell; margin-bottom:10px; padding:6px 12px; white-space: pre-wrap;'><%=ErrorDate%></div>
                    <div class='cell' style='display:table-cell; margin-bottom:10px; padding:6px 12px; white-space: pre-wrap;'><%=ErrorSize%></div>
                </div>;
";

						tableRow = tableRow.Replace("<%=Operation%>", (task.VerifyWriter() != null ? FacadeIdentifier.MoveIndexer(task.VerifyWriter().Operation) : task.ViewWriter()));

						// With a single pair the relative task path is enough. With several pairs,
						// both endpoint roots are shown above it on separate lines.
						if (this._ContextMethod.Count == 1)
						{
							tableRow = tableRow.Replace("<%=Path%>", HttpUtility.HtmlEncode(task.UpdateWriter()));
						}
						else
						{
							string path = HttpUtility.HtmlEncode(task.CreateWriter().OrderBatchCreator()) + "<br/>" + HttpUtility.HtmlEncode(task.CalcWriter().OrderBatchCreator()) + "<br/>" + HttpUtility.HtmlEncode(task.UpdateWriter());
							tableRow = tableRow.Replace("<%=Path%>", path);
						}

						tableRow = tableRow.Replace("<%=ErrorMessage%>", HttpUtility.HtmlEncode(task.StateStr));
						// The writer's start time is converted to local time for display.
						tableRow = tableRow.Replace("<%=ErrorDate%>", task.VerifyWriter() != null ? task.VerifyWriter().StartReg().ToLocalTime().ToString() : "-");
						tableRow = tableRow.Replace("<%=ErrorSize%>", FacadeIdentifier.FillIndexer(task.MapWriter()));

						tableRow = tableRow.Replace("<%=BACKCOLOR%>", !backClBool ? "#becfe0" : "#fff");

						backClBool = backClBool ? false : true;

						errortablestream.Append(tableRow);
					}
				}
			}

			tableString = tableString.Replace("<%=ErrorsList%>", errortablestream.ToString());

			return tableString;
		}

		/// <summary>
		/// Builds a report for a sync that produced no tasks. All counts are zero, and one error
		/// row is built from t6 as the path and reg7 as the message, with total and failed-folder
		/// errors set to 1. An empty key gives a "Sync_" title with the current time.
		/// </summary>
		public static string RestartManager(string key, string cfg, string tag, string ord2, string info3, string ident4, string ord5, string t6, string reg7)
		{
			string tableString = PushManager(CloudClient.Properties.Resources.syncSummary);

			if (string.IsNullOrEmpty(key))
				key = "Sync_" + DateTime.Now.ToString();

			tableString = tableString.Replace("<%=Title%>", HttpUtility.HtmlEncode(key));
			tableString = tableString.Replace("<%=Header%>", AssetManager(ord2, info3, ident4, ord5));
			tableString = tableString.Replace("<%=SyncType%>", cfg);
			tableString = tableString.Replace("<%=HashEnabled%>", "");
			tableString = tableString.Replace("<%=Filter%>", tag);

			tableString = tableString.Replace("<%=Started%>", DateTime.Now.ToString());
			tableString = tableString.Replace("<%=TransferStarted%>", "-");
			tableString = tableString.Replace("<%=Finished%>", DateTime.Now.ToString());
			tableString = tableString.Replace("<%=TransferDuration%>", new TimeSpan(0, 0, 0).ToString());

			tableString = tableString.Replace("<%=ComparisonDuration%>", new TimeSpan(0, 0, 0).ToString());
			tableString = tableString.Replace("<%=TotalTasks%>", "0");
			tableString = tableString.Replace("<%=TotalSize%>", "0");
			tableString = tableString.Replace("<%=TransferSize%>", "0");

			tableString = tableString.Replace("<%=TotalErrors%>", "1");
			tableString = tableString.Replace("<%=TotalFolders%>", "0");
			tableString = tableString.Replace("<%=IgnoredFolders%>", "0");
			tableString = tableString.Replace("<%=ToRightFolders%>", "0");
			tableString = tableString.Replace("<%=ToLeftFolders%>", "0");
			tableString = tableString.Replace("<%=DeletedFolders%>", "0");
			tableString = tableString.Replace("<%=FailedFolders%>", "1");

			tableString = tableString.Replace("<%=TotalFiles%>", "0");
			tableString = tableString.Replace("<%=UploadedFiles%>", "0");
			tableString = tableString.Replace("<%=DownloadedFiles%>", "0");
			tableString = tableString.Replace("<%=IgnoredFiles%>", "0");
			tableString = tableString.Replace("<%=DeletedFiles%>", "0");
			tableString = tableString.Replace("<%=FailedFiles%>", "0");

			tableString = tableString.Replace("<%=TotalFilesSize%>", "0");
			tableString = tableString.Replace("<%=UploadedFilesSize%>", "0");
			tableString = tableString.Replace("<%=DownloadedFilesSize%>", "0");
			tableString = tableString.Replace("<%=IgnoredFilesSize%>", "0");
			tableString = tableString.Replace("<%=DeletedFilesSize%>", "0");
			tableString = tableString.Replace("<%=FailedFilesSize%>", "0");

			tableString = tableString.Replace("<%=TotalRetries%>", "0");

			tableString = tableString.Replace("<%=NOERRORS%>", "none");
			tableString = tableString.Replace("<%=ERRORS%>", "block");

			string errortablestream;

			string backColor = "#fff";

			{
				string tableRow = @"
                <div class='row' style='background:<%=BACKCOLOR%>; display:table-row'>
                    <div class='cell' style='display:table-cell; margin-bottom:10px; padding:6px 12px; white-space: pre-wrap;'><%=Operation%></div>
                    <div class='cell_large' style='-moz-hyphens:auto; -ms-hyphens:auto; -ms-word-break:break-all; -webkit-hyphens:auto; display:table-cell; hyphens:auto; margin-bottom:10px; padding:6px 12px; width:300px; word-break:break-word; white-space: pre-wrap;' width='300'><%=Path%></div>
                    <div class='cell_large' style='-moz-hyphens:auto; -ms-hyphens:auto; -ms-word-break:break-all; -webkit-hyphens:auto; display:table-cell; hyphens:auto; margin-bottom:10px; padding:6px 12px; width:300px; word-break:break-word; white-space: pre-wrap;' width='300'><%=ErrorMessage%></div>
                    <div class='cell' style='display:table-cell; margin-bottom:10px; padding:6px 12px; white-space: pre-wrap;'><%=ErrorDate%></div>
                    <div class='cell' style='display:table-cell; margin-bottom:10px; padding:6px 12px; white-space: pre-wrap;'><%=ErrorSize%></div>
                </div>;
";

				tableRow = tableRow.Replace("<%=Operation%>", RuleListenerFilter.MoveTest().InterruptTest("REFRESH"));
				tableRow = tableRow.Replace("<%=Path%>", HttpUtility.HtmlEncode(t6));
				tableRow = tableRow.Replace("<%=ErrorMessage%>", HttpUtility.HtmlEncode(reg7));
				tableRow = tableRow.Replace("<%=ErrorDate%>", "-");
				tableRow = tableRow.Replace("<%=ErrorSize%>", "");
				tableRow = tableRow.Replace("<%=BACKCOLOR%>", backColor);

				errortablestream = tableRow;
			}

			tableString = (tableString.Replace("<%=ErrorsList%>", errortablestream));

			return tableString;
		}

		/// <summary>
		/// Header for RestartManager. The account fields repeat the given names, and the icon
		/// tokens are left as they are.
		/// </summary>
		private static String AssetManager(string sourceName, string destinationName, string sourcePath, string destinationPath)
		{
			StringBuilder stream = new StringBuilder();

			string tableString = PushManager(CloudClient.Properties.Resources.syncHeader);

			string sourceAccount = sourceName;
			string destinatinonAccount = destinationName;

			tableString = tableString.Replace("<%=Source%>", sourceName);
			tableString = tableString.Replace("<%=SourceAccount%>", HttpUtility.HtmlEncode(sourceAccount));
			tableString = tableString.Replace("<%=DestinationAccount%>", HttpUtility.HtmlEncode(destinatinonAccount));
			tableString = tableString.Replace("<%=Destination%>", HttpUtility.HtmlEncode(destinationName));
			tableString = tableString.Replace("<%=SourcePath%>", HttpUtility.HtmlEncode(sourcePath));
			tableString = tableString.Replace("<%=DestinationPath%>", HttpUtility.HtmlEncode(destinationPath));

			stream.Append(tableString);

			return stream.ToString();
		}
		#endregion

		/// <summary>
		/// Adds a completion callback without a lock. It combines the delegate with the value read
		/// earlier and stores the result only if the field still holds that value; otherwise it
		/// retries with the newer value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public void ComputeManager(GlobalMethod info)
		{
			GlobalMethod v;
			GlobalMethod nv;

			var tmp = this.m_StubMethod;

			do
			{
				v = tmp;
				nv = (GlobalMethod)Delegate.Combine(v, info);
				tmp = Interlocked.CompareExchange<GlobalMethod>(ref this.m_StubMethod, nv, v);
			} while (tmp != v);
		}
		/// <summary>
		/// Same retry loop, removing instead; Delegate.Remove returns the list unchanged when the
		/// delegate is absent, and null once the last one is removed.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public void ReadManager(GlobalMethod def)
		{
			GlobalMethod v;
			GlobalMethod nv;

			var tmp = this.m_StubMethod;

			do
			{
				v = tmp;
				nv = (GlobalMethod)Delegate.Remove(v, def);
				tmp = Interlocked.CompareExchange<GlobalMethod>(ref this.m_StubMethod, nv, v);
			} while (tmp != v);
		}

		/// <summary>
		/// Same lock-free add as ComputeManager, for the per-task callbacks.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public void RunManager(PublisherObserverSchema last)
		{
			PublisherObserverSchema v;
			PublisherObserverSchema nv;

			var tmp = this._FilterMethod;

			do
			{
				v = tmp;
				nv = (PublisherObserverSchema)Delegate.Combine(v, last);
				tmp = Interlocked.CompareExchange<PublisherObserverSchema>(ref this._FilterMethod, nv, v);
			} while (tmp != v);
		}
		/// <summary>
		/// Same lock-free removal as ReadManager, for the per-task callbacks.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public void WriteManager(PublisherObserverSchema ident)
		{
			PublisherObserverSchema v;
			PublisherObserverSchema nv;

			var tmp = this._FilterMethod;

			do
			{
				v = tmp;
				nv = (PublisherObserverSchema)Delegate.Remove(v, ident);
				tmp = Interlocked.CompareExchange<PublisherObserverSchema>(ref this._FilterMethod, nv, v);
			} while (tmp != v);
		}
	}
}
