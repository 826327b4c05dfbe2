/*
 * Models a Drive folder as a node in a folder tree, built from a bare ID, from an ID plus a label,
 * or from a file-resource dictionary that SearchProperty copies into the node. Every request goes
 * through the FieldRule connection that SetupMap returns. Refresh lists the folder's children,
 * following nextLink pages, and PatchProperty turns each item into a child folder, shortcut or
 * file node before NewMap and RegisterMap receive the lists. Rename, move, create, delete, copy
 * and share send JSON bodies to the files endpoints, then update the parent link in _ServiceCode
 * and the parent's folder list. FindProperty fills a whole subtree level by level, batching up to
 * 50 parent IDs per query.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Collections;
using System.IO;
using System.Linq;
using System.Globalization;
using Renci.Consumers;
using Renci.Instances;
using AirExplorer.Expressions;
using AirExplorer.Lists;
using AirExplorer.Serialization;
using AirExplorer.Dictionaries;
using AirExplorer.Licensing;
using AirExplorer.Annotations;
using AirExplorer.Items;
using AirExplorer.Listeners;
using AirExplorer.Composer;
using AirExplorer.Properties;

namespace AirExplorer.Roles
{
    /// <summary>
    /// Folder node whose parent node is held in _ServiceCode; when that is null the node is a root,
    /// and Rename, GetBatchCreator, Delete and Copy then return false without sending any request.
    /// </summary>
    class ProxyAnnotationRole : AccountTokenList
    {
        /// <summary>
        /// Label given to the first constructor. SearchProperty appends it in brackets to a root's
        /// name, and CalcProperty uses it to build the name and to pick matching shared items.
        /// </summary>
        String m_TemplateRule;
        /// <summary>
        /// Time of the last metadata load. It stays at MinValue until SearchProperty runs, so the
        /// staleness check in Refresh triggers UpdateProperty on the first refresh.
        /// </summary>
        DateTime m_ThreadRule = DateTime.MinValue;
        /// <summary>
        /// alternateLink and webContentLink of the item, in that order; CancelBatchCreator prefers
        /// the second and falls back to the first.
        /// </summary>
        string m_SystemRule, requestRule;
        /// <summary>
        /// The resource's shared flag, exposed through TestBatchDescriptor.
        /// </summary>
        bool _ClientRule;
        /// <summary>
        /// Text naming the last modifier and the owners, built at the end of SearchProperty and
        /// exposed through CalculateBatchDescriptor.
        /// </summary>
        string _ImporterRule;

        /// <summary>
        /// Builds a root node without sending any request: it gets the ID, the label and an
        /// optional display name, and nothing else is loaded until Refresh.
        /// </summary>
        public ProxyAnnotationRole(string value, string map, FieldRule field, string cfg2 = null) 
        {
            _ServiceCode = null;
            EnableMap(field);
            Id = value;
            m_TemplateRule = map;
            if (cfg2 != null)
            {
                Name = cfg2;
            }
        }

        /// <summary>
        /// Builds a root node from an ID and tries to load its metadata right away. Any failure in
        /// UpdateProperty is swallowed, which leaves Name and the links unset.
        /// </summary>
        public ProxyAnnotationRole(String spec, FieldRule vis)
        {
            _ServiceCode = null;
            EnableMap(vis);
            Id = spec;
            try
            {
                UpdateProperty();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Builds a child node from a file resource with token as its parent. token must be a
        /// ProxyAnnotationRole: otherwise the as-cast yields null and the SetupMap call throws.
        /// </summary>
        public ProxyAnnotationRole(Dictionary<string, Object> item, AccountTokenList token) 
        {
            _ServiceCode = token;
            EnableMap((token as ProxyAnnotationRole).SetupMap());
            SearchProperty(item);
        }

        /// <summary>
        /// Builds a root node straight from a file resource, using the given connection.
        /// </summary>
        public ProxyAnnotationRole(Dictionary<String, Object> task, FieldRule pred)
        {
            _ServiceCode = null;
            EnableMap(pred);
            SearchProperty(task);

        }

        /// <summary>
        /// Plain getters that RateBatchCreator reads from another instance to copy its state.
        /// </summary>
        internal DateTime CalculateProperty() { return m_ThreadRule; }
        public string DestroyProperty() { return m_SystemRule; }
        public string ValidateProperty() { return requestRule; }
        public string VisitProperty() { return m_TemplateRule; }

        public override bool TestBatchDescriptor() { return _ClientRule; }
        public override string CalculateBatchDescriptor() { return _ImporterRule; }

        /// <summary>
        /// Copies the base state and then all six fields of this class from reference. reference
        /// must be a ProxyAnnotationRole, or the as-cast gives null and the first getter call
        /// throws.
        /// </summary>
        public override void RateBatchCreator(PrototypeCode reference)
        {
            base.RateBatchCreator(reference);
            ProxyAnnotationRole source = reference as ProxyAnnotationRole;
            _ClientRule = source.TestBatchDescriptor();
            m_SystemRule = source.DestroyProperty();
            requestRule = source.ValidateProperty();
            m_ThreadRule = source.CalculateProperty();
            m_TemplateRule = source.VisitProperty();
            _ImporterRule = source.CalculateBatchDescriptor();
        }

        /// <summary>
        /// Builds a slash-separated path by recursing up the parent chain. If no parent object is
        /// set but AwakeMap returns a parent ID, a node is first built from that ID, and that
        /// constructor sends a metadata request. For example, a parent path of "My Drive" and a
        /// Name of "Docs" give "My Drive/Docs".
        /// </summary>
        public override string OrderBatchCreator()
        {
            if (_ServiceCode == null && AwakeMap() != null)
            {
                _ServiceCode = new ProxyAnnotationRole(AwakeMap(), SetupMap() as FieldRule);
            }
            if (_ServiceCode == null)
            {
                if (AwakeMap() == null || AwakeMap().Length == 0)
                {
                    // There is no parent ID, so the connection is asked for a registered entry
                    // with this ID; if one exists, its name alone is the path.
                    AccountTokenList account = (SetupMap() as FieldRule).ListProperty(Id);
                    if (account != null)
                    {
                        return account.Name;
                    }
                    else
                    {
                        // Fallback lookup: a hit is adopted as the parent, both as an ID through
                        // CalculateMap and as an object, so later calls take the recursive path at
                        // the bottom.
                        account = (SetupMap() as FieldRule).PublishProperty(Id);
                        if (account != null)
                        {
                            CalculateMap(account.Id);
                            _ServiceCode = account;
                            return account.Name + "/" + Name;
                        }
                    }
                }
                // Reached when neither lookup matched; the path is then just this node's own name.
                return Name;
            }
            return _ServiceCode.OrderBatchCreator() + "/" + Name;
        }

        /// <summary>
        /// Copies a file resource into this node and stamps the load time. The title and id keys
        /// must be present, or the indexer throws. A date that fails to parse leaves result at
        /// DateTime.MinValue, and that value is still passed on.
        /// </summary>
        private void SearchProperty(Dictionary<string, object> reference)
        {
            m_ThreadRule = DateTime.Now;
            m_SystemRule = MappingDispatcherSerializer.AssetProperty("alternateLink", reference);
            requestRule = MappingDispatcherSerializer.AssetProperty("webContentLink", reference);
            Name = (string)reference["title"];
            Name = Name.Replace("/", "／"); // replaces the '/' char with a similar unicode char which is ok for filenames/foldernames
            Id = (String)reference["id"];

            DateTime result;
            if (reference.ContainsKey("parents"))
            {
                // Only the first entry is kept as this node's parent ID.
                ArrayList parents = FieldRule.StartProperty((ArrayList)reference["parents"]);
                if (parents.Count > 0)
                {
                    Dictionary<string, object> parent = (Dictionary<string, object>)parents[0];
                    CalculateMap((string)parent["id"]);
                }
            }
            // RoundtripKind keeps the UTC or offset kind of the ISO timestamp instead of
            // converting it to local time.
            DateTime.TryParse((string)reference["createdDate"], null, DateTimeStyles.RoundtripKind, out result);
            RemoveMock(result);
            DateTime.TryParse((string)reference["modifiedDate"], null, DateTimeStyles.RoundtripKind, out result);
            CheckMock(result);
            if (reference.ContainsKey("fileSize"))
            {
                // Going through ToString accepts the size whether it is deserialized as a string
                // or as a number; a non-numeric value throws out of this method.
                Size = long.Parse(reference["fileSize"].ToString());
            }
            if (reference.ContainsKey("shared"))
            {
                // A value that does not parse leaves _ClientRule false.
                bool.TryParse(reference["shared"].ToString(), out _ClientRule);
            }
            // A node with no parent ID is a root. With label "work", a title "Files" becomes
            // "Files [work]"; without a label, a registered entry with the same ID supplies the
            // name.
            if (AwakeMap() == null || AwakeMap().Length == 0)
            {
                if(m_TemplateRule != null)
                {
                    Name = Name + " [" + m_TemplateRule + "]";
                }
                else
                {
                    AccountTokenList account = (SetupMap() as FieldRule).ListProperty(Id);
                    if (account != null)
                    {
                        Name = account.Name;
                    }
                }
            }
            // With a modifier X and owners A and B, the text becomes "Modified by: X", a newline,
            // then "Owner: A B " with a trailing space. A cast failure is swallowed, and whatever
            // was built up to that point is kept.
            _ImporterRule = "";
            try
            {
                if (reference.ContainsKey("lastModifyingUserName"))
                    _ImporterRule = "Modified by: " + reference["lastModifyingUserName"]?.ToString();
                if (reference.ContainsKey("ownerNames"))
                {
                    string owners = "";
                    foreach (var owner in FieldRule.StartProperty((ArrayList)reference["ownerNames"]))
                    {
                        owners += (string)owner + " ";
                    }
                    if (!string.IsNullOrEmpty(_ImporterRule)) _ImporterRule += Environment.NewLine;
                    _ImporterRule += "Owner: " + owners;
                }
            }
            catch {}
        }

        /// <summary>
        /// Shared serializer with the default JSON length cap lifted, so large replies still
        /// deserialize.
        /// </summary>
        readonly static JavaScriptSerializer m_LogSerializer = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
        /// <summary>
        /// Fetches this item's own metadata by ID and reloads it through SearchProperty. The
        /// request is skipped only for a node that already has a name and whose AwakeMap is null.
        /// </summary>
        private void UpdateProperty()
        {
            if (!string.IsNullOrEmpty(Name) && AwakeMap() == null)
            {
                return;
            }
            string folderid = Id;
            // Asks only for the fields that SearchProperty reads; supportsAllDrives lets the
            // lookup reach items in shared drives too.
            string ln = (SetupMap() as FieldRule).ConnectProperty(@"files/" + folderid + @"?fields=title,id,parents,createdDate,modifiedDate,fileSize,shared,alternateLink,webContentLink&supportsAllDrives=true", false, "2");
            Dictionary<string, object> reference = m_LogSerializer.Deserialize<Dictionary<string, object>>(ln);
            SearchProperty(reference);
        }

        /// <summary>
        /// Turns one child resource into a node and adds it to the right list: folders go to pred,
        /// and shortcuts and other items go to util. Trashed items return null and are dropped.
        /// When no lists are passed, it appends to this node's own DestroyMap and Files, which is
        /// how InsertBatchCreator attaches a new folder.
        /// </summary>
        private PrototypeCode PatchProperty(Dictionary<string, object> v, List<AccountTokenList> pred = null, List<MapperCode> util = null)
        {
            if (pred == null)
            {
                pred = DestroyMap();
            }
            if (util == null)
            {
                util = Files;
            }
            if ((string)v["mimeType"] == "application/vnd.google-apps.folder")
            {
                // An item counts as trashed only if it has a labels object whose trashed value is
                // true; a labels object without a trashed key throws.
                if (!v.Any((KeyValuePair<string, object> keyValue) => { return keyValue.Key == "labels" && (bool)((Dictionary<string, object>)keyValue.Value)["trashed"] == true; }))
                {
                    ProxyAnnotationRole folder = new ProxyAnnotationRole(v, this);
                    // Only folder additions are locked, and the lock is taken on the target list
                    // itself.
                    lock (pred)
                    {
                        pred.Add(folder);
                        return folder;
                    }
                }
            }
            else if ((string)v["mimeType"] == "application/vnd.google-apps.shortcut")
            {
                if (!v.Any((KeyValuePair<string, object> keyValue) => { return keyValue.Key == "labels" && (bool)((Dictionary<string, object>)keyValue.Value)["trashed"] == true; }))
                {
                    // Shortcuts get their own node type but go into the file list.
                    PolicyAnnotationRole shortcut = new PolicyAnnotationRole(v, this);
                    util.Add(shortcut);
                    return shortcut;
                }
            }
            else
            {
                if (!v.Any((KeyValuePair<string, object> keyValue) => { return keyValue.Key == "labels" && (bool)((Dictionary<string, object>)keyValue.Value)["trashed"] == true; }))
                {
                    MappingDispatcherSerializer fsi = new MappingDispatcherSerializer(v, this);
                    util.Add(fsi);
                    return fsi;
                }
            }

            return null;
        }

        /// <summary>
        /// Rebuilds both child lists from one listing: new lists are filled through PatchProperty
        /// and then handed to NewMap and RegisterMap together.
        /// </summary>
        private void PopProperty(ArrayList value)
        {
            List<AccountTokenList> folders = new List<AccountTokenList>();
            List<MapperCode> files = new List<MapperCode>();
            foreach (Dictionary<string, object> v in value)
            {
                PatchProperty(v, folders, files);
            }
            NewMap(folders);
            RegisterMap(files);
        }

        /// <summary>
        /// Lists every item shared with the user and keeps only those for which ResetProperty
        /// returns the label in m_TemplateRule. The name becomes the label with slashes turned into
        /// dashes plus " Drive", so "a/b" gives "a-b Drive". A failure before the lists are built
        /// returns false and leaves the children untouched.
        /// </summary>
        private bool CalcProperty()
        {
            this.Name = m_TemplateRule.Replace("/", "-") + " Drive";
            List<AccountTokenList> folders = new List<AccountTokenList>();
            List<MapperCode> files = new List<MapperCode>();
            string ln = "";
            string fields = @"&fields=nextLink,items(ownerNames,title,id,downloadUrl,thumbnailLink,md5Checksum,exportLinks,parents,mimeType,labels,createdDate,modifiedDate,fileSize,shared,alternateLink,webContentLink,shortcutDetails,lastModifyingUserName)";
            try
            {
                ln = (SetupMap() as FieldRule).ConnectProperty(@"files?q=sharedWithMe and trashed=false" + fields, false, "2");
                JavaScriptSerializer serializer = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
                var folder = serializer.Deserialize<Dictionary<string, Object>>(ln);
                var items = FieldRule.StartProperty((ArrayList)folder["items"]);

                // A failure while paging is swallowed, so the items gathered up to that point are
                // still used.
                try
                {
                    while (folder.ContainsKey("nextLink"))
                    {
                        var link = folder["nextLink"] as string;
                        ln = (SetupMap() as FieldRule).ConnectProperty(link, true, "2");
                        folder = serializer.Deserialize<Dictionary<string, Object>>(ln);
                        var moreitems = FieldRule.StartProperty((ArrayList)folder["items"]);
                        items.AddRange(moreitems);
                    }
                }
                catch { }

                foreach (Dictionary<string, object> v in items)
                {
                    if (FieldRule.ResetProperty(v) == m_TemplateRule)
                    {
                        PatchProperty(v, folders, files);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            NewMap(folders);
            RegisterMap(files);
            return true;
        }

        /// <summary>
        /// Reloads this folder's children. IDs that begin with "-Friend-" are served by the
        /// shared-with-me listing in CalcProperty, and its bool result converts to the return type.
        /// </summary>
        public override ServerModelConsumer Refresh()
        {
            if (Id.StartsWith("-Friend-")) return CalcProperty();

            string ln = "";
            string fields = @"&fields=nextLink,items(title,id,downloadUrl,thumbnailLink,md5Checksum,exportLinks,parents,mimeType,labels,createdDate,modifiedDate,fileSize,shared,alternateLink,webContentLink,shortcutDetails,lastModifyingUserName,ownerNames)";
            try
            {
                // Metadata older than one hour and ten seconds is reloaded first; while
                // m_ThreadRule is still MinValue this check always passes.
                if(m_ThreadRule < DateTime.Now - new TimeSpan(1, 0, 10))
                {
                    UpdateProperty();
                }
                // One request returns up to 1000 non-trashed children of this ID, shared drives
                // included; any further pages arrive through nextLink below.
                ln = (SetupMap() as FieldRule).ConnectProperty(@"files?q='" + Id + @"'+in+parents+and+trashed=false" + fields + @"&maxResults=1000&supportsAllDrives=true&includeItemsFromAllDrives=true", false, "2");
                JavaScriptSerializer serializer = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
                var folder = serializer.Deserialize<Dictionary<string, Object>>(ln);
                // A reply without "items" resets the folder to empty and ends the refresh there.
                if (!folder.ContainsKey("items"))
                {
                    DisableMap(new List<AccountTokenList>());
                    Files = new List<MapperCode>();
                    return true;
                }
                var items = FieldRule.StartProperty((ArrayList)folder["items"]);


                // Paging errors are swallowed, so a partial listing still replaces the children.
                try
                {
                    while (folder.ContainsKey("nextLink"))
                    {
                        var link = folder["nextLink"] as string;
                        ln = (SetupMap() as FieldRule).ConnectProperty(link, true, "2");
                        folder = serializer.Deserialize<Dictionary<string, Object>>(ln);
                        var moreitems = FieldRule.StartProperty((ArrayList)folder["items"]);
                        items.AddRange(moreitems);
                    }
                } catch { }
                

                PopProperty(items);
            }
            catch (Exception exc)
            {
                // The error is logged and returned as a SerializerWrapperItem instead of being
                // thrown; the children keep their previous state.
                BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Status, "Error refreshing Google Drive folder " + Name + ": " + exc.Message);
                return new SerializerWrapperItem(exc.Message);
            }

            return true;
        }

        /// <summary>
        /// Renames the item with a PUT of a title body, then reloads this node from the reply so
        /// the name and dates match the server.
        /// </summary>
        public override ServerModelConsumer Rename(string newName)
        {
            if (_ServiceCode != null)
            {
                try
                {
                    string data = "{\"title\": \"" + newName + "\"}";
                    string response = (SetupMap() as FieldRule).InvokeProperty(@"files/" + Id + @"?supportsAllDrives=true", "PUT", data, false, "2");

                    Dictionary<string, Object> results = m_LogSerializer.Deserialize<Dictionary<string, Object>>(response);
                    SearchProperty(results);

                    return true;
                }
                catch (Exception exc)
                {
                    return new SerializerWrapperItem(exc.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// Moves this folder under spec by replacing its parents with spec's ID and reloading from
        /// the reply. The node is then moved from the old parent's folder list to spec's list, so
        /// the tree matches without a refresh. If spec is the node that PostMap returns, the method
        /// returns false with no request.
        /// </summary>
        public override ServerModelConsumer GetBatchCreator(AccountTokenList spec)
        {
            if (_ServiceCode != null)
            {
                if (spec == PostMap()) return false;
                try
                {
                    string data = "{\"parents\": [{\"id\":\"" + spec.Id + "\"}] }";
                    string response = (SetupMap() as FieldRule).InvokeProperty(@"files/" + Id + @"?supportsAllDrives=true", "PUT", data, false, "2");

                    Dictionary<string, Object> results = m_LogSerializer.Deserialize<Dictionary<string, Object>>(response);
                    SearchProperty(results);

                    if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
                    {
                        _ServiceCode.DestroyMap().Remove(this);
                    }
                    _ServiceCode = spec;
                    if (spec.DestroyMap() != null)
                    {
                        spec.DestroyMap().Add(this);
                    }

                    return true;
                }
                catch (Exception exc)
                {
                    return new SerializerWrapperItem(exc.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// Creates a child folder named def under this folder. If PrintMap already finds that name,
        /// nothing is sent and the same ParserPredicate result is returned, so Copy can reuse an
        /// existing folder.
        /// </summary>
        public override ServerModelConsumer InsertBatchCreator(string def)
        {
            if (PrintMap(def) != null) return new ParserPredicate();
            try
            {
                string data = "{\"title\": \"" + def + "\", \"parents\": [{\"id\":\"" + Id + "\"}], \"mimeType\": \"application/vnd.google-apps.folder\" }";
                string response = (SetupMap() as FieldRule).InvokeProperty("files?supportsAllDrives=true", "POST", data, false, "2");

                Dictionary<string, Object> results = m_LogSerializer.Deserialize<Dictionary<string, Object>>(response);
                // With no lists passed, PatchProperty adds the new node to this folder's own
                // folder list. It is given empty child lists, so the checks on null Files in Copy
                // and CompareBatchCreator don't refresh it.
                ProxyAnnotationRole folder = PatchProperty(results) as ProxyAnnotationRole;
                if(folder != null)
                {
                    folder.DisableMap(new List<AccountTokenList>());
                    folder.Files = new List<MapperCode>();
                }
                return new ParserPredicate();
            }
            catch (Exception exc)
            {
                return new SerializerWrapperItem(exc.Message);
            }
        }

        /// <summary>
        /// Trashes this folder, or deletes it outright when the GoogleDrive.DeleteToThrash setting
        /// (default "True") is false, then drops it from the parent's list and calls TestProperty
        /// on the connection. A setting that is not a bool string makes bool.Parse throw, and the
        /// error result is returned.
        /// </summary>
        public override ServerModelConsumer Delete()
        {
            if (_ServiceCode == null) return false;
            try
            {
                bool trashMode = bool.Parse(SetupMap().RevertMap().FillServer("GoogleDrive.DeleteToThrash", "True"));
                if (trashMode)
                {
                    (SetupMap() as FieldRule).InvokeProperty(@"files/" + Id + @"/trash?supportsAllDrives=true", "POST", "", false, "2");
                }
                else
                {
                    (SetupMap() as FieldRule).InvokeProperty(@"files/" + Id + @"?supportsAllDrives=true", "DELETE", "", false, "2");
                }

                if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
                {
                    _ServiceCode.DestroyMap().Remove(this);
                }
                (SetupMap() as FieldRule).TestProperty();
                return true;
            }
            catch (Exception exc)
            {
                return new SerializerWrapperItem(exc.Message);
            }
        }

        /// <summary>
        /// Copies this folder into destination recursively. It loads the children if needed, finds
        /// or creates a folder with the same name there, then copies every file and then every
        /// subfolder into it. destination must be a ProxyAnnotationRole.
        /// </summary>
        public override ServerModelConsumer Copy(AccountTokenList destination)
        {
            try
            {
                if (_ServiceCode == null) return false;
                if (destination == PostMap()) return false;
                if (Files == null || DestroyMap() == null)
                {
                    Refresh();
                }

                if (!(destination as ProxyAnnotationRole).SearchMap(Name))
                {
                    if (!(bool)destination.InsertBatchCreator(Name))
                    {
                        return false;
                    }
                }

                AccountTokenList target = (destination as ProxyAnnotationRole).PrintMap(Name);

                if (target == null) return false;

                bool Success = true;
                foreach (MapperCode o in Files)
                {
                    // After the first failed copy, Success stays false and the loop stops, so the
                    // subfolders are skipped and false is returned.
                    bool LocalSuccess = Success && (bool)o.Copy(target);
                    Success = LocalSuccess;
                    if (!LocalSuccess) break;
                }
                if (Success)
                {
                    foreach (ProxyAnnotationRole o in DestroyMap())
                    {
                        bool LocalSuccess = Success && (bool)o.Copy(target);
                        Success = LocalSuccess;
                        if (!LocalSuccess) break;
                    }
                    return Success;
                }

                return false;
            }
            catch (Exception exc)
            {
                return new SerializerWrapperItem(exc.Message);
            }
        }

        /// <summary>
        /// Loads the children under a lock on this node if they are not loaded yet, so only one
        /// caller at a time runs the check and the refresh, then hands the node and the arguments
        /// to a PrinterInterpreterListener.
        /// </summary>
        public override ProcessErrorDic CompareBatchCreator(Stream last, string pol, long diroffset, DateTime col2, DateTime v3, string init4 = "")
        {
            lock (this)
            {
                if (Files == null)
                {
                    Refresh();
                }
            }
            return new PrinterInterpreterListener(this, last, pol, diroffset, col2, v3, init4);
        }

        /// <summary>
        /// Passes the alternateLink to InstantiateProducer when one was loaded; any exception there
        /// is ignored.
        /// </summary>
        public override void FindBatchCreator()
        {
            if(string.IsNullOrEmpty(m_SystemRule))
            {
                return;
            }
            try
            {
                AuthenticationInterpreterListener.InstantiateProducer(m_SystemRule);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns a public link for the item. If an anyone/reader permission already exists, it
        /// returns webContentLink, or alternateLink when that is empty. Otherwise it posts such a
        /// permission and returns the same link once the reply confirms it. A failure, or having no
        /// link, yields an empty string.
        /// </summary>
        public override String CancelBatchCreator()
        {
            var ln = "";
            try
            {
                ln = (SetupMap() as FieldRule).ConnectProperty(@"files/" + Id + "/permissions?supportsAllDrives=true", false, "2");
                JavaScriptSerializer serializer = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
                var perms = serializer.Deserialize<Dictionary<string, Object>>(ln);
                var items = FieldRule.StartProperty((ArrayList)perms["items"]);

                foreach (Dictionary<string, Object> perm in items)
                {
                    if (perm.ContainsKey("type") && (string)perm["type"] == "anyone")
                    {
                        if (perm.ContainsKey("role") && (string)perm["role"] == "reader")
                        {
                            // If both links are empty, the loop carries on and a new permission is
                            // posted anyway.
                            if (!string.IsNullOrEmpty(requestRule)) return requestRule;
                            if (!string.IsNullOrEmpty(m_SystemRule)) return m_SystemRule;
                        }
                    }
                }

                string data = "{\"role\": \"reader\", \"type\": \"anyone\"}";
                ln = (SetupMap() as FieldRule).InvokeProperty(@"files/" + Id + "/permissions?supportsAllDrives=true", "POST", data, false, "2");
                perms = serializer.Deserialize<Dictionary<string, Object>>(ln);
                // The POST reply is the created permission itself, so its type and role are
                // checked directly.
                if (perms.ContainsKey("type") && (string)perms["type"] == "anyone")
                {
                    if (perms.ContainsKey("role") && (string)perms["role"] == "reader")
                    {
                        if (!string.IsNullOrEmpty(requestRule)) return requestRule;
                        if (!string.IsNullOrEmpty(m_SystemRule)) return m_SystemRule;
                    }
                }
            }
            catch
            {

                return "";
            }
            return "";
        }

        /// <summary>
        /// Returns one entry that pairs the "SHARE" setter text with a MethodCandidateProperty
        /// wrapping this node.
        /// </summary>
        public override List<VisitorUtilsInstance> PopBatchDescriptor()
        {
            List<VisitorUtilsInstance> l = new List<VisitorUtilsInstance>();
            TestsPredicate tmshare = new TestsPredicate(AuthenticationInterpreterListener.CheckSetter("SHARE"),new MethodCandidateProperty(this));
            l.Add(tmshare);
            return l;
        }

        /// <summary>
        /// Returns the first parent ID of a resource, or null when it lists no parents.
        /// </summary>
        static string ReflectProperty(Dictionary<string, Object> first)
        {
            if (first.ContainsKey("parents"))
            {
                ArrayList parents = FieldRule.StartProperty((ArrayList)first["parents"]);
                if (parents.Count > 0)
                {
                    var reference = (Dictionary<string, object>)parents[0];
                    return (string)reference["id"];
                }
            }

            return null;
        }

        /// <summary>
        /// True for a folder that is not trashed, using the same labels test as PatchProperty.
        /// </summary>
        static bool CreateProperty(Dictionary<string, Object> reference)
        {
            if ((string)reference["mimeType"] == "application/vnd.google-apps.folder")
            {
                return !reference.Any((KeyValuePair<string, object> keyValue) => { return keyValue.Key == "labels" && (bool)((Dictionary<string, object>)keyValue.Value)["trashed"] == true; });
            }
            return false;
        }

        /// <summary>
        /// Fills the whole subtree below this folder after a normal Refresh. It works breadth
        /// first: each round takes up to 50 pending folder IDs, sends one OR query for their
        /// children, groups the items by first parent and queues each non-trashed subfolder. Any
        /// failure returns false, and part of the tree may already be filled by then.
        /// </summary>
        public bool FindProperty()
        {
            if (!(bool)Refresh())
            {
                return false;
            }
            try
            {


                List<string> ids = new List<string>();

                foreach (AccountTokenList folder in DestroyMap())
                {
                    ids.Add(folder.Id);
                }

                // With 120 queued IDs, the rounds take 50, then 50, then 20, while subfolders
                // found along the way are appended to the end of the queue.
                while (ids.Count > 0)
                {
                    int i = 0;
                    var map = new Dictionary<string, ArrayList>();
                    string query = "(";
                    string fields = @"&fields=nextLink,items(title,id,downloadUrl,thumbnailLink,md5Checksum,exportLinks,parents,mimeType,labels,createdDate,modifiedDate,fileSize,shared,alternateLink,webContentLink)";
                    string ln = "";
                    // Builds a query such as ('a'+in+parents+or+'b'+in+parents) and gives the map
                    // an empty list for each ID taken.
                    for (; i < 50; i++)
                    {
                        if (ids.Count <= 0) break;
                        map.Add(ids[0], new ArrayList());
                        if (query.Length > 1) query += "+or+";
                        query += "'" + ids[0] + "'+in+parents";
                        ids.RemoveAt(0);
                    }
                    query += ")";
                    ln = (SetupMap() as FieldRule).ConnectProperty(@"files?q=" + query + @"+and+trashed=false" + fields + @"&maxResults=1000&supportsAllDrives=true&includeItemsFromAllDrives=true", false, "2");

                    JavaScriptSerializer serializer = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
                    var folder = serializer.Deserialize<Dictionary<string, Object>>(ln);
                    var items = new ArrayList();
                    
                    if (folder.ContainsKey("items"))
                    {
                        items = FieldRule.StartProperty((ArrayList)folder["items"]);
                    }
                    // Unlike in Refresh, a paging error here aborts the whole walk through the
                    // outer catch.
                    while (folder.ContainsKey("nextLink"))
                    {
                        var link = folder["nextLink"] as string;
                        ln = (SetupMap() as FieldRule).ConnectProperty(link, true, "2");
                        folder = serializer.Deserialize<Dictionary<string, Object>>(ln);
                        var moreitems = FieldRule.StartProperty((ArrayList)folder["items"]);
                        items.AddRange(moreitems);
                    }

                    // Items are grouped only by their first parent, and only when that parent
                    // belongs to this round's batch.
                    foreach (Dictionary<string, Object> v in items)
                    {
                        string parent = ReflectProperty(v);
                        if (map.ContainsKey(parent))
                        {
                            map[parent].Add(v);
                        }
                        // Queued subfolders are queried in a later round; their nodes are built
                        // from this round's groups through VerifyProperty.
                        if (CreateProperty(v))
                        {
                            ids.Add((string)v["id"]);
                        }
                    }

                    foreach (AccountTokenList folder2 in DestroyMap())
                    {
                        VerifyProperty(map);
                    }

                    map.Clear();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Walks this node and its descendants depth first. A node whose ID has a group in setup
        /// gets its children rebuilt from that group through PopProperty, and the walk then
        /// continues into the nodes that DestroyMap returns.
        /// </summary>
        internal void VerifyProperty(Dictionary<string, ArrayList> setup)
        {
            if (setup.ContainsKey(Id))
            {
                PopProperty(setup[Id]);
            }
            if (DestroyMap() != null)
            {
                foreach (AccountTokenList folder in DestroyMap())
                {
                    (folder as ProxyAnnotationRole).VerifyProperty(setup);
                }
            }
        }
    }
}
