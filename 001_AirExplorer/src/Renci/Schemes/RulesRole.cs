using AirExplorer.Annotations;
using AirExplorer.Classes;
using AirExplorer.Composer;
using AirExplorer.Dictionaries;
using AirExplorer.Licensing;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using AirExplorer.Roles;
using AirExplorer.Serialization;
using CloudClient.Model;
using CloudClientOneDriveForBusiness.Properties;
using Renci.Consumers;
using Renci.Instances;
using Renci.Writers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using AirExplorer.Items;

namespace Renci.Schemes
{
	/// <summary>
	/// Provider for SharePoint
	/// </summary>
	internal class RulesRole : PublisherAnnotationRole
	{
		/// <summary>
		/// Creates a new instance for this provider
		/// </summary>
		public RulesRole()
		{
			m_InitializerRole = setterRole;
			Name = "SharePoint";
			//sets all the icons used for the UI
			TestMap(Resources.favicon_sharepoint);
			DeleteMap(Resources.favicon_32_sharepoint);
			GetMap(Resources.favicon_48_sharepoint);
			//define of this implementation is HTML5 based
			m_DecoratorRole = true;
			// Starts polling every 30 seconds; ChangeBatchCreator later replaces this with the
			// configured rate, which defaults to 10.
			SetOrder(new PolicyObserverSchema(30, TimeSpan.FromSeconds(2)));
		}

		/// <summary>
		/// Displayes a dialog containing the sites used as root resource and the rate at which the events are checked
		/// </summary>
		/// <param name="value">The configuration where the settings are stored</param>
		public override void InitBatchCreator(SerializerPredicate value)
		{
			//get current rate from the configuration manager
			Int32 rate = (Int32)value.TestServer("OneDriveForBusiness.Rate", 10);
			String[] sites = (String[])value.TestServer("OneDriveForBusiness.Sites", new String[0]);
			//create the dialog containing the settings
			using (StrategyClient helper = new StrategyClient(rate, sites))
			{
				//open the dialog
				if (helper.ShowDialog() == DialogResult.OK)
				{
					//read the new rate from the user
					value.PublishServer("OneDriveForBusiness.Rate", helper.CreateBroadcaster(), false);
					value.PublishServer("OneDriveForBusiness.Sites", helper.PopBroadcaster(), false);
					//check if the rate has changed
					if (rate != helper.CreateBroadcaster())
					{
						//reset the polling timer with the new rate
						DisableOrder().CancelSetter(helper.CreateBroadcaster(), TimeSpan.FromSeconds(2));
					}
				}
			}
		}

		private List<AccountTokenList> GetAllSites()
		{
			List<AccountTokenList> srcStreamClips = new List<AccountTokenList>();

			//get all the sharepoint sites
			Dictionary<String, String> sites = new Dictionary<String, String>();
			try
			{
				//the root site
				Dictionary<String, Object> x = InsertOrder("/sites/root", "", false);
				sites.Add((String)x["id"], (String)x["displayName"]);

				try
				{
					//throws HttpWebException (401) if the user is not a SharePoint admin
					Dictionary<String, Object> o = InsertOrder("/sites", "search=*&top=200", false);
					ArrayList results = PublisherAnnotationRole.PrintOrder((ArrayList)o["value"]);
					// Follows every next-page link, whichever of the two key forms the server
					// returns, until none is left.
					while (o.ContainsKey("children@odata.nextLink") || o.ContainsKey("@odata.nextLink"))
					{
						String nextPageLink;
						if (o.ContainsKey("children@odata.nextLink"))
						{
							nextPageLink = o["children@odata.nextLink"] as String;
						}
						else
						{
							nextPageLink = o["@odata.nextLink"] as String;
						}

						using (WebClient client = new WebClient())
						{
							client.Encoding = System.Text.Encoding.UTF8;
							client.Headers.Add("Authorization", "Bearer " + AccessToken);
							String json = client.DownloadString(nextPageLink);
							o = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<String, Object>>(json);
							ArrayList newResults = PublisherAnnotationRole.PrintOrder((ArrayList)o["value"]);
							results.AddRange(newResults);
						}
					}
					foreach (Dictionary<String, Object> t in results)
					{
						// The root site can also be a search hit, so ids already present are
						// skipped.
						if (!sites.ContainsKey((String)t["id"]))
						{
							sites.Add((String)t["id"], (String)t["displayName"]);
						}
					}
				}
				catch
				{
				}
				//create a token list for each site
				foreach (KeyValuePair<String, String> site in sites)
				{
					QueueRole list = new QueueRole(this, site.Key, site.Value);
					srcStreamClips.Add(list);
				}

				try
				{
					//add the user's personal OneDrive
					Dictionary<String, Object> v = InsertOrder("/me/drive", "", false);
					String id = (String)v["id"];
					String name = (String)v["name"];
					// In this method the personal drive is added after the sites; in
					// GetConfiguredSites it comes first.
					srcStreamClips.Add(new ComparatorRole("root", name, this, id, null));
				}
				catch
				{
				}
			}
			catch { }

			return srcStreamClips;
		}

