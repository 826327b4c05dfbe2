/*
 * Represents one file in a Box account and keeps a local copy of its attributes: name, id, parent,
 * dates, size, SHA-1, shared link, lock state and tags. The constructors fill that state from a
 * file JSON object through ExcludeBatchCreator. Rename, move, refresh and timestamp updates send a
 * request through the account consumer returned by SetupMap and pass the returned JSON back
 * through ExcludeBatchCreator, so the local state follows the server's copy. Every request adds a
 * bearer token from that consumer. Most operations return a ServerModelConsumer: true on success,
 * or a SerializerWrapperItem holding the exception message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Forms;
using AirExplorer.Lists;
using AirExplorer.Classes;
using AirExplorer.Dictionaries;
using AirExplorer.Items;
using Renci.Schemes;
using System.Collections;
using CloudClient.Model;
using Renci.Consumers;
using Renci.Instances;
using System.Web.Script.Serialization;
using AirExplorer.Listeners;
using AirExplorer.Annotations;
using AirExplorer.Composer;



namespace AirExplorer.Resolver
{
    class TokenRegistry : MapperCode
    {
        /// <summary>
        /// Holds the file's "shared_link" object from the last parsed response, or null if it had
        /// none. FindVisitor and CreateVisitor replace it after they change the link.
        /// </summary>
        Dictionary<string, object> _AttributeRegistry;
        /// <summary>
        /// Holds the file's "sha1" value, or null when the response had none. LogoutBatchCreator
        /// reports it as the file's SHA-1 hash.
        /// </summary>
        string expressionRegistry;
        /// <summary>
        /// Caches the thumbnail bytes. Once SelectBatchCreator has filled it, later calls return
        /// the cached bytes without a request.
        /// </summary>
        byte[] m_ListenerRegistry = null;
        /// <summary>
        /// True while the file is locked. ExcludeBatchCreator sets it from the "lock" field, and
        /// Lock and VerifyVisitor set it after a successful request. InstantiateBatchInfo and
        /// CalculateBatchDescriptor read it.
        /// </summary>
        bool errorRegistry;
        /// <summary>
        /// Holds the lock description that ExcludeBatchCreator builds when a lock is present: the
        /// file name, a newline, then the lines from PopVisitor.
        /// </summary>
        string dispatcherRegistry;
        /// <summary>
        /// Holds the tag list, set only when a response contains "tags" and replaced by
        /// ReflectVisitor after a successful update.
        /// </summary>
        ArrayList annotationRegistry;

        /// <summary>
        /// Shows the Locked icon while the lock flag is set, and no icon otherwise.
        /// </summary>
        public override CustomIcons InstantiateBatchInfo()
        {
            if (errorRegistry)
            {
                return CustomIcons.Locked;
            }

            return CustomIcons.None;
        }

        protected override void InterruptBatchInfo(CustomIcons init)
        {
            base.InterruptBatchInfo(init);
        }

        /// <summary>
        /// Returns the lock description. It is null if no lock has been parsed, and empty if the
        /// lock had no creator name.
        /// </summary>
        public override string CalculateBatchDescriptor()
        {
            return dispatcherRegistry;
        }

        internal bool DestroyVisitor()
        {
            return errorRegistry;
        }

        internal string SetVisitor()
        {
            return expressionRegistry;
        }

        internal Dictionary<string, object> CustomizeVisitor()
        {
            return _AttributeRegistry;
        }

        public ArrayList Tags
        {
            get
            {
                return annotationRegistry;
            }
        }

        /// <summary>
        /// Copies the cached state from another instance after the base copy. spec must be a
        /// TokenRegistry: the "as" casts give null for any other type, and the first member call
        /// then throws NullReferenceException.
        /// </summary>
        public override void RateBatchCreator(PrototypeCode spec)
        {
            base.RateBatchCreator(spec);

            errorRegistry = (spec as TokenRegistry).DestroyVisitor();
            expressionRegistry = (spec as TokenRegistry).SetVisitor();
            _AttributeRegistry = (spec as TokenRegistry).CustomizeVisitor();
            dispatcherRegistry = (spec as TokenRegistry).CalculateBatchDescriptor();
            annotationRegistry = (spec as TokenRegistry).Tags;
        }

        /// <summary>
        /// Builds an item inside a known parent list. It takes the account map from that parent and
        /// then parses res, so PostMap is available when the parent id is filled in.
        /// </summary>
        public TokenRegistry(Dictionary<string, object> res, AccountTokenList par)
            : base()
        {
            _ServiceCode = par;
            EnableMap(par.SetupMap());
            ExcludeBatchCreator(res);
        }


        /// <summary>
        /// Builds an item that knows only the account consumer. _ServiceCode stays null, so Rename,
        /// Delete, move, Copy and the timestamp update return false until OrderBatchCreator creates
        /// a parent.
        /// </summary>
        public TokenRegistry(Dictionary<string, object> res, CustomerModelConsumer pol)
            : base()
        {
            _ServiceCode = null;
            EnableMap(pol);
            ExcludeBatchCreator(res);
        }

        /// <summary>
        /// Builds the item's path from its parent's path, for example parent "/Docs" and Name
        /// "a.txt" give "/Docs/a.txt". If no parent is set but AwakeMap has a value, it first
        /// creates a BaseRegistry parent from that value and the account consumer and keeps it in
        /// _ServiceCode. This also enables the operations that require a parent.
        /// </summary>
        public override string OrderBatchCreator()
        {
            if (_ServiceCode == null && AwakeMap() != null)
            {
                _ServiceCode = new Renci.Schemes.BaseRegistry(AwakeMap(), (CustomerModelConsumer)SetupMap());
            }

            if (_ServiceCode != null)
            {
                // The parent builds its own path the same way, so the full path comes from walking
                // up the parents.
                return _ServiceCode.OrderBatchCreator() + "/" + Name;
            }
            else
            {
                return Name;
            }
        }

        /// <summary>
        /// Fetches the file's full JSON object and returns it as a dictionary without changing
        /// local state. Any failure, such as a network error, bad JSON or a missing consumer,
        /// returns null.
        /// </summary>
        public override Dictionary<string, object> InsertBatchDescriptor()
        {
            using (var client = new System.Net.WebClient())
            {
                string json = "";

                try
                {
                    client.Headers.Add(System.Net.HttpRequestHeader.ContentType, "application/json; charset=utf-8");
                    client.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);
                    json = (SetupMap() as CustomerModelConsumer).ReflectConfiguration(client, "https://api.box.com/2.0/files/" + Id);

                    Dictionary<string, object> result = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(json);

                    return result;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Copies a file JSON object into local state. "name", "id", "parent",
        /// "content_created_at", "content_modified_at" and "size" must be present, or the
        /// dictionary indexer throws KeyNotFoundException. "sha1", "shared_link", "lock" and "tags"
        /// are optional.
        /// </summary>
        protected virtual void ExcludeBatchCreator(Dictionary<string, object> res)
        {
            if (res.ContainsKey("sha1"))
            {
                expressionRegistry = (string)res["sha1"];
            }
            else
            {
                expressionRegistry = null;
            }

            if (res.ContainsKey("shared_link"))
            {
                _AttributeRegistry = res["shared_link"] as Dictionary<string, object>;
            }
            else
            {
                _AttributeRegistry = null;
            }

            Name = (string)res["name"];
            Id = (string)res["id"];
            // A null parent falls back to the id of the parent map from PostMap, if there is one.
            // Otherwise the parent id is read from the nested parent object.
            if (res["parent"] == null)
            {
                if (PostMap() != null)
                {
                    CalculateMap(PostMap().Id);
                }
            }
            else
            {
                Dictionary<string, object> parent = (Dictionary<string, object>)res["parent"];
                CalculateMap((string)parent["id"]);
            }

            DateTime dt;

            // If parsing fails, for example because the value is null, TryParse sets dt to
            // DateTime.MinValue, and that value is stored. RoundtripKind keeps the offset or UTC
            // marker from the ISO string.
            DateTime.TryParse((string)res["content_created_at"], null, System.Globalization.DateTimeStyles.RoundtripKind, out dt);
            RemoveMock(dt);
            DateTime.TryParse((string)res["content_modified_at"], null, System.Globalization.DateTimeStyles.RoundtripKind, out dt);
            CheckMock(dt);

            // Size goes through ToString because the deserializer may return the number as int or
            // long. For example, 1048576 becomes 1048576L either way.
            Size = Int64.Parse(res["size"].ToString());

            // The lock flag is reset before each parse, so a response with no lock or a null lock
            // marks the file unlocked.
            errorRegistry = false;
            if (res.ContainsKey("lock") && res["lock"] != null)
            {
                errorRegistry = true;
                Dictionary<string, object> lockInfo = res["lock"] as Dictionary<string, object>;
                dispatcherRegistry = PopVisitor(lockInfo);
                if (!String.IsNullOrEmpty(dispatcherRegistry))
                {
                    // The name is added in front so the description reads as a file name followed
                    // by the lock details, each on its own line.
                    dispatcherRegistry = Name + Environment.NewLine + dispatcherRegistry;
                }
            }
            if (res.ContainsKey("tags"))
            {
                annotationRegistry = CustomerModelConsumer.UpdateConfiguration((ArrayList)res["tags"]);
            }
        }

        /// <summary>
        /// Builds the lock text from the lock object. If there is no creator name, the result is an
        /// empty string. With a creator, it gives a "locked by" line, an optional download-locked
        /// line, and then either the expiry in local time or a locked-indefinitely line. All text
        /// comes from AuthenticationInterpreterListener keyed strings.
        /// </summary>
        private String PopVisitor(Dictionary<string, object> lockInfo)
        {
            bool isDownloadLocked = false;
            string createdby = null;
            if (lockInfo.ContainsKey("is_download_prevented") && lockInfo["is_download_prevented"] != null)
            {
                Boolean.TryParse(lockInfo["is_download_prevented"].ToString(), out isDownloadLocked);
            }
            // DateTime.MaxValue means no expiry was given, and it chooses the indefinite text
            // below.
            DateTime lockExpireDate = DateTime.MaxValue;
            if (lockInfo.ContainsKey("expires_at") && lockInfo["expires_at"] != null)
            {
                DateTime dt;
                DateTime.TryParse((string)lockInfo["expires_at"], null, System.Globalization.DateTimeStyles.RoundtripKind, out dt);
                lockExpireDate = dt;
            }
            if (lockInfo.ContainsKey("created_by") && lockInfo["created_by"] != null)
            {
                // lockInfo is reused to point at the nested creator object, so only "name" is read
                // from it afterwards.
                lockInfo = lockInfo["created_by"] as Dictionary<string, object>;
                createdby = lockInfo["name"] as string;
            }
            String isLocked = "";
            if (!String.IsNullOrEmpty(createdby))
            {
                isLocked = AuthenticationInterpreterListener.ExcludeSetter("LOCKEDBY", createdby) + Environment.NewLine;
                if (isDownloadLocked)
                {
                    isLocked += AuthenticationInterpreterListener.CheckSetter("DOWNLOADLOCKED") + Environment.NewLine;
                }
                if (lockExpireDate != DateTime.MaxValue)
                {
                    isLocked += AuthenticationInterpreterListener.ExcludeSetter("LOCKEDUNTIL", lockExpireDate.ToLocalTime().ToString());
                }
                else
                {
                    isLocked += AuthenticationInterpreterListener.CheckSetter("LOCKEDINDEFINITELY");
                }
            }
            return isLocked;
        }

        /// <summary>
        /// Renames the file on the server. The new name goes through CollectSetter before it is
        /// placed in the JSON body without surrounding quotes, so that call must return a value
        /// that is already valid JSON. The server's reply is parsed back in, so Name and the other
        /// fields match what the server stored.
        /// </summary>
        public override ServerModelConsumer Rename(string newName)
        {
            if (_ServiceCode == null)
            {
                // Without a parent, it returns false through the implicit conversion from bool to
                // ServerModelConsumer, and no request is sent.
                return false;
            }

            using (var client = new System.Net.WebClient())
            {
                try
                {
                    JavaScriptSerializer json = new JavaScriptSerializer();
                    json.MaxJsonLength = Int32.MaxValue;
                    newName = AuthenticationInterpreterListener.CollectSetter(newName);
                    String data = "{\"name\": " + newName + "}";
                    client.Headers.Add(System.Net.HttpRequestHeader.ContentType, "application/json; charset=utf-8");
                    client.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);
                    string jsonResult = (SetupMap() as CustomerModelConsumer).CreateConfiguration(client, "https://api.box.com/2.0/files/" + Id, "PUT", data);
                    Dictionary<string, object> result = json.Deserialize<Dictionary<string, object>>(jsonResult);
                    ExcludeBatchCreator(result);
                    return true;
                }
                catch (Exception ex)
                {
                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }

        /// <summary>
        /// Sets the file's created and modified times, written in the round-trip "o" format with
        /// their offset or UTC marker. It returns true after the reply has been parsed back in. Any
        /// failure, including a missing parent, returns false and gives no error message.
        /// </summary>
        public override Boolean ValidateBatchCreator(DateTime cre, DateTime mod)
        {
            if (_ServiceCode == null)
            {
                return false;
            }

            using (var client = new System.Net.WebClient())
            {
                try
                {
                    String data = "{\"modified_at\": \"" + mod.ToString("o") + "\", \"created_at\": \"" + cre.ToString("o") + "\"}";
                    client.Headers.Add(System.Net.HttpRequestHeader.ContentType, "application/json");
                    client.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);

                    string jsonResult = (SetupMap() as CustomerModelConsumer).CreateConfiguration(client, "https://api.box.com/2.0/files/" + Id, "PUT", data);
                    Dictionary<string, object> result = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(jsonResult);

                    ExcludeBatchCreator(result);

                    return true;
                }
                catch
                {
                }

                return false;
            }
        }


        /// <summary>
        /// Deletes the file on the server. After the request succeeds, it passes itself to the
        /// parent's InsertMap and then calls VisitConfiguration on the account consumer. If the
        /// request fails, neither step runs and the message is returned.
        /// </summary>
        public override ServerModelConsumer Delete()
        {
            if (_ServiceCode == null)
            {
                return false;
            }
            using (var client = new System.Net.WebClient())
            {
                try
                {
                    client.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);
                    string jsonResult = (SetupMap() as CustomerModelConsumer).CreateConfiguration(client, "https://api.box.com/2.0/files/" + Id, "DELETE", "");

                    if (_ServiceCode != null)
                    {
                        _ServiceCode.InsertMap(this);
                    }

                    (SetupMap() as CustomerModelConsumer).VisitConfiguration();

                    return true;
                }
                catch (Exception ex)
                {
                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }

        /// <summary>
        /// Moves the file to another folder by setting its parent id. It returns false if there is
        /// no parent, or if spec is already the parent from PostMap.
        /// </summary>
        public override ServerModelConsumer GetBatchCreator(AccountTokenList spec)
        {
            if (_ServiceCode == null)
            {
                return false;
            }

            if (spec == PostMap())
            {
                return false;
            }

            using (var client = new System.Net.WebClient())
            {
                try
                {
                    // Any item in the destination with the same name is deleted first. Its result
                    // is ignored, so the move goes ahead even if that delete failed.
                    MapperCode original = spec.InitMap(Name);
                    if (original != null)
                    {
                        original.Delete();
                    }

                    // The folder id goes into the body unquoted, so the JSON holds it as whatever
                    // spec.Id contains, for example {"parent": { "id": 12345} }.
                    String data = "{\"parent\": { \"id\": " + spec.Id + "} }";

                    client.Headers.Add(System.Net.HttpRequestHeader.ContentType, "application/json");
                    client.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);

                    string jsonResult = (SetupMap() as CustomerModelConsumer).CreateConfiguration(client, "https://api.box.com/2.0/files/" + Id, "PUT", data);
                    Dictionary<string, object> result = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(jsonResult);

                    ExcludeBatchCreator(result);

                    // The old parent gets the item through InsertMap before _ServiceCode is
                    // switched to spec. After the switch, spec receives it through CloneMap. Doing
                    // these in the other order would pass the item to the new parent twice.
                    if (_ServiceCode != null && _ServiceCode.Files != null)
                    {
                        _ServiceCode.InsertMap(this);
                    }

                    _ServiceCode = spec;

                    spec.CloneMap(this);

                    return true;
                }
                catch (Exception ex)
                {
                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }

        /// <summary>
        /// Copies the file into another folder through the copy endpoint. Like a move, it first
        /// deletes a same-named item in the destination and returns false if there is no parent or
        /// the destination is the current parent. The reply describes the new file, and it becomes
        /// a new TokenRegistry added to the destination. This object is not changed.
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

            using (var client = new System.Net.WebClient())
            {
                try
                {
                    MapperCode original = destination.InitMap(Name);
                    if (original != null)
                    {
                        original.Delete();
                    }

                    String data = "{\"parent\": {\"id\" : " + destination.Id + "}}";

                    client.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);
                    string jsonResult = (SetupMap() as CustomerModelConsumer).CreateConfiguration(client, "https://api.box.com/2.0/files/" + Id + "/copy", "POST", data);
                    Dictionary<string, object> result = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(jsonResult);

                    TokenRegistry row = new TokenRegistry(result, destination);
                    destination.CloneMap(row);

                    return true;
                }
                catch (Exception ex)
                {
                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }



        /// <summary>
        /// Refreshes this item from the server, asking only for the listed fields. These are the
        /// fields that ExcludeBatchCreator reads, plus a few it does not use.
        /// </summary>
        public ServerModelConsumer CalcVisitor()
        {
            using (var client = new System.Net.WebClient())
            {
                try
                {
                    String fields = "fields=id,name,content_created_at,parent,content_modified_at,size,shared_link,sha1,lock,has_collaborations,is_externally_owned,tags";
                    JavaScriptSerializer json = new JavaScriptSerializer();
                    json.MaxJsonLength = Int32.MaxValue;
                    client.Headers.Add(System.Net.HttpRequestHeader.ContentType, "application/json; charset=utf-8");
                    client.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);
                    string jsonResult = (SetupMap() as CustomerModelConsumer).ReflectConfiguration(client, "https://api.box.com/2.0/files/" + Id + "?" + fields);

                    Dictionary<string, object> result = json.Deserialize<Dictionary<string, object>>(jsonResult);
                    ExcludeBatchCreator(result);
                    return true;
                }
                catch (Exception ex)
                {
                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }

        /// <summary>
        /// Replaces the file's tags. The strings are joined with "," between them and wrapped in
        /// quotes, so {"a","b"} gives {"tags":["a","b"]} and an empty array gives {"tags":[]}. The
        /// values are not escaped. The local tag list changes only after the request succeeds, and
        /// the reply is not parsed.
        /// </summary>
        public ServerModelConsumer ReflectVisitor(string[] last)
        {
            using (var client = new System.Net.WebClient())
            {
                try
                {
                    JavaScriptSerializer json = new JavaScriptSerializer();
                    json.MaxJsonLength = Int32.MaxValue;
                    String tags = String.Join("\",\"", last);
                    if (tags.Length > 0)
                    {
                        tags = "\"" + tags + "\"";
                    }
                    String data = "{\"tags\":[" + tags + "]}";
                    client.Headers.Add(System.Net.HttpRequestHeader.ContentType, "application/json; charset=utf-8");
                    client.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);
                    string jsonResult = (SetupMap() as CustomerModelConsumer).CreateConfiguration(client, "https://api.box.com/2.0/files/" + Id, "PUT", data);
                    annotationRegistry = new ArrayList(last);
                    return true;
                }
                catch (Exception ex)
                {
                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns the accessor for the file content with no version id. ChangeBatchDescriptor
        /// creates the same type with a specific version id.
        /// </summary>
        public override StatusPredicate WriteBatchCreator(ref string def)
        {
            return new AnnotationClassComp(this, null);
        }

        /// <summary>
        /// Downloads a PNG thumbnail of at least 128 by 128 and caches it. It makes at most three
        /// attempts. An error status makes GetResponse throw, and the outer catch then returns
        /// null.
        /// </summary>
        public override byte[] SelectBatchCreator()
        {
            if (m_ListenerRegistry != null)
            {
                return m_ListenerRegistry;
            }
            try
            {
                int command = 0;
                do
                {
                    m_ListenerRegistry = null;
                    HttpWebRequest j = (HttpWebRequest)WebRequest.Create("https://api.box.com/2.0/files/" + Id + "/thumbnail.png?min_height=128&min_width=128");
                    j.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);
                    j.Method = "GET";
                    // Redirects are not followed, so a redirect status takes the non-OK branch
                    // below and ends the loop with no thumbnail.
                    j.AllowAutoRedirect = false;
                    HttpWebResponse r = (HttpWebResponse)j.GetResponse();
                    Stream stream = r.GetResponseStream();

                    // 202 Accepted means the thumbnail is not ready yet. The loop waits
                    // Retry-After plus one seconds, for example "2" gives 3000 ms, and tries
                    // again. With no Retry-After header it stops at once and returns null.
                    if (r.StatusCode == HttpStatusCode.Accepted)
                    {
                        string delay = r.GetResponseHeader("Retry-After");
                        string loc = r.GetResponseHeader("Location");

                        stream.Close();
                        r.Close();
                        if (delay != null)
                        {
                            System.Threading.Thread.Sleep((int.Parse(delay) + 1) * 1000);
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        // 200 OK reads the body in 16000-byte chunks into a memory stream and
                        // copies it into the cache array. Any other status closes the response and
                        // leaves the cache null. Both cases leave the loop.
                        if (r.StatusCode == HttpStatusCode.OK)
                        {
                            MemoryStream strm = new MemoryStream();
                            BinaryWriter w = new BinaryWriter(strm);
                            Int32 total = 0;
                            Int32 count = 0;
                            byte[] buffer = new byte[16000];
                            while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                w.Write(buffer, 0, count);
                                total += count;
                            }

                            strm.Seek(0, SeekOrigin.Begin);
                            m_ListenerRegistry = new byte[strm.Length];

                            strm.Read(m_ListenerRegistry, 0, (int)strm.Length);

                            strm.Close();
                            r.Close();
                            stream.Close();
                            stream = null;
                        }
                        else
                        {
                            stream.Close();
                            r.Close();
                        }
                        break;
                    }
                    command++;
                } while (command < 3);
                // After three 202 replies the loop ends with the cache still null, so a later call
                // will request the thumbnail again.
                return m_ListenerRegistry;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Opens the file's web page through AuthenticationInterpreterListener.InstantiateProducer.
        /// Any exception is ignored.
        /// </summary>
        public override void FindBatchCreator()
        {
            try
            {
                AuthenticationInterpreterListener.InstantiateProducer("https://app.box.com/file/" + Id.ToString());
            }
            catch { }
        }

        /// <summary>
        /// Builds a download address with the access token in the query string, so the address is
        /// only valid while that token is.
        /// </summary>
        public override string VisitBatchCreator()
        {
            return "https://api.box.com/2.0/files/" + Id + "/content?access_token=" + (SetupMap() as CustomerModelConsumer).AccessToken;
        }

        /// <summary>
        /// Returns an open shared link, and creates one if needed, through FindVisitor.
        /// </summary>
        public override string CancelBatchCreator()
        {
            return FindVisitor();
        }

        /// <summary>
        /// Shows the shared-link settings dialog. If the user presses OK, it sends the chosen
        /// settings and returns the link's url, or its download_url, or an empty string. Cancel,
        /// any failure, or a link with neither field also gives an empty string.
        /// </summary>
        public String CreateVisitor()
        {
            PropertyRegistry form = null;
            DialogResult dialogResult = DialogResult.Cancel;

            // The dialog is built and shown inside a delegate passed to RemoveSetter. The code
            // then reads dialogResult and form, so it expects the delegate to have finished when
            // RemoveSetter returns. If it has not, dialogResult is still Cancel and the method
            // returns an empty string.
            AuthenticationInterpreterListener.RemoveSetter(new MethodInvoker(delegate ()
            {
                form = new PropertyRegistry();
                if (this._AttributeRegistry != null)
                {
                    Dictionary<string, object> setting;

                    setting = this._AttributeRegistry;

                    if (setting != null)
                    {
                        // The dialog is filled from the current shared link, if there is one, so
                        // the user starts from the existing settings.
                        form.ForgotConfiguration(setting);
                    }
                }
                dialogResult = form.ShowDialog();
            }));
            if (dialogResult == DialogResult.OK)
            {
                string access = "open";
                // PrepareEvent 1 selects "company", 2 selects "collaborators", and any other value
                // keeps "open".
                if (form.PrepareEvent() == 1)
                {
                    access = "company";
                }
                else if (form.PrepareEvent() == 2)
                {
                    access = "collaborators";
                }

                String data = "{\"shared_link\": {\"access\": \"" + access + "\"";

                // A password is sent only when the option is enabled and the text is not empty.
                // Otherwise "password": null is sent. The other optional settings work the same
                // way.
                if (form.ReadConfiguration() && form.Password.Length > 0)
                {
                    data += ", \"password\": \"" + form.Password + "\"";
                }
                else
                {
                    data += ", \"password\": null";
                }

                data += ",\"permissions\":{\"can_download\":" + ((form.ExcludeConfiguration() == false) ? "false" : "true") + " }";

                if (form.ResolveConfiguration())
                {
                    // The expiry date is written with its offset, for example
                    // 2024-05-01T18:00:00+02:00, using the invariant culture so the digits and
                    // separators do not depend on the user's locale.
                    data += ", \"unshared_at\": \"" + form.RateEvent().ToString("yyyy-MM-ddTHH:mm:sszzz", System.Globalization.CultureInfo.InvariantCulture) + "\"";
                }
                else
                {
                    data += ", \"unshared_at\": null";
                }

                data += "}}";

                using (var client = new System.Net.WebClient())
                {
                    try
                    {
                        client.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);
                        string jsonResult = (SetupMap() as CustomerModelConsumer).CreateConfiguration(client, "https://api.box.com/2.0/files/" + Id, "PUT", data);
                        Dictionary<string, object> result = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(jsonResult);
                        // The returned link replaces the cached one, so FindVisitor and the dialog
                        // see the new settings next time.
                        Dictionary<string, object> link = (Dictionary<string, object>)result["shared_link"];
                        _AttributeRegistry = link;
                        if (link.ContainsKey("url"))
                        {
                            return (string)link["url"];
                        }
                        if (link.ContainsKey("download_url"))
                        {
                            return (string)link["download_url"];
                        }
                        return "";
                    }
                    catch (WebException we)
                    {
                        if (we.Response != null)
                        {
                            using (Stream stream = we.Response.GetResponseStream())
                            using (var reader = new StreamReader(stream))
                            {
                                var posts = reader.ReadToEnd();
                            }
                        }
                        return "";
                    }
                    catch
                    {
                        return "";
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Returns a shared link with open access. If the cached link already has access "open",
        /// its url or download_url is returned with no request. Otherwise it sets access to open on
        /// the server, caches the returned link and returns its url, its download_url or an empty
        /// string. Any failure also returns an empty string.
        /// </summary>
        public String FindVisitor()
        {
            using (var client = new System.Net.WebClient())
            {
                try
                {
                    Dictionary<string, object> link;
                    if (_AttributeRegistry != null)
                    {
                        link = _AttributeRegistry;
                        if (link != null)
                        {
                            if (link.ContainsKey("access") && (string)link["access"] == "open")
                            {
                                if (link.ContainsKey("url"))
                                {
                                    return (string)link["url"];
                                }
                                if (link.ContainsKey("download_url"))
                                {
                                    return (string)link["download_url"];
                                }
                            }
                        }
                    }

                    String data = "{\"shared_link\": {\"access\": \"open\"}}";
                    client.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);
                    string jsonResult = (SetupMap() as CustomerModelConsumer).CreateConfiguration(client, "https://api.box.com/2.0/files/" + Id, "PUT", data);
                    Dictionary<string, object> result = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(jsonResult);
                    link = (Dictionary<string, object>)result["shared_link"];
                    _AttributeRegistry = link;
                    if (link.ContainsKey("url"))
                    {
                        return (string)link["url"];
                    }
                    if (link.ContainsKey("download_url"))
                    {
                        return (string)link["download_url"];
                    }
                    return "";
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Reports a hash only for SHA1, and only when the parsed response contained a non-empty
        /// "sha1". Every other case returns null.
        /// </summary>
        public override SetterPredicate LogoutBatchCreator(HashEnum reference)
        {
            if (reference == HashEnum.SHA1 && !String.IsNullOrEmpty(expressionRegistry))
            {
                return new SetterPredicate(HashEnum.SHA1, expressionRegistry);
            }

            return null;
        }

        /// <summary>
        /// Locks the file. If it is already marked locked, it returns true without a request. A
        /// positive durationMinutes adds an expiry, for example 30 gives now plus 30 minutes
        /// written with the local offset. Zero or a negative value locks with no expiry.
        /// </summary>
        internal ServerModelConsumer Lock(int durationMinutes, Boolean lockDownload)
        {
            if (errorRegistry)
            {
                return true;
            }
            using (var client = new System.Net.WebClient())
            {
                try
                {
                    String expireat = "";
                    if (durationMinutes > 0)
                    {
                        DateTime date = DateTime.Now + new TimeSpan(0, durationMinutes, 0);
                        expireat = ",\"expires_at\": \"" + date.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:sszzz", System.Globalization.CultureInfo.InvariantCulture) + "\"";
                    }
                    // The bool becomes "true" or "false" in lower case, as JSON requires.
                    String data = "{\"lock\":{\"type\":\"lock\"" + expireat + ",\"is_download_prevented\":" + lockDownload.ToString().ToLower() + "}}";
                    client.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);
                    string jsonResult = (SetupMap() as CustomerModelConsumer).CreateConfiguration(client, "https://api.box.com/2.0/files/" + Id, "PUT", data);
                    // Only the flag is updated. The lock description is filled in the next time a
                    // response is parsed, for example by CalcVisitor.
                    errorRegistry = true;
                    return true;
                }
                catch (Exception ex)
                {
                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }

        /// <summary>
        /// Unlocks the file by sending a null lock. If the file is not marked locked, it returns
        /// true without a request. The flag is cleared only after the request succeeds.
        /// </summary>
        internal ServerModelConsumer VerifyVisitor()
        {
            if (!errorRegistry)
            {
                return true;
            }
            using (var client = new System.Net.WebClient())
            {
                try
                {
                    String data = "{\"lock\":null}";
                    client.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);
                    string jsonResult = (SetupMap() as CustomerModelConsumer).CreateConfiguration(client, "https://api.box.com/2.0/files/" + Id, "PUT", data);
                    errorRegistry = false;
                    return true;
                }
                catch (Exception ex)
                {
                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }

        /// <summary>
        /// Lists the detail panels for this file in a fixed order: metadata, version history and
        /// tags. Each title comes from a keyed string.
        /// </summary>
        public override List<VisitorUtilsInstance> PopBatchDescriptor()
        {
            List<VisitorUtilsInstance> infos = new List<VisitorUtilsInstance>();
            TaskModelConsumer metadata = new TaskModelConsumer(AuthenticationInterpreterListener.CheckSetter("METADATA"), new AttrUtilsInstance(this), "METADATA");
            infos.Add(metadata);

            InfoListenerResolver versions = new InfoListenerResolver(AuthenticationInterpreterListener.CheckSetter("VERSIONSHISTORY"), this, false);
            infos.Add(versions);
            TaskModelConsumer tags = new TaskModelConsumer(AuthenticationInterpreterListener.CheckSetter("TAGS"), new AnnotationClient(this), "TAGS");
            infos.Add(tags);

            return infos;
        }

        /// <summary>
        /// Fetches the version list and wraps one FieldUtilsInstance per entry in a
        /// ParserPredicate. An entry whose constructor throws is skipped, so one bad entry does not
        /// drop the whole list. A failed request or bad JSON returns the error message instead.
        /// </summary>
        public override ServerModelConsumer CustomizeBatchDescriptor()
        {
            List<ClassClassComp> done = new List<ClassClassComp>();

            using (System.Net.WebClient b = new System.Net.WebClient())
            {
                try
                {
                    b.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);
                    string jsonResult = (SetupMap() as CustomerModelConsumer).ReflectConfiguration(b, "https://api.box.com/2.0/files/" + Id + "/versions");

                    Dictionary<string, object> result = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(jsonResult);

                    if (result.ContainsKey("entries"))
                    {
                        foreach (Dictionary<string, object> obj in CustomerModelConsumer.UpdateConfiguration((ArrayList)result["entries"]))
                        {
                            try
                            {
                                FieldUtilsInstance info = new FieldUtilsInstance(obj, this);
                                done.Add(info);
                            }
                            catch
                            {
                            }
                        }
                    }

                    ParserPredicate response = new ParserPredicate();
                    response.StartMock(done);
                    return response;
                }
                catch (Exception ex)
                {
                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }

        /// <summary>
        /// Opens a content accessor for one earlier version, selected by its Id.
        /// </summary>
        public override StatusPredicate ChangeBatchDescriptor(ClassClassComp last)
        {
            return new AnnotationClassComp(this, last.Id);
        }

        /// <summary>
        /// Makes the given version current by posting its id to the current-version endpoint. The
        /// reply is not parsed, so local fields such as the size or hash stay the same until the
        /// next refresh.
        /// </summary>
        public override ServerModelConsumer IncludeBatchDescriptor(ClassClassComp instance)
        {
            using (var client = new System.Net.WebClient())
            {
                try
                {
                    String data = "{\"type\": \"file_version\", \"id\" : \"" + instance.Id + "\"}";
                    client.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);

                    string jsonResult = (SetupMap() as CustomerModelConsumer).CreateConfiguration(client, "https://api.box.com/2.0/files/" + Id + "/versions/current", "POST", data);
                    return new ParserPredicate();
                }
                catch (Exception ex)
                {
                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }
    }
}
