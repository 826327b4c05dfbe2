namespace CloudClient.Export
{
    public delegate void LogDelegate(Log.LogImportance importance, string message);

    public delegate void TransferProgressChangedEventHandler(object sender, TransferProgressChangedEventArgs e);

    /// <summary>
    /// The program's log: every message goes to the listeners of OnLog (the main window's status
    /// line and log view), except those marked NotLog.
    /// </summary>
    public class Log
    {
        private static readonly Log instance = new Log();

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
