/*
 * Models one Dropbox folder in the cloud client's folder tree. Its Id is the Dropbox path, and
 * Name and Parent_Id are derived from that path. Instances come either from an id, which triggers
 * a metadata request in Init, or from a JSON property dictionary that the API returned.
 * ParseProperties is the shared point that turns such a dictionary into Id, Name, Parent_Id, times
 * and size. Refresh fetches the listing, and ParseListing turns its "contents" array into child
 * DropBoxFolder and DropBoxFile objects through AddItem. The operations send authenticated HTTP
 * requests carrying the provider's version and access-token headers, then patch the cached tree;
 * Rename and Move rewrite every descendant's Id through UpdatePaths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CloudClient;
using CloudClient.Model;
using System.Net;
using CloudClient.CloudDropBox;
using System.IO;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Web.Script.Serialization;

namespace CloudDropBox
{
    /// <summary>
    /// The parent link _Parent is either passed in at construction or created lazily by FullPath;
    /// Rename, Move and Delete refuse to act while it is null.
    /// </summary>
    class DropBoxFolder : ICloudFolder
    {
        /// <summary>
        /// Set only by the id-and-name constructor; when it is non-null, ParseProperties builds a
        /// top-level display name from it instead of asking the provider.
        /// </summary>
        private string _name;
        private List<ICloudFile> _files;
        /// <summary>
        /// Last property dictionary handed to ParseProperties; OpenInWebBrowser reads its "url"
        /// entry.
        /// </summary>
        private Dictionary<string, object> _properties;
        /// <summary>
        /// Assigns fields without contacting the server; Name and Parent_Id stay unset until
        /// ParseProperties runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DropBoxFolder(string id, string name, CloudClient.CloudDropBox.CloudProviderDropBox cp)
        {
            base.Id = id;
            this._name = name;
            this._Parent = null;
            base.CloudProvider = cp;
        }
        /// <summary>
        /// Performs a network request through Init, so construction can throw the wrapped
        /// "DropBoxFolder_Init" exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DropBoxFolder(string id, CloudClient.CloudDropBox.CloudProviderDropBox cp)
        {
            base.Id = id;
            this._Parent = null;
            base.CloudProvider = cp;
            Init();
        }

        /// <summary>
        /// The parent is cast to DropBoxFolder to borrow its provider, so passing any other
        /// ICloudFolder throws InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DropBoxFolder(Dictionary<string, object> properties, ICloudFolder parent)
        {
            this._Parent = parent;
            base.CloudProvider = ((DropBoxFolder)parent).CloudProvider;
            ParseProperties(properties);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DropBoxFolder(Dictionary<string, object> properties, CloudClient.CloudDropBox.CloudProviderDropBox parent)
        {
            this._Parent = null;
            base.CloudProvider = parent;
            ParseProperties( properties );
        }

        /// <summary>
        /// The path is built recursively through the parent chain and ends at a folder whose
        /// Parent_Id is null, as the root "/" has.
        /// </summary>
        public override string FullPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (this._Parent == null && base.Parent_Id != null)
                {
                    // Building the parent from its id runs Init, one metadata request. The result
                    // is cached in _Parent, so later reads don't repeat that request.
                    this._Parent = new DropBoxFolder(Parent_Id, (CloudClient.CloudDropBox.CloudProviderDropBox)CloudProvider);
                }
                if (this._Parent != null)
                {
                    return _Parent.FullPath + "/" + base.Name;
                }
                else
                {
                    return base.Name;
                }
            }
        }

        /// <summary>
        /// "id" must be present or the indexer throws. Example: id "/Photos/2020" gives Name "2020"
        /// and Parent_Id "/Photos", and id "/Photos" gives Name "Photos" and Parent_Id "".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ParseProperties(Dictionary<string, object> properties)
        {
            _properties = properties;
            base.Id = (string)properties["id"];
            if (base.Id == "/")
            {
                base.Name = @"Dropbox";
                base.Parent_Id = null;
            }
            else
            {
                base.Name = base.Id.Substring(base.Id.LastIndexOf('/') + 1);
                base.Parent_Id = base.Id.Substring(0, base.Id.LastIndexOf('/'));
            }

            // Only the single "modified" value is read, so CreatedTime and UpdatedTime end up
            // equal. If parsing fails, TryParse leaves dt at DateTime.MinValue, and RoundtripKind
            // keeps the time zone kind stated in the string.
            if (properties.ContainsKey("modified") == true)
            {
                DateTime dt;
                DateTime.TryParse((string)properties["modified"], null, System.Globalization.DateTimeStyles.RoundtripKind, out dt);
                base.CreatedTime = dt;
                DateTime.TryParse((string)properties["modified"], null, System.Globalization.DateTimeStyles.RoundtripKind, out dt);
                base.UpdatedTime = dt;
            }
            if (properties.ContainsKey("size") == true)
            {
                // Goes through ToString because the deserializer may return a boxed int, long or
                // string; a non-numeric value makes Int64.Parse throw.
                base.Size = Int64.Parse(properties["size"].ToString());
            }
            // Applies to the root (Parent_Id null) and to folders directly under it (Parent_Id
            // "").
            if (base.Parent_Id == null || base.Parent_Id.Length == 0)
            {
                if (this._name != null)
                {
                    // Example: Name "Dropbox" with _name "X" becomes "Dropbox/X's Dropbox".
                    base.Name = base.Name + "/" + this._name + "'s Dropbox";
                    return;
                }
                // Otherwise it reuses the display name of a folder the provider already knows
                // under this id, if any.
                ICloudFolder home_folder = ((CloudClient.CloudDropBox.CloudProviderDropBox)base.CloudProvider).FindFolder(base.Id);
                if (home_folder != null)
                {
                    base.Name = home_folder.Name;
                }
            }
        }

        /// <summary>
        /// Without explicit lists, the new child is appended to this folder's live SubDirectories
        /// or Files, which is how CreateSubfolder updates the cached listing. "is_dir" must be
        /// present and boolean.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddItem(Dictionary<string, object> folderOrFile, List<ICloudFolder> folders = null, List<ICloudFile> files = null)
        {
            if (folders == null)
            {
                folders = this.SubDirectories;
            }
            if (files == null)
            {
                files = this.Files;
            }
            if ((bool)folderOrFile["is_dir"])
            {
                DropBoxFolder folder = new DropBoxFolder(folderOrFile, this);
                folders.Add(folder);
            }
            else
            {
                DropBoxFile file = new DropBoxFile(folderOrFile, this);
                files.Add(file);
            }
        }

        /// <summary>
        /// Builds fresh lists and installs them only at the end, so a refresh replaces all child
        /// objects instead of merging with the old ones.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ParseListing(string response_str)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            Dictionary<string, object> response = js.Deserialize<Dictionary<string, object>>(response_str);

            List<ICloudFolder> folders = new List<ICloudFolder>();
            List<ICloudFile> files = new List<ICloudFile>();

            // A response without "contents" still leaves both listings loaded, but empty.
            if (!response.ContainsKey("contents"))
            {
                this.SubDirectories = folders;
                this.Files = files;
                return;
            }
            // JavaScriptSerializer yields an ArrayList for a JSON array and a Dictionary<string,
            // object> for each JSON object, which is what these casts expect.
            ArrayList contents = (ArrayList)response["contents"];


            foreach (object contents_object in contents)
            {
                Dictionary<string, object> folderOrFile = (Dictionary<string, object>)contents_object;
                AddItem(folderOrFile, folders, files);

            }
            this.SetSubDirectories(folders);
            this.SetFiles(files);
        }

        /// <summary>
        /// Fetches this folder's own metadata and reparses it. The id is escaped as one data
        /// string, so its slashes are percent-encoded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Init()
        {
            WebClient wc = new WebClient();
            string response_str = "";
            try
            {
                string id = Id;
                wc.Headers.Add("user-agent", "AirExplorer v" + (this.CloudProvider as CloudClient.CloudDropBox.CloudProviderDropBox).GetVersion());
                wc.Headers.Add("Authorization", "Bearer " + (this.CloudProvider as CloudClient.CloudDropBox.CloudProviderDropBox).GetAccessToken());
                response_str = wc.DownloadString("https://api.dropbox.com/1/metadata/auto" + "/" + Uri.EscapeDataString(id) + "?list=true");


                JavaScriptSerializer js = new JavaScriptSerializer();
                Dictionary<string, object> properties = js.Deserialize<Dictionary<string, object>>(response_str);

                ParseProperties(properties);
            }
            catch (Exception ee)
            {
                // Any failure, including a deserialization or key error, is rethrown with the
                // original exception as the inner exception.
                throw new Exception("DropBoxFolder_Init", ee);
            }

        }

        /// <summary>
        /// Makes two requests: Init refreshes the folder's own properties, then the same URL is
        /// fetched again for the listing. Any exception, including Init's wrapped one, is logged at
        /// High importance and turned into false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Refresh()
        {
            string response_str = "";
            try
            {
                Init();

                WebClient wc = new WebClient();
                wc.Headers.Add("user-agent", "AirExplorer v" + (this.CloudProvider as CloudClient.CloudDropBox.CloudProviderDropBox).GetVersion());
                wc.Headers.Add("Authorization", "Bearer " + (this.CloudProvider as CloudClient.CloudDropBox.CloudProviderDropBox).GetAccessToken());
                response_str = wc.DownloadString( "https://api.dropbox.com/1/metadata/auto" +                
                "/" + Uri.EscapeDataString(Id) + "?list=true");

                ParseListing(response_str);

            }
            catch
            {
                CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.High, "Error refreshing: " + (Name != null ? Name : ""));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Recomputes Ids top-down from the parent's Id. Parent "/" maps to "" so a child of the
        /// root gets "/Docs" rather than "//Docs". Example: parent "/Work" and Name "Old" give
        /// Parent_Id "/Work" and Id "/Work/Old", after which files and subfolders are updated
        /// recursively. The loops cast every child to DropBoxFile or DropBoxFolder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void UpdatePaths()
        {
            base.Parent_Id = base.Parent.Id == "/" ? "" : base.Parent.Id;
            base.Id = base.Parent_Id + "/" + base.Name;
            if (base.Files != null)
            {
                foreach (DropBoxFile f in base.Files)
                {
                    f.UpdatePathFromParent();
                }
            }
            if (base.SubDirectories != null)
            {
                foreach (DropBoxFolder dir in base.SubDirectories)
                {
                    dir.UpdatePaths();
                }
            }
        }

        /// <summary>
        /// The new path keeps everything up to the last '/', e.g. Id "/Work/Old" with new_name
        /// "New" moves to "/Work/New". The server's reply is reparsed so Name and Id follow the
        /// result, and then descendants are re-pathed. The bool results convert to CloudResult.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CloudResult Rename(string new_name)
        {
            if (_Parent == null)
            {
                return false;
            }
            WebClient wc = new WebClient();
            try
            {
                string new_path = Id.Substring(0, Id.LastIndexOf('/')) + "/" + new_name;

                string URL = "https://api.dropbox.com/1/fileops/move?root=auto" +
                "&from_path=" + CloudProviderDropBox.UrlEncode(Id) +
                            "&to_path=" + CloudProviderDropBox.UrlEncode(new_path);
                wc.Headers.Add("user-agent", "AirExplorer v" + (this.CloudProvider as CloudClient.CloudDropBox.CloudProviderDropBox).GetVersion());
                wc.Headers.Add("Authorization", "Bearer " + (this.CloudProvider as CloudClient.CloudDropBox.CloudProviderDropBox).GetAccessToken());
                string response_str = wc.DownloadString(URL);

                JavaScriptSerializer js = new JavaScriptSerializer();
                Dictionary<string, object> response = js.Deserialize<Dictionary<string, object>>(response_str);
                ParseProperties(response);

                UpdatePaths();



                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// The destination is folder.Id + "/" + Name, so the folder keeps its name under the
        /// target.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CloudResult Move( ICloudFolder folder)
        {
            if (_Parent == null)
            {
                return false;
            }
            // Interface-typed == is reference equality, so only the very same parent object is
            // rejected without a request.
            if (folder == this.Parent)
            {
                return false;
            }
            WebClient wc = new WebClient();
            try
            {
                string URL = "https://api.dropbox.com/1/fileops/move?root=auto" +
                "&from_path=" + CloudProviderDropBox.UrlEncode(Id) +
                            "&to_path=" + CloudProviderDropBox.UrlEncode(folder.Id + "/" + Name);
                wc.Headers.Add("user-agent", "AirExplorer v" + (this.CloudProvider as CloudClient.CloudDropBox.CloudProviderDropBox).GetVersion());
                wc.Headers.Add("Authorization", "Bearer " + (this.CloudProvider as CloudClient.CloudDropBox.CloudProviderDropBox).GetAccessToken());
                string response_str = wc.DownloadString(URL);

                JavaScriptSerializer js = new JavaScriptSerializer();
                Dictionary<string, object> response = js.Deserialize<Dictionary<string, object>>(response_str);
                ParseProperties(response);
                // Cached listings are patched only when they are loaded; a null listing is left
                // for the next Refresh to fill.
                if (_Parent != null)
                {
                    if (_Parent.SubDirectories != null)
                    {
                        _Parent.SubDirectories.Remove(this);
                    }
                }
                // The new parent must be assigned before UpdatePaths, which derives every Id from
                // the parent.
                _Parent = folder;
                if (folder.SubDirectories != null)
                {
                    folder.SubDirectories.Add(this);
                }
                UpdatePaths();

                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// An existing subfolder with that name counts as success and sends no request.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CloudResult CreateSubfolder( string folder_name)
        {
            if (GetSubfolderByName(folder_name) != null)
            {
                return true;
            }

            WebClient wc = new WebClient();
            try
            {
                // TrimEnd keeps the root from producing a double slash: "/" plus "New" gives
                // "/New", while "/Work" gives "/Work/New".
                string URL = "https://api.dropbox.com/1/fileops/create_folder?root=auto&path=" + CloudProviderDropBox.UrlEncode(Id.TrimEnd('/') + "/" + folder_name);
                wc.Headers.Add("user-agent", "AirExplorer v" + (this.CloudProvider as CloudClient.CloudDropBox.CloudProviderDropBox).GetVersion());
                wc.Headers.Add("Authorization", "Bearer " + (this.CloudProvider as CloudClient.CloudDropBox.CloudProviderDropBox).GetAccessToken());
                string response_str = wc.DownloadString(URL);
                JavaScriptSerializer js = new JavaScriptSerializer();
                Dictionary<string, object> response = js.Deserialize<Dictionary<string, object>>(response_str);
                // The metadata returned for the new folder becomes a child in the cached
                // SubDirectories.
                AddItem(response);

                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Only the parent's cached subfolder list is updated locally; the deleted object itself
        /// keeps its fields.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CloudResult Delete()
        {
            if (_Parent == null)
            {
                return false;
            }
            WebClient wc = new WebClient();
            try
            {
                wc.Headers.Add("user-agent", "AirExplorer v" + (this.CloudProvider as CloudClient.CloudDropBox.CloudProviderDropBox).GetVersion());
                wc.Headers.Add("Authorization", "Bearer " + (this.CloudProvider as CloudClient.CloudDropBox.CloudProviderDropBox).GetAccessToken());
                wc.DownloadString("https://api.dropbox.com/1/fileops/delete?root=auto" + "&path=" + CloudProviderDropBox.UrlEncode(Id));
                if (_Parent != null)
                {
                    if (_Parent.SubDirectories != null)
                    {
                        _Parent.SubDirectories.Remove(this);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool HasSubfolder(string folder_name)
        {
            ICloudFolder folder = GetSubfolderByName(folder_name);
            return folder != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool HasFile(string file_name)
        {
            ICloudFile file = GetFileByName(file_name);
            return file != null;
        }

        /// <summary>
        /// Loads this folder's listing first if either list is missing, and ignores whether that
        /// Refresh succeeded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CloudResult Copy(ICloudFolder folder)
        {
            try
            {
                if (this.Files == null || this.SubDirectories == null)
                {
                    Refresh();
                }
                WebClient wc = new WebClient();
                string URL = "https://api.dropbox.com/1/fileops/copy?root=auto" +
                "&from_path=" + CloudProviderDropBox.UrlEncode(Id) +
                            "&to_path=" + CloudProviderDropBox.UrlEncode(folder.Id + "/" + Name);
                wc.Headers.Add("user-agent", "AirExplorer v" + (this.CloudProvider as CloudClient.CloudDropBox.CloudProviderDropBox).GetVersion());
                wc.Headers.Add("Authorization", "Bearer " + (this.CloudProvider as CloudClient.CloudDropBox.CloudProviderDropBox).GetAccessToken());
                string response_str = wc.DownloadString(URL);

                // The reply is not parsed; the target is refreshed instead, so its listing picks
                // up the copy as a new object.
                folder.Refresh();

                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Loads the file listing first if it is missing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IUploader CreateUploader(Stream stream, string name, long length, DateTime createTime, DateTime updateTime, string session = "")
        {
            if (this.Files == null)
            {
                Refresh();
            }

            // The threshold is 1048576 bytes: a 500000-byte stream gets a DropBoxUploader, while
            // exactly 1048576 bytes or more gets the chunked uploader, which also receives the
            // session string.
            if (length < 1048576L)
            {
                return new DropBoxUploader(this, stream, name, length, createTime, updateTime);
            }
            else
            {
                return new DropBoxChunkedUploader(this, stream, name, length, createTime, updateTime, session);
            }
            
        }

        /// <summary>
        /// Relies on the "url" entry of the last parsed properties; a missing entry or a failed
        /// launch is swallowed without any report.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OpenInWebBrowser()
        {
            try
            {
                string url = _properties["url"] as string;
                System.Diagnostics.Process.Start(url);
            }catch
            {

            }
        }

        /// <summary>
        /// Sends a POST with an empty body. The Id is appended directly because it already starts
        /// with "/".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetShareLink()
        {
            try{
            WebClient wc = new WebClient();
            wc.Headers.Add("user-agent", "AirExplorer v" + (this.CloudProvider as CloudClient.CloudDropBox.CloudProviderDropBox).GetVersion());
            wc.Headers.Add("Authorization", "Bearer " + (this.CloudProvider as CloudClient.CloudDropBox.CloudProviderDropBox).GetAccessToken());
            string response = wc.UploadString("https://api.dropbox.com/1/shares/auto" + this.Id, "");
            JavaScriptSerializer js = new JavaScriptSerializer();
            Dictionary<string, object> response_dict = js.Deserialize<Dictionary<string, object>>(response);

            // An empty string stands for "no link", both when the reply lacks "url" and when any
            // step throws.
            if( response_dict.ContainsKey("url") ){
                return (string)response_dict["url"];
            }else{
                return "";
            }
            }catch{
                return "";
            }
        }
    }
}
