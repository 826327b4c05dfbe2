/*
 * Represents one folder of a remote Dropbox-style store and keeps it in step with a web API. Each
 * operation builds a WebClient, adds an authorization header from the provider, calls one
 * endpoint, and deserializes the JSON reply into a property dictionary. LoadProperties turns that
 * dictionary into Id, Name, Parent_Id, times and size. Rename and Move then call UpdatePaths so
 * cached children get new ids. Refresh re-reads the folder's own properties, then its listing, and
 * ParseFileList turns each listing entry into a child folder or file object.
 */
namespace CloudClientCloudDropBox
{
    using CloudClient.Export;
    using CloudClient.Model;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Web.Script.Serialization;
    using System.Diagnostics;

    class CloudDropBoxFolder : ICloudFolder
    {
        /// <summary>
        /// Suffix that LoadProperties adds to a root-level Name as "Name&lt;label&gt;"; only the
        /// first constructor sets it.
        /// </summary>
        private string rootLabel;

        private List<ICloudFile> cachedFiles;

        /// <summary>
        /// Last property dictionary given to LoadProperties; OpenInWebBrowser reads its "Url" entry
        /// from here.
        /// </summary>
        private Dictionary<string, object> itemProperties;
        /// <summary>
        /// Stores id, provider and label without any network call, so Name and the other properties
        /// stay unset until a Refresh loads them.
        /// </summary>
        public CloudDropBoxFolder(string id, string label, CloudClientCloudDropBox.CloudProviderDropBox provider)
        {
            _Parent = null;
            CloudProvider = provider;
            Id = id;
            rootLabel = label;
        }

        /// <summary>
        /// Unlike the label constructor, this one fetches properties over the network at once, so
        /// it can throw the wrapped exception from ReadProperties.
        /// </summary>
        public CloudDropBoxFolder(string id, CloudClientCloudDropBox.CloudProviderDropBox provider)
        {
            _Parent = null;
            CloudProvider = provider;
            Id = id;
            ReadProperties();
        }

        /// <summary>
        /// The parent must be a CloudDropBoxFolder, because the provider is taken from it by a
        /// cast; any other ICloudFolder throws InvalidCastException.
        /// </summary>
        public CloudDropBoxFolder(Dictionary<string, object> properties, ICloudFolder parent)
        {
            _Parent = parent;
            CloudProvider = ((CloudDropBoxFolder)parent).CloudProvider;
            LoadProperties(properties);
        }

        public CloudDropBoxFolder(Dictionary<string, object> properties, CloudClientCloudDropBox.CloudProviderDropBox provider)
        {
            _Parent = null;
            CloudProvider = provider;
            LoadProperties(properties);
        }

        public override string FullPath
        {
            get
            {
                // The parent is built lazily on first use, and each level up does a network read.
                // A non-null Parent_Id, even an empty one, is enough to trigger it.
                if (_Parent == null && Parent_Id != null)
                {
                    _Parent = new CloudDropBoxFolder(Parent_Id, (CloudClientCloudDropBox.CloudProviderDropBox)CloudProvider);
                }
                return (_Parent != null) ? _Parent.FullPath + "/" + Name : Name;
            }
        }

        private void LoadProperties(Dictionary<string, object> properties)
        {
            itemProperties = properties;
            // Id is the full slash-separated path, and both Name and Parent_Id are cut from it.
            // For example, "/Photos/2020" gives Name "2020" and Parent_Id "/Photos", while
            // "/Photos" gives Parent_Id "".
            Id = (string)properties["Path"];
            if (Id == "/")
            {
                Name = "Dropbox";
                Parent_Id = null;
            }
            else
            {
                Name = Id.Substring(Id.LastIndexOf("/") + 1);
                Parent_Id = Id.Substring(0, Id.LastIndexOf("/"));
            }
            if (properties.ContainsKey("Mtime"))
            {
                DateTime time;
                // The reply carries only "Mtime", so the created and updated times get the same
                // value. If parsing fails, TryParse leaves DateTime.MinValue.
                DateTime.TryParse((string)properties["Mtime"], null, DateTimeStyles.RoundtripKind, out time);
                CreatedTime = time;
                DateTime.TryParse((string)properties["Mtime"], null, DateTimeStyles.RoundtripKind, out time);
                UpdatedTime = time;
            }
            if (properties.ContainsKey("Size"))
            {
                Size = long.Parse(properties["Size"].ToString());
            }
            // Top-level entries have an empty Parent_Id. Their Name is replaced by the label form
            // if a label exists; otherwise it is replaced by the name of the folder the provider
            // returns for this Id, when that result is not null.
            if (Parent_Id == null || Parent_Id.Length == 0)
            {
                if (rootLabel != null)
                {
                    Name = Name + "<" + rootLabel + ">";
                    return;
                }
                ICloudFolder rootFolder = ((CloudClientCloudDropBox.CloudProviderDropBox)CloudProvider).FKKMEIOEMAMDLEONCFGLBMEDHDIJAELIELKG(Id);
                if (rootFolder != null)
                {
                    Name = rootFolder.Name;
                }
            }
        }

