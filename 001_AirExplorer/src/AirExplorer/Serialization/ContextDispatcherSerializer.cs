/*
 * Models one MediaFire folder and calls the MediaFire REST API for it. A folder is built in one of
 * three ways: from a key, which fetches its info at once; from a JSON record taken from a listing;
 * or as a labelled root with no network call. Refresh reloads the folder info through
 * PreparePrototype and PushPrototype. It then lists subfolders and files in chunks through
 * LoginPrototype, which builds child objects with this folder as parent. Rename, move, create,
 * delete and copy post form data with the session token from the listener returned by SetupMap,
 * judge success from the reply, and then update the cached parent and child collections.
 */
using Renci.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using AirExplorer.Containers;
using AirExplorer.Dictionaries;
using AirExplorer.Items;
using AirExplorer.Licensing;
using AirExplorer.Lists;
using AirExplorer.Listeners;
using Renci.Consumers;
using Renci.Schemes;
using Renci.Writers;

namespace AirExplorer.Serialization
{
    class ContextDispatcherSerializer : AccountTokenList
    {
        /// <summary>
        /// Label appended in brackets to the name when PushPrototype finds no parent key; only the
        /// first constructor sets it.
        /// </summary>
        string m_DefinitionBridge;
        /// <summary>
        /// Last record given to PushPrototype; FindBatchCreator reads its url entry. It stays null
        /// for a folder made by the labelled constructor until a refresh.
        /// </summary>
        Dictionary<string, object> roleBridge;

        #region Constructors
        /// <summary>
        /// Makes no request; the label only takes effect when a later refresh runs PushPrototype.
        /// PushPrototype reloads Name from the record first, so the label is appended once per
        /// refresh rather than piling up.
        /// </summary>
        public ContextDispatcherSerializer(String setup, String attr, ConfigurationInterpreterListener res)
        {
            _ServiceCode = null;
            EnableMap(res);
            Id = setup;
            m_DefinitionBridge = attr;
        }

        /// <summary>
        /// Fetches the folder info immediately, so any request or reply-shape failure is thrown
        /// from the constructor. An empty key leaves folder_key out of the request.
        /// </summary>
        public ContextDispatcherSerializer(String param, ConfigurationInterpreterListener cfg)
        {
            _ServiceCode = null;
            EnableMap(cfg);
            Id = param;
            PreparePrototype();
        }

        /// <summary>
        /// Child folder from a listing record: the parent object and its key are stored, and the
        /// parent's listener is reused. pred must be a ContextDispatcherSerializer or the cast
        /// throws. PushPrototype may replace the parent key if the record has parent_folderkey.
        /// </summary>
        public ContextDispatcherSerializer(Dictionary<string, object> data, AccountTokenList pred)
        {
            _ServiceCode = pred;
            CalculateMap(pred.Id);
            EnableMap(((ContextDispatcherSerializer)pred).SetupMap());
            PushPrototype(data);
        }

        /// <summary>
        /// No parent object is held; OrderBatchCreator builds one from the parent key when first
        /// asked.
        /// </summary>
        public ContextDispatcherSerializer(Dictionary<string, object> info, ConfigurationInterpreterListener selection)
        {
            _ServiceCode = null;
            EnableMap(selection);
            PushPrototype(info);
        }
        #endregion
        /// <summary>
        /// Builds the path by recursing through parents, e.g. parent "Docs" and this "Work" give
        /// "Docs/Work". A missing parent object is created from the AwakeMap key and cached in
        /// _ServiceCode. Creating it runs PreparePrototype, so the first call can make one request
        /// per level.
        /// </summary>
        public override string OrderBatchCreator()
        {
            if (_ServiceCode == null && AwakeMap() != null)
            {

                _ServiceCode = new ContextDispatcherSerializer(AwakeMap(), (ConfigurationInterpreterListener)SetupMap());
            }

            if (_ServiceCode != null)
                return _ServiceCode.OrderBatchCreator() + "/" + Name;
            else
                return Name;
        }


