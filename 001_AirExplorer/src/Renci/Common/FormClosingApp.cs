using System;
using System.Windows.Forms;
using AppConfiguration;
using Localization2;

namespace Renci.Common
{
	/// <summary>
	///   Summary description for FormClosingApp.
	/// </summary>
	internal class FormClosingApp : Form
	{
		private bool tokenizerRequest;

		private System.ComponentModel.IContainer advisorRequest;

		private Button identifierRequest;

		private Button objectRequest;

		private Label _ParamsRequest;

		private PictureBox refRequest;

		private CheckBox methodRequest;

		/// <summary>
		/// True only if Yes was pressed while the save-tasks box was checked. It stays false after
		/// No, and after closing by the window's own close box.
		/// </summary>
		public bool UpdateSpecification()
		{
			return tokenizerRequest;
		}

		private void PatchSpecification(bool createvalue)
		{
			tokenizerRequest = createvalue;
		}

		/// <summary>
		/// Controls must be created first, because the lines below set their icon and texts.
		/// </summary>
		public FormClosingApp()
		{
			SearchSpecification();
			refRequest.Image = System.Drawing.SystemIcons.Question.ToBitmap();
			Text = AppInfo.GetProductName();
			identifierRequest.Text = Localizer.GetInstance().Translate("NO");
			objectRequest.Text = Localizer.GetInstance().Translate("YES");
			methodRequest.Text = Localizer.GetInstance().Translate("SAVETASKS");
			// The message joins two localized parts with ". " between them.
			_ParamsRequest.Text = Localizer.GetInstance().Translate("PENDINGTRANSFERS") + ". " + Localizer.GetInstance().Translate("CLOSESURE");
		}

		/// <summary>
		/// Yes stores the checkbox state before closing. The dialog result itself comes from the
		/// button's DialogResult property.
		/// </summary>
		private void CloneSpecification(object reference, EventArgs visitor)
		{
			PatchSpecification(methodRequest.Checked);
			Close();
		}

		/// <summary>
		/// No closes without touching the flag, so it keeps its previous value, false by default.
		/// </summary>
		private void InsertSpecification(object task, EventArgs connection)
		{
			Close();
		}

		protected override void Dispose(bool removev)
		{
			if (removev && advisorRequest != null)
			{
				advisorRequest.Dispose();
			}
			base.Dispose(removev);
		}

		private void SearchSpecification()
		{
			System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(FormClosingApp));
			identifierRequest = new Button();
			objectRequest = new Button();
			_ParamsRequest = new Label();
			refRequest = new PictureBox();
			methodRequest = new CheckBox();
			((System.ComponentModel.ISupportInitialize)refRequest).BeginInit();
			SuspendLayout();
			identifierRequest.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			// Setting DialogResult on the buttons lets ShowDialog return Yes or No to the caller.
			identifierRequest.DialogResult = System.Windows.Forms.DialogResult.No;
			identifierRequest.Location = new System.Drawing.Point(325, 111);
			identifierRequest.Name = "buttonNo";
			identifierRequest.Size = new System.Drawing.Size(93, 23);
			identifierRequest.TabIndex = 3;
			identifierRequest.Text = "No";
			identifierRequest.UseVisualStyleBackColor = true;
			identifierRequest.Click += InsertSpecification;
			objectRequest.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			objectRequest.DialogResult = System.Windows.Forms.DialogResult.Yes;
			objectRequest.Location = new System.Drawing.Point(226, 111);
			objectRequest.Name = "buttonYes";
			objectRequest.Size = new System.Drawing.Size(93, 23);
			objectRequest.TabIndex = 2;
			objectRequest.Text = "Yes";
			objectRequest.UseVisualStyleBackColor = true;
			objectRequest.Click += CloneSpecification;
			_ParamsRequest.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			_ParamsRequest.Location = new System.Drawing.Point(50, 11);
			_ParamsRequest.Name = "label1";
			_ParamsRequest.Size = new System.Drawing.Size(368, 32);
			_ParamsRequest.TabIndex = 0;
			_ParamsRequest.Text = "There are pending transfers. Are you sure you want to close the software?";
			_ParamsRequest.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			refRequest.Location = new System.Drawing.Point(12, 12);
			refRequest.Name = "pictureBox1";
			refRequest.Size = new System.Drawing.Size(32, 32);
			refRequest.TabIndex = 3;
			refRequest.TabStop = false;
			methodRequest.AutoSize = true;
			methodRequest.Location = new System.Drawing.Point(12, 64);
			methodRequest.Name = "checkBoxSaveTasks";
			methodRequest.Size = new System.Drawing.Size(323, 17);
			methodRequest.TabIndex = 1;
			methodRequest.Text = "Save the tasks list to continue the transfers on the next start up";
			methodRequest.UseVisualStyleBackColor = true;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(430, 146);
			base.Controls.Add(methodRequest);
			base.Controls.Add(refRequest);
			base.Controls.Add(_ParamsRequest);
			base.Controls.Add(objectRequest);
			base.Controls.Add(identifierRequest);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			base.Icon = (System.Drawing.Icon)componentResourceManager.GetObject("$this.Icon");
			MaximizeBox = false;
			MinimizeBox = false;
			base.Name = "FormClosingApp";
			base.ShowInTaskbar = false;
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			Text = "FormClosingApp";
			((System.ComponentModel.ISupportInitialize)refRequest).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
    }
}
