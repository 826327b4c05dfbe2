/*
 * Models one folder of a OneDrive for Business or SharePoint drive and talks to the Microsoft
 * Graph beta endpoints for it. A folder is built either from a bare id, in which case it loads
 * itself through Refresh, or from a Graph item dictionary that ParseProperties turns into name,
 * parent id, drive id, timestamps, shared flag, web URL and resource path. Refresh reads the
 * folder's own item, then pages through its children and has AddItem sort each child into new
 * folder and file lists. Those lists replace the cached ones only after every page has loaded.
 * Rename, Move, Delete, CreateSubfolder, Copy and GetShareLink all send requests to
 * GetResourcePath, and the moves and deletes also patch the cached lists of the parent and
 * destination.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using CloudClient.Export;
using CloudClient.Model;
using CloudClientOneDriveForBusiness;
using CloudSharePoint;
using OneDriveBusiness.Items;
using UploadHandlers;

namespace OneDriveBusiness
{
	internal class OneDriveFolder : ICloudFolder
	{
		public string GetWebUrl()
		{
			return this.webUrl;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetWebUrl(string url)
		{
			this.webUrl = url;
		}

		public string GetDisplayName()
		{
			return this.displayName;
		}

		public override bool IsShared
		{
			get { return this.isShared; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetDriveId()
		{
			return this.driveId;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetDriveId(string id)
		{
			this.driveId = id;
		}

		/// <summary>
		/// The argument must be a OneDriveFolder; otherwise a cast throws after base.CopyFrom has
		/// already copied the shared members.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void CopyFrom(ICloudItem item)
		{
			base.CopyFrom(item);
			this.isShared = item.IsShared;
			this.displayName = ((OneDriveFolder)item).GetDisplayName();
			this.resourcePath = ((OneDriveFolder)item).GetResourcePath();
			this.SetWebUrl(((OneDriveFolder)item).GetWebUrl());
			this.SetDriveId(((OneDriveFolder)item).GetDriveId());
		}

		/// <summary>
		/// Makes no network call: only id, name and provider are set. Without a drive id,
		/// resourcePath stays null and GetResourcePath falls back to the signed-in user's own
		/// drive.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public OneDriveFolder(string id, string name, CloudProviderOneDriveForBusiness provider, string drive = null)
		{
			base._Parent = null;
			base.CloudProvider = provider;
			base.Id = id;
			this.displayName = name;
			base.Name = name;
			if (drive != null)
			{
				this.SetDriveId(drive);
				this.resourcePath = "https://graph.microsoft.com/beta/drives/" + this.GetDriveId() + "/items/" + base.Id;
			}
		}

		/// <summary>
		/// Calls Refresh at once, so constructing it issues Graph requests; Name and the parent id
		/// come from that response, and a failed refresh only logs and leaves them unset.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public OneDriveFolder(string id, CloudProviderOneDriveForBusiness provider, string drive = null)
		{
			base._Parent = null;
			base.CloudProvider = provider;
			base.Id = id;
			if (drive != null)
			{
				this.SetDriveId(drive);
				this.resourcePath = "https://graph.microsoft.com/beta/drives/" + this.GetDriveId() + "/items/" + base.Id;
			}
			this.Refresh();
		}

		/// <summary>
		/// The dictionary must contain "name", "id" and created/modified timestamps, or
		/// ParseProperties throws from inside the constructor.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public OneDriveFolder(Dictionary<string, object> properties, ICloudFolder parent)
		{
			base._Parent = parent;
			base.CloudProvider = parent.CloudProvider;
			this.ParseProperties(properties);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public OneDriveFolder(Dictionary<string, object> properties, CloudProviderOneDriveForBusiness provider)
		{
			base._Parent = null;
			base.CloudProvider = provider;
			this.ParseProperties(properties);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal string GetResourcePath()
		{
			// When no drive-specific path was built, the id is appended to the current user's
			// drive: id "ABC" gives ".../beta/me/drive/items/ABC".
			return this.resourcePath ?? ("https://graph.microsoft.com/beta/me/drive/items/" + base.Id);
		}

		/// <summary>
		/// Picks the path in priority order: remote item, then parentReference, then a previously
		/// stored drive id, then the user's own drive. Every branch that finds a drive id also
		/// stores it through SetDriveId.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string BuildResourcePath(Dictionary<string, object> properties)
		{
			if (properties != null && properties.ContainsKey("remoteItem"))
			{
				// For a shared remote item the path uses the remote item's own id and its parent's
				// drive id, not this entry's local id.
				Dictionary<string, object> dic = properties["remoteItem"] as Dictionary<string, object>;
				string realId = dic["id"] as string;
				dic = dic["parentReference"] as Dictionary<string, object>;
				this.SetDriveId(dic["driveId"] as string);
				return "https://graph.microsoft.com/beta/drives/" + this.GetDriveId() + "/items/" + realId;
			}
			if (properties != null && properties.ContainsKey("parentReference"))
			{
				if (properties.ContainsKey("parentReference"))
				{
					Dictionary<string, object> hold = properties["parentReference"] as Dictionary<string, object>;
					this.SetDriveId(hold["driveId"] as string);
					return "https://graph.microsoft.com/beta/drives/" + this.GetDriveId() + "/items/" + base.Id;
				}
				return "https://graph.microsoft.com/beta/me/drive/items/" + base.Id;
			}
			else
			{
				if (!string.IsNullOrEmpty(this.GetDriveId()))
				{
					return "https://graph.microsoft.com/beta/drives/" + this.GetDriveId() + "/items/" + base.Id;
				}
				return "https://graph.microsoft.com/beta/me/drive/items/" + base.Id;
			}
		}

		public override string FullPath
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// The parent chain is built lazily with the Refresh-calling constructor. Each
				// missing ancestor therefore costs Graph requests, and the recursion stops at an
				// item with no parent id. For example, a root named "Documents" with child "A"
				// yields "Documents/A".
				if (this._Parent == null && base.Parent_Id != null)
				{
					this._Parent = new OneDriveFolder(base.Parent_Id, (CloudProviderOneDriveForBusiness)base.CloudProvider, this.GetDriveId());
				}
				if (this._Parent != null)
				{
					return this._Parent.FullPath + "/" + base.Name;
				}
				return base.Name;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ParseProperties(Dictionary<string, object> properties)
		{
			// Missing "name" or "id" throws KeyNotFoundException; Refresh, Rename and Move catch
			// it as a failure.
			base.Name = (string)properties["name"];
			base.Id = (string)properties["id"];
			if (properties.ContainsKey("parentReference"))
			{
				Dictionary<string, object> parentReference = (Dictionary<string, object>)properties["parentReference"];
				if (parentReference.ContainsKey("id"))
				{
					base.Parent_Id = (parentReference["id"] as string);
				}
				else
				{
					base.Parent_Id = null;
				}
				if (parentReference.ContainsKey("driveId"))
				{
					this.SetDriveId(parentReference["driveId"] as string);
				}
			}
			// A SharePoint drive root arrives named "root", so it takes the constructor-given
			// display name or else the name of the provider's root with the same drive id.
			if (base.Name == "root" && base.Parent_Id == null && base.CloudProvider is CloudProviderSharePoint)
			{
				if (this.displayName != null)
				{
					base.Name = this.displayName;
				}
				else
				{
					ICloudFolder root = ((CloudProviderOneDriveForBusiness)base.CloudProvider).GetRootWithID(this.GetDriveId());
					if (root != null)
					{
						base.Name = root.Name;
					}
				}
			}
			// Timestamps are read from the fileSystemInfo facet when present, otherwise from the
			// item itself. A failed parse leaves DateTime's default value, and RoundtripKind keeps
			// the UTC kind of "Z" timestamps.
			Dictionary<string, object> fileSystemInfo = properties;
			if (properties.ContainsKey("fileSystemInfo"))
			{
				fileSystemInfo = (Dictionary<string, object>)properties["fileSystemInfo"];
			}
			DateTime dateTime;
			DateTime.TryParse((string)fileSystemInfo["createdDateTime"], null, System.Globalization.DateTimeStyles.RoundtripKind, out dateTime);
			base.CreatedTime = dateTime;
			DateTime.TryParse((string)fileSystemInfo["lastModifiedDateTime"], null, System.Globalization.DateTimeStyles.RoundtripKind, out dateTime);
			base.UpdatedTime = dateTime;
			if (properties.ContainsKey("size"))
			{
				base.Size = long.Parse(properties["size"].ToString());
			}
			// Remote items and items with the "shared" facet count as shared.
			this.isShared = (properties.ContainsKey("remoteItem") || properties.ContainsKey("shared"));
			if (properties.ContainsKey("webUrl"))
			{
				this.SetWebUrl(properties["webUrl"] as string);
			}
			// Runs last because its fallback branch depends on the drive id that the
			// parentReference block above may have just stored.
			this.resourcePath = this.BuildResourcePath(properties);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddItem(Dictionary<string, object> folderOrFile, List<ICloudFolder> folders = null, List<ICloudFile> files = null)
		{
			// Null lists default to the live cached collections, which lets CreateSubfolder append
			// straight into SubDirectories while Refresh fills fresh lists.
			if (folders == null)
			{
				folders = base.SubDirectories;
			}
			if (files == null)
			{
				files = base.Files;
			}
			// An item with the "folder" facet becomes a folder; everything without it, other than
			// a remote folder, becomes a OneDriveFile.
			if (folderOrFile.ContainsKey("folder"))
			{
				folders.Add(new OneDriveFolder(folderOrFile, this));
				return;
			}
			// A remote item is added as a folder when it is one, else as a file.
			if (folderOrFile.ContainsKey("remoteItem"))
			{
				if ((folderOrFile["remoteItem"] as Dictionary<string, object>).ContainsKey("folder"))
				{
					folders.Add(new OneDriveFolder(folderOrFile, this));
					return;
				}
				files.Add(new OneDriveFile(folderOrFile, this));
			}
			else
			{
				files.Add(new OneDriveFile(folderOrFile, this));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool RefreshSharedWithMe()
		{
			try
			{
				// Built from displayName rather than Name, so repeated refreshes do not stack the
				// suffix.
				base.Name = this.displayName + " (Shared with me)";
				List<ICloudFolder> newFolders = new List<ICloudFolder>();
				List<ICloudFile> newFiles = new List<ICloudFile>();
				Dictionary<string, object> dictionary = ((CloudProviderOneDriveForBusiness)base.CloudProvider).GetJson("/me/drive/sharedWithMe", string.Empty);
				// An empty response or one without "value" returns false and leaves the cached
				// lists untouched.
				if (dictionary.Count == 0 || !dictionary.ContainsKey("value"))
				{
					return false;
				}
				foreach (Dictionary<string, object> sharedItem in CloudProviderOneDriveForBusiness.JsonList(dictionary["value"]))
				{
					// Each shared item is parsed on its own; one without remoteItem or
					// parentReference is skipped silently rather than failing the whole listing.
					try
					{
						Dictionary<string, object> remoteItem = (Dictionary<string, object>)sharedItem["remoteItem"];
						string parentDrId = (string)((Dictionary<string, object>)remoteItem["parentReference"])["driveId"];
						// Keeps only shared items whose remote parent drive id appears inside this
						// folder's id. The remoteItem dictionary itself is passed on, so children
						// parse the remote id and parentReference.
						if (base.Id.Contains(parentDrId))
						{
							this.AddItem(remoteItem, newFolders, newFiles);
						}
					}
					catch
					{
					}
				}
				base.SetSubDirectories(newFolders);
				base.SetFiles(newFiles);
			}
			catch
			{
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Refresh()
		{
			bool result;
			try
			{
				// An id that is itself a drives URL marks a shared-with-me view, which is listed
				// from /me/drive/sharedWithMe instead of a children request.
				if (base.Id.StartsWith("https://graph.microsoft.com/beta/drives/"))
				{
					result = this.RefreshSharedWithMe();
				}
				else
				{
					// The folder's own item is fetched and parsed first, so the children request
					// below uses the freshly built resource path.
					Dictionary<string, object> dictionary = ((CloudProviderOneDriveForBusiness)base.CloudProvider).GetJson(this.GetResourcePath() + "/", "");
					this.ParseProperties(dictionary);
					dictionary = ((CloudProviderOneDriveForBusiness)base.CloudProvider).GetJson(this.GetResourcePath() + "/children", "?$expand=thumbnails");
					List<ICloudFolder> newSubDirs = new List<ICloudFolder>();
					List<ICloudFile> newFiles = new List<ICloudFile>();
					// With no "value" key the folder is treated as empty; the lists are assigned
					// directly rather than through the Set methods.
					if (!dictionary.ContainsKey("value"))
					{
						base.SubDirectories = newSubDirs;
						base.Files = newFiles;
						result = true;
					}
					else
					{
						ArrayList values = CloudProviderOneDriveForBusiness.JsonList(dictionary["value"]);
						bool hasMore = false;
						// Each pass adds the current page, then follows the next link under either
						// casing of the key. The next page is fetched with the bearer token and
						// MaxJsonLength raised so large pages deserialize. The loop ends on the
						// first page without a next link.
						do
						{
							foreach (Dictionary<string, object> dic in values)
							{
								this.AddItem(dic, newSubDirs, newFiles);
							}
							hasMore = (dictionary.ContainsKey("@odata.nextLink") || dictionary.ContainsKey("@odata.nextlink"));
							if (hasMore)
							{
								string next;
								if (dictionary.ContainsKey("@odata.nextLink"))
								{
									next = (dictionary["@odata.nextLink"] as string);
								}
								else
								{
									next = (dictionary["@odata.nextlink"] as string);
								}
								using (WebClient webClient = new WebClient())
								{
									webClient.Encoding = Encoding.UTF8;
									webClient.Headers.Add("Authorization", "Bearer " + ((CloudProviderOneDriveForBusiness)base.CloudProvider).GetAccessToken());
									string responsejson = webClient.DownloadString(next);
									dictionary = new JavaScriptSerializer
									{
										MaxJsonLength = int.MaxValue
									}.Deserialize<Dictionary<string, object>>(responsejson);
									values = CloudProviderOneDriveForBusiness.JsonList(dictionary["value"]);
								}
							}
						}
						while (hasMore);
						// Any exception in any page jumps to the catch, so the previous lists
						// survive and false is returned after logging.
						base.SetSubDirectories(newSubDirs);
						base.SetFiles(newFiles);
						result = true;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Instance.DoLog(Log.LogImportance.Error, "Could not refresh " + base.Name + ". Reason: " + ex.Message);
				result = false;
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override CloudResult Rename(string name)
		{
			// A folder without a parent, such as a drive root, cannot be renamed and returns false
			// with no request sent.
			if (this._Parent == null)
			{
				return false;
			}
			CloudResult result;
			try
			{
				name = "\"" + name + "\"";
				// The "rename" conflict behaviour makes the server choose another name when the
				// requested one is taken. The response is reparsed, so Name ends up as the
				// server's final name.
				string content = string.Concat(new string[]
				{
					"{\"name\":",
					name,
					",\"@microsoft.graph.conflictBehavior\":\"",
					"rename",
					"\"}"
				});
				Dictionary<string, object> dictionary = ((CloudProviderOneDriveForBusiness)base.CloudProvider).RequestJson(this.GetResourcePath(), content, "PATCH");
				this.ParseProperties(dictionary);
				result = true;
			}
			catch (Exception ex)
			{
				result = new CloudResultError(ex.Message);
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override CloudResult Move(ICloudFolder destination)
		{
			if (this._Parent == null)
			{
				return false;
			}
			// Moving into the current parent is refused; the check compares references, not ids.
			if (destination == base.Parent)
			{
				return false;
			}
			CloudResult result;
			try
			{
				// Only the parent id is patched, so the folder keeps its name in the destination.
				string content = "{\"parentReference\":{ \"id\": \"" + destination.Id + "\"}}";
				Dictionary<string, object> dictionary = ((CloudProviderOneDriveForBusiness)base.CloudProvider).RequestJson(this.GetResourcePath(), content, "PATCH");
				this.ParseProperties(dictionary);
				// The local tree is updated only after the server accepts the move, and only for
				// lists that are already loaded.
				if (this._Parent != null && this._Parent.SubDirectories != null)
				{
					this._Parent.SubDirectories.Remove(this);
				}
				this._Parent = destination;
				if (destination.SubDirectories != null)
				{
					destination.SubDirectories.Add(this);
				}
				result = true;
			}
			catch (Exception ex)
			{
				result = new CloudResultError(ex.Message);
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override CloudResult CreateSubfolder(string name)
		{
			// An existing subfolder of the same name counts as success and sends no request.
			if (base.GetSubfolderByName(name) != null)
			{
				return true;
			}
			CloudResult result;
			try
			{
				string content = "{\"name\":\"" + name + "\",\"folder\":{ }}";
				Dictionary<string, object> dictionary = ((CloudProviderOneDriveForBusiness)base.CloudProvider).RequestJson(this.GetResourcePath() + "/children", content, "POST");
				// Null lists make AddItem append the created folder directly to this folder's
				// SubDirectories.
				this.AddItem(dictionary, null, null);
				result = true;
			}
			catch (Exception ex)
			{
				result = new CloudResultError(ex.Message);
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override CloudResult Delete()
		{
			if (this._Parent == null)
			{
				return false;
			}
			CloudResult result;
			try
			{
				((CloudProviderOneDriveForBusiness)base.CloudProvider).SendJson(this.GetResourcePath(), "", "DELETE");
				// Only the parent's cached list is changed; this object itself is left as is.
				if (this._Parent != null && this._Parent.SubDirectories != null)
				{
					this._Parent.SubDirectories.Remove(this);
				}
				result = true;
			}
			catch (Exception ex)
			{
				result = new CloudResultError(ex.Message);
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override CloudResult Copy(ICloudFolder destination)
		{
			if (this._Parent == null)
			{
				return false;
			}
			if (destination == base.Parent)
			{
				return false;
			}
			CloudResult result;
			try
			{
				// The folder's own lists are loaded first if either is still missing.
				if (base.Files == null || base.SubDirectories == null)
				{
					this.Refresh();
				}
				string content = "{\"parentReference\":{ \"id\": \"" + destination.Id + "\"}}";
				using (WebClient webClient = new WebClient())
				{
					webClient.Encoding = Encoding.UTF8;
					webClient.Headers.Add("Authorization", "Bearer " + ((CloudProviderOneDriveForBusiness)base.CloudProvider).GetAccessToken());
					webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json");
					// Graph copies asynchronously: the POST returns a Location header with a
					// monitor URL, which is polled below.
					webClient.UploadString(((CloudProviderOneDriveForBusiness)base.CloudProvider).RouteBase + this.GetResourcePath() + "/copy", "POST", content);
					string location = webClient.ResponseHeaders["Location"];
					string copyError = null;
					try
					{
						// Polls every 2 s, up to 1200 times, so the wait is capped at about 2400 s
						// (40 minutes). A polling error fails the copy.
						int timeout = 1200;
						using (WebClient checker = new WebClient())
						{
							string responsejson;
							do
							{
								Thread.Sleep(2000);
								responsejson = checker.DownloadString(location);
								timeout--;
							}
							while (!responsejson.Contains("\"percentageComplete\":100") && !responsejson.Contains("status\":\"failed") && timeout > 0);
							if (!responsejson.Contains("\"percentageComplete\":100"))
								copyError = "The copy operation did not complete.";
							Thread.Sleep(1500);
						}
					}
					catch (Exception pollError)
					{
						copyError = pollError.Message;
					}
					if (copyError != null)
						throw new Exception(copyError);
				}
				// The destination is re-listed once the monitor reports 100 percent.
				destination.Refresh();
				result = true;
			}
			catch (Exception ex)
			{
				result = new CloudResultError(ex.Message);
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IUploader CreateUploader(Stream stream, string fileName, long size, DateTime createDate, DateTime lastWriteDate, string md5)
		{
			// The lock keeps concurrent uploads from refreshing the same folder at once. If
			// Refresh fails, Files stays null and the next caller retries.
			lock (this)
			{
				if (base.Files == null)
				{
					this.Refresh();
				}
			}
			// An empty or negative size goes to SimpleUploader; any positive size uses
			// SharePointUploader, which also receives the md5.
			if (size <= 0L)
			{
				return new SimpleUploader(this, stream, fileName, size, createDate, lastWriteDate);
			}
			return new SharePointUploader(this, stream, fileName, size, createDate, lastWriteDate, md5);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void OpenInWebBrowser()
		{
			try
			{
				// Starting a URL opens it in the default browser; any failure, a null URL
				// included, is ignored.
				Process.Start(this.GetWebUrl());
			}
			catch
			{
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string GetShareLink()
		{
			string result;
			try
			{
				// Creates an anonymous view-only link and returns its webUrl; any failure,
				// including a missing "link" in the reply, yields an empty string.
				string content = "{\"type\":\"view\", \"scope\":\"anonymous\"}";
				Dictionary<string, object> dictionary = ((CloudProviderOneDriveForBusiness)base.CloudProvider).RequestJson(this.GetResourcePath() + "/permissions", content, "POST");
				Dictionary<string, object> link = dictionary["link"] as Dictionary<string, object>;
				result = (link["webUrl"] as string);
			}
			catch
			{
				result = "";
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override List<PropertiesPage> GetPropertiesPages()
		{
			List<PropertiesPage> pages = new List<PropertiesPage>();
			// Only a collaborators page is offered, built on a role view of this folder.
			CollaboratorsPropertiesPage page2 = new CollaboratorsPropertiesPage(Utils.GetGlobalizationString("CollaboratorsPropPage"), new CollaboratorsView.RoleCollaboratorsPage(this));
			pages.Add(page2);
			return pages;
		}

		/// <summary>
		/// Set only by the name-taking constructor and CopyFrom; used to label SharePoint roots and
		/// the shared-with-me view.
		/// </summary>
		private string displayName;

		/// <summary>
		/// True when the parsed item had a "remoteItem" or "shared" key.
		/// </summary>
		private bool isShared = false;

		/// <summary>
		/// Null means GetResourcePath falls back to the user's own drive.
		/// </summary>
		private string resourcePath;

		/// <summary>
		/// Taken from the item's "webUrl" and opened by OpenInWebBrowser.
		/// </summary>
		private string webUrl;

		/// <summary>
		/// Stored from constructors, parentReference or a remote item's parent, and used to build
		/// drive-specific paths.
		/// </summary>
		private string driveId;
	}
}
