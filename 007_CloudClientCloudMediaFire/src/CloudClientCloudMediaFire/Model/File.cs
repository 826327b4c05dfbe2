/*
 * Wraps one MediaFire file for the generic cloud client, built from a property dictionary returned
 * by the MediaFire API. Rename, delete, move, copy and link lookups are calls to the MediaFire web
 * API, each authenticated with the provider's session token. Mutating calls check the XML reply
 * for a success marker and only then update the local name or the cached Files lists of the
 * folders, so the in-memory tree follows the server. Downloads go through MediaFireDownloader,
 * which asks the file for its normal download link and streams it by HTTP GET, optionally from a
 * byte offset.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Collections.Generic;
using System.IO;
using System.Net;
using CloudClient.Model;
using CloudClient.Export;

namespace CloudClientCloudMediaFire.Model
{
    class MediaFireFile : ICloudFile
    {
        /// <summary>
        /// Raw property dictionary the object was parsed from, kept as received.
        /// </summary>
        Dictionary<string, object> m_jsonBlob;

        byte[] m_Thumbnail;

        /// <summary>
        /// Used when the containing folder object is known. Parent_Id is set from the folder first,
        /// and ParseProperties may then overwrite it if the properties carry "parent_folderkey".
        /// </summary>
        public MediaFireFile(Dictionary<string, object> properties, ICloudFolder d)
        {
            _Parent = d;
            this.Parent_Id = d.Id;
            this.CloudProvider = d.CloudProvider;
            ParseProperties(properties);
        }

        /// <summary>
        /// Used when no folder object exists, so Parent_Id comes only from the properties and
        /// FullPath creates the parent folder later if needed.
        /// </summary>
        public MediaFireFile(Dictionary<string, object> properties,
            CloudClientCloudMediaFire.CloudProviderMediaFire d)
        {
            _Parent = null;
            this.CloudProvider = (d as ICloudProvider);
            ParseProperties(properties);
        }

        /// <summary>
        /// Builds the path recursively through the parent's FullPath, creating a MediaFireFolder
        /// from Parent_Id on first use and caching it in _Parent. A file with no parent at all
        /// yields just its Name.
        /// </summary>
        public override string FullPath
        {
            get
            {
                if(_Parent == null && Parent_Id != null)
                {
                    _Parent = new MediaFireFolder(Parent_Id, (CloudProvider as CloudClientCloudMediaFire.CloudProviderMediaFire));
                }

                if(_Parent != null)
                    return _Parent.FullPath + "/" + Name;
                else
                    return Name;
            }
        }

        /// <summary>
        /// Expects "filename", "quickkey", "created" and "size" keys; a missing one throws
        /// KeyNotFoundException. "parent_folderkey" is optional.
        /// </summary>
        void ParseProperties(Dictionary<string, object> d)
        {
            m_jsonBlob = d;

            this.Name = (string)d["filename"];
            this.Id = (string)d["quickkey"];
            if (d.ContainsKey("parent_folderkey"))
                this.Parent_Id = (string)d["parent_folderkey"];
            DateTime date;
            // The created text is treated as Pacific time and converted to UTC; the same value
            // fills both CreatedTime and UpdatedTime.
            DateTime.TryParse((string)d["created"], null,
                System.Globalization.DateTimeStyles.RoundtripKind, out date);
            date = TimeZoneInfo.ConvertTimeToUtc(date, TimeZoneInfo.FindSystemTimeZoneById("Pacific Standard Time"));
            this.CreatedTime = date;
            this.UpdatedTime = date;
            // Going through ToString lets the size parse whether the deserializer produced a
            // number or a string.
            this.Size = long.Parse(d["size"].ToString());
        }

        /// <summary>
        /// Returns false for a file with no parent object, on any exception, or when the reply
        /// lacks the success marker. Name changes locally only after success.
        /// </summary>
        public override bool Rename(string d)
        {
            if (_Parent == null)
                return false;

            using (WebClient wc = new WebClient())
            {
                try{
                    string uploadstring = "https://www.mediafire.com/api/file/update.php?filename=" + HttpUtility.UrlEncode(d)
                        + "&session_token=" + (CloudProvider as CloudClientCloudMediaFire.CloudProviderMediaFire).GetSessionToken();
                    uploadstring = uploadstring + "&quick_key=" + Id;
                    // The URL carries all parameters in its query string; the uploaded text is
                    // only the request body.
                    string result = (wc.UploadString(uploadstring, "api/updateitem/"));

                    if (result.Contains("<result>Success</result>") == false)
                        return false;

                    this.Name = d;
                    return true;
                } catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Timestamps cannot be set through this provider, so it always reports failure.
        /// </summary>
        public override bool Touch(DateTime a, DateTime m)
        {
            return false;
        }

        /// <summary>
        /// On success the file is also taken out of its parent's cached Files list, if that list
        /// has been loaded.
        /// </summary>
        public override bool Delete()
        {
            if (_Parent == null)
                return false;

            using (WebClient wc = new WebClient())
            {
                try{
                    string deleteString = "https://www.mediafire.com/api/file/delete.php?session_token=" + (CloudProvider as CloudClientCloudMediaFire.CloudProviderMediaFire).GetSessionToken();
                    deleteString = deleteString + "&quick_key=" + this.Id;

                    string result = (wc.UploadString(deleteString, "api/deleteitem/"));

                    if (result.Contains("<result>Success</result>") == false)
                        return false;

                    if (_Parent != null)
                        if (_Parent.Files != null)
                            _Parent.Files.Remove(this);
                    return true;
                } catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Fails for a file with no parent object or when the target is the current parent. A file
        /// of the same name in the target is deleted first, so the moved file replaces it.
        /// </summary>
        public override bool Move(ICloudFolder f)
        {
            if (_Parent == null)
                return false;
            if (f == this.Parent)
                return false;

            WebClient wc = new WebClient();

            try
            {
                ICloudFile c = f.GetFileByName(this.Name);
                if (c != null)
                {
                    c.Delete();
                }

                string uploadstring = "https://www.mediafire.com/api/file/move.php?quick_key="
                    + this.Id + "&folder_key=" + f.Id + "&session_token=" + (CloudProvider as CloudClientCloudMediaFire.CloudProviderMediaFire).GetSessionToken();

                string result = (wc.UploadString(uploadstring, "api/moveitem/"));

                if (result.Contains("<result>Success</result>") == false)
                    return false;

                //Remove this file from the previous parent file set
                if (_Parent != null)
                    if (_Parent.Files != null)
                        _Parent.Files.Remove(this);

                _Parent = f;
                this.Parent_Id = f.Id;
                if (f.Files != null)
                    f.Files.Add(this);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Follows the same rules as Move for same-folder targets and name clashes. The server copy
        /// gets a new key, so a second request fetches its details and a new object is added to the
        /// target's cached list.
        /// </summary>
        public override bool Copy(ICloudFolder f)
        {
            if (_Parent == null)
                return false;
            if (f == this.Parent)
                return false;

            WebClient wc = new WebClient();

            try
            {
                ICloudFile c = f.GetFileByName(this.Name);
                if (c != null)
                {
                    c.Delete();
                }

                string uploadstring = "https://www.mediafire.com/api/file/copy.php?quick_key="
                    + this.Id + "&folder_key=" + f.Id + "&session_token=" + (CloudProvider as CloudClientCloudMediaFire.CloudProviderMediaFire).GetSessionToken();

                string result = (wc.UploadString(uploadstring, "api/copyitem/"));

                if (result.Contains("<result>Success</result>") == false)
                    return false;

                // Lookbehind and lookahead capture only the text between the new_file_key tags,
                // for example "abc" from "<new_file_key>abc</new_file_key>".
                Regex regex = new Regex(@"(?<=<new_file_key>)(.*?)(?=</new_file_key>)");
                string newId = regex.Match(result).Result("$1");
                
                uploadstring = "session_token=" + (CloudProvider as CloudClientCloudMediaFire.CloudProviderMediaFire).GetSessionToken();
                uploadstring = uploadstring + "&quick_key=" + newId + "&response_format=json";
                // This request uses API version 1.1 with JSON output, unlike the XML replies
                // parsed elsewhere in this class.
                string response = (wc.DownloadString("https://www.mediafire.com/api/1.1/file/get_info.php?" + uploadstring));

                System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                // Lifts the serializer's default length limit so large replies still deserialize.
                serializer.MaxJsonLength = Int32.MaxValue;

                Dictionary<string, object> dict = serializer.Deserialize<Dictionary<string, object>>(response);

                // The file properties sit under response, then file_info, and are parsed by the
                // folder constructor so the copy's Parent_Id is the target folder.
                Dictionary<string, object> fileInfo = (Dictionary<string, object>)dict["response"];
                fileInfo = (Dictionary<string, object>)fileInfo["file_info"];

                MediaFireFile skeleton = new MediaFireFile(fileInfo, f);
                
                if (f.Files != null)
                    f.Files.Add(skeleton);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The link id is not used; the downloader resolves the URL itself when the download
        /// starts.
        /// </summary>
        public override IDownloader CreateDownloader(ref string linkid)
        {
            MediaFireDownloader downloader = new MediaFireDownloader(this);
            return downloader;
        }

        /// <summary>
        /// No thumbnail is offered for MediaFire files.
        /// </summary>
        public override byte[] GetThumbnail()
        {
            return null;
        }

        /// <summary>
        /// Opens only the site's home page, not the file, and ignores any failure to launch a
        /// browser.
        /// </summary>
        public override void OpenInWebBrowser()
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.mediafire.com/");
            }
            catch { }
        }

        /// <summary>
        /// Returns an empty string on failure, which MediaFireDownloader treats as the signal not
        /// to start.
        /// </summary>
        public override string GetDownloadUrl()
        {
            using (WebClient wc = new WebClient())
            {
                try{
                    string uploadstring = "quick_key=" + this.Id + "&session_token=" + (CloudProvider as CloudClientCloudMediaFire.CloudProviderMediaFire).GetSessionToken();
                    string result = (wc.UploadString("https://www.mediafire.com/api/file/get_links.php", uploadstring));

                    //If the file info requests failed, something is massively wrong, abort.
                    if (result.Contains("<result>Success</result>") == false)
                        return "";

                    //Grab the normal download url, not the direct download one.
                    Regex regex = new Regex(@"(?<=<normal_download>)(.*?)(?=</normal_download>)");
                    string url = regex.Match(result).Result("$1");

                    return url;
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Uses the same get_links request as GetDownloadUrl but takes the view link, which is a
        /// page for sharing rather than the file stream. Returns an empty string on failure.
        /// </summary>
        public override string GetShareLink()
        {
            using (WebClient wc = new WebClient())
            {
                try{
                    string uploadstring = "quick_key=" + this.Id + "&session_token=" + (CloudProvider as CloudClientCloudMediaFire.CloudProviderMediaFire).GetSessionToken();
                    string result = (wc.UploadString("https://www.mediafire.com/api/file/get_links.php", uploadstring));

                    //If the file info requests failed, something is massively wrong, abort.
                    if (result.Contains("<result>Success</result>") == false)
                        return "";

                    Regex regex = new Regex(@"(?<=<view>)(.*?)(?=</view>)");
                    string url = regex.Match(result).Result("$1");

                    return url;
                }
                catch
                {
                    return "";
                }
            }
        }
        
    }

    /// <summary>
    /// Streams a MediaFire file through the shared HTTP download machinery inherited from
    /// IHttpDownloader.
    /// </summary>
    class MediaFireDownloader : IHttpDownloader
    {
        ICloudFile m_File;
        public MediaFireDownloader(ICloudFile d)
        {
            m_File = d;
        }

        /// <summary>
        /// The stream receives the data and the long value is the byte offset to resume from.
        /// Returns false when no URL is available or when any step up to the response throws.
        /// </summary>
        public override bool StartDownload(System.IO.Stream d, long o)
        {
            var url = m_File.GetDownloadUrl();

            if (url.Length == 0)
            {
                return false;
            }

            // Request and response fields are cleared first so nothing from an earlier download
            // carries over if this one fails.
            m_StartPoint = o;
            m_OutputStream = d;
            m_HTTPRequest = null;
            m_HTTPResponse = null;

            try
            {
                m_HTTPRequest = (HttpWebRequest.Create(url) as HttpWebRequest);
                // A range is added only for a positive offset, so an offset of zero requests the
                // whole file.
                if (m_StartPoint > 0)
                    Utils.AddRangeToHttpRequest(m_StartPoint, m_HTTPRequest);
                m_HTTPRequest.Method = WebRequestMethods.Http.Get;
                m_HTTPRequest.KeepAlive = false;
                m_HTTPRequest.ReadWriteTimeout = 160000;
                // Both timeouts are in milliseconds, so 160000 allows 160 seconds.
                m_HTTPRequest.Timeout = 160000;

                m_HTTPResponse = (HttpWebResponse)(m_HTTPRequest.GetResponse());

                // With the response open, copying the data into the output stream is handed to the
                // inherited continuation.
                m_ContinueDownload();
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
