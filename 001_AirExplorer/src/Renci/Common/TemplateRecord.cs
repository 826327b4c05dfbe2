/*
 * Models one folder of a Mega account as a tree node that loads, renames, moves, creates, deletes
 * and shares folders over the account's JSON command API. Every request goes through the
 * QueueRecord returned by SetupMap, via CancelIterator, and a reply starting with "-" or "[-" is
 * treated as failure. Loading works in three steps: DeleteIterator parses the fetch reply,
 * QueueRecord.ResolveIterator groups the nodes into two lookups, and ViewIterator recurses through
 * them. ViewIterator builds a child TemplateRecord for each subfolder and an
 * ExpressionObserverWriter for each file. FillIterator reads one raw node dictionary and fills in
 * this folder's Id, key material and display name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AirExplorer.Consumers;
using Renci;
using Renci.Consumers;
using Renci.Schemes;
using AirExplorer.Dictionaries;
using System.IO;
using System.Web.Script.Serialization;
using Renci.Writers;
using AirExplorer.Lists;
using AirExplorer.Annotations;
using AirExplorer.Licensing;
using AirExplorer.Listeners;
using AirExplorer.Composer;
using AirExplorer.Items;
using static AirExplorer.Consumers.ConsumerSide;
using AirExplorer.Properties;

namespace Renci.Common
{
    internal class TemplateRecord : AccountTokenList
    {
        /// <summary>
        /// Label appended to the root folder's name in FillIterator as "Name [label]"; set only by
        /// the first constructor.
        /// </summary>
        private string _SystemRecord;
        /// <summary>
        /// Key text taken from the node's "k" field; only the first parse sets it, and Rename sends
        /// it back as "key". Set to empty for nodes without a "k" field.
        /// </summary>
        private string _RequestRecord;
        /// <summary>
        /// Raw "a" attribute string of the node, kept so its name can be read again with the node
        /// key.
        /// </summary>
        private string m_ClientRecord;
        private byte[] m_ImporterRecord;
        /// <summary>
        /// Key used for sharing. FillIterator sets it when the node's key came through a share key,
        /// and CancelBatchCreator sets it after a successful share; a non-null value makes
        /// CancelBatchCreator skip creating the share.
        /// </summary>
        private byte[] m_ThreadRecord;      

        /// <summary>
        /// Returns the node key FillIterator derived; CancelBatchCreator uses it when building
        /// share key entries for subfolders.
        /// </summary>
        public byte[] MoveIterator()
        {
            return m_ImporterRecord;
        }

        /// <summary>
        /// Builds a folder from lookups already fetched and records no parent. The label is only
        /// appended when AwakeMap is empty.
        /// </summary>
        public TemplateRecord(string asset, string cont, QueueRecord control, List<ILookup<string, object>> first2)
        {
            _ServiceCode = null;
            EnableMap(control);
            Id = asset;
            _SystemRecord = cont;
            DisableMap(new List<AccountTokenList>());
            Files = new List<MapperCode>();

            ViewIterator(first2);
        }

        /// <summary>
        /// Builds a folder by handle alone and loads it from the server through Refresh, so
        /// constructing it makes a network call. OrderBatchCreator uses it to create a missing
        /// parent.
        /// </summary>
        public TemplateRecord(string item, QueueRecord cfg)
        {
          
            _ServiceCode = null;
            EnableMap(cfg);            
            Id = item;          
            Refresh();
        }

        /// <summary>
        /// Builds a child folder from the same lookups as its parent and reuses the parent's
        /// SetupMap object, so the whole tree shares one QueueRecord.
        /// </summary>
        public TemplateRecord(string var1, List<ILookup<string, object>> connection, AccountTokenList util)
        {
            _ServiceCode = util;
            Id = var1;
            EnableMap(((TemplateRecord)util).SetupMap());
            DisableMap(new List<AccountTokenList>());
            Files = new List<MapperCode>();
            ViewIterator(connection);       
        }

        /// <summary>
        /// Builds a slash-separated path by recursing up through the parents, e.g. a root named
        /// "Mega" with child "Docs" gives "Mega/Docs".
        /// </summary>
        public override string OrderBatchCreator()
        {
            // A parent is created lazily from AwakeMap, and only when none was set; that
            // constructor triggers a Refresh.
            if (_ServiceCode == null && AwakeMap() != null && AwakeMap() != "")
            {
                _ServiceCode = new TemplateRecord(AwakeMap(), (QueueRecord)SetupMap());
            }
            if (_ServiceCode != null)
            {
                return _ServiceCode.OrderBatchCreator() + "/" + Name;
            }

            return Name;
        }

        /// <summary>
        /// Follows PostMap until it returns null and returns the topmost ancestor; Delete compares
        /// it with the trash folder.
        /// </summary>
        internal AccountTokenList TestIterator()
        {
            AccountTokenList item = this;            
            while (item.PostMap() != null)
            {
                item = item.PostMap();
            }

            return item;
        }

        /// <summary>
        /// Fills this folder from one node dictionary, using keys "h" (handle), "p", "ts", "a",
        /// "k", "u", "s" and "t".
        /// </summary>
        private void FillIterator(Dictionary<string, object> item)
        {
            Id = (string)item["h"];
            CalculateMap((string)item["p"]);
            int ic = (int)item["ts"];
            RemoveMock(RefCandidateProperty.AddDic(ic));
            CheckMock(RefCandidateProperty.AddDic(ic));

            m_ClientRecord = (string)item["a"];
            // Nodes without "k" are the special root and trash entries; they get fixed names
            // instead of a name read from attributes.
            if (item.ContainsKey("k"))
            {
                string k = (string)item["k"];
                // Trace for "abc:XYZ/def:UVW": the text after the first "/" is cut, leaving
                // "abc:XYZ". The next line keeps the text after ':', giving "XYZ", and u becomes
                // "abc".
                if (k.Contains("/"))
                {
                    k = k.Substring(0, k.IndexOf("/"));
                }

                k = k.Substring(((string)item["k"]).IndexOf(':') + 1);
                string u = (k.Length == 0) ? "" : ((string)item["k"]).Substring(0, ((string)item["k"]).IndexOf(':'));
                string owner = (string)item["u"];
                byte[] aesKeyDic = ((QueueRecord)SetupMap()).PrepareDic();

                // When the key's user prefix differs from the node owner "u", a share key from
                // RestartDic replaces the account key. It is also kept in m_ThreadRecord; if no
                // share key is found, the account key from PrepareDic stays.
                if (u.Length > 0 && u != owner)
                {
                    string shareKey;
                    bool succ = false;
                    if (((QueueRecord)SetupMap()).RestartDic().TryGetValue(u, out shareKey))
                    {
                        succ = true;
                    }
                    if (succ)
                    {
                        aesKeyDic = ProducerObserverSchema.AwakeDic(shareKey, aesKeyDic);
                        m_ThreadRecord = aesKeyDic;
                    }
                }

                m_ImporterRecord = ProducerObserverSchema.AwakeDic(k, aesKeyDic);
                string MEGA = ProducerObserverSchema.StartDic(RefCandidateProperty.ChangeDic(m_ClientRecord), m_ImporterRecord);

                // Takes the name from the attribute text, e.g. MEGA{"n":"Docs"} or
                // MEGA{"lbl":2,"n":"Docs"} both give Docs. Result throws if the pattern does not
                // match, so an unreadable attribute aborts the fill.
                Name = System.Text.RegularExpressions.Regex.Match(MEGA, "MEGA{(?:\"lbl\":\\d+,)?\"n\":\\s*\"([^\"]+)\"(}|,)").Result("${1}");
                if (_RequestRecord == null)
                    _RequestRecord = k;
            }
            else
            {
                _RequestRecord = "";
                if ((int)item["t"] == (int)ResolveStatus.Trash)
                {
                    Name = AuthenticationInterpreterListener.CheckSetter("TRASH");
                }
                else
                {
                    Name = "Mega";
                }
            }

            if (item.ContainsKey("s"))
            {
                Size = long.Parse(item["s"].ToString());
            }
            // Only a folder with no parent handle gets the label suffix, or a name taken from the
            // node RevertIterator returns for this Id.
            if (AwakeMap() == null || AwakeMap().Length == 0)
            {
                if (_SystemRecord != null && (int)item["t"] != (int)ResolveStatus.Trash)
                {
                    Name = Name + " [" + _SystemRecord + "]";
                }
                else
                {
                    AccountTokenList parent = ((QueueRecord)SetupMap()).RevertIterator(Id);
                    if (parent != null)
                    {
                        Name = parent.Name;
                    }
                }
            }
        }

        /// <summary>
        /// v[0] is looked up by node handle and v[1] by parent handle, so foldersMap[Id] yields
        /// this folder's direct children.
        /// </summary>
        private void ViewIterator(List<ILookup<string, object>> v)
        {
            List<AccountTokenList> folders = new List<AccountTokenList>();
            List<MapperCode> files = new List<MapperCode>();

            var filesMap = v[0];
            var foldersMap = v[1];

            // An empty Id selects the account root and "trash" selects the trash node by type.
            // First throws if no such node is present, and that exception reaches the caller.
            if (Id.Length == 0)
            {
                Dictionary<string, object> dict = filesMap.First(keyValues=>(int)(keyValues.First() as Dictionary<string, object>)["t"] == (int)ResolveStatus.Account).First() as Dictionary<string, object>;
                FillIterator(dict);               
            }
            else if (Id == "trash")
            {
                Dictionary<string, object> dict = filesMap.First(keyValues => (int)(keyValues.First() as Dictionary<string, object>)["t"] == (int)ResolveStatus.Trash).First() as Dictionary<string, object>;
                FillIterator(dict);
            }
            else
            {
                Dictionary<string, object> dict = (Dictionary<string, object>)filesMap[Id].First();
                FillIterator(dict);
            }

            // A child that fails to load is logged and skipped, so one bad node does not stop the
            // rest of the listing. Other node types are ignored.
            foreach (Dictionary<string, object> item in foldersMap[Id])
            {
                int t = (int)item["t"];
                string h = (string)item["h"];

                if (t == (int)ResolveStatus.Folder)
                {
                    try
                    {
                        TemplateRecord folder = new TemplateRecord(h, v, this);
                        folders.Add(folder);
                    }
                    catch
                    {
                        BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Status, "Error reading Mega folder ");
                    }
                }
                else if (t == (int)ResolveStatus.File)
                {
                    try
                    {
                        ExpressionObserverWriter file = new ExpressionObserverWriter(item, this);
                        files.Add(file);
                    }
                    catch
                    {
                        BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Status, "Error reading Mega file ");
                    }
                }

            }
            // New child lists are stored only after all children are built, so a failure while
            // filling this folder leaves the lists set just before.
            NewMap(folders);
            RegisterMap(files);
        }

        /// <summary>
        /// Parses the fetch reply, a JSON array whose first object holds the node list under "f".
        /// It hands that object to CountIterator before rebuilding the tree from scratch.
        /// </summary>
        private void DeleteIterator( string key)
        {
            DisableMap(new List<AccountTokenList>());
            Files = new List<MapperCode>();

            JavaScriptSerializer jss = new JavaScriptSerializer();
            // MaxJsonLength is raised because a full account listing can exceed the serializer's
            // default limit.
            jss.MaxJsonLength = int.MaxValue;
            jss.MaxJsonLength = int.MaxValue;
            Dictionary<string, object> dict = (((object[])jss.DeserializeObject(key))[0]) as Dictionary<string, object>;
            ((QueueRecord)SetupMap()).CountIterator(dict);

            object[] ja = (object[])dict["f"];
            ViewIterator(QueueRecord.ResolveIterator(ja));

        }

        public override ServerModelConsumer Refresh()
        {
            string jsonPostData;
            try
            {

                if (Id.Length == 0)
                {
                    jsonPostData = "[{\"a\":\"f\",\"c\":1,\"r\":1}]";
                }
                else
                {
                    jsonPostData = "[{\"a\":\"f\",\"c\":1,\"r\":1}]";
                }
                // The "Mega.Timeout" setting is multiplied by 60, so the default of 5 gives a
                // timeout of 300.
                int timeout = 60 * (int)((QueueRecord)SetupMap()).RevertMap().TestServer("Mega.Timeout", (object)5);
                string result = ((QueueRecord)SetupMap()).CancelIterator(@jsonPostData, timeout);
                DeleteIterator(result);
            }
            catch (Exception ex)
            {
                BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Status, "Error refreshing Mega folder " + (Name != null ? Name : "") + " " + ex.Message);
                return new SerializerWrapperItem (ex.Message);                
            }
            return true;
        }

        public override ServerModelConsumer Rename(string newName)
        {
            // A folder with no parent (the root) cannot be renamed, moved or deleted; these
            // methods return false for it.
            if (_ServiceCode == null)
            {
                return false;
            }
            try
            {
                // The new attribute text is built in the same MEGA{"n": ...} form that
                // FillIterator's pattern reads, and processed with this folder's node key.
                byte[] attributes = ProducerObserverSchema.CalculateDic("MEGA{\"n\": \"" + newName + "\"}", m_ImporterRecord);
                string jsonPostData = "[{\"a\":\"a\",\"n\":\"" + Id + "\", \"attr\":\"" + RefCandidateProperty.OrderDic(attributes) + "\", \"key\":\"" + _RequestRecord + "\" }]";
                string result = ((QueueRecord)SetupMap()).CancelIterator(jsonPostData, 30);

                if (result.StartsWith("-") || result.StartsWith("[-"))
                {
                    return false;
                }
                else
                {
                    Object obj = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue }.DeserializeObject(result);
                    // If the reply holds an updated node, it is parsed again with FillIterator;
                    // otherwise, or on any parse error, the name is set locally.
                    try
                    {
                        Dictionary<string, object> node = ((object[])obj)[0] as Dictionary<string, object>;
                        if (node != null)
                        {
                            FillIterator(node);
                        }
                        else
                        {
                            Name = newName;
                        }
                    }
                    catch
                    {
                        Name = newName;
                    }
                    return true;

                }
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        public override ServerModelConsumer GetBatchCreator(AccountTokenList item) {
            if (_ServiceCode == null)
            {
                return false;
            }
            // Moving into the current parent is refused without a request.
            if (item == PostMap())
            {
                return false;
            }
         
            try
            {
                string jsonPostData = "[{\"a\":\"m\",\"n\":\"" + Id + "\",\"t\":\"" + item.Id + "\"}]";
                string result = ((QueueRecord)SetupMap()).CancelIterator(jsonPostData, 30);
                // Only after the server accepts the move are the local child lists updated. This
                // folder is taken out of the old parent, added to the new one, and the new one
                // becomes its parent.
                if (!result.StartsWith("-") && !result.StartsWith("[-"))
                {
                    if (_ServiceCode != null)
                    {
                        if (_ServiceCode.DestroyMap() != null)
                        {
                            _ServiceCode.DestroyMap().Remove(this);
                        }
                    }
                    _ServiceCode = item;
                    if (item.DestroyMap() != null)
                    {
                        item.DestroyMap().Add(this);
                    }
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem (ex.Message);
            }
        }

        public override ServerModelConsumer InsertBatchCreator(string last)
        {
            // If PrintMap finds something for this name, success is returned and nothing is
            // created, so repeated calls with the same name do not make duplicates.
            if (PrintMap(last) != null)
            {
                return true;
            }
            try
            {
                string attributes = "MEGA{\"n\": \"" + last + "\"}";
                // A fresh folder key is made. The attributes are processed with it, and the key is
                // processed with the account key from PrepareDic before both are sent under "a"
                // and "k".
                byte[] folderKeyDic = ProducerObserverSchema.PostDic();
                byte[] attrbytesDic = ProducerObserverSchema.ManageDic(attributes, folderKeyDic);
                byte[] encryptedDic = ProducerObserverSchema.CreateDic(folderKeyDic, ((QueueRecord)SetupMap()).PrepareDic());
                string jsonPostData = "[{\"a\":\"p\",\"t\":\"" + Id + "\",\"n\":[{\"h\":\"xxxxxxxx\", \"t\":1, \"a\":\"" + RefCandidateProperty.OrderDic(attrbytesDic) + "\", \"k\":\"" + RefCandidateProperty.OrderDic(encryptedDic) + "\"}] }]";
                string result = ((QueueRecord)SetupMap()).CancelIterator(jsonPostData, 30);
                if (result.StartsWith("-") == true)
                {
                    return false;
                }
                else
                {
                    Dictionary<string, object> node = ((object[])new JavaScriptSerializer() { MaxJsonLength = int.MaxValue }.DeserializeObject(result))[0] as Dictionary<string, object>;
                    // The created node is read from the first entry of the reply's "f" array; only
                    // a node of type Folder is added to the local children.
                    node = (((object[])node["f"])[0]) as Dictionary<string, object>;
                    if ((int)node["t"] == (int)ResolveStatus.Folder)
                    {
                        TemplateRecord newNode = new TemplateRecord((string)node["h"], QueueRecord.ResolveIterator(new object[] { node }), this);
                        // Adding the child happens under a lock on the child list.
                        lock (DestroyMap())
                        {
                            DestroyMap().Add(newNode);
                        }
                    }
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        public override ServerModelConsumer Delete()
        {
            if (_ServiceCode == null)
            {
                return (false);
            }

            // The "Mega.DeleteToThrash" setting, default "True", chooses between moving to trash
            // and deleting for good.
            bool moveToTrash = bool.Parse(SetupMap().RevertMap().FillServer("Mega.DeleteToThrash", "True"));

            AccountTokenList parent = (_ServiceCode as TemplateRecord).TestIterator();

            // A folder already under the trash root is deleted for good, while any other folder is
            // moved into trash through GetBatchCreator.
            if (moveToTrash && parent != (SetupMap() as QueueRecord).InstantiateDic())//avoid cycle
            {
                return GetBatchCreator((SetupMap() as QueueRecord).InstantiateDic());
            }
            try
            {
                string jsonPostData = "[{\"a\":\"d\",\"n\":\"" + Id + "\"}]";
                string result = ((QueueRecord)SetupMap()).CancelIterator(jsonPostData, 30);
                if (result.StartsWith("-") || result.StartsWith("[-"))
                {
                    return false;
                }
                else
                {
                    // After a successful delete the folder is removed from its parent's child
                    // list; the local object is not otherwise cleared.
                    if (_ServiceCode != null)
                    {
                        if (_ServiceCode.DestroyMap() != null)
                        {
                            _ServiceCode.DestroyMap().Remove(this);
                        }
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        public override ProcessErrorDic CompareBatchCreator(Stream res, string token, long state_ID, DateTime second2, DateTime info3, string first4="")
        {
            // Children are loaded first if they never were, since Files is null only before a
            // load.
            if (Files == null)
            {
                Refresh();
            }

            ProcessErrorDic info;
            // 30 << 20 is 31,457,280 bytes; a smaller state_ID goes to AttrRecord, and 31,457,280
            // or more to ClientWrapperItem.
            if (state_ID < (30 << 20))// limit to 30meg
            {

                info = new AttrRecord(this, res, token, state_ID, second2, info3);
            }
            else
            {
                info = new ClientWrapperItem(this, res, token, state_ID, second2, info3);
            }
            return info;
        }

        public override void FindBatchCreator()
        {
            // Any exception from opening the page is swallowed.
            try
            {
                AuthenticationInterpreterListener.InstantiateProducer("http://mega.nz/");
            }
            catch { }
        }

        /// <summary>
        /// Creates a share for this folder if needed and returns a folder link. The empty string is
        /// returned on any failure.
        /// </summary>
        public override string CancelBatchCreator()
        {
            // The existing share key is reused if there is one; otherwise a new key comes from
            // PostDic and is kept only if the share request succeeds.
            byte[] folder_key = m_ThreadRecord ?? ProducerObserverSchema.PostDic();
            byte[] rootKeyDic = ((QueueRecord)SetupMap()).PrepareDic();
            string ok = RefCandidateProperty.OrderDic(ProducerObserverSchema.ResetDic(folder_key, rootKeyDic));

            StringBuilder ar = new StringBuilder();

            // Without a share key, every folder and file below this one must get its key entry. A
            // breadth-first walk collects them, starting with this folder itself.
            if (m_ThreadRecord == null)
            {
                //share all files/folders 
                List<PrototypeCode> queue, allFileBoxs;
                PrototypeCode item;
                allFileBoxs = new List<PrototypeCode>();
                queue = new List<PrototypeCode>();
                queue.Add(this);
                while (queue.Count > 0)
                {
                    item = queue[0];
                    queue.RemoveAt(0);
                    allFileBoxs.Add(item);
                    if (item is AccountTokenList)
                    {
                        queue.AddRange((item as AccountTokenList).DestroyMap().ToArray());
                        allFileBoxs.AddRange((item as AccountTokenList).Files.ToArray());
                    }
                }

                // The "cr" value has three parts: [[this Id], [all collected ids], [0, index,
                // "key", ...]]. Each collected item gets one triple in list order.
                ar.Append("[[\"" + Id + "\"],[");
                ar.Append(string.Join(",", allFileBoxs.Select(i => "\"" + i.Id + "\"").ToArray()));
                ar.Append("],[");

                int jj = 0;
                foreach (PrototypeCode item2 in allFileBoxs)
                {
                    ar.Append("0,");
                    ar.Append(jj++ + ",");
                    // Files supply their key from ListIterator and folders from MoveIterator; each
                    // is processed with the share key.
                    byte[] toEncrypt = (item2 as ExpressionObserverWriter)?.ListIterator() ??
                                       (item2 as TemplateRecord)?.MoveIterator();

                    string encryptedKey = RefCandidateProperty.OrderDic(
                        ProducerObserverSchema.ResetDic(toEncrypt, folder_key));
                    ar.Append("\"" + encryptedKey + "\",");
                }
                // Drops the trailing comma of the last triple; the list always holds at least this
                // folder, so there is always one to remove.
                ar.Length -= 1;
                ar.Append("]]");

                string ha =  RefCandidateProperty.OrderDic(ProducerObserverSchema.ResetDic(RefCandidateProperty.ConnectDic(Id + Id), rootKeyDic));
                
                string json = "[{\"a\":\"s2\",\"n\":\"" + Id + "\",\"s\":[{\"u\":\"EXP\",\"r\":0}],\"ok\":\"" + ok + "\",\"ha\":\"" + ha + "\",\"cr\":" + ar.ToString() + "}]";
                
                try
                {
                    string result = ((QueueRecord) SetupMap()).CancelIterator(json, 30);
                    
                    if (result.StartsWith("-") || result.StartsWith("[-"))
                    {
                        return "";
                    }
                }
                catch
                {
                    return "";
                }

                // Storing the key only after success means a failed share is attempted again, with
                // a new key, on the next call.
                m_ThreadRecord = folder_key;
            }
            
            try
            {
                string jsonPostData = "[{\"a\":\"l\",\"n\":\"" + Id + "\"}]";

                string result2 = ((QueueRecord)SetupMap()).CancelIterator(jsonPostData, 30);

                if (!result2.StartsWith("-") && !result2.StartsWith("[-"))
                {
                    // The "l" reply is a quoted handle in brackets, e.g. ["AbC123"] becomes
                    // AbC123.
                    result2 = result2.Replace("[\"", "").Replace("\"]", "");
                    
                    string k = Convert.ToBase64String(ProducerObserverSchema.AwakeDic(_RequestRecord, ((QueueRecord) SetupMap()).PrepareDic())).Replace("=", "");
                    
                    // The link puts the handle before "#" and the share key after it. The key text
                    // has "=" dropped and "+" and "/" turned into "-" and "_".
                    string mainLinkk = "https://mega.nz/folder/" + result2 + "#" + RefCandidateProperty.OrderDic(m_ThreadRecord).Replace("=", "").Replace("+", "-").Replace("/", "_");
                    
                    return mainLinkk;
                }

                return "";
            }
            catch
            {
                return "";
            }
        }
    }
}
