using System;
using System.Net;
using System.Web.Script.Serialization;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;
using Renci.Consumers;
using CloudClient.Model;
using AirExplorer.Roles;
using AirExplorer.Items;
using AirExplorer.Classes;
using AirExplorer.Serialization;
using AirExplorer.Listeners;

namespace AirExplorer.Lists
{
	/// <summary>
	/// DocuSign.
	/// </summary>
	internal class StateTokenList : MappingCode
	{
		/// <summary>
		/// Cached bearer token; together with parserParameter it decides whether a refresh is
		/// needed before each API call.
		/// </summary>
		private string _AttrParameter;
		private string _ExceptionParameter;
		internal DateTime parserParameter;
		internal string m_MerchantParameter;
		internal static string getterParameter;

        internal static string m_AuthenticationParameter = "YOUR_DOCUSIGN_INTEGRATION_KEY";
        internal static string m_InvocationParameter= "YOUR_DOCUSIGN_SECRET_KEY";
        internal static string structParameter = "https://account-d.docusign.com";

		// Port to listen
		internal static int _ReaderParameter = 35900;
		
		/// <summary>
		/// Get the access token.
		/// </summary>
		internal string AccessToken
		{
			// Locked on the instance, the same lock AddComposer holds, so concurrent API calls
			// trigger at most one refresh at a time.
			get
			{
				lock (this)
				{
					// Return the current Access Token.
					if (_AttrParameter.Length > 0 && parserParameter > DateTime.Now)
					{
						// Valid only while non-empty and not yet expired by local clock; an empty
						// token always forces a refresh.
						return _AttrParameter;
					}
					
					// Get new Access Token from Refresh Token
					CustomizeBatchCreator(RevertMap(),true);
					return _AttrParameter;
				}
			}
		}

		internal static ArrayList ConnectComposer(ArrayList info)
		{
			return info;
		}

		public StateTokenList()
		{
			Name = "DocuSign";
			TestMap(CloudDocuSign.Properties.Resources.favicon_docusign);
			DeleteMap(CloudDocuSign.Properties.Resources.favicon_32_docusign);
			GetMap(CloudDocuSign.Properties.Resources.favicon_48_docusign);
		}
		
		/// <summary>
		/// Configuration form
		/// </summary>
		/// <returns></returns>
		public override SerializerPredicate DisableBatchCreator()
		{
			// Starts from fresh settings so a new connection does not inherit another source's
			// tokens.
			RateList(new SerializerPredicate());

			RevertMap().Provider = "DocuSign";
			
			// Refresh or login
			if (CustomizeBatchCreator(RevertMap(),true))
			{
				// Connected
				PopBatchCreator();
				
				// Return the new settings
				RevertMap().Name = _ExceptionParameter;
				// The display name comes from the userinfo "name" field fetched by
				// PopBatchCreator; if that call failed, it stays as it was before.
				return RevertMap();
			}
			// Not connected
			else
			{
				return null;
			}
		}
		
		/// <summary>
		/// Parameter for Access Token refreshment.
		/// </summary> 
		private string InvokeComposer()
		{		
			// HTTP Basic credentials for the token endpoint: base64 of "key:secret" in UTF-8.
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(m_AuthenticationParameter + ":" + m_InvocationParameter));
		}

