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
    /// The main window's search cases, each in a process of its own (Search.Tests.exe CASE PORT) so that the program's
    /// start folder is this folder: the FTP account in the account list, the search view the window opens. A case
    /// prints what it found; an exception fails it.
    /// </summary>
    public static class SearchCases
    {
        static jvTgeOIspFOJ3YdwsGB.MainForm main;
        static SearchPanel panel;

        [STAThread]
        public static int Main(string[] args)
        {
            Localizer.GetInstance().Language = AppSettings.GetInstance().configStore.GetString("Language");
            Account account = new Account { Provider = "FTP", Name = LocalServer.User + "@127.0.0.1", DisplayName = "ftp" };
            account.SetProperty("FTP.UserName", Utils.ProtectString(LocalServer.User));
            account.SetProperty("FTP.Password", Utils.ProtectString(LocalServer.Password));
            account.SetProperty("FTP.Server", Utils.ProtectString("127.0.0.1"));
            account.SetProperty("FTP.Port", args[1]);
            account.SetProperty("FTP.SSL", "False");
            account.SetProperty("FTP.Passive", "True");
            ZALRIZO.AccountManager.GetInstance().List.Add(account);
            // The window's version check goes to a closed local port instead of the vendor's site.
            ServiceRedirect.Apply("http://www.filesapp.example/=http://127.0.0.1:9/");
            main = new jvTgeOIspFOJ3YdwsGB.MainForm(false);
            main.Show();
            panel = Field<SearchPanel>(main, "searchPanel");
            switch (args[0])
            {
                case "all":
                    Field<ToolStripButton>(main, "toolStripButtonSearch").PerformClick();
                    Search("report");
                    break;
                case "folder":
                    AccountManager manager = Kernel.Instance.GetManager(account.Provider, account.Name);
                    manager.Connect();
                    manager.Provider.Roots[0].Refresh();
                    ICloudFolder docs = manager.Provider.Roots[0].GetSubfolderByName("docs");
                    main.SearchInFolder(docs);
                    Search("report");
                    break;
                case "open":
                    Field<ToolStripButton>(main, "toolStripButtonSearch").PerformClick();
                    Search("report-c");
                    ListView list = Field<ListView>(panel, "listViewSearch1");
                    list.Items[0].Selected = true;
                    list.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Name == "toolStripMenuItemOpenLocation").PerformClick();
                    TransferForm explorer = Field<TransferForm>(main, "explorerPanel");
                    WaitFor(() => explorer.Visible && !panel.Visible && explorer.LeftSelectedItem() is ICloudFolder);
                    WaitFor(() => ((ICloudFolder)explorer.LeftSelectedItem()).Name == "2020");
                    Console.WriteLine("opened " + ((ICloudFolder)explorer.LeftSelectedItem()).Name);
                    break;
            }
            // The kernel's thread and the window's would keep the process alive.
            Environment.Exit(0);
            return 0;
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
