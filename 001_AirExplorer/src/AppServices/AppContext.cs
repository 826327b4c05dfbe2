namespace AppServices
{
    /// <summary>
    /// What code outside the main window needs of the running program: its settings store (set
    /// at start) and how it runs.
    /// </summary>
    internal class AppContext
    {
        private static readonly AppContext instance = new AppContext();

        public static AppContext Instance
        {
            get { return instance; }
        }

        public static AppContext GetInstance()
        {
            return instance;
        }

        public AirExplorer.XmlSettings Settings { get; set; }

        /// <summary>
        /// True while running from the command line with an account that needs an interactive login.
        /// </summary>
        public bool AuthenticationRequired { get; set; }

        public bool IsTestMode { get; set; }
    }
}
