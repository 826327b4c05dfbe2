/*
 * Wraps one MediaFire folder for the cloud client, using WebClient calls to the MediaFire folder
 * API and JavaScriptSerializer to turn JSON replies into nested dictionaries. Every folder
 * dictionary, whether from get_info, get_content or create, passes through UpdateFolder, which
 * sets the name, key, parent key, times and count. Refresh runs LoadFolder and then LoadChildren
 * for folders and then for files, filling the cached SubDirectories and Files lists. Rename, Move,
 * Create and Delete post a request, look for a Success result, and then patch the cached parent
 * lists instead of reloading. Each request carries the provider's current session token.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;
using CloudClient.Export;
using CloudClient.Model;
using CloudClientCloudMediaFire;
using MediaFire.Files;
using Transfers;
using Uploads;

namespace CloudMediaFire
{
    class MediaFireFolder : ICloudFolder
    {

        /// <summary>
        /// Appended to the root folder's name in UpdateFolder so that roots of several accounts can
        /// be told apart.
        /// </summary>
        private String accountLabel;
        private List<ICloudFile> cachedFiles;

        /// <summary>
        /// The last dictionary passed to UpdateFolder, kept so OpenInWebBrowser can read its
        /// share_url later.
        /// </summary>
        Dictionary<string, object> folderData;

        #region Constructors

        /// <summary>
        /// Makes no request: Name and folderData stay unset until a Refresh reaches UpdateFolder,
        /// which then adds the stored label to the root name.
        /// </summary>
        public MediaFireFolder(string id, string label, CloudProviderMediaFire provider)
        {
            _Parent = null;
            CloudProvider = provider;
            Id = id;

            accountLabel = label;
        }

        /// <summary>
        /// Loads the folder's details from the server at once, so construction blocks on a network
        /// call and throws if that call fails.
        /// </summary>
        public MediaFireFolder(string id, CloudProviderMediaFire provider)
        {
            _Parent = null;
            CloudProvider = provider;
            Id = id;
            LoadFolder();
        }

        /// <summary>
        /// The parent must be a MediaFireFolder, because the provider is taken from it by cast; the
        /// dictionary must hold name and folderkey entries for UpdateFolder.
        /// </summary>
        public MediaFireFolder(Dictionary<string, object> properties, ICloudFolder parent)
        {
            _Parent = parent;
            Parent_Id = parent.Id;
            CloudProvider = ((MediaFireFolder)parent).CloudProvider;
            UpdateFolder(properties);
        }

        public MediaFireFolder(Dictionary<string, object> properties, CloudProviderMediaFire provider)
        {
            _Parent = null;
            CloudProvider = provider;
            UpdateFolder(properties);
        }
        #endregion


        /// <summary>
        /// Built by walking up the parents; a parent known only by its key is loaded with the id
        /// constructor, so each missing ancestor costs one get_info request on first use.
        /// </summary>
        public override string FullPath
        {
            get
            {
                if (_Parent == null && Parent_Id != null)
                {
                    // The new parent runs LoadFolder, which sets its own Parent_Id to 0 unless it
                    // is folder 0, so the walk climbs until it reaches a folder with no parent
                    // key.
                    _Parent = new MediaFireFolder(Parent_Id, (CloudProviderMediaFire)CloudProvider);
                }
                if (_Parent != null)
                {
                    // For example, a folder named Docs under a root named Home gives Home/Docs.
                    return _Parent.FullPath + "/" + Name;
                }
                return Name;
            }
        }

        #region Update

        /// <summary>
        /// Throws if name or folderkey is absent, because both are read without a key check.
        /// </summary>
        private void UpdateFolder(Dictionary<string, object> d)
        {
            folderData = d;

            Name = (string)d["name"];
            Id = (string)d["folderkey"];
            if (d.ContainsKey("parent_folderkey") && d["parent_folderkey"] != null)
            {
                Parent_Id = (string)d["parent_folderkey"];
            }
            if (d.ContainsKey("created"))
            {
                DateTime icreate;
                // With RoundtripKind a time zone in the text is kept; when the text cannot be
                // parsed, TryParse leaves DateTime.MinValue in icreate.
                DateTime.TryParse((string)d["created"], null, System.Globalization.DateTimeStyles.RoundtripKind, out icreate);

                CreatedTime = icreate;

                // Both times come from the created entry, as this response gives no separate
                // update time here.
                DateTime.TryParse((string)d["created"], null, System.Globalization.DateTimeStyles.RoundtripKind, out icreate);
                UpdatedTime = icreate;
            }
            if (d.ContainsKey("file_count"))
            {
                // Size holds the folder's file_count, a count of entries rather than a byte total.
                Size = long.Parse(d["file_count"].ToString());
            }

            // A folder without a parent key is treated as a root and gets a display name instead
            // of its stored one.
            if (Parent_Id == null || Parent_Id.Length == 0)
            {
                if (accountLabel != null)
                {
                    // For example, name My files with label work becomes My files (work); the
                    // return skips the provider lookup.
                    Name = Name + " (" + accountLabel + ")";
                    return;
                }
                //Get Root Name

                ICloudFolder root = ((CloudProviderMediaFire)CloudProvider).GetRootFolder(Id);
                if (root != null)
                    Name = root.Name;
            }
        }
        #endregion

        /// <summary>
        /// Posts the built string to get_info and maps the folder_info object through UpdateFolder;
        /// any failure is rethrown to the caller.
        /// </summary>
        private void LoadFolder()
        {
            using (WebClient wc = new WebClient())
            {

                string res = "";
                try
                {
                    string URL;

                    URL = "https://www.mediafire.com/api/1.5/folder/get_info.php?session_token=" + ((CloudProviderMediaFire)CloudProvider).GetSessionToken() + "&response_format=json";
                    // An empty Id leaves folder_key out of the request.
                    URL += this.Id.Length > 0 ? "&folder_key=" + this.Id : "";

                    res = wc.UploadString("https://www.mediafire.com/api/1.5/folder/get_info.php", URL);

                    JavaScriptSerializer jss = new JavaScriptSerializer();
                    jss.MaxJsonLength = int.MaxValue;

                    Dictionary<string, object> jsonUser = jss.Deserialize<Dictionary<string, object>>(res);
                    Dictionary<string, object> folderInfo = (Dictionary<string, object>)jsonUser["response"];

                    folderInfo = (Dictionary<string, object>)folderInfo["folder_info"];
                    UpdateFolder(folderInfo);

                    // A non-root folder whose reply names no parent is placed under folder 0, so
                    // FullPath and Move treat it as a child there.
                    if (Parent_Id == null && this.Id != "0")
                    {
                        Parent_Id = "0";
                    }

                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Pulls either subfolders or files in numbered chunks from get_content and replaces the
        /// matching cached list only after all chunks are read; returns false and logs on any
        /// error, leaving the cached list unchanged.
        /// </summary>
        internal bool LoadChildren(bool loadFolders)
        {
            using (WebClient wc = new WebClient())
            {

                try
                {

                    int chunk = 1;
                    int chunkSize = 0;
                    ArrayList totalItems;

                    string contentType = loadFolders ? "folders" : "files";
                    List<ICloudFolder> SubDirectories = new List<ICloudFolder>();
                    List<ICloudFile> files = new List<ICloudFile>();

                    // For example, with chunk_size 100 and 250 files, chunks 1 and 2 return 100
                    // each and chunk 3 returns 50, which ends the loop.
                    do
                    {

                        string ucontent = "?content_type=" + contentType + "&chunk=" + chunk.ToString() + "&session_token=" + ((CloudProviderMediaFire)CloudProvider).GetSessionToken() + "&response_format=json";
                        ucontent += Id.Length > 0 ? "&folder_key=" + Id : "";

                        string json = wc.DownloadString("https://www.mediafire.com/api/1.5/folder/get_content.php" + ucontent);

                        JavaScriptSerializer jss = new JavaScriptSerializer();
                        jss.MaxJsonLength = int.MaxValue;

                        Dictionary<string, object> jsonUser = jss.Deserialize<Dictionary<string, object>>(json);
                        Dictionary<string, object> folderContent = (Dictionary<string, object>)jsonUser["response"];
                        folderContent = (Dictionary<string, object>)folderContent["folder_content"];
                        // chunk_size is the page size; the loop ends once a chunk holds fewer
                        // items than a full page.
                        chunkSize = int.Parse(folderContent["chunk_size"].ToString());

                        totalItems = (ArrayList)folderContent[contentType];

                        foreach (var item in totalItems)
                        {
                            var itemCtx = item as Dictionary<string, object>;

                            if (loadFolders)
                            {
                                // Each child receives this folder as parent, so the child's
                                // FullPath needs no extra request.
                                MediaFireFolder subfolder = new MediaFireFolder(itemCtx, this);
                                SubDirectories.Add(subfolder);
                            }
                            else
                            {
                                MediaFireFile childFile = new MediaFireFile(itemCtx, this);
                                files.Add(childFile);
                            }
                        }
                        chunk++;
                    } while (totalItems.Count >= chunkSize);

                    if (loadFolders)
                    {
                        SetSubDirectories(SubDirectories);
                    }
                    else
                    {
                        SetFiles(files);
                    }

                }
                catch (Exception)
                {
                    Log.Instance.DoLog(Log.LogImportance.Error, "Error refreshing web client " + (this.Name != null ? this.Name : ""));
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Holding the lock keeps two refreshes of the same folder from interleaving their list
        /// updates; files are not loaded if loading subfolders fails.
        /// </summary>
        public override bool Refresh()
        {
            try
            {
                lock (this)
                {
                    LoadFolder();
                    if (!LoadChildren(true))
                        return false;
                    if (!LoadChildren(false))
                        return false;
                }
            }
            catch (Exception)
            {
                Log.Instance.DoLog(Log.LogImportance.Error, "Error refreshing web client " + (this.Name != null ? this.Name : ""));
                return false;
            }

            return true;
        }

        /// <summary>
        /// A folder with no parent object, such as one made by an id constructor, is refused
        /// without a request.
        /// </summary>
        public override CloudResult Rename(string name)
        {
            if (_Parent == null)
            {
                return false;
            }

            using (WebClient wc = new WebClient())
            {
                try
                {
                    string URL = "https://www.mediafire.com/api/folder/update.php?foldername=" + HttpUtility.UrlEncode(name) + "&session_token=" + ((CloudProviderMediaFire)CloudProvider).GetSessionToken() + "&response_format=json";
                    URL += Id.Length > 0 ? "&folder_key=" + Id : "";

                    string res = wc.UploadString("https://www.mediafire.com/api/folder/update.php", URL);

                    //Check if request is successfull
                    if (!res.Contains("\"result\":\"Success\""))
                        return false;

                    // The local name changes only after the server accepts the new one.
                    Name = name;

                    return true;
                }
                catch
                {
                    return false;
                }
            }


        }

        public override CloudResult Move(ICloudFolder destination)
        {
            if (_Parent == null)
            {
                return false;
            }

            // This is a reference comparison, so a different object for the same folder does not
            // match.
            if (destination == Parent)
            {
                return false;
            }

            using (WebClient wc = new WebClient())
            {

                try
                {
                    string URL = "https://www.mediafire.com/api/folder/move.php?folder_key_src=" + this.Id + "&folder_key_dst=" + destination.Id + "&session_token=" + ((CloudProviderMediaFire)CloudProvider).GetSessionToken() + "&response_format=json";

                    string res = wc.UploadString("https://www.mediafire.com/api/folder/move.php", URL);

                    //Check if request is successfull
                    if (!res.Contains("\"result\":\"Success\""))
                        return false;

                    //Update old Parent
                    if (_Parent != null && _Parent.SubDirectories != null)
                        _Parent.SubDirectories.Remove(this);

                    _Parent = destination;
                    Parent_Id = destination.Id;
                    if (destination.SubDirectories != null)
                        destination.SubDirectories.Add(this);

                    return true;
                }
                catch
                {
                    return false;
                }
            }

        }

        /// <summary>
        /// A name already in the cached subfolders counts as success without any request.
        /// </summary>
        public override CloudResult CreateSubfolder(string name)
        {
            if (GetSubfolderByName(name) != null)
            {
                return true;
            }

            using (WebClient wc = new WebClient())
            {
                try
                {

                    //Create Request

                    string URL = "https://www.mediafire.com/api/1.5/folder/create.php?parent_folder_key=" + this.Id + "&foldername=" + HttpUtility.UrlEncode(name) + "&action_on_duplicate=replace" + "&session_token=" + ((CloudProviderMediaFire)CloudProvider).GetSessionToken() + "&response_format=json";

                    string res = wc.UploadString("https://www.mediafire.com/api/1.5/folder/create.php", URL);

                    //Deserialize
                    JavaScriptSerializer jss = new JavaScriptSerializer();
                    jss.MaxJsonLength = int.MaxValue;
                    Dictionary<string, object> jsonResponse = jss.Deserialize<Dictionary<string, object>>(res);
                    Dictionary<string, object> jsonFirstLayer = (Dictionary<string, object>)jsonResponse["response"];

                    //Check if Request was successfull
                    if ((string)jsonFirstLayer["result"] != "Success")
                        return false;

                    // Built from the response layer itself, so that layer must carry name and
                    // folderkey; if it does not, the exception is caught and the call returns
                    // false.
                    MediaFireFolder folder = new MediaFireFolder(jsonFirstLayer, this);

                    // The name is checked again so that a folder already in the cached list is not
                    // added twice.
                    if (SubDirectories != null && GetSubfolderByName(name) == null)
                    {
                        //Add the Folder to current Tree
                        SubDirectories.Add(folder);
                    }

                    return true;
                }
                catch
                {
                    return false;
                }
            }

        }

        /// <summary>
        /// A folder with no parent object is refused, which keeps the root-level folders from being
        /// deleted here.
        /// </summary>
        public override CloudResult Delete()
        {
            if (_Parent == null)
            {
                return false;
            }

            WebClient wc = new WebClient();

            try
            {

                //Create Request
                string URL = "https://www.mediafire.com/api/folder/delete.php?session_token=" + ((CloudProviderMediaFire)CloudProvider).GetSessionToken() + "&response_format=json";
                URL += Id.Length > 0 ? "&folder_key=" + Id : "";


                string res = wc.UploadString("https://www.mediafire.com/api/folder/delete.php", URL);

                //Check if Request was successfull
                if (!res.Contains("\"result\":\"Success\""))
                    return false;


                //Update old Parent
                if (_Parent != null && _Parent.SubDirectories != null)
                    _Parent.SubDirectories.Remove(this);

                return true;
            }
            catch (WebException e)
            {
                //Get Response if possible
                if (e.Response != null)
                {
                    using (var s = e.Response.GetResponseStream())
                    {
                        if (s != null)
                        {
                            using (StreamReader sr = new StreamReader(s))
                            {
                                sr.ReadToEnd();
                            }
                        }
                    }
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True when GetSubfolderByName finds a subfolder of that name.
        /// </summary>
        internal bool HasSubfolder(string fName)
        {
            var t = GetSubfolderByName(fName);
            return t != null;
        }

        /// <summary>
        /// True when GetFileByName finds a file of that name.
        /// </summary>
        internal bool HasFile(string fName)
        {
            var t = GetFileByName(fName);
            return t != null;
        }

        public override CloudResult Copy(ICloudFolder targetFolder)
        {
            try
            {
                // The contents are loaded first if either list is missing, and the copy is
                // abandoned if that load fails.
                if (Files == null || SubDirectories == null)
                {
                    if (!Refresh())
                        return false;
                }

                using (WebClient wc = new WebClient())
                {
                    try
                    {

                        string URL = "https://www.mediafire.com/api/folder/copy.php?folder_key_src=" + this.Id + "&folder_key_dst=" + targetFolder.Id + "&session_token=" + ((CloudProviderMediaFire)CloudProvider).GetSessionToken() + "&response_format=json";


                        string res = wc.UploadString("https://www.mediafire.com/api/folder/copy.php", URL);

                        //Check if request is successfull
                        if (!res.Contains("\"result\":\"Success\""))
                            return false;

                        // Reloads the target so its cached lists show the copied folder; the
                        // result of this refresh does not change the return value.
                        targetFolder.Refresh();

                        return true;
                    }
                    finally
                    {
                        if (wc != null)
                            wc.Dispose();
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when the folder's file list cannot be loaded.
        /// </summary>
        public override IUploader CreateUploader(Stream paramFileStream, string paramFileName, long paramFileSize, DateTime paramCreationDate, DateTime paramUpdateDate, string paramHash = "")
        {
            // The lock keeps two uploads into the same folder from both refreshing it at once.
            lock (this)
            {
                if (Files == null)
                    if (!Refresh())
                        return null;
            }

            // A seekable stream with content gets a resumable upload and is the only case that
            // passes the hash; empty or non-seekable streams use a simple upload.
            if (paramFileStream.CanSeek)
            {
                //Provide explicitly SimpleUploader for files with length 0
                if (paramFileStream.Length == 0)
                {
                    return new SimpleUploader(this, paramFileStream, paramFileName, paramFileSize, paramCreationDate, paramUpdateDate);
                }

                return new ResumableUploader(this, paramFileStream, paramFileName, paramFileSize, paramCreationDate, paramUpdateDate, paramHash);
            }

            return new SimpleUploader(this, paramFileStream, paramFileName, paramFileSize, paramCreationDate, paramUpdateDate);
        }

        public override void OpenInWebBrowser()
        {
            // folderData is set only by UpdateFolder, so a folder made with the id-and-label
            // constructor and never loaded has none, and no link to open.
            if (folderData == null)
                return;
            // The link is opened with the system's default handler, and any failure to start it is
            // ignored.
            string url = folderData["share_url"] as string;
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch { }
        }

        /// <summary>
        /// Gives an empty string for every folder, whatever its data.
        /// </summary>
        public override string GetShareLink()
        {
            return "";
        }
    }
}
