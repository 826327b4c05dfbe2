/*
 * Models one MediaFire file, built from a JSON file record that is kept for detail and hash
 * lookups. Rename, move, copy and delete post form data with the session token from the listener
 * returned by SetupMap. Success is judged by searching the XML reply text, after which the cached
 * Files lists of the old and new parent folders are updated. Copy follows up with a get_info
 * request so the new file object is built from its own record. Download links come from get_links,
 * with the address cut out of the reply by regex.
 */
using AirExplorer;
using AirExplorer.Annotations;
using AirExplorer.Items;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using AirExplorer.Serialization;
using Renci;
using Renci.Common;
using Renci.Consumers;
using Renci.Instances;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Forms;
namespace Renci.Writers
{
    class ListenerObserverWriter : MapperCode
    {
        /// <summary>
        /// Raw file record; it is passed to copies through RatePrototype and read by
        /// InsertBatchDescriptor and LogoutBatchCreator.
        /// </summary>
        Dictionary<string, object> wrapperBridge;

        internal Dictionary<string, object> RatePrototype()
        {
            return wrapperBridge;
        }

        #region Constructor
        /// <summary>
        /// File inside a known folder: the folder becomes the parent, its key the parent key, and
        /// its listener is reused before the record is applied.
        /// </summary>
        public ListenerObserverWriter(Dictionary<string, object> setup, AccountTokenList col)
        {
            _ServiceCode = col;
            CalculateMap(col.Id);

            EnableMap(col.SetupMap());
            RevertDic(setup);

        }


        /// <summary>
        /// No parent object is held; OrderBatchCreator builds the parent folder from the parent key
        /// when needed.
        /// </summary>
        public ListenerObserverWriter(Dictionary<string, object> asset, ConfigurationInterpreterListener visitor)
        {
            _ServiceCode = null;
            EnableMap(visitor);
            RevertDic(asset);
        }
        #endregion

        #region Override Methods

        /// <summary>
        /// After the base copy, the record is taken from setup. setup must be a
        /// ListenerObserverWriter, or the as cast gives null and the call throws.
        /// </summary>
        public override void RateBatchCreator(PrototypeCode setup)
        {

            base.RateBatchCreator(setup);
            wrapperBridge = (setup as ListenerObserverWriter).RatePrototype();
        }
        /// <summary>
        /// A missing parent object is rebuilt from the parent key, which fetches folder info, and
        /// cached. The path is the parent's path, "/" and the name, e.g. "Docs/a.txt".
        /// </summary>
        public override string OrderBatchCreator()
        {
            if (_ServiceCode == null && AwakeMap() != null)
            {

                _ServiceCode = new ContextDispatcherSerializer(AwakeMap(), (ConfigurationInterpreterListener)SetupMap());
            }

            if (_ServiceCode == null)
                return Name;
            else
                return _ServiceCode.OrderBatchCreator() + "/" + Name;


        }
        /// <summary>
        /// description and filetype are renamed to Description and Type, the other entries keep
        /// their keys, and entries absent from the record are left out.
        /// </summary>
        public override Dictionary<string, object> InsertBatchDescriptor()
        {
            Dictionary<string, object> map = new Dictionary<string, object>();
            if (wrapperBridge.ContainsKey("description"))
                map.Add("Description", wrapperBridge["description"]);
            if (wrapperBridge.ContainsKey("filetype"))
                map.Add("Type", wrapperBridge["filetype"]);
            if (wrapperBridge.ContainsKey("owner_name"))
                map.Add("owner_name", wrapperBridge["owner_name"]);
            if (wrapperBridge.ContainsKey("hash"))
                map.Add("hash", wrapperBridge["hash"]);
            if (wrapperBridge.ContainsKey("mimetype"))
                map.Add("mimetype", wrapperBridge["mimetype"]);
            if (wrapperBridge.ContainsKey("downloads"))
                map.Add("downloads", wrapperBridge["downloads"]);
            if (wrapperBridge.ContainsKey("privacy"))
                map.Add("privacy", wrapperBridge["privacy"]);
            if (wrapperBridge.ContainsKey("password_protected"))
                map.Add("password_protected", wrapperBridge["password_protected"]);
            return map;
        }
        #endregion
        /// <summary>
        /// filename, quickkey, created and size are required, so a missing one throws, while
        /// parent_folderkey is optional. created is parsed, read as US Central time and converted
        /// to UTC, e.g. 10:00 under the UTC-6 winter offset becomes 16:00 UTC. The same instant
        /// goes to both setters.
        /// </summary>
        void RevertDic(Dictionary<string, object> item)
        {
            wrapperBridge = item;
            Name = (string)item["filename"];
            Id = (string)item["quickkey"];
            if (item.ContainsKey("parent_folderkey"))
                CalculateMap((string)item["parent_folderkey"]);
            DateTime dateTime;
            DateTime.TryParse((string)item["created"], null, System.Globalization.DateTimeStyles.RoundtripKind, out dateTime);
            dateTime = TimeZoneInfo.ConvertTimeToUtc(dateTime, TimeZoneInfo.FindSystemTimeZoneById("Central Standard Time"));
            RemoveMock(dateTime);
            CheckMock(dateTime);
            // size may be a JSON number or a string; ToString then long.Parse covers both.
            Size = long.Parse(item["size"].ToString());
        }





