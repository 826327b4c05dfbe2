// Written for the build from its caller (CloudProviderMediaFire.DisplayLoginFormAndAuthenticate):
// the sign-in dialog that asks for the account's e-mail and password. The provider signs in with
// Login and Password after the dialog closes with OK.
using System;
using System.Windows.Forms;

namespace CloudClientCloudMediaFire
{
	public class FormLoginMediaFire : Form
	{
		private Label labelLogin;
		private Label labelPassword;
		private TextBox textBoxLogin;
		private TextBox textBoxPassword;
		private Button btnOk;
		private Button btnCancel;

		public string Login;
		public string Password;

		public FormLoginMediaFire()
		{
			InitializeComponent();
		}

		void btnOk_Click(object sender, EventArgs e)
		{
			Login = textBoxLogin.Text;
			Password = textBoxPassword.Text;
		}

		private void InitializeComponent()
		{
			this.labelLogin = new Label();
			this.labelPassword = new Label();
			this.textBoxLogin = new TextBox();
			this.textBoxPassword = new TextBox();
			this.btnOk = new Button();
			this.btnCancel = new Button();
			this.SuspendLayout();
			this.labelLogin.Location = new System.Drawing.Point(12, 15);
			this.labelLogin.Size = new System.Drawing.Size(70, 20);
			this.labelLogin.Text = "E-mail";
			this.textBoxLogin.Location = new System.Drawing.Point(90, 12);
			this.textBoxLogin.Name = "textBoxLogin";
			this.textBoxLogin.Size = new System.Drawing.Size(200, 20);
			this.labelPassword.Location = new System.Drawing.Point(12, 45);
			this.labelPassword.Size = new System.Drawing.Size(70, 20);
			this.labelPassword.Text = "Password";
			this.textBoxPassword.Location = new System.Drawing.Point(90, 42);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.Size = new System.Drawing.Size(200, 20);
			this.textBoxPassword.UseSystemPasswordChar = true;
			this.btnOk.DialogResult = DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(134, 80);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.Text = "OK";
			this.btnOk.Click += new EventHandler(this.btnOk_Click);
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(215, 80);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.Text = "Cancel";
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(304, 115);
			this.Controls.Add(this.labelLogin);
			this.Controls.Add(this.textBoxLogin);
			this.Controls.Add(this.labelPassword);
			this.Controls.Add(this.textBoxPassword);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "MediaFire";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
