/*
 * Wraps one file's metadata dictionary from the pCloud API and carries out file operations by
 * sending form-encoded requests through the provider's CallApi, then reading the JSON reply with
 * JavaScriptSerializer. ParseProperties fills the shared fields (name, id, parent id, times, size)
 * and keeps the raw dictionary, which GetDetails returns and LoadChecksums extends with hashes.
 * Rename and Move refresh those fields from the returned metadata, while Delete, Move and Copy
 * also update the in-memory Files lists of the folders involved. Every remote operation swallows
 * exceptions and reports failure as false, an empty string or null.
 */
using CloudClient.Model;
using CloudPCloud;
using CloudClient.Export;
using System;
using System.Net;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using System.Collections;
using System.Web;

namespace PCloudItems
{
    class PCloudFile : ICloudFile
    {
        /// <summary>
        /// Raw metadata as last received; GetDetails hands out this same instance, and
        /// LoadChecksums adds "md5" and "sha1" keys to it.
        /// </summary>
        private Dictionary<string, object> m_Properties = null;
        /// <summary>
        /// Thumbnail bytes cached after the first successful download; a failed download leaves it
        /// null so the next call tries again.
        /// </summary>
        private byte[] m_Thumbnail = null;
        /// <summary>
        /// The provider is taken from the folder passed in, so that folder must not be null.
        /// </summary>
        public PCloudFile(Dictionary<string, object> properties, ICloudFolder d)
        {

            _Parent = d;
            CloudProvider = d.CloudProvider;
            ParseProperties(properties);
        }
        /// <summary>
        /// No parent object is set here; FullPath builds one lazily from Parent_Id on first use.
        /// </summary>
        public PCloudFile(Dictionary<string, object> properties, CloudProviderPCloud d)
        {

            _Parent = null;
            CloudProvider = d;
            ParseProperties(properties);
        }

        public override string FullPath
        {
            get
            {
                // The parent folder is created once from the stored id and kept, so later calls,
                // Rename and Delete see a non-null parent.
                if (_Parent == null && Parent_Id != null)
                {
                    _Parent = new PCloudFolder(Parent_Id, (CloudProviderPCloud)CloudProvider);
                }

                // The path is built recursively up the folder chain: a parent FullPath of "/docs"
                // and Name "a.txt" give "/docs/a.txt".
                if (_Parent != null)
                    return _Parent.FullPath + "/" + Name;

                // Reached only when there is neither a parent object nor a parent id.
                return Name;
            }
        }

        public override Dictionary<string, object> GetDetails()
        {
            return m_Properties;
        }