        /// <summary>
        /// When no lists are given, the entry goes straight into this folder's own SubDirectories
        /// or Files. The "IsFolder" entry must exist and be a bool, or the cast throws.
        /// </summary>
        private void AddItem(Dictionary<string, object> folderOrFile, List<ICloudFolder> folders = null, List<ICloudFile> files = null)
        {
            if (folders == null)
            {
                folders = SubDirectories;
            }
            if (files == null)
            {
                files = Files;
            }
            if ((bool)folderOrFile["IsFolder"])
            {
                var folder = new CloudDropBoxFolder(folderOrFile, this);
                folders.Add(folder);
                return;
            }
            var file = new JBGLNPMLMIHOJDEDGLEFOJCLHMKBHBKKOPEL(folderOrFile, this);
            files.Add(file);
        }

        private void ParseFileList(string json)
        {
            // MaxJsonLength is raised so large listings do not exceed the serializer's default
            // size limit.
            var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(json);
            var folders = new List<ICloudFolder>();
            var files = new List<ICloudFile>();
            // A reply with no "file_info" key still replaces both child lists with empty ones, so
            // stale children are not kept.
            if (!result.ContainsKey("file_info"))
            {
                SubDirectories = folders;
                Files = files;
                return;
            }
            var entries = (System.Collections.ArrayList)result["file_info"];
            Dictionary<string, object> properties;
            foreach (var entry in entries)
            {
                properties = (Dictionary<string, object>)entry;
                AddItem(properties, folders, files);
            }
            // Children are gathered into fresh lists first and handed over together at the end, so
            // an exception part way through leaves the old lists in place.
            SetSubDirectories(folders);
            SetFiles(files);
        }

        private void ReadProperties()
        {
            var client = new WebClient();
            var response = "";
            try
            {
                // Id is the folder path, and the provider's static helper turns it into the URL
                // segment.
                string path = Id;
                client.Headers.Add("X-Dropbox-Authorization", "UIDT " + ((CloudClientCloudDropBox.CloudProviderDropBox)CloudProvider).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL());
                response = client.DownloadString("https://rapi.cloudservice.example/v1/dropbox/file_property/" + CloudClientCloudDropBox.CloudProviderDropBox.PMKAGFKCCONCMINGFDKLDJIHCBJPFHIHAJEL(path));
                var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                var properties = serializer.Deserialize<Dictionary<string, object>>(response);
                LoadProperties(properties);
            }
            catch (Exception ex)
            {
                var error = new Exception("Can not read Properties for file", ex);
                throw error;
            }
        }

