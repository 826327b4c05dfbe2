/*
 * Models one folder of a OneDrive drive. It is built from an item's JSON dictionary or from an id,
 * and it works out the REST path for that item. It loads the folder's children into separate
 * folder and file lists. It also sends rename, move, create-folder, delete, copy, upload and
 * share-link requests through the CreatorErrorDic that SetupMap returns. _ServiceCode holds the
 * parent node and m_TemplateRole caches the item's API path. Every constructor calls EnableMap
 * before CloneGlobal or Refresh, because both of those read SetupMap to reach the connection.
 */
using System;
using System.Web.Script.Serialization;
using System.Collections;
using System.Collections.Generic;
using AirExplorer.Dictionaries;
using Renci.Instances;
using AirExplorer.Licensing;
using System.Threading;
using AirExplorer.Items;
using AirExplorer.Lists;
using AirExplorer.Annotations;
using Renci.Writers;
using AirExplorer.APIs;
using System.Net;
using Renci.Consumers;
using AirExplorer.Composer;
using Renci.Schemes;
using System.IO;
using Renci.Commands;
using System.Text;
using AirExplorer.Listeners;

namespace Renci.Writers
{
    class ModelObserverWriter : AccountTokenList
    {
        /// <summary>
        /// A label given only by the (def, col, util) constructor. CloneGlobal appends it in
        /// brackets to the name of a node that has no parent id, and SearchGlobal names the node
        /// "&lt;label&gt; Drive" from it.
        /// </summary>
        string _PredicateRole;

        /// <summary>
        /// Set by CloneGlobal when the item JSON carries "remoteItem" or "shared", and reported
        /// through TestBatchDescriptor.
        /// </summary>
        private bool m_CodeRole;

        /// <summary>
        /// The API path computed by DefineGlobal on each CloneGlobal. While it is null,
        /// SelectGlobal falls back to the plain "/drive/items/{Id}" form.
        /// </summary>
        string m_TemplateRole;

        /// <summary>
        /// Holds the item's "webUrl" from the JSON. FindBatchCreator opens it.
        /// </summary>
        string m_SystemRole;

        public override bool TestBatchDescriptor()
        {
            return m_CodeRole;
        }

        public string UpdateGlobal()
        {
            return _PredicateRole;
        }

        public string PopGlobal()
        {
            return m_SystemRole;
        }

        private void CalcGlobal(string info)
        {
            m_SystemRole = info;
        }

        /// <summary>
        /// Copies state from another node. The asset must be a ModelObserverWriter, otherwise every
        /// cast yields null and the first call throws. The path is copied through SelectGlobal, so
        /// an unset path arrives as the default "/drive/items/{Id}" string.
        /// </summary>
        public override void RateBatchCreator(PrototypeCode asset)
        {
            base.RateBatchCreator(asset);
            m_CodeRole = (asset as ModelObserverWriter).TestBatchDescriptor();
            _PredicateRole = (asset as ModelObserverWriter).UpdateGlobal();
            m_TemplateRole = (asset as ModelObserverWriter).SelectGlobal();
            CalcGlobal((asset as ModelObserverWriter).PopGlobal());
        }

        /// <summary>
        /// Stores only the id and the label and sends no request. Name, dates and children stay
        /// unset until Refresh runs.
        /// </summary>
        public ModelObserverWriter(string def, string col, CreatorErrorDic util)
        {
            _ServiceCode = null;
            EnableMap(util);
            Id = def;
            _PredicateRole = col;
        }

        /// <summary>
        /// Calls Refresh at once, so building the node costs at least one network round trip. A
        /// failure is returned by Refresh and not thrown.
        /// </summary>
        public ModelObserverWriter(string config, CreatorErrorDic reg)
        {
            _ServiceCode = null;
            EnableMap(reg);
            Id = config;
            Refresh();
        }

        /// <summary>
        /// Builds a child node from a listing entry. ivk becomes the parent, and it must be a
        /// ModelObserverWriter because its SetupMap result is reused for the child's connection.
        /// </summary>
        public ModelObserverWriter(Dictionary<string, object> spec, AccountTokenList ivk)
        {
            _ServiceCode = ivk;
            EnableMap(((ModelObserverWriter)ivk).SetupMap());
            CloneGlobal(spec);
        }

        /// <summary>
        /// Builds a node from JSON without a parent node. OrderBatchCreator may later create the
        /// parent from the parent id.
        /// </summary>
        public ModelObserverWriter(Dictionary<string, object> value, CreatorErrorDic pred)
        {
            _ServiceCode = null;
            EnableMap(pred);
            CloneGlobal(value);
        }

