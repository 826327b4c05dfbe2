using AirExplorer.Classes;
using AirExplorer.Lists;
using CloudClient.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using AirExplorer.Licensing;
using AirExplorer.Items;
using AirExplorer.Annotations;
using AirExplorer.Dictionaries;
using Renci.Schemes;
using Renci.Instances;
using System.Linq;
namespace Renci.Consumers
{
    /// <summary>
    /// File item on the cloud disk. It holds the preview URL, hashes and public link reported by
    /// the service, and caches the preview bytes after the first download.
    /// </summary>
    class ClientModelConsumer : MapperCode
    {
        byte[] _previewData = null;
        string _previewUrl;
        string _md5;
        string _sha256;
        string _publicUrl;
        public string PushWrapper()
        {
            return _previewUrl;
        }
        private void SetPreviewUrl(string url)
        {
            _previewUrl = url;
        }
        public string QueryWrapper()
        {
            return _md5;
        }
        private void SetMd5(string hash)
        {
            _md5 = hash;
        }
        public string LogoutWrapper()
        {
            return _sha256;
        }
        private void SetSha256(string hash)
        {
            _sha256 = hash;
        }
        public string CallWrapper()
        {
            return _publicUrl;
        }
        private void SetPublicUrl(string url)
        {
            _publicUrl = url;
        }


        public ClientModelConsumer(Dictionary<string, object> data, AccountTokenList parent)
        {
            _ServiceCode = parent;
            EnableMap(parent.SetupMap());
            ExcludeBatchCreator(data);
        }
        public ClientModelConsumer(Dictionary<string, object> data, ImporterModelConsumer account)
        {
            _ServiceCode = null;
            EnableMap(account);
            ExcludeBatchCreator(data);
        }
        public override void RateBatchCreator(PrototypeCode source)
        {
            base.RateBatchCreator(source);
            // Copies the cached extras from another item. The cast throws InvalidCastException if
            // the source is not a ClientModelConsumer.
            SetPublicUrl(((ClientModelConsumer)source).CallWrapper());
            SetPreviewUrl(((ClientModelConsumer)source).PushWrapper());
            SetMd5(((ClientModelConsumer)source).QueryWrapper());
            SetSha256(((ClientModelConsumer)source).LogoutWrapper());

        }
        /// <summary>
        /// Rebuilds the parent path and Id from the parent's current Id after a move or a parent
        /// rename. The parent must already hold its new Id.
        /// </summary>
        internal void ConcatWrapper()
        {
            CalculateMap(PostMap().Id);
            Id = ImporterModelConsumer.ReflectWrapper(PostMap().Id, Name);
        }
        protected virtual void ExcludeBatchCreator(Dictionary<string, object> data)
        {
            // The keys name, path, created and modified are required, and a missing one throws
            // KeyNotFoundException. For example, "disk:/a/b.txt" becomes Id "/a/b.txt" with parent
            // "/a", and an item in the root such as "/x" gets parent "".
            Name = (string)data["name"];
            Id = (string)data["path"];
            if (Id.StartsWith("disk:")) Id = Id.Substring(5);
            CalculateMap(Id.Substring(0, Id.LastIndexOf("/")));
            // If a date fails to parse, TryParse leaves x at DateTime.MinValue and that value is
            // stored instead of throwing.
            DateTime.TryParse((string)data["created"], null, DateTimeStyles.RoundtripKind, out DateTime x);
            RemoveMock(x);
            DateTime.TryParse((string)data["modified"], null, DateTimeStyles.RoundtripKind, out x);
            CheckMock(x);
            // The serializer may hand back size as int or long, so it goes through ToString before
            // parsing.
            if (data.ContainsKey("size")) Size = long.Parse(data["size"].ToString());

            if (data.ContainsKey("public_url")) SetPublicUrl((string)data["public_url"]);
            if (data.ContainsKey("preview")) SetPreviewUrl((string)data["preview"]);
            // The SHA-256 value is never read here. It is only set when another instance is copied
            // through RateBatchCreator.
            if (data.ContainsKey("md5")) SetMd5((string)data["md5"]);

        }
        /// <summary>
        /// The preview is downloaded once and then served from the cache. It returns null when
        /// there is no preview URL. A failed download throws and leaves the cache empty, so the
        /// next call tries again.
        /// </summary>
        public override byte[] SelectBatchCreator()
        {
            if (_previewData == null)
            {
                if (!String.IsNullOrEmpty(PushWrapper()))
                    using (WebClient wc = new WebClient())
                    {

                        // Fetching the preview URL needs the account's OAuth token header.
                        wc.Headers.Add("Authorization", "OAuth " + ((ImporterModelConsumer)SetupMap()).AccessToken);
                        _previewData = wc.DownloadData(PushWrapper());
                        return _previewData;
                    }
                else return null;
            }
            else return _previewData;
        }
        public override StatusPredicate WriteBatchCreator(ref string value)
        {
            return new AttrObserverSchema(this);
        }
        public override string VisitBatchCreator()
        {
            // Returns the direct download link, or null when the response has no href.
            string str = ((ImporterModelConsumer)SetupMap()).CalcWrapper("/disk/resources/download", "path=" + HttpUtility.UrlEncode(Id), "GET");

            Dictionary<string, object> f = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(str);
            if (f.ContainsKey("href"))
                return (string)f["href"];
            else
                return null;
        }

