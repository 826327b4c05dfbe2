using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AirExplorer;
using CloudClient.Export;
using CloudClient.Model;
using Stubs;
using ZALRIZO;

namespace Accounts.Tests
{
    /// <summary>
    /// The cases, each run in a process of its own (Accounts.Tests.exe CASE) from this folder with a
    /// per-user folder of its own. A case opens the accounts dialog and answers the dialogs it opens
    /// as a user would, step by step, through their own buttons; it prints each dialog it saw and the
    /// accounts as the program reads them back from Accounts.xml. An exception fails it.
    /// </summary>
    public static class AccountsCases
    {
        [STAThread]
        public static int Main(string[] args)
        {
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
            Localization2.Localizer.GetInstance().Language = AppConfiguration.AppSettings.GetInstance().configStore.GetString("Language");
            switch (args[0])
            {
                case "add": Add(); break;
                case "addcancel": AddCancelled(); break;
                case "limit": Limit(); break;
                case "edit": Edit(); break;
                case "remove": Remove(); break;
                case "move": Move(); break;
                case "exportbuttons": ExportButtons(); break;
                case "exportimport": ExportImport(args[1]); break;
                case "importid": ImportId(args[1]); break;
                case "open": Open(); break;
                case "savepassword": SavePassword(); break;
            }
            PrintStore();
            return 0;
        }

        /// <summary>The accounts as the program loads them at its next start.</summary>
        static void PrintStore()
        {
            foreach (Account account in new AccountManager().List)
            {
                Console.WriteLine("stored " + account.Provider + "|" + account.Name + "|" + account.DisplayName + "|" + account.Description
                    + "|" + string.Join(",", account.Properties.Keys.OrderBy(k => k).Select(k => k + "=" + Value(account, k))));
            }
        }

        static string Value(Account account, string key)
        {
            string value = account.Properties[key].ToString();
            string plain = Utils.UnProtectString(value);
            return plain.Length > 0 ? plain : value;
        }

        /// <summary>A modal dialog's message (the message box keeps it in a field of its own).</summary>
        static string Message(Form form)
        {
            FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            return field != null ? (string)field.GetValue(form) : string.Join(" ", form.Controls.OfType<Label>().Select(l => l.Text));
        }

        static void Click(Form form, string button)
        {
            ((Button)form.Controls[button]).PerformClick();
        }

