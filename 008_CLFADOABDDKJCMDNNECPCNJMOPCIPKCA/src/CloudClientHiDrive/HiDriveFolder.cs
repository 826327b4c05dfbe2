/*
 * Represents one folder of the storage service and keeps it in step with the server's dir API.
 * LoadProperties copies name, id, parent id, times and size from a JSON object into the base
 * fields. Refresh fetches the folder and its members page by page, and AddItem turns each member
 * into a HiDriveFolder or HiDriveFile with this folder as parent. Rename, Move, Copy, Delete and
 * CreateSubfolder each send one form-encoded request with a bearer token from the provider, then
 * patch the in-memory tree: parent lists and the Parent_Id of descendants. GetShareLink reuses a
 * long-lived share or creates a new one.
 */
using System;
using System.Collections.Generic;
using CloudClient.Export;
using CloudClient.Model;


namespace CloudClientHiDrive
{

    /// <summary>
    /// Folder node for the storage service. _Parent holds the parent folder and stays null for
    /// a root or for a node built from an id alone; parent-dependent operations refuse to run while
    /// it is null.
    /// </summary>
    class HiDriveFolder : ICloudFolder
    {
        /// <summary>
        /// Set only by the root constructor; LoadProperties reads it when the folder has no parent
        /// id.
        /// </summary>
        private string rootSuffix;
        /// <summary>
        /// The last JSON object given to LoadProperties.
        /// </summary>
        private Dictionary<string, object> properties;

        /// <summary>
        /// Root constructor: rootSuffix is kept and appended in brackets to the display name
        /// once LoadProperties sees no parent id.
        /// </summary>
        public HiDriveFolder(string id, string rootSuffix, CloudProviderHiDrive provider)
        {
            this._Parent = null;
            CloudProvider = provider;

            base.Id = id;
            this.rootSuffix = rootSuffix;
        }

        /// <summary>
        /// Builds a folder from its id and loads it at once through Refresh, so constructing it
        /// issues network requests and fills both properties and children.
        /// </summary>
        public HiDriveFolder(string id, CloudProviderHiDrive provider)
        {
            this._Parent = null;
            CloudProvider = provider;

            base.Id = id;
            Refresh();
        }

        /// <summary>
        /// Child constructor: the second argument must be a HiDriveFolder, because the cast here throws
        /// for any other ICloudFolder.
        /// </summary>
        public HiDriveFolder(Dictionary<string, object> properties, ICloudFolder parent)
        {
            this._Parent = parent;
            CloudProvider = ((HiDriveFolder)parent).CloudProvider;

            LoadProperties(properties);
        }

        /// <summary>
        /// Folder built from a server reply without a parent object; FullPath can still create the
        /// parent later from Parent_Id.
        /// </summary>
        public HiDriveFolder(Dictionary<string, object> properties, CloudProviderHiDrive provider)
        {
            this._Parent = null;
            CloudProvider = provider;

            LoadProperties(properties);
        }

        /// <summary>
        /// Joins ancestor names with "/". Each missing parent is created from Parent_Id through the
        /// id constructor, which refreshes that folder, and is cached in _Parent for later calls. A
        /// root named Home with child docs gives Home/docs.
        /// </summary>
        override public string FullPath
        {
            get
            {
                if (this._Parent == null && Parent_Id != null)
                    this._Parent = new HiDriveFolder(Parent_Id, (CloudProviderHiDrive)base.CloudProvider);

                if (_Parent == null)
                    return this.Name;

                return this._Parent.FullPath + "/" + Name;
            }
        }


        /// <summary>
        /// name and id must be present or the lookup throws; the other keys are optional. The name
        /// arrives URL-encoded and is decoded here.
        /// </summary>
        void LoadProperties(Dictionary<string, object> json)
        {
            properties = json;

            base.Name = System.Web.HttpUtility.UrlDecode((string)json["name"]);


			base.Id = (string)json["id"];
            if (json.ContainsKey("parent_id") && json["parent_id"] != null)
                Parent_Id = (string)json["parent_id"];
            else
                Parent_Id = null;

            // ctime and mtime are Unix seconds, converted to local time by FromUnixTime.
            if (json.ContainsKey("ctime"))
                CreatedTime = CloudProviderHiDrive.FromUnixTime(long.Parse(json["ctime"].ToString()));

            if (json.ContainsKey("mtime"))
                UpdatedTime = CloudProviderHiDrive.FromUnixTime(long.Parse(json["mtime"].ToString()));

            if (json.ContainsKey("size"))
                base.Size = long.Parse(json["size"].ToString());

            // A missing or empty parent id marks a root. With a suffix, name users and suffix x
            // become users[x]; without one, the provider's root folder with the same id supplies
            // the name, if it exists.
            if (base.Parent_Id == null || base.Parent_Id.Length == 0)
            {
                if (this.rootSuffix != null)
                    this.Name = this.Name + "[" + rootSuffix + "]";
                else
                {
                    ICloudFolder root = ((CloudProviderHiDrive)CloudProvider).GetRootFolder(base.Id);
                    if (root != null)
                        this.Name = root.Name;

                }

            }
        }