        /// <summary>
        /// Renames by moving the item to a sibling path. Because overwrite=true, an existing item
        /// with the new name is replaced. An empty response body counts as success. An href that
        /// points to a resource means the move is already done. Any other href goes to
        /// CreateWrapper to settle the result.
        /// </summary>
        public override ServerModelConsumer Rename(string newName)
        {
            bool b = false;
            try
            {

                string toPath = Id.Substring(0, Id.LastIndexOf("/")) + "/" + newName;
                string req = ((ImporterModelConsumer)SetupMap()).CalcWrapper("/disk/resources/move", "overwrite=true&path=" + HttpUtility.UrlEncode(toPath) + "&from=" + HttpUtility.UrlEncode(Id), "POST");
                if (req.Length == 0)
                    b = true;
                else
                {
                    Dictionary<string, object> t = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(req);
                    if (t.ContainsKey("href"))
                    {
                        if (!((string)t["href"]).Contains("resources"))
                            b = ((ImporterModelConsumer)SetupMap()).CreateWrapper((string)t["href"]);
                        else
                            b = true;
                    }
                    else b = false;
                }
                // The local Id and Name change only after the server reports success.
                if (b)
                {
                    Id = toPath;
                    Name = newName;
                    ConcatWrapper();
                }
            }
            catch (Exception ex)
            {
                // Errors come back as a failure result and are not thrown to the caller.
                return new SerializerWrapperItem(ex.Message);
            }
            return (ServerModelConsumer)b;
        }
        public override ServerModelConsumer Delete()
        {
            bool b = false;
            try
            {
                // permanently=false sends the item to the trash instead of erasing it.
                string req = ((ImporterModelConsumer)SetupMap()).CalcWrapper("/disk/resources", "permanently=false&path=" + HttpUtility.UrlEncode(Id), "DELETE");
                if (req.Length == 0)
                    b = true;
                else
                {
                    Dictionary<string, object> t = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(req);
                    if (t.ContainsKey("href"))
                        b = ((ImporterModelConsumer)SetupMap()).CreateWrapper((string)t["href"]);
                    else
                        b = false;
                }
                ((ImporterModelConsumer)SetupMap()).PopWrapper();
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
            // The item leaves the parent's cached file list only on success, and only when that
            // list is loaded.
            if (b && _ServiceCode != null && _ServiceCode.Files != null)
                _ServiceCode.Files.Remove(this);
            return (ServerModelConsumer)b;
        }
        public override ServerModelConsumer GetBatchCreator(AccountTokenList destination)
        {
            bool b = false;
            try
            {
                // The target path is the destination folder's Id joined with this item's Name.
                string newName = ImporterModelConsumer.ReflectWrapper(destination.Id, Name);
                string req = ((ImporterModelConsumer)SetupMap()).CalcWrapper("/disk/resources/move", "overwrite=true&path=" + HttpUtility.UrlEncode(newName) + "&from=" + HttpUtility.UrlEncode(Id), "POST");
                if (req.Length == 0)
                    b = true;
                else
                {
                    Dictionary<string, object> t = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(req);
                    if (t.ContainsKey("href"))
                    {
                        if (((string)t["href"]).Contains("resources"))
                            b = true;
                        else
                            b = ((ImporterModelConsumer)SetupMap()).CreateWrapper((string)t["href"]);
                    }
                    else b = false;
                }
                if (b)
                {
                    // _ServiceCode must point to the destination before ConcatWrapper runs,
                    // because ConcatWrapper rebuilds Id from the parent.
                    if (_ServiceCode != null && _ServiceCode.Files != null)
                        _ServiceCode.Files.Remove(this);
                    _ServiceCode = destination;
                    if (destination.Files != null)
                        destination.Files.Add(this);
                    ConcatWrapper();

                }




            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
            return (ServerModelConsumer)b;
        }
        public override ServerModelConsumer Copy(AccountTokenList destination)
        {
            bool b = false;
            try
            {
                string newName = ImporterModelConsumer.ReflectWrapper(destination.Id, Name);

                string req = ((ImporterModelConsumer)SetupMap()).CalcWrapper("/disk/resources/copy", "overwrite=true&path=" + HttpUtility.UrlEncode(newName) + "&from=" + HttpUtility.UrlEncode(Id), "POST");
                if (req.Length == 0)
                    b = true;
                else
                {
                    Dictionary<string, object> t = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(req);
                    if (t.ContainsKey("href"))
                    {
                        if (((string)t["href"]).Contains("resources"))
                            b = true;
                        else
                            b = ((ImporterModelConsumer)SetupMap()).CreateWrapper((string)t["href"]);
                    }
                    else b = false;
                }
                if (b)
                {

                    // A copy leaves this item in place. The destination is reloaded so the new
                    // copy shows up there.
                    destination.Refresh();
                }


            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
            return (ServerModelConsumer)b;
        }


        public override string CancelBatchCreator()
        {
            // Returns the cached public link if there is one. Otherwise it publishes the item and
            // reads the metadata again to get public_url. Any failure, or a missing link, gives
            // "".
            if (!String.IsNullOrEmpty(CallWrapper())) return CallWrapper();
            else
                try
                {
                    string res = ((ImporterModelConsumer)SetupMap()).CalcWrapper("/disk/resources/publish", "path=" + HttpUtility.UrlEncode(Id), "PUT");

                    JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };

                    Dictionary<string, object> d = serializer.Deserialize<Dictionary<string, object>>(res);



                    if (d.ContainsKey("href"))
                    {
                        res = ((ImporterModelConsumer)SetupMap()).CalcWrapper("/disk/resources", "offset=0&limit1&preview_size=M&path=" + HttpUtility.UrlEncode(Id), "GET");
                        d = serializer.Deserialize<Dictionary<string, object>>(res);
                        // Reading the metadata again also replaces the name, Id, dates, size,
                        // preview and MD5 with fresh values.
                        ExcludeBatchCreator(d);
                        if (!String.IsNullOrEmpty(CallWrapper()))
                            return CallWrapper();
                    }
                }
                catch { return ""; }
            return "";
        }

        public override string OrderBatchCreator()
        {
            // Builds the parent folder from the parent path when it is missing and the item is not
            // at the root. That constructor calls Refresh, so this step makes a network listing.
            if (_ServiceCode == null && AwakeMap() != null && AwakeMap() != "/")
                _ServiceCode = new AnnotationAttribute(AwakeMap(), (ImporterModelConsumer)SetupMap());
            if (_ServiceCode != null)
            {


                return ((string)_ServiceCode.OrderBatchCreator()) + "/" + Name;
            }


            else return Name;

        }
        /// <summary>
        /// Returns only a hash that is already known. It returns null when the requested type is
        /// not available.
        /// </summary>
        public override SetterPredicate LogoutBatchCreator(HashEnum hashType)
        {
            if (hashType == HashEnum.SHA256 && !String.IsNullOrEmpty(LogoutWrapper()))
            {
                return new SetterPredicate(HashEnum.SHA256, this.LogoutWrapper());
            }
            if (hashType == HashEnum.MD5 && !String.IsNullOrEmpty(QueryWrapper()))
            {
                return new SetterPredicate(HashEnum.MD5, this.QueryWrapper());
            }
            return null;
        }

    }
}
