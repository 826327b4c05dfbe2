/*
 * Represents one OneDrive folder and turns folder operations into Graph-style REST calls on paths
 * such as "/me/drive/items/{id}" or "/drives/{driveId}/items/{id}". Each instance keeps a parent
 * list in _ServiceCode and an account object from SetupMap(), and all requests go through that
 * account's SearchOrder, InsertOrder or CloneOrder. Listing JSON is parsed into dictionaries:
 * PopulateInstance fills this folder from one item, and Refresh(obj, …) sorts each child entry
 * into a subfolder or a file. Rename, move, delete and copy first require a parent. After a move
 * or delete they update the parent's child list, and after a copy they refresh the destination.
 */
using AirExplorer.Annotations;
using AirExplorer.Composer;
using AirExplorer.Dictionaries;
using AirExplorer.Items;
using AirExplorer.Listeners;
using AirExplorer.Licensing;
using AirExplorer.Roles;
using AirExplorer.Serialization;
using Renci.Consumers;
using Renci.Instances;
using Renci.Schemes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace AirExplorer.Lists
{
    internal class ComparatorRole : AccountTokenList
    {
        /// <summary>
        /// Caption given at construction. PopulateInstance uses it in place of the server name
        /// "root", and RefreshSharedDrive uses it to build the drive name.
        /// </summary>
        private string _DisplayName;
        /// <summary>
        /// Set by PopulateInstance when the item JSON has a "remoteItem" or "shared" key.
        /// </summary>
        bool m_IsSharedItem = false;
        /// <summary>
        /// Item path relative to the API base, such as "/drives/D/items/X". When it is null,
        /// ExcludeGlobal falls back to the "/me/drive/items/" form.
        /// </summary>
        private string _WebDavUrl;
        private string _WebUrl;
        /// <summary>
        /// Drive id from the item's parentReference. When it is empty, request paths use
        /// "/me/drive" and move or copy bodies leave out "driveId".
        /// </summary>
        private string _OneDriveDriveId;
        /// <summary>
        /// Prefix used by OrderBatchCreator only when the folder has no parent list.
        /// </summary>
        private string _BasePath;

        public override bool TestBatchDescriptor()
        {
            return m_IsSharedItem;
        }

        public string PushOrder()
        {
            return _DisplayName;
        }

        public string LoginOrder()
        {
            return _WebUrl;
        }

        private void SetWebUrl(string value)
        {
            _WebUrl = value;
        }

        public string AssetOrder()
        {
            return _OneDriveDriveId;
        }

        private void SetDriveId(string value)
        {
            _OneDriveDriveId = value;
        }

        public string CompareOrder()
        {
            return _BasePath;
        }

        private void SetBasePath(string value)
        {
            _BasePath = value;
        }

        /// <summary>
        /// Runs the base copy first, then copies every field of this class from the source, which
        /// must also be a ComparatorRole. The WebDav path is read through ExcludeGlobal, so a
        /// source with no stored path passes on the "/me/drive/items/{Id}" form.
        /// </summary>
        public override void RateBatchCreator(PrototypeCode o)
        {
            base.RateBatchCreator(o);
            m_IsSharedItem = (o as ComparatorRole).TestBatchDescriptor();
            _DisplayName = (o as ComparatorRole).PushOrder();
            _WebDavUrl = (o as ComparatorRole).ExcludeGlobal();
            SetWebUrl((o as ComparatorRole).LoginOrder());
            SetDriveId((o as ComparatorRole).AssetOrder());
            SetBasePath((o as ComparatorRole).CompareOrder());
        }

        /// <summary>
        /// Builds the folder from known values without any network call. Only when a drive id is
        /// supplied is an explicit "/drives/{driveId}/items/{folderId}" path stored.
        /// </summary>
        public ComparatorRole(string folderId, string name, PublisherAnnotationRole role, string folderDriveId = null, string basePath = null)
        {
            _ServiceCode = null;
            EnableMap(role);
            Id = folderId;
            _DisplayName = name;
            Name = name;
            SetBasePath(basePath);
            if (folderDriveId != null)
            {
                SetDriveId(folderDriveId);
                _WebDavUrl = "/drives/" + AssetOrder() + "/items/" + Id;
            }
        }

        /// <summary>
        /// Unlike the named constructor, this one fetches the item metadata with LoadInstance and
        /// then lists its children with Refresh. Both steps run in the constructor, and a
        /// LoadInstance failure is swallowed because it only returns false.
        /// </summary>
        public ComparatorRole(string folderId, PublisherAnnotationRole role, string folderDriveId = null)
        {
            _ServiceCode = null;
            EnableMap(role);
            Id = folderId;
            if (folderDriveId != null)
            {
                SetDriveId(folderDriveId);
                _WebDavUrl = "/drives/" + AssetOrder() + "/items/" + Id;
            }
            LoadInstance();
            Refresh();
        }

        /// <summary>
        /// Used for child entries found while listing. The parent list becomes _ServiceCode, and
        /// the new folder takes the parent's account before PopulateInstance reads the JSON.
        /// </summary>
        public ComparatorRole(Dictionary<string, object> values, AccountTokenList cfg)
        {
            var parent = cfg as ComparatorRole;
            _ServiceCode = cfg;
            EnableMap(parent.SetupMap());
            PopulateInstance(values);
        }

        public ComparatorRole(Dictionary<string, object> values, PublisherAnnotationRole cfg)
        {
            _ServiceCode = null;
            EnableMap(cfg);
            PopulateInstance(values);
        }

        /// <summary>
        /// Request path for this item. For example, with no stored path and Id "ABC", it returns
        /// "/me/drive/items/ABC".
        /// </summary>
        internal string ExcludeGlobal()
        {
            return _WebDavUrl == null ? "/me/drive/items/" + Id : _WebDavUrl;
        }

        /// <summary>
        /// Picks the request path from the item JSON. For a "remoteItem" entry with id R whose
        /// parentReference.driveId is D, it returns "/drives/D/items/R" and also stores D. A
        /// "shared" entry uses its own Id and drive. Anything else depends on whether a drive id is
        /// already known.
        /// </summary>
        private string CreateWebDavPath(Dictionary<string, object> values)
        {
            if (values != null)
            {
                if (values.ContainsKey("remoteItem"))
                {
                    var remoteProperties = values["remoteItem"] as Dictionary<string, object>;
                    var remoteId = remoteProperties["id"] as string;

                    var parent = remoteProperties["parentReference"] as Dictionary<string, object>;
                    SetDriveId(parent["driveId"] as string);

                    return "/drives/" + AssetOrder() + "/items/" + remoteId;
                }
                else if (values.ContainsKey("shared"))
                {
                    if (values.ContainsKey("parentReference"))
                    {
                        var parent = values["parentReference"] as Dictionary<string, object>;
                        SetDriveId(parent["driveId"] as string);
                        return "/drives/" + AssetOrder() + "/items/" + Id;
                    }
                    else
                        return "/me/drive/items/" + Id;
                }
            }
            if (string.IsNullOrEmpty(AssetOrder()))
                return "/me/drive/items/" + Id;

            return "/drives/" + AssetOrder() + "/items/" + Id;
        }

        /// <summary>
        /// Builds the display path by recursion through the parents. For example, a parent path
        /// "Docs" and Name "Reports" give "Docs/Reports". With no parent but a base path "X", the
        /// result is "X/Reports".
        /// </summary>
        public override string OrderBatchCreator()
        {
            // When no parent object exists but a parent id is recorded, a parent is built on
            // demand through the constructor that loads it from the server. That parent then
            // recurses the same way.
            if (_ServiceCode == null && AwakeMap() != null)
                _ServiceCode = new ComparatorRole(AwakeMap(), (PublisherAnnotationRole)SetupMap(), AssetOrder());

            if (_ServiceCode != null)
                return _ServiceCode.OrderBatchCreator() + "/" + Name;

            if (!string.IsNullOrEmpty(CompareOrder()))
                return CompareOrder() + "/" + Name;

            return Name;
        }

        /// <summary>
        /// Renames the item with a PATCH whose body is {"name": "&lt;newName&gt;"} and reloads this
        /// object from the response. An item without a parent list returns false without any
        /// request. Errors come back wrapped in SerializerWrapperItem.
        /// </summary>
        public override ServerModelConsumer Rename(string newName)
        {
            if (_ServiceCode == null)
                return false;

            try
            {
                // The quotes are added here so that the next line can place the value straight
                // into the JSON body.
                newName = "\"" + newName + "\"";
                string values = "{\"name\": " + newName + "}";
                var response = (SetupMap() as PublisherAnnotationRole).SearchOrder(ExcludeGlobal(), values, "PATCH", false);
                PopulateInstance(response);
                return true;
            }
            catch (Exception e)
            {
                return new SerializerWrapperItem(e.Message);
            }
        }

        /// <summary>
        /// Moves this item under destination with a PATCH on parentReference. The request is
        /// refused when there is no parent, or when destination equals what PostMap() returns.
        /// </summary>
        public override ServerModelConsumer GetBatchCreator(AccountTokenList destination)
        {
            if (_ServiceCode == null)
            {
                return false;
            }

            if (destination == PostMap())
            {
                return false;
            }

            try
            {
                string values;
                // The drive id goes into the body only when the destination has one, so moves
                // inside the default drive send just the folder id.
                if (string.IsNullOrEmpty((destination as ComparatorRole).AssetOrder()))
                    values = "{\"parentReference\" : {\"id\": \"" + destination.Id + "\"}}";
                else
                    values = "{\"parentReference\" : {\"driveId\": \"" + (destination as ComparatorRole).AssetOrder() + "\", \"id\": \"" + destination.Id + "\"}}";
                var response = (SetupMap() as PublisherAnnotationRole).SearchOrder(ExcludeGlobal(), values, "PATCH", true);
                // A response with "status" is handled as a deferred result. Here the new id comes
                // from "resourceId", and the parent and drive are taken from the destination
                // instead of from item JSON.
                if (response.ContainsKey("status"))
                {
                    CalculateMap(destination.Id);
                    SetDriveId((destination as ComparatorRole).AssetOrder());

                    Id = (string)response["resourceId"];
                    _WebDavUrl = "/drives/" + AssetOrder() + "/items/" + Id;
                }
                else
                    PopulateInstance(response);

                // Moves this object from the old parent's child list to the destination's, so that
                // cached listings match the server without a refresh.
                if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
                    _ServiceCode.DestroyMap().Remove(this);
                _ServiceCode = destination;
                if (destination.DestroyMap() != null)
                    destination.DestroyMap().Add(this);

                return true;
            }
            catch (Exception e)
            {
                return new SerializerWrapperItem(e.Message);
            }
        }

        /// <summary>
        /// Creates a subfolder with a POST to "children" and a body that holds an empty "folder"
        /// facet. If PrintMap already finds the name, it returns true without sending any request.
        /// </summary>
        public override ServerModelConsumer InsertBatchCreator(string folderName)
        {
            if (PrintMap(folderName) != null)
                return true;

            try
            {
                string values = "{\"name\": \"" + folderName + "\",\"folder\": {}}";
                var response = (SetupMap() as PublisherAnnotationRole).SearchOrder(ExcludeGlobal() + "/children", values, "POST", false);
                // The new entry is added to the default child lists of this folder. The lock keeps
                // that change in order with any other code that locks the same list.
                lock (DestroyMap())
                    Refresh(response);

                return true;
            }
            catch (Exception e)
            {
                return new SerializerWrapperItem(e.Message);
            }
        }

        /// <summary>
        /// Sends DELETE for this item's path, then drops it from the parent's child list. A folder
        /// with no parent list is never deleted.
        /// </summary>
        public override ServerModelConsumer Delete()
        {
            if (_ServiceCode == null)
                return false;

            try
            {
                (SetupMap() as PublisherAnnotationRole).CloneOrder(ExcludeGlobal(), "", "DELETE", false);

                if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
                    _ServiceCode.DestroyMap().Remove(this);

                return true;
            }
            catch (Exception e)
            {
                return new SerializerWrapperItem(e.Message);
            }
        }

        /// <summary>
        /// Starts a server-side copy with POST ".../copy", then polls the URL returned in the
        /// Location header until it reports completion. Finally it refreshes the destination so the
        /// copy appears there.
        /// </summary>
        public override ServerModelConsumer Copy(AccountTokenList destination)
        {
            if (_ServiceCode == null)
                return false;

            if (destination == PostMap())
                return false;

            try
            {
                // Makes sure this folder's own lists are loaded before the copy starts.
                if (Files == null || DestroyMap() == null)
                    Refresh();

                string values;
                if (string.IsNullOrEmpty((destination as ComparatorRole).AssetOrder()))
                    values = "{\"parentReference\" : {\"id\": \"" + destination.Id + "\"}}";
                else
                    values = "{\"parentReference\" : {\"driveId\": \"" + (destination as ComparatorRole).AssetOrder() + "\", \"id\": \"" + destination.Id + "\"}}";

                using (var webc = new WebClient())
                {
                    webc.Encoding = Encoding.UTF8;
                    // The request is sent with WebClient directly, with a bearer token and a JSON
                    // content type, because the Location response header is needed. The URL is the
                    // account's _WriterRole base plus this item's path.
                    webc.Headers.Add("Authorization", "Bearer " + (SetupMap() as PublisherAnnotationRole).AccessToken);
                    webc.Headers.Add(HttpRequestHeader.ContentType, "application/json; charset=utf-8");
                    webc.UploadString((SetupMap() as PublisherAnnotationRole)._WriterRole + ExcludeGlobal() + "/copy", "POST", values);

                    var microsoftAsyncMonitorUrl = webc.ResponseHeaders["Location"];
                    var lCopyStatusCheckCounter = 1200;
                    using (var webc1 = new WebClient())
                    {
                        while (true)
                        {
                            System.Threading.Thread.Sleep(2000);
                            // The monitor URL is fetched with a second client that has no
                            // Authorization header.
                            var statusResponseString = webc1.DownloadString(microsoftAsyncMonitorUrl);
                            lCopyStatusCheckCounter--;

                            // A failed status is turned into an exception whose text is the
                            // error's "message", followed by ". " and its "code" when present. The
                            // catch below then wraps that text.
                            if (statusResponseString.Contains("status\":\"failed"))
                            {
                                var message = "";
                                var statusResult = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize(statusResponseString, typeof(Dictionary<string, object>)) as Dictionary<string, object>;

                                statusResult = statusResult["error"] as Dictionary<string, object>;
                                if (statusResult.ContainsKey("message"))
                                    message = statusResult["message"] as string;
                                if (statusResult.ContainsKey("code"))
                                    message = message + ". " + statusResult["code"]?.ToString();

                                throw new Exception(message);
                            }

                            // The loop ends on "completed" or after 1200 polls of 2 seconds each
                            // (about 40 minutes). When the budget runs out, the copy fails.
                            if (statusResponseString.Contains("status\":\"completed"))
                                break;
                            if (lCopyStatusCheckCounter <= 0)
                                throw new Exception("The copy operation did not complete.");
                        }

                        // Pauses briefly after completion and before the destination is listed.
                        System.Threading.Thread.Sleep(1500);
                    }
                }

                destination.Refresh();
                return true;

            }
            catch(WebException e)
            {
                // WebException errors are first passed through PublisherAnnotationRole.DefineOrder
                // so that the returned message comes from that call.
                return new SerializerWrapperItem(PublisherAnnotationRole.DefineOrder(e).Message);
            }
            catch (Exception e)
            {
                return new SerializerWrapperItem(e.Message);
            }
        }

        /// <summary>
        /// Chooses the upload path for a file. Size 0, or a size under 4,194,304 bytes when the
        /// account is a RulesRole, gives a QueueDispatcherSerializer single-request upload. For
        /// example, 3 MB on a RulesRole goes single, while 5 MB goes to the chunked ContainerRole.
        /// </summary>
        public override ProcessErrorDic CompareBatchCreator(Stream instance, string fileName, long size, DateTime createdDate, DateTime modifiedDate, string cust4)
        {
            // Loads the child lists once under a lock on this folder, so concurrent uploads do not
            // all trigger a listing.
            lock (this)
            {
                if (Files == null)
                    Refresh();
            }

            bool chunkTransfer = size > 0;
            if (SetupMap() is RulesRole && size < (long)(4 * 1024 * 1024))
            {
                chunkTransfer = false;
            }

            if (chunkTransfer == false)
                return new QueueDispatcherSerializer(this, instance, fileName, size, createdDate, modifiedDate);

            return new ContainerRole(this, instance, fileName, size, createdDate, modifiedDate, cust4);
        }

        public override ServerModelConsumer Refresh()
        {
            try
            {
                // An Id that itself starts with "/drives/" stands for a shared drive, which is
                // listed from the shared-with-me feed instead.
                if (Id.StartsWith("/drives/"))
                    return RefreshSharedDrive();

                var response = (SetupMap() as PublisherAnnotationRole).InsertOrder(ExcludeGlobal() + "/children", "expand=thumbnails", false);
                var directories = new List<AccountTokenList>();
                var files = new List<MapperCode>();

                // A response without "value" stores empty lists through DisableMap and Files
                // instead of NewMap and RegisterMap.
                if (!response.ContainsKey("value"))
                {
                    DisableMap(directories);
                    Files = files;
                    return true;
                }

                ArrayList values = PublisherAnnotationRole.PrintOrder((ArrayList)response["value"]);
                var cont = true;
                while (cont)
                {
                    foreach (Dictionary<string, object> value in values)
                    {
                        Refresh(value, directories, files);
                    }

                    cont = response.ContainsKey("children@odata.nextLink") || response.ContainsKey("@odata.nextLink");
                    if (cont)
                    {
                        string nextLink;
                        if (response.ContainsKey("children@odata.nextLink"))
                            nextLink = response["children@odata.nextLink"] as string;
                        else
                            nextLink = response["@odata.nextLink"] as string;

                        // Follow-up pages are requested by the full nextLink with an empty query
                        // and the last flag set to true, unlike the first request.
                        response = (SetupMap() as PublisherAnnotationRole).InsertOrder(nextLink, "", true);
                        values = PublisherAnnotationRole.PrintOrder((ArrayList)response["value"]);
                    }
                }

                NewMap(directories);
                RegisterMap(files);
                return true;
            }
            catch (Exception e)
            {
                // Errors whose message mentions 503 or 504 are retried once through
                // RefreshWithSmallPages. Other errors are logged and returned as a
                // SerializerWrapperItem.
                if (e.Message.Contains("503") || e.Message.Contains("504"))
                    return RefreshWithSmallPages();

                BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Status, "Error refreshing OneDrive folder " + Name + " " + e.Message);
                return new SerializerWrapperItem(e.Message);
            }
        }

        /// <summary>
        /// Passes this folder's web URL to AuthenticationInterpreterListener.InstantiateProducer.
        /// Any exception is ignored.
        /// </summary>
        public override void FindBatchCreator()
        {
            try
            {
                AuthenticationInterpreterListener.InstantiateProducer(LoginOrder());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Requests a "view" sharing link through createLink and returns its webUrl. Any failure,
        /// including a missing "link" key, gives an empty string.
        /// </summary>
        public override string CancelBatchCreator()
        {
            try
            {
                var values = "{\"type\": \"view\"}";
                var response = (SetupMap() as PublisherAnnotationRole).SearchOrder(ExcludeGlobal() + "/createLink", values, "POST", false);
                var webLink = (response["link"] as Dictionary<string, object>)["webUrl"] as string;
                return webLink;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns a one-entry list that pairs the "SHARE" text from CheckSetter with a
        /// BroadcasterRole for this folder.
        /// </summary>
        public override List<VisitorUtilsInstance> PopBatchDescriptor()
        {
            var tempResult = new List<VisitorUtilsInstance>();

            var tempItem = new TestsPredicate(AuthenticationInterpreterListener.CheckSetter("SHARE"), new BroadcasterRole(this));
            tempResult.Add(tempItem);

            return tempResult;
        }

        /// <summary>
        /// Used while resolving a root folder. A drive list entry matches when its Id equals either
        /// this folder's Id or its Name.
        /// </summary>
        private bool IsRootMatch(AccountTokenList folder)
        {
            return folder.Id == Id || folder.Id == Name;
        }

        /// <summary>
        /// Copies the item JSON into this object. "name" and "id" are required. The parent id and
        /// drive id come from "parentReference" when present.
        /// </summary>
        private void PopulateInstance(Dictionary<string, object> values)
        {
            Name = (string)values["name"];
            Id = (string)values["id"];

            if (values.ContainsKey("parentReference"))
            {
                var parent = (Dictionary<string, object>)values["parentReference"];
                if (parent.ContainsKey("id"))
                    CalculateMap(parent["id"] as string);
                else
                    CalculateMap(null);
                if (parent.ContainsKey("driveId"))
                    SetDriveId(parent["driveId"] as string);
            }

            // A top-level item named "root" has its name replaced unless the account's
            // DestroyOrder accepts it. RulesRole accounts always get the replacement. The caption
            // is preferred; otherwise the name comes from the matching entry in the drive list, or
            // from the drive list itself.
            if (Name == "root" && AwakeMap() == null)
            {
                if (SetupMap() is RulesRole || !(SetupMap() as PublisherAnnotationRole).DestroyOrder(this))
                {
                    if (_DisplayName != null)
                    {
                        Name = _DisplayName;
                    }
                    else
                    {
                        var drivesList = ((PublisherAnnotationRole)SetupMap()).CountBatchDescriptor(AssetOrder());
                        if (drivesList != null)
                        {
                            var drivePredicated = drivesList.DestroyMap().FirstOrDefault(IsRootMatch);
                            if (drivePredicated != null)
                            {
                                // When a matching drive entry is found, the drive list becomes
                                // this folder's parent, so OrderBatchCreator paths start from it.
                                _ServiceCode = drivesList;
                                Name = drivePredicated.Name;
                            }
                            else
                                Name = drivesList.Name;
                        }
                    }
                }
            }

            // Dates come from "fileSystemInfo" when present and from the top-level fields
            // otherwise. A failed TryParse leaves default(DateTime).
            var date_to_use = values;
            if (values.ContainsKey("fileSystemInfo"))
            {
                date_to_use = (Dictionary<string, object>)values["fileSystemInfo"];
            }

            DateTime createdDate;
            DateTime.TryParse((string)date_to_use["createdDateTime"], null, DateTimeStyles.RoundtripKind, out createdDate);
            RemoveMock(createdDate);

            DateTime lastModifiedDate;
            DateTime.TryParse((string)date_to_use["lastModifiedDateTime"], null, DateTimeStyles.RoundtripKind, out lastModifiedDate);
            CheckMock(lastModifiedDate);

            if (values.ContainsKey("size"))
                Size = Int64.Parse(values["size"].ToString());

            m_IsSharedItem = values.ContainsKey("remoteItem") || values.ContainsKey("shared");
            if (values.ContainsKey("webUrl"))
                SetWebUrl(values["webUrl"] as string);

            // Computed last, because CreateWebDavPath may fall back to the drive id set above.
            _WebDavUrl = CreateWebDavPath(values);
        }

        /// <summary>
        /// Sorts one child entry into a folder or a file. Entries with "folder", and remote items
        /// whose remoteItem has "folder", become ComparatorRole children. Other remote items are
        /// skipped. Everything else becomes an AuthenticationRole file. When no lists are given,
        /// the folder's current DestroyMap() and Files lists are used.
        /// </summary>
        private void Refresh(Dictionary<string, object> obj, List<AccountTokenList> directories = null, List<MapperCode> files = null)
        {
            if (directories == null)
                directories = DestroyMap();
            if (files == null)
                files = Files;

            if (obj.ContainsKey("folder"))
            {
                var folder = new ComparatorRole(obj, this);
                directories.Add(folder);
            }
            else
            {
                if (obj.ContainsKey("remoteItem"))
                {
                    if ((obj["remoteItem"] as Dictionary<string, object>).ContainsKey("folder"))
                    {
                        var folder = new ComparatorRole(obj, this);
                        directories.Add(folder);
                    }
                }
                else
                {
                    var file = new AuthenticationRole(obj, this);
                    files.Add(file);
                }
            }
        }

        /// <summary>
        /// Lists a shared drive from "/me/drive/sharedWithMe". It keeps only remote items whose
        /// parent driveId appears inside this folder's Id, and failures on single entries are
        /// skipped. An empty response, or one without "value", returns false and leaves the current
        /// lists in place.
        /// </summary>
        private bool RefreshSharedDrive()
        {
            try
            {
                Name = _DisplayName + " Drive";
                var directories = new List<AccountTokenList>();
                var files = new List<MapperCode>();

                var response = (SetupMap() as PublisherAnnotationRole).InsertOrder("/me/drive/sharedWithMe", "", false);
                if (response.Count == 0 || !response.ContainsKey("value"))
                    return false;

                foreach (Dictionary<string, object> value in PublisherAnnotationRole.PrintOrder((ArrayList)response["value"]))
                {
                    try
                    {
                        var remoteItem = (Dictionary<string, object>)value["remoteItem"];
                        var driveId = (string)((Dictionary<string, object>)remoteItem["parentReference"])["driveId"];
                        if (Id.Contains(driveId))
                            Refresh(remoteItem, directories, files);
                    }
                    catch
                    {
                    }
                }

                NewMap(directories);
                RegisterMap(files);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Fetches this item's own metadata, using its path with a trailing slash, and applies it.
        /// Any failure returns false and leaves the fields unchanged.
        /// </summary>
        private bool LoadInstance()
        {
            try
            {
                var response = (SetupMap() as PublisherAnnotationRole).InsertOrder(ExcludeGlobal() + "/", "", false);
                PopulateInstance(response);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Fallback listing that requests pages of 20 items without thumbnails. It otherwise
        /// follows the same paging as Refresh. A failure here is logged and returns false, with no
        /// further retry.
        /// </summary>
        private bool RefreshWithSmallPages()
        {
            try
            {
                if (Id.StartsWith("/drives/"))
                    return RefreshSharedDrive();

                var response = (SetupMap() as PublisherAnnotationRole).InsertOrder(ExcludeGlobal() + "/children", "top=20", false);
                var directories = new List<AccountTokenList>();
                var files = new List<MapperCode>();

                if (!response.ContainsKey("value"))
                {
                    DisableMap(directories);
                    Files = files;
                    return true;
                }

                ArrayList values = PublisherAnnotationRole.PrintOrder((ArrayList)response["value"]);
                var cont = true;
                while (cont)
                {
                    foreach (Dictionary<string, object> value in values)
                    {
                        Refresh(value, directories, files);
                    }

                    cont = response.ContainsKey("children@odata.nextLink") || response.ContainsKey("@odata.nextLink");
                    if (cont)
                    {
                        string nextLink;
                        if (response.ContainsKey("children@odata.nextLink"))
                            nextLink = response["children@odata.nextLink"] as string;
                        else
                            nextLink = response["@odata.nextLink"] as string;

                        response = (SetupMap() as PublisherAnnotationRole).InsertOrder(nextLink, "", true);
                        values = PublisherAnnotationRole.PrintOrder((ArrayList)response["value"]);
                    }
                }

                NewMap(directories);
                RegisterMap(files);
                return true;
            }
            catch (Exception e)
            {
                BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Status, "Error refreshing OneDrive folder " + Name + " " + e.Message);
                return false;
            }
        }
    }
}
