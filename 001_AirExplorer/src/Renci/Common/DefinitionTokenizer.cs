/*
 * Wraps one cloud provider connection and one account, connecting on demand and turning
 * slash-separated paths into folder and file objects. A path is resolved by matching its first
 * segment against the provider's root folders, then walking each level's subfolder list
 * (DestroyMap) and file list (Files). File operations are wrapped in task objects and handed to
 * the shared queue at PublishConfig().Tasks. Most of these tasks register RemoveGetter, which
 * raises one of the seven events when the task reports back, with the item, a success flag and
 * extra context. Static helpers decide whether drops and clipboard pastes are allowed and route
 * them to upload, same-account copy or move, or cross-account transfer. UpdateAuthentication keeps
 * a running total and starts a background refresh through PublishGetter once that total passes a
 * limit.
 */
namespace Renci.Common
{
	using AirExplorer.Annotations;
	using AirExplorer.Classes;
	using AirExplorer.Dictionaries;
	using AirExplorer.Expressions;
	using AirExplorer.Filter;
	using AirExplorer.Items;
	using AirExplorer.Licensing;
	using AirExplorer.Listeners;
	using AirExplorer.Lists;
	using AirExplorer.Resolver;
	using AirExplorer.Roles;
	using AirExplorer.Serialization;
	using AirExplorer.Services;
	using AirExplorer.Structs;
	using CloudClient;
	using CloudClient.Model;
	using Renci.Consumers;
	using Renci.Instances;
	using Renci.Schemes;
	using Renci.Writers;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Windows.Forms;

	internal class DefinitionTokenizer
	{
		/// <summary>
		/// Backing field for Provider, assigned only by the constructor. ReflectAuthentication is
		/// the only member here that tolerates it being null.
		/// </summary>
		private MappingCode m_RoleTokenizer;

		/// <summary>
		/// The seven delegate fields from here to _WatcherTokenizer back the events below and are
		/// invoked directly in this class. Each call site checks for null first, because an event
		/// with no subscribers leaves its field null.
		/// </summary>
		private WrapperTokenizer m_RecordTokenizer;

		private TestsBaseExpression _BridgeTokenizer;

		private TestsBaseExpression m_RuleTokenizer;

		private TestsBaseExpression interceptorTokenizer;

		private TestsBaseExpression m_ParameterTokenizer;

		private TestsBaseExpression registryTokenizer;

		private BridgeObserverWriter _WatcherTokenizer;

		/// <summary>
		/// The account given to the constructor; Connect passes it to CustomizeBatchCreator and
		/// puts its name and id in the success log.
		/// </summary>
		private SerializerPredicate instanceTokenizer;

		/// <summary>
		/// Running total fed by UpdateAuthentication and reset to 0 when a refresh is triggered; it
		/// is only changed under lock(this).
		/// </summary>
		private long m_DatabaseTokenizer;

        /// <summary>
        /// The setter is private, so the provider cannot be swapped after construction.
        /// </summary>
        public MappingCode Provider
        {
            get { return m_RoleTokenizer; }
            private set { m_RoleTokenizer = value; }
        }

        /// <summary>
        /// Raised with a folder, a caller-supplied object and a load or create result, from
        /// ListGetter and CollectGetter. Each event accessor builds the new delegate from a
        /// snapshot and stores it with Interlocked.CompareExchange, retrying if another thread
        /// changed the field in between, so concurrent subscribes and unsubscribes are not lost.
        /// The other six events repeat this pattern on their own fields.
        /// </summary>
        public event WrapperTokenizer FindAuthentication
		{
			add
			{
				WrapperTokenizer wrapperTokenizer = m_RecordTokenizer;
				WrapperTokenizer wrapperTokenizer2;
				do
				{
					wrapperTokenizer2 = wrapperTokenizer;
					WrapperTokenizer wrapperTokenizer3 = (WrapperTokenizer)Delegate.Combine(wrapperTokenizer2, value);
					// CompareExchange returns the value it found in the field; if that is not the
					// snapshot, the loop retries with the newer value.
					wrapperTokenizer = System.Threading.Interlocked.CompareExchange(ref m_RecordTokenizer, wrapperTokenizer3, wrapperTokenizer2);
				}
				while (wrapperTokenizer != wrapperTokenizer2);
			}
			remove
			{
				WrapperTokenizer wrapperTokenizer = m_RecordTokenizer;
				WrapperTokenizer wrapperTokenizer2;
				do
				{
					wrapperTokenizer2 = wrapperTokenizer;
					// Delegate.Remove returns the list unchanged when the handler was never added,
					// so unsubscribing a missing handler still ends the loop.
					WrapperTokenizer wrapperTokenizer3 = (WrapperTokenizer)Delegate.Remove(wrapperTokenizer2, value);
					wrapperTokenizer = System.Threading.Interlocked.CompareExchange(ref m_RecordTokenizer, wrapperTokenizer3, wrapperTokenizer2);
				}
				while (wrapperTokenizer != wrapperTokenizer2);
			}
		}

		/// <summary>
		/// Raised by RemoveGetter for upload, zip-upload and transfer tasks, with the target
		/// folder, the success flag, the task's Source and its State.
		/// </summary>
		public event TestsBaseExpression DisableAuthentication
		{
			add
			{
				TestsBaseExpression testsBaseExpression = _BridgeTokenizer;
				TestsBaseExpression testsBaseExpression2;
				do
				{
					testsBaseExpression2 = testsBaseExpression;
					TestsBaseExpression testsBaseExpression3 = (TestsBaseExpression)Delegate.Combine(testsBaseExpression2, value);
					testsBaseExpression = System.Threading.Interlocked.CompareExchange(ref _BridgeTokenizer, testsBaseExpression3, testsBaseExpression2);
				}
				while (testsBaseExpression != testsBaseExpression2);
			}
			remove
			{
				TestsBaseExpression testsBaseExpression = _BridgeTokenizer;
				TestsBaseExpression testsBaseExpression2;
				do
				{
					testsBaseExpression2 = testsBaseExpression;
					TestsBaseExpression testsBaseExpression3 = (TestsBaseExpression)Delegate.Remove(testsBaseExpression2, value);
					testsBaseExpression = System.Threading.Interlocked.CompareExchange(ref _BridgeTokenizer, testsBaseExpression3, testsBaseExpression2);
				}
				while (testsBaseExpression != testsBaseExpression2);
			}
		}

		/// <summary>
		/// Raised by RemoveGetter for rename tasks, with the renamed item, whether State is
		/// Completed, and null.
		/// </summary>
		public event TestsBaseExpression CustomizeAuthentication
		{
			add
			{
				TestsBaseExpression testsBaseExpression = m_RuleTokenizer;
				TestsBaseExpression testsBaseExpression2;
				do
				{
					testsBaseExpression2 = testsBaseExpression;
					TestsBaseExpression testsBaseExpression3 = (TestsBaseExpression)Delegate.Combine(testsBaseExpression2, value);
					testsBaseExpression = System.Threading.Interlocked.CompareExchange(ref m_RuleTokenizer, testsBaseExpression3, testsBaseExpression2);
				}
				while (testsBaseExpression != testsBaseExpression2);
			}
			remove
			{
				TestsBaseExpression testsBaseExpression = m_RuleTokenizer;
				TestsBaseExpression testsBaseExpression2;
				do
				{
					testsBaseExpression2 = testsBaseExpression;
					TestsBaseExpression testsBaseExpression3 = (TestsBaseExpression)Delegate.Remove(testsBaseExpression2, value);
					testsBaseExpression = System.Threading.Interlocked.CompareExchange(ref m_RuleTokenizer, testsBaseExpression3, testsBaseExpression2);
				}
				while (testsBaseExpression != testsBaseExpression2);
			}
		}

