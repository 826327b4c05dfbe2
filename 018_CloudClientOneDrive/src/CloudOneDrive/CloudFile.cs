/*
 * Wraps one OneDrive file as an ICloudFile and carries out its operations as REST calls against
 * BASE, each authorised by the provider's access token in the query string. A file is built from a
 * JSON property dictionary, and LoadProperties copies that dictionary into the common fields.
 * Rename and Move reload from the server's reply, and Delete, Move and Copy also update the parent
 * folders' cached Files lists. Downloads go through OneDriveFileDownloader, which requests the
 * file's content URL and can start from a byte offset.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CloudClient.OneDrive;
using CloudClient.Model;
using System.Net;
using System.Web.Script.Serialization;
using System.IO;
using CloudClient;
using System.Diagnostics;

namespace CloudOneDrive
{
    class OneDriveFileDownloader : IHttpDownloader
    {
        /// <summary>
        /// The file supplies both the Id in the content URL and the provider that issues the access
        /// token.
        /// </summary>
        ICloudFile _File;

        public OneDriveFileDownloader(ICloudFile d) : base()
        {
            this._File = d;
        }

        public override bool StartDownload(Stream d, long o)
        {
            // The offset and output stream go into the inherited fields before any request is
            // made, and the request and response are cleared so that nothing from an earlier
            // attempt lingers.
            this.m_StartPoint = o;
            this.m_OutputStream = d;

            this.m_HTTPRequest = null;
            this.m_HTTPResponse = null;

            try
            {
                this.m_HTTPRequest = (HttpWebRequest)HttpWebRequest.Create(BASE + this._File.Id + @"/content?access_token=" + (this._File.CloudProvider as CloudProviderOneDrive).GetAccessToken());
                // The offset goes to Utils.AddRangeToHttpRequest only when it is past byte zero,
                // so a fresh download sends a plain GET.
                if (o > 0)
                {
                    Utils.AddRangeToHttpRequest(o, this.m_HTTPRequest);
                }

                this.m_HTTPRequest.Method = "GET";
                this.m_HTTPRequest.KeepAlive = false;
                // Both timeouts are in milliseconds: 4*40000 = 160000 ms, which is 160 seconds.
                this.m_HTTPRequest.ReadWriteTimeout = 4*40000;
                this.m_HTTPRequest.Timeout = 4*40000;

                this.m_HTTPResponse = (HttpWebResponse)this.m_HTTPRequest.GetResponse();
                // This runs only after GetResponse succeeds. Any exception on the way, including
                // one from this call, makes the method return false.
                this.m_ContinueDownload();
            }
            catch
            {
                return false;
            }
            return true;
        }
    }

    class OneDriveFile : ICloudFile
    {
        /// <summary>
        /// The raw JSON dictionary is kept so that later calls can look up thumbnail and
        /// webViewLink. LoadProperties replaces it each time it runs.
        /// </summary>
        Dictionary<string, object> _Properties;
        byte[] _Thumbnail = null;

        public OneDriveFile(Dictionary<string, object> properties, ICloudFolder d)
            : base()
        {
            // A file created under a folder takes its provider from that folder.
            this._Parent = d;
            this.CloudProvider = d.CloudProvider;

            this.LoadProperties(properties);
        }

        public OneDriveFile(Dictionary<string, object> properties, CloudProviderOneDrive d)
            : base()
        {
            // With no parent object, _Parent stays null until FullPath builds one from Parent_Id.
            // Until then Rename, Delete, Move and Copy return false without contacting the server.
            this._Parent = null;
            this.CloudProvider = d;
            this.LoadProperties(properties);
        }

        public override string FullPath
        {
            get
            {
                if (this._Parent == null && this.Parent_Id != null)
                {
                    // The folder is created lazily and cached in _Parent, so reading FullPath once
                    // also enables the parent-dependent operations.
                    this._Parent = new OneDriveFolder(this.Parent_Id, (CloudProviderOneDrive)this.CloudProvider);
                }

                if (this._Parent != null)
                {
                    // For example, a parent path "/Docs" and name "a.txt" give "/Docs/a.txt".
                    return this._Parent.FullPath + "/" + this.Name;
                }
                else
                {
                    return this.Name;
                }
            }
        }

        private void LoadProperties(Dictionary<string, object> d)
        {
            this._Properties = d;
            // A missing key throws KeyNotFoundException. The operation methods catch it and return
            // false, but the constructors do not catch it.
            this.Name = (string)d["name"];
            this.Id = (string)d["id"];
            this.Parent_Id = (string)d["parent_id"];

            DateTime o;
            // If parsing fails, the out value becomes DateTime.MinValue, so a bad timestamp yields
            // MinValue rather than an exception. RoundtripKind keeps the UTC or offset kind of the
            // string.
            DateTime.TryParse((string)d["created_time"], null, System.Globalization.DateTimeStyles.RoundtripKind, out o);
            this.CreatedTime = o;

            DateTime.TryParse((string)d["updated_time"], null, System.Globalization.DateTimeStyles.RoundtripKind, out o);
            this.UpdatedTime = o;

            // Calling ToString and then parsing accepts whichever numeric type the JSON
            // deserializer produced for size.
            this.Size = Int64.Parse(d["size"].ToString());
        }

        public override bool Rename(string d)
        {
            if (this._Parent == null)
            {
                return false;
            }

            WebClient webClient = new WebClient();
            try
            {
                string body = "{" + 
                    "\"name\" : \"" + d + "\"" +
                    "}";

                webClient.Encoding = Encoding.UTF8;
                webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                // The PUT response holds the updated item, which is loaded next so that Name and
                // the other fields reflect the server's state.
                string response = webClient.UploadString(
                    BASE + this.Id + "?access_token=" + (this.CloudProvider as CloudProviderOneDrive).GetAccessToken(),
                    "PUT", body);

                // Update itself
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Dictionary<string, object> responseFromServer = serializer.Deserialize<Dictionary<string, object>>(response);
                this.LoadProperties(responseFromServer);
                
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool Touch(DateTime d, DateTime o)
        {
            // Setting timestamps is not supported here. It always returns false and sends no
            // request.
            return false;
        }

        public override bool Delete()
        {
            if (this._Parent == null)
            {
                return false;
            }

            WebClient webClient = new WebClient();
            try
            {
                // The local Files list changes only after the DELETE returns without an exception.
                // On failure the list is untouched and the method returns false.
                webClient.UploadString(
                    BASE + this.Id + "?access_token=" + (this.CloudProvider as CloudProviderOneDrive).GetAccessToken(),
                    "DELETE", ""
                    );
                // Remove from the parent as well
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

        public override bool Move(ICloudFolder d)
        {
            if (this._Parent == null)
            {
                return false;
            }

            // Moving into the current parent is rejected before any request is made.
            if (d == this.Parent)
            {
                return false;
            }

            WebClient webClient = new WebClient();
            try
            {
                string body = "{" +
                    "\"destinationParentId\" : \"" + d.Id + "\"" +
                    "}";

                webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                string response = webClient.UploadString(
                    BASE + this.Id + "?access_token=" + (this.CloudProvider as CloudProviderOneDrive).GetAccessToken(),
                    "PUT",
                    body);

                // Update with new information
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Dictionary<string, object> responseFromServer = serializer.Deserialize<Dictionary<string, object>>(response);
                // The reply is loaded before the lists change, so Parent_Id and the other fields
                // match the new location.
                this.LoadProperties(responseFromServer);
                
                // Remove from the parent and add to the new folder
                if (this._Parent != null && this._Parent.Files != null)
                {
                    this._Parent.Files.Remove(this);
                }
                // The file is detached from the old parent's list and then attached to the
                // destination's, but only if that folder's Files list has already been loaded.
                this._Parent = d;
                if (d.Files != null)
                {
                    d.Files.Add(this);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool Copy(ICloudFolder d)
        {
            if (this._Parent == null)
            {
                return false;
            }

            if (d == this.Parent)
            {
                return false;
            }

            WebClient webClient = new WebClient();
            try
            {
                string body = "{" +
                    "\"destinationParentId\" : \"" + d.Id + "\"" +
                    "}";

                webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                // Copy posts to the item's /copy endpoint and leaves this object unchanged. Only
                // the new item from the reply is added.
                string response = webClient.UploadString(
                    BASE + this.Id + "/copy?access_token=" + (this.CloudProvider as CloudProviderOneDrive).GetAccessToken(),
                    "POST",
                    body);

                // Generate a file
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Dictionary<string, object> responseFromServer = serializer.Deserialize<Dictionary<string, object>>(response);

                // The copy uses the destination folder's constructor, so it inherits that folder's
                // provider.
                OneDriveFile f = new OneDriveFile(responseFromServer, d);

                if (d.Files != null)
                {
                    d.Files.Add(f);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public override IDownloader CreateDownloader(ref string error)
        {
            // Each call returns a fresh downloader, and the error argument is never written.
            OneDriveFileDownloader result = new OneDriveFileDownloader(this);
            return result;
        }

        public override byte[] GetThumbnail()
        {
            // A thumbnail is downloaded at most once per object when it succeeds. After a failure
            // the field stays null, so the next call tries again.
            if (_Thumbnail != null)
            {
                return _Thumbnail;
            }

            if (_Properties.ContainsKey("thumbnail"))
            {
                try
                {
                    // If the thumbnail value is not a string, the cast yields null and the
                    // download throws. That exception is swallowed, so the caller gets null.
                    string thumbnailUrl = _Properties["thumbnail"] as string;

                    WebClient webClient = new WebClient();
                    this._Thumbnail = webClient.DownloadData(thumbnailUrl);
                    return this._Thumbnail;

                }
                catch
                {
                }
            }
            return null;
        }

        public override void OpenInWebBrowser()
        {
            // This lookup sits outside the try, so only failures from Process.Start are swallowed.
            string url = _Properties["webViewLink"] as string;

            try
            {
                // Starting a process with a URL hands it to the shell's default handler, which is
                // normally the browser.
                Process.Start(url);
            }
            catch
            {
            }
        }

        public override string GetDownloadUrl()
        {
            // This is the same content URL that the downloader requests. The access token is
            // embedded in it, so the link carries the current credentials.
            return BASE + this.Id + @"/content?access_token=" + (this.CloudProvider as CloudProviderOneDrive).GetAccessToken();
        }

        public override string GetShareLink()
        {
            WebClient webClient = new WebClient();
            try
            {
                // A GET to generateShareLink returns JSON, and its webViewLink entry is the value
                // returned.
                string response = webClient.DownloadString(
                    BASE + this.Id + "/generateShareLink?access_token=" + (this.CloudProvider as CloudProviderOneDrive).GetAccessToken()
                );

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Dictionary<string, object> responseFromServer = serializer.Deserialize<Dictionary<string, object>>(response);

                return responseFromServer["webViewLink"] as string;
            }
            catch
            {
                // Any failure, whether in the request, the parsing or a missing key, gives an
                // empty string instead of an exception.
                return "";
            }
        }
    }
}
