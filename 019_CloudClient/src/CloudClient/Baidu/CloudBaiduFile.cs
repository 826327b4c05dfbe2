using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Web;
using CloudClient.Model;

namespace CloudClient.Baidu
{
    /// <summary>
    /// A file of the drive, built from one entry of a listing whose "path" key holds the full
    /// slash-separated path. Moved here from the program's filler (001
    /// Renci/Schemes/ManagerRegistry.cs) onto the shared model's names.
    /// </summary>
    internal class CloudBaiduFile : ICloudFile
    {
        private Dictionary<string, object> m_Json;
        private byte[] m_Thumbnail;

        internal Dictionary<string, object> GetJson()
        {
            return m_Json;
        }

        public CloudBaiduFile(Dictionary<string, object> json, ICloudFolder parent)
        {
            // With a parent, the file can rename, delete, move and copy; built from a search result
            // only, those operations return false.
            _Parent = parent;
            CloudProvider = parent.CloudProvider;
            Load(json);
        }

        public CloudBaiduFile(Dictionary<string, object> json, CloudProviderBaidu provider)
        {
            _Parent = null;
            CloudProvider = provider;
            Load(json);
        }

        private CloudProviderBaidu Provider
        {
            get { return (CloudProviderBaidu)CloudProvider; }
        }

        public override void CopyFrom(ICloudItem item)
        {
            base.CopyFrom(item);
            m_Json = (item as CloudBaiduFile).GetJson();
        }

        public override string FullPath
        {
            get
            {
                if (_Parent == null && Parent_Id != null)
                {
                    // Builds a parent lazily so the full path can still be composed for a file
                    // created without one.
                    _Parent = new CloudBaiduFolder(Parent_Id, Provider);
                }
                if (_Parent != null)
                {
                    return _Parent.FullPath + "/" + Name;
                }
                return Name;
            }
        }

        private void Load(Dictionary<string, object> json)
        {
            m_Json = json;
            Id = (string)json["path"];
            // The name is everything after the last slash; "/apps/a/b.txt" gives "b.txt" with
            // parent "/apps/a".
            Name = Id.Substring(Id.LastIndexOf("/") + 1);
            Parent_Id = Id.Substring(0, Id.LastIndexOf("/"));
            if (json.ContainsKey("mtime"))
            {
                UpdatedTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc).AddSeconds((int)json["mtime"]).ToLocalTime();
            }
            if (json.ContainsKey("ctime"))
            {
                CreatedTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc).AddSeconds((int)json["ctime"]).ToLocalTime();
            }
            if (json.ContainsKey("size"))
            {
                Size = long.Parse(json["size"].ToString());
            }
        }

        private string Request(string parameters)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                return client.UploadString("https://pcs.baidu.com/rest/2.0/pcs/file?" + parameters + "&access_token=" + Provider.AccessToken, "");
            }
        }

        public override CloudResult Rename(string newName)
        {
            if (_Parent == null)
            {
                return false;
            }
            try
            {
                // A rename is a move within the same folder, e.g. "/apps/a/b.txt" to
                // "/apps/a/new.txt".
                string newPath = Id.Substring(0, Id.LastIndexOf("/")) + "/" + newName;
                Request("method=move&from=" + HttpUtility.UrlEncode(Id) + "&to=" + HttpUtility.UrlEncode(newPath));
                Name = newName;
                UpdateId();
                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override bool Touch(DateTime created, DateTime modified)
        {
            return false;
        }

        public override CloudResult Delete()
        {
            if (_Parent == null)
            {
                return false;
            }
            try
            {
                Request("method=delete&path=" + CloudProviderBaidu.url_encode(Id));
                // The file leaves its parent's cached list only after the server call succeeds.
                if (_Parent.Files != null)
                {
                    _Parent.Files.Remove(this);
                }
                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override CloudResult Move(ICloudFolder destination)
        {
            if (_Parent == null)
            {
                return false;
            }
            // Moving into the folder the file is already in is refused.
            if (destination == Parent)
            {
                return false;
            }
            try
            {
                // A file of the same name in the destination is deleted first so the move does not
                // clash with it.
                ICloudFile existing = destination.GetFileByName(Name);
                if (existing != null)
                {
                    existing.Delete();
                }
                Request("method=move&from=" + HttpUtility.UrlEncode(Id) + "&to=" + CloudProviderBaidu.url_encode(destination.Id + "/" + Name));
                if (_Parent.Files != null)
                {
                    _Parent.Files.Remove(this);
                }
                // The parent is switched before UpdateId so the new Id is built from the
                // destination path.
                _Parent = destination;
                UpdateId();
                if (destination.Files != null)
                {
                    destination.Files.Add(this);
                }
                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override CloudResult Copy(ICloudFolder destination)
        {
            if (_Parent == null)
            {
                return false;
            }
            if (destination == Parent)
            {
                return false;
            }
            try
            {
                ICloudFile existing = destination.GetFileByName(Name);
                if (existing != null)
                {
                    existing.Delete();
                }
                Request("method=copy&from=" + HttpUtility.UrlEncode(Id) + "&to=" + CloudProviderBaidu.url_encode(destination.Id + "/" + Name));
                // The destination is reloaded rather than edited locally, since the copy gets its
                // own server entry.
                destination.Refresh();
                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override IDownloader CreateDownloader(ref string error)
        {
            return new BaiduFileDownloader(this);
        }

        public override byte[] GetThumbnail()
        {
            // The thumbnail is cached after the first successful fetch; failures are retried on
            // the next call.
            if (m_Thumbnail != null)
            {
                return m_Thumbnail;
            }
            int dot = Name.LastIndexOf(".");
            if (dot < 0)
            {
                return null;
            }
            string extension = Name.Substring(dot).ToLower();
            if (".jpg .jpeg .png .gif .bmp".Contains(extension))
            {
                // Asks the service for a 200 by 200 thumbnail at full quality.
                string url = "https://pcs.baidu.com/rest/2.0/pcs/thumbnail?method=generate&quality=100&width=200&height=200&path=" + Id + "&access_token=" + Provider.AccessToken;
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.Encoding = Encoding.UTF8;
                        m_Thumbnail = client.DownloadData(url);
                        return m_Thumbnail;
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        public override void OpenInWebBrowser()
        {
            try
            {
                // Opens the parent folder in the web interface; any error, including having no
                // parent, is ignored.
                Process.Start("http://pan.baidu.com/disk/home#path=" + HttpUtility.UrlEncode(_Parent.Id));
            }
            catch
            {
            }
        }

        public override string GetDownloadUrl()
        {
            return "https://pcs.baidu.com/rest/2.0/pcs/file?method=download&path=" + HttpUtility.UrlEncode(Id) + "&access_token=" + Provider.AccessToken;
        }

        public override string GetShareLink()
        {
            return "";
        }

        internal void UpdateId()
        {
            // Recomputes the parent path and Id from the current parent and name after a rename or
            // move.
            Parent_Id = Parent.Id;
            Id = Parent.Id + "/" + Name;
        }

        public override Hash GetHash(HashEnum type)
        {
            // Only an MD5 hash is available, and only when the listing entry carried one.
            if (type == HashEnum.MD5 && m_Json.ContainsKey("md5"))
            {
                return new Hash(HashEnum.MD5, m_Json["md5"] as string);
            }
            return null;
        }

        public override Dictionary<string, object> GetDetails()
        {
            return m_Json;
        }
    }
}
