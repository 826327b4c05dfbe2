/*
 * Starts the program either as a console command or as the single windowed instance. A first
 * argument that does not begin with "-" sends all arguments to CommandLineDispatcher and returns
 * its result. Otherwise a named mutex decides whether this is the first GUI process; if it is not,
 * ExitError hands NotifyRunningInstance to StatusBaseExpression, which delivers the arguments to
 * the running instance in a WM_COPYDATA message. Unhandled exceptions from the UI thread and the
 * app domain go through ReportError, which cleans the stack text, writes an event-log warning and
 * shows at most one error dialog per hour, guarded by s_LastErrorTime and its lock.
 */
using System;
using System.Text;
using System.Net;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using AirExplorer.Expressions;
using AirExplorer.Listeners;
using AirExplorer.Resolver;
using Renci.Instances;
using Renci.Writers;

namespace AirExplorer.Licensing
{
  static class Broadcaster
  {
    const uint WM_COPYDATA = 0x4A;

    static System.Threading.Mutex m_Mutex;
    static string[] s_Args;

    static Expressions.StatusBaseExpression.ErrorModelSchema m_ErrorHandlerDelegate = new Expressions.StatusBaseExpression.ErrorModelSchema(NotifyRunningInstance);

    [DllImport("user32.dll")]
    private static extern bool SetProcessDPIAware();

    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static int Main(string[] args)
    {
      FacadeIdentifier.InitStub();
      FacadeIdentifier.PrepareStub();

      try
      {
        // The OR adds TLS 1.1 and 1.2 to the protocols already enabled rather than replacing them;
        // the empty catch lets startup go on where setting this throws.
        ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
      }
      catch
      {

      }

      // For example "copy a b" runs in console mode, while no arguments or "-minimized" fall
      // through to the windowed branch.
      if (args.Length >= 1 && !args[0].StartsWith("-"))
      {//command line
        
        try
        {
          StatusBaseExpression.ForgotStub(-1);
          Console.OutputEncoding = Encoding.UTF8;
        }
        catch
        {
        }

        // The dispatcher's result becomes the process exit code; the windowed branch always
        // returns 0.
        return (int)CommandLineDispatcher.RunSpecification(args);
      }
      else
      {
        s_LastErrorTimeLock = new object();
        s_LastErrorTime = DateTime.MinValue;
        s_Args = args;

        // Major version 6 and above is Windows Vista and later, where SetProcessDPIAware exists.
        if (System.Environment.OSVersion.Version.Major >= 6)
          SetProcessDPIAware();

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        DicUtilsInstance.SearchIndexer().InsertIndexer();

        RuleTokenLicense.DestroyProducer(true);

        // The mutex is requested with initial ownership, so in the first instance WaitOne succeeds
        // at once because this thread already owns it; when another process holds it, WaitOne
        // gives up after one second, ExitError runs and this process returns 0.
        m_Mutex = new System.Threading.Mutex(true, "airexplorer-BCB6EDAA-1696-4801-80A1-67E0A04A69C5");

        if (m_Mutex.WaitOne(1000, true) == false)
        {
          ExitError();
          return 0;
        }

        AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrenDomain_UnhandledException);

        Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);

        RoleObserverWriter context = RoleObserverWriter.VerifyStruct();

        // When arguments were passed, ExitError runs the forwarding callback here as well, and
        // execution still continues into Application.Run below.
        if (s_Args != null && s_Args.Length != 0)
        {//file specified as parameter
          ExitError();
        }

        Application.Run(context);

