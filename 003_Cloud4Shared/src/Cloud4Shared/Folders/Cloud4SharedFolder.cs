/*
 * Represents one folder of the Cloud4Shared provider as a node in an in-memory tree, built from
 * JSON property dictionaries returned by the service. Data arrives either through LoadInfo, which
 * fetches the folder's own record, or from a parent's listing via the dictionary constructors;
 * both routes go through LoadProperties. Refresh reloads the record and then fetches two listings,
 * subfolders first and files second, and hands both to ParseListing. Every request is signed by
 * OAuthSigner.BuildSignedQueryLocked using the provider's sf() and P8() results, and the same verb
 * string is passed to both the signer and the WebClient. Rename, Move, CreateSubfolder and Delete
 * also edit the parent's or destination's SubDirectories list, so the local tree follows the
 * server without a refresh.
 */
namespace Cloud4Shared.Folders {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Web.Script.Serialization;
    using CloudClient.Export;
    using CloudClient.Model;
    using CloudClientCloud4Shared;
    using CloudFiles;
    using CloudUploads;
    using OAuthSigning;
    using yb;

    /// <summary>
    /// Folder in Cloud4Shared CloudProvider
    /// </summary>
    internal class Cloud4SharedFolder : ICloudFolder {
        /// <summary>
        /// Assigned only by the (id, path, provider) constructor.
        /// </summary>
        private string path;
        /// <summary>
        /// Holds the dictionary last passed to LoadProperties. OpenInWebBrowser and GetShareLink
        /// read from it, so it stays null for folders built by the (id, path, provider)
        /// constructor.
        /// </summary>
        private Dictionary<string, object> itemProperties;

        /// <summary>
        /// Builds the path recursively: each ancestor's FullPath, then the separator M50(284), then
        /// Name. A folder with no Parent_Id yields "", so the root contributes nothing before the
        /// first separator.
        /// </summary>
        public override string FullPath {
            get {
                // Creates a missing parent lazily from Parent_Id. That constructor calls LoadInfo,
                // so the first read of FullPath can cost one network request per ancestor and can
                // throw when a request fails.
                if (_Parent == null && !string.IsNullOrEmpty(Parent_Id)) {
                    _Parent = new Cloud4SharedFolder(Parent_Id, (CloudProvider4Shared)CloudProvider);
                }
                if (_Parent != null) {
                    return _Parent.FullPath + StringResolver.M50(284) + Name;
                }

                return "";

            }
        }

        /// <summary>
        /// Makes no network call and leaves Name and Parent_Id unset, so FullPath returns "" until
        /// they are filled in.
        /// </summary>
        public Cloud4SharedFolder(string id, string path, CloudProvider4Shared provider) {
            this._Parent = null;
            this.CloudProvider = provider;
            base.Id = id;
            this.path = path;
        }

        /// <summary>
        /// Fetches the folder record at once through LoadInfo, so this constructor throws when the
        /// request or the JSON parse fails.
        /// </summary>
        public Cloud4SharedFolder(string id, CloudProvider4Shared provider) {
            this._Parent = null;
            this.CloudProvider = provider;
            base.Id = id;
            this.LoadInfo();
        }

        /// <summary>
        /// Parent_Id is seeded from parent.Id, but LoadProperties then overwrites it with the value
        /// in the dictionary.
        /// </summary>
        public Cloud4SharedFolder(Dictionary<string, object> properties, ICloudFolder parent) {
            this._Parent = parent;
            base.Parent_Id = parent.Id;
            this.CloudProvider = parent.CloudProvider;
            this.LoadProperties(properties);
        }

