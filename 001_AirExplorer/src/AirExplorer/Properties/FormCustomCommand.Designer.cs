using System;
using System.Drawing;
using System.Windows.Forms;

namespace AirExplorer.Properties
{
    partial class FormCustomCommand
    {
        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private TextBox textBoxPassword;
        private TextBox textBoxUser;
        private Label labelUser;
        private Label labelNetworkPath;
        private Label labelDriveLetter;
        private TextBox textBoxNetworkPath;
        private Label labelPassword;
        private RadioButton radioButtonSystemCommand;
        private TextBox textBoxCommand;
        private RadioButton radioButtonNetWorkDrive;
        private Button buttonCancel;
        private Button buttonOK;
        private TextBox textBoxDriveLetter;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.textBoxPassword = new TextBox();
            this.textBoxUser = new TextBox();
            this.labelUser = new Label();
            this.labelNetworkPath = new Label();
            this.labelDriveLetter = new Label();
            this.textBoxNetworkPath = new TextBox();
            this.labelPassword = new Label();
            this.textBoxDriveLetter = new TextBox();
            this.radioButtonSystemCommand = new RadioButton();
            this.textBoxCommand = new TextBox();
            this.radioButtonNetWorkDrive = new RadioButton();
            this.buttonCancel = new Button();
            this.buttonOK = new Button();
            this.tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.textBoxPassword, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.textBoxUser, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.labelUser, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.labelNetworkPath, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelDriveLetter, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.textBoxNetworkPath, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelPassword, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.textBoxDriveLetter, 1, 0);
            this.tableLayoutPanel1.Location = new Point(25, 97);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new Size(376, 114);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new Point(83, 81);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new Size(157, 20);
            this.textBoxPassword.TabIndex = 7;
            // 
            // textBoxUser
            // 
            this.textBoxUser.Location = new Point(83, 55);
            this.textBoxUser.Name = "textBoxUser";
            this.textBoxUser.Size = new Size(157, 20);
            this.textBoxUser.TabIndex = 5;
            // 
            // labelUser
            // 
            this.labelUser.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)));
            this.labelUser.AutoSize = true;
            this.labelUser.Location = new Point(3, 52);
            this.labelUser.Name = "labelUser";
            this.labelUser.Size = new Size(32, 26);
            this.labelUser.TabIndex = 4;
            this.labelUser.Text = "User:";
            this.labelUser.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // labelNetworkPath
            // 
            this.labelNetworkPath.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)));
            this.labelNetworkPath.AutoSize = true;
            this.labelNetworkPath.Location = new Point(3, 26);
            this.labelNetworkPath.Name = "labelNetworkPath";
            this.labelNetworkPath.Size = new Size(74, 26);
            this.labelNetworkPath.TabIndex = 2;
            this.labelNetworkPath.Text = "Network path:";
            this.labelNetworkPath.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // labelDriveLetter
            // 
            this.labelDriveLetter.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)));
            this.labelDriveLetter.AutoSize = true;
            this.labelDriveLetter.Location = new Point(3, 0);
            this.labelDriveLetter.Name = "labelDriveLetter";
            this.labelDriveLetter.Size = new Size(65, 26);
            this.labelDriveLetter.TabIndex = 0;
            this.labelDriveLetter.Text = "Drive Letter:";
            this.labelDriveLetter.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // textBoxNetworkPath
            // 
            this.textBoxNetworkPath.Location = new Point(83, 29);
            this.textBoxNetworkPath.Name = "textBoxNetworkPath";
            this.textBoxNetworkPath.Size = new Size(281, 20);
            this.textBoxNetworkPath.TabIndex = 3;
            // 
            // labelPassword
            // 
            this.labelPassword.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)));
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new Point(3, 78);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new Size(56, 26);
            this.labelPassword.TabIndex = 6;
            this.labelPassword.Text = "Password:";
            this.labelPassword.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // textBoxDriveLetter
            // 
            this.textBoxDriveLetter.Location = new Point(83, 3);
            this.textBoxDriveLetter.MaxLength = 1;
            this.textBoxDriveLetter.Name = "textBoxDriveLetter";
            this.textBoxDriveLetter.Size = new Size(29, 20);
            this.textBoxDriveLetter.TabIndex = 1;
            // 
            // radioButtonSystemCommand
            // 
            this.radioButtonSystemCommand.AutoSize = true;
            this.radioButtonSystemCommand.Location = new Point(12, 6);
            this.radioButtonSystemCommand.Name = "radioButtonSystemCommand";
            this.radioButtonSystemCommand.Size = new Size(157, 17);
            this.radioButtonSystemCommand.TabIndex = 0;
            this.radioButtonSystemCommand.TabStop = true;
            this.radioButtonSystemCommand.Text = "Execute a system command";
            this.radioButtonSystemCommand.UseVisualStyleBackColor = true;
            // 
            // textBoxCommand
            // 
            this.textBoxCommand.Location = new Point(25, 30);
            this.textBoxCommand.Name = "textBoxCommand";
            this.textBoxCommand.Size = new Size(364, 20);
            this.textBoxCommand.TabIndex = 1;
            // 
            // radioButtonNetWorkDrive
            // 
            this.radioButtonNetWorkDrive.AutoSize = true;
            this.radioButtonNetWorkDrive.Location = new Point(12, 65);
            this.radioButtonNetWorkDrive.Name = "radioButtonNetWorkDrive";
            this.radioButtonNetWorkDrive.Size = new Size(141, 17);
            this.radioButtonNetWorkDrive.TabIndex = 2;
            this.radioButtonNetWorkDrive.TabStop = true;
            this.radioButtonNetWorkDrive.Text = "Connect a network drive";
            this.radioButtonNetWorkDrive.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(326, 217);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "button1";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
            this.buttonOK.Location = new Point(245, 217);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 3;
            this.buttonOK.Text = "button1";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.ButtonOK_Click);
            // 
            // FormCustomCommand
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(418, 248);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.radioButtonNetWorkDrive);
            this.Controls.Add(this.textBoxCommand);
            this.Controls.Add(this.radioButtonSystemCommand);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormCustomCommand";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Edit custom command";
            this.Load += new EventHandler(this.Form_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
