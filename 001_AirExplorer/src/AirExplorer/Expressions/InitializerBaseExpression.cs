using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Xml;
using AirExplorer.Annotations;
using AirExplorer.Licensing;
using AirExplorer.Listeners;
using AirExplorer.Resolver;
using AirExplorer.Services;
using AirExplorer.Structs;
using CloudClient;
using Renci.Common;

namespace AirExplorer.Expressions {
	/// <summary>
	/// All the remote instances of the app must derive from this class (<see cref="InitializerBaseExpression"/>). 
	/// We are using this class to ensures that all the remote instances will share common fields and functions.
	/// </summary>
	abstract class InitializerBaseExpression
	{
		#region Members

		/// <summary>
		/// The state of the instance.
		/// </summary>
		private TaskState _state;

		/// <summary>
		/// The type / operation performed by this remote instance.
		/// </summary>
		private TaskOperation _operation;

		/// <summary>
		/// The source.
		/// </summary>
		private String _source;

		/// <summary>
		/// The destination. 
		/// </summary>
		private String _destination;

		/// <summary>
		/// The progress.
		/// </summary>
		private int _progress;

		/// <summary>
		/// The size of transfered files.
		/// </summary>
		private Int64 _size;

		/// <summary>
		/// The size of data really transferred.
		/// </summary>
		private Int64 _includesize;

		/// <summary>
		/// The speed in kb.
		/// </summary>
		private double _speed;

		/// <summary>
		/// The estimated time left this task needs to be completed.
		/// </summary>
		private TimeSpan _estimated;

		/// <summary>
		/// The childs of this instance.
		/// </summary>
		private List<InitializerBaseExpression> _childs;

		/// <summary>
		/// If set to true it means that this instance have an unknown state (on the local computer).
		/// </summary>
		private Boolean _unknownState;

		/// <summary>
		/// The provider transfer handler that is responsable of transfers on this instance.
		/// </summary>
		private DefinitionTokenizer _tokenRef;

		/// <summary>
		/// The parent of this instance. NULL if it is a root.
		/// </summary>
		private InitializerBaseExpression _parent;

		// The last error description of this instance.
		private String _id;

		/// <summary>
		/// The log of transferred bytes by time, used to compute the speed.
		/// </summary>
		protected SortedList<DateTime, Int64> speedlog;

		/// <summary>
		/// Last speed check.
		/// </summary>
		protected DateTime _speedlast;

		/// <summary>
		/// The bytes transferred so far.
		/// </summary>
		protected Int64 _speedtransferred;

		/// <summary>
		/// This flag determine if the task is initialized or not.
		/// </summary>
		private bool _isInitialized;

		/// <summary>
		/// The retries if any.
		/// </summary>
		private int _retries;

		/// <summary>
		/// The start time.
		/// </summary>
		private DateTime _start;

		/// <summary>
		/// This flag determine if a setup was requested.
		/// </summary>
		private bool _isSetup;

		/// <summary>
		/// List of delegates when state is changed.
		/// </summary>
		private RegValueAnnotation _stateChanged;

		/// <summary>
		/// Fires when a snapshot needs to be updated.
		/// </summary>
		private RegValueAnnotation _updateSnapshot;

		/// <summary>
		/// The lock object.
		/// </summary>
		private object infoAdvisor = new Object();
		#endregion

		#region Properties

		/// <summary>
		/// The type / operation performed by this remote instance.
		/// </summary>
		public TaskOperation Operation
		{
			get { return _operation; }
			protected set { _operation = value; }
		}

		//@Source
		/// <summary>
		/// Gets the source.
		/// </summary>
		/// <value>The source.</value>
		public String Source
		{
			get { return _source; }
			protected set { _source = value; }
		}

		//@Destination
		/// <summary>
		/// Gets the destination.
		/// </summary>
		/// <value>The destination.</value>
		public String Destination
		{
			get { return _destination; }
			protected set { _destination = value; }
		}

		//@Progress
		/// <summary>
		/// Gets the progress.
		/// </summary>
		/// <value>The progress.</value>
		public Int32 Progress
		{
			get { return _progress; }
			protected set { _progress = value; }
		}

		//@Size
		/// <summary>
		/// Gets the estimated size.
		/// </summary>
		/// <value>The estimated size.</value>
		public Int64 Size
		{
			get { return _size; }
			protected set { _size = value; }
		}

		/// <summary>
		/// Returns how many data is really registered.
		/// </summary>
		/// <returns></returns>
		public Int64 IncludeReg()
		{
			return _includesize;
		}