        public Cloud4SharedFolder(Dictionary<string, object> properties, CloudProvider4Shared provider) {
            this._Parent = null;
            this.CloudProvider = provider;
            this.LoadProperties(properties);
        }
        /// <summary>
        /// Copies a service record into the base properties. The indexer reads for Name, Id, path
        /// and Parent_Id throw KeyNotFoundException when a key is absent, while the time and size
        /// keys are optional.
        /// </summary>
        private void LoadProperties(Dictionary<string, object> properties) {
            // When StringResolver.L5G(4) returns true, the method returns before reading anything,
            // and itemProperties and every base property keep their earlier values.
            if (StringResolver.L5G(4)) {
                return;
            }
            this.itemProperties = properties;
            base.Name = ((string)properties[StringResolver.M50(388)]);
            base.Id = ((string)properties[StringResolver.M50(400)]);
            string folderPath = ((string)properties[StringResolver.M50(716)]);
            base.Parent_Id = ((string)properties[StringResolver.M50(408)]);
            if (properties.ContainsKey(StringResolver.M50(428)) && properties[StringResolver.M50(428)] != null) {
                DateTime time;
                // The time may arrive already deserialized as a DateTime or as a string, so both
                // forms are handled.
                if (properties[StringResolver.M50(428)] is DateTime) {
                    time = (DateTime)properties[StringResolver.M50(428)];
                } else {
                    // If the string does not match the exact format, TryParseExact leaves time at
                    // default(DateTime), which is DateTime.MinValue, and that value is still
                    // stored.
                    DateTime.TryParseExact(
                        (string)properties[StringResolver.M50(428)],
                        StringResolver.M50(728),
                        System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.RoundtripKind,
                        out time);
                }

                // A single timestamp fills both CreatedTime and UpdatedTime.
                base.CreatedTime = time;
                base.UpdatedTime = time;
            }

            if (properties.ContainsKey(StringResolver.M50(448)) && properties[StringResolver.M50(448)] != null) {
                // Going through ToString accepts whichever numeric type the serializer produced,
                // such as int or long. A non-numeric value makes long.Parse throw.
                base.Size = long.Parse(properties[StringResolver.M50(448)].ToString());
            }

            // A record with no parent is treated as the root, and its name is cleared so that
            // FullPath and paths built on top of it start from an empty segment.
            if (base.Parent_Id == null || base.Parent_Id.Length == 0) {
                base.Name = "";
            }
        }
        /// <summary>
        /// With no list passed, the child goes straight into the live SubDirectories collection, as
        /// CreateSubfolder relies on. ParseListing instead passes a fresh list.
        /// </summary>
        private void AddSubfolder(Dictionary<string, object> folderOrFile, List<ICloudFolder> folders = null) {
            if (folders == null) {
                folders = base.SubDirectories;
            }

            folders.Add(new Cloud4SharedFolder(folderOrFile, (ICloudFolder)this));
        }
        /// <summary>
        /// Same pattern as AddSubfolder, for files. Each child gets this folder as its parent.
        /// </summary>
        private void AddFile(Dictionary<string, object> folderOrFile, List<ICloudFile> files = null) {
            if (files == null) {
                files = base.Files;
            }

            files.Add(new Cloud4SharedFile(folderOrFile, (ICloudFolder)this));
        }
        /// <summary>
        /// Turns the two listing responses into fresh lists. Only the files key M50(788) and the
        /// folders key M50(802) are read, and each matching value goes through
        /// CloudProvider4Shared.Lu before being enumerated.
        /// </summary>
        private void ParseListing(string filesJson, string foldersJson) {
            // The method does nothing unless StringResolver.L5G(8) returns true, and in that case
            // both listings are left as they were.
            if (!StringResolver.L5G(8)) {
                return;
            }
            List<ICloudFolder> folders = new List<ICloudFolder>();
            List<ICloudFile> files = new List<ICloudFile>();
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // Raises the serializer's length limit to int.MaxValue so that large listings still
            // deserialize.
            serializer.MaxJsonLength = int.MaxValue;

            Dictionary<string, object> response = serializer.Deserialize<Dictionary<string, object>>(filesJson);
            if (response.ContainsKey(StringResolver.M50(788))) {
                foreach (Dictionary<string, object> item in CloudProvider4Shared.Lu(response[StringResolver.M50(788)])) {
                    this.AddFile(item, files);
                }
            } else {
                base.Files = files;
            }

            response = serializer.Deserialize<Dictionary<string, object>>(foldersJson);
            // SetSubDirectories and SetFiles run only when the folders response has its key.
            // Otherwise just Files is assigned, and SubDirectories keeps its previous value.
            if (response.ContainsKey(StringResolver.M50(802))) {
                foreach (Dictionary<string, object> item in CloudProvider4Shared.Lu(response[StringResolver.M50(802)])) {
                    this.AddSubfolder(item, folders);
                }

                this.SetSubDirectories(folders);
                this.SetFiles(files);
            } else {
                base.Files = files;
            }
        }
        /// <summary>
        /// Performs a signed GET of the folder record and reloads the properties from it. Callers
        /// ignore the returned raw JSON.
        /// </summary>
        private string LoadInfo() {
            using (WebClient client = new WebClient()) {
                string response = "";

                try {
                    string url = StringResolver.M50(820) + base.Id;
                    // The URL given to the signer must match the one actually downloaded, or the
                    // signature will not fit the request.
                    string authorization = OAuthSigner.BuildSignedQueryLocked(
                        ((CloudProvider4Shared)this.CloudProvider).sf(),
                        ((CloudProvider4Shared)this.CloudProvider).P8(),
                        url,
                        StringResolver.M50(244));

                    client.Encoding = Encoding.UTF8;
                    client.Headers.Add(StringResolver.M50(336), StringResolver.M50(352));
                    client.Headers.Add(StringResolver.M50(254), authorization);

                    response = client.DownloadString(url);
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    serializer.MaxJsonLength = int.MaxValue;
                    Dictionary<string, object> properties = serializer.Deserialize<Dictionary<string, object>>(response);
                    this.LoadProperties(properties);
                    return response;
                } catch (WebException w) {
                    // Before rethrowing, the server's error body is written to the console. The
                    // rethrow reaches the constructor or Refresh.
                    if (w.Response != null) {
                        Console.WriteLine(new StreamReader(w.Response.GetResponseStream()).ReadToEnd());
                    }
                    throw w;
                } catch (Exception x) {
                    throw x;
                }
            }
        }

