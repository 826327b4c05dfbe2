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
            Throttling.BandwidthLimiter.GetInstance().SetLimit(enabled, limit * 1024);
        }
    }

    internal class UploadThrottle
    {
        static readonly UploadThrottle instance = new UploadThrottle();

        // Starts at the saved limit, as the download throttle (Throttling.BandwidthLimiter) does.
        readonly Throttling.RateLimiter limiter = new Throttling.RateLimiter(AppSettings.GetInstance().configStore.GetBool("EnableUploadSpeedLimit", false) ? AppSettings.GetInstance().configStore.GetInt("UploadSpeedLimit", 0) * 1024L : 0, 4096);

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
            limiter.SetLimit(enabled ? limit * 1024L : 0);
        }

        public void Consume(int bytes)
        {
            limiter.Consume(bytes);
        }
    }
}
