/*
 * Wraps one drive item, parsed from a JSON dictionary, and maps its actions onto REST calls under
 * the item's request path: rename, timestamp change, delete, move, copy, thumbnail fetch, download
 * link, share link and version history. The constructors and most PATCH replies go through
 * DeleteGlobal, which refreshes Name, Id, parent, dates, size, web URL, thumbnail URL and the
 * cached path. FillGlobal supplies that path, and the request methods append a sub-resource to it
 * and send it through the PublisherAnnotationRole from SetupMap. The parent list in _ServiceCode
 * gates rename, delete, move and copy, and it is told when the item leaves or joins a folder.
 */
namespace Renci.Instances
{
    internal class AuthenticationRole : AirExplorer.Lists.MapperCode
    {
        /// <summary>
        /// Cached thumbnail bytes from SelectBatchCreator; once set, later calls return them
        /// without another request.
        /// </summary>
        private byte[] _InvocationRole;
        /// <summary>
        /// Web URL taken from "webUrl" and handed to the listener by FindBatchCreator.
        /// </summary>
        private string _StructRole;
        /// <summary>
        /// Thumbnail URL picked by SortGlobal; null or empty makes SelectBatchCreator query the
        /// thumbnails endpoint.
        /// </summary>
        private string readerRole;
        /// <summary>
        /// Drive id from parentReference; when empty, ViewGlobal builds a /me/drive path instead of
        /// a /drives/{id} path.
        /// </summary>
        private string configRole;
        /// <summary>
        /// Cached request path built by ViewGlobal or by a move; while null, FillGlobal falls back
        /// to the /me/drive form.
        /// </summary>
        private string _RegRole;
        #region getter-setter fields
        public string GetGlobal() => _StructRole;
        void ForgotGlobal(string webUrl) => _StructRole = webUrl;
        public string ComputeGlobal() => readerRole;
        void ReadGlobal(string first) => readerRole = first;
        public string RunGlobal() => configRole;
        void WriteGlobal(string reference) => configRole = reference;
        #endregion
        /// <summary>
        /// The map comes from the parent list, so the item uses the same connection as its folder.
        /// </summary>
        public AuthenticationRole(System.Collections.Generic.Dictionary<string, object> def, AirExplorer.Lists.AccountTokenList counter)
        {
            _ServiceCode = counter;          
            EnableMap(counter.SetupMap());
            DeleteGlobal(def);
        }
        /// <summary>
        /// With no parent list, _ServiceCode stays null until OrderBatchCreator builds one from
        /// AwakeMap; until then Rename, Delete, move and copy return false.
        /// </summary>
        public AuthenticationRole(System.Collections.Generic.Dictionary<string, object> item, AirExplorer.Roles.PublisherAnnotationRole reg)
        {
            _ServiceCode = null;          
            EnableMap(reg);
            DeleteGlobal(item);
        }
        /// <summary>
        /// Copies path, web URL, thumbnail URL and drive id from another item; the as casts assume
        /// param is an AuthenticationRole, otherwise the accessor calls throw
        /// NullReferenceException. Cached thumbnail bytes are not copied.
        /// </summary>
        public override void RateBatchCreator(AirExplorer.Annotations.PrototypeCode param)
        {
            base.RateBatchCreator(param);
            _RegRole = (param as AuthenticationRole).FillGlobal();
            ForgotGlobal((param as AuthenticationRole).GetGlobal());
            ReadGlobal((param as AuthenticationRole).ComputeGlobal());
            WriteGlobal((param as AuthenticationRole).RunGlobal());
        }
        /// <summary>
        /// Example: with no cached path and Id "A1", the result is "/me/drive/items/A1".
        /// </summary>
        internal string FillGlobal() => _RegRole ?? "/me/drive/items/" + Id;
        /// <summary>
        /// A "shared" item with parentReference is addressed through the owning drive and
        /// overwrites the stored drive id; e.g. driveId "d7" and Id "A1" give
        /// "/drives/d7/items/A1". Other items use a drive id recorded earlier, if any.
        /// </summary>
        string ViewGlobal(System.Collections.Generic.Dictionary<string, object> v)
        {
            if (v.ContainsKey("shared"))
            {
                if (v.ContainsKey("parentReference"))
                {
                    var parentReference = v["parentReference"] as System.Collections.Generic.Dictionary<string, object>;
                    WriteGlobal(parentReference["driveId"] as string);
                    return "/drives/" + RunGlobal() + "/items/" + Id;
                }
                else
                    return "/me/drive/items/" + Id;
            }
            else if (!string.IsNullOrEmpty(RunGlobal()))
                return "/drives/" + RunGlobal() + "/items/" + Id;
            else
                return "/me/drive/items/" + Id;
        }
        public override string OrderBatchCreator()
        {
            // Builds the parent list lazily from AwakeMap, passing the drive id so the parent is
            // addressed on the same drive.
            if (_ServiceCode == null && AwakeMap() != null)
                _ServiceCode = new AirExplorer.Lists.ComparatorRole(AwakeMap(), (AirExplorer.Roles.PublisherAnnotationRole)SetupMap(), RunGlobal());

            // The path is built recursively: each parent's path plus "/" plus this Name; with no
            // parent, Name alone is returned.
            if (_ServiceCode != null)
                return _ServiceCode.OrderBatchCreator() + "/" + Name;

            return Name;
        }
        /// <summary>
        /// Requests the item path with a trailing slash and returns the parsed response dictionary.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, object> InsertBatchDescriptor() => (SetupMap() as AirExplorer.Roles.PublisherAnnotationRole).InsertOrder(FillGlobal() + "/", "", false);

