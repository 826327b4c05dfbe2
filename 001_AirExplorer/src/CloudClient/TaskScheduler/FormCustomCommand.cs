/*
 * Edits the command run before a scheduled task, either as free text or as a network-drive mapping
 * built from a drive letter, path, user and password. The constructor normalizes the incoming
 * string, and ShowCommand parses it to choose the mode and fill the fields. buttonOk_Click
 * rebuilds the string from the fields and stores it in Command. Quotes are doubled outside the
 * form and single inside it, so the value read from Command after OK uses the same doubled form as
 * the one passed in.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Localization2;

namespace CloudClient.TaskScheduler
{
    public class FormCustomCommand : Form
    {
        private System.ComponentModel.IContainer components = null;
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

        /// <summary>
        /// Holds single quotes while the form is open and doubled quotes once OK has been accepted.
        /// </summary>
        public string Command { get; private set; }

        public FormCustomCommand(string command)
        {
            InitializeComponent();

            Text = StringResources.GetInstance().GetString("RUNCOMMANDBEFORETASK");

            radioButtonNetWorkDrive.Text = StringResources.GetInstance().GetString("CONNECTNETWORKDRIVE");
            radioButtonSystemCommand.Text = StringResources.GetInstance().GetString("EXECUTESYSCOMMAND");

            labelDriveLetter.Text = StringResources.GetInstance().GetString("DRIVELETTER") + ":";
            labelNetworkPath.Text = StringResources.GetInstance().GetString("NETWORKPATH") + ":";
            labelUser.Text = StringResources.GetInstance().GetString("USER") + ":";
            labelPassword.Text = StringResources.GetInstance().GetString("PASSWORD") + ":";

            buttonOK.Text = StringResources.GetInstance().GetString("OK");
            buttonCancel.Text = StringResources.GetInstance().GetString("CANCEL");

            // A null command becomes empty text, which ShowCommand treats as a system command.
            if (command == null)
                command = "";
            // Reading Handle makes the native edit control exist, so the message carrying the
            // sample path can reach it.
            SendMessage(textBoxNetworkPath.Handle, 0x1501, 1, @"\\SERVER\Folder"); 

            Command = command.Replace("\"\"", "\"");
            ShowCommand();
        }

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern int SendMessage(System.IntPtr hWnd, int Msg, int wParam, [MarshalAs(UnmanagedType.LPWStr)] string lParam);

        private void ShowCommand()
        {
            List<string> list = Command.SplitCommandLine().ToList();
            // Only "net use" followed by at least a drive and a path counts as a drive mapping;
            // anything shorter or different stays a free-form system command.
            if (list.Count >= 4 && list[0] == "net" && list[1] == "use")
            {
                radioButtonSystemCommand.Checked = false;
                radioButtonNetWorkDrive.Checked = true;

                // Keeps just the letter of a token like "Z:".
                textBoxDriveLetter.Text = list[2].Substring(0, 1);
                textBoxNetworkPath.Text = list[3];
                if (list.Count >= 5)
                {
                    // Strips the "/user:" prefix, so "/user:admin" shows as "admin".
                    textBoxUser.Text = list[4].Replace("/user:", "");
                    if (list.Count >= 6)
                    {
                        textBoxPassword.Text = list[5];
                    }
                }
            }
            else
            {
                radioButtonSystemCommand.Checked = true;
                radioButtonNetWorkDrive.Checked = false;

                textBoxCommand.Text = Command;
            }
        }

        private void buttonOk_Click(object sender, System.EventArgs e)
        {
            if (radioButtonSystemCommand.Checked)
            {
                Command = textBoxCommand.Text;
            }
            else
            {
                // An empty letter or path keeps the dialog open: DialogResult is reset and the
                // handler returns.
                if (textBoxDriveLetter.Text.Length == 1 && textBoxNetworkPath.Text.Length > 0)
                {
                    // Drive "Z", path "\\SRV\Share" and user "admin" give net use Z: "\\SRV\Share"
                    // "/user:admin"; a password is added only when a user is given.
                    Command = "net use " + textBoxDriveLetter.Text + ": \"" + textBoxNetworkPath.Text + "\"";
                    if (textBoxUser.Text.Trim().Length > 0)
                    {
                        Command += " \"/user:" + textBoxUser.Text.Trim() + "\"";
                        if (textBoxPassword.Text.Trim().Length > 0)
                        {
                            Command += " \"" + textBoxPassword.Text.Trim() + "\"";
                        }
                    }
                } 
                else
                {
                    DialogResult = DialogResult.None;
                    return;
                }
            }
            // Doubles every quote, so the example above becomes net use Z: ""\\SRV\Share""
            // ""/user:admin"", the form the constructor undoes.
            Command = Command.Replace("\"", "\"\"");
            DialogResult = DialogResult.OK;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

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
            this.radioButtonSystemCommand = new RadioButton();
            this.textBoxCommand = new TextBox();
            this.radioButtonNetWorkDrive = new RadioButton();
            this.buttonCancel = new Button();
            this.buttonOK = new Button();
            this.textBoxDriveLetter = new TextBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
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
            this.tableLayoutPanel1.Location = new System.Drawing.Point(25, 97);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(376, 114);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(83, 81);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(157, 20);
            this.textBoxPassword.TabIndex = 7;
            // 
            // textBoxUser
            // 
            this.textBoxUser.Location = new System.Drawing.Point(83, 55);
            this.textBoxUser.Name = "textBoxUser";
            this.textBoxUser.Size = new System.Drawing.Size(157, 20);
            this.textBoxUser.TabIndex = 5;
            // 
            // labelUser
            // 
            this.labelUser.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.labelUser.AutoSize = true;
            this.labelUser.Location = new System.Drawing.Point(3, 52);
            this.labelUser.Name = "labelUser";
            this.labelUser.Size = new System.Drawing.Size(32, 26);
            this.labelUser.TabIndex = 4;
            this.labelUser.Text = "User:";
            this.labelUser.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelNetworkPath
            // 
            this.labelNetworkPath.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.labelNetworkPath.AutoSize = true;
            this.labelNetworkPath.Location = new System.Drawing.Point(3, 26);
            this.labelNetworkPath.Name = "labelNetworkPath";
            this.labelNetworkPath.Size = new System.Drawing.Size(74, 26);
            this.labelNetworkPath.TabIndex = 2;
            this.labelNetworkPath.Text = "Network path:";
            this.labelNetworkPath.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelDriveLetter
            // 
            this.labelDriveLetter.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.labelDriveLetter.AutoSize = true;
            this.labelDriveLetter.Location = new System.Drawing.Point(3, 0);
            this.labelDriveLetter.Name = "labelDriveLetter";
            this.labelDriveLetter.Size = new System.Drawing.Size(65, 26);
            this.labelDriveLetter.TabIndex = 0;
            this.labelDriveLetter.Text = "Drive Letter:";
            this.labelDriveLetter.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxNetworkPath
            // 
            this.textBoxNetworkPath.Location = new System.Drawing.Point(83, 29);
            this.textBoxNetworkPath.Name = "textBoxNetworkPath";
            this.textBoxNetworkPath.Size = new System.Drawing.Size(281, 20);
            this.textBoxNetworkPath.TabIndex = 3;
            // 
            // labelPassword
            // 
            this.labelPassword.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(3, 78);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(56, 26);
            this.labelPassword.TabIndex = 6;
            this.labelPassword.Text = "Password:";
            this.labelPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // radioButtonSystemCommand
            // 
            this.radioButtonSystemCommand.AutoSize = true;
            this.radioButtonSystemCommand.Location = new System.Drawing.Point(12, 6);
            this.radioButtonSystemCommand.Name = "radioButtonSystemCommand";
            this.radioButtonSystemCommand.Size = new System.Drawing.Size(157, 17);
            this.radioButtonSystemCommand.TabIndex = 0;
            this.radioButtonSystemCommand.TabStop = true;
            this.radioButtonSystemCommand.Text = "Execute a system command";
            this.radioButtonSystemCommand.UseVisualStyleBackColor = true;
            // 
            // textBoxCommand
            // 
            this.textBoxCommand.Location = new System.Drawing.Point(25, 30);
            this.textBoxCommand.Name = "textBoxCommand";
            this.textBoxCommand.Size = new System.Drawing.Size(364, 20);
            this.textBoxCommand.TabIndex = 1;
            // 
            // radioButtonNetWorkDrive
            // 
            this.radioButtonNetWorkDrive.AutoSize = true;
            this.radioButtonNetWorkDrive.Location = new System.Drawing.Point(12, 65);
            this.radioButtonNetWorkDrive.Name = "radioButtonNetWorkDrive";
            this.radioButtonNetWorkDrive.Size = new System.Drawing.Size(141, 17);
            this.radioButtonNetWorkDrive.TabIndex = 2;
            this.radioButtonNetWorkDrive.TabStop = true;
            this.radioButtonNetWorkDrive.Text = "Connect a network drive";
            this.radioButtonNetWorkDrive.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(326, 217);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "button1";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.Location = new System.Drawing.Point(245, 217);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 3;
            this.buttonOK.Text = "button1";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // textBoxDriveLetter
            // 
            this.textBoxDriveLetter.Location = new System.Drawing.Point(83, 3);
            this.textBoxDriveLetter.MaxLength = 1;
            this.textBoxDriveLetter.Name = "textBoxDriveLetter";
            this.textBoxDriveLetter.Size = new System.Drawing.Size(29, 20);
            this.textBoxDriveLetter.TabIndex = 1;
            // 
            // FormCustomCommand
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(418, 248);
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
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
