using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Net;
using System.Text;
using System.IO;
using CloudClient.Model;
using CloudClient.Export;
using System.Diagnostics;
using CloudClientOneDriveForBusiness;
using System.Globalization;
using OneDriveForBusiness.Items;
using CollaboratorsView;

namespace OneDriveBusinessFolders
{
    ///<summary>Folder</summary>
    class OneDriveFolder : ICloudFolder
    {
        //////////////////////////////
        //OneDrive specific object.
        //extension of the object with oData properties
        private string odPath = null;
        
        /// <summary>
        /// OneDriveProperties - Dictionnary
        /// Any oneDrive properties in a complete Item given in Json, readed by the OneDrive client (using JavaScriptSerializer)
        /// Allow to create a node without needing to call the API more than once when browing.
        /// </summary>
        internal Dictionary<string, object> GetProperties()
        {
            return oneDriveProperties;
        }
        private Dictionary<string, object> oneDriveProperties = null;
        /// <summary>
        /// The unique ODPath of the node.
        /// </summary>
        public string GetDriveName() {
            return odPath;
        }
        private bool isShared;
        public override bool IsShared { get { return isShared; } }
        #region ICloudItem Members
        /// <summary>
        /// Copy the content of an object to the present object, allowing reload or duplicating without having to recreate a new object.
        /// </summary>
        /// <param name="item"></param>
        public override void CopyFrom(ICloudItem item)
        {
            base.CopyFrom(item);
            // item must be a OneDriveFolder, otherwise the cast yields null and this throws. The
            // property dictionary is shared by reference, not copied.
            oneDriveProperties = (item as OneDriveFolder).GetProperties();
            isShared = (item as OneDriveFolder).IsShared;
            odPath = (item as OneDriveFolder).GetDriveName();
        }


        #endregion

        /// <summary>
        /// Create a node objet containing a cloud folder. Does not try to verify the existence of the folder.
        /// </summary>
        /// <param name="id">ID of the folder (se "Id" in ICloudItem)</param>
        /// <param name="path">ODPath of the folder (see FullPath in IFileSystemItem)</param>
        /// <param name="provider">The provider object</param>
        public OneDriveFolder(string id, string path, CloudProviderOneDriveForBusiness provider)
        {
            Stubs.EmptyHost.DoNothing();
            _Parent = null;
            base.CloudProvider = provider;
            Id = id;
            odPath = path;
        }
        /// <summary>
        /// Createa a node containing a existing cloud folder. It will download all the information and metadata before returning
        /// </summary>
        /// <param name="id">ID of the folder (see "Id" in ICloudItem)</param>
        /// <param name="provider">A provider object</param>
        public OneDriveFolder(string id, CloudProviderOneDriveForBusiness provider)
        {
            Stubs.EmptyHost.DoNothing();
            _Parent = null;
            base.CloudProvider = provider;
            Id = id;
            // This constructor calls the API before returning, unlike the ones that take a path or
            // a property set.
            Refresh();
        }
        /// <summary>
        /// Create a node object from a set of properties provided by the OneDrive API
        /// </summary>
        /// <param name="properties">The oneDrive properties set of the folder</param>
        /// <param name="parent">The parent of the folder</param>
        public OneDriveFolder(Dictionary<string, object> properties, ICloudFolder parent)
        {
            Stubs.EmptyHost.DoNothing();
            _Parent = parent;
            base.CloudProvider = parent.CloudProvider;
            FillProperties(properties);
        }
        /// <summary>
        /// create a folder object from a set of properties provided bythe OneDrive API
        /// </summary>
        /// <param name="properties">The oneDrive properties set of the folder</param>
        /// <param name="provider">The cloud provider of the object</param>
        public OneDriveFolder(Dictionary<string, object> properties, CloudProviderOneDriveForBusiness provider)
        {
            Stubs.EmptyHost.DoNothing();
            _Parent = null;
            base.CloudProvider = provider;
            FillProperties(properties);
        }

