/*
 * Shows the saved cloud accounts in a list, one row per account whose provider plugin can be
 * created, and lets the user add, remove, rename, reorder, export and import them. Every change
 * goes through the singleton account manager and is saved there. The list is then either rebuilt
 * from the manager by LoadAccounts or patched in place. Each row's Tag holds its Account object,
 * which the edit and move handlers read back. A second account for the same cloud needs a license,
 * and export and import need one too.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AirExplorer.Utils;
using AppConfiguration;
using Localization2;

namespace AirExplorer
{
	internal class FormAccounts : Form
	{
		public FormAccounts()
		{
			// Runs before InitializeComponent, so whatever it sets up is ready before any control
			// is built.
			AppBootstrap.Loader.Initialize();
			InitializeComponent();
			// Double buffering and the explorer theme only change how the list looks, so any
			// failure here is ignored and the dialog still opens.
			try
			{
				ImageLoader.SetDoubleBuffered(listViewAccounts, true);
				NativeMethods.SetWindowTheme(listViewAccounts.Handle, "explorer", null);
			}
			catch
			{
			}
			// Translation must follow InitializeComponent, because the designer sets English texts
			// that it overwrites.
			ApplyLanguage();
			ImageLoader.ScaleImageList(imageList, this);
			LoadAccounts();
		}

		private void ApplyLanguage()
		{
			Text = Localizer.GetInstance().Translate("CLOUDACCOUNTS");
			listViewAccounts.Columns[0].Text = Localizer.GetInstance().Translate("NAME");
			columnHeaderName.Text = Localizer.GetInstance().Translate("NAME");
			buttonRemove.Text = Localizer.GetInstance().Translate("REMOVE");
			buttonAdd.Text = Localizer.GetInstance().Translate("ADD");
			buttonClose.Text = Localizer.GetInstance().Translate("CLOSE");
			buttonEdit.Text = Localizer.GetInstance().Translate("EDIT");
			columnHeaderAlias.Text = Localizer.GetInstance().Translate("ALIAS");
			columnHeaderDescription.Text = Localizer.GetInstance().Translate("DESCRIPTION");
			columnHeaderCloud.Text = Localizer.GetInstance().Translate("CLOUD");
			buttonImport.Text = Localizer.GetInstance().Translate("IMPORT");
			buttonExport.Text = Localizer.GetInstance().Translate("EXPORT");
		}

		private void LoadAccounts()
		{
			// Both lists are cleared together so that each icon's index matches the row added with
			// it. For example, the third listed account gets image index 2.
			listViewAccounts.Items.Clear();
			imageList.Images.Clear();
			foreach (CloudClient.Model.Account account in ZALRIZO.AccountManager.GetInstance().List)
			{
				// Sub-item order matches the column order set in InitializeComponent: display
				// name, name, provider, description.
				ListViewItem listViewItem = new ListViewItem(new string[]
				{
					account.DisplayName,
					account.Name,
					account.Provider,
					account.Description
				});
				listViewItem.Tag = account;
				CloudClient.Model.ICloudProvider cloudProvider = Core.Kernel.Instance.Plugins.CreateProvider(account.Provider);
				// Accounts whose provider can't be created are left out of the list entirely, with
				// no icon added.
				if (cloudProvider != null)
				{
					imageList.Images.Add(cloudProvider.Icon16x16);
					listViewItem.ImageIndex = imageList.Images.Count - 1;
					listViewAccounts.Items.Add(listViewItem);
				}
			}
		}

		private void buttonRemove_Click(object sender, EventArgs e)
		{
			// Rows are collected and removed after the loop, because removing them while
			// enumerating SelectedItems would change the collection being iterated.
			List<ListViewItem> list = new List<ListViewItem>();
			foreach (object obj in listViewAccounts.SelectedItems)
			{
				ListViewItem listViewItem = (ListViewItem)obj;
				// Asks once per selected row, naming it as display name followed by the provider
				// in brackets. The row is dropped only if the user says yes and the manager, given
				// name and provider, reports success.
				if (MessageBox.Show(Localizer.GetInstance().TranslateFormat("REMOVEACCOUNTSURE", new object[]
				{
					listViewItem.Text + "(" + listViewItem.SubItems[2].Text + ")"
				}), Localizer.GetInstance().Translate("ACCOUNTS"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes && ZALRIZO.AccountManager.GetInstance().RemoveAccount(listViewItem.SubItems[1].Text, listViewItem.SubItems[2].Text))
				{
					list.Add(listViewItem);
				}
			}
			foreach (ListViewItem listViewItem2 in list)
			{
				listViewAccounts.Items.Remove(listViewItem2);
			}
		}

		private void buttonAdd_Click(object sender, EventArgs e)
		{
			CloudClient.AddAccountForm.AddAccountForm2 formSelectCloud = new CloudClient.AddAccountForm.AddAccountForm2();
			formSelectCloud.ShowDialog();
			string provider = formSelectCloud.GetSelectedProvider();
			formSelectCloud.Dispose();
			// A null provider means the selection dialog was closed without a choice.
			if (provider == null)
			{
				return;
			}
			int num = ZALRIZO.AccountManager.GetInstance().GetCountByCloudName(provider);
			// Example: with one account already on a provider, num is 1, so an unlicensed user
			// gets the upgrade dialog instead of a second account.
			if (num > 0 && !LicenseChecker.IsLicensed())
			{
				Renci.Schemes.ServiceRequest formProVersion = new Renci.Schemes.ServiceRequest();
				formProVersion.OrderSpecification(Localizer.GetInstance().TranslateFormat("ADDACCOUNTSPRO", new object[]
				{
					provider
				}));
				formProVersion.ShowDialog();
				return;
			}
			CloudClient.Model.ICloudProvider cloudProvider = Core.Kernel.Instance.Plugins.CreateProvider(provider);
			if (cloudProvider == null)
			{
				return;
			}
			// Runs the provider's own sign-in flow. A null result means the account could not be
			// verified, and the message at the end is shown.
			CloudClient.Model.Account account = cloudProvider.AddAccount();
			if (account != null)
			{
				// For a second account on the same cloud, the license file is also checked. If the
				// check fails, the new account is discarded without being saved.
				if (num > 0 && !IsLicenseValid())
				{
					return;
				}
				// A new account starts with its display name equal to its name; the user can
				// change it later in the edit dialog.
				account.DisplayName = account.Name;
				ZALRIZO.AccountManager.GetInstance().Add(account);
				ZALRIZO.AccountManager.GetInstance().Save();
				LoadAccounts();
				return;
			}
			MessageBox.Show(this, Localizer.GetInstance().Translate("ACCOUNTNOTVERIFIED"), Localizer.GetInstance().Translate("CLOUDACCOUNTS"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}

		private void listViewAccounts_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Remove works on any number of selected rows, but moving needs exactly one.
			if (listViewAccounts.SelectedIndices.Count > 0)
			{
				buttonRemove.Enabled = true;
			}
			else
			{
				buttonRemove.Enabled = false;
			}
			if (listViewAccounts.SelectedIndices.Count == 1)
			{
				buttonUp.Enabled = true;
				buttonDown.Enabled = true;
				return;
			}
			buttonUp.Enabled = false;
			buttonDown.Enabled = false;
		}

		private void FormAccounts_Shown(object sender, EventArgs e)
		{
			// With no accounts yet, the add flow starts on its own as soon as the dialog appears.
			if (listViewAccounts.Items.Count == 0)
			{
				// Shown is raised outside the message loop (under Mono at first start even before
				// Application.Run), so the add flow's exceptions are handed to the program's handler
				// of UI exceptions here, as a click's are, and this dialog stays open.
				try { buttonAdd_Click(sender, e); }
				catch (Exception ex) { Application.OnThreadException(ex); }
				// Resets the cursor the add flow may have left busy.
				Cursor.Current = Cursors.Default;
			}
		}

		private void buttonEdit_Click(object sender, EventArgs e)
		{
			if (listViewAccounts.SelectedItems.Count == 0)
			{
				return;
			}
			CloudClient.Model.Account account = listViewAccounts.SelectedItems[0].Tag as CloudClient.Model.Account;
			FormEditAccount formEditAccount = new FormEditAccount();
			formEditAccount.SetAccount(account);
			// On OK, the display name and description are read back from the same account object
			// and copied into the row's first and fourth cells.
			if (formEditAccount.ShowDialog() == DialogResult.OK)
			{
				listViewAccounts.SelectedItems[0].SubItems[0].Text = account.DisplayName;
				listViewAccounts.SelectedItems[0].SubItems[3].Text = account.Description;
				ZALRIZO.AccountManager.GetInstance().Save();
			}
			formEditAccount.Dispose();
		}

		private void buttonUp_Click(object sender, EventArgs e)
		{
			if (listViewAccounts.SelectedItems.Count == 0)
			{
				return;
			}
			// LoadAccounts rebuilds the list and loses the selection, so the index is kept here to
			// select the moved row again.
			int index = listViewAccounts.SelectedIndices[0];
			CloudClient.Model.Account account = listViewAccounts.SelectedItems[0].Tag as CloudClient.Model.Account;
			ZALRIZO.AccountManager.GetInstance().MoveAccount(account.Name, account.Provider, true);
			LoadAccounts();
			// Example: moving up the row at index 3 selects index 2 again. At index 0 nothing is
			// selected afterwards.
			if (index > 0)
			{
				listViewAccounts.SelectedIndices.Add(index - 1);
			}
		}

		private void buttonDown_Click(object sender, EventArgs e)
		{
			if (listViewAccounts.SelectedItems.Count == 0)
			{
				return;
			}
			int index = listViewAccounts.SelectedIndices[0];
			CloudClient.Model.Account account = listViewAccounts.SelectedItems[0].Tag as CloudClient.Model.Account;
			ZALRIZO.AccountManager.GetInstance().MoveAccount(account.Name, account.Provider, false);
			LoadAccounts();
			// At the last row nothing is selected afterwards, so the move buttons are disabled
			// again.
			if (index < listViewAccounts.Items.Count - 1)
			{
				listViewAccounts.SelectedIndices.Add(index + 1);
			}
		}

		private void buttonExport_Click(object sender, EventArgs e)
		{
			if (!LicenseChecker.IsLicensed())
			{
				new Renci.Schemes.ServiceRequest().ShowDialog();
				return;
			}
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.FileName = "accounts.airexp";
			saveFileDialog.Filter = Localizer.GetInstance().Translate("AIRACCOUNTS") + " (*.airexp)|*.airexp|" + Localizer.GetInstance().Translate("ALL") + " (*.*)|*.*";
			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				string text = "";
				if (InputBox.Show(Localizer.GetInstance().Translate("EXPORTPASSWORD"), Localizer.GetInstance().Translate("EXPORTPASSWORDCONFIGURE"), ref text, true) == DialogResult.Cancel)
				{
					return;
				}
				// Export needs a non-empty password. Cancelling the prompt aborts silently, while
				// an empty entry shows a message instead.
				if (string.IsNullOrEmpty(text))
				{
					MessageBox.Show(Localizer.GetInstance().Translate("EXPORTPASSWORDNEEDED"));
					return;
				}
				ZALRIZO.AccountManager.GetInstance().ExportAccounts(saveFileDialog.FileName, text);
			}
		}

		private void buttonImport_Click(object sender, EventArgs e)
		{
			if (!LicenseChecker.IsLicensed())
			{
				new Renci.Schemes.ServiceRequest().ShowDialog();
				return;
			}
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = Localizer.GetInstance().Translate("AIRACCOUNTS") + " (*.airexp)|*.airexp|" + Localizer.GetInstance().Translate("ALL") + " (*.*)|*.*";
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				string text = "";
				if (InputBox.Show(Localizer.GetInstance().Translate("IMPORTPASSWORD"), Localizer.GetInstance().Translate("IMPORTPASSWORDENTER"), ref text, true) == DialogResult.Cancel)
				{
					return;
				}
				if (string.IsNullOrEmpty(text))
				{
					MessageBox.Show(Localizer.GetInstance().Translate("IMPORTPASSWORDNEED"), AppInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return;
				}
				// The list is rebuilt from the manager so that imported accounts appear. The
				// success message follows whenever ImportAccounts returns without throwing.
				ZALRIZO.AccountManager.GetInstance().ImportAccounts(openFileDialog.FileName, text);
				LoadAccounts();
				MessageBox.Show(Localizer.GetInstance().Translate("SUCCESSIMPORT"), AppInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
		}

		private bool IsLicenseValid()
		{
			// With no license file in the data folder, this check passes.
			if (!System.IO.File.Exists(System.IO.Path.Combine(AppSettings.GetInstance().configStore.GetDataFolder(), "license.xml")))
			{
				return true;
			}
			string text = System.IO.File.ReadAllText(System.IO.Path.Combine(AppSettings.GetInstance().configStore.GetDataFolder(), "license.xml"));
			string publicKey = "MIIBKjCB4wYHKoZIzj0CATCB1wIBATAsBgcqhkjOPQEBAiEA/////wAAAAEAAAAAAAAAAAAAAAD///////////////8wWwQg/////wAAAAEAAAAAAAAAAAAAAAD///////////////wEIFrGNdiqOpPns+u9VXaYhrxlHQawzFOw9jvOPD4n0mBLAxUAxJ02CIbnBJNqZnjhE50mt4GffpAEIQNrF9Hy4SxCR/i85uVjpEDydwN9gS3rM6D0oTlF2JjClgIhAP////8AAAAA//////////+85vqtpxeehPO5ysL8YyVRAgEBA0IABN57je36nCXXbQJsj/oNMqLU0wVnhw2prFtEImm8btBfmUZUbJDflR7Hul/V5oeJBqP27UAG91VnsDIjrp0LJKc=";
			License license = License.Load(text);
			// Validates expiry and the signature against the embedded public key. Any validation
			// issue at all makes the license invalid.
			using (IEnumerator<ValidationIssue> enumerator = LicenseCrypto.Signature(LicenseCrypto.ExpirationDate(LicenseCrypto.Validate(license)).And(), publicKey).AssertValidLicense().GetEnumerator())
			{
				if (enumerator.MoveNext())
				{
					return false;
				}
			}
			string licenseUUID = HardwareId.GetId();
			// The license's "uhid" feature must equal this machine's hardware id.
			if (license.ProductFeatures.GetValue("uhid") != licenseUUID)
			{
				return false;
			}
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Column order here sets the sub-item indices used elsewhere: 0 display name, 1 name, 2
		/// provider, 3 description. Remove, Up and Down start disabled until the selection handler
		/// enables them. Close returns OK, which ends the dialog when it is shown modally.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			listViewAccounts = new ListView();
			columnHeaderAlias = new ColumnHeader();
			columnHeaderName = new ColumnHeader();
			columnHeaderCloud = new ColumnHeader();
			columnHeaderDescription = new ColumnHeader();
			imageList = new ImageList(components);
			buttonAdd = new Button();
			buttonRemove = new Button();
			buttonClose = new Button();
			buttonEdit = new Button();
			buttonDown = new Button();
			buttonUp = new Button();
			buttonExport = new Button();
			buttonImport = new Button();
			SuspendLayout();
			listViewAccounts.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			listViewAccounts.Columns.AddRange(new ColumnHeader[]
			{
				columnHeaderAlias,
				columnHeaderName,
				columnHeaderCloud,
				columnHeaderDescription
			});
			listViewAccounts.FullRowSelect = true;
			listViewAccounts.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			listViewAccounts.Location = new Point(12, 12);
			listViewAccounts.Name = "listView1";
			listViewAccounts.Size = new Size(571, 318);
			listViewAccounts.SmallImageList = imageList;
			listViewAccounts.TabIndex = 0;
			listViewAccounts.UseCompatibleStateImageBehavior = false;
			listViewAccounts.View = System.Windows.Forms.View.Details;
			listViewAccounts.SelectedIndexChanged += listViewAccounts_SelectedIndexChanged;
			columnHeaderAlias.Text = "Display Name";
			columnHeaderAlias.Width = 172;
			columnHeaderName.Text = "Name";
			columnHeaderName.Width = 170;
			columnHeaderCloud.Text = "Cloud";
			columnHeaderCloud.Width = 91;
			columnHeaderDescription.Text = "Description";
			columnHeaderDescription.Width = 164;
			imageList.ColorDepth = ColorDepth.Depth8Bit;
			imageList.ImageSize = new Size(16, 16);
			imageList.TransparentColor = Color.Transparent;
			buttonAdd.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			buttonAdd.Location = new Point(12, 336);
			buttonAdd.Name = "buttonAdd";
			buttonAdd.Size = new Size(167, 23);
			buttonAdd.TabIndex = 1;
			buttonAdd.Text = "Add New";
			buttonAdd.UseVisualStyleBackColor = true;
			buttonAdd.Click += buttonAdd_Click;
			buttonRemove.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			buttonRemove.Enabled = false;
			buttonRemove.Location = new Point(185, 336);
			buttonRemove.Name = "buttonRemove";
			buttonRemove.Size = new Size(75, 23);
			buttonRemove.TabIndex = 2;
			buttonRemove.Text = "Remove";
			buttonRemove.UseVisualStyleBackColor = true;
			buttonRemove.Click += buttonRemove_Click;
			buttonClose.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			buttonClose.DialogResult = DialogResult.OK;
			buttonClose.Location = new Point(542, 336);
			buttonClose.Name = "buttonClose";
			buttonClose.Size = new Size(75, 23);
			buttonClose.TabIndex = 4;
			buttonClose.Text = "Close";
			buttonClose.UseVisualStyleBackColor = true;
			buttonEdit.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			buttonEdit.Location = new Point(266, 336);
			buttonEdit.Name = "buttonEdit";
			buttonEdit.Size = new Size(75, 23);
			buttonEdit.TabIndex = 5;
			buttonEdit.Text = "Edit";
			buttonEdit.UseVisualStyleBackColor = true;
			buttonEdit.Click += buttonEdit_Click;
			buttonDown.Enabled = false;
			buttonDown.Image = CloudClient.Properties.Resources.GetArrowDown();
			buttonDown.Location = new Point(590, 172);
			buttonDown.Name = "buttonDown";
			buttonDown.Size = new Size(27, 28);
			buttonDown.TabIndex = 7;
			buttonDown.UseVisualStyleBackColor = true;
			buttonDown.Click += buttonDown_Click;
			buttonUp.Enabled = false;
			buttonUp.Image = CloudClient.Properties.Resources.GetArrowUp();
			buttonUp.Location = new Point(590, 138);
			buttonUp.Name = "buttonUp";
			buttonUp.Size = new Size(27, 28);
			buttonUp.TabIndex = 6;
			buttonUp.UseVisualStyleBackColor = true;
			buttonUp.Click += buttonUp_Click;
			buttonExport.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			buttonExport.Location = new Point(364, 336);
			buttonExport.Name = "buttonExport";
			buttonExport.Size = new Size(75, 23);
			buttonExport.TabIndex = 8;
			buttonExport.Text = "Export";
			buttonExport.UseVisualStyleBackColor = true;
			buttonExport.Click += buttonExport_Click;
			buttonImport.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			buttonImport.Location = new Point(445, 336);
			buttonImport.Name = "buttonImport";
			buttonImport.Size = new Size(75, 23);
			buttonImport.TabIndex = 9;
			buttonImport.Text = "Import";
			buttonImport.UseVisualStyleBackColor = true;
			buttonImport.Click += buttonImport_Click;
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(629, 371);
			Controls.Add(buttonImport);
			Controls.Add(buttonExport);
			Controls.Add(buttonDown);
			Controls.Add(buttonUp);
			Controls.Add(buttonEdit);
			Controls.Add(buttonClose);
			Controls.Add(buttonRemove);
			Controls.Add(buttonAdd);
			Controls.Add(listViewAccounts);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "FormAccounts";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Cloud Accounts";
			Shown += FormAccounts_Shown;
			ResumeLayout(false);
		}

		/// <summary>
		/// Owns the image list and disposes it together with the form.
		/// </summary>
		private IContainer components;

		private ListView listViewAccounts;

		private ColumnHeader columnHeaderName;

		private ColumnHeader columnHeaderCloud;

		private Button buttonAdd;

		private Button buttonRemove;

		private Button buttonClose;

		private ImageList imageList;

		private ColumnHeader columnHeaderAlias;

		private ColumnHeader columnHeaderDescription;

		private Button buttonEdit;

		private Button buttonUp;

		private Button buttonDown;

		private Button buttonExport;

		private Button buttonImport;
	}
}