        return 0;
      }

    }

    private static void ExitError()
    {
      StatusBaseExpression.InterruptStub(m_ErrorHandlerDelegate, 0);
    }

    /// <summary>
    /// Only a window for which ComputeStub returns 1 for the mutex name gets the arguments; the
    /// method returns false after sending to it and true for any other window.
    /// </summary>
    public static bool NotifyRunningInstance(IntPtr hWnd, IntPtr lParam)
    {
      if (StatusBaseExpression.ComputeStub(hWnd, "airexplorer-BCB6EDAA-1696-4801-80A1-67E0A04A69C5") == 1)
      {
        string lparamstr = "";

        // Each argument is wrapped in quotes and prefixed with a space, so {"a", "b c"} becomes
        // "a" "b c"; quotes inside an argument are not escaped.
        foreach (string arg in s_Args)
        {
          lparamstr += " \"" + arg + "\"";
        }

        // UnicodeEncoding.Default is the inherited Encoding.Default, not UTF-16, so the receiver
        // must decode with that same encoding; no terminating zero is added, the byte count
        // travels in the structure instead.
        byte[] lparambytes = UnicodeEncoding.Default.GetBytes(lparamstr);

        IntPtr p_lParam = System.Runtime.InteropServices.Marshal.AllocHGlobal(lparambytes.Length);
        System.Runtime.InteropServices.Marshal.Copy(lparambytes, 0, p_lParam, lparambytes.Length);

        // The structure gets zero, the byte count and the buffer pointer, in the layout
        // WM_COPYDATA expects.
        StatusBaseExpression.SerializerHelper copyData;
        copyData._ParamHelper = IntPtr.Zero;
        copyData.helperHelper = lparambytes.Length;
        copyData._ProcessorHelper = p_lParam;

        IntPtr ptrCopyData = System.Runtime.InteropServices.Marshal.AllocHGlobal(
          System.Runtime.InteropServices.Marshal.SizeOf(copyData));
        System.Runtime.InteropServices.Marshal.StructureToPtr(copyData, ptrCopyData, false);

        // Both unmanaged buffers are freed right after this call returns, so the receiver has to
        // have copied the data by then.
        StatusBaseExpression.ExcludeStub(hWnd, WM_COPYDATA, hWnd, ptrCopyData);

        System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrCopyData);

        System.Runtime.InteropServices.Marshal.FreeHGlobal(p_lParam);

        return false;
      }

      return true;
    }

    static object s_LastErrorTimeLock = new object();
    /// <summary>
    /// Starts at DateTime.MinValue, so the first error always opens the dialog.
    /// </summary>
    static DateTime s_LastErrorTime;

    private static void ShowErrorReportingWindow(string type, string callStack, string innerExceptionCallSTack, string ErrorMessage)
    {
      // The lock is held while the modal dialog is open, so other threads reporting errors wait,
      // and by the time they get in less than an hour has passed and their dialog is skipped; an
      // error 30 minutes after a shown one only reaches the event log.
      lock (s_LastErrorTimeLock)
      {
        if (DateTime.Now - s_LastErrorTime > new TimeSpan(1, 0, 0))
        {
          s_LastErrorTime = DateTime.Now;
          CallbackBaseExpression errDialog = new CallbackBaseExpression();
          errDialog.CallSpecification(type, callStack, innerExceptionCallSTack, ErrorMessage);
          errDialog.ShowDialog();
          errDialog.Dispose();
        }
      }
    }


    private static void ReportError(Exception ex)
    {

      string type = ex.GetType().FullName;
      string ErrorMessage = ex.Message;
      string innerExceptionCallSTack = "";

      if (ex.InnerException != null)
      {
        innerExceptionCallSTack = ex.InnerException.ToString();
        // Removes the stack-frame prefix in English and in the Spanish, Portuguese and French
        // forms that localized runtimes print.
        innerExceptionCallSTack = innerExceptionCallSTack.Replace("   at ", "");
        innerExceptionCallSTack = innerExceptionCallSTack.Replace("   en ", "");
        innerExceptionCallSTack = innerExceptionCallSTack.Replace("   em ", "");
        innerExceptionCallSTack = innerExceptionCallSTack.Replace("   à ", "");
        ErrorMessage = ErrorMessage + " inner: " + ex.InnerException.Message;
      }

      string callStack = ex.StackTrace;
      callStack = callStack.Replace("   at ", "");
      callStack = callStack.Replace("   en ", "");
      callStack = callStack.Replace("   em ", "");
      callStack = callStack.Replace("   à ", "");

      // For InvalidProgramException the reinstall hint replaces the call stack in both the dialog
      // and the event log.
      if (ex is System.InvalidProgramException)
        callStack = "Please reinstall Air Explorer";

      string eventlogmsg = type + "\r\n" + callStack + "\r\n" + innerExceptionCallSTack;

      // The first write uses the source from FacadeIdentifier.CreateStub(); if it fails,
      // "Application Error" is tried, and a second failure is ignored so the dialog still appears.
      try
      {
        EventLog log = new EventLog();
        log.Source = FacadeIdentifier.CreateStub();
        log.WriteEntry(eventlogmsg, EventLogEntryType.Warning);
      }
      catch
      {
        try
        {
          EventLog log = new EventLog();
          log.Source = "Application Error";
          log.WriteEntry(eventlogmsg, EventLogEntryType.Warning);
        }
        catch
        {

        }
      }

      ShowErrorReportingWindow(type, callStack, innerExceptionCallSTack, ErrorMessage);

    }

    static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
    {
      ReportError(e.Exception);
    }

    static void CurrenDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      ReportError((Exception)e.ExceptionObject);
    }
  }
}
