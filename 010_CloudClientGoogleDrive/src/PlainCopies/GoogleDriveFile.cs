/*
 * Represents one Drive API v2 file entry. Both constructors fill it from a deserialized JSON
 * dictionary through _LoadFromDictionary, which chooses a download URL (a direct one or a
 * preferred export format), a parent id, the dates and a tooltip. Rename, Touch and Move send a
 * request through the Google Drive provider and then reload every field from the returned JSON, so
 * one loader keeps the state consistent after each server change. Move, Copy and Delete also keep
 * the in-memory Files lists of the folders involved in step. Rename, Touch, Delete, Move and Copy
 * return false while _Parent is null, and FullPath can fill _Parent lazily.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.Web;
using System.Web.Script.Serialization;
using System.Collections;
using System.Collections.Generic;

using CloudClient.Export;
using CloudClient.Model;
using CloudClientGoogleDrive;

namespace GoogleDriveFiles
{
	/// <summary>
	/// A drive file (API v2 entry). The part's own copy (GoogleDriveFiles/GoogleDriveFile.cs) reads
	/// its keys and addresses from hidden strings; this is the plain copy, moved here from the
	/// program's filler (001 AirExplorer/Serialization/MappingDispatcherSerializer.cs) onto the
	/// shared model's and the part's names.
	/// </summary>
	internal class GoogleDriveFile: ICloudFile
	{
		/// <summary>
		/// Used both for downloading and for the HEAD size request; it comes from the entry's
		/// downloadUrl or from a chosen export link.
		/// </summary>
		private string downloadUrl;
		/// <summary>
		/// Set to "" on every load and filled only when an export format is chosen.
		/// CreateDownloader and GetDownloadSize branch on whether it is empty.
		/// </summary>
		private string fileExtension;
		/// <summary>
		/// Null when the entry has no md5Checksum key, in which case GetHash returns null.
		/// </summary>
		private string md5Checksum;
		private string thumbnailLink;
		private string webViewLink;
		/// <summary>
		/// Returned by GetShareLink once the file has an anyone/reader permission.
		/// </summary>
		private string webContentLink;
		private string toolTip;
		
		/// <summary>
		/// Cache filled by GetThumbnail. CopyFrom does not copy it and a reload does not clear it.
		/// </summary>
		private byte[] thumbnail;
		internal string GetDownloadBaseUrl(){ return downloadUrl;} internal string GetThumbnailLink(){ return thumbnailLink;} internal string GetWebViewLink(){ return webViewLink;} internal string GetStoredShareLink(){ return webContentLink;} internal string GetMd5Checksum(){ return md5Checksum;} internal string GetFileExtension(){ return fileExtension;}  internal string GetToolTip(){ return toolTip;}
		
		/// <summary>
		/// Takes the provider from the parent folder. Parent_Id is still read from the JSON on its
		/// own, so it may not match the given parent.
		/// </summary>
		public GoogleDriveFile(Dictionary<string, object> item, ICloudFolder parent)
		{
			_Parent = parent;
			CloudProvider = parent.CloudProvider;
			
			_LoadFromDictionary(item);
		}
		
		/// <summary>
		/// _Parent stays null here, so operations that need a parent return false until FullPath
		/// resolves one.
		/// </summary>
		public GoogleDriveFile (Dictionary<string, object> item, CloudProviderGoogleDrive provider)
		{
			_Parent = null;
			CloudProvider = provider;
			
			_LoadFromDictionary(item);
		}
		
		/// <summary>
		/// Copies the link, hash, extension and tooltip fields but not the cached thumbnail.
		/// </summary>
		public override void CopyFrom(ICloudItem item)
		{
			base.CopyFrom(item);
			
			// The source must be a GoogleDriveFile; any other type makes the "as" cast
			// null and throws on the first access.
			downloadUrl = (item as GoogleDriveFile).GetDownloadBaseUrl();
			md5Checksum = (item as GoogleDriveFile).GetMd5Checksum();
			
			thumbnailLink = (item as GoogleDriveFile).GetThumbnailLink();
			webViewLink = (item as GoogleDriveFile).GetWebViewLink();
			
			webContentLink = (item as GoogleDriveFile).GetStoredShareLink();
			
			fileExtension = (item as GoogleDriveFile).GetFileExtension();
			
			toolTip = (item as GoogleDriveFile).GetToolTip();
		}
		
		/// <summary>
		/// Example: a file "a.txt" with Parent_Id "X" gets a folder built for X and returns that
		/// folder's FullPath + "/a.txt". With no Parent_Id, a file that is itself a root returns
		/// "a.txt", and a file inside a root returns "RootName/a.txt".
		/// </summary>
		public override string FullPath
		{ get {
			// Reading the path has a side effect here. Once the folder is built, _Parent is
			// non-null, and Rename, Move, Copy, Delete and Touch become usable.
			if (_Parent == null && Parent_Id != null) {
				_Parent = new GoogleDriveFolders.GoogleDriveFolder (Parent_Id, (CloudProviderGoogleDrive)CloudProvider);
			}
			
			if (_Parent != null)
				return _Parent.FullPath + "/" + Name;
			
			
			// Reached only when no parent could be built. A root found here is stored in both
			// Parent_Id and _Parent, so later calls take the quick branch above.
			if (Parent_Id == null || Parent_Id.Length == 0) {
				ICloudFolder root = ((CloudProviderGoogleDrive)CloudProvider).FindRoot(Id);
				if (root != null)
					return Name;
				
				root = ((CloudProviderGoogleDrive)CloudProvider).FindRootContaining(Id);
				if (root != null) {
					Parent_Id = root.Id;
					_Parent = root;
					return root.Name + "/" + Name;
				}
			}
			
			return Name;
		} }
		
		public override Dictionary<string, object> GetDetails()
		{
			// Fetches fresh metadata from the server rather than using the fields loaded earlier.
			string response = (this.CloudProvider as CloudProviderGoogleDrive).SendGet("files/" + Id + "?supportsAllDrives=true", false, "2");
			
			Dictionary<string, object> objs = new JavaScriptSerializer(){MaxJsonLength = int.MaxValue}.Deserialize< Dictionary<string, object> > (response );
			
			// Builds a display dictionary with readable labels. The entries of the image and video
			// metadata objects are merged into it under their own keys.
			Dictionary<string, object> info = new Dictionary<string, object>();

			// more properties
			if (objs.ContainsKey("lastModifyingUserName"))
			{
				info.Add("Last modifying user", objs["lastModifyingUserName"]);
			}
			
			if (objs.ContainsKey("mimeType"))
			{
				info.Add("Type", objs["mimeType"]);
			}
			
			if (objs.ContainsKey("shared"))
			{
				info.Add("Shared", objs["shared"]);
			}

			if (objs.ContainsKey("ownerNames"))
			{
				string co = "";
				// Owner names are joined with a trailing space, so ["A","B"] becomes "A B ".
				foreach (object ov in CloudProviderGoogleDrive.ToArrayList( (ArrayList) objs["ownerNames"]) )
				{
					co += (string)ov + " ";
				}

				info.Add("Owners", co);
			}

			if (objs.ContainsKey("md5Checksum"))
			{
				info.Add("MD5", objs["md5Checksum"]);
			}
			
			if (objs.ContainsKey("imageMediaMetadata"))
			{
				foreach (KeyValuePair<string, object> oov in (Dictionary<string, object>) objs["imageMediaMetadata"] )
				{
					info.Add(oov.Key, oov.Value);
				}
			}

			if (objs.ContainsKey("videoMediaMetadata"))
			{
				foreach (KeyValuePair<string, object> oov in (Dictionary<string, object>) objs["videoMediaMetadata"] )
				{
					if (oov.Key == "durationMillis") {
						// Example: 3723000 ms gives a TimeSpan of 1 h 2 min 3 s; its ticks as a
						// DateTime format to "01:02:03".
						int durationMillis = int.Parse (oov.Value.ToString ());

						var durationMills = TimeSpan.FromMilliseconds (durationMillis);
						info.Add("Duration", new DateTime (durationMills.Ticks).ToString ("HH:mm:ss"));
					} else {
						info.Add (oov.Key, oov.Value);
					}
				}

			}

			return info;
		}

		/// <summary>
		/// Returns null when the key is missing or when its value is not a string, because the "as"
		/// cast yields null in that case.
		/// </summary>
		internal static string ReadStringValue(string key, Dictionary<string, object> item)
		{
			if (item.ContainsKey(key)) {
				return item[key] as string;
			}
			
			return null;
		}

		/// <summary>
		/// The keys title, id, createdDate and modifiedDate are read with the indexer and must be
		/// present, or a KeyNotFoundException is thrown. The other keys are optional.
		/// </summary>
		protected virtual void _LoadFromDictionary(Dictionary<string, object> json)
		{
			webViewLink = ReadStringValue("alternateLink", json);
			thumbnailLink = ReadStringValue("thumbnailLink", json);
			webContentLink = ReadStringValue( "webContentLink", json);
			md5Checksum = ReadStringValue( "md5Checksum", json);
			
			fileExtension = "";
			
			this.Name = (string) json["title"];
			// FullPath joins names with "/", so a slash inside a title is swapped for a full-width
			// one. This keeps the title from looking like an extra path level.
			Name = Name.Replace("/", "／");
			
			this.Id = (string) json["id"];

			if (json.ContainsKey("fileSize")) {
				// Converting to a string first means the value parses whether the serializer
				// returns it as a string or as a number. When the key is absent, Size keeps its
				// current value.
				Size = long.Parse(json["fileSize"].ToString());
			}
			
			if (json.ContainsKey("downloadUrl"))
			{
				downloadUrl = (string) json["downloadUrl"];
				// Collapses a doubled host prefix so the URL has a single scheme and host.
				if (downloadUrl.StartsWith("https://www.googleapis.comhttps:")) {
					downloadUrl = downloadUrl.Replace("https://www.googleapis.comhttps:", "https://www.googleapis.com");
				}
			}
			else if (json.ContainsKey("exportLinks"))
			{
				// The first match in this list wins. For example, a document that offers both
				// .docx and .pdf exports gets the .docx link and the ".docx" extension.
				Dictionary<string, object> exportLinks = (Dictionary<string, object>) json["exportLinks"];
				if (exportLinks.ContainsKey("application/vnd.openxmlformats-officedocument.wordprocessingml.document")) {
					downloadUrl = (string) exportLinks["application/vnd.openxmlformats-officedocument.wordprocessingml.document"];
					fileExtension = ".docx";
				} else if (exportLinks.ContainsKey("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet")) {
					downloadUrl = (string) exportLinks["application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"];
					fileExtension = ".xlsx";
				} else if (exportLinks.ContainsKey("application/x-vnd.oasis.opendocument.spreadsheet")) {
					downloadUrl = (string) exportLinks["application/x-vnd.oasis.opendocument.spreadsheet"];
					fileExtension = ".ods";
				} else if (exportLinks.ContainsKey("application/vnd.oasis.opendocument.text")) {
					downloadUrl = (string) exportLinks["application/vnd.oasis.opendocument.text"];
					fileExtension = ".odt";
				} else if (exportLinks.ContainsKey("application/vnd.openxmlformats-officedocument.presentationml.presentation")) {
					downloadUrl = (string) exportLinks["application/vnd.openxmlformats-officedocument.presentationml.presentation"];
					fileExtension = ".pptx";
				} else if (exportLinks.ContainsKey("application/vnd.oasis.opendocument.presentation")) {
					downloadUrl = (string) exportLinks["application/vnd.oasis.opendocument.presentation"];
					fileExtension = ".odp";
				} else if (exportLinks.ContainsKey("application/rtf")) {
					downloadUrl = (string) exportLinks["application/rtf"];
					fileExtension = ".rtf";
				} else if (exportLinks.ContainsKey("application/pdf")) {
					downloadUrl = (string) exportLinks["application/pdf"];
					fileExtension = ".pdf";
				} else if (exportLinks.ContainsKey("text/html")) {
					downloadUrl = (string) exportLinks["text/html"];
					fileExtension = "html";
				} else if (exportLinks.ContainsKey("text/plain")) {
					downloadUrl = (string) exportLinks["text/plain"];
					fileExtension = ".txt";
				} 
				
				// When no preferred format is present, the first export link in dictionary order
				// is taken; fileExtension then stays "", so no extension is appended and
				// GetDownloadSize returns Size without a HEAD request.
				if (downloadUrl == null || downloadUrl.Length == 0) {
					foreach (KeyValuePair<string, object> exportLink in exportLinks)
					{
						downloadUrl = (string) exportLink.Value;
						break;
					}
				}
				
			}
			
			if (json.ContainsKey("parents"))
			{
				// Only the first parent is kept, even when the entry lists several.
				ArrayList parents = CloudProviderGoogleDrive.ToArrayList( (ArrayList) json["parents"]);
				if (parents.Count > 0) {
					Dictionary<string, object> firstParent = (Dictionary<string, object>) parents[0];
					Parent_Id = (string) firstParent["id"];
				}
			}
			
			DateTime parsed;
			
			// The return value is ignored. A failed parse leaves parsed at default(DateTime), that
			// is DateTime.MinValue. RoundtripKind keeps a trailing "Z" as UTC.
			DateTime.TryParse((string) json["createdDate"], null, System.Globalization.DateTimeStyles.RoundtripKind, out parsed);
			CreatedTime = parsed;
			
			DateTime.TryParse((string) json["modifiedDate"], null, System.Globalization.DateTimeStyles.RoundtripKind, out parsed);
			UpdatedTime = parsed;
			
			
			// Example result: "Modified by: X", a newline, then "Owner: A B ". The catch swallows
			// cast failures, which can leave a partial tooltip.
			toolTip = "";
			try {
				if (json.ContainsKey("lastModifyingUserName")) {
					toolTip = "Modified by: " + json["lastModifyingUserName"]?.ToString();
				}
				if (json.ContainsKey("ownerNames")) {
					string co = "";
					foreach (object ov in CloudProviderGoogleDrive.ToArrayList( (ArrayList) json["ownerNames"]) )
					{
						co += (string)ov + " ";
					}
					if (!string.IsNullOrEmpty(toolTip)) {
						toolTip += Environment.NewLine;
					}
					toolTip += "Owner: " + co;
				}
			} catch {}
			
		}
		
		public override CloudResult Rename (string newName)
		{
			if (_Parent != null)
			{
				try
				{
					// JavaScriptStringEncode escapes quotes and backslashes so that any name can
					// sit inside the hand-built JSON literal.
					string req = "{\"title\": \"" + HttpUtility.JavaScriptStringEncode(newName) + "\"}";
					string resp = ( this.CloudProvider as CloudProviderGoogleDrive ).SendRequestWithRetry("files/" + Id + "?supportsAllDrives=true", "PUT", req, false, "2");
					
					Dictionary<string, object> objs = new JavaScriptSerializer(){MaxJsonLength = int.MaxValue}.Deserialize< Dictionary<string, object> > (resp);
					// The reload takes the server's version of the title, with the slash
					// replacement applied, instead of trusting newName.
					this._LoadFromDictionary(objs);
					
					return true;
				}
				catch (Exception ex)
				{
					return new CloudResultError (ex.Message);
				}
			}
			
			return false;
		}
		
		public override bool Touch (DateTime created, DateTime modified)
		{
			if (_Parent != null)
			{
				using (WebClient wc = new WebClient())
				{
					try
					{
						// The round-trip "o" format keeps the offset and fractional seconds;
						// setModifiedDate=true is needed or the server replaces the date with the
						// current time. Only modified is sent; created is not used.
						string req = "{\"modifiedDate\": \"" + modified.ToString("o") + "\"}";
						wc.Encoding = System.Text.Encoding.UTF8;
						wc.Headers.Add(HttpRequestHeader.ContentType, "application/json; charset=utf-8");
						
						// This request goes through WebClient with the token in the query string
						// rather than through SendRequestWithRetry, and any failure is reported only as
						// false.
						string resp = wc.UploadString("https://www.googleapis.com/drive/v2/files/" + Id + "?setModifiedDate=true&supportsAllDrives=true&access_token=" + (((GoogleDriveFolders.GoogleDriveFolder)_Parent).CloudProvider as CloudProviderGoogleDrive).GetAccessToken(), "PUT", req);
						
						// The reload copies the date the server stored into UpdatedTime.
						Dictionary<string, object> objs = new JavaScriptSerializer(){MaxJsonLength = int.MaxValue}.Deserialize< Dictionary<string, object> > (resp);
						this._LoadFromDictionary(objs);
						
						return true;
					} catch {}
				}
			}
			
			return false;
		}
		
		public override CloudResult Delete ()
		{
			if (_Parent == null)
			{
				return false;
			}
			
			try {
				// The account property defaults to "True", so files go to the trash unless it is
				// set otherwise. A value that is not a boolean makes bool.Parse throw, and the
				// catch returns that as an error.
				if (bool.Parse(this.CloudProvider.LoggedAccount.GetPropertyString("GoogleDrive.DeleteToThrash", "True") )) {
					//https://developers.google.com/drive/v2/reference/files/trash
					(this.CloudProvider as CloudProviderGoogleDrive).SendRequestWithRetry("files/" + Id + "/trash?supportsAllDrives=true", "POST", "", false, "2");
				} else {
					//https://developers.google.com/drive/v2/reference/files/delete
					(this.CloudProvider as CloudProviderGoogleDrive).SendRequestWithRetry("files/" + Id + "?supportsAllDrives=true", "DELETE", "", false, "2");
				}

				// The local list is updated only after the request has succeeded, so a failed
				// delete leaves the folder contents unchanged.
				if (_Parent != null && _Parent.Files != null)
				{
					_Parent.Files.Remove(this);
				}

				((CloudProviderGoogleDrive)CloudProvider).ResetRecycleBinContent();
				
				return true;
			} catch (Exception ex) {
				return new CloudResultError( ex.Message);
			}
		}
		
		/// <summary>
		/// Move to another folder. This instance won't be a descendent of the current directory
		/// </summary>
		/// <param name="destination">The file should descend from this directory</param>
		/// <returns>The statement associated with the move operation</returns>
		public override CloudResult Move (ICloudFolder destination)
		{
			if (_Parent == null)
			{
				return false;
			}
			
			if (destination == Parent)
			{
				return false;
			}
			
			try
			{
				// Sending a parents array with only the destination replaces all current parents.
				// Passing the current UpdatedTime with setModifiedDate=true keeps the move from
				// changing the modified date.
				string req = "{\"parents\": [{\"id\":\"" + destination.Id + "\"}], \"modifiedDate\": \"" + UpdatedTime.ToString("o") + "\" }";
				string resp = ( this.CloudProvider as CloudProviderGoogleDrive ).SendRequestWithRetry("files/" + Id + "?supportsAllDrives=true&setModifiedDate=true", "PUT", req, false, "2");

				Dictionary<string, object> objs = new JavaScriptSerializer(){MaxJsonLength = int.MaxValue}.Deserialize< Dictionary<string, object> > ( resp );
				this._LoadFromDictionary( objs);
				
				// The file is removed from the old folder's list before _Parent is reassigned;
				// doing these in the other order would remove it from the wrong list.
				if (_Parent != null && _Parent.Files != null)
				{
					_Parent.Files.Remove(this);
				}
				
				_Parent = destination;
				if (destination.Files != null)
				{
					destination.Files.Add( this);
				}
				
				return true;
			}
			catch (Exception ex)
			{
				return new CloudResultError( ex.Message);
			}
		}
		
		/// <summary>
		/// Copy to another folder, replacing an item of the same name there
		/// </summary>
		/// <param name="destination">The copy should descend from this directory</param>
		/// <returns>The statement associated with the copy operation</returns>
		public override CloudResult Copy (ICloudFolder destination)
		{
			if (_Parent == null)
			{
				return false;
			}
			
			if (destination == Parent)
			{
				return false;
			}
			
			try
			{	
				// The same-named item is looked up before copying, so the new copy cannot be the
				// one found. It is deleted only after the copy succeeds, and the result of that
				// Delete is ignored.
				ICloudFile existing = destination.GetFileByName( Name);
				{
					string req = "{\"parents\": [{\"id\":\"" + destination.Id + "\"}], \"modifiedDate\": \"" + UpdatedTime.ToString("o") + "\" }";
					string resp = (this.CloudProvider as CloudProviderGoogleDrive).SendRequestWithRetry("files/" + Id + "/copy?supportsAllDrives=true", "POST", req, false, "2");
					
					Dictionary<string, object> objs = new JavaScriptSerializer(){MaxJsonLength = int.MaxValue}.Deserialize< Dictionary<string, object> >( resp);
					// The copy becomes a new object whose parent is the destination; this instance
					// keeps its own parent.
					GoogleDriveFile copy = new GoogleDriveFile(objs, destination);
					
					if (destination.Files != null)
					{
						destination.Files.Add( copy);
					}
				}
				
				if (existing != null) {
					existing.Delete();
				}
				
				return true;
			}
			catch (Exception ex)
			{
				return new CloudResultError( ex.Message);
			}
		}


		public override IDownloader CreateDownloader (ref string fileName)
		{
			if (fileExtension != null && fileExtension.Length > 0)
			{
				// The file name is changed through ref, for example "Report" becomes
				// "Report.docx", so the caller saves with the export's extension.
				fileName += fileExtension;
			}
			
			return new Downloads.HttpFileDownloader(this);
		}
		
		/// <summary>
		/// A successful download is cached. A failure returns null without caching, so the next
		/// call tries again. The request carries no Authorization header.
		/// </summary>
		public override byte[] GetThumbnail()
		{
			if (thumbnail != null)
				return thumbnail;
			
			if ( !string.IsNullOrEmpty(thumbnailLink) ) {
				try
				{
					string uri = thumbnailLink;
					using (WebClient wc = new WebClient()) {
						thumbnail = wc.DownloadData(uri);
						
						return thumbnail;
					}
				} catch {
				}
			}
			
			return null;
		}
		
		public override void OpenInWebBrowser()
		{
			if ( string.IsNullOrEmpty(webViewLink) ) {
				return;
			}
			
			try
			{
				// Process.Start with a URL hands it to the system's default handler. Any failure
				// is swallowed.
				Process.Start( webViewLink);
			}
			catch {
			}
		}
		
		public override string GetDownloadUrl()
		{
			// The filler hands the content URL and its Authorization header to the program's local
			// relay (AuthenticationInterpreterListener.PushProducer), which the files don't hold;
			// without it no URL a player can open is built, and this job stops here.
			return "";
		}

		public override string GetShareLink()
		{
			try
			{
				//https://www.googleapis.com/drive/v2/files/fileId/permissions
				// get file permissions
				string resp =( this.CloudProvider as CloudProviderGoogleDrive ).SendGet("files/" + Id + "/permissions?supportsAllDrives=true", false, "2");
				Dictionary<string, object> objs = new JavaScriptSerializer(){MaxJsonLength = int.MaxValue}.Deserialize< Dictionary<string, object> > (resp);
				// If any existing permission already makes the file readable by anyone, no new
				// permission is created.
				foreach (Dictionary<string, object> objv in CloudProviderGoogleDrive.ToArrayList( (ArrayList)objs["items"]) )
				{
					if (objv.ContainsKey("type") && (string)objv["type"] == "anyone"
					   && objv.ContainsKey("role") && (string)objv["role"] == "reader")
					{
					}
					else
					{
						continue;
					}
					
					// This returns webContentLink as it was loaded, which is null for entries that
					// had no such key.
					return webContentLink;
				}
				
				// create file url public
				string req = "{\"role\": \"reader\", \"type\": \"anyone\", \"withLink\": true }";
				// Creates an anyone/reader link permission and returns the link only if the
				// response echoes that type and role back.
				resp = ( this.CloudProvider as CloudProviderGoogleDrive ).SendRequestWithRetry("files/" + Id + "/permissions?supportsAllDrives=true", "POST", req, false, "2");
				objs = new JavaScriptSerializer(){MaxJsonLength = int.MaxValue}.Deserialize< Dictionary<string, object> > (resp);
				
				if (objs.ContainsKey("type") && (string)objs["type"] == "anyone"
				   && objs.ContainsKey("role") && (string)objs["role"] == "reader")
				{
				}
				else
				{
					return "";
				}
				
				return webContentLink;
			}
			catch {
				return "";
			}
		}
		
		/// <summary>
		/// Only MD5 is supported; any other hash type returns null.
		/// </summary>
		public override Hash GetHash (HashEnum type)
		{
			if (type == HashEnum.MD5)
			{
				if (!String.IsNullOrEmpty(md5Checksum)) {
					return new Hash (HashEnum.MD5, md5Checksum);
				}
			}
			
			return null;
		}
		
		public long GetDownloadSize ()
		{
			try {
				// For files not exported, Size is the file size. An exported document has no such
				// stored size, so its length is taken from a HEAD request on the export URL.
				if (string.IsNullOrEmpty(fileExtension)) {
					return Size;
				} else {
					HttpWebRequest request = (HttpWebRequest) WebRequest.Create(this.GetDownloadBaseUrl());
					request.Method = "HEAD";
					request.KeepAlive = true;
					// Both timeouts are in milliseconds, so 160000 is 160 seconds.
					request.ReadWriteTimeout = 160000;
					request.Timeout = 160000;
					request.Headers.Add("Authorization", "Bearer " + (this.CloudProvider as CloudProviderGoogleDrive).GetAccessToken());
					
					HttpWebResponse webResponse = (HttpWebResponse) request.GetResponse();
					long length = webResponse.ContentLength;
					webResponse.Close();

					// ContentLength is -1 when the server sends no length, and that case falls
					// back to Size, just as any exception does.
					if (length > 0) {
						return length;
					} else {
						return Size;
					}
				}
			} catch {
				
			}
			
			return Size;
		}

		/// <summary>
		/// Method loads revisions
		/// </summary>
		/// <returns></returns>
		public override CloudResult GetVersions()
		{
			List<FileVersion> versions = new List<FileVersion>();
			try {
				// A single request asks for up to 1000 revisions, and no further pages are
				// fetched.
				string resp = ( this.CloudProvider as CloudProviderGoogleDrive ).SendGet("files/" + Id + "/revisions?maxResults=1000", false, "2");

				Dictionary<string, object> objs = new JavaScriptSerializer(){MaxJsonLength = int.MaxValue}.Deserialize< Dictionary<string, object> > (resp );
				if (objs.ContainsKey("items"))
				{
					foreach (Dictionary<string, object> objv in CloudProviderGoogleDrive.ToArrayList( (ArrayList) objs["items"]) )
					{
						// A revision entry that fails to build is skipped on its own, so one bad
						// entry does not drop the whole list.
						try
						{
							FileVersions.FileVersionWithUrl version = new FileVersions.FileVersionWithUrl( objv, this);
							versions.Add(version);
						}
						catch{}
					}
				}
				
				CloudResultOk result = new CloudResultOk();
				// On success ResultObject holds a List<FileVersion>, which may be empty.
				result.ResultObject = versions;
				
				return result;
			}
			catch (Exception ex) {
				return new CloudResultError( ex.Message);
			}
		}
		
		public override IDownloader GetVersionDownloader (FileVersion version)
		{
			return new Downloads.FileDownloader( this, version);
		}
		
		public override List<PropertiesPage> GetPropertiesPages()
		{
			// Returns a single page, the version history.
			List<PropertiesPage> pages = new List<PropertiesPage>();
			
			VersionsPropertiesPage versionsPage = new VersionsPropertiesPage(Utils.GetGlobalizationString("VERSIONSHISTORY"), this, false);
			pages.Add(versionsPage);
			
			return pages;
		}
	}
}
