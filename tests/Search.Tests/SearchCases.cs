using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AirExplorer.Core;
using AppConfiguration;
using CloudClient.Export;
using CloudClient.Model;
using CloudClient.PanelSearch;
using FileTransfer;
using FtpSftp.Tests;
using Localization2;

namespace Search.Tests
{
    /// <summary>
    /// The main window's cases, each in a process of its own (Search.Tests.exe CASE PORT, or CASE REDIRECTS TOKEN for
    /// the stand-ins) so that the program's start folder is this folder: the account in the account list, the search
    /// view the window opens, the account's pane in the explorer. A case prints what it found; an exception fails it.
    /// </summary>
    public static class SearchCases
    {
        static AppForms.MainForm main;
        static SearchPanel panel;

        [STAThread]
        public static int Main(string[] args)
        {
            Localizer.GetInstance().Language = AppSettings.GetInstance().configStore.GetString("Language");
            if (args[0] == "trash" || args[0] == "share" || args[0] == "quota" || args[0] == "search" || args[0] == "versions" || args[0] == "collaborators")
            {
                Pane(args);
                main.Dispose();
                Environment.Exit(0);
            }
            Account account = FtpServer.AccountFor(int.Parse(args[1]));
            account.DisplayName = "ftp";
            ZALRIZO.AccountManager.GetInstance().List.Add(account);
            // The window's version check goes to a closed local port instead of the vendor's site.
            ServiceRedirect.Apply("http://www.filesapp.example/=http://127.0.0.1:9/");
            main = new AppForms.MainForm(false);
            main.Show();
            panel = Field<SearchPanel>(main, "searchPanel");
            TransferForm explorer;
            switch (args[0])
            {
                case "all":
                    Field<ToolStripButton>(main, "toolStripButtonSearch").PerformClick();
                    Search("report");
                    break;
                case "filters":
                    Field<ToolStripButton>(main, "toolStripButtonSearch").PerformClick();
                    Filter("toolStripDropDownButtonType", "Folder", null);
                    Search("report");
                    Console.WriteLine("--");
                    Filter("toolStripDropDownButtonType", "All", null);
                    // The size dialog: at least 5 bytes.
                    Filter("toolStripDropDownButtonSize", "Custom", dialog =>
                    {
                        Field<CheckBox>(dialog, "_InitializerStrategy").Checked = true;
                        Field<TextBox>(dialog, "statusStrategy").Text = "5";
                        Field<ComboBox>(dialog, "m_AdapterStrategy").SelectedIndex = 0;
                        Field<Button>(dialog, "_WriterStrategy").PerformClick();
                    });
                    Search("report");
                    Console.WriteLine("--");
                    Filter("toolStripDropDownButtonSize", "All", null);
                    // The type dialog: files ending in .txt.
                    Filter("toolStripDropDownButtonType", "Custom", dialog =>
                    {
                        Field<TextBox>(dialog, "textBox1").Text = "txt";
                        Field<Button>(dialog, "buttonOK").PerformClick();
                    });
                    Search("report");
                    Console.WriteLine("--");
                    Filter("toolStripDropDownButtonType", "All", null);
                    // The date dialog: modified up to yesterday.
                    Filter("toolStripDropDownButtonDate", "Custom", dialog =>
                    {
                        Field<CheckBox>(dialog, "_RegStrategy").Checked = true;
                        Field<DateTimePicker>(dialog, "_InvocationStrategy").Value = DateTime.Today.AddDays(-1);
                        Field<Button>(dialog, "_ConfigStrategy").PerformClick();
                    });
                    Search("report");
                    break;
                case "noaccount":
                    // No account to search: the view is usable again at once, and searches once the account is back.
                    Field<ToolStripButton>(main, "toolStripButtonSearch").PerformClick();
                    ZALRIZO.AccountManager.GetInstance().List.Clear();
                    Search("report");
                    Console.WriteLine("--");
                    ZALRIZO.AccountManager.GetInstance().List.Add(account);
                    Search("report");
                    break;
                case "folder":
                    CloudExplorerControl pane = OpenPane(account, "ROOT/docs");
                    Menu(Field<ListView>(pane, "listView"), "SEARCH");
                    Search("report");
                    break;
                case "bookmark":
                    CloudExplorerControl reports = OpenPane(account, "ROOT/docs/reports");
                    Menu(Field<ListView>(reports, "listView"), "ADDTOBOOKMARKS");
                    Bookmarks.Bookmark bookmark = Bookmarks.BookmarkStore.GetInstance().List.Single();
                    Console.WriteLine("bookmark " + bookmark.DisplayName);
                    // Opens it as its entry in the explorer's account menu does, in the right pane.
                    explorer = Field<TransferForm>(main, "explorerPanel");
                    typeof(TransferForm).GetMethod("OpenBookmark", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(explorer, new object[] { bookmark, false });
                    WaitFor(() => explorer.RightSelectedItem() is ICloudFolder && ((ICloudFolder)explorer.RightSelectedItem()).Name == "reports");
                    Console.WriteLine("opened " + ((ICloudFolder)explorer.RightSelectedItem()).Name);
                    break;
                case "open":
                    Field<ToolStripButton>(main, "toolStripButtonSearch").PerformClick();
                    Search("report-c");
                    ListView list = Field<ListView>(panel, "listViewSearch1");
                    list.Items[0].Selected = true;
                    list.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Name == "toolStripMenuItemOpenLocation").PerformClick();
                    explorer = Field<TransferForm>(main, "explorerPanel");
                    WaitFor(() => explorer.Visible && !panel.Visible && explorer.LeftSelectedItem() is ICloudFolder);
                    WaitFor(() => ((ICloudFolder)explorer.LeftSelectedItem()).Name == "2020");
                    Console.WriteLine("opened " + ((ICloudFolder)explorer.LeftSelectedItem()).Name);
                    break;
            }
            // The kernel's thread and the window's would keep the process alive. The window is disposed first:
            // Mono's finalizer of a control's paint buffer fails once the display is gone.
            main.Dispose();
            Environment.Exit(0);
            return 0;
        }

