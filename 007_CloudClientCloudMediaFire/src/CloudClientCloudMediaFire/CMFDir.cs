/*
 * Represents one MediaFire folder in the cloud client's folder tree and keeps it in sync with the
 * MediaFire REST API over WebClient, parsing each JSON reply with JavaScriptSerializer. Each
 * instance is filled either from a server query on its key or from a dictionary already returned
 * for a parent listing, and in both cases SetProperties maps the JSON fields onto the shared
 * folder model. Refresh reloads the folder's own info, then pages through its subfolders and then
 * its files, building child CMFDir and CMFFile objects that point back to this instance. Rename,
 * move, create, delete and copy post to the matching endpoint and update the cached parent and
 * child lists only after a success reply. Every call needs the provider's current session token.
 */
using System;
using System.Collections;
using System.IO;
using System.Web;
using System.Globalization;
using System.Diagnostics;
using System.Net;
using System.Web.Script.Serialization;
using System.Collections.Generic;

using CloudClient.Export;
using CloudClient.Model;

namespace CloudClientCloudMediaFire
{
    class CMFDir : ICloudFolder
    {
        /// <summary>
        /// Set only by the first constructor, so SetProperties sees it only when a folder built
        /// that way is later refreshed; it then marks a parentless folder as another user's share.
        /// </summary>
        string ShareFolderKey;
        /// <summary>
        /// Raw JSON dictionary of the last SetProperties call, kept so OpenInWebBrowser can read
        /// its "self" entry; it stays null for the first constructor until Refresh runs.
        /// </summary>
        Dictionary<string, object> properties;

        /// <summary>
        /// Builds a shared folder without contacting the server, so Name and other fields stay
        /// empty until Refresh.
        /// </summary>
        public CMFDir(string dir, string _shareFolderKey, CloudProviderMediaFire provider)
        {
            _Parent = null;
            CloudProvider = provider;
            Id = dir;
            ShareFolderKey = _shareFolderKey;
        }

        /// <summary>
        /// Queries the server at once, so any network or JSON error escapes this constructor.
        /// </summary>
        public CMFDir(string dir, CloudProviderMediaFire provider)
        {
            _Parent = null;
            CloudProvider = provider;
            Id = dir;
            GetInformationFromServer();
        }

        /// <summary>
        /// The parent must be a CMFDir because its provider is taken by cast; Parent_Id is set
        /// first and SetProperties overwrites it only if the dictionary has a non-null
        /// parent_folderkey.
        /// </summary>
        public CMFDir(Dictionary<string, object> properties, ICloudFolder parent)
        {
            _Parent = parent;
            Parent_Id = parent.Id;
            CloudProvider = ((CMFDir)parent).CloudProvider;
            SetProperties(properties);
        }

        public CMFDir(Dictionary<string, object> properties, CloudProviderMediaFire _provider)
        {
            _Parent = null;
            CloudProvider = _provider;
            SetProperties(properties);
        }

        /// <summary>
        /// Builds a slash-joined path by walking up the parents, creating each missing parent with
        /// a server query the first time it is needed. For example, a folder "b" whose parent "a"
        /// has no Parent_Id yields "a/b".
        /// </summary>
        public override string FullPath
        {
            get
            {
                if(_Parent == null && Parent_Id != null)
                    _Parent = new CMFDir(Parent_Id, (CloudProviderMediaFire)CloudProvider);

                if(_Parent != null) return _Parent.FullPath + "/" + Name;
                return Name;
            }
        }

