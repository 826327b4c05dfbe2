using AirExplorer;
using AirExplorer.Annotations;
using AirExplorer.Dictionaries;
using AirExplorer.Items;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using CloudClient.Model;
using Renci.Consumers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Renci.Instances;
using Renci;
using System.Web.Script.Serialization;
using System.Web.Script;

namespace Renci.Schemes
{
    /// <summary>
    /// A file or folder on the cloud drive, built from one entry of a listing whose "path" key
    /// holds the full slash-separated path.
    /// </summary>
    internal class ManagerRegistry : MapperCode
    {
        private System.Collections.Generic.Dictionary<string, object> m_MessageRegistry;
        private byte[] _WriterRegistry;

        internal System.Collections.Generic.Dictionary<string, object> FindEvent()
        {
            return this.m_MessageRegistry;
        }


        // Methods
        public ManagerRegistry(System.Collections.Generic.Dictionary<string, object> task, AccountTokenList pred)
        {
            // With a parent list given, the item can rename, delete, move and copy; built with
            // only the map, those operations return false.
            this._ServiceCode = pred;
            base.EnableMap(pred.SetupMap());
            this.ReflectEvent(task);
        }

        public ManagerRegistry(System.Collections.Generic.Dictionary<string, object> res, ManagerErrorDic b)
        {
            this._ServiceCode = null;
            base.EnableMap(b);
            this.ReflectEvent(res);
        }

        public override void RateBatchCreator(PrototypeCode value)
        {
            base.RateBatchCreator(value);
            this.m_MessageRegistry = (value as ManagerRegistry).FindEvent();
        }
        
        
        public override string OrderBatchCreator()
        {
            if ((this._ServiceCode == null) && (this.AwakeMap() != null))
            {
                // Builds a parent lazily so the full path can still be composed for an item
                // created without one.
                this._ServiceCode = new GetterValueAnnotation(this.AwakeMap(), (ManagerErrorDic)this.SetupMap());
            }
            if (this._ServiceCode != null)
            {
                return (this._ServiceCode.OrderBatchCreator() + "/" + this.Name);
            }
            return this.Name;
        }
        private void ReflectEvent(System.Collections.Generic.Dictionary<string, object> entry)
        {
            this.m_MessageRegistry = entry;
            this.Id = (string)entry["path"];
            // The name is everything after the last slash; "/apps/a/b.txt" gives "b.txt" with
            // parent "/apps/a". A path with no slash throws in the next line.
            this.Name = this.Id.Substring((this.Id.LastIndexOf("/") + 1));
            base.CalculateMap(this.Id.Substring(0, this.Id.LastIndexOf("/")));
            if (entry.ContainsKey("mtime"))
            {            
                // mtime and ctime are Unix seconds; the int cast fails if the deserializer
                // returned a long for a larger value.
                int clientTime = (int)entry["mtime"];                

                DateTime t = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);                
                
                base.CheckMock(t.AddSeconds(clientTime).ToLocalTime());
            }                        
            if (entry.ContainsKey("ctime"))
            {
                int num = (int)entry["ctime"];                

                DateTime t = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);                
                
