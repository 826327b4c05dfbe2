/*
 * Represents one folder of a Dropbox account as a node in a folder tree and performs folder
 * operations on it through the Dropbox HTTP API. Each request goes through the IdentifierParameter
 * returned by SetupMap, together with the account key the node holds. The JSON replies are parsed
 * into dictionaries and passed to Rebuild, which sets the node's path, name, times, size and
 * shared-folder id. Refresh pages through the folder listing and builds child folder nodes and
 * file items. Rename, move, copy, delete and create call the matching API endpoint, then update
 * the local tree so that ids and parent lists stay consistent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using AirExplorer.Annotations;
using AirExplorer.Composer;
using AirExplorer.Dictionaries;
using AirExplorer.Items;
using AirExplorer.Licensing;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using AirExplorer.Properties;
using Renci.Consumers;
using Renci.Schemes;
using Renci.Writers;

namespace Renci.Instances
{
    /// <summary>
    /// A folder node whose Id is its full display path, such as "/a/b", or "" for the account root
    /// when built without metadata; its parent node is held in _ServiceCode.
    /// </summary>
    class ImporterUtilsInstance : AccountTokenList
    {
        /// <summary>
        /// Label set from the displayName constructor argument and appended in brackets to the name
        /// of a top-level node, as in "Dropbox [work]".
        /// </summary>
        string m_InstanceId = null;
        /// <summary>
        /// Taken from the "url" metadata key on every Rebuild, and reset to null when the key is
        /// absent.
        /// </summary>
        string m_DownloadUrl = null;
        private string m_SharedParentFolderId = null;
        string m_AccountKey;
        /// <summary>
        /// Time of the last Rebuild; Refresh calls Init to re-fetch metadata once this is more than
        /// 50 minutes old.
        /// </summary>
        DateTime _last_update = DateTime.MinValue;

        /// <summary>
        /// True only when Rebuild has seen a "shared_folder_id" key in the metadata.
        /// </summary>
        public override bool TestBatchDescriptor()
        {
            return !string.IsNullOrEmpty(m_SharedParentFolderId);
        }

        public string ForgotContainer()
        {
            return m_InstanceId;
        }
        public string ComputeContainer()
        {
            return m_DownloadUrl;
        }
        public string CancelContainer()
        {
            return m_SharedParentFolderId;
        }
        public string WriteContainer()
        {
            return m_AccountKey;
        }
        internal DateTime ExcludeContainer()
        {
            return _last_update;
        }

        /// <summary>
        /// Copies the five fields from another node; src must be an ImporterUtilsInstance,
        /// otherwise the "as" cast yields null and the first access throws.
        /// </summary>
        public override void RateBatchCreator(PrototypeCode src)
        {
            this.m_InstanceId = (src as ImporterUtilsInstance).ForgotContainer();
            this.m_DownloadUrl = (src as ImporterUtilsInstance).ComputeContainer();
            this.m_SharedParentFolderId = (src as ImporterUtilsInstance).CancelContainer();
            this._last_update = (src as ImporterUtilsInstance).ExcludeContainer();
            this.m_AccountKey = (src as ImporterUtilsInstance).WriteContainer();
        }

        /// <summary>
        /// Builds a node without contacting the server; the displayName goes into m_InstanceId, not
        /// Name.
        /// </summary>
        public ImporterUtilsInstance(string id, string displayName, IdentifierParameter config, string accountKey)
        {
            _ServiceCode = null;
            EnableMap(config);
            Id = id;
            m_InstanceId = displayName;
            m_AccountKey = accountKey;
        }

        /// <summary>
        /// Calls Init, so a non-empty id causes a get_metadata request before the constructor
        /// returns.
        /// </summary>
        public ImporterUtilsInstance(string id, IdentifierParameter config, string accountKey)
        {
            _ServiceCode = null;
            EnableMap(config);
            Id = id;
            m_AccountKey = accountKey;
            Init();
        }

        /// <summary>
        /// Child node built from a listing entry: it takes the account key and the value of
        /// SetupMap from the parent, which must be an ImporterUtilsInstance.
        /// </summary>
        public ImporterUtilsInstance(Dictionary<string, object> metadata, AccountTokenList parent)
        {
            _ServiceCode = parent;
            this.m_AccountKey = (parent as ImporterUtilsInstance).WriteContainer();
            EnableMap(parent.SetupMap());

            Rebuild(metadata);
        }

        public ImporterUtilsInstance(Dictionary<string, object> metadata, IdentifierParameter config, string accountKey)
        {
            _ServiceCode = null;
            EnableMap(config);
            this.m_AccountKey = accountKey;
            Rebuild(metadata);
        }

        /// <summary>
        /// Builds the display path by recursing through the parents, e.g. parent path "Dropbox/a"
        /// with Name "b" gives "Dropbox/a/b". A missing parent is created from the id returned by
        /// AwakeMap, and that constructor runs Init, which may issue a network request.
        /// </summary>
        public override string OrderBatchCreator()
        {
            if (_ServiceCode == null && AwakeMap() != null)
            {
                _ServiceCode = new ImporterUtilsInstance(AwakeMap(), (IdentifierParameter)SetupMap(), m_AccountKey);
            }
            return _ServiceCode != null ? _ServiceCode.OrderBatchCreator() + "/" + Name : Name;
        }

        /// <summary>
        /// The "path_display" and, for every path but "/", the "name" keys are required and throw
        /// if absent. The other keys are optional.
        /// </summary>
        void Rebuild(Dictionary<string, object> metadata)
        {
            this._last_update = DateTime.Now;
            if (metadata.ContainsKey("url"))
            {
                this.m_DownloadUrl = metadata["url"] as string;
            }
            else
            {
                this.m_DownloadUrl = null;
            }

            // For a path "/a/b" the value passed to CalculateMap is "/a". For "/a" it is ""
            // (Substring(0, 0)), and for "/" it is null.
            Id = (string)metadata["path_display"];
            
            if (Id == "/")
            {
                Name = "Dropbox";
                CalculateMap(null);
            }
            else
            {
                Name = (string)metadata["name"];
                CalculateMap(Id.Substring(0, Id.LastIndexOf("/")));
            }

            if (metadata.ContainsKey("server_modified"))
            {
                DateTime dtm;
                DateTime.TryParse((string)metadata["server_modified"], null, System.Globalization.DateTimeStyles.RoundtripKind, out dtm);

                RemoveMock(dtm);


                // The same parse is repeated so that CheckMock gets its own result, just as
                // RemoveMock does.
                DateTime.TryParse((string)metadata["server_modified"], null, System.Globalization.DateTimeStyles.RoundtripKind, out dtm);

                CheckMock(dtm);

            }

            if (metadata.ContainsKey("size"))
            {
                // Size goes through ToString so that any numeric type the deserializer produced
                // parses as long.
                Size = long.Parse(metadata["size"].ToString());
            }

            if (metadata.ContainsKey("shared_folder_id"))
            {
                m_SharedParentFolderId = metadata["shared_folder_id"].ToString();
            }

            // Runs only for a node whose AwakeMap value is null or empty, and gives it either the
            // bracketed label or the name returned by PrepareComposer.
            if (AwakeMap() == null || AwakeMap().Length == 0)
            {
                if (m_InstanceId != null)
                {
                    Name = Name + " [" + m_InstanceId + "]";
                }
                else
                {
                    AccountTokenList parentFolder = ((IdentifierParameter)SetupMap()).PrepareComposer(Id, this.m_AccountKey);
                    if (parentFolder != null)
                    {
                        Name = parentFolder.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Sorts one listing entry by its ".tag" value. "folder" creates a child folder node with
        /// this node as parent, and any other tag creates a TaskTokenList file item. Null lists
        /// default to the node's own children and Files.
        /// </summary>
        PrototypeCode AddItem(Dictionary<string, object> tagmap, List<AccountTokenList> childrenParam = null, List<MapperCode> filesParam = null)
        {
            if (childrenParam == null)
            {
                childrenParam = DestroyMap();
            }
            if (filesParam == null)
            {
                filesParam = Files;
            }

            if ((string)tagmap[".tag"] == "folder")
            {
                ImporterUtilsInstance folder = new ImporterUtilsInstance(tagmap, this);
                // Only the folder list is locked; files are added without a lock.
                lock (childrenParam)
                {
                    childrenParam.Add(folder);
                    return folder;
                }
            }

            TaskTokenList file;
            file = new TaskTokenList(tagmap, this);
            filesParam.Add(file);
            return file;
        }

        /// <summary>
        /// An empty Id is the account root and is named locally without a request. Any other Id is
        /// re-read with files/get_metadata and passed to Rebuild, which also refreshes
        /// _last_update.
        /// </summary>
        void Init()
        {
            if (Id == "")
            {
                Name = "Dropbox";

                if (m_InstanceId == null)
                {
                    AccountTokenList parentFolder = ((IdentifierParameter)SetupMap()).PrepareComposer(Id, this.m_AccountKey);
                    if (parentFolder != null)
                    {
                        Name = parentFolder.Name;
                    }
                }
                else
                {
                    Name = Name + " [" + m_InstanceId + "]";
                }
                CalculateMap(null);
            }
            else
            {
                string res = "";
                string body = "{\"path\": " + IdentifierParameter.QueryComposer(Id) + ",\"include_media_info\": false,\"include_deleted\": false,\"include_has_explicit_shared_members\": false}";
                res = ((IdentifierParameter)SetupMap()).AssetComposer("files/get_metadata", "POST", body, this.m_AccountKey);
                Dictionary<string, object> child = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(res);
                Rebuild(child);
            }
        }

        /// <summary>
        /// Returns true on success. On any exception it logs the message and returns a
        /// SerializerWrapperItem whose ResetMock flag records whether the message contains "409".
        /// </summary>
        public override ServerModelConsumer Refresh()
        {
            string res = "";
            try
            {
                if (this._last_update < DateTime.Now - TimeSpan.FromMinutes(50))
                {
                    Init();
                }

                Dictionary<string, object> result;
                // An empty cursor selects the first files/list_folder call (up to 2000 entries). A
                // non-empty one selects list_folder/continue, and the loop runs until "has_more"
                // is false or no cursor is returned.
                string cursor = "";
                string body = null;
                string srvUrl;
                // The results are collected in local lists and assigned only after the last page,
                // so a failure on any page leaves the existing children and Files unchanged.
                List<AccountTokenList> children = new List<AccountTokenList>();
                List<MapperCode> files = new List<MapperCode>();

                JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                do
                {
                    if (cursor.Length > 0)
                    {
                        body = "{\"cursor\": \"" + cursor + "\"}";
                        srvUrl = "files/list_folder/continue";
                    }
                    else
                    {
                        body = "{\"path\": " + IdentifierParameter.QueryComposer(Id) + ",\"recursive\": false,\"limit\": 2000,\"include_media_info\": false,\"include_deleted\": false,\"include_has_explicit_shared_members\": false}";
                        srvUrl = "files/list_folder";
                    }
                    res = ((IdentifierParameter)SetupMap()).AssetComposer(srvUrl, "POST", body, this.m_AccountKey);
                    result = javaScriptSerializer.Deserialize<Dictionary<string, object>>(res);
                    if (result.ContainsKey("entries"))
                    {
                        foreach (Dictionary<string, object> e in IdentifierParameter.ResolveContainer((ArrayList)result["entries"]))
                        {
                            AddItem(e, children, files);
                        }
                    }
                    if (result.ContainsKey("has_more") && (bool)result["has_more"] && result.ContainsKey("cursor"))
                    {
                        cursor = (string)result["cursor"];
                    }
                    else
                    {
                        cursor = "";
                    }
                }
                while (cursor.Length > 0);

                DisableMap(children);
                Files = files;
            }
            catch (Exception ex)
            {
                BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Status, "Error refreshing Dropbox folder " + ex.Message + " folder:" + (Name == null ? "" : Name));
                SerializerWrapperItem nex = new SerializerWrapperItem(ex.Message);
                nex.ResetMock(ex.Message.Contains("409"));
                return nex;
            }
            return true;
        }
        /// <summary>
        /// Recomputes Id from the parent's Id and this node's Name, then does the same down the
        /// subtree. For example, after "/x/docs" is moved under "/y" it becomes "/y/docs", and a
        /// child folder "a" becomes "/y/docs/a". Files are updated through MapContainer.
        /// </summary>
        internal void GetContainer()
        {
            CalculateMap(PostMap().Id);
            Id = PostMap().Id + "/" + Name;
            if (Files != null)
            {
                foreach (MapperCode file in Files)
                {
                    ((TaskTokenList)file).MapContainer();
                }
            }
            if (DestroyMap() != null)
            {
                foreach (AccountTokenList folder in DestroyMap())
                {
                    ((ImporterUtilsInstance)folder).GetContainer();
                }
            }
        }

        /// <summary>
        /// Refuses nodes without a parent, which includes the root. The new path keeps the parent
        /// part of Id: "/a/old" renamed to "new" becomes "/a/new".
        /// </summary>
        public override ServerModelConsumer Rename(string newName)
        {
            if (_ServiceCode == null)
            {
                return false;
            }
            try
            {
                string newFullPath = Id.Substring(0, Id.LastIndexOf("/")) + "/" + newName;
                
                string body = "{\"from_path\": " + IdentifierParameter.QueryComposer(Id) + ",\"to_path\": " + IdentifierParameter.QueryComposer(newFullPath) + ",\"allow_shared_folder\": true,\"autorename\": false,\"allow_ownership_transfer\": true}";
                string res = ((IdentifierParameter)SetupMap()).AssetComposer("files/move", "POST", body, this.m_AccountKey);
                Dictionary<string, object> responseObject = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(res);
                // Rebuild takes the new path and name from the move reply, and GetContainer then
                // realigns the ids of all descendants.
                Rebuild(responseObject);

                GetContainer();
                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// Returns false for a node without a parent or when the target is already the parent. The
        /// move uses the target node's account key, which is null when the target is not an
        /// ImporterUtilsInstance.
        /// </summary>
        public override ServerModelConsumer GetBatchCreator(AccountTokenList newParent)
        {
            if (_ServiceCode == null)
            {
                return false;
            }
            if ((object)newParent == (object)PostMap())
            {
                return false;
            }
            try
            {
                
                string body = "{\"from_path\": " + IdentifierParameter.QueryComposer(Id) + ",\"to_path\": " + IdentifierParameter.QueryComposer(newParent.Id + "/" + Name) + ",\"allow_shared_folder\": true,\"autorename\": false,\"allow_ownership_transfer\": true}";
                string res = ((IdentifierParameter)SetupMap()).AssetComposer("files/move", "POST", body, (newParent as ImporterUtilsInstance)?.WriteContainer());
                Dictionary<string, object> responseObject = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(res);
                Rebuild(responseObject);
                // The node is moved between the two parents' child lists only where those lists
                // are loaded, so an unloaded list picks up the change on its next Refresh.
                if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
                {
                    _ServiceCode.DestroyMap().Remove(this);
                }

                _ServiceCode = newParent;

                if (newParent.DestroyMap() != null)
                {
                    newParent.DestroyMap().Add(this);
                }

                GetContainer();
                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// If PrintMap returns non-null for the name, no request is made and success is returned.
        /// </summary>
        public override ServerModelConsumer InsertBatchCreator(string folderName)
        {
            if (PrintMap(folderName) != null)
            {
                return true;
            }

            try
            {
                string body = "{\"path\": " + IdentifierParameter.QueryComposer(Id + "/" + folderName) + ",\"autorename\": false}";
                string res = ((IdentifierParameter)SetupMap()).AssetComposer("files/create_folder", "POST", body, this.m_AccountKey);
                Dictionary<string, object> responseObject = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(res);
                // The create_folder reply is forced to carry the folder tag so that AddItem builds
                // a folder node and not a file item.
                if (!responseObject.ContainsKey(".tag"))
                {
                    responseObject[".tag"] = "folder";
                }

                // The new node is added only when this folder's children are already loaded. It
                // gets empty child and file lists, so it counts as loaded and empty without a
                // Refresh.
                ImporterUtilsInstance inserted = DestroyMap() != null ? AddItem(responseObject, null, null) as ImporterUtilsInstance : null;
                if (inserted != null)
                {
                    inserted.DisableMap(new List<AccountTokenList>());
                    inserted.Files = new List<MapperCode>();
                }
                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// The root and other parentless nodes return false. After the files/delete call succeeds,
        /// the node is taken out of its parent's loaded child list.
        /// </summary>
        public override ServerModelConsumer Delete()
        {
            if (_ServiceCode == null)
            {
                return false;
            }
            try
            {
                
                string body = "{\"path\": " + IdentifierParameter.QueryComposer(Id) + "}";
                ((IdentifierParameter)SetupMap()).AssetComposer("files/delete", "POST", body, this.m_AccountKey);
               
                if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
                {
                    _ServiceCode.DestroyMap().Remove(this);
                }
                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// The copy goes to destination.Id + "/" + Name with the destination's account key. The
        /// destination is then refreshed so that the copy appears in its lists.
        /// </summary>
        public override ServerModelConsumer Copy(AccountTokenList destination)
        {
            try
            {
                if (Files == null || DestroyMap() == null)
                {
                    Refresh();
                }
                string body = "{\"from_path\": " + IdentifierParameter.QueryComposer(Id) + ",\"to_path\": " + IdentifierParameter.QueryComposer(destination.Id + "/" + Name) + ",\"allow_shared_folder\": true,\"autorename\": false,\"allow_ownership_transfer\": true}";
                ((IdentifierParameter)SetupMap()).AssetComposer("files/copy", "POST", body, (destination as ImporterUtilsInstance)?.WriteContainer());
                destination.Refresh();
                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// Loads the listing first under a lock on this node. Uploads shorter than 50 MiB
        /// (52,428,800 bytes) go to one of two writers chosen by CountContainer, and larger ones go
        /// to FieldParameter, which also receives batch_info.
        /// </summary>
        public override ProcessErrorDic CompareBatchCreator(Stream src, string dstName, long file_length, DateTime dstModifyTime, DateTime srcModifyTime, string batch_info = "")
        {

            lock (this)
            {
                if (Files == null)
                {
                    Refresh();
                }
            }

            if (file_length < (50 * 1024 * 1024) || !(src.CanSeek) && (file_length < (50 * 1024 * 1024)))
            {
                ProcessErrorDic result;
                if (((IdentifierParameter)SetupMap()).CountContainer())
                {
                    result = new ClientParameter(this, src, dstName, file_length, dstModifyTime, srcModifyTime);
                }
                else
                {
                    result = new ErrorObserverWriter(this, src, dstName, file_length, dstModifyTime, srcModifyTime);
                }
                return result;
            }

            return new FieldParameter(this, src, dstName, file_length, dstModifyTime, srcModifyTime, batch_info);
        }


        /// <summary>
        /// Offers a single "SHARE" action bound to this node.
        /// </summary>
        public override List<VisitorUtilsInstance> PopBatchDescriptor()
        {
            List<VisitorUtilsInstance> actions = new List<VisitorUtilsInstance>();

            TestsPredicate shareAction = new TestsPredicate(AuthenticationInterpreterListener.CheckSetter("SHARE"), new RoleTokenLicense(this));
            actions.Add(shareAction);
          
            return actions;
        }

        /// <summary>
        /// Does nothing without a download URL, and ignores any exception thrown while handling it.
        /// </summary>
        public override void FindBatchCreator()
        {
            if (string.IsNullOrEmpty(m_DownloadUrl))
            {
                return;
            }
            try
            {
                AuthenticationInterpreterListener.InstantiateProducer(m_DownloadUrl);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Asks for a public shared link and returns its URL. If a link already exists, the first
        /// one from list_shared_links is returned instead. Every other failure yields "".
        /// </summary>
        public override string CancelBatchCreator()
        {
            try
            {
                using (System.Net.WebClient client = new System.Net.WebClient())
                {
                    client.Headers.Add("Authorization", "Bearer " + ((IdentifierParameter)SetupMap()).AccessToken);
                    client.Headers.Add(System.Net.HttpRequestHeader.ContentType, "application/json");

                    // RestartComposer receives the client and account key after the bearer token
                    // and JSON content type are set, before the request is sent.
                    IdentifierParameter.RestartComposer(client, this.m_AccountKey);

                    string body = "{\"path\": " + IdentifierParameter.QueryComposer(Id) + ",\"settings\": {\"requested_visibility\": \"public\"}}";
                    string res = client.UploadString("https://api.dropboxapi.com/2/sharing/create_shared_link_with_settings", body);
                    Dictionary<string, object> responseObject = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(res);
                    if (!responseObject.ContainsKey("url"))
                    {
                        return "";
                    }
                    return (string)responseObject["url"];
                }
            }
            catch (System.Net.WebException exc)
            {
                if (exc.Response == null)
                {
                    return "";
                }
                using (var stream = exc.Response.GetResponseStream())
                using (var reader = new StreamReader(stream))
                {
                    // Only an error body containing "shared_link_already_exists" leads to the
                    // lookup of existing links.
                    if (reader.ReadToEnd().Contains("shared_link_already_exists"))
                    {
                        try
                        {
                            using (System.Net.WebClient client = new System.Net.WebClient())
                            {
                                client.Headers.Add("Authorization", "Bearer " + ((IdentifierParameter)SetupMap()).AccessToken);
                                client.Headers.Add(System.Net.HttpRequestHeader.ContentType, "application/json");
                                IdentifierParameter.RestartComposer(client, this.m_AccountKey);


                                string body = "{\"path\": " + IdentifierParameter.QueryComposer(Id) + "}";
                                string res = client.UploadString("https://api.dropboxapi.com/2/sharing/list_shared_links", body);
                                Dictionary<string, object> responseObject = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(res);

                                ArrayList links = (ArrayList)responseObject["links"];

                                // Takes the first listed link; an empty list throws and is caught,
                                // which returns "".
                                return (IdentifierParameter.ResolveContainer(links)[0] as Dictionary<string, object>)["url"] as string;
                            }
                        }
                        catch
                        {
                            return "";
                        }
                    }
                    return "";
                }
            }
            catch
            {
                return "";
            }

        }
    }
}