        /// <summary>The account's pane in the explorer: the pCloud account's recycle bin and share link, the MediaFire account's space and search.</summary>
        static void Pane(string[] args)
        {
            Account account = new Account { Provider = args[0] == "trash" || args[0] == "share" ? "pCloud" : args[0] == "quota" || args[0] == "search" ? "MediaFire" : "SharePoint", Name = "user@example.com" };
            if (args[0] == "trash" || args[0] == "share")
            {
                account.SetProperty("auth", Utils.ProtectString(args[2]));
            }
            else if (args[0] == "versions" || args[0] == "collaborators")
            {
                account.SetProperty("OneDriveForBusiness.AccessToken", Utils.ProtectString(args[2]));
                account.SetProperty("OneDriveForBusiness.ExpireTime", DateTime.Now.AddHours(1));
            }
            else
            {
                account.SetProperty("AccountType", Utils.ProtectString("user@example.com"));
                account.SetProperty("OauthToken", Utils.ProtectString(args[2]));
            }
            ZALRIZO.AccountManager.GetInstance().List.Add(account);
            ServiceRedirect.Apply(args[1] + ";http://www.filesapp.example/=http://127.0.0.1:9/");
            main = new AppForms.MainForm(false);
            main.Show();
            TransferForm explorer = Field<TransferForm>(main, "explorerPanel");
            explorer.OpenAccount(account, args.Length > 3 ? args[3] : "");
            WaitFor(() => Cloud(explorer) != null && Cloud(explorer).GetSelectedFolder() != null);
            CloudExplorerControl pane = Cloud(explorer);
            ListView list = Field<ListView>(pane, "listView");
            if (args[0] == "versions")
            {
                // The file's properties window, its versions tab as the plug-in hands it out.
                foreach (ListViewItem item in list.Items) item.Selected = item.Text == "v.txt";
                Menu(list, "PROPERTIES");
                CloudClient.Forms.FormFileProperties form = Application.OpenForms.OfType<CloudClient.Forms.FormFileProperties>().Single();
                TabPage tab = Field<TabControl>(form, "dispatcherTemplate").TabPages.Cast<TabPage>().Single(t => t.Tag is PropertiesPage);
                Field<TabControl>(form, "dispatcherTemplate").SelectedTab = tab;
                Application.DoEvents();
                Console.WriteLine("tab " + tab.Text + " " + Field<TextBox>(form, "m_WatcherTemplate").Text);
                ListView versions = Field<ListView>(tab.Controls[0], "listViewCollaboratos");
                foreach (ListViewItem item in versions.Items) Console.WriteLine("version " + ((FileVersion)item.Tag).Size);
                ListViewItem old = versions.Items.Cast<ListViewItem>().Single(i => ((FileVersion)i.Tag).Size == 1);
                // Download: the form the menu entry opens, with the path the save dialog returns.
                string target = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "version-" + Guid.NewGuid().ToString("N"));
                var download = new RemoteFileOpener.OpenRemoteForm();
                download.Show();
                download.BeginDownload(((ICloudFile)list.SelectedItems[0].Tag).GetVersionDownloader((FileVersion)old.Tag), (FileVersion)old.Tag, target);
                WaitFor(() => System.IO.File.Exists(target) && new System.IO.FileInfo(target).Length == 1);
                Console.WriteLine("downloaded " + System.IO.File.ReadAllBytes(target)[0]);
                old.Selected = true;
                Field<ToolStripMenuItem>(tab.Controls[0], "_restoreMenu").PerformClick();
                Console.WriteLine("restored");
            }
            else if (args[0] == "collaborators")
            {
                // The folder's properties window, its collaborators tab as the plug-in hands it out.
                foreach (ListViewItem item in list.Items) item.Selected = item.Text == "shared";
                Menu(list, "PROPERTIES");
                CloudClient.Forms.FormFolderProperties form = Application.OpenForms.OfType<CloudClient.Forms.FormFolderProperties>().Single();
                TabControl tabs = Field<TabControl>(form, "tabControl1");
                tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(t => t.Tag is PropertiesPage);
                Application.DoEvents();
                Control page = tabs.SelectedTab.Controls[0];
                ListView people = Field<ListView>(page, "listViewCollaboratos");
                foreach (string email in new[] { "ann@stub.example", "bob@stub.example" })
                {
                    Field<TextBox>(page, "textBoxEmail").Text = email;
                    Field<ComboBox>(page, "comboBoxRoles").SelectedValue = "user";
                    Field<Button>(page, "buttonAdd").PerformClick();
                }
                foreach (ListViewItem item in people.Items) Console.WriteLine("collaborator " + item.SubItems[1].Text + " " + ((Collaborator)item.Tag).Role);
                people.Items.Cast<ListViewItem>().Single(i => i.SubItems[1].Text == "ann@stub.example").Selected = true;
                people.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => "owner".Equals(i.Tag)).PerformClick();
                people.Items.Cast<ListViewItem>().Single(i => i.SubItems[1].Text == "bob@stub.example").Selected = true;
                Field<Button>(page, "buttonRemove").PerformClick();
                Console.WriteLine("changed and removed " + people.Items.Count);
            }
            else if (args[0] == "trash")
            {
                Menu(list, "TRASH");
                WaitFor(() => pane.GetSelectedFolder() is RecycleBin);
                foreach (ListViewItem item in list.Items) Console.WriteLine("entry " + item.Text);
                foreach (ListViewItem item in list.Items) item.Selected = item.Text == "back.txt";
                Menu(list, "RESTORE");
                Console.WriteLine("restored");
                Menu(list, "EMPTYTRASH");
                Console.WriteLine("emptied " + list.Items.Count);
            }
            else if (args[0] == "share")
            {
                // The folder's share link, from the pane's menu, in the window it opens.
                foreach (ListViewItem item in list.Items) item.Selected = item.Text == "Docs";
                list.ContextMenuStrip.Show(list, new System.Drawing.Point(5, 5));
                ToolStripItem share = list.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == Localizer.GetInstance().Translate("SHARELINK") + "...");
                if (!share.Available) throw new InvalidOperationException("SHARELINK is not offered");
                list.ContextMenuStrip.Close();
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += delegate
                {
                    Form form = Application.OpenForms.OfType<CloudShareDialogs.ShareLinkForm>().FirstOrDefault(f => f.Visible && Field<TextBox>(f, "textBoxLink").Text.Length > 0);
                    if (form == null) return;
                    timer.Stop();
                    Console.WriteLine("link " + Field<TextBox>(form, "textBoxLink").Text);
                    form.Close();
                };
                timer.Start();
                share.PerformClick();
            }
            else if (args[0] == "search")
            {
                panel = Field<SearchPanel>(main, "searchPanel");
                Menu(list, "SEARCH");
                Search("needle");
            }
            else
            {
                ToolStripMenuItem space = (ToolStripMenuItem)Menu(list, "SPACEINFO", false);
                space.ShowDropDown();
                Control disk = ((ToolStripControlHost)space.DropDownItems[0]).Control;
                Label total = Field<Label>(disk, "labelTotal");
                Label free = Field<Label>(disk, "labelFree");
                WaitFor(() => Field<ProgressBar>(disk, "circularProgressBar1").Style == ProgressBarStyle.Continuous && free.Text.Contains(":"));
                Console.WriteLine(total.Text + "|" + free.Text + "|" + Field<ProgressBar>(disk, "circularProgressBar1").Value);
            }
        }

        /// <summary>The account's pane in the explorer's left side, showing the folder at the path (as the pane gives it).</summary>
        static CloudExplorerControl OpenPane(Account account, string path)
        {
            TransferForm explorer = Field<TransferForm>(main, "explorerPanel");
            explorer.OpenAccount(account, path);
            WaitFor(() => Cloud(explorer) != null && Cloud(explorer).GetSelectedFolder() != null);
            return Cloud(explorer);
        }

        static CloudExplorerControl Cloud(TransferForm explorer)
        {
            TabPage page = Field<KRBTabControl.KRBTabControl>(explorer, "krbTabControlLeft").SelectedTab;
            return page == null ? null : page.Tag as CloudExplorerControl;
        }

        /// <summary>Opens the list's context menu as a right click does and clicks the entry with the given key's text.</summary>
        static ToolStripItem Menu(ListView list, string key, bool click = true)
        {
            ContextMenuStrip menu = list.ContextMenuStrip;
            menu.Show(list, new System.Drawing.Point(5, 5));
            ToolStripItem item = menu.Items.Cast<ToolStripItem>().Single(i => i.Text == Localizer.GetInstance().Translate(key));
            if (!item.Available) throw new InvalidOperationException(key + " is not offered");
            if (click)
            {
                menu.Close();
                item.PerformClick();
            }
            return item;
        }

        /// <summary>Clicks the range of one of the view's filter buttons; a dialog it opens is answered by the given action.</summary>
        static void Filter(string button, string range, Action<Form> answer)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                if (dialog != null)
                {
                    timer.Stop();
                    answer(dialog);
                }
            };
            timer.Start();
            Field<ToolStripDropDownButton>(panel, button).DropDownItems.Cast<ToolStripItem>().Single(i => i.Tag.ToString() == range).PerformClick();
            timer.Dispose();
        }

        /// <summary>Types the text into the view's box and clicks Search, as the user does; prints each result when it ends.</summary>
        static void Search(string text)
        {
            WaitFor(() => panel.Visible);
            Field<TextBox>(panel, "_textBox").Text = text;
            ToolStripButton button = Field<ToolStripButton>(panel, "buttonSearch");
            button.PerformClick();
            WaitFor(() => button.Enabled);
            foreach (ListViewItem item in Field<ListView>(panel, "listViewSearch1").Items)
            {
                Console.WriteLine("result " + ((ICloudItem)item.Tag).FullPath);
            }
        }

        static T Field<T>(object owner, string name)
        {
            for (Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) return (T)f.GetValue(owner);
            }
            throw new MissingFieldException(name);
        }

        static void WaitFor(Func<bool> done)
        {
            for (int i = 0; !done(); i++)
            {
                if (i > 1200)
                {
                    throw new TimeoutException();
                }
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }
    }
}
