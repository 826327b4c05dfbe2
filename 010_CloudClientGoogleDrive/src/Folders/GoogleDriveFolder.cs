/*
 * Represents one remote folder as an ICloudFolder. Its Name, Id, parent id, times and size come
 * from JSON dictionaries, which are either handed in by a caller or fetched over HTTP with
 * WebClient and parsed with JavaScriptSerializer. LoadProperties is the one place that maps such a
 * dictionary onto the base fields, and LoadMetadata, Rename and Move all pass their responses
 * through it. Refresh lists the children across every page, and SetItems and AddItem turn each
 * entry into a child folder or file unless IsExcludedFolder or IsExcludedFile flags it. Rename,
 * Move, Delete and Copy do nothing without a known _Parent, and every request URL ends with the
 * string from the provider's c9.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

using System.Windows.Forms;

using System.Web;
using System.Web.Script.Serialization;

using System.Runtime.CompilerServices;
using System.Diagnostics;

using CloudClient.Model;
using CloudClient.Export;

using CloudClientGoogleDrive;

using Y8;

namespace Folders
{
    /// <summary>
    /// ICloudFolder is used here as a base class: Id, Name, Parent_Id, SubDirectories, Files and
    /// CloudProvider live there and are reached through base.
    /// </summary>
    internal class GoogleDriveFolder : CloudClient.Model.ICloudFolder
    {
        /// <summary>
        /// Set only by the first constructor. When it is non-null, LoadProperties appends it to a
        /// root-level folder's name, and RefreshLabelFolder keeps only the items whose label equals
        /// it.
        /// </summary>
        private string _label;

        /// <summary>
        /// Holds the last dictionary given to LoadProperties, and stays null until that has run.
        /// OpenInWebBrowser and GetShareLink read their links from it.
        /// </summary>
        private Dictionary<string, object> _properties;

        /// <summary>
        /// Makes no request: only Id and _label are set, so Name and the other fields stay unset
        /// until Refresh fills them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GoogleDriveFolder(string id, string label, CloudClientGoogleDrive.CloudProviderGoogleDrive provider)
        {
            _Parent = null;
            base.CloudProvider = provider;

            base.Id = id;
            _label = label;
        }

        /// <summary>
        /// Fetches metadata at once, so the constructor throws, with the cause wrapped, when that
        /// request fails; FullPath relies on this constructor to load parents.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GoogleDriveFolder(string id, CloudClientGoogleDrive.CloudProviderGoogleDrive provider)
        {
            _Parent = null;
            base.CloudProvider = provider;

            base.Id = id;

            LoadMetadata();
        }

        /// <summary>
        /// Child constructor used by AddItem. It takes the provider from the parent, so the parent
        /// must be a GoogleDriveFolder or the cast throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GoogleDriveFolder(Dictionary<string, object> properties, CloudClient.Model.ICloudFolder parent)
        {
            _Parent = parent;
            base.CloudProvider = ((GoogleDriveFolder)parent).CloudProvider;

            // The provider is assigned before this call because LoadProperties may call the
            // provider's DJ for a folder without a parent id.
            LoadProperties(properties);
        }

        /// <summary>
        /// Builds a folder from an already fetched dictionary with no known parent; the provider is
        /// set first for the same reason as above.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GoogleDriveFolder(Dictionary<string, object> properties, CloudClientGoogleDrive.CloudProviderGoogleDrive provider)
        {
            _Parent = null;
            base.CloudProvider = provider;

            LoadProperties(properties);
        }

        public override String FullPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // A known Parent_Id without a cached _Parent loads that parent, which costs one
                // request through LoadMetadata and may throw. The result is cached, so each
                // instance fetches its parent at most once.
                if (_Parent == null && base.Parent_Id != null)
                {
                    _Parent = new GoogleDriveFolder(base.Parent_Id, (CloudClientGoogleDrive.CloudProviderGoogleDrive)base.CloudProvider);
                }

                if (_Parent != null)
                {
                    // Recursive case: for C under B under A, C.FullPath gives A's path, then
                    // MMJ(58) and B, then MMJ(58) and C, and each level may first load its own
                    // parent.
                    return _Parent.FullPath + LookupHelper.MMJ(58) + base.Name;
                }

                if (base.Parent_Id != null && base.Parent_Id.Length != 0)
                {
                    return base.Name;
                }

                // Reached with no cached parent and no parent id. If TB returns a folder for this
                // Id, it is stored in both Parent_Id and _Parent, so later reads take the
                // recursive branch.
                CloudClient.Model.ICloudFolder parent = ((CloudClientGoogleDrive.CloudProviderGoogleDrive)base.CloudProvider).TB(base.Id);
                if (parent != null)
                {
                    base.Parent_Id = parent.Id;
                    _Parent = parent;

                    return parent.Name + LookupHelper.MMJ(58) + base.Name;
                }

                return base.Name;
            }
        }

        /// <summary>
        /// The keys MMJ(450), MMJ(464), MMJ(1206) and MMJ(1232) are read with the indexer and must
        /// be present, or KeyNotFoundException is thrown. The parents list MMJ(1188) and the size
        /// MMJ(1260) are optional.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadProperties(Dictionary<string, object> properties)
        {
            _properties = properties;
            base.Name = (string)properties[LookupHelper.MMJ(450)];
            base.Id = (string)properties[LookupHelper.MMJ(464)];

            ArrayList parents;
            Dictionary<string, object> firstParent;

            // Only the first parent entry is used. With no list, or an empty one, Parent_Id keeps
            // whatever value it had before this call.
            if (properties.ContainsKey(LookupHelper.MMJ(1188)))
            {
                parents = (ArrayList)properties[LookupHelper.MMJ(1188)];
                if (parents.Count > 0)
                {
                    firstParent = (Dictionary<string, object>)parents[0];
                    base.Parent_Id = (string)firstParent[LookupHelper.MMJ(464)];
                }
            }

            DateTime time;

            // RoundtripKind keeps the DateTimeKind written in the string. On a failed parse, time
            // becomes DateTime.MinValue and is stored without error. Reusing the local is harmless
            // because TryParse always writes it.
            DateTime.TryParse((string)properties[LookupHelper.MMJ(1206)], null, System.Globalization.DateTimeStyles.RoundtripKind, out time);
            base.CreatedTime = time;

            DateTime.TryParse((string)properties[LookupHelper.MMJ(1232)], null, System.Globalization.DateTimeStyles.RoundtripKind, out time);
            base.UpdatedTime = time;

            if (properties.ContainsKey(LookupHelper.MMJ(1260)))
            {
                // Converting through ToString and long.Parse accepts a JSON number or a numeric
                // string; any other value throws FormatException.
                base.Size = long.Parse(properties[LookupHelper.MMJ(1260)].ToString());
            }

            // Root-level naming. With label L, name X becomes X+MMJ(2120)+L+MMJ(2128). Because
            // Name is reassigned from the dictionary at the top, repeated calls do not stack this
            // suffix. Without a label, a non-null folder from DJ for this Id supplies the Name.
            if (base.Parent_Id == null || base.Parent_Id.Length == 0)
            {
                if (_label != null)
                {
                    base.Name = base.Name + LookupHelper.MMJ(2120) + _label + LookupHelper.MMJ(2128);
                    return;
                }

                CloudClient.Model.ICloudFolder root = ((CloudClientGoogleDrive.CloudProviderGoogleDrive)base.CloudProvider).DJ(base.Id);
                if (root != null)
                {
                    base.Name = root.Name;
                }
            }
        }

        /// <summary>
        /// Fetches this item by Id and maps the JSON reply through LoadProperties. Unlike most
        /// methods here it throws instead of returning false: any error is rethrown with MMJ(2134)
        /// as the message and the cause as InnerException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadMetadata()
        {
            WebClient client = new WebClient();

            String response = "";

            try
            {
                string id = base.Id;
                client.Encoding = Encoding.UTF8;
                response = client.DownloadString(LookupHelper.MMJ(1380) + id + LookupHelper.MMJ(1468) + (base.CloudProvider as CloudClientGoogleDrive.CloudProviderGoogleDrive).c9());

                JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };

                Dictionary<string, object> properties = serializer.Deserialize<Dictionary<string, object>>(response);

                LoadProperties(properties);
            }
            catch (Exception ex)
            {
                Exception error = new Exception(LookupHelper.MMJ(2134), ex);
                throw error;
            }
        }

        /// <summary>
        /// Lists that are left out default to base.SubDirectories and base.Files, so a one-argument
        /// call adds straight into this folder's cached children, which must then be non-null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddItem(Dictionary<string, object> folderOrFile, List<CloudClient.Model.ICloudFolder> folders = null, List<CloudClient.Model.ICloudFile> files = null)
        {
            if (folders == null)
            {
                folders = base.SubDirectories;
            }

            if (files == null)
            {
                files = base.Files;
            }

            // An entry is a folder when its MMJ(152) value equals MMJ(2182), and any other entry
            // becomes a GoogleDriveFile. A missing MMJ(152) key throws.
            if ((string)folderOrFile[LookupHelper.MMJ(152)] == LookupHelper.MMJ(2182))
            {
                // Any tests each key/value pair of the entry against IsExcludedFolder and drops
                // the entry on the first match.
                bool excluded = folderOrFile.Any(IsExcludedFolder);
                if (!excluded)
                {
                    GoogleDriveFolder folder = new GoogleDriveFolder(folderOrFile, this);
                    folders.Add(folder);
                }
            }
            else
            {
                bool excluded = folderOrFile.Any(IsExcludedFile);
                if (!excluded)
                {
                    DriveFiles.GoogleDriveFile file = new DriveFiles.GoogleDriveFile(folderOrFile, this);
                    files.Add(file);
                }
            }
        }

        /// <summary>
        /// Fresh lists are filled first and handed to SetSubDirectories and SetFiles only after
        /// every item has been converted. An exception partway through therefore leaves the
        /// previous children in place. Each item must be a Dictionary&lt;string, object&gt;.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetItems(ArrayList items)
        {
            List<CloudClient.Model.ICloudFolder> folders = new List<CloudClient.Model.ICloudFolder>();
            List<CloudClient.Model.ICloudFile> files = new List<CloudClient.Model.ICloudFile>();

            foreach (object item in items)
            {
                Dictionary<string, object> properties = (Dictionary<string, object>)item;

                AddItem(properties, folders, files);
            }

            base.SetSubDirectories(folders);
            base.SetFiles(files);
        }

        /// <summary>
        /// Handles ids with the MMJ(2450) prefix. Instead of listing one parent's children, it
        /// fetches the MMJ(2270) listing. Name and both lists are reset before any request, so a
        /// failure returns false with lists that may be empty or only partly filled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool RefreshLabelFolder()
        {
            base.Name = _label + LookupHelper.MMJ(2254);
            base.SubDirectories = new List<CloudClient.Model.ICloudFolder>();
            base.Files = new List<CloudClient.Model.ICloudFile>();

            WebClient client = new WebClient();

            String response = "";

            try
            {
                client.Encoding = Encoding.UTF8;
                response = client.DownloadString(LookupHelper.MMJ(2270) + (base.CloudProvider as CloudClientGoogleDrive.CloudProviderGoogleDrive).c9());

                JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };

                Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(response);
                // Only items whose label from gW matches this folder's label are added. AddItem
                // with no lists adds them straight into SubDirectories and Files, which were reset
                // above. The next-page link is followed for as long as a response carries one.
                while (result != null)
                {
                    foreach (Dictionary<string, object> item in result[LookupHelper.MMJ(1906)] as ArrayList)
                    {
                        string itemLabel = CloudClientGoogleDrive.CloudProviderGoogleDrive.gW(item);
                        if (itemLabel == _label)
                        {
                            AddItem(item);
                        }
                    }

                    // The next-page value is used as a complete URL, with MMJ(1818) and the c9
                    // string appended to it.
                    result = result.ContainsKey(LookupHelper.MMJ(2688)) ? serializer.Deserialize<Dictionary<string, object>>(client.DownloadString((result[LookupHelper.MMJ(2688)] as string) + LookupHelper.MMJ(1818) + (base.CloudProvider as CloudClientGoogleDrive.CloudProviderGoogleDrive).c9())) : null;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Refresh()
        {
            // The label-folder path skips LoadMetadata entirely, since such ids are handled only
            // through the shared listing.
            if (base.Id.StartsWith(LookupHelper.MMJ(2450)))
            {
                return RefreshLabelFolder();
            }

            String response = "";

            try
            {
                // Metadata is reloaded before the children, so Name and Parent_Id are current. A
                // failure here also goes to the logging catch below.
                LoadMetadata();

                WebClient client = new WebClient();
                client.Encoding = Encoding.UTF8;
                response = client.DownloadString(LookupHelper.MMJ(2470) + base.Id + LookupHelper.MMJ(2564) + (base.CloudProvider as CloudClientGoogleDrive.CloudProviderGoogleDrive).c9());

                JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(response);

                if (!result.ContainsKey(LookupHelper.MMJ(1906)))
                {
                    base.SubDirectories = new List<CloudClient.Model.ICloudFolder>();
                    base.Files = new List<CloudClient.Model.ICloudFile>();
                }

                ArrayList items = (ArrayList)result[LookupHelper.MMJ(1906)];

                // Errors while paging are swallowed. The pages that arrived before the error still
                // go to SetItems, so the listing can be partial while Refresh returns true.
                try
                {
                    while (result.ContainsKey(LookupHelper.MMJ(2688)))
                    {
                        string nextLink = result[LookupHelper.MMJ(2688)] as string;
                        response = client.DownloadString(nextLink + LookupHelper.MMJ(1818) + (base.CloudProvider as CloudClientGoogleDrive.CloudProviderGoogleDrive).c9());

                        result = serializer.Deserialize<Dictionary<string, object>>(response);
                        ArrayList nextItems = (ArrayList)result[LookupHelper.MMJ(1906)];
                        // Each later page's items are appended to the first page's ArrayList, in
                        // page order.
                        items.AddRange(nextItems);
                    }
                }
                catch { }

                SetItems(items);
            }
            catch
            {
                // Any failure outside the paging loop is logged at HIGH importance as MMJ(2708)
                // followed by the name, or by "" when Name is null.
                Log.Instance.DoLog(Log.LogImportance.HIGH, LookupHelper.MMJ(2708) + (base.Name != null ? base.Name : ""));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends MMJ(1280)+newName+MMJ(1306) with content type MMJ(1314) by method MMJ(1500) to the
        /// item URL, then reloads every field from the reply. newName is joined into the body text
        /// directly. The c9 string is taken from _Parent's provider, so a parent is needed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Rename(string newName)
        {
            if (_Parent == null)
            {
                return false;
            }

            WebClient client = new WebClient();
            try
            {
                client.Encoding = Encoding.UTF8;

                string body = LookupHelper.MMJ(1280) + newName + LookupHelper.MMJ(1306);
                client.Headers.Add(HttpRequestHeader.ContentType, LookupHelper.MMJ(1314));

                String response = client.UploadString(LookupHelper.MMJ(1380) + base.Id + LookupHelper.MMJ(1468) + (((GoogleDriveFolder)_Parent).CloudProvider as CloudClientGoogleDrive.CloudProviderGoogleDrive).c9(), LookupHelper.MMJ(1500), body);

                JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };

                Dictionary<string, object> properties = serializer.Deserialize<Dictionary<string, object>>(response);

                LoadProperties(properties);
                return true;
            }
            catch
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Move(CloudClient.Model.ICloudFolder destination)
        {
            if (_Parent == null)
            {
                return false;
            }

            // Moving to the current parent is refused; the two folders are compared with ==.
            if (destination == base.Parent)
            {
                return false;
            }

            WebClient client = new WebClient();

            try
            {
                // The body carries destination.Id between MMJ(1646) and MMJ(1690) and is sent by
                // method MMJ(1500), the same as in Rename.
                string body = LookupHelper.MMJ(1646) + destination.Id + LookupHelper.MMJ(1690);
                client.Encoding = Encoding.UTF8;
                client.Headers.Add(HttpRequestHeader.ContentType, LookupHelper.MMJ(1314));

                String response = client.UploadString(LookupHelper.MMJ(1380) + base.Id + LookupHelper.MMJ(1468) + (base.CloudProvider as CloudClientGoogleDrive.CloudProviderGoogleDrive).c9(), LookupHelper.MMJ(1500), body);

                JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };

                Dictionary<string, object> properties = serializer.Deserialize<Dictionary<string, object>>(response);

                // The reply updates Parent_Id. This instance then moves from the old parent's
                // cached SubDirectories to the destination's, and a null list on either side is
                // left as it is.
                LoadProperties(properties);

                if (_Parent != null && _Parent.SubDirectories != null)
                {
                    _Parent.SubDirectories.Remove(this);
                }
                _Parent = destination;

                if (destination.SubDirectories != null)
                {
                    destination.SubDirectories.Add(this);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Works by name. A subfolder that already has this name counts as success and no request
        /// is made; GetSubfolderByName may run Refresh first. Otherwise the body built from the
        /// name and this Id is sent by method MMJ(1746). AddItem then puts the reply into this
        /// folder's cached lists, so the new folder shows without another Refresh.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CreateSubfolder(string name)
        {
            if (base.GetSubfolderByName(name) != null)
            {
                return true;
            }

            WebClient client = new WebClient();
            try
            {
                client.Encoding = Encoding.UTF8;

                string body = LookupHelper.MMJ(1280) + name + LookupHelper.MMJ(2786) + base.Id + LookupHelper.MMJ(2834);
                client.Headers.Add(HttpRequestHeader.ContentType, LookupHelper.MMJ(1314));

                String response = client.UploadString(LookupHelper.MMJ(2948) + (base.CloudProvider as CloudClientGoogleDrive.CloudProviderGoogleDrive).c9(), LookupHelper.MMJ(1746), body);

                JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };

                Dictionary<string, object> properties = serializer.Deserialize<Dictionary<string, object>>(response);

                AddItem(properties);
                return true;
            }
            catch
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Delete()
        {
            if (_Parent == null)
            {
                return false;
            }

            WebClient client = new WebClient();

            try
            {
                // Sends an empty body by method MMJ(1630). On success only the parent's cached
                // list changes; _Parent and this object's own fields stay as they were.
                client.UploadString(LookupHelper.MMJ(1380) + base.Id + LookupHelper.MMJ(1468) + (base.CloudProvider as CloudClientGoogleDrive.CloudProviderGoogleDrive).c9(), LookupHelper.MMJ(1630), "");

                if (_Parent != null && _Parent.SubDirectories != null)
                {
                    _Parent.SubDirectories.Remove(this);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool HasSubfolder(string name)
        {
            CloudClient.Model.ICloudFolder folder = GetSubfolderByName(name);
            return folder != null;
        }

        /// <summary>
        /// Hides the base member with new, so calls made through an ICloudFolder reference reach
        /// the base version, not this one. Children load on first use. Names are compared with ==,
        /// which is ordinal and case-sensitive, and the first match wins.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal new CloudClient.Model.ICloudFolder GetSubfolderByName(string name)
        {
            if (base.SubDirectories == null)
            {
                Refresh();
            }

            foreach (CloudClient.Model.ICloudFolder folder in base.SubDirectories)
            {
                if (folder.Name == name)
                {
                    return folder;
                }
            }

            return null;
        }

        /// <summary>
        /// Recursive copy. It makes sure this folder's children are loaded, ensures a subfolder
        /// with the same name exists in the destination, copies each file into it, then recurses
        /// into each subfolder. The destination and every subfolder must be GoogleDriveFolder
        /// instances; a failed cast is caught and gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Copy(CloudClient.Model.ICloudFolder destination)
        {
            try
            {
                if (_Parent == null)
                {
                    return false;
                }

                if (destination == base.Parent)
                {
                    return false;
                }

                if (base.Files == null || base.SubDirectories == null)
                {
                    Refresh();
                }

                if (!((GoogleDriveFolder)destination).HasSubfolder(base.Name))
                {
                    destination.CreateSubfolder(base.Name);
                }

                // Looked up again because CreateSubfolder returns only a bool. Its AddItem has
                // already added the new folder to the destination's list, so the lookup needs no
                // further request when the names match.
                CloudClient.Model.ICloudFolder target = ((GoogleDriveFolder)destination).GetSubfolderByName(base.Name);

                foreach (CloudClient.Model.ICloudFile file in base.Files)
                {
                    file.Copy(target);
                }

                {
                    bool success = true;
                    foreach (GoogleDriveFolder subfolder in base.SubDirectories)
                    {
                        // Because && short-circuits, subfolders S1, S2, S3 with S2 failing copy S1
                        // and S2, skip S3, and return false.
                        success = success && subfolder.Copy(target);
                    }

                    return success;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The only request made here is a possible Refresh that loads Files while they are null.
        /// Uploading is left to the returned ResumableFileUploader, which receives this folder, the
        /// stream and the metadata.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CloudClient.Model.IUploader CreateUploader(Stream stream, string fileName, long size, DateTime createdTime, DateTime modifiedTime, string extraInfo = "")
        {
            if (base.Files == null)
            {
                Refresh();
            }

            ResumableUpload.ResumableFileUploader uploader = new ResumableUpload.ResumableFileUploader(this, stream, fileName, size, createdTime, modifiedTime, extraInfo);
            return uploader;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OpenInWebBrowser()
        {
            // The lookup sits outside the try: if _properties is null or MMJ(1788) is missing, the
            // method throws, while errors from Process.Start are ignored.
            string link = _properties[LookupHelper.MMJ(1788)] as string;
            try
            {
                Process.Start(link);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Reads the permission list first. If an entry has MMJ(1920) equal to MMJ(1932) and
        /// MMJ(1948) equal to MMJ(1960), the method returns the MMJ(1976) link from _properties, or
        /// else the MMJ(1788) link. Only when no entry matches does it send MMJ(2008) by method
        /// MMJ(1746) and apply the same test to the reply. The links always come from the cached
        /// _properties.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetShareLink()
        {
            WebClient client = new WebClient();
            Dictionary<string, object> permission;
            string response;

            JavaScriptSerializer serializer;
            Dictionary<string, object> result;
            ArrayList permissions;

            String body;

            try
            {
                client.Encoding = Encoding.UTF8;
                client.Headers.Add(HttpRequestHeader.ContentType, LookupHelper.MMJ(2084));

                response = client.DownloadString(LookupHelper.MMJ(1380) + base.Id + LookupHelper.MMJ(1850) + (base.CloudProvider as CloudClientGoogleDrive.CloudProviderGoogleDrive).c9());

                serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                result = serializer.Deserialize<Dictionary<string, object>>(response);

                permissions = (ArrayList)result[LookupHelper.MMJ(1906)];

                foreach (object entry in permissions)
                {
                    permission = (Dictionary<string, object>)entry;
                    if (permission.ContainsKey(LookupHelper.MMJ(1920)) && (string)permission[LookupHelper.MMJ(1920)] == LookupHelper.MMJ(1932) && permission.ContainsKey(LookupHelper.MMJ(1948)) && (string)permission[LookupHelper.MMJ(1948)] == LookupHelper.MMJ(1960))
                    {
                        // If an entry matches but _properties holds neither link key, the loop
                        // moves on to later entries and may end by creating another permission.
                        if (_properties.ContainsKey(LookupHelper.MMJ(1976)))
                        {
                            return (string)_properties[LookupHelper.MMJ(1976)];
                        }

                        if (_properties.ContainsKey(LookupHelper.MMJ(1788)))
                        {
                            return (string)_properties[LookupHelper.MMJ(1788)];
                        }
                    }
                }

                body = LookupHelper.MMJ(2008);
                client.Headers.Add(HttpRequestHeader.ContentType, LookupHelper.MMJ(2084));

                response = client.UploadString(LookupHelper.MMJ(1380) + base.Id + LookupHelper.MMJ(1850) + (base.CloudProvider as CloudClientGoogleDrive.CloudProviderGoogleDrive).c9(), LookupHelper.MMJ(1746), body);
                permission = serializer.Deserialize<Dictionary<string, object>>(response);

                if (permission.ContainsKey(LookupHelper.MMJ(1920)) && (string)permission[LookupHelper.MMJ(1920)] == LookupHelper.MMJ(1932) && permission.ContainsKey(LookupHelper.MMJ(1948)) && (string)permission[LookupHelper.MMJ(1948)] == LookupHelper.MMJ(1960))
                {
                    if (_properties.ContainsKey(LookupHelper.MMJ(1976)))
                    {
                        return (string)_properties[LookupHelper.MMJ(1976)];
                    }

                    if (_properties.ContainsKey(LookupHelper.MMJ(1788)))
                    {
                        return (string)_properties[LookupHelper.MMJ(1788)];
                    }
                }
            }
            catch
            {
                // Any failure gives an empty string rather than an exception.
                return "";
            }

            // Also reached when the new permission does not pass the test, or _properties holds
            // neither link key.
            return "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsExcludedFolder(KeyValuePair<string, object> keyValue)
        {
            // True when the key is MMJ(3062) and the nested dictionary holds true under MMJ(3078).
            // A nested value that is not a dictionary, a missing MMJ(3078) key, or a non-bool
            // value throws.
            return keyValue.Key == LookupHelper.MMJ(3062) && (bool)((Dictionary<string, object>)keyValue.Value)[LookupHelper.MMJ(3078)];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsExcludedFile(KeyValuePair<string, object> keyValue)
        {
            // Applies the same test as IsExcludedFolder, to the entries that AddItem treats as
            // files.
            return keyValue.Key == LookupHelper.MMJ(3062) && (bool)((Dictionary<string, object>)keyValue.Value)[LookupHelper.MMJ(3078)];
        }
    }
}
