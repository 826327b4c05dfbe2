/*
 * Maps one folder of the Yandex disk REST service onto the ICloudFolder model. Each operation
 * builds a query from the folder's Id path and sends it through the provider's SendRequest. It
 * parses the JSON reply with JavaScriptSerializer, then patches the locally cached tree of parent,
 * subfolders and files. Refresh pages through the "resources" listing to rebuild the child lists,
 * while Move and Rename call RebuildPaths so every cached descendant gets its new path. Replies
 * carrying an "href" stand for pending server operations and are polled with WaitForConfirmation,
 * and request failures come back as CloudResultError, false or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using CloudClient.Model;
using CloudYandex;
using CloudClient.Export;
using System.Globalization;
using CloudFiles;
using System.IO;
using Uploads;
using System.Web;

namespace YandexDiskFolders
{
    /// <summary>
    /// CloudProvider Yandex Implementation
    /// </summary>
    /// <remarks>This is the implementation of the "FileSystemItem" of this CloudProvider.
    /// only this implementation should know the specifics of this provider.</remarks>
    internal class YandexFolder : ICloudFolder
    {
        #region Parent calls

        /// <summary>
        /// Set only by the constructor that receives a folder access token.
        /// </summary>
        string accessToken = null; // Folder AccessToken


        #endregion

        #region Properties

        /// <summary>
        /// Public link cached from "public_url" or copied in CopyFrom; while it is non-empty,
        /// GetShareLink returns it without publishing again.
        /// </summary>
        string shareLink;

        public string ReadShareLink() // Yandex Flink
        {
            return shareLink;
        }

        private void WriteShareLink(string link)
        {
            shareLink = link;
        }

        /// <summary>
        /// Builds the path from names by walking up the parents. A missing parent object is created
        /// from Parent_Id through the refreshing constructor, which costs one request per unloaded
        /// ancestor. Example: for Id "/a/b", the parent "/a" is loaded and gets Parent_Id "", so
        /// the walk stops and the result is "a/b".
        /// </summary>
        public override string FullPath
        {
            get
            {
                if (_Parent == null && !string.IsNullOrEmpty(Parent_Id) && Parent_Id != @"/")
                {
                    _Parent = new YandexFolder(Parent_Id, (CloudProviderYandex)CloudProvider);
                }
                if (_Parent != null)
                {
                    return _Parent.FullPath + @"/" + Name;
                }
                return Name;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Does not contact the service, so Name, Parent_Id and the child lists stay unset until
        /// Refresh is called.
        /// </summary>
        public YandexFolder(string id, string folderAccessToken, CloudProviderYandex provider)
        { 
            _Parent = null;
            CloudProvider = (ICloudProvider)provider;
            Id = id;
            accessToken = folderAccessToken;
        }

        /// <summary>
        /// Loads metadata and children immediately with a blocking request; if Refresh fails it
        /// only logs, so the object can be left with just its Id.
        /// </summary>
        public YandexFolder(string id, CloudProviderYandex provider)
        { 
            _Parent = null;
            CloudProvider = (ICloudProvider)provider;
            Id = id;
            // Populate with API data
            Refresh();
        }

        /// <summary>
        /// The parent must be a YandexFolder, because its provider is taken through a direct cast;
        /// the Id comes from the "path" property.
        /// </summary>
        public YandexFolder(Dictionary<string, object> properties, ICloudFolder parent)
        { 
            _Parent = parent;
            CloudProvider = ((YandexFolder)parent).CloudProvider;
            // Populate with API data
            ApplyProperties(properties);
        }

        public YandexFolder(Dictionary<string, object> properties, CloudProviderYandex provider)
        { 
            _Parent = null;
            CloudProvider = (ICloudProvider)provider;
            // Populate with API data
            ApplyProperties(properties);
        }

        /// <summary>
        /// The item is expected to be a YandexFolder, since its share link is read after an
        /// as-cast.
        /// </summary>
        public override void CopyFrom(ICloudItem item)
        {
            base.CopyFrom(item);

            WriteShareLink((item as YandexFolder).ReadShareLink());
        }

        #endregion

        /// <summary>
        /// "name", "path", "created" and "modified" are required keys, while "size" and
        /// "public_url" are optional. Example: path "disk:/a/b" gives Id "/a/b" and Parent_Id "/a";
        /// a top-level "/a" gets Parent_Id "". A path with no "/" makes Substring throw.
        /// </summary>
        private void ApplyProperties(Dictionary<string, object> properties)
        {
            Name = (string)properties[@"name"];
            Id = (string)properties[@"path"];
            if (Id.StartsWith(@"disk:"))
            {
                Id = Id.Substring(5);
            }
            Parent_Id = Id.Substring(0, Id.LastIndexOf(@"/"));

            DateTime v;
            // RoundtripKind keeps the UTC or offset kind of ISO timestamps; an unparsable value
            // leaves v at DateTime.MinValue.
            DateTime.TryParse((string)properties[@"created"], null, DateTimeStyles.RoundtripKind, out v);
            CreatedTime = v;
            DateTime.TryParse((string)properties[@"modified"], null, DateTimeStyles.RoundtripKind, out v);
            UpdatedTime = v;

            if (properties.ContainsKey(@"size"))
            {
                // Parsed through ToString so it works whatever numeric type the serializer
                // produced.
                Size = long.Parse(properties[@"size"].ToString());
            }

            if (properties.ContainsKey(@"public_url"))
            {
                WriteShareLink((string)properties[@"public_url"]);
            }
        }

        /// <summary>
        /// Without explicit lists, entries go straight into the live SubDirectories and Files. An
        /// entry typed "dir" becomes a folder, and any other type becomes a file.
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

            if ((string)folderOrFile[@"type"] == @"dir")
            { // Folder
                YandexFolder folder = new YandexFolder(folderOrFile, this);

                folders.Add(folder);
            }
            else
            { // File
                YandexCloudFile file = new YandexCloudFile(folderOrFile, this);

                files.Add(file);
            }
        }

        /// <summary>
        /// Requests the listing in pages of 1000 and applies the first reply's top-level properties
        /// to this folder. Children are gathered in local lists and swapped in only after every
        /// page succeeds, so a failure leaves the previous lists in place and returns false.
        /// Example: total 2500 reads offsets 0, 1000 and 2000; after the third page offset is 3000,
        /// so the loop ends.
        /// </summary>
        public override bool Refresh()
        {
            var serializer = new JavaScriptSerializer();
            serializer.MaxJsonLength = int.MaxValue;

            List<ICloudFolder> folders = new List<ICloudFolder>();
            List<ICloudFile> files = new List<ICloudFile>();

            int offset = 0;
            int limit = 1000;
            bool propertiesLoaded = false;
            try
            {
                bool hasMore;
                do
                {
                    string response = (CloudProvider as CloudProviderYandex).SendRequest(@"resources", @"?offset=" + offset + @"&limit=" + limit + @"&path=" + HttpUtility.UrlEncode(Id), @"GET");

                    Dictionary<string, object> dictionary = serializer.Deserialize<Dictionary<string, object>>(response);
                    if (!propertiesLoaded)
                    {
                        ApplyProperties(dictionary);
                        propertiesLoaded = true;
                    }

                    // A reply without "_embedded" throws here and is reported by the catch as a
                    // failed refresh.
                    dictionary = (dictionary["_embedded"] as Dictionary<string, object>);
                    if (!dictionary.ContainsKey(@"items"))
                    {
                        // With no "items" the loop ends, but whatever was collected so far is
                        // still stored below.
                        break;
                    }
                    foreach (Dictionary<string, object> current in CloudProviderYandex.AsArrayList(dictionary["items"]))
                    {
                        AddItem(current, folders, files);
                    }
                    // Assumes the serializer returns "total" as an int; any other type makes the
                    // cast throw.
                    int total = (int)dictionary["total"];
                    offset += limit;
                    hasMore = (total > offset);
                }
                while (hasMore);
                SetSubDirectories(folders);
                SetFiles(files);
                return true;
            }
            catch (Exception ex)
            {
                Log.Instance.DoLog(Log.LogImportance.FAULT, @"Refreshing folder " + ((Name != null) ? Name : "") + @" - Error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A subfolder with that name already in the cached list counts as success without
        /// contacting the service; bool results convert to CloudResult implicitly.
        /// </summary>
        public override CloudResult CreateSubfolder(string name)
        {
            if (GetSubfolderByName(name) != null)
            {
                return true;
            }

            try
            {
                string response = (CloudProvider as CloudProviderYandex).SendRequest(@"resources", @"?path=" + HttpUtility.UrlEncode(CloudProviderYandex.CombineUrl(Id, name)), @"PUT");

                var serializer = new JavaScriptSerializer();
                serializer.MaxJsonLength = int.MaxValue;

                // The service answers a successful creation with a link object, so the presence of
                // "href" is the success test.
                bool returnValue = serializer.Deserialize<Dictionary<string, object>>(response).ContainsKey(@"href");

                if (returnValue == true)
                {
                    // Reloads the whole listing so the new folder appears in SubDirectories.
                    Refresh();
                }
                return returnValue;

            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override IUploader CreateUploader(Stream stream, string fileName, long size, DateTime createdTime, DateTime updatedTime, string extra = "")
        {
            // Loads the listing first if it has never been loaded; the extra argument is not
            // passed to the uploader.
            if (Files == null) Refresh();

            return new YandexUploader(this, stream, fileName, size, createdTime, updatedTime);
        }

        /// <summary>
        /// An empty reply means the deletion finished at once. A reply with "href" is a pending
        /// operation, polled until the service confirms it. On success the folder is dropped from
        /// its parent's cached subfolders.
        /// </summary>
        public override CloudResult Delete()
        {
            bool succeeded = false;
            try
            {
                string response = (CloudProvider as CloudProviderYandex).SendRequest("resources", "?path=" + HttpUtility.UrlEncode(Id), "DELETE");
                if (response.Length == 0)
                {
                    succeeded = true;
                }
                else
                {
                    Dictionary<string, object> dictionary = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(response);
                    if (dictionary.ContainsKey(@"href"))
                    {
                        succeeded = (CloudProvider as CloudProviderYandex).WaitForConfirmation((string)dictionary[@"href"]);
                    }
                    else
                    {
                        succeeded = false;
                    }
                    (CloudProvider as CloudProviderYandex).ResetRecycleBins();
                }
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }

            if (succeeded && _Parent != null && _Parent.SubDirectories != null)
            {
                _Parent.SubDirectories.Remove(this);
            }

            return succeeded;
        }

        /// <summary>
        /// Publishing returns only a link to the resource, so a second GET is needed to read
        /// "public_url". ApplyProperties also overwrites Name, Id and the dates with the fresh
        /// values. Every failure, including exceptions, yields an empty string.
        /// </summary>
        public override string GetShareLink()
        {
            if (!string.IsNullOrEmpty(ReadShareLink()))
            {
                return ReadShareLink();
            }

            try
            {
                string response = (CloudProvider as CloudProviderYandex).SendRequest("resources/publish", "?path=" + HttpUtility.UrlEncode(Id), "PUT");
                var jss = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
                Dictionary<string, object> dictionary = jss.Deserialize<Dictionary<string, object>>(response);
                if (dictionary.ContainsKey(@"href"))
                {
                    response = (CloudProvider as CloudProviderYandex).SendRequest("resources", "?path=" + HttpUtility.UrlEncode(Id), "GET");
                    dictionary = jss.Deserialize<Dictionary<string, object>>(response);
                    ApplyProperties(dictionary);
                    if (!string.IsNullOrEmpty(ReadShareLink())) return ReadShareLink();
                }
            }
            catch
            {
                return "";
            }
            return "";
        }

        /// <summary>
        /// The target path is the destination's Id plus this folder's Name. An "href" containing
        /// "202" is taken as done without waiting, and any other "href" is polled. After success
        /// the folder leaves the old parent's cached list, joins the destination's list, and has
        /// its Id and all descendant Ids rebuilt.
        /// </summary>
        public override CloudResult Move(ICloudFolder destination)
        {
            bool succeeded = false;
            try
            {
                string path = CloudProviderYandex.CombineUrl(destination.Id, Name);
                string response = (CloudProvider as CloudProviderYandex).SendRequest("resources/move", "?path=" + HttpUtility.UrlEncode(path) + "&from=" + HttpUtility.UrlEncode(Id), "POST");

                if (response.Length == 0)
                {
                    succeeded = true;
                }
                else
                {
                    Dictionary<string, object> dictionary = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(response);
                    // 201 - File was succesfully moved
                    // 202 - Accepted
                    if (dictionary.ContainsKey(@"href"))
                    {
                        if (((string)dictionary[@"href"]).Contains(@"202") == true)
                        {
                            succeeded = true;
                        }
                        else
                        {
                            succeeded = (CloudProvider as CloudProviderYandex).WaitForConfirmation((string)dictionary[@"href"]);
                        }
                    }
                    else
                    {
                        succeeded = false;
                    }
                }

                if (succeeded == true)
                {
                    if (_Parent != null && _Parent.SubDirectories != null)
                    {
                        _Parent.SubDirectories.Remove(this);
                    }
                    _Parent = destination;
                    if (destination.SubDirectories != null)
                    {
                        destination.SubDirectories.Add(this);
                    }

                    // Must follow the reassignment of _Parent, because RebuildPaths derives the
                    // new Id from the parent's Id.
                    RebuildPaths();
                }
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
            return succeeded;
        }

        public override void OpenInWebBrowser()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Recomputes Parent_Id and Id from the current Parent, then descends into cached files and
        /// subfolders. It needs a non-null Parent. Example: moving "/a/x" under "/b" gives Id
        /// "/b/x", and a cached child "/a/x/y" becomes "/b/x/y".
        /// </summary>
        internal void RebuildPaths()
        {
            Parent_Id = Parent.Id;
            Id = CloudProviderYandex.CombineUrl(Parent.Id, Name);

            if (Files != null)
            {
                foreach (ICloudFile file in Files)
                {
                    (file as YandexCloudFile).UpdateIdFromParent();
                }
            }

            if (SubDirectories != null)
            {
                foreach (ICloudFolder folder in SubDirectories)
                {
                    (folder as YandexFolder).RebuildPaths();
                }
            }
        }

        /// <summary>
        /// Renaming is a move within the same parent folder. Example: Id "/a/old" with newName
        /// "new" gives newPath "/a/new". The success rules match Move.
        /// </summary>
        public override CloudResult Rename(string newName)
        {
            bool succeeded = false;
            try
            {
                string newPath = Id.Substring(0, Id.LastIndexOf(@"/")) + @"/" + newName;
                string response = (CloudProvider as CloudProviderYandex).SendRequest("resources/move", "?path=" + HttpUtility.UrlEncode(newPath) + "&from=" + HttpUtility.UrlEncode(Id), "POST");
                if (response.Length == 0)
                {
                    succeeded = true;
                }
                else
                {
                    Dictionary<string, object> dictionary = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(response);
                    // 201 - File was succesfully moved
                    // 202 - Accepted
                    if (dictionary.ContainsKey(@"href"))
                    {
                        if (((string)dictionary[@"href"]).Contains(@"202") == true)
                        {
                            succeeded = true;
                        }
                        else
                        {
                            succeeded = (CloudProvider as CloudProviderYandex).WaitForConfirmation((string)dictionary[@"href"]);
                        }
                    }
                    else
                    {
                        succeeded = false;
                    }
                }

                if (succeeded == true)
                {
                    Id = newPath;
                    Name = newName;
                    // Recomputes Id from Parent.Id and the new Name, and updates the Ids of all
                    // cached descendants.
                    RebuildPaths();
                }
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }

            return succeeded;
        }

        /// <summary>
        /// Copies the folder to destination Id plus Name and leaves this object unchanged. After
        /// success the destination is refreshed so the copy appears in its listing.
        /// </summary>
        public override CloudResult Copy(ICloudFolder destination)
        {
            bool succeeded = false;
            try
            {
                string path = CloudProviderYandex.CombineUrl(destination.Id, Name);
                string response = (CloudProvider as CloudProviderYandex).SendRequest(@"resources/copy", "?path=" + HttpUtility.UrlEncode(path) + "&from=" + HttpUtility.UrlEncode(Id), "POST");
                if (response.Length == 0)
                {
                    succeeded = true;
                }
                else
                {
                    Dictionary<string, object> dictionary = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(response);
                    // 202 - Accepted
                    if (dictionary.ContainsKey(@"href"))
                    {
                        // An "href" containing "202" is treated as accepted, and any other "href"
                        // is polled until the service confirms the copy.
                        if (((string)dictionary[@"href"]).Contains(@"202") == true)
                        {
                            succeeded = true;
                        }
                        else
                        {
                            succeeded = (CloudProvider as CloudProviderYandex).WaitForConfirmation((string)dictionary[@"href"]);
                        }
                    }
                    else
                    {
                        succeeded = false;
                    }
                }

                if (succeeded == true) destination.Refresh();
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
            return succeeded;
        }
    }
}
