/*
 * Modal dialog that asks whether to export all accounts or only the accounts passed to the
 * constructor, which it lists as read-only text. The caller shows the form and, after an OK
 * result, reads GetExportAll, which buttonOK_Click sets from the "all" radio button just before
 * closing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CloudClient.Model;
using Localization2;

namespace Renci.Common
{
	public class FormExportSelection : Form
	{
		/// <summary>
		/// Stays false until OK is clicked, so a cancelled dialog reports false even though "export
		/// all" is checked by default.
		/// </summary>
		private bool _exportAll;

		private System.ComponentModel.IContainer components;

		private Button buttonOK;

		private Button buttonCancel;

		private TableLayoutPanel tableLayoutPanel1;

		private RadioButton radioButtonExportSelected;

		private RadioButton radioButtonExportAll;

		private TextBox textBoxSelected;

		public bool GetExportAll()
		{
			return _exportAll;
		}

		private void SetExportAll(bool value)
		{
			_exportAll = value;
		}

		public FormExportSelection(List<Account> accounts)
		{
			InitializeComponent();
			radioButtonExportAll.Text = Localizer.GetInstance().Translate("EXPORTALL");
			radioButtonExportSelected.Text = Localizer.GetInstance().Translate("EXPORTSELECTED");
			buttonCancel.Text = Localizer.GetInstance().Translate("CANCEL");
			buttonOK.Text = Localizer.GetInstance().Translate("OK");
			Text = Localizer.GetInstance().Translate("EXPORT");
			// Disabled to match the default "export all" choice set in InitializeComponent;
			// radioButtonExportAll_CheckedChanged enables it when the other option is picked.
			textBoxSelected.Enabled = false;
			// Each account adds one line of the form "DisplayName - Provider"; an empty list
			// leaves the box empty.
			foreach (Account account in accounts)
			{
				textBoxSelected.Text = textBoxSelected.Text + account.DisplayName + " - " + account.Provider + Environment.NewLine;
			}
			Load += new System.EventHandler(FormExportSelection_Load);
		}

		private void FormExportSelection_Load(object sender, EventArgs e)
		{
			ApplyStyle();
		}

		private void ApplyStyle()
		{
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			SetExportAll(radioButtonExportAll.Checked);
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Runs when the "all" button is checked or unchecked, so the box stays enabled only while
		/// "export selected" is chosen.
		/// </summary>
		private void radioButtonExportAll_CheckedChanged(object sender, EventArgs e)
		{
			textBoxSelected.Enabled = radioButtonExportSelected.Checked;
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
			buttonOK = new System.Windows.Forms.Button();
			buttonCancel = new System.Windows.Forms.Button();
			tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			radioButtonExportAll = new System.Windows.Forms.RadioButton();
			radioButtonExportSelected = new System.Windows.Forms.RadioButton();
			textBoxSelected = new System.Windows.Forms.TextBox();
			tableLayoutPanel1.SuspendLayout();
			SuspendLayout();
			buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonOK.Location = new System.Drawing.Point(162, 151);
			buttonOK.Name = "buttonOK";
			buttonOK.Size = new System.Drawing.Size(75, 23);
			buttonOK.TabIndex = 13;
			buttonOK.Text = "OK";
			buttonOK.UseVisualStyleBackColor = true;
			buttonOK.Click += new System.EventHandler(buttonOK_Click);
			buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			buttonCancel.Location = new System.Drawing.Point(243, 151);
			buttonCancel.Name = "buttonCancel";
			buttonCancel.Size = new System.Drawing.Size(75, 23);
			buttonCancel.TabIndex = 14;
			buttonCancel.Text = "Cancel";
			buttonCancel.UseVisualStyleBackColor = true;
			tableLayoutPanel1.ColumnCount = 1;
			tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(SizeType.Percent, 100f));
			tableLayoutPanel1.Controls.Add(radioButtonExportSelected, 0, 1);
			tableLayoutPanel1.Controls.Add(radioButtonExportAll, 0, 0);
			tableLayoutPanel1.Controls.Add(textBoxSelected, 0, 2);
			tableLayoutPanel1.Location = new System.Drawing.Point(12, 12);
			tableLayoutPanel1.Name = "tableLayoutPanel1";
			tableLayoutPanel1.RowCount = 3;
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(SizeType.Percent, 100f));
			tableLayoutPanel1.Size = new System.Drawing.Size(307, 123);
			tableLayoutPanel1.TabIndex = 15;
			radioButtonExportAll.AutoSize = true;
			radioButtonExportAll.Checked = true;
			radioButtonExportAll.Location = new System.Drawing.Point(3, 3);
			radioButtonExportAll.Name = "radioButtonExportAll";
			radioButtonExportAll.Size = new System.Drawing.Size(133, 17);
			radioButtonExportAll.TabIndex = 0;
			radioButtonExportAll.TabStop = true;
			radioButtonExportAll.Text = "Export all the accounts";
			radioButtonExportAll.UseVisualStyleBackColor = true;
			radioButtonExportAll.CheckedChanged += new System.EventHandler(radioButtonExportAll_CheckedChanged);
			radioButtonExportSelected.AutoSize = true;
			radioButtonExportSelected.Location = new System.Drawing.Point(3, 26);
			radioButtonExportSelected.Name = "radioButtonExportSelected";
			radioButtonExportSelected.Size = new System.Drawing.Size(163, 17);
			radioButtonExportSelected.TabIndex = 1;
			radioButtonExportSelected.Text = "Export the selected accounts";
			radioButtonExportSelected.UseVisualStyleBackColor = true;
			textBoxSelected.Location = new System.Drawing.Point(20, 49);
			textBoxSelected.Margin = new System.Windows.Forms.Padding(20, 3, 3, 3);
			textBoxSelected.Multiline = true;
			textBoxSelected.Name = "textBox1";
			textBoxSelected.ReadOnly = true;
			textBoxSelected.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			textBoxSelected.Size = new System.Drawing.Size(284, 71);
			textBoxSelected.TabIndex = 2;
			AcceptButton = buttonOK;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			CancelButton = buttonCancel;
			ClientSize = new System.Drawing.Size(330, 186);
			Controls.Add(tableLayoutPanel1);
			Controls.Add(buttonOK);
			Controls.Add(buttonCancel);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			Margin = new System.Windows.Forms.Padding(2);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "FormExportSelection";
			ShowInTaskbar = false;
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = "Export Accounts";
			tableLayoutPanel1.ResumeLayout(false);
			tableLayoutPanel1.PerformLayout();
			ResumeLayout(false);
		}
	}
}
