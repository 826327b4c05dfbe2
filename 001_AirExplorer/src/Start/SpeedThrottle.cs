namespace AppConfiguration
{
    /// <summary>
    /// The download and upload speed limits as the settings set them (enabled, KB/s); the
    /// transfers read them from here.
    /// </summary>
    internal class DownloadThrottle
    {
        static readonly DownloadThrottle instance = new DownloadThrottle();

        public bool Enabled { get; private set; }

        public int Limit { get; private set; }

        public static DownloadThrottle GetInstance()
        {
            return instance;
        }

        public void Configure(bool enabled, int limit)
        {
            Enabled = enabled;
            Limit = limit;
        }
    }

    internal class UploadThrottle
    {
        static readonly UploadThrottle instance = new UploadThrottle();

        public bool Enabled { get; private set; }

        public int Limit { get; private set; }

        public static UploadThrottle GetInstance()
        {
            return instance;
        }

        public void Configure(bool enabled, int limit)
        {
            Enabled = enabled;
            Limit = limit;
        }
    }
}
