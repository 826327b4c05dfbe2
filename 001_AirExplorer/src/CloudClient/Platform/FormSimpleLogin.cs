using System;
using System.Drawing;
using System.Windows.Forms;

namespace CloudClient.Platform
{
	/// <summary>
	/// The user name and password dialog that PlatformUtils.GetUserAndPassword shows, with a PIN
	/// field for two-factor codes when asked. Written from its caller; the values are read back
	/// after OK.
	/// </summary>
	public class FormSimpleLogin : Form
	{
		private TextBox textBoxUser = new TextBox();
		private TextBox textBoxPassword = new TextBox();
		private TextBox textBoxPin = new TextBox();

		public string User { get { return textBoxUser.Text; } }
		public string Password { get { return textBoxPassword.Text; } }
		public string Pin { get { return textBoxPin.Text; } }

		public FormSimpleLogin(string title, bool show2fa, string user, string password)
		{
			Text = title;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(303, show2fa ? 200 : 152);
			AddField("User name:", textBoxUser, 9, user);
			AddField("Password:", textBoxPassword, 57, password);
			textBoxPassword.UseSystemPasswordChar = true;
			if (show2fa)
			{
				AddField("PIN:", textBoxPin, 105, "");
			}
			Button btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK };
			Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			btnOk.SetBounds(135, ClientSize.Height - 35, 75, 23);
			btnCancel.SetBounds(216, ClientSize.Height - 35, 75, 23);
			Controls.Add(btnOk);
			Controls.Add(btnCancel);
			AcceptButton = btnOk;
			CancelButton = btnCancel;
		}

		private void AddField(string label, TextBox box, int top, string value)
		{
			Controls.Add(new Label { Text = label, AutoSize = true, Location = new Point(12, top) });
			box.SetBounds(15, top + 20, 276, 20);
			box.Text = value;
			Controls.Add(box);
		}
	}
}
