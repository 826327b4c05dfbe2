/*
 * Connects a storage-provider plugin to the MediaFire web API, sending requests with WebClient and
 * reading the JSON replies with JavaScriptSerializer. Logging in signs the email, password, app ID
 * and API key with SHA1 to get a session token, which is treated as valid for nine minutes. The
 * _sessionid property logs in again when the token is missing or expired, so every API call here
 * goes through it. If the stored credentials are missing or rejected, a login dialog is shown on
 * the UI thread.
 */
using AirExplorer;
using CloudClient.Export;
using CloudClient.Model;
using CloudClient.Plugins;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using CloudMediaFire;
using MediaFire.Files;
using CloudMediaFire.Properties;

namespace CloudClientCloudMediaFire
{
	[PluginName("MediaFire"), PluginDescription("MediaFire plugin")]
	public class CloudProviderMediaFire : ICloudProvider
	{
		/// <summary>
		/// Set from the account's email in RefreshQuota; AddAccount uses it as the account name.
		/// </summary>
		private string _username;

		private string _sessionID;

		/// <summary>
		/// Starts at MinValue in the constructor, so the first read of _sessionid always triggers a
		/// login.
		/// </summary>
		private DateTime _sessionExpiration;

		internal DateTime _sessionExpirationDate;

		internal static string _apiKey = "YOUR_MEDIAFIRE_API_KEY";

		internal static string _appID = "YOUR_MEDIAFIRE_APP_ID";

		internal static WebClient sWebClient;

		private Account account;

		private DateTime _lastRequestTime = DateTime.MinValue;

		/// <summary>
		/// Reads through _sessionid, so calling this can start a login.
		/// </summary>
		internal string GetSessionToken()
		{
			return this._sessionid;
		}

		internal DateTime GetLastRequestTime()
		{
			return this._lastRequestTime;
		}

		internal void SetLastRequestTime(DateTime time)
		{
			this._lastRequestTime = time;
		}

		/// <summary>
		/// A token is reused only when it is non-empty and its expiry is still ahead. Otherwise
		/// DoLogin(account) runs, which may show the dialog, and whatever _sessionID then holds is
		/// returned.
		/// </summary>
		internal string _sessionid
		{
			get
			{
				if (!string.IsNullOrEmpty(this._sessionID) && this._sessionExpiration > DateTime.Now)
				{
					return this._sessionID;
				}
				this.DoLogin(account);
				return this._sessionID;
			}
		}

		public CloudProviderMediaFire()
		{
			this.Name = "MediaFire";
			this.Icon16x16 = Resources.MediaFire16;
			this.Icon32x32 = Resources.MediaFire32;
			this.Icon48x48 = Resources.MediaFire32;
			sWebClient = new WebClient();
			this._sessionExpiration = DateTime.MinValue;
		}

		/// <summary>
		/// A new Account has no stored credentials, so DoLogin falls through to the dialog. On
		/// success, RefreshQuota fills _username for the name; on cancel or failure the result is
		/// null.
		/// </summary>
		public override Account AddAccount()
		{
			this.account = new Account();
			this.account.Provider = "MediaFire";
			if (this.DoLogin(account))
			{
				this.RefreshQuota();
				this.account.Name = this._username;
				return this.account;
			}
			return null;
		}

