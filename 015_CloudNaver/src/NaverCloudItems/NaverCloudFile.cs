/*
 * Represents one file in Naver cloud storage, with Id as its slash-separated path and the name and
 * parent path split from it. Rename, move, copy, share and details each send a form-encoded
 * request through the CloudProviderNaver's SendRequest and read a JSON reply, where only a
 * "status" of "success" counts as success. Id, Name, Parent_Id and the parent folders' cached
 * Files lists change only after that success. Thumbnails are cached after the first fetch, and
 * downloads are handed to NaverFileDownloader, which builds its URL from Id.
 */
using CloudClient.Export;
using CloudClient.Model;
using CloudNaver;
using CloudNaver.Folders;
using NaverDownloads;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using System.Web.Script.Serialization;
using System.Security.Cryptography;

namespace NaverCloudItems
{
    class NaverCloudFile : ICloudFile
    {
        /// <summary>
        /// IDPath value from the listing; thumbnails and share links use it instead of Id.
        /// </summary>
        string sIDPath;
        byte[] bThumb;
        bool m_IsAvailableForThumb;
        bool m_IsImage;
        /// <summary>
        /// Last share link obtained; GetShareLink returns it again when the share already exists.
        /// </summary>
        string url;

        public NaverCloudFile(Dictionary<string, object> properties, ICloudFolder parent)
        {
            this._Parent = parent;
            this.CloudProvider = parent.CloudProvider;
            ParseProperties(properties);
        }

        /// <summary>
        /// Used when no parent folder object is at hand; FullPath builds one from Parent_Id when
        /// first needed.
        /// </summary>
        public NaverCloudFile(Dictionary<string, object> properties, CloudProviderNaver provider)
        {
            this._Parent = null;
            this.CloudProvider = provider;
            ParseProperties(properties);
        }

        public override string FullPath
        {
            get
            {
                // Lazily creates the parent from Parent_Id and keeps it in _Parent, so later calls
                // reuse it.
                if (this._Parent == null && Parent_Id != null)
                {
                    _Parent = new NaverFolder(this.Parent_Id, (CloudProviderNaver)CloudProvider);
                }
                if (_Parent != null)
                {
                    return _Parent.FullPath + "/" + Name;
                }
                return this.Name;
            }
        }

        void ParseProperties(Dictionary<string, object> info)
        {
            if (info.ContainsKey("Id"))
                this.Id = (string)info["Id"];
            // Example: Id "/docs/a.txt" gives Name "a.txt" and Parent_Id "/docs/", keeping the
            // trailing slash so Parent_Id + Name rebuilds Id. An Id with no slash gives Name equal
            // to Id and Parent_Id "". Id must be set by here or Substring throws.
            this.Name = Id.Substring(Id.LastIndexOf('/') + 1);
            Parent_Id = Id.Substring(0, Id.LastIndexOf('/') + 1);

            // The "IDPath" key is required; the indexer throws if it is missing.
            sIDPath = info["IDPath"].ToString();

            DateTime time;
            if (info.ContainsKey("LastModifiedTime"))
            {
                // When parsing fails, time is default(DateTime), so the stored time becomes
                // DateTime.MinValue.
                DateTime.TryParse((string)info["LastModifiedTime"], null, System.Globalization.DateTimeStyles.RoundtripKind, out time);
                this.UpdatedTime = time;
            }

            if (info.ContainsKey("CreatedTime"))
            {
                DateTime.TryParse((string)info["CreatedTime"], null, System.Globalization.DateTimeStyles.RoundtripKind, out time);
                this.CreatedTime = time;
            }

            if (info.ContainsKey("Size"))
                this.Size = long.Parse(info["Size"].ToString());

            // Only entries typed "image" are treated as images.
            if (info.ContainsKey("type") && info["type"] as string == "image" && info.ContainsKey("IDPath"))
            {
                this.m_IsImage = true;
            }

            // The presence of "RevNo" selects which thumbnail request GetThumbnail makes.
            m_IsAvailableForThumb = info.ContainsKey("RevNo");
        }

        /// <summary>
        /// Rebuilds the path after the parent changes; Parent.Id is expected to end in '/' like
        /// Parent_Id.
        /// </summary>
        internal void UpdatePathFromParent()
        {
            this.Parent_Id = this.Parent.Id;
            this.Id = this.Parent.Id + this.Name;
        }

        /// <summary>
        /// Timestamps cannot be set here; the call always reports failure.
        /// </summary>
        public override bool Touch(DateTime lastModifiedTime, DateTime createTime)
        {
            return false;
        }

        /// <summary>
        /// A fetched thumbnail is cached, but a null result from the provider is not, so the next
        /// call tries again; non-images always return null.
        /// </summary>
        public override byte[] GetThumbnail()
        {
            if (bThumb != null)
                return bThumb;

            if (m_IsImage)
            {
                if (m_IsAvailableForThumb)
                {
                    bThumb = ((CloudProviderNaver)this.CloudProvider).GetThumbnail(true, sIDPath);
                }
                else
                {
                    // Without "RevNo", the preview file "previews/<IDPath>.ps" is requested with
                    // size "T4".
                    bThumb = ((CloudProviderNaver)this.CloudProvider).GetThumbnail(false, "previews/" + sIDPath + ".ps", "T4");
                }

                return bThumb;
            }

            return null;
        }

        public override IDownloader CreateDownloader(ref string URL)
        {
            return new NaverFileDownloader(this);
        }

        /// <summary>
        /// No direct URL is given; content is read through CreateDownloader.
        /// </summary>
        public override string GetDownloadUrl()
        {
            return "";
        }

