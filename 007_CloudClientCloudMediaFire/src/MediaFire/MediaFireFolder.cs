/*
 * Represents one MediaFire folder as an ICloudFolder, keeping its metadata, parent link and child
 * lists in step with the MediaFire web API through blocking WebClient calls. Metadata arrives as a
 * dictionary parsed from the JSON "response" object, and ExtractPropeties turns it into Name, Id,
 * Parent_Id, times and size. Refresh fetches this folder's info, then pages in subfolders, then
 * files. Rename, Move, CreateSubfolder, Delete and Copy each send one request with the provider's
 * session token, count the call a success by the text of the reply, and then patch the cached
 * parent and child lists in memory.
 */
using CloudClient.Export;
using CloudClient.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;
using CloudClientCloudMediaFire;

namespace MediaFire
{
    class MediaFireFolder : ICloudFolder
    {
        /// <summary>
        /// Set only by the id-and-name constructor; when this folder turns out to have no parent,
        /// the value is added to its display name.
        /// </summary>
        private string shortName;
        private List<ICloudFile> files;
        /// <summary>
        /// Raw metadata dictionary from the last ExtractPropeties call, kept so OpenInWebBrowser
        /// can read the folder's link later.
        /// </summary>
        private Dictionary<string, object> properties;

        /// <summary>
        /// Makes no network call; metadata stays empty until Refresh runs RefreshById.
        /// </summary>
        public MediaFireFolder(string id, string p, CloudProviderMediaFire provider)
        {
            _Parent = null;
            CloudProvider = provider;
            Id = id;
            shortName = p;
        }
        /// <summary>
        /// Fetches metadata at once, so building this object blocks on the network and lets request
        /// or parse exceptions escape.
        /// </summary>
        public MediaFireFolder(string id, CloudProviderMediaFire provider)
        {
            _Parent = null;
            CloudProvider = provider;
            Id = id;
            RefreshById();
        }
        /// <summary>
        /// The parent must be a MediaFireFolder, or the cast throws. Parent_Id is set before
        /// extraction, so it keeps the parent's Id unless the listing has a non-null
        /// "parent_folderkey".
        /// </summary>
        public MediaFireFolder(Dictionary<string, object> properties, ICloudFolder parent)
        {
            _Parent = parent;
            Parent_Id = parent.Id;
            CloudProvider = ((MediaFireFolder)parent).CloudProvider;
            ExtractPropeties(properties);
        }
        public MediaFireFolder(Dictionary<string, object> properties, CloudProviderMediaFire parent)
        {
            _Parent = null;
            CloudProvider = parent;
            ExtractPropeties(properties);
        }
        /// <summary>
        /// Walks up through parents, joining names with "/". A missing parent object is built from
        /// Parent_Id, which fetches its info over the network. For example, "b" under "a" under the
        /// root gives rootName/a/b.
        /// </summary>
        public override string FullPath
        {
            get
            {
                // The root has Id "myfiles", and RefreshById leaves its Parent_Id null when the
                // API gives none, so the chain ends there.
                if (_Parent == null && Parent_Id != null)
                {
                    _Parent = new MediaFireFolder(Parent_Id, (CloudProviderMediaFire)CloudProvider);
                }
                if (_Parent != null)
                {
                    return _Parent.FullPath + "/" + Name;
                }
                return Name;
            }
        }
        /// <summary>
        /// Needs "folder_name" and either "folderkey" or "folder_key" in the dictionary, or it
        /// throws. Optional keys that are missing leave the earlier values as they were.
        /// </summary>
        private void ExtractPropeties(Dictionary<string, object> l)
        {
            properties = l;
            Name = (string)l["folder_name"];
            if (l.ContainsKey("folderkey"))
                Id = (string)l["folderkey"];
            else
                Id = (string)l["folder_key"];
            if (l.ContainsKey("parent_folderkey") && l["parent_folderkey"] != null)
                Parent_Id = (string)l["parent_folderkey"];
            if (l.ContainsKey("created"))
            {
                DateTime dl;
                // Both CreatedTime and UpdatedTime come from "created". If parsing fails, TryParse
                // leaves DateTime.MinValue.
                DateTime.TryParse((string)l["created"], null, DateTimeStyles.RoundtripKind, out dl);
                CreatedTime = dl;
                DateTime.TryParse((string)l["created"], null, DateTimeStyles.RoundtripKind, out dl);
                UpdatedTime = dl;
            }
            if (l.ContainsKey("file_size"))
            {
                // Parsed through ToString, so the JSON value may arrive as either a number or a
                // string.
                Size = Int64.Parse(l["file_size"].ToString());
            }
            // Name is first reset from "folder_name", so suffixes never pile up across refreshes.
            // With shortName "x", a root named "Documents" becomes "Documents (x)".
            if (Parent_Id == null || Parent_Id.Length == 0)
            {
                if (shortName != null)
                {
                    Name = Name + " (" + shortName + ")";
                }
                else
                {
                    ICloudFolder item = ((CloudProviderMediaFire)CloudProvider).ShortGetFolderById(Id);
                    if (item != null)
                    {
                        Name = item.Name;
                    }
                }
            }
        }
        /// <summary>
        /// Posts a get_info request for this Id, leaving out folder_key when the Id is empty, and
        /// loads the "folder_info" object. The catch only rethrows, so callers see any failure.
        /// </summary>
        private void RefreshById()
        {
            using (WebClient wc = new WebClient())
            {
                String res = "";
                try
                {
                    String query = @"https://www.mediafire.com/api/1.5/folder/get_info.php?r=" + ((CloudProvider as CloudProviderMediaFire).GetSessionToken()) + @"&response_format=json";
                    query += Id.Length > 0 ? "&folder_key=" + Id : "";
                    res = wc.UploadString(@"https://www.mediafire.com/basicapi/fileapi.php", query);
                    var root = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(res)["response"] as Dictionary<string, object>;
                    var folder_info = root["folder_info"] as Dictionary<string, object>;
                    ExtractPropeties(folder_info);
                    // Runs after extraction, so on the first load a folder with no reported parent
                    // is still named as a root. It then hangs under "myfiles" for FullPath.
                    if (Parent_Id == null && Id != "myfiles")
                    {
                        Parent_Id = "myfiles";
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// When f is true it loads subfolders, otherwise files. It requests chunk 1, 2, and so on,
        /// building each child with this folder as parent. The collected list replaces the cached
        /// one only after every chunk has parsed.
        /// </summary>
        internal bool LoadChildren(bool f)
        {
            using (WebClient wc = new WebClient())
            {
                try
                {
                    int chunk = 1;
                    int total = 0;
                    ArrayList returns;
                    var workOn = (f) ? "folders" : "files";
                    List<ICloudFolder> lst = new List<ICloudFolder>();
                    List<ICloudFile> lsf = new List<ICloudFile>();
                    do
                    {
                        String q1 = @"https://www.mediafire.com/api/1.5/folder/get_content.php?r=" + workOn + "&chunk=" + chunk.ToString() + @"&content_type=" + workOn + @"&response_format=json&version=2&r=" + (CloudProvider as CloudProviderMediaFire).GetSessionToken() + @"";
                        q1 += Id.Length > 0 ? @"&folder_key=" + Id : "";
                        String res = wc.DownloadString(@"https://www.mediafire.com/api/folder/get_content.php?" + q1);
                        var response = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(res)["response"] as Dictionary<string, object>;
                        var response1 = response["folder_content"] as Dictionary<string, object>;
                        total = Int32.Parse(response1["content_total"].ToString());
                        returns = CloudProviderMediaFire.ToArrayList(response1[workOn]);
                        foreach (Dictionary<string, object> item1 in returns)
                        {
                            if (f)
                            {
                                MediaFireFolder folder = new MediaFireFolder(item1, this);
                                lst.Add(folder);
                            }
                            else
                            {
                                CloudFiles.MediaFireFile file = new CloudFiles.MediaFireFile(item1, this);
                                lsf.Add(file);
                            }
                        }
                        chunk++;
                    }
                    while (returns.Count > 0 && returns.Count >= total);
                    if (f)
                        SetSubDirectories(lst);
                    else
                        SetFiles(lsf);
                }
                catch (Exception)
                {
                    Log.Instance.DoLog(Log.LogImportance.EXCEPTION, "Folder Name = " + (Name != null ? Name : ""));
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// The lock keeps concurrent refreshes of the same folder apart. Order matters: metadata
        /// first, then folders, then files. A false from the folder pass skips the file pass, and
        /// an exception from RefreshById is caught here and turns into false.
        /// </summary>
        public override bool Refresh()
        {
            try
            {
                lock (this)
                {
                    RefreshById();
                    if (!LoadChildren(true))
                        return false;
                    if (!LoadChildren(false))
                        return false;
                }
            }
            catch (Exception)
            {
                Log.Instance.DoLog(Log.LogImportance.EXCEPTION, "Folder Name = " + (Name != null ? Name : ""));
                return false;
            }
            return true;
        }
        /// <summary>
        /// A folder without a loaded parent object, such as the root, is refused without a request.
        /// Name changes locally only when the reply contains "SUCCESS", which is matched
        /// case-sensitively.
        /// </summary>
        public override CloudResult Rename(string n)
        {
            if (_Parent == null)
                return false;
            using (WebClient wc = new WebClient())
            {
                try
                {
                    var query = @"https://www.mediafire.com/api/1.5/folder/update.php?foldername=" + HttpUtility.UrlEncode(n) + @"&response_format=json&r=" + (CloudProvider as CloudProviderMediaFire).GetSessionToken() + @"";
                    query += Id.Length > 0 ? "&folder_key=" + Id : "";
                    var r = wc.UploadString(@"https://www.mediafire.com/api/1.1/folder/update.php", query);
                    if (!r.Contains(@"SUCCESS"))
                        return false;
                    Name = n;
                    return true;
                }
                catch (Exception ex)
                {

                    return new CloudResultError(ex.Message);
                }
            }
        }
        /// <summary>
        /// Refused when there is no parent object, or when the destination is the same object as
        /// Parent. Identity is compared, not Id.
        /// </summary>
        public override CloudResult Move(ICloudFolder destination)
        {
            if (_Parent == null)
                return false;
            if ((object)destination == (object)Parent)
                return false;
            using (WebClient wc = new WebClient())
            {
                try
                {
                    var query = @"https://www.mediafire.com/api/folder/move.php?folderkeys=" + Id + @"&destination_folderkey=" + destination.Id + @"&r=" + (CloudProvider as CloudProviderMediaFire).GetSessionToken() + @"";
                    var r = wc.UploadString(@"https://www.mediafire.com/api/folder/move.php", query);

                    if (!r.Contains(@"SUCCESS"))
                        return false;
                    // Keeps cached trees consistent: this folder leaves the old parent's list and
                    // joins the destination's, but only for lists already loaded.
                    if (_Parent != null && _Parent.SubDirectories != null)
                        _Parent.SubDirectories.Remove(this);
                    _Parent = destination;
                    Parent_Id = destination.Id;
                    if (destination.SubDirectories != null)
                        destination.SubDirectories.Add(this);
                    return true;
                }
                catch (Exception ex)
                {

                    return new CloudResultError(ex.Message);
                }
            }
        }
        /// <summary>
        /// An existing subfolder with that name counts as success, and no request is sent.
        /// </summary>
        public override CloudResult CreateSubfolder(string f)
        {
            if (GetSubfolderByName(f) != null)
                return true;
            using (WebClient wc = new WebClient())
            {
                try
                {
                    var query = @"https://www.mediafire.com/api/1.1/folder/create.php?parent_key=" + Id + @"&foldername=" + HttpUtility.UrlEncode(f) + @"&response_format=json&r=" + (CloudProvider as CloudProviderMediaFire).GetSessionToken() + @"";
                    var r = wc.UploadString(@"https://www.mediafire.com/api/folder/create.php", query);
                    var rj = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(r);
                    rj = rj["response"] as Dictionary<string, object>;
                    // Here the result is compared exactly with "Success", unlike the substring
                    // checks elsewhere.
                    if ((string)rj["result"] != "Success")
                        return false;
                    // Builds the child from the response object itself, so that object needs the
                    // name and key fields ExtractPropeties reads. If they are missing, the throw
                    // is caught and false is returned.
                    MediaFireFolder fo = new MediaFireFolder(rj,this);
                    if (SubDirectories != null && GetSubfolderByName(f) == null)
                        SubDirectories.Add(fo);
                    return true;
                }
                catch 
                {

                    return false;
                }
            }
        }
        /// <summary>
        /// The root is refused. On success the folder leaves the cached list of its parent, if that
        /// list is loaded.
        /// </summary>
        public override CloudResult Delete()
        {
            if (_Parent == null)
                return false;
            using (WebClient wc = new WebClient())
            {
                try
                {
                    var query = @"https://www.mediafire.com/api/1.1/folder/delete.php?r=" + (CloudProvider as CloudProviderMediaFire).GetSessionToken() + @"";
                    query += Id.Length > 0 ? "&folder_key=" + Id : "";
                    var r = wc.UploadString(@"https://www.mediafire.com/api/1.1/folder/delete.php", query);
                    if (!r.Contains(@"SUCCESS"))
                        return false;
                    if (_Parent != null && _Parent.SubDirectories != null)
                        _Parent.SubDirectories.Remove(this);
                    return true;
                }
                catch (WebException wex)
                {
                    if (wex.Response != null)
                    {
                        var resStream = wex.Response.GetResponseStream();
                        if (resStream != null)
                        {
                            using (var sr = new StreamReader(resStream))
                            {
                                // Reads the error body to the end and drops it; only the exception
                                // message is returned.
                                sr.ReadToEnd();
                            }
                        }
                    }
                    return new CloudResultError(wex.Message);
                }
                catch (Exception ex)
                {
                    return new CloudResultError(ex.Message);
                }
            }
        }
        /// <summary>
        /// Loads this folder's children first if either list is missing, then asks the server to
        /// copy. It refreshes the destination afterwards so the copy shows up there, ignoring that
        /// refresh's result.
        /// </summary>
        public override CloudResult Copy(ICloudFolder destination)
        {
            try
            {
                if (Files == null || SubDirectories == null)
                {
                    if (!Refresh())
                        return false;
                }
                using (WebClient wc = new WebClient())
                {
                    var query = @"https://www.mediafire.com/api/folder/copy.php?folder_key=" + Id + @"&dest_folder_key=" + destination.Id + @"&r=" + (CloudProvider as CloudProviderMediaFire).GetSessionToken() + @"";
                    var r = wc.UploadString(@"https://www.mediafire.com/api/folder/copy.php", query);
                    if (!r.Contains(@"SUCCESS"))
                        return false;
                    destination.Refresh();
                    return true;
                }
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }
        /// <summary>
        /// Makes sure Files is loaded under the same lock Refresh uses, and returns null if that
        /// fails. A seekable stream under 20 * 1024 * 1024 = 20,971,520 bytes goes in a single
        /// request: 5 MiB is sent at once, while 30 MiB is chunked and passes md5 along.
        /// </summary>
        public override IUploader CreateUploader(Stream stream, string name, long size, DateTime created, DateTime updated, string md5 = "")
        {
            lock (this)
            {
                if (Files == null)
                    if (!Refresh())
                        return null;
            }
            
            if (stream.CanSeek)
            {
                if (stream.Length < 20 * 1024 * 1024)
                    return new SimpleUploads.SingleRequestUploader(this, stream, name, size, created, updated);
                return new Uploaders.ChunkedUploader(this, stream, name, size, created, updated,md5);
            }
            // Non-seekable streams have no usable Length, so they always go in a single request,
            // whatever their size.
            return new SimpleUploads.SingleRequestUploader(this, stream, name, size, created, updated);
        }
        /// <summary>
        /// Opens the "creator_self_link" value from the stored metadata in the default handler.
        /// Failures to launch are ignored.
        /// </summary>
        public override void OpenInWebBrowser()
        {
            string objectURL = properties[@"creator_self_link"] as string;
            try
            {
                System.Diagnostics.Process.Start(objectURL);
            }
            catch
            {

            }
        }
        /// <summary>
        /// Always returns an empty string; no request is made.
        /// </summary>
        public override string GetShareLink()
        {
            return "";
        }
    }
}
