using System;
using System.Drawing;
using System.Windows.Forms;

namespace AirExplorer.Roles
{
	public class ComparatorParameter : Form
	{
		private bool zipDownload;
		private System.ComponentModel.IContainer _StubParameter;
		private Button m_FilterParameter;
		private Button exporterParameter;
		private TableLayoutPanel _ValParameter;
		private Label pageParameter;
		private RadioButton creatorParameter;
		private RadioButton _CustomerParameter;

		public bool SortComposer()
		{
			return zipDownload;
		}

		private void GetComposer(bool value)
		{
			zipDownload = value;
		}

		public ComparatorParameter(bool opts)
		{
			InitializeComponent();
			
			m_FilterParameter.Text = AirExplorer.Listeners.AuthenticationInterpreterListener.CheckSetter("OK");
			exporterParameter.Text = AirExplorer.Listeners.AuthenticationInterpreterListener.CheckSetter("CANCEL");
			Text = "DocuSign - " + AirExplorer.Listeners.AuthenticationInterpreterListener.CheckSetter("PARAMETERS");
			
			GetComposer(opts);
			
			// Exactly one of the two radio buttons is checked on open, matching the stored
			// setting.
			this.creatorParameter.Checked = SortComposer();
			this._CustomerParameter.Checked = !SortComposer();
		}
		
		/// <summary>
		/// Runs on OK before the dialog closes; cancelling keeps the value given to the
		/// constructor.
		/// </summary>
		void DeleteComposer(object task, EventArgs caller)
		{
			GetComposer(creatorParameter.Checked);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _StubParameter != null)
			{
				_StubParameter.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.m_FilterParameter = new Button();
			this.exporterParameter = new Button();
			this._ValParameter = new TableLayoutPanel();
			this.pageParameter = new Label();
			this.creatorParameter = new RadioButton();
			this._CustomerParameter = new RadioButton();
			this._ValParameter.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.m_FilterParameter.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.m_FilterParameter.DialogResult = DialogResult.OK;
			this.m_FilterParameter.Location = new Point(125, 119);
			this.m_FilterParameter.Name = "buttonOK";
			this.m_FilterParameter.Size = new Size(75, 23);
			this.m_FilterParameter.TabIndex = 18;
			this.m_FilterParameter.Text = "OK";
			this.m_FilterParameter.UseVisualStyleBackColor = true;
			this.m_FilterParameter.Click += new EventHandler(this.DeleteComposer);
			// 
			// buttonCancel
			// 
			this.exporterParameter.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.exporterParameter.DialogResult = DialogResult.Cancel;
			this.exporterParameter.Location = new Point(206, 119);
			this.exporterParameter.Name = "buttonCancel";
			this.exporterParameter.Size = new Size(75, 23);
			this.exporterParameter.TabIndex = 17;
			this.exporterParameter.Text = "Cancel";
			this.exporterParameter.UseVisualStyleBackColor = true;
			// 
			// tableLayoutPanel1
			// 
			this._ValParameter.ColumnCount = 1;
			this._ValParameter.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this._ValParameter.Controls.Add(this.pageParameter, 0, 0);
			this._ValParameter.Controls.Add(this.creatorParameter, 0, 2);
			this._ValParameter.Controls.Add(this._CustomerParameter, 0, 4);
			this._ValParameter.Location = new Point(13, 13);
			this._ValParameter.Name = "tableLayoutPanel1";
			this._ValParameter.RowCount = 6;
			this._ValParameter.RowStyles.Add(new RowStyle());
			this._ValParameter.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
			this._ValParameter.RowStyles.Add(new RowStyle());
			this._ValParameter.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
			this._ValParameter.RowStyles.Add(new RowStyle());
			this._ValParameter.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
			this._ValParameter.Size = new Size(268, 94);
			this._ValParameter.TabIndex = 19;
			// 
			// label1
			// 
			this.pageParameter.AutoSize = true;
			this.pageParameter.Location = new Point(3, 0);
			this.pageParameter.Name = "label1";
			this.pageParameter.Size = new Size(125, 13);
			this.pageParameter.TabIndex = 0;
			this.pageParameter.Text = "Download Envelopes as:";
			// 
			// radioButtonZip
			// 
			this.creatorParameter.AutoSize = true;
			this.creatorParameter.Location = new Point(3, 26);
			this.creatorParameter.Name = "radioButtonZip";
			this.creatorParameter.Size = new Size(61, 17);
			this.creatorParameter.TabIndex = 1;
			this.creatorParameter.TabStop = true;
			this.creatorParameter.Text = "Zip files";
			this.creatorParameter.UseVisualStyleBackColor = true;
			// 
			// radioButtonPDF
			// 
			this._CustomerParameter.AutoSize = true;
			this._CustomerParameter.Location = new Point(3, 59);
			this._CustomerParameter.Name = "radioButtonPDF";
			this._CustomerParameter.Size = new Size(177, 17);
			this._CustomerParameter.TabIndex = 2;
			this._CustomerParameter.TabStop = true;
			this._CustomerParameter.Text = "Single combined PDF document";
			this._CustomerParameter.UseVisualStyleBackColor = true;
			// 
			// FormConfigDocusign
			// 
			this.AcceptButton = this.m_FilterParameter;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(293, 154);
			this.Controls.Add(this._ValParameter);
			this.Controls.Add(this.m_FilterParameter);
			this.Controls.Add(this.exporterParameter);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormConfigDocusign";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "DocuSign configuration";
			this._ValParameter.ResumeLayout(false);
			this._ValParameter.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
