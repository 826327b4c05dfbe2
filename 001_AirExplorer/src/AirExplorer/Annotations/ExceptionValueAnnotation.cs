/*
 * Represents a remote folder reached through a ModelRole client. It maps the service's folder JSON
 * onto the AccountTokenList base and sends create, rename, copy, move and trash requests as
 * hand-built JSON POST bodies. Refresh pages through the folder listing and hands each entry to
 * DeleteMapper, which turns it into a child ExceptionValueAnnotation or ReaderModelConsumer;
 * ViewMapper fills this folder's own fields from one JSON object. _ServiceCode holds the parent
 * folder, and when it is null, delete, copy, move and rename return false. Failed requests come
 * back as a SerializerWrapperItem carrying the exception message instead of a thrown exception.
 */
using System;
using AirExplorer.Lists;
using AirExplorer.Items;
using AirExplorer.Dictionaries;
using Renci.Consumers;
using Renci.Writers;
using AirExplorer.Licensing;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using System.IO;
using AirExplorer.Listeners;

namespace AirExplorer.Annotations
{
    class ExceptionValueAnnotation : AccountTokenList
	{	
        /// <summary>
        /// Suffix that ViewMapper appends to Name when no parent id is known; only the
        /// three-argument constructor sets it.
        /// </summary>
        string _UtilsRole;
        /// <summary>
        /// The "Link" value from the folder JSON, exposed through Link and CancelBatchCreator,
        /// opened by FindBatchCreator and copied by RateBatchCreator.
        /// </summary>
        string _ObserverRole;

        internal string Link
        {
            get { return _ObserverRole; }
        }

        /// <summary>
        /// Serializes the value as a complete JSON string literal, with quotes and escaping, so a
        /// name can be spliced into a hand-built request body; null becomes the literal "".
        /// </summary>
        private static string QuoteJson(string value)
        {
            return new JavaScriptSerializer().Serialize(value ?? "");
        }

        #region Constructor

        /// <summary>
        /// Creates a folder known only by its id, without contacting the service; pred is kept as
        /// the name suffix that a later ViewMapper call may apply.
        /// </summary>
        public ExceptionValueAnnotation(string task, string pred, ModelRole proc)
        {
            _ServiceCode = null;
            EnableMap(proc);  
            Id = task;
            _UtilsRole = pred;
        }

        /// <summary>
        /// Creates a folder by id and loads its name and contents at once through Refresh, so this
        /// constructor performs network requests; OrderBatchCreator uses it to build a missing
        /// parent.
        /// </summary>
        public ExceptionValueAnnotation(string setup, ModelRole vis)
        {
            _ServiceCode = null;
            EnableMap(vis); 
            Id = setup;
            Refresh();
        }

        /// <summary>
        /// Child folder built from a listing entry: pol becomes the parent and lends its ModelRole,
        /// which is set before ViewMapper because ViewMapper may call SetupMap().
        /// </summary>
        public ExceptionValueAnnotation(Dictionary<string, object> asset, ExceptionValueAnnotation pol)
        {
            _ServiceCode = pol;
            EnableMap(pol.SetupMap());
            ViewMapper(asset);
        }

        public ExceptionValueAnnotation(Dictionary<string, object> first, ModelRole counter)
        {
            _ServiceCode = null;
            EnableMap(counter);         
            ViewMapper(first);
        }
        #endregion

        /// <summary>
        /// Copies state from another instance; info must be an ExceptionValueAnnotation, otherwise
        /// the cast gives null and reading Link throws.
        /// </summary>
        public override void RateBatchCreator(PrototypeCode info)
        {
            base.RateBatchCreator(info);

            _ObserverRole = (info as ExceptionValueAnnotation).Link;
        }

        #region Public Methods

        /// <summary>
        /// Builds a slash-separated path by recursing through parents, e.g. parent path "Docs" and
        /// Name "Reports" give "Docs/Reports"; with neither a parent object nor a parent id only
        /// Name is returned.
        /// </summary>
        public override string OrderBatchCreator()
        {
            if (_ServiceCode == null && AwakeMap() != null)
            {
                // The parent is created lazily from AwakeMap() and cached in _ServiceCode; that
                // constructor runs Refresh, so the first path lookup can fetch the parent's whole
                // listing.
                _ServiceCode = new ExceptionValueAnnotation(AwakeMap(), (ModelRole)SetupMap()); 
            }

            if (_ServiceCode != null)
            {
                return _ServiceCode.OrderBatchCreator() + "/" + Name;
            }

            return Name;
        }