		/// <summary>
		/// Refresh Access Token.
		/// </summary>
		/// <returns>Return <b>true</b> if successful, otherwise return <b>false</b>.</returns>
		private bool ChangeComposer()
		{
			try
			{
				using (WebClient client = new WebClient())
				{
					client.Headers[HttpRequestHeader.Authorization] = "Basic " + InvokeComposer();
					client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
					client.Encoding = Encoding.UTF8;
					// The refresh token is URL-encoded because it is sent as a form field.
					string response = client.UploadString(structParameter + "/oauth/token",
						"refresh_token=" + System.Web.HttpUtility.UrlEncode(m_MerchantParameter) + "&grant_type=refresh_token");
					var jss = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
					var dic = jss.Deserialize<Dictionary<string, object>>(response);
					_AttrParameter                    = dic["access_token"].ToString();
					int expires_in            = int.Parse(dic["expires_in"].ToString());
					// Expiry is computed from local time; for example, expires_in=28800 means a
					// token valid for eight hours from now.
					parserParameter     = DateTime.Now + new TimeSpan(0, 0, expires_in);
					
					// Only the access token and expiry are stored here; the refresh token already
					// in the settings is kept as it was.
					RevertMap().PublishServer("DocuSign.AccessToken", AuthenticationInterpreterListener.ResolveSetter(AccessToken), false);
					RevertMap().PublishServer("DocuSign.ExpireTime", parserParameter, true);
				}
			}
			catch
			{
				// Any failure (network, missing field, bad number) reports false so the caller
				// falls back to the interactive login.
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Override this method for authentication.
		/// </summary>
		public override ServerModelConsumer CustomizeBatchCreator(SerializerPredicate config, bool ispred = true)
		{
            // Three stages run in order: the cached token, then the stored refresh token, then the
            // browser login.
            LoginState g = new LoginState();
            g._ContainerSerializer = this;

			RateList(config);
			// Stored tokens pass through CountSetter here and ResolveSetter when written, so the
			// reads and writes must stay paired.
			_AttrParameter   = AuthenticationInterpreterListener.CountSetter(config.FillServer("DocuSign.AccessToken",""));
			
			// Missing expiry defaults to MinValue, which always counts as expired.
			parserParameter  = (DateTime)config.TestServer("DocuSign.ExpireTime", DateTime.MinValue);
			
			// Try to get Access Token from settings
			if (_AttrParameter.Length > 0 && parserParameter > DateTime.Now)
			{
				return true;
			}
			
			// Get new Access Token from Refresh Token from settings
			m_MerchantParameter = AuthenticationInterpreterListener.CountSetter(config.FillServer("DocuSign.RefreshToken",""));
			if (m_MerchantParameter.Length > 0 && ChangeComposer())
			{
				return true;
			}
			
			// Try to get new access code in another thread, because it'll block winform.
            g.m_ComposerSerializer = true;
			// The browser login is dispatched through RemoveSetter; the returned flag is whatever
			// CreatePublisher stored in g.
			AuthenticationInterpreterListener.RemoveSetter(new MethodInvoker(g.CreatePublisher));
			
			// Preset to true before dispatch, so if the delegate never runs this still reports
			// success.
			return g.m_ComposerSerializer;
		}

		/// <summary>
		/// Redirect to webpage for authentication. After authentication, it return with Access Token and Refresh Token.
		/// </summary>
		private bool MapComposer()
		{
            CallbackState g = new CallbackState();
            g.m_VisitorSerializer = this;
			// Filled by the callback handler with every field of the token response.
			g._EventSerializer = new Dictionary<string, string>();
			// Listen to callback URL
			g.configurationSerializer = "http://127.0.0.1:" + _ReaderParameter.ToString();
			// Show form for user to enter user identifier and password
			Renci.Instances.ContainerStrategy.TestStatus(structParameter + "/oauth/auth?client_id=" + m_AuthenticationParameter + "&scope=" + getterParameter
			       + "&response_type=code&redirect_uri=" + g.configurationSerializer + "&prompt=login", _ReaderParameter, Name, g.FindPublisher,
			       false, CloudDocuSign.Properties.Resources.favicondocusign);
			
			// Check Access Token and Refresh Token
			if (g._EventSerializer != null && g._EventSerializer.ContainsKey("access_token"))
			{
				_AttrParameter   = g._EventSerializer["access_token"];
				// Assumes the response carries refresh_token and expires_in whenever access_token
				// is present; if either is missing, this throws.
				m_MerchantParameter  = g._EventSerializer["refresh_token"];
				// The "expires_in=" strip tolerates a prefixed value; a plain number passes
				// through unchanged.
				int expires_in   = int.Parse(g._EventSerializer["expires_in"].Replace("expires_in=", ""));
				parserParameter    = System.DateTime.Now + new System.TimeSpan(0, 0, expires_in);
				
				RevertMap().PublishServer("DocuSign.AccessToken", AuthenticationInterpreterListener.ResolveSetter(_AttrParameter), false);
				RevertMap().PublishServer("DocuSign.ExpireTime", parserParameter, false);
				RevertMap().PublishServer("DocuSign.RefreshToken", AuthenticationInterpreterListener.ResolveSetter(m_MerchantParameter), false);
				
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// GET helper; when striptoken is true, last is already an absolute URI and dir is ignored.
		/// </summary>
		internal string FlushComposer(string last, bool striptoken, string dir, string param2)
		{
			return AddComposer(last, "GET", "", striptoken, dir, param2);
		}

		/// <summary>
		/// Call my API.
		/// </summary>
		/// <param name="res">Relative or absolute URI.</param>
		/// <param name="consumer">Content included in body.</param>
		/// <returns>Return response string from API.</returns>
		internal string AddComposer(string res, string caller, string consumer, bool issetup2, string reference3, string cont4)
		{
			// Serialises all API calls on this instance and shares the lock with AccessToken,
			// which is re-entrant on the same thread.
			lock (this)
			{
				try
				{
					using (ConnectionModelConsumer clientserver = new ConnectionModelConsumer())
					{
					 clientserver.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip");
					 clientserver.Headers.Add(HttpRequestHeader.UserAgent, AuthenticationInterpreterListener.InitProducer() + " " + AuthenticationInterpreterListener.Version + " (gzip)");
						// Reading AccessToken here may refresh the token or start a login before
						// the request is sent.
						clientserver.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + AccessToken);
						clientserver.Encoding = Encoding.UTF8;
						string uri = issetup2 ? res : (reference3 + res);
						// Per-account endpoints hold an {accountId} placeholder that is
						// substituted with cont4.
						uri = uri.Replace("{accountId}", cont4);
						string result;
						if (caller == "GET")
						{
							result = clientserver.DownloadString(uri);
						}
						else
						{
							clientserver.Headers.Add(HttpRequestHeader.ContentType, "application/json; charset=utf-8");
							result = clientserver.UploadString(uri, caller, consumer);
						}
						return result;
					}
				}
				catch (WebException e)
				{
					// Rethrows with the server's JSON "message" appended when it can be extracted.
					throw ListComposer(e);
				}
			}
		}

		/// <summary>
		/// Convert exception from WebException to proper one.
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		internal static Exception ListComposer(WebException e)
		{
			string message = AuthenticationInterpreterListener.ConcatProducer(e);
			if (string.IsNullOrEmpty(message))
			{
				// No response body means there is nothing to add; the original exception is kept.
				return e;
			}
			
			string detail = "";// May have no "message"
			try
			{
				var jss             = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
				var dic             = jss.Deserialize<Dictionary<string, object>>(message);
				if (dic.ContainsKey("message"))
				{
					detail      = dic["message"] as string;
				}
			}
			catch
			{
				// A body that is not JSON also keeps the original exception.
				return e;
			}
			
			// Example: "(400) Bad Request. Invalid envelope". If "message" is absent, the text
			// ends with ". ".
			return new Exception(e.Message + ". " + detail, e);
		}

		/// <summary>
		/// Connect, load files and accounts
		/// </summary>
		/// <returns></returns>
		public override bool ChangeBatchCreator()
		{
			// The list is rebuilt on every connect; it is set to null again on any failure below.
			_ConsumerCode = new List<AccountTokenList>();
			
			string response;
			try
			{
				response     = FlushComposer(structParameter + "/oauth/userinfo", true, "", "");
				var jss      = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
				var dic      = jss.Deserialize<Dictionary<string, object>>(response);
				
				Available = 0;
				
				_ExceptionParameter = (string)dic["name"];
				
				// Add accounts
				foreach (Dictionary<string, object> account in (ArrayList)dic["accounts"])
				{
					string accountName = (string)account["account_name"];
					ConsumerParameter item = new ConsumerParameter(account, accountName, this);
					// Each userinfo account becomes one item; ResolveMap is expected to return
					// _ConsumerCode, since element 0 is read next.
					ResolveMap().Add(item);
				}
				
				// Only the first account is loaded eagerly; zero accounts throws here and the
				// connect fails.
				_ConsumerCode[0].Refresh();
			}
			catch
			{
				_ConsumerCode = null;
				return false;
			}

			return true;
		}

		public override bool PopBatchCreator()
		{
			string response = "";
			try
			{
				response 		= FlushComposer(structParameter + "/oauth/userinfo", true, "", "");
				var jss            = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
				var dic            = jss.Deserialize<Dictionary<string, object>>(response);
				
				Available    = 0;
				_ExceptionParameter         = (string)dic["name"];
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
		
		internal AccountTokenList PublishComposer(string asset)
		{
			// Throws if the accounts were never loaded, because _ConsumerCode is null in that
			// state.
			foreach (var account in _ConsumerCode)
			{
				if (account.Id == asset)
				{
					return account;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Returns the account whose loaded files or folders contain the given Id; unloaded
		/// accounts are skipped.
		/// </summary>
		internal AccountTokenList TestComposer(string setup)
		{
			if (_ConsumerCode != null)
			{
				foreach (var account in _ConsumerCode)
				{
					if (account.Files != null)
					{
						foreach (var file in account.Files)
						{
							if (file.Id == setup)
							{
								return account;
							}
						}
					}

					if (account.DestroyMap() != null)
					{
						foreach (var folder in account.DestroyMap())
						{
							if (folder.Id == setup)
							{
								return account;
							}
						}
					}
				}
			}
			
			return null;
		}

		/// <summary>
		/// Return <b>true</b> to enable features, otherwise return <b>false</b> to disable feature.
		/// </summary>
		/// <param name="param"></param>
		/// <returns></returns>
		public override bool TestBatchCreator(CloudFeatures param)
		{
			switch (param)
			{
				case CloudFeatures.CannotRenameFile:
				case CloudFeatures.CannotRenameFolder:
				case CloudFeatures.CannotCreateFolder:
				case CloudFeatures.CannotDirectAccess:
				case CloudFeatures.CannotMoveFile:
				case CloudFeatures.CannotMoveFolder:
					return false;
				case CloudFeatures.EditParameters:
					return true;
			}
			// Any feature not listed above is off.
			return false;
		}
		
		public override void InitBatchCreator(SerializerPredicate spec)
		{
			// Defaults to zip when the setting is absent; a stored value that is not "True" or
			// "False" makes bool.Parse throw.
			using (ComparatorParameter form = new ComparatorParameter(bool.Parse(spec.FillServer("DocuSign.ZipDownloads", "True"))))
			{
				if (form.ShowDialog() == DialogResult.OK)
				{
					spec.PublishServer("DocuSign.ZipDownloads", form.SortComposer().ToString(), false);
				}
			}
		}
		
		internal string FillComposer()
		{
			if (bool.Parse(RevertMap().FillServer("DocuSign.ZipDownloads", "True")))
			{
				return ".zip";
			}
			else
			{
				return ".pdf";
			}
		}
		
		/// <summary>
		/// Get the actions that can be performed.
		/// </summary>
		/// <returns></returns>
		public override List<Renci.Writers.ParameterObserverWriter> SortBatchDescriptor()
		{
			return new List<Renci.Writers.ParameterObserverWriter>{new EventDispatcherSerializer()};
		}

		private class ConnectionModelConsumer : WebClient
		{
			protected override WebRequest GetWebRequest(Uri key)
			{
				var w = (HttpWebRequest)base.GetWebRequest(key);
				// Pairs with the gzip Accept-Encoding header set in AddComposer so compressed
				// responses are decoded transparently.
				w.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
				return w;
			}
		}
        private sealed class LoginState
        {
            public StateTokenList _ContainerSerializer;
            public bool m_ComposerSerializer;
            internal void CreatePublisher()
            {
                m_ComposerSerializer = _ContainerSerializer.MapComposer();
            }
        }

        private sealed class CallbackState
        {
            public StateTokenList m_VisitorSerializer;
            public string configurationSerializer;
            public Dictionary<string, string> _EventSerializer;
            internal bool FindPublisher(string e)
            {
                // Only a redirect that carries an authorization code is handled; other requests to
                // the port return false.
                if (!e.Contains("code="))
                {
                    return false;
                }
                string queryParam = System.Web.HttpUtility.ParseQueryString(new Uri(e).Query)["code"];

                using (WebClient client = new WebClient())
                {
                    try
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                        client.Headers[HttpRequestHeader.Authorization] = "Basic " + m_VisitorSerializer.InvokeComposer();
                        client.Encoding = Encoding.UTF8;
                        string response = client.UploadString(StateTokenList.structParameter + "/oauth/token",
                            "code=" + queryParam + "&redirect_uri=" + configurationSerializer + "&grant_type=authorization_code");
                        var jss = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                        var dic = jss.Deserialize<Dictionary<string, object>>(response);
                        foreach (var key in dic.Keys)
                        {
                            // Every value is stringified, so numeric fields such as expires_in
                            // arrive as text.
                            _EventSerializer.Add(key, dic[key].ToString());
                        }
                        return true;
                    }
                    catch
                    {
                    }
                }
                return false;
            }
        }
    }

}