		private List<AccountTokenList> GetConfiguredSites(String[] siteNames)
		{
			List<AccountTokenList> srcStreamClips = new List<AccountTokenList>();

			//get all the sharepoint sites
			Dictionary<String, String> sites = new Dictionary<String, String>();
			try
			{
				//the root site
				Dictionary<String, Object> x = InsertOrder("/sites/root", "", false);
				sites.Add((String)x["id"], (String)x["displayName"]);
				try
				{
					//add the user's personal OneDrive
					Dictionary<String, Object> v = InsertOrder("/me/drive", "", false);
					String id = (String)v["id"];
					String name = (String)v["name"];
					srcStreamClips.Add(new ComparatorRole("root", name, this, id, null));
				}
				catch
				{
				}
				foreach (String subSite in siteNames)
				{
					try
					{
						//the configured sub site
						Dictionary<String, Object> y = InsertOrder("/sites/root:/sites/" + subSite, "", false);
						if (!sites.ContainsKey((String)y["id"]))
						{
							sites.Add((String)y["id"], (String)y["displayName"]);
						}
					}
					catch
					{
						BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "The sharepoint site " + subSite + " could not be found");
					}
				}
				//create a token list for each site
				foreach (KeyValuePair<String, String> site in sites)
				{
					QueueRole list = new QueueRole(this, site.Key, site.Value);
					srcStreamClips.Add(list);
				}
			}
			catch { }

			return srcStreamClips;
		}

		public override Boolean ChangeBatchCreator()
		{
			try
			{
				Int32 rate = (Int32)RevertMap().TestServer("OneDriveForBusiness.Rate", 10);
				SetOrder(new PolicyObserverSchema(rate, TimeSpan.FromSeconds(2)));

				LoadUserInfo();

				_ConsumerCode = new List<AccountTokenList>();
				List<AccountTokenList> lists = null;

				String[] sites = (String[])RevertMap().TestServer("OneDriveForBusiness.Sites", new String[0]);
				// If no site is configured, or none of the configured ones could be read, every
				// visible site is listed instead.
				if (sites.Length > 0)
				{
					lists = GetConfiguredSites(sites);
				}

				if (lists == null || lists.Count == 0)
				{
					lists = GetAllSites();
				}

				foreach (AccountTokenList list in lists)
				{
					_ConsumerCode.Add(list);
					// Only the first entry is loaded right away; the others are loaded later.
					if (_ConsumerCode.Count == 1)
					{
						list.Refresh();
					}
				}

				return _ConsumerCode.Count > 0;
			}
			catch
			{
				// A null list marks the connection as failed.
				_ConsumerCode = null;
				return false;
			}
		}