        /// <summary>
        /// Generate the ODPath of the folder. (ex : "/drives/##############/root:/folder/subfolder")
        /// </summary>
        internal string BuildItemPath()
        {
            // A shared item stored in another drive is addressed through its remoteItem id and
            // that item's own driveId, so calls reach the source item and not the local entry.
            // remoteItem must hold "id" and parentReference.driveId, or a KeyNotFoundException is
            // thrown.
            if (oneDriveProperties != null && oneDriveProperties.ContainsKey("remoteItem"))
            {
                Dictionary<string, object> remoteItem = oneDriveProperties["remoteItem"] as Dictionary<string, object>;
                string itemId = remoteItem["id"] as string;
                string driveId = (remoteItem["parentReference"] as Dictionary<string, object>)["driveId"] as string;
                return "/drives/" + driveId + "/items/" + itemId;
            }
            if (oneDriveProperties != null)
            if (oneDriveProperties.ContainsKey("shared"))
            {
                if (oneDriveProperties.ContainsKey("parentReference"))
                {
                    string driveId = (oneDriveProperties["parentReference"] as Dictionary<string, object>)["driveId"] as string;
                    // The shared facet without remoteItem keeps the folder's own Id but uses the
                    // drive named in parentReference.
                    return "/drives/" + driveId + "/items/" + Id;
                }
                return "/drives/me/items/" + Id;
            }
            // Default form, e.g. Id "ABC" gives "/drives/me/items/ABC".
            return "/drives/me/items/" + Id;
        }
        #region IFileSystemItem Members

        /// <summary>
        /// Compile and get the full path of the current folder
        /// </summary>
        public override string FullPath
        {
            get
            {
                // A missing parent is built from Parent_Id with the loading constructor, so
                // reading FullPath can make a network call for each unloaded ancestor. The chain
                // stops at an item with no Parent_Id.
                if (_Parent == null && Parent_Id != null)
                {
                    _Parent = new OneDriveFolder(Parent_Id, ((CloudProviderOneDriveForBusiness)CloudProvider));
                }
                if (_Parent != null)
                    return _Parent.FullPath + "/" + Name;
                return Name;


            }
        }






        #endregion

        /// <summary>
        /// Fill the folder objet with the oneDrive property set provided
        /// </summary>
        private void FillProperties(Dictionary<string, object> d)
        {
            oneDriveProperties = d;
            // "name", "id", "createdDateTime" and "lastModifiedDateTime" must be present, or the
            // lookup throws.
            Name = (string)d["name"];
            Id = (string)d["id"];
        
            // When parentReference is absent, Parent_Id keeps its previous value. It becomes null
            // only when parentReference has no id.
            if (d.ContainsKey("parentReference"))
            {
                Dictionary<string, object> oParentReference = (Dictionary<string, object>)d["parentReference"];
                if (oParentReference.ContainsKey("id"))
                {
                    Parent_Id = oParentReference["id"] as string;
                }
                else
                {
                    Parent_Id = null;
                }
            }
            DateTime date;
            // If parsing fails, TryParse sets date to DateTime.MinValue, which is then stored.
            DateTime.TryParse((string)d["createdDateTime"], null, DateTimeStyles.RoundtripKind, out date);
            CreatedTime = date;
            DateTime.TryParse((string)d["lastModifiedDateTime"], null, DateTimeStyles.RoundtripKind, out date);
            UpdatedTime = date;

            if (d.ContainsKey("size"))
            {
                // Parsed through ToString because the deserializer may return the number as int,
                // long or decimal.
                Size = long.Parse(d["size"].ToString());
            }
            isShared = d.ContainsKey("remoteItem") || d.ContainsKey("shared");
        }