        #region Basic Operations
        /// <summary>
        /// Files with no parent object return false. The URL-encoded name and the quick key go to
        /// file update, and Name changes only after a Success reply.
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
                    string reqparm = "filename=" + HttpUtility.UrlEncode(newName) + "&session_token=" + ((ConfigurationInterpreterListener)SetupMap()).InstantiatePrototype() + "&response_format=xml";
                    reqparm += "&quick_key=" + Id;


                    string page = wc.UploadString("https://www.mediafire.com/api/1.1/file/update.php", reqparm);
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
        /// Returns false for every pair of times.
        /// </summary>
        public override bool ValidateBatchCreator(DateTime res, DateTime cfg)
        {
            return false;
        }

        /// <summary>
        /// On a Success reply the file is removed from its parent's Files list if that list is
        /// loaded. A failed request returns its message as a SerializerWrapperItem.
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
                    string reqparm = "session_token=" + ((ConfigurationInterpreterListener)SetupMap()).InstantiatePrototype() + "&response_format=xml"; ;
                    reqparm += "&quick_key=" + Id;
                    string page = wc.UploadString("https://www.mediafire.com/api/1.1/file/delete.php", reqparm);
                    if (!page.Contains("<result>Success</result>"))
                    {
                        return false;
                    }
                    if (_ServiceCode != null && _ServiceCode.Files != null)
                        _ServiceCode.Files.Remove(this);
                    return true;
                }
                catch (Exception ex)
                {


                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }

