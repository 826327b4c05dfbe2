/*
 * Manages the application's main windows as its ApplicationContext. The constructor loads
 * settings, applies the UI language and asks for the startup password when one is set. It then
 * opens the first main window, queues the licence check and starts the kernel. Every window is
 * tracked in forms and hooked to OnFormClosing and OnFormClosed. Closing the last one settles
 * unfinished transfers, stops the kernel, may run an update and ends the thread. HandleCommandLine
 * starts a named synchronization once the licence check passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using AppConfiguration;
using AirExplorer.Core;
using CloudClient;
using AppForms;
using Localization2;

namespace ApplicationLauncher
{
	/// <summary>
	/// An ApplicationContext for our application, managing its main windows.
	/// </summary>
	class MainApplicationContext : ApplicationContext
	{
		static MainApplicationContext instance;
		/// <summary>
		/// Created in the static constructor, so it exists before the first GetInstance call locks
		/// on it.
		/// </summary>
		static object syncRoot;

		/// <summary>
		/// Windows still open. A form is removed only when its FormClosed fires, so it is still
		/// counted while its FormClosing runs.
		/// </summary>
		List<MainForm> forms;

		/// <summary>
		/// Gets singleton instance
		/// </summary>
		public static MainApplicationContext GetInstance()
		{
			lock (syncRoot)
			{
				if (instance == null)
				{
					instance = new MainApplicationContext();
				}

				return instance;
			}
		}

		/// <summary>
		/// Amount of child forms
		/// </summary>
		public int GetWindowCount()
		{
			return this.forms.Count;
		}

		/// <summary>
		/// Returns the first created form
		/// </summary>
		public MainForm GetFirstWindow()
		{
			if (this.forms.Count > 0)
			{
				return this.forms[0];
			}

			return null;
		}


		/// <summary>
		/// Initializes a new instance of the MainApplicationContext class.
		/// </summary>
		public MainApplicationContext()
		{
			AppSettings.GetInstance().configStore.Load();

			// Set UI language
			try
			{
				Localizer.GetInstance().Language = AppSettings.GetInstance().configStore.GetString("Language");
			}
			catch
			{
				MessageBox.Show("Language files not found, please reinstall the application to fix the problem", AppInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Application.Exit();
			}

			this.forms = new List<MainForm>();

			// Check passowrd
			if (AppSettings.GetInstance().configStore.GetBool("EnablePassword", false) && AppSettings.GetInstance().configStore.GetString("StartupPassword", "").Length > 0)
			{
				if (new Renci.Schemes.FormPasswordInitial().ShowDialog() == DialogResult.Cancel)
				{
					// Cancelling the password dialog ends the thread before any window is created
					// or the kernel is started.
					Application.ExitThread();
					return;
				}
			}
			
			MainForm f = new MainForm( true );
			this.forms.Add(f);

			f.FormClosing += new FormClosingEventHandler(OnFormClosing);
			f.FormClosed += new FormClosedEventHandler(OnFormClosed);
			f.Show();

			// The licence state comes from the licence server's check, in the background; the
			// window listens to LicenseActivated from its Load on.
			System.Threading.ThreadPool.QueueUserWorkItem(delegate { LicenseChecker.CheckLicenseState(); });

			Kernel.Instance.Start();
		}
		
		/// <summary>
		/// Child form closing
		/// </summary>
		void OnFormClosing(object sender, FormClosingEventArgs e)
		{
			// A count of 1 means the closing form is the last window, because forms are removed
			// only in OnFormClosed.
			if (this.forms.Count == 1)
			{
				bool keepPending = false;

				// If there are pending transfers, show prompt!
				if (Kernel.Instance.Tasks.GetList().Any(t => (t.State != TaskState.Completed && t.State != TaskState.Error)))
				{
					// A task counts as pending in any state other than Completed or Error;
					// answering No cancels the close and keeps the window open.
					using (Renci.Common.FormClosingApp w = new Renci.Common.FormClosingApp())
					{
						if (w.ShowDialog() == DialogResult.No)
						{
							e.Cancel = true;
							return;
						}

						keepPending = w.GetSaveTasks();
					}
				}

				MainForm form = ((MainForm)sender);
				form.SaveAndDisconnect();

				// keepPending stays false unless the prompt ran, in which case it holds the value
				// of w.GetSaveTasks().
				Kernel.Instance.Stop(keepPending);

				string newVersion = form.NewVersionUrl;
				if (string.IsNullOrEmpty(newVersion) == false)
				{
					bool upgrade = false;
					try
					{
						// Since && binds tighter than ?:, a licensed copy with no update flag file
						// upgrades without asking, and anything else asks the user. Any exception
						// here also leads to upgrading.
						upgrade = LicenseChecker.IsLicensed() && File.Exists(AppSettings.GetInstance().configStore.GetUpdateFlagPath()) == false ? true : MessageBox.Show(form, Localizer.GetInstance().Translate( "NEWVERSION" ) + ", " + Localizer.GetInstance().Translate( "UPGRADENOW" ), AppInfo.GetProductName(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
					}
					catch
					{
						upgrade = true;
					}

					if (upgrade == true)
					{
						Renci.Consumers.FormUpdate updateForm = new Renci.Consumers.FormUpdate(newVersion, "");
						updateForm.ShowDialog();
					}
				}

				ExitThread();
			} else
			{
				((MainForm)sender).SaveAndDisconnect();
			}
		}

		/// <summary>
		/// Child form closed
		/// </summary>
		void OnFormClosed(object sender, FormClosedEventArgs e)
		{
			MainForm closedForm = ((MainForm)sender);
			this.forms.Remove(closedForm);
		}

		public void OpenWindow()
		{
			MainForm f = new MainForm( false );
			this.forms.Add(f);

			f.FormClosed += new FormClosedEventHandler(OnFormClosed);
			f.FormClosing += new FormClosingEventHandler(OnFormClosing);
			f.Show();
		}
		
		/// <summary>
		/// Process command line
		/// </summary>
		public void HandleCommandLine(string[] args)
		{
			// With fewer than two arguments nothing happens, not even the licence check.
			if (args.Length < 2)
			{
				return;
			}

			bool f;
			DateTime t;
			if (LicenseChecker.CheckLicense(out f, out t) == false)
			{
				Renci.Schemes.ServiceRequest f1 = new Renci.Schemes.ServiceRequest();
				f1.ShowDialog();
				return;
			}

			// Sync
			if (args[0] == "-runsync")
			{
				string s = args[1];
				if (s.StartsWith("\"") && s.EndsWith("\""))
				{
					// Strips one pair of surrounding quotes, so an argument written as "Nightly"
					// with its quotes is looked up as Nightly.
					s = s.Substring(1, s.Length - 2);
				}

				SyncModel.SyncEntry si = SyncTasks.SyncTaskManager.Instance.FindByName(s);

				if (si == null)
				{
					MessageBox.Show("Synchronization " + s + " not found", AppInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return;
				}

				SyncForm f0 = new SyncForm();
				f0.StartCompare(si, true);
				f0.Show();
				f0.WindowState = FormWindowState.Minimized;
			}
		}

		static MainApplicationContext()
		{
			instance = null;
			syncRoot = new object();
		}
	}
}
