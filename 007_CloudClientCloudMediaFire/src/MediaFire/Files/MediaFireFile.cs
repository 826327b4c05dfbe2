/*
 * Represents one remote file of the service and carries out its file operations through HTTP calls
 * that use the provider's session token. Each constructor passes the raw property dictionary to
 * ParseProperties, which fills the base fields and keeps the dictionary for GetDetails and
 * GetHash. Rename, Delete, Move and Copy refuse to run without a known parent folder. On a success
 * reply they update the name or the parent folders' cached file lists so the local tree matches.
 * GetDownloadUrl feeds HttpFileDownloader, which treats an empty-string result as failure.
 */
using System;
using System.Collections.Generic;
using CloudClient.Model;
using System.Net;
using System.Web;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace MediaFire.Files
{
    internal class MediaFireFile : CloudClient.Model.ICloudFile
    {
        
        /// <summary>
        /// Raw property dictionary as given to the constructor, kept by reference.
        /// </summary>
        private Dictionary<string, object> _properties;
        
        private byte[] _thumbnail;

        /// <summary>
        /// Used when the parent folder object is known, so the parent id and provider come from it;
        /// a parent_folder_key in the properties then overrides the id taken from the folder,
        /// because ParseProperties runs last.
        /// </summary>
        public MediaFireFile(Dictionary<string, object> properties, CloudClient.Model.ICloudFolder parent)
        {
            _Parent = parent;
            this.Parent_Id = parent.Id;
            this.CloudProvider = parent.CloudProvider;
            ParseProperties(properties);
        }

        /// <summary>
        /// Used without a parent object: _Parent stays null until FullPath builds one from
        /// Parent_Id, and until then Rename, Delete, Move and Copy return false.
        /// </summary>
        public MediaFireFile(Dictionary<string, object> properties, CloudClientCloudMediaFire.CloudProviderMediaFire provider)
        {
            _Parent = null;
            this.CloudProvider = provider;
            ParseProperties(properties);
        }

        public override string FullPath
        {
            get
            {
                // Lazily builds the parent folder from its id, so reading FullPath also gives the
                // file the parent that the modifying methods require. For example, "a.txt" in a
                // folder whose path is "/docs" gives "/docs/a.txt"; a file with neither parent nor
                // parent id yields just its name.
                if (_Parent == null && this.Parent_Id != null)
                {
                    _Parent = new CloudMediaFire.MediaFireFolder(this.Parent_Id, (CloudClientCloudMediaFire.CloudProviderMediaFire)this.CloudProvider);
                }
                if (_Parent != null)
                {
                    return _Parent.FullPath + "/" + Name;
                }
                return Name;
            }
        }

        public override Dictionary<string, object> GetDetails()
        {
            Dictionary<string, object> dictionary;
            
            // Copies only the listed keys, renaming file_extension to "File type" and created to
            // "Created"; absent keys are left out rather than added as null.
            dictionary = new Dictionary<string, object>();
            if (_properties.ContainsKey("file_extension"))
            {
                dictionary.Add("File type", _properties["file_extension"]);
            }
            if (_properties.ContainsKey("created"))
            {
                dictionary.Add("Created", _properties["created"]);
            }
            if (_properties.ContainsKey("client_mtime"))
            {
                dictionary.Add("client_mtime", _properties["client_mtime"]);
            }
            if (_properties.ContainsKey("hash"))
            {
                dictionary.Add("hash", _properties["hash"]);
            }
            if (_properties.ContainsKey("server_mtime"))
            {
                dictionary.Add("server_mtime", _properties["server_mtime"]);
            }
            if (_properties.ContainsKey("views"))
            {
                dictionary.Add("views", _properties["views"]);
            }
            if (_properties.ContainsKey("downloads"))
            {
                dictionary.Add("downloads", _properties["downloads"]);
            }
            if (_properties.ContainsKey("description"))
            {
                dictionary.Add("description", _properties["description"]);
            }
            return dictionary;
        }

        private void ParseProperties(Dictionary<string, object> properties)
        {
           
            _properties = properties;
            // The filename, quickkey, created and size entries are required: a missing one throws
            // KeyNotFoundException out of the constructor, and the casts throw if filename,
            // quickkey or created is not a string.
            this.Name = (string)properties["filename"];
            this.Id = (string)properties["quickkey"];
            if (properties.ContainsKey("parent_folder_key")) {
                this.Parent_Id = (string)properties["parent_folder_key"];
            }
            DateTime dateTime;
            // If the created text does not parse, dateTime keeps its default value instead of
            // failing.
            DateTime.TryParse((string)properties["created"], null, System.Globalization.DateTimeStyles.RoundtripKind, out dateTime);
            // The parsed time is read as Pacific time and converted to UTC, and the same value
            // serves as both created and updated time.
            dateTime = TimeZoneInfo.ConvertTimeToUtc(dateTime, TimeZoneInfo.FindSystemTimeZoneById("Pacific Standard Time"));
            base.CreatedTime = dateTime;
            base.UpdatedTime = dateTime;
            // Size goes through ToString so it parses whether the serializer produced a number or
            // a string.
            base.Size = long.Parse(properties["size"].ToString());
        }

        public override CloudResult Rename(string name)
        {
            if (_Parent == null)
            {
                return false;
            }
            using (WebClient webClient = new WebClient())
            {
                try
                {
                    string prefix = "filename=";
                    // The name is URL-encoded so spaces and characters such as & or = cannot break
                    // the form body.
                    string encodedName = HttpUtility.UrlEncode(name);
                    string text = prefix + encodedName + "&session_token=" + (base.CloudProvider as CloudClientCloudMediaFire.CloudProviderMediaFire).GetSessionToken() + "&curl=&content=";
                    text = text + "&quick_key=" + base.Id;
                    string text2 = webClient.UploadString("https://www.mediafire.com/api/file/update.php", text);
                    // Success is judged by searching the reply text for the result field rather
                    // than by parsing the JSON; only then is the local name changed.
                    if (!text2.Contains("\"result\":\"Success\""))
                    {
                        return false;
                    }
                    base.Name = name;
                    return true;
                }
                catch
                {
                }
            }
            // A network or HTTP error thrown by UploadString is swallowed and ends here as false.
            return false;
        }

        public override bool Touch(DateTime access, DateTime modified)
        {
            return false;
        }

        public override CloudResult Delete()
        {
            if (_Parent == null)
            {
                return false;
            }
            using (WebClient webClient = new WebClient())
            {
                try
                {
                   
                    string text = "https://www.mediafire.com/api/1.1/file/delete.php?response_format=json&session_token=" + (base.CloudProvider as CloudClientCloudMediaFire.CloudProviderMediaFire).GetSessionToken() + "&curl=&content=";
                    text = text + "&quick_key=" + base.Id;
                    string text2 = webClient.UploadString("https://www.mediafire.com/api/1.0/file/delete.php", text);
                    if (!text2.Contains("\"result\":\"Success\""))
                    {
                        return false;
                    }
                    // On success the file is dropped from the parent's cached list when that list
                    // has been loaded.
                    if (_Parent != null && _Parent.Files != null)
                    {
                        _Parent.Files.Remove(this);
                    }
                    return true;
                }
                catch
                {
                }
            }
            return false;
        }
        
        public override CloudResult Move(CloudClient.Model.ICloudFolder folder)
        {
            if (_Parent == null)
            {
                return false;
            }
            // Moving into the current parent is refused before any request.
            if (folder == base.Parent)
            {
                return false;
            }
            WebClient webClient = new WebClient();
            try
            {
                // A file with the same name already in the target is deleted first, so the move
                // overwrites it; the move goes ahead whatever that delete returns.
                CloudClient.Model.ICloudFile fileByName = folder.GetFileByName(base.Name);
                if (fileByName != null)
                {
                    fileByName.Delete();
                }
                string text = "https://www.mediafire.com/api/file/move.php?quick_key=" + base.Id + "&folder_key=" + folder.Id + "&session_token=" + (base.CloudProvider as CloudClientCloudMediaFire.CloudProviderMediaFire).GetSessionToken() + "&curl=&content=";
                string text2 = webClient.UploadString("https://www.mediafire.com/api/1.0/file/move.php", text);
                if (!text2.Contains("\"result\":\"Success\""))
                {
                    return false;
                }
                // Local state changes only after a success reply: the file leaves the old parent's
                // cache, points at the new folder, and joins that folder's cache if it is loaded.
                if (_Parent != null && _Parent.Files != null)
                {
                    _Parent.Files.Remove(this);
                }
                _Parent = folder;
                this.Parent_Id = folder.Id;
                if (folder.Files != null)
                {
                    folder.Files.Add(this);
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        public override CloudResult Copy(CloudClient.Model.ICloudFolder folder)
        {
            if (_Parent == null)
            {
                return false;
            }
            if (folder == base.Parent)
            {
                return false;
            }
            WebClient webClient = new WebClient();
            try
            {
                CloudClient.Model.ICloudFile fileByName = folder.GetFileByName(base.Name);
                if (fileByName != null)
                {
                    fileByName.Delete();
                }
                string text = "https://www.mediafire.com/api/file/move.php?quick_key=" + base.Id + "&folder_key=" + folder.Id + "&session_token=" + (base.CloudProvider as CloudClientCloudMediaFire.CloudProviderMediaFire).GetSessionToken() + "&curl=&content=";
                string reply = webClient.UploadString("https://www.mediafire.com/api/1.0/file/copy.php", text);
                if (!reply.Contains("\"result\":\"Success\""))
                {
                    return false;
                }
                // The lookbehind and lookahead capture just the value of new_quickkey. If the
                // value is absent, Result throws NotSupportedException, which the catch turns into
                // false.
                Regex regex = new Regex("(?<=\"new_quickkey\":\").*?(?=\")");
                string text2 = regex.Match(reply).Result("$0");
                text = "https://www.mediafire.com/api/1.1/file/delete.php?response_format=json&session_token=" + (base.CloudProvider as CloudClientCloudMediaFire.CloudProviderMediaFire).GetSessionToken() + "&response_format=json";
                text = text + "&quick_key=" + text2;
                string text3 = "https://www.mediafire.com/api/get_info.php?url=" + text;
                string text4 = webClient.DownloadString(text3);
                JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
                javaScriptSerializer.MaxJsonLength = int.MaxValue;
                // MaxJsonLength is raised so that long info replies are not rejected; the
                // file_info object under response then describes the new copy.
                Dictionary<string, object> dictionary = javaScriptSerializer.Deserialize<Dictionary<string, object>>(text4);
                Dictionary<string, object> dictionary2 = (Dictionary<string, object>)dictionary["response"];
                dictionary2 = (Dictionary<string, object>)dictionary2["file_info"];
                // The copy becomes its own file object with the target folder as parent, while
                // this object keeps its place.
                MediaFireFile mediaFireFile = new MediaFireFile(dictionary2, folder);
                if (folder.Files != null)
                {
                    folder.Files.Add(mediaFireFile);
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        public override IDownloader CreateDownloader(ref string error)
        {
            // error is not set here; the downloader asks for the URL only when its download
            // starts.
            var httpDownload = new Downloads.HttpFileDownloader(this);

            return httpDownload;
        }

        public override byte[] GetThumbnail()
        {
            // No thumbnail is fetched, so callers get null.
            return null;
        }

        public override void OpenInWebBrowser()
        {
            try
            {
                // Any failure to launch the default browser is swallowed.
                System.Diagnostics.Process.Start("https://www.mediafire.com/file/");
            }
            catch
            {
            }
        }

        public override string GetDownloadUrl()
        {
            using (WebClient webClient = new WebClient())
            {
                try
                {
                    string text = "https://www.mediafire.com/api/file/move.php?quick_key=" + base.Id + "&link_type=direct_download&response_format=xml&session_token=" + (base.CloudProvider as CloudClientCloudMediaFire.CloudProviderMediaFire).GetSessionToken() + "&curl=&content=";
                    string text2 = webClient.UploadString("https://www.mediafire.com/api/1.0/file/get_links.php", text);
                    // The reply is requested as XML, so success is checked by the text of the
                    // result element.
                    if (!text2.Contains("<result>Success</result>"))
                    {
                        return "";
                    }
                    // The regex takes the text between the direct_download tags. A missing element
                    // makes Result throw, which ends in the empty string that callers treat as
                    // failure.
                    Regex regex = new Regex("(?<=<direct_download>).*?(?=</direct_download>)");
                    return regex.Match(text2).Result("$0");
                }
                catch
                {
                }
            }
            return "";
        }

        public override string GetShareLink()
        {
            using (WebClient webClient = new WebClient())
            {
                try
                {
                    string text = "https://www.mediafire.com/api/file/move.php?quick_key=" + base.Id + "&link_type=share_files_one_link&response_format=xml&session_token=" + (base.CloudProvider as CloudClientCloudMediaFire.CloudProviderMediaFire).GetSessionToken() + "&curl=&content=";
                    string text2 = webClient.UploadString("https://www.mediafire.com/api/1.0/file/get_links.php", text);
                    if (!text2.Contains("<result>Success</result>"))
                    {
                        return "";
                    }
                    // The share link is the normal_download element of the same kind of reply, and
                    // any failure yields an empty string.
                    Regex regex = new Regex("(?<=<normal_download>).*?(?=</normal_download>)");
                    return regex.Match(text2).Result("$0");
                }
                catch
                {
                }
            }
            return "";
        }

        public override Hash GetHash(HashEnum hashKind)
        {
            // Only SHA256 is answered, from the stored hash property; any other kind, or a file
            // without a hash, gives null.
            if (hashKind == HashEnum.SHA256 && _properties.ContainsKey("hash"))
            {
                return new Hash(HashEnum.SHA256, _properties["hash"] as string);
            }
            return null;
        }
    }
}
