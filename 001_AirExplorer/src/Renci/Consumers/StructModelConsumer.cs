using AirExplorer.Classes;
using AirExplorer.Dictionaries;
using AirExplorer.Items;
using AirExplorer.Lists;
using AirExplorer.Licensing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.Script.Serialization;
using Renci.Instances;
using AirExplorer.Services;

namespace Renci.Consumers
{
    /// <summary>
    /// A folder entry; child folders and files are loaded by listing and held in the cached lists.
    /// </summary>
    internal class StructModelConsumer : AccountTokenList
    {
       
        private string m_StatusDefinition;
        private Dictionary<string, object> m_AdapterDefinition;

        /// <summary>
        /// Creates a folder from its id without contacting the server; name and children stay
        /// unset.
        /// </summary>
        public StructModelConsumer(string setup, string attr, ResolverDefinition temp) : base()
        {
            _ServiceCode = null;
            EnableMap(temp);

            Id = setup;
            m_StatusDefinition = attr;
        }

        /// <summary>
        /// Loads the folder immediately; network or parse errors propagate from the constructor.
        /// </summary>
        public StructModelConsumer(string task, ResolverDefinition ivk) : base()
        {
            _ServiceCode = null;
            EnableMap(ivk);

            Id = task;
            SetMapper();
        }

        public StructModelConsumer(Dictionary<string, object> info, AccountTokenList result) : base()
        {
            _ServiceCode = result;
            CalculateMap(result.Id);
            // The parent is assumed to be this same type, so a different subtype throws
            // InvalidCastException.
            EnableMap(((StructModelConsumer)result).SetupMap());
            DisableMapper(info);
        }

        public StructModelConsumer(Dictionary<string, object> setup, ResolverDefinition map) : base()
        {
            _ServiceCode = null;
            EnableMap(map);           
            DisableMapper(setup);         
        }   

        public override string OrderBatchCreator()
        {
            // Building the parent from its id issues a listing request, once per folder on first
            // path lookup.
            if (_ServiceCode == null && AwakeMap() != null)
            {
                _ServiceCode = new StructModelConsumer(AwakeMap(), (ResolverDefinition)SetupMap());
            }

            if (_ServiceCode != null)
            {
                return _ServiceCode.OrderBatchCreator() + "/" + Name;
            }
            else
            {
                return Name;
            }
        }

        private void DisableMapper(Dictionary<string, object> metadata)
        {
            m_AdapterDefinition = metadata;
            Name = (string)metadata["name"];

            // The root reports its name as "/"; blanking it keeps paths built from "/" + name from
            // starting with a double slash.
            if(Name == "/")
            {
                Name = "";
            }

            // Folders use "folderid" where files use "fileid".
            Id = Convert.ToString(metadata["folderid"]);

            if (metadata.ContainsKey("parentfolderid") && metadata["parentfolderid"] != null)
            {
                CalculateMap(Convert.ToString(metadata["parentfolderid"]));
            }
            else
            {
                CalculateMap(null);
            }

            if (metadata.ContainsKey("created") && metadata.ContainsKey("modified"))
            {
                DateTime time;
                DateTime.TryParse((string)metadata["created"], null, DateTimeStyles.RoundtripKind, out time);
                RemoveMock(time);

                DateTime.TryParse((string)metadata["modified"], null, System.Globalization.DateTimeStyles.RoundtripKind, out time);
                CheckMock(time);
            }

            if (metadata.ContainsKey("size"))
            {
                Size = long.Parse(metadata["size"].ToString());
            }
        }

        
        private void SetMapper()
        {
          
            string result = "";
            try
            {
                //No need for recursive, it would download all tree
                result = ((ResolverDefinition)SetupMap()).AwakeMapper("listfolder", $"folderid={Id}");
                var serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                var response = serializer.Deserialize<Dictionary<string, object>>(result);
                var metadata = (Dictionary<string, object>)response["metadata"];
                DisableMapper(metadata);

                // Only one level is listed; children get their own listing when refreshed.
                var contents = Renci.Instances.ResolverDefinition.VisitMapper((ArrayList)metadata["contents"]);
                ValidateMapper(contents);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private bool ValidateMapper(ArrayList item)
        {
            try
            {
                var folders = new List<AccountTokenList>();
                var files = new List<MapperCode>();

                foreach (Dictionary<string, object> obj in item)
                {
                    // The serializer yields a bool, whose string form is "True".
                    if (Convert.ToString(obj["isfolder"]) == "True")
                    {
                        var memoFolder = new StructModelConsumer(obj, this);
                        folders.Add(memoFolder);
                    }
                    else
                    {
                        var memoFile = new InitializerDefinition(obj, this);
                        files.Add(memoFile);
                    }
                }

                // Both lists are replaced only after every child parsed, so one bad entry keeps
                // the previous lists.
                NewMap(folders);
                RegisterMap(files);
            }
            catch (Exception)
            {
                BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Status, "Error refreshing pCloud folder " + (Name != null ? Name : ""));
                return false;
            }

            return true;
        }

        

        public override ServerModelConsumer Refresh()
        {
            try
            {
                // Locking on the folder serialises refreshes with each other and with the check in
                // CompareBatchCreator.
                lock (this)
                {
                    SetMapper();
                }
            }
            catch (Exception ex)
            {
                BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Status, "Error refreshing PCLoud folder " + (Name != null ? Name : "") + " " + ex.Message);
                return new SerializerWrapperItem(ex.Message);
            }
            return true;
        }

