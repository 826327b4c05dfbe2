/*
 * Builds and shows public share links for a list of items. FlushSpecification fills in the labels
 * and starts a BackgroundWorker, which asks each item for its link through CancelBatchCreator. On
 * completion, names and links are appended line by line to two parallel text boxes, so line n of
 * one matches line n of the other. The copy button and the email builder then read from those
 * boxes.
 */
using AirExplorer.Annotations;
using CloudClient;
using Renci.Common;
using Renci.Instances;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace AirExplorer.Listeners
{
	internal class InvocationInterpreterListener : Form
	{
		/// <summary>
		/// Set by FlushSpecification. It is read on the worker thread by FillSpecification and
		/// later by the email builder.
		/// </summary>
		private List<PrototypeCode> mappingRequest;

		private System.ComponentModel.IContainer m_ContainerRequest;

		private PictureBox m_ComposerRequest;

		private TextBox visitorRequest;

		private Label _ConfigurationRequest;

		private Button m_EventRequest;

		private Button consumerRequest;

		private Panel printerRequest;

		private ProgressBar _AttrRequest;

		private Label exceptionRequest;

		private BackgroundWorker _ParserRequest;

		private Button _MerchantRequest;

		private TextBox m_GetterRequest;

		public InvocationInterpreterListener()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Expects a non-empty list, because items[0] supplies the icon.
		/// </summary>
		public void FlushSpecification(List<PrototypeCode> items)
		{
			mappingRequest = items;
			m_ComposerRequest.Image = items[0].SetupMap().ViewMap();
			string text = "";
			foreach (PrototypeCode item in items)
			{
				if (text.Length > 0)
				{
					text += ", ";
				}
				text += item.Name;
			}
			// The summary is capped at 60 characters. For example, names joined to 75 characters
			// become the first 60 plus "...", giving 63.
			if (text.Length > 60)
			{
				text = text.Substring(0, 60) + "...";
			}
			exceptionRequest.Text = Filter.RuleListenerFilter.MoveTest().ViewTest("GETTINGLINKFOR", new object[] { text });
			AddSpecification();

			// The worker is started last, after every label has its text.
			_ParserRequest.RunWorkerAsync();
		}

		private void AddSpecification()
		{
			_ConfigurationRequest.Text = Filter.RuleListenerFilter.MoveTest().InterruptTest("SHAREINFO");
			consumerRequest.Text = Filter.RuleListenerFilter.MoveTest().InterruptTest("CLOSE");
			m_EventRequest.Text = Filter.RuleListenerFilter.MoveTest().InterruptTest("COPYCLIPBOARD");
			_MerchantRequest.Text = Filter.RuleListenerFilter.MoveTest().InterruptTest("SENDBYEMAIL");
			this.Text = Filter.RuleListenerFilter.MoveTest().InterruptTest("SHARELINK");
		}

		private void ConversionSpecification(object setup, EventArgs attr)
		{
			try
			{
				Clipboard.SetText(visitorRequest.Text);
			}
			catch
			{
			}
		}

		/// <summary>
		/// SelectAll is deferred with BeginInvoke so it runs after the Enter event has finished
		/// processing.
		/// </summary>
		private void visitorRequest_Enter(object value, EventArgs cust)
		{
			BeginInvoke(new System.Action(delegate
			{
				visitorRequest.SelectAll();
			}));
		}

		private void InvokeSpecification(object ident, EventArgs cfg)
		{
			Close();
		}

		/// <summary>
		/// Runs on the worker thread. Items whose link comes back null or empty are skipped, so the
		/// result can hold fewer entries than there are items.
		/// </summary>
		private void FillSpecification(object init, DoWorkEventArgs cust)
		{
			List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
			foreach (PrototypeCode item in mappingRequest)
			{
				string text = item.CancelBatchCreator();
				if (!string.IsNullOrEmpty(text))
				{
					list.Add(new KeyValuePair<string, string>(item.Name, text));
				}
			}
			cust.Result = list;
		}

		private void ViewSpecification(object task, RunWorkerCompletedEventArgs pred)
		{
			// An error, a null result or an empty list are all treated as failure. Otherwise the
			// wait panel, which is docked over the whole form, is hidden to reveal the results.
			if (pred.Error == null && pred.Result != null && (pred.Result as List<KeyValuePair<string, string>>).Count > 0)
			{
				printerRequest.Visible = false;
				foreach (KeyValuePair<string, string> item in pred.Result as List<KeyValuePair<string, string>>)
				{
					if (!string.IsNullOrEmpty(m_GetterRequest.Text))
					{
						m_GetterRequest.Text += Environment.NewLine;
						visitorRequest.Text += Environment.NewLine;
					}
					m_GetterRequest.Text += item.Key;
					visitorRequest.Text += item.Value;
				}
				// Scrollbars appear once three or more name lines exist, keeping both boxes
				// scrolled in step.
				if (m_GetterRequest.Lines.Length >= 3)
				{
					m_GetterRequest.ScrollBars = ScrollBars.Vertical;
					visitorRequest.ScrollBars = ScrollBars.Vertical;
				}
			}
			else
			{
				_AttrRequest.Visible = false;
				MessageBox.Show("Shared link could not be created", Filter.RuleListenerFilter.MoveTest().InterruptTest("SHARELINK"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				Close();
			}
		}

		/// <summary>
		/// Builds a mailto URI. The body is assembled from pieces that are already percent-encoded,
		/// with %0D%0A as the line break, and each name and link goes through EscapeDataString.
		/// Name and link lines are paired by the index num.
		/// </summary>
		private void DeleteSpecification(object i, EventArgs vis)
		{
			try
			{
				string text;
				string text2;
				if (mappingRequest.Count == 1)
				{
					text = mappingRequest[0].Name;
					text2 = Filter.RuleListenerFilter.MoveTest().InterruptTest("IHAVESHARED") + ":%0D%0A" + Uri.EscapeDataString(mappingRequest[0].Name) + "%0D%0A%0D%0A" + Filter.RuleListenerFilter.MoveTest().InterruptTest("CLICKONLINK") + ":%0D%0A" + Uri.EscapeDataString(visitorRequest.Text) + "%0D%0A%0D%0A" + Filter.RuleListenerFilter.MoveTest().InterruptTest("SHAREDUSING");
				}
				else
				{
					// For several items the subject joins the names, for example "a.txt\r\nb.txt"
					// becomes "a.txt , b.txt", and is then cut to 120 characters.
					text = m_GetterRequest.Text.Replace(Environment.NewLine, " , ");
					text = text.Substring(0, Math.Min(text.Length, 120));
					text2 = Filter.RuleListenerFilter.MoveTest().InterruptTest("IHAVESHARED") + ": %0D%0A";
					int num = 0;
					foreach (string line in m_GetterRequest.Lines)
					{
						text2 = text2 + "%0D%0A" + Uri.EscapeDataString(line) + "%0D%0A" + Filter.RuleListenerFilter.MoveTest().InterruptTest("CLICKONLINK") + ":%0D%0A" + Uri.EscapeDataString(visitorRequest.Lines[num]) + "%0D%0A";
						num++;
					}
					text2 = text2 + "%0D%0A" + Filter.RuleListenerFilter.MoveTest().InterruptTest("SHAREDUSING");
				}
				// Only the subject is escaped here because the body was encoded piece by piece.
				System.Diagnostics.Process.Start("mailto:?subject=" + Uri.EscapeDataString(text) + "&body=" + text2);
			}
			catch
			{
				MessageBox.Show("Email could not be sent");
			}
		}

		private void SortSpecification()
		{
			DicUtilsInstance.SearchIndexer().CalcIndexer().OrderException(this, true);
		}

		private void baseColorForm_Load(object instance, EventArgs b)
		{
			SortSpecification();
			// Matching the form's background makes the read-only name box look like a label.
			m_GetterRequest.BackColor = this.BackColor;
		}

		protected override void Dispose(bool removeinit)
		{
			if (removeinit && m_ContainerRequest != null)
			{
				m_ContainerRequest.Dispose();
			}
			base.Dispose(removeinit);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InvocationInterpreterListener));
			this.m_ComposerRequest = new PictureBox();
			this.visitorRequest = new TextBox();
			this._ConfigurationRequest = new Label();
			this.m_EventRequest = new Button();
			this.consumerRequest = new Button();
			this.printerRequest = new Panel();
			this._AttrRequest = new ProgressBar();
			this.exceptionRequest = new Label();
			this._ParserRequest = new BackgroundWorker();
			this._MerchantRequest = new Button();
			this.m_GetterRequest = new TextBox();
			((System.ComponentModel.ISupportInitialize)this.m_ComposerRequest).BeginInit();
			this.printerRequest.SuspendLayout();
			this.SuspendLayout();
			this.m_ComposerRequest.Location = new System.Drawing.Point(12, 12);
			this.m_ComposerRequest.Name = "pictureBoxIcon";
			this.m_ComposerRequest.Size = new System.Drawing.Size(32, 32);
			this.m_ComposerRequest.TabIndex = 1;
			this.m_ComposerRequest.TabStop = false;
			this.visitorRequest.Location = new System.Drawing.Point(12, 50);
			this.visitorRequest.Multiline = true;
			this.visitorRequest.Name = "textBoxLink";
			this.visitorRequest.ReadOnly = true;
			this.visitorRequest.Size = new System.Drawing.Size(500, 39);
			this.visitorRequest.TabIndex = 2;
			this.visitorRequest.Enter += new System.EventHandler(this.visitorRequest_Enter);
			this._ConfigurationRequest.Location = new System.Drawing.Point(12, 131);
			this._ConfigurationRequest.Name = "labelInfo";
			this._ConfigurationRequest.Size = new System.Drawing.Size(496, 41);
			this._ConfigurationRequest.TabIndex = 4;
			this._ConfigurationRequest.Text = "Share this link  with other people. Anyone with this link will be able to downlo" + "ad the file.";
			this.m_EventRequest.Location = new System.Drawing.Point(12, 96);
			this.m_EventRequest.Name = "buttonCopy";
			this.m_EventRequest.Size = new System.Drawing.Size(158, 23);
			this.m_EventRequest.TabIndex = 4;
			this.m_EventRequest.Text = "Copy to Clipboard";
			this.m_EventRequest.UseVisualStyleBackColor = true;
			this.m_EventRequest.Click += new System.EventHandler(this.ConversionSpecification);
			this.consumerRequest.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.consumerRequest.DialogResult = DialogResult.OK;
			this.consumerRequest.Location = new System.Drawing.Point(433, 179);
			this.consumerRequest.Name = "buttonClose";
			this.consumerRequest.Size = new System.Drawing.Size(75, 23);
			this.consumerRequest.TabIndex = 5;
			this.consumerRequest.Text = "Close";
			this.consumerRequest.UseVisualStyleBackColor = true;
			this.consumerRequest.Click += new System.EventHandler(this.InvokeSpecification);
			this.printerRequest.Controls.Add(this._AttrRequest);
			this.printerRequest.Controls.Add(this.exceptionRequest);
			this.printerRequest.Dock = DockStyle.Fill;
			this.printerRequest.Location = new System.Drawing.Point(0, 0);
			this.printerRequest.Name = "panelWait";
			this.printerRequest.Size = new System.Drawing.Size(520, 214);
			this.printerRequest.TabIndex = 0;
			this._AttrRequest.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this._AttrRequest.Location = new System.Drawing.Point(15, 76);
			this._AttrRequest.Name = "progressBar1";
			this._AttrRequest.Size = new System.Drawing.Size(493, 23);
			this._AttrRequest.Style = ProgressBarStyle.Marquee;
			this._AttrRequest.TabIndex = 0;
			this.exceptionRequest.AutoSize = true;
			this.exceptionRequest.Location = new System.Drawing.Point(12, 12);
			this.exceptionRequest.Name = "labelGenerating";
			this.exceptionRequest.Size = new System.Drawing.Size(109, 13);
			this.exceptionRequest.TabIndex = 0;
			this.exceptionRequest.Text = "Getting public link for ";
			this._ParserRequest.DoWork += new System.ComponentModel.DoWorkEventHandler(this.FillSpecification);
			this._ParserRequest.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.ViewSpecification);
			this._MerchantRequest.Location = new System.Drawing.Point(178, 95);
			this._MerchantRequest.Name = "buttonSendEmail";
			this._MerchantRequest.Size = new System.Drawing.Size(158, 24);
			this._MerchantRequest.TabIndex = 3;
			this._MerchantRequest.Text = "Send by email";
			this._MerchantRequest.UseVisualStyleBackColor = true;
			this._MerchantRequest.Click += new System.EventHandler(this.DeleteSpecification);
			this.m_GetterRequest.BorderStyle = BorderStyle.None;
			this.m_GetterRequest.Location = new System.Drawing.Point(52, 13);
			this.m_GetterRequest.Multiline = true;
			this.m_GetterRequest.Name = "textBoxName";
			this.m_GetterRequest.ReadOnly = true;
			this.m_GetterRequest.Size = new System.Drawing.Size(458, 32);
			this.m_GetterRequest.TabIndex = 6;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(520, 214);
			base.Controls.Add(this.printerRequest);
			base.Controls.Add(this.m_GetterRequest);
			base.Controls.Add(this._MerchantRequest);
			base.Controls.Add(this.consumerRequest);
			base.Controls.Add(this.m_EventRequest);
			base.Controls.Add(this._ConfigurationRequest);
			base.Controls.Add(this.visitorRequest);
			base.Controls.Add(this.m_ComposerRequest);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "FormShareLink";
			base.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Share Link";
			base.Load += new System.EventHandler(this.baseColorForm_Load);
			((System.ComponentModel.ISupportInitialize)this.m_ComposerRequest).EndInit();
			this.printerRequest.ResumeLayout(false);
			this.printerRequest.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
