/*
 * Implements a Yandex Disk cloud provider: it obtains OAuth tokens, reads quota and the account
 * login, builds the disk and recycle-bin roots, and sends authorized REST requests for the other
 * classes. DoLogin tries three things in order: the stored access token while it is unexpired,
 * then a refresh-token grant, then an interactive browser login checked with a random state value.
 * GetAccessToken is called before every request and re-runs DoLogin when the token is empty or
 * past tokenExpiry. AccessToken, tokenExpiry and LoggedAccount are therefore state shared by all
 * these paths. Long server-side operations return a status link, which WaitForConfirmation polls.
 */
using CloudClient.Export;
using CloudClient.Model;
using CloudClient.Platform;
using CloudClient.Plugins;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace CloudYandex
{
	[PluginName("Yandex")]
	[PluginDescription("Yandex plugin")]
	public class CloudProviderYandex : ICloudProvider
	{
		private string AccessToken = "";
		private string Username = "";

		/// <summary>
		/// Local time after which the cached AccessToken counts as stale; DateTime.MinValue when
		/// the account stores no expiry.
		/// </summary>
		internal DateTime tokenExpiry;

		static internal string clientId = "YOUR_CLIENT_ID";
		static internal string clientSecret = "YOUR_CLIENT_SECRET";
		static internal string redirectUri = "https://oauth.yandex.ru/verification_code";
		static internal string authEndpoint = HttpUtility.UrlEncode("https://oauth.yandex.ru/verification_code");

		/// <summary>
		/// Returns a usable token while holding a lock on this instance. When the account is
		/// flagged Reloaded, the token and expiry are read again from its properties and the flag
		/// is cleared, so each reload is applied once. A non-empty, unexpired token is returned as
		/// is. Anything else goes through DoLogin, which may refresh the token or open the login
		/// window.
		/// </summary>
		internal string GetAccessToken()
		{
			lock (this)
			{
				if (LoggedAccount != null)
				{
					if (LoggedAccount.Reloaded)
					{
						LoggedAccount.Reloaded = false;
						AccessToken = Utils.UnProtectString(LoggedAccount.GetPropertyString("access_token", ""));
						tokenExpiry = (DateTime)LoggedAccount.GetProperty("expire_time", DateTime.MinValue);
					}
				}

				if (AccessToken.Length > 0 && tokenExpiry > DateTime.Now)
				{
					return AccessToken;
				}

				DoLogin(LoggedAccount);
				return AccessToken;
			}
		}

		public CloudProviderYandex()
			: base()
		{
			Name = "Yandex";

			Icon16x16 = Properties.Resources._16x16;
			Icon32x32 = Properties.Resources._32x32;
			Icon48x48 = Properties.Resources._48x48;
		}

		/// <summary>
		/// Plain cast of a deserialized JSON array; any other value throws InvalidCastException.
		/// </summary>
		static internal ArrayList AsArrayList(object obj)
		{
			return (ArrayList)obj;
		}

		public override void EditParameters(Account account)
		{
		}

		/// <summary>
		/// Calls RefreshQuota after login so that Username holds the server login before it becomes
		/// the account name; returns null when login fails.
		/// </summary>
		public override Account AddAccount()
		{
			LoggedAccount = new Account();
			LoggedAccount.Provider = "Yandex";

			if (DoLogin(LoggedAccount))
			{
				RefreshQuota();
				LoggedAccount.Name = Username;
				return LoggedAccount;
			}

			return null;
		}

		/// <summary>
		/// Exchanges a refresh token, passed as gottenCode, for a new access token, expiry and
		/// refresh token, and stores them on LoggedAccount in protected form. The expiry is now
		/// plus expires_in seconds, so 3600 gives one hour from now. Any network, parse or
		/// missing-key failure returns false, which lets DoLogin fall back to the interactive
		/// login.
		/// </summary>
		private bool AcquireAccessTokenAndRefreshToken(string gottenCode)
		{
			try
			{
				using (WebClient client = new WebClient())
				{
					Log.Instance.DoLog(Log.LogImportance.Info, Name + " obtaining tokens ...");

					client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
					client.Encoding = Encoding.UTF8;

					string response = client.UploadString(
							   "https://oauth.yandex.ru/token",
							   "grant_type=refresh_token&refresh_token=" + gottenCode +
							   "&client_id=" + clientId +
							   "&client_secret=" + clientSecret);

					JavaScriptSerializer js = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

					var data = js.Deserialize<Dictionary<string, object>>(response);
					AccessToken = data["access_token"].ToString();
					var refreshToken = data["refresh_token"].ToString();
					var expiresIn = int.Parse(data["expires_in"].ToString());
					tokenExpiry = DateTime.Now + new TimeSpan(0, 0, expiresIn);

					LoggedAccount.SetProperty("access_token", Utils.ProtectString(GetAccessToken()), false);
					LoggedAccount.SetProperty("expire_time", tokenExpiry, false);
					LoggedAccount.SetProperty("refresh_token", Utils.ProtectString(refreshToken), true);
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// LoggedAccount is rebound to the given account first, because the refresh and interactive
		/// steps read and write LoggedAccount rather than the parameter.
		/// </summary>
		public override bool DoLogin(Account account)
		{
			LoggedAccount = account;

			{
				AccessToken = Utils.UnProtectString(account.GetPropertyString("access_token", ""));
				tokenExpiry = (DateTime)account.GetProperty("expire_time", DateTime.MinValue);

				if (AccessToken.Length > 0 && tokenExpiry > DateTime.Now)
					return true;
			}

			//Try to use refresh token.
			string refreshToken = Utils.UnProtectString(account.GetPropertyString("refresh_token", ""));
			if (refreshToken.Length > 0)
				if (AcquireAccessTokenAndRefreshToken(refreshToken))
					return true;

			//Open login shell.
			return FullAuthenticate();
		}

		/// <summary>
		/// Opens the login page and inspects each visited URL for the verification page carrying a
		/// code. The code is exchanged for tokens inside the callback. The tokens reach the fields
		/// and the account only after DoAuthLogin returns and loginTokens holds access_token.
		/// </summary>
		private bool FullAuthenticate()
		{
			Dictionary<string, string> loginTokens = new Dictionary<string, string>();
			byte[] stateBytes = new byte[4];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				rng.GetBytes(stateBytes);
			// Four random bytes read as an unsigned integer give a decimal state string in the
			// range 0 to 4294967295.
			string state = BitConverter.ToUInt32(stateBytes, 0).ToString();
			string LoginURL = "https://oauth.yandex.ru/authorize?response_type=code&redirect_uri=" + authEndpoint
				+ "&client_id=" + clientId
				+ "&state=" + state
				+ "&force_confirm=1";
			String username = LoggedAccount.Name;
			if (! string.IsNullOrEmpty(username)) LoginURL += "&login_hint=" + HttpUtility.UrlEncode(username);

			PlatformUtils.DoAuthLogin(LoginURL, Name, 500, 636, delegate (string url)
			{
				try
				{
					if (url.Contains("https://oauth.yandex.ru/verification_code") &&
						url.Contains("&code="))
					{
						var uri = new Uri(url);
						var queryParams = HttpUtility.ParseQueryString(uri.Query);
						var code = queryParams["code"];

						var returnedState = queryParams["state"];
						// Ordinal check; a missing state parameter yields null and fails it, so
						// that URL is ignored.
						if (!string.Equals(returnedState, state, StringComparison.Ordinal))
							return false;

						using (WebClient client = new WebClient())
						{
							client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
							client.Encoding = Encoding.UTF8;

							string response = client.UploadString(
									   "https://oauth.yandex.ru/token",
									   "client_id=" + clientId +
									   "&client_secret=" + clientSecret +
									   "&redirect_uri=" + HttpUtility.UrlEncode(redirectUri) +
									   "&code=" + code + "&grant_type=authorization_code");

							JavaScriptSerializer js = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

							var data = js.Deserialize<Dictionary<string, object>>(response);

							loginTokens.Add("access_token", data["access_token"].ToString());
							loginTokens.Add("expires_in", data["expires_in"].ToString());
							loginTokens.Add("refresh_token", data["refresh_token"].ToString());
						}
						// The callback returns true only once all three tokens are in loginTokens;
						// any exception, including a missing key, returns false.
						return true;
					}

					return false;
				}
				catch
				{
					return false;
				}

			}, false, Properties.Resources.loginico);

			if (loginTokens != null)
				if (loginTokens.ContainsKey("access_token"))
				{
					AccessToken = loginTokens["access_token"];
					var expiresIn = int.Parse(loginTokens["expires_in"]);
					tokenExpiry = DateTime.Now + new TimeSpan(0, 0, expiresIn);

					LoggedAccount.SetProperty("access_token", Utils.ProtectString(AccessToken), false);
					LoggedAccount.SetProperty("expire_time", tokenExpiry, false);
					var refreshToken = loginTokens["refresh_token"];
					LoggedAccount.SetProperty("refresh_token", Utils.ProtectString(refreshToken), false);
					return true;
				}

			return false;
		}

		/// <summary>
		/// Builds the roots in a fixed order, with the disk root at index 0 and the recycle bin at
		/// index 1; RecycleBinFile.Restore reads Roots[0] as the disk root. RefreshQuota runs first
		/// so that Username is set for the root folder. A failed root refresh returns false and
		/// keeps the empty list, while an exception sets _Roots to null.
		/// </summary>
		public override bool Initialize()
		{
			try
			{
				_Roots = new List<ICloudFolder>();

				RefreshQuota();


				YandexDiskFolders.YandexFolder yandexRoot = new YandexDiskFolders.YandexFolder("/", Username, this);
				if (!yandexRoot.Refresh())
					return false;
				_Roots.Add(yandexRoot);

				_Roots.Add(new RecycleFolders.YandexRecycleBin(this));

				return true;
			}
			catch
			{
				_Roots = null;
				return false;
			}
		}

		/// <summary>
		/// Refreshes bytes available on quota.
		/// </summary>
		public override bool RefreshQuota()
		{
			string json = "";
			try
			{
				using (var client = new WebClient())
				{
					client.Headers.Add("Authorization", "OAuth " + GetAccessToken());

					json = client.DownloadString("https://cloud-api.yandex.net/v1/disk");

					var js = new JavaScriptSerializer();
					js.MaxJsonLength = int.MaxValue;

					var data = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(json);

					// Available is total minus used: total_space 10000 and used_space 2500 give
					// 7500. If a later step fails, Quota keeps its new value.
					Quota = long.Parse(data["total_space"].ToString());
					var quotaUsed = long.Parse(data["used_space"].ToString());
					Available = Quota - quotaUsed;

					data = data["user"] as Dictionary<string, object>;

					Username = (string)data["login"];
				}
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Gets root folder identified by ID.
		/// </summary>
		internal ICloudFolder FindRoot(string id)
		{
			foreach (ICloudFolder f in _Roots)
			{
				if (f.Id == id)
					return f;
			}

			return null;
		}

		public override List<HashEnum> SupportedHashes
		{
			get
			{
				return new List<HashEnum> { HashEnum.MD5, HashEnum.SHA256 };
			}
		}

		public override bool SupportsFeature(CloudFeatures feature)
		{
			// Only the two hash features return true; every other feature, listed or not, returns
			// false.
			switch (feature)
			{
				case CloudFeatures.MD5:
				case CloudFeatures.Sha256:
					return true;
				case CloudFeatures.CloudFileLink:
				case CloudFeatures.DistributiveItemLink:
				case CloudFeatures.OpenInWebBrowser:
				case CloudFeatures.ShareLink:
					return false;
			}
			return false;
		}

		/// <summary>
		/// Resets recycle bin content... should be call when any modification happens
		/// </summary>
		internal void ResetRecycleBins()
		{
			foreach (ICloudFolder f in _Roots)
			{
				if (f is RecycleBin)
				{
					f.ResetContent();
				}
			}
		}

		/// <summary>
		/// tipo is the path under /v1/disk/, and query must already be URL-encoded (a leading "?" of
		/// the callers is dropped, as the service would not read the first parameter). Methods other
		/// than GET send an empty body. WebClient throws on error status codes, so callers see
		/// failures as exceptions.
		/// </summary>
		internal string SendRequest(string tipo, string query, string method = "GET")
		{
			using (WebClient client = new WebClient())
			{
				client.Headers.Add("Authorization", "OAuth " + GetAccessToken());
				client.Encoding = Encoding.UTF8;

				// The comparison is exact and case-sensitive, so any other string, "get" included,
				// takes the UploadString path.
				if (method == "GET")
					return client.DownloadString("https://cloud-api.yandex.net/v1/disk/" + tipo + "?" + query.TrimStart('?'));
				else
					return client.UploadString("https://cloud-api.yandex.net/v1/disk/" + tipo + "?" + query.TrimStart('?'), method, "");
			}
		}

		/// <summary>
		/// Combines two URI components.
		/// </summary>
		internal static string CombineUrl(string folderId, string name)
		{
			if (folderId == null || name == null)
				throw new ArgumentNullException(folderId == null ? nameof(folderId) : nameof(name));

			if (name.Length == 0)
				return folderId;

			if (folderId.Length == 0)
				return name;

			// A separator is added only when folderId does not already end in one: ("/", "a")
			// gives "/a" and ("/docs", "a") gives "/docs/a".
			if (folderId[folderId.Length - 1] != '/')
				return folderId + '/' + name;
			else
				return folderId + name;
		}

		/// <summary>
		/// Polls a status link until the body contains "success" (returns true) or "failed"
		/// (returns false). Each round adds 500 ms to the sleep until it reaches 4000 ms, so the
		/// waits run 1000, 1500 and so on up to 4000 ms, then stay at 4000 ms. Nothing limits the
		/// number of rounds; any exception ends the loop with false.
		/// </summary>
		internal bool WaitForConfirmation(string link)
		{
			bool result = false;
			int delay = 500;
			while (!result)
			{
				try
				{
					using (var client = new WebClient())
					{
						client.Headers.Add("Authorization", "OAuth " + GetAccessToken());
						client.Encoding = Encoding.UTF8;

						var str = client.DownloadString(link);

						if (str.Contains("success"))
						{
							result = true;
							break;
						}
						else if (str.Contains("failed"))
						{
							break;
						}
					}

					if (delay < 4000)
						delay += 500;
					Thread.Sleep(delay);
				}
				catch
				{
					break;
				}
			}
			return result;
		}
	}
}
