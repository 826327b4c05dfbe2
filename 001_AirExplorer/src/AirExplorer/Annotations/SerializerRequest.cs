/*
 * A modal progress dialog that opens a remote item into a temporary folder and then hands the
 * result to BaseClassComp's parser. AwakeSpecification starts an IssuerTokenList task directly for
 * a MapperCode. For a BaseCode, VisitSpecification first resolves it on a pool thread and then
 * calls AwakeSpecification again on the UI thread. The task reports progress to StopSpecification
 * and its end to CalculateSpecification. Both of those handlers are detached when the task ends,
 * when Cancel is clicked and when the form closes.
 */
using AirExplorer.Composer;
using AirExplorer.Expressions;
using AirExplorer.Lists;
using AirExplorer.Listeners;
using AirExplorer.Properties;
using AirExplorer.Resolver;
using CloudClient;
using Renci.Common;
using Renci.Instances;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace AirExplorer.Annotations
{
	internal class SerializerRequest : Form
	{
		/// <summary>
		/// The running task, or null until AwakeSpecification accepts a non-BaseCode item.
		/// PublishReg and FlushReg are always called with the same two handlers that ListReg and
		/// MapReg attached.
		/// </summary>
		private IssuerTokenList _ParamRequest;

		private string helperRequest;

		/// <summary>
		/// The item being opened, stored so CalculateSpecification can pass it to WriteParser after
		/// the task completes.
		/// </summary>
		private MapperCode processorRequest;

		/// <summary>
		/// Carries the caller's flag from AwakeSpecification through to WriteParser.
		/// </summary>
		private bool _DescriptorRequest;

		private System.ComponentModel.IContainer m_MapperRequest;

		private Label m_GlobalRequest;

		private ProgressBar iteratorRequest;

		private Label dicRequest;

		private Button prototypeRequest;

		public SerializerRequest()
		{
			InitializeComponent();

			this._DescriptorRequest = false;

			this.Text = Filter.RuleListenerFilter.MoveTest().InterruptTest("OPEN");

			this.prototypeRequest.Text = Filter.RuleListenerFilter.MoveTest().InterruptTest("CANCEL");
		}

		/// <summary>
		/// Resolves a BaseCode on a pool thread and reopens the result on the UI thread. Exceptions
		/// thrown during resolution, or an empty result, are reported and the dialog is closed.
		/// </summary>
		private void VisitSpecification(BaseCode param, bool stripsecond)
		{
			// Marquee style is used because resolution reports no percentage. It is switched back
			// to Blocks before AwakeSpecification so StopSpecification's values show.
			iteratorRequest.Style = ProgressBarStyle.Marquee;
			ThreadPool.QueueUserWorkItem(delegate(object o)
			{
				try
				{
					PrototypeCode prototypeCode = param.ForgotBatchDescriptor();
					if (prototypeCode != null)
					{
						DefinitionTokenizer definitionTokenizer = PredicateCandidateProperty.PublishConfig().ChangeConfig(prototypeCode);
						prototypeCode = definitionTokenizer?.LoginAuthentication(prototypeCode.OrderBatchCreator());
						// A BaseCode result is rejected because AwakeSpecification would send it
						// straight back here.
						if (prototypeCode != null && prototypeCode is MapperCode && !(prototypeCode is BaseCode))
						{
							// Controls may only be touched on the UI thread, so the result is
							// marshalled with BeginInvoke.
							BeginInvoke(new System.Action(delegate
							{
								iteratorRequest.Style = ProgressBarStyle.Blocks;
								AwakeSpecification(prototypeCode as MapperCode, stripsecond);
							}));
						}
						else
						{
							BeginInvoke(new System.Action(delegate
							{
								MessageBox.Show("Error opening file");
								Close();
							}));
						}
					}
					else
					{
						BeginInvoke(new System.Action(delegate
						{
							MessageBox.Show("Error opening file");
							Close();
						}));
					}
				}
				catch (System.Exception ex)
				{
					// BeginInvoke throws if the form's window handle no longer exists, for example
					// when the dialog was already closed. That exception is swallowed here.
					try
					{
						System.Exception err = ex;
						BeginInvoke(new MethodInvoker(delegate
						{
							MessageBox.Show("Error opening file: " + err.Message);
							Close();
						}));
					}
					catch
					{
					}
				}
			});
		}

		/// <summary>
		/// Returns true only when the task was started. It returns false when a BaseCode was sent
		/// for asynchronous resolution or when a stale destination file could not be removed.
		/// </summary>
		public bool AwakeSpecification(MapperCode reference, bool explicitcol)
		{
			_DescriptorRequest = explicitcol;
			if (!(reference is BaseCode))
			{
				processorRequest = reference;
				m_GlobalRequest.Text = reference.Name;
				// Builds a folder under the system temp path named CreateStub() + "Temp". A fresh
				// GUID subfolder then gives each open its own directory, for example
				// …\<stub>Temp\<guid>.
				helperRequest = Path.Combine(Path.GetTempPath(), FacadeIdentifier.CreateStub() + "Temp");
				try
				{
					Guid guid = Guid.NewGuid();
					string path = guid.ToString();
					helperRequest = Path.Combine(helperRequest, path);
				}
				catch
				{
				}
				ValueDatabase valueDatabase = new ValueDatabase(helperRequest, new List<PrototypeCode>(), CloudClient.ConflictOptions.NotSelected);
				// The handlers are attached before Start so that events raised as soon as the task
				// runs are received.
				_ParamRequest = new IssuerTokenList(reference, helperRequest, valueDatabase, (InitializerBaseExpression)null, false);
				_ParamRequest.ListReg(StopSpecification);
				_ParamRequest.MapReg(CalculateSpecification);
				// An existing file at Destination is made writable and then deleted so the task
				// starts from an empty target. A read-only file would fail the delete.
				try
				{
					if (File.Exists(_ParamRequest.Destination))
					{
						FileInfo fileInfo = new FileInfo(_ParamRequest.Destination);
						fileInfo.IsReadOnly = false;
						File.Delete(_ParamRequest.Destination);
					}
				}
				catch (System.Exception ex)
				{
					try
					{
						Exception err = ex;
						BeginInvoke(new MethodInvoker(delegate
						{
							MessageBox.Show("Error opening file: " + err.Message);
						}));
					}
					catch
					{
					}
					return false;
				}
				_ParamRequest.Start();
				return true;
			}
			VisitSpecification(reference as BaseCode, explicitcol);
			return false;
		}

		/// <summary>
		/// Runs when the task ends, possibly off the UI thread. Only a Completed task is passed to
		/// WriteParser. Any end except Cancelled then closes the form through BeginInvoke, while
		/// the cancel paths close the form themselves.
		/// </summary>
		private void CalculateSpecification(InitializerBaseExpression task)
		{
			_ParamRequest.PublishReg(StopSpecification);
			_ParamRequest.FlushReg(CalculateSpecification);
			if (task.State == TaskState.Completed)
			{
				BaseClassComp.ResolveParser().WriteParser(task.Destination, processorRequest, _DescriptorRequest);
			}
			if (task.State != TaskState.Cancelled)
			{
				try
				{
					BeginInvoke(new MethodInvoker(fileOpenInitialized));
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Re-enters itself synchronously on the UI thread with Invoke before updating the
		/// controls. An Error state shows the task's message and closes the dialog.
		/// </summary>
		private void StopSpecification(InitializerBaseExpression init)
		{
			try
			{
				if (InvokeRequired)
				{
					Invoke(new MethodInvoker(delegate
					{
						StopSpecification(init);
					}));
					return;
				}
				iteratorRequest.Value = init.Progress;
				dicRequest.Text = FacadeIdentifier.ViewIndexer(init.IncludeReg(), init.Size);
				if (init.State == TaskState.Error)
				{
					MessageBox.Show("Error opening file: " + init.DisableReg());
					Close();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Cancel button handler: it stops the task, detaches both handlers and then closes the
		/// form.
		/// </summary>
		private void CheckFileOpenCompleted(object def, EventArgs ord)
		{
			if (_ParamRequest != null)
			{
				_ParamRequest.Cancel();
				_ParamRequest.PublishReg(StopSpecification);
				_ParamRequest.FlushReg(CalculateSpecification);
			}
			Close();
		}

		/// <summary>
		/// Repeats the cancel cleanup so closing by any route, such as the title-bar button, also
		/// stops the task.
		/// </summary>
		private void FormOpenRemote_FormClosing(object value, FormClosingEventArgs token)
		{
			if (_ParamRequest != null)
			{
				_ParamRequest.Cancel();
				_ParamRequest.PublishReg(StopSpecification);
				_ParamRequest.FlushReg(CalculateSpecification);
			}
		}

		private void PostSpecification()
		{
			DicUtilsInstance.SearchIndexer().CalcIndexer().OrderException(this, true);
		}

		private void FormOpenRemote_Load(object init, EventArgs counter)
		{
			PostSpecification();
		}

		protected override void Dispose(bool isinstance)
		{
			if (isinstance && m_MapperRequest != null)
			{
				m_MapperRequest.Dispose();
			}
			base.Dispose(isinstance);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AirExplorer.Annotations.SerializerRequest));
			this.m_GlobalRequest = new Label();
			this.iteratorRequest = new ProgressBar();
			this.dicRequest = new Label();
			this.prototypeRequest = new Button();
			this.SuspendLayout();
			this.m_GlobalRequest.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.m_GlobalRequest.Location = new System.Drawing.Point(12, 9);
			this.m_GlobalRequest.Name = "labelOpening";
			this.m_GlobalRequest.Size = new System.Drawing.Size(366, 28);
			this.m_GlobalRequest.TabIndex = 0;
			this.m_GlobalRequest.Text = "Opening ";
			this.iteratorRequest.Location = new System.Drawing.Point(12, 40);
			this.iteratorRequest.Name = "progressBar1";
			this.iteratorRequest.Size = new System.Drawing.Size(366, 19);
			this.iteratorRequest.TabIndex = 1;
			this.dicRequest.AutoSize = true;
			this.dicRequest.Location = new System.Drawing.Point(12, 62);
			this.dicRequest.Name = "labelProgress";
			this.dicRequest.Size = new System.Drawing.Size(21, 13);
			this.dicRequest.TabIndex = 2;
			this.dicRequest.Text = "0%";
			this.prototypeRequest.DialogResult = DialogResult.Cancel;
			this.prototypeRequest.Location = new System.Drawing.Point(303, 76);
			this.prototypeRequest.Name = "buttonCancel";
			this.prototypeRequest.Size = new System.Drawing.Size(75, 23);
			this.prototypeRequest.TabIndex = 3;
			this.prototypeRequest.Text = "Cancel";
			this.prototypeRequest.UseVisualStyleBackColor = true;
			this.prototypeRequest.Click += new System.EventHandler(this.CheckFileOpenCompleted);
			this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.CancelButton = this.prototypeRequest;
			base.ClientSize = new System.Drawing.Size(390, 107);
			base.Controls.Add(this.prototypeRequest);
			base.Controls.Add(this.dicRequest);
			base.Controls.Add(this.iteratorRequest);
			base.Controls.Add(this.m_GlobalRequest);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "FormOpenRemote";
			base.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Opening file";
			base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormOpenRemote_FormClosing);
			base.Load += new System.EventHandler(this.FormOpenRemote_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Queued by CalculateSpecification once a task has finished without being cancelled.
		/// </summary>
		private void fileOpenInitialized()
		{
			Close();
		}
	}
}
