/*
 * Represents one Drive file built from a Drive v2 JSON dictionary and carries out the cloud-file
 * operations on it. UpdateFromProperties is where the JSON is copied into name, id, parent id,
 * dates, size and download URL. The constructors call it, and Rename, Touch and Move call it again
 * with the server's reply so the object mirrors the remote state. Each remote call uses a fresh
 * WebClient with the provider's access token in the query string and catches every exception,
 * reporting failure as false, null or an empty string. Rename, Touch, Delete, Move and Copy return
 * false while _Parent is null; _Parent is set either by a constructor or lazily by FullPath.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Globalization;
using System.Web.Script.Serialization;
using System.Collections;
using CloudClient.Model;
using CloudClientGoogleDrive;
using Folders;
using Downloads;

namespace DriveFiles
{
    // IFileSystemItem   <-- ICloudItem <-- ICloudFile 
    // IFileSystemItem   <-- ICloudItem <-- ICloudFolder
    class GoogleDriveFile : ICloudFile
    {
        /// <summary>
        /// Comes from the downloadUrl key or from one chosen export link. UpdateFromProperties does
        /// not reset it, so a later reply lacking both keys keeps the earlier value.
        /// </summary>
        string downloadUrl;
        /// <summary>
        /// Holds the extension of the chosen export format. It is empty when the file has a direct
        /// downloadUrl or when the fallback export link was used, and CreateDownloader appends it.
        /// </summary>
        private string real_extension;
        /// <summary>
        /// Holds the raw JSON last applied. GetDetails, GetThumbnail, OpenInWebBrowser,
        /// GetShareLink and GetHash read their keys from it.
        /// </summary>
        Dictionary<string, object> m_properties;
        /// <summary>
        /// Caches the thumbnail bytes after the first successful fetch. A failed fetch leaves it
        /// null, so the next call tries again.
        /// </summary>
        private byte[] thumbnail;

        internal string GetContentUrl()
        {
            return this.downloadUrl;
        }

        public override string FullPath
        {
            get
            {
                // When _Parent is null but a parent id is known, a folder object is built from
                // that id. Every later read then reuses it through the recursive branch.
                if (this._Parent == null && Parent_Id!=null)
                {
                    //parent is null for the first time, let's get from id.
                    _Parent = new GoogleDriveFolder(Parent_Id, (CloudProviderGoogleDrive)CloudProvider);
                }
                if (this._Parent != null)
                {
                    // Builds the path recursively through the parent's own FullPath, joined with
                    // backslashes. For example, a parent path of "Docs" and a name of "a.txt" give
                    // "Docs\a.txt".
                    return this._Parent.FullPath + @"\" + base.Name;
                }
                else
                {
                    if (this.Parent_Id != null && this.Parent_Id.Length != 0)
                    {
                        return base.Name;
                    }
                    else
                    {
                        // With no parent id, this asks the provider for a folder looked up by this
                        // file's own Id. If one is returned, it is cached as the parent together
                        // with its id, so later reads take the recursive branch.
                        ICloudFolder p = ((CloudProviderGoogleDrive)CloudProvider).GetFolder(Id);
                        if (p != null)
                        {
                            Parent_Id = p.Id;
                            this._Parent = p;
                            return p.Name + @"\" + base.Name;
                        }

                        return base.Name;
                    }
                }

            }
        } // full unique path

        /// <summary>
        /// Builds a display dictionary with readable labels from optional JSON keys; absent keys
        /// are skipped. Entries from capabilities and image_properties are added under their own
        /// keys. Add throws ArgumentException if one of those keys equals a label already present,
        /// and nothing here catches that.
        /// </summary>
        public override Dictionary<string,object> GetDetails()
        {
            Dictionary<string, object> details = new Dictionary<string, object>();

            if (m_properties.ContainsKey("modifiedByMeDate"))
            {
                details.Add("Modified by me",m_properties["modifiedByMeDate"]);
            }
            if (m_properties.ContainsKey("lastViewedByMeDate"))
            {
                details.Add("Last viewed", m_properties["lastViewedByMeDate"]);
            }

            if (m_properties.ContainsKey("description"))
            {
                details.Add("Description", m_properties["description"]);
            }

            if (m_properties.ContainsKey("parentsCollection"))
            {
                string s = "";
                // Each parent id is followed by ", ". For example, parents A and B give "A, B, ".
                foreach (Dictionary<string, object> a in m_properties["parentsCollection"] as ArrayList)
                {
                    s += a["id"] + ", ";
                }
                details.Add("Parents", s);
            }

            if (m_properties.ContainsKey("md5Checksum"))
            {
                details.Add("Has thumbnail",m_properties["md5Checksum"]);
            }
            if (m_properties.ContainsKey("capabilities"))
            {
                foreach(KeyValuePair<string,object> x in (Dictionary<string,object>)m_properties["capabilities"]) 
                {
                    details.Add(x.Key, x.Value);
                }
            }
            if (m_properties.ContainsKey("image_properties"))
            {
                foreach (KeyValuePair<string, object> x in (Dictionary<string, object>)m_properties["image_properties"])
                {
                    if (x.Key == "time")
                    {
                        // The value is read as milliseconds and turned into a date counted from
                        // midnight, 1 January of year 1. For example, 90000 gives "01/01/0001
                        // 00:01:30". int.Parse throws on non-numeric values or values beyond int
                        // range.
                        int msec = int.Parse(x.Value.ToString());
                        TimeSpan ts = new TimeSpan(0, 0, 0, 0, msec);
                        details.Add("Time", new DateTime(ts.Ticks).ToString("dd/MM/yyyy HH:mm:ss"));
                    }
                    else
                    {
                        details.Add(x.Key, x.Value);
                    }
                }
            }
            return details;
        }
        /// <summary>
        /// The title, id, createdDate and modifiedDate keys are read with the indexer, so a
        /// dictionary missing any of them throws KeyNotFoundException. That propagates out of the
        /// constructors, or is caught by Rename, Touch and Move.
        /// </summary>
        private void UpdateFromProperties(Dictionary<string, object> properties)
        {
            m_properties = properties;
            real_extension = "";

            this.Name = properties["title"] as string;
            this.Id = properties["id"] as string;
            // A direct downloadUrl wins. Otherwise one export link is chosen in a fixed order of
            // preference, and its extension is recorded so the saved file gets a matching suffix.
            if (properties.ContainsKey("downloadUrl"))
            {
                downloadUrl = properties["downloadUrl"] as string;
            }
            else if (properties.ContainsKey("exportLinks"))
            {
                Dictionary<string, object> link = properties["exportLinks"] as Dictionary<string, object>;
                if (link.ContainsKey("application/vnd.openxmlformats-officedocument.presentationml.presentation"))
                {
                    this.downloadUrl = link["application/vnd.openxmlformats-officedocument.presentationml.presentation"] as string;
                    real_extension = ".pptx";
                }
                else if (link.ContainsKey("application/vnd.oasis.opendocument.presentation"))
                {
                    this.downloadUrl = link["application/vnd.oasis.opendocument.presentation"] as string;
                    real_extension = ".odp";
                }
                else if (link.ContainsKey("application/vnd.oasis.opendocument.spreadsheet"))
                {
                    this.downloadUrl = link["application/vnd.oasis.opendocument.spreadsheet"] as string;
                    real_extension = ".ods";
                }
                else if (link.ContainsKey("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"))
                {
                    this.downloadUrl = link["application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"] as string;
                    real_extension = ".xlsx";
                }
                else if (link.ContainsKey("application/vnd.oasis.opendocument.text"))
                {
                    this.downloadUrl = link["application/vnd.oasis.opendocument.text"] as string;
                    real_extension = ".odt";
                }
                else if (link.ContainsKey("application/pdf"))
                {
                    this.downloadUrl = link["application/pdf"] as string;
                    real_extension = ".pdf";
                }
                else if (link.ContainsKey("application/x-vnd.oasis.opendocument.spreadsheet"))
                {
                    this.downloadUrl = link["application/x-vnd.oasis.opendocument.spreadsheet"] as string;
                    real_extension = ".ods";
                }
                else if (link.ContainsKey("application/msword"))
                {
                    this.downloadUrl = link["application/msword"] as string;
                    real_extension = ".docx";
                }
                
                // If no preferred format matched, this takes the first entry in the dictionary's
                // enumeration and leaves real_extension empty. An empty exportLinks dictionary
                // leaves the URL unset.
                if (downloadUrl == null || downloadUrl.Length==0)
                {
                    foreach (KeyValuePair<string, object> kvp in link)
                    {
                        downloadUrl = (string)kvp.Value;
                        break;
                    }
                }
            }

            // Only the first entry of parentsCollection becomes Parent_Id; any further parents are
            // ignored here.
            if (properties.ContainsKey("parentsCollection"))
            {
                ArrayList parents = (ArrayList)properties["parentsCollection"];
                if (parents.Count > 0)
                {
                    Dictionary<string, object> parent = (Dictionary<string, object>)parents[0];
                    this.Parent_Id = (string)parent["id"];
                }
            }

            DateTime parsedTime;
            // On a parse failure TryParse yields DateTime.MinValue, and that value is stored.
            // RoundtripKind keeps a trailing "Z" as a UTC DateTime.
            bool ok = DateTime.TryParse((string)properties["createdDate"], null, DateTimeStyles.RoundtripKind, out parsedTime);
            this.CreatedTime = parsedTime;

            DateTime.TryParse((string)properties["modifiedDate"], null, DateTimeStyles.RoundtripKind, out parsedTime);
            this.UpdatedTime = parsedTime;

            // Calling ToString before parsing accepts the size whether the JSON holds it as a
            // string or a number. When the key is absent, Size keeps its previous value.
            if (properties.ContainsKey("fileSize"))
                this.Size = long.Parse(properties["fileSize"].ToString());
        }
        /// <summary>
        /// The parent must be non-null, because its CloudProvider is read before the properties are
        /// applied.
        /// </summary>
        public GoogleDriveFile(Dictionary<string, object> properties, ICloudFolder parent)
        {

            this._Parent = parent;
            this.CloudProvider = parent.CloudProvider;
            this.UpdateFromProperties(properties);
        }

        /// <summary>
        /// Leaves the parent unset; FullPath resolves it later from Parent_Id or from the provider.
        /// </summary>
        public GoogleDriveFile(Dictionary<string, object> properties, CloudProviderGoogleDrive cloudProvider)
        {
           this._Parent = null; 
           this.CloudProvider = cloudProvider;
            this.UpdateFromProperties(properties);
        }
        /// <summary>
        /// Serialize turns the new name into an escaped JSON string literal. The PUT reply then
        /// refreshes every field, including Name. The cast of _Parent to GoogleDriveFolder throws
        /// for other folder types, and that ends in false.
        /// </summary>
        public override bool Rename(string newName) // returns if successfull (permission...)
        {
            if(this._Parent==null)
                return false;
            
            WebClient client = new WebClient();
            try
            {
                string body = "{\"title\":" + new JavaScriptSerializer().Serialize(newName) + "}";

                client.Encoding = UTF8Encoding.UTF8;
                client.Headers.Add(HttpRequestHeader.ContentType, "application/json");

                string result = client.UploadString("https://www.googleapis.com/drive/v2/files/" + this.Id + "?access_token=" + ((CloudProviderGoogleDrive)(((GoogleDriveFolder)this._Parent).CloudProvider)).AccessToken, "PUT", body);
                JavaScriptSerializer jss = new JavaScriptSerializer();
                jss.MaxJsonLength = Int32.MaxValue;
                Dictionary<string, object> dict = jss.Deserialize<Dictionary<string, object>>(result);

                UpdateFromProperties(dict);
                return true;
            }
            catch
            {
                return false;
            }


        }
        public override bool Touch(DateTime createTime, DateTime modifiedTime)
        {
            if (this._Parent == null)
                return false;

            WebClient client = new WebClient();
            try
            {
                // Sends only the modified time, converted to UTC with milliseconds and a Z suffix;
                // setModifiedDate=true in the query tells the server to apply it. The server's
                // reply then refreshes this object.
                string body = "{\"modifiedDate\":\"" + modifiedTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ") + "\"}";

                client.Encoding = UTF8Encoding.UTF8;
                client.Headers.Add(HttpRequestHeader.ContentType, "application/json");

                string result = client.UploadString("https://www.googleapis.com/drive/v2/files/" + this.Id + "?setModifiedDate=true&access_token=" + ((CloudProviderGoogleDrive)(((GoogleDriveFolder)this._Parent).CloudProvider)).AccessToken, "PUT", body);
                JavaScriptSerializer jss = new JavaScriptSerializer();
                jss.MaxJsonLength = Int32.MaxValue;
                Dictionary<string, object> dict = jss.Deserialize<Dictionary<string, object>>(result);

                UpdateFromProperties(dict);
                return true;
            }
            catch
            {
                return false;
            }


        }
        public override bool Delete()
        {
            if (this._Parent == null)
                return false;

            WebClient client = new WebClient();
            try
            {
                // A DELETE is sent with an empty body. Only after it succeeds is the file removed
                // from the parent's cached Files list, so a failed request leaves the list
                // untouched.
                string result = client.UploadString("https://www.googleapis.com/drive/v2/files/" + this.Id + "?access_token=" + ((CloudProviderGoogleDrive)(((GoogleDriveFolder)this._Parent).CloudProvider)).AccessToken, "DELETE", "");

                if (this._Parent != null && this._Parent.Files != null)
                {
                    this._Parent.Files.Remove(this);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        public override bool Move(ICloudFolder folder)
        {
            if (this._Parent == null)
                return false;

            // Passing the current parent object returns false without sending any request.
            if (folder == this.Parent)
                return false;

            WebClient client = new WebClient();
            try
            {
                // The body replaces the file's parents with the target folder alone.
                string body = "{\"parents\":[{\"id\":\"" + folder.Id + "\"}]}";

                client.Encoding = UTF8Encoding.UTF8;
                client.Headers.Add(HttpRequestHeader.ContentType, "application/json");

                string result = client.UploadString("https://www.googleapis.com/drive/v2/files/" + this.Id + "?access_token=" + ((CloudProviderGoogleDrive)(((GoogleDriveFolder)this._Parent).CloudProvider)).AccessToken, "PUT", body);
                JavaScriptSerializer jss = new JavaScriptSerializer();
                jss.MaxJsonLength = Int32.MaxValue;
                Dictionary<string, object> dict = jss.Deserialize<Dictionary<string, object>>(result);

                UpdateFromProperties(dict);

                //update parents...
                if (this._Parent != null && this._Parent.Files != null)
                {
                    this._Parent.Files.Remove(this);
                }

                _Parent = folder;

                if (folder.Files != null)
                {
                    folder.Files.Add(this);
                }


                return true;
            }
            catch
            {
                return false;
            }
        }
        public override bool Copy(ICloudFolder folder)
        {
            if (this._Parent == null)
                return false;

            if (folder == this.Parent)
                return false;

            WebClient client = new WebClient();
            try
            {
                string body = "{\"parents\":[{\"id\":\"" + folder.Id + "\"}]}";

                client.Encoding = UTF8Encoding.UTF8;
                client.Headers.Add(HttpRequestHeader.ContentType, "application/json");

                // The copy endpoint returns the new file's JSON. That becomes a separate
                // GoogleDriveFile under the target folder, and this object is left unchanged.
                string result = client.UploadString("https://www.googleapis.com/drive/v2/files/" + this.Id + "/copy?access_token=" + ((CloudProviderGoogleDrive)(((GoogleDriveFolder)this._Parent).CloudProvider)).AccessToken, "POST", body);
                JavaScriptSerializer jss = new JavaScriptSerializer();
                jss.MaxJsonLength = Int32.MaxValue;
                Dictionary<string, object> dict = jss.Deserialize<Dictionary<string, object>>(result);

                GoogleDriveFile fd = new GoogleDriveFile(dict, folder);

                if (folder.Files != null)
                {
                    folder.Files.Add(fd);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// The ref string gains the export extension when there is one. For example, "report"
        /// becomes "report.pptx" for a presentation exported as pptx. The returned downloader is
        /// bound to this file.
        /// </summary>
        public override IDownloader CreateDownloader(ref string downloadUrl)
        {
            if (real_extension != null && real_extension.Length > 0)
            {
                downloadUrl = downloadUrl + real_extension;
            }
            HttpFileDownloader dd = new HttpFileDownloader(this);
            return dd;
        }

        /// <summary>
        /// Returns the cached bytes when present. Otherwise it downloads thumbnailLink once, and
        /// yields null when the key is missing or the download fails.
        /// </summary>
        public override byte[] GetThumbnail()
        {
            if (this.thumbnail != null)
                return this.thumbnail;

            if (this.m_properties.ContainsKey("thumbnailLink"))
            {
                try
                {
                    string thumbUrl = this.m_properties["thumbnailLink"] as string;
                    WebClient request = new WebClient();
                    this.thumbnail = request.DownloadData(thumbUrl);
                    return this.thumbnail;
                }
                catch
                {
                }
            }

            
            return null;
        }
        public override void OpenInWebBrowser()
        {
            // The webViewLink lookup sits outside the try, so m_properties must contain that key.
            // Only a failure to launch the URL is swallowed.
            string url = this.m_properties["webViewLink"] as string;
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch
            {
            }

        }
        public override string GetDownloadUrl()
        {
            // The token is joined with "&", which requires the content URL to already carry a
            // query string.
            return this.GetContentUrl() + "&access_token=" + ((CloudProviderGoogleDrive)base.CloudProvider).AccessToken;
        }
        /// <summary>
        /// Returns webContentLink when public read access exists or has just been granted. The
        /// first request lists the file's permissions; an anyone/reader entry returns the link at
        /// once. Otherwise a new anyone/reader permission is posted, and the link is returned only
        /// if the reply confirms it. Any exception, including a null _Parent or a missing
        /// webContentLink, yields an empty string.
        /// </summary>
        public override string GetShareLink()
        {
            WebClient request = new WebClient();
            try
            {
                        Dictionary<string, object> dict;
                        request.Encoding = UTF8Encoding.UTF8;
                        request.Headers.Add(HttpRequestHeader.ContentType, "application/json");

                        string result = request.DownloadString("https://www.googleapis.com/drive/v2/files/" + this.Id + "/permissions?access_token=" + ((CloudProviderGoogleDrive)(((GoogleDriveFolder)this._Parent).CloudProvider)).AccessToken);

                        JavaScriptSerializer jss = new JavaScriptSerializer();
                        jss.MaxJsonLength = Int32.MaxValue;

                        Dictionary<string, object> deserialized = jss.Deserialize<Dictionary<string, object>>(result);
                        ArrayList list = (ArrayList)deserialized["items"];
                        foreach (object o in list)
                        {
                            dict = (Dictionary<string, object>)o;
                            if (dict.ContainsKey("type") && (string)dict["type"] == "anyone" && dict.ContainsKey("role") && (string)dict["role"] == "reader")
                            {
                                return (string)this.m_properties["webContentLink"];
                                
                            }
                        }

                        string body = "{\"role\": \"reader\", \"type\": \"anyone\"}";
                        request.Headers.Add(HttpRequestHeader.ContentType, "application/json");

                        result = request.UploadString("https://www.googleapis.com/drive/v2/files/" + this.Id + "/permissions?access_token=" + ((CloudProviderGoogleDrive)(((GoogleDriveFolder)this._Parent).CloudProvider)).AccessToken, "POST", body);
                        dict = jss.Deserialize<Dictionary<string, object>>(result);
                        if (dict.ContainsKey("type") && (string)dict["type"] == "anyone" && dict.ContainsKey("role") && (string)dict["role"] == "reader")
                        {
                            return (string)this.m_properties["webContentLink"];
                        }




            }
            catch
            {
                return "";
            }

            // Reached when the posted permission came back without the anyone/reader pair.
            return "";

        }

        /// <summary>
        /// Only MD5 is answered, taken from md5Checksum. Any other hash type, or a file without
        /// that key, gives null.
        /// </summary>
        public override Hash GetHash(HashEnum HT)
        {
            if (HT == HashEnum.MD5 && this.m_properties.ContainsKey("md5Checksum"))
            {
                return new Hash(HashEnum.MD5, this.m_properties["md5Checksum"] as string);
            }
                return null;
        }
    }
}