        /// <summary>
        /// Accepts the key as either folderkey or folder_key. A record lacking name, or lacking
        /// both key entries, throws KeyNotFoundException.
        /// </summary>
        void PushPrototype(Dictionary<string, object> spec)
        {
            roleBridge = spec;
            Name = (String)spec["name"];
            if (spec.ContainsKey("folderkey"))
                Id = (String)spec["folderkey"];
            else
                Id = (String)spec["folder_key"];
            if (spec.ContainsKey("parent_folderkey") && spec["parent_folderkey"] != null)
                CalculateMap((String)spec["parent_folderkey"]);
            if (spec.ContainsKey("created"))
            {
                DateTime createtime;
                // TryParse's result is not checked, so an unparsable value leaves
                // DateTime.MinValue, which then reaches both setters.
                DateTime.TryParse((string)spec["created"], null, System.Globalization.DateTimeStyles.RoundtripKind, out createtime);
                RemoveMock(createtime);
                DateTime.TryParse((string)spec["created"], null, System.Globalization.DateTimeStyles.RoundtripKind, out createtime);
                CheckMock(createtime);
            }
            if (spec.ContainsKey("size"))
            {
                // size can arrive as a JSON number or a string; ToString then Int64.Parse handles
                // both, and non-numeric text throws.
                Size = Int64.Parse(spec["size"].ToString());
            }

            // With no parent key the folder is treated as a root. A label, if set, is appended,
            // e.g. "Cloud" and "work" give "Cloud [work]". Otherwise a folder from the listener's
            // LogoutPrototype(Id), if any, supplies the name.
            if (AwakeMap() == null || AwakeMap().Length == 0)
            {
                if (m_DefinitionBridge != null)
                {
                    Name = Name + " [" + m_DefinitionBridge + "]";
                    return;
                }
                else
                {
                    AccountTokenList pred = ((ConfigurationInterpreterListener)SetupMap()).LogoutPrototype(Id);
                    if (pred != null)
                    {
                        Name = pred.Name;
                    }
                    return;
                }
            }


        }
        /// <summary>
        /// Posts the session token, plus the folder key when Id is non-empty, to get_info, then
        /// unwraps response.folder_info into PushPrototype. MaxJsonLength is raised so large
        /// replies pass the serializer's size check. Errors are rethrown unchanged to Refresh or
        /// the key-only constructor.
        /// </summary>
        void PreparePrototype()
        {
            using (WebClient wc = new WebClient())
            {
                string page = "";
                try
                {
                    string reqparm;

                    reqparm = "session_token=" + ((ConfigurationInterpreterListener)SetupMap()).InstantiatePrototype() + "&response_format=json";
                    if (Id.Length > 0)
                    {
                        reqparm += "&folder_key=" + Id;
                    }
                    wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

                    page = wc.UploadString("https://www.mediafire.com/api/1.1/folder/get_info.php", reqparm);
                    JavaScriptSerializer serializer = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                    Dictionary<string, object> response = serializer.Deserialize<Dictionary<string, object>>(page);

                    response = (Dictionary<string, object>)response["response"];
                    response = (Dictionary<string, object>)response["folder_info"];
                    PushPrototype(response);
                    // A folder other than myfiles with no parent key gets myfiles as its parent
                    // key. This makes the chain built by OrderBatchCreator end at myfiles, which
                    // is never given a parent here.
                    if (AwakeMap() == null)
                    {
                        if (Id != "myfiles")
                            CalculateMap("myfiles");
                    }

                }
                catch (Exception)
                {
                    throw;
                }
            }



        }

        /// <summary>
        /// Lists subfolders (true) or files (false) from get_content, one chunk per request
        /// starting at chunk 1, building a child per record with this folder as parent. The loop
        /// asks for the next chunk while a reply holds at least chunk_size records, e.g. size 100
        /// with counts 100 then 37 makes two requests. NewMap or RegisterMap runs only after the
        /// loop, so a failure leaves the earlier collection untouched; it is logged and returns
        /// false.
        /// </summary>
        internal bool LoginPrototype(bool instanceneeded)
        {
            using (WebClient wc = new WebClient())
            {
                try
                {
                    int chunk = 1;
                    int lastchunksize = 0;
                    // type sets both the content_type parameter, with an s added, and the reply
                    // key holding the records, e.g. folders.
                    string type = instanceneeded ? "folder" : "file";
                    List<AccountTokenList> folders = new List<AccountTokenList>();
                    List<MapperCode> files = new List<MapperCode>();
                    ArrayList lisst;
                    do
                    {

                        string reqparm = "content_type=" + type + "s&chunk=" + chunk + "&session_token=" + ((ConfigurationInterpreterListener)SetupMap()).InstantiatePrototype() + "&response_format=json";

                        if (Id.Length > 0)
                            reqparm += "&folder_key=" + Id;



                        string page = wc.DownloadString("https://www.mediafire.com/api/1.1/folder/get_content.php?" + reqparm);
                        JavaScriptSerializer serializer = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                        Dictionary<string, object> response = serializer.Deserialize<Dictionary<string, object>>(page);


                        response = (Dictionary<string, object>)response["response"];

                        response = (Dictionary<string, object>)response["folder_content"];
                        lastchunksize = int.Parse(response["chunk_size"].ToString());

                        lisst = AirExplorer.Listeners.ConfigurationInterpreterListener.QueryPrototype((ArrayList)response[type + "s"]);

                        foreach (Dictionary<string, object> dic in lisst)
                        {
                            if (instanceneeded)
                            {
                                ContextDispatcherSerializer folder2 = new ContextDispatcherSerializer(dic, this);
                                folders.Add(folder2);
                            }
                            else
                            {
                                ListenerObserverWriter file = new ListenerObserverWriter(dic, this);
                                files.Add(file);
                            }

                        }
                        chunk++;

                    }
                    while (lisst.Count >= lastchunksize);

                    if (instanceneeded)
                    {
                        NewMap(folders);

                    }
                    else
                    {
                        RegisterMap(files);

                    }

                }
                catch (Exception)
                {
                    BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Status, "Error refreshing Mediafire folder " + (Name == null ? "" : Name));
                    return false;
                }
                return true;
            }
        }

