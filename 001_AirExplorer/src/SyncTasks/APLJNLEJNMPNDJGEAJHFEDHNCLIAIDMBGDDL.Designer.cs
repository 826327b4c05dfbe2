using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SyncTasks
{
	/// <summary>
	/// Define a dialog form for configurating the comparing and updating.
	/// </summary>
	partial class APLJNLEJNMPNDJGEAJHFEDHNCLIAIDMBGDDL
	{
		#region Private Instance Fields

		private IContainer components;
		private Button buttonCancel;
		private GroupBox groupBox1;
		private ComboBox comboBoxRightNewer;
		private Label labelRightNewer;
		private ComboBox comboBoxLeftNewer;
		private Label labelLeftNewer;
		private ComboBox comboBoxOnlyRight;
		private Label labelOnlyRight;
		private ComboBox comboBoxOnlyLeft;
		private Label labelOnlyLeft;
		private Label labelDescription;
		private RadioButton radioButtonMirror;
		private RadioButton radioButtonMirrorUpdate;
		private RadioButton radioButtonUpdate;
		private RadioButton radioButtonBidirectional;
		private RadioButton radioButtonCustomized;
		private Button buttonOK;
		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Initialize all the components.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(APLJNLEJNMPNDJGEAJHFEDHNCLIAIDMBGDDL));
			buttonCancel = new System.Windows.Forms.Button();
			groupBox1 = new System.Windows.Forms.GroupBox();
			labelDescription = new System.Windows.Forms.Label();
			comboBoxRightNewer = new System.Windows.Forms.ComboBox();
			labelRightNewer = new System.Windows.Forms.Label();
			comboBoxLeftNewer = new System.Windows.Forms.ComboBox();
			labelLeftNewer = new System.Windows.Forms.Label();
			comboBoxOnlyRight = new System.Windows.Forms.ComboBox();
			labelOnlyRight = new System.Windows.Forms.Label();
			comboBoxOnlyLeft = new System.Windows.Forms.ComboBox();
			labelOnlyLeft = new System.Windows.Forms.Label();
			radioButtonMirror = new System.Windows.Forms.RadioButton();
			radioButtonMirrorUpdate = new System.Windows.Forms.RadioButton();
			radioButtonUpdate = new System.Windows.Forms.RadioButton();
			radioButtonBidirectional = new System.Windows.Forms.RadioButton();
			radioButtonCustomized = new System.Windows.Forms.RadioButton();
			buttonOK = new System.Windows.Forms.Button();
			groupBox1.SuspendLayout();
			SuspendLayout();
			// 
			// buttonCancel
			// 
			buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			buttonCancel.Location = new System.Drawing.Point(485, 216);
			buttonCancel.Name = "buttonCancel";
			buttonCancel.Size = new System.Drawing.Size(75, 23);
			buttonCancel.TabIndex = 5;
			buttonCancel.Text = "Cancel";
			buttonCancel.UseVisualStyleBackColor = true;
			buttonCancel.Click += new System.EventHandler(buttonCancel_Click);
			// 
			// groupBox1
			// 
			groupBox1.Controls.Add(labelDescription);
			groupBox1.Controls.Add(comboBoxRightNewer);
			groupBox1.Controls.Add(labelRightNewer);
			groupBox1.Controls.Add(comboBoxLeftNewer);
			groupBox1.Controls.Add(labelLeftNewer);
			groupBox1.Controls.Add(comboBoxOnlyRight);
			groupBox1.Controls.Add(labelOnlyRight);
			groupBox1.Controls.Add(comboBoxOnlyLeft);
			groupBox1.Controls.Add(labelOnlyLeft);
			groupBox1.Location = new System.Drawing.Point(172, 12);
			groupBox1.Name = "groupBox1";
			groupBox1.Size = new System.Drawing.Size(388, 198);
			groupBox1.TabIndex = 6;
			groupBox1.TabStop = false;
			// 
			// labelDescription
			// 
			labelDescription.Location = new System.Drawing.Point(6, 16);
			labelDescription.Name = "labelDescription";
			labelDescription.Size = new System.Drawing.Size(375, 33);
			labelDescription.TabIndex = 8;
			labelDescription.Text = "Description";
			// 
			// comboBoxRightNewer
			// 
			comboBoxRightNewer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBoxRightNewer.FormattingEnabled = true;
			comboBoxRightNewer.Location = new System.Drawing.Point(235, 153);
			comboBoxRightNewer.Name = "comboBoxRightNewer";
			comboBoxRightNewer.Size = new System.Drawing.Size(146, 21);
			comboBoxRightNewer.TabIndex = 7;
			// 
			// labelRightNewer
			// 
			labelRightNewer.Location = new System.Drawing.Point(6, 156);
			labelRightNewer.Name = "labelRightNewer";
			labelRightNewer.Size = new System.Drawing.Size(223, 13);
			labelRightNewer.TabIndex = 6;
			labelRightNewer.Text = "The right side file is newer";
			labelRightNewer.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// comboBoxLeftNewer
			// 
			comboBoxLeftNewer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBoxLeftNewer.FormattingEnabled = true;
			comboBoxLeftNewer.Location = new System.Drawing.Point(235, 122);
			comboBoxLeftNewer.Name = "comboBoxLeftNewer";
			comboBoxLeftNewer.Size = new System.Drawing.Size(146, 21);
			comboBoxLeftNewer.TabIndex = 5;
			// 
			// labelLeftNewer
			// 
			labelLeftNewer.Location = new System.Drawing.Point(6, 125);
			labelLeftNewer.Name = "labelLeftNewer";
			labelLeftNewer.Size = new System.Drawing.Size(223, 13);
			labelLeftNewer.TabIndex = 4;
			labelLeftNewer.Text = "The left side file is newer";
			labelLeftNewer.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// comboBoxOnlyRight
			// 
			comboBoxOnlyRight.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBoxOnlyRight.FormattingEnabled = true;
			comboBoxOnlyRight.Location = new System.Drawing.Point(235, 88);
			comboBoxOnlyRight.Name = "comboBoxOnlyRight";
			comboBoxOnlyRight.Size = new System.Drawing.Size(146, 21);
			comboBoxOnlyRight.TabIndex = 3;
			// 
			// labelOnlyRight
			// 
			labelOnlyRight.Location = new System.Drawing.Point(6, 91);
			labelOnlyRight.Name = "labelOnlyRight";
			labelOnlyRight.Size = new System.Drawing.Size(223, 13);
			labelOnlyRight.TabIndex = 2;
			labelOnlyRight.Text = "The element only exists on the right side:";
			labelOnlyRight.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// comboBoxOnlyLeft
			// 
			comboBoxOnlyLeft.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBoxOnlyLeft.FormattingEnabled = true;
			comboBoxOnlyLeft.Location = new System.Drawing.Point(235, 54);
			comboBoxOnlyLeft.Name = "comboBoxOnlyLeft";
			comboBoxOnlyLeft.Size = new System.Drawing.Size(146, 21);
			comboBoxOnlyLeft.TabIndex = 1;
			// 
			// labelOnlyLeft
			// 
			labelOnlyLeft.Location = new System.Drawing.Point(6, 57);
			labelOnlyLeft.Name = "labelOnlyLeft";
			labelOnlyLeft.Size = new System.Drawing.Size(223, 13);
			labelOnlyLeft.TabIndex = 0;
			labelOnlyLeft.Text = "The element only exists on the left side:";
			labelOnlyLeft.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// radioButtonMirror
			// 
			radioButtonMirror.Appearance = System.Windows.Forms.Appearance.Button;
			radioButtonMirror.Location = new System.Drawing.Point(12, 12);
			radioButtonMirror.Name = "radioButtonMirror";
			radioButtonMirror.Size = new System.Drawing.Size(154, 30);
			radioButtonMirror.TabIndex = 8;
			radioButtonMirror.TabStop = true;
			radioButtonMirror.Tag = "0";
			radioButtonMirror.Text = "Mirror";
			radioButtonMirror.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			radioButtonMirror.UseVisualStyleBackColor = true;
			radioButtonMirror.Click += new System.EventHandler(radioButtonMode_Click);
			// 
			// radioButtonMirrorUpdate
			// 
			radioButtonMirrorUpdate.Appearance = System.Windows.Forms.Appearance.Button;
			radioButtonMirrorUpdate.Location = new System.Drawing.Point(12, 48);
			radioButtonMirrorUpdate.Name = "radioButtonMirrorUpdate";
			radioButtonMirrorUpdate.Size = new System.Drawing.Size(154, 30);
			radioButtonMirrorUpdate.TabIndex = 9;
			radioButtonMirrorUpdate.TabStop = true;
			radioButtonMirrorUpdate.Tag = "1";
			radioButtonMirrorUpdate.Text = "Mirror update";
			radioButtonMirrorUpdate.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			radioButtonMirrorUpdate.UseVisualStyleBackColor = true;
			radioButtonMirrorUpdate.Click += new System.EventHandler(radioButtonMode_Click);
			// 
			// radioButtonUpdate
			// 
			radioButtonUpdate.Appearance = System.Windows.Forms.Appearance.Button;
			radioButtonUpdate.Location = new System.Drawing.Point(12, 84);
			radioButtonUpdate.Name = "radioButtonUpdate";
			radioButtonUpdate.Size = new System.Drawing.Size(154, 30);
			radioButtonUpdate.TabIndex = 10;
			radioButtonUpdate.TabStop = true;
			radioButtonUpdate.Tag = "2";
			radioButtonUpdate.Text = "Update";
			radioButtonUpdate.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			radioButtonUpdate.UseVisualStyleBackColor = true;
			radioButtonUpdate.Click += new System.EventHandler(radioButtonMode_Click);
			// 
			// radioButtonBidirectional
			// 
			radioButtonBidirectional.Appearance = System.Windows.Forms.Appearance.Button;
			radioButtonBidirectional.Location = new System.Drawing.Point(12, 120);
			radioButtonBidirectional.Name = "radioButtonBidirectional";
			radioButtonBidirectional.Size = new System.Drawing.Size(154, 30);
			radioButtonBidirectional.TabIndex = 11;
			radioButtonBidirectional.TabStop = true;
			radioButtonBidirectional.Tag = "3";
			radioButtonBidirectional.Text = "Bidirectional";
			radioButtonBidirectional.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			radioButtonBidirectional.UseVisualStyleBackColor = true;
			radioButtonBidirectional.Click += new System.EventHandler(radioButtonMode_Click);
			// 
			// radioButtonCustomized
			// 
			radioButtonCustomized.Appearance = System.Windows.Forms.Appearance.Button;
			radioButtonCustomized.Location = new System.Drawing.Point(12, 156);
			radioButtonCustomized.Name = "radioButtonCustomized";
			radioButtonCustomized.Size = new System.Drawing.Size(154, 30);
			radioButtonCustomized.TabIndex = 12;
			radioButtonCustomized.TabStop = true;
			radioButtonCustomized.Tag = "4";
			radioButtonCustomized.Text = "Customized";
			radioButtonCustomized.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			radioButtonCustomized.UseVisualStyleBackColor = true;
			radioButtonCustomized.Click += new System.EventHandler(radioButtonMode_Click);
			// 
			// buttonOK
			// 
			buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			buttonOK.Location = new System.Drawing.Point(407, 216);
			buttonOK.Name = "buttonOK";
			buttonOK.Size = new System.Drawing.Size(75, 23);
			buttonOK.TabIndex = 13;
			buttonOK.Text = "OK";
			buttonOK.UseVisualStyleBackColor = true;
			buttonOK.Click += new System.EventHandler(buttonOK_Click);
			// 
			// FormSyncConfig
			// 
			AcceptButton = buttonOK;
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			CancelButton = buttonCancel;
			ClientSize = new System.Drawing.Size(572, 251);
			Controls.Add(buttonOK);
			Controls.Add(radioButtonCustomized);
			Controls.Add(radioButtonBidirectional);
			Controls.Add(radioButtonUpdate);
			Controls.Add(radioButtonMirrorUpdate);
			Controls.Add(radioButtonMirror);
			Controls.Add(groupBox1);
			Controls.Add(buttonCancel);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "FormSyncConfig";
			ShowInTaskbar = false;
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = "Configurate";
			groupBox1.ResumeLayout(false);
			ResumeLayout(false);
		}

		#endregion
	}
}
