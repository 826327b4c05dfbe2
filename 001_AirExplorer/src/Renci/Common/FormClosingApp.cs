/*
 * Asks the user to confirm closing while transfers are pending, with a checkbox to save the task
 * list. Each button's DialogResult sets the value ShowDialog returns, Yes or No. Only the Yes
 * click copies the checkbox into the value GetSaveTasks returns.
 */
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
		/// <summary>
		/// Stays false unless Yes was clicked, so choosing No or closing the window reports that no
		/// saving was asked for.
		/// </summary>
		private bool saveTasks;

		private System.ComponentModel.IContainer components;

		private Button buttonNo;

		private Button buttonYes;

		private Label label1;

		private PictureBox pictureBox1;

		private CheckBox checkBoxSaveTasks;

		public bool GetSaveTasks()
		{
			return saveTasks;
		}

		private void SetSaveTasks(bool value)
		{
			saveTasks = value;
		}

		public FormClosingApp()
		{
			InitializeComponent();
			pictureBox1.Image = System.Drawing.SystemIcons.Question.ToBitmap();
			Text = AppInfo.GetProductName();
			buttonNo.Text = Localizer.GetInstance().Translate("NO");
			buttonYes.Text = Localizer.GetInstance().Translate("YES");
			checkBoxSaveTasks.Text = Localizer.GetInstance().Translate("SAVETASKS");
			label1.Text = Localizer.GetInstance().Translate("PENDINGTRANSFERS") + ". " + Localizer.GetInstance().Translate("CLOSESURE");
		}

		private void buttonYes_Click(object sender, EventArgs e)
		{
			SetSaveTasks(checkBoxSaveTasks.Checked);
			Close();
		}

		private void buttonNo_Click(object sender, EventArgs e)
		{
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(FormClosingApp));
			buttonNo = new Button();
			buttonYes = new Button();
			label1 = new Label();
			pictureBox1 = new PictureBox();
			checkBoxSaveTasks = new CheckBox();
			((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
			SuspendLayout();
			buttonNo.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonNo.DialogResult = System.Windows.Forms.DialogResult.No;
			buttonNo.Location = new System.Drawing.Point(325, 111);
			buttonNo.Name = "buttonNo";
			buttonNo.Size = new System.Drawing.Size(93, 23);
			buttonNo.TabIndex = 3;
			buttonNo.Text = "No";
			buttonNo.UseVisualStyleBackColor = true;
			buttonNo.Click += buttonNo_Click;
			buttonYes.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
			buttonYes.Location = new System.Drawing.Point(226, 111);
			buttonYes.Name = "buttonYes";
			buttonYes.Size = new System.Drawing.Size(93, 23);
			buttonYes.TabIndex = 2;
			buttonYes.Text = "Yes";
			buttonYes.UseVisualStyleBackColor = true;
			buttonYes.Click += buttonYes_Click;
			label1.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			label1.Location = new System.Drawing.Point(50, 11);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(368, 32);
			label1.TabIndex = 0;
			label1.Text = "There are pending transfers. Are you sure you want to close the software?";
			label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			pictureBox1.Location = new System.Drawing.Point(12, 12);
			pictureBox1.Name = "pictureBox1";
			pictureBox1.Size = new System.Drawing.Size(32, 32);
			pictureBox1.TabIndex = 3;
			pictureBox1.TabStop = false;
			checkBoxSaveTasks.AutoSize = true;
			checkBoxSaveTasks.Location = new System.Drawing.Point(12, 64);
			checkBoxSaveTasks.Name = "checkBoxSaveTasks";
			checkBoxSaveTasks.Size = new System.Drawing.Size(323, 17);
			checkBoxSaveTasks.TabIndex = 1;
			checkBoxSaveTasks.Text = "Save the tasks list to continue the transfers on the next start up";
			checkBoxSaveTasks.UseVisualStyleBackColor = true;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(430, 146);
			base.Controls.Add(checkBoxSaveTasks);
			base.Controls.Add(pictureBox1);
			base.Controls.Add(label1);
			base.Controls.Add(buttonYes);
			base.Controls.Add(buttonNo);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			base.Icon = (System.Drawing.Icon)componentResourceManager.GetObject("$this.Icon");
			MaximizeBox = false;
			MinimizeBox = false;
			base.Name = "FormClosingApp";
			base.ShowInTaskbar = false;
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			Text = "FormClosingApp";
			((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
    }
}
