/*
 * Represents a Google Drive folder through the Drive v3 REST endpoints, building its state from
 * the JSON dictionaries that JavaScriptSerializer produces. Constructors take a dictionary that
 * was already fetched, fetch one by id through Download, or only record an id and an alias name.
 * ProcessSubFile is the single place that copies dictionary fields onto the object. Refresh lists
 * children with a paged files query, turns each entry into a child folder or file through
 * ProcessSubFilesAndDirectories, and installs the new lists. Rename, Move, CreateSubfolder, Delete
 * and GetShareLink each send one or two requests and patch the local tree from the response, and
 * most of them report failure by returning false or an empty string rather than throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Net;
using System.IO; 
using CloudClient.Export;
using CloudClient.Model;
using System.Globalization;

namespace CloudClientGoogleDrive
{ 
    class CloudFolderGoogleDrive : ICloudFolder
    {
        /// <summary>
        /// Raw dictionary last passed to ProcessSubFile; OpenInWebBrowser and GetShareLink read
        /// link fields from it. It stays null for objects built with the id-and-name constructor
        /// until something calls ProcessSubFile.
        /// </summary>
        private Dictionary<string, Object> _folderOrFile;
        /// <summary>
        /// Alias set only by the id-and-name constructor. ProcessSubFile appends it in parentheses
        /// to a parentless item's name, and DownloadSharedWithMe uses it both as the display prefix
        /// and as the owner name it filters shared items by.
        /// </summary>
        private string _forceFolderName;

        /// <summary>
        /// Makes no request, so Name and the other fields stay unset until Refresh runs. An id
        /// starting with "sharedWithMe" makes Refresh list shared items instead of a folder's
        /// children.
        /// </summary>
        public CloudFolderGoogleDrive(string id, string name, CloudProviderGoogleDrive provider)
        {
            _Parent = null;
            CloudProvider = provider;
            Id = id;
            _forceFolderName = name;
        }

        /// <summary>
        /// Fetches the metadata at once, so construction throws the wrapped "Failed to download
        /// folder information" exception if the request or parsing fails.
        /// </summary>
        public CloudFolderGoogleDrive(string id, CloudProviderGoogleDrive provider)
        {
            _Parent = null;
            CloudProvider = provider;
            Id = id;
            Download();
        }
        /// <summary>
        /// Used for children found during listing; the parent must be a CloudFolderGoogleDrive,
        /// because the provider is taken from it through a cast.
        /// </summary>
        public CloudFolderGoogleDrive(Dictionary<string, object> properties, ICloudFolder parent)
        {
            _Parent = parent;
            CloudProvider = ((CloudFolderGoogleDrive)parent).CloudProvider;
            ProcessSubFile(properties);
        }

        /// <summary>
        /// Builds a folder from a dictionary that was already fetched; _Parent stays null until
        /// FullPath resolves it.
        /// </summary>
        public CloudFolderGoogleDrive(Dictionary<string, object> properties, CloudProviderGoogleDrive provider)
        {
            _Parent = null;
            CloudProvider = provider;
            ProcessSubFile(properties);
        }

        /// <summary>
        /// Builds a backslash-separated path by recursing up through parent objects. A missing
        /// parent object is created from Parent_Id on first use, so the first call can make one
        /// request per ancestor, and later calls reuse the cached parents.
        /// </summary>
        public override String FullPath
        {
            get
            {
                if (_Parent == null && this.Parent_Id != null)
                {
                    // This constructor downloads at once, so a failed request surfaces here as an
                    // exception from the getter.
                    _Parent = new CloudFolderGoogleDrive(Parent_Id, (CloudProviderGoogleDrive)CloudProvider);
                }
                if (_Parent != null)
                {
                    return _Parent.FullPath + "\\" + Name;                    
                }
                else if (string.IsNullOrEmpty(this.Parent_Id))
                {
                    // With no Parent_Id, the provider is asked for the parent. If it returns
                    // folder "Docs" for item "Report", the result is "Docs\Report" and the parent
                    // is cached; if it returns null, the result is just Name.
                    var parent = ((CloudProviderGoogleDrive)this.CloudProvider).GetParentId(Id);
                    if (parent != null)
                    {
                        Parent_Id = parent.Id;
                        _Parent = parent;
                        return parent.Name + "\\" + Name;
                    }
                }
                return Name;
            }
        }

        /// <summary>
        /// Copies name, id, first parent id, timestamps and optional size from a Drive file
        /// dictionary. The keys "name", "id", "createdTime" and "modifiedTime" must be present, or
        /// KeyNotFoundException is thrown. A null dictionary leaves the object unchanged.
        /// </summary>
        private void ProcessSubFile(Dictionary<string, Object> d)
        {
            if (d != null)
            {
                _folderOrFile = d;
                Name = (String)d["name"];
                this.Id = (String)d["id"];

                // get parent id
                if (d.ContainsKey("parents"))
                {
                    // JavaScriptSerializer turns JSON arrays into ArrayList and objects into
                    // Dictionary<string, object>, hence these casts. Each parent entry is read as
                    // a dictionary with an "id" key, and only the first one is kept.
                    System.Collections.ArrayList parents = (System.Collections.ArrayList)d["parents"];
                    if (parents.Count > 0)
                    {
                        var first = (Dictionary<string, object>)parents[0];
                        Parent_Id = (string)first["id"];
                    }
                }

                DateTime dt;
                // The TryParse result is ignored: an unparseable timestamp leaves dt at
                // DateTime.MinValue, and that value is stored. RoundtripKind keeps a trailing "Z"
                // as UTC kind.
                DateTime.TryParse((String)d["createdTime"], null, DateTimeStyles.RoundtripKind, out dt);
                this.CreatedTime = dt;

                DateTime.TryParse((String)d["modifiedTime"], null, DateTimeStyles.RoundtripKind, out dt);
                this.UpdatedTime = dt;

                if (d.ContainsKey("size"))
                {
                    // Parsed from ToString so that both string and numeric JSON values work; a
                    // non-numeric value throws FormatException.
                    this.Size = long.Parse(d["size"].ToString());
                }

                // Handle shared folder with hack (give it an alias)
                if (string.IsNullOrEmpty(Parent_Id))
                {
                    if (_forceFolderName != null)
                    {
                        this.Name = this.Name + " (" + _forceFolderName + ")";
                        return;
                    }

                    var folder = ((CloudProviderGoogleDrive)CloudProvider).GetSharedFolder(this.Id);
                    if (folder != null)
                    {
                        this.Name = folder.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Fetches this folder's metadata with a GET on files/{Id}, using the value from GetAppKey
        /// as the key parameter, and passes it to ProcessSubFile, overwriting the name, parent and
        /// times. Any failure is rethrown wrapped in one message, with the cause as the inner
        /// exception.
        /// </summary>
        private void Download()
        {
            WebClient webClient = new WebClient();
            string responseFromServer = "";
            try
            {
                var id = this.Id;

                // Get the response.
                webClient.Encoding = System.Text.Encoding.UTF8;
                responseFromServer = webClient.DownloadString(
                    "https://www.googleapis.com/drive/v3/files/" + id 
                    + "?key=" + ((CloudProviderGoogleDrive)this.CloudProvider).GetAppKey());
                // MaxJsonLength is raised to Int32.MaxValue so that large responses do not hit the
                // serializer's default length limit.
                JavaScriptSerializer jsserializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                Dictionary<string, Object> list = jsserializer.Deserialize<Dictionary<string, Object>>(responseFromServer);
                ProcessSubFile(list);
            }
            catch (Exception e)
            {
                throw new Exception("Failed to download folder information", e);
            }
        }

        /// <summary>
        /// Sorts one Drive entry by mimeType: the Drive folder type becomes a child
        /// CloudFolderGoogleDrive, and anything else becomes a CloudFileGoogleDrive. Entries that
        /// the trashed test matches are skipped. Null lists default to this object's own
        /// SubDirectories and Files, which must then be non-null, or Add throws.
        /// </summary>
        private void ProcessSubFilesAndDirectories(Dictionary<string, Object> folderOrFile, List<ICloudFolder> folders = null, List<ICloudFile> files = null)
        {
            if (folders == null) folders = this.SubDirectories;
            if (files == null) files = this.Files;

            if ((string)folderOrFile["mimeType"] == "application/vnd.google-apps.folder")
            {
                // folder
                if (!folderOrFile.Any(keyValue => (keyValue.Key == "trashed") && (bool)((Dictionary<string, Object>)keyValue.Value)["trashed"]))
                {
                    var cloudFolder = new CloudFolderGoogleDrive(folderOrFile, this);
                    folders.Add(cloudFolder);
                }
            }
            else
            {
                // file       
                if (!folderOrFile.Any(keyValue => (keyValue.Key == "trashed") && (bool)((Dictionary<string, Object>)keyValue.Value)["trashed"]))
                {
                    var cloudFile = new CloudFileGoogleDrive(folderOrFile, this);
                    files.Add(cloudFile);
                }
            }
        }

        /// <summary>
        /// Builds fresh lists from a whole listing and hands them to SetSubDirectories and SetFiles
        /// only after every entry has been processed. A cast failure partway through therefore
        /// leaves the previous lists in place.
        /// </summary>
        private void ProcessSubFilesAndDirectoriesCollection(ArrayList fileOrDirectoryList)
        {
            List<ICloudFolder> directories = new List<ICloudFolder>();
            List<ICloudFile> files = new List<ICloudFile>();

            Dictionary<string, Object> aDict;
            foreach (var item in fileOrDirectoryList)
            {
                aDict = (Dictionary<string, Object>)item;
                this.ProcessSubFilesAndDirectories(aDict, directories, files);
            }

            SetSubDirectories(directories);
            SetFiles(files);
        }

        /// <summary>
        /// Turns this object into a virtual "shared" folder. Its name becomes the alias plus "
        /// (shared)" and its lists are emptied. One query for all items shared with the user is
        /// then filtered to the items whose owner name from GetSharedOwnerName equals the alias,
        /// and those items are added straight into SubDirectories and Files. Only the first page of
        /// up to 258 items is read. Errors return false and keep any items added before the
        /// failure.
        /// </summary>
        private bool DownloadSharedWithMe()
        {
            Name = _forceFolderName + " (shared)";
            SubDirectories = new List<ICloudFolder>();
            Files = new List<ICloudFile>();

            WebClient webClient = new WebClient();
            string responseFromServer = "";
            try
            {
                // Unlike Refresh, this query includes team drive items, and the empty pageToken
                // asks for the first page.
                var uri = ""
                    + "https://www.googleapis.com/drive/v3/files"
                    + "?orderBy=folder"
                    + "&corpora=user"
                    + "&q=" + "(trashed=false and sharedWithMe = true)"
                    + "&includeTeamDriveItems=" + "true"
                    + "&supportsTeamDrives=" + "true"
                    + "&pageSize=" + "258"
                    + "&pageToken=" + ""
                    + "&key=" + ((CloudProviderGoogleDrive)this.CloudProvider).GetAppKey();

                // Get the response.
                webClient.Encoding = System.Text.Encoding.UTF8;
                responseFromServer = webClient.DownloadString(uri);

                JavaScriptSerializer jsserializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                Dictionary<string, Object> list = jsserializer.Deserialize<Dictionary<string, Object>>(responseFromServer);

                // Keep only the items that belong to this shared folder's owner.
                foreach (Dictionary<string, Object> item in list["files"] as ArrayList)
                {
                    string owner = CloudProviderGoogleDrive.GetSharedOwnerName(item);
                    if (owner == _forceFolderName)
                    {
                        this.ProcessSubFilesAndDirectories(item, null, null);
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Ids starting with "sharedWithMe" are virtual folders handled by DownloadSharedWithMe.
        /// For any other id, Refresh first downloads its own metadata so that name and parent match
        /// the server, then lists the children with the query "'Id' in parents", excluding trashed
        /// items, ordering folders first and fetching 258 per page.
        /// </summary>
        public override bool Refresh()
        {
            if (this.Id.StartsWith("sharedWithMe"))
            {
                return this.DownloadSharedWithMe();
            }

            String responseFromServer = "";
            try
            {
                Download(); // update parent

                var uri = ""
                    + "https://www.googleapis.com/drive/v3/files"
                    + "?orderBy=folder"
                    + "&corpora=user"
                    + "&q=" + "(trashed=false and '" + this.Id + "' in parents)"
                    + "&includeTeamDriveItems=" + "false"
                    + "&supportsTeamDrives=" + "false"
                    + "&pageSize=" + "258"
                    + "&key=" + ((CloudProviderGoogleDrive)this.CloudProvider).GetAppKey();

                // Get folder content                
                WebClient webClient = new WebClient();
                webClient.Encoding = System.Text.Encoding.UTF8;
                responseFromServer = webClient.DownloadString(uri);

                JavaScriptSerializer jsserializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                Dictionary<string, Object> list = jsserializer.Deserialize<Dictionary<string, Object>>(responseFromServer);

                // Handle empty folder case
                if (!list.ContainsKey("files"))
                {
                    // A response without "files" clears both lists.
                    SubDirectories = new List<ICloudFolder>();
                    Files = new List<ICloudFile>();
                }

                // Get list of files and folders.
                ArrayList files = (ArrayList)list["files"];

                // Check if response contains "nextPageToken" -> need to query again for next set of file.                
                try
                {
                    // Follows nextPageToken and appends each page's entries to the first page's
                    // list. For example, 600 children arrive as pages of 258, 258 and 84, and all
                    // 600 reach ProcessSubFilesAndDirectoriesCollection. A failure on a later page
                    // is swallowed, so the entries gathered so far are still applied.
                    while (list.ContainsKey("nextPageToken"))
                    {
                        string lastNextPageToken = list["nextPageToken"] as string;

                        // Each page request reuses the base query and adds only the pageToken.
                        var nextUri = uri + "&pageToken=" + lastNextPageToken;
                        responseFromServer = webClient.DownloadString(nextUri);
                        list = jsserializer.Deserialize<Dictionary<string, Object>>(responseFromServer);

                        ArrayList files2 = (ArrayList)list["files"];
                        files.AddRange(files2);
                    }
                }
                catch
                { }

                ProcessSubFilesAndDirectoriesCollection(files);
            }
            catch
            {
                // Any failure is logged with HIGH importance and reported as false; if it happened
                // before ProcessSubFilesAndDirectoriesCollection, the lists keep their earlier
                // contents.
                Log.Instance.DoLog(Log.LogImportance.HIGH, "Failed refresh folder " + (this.Name != null ? this.Name : ""));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Refused for parentless folders. Sends a PATCH whose JSON body holds the new name, then
        /// reloads the fields from the returned resource. The key comes from the parent's provider,
        /// and any failure returns false.
        /// </summary>
        public override bool Rename(String newName)
        {
            if(_Parent == null)
            {
                return false;
            }
            WebClient webClient = new WebClient();

            try
            {
                webClient.Encoding = System.Text.Encoding.UTF8;
                string Parameters = "{ \"name\": \"" + newName + "\" }";
                webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json; charset=UTF-8");

                // Get the response.
                string responseFromServer = webClient.UploadString(
                    "https://www.googleapis.com/drive/v3/files/" + Id
                    + "?key=" + ((CloudProviderGoogleDrive)_Parent.CloudProvider).GetAppKey(),
                    "PATCH",
                    Parameters);

                JavaScriptSerializer jsserializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };

                Dictionary<string, Object> list = jsserializer.Deserialize<Dictionary<string, Object>>(responseFromServer);
                ProcessSubFile(list);
                return true;
            }
            catch
            {
                return false;
            }
        }
        
        /// <summary>
        /// Refused for parentless folders, and when the destination is the same object as the
        /// Parent property. PATCHes the parents field and reloads the fields from the response. It
        /// then moves this object from the old parent's loaded SubDirectories into the
        /// destination's loaded SubDirectories, so the tree matches without a Refresh.
        /// </summary>
        public override bool Move(ICloudFolder destinationFolder)
        {
            if(_Parent == null)
            {
                return false;
            }

            if(destinationFolder == this.Parent)
            {
                return false;
            }

            WebClient webClient = new WebClient();

            try
            {                
                var Parameters = "{ \"parents\": [{ \"kind\": \"drive#fileLink\" , \"id\": \"" + destinationFolder.Id + "\"} ] }";
                webClient.Encoding = System.Text.Encoding.UTF8;
                webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json; charset=UTF-8");

                // Get the response.
                string responseFromServer = webClient.UploadString(
                    "https://www.googleapis.com/drive/v3/files/" + Id
                    + "?key=" + ((CloudProviderGoogleDrive)this.CloudProvider).GetAppKey(),
                    "PATCH",
                    Parameters);
                
                // Update "local memory" move folder
                JavaScriptSerializer jsserializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                Dictionary<string, Object> list = jsserializer.Deserialize<Dictionary<string, Object>>(responseFromServer);
                ProcessSubFile(list);

                // remove from old parent
                if(this._Parent != null && this._Parent.SubDirectories != null)
                {
                    this._Parent.SubDirectories.Remove(this);
                }
                this._Parent = destinationFolder;                
                if (destinationFolder.SubDirectories != null)
                {
                    destinationFolder.SubDirectories.Add((ICloudFolder)this);
                }
                
                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// A non-null GetSubfolderByName result counts as success, with no request sent. Otherwise
        /// Rename POSTs a folder resource with this Id as its parent and adds the returned folder
        /// to SubDirectories through ProcessSubFilesAndDirectories. SubDirectories must be non-null
        /// for that add, or false is returned.
        /// </summary>
        public override bool CreateSubfolder(String name)
        {
            if (this.GetSubfolderByName(name) != null) // if directory already existed
            {
                return true; 
            }

            WebClient webClient = new WebClient();

            try
            {
                webClient.Encoding = System.Text.Encoding.UTF8;
                var Parameters = "{ \"name\": \"" + name + "\" , \"mimeType\": \"application/vnd.google-apps.folder\",  \"parents\": [\"" +  this.Id + "\"] }";
                webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json; charset=UTF-8");

                // Get the response.
                string responseFromServer = webClient.UploadString(
                    "https://www.googleapis.com/drive/v3/files?key=" + ((CloudProviderGoogleDrive)this.CloudProvider).GetAppKey(),
                    "POST",
                    Parameters);

                JavaScriptSerializer jsserializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                Dictionary<string, Object> list = jsserializer.Deserialize<Dictionary<string, Object>>(responseFromServer);

                ProcessSubFilesAndDirectories(list);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Refused for parentless folders. Sends DELETE through UploadString with an empty body; on
        /// success, this object is removed from the parent's loaded SubDirectories.
        /// </summary>
        public override bool Delete()
        {
            if(_Parent == null)
            {
                return false;
            }

            WebClient webClient = new WebClient();
            try
            {
                webClient.UploadString(
                    "https://www.googleapis.com/drive/v3/files/" + Id
                    + "?key=" + ((CloudProviderGoogleDrive)this.CloudProvider).GetAppKey(),
                    "DELETE",
                    "");

                // Remove folder item from parent's subdirectory list
                if (this._Parent != null && this._Parent.SubDirectories != null)
                {
                    this._Parent.SubDirectories.Remove(this);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True when GetSubFolder finds an exact name match, which can trigger a Refresh.
        /// </summary>
        internal bool HasSubFolder(string name)
        {
            ICloudFolder found = this.GetSubFolder(name);
            return found != null;
        }

        /// <summary>
        /// Loads the children through Refresh when SubDirectories is null, then returns the first
        /// exact, case-sensitive name match, or null. If Refresh fails and leaves SubDirectories
        /// null, the foreach throws.
        /// </summary>
        internal ICloudFolder GetSubFolder(string name)
        {
            if (this.SubDirectories == null)
            {
                this.Refresh();
            }
            foreach (ICloudFolder item in this.SubDirectories)
            {
                if (item.Name == name)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Recursive copy. It loads contents if needed, makes sure the destination has a subfolder
        /// with this name (reusing one that exists), copies each file into it, then recurses into
        /// each subfolder. The destination must be a CloudFolderGoogleDrive, and file copy results
        /// are ignored.
        /// </summary>
        public override bool Copy(ICloudFolder destinationFolder)
        {
            try
            {
                if (this._Parent == null)
                {
                    return false;
                }

                if (destinationFolder == this.Parent)
                {
                    return false;
                }

                if (this.Files == null || this.SubDirectories == null)
                {
                    this.Refresh();
                }

                if (!((CloudFolderGoogleDrive)destinationFolder).HasSubFolder(this.Name))
                {
                    destinationFolder.CreateSubfolder(this.Name);
                }

                // Found again by name, because CreateSubfolder adds the new folder to the
                // destination's SubDirectories.
                ICloudFolder localParent = ((CloudFolderGoogleDrive)destinationFolder).GetSubFolder(this.Name);
                foreach (ICloudFile file in this.Files)
                {
                    file.Copy(localParent);
                }

                bool result = true;
                foreach (CloudFolderGoogleDrive item in this.SubDirectories)
                {
                    // The && short-circuits: with subfolders A, B and C, if A fails then B and C
                    // are never copied and false is returned.
                    result = result && item.Copy(localParent);
                }

                return result;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Makes sure Files is loaded before creating the uploader. The uploader receives this
        /// folder, the stream and the file metadata, and the hash defaults to empty.
        /// </summary>
        public override IUploader CreateUploader(Stream stream, string filename, long size, DateTime creationTime, DateTime updateTime, string hash = "")
        {
            if (this.Files == null)
            {
                this.Refresh();
            }

            var item = new CloudFileGoogleDriveUploader(this, stream, filename, size, creationTime, updateTime, hash);
            return item;
        }

        public override void OpenInWebBrowser()
        {
            // A dictionary without "url" throws KeyNotFoundException here, outside the try; errors
            // from Process.Start are ignored.
            string url = this._folderOrFile["url"] as string; // folder
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the folder's permissions. If an "anyoneWithLink" permission of type "anyone"
        /// exists, it returns the stored webViewLink, or else url. Otherwise it POSTs such a reader
        /// permission and returns the same link once the response confirms it. The key comes from
        /// _Parent's provider, so a parentless folder ends in the catch and returns "".
        /// </summary>
        public override string GetShareLink()
        {
            WebClient webClient = new WebClient();
            {
                try
                {
                    webClient.Encoding = System.Text.Encoding.UTF8;
                    webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json; charset=UTF-8");

                    var responseFromServer = webClient.DownloadString(
                        "https://www.googleapis.com/drive/v3/files/" + this.Id
                        + "/permissions" 
                        + "?sendNotificationEmails=false" 
                        + "&supportsTeamDrives=true"
                        + "&key=" + ((CloudProviderGoogleDrive)_Parent.CloudProvider).GetAppKey());

                    var jsserializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                    Dictionary<string, Object> list = jsserializer.Deserialize<Dictionary<string, Object>>(responseFromServer);

                    // Look for an existing public link permission
                    ArrayList permissions = (ArrayList)list["files"];
                    Dictionary<string, Object> permission;
                    foreach (object item in permissions)
                    {
                        permission = (Dictionary<string, Object>)item;
                        if (permission.ContainsKey("id") && (string)permission["id"] == "anyoneWithLink"
                            && permission.ContainsKey("type") && (string)permission["type"] == "anyone")
                        {
                            if (_folderOrFile.ContainsKey("webViewLink"))
                            {
                                return (string)_folderOrFile["webViewLink"];
                            }
                            if (_folderOrFile.ContainsKey("url"))
                            {
                                return (string)_folderOrFile["url"];
                            }
                        }
                    }

                    // The Content-Type header is set again before the POST that creates the public
                    // reader permission.
                    string body = "{ \"role\": \"reader\",\"type\": \"anyone\", \"id\": \"anyoneWithLink\"}";
                    webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json; charset=UTF-8");
                    var uploadResponse = webClient.UploadString(
                        "https://www.googleapis.com/drive/v3/files/" + this.Id + "/permissions" 
                        + "?sendNotificationEmails=false" 
                        + "&supportsTeamDrives=true"
                        + "&key=" + ((CloudProviderGoogleDrive)_Parent.CloudProvider).GetAppKey(), 
                    "POST",
                    body);


                    var dict = jsserializer.Deserialize<Dictionary<string, Object>>(uploadResponse);
                    if (dict.ContainsKey("id") && (string)dict["id"] == "anyoneWithLink"
                        && dict.ContainsKey("type") && (string)dict["type"] == "anyone")
                    {
                        if (_folderOrFile.ContainsKey("webViewLink"))
                        {
                            return (string)_folderOrFile["webViewLink"];
                        }
                        if (_folderOrFile.ContainsKey("url"))
                        {
                            return (string)_folderOrFile["url"];
                        }
                    }
                }
                catch
                {
                    return "";
                }
            }

            // Reached when no permission matched or neither link field is stored.
            return "";
        }
    }
}
