/*
 * Represents one remote file that is built from a parsed property dictionary and kept in sync by
 * re-reading the dictionaries that the provider's API calls return. ApplyProperties fills the
 * name, ids, timestamps, size, URLs, hash and resource path. Every remote operation addresses the
 * file through GetResourcePath and goes through the CloudProviderOneDrive instance taken from the
 * parent or passed in. Rename, Delete, Move and Copy return false while no parent folder object is
 * attached. Move and Delete also update the parent's cached Files lists.
 */
using CloudClient.Export;
using CloudClient.Model;
using CloudClientOneDrive;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace OneDriveItems
{
    internal class OneDriveFile : ICloudFile
    {
        /// <summary>
        /// Cached thumbnail bytes, set only after a successful download in GetThumbnail and then
        /// returned without further requests.
        /// </summary>
        byte[] thumbnail;
        string webUrl;
        string thumbnailUrl;
        /// <summary>
        /// Set by ApplyProperties and CopyFrom; when it is still null, GetResourcePath builds the
        /// fallback path from Id.
        /// </summary>
        string resourcePath;
        /// <summary>
        /// Stored lower-cased by ApplyProperties; GetHash exposes it only as a SHA1 hash.
        /// </summary>
        string hashValue;

        public string WebUrl()
        {
            return this.webUrl;
        }
        private void SetWebUrl(string value)
        {
            this.webUrl = value;
        }
        public string ThumbnailUrl()
        {
            return this.thumbnailUrl;
        }
        private void SetThumbnailUrl(string value)
        {
            this.thumbnailUrl = value;
        }
        public string HashValue()
        {
            return this.hashValue;
        }
        private void SetHashValue(string value)
        {
            this.hashValue = value;
        }
        /// <summary>
        /// parent must be non-null because its CloudProvider is read before any properties are
        /// applied.
        /// </summary>
        public OneDriveFile(Dictionary<string, object> properties, ICloudFolder parent)
        {
            this._Parent = parent;
            this.CloudProvider = parent.CloudProvider;
            this.ApplyProperties(properties);
        }
        /// <summary>
        /// Leaves _Parent null, so the parent-guarded operations fail until FullPath creates a
        /// folder from Parent_Id.
        /// </summary>
        public OneDriveFile(Dictionary<string, object> properties, CloudProviderOneDrive provider)
        {
            this._Parent = null;
            this.CloudProvider = provider;
            this.ApplyProperties(properties);
        }
        /// <summary>
        /// item is expected to be a OneDriveFile; the four provider-specific fields are copied
        /// after the base members.
        /// </summary>
        public override void CopyFrom(ICloudItem item)
        {
            base.CopyFrom(item);
            this.resourcePath = ((item as OneDriveFile).GetResourcePath());
            this.SetWebUrl(((item as OneDriveFile).WebUrl()));
            this.SetThumbnailUrl(((item as OneDriveFile).ThumbnailUrl()));
            this.SetHashValue(((item as OneDriveFile).HashValue()));
        }
        internal string GetResourcePath()
        {
            // The fallback has the same form as the last branch of BuildResourcePath, so both
            // paths agree for an item without parent data.
            return this.resourcePath ?? zl.StringTable.J8m(1086) + base.Id;
        }
        private string BuildResourcePath(Dictionary<string, object> properties)
        {
            // The nested form is used only when both table keys 1116 and 1132 are present. For
            // example, nested value "A" and Id "7" give entry 1184 + "A" + entry 1204 + "7"; every
            // other case gives entry 1086 + Id.
            if (properties.ContainsKey(zl.StringTable.J8m(1116)))
            {
                if (properties.ContainsKey(zl.StringTable.J8m(1132)))
                {
                    string text = (properties[zl.StringTable.J8m(1132)] as Dictionary<string, object>)[zl.StringTable.J8m(1166)] as string;
                    return zl.StringTable.J8m(1184) + text + zl.StringTable.J8m(1204) + base.Id;
                }
                return zl.StringTable.J8m(1086) + base.Id;
            }
            return zl.StringTable.J8m(1086) + base.Id;
        }

        public override string FullPath
        {
            get
            {
                // When only Parent_Id is known, a folder object is created and kept in _Parent,
                // which also lets Rename, Delete, Move and Copy pass their parent check
                // afterwards.
                if (this._Parent == null && base.Parent_Id != null)
                {
                    this._Parent = new Folders.OneDriveFolder(base.Parent_Id, (CloudProviderOneDrive)base.CloudProvider);
                }
                if (this._Parent != null)
                {
                    // Recurses through the parent chain, joining each name with separator entry
                    // 496.
                    return this._Parent.FullPath + zl.StringTable.J8m(496) + base.Name;
                }
                return base.Name;
            }
        }

        public override Dictionary<string, object> GetDetails()
        {
            // Sends an empty body to the resource path followed by separator 496.
            return ((CloudProviderOneDrive)base.CloudProvider).GetPropertiesApiQuery(this.GetResourcePath() + zl.StringTable.J8m(496), "");
        }

        /// <summary>
        /// Used by both constructors and after each modifying request, so the object reflects what
        /// the server last returned.
        /// </summary>
        private void ApplyProperties(Dictionary<string, object> properties)
        {
            // When the table check H8V(8) is false, the method returns without changing any
            // member.
            if (!zl.StringTable.H8V(8))
            {
                return;
            }
            // Name and Id are read without key checks, so a missing key or a non-string value
            // throws out of the constructor or the calling operation.
            base.Name = (string)properties[zl.StringTable.J8m(1222)];
            base.Id = (string)properties[zl.StringTable.J8m(1234)];
            if (properties.ContainsKey(zl.StringTable.J8m(1132)))
            {
                Dictionary<string, object> dictionary = (Dictionary<string, object>)properties[zl.StringTable.J8m(1132)];
                // Parent_Id is read from the nested dictionary with the same key used for Id; the
                // as cast gives null for a non-string value.
                base.Parent_Id = (dictionary[zl.StringTable.J8m(1234)] as string);
            }
            Dictionary<string, object> dictionary2 = properties;
            // Timestamps come from the nested dictionary under key 1242 when present, otherwise
            // from the top level.
            if (properties.ContainsKey(zl.StringTable.J8m(1242)))
            {
                dictionary2 = (Dictionary<string, object>)properties[zl.StringTable.J8m(1242)];
            }
            DateTime createdTime;
            // The TryParse result is ignored, so unparsable text stores DateTime.MinValue;
            // RoundtripKind keeps the offset kind written in the text. The same local is reused
            // for the updated time.
            DateTime.TryParse((string)dictionary2[zl.StringTable.J8m(1274)], null, System.Globalization.DateTimeStyles.RoundtripKind, out createdTime);
            base.CreatedTime = createdTime;
            DateTime.TryParse((string)dictionary2[zl.StringTable.J8m(1308)], null, System.Globalization.DateTimeStyles.RoundtripKind, out createdTime);
            base.UpdatedTime = createdTime;
            // Going through ToString lets the size arrive as any numeric or string value; a
            // missing key or non-numeric text throws.
            base.Size = long.Parse(properties[zl.StringTable.J8m(1352)].ToString());
            if (properties.ContainsKey(zl.StringTable.J8m(1364)))
            {
                // Without this key the previous web URL is kept, which matters when a response is
                // reapplied after Rename or Move.
                this.SetWebUrl((properties[zl.StringTable.J8m(1364)] as string));
            }
            // Always overwritten, to null when the response has no thumbnail data, so GetThumbnail
            // will then fetch the thumbnail list itself.
            this.SetThumbnailUrl(this.ExtractThumbnailUrl(properties));
            this.resourcePath = this.BuildResourcePath(properties);
            // The hash is read from nested keys 1380, 1392 and 1408; when a level is missing, the
            // earlier value is left in place.
            if (properties.ContainsKey(zl.StringTable.J8m(1380)))
            {
                Dictionary<string, object> dictionary3 = properties[zl.StringTable.J8m(1380)] as Dictionary<string, object>;
                if (dictionary3.ContainsKey(zl.StringTable.J8m(1392)))
                {
                    dictionary3 = (dictionary3[zl.StringTable.J8m(1392)] as Dictionary<string, object>);
                    if (dictionary3.ContainsKey(zl.StringTable.J8m(1408)))
                    {
                        this.SetHashValue(((dictionary3[zl.StringTable.J8m(1408)] as string) != null) ? (dictionary3[zl.StringTable.J8m(1408)] as string).ToLower() : null);
                    }
                }
            }
        }
        public override CloudResult Rename(string newName)
        {
            // The bool is returned as a CloudResult through CloudResult's implicit conversion; the
            // same applies to the other false and true returns.
            if (this._Parent == null)
            {
                return false;
            }
            try
            {
                // The new name is wrapped in entry 1428 on both sides and then placed between
                // entries 1434 and 1456 to form the request body.
                newName = zl.StringTable.J8m(1428) + newName + zl.StringTable.J8m(1428);
                string body = zl.StringTable.J8m(1434) + newName + zl.StringTable.J8m(1456);
                string text = this.GetResourcePath();
                // Sent with method entry 1462, the same method Touch and Move use; the returned
                // properties replace the local ones.
                Dictionary<string, object> response = ((CloudProviderOneDrive)base.CloudProvider).GetPropertiesStringApiQuery(text, body, zl.StringTable.J8m(1462));
                this.ApplyProperties(response);
                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }
        /// <summary>
        /// Does not need a parent. Any failure gives false, and a WebException's response body is
        /// read and discarded.
        /// </summary>
        public override bool Touch(DateTime createdDateTime, DateTime modDateTime)
        {
            try
            {
                // Both times use format entry 404 and are joined by entries 1476, 410 and 1562.
                string body = zl.StringTable.J8m(1476) + createdDateTime.ToString(zl.StringTable.J8m(404)) + zl.StringTable.J8m(410) + modDateTime.ToString(zl.StringTable.J8m(404)) + zl.StringTable.J8m(1562);
                Dictionary<string, object> response = ((CloudProviderOneDrive)base.CloudProvider).GetPropertiesStringApiQuery(this.GetResourcePath(), body, zl.StringTable.J8m(1462));
                this.ApplyProperties(response);
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    Stream stream = ex.Response.GetResponseStream();
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        streamReader.ReadToEnd();
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
            return true;
        }
        public override CloudResult Delete()
        {
            if (this._Parent == null)
            {
                return false;
            }
            try
            {
                ((CloudProviderOneDrive)base.CloudProvider).GetPropertiesStringApiQuery(this.GetResourcePath(), "", zl.StringTable.J8m(1026));
                if (this._Parent != null && this._Parent.Files != null)
                {
                    // Removing the object from the parent's loaded list keeps the cached listing
                    // correct without a refresh.
                    this._Parent.Files.Remove(this);
                }
                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }
        public override CloudResult Move(ICloudFolder folder)
        {
            if (this._Parent == null)
            {
                return false;
            }
            // Compared by reference against the current Parent, so a different object for the same
            // folder is not rejected.
            if (folder == base.Parent)
            {
                return false;
            }
            try
            {
                // The body carries only the target folder Id, framed by entries 1572 and 1562.
                string body = zl.StringTable.J8m(1572) + folder.Id + zl.StringTable.J8m(1562);
                Dictionary<string, object> response = ((CloudProviderOneDrive)base.CloudProvider).GetPropertiesStringApiQuery(this.GetResourcePath(), body, zl.StringTable.J8m(1462));
                this.ApplyProperties(response);
                // The local lists change only after the request succeeds; if it throws, the object
                // stays in its old folder.
                if (this._Parent != null && this._Parent.Files != null)
                {
                    this._Parent.Files.Remove(this);
                }
                this._Parent = folder;
                if (folder.Files != null)
                {
                    folder.Files.Add(this);
                }
                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }
        /// <summary>
        /// Copies asynchronously on the server: it posts the request, takes a polling URL from
        /// response header 1712, and blocks until the poll response contains entry 1732.
        /// </summary>
        public override CloudResult Copy(ICloudFolder folder)
        {
            if (this._Parent == null)
            {
                return false;
            }
            if (folder == base.Parent)
            {
                return false;
            }
            try
            {
                string text = zl.StringTable.J8m(1572) + folder.Id + zl.StringTable.J8m(1562);
                using (WebClient webClient = new WebClient())
                {
                    webClient.Encoding = Encoding.UTF8;
                    // Header 748 carries entry 1008 followed by the provider token; GetThumbnail
                    // and GetDownloadUrl build the same header.
                    webClient.Headers.Add(zl.StringTable.J8m(748), zl.StringTable.J8m(1008) + ((CloudProviderOneDrive)base.CloudProvider).GetToken());
                    webClient.Headers.Add(HttpRequestHeader.ContentType, zl.StringTable.J8m(1634));
                    // The target URL is RootUri + resource path + separator 496 + provider prefix
                    // + entry 1700, sent with method entry 552.
                    webClient.UploadString(((CloudProviderOneDrive)base.CloudProvider).RootUri + this.GetResourcePath() + zl.StringTable.J8m(496) + ((CloudProviderOneDrive)base.CloudProvider).GetPrefix() + zl.StringTable.J8m(1700), zl.StringTable.J8m(552), text);
                    string text2 = webClient.ResponseHeaders[zl.StringTable.J8m(1712)];
                    try
                    {
                        // 1200 polls at 2000 ms each give a ceiling of 2,400,000 ms, which is 40
                        // minutes, on the calling thread.
                        int num = 1200;
                        using (WebClient webClient2 = new WebClient())
                        {
                            string text3;
                            do
                            {
                                Thread.Sleep(2000);
                                text3 = webClient2.DownloadString(text2);
                                num--;
                            }
                            while (!text3.Contains(zl.StringTable.J8m(1732)) && num > 0);
                            if (!text3.Contains(zl.StringTable.J8m(1732)))
                            {
                                // Turned into a CloudResultError by the outer catch.
                                throw new TimeoutException();
                            }
                            Thread.Sleep(1500);
                        }
                    }
                    catch
                    {
                        // Rethrows unchanged, so errors reach the outer catch.
                        throw;
                    }
                }
                // The new copy is not added to folder.Files here; Refresh reloads the folder after
                // a further 1.5 s wait.
                folder.Refresh();
                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }
        public override IDownloader CreateDownloader(ref string localPath)
        {
            // localPath is ignored; null goes where GetVersionDownloader passes a version Id.
            return new Downloads.FileDownloader(this, null);
        }
        private Dictionary<string, object> GetThumbnailsInfo()
        {
            // Sends an empty body to the resource path followed by entry 1772.
            return ((CloudProviderOneDrive)base.CloudProvider).GetPropertiesApiQuery(this.GetResourcePath() + zl.StringTable.J8m(1772), "");
        }
        private string ExtractThumbnailUrl(Dictionary<string, object> properties)
        {
            // Takes the first element of the list under key 1798 and checks keys 1822, 1848 and
            // 1862 in that order, returning the nested value under 1838 of the first one found. A
            // missing key, an empty list, none of the three keys, or any failed cast gives null.
            if (properties.ContainsKey(zl.StringTable.J8m(1798)))
            {
                try
                {
                    ArrayList arrayList = CloudProviderOneDrive.AsArrayList(properties[zl.StringTable.J8m(1798)]);
                    string result = "";
                    if (arrayList.Count > 0)
                    {
                        Dictionary<string, object> dictionary = (Dictionary<string, object>)arrayList[0];
                        if (dictionary.ContainsKey(zl.StringTable.J8m(1822)))
                        {
                            result = (string)(dictionary[zl.StringTable.J8m(1822)] as Dictionary<string, object>)[zl.StringTable.J8m(1838)];
                        }
                        else if (dictionary.ContainsKey(zl.StringTable.J8m(1848)))
                        {
                            result = (string)(dictionary[zl.StringTable.J8m(1848)] as Dictionary<string, object>)[zl.StringTable.J8m(1838)];
                        }
                        else if (dictionary.ContainsKey(zl.StringTable.J8m(1862)))
                        {
                            result = (string)(dictionary[zl.StringTable.J8m(1862)] as Dictionary<string, object>)[zl.StringTable.J8m(1838)];
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                    return result;
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        public override byte[] GetThumbnail()
        {
            if (this.thumbnail != null)
            {
                return this.thumbnail;
            }
            try
            {
                // The list under key 1876 is wrapped under key 1798, so ExtractThumbnailUrl can
                // parse it the same way as inline properties.
                if (string.IsNullOrEmpty(this.ThumbnailUrl()))
                {
                    Dictionary<string, object> dictionary = this.GetThumbnailsInfo();
                    Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
                    dictionary2.Add(zl.StringTable.J8m(1798), dictionary[zl.StringTable.J8m(1876)]);
                    this.SetThumbnailUrl(this.ExtractThumbnailUrl(dictionary2));
                }
                if (!string.IsNullOrEmpty(this.ThumbnailUrl()))
                {
                    using (WebClient webClient = new WebClient())
                    {
                        webClient.Headers.Add(zl.StringTable.J8m(748), zl.StringTable.J8m(1008) + ((CloudProviderOneDrive)base.CloudProvider).GetToken());
                        // Cached only on success; after a failure the thumbnail is not cached and
                        // the next call tries again.
                        this.thumbnail = webClient.DownloadData(this.ThumbnailUrl());
                        return this.thumbnail;
                    }
                }
            }
            catch
            {
            }
            return null;
        }
        public override void OpenInWebBrowser()
        {
            try
            {
                // Any exception, including one from a null web URL, is ignored.
                Process.Start(this.WebUrl());
            }
            catch
            {
                return;
            }
        }
        public override string GetDownloadUrl()
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(((CloudProviderOneDrive)base.CloudProvider).RootUri + this.GetResourcePath() + zl.StringTable.J8m(1066));
            httpWebRequest.Headers.Add(zl.StringTable.J8m(748), zl.StringTable.J8m(1008) + ((CloudProviderOneDrive)base.CloudProvider).GetToken());
            // With redirects off, the response itself is read and its header 1712 is returned;
            // exceptions here reach the caller.
            httpWebRequest.AllowAutoRedirect = false;
            HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            string text = httpWebResponse.Headers[zl.StringTable.J8m(1712)];
            httpWebResponse.Close();
            return text;
        }
        public override string GetShareLink()
        {
            try
            {
                string body = zl.StringTable.J8m(1890);
                // Posts body 1890 to the resource path + separator + prefix + entry 1926, then
                // reads the nested value under 1950 and 1364, the key also used for the web URL.
                // Any failure returns an empty string.
                return (((CloudProviderOneDrive)base.CloudProvider).GetPropertiesStringApiQuery(this.GetResourcePath() + zl.StringTable.J8m(496) + ((CloudProviderOneDrive)base.CloudProvider).GetPrefix() + zl.StringTable.J8m(1926), body, zl.StringTable.J8m(552))[zl.StringTable.J8m(1950)] as Dictionary<string, object>)[zl.StringTable.J8m(1364)] as string;
            }
            catch
            {
                return "";
            }
        }

        public override Hash GetHash(HashEnum hashType)
        {
            // Other hash types, or a missing hash, give null.
            if (hashType == HashEnum.SHA1 && !string.IsNullOrEmpty(this.HashValue()))
            {
                return new Hash(HashEnum.SHA1, this.HashValue());
            }
            return null;
        }
        public override CloudResult GetVersions()
        {
            List<FileVersion> list = new List<FileVersion>();
            try
            {
                // Versions are listed under key 1876, the same key used by the thumbnail list
                // query.
                Dictionary<string, object> dictionary = ((CloudProviderOneDrive)base.CloudProvider).GetPropertiesApiQuery(this.GetResourcePath() + zl.StringTable.J8m(1962), "");
                if (dictionary.ContainsKey(zl.StringTable.J8m(1876)))
                {
                    foreach (Dictionary<string, object> versionProperties in CloudProviderOneDrive.AsArrayList(dictionary[zl.StringTable.J8m(1876)]))
                    {
                        try
                        {
                            // An entry that fails to build a version is skipped, so one bad entry
                            // does not fail the whole listing.
                            FileVersion item = new OneDriveFileVersion(versionProperties, this);
                            list.Add(item);
                        }
                        catch
                        {
                        }
                    }
                }
                // A response without the list key still succeeds, with an empty list.
                return new CloudResultOk
                {
                    ResultObject = list
                };
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }
        public override IDownloader GetVersionDownloader(FileVersion version)
        {
            return new Downloads.FileDownloader(this, version.Id);
        }
        public override List<CloudClient.Model.PropertiesPage> GetPropertiesPages()
        {
            List<CloudClient.Model.PropertiesPage> list = new List<CloudClient.Model.PropertiesPage>();
            // Holds a single versions page titled by globalized string 1984.
            CloudClient.Model.PropertiesPage item = new CloudClient.Model.VersionsPropertiesPage(Utils.GetGlobalizationString(zl.StringTable.J8m(1984)), this, false);
            list.Add(item);
            return list;
        }
        public override CloudResult RestoreVersion(FileVersion version)
        {
            try
            {
                ((CloudProviderOneDrive)base.CloudProvider).GetPropertiesStringApiQuery(this.GetResourcePath() + zl.StringTable.J8m(1042) + version.Id + zl.StringTable.J8m(2018), "", zl.StringTable.J8m(552));
                return new CloudResultOk();
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }
    }
}
