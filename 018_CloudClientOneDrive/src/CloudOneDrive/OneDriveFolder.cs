/*
 * Represents one remote cloud folder as an ICloudFolder, talking to the service's REST API with
 * the access token that the provider supplies. Metadata and listings arrive as JSON, are turned
 * into dictionaries by JavaScriptSerializer and are copied into the inherited properties by
 * UpdateFromCloudDictionary. Refresh downloads the folder's own metadata first and then its child
 * listing, and AddToLists sorts each child into a subfolder or a file. Rename, Move,
 * CreateSubfolder and Delete send PUT, POST or DELETE requests, then update this object and the
 * parent's loaded lists. FullPath resolves missing ancestors lazily, one metadata download per
 * ancestor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using CloudClient;
using CloudClient.Model;
using System.Net;
using System.Web.Script.Serialization;
using System.Security.Cryptography;
using CloudClient.OneDrive;
namespace CloudOneDrive
{
    /// <summary>
    /// A folder gets its state in one of two ways: from a property dictionary passed in by a parent
    /// listing, or by downloading metadata for its id.
    /// </summary>
    class OneDriveFolder : ICloudFolder
    {
        /// <summary>
        /// Set only by the first constructor. When the folder has no parent id,
        /// UpdateFromCloudDictionary appends it to Name in a "({...})" suffix.
        /// </summary>
        private string parentFullPath;
        /// <summary>
        /// The last raw property dictionary that was applied. OpenInWebBrowser reads its "url"
        /// entry, and it stays null until a dictionary has been applied.
        /// </summary>
        private Dictionary<string, object> folderItem;
        /// <summary>
        /// Makes no request, so Name, Parent_Id and the rest stay unset until Refresh loads them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public OneDriveFolder(string id, string _parentFullPath, CloudClient.OneDrive.CloudProviderOneDrive cp)
        {
            _Parent = null;
            CloudProvider = cp;
            Id = id;
            this.parentFullPath = _parentFullPath;
        }

        /// <summary>
        /// Downloads the metadata straight away, so any network or parse exception comes out of
        /// this constructor. FullPath uses it to load a missing parent.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public OneDriveFolder(string id, CloudClient.OneDrive.CloudProviderOneDrive cp)
        {
            _Parent = null;
            CloudProvider = cp;
            Id = id;
            UpdateFromCloud();
        }

        /// <summary>
        /// Built from an entry in a parent's listing. The parent object is kept, and the provider
        /// is taken from it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public OneDriveFolder(Dictionary<string, object> properties, ICloudFolder d)
        {
            _Parent = d;
            CloudProvider = d.CloudProvider;
            UpdateFromCloudDictionary(properties);
        }

        /// <summary>
        /// There is no parent object here, so FullPath will later load one by Parent_Id if there is
        /// one.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public OneDriveFolder(Dictionary<string, object> properties, CloudClient.OneDrive.CloudProviderOneDrive d)
        {
            _Parent = null;
            CloudProvider = d;
            UpdateFromCloudDictionary(properties);
        }

        /// <summary>
        /// Walks up the parent chain and caches each loaded parent in _Parent. For Root &gt; A &gt;
        /// B the result is "Root/A/B". A folder with no parent id returns just its Name. The first
        /// call on a deep folder can cost one download per ancestor that was not already loaded.
        /// </summary>
        public override string FullPath
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get
            {
                if (_Parent == null && !String.IsNullOrEmpty(Parent_Id))
                {
                    _Parent = new OneDriveFolder(Parent_Id, (CloudProviderOneDrive)CloudProvider);
                }
                if (_Parent != null)
                    return _Parent.FullPath + "/" + Name;
                else
                    return Name;
            }
        }

        /// <summary>
        /// The keys name, id, parent_id, created_at and updated_at are read by direct indexing, so
        /// a missing key throws KeyNotFoundException. "size" is optional.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] private void UpdateFromCloudDictionary(Dictionary<string, object> d)
        {
            folderItem = d;
            Name = (string)d["name"];
            Id = (string)d["id"];
            Parent_Id = (string)d["parent_id"];
            DateTime tmp;
            // If the date can't be parsed, TryParse leaves tmp as DateTime.MinValue, and that
            // value is stored. RoundtripKind keeps the UTC or offset kind from the ISO text.
            DateTime.TryParse((string)d["created_at"], null, System.Globalization.DateTimeStyles.RoundtripKind, out tmp);
            CreatedTime = tmp;
            DateTime.TryParse((string)d["updated_at"], null, System.Globalization.DateTimeStyles.RoundtripKind, out tmp);
            UpdatedTime = tmp;
            if (d.ContainsKey("size"))
            {
                // ToString lets the size arrive as either a JSON number or a string. A value that
                // isn't numeric makes Int64.Parse throw.
                Size = Int64.Parse(d["size"].ToString());
            }

            // Handles a folder with no parent id. Name was just reset from "name" above, so
            // applying the dictionary again doesn't stack the suffix: for example "Docs" with
            // parentFullPath "A/B" gives "Docs ({A/B})" every time.
            if (Parent_Id == null || Parent_Id.Length == 0)
            {
                if (parentFullPath != null)
                {
                    Name += " ({" + parentFullPath + "})";
                }
                else
                {
                    // With no known parent path, the name is replaced by the one that the
                    // provider's GetFolderDetails returns for this id, if it returns a folder.
                    ICloudFolder p = ((CloudProviderOneDrive)CloudProvider).GetFolderDetails(Id);
                    if (p!=null) Name = p.Name;
                }
            }
        }

        /// <summary>
        /// With no explicit lists, the item goes straight into this folder's own SubDirectories or
        /// Files. CreateSubfolder relies on this.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] private void AddToLists(Dictionary<string, object> folderOrFile, List<ICloudFolder> folders = null, List<ICloudFile> files = null)
        {
            if (folders == null)
            {
                folders = SubDirectories;
            }
            if (files == null)
            {
                files = Files;
            }
            // "folder" and "shared_folder" become child folders with this folder as parent.
            // "file", "image", "video" and "audio" become OneDriveFile objects.
            if ((string)folderOrFile["type"] == "folder" || (string)folderOrFile["type"] == "shared_folder")
            {
                OneDriveFolder fld = new OneDriveFolder(folderOrFile, this);
                folders.Add(fld);
            }
            else if ((string)folderOrFile["type"] == "file" || (string)folderOrFile["type"] == "image" || (string)folderOrFile["type"] == "video" || (string)folderOrFile["type"] == "audio")
            {
                OneDriveFile fl = new OneDriveFile(folderOrFile, this);
                files.Add(fl);
            }
            // Rest of the item types are ignored (hasn't been met so far)
        }

        /// <summary>
        /// Collects the children into fresh lists and only then installs them, so an exception
        /// part-way through leaves the previous listing in place.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] private void UpdateFromCloudJsonString(string json)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            Dictionary<string, object> deserializedJson = serializer.Deserialize<Dictionary<string, object>>(json);
            List<ICloudFolder> lfld = new List<ICloudFolder>();
            List<ICloudFile> lfl = new List<ICloudFile>();
            // A response without "item_collection" counts as an empty folder, not as an error.
            if(!deserializedJson.ContainsKey("item_collection"))
            {
                this.SubDirectories = lfld;
                this.Files = lfl;
                return;
            }
            // JavaScriptSerializer turns JSON arrays into ArrayList and JSON objects into
            // Dictionary<string, object>, which is why these casts are needed.
            System.Collections.ArrayList items = (System.Collections.ArrayList)deserializedJson["item_collection"];
            foreach (object i in items)
            {
                Dictionary<string, object> folderOrFile = (Dictionary<string, object>)i;
                AddToLists(folderOrFile, lfld, lfl);
            }
            this.SetSubDirectories(lfld);
            this.SetFiles(lfl);
        }
        /// <summary>
        /// Update itself with the info from the OneDrive
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] private void UpdateFromCloud()
        {
            // Id goes into the request path as it is, and the token is sent as a query parameter.
            // Any exception is thrown again to the caller.
            WebClient w = new WebClient();
            string json = "";
            try
            {
                string _path = Id; //Id is actually the path name;
                w.Encoding = UTF8Encoding.UTF8;
                json = w.DownloadString("https://api.cloud.com/2/folders/" + _path + "?access_token=" + ((CloudProviderOneDrive)CloudProvider).GetAccessToken());
                var serializer = new JavaScriptSerializer();
                var newFolder = serializer.Deserialize<Dictionary<string, object>>(json);
                UpdateFromCloudDictionary(newFolder);
            }
            catch (Exception e)
            {
                throw e;
            }

        }
        /// <summary>
        /// Makes two requests: first this folder's own metadata, then its listing, asking for up to
        /// 1000 items. If the second request fails, the metadata is already updated but the old
        /// listing stays. Every failure is logged and reported as false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public override bool Refresh()
        {
            string result = "";
            try
            {
                UpdateFromCloud();
                result = new WebClient { Encoding = UTF8Encoding.UTF8 }.DownloadString("https://api.cloud.com/2/folders/" + Id + "?item_limit=1000&access_token=" + ((CloudProviderOneDrive)CloudProvider).GetAccessToken());
                UpdateFromCloudJsonString(result);

            }
            catch
            {
                Log.Instance.DoLog(Log.LogImportance.ERROR, "MobileMeFolder not refreshed: " + Name);
                return false;
            }
            return true;
        }

        /// <summary>
        /// _Parent is set only by the parent-taking constructor, by FullPath or by Move. So a
        /// folder built from an id alone returns false here until FullPath has been read.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public override bool Rename(string newName)
        {
            if (_Parent == null)
            {
                return false;
            }
            WebClient w = new WebClient();

            try
            {
                // Wrap name into '"'
                newName = "\"" + newName + "\"";
                // Builds the JSON body by hand. A name such as Docs becomes {"name":"Docs"}.
                string parameters = "{\"name\":" + newName + "}";
                // Request
                w.Encoding = UTF8Encoding.UTF8;
                w.Headers.Add(HttpRequestHeader.ContentType, "application/x-www-form-urlencoded");
                string json = w.UploadString("https://api.cloud.com/2/folders/" + Id + "?access_token=" + ((CloudProviderOneDrive)CloudProvider).GetAccessToken(), "PUT", parameters);
                var serializer = new JavaScriptSerializer();
                var res = serializer.Deserialize<Dictionary<string, object>>(json);
                // The server's reply replaces the local state, so Name shows the name the server
                // stored.
                UpdateFromCloudDictionary(res);
                return true;
            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        /// Refuses when the folder has no loaded parent, or when newParent is the same object as
        /// the Parent property.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public override bool Move(ICloudFolder newParent)
        {
            if (_Parent == null)
            {
                return false;
            }
            if (newParent == Parent)
            {
                return false;
            }
            WebClient w = new WebClient();

            try
            {
                // Request
                string parameters = "{\"parent\":{\"id\":\"" + newParent.Id + "\"}}";
                w.Headers.Add(HttpRequestHeader.ContentType, "application/x-www-form-urlencoded");
                string json = w.UploadString("https://api.cloud.com/2/folders/" + Id + "?access_token=" + ((CloudProviderOneDrive)CloudProvider).GetAccessToken(), "PUT", parameters);

                var serializer = new JavaScriptSerializer();
                var res = serializer.Deserialize<Dictionary<string, object>>(json);
                // The local lists change only after the server has accepted the move. The folder
                // leaves the old parent's loaded list and joins the new one, and a list that was
                // never loaded (null) is left alone.
                UpdateFromCloudDictionary(res);
                // remove itself from the older parent
                if (_Parent != null && _Parent.SubDirectories != null)
                {
                    _Parent.SubDirectories.Remove(this);
                }
                // change the parent
                _Parent = newParent;
                // add the item to the new parent
                if (newParent.SubDirectories != null)
                {
                    newParent.SubDirectories.Add(this);
                }
                return true;
            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        /// The check looks only at the listing already loaded, and an existing name counts as
        /// success without any request.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public override bool CreateSubfolder(string name)
        {
            if (GetSubfolderByName(name) != null)
            {
                return true; //folder already exists
            }
            WebClient w = new WebClient();
            try
            {
                // Request
                string parameters = "{\"name\":\"" + name + "\"}";
                parameters = "{\"name\":\"" + name + "\"}";
                w.Encoding = UTF8Encoding.UTF8;
                w.Headers.Add(HttpRequestHeader.ContentType, "application/x-www-form-urlencoded");
                // The POST goes to this folder's id, and the reply describes the new child, which
                // AddToLists then adds to this folder's own lists.
                string json = w.UploadString("https://api.cloud.com/2/folders/" + Id + "?access_token=" + ((CloudProviderOneDrive)CloudProvider).GetAccessToken(), "POST", parameters);
                var serializer = new JavaScriptSerializer();
                var res = serializer.Deserialize<Dictionary<string, object>>(json);
                AddToLists(res);
                return true;
            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        /// A folder without a loaded parent can't be deleted. After the DELETE succeeds, it is
        /// removed from the parent's list if that list is loaded.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public override bool Delete()
        {
            if (_Parent == null)
            {
                return false;
            }

            WebClient w = new WebClient();
            try
            {

                //https://api.cloud.com/2/folders/{folder_id}
                string str = w.UploadString("https://api.cloud.com/2/folders/" + Id + "?access_token=" + ((CloudProviderOneDrive)CloudProvider).GetAccessToken(), "DELETE", "");

                if (_Parent != null && _Parent.SubDirectories != null)
                    _Parent.SubDirectories.Remove(this);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Both helpers look only at the listing already loaded here, through GetSubfolderByName
        /// and GetFileByName.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] internal bool CheckSubfolderExistance(string name)
        {
            ICloudFolder sf = GetSubfolderByName(name);
            return (sf != null);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] internal bool CheckFileExistance(string name)
        {
            ICloudFile sf = GetFileByName(name);
            return (sf != null);
        }
        /// <summary>
        /// Copies recursively: it makes sure a same-named subfolder exists under newParent, then
        /// copies the files into it and copies the subfolders recursively. The results of file
        /// copies are ignored. Subfolder results are combined with &amp;&amp;, so after the first
        /// false the rest are skipped: if A fails in A, B, C, then B and C aren't copied. A
        /// newParent that isn't a OneDriveFolder fails the cast and returns false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public override bool Copy(ICloudFolder newParent)
        {
            try
            {
                // Loads the listing if either list was never loaded.
                if (Files == null || SubDirectories == null) Refresh();
                if (!((OneDriveFolder)newParent).CheckSubfolderExistance(Name))
                    newParent.CreateSubfolder(Name);
                ICloudFolder f = ((OneDriveFolder)newParent).GetSubfolderByName(Name);
                foreach (ICloudFile s in Files)
                {
                    s.Copy(f);
                }
                bool res = true;
                foreach (OneDriveFolder subh in SubDirectories)
                {
                    res = res && subh.Copy(f);
                }
                return res;
            }
            catch
            {
                return false;
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public override IUploader CreateUploader(System.IO.Stream stream, string name, long size, DateTime createDate, DateTime updateDate, string contentId)
        {
            // Loads the listing first, so that this folder's Files is available to the uploader.
            if (Files == null) Refresh();
            OneDriveUploader uploader = new OneDriveUploader(this, stream, name, size, createDate, updateDate);
            return uploader;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public override void OpenInWebBrowser()
        {
            // The url comes from the last applied property dictionary, so the folder must already
            // have been loaded. Process.Start opens it with the system's default handler, and its
            // errors are ignored.
            string url = folderItem["url"] as string;
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch
            {
               
            }
        }
        /// <summary>
        /// Returns the "url" field of the share-link reply. It is null if that field isn't a
        /// string, and "" on any request or parse failure.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public override string GetShareLink()
        {
            WebClient w = new WebClient();
            try
            {
                // https://api.cloud.com/2/folders/{id}/get_share_link?access_token=TOKEN
                string link = w.DownloadString("https://api.cloud.com/2/folders/" + Id + "/get_share_link?access_token=" + ((CloudProviderOneDrive)CloudProvider).GetAccessToken());
                var serializer = new JavaScriptSerializer();
                var newShaveLink = serializer.Deserialize<Dictionary<string, object>>(link);

                return newShaveLink["url"] as string;
            }
            catch
            {
                return "";
            }

        }

    }


}
