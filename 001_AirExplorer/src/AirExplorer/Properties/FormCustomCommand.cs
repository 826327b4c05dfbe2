using Renci.Consumers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Localization2;

namespace AirExplorer.Properties
{
    public partial class FormCustomCommand : Form
    {
        string commandText;

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        static extern int SendMessage(IntPtr hWnd, int msg, int wParam, [MarshalAs(UnmanagedType.LPWStr)] string lParam);

        public string GetCommandText()
        {
            return commandText;
        }

        private void SetCommandText(string value)
        {
            commandText = value;
        }
        /// <summary>
        /// A null ident is treated as an empty command, which loads as a system command.
        /// </summary>
        public FormCustomCommand(string ident)
        {
            InitializeComponent();

            Text = Localizer.GetInstance().Translate("RUNCOMMANDBEFORETASK");
            radioButtonNetWorkDrive.Text = Localizer.GetInstance().Translate("CONNECTNETWORKDRIVE");
            radioButtonSystemCommand.Text = Localizer.GetInstance().Translate("EXECUTESYSCOMMAND");
            labelDriveLetter.Text = Localizer.GetInstance().Translate("DRIVELETTER") + ":";
            labelNetworkPath.Text = Localizer.GetInstance().Translate("NETWORKPATH") + ":";
            labelUser.Text = Localizer.GetInstance().Translate("USER") + ":";
            labelPassword.Text = Localizer.GetInstance().Translate("PASSWORD") + ":";
            buttonOK.Text = Localizer.GetInstance().Translate("OK");
            buttonCancel.Text = Localizer.GetInstance().Translate("CANCEL");

            if (ident == null)
            {
                ident = "";
            }
            // 5377 is EM_SETCUEBANNER; wParam 1 keeps the hint visible while the box has focus.
            SendMessage(textBoxNetworkPath.Handle, 5377, 1, @"\\SERVER\Folder");
            // The stored command has doubled quotes; they are collapsed here and doubled again
            // when OK saves.
            SetCommandText(ident.Replace("\"\"", "\""));
            LoadCommand();

        }
        private void LoadCommand()
        {
            List<string> initCommandParts = ScheduledTask.SplitArguments(GetCommandText()).ToList();
            // Only text that splits into at least "net", "use", a drive and a path is shown as a
            // network drive; anything else goes into the raw command box.
            if (initCommandParts.Count >= 4 && initCommandParts[0] == "net" && initCommandParts[1] == "use")
            {
                radioButtonSystemCommand.Checked = false;
                radioButtonNetWorkDrive.Checked = true;
                // Keeps only the drive letter, dropping the colon written by ButtonOK_Click.
                textBoxDriveLetter.Text = initCommandParts[2].Substring(0, 1);
                textBoxNetworkPath.Text = initCommandParts[3];
                if (initCommandParts.Count >= 5)
                {
                    // The fifth part is the user switch and the sixth the password, matching the
                    // order ButtonOK_Click writes them.
                    textBoxUser.Text = initCommandParts[4].Replace("/user:", "");
                    if (initCommandParts.Count >= 6)
                    {
                        textBoxPassword.Text = initCommandParts[5];
                    }
                }
            }
            else
            {
                radioButtonSystemCommand.Checked = true;
                radioButtonNetWorkDrive.Checked = false;
                textBoxCommand.Text = GetCommandText();
            }
        }
        private void ButtonOK_Click(object sender, EventArgs e)
        {
            if (radioButtonSystemCommand.Checked)
            {
                SetCommandText(textBoxCommand.Text);
            }
            else if (textBoxDriveLetter.Text.Length == 1 && textBoxNetworkPath.Text.Length > 0)
            {
                SetCommandText("net use " + textBoxDriveLetter.Text + ": \"" + textBoxNetworkPath.Text + "\"");
                if (textBoxUser.Text.Trim().Length > 0)
                {
                    // The password is appended only when a user is given, so a password without a
                    // user is dropped.
                    SetCommandText(GetCommandText() + " \"/user:" + textBoxUser.Text.Trim() + "\"");
                    if (textBoxPassword.Text.Trim().Length > 0)
                    {
                        SetCommandText(GetCommandText() + " \"" + textBoxPassword.Text.Trim() + "\"");
                    }
                }
            }
            else
            {
                DialogResult = DialogResult.None;
                return;
            }
            // Doubles every quote, e.g. net use Z: "\\s\f" becomes net use Z: ""\\s\f"", the form
            // the constructor expects back.
            SetCommandText(GetCommandText().Replace("\"", "\"\""));

            DialogResult = DialogResult.OK;
            Close();
        }
        private void ApplyTheme()
        {
        }
        private void Form_Load(object sender, EventArgs e)
        {
            ApplyTheme();
        }
    }
}
