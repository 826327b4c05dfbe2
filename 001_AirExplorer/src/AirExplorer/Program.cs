/*
 * Starts the application as a single instance guarded by a named mutex. The first instance
 * installs crash handlers, builds the main application context and runs its message loop. When
 * command-line arguments are given, or when another instance already holds the mutex, the
 * arguments are sent through WM_COPYDATA to the window tagged with the mutex name. Unhandled
 * exceptions are written to the event log and shown in a report form at most once an hour.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AppConfiguration;
using ApplicationLauncher;

namespace AirExplorer
{
    static class Program
    {
        /// <summary>
        /// Held in a static field so that the mutex stays referenced for the life of the process.
        /// </summary>
        static Mutex singleInstanceMutex = null;

        static string[] commandLineArgs;
        static object errorReportLock;
        static DateTime lastErrorReportTime;
        /// <summary>
        /// Kept static and created in the static constructor, so the delegate passed to native
        /// EnumWindows is not garbage-collected while native code may still call it.
        /// </summary>
        static NativeMethods.EnumThreadWindowsCallback enumWindowsCallback;

        [STAThread]
        static void Main(string[] args)
        {
            Program.errorReportLock = new object();
            Program.lastErrorReportTime = DateTime.MinValue;
            Program.commandLineArgs = args;

            // SetProcessDPIAware exists from Windows Vista (major version 6) on, so older systems
            // skip the call.
            if (Environment.OSVersion.Version.Major >= 6)
            {
                SetProcessDPIAware();
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            AppSettings.GetInstance().configStore.Load();
            CloudClient.Export.ServiceRedirect.Apply(AppSettings.GetInstance().configStore.GetString("ServiceRedirects", ""));
            // Created with initial ownership, but a caller whose name already exists does not get
            // ownership, so WaitOne decides. It returns true at once for the owner and false after
            // one second while another process holds the mutex.
            Program.singleInstanceMutex = new Mutex(true, "airexplorer-BCB6EDAA-1696-4801-80A1-67E0A04A69C5");
            if (Program.singleInstanceMutex.WaitOne(1000, true))
            {
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(Program.OnUnhandledException);
                Application.ThreadException += new ThreadExceptionEventHandler(Program.OnThreadException);

                MainApplicationContext context = MainApplicationContext.GetInstance();
                if (Program.commandLineArgs != null && Program.commandLineArgs.Length > 0)
                {
                    NotifyRunningInstance();
                }
                // A cancelled startup password leaves the context with no window: no loop then.
                if (context.GetWindowCount() > 0)
                {
                    Application.Run(context);
                }
            }
            else
            {
                NotifyRunningInstance();
            }
        }

        static void NotifyRunningInstance()
        {
            NativeMethods.EnumWindows(Program.enumWindowsCallback, IntPtr.Zero);
        }

        /// <summary>
        /// Called for each top-level window. A window carrying the property named by the mutex
        /// string, with value 1, receives the arguments, and returning false stops the enumeration
        /// there. Each argument is quoted and prefixed by a space, so {a.txt, my file} becomes '
        /// "a.txt" "my file"'.
        /// </summary>
        public static bool EnumWindowCallback(IntPtr hWnd, IntPtr lParam)
        {
            bool result = false;
            if (NativeMethods.GetProp(hWnd, "airexplorer-BCB6EDAA-1696-4801-80A1-67E0A04A69C5") == (IntPtr)1)
            {
                string arguments = "";
                foreach (string argument in Program.commandLineArgs)
                {
                    arguments += " \"" + argument + "\"";
                }
                // The text is encoded in the ANSI code page with no terminating zero; its length
                // travels in cbData.
                byte[] data = Encoding.Default.GetBytes(arguments);
                IntPtr dataPtr = Marshal.AllocHGlobal(data.Length);
                Marshal.Copy(data, 0, dataPtr, data.Length);
                NativeMethods.COPYDATASTRUCT copyData;
                copyData.dwData = IntPtr.Zero;
                copyData.cbData = data.Length;
                copyData.lpData = dataPtr;
                IntPtr copyDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(copyData));
                Marshal.StructureToPtr(copyData, copyDataPtr, false);
                // SendMessage returns only after the target has processed the message, so both
                // buffers can be freed right after it.
                NativeMethods.SendMessage(hWnd, NativeMethods.WM_COPYDATA, hWnd, copyDataPtr);
                Marshal.FreeHGlobal(copyDataPtr);
                Marshal.FreeHGlobal(dataPtr);
                result = false;
            }
            else
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// The lock serializes reports from several threads, and the one-hour check limits how
        /// often they appear. Starting from MinValue, the first error always shows, one 30 minutes
        /// later is skipped, and one 61 minutes later shows. The dialog is modal inside the lock,
        /// so other threads wait until it closes.
        /// </summary>
        static void ShowErrorReport(string exceptionType, string stackTrace, string innerException, string message)
        {
            lock (Program.errorReportLock)
            {
                if (DateTime.Now - Program.lastErrorReportTime > new TimeSpan(1, 0, 0))
                {
                    Program.lastErrorReportTime = DateTime.Now;
                    BugReporting.BugReportForm t_report = new BugReporting.BugReportForm();
                    t_report.ShowError(exceptionType, stackTrace, innerException, message);
                    t_report.ShowDialog();
                    t_report.Dispose();
                }
            }
        }

        /// <summary>
        /// Strips the "at" prefix of stack frames in English and its Spanish, Portuguese and French
        /// forms. It also appends the inner exception's message to the message shown.
        /// </summary>
        static void HandleException(Exception exception)
        {
            string exceptionType = exception.GetType().FullName;
            string message = exception.Message;
            string innerException = "";
            if (exception.InnerException != null)
            {
                innerException = exception.InnerException.ToString();
                innerException = innerException.Replace("   at ", "");
                innerException = innerException.Replace("   en ", "");
                innerException = innerException.Replace("   em ", "");
                innerException = innerException.Replace("   à ", "");
                message += " inner: " + exception.InnerException.Message;
            }
            string stackTrace = exception.StackTrace;
            stackTrace = stackTrace.Replace("   at ", "");
            stackTrace = stackTrace.Replace("   en ", "");
            stackTrace = stackTrace.Replace("   em ", "");
            stackTrace = stackTrace.Replace("   à ", "");
            string excInfo = exceptionType + "\r\n" + stackTrace + "\r\n" + innerException;
            // Logs under the product's own event source first and falls back to "Application
            // Error". If both fail, the failure is ignored so that the report form still appears.
            try
            {
                EventLog log = new EventLog();
                log.Source = AppInfo.GetProductName();
                log.WriteEntry(excInfo, EventLogEntryType.Warning);
            }
            catch
            {
                try
                {
                    EventLog log = new EventLog();
                    log.Source = "Application Error";
                    log.WriteEntry(excInfo, EventLogEntryType.Warning);
                }
                catch { }
            }
            ShowErrorReport(exceptionType, stackTrace, innerException, message);
        }

        static void OnThreadException(object sender, ThreadExceptionEventArgs args)
        {
            Program.HandleException(args.Exception);
        }

        static void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            Program.HandleException((Exception)args.ExceptionObject);
        }

        static Program()
        {
            Program.enumWindowsCallback = new NativeMethods.EnumThreadWindowsCallback(Program.EnumWindowCallback);
        }

        [DllImport("user32.dll", EntryPoint = "SetProcessDPIAware")]
        static extern bool SetProcessDPIAware();
    }
}