        /// <summary>
        /// Name, FolderID, DateCreated, DateModified and Link must be present or a
        /// KeyNotFoundException is thrown, and both dates must parse as long; ParentID is optional
        /// and falls back to PostMap().Id.
        /// </summary>
        private void ViewMapper(Dictionary<string, object> key)
        {
            this.Name = (string)key["Name"];
            this.Id = (string)key["FolderID"];

            if (key.ContainsKey("ParentID"))
            {
                CalculateMap((string)key["ParentID"]);
            }
            else if (this.PostMap() != null)
            {
                this.CalculateMap(this.PostMap().Id);
            }

            this.RemoveMock(AuthenticationInterpreterListener.LoginProducer(long.Parse(key["DateCreated"].ToString())));

            // A DateModified of "1" is not converted as a timestamp; the modified date takes the
            // value of CollectMock() instead.
            if (key["DateModified"].ToString() == "1")
            {
                this.CheckMock(this.CollectMock());
            }
            else
            {
                this.CheckMock(AuthenticationInterpreterListener.LoginProducer(long.Parse(key["DateModified"].ToString())));
            }

            // With no parent id, the constructor suffix is appended to Name, or, without a suffix,
            // Name is replaced by the name ModelRole.RunMapper returns for this Id, if it returns
            // an entry.
            if (AwakeMap() == null || AwakeMap().Length == 0)
            {
                if (_UtilsRole != null)
                {
                    this.Name += _UtilsRole;
                }
                else
                {
                    AccountTokenList tmp = ((ModelRole)this.SetupMap()).RunMapper(this.Id);
                    if (tmp != null)
                    {
                        this.Name = tmp.Name;
                    }
                }
            }

            _ObserverRole = (string)key["Link"];
        }

        /// <summary>
        /// Creates a subfolder named key; when PrintMap already finds that name, success is
        /// returned without any request.
        /// </summary>
        public override ServerModelConsumer InsertBatchCreator(string key)
        {
            if (this.PrintMap(key) != null)
            {
                return true;
            }

            try
            {
                string requestKey = "{\"session_id\": \"OAUTH\",\"folder_name\": " + QuoteJson(key) + ",\"folder_sub_parent\": \"" + Id + "\"}";
                string result = (this.SetupMap() as ModelRole).ForgotMapper("/folder.json", requestKey, "POST");

                var serializer = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                var folder = serializer.Deserialize<Dictionary<string, object>>(result);

                // Null lists make DeleteMapper add the new folder straight into this folder's
                // cached child list, so no Refresh is needed to see it.
                DeleteMapper(folder, null, null, true);                                                          

                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }            
        }

        /// <summary>
        /// The lock keeps two callers from running the first Refresh of an unloaded file list at
        /// the same time; null is returned when that Refresh fails, otherwise the arguments go to a
        /// new DispatcherRole.
        /// </summary>
        public override ProcessErrorDic CompareBatchCreator(Stream config, string caller, long flags_role, DateTime last2, DateTime counter3, string res4 = "")
        {
            lock (this)
            {
                if (Files == null)
                {
                    if (!this.Refresh())
                    {
                        return null;
                    }
                }
            }
                      
            return new DispatcherRole(this, config, caller, flags_role, last2, counter3);
        }