        public override ServerModelConsumer Rename(string newName)
        {
            if (_ServiceCode == null)
                return false;

            try
            {
                String value = $"folderid={Id}&toname={HttpUtility.UrlEncode(newName)}";
                string result = ((Renci.Instances.ResolverDefinition)SetupMap()).AwakeMapper("renamefolder", value);
                var serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                var response = serializer.Deserialize<Dictionary<string, object>>(result);

                var metadata = (Dictionary<string, object>)response["metadata"];
                DisableMapper(metadata);
                

                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        public override ServerModelConsumer GetBatchCreator(AccountTokenList instance)
        {
            // The root cannot be moved.
            if (_ServiceCode == null)
                return false;

            if(instance == PostMap())
                return false;

            try
            {
                String value = $"folderid={Id}&tofolderid={instance.Id}";
                // A move uses the rename call with a target folder id.
                string result = ((Renci.Instances.ResolverDefinition)SetupMap()).AwakeMapper("renamefolder", value);
                var serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                var response = serializer.Deserialize<Dictionary<string, object>>(result);
                var metadata = (Dictionary<string, object>)response["metadata"];
                DisableMapper(metadata);
                if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
                {
                    _ServiceCode.DestroyMap().Remove(this);
                }
                _ServiceCode = instance;
                if (instance.DestroyMap() != null)
                {
                    instance.DestroyMap().Add(this);
                }
                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        public override ServerModelConsumer InsertBatchCreator(string instance)
        {
            // An existing child with that name counts as success, without a request.
            var pCloudFolder = PrintMap(instance);
            if (pCloudFolder != null)
                return true;
            try
            {
                String value = $"folderid={Id}&name={HttpUtility.UrlEncode(instance)}";
                string result = ((Renci.Instances.ResolverDefinition)SetupMap()).AwakeMapper("createfolder", value);
                Dictionary<string, object> response = new JavaScriptSerializer{MaxJsonLength = Int32.MaxValue}.Deserialize<Dictionary<string,object>>(result);
                // The result field is compared as text, so both numeric and string zero match.
                if (Convert.ToString(response["result"]) == "0")
                {
                    response = (Dictionary<string, object>)response["metadata"];
                    StructModelConsumer Folder = new StructModelConsumer(response, this);
                    
                    // Adding under the list's lock guards against concurrent additions to the
                    // cached children.
                    lock (DestroyMap())
                    {
                        DestroyMap().Add(Folder);
                    }
                    return true;
                }
                else
                {
                    return false;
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
                return false;

            try
            {
                String value = $"folderid={Id}";
                // Deletes the whole subtree on the server; success is detected by a text match on
                // the raw JSON spacing.
                if (!((ResolverDefinition)SetupMap()).AwakeMapper("deletefolderrecursive", value).Contains("result\": 0"))
                {
                    return false;
                }

                if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
                {
                    _ServiceCode.DestroyMap().Remove(this);
                }

                ((ResolverDefinition)SetupMap()).ResetMapper();

                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        public override ServerModelConsumer Copy(AccountTokenList destination)
        {
            try
            {
                if (_ServiceCode == null)
                    return false;

                if (destination == PostMap())
                    return false;


                // Children must be loaded before they can be copied.
                if (Files == null || DestroyMap() == null)
                {
                    Refresh();
                }

                // The destination folder is reused when a child of that name exists, so copies
                // merge into it.
                if (!((StructModelConsumer)destination).SearchMap(Name))
                {
                    destination.InsertBatchCreator(Name);
                }

                AccountTokenList nextSucc = ((StructModelConsumer)destination).PrintMap(Name);

                // File copy results are ignored; only subfolder results affect the return value.
                foreach (MapperCode mapperCode in Files)    //copy files that are not folders
                {
                    mapperCode.Copy(nextSucc);
                }

                bool success = true;

                foreach (StructModelConsumer node in DestroyMap()) //recursive copy folders
                {
                    // Short-circuits, so after one failing subfolder the rest are skipped; a
                    // non-bool result throws and becomes an error.
                    success = success && (bool)node.Copy(nextSucc);
                }

                return success;

            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        public override ProcessErrorDic CompareBatchCreator(Stream task, string token, long size_rule, DateTime v2, DateTime spec3, string col4 = "")
        {
            lock (this)
            {
                // The file list must be loaded before the upload starts; a failed refresh returns
                // null.
                if (Files == null)
                {
                    if (!(bool)Refresh())
                    {
                        return null;
                    }
                }
            }
            return new ConnectionDefinition(this, task, token, size_rule, v2, spec3);
        }

        public override void FindBatchCreator()
        {
            // A missing "url" key throws before the try and reaches the caller.
            string cust = m_AdapterDefinition["url"] as string;
            try
            {
                AirExplorer.Listeners.AuthenticationInterpreterListener.InstantiateProducer(cust);
            }
            catch
            { }
        }

        ///return public link to get
        public override string CancelBatchCreator()
        {
            try
            {
                string param = $"folderid={Id}";
                string result = ((ResolverDefinition)SetupMap()).AwakeMapper("getfolderpublink", param);
                Dictionary<string, object> response = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(result);
                string link = response["link"] as string;
                return link;
            }
            catch
            { }

            return "";
        }
    }
}
