using System;
using System.Collections.Generic;
using System.IO;
using AppConfiguration;

namespace CloudClient.Export
{
    public delegate void LogDelegate(Log.LogImportance importance, string message);

    public delegate void TransferProgressChangedEventHandler(object sender, TransferProgressChangedEventArgs e);

    /// <summary>
    /// The program's log: every message goes to the listeners of OnLog (the main window's status
    /// line and log view), except those marked NotLog. This run's entries are kept as LogItems for
    /// the logs window (Detailed ones only with the "DetailedLog" option on) and, with "SaveLogs"
    /// on, appended to a file in "LogFolder".
    /// </summary>
    public class Log
    {
        private static readonly Log instance = new Log();

        private readonly List<LogItem> items = new List<LogItem>();

        public static Log Instance
        {
            get { return instance; }
        }

        public event LogDelegate OnLog;

        public void DoLog(LogImportance importance, string message)
        {
            LogDelegate handler = OnLog;
            if (importance != LogImportance.NotLog && handler != null)
            {
                handler(importance, message);
            }
            var settings = AppSettings.GetInstance().configStore;
            if (importance == LogImportance.NotLog || importance == LogImportance.Detailed && !settings.GetBool("DetailedLog"))
            {
                return;
            }
            LogItem item = new LogItem(importance, message);
            lock (items)
            {
                if (importance != LogImportance.OnlyToFile)
                {
                    items.Add(item);
                }
                if (settings.GetBool("SaveLogs"))
                {
                    try
                    {
                        File.AppendAllText(Path.Combine(settings.GetString("LogFolder"), AppInfo.GetProductName() + ".log"), item.Time.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + importance + "\t" + message + Environment.NewLine);
                    }
                    catch (Exception)
                    {
                        // A log folder that cannot be written leaves the entry in this run's list only.
                    }
                }
            }
        }

        /// <summary>This run's entries, oldest first.</summary>
        public LogItem[] GetItems()
        {
            lock (items)
            {
                return items.ToArray();
            }
        }

        /// <summary>
        /// One line for an operation on a source and a destination, e.g. "SyncTask Completed  a -> b".
        /// </summary>
        public void DoLog(LogImportance importance, string operation, string state, string detail, string source, string destination)
        {
            DoLog(importance, operation + " " + state + " " + detail + " " + source + (string.IsNullOrEmpty(destination) ? "" : " -> " + destination));
        }

        /// <summary>
        /// Normal, Detailed, Status, NotLog and OnlyToFile are the program's levels; the plug-ins name
        /// their messages with the others.
        /// </summary>
        public enum LogImportance
        {
            Normal,
            Detailed,
            Status,
            NotLog,
            OnlyToFile,
            High, HIGH, Medium, medium, MID, Low, Minor, Critical, Error, error, ERROR, EXCEPTION, FAULT, Warning, Information, Info, None
        }
    }
}
