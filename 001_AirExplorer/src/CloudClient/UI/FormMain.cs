/*
 * Runs the main window: a toolbar switches between two child forms, an explorer and a search form,
 * embedded in one content panel, and opens dialogs for accounts, options, synchronization and
 * licensing. A status strip reports transfer progress. Load builds the child forms, subscribes to
 * the transfer queue, log and license events, and restores saved window bounds; FormClosing saves
 * child settings, unsubscribes and writes the bounds back. Handlers that may fire on other threads
 * re-post themselves with BeginInvoke before touching controls. WndProc accepts argument strings
 * sent by other processes through WM_COPYDATA, and an asynchronous version check runs at most one
 * at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Management;
using System.Net;
using System.Text;
using System.Windows.Forms;
using CloudClient.Export;
using CloudClient.Model;
using CloudClient.Properties;
namespace CloudClient.UI
{
	internal class FormMain : Form
	{
		/// <summary>
		/// Created in FormMain_Load, so handlers that use it, such as DragOver or the menu clicks,
		/// assume Load has already run.
		/// </summary>
		private FormExplorer formExplorer;
		private FormSearch formSearch;
		/// <summary>
		/// Non-null exactly while a version request is in flight; CheckVersion uses it as a guard
		/// against starting a second request.
		/// </summary>
		private WebClient versionClient;
		private bool checkVersionOnStart;
		/// <summary>
		/// Set by the manual "check updates" item so that an up-to-date reply shows a message box
		/// rather than only a status line.
		/// </summary>
		private bool manualVersionCheck;
		private IContainer components;
		private ToolStripContainer toolStripContainer1;
		private ToolStrip toolStrip1;
		private ToolStripButton toolStripButtonExplore;
		private ToolStripButton toolStripButtonSearch;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripDropDownButton toolStripDropDownButtonView;
		private ToolStripMenuItem onePanelToolStripMenuItem;
		private ToolStripMenuItem twoPanelsToolStripMenuItem;
		private ToolStripButton toolStripButtonAccounts;
		private ToolStripButton toolStripButtonOptions;
		private ToolStripDropDownButton toolStripDropDownButtonHelp;
		private ToolStripSeparator toolStripMenuItem1;
		private ToolStripMenuItem newWindowToolStripMenuItem;
		private ToolStripMenuItem sendUsBugsAndRequestsToolStripMenuItem;
		private ToolStripMenuItem helpWebToolStripMenuItem;
		private ToolStripSeparator toolStripMenuItem2;
		private ToolStripMenuItem aboutToolStripMenuItem;
		private ToolStripMenuItem checkUpdatesToolStripMenuItem;
		private ToolStripMenuItem facebookPageToolStripMenuItem;
		private ToolStripMenuItem followUsInTwitterToolStripMenuItem;
		private ToolStripSeparator toolStripMenuItem3;
		private ToolStripDropDownButton toolStripDropDownButtonSyncMenu;
		private ToolStripMenuItem currentFoldersToolStripMenuItem;
		private ToolStripSeparator toolStripMenuItem4;
		private ToolStripMenuItem loadSavedSynchronizationToolStripMenuItem;
		private ToolStripDropDownButton toolStripDropDownButtonPro;
		private ToolStripMenuItem buyProVersionToolStripMenuItem;
		private ToolStripMenuItem enterActivationCodeToolStripMenuItem;
		private StatusStrip statusStrip1;
		private ToolStripStatusLabel toolStripStatusLabelLog;
		private ToolStripStatusLabel toolStripStatusLabelTotal;
		private ToolStripProgressBar toolStripProgressBar1;
		private ToolStripStatusLabel toolStripStatusSpeedDown;
		private ToolStripStatusLabel toolStripStatusLabelSpeedUp;
		/// <summary>
		/// Order matters here: controls exist only after InitializeComponent, and UpdateScaleFactor
		/// must run before the toolbar images and strips are scaled.
		/// </summary>
		public FormMain(bool checkVersion)
		{
			checkVersionOnStart = checkVersion;
			InitializeComponent();
			Util.Initialize();
			// Lets a drag hover over the Explore button; the DragOver handler then switches back
			// to the explorer view.
			toolStripButtonExplore.AllowDrop = true;
			toolStripButtonExplore.DragEnter += new DragEventHandler(toolStripButtonExplore_DragEnter);
			toolStripButtonExplore.DragOver += new DragEventHandler(toolStripButtonExplore_DragOver);
			ApplyTranslations();
			Text = Util.GetAppName() + " v" + Util.GetVersion();
			Util.UpdateScaleFactor();
			toolStripButtonExplore.Image = Util.ScaleImage(toolStripButtonExplore.Image, this);
			toolStripButtonAccounts.Image = Util.ScaleImage(toolStripButtonAccounts.Image, this);
			toolStripButtonOptions.Image = Util.ScaleImage(toolStripButtonOptions.Image, this);
			toolStripButtonSearch.Image = Util.ScaleImage(toolStripButtonSearch.Image, this);
			toolStripDropDownButtonHelp.Image = Util.ScaleImage(toolStripDropDownButtonHelp.Image, this);
			toolStripDropDownButtonPro.Image = Util.ScaleImage(toolStripDropDownButtonPro.Image, this);
			toolStripDropDownButtonSyncMenu.Image = Util.ScaleImage(toolStripDropDownButtonSyncMenu.Image, this);
			toolStripDropDownButtonView.Image = Util.ScaleImage(toolStripDropDownButtonView.Image, this);
			Util.ScaleToolStrip(toolStrip1);
			toolStrip1.AutoSize = true;
			Util.ScaleToolStrip(statusStrip1);
		}
		private void ApplyTranslations()
		{
			toolStripButtonExplore.Text = Languages.GetInstance().GetText("EXPLORE");
			toolStripButtonAccounts.Text = Languages.GetInstance().GetText("ACCOUNTS");
			toolStripButtonOptions.Text = Languages.GetInstance().GetText("OPTIONS");
			toolStripButtonSearch.Text = Languages.GetInstance().GetText("SEARCH");
			toolStripDropDownButtonHelp.Text = Languages.GetInstance().GetText("HELP");
			toolStripDropDownButtonView.Text = Languages.GetInstance().GetText("VIEW");
			toolStripDropDownButtonSyncMenu.Text = Languages.GetInstance().GetText("SYNCHRONIZE");
			onePanelToolStripMenuItem.Text = Languages.GetInstance().GetText("ONEPANEL");
			twoPanelsToolStripMenuItem.Text = Languages.GetInstance().GetText("TWOPANELS");
			newWindowToolStripMenuItem.Text = Languages.GetInstance().GetText("NEWWINDOW");
			sendUsBugsAndRequestsToolStripMenuItem.Text = Languages.GetInstance().GetText("SENDERROR");
			aboutToolStripMenuItem.Text = Languages.GetInstance().GetText("ABOUT") + "...";
			helpWebToolStripMenuItem.Text = Languages.GetInstance().GetText("HELP");
			checkUpdatesToolStripMenuItem.Text = Languages.GetInstance().GetText("CHECKVERSION");
			followUsInTwitterToolStripMenuItem.Text = Languages.GetInstance().GetText("TWITTERFOLLOW");
			facebookPageToolStripMenuItem.Text = Languages.GetInstance().GetText("FACEBOOKPAGE");
			loadSavedSynchronizationToolStripMenuItem.Text = Languages.GetInstance().GetText("LOADSYNC");
			currentFoldersToolStripMenuItem.Text = Languages.GetInstance().GetText("CURRENTFOLDERS");
			buyProVersionToolStripMenuItem.Text = Languages.GetInstance().GetText("GETPROVERSION");
			toolStripDropDownButtonPro.Text = Languages.GetInstance().GetText("PROVERSION");
			enterActivationCodeToolStripMenuItem.Text = Languages.GetInstance().GetText("ENTERACTIVATION");
		}
		private void toolStripButtonExplore_DragEnter(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.Copy;
		}
		/// <summary>
		/// Hovering a drag over the button while the search view is showing clicks Explore, so the
		/// user can drop onto the explorer panels.
		/// </summary>
		private void toolStripButtonExplore_DragOver(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.Copy;
			if (!formExplorer.Visible)
			{
				toolStripButtonExplore.PerformClick();
			}
		}
		/// <summary>
		/// Can be called from any thread; off the UI thread it posts itself with BeginInvoke and
		/// returns at once, without waiting for the window to come forward.
		/// </summary>
		public void BringWindowToFront()
		{
			if (InvokeRequired)
			{
				MethodInvoker invoker = BringWindowToFront;
				BeginInvoke(invoker);
				return;
			}
			RestoreAndActivate();
		}
		public void OpenAccount(Account account, string path)
		{
			formExplorer.OpenAccount(account, path);
		}
		/// <summary>
		/// Both child forms are hosted as non-top-level controls docked to fill the content panel,
		/// and only one is visible at a time; search starts hidden.
		/// </summary>
		private void FormMain_Load(object sender, EventArgs e)
		{
			// Marks the native window with a fixed named property set to 1, so it can be found by
			// that property from outside this form.
			NativeMethods.SetWindowProperty(Handle, "airexplorer-BCB6EDAA-1696-4801-80A1-67E0A04A69C5", 1);
			formExplorer = new FormExplorer();
			formExplorer.TopLevel = false;
			toolStripContainer1.ContentPanel.Controls.Add(formExplorer);
			formExplorer.Dock = DockStyle.Fill;
			formExplorer.Show();
			formSearch = new FormSearch();
			formSearch.TopLevel = false;
			toolStripContainer1.ContentPanel.Controls.Add(formSearch);
			formSearch.Dock = DockStyle.Fill;
			formSearch.Hide();
			if (AppConfig.GetInstance().UserSettings.GetBool("OnePanel"))
			{
				formExplorer.ShowOnePanel();
			}
			// Panels are loaded only after one-panel mode has been applied, so the saved layout is
			// in place before content is loaded.
			formExplorer.LoadPanels();
			TransferManager.GetInstance().Tasks.QueueSizeChanged += new QueueSizeChangedHandler(Tasks_QueueSizeChanged);
			Log.Instance.OnLog += new LogDelegate(Log_OnLog);
			Size size = Size;
			Point location = Location;
			ProLicense.Activated += new LicenseActivatedHandler(License_Activated);
			try
			{
				// A saved size is used only if both dimensions are positive; each setting falls
				// back to the current value when absent.
				if (AppConfig.GetInstance().UserSettings.GetInt("WindowWidth", size.Width) > 0 && AppConfig.GetInstance().UserSettings.GetInt("WindowHeight", size.Height) > 0)
				{
					Console.WriteLine("Startup: setting size");
					size.Width = AppConfig.GetInstance().UserSettings.GetInt("WindowWidth", size.Width);
					size.Height = AppConfig.GetInstance().UserSettings.GetInt("WindowHeight", size.Height);
				}
				// A saved position is accepted only if both coordinates lie strictly inside the
				// primary screen's working area. For example, X = 0 or X equal to the screen width
				// is rejected and the current location is kept.
				if (AppConfig.GetInstance().UserSettings.GetInt("WindowLocationX", location.X) < Screen.PrimaryScreen.WorkingArea.Width && AppConfig.GetInstance().UserSettings.GetInt("WindowLocationX", location.X) > 0 && AppConfig.GetInstance().UserSettings.GetInt("WindowLocationY", location.Y) < Screen.PrimaryScreen.WorkingArea.Height && AppConfig.GetInstance().UserSettings.GetInt("WindowLocationY", location.Y) > 0)
				{
					Console.WriteLine("Startup: setting location");
					location.X = AppConfig.GetInstance().UserSettings.GetInt("WindowLocationX", location.X);
					location.Y = AppConfig.GetInstance().UserSettings.GetInt("WindowLocationY", location.Y);
				}
				if (AppConfig.GetInstance().UserSettings.GetBool("StartMaximized", false))
				{
					WindowState = FormWindowState.Maximized;
				}
			}
			catch
			{
				// Any settings error discards both saved values and keeps the bounds the form
				// already has.
				size = Size;
				location = Location;
			}
			Size = size;
			Location = location;
			if (checkVersionOnStart)
			{
				CheckVersion();
			}
		}
		private void Log_OnLog(Log.LogImportance importance, string message)
		{
			if (InvokeRequired)
			{
				BeginInvoke((MethodInvoker)delegate { Log_OnLog(importance, message); });
				return;
			}
			// Only Normal and Status messages reach the status label; other importance levels are
			// ignored here.
			if (importance == Log.LogImportance.Normal || importance == Log.LogImportance.Status)
			{
				toolStripStatusLabelLog.Text = message;
			}
		}
		private void Tasks_QueueSizeChanged(int newSize)
		{
			if (InvokeRequired)
			{
				BeginInvoke((MethodInvoker)delegate { Tasks_QueueSizeChanged(newSize); });
				return;
			}
			// The status strip is visible only while tasks are queued, and UpdateTransferStatus
			// refreshes only while it is visible.
			statusStrip1.Visible = newSize > 0;
		}
		private void License_Activated()
		{
			// ApplyProVersion is posted to the UI thread only when this event arrives from another
			// thread.
			if (InvokeRequired)
			{
				BeginInvoke(new Action(ApplyProVersion));
			}
		}
		private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (formExplorer != null)
			{
				formExplorer.SaveSettings();
				formExplorer.Shutdown();
			}
			if (formSearch != null)
			{
				formSearch.SaveSettings();
			}
			// Unsubscribing keeps the long-lived transfer manager and log from calling back into a
			// closed form; the new delegates compare equal to the ones added in Load.
			TransferManager.GetInstance().Tasks.QueueSizeChanged -= new QueueSizeChangedHandler(Tasks_QueueSizeChanged);
			Log.Instance.OnLog -= new LogDelegate(Log_OnLog);
			if (WindowState != FormWindowState.Minimized)
			{
				// When maximized, only the flag is saved and the method returns, so the last
				// normal size and position stay as they were. Minimized windows save nothing.
				if (WindowState == FormWindowState.Maximized)
				{
					AppConfig.GetInstance().UserSettings.SetValue("StartMaximized", true);
					return;
				}
				AppConfig.GetInstance().UserSettings.SetValue("WindowWidth", Width);
				AppConfig.GetInstance().UserSettings.SetValue("WindowHeight", Height);
				AppConfig.GetInstance().UserSettings.SetValue("WindowLocationX", Left);
				AppConfig.GetInstance().UserSettings.SetValue("WindowLocationY", Top);
				AppConfig.GetInstance().UserSettings.SetValue("StartMaximized", false);
			}
		}
		private void RestoreAndActivate()
		{
			if (WindowState == FormWindowState.Minimized)
			{
				WindowState = FormWindowState.Normal;
			}
			BringToFront();
			Activate();
		}
		private void onePanelToolStripMenuItem_Click(object sender, EventArgs e)
		{
			formExplorer.ShowOnePanel();
			AppConfig.GetInstance().UserSettings.SetValue("OnePanel", true);
		}
		private void twoPanelsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			formExplorer.ShowTwoPanels();
			AppConfig.GetInstance().UserSettings.SetValue("OnePanel", false);
		}
		private void newWindowToolStripMenuItem_Click(object sender, EventArgs e)
		{
			WindowManager.GetInstance().OpenNewWindow();
		}
		/// <summary>
		/// Closes and disposes the modal accounts dialog, then refreshes the explorer's account
		/// list so accounts added or removed there show up.
		/// </summary>
		private void toolStripButtonAccounts_Click(object sender, EventArgs e)
		{
			GC.Collect();
			Dialogs.FormAccounts form = new Dialogs.FormAccounts();
			form.ShowDialog();
			form.Dispose();
			formExplorer.RefreshAccounts();
		}
		/// <summary>
		/// Explore and Search both use CheckOnClick, so the clicked button checks itself and each
		/// handler unchecks the other to keep them exclusive.
		/// </summary>
		private void toolStripButtonExplore_Click(object sender, EventArgs e)
		{
			formExplorer.Show();
			formSearch.Hide();
			toolStripButtonSearch.Checked = false;
		}
		private void toolStripButtonSearch_Click(object sender, EventArgs e)
		{
			formExplorer.Hide();
			formSearch.Show();
			toolStripButtonExplore.Checked = false;
		}
		/// <summary>
		/// Goes through PerformClick so the same view swap and check-state handling as a user click
		/// are applied.
		/// </summary>
		public void ShowExplorer()
		{
			toolStripButtonExplore.PerformClick();
		}
		private void toolStripButtonOptions_Click(object sender, EventArgs e)
		{
			FormOptions form = new FormOptions();
			form.ShowDialog();
			form.Dispose();
		}
		private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
		{
			GC.Collect();
			using (Dialogs.FormAbout form = new Dialogs.FormAbout())
			{
				form.ShowDialog();
			}
		}
		/// <summary>
		/// An expired license message appears at most once every three days. A missing or
		/// unparsable last-shown value falls back to DateTime.MinValue, so the message shows.
		/// </summary>
		private void FormMain_Shown(object sender, EventArgs e)
		{
			bool expired;
			DateTime expiry;
			ProLicense.CheckExpiration(out expired, out expiry);
			if (expired)
			{
				UserSettings settings = AppConfig.GetInstance().UserSettings;
				string key = "LastExpiredMsg";
				string lastShownText;
				DateTime lastShown;
				DateTime never = DateTime.MinValue;
				lastShownText = settings.GetString(key, never.ToString());
				lastShown = DateTime.MinValue;
				try
				{
					lastShown = DateTime.Parse(lastShownText);
				}
				catch
				{
				}
				// For example, if the last message was shown two days ago the span is under three
				// days and nothing appears; at three days or more the time is recorded and the
				// message shown.
				if (DateTime.Now - lastShown >= new TimeSpan(3, 0, 0, 0))
				{
					AppConfig.GetInstance().UserSettings.SetValue("LastExpiredMsg", DateTime.Now.ToString());
					MessageBox.Show(Languages.GetInstance().GetTextFormat("LICENSEEXPIRED", expiry), Util.GetAppName(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
			}
			// With no accounts configured, the accounts dialog opens right after the window first
			// appears.
			if (AccountList.GetInstance().List.Count == 0)
			{
				toolStripButtonAccounts_Click(null, null);
			}
		}
		private void CheckVersion()
		{
			// Returns without effect while a request is pending, so repeated clicks start no
			// second download.
			if (versionClient != null)
			{
				return;
			}
			versionClient = new WebClient();
			try
			{
				versionClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(VersionClient_DownloadStringCompleted);
				string url = "http://www.vendor.example/checkversion/?v=";
				// The query carries the version, the current culture name and the license state;
				// the reply arrives in VersionClient_DownloadStringCompleted.
				versionClient.DownloadStringAsync(new Uri(url + Util.GetVersion() + "&l=" + CultureInfo.CurrentCulture.Name + "&s=" + Util.GetLicenseState()));
			}
			catch
			{
				// If the request cannot start, the client is detached and cleared so a later call
				// can try again.
				versionClient.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(VersionClient_DownloadStringCompleted);
				versionClient.Dispose();
				versionClient = null;
			}
		}
		private void VersionClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			// WebClient may raise completion on another thread, so the handler re-posts itself
			// with the same sender and args before touching the UI.
			if (InvokeRequired)
			{
				BeginInvoke(new DownloadStringCompletedEventHandler(VersionClient_DownloadStringCompleted), sender, e);
				return;
			}
			// The client is released before the result is examined, so a new check can start even
			// if the handling below returns early.
			versionClient.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(VersionClient_DownloadStringCompleted);
			versionClient.Dispose();
			versionClient = null;
			if (!e.Cancelled && e.Error == null)
			{
				string result = e.Result;
				// Any reply other than "ok" means a newer version exists, and the reply text
				// itself is treated as the download link.
				if (e.Result != "ok")
				{
					string lastCheckText = AppConfig.GetInstance().UserSettings.GetString("LastVersioncheck");
					DateTime lastCheck = DateTime.MinValue;
					try
					{
						lastCheck = DateTime.Parse(lastCheckText);
					}
					catch
					{
					}
					// Within three days of the last prompt only a status line is logged. The
					// manual menu item resets the stored time to MinValue so that it always
					// prompts.
					if (DateTime.Now - lastCheck < new TimeSpan(3, 0, 0, 0))
					{
						Log.Instance.DoLog(Log.LogImportance.Status, Languages.GetInstance().GetText("NEWVERSION") + ": www.vendor.example");
						return;
					}
					AppConfig.GetInstance().UserSettings.SetValue("LastVersioncheck", DateTime.Now.ToString());
					AppConfig.GetInstance().UserSettings.Save();
					if (MessageBox.Show(this, Languages.GetInstance().GetText("NEWVERSION") + ", " + Languages.GetInstance().GetText("UPGRADENOW"), Util.GetAppName(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					{
						try
						{
							Uri updateUri;
							// The reply is opened in the browser only if IsUpdateUrl accepts it;
							// anything else is silently ignored.
							if (IsUpdateUrl(result, out updateUri))
							{
								Process.Start(updateUri.AbsoluteUri);
							}
						}
						catch
						{
						}
					}
				}
				else
				{
					if (!manualVersionCheck)
					{
						Log.Instance.DoLog(Log.LogImportance.Status, Languages.GetInstance().GetText("NONEWVERSION"));
					}
					else
					{
						MessageBox.Show(Languages.GetInstance().GetText("NONEWVERSION"), Util.GetAppName(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
					// The manual flag is cleared only in this up-to-date branch.
					manualVersionCheck = false;
				}
			}
		}
		/// <summary>
		/// Accepts only an absolute http or https URI whose host matches one of three fixed names,
		/// ignoring case; uri is still set whenever parsing succeeds, even if the result is false.
		/// </summary>
		private static bool IsUpdateUrl(string text, out Uri uri)
		{
			if (!Uri.TryCreate(text, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
			{
				return false;
			}
			string host = uri.Host;
			return string.Equals(host, "www.vendor.example", StringComparison.OrdinalIgnoreCase) || string.Equals(host, "download.vendor.example", StringComparison.OrdinalIgnoreCase) || string.Equals(host, "www.publisher.example", StringComparison.OrdinalIgnoreCase);
		}
		private void checkUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			UserSettings settings = AppConfig.GetInstance().UserSettings;
			string key = "LastVersioncheck";
			DateTime never = DateTime.MinValue;
			// Storing MinValue as the last check makes the next newer-version reply prompt right
			// away instead of only logging.
			settings.SetValue(key, never.ToString());
			AppConfig.GetInstance().UserSettings.Save();
			manualVersionCheck = true;
			CheckVersion();
		}
		protected override void WndProc(ref Message m)
		{
			NativeMethods.CopyDataStruct data;
			byte[] buffer;
			IntPtr pointer;
			string text;
			string[] args;
			NativeMethods.WindowMessages message = (NativeMethods.WindowMessages)m.Msg;
			// Another process sends its command line as raw bytes in a COPYDATASTRUCT; the bytes
			// are copied out of lpData and decoded with Encoding.Default, so the sender must
			// encode with the same code page.
			if (message == NativeMethods.WindowMessages.WM_COPYDATA)
			{
				data = default(NativeMethods.CopyDataStruct);
				data = (NativeMethods.CopyDataStruct)m.GetLParam(data.GetType());
				buffer = new byte[data.cbData];
				pointer = data.lpData;
				System.Runtime.InteropServices.Marshal.Copy(pointer, buffer, 0, data.cbData);
				text = Encoding.Default.GetString(buffer);
				if (text != null)
				{
					// The text is split like a command line and passed to the window manager, then
					// the window is restored and activated so the result is visible.
					args = Util.SplitCommandLine(text);
					WindowManager.GetInstance().ProcessArguments(args);
				}
				if (WindowState == FormWindowState.Minimized)
				{
					WindowState = FormWindowState.Normal;
				}
				Activate();
				base.WndProc(ref m);
				return;
			}
			base.WndProc(ref m);
		}
		private void sendUsBugsAndRequestsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				string url = "http://www.vendor.example/contactform/";
				Process.Start(url);
			}
			catch
			{
			}
		}
		private void helpWebToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				Process.Start("http://www.vendor.example/help/");
			}
			catch
			{
			}
		}
		private void facebookPageToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				Process.Start("https://www.facebook.com/exampleapp");
			}
			catch
			{
			}
		}
		private void followUsInTwitterToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				Process.Start("http://twitter.com/ExampleApp/");
			}
			catch
			{
			}
		}
		/// <summary>
		/// Syncs the active panel's folder, as source, with the opposite panel's folder, as target.
		/// Both must exist and have non-empty paths, or a message is shown.
		/// </summary>
		private void currentFoldersToolStripMenuItem_Click(object sender, EventArgs e)
		{
			IFileSystemItem source = formExplorer.GetCurrentFolder();
			IFileSystemItem target = formExplorer.GetOppositeFolder();
			if (source != null && target != null)
			{
				if (source.FullPath.Length != 0 && target.FullPath.Length != 0)
				{
					if (source is Local.LocalFolder)
					{
						// The desktop is refused as a sync source; other special folders pass this
						// check.
						if ((source as Local.LocalFolder).IsSpecialFolder())
						{
							string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
							if (source.FullPath == desktop)
							{
								MessageBox.Show(Languages.GetInstance().GetText("CANNOTSYNCFOLDER"), Languages.GetInstance().GetText("SYNCHRONIZE"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
								return;
							}
						}
					}
					// When both sides are cloud folders and either provider has the one name
					// tested here, synchronization is refused.
					if (source is ICloudFolder && target is ICloudFolder)
					{
						if ((source as ICloudFolder).CloudProvider.Name == "Mega" || (target as ICloudFolder).CloudProvider.Name == "Mega")
						{
							MessageBox.Show(Languages.GetInstance().GetText("MEGACONNOTSYNC"), Languages.GetInstance().GetText("SYNCHRONIZE"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							return;
						}
					}
					Sync.FormSync formSync = new Sync.FormSync();
					// The null settings argument starts a new sync with no saved settings; the
					// sync form stays open as a modeless window.
					formSync.Start(source, target, (Sync.SyncSettings)null);
					formSync.Show();
					return;
				}
				MessageBox.Show(Languages.GetInstance().GetText("CANNOTSYNCFOLDER"), Languages.GetInstance().GetText("SYNCHRONIZE"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			MessageBox.Show(Languages.GetInstance().GetText("SYNC2FOLDERS"), Languages.GetInstance().GetText("SYNCHRONIZE"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}
		private void loadSavedSynchronizationToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Dialogs.FormProRequired formPro;
			// Loading saved syncs needs an activated license; otherwise only the Pro-required
			// dialog is shown.
			if (!ProLicense.IsActivated())
			{
				formPro = new Dialogs.FormProRequired();
				formPro.ShowDialog();
				return;
			}
			Sync.FormLoadSync formLoad = new Sync.FormLoadSync();
			if (formLoad.ShowDialog() == DialogResult.OK)
			{
				Sync.FormSync formSync = new Sync.FormSync();
				formSync.Start(formLoad.GetSelectedSync(), false);
				formSync.Show();
			}
			formLoad.Dispose();
		}
		private void enterActivationCodeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// An already activated license needs confirmation before the activation dialog opens;
			// answering No leaves it unchanged.
			if (ProLicense.IsActivated())
			{
				if (MessageBox.Show(Languages.GetInstance().GetTextFormat("REACTIVATE", ProLicense.LicensedTo), Util.GetAppName() + " Pro", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
				{
					return;
				}
			}
			Dialogs.FormActivation form = new Dialogs.FormActivation();
			form.ShowDialog();
		}
		private void buyProVersionToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				Process.Start(Util.GetBuyUrl());
			}
			catch
			{
			}
		}
		/// <summary>
		/// Refreshes speeds, percentage and totals only while the status strip is visible.
		/// </summary>
		internal void UpdateTransferStatus()
		{
			if (statusStrip1.Visible)
			{
				toolStripStatusLabelSpeedUp.Text = Util.FormatSpeed(TransferManager.GetInstance().Tasks.GetUploadSpeed());
				toolStripStatusSpeedDown.Text = Util.FormatSpeed(TransferManager.GetInstance().Tasks.GetDownloadSpeed());
				// Percent is transferred over total times 100; for example 512 of 2048 bytes gives
				// 25. With 0 of 0 the result is NaN and the total label is cleared.
				double percent = ((double)TransferManager.GetInstance().Tasks.GetTransferredBytes() / (double)TransferManager.GetInstance().Tasks.GetTotalBytes()) * 100d;
				if (!double.IsNaN(percent))
				{
					try
					{
						// A non-zero byte count over a total of 0 gives infinity, so
						// Convert.ToInt32 throws and the catch leaves the display unchanged;
						// values outside the bar's range skip the bar but still update the label.
						int value = Convert.ToInt32(percent);
						if (value <= toolStripProgressBar1.Maximum && value >= toolStripProgressBar1.Minimum)
						{
							toolStripProgressBar1.Value = value;
						}
						toolStripStatusLabelTotal.Text = Languages.GetInstance().GetText("TOTAL") + ": " + Util.FormatProgress(TransferManager.GetInstance().Tasks.GetTransferredBytes(), TransferManager.GetInstance().Tasks.GetTotalBytes());
					}
					catch
					{
					}
				}
				else
				{
					toolStripStatusLabelTotal.Text = "";
				}
			}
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
		/// Builds the control tree: the toolbar sits in the top panel and the status strip in the
		/// bottom one, the status strip starts hidden, and Explore starts checked.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(FormMain));
			toolStripContainer1 = new ToolStripContainer();
			statusStrip1 = new StatusStrip();
			toolStripStatusLabelLog = new ToolStripStatusLabel();
			toolStripStatusLabelTotal = new ToolStripStatusLabel();
			toolStripProgressBar1 = new ToolStripProgressBar();
			toolStripStatusSpeedDown = new ToolStripStatusLabel();
			toolStripStatusLabelSpeedUp = new ToolStripStatusLabel();
			toolStrip1 = new ToolStrip();
			toolStripButtonExplore = new ToolStripButton();
			toolStripButtonSearch = new ToolStripButton();
			toolStripSeparator1 = new ToolStripSeparator();
			toolStripDropDownButtonSyncMenu = new ToolStripDropDownButton();
			currentFoldersToolStripMenuItem = new ToolStripMenuItem();
			toolStripMenuItem4 = new ToolStripSeparator();
			loadSavedSynchronizationToolStripMenuItem = new ToolStripMenuItem();
			toolStripButtonAccounts = new ToolStripButton();
			toolStripButtonOptions = new ToolStripButton();
			toolStripDropDownButtonView = new ToolStripDropDownButton();
			onePanelToolStripMenuItem = new ToolStripMenuItem();
			twoPanelsToolStripMenuItem = new ToolStripMenuItem();
			toolStripMenuItem1 = new ToolStripSeparator();
			newWindowToolStripMenuItem = new ToolStripMenuItem();
			toolStripDropDownButtonPro = new ToolStripDropDownButton();
			buyProVersionToolStripMenuItem = new ToolStripMenuItem();
			enterActivationCodeToolStripMenuItem = new ToolStripMenuItem();
			toolStripDropDownButtonHelp = new ToolStripDropDownButton();
			sendUsBugsAndRequestsToolStripMenuItem = new ToolStripMenuItem();
			checkUpdatesToolStripMenuItem = new ToolStripMenuItem();
			helpWebToolStripMenuItem = new ToolStripMenuItem();
			toolStripMenuItem3 = new ToolStripSeparator();
			followUsInTwitterToolStripMenuItem = new ToolStripMenuItem();
			facebookPageToolStripMenuItem = new ToolStripMenuItem();
			toolStripMenuItem2 = new ToolStripSeparator();
			aboutToolStripMenuItem = new ToolStripMenuItem();
			toolStripContainer1.BottomToolStripPanel.SuspendLayout();
			toolStripContainer1.TopToolStripPanel.SuspendLayout();
			toolStripContainer1.SuspendLayout();
			statusStrip1.SuspendLayout();
			toolStrip1.SuspendLayout();
			SuspendLayout();
			toolStripContainer1.AllowDrop = true;
			toolStripContainer1.BottomToolStripPanel.Controls.Add(statusStrip1);
			toolStripContainer1.ContentPanel.Size = new Size(929, 478);
			toolStripContainer1.Dock = DockStyle.Fill;
			toolStripContainer1.Location = new Point(0, 0);
			toolStripContainer1.Name = "toolStripContainer1";
			toolStripContainer1.Size = new Size(929, 517);
			toolStripContainer1.TabIndex = 0;
			toolStripContainer1.Text = "toolStripContainer1";
			toolStripContainer1.TopToolStripPanel.Controls.Add(toolStrip1);
			statusStrip1.Dock = DockStyle.None;
			statusStrip1.Items.AddRange(new ToolStripItem[] {
	toolStripStatusLabelLog,
	toolStripStatusLabelTotal,
	toolStripProgressBar1,
	toolStripStatusSpeedDown,
	toolStripStatusLabelSpeedUp});
			statusStrip1.Location = new Point(0, 0);
			statusStrip1.Name = "statusStrip1";
			statusStrip1.Size = new Size(315, 22);
			statusStrip1.TabIndex = 0;
			statusStrip1.Visible = false;
			toolStripStatusLabelLog.ImageAlign = ContentAlignment.MiddleLeft;
			toolStripStatusLabelLog.Name = "toolStripStatusLabelLog";
			toolStripStatusLabelLog.Size = new Size(2, 17);
			toolStripStatusLabelLog.Spring = true;
			toolStripStatusLabelLog.TextAlign = ContentAlignment.MiddleLeft;
			toolStripStatusLabelTotal.Name = "toolStripStatusLabelTotal";
			toolStripStatusLabelTotal.Size = new Size(36, 17);
			toolStripStatusLabelTotal.Text = "Total:";
			toolStripProgressBar1.Name = "toolStripProgressBar1";
			toolStripProgressBar1.Size = new Size(80, 16);
			toolStripStatusSpeedDown.AutoSize = false;
			toolStripStatusSpeedDown.Image = Resources.speed_down;
			toolStripStatusSpeedDown.ImageAlign = ContentAlignment.MiddleLeft;
			toolStripStatusSpeedDown.Name = "toolStripStatusSpeedDown";
			toolStripStatusSpeedDown.Size = new Size(90, 17);
			toolStripStatusSpeedDown.Text = "KB/s";
			toolStripStatusSpeedDown.TextAlign = ContentAlignment.MiddleLeft;
			toolStripStatusLabelSpeedUp.AutoSize = false;
			toolStripStatusLabelSpeedUp.Image = Resources.speed_up;
			toolStripStatusLabelSpeedUp.ImageAlign = ContentAlignment.MiddleLeft;
			toolStripStatusLabelSpeedUp.Name = "toolStripStatusLabelSpeedUp";
			toolStripStatusLabelSpeedUp.Size = new Size(90, 17);
			toolStripStatusLabelSpeedUp.Text = "KB/s";
			toolStripStatusLabelSpeedUp.TextAlign = ContentAlignment.MiddleLeft;
			toolStrip1.AllowDrop = true;
			toolStrip1.Dock = DockStyle.None;
			toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
			toolStrip1.Items.AddRange(new ToolStripItem[] {
	toolStripButtonExplore,
	toolStripButtonSearch,
	toolStripSeparator1,
	toolStripDropDownButtonSyncMenu,
	toolStripButtonAccounts,
	toolStripButtonOptions,
	toolStripDropDownButtonView,
	toolStripDropDownButtonPro,
	toolStripDropDownButtonHelp});
			toolStrip1.Location = new Point(3, 0);
			toolStrip1.Name = "toolStrip1";
			toolStrip1.Size = new Size(726, 39);
			toolStrip1.TabIndex = 0;
			toolStripButtonExplore.Checked = true;
			toolStripButtonExplore.CheckOnClick = true;
			toolStripButtonExplore.CheckState = CheckState.Checked;
			toolStripButtonExplore.Image = Resources.explore;
			toolStripButtonExplore.ImageScaling = ToolStripItemImageScaling.None;
			toolStripButtonExplore.ImageTransparentColor = Color.Magenta;
			toolStripButtonExplore.Name = "toolStripButtonExplore";
			toolStripButtonExplore.Size = new Size(81, 36);
			toolStripButtonExplore.Text = "Explore";
			toolStripButtonExplore.Click += new EventHandler(toolStripButtonExplore_Click);
			toolStripButtonSearch.CheckOnClick = true;
			toolStripButtonSearch.Image = Resources.search;
			toolStripButtonSearch.ImageScaling = ToolStripItemImageScaling.None;
			toolStripButtonSearch.ImageTransparentColor = Color.Magenta;
			toolStripButtonSearch.Name = "toolStripButtonSearch";
			toolStripButtonSearch.Size = new Size(78, 36);
			toolStripButtonSearch.Text = "Search";
			toolStripButtonSearch.Click += new EventHandler(toolStripButtonSearch_Click);
			toolStripSeparator1.Name = "toolStripSeparator1";
			toolStripSeparator1.Size = new Size(6, 39);
			toolStripDropDownButtonSyncMenu.DropDownItems.AddRange(new ToolStripItem[] {
	currentFoldersToolStripMenuItem,
	toolStripMenuItem4,
	loadSavedSynchronizationToolStripMenuItem});
			toolStripDropDownButtonSyncMenu.Image = Resources.synchronize;
			toolStripDropDownButtonSyncMenu.ImageScaling = ToolStripItemImageScaling.None;
			toolStripDropDownButtonSyncMenu.ImageTransparentColor = Color.Magenta;
			toolStripDropDownButtonSyncMenu.Name = "toolStripDropDownButtonSyncMenu";
			toolStripDropDownButtonSyncMenu.Size = new Size(116, 36);
			toolStripDropDownButtonSyncMenu.Text = "Synchronize";
			currentFoldersToolStripMenuItem.Image = Resources.current_folders;
			currentFoldersToolStripMenuItem.Name = "currentFoldersToolStripMenuItem";
			currentFoldersToolStripMenuItem.Size = new Size(222, 22);
			currentFoldersToolStripMenuItem.Text = "Current folders";
			currentFoldersToolStripMenuItem.Click += new EventHandler(currentFoldersToolStripMenuItem_Click);
			toolStripMenuItem4.Name = "toolStripMenuItem4";
			toolStripMenuItem4.Size = new Size(219, 6);
			loadSavedSynchronizationToolStripMenuItem.Image = Resources.load_sync;
			loadSavedSynchronizationToolStripMenuItem.Name = "loadSavedSynchronizationToolStripMenuItem";
			loadSavedSynchronizationToolStripMenuItem.Size = new Size(222, 22);
			loadSavedSynchronizationToolStripMenuItem.Text = "Load Saved Synchronization";
			loadSavedSynchronizationToolStripMenuItem.Click += new EventHandler(loadSavedSynchronizationToolStripMenuItem_Click);
			toolStripButtonAccounts.Image = Resources.accounts;
			toolStripButtonAccounts.ImageScaling = ToolStripItemImageScaling.None;
			toolStripButtonAccounts.ImageTransparentColor = Color.Magenta;
			toolStripButtonAccounts.Name = "toolStripButtonAccounts";
			toolStripButtonAccounts.Size = new Size(93, 36);
			toolStripButtonAccounts.Text = "Accounts";
			toolStripButtonAccounts.Click += new EventHandler(toolStripButtonAccounts_Click);
			toolStripButtonOptions.Image = Resources.options;
			toolStripButtonOptions.ImageScaling = ToolStripItemImageScaling.None;
			toolStripButtonOptions.ImageTransparentColor = Color.Magenta;
			toolStripButtonOptions.Name = "toolStripButtonOptions";
			toolStripButtonOptions.Size = new Size(85, 36);
			toolStripButtonOptions.Text = "Options";
			toolStripButtonOptions.Click += new EventHandler(toolStripButtonOptions_Click);
			toolStripDropDownButtonView.DropDownItems.AddRange(new ToolStripItem[] {
	onePanelToolStripMenuItem,
	twoPanelsToolStripMenuItem,
	toolStripMenuItem1,
	newWindowToolStripMenuItem});
			toolStripDropDownButtonView.Image = Resources.view;
			toolStripDropDownButtonView.ImageScaling = ToolStripItemImageScaling.None;
			toolStripDropDownButtonView.ImageTransparentColor = Color.Magenta;
			toolStripDropDownButtonView.Name = "toolStripDropDownButtonView";
			toolStripDropDownButtonView.Size = new Size(77, 36);
			toolStripDropDownButtonView.Text = "View";
			onePanelToolStripMenuItem.Image = Resources.one_panel;
			onePanelToolStripMenuItem.Name = "onePanelToolStripMenuItem";
			onePanelToolStripMenuItem.Size = new Size(143, 22);
			onePanelToolStripMenuItem.Text = "One panel";
			onePanelToolStripMenuItem.Click += new EventHandler(onePanelToolStripMenuItem_Click);
			twoPanelsToolStripMenuItem.Image = Resources.two_panels;
			twoPanelsToolStripMenuItem.Name = "twoPanelsToolStripMenuItem";
			twoPanelsToolStripMenuItem.Size = new Size(143, 22);
			twoPanelsToolStripMenuItem.Text = "Two panels";
			twoPanelsToolStripMenuItem.Click += new EventHandler(twoPanelsToolStripMenuItem_Click);
			toolStripMenuItem1.Name = "toolStripMenuItem1";
			toolStripMenuItem1.Size = new Size(140, 6);
			newWindowToolStripMenuItem.Image = Resources.new_window;
			newWindowToolStripMenuItem.Name = "newWindowToolStripMenuItem";
			newWindowToolStripMenuItem.Size = new Size(143, 22);
			newWindowToolStripMenuItem.Text = "New window";
			newWindowToolStripMenuItem.Click += new EventHandler(newWindowToolStripMenuItem_Click);
			toolStripDropDownButtonPro.BackColor = Color.Gainsboro;
			toolStripDropDownButtonPro.DropDownItems.AddRange(new ToolStripItem[] {
	buyProVersionToolStripMenuItem,
	enterActivationCodeToolStripMenuItem});
			toolStripDropDownButtonPro.Image = Resources.pro_version;
			toolStripDropDownButtonPro.ImageScaling = ToolStripItemImageScaling.None;
			toolStripDropDownButtonPro.ImageTransparentColor = Color.Magenta;
			toolStripDropDownButtonPro.Name = "toolStripDropDownButtonPro";
			toolStripDropDownButtonPro.Size = new Size(111, 36);
			toolStripDropDownButtonPro.Text = "Pro version";
			buyProVersionToolStripMenuItem.Image = Resources.buy_pro;
			buyProVersionToolStripMenuItem.Name = "buyProVersionToolStripMenuItem";
			buyProVersionToolStripMenuItem.Size = new Size(189, 22);
			buyProVersionToolStripMenuItem.Text = "Get Pro Version";
			buyProVersionToolStripMenuItem.Click += new EventHandler(buyProVersionToolStripMenuItem_Click);
			enterActivationCodeToolStripMenuItem.Image = Resources.activation_code;
			enterActivationCodeToolStripMenuItem.Name = "enterActivationCodeToolStripMenuItem";
			enterActivationCodeToolStripMenuItem.Size = new Size(189, 22);
			enterActivationCodeToolStripMenuItem.Text = "Enter Activation Code";
			enterActivationCodeToolStripMenuItem.Click += new EventHandler(enterActivationCodeToolStripMenuItem_Click);
			toolStripDropDownButtonHelp.DisplayStyle = ToolStripItemDisplayStyle.Image;
			toolStripDropDownButtonHelp.DropDownItems.AddRange(new ToolStripItem[] {
	sendUsBugsAndRequestsToolStripMenuItem,
	checkUpdatesToolStripMenuItem,
	helpWebToolStripMenuItem,
	toolStripMenuItem3,
	followUsInTwitterToolStripMenuItem,
	facebookPageToolStripMenuItem,
	toolStripMenuItem2,
	aboutToolStripMenuItem});
			toolStripDropDownButtonHelp.Image = Resources.help;
			toolStripDropDownButtonHelp.ImageScaling = ToolStripItemImageScaling.None;
			toolStripDropDownButtonHelp.ImageTransparentColor = Color.Magenta;
			toolStripDropDownButtonHelp.Name = "toolStripDropDownButtonHelp";
			toolStripDropDownButtonHelp.Size = new Size(45, 36);
			toolStripDropDownButtonHelp.Text = "Help";
			sendUsBugsAndRequestsToolStripMenuItem.Image = Resources.send_bugs;
			sendUsBugsAndRequestsToolStripMenuItem.Name = "sendUsBugsAndRequestsToolStripMenuItem";
			sendUsBugsAndRequestsToolStripMenuItem.Size = new Size(214, 22);
			sendUsBugsAndRequestsToolStripMenuItem.Text = "Send us bugs and requests";
			sendUsBugsAndRequestsToolStripMenuItem.Click += new EventHandler(sendUsBugsAndRequestsToolStripMenuItem_Click);
			checkUpdatesToolStripMenuItem.Image = Resources.check_updates;
			checkUpdatesToolStripMenuItem.Name = "checkUpdatesToolStripMenuItem";
			checkUpdatesToolStripMenuItem.Size = new Size(214, 22);
			checkUpdatesToolStripMenuItem.Text = "Check updates";
			checkUpdatesToolStripMenuItem.Click += new EventHandler(checkUpdatesToolStripMenuItem_Click);
			helpWebToolStripMenuItem.Image = Resources.help_web;
			helpWebToolStripMenuItem.Name = "helpWebToolStripMenuItem";
			helpWebToolStripMenuItem.Size = new Size(214, 22);
			helpWebToolStripMenuItem.Text = "Help - Web";
			helpWebToolStripMenuItem.Click += new EventHandler(helpWebToolStripMenuItem_Click);
			toolStripMenuItem3.Name = "toolStripMenuItem3";
			toolStripMenuItem3.Size = new Size(211, 6);
			followUsInTwitterToolStripMenuItem.Image = Resources.twitter;
			followUsInTwitterToolStripMenuItem.Name = "followUsInTwitterToolStripMenuItem";
			followUsInTwitterToolStripMenuItem.Size = new Size(214, 22);
			followUsInTwitterToolStripMenuItem.Text = "Follow us in Twitter";
			followUsInTwitterToolStripMenuItem.Click += new EventHandler(followUsInTwitterToolStripMenuItem_Click);
			facebookPageToolStripMenuItem.Image = Resources.facebook;
			facebookPageToolStripMenuItem.Name = "facebookPageToolStripMenuItem";
			facebookPageToolStripMenuItem.Size = new Size(214, 22);
			facebookPageToolStripMenuItem.Text = "Facebook page";
			facebookPageToolStripMenuItem.Click += new EventHandler(facebookPageToolStripMenuItem_Click);
			toolStripMenuItem2.Name = "toolStripMenuItem2";
			toolStripMenuItem2.Size = new Size(211, 6);
			aboutToolStripMenuItem.Image = Resources.about;
			aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			aboutToolStripMenuItem.Size = new Size(214, 22);
			aboutToolStripMenuItem.Text = "About...";
			aboutToolStripMenuItem.Click += new EventHandler(aboutToolStripMenuItem_Click);
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(929, 517);
			Controls.Add(toolStripContainer1);
			Icon = (Icon)resources.GetObject("$this.Icon");
			Name = "FormMain";
			FormClosing += new FormClosingEventHandler(FormMain_FormClosing);
			Load += new EventHandler(FormMain_Load);
			Shown += new EventHandler(FormMain_Shown);
			toolStripContainer1.BottomToolStripPanel.ResumeLayout(false);
			toolStripContainer1.BottomToolStripPanel.PerformLayout();
			toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
			toolStripContainer1.TopToolStripPanel.PerformLayout();
			toolStripContainer1.ResumeLayout(false);
			toolStripContainer1.PerformLayout();
			statusStrip1.ResumeLayout(false);
			statusStrip1.PerformLayout();
			toolStrip1.ResumeLayout(false);
			toolStrip1.PerformLayout();
			ResumeLayout(false);
		}
		/// <summary>
		/// Shows Pro in the title, then adds a separator, since "-" becomes one, and a "licensed
		/// to" item that opens the About dialog.
		/// </summary>
		private void ApplyProVersion()
		{
			Text = Util.GetAppName() + " v" + Util.GetVersion() + " Pro";
			toolStripDropDownButtonPro.DropDownItems.Add("-");
			ToolStripItemCollection items = toolStripDropDownButtonPro.DropDownItems;
			string licensedTo = Languages.GetInstance().GetTextFormat("LICENSEDTO", ProLicense.LicensedTo);
			Bitmap image = Resources.licensed;
			items.Add(licensedTo, image, (sender, e) =>
			{
				Dialogs.FormAbout form = new Dialogs.FormAbout();
				form.ShowDialog();
				form.Dispose();
			});
		}
	}
}
