/*
 * Wraps one drive item described by a parsed JSON dictionary and carries out file actions on it.
 * ProcessProperties copies the name, id, parent id, dates and size out of that dictionary. Each
 * action builds the item's address with GetApiPath and sends it through the provider's Gk, vt or a
 * WebClient. Actions that get an updated item back feed it through ProcessProperties again, so the
 * object follows the server's state. Rename, Delete, Move and Copy return false until a parent
 * folder is known, and Move and Delete also update the parent folders' cached Files lists.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using AirExplorer;
using System.IO;
using System.Net;
using CloudClient.Model;
using System.Globalization;
using CloudClientOneDriveForBusiness;
using OneDriveBusinessFolders;
using App.Downloads;
using rZ;

namespace OneDriveForBusiness.Items
{
    internal class OneDriveFile : ICloudFile
    {
        /// <summary>
        /// The raw item dictionary. GetProperties and GetDetails return this same instance,
        /// GetThumbnail adds a "thumbnails" key to it, and ProcessProperties replaces it whole.
        /// </summary>
        Dictionary<string, object> _properties;
        /// <summary>
        /// Cached thumbnail bytes. Once a download succeeds, every later GetThumbnail call returns
        /// this without a request; null means not fetched yet or no thumbnail found.
        /// </summary>
        byte[] _thumbnail;

        internal Dictionary<string, object> GetProperties()
        {
            return _properties;
        }

        /// <summary>
        /// The properties must contain name, id, createdDateTime, lastModifiedDateTime and size, or
        /// ProcessProperties throws on the missing key.
        /// </summary>
        public OneDriveFile(Dictionary<string, object> properties, ICloudFolder d)
        {
            _Parent = d;
            CloudProvider = d.CloudProvider;

            ProcessProperties(properties);
        }
        /// <summary>
        /// Starts without a parent. Reading FullPath builds one from Parent_Id, and after that
        /// Rename, Delete, Move and Copy stop returning false.
        /// </summary>
        public OneDriveFile(Dictionary<string, object> properties, CloudProviderOneDriveForBusiness d)
        {
            _Parent = null;
            CloudProvider = d;

            ProcessProperties(properties);
        }

        public override void CopyFrom(ICloudItem d)
        {
            // d must be a OneDriveFile, because the result of the cast is dereferenced. The
            // dictionary instance is then shared between both objects.
            base.CopyFrom(d); _properties = (d as OneDriveFile).GetProperties();
        }

        /// <summary>
        /// With a parentReference the item is addressed through its drive: driveId "d1" and Id "i9"
        /// give "drives/d1/items/i9". Otherwise it becomes "me/drive/items/i9".
        /// </summary>
        internal string GetApiPath()
        {
            if (_properties.ContainsKey("parentReference"))
            {
                if (_properties.ContainsKey("parentReference"))
                {
                    string Re = (_properties["parentReference"] as Dictionary<string, object>)["driveId"] as string;
                    return "drives/" + Re + "/items/" + Id;
                }
                return "me/drive/items/" + Id;
            }
            return "me/drive/items/" + Id;
        }

        public override string FullPath
        {
            get
            {
                // Lazily creates the parent folder from the stored parent id so the path can be
                // built. This also sets _Parent, which the actions check.
                if (_Parent == null && Parent_Id != null)
                {
                    _Parent = new OneDriveFolder(Parent_Id, CloudProvider as CloudProviderOneDriveForBusiness);
                }

                // Recurses through the parent chain: a parent path "/Docs" and name "a.txt" give
                // "/Docs/a.txt".
                if (_Parent != null)
                    return _Parent.FullPath + "/" + Name;
                else
                    return Name;
            }
        }

        public override Dictionary<string, object> GetDetails()
        {
            return _properties;
        }

        void ProcessProperties(Dictionary<string, object> a)
        {
            // Replacing the dictionary drops any cached "thumbnails" entry, but _thumbnail keeps
            // its bytes.
            _properties = a;
            Name = (string)a["name"];
            Id = (string)a["id"];

            // Parent_Id is only overwritten when a parentReference is present; otherwise it keeps
            // its earlier value.
            if (a.ContainsKey("parentReference"))
            {
                Dictionary<string, object> parentReference = (Dictionary<string, object>)a["parentReference"];
                Parent_Id = parentReference["id"] as string;
            }

            DateTime value;
            // RoundtripKind keeps a trailing Z as UTC. When parsing fails, value is left as
            // DateTime.MinValue. Dates come from the top level of the properties.
            DateTime.TryParse((string)a["createdDateTime"], null, DateTimeStyles.RoundtripKind, out value);
            CreatedTime = value;
            DateTime.TryParse((string)a["lastModifiedDateTime"], null, DateTimeStyles.RoundtripKind, out value);
            UpdatedTime = value;

            // Going through ToString lets the size parse whether the deserializer stored it as
            // int, long or string. A non-numeric value throws.
            Size = long.Parse(a["size"].ToString());
        }

        public override CloudResult Rename(string name)
        {
            if (_Parent == null)
                return false;

            try
            {
                // For the name report.docx the body becomes { "name" : "report.docx"}.
                name = "\"" + name + "\"";
                string data = "{ \"name\" : " + name + "}";
                string str = GetApiPath();
                Dictionary<string, object> parsedData = (CloudProvider as CloudProviderOneDriveForBusiness).Gk(str, data, "PATCH");
                // Reloads from the server's reply so Name, dates and parent reflect what was
                // actually stored.
                ProcessProperties(parsedData);

                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override bool Touch(DateTime create, DateTime modified)
        {
            try
            {
                // The Z in the format is literal, so both times are written as given, with no
                // conversion to UTC.
                string data = "{\"createdDateTime\" : \"" + create.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture) + "\", \"lastModifiedDateTime\": \"" + modified.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture) + "\"}";
                Dictionary<string, object> parsedData = (CloudProvider as CloudProviderOneDriveForBusiness).Gk(GetApiPath(), data, "PATCH");
                ProcessProperties(parsedData);
            }
            catch (WebException webEx)
            {
                // The error response body is read to its end and its stream closed, and then the
                // call reports failure with false.
                if (webEx.Response != null)
                {
                    using (Stream stream = webEx.Response.GetResponseStream())
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        reader.ReadToEnd();
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends a DELETE with an empty body; a thrown error becomes a CloudResultError carrying
        /// its message.
        /// </summary>
        public override CloudResult Delete()
        {
            if (_Parent == null)
                return false;

            try
            {
                (CloudProvider as CloudProviderOneDriveForBusiness).Gk(GetApiPath(), "", "DELETE");
                // Removes the file from the parent's cached list so the listing matches without a
                // refresh.
                if (_Parent != null && _Parent.Files != null)
                    _Parent.Files.Remove(this);

                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override CloudResult Move(ICloudFolder d)
        {
            if (_Parent == null)
                return false;

            // Moving into the current parent is refused; the comparison is by reference.
            if (d == Parent)
                return false;

            try
            {
                string data = "{ \"parentReference\": { \"id\": \"" + d.Id + "\" } }";
                Dictionary<string, object> parsedData = (CloudProvider as CloudProviderOneDriveForBusiness).Gk(GetApiPath(), data, "PATCH");

                // update file
                ProcessProperties(parsedData);

                // update lists
                if (_Parent != null && _Parent.Files != null)
                    _Parent.Files.Remove(this);

                // The file leaves the old list before _Parent changes and joins the new list
                // after, so it is in only one cached list.
                _Parent = d;

                if (d.Files != null)
                    d.Files.Add(this);

                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        /// <summary>
        /// The copy is requested with a POST to mr plus the item path plus "/copy". The reply is
        /// not parsed, so this object stays the source file.
        /// </summary>
        public override CloudResult Copy(ICloudFolder d)
        {
            if (_Parent == null)
                return false;

            if (d == Parent)
                return false;

            try
            {
                string data = "{ \"parentReference\": { \"id\": \"" + d.Id + "\" } }";

                using (WebClient wc = new WebClient())
                {
                    wc.Encoding = System.Text.Encoding.UTF8;
                    wc.Headers.Add("Authorization", "Bearer " + (CloudProvider as CloudProviderOneDriveForBusiness).AccessToken());
                    wc.Headers.Add(HttpRequestHeader.ContentType, "application/json; charset=UTF-8");
                    string url = (CloudProvider as CloudProviderOneDriveForBusiness).mr + GetApiPath() + "/copy";
                    wc.UploadString(url, "POST", data);
                }

                // The new copy exists only on the server, so the destination folder is refreshed
                // to list it.
                d.Refresh();

                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override IDownloader CreateDownloader(ref string localPath)
        {
            // localPath is not used. Null stands where GetVersionDownloader passes a version id.
            return new OneDriveDownloader(this, null);
        }

        Dictionary<string, object> GetThumbnailsData()
        {
            return (CloudProvider as CloudProviderOneDriveForBusiness).vt(GetApiPath() + "/thumbnails", "");
        }

        /// <summary>
        /// Steps in order: return the cached bytes, fetch and store the thumbnail sets if none are
        /// stored, take the first set, prefer small over medium over large, then download and
        /// cache.
        /// </summary>
        public override byte[] GetThumbnail()
        {
            if (_thumbnail != null)
                return _thumbnail;

            // thumbnail missing?
            if (!_properties.ContainsKey("thumbnails"))
            {
                // get from the cloud
                Dictionary<string, object> data = GetThumbnailsData();
                _properties.Add("thumbnails", data["value"]);
            }

            if (_properties.ContainsKey("thumbnails"))
            {
                try
                {
                    // A stored value that is not an ArrayList throws here, and the empty catch
                    // turns that into null.
                    ArrayList items = (ArrayList)_properties["thumbnails"];

                    string tUrl = "";
                    if (items.Count > 0)
                    {
                        Dictionary<string, object> it = (Dictionary<string, object>)items[0];

                        if (it.ContainsKey("small"))
                            tUrl = (string)(it["small"] as Dictionary<string, object>)["url"];
                        else if (it.ContainsKey("medium"))
                            tUrl = (string)(it["medium"] as Dictionary<string, object>)["url"];
                        else if (it.ContainsKey("large"))
                            tUrl = (string)(it["large"] as Dictionary<string, object>)["url"];

                        if (tUrl.Length > 0)
                        {
                            using (WebClient web = new WebClient())
                            {
                                web.Headers.Add("Authorization", "Bearer " + (CloudProvider as CloudProviderOneDriveForBusiness).AccessToken());
                                _thumbnail = web.DownloadData(tUrl);
                                return _thumbnail;
                            }
                        }
                        else
                            return null;
                    }
                    else
                    {
                        // No preview
                        return null;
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
            // A missing webUrl key throws before the try; only failures of Process.Start are
            // ignored.
            string web = _properties["webUrl"] as string;
            try
            {
                System.Diagnostics.Process.Start(web);
            }
            catch
            {
            }

        }

        public override string GetDownloadUrl()
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create((CloudProvider as CloudProviderOneDriveForBusiness).mr + GetApiPath() + "/content");
            req.Headers.Add("Authorization", "Bearer " + (CloudProvider as CloudProviderOneDriveForBusiness).AccessToken());
            // Redirects are not followed, so the response is the redirect itself and its Location
            // header is the direct content link. If that header is missing, null is returned.
            req.AllowAutoRedirect = false;
            HttpWebResponse res = (HttpWebResponse)req.GetResponse();
            string link = res.Headers["Location"];
            res.Close();
            return link;
        }

        public override string GetShareLink()
        {
            try
            {
                // Requests a view-only link; any failure, including a missing "link" or "webUrl",
                // gives an empty string.
                string data = "{ \"type\":\"view\" }";
                Dictionary<string, object> shareData = (CloudProvider as CloudProviderOneDriveForBusiness).Gk(GetApiPath() + "/createLink", data, "POST");
                Dictionary<string, object> link = shareData["link"] as Dictionary<string, object>;

                return link["webUrl"] as string;
            }
            catch
            {
                return "";
            }
        }

        public override CloudResult GetVersions()
        {
            List<FileVersion> versions = new List<FileVersion>();

            try
            {
                Dictionary<string, object> data = (CloudProvider as CloudProviderOneDriveForBusiness).vt(GetApiPath() + "/versions", "");
                if (data.ContainsKey("value"))
                {
                    // Each entry becomes a FileVersionItem; entries whose conversion throws are
                    // skipped, so one bad entry does not fail the list.
                    foreach (Dictionary<string, object> item in CloudProviderOneDriveForBusiness.cx(data["value"]))
                    {
                        try
                        {
                            FileVersionItem v = new FileVersionItem(item, this);
                            versions.Add(v);
                        }
                        catch
                        {
                        }
                    }
                }

                // Without a "value" key the result is still OK, with an empty list; only a failing
                // vt call gives an error.
                CloudResultOk result = new CloudResultOk();
                result.ResultObject = versions;
                return result;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override IDownloader GetVersionDownloader(FileVersion version)
        {
            return new OneDriveDownloader(this, version.Id);
        }

        public override List<PropertiesPage> GetPropertiesPages()
        {
            List<PropertiesPage> l = new List<PropertiesPage>();
            // Returns a single page, holding the version list.
            VersionsPropertiesPage ppp = new VersionsPropertiesPage(CloudClient.Export.Utils.GetGlobalizationString("properties_page_comment_versions"), this);
            l.Add(ppp);
            return l;
        }

        public override CloudResult RestoreVersion(FileVersion version)
        {
            try
            {
                (CloudProvider as CloudProviderOneDriveForBusiness).Gk(GetApiPath() + "/versions/" + version.Id + "/restoreVersion", "", "POST");
                return new CloudResultOk();
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }
    }
}