        /// <summary>
        /// With no cached path and Id "ABC", this returns "/drive/items/ABC".
        /// </summary>
        internal string SelectGlobal()
        {
            return m_TemplateRole ?? "/drive/items/" + Id;
        }

        /// <summary>
        /// Chooses the item's API path. For a remote item with id "A" and driveId "D", it returns
        /// "/drives/D/items/A", using the remote id rather than Id. A shared item with a
        /// parentReference uses that driveId together with Id. Anything else, including a null
        /// config, uses "/drive/items/{Id}".
        /// </summary>
        private string DefineGlobal(Dictionary<string, object> config)
        {
            if (config != null && config.ContainsKey("remoteItem"))
            {
                var arch = config["remoteItem"] as Dictionary<string, object>;
                var cold = arch["id"] as string;
                var veil = (arch["parentReference"] as Dictionary<string, object>)["driveId"] as string;
                return "/drives/" + veil + "/items/" + cold;
            }
            if (config != null && config.ContainsKey("shared"))
            {
                if (config.ContainsKey("parentReference"))
                {
                    var doll = (config["parentReference"] as Dictionary<string, object>)["driveId"] as string;
                    return "/drives/" + doll + "/items/" + Id;
                }
                return "/drive/items/" + Id;
            }
            return "/drive/items/" + Id;
        }

        /// <summary>
        /// Builds a slash-separated display path by recursing through parents. A root named
        /// "OneDrive" with child "Docs" yields "OneDrive/Docs". When no parent node exists but a
        /// parent id does, a parent node is created from that id, which refreshes it over the
        /// network, and it is cached in _ServiceCode.
        /// </summary>
        public override string OrderBatchCreator()
        {
            if (_ServiceCode == null && AwakeMap() != null)
                _ServiceCode = new ModelObserverWriter(AwakeMap(), (CreatorErrorDic)SetupMap());
            if (_ServiceCode != null)
                return _ServiceCode.OrderBatchCreator() + "/" + Name;
            return Name;
        }

        /// <summary>
        /// Loads the node's fields from an item dictionary. "name", "id", "createdDateTime" and
        /// "lastModifiedDateTime" must be present, or the casts and lookups throw. A date that
        /// TryParse rejects arrives as DateTime.MinValue. RoundtripKind keeps a trailing "Z" as a
        /// UTC-kind value.
        /// </summary>
        private void CloneGlobal(Dictionary<string, object> last)
        {
            Name = (string)last["name"];
            Id = (string)last["id"];
            if (last.ContainsKey("parentReference"))
            {
                var serve = (Dictionary<string, object>)last["parentReference"];
                if (serve.ContainsKey("id"))
                    CalculateMap(serve["id"] as string);
                else
                    CalculateMap(null);
            }
            // The drive root comes back named "root". It is shown as "OneDrive" only when it has
            // no parent id.
            if (Name == "root" && AwakeMap() == null)
                Name = "OneDrive";
            // Dates are taken from "fileSystemInfo" when it exists, otherwise from the item
            // itself.
            var reason = last;
            if (last.ContainsKey("fileSystemInfo"))
                reason = (Dictionary<string, object>)last["fileSystemInfo"];
            DateTime d;
            DateTime.TryParse((string)reason["createdDateTime"], null, System.Globalization.DateTimeStyles.RoundtripKind, out d);
            RemoveMock(d);
            DateTime.TryParse((string)reason["lastModifiedDateTime"], null, System.Globalization.DateTimeStyles.RoundtripKind, out d);
            CheckMock(d);
            // The number is parsed from its text form, so it works whether the deserializer
            // produced an int, long or decimal.
            if (last.ContainsKey("size"))
            Size = long.Parse(last["size"].ToString());
            m_CodeRole = last.ContainsKey("remoteItem") || last.ContainsKey("shared");
            if (last.ContainsKey("webUrl"))
                CalcGlobal(last["webUrl"] as string);
            m_TemplateRole = DefineGlobal(last);
            // Applies only to nodes without a parent id. They get the bracketed label if one was
            // set, otherwise the name the connection's StartGlobal returns for Id.
            if (AwakeMap() == null || AwakeMap().Length == 0)
            {
                if (_PredicateRole != null)
                    Name = Name + " [" + _PredicateRole + "]";
                else
                {
                    var parent = ((CreatorErrorDic)SetupMap()).StartGlobal(Id);
                    if (parent != null)
                        Name = parent.Name;
                }
            }
        }