        /// <summary>
        /// Reads "name" and "folderkey" unconditionally, so a dictionary without them throws
        /// KeyNotFoundException; the remaining keys are optional.
        /// </summary>
        private void SetProperties(Dictionary<string, object> d)
        {
            properties = d;
            Name = (String)d["name"];
            Id = (String)d["folderkey"];
            if (d.ContainsKey("parent_folderkey") && d["parent_folderkey"] != null)
                Parent_Id = (String)d["parent_folderkey"];
            if (d.ContainsKey("created"))
            {
                DateTime date;
                DateTime.TryParse((String)d["created"], null, DateTimeStyles.RoundtripKind, out date);
                CreatedTime = date;
                DateTime.TryParse((String)d["created"], null, System.Globalization.DateTimeStyles.RoundtripKind, out date);
                UpdatedTime = date;
            }
            // The value is parsed from its string form, so a non-numeric size throws
            // FormatException.
            if (d.ContainsKey("size"))
                Size = Int64.Parse(d["size"].ToString());

            // A folder with no parent is a root, whose server name is replaced either by a share
            // label or by the name the provider already holds for this key.
            if(Parent_Id == null || Parent_Id.Length == 0)
            {
                if(ShareFolderKey != null)
                {
                    Name = Name + " (Other user's share) - "+ShareFolderKey;
                }
                else
                {
                    var parent = (CloudProviderMediaFire)CloudProvider;
                    var dir = parent.GetDirectory(Id);
                    if(dir != null) Name = dir.Name;
                }
            }
        }

