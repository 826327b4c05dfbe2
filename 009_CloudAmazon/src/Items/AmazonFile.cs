/*
 * Models a remote file node built from its JSON property map, reading size and MD5 from the nested
 * content_properties map. Rename, Delete and Move follow the folder versions but keep the parents'
 * Files lists in step. Thumbnails and links come from the node's thumbnail field. That field is
 * taken from the stored map when present, or else from a fresh metadata request with
 * tempLink=true. Content downloads go through a new HttpFileDownloader bound to this file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using CloudClient.Export;
using CloudClient.Model;
using CloudAmazon;
using Folders;
using Downloads;

namespace Items
{
    class AmazonFile : CloudClient.Model.ICloudFile
    {
        /// <summary>
        /// Raw node map used by GetDetails, GetThumbnail, GetShareLink and GetHash. Both
        /// constructors set it, and Rename and Move replace it with the server's reply.
        /// </summary>
        private Dictionary<String, Object> _properties;
        /// <summary>
        /// Cache of thumbnail bytes. After one successful download, later calls return it without a
        /// request; failures leave it null, so the next call tries again.
        /// </summary>
        private byte[] _thumbnail;

        /// <summary>
        /// The child shares its parent's provider and has a parent object, which Rename, Move and
        /// Delete require.
        /// </summary>
        public AmazonFile(Dictionary<String, object> properties, ICloudFolder parent)
        {
            _Parent = parent;
            this.CloudProvider = parent.CloudProvider;
            ParseProperties(properties);

        }
        public AmazonFile(Dictionary<String, object> properties, CloudProviderAmazon provider)
        {
            _Parent = null;
            this.CloudProvider = provider;
            ParseProperties(properties);

        }

        /// @cond PRIVATE

        public override string FullPath
        {
            // Uses the same lazy ancestor walk as the folder: a missing parent object is built
            // from Parent_Id, which costs one metadata request per ancestor on the first call.
            get
            {
                if (_Parent == null && Parent_Id != null)
                {
                    _Parent = new AmazonFolder(Parent_Id, (CloudProviderAmazon)CloudProvider);
                }

                if (_Parent != null)
                    return ((IFileSystemItem)_Parent).FullPath + "/" + Name;

                return Name;
            }
        }

        /// <summary>
        /// Copies only created_by, modified_by and content_properties, each only if present. The
        /// values are the same objects held in _properties, so changing a nested map here also
        /// changes the stored one.
        /// </summary>
        public override Dictionary<string, object> GetDetails()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            if (_properties.ContainsKey("created_by"))
            {
                dict.Add("created_by", _properties["created_by"]);
            }
            if (_properties.ContainsKey("modified_by"))
            {
                dict.Add("modified_by", _properties["modified_by"]);
            }
            if (_properties.ContainsKey("content_properties"))
            {
                dict.Add("content_properties", _properties["content_properties"]);
            }
            return dict;
        }


        /// @endcond

        private void ParseProperties(Dictionary<String, object> d)
        {
           
            // Unlike the folder version, name is required, so a map without it throws. Size is
            // read from inside content_properties, and when that map or its size entry is missing,
            // Size keeps its previous value. Dates follow the same TryParse rule and fall back to
            // DateTime.MinValue.
            _properties = d;
            this.Name = (String)d["name"];
            this.Id = (String)d["id"];

            if (d.ContainsKey("parents"))
            {
                if (((ArrayList)d["parents"]).Count > 0)
                    this.Parent_Id = ((ArrayList)d["parents"])[0] as String;
                else
                    this.Parent_Id = null;
            }
            else
                this.Parent_Id = null;

            DateTime uDT;
            DateTime.TryParse((String)d["created_date"], null, DateTimeStyles.RoundtripKind, out uDT);
            this.CreatedTime = uDT;

            DateTime.TryParse((String)d["modified_date"], null, DateTimeStyles.RoundtripKind, out uDT);
            this.UpdatedTime = uDT;
            if (d.ContainsKey("content_properties"))
            {
                Dictionary<string, object> fInfo = d["content_properties"] as Dictionary<string, object>;
                if (fInfo.ContainsKey("size"))
                {
                    this.Size = long.Parse(fInfo["size"].ToString());
                }
            }
        }

        /// <summary>
        /// Uses the same PATCH-by-name flow as the folder, guarded by the parent object; the reply
        /// is reparsed so that Name follows the server.
        /// </summary>
        public override CloudResult Rename(String newName)
        {

            if (_Parent == null)
                return false;

            WebClient wClient = new WebClient();

            try
            {
                newName = "\"" + newName + "\"";
                String data = "{\"name\": " + newName + "}";

                wClient.Encoding = Encoding.UTF8;
                wClient.Headers.Add("Authorization", "Bearer " + (this.CloudProvider as CloudProviderAmazon).GetAccessToken());
                String response = wClient.UploadString(((CloudProviderAmazon)this.CloudProvider).MetadataUrl + "/nodes/" + this.Id, "PATCH", data);

                JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                jsSerializer.MaxJsonLength = int.MaxValue;
                var dict = jsSerializer.Deserialize<Dictionary<String, Object>>(response);
                ParseProperties(dict);

                return true;
            }
            catch
            {
                return false;
            }
        }
        public override bool Touch(DateTime createdTime, DateTime updatedTime)
        {
            return false;
        }

        /// <summary>
        /// Trashes the node with an empty POST, then removes it from the parent's cached Files if
        /// they are loaded. Refused without a parent object.
        /// </summary>
        public override CloudResult Delete()
        {
            if (_Parent == null)
                return false;

            WebClient wcli = new WebClient();
            try
            {
                wcli.Headers.Add("Authorization", "Bearer " + (this.CloudProvider as CloudProviderAmazon).GetAccessToken());
                wcli.UploadString(((CloudProviderAmazon)this.CloudProvider).MetadataUrl + "/trash/" + this.Id, "POST", "");

                if (_Parent != null && _Parent.Files != null)
                    _Parent.Files.Remove((ICloudFile)this);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the same move request as the folder. Afterwards the file leaves the old parent's
        /// cached Files and joins the destination's, each only if that list is loaded.
        /// </summary>
        public override CloudResult Move(ICloudFolder destination)
        {
            if (_Parent == null)
                return false;

            if (destination == Parent)
                return false;

            WebClient wClient = new WebClient();

            try
            {
                String data = "{\"fromParent\":" + "\"" + Parent_Id + "\", " +
                                 "\"childId\":" + "\"" + this.Id + "\"}";

                wClient.Encoding = Encoding.UTF8;
                wClient.Headers.Add("Authorization", "Bearer " + (this.CloudProvider as CloudProviderAmazon).GetAccessToken());
                String response = wClient.UploadString(((CloudProviderAmazon)this.CloudProvider).MetadataUrl + "/nodes/" + destination.Id + "/children", "POST", data);

                JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                jsSerializer.MaxJsonLength = int.MaxValue;
                var dict = jsSerializer.Deserialize<Dictionary<String, Object>>(response);
                ParseProperties(dict);

                if (_Parent != null && _Parent.Files != null)
                    _Parent.Files.Remove((ICloudFile)this);

                _Parent = destination;

                if (destination.Files != null)
                    destination.Files.Add((ICloudFile)this);
                return true;
            }
            catch
            {
                return false;
            }
        }
        public override CloudResult Copy(ICloudFolder destination)
        {
            return false;
        }

        /// <summary>
        /// serverAddr is left unchanged. Each call returns a new downloader that reads this file's
        /// Id and provider when it starts.
        /// </summary>
        public override IDownloader CreateDownloader(ref String serverAddr)
        {
            HttpFileDownloader dw = new HttpFileDownloader(this);
            return dw;

        }

        /// <summary>
        /// Resolves a thumbnail address, then downloads it. Only nodes whose image entry mentions
        /// jpg or png qualify. A jpg with a stored thumbnail uses that value with &amp;width=35
        /// appended, so T becomes T&amp;width=35. Otherwise fresh metadata is fetched. If it has
        /// latestVersions, the first version whose image mentions jpg supplies its thumbnail with
        /// no width; if not, the top-level thumbnail gets &amp;width=35.
        /// </summary>
        public override byte[] GetThumbnail()
        {
            if (_thumbnail != null)
                return _thumbnail;

            String tmp = "";
            try
            {
                // A node without content_properties or image has no thumbnail, and an error
                // anywhere in this block also gives null.
                if (this._properties.ContainsKey("content_properties") == false)
                    return null;

                Dictionary<string, object> fInfo = this._properties["content_properties"] as Dictionary<string, object>;

                if (fInfo.ContainsKey("image") == false)
                    return null;

                string asp = fInfo["image"] as string;

                if (asp.Contains("jpg") == false && asp.Contains("png") == false)
                    return null;

                if (asp.Contains("jpg") && this._properties.ContainsKey("thumbnail"))
                {
                    tmp = (this._properties["thumbnail"] as string) + "&width=35";
                }
                else
                {
                    using (WebClient client2 = new WebClient())
                    {
                        client2.Encoding = Encoding.UTF8;
                        client2.Headers.Add("Authorization", "Bearer " + (this.CloudProvider as CloudProviderAmazon).GetAccessToken());
                        string r1 = client2.DownloadString(((CloudProviderAmazon)this.CloudProvider).MetadataUrl + "/nodes/" + this.Id + "?tempLink=true");
                        JavaScriptSerializer js1 = new JavaScriptSerializer();
                        js1.MaxJsonLength = int.MaxValue;
                        Dictionary<string, object> hj1 = js1.Deserialize<Dictionary<string, object>>(r1);
                        if (hj1.ContainsKey("latestVersions"))
                        {
                            ArrayList arrl = hj1["latestVersions"] as ArrayList;
                            foreach (object aks in arrl)
                            {
                                Dictionary<string, object> d22 = (Dictionary<string, object>)aks;
                                if (d22.ContainsKey("content_properties"))
                                {
                                    fInfo = d22["content_properties"] as Dictionary<string, object>;
                                    asp = fInfo["image"] as string;
                                    // If no version qualifies, tmp stays empty, the download below
                                    // fails, and null is returned.
                                    if (asp.Contains("jpg"))
                                    {
                                        tmp = d22["thumbnail"] as string;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                            tmp = (hj1["thumbnail"] as string) + "&width=35";
                    }
                }
            }
            catch
            {
                return null;
            }


            try
            {
                // This request sends no Authorization header and relies on the resolved address
                // alone. A failed download returns null and leaves the cache empty.
                WebClient wcLient2 = new WebClient();
                _thumbnail = wcLient2.DownloadData(tmp);
                return _thumbnail;
            }
            catch
            {

            }
            return null;
        }
        public override void OpenInWebBrowser()
        {

        }
        /// <summary>
        /// Returns the same string as GetShareLink, including its empty-string fallback.
        /// </summary>
        public override string GetDownloadUrl()
        {
            return GetShareLink();
        }

        /// <summary>
        /// Uses the stored thumbnail field when present, with no request. Otherwise it fetches
        /// metadata with tempLink=true and returns that reply's thumbnail. Any failure, including a
        /// reply without thumbnail, gives an empty string.
        /// </summary>
        public override string GetShareLink()
        {
            try
            {
                if (_properties.ContainsKey("thumbnail"))
                {
                    return _properties["thumbnail"] as string;
                }
                else
                {
                    using (WebClient client = new WebClient())
                    {
                        client.Encoding = Encoding.UTF8;
                        client.Headers.Add("Authorization", "Bearer " + (this.CloudProvider as CloudProviderAmazon).GetAccessToken());
                        string r = client.DownloadString(((CloudProviderAmazon)this.CloudProvider).MetadataUrl + "/nodes/" + this.Id + "?tempLink=true");
                        JavaScriptSerializer js = new JavaScriptSerializer();
                        js.MaxJsonLength = int.MaxValue;
                        Dictionary<string, object> hj = js.Deserialize<Dictionary<string, object>>(r);
                        return hj["thumbnail"] as string;
                    }
                }
            }
            catch
            {
                return "";
            }



        }

        /// <summary>
        /// Only MD5 is supported, and only from the stored map. Any other hash kind, or a node
        /// without content_properties or md5, gives null without a request.
        /// </summary>
        public override Hash GetHash(HashEnum a)
        {
            if (a == HashEnum.MD5 && _properties.ContainsKey("content_properties"))
            {
                Dictionary<string, object> fInfo = _properties["content_properties"] as Dictionary<string, object>;

                if (fInfo.ContainsKey("md5"))
                {
                    return new Hash(HashEnum.MD5, (fInfo["md5"] as string));
                }
                return null;
            }
            return null;
        }
    }
}
