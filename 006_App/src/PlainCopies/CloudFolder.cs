using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.Script.Serialization;
using CloudClient.Export;
using CloudClient.Model;
using CloudPCloud;

namespace App.Folders
{
    /// <summary>
    /// A folder entry; child folders and files are loaded by listing and held in the cached lists.
    /// </summary>
    class CloudFolder : ICloudFolder
    {
       
        private string parentFolderId;
        private Dictionary<string, object> properties;

        /// <summary>
        /// Creates a folder from its id without contacting the server; name and children stay
        /// unset.
        /// </summary>
        public CloudFolder(string id, string parentId, CloudProviderPCloud provider) : base()
        {
            _Parent = null;
            CloudProvider = provider;

            Id = id;
            parentFolderId = parentId;
        }

        /// <summary>
        /// Loads the folder immediately; network or parse errors propagate from the constructor.
        /// </summary>
        public CloudFolder(string id, CloudProviderPCloud provider) : base()
        {
            _Parent = null;
            CloudProvider = provider;

            Id = id;
            LoadContents();
        }

        public CloudFolder(Dictionary<string, object> metadata, ICloudFolder parent) : base()
        {
            _Parent = parent;
            Parent_Id = parent.Id;
            // The parent is assumed to be this same type, so a different subtype throws
            // InvalidCastException.
            CloudProvider = ((CloudFolder)parent).CloudProvider;
            LoadFromDictionary(metadata);
        }

        public CloudFolder(Dictionary<string, object> metadata, CloudProviderPCloud provider) : base()
        {
            _Parent = null;
            CloudProvider = provider;           
            LoadFromDictionary(metadata);         
        }   

        public override string FullPath
        {
            get
            {
                // Building the parent from its id issues a listing request, once per folder on
                // first path lookup.
                if (_Parent == null && Parent_Id != null)
                {
                    _Parent = new CloudFolder(Parent_Id, (CloudProviderPCloud)CloudProvider);
                }

                if (_Parent != null)
                {
                    return _Parent.FullPath + "/" + Name;
                }
                else
                {
                    return Name;
                }
            }
        }

