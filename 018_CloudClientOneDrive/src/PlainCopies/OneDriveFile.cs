/*
 * Wraps one drive item as an ICloudFile. Metadata from a parsed JSON dictionary fills the base
 * properties and a few private fields, and each operation sends a REST request through
 * CloudProviderOneDrive to the path from GetResourcePath. ApplyProperties runs in both
 * constructors and again after Rename, Touch and Move, so the object takes on the item the server
 * returns after each change. Delete and Move also update the parent folders' cached Files lists,
 * and Copy refreshes the destination. The editing and version calls catch errors and return false
 * or an error CloudResult. Downloaded thumbnail bytes are cached in the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using CloudClient.Export;
using CloudClient.Model;
using CloudClientOneDrive;

namespace OneDriveItems
{
	/// <summary>
	/// One drive file. Its metadata comes from a JSON dictionary. Its operations call the drive
	/// REST API through the provider. The part's own copy of this class (OneDriveItems/OneDriveFile.cs)
	/// reads every key through hidden strings; this is the plain copy, moved here from the program's
	/// filler (001 Renci/Instances/OneDriveFile.cs) onto the shared model's and the part's
	/// names; item paths are relative to the provider's RootUri, as in the part's folder.
	/// </summary>
	internal class OneDriveFile : ICloudFile
	{
		[SpecialName]
		public string WebUrl()
		{
			return this.webUrl;
		}

		[SpecialName]
		private void SetWebUrl(string webUrl)
		{
			this.webUrl = webUrl;
		}

		[SpecialName]
		public string ThumbnailUrl()
		{
			return this.thumbnailUrl;
		}

		[SpecialName]
		private void SetThumbnailUrl(string value)
		{
			this.thumbnailUrl = value;
		}

		[SpecialName]
		public string HashValue()
		{
			return this.hashValue;
		}

		[SpecialName]
		private void SetHashValue(string value)
		{
			this.hashValue = value;
		}

		/// <summary>
		/// parent must be non-null, since the provider is taken from it; ApplyProperties throws if
		/// name, id, size or either date key is missing.
		/// </summary>
		public OneDriveFile(Dictionary<string, object> properties, ICloudFolder parent)
		{
			this._Parent = parent;
			this.CloudProvider = parent.CloudProvider;
			this.ApplyProperties(properties);
		}

		/// <summary>
		/// Builds an item with no parent. Rename, Delete, Move and Copy return false until FullPath
		/// has been read and has created a parent from Parent_Id.
		/// </summary>
		public OneDriveFile(Dictionary<string, object> properties, CloudProviderOneDrive provider)
		{
			this._Parent = null;
			this.CloudProvider = provider;
			this.ApplyProperties(properties);
		}

		public override void CopyFrom(ICloudItem item)
		{
			base.CopyFrom(item);
			// item must be a OneDriveFile; for any other type the cast gives null and this line
			// throws.
			this.resourcePath = (item as OneDriveFile).GetResourcePath();
			this.SetWebUrl((item as OneDriveFile).WebUrl());
			this.SetThumbnailUrl((item as OneDriveFile).ThumbnailUrl());
			this.SetHashValue((item as OneDriveFile).HashValue());
		}

		internal string GetResourcePath()
		{
			// Falls back to items/ plus Id when no path has been set, so Id "x" gives "items/x".
			return this.resourcePath ?? ("items/" + this.Id);
		}

		private string BuildResourcePath(Dictionary<string, object> properties)
		{
			// Shared items that carry a parentReference are addressed through their drive, so
			// driveId "d1" and Id "x" give "items/d1!x"; every other case gives "items/x".
			if (properties.ContainsKey("shared"))
			{
				if (properties.ContainsKey("parentReference"))
				{
					string text = (properties["parentReference"] as Dictionary<string, object>)["driveId"] as string;
					return "items/" + text + "!" + this.Id;
				}
				return "items/" + this.Id;
			}
			else
			{
				return "items/" + this.Id;
			}
		}

		public override string FullPath
		{
			get
			{
				// When the instance was built without a parent list, a parent is created lazily
				// from Parent_Id the first time it is needed, so the path can still be composed.
				if (this._Parent == null && this.Parent_Id != null)
				{
					// The new folder stays in _Parent, so from now on Rename, Delete, Move and
					// Copy no longer stop at their null-parent check.
					this._Parent = new Folders.OneDriveFolder(this.Parent_Id, (CloudProviderOneDrive)this.CloudProvider);
				}
				if (this._Parent != null)
				{
					// Composes the path from the parent's own FullPath, so parent path P and name
					// a.txt give P/a.txt.
					return this._Parent.FullPath + "/" + this.Name;
				}
				return this.Name;
			}
		}

		public override Dictionary<string, object> GetDetails()
		{
			// Returns the parsed reply as it is; nothing from it is applied to this object.
			return ((CloudProviderOneDrive)this.CloudProvider).GetPropertiesApiQuery(this.GetResourcePath() + "/", "");
		}

		private void ApplyProperties(Dictionary<string, object> properties)
		{
			// name, id and size are required: a missing key throws KeyNotFoundException and a
			// non-string name or id throws InvalidCastException.
			this.Name = (string)properties["name"];
			this.Id = (string)properties["id"];
			if (properties.ContainsKey("parentReference"))
			{
				Dictionary<string, object> dictionary = (Dictionary<string, object>)properties["parentReference"];
				this.Parent_Id = dictionary["id"] as string;
			}
			// Dates come from the fileSystemInfo facet when present, else from the top-level
			// dictionary, so both date keys must exist in whichever one is used.
			Dictionary<string, object> fileSystemInfo = properties;
			if (properties.ContainsKey("fileSystemInfo"))
			{
				fileSystemInfo = (Dictionary<string, object>)properties["fileSystemInfo"];
			}
			DateTime date;
			// The TryParse result is ignored, so an unparsable or null date leaves
			// DateTime.MinValue; RoundtripKind keeps the UTC or offset kind of an ISO 8601 string.
			DateTime.TryParse((string)fileSystemInfo["createdDateTime"], null, DateTimeStyles.RoundtripKind, out date);
			this.CreatedTime = date;
			DateTime.TryParse((string)fileSystemInfo["lastModifiedDateTime"], null, DateTimeStyles.RoundtripKind, out date);
			this.UpdatedTime = date;
			// size is parsed from its string form, so it can arrive as any numeric object; a
			// non-integer text such as 12.5 throws FormatException.
			this.Size = long.Parse(properties["size"].ToString());
			// webUrl is only overwritten when present, so a reply without it keeps the earlier
			// URL.
			if (properties.ContainsKey("webUrl"))
			{
				this.SetWebUrl(properties["webUrl"] as string);
			}
			// Unlike webUrl, the thumbnail URL is always replaced, so a reply without thumbnails
			// clears it and GetThumbnail then queries the thumbnails endpoint.
			this.SetThumbnailUrl(this.ExtractThumbnailUrl(properties));
			this.resourcePath = this.BuildResourcePath(properties);
			if (properties.ContainsKey("file"))
			{
				Dictionary<string, object> fileFacet = properties["file"] as Dictionary<string, object>;
				if (fileFacet.ContainsKey("hashes"))
				{
					fileFacet = (fileFacet["hashes"] as Dictionary<string, object>);
					if (fileFacet.ContainsKey("sha1Hash"))
					{
						// The SHA-1 value is stored lowercased; a file facet without hashes or
						// sha1Hash keeps the earlier value.
						this.SetHashValue((fileFacet["sha1Hash"] as string)?.ToLower());
					}
				}
			}
		}

		public override CloudResult Rename(string newName)
		{
			if (this._Parent == null)
			{
				// With no known parent the rename is refused without a request.
				return false;
			}
			CloudResult result;
			try
			{
				// The body becomes {"name": "newName"}; the PATCH reply is the updated item and is
				// applied, so Name and the other fields follow the server.
				newName = "\"" + newName + "\"";
				string body = "{\"name\": " + newName + "}";
				string path = this.GetResourcePath();
				Dictionary<string, object> dictionary = ((CloudProviderOneDrive)this.CloudProvider).GetPropertiesStringApiQuery(path, body, "PATCH");
				this.ApplyProperties(dictionary);
				result = true;
			}
			catch (Exception ex)
			{
				result = new CloudResultError(ex.Message);
			}
			return result;
		}

		public override bool Touch(DateTime createdDateTime, DateTime modDateTime)
		{
			try
			{
				// Both dates go out in the round-trip "o" format, keeping fractional seconds and
				// the kind.
				string body = string.Concat(new string[]
				{
					"{\"fileSystemInfo\": {\"createdDateTime\" : \"",
					createdDateTime.ToString("o"),
					"\", \"lastModifiedDateTime\" : \"",
					modDateTime.ToString("o"),
					"\"}}"
				});
				Dictionary<string, object> properties = ((CloudProviderOneDrive)this.CloudProvider).GetPropertiesStringApiQuery(this.GetResourcePath(), body, "PATCH");
				this.ApplyProperties(properties);
				return true;
			}
			catch (WebException ex)
			{
				// The error body is read and discarded; every failure path returns false.
				if (ex.Response != null)
				{
					using (Stream responseStream = ex.Response.GetResponseStream())
					{
						using (StreamReader streamReader = new StreamReader(responseStream))
						{
							streamReader.ReadToEnd();
						}
					}
				}
				return false;
			}
			catch
			{
			}
			return false;
		}

		public override CloudResult Delete()
		{
			if (this._Parent == null)
			{
				return false;
			}
			CloudResult result;
			try
			{
				((CloudProviderOneDrive)this.CloudProvider).GetPropertiesStringApiQuery(this.GetResourcePath(), "", "DELETE");
				// The cached Files list changes only after the DELETE succeeds, so a failed
				// request leaves it unchanged.
				bool flag = this._Parent != null && this._Parent.Files != null;
				if (flag)
				{
					this._Parent.Files.Remove(this);
				}
				result = true;
			}
			catch (Exception ex)
			{
				result = new CloudResultError(ex.Message);
			}
			return result;
		}

		public override CloudResult Move(ICloudFolder folder)
		{
			if (this._Parent == null)
			{
				return false;
			}
			// This is a reference comparison, so a different object for the same folder passes and
			// the PATCH is sent.
			if (ReferenceEquals(folder, this.Parent))
			{
				return false;
			}
			CloudResult result;
			try
			{
				// The move is a PATCH of parentReference to the destination id. The local lists
				// change only after it succeeds: the file leaves the old parent's Files and joins
				// the new one's if that list is loaded.
				string body = "{\"parentReference\" : {\"id\": \"" + folder.Id + "\"}}";
				Dictionary<string, object> dictionary = ((CloudProviderOneDrive)this.CloudProvider).GetPropertiesStringApiQuery(this.GetResourcePath(), body, "PATCH");
				this.ApplyProperties(dictionary);
				bool flag = this._Parent != null && this._Parent.Files != null;
				if (flag)
				{
					this._Parent.Files.Remove(this);
				}
				// ApplyProperties has already set Parent_Id from the reply; _Parent is now the
				// given folder object.
				this._Parent = folder;
				bool flag2 = folder.Files != null;
				if (flag2)
				{
					folder.Files.Add(this);
				}
				result = true;
			}
			catch (Exception ex)
			{
				result = new CloudResultError(ex.Message);
			}
			return result;
		}

		public override CloudResult Copy(ICloudFolder destination)
		{
			if (this._Parent == null)
			{
				return false;
			}
			CloudResult result;
			try
			{
				// A copy into the current parent would need a new name from the program's numbering
				// helper, which the plug-in cannot reach; the part's own copies of the file and the
				// folder refuse it.
				if (ReferenceEquals(destination, this.Parent))
				{
					return false;
				}
				string body = "{\"parentReference\" : {\"id\": \"" + destination.Id + "\"}}";
				using (WebClient webClient = new WebClient())
				{
					webClient.Encoding = Encoding.UTF8;
					// A raw WebClient is used so the Location response header, the copy monitor
					// URL, can be read after the POST.
					webClient.Headers.Add("Authorization", "Bearer " + ((CloudProviderOneDrive)this.CloudProvider).GetToken());
					webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json; charset=utf-8");
					// The URL is RootUri, then the resource path, a slash, the provider prefix and
					// "copy".
					webClient.UploadString(((CloudProviderOneDrive)this.CloudProvider).RootUri + this.GetResourcePath() + "/" + ((CloudProviderOneDrive)this.CloudProvider).GetPrefix() + "copy", "POST", body);
					string text2 = webClient.ResponseHeaders["Location"];
					string copyError = null;
					try
					{
						// The monitor is polled every 2 seconds, up to 1200 times, which is about
						// 40 minutes. A polling error fails the copy.
						int num = 1200;
						// The monitor is requested without the Authorization header.
						using (WebClient webClient2 = new WebClient())
						{
							string text3;
							do
							{
								Thread.Sleep(2000);
								text3 = webClient2.DownloadString(text2);
								num--;
							}
							while (!text3.Contains("status\":\"completed") && !text3.Contains("status\":\"failed") && num > 0);
							// A failed status and running out of attempts give the same error
							// message.
							if (!text3.Contains("status\":\"completed"))
							{
								copyError = "The copy operation did not complete.";
							}
							// Waits a further 1.5 seconds after the monitor ends, before the
							// destination is refreshed.
							Thread.Sleep(1500);
						}
					}
					catch (Exception pollError)
					{
						copyError = pollError.Message;
					}
					if (copyError != null)
					{
						throw new Exception(copyError);
					}
				}
				// Only the destination is reloaded; this object and its parent are left as they
				// were.
				destination.Refresh();
				result = true;
			}
			catch (Exception ex)
			{
				result = new CloudResultError(ex.Message);
			}
			return result;
		}

		public override IDownloader CreateDownloader(ref string localPath)
		{
			// localPath is neither read nor changed, and the version id is null, whereas
			// GetVersionDownloader passes one.
			return new Downloads.FileDownloader(this, null);
		}

		private Dictionary<string, object> GetThumbnailsInfo()
		{
			return ((CloudProviderOneDrive)this.CloudProvider).GetPropertiesApiQuery(this.GetResourcePath() + "/thumbnails", "");
		}

		private string ExtractThumbnailUrl(Dictionary<string, object> properties)
		{
			if (properties.ContainsKey("thumbnails"))
			{
				try
				{
					// Only the first thumbnail set is used, preferring medium, then large, then
					// small; any malformed entry makes the catch return null.
					ArrayList list = CloudProviderOneDrive.AsArrayList((ArrayList)properties["thumbnails"]);
					string result = "";
					if (list.Count > 0)
					{
						Dictionary<string, object> dictionary = (Dictionary<string, object>)list[0];
						if (dictionary.ContainsKey("medium"))
						{
							result = (string)(dictionary["medium"] as Dictionary<string, object>)["url"];
						}
						else if (dictionary.ContainsKey("large"))
						{
							result = (string)(dictionary["large"] as Dictionary<string, object>)["url"];
						}
						else
						{
							if (!dictionary.ContainsKey("small"))
							{
								return null;
							}
							result = (string)(dictionary["small"] as Dictionary<string, object>)["url"];
						}
						return result;
					}
				}
				catch
				{
					return null;
				}
				return null;
			}
			return null;
		}

		public override byte[] GetThumbnail()
		{
			if (this.thumbnail != null)
			{
				return this.thumbnail;
			}
			try
			{
				// When the metadata gave no URL, the thumbnails endpoint is queried and its value
				// list is wrapped under a thumbnails key, so ExtractThumbnailUrl can read it.
				if (string.IsNullOrEmpty(this.ThumbnailUrl()))
				{
					Dictionary<string, object> dictionary = this.GetThumbnailsInfo();
					Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
					dictionary2.Add("thumbnails", dictionary["value"]);
					this.SetThumbnailUrl(this.ExtractThumbnailUrl(dictionary2));
				}
				if (!string.IsNullOrEmpty(this.ThumbnailUrl()))
				{
					using (WebClient webClient = new WebClient())
					{
						webClient.Headers.Add("Authorization", "Bearer " + ((CloudProviderOneDrive)this.CloudProvider).GetToken());
						// Only a successful download is cached; failures return null and are tried
						// again on the next call.
						this.thumbnail = webClient.DownloadData(this.ThumbnailUrl());
						return this.thumbnail;
					}
				}
			}
			catch
			{
			}
			return null;
		}

		public override void OpenInWebBrowser()
		{
			try
			{
				// Any error here, including one from a null WebUrl, is ignored.
				Process.Start(this.WebUrl());
			}
			catch
			{
			}
		}

		public override string GetDownloadUrl()
		{
			HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(((CloudProviderOneDrive)this.CloudProvider).RootUri + this.GetResourcePath() + "/content");
			httpWebRequest.Headers.Add("Authorization", "Bearer " + ((CloudProviderOneDrive)this.CloudProvider).GetToken());
			// Redirects are not followed, so the Location header of the redirect is the direct
			// download URL; request errors propagate to the caller.
			httpWebRequest.AllowAutoRedirect = false;
			HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
			string result = httpWebResponse.Headers["Location"];
			httpWebResponse.Close();
			return result;
		}

		public override string GetShareLink()
		{
			string result;
			try
			{
				string text = "{\"type\": \"view\"}";
				Dictionary<string, object> dictionary = ((CloudProviderOneDrive)this.CloudProvider).GetPropertiesStringApiQuery(this.GetResourcePath() + "/" + ((CloudProviderOneDrive)this.CloudProvider).GetPrefix() + "createLink", text, "POST");
				// Takes webUrl from the link object in the createLink reply; any failure gives an
				// empty string.
				result = (dictionary["link"] as Dictionary<string, object>)["webUrl"] as string;
			}
			catch
			{
				result = "";
			}
			return result;
		}

		public override Hash GetHash(HashEnum hashType)
		{
			// Only SHA-1 is supported, and only when the metadata supplied one; otherwise the
			// result is null.
			if (hashType != HashEnum.SHA1)
			{
				return null;
			}
			bool flag = !string.IsNullOrEmpty(this.HashValue());
			if (flag)
			{
				return new Hash(HashEnum.SHA1, this.HashValue());
			}
			return null;
		}

		public override CloudResult GetVersions()
		{
			List<FileVersion> beanCommand = new List<FileVersion>();
			CloudResult result;
			try
			{
				Dictionary<string, object> dictionary = ((CloudProviderOneDrive)this.CloudProvider).GetPropertiesApiQuery(this.GetResourcePath() + "/versions", "");
				bool flag = dictionary.ContainsKey("value");
				if (flag)
				{
					ArrayList list = CloudProviderOneDrive.AsArrayList((ArrayList)dictionary["value"]);
					// Each version entry is built separately; one that fails is skipped and the
					// rest are still returned.
					foreach (object obj in list)
					{
						try
						{
							Dictionary<string, object> input = (Dictionary<string, object>)obj;
							FileVersion value = new OneDriveFileVersion(input, this);
							beanCommand.Add(value);
						}
						catch
						{
						}
					}
				}
				// A reply without a value key gives an Ok result with an empty list.
				result = new CloudResultOk { ResultObject = beanCommand };
			}
			catch (Exception ex)
			{
				result = new CloudResultError(ex.Message);
			}
			return result;
		}

		public override IDownloader GetVersionDownloader(FileVersion version)
		{
			return new Downloads.FileDownloader(this, version.Id);
		}

		public override List<PropertiesPage> GetPropertiesPages()
		{
			List<PropertiesPage> list = new List<PropertiesPage>();
			// Offers only the version history page, titled by the VERSIONSHISTORY string.
			PropertiesPage infoListenerResolver = new VersionsPropertiesPage(Utils.GetGlobalizationString("VERSIONSHISTORY"), this, false);
			list.Add(infoListenerResolver);
			return list;
		}

		public override CloudResult RestoreVersion(FileVersion version)
		{
			CloudResult result;
			try
			{
				((CloudProviderOneDrive)this.CloudProvider).GetPropertiesStringApiQuery(this.GetResourcePath() + "/versions/" + version.Id + "/restoreVersion", "", "POST");
				result = new CloudResultOk();
			}
			catch (Exception ex)
			{
				result = new CloudResultError(ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Once set, GetThumbnail returns these bytes without downloading again.
		/// </summary>
		private byte[] thumbnail = null;

		private string webUrl = null;

		private string thumbnailUrl = null;

		/// <summary>
		/// Set by ApplyProperties and CopyFrom; while null, GetResourcePath builds a path from Id.
		/// </summary>
		private string resourcePath = null;

		private string hashValue = null;
	}
}
