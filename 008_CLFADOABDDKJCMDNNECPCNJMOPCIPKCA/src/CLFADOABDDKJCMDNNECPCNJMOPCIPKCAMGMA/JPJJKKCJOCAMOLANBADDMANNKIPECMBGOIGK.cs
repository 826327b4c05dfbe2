/*
 * Represents one folder of a cloud drive as an ICloudFolder. It loads its own metadata and child
 * listing from JSON web responses, and it performs rename, move, copy, delete, subfolder creation
 * and share-link requests through WebClient calls, each carrying a header built from the
 * provider's access token. Metadata flows from each response dictionary through LoadProperties,
 * while listing entries flow through AddItem, which wraps each one as a HiDriveFolder or
 * HiDriveFile with this folder as parent. _Parent, Parent_Id, SubDirectories and Files act as a
 * cache that the mutating methods patch locally after a successful request instead of reloading. A
 * folder built only from an id has no metadata until Refresh runs, and Rename, Move and Delete
 * refuse to act while _Parent is null.
 */
namespace CLFADOABDDKJCMDNNECPCNJMOPCIPKCAMGMA {
    using CloudClient.Model;
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.Text;
    using System.Web;
    using System.Web.Script.Serialization;
    using System.Net;
    using System.IO;
    using CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI;
    using PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE;
    using CLFADOABDDKJCMDNNECPCNJMOPCIPKCAMGMA;
    using CloudClientHiDrive;
    class HiDriveFolder : CloudClient.Model.ICloudFolder {
        /// <summary>
        /// Set only by the first constructor. LoadProperties appends it, wrapped in the strings
        /// from 1804 and 1812, to the Name of a folder without a parent id, so it has no effect
        /// until a later Refresh, Rename or Move reloads properties.
        /// </summary>
        string rootSuffix;
        /// <summary>
        /// Holds the last dictionary handed to LoadProperties and is replaced on every reload.
        /// </summary>
        Dictionary<string, object> properties;
        /// <summary>
        /// Builds a folder from an id and suffix without any request. Name, times and listing stay
        /// unset until Refresh or another call runs LoadProperties.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public HiDriveFolder(string folderId, string suffix, CloudProviderHiDrive provider) {
            FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.KLCFGEHMHHFMLHCDGLLEMGFIHJKFFGALDNMO();
            _Parent = null;
            this.CloudProvider = provider;
            this.Id = folderId;
            this.rootSuffix = suffix;
        }
        /// <summary>
        /// Builds a folder from an id and immediately calls Refresh, so construction itself
        /// performs the listing requests. A failed Refresh is only logged and leaves the object
        /// holding whatever fields were loaded before the failure.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime. CompilerServices.MethodImplOptions.NoInlining)] 
        public HiDriveFolder(string folderId, CloudClientHiDrive.CloudProviderHiDrive provider) {
            FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.KLCFGEHMHHFMLHCDGLLEMGFIHJKFFGALDNMO();
            _Parent = null;
            CloudProvider = provider;
            this.Id = folderId;
            Refresh();
        }
        /// <summary>
        /// Wraps one entry of a parent's listing. The provider is taken from the parent, which must
        /// therefore be a HiDriveFolder, or the cast throws InvalidCastException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime. CompilerServices.MethodImplOptions.NoInlining)] 
        public HiDriveFolder(Dictionary<string, object> properties, ICloudFolder parent) {
            FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.KLCFGEHMHHFMLHCDGLLEMGFIHJKFFGALDNMO();
            _Parent = parent;
            CloudProvider = ((HiDriveFolder) parent).CloudProvider;
            LoadProperties(properties);
        }
        /// <summary>
        /// Wraps a response dictionary without a parent object. _Parent stays null, so FullPath
        /// later rebuilds it from Parent_Id.
        /// </summary>
        [System.Runtime.CompilerServices. MethodImpl(System.Runtime.CompilerServices. MethodImplOptions.NoInlining)]
        public HiDriveFolder(Dictionary<string, object> properties, CloudProviderHiDrive provider) {
            FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.KLCFGEHMHHFMLHCDGLLEMGFIHJKFFGALDNMO();
            _Parent = null;
            CloudProvider = provider;
            LoadProperties(properties);
        }
        /// <summary>
        /// Builds the path recursively. When _Parent is missing but Parent_Id is known, a parent
        /// folder is created from that id and cached in _Parent; its constructor calls Refresh, so
        /// this issues requests. The path is the parent's FullPath, then the separator string from
        /// 152, then Name. A folder with neither a parent nor a Parent_Id returns its Name alone,
        /// which ends the recursion.
        /// </summary>
        public override string FullPath {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                if (_Parent == null) if (Parent_Id != null) _Parent = new HiDriveFolder(Parent_Id, (CloudProviderHiDrive) CloudProvider);
                if (_Parent != null) return _Parent.FullPath + MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(152) + Name;
                return Name;
            }
        }
        /// <summary>
        /// Copies metadata from a response dictionary into this object, but only when the check
        /// with argument 4 returns true; otherwise no field changes. The keys from 384, 396, 426
        /// and 440 are required, and a missing one throws KeyNotFoundException, while Parent_Id and
        /// Size are optional. Times are read through ToString and long.Parse, so both numeric and
        /// string values work, and are then converted with FromUnixTime.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void LoadProperties(Dictionary<string, object> d) {
            if (MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.GNLKGAFNEGNEKMEOPNEFCFOIJPOIKNDDEBOC(4)) {
                properties = d;
                // The stored name is URL-decoded here, matching the UrlEncode applied when Rename,
                // Move and CreateSubfolder send names.
                Name = HttpUtility.UrlDecode((string) d[MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(384)]);
                Id = (string) d[MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(396)];
                // An absent key and an explicit null both give a null Parent_Id, which marks the
                // folder as a root below.
                if (d.ContainsKey(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(404)) && d[MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(404)] != null) {
                    Parent_Id = (string) d[MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(404)];
                } else {
                    Parent_Id = null;
                }
                CreatedTime = CloudProviderHiDrive.FromUnixTime(long.Parse(d[MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(426)].ToString()));
                UpdatedTime = CloudProviderHiDrive.FromUnixTime(long.Parse(d[MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(440)].ToString()));
                if (d.ContainsKey(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(454))) Size = long.Parse(d[MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(454)].ToString());
                // An empty Parent_Id also counts as a root. With a suffix, a root whose decoded
                // name is "A" and whose suffix is "B" becomes "A" + string 1804 + "B" + string
                // 1812. Without a suffix, the provider's GetRootFolder(Id) supplies the name, and
                // the decoded name stays when that call returns null.
                if (Parent_Id == null || Parent_Id.Length == 0) {
                    if (rootSuffix != null) {
                        Name += MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1804) + rootSuffix + MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1812);
                    } else {
                        var cloudItem = ((CloudProviderHiDrive) CloudProvider).GetRootFolder(Id);
                        if (cloudItem != null) Name = cloudItem.Name;
                    }
                }
            }
        }
        /// <summary>
        /// Classifies one listing entry by its value at key 1818: one value makes a HiDriveFolder,
        /// another makes a HiDriveFile, both with this folder as parent, and any other value is
        /// skipped. When no lists are passed, entries go straight into this folder's SubDirectories
        /// and Files.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void AddItem(Dictionary<string, object> folderOrFile, List<ICloudFolder> folders = null, List<ICloudFile> files = null) {
            if (folders == null) folders = SubDirectories;
            if (files == null) files = Files;
            if ((string)folderOrFile[MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1818)] == MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1830)) {
                var subdir = new HiDriveFolder(folderOrFile, this);
                folders.Add(subdir);
            } else if ((string)folderOrFile[MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1818)] == MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1840)) {
                var f = new HiDriveFile(folderOrFile, this);
                files.Add(f);
            }
        }
        /// <summary>
        /// Parses a listing that is already held as a JSON string. It does nothing when the check
        /// with argument 8 returns true.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices. MethodImplOptions.NoInlining)]
        void ParseListing(string data) {
            if (MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.GNLKGAFNEGNEKMEOPNEFCFOIJPOIKNDDEBOC(8)) {
            } else {
                // MaxJsonLength is raised to int.MaxValue, lifting the serializer's default size
                // limit so large listings deserialize.
                JavaScriptSerializer s = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                Dictionary<string, Object> results = s.Deserialize<Dictionary<string, Object>>(data);
                List<ICloudFolder> folders = new List<ICloudFolder>();
                List<ICloudFile> files = new List<ICloudFile>();
                // A response without the array key 1852 means there are no children, so empty
                // lists are assigned directly instead of through SetSubDirectories and SetFiles.
                if (!results.ContainsKey(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1852))) {
                    SubDirectories = folders;
                    Files = files;
                } else {
                    ArrayList objects = (ArrayList) results[MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1852)];
                    foreach (Object obj in objects) {
                        Dictionary<string, Object> folderOrFile = (Dictionary<string, Object>) obj;
                        AddItem(folderOrFile, folders, files);
                    }
                    SetSubDirectories(folders);
                    SetFiles(files);
                }
            }
        }
        /// <summary>
        /// Reloads this folder's metadata and its full listing, paging with a start offset and a
        /// page size of 4000. Each page is appended to shared local lists, which replace the cached
        /// listing only after the last page. Because of this, a failure midway leaves
        /// SubDirectories and Files as they were. Any exception is logged as critical together with
        /// the folder name, and the method returns false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override bool Refresh() {
            bool first = true;
            int start = 0;
            int limit = 4000;
            string data = "";
            try {
                string cmd = MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1870);
                // An empty Id selects the request prefix from 2200; any other Id selects the
                // prefix from 1422 followed by the id. A null Id throws here and ends in the catch
                // block.
                if (Id.Length == 0) {
                    cmd = MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2200) + cmd;
                } else {
                    cmd = MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1422) + Id + cmd;
                }
                List<ICloudFolder> folders = new List<ICloudFolder>();
                List<ICloudFile> files = new List<ICloudFile>();
                JavaScriptSerializer s = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                int c = 0;
                do {
                    // Each page uses a fresh WebClient, disposed at the end of the page, and its
                    // header is rebuilt, so GetAccessToken is called once per page.
                    using (WebClient webclient = new WebClient()) {
                        string finalCommand = cmd + MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2218) + start.ToString() + MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2236) + limit.ToString();
                        webclient.Headers.Add(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(94), MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(124) + (CloudProvider as CloudProviderHiDrive).GetAccessToken());
                        webclient.Encoding = System.Text.Encoding.UTF8;
                        data = webclient.DownloadString(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2242) + finalCommand);
                        var results = s.Deserialize<Dictionary<string, Object>>(data);
                        // Only the first page's top-level fields describe this folder, so metadata
                        // is loaded once and later pages contribute only items.
                        if (first) {
                            first = false;
                            LoadProperties(results);
                        }
                        // A page without key 2322 ends the whole refresh at once. The lists
                        // gathered so far, which are empty on the first page, are assigned
                        // directly and true is returned.
                        if (!results.ContainsKey(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2322))) {
                            SubDirectories = folders;
                            Files = files;
                            return true;
                        }
                        ArrayList objects = (ArrayList) results[MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2322)];
                        c = 0;
                        foreach (Object obj in objects) {
                            Dictionary<string, Object> folderOrFile = (Dictionary<string, Object>) obj;
                            AddItem(folderOrFile, folders, files);
                            c++;
                        }
                        start += c;
                    }
                } while (c >= limit);
                SetSubDirectories(folders);
                SetFiles(files);
            } catch(Exception ex) {
                global::CloudClient.Export.Log.Instance.DoLog(global::CloudClient.Export.Log.LogImportance.Critical, MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2340) + Name + MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2408) + ex.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Copies Parent.Id into Parent_Id and pushes the change down through every cached file and
        /// subfolder, recursing into subfolders. Each cached child is cast to HiDriveFile or
        /// HiDriveFolder, so a child of another type throws InvalidCastException. Null lists are
        /// skipped.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void UpdateParentId() {
            Parent_Id = Parent.Id;
            if (Files != null) {
                foreach (HiDriveFile f in Files) {
                    f.UpdateParentId();
                }
            }
            if (SubDirectories != null) {
                foreach (HiDriveFolder subDir in SubDirectories) {
                    subDir.UpdateParentId();
                }
            }
        }
        /// <summary>
        /// Folders without a parent object, roots included, are refused without a request. The new
        /// name is URL-encoded into the request body and sent with the method from 660. The
        /// response then reloads this folder's fields, and any exception yields false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override CloudResult Rename(string newName) {
            if (_Parent == null) {
                return false;
            }
            var client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(466);
            client.Encoding = System.Text.Encoding.UTF8;
            try {
                newName = HttpUtility.UrlEncode(newName);
                string cmd = MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(536) + Id + MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(548) + newName;
                client.Headers.Add(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(94), MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(124) + (CloudProvider as CloudProviderHiDrive).GetAccessToken());
                string data = client.UploadString(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2430), MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(660), cmd);
                JavaScriptSerializer s = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                var results = s.Deserialize<Dictionary<string, Object>>(data);
                // The id is compared before and after reloading because children cache this
                // folder's id as their Parent_Id. When the server reports a different id,
                // UpdateParentId refreshes them.
                string currentId = Id;
                LoadProperties(results);
                if (Id != currentId) {
                    UpdateParentId();
                }
                return true;
            } catch {
                return false;
            }
        }
        /// <summary>
        /// Refused without a parent object, or when the destination is the same object as Parent.
        /// The body carries this folder's id, its URL-encoded name and the destination id. After
        /// success, the folder leaves the old parent's cached list, joins the destination's list
        /// only if that list is loaded, and its children receive the new ids.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override CloudResult Move(ICloudFolder destinationFolder) {
            if (_Parent == null) {
                return false;
            }
            if (destinationFolder == Parent) {
                return false;
            }
            var client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(466);
            client.Encoding = System.Text.Encoding.UTF8;
            try {
                string cmd = MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2524) 
                    + Id + MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(940) 
                    + HttpUtility.UrlEncode(Name) + MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(954) 
                    + destinationFolder.Id;
                client.Headers.Add(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(94), MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(124) + (CloudProvider as CloudProviderHiDrive).GetAccessToken());
                string data = client.UploadString(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2578), MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(660), cmd);
                JavaScriptSerializer s = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                Dictionary<string, Object> results = s.Deserialize<Dictionary<string, Object>>(data);
                LoadProperties(results);
                if (_Parent != null && _Parent.SubDirectories != null) {
                    _Parent.SubDirectories.Remove(this);
                }
                // _Parent must change before UpdateParentId runs, because that method reads
                // Parent.Id to set Parent_Id.
                _Parent = destinationFolder;
                if (destinationFolder.SubDirectories != null) {
                    destinationFolder.SubDirectories.Add(this);
                }
                UpdateParentId();
                return true;
            } catch (WebException e) {
                if (e.Response != null) {
                    var resp = new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
                    Console.WriteLine(resp);
                }
                return false;
            } catch {
                return false;
            }
        }
        /// <summary>
        /// An existing subfolder with the same name, checked on the unencoded name, is reported as
        /// success without a request. The server's response entry is passed to AddItem without
        /// lists, so it lands in this folder's own SubDirectories.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override CloudResult CreateSubfolder(string name) {
            if (GetSubfolderByName(name) != null) return true;
            var client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(466);
            client.Encoding = System.Text.Encoding.UTF8;
            try {
                name = HttpUtility.UrlEncode(name);
                string cmd = MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(536) 
                    + Id + MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2668) + name;
                client.Headers.Add(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(94), MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(124) + (CloudProvider as CloudProviderHiDrive).GetAccessToken());
                string data = client.UploadString(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2242), MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(660), cmd);
                JavaScriptSerializer s = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                var results = s.Deserialize<Dictionary<string, Object>>(data);
                AddItem(results);
                return true;
            } catch {
                return false;
            }
        }
        /// <summary>
        /// Refused without a parent object. The request uses the method from 868, with a body of
        /// this folder's id and the string from 2684. On success the folder is only removed from
        /// the parent's cached list, and any exception returns false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override CloudResult Delete() {
            if (_Parent == null) {
                return false;
            }
            WebClient webclient = new WebClient();
            try {
                string cmd = MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(536) + Id + MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2684);
                webclient.Headers.Add(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(94), MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(124) + (CloudProvider as CloudProviderHiDrive).GetAccessToken());
                webclient.Headers[HttpRequestHeader.ContentType] = MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(466);
                webclient.Encoding = System.Text.Encoding.UTF8;
                string data = webclient.UploadString(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2242), MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(868), cmd);
                if (_Parent != null && _Parent.SubDirectories != null) {
                    _Parent.SubDirectories.Remove(this);
                }
                return true;
            } catch {
                return false;
            }
        }
        /// <summary>
        /// Returns true when GetSubfolderByName finds a subfolder with the given name.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime. CompilerServices.MethodImplOptions.NoInlining)]
        internal bool DNDMGBNDDEGOBGANANKCKAEGIOFBDCJMAGLG(string name) {
            var obj = GetSubfolderByName(name);
            return obj != null;
        }
        /// <summary>
        /// Returns true when GetFileByName finds a file with the given name.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime. CompilerServices.MethodImplOptions.NoInlining)]
        internal bool HKKFOPPHNPCHFDOOODJDNEBLKKHABDOPCOBA(string name) {
            var obj = GetFileByName(name);
            return obj != null;
        }
        /// <summary>
        /// Makes sure this folder's listing is loaded first and returns false if that Refresh
        /// fails. The request body matches the one Move builds but goes to a different address. The
        /// response describes the new copy, which is wrapped with the destination as parent, so the
        /// destination must be a HiDriveFolder; the copy is added to the destination's cached list
        /// when that list is loaded.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override CloudResult Copy(ICloudFolder destinationFolder) {
            string data = "";
            try {
                if (Files == null || SubDirectories == null) {
                    if (!Refresh()) {
                        return false;
                    }
                }
                var client = new WebClient();
                client.Headers[HttpRequestHeader.ContentType] = MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(466);
                client.Encoding = System.Text.Encoding.UTF8;
                string cmd = MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2524) + Id
                    + MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(940) + HttpUtility.UrlEncode(Name) + MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(954) + destinationFolder.Id;
                client.Headers.Add(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(94), MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(124) + (CloudProvider as CloudProviderHiDrive).GetAccessToken());
                data = client.UploadString(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2718), MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(660), cmd);
                JavaScriptSerializer s = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                var results = s.Deserialize<Dictionary<string, object>>(data);
                var item = new HiDriveFolder(results, destinationFolder);
                if (destinationFolder.SubDirectories != null) {
                    destinationFolder.SubDirectories.Add(item);
                }
                return true;
            } catch {
                return false;
            }
        }
        /// <summary>
        /// Loads the file listing first when it is missing, and returns null if that Refresh fails.
        /// The uploader receives this folder along with the stream, name, size and times.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        public override IUploader CreateUploader(Stream stream, string fileName, long fileSize, DateTime creationTime, DateTime lastWriteTime, string uploaderKey= "") {
            if (Files == null) if (!Refresh()) return null;
            HiDriveUploader uploader = new HiDriveUploader(this, stream, fileName, fileSize, creationTime, lastWriteTime);
            return uploader;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void OpenInWebBrowser() {
        }
        /// <summary>
        /// Looks for a reusable entry among those returned for this folder's id. If none qualifies,
        /// it falls back to a POST. Any exception, including a missing key, makes the method return
        /// an empty string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string GetShareLink() {
            WebClient client = new WebClient();
            JavaScriptSerializer s = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            try {
                string cmd = MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1422) + Id + MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1436);
                client.Headers.Add(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(94), MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(124) + (CloudProvider as CloudProviderHiDrive).GetAccessToken());
                client.Encoding = System.Text.Encoding.UTF8;
                string data = client.DownloadString(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2242) + cmd);
                var results = s.Deserialize<Dictionary<string, object>>(data);
                if (results.ContainsKey(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1468))) {
                    ArrayList objects = (ArrayList) results[MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1468)];
                    foreach (object obj in objects) {
                        Dictionary<string, object> values = (Dictionary<string, object>) obj;
                        // An entry is reused only if key 1484 equals one expected string, key 1514
                        // equals another, and key 2828 is present.
                        if (values.ContainsKey(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1484)) && (string) values[MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1484)] == MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1500) && values.ContainsKey(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1514)) && (string) values[MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1514)] == MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2808) && values.ContainsKey(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2828))) {
                            // The unboxing cast requires the deserialized value to be an int. Any
                            // other numeric type throws, and the method returns an empty string.
                            int exp = (int) values[MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2828)];
                            // 60*60*24*3 is 259200. Entries at or below that value are passed
                            // over, as is any entry whose follow-up response lacks key 1670.
                            if (exp > 60*60*24*3) {
                                client = new WebClient();
                                // The entry's own value at key 396, not this folder's Id, is
                                // appended to the address of the follow-up request.
                                string path = (string) values[MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(396)];
                                client.Headers.
                                    Add(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(94), MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(124) + (CloudProvider as CloudProviderHiDrive).GetAccessToken());
                                data = client.DownloadString(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2838) + path);
                                results = s.Deserialize<Dictionary<string, object>>(data);
                                if (results.ContainsKey(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1670))) {
                                    string link = results[MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1670)] as string;
                                    return link;
                                }
                            }
                        }
                    }
                }
                // Reached when no entry qualified. A POST is sent with this folder's id as its
                // body, and its response's value at key 1670 is returned, or null if that value is
                // not a string.
                client = new WebClient();
                client.Headers.Add(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(94), MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(124) + (CloudProvider as CloudProviderHiDrive).GetAccessToken());
                client.Encoding = System.Text.Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(466);
                string keepAliveCmd = MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(536) + Id;
                data = client.UploadString(MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2930), keepAliveCmd);
                results = s.Deserialize<Dictionary<string, object>>(data);
                string link1 = results[MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1670)] as string;
                return link1;
            } catch {
                return "";
            }
        }
    }
}
