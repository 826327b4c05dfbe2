/*
 * Represents one file on the cloud disk, built from the JSON resource dictionary the service
 * returns and kept linked to its parent folder through _Parent. Metadata comes from
 * _LoadFromDictionary, which GetShareLink also reuses after publishing. Rename, move, copy and
 * delete each send one request through CloudProviderYandex.SendRequest and read the JSON reply
 * with JavaScriptSerializer; an href that does not point to a resource is settled by
 * WaitForConfirmation. After a rename or move, Id is rebuilt from the parent with
 * UpdateIdFromParent, and the parent folders' Files lists are kept in step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;
using CloudClient.Model;
using CloudYandex;
using Downloads;
using YandexDiskFolders;
namespace CloudFiles
{
    /// <summary>
    /// File item on the cloud disk. It holds the preview URL, hashes and public link reported by
    /// the service, and caches the preview bytes after the first download. The part's own copy of
    /// this class (CloudFiles/YandexCloudFile.cs) reads every key through hidden strings; this is
    /// the plain copy, moved here from the program's filler (001 Renci/Consumers/YandexCloudFile.cs)
    /// onto the shared model's and the part's names.
    /// </summary>
    class YandexCloudFile : ICloudFile
    {
        /// <summary>
        /// Null until the first successful preview download. Only GetThumbnail assigns it, and
        /// CopyFrom does not carry it over.
        /// </summary>
        byte[] _previewData = null;
        string _previewUrl;
        string _md5;
        string _sha256;
        string _publicUrl;
        public string GetThumbnailUrl()
        {
            return _previewUrl;
        }
        private void SetThumbnailUrl(string url)
        {
            _previewUrl = url;
        }
        public string GetMd5Hash()
        {
            return _md5;
        }
        private void SetMd5Hash(string hash)
        {
            _md5 = hash;
        }
        public string GetSha256Hash()
        {
            return _sha256;
        }
        private void SetSha256Hash(string hash)
        {
            _sha256 = hash;
        }
        public string GetShareLink2()
        {
            return _publicUrl;
        }
        private void SetShareLink2(string url)
        {
            _publicUrl = url;
        }


        /// <summary>
        /// The file inherits the provider from its parent folder, so the parent must already have
        /// one.
        /// </summary>
        public YandexCloudFile(Dictionary<string, object> data, ICloudFolder parent)
        {
            _Parent = parent;
            CloudProvider = parent.CloudProvider;
            _LoadFromDictionary(data);
        }
        /// <summary>
        /// Builds a file with no parent link; FullPath later creates the parent folder from
        /// Parent_Id on demand.
        /// </summary>
        public YandexCloudFile(Dictionary<string, object> data, CloudProviderYandex account)
        {
            _Parent = null;
            CloudProvider = account;
            _LoadFromDictionary(data);
        }
        public override void CopyFrom(ICloudItem source)
        {
            base.CopyFrom(source);
            // Copies the cached extras from another item. The cast throws InvalidCastException if
            // the source is not a YandexCloudFile.
            SetShareLink2(((YandexCloudFile)source).GetShareLink2());
            SetThumbnailUrl(((YandexCloudFile)source).GetThumbnailUrl());
            SetMd5Hash(((YandexCloudFile)source).GetMd5Hash());
            SetSha256Hash(((YandexCloudFile)source).GetSha256Hash());

        }
        /// <summary>
        /// Takes both the parent path and the new Id from the current Parent, so Parent must
        /// already be the right folder when this runs.
        /// </summary>
        internal void UpdateIdFromParent()
        {
            Parent_Id = Parent.Id;
            Id = CloudProviderYandex.CombineUrl(Parent.Id, Name);
        }
        /// <summary>
        /// Reads name, path, created and modified unconditionally, so a missing key throws
        /// KeyNotFoundException. For example, "disk:/docs/a.txt" gives Id "/docs/a.txt" and
        /// Parent_Id "/docs". A date that fails to parse becomes DateTime.MinValue. An optional key
        /// that is absent leaves its cached value unchanged.
        /// </summary>
        protected virtual void _LoadFromDictionary(Dictionary<string, object> data)
        {
            Name = (string)data["name"];
            Id = (string)data["path"];
            if (Id.StartsWith("disk:")) Id = Id.Substring(5);
            Parent_Id = Id.Substring(0, Id.LastIndexOf("/"));
            DateTime.TryParse((string)data["created"], null, DateTimeStyles.RoundtripKind, out DateTime x);
            CreatedTime = x;
            DateTime.TryParse((string)data["modified"], null, DateTimeStyles.RoundtripKind, out x);
            UpdatedTime = x;
            if (data.ContainsKey("size")) Size = long.Parse(data["size"].ToString());

            if (data.ContainsKey("public_url")) SetShareLink2((string)data["public_url"]);
            if (data.ContainsKey("preview")) SetThumbnailUrl((string)data["preview"]);
            // The SHA-256 value is never read here. It is only set when another instance is copied
            // through CopyFrom.
            if (data.ContainsKey("md5")) SetMd5Hash((string)data["md5"]);

        }
        /// <summary>
        /// Sends the access token in an OAuth authorization header. The download is not caught, so
        /// a failed request throws to the caller and nothing is cached. When there is no preview
        /// URL, null is returned without caching, so a later call checks again.
        /// </summary>
        public override byte[] GetThumbnail()
        {
            if (_previewData == null)
            {
                if (!String.IsNullOrEmpty(GetThumbnailUrl()))
                    using (WebClient wc = new WebClient())
                    {

                        wc.Headers.Add("Authorization", "OAuth " + ((CloudProviderYandex)CloudProvider).GetAccessToken());
                        _previewData = wc.DownloadData(GetThumbnailUrl());
                        return _previewData;
                    }
                else return null;
            }
            else return _previewData;
        }
        public override IDownloader CreateDownloader(ref string value)
        {
            return new FileDownloader(this);
        }
        /// <summary>
        /// Asks the service for a download link and returns the href from the reply, or null when
        /// the reply has none; request errors are not caught here.
        /// </summary>
        public override string GetDownloadUrl()
        {
            string str = ((CloudProviderYandex)CloudProvider).SendRequest("resources/download", "path=" + HttpUtility.UrlEncode(Id), "GET");

            Dictionary<string, object> f = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(str);
            if (f.ContainsKey("href"))
                return (string)f["href"];
            else
                return null;
        }

        /// <summary>
        /// Renames by moving the item to a sibling path. Because overwrite=true, an existing item
        /// with the new name is replaced. An empty response body counts as success. An href that
        /// points to a resource means the move is already done. Any other href goes to
        /// WaitForConfirmation to settle the result.
        /// </summary>
        public override CloudResult Rename(string newName)
        {
            bool b = false;
            try
            {

                // Keeps the parent part of the path; for example, "/docs/a.txt" renamed to "b.txt"
                // becomes "/docs/b.txt".
                string toPath = Id.Substring(0, Id.LastIndexOf("/")) + "/" + newName;
                string req = ((CloudProviderYandex)CloudProvider).SendRequest("resources/move", "overwrite=true&path=" + HttpUtility.UrlEncode(toPath) + "&from=" + HttpUtility.UrlEncode(Id), "POST");
                if (req.Length == 0)
                    b = true;
                else
                {
                    Dictionary<string, object> t = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(req);
                    if (t.ContainsKey("href"))
                    {
                        if (!((string)t["href"]).Contains("resources"))
                            b = ((CloudProviderYandex)CloudProvider).WaitForConfirmation((string)t["href"]);
                        else
                            b = true;
                    }
                    else b = false;
                }
                if (b)
                {
                    // UpdateIdFromParent then recomputes Id from the parent's Id and the new Name.
                    Id = toPath;
                    Name = newName;
                    UpdateIdFromParent();
                }
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
            return b;
        }
        /// <summary>
        /// permanently=false sends the file to the trash. An empty reply counts as success, and an
        /// href is settled by WaitForConfirmation.
        /// </summary>
        public override CloudResult Delete()
        {
            bool b = false;
            try
            {
                string req = ((CloudProviderYandex)CloudProvider).SendRequest("resources", "permanently=false&path=" + HttpUtility.UrlEncode(Id), "DELETE");
                if (req.Length == 0)
                    b = true;
                else
                {
                    Dictionary<string, object> t = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(req);
                    if (t.ContainsKey("href"))
                        b = ((CloudProviderYandex)CloudProvider).WaitForConfirmation((string)t["href"]);
                    else
                        b = false;
                }
                ((CloudProviderYandex)CloudProvider).ResetRecycleBins();
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
            // Only a successful delete unlinks the file from the parent's cached list.
            if (b && _Parent != null && _Parent.Files != null)
                _Parent.Files.Remove(this);
            return b;
        }
        public override CloudResult Move(ICloudFolder destination)
        {
            bool b = false;
            try
            {
                // The target keeps the current name under the destination; overwrite=true replaces
                // an existing item there.
                string newName = CloudProviderYandex.CombineUrl(destination.Id, Name);
                string req = ((CloudProviderYandex)CloudProvider).SendRequest("resources/move", "overwrite=true&path=" + HttpUtility.UrlEncode(newName) + "&from=" + HttpUtility.UrlEncode(Id), "POST");
                if (req.Length == 0)
                    b = true;
                else
                {
                    Dictionary<string, object> t = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(req);
                    if (t.ContainsKey("href"))
                    {
                        if (((string)t["href"]).Contains("resources"))
                            b = true;
                        else
                            b = ((CloudProviderYandex)CloudProvider).WaitForConfirmation((string)t["href"]);
                    }
                    else b = false;
                }
                if (b)
                {
                    // _Parent must point to the destination before UpdateIdFromParent runs,
                    // because UpdateIdFromParent rebuilds Id from the parent.
                    if (_Parent != null && _Parent.Files != null)
                        _Parent.Files.Remove(this);
                    _Parent = destination;
                    if (destination.Files != null)
                        destination.Files.Add(this);
                    UpdateIdFromParent();

                }




            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
            return b;
        }
        /// <summary>
        /// Copies to the destination under the same name. This file's own fields stay unchanged,
        /// and on success the destination is refreshed so the copy appears in its listing; that
        /// refresh result is ignored.
        /// </summary>
        public override CloudResult Copy(ICloudFolder destination)
        {
            bool b = false;
            try
            {
                string newName = CloudProviderYandex.CombineUrl(destination.Id, Name);

                string req = ((CloudProviderYandex)CloudProvider).SendRequest("resources/copy", "overwrite=true&path=" + HttpUtility.UrlEncode(newName) + "&from=" + HttpUtility.UrlEncode(Id), "POST");
                if (req.Length == 0)
                    b = true;
                else
                {
                    Dictionary<string, object> t = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(req);
                    if (t.ContainsKey("href"))
                    {
                        if (((string)t["href"]).Contains("resources"))
                            b = true;
                        else
                            b = ((CloudProviderYandex)CloudProvider).WaitForConfirmation((string)t["href"]);
                    }
                    else b = false;
                }
                if (b)
                {

                    destination.Refresh();
                }


            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
            return b;
        }


        /// <summary>
        /// A cached link is returned without a request. Otherwise the file is published, its
        /// metadata is fetched again so _LoadFromDictionary can read public_url, and any failure
        /// yields an empty string.
        /// </summary>
        public override string GetShareLink()
        {
            if (!String.IsNullOrEmpty(GetShareLink2())) return GetShareLink2();
            else
                try
                {
                    string res = ((CloudProviderYandex)CloudProvider).SendRequest("resources/publish", "path=" + HttpUtility.UrlEncode(Id), "PUT");

                    JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };

                    Dictionary<string, object> d = serializer.Deserialize<Dictionary<string, object>>(res);



                    if (d.ContainsKey("href"))
                    {
                        res = ((CloudProviderYandex)CloudProvider).SendRequest("resources", "offset=0&limit1&preview_size=M&path=" + HttpUtility.UrlEncode(Id), "GET");
                        d = serializer.Deserialize<Dictionary<string, object>>(res);
                        _LoadFromDictionary(d);
                        if (!String.IsNullOrEmpty(GetShareLink2()))
                            return GetShareLink2();
                    }
                }
                catch { return ""; }
            return "";
        }

        /// <summary>
        /// Creates the parent folder from Parent_Id the first time it is needed and keeps it in
        /// _Parent, so only the first call can trigger that construction. For example, a parent
        /// whose FullPath is "docs" and a Name of "a.txt" give "docs/a.txt".
        /// </summary>
        public override string FullPath
        {
            get
            {
                if (_Parent == null && Parent_Id != null && Parent_Id != "/")
                    _Parent = new YandexFolder(Parent_Id, (CloudProviderYandex)CloudProvider);
                if (_Parent != null)
                    return _Parent.FullPath + "/" + Name;
                else return Name;
            }
        }

        // The service has no call for these two; as in the part's own copy of this class.
        public override bool Touch(DateTime created, DateTime updated)
        {
            throw new NotSupportedException();
        }

        public override void OpenInWebBrowser()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns only hashes already cached. MD5 comes from the listing; SHA-256 is present only
        /// after CopyFrom. Any other hash type, or an empty value, gives null.
        /// </summary>
        public override Hash GetHash(HashEnum hashType)
        {
            if (hashType == HashEnum.SHA256 && !String.IsNullOrEmpty(GetSha256Hash()))
            {
                return new Hash(HashEnum.SHA256, this.GetSha256Hash());
            }
            if (hashType == HashEnum.MD5 && !String.IsNullOrEmpty(GetMd5Hash()))
            {
                return new Hash(HashEnum.MD5, this.GetMd5Hash());
            }
            return null;
        }

    }
}