        /// <summary>
        /// Adds one listing entry to the given lists, or to this folder's own lists when null is
        /// passed. Entries whose type is neither dir nor file are skipped. Only the folder list is
        /// locked.
        /// </summary>
        void AddItem(Dictionary<string, object> entry, List<ICloudFolder> folders = null, List<ICloudFile> files = null)
        {
            if (folders == null)
                folders = base.SubDirectories;

            if (files == null)
                files = base.Files;

            if (((string)entry["type"]) == "dir")
            {
                HiDriveFolder d = new HiDriveFolder(entry, this);
                lock (folders)
                    folders.Add(d);
            }
            else if (((string)entry["type"]) == "file")
            {
                HiDriveFile d = new HiDriveFile(entry, this);
                files.Add(d);
            }
        }

        /// <summary>
        /// Parses a listing whose children sit under entries. When entries is present, the new
        /// lists go through SetSubDirectories and SetFiles; otherwise empty lists are assigned
        /// directly.
        /// </summary>
        void ParseListing(string response)
        {
            System.Web.Script.Serialization.JavaScriptSerializer jss = new System.Web.Script.Serialization.JavaScriptSerializer();
            jss.MaxJsonLength = Int32.MaxValue;
            Dictionary<string, object> jsonResult = jss.Deserialize<Dictionary<string, object>>(response);

            List<ICloudFolder> listDirs = new List<ICloudFolder>();
            List<ICloudFile> listFiles = new List<ICloudFile>();

            if (jsonResult.ContainsKey("entries"))
            {
                foreach (Dictionary<string, object> dirEntryObject in (System.Collections.ArrayList)jsonResult["entries"])
                    AddItem(dirEntryObject, listDirs, listFiles);

                base.SetSubDirectories(listDirs);
                base.SetFiles(listFiles);
            }
            else
            {
                SubDirectories = listDirs;
                base.Files = listFiles;
            }
        }



        /// <summary>
        /// Lists this folder by id, or the root path when Id is empty. It asks for the folder's own
        /// fields and the same fields for each member.
        /// </summary>
        public override bool Refresh()
        {
            bool firstPage = true;
            int limit_offset = 0;
            // The limit parameter is offset,count, so the first request sends 0,4000.
            int limit_step = 4000;
            string responseFromServer = "";
            try
            {

                string queryProp1 = "&members=dir,file&fields=ctime,mtime,name,parent_id,size,id,members,members.ctime,members.mtime,members.id,members.name,members.parent_id,members.size,members.type";

                string query = "";
                if (Id.Length != 0)
                    query = "?pid=" + Id + queryProp1;
                else
                    query = "?path=/" + queryProp1;


                List<ICloudFolder> newFolders = new List<ICloudFolder>();
                List<ICloudFile> newFiles = new List<ICloudFile>();


                System.Web.Script.Serialization.JavaScriptSerializer jss = new System.Web.Script.Serialization.JavaScriptSerializer();
                jss.MaxJsonLength = Int32.MaxValue;

                int itemNo = 0;
                do
                {
                    using (System.Net.WebClient wc = new System.Net.WebClient())
                    {
                        string limitQuery = query + "&limit=" + limit_offset + "," + limit_step;

                        wc.Headers.Add("Authorization", "Bearer " + ((CloudProviderHiDrive)CloudProvider).GetAccessToken());
                        wc.Encoding = System.Text.Encoding.UTF8;

                        responseFromServer = wc.DownloadString("https://api.hidrive.strato.com/2.1/dir" + limitQuery);


                        Dictionary<string, object> jsonResult = jss.Deserialize<Dictionary<string, object>>(responseFromServer);

                        // The folder's own properties come with every page but are loaded only
                        // from the first.
                        if (firstPage)
                        {
                            firstPage = false;
                            LoadProperties(jsonResult);


                        }

                        // A page without members ends the listing early; children collected from
                        // earlier pages are kept and assigned through the property setters.
                        if (!(jsonResult.ContainsKey("members")))
                        {
                            SubDirectories = newFolders;
                            Files = newFiles;
                            return true;
                        }

                        System.Collections.ArrayList dirEntryObjects = (System.Collections.ArrayList)jsonResult["members"];

                        // The offset advances by the number of items received, and a full page of
                        // limit_step items asks for another. For example, 9000 children take pages
                        // at offsets 0, 4000 and 8000; the last returns 1000 and ends the loop.
                        itemNo = 0;
                        foreach (Dictionary<string, object> dirEntryObject in dirEntryObjects)
                        {
                            AddItem(dirEntryObject, newFolders, newFiles);
                            itemNo++;
                        }
                        limit_offset += itemNo;
                    }
                } while (itemNo >= limit_step);



                base.SetSubDirectories(newFolders);
                base.SetFiles(newFiles);

            }
            catch (Exception e)
            {
                // The error is logged and returned as an error result; children gathered before
                // the failure are not applied.
                Log.Instance.DoLog(Log.LogImportance.Error, "Error refreshing HiDrive folder " + Name + ". Error: " + e.Message);
                return new CloudResultError(e.Message);
            }

            return true;
        }

