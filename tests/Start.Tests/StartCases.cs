using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AirExplorer;
using AppConfiguration;
using ApplicationLauncher;
using Localization2;

namespace Start.Tests
{
    /// <summary>
    /// The cases, each run in a process of its own (Start.Tests.exe CASE) so that the program's
    /// start folder is this folder. A case prints what it found; an exception fails it.
    /// </summary>
    public static class StartCases
    {
        [STAThread]
        public static int Main(string[] args)
        {
            switch (args[0])
            {
                case "context": Context(); break;
                case "language": Language(); break;
                case "nolanguage": NoLanguage(); break;
                case "loader": Loader(); break;
                case "password": Password(); break;
                case "passwordretry": PasswordRetry(); break;
            }
            return 0;
        }

        /// <summary>
        /// Closes every modal dialog as it opens and prints its class.
        /// </summary>
        static Timer CloseDialogs()
        {
            Timer timer = new Timer { Interval = 300 };
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (form.Modal && form.DialogResult == DialogResult.None)
                    {
                        Console.WriteLine("dialog " + form.GetType().Name);
                        form.DialogResult = DialogResult.Cancel;
                    }
                }
            };
            timer.Start();
            return timer;
        }

        static void Context()
        {
            // The window's version check goes to a closed local port instead of the vendor's site.
            CloudClient.Export.ServiceRedirect.Apply("http://www.filesapp.example/=http://127.0.0.1:9/");
            using (CloseDialogs())
            {
                MainApplicationContext context = MainApplicationContext.GetInstance();
                Form window = context.GetFirstWindow();
                Console.WriteLine("windows " + context.GetWindowCount() + " " + window.GetType().Name + " visible " + window.Visible);
                window.Close();
                Console.WriteLine("windows " + context.GetWindowCount());
            }
        }

        static void Language()
        {
            Localizer localizer = Localizer.GetInstance();
            localizer.Language = AppSettings.GetInstance().configStore.GetString("Language");
            Console.WriteLine("localized " + localizer.IsLocalized() + " " + localizer.Translate("EXPLORE"));
        }

        static void NoLanguage()
        {
            Directory.Move(Path.Combine(Application.StartupPath, "Language"), Path.Combine(Application.StartupPath, "Language.away"));
            try
            {
                Language();
            }
            finally
            {
                Directory.Move(Path.Combine(Application.StartupPath, "Language.away"), Path.Combine(Application.StartupPath, "Language"));
            }
        }

        static void Loader()
        {
            PluginManager loader = AirExplorer.Core.Kernel.Instance.Plugins;
            foreach (string name in loader.Plugins.Keys)
            {
                Console.WriteLine("plugin " + name + " " + (loader.CreateProvider(name) != null));
            }
        }

        static void Password()
        {
            XmlSettings settings = AppSettings.GetInstance().configStore;
            settings.SetValue("EnablePassword", true);
            settings.SetValue("StartupPassword", AppInfo.ComputeMd5Hash("secret"));
            using (CloseDialogs())
            {
                MainApplicationContext context = new MainApplicationContext();
                Console.WriteLine("windows " + context.GetWindowCount());
            }
        }

        /// <summary>
        /// Types a wrong password, then (once the warning is closed) the right one, in the prompt.
        /// </summary>
        static void PasswordRetry()
        {
            XmlSettings settings = AppSettings.GetInstance().configStore;
            settings.SetValue("EnablePassword", true);
            settings.SetValue("StartupPassword", AppInfo.ComputeMd5Hash("secret"));
            CloudClient.Export.ServiceRedirect.Apply("http://www.filesapp.example/=http://127.0.0.1:9/");
            string[] entries = { "wrong", "secret" };
            int entry = 0;
            // Mono fires no tick of a timer whose tick is running: one timer types, the other closes the warning.
            Timer timer = new Timer { Interval = 300 };
            timer.Tick += delegate
            {
                Form prompt = Application.OpenForms.OfType<Renci.Schemes.FormPasswordInitial>().SingleOrDefault();
                if (prompt != null && prompt.Modal && entry < entries.Length)
                {
                    prompt.Controls.OfType<TextBox>().Single().Text = entries[entry++];
                    ((Button)prompt.AcceptButton).PerformClick();
                }
            };
            timer.Start();
            using (Timer closer = new Timer { Interval = 300 })
            {
                closer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.DialogResult == DialogResult.None && !(f is Renci.Schemes.FormPasswordInitial)).ToArray())
                    {
                        Console.WriteLine("dialog " + form.GetType().Name);
                        form.DialogResult = DialogResult.Cancel;
                    }
                };
                closer.Start();
                MainApplicationContext context = new MainApplicationContext();
                timer.Stop();
                Console.WriteLine("entries " + entry + " windows " + context.GetWindowCount());
                context.GetFirstWindow()?.Close();
            }
        }
    }
}