        /// <summary>
        /// Populate the folder object with a subfolder or a file and add it the list of subfolder/subfile. By default, adds the object to the folder's own lists.
        /// </summary>
        /// <param name="folders">If null : the object is added to SubDirectories</param>
        /// <param name="files">If null : the object is added to Files</param>
        private void AddItem(Dictionary<string, object> folderOrFile, List<ICloudFolder> folders = null, List<ICloudFile> files = null)
        {
            if (folders == null) folders = SubDirectories;
            if (files == null) files = Files;
            // The folder facet is checked first, so a local folder is never treated as a remote
            // one.
            if (folderOrFile.ContainsKey("folder"))
            {
                OneDriveFolder f = new OneDriveFolder(folderOrFile, this);
                folders.Add(f);
                return;
            }
            if (folderOrFile.ContainsKey("remoteItem"))
            {
                var obj = folderOrFile["remoteItem"] as Dictionary<string, object>;

                if (obj.ContainsKey("folder"))
                {
                    OneDriveFolder solo = new OneDriveFolder(folderOrFile, this);
                    folders.Add(solo);
                    return;
                }
                OneDriveFile remoteFile = new OneDriveFile(folderOrFile, this);
                files.Add(remoteFile);
            }
            else
            {
                //FILE
                OneDriveFile p = new OneDriveFile(folderOrFile, this);
                files.Add(p);
            }
        }


        /// <summary>
        /// OneDrive : Get and list from the cloud all the items in the present folder
        /// </summary>
        /// <returns></returns>
        public override bool Refresh()
        {
            try
            {
                // Properties are filled before the children URL is built, because BuildItemPath
                // reads remoteItem and shared from them. Swapping these steps would list children
                // from a stale or wrong drive.
                Dictionary<string, object> folderPropertiesJson = ((CloudProviderOneDriveForBusiness)CloudProvider).vt(BuildItemPath() + "/", "Folder.Refresh");
          
                //Updating the properties :
                FillProperties(folderPropertiesJson);

                //getting subfolders and files :
                string sChildrenUrl = BuildItemPath() + "/children";
                folderPropertiesJson = ((CloudProviderOneDriveForBusiness)CloudProvider).vt(sChildrenUrl, "Folder.Refresh");
                // Results go into fresh lists and replace the cached ones only after every page
                // has loaded. A failure on any page ends in the catch, so the previous
                // SubDirectories and Files stay in place.
                List<ICloudFolder> folders = new List<ICloudFolder>();
                List<ICloudFile> files = new List<ICloudFile>();

                //If there is nothing in the folder : we refresh the folders and files list :
                if (!folderPropertiesJson.ContainsKey("value"))
                {
                    SubDirectories = folders;
                    Files = files;
                    return true; // No more items in the folder ! No value found. Cool.
                }

                //Getting all the items:
                ArrayList folderPropertiesJsonArray = CloudProviderOneDriveForBusiness.cx(folderPropertiesJson["value"]);
                bool moreItems = false;

                do
                {
                    //for each item in the folder :
                    foreach (Dictionary<string, object> oFileOrFolder in folderPropertiesJsonArray)
                    {
                        AddItem(oFileOrFolder, folders, files);
                    } //end for each item :
                    // Paging continues while a page carries nextLink or deltaLink, and each later
                    // page must contain "value".
                    moreItems = folderPropertiesJson.ContainsKey("@odata.nextLink") || folderPropertiesJson.ContainsKey("@odata.deltaLink");
                    if (moreItems)
                    {
                        string nextLink;
                        if (folderPropertiesJson.ContainsKey("@odata.nextLink")) nextLink = folderPropertiesJson["@odata.nextLink"] as string;
                        else nextLink = folderPropertiesJson["@odata.deltaLink"] as string;

                        // Later pages are fetched directly from the link, with a bearer token
                        // requested again for each page.
                        using (WebClient given = new WebClient())
                        {
                            given.Encoding = System.Text.Encoding.UTF8;
                            // adding authentification to the web client :
                            given.Headers.Add("Authorization", "Bearer " + ((CloudProviderOneDriveForBusiness)CloudProvider).GN());

                            // http request Json formatted response :
                            string JsonTxt = given.DownloadString(nextLink);

                            JavaScriptSerializer serializer = new JavaScriptSerializer();
                            // Raises the serializer's default limit of 2,097,152 characters so a
                            // large page of children can still be parsed.
                            serializer.MaxJsonLength = int.MaxValue;
                            folderPropertiesJson = serializer.Deserialize<Dictionary<string, object>>(JsonTxt);
                            folderPropertiesJsonArray = (ArrayList)folderPropertiesJson["value"];
                        }
                    }

                } while (moreItems == true);

                SetSubDirectories(folders);
                SetFiles(files);


            }
            catch (Exception exception)
            {
                Log.Instance.DoLog(Log.LogImportance.error, "Cannot load path " + Name + " : " + exception.Message);
                return false;
            }
            return true;
        }