        /// <summary>
        /// Copies the parent's id into Parent_Id and repeats this down the whole subtree, so
        /// descendants match after an id change. Parent must be set, and every child must be a
        /// HiDriveFile or HiDriveFolder or the cast throws.
        /// </summary>
        internal void UpdateParentId()
        {
            Parent_Id = Parent.Id;

            if (this.Files != null)
                foreach (HiDriveFile information in this.Files)
                    information.UpdateParentId();

            if (this.SubDirectories != null)
                foreach (HiDriveFolder directory in this.SubDirectories)
                    directory.UpdateParentId();
        }

        /// <summary>
        /// A folder without a parent is refused. The new name is URL-encoded for the form body, and
        /// the reply is reloaded as this folder's properties.
        /// </summary>
        public override CloudResult Rename(string newName)
        {
            if (this._Parent == null)
                return false;

            using (System.Net.WebClient wc = new System.Net.WebClient())
            {
                wc.Headers[System.Net.HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                wc.Encoding = System.Text.Encoding.UTF8;

                try
                {
                    newName = System.Web.HttpUtility.UrlEncode(newName);
                    string url = "pid=" + Id + "&name=" + newName;

                    wc.Headers.Add("Authorization", "Bearer " + ((CloudProviderHiDrive)CloudProvider).GetAccessToken());

                    String jsonString = wc.UploadString("https://api.hidrive.strato.com/2.1/dir/rename", "POST", url);

                    System.Web.Script.Serialization.JavaScriptSerializer jss = new System.Web.Script.Serialization.JavaScriptSerializer();
                    jss.MaxJsonLength = Int32.MaxValue;
                    Dictionary<string, object> jsonResult = jss.Deserialize<Dictionary<string, object>>(jsonString);
                    string oldId = Id;
                    LoadProperties(jsonResult);


                    // When the reply carries a new id, the Parent_Id values of the subtree are
                    // rewritten to match it.
                    if (Id != oldId)
                        UpdateParentId();

                    return true;
                }
                catch (Exception e)
                {
                    return new CloudResultError(e.Message);
                }
            }

        }

        /// <summary>
        /// Moves this folder under destination. Refused for the root, and when destination is already the
        /// parent. on_exist=autoname lets the server pick a new name on a clash instead of failing.
        /// </summary>
        public override CloudResult Move(ICloudFolder destination)
        {
            if (_Parent != null)
            {
                if (destination == Parent)
                    return false;

                using (System.Net.WebClient wc = new System.Net.WebClient())
                {
                    wc.Headers[System.Net.HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    wc.Encoding = System.Text.Encoding.UTF8;

                    try
                    {
                        // dst carries the folder's current name, URL-encoded, so the name is kept
                        // unless the server autonames it.
                        string url = "on_exist=autoname&src_id=" + Id + "&dst=" + System.Web.HttpUtility.UrlEncode(Name) + "&dst_id=" + destination.Id;

                        wc.Headers.Add("Authorization", "Bearer " + ((CloudProviderHiDrive)CloudProvider).GetAccessToken());

                        String jsonString = wc.UploadString("https://api.hidrive.strato.com/2.1/dir/move", "POST", url);


                        System.Web.Script.Serialization.JavaScriptSerializer jss = new System.Web.Script.Serialization.JavaScriptSerializer();
                        jss.MaxJsonLength = Int32.MaxValue;
                        Dictionary<string, object> jsonResult = jss.Deserialize<Dictionary<string, object>>(jsonString);
                        // Properties reload from the reply first. Then the folder leaves the old
                        // parent's list and joins destination's when that list is loaded, and the
                        // subtree's parent ids are rewritten.
                        LoadProperties(jsonResult);


                        if (_Parent != null && _Parent.SubDirectories != null)
                            _Parent.SubDirectories.Remove(this);

                        _Parent = destination;
                        if (destination.SubDirectories != null)
                            destination.SubDirectories.Add(this);

                        UpdateParentId();
                        return true;
                    }
                    catch (Exception e)
                    {
                        return new CloudResultError(e.Message);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Creates the subfolder name under this folder. If a child with that name already exists,
        /// success is reported with no request.
        /// </summary>
        public override CloudResult CreateSubfolder(string name)
        {

            if (GetSubfolderByName(name) != null)
                return true;
            using (System.Net.WebClient wc = new System.Net.WebClient())
            {
                wc.Headers[System.Net.HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                wc.Encoding = System.Text.Encoding.UTF8;

                try
                {
                    // The body sends pid with the encoded name in path.
                    name = System.Web.HttpUtility.UrlEncode(name);
                    string url = "pid=" + Id + "&path=" + name;

                    wc.Headers.Add("Authorization", "Bearer " + ((CloudProviderHiDrive)CloudProvider).GetAccessToken());

                    String jsonString = wc.UploadString("https://api.hidrive.strato.com/2.1/dir", "POST", url);

                    System.Web.Script.Serialization.JavaScriptSerializer jss = new System.Web.Script.Serialization.JavaScriptSerializer();
                    jss.MaxJsonLength = Int32.MaxValue;
                    Dictionary<string, object> jsonResult = jss.Deserialize<Dictionary<string, object>>(jsonString);

                    // AddItem with null lists appends the new folder from the reply to this
                    // folder's own SubDirectories. Any failure returns false rather than an error
                    // result.
                    AddItem(jsonResult, null, null);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

        }

        /// <summary>
        /// Refused for a folder without a parent. recursive=true is sent so the folder is deleted
        /// with its contents, using a form body with the DELETE method. On success the folder is
        /// removed from its parent's loaded list.
        /// </summary>
        public override CloudResult Delete()
        {
            if (this._Parent == null)
                return false;

            using (System.Net.WebClient wc = new System.Net.WebClient())
            {
                try
                {
                    string url = "pid=" + Id + "&recursive=true";

                    wc.Headers.Add("Authorization", "Bearer " + ((CloudProviderHiDrive)CloudProvider).GetAccessToken());
                    wc.Headers[System.Net.HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    wc.Encoding = System.Text.Encoding.UTF8;

                    wc.UploadString("https://api.hidrive.strato.com/2.1/dir", "DELETE", url);

                    if (_Parent != null && _Parent.SubDirectories != null)
                        _Parent.SubDirectories.Remove(this);

                    return true;
                }
                catch (Exception e)
                {
                    return new CloudResultError(e.Message);
                }
            }
        }

        /// <summary>
        /// Loads this folder's children first when either list is missing; a failed Refresh makes
        /// the copy return false.
        /// </summary>
        public override CloudResult Copy(ICloudFolder destination)
        {
            try
            {

                if (Files == null || SubDirectories == null)
                    if (Refresh() == false)
                        return false;

                using (System.Net.WebClient wc = new System.Net.WebClient())
                {
                    wc.Headers[System.Net.HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    wc.Encoding = System.Text.Encoding.UTF8;

                    // Same form as Move, sent to the copy endpoint; the copy keeps this folder's
                    // name unless the server renames it on a clash.
                    string url = "on_exist=autoname&src_id=" + Id + "&dst=" + System.Web.HttpUtility.UrlEncode(Name) + "&dst_id=" + destination.Id;

                    wc.Headers.Add("Authorization", "Bearer " + ((CloudProviderHiDrive)CloudProvider).GetAccessToken());

                    String jsonString = wc.UploadString("https://api.hidrive.strato.com/2.1/dir/copy", "POST", url);



                    System.Web.Script.Serialization.JavaScriptSerializer jss = new System.Web.Script.Serialization.JavaScriptSerializer();
                    jss.MaxJsonLength = Int32.MaxValue;
                    Dictionary<string, object> jsonResult = jss.Deserialize<Dictionary<string, object>>(jsonString);
                    // The server's reply describes the new copy, which is added under destination
                    // when destination's child list is loaded.
                    HiDriveFolder copy = new HiDriveFolder(jsonResult, destination);
                    if (destination.SubDirectories != null)
                        destination.SubDirectories.Add(copy);
                    return true;

                }
            }
            catch (Exception e)
            {
                return new CloudResultError(e.Message);
            }

        }

        /// <summary>
        /// The children are loaded first so the upload target is known. Files of any size take the
        /// one uploader the part holds (the copy's chunked uploader for 1572864000 bytes and more
        /// is not in the part).
        /// </summary>
        public override IUploader CreateUploader(System.IO.Stream stream, string name, long size, DateTime created, DateTime modified, string extra = "")
        {
            // Refresh runs only when Files was never loaded; if it fails, null is returned instead
            // of an uploader.
            if (Files == null && Refresh() == false)
                return null;

            return new HiDriveUploader(this, stream, name, size, created, modified);
        }

        public override void OpenInWebBrowser()
        {
        }

        /// <summary>
        /// Looks for an existing share of this folder. One with status valid, share_type sharedir
        /// and a ttl above 259200 seconds (three days) is reused, and its uri is read from the
        /// share endpoint. Failing that, a new share is created with pid and its uri returned. Any
        /// exception, including a missing uri key in the creation reply, gives an empty string.
        /// </summary>
        public override string GetShareLink()
        {
            using (System.Net.WebClient wc = new System.Net.WebClient())
            {
                Dictionary<string, object> jsonResult;

                System.Web.Script.Serialization.JavaScriptSerializer jss = new System.Web.Script.Serialization.JavaScriptSerializer();
                jss.MaxJsonLength = Int32.MaxValue;

                try
                {
                    string query = "?pid=" + Id + "&fields=rshare";

                    wc.Headers.Add("Authorization", "Bearer " + ((CloudProviderHiDrive)CloudProvider).GetAccessToken());

                    wc.Encoding = System.Text.Encoding.UTF8;

                    string strLink = "https://api.hidrive.strato.com/2.1/dir" + query;
                    string jsonString = wc.DownloadString(strLink);

                    jsonResult = jss.Deserialize<Dictionary<string, object>>(jsonString);

                    // The loop enumerates the rshare list read before it, so reassigning
                    // jsonResult inside does not change the iteration. A matching share whose
                    // reply lacks uri moves on to the next candidate.
                    if (jsonResult.ContainsKey("rshare"))
                        foreach (Dictionary<string, object> dirEntryObject in (System.Collections.ArrayList)jsonResult["rshare"])
                            if (dirEntryObject.ContainsKey("status") && (string)dirEntryObject["status"] == "valid"
                                && dirEntryObject.ContainsKey("share_type") && (string)dirEntryObject["share_type"] == "sharedir"
                                && dirEntryObject.ContainsKey("ttl") && (int)dirEntryObject["ttl"] > 60 * 60 * 24 * 3)
                            {
                                using (System.Net.WebClient webclient = new System.Net.WebClient())
                                {
                                    string shareId = (string)dirEntryObject["id"];
                                    webclient.Headers.Add("Authorization", "Bearer " + ((CloudProviderHiDrive)CloudProvider).GetAccessToken());
                                    jsonString = webclient.DownloadString("https://api.hidrive.strato.com/2.1/share?id=" + shareId);
                                    jsonResult = jss.Deserialize<Dictionary<string, object>>(jsonString);

                                    if (jsonResult.ContainsKey("uri"))
                                        return jsonResult["uri"] as string;
                                }
                            }

                    // Reached when no share qualified or none of them returned a uri.
                    using (System.Net.WebClient webclient = new System.Net.WebClient())
                    {
                        webclient.Headers.Add("Authorization", "Bearer " + ((CloudProviderHiDrive)CloudProvider).GetAccessToken());
                        webclient.Encoding = System.Text.Encoding.UTF8;
                        webclient.Headers[System.Net.HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

                        string sPostData = "pid=" + Id;
                        jsonString = webclient.UploadString("https://api.hidrive.strato.com/2.1/share", sPostData);
                        jsonResult = jss.Deserialize<Dictionary<string, object>>(jsonString);
                        return jsonResult["uri"] as string;
                    }
                }
                catch
                {
                    return "";
                }
            }

        }
    }
}
