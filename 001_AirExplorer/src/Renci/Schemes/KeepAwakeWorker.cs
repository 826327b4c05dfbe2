/*
 * Keeps Windows from going to sleep while activity is being reported. A background thread starts
 * in the constructor and checks about every five seconds. If ReportActivity was called within the
 * last five seconds, it asks the system to stay awake; otherwise it releases that request. Stop
 * ends the loop and wakes the thread at once.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Renci.Schemes
{
    #region class KeepAwakeWorker

    internal class KeepAwakeWorker
    {
        #region private

        // Fields

        private DateTime _lastActivity;
        private readonly Thread m_worker;
        private bool _stopRequested;

        #endregion private

        #region public

        // Constructor

        public KeepAwakeWorker()
        {
            _lastActivity = DateTime.MinValue;
            _stopRequested = false;
            m_worker = new Thread(Run);
            //https://docs.microsoft.com/en-us/dotnet/api/system.threading.thread.isbackground?view=netframework-4.7.2
            //https://stackoverflow.com/questions/2268612/how-do-threads-start-and-run-in-the-background
            m_worker.IsBackground = true;
            // Starts the thread during construction. Because it is a background thread, it does
            // not keep the process alive on exit.
            m_worker.Start();
        }

        /// <summary>
        /// Only records the time. The worker acts on it at its next pass, which can be up to five
        /// seconds later.
        /// </summary>
        public void ReportActivity()
        {
            _lastActivity = DateTime.Now;
        }

        public void Stop()
        {
            _stopRequested = true;
            lock (_syncRoot)
            {
                Monitor.PulseAll(_syncRoot);
            }
        }

        #endregion public

        private readonly object _syncRoot = new object();

        private void Run()
        {
            // True while this thread holds the system awake, so the release call is made only
            // once, when activity stops.
            bool executing = false;

            while (!_stopRequested)
            {
                // With _lastActivity at MinValue, nothing is held until the first ReportActivity
                // call.
                if (DateTime.Now - _lastActivity < new TimeSpan(0, 0, 5))
                {
                    // ES_CONTINUOUS keeps this requirement in force until this thread calls again.
                    // For example, with activity at 10:00:00, a pass at 10:00:03 sees 3 s and
                    // holds, and a pass at 10:00:08 sees 8 s and releases.
                    SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS | EXECUTION_STATE.ES_SYSTEM_REQUIRED); // prevent going to sleep
                    executing = true;
                }
                else
                {
                    if (executing == true)
                    {
                        // Passing ES_CONTINUOUS alone clears the system-required flag set above.
                        SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS); // allow PC to sleep
                        executing = false;
                    }
                }
                lock (_syncRoot)
                {
                    if (!_stopRequested)
                    {
                        // Returns after five seconds or at once when Stop pulses, so a
                        // stop takes effect without the full delay.
                        Monitor.Wait(_syncRoot, TimeSpan.FromSeconds(5));
                    }
                }
            }
        }

        //EXECUTION_STATE (uint)
        [FlagsAttribute]
        public enum EXECUTION_STATE : uint
        {
            ES_AWAYMODE_REQUIRED = 0x00000040,
            ES_CONTINUOUS = 0x80000000,
            ES_DISPLAY_REQUIRED = 0x00000002,
            ES_SYSTEM_REQUIRED = 0x00000001
        }

        //DLL: https://docs.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-setthreadexecutionstate
        [DllImport("Kernel32.dll", EntryPoint = "SetThreadExecutionState", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE spec);
    }

    #endregion class KeepAwakeWorker
}
