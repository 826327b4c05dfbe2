/*
 * Runs the transfer window's two side-by-side tab strips, where each tab holds a local or cloud
 * explorer pane in its Tag and the last tab of each strip is the add-tab. Every pane is created by
 * OpenTab, which can be reached from the service panels, the add-tab menu, bookmarks or the saved
 * layout. Each pane's path, count, folder-request and close events come back to this form. They
 * keep the transfer buttons up to date, mirror navigation to the other side, open bookmarks and
 * close tabs. A timer polls the task panel, finished transfers reload any pane that shows their
 * destination, and the layout is saved and loaded as three parallel string arrays per side.
 */
using Localization2;
using Bookmarks;
using CloudClient.Model;
using CloudClient.Properties;
using AppConfiguration;
using CloudClient.AccountPanels;
using ProviderIcons;
using KRBTabControl;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace FileTransfer
{
	internal partial class TransferForm : Form
	{
		public TransferForm()
		{
			InitializeComponent();
			// Starting at 0 makes the first timer tick refresh the task panel at once.
			tickCounter = 0;
			// Cleared so that the first call to BuildAccountMenu scales the context menu images,
			// and later calls do not scale them again.
			contextMenuScaled = false;
			// The shared provider image list is scaled to this form before both tab strips use it,
			// and the "+" image marks each strip's add-tab page.
			ImageLoader.ScaleImageList(ProviderImageList.GetInstance().ImageList, this);
			krbTabControlLeft.ImageList = ProviderImageList.GetInstance().ImageList;
			krbTabControlRight.ImageList = ProviderImageList.GetInstance().ImageList;
			tabPageExAddRight.ImageIndex = ProviderImageList.GetInstance().IndexOf("+");
			tabPageExAddLeft.ImageIndex = ProviderImageList.GetInstance().IndexOf("+");
			ApplyTranslations();
			RefreshServicePanels();
			// The handler only queues work onto the form's thread, so this subscription is all the
			// constructor needs for refresh-on-completion.
			AirExplorer.Core.Kernel.Instance.Tasks.TaskEnded += OnTaskEnded;
		}


		/// <summary>
		/// A transfer completed into the folder a pane shows, or a folder below it (a folder's content):
		/// the pane shows its folder again.
		/// </summary>
		private void OnTaskEnded(AirExplorer.Core.CloudTask task)
		{
			// Failed or cancelled tasks and tasks without a destination never trigger a reload.
			if (task.State != CloudClient.TaskState.Completed || task.Destination == null)
			{
				return;
			}
			try
			{
				// BeginInvoke queues the scan on the thread that owns the form's handle, so the
				// explorer controls are touched only there. The InvalidOperationException it
				// throws when the form has no window handle is swallowed, and the event then ends
				// quietly.
				BeginInvoke(new MethodInvoker(delegate
				{
					foreach (KRBTabControl.KRBTabControl tabControl in new[] { krbTabControlLeft, krbTabControlRight })
					{
						foreach (TabPage page in tabControl.TabPages)
						{
							CloudExplorerControl cloudExplorer = page.Tag as CloudExplorerControl;
							LocalExplorerControl localExplorer = page.Tag as LocalExplorerControl;
							// A cloud pane matches only when it has a selected folder, its account
							// equals the task's account by ==, and the destination lies in its
							// current path using '/' as separator. A local pane matches only for
							// downloads, using the platform directory separator.
							if (cloudExplorer != null && cloudExplorer.GetSelectedFolder() != null && cloudExplorer.GetAccount() == task.Account && IsInFolder(task.Destination, cloudExplorer.GetCurrentPath(), '/'))
							{
								cloudExplorer.RefreshFolder();
							}
							else if (localExplorer != null && task.Operation == CloudClient.TaskOperation.Download && IsInFolder(task.Destination, localExplorer.GetCurrentPath(), System.IO.Path.DirectorySeparatorChar))
							{
								// Navigating to the path the pane already shows reloads its
								// listing.
								localExplorer.NavigateTo(localExplorer.GetCurrentPath());
							}
						}
					}
				}));
			}
			catch (InvalidOperationException)
			{
			}
		}


		/// <summary>
		/// Example with separator '/' and folder "/Docs/": the folder is trimmed to "/Docs" and "/"
		/// is added back, so "/Docs/a" matches but "/Docsx" does not. A root folder "/" trims to ""
		/// and then matches every path that starts with "/". An empty folder never matches.
		/// </summary>
		private static bool IsInFolder(string path, string folder, char separator)
		{
			return folder.Length > 0 && (path == folder || path.StartsWith(folder.TrimEnd(separator) + separator));
		}


		private void ApplyTranslations()
		{
			labelChooseServiceRight.Text = Localizer.GetInstance().Translate("CHOOSESERVICE");
			labelChooseServiceLeft.Text = Localizer.GetInstance().Translate("CHOOSESERVICE");
			toolTip.SetToolTip(buttonRightToLeft, Localizer.GetInstance().Translate("COPYTOLEFT"));
			toolTip.SetToolTip(buttonLeftToRight, Localizer.GetInstance().Translate("COPYTORIGHT"));
			toolTip.SetToolTip(checkBoxLink, Localizer.GetInstance().Translate("LINKBROWSING"));
		}


		/// <summary>
		/// Reads the selected folder of the current pane on the chosen side. It returns null when
		/// that tab's Tag is neither explorer type, as on the add-tab.
		/// </summary>
		private CloudClient.Model.IFileSystemItem GetSelectedItem(bool left)
		{
			KRBTabControl.KRBTabControl tabControl = left ? krbTabControlLeft : krbTabControlRight;
			if (tabControl.SelectedTab.Tag is CloudExplorerControl)
			{
				CloudExplorerControl cloudExplorer = (CloudExplorerControl) tabControl.SelectedTab.Tag;
				return cloudExplorer.GetSelectedFolder();
			}
			else if (tabControl.SelectedTab.Tag is LocalExplorerControl)
			{
				LocalExplorerControl localExplorer = (LocalExplorerControl) tabControl.SelectedTab.Tag;
				return localExplorer.GetSelectedFolder();
			}
			return null;
		}


		public IFileSystemItem LeftSelectedItem()
		{
			return GetSelectedItem(true);
		}


		public IFileSystemItem RightSelectedItem()
		{
			return GetSelectedItem(false);
		}


		/// <summary>
		/// Accounts opened from outside this form always go to the left strip.
		/// </summary>
		public void OpenAccount(CloudClient.Model.Account account, string path)
		{
			OpenTab(account, true, path);
		}


		public void RefreshServicePanels()
		{
			FillServicePanel(true);
			FillServicePanel(false);
		}


		/// <summary>
		/// Rebuilds one side's panel from scratch in a fixed order: the add-service button, then My
		/// Computer, then one button per stored account. An account for which SetAccount returns
		/// false is left out. The `left` value captured by the delegates decides which strip the
		/// tabs open in.
		/// </summary>
		private void FillServicePanel(bool left)
		{
			FlowLayoutPanel panel;
			AccountPanel button;
			AccountSelectedHandler accountClick = null;

			panel = left ? flowLayoutPanelLeft : flowLayoutPanelRight;
			panel.Controls.Clear();
			button = new AccountPanel();
			button.SetAccount(null);
			button.AccountSelected += new AccountSelectedHandler(OnAddServiceClick);
			panel.Controls.Add(button);
			button = new AccountPanel();
			button.ShowMyComputer();
			button.AccountSelected += new AccountSelectedHandler(delegate(Account account) {
				OpenTab(null, left, null);
			});
			panel.Controls.Add(button);
			foreach (Account storedAccount in ZALRIZO.AccountManager.GetInstance().List)
			{
				button = new AccountPanel();
				if (button.SetAccount(storedAccount))
				{
					// The account delegate is created on the first accepted account and then
					// reused for every later button on this side.
					button.AccountSelected += accountClick ?? (accountClick = delegate(Account clickaccount) {
						OpenTab(clickaccount, left, null);
					});
					panel.Controls.Add(button);
				}
			}
		}


		/// <summary>
		/// tickCounter runs 0 to 19 and wraps, so tasks refresh on ticks 0, 5, 10 and 15, which is
		/// four times per cycle. The argument is true only on tick 15, which is once per cycle. The
		/// cast assumes this form sits exactly three parents below the MainForm.
		/// </summary>
		private void timerRefresh_Tick(object sender, EventArgs e)
		{
			if (tickCounter == 0 || tickCounter == 5 || tickCounter == 10 || tickCounter == 15)
			{
				panelTasks1.RefreshTasks(tickCounter == 15);
				AppForms.MainForm mainWindow = (AppForms.MainForm) Parent.Parent.Parent;
				mainWindow.UpdateTransferStatus();
			}
			tickCounter++;
			if (tickCounter == 20)
			{
				tickCounter = 0;
			}
		}


		/// <summary>
		/// The last tab is always the add-tab. Clicking it shows the account menu, and a
		/// right-click shows only the bookmarks. A middle-click elsewhere closes the tab under the
		/// pointer, except the add-tab (the loop stops before it) and any page whose ImageIndex is
		/// 0.
		/// </summary>
		private void krbTabControl_MouseUp(object sender, MouseEventArgs e)
		{
			KRBTabControl.KRBTabControl tabControl = (KRBTabControl.KRBTabControl) sender;
			Rectangle addTabRect = tabControl.GetTabRect(tabControl.TabPages.Count - 1);
			if (addTabRect.Contains(e.Location))
			{
				BuildAccountMenu(tabControl == krbTabControlLeft, e.Button == MouseButtons.Right);
				contextMenuSelectAccount.Show(tabControl, e.Location);
			}
			else if (e.Button == MouseButtons.Middle)
			{
				for (int index = 0; index < tabControl.TabPages.Count - 1; index++)
				{
					if (tabControl.GetTabRect(index).Contains(e.Location) && tabControl.TabPages[index].ImageIndex != 0)
					{
						tabControl.TabPages.Remove(tabControl.TabPages[index]);
						break;
					}
				}
			}
			lastMouseLocation = e.Location;
		}


		/// <summary>
		/// The menu is rebuilt on every open for the side that was clicked. In full form it shows
		/// My Computer, the Bookmarks submenu, the stored accounts and then Edit accounts, with
		/// separators between the groups.
		/// </summary>
		private void BuildAccountMenu(bool leftPanel, bool bookmarksOnly)
		{
			contextMenuSelectAccount.Items.Clear();
			if (bookmarksOnly)
			{
				foreach (ToolStripItem bookmarkItem in BuildBookmarkItems(leftPanel))
				{
					contextMenuSelectAccount.Items.Add(bookmarkItem);
				}
				return;
			}

			ToolStripMenuItem localItem = new ToolStripMenuItem(AirExplorer.NativeMethods.GetSpecialFolderName(Environment.SpecialFolder.MyComputer));
			localItem.Tag = null;
			localItem.Image = IconProvider.GetInstance().GetIcon(".MYCOMPUTER", IconSize.Small).ToBitmap();
			localItem.Click += delegate(object sender, EventArgs e) {
				OpenTab(null, leftPanel, null);
			};
			contextMenuSelectAccount.Items.Add(localItem);
			contextMenuSelectAccount.Items.Add(new ToolStripSeparator());

			ToolStripMenuItem bookmarksItem = new ToolStripMenuItem(Localizer.GetInstance().Translate("BOOKMARKS"), Resources.Bookmarks);
			foreach (ToolStripItem bookmarkItem in BuildBookmarkItems(leftPanel))
			{
				bookmarksItem.DropDownItems.Add(bookmarkItem);
			}
			contextMenuSelectAccount.Items.Add(bookmarksItem);
			contextMenuSelectAccount.Items.Add(new ToolStripSeparator());

			// One handler serves every account item by reading the Account back from the clicked
			// item's Tag.
			EventHandler accountClick = delegate(object sender, EventArgs e) {
				OpenTab((Account) ((ToolStripMenuItem) sender).Tag, leftPanel, null);
			};
			foreach (Account account in ZALRIZO.AccountManager.GetInstance().List)
			{
				ToolStripMenuItem accountItem = new ToolStripMenuItem(account.DisplayName + " - " + account.Provider);
				accountItem.Tag = account;
				accountItem.Click += accountClick;
				int imageIndex = ProviderImageList.GetInstance().IndexOf(account.Provider);
				// An account whose provider has no image in the list gets no menu item at all.
				if (imageIndex >= 0)
				{
					accountItem.Image = ProviderImageList.GetInstance().ImageList.Images[imageIndex];
					contextMenuSelectAccount.Items.Add(accountItem);
				}
			}

			contextMenuSelectAccount.Items.Add(new ToolStripSeparator());
			ToolStripMenuItem editItem = new ToolStripMenuItem(Localizer.GetInstance().Translate("EDITACCOUNTS") + "...", Resources.Edit);
			editItem.Click += new EventHandler(editAccountsMenuItem_Click);
			contextMenuSelectAccount.Items.Add(editItem);
			// The flag makes menu scaling happen once for the life of the form, even though the
			// items are rebuilt on each open.
			if (!contextMenuScaled)
			{
				contextMenuScaled = true;
				ImageLoader.ScaleContextMenu(contextMenuSelectAccount);
			}
		}


		/// <summary>
		/// Returns a new list on each call, so the same bookmark items can go straight into the
		/// menu or into a submenu. Local bookmarks get the computer icon. Other bookmarks get their
		/// provider's image when one exists, and are still listed without an image when it doesn't.
		/// </summary>
		private List<ToolStripItem> BuildBookmarkItems(bool leftPanel)
		{
			List<ToolStripItem> items = new List<ToolStripItem>();
			EventHandler bookmarkClick = delegate(object sender, EventArgs e) {
				Bookmark clicked = (sender as ToolStripItem).Tag as Bookmark;
				OpenBookmark(clicked, leftPanel);
			};
			foreach (Bookmark bookmark in BookmarkStore.GetInstance().List)
			{
				ToolStripMenuItem item = new ToolStripMenuItem(bookmark.DisplayName);
				item.Tag = bookmark;
				if (bookmark.Provider == "Local")
				{
					item.Image = IconProvider.GetInstance().GetIcon(".MYCOMPUTER", IconSize.Small).ToBitmap();
				}
				else
				{
					int imageIndex = ProviderImageList.GetInstance().IndexOf(bookmark.Provider);
					if (imageIndex >= 0)
					{
						item.Image = ProviderImageList.GetInstance().ImageList.Images[imageIndex];
					}
				}
				item.Click += bookmarkClick;
				items.Add(item);
			}
			// The separator appears only when there is at least one bookmark, and the edit item
			// always ends the list.
			if (items.Count > 0)
			{
				items.Add(new ToolStripSeparator());
			}
			ToolStripMenuItem editItem = new ToolStripMenuItem(Localizer.GetInstance().Translate("EDITBOOKMARKS"));
			editItem.Image = Resources.Edit;
			editItem.Click += new EventHandler(editBookmarksMenuItem_Click);
			items.Add(editItem);
			return items;
		}


		/// <summary>
		/// Switching to a page with ImageIndex 0 is cancelled. The buttons are updated here and
		/// again after the switch by krbTabControlLeft_Selected.
		/// </summary>
		private void krbTabControlLeft_SelectedIndexChanging(object sender, KRBTabControl.KRBTabControl.SelectedIndexChangingEventArgs e)
		{
			if (e.TabPage.ImageIndex == 0)
			{
				e.Cancel = true;
			}
			UpdateTransferButtons();
		}


		private void krbTabControlRight_SelectedIndexChanging(object sender, KRBTabControl.KRBTabControl.SelectedIndexChangingEventArgs e)
		{
			if (e.TabPage.ImageIndex == 0)
			{
				e.Cancel = true;
			}
			UpdateTransferButtons();
		}


		/// <summary>
		/// A null account opens a local pane, which navigates only when the path is not empty. Any
		/// other account opens a cloud pane that starts connecting to `path`. In both cases the
		/// page goes into the chosen strip just before the add-tab and becomes selected.
		/// </summary>
		private void OpenTab(CloudClient.Model.Account account, bool left, string path)
		{
			TabPageEx page = null;
			if (account == null)
			{
				LocalExplorerControl localExplorer = new LocalExplorerControl();
				localExplorer.Location = new Point(0, 0);
				page = new TabPageEx(AirExplorer.NativeMethods.GetSpecialFolderName(Environment.SpecialFolder.MyComputer));
				page.ImageIndex = ProviderImageList.GetInstance().IndexOf("local");
				page.Font = new Font(page.Font.FontFamily, 8.25f, page.Font.Style);
				page.Tag = localExplorer;
				page.Controls.Add(localExplorer);
				localExplorer.Dock = DockStyle.Fill;
				localExplorer.PathChanged += new PathChangedHandler(OnExplorerPathChanged);
				localExplorer.CountChanged += new CountChangedHandler(OnExplorerCountChanged);
				localExplorer.FolderRequested += new FolderRequestedHandler(OnExplorerFolderRequested);
				localExplorer.CloseRequested += new Action<object>(OnExplorerCloseRequested);
				if (!string.IsNullOrEmpty(path))
				{
					localExplorer.NavigateTo(path);
				}
			}
			else
			{
				// A license counts only when the file exists, passes validation, expiration and
				// signature checks against the embedded key string, and its "uhid" feature value
				// equals HardwareId.GetId(). Any reported issue clears `licensed`.
				bool licenseExists = System.IO.File.Exists(AppSettings.GetInstance().configStore.GetLicenseFilePath());
				bool licensed = licenseExists;
				if (licenseExists)
				{
					string licenseText = System.IO.File.ReadAllText(AppSettings.GetInstance().configStore.GetLicenseFilePath());
					string publicKey = "MIIBKjCB4wYHKoZIzj0CATCB1wIBATAsBgcqhkjOPQEBAiEA/////wAAAAEAAAAAAAAAAAAAAAD///////////////8wWwQg/////wAAAAEAAAAAAAAAAAAAAAD///////////////wEIFrGNdiqOpPns+u9VXaYhrxlHQawzFOw9jvOPD4n0mBLAxUAxJ02CIbnBJNqZnjhE50mt4GffpAEIQNrF9Hy4SxCR/i85uVjpEDydwN9gS3rM6D0oTlF2JjClgIhAP////8AAAAA//////////+85vqtpxeehPO5ysL8YyVRAgEBA0IABN57je36nCXXbQJsj/oNMqLU0wVnhw2prFtEImm8btBfmUZUbJDflR7Hul/V5oeJBqP27UAG91VnsDIjrp0LJKc=";
					License license = License.Load(licenseText);
					IEnumerable<ValidationIssue> failures = LicenseCrypto.Signature(LicenseCrypto.ExpirationDate(LicenseCrypto.Validate(license)).And(), publicKey).AssertValidLicense();
					foreach (ValidationIssue failure in failures)
					{
						licensed = false;
					}
					if (licensed)
					{
						string hardwareId = HardwareId.GetId();
						if (license.ProductFeatures.GetValue("uhid") != hardwareId)
						{
							licensed = false;
						}
					}
				}
				// Without a license, a cloud pane in either strip that belongs to a different
				// Account object of the same provider blocks the new tab. For example, with
				// account A of provider X open, opening B of X shows the ADDACCOUNTSPRO dialog and
				// returns, while opening A again or an account of another provider goes ahead.
				if (!licensed)
				{
					bool sameProviderOpen = false;
					foreach (TabPageEx tab in krbTabControlLeft.TabPages)
					{
						if (tab.Tag is CloudExplorerControl)
						{
							CloudExplorerControl explorer = (CloudExplorerControl) tab.Tag;
							if (explorer != null && explorer.GetAccount() != null && !ReferenceEquals(explorer.GetAccount(), account) && explorer.GetAccount().Provider == account.Provider)
							{
								sameProviderOpen = true;
							}
						}
					}
					foreach (TabPageEx tab in krbTabControlRight.TabPages)
					{
						if (tab.Tag is CloudExplorerControl)
						{
							CloudExplorerControl explorer = (CloudExplorerControl) tab.Tag;
							if (explorer != null && explorer.GetAccount() != null && !ReferenceEquals(explorer.GetAccount(), account) && explorer.GetAccount().Provider == account.Provider)
							{
								sameProviderOpen = true;
							}
						}
					}
					if (sameProviderOpen)
					{
						Renci.Schemes.ServiceRequest dialog = new Renci.Schemes.ServiceRequest();
						dialog.OrderSpecification(Localizer.GetInstance().TranslateFormat("ADDACCOUNTSPRO", new object[] { account.Provider }));
						dialog.ShowDialog();
						return;
					}
				}
				CloudExplorerControl cloudExplorer = new CloudExplorerControl();
				cloudExplorer.Location = new Point(0, 0);
				page = new TabPageEx(account.DisplayName);
				page.ImageIndex = ProviderImageList.GetInstance().IndexOf(account.Provider);
				page.Font = new Font(page.Font.FontFamily, 8.25f, page.Font.Style);
				page.Tag = cloudExplorer;
				page.Controls.Add(cloudExplorer);
				cloudExplorer.Dock = DockStyle.Fill;
				cloudExplorer.BeginConnect(account, path);
				cloudExplorer.PathChanged += new PathChangedHandler(OnExplorerPathChanged);
				cloudExplorer.CountChanged += new CountChangedHandler(OnExplorerCountChanged);
				cloudExplorer.FolderRequested += new FolderRequestedHandler(OnExplorerFolderRequested);
				cloudExplorer.CloseRequested += new Action<object>(OnExplorerCloseRequested);
			}
			if (page != null)
			{
				KRBTabControl.KRBTabControl tabControl = left ? krbTabControlLeft : krbTabControlRight;
				// Inserting at Count - 1 keeps the add-tab as the last page.
				tabControl.TabPages.Insert(tabControl.TabPages.Count - 1, page);
				tabControl.SelectedTab = page;
			}
		}


		/// <summary>
		/// Finds the tab whose Tag is the pane that asked to close and removes it. The left strip
		/// is searched first, and only the first match is removed.
		/// </summary>
		private void OnExplorerCloseRequested(object sender)
		{
			foreach (TabPageEx page in krbTabControlLeft.TabPages)
			{
				if (page.Tag == sender)
				{
					krbTabControlLeft.TabPages.Remove(page);
					return;
				}
			}
			foreach (TabPageEx page in krbTabControlRight.TabPages)
			{
				if (page.Tag == sender)
				{
					krbTabControlRight.TabPages.Remove(page);
					return;
				}
			}
		}


		/// <summary>
		/// Any pane not found in the left strip is treated as a right-side pane, so the bookmark
		/// opens on the same side as the pane that asked for it.
		/// </summary>
		private void OnExplorerFolderRequested(object sender, Bookmark bookmark)
		{
			bool left = false;
			foreach (TabPage page in krbTabControlLeft.TabPages)
			{
				if (page.Tag == sender)
				{
					left = true;
				}
			}
			OpenBookmark(bookmark, left);
		}


		/// <summary>
		/// A bookmark with provider "Local" opens a local pane at its path. For other bookmarks, if
		/// FindAccount returns null, a message naming the bookmark's account is shown and nothing
		/// is opened.
		/// </summary>
		private void OpenBookmark(Bookmark bookmark, bool left)
		{
			if (bookmark.Provider == "Local")
			{
				OpenTab(null, left, bookmark.Path);
				return;
			}
			Account account = bookmark.FindAccount();
			if (account == null)
			{
				MessageBox.Show(Localizer.GetInstance().TranslateFormat("INVALIDBOOKMARK", new string[] { bookmark.Account }));
				return;
			}
			OpenTab(account, left, bookmark.Path);
		}


		private void OnExplorerCountChanged(int count)
		{
			UpdateTransferButtons();
		}


		/// <summary>
		/// When link browsing is on, the sender's side is found by comparing it with the left
		/// strip's selected pane, and anything else counts as right. The other side's current pane
		/// then tries the same relative move. Its own PathChanged handler is removed during that
		/// call so the move does not echo back and bounce between the panes.
		/// </summary>
		private void OnExplorerPathChanged(object sender, string path)
		{
			UpdateTransferButtons();
			if (!checkBoxLink.Checked)
			{
				return;
			}
			KRBTabControl.KRBTabControl otherTabControl;
			if (krbTabControlLeft.SelectedTab.Tag == sender)
			{
				otherTabControl = krbTabControlRight;
			}
			else
			{
				otherTabControl = krbTabControlLeft;
			}
			if (otherTabControl.SelectedTab.Tag is CloudExplorerControl)
			{
				CloudExplorerControl cloudExplorer = otherTabControl.SelectedTab.Tag as CloudExplorerControl;
				// Removing through a new delegate works because delegates compare equal by target
				// and method.
				cloudExplorer.PathChanged -= new PathChangedHandler(OnExplorerPathChanged);
				cloudExplorer.TryNavigateRelative(path);
				cloudExplorer.PathChanged += new PathChangedHandler(OnExplorerPathChanged);
				return;
			}
			if (otherTabControl.SelectedTab.Tag is LocalExplorerControl)
			{
				LocalExplorerControl localExplorer = otherTabControl.SelectedTab.Tag as LocalExplorerControl;
				localExplorer.PathChanged -= new PathChangedHandler(OnExplorerPathChanged);
				localExplorer.TryNavigateRelative(path);
				localExplorer.PathChanged += new PathChangedHandler(OnExplorerPathChanged);
			}
		}


		private void krbTabControlLeft_Selected(object sender, TabControlEventArgs e)
		{
			UpdateTransferButtons();
		}


		private void krbTabControlRight_Selected(object sender, TabControlEventArgs e)
		{
			UpdateTransferButtons();
		}


		private void buttonRightToLeft_Click(object sender, EventArgs e)
		{
			CopyBetweenPanels(krbTabControlRight, krbTabControlLeft);
		}


		private void buttonLeftToRight_Click(object sender, EventArgs e)
		{
			CopyBetweenPanels(krbTabControlLeft, krbTabControlRight);
		}


		/// <summary>
		/// Local to local does nothing. Local to cloud drops the selected local paths on the cloud
		/// pane. Cloud to local sends the selected items to the local pane's transfer target. Cloud
		/// to cloud copies the selection into the target's current folder. If either side is the
		/// add-tab, nothing matches and nothing happens.
		/// </summary>
		private void CopyBetweenPanels(KRBTabControl.KRBTabControl source, KRBTabControl.KRBTabControl target)
		{
			if (source.SelectedTab.Tag is LocalExplorerControl)
			{
				LocalExplorerControl localSource = (LocalExplorerControl) source.SelectedTab.Tag;
				if (target.SelectedTab.Tag is LocalExplorerControl)
				{
					return;
				}
				if (target.SelectedTab.Tag is CloudExplorerControl)
				{
					CloudExplorerControl cloudTarget = (CloudExplorerControl) target.SelectedTab.Tag;
					cloudTarget.DropLocalFiles(localSource.GetSelectedPaths());
				}
			}
			else if (source.SelectedTab.Tag is CloudExplorerControl)
			{
				CloudExplorerControl cloudSource = (CloudExplorerControl) source.SelectedTab.Tag;
				if (target.SelectedTab.Tag is LocalExplorerControl)
				{
					LocalExplorerControl localTarget = (LocalExplorerControl) target.SelectedTab.Tag;
					TransferTarget transferTarget = localTarget.GetTransferTarget();
					cloudSource.TransferSelectedItems(transferTarget);
					return;
				}
				if (target.SelectedTab.Tag is CloudExplorerControl)
				{
					CloudExplorerControl cloudTarget = (CloudExplorerControl) target.SelectedTab.Tag;
					cloudTarget.TransferItemsToCurrent(cloudSource.GetSelectedItems());
				}
			}
		}


		private void krbTabControl_MouseDown(object sender, MouseEventArgs e)
		{
			lastMouseLocation = e.Location;
		}


		/// <summary>
		/// Closes the pane's session or resources first, then removes all four event subscriptions
		/// so the pane no longer calls back into this form. Pages with any other Tag are left
		/// alone.
		/// </summary>
		private void DetachTab(TabPageEx page)
		{
			if (page.Tag is CloudExplorerControl)
			{
				CloudExplorerControl cloudExplorer = (CloudExplorerControl) page.Tag;
				cloudExplorer.DisconnectSession();
				cloudExplorer.PathChanged -= new PathChangedHandler(OnExplorerPathChanged);
				cloudExplorer.CountChanged -= new CountChangedHandler(OnExplorerCountChanged);
				cloudExplorer.FolderRequested -= new FolderRequestedHandler(OnExplorerFolderRequested);
				cloudExplorer.CloseRequested -= new Action<object>(OnExplorerCloseRequested);
				return;
			}
			if (page.Tag is LocalExplorerControl)
			{
				LocalExplorerControl localExplorer = (LocalExplorerControl) page.Tag;
				localExplorer.Release();
				localExplorer.PathChanged -= new PathChangedHandler(OnExplorerPathChanged);
				localExplorer.CountChanged -= new CountChangedHandler(OnExplorerCountChanged);
				localExplorer.FolderRequested -= new FolderRequestedHandler(OnExplorerFolderRequested);
				localExplorer.CloseRequested -= new Action<object>(OnExplorerCloseRequested);
			}
		}


		private void krbTabControl_TabPageClosing(object sender, KRBTabControl.KRBTabControl.SelectedIndexChangingEventArgs e)
		{
			DetachTab(e.TabPage);
		}


		/// <summary>
		/// The timer is stopped first so that no refresh tick runs while tasks stop and panes
		/// detach. The pages themselves stay in the strips.
		/// </summary>
		public void Shutdown()
		{
			timerRefresh.Enabled = false;
			panelTasks1.StopTasks();
			foreach (TabPageEx page in krbTabControlRight.TabPages)
			{
				DetachTab(page);
			}
			foreach (TabPageEx page in krbTabControlLeft.TabPages)
			{
				DetachTab(page);
			}
		}


		/// <summary>
		/// Hides the middle and right columns and gives the left column the full width. Every
		/// right-side pane (non-null Tag) is moved in front of the left add-tab. If the left strip
		/// then holds exactly one pane and the add-tab, that pane is selected.
		/// </summary>
		public void CollapseLayoutToLeft()
		{
			tableLayoutPanel1.ColumnStyles[2].Width = 0f;
			tableLayoutPanel1.ColumnStyles[2].SizeType = SizeType.Absolute;
			tableLayoutPanel1.ColumnStyles[1].Width = 0f;
			tableLayoutPanel1.ColumnStyles[1].SizeType = SizeType.Absolute;
			tableLayoutPanel1.ColumnStyles[0].Width = 100f;
			tableLayoutPanel1.ColumnStyles[0].SizeType = SizeType.Percent;
			foreach (TabPageEx page in krbTabControlRight.TabPages)
			{
				if (page.Tag != null)
				{
					krbTabControlLeft.TabPages.Insert(krbTabControlLeft.TabPages.Count - 1, page);
				}
			}
			if (krbTabControlLeft.TabPages.Count == 2)
			{
				krbTabControlLeft.SelectedIndex = 0;
			}
		}


		/// <summary>
		/// Restores 50% / 40 px / 50% columns. If the left strip has more than one page besides the
		/// add-tab, its last pane moves to the right. For example, left A, B, + becomes A, + with B
		/// placed before the right add-tab.
		/// </summary>
		public void RestoreSplitLayout()
		{
			tableLayoutPanel1.ColumnStyles[2].Width = 50f;
			tableLayoutPanel1.ColumnStyles[2].SizeType = SizeType.Percent;
			tableLayoutPanel1.ColumnStyles[1].Width = 40f;
			tableLayoutPanel1.ColumnStyles[1].SizeType = SizeType.Absolute;
			tableLayoutPanel1.ColumnStyles[0].Width = 50f;
			tableLayoutPanel1.ColumnStyles[0].SizeType = SizeType.Percent;
			if (krbTabControlLeft.TabPages.Count > 2)
			{
				krbTabControlRight.TabPages.Insert(krbTabControlRight.TabPages.Count - 1, krbTabControlLeft.TabPages[krbTabControlLeft.TabPages.Count - 2]);
				if (krbTabControlRight.TabPages.Count == 2)
				{
					krbTabControlRight.SelectedIndex = 0;
				}
			}
		}


		private void krbTabControlLeft_DragOver(object sender, DragEventArgs e)
		{
		}


		/// <summary>
		/// Hovering a drag over the add-tab (null Tag) refuses the drop. Hovering over a pane
		/// allows a move and selects that tab so its pane is shown.
		/// </summary>
		private void krbTabControlLeft_DraggingOverTab(object sender, KRBTabControl.KRBTabControl.SelectedIndexDraggingEventArgs e)
		{
			if (e.TabPage.Tag == null)
			{
				e.DragEvent.Effect = DragDropEffects.None;
				return;
			}
			e.DragEvent.Effect = DragDropEffects.Move;
			if (krbTabControlLeft.SelectedIndex != e.TabPageIndex)
			{
				krbTabControlLeft.SelectedIndex = e.TabPageIndex;
			}
		}


		/// <summary>
		/// Writes three arrays under "left" or "right" keys, one entry per pane at the same index.
		/// A cloud pane stores its account name, provider and current path. A local pane stores
		/// "local" twice and its path, or an empty path when its selected folder's FullPath starts
		/// with two backslashes. The add-tab is skipped because its Tag is null.
		/// </summary>
		private void SavePanelLayout(bool left)
		{
			List<string> accounts = new List<string>();
			List<string> providers = new List<string>();
			List<string> paths = new List<string>();
			string prefix = left ? "left" : "right";
			KRBTabControl.KRBTabControl tabControl = left ? krbTabControlLeft : krbTabControlRight;
			foreach (TabPage page in tabControl.TabPages)
			{
				if (page.Tag != null)
				{
					if (page.Tag is CloudExplorerControl)
					{
						CloudExplorerControl cloudExplorer = page.Tag as CloudExplorerControl;
						accounts.Add(cloudExplorer.GetAccount().Name);
						providers.Add(cloudExplorer.GetAccount().Provider);
						paths.Add(cloudExplorer.GetCurrentPath());
					}
					else
					{
						accounts.Add("local");
						providers.Add("local");
						LocalExplorerControl localExplorer = page.Tag as LocalExplorerControl;
						if (localExplorer.GetSelectedFolder() != null && localExplorer.GetSelectedFolder().FullPath != null && localExplorer.GetSelectedFolder().FullPath.StartsWith("\\\\"))
						{
							paths.Add("");
						}
						else
						{
							paths.Add(localExplorer.GetCurrentPath());
						}
					}
				}
			}
			AppSettings.GetInstance().configStore.SetValue(prefix + "PanelPages-accounts", accounts.ToArray());
			AppSettings.GetInstance().configStore.SetValue(prefix + "PanelPages-providers", providers.ToArray());
			AppSettings.GetInstance().configStore.SetValue(prefix + "PanelPages-path", paths.ToArray());
		}


		/// <summary>
		/// Both sides are written before the store is saved once.
		/// </summary>
		public void SaveTabLayout()
		{
			SavePanelLayout(true);
			SavePanelLayout(false);
			AppSettings.GetInstance().configStore.Save();
		}


		/// <summary>
		/// Nothing is restored when the account or provider array is missing, or when the three
		/// lengths differ. A "local" entry reopens a local pane, and an empty path leaves it
		/// unnavigated. A cloud entry whose provider and name no longer resolve to an account is
		/// skipped. Restored tabs are added after any panes already open.
		/// </summary>
		private void LoadPanelLayout(bool left)
		{
			string prefix = left ? "left" : "right";
			string[] accounts = AppSettings.GetInstance().configStore.GetStrings(prefix + "PanelPages-accounts");
			string[] providers = AppSettings.GetInstance().configStore.GetStrings(prefix + "PanelPages-providers");
			string[] paths = AppSettings.GetInstance().configStore.GetStrings(prefix + "PanelPages-path");
			if (accounts == null || providers == null)
			{
				return;
			}
			if (accounts.Length != providers.Length || providers.Length != paths.Length)
			{
				return;
			}
			for (int index = 0; index < accounts.Length; index++)
			{
				if (providers[index] == "local")
				{
					OpenTab(null, left, paths[index]);
				}
				else
				{
					Account account = ZALRIZO.AccountManager.GetInstance().GetAccount(providers[index], accounts[index]);
					if (account != null)
					{
						OpenTab(account, left, paths[index]);
					}
				}
			}
		}


		public void LoadTabLayout()
		{
			LoadPanelLayout(true);
			LoadPanelLayout(false);
		}


		private void checkBoxLink_CheckStateChanged(object sender, EventArgs e)
		{
			// The link image follows the check state each time it changes.
			if (checkBoxLink.Checked)
			{
				checkBoxLink.Image = Resources.LinkOn;
				return;
			}
			checkBoxLink.Image = Resources.LinkOff;
		}


		/// <summary>
		/// Both buttons and link browsing need a pane selected on each side. If either side shows
		/// the add-tab, all three controls are disabled.
		/// </summary>
		private void UpdateTransferButtons()
		{
			if (krbTabControlLeft.SelectedTab.Tag != null && krbTabControlRight.SelectedTab.Tag != null)
			{
				checkBoxLink.Enabled = true;
				UpdateTransferButton(krbTabControlLeft, krbTabControlRight, buttonLeftToRight);
				UpdateTransferButton(krbTabControlRight, krbTabControlLeft, buttonRightToLeft);
				return;
			}
			buttonLeftToRight.Enabled = false;
			buttonRightToLeft.Enabled = false;
			checkBoxLink.Enabled = false;
		}


		/// <summary>
		/// Follows the same pairings as CopyBetweenPanels. Local to local is always disabled, and
		/// the other pairs need a selection in the source. Cloud to local also needs the local pane
		/// to return a non-null transfer target. Other tag types leave the button unchanged.
		/// </summary>
		private void UpdateTransferButton(KRBTabControl.KRBTabControl source, KRBTabControl.KRBTabControl target, Button button)
		{
			if (source.SelectedTab.Tag is LocalExplorerControl)
			{
				LocalExplorerControl localSource = (LocalExplorerControl) source.SelectedTab.Tag;
				if (target.SelectedTab.Tag is LocalExplorerControl)
				{
					button.Enabled = false;
					return;
				}
				if (target.SelectedTab.Tag is CloudExplorerControl)
				{
					button.Enabled = localSource.HasSelectedItems();
				}
			}
			else if (source.SelectedTab.Tag is CloudExplorerControl)
			{
				CloudExplorerControl cloudSource = (CloudExplorerControl) source.SelectedTab.Tag;
				if (target.SelectedTab.Tag is LocalExplorerControl)
				{
					LocalExplorerControl localTarget = (LocalExplorerControl) target.SelectedTab.Tag;
					TransferTarget transferTarget = localTarget.GetTransferTarget();
					button.Enabled = transferTarget != null && cloudSource.HasSelectedItems();
					return;
				}
				if (target.SelectedTab.Tag is CloudExplorerControl)
				{
					button.Enabled = cloudSource.HasSelectedItems();
				}
			}
		}


		/// <summary>
		/// The account argument is ignored. After the modal accounts dialog closes, both service
		/// panels are rebuilt so that added or removed accounts appear.
		/// </summary>
		private void OnAddServiceClick(CloudClient.Model.Account account)
		{
			AirExplorer.FormAccounts dialog = new AirExplorer.FormAccounts();
			dialog.ShowDialog();
			RefreshServicePanels();
		}


		private void editAccountsMenuItem_Click(object sender, EventArgs e)
		{
			// Same steps as the add-service button, reached from the account menu.
			AirExplorer.FormAccounts dialog = new AirExplorer.FormAccounts();
			dialog.ShowDialog();
			RefreshServicePanels();
		}


		/// <summary>
		/// No refresh follows because the bookmark menus are rebuilt each time they open. The
		/// dialog is disposed when it closes.
		/// </summary>
		private static void editBookmarksMenuItem_Click(object sender, EventArgs e)
		{
			using (FormManageBookmarks form = new FormManageBookmarks())
			{
				form.ShowDialog();
			}
		}
	}
}
