/*
 * Represents a Google Drive folder in the CloudClient model and fills its subfolder and file lists
 * from Drive API JSON. Constructors take known values, fetch metadata through the provider, or
 * parse an item that is already deserialized. Parse is the shared step that turns a JSON
 * dictionary into this object's fields. Refresh, or LoadChildrenInBatches for a whole subtree,
 * queries children by parent id, follows page tokens and passes each item to ParseItem, which
 * wraps it as a folder or a file. Rename, Move, CreateSubfolder, Delete and the share-link calls
 * send requests through the provider, then re-parse the response or update the cached parent
 * lists.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;
using System.Web.Script.Serialization;

using CloudClient.Model;
using CloudClient.Export;
using CloudClientGoogleDrive;
using CollaboratorsUi;
using GoogleDriveFiles;
using GoogleDriveUploads;

namespace GoogleDriveFolders
{
    internal class GoogleDriveFolder: ICloudFolder
    {
        #region Fields

        /// <summary>
        /// Set only by the first constructor and by CopyFrom. Parse appends it to the name of a
        /// folder with no parent id. For a shared node it is the parent id that the shared items
        /// must match.
        /// </summary>
        private string fullpath;
        /// <summary>
        /// Holds the "webViewLink" value read by Parse. OpenInWebBrowser opens it, and GetShareLink
        /// falls back to it when webContentLink is empty.
        /// </summary>
        private string url;
        private string webContentLink;
        private bool isShared = false;
        /// <summary>
        /// DateTime.MinValue means no Parse has run yet. Refresh compares this against the current
        /// time to decide whether to fetch metadata again.
        /// </summary>
        private DateTime lastUpdatetime = DateTime.MinValue;

        #endregion

        #region Interface Implementation
        public string WebViewLink()
        {
            return url;
        }

        public string ShareLink()
        {
            return webContentLink;
        }

        public string LookupName()
        {
            return fullpath;
        }
        public override bool IsShared
        {
            get
            {
                return isShared;
            }
        }

        /// <summary>
        /// Copies the cached metadata but not the children lists. The item must be a
        /// GoogleDriveFolder, because every line goes through the same "as" cast.
        /// </summary>
        public override void CopyFrom(ICloudItem item)
        {
            isShared = (item as GoogleDriveFolder).IsShared;
            url = (item as GoogleDriveFolder).WebViewLink();
            webContentLink = (item as GoogleDriveFolder).ShareLink();
            lastUpdatetime = (item as GoogleDriveFolder).LastRefreshTime();
            fullpath = (item as GoogleDriveFolder).LookupName();
        }

        internal DateTime LastRefreshTime()
        {
            return lastUpdatetime;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor from Id, CloudProvider and optional display name (for cases where full path display in parent/document breadcrumb is not flat)
        /// </summary>
        /// <param name="id"></param>
        /// <param name="fullpath"></param>
        /// <param name="provider"></param>
        public GoogleDriveFolder(String id, String fullpath, CloudProviderGoogleDrive provider, String Name = null)
        {
            // Nothing is fetched here, so the first Refresh calls GetInfo because MinValue is
            // older than any cutoff.
            lastUpdatetime = DateTime.MinValue;
            this._Parent = null;
            CloudProvider = provider;
            Id = id;
            this.fullpath = fullpath;
            // Name is assigned only when one is given, so the base default stays in place for a
            // null argument.
            if (Name != null) this.Name = Name;
        }

        /// <summary>
        /// Constructor from Id and CloudProvider, fills fields through a network query
        /// </summary>
        /// <param name="id"></param>
        /// <param name="provider"></param>
        public GoogleDriveFolder(String id, CloudProviderGoogleDrive provider)
        {
            lastUpdatetime = DateTime.MinValue;
            this._Parent = null;
            CloudProvider = provider;
            Id = id;

            // A failed metadata fetch is swallowed. The object then carries only its Id and
            // provider, and the other fields stay unset until a later Refresh succeeds.
            try
            {
                GetInfo();
            }
            catch {}
        }

        /// <summary>
        /// Constructor from a json parsed item and its parent folder, the CloudProvider is taken from the parent.
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="parent"></param>
        public GoogleDriveFolder(Dictionary<string, object> properties, ICloudFolder parent)
        {
            lastUpdatetime = DateTime.MinValue;
            this._Parent = parent;
            // The parent must be a GoogleDriveFolder, since its provider is read through a direct
            // cast.
            this.CloudProvider = ((GoogleDriveFolder)parent).CloudProvider;

            Parse(properties);
        }

        /// <summary>
        /// constructor from a json parted item and the ICloudProvider interface
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="provider"></param>
        public GoogleDriveFolder(Dictionary<string, object> properties, CloudProviderGoogleDrive provider)
        {
            lastUpdatetime = DateTime.MinValue;
            this._Parent = null;
            CloudProvider = provider;
            Parse(properties);
        }
        #endregion

        #region ICloudItem implementation
        public override String FullPath
        {
            get
            {
                // The parent is built lazily with the network constructor, so the first read of a
                // nested path can issue one metadata request per missing ancestor. Each built
                // parent is cached in _Parent.
                if (_Parent == null && Parent_Id!=null) _Parent = new GoogleDriveFolder(Parent_Id, (CloudProviderGoogleDrive)this.CloudProvider);
                // Recursion through the ancestors builds the path. For example, a parent path
                // "Root/Docs" and the name "A" give "Root/Docs/A".
                if (_Parent != null) return _Parent.FullPath + "/" + this.Name;
                else if (this.Parent_Id == null || this.Parent_Id.Length == 0)
                {
                    // A folder with no parent id asks the provider which root contains it. That
                    // root is then cached as the parent, so later reads take the branch above.
                    ICloudFolder parent = ((CloudProviderGoogleDrive)this.CloudProvider).FindRootContaining(this.Id);
                    if (parent != null)
                    {
                        this.Parent_Id = parent.Id;
                        this._Parent = parent;
                        return parent.Name + "/" + this.Name;
                    }
                }

                // Reached when the parent id is set but no parent could be built, or when no root
                // contains the folder. The bare name is returned.
                return this.Name;
            }
        }
        #endregion

        #region Help Methods

        /// <summary>
        /// Stamps the refresh time first, so Refresh skips GetInfo for the next 30 minutes 10
        /// seconds. The keys "name", "id", "createdTime" and "modifiedTime" must be present, or the
        /// indexer throws.
        /// </summary>
        private void Parse(Dictionary<String, Object> item)
        {
            this.lastUpdatetime = DateTime.Now;
            this.url = GoogleDriveFile.ReadStringValue("webViewLink", item);
            this.webContentLink = GoogleDriveFile.ReadStringValue("webContentLink", item);
            this.Name = (String)item["name"];
            this.Id = (String)item["id"];

            // Only the first entry of "parents" is kept. When the key is absent or the list is
            // empty, Parent_Id keeps whatever value it had.
            if (item.ContainsKey("parents"))
            {
                ArrayList parentsArray = CloudProviderGoogleDrive.ToArrayList(item["parents"]);
                
                // retrieve first parent if he exist, otherwise null-> root folder
                if (parentsArray.Count > 0)
                {
                    Dictionary<String, Object> firstFolder = (Dictionary<String, Object>)parentsArray[0];
                    this.Parent_Id = (String)firstFolder["id"];
                }
            }

            DateTime date;
            // RoundtripKind keeps the kind given in the string, so a trailing "Z" yields a UTC
            // DateTime. If parsing fails, the out value is DateTime.MinValue.
            DateTime.TryParse((String)item["createdTime"], null, DateTimeStyles.RoundtripKind, out date);
            this.CreatedTime = date;

            DateTime.TryParse((String)item["modifiedTime"], null, DateTimeStyles.RoundtripKind, out date);
            this.UpdatedTime = date;

            if (item.ContainsKey("size"))
            {
                this.Size = long.Parse(item["size"].ToString());
            }

            if (item.ContainsKey("shared"))
                bool.TryParse(item["shared"].ToString(), out isShared);

            // Applies only to items with no parent id, which are treated as roots. With fullpath
            // "X", the name "Drive" becomes "Drive [X]". Otherwise the name of the provider's
            // matching root replaces it.
            if (!(this.Parent_Id != null && Parent_Id.Length > 0))
            {
                if (this.fullpath != null)
                {
                    this.Name += " [" + fullpath + "]";
                }
                else
                {
                    // Runs only when fullpath is null. If the provider finds no root for this id,
                    // the name from the JSON is kept.
                    ICloudFolder subroot = ((CloudProviderGoogleDrive)this.CloudProvider).FindRoot(this.Id);
                    if (subroot != null)
                    {
                        this.Name = subroot.Name;
                    }
                }
            }
        }

        // Missing in the part; written from Copy, which asks whether a subfolder of that name is listed.
        internal bool ExistSubfolder(string name)
        {
            return GetSubfolderByName(name) != null;
        }

        /// <summary>
        /// Fetches this folder's own metadata by id with the provider's field selection and
        /// re-parses it, which also resets the refresh time.
        /// </summary>
        private void GetInfo()
        {
            String folderId = this.Id;
            String r = ((CloudProviderGoogleDrive)(this.CloudProvider)).SendGet(CloudProviderGoogleDrive.BASE_URI + @"files/" + folderId + CloudProviderGoogleDrive.FILES_HTTPGET, false);
            Dictionary<String, Object> resultDes = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<String, Object>>(r);
            Parse(resultDes);
        }

        /// <summary>
        /// With no lists passed, results go straight into this folder's cached SubDirectories and
        /// Files. CreateSubfolder relies on that to add the new folder in place.
        /// </summary>
        private void ParseItem(Dictionary<string, object> folderOrFile, List<ICloudFolder> folders=null, List<ICloudFile> files=null)
        {
            if (folders == null) folders = this.SubDirectories;
            if (files == null) files = this.Files;

            // The "kind" value decides which type wraps the item. An item whose "appProperties"
            // has "airdriveFolder" set to true is skipped on either branch.
            if ((string)folderOrFile["kind"] == "drive#file")
            {
                if (!folderOrFile.Any(keyValue =>
                    keyValue.Key == "appProperties" && (bool)((Dictionary<String, Object>)keyValue.Value)["airdriveFolder"]
                ))
                {
                    GoogleDriveFolder folder = new GoogleDriveFolder(folderOrFile, (ICloudFolder)this);
                    folders.Add(folder);
                }
            }
            else
            {
                if (!folderOrFile.Any(keyValue =>
                    keyValue.Key == "appProperties" && (bool)((Dictionary<String, Object>)keyValue.Value)["airdriveFolder"]
                ))
                {
                    GoogleDriveFile file = new GoogleDriveFile(folderOrFile, (ICloudFolder)this);
                    files.Add(file);
                }
            }
        }

        /// <summary>
        /// Fills subfolders and subfiles of the folder given a result from google drive api
        /// </summary>
        /// <param name="items"></param>
        private void ParseItems(ArrayList items)
        {
            // Fresh lists are built and then set as a whole, so the previous children are replaced
            // rather than merged.
            List<ICloudFolder> folders = new List<ICloudFolder>();
            List<ICloudFile> files = new List<ICloudFile>();

            foreach (Dictionary<String, Object> r in items)
            {
                ParseItem(r, folders, files);
            }

            base.SetSubDirectories(folders);
            base.SetFiles(files);
        }

        /// <summary>
        /// Lists the items shared with the account by querying "sharedWithMe=true" and following
        /// each nextPageToken, which is escaped into the query string.
        /// </summary>
        private bool GetSharedFoldersContents()
        {
            // The display name is set before any request, so it changes even when the query fails.
            this.Name = fullpath + " [Shared]";
            List<ICloudFolder> folders = new List<ICloudFolder>();
            List<ICloudFile> files = new List<ICloudFile>();
            String resultQuery = "";
            try
            {
                String selectSharedFolders = "sharedWithMe=true";
                resultQuery = ((CloudProviderGoogleDrive)(this.CloudProvider)).SendGet(CloudProviderGoogleDrive.BASE_URI + @"files/?q=" + selectSharedFolders, false);
                JavaScriptSerializer serializer = new JavaScriptSerializer{ MaxJsonLength = Int32.MaxValue };
                Dictionary<String, Object> resultDes = serializer.Deserialize<Dictionary<String, Object>>(resultQuery);
                var sharedItems = CloudProviderGoogleDrive.ToArrayList(resultDes["files"]);
                // next page iteration
                while (resultDes.ContainsKey("nextPageToken"))
                {
                    resultQuery = ((CloudProviderGoogleDrive)(this.CloudProvider)).SendGet(CloudProviderGoogleDrive.BASE_URI + @"files/?q=" + selectSharedFolders + "&pageToken=" + Uri.EscapeDataString(resultDes["nextPageToken"] as String), false);
                    resultDes = serializer.Deserialize<Dictionary<String, Object>>(resultQuery);
                    sharedItems.AddRange(CloudProviderGoogleDrive.ToArrayList(resultDes["files"]));
                }
                foreach (Dictionary<String, Object> sharedRoot in sharedItems)
                {
                    // Of all shared items, only those whose first parent id equals fullpath become
                    // children of this node.
                    if (CloudProviderGoogleDrive.GetFirstParentId(sharedRoot) == this.fullpath)
                    {
                        ParseItem(sharedRoot, folders, files);
                    }
                }
            }
            catch (Exception)
            {
                // On any failure the cached children stay unchanged, because the lists are set
                // only after the try block.
                return false;
            }
            base.SetSubDirectories(folders);
            base.SetFiles(files);
            return true;
        }

        #endregion

        #region ICloudFolder implementation

        /// <summary>
        /// Ids that start with the provider's shared-node prefix list shared items instead of
        /// querying by parent.
        /// </summary>
        public override bool Refresh()
        {
            if (this.Id.StartsWith(CloudProviderGoogleDrive.SHARED_NODE))
            {
                return GetSharedFoldersContents();
            }
            String resultQuery = "";
            try
            {
                // Metadata is refreshed only when older than 30 minutes 10 seconds. For example, a
                // folder parsed 31 minutes ago gets a GetInfo call, and one parsed 10 minutes ago
                // does not.
                if (lastUpdatetime < DateTime.Now - new TimeSpan(0, 30, 10)) GetInfo();

                String fields = "files(*)";
                // Asks for every field of the children whose parents include this id. Items from
                // all drives are included, not only the user's own drive.
                resultQuery = ((CloudProviderGoogleDrive)(this.CloudProvider)).SendGet(CloudProviderGoogleDrive.BASE_URI + @"files/?q='" + this.Id + @"'+in+parents&fields=" + fields + @"&supportsAllDrives=true&includeItemsFromAllDrives=true", false);
                JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                Dictionary<String, Object> resultDes = serializer.Deserialize<Dictionary<String, Object>>(resultQuery);

                // A response without "files" counts as an empty folder. Both lists are cleared and
                // the call succeeds.
                if (!resultDes.ContainsKey("files"))
                {
                    this.SubDirectories = new List<ICloudFolder>();
                    this.Files = new List<ICloudFile>();
                    return true;
                }
                    
                ArrayList itemsList = CloudProviderGoogleDrive.ToArrayList(resultDes["files"]);

                // next page iteration
                try
                {
                    // Here the token is passed to SendGet with true, whereas
                    // GetSharedFoldersContents appends it to the query itself. Errors while paging
                    // are swallowed, so the pages already gathered are still parsed.
                    while (resultDes.ContainsKey("nextPageToken"))
                    {
                        String nextPage = resultDes["nextPageToken"] as String;
                        resultQuery = ((CloudProviderGoogleDrive)(this.CloudProvider)).SendGet(nextPage, true);
                        resultDes = serializer.Deserialize<Dictionary<String, Object>>(resultQuery);
                        ArrayList items = CloudProviderGoogleDrive.ToArrayList(resultDes["files"]);
                        itemsList.AddRange(items);
                    }
                }
                catch { }
                
                ParseItems(itemsList);
            }
            catch (Exception ex)
            {
                // The error is logged and false returned. The cached children keep their previous
                // values.
                Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Error, "Got an error syncing folder " + (this.Name != null ? this.Name : "") + " : " + ex.Message);
                return false;
            }

            return true;
        }

        public override CloudResult Rename(String newName)
        {
            // A folder without a known parent object cannot be renamed, and false is returned
            // without a request. This includes roots and folders whose FullPath was never read.
            if (this._Parent == null)
                return false;

            try
            {
                // The new name is put into the JSON body as it is, with no escaping.
                String postBody = "{\"name\": \"" + newName + "\"}";

                String r = ((CloudProviderGoogleDrive)(this.CloudProvider)).SendRequestWithRetry(CloudProviderGoogleDrive.BASE_URI + @"files/" + this.Id + "", "PATCH", postBody, false);
                Dictionary<String, Object> resultDes = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<String, Object>>(r);
                // The PATCH response is re-parsed, so Name, the links and the refresh time come
                // from the server's copy.
                Parse(resultDes);

                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override CloudResult Move(ICloudFolder newParent)
        {
            if (this._Parent == null) return false;
            // Compares references, so moving to a different object that stands for the same folder
            // still sends the request.
            if (newParent == Parent) return false;

            try
            {
                String postBody = "{\"addParents\": \"" + newParent.Id + "\"}";
                String r = ((CloudProviderGoogleDrive)(this.CloudProvider)).SendRequestWithRetry(CloudProviderGoogleDrive.BASE_URI + @"files/" + this.Id + "", "PATCH", postBody, false);
                Dictionary<String, Object> resultDes = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<String, Object>>(r);
                Parse(resultDes);

                // After the server accepts the move, the folder is taken out of the old parent's
                // cached list and added to the new one, so both stay in step without a refresh.
                if (_Parent != null && _Parent.SubDirectories!=null) _Parent.SubDirectories.Remove(this);
                _Parent = newParent;
                
                if (newParent.SubDirectories != null) newParent.SubDirectories.Add(this);
 
                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override CloudResult CreateSubfolder(String name)
        {
            // An existing subfolder with that name counts as success and sends no request, which
            // makes this call idempotent for Copy.
            if (GetSubfolderByName(name) != null)
            {
                return new CloudResultOk();
            }

            try
            {
                String postBody = "{\"name\": \"" + name + @""",
            ""parents"": 
                [
                    {
                        ""id"": """+Id+@"""
                    }
                ],
            ""isFolder"": ""true""
            }";

                // The new item's JSON is parsed by ParseItem with its default lists, so it is
                // appended to this folder's cached children.
                String r = ((CloudProviderGoogleDrive)(this.CloudProvider)).SendRequestWithRetry(CloudProviderGoogleDrive.BASE_URI + @"folders", "POST", postBody, false);
                Dictionary<String, Object> resultDes = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<String, Object>>(r);

                ParseItem(resultDes);
                return new CloudResultOk();
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override CloudResult Delete()
        {
            if (this._Parent == null)
                return false;

            try
            {
                // The account property "MoveToTrash" defaults to "true", which sends the item to
                // the trash. Any other boolean value deletes it outright. A value that is not a
                // boolean makes Boolean.Parse throw, which is returned as an error.
                if (Boolean.Parse(base.CloudProvider.LoggedAccount.GetPropertyString("MoveToTrash", "true")))
                {
                    ((CloudProviderGoogleDrive)(this.CloudProvider)).SendRequestWithRetry(CloudProviderGoogleDrive.BASE_URI + @"files/" + this.Id + "/trash", "POST", "", false);
                }
                else
                {
                    ((CloudProviderGoogleDrive)(this.CloudProvider)).SendRequestWithRetry(CloudProviderGoogleDrive.BASE_URI + @"files/" + this.Id + "", "DELETE", "", false);
                }
                // Drops the folder from the cached parent list and resets the provider's
                // recycle-bin content, so the next view reflects the deletion.
                if (_Parent != null && _Parent.SubDirectories != null) _Parent.SubDirectories.Remove(this);
                ((CloudProviderGoogleDrive)(this.CloudProvider)).ResetRecycleBinContent();
                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        /// <summary>
        /// Copies the folder as a same-named folder under the target, then copies the files and the
        /// subfolders into it, recursing down the tree.
        /// </summary>
        public override CloudResult Copy(ICloudFolder newFolder)
        {
            try
            {
                if (this._Parent == null) return false;
                if (newFolder == Parent) return false;

                // The children must be listed before copying. If Refresh fails, the loops below
                // run over whatever lists exist.
                if (Files == null || SubDirectories == null)
                    Refresh();

                // create a folder with the same name (because we are copying, not moving)
                if (!((GoogleDriveFolder)newFolder).ExistSubfolder(base.Name) && !(bool)newFolder.CreateSubfolder(base.Name))
                {
                    return false;
                }

                // The target's cached list is searched again after creation, since CreateSubfolder
                // adds the new folder there. If it is still not found, the copy returns false.
                ICloudFolder newSubFolder = ((GoogleDriveFolder)newFolder).GetSubfolderByName(base.Name);
                if (newSubFolder != null)
                {
                    bool result = true;

                    // copy subfiles
                    foreach (ICloudFile sourceFile in base.Files)
                    {
                        // Files are copied before subfolders. The first failed file stops the
                        // loop, and the method returns false before any subfolder is copied.
                        result = result && (bool)sourceFile.Copy(newSubFolder);
                        if (!result) break;
                    }

                    if (!result) return false;

                    // copy subdirectories recursively
                    foreach (GoogleDriveFolder subFolder in base.SubDirectories)
                    {
                        // Each subfolder copy recurses. A failure stops the loop, so later
                        // siblings are left uncopied.
                        result = result && (bool)subFolder.Copy(newSubFolder);
                        if (!result) break;
                    }
                    return result;
                }

                return false;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }


        public override IUploader CreateUploader(Stream buffer, String remotefilename, long size, DateTime creationTime, DateTime lastWriteTime, String hash = "")
        {
            // The lock makes the null check and Refresh run one thread at a time on this folder. A
            // second caller then finds the listing the first one loaded.
            lock (this)
            {
                // refresh if it is not done
                if (Files == null) Refresh();
            }

            return new ResumableUploader(this, buffer, remotefilename, size, creationTime, lastWriteTime, hash);
        }
        #endregion

        #region Misc

        public override void OpenInWebBrowser()
        {
            // Does nothing when no web view link was parsed. Any failure to start the handler is
            // ignored.
            if (String.IsNullOrEmpty(url)) return;
            try
            {
                Process.Start(url);
            }
            catch
            {
            }
        }

        public override String GetShareLink()
        {
            try
            {
                Dictionary<String, Object> resultDes;

                // check if there is already a sharelink generated for the file
                String response = ((CloudProviderGoogleDrive)(this.CloudProvider)).SendGet(CloudProviderGoogleDrive.BASE_URI + @"files/" + this.Id + @"/permissions", false);

                JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                Dictionary<String, Object> resultList = serializer.Deserialize<Dictionary<String, Object>>(response);
                ArrayList itemsList = CloudProviderGoogleDrive.ToArrayList(resultList["files"]);
                foreach (Object r in itemsList)
                {
                    resultDes = (Dictionary<String, Object>)r;
                    // A permission counts as a share link only when it gives the role "reader" to
                    // the type "anyone". The link returned is webContentLink if set, else the web
                    // view link.
                    if (resultDes.ContainsKey("role") && (String)resultDes["role"] == "reader" && resultDes.ContainsKey("type") && (String)resultDes["type"] == "anyone")
                    {
                        if (!String.IsNullOrEmpty(webContentLink))
                        {
                            return webContentLink;
                        }
                        else if (!String.IsNullOrEmpty(url))
                        {
                            return url;
                        }
                    }
                }

                // no shared link found for this item, create a newone
                String body = @"{ 'role' : 'reader', 'type' : 'anyone', 'value' : '', 'withLink' : true}";
                response = ((CloudProviderGoogleDrive)(this.CloudProvider)).SendRequestWithRetry(CloudProviderGoogleDrive.BASE_URI + @"files/" + this.Id + @"/permissions", "POST", body, false);
                resultDes = serializer.Deserialize<Dictionary<String, Object>>(response);
                if (resultDes.ContainsKey("role") && (String)resultDes["role"] == "reader" && resultDes.ContainsKey("type") && (String)resultDes["type"] == "anyone")
                {
                    if (!String.IsNullOrEmpty(webContentLink))
                    {
                        return webContentLink;
                    }
                    else if (!String.IsNullOrEmpty(url))
                    {
                        return url;
                    }
                }
            }
            catch
            {
                // Any error yields an empty string, as does the case where no cached link exists.
                return "";
            }

            return "";
        }

        public override List<PropertiesPage> GetPropertiesPages()
        {
            List<PropertiesPage> pages = new List<PropertiesPage>();

            // Returns a single page, the collaborators view for this folder, titled with the
            // localized "Collaborators" string.
            CollaboratorsPropertiesPage r = new CollaboratorsPropertiesPage(Utils.GetGlobalizationString("Collaborators"), new CollaboratorsPageView(this));
            pages.Add(r);

            return pages;
        }

        #endregion


        /// <summary>
        /// Uses the same rule as Parse: the id of the first entry in "parents", or null when the
        /// key is absent or the list is empty.
        /// </summary>
        private static string getParent(Dictionary<string, object> item)
        {
            if (item.ContainsKey("parents"))
            {
                ArrayList parentsArray = CloudProviderGoogleDrive.ToArrayList(item["parents"]);

                // retrieve first parent if he exist, otherwise null-> root folder
                if (parentsArray.Count > 0)
                {
                    Dictionary<String, Object> firstFolder = (Dictionary<String, Object>)parentsArray[0];
                    return (String)firstFolder["id"];
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same test as ParseItem's folder branch, so the ids queued for the next batch
        /// are those of the items that become GoogleDriveFolder objects.
        /// </summary>
        private static bool IsFolder(Dictionary<string, object> folderOrFile)
        {
            return (string)folderOrFile["kind"] == "drive#file" && !folderOrFile.Any(keyValue =>
                    keyValue.Key == "appProperties" && (bool)((Dictionary<String, Object>)keyValue.Value)["airdriveFolder"]
                );
        }

        /// <summary>
        /// Loads the whole subtree below this folder breadth-first. Each round queries the children
        /// of up to 50 folders at once, then hands the results down the tree.
        /// </summary>
        public bool LoadChildrenInBatches()
        {
            // The direct children come from a normal Refresh, and their ids seed the queue.
            if (!Refresh()) return false;

            try
            {
                var folders = new List<String>();
                var results = new Dictionary<String, ArrayList>();

                foreach (var f in base.SubDirectories)
                {
                    folders.Add(f.Id);
                }

                while(folders.Count>0)
                {
                    const int batch_size = 50;
                    // build the query
                    int cptBatch = 0;
                    String query = "(";

                    // Takes up to 50 ids from the front of the queue. Each id gets an empty result
                    // list and a clause in the query. For example, the ids a and b give
                    // "('a'+in+parents+or+'b'+in+parents)".
                    for (; cptBatch < batch_size && folders.Count > 0; ++cptBatch)
                    {
                        results.Add(folders[0], new ArrayList());
                        if (query.Length > 1) query += "+or+";
                        query = query + "'" + folders[0] + "'+in+parents";
                        folders.RemoveAt(0);
                    }
                    query += ")";
                    String fields = "files(*)";

                    var resultQuery = ((CloudProviderGoogleDrive)(this.CloudProvider)).SendGet(CloudProviderGoogleDrive.BASE_URI + @"files/?q=" + query + @"&fields=" + fields + @"&supportsAllDrives=true&includeItemsFromAllDrives=true", false);
                    var serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                    var resultDes = serializer.Deserialize<Dictionary<String, Object>>(resultQuery);

                    ArrayList itemsList = new ArrayList();
                    if (resultDes.ContainsKey("files"))
                    {
                        itemsList = CloudProviderGoogleDrive.ToArrayList(resultDes["files"]);
                    }

                    // next page iteration
                    while (resultDes.ContainsKey("nextPageToken"))
                    {
                        String nextPage = resultDes["nextPageToken"] as String;
                        resultQuery = ((CloudProviderGoogleDrive)(this.CloudProvider)).SendGet(nextPage, true);
                        resultDes = serializer.Deserialize<Dictionary<String, Object>>(resultQuery);
                        ArrayList items = CloudProviderGoogleDrive.ToArrayList(resultDes["files"]);
                        itemsList.AddRange(items);
                    }

                    foreach (Dictionary<String, Object> item in itemsList)
                    {
                        // An item is filed under its first parent, and only if that parent was in
                        // this batch. Items whose first parent is another id are not filed.
                        string p = getParent(item);
                        if (results.ContainsKey(p)) {
                            results[p].Add(item);
                        }
                        // Folder items found in this round are queued, so their own children are
                        // fetched in a later round.
                        if (IsFolder(item)) {
                            folders.Add((string)item["id"]);
                        }
                    }

                    // Distribution starts from this folder's direct subfolders, and ParseItems
                    // replaces each matched folder's lists with new objects. It must run before
                    // results is cleared, and the next round reaches those new objects through the
                    // tree.
                    foreach (var ff in SubDirectories)
                    {
                        ((GoogleDriveFolder)ff).DistributeChildren(results);
                    }
                    results.Clear();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Walks the cached tree depth-first. Any folder whose id appears in the results has its
        /// children replaced with the parsed items, and the walk continues into its subfolders.
        /// </summary>
        internal void DistributeChildren(Dictionary<string, ArrayList> results)
        {
            if (results.ContainsKey(Id))
            {
                ParseItems(results[Id]);
            }

            if (this.SubDirectories != null)
                foreach (var sf in this.SubDirectories)
                {
                    (sf as GoogleDriveFolder).DistributeChildren(results);
                }
        }
    }
}
