using System;
using System.Drawing;
using System.Windows.Forms;

namespace CloudClient.Platform
{
	/// <summary>
	/// The SFTP login dialog that PlatformUtils.GetUserAndPasswordSFTP shows: server and port, user,
	/// password, and a private key file with its passphrase. Written from its one caller, in the
	/// manner of the FTP plug-in's login form; the values are read back after OK.
	/// </summary>
	public class FormSFTPLogin : Form
	{
		private TextBox textBoxServer = new TextBox();
		private NumericUpDown numericUpDownPort = new NumericUpDown();
		private TextBox textBoxUser = new TextBox();
		private TextBox textBoxPassword = new TextBox();
		private TextBox textBoxKeyFile = new TextBox();
		private Button btnBrowse = new Button();
		private TextBox textBoxPrivateKeyPassword = new TextBox();
		private Button btnOk = new Button();
		private Button btnCancel = new Button();

		public string Server;
		public string User;
		public string Password;
		public int Port;
		public string KeyFile;
		public string PrivateKeyPassword;

		public FormSFTPLogin(string server, string user, string password, int port, string keyFile, string privateKeyPassword)
		{
			Text = "SFTP Login";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(303, 290);

			AddLabel("Server:", 9);
			textBoxServer.SetBounds(15, 29, 187, 20);
			AddLabel("Port", 9, 215);
			numericUpDownPort.SetBounds(218, 28, 73, 20);
			numericUpDownPort.Maximum = 65535;
			AddLabel("User name:", 57);
			textBoxUser.SetBounds(15, 77, 276, 20);
			AddLabel("Password:", 105);
			textBoxPassword.SetBounds(15, 125, 276, 20);
			textBoxPassword.UseSystemPasswordChar = true;
			AddLabel("Private key file:", 153);
			textBoxKeyFile.SetBounds(15, 173, 240, 20);
			btnBrowse.SetBounds(261, 171, 30, 23);
			btnBrowse.Text = "...";
			btnBrowse.Click += btnBrowse_Click;
			AddLabel("Key passphrase:", 201);
			textBoxPrivateKeyPassword.SetBounds(15, 221, 276, 20);
			textBoxPrivateKeyPassword.UseSystemPasswordChar = true;
			btnOk.SetBounds(135, 255, 75, 23);
			btnOk.Text = "OK";
			btnOk.DialogResult = DialogResult.OK;
			btnOk.Click += btnOk_Click;
			btnCancel.SetBounds(216, 255, 75, 23);
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			Controls.AddRange(new Control[] { textBoxServer, numericUpDownPort, textBoxUser, textBoxPassword, textBoxKeyFile, btnBrowse, textBoxPrivateKeyPassword, btnOk, btnCancel });
			AcceptButton = btnOk;
			CancelButton = btnCancel;

			textBoxServer.Text = server;
			textBoxUser.Text = user;
			textBoxPassword.Text = password;
			numericUpDownPort.Value = port;
			textBoxKeyFile.Text = keyFile;
			textBoxPrivateKeyPassword.Text = privateKeyPassword;
		}

		private void AddLabel(string text, int top, int left = 12)
		{
			Controls.Add(new Label { Text = text, Location = new Point(left, top), AutoSize = true });
		}

		void btnBrowse_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dlg = new OpenFileDialog())
			{
				if (dlg.ShowDialog(this) == DialogResult.OK)
					textBoxKeyFile.Text = dlg.FileName;
			}
		}

		void btnOk_Click(object sender, EventArgs e)
		{
			Server = textBoxServer.Text;
			Port = (int)numericUpDownPort.Value;
			User = textBoxUser.Text;
			Password = textBoxPassword.Text;
			KeyFile = textBoxKeyFile.Text;
			PrivateKeyPassword = textBoxPrivateKeyPassword.Text;
		}
	}
}