        /// <summary>
        /// Without a parent, or when key equals PostMap(), nothing is sent. A same-named file
        /// already in the target is deleted first so the moved file takes its place. After a
        /// Success reply the file leaves the old parent's Files, takes key as parent and parent
        /// key, and joins key's Files if that list is loaded.
        /// </summary>
        public override ServerModelConsumer GetBatchCreator(AccountTokenList key)
        {
            if (_ServiceCode == null)
            {

                return false;
            }
            if (key == PostMap())
            {

                return false;
            }

            using (WebClient wc = new WebClient())
            {
                try
                {
                    MapperCode checkfile = key.InitMap(Name);
                    if (checkfile != null)
                    {
                        checkfile.Delete();
                    }
                    wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    string reqparm = "quick_key=" + Id + "&folder_key=" + key.Id + "&session_token=" + ((ConfigurationInterpreterListener)SetupMap()).InstantiatePrototype() + "&response_format=xml";
                    string page = wc.UploadString("https://www.mediafire.com/api/1.1/file/move.php", reqparm);
                    if (!page.Contains("<result>Success</result>"))
                    {

                        return false;
                    }
                    if (_ServiceCode != null && _ServiceCode.Files != null)
                        _ServiceCode.Files.Remove(this);
                    _ServiceCode = key;
                    CalculateMap(key.Id);
                    if (key.Files != null)
                    {
                        key.Files.Add(this);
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
        /// Uses the same guards and same-name deletion as the move. The copy reply is XML, so the
        /// new quick key is cut out by regex. A JSON get_info request then fetches the copy's
        /// record, which builds the new object under destination.
        /// </summary>
        public override ServerModelConsumer Copy(AccountTokenList destination)
        {

            if (_ServiceCode == null)
            {

                return false;
            }
            if (destination == PostMap())
            {


                return false;
            }

            using (WebClient wc = new WebClient())
            {
                try
                {
                    MapperCode checkfile = destination.InitMap(Name);
                    if (checkfile != null)
                    {
                        checkfile.Delete();
                    }
                    wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";


                    string reqparm = "quick_key=" + Id + "&folder_key=" + destination.Id + "&session_token=" + ((ConfigurationInterpreterListener)SetupMap()).InstantiatePrototype() + "&response_format=xml";
                    string page1 = wc.UploadString("https://www.mediafire.com/api/1.1/file/copy.php", reqparm);
                    if (page1.Contains("<result>Success</result>"))
                    {
                        Regex regx = new Regex("<new_quickkey>(.*?)</new_quickkey>");
                        // If the element is missing the match fails and Result throws, and the
                        // catch turns that into an error item.
                        string id = regx.Match(page1).Result("${1}");
                        reqparm = "session_token=" + ((ConfigurationInterpreterListener)SetupMap()).InstantiatePrototype() + "&response_format=json";
                        reqparm += "&quick_key=" + id;
                        string page = wc.DownloadString("https://www.mediafire.com/api/1.1/file/get_info.php?" + reqparm);
                        JavaScriptSerializer serializer = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                        Dictionary<string, object> response = serializer.Deserialize<Dictionary<string, object>>(page);
                        response = (Dictionary<string, object>)response["response"];
                        response = (Dictionary<string, object>)response["file_info"];
                        ListenerObserverWriter file = new ListenerObserverWriter(response, destination);
                        if (destination.Files != null)
                        {
                            destination.Files.Add(file);
                        }
                        return true;
                    }


                    return false;
                }
                catch (Exception ex)
                {

                    {

                        return new SerializerWrapperItem(ex.Message);
                    }
                }
            }
        }

        public override StatusPredicate WriteBatchCreator(ref string info)
        {
            // info is neither read nor changed.
            return new ClassBridge(this);
        }

        public override byte[] SelectBatchCreator()
        {
            return null;
        }
        #endregion

        #region Link Generation
        /// <summary>
        /// Opens the MediaFire home page, not a per-file link; any exception is swallowed.
        /// </summary>
        public override void FindBatchCreator()
        {

            try
            {
                AuthenticationInterpreterListener.InstantiateProducer("https://www.mediafire.com/");

            }
            catch
            {

            }
        }

        /// <summary>
        /// Asks get_links for the direct_download link and takes the first element's text by
        /// non-greedy regex. A non-Success reply, a missing element or any request failure gives an
        /// empty string.
        /// </summary>
        public override string VisitBatchCreator()
        {
            using (WebClient wc = new WebClient())
            {
                try
                {

                    wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    string reqparm = "quick_key=" + Id + "&link_type=direct_download&session_token=" + ((ConfigurationInterpreterListener)SetupMap()).InstantiatePrototype() + "&response_format=xml";
                    string page = wc.UploadString("https://www.mediafire.com/api/1.1/file/get_links.php", reqparm);
                    if (!page.Contains("<result>Success</result>"))
                    {

                        return "";
                    }
                    else
                    {
                        Regex regx = new Regex("<direct_download>(.*?)</direct_download>");
                        return regx.Match(page).Result("${1}");

                    }
                }
                catch
                {

                    return "";
                }
            }
        }
        /// <summary>
        /// Same request with link_type normal_download, returning the normal_download element or an
        /// empty string.
        /// </summary>
        public override string CancelBatchCreator()
        {
            using (WebClient wc = new WebClient())
            {
                try
                {

                    wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    string reqparm = "quick_key=" + Id + "&link_type=normal_download&session_token=" + ((ConfigurationInterpreterListener)SetupMap()).InstantiatePrototype() + "&response_format=xml";
                    string page = wc.UploadString("https://www.mediafire.com/api/1.1/file/get_links.php", reqparm);
                    if (!page.Contains("<result>Success</result>"))
                    {

                        return "";
                    }
                    else
                    {
                        Regex regx = new Regex("<normal_download>(.*?)</normal_download>");
                        return regx.Match(page).Result("${1}");

                    }
                }
                catch
                {

                    return "";
                }
            }
        }
        #endregion
        /// <summary>
        /// Answers only SHA256, from the record's hash entry as a string; any other type, or a
        /// record without hash, gives null.
        /// </summary>
        public override SetterPredicate LogoutBatchCreator(CloudClient.Model.HashEnum hashType)
        {
            if ((hashType == CloudClient.Model.HashEnum.SHA256) && wrapperBridge.ContainsKey("hash"))
                return new SetterPredicate(CloudClient.Model.HashEnum.SHA256, wrapperBridge["hash"] as string);
            else
                return null;
        }
    }
}
