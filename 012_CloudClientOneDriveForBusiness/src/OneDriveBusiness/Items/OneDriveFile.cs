/*
 * Wraps one file item from Microsoft Graph (graph.microsoft.com) and carries out the file
 * operations for it. Each constructor passes the item's JSON dictionary to LoadProperties, which
 * fills the identity, timestamps, size, URLs and the resource path. Every remote call then
 * addresses the item through GetResourcePath and goes through the provider's GetJson or
 * RequestJson helpers. After a PATCH, the server's reply is loaded back through LoadProperties.
 * Move and Delete also keep the cached Files lists of the folders in step, while Copy polls a
 * monitor URL and then refreshes the target folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using CloudClient.Export;
using CloudClient.Model;
using CloudClientOneDriveForBusiness;
using DownloadHandlers;

namespace OneDriveBusiness.Items {
    /// <summary>
    /// Rename, Delete, Move and Copy all return false while _Parent is null, which they convert to
    /// a CloudResult.
    /// </summary>
    internal class OneDriveFile : ICloudFile {
        /// <summary>
        /// Holds the downloaded thumbnail bytes. Once set, GetThumbnail returns them without a
        /// request, and nothing here clears them.
        /// </summary>
        byte[] thumbnailData;
        string webUrl;
        string thumbnailUrl;
        /// <summary>
        /// Comes from parentReference.driveId. When it is null or empty, the resource path uses the
        /// me/drive form instead of drives/{id}.
        /// </summary>
        string driveId;
        /// <summary>
        /// The full Graph URL of the item, rebuilt at the end of every LoadProperties call.
        /// </summary>
        string resourcePath;


        public string GetWebUrl() {
            return webUrl;
        }

        private void SetWebUrl(string value) {
            webUrl = value;
        }

        public string GetThumbnailUrl() {
            return thumbnailUrl;
        }

        private void SetThumbnailUrl(string value) {
            thumbnailUrl = value;
        }

        public string GetDriveId() {
            return driveId;
        }

        private void SetDriveId(string value) {
            driveId = value;
        }


        /// <summary>
        /// parent must not be null, because its CloudProvider is read before anything else.
        /// </summary>
        public OneDriveFile(Dictionary<string, object> properties, ICloudFolder parent) {
            _Parent = parent;
            CloudProvider = parent.CloudProvider;
            LoadProperties(properties);
        }

        /// <summary>
        /// Starts with no parent. Reading FullPath can later create one from Parent_Id, and after
        /// that the parent-guarded operations no longer return false.
        /// </summary>
        public OneDriveFile(Dictionary<string, object> properties, CloudProviderOneDriveForBusiness provider) {
            _Parent = null;
            CloudProvider = provider;
            LoadProperties(properties);
        }

        public override void CopyFrom(ICloudItem item) {
            base.CopyFrom(item);
            // Assumes item is a OneDriveFile; any other item causes a NullReferenceException.
            resourcePath = (item as OneDriveFile).GetResourcePath();
            SetWebUrl((item as OneDriveFile).GetWebUrl());
            SetThumbnailUrl((item as OneDriveFile).GetThumbnailUrl());
            SetDriveId((item as OneDriveFile).GetDriveId());
        }

        internal string GetResourcePath() {
            // resourcePath is null until LoadProperties runs, so the own-drive form is used as a
            // fallback.
            return resourcePath ?? "https://graph.microsoft.com/beta/me/drive/items/" + Id;
        }

        /// <summary>
        /// Builds the URL used to address this item in requests, as the folders do. With drive id
        /// "D" and Id "7" it gives ".../beta/drives/D/items/7"; without one ".../beta/me/drive/items/7".
        /// </summary>
        private string BuildResourcePath(Dictionary<string, object> properties) {
            // Uses only the driveId and Id that LoadProperties has already set, so it must run
            // after them.
            if (!string.IsNullOrEmpty(GetDriveId()))
                return "https://graph.microsoft.com/beta/drives/" + GetDriveId() + "/items/" + Id;

            return "https://graph.microsoft.com/beta/me/drive/items/" + Id;
        }

        public override string FullPath {
            get {
                // The parent folder is created lazily with this file's drive id and then kept.
                // With Parent_Id set and Name "a.txt", the result is the parent folder's FullPath
                // followed by "/a.txt".
                if (_Parent == null && Parent_Id != null)
                    _Parent = new OneDriveFolder(Parent_Id, (CloudProviderOneDriveForBusiness)CloudProvider, GetDriveId());

                if (_Parent != null)
                    return _Parent.FullPath + @"/" + Name;

                return Name;
            }
        }

        public override Dictionary<string, object> GetDetails() {
            // Issues a GET on the item URL with a trailing slash and returns the raw JSON
            // dictionary.
            return (CloudProvider as CloudProviderOneDriveForBusiness).GetJson(GetResourcePath() + @"/", "");
        }

        private void LoadProperties(Dictionary<string, object> properties) {
            // The name, id and size keys are required, so a missing one throws
            // KeyNotFoundException.
            Name = (string)properties["name"];
            Id = (string)properties["id"];
            if (properties.ContainsKey("parentReference")) {
                var props = (Dictionary<string, object>)properties["parentReference"];
                Parent_Id = props["id"] as string;
                if (props.ContainsKey("driveId")) {
                    // driveId is only overwritten when the key is present, so a reply without it
                    // keeps the earlier drive id.
                    SetDriveId(props["driveId"] as string);
                }
            }

            // The timestamps are read from fileSystemInfo when it exists, and from the top-level
            // item JSON otherwise.
            Dictionary<string, object> fileSystemInfo = properties;
            if (properties.ContainsKey("fileSystemInfo")) {
                fileSystemInfo = (Dictionary<string, object>)properties["fileSystemInfo"];
            }
            DateTime dt;
            // RoundtripKind keeps a trailing "Z" as a UTC DateTime. A failed parse leaves dt at
            // DateTime.MinValue instead of throwing.
            DateTime.TryParse((string)fileSystemInfo["createdDateTime"], null, System.Globalization.DateTimeStyles.RoundtripKind, out dt);
            CreatedTime = dt;
            DateTime.TryParse((string)fileSystemInfo["lastModifiedDateTime"], null, System.Globalization.DateTimeStyles.RoundtripKind, out dt);
            UpdatedTime = dt;
            // Going through ToString lets the size parse whether the JSON reader produced a number
            // or a string.
            Size = long.Parse(properties["size"].ToString());


            if (properties.ContainsKey("webUrl")) {
                SetWebUrl(properties["webUrl"] as string);
            }
            // Always overwritten, so a reply without a thumbnails key resets the URL to null, and
            // GetThumbnail then asks for it again.
            SetThumbnailUrl(ExtractThumbnailUrl(properties));
            // Must stay last, because the path depends on the Id and driveId set above.
            resourcePath = BuildResourcePath(properties);
        }

        public override CloudResult Rename(string newName) {
            if (_Parent == null)
                return false;

            try {
                // Wraps the name in double quotes to make it a JSON string value.
                newName = @"""" + newName + @"""";

                string body = "{\"name\": " + newName + @"}";
                string path = GetResourcePath();
                var response = (CloudProvider as CloudProviderOneDriveForBusiness).RequestJson(path, body, "PATCH");
                // Reloading the PATCH reply makes Name and the other fields show what the server
                // stored.
                LoadProperties(response);
                return true;
            }
            catch (Exception ex) {
                return new CloudResultError(ex.Message);
            }
        }

        public override bool Touch(DateTime createdTime, DateTime updatedTime) {
            try {
                // Both times are formatted with the invariant culture as year-month-day, then T,
                // then hours, minutes and seconds, with no offset appended.
                string body = "{\"fileSystemInfo\" : {\"CreatedDateTime\": \"" + createdTime.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "\", \"LastModifiedDateTime\": \"" + updatedTime.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "\"}}";
                var properties =  (CloudProvider as CloudProviderOneDriveForBusiness).RequestJson(GetResourcePath(), body, "PATCH");
                LoadProperties(properties);
            }
            catch (WebException e) {
                // Any web error yields false; only a successful PATCH and reload reach the final
                // true.
                if (e.Response == null)
                    return false;

                using (Stream stream = e.Response.GetResponseStream())
                using (StreamReader sr = new StreamReader(stream)) {
                    string errorBody = sr.ReadToEnd();
                    return false;
                }
            }
            catch {
                return false;
            }

            return true;
        }

        public override CloudResult Delete() {
            if (_Parent == null)
                return false;

            try {
                (CloudProvider as CloudProviderOneDriveForBusiness).RequestJson(GetResourcePath(), "", "DELETE");
                // The file is dropped from the parent's cached listing, when that listing exists,
                // so the listing matches the deletion without a refresh.
                if (_Parent != null)
                    if (_Parent.Files != null)
                        _Parent.Files.Remove(this);

                return true;
            }
            catch (Exception ex) {
                return new CloudResultError(ex.Message);
            }
        }

        public override CloudResult Move(ICloudFolder destination) {
            if (_Parent == null)
                return false;

            // This is a reference comparison with the current parent. Moving into the same folder
            // returns false without sending a request.
            if (destination == Parent)
                return false;

            try {
                string body;

                // A target folder with no drive id is addressed by id; otherwise by its drive id
                // and id. A target that is not a OneDriveFolder ends in the catch
                // and gives an error result.
                if (string.IsNullOrEmpty((destination as OneDriveFolder).GetDriveId()))
                    body = "{\"parentReference\":{\"id\": \"" + destination.Id + "\"}}";
                else
                    body = "{\"parentReference\":{\"driveId\":\"" + (destination as OneDriveFolder).GetDriveId() + "\",\"id\":\"" + destination.Id + "\"}}";

                var response = (CloudProvider as CloudProviderOneDriveForBusiness).RequestJson(GetResourcePath(), body, "PATCH");
                // The new parentReference from the reply is loaded before the local lists are
                // changed, so a failed PATCH leaves both folders' lists untouched.
                LoadProperties(response);
                if (_Parent != null)
                    if (_Parent.Files != null)
                        _Parent.Files.Remove(this);


                // Re-parenting here makes FullPath and later operations follow the new folder.
                _Parent = destination;
                if (destination.Files != null)
                    destination.Files.Add(this);

                return true;
            }
            catch (Exception ex) {
                return new CloudResultError(ex.Message);
            }
        }

        public override CloudResult Copy(ICloudFolder destination) {
            if (_Parent == null)
                return false;

            if (destination == Parent)
                return false;

            try {
                string body;

                // Builds the same kind of target body as Move.
                if (string.IsNullOrEmpty((destination as OneDriveFolder).GetDriveId()))
                    body = "{\"parentReference\":{\"id\": \"" + destination.Id + "\"}}";
                else
                    body = "{\"parentReference\":{\"driveId\":\"" + (destination as OneDriveFolder).GetDriveId() + "\",\"id\":\"" + destination.Id + "\"}}";

                // A WebClient is used directly here so that the Location header of the copy
                // response can be read afterward.
                using (WebClient w = new WebClient()) {
                    w.Encoding = Encoding.UTF8;

                    w.Headers.Add("Authorization", "Bearer " + (CloudProvider as CloudProviderOneDriveForBusiness).GetAccessToken());
                    w.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                    w.UploadString((CloudProvider as CloudProviderOneDriveForBusiness).RouteBase + GetResourcePath() + "/copy", "POST", body);
                    // The copy runs asynchronously on the server, and this header gives the URL to
                    // poll for its progress.
                    string monitorUrl = w.ResponseHeaders["Location"];
                    string copyError = null;
                    try {
                        // The Location response header is polled every 2 seconds, at most 1200
                        // times, so the wait is capped at about 40 minutes. An error while polling
                        // fails the copy.
                        int timeout = 1200;
                        // The monitor requests carry no Authorization header.
                        using (WebClient monitorClient = new WebClient()) {
                            string res;
                            do {
                                System.Threading.Thread.Sleep(2000);
                                res = monitorClient.DownloadString(monitorUrl);
                                timeout--;
                            } while (!res.Contains("\"percentageComplete\":100") && !res.Contains("status\":\"failed") && timeout > 0);
                            // Both a "failed" status and running out of polls end up here as an
                            // error.
                            if (!res.Contains("\"percentageComplete\":100"))
                                copyError = "The copy operation did not complete.";
                            // There is a short extra pause before the target folder is refreshed.
                            System.Threading.Thread.Sleep(1500);
                        }
                    }
                    catch (Exception pollError) {
                        copyError = pollError.Message;
                    }
                    // Rethrowing hands the message to the outer catch, which returns it as a
                    // CloudResultError.
                    if (copyError != null)
                        throw new Exception(copyError);
                }

                // Reloads the target folder so the new copy shows up in its listing.
                destination.Refresh();
                return true;
            }
            catch (WebException ex) {
                // Web errors are first turned into a message by the provider's GetWebError.
                return new CloudResultError(CloudProviderOneDriveForBusiness.GetWebError(ex).Message);
            }
            catch (Exception ex) {
                return new CloudResultError(ex.Message);
            }
        }

        public override IDownloader CreateDownloader(ref string error) {
            // A null sub-path selects the current content. Version downloads pass "versions/{id}"
            // instead, and error is left unchanged.
            return new SharePointDownloader(this, null);
        }

        private Dictionary<string, object> FetchThumbnails() {
            return (CloudProvider as CloudProviderOneDriveForBusiness).GetJson(GetResourcePath() + "/thumbnails", "");
        }

        /// <summary>
        /// Only the first thumbnail set is used, and large is preferred over small, then medium. A
        /// set with only small and medium gives the small URL. An empty list, a set with none of
        /// these sizes, or any cast failure gives null.
        /// </summary>
        private string ExtractThumbnailUrl(Dictionary<string, object> properties) {
            if (properties.ContainsKey("thumbnails")) {
                try {
                    var thumbnails = CloudProviderOneDriveForBusiness.JsonList(properties["thumbnails"]);
                    string url = "";
                    if (thumbnails.Count > 0) {
                        var thumbnailSet = (Dictionary<string, object>)thumbnails[0];
                        if (thumbnailSet.ContainsKey("large"))
                            url = (string)(thumbnailSet["large"] as Dictionary<string, object>)["url"];
                        else if (thumbnailSet.ContainsKey("small"))
                            url = (string)(thumbnailSet["small"] as Dictionary<string, object>)["url"];
                        else if (thumbnailSet.ContainsKey("medium"))
                            url = (string)(thumbnailSet["medium"] as Dictionary<string, object>)["url"];
                        else
                            return null;
                    }
                    else
                        return null;

                    return url;
                }
                catch {
                    return null;
                }
            }

            return null;
        }

        public override byte[] GetThumbnail() {
            // Bytes that are already cached are returned without any request.
            if (thumbnailData != null) return thumbnailData;

            try {
                if (string.IsNullOrEmpty(GetThumbnailUrl())) {
                    Dictionary<string, object> response = FetchThumbnails();
                    Dictionary<string, object> wrapped = new Dictionary<string, object>();
                    // The list is wrapped under a "thumbnails" key so ExtractThumbnailUrl can read
                    // it the same way as an item's expanded JSON.
                    wrapped.Add("thumbnails", response["value"]);
                    SetThumbnailUrl( ExtractThumbnailUrl(wrapped));
                }

                if (!string.IsNullOrEmpty(GetThumbnailUrl())) {
                    using (WebClient w = new WebClient()) {
                        w.Headers.Add("Authorization", "Bearer " + (CloudProvider as CloudProviderOneDriveForBusiness).GetAccessToken());
                        // Only a successful download is cached. Failures fall through to null, so
                        // the next call tries again.
                        thumbnailData = w.DownloadData(GetThumbnailUrl());

                        return thumbnailData;
                    }
                }
            }
            catch {
            }

            return null;
        }

        public override void OpenInWebBrowser() {
            try {
                // Passes the web URL to the shell, which opens it in the default handler. Any
                // failure, including a null URL, is ignored.
                Process.Start(GetWebUrl());
            }
            catch {
            }
        }

        public override string GetDownloadUrl() {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create((CloudProvider as CloudProviderOneDriveForBusiness).RouteBase + GetResourcePath() + "/content");
            httpWebRequest.Headers.Add("Authorization", "Bearer " + (CloudProvider as CloudProviderOneDriveForBusiness).GetAccessToken());
            // With redirects turned off, the Location header of the redirect reply is returned
            // instead of the file content. A reply without that header returns null, and request
            // errors propagate to the caller.
            httpWebRequest.AllowAutoRedirect = false;
            HttpWebResponse webResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            string location = webResponse.Headers["Location"];
            webResponse.Close();
            return location;
        }

        public override string GetShareLink() {
            try {
                // Asks for an anonymous view-only link. Any failure, including a reply without
                // link.webUrl, returns an empty string.
                string body = "{\"type\":\"view\",\"scope\":\"anonymous\"}";
                return ((CloudProvider as CloudProviderOneDriveForBusiness).RequestJson(GetResourcePath() + "/createLink", body, "POST")["link"] as Dictionary<string, object>)["webUrl"] as string;
            }
            catch {
                return "";
            }
        }

        public override CloudResult GetVersions() {
            List<FileVersion> list = new List<FileVersion>();
            try {
                var response = (CloudProvider as CloudProviderOneDriveForBusiness).GetJson(GetResourcePath() + "/versions", "");
                if (response.ContainsKey("value")) {
                    var versions = CloudProviderOneDriveForBusiness.JsonList(response["value"]);
                    // A version entry that FileVersionItem cannot build from is skipped. A reply
                    // without "value" still gives an Ok result with an empty list.
                    foreach (Dictionary<string, object> item in versions) {
                        try {
                            FileVersionItem version = new FileVersionItem(item, this);
                            list.Add(version);
                        } catch {
                        }
                    }
                }

                return new CloudResultOk() { ResultObject = list };
            }
            catch (Exception ex) {
                return new CloudResultError(ex.Message);
            }
        }

        public override IDownloader GetVersionDownloader(FileVersion version) {
            return new SharePointDownloader(this, "versions/" + version.Id);
        }

        public override List<PropertiesPage> GetPropertiesPages() {
            var pages = new List<PropertiesPage>();
            // The result always holds exactly one page, the versions page.
            var versionsPage = new VersionsPropertiesPage(Utils.GetGlobalizationString("Versions"), this, false);
            pages.Add(versionsPage);
            return pages;
        }

        public override CloudResult RestoreVersion(FileVersion version) {
            try {
                (CloudProvider as CloudProviderOneDriveForBusiness).RequestJson(GetResourcePath() + "/versions/" + version.Id + "/restoreVersion", "", "POST");
                return new CloudResultOk();
            }
            catch (Exception ex) {
                return new CloudResultError(ex.Message);
            }
        }
    }
}
