/*
 * Implements a cloud-storage provider plugin that signs an account in, keeps its access token
 * current and builds the root folders used for browsing and search. DoLogin first reuses a stored
 * token that has not expired, then tries ManualLogin with a stored refresh token, and finally
 * shows a login form on the UI thread; each successful path writes the token and expiry back to
 * the Account. Initialize must run after login: RefreshQuota fills the quota, user name and root
 * id, which are then used to build the main root and, if the account property is set, the shared
 * roots. Every web request fetches its token through GetAccessToken, so an expired token triggers
 * a new login. Search, FindRootFolder and FindParentFolder read the _Roots list that Initialize
 * builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CloudClient.Model;
using CloudClient.Plugins;
using CloudClient.Export;
using System.Drawing;
using System.Web;
using System.Web.Script.Serialization;
using System.Security.Cryptography;
using System.Windows.Forms;
using CloudGoogleDrive.Properties;
using CloudGoogleDrive;
using Folders;
using DriveFiles;
using LookupHelper = AppFeatures.LookupHelper;

namespace CloudClientGoogleDrive
{
	[PluginNameAttribute("GoogleDrive")]
	[PluginDescriptionAttribute("Google Drive plugin")]
	public class CloudProviderGoogleDrive : ICloudProvider
	{
		/// <summary>
		/// Current access token, replaced by each login path and handed out by GetAccessToken.
		/// </summary>
		string _token;
		string _Username;
		/// <summary>
		/// Local time at which the token lapses, computed as now plus the lifetime in seconds from
		/// the server.
		/// </summary>
		internal DateTime TokenExpiry;
		internal string refreshToken;
		internal static string encodedScope;
		/// <summary>
		/// These static fields are shared by every instance of the provider.
		/// </summary>
		internal static string clientId = LookupHelper.MMJ(4504);
		internal static string clientSecret = LookupHelper.MMJ(4652);
		internal static System.Net.WebClient webClient;
		Account _Account;
		string _RootId;

		/// <summary>
		/// Returns the cached token while it is still valid; otherwise it logs in again with the
		/// stored account and returns whatever _token holds afterwards, even if that login failed.
		/// </summary>
		internal string GetAccessToken()
		{
			if (_token.Length > 0 && TokenExpiry > DateTime.Now)
				return _token;

			DoLogin(_Account);
			return _token;
		}

		/// <summary>
		/// Each constructor call reassigns the static encodedScope and webClient, so a new instance
		/// overwrites values that all instances share.
		/// </summary>
		public CloudProviderGoogleDrive()
		{
			Name = LookupHelper.MMJ(3096);
			Icon16x16 = (Image)Resources.LoadBitmapSecond();
			Icon32x32 = (Image)Resources.LoadBitmapFirst();
			Icon48x48 = (Image)Resources.LoadBitmapThird();

			encodedScope = HttpUtility.UrlEncode(LookupHelper.MMJ(3122));

			webClient = new System.Net.WebClient();
		}

		/// <summary>
		/// The dialog starts from the stored boolean property, and the value is written back only
		/// when the user confirms with OK; bool.Parse throws if the stored text is not a boolean.
		/// </summary>
		public override void EditParameters(Account a)
		{
			using (FormConfigGoogleDrive f = new FormConfigGoogleDrive(bool.Parse(a.GetPropertyString(LookupHelper.MMJ(3392), LookupHelper.MMJ(3452)))))
			{
				if (f.ShowDialog() == DialogResult.OK)
					a.SetProperty(LookupHelper.MMJ(3392), f.ShowOthersDrives.ToString());
			}
		}

		/// <summary>
		/// The account name comes from _Username, which RefreshQuota sets; null is returned when
		/// login fails.
		/// </summary>
		public override Account AddAccount()
		{
			_Account = new Account();
			_Account.Provider = LookupHelper.MMJ(3096);
			if (DoLogin(_Account))
			{
				RefreshQuota();
				_Account.Name = _Username;
				return _Account;
			}

			return null;
		}

		/// <summary>
		/// Posts the refresh token with the client id and secret as a form body and reads the new
		/// token and its lifetime from the JSON reply. For example, a lifetime of 3600 sets the
		/// expiry to one hour from now. Any exception, whether from the network, a missing key or
		/// bad parsing, returns false so that DoLogin falls back to the form.
		/// </summary>
		bool ManualLogin()
		{
			try
			{
				System.Net.WebClient w = new System.Net.WebClient();
				w.Headers[System.Net.HttpRequestHeader.ContentType] = LookupHelper.MMJ(3464);
				w.Encoding = System.Text.Encoding.UTF8;
				string json = w.UploadString(LookupHelper.MMJ(3534),
				                             LookupHelper.MMJ(3622) + clientId + LookupHelper.MMJ(3646) + clientSecret + LookupHelper.MMJ(3680) + HttpUtility.UrlEncode(refreshToken) + LookupHelper.MMJ(3714));
				JavaScriptSerializer j = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
				Dictionary<string, object> d = j.Deserialize<Dictionary<string, object>>(json);

				_token = d[LookupHelper.MMJ(3768)].ToString();
				int seconds = Int32.Parse(d[LookupHelper.MMJ(3796)].ToString());
				TokenExpiry = DateTime.Now + new TimeSpan(0, 0, seconds);

				// Persisting the protected token and expiry lets the next DoLogin skip the network
				// entirely.
				_Account.SetProperty(LookupHelper.MMJ(3820), Utils.ProtectString(GetAccessToken()));
				_Account.SetProperty(LookupHelper.MMJ(3870), TokenExpiry);

				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Tries in order: the stored token, the stored refresh token, then interactive login.
		/// </summary>
		public override bool DoLogin(Account a)
		{
			_Account = a;

			_token = Utils.UnProtectString(a.GetPropertyString(LookupHelper.MMJ(3820), ""));
			TokenExpiry = (DateTime)a.GetProperty(LookupHelper.MMJ(3870), DateTime.MinValue);

			if (_token.Length > 0 && TokenExpiry > DateTime.Now)
				return true;

			refreshToken = Utils.UnProtectString(a.GetPropertyString(LookupHelper.MMJ(3918), ""));

			if (refreshToken.Length > 0)
			{
				if (ManualLogin())
					return true;
			}

			// res is read right after RunOnUIThread, so the form's result reaches the caller only
			// if that call runs the delegate before returning.
			bool res = true;
			Utils.RunOnUIThread(new MethodInvoker(() => { res = LoginWithForm(); }));
			return res;
		}

		/// <summary>
		/// Fails when the form yields no tokens or lacks the access-token key. Unlike ManualLogin,
		/// this path also stores a new refresh token.
		/// </summary>
		bool LoginWithForm()
		{
			FormLoginGoogleDrive f = new FormLoginGoogleDrive();
			f.ShowDialog();

			Dictionary<string, string> t = f.Tokens;
			if (t == null || !t.ContainsKey(LookupHelper.MMJ(3768)))
				return false;

			_token = t[LookupHelper.MMJ(3768)];
			refreshToken = t[LookupHelper.MMJ(3970)];

			// A lookup-defined substring is removed from the lifetime text before it is parsed as
			// seconds.
			int seconds = Int32.Parse(t[LookupHelper.MMJ(3796)].Replace(LookupHelper.MMJ(4000), ""));
			TokenExpiry = DateTime.Now + new TimeSpan(0, 0, seconds);

			_Account.SetProperty(LookupHelper.MMJ(3820), Utils.ProtectString(_token));
			_Account.SetProperty(LookupHelper.MMJ(3870), TokenExpiry);
			_Account.SetProperty(LookupHelper.MMJ(3918), Utils.ProtectString(refreshToken));

			return true;
		}

		/// <summary>
		/// Requires a non-empty parents list, otherwise the indexing throws; SharedWithMe checks
		/// this before calling.
		/// </summary>
		internal static string GetFirstParentId(Dictionary<String, object> item)
		{
			System.Collections.ArrayList parents = item[LookupHelper.MMJ(216)] as System.Collections.ArrayList;
			string Id = parents[0] as string;
			return Id;
		}

		/// <summary>
		/// Gathers the distinct first-parent ids of the listed items and adds each one as a
		/// refreshed root folder. Items without a parents list are skipped, and any failure is
		/// rethrown wrapped as the inner exception.
		/// </summary>
		void SharedWithMe()
		{
			System.Net.WebClient w = new System.Net.WebClient();

			string json = "";
			List<string> ids = new List<string>();

			try
			{
				w.Encoding = System.Text.Encoding.UTF8;
				json = w.DownloadString(LookupHelper.MMJ(2270) + GetAccessToken());

				JavaScriptSerializer j = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
				Dictionary<string, object> d = j.Deserialize<Dictionary<string, object>>(json);

				foreach (Dictionary<string, object> item in d[LookupHelper.MMJ(1906)] as System.Collections.ArrayList)
				{
					object parentList;
					if (!item.TryGetValue(LookupHelper.MMJ(216), out parentList) || !(parentList is System.Collections.ArrayList) || ((System.Collections.ArrayList)parentList).Count == 0)
						continue;
					string id = GetFirstParentId(item);
					if (!ids.Contains(id))
						ids.Add(id);
				}

				foreach (string id in ids)
				{
					GoogleDriveFolder dir = new GoogleDriveFolder(LookupHelper.MMJ(2450) + id, id, this);
					dir.Refresh();
					_Roots.Add(dir);
				}
			}
			catch (Exception e)
			{
				Exception newEx = new Exception(LookupHelper.MMJ(4026), e);
				throw newEx;
			}
		}

		/// <summary>
		/// On an exception _Roots is set to null, but when the root refresh merely returns false it
		/// stays as an empty list.
		/// </summary>
		public override bool Initialize()
		{
			_Roots = new List<ICloudFolder>();

			if (RefreshQuota() == false)
				return false;

			try
			{
				GoogleDriveFolder root = new GoogleDriveFolder(_RootId, _Username, this);

				if (root.Refresh() == false)
					return false;

				_Roots.Add(root);

				if (bool.Parse(_Account.GetPropertyString(LookupHelper.MMJ(3392), LookupHelper.MMJ(3452))))
					SharedWithMe();
			}
			catch
			{
				_Roots = null;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Available is quota minus used; for example, a quota of 15000 with 4000 used gives 11000.
		/// Quota is assigned before used is parsed, so a later failure can leave it updated while
		/// false is returned.
		/// </summary>
		public override bool RefreshQuota()
		{
			System.Net.WebClient w = new System.Net.WebClient();

			string json = "";

			try
			{
				w.Encoding = System.Text.Encoding.UTF8;
				json = w.DownloadString(LookupHelper.MMJ(4072) + GetAccessToken());

				JavaScriptSerializer j = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
				Dictionary<string, object> d = j.Deserialize<Dictionary<string, object>>(json);

				Quota = long.Parse(d[LookupHelper.MMJ(4186)].ToString());
				long used = long.Parse(d[LookupHelper.MMJ(4220)].ToString());
				Available = Quota - used;

				_Username = (string)d[LookupHelper.MMJ(4270)];
				_RootId = (string)d[LookupHelper.MMJ(4282)];
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Searches only the top-level roots, not their descendants.
		/// </summary>
		internal ICloudFolder FindRootFolder(string id)
		{
			foreach (ICloudFolder root in _Roots)
			{
				if (root.Id == id)
					return root;
			}

			return null;
		}

		/// <summary>
		/// Returns the root whose direct files or subfolders contain the id; deeper items yield
		/// null.
		/// </summary>
		internal ICloudFolder FindParentFolder(string id)
		{
			foreach(ICloudFolder root in _Roots)
			{
				foreach (ICloudFile f in root.Files)
				{
					if (f.Id == id)
						return root;
				}
				foreach (ICloudFolder d in root.SubDirectories)
				{
					if (d.Id == id)
						return root;
				}
			}

			return null;
		}

		/// <summary>
		/// Join and any feature not listed here report false.
		/// </summary>
		public override bool SupportsFeature(CloudFeatures f)
		{
			switch (f)
			{
				case CloudFeatures.Share:
				case CloudFeatures.Default:
				case CloudFeatures.GenerateUrl:
				case CloudFeatures.MediaStreaming:
				case CloudFeatures.Quota:
				case CloudFeatures.LocalUrl:
					return true;

				case CloudFeatures.Join:
					return false;

				default:
					return false;
			}
		}

		public override List<HashEnum> SupportedHashes
		{
			get
			{
				return new List<HashEnum> { HashEnum.MD5 };
			}
		}

		/// <summary>
		/// Returns null if the reply lacks the item list, but returns the list built so far on any
		/// exception. Items are built with the provider of _Roots[0], so Initialize must have
		/// produced at least one root.
		/// </summary>
		public override List<ICloudItem> Search(string text)
		{
			List<ICloudItem> searchResult = new List<ICloudItem>();

			System.Net.WebClient w = new System.Net.WebClient();

			string json = "";

			try
			{
				w.Encoding = System.Text.Encoding.UTF8;
				json = w.DownloadString(LookupHelper.MMJ(4310) +
				                        HttpUtility.UrlEncode(text) + LookupHelper.MMJ(4470) + GetAccessToken());

				JavaScriptSerializer j = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
				Dictionary<string, object> d = j.Deserialize<Dictionary<string, object>>(json);
				if (!d.ContainsKey(LookupHelper.MMJ(1906)))
					return null;

				System.Collections.ArrayList objects = (System.Collections.ArrayList)d[LookupHelper.MMJ(1906)];

				foreach (object o in objects)
				{
					Dictionary<string, object> item = (Dictionary<string, object>)o;

					// An item is skipped when its shared entry holds a true flag; a value of the
					// wrong shape throws and ends the search through the catch.
					bool shared = item.Any(entry => entry.Key == LookupHelper.MMJ(3062) && (bool)((Dictionary<string, object>)entry.Value)[LookupHelper.MMJ(3078)]);
					if (!shared)
					{
						// The item's type field, compared with a lookup value, decides between
						// folder and file.
						if ((string)item[LookupHelper.MMJ(152)] == LookupHelper.MMJ(2182))
						{
							GoogleDriveFolder dir = new GoogleDriveFolder(item, (CloudProviderGoogleDrive)_Roots[0].CloudProvider);
							searchResult.Add(dir);
						}
						else
						{
							GoogleDriveFile f = new GoogleDriveFile(item, (CloudProviderGoogleDrive)_Roots[0].CloudProvider);
							searchResult.Add(f);
						}
					}
				}
			}
			catch
			{
			}

			return searchResult;
		}
	}
}