        private void LoadFromDictionary(Dictionary<string, object> metadata)
        {
            properties = metadata;
            Name = (string)metadata["name"];

            // The root reports its name as "/"; blanking it keeps paths built from "/" + name from
            // starting with a double slash.
            if(Name == "/")
            {
                Name = "";
            }

            // Folders use "folderid" where files use "fileid".
            Id = Convert.ToString(metadata["folderid"]);

            if (metadata.ContainsKey("parentfolderid") && metadata["parentfolderid"] != null)
            {
                Parent_Id = Convert.ToString(metadata["parentfolderid"]);
            }
            else
            {
                Parent_Id = null;
            }

            if (metadata.ContainsKey("created") && metadata.ContainsKey("modified"))
            {
                DateTime time;
                DateTime.TryParse((string)metadata["created"], null, DateTimeStyles.RoundtripKind, out time);
                CreatedTime = time;

                DateTime.TryParse((string)metadata["modified"], null, System.Globalization.DateTimeStyles.RoundtripKind, out time);
                UpdatedTime = time;
            }

            if (metadata.ContainsKey("size"))
            {
                Size = long.Parse(metadata["size"].ToString());
            }
        }

        
        private void LoadContents()
        {
          
            string result = "";
            try
            {
                //No need for recursive, it would download all tree
                result = ((CloudProviderPCloud)CloudProvider).GetMethodResult("listfolder", $"folderid={Id}");
                var serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                var response = serializer.Deserialize<Dictionary<string, object>>(result);
                var metadata = (Dictionary<string, object>)response["metadata"];
                LoadFromDictionary(metadata);

                // Only one level is listed; children get their own listing when refreshed.
                var contents = CloudProviderPCloud.ConvertList(metadata["contents"]);
                SetContents(contents);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private bool SetContents(ArrayList contents)
        {
            try
            {
                var folders = new List<ICloudFolder>();
                var files = new List<ICloudFile>();

                foreach (Dictionary<string, object> obj in contents)
                {
                    // The serializer yields a bool, whose string form is "True".
                    if (Convert.ToString(obj["isfolder"]) == "True")
                    {
                        var folder = new CloudFolder(obj, this);
                        folders.Add(folder);
                    }
                    else
                    {
                        var file = new App.Files.CloudFile(obj, this);
                        files.Add(file);
                    }
                }

                // Both lists are replaced only after every child parsed, so one bad entry keeps
                // the previous lists.
                SetSubDirectories(folders);
                SetFiles(files);
            }
            catch (Exception)
            {
                Log.Instance.DoLog(Log.LogImportance.Error, "Error refreshing pCloud folder " + (Name != null ? Name : ""));
                return false;
            }

            return true;
        }

        

        public override bool Refresh()
        {
            try
            {
                // Locking on the folder serialises refreshes with each other and with the check in
                // CreateUploader.
                lock (this)
                {
                    LoadContents();
                }
            }
            catch (Exception ex)
            {
                Log.Instance.DoLog(Log.LogImportance.Error, "Error refreshing PCLoud folder " + (Name != null ? Name : "") + " " + ex.Message);
                return new CloudResultError(ex.Message);
            }
            return true;
        }

        public override CloudResult Rename(string newName)
        {
            if (_Parent == null)
                return false;

            try
            {
                String value = $"folderid={Id}&toname={HttpUtility.UrlEncode(newName)}";
                string result = ((CloudProviderPCloud)CloudProvider).GetMethodResult("renamefolder", value);
                var serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                var response = serializer.Deserialize<Dictionary<string, object>>(result);

                var metadata = (Dictionary<string, object>)response["metadata"];
                LoadFromDictionary(metadata);
                

                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override CloudResult Move(ICloudFolder destination)
        {
            // The root cannot be moved.
            if (_Parent == null)
                return false;

            if(destination == Parent)
                return false;

            try
            {
                String value = $"folderid={Id}&tofolderid={destination.Id}";
                // A move uses the rename call with a target folder id.
                string result = ((CloudProviderPCloud)CloudProvider).GetMethodResult("renamefolder", value);
                var serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                var response = serializer.Deserialize<Dictionary<string, object>>(result);
                var metadata = (Dictionary<string, object>)response["metadata"];
                LoadFromDictionary(metadata);
                if (_Parent != null && _Parent.SubDirectories != null)
                {
                    _Parent.SubDirectories.Remove(this);
                }
                _Parent = destination;
                if (destination.SubDirectories != null)
                {
                    destination.SubDirectories.Add(this);
                }
                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override CloudResult CreateSubfolder(string name)
        {
            // An existing child with that name counts as success, without a request.
            var pCloudFolder = GetSubfolderByName(name);
            if (pCloudFolder != null)
                return true;
            try
            {
                String value = $"folderid={Id}&name={HttpUtility.UrlEncode(name)}";
                string result = ((CloudProviderPCloud)CloudProvider).GetMethodResult("createfolder", value);
                Dictionary<string, object> response = new JavaScriptSerializer{MaxJsonLength = Int32.MaxValue}.Deserialize<Dictionary<string,object>>(result);
                // The result field is compared as text, so both numeric and string zero match.
                if (Convert.ToString(response["result"]) == "0")
                {
                    response = (Dictionary<string, object>)response["metadata"];
                    CloudFolder Folder = new CloudFolder(response, this);
                    
                    // Adding under the list's lock guards against concurrent additions to the
                    // cached children.
                    lock (SubDirectories)
                    {
                        SubDirectories.Add(Folder);
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        public override CloudResult Delete()
        {
            if (_Parent == null)
                return false;

            try
            {
                String value = $"folderid={Id}";
                // Deletes the whole subtree on the server; success is detected by a text match on
                // the raw JSON spacing.
                if (!((CloudProviderPCloud)CloudProvider).GetMethodResult("deletefolderrecursive", value).Contains("result\": 0"))
                {
                    return false;
                }

                if (_Parent != null && _Parent.SubDirectories != null)
                {
                    _Parent.SubDirectories.Remove(this);
                }

                ((CloudProviderPCloud)CloudProvider).ResetRecycleBin();

                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        internal bool ExistSubfolder(string name)
        {
            return GetSubfolderByName(name) != null;
        }

        public override CloudResult Copy(ICloudFolder destination)
        {
            try
            {
                if (_Parent == null)
                    return false;

                if (destination == Parent)
                    return false;


                // Children must be loaded before they can be copied.
                if (Files == null || SubDirectories == null)
                {
                    Refresh();
                }

                // The destination folder is reused when a child of that name exists, so copies
                // merge into it.
                if (!((CloudFolder)destination).ExistSubfolder(Name))
                {
                    destination.CreateSubfolder(Name);
                }

                ICloudFolder targetFolder = ((CloudFolder)destination).GetSubfolderByName(Name);
                // Without the target subfolder (its creation failed) nothing can be copied.
                if (targetFolder == null)
                    return false;

                // File copy results are ignored; only subfolder results affect the return value.
                foreach (ICloudFile file in Files)    //copy files that are not folders
                {
                    file.Copy(targetFolder);
                }

                bool success = true;

                foreach (CloudFolder node in SubDirectories) //recursive copy folders
                {
                    // Every subfolder is copied, also after a failing one; a non-bool result
                    // throws and becomes an error.
                    success = (bool)node.Copy(targetFolder) && success;
                }

                return success;

            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override IUploader CreateUploader(Stream stream, string name, long size, DateTime created, DateTime modified, string extra = "")
        {
            lock (this)
            {
                // The file list must be loaded before the upload starts; a failed refresh returns
                // null.
                if (Files == null)
                {
                    if (!(bool)Refresh())
                    {
                        return null;
                    }
                }
            }
            return new App.Uploads.PCloudFileUploader(this, stream, name, size, created, modified);
        }

        public override void OpenInWebBrowser()
        {
            // A missing "url" key throws before the try and reaches the caller.
            string url = properties["url"] as string;
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch
            { }
        }

        ///return public link to get
        public override string GetShareLink()
        {
            try
            {
                string param = $"folderid={Id}";
                string result = ((CloudProviderPCloud)CloudProvider).GetMethodResult("getfolderpublink", param);
                Dictionary<string, object> response = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(result);
                string link = response["link"] as string;
                return link;
            }
            catch
            { }

            return "";
        }
    }
}