        public override bool Refresh()
        {
            string response = "";
            try
            {
                // Pumps pending UI messages and pauses 100 ms before the blocking requests.
                // Because of this, the method expects to run on a thread with a Windows Forms
                // message loop.
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(100);
                // Properties are read before the listing, so a changed Id is already in place when
                // the listing URL is built from it.
                ReadProperties();
                response = new WebClient { Headers = { { "X-Dropbox-Authorization", "UIDT " + ((CloudClientCloudDropBox.CloudProviderDropBox)CloudProvider).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL() } } }.DownloadString("https://rapi.cloudservice.example/v1/dropbox/file_list/" + CloudClientCloudDropBox.CloudProviderDropBox.PMKAGFKCCONCMINGFDKLDJIHCBJPFHIHAJEL(Id));
                ParseFileList(response);
            }
            catch
            {
                Log.Instance.DoLog(Log.LogImportance.Medium, "Failed to refresh directory: " + (Name != null ? Name : ""));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds this folder's Id from its parent's Id and then recurses into all cached
        /// children. TrimEnd stops a double slash under the root: parent "/" and Name "Docs" give
        /// "/Docs". Each file is updated through its own method.
        /// </summary>
        internal void UpdatePaths()
        {
            Parent_Id = Parent.Id;
            Id = Parent.Id.TrimEnd('/') + "/" + Name;
            if (Files != null)
            {
                for (int j = 0; j < Files.Count; j++)
                {
                    ((JBGLNPMLMIHOJDEDGLEFOJCLHMKBHBKKOPEL)Files[j]).IPHILIFHOGEMHIHEOGAACPAGKHHNANBJFADE();
                }
            }
            if (SubDirectories != null)
            {
                for (int k = 0; k < SubDirectories.Count; k++)
                {
                    ((CloudDropBoxFolder)SubDirectories[k]).UpdatePaths();
                }
            }
        }

        public override bool Rename(string newName)
        {
            // Folders without a known parent object, including the root and folders built from an
            // id alone, cannot be renamed.
            if (_Parent == null)
            {
                return false;
            }
            var client = new WebClient();
            try
            {
                // Only the last path segment changes: "/A/B" renamed to "C" becomes "/A/C".
                string newId = Id.Substring(0, Id.LastIndexOf("/")) + "/" + newName;
                string query = "?from_path=" + CloudClientCloudDropBox.CloudProviderDropBox.PMKAGFKCCONCMINGFDKLDJIHCBJPFHIHAJEL(Id) + "&to_path=" + CloudClientCloudDropBox.CloudProviderDropBox.PMKAGFKCCONCMINGFDKLDJIHCBJPFHIHAJEL(newId);
                client.Headers.Add("X-Dropbox-Authorization", "UIDT " + ((CloudClientCloudDropBox.CloudProviderDropBox)CloudProvider).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL());
                string response = client.DownloadString("https://rapi.cloudservice.example/v1/dropbox/move/" + query);
                var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                Dictionary<string, object> properties = serializer.Deserialize<Dictionary<string, object>>(response);
                // The server's reply is taken as the new state. UpdatePaths then pushes the new
                // path down to any cached children.
                LoadProperties(properties);
                UpdatePaths();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool Move(ICloudFolder destination)
        {
            if (_Parent == null)
            {
                return false;
            }
            // Moving into the current parent is refused as a no-op. The comparison is by
            // reference, so a different object for the same folder does not match.
            if (destination == Parent)
            {
                return false;
            }
            var client = new WebClient();
            try
            {
                string query = "?from_path=" + CloudClientCloudDropBox.CloudProviderDropBox.PMKAGFKCCONCMINGFDKLDJIHCBJPFHIHAJEL(Id) + "&to_path=" + CloudClientCloudDropBox.CloudProviderDropBox.PMKAGFKCCONCMINGFDKLDJIHCBJPFHIHAJEL(destination.Id + "/" + Name);
                client.Headers.Add("X-Dropbox-Authorization", "UIDT " + ((CloudClientCloudDropBox.CloudProviderDropBox)CloudProvider).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL());
                string response = client.DownloadString("https://rapi.cloudservice.example/v1/dropbox/move/" + query);
                var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                Dictionary<string, object> properties = serializer.Deserialize<Dictionary<string, object>>(response);
                LoadProperties(properties);
                // Cached child lists on both sides are edited by hand so the tree stays right
                // without a Refresh. A list that has not been loaded (null) is left untouched.
                if (_Parent != null && _Parent.SubDirectories != null)
                {
                    _Parent.SubDirectories.Remove(this);
                }
                // The parent must be changed before UpdatePaths, since new ids are built from it.
                _Parent = destination;
                if (destination.SubDirectories != null)
                {
                    destination.SubDirectories.Add(this);
                }
                UpdatePaths();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool CreateSubfolder(string name)
        {
            // A name already present in the cached children counts as success, and no request is
            // sent.
            if (GetSubfolderByName(name) != null)
            {
                return true;
            }
            var client = new WebClient();
            try
            {
                string query = "?path=" + CloudClientCloudDropBox.CloudProviderDropBox.PMKAGFKCCONCMINGFDKLDJIHCBJPFHIHAJEL(Id.TrimEnd('/') + "/" + name);
                client.Headers.Add("X-Dropbox-Authorization", "UIDT " + ((CloudClientCloudDropBox.CloudProviderDropBox)CloudProvider).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL());
                string response = client.DownloadString("https://rapi.cloudservice.example/v1/dropbox/create_folder/" + query);
                var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                Dictionary<string, object> properties = serializer.Deserialize<Dictionary<string, object>>(response);
                // The created entry from the reply joins this folder's own cached lists through
                // the null-list defaults of AddItem.
                AddItem(properties, null, null);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool Delete()
        {
            if (_Parent == null)
            {
                return false;
            }
            var client = new WebClient();
            try
            {
                client.Headers.Add("X-Dropbox-Authorization", "UIDT " + ((CloudClientCloudDropBox.CloudProviderDropBox)CloudProvider).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL());
                client.DownloadString("https://rapi.cloudservice.example/v1/dropbox/folder_delete/" + CloudClientCloudDropBox.CloudProviderDropBox.PMKAGFKCCONCMINGFDKLDJIHCBJPFHIHAJEL(Id));
                // After the server delete succeeds, the folder is dropped from the parent's cached
                // children if that list is loaded.
                if (_Parent != null && _Parent.SubDirectories != null)
                {
                    _Parent.SubDirectories.Remove(this);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        internal bool HasSubfolder(string name)
        {
            ICloudFolder folder = GetSubfolderByName(name);
            return (folder != null);
        }

        internal bool HasFile(string name)
        {
            ICloudFile file = GetFileByName(name);
            return (file != null);
        }

        public override bool Copy(ICloudFolder destination)
        {
            try
            {
                // Child lists are loaded first if missing. Refresh's own result is ignored, and a
                // failed Refresh does not stop the copy.
                if (Files == null || SubDirectories == null)
                {
                    Refresh();
                }
                var client = new WebClient();
                string query = "?from_path=" + CloudClientCloudDropBox.CloudProviderDropBox.PMKAGFKCCONCMINGFDKLDJIHCBJPFHIHAJEL(Id) + "&to_path=" + CloudClientCloudDropBox.CloudProviderDropBox.PMKAGFKCCONCMINGFDKLDJIHCBJPFHIHAJEL(destination.Id + "/" + Name);
                client.Headers.Add("X-Dropbox-Authorization", "UIDT " + ((CloudClientCloudDropBox.CloudProviderDropBox)CloudProvider).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL());
                // The copy runs on the server under destination path plus this folder's Name. The
                // destination is then refreshed so its cache shows the new entry.
                client.DownloadString("https://rapi.cloudservice.example/v1/dropbox/file_copy/" + query);
                destination.Refresh();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override IUploader CreateUploader(Stream stream, string name, long length, DateTime createdTime, DateTime updatedTime, string mimeType = "")
        {
            // Files is loaded first so uploaders created here work on a folder with a populated
            // file list.
            if (Files == null)
            {
                Refresh();
            }

            // Uploads under 1048576 bytes (1 MiB) use the single-request uploader; larger ones use
            // the chunked uploader. For example, 500000 bytes goes to CloudDropBoxUploader and
            // 2000000 bytes to the chunk uploader, which alone receives mimeType.
            if (length < 1048576)
            {
                CloudDropBoxUploader uploader = new CloudDropBoxUploader(this, stream, name, length, createdTime, updatedTime);
                return uploader;
            }
            CloudDropBoxChunkUploader chunkUploader = new CloudDropBoxChunkUploader(this, stream, name, length, createdTime, updatedTime, mimeType);
            return chunkUploader;
        }

        public override void OpenInWebBrowser()
        {
            try
            {
               // Any failure is swallowed, including a folder whose properties were never loaded
               // (itemProperties still null) or a reply without "Url".
               string url = itemProperties["Url"] as string;
               Process.Start(url);
            }
            catch
            {
            }
        }

        public override string GetShareLink()
        {
            try
            {
                var client = new WebClient();
                client.Headers.Add("X-Dropbox-Authorization", "UIDT " + ((CloudClientCloudDropBox.CloudProviderDropBox)CloudProvider).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL());
                // The share link is requested by POSTing an empty body. An empty string is
                // returned when the reply has no "Url" or the call fails, so callers can't tell
                // these cases apart.
                string response = client.UploadString("https://rapi.cloudservice.example/v1/dropbox/sharelink" + Id, "");
                var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(response);
                if (result.ContainsKey("Url"))
                {
                    return (string)result["Url"];
                }
                return "";
            }
            catch
            {
                return "";
            }
        }
    }
}