		/// <summary>
		/// Set how many data was really registered.
		/// </summary>
		/// <returns></returns>
		protected void PrintReg(Int64 sumvar1)
		{
			_includesize = sumvar1;
		}

		//@Speed
		/// <summary>
		/// Gets the speed in kb.
		/// </summary>
		/// <value>The speed.</value>
		public double Speed
		{
			get { return _speed; }
			protected set { _speed = value; }
		}

		//@Estimated
		/// <summary>
		/// Gets the estimated time.
		/// </summary>
		/// <value>The estimated.</value>
		public TimeSpan Estimated
		{
			get { return _estimated; }
			protected set { _estimated = value; }
		}

		//@Childs
		/// <summary>
		/// Returns a list of childs (if any).
		/// </summary>
		/// <returns></returns>
		public List<InitializerBaseExpression> CloneReg()
		{
			return _childs;
		}

		//@Childs
		/// <summary>
		/// Sets a list of childs (if any).
		/// </summary>
		/// <returns></returns>
		protected void InsertReg(List<InitializerBaseExpression> info)
		{
			_childs = info;
		}

		//@UnknownState
		/// <summary>
		/// Gets if the instance have an unknown local state or not.
		/// </summary>
		/// <value>
		///   <c>true</c> if an unknown local state otherwise, <c>false</c>.
		/// </value>
		public Boolean UpdateReg()
		{
			return _unknownState;
		}

		//@UnknownState
		/// <summary>
		/// Sets if the instance have an unknown local state or not.
		/// </summary>
		/// <value>
		///   <c>true</c> if an unknown local state otherwise, <c>false</c>.
		/// </value>
		public void PatchReg(bool overrideres)
		{
			_unknownState = overrideres;
		}

		//@ProviderHandler
		/// <summary>
		/// Returns the provider associated with this task.
		/// </summary>
		public DefinitionTokenizer CalcReg()
		{
			return _tokenRef;
		}

		//@ProviderHandler
		/// <summary>
		/// Sets the provider associated with this task.
		/// </summary>
		protected void ReflectReg(DefinitionTokenizer last)
		{
			_tokenRef = last;
		}

		//@Parent
		/// <summary>
		/// Returns the parent (if any).
		/// </summary>
		public InitializerBaseExpression FindReg()
		{
			return _parent;
		}

		//@Parent
		/// <summary>
		/// Sets the parent (if any).
		/// </summary>
		private void VerifyReg(InitializerBaseExpression info)
		{
			_parent = info;
		}

		//@ErrorDescription
		/// <summary>
		/// Gets the error description.
		/// </summary>
		public string DisableReg()
		{
			return _id;
		}

		//@ErrorDescription
		/// <summary>
		/// Sets the error description.
		/// </summary>
		protected void SetReg(string def)
		{
			_id = def;
		}

		//@Initialized
		/// <summary>
		/// Gets if the current instance is initialized or not.
		/// </summary>
		/// <value><c>true</c> if it is initialized otherwise, <c>false</c>.</value>
		public bool CustomizeReg()
		{
			return _isInitialized;
		}

		//@Initialized
		/// <summary>
		/// Sets if the current instance is initialized or not.
		/// </summary>
		public void VisitReg(bool initopen)
		{
			_isInitialized = initopen;
		}

		//@Retries
		/// <summary>
		/// Gets the number of retries.
		/// </summary>
		/// <value>The retries.</value>
		public int Retries
		{
			get { return _retries; }
			protected set { _retries = value; }
		}

		//@Start
		/// <summary>
		/// Gets the start time.
		/// </summary>
		/// <value>The start.</value>
		public DateTime StartReg()
		{
			return _start;
		}

		//@Start
		/// <summary>
		/// Sets the start time.
		/// </summary>
		protected void ManageReg(DateTime first)
		{
			_start = first;
		}

		/// <summary>
		/// Gets if a setup was requested.
		/// </summary>
		public bool ResetReg()
		{
			return _isSetup;
		}

		/// <summary>
		/// Sets if a setup was requested.
		/// </summary>
		private void SetupReg(bool forcesetup)
		{
			_isSetup = forcesetup;
		}

		#endregion

		#region Events

		/// <summary>
		/// Adds a listener for state changes.
		/// </summary>
		public void MapReg(RegValueAnnotation spec)
		{
			lock (infoAdvisor)
				_stateChanged += spec;
		}

		/// <summary>
		/// Removes a listener for state changes.
		/// </summary>
		public void FlushReg(RegValueAnnotation ident)
		{
			lock (infoAdvisor)
				_stateChanged -= ident;
		}

		/// <summary>
		/// Adds a listener for snapshot updates.
		/// </summary>
		public void ListReg(RegValueAnnotation ident)
		{
			lock (infoAdvisor)
				_updateSnapshot += ident;
		}

