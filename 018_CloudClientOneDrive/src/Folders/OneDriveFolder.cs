/*
 * Models a OneDrive folder for the cloud client and keeps its name, ids, times, size, shared flag,
 * web URL and API item path in step with the JSON dictionaries the service returns. Constructors
 * either parse a property dictionary they are given or call Refresh to fetch one. Refresh fetches
 * the folder's own properties and then its children, page by page, and AddItemToFolder sorts each
 * child into a folder or a file. Ids that start with "items/" are listed from the shared-with-me
 * endpoint instead. Rename, Move, CreateSubfolder, Delete and Copy send a request to GetItemPath,
 * then re-read the returned properties or update the cached parent and child lists. Errors come
 * back as false or a CloudResultError and are not thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CloudClient.Model;
using CloudClientOneDrive;
using System.Net;
using System.Diagnostics;
using System.Web.Script.Serialization;
using CloudClient.Export;
using CloudUploads;
using OneDriveUploads;
using OneDriveItems;
using CollaboratorsUi;

namespace Folders
{
	internal class OneDriveFolder : CloudClient.Model.ICloudFolder
	{
		/// <summary>
		/// Root label from the first constructor or CopyFrom. ProcessProperties appends it as
		/// "[From …]" to top-level names, and the shared bundle builds its name from it.
		/// </summary>
		private string _OverridenName;
		/// <summary>
		/// Null until ProcessProperties or CopyFrom sets it; GetItemPath then falls back to
		/// "items/" + Id.
		/// </summary>
		private string _itemPath;
		private string webPath;

		public  override bool IsShared
		{
			get
			{
				return _IsShared;
			}
		}
			/// <summary>
			/// Set only by ProcessProperties, true when the item has a "remoteItem" or "shared"
			/// key, and by CopyFrom.
			/// </summary>
			bool _IsShared;
		public string GetRootLabel()
		{
			return _OverridenName;
		}

		public string GetWebUrl()
		{
			return webPath;
		}
		private void SetWebUrl(string value)
		{
			webPath = value;
		}

		/// <summary>
		/// copyFrom must be a OneDriveFolder; otherwise each as-cast yields null and reading its
		/// members throws.
		/// </summary>
		public override void CopyFrom(CloudClient.Model.ICloudItem copyFrom)
		{
			base.CopyFrom(copyFrom);
			_IsShared = (copyFrom as OneDriveFolder).IsShared;
			_OverridenName = (copyFrom as OneDriveFolder).GetRootLabel();
			_itemPath = (copyFrom as OneDriveFolder).GetItemPath();
			SetWebUrl((copyFrom as OneDriveFolder).GetWebUrl());
		}

		/// <summary>
		/// Makes no request, so Name and the other metadata stay unset until Refresh runs.
		/// </summary>
		public OneDriveFolder(string id,string rootLabel,  CloudProviderOneDrive provider)
		{
			this._Parent = null;
			this.CloudProvider = provider;
			this.Id =  id;
			this._OverridenName = rootLabel;
		}
		/// <summary>
		/// Refreshes at once, so building a folder from an id costs network calls; Refresh logs
		/// failures rather than throwing them.
		/// </summary>
		public OneDriveFolder(string id,CloudProviderOneDrive provider)
		{
			this._Parent = null;
			this.CloudProvider = provider;
			this.Id = id;
			this.Refresh();
		}
		public OneDriveFolder(Dictionary<string, object> properties,ICloudFolder parent)
		{
			_Parent = parent;
			// parent must be a OneDriveFolder, since the provider is taken from it.
			CloudProvider = ((OneDriveFolder)parent).CloudProvider;
			ProcessProperties(properties);
		}
		public OneDriveFolder(Dictionary<string, object> properties,CloudProviderOneDrive provider)
		{
			_Parent = null;
			CloudProvider = provider;
			ProcessProperties(properties);
		}

		/// <summary>
		/// Example: Id "ABC" with no stored path gives "items/ABC".
		/// </summary>
		internal string GetItemPath()
		{
			return _itemPath ?? "items/" + Id;
		}

		/// <summary>
		/// Items from another drive are addressed as driveId!id. Example: remoteItem id "X" with
		/// parent driveId "D" gives "items/D!X". A "shared" item with a parentReference uses its
		/// own Id with that driveId. A remoteItem lacking these keys throws KeyNotFoundException.
		/// </summary>
		private string GetPathFromProperties(Dictionary<string, object> properties)
		{
			if (properties != null && properties.ContainsKey("remoteItem"))
			{
				var remoteItem = properties["remoteItem"] as Dictionary<string, object>;
				var id = remoteItem["id"] as string;
				var driveId = (remoteItem["parentReference"] as Dictionary<string, object>)["driveId"] as string;
				return "items/" + driveId + "!" + id;
			}
			if (properties != null && properties.ContainsKey("shared"))
			{
				if (properties.ContainsKey("parentReference"))
				{
					var driveId = (properties["parentReference"] as Dictionary<string, object>)["driveId"] as string;
					return "items/" + driveId + "!" + Id;
				}
			}
			return "items/" + Id;
		}

		public override string FullPath
		{
			get
			{
				// Builds the missing parent with the id-only constructor, which refreshes it. The
				// first read can therefore fetch every ancestor in turn, each one caching its own
				// _Parent.
				if (_Parent == null && Parent_Id != null)
				{
					_Parent = new OneDriveFolder(Parent_Id, (CloudProviderOneDrive)CloudProvider);
				}
				if (_Parent != null)
				{
					return _Parent.FullPath + "/" + Name;
				}
				return Name;
			}
		}

		/// <summary>
		/// Needs "name" and "id", plus both timestamps at the top level or under fileSystemInfo; a
		/// missing key throws. Parent_Id changes only when a parentReference is present.
		/// </summary>
		private void ProcessProperties(Dictionary<string, object> properties)
		{
			Name = (string)properties["name"];
			Id = (string)properties["id"];
		
			if (properties.ContainsKey("parentReference"))
			{
				var parentReference = (Dictionary<string, object>) properties["parentReference"];
				if (parentReference.ContainsKey("id"))
				{
					Parent_Id = parentReference["id"] as string;
				}
				else
				{
					Parent_Id = null;
				}
			}
			// The root item without a parent id gets a localized display name.
			if (Name== Strings.idRoot && Parent_Id == null)
			{
				Name = OneDriveResources.GetString("StrAllFiles");
			}
			// When fileSystemInfo is present, its timestamps replace the top-level ones.
			var timeInfo = properties;
			if (properties.ContainsKey("fileSystemInfo"))
			{
				timeInfo = (Dictionary<string, object>) properties["fileSystemInfo"];
			}
			DateTime t;
			// A failed parse leaves t at default(DateTime), so an unreadable stamp becomes
			// DateTime.MinValue and does not throw. RoundtripKind keeps the UTC or offset kind
			// from the text.
			DateTime.TryParse((string)timeInfo["createdDateTime"],null,System.Globalization.DateTimeStyles.RoundtripKind,out t);
			CreatedTime = (t);
			DateTime.TryParse((string)timeInfo["lastModifiedDateTime"], null, System.Globalization.DateTimeStyles.RoundtripKind, out t);
			UpdatedTime = (t);
			if (properties.ContainsKey("size"))
			{
				Size = long.Parse(properties["size"].ToString());
			}

			_IsShared = properties.ContainsKey("remoteItem") || properties.ContainsKey("shared");
			if (properties.ContainsKey("webUrl"))
			{
				SetWebUrl(properties["webUrl"] as string);
			}

			// Must come after Id is assigned, because the shared branch of GetPathFromProperties
			// reads Id.
			_itemPath = GetPathFromProperties(properties);
			
			// A top-level item with a root label becomes, for example, "Docs [From Work]" and
			// returns early. Without a label, the provider's details for Id replace Name when they
			// exist.
			if (Parent_Id == null || Parent_Id.Length == 0)
			{
				if (_OverridenName != null)
				{
					Name = Name + " [From " + _OverridenName + "]";
					return;
				}
				var details = ((CloudProviderOneDrive) CloudProvider).GetOtherDetails(Id);
				if (details != null)
				{
					Name = details.Name;
				}
			}
		}
		/// <summary>
		/// When the lists are omitted, entries go straight into this folder's live SubDirectories
		/// and Files, as in CreateSubfolder. A "folder" key, or a remoteItem whose own dictionary
		/// has one, gives a child folder; everything else becomes a OneDriveFile.
		/// </summary>
		private void AddItemToFolder (Dictionary<string,object> folderOrFile, List<CloudClient.Model.ICloudFolder > folders = null, List<CloudClient.Model.ICloudFile>files = null)
		{
			if (folders == null) folders = SubDirectories;
			if (files == null) files = Files;

			if (folderOrFile.ContainsKey("folder"))
			{
				CloudClient.Model.ICloudFolder folder = new OneDriveFolder(folderOrFile, this);
				folders.Add(folder);
				return;
			}
			if (folderOrFile.ContainsKey("remoteItem"))
			{
				var remoteItem = (folderOrFile["remoteItem"] as Dictionary<string, object>);
				if (remoteItem.ContainsKey("folder"))
				{
					CloudClient.Model.ICloudFolder folder = new OneDriveFolder(folderOrFile, this);
					folders.Add(folder);
					return;
				}
				files.Add(new OneDriveFile(folderOrFile, this));
			}
			else
			{
				CloudClient.Model.ICloudFile file = new OneDriveFile(folderOrFile, this);
				files.Add(file);
			}

		}
		/// <summary>
		/// Keeps only shared items whose remote parent driveId occurs in this folder's Id. An entry
		/// that fails to parse is skipped. An empty reply, a reply without "value", or any other
		/// failure returns false and leaves the children as they were, though Name already carries
		/// the "[Shared]" suffix.
		/// </summary>
		private bool RefreshSharedBundle()
		{
			try
			{
				Name = _OverridenName + " [Shared]";
				List<CloudClient.Model.ICloudFolder > sharedFolders = new List<CloudClient.Model.ICloudFolder>();
				List<CloudClient.Model.ICloudFile> sharedFiles = new List<CloudClient.Model.ICloudFile>();
				var result = ((CloudProviderOneDrive)CloudProvider).GetPropertiesApiQuery("me/drive/" + ((CloudProviderOneDrive)CloudProvider).GetPrefix() + "sharedWithMe", "");
				if (result.Count == 0 || !result.ContainsKey("value"))
					return false;
				foreach (Dictionary<string, object> folderOrFileDict in CloudProviderOneDrive.AsArrayList(result["value"]))
				{
					try
					{
						var remoteItem = (Dictionary<string, object>)folderOrFileDict["remoteItem"];
						var driveId = (string)((Dictionary<string,object>)remoteItem["parentReference"])["driveId"];
						// Substring test, for example Id "items/D1" matches driveId "D1".
						if (Id.Contains(driveId))
							AddItemToFolder(remoteItem, sharedFolders, sharedFiles);
					}
					catch { }
				}
				SetSubDirectories(sharedFolders);
				SetFiles(sharedFiles);
			}
			catch
			{
				return false;
			}
			return true;
		}
		
		public override bool Refresh()
		{
			try
			{
				if (Id.StartsWith("items/"))
				{
					return RefreshSharedBundle();
				}
				// ProcessProperties may replace _itemPath, so GetItemPath is read again for the
				// children request below.
				var properties = ((CloudProviderOneDrive)CloudProvider).GetPropertiesApiQuery(GetItemPath() + "/","$expand=thumbnails");
				ProcessProperties(properties);

				string n = GetItemPath() + "/children";

				properties = (((CloudProviderOneDrive)CloudProvider).GetPropertiesApiQuery(n,"?$expand=thumbnails"));
				List<CloudClient.Model.ICloudFolder > returnedDirectories = new List<CloudClient.Model.ICloudFolder>() ;
				List<CloudClient.Model.ICloudFile> returnedFiles = new List<CloudClient.Model.ICloudFile>();
				// Without a "value" array the folder is treated as empty, and the lists are
				// assigned straight to the properties.
				if (!properties.ContainsKey("value"))
				{
					SubDirectories = returnedDirectories;
					Files = returnedFiles;
					return true;
				}
				ArrayList list1 = CloudProviderOneDrive.AsArrayList(properties["value"]);
				bool hasMore = false;

				// Each pass adds the current page, then follows the absolute next link (the code
				// accepts either casing) with the bearer token until no link remains.
				// MaxJsonLength is raised so that large pages are not rejected by the serializer's
				// default limit.
				do
				{
					foreach (Dictionary<string, object> folderOrFile in list1)
					{
						AddItemToFolder(folderOrFile, returnedDirectories, returnedFiles);
					}
					hasMore = properties.ContainsKey("@odata.nextLink") || properties.ContainsKey("@odata.nextlink");
					if (hasMore)
					{
						string nextLink;
						if (properties.ContainsKey("@odata.nextLink"))
						{
							nextLink = properties["@odata.nextLink"] as string;
						}
						else
						{
							nextLink = properties["@odata.nextlink"] as string;
						}
						using (WebClient wc = new WebClient())
						{
							wc.Encoding = System.Text.Encoding.UTF8;
							wc.Headers.Add("Authorization", "Bearer "+((CloudProviderOneDrive)CloudProvider).GetToken());
							var res = wc.DownloadString(nextLink);
							JavaScriptSerializer jss = new JavaScriptSerializer();
							jss.MaxJsonLength = Int32.MaxValue;
							properties = jss.Deserialize<Dictionary<string, object>>(res);
							list1 = CloudProviderOneDrive.AsArrayList(properties["value"]);
						}
					}
					
				} while (hasMore);
				// The children are swapped in only after every page has loaded, so a failure
				// partway through keeps the previous lists.
				SetSubDirectories(returnedDirectories);
				SetFiles(returnedFiles);
			}
			catch (Exception ex)
			{
				CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Critical,
					"Failed to refresh folder: '" + Name + "': " + ex.Message);
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// A folder with no parent cannot be renamed; false converts to a CloudResult. Re-reading
		/// the PATCH reply makes Name match what the server stored.
		/// </summary>
		public override CloudClient.Model.CloudResult Rename(string new_name)
		{
			if (_Parent == null)
				return false;
			try
			{
				new_name = '"' + new_name + '"';
				string jsons = "{\"name\":" + new_name +"}";
				var properties= ((CloudProviderOneDrive) CloudProvider).GetPropertiesStringApiQuery(GetItemPath(), jsons, "PATCH");
				ProcessProperties(properties);
				return true;
			}
			catch (Exception ex)
			{
				return new CloudResultError(ex.Message);
			}
		}

		/// <summary>
		/// After a successful PATCH the folder leaves the old parent's cached list and joins the
		/// target's, each only if that list is loaded.
		/// </summary>
		public override CloudClient.Model.CloudResult Move(CloudClient.Model.ICloudFolder target)
		{
			if (_Parent==null)
				return false;
			if (target==Parent)
				return false;
			try
			{
				string builtMove = "{\"parentReference\":{\"id\":\""+target.Id+"\"}}";
				var properties = ((CloudProviderOneDrive) CloudProvider).GetPropertiesStringApiQuery(GetItemPath(), builtMove, "PATCH");
				ProcessProperties(properties);
				if (_Parent != null && _Parent.SubDirectories != null)
				{
					_Parent.SubDirectories.Remove(this);
				}
				_Parent = target;
				if (target.SubDirectories != null)
				{
					target.SubDirectories.Add(this);
				}
				return true;
			}
			catch (Exception ex)
			{
				return new CloudResultError(ex.Message);
			}
		}

		/// <summary>
		/// An existing subfolder with the same name counts as success and sends no request. The
		/// "rename" conflict behavior lets the service choose another name on a clash, and the
		/// reply is added straight to SubDirectories.
		/// </summary>
		public override CloudClient.Model.CloudResult CreateSubfolder(string foldername)
		{
			var existing = GetSubfolderByName(foldername);
			if (existing!=null)
				return true;
			try
			{
				string newFolderString = "{\"name\":\""+ foldername + "\",\"folder\": {},\"@microsoft.graph.conflictBehavior\": \"rename\"}";
				
				var properties = ((CloudProviderOneDrive) CloudProvider).GetPropertiesStringApiQuery(GetItemPath()+ "/children", newFolderString, "POST");
				AddItemToFolder(properties);
				return true;
			}
			catch (Exception ex)
			{
				return new CloudResultError(ex.Message);
			}
		}
		/// <summary>
		/// The cached parent list changes only after the DELETE request succeeds.
		/// </summary>
		public override CloudClient.Model.CloudResult Delete()
		{
			if (_Parent == null)
				return false;
			try
			{
				((CloudProviderOneDrive) CloudProvider).SendRequest(GetItemPath(), "", "DELETE");
				if (_Parent != null && _Parent.SubDirectories != null)
				{
					_Parent.SubDirectories.Remove(this);
				}
				return true;
			}
			catch (Exception ex)
			{
				return new CloudResultError(ex.Message);
			}
		}

		/// <summary>
		/// Posts a copy action, then polls the status URL from the reply's Location header with a
		/// second client that sends no Authorization header. The target is refreshed afterwards so
		/// that the copy shows up.
		/// </summary>
		public override CloudClient.Model.CloudResult Copy(CloudClient.Model.ICloudFolder target)
		{
			if (_Parent == null)
				return false;
			if (target==Parent)
				return false;
			try
			{
				if (Files == null || SubDirectories == null)
					Refresh();
				string jsonReqString = "{\"parentReference\":{\"id\":\"" + target.Id + "\"}}";
				
				using (WebClient wc = new WebClient())
				{
					wc.Encoding = System.Text.Encoding.UTF8;
					wc.Headers.Add("Authorization", "Bearer "+((CloudProviderOneDrive)CloudProvider).GetToken());
					wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");

					wc.UploadString(((CloudProviderOneDrive) CloudProvider).RootUri+GetItemPath() + "/" + ((CloudProviderOneDrive)CloudProvider).GetPrefix() + "copy?@microsoft.graph.conflictBehavior=rename", "POST", jsonReqString);
					string location = wc.ResponseHeaders["Location"];
					string copyError = null;
					try
					{
						// Polls every 2 s for up to 1200 tries, so about 40 minutes at most before
						// giving up. Completion is seen as the text "completed" in the status
						// body, failure as "failed"; a polling error fails the copy.
						int attemptsLeft = 1200;
						using (WebClient downWc = new WebClient())
						{
							string locationJson;
							do
							{
								System.Threading.Thread.Sleep(2000);
								locationJson = downWc.DownloadString(location);
								attemptsLeft--;
							} while (!locationJson.Contains("completed") && !locationJson.Contains("status\":\"failed") && attemptsLeft > 0);
							// The loop also ends on "failed" or when the attempts run out; neither
							// reply contains "completed", so both throw into the outer catch.
							if (!locationJson.Contains("completed"))
								copyError = "The copy operation did not complete.";
							System.Threading.Thread.Sleep(1500);
						}
					}
					catch (Exception pollError)
					{
						copyError = pollError.Message;
					}
					if (copyError != null)
						throw new Exception(copyError);
				}
				target.Refresh();
				return true;
			}
			catch (Exception ex)
			{
				return new CloudResultError(ex.Message);
			}
		}

		/// <summary>
		/// The lock on this keeps concurrent uploads from refreshing the same folder twice. The
		/// limit is 4*1024*1024 = 4194304 bytes: a file of exactly that size uses
		/// OneDriveFileUploader, while one byte more uses ResumableUploader, the only uploader that
		/// receives overwriteId.
		/// </summary>
		public override CloudClient.Model.IUploader CreateUploader(Stream fileToUpload, string name, long length, DateTime createTime, DateTime editTime, string overwriteId)
		{
			lock (this)
			{
				if (Files == null)
				{
					Refresh();
				}
			}
			var multipart = false;
			if (length > (4*1024*1024))
				multipart = true;
			if (!multipart)
				return new OneDriveFileUploader(this, fileToUpload, name, length, createTime, editTime);
			return new ResumableUploader(this,fileToUpload,name,length,createTime,editTime,overwriteId);
		}		
		/// <summary>
		/// Any failure to launch the browser, such as a missing URL, is ignored.
		/// </summary>
		public override void OpenInWebBrowser()
		{
			try
			{
				Process.Start( GetWebUrl());
			}
			catch
			{
				
			}
		}

		/// <summary>
		/// Asks for a view-only link and returns link.webUrl from the reply, or "" on any failure.
		/// </summary>
		public override string GetShareLink()
		{
			string args = "{\"type\": \"view\"}";
			try
			{
				var result =
					((CloudProviderOneDrive) CloudProvider).GetPropertiesStringApiQuery(GetItemPath() + "/" + ((CloudProviderOneDrive)CloudProvider).GetPrefix() + "createLink", args, "POST");
				var shareDict = result["link"] as Dictionary<string, object>;
				return shareDict["webUrl"] as string;
			}
			catch 
			{
				return "";
			}
		}

		/// <summary>
		/// Returns a single page, listing this folder's collaborators and their roles.
		/// </summary>
		public override List<CloudClient.Model.PropertiesPage> GetPropertiesPages()
		{
			List<PropertiesPage> pages = new List<PropertiesPage>();
			CollaboratorsPropertiesPage pg = new CollaboratorsPropertiesPage(Utils.GetGlobalizationString("StrCollaborators"),new RoleCollaboratorsPage(this));
			pages.Add(pg);
			return pages;
		}
	}			
}