		/// <summary>
		/// Raised for deletes, with the item, true and a folder. RemoveGetter raises it once per
		/// item of a ProcAnnotationRole task, and ViewGetter raises it for a single successful
		/// delete using PostMap's folder.
		/// </summary>
		public event TestsBaseExpression CalculateAuthentication
		{
			add
			{
				TestsBaseExpression testsBaseExpression = interceptorTokenizer;
				TestsBaseExpression testsBaseExpression2;
				do
				{
					testsBaseExpression2 = testsBaseExpression;
					TestsBaseExpression testsBaseExpression3 = (TestsBaseExpression)Delegate.Combine(testsBaseExpression2, value);
					testsBaseExpression = System.Threading.Interlocked.CompareExchange(ref interceptorTokenizer, testsBaseExpression3, testsBaseExpression2);
				}
				while (testsBaseExpression != testsBaseExpression2);
			}
			remove
			{
				TestsBaseExpression testsBaseExpression = interceptorTokenizer;
				TestsBaseExpression testsBaseExpression2;
				do
				{
					testsBaseExpression2 = testsBaseExpression;
					TestsBaseExpression testsBaseExpression3 = (TestsBaseExpression)Delegate.Remove(testsBaseExpression2, value);
					testsBaseExpression = System.Threading.Interlocked.CompareExchange(ref interceptorTokenizer, testsBaseExpression3, testsBaseExpression2);
				}
				while (testsBaseExpression != testsBaseExpression2);
			}
		}

		/// <summary>
		/// Raised for both moves and restores with the item, the success flag and object[] {
		/// destination, source }. Handlers therefore see the same argument shape for either
		/// operation.
		/// </summary>
		public event TestsBaseExpression ManageAuthentication
		{
			add
			{
				TestsBaseExpression testsBaseExpression = m_ParameterTokenizer;
				TestsBaseExpression testsBaseExpression2;
				do
				{
					testsBaseExpression2 = testsBaseExpression;
					TestsBaseExpression testsBaseExpression3 = (TestsBaseExpression)Delegate.Combine(testsBaseExpression2, value);
					testsBaseExpression = System.Threading.Interlocked.CompareExchange(ref m_ParameterTokenizer, testsBaseExpression3, testsBaseExpression2);
				}
				while (testsBaseExpression != testsBaseExpression2);
			}
			remove
			{
				TestsBaseExpression testsBaseExpression = m_ParameterTokenizer;
				TestsBaseExpression testsBaseExpression2;
				do
				{
					testsBaseExpression2 = testsBaseExpression;
					TestsBaseExpression testsBaseExpression3 = (TestsBaseExpression)Delegate.Remove(testsBaseExpression2, value);
					testsBaseExpression = System.Threading.Interlocked.CompareExchange(ref m_ParameterTokenizer, testsBaseExpression3, testsBaseExpression2);
				}
				while (testsBaseExpression != testsBaseExpression2);
			}
		}

		/// <summary>
		/// Raised by RemoveGetter for copy tasks, with the source item, the success flag and
		/// object[] { destination, second folder }.
		/// </summary>
		public event TestsBaseExpression SetupAuthentication
		{
			add
			{
				TestsBaseExpression testsBaseExpression = registryTokenizer;
				TestsBaseExpression testsBaseExpression2;
				do
				{
					testsBaseExpression2 = testsBaseExpression;
					TestsBaseExpression testsBaseExpression3 = (TestsBaseExpression)Delegate.Combine(testsBaseExpression2, value);
					testsBaseExpression = System.Threading.Interlocked.CompareExchange(ref registryTokenizer, testsBaseExpression3, testsBaseExpression2);
				}
				while (testsBaseExpression != testsBaseExpression2);
			}
			remove
			{
				TestsBaseExpression testsBaseExpression = registryTokenizer;
				TestsBaseExpression testsBaseExpression2;
				do
				{
					testsBaseExpression2 = testsBaseExpression;
					TestsBaseExpression testsBaseExpression3 = (TestsBaseExpression)Delegate.Remove(testsBaseExpression2, value);
					testsBaseExpression = System.Threading.Interlocked.CompareExchange(ref registryTokenizer, testsBaseExpression3, testsBaseExpression2);
				}
				while (testsBaseExpression != testsBaseExpression2);
			}
		}

		/// <summary>
		/// Raised with no arguments after a successful Connect, and after each background refresh
		/// in TestGetter where PopBatchCreator does not throw.
		/// </summary>
		public event BridgeObserverWriter ConnectAuthentication
		{
			add
			{
				BridgeObserverWriter bridgeObserverWriter = _WatcherTokenizer;
				BridgeObserverWriter bridgeObserverWriter2;
				do
				{
					bridgeObserverWriter2 = bridgeObserverWriter;
					BridgeObserverWriter bridgeObserverWriter3 = (BridgeObserverWriter)Delegate.Combine(bridgeObserverWriter2, value);
					bridgeObserverWriter = System.Threading.Interlocked.CompareExchange(ref _WatcherTokenizer, bridgeObserverWriter3, bridgeObserverWriter2);
				}
				while (bridgeObserverWriter != bridgeObserverWriter2);
			}
			remove
			{
				BridgeObserverWriter bridgeObserverWriter = _WatcherTokenizer;
				BridgeObserverWriter bridgeObserverWriter2;
				do
				{
					bridgeObserverWriter2 = bridgeObserverWriter;
					BridgeObserverWriter bridgeObserverWriter3 = (BridgeObserverWriter)Delegate.Remove(bridgeObserverWriter2, value);
					bridgeObserverWriter = System.Threading.Interlocked.CompareExchange(ref _WatcherTokenizer, bridgeObserverWriter3, bridgeObserverWriter2);
				}
				while (bridgeObserverWriter != bridgeObserverWriter2);
			}
		}

		/// <summary>
		/// Read-only after construction.
		/// </summary>
		public SerializerPredicate Account { get { return instanceTokenizer; } }

		/// <summary>
		/// Stores both values without connecting; Connect, or the first path lookup, opens the
		/// session.
		/// </summary>
		public DefinitionTokenizer(MappingCode reference, SerializerPredicate selection)
		{
			instanceTokenizer = selection;
			Provider = reference;
		}

		/// <summary>
		/// Counts as connected only when the provider exists and its root folder list (ResolveMap)
		/// is non-null and non-empty. A provider with zero roots therefore makes every lookup call
		/// Connect again.
		/// </summary>
		public bool ReflectAuthentication()
		{
			return Provider != null && Provider.ResolveMap() != null && Provider.ResolveMap().Count > 0;
		}

		/// <summary>
		/// Runs under lock(this), so a second caller waits; if the first caller filled the root
		/// list, the second returns true without reconnecting. Connecting has two steps:
		/// CustomizeBatchCreator with the account and the UI-fallback flag, then
		/// ChangeBatchCreator. The second step runs only if the first succeeded. CheckGetter passes
		/// false for uifallback.
		/// </summary>
		public ServerModelConsumer Connect(bool uifallback = true)
		{
			lock (this)
			{
				if (Provider.ResolveMap() == null || Provider.ResolveMap().Count == 0)
				{
					ServerModelConsumer status = Provider.CustomizeBatchCreator(instanceTokenizer, uifallback);

					if (status == true)
					{
						status = Provider.ChangeBatchCreator();
						// CollectException is called after the second step whether that step
						// succeeded or not.
						AirExplorer.Properties.SchemaCandidateProperty.InitParser().CollectException();
					}

					if (status == true)
					{
						BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Connected successfully to " + Provider.Name + " " + instanceTokenizer.Name + " id:" + instanceTokenizer.Id);

						// Subscribers of ConnectAuthentication are told only after a successful
						// connect, and after the log entry is written.
						_WatcherTokenizer?.Invoke();
					}
					else
					{
						// The message gets the provider's ExcludeMap text appended when it is
						// non-empty, giving "Error connecting to <name> : <text>".
						string errorDescription = "Error connecting to " + Provider.Name;

						if (!string.IsNullOrEmpty(Provider.ExcludeMap()))
						{
							errorDescription += " : " + Provider.ExcludeMap();
						}

						BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, errorDescription);
					}
                    
                    return status;
				}
				else
				{
					// Already connected: returns true without calling the provider or raising
					// ConnectAuthentication.
					return true;
				}
			}
		}