		/// <summary>
		/// Removes a listener for snapshot updates.
		/// </summary>
		public void PublishReg(RegValueAnnotation v)
		{
			lock (infoAdvisor)
				_updateSnapshot -= v;
		}

		#endregion

		#region TaskInstance methods

		/// <summary>
		/// When a task of this instance is cancelled. This method is called to cancel this instance also.
		/// </summary>
		public abstract void Cancel();

		/// <summary>
		/// Manages the batch.
		/// </summary>
		public abstract bool ManageBatchProxy();

		/// <summary>
		/// Deletes the batch.
		/// </summary>
		public abstract void DeleteBatchProxy();

		/// <summary>
		/// Resolves the batch.
		/// </summary>
		public abstract bool ResolveBatchProxy();

		/// <summary>
		/// Starts this instance.
		/// </summary>
		public abstract void Start();

		/// <summary>
		/// Saves this instance.
		/// </summary>
		/// <param name="tasks">The tasks.</param>
		public virtual void Save(XmlElement tasks)
		{
		}

		/// <summary>
		/// Stops this instance.
		/// </summary>
		public virtual void Stop()
		{
		}

		/// <summary>
		/// Resumes this instance.
		/// </summary>
		public virtual void Resume()
		{
		}

		public virtual bool ChangeBatchProxy()
		{
			return false;
		}

		public virtual bool PopBatchProxy()
		{
			return false;
		}

		#endregion

		#region State methods

		/// <summary>
		/// Sets the state.
		/// </summary>
		public TaskState State
		{
			get
			{
				lock (infoAdvisor)
					return _state;
			}

			protected set
			{
				lock (infoAdvisor)
				{
					if (_state != value)
					{
						_state = value;

						// Every real change except to Queued is logged, and never for a
						// RulesInstance. Setting the same state again logs nothing.
						if (_state != TaskState.Queued && !(this is RulesInstance))
						{
							ExcludeConfig();
						}
					}

					// The start time is restamped to now on every Error assignment, even when the
					// state was already Error, so it then marks the latest failure rather than the
					// first start.
					if (value == TaskState.Error)
						ManageReg(DateTime.UtcNow);
				}

				// This runs outside the lock, so the parent's recount may see children mid-change.
				// An initialized parent is skipped here and is not rolled up by this setter.
				if (FindReg() != null && !FindReg().CustomizeReg())
				{
					// Recomputes the parent from all its children. When that sets the parent's
					// state, the parent's own setter rolls up to its parent in turn, so a change
					// climbs the tree one level per call.
					CollectConfig(FindReg());
				}
			}
		}

		/// <summary>
		/// Sets the state.
		/// </summary>
		protected static void CollectConfig(InitializerBaseExpression v)
		{
			// A null parent, a null child list or an empty child list leaves the state unchanged.
			if (v != null && v.CloneReg() != null && v.CloneReg().Count > 0)
			{
				int _completed, _paused, _error, _process, cancelled;

				_process = 0;
				_completed = 0;
				_error = 0;
				_paused = 0;
				cancelled = 0;

				// Detect old state
				TaskState oldState = v.State;

				// Lock
				lock (v.CloneReg())
				{
					foreach (InitializerBaseExpression t in v.CloneReg())
					{
						switch (t.State)
						{
							case TaskState.Paused:
								_paused++;
								break;
							case TaskState.Error:
								_error++;
								break;
							case TaskState.Completed:
								_completed++;
								break;
							case TaskState.Cancelled:
								cancelled++;
								break;
							case TaskState.Running:
							case TaskState.Queued:
							case TaskState.GettingLink:
							case TaskState.Compressing:
                            case TaskState.Completing:
                                _process++;
								break;
						}
					}
				}

				// Check if all tasks of this instance are completed
				if (_process <= 0)
				{
					// Check if all tasks of this instanc is paused
					if (_paused <= 0)
					{
						// Check if all tasks of this instance are errors
						if (_error <= 0)
						{
							// Check if all tasks of this instance are completed
							if (_completed > 0)
							{
								// Setting Completed here passes through the State setter, so this
								// parent is logged and its own parent is recounted before Progress
								// is set to 100.
								v.State = TaskState.Completed;
								v.Progress = 100;

								// Task from folder finished
								if (oldState != TaskState.Completed && v is CreatorIdentifier)
								{
									(v as CreatorIdentifier).NewIndexer();
								}

								// Task from resolver finished
								if (oldState != TaskState.Completed && v is PropertyIdentifier)
								{
									(v as PropertyIdentifier).ResolveComparator();
								}

								// Task from background finished
								if (oldState != TaskState.Completed && v is ValueIdentifier)
								{
									(v as ValueIdentifier).CancelReg();
								}
							}
						}
						else
						{
							v.State = TaskState.Error;
							return;
						}
					}
					else
					{
						v.State = TaskState.Paused;
						return;
					}
				}
				else
				{
					v.State = TaskState.Running;
					return;
				}
			}
		}

