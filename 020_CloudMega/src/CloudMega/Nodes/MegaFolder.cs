/*
 * Represents a folder on the Mega cloud service as an in-memory tree decoded from the provider's
 * node listing. Constructors either take node lookups that are already indexed or call Refresh,
 * which fetches the listing, lets the provider reload its shared key map, indexes the nodes and
 * passes them to LoadFromIndexedNodes. That method loads this folder's own node through LoadNode,
 * which decrypts the node key and then the attributes to recover the name, and then builds child
 * folders and files recursively. Rename, Move, Copy, CreateSubfolder and Delete each send one
 * request through the provider and then update the in-memory tree to match.
 */
using CloudClient.Export;
using CloudClient.Model;
using CloudMega;
using Protection;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace CloudMega.Nodes
{
    internal class MegaFolder : ICloudFolder
    {
        /// <summary>
        /// Set only by the captioned root constructor; LoadNode appends it to the name of a node
        /// that has no parent.
        /// </summary>
        private string rootCaption;
        private List<ICloudFile> cachedFiles;
        /// <summary>
        /// Raw node dictionary most recently passed to LoadNode.
        /// </summary>
        private Dictionary<string, object> nodeData;
        /// <summary>
        /// Key text taken from the node's key field. Only the first LoadNode that finds a key
        /// assigns it, and Rename and Copy send it back unchanged.
        /// </summary>
        private string encryptedKey;
        /// <summary>
        /// Base64 attribute blob exactly as received; Copy sends it unchanged, without
        /// re-encrypting.
        /// </summary>
        private string encryptedAttributes;
        /// <summary>
        /// Decrypted node key; Rename uses it to encrypt the new attributes.
        /// </summary>
        private byte[] nodeKey;

        /// <summary>
        /// Builds a top-level folder with no parent from pre-indexed nodes. Element 0 of
        /// indexedNodes is a lookup by node id and element 1 is a lookup by parent id, as
        /// LoadFromIndexedNodes reads them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MegaFolder(
          string id,
          string caption,
          CloudProviderMega provider,
          List<ILookup<string, object>> indexedNodes)
        {
            _Parent = null;
            this.CloudProvider = (ICloudProvider)provider;
            this.Id = id;
            this.rootCaption = caption;
            this.SubDirectories = new List<ICloudFolder>();
            this.Files = new List<ICloudFile>();
            this.LoadFromIndexedNodes(indexedNodes);
        }

        /// <summary>
        /// Builds a folder by fetching the listing through Refresh; SubDirectories and Files are
        /// assigned inside ParseFolderResponse, so they stay null if the request fails before that
        /// point.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MegaFolder(string id, CloudProviderMega provider)
        {
            _Parent = null;
            this.CloudProvider = (ICloudProvider)provider;
            this.Id = id;
            this.Refresh();
        }

        /// <summary>
        /// Child constructor. The parent must be a MegaFolder, because its provider is shared by
        /// cast; any other parent type throws InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MegaFolder(
          string id,
          List<ILookup<string, object>> indexedNodes,
          ICloudFolder parent)
        {
            _Parent = parent;
            this.Id = id;
            this.CloudProvider = ((MegaFolder)parent).CloudProvider;
            this.SubDirectories = new List<ICloudFolder>();
            this.Files = new List<ICloudFile>();
            this.LoadFromIndexedNodes(indexedNodes);
        }

        public override string FullPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // A folder with a Parent_Id but no parent object creates its parent on demand.
                // That triggers a Refresh request for it, and each ancestor does the same in turn,
                // so the first call can cost one request per level. The result is cached in
                // _Parent.
                if (this._Parent == null && this.Parent_Id != null && this.Parent_Id != "")
                {
                    this._Parent = new MegaFolder(this.Parent_Id, (CloudProviderMega)this.CloudProvider);
                }
                if (this._Parent != null)
                    return this._Parent.FullPath + StringTable.Get(2470) + this.Name;
                return this.Name;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadNode(Dictionary<string, object> d)
        {
            this.nodeData = d;
            // The dictionary must contain the id, parent id, timestamp and attribute keys; casting
            // a missing or differently typed entry throws, and LoadFromIndexedNodes catches that
            // for child nodes.
            this.Id = (string)d[StringTable.Get(2476)];
            this.Parent_Id = (string)d[StringTable.Get(2482)];
            int timestamp = (int)d[StringTable.Get(2488)];
            this.CreatedTime = MegaUtil.FromUnixTime(timestamp);
            this.UpdatedTime = MegaUtil.FromUnixTime(timestamp);
            this.encryptedAttributes = (string)d[StringTable.Get(2508)];
            if (d.ContainsKey(StringTable.Get(2496)))
            {
                string key = (string)d[StringTable.Get(2496)];
                // Only the part of the key field before the first separator is kept.
                if (key.Contains(StringTable.Get(2470)))
                {
                    key = key.Substring(0, key.IndexOf(StringTable.Get(2470)));
                }
                // Drops everything up to the first colon, leaving the key part; the text before
                // the colon is treated as the owner handle.
                key = key.Substring(((string)d[StringTable.Get(2496)]).IndexOf(':') + 1);
                string ownerHandle;
                // With no key text after the colon the owner handle stays empty, so the master key
                // is used as it is.
                if (key.Length == 0)
                    ownerHandle = "";
                else
                    ownerHandle = ((string)d[StringTable.Get(2496)]).Substring(0, ((string)d[StringTable.Get(2496)]).IndexOf(':'));
                string userHandle = (string)d[StringTable.Get(2502)];
                byte[] providerMasterKey = ((CloudProviderMega)this.CloudProvider).GetMasterKey();
                // For a node owned by another user, the key is decrypted with that user's shared
                // key. A missing map entry forces a single reload and retry; if the entry is still
                // missing, the plain master key is used.
                if (ownerHandle.Length > 0 && ownerHandle != userHandle)
                {
                    bool flag = false;
                    string sharedKey;
                    if (((CloudProviderMega)this.CloudProvider).SharedKeyMap.TryGetValue(ownerHandle, out sharedKey))
                    {
                        flag = true;
                    }
                    else
                    {
                        ((CloudProviderMega)this.CloudProvider).ForceReloadSharedKeyMap();
                        if (((CloudProviderMega)this.CloudProvider).SharedKeyMap.TryGetValue(ownerHandle, out sharedKey))
                            flag = true;
                    }
                    if (flag)
                        providerMasterKey = MegaCrypto.DecryptKey(sharedKey, providerMasterKey);
                }
                this.nodeKey = MegaCrypto.DecryptKey(key, providerMasterKey);
                string s = MegaCrypto.DecryptAttributes(MegaUtil.Base64Decode(this.encryptedAttributes), this.nodeKey);
                // The name is pulled from the decrypted attribute string with a regex match and
                // substitution.
                this.Name = Regex.Match(s, StringTable.Get(3096)).Result(StringTable.Get(2448));
                // Assigned only once, so a later LoadNode call, such as one from a Rename
                // response, keeps the key text first loaded.
                if (this.encryptedKey == null)
                    this.encryptedKey = key;
            }
            else
            {
                // A node without a key field cannot be decrypted; it gets an empty key and a fixed
                // name.
                this.encryptedKey = "";
                this.Name = StringTable.Get(3152);
            }
            if (d.ContainsKey(StringTable.Get(2588)))
                this.Size = long.Parse(d[StringTable.Get(2588)].ToString());
            // For a root node, a caption passed to the constructor is wrapped and appended to the
            // name; otherwise the name is copied from the provider's root folder with the same id,
            // if one exists.
            if (this.Parent_Id == null || this.Parent_Id.Length == 0)
            {
                if (this.rootCaption != null)
                {
                    this.Name = this.Name + StringTable.Get(3164) + this.rootCaption + StringTable.Get(3172);
                }
                else
                {
                    ICloudFolder byId = ((CloudProviderMega)this.CloudProvider).FindRootFolder(this.Id);
                    if (byId != null)
                        this.Name = byId.Name;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadFromIndexedNodes(List<ILookup<string, object>> indexedNodes)
        {
            List<ICloudFolder> iCloudFolderList = new List<ICloudFolder>();
            List<ICloudFile> iCloudFileList1 = new List<ICloudFile>();
            ILookup<string, object> indexed1 = indexedNodes[0];
            ILookup<string, object> indexed2 = indexedNodes[1];
            // An empty Id selects the first group whose first node has type 2. LoadNode then
            // overwrites Id with that node's real id, so the child lookup below uses it.
            if (this.Id.Length == 0)
            {
                this.LoadNode(indexed1.First((Func<IGrouping<string, object>, bool>)(a => (int)(a.First() as Dictionary<string, object>)[StringTable.Get(3178)] == 2)).First<object>() as Dictionary<string, object>);
            }
            else
            {
                // First throws if the id is missing from the lookup; the constructors let that
                // exception propagate.
                object obj1 = indexed1[this.Id].First<object>();
                Dictionary<string, object> dictionary1 = (Dictionary<string, object>)obj1;
                this.LoadNode(dictionary1);
            }
            // Walks the children of this id by parent id. Type 1 becomes a subfolder, built
            // recursively so the whole subtree loads at once, and type 0 becomes a file. Other
            // types are ignored, and a child that fails to build is logged and skipped.
            foreach (object obj2 in indexed2[this.Id])
            {
                Dictionary<string, object> dictionary1 = (Dictionary<string, object>)obj2;
                int nodeType = (int)dictionary1[StringTable.Get(3178)];
                string childId = (string)dictionary1[StringTable.Get(2476)];
                if (nodeType == 1)
                {
                    try
                    {
                        iCloudFolderList.Add((ICloudFolder)new MegaFolder(childId, indexedNodes, (ICloudFolder)this));
                        continue;
                    }
                    catch
                    {
                        Log.Instance.DoLog(Log.LogImportance.Error, StringTable.Get(3184));
                        continue;
                    }
                }
                if (nodeType == 0)
                {
                    try
                    {
                        MegaFile megaFile = new MegaFile(dictionary1, (ICloudFolder)this);
                        iCloudFileList1.Add((ICloudFile)megaFile);
                    }
                    catch
                    {
                        Log.Instance.DoLog(Log.LogImportance.Error, StringTable.Get(3240));
                    }
                }
            }
            // The lists are replaced only after every child has been processed.
            this.SetSubDirectories(iCloudFolderList);
            this.SetFiles(iCloudFileList1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ParseFolderResponse(string d)
        {
            // The lists are cleared first, so a failure later in parsing leaves this folder empty.
            this.SubDirectories = new List<ICloudFolder>();
            this.Files = new List<ICloudFile>();
            JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
            javaScriptSerializer.MaxJsonLength = int.MaxValue;
            object obj = javaScriptSerializer.DeserializeObject(d);
            // The response must be a JSON array whose first element is an object.
            Dictionary<string, object> dictionary1 = ((object[])obj)[0] as Dictionary<string, object>;
            ((CloudProviderMega)this.CloudProvider).ReloadSharedKeyMap(dictionary1);
            // The node array inside the response is indexed by the provider into the two lookups
            // that LoadFromIndexedNodes expects.
            object[] indexedObjects = (object[])dictionary1[StringTable.Get(3292)];
            this.LoadFromIndexedNodes(CloudProviderMega.IndexNodes(indexedObjects));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Refresh()
        {
            try
            {
                string request;
                if (this.Id.Length == 0)
                    request = StringTable.Get(3298);
                else
                    request = StringTable.Get(3298);
                string d = ((CloudProviderMega)this.CloudProvider).DoMegaRequest(request);
                this.ParseFolderResponse(d);
            }
            catch
            {
                // Any failure in the request or in parsing is logged with the folder name and
                // reported as false instead of thrown.
                Log.Instance.DoLog(Log.LogImportance.Error, StringTable.Get(3348) + (this.Name != null ? this.Name : ""));
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Rename(string newName)
        {
            // A folder without a parent object, such as a root, is never renamed.
            if (this._Parent == null)
                return false;
            try
            {
                // New attributes are built around the raw name and encrypted with this node's own
                // key, so the node key itself does not change.
                string str1 = StringTable.Get(2594) + newName + StringTable.Get(2620);
                byte[] data = MegaCrypto.EncryptAttributes(str1, this.nodeKey);
                string url = StringTable.Get(2628) + this.Id + StringTable.Get(2662) + MegaUtil.Base64Encode(data) + StringTable.Get(2688) + this.encryptedKey + StringTable.Get(2712);
                string response = ((CloudProviderMega)this.CloudProvider).DoMegaRequest(url);
                // A response starting with either error prefix counts as a failure.
                if (response.StartsWith(StringTable.Get(560)) || response.StartsWith(StringTable.Get(2386)))
                    return false;
                JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
                javaScriptSerializer.MaxJsonLength = int.MaxValue;
                object obj = javaScriptSerializer.DeserializeObject(response);
                Dictionary<string, object> d1 = ((object[])obj)[0] as Dictionary<string, object>;
                // If the response contains a node object, the node is reloaded from it; otherwise
                // only the local name is updated.
                if (d1 != null)
                    this.LoadNode(d1);
                else
                    this.Name = newName;
                return true;
            }
            catch
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Move(ICloudFolder destination)
        {
            // A folder without a parent object is never moved, and moving to the current parent
            // (the same object reference) is refused without a request.
            if (this._Parent == null)
                return false;
            if (ReferenceEquals(destination, this.Parent))
                return false;
            try
            {
                string url = StringTable.Get(2758) + this.Id + StringTable.Get(2792) + destination.Id + StringTable.Get(2376);
                string cmdResponse = ((CloudProviderMega)this.CloudProvider).DoMegaRequest(url);
                if (cmdResponse.StartsWith(StringTable.Get(560)))
                    return false;
                // After the service accepts the move, the folder is moved from the old parent's
                // list to the destination's list so the local tree matches.
                if (this._Parent != null && this._Parent.SubDirectories != null)
                    this._Parent.SubDirectories.Remove((ICloudFolder)this);
                this._Parent = destination;
                if (destination.SubDirectories != null)
                    destination.SubDirectories.Add((ICloudFolder)this);
                return true;
            }
            catch
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CreateSubfolder(string name)
        {
            // An existing subfolder with the same name counts as success and sends no request.
            if (this.GetSubfolderByName(name) != null)
                return true;
            try
            {
                string attributes = StringTable.Get(2594) + name + StringTable.Get(2620);
                // The new folder gets a fresh random key. The attributes are encrypted with that
                // key, and the key is encrypted with the master key, so LoadNode can later decrypt
                // it without a shared key.
                byte[] key = MegaCrypto.CreateRandomKey();
                byte[] data1 = MegaCrypto.EncryptNodeAttributes(attributes, key);
                byte[] data2 = MegaCrypto.EncryptKey(key, ((CloudProviderMega)this.CloudProvider).GetMasterKey());
                string url2 = StringTable.Get(2878) + this.Id + StringTable.Get(3410) + MegaUtil.Base64Encode(data1) + StringTable.Get(3486) + MegaUtil.Base64Encode(data2) + StringTable.Get(3506);
                string cmdResponse = ((CloudProviderMega)this.CloudProvider).DoMegaRequest(url2);
                if (cmdResponse.StartsWith(StringTable.Get(560)))
                    return false;
                JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
                javaScriptSerializer.MaxJsonLength = int.MaxValue;
                object obj = javaScriptSerializer.DeserializeObject(cmdResponse);
                Dictionary<string, object> node = ((object[])obj)[0] as Dictionary<string, object>;
                // The created node is the first entry of the node array inside the first response
                // element.
                node = ((object[])node[StringTable.Get(3292)])[0] as Dictionary<string, object>;
                if ((int)node[StringTable.Get(3178)] == 1)
                {
                    // The folder is built from a one-node index, so it starts with no children.
                    MegaFolder folder = new MegaFolder((string)node[StringTable.Get(2476)], CloudProviderMega.IndexNodes(new object[1]
                    {
                        (object) node
                    }), (ICloudFolder)this);
                    this.SubDirectories.Add((ICloudFolder)folder);
                }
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
            // A folder without a parent object is never deleted; after a successful delete it is
            // removed from its parent's list.
            if (this._Parent == null)
                return false;
            try
            {
                string d = StringTable.Get(2724) + this.Id + StringTable.Get(2376);
                string resp = ((CloudProviderMega)this.CloudProvider).DoMegaRequest(d);
                if (resp.StartsWith(StringTable.Get(560)))
                    return false;
                if (this._Parent != null && this._Parent.SubDirectories != null)
                    this._Parent.SubDirectories.Remove((ICloudFolder)this);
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
            // True when GetSubfolderByName finds a match in the loaded list; no request is sent.
            var subfolderByName = GetSubfolderByName(name);
            return subfolderByName != null;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool HasFile(string name)
        {
            // True when GetFileByName finds a match in the loaded list; no request is sent.
            var fileByName = GetFileByName(name);
            return fileByName != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Copy(ICloudFolder destination)
        {
            try
            {
                // The copy request nests a descriptor of this node, with its stored encrypted
                // attributes and key, inside a request aimed at the destination id.
                string url1 = StringTable.Get(2810) + this.Id + StringTable.Get(3522) + this.encryptedAttributes + StringTable.Get(2858) + this.encryptedKey + StringTable.Get(2376);
                string url2 = StringTable.Get(2878) + destination.Id + StringTable.Get(2912) + url1 + StringTable.Get(2928);
                string cmdResponse = ((CloudProviderMega)this.CloudProvider).DoMegaRequest(url2);
                if (cmdResponse.StartsWith(StringTable.Get(560)) || cmdResponse.StartsWith(StringTable.Get(2386)))
                    return false;
                // The destination reloads its listing to show the copied node, since the response
                // itself is not parsed for it.
                destination.Refresh();
                return true;
            }
            catch
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IUploader CreateUploader(Stream stream, string fileName, long length, DateTime createdTime, DateTime modifiedTime, string tag = "")
        {
            // A folder whose listing never loaded tries a Refresh before the uploader is created,
            // because the uploader works from this folder.
            if (this.Files == null)
                this.Refresh();
            MegaUploader megaUploader = new MegaUploader(this, stream, fileName, length, createdTime, modifiedTime);
            return megaUploader;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OpenInWebBrowser()
        {
            try
            {
                // Any exception from starting the process is swallowed.
                Process.Start(StringTable.Get(2936));
            }
            catch
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetShareLink()
        {
            return "";
        }
    }
}