		/// <summary>
		/// Gets the display name and the identifier of the user
		/// </summary>
		/// <returns>True if the call is successful, false otherwise</returns>
		private Boolean LoadUserInfo()
		{
			try
			{
				Dictionary<String, Object> y = InsertOrder("/me", "", false);
				_CustomerRole = (String)y["displayName"];
				UserID = (String)y["id"];
				if (String.IsNullOrEmpty(_CustomerRole))
				{
					// An empty display name falls back to the provider name.
					_CustomerRole = "SharePoint";
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Refreshes the display name and the identifier of the user
		/// </summary>
		/// <returns>Always false</returns>
		public override Boolean PopBatchCreator()
		{
			LoadUserInfo();
			// Always false, whether the user info was refreshed or not.
			return false;
		}

		/// <summary>
		/// Checks if there are any functions supported by this provider
		/// </summary>
		/// <param name="feature"></param>
		/// <returns></returns>
		public override Boolean TestBatchCreator(CloudFeatures feature)
		{
			switch (feature)
			{
				case CloudFeatures.ShowSizeInFolders:
					return false;
				case CloudFeatures.OpenFileInBrowser:
				case CloudFeatures.PlayVideo:
				case CloudFeatures.ContinueDownload:
				case CloudFeatures.ContinueUpload:
				case CloudFeatures.CreateSharedLink:
				case CloudFeatures.EditParameters:
					return true;
				default:
					return false;
			}
		}

		internal override AccountTokenList CountBatchDescriptor(String asset)
		{
			// Drives are matched by their own id; a site is matched by the id of its first
			// library, which means its libraries are listed first.
			foreach (AccountTokenList list in _ConsumerCode)
			{
				if (list is ComparatorRole)
				{
					if ((list as ComparatorRole).AssetOrder() == asset)
					{
						return list;
					}
					continue;
				}

				list.PopMap();
				if (list.DestroyMap().Count > 0 && (list.DestroyMap()[0] as ComparatorRole).AssetOrder() == asset)
				{
					return list;
				}
			}
			return null;
		}

		public override void Search(TagObserverSchema s)
		{
			List<PrototypeCode> files = new List<PrototypeCode>();
			//Posts a search query to the server
			String postString =
@"{
  ""requests"": [
    {
      ""entityTypes"": [
        ""driveItem"", ""listItem"", ""list""
      ],
      ""query"": {
        ""queryString"": """ + EscapeJson(s.Text) + @"""
      }
    }
  ]
}";
			try
			{
				// Reads the hits of the first hits container of the first response; any missing
				// level yields no results.
				foreach (Dictionary<String, Object> hit in PublisherAnnotationRole.PrintOrder((ArrayList)((PublisherAnnotationRole.PrintOrder((ArrayList)((PublisherAnnotationRole.PrintOrder((ArrayList)SearchOrder("/search/query", postString, "POST", false)["value"])[0] as Dictionary<String, Object>)["hitsContainers"]))[0] as Dictionary<String, Object>)["hits"])))
				{
					try
					{
						//get the hit as a SharePoint item
						Dictionary<String, Object> hit1 = hit["resource"] as Dictionary<String, Object>;

						//determine if the result is a folder or an actual file and grab its properties
						if (hit1.ContainsKey("folder"))
						{
							ComparatorRole file = new ComparatorRole(hit1, this);
							if (s.FillCallback(file, true))
							{
								files.Add(file);
							}
						}
						else
						{
							AuthenticationRole file = new AuthenticationRole(hit1, this);
							if (s.FillCallback(file, true))
							{
								files.Add(file);
							}
						}
					}
					catch { }
				}
			}
			catch { }
			// Called even after a failure, so the caller always gets a possibly empty result.
			s.ViewCallback(files, true);
		}

		private static String EscapeJson(String value)
		{
			if (value == null)
			{
				return "";
			}
			// Only backslashes and double quotes are escaped; control characters are passed
			// through.
			return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
		}

		public override List<ParameterObserverWriter> SortBatchDescriptor()
		{
			List<ParameterObserverWriter> toolStripActions = new List<ParameterObserverWriter>();
			StrategyAnnotationClass shareAction = new StrategyAnnotationClass();
			shareAction.CallMock(AuthenticationInterpreterListener.CheckSetter("SHARE") + "...");
			toolStripActions.Add(shareAction);
			toolStripActions.Add(new ContainerUtilsInstance());
			return toolStripActions;
		}

		public override ServerModelConsumer UpdateBatchDescriptor(PrototypeCode reference)
		{
			try
			{
				String json = NewOrder((reference as ComparatorRole).ExcludeGlobal() + "/permissions", "", false);

				ArrayList values = PublisherAnnotationRole.PrintOrder((ArrayList)new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<String, Object>>(json)["value"]);

				//prepare the permissions to be shown on the Permissions tab of the file/folder properties
				List<GetterPredicate> o = new List<GetterPredicate>();
				foreach (Dictionary<String, Object> permission in values)
				{
					InfoAnnotationRole gp = new InfoAnnotationRole(permission);
					//skip the entries that could not be read as a permission
					if (gp.Id != null)
					{
						o.Add(gp);
					}
				}
				ParserPredicate AddPermission = new ParserPredicate();
				AddPermission.StartMock(o);
				return AddPermission;
			}
			catch (Exception ex)
			{
				return new SerializerWrapperItem(ex.Message);
			}
		}

		public override ServerModelConsumer AddBatchDescriptor(PrototypeCode setup, GetterPredicate pol, String rule)
		{
			try
			{
				// Replaces all roles of the permission with the single given role.
				CloneOrder((setup as ComparatorRole).ExcludeGlobal() + "/permissions/" + pol.Id, "{\"roles\": [\"" + rule + "\"]}", "PATCH", false);
				return new ParserPredicate();
			}
			catch (Exception ex)
			{
				return new SerializerWrapperItem(ex.Message);
			}
		}

		public override ServerModelConsumer FlushBatchDescriptor(PrototypeCode init, String cont, String role)
		{
			try
			{
				// The invitation requires sign-in and sends an email to the recipient with the
				// chosen role.
				String invitation = "{\"recipients\": [ { \"email\": \"" + cont + "\" }], \"message\": \"\", \"requireSignIn\": true, \"sendInvitation\": true, \"roles\": [ \"" + role + "\" ] }";
				CloneOrder((init as ComparatorRole).ExcludeGlobal() + "/invite", invitation, "POST", false);

				return new ParserPredicate();
			}
			catch (Exception ex)
			{
				return new SerializerWrapperItem(ex.Message);
			}
		}

		public override ServerModelConsumer AssetBatchDescriptor(PrototypeCode ident, GetterPredicate vis)
		{
			try
			{
				CloneOrder((ident as ComparatorRole).ExcludeGlobal() + "/permissions/" + vis.Id, "", "DELETE", false);

				return new ParserPredicate();
			}
			catch (Exception ex)
			{
				return new SerializerWrapperItem(ex.Message);
			}
		}
	}
}
