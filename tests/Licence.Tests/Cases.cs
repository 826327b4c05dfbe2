using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AppConfiguration;
using ApplicationLauncher;

namespace Licence.Tests
{
    /// <summary>
    /// The cases, each run in a process of its own (Licence.Tests.exe CASE [REDIRECTS]); a case prints
    /// what it found, an exception fails it.
    /// </summary>
    public static class Cases
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length > 1)
            {
                CloudClient.Export.ServiceRedirect.Apply(args[1]);
            }
            switch (args[0])
            {
                case "check": Check(); break;
                case "window": Window(); break;
                case "activate": Activate(); break;
                case "errors": Errors(); break;
                case "about": About(); break;
            }
            return 0;
        }

        /// <summary>
        /// Answers every modal dialog as it opens: prints its class and (message boxes) its text, lets
        /// <paramref name="answer"/> act on it, then cancels it.
        /// </summary>
        static System.Windows.Forms.Timer CloseDialogs(Action<Form> answer = null)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (form.Modal && form.DialogResult == DialogResult.None && form.Visible)
                    {
                        Console.WriteLine("dialog " + form.GetType().Name + " " + string.Join(" ", form.Controls.Cast<Control>().Select(c => c.Text)).Replace("\n", " "));
                        answer?.Invoke(form);
                        form.DialogResult = DialogResult.Cancel;
                    }
                }
            };
            timer.Start();
            return timer;
        }

        static object Call(Type type, object target, string name, params object[] args)
        {
            return type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance).Invoke(target, args);
        }

        /// <summary>The licence as the window, the accounts dialog and the online check see it.</summary>
        static void Check()
        {
            bool expired;
            DateTime expiration;
            Console.WriteLine("check " + LicenseChecker.CheckLicense(out expired, out expiration) + " expired " + expired + " " + expiration.ToString("yyyy-MM-dd"));
            Console.WriteLine("accounts " + Call(typeof(AirExplorer.FormAccounts), new AirExplorer.FormAccounts(), "IsLicenseValid"));
            if (File.Exists(AppSettings.GetInstance().configStore.GetLicenseFilePath()))
            {
                LicenseChecker.CheckLicenseState();
            }
            Console.WriteLine("licensed " + LicenseChecker.IsLicensed() + " " + LicenseChecker.GetEdition());
        }

        /// <summary>The main window from a clean start; waits for its version check.</summary>
        static void Window()
        {
            AppSettings.GetInstance().configStore.SetValue("LastVersioncheck", DateTime.MinValue.ToString());
            using (CloseDialogs())
            {
                MainApplicationContext context = MainApplicationContext.GetInstance();
                AppForms.MainForm window = (AppForms.MainForm)context.GetFirstWindow();
                for (int i = 0; i < 50 && window.NewVersionUrl == null; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(100);
                }
                Console.WriteLine("newversion " + window.NewVersionUrl);
                Console.WriteLine("lastexpiredmsg " + (AppSettings.GetInstance().configStore.GetString("LastExpiredMsg", DateTime.MinValue.ToString()) != DateTime.MinValue.ToString()));
                window.Close();
            }
        }

        /// <summary>The activation dialog's request for a code, as its OK button starts it.</summary>
        static void Activate()
        {
            using (Form form = (Form)Activator.CreateInstance(typeof(AppSettings).Assembly.GetType("CloudClient.ActivationForm"), true))
            {
                DoWorkEventArgs work = new DoWorkEventArgs("AAAA-BBBB-CCCC");
                Call(form.GetType(), form, "backgroundWorker1_DoWork", null, work);
                Console.WriteLine("result " + work.Result);
            }
            Console.WriteLine("licensefile " + File.Exists(AppSettings.GetInstance().configStore.GetLicenseFilePath()) + " licensed " + LicenseChecker.IsLicensed());
        }

        /// <summary>The about dialog of the free edition.</summary>
        static void About()
        {
            using (AirExplorer.Properties.AboutForm form = new AirExplorer.Properties.AboutForm())
            {
                foreach (string name in new[] { "labelVersion", "labelLicense", "labelValidUntil" })
                {
                    Console.WriteLine(name + " [" + ((Label)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Text + "]");
                }
            }
        }

        /// <summary>Two unhandled errors in a row, as Program's handlers pass them on.</summary>
        static void Errors()
        {
            Type program = typeof(AirExplorer.Program);
            // As Program.Main sets them before it installs the handlers.
            program.GetField("errorReportLock", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new object());
            program.GetField("lastErrorReportTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, DateTime.MinValue);
            using (CloseDialogs(form =>
            {
                if (form is BugReporting.BugReportForm)
                {
                    Call(form.GetType(), form, "SendButton_Click", null, EventArgs.Empty);
                }
            }))
            {
                for (int i = 0; i < 2; i++)
                {
                    try
                    {
                        throw new InvalidOperationException("failure " + i);
                    }
                    catch (Exception exception)
                    {
                        Call(program, null, "HandleException", exception);
                    }
                }
            }
        }
    }
}