                base.RemoveMock(t.AddSeconds(num).ToLocalTime());
            }
            if (entry.ContainsKey("size"))
            {
                this.Size = long.Parse(entry["size"].ToString());
            }
        }

        public override Renci.Consumers.ServerModelConsumer Rename(string newName)
        {
            if (this._ServiceCode != null)
            {
                using (WebClient client = new WebClient())
                {
                    try
                    {                        
                        // A rename is a move within the same folder, e.g. "/apps/a/b.txt" to
                        // "/apps/a/new.txt".
                        string newPath = this.Id.Substring(0, this.Id.LastIndexOf("/")) + "/" + newName;
                        string parameter = "method=move&from=" + HttpUtility.UrlEncode(this.Id) + "&to=" + HttpUtility.UrlEncode(newPath) + "&access_token=" + (this.SetupMap() as ManagerErrorDic).AccessToken;
                        client.Encoding = Encoding.UTF8;
                        string result = client.UploadString("https://pcs.baidu.com/rest/2.0/pcs/file?" + parameter, "");

                        var serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };

                        Dictionary<string, object> fileInfo = serializer.Deserialize<Dictionary<string, object>>(result);
                        
                        // The local name and Id are only updated after the request returned
                        // without throwing.
                        this.Name = newName;
                        this.CreateEvent();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        return new SerializerWrapperItem(ex.Message);
                    }
                }
            }
            return false;
        }

        public override bool ValidateBatchCreator(DateTime config, DateTime ivk)
        {
            return false;
        }

        /// <summary>
        /// Failures come back as a SerializerWrapperItem carrying the exception message, not as a
        /// thrown exception.
        /// </summary>
        public override Renci.Consumers.ServerModelConsumer Delete()
        {
            if (this._ServiceCode == null)
            {
                return false;
            }
            using (WebClient client = new WebClient())
            {
                try
                {
                    string parameter = "method=delete&path=" + ManagerErrorDic.ManageEvent(this.Id) + "&access_token=" + (this.SetupMap() as ManagerErrorDic).AccessToken;
                    client.Encoding = Encoding.UTF8;
                    string text = client.UploadString("https://pcs.baidu.com/rest/2.0/pcs/file?" + parameter, "");

                    // The item leaves its parent's cached list only after the server call
                    // succeeds.
                    if(this._ServiceCode != null && this._ServiceCode.Files != null)
                        this._ServiceCode.Files.Remove(this);

                    return true;
                }
                catch (Exception ex)
                {
                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }

        public override Renci.Consumers.ServerModelConsumer GetBatchCreator(AccountTokenList value)
        {
            if (this._ServiceCode == null)
            {
                return false;
            }
            // Moving into the folder the item is already in is refused.
            if (value == this.PostMap())
            {
                return false;
            }
            using (WebClient client = new WebClient())
            {
                try
                {
                    // An item of the same name in the destination is deleted first so the move
                    // does not clash with it.
                    MapperCode co = value.InitMap(this.Name);
                    if (co != null)
                    {
                        co.Delete();
                    }
                    string parameter = "method=move&from=" + HttpUtility.UrlEncode(this.Id) + "&to=" + ManagerErrorDic.ManageEvent(value.Id + "/" + this.Name) + "&access_token=" + (this.SetupMap() as ManagerErrorDic).AccessToken;
                    client.Encoding = Encoding.UTF8;
                    string text = client.UploadString("https://pcs.baidu.com/rest/2.0/pcs/file?" + parameter, "");
                    if(this._ServiceCode != null && this._ServiceCode.Files != null)
                        this._ServiceCode.Files.Remove(this);
                    // The parent is switched before CreateEvent so the new Id is built from the
                    // destination path.
                    this._ServiceCode = value;
                    this.CreateEvent();
                    if (value.Files != null)
                    {
                        value.Files.Add(this);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }

        public override Renci.Consumers.ServerModelConsumer Copy(AccountTokenList destination)
        {
            if (this._ServiceCode == null)
            {
                return false;
            }
            if (destination == this.PostMap())
            {
                return false;
            }
            using (WebClient client = new WebClient())
            {
                try
                {
                    // As with a move, a same-named item in the destination is removed before
                    // copying.
                    MapperCode co = destination.InitMap(this.Name);
                    if (co != null)
                    {
                        co.Delete();
                    }
                    string parameter = "method=copy&from=" + HttpUtility.UrlEncode(this.Id) + "&to=" + ManagerErrorDic.ManageEvent(destination.Id + "/" + this.Name) + "&access_token=" + (this.SetupMap() as ManagerErrorDic).AccessToken;
                    client.Encoding = Encoding.UTF8;
                    string text = client.UploadString("https://pcs.baidu.com/rest/2.0/pcs/file?" + parameter, "");                    
                    // The destination is reloaded rather than edited locally, since the copy gets
                    // its own server entry.
                    destination.Refresh();
                    return true;
                }
                catch (Exception ex)
                {
                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }

        public override StatusPredicate WriteBatchCreator(ref string def)
        {
            return new CustomerRegistry(this);
        }

        public override byte[] SelectBatchCreator()
        {
            // The thumbnail is cached after the first successful fetch; failures are not cached
            // and are retried on the next call.
            if (this._WriterRegistry != null)
            {
                return this._WriterRegistry;
            }
            int dot = this.Name.LastIndexOf(".");
            if (dot < 0)
            {
                return null;
            }
            string str = this.Name.Substring(dot).ToLower();
            // The extension, dot included, is matched as a substring, so ".jp" or ".pn" also pass
            // this check.
            if (".jpg .jpeg .png .gif .bmp".Contains(str))
            {
                // Asks the service for a 200 by 200 thumbnail at full quality.
                string url = "https://pcs.baidu.com/rest/2.0/pcs/thumbnail?method=generate&quality=100&width=200&height=200&path=" + this.Id + "&access_token=" + (this.SetupMap() as ManagerErrorDic).AccessToken;
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.Encoding = Encoding.UTF8;
                        this._WriterRegistry = client.DownloadData(url);
                        return this._WriterRegistry;
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        public override void FindBatchCreator()
        {
            try
            {
                // Opens the parent folder in the web interface; any error, including having no
                // parent, is ignored.
                AuthenticationInterpreterListener.InstantiateProducer("http://pan.baidu.com/disk/home#path=" + HttpUtility.UrlEncode(this._ServiceCode.Id));
            }
            catch
            {
            }
        }
        public override string VisitBatchCreator()
        {
            return ("https://pcs.baidu.com/rest/2.0/pcs/file?method=download&path=" + HttpUtility.UrlEncode(this.Id) + "&access_token=" + (this.SetupMap() as ManagerErrorDic).AccessToken);
        }

        public override string CancelBatchCreator()
        {
            return "";
        }

        internal void CreateEvent()
        {
            base.CalculateMap(this.PostMap().Id);
            // Recomputes the parent path and Id from the current parent and name after a rename or
            // move.
            this.Id = this.PostMap().Id + "/" + this.Name;
        }

        public override SetterPredicate LogoutBatchCreator(HashEnum param)
        {
            // Only an MD5 hash is available, and only when the listing entry carried one.
            if ((param == HashEnum.MD5) && this.m_MessageRegistry.ContainsKey("md5"))
            {
                return new SetterPredicate(HashEnum.MD5, this.m_MessageRegistry["md5"] as string);
            }
            return null;
        }

        public override Dictionary<string, object> InsertBatchDescriptor()
        {
            return this.m_MessageRegistry;
        }
        
    }
}