        /// <summary>
        /// The "name" and "fileid" keys are required; a missing key throws KeyNotFoundException and
        /// a non-string name throws InvalidCastException.
        /// </summary>
        private void ParseProperties(Dictionary<string, object> d)
        {
            m_Properties = d;


            Name = (string)d["name"];
            // Convert.ToString turns the numeric id from JSON into the text used in every later
            // request.
            Id = Convert.ToString(d["fileid"]);
            if (d.ContainsKey("parentfolderid") && d["parentfolderid"] != null)
                Parent_Id = Convert.ToString(d["parentfolderid"]);
            else Parent_Id = null;

            // Both timestamps are read only when both keys are present; if TryParse fails, the out
            // variable is DateTime.MinValue and that value is stored.
            if (d.ContainsKey("created") && d.ContainsKey("modified"))
            {
                DateTime a;
                DateTime.TryParse((string)d["created"], null, System.Globalization.DateTimeStyles.RoundtripKind, out a);
                CreatedTime = a;

                DateTime.TryParse((string)d["modified"], null, System.Globalization.DateTimeStyles.RoundtripKind, out a);
                UpdatedTime = a;
            }
            // The value goes through ToString and long.Parse, so it is accepted whether the
            // deserializer produced an int, a long or a decimal.
            if (d.ContainsKey("size"))
                Size = long.Parse(d["size"].ToString());
        }
        public override bool Rename(string d)
        {

            if (_Parent == null)
            {
                return false;
            }

            try
            {
                // The new name is URL-encoded so that spaces and characters such as '&' survive in
                // the form body.
                string b = "fileid=" + Id + "&toname=" + HttpUtility.UrlEncode(d);

                string _WebResponse = ((CloudProviderPCloud)CloudProvider).CallApi("renamefile", b);

                JavaScriptSerializer serializer = new JavaScriptSerializer
                {
                    MaxJsonLength = Int32.MaxValue
                };

                Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(_WebResponse);

                // A reply without "metadata", such as an error reply, throws here and ends in the
                // catch, which returns false.
                Dictionary<string, object> metadata = (Dictionary<string, object>)result["metadata"];

                // The fields are refreshed from the server's view, and the replaced m_Properties
                // no longer holds cached checksums, so GetHash reloads them.
                ParseProperties((Dictionary<string, object>)metadata);

                return true;

            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Timestamps cannot be set through this class, so false is always returned.
        /// </summary>
        public override bool Touch(DateTime d, DateTime o)
        {
            return false;
        }

        public override bool Delete()
        {
            if (_Parent == null)
            {
                return false;
            }
            try
            {
                string b = "fileid=" + Id;
                string _WebResponse = ((CloudProviderPCloud)CloudProvider).CallApi("deletefile", b);

                // Only a response whose "result" value is 0 counts as success. Otherwise the parent's
                // Files list is left untouched.
                JavaScriptSerializer serializer = new JavaScriptSerializer
                {
                    MaxJsonLength = Int32.MaxValue
                };

                Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(_WebResponse);

                // Convert.ToInt32 accepts any numeric JSON value; a missing "result" key throws
                // and also yields false.
                if (Convert.ToInt32(result["result"]) != 0)
                {
                    return false;
                }

                if (_Parent != null)
                {
                    if (_Parent.Files != null)
                        _Parent.Files.Remove(this);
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

            if (d == this.Parent)
            {
                return false;
            }

            try
            {
                // Passing tofolderid to "renamefile" moves the file to the target folder instead
                // of changing its name.
                string b = "fileid=" + Id + "&tofolderid=" + d.Id;

                string _WebResponse = ((CloudProviderPCloud)CloudProvider).CallApi("renamefile", b);

                JavaScriptSerializer serializer = new JavaScriptSerializer
                {
                    MaxJsonLength = Int32.MaxValue
                };

                Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(_WebResponse);

                Dictionary<string, object> metadata = (Dictionary<string, object>)result["metadata"];

                // After this call Parent_Id holds the target folder's id taken from the server's
                // metadata.
                ParseProperties(metadata);

                // The file is removed from the old folder's cached list before being added to the
                // new one, so the same object is not listed under both folders.
                if (_Parent != null)
                {
                    if (_Parent.Files != null)
                        _Parent.Files.Remove(this);
                }
                _Parent = d;

                if (d.Files != null)
                    d.Files.Add(this);

                return true;

            }
            catch
            {
                return false;
            }
        }

        public override bool Copy(ICloudFolder d)
        {

            if (d == this.Parent)
            {
                return false;
            }

            try
            {
                string b = "fileid=" + Id + "&tofolderid=" + d.Id;

                string _WebResponse = ((CloudProviderPCloud)CloudProvider).CallApi("copyfile", b);

                JavaScriptSerializer serializer = new JavaScriptSerializer
                {
                    MaxJsonLength = Int32.MaxValue
                };

                Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(_WebResponse);

                Dictionary<string, object> metadata = (Dictionary<string, object>)result["metadata"];

                // The copy gets its own PCloudFile built from the returned metadata, and this
                // object stays unchanged.
                PCloudFile f = new PCloudFile(metadata, d);

                if (d.Files != null)
                    d.Files.Add(f);

                return true;

            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// The ref argument is neither read nor changed; the downloader fetches its URL itself when
        /// it starts.
        /// </summary>
        public override IDownloader CreateDownloader(ref string d)
        {
            PCloudHttpDownloader m_downloader = new PCloudHttpDownloader(this);

            return m_downloader;
        }

        public override byte[] GetThumbnail()
        {
            if (m_Thumbnail != null) {
                return m_Thumbnail;
            }

            try
            {
                using (WebClient _Client = new WebClient())
                {
                    // The file id and the provider's auth value go in the query string; any
                    // WebClient failure leaves the cache empty and null is returned.
                    m_Thumbnail = _Client.DownloadData(string.Format("https://localhost/?cmd=6&fileid={0}&auth={1}", Id, ((CloudProviderPCloud)CloudProvider).GetAuth()));
                    return m_Thumbnail;
                }
            }
            catch { }

            return null;
        }

        public override void OpenInWebBrowser()
        {
        }
        public override string GetDownloadUrl()
        {
            try
            {
                string data = "fileid=" + Id;

                string _WebResponse = ((CloudProviderPCloud)CloudProvider).CallApi("getfilelink", data);

                JavaScriptSerializer serializer = new JavaScriptSerializer
                {
                    MaxJsonLength = Int32.MaxValue
                };

                Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(_WebResponse);

                string host = result["host"] as string;
                ArrayList path = result["path"] as ArrayList;
                // path[0] is appended directly after the host with no separator, so it must begin
                // with "/" to form a valid URL.
                return ((string)"https://" + host + path[0]);
            }
            catch
            {
            }

            // Any failure, including a missing "host" or an empty "path" array, yields an empty
            // string rather than null.
            return "";
        }

        public override string GetShareLink()
        {
            try
            {
                string data = "fileid=" + Id;

                string _WebResponse = ((CloudProviderPCloud)CloudProvider).CallApi("getfilepublink", data);

                JavaScriptSerializer serializer = new JavaScriptSerializer
                {
                    MaxJsonLength = Int32.MaxValue
                };

                Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(_WebResponse);

                string link = result["link"] as string;
                return link;
            }
            catch
            {
            }

            return "";
        }

        /// <summary>
        /// The hashes are stored in m_Properties so the API is called once per set of properties;
        /// errors are ignored and leave the keys absent.
        /// </summary>
        private void LoadChecksums() {
            try
            {
                string data = "fileid=" + Id;

                string _WebResponse = ((CloudProviderPCloud)CloudProvider).CallApi("checksumfile", data);

                JavaScriptSerializer serializer = new JavaScriptSerializer
                {
                    MaxJsonLength = Int32.MaxValue
                };

                Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(_WebResponse);


                string md5 = result["md5"] as string;
                string sha1 = result["sha1"] as string;

                m_Properties["md5"] = md5;
                m_Properties["sha1"] = sha1;
            }
            catch
            {
            }
        }

        public override Hash GetHash(HashEnum d)
        {
            // The presence of "md5" marks the checksums as loaded, so if loading failed, each call
            // tries again.
            if (m_Properties.ContainsKey("md5") == false)
            {
                LoadChecksums();
            }

            if (d == HashEnum.MD5 && m_Properties.ContainsKey("md5"))
            {
                return new Hash(HashEnum.MD5, m_Properties["md5"] as string);
            }

            if (d == HashEnum.SHA1 && m_Properties.ContainsKey("sha1"))
            {
                return new Hash(HashEnum.SHA1, m_Properties["sha1"] as string);
            }

            // Reached for any other hash type, or when the checksums could not be loaded.
            return null;
        }
    }
}
