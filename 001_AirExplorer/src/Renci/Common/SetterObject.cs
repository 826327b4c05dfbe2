/*
 * Shows the shared task collection from PredicateCandidateProperty.PublishConfig().Tasks in a
 * virtual-mode, owner-drawn details list, with a context menu and shortcut keys that act on the
 * selected tasks. The collection reports its size through the DefineExporter callback, and the
 * list asks CloneExporter for each row. CloneExporter and PatchExporter build rows with
 * UpdateExporter and refresh them with PopExporter, keeping one row per task in _ProducerObject.
 * PatchExporter is called from outside; it refreshes changed tasks under a lock on the
 * collection's _RefIdentifier and then moves the Windows taskbar progress indicator. The row cache
 * is emptied whenever the list size changes, so rows are rebuilt from current task state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Taskbar;
using System.Linq;
using CloudClient;
using AirExplorer.Items;
using AirExplorer.Expressions;
using AirExplorer.Structs;
using AirExplorer.Lists;
using AirExplorer.Roles;
using AirExplorer.Services;
using AirExplorer.Resolver;
using AirExplorer.Dictionaries;
using AirExplorer.Listeners;
using AirExplorer.Filter;
using AirExplorer.Properties;
using Renci.Writers;
using Renci.Instances;

namespace Renci.Common
{
	internal class SetterObject : UserControl
	{
		/// <summary>
		/// Task count seen by the last PatchExporter refresh. It starts at -1, so the first refresh
		/// takes the update branch for any count, zero included.
		/// </summary>
		private int m_AdapterObject;
		/// <summary>
		/// Last percentage sent to the taskbar, or -1 once the indicator was cleared. PatchExporter
		/// compares against it so the same taskbar call is not repeated on every refresh.
		/// </summary>
		private int statusObject;
		/// <summary>
		/// One built row per task, keyed by the task object. The virtual list asks for rows again
		/// on every repaint, and PopExporter updates these rows in place. DefineExporter clears it
		/// whenever the list size changes.
		/// </summary>
		private Dictionary<InitializerBaseExpression, ListViewItem> _ProducerObject;

		/// <summary>
		/// Owns the image lists, the context menu and the list view created in PostExporter;
		/// Dispose disposes it and with it those components.
		/// </summary>
		private IContainer m_ResolverObject;
		/// <summary>
		/// The virtual list. DefineExporter sets its row count and CloneExporter supplies each row
		/// on request.
		/// </summary>
		private CollectionDatabase m_ServerObject;
		/// <summary>
		/// Columns in display order: Operation, Source, Destination, Status, Size, Progress, Speed,
		/// Estimated. These are column indexes 0 to 7, and the same indexes are used for the
		/// sub-items in UpdateExporter, PopExporter and FindExporter.
		/// </summary>
		private ColumnHeader m_MockObject;
		private ColumnHeader _CallbackObject;
		private ColumnHeader m_TaskObject;
		private ColumnHeader m_StateObject;
		private ColumnHeader specificationObject;
		private ColumnHeader m_ItemObject;
		private ColumnHeader m_BroadcasterObject;
		private ColumnHeader issuerObject;
		/// <summary>
		/// Small image list. The indexes returned by InsertExporter refer to the order in which the
		/// constructor adds images here.
		/// </summary>
		private ImageList reponseObject;
		/// <summary>
		/// State image list. StateImageIndex values 0, 1 and 2 refer to the three images the
		/// constructor adds.
		/// </summary>
		private ImageList _RepositoryObject;
		private ContextMenuStrip m_ConnectionObject;
		/// <summary>
		/// Context menu items. DestroyExporter enables or shows them for the current selection, and
		/// PostExporter wires each Click handler.
		/// </summary>
		private ToolStripMenuItem _PoolObject;
		private ToolStripMenuItem accountObject;
		private ToolStripMenuItem m_PublisherObject;
		private ToolStripMenuItem infoObject;
		private ToolStripSeparator proxyObject;
		private ToolStripMenuItem _PolicyObject;
		private ToolStripMenuItem workerObject;
		private ToolStripMenuItem facadeObject;
		private ToolStripSeparator tagObject;
		private ToolStripMenuItem m_ProductObject;
		private ToolStripSeparator _ProcObject;
		private ToolStripMenuItem factoryParams;

		public SetterObject()
		{
			this.statusObject = 0;
			this.m_AdapterObject = -1;
			// Creates every control and field used by the statements below, so it has to run
			// first.
			this.PostExporter();

			RuleStrategy.PrintStatus(m_ConnectionObject);

			// Each menu image is replaced by the RuleStrategy.InsertStatus result for a named
			// 16-pixel resource. The item's current image is passed as the last argument.
			this.infoObject.Image = RuleStrategy.InsertStatus("continuar16x16.png", 16, this, infoObject.Image);
			this.m_PublisherObject.Image = RuleStrategy.InsertStatus("pause16x16.png", 16, this, m_PublisherObject.Image);
			this._PoolObject.Image = RuleStrategy.InsertStatus("cancel16x16.png", 16, this, _PoolObject.Image);
			this.accountObject.Image = RuleStrategy.InsertStatus("again16x16.png", 16, this, accountObject.Image);
			this._PolicyObject.Image = RuleStrategy.InsertStatus("borrarcompletados16x16.png", 16, this, _PolicyObject.Image);
			this.workerObject.Image = RuleStrategy.InsertStatus("borrarfallados16x16.png", 16, this, workerObject.Image);
			this.facadeObject.Image = RuleStrategy.InsertStatus("arrow_up16x16.png", 16, this, facadeObject.Image);
			this.m_ProductObject.Image = RuleStrategy.InsertStatus("arrow_down16x16.png", 16, this, m_ProductObject.Image);
			this.factoryParams.Image = RuleStrategy.InsertStatus("addschedule16x16.png", 16, this, factoryParams.Image);

			this.NewExporter(this._RepositoryObject);

			// The designer images are cleared and the list is prepared by InitStatus before
			// anything is added. The list then holds only the 14 images added next.
			this.reponseObject.Images.Clear();
			RuleStrategy.InitStatus(this.reponseObject, this);

			// The position of each Add is the ImageIndex that InsertExporter returns. The first
			// image here is 0 and the last is 13, so keep this order and InsertExporter in step.
			this.reponseObject.Images.Add(RuleStrategy.InsertStatus("uploadfile16x16.png", 16, this, null));
			this.reponseObject.Images.Add(RuleStrategy.InsertStatus("uploadfolder16x16.png", 16, this, null));
			this.reponseObject.Images.Add(RuleStrategy.InsertStatus("transfer16x16.png", 16, this, null));
			this.reponseObject.Images.Add(RuleStrategy.InsertStatus("downloadfile16x16.png", 16, this, null));
			this.reponseObject.Images.Add(RuleStrategy.InsertStatus("download16x16.png", 16, this, null));
			this.reponseObject.Images.Add(RuleStrategy.InsertStatus("borrar16x16.png", 16, this, null));
			this.reponseObject.Images.Add(RuleStrategy.InsertStatus("rename16x16.png", 16, this, null));
			this.reponseObject.Images.Add(RuleStrategy.InsertStatus("copiar16x16.png", 16, this, null));
			this.reponseObject.Images.Add(RuleStrategy.InsertStatus("mover16x16.png", 16, this, null));
			this.reponseObject.Images.Add(RuleStrategy.InsertStatus("transferfolder16x16.png", 16, this, null));
			this.reponseObject.Images.Add(RuleStrategy.InsertStatus("uploadfile_endripted16x16.png", 16, this, null));
			this.reponseObject.Images.Add(RuleStrategy.InsertStatus("downloadfile_endripted16x16.png", 16, this, null));
			this.reponseObject.Images.Add(RuleStrategy.InsertStatus("restore16x16.png", 16, this, null));
			this.reponseObject.Images.Add(RuleStrategy.InsertStatus("upzip16x16.png", 16, this, null));

			// Rebuilt the same way. The three images become state indexes 0, 1 and 2, in that
			// order.
			this._RepositoryObject.Images.Clear();

			// The colour depth is set before InitStatus and before images are added.
			this._RepositoryObject.ColorDepth = ColorDepth.Depth32Bit;
			RuleStrategy.InitStatus(this._RepositoryObject, this);

			this._RepositoryObject.Images.Add(RuleStrategy.InsertStatus("expanded16x16.png", 16, this, null));
			this._RepositoryObject.Images.Add(RuleStrategy.InsertStatus("collapsed16x16.png", 16, this, null));
			this._RepositoryObject.Images.Add(RuleStrategy.InsertStatus("lines16x16.png", 16, this, null));

			this.m_ServerObject.FullRowSelect = true;

			// Created before the size callback is registered on the next line, so the callback
			// always finds a cache to clear.
			this._ProducerObject = new Dictionary<InitializerBaseExpression, ListViewItem>();

			// From here on the collection can call DefineExporter with a new count. That call can
			// come from a non-UI thread, and DefineExporter handles this.
			PredicateCandidateProperty.PublishConfig().Tasks.StartComparator(this.DefineExporter);

			// Replaces the fixed English texts set in PostExporter with the strings that the
			// lookup returns for each key.
			this.SelectExporter();

			RuleStrategy.PopStatus(m_ServerObject);
			RuleStrategy.PopStatus(m_ServerObject);
			this.m_ServerObject.MoveParser("TasksList");
		}

		/// <summary>
		/// Copies the current images out, lets InitStatus work on the list, then adds the copies
		/// back in their original order. Whatever InitStatus does to the list, the original images
		/// are added back afterwards.
		/// </summary>
		private void NewExporter(ImageList first)
		{
			List<Image> ss = new List<Image>();
			foreach (Image i in first.Images)
			{
				ss.Add(i);
			}
			RuleStrategy.InitStatus(first, this);
			foreach (Image x in ss)
			{
				first.Images.Add(x);
			}
		}

		/// <summary>
		/// Passes the same DefineExporter delegate to ManageComparator and gives ViewParser the
		/// "TasksList" key that the constructor passed to MoveParser.
		/// </summary>
		public void RegisterExporter()
		{
            PredicateCandidateProperty.PublishConfig().Tasks.ManageComparator(this.DefineExporter);
            this.m_ServerObject.ViewParser("TasksList");
		}

		public void SelectExporter()
		{
            // Each header and menu item takes its text from
            // RuleListenerFilter.MoveTest().InterruptTest for a fixed key.
            this.m_TaskObject.Text = RuleListenerFilter.MoveTest().InterruptTest("DESTINATION");
            this.issuerObject.Text = RuleListenerFilter.MoveTest().InterruptTest("ESTIMATED");
            this.m_MockObject.Text = RuleListenerFilter.MoveTest().InterruptTest("OPERATION");
            this.m_ItemObject.Text = RuleListenerFilter.MoveTest().InterruptTest("PROGRESS");
            this.specificationObject.Text = RuleListenerFilter.MoveTest().InterruptTest("SIZE");
            this._CallbackObject.Text = RuleListenerFilter.MoveTest().InterruptTest("SOURCE");
            this.m_BroadcasterObject.Text = RuleListenerFilter.MoveTest().InterruptTest("SPEED");
            this.m_StateObject.Text = RuleListenerFilter.MoveTest().InterruptTest("STATUS");
            this.m_PublisherObject.Text = RuleListenerFilter.MoveTest().InterruptTest("STOP");
            this.infoObject.Text = RuleListenerFilter.MoveTest().InterruptTest("RESUME");
            this._PoolObject.Text = RuleListenerFilter.MoveTest().InterruptTest("CANCEL");
            this.accountObject.Text = RuleListenerFilter.MoveTest().InterruptTest("RUNAGAIN");
            this.factoryParams.Text = RuleListenerFilter.MoveTest().InterruptTest("SCHEDULETHISTASK");
            this._PolicyObject.Text = RuleListenerFilter.MoveTest().InterruptTest("CLEARCOMPLETED");
            this.workerObject.Text = RuleListenerFilter.MoveTest().InterruptTest("CLEARFAILED");
			this.facadeObject.Text = RuleListenerFilter.MoveTest().InterruptTest("MOVEUP");
			this.m_ProductObject.Text = RuleListenerFilter.MoveTest().InterruptTest("MOVEDOWN");
		}

		/// <summary>
		/// Size callback from the task collection. It sets the virtual row count and shows or hides
		/// the surrounding split panel.
		/// </summary>
		private void DefineExporter(int assetsize)
		{
			// Every exception ends the call silently. For example, Parent.Parent below throws
			// while the control has no parent; by then the new size is already set.
			try
			{
				// Nothing to do when the size is unchanged, which also avoids a needless cache
				// flush. Checked on the UI thread only: a size still queued there may differ.
				if (!this.InvokeRequired && this.m_ServerObject.VirtualListSize == assetsize)
				{
					return;
				}

				if (this.InvokeRequired)
				{
					// Queued on the UI thread without waiting. The queued call repeats the
					// unchanged-size check against the size current at that moment.
					this.BeginInvoke(new MethodInvoker(delegate { DefineExporter(assetsize); }));
				}
				else
				{
					if (this._ProducerObject != null)
					{
						// Drops rows of tasks that may have left the collection. Rows for the
						// remaining tasks are rebuilt by CloneExporter when the list asks for
						// them.
						this._ProducerObject.Clear();
					}
					this.m_ServerObject.VirtualListSize = assetsize;

					SplitContainer container = this.Parent.Parent as SplitContainer;
					if (container != null)
					{
						// Collapses the second panel of the grandparent SplitContainer when there
						// are no tasks. For example, a count of 0 hides it and a count of 3 shows
						// it.
						container.Panel2Collapsed = assetsize <= 0;
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Row request from the virtual list. It answers from the cache or builds and caches a new
		/// row for the task at the requested index.
		/// </summary>
		private void CloneExporter(object info, RetrieveVirtualItemEventArgs cust)
		{
			InitializerBaseExpression model = PredicateCandidateProperty.PublishConfig().Tasks.AssetComparator(cust.ItemIndex);

			// AssetComparator gives null when it has no task at this index. The list still needs
			// an item, so a blank row is returned.
			if (model == null)
			{
				// Eight empty texts, one per column. Tag stays null, which the draw handler checks
				// before using it.
				cust.Item = new ListViewItem(new[] { "", "", "", "", "", "", "", "" });
				return;
			}

			ListViewItem lvi;

			if (this._ProducerObject.ContainsKey(model))
			{
				lvi = this._ProducerObject[model];
			}
			else
			{
				lvi = this.UpdateExporter(model);
				this._ProducerObject[model] = lvi;
			}

			cust.Item = lvi;
		}

        /// <summary>
        /// Maps a task's type to its index in reponseObject, or -1 for no image. The tests run in
        /// order and the first match wins. For example, a SetterBaseExpression gives 10 when
        /// RestartIndexer() is true and 0 otherwise, and an IssuerTokenList gives 11 or 3 depending
        /// on GetReader().
        /// </summary>
        private static int InsertExporter(InitializerBaseExpression v)
		{
			if (v is ConfigurationInstance)
			{
				return 13;
			}
			if (v is SetterBaseExpression)
			{
				if ((v as SetterBaseExpression).RestartIndexer())
				{
					return 10;
				}
				return 0;
			}
			if (v is CreatorIdentifier)
			{
				return 1;
			}
			if (v is IssuerTokenList)
			{
				if ((v as IssuerTokenList).GetReader())
				{
					return 11;
				}
				return 3;
			}
			if (v is ValueIdentifier)
			{
				return 4;
			}
			if (v is ClientIdentifier)
			{
				return 2;
			}
			if (v is ProcAnnotationRole)
			{
				return 5;
			}
			if (v is RecordObserverWriter)
			{
				return 6;
			}
			if (v is IteratorUtilsInstance)
			{
				return 7;
			}
			if (v is ParameterIdentifier)
			{
				return 8;
			}
			if (v is PropertyIdentifier)
			{
				return 9;
			}
			if (v is CodeIdentifier)
			{
				return 12;
			}
			// -1 leaves the row without a type icon; FindExporter draws one only when ImageIndex
			// is 0 or more.
			return -1;
		}

		/// <summary>
		/// Status icon for the Status column. Paused and Queued share one image, Error and
		/// Cancelled share another, and GettingLink, Running, Compressing and Completing share a
		/// third. Completed has its own image, and any other state gives null.
		/// </summary>
		private Image SearchExporter(CloudClient.TaskState task)
		{
			switch (task)
			{
				case CloudClient.TaskState.Paused:
					return CloudClient.Properties.Resources.statusamarillo16x16;
				case CloudClient.TaskState.Error:
					return CloudClient.Properties.Resources.statusrojo16x16;
				case CloudClient.TaskState.Completed:
					return CloudClient.Properties.Resources.tick16x16;
				case CloudClient.TaskState.Queued:
					return CloudClient.Properties.Resources.statusamarillo16x16;
				case CloudClient.TaskState.GettingLink:
					return CloudClient.Properties.Resources.statusverde16x16;
				case CloudClient.TaskState.Cancelled:
					return CloudClient.Properties.Resources.statusrojo16x16;
				case CloudClient.TaskState.Running:
				case CloudClient.TaskState.Compressing:
				case CloudClient.TaskState.Completing:
					return CloudClient.Properties.Resources.statusverde16x16;
				default:
					return null;
			}
		}

		/// <summary>
		/// Builds a new eight-column row. Speed and Estimated start empty, and the PopExporter call
		/// fills every column right away.
		/// </summary>
		private ListViewItem UpdateExporter(InitializerBaseExpression spec)
		{
			ListViewItem listviewItem = new ListViewItem(new[] { FacadeIdentifier.MoveIndexer(spec.Operation), spec.Source, spec.Destination,
				FacadeIdentifier.DeleteIndexer(spec.State), (FacadeIdentifier.ViewIndexer(spec.IncludeReg(), spec.Size)),
				spec.Progress.ToString(), "", ""});

			PopExporter(spec, listviewItem);
			listviewItem.Tag = spec;
			// Lets each cell keep its own style instead of inheriting the row's.
			listviewItem.UseItemStyleForSubItems = false;
			listviewItem.ImageIndex = InsertExporter(spec);
			// State image choice: 0 when InvokeReg() and UpdateReg() are both true, 1 when only
			// InvokeReg() is true, 2 otherwise. PopExporter repeats this rule, so change both
			// together.
			if (spec.InvokeReg() && spec.UpdateReg())
			{
				listviewItem.StateImageIndex = 0;
			}
			else if (spec.InvokeReg() && spec.UpdateReg() == false)
			{
				listviewItem.StateImageIndex = 1;
			}
			else
			{
				listviewItem.StateImageIndex = 2;
			}
			// Tasks held in _RefIdentifier sit at indent 0 and all others at indent 1.
			// CalcExporter and FindExporter offset their click area and drawing by this indent.
			if (PredicateCandidateProperty.PublishConfig().Tasks._RefIdentifier.Contains(spec))
			{
				listviewItem.IndentCount = 0;
			}
			else
			{
				listviewItem.IndentCount = 1;
			}
			spec.ConcatReg();
			return listviewItem;
		}

		/// <summary>
		/// Refreshes the rows of tasks whose ResetReg() is true, or of every task when islast is
		/// true, and then updates the taskbar progress.
		/// </summary>
		public void PatchExporter(bool islast = false)
		{
			List<InitializerBaseExpression> isModified = null;
			int index = 0;
			bool found = false;
			int counter = 0;
			int taskscountlast;

			// Locks the same object that the collection's other users lock, so the task
			// enumeration and the count taken below see one consistent state.
			lock (PredicateCandidateProperty.PublishConfig().Tasks._RefIdentifier)
			{
				// The Where filter calls ResetReg() on each task it examines, stopping once the
				// loop breaks.
				foreach (var task in PredicateCandidateProperty.PublishConfig().Tasks.CalculateComparator().Where(task => task.ResetReg() || islast))
				{
					ListViewItem listviewItem;

					if (this._ProducerObject.ContainsKey(task))
					{
						listviewItem = this._ProducerObject[task];
					}
					else
					{
						listviewItem = this.UpdateExporter(task);
						this._ProducerObject[task] = listviewItem;
					}

					// LogoutComparator gives the task's row index. A row is refreshed and redrawn
					// only when that index lies within the current row count, because RedrawItems
					// rejects indexes outside the list.
					index = PredicateCandidateProperty.PublishConfig().Tasks.LogoutComparator(task);
					if (index >= 0 && this.m_ServerObject.VirtualListSize > index)
					{
						PopExporter(task, listviewItem);
						this.m_ServerObject.RedrawItems(index, index, false);
					}

					// FindReg() can name another task whose row must also be refreshed. Each such
					// task is collected once and handled after this loop.
					InitializerBaseExpression item = task.FindReg();
					if (item != null)
					{
						if (isModified == null)
						{
							isModified = new List<InitializerBaseExpression>();
						}
						if (!isModified.Contains(item))
						{
							isModified.Add(item);
						}
					}

					found = true;
					// At most 1001 tasks are handled per call: the break comes when the counter
					// reaches 1001. Tasks left over are handled on later calls.
					if (++counter > 1000)
					{
						break;
					}
				}

				if (isModified != null)
				{
					foreach (InitializerBaseExpression issue in isModified)
					{
						ListViewItem item;

						if (this._ProducerObject.ContainsKey(issue))
						{
							item = this._ProducerObject[issue];
						}
						else
						{
							item = this.UpdateExporter(issue);
							this._ProducerObject[issue] = item;
						}

						// These rows are refreshed whatever their index, but they are redrawn only
						// when the index is within range.
						PopExporter(issue, item);

						index = PredicateCandidateProperty.PublishConfig().Tasks.LogoutComparator(issue);
						if (index >= 0 && this.m_ServerObject.VirtualListSize > index)
						{
							this.m_ServerObject.RedrawItems(index, index, false);
						}
					}
				}

				// Taken while still holding the lock, so the count matches the pass just made.
				taskscountlast = PredicateCandidateProperty.PublishConfig().Tasks.CalculateComparator().Count;
			}

			// The taskbar is touched only when some task was processed or the count changed. For
			// example, the first call with zero tasks still runs, because -1 differs from 0.
			if (found || taskscountlast != this.m_AdapterObject)
			{
				this.m_AdapterObject = taskscountlast;
				PredicateCandidateProperty.PublishConfig().Tasks.DefineComparator();

				// tbm stays null where the taskbar API is unsupported or throws; every later
				// taskbar call is skipped in that case.
				TaskbarManager tbm = null;
				try
				{
					if (TaskbarManager.IsPlatformSupported)
					{
						tbm = TaskbarManager.Instance;
					}
				}
				catch { }

				// When PatchComparator() is 0, or equals ReflectComparator(), the indicator is
				// cleared. Setting statusObject to -1 makes this happen only once until progress
				// is shown again.
				if (PredicateCandidateProperty.PublishConfig().Tasks.PatchComparator() == 0L || PredicateCandidateProperty.PublishConfig().Tasks.PatchComparator() == PredicateCandidateProperty.PublishConfig().Tasks.ReflectComparator())
				{
					if (this.statusObject != -1)
					{
						if (tbm != null)
						{
							try
							{
								if (TaskbarManager.IsPlatformSupported)
								{
									tbm.SetProgressState(TaskbarProgressBarState.NoProgress);
								}
							}
							catch { }
						}
						this.statusObject = -1;
					}
				}
				else
				{
					// Percentage from the two totals. For example, 250 out of 1000 gives 25.0,
					// which becomes 25. Convert.ToInt32 rounds halves to even, so 12.5 becomes 12.
					double currentperc = ((double)PredicateCandidateProperty.PublishConfig().Tasks.ReflectComparator() / (double)PredicateCandidateProperty.PublishConfig().Tasks.PatchComparator()) * 100;
					int value = Convert.ToInt32(currentperc);

					// The taskbar is updated only when the whole-number percentage changes.
					if (value != this.statusObject)
					{
						try
						{
							if (tbm != null)
							{
								try
								{
									if (TaskbarManager.IsPlatformSupported)
									{
										tbm.SetProgressState(TaskbarProgressBarState.Normal);
									}
								}
								catch { }
							}
							// Recorded even when no taskbar is available, so the comparison above
							// still works.
							this.statusObject = value;
							if (tbm != null)
							{
								tbm.SetProgressValue(Convert.ToInt32(currentperc), 100);
							}
						}
						catch { }
					}
				}
			}
		}

		/// <summary>
		/// Updates a row in place from its task. Each cell is written only when its text differs,
		/// so unchanged cells are left alone. The row must have the eight sub-items that
		/// UpdateExporter creates.
		/// </summary>
		private static void PopExporter(InitializerBaseExpression param, ListViewItem attr)
		{
			if (param == null)
			{
				return;
			}

			param.ConcatReg();

			string operation = FacadeIdentifier.MoveIndexer(param.Operation);
			if (attr.Text != operation)
			{
				attr.Text = operation;
			}
			if (attr.SubItems[1].Text != param.Source)
			{
				attr.SubItems[1].Text = param.Source;
			}
			if (attr.SubItems[2].Text != param.Destination)
			{
				attr.SubItems[2].Text = param.Destination;
			}

			string status;

			// While a link is being fetched, a non-empty DisableReg() message replaces the status
			// text. For Error, the message is appended instead, giving the error text followed by
			// ": " and the message.
			if (param.State == CloudClient.TaskState.GettingLink && !string.IsNullOrEmpty(param.DisableReg()))
			{
				status = param.DisableReg();
			}
			else
			{
				status = FacadeIdentifier.DeleteIndexer(param.State);

				if (param.State == CloudClient.TaskState.Error && !string.IsNullOrEmpty(param.DisableReg()))
				{
					status = status + ": " + param.DisableReg();
				}
			}

			if (attr.SubItems[3].Text != status)
			{
				attr.SubItems[3].Text = status;
			}

			string size = FacadeIdentifier.ViewIndexer(param.IncludeReg(), param.Size);
			if (attr.SubItems[4].Text != size)
			{
				attr.SubItems[4].Text = size;
			}

			// Tasks that are not running show "?" as their estimate and "-" as their speed.
			string estimated = "?";
			string speed = "-";

			if (param.State == CloudClient.TaskState.Running)
			{
				// Called before Speed is read below.
				param.ResolveConfig();

				speed = FacadeIdentifier.InterruptIndexer(param.Speed);

				// An estimate is shown only for a speed above 0.3 and a known size. Seconds equal
				// the remaining amount divided by 1024 and then by Speed. For example, 10485760
				// left at speed 512 gives 10240 / 512 = 20 seconds.
				if (param.Speed > 0.3f && param.Size > 0)
				{
					try
					{
						var time = TimeSpan.FromSeconds((param.Size - param.IncludeReg()) / 1024 / param.Speed);
						// Estimates longer than 99 days keep "?". TimeSpan.FromSeconds throws on
						// values it cannot hold, and the catch also leaves "?".
						if (time.Days <= 99)
							estimated = FacadeIdentifier.ForgotIndexer(time);
					}
					catch { }
				}
			}

			string progress = param.Progress.ToString();
			if (attr.SubItems[5].Text != progress)
			{
				attr.SubItems[5].Text = progress;
			}
			if (attr.SubItems[6].Text != speed)
			{
				attr.SubItems[6].Text = speed;
			}
			if (attr.SubItems[7].Text != estimated)
			{
				attr.SubItems[7].Text = estimated;
			}

			// Same state-image rule as UpdateExporter.
			if (param.InvokeReg() && param.UpdateReg())
			{
				attr.StateImageIndex = 0;
			}
			else if (param.InvokeReg() && param.UpdateReg() == false)
			{
				attr.StateImageIndex = 1;
			}
			else
			{
				attr.StateImageIndex = 2;
			}

			// Same indent rule as UpdateExporter.
			if (PredicateCandidateProperty.PublishConfig().Tasks._RefIdentifier.Contains(param))
			{
				attr.IndentCount = 0;
			}
			else
			{
				attr.IndentCount = 1;
			}
		}

		/// <summary>
		/// A left click calls RestartComparator on a task whose InvokeReg() is true. It reacts to a
		/// click on the expander area of the row's indent, or to any double click.
		/// </summary>
		private void CalcExporter(object setup, MouseEventArgs cust)
		{
			if (cust.Button == MouseButtons.Left)
			{
				ListViewItem lvi = ((ListView)setup).GetItemAt(cust.X, cust.Y);

				if (lvi != null)
				{
					// The expander width is the sum of the values SelectStatus gives for 16 and 5.
					// The clickable span runs from indent times that width to one width further.
					// For example, with a width of 21 and indent 1, x from 21 to 42 hits.
					int expandCoordinates = RuleStrategy.SelectStatus(16, this) + RuleStrategy.SelectStatus(5, this);
					int left;
					int right = left = lvi.IndentCount * expandCoordinates;
					right = right + expandCoordinates;

					if ((cust.X >= left && cust.X <= right) || (cust.Clicks > 1))
					{
						if (lvi.Tag is InitializerBaseExpression)
						{
							InitializerBaseExpression item = (InitializerBaseExpression)lvi.Tag;
							if (item.InvokeReg())
							{
								PredicateCandidateProperty.PublishConfig().Tasks.RestartComparator(item);
							}
						}
					}
				}
			}
		}

        /// <summary>
        /// MouseClick handler; it passes the event straight to CalcExporter.
        /// </summary>
        private void ReflectExporter(object ident, MouseEventArgs second)
		{
			this.CalcExporter(ident, second);
		}

		private void CreateExporter(object value, DrawListViewItemEventArgs token)
		{
			// Whole-row default drawing is turned off. With OwnerDraw in Details view, each cell
			// is painted by the DrawSubItem handler, FindExporter.
			token.DrawDefault = false;
		}

		/// <summary>
		/// Paints the cells. Column 0 gets a custom layout only when PatchIndexer() is true;
		/// otherwise it falls through to default drawing. Columns 1, 2, 3 and 5 get icons or a bar,
		/// and the others use default drawing.
		/// </summary>
		private void FindExporter(object ident, DrawListViewSubItemEventArgs attr)
		{
			const int projectstatusstuff = 16;
			if (attr.ColumnIndex == 0 && DicUtilsInstance.SearchIndexer().PatchIndexer())
			{
				// Start offset is the indent times 16 plus 4. Each drawn image moves the text
				// right by its width plus 3. For example, indent 1 with two 16-pixel images puts
				// the text at 20 + 19 + 19 = 58.
				int expandCoordinates = attr.Item.IndentCount * projectstatusstuff + 4;

				if (attr.Item.StateImageIndex >= 0)
				{
					// Draw the background state image and move over.
					Image img = this.m_ServerObject.StateImageList.Images[attr.Item.StateImageIndex];
					attr.Graphics.DrawImage(img, new Rectangle(attr.SubItem.Bounds.Location.X + expandCoordinates, attr.SubItem.Bounds.Location.Y, img.Width, img.Height));
					expandCoordinates += img.Width + 3;
				}
				if (attr.Item.ImageIndex >= 0)
				{
					Image img = this.m_ServerObject.SmallImageList.Images[attr.Item.ImageIndex];
					attr.Graphics.DrawImage(img, new Rectangle(attr.SubItem.Bounds.Location.X + expandCoordinates, attr.SubItem.Bounds.Location.Y, img.Width, img.Height));
					expandCoordinates += img.Width + 3;
				}

				int startingColumnTextPositionX = attr.SubItem.Bounds.Location.X + expandCoordinates;
				// The text is clipped to what remains of the cell, less 2 pixels, and EndEllipsis
				// trims it with "...".
				int columnContentWidth = attr.Bounds.Width - expandCoordinates - 2;

				TextRenderer.DrawText(attr.Graphics, attr.SubItem.Text, attr.SubItem.Font, new Rectangle(startingColumnTextPositionX, attr.SubItem.Bounds.Location.Y, columnContentWidth, attr.SubItem.Bounds.Height), ((ListView)ident).ForeColor, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
				attr.DrawDefault = false;
			}
			else if (attr.ColumnIndex == 1 || attr.ColumnIndex == 2)
			{
				// Column 1 shows the IncludeBatchProxy() image and column 2 the
				// DisableBatchProxy() image. A null Tag, as on a blank row, leaves img null.
				InitializerBaseExpression item = (InitializerBaseExpression)attr.Item.Tag;
				Image img = null;
				if (item != null)
				{
					if (attr.ColumnIndex == 1)
						img = item.IncludeBatchProxy();
					else
						img = item.DisableBatchProxy();
				}
				if (img != null)
				{
					// Only images exactly 16 pixels wide are passed through RuleStrategy.NewStatus
					// before drawing.
					if (img.Width == 16)
					{
						img = RuleStrategy.NewStatus(img, this);
					}

					attr.Graphics.DrawImage(img, new Rectangle(attr.SubItem.Bounds.Location.X, attr.SubItem.Bounds.Location.Y, img.Width, img.Height));
					int startingColumnTextPositionX = attr.SubItem.Bounds.Location.X + img.Width + 2;
					int columnContentWidth = attr.Bounds.Width - img.Width - 2;

					TextRenderer.DrawText(attr.Graphics, attr.SubItem.Text, attr.SubItem.Font, new Rectangle(startingColumnTextPositionX, attr.SubItem.Bounds.Location.Y, columnContentWidth, attr.SubItem.Bounds.Height), ((ListView)ident).ForeColor, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
				}
				else
				{
					// With no image, PathEllipsis shortens a long path in its middle instead of at
					// the end.
					TextRenderer.DrawText(attr.Graphics, attr.SubItem.Text, attr.SubItem.Font, attr.Bounds, ((ListView)ident).ForeColor, TextFormatFlags.PathEllipsis | TextFormatFlags.VerticalCenter);
				}
				attr.DrawDefault = false;
			}
			else if (attr.ColumnIndex == 5)
			{
				InitializerBaseExpression item = (InitializerBaseExpression)attr.Item.Tag;

				if (item != null)
				{
					int progress = item.Progress;
					// The bar frame is inset from the cell. The fill width is the inner width
					// times progress / 100 in integer arithmetic. For example, a 100-pixel frame
					// has 96 pixels inside, and 50 percent fills 48.
					var rect = new Rectangle(attr.Bounds.Left + 2, attr.Bounds.Top + 2, attr.Bounds.Width - 5, attr.Bounds.Height - 4);

					attr.Graphics.DrawRectangle(Pens.Gray, rect);

					int width = rect.Width - 4;
					width = width * progress / 100;

					Rectangle rectProgress = new Rectangle(rect.Left + 2, rect.Top + 2, width, rect.Height - 3);

					Color color = DicUtilsInstance.SearchIndexer().CalcIndexer().ValidateBatchProxy;

					// Completed tasks use a different fill colour from the default one.
					if (item.State == CloudClient.TaskState.Completed)
					{
						color = DicUtilsInstance.SearchIndexer().CalcIndexer().ExcludeBatchProxy();
					}

					using (Brush brush = new SolidBrush(color))
					{
						attr.Graphics.FillRectangle(brush, rectProgress);
					}

					TextRenderer.DrawText(attr.Graphics, progress.ToString() + "%", this.m_ServerObject.Font, rect, ((ListView)ident).ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
					attr.DrawDefault = false;
				}
				else
				{
					// A blank row has no task, so the cell is drawn the default way.
					attr.DrawDefault = true;
				}
			}
			else if (attr.ColumnIndex == 3)
			{
				// Write an indicator image on the state column
				if (attr.Item.Tag != null)
				{
					// The status icon comes from SearchExporter, is passed through NewStatus, and
					// the text is drawn after it.
					Image img = this.SearchExporter(((InitializerBaseExpression)attr.Item.Tag).State);
					img = RuleStrategy.NewStatus(img, this);

					attr.Graphics.DrawImage(img, new Rectangle(attr.SubItem.Bounds.Location.X, attr.SubItem.Bounds.Location.Y, img.Width, img.Height));
					int startingColumnTextPositionX = attr.SubItem.Bounds.Location.X + img.Width + 2;
					int columnContentWidth = attr.Bounds.Width - img.Width - 2;

					TextRenderer.DrawText(attr.Graphics, attr.SubItem.Text, attr.SubItem.Font, new Rectangle(startingColumnTextPositionX, attr.SubItem.Bounds.Location.Y, columnContentWidth, attr.SubItem.Bounds.Height), ((ListView)ident).ForeColor, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);

					attr.DrawDefault = false;
					img.Dispose();
				}
				else
				{
					attr.DrawDefault = true;
				}
			}
			else
			{
				attr.DrawDefault = true;
			}
		}

		private void VerifyExporter(object param, DrawListViewColumnHeaderEventArgs caller)
		{
			// Column headers keep default drawing even though the list is owner-drawn.
			caller.DrawDefault = true;
		}

		/// <summary>
		/// Opening handler of the context menu. It cancels the menu when nothing is selected, and
		/// otherwise sets each item's state from the selected tasks.
		/// </summary>
		private void DestroyExporter(object i, CancelEventArgs pol)
		{
			// Cancel starts disabled and is enabled if any selected task's ManageBatchProxy() is
			// true.
			this._PoolObject.Enabled = false;
			if (this.m_ServerObject.SelectedIndices.Count == 0)
			{
				pol.Cancel = true;
				return;
			}
			foreach (int selectedIndex in this.m_ServerObject.SelectedIndices)
			{
				// Reading Items in virtual mode raises the row request, so the row comes through
				// CloneExporter and its cache.
				ListViewItem item = this.m_ServerObject.Items[selectedIndex];
				if (item != null)
				{
					InitializerBaseExpression current = (InitializerBaseExpression)item.Tag;
					if (current != null)
					{
						if (current.ManageBatchProxy())
						{
							this._PoolObject.Enabled = true;
						}
						if (current.ResolveBatchProxy())
						{
							this.accountObject.Enabled = true;
						}
						// For Stop, Resume, Schedule and the visibility of Run again, each
						// selected task overwrites the previous setting, so the last task in the
						// loop decides them.
						if (current is CreatorIdentifier || current is ValueIdentifier || current is PropertyIdentifier)
						{
							this.accountObject.Visible = false;
						}
						else
						{
							this.accountObject.Visible = true;
						}
						if (!(current is IssuerTokenList) && !(current is ValueIdentifier) && !(current is SetterBaseExpression) && !(current is CreatorIdentifier) && !(current is ClientIdentifier) && !(current is PropertyIdentifier))
						{
							this.m_PublisherObject.Visible = false;
							this.infoObject.Visible = false;
							this.factoryParams.Enabled = false;
						}
						else
						{
							this.m_PublisherObject.Visible = true;
							this.infoObject.Visible = true;
							if (current.ChangeBatchProxy())
							{
								this.m_PublisherObject.Enabled = true;
							}
							else
							{
								this.m_PublisherObject.Enabled = false;
							}
							if (current.PopBatchProxy())
							{
								this.infoObject.Enabled = true;
							}
							else
							{
								this.infoObject.Enabled = false;
							}
							// Schedule is offered only when exactly one task is selected, matching
							// the single-selection check in ManageExporter.
							if (this.m_ServerObject.SelectedIndices.Count == 1)
							{
								this.factoryParams.Enabled = true;
							}
							else
							{
								this.factoryParams.Enabled = false;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Cancel action, also reached from the Delete key. Tasks where ManageBatchProxy() is true
		/// are cancelled. Completed tasks are instead passed to IncludeComparator. Any exception is
		/// swallowed.
		/// </summary>
		private void DisableExporter(object res, EventArgs token)
		{
			try
			{
				// The selected tasks are copied out first, so changes to the collection during the
				// second loop do not affect which tasks are handled.
				List<InitializerBaseExpression> selected = new List<InitializerBaseExpression>();
				foreach (int var in this.m_ServerObject.SelectedIndices)
				{
					selected.Add((InitializerBaseExpression)this.m_ServerObject.Items[var].Tag);
				}
				foreach (InitializerBaseExpression res1 in selected)
				{
					if (res1.ManageBatchProxy())
					{
						res1.Cancel();
					}
					else if (res1.State == CloudClient.TaskState.Completed)
					{
						PredicateCandidateProperty.PublishConfig().Tasks.IncludeComparator(res1);
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Run again: calls DeleteBatchProxy on each selected task whose ResolveBatchProxy() is
		/// true. DestroyExporter uses the same check to enable this item.
		/// </summary>
		private void SetExporter(object sender, EventArgs counter)
		{
			foreach (int var in this.m_ServerObject.SelectedIndices)
			{
				InitializerBaseExpression task = (InitializerBaseExpression)this.m_ServerObject.Items[var].Tag;
				if (task != null)
				{
					if (task.ResolveBatchProxy())
					{
						task.DeleteBatchProxy();
					}
				}
			}
		}

		/// <summary>
		/// Stop: calls Stop on selected tasks where ChangeBatchProxy() is true, the same check that
		/// enables the Stop item.
		/// </summary>
		private void ValidateExporter(object v, EventArgs reg)
		{
			foreach (int var in this.m_ServerObject.SelectedIndices)
			{
				InitializerBaseExpression task;
				ListViewItem item = this.m_ServerObject.Items[var];
				if (item != null)
				{
					task = (InitializerBaseExpression)item.Tag;
					if (task != null)
					{
						if (task.ChangeBatchProxy())
						{
							task.Stop();
						}
					}
				}
			}
		}

		/// <summary>
		/// Resume: calls Resume on selected tasks where PopBatchProxy() is true, the same check
		/// that enables the Resume item.
		/// </summary>
		private void CustomizeExporter(object config, EventArgs selection)
		{
			foreach (int var in this.m_ServerObject.SelectedIndices)
			{
				InitializerBaseExpression task = (InitializerBaseExpression)this.m_ServerObject.Items[var].Tag;
				if (task != null)
				{
					if (task.PopBatchProxy())
					{
						task.Resume();
					}
				}
			}
		}

		private void VisitExporter(object sender, EventArgs cfg)
		{
			PredicateCandidateProperty.PublishConfig().Tasks.ClearCompleted();
		}

		private void AwakeExporter(object item, EventArgs cont)
		{
			// Handler for the "Clear failed" item.
			PredicateCandidateProperty.PublishConfig().Tasks.NewComparator();
		}

		/// <summary>
		/// Shortcuts on the list. Ctrl+E passes the list to OrderStub, and Delete cancels like the
		/// menu item. Ctrl with the keypad plus or key value 187 moves the selection up, and Ctrl
		/// with the keypad minus moves it down.
		/// </summary>
		private void CalculateExporter(object param, KeyEventArgs vis)
		{
			if (vis.KeyData == (Keys.Control | Keys.E)) //Ctrl + E
			{
				MessageErrorDic.OrderStub(this.m_ServerObject);
			}
			else if (vis.KeyData == Keys.Delete)
			{
				this.DisableExporter(param, null);
			}
			else if (vis.KeyData == (Keys.Control | Keys.Add) || (vis.KeyValue == 187 && vis.Control)) //2 formas posibles de Ctrl+
			{
				this.StopExporter(param, vis);
				vis.Handled = true;
			}
			else if (vis.KeyData == (Keys.Control | Keys.Subtract))
			{
				this.StartExporter(param, vis);
				vis.Handled = true;
			}

			// Raises this control's own KeyDown event as well, so handlers on the control also see
			// the key.
			base.OnKeyDown(vis);
		}

		/// <summary>
		/// Move up. Selected tasks are moved in ascending index order and SearchComparator returns
		/// each new index. For example, with rows 3 and 4 selected and one-step moves, 3 goes to 2
		/// and then 4 goes to 3, so the block stays together. The selection is then set to the new
		/// indexes.
		/// </summary>
		private void StopExporter(object instance, EventArgs second)
		{
			var newIndexes = new List<int>();

			for (int i = 0; i < this.m_ServerObject.SelectedIndices.Count; i++)
			{
				var item = this.m_ServerObject.Items[this.m_ServerObject.SelectedIndices[i]];

				newIndexes.Add(PredicateCandidateProperty.PublishConfig().Tasks.SearchComparator((InitializerBaseExpression)item.Tag, MoveDirection.Up));

				this.m_ServerObject.Invalidate();
			}

			this.m_ServerObject.SelectedIndices.Clear();

			foreach (var t in newIndexes)
				this.m_ServerObject.SelectedIndices.Add(t);
		}

		/// <summary>
		/// Move down works in descending order for the same reason. For example, 4 goes to 5 before
		/// 3 goes to 4. Exceptions are swallowed.
		/// </summary>
		private void StartExporter(object asset, EventArgs reg)
		{
			try
			{
				var newIndexes = new List<int>();

				for (int i = this.m_ServerObject.SelectedIndices.Count - 1; i >= 0; i--)
				{
					var item = this.m_ServerObject.Items[this.m_ServerObject.SelectedIndices[i]];

					newIndexes.Add(PredicateCandidateProperty.PublishConfig().Tasks.SearchComparator((InitializerBaseExpression)item.Tag, MoveDirection.Down));

					this.m_ServerObject.Invalidate();
				}

				this.m_ServerObject.SelectedIndices.Clear();

				foreach (var t in newIndexes)
					this.m_ServerObject.SelectedIndices.Add(t);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Acts only when exactly one task is selected, and passes that task to CancelMerchant.
		/// </summary>
		private void ManageExporter(object def, EventArgs cust)
		{
			if (this.m_ServerObject.SelectedIndices.Count != 1) return;

			InitializerBaseExpression task = (InitializerBaseExpression)this.m_ServerObject.Items[this.m_ServerObject.SelectedIndices[0]].Tag;
			RoleObserverWriter.VerifyStruct().UpdateStruct().CancelMerchant(task);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.m_ResolverObject != null)
			{
				this.m_ResolverObject.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates and lays out the controls. The constructor later replaces the image contents and
		/// the texts set here.
		/// </summary>
		private void PostExporter()
		{
			this.m_ResolverObject = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SetterObject));
			this.reponseObject = new ImageList(this.m_ResolverObject);
			this._RepositoryObject = new ImageList(this.m_ResolverObject);
			this.m_ConnectionObject = new ContextMenuStrip(this.m_ResolverObject);
			this.m_PublisherObject = new ToolStripMenuItem();
			this.infoObject = new ToolStripMenuItem();
			this._PoolObject = new ToolStripMenuItem();
			this.accountObject = new ToolStripMenuItem();
			this.proxyObject = new ToolStripSeparator();
			this._PolicyObject = new ToolStripMenuItem();
			this.workerObject = new ToolStripMenuItem();
			this.tagObject = new ToolStripSeparator();
			this.facadeObject = new ToolStripMenuItem();
			this.m_ProductObject = new ToolStripMenuItem();
			this._ProcObject = new ToolStripSeparator();
			this.factoryParams = new ToolStripMenuItem();
			this.m_ServerObject = new CollectionDatabase(this.m_ResolverObject);
			this.m_MockObject = new ColumnHeader();
			this._CallbackObject = new ColumnHeader();
			this.m_TaskObject = new ColumnHeader();
			this.m_StateObject = new ColumnHeader();
			this.specificationObject = new ColumnHeader();
			this.m_ItemObject = new ColumnHeader();
			this.m_BroadcasterObject = new ColumnHeader();
			this.issuerObject = new ColumnHeader();
			this.m_ConnectionObject.SuspendLayout();
			this.SuspendLayout();
			// 
			// imageListTasks
			// 
			this.reponseObject.ImageStream = (ImageListStreamer)resources.GetObject("imageListTasks.ImageStream");
			this.reponseObject.TransparentColor = Color.Transparent;
			this.reponseObject.Images.SetKeyName(0, "uploadfile16x16.png");
			this.reponseObject.Images.SetKeyName(1, "uploadfolder16x16.png");
			this.reponseObject.Images.SetKeyName(2, "transfer16x16.png");
			this.reponseObject.Images.SetKeyName(3, "downloadfile16x16.png");
			this.reponseObject.Images.SetKeyName(4, "download16x16.png");
			this.reponseObject.Images.SetKeyName(5, "borrar16x16.png");
			this.reponseObject.Images.SetKeyName(6, "rename16x16.png");
			this.reponseObject.Images.SetKeyName(7, "copiar16x16.png");
			this.reponseObject.Images.SetKeyName(8, "mover16x16.png");
			this.reponseObject.Images.SetKeyName(9, "transferfolder16x16.png");
			this.reponseObject.Images.SetKeyName(10, "uploadfile_endripted16x16.png");
			// Only twelve key names are set here. The constructor clears this list and adds
			// fourteen images of its own.
			this.reponseObject.Images.SetKeyName(11, "downloadfile_endripted16x16.png");
			// 
			// imageListExpand
			// 
			this._RepositoryObject.ImageStream = (ImageListStreamer)resources.GetObject("imageListExpand.ImageStream");
			this._RepositoryObject.TransparentColor = Color.Transparent;
			this._RepositoryObject.Images.SetKeyName(0, "expanded.png");
			this._RepositoryObject.Images.SetKeyName(1, "collapsed.png");
			this._RepositoryObject.Images.SetKeyName(2, "lines.png");
			// 
			// contextMenuStripTask
			// 
			this.m_ConnectionObject.Items.AddRange(new ToolStripItem[] {
				this.m_PublisherObject,
				this.infoObject,
				this._PoolObject,
				this.accountObject,
				this.proxyObject,
				this._PolicyObject,
				this.workerObject,
				this.tagObject,
				this.facadeObject,
				this.m_ProductObject,
				this._ProcObject,
				this.factoryParams});
			this.m_ConnectionObject.Name = "contextMenuStripTask";
			this.m_ConnectionObject.Size = new Size(169, 220);
			// DestroyExporter runs each time the menu is about to open, and can cancel it.
			this.m_ConnectionObject.Opening += new CancelEventHandler(this.DestroyExporter);
			// 
			// stopToolStripMenuItem
			// 
			this.m_PublisherObject.Image = CloudClient.Properties.Resources.pause16x16;
			this.m_PublisherObject.Name = "stopToolStripMenuItem";
			this.m_PublisherObject.Size = new Size(168, 22);
			this.m_PublisherObject.Text = "Stop";
			this.m_PublisherObject.Click += new EventHandler(this.ValidateExporter);
			// 
			// resumeToolStripMenuItem
			// 
			this.infoObject.Image = CloudClient.Properties.Resources.continuar16x16;
			this.infoObject.Name = "resumeToolStripMenuItem";
			this.infoObject.Size = new Size(168, 22);
			this.infoObject.Text = "Resume";
			this.infoObject.Click += new EventHandler(this.CustomizeExporter);
			// 
			// cancelToolStripMenuItem
			// 
			this._PoolObject.Image = CloudClient.Properties.Resources.cancel16x16;
			this._PoolObject.Name = "cancelToolStripMenuItem";
			this._PoolObject.Size = new Size(168, 22);
			this._PoolObject.Text = "Cancel";
			this._PoolObject.Click += new EventHandler(this.DisableExporter);
			// 
			// runAgainToolStripMenuItem
			// 
			this.accountObject.Image = CloudClient.Properties.Resources.again16x16;
			this.accountObject.Name = "runAgainToolStripMenuItem";
			this.accountObject.Size = new Size(168, 22);
			this.accountObject.Text = "Run again";
			this.accountObject.Click += new EventHandler(this.SetExporter);
			// 
			// toolStripMenuItem1
			// 
			this.proxyObject.Name = "toolStripMenuItem1";
			this.proxyObject.Size = new Size(165, 6);
			// 
			// clearCompletedToolStripMenuItem
			// 
			this._PolicyObject.Image = CloudClient.Properties.Resources.borrarcompletados16x16;
			this._PolicyObject.Name = "clearCompletedToolStripMenuItem";
			this._PolicyObject.Size = new Size(168, 22);
			this._PolicyObject.Text = "Clear completed";
			this._PolicyObject.Click += new EventHandler(this.VisitExporter);
			// 
			// clearFailedToolStripMenuItem
			// 
			this.workerObject.Image = CloudClient.Properties.Resources.borrarfallados16x16;
			this.workerObject.Name = "clearFailedToolStripMenuItem";
			this.workerObject.Size = new Size(168, 22);
			this.workerObject.Text = "Clear failed";
			this.workerObject.Click += new EventHandler(this.AwakeExporter);
			// 
			// toolStripMenuItem2
			// 
			this.tagObject.Name = "toolStripMenuItem2";
			this.tagObject.Size = new Size(165, 6);
			// 
			// moveUpToolStripMenuItem
			// 
			this.facadeObject.Image = CloudClient.Properties.Resources.arrow_up16x16;
			this.facadeObject.Name = "moveUpToolStripMenuItem";
			this.facadeObject.Size = new Size(168, 22);
			this.facadeObject.Text = "Move up";
			this.facadeObject.ToolTipText = "Ctrl +";
			this.facadeObject.Click += new EventHandler(this.StopExporter);
			// 
			// moveDownToolStripMenuItem
			// 
			this.m_ProductObject.Image = CloudClient.Properties.Resources.arrow_down16x16;
			this.m_ProductObject.Name = "moveDownToolStripMenuItem";
			this.m_ProductObject.ShortcutKeyDisplayString = "Ctrl -";
			// Ctrl with the main-keyboard minus is set as this item's shortcut, but the shortcut
			// text is hidden.
			this.m_ProductObject.ShortcutKeys = Keys.Control | Keys.OemMinus;
			this.m_ProductObject.ShowShortcutKeys = false;
			this.m_ProductObject.Size = new Size(168, 22);
			this.m_ProductObject.Text = "Move down";
			this.m_ProductObject.ToolTipText = "Ctrl -";
			this.m_ProductObject.Click += new EventHandler(this.StartExporter);
			// 
			// toolStripMenuItem3
			// 
			this._ProcObject.Name = "toolStripMenuItem3";
			this._ProcObject.Size = new Size(165, 6);
			// 
			// scheduleThisTaskToolStripMenuItem
			// 
			this.factoryParams.Image = CloudClient.Properties.Resources.addschedule16x16;
			this.factoryParams.Name = "scheduleThisTaskToolStripMenuItem";
			this.factoryParams.Size = new Size(168, 22);
			this.factoryParams.Text = "Schedule this task";
			this.factoryParams.Click += new EventHandler(this.ManageExporter);
			// 
			// listViewTasks
			// 
			this.m_ServerObject.BorderStyle = BorderStyle.None;
			// The order of this AddRange fixes the column indexes used for the sub-items and in
			// FindExporter.
			this.m_ServerObject.Columns.AddRange(new ColumnHeader[] {
				this.m_MockObject,
				this._CallbackObject,
				this.m_TaskObject,
				this.m_StateObject,
				this.specificationObject,
				this.m_ItemObject,
				this.m_BroadcasterObject,
				this.issuerObject});
			this.m_ServerObject.ContextMenuStrip = this.m_ConnectionObject;
			this.m_ServerObject.Dock = DockStyle.Fill;
			this.m_ServerObject.HideSelection = false;
			this.m_ServerObject.Location = new Point(0, 0);
			this.m_ServerObject.Name = "listViewTasks";
			// Owner drawing makes the list raise the three Draw events wired below.
			this.m_ServerObject.OwnerDraw = true;
			this.m_ServerObject.ShowItemToolTips = true;
			this.m_ServerObject.Size = new Size(855, 282);
			this.m_ServerObject.SmallImageList = this.reponseObject;
			this.m_ServerObject.StateImageList = this._RepositoryObject;
			this.m_ServerObject.TabIndex = 0;
			this.m_ServerObject.UseCompatibleStateImageBehavior = false;
			this.m_ServerObject.View = View.Details;
			// Virtual mode needs the RetrieveVirtualItem handler and a VirtualListSize, which
			// DefineExporter sets.
			this.m_ServerObject.VirtualMode = true;
			this.m_ServerObject.DrawColumnHeader += new DrawListViewColumnHeaderEventHandler(this.VerifyExporter);
			this.m_ServerObject.DrawItem += new DrawListViewItemEventHandler(this.CreateExporter);
			this.m_ServerObject.DrawSubItem += new DrawListViewSubItemEventHandler(this.FindExporter);
			this.m_ServerObject.RetrieveVirtualItem += new RetrieveVirtualItemEventHandler(this.CloneExporter);
			this.m_ServerObject.KeyDown += new KeyEventHandler(this.CalculateExporter);
			this.m_ServerObject.MouseClick += new MouseEventHandler(this.ReflectExporter);
			// 
			// columnHeaders
			// 
			this.m_MockObject.Text = "Operation";
			this.m_MockObject.Width = 98;
			this._CallbackObject.Text = "Source";
			this._CallbackObject.Width = 174;
			this.m_TaskObject.Text = "Destination";
			this.m_TaskObject.Width = 173;
			this.m_StateObject.Text = "Status";
			this.m_StateObject.Width = 83;
			this.specificationObject.Text = "Size";
			this.specificationObject.Width = 81;
			this.m_ItemObject.Text = "Progress";
			this.m_ItemObject.Width = 105;
			this.m_BroadcasterObject.Text = "Speed";
			this.m_BroadcasterObject.Width = 75;
			this.issuerObject.Text = "Estimated";
			this.issuerObject.Width = 78;
			// 
			// PanelTasks
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.m_ServerObject);
			this.Name = "PanelTasks";
			this.Size = new Size(855, 282);
			this.m_ConnectionObject.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
