/*
 * Wraps one folder of a cloud storage account whose items are addressed by slash-terminated paths
 * such as "/a/b/", and keeps the local tree in step with the remote one. Folder state comes from
 * JSON dictionaries, either handed in by a parent's listing or fetched by LoadFolderInfo, and
 * ParseProperties turns each into Id, Parent_Id, Name, times and a link key. Refresh pages through
 * the remote listing and builds child folders and files through AddItem. Rename, Move, Copy,
 * Delete and CreateSubfolder send a request through the provider, check "resultcode", and then
 * patch the local tree so paths and parent lists match the remote change.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CloudClient.Export;
using CloudClient.Model;
using System.Web;
using System.Web.Script.Serialization;
using CloudClient.Platform;

namespace CloudNaver.Folders
{
	internal class NaverFolder : global::CloudClient.Model.ICloudFolder
	{

		/// <summary>
		/// Builds a folder known only by id, with a display label kept in rootLabel; nothing is
		/// parsed until LoadFolderInfo runs, and ParseProperties then appends the label to the
		/// name.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public NaverFolder(string id, string name, global::CloudNaver.CloudProviderNaver cloudProvider)
		{
			global::Probes.Probe.Ping();
			this._Parent = null;
			base.CloudProvider = cloudProvider;
			base.Id = id;
			this.rootLabel = name;
		}

		/// <summary>
		/// Builds a folder from an id alone; FullPath uses this to create a parent on demand.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public NaverFolder(string id, global::CloudNaver.CloudProviderNaver cloudProvider)
		{
			global::Probes.Probe.Ping();
			this._Parent = null;
			base.CloudProvider = cloudProvider;
			base.Id = id;
		}

		/// <summary>
		/// Child built from a listing entry; parent must be a NaverFolder, or the cast throws, and
		/// the provider is taken from it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public NaverFolder(Dictionary<string, object> properties, global::CloudClient.Model.ICloudFolder parent)
		{
			global::Probes.Probe.Ping();
			this._Parent = parent;
			base.CloudProvider = ((NaverFolder)parent).CloudProvider;
			this.ParseProperties(properties);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public NaverFolder(Dictionary<string, object> properties, global::CloudNaver.CloudProviderNaver cloudProvider)
		{
			global::Probes.Probe.Ping();
			this._Parent = null;
			base.CloudProvider = cloudProvider;
			this.ParseProperties(properties);
		}

		/// <summary>
		/// Joins the parent's FullPath and this Name with "/", walking upward until a folder has no
		/// parent.
		/// </summary>
		public override string FullPath
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// A missing parent is created lazily from Parent_Id and cached in _Parent; that
				// parent gets only an id and provider, and no properties are parsed for it.
				if (this._Parent == null && base.Parent_Id != null)
				{
					this._Parent = new NaverFolder(base.Parent_Id, (global::CloudNaver.CloudProviderNaver)base.CloudProvider);
				}
				if (this._Parent != null)
				{
					return this._Parent.FullPath + "/" + base.Name;
				}
				return base.Name;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadFolderInfo()
		{
			// When this check is true, no request is made and the current fields stay as they are.
			if (global::ge.AppConfig.HBi(4))
			{
				return;
			}
			try
			{
				string pathInfo = "APItemInfo.nhn?folderPath=" + HttpUtility.UrlEncode(base.Id);
				string response = ((global::CloudNaver.CloudProviderNaver)base.CloudProvider).SendRequest("GET", pathInfo, true, true, false);
				JavaScriptSerializer serializer = new JavaScriptSerializer
				{
					MaxJsonLength = int.MaxValue
				};
				Dictionary<string, object> properties = serializer.Deserialize<Dictionary<string, object>>(response);
				// The folder's own record sits under "fileList" in this response, and
				// ParseProperties reads it from there.
				properties = (properties["fileList"] as Dictionary<string, object>);
				this.ParseProperties(properties);
			}
			catch
			{
				// On any failure the name is derived from the Id instead: "/x/y/" loses its final
				// slash to become "/x/y", and the text after the last slash gives "y".
				string id = base.Id;
				id = id.Remove(id.Length - 1);
				base.Name = id.Substring(id.LastIndexOf('/') + 1);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ParseProperties(Dictionary<string, object> properties)
		{
			// When this check is true, nothing is parsed; for the dictionary constructors that
			// leaves Id unset.
			if (global::ge.AppConfig.HBi(8))
			{
				return;
			}
			// Reading "folderPath" throws if the key is absent; LoadFolderInfo catches this, but
			// the constructors let it pass to the caller.
			base.Id = (string)properties["folderPath"];
			if (base.Id == "/")
			{
				base.Name = "My NAVER MYBOX";
				base.Parent_Id = null;
			}
			else
			{
				// Paths end in "/", so it is stripped first: "/a/b/" becomes "/a/b", giving
				// Parent_Id "/a/" and Name "b"; a top-level "/a/" gives Parent_Id "/".
				string path = (string)properties["folderPath"];
				path = path.Remove(path.Length - 1);
				base.Parent_Id = path.Substring(0, path.LastIndexOf('/') + 1);
				base.Name = path.Substring(path.LastIndexOf('/') + 1);
			}
			// Both dates go to UpdatedTime, so when both keys exist "updateDate" wins; a failed
			// parse stores DateTime.MinValue.
			if (properties.ContainsKey("createDate"))
			{
				DateTime updatedTime;
				DateTime.TryParse((string)properties["createDate"], null, global::System.Globalization.DateTimeStyles.RoundtripKind, out updatedTime);
				base.UpdatedTime = updatedTime;
			}
			if (properties.ContainsKey("updateDate"))
			{
				DateTime updatedTime;
				DateTime.TryParse((string)properties["updateDate"], null, global::System.Globalization.DateTimeStyles.RoundtripKind, out updatedTime);
				base.UpdatedTime = updatedTime;
			}
			if (properties.ContainsKey("folderId"))
			{
				this.linkKey = (properties["folderId"] as string);
			}
			else
			{
				this.linkKey = null;
			}
			// Only the root gets here, since other folders always get a non-empty Parent_Id. A
			// label from the first constructor is wrapped in carets, so "Root" with label "L"
			// becomes "Root^L^"; otherwise a root the provider already knows lends its name.
			if (base.Parent_Id == null || base.Parent_Id.Length == 0)
			{
				if (this.rootLabel != null)
				{
					base.Name = base.Name + "^" + this.rootLabel + "^";
					return;
				}
				global::CloudClient.Model.ICloudFolder cachedItem = ((global::CloudNaver.CloudProviderNaver)base.CloudProvider).FindRoot(base.Id);
				if (cachedItem != null)
				{
					base.Name = cachedItem.Name;
				}
			}
		}

		/// <summary>
		/// Sorts one listing entry by "itemType": "FOLDER" becomes a child NaverFolder, anything
		/// else a file, each with this folder as parent. Null lists mean this folder's own
		/// collections.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddItem(Dictionary<string, object> folderOrFile, List<global::CloudClient.Model.ICloudFolder> folders = null, List<global::CloudClient.Model.ICloudFile> files = null)
		{
			if (folders == null)
			{
				folders = base.SubDirectories;
			}
			if (files == null)
			{
				files = base.Files;
			}
			if ((string)folderOrFile["itemType"] == "FOLDER")
			{
				NaverFolder folder = new NaverFolder(folderOrFile, this);
				folders.Add(folder);
				return;
			}
			global::NaverCloudItems.NaverCloudFile file = new global::NaverCloudItems.NaverCloudFile(folderOrFile, this);
			files.Add(file);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Refresh()
		{
			string response = "";
			bool result;
			try
			{
				// Folder info is reloaded first so Id and Name are current before they go into the
				// listing query.
				this.LoadFolderInfo();
				List<global::CloudClient.Model.ICloudFolder> folders = new List<global::CloudClient.Model.ICloudFolder>();
				List<global::CloudClient.Model.ICloudFile> files = new List<global::CloudClient.Model.ICloudFile>();
				JavaScriptSerializer serializer = new JavaScriptSerializer
				{
					MaxJsonLength = int.MaxValue
				};
				// Items are fetched in pages of 500 by offset (0, 500, 1000, ...). A full page of
				// 500 asks for another page, so 1000 items take three requests, the last one
				// empty; a page of 499 ends the loop. A response without "fileList" stops paging
				// at once.
				int offset = 0;
				int count;
				do
				{
					string pathInfo = "APFileList.nhn?_sort_order=name.asc&_offset=" + offset + "&_count=" + 500 + "&folderPath=" + HttpUtility.UrlEncode(base.Id);
					response = ((global::CloudNaver.CloudProviderNaver)base.CloudProvider).SendRequest("GET", pathInfo, true, true, false);
					Dictionary<string, object> json = serializer.Deserialize<Dictionary<string, object>>(response);
					if (!json.ContainsKey("fileList") || json["fileList"] == null)
					{
						break;
					}
					count = 0;
					foreach (Dictionary<string, object> properties in global::CloudNaver.CloudProviderNaver.AsArrayList(json["fileList"]))
					{
						this.AddItem(properties, folders, files);
						count++;
					}
					offset += 500;
				}
				while (count >= 500);
				// The new lists replace the old ones only after every page loads, so a failure
				// part way leaves the previous listing in place.
				base.SetSubDirectories(folders);
				base.SetFiles(files);
				result = true;
			}
			catch (Exception ex)
			{
				// Errors are logged and reported as false rather than thrown.
				global::CloudClient.Export.Log.Instance.DoLog(global::CloudClient.Export.Log.LogImportance.Minor, "Error reading folder: " + ex.Message + ", " + ((base.Name != null) ? base.Name : ""));
				result = false;
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void RebuildPaths()
		{
			if (global::ge.AppConfig.HBi(12))
			{
				base.Parent_Id = base.Parent.Id;
				base.Id = base.Parent.Id + base.Name + "/";
				if (base.Files != null)
				{
					foreach (global::CloudClient.Model.ICloudFile cloudFile in base.Files)
					{
						((global::NaverCloudItems.NaverCloudFile)cloudFile).UpdatePathFromParent();
					}
				}
				if (base.SubDirectories != null)
				{
					foreach (global::CloudClient.Model.ICloudFolder cloudFolder in base.SubDirectories)
					{
						((NaverFolder)cloudFolder).RebuildPaths();
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override CloudResult CreateSubfolder(string name)
		{
			CloudResult result;
			try
			{
				// Id already ends in "/", so appending the name gives the new folder's full path.
				string pathInfo = "APCreateFolder.nhn?folderPath=" + HttpUtility.UrlEncode(base.Id + name);
				string response = ((global::CloudNaver.CloudProviderNaver)base.CloudProvider).SendRequest("POST", pathInfo, true, true, false);
				JavaScriptSerializer serializer = new JavaScriptSerializer
				{
					MaxJsonLength = int.MaxValue
				};
				Dictionary<string, object> json = serializer.Deserialize<Dictionary<string, object>>(response);
				bool success = json["resultcode"] as string == "sucess";
				if (success)
				{
					// On success the listing is reloaded so the new folder appears; the result of
					// that reload is not checked.
					this.Refresh();
				}
				result = success;
			}
			catch (Exception ex)
			{
				result = new CloudResultError(ex.Message);
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IUploader CreateUploader(global::System.IO.Stream stream, string name, long size, DateTime creationTime, DateTime updatedDate, string shareLink = "")
		{
			return new global::CloudUpload.NaverUploader(this, stream, name, size, creationTime, updatedDate);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override CloudResult Rename(string name)
		{
			CloudResult result;
			try
			{
				// Renaming is a move inside the same parent: Parent_Id "/a/" and name "n" give
				// "/a/n/".
				string newPath = base.Parent_Id + name + "/";
				string pathInfo = "APMoveFolder.nhn?folderPath=" + HttpUtility.UrlEncode(base.Id) + "&" + "newFolderPath=" + HttpUtility.UrlEncode(newPath);
				string response = ((global::CloudNaver.CloudProviderNaver)base.CloudProvider).SendRequest("PUT", pathInfo, true, true, false);
				JavaScriptSerializer serializer = new JavaScriptSerializer
				{
					MaxJsonLength = int.MaxValue
				};
				Dictionary<string, object> json = serializer.Deserialize<Dictionary<string, object>>(response);
				bool success = json["resultcode"] as string == "sucess";
				if (success)
				{
					// The local Name changes only after the server agrees, and RebuildPaths then
					// carries the new path down to every descendant.
					base.Name = name;
					this.RebuildPaths();
				}
				else
				{
					// Any other result code is handed back as the error text.
					return new CloudResultError(json["resultcode"] as string);
				}
				result = success;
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
			CloudResult result;
			try
			{
				// The leading "/" is removed from the path before it is passed to DeleteItem.
				string response = ((global::CloudNaver.CloudProviderNaver)base.CloudProvider).DeleteItem(base.Id.Substring(1));
				JavaScriptSerializer serializer = new JavaScriptSerializer
				{
					MaxJsonLength = int.MaxValue
				};
				Dictionary<string, object> json = serializer.Deserialize<Dictionary<string, object>>(response);
				bool success = json["resultcode"] as string == "sucess";
				if (success)
				{
					// The folder leaves its parent's list only if that parent is linked and its
					// list is loaded.
					if (this._Parent != null && this._Parent.SubDirectories != null)
					{
						this._Parent.SubDirectories.Remove(this);
					}
				}
				else
				{
					return new CloudResultError(json["resultcode"] as string);
				}
				result = success;
			}
			catch (Exception ex)
			{
				result = new CloudResultError(ex.Message);
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override CloudResult Move(CloudClient.Model.ICloudFolder destination)
		{
			// A folder with no linked parent, or one whose destination is already its parent, is
			// not moved and false is returned.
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
				string newPath = destination.Id + base.Name + "/";
				string pathInfo = "APMoveFolder.nhn?folderPath=" + HttpUtility.UrlEncode(base.Id) + "&" + "newFolderPath=" + HttpUtility.UrlEncode(newPath);
				string response = ((global::CloudNaver.CloudProviderNaver)base.CloudProvider).SendRequest("PUT", pathInfo, true, true, false);
				JavaScriptSerializer serializer = new JavaScriptSerializer
				{
					MaxJsonLength = int.MaxValue
				};
				Dictionary<string, object> json = serializer.Deserialize<Dictionary<string, object>>(response);
				bool success = json["resultcode"] as string == "sucess";
				if (success)
				{
					// After the server agrees, the folder is unlinked from the old parent's list,
					// linked under the destination, and its descendants' paths are rebuilt from
					// the new Id.
					base.Id = newPath;
					if (this._Parent != null && this._Parent.SubDirectories != null)
					{
						this._Parent.SubDirectories.Remove(this);
					}
					this._Parent = destination;
					base.Parent_Id = destination.Id;
					if (destination.SubDirectories != null)
					{
						destination.SubDirectories.Add(this);
					}
					this.RebuildPaths();
				}
				else
				{
					return new CloudResultError(json["resultcode"] as string);
				}
				result = success;
			}
			catch (Exception ex)
			{
				result = new CloudResultError(ex.Message);
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void OpenInWebBrowser()
		{
			throw new NotSupportedException();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string GetShareLink()
		{
			string result;
			try
			{
				string password = "";
				// The user must enter a password; cancelling returns an empty string without
				// sending any request.
				if (!PlatformUtils.InputBox("Password (required):", Utils.ProgramNameShort, ref password, true))
				{
					result = "";
				}
				else
				{
					string pathInfo = "APDefaultShareLink.nhn?datePeriod=UNLIMITED&password=" + HttpUtility.UrlEncode(password) + "&viewerType=1&folderPath=" + HttpUtility.UrlEncode(base.Id);
					string response = ((global::CloudNaver.CloudProviderNaver)base.CloudProvider).SendRequest("POST", pathInfo, true, true, true);
					JavaScriptSerializer serializer = new JavaScriptSerializer
					{
						MaxJsonLength = int.MaxValue
					};
					Dictionary<string, object> json = serializer.Deserialize<Dictionary<string, object>>(response);
					if ((json["resultcode"] as string) != "sucess")
					{
						// If a default share already exists, folder info is reloaded and linkKey,
						// set from "folderId" by ParseProperties, is returned instead.
						if ((json["resultcode"] as string) == "ALREADY IS DEFAULT VIEWER")
						{
							this.LoadFolderInfo();
							result = this.linkKey;
						}
						else
						{
							result = "";
						}
					}
					else
					{
						json = (json["fileList"] as Dictionary<string, object>);
						// On success the link key is taken from the "folderPath" of the returned
						// record.
						this.linkKey = (json["folderPath"] as string);
						result = this.linkKey;
					}
				}
			}
			catch (Exception)
			{
				// Any failure, including a missing key in the response, yields an empty string.
				result = "";
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override CloudResult Copy(CloudClient.Model.ICloudFolder destination)
		{
			// Root folders and copies into the current parent are refused, the same way Move
			// refuses them.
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
				string newPath = destination.Id + base.Name + "/";
				string pathInfo = "APMoveFolder.nhn?folderPath=" + HttpUtility.UrlEncode(base.Id) + "&" + "newFolderPath=" + HttpUtility.UrlEncode(newPath);
				string response = ((global::CloudNaver.CloudProviderNaver)base.CloudProvider).SendRequest("POST", pathInfo, true, true, false);
				JavaScriptSerializer serializer = new JavaScriptSerializer
				{
					MaxJsonLength = int.MaxValue
				};
				Dictionary<string, object> json = serializer.Deserialize<Dictionary<string, object>>(response);
				bool success = json["resultcode"] as string == "sucess";
				if (success)
				{
					// The destination is reloaded only if its listing was already loaded; an
					// unloaded destination picks up the copy on its next Refresh.
					if (destination.SubDirectories != null)
					{
						destination.Refresh();
					}
				}
				else
				{
					return new CloudResultError(json["resultcode"] as string);
				}
				result = success;
			}
			catch (Exception ex)
			{
				result = new CloudResultError(ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Display label from the first constructor; ParseProperties appends it to the root
		/// folder's name.
		/// </summary>
		private string rootLabel;

		/// <summary>
		/// Share key, set from "folderId" when parsing or from a successful share request;
		/// GetShareLink returns it.
		/// </summary>
		private string linkKey;
	}
}
