/*
 * Models one Dropbox file entry, filled from a Dropbox metadata dictionary by ChangeContainer,
 * which runs at construction and again after a rename or move so that Id, Name, dates, size,
 * content hash and export extension follow the server's reply. Each request authenticates with the
 * access token of the IdentifierParameter returned by SetupMap and carries m_PathRoot, either
 * through RestartComposer on a WebClient or as the last argument to AssetComposer. Rename, Delete
 * and Copy need a parent in _ServiceCode and return false without one. Failures surface as an
 * empty string, null or a SerializerWrapperItem holding the exception message, not as exceptions.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using AirExplorer.Composer;
using System.Web.Script.Serialization;
using AirExplorer.Classes;
using AirExplorer.Annotations;
using Renci.Instances;
using Renci.Schemes;
using AirExplorer.Dictionaries;
using Renci.Consumers;
using AirExplorer.Items;
using AirExplorer.Resolver;
using AirExplorer.Listeners;

namespace AirExplorer.Lists
{
    class TaskTokenList : MapperCode
    {
        public override void FindBatchCreator() 
        {
        }

        /// <summary>
        /// Suffix such as ".docx" that is added to the save name of files Dropbox marks as not
        /// downloadable; set from export_info in ChangeContainer, otherwise null.
        /// </summary>
        string m_ExportExtension;
        /// <summary>
        /// Returns a 128x128 JPEG thumbnail for image and video names, or null for other names,
        /// names without a dot, or any failed request.
        /// </summary>
        public override byte[] SelectBatchCreator()
        {
            // A successful download is cached for the object's lifetime, while a failure leaves
            // cachedfile null so the next call tries again.
            if (cachedfile != null)
                return cachedfile;

            int dot = Name.LastIndexOf(".");
            if (dot < 0)
                return null;
            // For Name "photo.JPG" the extension taken from the last dot and lowercased is ".jpg",
            // which is then searched for as a substring of the list below.
            var ext = Name.Substring(dot).ToLower();
            if (".jpg .jpeg .png .tiff .tif .gif .bmp .avi .mov .mp4 .3gp".Contains(ext))
            {
                try
                {
                    string url = "https://content.dropboxapi.com/2/files/get_thumbnail";
                    using (WebClient client = new WebClient())
                    {
                        // The thumbnail endpoint is a content endpoint, so its JSON arguments
                        // travel in the Dropbox-API-Arg header instead of the request body.
                        client.Headers.Add("Authorization", "Bearer " + (this.SetupMap() as IdentifierParameter).AccessToken);
                        client.Headers.Add("Dropbox-API-Arg", "{\"path\": " + IdentifierParameter.QueryComposer(this.Id) + ",\"format\": \"jpeg\",\"size\": \"w128h128\"}");
                        IdentifierParameter.RestartComposer(client, m_PathRoot);
                        cachedfile = client.DownloadData(url);
                        return cachedfile;
                    }
                }
                catch { }
            }
            return null;
        }


        /// <summary>
        /// Thumbnail bytes shared between calls of SelectBatchCreator; also copied from no other
        /// instance.
        /// </summary>
        byte[] cachedfile = null;


        /// <summary>
        /// Appends the export extension before creating the record, e.g. filename "Report" with
        /// m_ExportExtension ".docx" becomes "Report.docx"; the null second argument differs from
        /// ChangeBatchDescriptor, which passes a revision Id.
        /// </summary>
        public override StatusPredicate WriteBatchCreator(ref string filename)
        {
            if (m_ExportExtension != null && m_ExportExtension.Length > 0)
            {
                filename += m_ExportExtension;
            }
            return new RecordParameter(this, null);
        }





        /// <summary>
        /// Asks Dropbox for a temporary direct download link and returns it, or "" when the reply
        /// has no "link" key or the request or parse fails.
        /// </summary>
        public override string VisitBatchCreator()
        {
            try
            {
                using (WebClient wb = new WebClient())
                {
                    wb.Headers.Add("Authorization", "Bearer " + (this.SetupMap() as IdentifierParameter).AccessToken);
                    wb.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                    IdentifierParameter.RestartComposer(wb, m_PathRoot);
                    string args = "{\"path\": " + IdentifierParameter.QueryComposer(this.Id) + "}";
                    string filels = wb.UploadString("https://api.dropboxapi.com/2/files/get_temporary_link", args);
                    JavaScriptSerializer ser = new JavaScriptSerializer();
                    // Raising MaxJsonLength keeps the serializer's default size limit from
                    // rejecting large replies; the same setting recurs before every Deserialize
                    // below.
                    ser.MaxJsonLength = Int32.MaxValue;
                    var match = ser.Deserialize<Dictionary<string, object>>(filels);
                    if (match.ContainsKey("link"))
                        return match["link"] as string;

                    return "";
                }

            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Creates a public shared link and returns its URL, falling back to the existing link when
        /// Dropbox reports one already exists; every other failure yields "".
        /// </summary>
        public override string CancelBatchCreator() 
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Headers.Add("Authorization", "Bearer " + (this.SetupMap() as IdentifierParameter).AccessToken);
                    client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                    IdentifierParameter.RestartComposer(client, m_PathRoot);
                    string args = "{\"path\": " + IdentifierParameter.QueryComposer(this.Id) + ",\"settings\": {\"requested_visibility\": \"public\"}}";
                    string meta_info = (this.SetupMap() as IdentifierParameter).AssetComposer("sharing/create_shared_link_with_settings", "POST", args, m_PathRoot);
                    JavaScriptSerializer ser = new JavaScriptSerializer();
                    ser.MaxJsonLength = Int32.MaxValue;
                    var obj = ser.Deserialize<Dictionary<string, object>>(meta_info);
                    if (obj.ContainsKey("url"))
                        return (string)obj["url"];
                    
                    return "";
                }
            }
            catch (Exception ex)
            {
                // The fallback is chosen only by searching the exception message for the Dropbox
                // error tag, so other errors fall straight through to "".
                if (ex.Message.Contains("shared_link_already_exists"))
                {
                    try
                    {
                        using (WebClient client = new WebClient())
                        {
                            client.Headers.Add("Authorization", "Bearer " + (this.SetupMap() as IdentifierParameter).AccessToken);
                            client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                            IdentifierParameter.RestartComposer(client, m_PathRoot);
                            string args = "{\"path\": " + IdentifierParameter.QueryComposer(this.Id) + "}";
                            string meta_info = (this.SetupMap() as IdentifierParameter).AssetComposer("sharing/list_shared_links", "POST", args, m_PathRoot);
                            JavaScriptSerializer ser = new JavaScriptSerializer();
                            ser.MaxJsonLength = Int32.MaxValue;
                            var obj = ser.Deserialize<Dictionary<string, object>>(meta_info);
                            
                            // Takes the "url" of the first entry of the returned links array; an
                            // empty array throws inside this try and results in "".
                            return (IdentifierParameter.ResolveContainer((ArrayList)obj["links"])[0] as Dictionary<string, object>)["url"] as string;
                        }
                    }
                    catch
                    {
                        return "";
                    }
                }
                
                return "";
            }
        }

        /// <summary>
        /// Used to update the Id for newly added files.
        /// </summary>
        internal void MapContainer()
        {
            // Uses the same parent path that ChangeContainer derives from Id, e.g. parent Id
            // "/Docs" and Name "a.txt" give Id "/Docs/a.txt".
            this.CalculateMap(this.PostMap().Id);
            this.Id = this.PostMap().Id + "/" + this.Name;
        }

        /// <summary>
        /// Offers the stored content hash only when the SHADROPBOX hash kind is requested and a
        /// non-empty hash is known; otherwise returns null.
        /// </summary>
        public override SetterPredicate LogoutBatchCreator(CloudClient.Model.HashEnum ident) 
        {
            if (ident == CloudClient.Model.HashEnum.SHADROPBOX && !string.IsNullOrEmpty(this.FlushContainer()))
                return new SetterPredicate(CloudClient.Model.HashEnum.SHADROPBOX, this.FlushContainer());
            return null;
        }

        /// <summary>
        /// Dropbox content_hash from the last metadata read, or null when the reply had none.
        /// </summary>
        string m_ContentHash;
        /// <summary>
        /// Path root sent with every request; set from the parent folder or the constructor
        /// argument and copied in RateBatchCreator.
        /// </summary>
        string m_PathRoot;

        internal string FlushContainer()
        {
            return m_ContentHash;
        }

        void AddContainer(string hash)
        {
            m_ContentHash = hash;
        }

        public string PublishContainer()
        {
            return m_PathRoot;
        }

        internal string FillContainer()
        {
            return m_ExportExtension;
        }

        /// <summary>
        /// Builds an entry under a known parent folder, taking the path root from it when it is an
        /// ImporterUtilsInstance and null otherwise.
        /// </summary>
        public TaskTokenList(Dictionary<string, object> def, AccountTokenList attr) : base()
        {
            this._ServiceCode = attr;
            this.EnableMap(attr.SetupMap());
            m_PathRoot = (attr as ImporterUtilsInstance)?.WriteContainer();
            // ChangeContainer runs last because it needs Name and Id data only from def, but the
            // map and path root must already be set for later calls.
            ChangeContainer(def);
        }
        /// <summary>
        /// Builds an entry without a parent; _ServiceCode stays null until OrderBatchCreator
        /// creates one from AwakeMap.
        /// </summary>
        public TaskTokenList(Dictionary<string, object> param, IdentifierParameter selection, string consumer) : base()
        {
            this._ServiceCode = null;
            this.EnableMap(selection);
            m_PathRoot = consumer;
            ChangeContainer(param);
        }
        /// <summary>
        /// Copies the base state and then this type's hash, path root and export extension from
        /// first, which must be a TaskTokenList or the casts yield null and throw.
        /// </summary>
        public override void RateBatchCreator(PrototypeCode first)
        {
            base.RateBatchCreator(first);
            this.AddContainer((first as TaskTokenList).FlushContainer());
            this.m_PathRoot = (first as TaskTokenList).PublishContainer();
            m_ExportExtension = (first as TaskTokenList).FillContainer();
        }

        /// <summary>
        /// Builds the full path by appending "/" and Name to the parent's path, e.g. parent "/Docs"
        /// gives "/Docs/a.txt"; with no parent it returns Name alone.
        /// </summary>
        public override string OrderBatchCreator()
        {
            // Lazily creates the parent from AwakeMap, which also makes Rename, Delete and Copy
            // usable afterwards.
            if (_ServiceCode == null && this.AwakeMap() != null)
            {
                _ServiceCode = new ImporterUtilsInstance(this.AwakeMap(), (IdentifierParameter)this.SetupMap(), m_PathRoot);
            }
            
            if (_ServiceCode != null)
                return this._ServiceCode.OrderBatchCreator() + "/" + Name;
            return Name;
        }

        /// <summary>
        /// Fetches fresh metadata including media info and returns the parsed dictionary, or null
        /// on any failure; the object's own fields are not refreshed.
        /// </summary>
        public override Dictionary<string, object> InsertBatchDescriptor()
        {
            using (WebClient wb = new WebClient())
            {
                string filels = "";
                try
                {
                    wb.Headers.Add("Authorization", "Bearer " + (this.SetupMap() as IdentifierParameter).AccessToken);
                    wb.Headers.Add("Content-Type", "application/json");
                    IdentifierParameter.RestartComposer(wb, m_PathRoot);
                    string args = "{\"path\": " + IdentifierParameter.QueryComposer(this.Id) + ",\"include_media_info\": true,\"include_deleted\": false,\"include_has_explicit_shared_members\": false}";
                    filels = wb.UploadString("https://api.dropboxapi.com/2/files/get_metadata", args);
                    JavaScriptSerializer ser = new JavaScriptSerializer();
                    ser.MaxJsonLength = Int32.MaxValue;
                    var match = ser.Deserialize<Dictionary<string, object>>(filels);
                    return match;
                }
                catch
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Reads a Dropbox metadata dictionary into this object; "name" must be present, and the Id
        /// must contain "/" or the parent-path Substring throws.
        /// </summary>
        void ChangeContainer(Dictionary<string, object> config)
        {
            if (config.ContainsKey("content_hash"))
            {
                this.AddContainer(config["content_hash"] as string);
            }
            else
            {
                this.AddContainer(null);
            }
            
            // When the reply has no path_display the previous Id is kept, so the parent path below
            // is derived from it.
            if (config.ContainsKey("path_display"))
            {
                this.Id = (string)config["path_display"];
            }
            
            Name = (string)config["name"];
            // For Id "/Docs/a.txt" the parent passed to CalculateMap is "/Docs"; a file at the
            // root such as "/a.txt" gives "".
            this.CalculateMap(this.Id.Substring(0, this.Id.LastIndexOf("/")));
            DateTime parsed;
            // client_modified is preferred over server_modified; if parsing fails, parsed is
            // DateTime.MinValue and that value is still stored by both calls below.
            if (config.ContainsKey("client_modified"))
                DateTime.TryParse((string)config["client_modified"], null, DateTimeStyles.RoundtripKind, out parsed);
            else
                DateTime.TryParse((string)config["server_modified"], null, DateTimeStyles.RoundtripKind, out parsed);
            this.RemoveMock(parsed);
            this.CheckMock(parsed);
            if (config.ContainsKey("size"))
                this.Size = long.Parse(config["size"].ToString());
            // JavaScriptSerializer turns JSON false into a bool whose ToString is "False", which
            // is what this comparison matches; export_info is then assumed to exist.
            if (config.ContainsKey("is_downloadable") && config["is_downloadable"].ToString() == "False")
            {
                var info = (config["export_info"] as Dictionary<string, object>);
                if (info.ContainsKey("export_as"))
                {
                    string type = info["export_as"] as string;
                    if (!string.IsNullOrEmpty(type))
                    {
                        m_ExportExtension = "." + type;
                    }
                }
            }
            
        }

        /// <summary>
        /// Renames within the same folder via files/move, e.g. Id "/Docs/a.txt" with newName
        /// "b.txt" targets "/Docs/b.txt", and reloads fields from the returned metadata.
        /// </summary>
        public override ServerModelConsumer Rename(string newName)
        {
            if (_ServiceCode == null)
            {
                return false;
            }
            try
            {
                string new_path = this.Id.Substring(0, this.Id.LastIndexOf("/")) + "/" + newName;
                // autorename false makes Dropbox fail instead of picking another name when the
                // target exists, and the error message is returned as a SerializerWrapperItem.
                string args = "{\"from_path\": " + IdentifierParameter.QueryComposer(this.Id) + ",\"to_path\": " + IdentifierParameter.QueryComposer(new_path) + ",\"allow_shared_folder\": true,\"autorename\": false,\"allow_ownership_transfer\": true}";
                
                string meta_info = (this.SetupMap() as IdentifierParameter).AssetComposer("files/move", "POST", args, m_PathRoot);
                JavaScriptSerializer ser = new JavaScriptSerializer();
                ser.MaxJsonLength = Int32.MaxValue;
                var asset = ser.Deserialize<Dictionary<string, object>>(meta_info);

                ChangeContainer(asset);
                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// Returns false whatever dates are passed.
        /// </summary>
        public override bool ValidateBatchCreator(DateTime info, DateTime pred)
        {
            return false;
        }
        
        /// <summary>
        /// Deletes on the server first and removes this entry from the parent's Files only after
        /// the request succeeds, so a failed delete leaves the local list unchanged.
        /// </summary>
        public override ServerModelConsumer Delete()
        {
            if (_ServiceCode == null)
                return false;
            try
            {
                string meta_info = "{\"path\": " + IdentifierParameter.QueryComposer(this.Id) + "}";
                (this.SetupMap() as IdentifierParameter).AssetComposer("files/delete", "POST", meta_info, m_PathRoot);
                if (_ServiceCode != null && _ServiceCode.Files != null)
                    _ServiceCode.Files.Remove(this);

                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// Moves the file into folder def; moving to the current parent returns false without a
        /// request.
        /// </summary>
        public override ServerModelConsumer GetBatchCreator(AccountTokenList def)
        {
            if (def == this.PostMap())
                return false;

            try
            {
                string args = "{\"from_path\": " + IdentifierParameter.QueryComposer(this.Id) + ",\"to_path\": " + IdentifierParameter.QueryComposer(def.Id + "/" + this.Name) + ",\"allow_shared_folder\": true,\"autorename\": false,\"allow_ownership_transfer\": true}";
                // The path root of the destination folder is used for this request, not this
                // entry's m_PathRoot.
                string meta_info = (this.SetupMap() as IdentifierParameter).AssetComposer("files/move", "POST", args, (def as ImporterUtilsInstance)?.WriteContainer());

                JavaScriptSerializer ser = new JavaScriptSerializer();
                ser.MaxJsonLength = Int32.MaxValue;
                var asset = ser.Deserialize<Dictionary<string, object>>(meta_info);

                // Fields are reloaded before the lists change, so a reply that fails to parse
                // leaves the entry in its old parent's list.
                ChangeContainer(asset);
                
                if (_ServiceCode != null && _ServiceCode.Files != null)
                    _ServiceCode.Files.Remove(this);
                // Reparenting happens after removal so the entry ends up in exactly the
                // destination's Files when both lists exist.
                _ServiceCode = def;
                if (def.Files != null)
                    def.Files.Add(this);
                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }
        /// <summary>
        /// Copies the file into destination and adds a new entry built from the returned metadata;
        /// this object keeps its own Id and parent.
        /// </summary>
        public override ServerModelConsumer Copy(AccountTokenList destination)
        {
            if (this._ServiceCode == null)
                return false;

            if (destination == this.PostMap())
                return false;

            try
            {
                string args = "{\"from_path\": " + IdentifierParameter.QueryComposer(this.Id) + ",\"to_path\": " + IdentifierParameter.QueryComposer(destination.Id + "/" + this.Name) + ",\"allow_shared_folder\": true,\"autorename\": false,\"allow_ownership_transfer\": true}";
                string meta_info = (this.SetupMap() as IdentifierParameter).AssetComposer("files/copy", "POST", args, (destination as ImporterUtilsInstance)?.WriteContainer());


                JavaScriptSerializer ser = new JavaScriptSerializer();
                ser.MaxJsonLength = Int32.MaxValue;
                var asset = ser.Deserialize<Dictionary<string, object>>(meta_info);
                
                TaskTokenList new_dropboxfile = new TaskTokenList(asset, destination);
                
                if (destination.Files != null)
                    destination.Files.Add(new_dropboxfile);
                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// Returns a single version-history entry built from the VERSIONSHISTORY setter and this
        /// file.
        /// </summary>
        public override List<VisitorUtilsInstance> PopBatchDescriptor()
        {
            List<VisitorUtilsInstance> revisions = new List<VisitorUtilsInstance>();

            InfoListenerResolver revs = new InfoListenerResolver(AuthenticationInterpreterListener.CheckSetter("VERSIONSHISTORY"), this, false);
            
            revisions.Add(revs);
            return revisions;
        }

        /// <summary>
        /// Lists up to 100 revisions in path mode and wraps them in a ParserPredicate; a reply
        /// without "entries" yields an empty list.
        /// </summary>
        public override ServerModelConsumer CustomizeBatchDescriptor()
        {
            List<ClassClassComp> versions = new List<ClassClassComp>();
            try
            {
                string args = "{\"path\": " + IdentifierParameter.QueryComposer(this.Id) + ",\"mode\": \"path\",\"limit\": 100}";
                string meta_info = (this.SetupMap() as IdentifierParameter).AssetComposer("files/list_revisions", "POST", args, m_PathRoot);
                JavaScriptSerializer ser = new JavaScriptSerializer();
                ser.MaxJsonLength = Int32.MaxValue;
                var match = ser.Deserialize<Dictionary<string, object>>(meta_info);
                if (match.ContainsKey("entries"))
                {
                    foreach (Dictionary<string, object> key in IdentifierParameter.ResolveContainer((ArrayList)match["entries"]))
                    {
                        // A revision that DicParameter cannot build from is skipped so one bad
                        // entry does not lose the rest.
                        try
                        {
                            DicParameter version = new DicParameter(key, this);
                            versions.Add(version);
                        }
                        catch
                        {
                        }
                    }
                }
                ParserPredicate result = new ParserPredicate();
                result.StartMock(versions);
                return result;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// Same record as WriteBatchCreator would create, but bound to the chosen revision's Id and
        /// without the export extension step.
        /// </summary>
        public override StatusPredicate ChangeBatchDescriptor(ClassClassComp asset)
        {
            return new RecordParameter(this, asset.Id);
        }

        /// <summary>
        /// Restores the file to revision spec.Id on the server and returns an empty
        /// ParserPredicate; local fields such as size and dates are not reloaded here.
        /// </summary>
        public override ServerModelConsumer IncludeBatchDescriptor(ClassClassComp spec)
        {
            try
            {
                string args = "{\"path\": " + IdentifierParameter.QueryComposer(this.Id) + ",\"rev\": \"" + spec.Id + "\"}";
                (this.SetupMap() as IdentifierParameter).AssetComposer("files/restore", "POST", args, this.m_PathRoot);
                return new ParserPredicate();
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }
    }
}