		#endregion

		#region Support methods

		//@FireStateChanged
		/// <summary>
		/// Logs the state change.
		/// </summary>
		private void ExcludeConfig()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("Task: ");
			sb.Append(FacadeIdentifier.MoveIndexer(Operation));
			sb.Append("\tState: ");
			sb.Append(FacadeIdentifier.DeleteIndexer(_state));

			if (_state == TaskState.Error && !string.IsNullOrEmpty(DisableReg()))
			{
				sb.Append(" : ");
				sb.Append(DisableReg());
			}

			if (!String.IsNullOrEmpty(Source))
			{
				sb.Append("\tSource: ");
				sb.Append(Source);
			}

			if (!String.IsNullOrEmpty(Destination))
			{
				sb.Append("\tDestination: ");
				sb.Append(Destination);
			}

			//
			// Default is detailed
			//
			BridgeTokenLicense.LogImportance level = BridgeTokenLicense.LogImportance.Detailed;

			//
			// If is Error or Completed, than is normal.
			//
			if (_state == TaskState.Error || _state == TaskState.Completed)
			{
				level = BridgeTokenLicense.LogImportance.Normal;
			}

			// Error and Completed are logged at Normal level. Every other state is logged at
			// Detailed.
			BridgeTokenLicense.CalcProducer().SearchProducer(level, sb.ToString());
		}
		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="InitializerBaseExpression"/> class.
		/// </summary>
		public InitializerBaseExpression(DefinitionTokenizer res, InitializerBaseExpression col)
		{
			Retries = 0;
			VisitReg(false);
			ManageReg(DateTime.MinValue);
			ReflectReg(res);

			// The log starts empty. RevertConfig then adds a sample on its first call, before any
			// read.
			speedlog = new SortedList<DateTime, Int64>();
			VerifyReg(col);
		}
		#endregion

		#region Support methods

		//@HaveChilds
		/// <summary>
		/// Gets if this instance has childs.
		/// </summary>
		public bool InvokeReg()
		{
			return CloneReg() != null && CloneReg().Count > 0;
		}

		/// <summary>
		/// Notifies the state changed listeners.
		/// </summary>
		protected void RemoveConfig()
		{
			// Copying the delegate to a local is not done here, so a listener removed on another
			// thread between the check and the call can leave it null.
			if (_stateChanged != null)
				_stateChanged(this);
		}
		#endregion

		#region Speed, Estimated & Resuming Methods

		/// <summary>
		/// Updates speed and other dependencies for this instance.
		/// </summary>
		public void ResolveConfig()
		{
			// Only running jobs update. A job with a child list, even an empty one, is rolled up
			// from the children. Otherwise its own byte log gives the speed.
			if (State == TaskState.Running)
			{
				if (CloneReg() != null)
				{
					CountConfig();
				}
				else
				{
					RevertConfig();
				}
			}
		}

		//@UpdateSpeedIterative
		/// <summary>
		/// Updates speed and other dependencies for this instance and other childs (if any).
		/// </summary>
		private void CountConfig()
		{
			Int64 totalSize = 0;
			Int64 totalTransferred = 0;
			double totalSpeed = 0;
			bool isCompleted = true;
			bool isError = false;

			lock (CloneReg())
			{
				foreach (InitializerBaseExpression v in CloneReg())
				{
					totalSize += v.Size;
					totalTransferred += v.IncludeReg();

					if (v.State == TaskState.Running)
						totalSpeed += v.Speed;

					// Stays true only while every child so far is Completed or Error. Once false
					// it stays false. A child that is Cancelled or Paused keeps the parent from
					// finishing here.
					isCompleted = isCompleted
						? v.State == TaskState.Completed || v.State == TaskState.Error
						: false;

					// Latches true once any child is in Error.
					isError = !isError
						? v.State == TaskState.Error
						: true;
				}
			}

			Speed = totalSpeed;

			// Progress is a truncated percentage of the summed child sizes. For example, 750 of
			// 1000 bytes gives 75. An empty total gives 0 instead of dividing by zero.
			if (totalSize > 0)
				Progress = (int)((((float)totalTransferred / (float)totalSize) * 100));
			else
				Progress = 0;

			PrintReg(totalTransferred);
			Size = totalSize;

			// With an empty child list the loop never runs, so isCompleted stays true and the
			// parent is marked Completed at 100.
			if (isCompleted)
			{
				if (isError == false)
				{
					Progress = 100;
					State = TaskState.Completed;
				}
				else
				{
					State = TaskState.Error;
				}

				Speed = 0;
			}
		}

