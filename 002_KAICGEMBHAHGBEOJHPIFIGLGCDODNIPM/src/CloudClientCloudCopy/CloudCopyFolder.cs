/*
 * Represents one remote folder as an ICloudFolder node. It is built either from a path id, whose
 * info is fetched over HTTP, or from a property dictionary taken from a parent's listing or a
 * provider reply. Each remote call builds a URL and signs that exact URL and verb with
 * OAuthSigner, using the provider's access token and secret. It sends the signature in a custom
 * authorization header and parses the JSON reply with JavaScriptSerializer. ParseProperties fills
 * the folder's own fields, and AddItem turns child entries into CloudCopyFolder or CloudFileCopy
 * objects that hold this folder as parent. After Rename or Move changes the id, UpdatePath pushes
 * the new path down the cached tree.
 */
using CloudClient.Error;
using CloudClient.Export;
using CloudClient.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web.Script.Serialization;

namespace CloudClientCloudCopy
{
	/// <summary>
	/// Ids are slash-separated paths. The parent id is everything before the last slash, and an
	/// empty prefix marks a root folder.
	/// </summary>
	internal class CloudCopyFolder : ICloudFolder
	{
		/// <summary>
		/// Makes no network call, so Name stays unset until Refresh runs LoadInfo. On a root
		/// folder, ParseProperties then appends the label: name "Docs" with label "Home" gives
		/// "Docs(Home)".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public CloudCopyFolder(string id, string rootLabel, CloudProviderCopy provider)
		{
			
			this._Parent = null;
			base.CloudProvider = provider;
			base.Id = id;
			this._rootLabel = rootLabel;
		}

		/// <summary>
		/// Fetches the folder's info synchronously. Any network or parse failure propagates out of
		/// the constructor.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public CloudCopyFolder(string id, CloudProviderCopy provider)
		{
			
			this._Parent = null;
			base.CloudProvider = provider;
			base.Id = id;
			this.LoadInfo();
		}