		/// <summary>
		/// The signature is the SHA1 of the UTF-8 concatenation, written as 40 lowercase hex
		/// characters with two per byte, so byte 0x0A becomes "0a".
		/// </summary>
		private bool DoLogin(string login, string password)
		{
			try
			{
				string s = login + password + _appID + _apiKey;
				using (SHA1Managed sHA1Managed = new SHA1Managed())
				{
					byte[] bytes = Encoding.UTF8.GetBytes(s);
					byte[] array = sHA1Managed.ComputeHash(bytes);
					StringBuilder stringBuilder = new StringBuilder();
					foreach (byte b in array)
					{
						stringBuilder.Append(b.ToString("x2"));
					}
					s = stringBuilder.ToString();
				}
				// Email and password are URL-encoded; the app ID and hex signature need no
				// encoding.
				string text = "https://api.mediafire.com/api/user/get_session_token.php?email=" + HttpUtility.UrlEncode(login) + "&password=" + HttpUtility.UrlEncode(password) + "&application_id=" + _appID + "&signature=" + s + "&response_format=json";
				WebClient webClient = new WebClient();
				string reply = webClient.DownloadString(text);
				JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
				Dictionary<string, object> dictionary = javaScriptSerializer.Deserialize<Dictionary<string, object>>(reply);
				Dictionary<string, object> dictionary2 = (Dictionary<string, object>)dictionary["response"];
				this._sessionID = (dictionary2["session_token"] as string);
				this._sessionExpiration = (DateTime.Now + new TimeSpan(0, 9, 0));
				webClient.Dispose();
				// Credentials are stored protected on the account, so a later DoLogin(Account) can
				// reuse them without the dialog. This needs this.account to be set already. Any
				// exception, from the network, a missing key or a bad cast, turns into false.
				this.account.SetProperty("AccountType", Utils.ProtectString(login));
				this.account.SetProperty("OauthToken", Utils.ProtectString(password));
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Stored credentials are tried first, and the dialog is shown only if they are empty or
		/// the login fails. loginDone returns whatever the UI-thread delegate wrote into it.
		/// </summary>
		public override bool DoLogin(Account account)
		{
			this.account = account;
			this.LoggedAccount = account;
			string login = Utils.UnProtectString(account.GetPropertyString("AccountType", ""));
			string password = Utils.UnProtectString(account.GetPropertyString("OauthToken", ""));
			bool flag = false;
			if (login.Length > 0 && password.Length > 0)
			{
				flag = this.DoLogin(login, password);
			}
			if (!flag)
			{
				bool loginDone = true;
				Utils.RunOnUIThread(new MethodInvoker(delegate
				{
					loginDone = this.DisplayLoginFormAndAuthenticate();
				}));
				return loginDone;
			}
			return true;
		}

		/// <summary>
		/// Cancelling the dialog returns false without calling the API.
		/// </summary>
		private bool DisplayLoginFormAndAuthenticate()
		{
			FormLoginMediaFire formLoginMediaFire = new FormLoginMediaFire();
			DialogResult dialogResult = formLoginMediaFire.ShowDialog();
			return dialogResult == DialogResult.OK && this.DoLogin(formLoginMediaFire.Login, formLoginMediaFire.Password);
		}

		/// <summary>
		/// A failed quota refresh is ignored. The root folder is built with an empty id and no
		/// parent. If its Refresh fails, _Roots stays an empty list; if an exception occurs, _Roots
		/// is set to null.
		/// </summary>
		public override bool Initialize()
		{
			try
			{
				_Roots = new List<ICloudFolder>();
				this.RefreshQuota();
				MediaFireFolder rootFolderMediaFire = new MediaFireFolder("", null, this);
				if (!rootFolderMediaFire.Refresh())
				{
					return false;
				}
				_Roots.Add(rootFolderMediaFire);
			}
			catch
			{
				_Roots = null;
				return false;
			}
			return true;
		}

		public override bool RefreshQuota()
		{
			using (WebClient webClient = new WebClient())
			{
				string s = "";
				try
				{
					// Reading _sessionid here may log in first.
					string text = "session_token=" + this._sessionid + "&response_format=json";
					s = webClient.DownloadString("https://api.mediafire.com/api/user/get_info.php?" + text);
					JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
					Dictionary<string, object> dictionary = javaScriptSerializer.Deserialize<Dictionary<string, object>>(s);
					Dictionary<string, object> dictionary2 = (Dictionary<string, object>)dictionary["response"];
					Dictionary<string, object> dictionary3 = (Dictionary<string, object>)dictionary2["user_info"];
					// The values are parsed from ToString, whatever numeric type the serializer
					// produced. For example, a limit of 10000 with 2500 used gives Available =
					// 7500.
					base.Quota = long.Parse(dictionary3["storage_limit"].ToString());
					long num = long.Parse(dictionary3["used_storage_size"].ToString());
					base.Available = base.Quota - num;
					this._username = (string)dictionary3["email"];
				}
				catch (Exception)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Linear search over the roots by Id; returns null when nothing matches.
		/// </summary>
		internal ICloudFolder GetRootFolder(string key)
		{
			foreach (ICloudFolder root in _Roots)
			{
				if (root.Id == key)
				{
					return root;
				}
			}
			return null;
		}

		public override bool SupportsFeature(CloudFeatures feature)
		{
			switch (feature)
			{
			case CloudFeatures.CreateSharedLink:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Each result of type "folder" or "file" becomes a MediaFireFolder or MediaFireFile, and
		/// any other type is skipped. With no "results" key the list is empty, and any exception
		/// returns only the items added so far.
		/// </summary>
		public override List<ICloudItem> Search(string filter)
		{
			List<ICloudItem> list = new List<ICloudItem>();
			using (WebClient webClient = new WebClient())
			{
				string s = "";
				try
				{
					string text = "search_text=" + HttpUtility.UrlEncode(filter) + "&session_token=" + this._sessionid + "&response_format=json";
					s = webClient.DownloadString("https://api.mediafire.com/api/folder/search.php?" + text);
					JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
					Dictionary<string, object> dictionary = javaScriptSerializer.Deserialize<Dictionary<string, object>>(s);
					Dictionary<string, object> dictionary2 = (Dictionary<string, object>)dictionary["response"];
					if (dictionary2.ContainsKey("results"))
					{
						ArrayList arrayList = (ArrayList)dictionary2["results"];
						foreach (object item in arrayList)
						{
							Dictionary<string, object> result = (Dictionary<string, object>)item;
							if ((string)result["type"] == "folder")
							{
								MediaFireFolder folder = new MediaFireFolder(result, this);
								list.Add(folder);
							}
							else if ((string)result["type"] == "file")
							{
								MediaFireFile file = new MediaFireFile(result, this);
								list.Add(file);
							}
						}
					}
				}
				catch (Exception)
				{
				}
			}
			return list;
		}
	}
}