		//@UpdateSpeedCore
		/// <summary>
		/// Updates speed using a list of bytes to track (bytes, time) when a file is transferred.
		/// </summary>
		protected void RevertConfig()
		{
			try
			{
				// Locks on the instance itself, not infoAdvisor, so it does not serialize with
				// state changes.
				lock (this)
				{
					DateTime now = DateTime.UtcNow;

					if (speedlog == null)
						return;

					// Keyed by time. Two calls in the same clock tick overwrite one sample instead
					// of adding a duplicate key.
					speedlog[now] = _speedtransferred;

					List<DateTime> forRemove = new List<DateTime>();

					TimeSpan difference;
					DateTime d;

					Int64 filesizes = 0;
					double newspeed = 0;

					// Walks from newest to oldest. Only samples at least 7 seconds old are used,
					// and the speed comes from the newest of them. For example, 7168 bytes over 7
					// s gives 1 kb/s. All samples that old are dropped afterwards, so the window
					// keeps sliding.
					for (int i = speedlog.Count - 1; i >= 0; i--)
					{
						d = speedlog.Keys[i];
						difference = now - d;

						if (difference.TotalSeconds < 7)
							continue;

						Int64 size = speedlog.Values[i];
						filesizes = _speedtransferred - size;

						if (newspeed == 0)
							newspeed = ((filesizes / difference.TotalSeconds) / 1024);

						forRemove.Add(d);
					}

					// Without any sample 7 s old, falls back to the span of the log. Under 1 s it
					// keeps the previous speed so a new log does not show a spike.
					if (newspeed == 0)
					{
						TimeSpan time = speedlog.Keys[speedlog.Count - 1] - speedlog.Keys[0];

						if (time.TotalSeconds < 1)
							newspeed = Speed;
						else
							newspeed = (((speedlog.Values[speedlog.Count - 1]) - speedlog.Values[0])
									/ time.TotalSeconds) / 1024;
					}

					// Check negative speed
					if (newspeed < 0)
					{
						newspeed = 0;

						// wclear list
						speedlog.Clear();
					}

					// Check infinity
					if (!double.IsInfinity(newspeed))
						Speed = newspeed;

					foreach (DateTime datetime in forRemove)
						speedlog.Remove(datetime);
				}
			}
			catch (Exception)
			{
			}
		}
		#endregion

		#region Resume Methods

		/// <summary>
		/// Marks a setup as requested and asks listeners for a new snapshot.
		/// </summary>
		public void RateReg()
		{
			SetupReg(true);

			if (_updateSnapshot != null)
				_updateSnapshot(this);
		}

		/// <summary>
		/// Clears the setup request and notifies no one.
		/// </summary>
		public void ConcatReg()
		{
			SetupReg(false);
		}

		#endregion

		#region Options Methods

		/// <summary>
		/// Gets the small image.
		/// </summary>
		/// <value>The small image.</value>
		public virtual Image IncludeBatchProxy()
		{
			if (CalcReg() != null)
				return CalcReg().Provider.PublishMap();

			return null;
		}

		/// <summary>
		/// Gets the large image.
		/// </summary>
		/// <value>The large image.</value>
		public virtual Image DisableBatchProxy()
		{
			return null;
		}

		/// <summary>
		/// Gets the display name.
		/// </summary>
		/// <value>The display name.</value>
		public virtual String NewBatchProxy()
		{
			// A job without a provider shows an empty name.
			return CalcReg() != null ? CalcReg().Account.DisplayName : "";
		}

		/// <summary>
		/// Gets the display email.
		/// </summary>
		/// <value>The display email.</value>
		public virtual String CustomizeBatchProxy()
		{
			return "";
		}

		/// <summary>
		/// Tests the cancellation corruption.
		/// </summary>
		/// <param name="i">Test controller.</param>
		internal virtual void TestBatchProxy(int i)
		{
		}

		/// <summary>
		/// Test the threadpool corruption.
		/// </summary>
		/// <param name="lastID">Test param.</param>
		internal virtual void SortBatchProxy(int lastID)
		{
		}

		/// <summary>
		/// Updates the sync.
		/// </summary>
		/// <returns>true if success, otherwise false.</returns>
		public virtual bool UpdateBatchProxy()
		{
			return false;
		}
		#endregion
	}
}