        /// <summary>
        /// Any failure, whether in LoadInfo, either download or parsing, is logged with the folder
        /// name and turns into a false result instead of an exception.
        /// </summary>
        public override bool Refresh() {
            try {
                this.LoadInfo();
                string foldersJson;
                using (WebClient foldersClient = new WebClient()) {
                    // The folders listing is fetched first, but only used once the files listing
                    // has arrived, so ParseListing always receives both documents.
                    string foldersUrl = StringResolver.M50(820) + base.Id + StringResolver.M50(898);
                    string foldersAuthorization = OAuthSigner.BuildSignedQueryLocked(
                        ((CloudProvider4Shared)this.CloudProvider).sf(),
                        ((CloudProvider4Shared)this.CloudProvider).P8(),
                        foldersUrl,
                        StringResolver.M50(244));

                    foldersClient.Encoding = Encoding.UTF8;
                    foldersClient.Headers.Add(StringResolver.M50(336), StringResolver.M50(352));
                    foldersClient.Headers.Add(StringResolver.M50(254), foldersAuthorization);

                    foldersJson = foldersClient.DownloadString(foldersUrl);
                }

                using (WebClient filesClient = new WebClient()) {
                    string filesUrl = StringResolver.M50(820) + base.Id + StringResolver.M50(920);
                    string filesAuthorization = OAuthSigner.BuildSignedQueryLocked(
                        ((CloudProvider4Shared)this.CloudProvider).sf(),
                        ((CloudProvider4Shared)this.CloudProvider).P8(),
                        filesUrl,
                        StringResolver.M50(244));

                    filesClient.Encoding = Encoding.UTF8;
                    filesClient.Headers.Add(StringResolver.M50(336), StringResolver.M50(352));
                    filesClient.Headers.Add(StringResolver.M50(254), filesAuthorization);

                    string filesJson = filesClient.DownloadString(filesUrl);
                    this.ParseListing(filesJson, foldersJson);
                }
            } catch {
                Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Error,
                    StringResolver.M50(936) + base.Name);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rewrites Id as the parent's Id, the separator and Name. For example, a parent Id "a" and
        /// Name "b" give Id "a" + M50(284) + "b".
        /// </summary>
        internal void RebuildPaths() {
            base.Parent_Id = base.Parent.Id;
            base.Id = base.Parent.Id + StringResolver.M50(284) + base.Name;
            if (base.SubDirectories == null) {
                return;
            }

            // The recursion runs after this folder's own Id is updated, so each child builds on
            // the new value. Each entry is cast to Cloud4SharedFolder, and any other ICloudFolder
            // type would throw InvalidCastException.
            foreach (Cloud4SharedFolder subfolder in base.SubDirectories) {
                subfolder.RebuildPaths();
            }
        }

        public override CloudResult Rename(string newName) {
            // A folder with no parent object, such as the root, is refused without any request
            // being sent.
            if (this._Parent == null) {
                return false;
            }

            using (var client = new WebClient()) {
                try {
                    // The new name is percent-encoded so it fits the form body. The same body,
                    // appended to the URL with M50(474), is what gets signed, so the signature
                    // covers the form parameters as well.
                    string body = StringResolver.M50(460) + OAuthSigner.PercentEncode(newName);
                    string url = StringResolver.M50(820) + base.Id;
                    string signedUrl = url + StringResolver.M50(474) + body;
                    string authorization = OAuthSigner.BuildSignedQueryLocked(
                        ((CloudProvider4Shared)this.CloudProvider).sf(),
                        ((CloudProvider4Shared)this.CloudProvider).P8(),
                        signedUrl,
                        StringResolver.M50(480));

                    client.Encoding = Encoding.UTF8;
                    client.Headers.Add(StringResolver.M50(336), StringResolver.M50(352));
                    client.Headers.Add(StringResolver.M50(254), authorization);
                    client.Headers[HttpRequestHeader.ContentType] = StringResolver.M50(490);

                    string response = client.UploadString(url, StringResolver.M50(480), body);
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    serializer.MaxJsonLength = int.MaxValue;
                    Dictionary<string, object> properties = serializer.Deserialize<Dictionary<string, object>>(response);
                    // The server's answer replaces the local name, Id and other properties,
                    // instead of setting Name directly.
                    this.LoadProperties(properties);
                    return true;
                } catch {
                    return false;
                }
            }
        }

        public override CloudResult Move(ICloudFolder destination) {
            if (this._Parent == null) {
                return false;
            }

            using (var client = new WebClient()) {
                try {
                    // Signing works as in Rename: body appended to the URL. The request goes to
                    // the folder URL plus the suffix M50(598), with the verb M50(612).
                    string body = StringResolver.M50(576) + destination.Id;
                    string url = StringResolver.M50(820) + base.Id + StringResolver.M50(598);
                    string signedUrl = url + StringResolver.M50(474) + body;
                    string authorization = OAuthSigner.BuildSignedQueryLocked(
                        ((CloudProvider4Shared)this.CloudProvider).sf(),
                        ((CloudProvider4Shared)this.CloudProvider).P8(),
                        signedUrl,
                        StringResolver.M50(612)); ;

                    client.Encoding = Encoding.UTF8;
                    client.Headers.Add(StringResolver.M50(336), StringResolver.M50(352));
                    client.Headers.Add(StringResolver.M50(254), authorization);
                    client.Headers[HttpRequestHeader.ContentType] = StringResolver.M50(490);

                    string response = client.UploadString(url, StringResolver.M50(612), body);
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    serializer.MaxJsonLength = int.MaxValue;
                    Dictionary<string, object> properties = serializer.Deserialize<Dictionary<string, object>>(response);
                    this.LoadProperties(properties);
                    // The local tree changes only after the server response has been parsed. The
                    // folder leaves its old parent's list and joins the destination's list, but
                    // only if that list is already loaded.
                    if (this._Parent != null && this._Parent.SubDirectories != null) {
                        this._Parent.SubDirectories.Remove(this);
                    }

                    this._Parent = destination;
                    if (destination.SubDirectories != null) {
                        destination.SubDirectories.Add(this);
                    }

                    return true;
                } catch (Exception e) {
                    return new CloudResultError(e.Message);
                }
            }
        }

        /// <summary>
        /// Returns success without a request when a subfolder with that name is already known
        /// locally.
        /// </summary>
        public override CloudResult CreateSubfolder(string name) {
            if (base.GetSubfolderByName(name) != null) {
                return true;
            }

            using (var client = new WebClient()) {
                // The body carries this folder's Id as the parent plus the encoded name. It is
                // posted to the fixed URL M50(1042), not to a URL built from this folder.
                string body = StringResolver.M50(1004) + base.Id + StringResolver.M50(1026) + OAuthSigner.PercentEncode(name);
                string url = StringResolver.M50(1042);
                string signedUrl = url + StringResolver.M50(474) + body;
                // Signing and header setup sit outside the try, so an exception raised there
                // reaches the caller.
                string authorization = OAuthSigner.BuildSignedQueryLocked(
                    ((CloudProvider4Shared)this.CloudProvider).sf(),
                    ((CloudProvider4Shared)this.CloudProvider).P8(),
                    signedUrl,
                    StringResolver.M50(612)); ;

                client.Encoding = Encoding.UTF8;
                client.Headers.Add(StringResolver.M50(336), StringResolver.M50(352));
                client.Headers.Add(StringResolver.M50(254), authorization);
                client.Headers[HttpRequestHeader.ContentType] = StringResolver.M50(490);

                try {
                    string response = client.UploadString(url, StringResolver.M50(612), body);
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    serializer.MaxJsonLength = int.MaxValue;
                    Dictionary<string, object> properties = serializer.Deserialize<Dictionary<string, object>>(response);
                    // The returned record is added straight to SubDirectories with this folder as
                    // parent, so the new folder shows up without a Refresh.
                    this.AddSubfolder(properties);
                    return true;
                } catch (WebException w) {
                    if (w.Response != null) {
                        Console.WriteLine(new StreamReader(w.Response.GetResponseStream()).ReadToEnd());
                    }
                } catch { }
            }

            return false;
        }

        /// <summary>
        /// Sends the verb M50(560) with an empty body. Unlike the other operations, it does not
        /// require a parent object.
        /// </summary>
        public override CloudResult Delete() {
            using (var client = new WebClient()) {
                try {
                    string url = StringResolver.M50(820) + base.Id;
                    string authorization = OAuthSigner.BuildSignedQueryLocked(
                        ((CloudProvider4Shared)this.CloudProvider).sf(),
                        ((CloudProvider4Shared)this.CloudProvider).P8(),
                        url,
                        StringResolver.M50(560)); ;

                    client.Encoding = Encoding.UTF8;
                    client.Headers.Add(StringResolver.M50(336), StringResolver.M50(352));
                    client.Headers.Add(StringResolver.M50(254), authorization);

                    // Success means an empty response body. Any content counts as failure and
                    // leaves the local tree untouched.
                    if (client.UploadString(url, StringResolver.M50(560), "").Length == 0) {
                        if (this._Parent != null && this._Parent.SubDirectories != null) {
                            this._Parent.SubDirectories.Remove(this);
                        }

                        return true;
                    } else {
                        return false;
                    }
                } catch {
                    return false;
                }
            }
        }

        public override CloudResult Copy(ICloudFolder destination) {
            if (this._Parent == null) {
                return false;
            }

            using (var client = new WebClient()) {
                try {
                    // The listings are loaded before copying if they have not been loaded yet.
                    // Refresh's result is ignored, and it reports failure as false instead of
                    // throwing.
                    if (base.Files == null || base.SubDirectories == null) {
                        this.Refresh();
                    }

                    string body = StringResolver.M50(576) + destination.Id;
                    string url = StringResolver.M50(820) + base.Id + StringResolver.M50(624);
                    string signedUrl = url + StringResolver.M50(474) + body;
                    string authorization = OAuthSigner.BuildSignedQueryLocked(
                        ((CloudProvider4Shared)this.CloudProvider).sf(),
                        ((CloudProvider4Shared)this.CloudProvider).P8(),
                        signedUrl,
                        StringResolver.M50(612));

                    client.Encoding = Encoding.UTF8;
                    client.Headers.Add(StringResolver.M50(336), StringResolver.M50(352));
                    client.Headers.Add(StringResolver.M50(254), authorization);
                    client.Headers[HttpRequestHeader.ContentType] = StringResolver.M50(490);

                    // The response is not parsed. The destination is refreshed instead, so the
                    // copy appears in its listing.
                    client.UploadString(url, StringResolver.M50(612), body);

                    destination.Refresh();
                    return true;
                } catch (Exception ex) {
                    return new CloudResultError(ex.Message);
                }
            }
        }

        public override IUploader CreateUploader(
            Stream steam,
            string file_name,
            long file_length,
            DateTime accessed,
            DateTime modify,
            string etag = "") {
            // Loads the listing before creating the uploader if files were never fetched, so
            // FileUploader works on a populated folder.
            if (base.Files == null) {
                this.Refresh();
            }

            return new FileUploader(this, steam, file_name, file_length, accessed, modify);
        }

        /// <summary>
        /// Opens the value stored under M50(1118) in the record with Process.Start. Failures are
        /// swallowed, and nothing happens when there is no record or no value.
        /// </summary>
        public override void OpenInWebBrowser() {
            if (this.itemProperties != null && this.itemProperties.ContainsKey(StringResolver.M50(1118)) &&
                this.itemProperties[StringResolver.M50(1118)] != null) {
                try {
                    System.Diagnostics.Process.Start(this.itemProperties[StringResolver.M50(1118)] as String);
                } catch { }
            }
        }

        /// <summary>
        /// Returns "" when there is no record or no value under M50(1118). Because of the `as
        /// string` cast, a value that is not a string gives null.
        /// </summary>
        public override string GetShareLink() {
            return this.itemProperties == null || !this.itemProperties.ContainsKey(StringResolver.M50(1118)) || this.itemProperties[StringResolver.M50(1118)] == null
                ? ""
                : this.itemProperties[StringResolver.M50(1118)] as string;
        }
    }
}
