using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using CloudClient.Export;
using CloudClient.Model;

namespace CloudClient.Baidu
{
    /// <summary>
    /// A folder of the drive, named by its full path (written from the provider's and the uploader's
    /// calls, on the same "pcs/file" methods as the file class).
    /// </summary>
    internal class CloudBaiduFolder : ICloudFolder
    {
        public CloudBaiduFolder(string id, string label, CloudProviderBaidu provider)
        {
            _Parent = null;
            CloudProvider = provider;
            Id = id;
            Name = label;
        }

        public CloudBaiduFolder(string id, CloudProviderBaidu provider)
        {
            _Parent = null;
            CloudProvider = provider;
            SetPath(id);
        }

        public CloudBaiduFolder(Dictionary<string, object> json, CloudProviderBaidu provider)
        {
            _Parent = null;
            CloudProvider = provider;
            Load(json);
        }

        public CloudBaiduFolder(Dictionary<string, object> json, ICloudFolder parent)
        {
            _Parent = parent;
            CloudProvider = parent.CloudProvider;
            Load(json);
        }

        private CloudProviderBaidu Provider
        {
            get { return (CloudProviderBaidu)CloudProvider; }
        }

        private void SetPath(string path)
        {
            Id = path;
            Name = path.Substring(path.LastIndexOf("/") + 1);
            Parent_Id = path.Substring(0, path.LastIndexOf("/"));
        }

        private void Load(Dictionary<string, object> json)
        {
            SetPath((string)json["path"]);
            if (json.ContainsKey("mtime"))
            {
                UpdatedTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((int)json["mtime"]).ToLocalTime();
            }
            if (json.ContainsKey("ctime"))
            {
                CreatedTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((int)json["ctime"]).ToLocalTime();
            }
        }

        public override string FullPath
        {
            get
            {
                if (_Parent == null && !string.IsNullOrEmpty(Parent_Id))
                {
                    _Parent = Provider.FindRoot(Parent_Id) ?? new CloudBaiduFolder(Parent_Id, Provider);
                }
                return _Parent != null ? _Parent.FullPath + "/" + Name : Name;
            }
        }

        /// <summary>Sends one "pcs/file" method and returns the reply; a failed request throws.</summary>
        private string Request(string parameters)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                return client.UploadString("https://pcs.baidu.com/rest/2.0/pcs/file?" + parameters + "&access_token=" + Provider.AccessToken, "");
            }
        }

        public override bool Refresh()
        {
            try
            {
                string result;
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    result = client.DownloadString("https://pcs.baidu.com/rest/2.0/pcs/file?method=list&path=" + CloudProviderBaidu.url_encode(Id) + "&access_token=" + Provider.AccessToken);
                }
                Dictionary<string, object> dict = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(result);
                List<ICloudFolder> folders = new List<ICloudFolder>();
                List<ICloudFile> files = new List<ICloudFile>();
                foreach (Dictionary<string, object> json in (ArrayList)dict["list"])
                {
                    if (json["isdir"].ToString() == "1")
                    {
                        folders.Add(new CloudBaiduFolder(json, this));
                    }
                    else
                    {
                        files.Add(new CloudBaiduFile(json, this));
                    }
                }
                SetSubDirectories(folders);
                SetFiles(files);
                return true;
            }
            catch (Exception ex)
            {
                Log.Instance.DoLog(Log.LogImportance.Error, "Baidu: list " + Id + ": " + ex.Message);
                return false;
            }
        }

        public override CloudResult CreateSubfolder(string name)
        {
            try
            {
                string result = Request("method=mkdir&path=" + CloudProviderBaidu.url_encode(Id.TrimEnd('/') + "/" + name));
                SubDirectories?.Add(new CloudBaiduFolder(new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(result), this));
                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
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
                string newPath = Id.Substring(0, Id.LastIndexOf("/")) + "/" + newName;
                Request("method=move&from=" + CloudProviderBaidu.url_encode(Id) + "&to=" + CloudProviderBaidu.url_encode(newPath));
                SetPath(newPath);
                // The children's paths start with the old one, so they are read again when next shown.
                ResetContent();
                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        /// <summary>The service moves no folders (DirectoryMove is not supported).</summary>
        public override CloudResult Move(ICloudFolder destination)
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
                if (_Parent.SubDirectories != null)
                {
                    _Parent.SubDirectories.Remove(this);
                }
                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override IUploader CreateUploader(Stream stream, string name, long size, DateTime created, DateTime modified, string extra = "")
        {
            return new BaiduUploader(this, stream, name, size, created, modified);
        }

        public override void OpenInWebBrowser()
        {
            try
            {
                Process.Start("http://pan.baidu.com/disk/home#path=" + HttpUtility.UrlEncode(Id));
            }
            catch
            {
            }
        }

        public override string GetShareLink()
        {
            return "";
        }
    }
}