        /// <summary>
        /// Fills all fields from a response dictionary. "name", "id", "size", "createdDateTime" and
        /// "lastModifiedDateTime" must exist, or KeyNotFoundException is thrown. ViewGlobal runs
        /// last because it reads Id and the drive id set earlier.
        /// </summary>
        void DeleteGlobal(System.Collections.Generic.Dictionary<string, object> v)
        {
            Name = (string)v["name"];
            Id = (string)v["id"];

            if (v.ContainsKey("parentReference"))
            {
                var parentReference = (System.Collections.Generic.Dictionary<string, object>)v["parentReference"];
                CalculateMap(parentReference["id"] as string);

                if (parentReference.ContainsKey("driveId"))
                    WriteGlobal(parentReference["driveId"] as string);
            }

            var fileSystemInfo = v;
            // Dates come from the nested fileSystemInfo object when present, otherwise from the
            // top-level entries.
            if (v.ContainsKey("fileSystemInfo"))
                fileSystemInfo = (System.Collections.Generic.Dictionary<string, object>)v["fileSystemInfo"];

            // RoundtripKind keeps the UTC or offset kind of the ISO text; a failed parse leaves
            // DateTime.MinValue, which is still stored.
            System.DateTime.TryParse((string)fileSystemInfo["createdDateTime"], null, System.Globalization.DateTimeStyles.RoundtripKind, out System.DateTime createdDateTime);
            RemoveMock(createdDateTime);

            System.DateTime.TryParse((string)fileSystemInfo["lastModifiedDateTime"], null, System.Globalization.DateTimeStyles.RoundtripKind, out System.DateTime lastModifiedDateTime);
            CheckMock(lastModifiedDateTime);

            // Goes through ToString because the deserialized number may be int, long or decimal.
            Size = long.Parse(v["size"].ToString());

            if (v.ContainsKey("webUrl"))
                ForgotGlobal(v["webUrl"] as string);

            // A null from SortGlobal clears any earlier thumbnail URL.
            ReadGlobal(SortGlobal(v));

            _RegRole = ViewGlobal(v);
        }
        /// <summary>
        /// Sends a PATCH with a JSON "name" body and re-parses the reply, so Name, Id and path
        /// match the server.
        /// </summary>
        public override Renci.Consumers.ServerModelConsumer Rename(string newName)
        {
            if (_ServiceCode == null)
                return false;

            try
            {
                // The name is wrapped in quotes as a JSON string literal; its content is inserted
                // as is.
                newName = "\"" + newName + "\"";
                string request = "{\"name\": " + newName + "}";
                string requestURL = FillGlobal();
                System.Collections.Generic.Dictionary<string, object> response = (SetupMap() as AirExplorer.Roles.PublisherAnnotationRole).SearchOrder(requestURL, request, "PATCH", false);
                DeleteGlobal(response);
                return true;
            }
            catch (System.Exception ex) { return new AirExplorer.Items.SerializerWrapperItem(ex.Message); }
        }
        /// <summary>
        /// Sets both timestamps in one PATCH under fileSystemInfo, using the round-trip "o" format,
        /// e.g. "2020-01-02T03:04:05.0000000Z". It returns false on any exception and re-parses the
        /// reply on success.
        /// </summary>
        public override bool ValidateBatchCreator(System.DateTime key, System.DateTime b)
        {
            try
            {
                string request = "{\"fileSystemInfo\": {\"createdDateTime\" : \"" + key.ToString("o") + "\", \"lastModifiedDateTime\" : \"" + b.ToString("o") + "\"}}";
                System.Collections.Generic.Dictionary<string, object> response = (SetupMap() as AirExplorer.Roles.PublisherAnnotationRole).SearchOrder(FillGlobal(), request, "PATCH", false);
                DeleteGlobal(response);
            }
            catch (System.Net.WebException error)
            {
                if (error.Response != null)
                {
                    using (var stream = error.Response.GetResponseStream())
                    {
                        using (var reader = new System.IO.StreamReader(stream))
                        {
                            var info = reader.ReadToEnd();
                        }
                    }
                }

                return false;
            }
            catch { return false; }

            return true;
        }
        /// <summary>
        /// Sends DELETE on the item path; on success a parent with a loaded Files list is told
        /// through InsertMap.
        /// </summary>
        public override Renci.Consumers.ServerModelConsumer Delete()
        {
            if (_ServiceCode == null)
                return false;

            try
            {
                (SetupMap() as AirExplorer.Roles.PublisherAnnotationRole).SearchOrder(FillGlobal(), "", "DELETE", false);
                if (_ServiceCode != null && _ServiceCode.Files != null)
                    _ServiceCode.InsertMap(this);

                return true;
            }
            catch (System.Exception ex) { return new AirExplorer.Items.SerializerWrapperItem(ex.Message); }
        }
        /// <summary>
        /// Moves the item under reference by patching parentReference. It returns false without a
        /// parent list or when the target is already the parent (PostMap).
        /// </summary>
        public override Renci.Consumers.ServerModelConsumer GetBatchCreator(AirExplorer.Lists.AccountTokenList reference)
        {
            if (_ServiceCode == null)
                return false;

            if (reference == PostMap())
                return false;

            try
            {
                string body;
                // The cast assumes the destination is a ComparatorRole; its drive id goes into the
                // body only when non-empty.
                if (string.IsNullOrEmpty((reference as AirExplorer.Lists.ComparatorRole).AssetOrder()))
                    body = "{\"parentReference\" : {\"id\": \"" + reference.Id + "\"}}";
                else
                    body = "{\"parentReference\" : {\"driveId\": \"" + (reference as AirExplorer.Lists.ComparatorRole).AssetOrder() + "\", \"id\": \"" + reference.Id + "\"}}";
                
                System.Collections.Generic.Dictionary<string, object> response = (SetupMap() as AirExplorer.Roles.PublisherAnnotationRole).SearchOrder(FillGlobal(), body, "PATCH", true);
                // A reply with "status" carries only a "resourceId", so parent, drive id, Id and
                // path are set locally; any other reply is a full item and is re-parsed.
                if (response.ContainsKey("status"))
                {
                    CalculateMap(reference.Id);
                    WriteGlobal((reference as AirExplorer.Lists.ComparatorRole).AssetOrder());
                    Id = (string)response["resourceId"];
                    _RegRole = "/drives/" + RunGlobal() + "/items/" + Id;
                }
                else
                {
                    DeleteGlobal(response);
                }

                // The old parent must be notified before _ServiceCode is replaced, or the item
                // would stay listed there.
                if (_ServiceCode != null && _ServiceCode.Files != null)
                    _ServiceCode.InsertMap(this);

                _ServiceCode = reference;

                // The new parent adds the item only if its Files list is loaded.
                if (reference.Files != null)
                    reference.CloneMap(this);

                return true;
            }
            catch (System.Exception ex) { return new AirExplorer.Items.SerializerWrapperItem(ex.Message); }
        }
        /// <summary>
        /// Copies the item under destination through the asynchronous /copy call, then polls the
        /// monitor URL from the Location header until the copy completes, fails or times out.
        /// </summary>
        public override Renci.Consumers.ServerModelConsumer Copy(AirExplorer.Lists.AccountTokenList destination)
        {
            if (_ServiceCode != null)
            {
                if (destination == PostMap())
                    return false;

                try
                {
                    string body;
                    if (string.IsNullOrEmpty((destination as AirExplorer.Lists.ComparatorRole).AssetOrder()))
                        body = "{\"parentReference\" : {\"id\": \"" + destination.Id + "\"}}";
                    else
                        body = "{\"parentReference\" : {\"driveId\": \"" + (destination as AirExplorer.Lists.ComparatorRole).AssetOrder() + "\", \"id\": \"" + destination.Id + "\"}}";

                    using (System.Net.WebClient webClient = new System.Net.WebClient())
                    {
                        webClient.Encoding = System.Text.Encoding.UTF8;
                        // Built by hand with the bearer token and the _WriterRole base URL because
                        // the Location response header is needed, which SearchOrder does not
                        // return.
                        webClient.Headers.Add("Authorization", "Bearer " + (SetupMap() as AirExplorer.Roles.PublisherAnnotationRole).AccessToken);
                        webClient.Headers.Add(System.Net.HttpRequestHeader.ContentType, "application/json; charset=utf-8");
                        webClient.UploadString((SetupMap() as AirExplorer.Roles.PublisherAnnotationRole)._WriterRole + FillGlobal() + "/copy", "POST", body);

                        string monitorURL = webClient.ResponseHeaders["Location"];

                        // 1200 polls at 2000 ms each allow about 2400 s, roughly 40 minutes.
                        int limit = 1200;
                        using (System.Net.WebClient monitor = new System.Net.WebClient())
                        {
                            do
                            {
                                System.Threading.Thread.Sleep(2000);
                                string check = monitor.DownloadString(monitorURL);
                                limit--;

                                // Status is found by substring match on the raw JSON, so it relies
                                // on no whitespace between "status" and the value.
                                if (check.Contains("status\":\"failed"))
                                {
                                    // On failure, message and code are joined, e.g. "Item not
                                    // found" and "notFound" give "Item not found. notFound".
                                    string info = "";
                                    System.Web.Script.Serialization.JavaScriptSerializer jss = new System.Web.Script.Serialization.JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
                                    var result = jss.Deserialize<System.Collections.Generic.Dictionary<string, object>>(check);
                                    result = result["error"] as System.Collections.Generic.Dictionary<string, object>;
                                    if (result.ContainsKey("message"))
                                        info = result["message"] as string;

                                    if (result.ContainsKey("code"))
                                        info = info + ". " + result["code"]?.ToString();

                                    throw new System.Exception(info);
                                }
                                else if (check.Contains("status\":\"completed"))
                                    break;
                                else if (limit <= 0)
                                    throw new System.Exception("The copy operation did not complete.");
                            }
                            while (limit > 0);

                            // Short pause after completion before the destination reloads its
                            // listing.
                            System.Threading.Thread.Sleep(1500);
                        }
                    }

                    // The destination reloads so the new copy appears; the source parent is not
                    // touched.
                    destination.Refresh();

                    return true;
                }
                catch (System.Net.WebException error) { return new AirExplorer.Items.SerializerWrapperItem(AirExplorer.Roles.PublisherAnnotationRole.DefineOrder(error).Message); }
                catch (System.Exception ex) { return new AirExplorer.Items.SerializerWrapperItem(ex.Message); }
            }
            else return false;
        }
        /// <summary>
        /// Returns a schema object for this item; res is not changed.
        /// </summary>
        public override StatusPredicate WriteBatchCreator(ref string res) => new Renci.Schemes.SetterObserverSchema(this);
        /// <summary>
        /// Fetches the item's thumbnails collection.
        /// </summary>
        System.Collections.Generic.Dictionary<string, object> MoveGlobal() => (SetupMap() as AirExplorer.Roles.PublisherAnnotationRole).InsertOrder(FillGlobal() + "/thumbnails", "", false);