        /// <summary>
        /// Sorts one listing entry into the target lists, which default to this node's own folder
        /// and file lists. Plain folders and remote items whose inner object is a folder become
        /// child ModelObserverWriter nodes built from the outer entry. Every other entry becomes a
        /// StrategyUtilsInstance file.
        /// </summary>
        private void InsertGlobal(Dictionary<string, object> task, List<AccountTokenList> b = null, List<MapperCode> field = null)
        {
            if (b == null)
                b = DestroyMap();
            if (field == null)
                field = Files;
            if (task.ContainsKey("folder"))
            {
                var path = new ModelObserverWriter(task, this);
                b.Add(path);
                return;
            }
            if (task.ContainsKey("remoteItem"))
            {
                if ((task["remoteItem"] as Dictionary<string, object>).ContainsKey("folder"))
                {
                    ModelObserverWriter foldernode = new ModelObserverWriter(task, this);
                    b.Add(foldernode);
                    return;
                }
                field.Add(new StrategyUtilsInstance(task, this));
            }
            else
            {
                StrategyUtilsInstance obj = new StrategyUtilsInstance(task, this);
                field.Add(obj);
            }
        }

        /// <summary>
        /// Handles nodes whose Id starts with "/drives/" by listing the sharedWithMe feed instead
        /// of children. It returns false for an empty response, for a response without "value", or
        /// for any exception.
        /// </summary>
        private bool SearchGlobal()
        {
            try
            {
                Name = _PredicateRole + " Drive";
                List<AccountTokenList> listDestination = new List<AccountTokenList>();
                List<MapperCode> listDestinationFiles = new List<MapperCode>();
                // The request path is built by concatenating "/drive/", the connection's
                // ManageGlobal text and "sharedWithMe", with an empty query.
                var response = ((CreatorErrorDic)SetupMap()).SetGlobal("/drive/" + ((CreatorErrorDic)SetupMap()).ManageGlobal() + "sharedWithMe", "");
                if (response.Count == 0)
                    return false;
                if (response.ContainsKey("value"))
                {
                    foreach (Dictionary<string, object> task1 in CreatorErrorDic.CreateGlobal((ArrayList)response["value"]))
                    {
                        try
                        {
                            // The inner remoteItem dictionary is what goes to InsertGlobal, so the
                            // children are built from the remote item's own fields.
                            Dictionary<string, object> remoteItem = (Dictionary<string, object>)task1["remoteItem"];
                            string vkey = (string)((Dictionary<string, object>)remoteItem["parentReference"])["driveId"];
                            // This is a substring test against Id. An entry whose drive id does
                            // not appear anywhere in it is skipped. An entry missing any key
                            // throws and is dropped silently by the empty catch.
                            if (!Id.Contains(vkey))
                                continue;
                            InsertGlobal(remoteItem, listDestination, listDestinationFiles);
                        }
                        catch
                        {
                        }
                    }
                    // The node's lists are replaced only after the whole feed has been parsed, so
                    // a failure partway leaves the old lists intact.
                    NewMap(listDestination);
                    RegisterMap(listDestinationFiles);
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reloads the folder's metadata, then every page of its children. Plain true and false
        /// values here convert to ServerModelConsumer. An exception is logged and returned as a
        /// SerializerWrapperItem that carries the message.
        /// </summary>
        public override ServerModelConsumer Refresh()
        {
            try
            {
                if (Id.StartsWith("/drives/"))
                    return SearchGlobal();
                // The metadata is re-read first because CloneGlobal recomputes m_TemplateRole, and
                // the children request below depends on that path.
                var item = ((CreatorErrorDic)SetupMap()).SetGlobal(SelectGlobal() + "/", "expand=children");
                CloneGlobal(item);
                string target = SelectGlobal() + "/children";
                Dictionary<string, object> response = ((CreatorErrorDic)SetupMap()).SetGlobal(target, "expand=thumbnails");
                List<AccountTokenList> listDestination = new List<AccountTokenList>();
                List<MapperCode> listDestinationFiles = new List<MapperCode>();
                if (response.ContainsKey("value"))
                {
                    var values = CreatorErrorDic.CreateGlobal((ArrayList)response["value"]);
                    bool sc = false;
                    // Follows paging links until a page carries none. Each entry that fails is
                    // logged and skipped, so one bad entry does not stop the listing.
                    do
                    {
                        foreach (Dictionary<string, object> task1 in values)
                        {
                            try
                            {
                                InsertGlobal(task1, listDestination, listDestinationFiles);
                            }
                            catch (Exception ex)
                            {
                                BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Status, "Error loading OneDrive folder " + ex.Message);
                            }
                        }
                        sc = response.ContainsKey("children@odata.nextLink") || response.ContainsKey("@odata.nextLink");
                        if (sc)
                        {
                            string link = response.ContainsKey("children@odata.nextLink") ? response["children@odata.nextLink"] as string : response["@odata.nextLink"] as string;
                            using (WebClient client = new WebClient())
                            {
                                client.Encoding = Encoding.UTF8;
                                // Later pages are fetched directly with the connection's bearer
                                // token instead of going through SetGlobal.
                                client.Headers.Add("Authorization", "Bearer " + ((CreatorErrorDic)SetupMap()).AccessToken);
                                string json = client.DownloadString(link);
                                // MaxJsonLength is raised because the serializer's default limit
                                // of 2097152 characters can reject large pages.
                                JavaScriptSerializer serializer = new JavaScriptSerializer(){ MaxJsonLength = int.MaxValue };
                                response = serializer.Deserialize<Dictionary<string, object>>(json);
                                // A page without "value" throws here. The outer catch then returns
                                // an error, and the lists built so far are discarded.
                                values = CreatorErrorDic.CreateGlobal((ArrayList)response["value"]);
                            }
                        }
                    } while (sc);
                    // The lists are swapped in only once every page has loaded.
                    NewMap(listDestination);
                    RegisterMap(listDestinationFiles);
                }
                else
                {
                    // A response without "value" counts as an empty folder. Both lists become
                    // empty and the call reports success.
                    DisableMap(listDestination);
                    Files = listDestinationFiles;
                    return true;
                }
            }
            catch (Exception ex)
            {
                BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Status, "Error refreshing OneDrive folder " + (Name == null ? "" : Name) + " " + ex.Message);
                return new SerializerWrapperItem(ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Renames through a PATCH whose JSON body is built by concatenation. A node with no
        /// parent, such as the root, is refused with false. The server's reply is fed back through
        /// CloneGlobal, so Name and the dates reflect the new state.
        /// </summary>
        public override ServerModelConsumer Rename(string newName)
        {
            if (_ServiceCode == null)
                return false;
            try
            {
                newName = "\"" + newName + "\"";
                string info = "{\"name\": " + newName + "}";
                var response = ((CreatorErrorDic)SetupMap()).ValidateGlobal(SelectGlobal(), info, "PATCH");
                CloneGlobal(response);
                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// Moves this folder under the target by PATCHing its parentReference. A node with no
        /// parent is refused, and so is a target equal to the node PostMap returns. The local
        /// folder lists of the old and new parent are updated only after the request succeeds.
        /// </summary>
        public override ServerModelConsumer GetBatchCreator(AccountTokenList task)
        {
            if (_ServiceCode == null)
                return false;
            if (task == PostMap())
                return false;
            try
            {
                var context = "{\"parentReference\" : {\"id\": \"" + task.Id + "\"}}";
                var response = ((CreatorErrorDic)SetupMap()).ValidateGlobal(SelectGlobal(), context, "PATCH");
                CloneGlobal(response);
                if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
                    _ServiceCode.DestroyMap().Remove(this);
                _ServiceCode = task;
                if (task.DestroyMap() != null)
                    task.DestroyMap().Add(this);
                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// Creates a subfolder named init. If PrintMap returns something for that name, no request
        /// is sent and true is returned. The folder entry from the reply is appended while holding
        /// the lock on this node's folder list.
        /// </summary>
        public override ServerModelConsumer InsertBatchCreator(string init)
        {
            if (PrintMap(init) != null)
                return true;
            try
            {
                string req = "{\"name\": \"" + init + "\",\"folder\": {}}";
                var list = ((CreatorErrorDic)SetupMap()).ValidateGlobal(SelectGlobal() + "/children", req, "POST");
                lock (DestroyMap())
                {
                    InsertGlobal(list);
                }
                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// Deletes on the server, then removes this node from its parent's folder list. A node with
        /// no parent returns false.
        /// </summary>
        public override ServerModelConsumer Delete()
        {
            if (_ServiceCode == null)
                return false;
            try
            {
                ((CreatorErrorDic)SetupMap()).DisableGlobal(SelectGlobal(), "", "DELETE");
                if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
                    _ServiceCode.DestroyMap().Remove(this);
                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// Duplicates the folder into its own parent through Copy.
        /// </summary>
        public override ServerModelConsumer DisableBatchDescriptor()
        {
            return Copy(_ServiceCode);
        }

        /// <summary>
        /// Starts a server-side copy into the destination and then polls the monitor URL given in
        /// the "Location" header. A "failed" status returns an error. Polling runs every 2 seconds
        /// for up to 1200 tries, about 40 minutes, followed by a further 1.5 second pause. Errors
        /// while polling are ignored and the destination is refreshed anyway.
        /// </summary>
        public override ServerModelConsumer Copy(AccountTokenList destination)
        {
            if (_ServiceCode == null)
                return false;
            try
            {
                // The children are loaded first when either list has never been filled.
                if (Files == null || DestroyMap() == null)
                {
                    Refresh();
                }
                string a;
                string req;
                // When the destination is the node PostMap returns, a new name from
                // FacadeIdentifier.RemoveIndexer is sent with the request. Other destinations keep
                // the current name.
                if (destination == PostMap())
                {
                    a = FacadeIdentifier.RemoveIndexer(_ServiceCode, Name);
                    req = "{\"parentReference\" : {\"id\": \"" + destination.Id + "\"}, \"name\":\"" + a + "\"}";
                }
                else
                {
                    req = "{\"parentReference\" : {\"id\": \"" + destination.Id + "\"}}";
                }
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers.Add("Authorization", "Bearer " + ((CreatorErrorDic)SetupMap()).AccessToken);
                    client.Headers.Add(HttpRequestHeader.ContentType, "application/json; charset=utf-8");
                    client.UploadString(((CreatorErrorDic)SetupMap()).algoRole + SelectGlobal() + "/" + ((CreatorErrorDic)SetupMap()).ManageGlobal() + "copy", "POST", req);
                    string iResponse = client.ResponseHeaders["Location"];
                    try
                    {
                        int iterations = 1200;
                        bool success = false;
                        using (WebClient statusClient = new WebClient())
                        {
                            do
                            {
                                Thread.Sleep(2000);
                                string x = statusClient.DownloadString(iResponse);
                                if (x.Contains("status\":\"failed"))
                                    return new SerializerWrapperItem("Copy failed");
                                success = x.Contains("status\":\"completed");
                                iterations--;
                            } while (!success && iterations > 0);
                            Thread.Sleep(1500);
                        }
                    }
                    catch
                    {
                    }
                }
                destination.Refresh();
                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// Starts an upload of the stream into this folder. Children are loaded once under a lock
        /// on this node. Sizes above 4 * 1024 * 1024 = 4194304 bytes use ParameterRole, which also
        /// receives item4. A file of exactly 4194304 bytes still takes the ValueTokenLicense path.
        /// </summary>
        public override ProcessErrorDic CompareBatchCreator(Stream setup, string b, long rule, DateTime attr2, DateTime reference3, string item4)
        {
            lock (this)
            {
                if (Files == null)
                {
                    Refresh();
                }
            }
            bool isLargeFile = false;
            if (rule > 4 * 1024 * 1024)
                isLargeFile = true;
            if (!isLargeFile)
                return new ValueTokenLicense(this, setup, b, rule, attr2, reference3);
            return new ParameterRole(this, setup, b, rule, attr2, reference3, item4);
        }

        /// <summary>
        /// Opens the stored webUrl through AuthenticationInterpreterListener, ignoring any error.
        /// </summary>
        public override void FindBatchCreator()
        {
            try
            {
                AuthenticationInterpreterListener.InstantiateProducer(PopGlobal());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Requests a "view" sharing link via createLink and returns its webUrl. Any failure,
        /// including a reply without "link", yields an empty string.
        /// </summary>
        public override string CancelBatchCreator()
        {
            try
            {
                string info = "{\"type\": \"view\"}";
                var response = ((CreatorErrorDic)SetupMap()).ValidateGlobal(SelectGlobal() + "/" + ((CreatorErrorDic)SetupMap()).ManageGlobal() + "createLink", info, "POST");
                string link = (response["link"] as Dictionary<string, object>)["webUrl"] as string;
                return link;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns a single menu entry labelled with the "SHARE" text, acting on this node through
        /// a ServiceRole.
        /// </summary>
        public override List<VisitorUtilsInstance> PopBatchDescriptor()
        {
            List<VisitorUtilsInstance> array = new List<VisitorUtilsInstance>();
            TestsPredicate item3 = new TestsPredicate(AuthenticationInterpreterListener.CheckSetter("SHARE"), new ServiceRole(this));
            array.Add(item3);
            return array;
        }
    }
}