		/// <summary>
		/// parent must be a non-null CloudCopyFolder, since the provider is read through that cast.
		/// A null parent throws NullReferenceException and another type throws
		/// InvalidCastException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public CloudCopyFolder(Dictionary<string, object> properties, ICloudFolder parent)
		{
			
			this._Parent = parent;
			base.CloudProvider = ((CloudCopyFolder)parent).CloudProvider;
			this.ParseProperties(properties);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CloudCopyFolder(Dictionary<string, object> properties, CloudProviderCopy provider)
		{
			
			this._Parent = null;
			base.CloudProvider = provider;
			this.ParseProperties(properties);
		}

		/// <summary>
		/// Builds the parent chain lazily. When only Parent_Id is known, the parent is fetched by
		/// id and cached in _Parent, which costs one info request per missing ancestor. For
		/// example, Name "b" under a parent named "a" that has no parent id gives "a/b".
		/// </summary>
		public override string FullPath
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				if (this._Parent == null && base.Parent_Id != null)
				{
					this._Parent = new CloudCopyFolder(base.Parent_Id, (CloudProviderCopy)base.CloudProvider);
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
			
			this._properties = properties;
			base.Name = (string)properties["name"];
			base.Id = (string)properties["id"];
			// "/a/b" gives "/a", and "/a" gives "", which becomes null below. An id with no slash
			// makes LastIndexOf return -1, and Substring then throws.
			base.Parent_Id = base.Id.Substring(0, base.Id.LastIndexOf('/'));
			if (base.Parent_Id.Length == 0)
			{
				base.Parent_Id = null;
			}
			if (properties.ContainsKey("create_time") && properties["create_time"] != null)
			{
				// The info response is expected to hold create_time as a number, so it is cast
				// straight to int. It is multiplied by 1000 before conversion, so 1000 becomes
				// 1000000. Both times use the same value.
				base.CreatedTime = CloudProviderCopy.DecodeDate((int)properties["create_time"] * 1000L);
				base.UpdatedTime = CloudProviderCopy.DecodeDate((int)properties["create_time"] * 1000L);
			}
			if (properties.ContainsKey("size") && properties["size"] != null)
			{
				// Going through ToString accepts the size whether the serializer produced a number
				// or a string.
				base.Size = long.Parse(properties["size"].ToString());
			}
			// A root folder takes the label when one was given. Otherwise it takes the name the
			// provider holds for that root id, and keeps the reply's name if the provider returns
			// null.
			if (base.Parent_Id == null || base.Parent_Id.Length == 0)
			{
				if (this._rootLabel != null)
				{
					base.Name = base.Name + "(" + this._rootLabel + ")";
					return;
				}
				ICloudFolder icloudFolder = ((CloudProviderCopy)base.CloudProvider).GetRootFolder(base.Id);
				if (icloudFolder != null)
				{
					base.Name = icloudFolder.Name;
				}
			}
		}

		/// <summary>
		/// Null lists default to the folder's own cached lists, which is how CreateSubfolder
		/// appends a single new child. "folder" and "album" entries become folders, "file" entries
		/// become files, and any other type is dropped.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddItem(Dictionary<string, object> folderOrFile, List<ICloudFolder> folders = null, List<ICloudFile> files = null)
		{
			
			if (folders == null)
			{
				folders = base.SubDirectories;
			}
			if (files == null)
			{
				files = base.Files;
			}
			if ((string)folderOrFile["type"] == "folder" || (string)folderOrFile["type"] == "album")
			{
				CloudCopyFolder folder = new CloudCopyFolder(folderOrFile, this);
				folders.Add(folder);
				return;
			}
			if ((string)folderOrFile["type"] == "file")
			{
				CloudFileCopy file = new CloudFileCopy(folderOrFile, this);
				files.Add(file);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ParseContent(string json)
		{
			
			// For arrays the serializer yields ArrayList and for objects Dictionary<string,
			// object>, which is why the casts below work.
			JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
			javaScriptSerializer.MaxJsonLength = int.MaxValue;
			Dictionary<string, object> dictionary = javaScriptSerializer.Deserialize<Dictionary<string, object>>(json);
			List<ICloudFolder> list = new List<ICloudFolder>();
			List<ICloudFile> list2 = new List<ICloudFile>();
			// Without a "content" array the folder is left with two empty lists rather than null
			// ones.
			if (!dictionary.ContainsKey("content"))
			{
				base.SubDirectories = list;
				base.Files = list2;
				return;
			}
			foreach (object obj in ((ArrayList)dictionary["content"]))
			{
				Dictionary<string, object> folderOrFile = (Dictionary<string, object>)obj;
				this.AddItem(folderOrFile, list, list2);
			}
			// The children are gathered into local lists first, so the cached lists are replaced
			// only after every entry has parsed.
			base.SetSubDirectories(list);
			base.SetFiles(list2);
		}

		/// <summary>
		/// Returns the raw JSON as well as parsing it, so Refresh can reuse the same reply. The
		/// path uses EscapeDataString, so slashes inside the id are encoded too.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string LoadInfo()
		{
			WebClient webClient = new WebClient();
			string result = "";
			try
			{
				string uri = "https://api.cloudme.com/v1/files/info?path=" + Uri.EscapeDataString(base.Id);
				string authorization = OAuthSigner.GetAuthorizationHeader((base.CloudProvider as CloudProviderCopy).GetAccessToken(), (base.CloudProvider as CloudProviderCopy).GetAccessTokenSecret(), uri, "GET");
				webClient.Encoding = Encoding.UTF8;
				webClient.Headers.Add("User-Agent", "CloudCopy 1.0");
				webClient.Headers.Add("Content-Type", "application/json");
				webClient.Headers.Add("x-cloudme-authorization", authorization);
				result = webClient.DownloadString(uri);
				JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
				javaScriptSerializer.MaxJsonLength = int.MaxValue;
				Dictionary<string, object> properties = javaScriptSerializer.Deserialize<Dictionary<string, object>>(result);
				this.ParseProperties(properties);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return result;
		}

		/// <summary>
		/// ParseContent reads the "content" array of the same info reply. Any exception is logged
		/// and turned into false, but ParseProperties may already have updated this folder's
		/// fields.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Refresh()
		{
			try
			{
				string json = this.LoadInfo();
				this.ParseContent(json);
			}
			catch
			{
				Log.Instance.DoLog(Log.LogImportance.High, "CloudCopy error. Could not refresh folder: " + base.Name);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Requires Parent to be set. Each level rebuilds its id from its parent: parent "/x" and
		/// Name "b" give "/x/b". The casts assume the children are CloudFileCopy and
		/// CloudCopyFolder objects.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void UpdatePath()
		{
			base.Parent_Id = base.Parent.Id;
			base.Id = base.Parent.Id + "/" + base.Name;
			if (base.Files != null)
			{
				foreach (CloudFileCopy file in base.Files)
				{
					file.UpdateFullPath();
				}
			}
			if (base.SubDirectories != null)
			{
				foreach (CloudCopyFolder folder in base.SubDirectories)
				{
					folder.UpdatePath();
				}
			}
		}

		/// <summary>
		/// Refused when _Parent is null. That covers roots, and also a folder built by id whose
		/// parent has not yet been loaded through FullPath.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override CloudResult Rename(string newName)
		{
			if (this._Parent == null)
			{
				return false;
			}
			WebClient webClient = new WebClient();
			try
			{
				// The id goes through EscapeUriString, which keeps its slashes, while the new name
				// goes through EscapeDataString.
				string text = "https://api.cloudme.com/v1/files/move/" + Uri.EscapeUriString(base.Id) + "?target=" + Uri.EscapeDataString(newName) + "&operation=RENAME&force=true&recursive=true&newer=false&older=false";
				string authorization = OAuthSigner.GetAuthorizationHeader((base.CloudProvider as CloudProviderCopy).GetAccessToken(), (base.CloudProvider as CloudProviderCopy).GetAccessTokenSecret(), text, "POST");
				webClient.Encoding = Encoding.UTF8;
				webClient.Headers.Add("User-Agent", "CloudCopy 1.0");
				webClient.Headers.Add("Content-Type", "application/json");
				webClient.Headers.Add("x-cloudme-authorization", authorization);
				try
				{
					string result = webClient.UploadString(text, "POST", "");
					JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
					javaScriptSerializer.MaxJsonLength = int.MaxValue;
					Dictionary<string, object> dictionary = javaScriptSerializer.Deserialize<Dictionary<string, object>>(result);
					dictionary = (Dictionary<string, object>)dictionary["result"];
					base.Name = newName;
					base.Id = (string)dictionary["id"];
					if (dictionary.ContainsKey("create_time") && dictionary["create_time"] != null)
					{
						// Here create_time arrives as a string and is parsed, unlike the direct
						// cast in ParseProperties. A value of "1000" becomes 1000000.
						base.CreatedTime = CloudProviderCopy.DecodeDate(int.Parse((string)dictionary["create_time"]) * 1000L);
						base.UpdatedTime = CloudProviderCopy.DecodeDate(int.Parse((string)dictionary["create_time"]) * 1000L);
					}
					// UpdatePath recomputes Id as the parent id plus "/" plus the new name, which
					// replaces the id just read from the reply, and then re-paths the cached
					// children.
					this.UpdatePath();
				}
				catch (WebException ex)
				{
					// If reading the error body throws, for example because there is no response,
					// the outer catch still returns false.
					string text2 = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
					Console.WriteLine(text2);
					return false;
				}
				return true;
			}
			catch
			{
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override CloudResult Move(ICloudFolder target)
		{
			if (this._Parent == null)
			{
				return false;
			}
			// Compares references, so moving into the current parent object is refused without a
			// request.
			if (target == base.Parent)
			{
				return false;
			}
			WebClient webClient = new WebClient();
			try
			{
				// The destination is the target's id plus this folder's unchanged name.
				string text = "https://api.cloudme.com/v1/files/move/" + Uri.EscapeUriString(base.Id) + "?target=" + OAuthSigner.UrlEncode(target.Id + "/" + base.Name);
				string authorization = OAuthSigner.GetAuthorizationHeader((base.CloudProvider as CloudProviderCopy).GetAccessToken(), (base.CloudProvider as CloudProviderCopy).GetAccessTokenSecret(), text, "POST");
				webClient.Encoding = Encoding.UTF8;
				webClient.Headers.Add("User-Agent", "CloudCopy 1.0");
				webClient.Headers.Add("Content-Type", "application/json");
				webClient.Headers.Add("x-cloudme-authorization", authorization);
				try
				{
					string result = webClient.UploadString(text, "POST", "");
					JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
					javaScriptSerializer.MaxJsonLength = int.MaxValue;
					Dictionary<string, object> dictionary = javaScriptSerializer.Deserialize<Dictionary<string, object>>(result);
					dictionary = (Dictionary<string, object>)dictionary["result"];
					base.Id = (string)dictionary["id"];
					if (dictionary.ContainsKey("create_time") && dictionary["create_time"] != null)
					{
						base.CreatedTime = CloudProviderCopy.DecodeDate(int.Parse((string)dictionary["create_time"]) * 1000L);
						base.UpdatedTime = CloudProviderCopy.DecodeDate(int.Parse((string)dictionary["create_time"]) * 1000L);
					}
				}
				catch (WebException ex)
				{
					string text2 = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
					Console.WriteLine(text2);
					return false;
				}
				// The local tree changes only after the server accepted the move. The folder
				// leaves the old parent's cached list and joins the target's list only if that
				// list is loaded. UpdatePath then derives the id from the new parent.
				if (this._Parent != null && this._Parent.SubDirectories != null)
				{
					this._Parent.SubDirectories.Remove(this);
				}
				this._Parent = target;
				if (target.SubDirectories != null)
				{
					target.SubDirectories.Add(this);
				}
				this.UpdatePath();
				return true;
			}
			catch
			{
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override CloudResult CreateSubfolder(string name)
		{
			// A name already in the cached list counts as success, and no request is sent.
			if (base.GetSubfolderByName(name) != null)
			{
				return true;
			}
			WebClient webClient = new WebClient();
			try
			{
				// Unlike the other calls, the folder id is placed in the URL without escaping.
				string text = "https://api.cloudme.com/v1/files/move/" + base.Id + "/" + Uri.EscapeUriString(name) + "?type=folder&create=true";
				string authorization = OAuthSigner.GetAuthorizationHeader((base.CloudProvider as CloudProviderCopy).GetAccessToken(), (base.CloudProvider as CloudProviderCopy).GetAccessTokenSecret(), text, "POST");
				webClient.Encoding = Encoding.UTF8;
				webClient.Headers.Add("User-Agent", "CloudCopy 1.0");
				webClient.Headers.Add("Content-Type", "application/json");
				webClient.Headers.Add("x-cloudme-authorization", authorization);
				string result = webClient.UploadString(text, "POST", "");
				JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
				javaScriptSerializer.MaxJsonLength = int.MaxValue;
				Dictionary<string, object> response = javaScriptSerializer.Deserialize<Dictionary<string, object>>(result);
				response = (Dictionary<string, object>)response["result"];
				// Passes null lists, so the created entry from the reply's "result" object goes
				// into this folder's own cached lists.
				this.AddItem(response, null, null);
				return true;
			}
			catch
			{
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override CloudResult Delete()
		{
			// Root folders and folders with no loaded parent cannot be deleted.
			if (this._Parent == null)
			{
				return false;
			}
			WebClient webClient = new WebClient();
			try
			{
				// Posts to the move endpoint with no target query. On success the folder is only
				// removed from the parent's cached list.
				string uri = "https://api.cloudme.com/v1/files/move/" + Uri.EscapeUriString(base.Id);
				string authorization = OAuthSigner.GetAuthorizationHeader((base.CloudProvider as CloudProviderCopy).GetAccessToken(), (base.CloudProvider as CloudProviderCopy).GetAccessTokenSecret(), uri, "POST");
				webClient.Encoding = Encoding.UTF8;
				webClient.Headers.Add("User-Agent", "CloudCopy 1.0");
				webClient.Headers.Add("Content-Type", "application/json");
				webClient.Headers.Add("x-cloudme-authorization", authorization);
				webClient.UploadString(uri, "POST", "");
				if (this._Parent != null && this._Parent.SubDirectories != null)
				{
					this._Parent.SubDirectories.Remove(this);
				}
				return true;
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Both lookups search only the cached lists, so a folder that was never refreshed reports
		/// nothing.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal bool HasSubfolder(string name)
		{
			ICloudFolder subfolderByName = base.GetSubfolderByName(name);
			return subfolderByName != null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal bool HasFile(string name)
		{
			ICloudFile fileByName = base.GetFileByName(name);
			return fileByName != null;
		}

		/// <summary>
		/// Loads missing child lists, and returns false on every path.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override CloudResult Copy(ICloudFolder target)
		{
			try
			{
				if (base.Files == null || base.SubDirectories == null)
				{
					this.Refresh();
				}
				return false;
			}
			catch
			{
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IUploader CreateUploader(Stream stream, string fileName, long length, DateTime inputCreated, DateTime inputUpdated, string lastHash = "")
		{
			// Makes sure the file list is loaded before the uploader is created. A failed refresh
			// is not reported here.
			if (base.Files == null)
			{
				this.Refresh();
			}
			CopyFileUploader uploader = new CopyFileUploader(this, stream, fileName, length, inputCreated, inputUpdated);
			return uploader;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void OpenInWebBrowser()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string GetShareLink()
		{
			try
			{
				WebClient webClient = new WebClient();
				string uri = "https://api.cloudme.com/v1/files/links";
				string authorization = OAuthSigner.GetAuthorizationHeader((base.CloudProvider as CloudProviderCopy).GetAccessToken(), (base.CloudProvider as CloudProviderCopy).GetAccessTokenSecret(), uri, "POST");
				webClient.Encoding = Encoding.UTF8;
				webClient.Headers.Add("User-Agent", "CloudCopy 1.0");
				webClient.Headers.Add("Content-Type", "application/json");
				webClient.Headers.Add("x-cloudme-authorization", authorization);
				// Name and Id are inserted into the JSON body by string concatenation.
				string data = "{ \"type\": \"http\", \"action\": \"read\", \"name\": \"" + base.Name + "\", \"path\": \"" + base.Id + "\", \"redirect\": true}";
				string json = webClient.UploadString(uri, "POST", data);
				JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
				javaScriptSerializer.MaxJsonLength = int.MaxValue;
				Dictionary<string, object> dictionary = javaScriptSerializer.Deserialize<Dictionary<string, object>>(json);
				// Returns the reply's "link" value. Any failure gives "".
				return (string)dictionary["link"];
			}
			catch
			{
			}
			return "";
		}

		/// <summary>
		/// Set only by the first constructor. When non-null, a root folder's name gets "(label)"
		/// appended.
		/// </summary>
		private string _rootLabel;

		/// <summary>
		/// Holds the last property dictionary passed to ParseProperties.
		/// </summary>
		private Dictionary<string, object> _properties;
	}
}