		/// <summary>
		/// Loads a folder's contents off the calling thread. The BackgroundWorker runs AddGetter,
		/// and ListGetter raises FindAuthentication with the folder, the untouched second argument
		/// and the load result. RunWorkerCompleted runs on the SynchronizationContext captured at
		/// RunWorkerAsync, so when this is called from the UI thread, handlers run there too.
		/// </summary>
		public void FlushGetter(AccountTokenList info, object second)
		{
			BackgroundWorker bck = new BackgroundWorker();
			bck.DoWork += new DoWorkEventHandler(AddGetter);
			bck.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ListGetter);
			// Both values travel through the worker as one object array, and AddGetter relies on
			// this index order.
			object[] param = { info, second };
			bck.RunWorkerAsync(param);
		}

		private void AddGetter(object key, DoWorkEventArgs token)
		{
			object[] param = token.Argument as object[];

			AccountTokenList source = (AccountTokenList)param[0];

			// A null folder cancels the work, so ListGetter raises nothing.
			if (source == null)
			{
				token.Cancel = true;
				return;
			}

			ServerModelConsumer connection = source.ReflectMap();
			
			// The result array order (folder, caller object, load result) is what ListGetter
			// unpacks by index.
			token.Result = new object[] { source, param[1], connection };
		}

		private void ListGetter(object v, RunWorkerCompletedEventArgs connection)
		{
            (v as BackgroundWorker).Dispose();

            // An exception thrown in AddGetter ends up in Error, and then no event is raised and
            // nothing is logged.
            if (connection.Error == null && !connection.Cancelled)
			{
				if (m_RecordTokenizer != null)
				{
					object[] param = connection.Result as object[];

					m_RecordTokenizer(param[0] as AccountTokenList, param[1], (ServerModelConsumer)param[2]);
				}
			}
		}

		/// <summary>
		/// Queues a refresh on the thread pool and returns at once; UpdateAuthentication calls this
		/// while holding its lock.
		/// </summary>
		public void PublishGetter()
		{
			System.Threading.ThreadPool.QueueUserWorkItem(TestGetter);
		}

		private void TestGetter(object v)
		{
			// Any exception from PopBatchCreator or from a handler is caught and discarded. When
			// PopBatchCreator throws, ConnectAuthentication is not raised.
			try
			{
				Provider.PopBatchCreator();

				if (_WatcherTokenizer != null)
				{
					_WatcherTokenizer();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// An empty array queues nothing. Otherwise all items go into one ProcAnnotationRole task,
		/// and RemoveGetter's Delete branch casts that task back to read the deleted items and
		/// their folder.
		/// </summary>
		public void FillGetter(PrototypeCode[] res)
		{
			if (res.Length == 0)
			{
				return;
			}

			ProcAnnotationRole cyp = new ProcAnnotationRole(res, this);
			cyp.MapReg(RemoveGetter);
			AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().Tasks.LoginComparator(cyp);
		}

		/// <summary>
		/// Deletes one item synchronously on the caller's thread, unlike FillGetter, which queues a
		/// task. CalculateAuthentication is raised only when Delete reports success.
		/// </summary>
		public bool ViewGetter(PrototypeCode param)
		{
			bool isDeleted;

			// The assignment inside the condition keeps the converted Delete result, so the same
			// value is passed to handlers and returned.
			if (isDeleted = (bool)param.Delete())
			{
				if (interceptorTokenizer != null)
				{
					interceptorTokenizer(param, isDeleted, param.PostMap());
				}
			}

			return isDeleted;
		}

		/// <summary>
		/// Queues a rename task carrying the new name token; RemoveGetter's Rename branch casts it
		/// to RecordObserverWriter to read the item.
		/// </summary>
		public void DeleteGetter(PrototypeCode task, string token)
		{
			RecordObserverWriter rename = new RecordObserverWriter(task, token, this);
			rename.MapReg(RemoveGetter);
			AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().Tasks.LoginComparator(rename);
		}

		/// <summary>
		/// Queues an IteratorUtilsInstance, which RemoveGetter handles in its Copy branch by
		/// raising SetupAuthentication. DefineAuthentication calls this when its move flag is
		/// false.
		/// </summary>
		public void MoveGetter(PrototypeCode reference, AccountTokenList pol)
		{
			IteratorUtilsInstance copy = new IteratorUtilsInstance(reference, pol, this);
			copy.MapReg(RemoveGetter);
			AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().Tasks.LoginComparator(copy);
		}

		/// <summary>
		/// Queues a ParameterIdentifier, handled in RemoveGetter's Move branch;
		/// DefineAuthentication calls this when its move flag is true.
		/// </summary>
		public void SortGetter(PrototypeCode item, AccountTokenList token)
		{
			ParameterIdentifier move = new ParameterIdentifier(item, token, this);
			move.MapReg(RemoveGetter);
			AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().Tasks.LoginComparator(move);
		}

		/// <summary>
		/// Queues a CodeIdentifier, handled in RemoveGetter's Restore branch, which raises the same
		/// ManageAuthentication event as moves.
		/// </summary>
		public void GetGetter(PrototypeCode i)
		{
			CodeIdentifier restore = new CodeIdentifier(i, this);
			restore.MapReg(RemoveGetter);
			AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().Tasks.LoginComparator(restore);
		}

		/// <summary>
		/// Returns true when an upload into this folder is refused: the folder's SetupMap reports
		/// PushList and WriterModelConsumer.ValidateStruct fails. The message is the UPLOADSLIMITED
		/// text formatted with the SetupMap name. It is shown in a ServiceRequest dialog, unless
		/// paramsTokenizer is set, in which case it is only logged. Callers stop on true, so no
		/// task is queued.
		/// </summary>
		private bool ForgotGetter(AccountTokenList instance)
		{
			if (instance.SetupMap().PushList())
			{
				if (!WriterModelConsumer.ValidateStruct())
				{
					string errorMessage = RuleListenerFilter.MoveTest().ViewTest("UPLOADSLIMITED", new object[] { instance.SetupMap().Name });
					if (!AirExplorer.Properties.StrategyCandidateProperty.AddAuthentication().paramsTokenizer)
					{
						// The dialog is built inside the lambda handed to RemoveSetter, which
						// decides where and when it runs.
						AuthenticationInterpreterListener.RemoveSetter(() =>
						{
							using (ServiceRequest sr = new ServiceRequest())
							{
								sr.OrderSpecification(errorMessage);
								sr.ShowDialog();
							}

						});
					}
					else
					{
						BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, errorMessage);
					}
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Uploads local paths into folder vis, stopping early if ForgotGetter refuses the folder.
		/// A single AdvisorDatabase is built first and passed to every per-path task, so all of
		/// them share one batch object and the conflict option key6.
		/// </summary>
		public void InterruptGetter(string[] setup, AccountTokenList vis, bool usecontrol, bool comparex2, bool isvar13, bool useselection4, string result5, ConflictOptions key6, ZipOptions selection7)
		{
			try
			{
				if (ForgotGetter(vis))
				{
					return;
				}

				// With zip options set, the batch is told each path with ".zip" appended, so
				// "C:\a\report" is listed as "C:\a\report.zip".
				AdvisorDatabase batchReceiver = selection7 != null ? new AdvisorDatabase(vis, setup.Select(r => r + ".zip").ToList(), key6) : new AdvisorDatabase(vis, new List<string>(setup), key6);

				foreach (string singleFile in setup)
				{
					if (selection7 != null)
					{
						// In the zip case each path becomes a ConfigurationInstance task without
						// checking whether the path exists.
						ConfigurationInstance zip = new ConfigurationInstance(vis, singleFile, batchReceiver, this, null, usecontrol, comparex2, isvar13, useselection4, null, result5, selection7);
						zip.MapReg(RemoveGetter);
						AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().Tasks.LoginComparator(zip);
					}
					else
					{
						// Without zip options, a path that is neither an existing file nor an
						// existing directory is skipped and nothing is reported.
						if (File.Exists(singleFile) || Directory.Exists(singleFile))
						{
							// ComputeIndexer chooses between the two upload task classes; both get
							// RemoveGetter as their callback.
							if (FacadeIdentifier.ComputeIndexer(singleFile))
							{
								CreatorIdentifier upload = new CreatorIdentifier(vis, singleFile, batchReceiver, this, usecontrol, comparex2, isvar13, useselection4, result5);
								upload.MapReg(RemoveGetter);
								AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().Tasks.LoginComparator(upload);
							}
							else
							{
								SetterBaseExpression upload = new SetterBaseExpression(vis, singleFile, batchReceiver, this, null, usecontrol, comparex2, isvar13, useselection4, null, result5);
								upload.MapReg(RemoveGetter);
								AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().Tasks.LoginComparator(upload);
							}
						}
					}
				}
			}
			catch (FileNotFoundException nfe)
			{
				// Only FileNotFoundException is caught here, and it is logged with its message and
				// file name; other exceptions reach the caller.
				BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, nfe.Message + " " + nfe.FileName);
			}
		}

		/// <summary>
		/// Queues tasks for a list of items with a target string and a strip flag, grouped under
		/// one ValueDatabase. MapperCode items become IssuerTokenList, AccountTokenList items
		/// become ValueIdentifier, and BaseCode items are first resolved by ReadGetter on the
		/// thread pool. None of these tasks registers RemoveGetter, so no event fires when they
		/// finish. Items of any other type are ignored.
		/// </summary>
		public static void ComputeGetter(List<PrototypeCode> param, string result, bool striprole, ConflictOptions last2 = ConflictOptions.NotSelected)
		{
			ValueDatabase globalOperationArgs = new ValueDatabase(result, param, last2);

			foreach (PrototypeCode serializerItem in param)
			{
				if (serializerItem is BaseCode)
				{
					// Since C# 5, a foreach variable is a fresh variable on each iteration, so
					// each queued lambda sees its own item.
					System.Threading.ThreadPool.QueueUserWorkItem((o) => ReadGetter(serializerItem as BaseCode, result, striprole, globalOperationArgs));
				}
				else if (serializerItem is MapperCode)
				{
					IssuerTokenList save = new IssuerTokenList(serializerItem as MapperCode, result, globalOperationArgs, null, striprole);
					AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().Tasks.LoginComparator(save);
				}
				else if (serializerItem is AccountTokenList)
				{
					ValueIdentifier export = new ValueIdentifier((AccountTokenList)serializerItem, result, globalOperationArgs, striprole);
					AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().Tasks.LoginComparator(export);
				}
			}
        }

		/// <summary>
		/// Resolves a BaseCode to the item it refers to through ForgotBatchDescriptor. A null
		/// result, or an item that is neither MapperCode nor AccountTokenList, queues nothing.
		/// </summary>
		private static void ReadGetter(BaseCode setup, string b, bool iscomp, ValueDatabase def2)
		{
			PrototypeCode item = setup.ForgotBatchDescriptor();

			if (item == null)
			{
				return;
			}

			if (item is MapperCode)
			{
				IssuerTokenList open = new IssuerTokenList(item as MapperCode, b, def2, null, iscomp);
				AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().Tasks.LoginComparator(open);
			}
			else if (item is AccountTokenList)
			{
				ValueIdentifier newFile = new ValueIdentifier(item as AccountTokenList, b, def2, iscomp);
				AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().Tasks.LoginComparator(newFile);
			}
		}

		/// <summary>
		/// Transfers items from another connection into folder ord, refused up front by
		/// ForgotGetter. One IssuerObserverSchema groups all items, and each task gets
		/// RemoveGetter, whose Transfer branch handles ClientIdentifier. Folder items
		/// (PropertyIdentifier) also register CollectGetter through RateIndexer, which lets them
		/// raise FindAuthentication. BaseCode items are resolved on the thread pool by RunGetter
		/// first.
		/// </summary>
		public void CancelGetter(List<PrototypeCode> spec, AccountTokenList ord, bool isdic, bool usereference2, bool iskey3, bool isinit4, string first5, ConflictOptions pol6 = ConflictOptions.NotSelected)
		{
			if (ForgotGetter(ord))
			{
				return;
			}

			IssuerObserverSchema table = new IssuerObserverSchema(ord, spec, pol6);

			foreach (PrototypeCode prototype in spec)
			{
				if (prototype is BaseCode)
				{
					System.Threading.ThreadPool.QueueUserWorkItem(o => RunGetter(prototype as BaseCode, ord, isdic, usereference2, iskey3, isinit4, first5, table));
				}
				else if (prototype is MapperCode)
				{
					ClientIdentifier instance = new ClientIdentifier(prototype as MapperCode, ord, table, this, null, isdic, usereference2, iskey3, isinit4, null, first5);
					instance.MapReg(RemoveGetter);
					AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().Tasks.LoginComparator(instance);
				}
				else if (prototype is AccountTokenList)
				{
					PropertyIdentifier remove = new PropertyIdentifier(prototype as AccountTokenList, ord, table, this, isdic, usereference2, iskey3, isinit4, first5);
					remove.MapReg(RemoveGetter);
					remove.RateIndexer(CollectGetter);
					AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().Tasks.LoginComparator(remove);
				}
			}
		}

		/// <summary>
		/// Same resolution as ReadGetter, but the resulting tasks get this instance's callbacks as
		/// in CancelGetter.
		/// </summary>
		private void RunGetter(BaseCode item, AccountTokenList map, bool overridepool, bool readparam2, bool stripasset3, bool calcsetup4, string first5, IssuerObserverSchema spec6)
		{
			PrototypeCode parseItem = item.ForgotBatchDescriptor();

			if (parseItem == null)
			{
				return;
			}

			if (parseItem is MapperCode)
			{
				ClientIdentifier seek = new ClientIdentifier(parseItem as MapperCode, map, spec6, this, null, overridepool, readparam2, stripasset3, calcsetup4, null, first5);
				seek.MapReg(RemoveGetter);
				AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().Tasks.LoginComparator(seek);
			}
			else if (parseItem is AccountTokenList)
			{
				PropertyIdentifier lst = new PropertyIdentifier(parseItem as AccountTokenList, map, spec6, this, overridepool, readparam2, stripasset3, calcsetup4, first5);
				lst.MapReg(RemoveGetter);
				lst.RateIndexer(CollectGetter);
				AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().Tasks.LoginComparator(lst);
			}
		}

		/// <summary>
		/// Starts a search on the thread pool. ExcludeGetter cancels it by setting Cancelled on the
		/// same TagObserverSchema object.
		/// </summary>
		public void WriteGetter(TagObserverSchema i)
		{
			System.Threading.ThreadPool.QueueUserWorkItem(CheckGetter, i);
		}

		private void CheckGetter(object last)
		{
			TagObserverSchema content = (TagObserverSchema)last;

			// When not connected, tries Connect without UI fallback. On failure the search still
			// gets an answer: ViewCallback with an empty list and true.
			if (!ReflectAuthentication())
			{
				if (!(bool)Connect(false))
				{
					content.ViewCallback(new List<PrototypeCode>(), true);
					return;
				}
			}

			// ReflectAuthentication is checked again because Connect can succeed while the root
			// list stays empty. A cancelled search returns here without any callback.
			if (!content.Cancelled && ReflectAuthentication())
			{
				Provider.Search(content);
			}
		}

		/// <summary>
		/// Cancellation only sets a flag; CheckGetter reads it once, so a search already passed to
		/// Provider.Search is not stopped by this.
		/// </summary>
		public void ExcludeGetter(TagObserverSchema init)
		{
			init.Cancelled = true;
		}

		/// <summary>
		/// Shared route to FindAuthentication, used by PropertyIdentifier tasks and by
		/// InitAuthentication after a folder is created.
		/// </summary>
		private void CollectGetter(AccountTokenList spec, object map, ServerModelConsumer temp)
		{
			if (m_RecordTokenizer != null)
			{
				m_RecordTokenizer(spec, map, temp);
			}
		}

		/// <summary>
		/// Handles a task that has reported back, choosing by its Operation. Each branch casts the
		/// task to one class, so tasks with that operation must be that class or derive from it;
		/// otherwise the cast throws InvalidCastException. Success means State == Completed, except
		/// in the Delete branch. Operations not listed here raise nothing.
		/// </summary>
		public void RemoveGetter(InitializerBaseExpression spec)
		{
			if (spec.Operation == TaskOperation.Delete)
			{
				if (interceptorTokenizer != null)
				{
					List<PrototypeCode> result = ((ProcAnnotationRole)spec).InvokeReader();
					AccountTokenList fol = ((ProcAnnotationRole)spec).FlushReader();

					foreach (PrototypeCode prototype in result)
					{
						// The Delete branch reports each removed item separately and passes true
						// without reading State.
						interceptorTokenizer(prototype, true, fol);
					}
				}
			}
			else if (spec.Operation == TaskOperation.Rename)
			{
				if (m_RuleTokenizer != null)
				{
					PrototypeCode returnUnit = ((RecordObserverWriter)spec).RateComparator();
					bool succeed = (spec.State == TaskState.Completed);
					m_RuleTokenizer(returnUnit, succeed, null);
				}
			}
			else if (spec.Operation == TaskOperation.Copy)
			{
				if (registryTokenizer != null)
				{
					PrototypeCode source = ((IteratorUtilsInstance)spec).StopReader();
					AccountTokenList dest = ((IteratorUtilsInstance)spec).ManageReader();
					AccountTokenList element = ((IteratorUtilsInstance)spec).ResetReader();
					bool succeed = (spec.State == TaskState.Completed);
					// Copy packs the destination and the second folder in this order, and
					// SetupAuthentication handlers unpack them by index.
					registryTokenizer(source, succeed, new object[] { dest, element });
				}
			}
			else if (spec.Operation == TaskOperation.Move)
			{
				if (m_ParameterTokenizer != null)
				{
					PrototypeCode asset = ((ParameterIdentifier)spec).WriteReg();
					AccountTokenList dst = ((ParameterIdentifier)spec).ExcludeReg();
					AccountTokenList src = ((ParameterIdentifier)spec).RemoveReg();
					bool succeed = (spec.State == TaskState.Completed);
					// Move and Restore both send object[] { destination, source } on
					// ManageAuthentication.
					m_ParameterTokenizer(asset, succeed, new object[] { dst, src });
				}
			}
			else if (spec.Operation == TaskOperation.Upload || spec.Operation == TaskOperation.ZipUpload)
			{
				if (_BridgeTokenizer != null)
				{
					AccountTokenList mnu = ((SetterBaseExpression)spec).LogoutIndexer();
					bool success = (spec.State == TaskState.Completed);
					// Upload and zip upload report the target folder together with the task's
					// Source and State.
					_BridgeTokenizer(mnu, success, (spec as SetterBaseExpression).Source, (spec as SetterBaseExpression).State);
				}
			}
			else if (spec.Operation == TaskOperation.Transfer)
			{
				if (_BridgeTokenizer != null)
				{
					AccountTokenList dst = ((ClientIdentifier)spec).ForgotComparator();
					bool succeed = (spec.State == TaskState.Completed);
					// Transfers use the same event as uploads, taking the target folder from
					// ForgotComparator.
					_BridgeTokenizer(dst, succeed, ((ClientIdentifier)spec).Source, ((ClientIdentifier)spec).State);
				}
			}
			else if (spec.Operation == TaskOperation.Restore)
			{
				if (m_ParameterTokenizer != null)
				{
					PrototypeCode asset = ((CodeIdentifier)spec).SetupComparator();
					AccountTokenList dst = ((CodeIdentifier)spec).ChangeComparator();
					AccountTokenList src = ((CodeIdentifier)spec).OrderComparator();
					bool succeed = (spec.State == TaskState.Completed);
					m_ParameterTokenizer(asset, succeed, new object[] { dst, src });
				}
			}
		}

		/// <summary>
		/// Depth-first search for info anywhere below connection. A file matches by being in a
		/// folder's Files list, a folder by being in a subfolder list. The search recurses into
		/// every subfolder until it finds a hit, and only cached lists are searched, so levels that
		/// were never loaded count as not found. Example: A holds B and B holds C; ResolveGetter(C,
		/// A) misses A's own lists, recurses into B and finds C.
		/// </summary>
		public static bool ResolveGetter(PrototypeCode info, AccountTokenList connection)
		{
			if (info is MapperCode)
			{
				if (connection.Files != null && connection.Files.Contains(info as MapperCode))
				{
					return true;
				}
			}
			else if (info is AccountTokenList)
			{
				if (connection.DestroyMap() != null && connection.DestroyMap().Contains(info as AccountTokenList))
				{
					return true;
				}
			}

			if (connection.DestroyMap() != null)
			{
				foreach (AccountTokenList subfolder in connection.DestroyMap())
				{
					if (ResolveGetter(info, subfolder))
					{
						return true;
					}
				}

				return false;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Decides whether asset may be dropped into result. The target must be a folder other than
		/// the asset. Files always pass. A folder passes only if the target is not below it, so
		/// dragging A onto A/B returns false because ResolveGetter finds B under A.
		/// </summary>
		public static bool CountGetter(PrototypeCode asset, PrototypeCode result)
		{
			if (!(result is AccountTokenList))
			{
				return false;
			}

			if (asset == result)
			{
				return false;
			}

			if (asset is MapperCode)
			{
				return true;
			}
			else if (asset is AccountTokenList)
			{
				if (!ResolveGetter(result, asset as AccountTokenList))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// An empty list is rejected, and one failing item rejects the whole list.
		/// </summary>
		public static bool RevertGetter(List<PrototypeCode> info, PrototypeCode result)
		{
			if (info.Count == 0)
			{
				return false;
			}

			foreach (PrototypeCode asset in info)
			{
				if (!CountGetter(asset, result))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Recursively refreshes spec and its subtree. A folder refreshes when PatchMap is true or
		/// ismap forces it, and a failed refresh returns false without visiting its subfolders. The
		/// subfolder list is copied before the loop, so a refresh that replaces DestroyMap's
		/// contents does not disturb the loop. Because &amp;&amp; short-circuits, once one
		/// subfolder fails, the later ones are not visited.
		/// </summary>
		public static bool RateAuthentication(AccountTokenList spec, bool ismap)
		{
			if (spec.PatchMap() || ismap)
			{

				if (!(bool)spec.Refresh())
				{
					return false;
				}
			}

			bool value = true;

			List<AccountTokenList> subfolders = new List<AccountTokenList>(spec.DestroyMap());

			foreach (AccountTokenList subfolder in subfolders)
			{
				value = value && RateAuthentication(subfolder, ismap);
			}

			return value;
		}

		/// <summary>
		/// Resolves the rest of a path below folder value, loading Files with Refresh if it is
		/// still null. Each call handles one segment: with more segments to come, that segment must
		/// name a subfolder and the call recurses; on the last segment, files are tried before
		/// subfolders, so a file and a folder with the same name resolve to the file.
		/// </summary>
		private PrototypeCode ConcatAuthentication(AccountTokenList value, string result)
		{
			if (value.Files == null)
			{
				if (!(bool)value.Refresh())
				{
					return null;
				}
			}

			// The path splits at the first '/': "a/b/c" gives "a" and "b/c", "a" gives "a" and "",
			// and "a/" also gives "a" and "", so it is treated as the last segment.
			string uriSegment = result.Contains('/') ? result.Substring(0, result.IndexOf('/')) : result;
			string uriRemaining = result.Contains('/') ? result.Substring(result.IndexOf('/') + 1) : "";

			if (uriRemaining.Length > 0)
			{
				AccountTokenList subDir;

				// Each list is locked while it is searched, keeping lookups consistent with other
				// code that locks the same list objects.
				lock (value.DestroyMap())
				{
					subDir = value.DestroyMap().FirstOrDefault(subf => { return PrepareAuthentication(subf.Name, uriSegment); });
				}
				if (subDir != null)
				{
					return ConcatAuthentication(subDir, uriRemaining);
				}
				else
				{
					return null;
				}
			}

			lock (value.Files)
			{
				PrototypeCode file = value.Files.FirstOrDefault(f => { return PrepareAuthentication(f.Name, uriSegment); });

				if (file != null)
				{
					return file;
				}
			}

			lock (value.DestroyMap())
			{
				return value.DestroyMap().FirstOrDefault(subfolder => { return PrepareAuthentication(subfolder.Name, uriSegment); });
			}
		}

		/// <summary>
		/// Returns the lookup result only when it is a folder; a file or no match gives null.
		/// </summary>
		public AccountTokenList PushAuthentication(string first)
		{
			PrototypeCode item = LoginAuthentication(first);

			if (item is AccountTokenList)
			{
				return item as AccountTokenList;
			}

			return null;
		}

		/// <summary>
		/// LoginAuthentication and ConcatAuthentication match names through this.
		/// LogoutAuthentication, RestartAuthentication, CallAuthentication and PrintAuthentication
		/// compare with == instead, which is case-sensitive and does not normalize. CurrentCulture
		/// comparison makes results depend on the thread's culture.
		/// </summary>
		private bool PrepareAuthentication(string info, string caller)
		{
			// Names are compared after normalising both sides with NormalizeFormC. Case is ignored
			// only when the provider reports CaseInsensitive.
			return String.Equals(StringExtensions.NormalizeFormC(info), StringExtensions.NormalizeFormC(caller), Provider.TestBatchCreator(CloudFeatures.CaseInsensitive) ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture);
		}

		/// <summary>
		/// Resolves a path such as "Root/sub/file": the first segment must name a root folder, and
		/// the rest goes to ConcatAuthentication. Connects on demand. A failed connect, an unknown
		/// root or any missing segment returns null, and only the first root with a matching name
		/// is tried.
		/// </summary>
		public PrototypeCode LoginAuthentication(string value)
		{
			bool status = true;

			if (!ReflectAuthentication())
			{
				status = (bool)Connect();
			}

			if (status)
			{
				string uriSegment = value.Contains('/') ? value.Substring(0, value.IndexOf('/')) : value;
				string uriRemaining = value.Contains('/') ? value.Substring(value.IndexOf('/') + 1) : "";

				foreach (AccountTokenList subf in Provider.ResolveMap())
				{
					if (PrepareAuthentication(subf.Name, uriSegment))
					{
						if (uriRemaining.Length > 0)
						{
							return ConcatAuthentication(subf, uriRemaining);
						}
						else
						{
							return subf;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Maps a plain name to its stored form when a key is given. The name plus "-vrfy-" is
		/// encrypted with key second; '+' and '/' become '_' and '-' so the result does not split
		/// as a path; ".cl2" is appended. A null or empty key returns the name unchanged.
		/// InstantiateAuthentication reverses this.
		/// </summary>
		public static string QueryAuthentication(string info, string second)
		{
			if (string.IsNullOrEmpty(second))
			{
				return info;
			}
			else
			{
				return StringEncryption.Encrypt(info + "-vrfy-", second).Replace("+", "_").Replace("/", "-") + ".cl2";
			}
		}

		/// <summary>
		/// Resolves the rest of a path where names may be stored encrypted. At each level a child
		/// matches by its plain name or its QueryAuthentication form. On the last segment, files
		/// are tried before folders, and the plain name before the encrypted one.
		/// </summary>
		private PrototypeCode RestartAuthentication(AccountTokenList def, string ivk, string c)
		{
			if (def.Files == null)
			{
				if (!(bool)def.Refresh())
				{
					return null;
				}
			}

			string uriSegment = ivk.Contains('/') ? ivk.Substring(0, ivk.IndexOf('/')) : ivk;
			string uriRemaining = ivk.Contains('/') ? ivk.Substring(ivk.IndexOf('/') + 1) : "";

			// With an empty key, nameSegment equals uriSegment, so both checks test the same name.
			string nameSegment = QueryAuthentication(uriSegment, c);

			if (uriRemaining.Length > 0)
			{
				foreach (AccountTokenList subf in def.DestroyMap())
				{
					if (subf.Name == uriSegment || subf.Name == nameSegment)
					{
						return RestartAuthentication(subf, uriRemaining, c);
					}
				}

				return null;
			}

			lock (def.Files)
			{
				MapperCode file = def.Files.FirstOrDefault(f => { return f.Name == uriSegment; });

				if (file == null)
				{
					file = def.Files.FirstOrDefault(f => { return f.Name == nameSegment; });
				}

				if (file != null)
				{
					return file;
				}
			}

			lock (def.DestroyMap())
			{
				AccountTokenList subfolder = def.DestroyMap().FirstOrDefault(sub => { return sub.Name == uriSegment; });

				if (subfolder == null)
				{
					subfolder = def.DestroyMap().FirstOrDefault(sub => { return sub.Name == nameSegment; });
				}

				return subfolder;
			}
		}

		/// <summary>
		/// Folder-only wrapper around LogoutAuthentication.
		/// </summary>
		public AccountTokenList AssetAuthentication(string key, string b)
		{
			PrototypeCode item = LogoutAuthentication(key, b);

			if (item is AccountTokenList)
			{
				return item as AccountTokenList;
			}

			return null;
		}

		/// <summary>
		/// Like LoginAuthentication but for names that may be encrypted with key cfg. Root folders
		/// are matched only by plain name, and deeper levels go through RestartAuthentication.
		/// </summary>
		public PrototypeCode LogoutAuthentication(string item, string cfg)
		{
			bool status = true;

			if (!ReflectAuthentication())
			{
				status = (bool)Connect();
			}
			if (!status)
			{
				return null;
			}

			string uriSegment = item.Contains('/') ? item.Substring(0, item.IndexOf('/')) : item;
			string uriRemaining = !item.Contains('/') ? "" : item.Substring(item.IndexOf('/') + 1);

			foreach (AccountTokenList subfolder in Provider.ResolveMap())
			{
				if (subfolder.Name == uriSegment)
				{
					if (uriRemaining.Length == 0)
					{
						return subfolder;
					}
					else
					{
						return RestartAuthentication(subfolder, uriRemaining, cfg);
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Turns a stored path back into a readable one with key cont. A segment ending in
		/// ".cloudencoded2" or ".cl2" has '_' and '-' mapped back, its suffix removed and its text
		/// decrypted. The decrypted text is used only if it ends with "-vrfy-", which is then cut;
		/// otherwise the stored segment is kept. A ".cloudencoded" suffix is simply removed.
		/// Without a key, the input is returned unchanged.
		/// </summary>
		public static string InstantiateAuthentication(string asset, string cont)
		{
			if (!string.IsNullOrEmpty(cont))
			{
				string result = "";
				string uriRemaining = "";

				do
				{
					string uriSegment = asset.Contains('/') ? asset.Substring(0, asset.IndexOf('/')) : asset;

					uriRemaining = asset.Contains('/') ? asset.Substring(asset.IndexOf('/') + 1) : "";

					if (uriSegment.EndsWith(".cloudencoded2") || uriSegment.EndsWith(".cl2"))
					{
						string decoded = StringEncryption.Decrypt(uriSegment.Replace("_", "+").Replace("-", "/").Replace(".cloudencoded2", "").Replace(".cl2", ""), cont, false);

						if (decoded.EndsWith("-vrfy-"))
						{
							// Cuts the six characters of "-vrfy-" from the end.
							decoded = decoded.Remove(decoded.Length - 6);
							uriSegment = decoded;
						}
					}
					else if (uriSegment.EndsWith(".cloudencoded"))
					{
						uriSegment = uriSegment.Replace(".cloudencoded", "");
					}

					// Every non-empty segment gets a leading '/', so "a/b.cloudencoded" becomes
					// "/a/b". An empty segment, as in "/a", adds nothing, and the loop continues,
					// giving "/a".
					if (uriSegment.Length > 0)
					{
						result += "/";
					}

					result += uriSegment;
					// The loop ends when nothing remains, so "a/" stops after "a".
					asset = uriRemaining;
				}
				while (!string.IsNullOrEmpty(asset));

				return result;
			}
			else
			{
				return asset;
			}
		}

		/// <summary>
		/// Resolves the rest of a path below def and creates each missing folder with
		/// InitAuthentication, using the encrypted name nameSegment (the plain name when helper is
		/// empty). An existing child is looked up by encrypted name first, then by plain name. When
		/// a create fails, def is refreshed and null is returned, which fails the whole call. After
		/// a successful create, the new folder is fetched again with PrintMap.
		/// </summary>
		private AccountTokenList CompareAuthentication(AccountTokenList def, string pred, string helper)
		{
			if (def.Files == null)
			{
				if (!(bool)def.Refresh())
				{
					return null;
				}
			}

			string uriSegment = pred.Contains('/') ? pred.Substring(0, pred.IndexOf('/')) : pred;
			string uriRemaining = pred.Contains('/') ? pred.Substring(pred.IndexOf('/') + 1) : "";
			string nameSegment = QueryAuthentication(uriSegment, helper);

			if (uriRemaining.Length == 0)
			{
				AccountTokenList subfolder = def.PrintMap(nameSegment);

				if (subfolder == null)
				{
					subfolder = def.PrintMap(uriSegment);
				}

				if (subfolder != null)
				{
					return subfolder;
				}
				else
				{
					// New folders are created under nameSegment, so with a key set they are stored
					// under their encrypted name.
					if (!(bool)InitAuthentication(def, nameSegment))
					{
						def.Refresh();
						return null;
					}
					else
					{
						return def.PrintMap(nameSegment);
					}
				}
			}
			else
			{
				AccountTokenList subfolder = def.PrintMap(nameSegment);

				if (subfolder == null)
				{
					subfolder = def.PrintMap(uriSegment);
				}

				if (subfolder == null)
				{
					if ((bool)InitAuthentication(def, nameSegment))
					{
						subfolder = def.PrintMap(nameSegment);
					}
					else
					{
						def.Refresh();
					}
				}

				if (subfolder != null)
				{
					return CompareAuthentication(subfolder, uriRemaining, helper);
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Entry point for CompareAuthentication: connects on demand and matches the root by plain
		/// name only. Roots are never created, so a missing root gives null.
		/// </summary>
		public AccountTokenList CallAuthentication(string i, string reg)
		{
			bool status = true;

			if (!ReflectAuthentication())
			{
				status = (bool)Connect();
			}
			if (!status)
			{
				return null;
			}

			string uriSegment = i.Contains('/') ? i.Substring(0, i.IndexOf('/')) : i;
			string uriRemaining = i.Contains('/') ? i.Substring(i.IndexOf('/') + 1) : "";

			foreach (AccountTokenList subfolder in Provider.ResolveMap())
			{
				if (subfolder.Name == uriSegment)
				{
					if (uriRemaining.Length > 0)
					{
						return CompareAuthentication(subfolder, uriRemaining, reg);
					}
					else
					{
						return subfolder;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Same walk as CompareAuthentication without encryption: missing folders are created under
		/// their plain names. Example: "a/b" below X looks up "a", creates it if missing, then
		/// recurses with "b".
		/// </summary>
		private AccountTokenList IncludeAuthentication(AccountTokenList init, string ord)
		{
			if (init.Files == null)
			{
				if (!(bool)init.Refresh())
				{
					return null;
				}
			}

			string uriSegment = ord.Contains('/') ? ord.Substring(0, ord.IndexOf('/')) : ord;
			string uriRemaining = ord.Contains('/') ? ord.Substring(ord.IndexOf('/') + 1) : "";

			if (uriRemaining.Length > 0)
			{
				AccountTokenList subfolder = init.PrintMap(uriSegment);

				if (subfolder == null)
				{
					if (!(bool)InitAuthentication(init, uriSegment))
					{
						init.Refresh();
					}
					else
					{
						subfolder = init.PrintMap(uriSegment);
					}
				}

				if (subfolder != null)
				{
					return IncludeAuthentication(subfolder, uriRemaining);
				}
				else
				{
					return null;
				}
			}
			else
			{
				AccountTokenList subfolder = init.PrintMap(uriSegment);

				if (subfolder == null)
				{
					if (!(bool)InitAuthentication(init, uriSegment))
					{
						init.Refresh();
						return null;
					}
					else
					{
						return init.PrintMap(uriSegment);
					}
				}
				else
				{
					return subfolder;
				}
			}
		}

		/// <summary>
		/// Entry point for IncludeAuthentication. Connects on demand, matches the root by plain
		/// name, and returns null when the root is missing or the connect fails.
		/// </summary>
		public AccountTokenList PrintAuthentication(string value)
		{
			bool status = true;

			if (!ReflectAuthentication())
			{
				status = (bool)Connect();
			}

			if (status)
			{
				string uriSegment = value.Contains('/') ? value.Substring(0, value.IndexOf('/')) : value;
				string uriRemaining = value.Contains('/') ? value.Substring(value.IndexOf('/') + 1) : "";

				foreach (AccountTokenList subf in Provider.ResolveMap())
				{
					if (subf.Name == uriSegment)
					{
						if (uriRemaining.Length > 0)
						{
							return IncludeAuthentication(subf, uriRemaining);
						}
						else
						{
							return subf;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Creates subfolder b in v with InsertBatchCreator and logs twice: before, in the
		/// GettingLink state, and after, as Completed or Error. On success, CollectGetter raises
		/// FindAuthentication for v with a null second argument. Any exception is caught, and a
		/// SerializerWrapperItem wrapping null is returned instead.
		/// </summary>
		public ServerModelConsumer InitAuthentication(AccountTokenList v, string b)
		{
			try
			{
				BridgeTokenLicense.CalcProducer().UpdateProducer(BridgeTokenLicense.LogImportance.Detailed, "CreateFolder", FacadeIdentifier.DeleteIndexer(TaskState.GettingLink), null, v.OrderBatchCreator(), b);

				ServerModelConsumer status = v.InsertBatchCreator(b);

				if (status)
				{
					CollectGetter(v, null, status);
				}

				BridgeTokenLicense.CalcProducer().UpdateProducer(BridgeTokenLicense.LogImportance.Normal, "CreateFolder", FacadeIdentifier.DeleteIndexer(status ? TaskState.Completed : TaskState.Error), status.SetMock(), v.OrderBatchCreator(), b);

				return status;
			}
			catch
			{
				return new SerializerWrapperItem(null);
			}
		}

		/// <summary>
		/// Handles a drop onto folder key. Data in the "cloudfiles" format goes to
		/// DefineAuthentication. Otherwise a shell file drop is uploaded through the tokenizer that
		/// ChangeConfig returns for key, and any other data is ignored. isMove is read before
		/// Effect is overwritten with Copy, so the original effect still sets the upload's move
		/// flag.
		/// </summary>
		public static void NewAuthentication(AccountTokenList key, DragEventArgs ivk, bool extractconsumer, bool isasset2, bool removesecond3, ZipOptions cont4)
		{
			bool isMove = ivk.Effect == DragDropEffects.Move;

			if (!ivk.Data.GetDataPresent("cloudfiles"))
			{
				if (ivk.Data.GetDataPresent(DataFormats.FileDrop))
				{
					ivk.Effect = DragDropEffects.Copy;

					string[] files = (string[])ivk.Data.GetData(DataFormats.FileDrop);

					// If ChangeConfig returns null, nothing is uploaded and nothing is reported.
					DefinitionTokenizer tokenizer = AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().ChangeConfig(key);

					if (tokenizer != null)
					{
						tokenizer.InterruptGetter(files, key, isMove, extractconsumer, isasset2, removesecond3, null, ConflictOptions.NotSelected, cont4);
					}
				}
			}
			else
			{
				ProductAnnotationRole array = (ProductAnnotationRole)ivk.Data.GetData("cloudfiles");
				DefineAuthentication(array, key, isMove, extractconsumer, isasset2, removesecond3);
			}
		}

		/// <summary>
		/// Reports whether a paste into config is allowed. It returns false only when a clipboard
		/// item from the same connection resolves to nothing or fails CountGetter. Items from other
		/// connections are not checked, a clipboard without "cloudfiles" gives true, and any
		/// exception is swallowed and also gives true.
		/// </summary>
		public static bool RegisterAuthentication(AccountTokenList config)
		{
			try
			{
				if (Clipboard.ContainsData("cloudfiles"))
				{
					ProductAnnotationRole array = (ProductAnnotationRole)Clipboard.GetData("cloudfiles");

					if (array != null)
					{
						DefinitionTokenizer tokenizer = AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().ChangeConfig(config);

						foreach (ErrorDatabase pipe in array.interpreterDatabase)
						{
							// ConnectConfig finds the tokenizer for the item's stored provider
							// data; reference equality with the target's tokenizer decides whether
							// the item gets same-connection handling.
							DefinitionTokenizer source = AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().ConnectConfig(pipe.Provider, pipe._DispatcherDatabase, pipe.m_BaseDatabase);

							if (source == tokenizer)
							{
								PrototypeCode item = tokenizer.LoginAuthentication(pipe.m_AnnotationDatabase);

								if (item == null || !CountGetter(item, config))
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

		/// <summary>
		/// Pastes into config. Cloud items go to DefineAuthentication, and the clipboard is cleared
		/// after a move, so a second paste finds nothing. Local file lists are uploaded through
		/// InterruptGetter with the same move flag.
		/// </summary>
		public static void SelectAuthentication(AccountTokenList config, bool isord, bool istemp, bool havecust2, ZipOptions config3)
		{
			DataObject data = Clipboard.GetDataObject() as DataObject;
			MemoryStream dropEffect = data.GetData("Preferred DropEffect") as MemoryStream;
			bool isMove = false;

			if (dropEffect != null)
			{
				byte[] dropEffectBytes = new byte[4];
				dropEffect.Read(dropEffectBytes, 0, 4);
				// isMove is true only when the four bytes read are 2, 0, 0, 0, the little-endian
				// 32-bit value 2; bytes not filled by Read stay 0.
				isMove = dropEffectBytes[0] == 2 && dropEffectBytes[1] == 0 && dropEffectBytes[2] == 0 && dropEffectBytes[3] == 0;
			}

			if (Clipboard.ContainsData("cloudfiles"))
			{
				ProductAnnotationRole array = (ProductAnnotationRole)Clipboard.GetData("cloudfiles");
				if (array != null)
				{
					DefineAuthentication(array, config, isMove, isord, istemp, havecust2);
				}
				if (isMove)
				{
					Clipboard.Clear();
				}
			}
			else if (Clipboard.ContainsFileDropList())
			{
				string[] files = (new List<string>(data.GetFileDropList().Cast<string>())).ToArray();
				DefinitionTokenizer stream = AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().ChangeConfig(config);
				stream.InterruptGetter(files, config, isMove, isord, istemp, havecust2, null, ConflictOptions.NotSelected, config3);
			}
		}

		/// <summary>
		/// Routes cloud items into folder pred. Items on the target's own connection are resolved
		/// and then copied (MoveGetter) or moved (SortGetter). They are skipped when CountGetter
		/// rejects the target or, for a move only, when PostMap already returns pred; a copy into
		/// the same folder is allowed. Items from another known connection are collected for one
		/// CancelGetter transfer. Items whose connection is not found are dropped.
		/// </summary>
		public static void DefineAuthentication(ProductAnnotationRole param, AccountTokenList pred, bool skiphelper, bool outputreg2, bool setconnection3, bool task4needed)
		{
			List<PrototypeCode> sel = new List<PrototypeCode>();
			DefinitionTokenizer tokenizer = AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().ChangeConfig(pred);

			foreach (ErrorDatabase pipe in param.interpreterDatabase)
			{
				DefinitionTokenizer source = AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().ConnectConfig(pipe.Provider, pipe._DispatcherDatabase, pipe.m_BaseDatabase);

				if (source == tokenizer)
				{
					PrototypeCode item = tokenizer.LoginAuthentication(pipe.m_AnnotationDatabase);
					if (item != null)
					{
						if (!skiphelper || item.PostMap() != pred)
						{
							if (CountGetter(item, pred))
							{
								if (!skiphelper)
								{
									tokenizer.MoveGetter(item, pred);
								}
								else
								{
									tokenizer.SortGetter(item, pred);
								}
							}
						}
					}
				}
				else if (source != null)
				{
					PrototypeCode item = source.LoginAuthentication(pipe.m_AnnotationDatabase);

					if (item != null)
					{
						sel.Add(item);
					}
				}
			}

			if (sel.Count > 0)
			{
				// The transfer batch uses the default conflict option and a null string.
				tokenizer.CancelGetter(sel, pred, skiphelper, outputreg2, setconnection3, task4needed, null);
			}
		}

		/// <summary>
		/// Picks the drag-over effect for folder selection. Internal item lists start as Copy,
		/// become Move when item 0's SetupMap equals the target's, and become None if RevertGetter
		/// rejects the list. With bit value 8 set in KeyState, Move and Copy swap when the other
		/// effect is allowed. Example: a same-connection drag with that bit set and Copy allowed
		/// gives Copy.
		/// </summary>
		public static DragDropEffects CloneAuthentication(DragEventArgs last, AccountTokenList selection)
		{
			DragDropEffects effect = DragDropEffects.Copy;

			if (last.Data.GetDataPresent(typeof(List<PrototypeCode>)))
			{
				List<PrototypeCode> source = last.Data.GetData(typeof(List<PrototypeCode>)) as List<PrototypeCode>;

				// Only the first item is compared, so a mixed list takes its starting effect from
				// item 0.
				if (source[0].SetupMap() == selection.SetupMap())
				{
					effect = DragDropEffects.Move;
				}

				if (RevertGetter(source, selection))
				{
					if ((last.KeyState & 8) == 8)
					{
						if (effect == DragDropEffects.Copy && (last.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
						{
							effect = DragDropEffects.Move;
						}
						else if (effect == DragDropEffects.Move && (last.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
						{
							effect = DragDropEffects.Copy;
						}
					}
				}
				else
				{
					effect = DragDropEffects.None;
				}
			}
			else if (last.Data.GetDataPresent(DataFormats.FileDrop))
			{
				// Shell file drops stay Copy unless bit value 8 is set and Move is allowed; any
				// other data gives None.
				if ((last.KeyState & 8) == 8 && (last.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
				{
					effect = DragDropEffects.Move;
				}
			}
			else
			{
				effect = DragDropEffects.None;
			}

			return effect;
		}

		/// <summary>
		/// Queues a task built elsewhere and attaches this instance's callbacks, matching how the
		/// task was built here. IssuerTokenList and ValueIdentifier get none, as in ComputeGetter.
		/// SetterBaseExpression, CreatorIdentifier, ClientIdentifier and PropertyIdentifier get
		/// RemoveGetter, and PropertyIdentifier also gets CollectGetter. A task matching none of
		/// these is checks is queued without callbacks.
		/// </summary>
		internal void InsertAuthentication(InitializerBaseExpression init)
		{
			if (!(init is IssuerTokenList))
			{
				if (!(init is ValueIdentifier))
				{
					if (init is SetterBaseExpression)
					{
						init.MapReg(RemoveGetter);
					}
					else if (init is CreatorIdentifier)
					{
						init.MapReg(RemoveGetter);
					}
					else if (init is ClientIdentifier)
					{
						init.MapReg(RemoveGetter);
					}
					else if (init is PropertyIdentifier)
					{
						init.MapReg(RemoveGetter);
						((PropertyIdentifier)init).RateIndexer(CollectGetter);
					}
				}
			}

			AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().Tasks.LoginComparator(init);
		}

		/// <summary>
		/// Picks a hash type that both sides support. Two IssuerCollection values give SHA1
		/// directly. Otherwise each side's list comes from SetupMap().NewBatchCreator() for a
		/// PrototypeCode, from SetterPredicate.ViewMock() for an IssuerCollection, or is empty.
		/// With no common entry, the result is null.
		/// </summary>
		internal static HashEnum? SearchAuthentication(ExceptionDispatcherSerializer js1, ExceptionDispatcherSerializer js2)
		{
			if (js1 is IssuerCollection && js2 is IssuerCollection)
			{
				return HashEnum.SHA1;
			}

			List<HashEnum> ht2;

			if (js2 is PrototypeCode)
			{
				ht2 = (js2 as PrototypeCode).SetupMap().NewBatchCreator();
			}
			else if (js2 is IssuerCollection)
			{
				ht2 = SetterPredicate.ViewMock();
			}
			else
			{
				ht2 = new List<HashEnum>();
			}

			List<HashEnum> ht1;

			if (js1 is PrototypeCode)
			{
				ht1 = (js1 as PrototypeCode).SetupMap().NewBatchCreator();
			}
			else if (js1 is IssuerCollection)
			{
				ht1 = SetterPredicate.ViewMock();
			}
			else
			{
				ht1 = new List<HashEnum>();
			}

			// Intersect keeps the order of ht1, so the first shared entry of ht1 wins: ht1 = [A,
			// SHA1] and ht2 = [SHA1, A] gives A.
			List<HashEnum> hashTypes = ht1.Intersect(ht2).ToList();

			if (hashTypes.Count > 0)
			{
				return hashTypes[0];
			}

			return null;
		}

		/// <summary>
		/// Adds ID_setup to the running total, and once enough has built up, resets the total and
		/// starts PublishGetter's refresh. Does nothing when paramsTokenizer is set, and swallows
		/// every exception.
		/// </summary>
		public void UpdateAuthentication(long ID_setup)
		{
			try
			{
				if (AirExplorer.Properties.StrategyCandidateProperty.AddAuthentication().paramsTokenizer)
				{
					return;
				}

				// Takes the same lock as Connect, so an update waits while a connect is running.
				lock (this)
				{
					m_DatabaseTokenizer += ID_setup;

					long pushed = Provider.Available;
					// The limit on the total is 10485760, raised to 104857600 when Available is
					// above 1073741824.
					long proposedPercent = 10485760;

					if (pushed > 1073741824)
					{
						proposedPercent = 104857600;
					}

					// When Available is zero or negative, neither trigger is checked and the total
					// keeps growing.
					if (pushed > 0)
					{
						// The first test fires once the total passes about two thirds of
						// Available. Example: Available 3000 and total 2001 gives 999 < 1000, so
						// the total resets and a refresh is queued.
						if (pushed - m_DatabaseTokenizer < pushed / 3 || m_DatabaseTokenizer > proposedPercent)
						{
							m_DatabaseTokenizer = 0;
							PublishGetter();
						}
					}
				}
			}
			catch
			{
			}
		}
	}
}
