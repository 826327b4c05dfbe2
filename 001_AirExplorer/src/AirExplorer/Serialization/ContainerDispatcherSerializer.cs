using AirExplorer.Composer;
using AirExplorer.Containers;
using AirExplorer.Dictionaries;
using AirExplorer.Expressions;
using AirExplorer.Items;
using AirExplorer.Listeners;
using AirExplorer.Serialization;
using Renci.Consumers;
using Renci.Instances;
using Renci.Writers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

namespace AirExplorer.Serialization
{
    /// <summary>
    /// Entry in the trash listing that can be restored or permanently deleted.
    /// </summary>
    class ContainerDispatcherSerializer : MappingDispatcherSerializer, RegistryObserverWriter
    {
        bool attrRule;

        public bool FlushBatchCreator()
        {
            return this.attrRule;
        }

        protected void RunProperty(bool injectreference)
        {
            this.attrRule = injectreference;
        }

        public ContainerDispatcherSerializer(Dictionary<string, object> json, AirExplorer.Roles.MappingCode cfg, ParamWrapperItem template) : base(json, template)
        {
        }

        protected override void ExcludeBatchCreator(Dictionary<string, object> json)
        {
            base.ExcludeBatchCreator(json);
            // The folder flag comes from the item's mime type.
            RunProperty((string)json["mimeType"] == "application/vnd.google-apps.folder");
        }

        public override string OrderBatchCreator()
        {
            // Shown as the trash folder name, a slash, then the item name.
            return this._ServiceCode.Name + "/" + this.Name;
        }
        
        /// <summary>
        /// Untrashes the item, logs its restored path and removes it from the trash list. On error
        /// it returns the error message instead.
        /// </summary>
        public ServerModelConsumer Restore()
        {
            try
            {
                string trashedfilemessage = (SetupMap() as FieldRule).InvokeProperty("files/" + this.Id + "/untrash?supportsAllDrives=true", "POST", "", false, "2");
                JavaScriptSerializer jsonSerializer = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
                Dictionary<string, object> restoredfilejson = jsonSerializer.Deserialize<Dictionary<string, Object>>(trashedfilemessage);
                string restoredfilepath = new MappingDispatcherSerializer(restoredfilejson, SetupMap() as FieldRule).OrderBatchCreator();
                Licensing.BridgeTokenLicense.CalcProducer().SearchProducer(Licensing.BridgeTokenLicense.LogImportance.Normal, "File " + Name + " restored at " + restoredfilepath);
                this.PostMap().Files.Remove(this);
                ParserPredicate result = new ParserPredicate();
                result.ValidateMock(restoredfilepath);
                return result;
            }
            catch(Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// Permanently deletes the item; nothing is done when it has no owning folder.
        /// </summary>
        public override ServerModelConsumer Delete()
        {
            if (_ServiceCode != null)
            {
                try {
                    (SetupMap() as FieldRule).InvokeProperty("files/" + this.Id + "?supportsAllDrives=true", "DELETE", "", false, "2");
                    if (this._ServiceCode != null && this._ServiceCode.Files != null)
                        this._ServiceCode.Files.Remove(this);
                    return true;
                }
                catch { return false; }
            }
            return false;
        }
    }
}
