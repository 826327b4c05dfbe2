/*
 * Represents a folder on a remote server whose identity is a server-relative path held in Id, with
 * its contents fetched as an XML listing through WebClient requests sent to the provider's Server
 * plus that Id. Refresh sends one request and walks every entry of the reply. The entry matching
 * this folder's own Id reloads this object's fields, and every other entry becomes a child
 * WebDavFolder or WebDavFile, which LoadFromXml fills. Rename, Move, Copy, Delete and
 * CreateSubfolder each send one request, with the method and headers taken from the string table,
 * and then adjust the local tree (Id, Parent_Id, _Parent), with UpdatePaths rewriting descendant
 * Ids. String table entry 10 serves as the path separator throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CloudClient.Model;
using System.Xml;
using System.Net;
using System.IO;
using CloudClient.Export;
using System.Diagnostics;
using System.Web;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace CloudWebDavItems
{
    class WebDavFolder : ICloudFolder
    {
        /// <summary>
        /// Set only by the first constructor; when LoadFromXml later runs for a folder with no
        /// parent, this label is wrapped around the name and the provider's root lookup is skipped.
        /// </summary>
        string _rootLabel;

        List<CloudClient.Model.ICloudFile> _files;

        System.Collections.Generic.Dictionary<System.String, System.Object> _properties;

        /// <summary>
        /// Builds the folder without contacting the server, so Name, Parent_Id, size and dates stay
        /// unset until a Refresh loads them from the server's entry for this Id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WebDavFolder(string id, string rootLabel, CloudWebDav.CloudProviderWebDav provider)
        {
            AppGuard.Runtime.Initialize();
            _Parent = null;
            CloudProvider = provider;
            Id = id;
            _rootLabel = rootLabel;
        }

        /// <summary>
        /// Fetches the listing at once, so Name and dates come from the server's own entry; if that
        /// request fails Refresh only logs it and the object stays partly filled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WebDavFolder(string id, CloudWebDav.CloudProviderWebDav provider)
        {
            AppGuard.Runtime.Initialize();
            _Parent = null;
            CloudProvider = provider;
            Id = id;
            Refresh();
        }

        /// <summary>
        /// Builds a child from one entry of a parent's listing; Parent_Id taken from the parent is
        /// then recomputed by LoadFromXml from the entry's own Id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WebDavFolder(XmlNode node, ICloudFolder parent)
        {
            AppGuard.Runtime.Initialize();
            _Parent = parent;
            Parent_Id = parent.Id;
            CloudProvider = parent.CloudProvider;

            LoadFromXml(node);
        }

        /// <summary>
        /// Builds a folder from an entry without a parent object; FullPath creates the parent later
        /// from Parent_Id if one is needed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WebDavFolder(XmlNode node, CloudWebDav.CloudProviderWebDav provider)
        {
            AppGuard.Runtime.Initialize();
            _Parent = null;
            CloudProvider = provider;

            LoadFromXml(node);
        }

        /// <summary>
        /// Joins the parent's FullPath, the separator and Name, so walking up creates each missing
        /// ancestor through the fetching constructor (one request each) and caches it in _Parent. A
        /// root whose Name equals the separator yields an empty string, so a child's path starts
        /// with a single separator.
        /// </summary>
        public override string FullPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (_Parent == null && Parent_Id != null)
                {
                    _Parent = new WebDavFolder(Parent_Id, (CloudWebDav.CloudProviderWebDav) CloudProvider);
                }

                if (_Parent != null)
                {
                    return _Parent.FullPath + StringTable.Reader.Get(10) + Name;
                }
                else if (Name == StringTable.Reader.Get(10))
                {
                    return "";
                }
                else
                {
                    return Name;
                }
            }
        }

        /// <summary>
        /// Fills Id, Parent_Id, Name, Size and the dates from one reply entry; the whole body runs
        /// only when string table flag 4 is enabled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadFromXml(XmlNode node)
        {
            if (StringTable.Reader.IsEnabled(4))
            {
                XmlNamespaceManager namespaces = new XmlNamespaceManager(node.OwnerDocument.NameTable);
                // Registers the prefix used by the queries below; the manager is built on the
                // entry's owning document's name table, which is needed for the queries to match.
                namespaces.AddNamespace(StringTable.Reader.Get(16), StringTable.Reader.Get(22));
                XmlNode hrefNode = node.SelectSingleNode(StringTable.Reader.Get(34), namespaces);
                // The provider maps the href to an Id, and a separator is appended if missing, so
                // every folder Id ends with one; an entry without an href node throws here.
                Id = ((CloudWebDav.CloudProviderWebDav) CloudProvider).GetIdFromHref(hrefNode.InnerText);
                if (!Id.EndsWith(StringTable.Reader.Get(10)))
                {
                    Id += StringTable.Reader.Get(10);
                }

                if (Id == StringTable.Reader.Get(10))
                {
                    Parent_Id = null;
                }    
                else
                {
                    // Parent_Id keeps everything up to and including the last separator once the
                    // trailing one is dropped. Example, writing the separator as S: Id "SaSbS"
                    // becomes "SaSb", its last S is at index 2, so Parent_Id is "SaS".
                    string parentPath = Id;
                    if (Id.EndsWith(StringTable.Reader.Get(10)))
                    {
                        parentPath = Id.Substring(0, Id.Length - 1);
                    }

                    Parent_Id = parentPath.Substring(0, parentPath.LastIndexOf(StringTable.Reader.Get(10)) + 1);
                }

                XmlNode nameNode = node.SelectSingleNode(StringTable.Reader.Get(50), namespaces);
                // The name comes from the Id's last segment when the provider asks for it or when
                // the entry has no name node or an empty one; otherwise it comes from the name
                // node.
                if (((CloudWebDav.CloudProviderWebDav) CloudProvider).UseIdForName || nameNode == null || string.IsNullOrEmpty(nameNode.InnerText))
                {
                    string path = Id;
                    if (path.EndsWith(StringTable.Reader.Get(10)))
                    {
                        path = path.Substring(0, path.Length - 1);
                    }
                    // The check uses the separator, but the cut uses '/'; if the path has no '/',
                    // LastIndexOf returns -1 and the whole path is kept.
                    if (path.Contains(StringTable.Reader.Get(10)))
                    {
                        Name = path.Substring(path.LastIndexOf('/') + 1);
                    }
                    else
                    {
                        Name = path;
                    }
                }
                else
                {
                    Name = nameNode.InnerText;
                    if (Name.StartsWith(StringTable.Reader.Get(10)))
                    {
                        Name = Name.Substring(1);
                    }
                }

                // Both branches are URL-decoded here, so escape sequences and '+' in a name become
                // plain characters.
                Name = HttpUtility.UrlDecode(Name);

                XmlNode sizeNode = node.SelectSingleNode(StringTable.Reader.Get(86), namespaces);
                if (sizeNode != null)
                {
                    string sizeText = sizeNode.InnerText;
                    long size;
                    // A size that does not parse leaves size at 0, and Size is then set to 0
                    // rather than left as before.
                    long.TryParse(sizeText, out size);
                    Size = size;
                }

                // A second query is tried only when the first finds nothing, and the one value
                // found sets both created and updated time.
                XmlNode dateNode = node.SelectSingleNode(StringTable.Reader.Get(132), namespaces);
                if (dateNode == null)
                {
                    dateNode = node.SelectSingleNode(StringTable.Reader.Get(294), namespaces);
                }

                if (dateNode != null)
                {
                    string dateText = dateNode.InnerText;
                    DateTime date;
                    // RoundtripKind keeps any offset or UTC marker in the text; a failed parse
                    // yields DateTime.MinValue, which is still stored.
                    System.DateTime.TryParse(dateText, null, DateTimeStyles.RoundtripKind, out date);
                    CreatedTime = date;
                    UpdatedTime = date;
                }

                // A folder with no parent path is a root, and its display name is adjusted below.
                if (Parent_Id == null || Parent_Id.Length == 0)
                {
                    if (_rootLabel != null)
                    {
                        Name = Name + StringTable.Reader.Get(330) + _rootLabel + StringTable.Reader.Get(338);
                        return;
                    }
                    // Without a label, a root takes the name of the provider's matching root
                    // folder if one is found, and otherwise keeps the name set above.
                    ICloudFolder rootFolder = ((CloudWebDav.CloudProviderWebDav) CloudProvider).FindRootFolder(Id);
                    if (rootFolder != null)
                    {
                        Name = rootFolder.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Sends one request with an empty body for this folder's Id and rebuilds both child lists
        /// from the XML reply. Any exception from the network, the XML or a child constructor is
        /// logged with the folder name and gives false. Because the lists are only replaced at the
        /// end, a failure leaves the previous lists in place.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Refresh()
        {
            try
            {
                // Expect100Continue is a process-wide ServicePointManager setting, so this affects
                // every later request in the process.
                ServicePointManager.Expect100Continue = false;
                using (WebClient client = new WebClient())
                {
                    client.Credentials = ((CloudWebDav.CloudProviderWebDav) CloudProvider).GetCredentials();
                    client.Headers.Add(StringTable.Reader.Get(344), StringTable.Reader.Get(358));
                    client.Headers.Add(StringTable.Reader.Get(200), StringTable.Reader.Get(216));
                    WebDavFolder lockTarget;
                    // The lock covers the request and the parsing, so two Refresh calls on one
                    // folder cannot interleave their list updates; CreateUploader takes the same
                    // lock and re-enters it here.
                    lock (lockTarget = this)
                    {
                        client.Encoding = System.Text.Encoding.UTF8;
                        string response = client.UploadString(((CloudWebDav.CloudProviderWebDav) CloudProvider).Server + Id, StringTable.Reader.Get(364), "");

                        List<CloudClient.Model.ICloudFile> files = new List<CloudClient.Model.ICloudFile>();
                        List<CloudClient.Model.ICloudFolder> folders = new List<CloudClient.Model.ICloudFolder>();

                        XmlDocument document = new XmlDocument();
                        XmlNamespaceManager namespaces = new XmlNamespaceManager(document.NameTable);
                        namespaces.AddNamespace(StringTable.Reader.Get(16), StringTable.Reader.Get(22));

                        document.LoadXml(response);
                        XmlNodeList nodes = document.SelectNodes(StringTable.Reader.Get(384), namespaces);
                        foreach (XmlNode node in nodes)
                        {
                            XmlNode hrefNode = node.SelectSingleNode(StringTable.Reader.Get(34), namespaces);
                            string itemId = ((CloudWebDav.CloudProviderWebDav) CloudProvider).GetIdFromHref(hrefNode.InnerText);
                            // An entry is this folder itself when its Id matches with or without
                            // the trailing separator; that entry refreshes this object's own
                            // fields instead of becoming a child.
                            bool isSelf = Id == itemId || Id == itemId + StringTable.Reader.Get(10);
                            if (isSelf)
                            {
                                LoadFromXml(node);
                            }
                            else
                            {
                                XmlNode typeNode = node.SelectSingleNode(StringTable.Reader.Get(412), namespaces);
                                // An entry counts as a folder only when its type node's inner XML
                                // contains the string table entry 450; any other entry, including
                                // one with no type node, becomes a file.
                                bool isFolder = typeNode != null && typeNode.InnerXml.Contains(StringTable.Reader.Get(450));
                                if (isFolder)
                                {
                                    WebDavFolder folder = new WebDavFolder(node, this);
                                    folders.Add(folder);
                                }
                                else
                                {
                                    WebDavFile file = new WebDavFile(node, this);
                                    files.Add(file);
                                }
                            }
                        }

                        // The lists are swapped in only after every entry parsed, so callers never
                        // see a half-built listing.
                        SetSubDirectories(folders);
                        SetFiles(files);
                    }
                }
                return true;
            }
            catch
            {
                Log.Instance.DoLog(Log.LogImportance.Warning, StringTable.Reader.Get(474) + (Name != null ? Name : ""));
            }
            return false;
        }

        /// <summary>
        /// Recomputes Parent_Id and Id from Parent's Id plus the escaped Name and a trailing
        /// separator, then recurses into loaded files and subfolders so the whole loaded subtree
        /// follows a rename or move. Null lists are skipped, and nothing happens unless flag 8 is
        /// enabled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void UpdatePaths()
        {
            if (StringTable.Reader.IsEnabled(8))
            {
                Parent_Id = Parent.Id;
                Id = Parent.Id + Uri.EscapeUriString(Name) + StringTable.Reader.Get(10);
                if (Files != null)
                    foreach (WebDavFile file in Files)
                    {
                        file.UpdatePaths();
                    }
                if (SubDirectories != null)
                    foreach (WebDavFolder folder in SubDirectories)
                    {
                        folder.UpdatePaths();
                    }
            }
        }

        /// <summary>
        /// Refuses folders without a parent object. The new Id swaps the last segment for the
        /// escaped new name. Example, separator as S: Id "SaSbS" loses its last character to
        /// "SaSb", the cut at index 2 keeps "Sa", and S plus "new" gives "SaSnew".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Rename(string newName)
        {
            if (_Parent == null)
            {
                return false;
            }
            using (WebClient client = new WebClient())
            {
                try
                {
                    string newId = Id.Remove(Id.Length - 1);
                    newId = newId.Substring(0, newId.LastIndexOf(StringTable.Reader.Get(10))) + StringTable.Reader.Get(10) + Uri.EscapeUriString(newName);
                    ServicePointManager.Expect100Continue = false;
                    client.Credentials = ((CloudWebDav.CloudProviderWebDav) CloudProvider).GetCredentials();
                    // The destination header holds the server root plus the new Id, while the
                    // request itself goes to Server plus the old Id.
                    client.Headers.Add(StringTable.Reader.Get(174), ((CloudWebDav.CloudProviderWebDav) CloudProvider).GetServerRoot() + newId);
                    client.Headers.Add(StringTable.Reader.Get(200), StringTable.Reader.Get(216));
                    client.Headers.Add(StringTable.Reader.Get(226), StringTable.Reader.Get(248));
                    client.UploadString(((CloudWebDav.CloudProviderWebDav) CloudProvider).Server + Id, StringTable.Reader.Get(254), "");

                    // Local state changes only after the server accepts the request; UpdatePaths
                    // then rewrites this Id from the parent and carries the change to descendants.
                    Name = newName;
                    Id = newId + StringTable.Reader.Get(10);
                    UpdatePaths();

                    return true;
                }
                catch
                {
                    // Any failure, including a bad Id with no separator, returns false with local
                    // state unchanged.
                    return false;
                }
            }
        }

        /// <summary>
        /// Refuses a root folder and a move into the current parent. newId here has no trailing
        /// separator; UpdatePaths adds one when flag 8 is enabled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Move(ICloudFolder destination)
        {
            if (_Parent == null)
            {
                return false;
            }
            if (destination == Parent)
            {
                return false;
            }
            using (WebClient client = new WebClient())
            {
                try
                {
                    string newId = destination.Id + Uri.EscapeUriString(Name);
                    ServicePointManager.Expect100Continue = false;
                    client.Credentials = ((CloudWebDav.CloudProviderWebDav) CloudProvider).GetCredentials();
                    client.Headers.Add(StringTable.Reader.Get(174), ((CloudWebDav.CloudProviderWebDav) CloudProvider).GetServerRoot() + newId);
                    client.Headers.Add(StringTable.Reader.Get(200), StringTable.Reader.Get(216));
                    client.Headers.Add(StringTable.Reader.Get(226), StringTable.Reader.Get(248));
                    client.UploadString(((CloudWebDav.CloudProviderWebDav) CloudProvider).Server + Id, StringTable.Reader.Get(254), "");

                    Id = newId;
                    // After the server accepts the move, this object leaves the old parent's
                    // loaded list and joins the destination's if loaded, so both cached trees
                    // match without a Refresh.
                    if (_Parent != null && _Parent.SubDirectories != null)
                    {
                        _Parent.SubDirectories.Remove(this);
                    }
                    _Parent = destination;
                    Parent_Id = destination.Id;

                    if (destination.SubDirectories != null)
                    {
                        destination.SubDirectories.Add(this);
                    }

                    UpdatePaths();

                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns true without any request when a subfolder of that name is already known. After
        /// the creation request the folder is refreshed, but that result is ignored, so true comes
        /// back even if the reload fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CreateSubfolder(string name)
        {
            if (GetSubfolderByName(name) != null)
            {
                return true;
            }
            using (WebClient client = new WebClient())
            {
                try
                {
                    string newId = Id + Uri.EscapeUriString(name);
                    ServicePointManager.Expect100Continue = false;
                    client.Credentials = ((CloudWebDav.CloudProviderWebDav) CloudProvider).GetCredentials();
                    client.Headers.Add(StringTable.Reader.Get(200), StringTable.Reader.Get(216));
                    client.UploadString(((CloudWebDav.CloudProviderWebDav) CloudProvider).Server + newId, StringTable.Reader.Get(540), "");

                    Refresh();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Refuses root folders. On success the folder is removed from its parent's loaded list;
        /// this object itself is left unchanged.
        /// </summary>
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
                ServicePointManager.Expect100Continue = false;
                client.Credentials = ((CloudWebDav.CloudProviderWebDav) CloudProvider).GetCredentials();
                client.Headers.Add(StringTable.Reader.Get(200), StringTable.Reader.Get(216));
                client.UploadString(((CloudWebDav.CloudProviderWebDav) CloudProvider).Server + Id, StringTable.Reader.Get(266), "");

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
            var folder = GetSubfolderByName(name);
            return folder != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool HasFile(string name)
        {
            var file = GetFileByName(name);
            return file != null;
        }

        /// <summary>
        /// Loads this folder's lists first when either is missing and gives up if that fails. It
        /// then sends one copy request whose destination header is the server root plus the
        /// destination Id plus the escaped Name, and refreshes the destination so the copy shows
        /// there; that refresh's result is ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Copy(ICloudFolder destination)
        {
            try
            {
                //Get sub directories of this directory if they're not available.
                if (Files == null || SubDirectories == null)
                {
                    if (!Refresh())
                    {
                        return false;
                    }
                }

                using (WebClient client = new WebClient())
                {
                    string destinationId = destination.Id;
                    ServicePointManager.Expect100Continue = false;
                    client.Credentials = ((CloudWebDav.CloudProviderWebDav) CloudProvider).GetCredentials();
                    client.Headers.Add(StringTable.Reader.Get(174), ((CloudWebDav.CloudProviderWebDav) CloudProvider).GetServerRoot() + destinationId + Uri.EscapeUriString(Name));
                    client.Headers.Add(StringTable.Reader.Get(200), StringTable.Reader.Get(216));
                    client.Headers.Add(StringTable.Reader.Get(226), StringTable.Reader.Get(248));
                    string sourceUrl = ((CloudWebDav.CloudProviderWebDav) CloudProvider).Server + Id;
                    client.UploadString(sourceUrl, StringTable.Reader.Get(282), "");
                    destination.Refresh();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Ensures the file list is loaded under the instance lock and returns null if that load
        /// fails; the uploader itself is built after the lock is released.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IUploader CreateUploader(Stream stream, string name, long size, DateTime createdTime, DateTime updatedTime, string mimeType = "")
        {
            lock (this)
            {
                if (Files == null)
                {
                    if (!Refresh())
                    {
                        return null;
                    }
                }
            }
            return new WebDavUploader(this, stream, name, size, createdTime, updatedTime);
        }

        /// <summary>
        /// Opens the URL stored under string table entry 554 in _properties; every exception is
        /// swallowed, so the call never reports failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OpenInWebBrowser()
        {
            try
            {
                string url = _properties[StringTable.Reader.Get(554)] as string;
                Process.Start(url);
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// Delegates to the provider, passing this folder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetShareLink()
        {
            return ((CloudWebDav.CloudProviderWebDav)CloudProvider).GetSharedLink(this);
        }
    }
}
