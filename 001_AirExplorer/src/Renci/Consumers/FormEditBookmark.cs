/*
 * Dialog that shows a bookmark's cloud, account and path as read-only text and lets only its
 * display name be edited. OK writes the new name into the Bookmark passed to the constructor,
 * which GetBookmark returns, and closes with DialogResult.OK. The delete button closes with
 * DialogResult.Cancel and leaves the bookmark unchanged.
 */
using System;
using System.Windows.Forms;
using Bookmarks;
using Localization2;

namespace Renci.Consumers
{
	internal class FormEditBookmark : Form
	{
		private Bookmark _bookmark;

		private System.ComponentModel.IContainer components;

		private Label labelDisplayName;

		private TextBox textBoxDisplayName;

		private Label labelCloud;

		private TextBox textBoxCloud;

		private TextBox textBoxAccount;

		private Label labelAccount;

		private TextBox textBoxPath;

		private Label labelPath;

		private Button buttonDelete;

		private Button buttonOK;

		public Bookmark GetBookmark()
		{
			return _bookmark;
		}

		public FormEditBookmark(Bookmark bookmark)
		{
			InitializeComponent();
			// The same instance is kept rather than a copy, so a name saved on OK is visible to
			// any other holder of this bookmark.
			_bookmark = bookmark;
			textBoxAccount.Text = bookmark.Account;
			textBoxDisplayName.Text = bookmark.DisplayName;
			textBoxPath.Text = bookmark.Path;
			textBoxCloud.Text = bookmark.Provider;
			Text = Localizer.GetInstance().Translate("EDITBOOKMARK");
			labelAccount.Text = Localizer.GetInstance().Translate("ACCOUNT");
			labelCloud.Text = Localizer.GetInstance().Translate("CLOUD");
			labelDisplayName.Text = Localizer.GetInstance().Translate("NAME");
			labelPath.Text = Localizer.GetInstance().Translate("PATH");
			buttonDelete.Text = Localizer.GetInstance().Translate("DELETEBOOKMARK");
			buttonOK.Text = Localizer.GetInstance().Translate("OK");
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			// Only DisplayName is copied back, because every other box is read-only.
			_bookmark.DisplayName = textBoxDisplayName.Text;
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// The colour theme (Renci.Instances.DicUtilsInstance) is not in the build: nothing to apply.
		/// </summary>
		private void ApplyStyle()
		{
		}

		private void FormEditBookmark_Load(object sender, EventArgs e)
		{
			ApplyStyle();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Also registers the Load handler that calls ApplyStyle. The delete button has no click
		/// handler and ends the dialog only through its DialogResult.
		/// </summary>
		private void InitializeComponent()
		{
			labelDisplayName = new System.Windows.Forms.Label();
			textBoxDisplayName = new System.Windows.Forms.TextBox();
			labelCloud = new System.Windows.Forms.Label();
			textBoxCloud = new System.Windows.Forms.TextBox();
			textBoxAccount = new System.Windows.Forms.TextBox();
			labelAccount = new System.Windows.Forms.Label();
			textBoxPath = new System.Windows.Forms.TextBox();
			labelPath = new System.Windows.Forms.Label();
			buttonDelete = new System.Windows.Forms.Button();
			buttonOK = new System.Windows.Forms.Button();
			SuspendLayout();
			labelDisplayName.AutoSize = true;
			labelDisplayName.Location = new System.Drawing.Point(12, 9);
			labelDisplayName.Name = "labelDisplayName";
			labelDisplayName.Size = new System.Drawing.Size(73, 13);
			labelDisplayName.TabIndex = 0;
			labelDisplayName.Text = "Display name:";
			textBoxDisplayName.Location = new System.Drawing.Point(15, 26);
			textBoxDisplayName.Name = "textBoxDisplayName";
			textBoxDisplayName.Size = new System.Drawing.Size(468, 20);
			textBoxDisplayName.TabIndex = 1;
			labelCloud.AutoSize = true;
			labelCloud.Location = new System.Drawing.Point(12, 58);
			labelCloud.Name = "labelCloud";
			labelCloud.Size = new System.Drawing.Size(37, 13);
			labelCloud.TabIndex = 2;
			labelCloud.Text = "Cloud:";
			textBoxCloud.Location = new System.Drawing.Point(15, 74);
			textBoxCloud.Name = "textBoxCloud";
			textBoxCloud.ReadOnly = true;
			textBoxCloud.Size = new System.Drawing.Size(468, 20);
			textBoxCloud.TabIndex = 3;
			textBoxAccount.Location = new System.Drawing.Point(15, 121);
			textBoxAccount.Name = "textBoxAccount";
			textBoxAccount.ReadOnly = true;
			textBoxAccount.Size = new System.Drawing.Size(468, 20);
			textBoxAccount.TabIndex = 5;
			labelAccount.AutoSize = true;
			labelAccount.Location = new System.Drawing.Point(12, 105);
			labelAccount.Name = "labelAccount";
			labelAccount.Size = new System.Drawing.Size(50, 13);
			labelAccount.TabIndex = 4;
			labelAccount.Text = "Account:";
			textBoxPath.Location = new System.Drawing.Point(15, 166);
			textBoxPath.Name = "textBoxPath";
			textBoxPath.ReadOnly = true;
			textBoxPath.Size = new System.Drawing.Size(468, 20);
			textBoxPath.TabIndex = 7;
			labelPath.AutoSize = true;
			labelPath.Location = new System.Drawing.Point(12, 150);
			labelPath.Name = "labelPath";
			labelPath.Size = new System.Drawing.Size(32, 13);
			labelPath.TabIndex = 6;
			labelPath.Text = "Path:";
			buttonDelete.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonDelete.DialogResult = DialogResult.Cancel;
			buttonDelete.Location = new System.Drawing.Point(261, 206);
			buttonDelete.Name = "buttonCancel";
			buttonDelete.Size = new System.Drawing.Size(127, 23);
			buttonDelete.TabIndex = 8;
			buttonDelete.Text = "Delete bookmark";
			buttonDelete.UseVisualStyleBackColor = true;
			buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonOK.Location = new System.Drawing.Point(394, 206);
			buttonOK.Name = "buttonOK";
			buttonOK.Size = new System.Drawing.Size(89, 23);
			buttonOK.TabIndex = 9;
			buttonOK.Text = "OK";
			buttonOK.UseVisualStyleBackColor = true;
			buttonOK.Click += new System.EventHandler(buttonOK_Click);
			AcceptButton = buttonOK;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(495, 241);
			Controls.Add(buttonOK);
			Controls.Add(buttonDelete);
			Controls.Add(textBoxPath);
			Controls.Add(labelPath);
			Controls.Add(textBoxAccount);
			Controls.Add(labelAccount);
			Controls.Add(textBoxCloud);
			Controls.Add(labelCloud);
			Controls.Add(textBoxDisplayName);
			Controls.Add(labelDisplayName);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "FormEditBookmark";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = "Bookmark";
			Load += new System.EventHandler(FormEditBookmark_Load);
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
