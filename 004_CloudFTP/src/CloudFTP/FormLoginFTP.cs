/*
 * Login dialog for the FTP settings: the constructor fills the controls from the caller's values,
 * and the OK handler copies the controls into the public fields, which callers read after
 * ShowDialog returns OK.
 */
using System;
using System.Windows.Forms;

namespace CloudFTP
{
	public partial class FormLoginFTP : Form
	{
        public FormLoginFTP(string server, string userName, string password, int port, bool passive, bool ssl)
		{
            //
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
			textBoxServer.Text = server;
			textBoxUserName.Text = userName;
			textBoxPassword.Text = password;
			// A negative port throws here, since the port box's minimum is 0.
			numericUpDownPort.Value = port;
			checkBoxPassive.Checked = passive;
			checkBoxSSL.Checked = ssl;
		}

		//Event handler for Button - Cancel(btnCancel)Click
		void btnCancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}

        /// <summary>
        /// These keep their default values (null or false) until OK is clicked.
        /// </summary>
        public string UserName;
        public string Password;
        public string Server;
        public int Port;
        public bool Passive;
        public bool SSL;
		//Event handler for Button - Ok(btnOk)Click
		void btnOk_Click(object sender, EventArgs e)
		{
            UserName = textBoxUserName.Text;
            Passive = checkBoxPassive.Checked;
            Password = textBoxPassword.Text;
            Server = textBoxServer.Text;
            // The cast cannot overflow, because the port box's maximum is int.MaxValue.
            Port = (Int32)numericUpDownPort.Value;
            SSL = checkBoxSSL.Checked;
		}
	}
}