        /// <summary>
        /// A folder without a parent returns false. After the trash request, the folder is taken
        /// out of the parent's cached child list so the parent needs no Refresh.
        /// </summary>
        public override ServerModelConsumer Delete()
        {
            if (_ServiceCode == null)
            {
                return false;
            }

            try
            {
                string requestContent = "{\"session_id\": \"OAUTH\", \"folder_id\": \"" + Id + "\"}";
                (SetupMap() as ModelRole).ForgotMapper("/folder/trash.json", requestContent, "POST");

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

        public override string CancelBatchCreator()
        {
            return _ObserverRole;
        }

        public override ServerModelConsumer Copy(AccountTokenList destination)
        {
            if (_ServiceCode == null)
            {
                return false;
            }

            // Copying into the current parent is refused. The destination is refreshed afterwards
            // so its cached contents include the copy.
            if (destination == this.PostMap())
            {
                return false;
            }

            try
            {
                string requestKey = "{\"session_id\": \"OAUTH\", \"folder_id\": \"" + Id + "\", \"dst_folder_id\": \"" + destination.Id + "\", \"move\": \"false\"}";
                (SetupMap() as ModelRole).ForgotMapper("/folder/move_copy.json", requestKey, "POST");

                destination.Refresh();
                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// Sends the same request as Copy with move set to true; on success the folder leaves the
        /// old parent's cached list, while the destination's list and this object's parent stay as
        /// they are.
        /// </summary>
        public override ServerModelConsumer GetBatchCreator(AccountTokenList value)
        {
            if (_ServiceCode == null)
            {
                return false;
            }

            if (value == this.PostMap())
            {
                return false;
            }

            try
            {
                string requestKey = "{\"session_id\": \"OAUTH\", \"folder_id\": \"" + Id + "\", \"dst_folder_id\": \"" + value.Id + "\", \"move\": \"true\"}";
                (this.SetupMap() as ModelRole).ForgotMapper("/folder/move_copy.json", requestKey, "POST");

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
        /// Passes Link to AuthenticationInterpreterListener.InstantiateProducer; nothing happens
        /// when Link is empty, and any exception from the call is discarded.
        /// </summary>
        public override void FindBatchCreator()
        {
            if (string.IsNullOrEmpty(_ObserverRole))
            {
                return;
            }

            try
            {
                AuthenticationInterpreterListener.InstantiateProducer(_ObserverRole);
            }
            catch { }
        }

        /// <summary>
        /// Fetches the complete listing page by page. On any failure, the error is logged with the
        /// folder name and returned as a SerializerWrapperItem.
        /// </summary>
        public override ServerModelConsumer Refresh()
        {
            List<AccountTokenList> mapper = new List<AccountTokenList>();
            List<MapperCode> serv = new List<MapperCode>();

            var jsonDeserializer = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };

            int itemCount = 0;

            int offset = 0;
            // Each page's DirUpdateTime is sent back as last_request_time with the next page
            // request.
            string lastRequestTime = "0";
            try
            {
                do
                {
                    itemCount = 0;

                    string responseContent = (SetupMap() as ModelRole).SortMapper("/folder/list.json/OAUTH/" + this.Id, "last_request_time=" + lastRequestTime + "&offset=" + offset);
                    var drive = jsonDeserializer.Deserialize<Dictionary<string, object>>(responseContent);                    

                    this.Name = (string)drive["Name"];
                    lastRequestTime = drive["DirUpdateTime"].ToString();

                    // "Folders" must be present in every page, while "Files" is optional.
                    foreach (Dictionary<string, object> folder in ModelRole.CancelMapper((System.Collections.ArrayList)drive["Folders"]))
                    {
                        DeleteMapper(folder, mapper, serv, true);

                        itemCount++;
                    }

                    if (drive.ContainsKey("Files"))
                    {
                        foreach (Dictionary<string, object> fil in ModelRole.CancelMapper((System.Collections.ArrayList)drive["Files"]))
                        {
                            DeleteMapper(fil, mapper, serv, false);

                            itemCount++;
                        }
                    }

                    // Paging stops at the first page with fewer than 100 folders plus files: 250
                    // entries give offsets 0, 100 and 200, and the last page's 50 ends the loop;
                    // exactly 100 entries costs one extra request that returns none.
                    offset += 100;

                } while (itemCount >= 100);

                // The child lists are replaced only after every page succeeded, so an exception
                // mid-listing leaves the previous lists in place.
                this.NewMap(mapper);
                this.RegisterMap(serv);

                return true;
            }
            catch (Exception ex)
            {
                BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Status, "Error refreshing folder " + (Name ?? "") + " " + ex.Message.ToString());
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// Folders (first2install true) become ExceptionValueAnnotation children and files become
        /// ReaderModelConsumer, both with this folder as parent; null lists fall back to this
        /// folder's live lists.
        /// </summary>
        void DeleteMapper(Dictionary<string, object> v, List<AccountTokenList> map, List<MapperCode> serv, bool first2install)
        {
            if (map == null)
                map = this.DestroyMap();
            if (serv == null)
                serv = this.Files;

            if (first2install)
            {
                ExceptionValueAnnotation folder = new ExceptionValueAnnotation(v, this);
                lock (map)
                {
                    map.Add(folder);
                }
            }
            else
            {
                ReaderModelConsumer Drive = new ReaderModelConsumer(v, this);
                serv.Add(Drive);
            }
        }

        /// <summary>
        /// Renames on the service, then re-reads the reply with ViewMapper, so Name, Id, dates and
        /// Link come from the server, not from newName.
        /// </summary>
        public override ServerModelConsumer Rename(string newName)
        {
            if (_ServiceCode == null)
            {
                return false;
            }

            try
            {
                string requestKey = "{\"session_id\": \"OAUTH\",\"folder_name\": " + QuoteJson(newName) + ",\"folder_id\": \"" + Id + "\"}";
                string result = (SetupMap() as ModelRole).ForgotMapper("/folder/rename.json", requestKey, "POST");

                var serializer = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                Dictionary<string, object> folder = serializer.Deserialize<Dictionary<string, object>>(result);

                this.ViewMapper(folder);
                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        #endregion 
    }
}
