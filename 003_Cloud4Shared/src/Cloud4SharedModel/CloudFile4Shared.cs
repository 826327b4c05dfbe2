/*
 * Wraps one file entry from a remote storage service as an ICloudFile, filling its name, id,
 * parent, dates and size from a JSON-derived dictionary. Metadata loads in two stages: the
 * constructor reads a listing entry, and the first call that needs links or a thumbnail sends a
 * signed GET for the item and caches the result in _details. Rename and Delete send OAuth-signed
 * requests and update local state only when the server reports success. Touch, Move and Copy
 * return false without contacting the server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using CloudClient.Model;
using CloudClientCloud4Shared;

namespace Cloud4SharedModel
{
    internal class CloudFile4Shared : ICloudFile
    {
        public override string FullPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The parent folder is created on first use from Parent_Id, so FullPath recurses
                // up the folder chain; with parent path "Docs" and name "a.txt" the result is
                // "Docs/a.txt".
                if (_Parent == null && base.Parent_Id != null)
                {
                    _Parent = new CloudFolder4Shared(base.Parent_Id, (CloudProvider4Shared) base.CloudProvider);
                }
                if (_Parent != null)
                {
                    return _Parent.FullPath + "/" + base.Name;
                }
                return base.Name;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CloudFile4Shared(Dictionary<string, object> properties, ICloudFolder d)
        {
            // _Parent must be set before LoadProperties, so that Parent_Id is taken from this
            // folder instead of being worked out from the "path" entry.
            this._Parent = d;
            base.CloudProvider = d.CloudProvider;
            this.LoadProperties(properties);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CloudFile4Shared(Dictionary<string, object> properties, CloudProvider4Shared d)
        {
            // With no parent given, LoadProperties derives the parent from the "path" entry. That
            // lookup goes through CloudProvider, so the provider has to be assigned first.
            this._Parent = null;
            base.CloudProvider = d;
            this.LoadProperties(properties);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadProperties(Dictionary<string, object> d)
        {
            // Keeps the raw dictionary and overwrites Name and Id; Rename calls this again with
            // the server's reply.
            this._properties = d;
            base.Name = (string) d["name"];
            base.Id = (string) d["id"];
            if (this._Parent != null)
            {
                base.Parent_Id = this._Parent.Id;
            }
            else
            {
                // Cuts the path at its last slash to get the parent folder path: "/a/b/c.txt"
                // gives "/a/b", while "/c.txt" gives an empty string, and that leaves the file
                // without a parent.
                string text2 = ((string) d["path"]).Substring(0, ((string) d["path"]).LastIndexOf("/"));
                if (text2.Length > 0)
                {
                    this._Parent = (base.CloudProvider as CloudProvider4Shared).GetCloudItemFromPath(text2) as ICloudFolder;
                    base.Parent_Id = ((ICloudItem) this._Parent).Id;
                }
            }
            if (d.ContainsKey("created") && d["created"] != null)
            {
                DateTime dateTime;
                // If the text does not match this exact format, TryParseExact sets dateTime to
                // DateTime.MinValue, and that value is stored. Created and updated times always
                // get the same value.
                DateTime.TryParseExact((string) d["created"], "yyyy-MM-ddTHH:mm:ss.fffffzzzzz", CultureInfo.InvariantCulture, 
                    DateTimeStyles.RoundtripKind, out dateTime);
                base.CreatedTime = dateTime;
                base.UpdatedTime = dateTime;
            }
            if (d.ContainsKey("contentSize") && d["contentSize"] != null)
            {
                // Parsing goes through ToString, so any numeric type the serializer produced is
                // accepted; a missing or null size becomes 0.
                base.Size = long.Parse(d["contentSize"].ToString());
                return;
            }
            base.Size = 0L;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Rename(string d)
        {
            // A file with no known parent is not renamed and false is returned.
            if (_Parent == null)
            {
                return false;
            }
            WebClient webClient = new WebClient();
            try
            {
                string text = "https://api.cloud4shared.com/v1/" + base.Id + "?token=" + CloudProvider4Shared.ApiToken;
                // The OAuth signature covers this exact URL and the verb "POST", so both must
                // match the request sent below.
                string authorization = OAuthHelper.GetAuthorizationHeader(
                    ((CloudProvider4Shared) base.CloudProvider).GetAccessToken(), ((CloudProvider4Shared) base.CloudProvider).GetAccessTokenSecret(), text, "POST");
                webClient.Encoding = Encoding.UTF8;
                webClient.Headers.Add("X-Authorization", "cb629");
                webClient.Headers.Add(HttpRequestHeader.Authorization, authorization);
                try
                {
                    webClient.Headers.Add(HttpRequestHeader.ContentType, "application/x-www-form-urlencoded");
                    // The new name is form-encoded, so "my file.txt" is sent as
                    // "name=my+file.txt".
                    string json = webClient.UploadString(text, "POST", "name=" + HttpUtility.UrlEncode(d));
                    JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer {
                        MaxJsonLength = 2147483647
                    };
                    // The server's JSON for the renamed item replaces the local properties.
                    // Because _Parent is set, Parent_Id stays the same.
                    LoadProperties(javaScriptSerializer.Deserialize<Dictionary<string, object>>(json));
                    return true;
                }
                catch (WebException ex)
                {
                    // The server's error body goes to the console, and the rename reports failure.
                    Console.WriteLine(new StreamReader(ex.Response.GetResponseStream()).ReadToEnd());
                    return false;
                }
            }
            catch
            {
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Touch(DateTime d, DateTime o)
        {
            // Returns false without contacting the server.
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Delete()
        {
            if (_Parent == null)
            {
                return false;
            }
            WebClient webClient = new WebClient();
            try
            {
                string text = "https://api.cloud4shared.com/v1/" + base.Id + "?token=" + CloudProvider4Shared.ApiToken;
                string authorization = OAuthHelper.GetAuthorizationHeader(
                    ((CloudProvider4Shared) base.CloudProvider).GetAccessToken(), ((CloudProvider4Shared) base.CloudProvider).GetAccessTokenSecret(), text, "DELETE");
                webClient.Encoding = Encoding.UTF8;
                webClient.Headers.Add("X-Request-Header", "REQUEST_HEADER_VALUE");
                webClient.Headers.Add("X-Authorization", "cb629");
                webClient.Headers.Add(HttpRequestHeader.Authorization, authorization);
                // The request uses the DELETE verb that was signed above, with an empty body.
                string text2 = webClient.UploadString(text, "DELETE", "");
                // Success is judged by finding "status":200 in the response text, not by the HTTP
                // status code.
                if (text2.Contains("status\":200"))
                {
                    if (_Parent != null && _Parent.Files != null)
                    {
                        // Takes this object out of the parent's cached file list, so that listing
                        // no longer shows the deleted file.
                        _Parent.Files.Remove(this);
                    }
                    return true;
                }
                return false;
            }
            catch
            {
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Move(ICloudFolder d)
        {
            // Returns false without contacting the server.
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Copy(ICloudFolder d)
        {
            // Returns false without contacting the server.
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IDownloader CreateDownloader(ref string d)
        {
            // The ref argument is not read or changed; the downloader is built from this file.
            return new Downloader4Shared(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadDetails()
        {
            WebClient webClient = new WebClient();
            try
            {
                string text = "https://api.cloud4shared.com/v1/" + base.Id + "?token=" + CloudProvider4Shared.ApiToken;
                string authorization = OAuthHelper.GetAuthorizationHeader(
                    ((CloudProvider4Shared) base.CloudProvider).GetAccessToken(), ((CloudProvider4Shared) base.CloudProvider).GetAccessTokenSecret(), text, "GET");
                webClient.Encoding = Encoding.UTF8;
                webClient.Headers.Add("X-Request-Header", "REQUEST_HEADER_VALUE");
                webClient.Headers.Add("X-Authorization", "cb629");
                webClient.Headers.Add(HttpRequestHeader.Authorization, authorization);
                string json = webClient.DownloadString(text);
                // MaxJsonLength is raised to int.MaxValue so the serializer's default size limit
                // does not reject large replies.
                JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer {
                    MaxJsonLength = 2147483647
                };
                this._details = javaScriptSerializer.Deserialize<Dictionary<string, object>>(json);
            }
            catch
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override byte[] GetThumbnail()
        {
            // Once a thumbnail has been downloaded it is returned from memory; failed attempts
            // leave it null, so each later call retries.
            if (this._thumbnail != null)
            {
                return this._thumbnail;
            }
            if (this._details == null)
            {
                this.LoadDetails();
            }
            if (this._details != null && this._details.ContainsKey("thumb") && this._details["thumb"] != null)
            {
                try
                {
                    string empty = this._details["thumb"] as string;
                    WebClient webClient = new WebClient();
                    // The signature is computed for the thumbnail URL taken from the details, not
                    // for the item URL.
                    string authorization = OAuthHelper.GetAuthorizationHeader(
                        ((CloudProvider4Shared) base.CloudProvider).GetAccessToken(), ((CloudProvider4Shared) base.CloudProvider).GetAccessTokenSecret(), empty, "GET");
                    webClient.Encoding = Encoding.UTF8;
                    webClient.Headers.Add("X-Request-Header", "REQUEST_HEADER_VALUE");
                    webClient.Headers.Add("X-Authorization", "cb629");
                    webClient.Headers.Add(HttpRequestHeader.Authorization, authorization);
                    this._thumbnail = webClient.DownloadData(empty);
                    return this._thumbnail;
                }
                catch (WebException ex)
                {
                    if (ex.Response != null)
                    {
                        // The error body is read and discarded, and the method falls through to
                        // return null.
                        new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OpenInWebBrowser()
        {
            if (this._details == null)
            {
                this.LoadDetails();
            }
            // Does nothing if the details could not be loaded or contain no "directWeb" link.
            if (this._details != null && this._details.ContainsKey("directWeb") && this._details["directWeb"] != null)
            {
                try
                {
                    string fileName = this._details["directWeb"] as string;
                    Uri uri;
                    // Only an absolute http or https URI reaches Process.Start, so a file path or
                    // any other scheme is never launched.
                    if (Uri.TryCreate(fileName, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                    {
                        Process.Start(fileName);
                    }
                }
                catch
                {
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetDownloadUrl()
        {
            if (this._details == null)
            {
                this.LoadDetails();
            }
            // Returns null when the details are missing or have no "downloadPage" entry.
            if (this._details != null && this._details.ContainsKey("downloadPage") && this._details["downloadPage"] != null)
            {
                return this._details["downloadPage"] as string;
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetShareLink()
        {
            if (this._details == null)
            {
                this.LoadDetails();
            }
            if (this._details != null && this._details.ContainsKey("directWeb") && this._details["directWeb"] != null)
            {
                try
                {
                    string result = this._details["directWeb"] as string;
                    return result;
                }
                catch
                {
                }
            }
            // Returns an empty string rather than null when no link is available, unlike
            // GetDownloadUrl.
            return "";
        }

        /// <summary>
        /// Holds the dictionary last given to LoadProperties, from a listing entry or a rename
        /// reply.
        /// </summary>
        private Dictionary<string, object> _properties;

        /// <summary>
        /// Per-item metadata loaded on demand by LoadDetails and shared by the thumbnail, browser
        /// and link methods.
        /// </summary>
        private Dictionary<string, object> _details;

        /// <summary>
        /// Thumbnail bytes cached after the first successful download.
        /// </summary>
        private byte[] _thumbnail;
    }
}