        public override CloudResult Rename(string newName)
        {
            try
            {
                // Rename keeps the file in its folder: with Parent_Id "/docs/" and newName "b.txt"
                // the target is "/docs/b.txt".
                string dstFullPath = Parent_Id + newName;

                string requestData = "path=" + HttpUtility.UrlEncode(Id) + "&destpath=" + HttpUtility.UrlEncode(dstFullPath);
                string output = ((CloudProviderNaver)this.CloudProvider).SendRequest("api/v1/storage/node/rename", requestData, true, true, false);

                var data = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(output);

                bool ret = (data["status"] as string == "success");
                if (ret)
                {
                    this.Name = newName;
                    Id = dstFullPath;
                }
                else
                {
                    // Any other status becomes an error that carries the status text.
                    return new CloudResultError(data["status"] as string);
                }

                // The bool converts to a CloudResult, as the plain false returns in Move and Copy
                // do.
                return ret;
            }
            catch (Exception exp)
            {
                // Network failures, bad JSON or a missing "status" key all end up here.
                return new CloudResultError(exp.Message);
            }
        }

        public override CloudResult Delete()
        {
            try
            {
                // The leading character of Id, the slash in "/docs/a.txt", is dropped for the
                // delete call.
                string output = ((CloudProviderNaver)this.CloudProvider).DeleteItem(Id.Substring(1));

                var data = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(output);

                bool ret = (data["status"] as string == "success");
                if (ret)
                {
                    // The cached listing is updated only if the parent has loaded it.
                    if (_Parent != null && _Parent.Files != null)
                        _Parent.Files.Remove(this);
                }
                else
                {
                    return new CloudResultError(data["status"] as string);
                }

                return ret;
            }
            catch (Exception exp)
            {
                return new CloudResultError(exp.Message);
            }
        }

        public override CloudResult Move(ICloudFolder dst)
        {
            // Moving needs a known parent so the old listing can be updated; moving into the
            // current parent is refused.
            if (this._Parent == null)
                return false;

            if (dst == Parent)
                return false;

            try
            {
                // dst.Id must end with '/' for this concatenation to form a valid path.
                string dstFullPath = dst.Id + Name; // target folder + file name
                string requestData = "path=" + HttpUtility.UrlEncode(Id) + "&destpath=" + HttpUtility.UrlEncode(dstFullPath);
                string output = ((CloudProviderNaver)this.CloudProvider).SendRequest("api/v1/storage/node/rename", requestData, true, true, false);
                var data = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(output);

                bool ret = (data["status"] as string == "success");
                // The server uses the same rename endpoint for moves.
                if (ret)
                {
                    // Id is updated first, and the file leaves the old listing before _Parent is
                    // replaced.
                    Id = dstFullPath;
                    if (_Parent != null && _Parent.Files != null)
                        _Parent.Files.Remove(this); // remove from the old parent folder's file list

                    _Parent = dst; // update parent folder
                    Parent_Id = dst.Id; //update the parent folder path

                    if (dst.Files != null)
                        dst.Files.Add(this); // add this file to the new parent folder's file list
                }
                else
                    return new CloudResultError(data["status"] as string);

                return ret;
            }
            catch (Exception exp)
            {
                return new CloudResultError(exp.Message);
            }
        }

        public override CloudResult Copy(ICloudFolder dst)
        {
            if (this._Parent == null)
                return false;

            if (dst == Parent)
                return false;

            try
            {
                string dstFullPath = dst.Id + Name;
                string requestData = "path=" + HttpUtility.UrlEncode(Id) + "&destpath=" + HttpUtility.UrlEncode(dstFullPath);
                string output = ((CloudProviderNaver)this.CloudProvider).SendRequest("api/v1/storage/node/copy", requestData, true, true, false);
                var data = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(output);

                bool ret = (data["status"] as string == "success");
                if (ret)
                {
                    // A copy is a new server node, so the destination is refreshed instead of
                    // adding this object; nothing happens if its listing was never loaded.
                    if (dst.Files != null)
                    {
                        dst.Refresh();
                    }
                }
                else
                    return new CloudResultError(data["status"] as string);

                return ret;
            }
            catch (Exception exp)
            {
                return new CloudResultError(exp.Message);
            }
        }

        public override void OpenInWebBrowser()
        {
            throw new NotSupportedException();
        }

        public override string GetShareLink()
        {
            try
            {
                // The share path is built from IDPath, not from Id.
                string requestData = "path=/storage/SHARE_STORAGE_ID_PLACEHOLDER" + sIDPath;
                string output = ((CloudProviderNaver)this.CloudProvider).SendRequest("/api/v1/storage/node/share/open", requestData, true, true, true);

                var data = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(output);

                if (data["status"] as string == "success")
                {
                    data = ((Dictionary<string, object>)data["query"]);
                    url = data["url"] as string;
                    return url;
                }
                else if (data["status"] as string == "duplicated")
                {
                    Dictionary<string, object> detail = this.GetDetails();
                    if (detail.ContainsKey("link"))
                        url = detail["link"] as string;
                    return url;
                }

                // Any other status, or any exception, including a null result from GetDetails,
                // yields "".
                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        public override Dictionary<string, object> GetDetails()
        {
            try
            {
                string requestData = "path=" + HttpUtility.UrlEncode(Id);
                string output = ((CloudProviderNaver)this.CloudProvider).SendRequest("api/v1/storage/node/properties", requestData, true, true, false);
                var data = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(output);

                // Returns null when "query" is not a dictionary or when the request or parsing
                // fails.
                return data["query"] as Dictionary<string, object>;
            }
            catch
            {
                return null;
            }
        }
    }
}
