/*
 * Represents one file entry of the cloud handled by CloudProviderCopy. It is built from a
 * dictionary of server properties and kept in step with the server through signed HTTP requests.
 * Both constructors pass the dictionary to ReadProperties, which fills Name, Id, Parent_Id, the
 * times and Size, and keeps the dictionary for GetThumbnail and OpenInWebBrowser. Rename, Delete,
 * Move, GetThumbnail and GetShareLink each build a URL from the string table, sign it with the
 * provider's access token and secret plus the request method, and send it through a new WebClient
 * with the same three headers. Move and Delete also update the cached Files lists of the folders
 * involved.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.IO;
using System.Runtime.CompilerServices;
using CloudClient.Model;
using ProtectedStrings;

namespace CloudClient.CloudCopy
{
    /// <summary>
    /// File item of the Copy cloud.
    /// </summary>
    class CloudFileCopy : CloudClient.Model.ICloudFile
    {
        /// <summary>
        /// Raw server dictionary kept by ReadProperties. GetThumbnail and OpenInWebBrowser read
        /// optional keys from it later. It stays null if ReadProperties skips its body.
        /// </summary>
        Dictionary<string, object> properties = null;
        /// <summary>
        /// Cached thumbnail bytes. It is set only after a successful download, so a failed attempt
        /// leaves it null and the next call tries again.
        /// </summary>
        byte[] thumbnail = null;

        //For file
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CloudFileCopy(Dictionary<string, object> properties, CloudClient.Model.ICloudFolder parent)
            : base()
        {
            //Initialization
            Protection.Runtime.Initialize();

            // The parent must be non-null here because its CloudProvider is read straight away. A
            // non-null _Parent is what lets Rename, Delete and Move run.
            this._Parent = parent;
            this.CloudProvider = parent.CloudProvider;

            //Check file system item by server data.
            ReadProperties(properties);
        }

        //For root directory
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CloudFileCopy(Dictionary<string, object> properties, CloudProviderCopy provider)
            : base()
        {
            //Initialization
            Protection.Runtime.Initialize();

            // A null _Parent marks this item as the root. Rename, Delete and Move return false
            // early for it.
            this._Parent = null;
            this.CloudProvider = provider;

            //Check file system item by server data.
            ReadProperties(properties);
        }

        /// <summary>
        /// Gets full path of file.
        /// </summary>
        public override string FullPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get 
            {
                // Builds the parent folder lazily from Parent_Id when no parent object was given.
                // Later calls reuse it, and the path is then built recursively through the
                // parents' FullPath.
                if (this._Parent == null && this.Parent_Id != null)
                {
                    this._Parent = new CloudFolderCopy(this.Parent_Id, (CloudProviderCopy)this.CloudProvider);
                }

                if (this._Parent != null)
                    return this._Parent.FullPath + StringTable.Get(178) + this.Name;
                else
                    return this.Name;
            }
        }

        //Check file system item by server data.
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ReadProperties(Dictionary<string, object> o)
        {
            // When this check fails, nothing is read: Name, Id, Size and properties keep their
            // defaults.
            if (StringTable.IsAvailable(0))
            {
                this.properties = o;

                this.Name = (string)o[StringTable.Get(184)];
                this.Id = (string)o[StringTable.Get(196)];
                // The parent id is everything before the last '/'. For example, "/a/b.txt" gives
                // "/a". An Id with no '/' makes LastIndexOf return -1, so Substring throws.
                this.Parent_Id = this.Id.Substring(0, this.Id.LastIndexOf('/'));

                if (o.ContainsKey(StringTable.Get(208)) && o[StringTable.Get(208)] != null)
                {
                    // The stored value is unboxed as int and treated as seconds. Multiplying by
                    // 1000L turns it into a long before the call, so 1,400,000,000 seconds becomes
                    // 1,400,000,000,000 ms without int overflow. Created and updated times get the
                    // same value.
                    this.CreatedTime = CloudProviderCopy.FromUnixMilliseconds((int)o[StringTable.Get(208)] * 1000L);
                    this.UpdatedTime = CloudProviderCopy.FromUnixMilliseconds((int)o[StringTable.Get(208)] * 1000L);
                }
                if (o.ContainsKey(StringTable.Get(238)) && o[StringTable.Get(238)] != null)
                {
                    // Parsing via ToString accepts the size whether the deserializer stored it as
                    // a number or as a string. When the key is absent or null, Size falls through
                    // to 0.
                    this.Size = long.Parse(o[StringTable.Get(238)].ToString());
                    return;
                }

                this.Size = 0;
            }
        }

        /// <summary>
        /// Renames the file system item.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Rename(string newName)
        {
            if (this._Parent == null)
                return false;    //Root folder can't be renamed.

            WebClient wc = new WebClient();

            try
            {
                // The new name is encoded into the URL itself and the request body is empty. The
                // signature on the next line covers this exact URL, so the URL must not change
                // after signing.
                string url = StringTable.Get(0) + Uri.EscapeUriString(this.Id) + StringTable.Get(250) + CopyApi.EncodePath(newName) + StringTable.Get(266);
                // The method string passed to Sign must match the one given to UploadString below,
                // or the signature will not fit the request.
                string signature = CopyApi.Sign(((CloudProviderCopy)this.CloudProvider).GetAccessToken(), ((CloudProviderCopy)this.CloudProvider).GetAccessSecret(), url, StringTable.Get(300));

                wc.Encoding = Encoding.UTF8;
                wc.Headers.Add(StringTable.Get(76), StringTable.Get(106)); 
                wc.Headers.Add(StringTable.Get(310), StringTable.Get(112));
                wc.Headers.Add(StringTable.Get(148), signature);

                try
                {
                    string response = wc.UploadString(url, StringTable.Get(300), "");
                    JavaScriptSerializer ser = new JavaScriptSerializer();
                    Dictionary<string, object> file = ser.Deserialize<Dictionary<string, object>>(response);
                    // The item data is nested one level down in the response. A missing key throws
                    // here and reaches the outer catch, so Name and Id stay unchanged.
                    file = (Dictionary<string, object>)file[StringTable.Get(326)];

                    // Name is updated only after the server has answered. The Id is taken from the
                    // response rather than rebuilt locally.
                    this.Name = newName;
                    this.Id = (string)file[StringTable.Get(196)];

                    if (file.ContainsKey(StringTable.Get(208)) && file[StringTable.Get(208)] != null)
                    {
                        // Here the timestamp is parsed from a string, unlike in ReadProperties. A
                        // non-numeric value throws and ends up as false from the outer catch.
                        this.CreatedTime = CloudProviderCopy.FromUnixMilliseconds(int.Parse((string)file[StringTable.Get(208)]) * 1000L);
                        this.UpdatedTime = CloudProviderCopy.FromUnixMilliseconds(int.Parse((string)file[StringTable.Get(208)]) * 1000L);
                    }
                }
                catch (WebException ex)
                {
                    // The error body is read from the server response. If the exception carries no
                    // response, the call throws and the outer catch returns false.
                    var stm = ex.Response.GetResponseStream();
                    var sr = new StreamReader(stm);
                    var content = sr.ReadToEnd();
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Touches the file system item to update created time or last updated time.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Touch(DateTime createdTime, DateTime updatedTime)
        {
            // Changing times is not done for this cloud, so this always reports failure.
            return false;
        }

        /// <summary>
        /// Deletes the file system item.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Delete()
        {
            if (this._Parent == null)
                return false;    //Can't remove root directory

            WebClient wc = new WebClient();

            try
            {
                string url = StringTable.Get(0) + Uri.EscapeUriString(this.Id);
                string signature = CopyApi.Sign(((CloudProviderCopy)this.CloudProvider).GetAccessToken(), ((CloudProviderCopy)this.CloudProvider).GetAccessSecret(), url, StringTable.Get(342));
                wc.Encoding = Encoding.UTF8;
                wc.Headers.Add(StringTable.Get(76), StringTable.Get(106));
                wc.Headers.Add(StringTable.Get(310), StringTable.Get(112));
                wc.Headers.Add(StringTable.Get(148), signature);
                // The local Files list is changed only after the request succeeds. A failed delete
                // leaves the parent's cache as it was.
                string response = wc.UploadString(url, StringTable.Get(342), "");

                if (this._Parent != null && this._Parent.Files != null)
                    this._Parent.Files.Remove(this);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Moves the file system item into another directory in the same cloud.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Move(ICloudFolder dest)
        {
            if (this._Parent == null)
                return false;    //Root folder can't be moved.

            // This is a reference comparison against the current parent. Moving to the folder the
            // item is already in is refused without a request.
            if (dest == this.Parent)
                return false;    //Already here.

            WebClient wc = new WebClient();

            try
            {
                // The target path is the destination Id, then the separator from string table
                // entry 178, then the current Name. This is the same joining rule that UpdateId
                // and FullPath use.
                string url = StringTable.Get(0) + Uri.EscapeUriString(this.Id) + StringTable.Get(358) + CopyApi.EncodePath(dest.Id + StringTable.Get(178) + this.Name);
                string signature = CopyApi.Sign(((CloudProviderCopy)this.CloudProvider).GetAccessToken(), ((CloudProviderCopy)this.CloudProvider).GetAccessSecret(), url, StringTable.Get(300));

                wc.Encoding = Encoding.UTF8;
                wc.Headers.Add(StringTable.Get(76), StringTable.Get(106));
                wc.Headers.Add(StringTable.Get(310), StringTable.Get(112));
                wc.Headers.Add(StringTable.Get(148), signature);

                try
                {
                    string response = wc.UploadString(url, StringTable.Get(300), "");
                    JavaScriptSerializer ser = new JavaScriptSerializer();
                    Dictionary<string, object> file = ser.Deserialize<Dictionary<string, object>>(response);
                    file = (Dictionary<string, object>)file[StringTable.Get(326)];

                    this.Id = (string)file[StringTable.Get(196)];

                    if (file.ContainsKey(StringTable.Get(208)) && file[StringTable.Get(208)] != null)
                    {
                        this.CreatedTime = CloudProviderCopy.FromUnixMilliseconds(int.Parse((string)file[StringTable.Get(208)]) * 1000L);
                        this.UpdatedTime = CloudProviderCopy.FromUnixMilliseconds(int.Parse((string)file[StringTable.Get(208)]) * 1000L);
                    }
                }
                catch (WebException ex)
                {
                    var stm = ex.Response.GetResponseStream();
                    var sr = new StreamReader(stm);
                    var content = sr.ReadToEnd();
                    return false;
                }

                // After the server confirms the move, the item is taken out of the old parent's
                // cached list and added to the destination's list. Each list is touched only if
                // that folder has already loaded it.
                if (this._Parent != null && this._Parent.Files != null)
                    this._Parent.Files.Remove(this);

                this._Parent = dest;

                if (dest.Files != null)
                    dest.Files.Add(this);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the file system item into another directory in the same cloud.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Copy(ICloudFolder dest)
        {
            // Copying is not done for this cloud, so this always returns false.
            return false;
        }

        /// <summary>
        /// Creates a file downloader.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IDownloader CreateDownloader(ref string errMsg)
        {
            // The downloader receives this item and errMsg is left untouched.
            DownloaderCopy downloader = new DownloaderCopy(this);

            return downloader;
        }

        /// <summary>
        /// Gets thumbnail of file
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override byte[] GetThumbnail()
        {
            if (this.thumbnail != null)    //Got preview
                return this.thumbnail;

            // A download is tried only when the server properties include this key. The request
            // URL is then built from the Id, not from the key's value.
            if (this.properties.ContainsKey(StringTable.Get(404)) && this.properties[StringTable.Get(404)] != null)
            {
                try
                {
                    string url = this.properties[StringTable.Get(404)] as string;
                    url = StringTable.Get(418) + this.Id.Replace(StringTable.Get(472), StringTable.Get(486));

                    WebClient wc = new WebClient();
                    // The request is signed as a distinct method (entry 66) to match
                    // DownloadData's request.
                    string signature = CopyApi.Sign(((CloudProviderCopy)this.CloudProvider).GetAccessToken(), ((CloudProviderCopy)this.CloudProvider).GetAccessSecret(), url, StringTable.Get(66));

                    wc.Encoding = Encoding.UTF8;
                    wc.Headers.Add(StringTable.Get(76), StringTable.Get(106));
                    wc.Headers.Add(StringTable.Get(310), StringTable.Get(112));
                    wc.Headers.Add(StringTable.Get(148), signature);

                    this.thumbnail = wc.DownloadData(url);

                    return this.thumbnail;
                }
                catch (WebException ex)
                {
                    // The error body is read only when a response exists. Either way the method
                    // falls through and returns null without caching anything.
                    if (ex.Response != null)
                    {
                        var stm = ex.Response.GetResponseStream();
                        var sr = new StreamReader(stm);
                        var content = sr.ReadToEnd();
                    }
                }
                catch
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Opens file in web brower (only for uses to view file online).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OpenInWebBrowser()
        {
            if (this.properties.ContainsKey(StringTable.Get(514)) && this.properties[StringTable.Get(514)] != null)
            {
                try
                {
                    string url = this.properties[StringTable.Get(514)] as string;
                    Uri uri;
                    // Only absolute http or https URLs are handed to Process.Start, which opens
                    // them with the system's default handler. Other values are ignored silently.
                    if (Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                        System.Diagnostics.Process.Start(url);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Gets the file download URL (not always available)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetDownloadUrl()
        {
            // No direct download URL is offered, so callers must use CreateDownloader.
            return "";
        }

        /// <summary>
        /// Gets the file share link (not always available).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetShareLink()
        {
            try
            {
                WebClient wc = new WebClient();
                string url = StringTable.Get(524);
                string signature = CopyApi.Sign(((CloudProviderCopy)this.CloudProvider).GetAccessToken(), ((CloudProviderCopy)this.CloudProvider).GetAccessSecret(), url, StringTable.Get(590));

                wc.Encoding = Encoding.UTF8;
                wc.Headers.Add(StringTable.Get(76), StringTable.Get(106));
                wc.Headers.Add(StringTable.Get(310), StringTable.Get(112));
                wc.Headers.Add(StringTable.Get(148), signature);

                // The request body is put together by joining Name and Id between fixed fragments
                // from the string table, and neither value is escaped.
                string param = StringTable.Get(602) + this.Name + StringTable.Get(660) + this.Id + StringTable.Get(694);
                // The two-argument UploadString sends with WebClient's default upload method. That
                // request is separate from the method string the URL was signed with above.
                string response = wc.UploadString(url, param);
                JavaScriptSerializer ser = new JavaScriptSerializer();
                Dictionary<string, object> link = ser.Deserialize<Dictionary<string, object>>(response);

                // The link is read from the same key that OpenInWebBrowser uses for its URL. Any
                // failure along the way, including a missing key, returns an empty string.
                return (string)link[StringTable.Get(514)];
            }
            catch
            {
            }

            return "";
        }

        /// <summary>
        /// Rebuilds Parent_Id and Id from the parent's current Id, for use after the parent
        /// folder's own Id changes. For example, a parent Id P, separator S and name N give Id P +
        /// S + N. This is the same shape Move sends to the server.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void UpdateId()
        {
            //Re-calculate file system item cloud id.
            this.Parent_Id = this.Parent.Id;
            this.Id = this.Parent.Id + StringTable.Get(178) + this.Name;
        }
    }
}
