/*
 * Represents one remote folder as an ICloudFolder. It fills its name, id, parent id, times and
 * size from a JSON dictionary, either passed in by a caller or fetched by LoadFromServer with the
 * provider's access token. Refresh reloads the folder and then parses its child listing through
 * ParseChildren and AddItem, which sort entries into subfolder and file lists. Ids starting with a
 * string-table prefix are filled instead by RefreshVirtualFolder, from a separate listing filtered
 * by label. Rename, Move, Delete and Copy return false when no parent object is held, and on
 * success they patch the cached parent and child lists in memory. Every request builds its URL
 * from string-table entries, the id and a token from the provider.
 */
using CloudClient;
using CloudClient.GoogleDrive;
using CloudClient.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace CloudGoogleDrive
{
    /// <summary>
    /// The parent object is resolved lazily: constructors may leave _Parent null, and FullPath or
    /// Move can fill it later.
    /// </summary>
    internal class GoogleDriveFolder : ICloudFolder
    {
        /// <summary>
        /// The last JSON dictionary passed to LoadProperties. OpenInWebBrowser and GetShareLink
        /// read link entries from it, so it stays null until a load has run, for example after the
        /// first constructor.
        /// </summary>
        private Dictionary<string, object> _properties;

        /// <summary>
        /// Set only by the first constructor. When present, LoadProperties appends it to a root
        /// folder's name, and RefreshVirtualFolder uses it both as the filter and as the base of
        /// the name.
        /// </summary>
        private string _label;

        /// <summary>
        /// Makes no server call: only the id and label are stored, so Name and _properties stay
        /// unset until Refresh runs.
        /// </summary>
        public GoogleDriveFolder(string d, string o, CloudProviderGoogleDrive @as)
        {
            this._Parent = null;
            this.CloudProvider = @as;
            this.Id = d;
            this._label = o;
        }

        /// <summary>
        /// Fetches the properties at once, so construction throws the wrapped exception from
        /// LoadFromServer if the request or the parsing fails.
        /// </summary>
        public GoogleDriveFolder(string d, CloudProviderGoogleDrive o)
        {
            this._Parent = null;
            this.CloudProvider = o;
            this.Id = d;
            this.LoadFromServer();
        }

        /// <summary>
        /// Builds a child from a listing entry. The provider comes from the given parent, which is
        /// kept as _Parent so that Rename, Move, Delete and Copy can run.
        /// </summary>
        public GoogleDriveFolder(Dictionary<string, object> properties, ICloudFolder d)
        {
            this._Parent = d;
            this.CloudProvider = d.CloudProvider;
            this.LoadProperties(properties);
        }

        /// <summary>
        /// Holds no parent object until FullPath resolves one, so the parent-dependent operations
        /// return false until then.
        /// </summary>
        public GoogleDriveFolder(Dictionary<string, object> properties, CloudProviderGoogleDrive d)
        {
            this._Parent = null;
            this.CloudProvider = d;
            this.LoadProperties(properties);
        }

        /// <summary>
        /// Builds the path recursively. With a known parent id, it loads the parent from the server
        /// (one request per uncached ancestor) and prefixes the parent's FullPath. With no parent
        /// id, it asks the provider for a containing folder and uses only that folder's Name, so
        /// one level at most. Example: Docs under Root gives Root's FullPath, then the string-table
        /// entry, then Docs.
        /// </summary>
        public override string FullPath
        {
            get
            {
                // The constructed parent is cached in _Parent, so later reads skip the request.
                if (this._Parent == null && this.Parent_Id != null)
                {
                    this._Parent = new GoogleDriveFolder(this.Parent_Id, (CloudProviderGoogleDrive)this.CloudProvider);
                }
                if (this._Parent != null)
                {
                    return this._Parent.FullPath + StringTable.Instance.Get(58) + this.Name;
                }
                // Whatever the provider finds is cached in both Parent_Id and _Parent, so the next
                // read takes the recursive branch above.
                if (this.Parent_Id == null || this.Parent_Id.Length == 0)
                {
                    CloudProviderGoogleDrive cloudProviderGoogleDrive = (CloudProviderGoogleDrive)this.CloudProvider;
                    string id = this.Id;
                    ICloudFolder cloudFolder = cloudProviderGoogleDrive.FindParentFolder(id);
                    if (cloudFolder != null)
                    {
                        this.Parent_Id = cloudFolder.Id;
                        this._Parent = cloudFolder;
                        return cloudFolder.Name + StringTable.Instance.Get(58) + this.Name;
                    }
                }
                // Falls back to the bare name when no containing folder is found.
                return this.Name;
            }
        }

        /// <summary>
        /// The name, id and both time entries must exist and hold strings, otherwise a
        /// KeyNotFoundException or InvalidCastException escapes. The parent list and the size are
        /// optional. Only the first element of the parent list supplies Parent_Id.
        /// </summary>
        private void LoadProperties(Dictionary<string, object> d)
        {
            this._properties = d;
            this.Name = (string)d[StringTable.Instance.Get(64)];
            this.Id = (string)d[StringTable.Instance.Get(78)];
            if (d.ContainsKey(StringTable.Instance.Get(802)))
            {
                ArrayList arrayList = (ArrayList)d[StringTable.Instance.Get(802)];
                if (arrayList.Count > 0)
                {
                    this.Parent_Id = (string)((Dictionary<string, object>)arrayList[0])[StringTable.Instance.Get(78)];
                }
            }
            DateTime createdTime;
            // A TryParse failure leaves the time at DateTime.MinValue instead of throwing.
            // RoundtripKind keeps the kind the string states, so a trailing Z gives a UTC value.
            DateTime.TryParse((string)d[StringTable.Instance.Get(820)], null, DateTimeStyles.RoundtripKind, out createdTime);
            this.CreatedTime = createdTime;
            DateTime updatedTime;
            DateTime.TryParse((string)d[StringTable.Instance.Get(846)], null, DateTimeStyles.RoundtripKind, out updatedTime);
            this.UpdatedTime = updatedTime;
            if (d.ContainsKey(StringTable.Instance.Get(874)))
            {
                // Goes through ToString so that both a numeric and a string JSON value parse as a
                // long.
                this.Size = long.Parse(d[StringTable.Instance.Get(874)].ToString());
            }
            // Root-level items (with no parent id) get a display name. With a label, the label
            // wrapped in two string-table entries is appended. Without one, the name of the
            // provider's folder with this id replaces the name.
            if (this.Parent_Id == null || this.Parent_Id.Length == 0)
            {
                if (this._label != null)
                {
                    this.Name = this.Name + StringTable.Instance.Get(1776) + this._label + StringTable.Instance.Get(1784);
                    return;
                }
                CloudProviderGoogleDrive cloudProviderGoogleDrive = (CloudProviderGoogleDrive)this.CloudProvider;
                string id = this.Id;
                ICloudFolder cloudFolder = cloudProviderGoogleDrive.FindFolderById(id);
                if (cloudFolder != null)
                {
                    this.Name = cloudFolder.Name;
                }
            }
        }

        /// <summary>
        /// Downloads this folder's metadata by id and loads it. Any failure, including missing-key
        /// or cast errors from LoadProperties, is rethrown as a new exception with a string-table
        /// message and the original as its inner exception.
        /// </summary>
        private void LoadFromServer()
        {
            WebClient webClient = new WebClient();
            string result = "";
            try
            {
                string id = this.Id;
                webClient.Encoding = Encoding.UTF8;
                result = webClient.DownloadString(StringTable.Instance.Get(994) + id + StringTable.Instance.Get(1082) + ((CloudProviderGoogleDrive)this.CloudProvider).GetAccessToken());
                JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
                Dictionary<string, object> dictionary = javaScriptSerializer.Deserialize<Dictionary<string, object>>(result);
                this.LoadProperties(dictionary);
            }
            catch (Exception innerException)
            {
                Exception ex = new Exception(StringTable.Instance.Get(1790), innerException);
                throw ex;
            }
        }

        /// <summary>
        /// Sorts one listing entry into the folder list or the file list by comparing its type
        /// entry with a string-table value. Null lists default to this folder's own SubDirectories
        /// and Files, which must then be non-null. Entries whose nested dictionary under one key
        /// has a true flag are skipped, for folders and files alike.
        /// </summary>
        private void AddItem(Dictionary<string, object> folderOrFile, List<ICloudFolder> folders = null, List<ICloudFile> files = null)
        {
            if (folders == null)
            {
                folders = this.SubDirectories;
            }
            if (files == null)
            {
                files = this.Files;
            }
            if ((string)folderOrFile[StringTable.Instance.Get(1830)] == StringTable.Instance.Get(1850))
            {
                Dictionary<string, object> folderOrFile2 = folderOrFile;
                // Any over the dictionary acts as a key lookup: it is true only when the entry
                // holds that key and the nested dictionary's flag entry is true.
                bool flag2 = folderOrFile2.Any((KeyValuePair<string, object> keyValue) => keyValue.Key == StringTable.Instance.Get(2678) && (bool)((Dictionary<string, object>)keyValue.Value)[StringTable.Instance.Get(2694)]);
                bool flag3 = !flag2;
                if (flag3)
                {
                    GoogleDriveFolder cloudFolder = new GoogleDriveFolder(folderOrFile, this);
                    folders.Add(cloudFolder);
                    return;
                }
            }
            else
            {
                Dictionary<string, object> folderOrFile3 = folderOrFile;
                bool flag5 = folderOrFile3.Any((KeyValuePair<string, object> keyValue) => keyValue.Key == StringTable.Instance.Get(2678) && (bool)((Dictionary<string, object>)keyValue.Value)[StringTable.Instance.Get(2694)]);
                bool flag6 = !flag5;
                if (flag6)
                {
                    GoogleDriveFile cloudFile = new GoogleDriveFile(folderOrFile, this);
                    files.Add(cloudFile);
                }
            }
        }

        /// <summary>
        /// Builds fresh lists before handing them to the base class, so an exception in AddItem
        /// leaves the previous lists in place. With the item array present, the lists go through
        /// the setter methods. Without it, two empty lists are assigned through the properties.
        /// </summary>
        private void ParseChildren(string d)
        {
            JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
            Dictionary<string, object> dictionary = javaScriptSerializer.Deserialize<Dictionary<string, object>>(d);
            List<ICloudFolder> list = new List<ICloudFolder>();
            List<ICloudFile> list2 = new List<ICloudFile>();
            string key = StringTable.Instance.Get(1598);
            if (dictionary.ContainsKey(key))
            {
                ArrayList arrayList = (ArrayList)dictionary[StringTable.Instance.Get(1598)];
                foreach (object obj in arrayList)
                {
                    Dictionary<string, object> folderOrFile = (Dictionary<string, object>)obj;
                    this.AddItem(folderOrFile, list, list2);
                }
                base.SetSubDirectories(list);
                base.SetFiles(list2);
            }
            else
            {
                base.SubDirectories = list;
                base.Files = list2;
            }
        }

        /// <summary>
        /// Fills a virtual folder from one listing request instead of a per-id child query. The
        /// lists are reset first, and each returned item is added only when the provider's
        /// virtual-folder name for it equals _label. Any failure returns false, leaving whatever
        /// was added before the error. Name becomes _label plus a string-table suffix even then.
        /// </summary>
        private bool RefreshVirtualFolder()
        {
            this.Name = this._label + StringTable.Instance.Get(1922);
            this.SubDirectories = new List<ICloudFolder>();
            this.Files = new List<ICloudFile>();
            Dictionary<string, object> folderOrFile = new Dictionary<string, object>();
            WebClient webClient = new WebClient();
            string text = "";
            try
            {
                webClient.Encoding = Encoding.UTF8;
                text = webClient.DownloadString(StringTable.Instance.Get(1938) + ((CloudProviderGoogleDrive)this.CloudProvider).GetAccessToken());
                JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
                folderOrFile = javaScriptSerializer.Deserialize<Dictionary<string, object>>(text);
                // A missing key throws at the indexer, and a non-array value gives null, which
                // makes the foreach throw. Both cases end in the catch as false.
                ArrayList arrayList = folderOrFile[StringTable.Instance.Get(1598)] as ArrayList;
                foreach (Dictionary<string, object> folderOrFile2 in arrayList)
                {
                    string text2 = CloudProviderGoogleDrive.GetVirtualFolderName(folderOrFile2);
                    bool flag = text2 != this._label;
                    if (!flag)
                    {
                        this.AddItem(folderOrFile2, null, null);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ids with the string-table prefix take the virtual path. Otherwise the folder's own
        /// metadata is reloaded first, so Name and Parent_Id are current. The children listing is
        /// then requested by this id and parsed. Any failure is logged with the folder name and
        /// returns false.
        /// </summary>
        public override bool Refresh()
        {
            if (base.Id.StartsWith(StringTable.Instance.Get(2118)))
            {
                return this.RefreshVirtualFolder();
            }
            string text = "";
            try
            {
                this.LoadFromServer();
                WebClient webClient = new WebClient
                {
                    Encoding = Encoding.UTF8
                };
                text = webClient.DownloadString(StringTable.Instance.Get(2138) + base.Id + StringTable.Instance.Get(2232) + ((CloudProviderGoogleDrive)this.CloudProvider).GetAccessToken());
                this.ParseChildren(text);
            }
            catch
            {
                Log.Instance.DoLog(Log.LogImportance.Error, StringTable.Instance.Get(2324) + base.Name);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false without a request when no parent object is held. The new name sits between
        /// two string-table fragments as the JSON body. The server's reply replaces the local
        /// properties, so Name reflects what the server stored rather than d itself.
        /// </summary>
        public override bool Rename(string d)
        {
            bool flag = this._Parent == null;
            bool result;
            if (flag)
            {
                result = false;
            }
            else
            {
                WebClient webClient = new WebClient();
                try
                {
                    webClient.Encoding = Encoding.UTF8;
                    string s = StringTable.Instance.Get(894) + d + StringTable.Instance.Get(920);
                    webClient.Headers.Add(HttpRequestHeader.ContentType, StringTable.Instance.Get(928));
                    string text = webClient.UploadString(StringTable.Instance.Get(994) + base.Id + StringTable.Instance.Get(1082) + ((CloudProviderGoogleDrive)((GoogleDriveFolder)this._Parent).CloudProvider).GetAccessToken(), StringTable.Instance.Get(1114), s);
                    JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
                    Dictionary<string, object> d2 = javaScriptSerializer.Deserialize<Dictionary<string, object>>(text);
                    this.LoadProperties(d2);
                    result = true;
                }
                catch
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns false without a request when no parent object is held, or when d is the same
        /// reference as Parent. A different object for the same folder passes this check.
        /// </summary>
        public override bool Move(ICloudFolder d)
        {
            bool flag = this._Parent == null;
            bool result;
            if (flag)
            {
                result = false;
            }
            else
            {
                bool flag2 = d == this.Parent;
                if (flag2)
                {
                    result = false;
                }
                else
                {
                    WebClient webClient = new WebClient();
                    try
                    {
                        string s = StringTable.Instance.Get(1338) + d.Id + StringTable.Instance.Get(1382);
                        webClient.Headers.Add(HttpRequestHeader.ContentType, StringTable.Instance.Get(1212));
                        string text = webClient.UploadString(StringTable.Instance.Get(994) + base.Id + StringTable.Instance.Get(1082) + ((CloudProviderGoogleDrive)this.CloudProvider).GetAccessToken(), StringTable.Instance.Get(1114), s);
                        JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
                        Dictionary<string, object> d2 = javaScriptSerializer.Deserialize<Dictionary<string, object>>(text);
                        // Properties are reloaded from the reply before the cache is patched. The
                        // folder leaves the old parent's cached list and joins d's, but only where
                        // those lists are already loaded. A null list is left for a later Refresh
                        // to fill.
                        this.LoadProperties(d2);
                        bool flag3 = this._Parent != null && this._Parent.SubDirectories != null;
                        if (flag3)
                        {
                            this._Parent.SubDirectories.Remove(this);
                        }
                        this._Parent = d;
                        bool flag4 = d.SubDirectories != null;
                        if (flag4)
                        {
                            d.SubDirectories.Add(this);
                        }
                        result = true;
                    }
                    catch
                    {
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// An existing subfolder with the same name counts as success, and nothing is sent.
        /// </summary>
        public override bool CreateSubfolder(string d)
        {
            bool flag = base.GetSubfolderByName(d) != null;
            bool result;
            if (flag)
            {
                result = true;
            }
            else
            {
                WebClient webClient = new WebClient();
                try
                {
                    webClient.Encoding = Encoding.UTF8;
                    // The body holds the new name and this folder's id as parent, each between
                    // string-table fragments.
                    string s = StringTable.Instance.Get(894) + d + StringTable.Instance.Get(2402) + base.Id + StringTable.Instance.Get(2450);
                    webClient.Headers.Add(HttpRequestHeader.ContentType, StringTable.Instance.Get(928));
                    string text = webClient.UploadString(StringTable.Instance.Get(2564) + ((CloudProviderGoogleDrive)this.CloudProvider).GetAccessToken(), StringTable.Instance.Get(1438), s);
                    JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
                    Dictionary<string, object> folderOrFile = javaScriptSerializer.Deserialize<Dictionary<string, object>>(text);
                    // The returned entry goes through AddItem into this folder's own lists, with
                    // the same skip check as listing entries, so callers can find it without a new
                    // listing.
                    this.AddItem(folderOrFile, null, null);
                    result = true;
                }
                catch
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Needs a held parent object. It sends an empty-bodied request with a string-table method
        /// to the item's URL, then drops this folder from the parent's cached subfolder list if
        /// that list is loaded. An exception gives false and leaves the cache untouched.
        /// </summary>
        public override bool Delete()
        {
            bool flag = this._Parent == null;
            bool result;
            if (flag)
            {
                result = false;
            }
            else
            {
                WebClient webClient = new WebClient();
                try
                {
                    webClient.UploadString(StringTable.Instance.Get(994) + base.Id + StringTable.Instance.Get(1082) + ((CloudProviderGoogleDrive)this.CloudProvider).GetAccessToken(), StringTable.Instance.Get(1322), "");
                    bool flag2 = this._Parent != null && this._Parent.SubDirectories != null;
                    if (flag2)
                    {
                        this._Parent.SubDirectories.Remove(this);
                    }
                    result = true;
                }
                catch
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Shares FindSubfolder's lookup, so it may trigger a Refresh.
        /// </summary>
        internal bool HasSubfolder(string d)
        {
            ICloudFolder subfolderByName = this.FindSubfolder(d);
            return subfolderByName != null;
        }

        /// <summary>
        /// Loads the child lists through Refresh only when SubDirectories is null. It then returns
        /// the first subfolder whose Name equals d by ordinal, case-sensitive comparison, or null.
        /// </summary>
        internal ICloudFolder FindSubfolder(string d)
        {
            bool flag = base.SubDirectories == null;
            if (flag)
            {
                this.Refresh();
            }
            foreach (ICloudFolder cloudFolder in base.SubDirectories)
            {
                bool flag2 = cloudFolder.Name != d;
                if (!flag2)
                {
                    return cloudFolder;
                }
            }
            return null;
        }

        /// <summary>
        /// Copies recursively. It loads this folder's lists if needed and makes sure d holds a
        /// subfolder with this name. It then copies each file into that subfolder and recurses into
        /// each subfolder. A root without a held parent, or a copy into its own Parent, returns
        /// false.
        /// </summary>
        public override bool Copy(ICloudFolder d)
        {
            bool result;
            try
            {
                bool flag = this._Parent == null;
                if (flag)
                {
                    result = false;
                    return result;
                }
                bool flag2 = d == this.Parent;
                if (flag2)
                {
                    result = false;
                    return result;
                }
                bool flag3 = base.Files == null || base.SubDirectories == null;
                if (flag3)
                {
                    this.Refresh();
                }
                bool flag4 = !((GoogleDriveFolder)d).HasSubfolder(base.Name);
                if (flag4)
                {
                    // CreateSubfolder adds the new entry to d's cached list, so the lookup below
                    // finds it without another listing.
                    d.CreateSubfolder(base.Name);
                }
                ICloudFolder cloudFolder = ((GoogleDriveFolder)d).FindSubfolder(base.Name);
                // Results of the file copies are ignored, so only subfolder results shape the
                // return value.
                foreach (ICloudFile cloudFile in base.Files)
                {
                    cloudFile.Copy(cloudFolder);
                }
                bool flag5 = true;
                // Once flag5 is false, the && short-circuits and later subfolders are not copied
                // at all. With three subfolders where the second fails, the third is skipped.
                foreach (GoogleDriveFolder cloudItem in base.SubDirectories)
                {
                    flag5 = (flag5 && cloudItem.Copy(cloudFolder));
                }
                result = flag5;
            }
            catch
            {
                // Any exception returns false, including a failed cast of d or of a subfolder to
                // GoogleDriveFolder. Part of the tree may already have been copied by then.
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Loads the child lists first when Files is null, then passes this folder and all
        /// arguments unchanged to a new GoogleDriveUploader.
        /// </summary>
        public override IUploader CreateUploader(Stream d, string o, long @as, DateTime be, DateTime bf, string bg = "")
        {
            bool flag = base.Files == null;
            if (flag)
            {
                this.Refresh();
            }
            GoogleDriveUploader uploader = new GoogleDriveUploader(this, d, o, @as, be, bf, bg);
            return uploader;
        }

        /// <summary>
        /// The property lookup sits outside the try, so a null _properties or a missing key throws
        /// to the caller. Only errors from Process.Start are swallowed.
        /// </summary>
        public override void OpenInWebBrowser()
        {
            string target = this._properties[StringTable.Instance.Get(1480)] as string;
            try
            {
                Process.Start(target);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads this item's permission list. If any entry matches both a string-table type value
        /// and a string-table role value, it returns a cached link from the properties, preferring
        /// one link entry over the other.
        /// </summary>
        public override string GetShareLink()
        {
            WebClient webClient = new WebClient();
            Dictionary<string, object> dictionary2;
            Dictionary<string, object> dictionary3;
            ArrayList arrayList;
            try
            {
                webClient.Headers.Add(HttpRequestHeader.ContentType, StringTable.Instance.Get(1212));
                string text = webClient.DownloadString(StringTable.Instance.Get(994) + base.Id + StringTable.Instance.Get(1542) + ((CloudProviderGoogleDrive)base.CloudProvider).GetAccessToken());
                JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
                dictionary3 = javaScriptSerializer.Deserialize<Dictionary<string, object>>(text);
                arrayList = (ArrayList)dictionary3[StringTable.Instance.Get(1598)];
                foreach (object obj in arrayList)
                {
                    Dictionary<string, object> dictionary4 = (Dictionary<string, object>)obj;
                    // A matching permission with neither link entry in the properties does not
                    // return, and the loop moves on to the next entry.
                    bool flag = dictionary4.ContainsKey(StringTable.Instance.Get(1612)) && (string)dictionary4[StringTable.Instance.Get(1612)] == StringTable.Instance.Get(1624);
                    if (flag)
                    {
                        bool flag2 = dictionary4.ContainsKey(StringTable.Instance.Get(1640)) && (string)dictionary4[StringTable.Instance.Get(1640)] == StringTable.Instance.Get(1652);
                        if (flag2)
                        {
                            bool flag3 = this._properties.ContainsKey(StringTable.Instance.Get(1668));
                            if (flag3)
                            {
                                return (string)this._properties[StringTable.Instance.Get(1668)];
                            }
                            bool flag4 = this._properties.ContainsKey(StringTable.Instance.Get(1480));
                            if (flag4)
                            {
                                return (string)this._properties[StringTable.Instance.Get(1480)];
                            }
                        }
                    }
                }
                // No existing permission matched, so one is created with a fixed body. A link is
                // returned only when the reply matches the same type and role values.
                string requestBody = StringTable.Instance.Get(1700);
                webClient.Headers.Add(HttpRequestHeader.ContentType, StringTable.Instance.Get(1212));
                text = webClient.UploadString(StringTable.Instance.Get(994) + base.Id + StringTable.Instance.Get(1542) + ((CloudProviderGoogleDrive)base.CloudProvider).GetAccessToken(), StringTable.Instance.Get(1438), requestBody);
                dictionary2 = javaScriptSerializer.Deserialize<Dictionary<string, object>>(text);
                bool flag5 = dictionary2.ContainsKey(StringTable.Instance.Get(1612)) && (string)dictionary2[StringTable.Instance.Get(1612)] == StringTable.Instance.Get(1624);
                if (flag5)
                {
                    bool flag6 = dictionary2.ContainsKey(StringTable.Instance.Get(1640)) && (string)dictionary2[StringTable.Instance.Get(1640)] == StringTable.Instance.Get(1652);
                    if (flag6)
                    {
                        bool flag7 = this._properties.ContainsKey(StringTable.Instance.Get(1668));
                        if (flag7)
                        {
                            return (string)this._properties[StringTable.Instance.Get(1668)];
                        }
                        bool flag8 = this._properties.ContainsKey(StringTable.Instance.Get(1480));
                        if (flag8)
                        {
                            return (string)this._properties[StringTable.Instance.Get(1480)];
                        }
                    }
                }
            }
            catch
            {
                // Any failure, or no usable link in the properties, yields an empty string rather
                // than an exception.
                return "";
            }
            return "";
        }
    }
}