        /// <summary>
        /// Opens the accounts dialog and runs the steps in order: each waits for a visible dialog of its
        /// class and acts on it from the dialog's message loop. Every dialog that opens is printed.
        /// </summary>
        static void Run(params Tuple<string, Action<Form>>[] steps)
        {
            Queue<Tuple<string, Action<Form>>> queue = new Queue<Tuple<string, Action<Form>>>(steps);
            HashSet<Form> seen = new HashSet<Form>();
            Timer timer = new Timer { Interval = 200 };
            int idle = 0;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToArray())
                {
                    if (seen.Add(form))
                    {
                        Console.WriteLine("dialog " + form.GetType().Name + " " + Message(form));
                    }
                }
                if (++idle > 150)
                {
                    Console.WriteLine(queue.Count == 0 ? "steps done, dialogs still open" : "no " + queue.Peek().Item1 + " opened");
                    Environment.Exit(2);
                }
                if (queue.Count == 0)
                {
                    return;
                }
                // The topmost dialog is the last one opened that is still shown.
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.DialogResult == DialogResult.None);
                if (top != null && top.GetType().Name == queue.Peek().Item1)
                {
                    idle = 0;
                    Action<Form> action = queue.Dequeue().Item2;
                    top.BeginInvoke(new Action(() => action(top)));
                }
            };
            timer.Start();
            using (FormAccounts form = new FormAccounts())
            {
                form.ShowDialog();
            }
            timer.Dispose();
            if (queue.Count > 0)
            {
                throw new Exception("steps left: " + queue.Peek().Item1);
            }
        }

        static Tuple<string, Action<Form>> Step(string dialog, Action<Form> action)
        {
            return Tuple.Create(dialog, action);
        }

        /// <summary>The accounts dialog's rows as shown, then the dialog closed.</summary>
        static Tuple<string, Action<Form>> Close()
        {
            return Step("FormAccounts", form =>
            {
                foreach (ListViewItem item in ((ListView)form.Controls["listView1"]).Items)
                {
                    Console.WriteLine("row " + string.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)) + (item.Selected ? " selected" : ""));
                }
                Click(form, "buttonClose");
            });
        }

        static Tuple<string, Action<Form>> Press(string button, int select = -1)
        {
            return Step("FormAccounts", form =>
            {
                if (select >= 0)
                {
                    ((ListView)form.Controls["listView1"]).Items[select].Selected = true;
                }
                Click(form, button);
            });
        }

        /// <summary>The provider picker's choice, as a click on the provider's icon hands it.</summary>
        static Tuple<string, Action<Form>> Pick(string provider)
        {
            return Step("AddAccountForm2", form => form.GetType().GetMethod("SelectProvider", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { provider }));
        }

        static Tuple<string, Action<Form>> Answer(string dialog, DialogResult result)
        {
            return Step(dialog, form => form.DialogResult = result);
        }

        /// <summary>The MediaFire stand-in in this process, the plug-in's addresses pointed at it.</summary>
        static MediaFireServer MediaFire()
        {
            MediaFireServer server = new MediaFireServer(Path.Combine(Path.GetTempPath(), "accounts-mediafire-" + Guid.NewGuid().ToString("N")));
            server.Start();
            ServiceRedirect.Apply("https://api.mediafire.com/=" + server.BaseUrl + ";https://www.mediafire.com/=" + server.BaseUrl);
            return server;
        }

        static Tuple<string, Action<Form>> SignIn(string password)
        {
            return Step("FormLoginMediaFire", form =>
            {
                form.Controls["textBoxLogin"].Text = MediaFireServer.Email;
                form.Controls["textBoxPassword"].Text = password;
                Click(form, "btnOk");
            });
        }

        /// <summary>No accounts: the dialog starts the add by itself; MediaFire's own sign-in.</summary>
        static void Add()
        {
            MediaFire();
            Run(Pick("MediaFire"), SignIn(MediaFireServer.Password), Close());
        }

        /// <summary>The provider's sign-in cancelled: nothing is saved and the dialog says so.</summary>
        static void AddCancelled()
        {
            MediaFire();
            Run(Pick("MediaFire"), Answer("FormLoginMediaFire", DialogResult.Cancel), Answer("MessageBoxForm", DialogResult.OK), Close());
        }

        /// <summary>A second account of a provider in the free edition.</summary>
        static void Limit()
        {
            MediaFire();
            Run(Press("buttonAdd"), Pick("MediaFire"), Answer("ServiceRequest", DialogResult.Cancel), Close());
        }

        /// <summary>Display name and description, then the provider's own parameters (FTP's server dialog).</summary>
        static void Edit()
        {
            Run(Press("buttonEdit", 1),
                Step("FormEditAccount", form =>
                {
                    Console.WriteLine("parameters " + form.Controls["buttonParameters"].Visible);
                    form.Controls["textBoxDisplayName"].Text = "Backup server";
                    form.Controls["textBoxDescription"].Text = "nightly";
                    Click(form, "buttonParameters");
                }),
                Step("FormLoginFTP", form =>
                {
                    form.Controls["textBoxServer"].Text = "ftp.example.net";
                    ((NumericUpDown)form.Controls["numericUpDownPort"]).Value = 2121;
                    Click(form, "btnOk");
                }),
                Step("FormEditAccount", form => Click(form, "buttonOK")),
                Close());
        }

        /// <summary>Removes the first row after the question is answered Yes.</summary>
        static void Remove()
        {
            Run(Press("buttonRemove", 0), Answer("MessageBoxForm", DialogResult.Yes), Close());
        }

        /// <summary>The first row down, then the last row up.</summary>
        static void Move()
        {
            Run(Press("buttonDown", 0), Close());
            Run(Press("buttonUp", 2), Close());
        }

        /// <summary>Export and import without a licence.</summary>
        static void ExportButtons()
        {
            Run(Press("buttonExport"), Answer("ServiceRequest", DialogResult.Cancel), Press("buttonImport"), Answer("ServiceRequest", DialogResult.Cancel), Close());
        }

        static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>A click on an account's link in a pane's start page.</summary>
        static void OpenFrom(object explorer, string pane, string displayName)
        {
            foreach (Control panel in ((Control)Field(explorer, pane)).Controls)
            {
                if (((Control)Field(panel, "labelAccountName")).Text == displayName)
                {
                    panel.GetType().GetMethod("LinkLabelHost_LinkClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { null, null });
                }
            }
        }

        /// <summary>
        /// The main window's panes list the stored accounts: one opened in the left pane, a second of
        /// the same provider in the right pane (the free edition refuses it), then one of another provider.
        /// </summary>
        static void Open()
        {
            MediaFire();
            CloudClient.Export.ServiceRedirect.Apply("http://www.filesapp.example/=http://127.0.0.1:9/");
            Timer timer = AnswerDialogs(DialogResult.Cancel);
            Form window = ApplicationLauncher.MainApplicationContext.GetInstance().GetFirstWindow();
            object explorer = Field(window, "explorerPanel");
            OpenFrom(explorer, "flowLayoutPanelLeft", "Site A");
            OpenFrom(explorer, "flowLayoutPanelRight", "Site B");
            OpenFrom(explorer, "flowLayoutPanelRight", "user@example.com");
            foreach (string pane in new[] { "krbTabControlLeft", "krbTabControlRight" })
            {
                foreach (TabPage page in ((TabControl)Field(explorer, pane)).TabPages)
                {
                    Console.WriteLine("tab " + pane + " " + page.Text);
                }
            }
            window.Close();
            timer.Dispose();
        }

        /// <summary>Prints and answers every dialog as it opens.</summary>
        static Timer AnswerDialogs(DialogResult result)
        {
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal && f.DialogResult == DialogResult.None).ToArray())
                {
                    Console.WriteLine("dialog " + form.GetType().Name + " " + Message(form));
                    form.DialogResult = result;
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Behind the licence check: the store's export to a password file, then the accounts removed,
        /// an import with a wrong password, with the right one, and the same file imported again.
        /// </summary>
        static void ExportImport(string file)
        {
            Timer timer = AnswerDialogs(DialogResult.OK);
            AccountManager store = AccountManager.GetInstance();
            store.ExportAccounts(file, "export secret");
            foreach (Account account in store.List.ToArray())
            {
                store.RemoveAccount(account.Name, account.Provider);
            }
            Console.WriteLine("import wrong");
            store.ImportAccounts(file, "wrong");
            Console.WriteLine("accounts " + store.List.Count);
            Console.WriteLine("import right");
            store.ImportAccounts(file, "export secret");
            Console.WriteLine("accounts " + store.List.Count);
            Console.WriteLine("import again");
            store.ImportAccounts(file, "export secret");
            Console.WriteLine("accounts " + store.List.Count);
            timer.Dispose();
        }

        /// <summary>The store saved with the first account's password kept ("Save password") and the second's not, then read back.</summary>
        static void SavePassword()
        {
            AccountManager store = AccountManager.GetInstance();
            store.List[0].Password = "kept";
            store.List[0].SavePassword = true;
            store.List[1].Password = "not kept";
            store.Save();
            foreach (Account account in new AccountManager().List)
            {
                Console.WriteLine("password " + account.Name + "=" + account.Password);
            }
        }

        /// <summary>Behind the licence check: the store's account exported and removed, another added with its Id, then the export imported.</summary>
        static void ImportId(string file)
        {
            Timer timer = AnswerDialogs(DialogResult.OK);
            AccountManager store = AccountManager.GetInstance();
            store.ExportAccounts(file, "export secret");
            Account exported = store.List.Single();
            store.RemoveAccount(exported.Name, exported.Provider);
            store.Add(new Account { Provider = "FTP", Name = "b.example.org", Id = exported.Id });
            store.ImportAccounts(file, "export secret");
            Console.WriteLine("ids " + store.List.Select(account => account.Id).Distinct().Count() + " of " + store.List.Count);
            timer.Dispose();
        }
    }
}