        /// <summary>
        /// Takes the first thumbnail set and prefers medium, then large, then small. An empty list,
        /// a set with none of these sizes, or any parse error gives null.
        /// </summary>
        string SortGlobal(System.Collections.Generic.Dictionary<string, object> v)
        {
            if (v.ContainsKey("thumbnails"))
            {
                try
                {
                    System.Collections.ArrayList value = AirExplorer.Roles.PublisherAnnotationRole.PrintOrder((System.Collections.ArrayList)v["thumbnails"]);
                    var thumbnailsURL = "";
                    if (value.Count > 0)
                    {
                        System.Collections.Generic.Dictionary<string, object> thumbnails = (System.Collections.Generic.Dictionary<string, object>)value[0];
                        if (thumbnails.ContainsKey("medium"))
                            thumbnailsURL = (string)(thumbnails["medium"] as System.Collections.Generic.Dictionary<string, object>)["url"];
                        else if (thumbnails.ContainsKey("large"))
                            thumbnailsURL = (string)(thumbnails["large"] as System.Collections.Generic.Dictionary<string, object>)["url"];
                        else if (thumbnails.ContainsKey("small"))
                            thumbnailsURL = (string)(thumbnails["small"] as System.Collections.Generic.Dictionary<string, object>)["url"];
                        else
                            return null;

                        return thumbnailsURL;
                    }
                    else
                        return null;
                }
                catch { return null; }
            }
            else
                return null;
        }
        /// <summary>
        /// Returns cached bytes, or resolves a thumbnail URL and downloads it with the bearer
        /// token. Failures return null without caching, so the next call retries.
        /// </summary>
        public override byte[] SelectBatchCreator()
        {
            if (_InvocationRole != null)
                return _InvocationRole;
            else
            {
                try
                {
                    if (string.IsNullOrEmpty(ComputeGlobal()))
                    {
                        System.Collections.Generic.Dictionary<string, object> v = MoveGlobal();

                        // The endpoint's "value" array is wrapped under a "thumbnails" key so
                        // SortGlobal can read it like a listing entry.
                        System.Collections.Generic.Dictionary<string, object> value = new System.Collections.Generic.Dictionary<string, object>();
                        value.Add("thumbnails", v["value"]);
                        ReadGlobal(SortGlobal(value));
                    }

                    if (!string.IsNullOrEmpty(ComputeGlobal()))
                    {
                        using (System.Net.WebClient webClient = new System.Net.WebClient())
                        {
                            webClient.Headers.Add("Authorization", "Bearer " + (SetupMap() as AirExplorer.Roles.PublisherAnnotationRole).AccessToken);
                            _InvocationRole = webClient.DownloadData(ComputeGlobal());
                            return _InvocationRole;
                        }
                    }
                }
                catch { }

                return null;
            }
        }
        /// <summary>
        /// Passes the web URL to the listener and swallows any error from it.
        /// </summary>
        public override void FindBatchCreator()
        {
            try { AirExplorer.Listeners.AuthenticationInterpreterListener.InstantiateProducer(GetGlobal()); }
            catch { }
        }
        /// <summary>
        /// Requests /content with redirects off and returns the Location header, i.e. the download
        /// URL, without fetching the content. Errors propagate to the caller.
        /// </summary>
        public override string VisitBatchCreator()
        {
            var webRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create((SetupMap() as AirExplorer.Roles.PublisherAnnotationRole)._WriterRole + FillGlobal() + "/content");
            webRequest.Headers.Add("Authorization", "Bearer " + (SetupMap() as AirExplorer.Roles.PublisherAnnotationRole).AccessToken);
            webRequest.AllowAutoRedirect = false;
            var response = (System.Net.HttpWebResponse)webRequest.GetResponse();
            string result = response.Headers["Location"];
            response.Close();

            return result;
        }
        /// <summary>
        /// Creates a "view" sharing link and returns its web URL, or "" on any failure.
        /// </summary>
        public override string CancelBatchCreator()
        {
            try
            {
                string body = "{\"type\": \"view\"}";
                System.Collections.Generic.Dictionary<string, object> response = (SetupMap() as AirExplorer.Roles.PublisherAnnotationRole).SearchOrder(FillGlobal() + "/createLink", body, "POST", false);
                return ((response["link"] as System.Collections.Generic.Dictionary<string, object>)["webUrl"] as string);
            }
            catch { return ""; }
        }
        /// <summary>
        /// Lists the item's versions. Entries that fail to build are skipped, and a reply without
        /// "value" gives an empty list. The list is wrapped in a ParserPredicate.
        /// </summary>
        public override Renci.Consumers.ServerModelConsumer CustomizeBatchDescriptor()
        {
            System.Collections.Generic.List<AirExplorer.Composer.ClassClassComp> versions = new System.Collections.Generic.List<AirExplorer.Composer.ClassClassComp>();
            try
            {
                System.Collections.Generic.Dictionary<string, object> response = (SetupMap() as AirExplorer.Roles.PublisherAnnotationRole).InsertOrder(FillGlobal() + "/versions", "", false);
                if (response.ContainsKey("value"))
                {
                    System.Collections.ArrayList values = AirExplorer.Roles.PublisherAnnotationRole.PrintOrder((System.Collections.ArrayList)response["value"]);
                    foreach (System.Collections.Generic.Dictionary<string, object> value in values)
                    {
                        try
                        {
                            AirExplorer.Structs.InitializerClassStruct version = new AirExplorer.Structs.InitializerClassStruct(value, this);
                            versions.Add(version);
                        }
                        catch
                        { }
                    }
                }

                AirExplorer.Dictionaries.ParserPredicate eps = new AirExplorer.Dictionaries.ParserPredicate();
                eps.StartMock(versions);

                return eps;
            }
            catch (System.Exception ex) { return new AirExplorer.Items.SerializerWrapperItem(ex.Message); }
        }
        /// <summary>
        /// Returns a schema object bound to the chosen version id.
        /// </summary>
        public override StatusPredicate ChangeBatchDescriptor(AirExplorer.Composer.ClassClassComp key) => new Renci.Schemes.SetterObserverSchema(this, key.Id);
        /// <summary>
        /// Returns null when CallBatchDescriptor is true, otherwise a list with a single
        /// version-history task for this item.
        /// </summary>
        public override System.Collections.Generic.List<VisitorUtilsInstance> PopBatchDescriptor()
        {
            if ((SetupMap() as AirExplorer.Roles.PublisherAnnotationRole).CallBatchDescriptor())
                return null;

            System.Collections.Generic.List<VisitorUtilsInstance> result_tasks = new System.Collections.Generic.List<VisitorUtilsInstance>();
            AirExplorer.Resolver.InfoListenerResolver versionHistoryTask = new AirExplorer.Resolver.InfoListenerResolver(AirExplorer.Listeners.AuthenticationInterpreterListener.CheckSetter("VERSIONSHISTORY"), this, false);
            result_tasks.Add(versionHistoryTask);

            return result_tasks;
        }
        /// <summary>
        /// Restores the given version through a POST to restoreVersion; success returns an empty
        /// ParserPredicate and errors return their message.
        /// </summary>
        public override Renci.Consumers.ServerModelConsumer IncludeBatchDescriptor(AirExplorer.Composer.ClassClassComp res)
        {
            try
            {
                (SetupMap() as AirExplorer.Roles.PublisherAnnotationRole).SearchOrder(FillGlobal() + "/versions/" + res.Id + "/restoreVersion", "", "POST", false);
                return new AirExplorer.Dictionaries.ParserPredicate();
            }
            catch (System.Exception ex) { return new AirExplorer.Items.SerializerWrapperItem(ex.Message); }
        }
    }
}
