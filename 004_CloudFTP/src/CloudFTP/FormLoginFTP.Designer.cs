namespace CloudFTP
{
	partial class FormLoginFTP
	{
		private System.ComponentModel.IContainer components = null;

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormLoginFTP));
			this.labelServer = new System.Windows.Forms.Label();
			this.textBoxServer = new System.Windows.Forms.TextBox();
			this.labelPort = new System.Windows.Forms.Label();
			this.textBoxUserName = new System.Windows.Forms.TextBox();
			this.labelUserName = new System.Windows.Forms.Label();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.labelPassword = new System.Windows.Forms.Label();
			this.checkBoxPassive = new System.Windows.Forms.CheckBox();
			this.checkBoxSSL = new System.Windows.Forms.CheckBox();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.numericUpDownPort = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownPort)).BeginInit();
			this.SuspendLayout();
			// 
			// labelServer
			// 
			this.labelServer.Location = new System.Drawing.Point(12, 9);
			this.labelServer.Name = "labelServer";
			this.labelServer.Size = new System.Drawing.Size(61, 17);
			this.labelServer.TabIndex = 0;
			this.labelServer.Text = "Server:";
			// 
			// textBoxServer
			// 
			this.textBoxServer.Location = new System.Drawing.Point(15, 29);
			this.textBoxServer.Name = "textBoxServer";
			this.textBoxServer.Size = new System.Drawing.Size(187, 20);
			this.textBoxServer.TabIndex = 1;
			// 
			// labelPort
			// 
			this.labelPort.AutoSize = true;
			this.labelPort.Location = new System.Drawing.Point(215, 9);
			this.labelPort.Name = "labelPort";
			this.labelPort.Size = new System.Drawing.Size(26, 13);
			this.labelPort.TabIndex = 2;
			this.labelPort.Text = "Port";
			// 
			// textBoxUserName
			// 
			this.textBoxUserName.Location = new System.Drawing.Point(15, 77);
			this.textBoxUserName.Name = "textBoxUserName";
			this.textBoxUserName.Size = new System.Drawing.Size(131, 20);
			this.textBoxUserName.TabIndex = 5;
			// 
			// labelUserName
			// 
			this.labelUserName.Location = new System.Drawing.Point(12, 57);
			this.labelUserName.Name = "labelUserName";
			this.labelUserName.Size = new System.Drawing.Size(134, 17);
			this.labelUserName.TabIndex = 4;
			this.labelUserName.Text = "User:";
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new System.Drawing.Point(160, 77);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.PasswordChar = '*';
			this.textBoxPassword.Size = new System.Drawing.Size(131, 20);
			this.textBoxPassword.TabIndex = 7;
			this.textBoxPassword.UseSystemPasswordChar = true;
			// 
			// labelPassword
			// 
			this.labelPassword.Location = new System.Drawing.Point(157, 57);
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Size = new System.Drawing.Size(134, 17);
			this.labelPassword.TabIndex = 6;
			this.labelPassword.Text = "Password:";
			// 
			// checkBoxPassive
			// 
			this.checkBoxPassive.AutoSize = true;
			this.checkBoxPassive.Checked = true;
			this.checkBoxPassive.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxPassive.Location = new System.Drawing.Point(15, 103);
			this.checkBoxPassive.Name = "checkBoxPassive";
			this.checkBoxPassive.Size = new System.Drawing.Size(92, 17);
			this.checkBoxPassive.TabIndex = 8;
			this.checkBoxPassive.Text = "Passive mode";
			this.checkBoxPassive.UseVisualStyleBackColor = true;
			// 
			// checkBoxSSL
			// 
			this.checkBoxSSL.AutoSize = true;
			this.checkBoxSSL.Location = new System.Drawing.Point(15, 126);
			this.checkBoxSSL.Name = "checkBoxSSL";
			this.checkBoxSSL.Size = new System.Drawing.Size(93, 17);
			this.checkBoxSSL.TabIndex = 9;
			this.checkBoxSSL.Text = "Use SSL";
			this.checkBoxSSL.UseVisualStyleBackColor = true;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(216, 151);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 10;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnOk
			// 
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(135, 151);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 11;
			this.btnOk.Text = "OK";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// numericUpDownPort
			// 
			this.numericUpDownPort.Location = new System.Drawing.Point(218, 28);
			this.numericUpDownPort.Maximum = new decimal(new int[] {
			int.MaxValue,
			0,
			0,
			0});
			this.numericUpDownPort.Name = "numericUpDownPort";
			this.numericUpDownPort.Size = new System.Drawing.Size(73, 20);
			this.numericUpDownPort.TabIndex = 12;
			this.numericUpDownPort.Value = new decimal(new int[] {
			21,
			0,
			0,
			0});
			// 
			// FormLoginFTP
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(303, 186);
			this.Controls.Add(this.numericUpDownPort);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.checkBoxSSL);
			this.Controls.Add(this.checkBoxPassive);
			this.Controls.Add(this.textBoxPassword);
			this.Controls.Add(this.labelPassword);
			this.Controls.Add(this.textBoxUserName);
			this.Controls.Add(this.labelUserName);
			this.Controls.Add(this.labelPort);
			this.Controls.Add(this.textBoxServer);
			this.Controls.Add(this.labelServer);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormLoginFTP";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "FTP Login";
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownPort)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.Label labelServer;
		private System.Windows.Forms.TextBox textBoxServer;
		private System.Windows.Forms.Label labelPort;
		private System.Windows.Forms.TextBox textBoxUserName;
		private System.Windows.Forms.Label labelUserName;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.CheckBox checkBoxPassive;
		private System.Windows.Forms.CheckBox checkBoxSSL;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.NumericUpDown numericUpDownPort;
	}
}
