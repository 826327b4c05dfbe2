/*
 * Holds the program's single settings object, which the static constructor creates. That object
 * opens an XML settings store named after the lowercased product name and publishes the store to
 * the shared application context. The store asks OnSettingRequested for default values and reports
 * edits to OnSettingChanged. That handler pushes the speed-limit settings into the download and
 * upload throttles and refreshes the proxy. GetBandwidthLimit turns the stored download limit into
 * bytes per second.
 */
using System;
using System.Windows.Forms;

namespace AppConfiguration
{
	/// <summary>
	/// My application class
	/// </summary>
	class AppSettings
	{
		/// <summary>
		/// Set once by the static constructor; GetInstance only returns it and never creates one.
		/// </summary>
		private static AppSettings instance;
		
		/// <summary>
		/// Settings manager
		/// </summary>
		public AirExplorer.XmlSettings configStore;
		public bool IsLoaded, IsDirty, IsBusy, IsPaused;

		/// <summary>
		/// Gets singleton instance
		/// </summary>
		public static AppSettings GetInstance()
		{
			return instance;
		}

		public AppSettings()
		{
			this.IsLoaded = false;
			this.IsBusy = false;
			this.IsPaused = false;

			this.configStore = new AirExplorer.XmlSettings("", AppInfo.GetProductName().ToLower() + ".xml");
			// Both handlers are attached before the store is handed to the application context, so
			// code reading settings through the context gets these defaults and change reactions.
			this.configStore.ValueRequested += this.OnSettingRequested;
			this.configStore.ValueChanged += this.OnSettingChanged;
			AppServices.AppContext.Instance.Settings = this.configStore;
		}

		/// <summary>
		/// Setting manager setting changed handler
		/// </summary>
		void OnSettingChanged(object sender, AirExplorer.XmlSettings.ValueChangedEventArgs e)
		{
			// Each throttle needs both its switch and its limit. The changed key gives one of them
			// from the event, and the other is read back from the store, so toggling the switch
			// keeps the current limit and changing the limit keeps the switch.
			switch (e.Key)
			{
				// Proxy type
				case "DefailtProxyAuth":
				case "ProxyUser":
				case "ProxyPass":
					AppInfo.UpdateProxy();
					break;
				case "EnableDownloadSpeedLimit":
					// Update token bucket
					DownloadThrottle.GetInstance().Configure((bool)e.GetValue(), this.configStore.GetInt("DownloadSpeedLimit"));

					break;
				case "DownloadSpeedLimit":
					// Update token bucket
					DownloadThrottle.GetInstance().Configure(this.configStore.GetBool( "EnableDownloadSpeedLimit" ), (int)e.GetValue());

					break;
				case "EnableUploadSpeedLimit":
					// Update token bucket
					UploadThrottle.GetInstance().Configure( (bool)e.GetValue(), this.configStore.GetInt( "UploadSpeedLimit" ) );
					break;
				case "UploadSpeedLimit":
					// Update token bucket
					UploadThrottle.GetInstance().Configure(this.configStore.GetBool("EnableUploadSpeedLimit"), (int)e.GetValue());
					break;
			}
		}
		
		/// <summary>
		/// Setting value was read handler 
		/// </summary>
		void OnSettingRequested(object sender, AirExplorer.XmlSettings.ValueRequestedEventArgs e)
		{
			// Supplies the value for each key listed below when the store asks for it; for any
			// other key, e.Value is left as the store passed it.
			switch (e.Key)
			{
				case "OnePanel":
					e.Value = false;
					break;
				case "ConcurrentDownloads":
					e.Value = 9;
					break;
				case "ConcurrentDownloadsPerSite":
					e.Value = 4;
					break;
				case "ClearCompleted":
					e.Value = 1;
					break;
				case "Language":
					e.Value = System.Globalization.CultureInfo.CurrentCulture.Name;
					break;
				case "SaveLogs":
					e.Value = false;
					break;
				case "DetailedLog":
					e.Value = false;
					break;
				case "EnableCommandLine":
					e.Value = false;
					break;
				case "CommandLinePassword":
					e.Value = "";
					break;
				case "LastVersioncheck":
					e.Value = DateTime.MinValue.ToString();
					break;
				case "Retries":
					e.Value = 30;
					break;
				case "LogFolder":
					e.Value = instance.configStore.GetDataFolder();
					break;
				case "SimultaneousUploads":
					e.Value = 5;
					break;
				case "ConcurrentUploads":
					e.Value = 9;
					break;
				case "ConcurrentUploadsPerSite":
					e.Value = 4;
					break;
				case "LocalTreeVisible":
					e.Value = true;
					break;
				// Tokem bucket
				case "EnableDownloadSpeedLimit":
					e.Value = false;
					break;
				case "DownloadSpeedLimit":
					e.Value = 700;
					break;
				case "EnableUploadSpeedLimit":
					e.Value = false;
					break;
				case "UploadSpeedLimit":
					e.Value = 700;
					break;
				// Proxy type
				case "DefailtProxyAuth":
					e.Value = true;
					break;
				case "ProxyUser":
					e.Value = "";
					break;
				case "ProxyPass":
					e.Value = "";
					break;
			}
		}
		
		/// <summary>
		/// The download speed limit in bytes per second; 0 when it is off.
		/// </summary>
		public long GetBandwidthLimit()
		{
			// Multiplying by 1024L makes the product a long. For example, enabled with 700 gives
			// 700 * 1024 = 716800, and disabled gives 0 whatever the limit holds.
			return this.configStore.GetBool("EnableDownloadSpeedLimit", false) ? this.configStore.GetInt("DownloadSpeedLimit", 0) * 1024L : 0L;
		}

		static AppSettings()
		{
			instance = new AppSettings();
		}
	}
}