        #region Basic Operations
        /// <summary>
        /// Reloads the folder info, then the subfolder and file listings, under a lock on this
        /// folder so two refreshes of one folder don't interleave. A listing failure returns plain
        /// false. An exception from PreparePrototype is logged and returned as a
        /// SerializerWrapperItem with its message.
        /// </summary>
        public override ServerModelConsumer Refresh()
        {
            try
            {
                lock (this)
                {
                    PreparePrototype();
                    if (!LoginPrototype(true))
                    {

                        return false;
                    }
                    if (!LoginPrototype(false))
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {

                BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Status, "Error refreshing Mediafire folder " + (Name != null ? Name : "") + " " + ex.Message);
                return new SerializerWrapperItem(ex.Message);
            }
            return true;
        }
        /// <summary>
        /// Folders with no parent object are not renamed. The name is URL-encoded for the form
        /// body, and the local Name changes only when the XML reply contains the Success result
        /// element.
        /// </summary>
        public override ServerModelConsumer Rename(string newName)
        {
            if (_ServiceCode == null)
                return false;

            using (WebClient wc = new WebClient())
            {
                try
                {
                    wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    string reqparm = "foldername=" + HttpUtility.UrlEncode(newName) + "&session_token=" + ((ConfigurationInterpreterListener)SetupMap()).InstantiatePrototype() + "&response_format=xml";
                    reqparm += Id.Length > 0 ? "&folder_key=" + Id : "";
                    string page = wc.UploadString("https://www.mediafire.com/api/1.1/folder/update.php", reqparm);
                    if (!page.Contains("<result>Success</result>"))
                    {

                        return false;
                    }
                    else
                    {
                        Name = (String)newName;
                        return true;
                    }
                }
                catch (Exception e)
                {
                    return new SerializerWrapperItem(e.Message);
                }
            }
        }
        /// <summary>
        /// Moves this folder into reference; a root, or a target equal to PostMap(), returns false
        /// without a request. After a Success reply the folder leaves the old parent's DestroyMap
        /// collection, takes reference as parent and parent key, and joins reference's collection
        /// if that collection is loaded.
        /// </summary>
        public override ServerModelConsumer GetBatchCreator(AccountTokenList reference)
        {
            if (_ServiceCode == null)
            {

                return false;
            }
            if (reference == PostMap())
            {

                return false;
            }

            using (WebClient wc = new WebClient())
            {
                try
                {
                    wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

                    string reqparm = "folder_key_src=" + Id + "&folder_key_dst=" + reference.Id + "&session_token=" + ((ConfigurationInterpreterListener)SetupMap()).InstantiatePrototype() + "&response_format=xml";
                    string page = wc.UploadString("https://www.mediafire.com/api/1.1/folder/move.php", reqparm);
                    if (!page.Contains("<result>Success</result>"))
                    {

                        return false;
                    }
                    if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
                        _ServiceCode.DestroyMap().Remove(this);
                    _ServiceCode = reference;
                    CalculateMap(reference.Id);
                    if (reference.DestroyMap() != null)
                    {
                        reference.DestroyMap().Add(this);
                    }

                    return true;
                }
                catch (Exception ex)
                {

                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns true without a request when PrintMap already finds the name. The server is asked
        /// to replace duplicates. The reply builds the new child, which is added under a lock only
        /// if PrintMap still finds no same-named entry. Any exception yields false, not an error
        /// item.
        /// </summary>
        public override ServerModelConsumer InsertBatchCreator(string param)
        {
            if (PrintMap(param) != null)
            {

                return true;
            }


            using (WebClient wc = new WebClient())
            {
                try
                {
                    wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    string reqparm = "parent_key=" + Id + "&foldername=" + HttpUtility.UrlEncode(param) + "&action_on_duplicate=replace&session_token=" + ((ConfigurationInterpreterListener)SetupMap()).InstantiatePrototype() + "&response_format=json";
                    string page = wc.UploadString("https://www.mediafire.com/api/1.1/folder/create.php", reqparm);

                    JavaScriptSerializer serializer = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                    Dictionary<string, object> response = serializer.Deserialize<Dictionary<string, object>>(page);

                    response = (Dictionary<string, object>)response["response"];
                    if ((string)response["result"] != "Success")
                    {

                        return false;
                    }
                    else
                    {
                        ContextDispatcherSerializer folder = new ContextDispatcherSerializer(response, this);
                        if (PrintMap(param) == null)
                        {
                            lock (DestroyMap())
                            {
                                DestroyMap().Add(folder);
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
        }

        /// <summary>
        /// Root folders return false. On success the folder is removed from its parent's cached
        /// collection. For a WebException, any response body is read through and disposed before
        /// the message is returned.
        /// </summary>
        public override ServerModelConsumer Delete()
        {
            if (_ServiceCode == null)
                return false;

            using (WebClient wc = new WebClient())
            {
                try
                {
                    wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    string reqparm = "session_token=" + ((ConfigurationInterpreterListener)SetupMap()).InstantiatePrototype() + "&response_format=xml";
                    reqparm += Id.Length > 0 ? "&folder_key=" + Id : "";
                    string page = wc.UploadString("https://www.mediafire.com/api/1.1/folder/delete.php", reqparm);
                    if (page.Contains("<result>Success</result>"))
                    {
                        if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
                            _ServiceCode.DestroyMap().Remove(this);
                        return true;
                    }
                    else
                    {
                        return false;
                    }


                }
                catch (WebException ex)
                {
                    if (ex.Response != null)
                    {
                        Stream stream = ex.Response.GetResponseStream();
                        if (stream != null)
                        {
                            using (StreamReader sr = new StreamReader(stream))
                            {
                                sr.ReadToEnd();
                            }
                        }
                    }
                    return new SerializerWrapperItem(ex.Message);
                }
                catch (Exception ex)
                {


                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }

        public override ServerModelConsumer Copy(AccountTokenList destination)
        {
            try
            {
                // If files or subfolders are not loaded, Refresh runs first and its result is cast
                // to bool; false stops the copy.
                if ((Files == null || DestroyMap() == null) && !(bool)Refresh())
                {

                    return false;
                }
                using (WebClient wc = new WebClient())
                {
                    wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    string reqparm = "folder_key_src=" + Id + "&folder_key_dst=" + destination.Id + "&session_token=" + ((ConfigurationInterpreterListener)SetupMap()).InstantiatePrototype() + "&response_format=xml";
                    string page = wc.UploadString("https://www.mediafire.com/api/1.1/folder/copy.php", reqparm);
                    if (page.Contains("<result>Success</result>"))
                    {
                        // The destination is refreshed so its listing includes the copy; that
                        // refresh's result is not checked.
                        destination.Refresh();
                        return true;
                    }


                    return false;
                }
            }
            catch (Exception ex)
            {
                {

                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }
        #endregion

        #region Read/Write Operations
        /// <summary>
        /// Picks the upload object for the stream after loading the file list under the folder
        /// lock, returning null if loading fails. Seekable streams under 20,971,520 bytes and all
        /// non-seekable streams get MapperExpressionContainer. Seekable streams of that size or
        /// more get WatcherBridge, the only one given kj. For example, a 5 MB seekable stream goes
        /// to MapperExpressionContainer and a 50 MB one to WatcherBridge.
        /// </summary>
        public override ProcessErrorDic CompareBatchCreator(Stream info, String pe, long i, DateTime pwe, DateTime aweq, String kj = "")
        {
            lock (this)
            {
                if (Files == null && !(bool)Refresh())
                {

                    return null;
                }
            }
            if (info.CanSeek)
            {
                if (info.Length < 20971520) //20 MB
                {
                    return new MapperExpressionContainer(this, info, pe, i, pwe, aweq);
                }
                else
                {
                    return new WatcherBridge(this, info, pe, i, pwe, aweq, kj);
                }
            }
            else
            {
                return new MapperExpressionContainer(this, info, pe, i, pwe, aweq);
            }
        }

        #endregion

        #region Link Generation
        public override void FindBatchCreator()
        {

            // Reads url from the stored record. A folder built without a record has a null
            // roleBridge, and then has no link to open.
            if (roleBridge == null)
                return;
            string link = roleBridge["url"] as string;
            // A non-string url becomes null through as; any exception raised while opening the
            // link is swallowed.
            try
            {
                AuthenticationInterpreterListener.InstantiateProducer(link);

            }
            catch
            {

            }
        }

        /// <summary>
        /// Folders give no link here and return an empty string.
        /// </summary>
        public override string CancelBatchCreator()
        {
            return "";
        }
        #endregion
    }
}
