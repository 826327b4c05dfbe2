namespace AppConfiguration
{
    /// <summary>
    /// The download and upload speed limits as the settings set them (enabled, KB/s), handed to
    /// the limiters the transfers consume through.
    /// </summary>
    internal class DownloadThrottle
    {
        static readonly DownloadThrottle instance = new DownloadThrottle();

        int limit;

        public static DownloadThrottle GetInstance()
        {
            return instance;
        }

        /// <summary>The limit in KB/s as last configured; 0 when it is off.</summary>
        public int GetLimit()
        {
            return limit;
        }

        public void Configure(bool enabled, int limit)
        {
            this.limit = enabled ? limit : 0;
            Throttling.BandwidthLimiter.GetInstance().SetLimit(enabled, limit * 1024);
        }
    }

    internal class UploadThrottle
    {
        static readonly UploadThrottle instance = new UploadThrottle();

        // Starts at the saved limit, as the download throttle (Throttling.BandwidthLimiter) does.
        readonly Throttling.RateLimiter limiter = new Throttling.RateLimiter(AppSettings.GetInstance().configStore.GetBool("EnableUploadSpeedLimit", false) ? AppSettings.GetInstance().configStore.GetInt("UploadSpeedLimit", 0) * 1024L : 0, 4096);

        int limit;

        public static UploadThrottle GetInstance()
        {
            return instance;
        }

        /// <summary>The limit in KB/s as last configured; 0 when it is off.</summary>
        public int GetLimit()
        {
            return limit;
        }

        public void Configure(bool enabled, int limit)
        {
            this.limit = enabled ? limit : 0;
            limiter.SetLimit(enabled ? limit * 1024L : 0);
        }

        public void Consume(int bytes)
        {
            limiter.Consume(bytes);
        }
    }
}
