/*
 * Represents one folder of a 4shared account as an ICloudFolder and keeps it in step with the
 * 4shared REST API through OAuth-signed WebClient requests. A folder is filled either from a JSON
 * object already in hand or, for the id-only constructor and Refresh, by fetching /folders/{id}.
 * Both routes end in LoadProperties, which also keeps the raw dictionary. Refresh then fetches the
 * children and files listings and hands them to ParseListing, which builds child folders and
 * Cloud4SharedFile objects whose parent is this node. Rename, Move, CreateSubfolder, Delete and
 * Copy each send one signed request and then patch the local tree to match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Globalization;
using System.Web.Script.Serialization;
using CloudClient.Export;
using CloudClient.Model;
using CloudClientCloud4Shared;
using CloudFiles;
using CloudUploads;
using OAuthSigning;

namespace Cloud4Shared.Folders
{
	/// <summary>
	/// Folder in Cloud4Shared CloudProvider
	/// </summary>
	internal class Cloud4SharedFolder : ICloudFolder
	{
		string path = null;

		/// <summary>
		/// Raw JSON object from the last LoadProperties call. It is null until one runs, and the
		/// id-and-path constructor never sets it; while it is null, OpenInWebBrowser does nothing
		/// and GetShareLink returns an empty string.
		/// </summary>
		Dictionary<string, object> itemProperties;

		/// <summary>
		/// Builds a node from a known id without any request; Name and Parent_Id stay unset until
		/// Refresh runs LoadInfo.
		/// </summary>
		public Cloud4SharedFolder(string id, string folderPath, CloudProvider4Shared provider)
		{
			_Parent = null;

			CloudProvider = provider;

			Id = id;

			path = folderPath;
		}

		/// <summary>
		/// Fetches the folder's metadata at once through LoadInfo, so construction makes a network
		/// call and throws if the request or JSON parsing fails. FullPath uses this constructor to
		/// load missing ancestors.
		/// </summary>
		public Cloud4SharedFolder(string id, CloudProvider4Shared provider)
		{
			_Parent = null;
			CloudProvider = provider;
			Id = id;

			this.LoadInfo();
		}

		/// <summary>
		/// Used for child folders found in a listing; the parent is linked directly, so FullPath
		/// needs no extra request for it.
		/// </summary>
		public Cloud4SharedFolder(Dictionary<string, object> values, ICloudFolder parent)
		{
			_Parent = parent;

			Parent_Id = parent.Id;

			// The cast assumes the parent is also a Cloud4SharedFolder; any other ICloudFolder
			// type throws InvalidCastException.
			CloudProvider = ((Cloud4SharedFolder)parent).CloudProvider;

			this.LoadProperties(values);
		}

		/// <summary>
		/// Top-level node built from already-fetched JSON; with no parent object, FullPath fetches
		/// the parent by Parent_Id the first time it is read.
		/// </summary>
		public Cloud4SharedFolder(Dictionary<string, object> properties, CloudProvider4Shared provider)
		{
			_Parent = null;

			CloudProvider = provider;

			LoadProperties(properties);
		}

		public override string FullPath
		{
			get
			{
				// The parent is fetched lazily by id and cached in _Parent, and each fetched
				// ancestor does the same on its own FullPath call. A folder three levels down can
				// therefore issue several GET requests on first use.
				if (_Parent == null && !string.IsNullOrEmpty(this.Parent_Id))
				{
					_Parent = new Cloud4SharedFolder(this.Parent_Id, (CloudProvider4Shared)this.CloudProvider);
				}

				// Recursion ends at a folder with no parent, which yields an empty string; for
				// root, Docs and Reports this gives "", then "/Docs", then "/Docs/Reports".
				if (_Parent != null)
					return _Parent.FullPath + "/" + Name;
				else
					return "";
			}
		}

		/// <summary>
		/// Fills this node from one folder object returned by the folders API. "name", "id", "path"
		/// and "parentId" must be present, or the indexer throws KeyNotFoundException; "modified"
		/// and "size" are optional. The raw dictionary is kept so OpenInWebBrowser and
		/// GetShareLink can read "folderLink" later.
		/// </summary>
		void LoadProperties(Dictionary<string, object> value)
		{
			itemProperties = value;

			Name = (string)value["name"];
			Id = (string)value["id"];
			string tmpPath = (string)value["path"];
			Parent_Id = (string)value["parentId"]; 

			if (value.ContainsKey("modified") && value["modified"] != null)
			{
				DateTime mTime;

				if (value["modified"] is DateTime)
				{
					mTime = (DateTime)value["modified"];
				}
				else
				{
					// Text must match this fixed English layout with a literal UTC; if parsing
					// fails, mTime is left as DateTime.MinValue and that value is stored.
					DateTime.TryParseExact((string)value["modified"], "ddd MMM dd HH:mm:ss UTC yyyy", CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out mTime);
				}

				// No separate creation time is read, so both timestamps receive the same value.
				CreatedTime = mTime;
				
				UpdatedTime = mTime;
			}

			if (value.ContainsKey("size") && value["size"] != null)
			{
				// Going through ToString accepts both a JSON number and a numeric string;
				// non-numeric text makes long.Parse throw.
				Size = long.Parse(value["size"].ToString());
			}

			// A folder with no parent id is treated as the root and gets an empty name, so
			// FullPath builds paths like "/Docs" rather than repeating the root's own
			// name.
			if (this.Parent_Id == null || this.Parent_Id.Length == 0)
			{
				Name = "";
			}
		}

		void AddSubfolder(Dictionary<string, object> reference, List<ICloudFolder> folders = null)
		{
			if (folders == null)
			{
				folders = SubDirectories;
			}

			Cloud4SharedFolder folder = new Cloud4SharedFolder(reference, this);

			// The lock is taken on the list object itself, so it only excludes other code that
			// locks the same list.
			lock (folders)
			{
				folders.Add(folder);
			}
		}

		void AddFile(Dictionary<string, object> item, List<ICloudFile> files = null)
		{
			if (files == null)
			{
				files = Files;
			}

			Cloud4SharedFile file = new Cloud4SharedFile(item, this);
			files.Add(file);
		}

		/// <summary>
		/// filesJson is the JSON from /files and childrenJson is the JSON from /children. The lists
		/// are built locally and only assigned at the end, so a parse error partway through leaves
		/// the old lists in place.
		/// </summary>
		void ParseListing(string filesJson, string childrenJson)
		{
			List<ICloudFolder> folders = new List<ICloudFolder>();
			List<ICloudFile> files = new List<ICloudFile>();

			JavaScriptSerializer serializer = new JavaScriptSerializer();
			serializer.MaxJsonLength = Int32.MaxValue;
			// MaxJsonLength is raised so large listings are not rejected by the serializer's
			// default size limit.
			Dictionary<string, object> listing = serializer.Deserialize<Dictionary<string, object>>(filesJson);

			if (listing.ContainsKey("files"))
			{
				// Each entry must be a JSON object, or the foreach cast to Dictionary throws.
				foreach (Dictionary<string, object> entry in CloudProvider4Shared.ToArrayList(listing["files"]))
				{
					AddFile(entry, files);
				}
			}
			else
			{
				Files = files;
			}

			serializer = new JavaScriptSerializer();
			serializer.MaxJsonLength = Int32.MaxValue;
			listing = serializer.Deserialize<Dictionary<string, object>>(childrenJson);

			if (listing.ContainsKey("folders"))
			{
				foreach (Dictionary<string, object> entry in CloudProvider4Shared.ToArrayList(listing["folders"]))
				{
					AddSubfolder(entry, folders);
				}
			}
			else
			{
				Files = files;
			}

			SetSubDirectories(folders);
			SetFiles(files);
		}

		string LoadInfo()
		{
			using (WebClient wc = new WebClient())
			{
				string response = ""; 
				try
				{
					// The returned JSON goes through LoadProperties, which replaces Name, Id,
					// Parent_Id, times, size and the kept dictionary.
					string url = "https://api.4shared.com/v1_2/folders/" + Id;
					// The Authorization header is signed for this exact URL and method, so the URL
					// must not change after signing.
					string creds = OAuthSigner.BuildSignedQueryLocked(((CloudProvider4Shared)this.CloudProvider).GetToken(), ((CloudProvider4Shared)this.CloudProvider).GetTokenSecret(), url, "GET");

					wc.Encoding = System.Text.Encoding.UTF8;
					wc.Headers.Add("Accept", "application/json");
					wc.Headers.Add("Authorization", creds);

					response = wc.DownloadString(url);

					Dictionary<string, object> properties = new System.Web.Script.Serialization.JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(response);
					LoadProperties(properties);

					return response;
				}
				catch (WebException ex)
				{
					// The server's error body is printed to the console before the exception is
					// passed on to the caller.
					if (ex.Response != null)
						System.Console.WriteLine(new System.IO.StreamReader(ex.Response.GetResponseStream()).ReadToEnd());
					throw ex;
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}
		}

		public override bool Refresh()
		{
			try
			{
				// Metadata is reloaded before the listings are fetched. A failure in any of the
				// three requests, or in parsing, ends in the catch below.
				LoadInfo();

				string folderJson;
				using (WebClient wc = new WebClient())
				{
					//directories
					string url = "https://api.4shared.com/v1_2/folders/" + Id + "/children";
					string creds = OAuthSigner.BuildSignedQueryLocked(((CloudProvider4Shared)this.CloudProvider).GetToken(), ((CloudProvider4Shared)this.CloudProvider).GetTokenSecret(), url, "GET");

					wc.Encoding = System.Text.Encoding.UTF8;
					wc.Headers.Add("Accept", "application/json");
					wc.Headers.Add("Authorization", creds);

					folderJson = wc.DownloadString(url);
				}

				using (WebClient wc = new WebClient())
				{
					//files

					string url = "https://api.4shared.com/v1_2/folders/" + Id + "/files";
					string creds = OAuthSigner.BuildSignedQueryLocked(((CloudProvider4Shared)this.CloudProvider).GetToken(), ((CloudProvider4Shared)this.CloudProvider).GetTokenSecret(), url, "GET");

					wc.Encoding = System.Text.Encoding.UTF8;
					wc.Headers.Add("Accept", "application/json");
					wc.Headers.Add("Authorization", creds);

					string fileJson = wc.DownloadString(url);

					// ParseListing takes the files JSON first and the children JSON second, the
					// reverse of the order they were downloaded.
					ParseListing(fileJson, folderJson);
				}
			}
			catch
			{
				// Failure is reported only through the false return; the exception itself is
				// discarded.
				Log.Instance.DoLog(Log.LogImportance.Error, "Error refreshing 4Shared folder " + Name);
				return false;
			}

			return true;
		}
		
		internal void RebuildPaths()
		{
			// Id becomes the parent's Id plus "/" plus Name, so a parent "a" and Name "Docs" give
			// "a/Docs". The same is then done down every loaded child, each of which is cast to
			// Cloud4SharedFolder.
			Parent_Id = Parent.Id;
			this.Id = this.Parent.Id + "/" + Name;

			if (SubDirectories != null)
			{
				foreach (ICloudFolder node in SubDirectories)
				{
					((Cloud4SharedFolder)node).RebuildPaths();
				}
			}
		}

		public override CloudResult Rename(string newName)
		{
			// A folder with no parent object, such as a root or one built by the id-based
			// constructors, gets false and no request is sent.
			if (_Parent == null)
				return false;

			using (WebClient wc = new WebClient())
			{
				try
				{
					string body = "name=" + OAuthSigner.PercentEncode(newName);

					string url = "https://api.4shared.com/v1_2/folders/" + Id;
					// The parameters are appended to the URL only for signing, so the OAuth
					// signature covers the same name value that the PUT sends in its form body.
					// The request itself goes to the plain URL.
					string urlTemp = url + "?" + body;

					String creds = OAuthSigner.BuildSignedQueryLocked(((CloudProvider4Shared)this.CloudProvider).GetToken(), ((CloudProvider4Shared)this.CloudProvider).GetTokenSecret(), urlTemp, "PUT");

					wc.Encoding = System.Text.Encoding.UTF8;
					wc.Headers.Add("Accept", "application/json");
					wc.Headers.Add("Authorization", creds);
					wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

					string response = wc.UploadString(url, "PUT", body);

					Dictionary<string, object> properties = new System.Web.Script.Serialization.JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(response);
					// The server returns the updated folder, so Name and the other properties are
					// taken from the server's view.
					this.LoadProperties(properties);

					return true;
				}
				catch
				{
					return false;
				}
			}
		}

		public override CloudResult Move(ICloudFolder target)
		{
			if (_Parent == null)
				return false;

			using (WebClient wc = new WebClient())
			{
				try
				{
					// The target id is used as the target's Id holds it, without the
					// percent-encoding applied to names.
					string body = "folderId=" + target.Id;

					string url = "https://api.4shared.com/v1_2/folders/" + Id + "/move";
					string urlTemp = url + "?" + body;

					String creds = OAuthSigner.BuildSignedQueryLocked(((CloudProvider4Shared)this.CloudProvider).GetToken(), ((CloudProvider4Shared)this.CloudProvider).GetTokenSecret(), urlTemp, "POST");

					wc.Encoding = System.Text.Encoding.UTF8;
					wc.Headers.Add("Accept", "application/json");
					wc.Headers.Add("Authorization", creds);
					wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

					string response = wc.UploadString(url, "POST", body);

					Dictionary<string, object> properties = new System.Web.Script.Serialization.JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(response);
					LoadProperties(properties);

					// After the server confirms, this node is unlinked from the old parent's
					// loaded list and added to the target's, so both trees match without a
					// Refresh. Lists that were never loaded are left alone.
					if (_Parent != null && _Parent.SubDirectories != null)
						_Parent.SubDirectories.Remove(this);

					_Parent = target;
					if (target.SubDirectories != null)
						target.SubDirectories.Add(this);

					return true;
				}
				catch(Exception ex)
				{
					// The failure carries the exception message back in a CloudResultError instead
					// of a plain false.
					return new CloudResultError(ex.Message);
				}
			}
		}

		public override CloudResult CreateSubfolder(string name)
		{
			// An existing child with that name counts as success, and no request is sent.
			if (GetSubfolderByName(name) != null)
				return true;

			using (WebClient wc = new WebClient())
			{
				string body = "parentId=" + Id + "&name=" + OAuthSigner.PercentEncode(name);

				string url = "https://api.4shared.com/v1_2/folders";
				string urlTemp = url + "?" + body;

				String creds = OAuthSigner.BuildSignedQueryLocked(((CloudProvider4Shared)this.CloudProvider).GetToken(), ((CloudProvider4Shared)this.CloudProvider).GetTokenSecret(), urlTemp, "POST");

				wc.Encoding = System.Text.Encoding.UTF8;
				wc.Headers.Add("Accept", "application/json");
				wc.Headers.Add("Authorization", creds);
				wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

				try
				{
					string response = wc.UploadString(url, "POST", body);

					Dictionary<string, object> properties = new System.Web.Script.Serialization.JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(response);
					// The new folder is built from the response and appended to this folder's
					// SubDirectories, so callers see it without a Refresh.
					AddSubfolder(properties);

					return true;
				}
				catch (WebException ex)
				{
					if (ex.Response != null)
						System.Console.WriteLine(new System.IO.StreamReader(ex.Response.GetResponseStream()).ReadToEnd());
				}
				catch
				{ }

				// Every failure path ends here. WebException bodies are printed first, and other
				// exceptions are dropped silently.
				return false;
			}
		}

		public override CloudResult Delete()
		{
			using (WebClient wc = new WebClient())
			{
				try
				{
					string url = "https://api.4shared.com/v1_2/folders/" + Id;

					String creds = OAuthSigner.BuildSignedQueryLocked(((CloudProvider4Shared)this.CloudProvider).GetToken(), ((CloudProvider4Shared)this.CloudProvider).GetTokenSecret(), url, "DELETE");

					wc.Encoding = System.Text.Encoding.UTF8;
					wc.Headers.Add("Accept", "application/json");
					wc.Headers.Add("Authorization", creds);

					// Success means an empty response body; any returned content counts as failure
					// and leaves the local tree unchanged.
					if (wc.UploadString(url, "DELETE", "").Length == 0)
					{
						if (_Parent != null && _Parent.SubDirectories != null)
							_Parent.SubDirectories.Remove(this);

						return true;
					}
					else
						return false;
				}
				catch
				{
					return false;
				}
			}
		}

		public override CloudResult Copy(ICloudFolder destination)
		{
			if (_Parent == null)
				return false;

			using (WebClient wc = new WebClient())
			{
				try
				{
					// Listings are loaded first when missing; Refresh signals failure only by
					// returning false, which is not checked here.
					if (Files == null || this.SubDirectories == null)
						Refresh();
					
					string body = "folderId=" + destination.Id;

					string url = "https://api.4shared.com/v1_2/folders/" + Id + "/copy";
					string urlTemp = url + "?" + body;

					String creds = OAuthSigner.BuildSignedQueryLocked(((CloudProvider4Shared)this.CloudProvider).GetToken(), ((CloudProvider4Shared)this.CloudProvider).GetTokenSecret(), urlTemp, "POST");

					wc.Encoding = System.Text.Encoding.UTF8;
					wc.Headers.Add("Accept", "application/json");
					wc.Headers.Add("Authorization", creds);
					wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

					string result = wc.UploadString(url, "POST", body);
					// The response body is not read; the destination is refreshed instead so that
					// its listing picks up the copy from the server.
					destination.Refresh();

					return true;
				}
				catch(Exception ex)
				{
					return new CloudResultError(ex.Message);
				}
			}
		}

		public override IUploader CreateUploader(Stream stream, string fileName, long length, DateTime created, DateTime modified, string lastHash = "")
		{
			// Loads the listing when it is missing, before the uploader is built around this
			// folder.
			if (Files == null)
				this.Refresh();

			// Files of any size take the part's uploader (the copy's ranged uploader for files over
			// 150 MB and its small-file uploader are not in the part).
			return new FileUploader(this, stream, fileName, length, created, modified);
		}

		public override void OpenInWebBrowser()
		{
			if (itemProperties != null)
			{
				if (itemProperties.ContainsKey("folderLink"))
				{
					if (itemProperties["folderLink"] != null)
					{
						try
						{
							// Process.Start on a URL string hands it to the shell's default
							// handler. Any error is swallowed, including a null from a non-string
							// value.
							System.Diagnostics.Process.Start(itemProperties["folderLink"] as string);
						}
						catch
						{
						}
					}
				}
			}
		}

		public override string GetShareLink()
		{
			if (itemProperties != null)
			{
				if (itemProperties.ContainsKey("folderLink"))
				{
					if (itemProperties["folderLink"] != null)
					{
						try
						{
							// The as cast yields null instead of throwing when folderLink is not a
							// string, so callers can get null as well as a link or an empty
							// string.
							return itemProperties["folderLink"] as string;
						}
						catch
						{ }
					}
				}
			}

			return "";
		}
	}
}