        /// <summary>
        /// Posts the folder key to get_info.php and applies the returned folder_info; with an empty
        /// Id the key is left out of the request.
        /// </summary>
        private void GetInformationFromServer()
        {
            using(WebClient wc = new WebClient())
            {
                string json = "";

                try
                {
                    string url = "session_token=" + ((CloudProviderMediaFire)CloudProvider).GetSessionToken() + "&response_format=json";
                    url = url + ((Id.Length > 0) ? "&folder_key=" + Id : "");
                    
                    json = wc.UploadString("https://www.mediafire.com/api/1.1/folder/get_info.php", url);
                    
                    JavaScriptSerializer jss = new JavaScriptSerializer();
                    jss.MaxJsonLength = int.MaxValue;
                    var r = jss.Deserialize<Dictionary<string, object>>(json);
                    var response = (Dictionary<string, object>)r["response"];
                    var folder_info = (Dictionary<string, object>)response["folder_info"];
                    SetProperties(folder_info);

                    // Any folder other than myfiles without a reported parent is attached under
                    // myfiles, so FullPath walks end at that folder.
                    if(Parent_Id == null && Id != "myfiles")
                    {
                        Parent_Id = "myfiles";
                    }
                }
                catch(Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads one kind of child (folders when readDirs is true, files otherwise) page by page,
        /// using the chunk number as the page index. Children are created with this instance as
        /// parent, and the cached list is replaced only after every page has been read, so an error
        /// leaves the previous list untouched and returns false after logging.
        /// </summary>
        private bool ReadSubdirectories(bool readDirs)
        {
            string uploadString, json, info;
            JavaScriptSerializer jss;
            Dictionary<string, object> d, response;
            int chunk, count;
            ArrayList content;

            using (WebClient wc = new WebClient())
            {
                try
                {
                    chunk = 1;
                    count = 0;

                    info = readDirs ? "folders" : "files";

                    List<ICloudFolder> dirsObject = new List<ICloudFolder>();
                    List<ICloudFile> filesObject = new List<ICloudFile>();

                    do
                    {
                        uploadString = "&content_type=" + info + "&chunk=" + chunk.ToString() + "&session_token=" + ((CloudProviderMediaFire)CloudProvider).GetSessionToken() + "&response_format=json";
                        uploadString += Id.Length > 0 ? "&folder_key=" + Id : "";

                        json = wc.DownloadString("https://www.mediafire.com/api/1.1/folder/get_content.php?" + uploadString);
                        jss = new JavaScriptSerializer();
                        jss.MaxJsonLength = int.MaxValue;
                        d = jss.Deserialize<Dictionary<string, object>>(json);
                        response = (Dictionary<string, object>)d["response"];
                        response = (Dictionary<string, object>)response["folder_content"];
                        count = Int32.Parse(response["results_count"].ToString());

                        content = (ArrayList)response[info];
                        foreach (Dictionary<string, object> file in content)
                        {
                            if (readDirs)
                            {
                                var folder = new CMFDir(file, this);
                                dirsObject.Add(folder);
                            }
                            else
                            {
                                var cmfFile = new CMFFile(file, this);
                                filesObject.Add(cmfFile);
                            }
                        }

                        ++chunk;
                    }
                    while (content.Count > 0 && content.Count >= count);

                    if(readDirs) SetSubDirectories(dirsObject);
                    else SetFiles(filesObject);
                }
                catch(Exception)
                {
                    Log.Instance.DoLog(Log.LogImportance.Information, "Error reading folder content: "+(Name != null ? Name : ""));
                    return false;
                }
                return true;
            }
        }


        /// <summary>
        /// The lock serialises refreshes with CreateUploader's check. Steps run in order and stop
        /// at the first failure, so if reading subfolders fails the file list is not reloaded.
        /// </summary>
        public override bool Refresh()
        {
            try
            {
                lock(this)
                {
                    GetInformationFromServer();
                    if(!ReadSubdirectories(true))
                        return false;
                    if(!ReadSubdirectories(false))
                        return false;
                }
            }
            catch(Exception)
            {
                Log.Instance.DoLog(Log.LogImportance.Information, "Error refreshing folder: "+(Name != null ? Name : ""));
                return false;
            }
            return true;
        }

        public override bool Rename(string name)
        {
            // Folders without a cached parent object, such as roots, cannot be renamed.
            if(_Parent == null) return false;
            using(WebClient wc = new WebClient())
            {
                try
                {
                    string json;
                    string uploadString = "&new_name=" + HttpUtility.UrlEncode(name) + "&session_token=" + ((CloudProviderMediaFire)CloudProvider).GetSessionToken() + "&response_format=json";
                    uploadString += Id.Length > 0 ? "&folder_key=" + Id : "";

                    json = wc.UploadString("https://www.mediafire.com/api/1.1/folder/update.php", uploadString);
                    // Success is detected by searching the raw JSON text, so it depends on the
                    // reply containing exactly "result":"Success" with no spaces.
                    if(!json.Contains("\"result\":\"Success\""))
                        return false;
                    Name = name;
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Fails when the target is the current parent by reference. After the server confirms, the
        /// folder is taken out of the old parent's cached list and added to the target's, but only
        /// where those lists are already loaded.
        /// </summary>
        public override bool Move(ICloudFolder folder)
        {
            if(_Parent == null) return false;
            if(folder == Parent) return false;
            using(WebClient wc = new WebClient())
            {
                try
                {
                    string json;
                    string uploadString = "&folder_key=" + Id + "&parent_folder_key=" + folder.Id + "&session_token=" + ((CloudProviderMediaFire)CloudProvider).GetSessionToken() + "&response_format=json";
                    json = wc.UploadString("https://www.mediafire.com/api/1.1/folder/move.php", uploadString);
                    if(!json.Contains("\"result\":\"Success\""))
                        return false;

                    if(_Parent != null && _Parent.SubDirectories != null)
                        _Parent.SubDirectories.Remove(this);
                    _Parent = folder;
                    Parent_Id = folder.Id;
                    if(folder.SubDirectories != null)
                        folder.SubDirectories.Add(this);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// An existing subfolder with this name counts as success without a request. The create
        /// reply's response dictionary is passed to the CMFDir constructor, so it must contain name
        /// and folderkey or the call returns false.
        /// </summary>
        public override bool CreateSubfolder(string name)
        {
            if(GetSubfolderByName(name) != null)
                return true;

            using(WebClient wc = new WebClient())
            {
                try
                {
                    string uploadString = "&parent_key=" + Id + "&foldername=" + HttpUtility.UrlEncode(name) + "&session_token=" + ((CloudProviderMediaFire)CloudProvider).GetSessionToken() + "&response_format=json";
                    string json = wc.UploadString("https://www.mediafire.com/api/1.1/folder/create.php", uploadString);
                    JavaScriptSerializer jss = new JavaScriptSerializer();
                    jss.MaxJsonLength = int.MaxValue;
                    var r = jss.Deserialize<Dictionary<string, object>>(json);
                    var response = (Dictionary<string, object>)r["response"];
                    if((string)response["result"] != "Success") return false;
                    var sd = new CMFDir(response, this);
                    SubDirectories.Add(sd);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Root folders, which have no cached parent, are never deleted. On success the folder is
        /// also removed from the parent's loaded list.
        /// </summary>
        public override bool Delete()
        {
            if(_Parent == null) return false;

            WebClient wc = new WebClient();

            // Little hack (way) to handle 400 error - Bad request
            try
            {
                string uploadString = "session_token=" + ((CloudProviderMediaFire)CloudProvider).GetSessionToken() + "&response_format=json";
                uploadString += Id.Length > 0 ? "&folder_key=" + Id : "";

                string json = wc.UploadString("https://www.mediafire.com/api/1.1/folder/delete.php", uploadString);
                if (!json.Contains("\"result\":\"Success\""))
                    return false;
                if (_Parent != null && _Parent.SubDirectories != null)
                    _Parent.SubDirectories.Remove(this);
                return true;
            }
            catch (WebException e)
            {
                // The error body is read to the end and discarded, and the call reports failure.
                if (e.Response != null)
                {
                    var dataStream = e.Response.GetResponseStream();
                    if (dataStream != null)
                    {
                        using (var reader = new StreamReader(dataStream))
                        {
                            reader.ReadToEnd();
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
        /// Both lookups only search the children already loaded in memory and do not query the
        /// server.
        /// </summary>
        internal bool DirExistsByName(string name)
        {
            var d = GetSubfolderByName(name);
            return d != null;
        }

        internal bool FileExistsByName(string name)
        {
            var f = GetFileByName(name);
            return f != null;
        }

        /// <summary>
        /// Loads the children first if either list is missing. After the server copies the folder
        /// under the target, the target is refreshed so the copy shows up there; that refresh's
        /// result is not checked.
        /// </summary>
        public override bool Copy(ICloudFolder folder)
        {
            try
            {
                if(Files == null || SubDirectories == null)
                    if(!Refresh())
                        return false;
                using(var wc = new WebClient())
                {
                        string uploadString = "&folder_key=" + Id + "&parent_folder_key=" + folder.Id + "&session_token=" + ((CloudProviderMediaFire)CloudProvider).GetSessionToken() + "&response_format=json";
                        string json = wc.UploadString("https://www.mediafire.com/api/1.1/folder/copy.php", uploadString);
                        if (!json.Contains("\"result\":\"Success\"")) return false;
                        folder.Refresh();
                        return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Makes sure the file list is loaded, presumably so the uploader can look at existing
        /// files, and returns null if that fails. Streams that can seek and are longer than 500,000
        /// bytes go to the chunked uploader (for example 600,000 bytes), and every other stream
        /// goes to the single-request uploader.
        /// </summary>
        public override IUploader CreateUploader(Stream data, string name, long length, DateTime created, DateTime _updated, string shareFolderKey = "")
        {
            lock(this)
            {
                if(Files == null)
                    if(!Refresh())
                        return null;
            }

            if(data.CanSeek && data.Length > 500 * 1000)
                return new CMFUploaderChuncked(this, data, name, length, created, _updated, shareFolderKey);
            return new CMFUploaderArray(this, data, name, length, created, _updated);
        }

        /// <summary>
        /// Opens the folder's "self" URL with the system's default handler, and any failure to
        /// start it is ignored.
        /// </summary>
        public override void OpenInWebBrowser()
        {
            string selfHref = properties["self"] as String;
            try
            {
                Process.Start(selfHref);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Folders give no share link, so callers always get an empty string.
        /// </summary>
        public override string GetShareLink()
        {
            return "";
        }
    }
}
