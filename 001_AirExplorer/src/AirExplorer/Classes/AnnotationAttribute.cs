/*
 * Models a folder on a cloud disk that is reached through a REST-style resources API. Each request
 * goes through the ImporterModelConsumer returned by SetupMap, and JSON replies are read into
 * dictionaries with JavaScriptSerializer. LoadFromResource fills in the folder's own state and is
 * reused by both the listing and the share-link calls. Refresh pages through the children and
 * sorts them into subfolders and files with AddChild. Delete, move, rename and copy count an empty
 * reply as success and otherwise decide from the href in the reply. After a move or rename,
 * RegisterWrapper rewrites Ids down the whole cached subtree.
 */
using AirExplorer.Annotations;
using AirExplorer.Dictionaries;
using AirExplorer.Items;
using AirExplorer.Lists;
using CloudClient.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace AirExplorer.Classes
{
    /// <summary>
    /// Each instance is one folder. Id holds its disk path without the disk: prefix, and
    /// _ServiceCode holds the containing folder when one is known; it stays null for a folder built
    /// without a parent until OrderBatchCreator creates it on demand.
    /// </summary>
    class AnnotationAttribute : AccountTokenList
    {
        string _extraValue;
        /// <summary>
        /// Cached public link, null until LoadFromResource sees a public_url key or
        /// RateBatchCreator copies it from another folder; once set, CancelBatchCreator returns it
        /// without a request.
        /// </summary>
        string _publicUrl;
        public string SelectWrapper()
        {
            return _publicUrl;
        }
        private void SetPublicUrl(string url)
        {
            _publicUrl = url;
        }


        /// <summary>
        /// Builds a display path by recursing up through the containers, creating a missing one
        /// from the AwakeMap path with the two-argument constructor, which calls Refresh and so
        /// sends a listing request. For example, a folder named "b" under "/a" builds its container
        /// from "/a"; that container's parent path is empty, so it returns "a", and the result is
        /// "a/b".
        /// </summary>
        public override string OrderBatchCreator()
        {
            if (_ServiceCode == null && !String.IsNullOrEmpty(AwakeMap()) && AwakeMap() != "/")
                _ServiceCode = new AnnotationAttribute(AwakeMap(), (Renci.Consumers.ImporterModelConsumer)SetupMap());
            if (_ServiceCode != null)
            {
                return ((string)_ServiceCode.OrderBatchCreator()) + "/" + Name;
            }
            return Name;
        }



        /// <summary>
        /// Sets only the path and account and sends no request, so Name and dates stay unset until
        /// something loads them.
        /// </summary>
        public AnnotationAttribute(string path, string extraValue, Renci.Consumers.ImporterModelConsumer account)
        {
            _ServiceCode = null;
            EnableMap(account);
            Id = path;
            _extraValue = extraValue;
        }
        /// <summary>
        /// Refreshes at once, so constructing the folder sends listing requests; a failure is
        /// logged inside Refresh and does not throw here.
        /// </summary>
        public AnnotationAttribute(string path, Renci.Consumers.ImporterModelConsumer account)
        {
            _ServiceCode = null;
            EnableMap(account);
            Id = path;
            Refresh();
        }

        /// <summary>
        /// Builds a child from one listing entry and inherits the parent's account; the parent must
        /// be an AnnotationAttribute or the cast throws InvalidCastException.
        /// </summary>
        public AnnotationAttribute(Dictionary<string, object> data, AccountTokenList parent)
        {
            _ServiceCode = parent;
            EnableMap(((AnnotationAttribute)parent).SetupMap());
            LoadFromResource(data);
        }
        public AnnotationAttribute(Dictionary<string, object> data, Renci.Consumers.ImporterModelConsumer account)
        {
            _ServiceCode = null;
            EnableMap(account);
            LoadFromResource(data);
        }
        /// <summary>
        /// Also copies the cached public link; the cast requires the source to be an
        /// AnnotationAttribute.
        /// </summary>
        public override void RateBatchCreator(PrototypeCode source)
        {
            base.RateBatchCreator(source);
            SetPublicUrl(((AnnotationAttribute)source).SelectWrapper());
        }

        /// <summary>
        /// Reads name, path, created and modified unconditionally, so a missing key throws
        /// KeyNotFoundException. For example, "disk:/a/b" gives Id "/a/b" and parent path "/a". A
        /// date that fails to parse becomes DateTime.MinValue. size and public_url are optional,
        /// and an absent public_url leaves the cached link unchanged.
        /// </summary>
        private void LoadFromResource(Dictionary<string, object> data)
        {
            Name = (string)data["name"];
            Id = (string)data["path"];
            if (Id.StartsWith("disk:")) Id = Id.Substring(5);
            CalculateMap(Id.Substring(0, Id.LastIndexOf("/")));
            DateTime.TryParse((string)data["created"], null, DateTimeStyles.RoundtripKind, out DateTime x);
            RemoveMock(x);
            DateTime.TryParse((string)data["modified"], null, DateTimeStyles.RoundtripKind, out x);
            CheckMock(x);
            if (data.ContainsKey("size")) Size = long.Parse(data["size"].ToString());
            if (data.ContainsKey("public_url")) SetPublicUrl((string)data["public_url"]);
        }

        /// <summary>
        /// Only an entry whose type is "dir" becomes a subfolder; any other type becomes a file.
        /// Null list arguments fall back to this folder's current lists.
        /// </summary>
        private void AddChild(Dictionary<string, object> data, List<AccountTokenList> folders = null, List<MapperCode> files = null)
        {
            if (folders == null) folders = DestroyMap();
            if (files == null) files = Files;
            if ((string)data["type"] == "dir")
            {
                AnnotationAttribute f = new AnnotationAttribute(data, this);
                folders.Add(f);
                return;
            }
            else
            {
                var fi = new Renci.Consumers.ClientModelConsumer(data, this);

                files.Add(fi);
                return;

            }
        }



        /// <summary>
        /// Pages through the children with offset and limit. The first reply also describes the
        /// folder itself, and the children are listed under its _embedded object.
        /// </summary>
        public override  Renci.Consumers.ServerModelConsumer Refresh()
        {

            JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };


            var dir = new List<AccountTokenList>();
            var files = new List<MapperCode>();
            int skip = 0;
            // Page size; each loop pass requests the next 1000 entries.
            int top = 1000;
            bool initDir = false;
            try
            {
                do
                {
                    string res = ((Renci.Consumers.ImporterModelConsumer)SetupMap()).CalcWrapper("/disk/resources", "offset=" + skip + "&limit=" + top + "&preview_size=M&path=" + HttpUtility.UrlEncode(Id), "GET");
                    var d = serializer.Deserialize<Dictionary<string, object>>(res);

                    // Only the first page refreshes the folder's own fields, since every page
                    // repeats them.
                    if (!initDir)
                    {
                        LoadFromResource(d);
                        initDir = true;
                    }

                    d = d["_embedded"] as Dictionary<string, object>;
                    // A reply without items ends the loop, and the lists gathered so far are
                    // stored.
                    if (!d.ContainsKey("items")) break;
                    foreach (var i in Renci.Consumers.ImporterModelConsumer.InsertWrapper((ArrayList)d["items"]))
                        AddChild(i, dir, files);
                    // The offset advances before the comparison; for a total of 2500, requests go
                    // out at offsets 0, 1000 and 2000, and the loop stops once the offset reaches
                    // 3000.
                    if ((int)d["total"] <= (skip += top)) break;

                } while (true);
                // The cached lists are replaced only after all pages have loaded, so an exception
                // midway leaves the previous children in place.
                NewMap(dir);
                RegisterMap(files);





                return true;
            }
            catch (Exception ex)
            {
                // Errors are logged and returned as a result object rather than thrown.
                Licensing.BridgeTokenLicense.CalcProducer().SearchProducer(Licensing.BridgeTokenLicense.LogImportance.Status, "Error refreshing Yandex folder " + ((Name != null) ? Name : "") + " " + ex.Message.ToString());
                return new SerializerWrapperItem(ex.Message);
            }

        }
        /// <summary>
        /// Creates a subfolder with a PUT. It returns true at once without a request when PrintMap
        /// finds the name, and success otherwise means the reply holds an href.
        /// </summary>
        public override  Renci.Consumers.ServerModelConsumer InsertBatchCreator(string folderName)
        {
            if (PrintMap(folderName) != null) return true;
            try
            {

                string newName = Renci.Consumers.ImporterModelConsumer.ReflectWrapper(Id, folderName);

                string res = ((Renci.Consumers.ImporterModelConsumer)SetupMap()).CalcWrapper("/disk/resources", "path=" + HttpUtility.UrlEncode(newName), "PUT");

                JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };

                Dictionary<string, object> d = serializer.Deserialize<Dictionary<string, object>>(res);
                bool b = d.ContainsKey("href");
                if (b)
                {


                    // Reloads the listing so the new folder appears among the children; Refresh's
                    // own result is ignored.
                    Refresh();
                }
                return b;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        public override ProcessErrorDic CompareBatchCreator(Stream stream, string fileName, long size, DateTime created, DateTime modified, string extra = "")
        {
            // Loads the listing first if no files are cached yet, before handing the upload
            // details to ConfigErrorDic.
            if (Files == null) Refresh();
            return new ConfigErrorDic(this, stream, fileName, size, created, modified);
        }

        public override  Renci.Consumers.ServerModelConsumer Delete()
        {

            bool b = false;
            try
            {


                // permanently=false sends the folder to the trash instead of erasing it.
                string req = ((Renci.Consumers.ImporterModelConsumer)SetupMap()).CalcWrapper("/disk/resources", "permanently=false&path=" + HttpUtility.UrlEncode(Id), "DELETE");
                if (req.Length != 0)
                {
                    Dictionary<string, object> t = new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(req);
                    // An href in the reply is passed to CreateWrapper, which decides success;
                    // PopWrapper then runs after any non-empty reply.
                    if (t.ContainsKey("href"))
                        b = ((Renci.Consumers.ImporterModelConsumer)SetupMap()).CreateWrapper((string)t["href"]);
                    else
                        b = false;
                    ((Renci.Consumers.ImporterModelConsumer)SetupMap()).PopWrapper();
                }
                else b = true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
            // Only a successful delete unlinks the folder from its container's cached subfolder
            // list.
            if (b && _ServiceCode != null && _ServiceCode.DestroyMap() != null)
                _ServiceCode.DestroyMap().Remove(this);
            return b;
        }
        /// <summary>
        /// Public link to the folder.
        /// </summary>
        public override  string CancelBatchCreator()
        {
            // A cached link is returned without a request. Otherwise the folder is published, its
            // metadata is fetched again so LoadFromResource can pick up public_url, and any
            // failure yields an empty string.
            if (!String.IsNullOrEmpty(SelectWrapper())) return SelectWrapper();

            try
            {
                string res = ((Renci.Consumers.ImporterModelConsumer)SetupMap()).CalcWrapper("/disk/resources/publish", "path=" + HttpUtility.UrlEncode(Id), "PUT");

                JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };

                Dictionary<string, object> d = serializer.Deserialize<Dictionary<string, object>>(res);



                if (d.ContainsKey("href"))
                {
                    res = ((Renci.Consumers.ImporterModelConsumer)SetupMap()).CalcWrapper("/disk/resources", "offset=0&limit1&preview_size=M&path=" + HttpUtility.UrlEncode(Id), "GET");
                    d = serializer.Deserialize<Dictionary<string, object>>(res);
                    LoadFromResource(d);
                    if (!String.IsNullOrEmpty(SelectWrapper()))
                        return SelectWrapper();

                }
            }
            catch { return ""; }
            return "";

        }

        /// <summary>
        /// Moves the folder into destination under its current name; overwrite=true replaces an
        /// item already at the target path.
        /// </summary>
        public override  Renci.Consumers.ServerModelConsumer GetBatchCreator(AccountTokenList destination)
        {
            bool b = false;
            try
            {
                string newName = Renci.Consumers.ImporterModelConsumer.ReflectWrapper(destination.Id, Name);
                string req = ((Renci.Consumers.ImporterModelConsumer)SetupMap()).CalcWrapper("/disk/resources/move", "overwrite=true&path=" + HttpUtility.UrlEncode(newName) + "&from=" + HttpUtility.UrlEncode(Id), "POST");
                if (req.Length == 0)
                    b = true;
                else
                {
                    Dictionary<string, object> t = new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(req);
                    // A reply with no href counts as failure. An href that points to resources
                    // means the move is done; any other href is settled by CreateWrapper.
                    if (!t.ContainsKey("href")) b = false;
                    else
                    if (((string)t["href"]).Contains("resources"))
                        b = true;
                    else
                        b = ((Renci.Consumers.ImporterModelConsumer)SetupMap()).CreateWrapper((string)t["href"]);
                }
                // Cached links are moved before Ids are rebuilt, because RegisterWrapper derives
                // the new Id from the container returned by PostMap.
                if (b)
                {
                    if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
                        _ServiceCode.DestroyMap().Remove(this);
                    _ServiceCode = destination;
                    if (destination.DestroyMap() != null)
                        destination.DestroyMap().Add(this);

                    RegisterWrapper();

                }

            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
            return b;
        }


        /// <summary>
        /// Recomputes this folder's parent path and Id from PostMap's Id and Name, then updates
        /// each cached file and recurses into each cached subfolder. This folder's Id changes
        /// before the children are handled, so they build on the new value.
        /// </summary>
        internal void RegisterWrapper()
        {
            CalculateMap(PostMap().Id);
            Id = Renci.Consumers.ImporterModelConsumer.ReflectWrapper(PostMap().Id, Name);
            if (Files != null)
                foreach (MapperCode f in Files)
                {((Renci.Consumers.ClientModelConsumer)f).ConcatWrapper(); }
            if (DestroyMap() != null)
                foreach (AccountTokenList j in DestroyMap())

                    ((AnnotationAttribute)j).RegisterWrapper();

        }
        public override  Renci.Consumers.ServerModelConsumer Rename(string newName)
        {
            bool b = false;
            try
            {

                // Keeps the parent part of the path; for example, "/a/old" renamed to "new"
                // becomes "/a/new".
                string toPath = Id.Substring(0, Id.LastIndexOf("/")) + "/" + newName;
                string req = ((Renci.Consumers.ImporterModelConsumer)SetupMap()).CalcWrapper("/disk/resources/move", "overwrite=true&path=" + HttpUtility.UrlEncode(toPath) + "&from=" + HttpUtility.UrlEncode(Id), "POST");
                if (req.Length == 0)
                    b = true;
                else
                {
                    Dictionary<string, object> t = new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(req);
                    if (!t.ContainsKey("href")) b = false;
                    else
                        if (((string)t["href"]).Contains("resources"))
                        b = true;
                    else
                        b = ((Renci.Consumers.ImporterModelConsumer)SetupMap()).CreateWrapper((string)t["href"]);
                }
                if (b)
                {
                    // RegisterWrapper then rebuilds Id from the container and the new Name, and
                    // pushes the change down to cached children.
                    Id = toPath;
                    Name = newName;
                    RegisterWrapper();

                }

            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
            return b;
        }

        /// <summary>
        /// The copy leaves this folder unchanged; on success only the destination is refreshed, so
        /// the copy appears in its cached lists.
        /// </summary>
        public override  Renci.Consumers.ServerModelConsumer Copy(AccountTokenList destination)
        {
            bool b = false;
            try
            {
                string newName = Renci.Consumers.ImporterModelConsumer.ReflectWrapper(destination.Id, Name);

                string req = ((Renci.Consumers.ImporterModelConsumer)SetupMap()).CalcWrapper("/disk/resources/copy", "overwrite=true&path=" + HttpUtility.UrlEncode(newName) + "&from=" + HttpUtility.UrlEncode(Id), "POST");
                if (req.Length == 0)
                    b = true;
                else
                {
                    Dictionary<string, object> t = new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(req);
                    if (t.ContainsKey("href"))
                    {
                        if (((string)t["href"]).Contains("resources"))
                            b = true;
                        else
                            b = ((Renci.Consumers.ImporterModelConsumer)SetupMap()).CreateWrapper((string)t["href"]);
                    }
                    else b = false;
                }
                if (b)
                {

                    destination.Refresh();
                }


            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
            return b;
        }


    }
}