        /// <summary>
        /// OneDrive : Renaming a folder
        /// </summary>
        /// <param name="sName">Name of the folder</param>
        public override CloudResult Rename(string sName)
        {
            // A folder with no parent, such as the root, is never renamed.
            if (_Parent == null) return (CloudResult)false;
            {
                try
                {
                    sName = '"' + sName + '"';
                    // Produces, e.g. for Docs: {"name" : "Docs", "folder": { } }.
                    string sContentFolder = "{\"name\" : " + sName + ", \"folder\": { } }";
                    Dictionary<string, object> folderPropertiesJson = ((CloudProviderOneDriveForBusiness)CloudProvider).Gk(BuildItemPath(),
                                                                                                                sContentFolder,
                                                                                                                "PATCH");
                    //Updating the properties :
                    FillProperties(folderPropertiesJson);

                    return (CloudResult)true;
                }
                catch (Exception e)
                {
                    return new CloudResultError(e.Message);
                }
            }

        }

        /// <summary>
        /// OneDrive : Moving a folder
        /// </summary>
        /// <param name="folder">Path to the new folder parent of the current one.</param>
        public override CloudResult Move(ICloudFolder folder)
        {
            if (_Parent == null) return (CloudResult)false;
            // Moving into the current parent is refused as a no-op. This is a reference
            // comparison.
            if (folder == Parent) return (CloudResult)false;
            {
                try
                {
                    string sContent = "{\"parentReference\": { \"id\" : \"" + folder.Id + "\" }}";
                    Dictionary<string, object> folderPropertiesJson = ((CloudProviderOneDriveForBusiness)CloudProvider).Gk(BuildItemPath(),
                                                                                                                sContent,
                                                                                                                "PATCH");
                    //Updating the properties :
                    FillProperties(folderPropertiesJson);
                    // Cached child lists are changed only after the server accepts the move. A
                    // null list means not loaded yet and is left alone.
                    if (_Parent != null && _Parent.SubDirectories != null)
                        _Parent.SubDirectories.Remove(this);
                    _Parent = folder;
                    if (folder.SubDirectories != null)
                        folder.SubDirectories.Add(this);
                    return (CloudResult)true;
                }
                catch (Exception e)
                {
                    return new CloudResultError(e.Message);
                }
            }
        }

        public override CloudResult CreateSubfolder(string sFolderName)
        {
            // An existing subfolder of that name counts as success, and no request is sent.
            if (GetSubfolderByName(sFolderName) != null)
                return (CloudResult)true;
            try
            {
                string sContent = "{\"name\" : \"" + sFolderName + "\", \"folder\": { } }";
                Dictionary<string, object> folderPropertiesJson = ((CloudProviderOneDriveForBusiness)CloudProvider).Gk(BuildItemPath() + "/children",
                                                                                                            sContent,
                                                                                                            "POST");
                //Adding the subfolder to the folder structure :
                AddItem(folderPropertiesJson);
                return (CloudResult)true;
            }
            catch (Exception e)
            {
                return new CloudResultError(e.Message);
            }
        }

