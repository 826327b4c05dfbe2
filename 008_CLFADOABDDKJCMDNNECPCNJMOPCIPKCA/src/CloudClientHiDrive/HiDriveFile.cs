/*
 * Represents one file on the HiDrive service, built from the JSON dictionary its REST API returns.
 * File operations send requests to the 2.1 endpoints, each with a bearer token fetched from the
 * owning CloudProviderHiDrive. LoadProperties turns a response dictionary into Name, Id,
 * Parent_Id, times and Size, and Rename and Move feed it the server's reply so the object stays in
 * step. Delete, Move and Copy also update the in-memory Files lists of the folders involved.
 * Failures are caught and reported as false, null or an empty string instead of being thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Net;
using CloudClient;
using CloudClient.Model;
using System.Web;
using System.Web.Script.Serialization;
using System.IO;

namespace CloudClientHiDrive
{
    /// <summary>
    /// Rename, Delete, Move and Copy act only when a parent folder object is attached.
    /// </summary>
    class HiDriveFile : ICloudFile
    {
        /// <summary>
        /// Holds the dictionary last passed to LoadProperties with a non-null value.
        /// </summary>
        Dictionary<string, object> _properties;
        /// <summary>
        /// Cached thumbnail bytes. After one successful download, GetThumbnail returns these
        /// without another request, and nothing clears them.
        /// </summary>
        byte[] _thumbnail;

        /// <summary>
        /// The parent must be non-null, because the provider is read from it. Files built this way
        /// can be renamed, deleted, moved and copied at once.
        /// </summary>
        public HiDriveFile(Dictionary<string, object> properties, ICloudFolder parent)
        {
            _Parent = parent;
            CloudProvider = parent.CloudProvider;
            LoadProperties(properties);
        }

        /// <summary>
        /// With no parent object, Rename, Delete, Move and Copy return false until FullPath builds
        /// a parent from Parent_Id.
        /// </summary>
        public HiDriveFile(Dictionary<string, object> properties, CloudProviderHiDrive provider)
        {
            _Parent = null;
            CloudProvider = provider;
            LoadProperties(properties);
        }

        public override string FullPath
        {
            get
            {
                // The parent folder is created lazily from the stored id. Assigning _Parent here
                // also lets the parent-guarded operations run afterwards.
                if (_Parent == null && Parent_Id != null)
                {
                    _Parent = new HiDriveFolder(Parent_Id, (CloudProviderHiDrive)CloudProvider);
                }
                // For example, a parent whose FullPath is "/docs" and a Name of "a.txt" give
                // "/docs/a.txt". A file with no parent at all yields just its Name.
                if (_Parent != null)
                    return _Parent.FullPath + "/" + Name;
                else
                    return Name;
            }
        }

        public override Dictionary<string, object> GetDetails()
        {
            WebClient client = new WebClient();
            try
            {
                // The file Id goes into the query string as the pid parameter without escaping.
                String url = "https://api.hidrive.strato.com/2.1/file?pid=" + Id;
                client.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + ((CloudProviderHiDrive)CloudProvider).GetAccessToken());
                client.Encoding = Encoding.UTF8;
                string response = client.DownloadString(url);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                serializer.MaxJsonLength = int.MaxValue;
                // The raw response is returned as is. This object's properties are not refreshed
                // from it.
                Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(response);
                return result;
            }
            catch (WebException exp)
            {
                // The server's error body, when one came back, is written to the console, and the
                // method then falls through to return null.
                if (exp.Response != null)
                {
                    string error = new System.IO.StreamReader(exp.Response.GetResponseStream()).ReadToEnd();
                    Console.WriteLine(error);
                }
            }
            catch
            {

            }
            return null;


        }

        /// <summary>
        /// Copies the current parent's Id into Parent_Id. Rename calls this when the server reports
        /// a changed Id.
        /// </summary>
        internal void UpdateParentId()
        {
            Parent_Id = Parent.Id;
        }

        /// <summary>
        /// A null dictionary leaves every property unchanged. Otherwise the keys name, id, ctime
        /// and mtime must be present, and a missing one throws KeyNotFoundException to the caller.
        /// </summary>
        private void LoadProperties(Dictionary<string, object> d)
        {
            if (d != null)
            {
                _properties = d;

                // Names come back URL-encoded, so for example "my%20file.txt" becomes "my
                // file.txt".
                Name = HttpUtility.UrlDecode((string)d["name"]);
                Id = (string)d["id"];
                if (d.ContainsKey("parent_id") && d["parent_id"] != null)
                    Parent_Id = (string)d["parent_id"];
                else
                    Parent_Id = null;
                // The timestamps are converted to strings and parsed as long, so any numeric type
                // the serializer produced is accepted. The result is handed to FromUnixTime.
                CreatedTime = CloudProviderHiDrive.FromUnixTime(long.Parse(d["ctime"].ToString()));
                UpdatedTime = CloudProviderHiDrive.FromUnixTime(long.Parse(d["mtime"].ToString()));
                // When the response has no size, Size keeps whatever value it had before.
                if (d.ContainsKey("size"))
                    Size = long.Parse(d["size"].ToString());
            }
        }

        #region over
        /// <summary>
        /// Sends the new name as a form post, then reloads every property from the server's reply.
        /// If the Id changed, Parent_Id is refreshed from the parent. Any exception, including one
        /// thrown while reading the reply, gives false.
        /// </summary>
        public override CloudResult Rename(string newName)
        {
            if (_Parent == null)
                return false;

            try
            {
                WebClient client = new WebClient();
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                client.Encoding = Encoding.UTF8;
                // Encoding is needed because a raw '&' or '=' in the name would split the form
                // body into extra fields.
                newName = HttpUtility.UrlEncode(newName);
                string postData = "pid=" + Id + "&newname=" + newName;

                client.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + ((CloudProviderHiDrive)CloudProvider).GetAccessToken());
                string response = client.UploadString("https://api.hidrive.strato.com/2.1/file/rename/", "POST", postData);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                serializer.MaxJsonLength = int.MaxValue;
                Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(response);
                String oldId = Id;
                LoadProperties(result);
                if (Id != oldId)
                {
                    UpdateParentId();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Only the modified time is sent, so the created argument has no effect. Unlike Rename,
        /// this does not require a parent object.
        /// </summary>
        public override bool Touch(DateTime created, DateTime modified)
        {
            WebClient client = new WebClient();
            try
            {
                string postData = "pid=" + Id + "&mtime=" + CloudProviderHiDrive.ToUnixTime(modified).ToString();

                client.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + ((CloudProviderHiDrive)CloudProvider).GetAccessToken());
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                client.UploadString("https://api.hidrive.strato.com/2.1/file/touch/", "POST", postData);
                // UpdatedTime changes locally only after the server call returns without throwing.
                UpdatedTime = modified;
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// The pid is sent as a form body on an HTTP DELETE. On success this instance is removed
        /// from the parent's loaded file list.
        /// </summary>
        public override CloudResult Delete()
        {
            if (_Parent == null)
                return false;
            WebClient client = new WebClient();
            try
            {
                string postData = "pid=" + Id;

                client.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + ((CloudProviderHiDrive)CloudProvider).GetAccessToken());
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                client.Encoding = Encoding.UTF8;
                client.UploadString("https://api.hidrive.strato.com/2.1/file", "DELETE", postData);
                if (_Parent != null && _Parent.Files != null)
                    _Parent.Files.Remove(this);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Moving into the folder that already holds the file returns false without a request. The
        /// current Name is sent so the file keeps its name in the destination.
        /// </summary>
        public override CloudResult Move(ICloudFolder destination)
        {
            if (_Parent == null)
                return false;
            if (destination == Parent)
                return false;

            WebClient client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            client.Encoding = Encoding.UTF8;
            try
            {
                string postData = "pid=" + Id + "&name=" + HttpUtility.UrlEncode(Name) + "&dst=" + destination.Id;

                client.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + ((CloudProviderHiDrive)CloudProvider).GetAccessToken());
                string response = client.UploadString("https://api.hidrive.strato.com/2.1/file/move/", "POST", postData);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                serializer.MaxJsonLength = int.MaxValue;
                Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(response);
                // Properties are reloaded from the reply before the in-memory lists change, so the
                // object reflects the server's view of the moved file.
                LoadProperties(result);
                if (_Parent != null && _Parent.Files != null)
                    _Parent.Files.Remove(this);
                _Parent = destination;
                // A null Files list means the destination's contents are not loaded, so nothing is
                // added. The list is filled later when the folder is listed.
                if (destination.Files != null)
                    destination.Files.Add(this);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the server to copy the file into destination under the same name. A new HiDriveFile
        /// is built from the reply, and this object stays unchanged.
        /// </summary>
        public override CloudResult Copy(ICloudFolder destination)
        {
            if (_Parent == null)
                return false;
            if (destination == Parent)
                return false;
            try
            {
                WebClient client = new WebClient();
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                client.Encoding = Encoding.UTF8;
                string postData = "pid=" + Id + "&name=" + HttpUtility.UrlEncode(Name) + "&dst=" + destination.Id;
                client.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + ((CloudProviderHiDrive)CloudProvider).GetAccessToken());
                string response = client.UploadString("https://api.hidrive.strato.com/2.1/file/copy/", "POST", postData);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                serializer.MaxJsonLength = int.MaxValue;
                Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(response);
                HiDriveFile copy = new HiDriveFile(result, destination);
                if (destination.Files != null)
                {
                    // Any same-named entry in the destination's list is dropped before the copy is
                    // added. This keeps one entry per name when the copy replaces an existing
                    // file.
                    HiDriveFile existing = destination.GetFileByName(Name) as HiDriveFile;
                    if (existing != null)
                    {
                        destination.Files.Remove(existing);
                    }
                    destination.Files.Add(copy);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public override IDownloader CreateDownloader(ref string path)
        {
            // The downloader is given this file object. The path argument is not read here.
            HiDriveDownloader downloader = new HiDriveDownloader(this);
            return downloader;
        }
        #endregion

        #region HiDrive

        public override byte[] GetThumbnail()
        {
            if (_thumbnail != null)
                return _thumbnail;
            // A failed download returns null and leaves the cache empty, so the next call tries
            // again.
            try
            {
                WebClient client = new WebClient();
                client.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + ((CloudProviderHiDrive)CloudProvider).GetAccessToken());
                _thumbnail = client.DownloadData("https://api.hidrive.strato.com/2.1/file/thumbnail/?pid=" + Id);
                return _thumbnail;
            }
            catch
            {
            }
            return null;
        }

        public override void OpenInWebBrowser()
        {

        }

        /// <summary>
        /// Returns the "url" field of the server's reply. It returns an empty string when that
        /// field is missing or the request fails, and null if the field is not a string.
        /// </summary>
        public override string GetDownloadUrl()
        {
            try
            {
                WebClient client = new WebClient();
                client.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + ((CloudProviderHiDrive)CloudProvider).GetAccessToken());
                string response = client.DownloadString("https://api.hidrive.strato.com/2.1/file/url?pid=" + Id);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                serializer.MaxJsonLength = int.MaxValue;
                Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(response);
                if (result.ContainsKey("url"))
                {
                    return result["url"] as string;
                }
                return "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Looks first for an existing GET share of this file that is open to role:everyone, and
        /// returns that share's URL. If none is found, it creates a new share and returns the new
        /// URL. Web errors print the server's body. Every failure, including a reply without "url",
        /// returns an empty string.
        /// </summary>
        public override string GetShareLink()
        {
            WebClient client = new WebClient();
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            serializer.MaxJsonLength = int.MaxValue;
            try
            {
                var shareQuery = "https://api.hidrive.strato.com/2.1/share/create?pid=" + Id + "&groups=role%3Aeveryone";
                client.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + ((CloudProviderHiDrive)CloudProvider).GetAccessToken());
                client.Encoding = Encoding.UTF8;
                string response = client.DownloadString("https://api.hidrive.strato.com/2.1/share?pid=" + Id);
                Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(response);

                if (result.ContainsKey("shareable_links"))
                {
                    // The serializer turns JSON arrays into ArrayList and objects into
                    // Dictionary<string, object>, which is what these casts rely on.
                    ArrayList links = (ArrayList)result["shareable_links"];
                    foreach (object item in links)
                    {
                        Dictionary<string, object> link = (Dictionary<string, object>)item;
                        if (link.ContainsKey("method") && (string)link["method"] == "GET"
                            && link.ContainsKey("group_type") && (string)link["group_type"] == "role:everyone")
                        {
                            // A fresh client is used for this request, so it carries only the
                            // authorization header set here.
                            client = new WebClient();
                            var linkId = (string)link["id"];
                            client.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + ((CloudProviderHiDrive)CloudProvider).GetAccessToken());
                            // The two-argument UploadString sends a POST, here with an empty body,
                            // to resolve the link id into its URL.
                            response = client.UploadString("https://api.hidrive.strato.com/2.1/share/link?id=" + linkId, "");
                            result = serializer.Deserialize<Dictionary<string, object>>(response);

                            if (result.ContainsKey("url"))
                            {
                                return result["url"] as string;
                            }
                        }
                    }
                }

                // Reached when no matching link exists or none of the matches returned a URL.
                client = new WebClient();
                client.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + ((CloudProviderHiDrive)CloudProvider).GetAccessToken());
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                var postData = "pid=" + Id;
                // This is a POST with the pid as a form body, creating the share. The reply's
                // "url" is read directly, so a reply without it throws and ends in the catch
                // below.
                response = client.UploadString("https://api.hidrive.strato.com/2.1/share/", postData);
                result = serializer.Deserialize<Dictionary<string, object>>(response);
                return result["url"] as string;
            }
            catch (WebException exp)
            {
                if (exp.Response != null)
                {
                    string error = new System.IO.StreamReader(exp.Response.GetResponseStream()).ReadToEnd();
                    Console.WriteLine(error);
                }
            }
            catch
            {

            }
            return "";
        }

        #endregion
    }

}
