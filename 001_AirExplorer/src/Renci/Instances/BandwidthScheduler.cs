/*
 * Keeps one process-wide schedule and pushes the limits it yields into the upload and download
 * throttles. The schedule is loaded from bandwidth.xml in the data folder when the static instance
 * is created. Each limit comes from the schedule if forcing is on; otherwise from the fixed limit
 * in the settings if that is enabled; otherwise from the schedule if the scheduler setting is on;
 * otherwise it is 0. ApplyLimits reconfigures a throttle only when its limit differs, so repeated
 * calls log only real changes.
 */
using System.IO;
using AirExplorer.Properties;
using AppConfiguration;
using CloudClient.Export;

namespace Renci.Instances
{
    class BandwidthScheduler
    {
        private BandwidthTables m_Tables;
        /// <summary>
        /// Set only by LoadTables; while it is true, the speed-limit settings are ignored.
        /// </summary>
        private bool m_ForceScheduler;
        /// <summary>
        /// Created by a static initializer, so the constructor's file read happens before the class
        /// is first used.
        /// </summary>
        private static BandwidthScheduler s_Instance = new BandwidthScheduler();
        private static BandwidthScheduler s_Override;
        internal static bool CallAdvisableDatabase() { return s_Override == null; }
        #region Properties
        [System.Runtime.CompilerServices.SpecialName]
        public BandwidthTables GetTables()
        {
            return m_Tables;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void SetTables(BandwidthTables tables)
        {
            m_Tables = tables;
            ApplyLimits();
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static BandwidthScheduler GetInstance()
        {
            return s_Instance;
        }
        #endregion

        /// <summary>
        /// Does not apply limits; they take effect only after SetTables, LoadTables or ApplyLimits
        /// is called.
        /// </summary>
        public BandwidthScheduler()
        {
            this.m_ForceScheduler = false;
            var localPath = Path.Combine(AppSettings.GetInstance().configStore.GetDataFolder(), "bandwidth.xml");
            this.m_Tables = BandwidthTables.PrintIssuer(localPath);
        }

        /// <summary>
        /// When force is true the schedule wins over the fixed limits in the settings until this
        /// is called again with false.
        /// </summary>
        public void LoadTables(string path, bool force)
        {
            this.m_ForceScheduler = force;
            // SetTables already applies the limits, so the ApplyLimits call below repeats
            // it; that is harmless because nothing changes when the limits already match.
            this.SetTables(BandwidthTables.PrintIssuer(path));
            this.ApplyLimits();
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetUploadLimit()
        {
            if (this.m_ForceScheduler)
                return this.GetTables().RegisterIssuer();

            var bandwidthLimit = 0;
            if (AppSettings.GetInstance().configStore.GetBool("EnableUploadSpeedLimit"))
                bandwidthLimit = AppSettings.GetInstance().configStore.GetInt("UploadSpeedLimit");
            else if (AppSettings.GetInstance().configStore.GetBool("EnableBandwidthScheduller", false))
                bandwidthLimit = this.GetTables().RegisterIssuer();

            return bandwidthLimit;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetDownloadLimit()
        {
            if (this.m_ForceScheduler)
                return this.GetTables().NewIssuer();

            int downloadLimit = 0;
            if (AppSettings.GetInstance().configStore.GetBool("EnableDownloadSpeedLimit"))
                downloadLimit = AppSettings.GetInstance().configStore.GetInt("DownloadSpeedLimit");
            else if (AppSettings.GetInstance().configStore.GetBool("EnableBandwidthScheduller", false))
                downloadLimit = this.GetTables().NewIssuer();

            return downloadLimit;
        }

        /// <summary>
        /// A limit of 0 or less disables the throttle. Positive values are KB/s, so a limit of 500
        /// is logged as the formatted speed of 512000 bytes.
        /// </summary>
        public void ApplyLimits()
        {
            var bandwidthLimit = this.GetUploadLimit();
            if (UploadThrottle.GetInstance().GetLimit() != bandwidthLimit)
            {
                UploadThrottle.GetInstance().Configure(bandwidthLimit > 0, bandwidthLimit);
                Log.Instance.DoLog(Log.LogImportance.Normal, $"Changing upload speed limit to {(bandwidthLimit <= 0 ? "unlimited" : AppInfo.FormatSpeed(bandwidthLimit * 1024L))}");
            }

            var downloadLimit = this.GetDownloadLimit();
            if (DownloadThrottle.GetInstance().GetLimit() != downloadLimit)
            {
                DownloadThrottle.GetInstance().Configure(downloadLimit > 0, downloadLimit);
                Log.Instance.DoLog(Log.LogImportance.Normal, $"Changing download speed limit to {(downloadLimit <= 0 ? "Unlimited" : AppInfo.FormatSpeed(downloadLimit * 1024L))}");
            }
        }
    }
}