        public override CloudResult Delete()
        {
            if (_Parent == null) return (CloudResult)false;
            {
                try
                {

                    ((CloudProviderOneDriveForBusiness)CloudProvider).Dc(BuildItemPath(), "", "DELETE");
                    // The parent's cached list is updated only after the DELETE call returns
                    // without throwing.
                    if (_Parent != null && _Parent.SubDirectories != null)
                        _Parent.SubDirectories.Remove(this);

                    return (CloudResult)true;
                }
                catch (Exception e)
                {
                    return new CloudResultError(e.Message);
                }
            }
        }
        public override CloudResult Copy(ICloudFolder folder)
        {
            //The OneDrive way to copy a folder : Since it s not async, that s ok.
            try
            {
                // Contents are loaded first if either list has not been loaded.
                if (Files == null || SubDirectories == null)
                    Refresh();
                string sContent = "{\"parentReference\": { \"id\" : \"" + folder.Id + "\" }}";
                Dictionary<string, object> folderPropertiesJson = ((CloudProviderOneDriveForBusiness)CloudProvider).Gk(
                    BuildItemPath() + "/copy",
                    sContent,
                    "POST");
                //Refreshing the target folder :
                folder.Refresh();
                return (CloudResult)true;
            }
            catch (Exception e)
            {
                return new CloudResultError(e.Message);
            }

        }
        /// <summary>
        /// Create an uploader object for managing the upload.
        /// </summary>
        /// <param name="stream">Stream object used for uploading</param>
        /// <param name="size">Size of the stream object</param>
        /// <param name="filename">Name of the file to upload</param>
        /// <param name="creationTime">Creation date of the file</param>
        /// <param name="updateTime">Last update date of the file</param>
        /// <returns></returns>
        public override IUploader CreateUploader(Stream stream, string filename, long size, DateTime creationTime, DateTime updateTime,string localChecksum)
        {
            bool useBigUpload;

            // Contents are loaded before the uploader is created when Files has not been loaded
            // yet.
            if (Files == null)
                Refresh();
            useBigUpload = false;
            if(((CloudProviderOneDriveForBusiness)CloudProvider).ph())
            {
                // 4,194,304 bytes is 4 × 1024 × 1024. A file of exactly that size still uses the
                // simple uploader, because the test is strict.
                if (size > 4194304L)
                useBigUpload = true;
            }
            else
            {
                // Both branches choose the chunked uploader, so any size above 10,485,760 bytes
                // (10 × 1024 × 1024) uses it. 103,809,024 bytes is 99 × 1024 × 1024.
                if (size > 103809024L)
                    useBigUpload = true;
                else if (size > 10485760L)
                    useBigUpload = true;
            }
            if(useBigUpload==false)
                return new global::OneDriveUploads.OneDriveUploader(this, stream, filename, size, creationTime, updateTime);
       
            return new global::App.Uploads.OneDriveUploader(this, stream, filename, size, creationTime, updateTime, localChecksum);
        }

        public override void OpenInWebBrowser()
        {
            string link=oneDriveProperties["webUrl"] as string;
            // Any failure to start the browser is ignored.
            try
            {
                // Open the URL in Web Browser 
                Process.Start(link);
            }
            catch { }
        }

        public override string GetShareLink()
        {
            try
            {
                string Type = "view";
                // Body is {"type":"view"}, asking for a view-only link.
                string content = "{\"type\":\"" + Type + "\"}";
                Dictionary<string, object> folderProperties = ((CloudProviderOneDriveForBusiness)CloudProvider).Gk(BuildItemPath() + "/createLink", content, "POST");
                // The URL is read from link.webUrl in the response. Any failure returns an empty
                // string instead of throwing.
                return (folderProperties["link"] as Dictionary<string, object>)["webUrl"] as string;
            }
            catch
            {
                return "";
            }
        }

        public override List<PropertiesPage> GetPropertiesPages()
        {
            List<PropertiesPage> pages = new List<PropertiesPage>();
            // The sharing page title is looked up by the "U_SHARING" key.
            var pageUsers = new CollaboratorsPropertiesPage(CloudClient.Export.Utils.GetGlobalizationString("U_SHARING"),
                                                                                                  new RoleCollaboratorsPage(this));

            pages.Add(pageUsers);
            return pages;
        }
    }
}
