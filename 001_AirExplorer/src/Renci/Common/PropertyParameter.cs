#region Imports

using AirExplorer.Annotations;
using AirExplorer.Composer;
using AirExplorer.Consumers;
using AirExplorer.Dictionaries;
using AirExplorer.Expressions;
using AirExplorer.Items;
using AirExplorer.Lists;
using AirExplorer.Resolver;
using Renci.Consumers;
using Renci.Instances;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

#endregion

namespace Renci.Common
{
    /// <summary>
    /// One envelope shown as a file inside a folder. It keeps the raw envelope dictionary and
    /// builds the combined, archive and document URIs from the account's base URI and account id.
    /// </summary>
    internal class PropertyParameter : MapperCode
    {
        private Dictionary<string, object> queueParameter;

        internal string m_ContextParameter;
        internal string _RulesParameter;
        internal string _MappingParameter;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyParameter"/> class.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <param name="pred">The pred.</param>
        /// <param name="consumer">The consumer.</param>
        /// <param name="v2">The v2.</param>
        public PropertyParameter(Dictionary<string, object> param, AccountTokenList pred, string consumer, string v2)
        {
            // The parent folder and its id are set before CreateComposer runs, because the name
            // suffix comes from SetupMap, which EnableMap supplies from the parent.
            _ServiceCode = pred;
            CalculateMap(pred.Id);
            EnableMap(pred.SetupMap());

            // The base URI and account id must be stored before CreateComposer, since the document
            // URIs built there read them back through VerifyComposer and SetComposer.
            ValidateComposer(v2);
            DestroyComposer(consumer);

            CreateComposer(param);
        }

        /// <summary>
        /// Rates the batch creator.
        /// </summary>
        /// <param name="init">The initialize.</param>
        public override void RateBatchCreator(PrototypeCode init)
        {
            base.RateBatchCreator(init);

            // Copies the base URI, account id and the three prebuilt URIs from the other item.
            // This assumes init is a PropertyParameter, and any other type throws a
            // NullReferenceException here.
            DestroyComposer((init as PropertyParameter).VerifyComposer());
            ValidateComposer((init as PropertyParameter).SetComposer());
            m_ContextParameter = (init as PropertyParameter).m_ContextParameter;
            _RulesParameter = (init as PropertyParameter)._RulesParameter;
            _MappingParameter = (init as PropertyParameter)._MappingParameter;
        }

        #region Helpers

        private string containerParameter;

        private string composerParameter;
        internal string VerifyComposer()
        {
            return composerParameter;
        }
        private void DestroyComposer(string reference)
        {
            composerParameter = reference;
        }
        private string visitorParameter;
        internal string SetComposer()
        {
            return visitorParameter;
        }
        private void ValidateComposer(string first)
        {
            visitorParameter = first;
        }

        /// <summary>
        /// Creates the composer.
        /// </summary>
        /// <param name="v">The v.</param>
        private void CreateComposer(Dictionary<string, object> v)
        {
            queueParameter = v;

            // Colons are replaced with spaces because the subject becomes the displayed name. The
            // bare subject is kept so FindComposer can insert a counter before the suffix.
            containerParameter = ((string)v["emailSubject"]).Replace(":", " ");
            Name = $"{ containerParameter}{(SetupMap() as StateTokenList).FillComposer()}";
            Id = (string)v["envelopeId"];

            DateTime lastMod = DateTime.MinValue;
            DateTime completed = DateTime.MinValue;
            DateTime statusChanged = DateTime.MinValue;
            DateTime send = DateTime.MinValue;
            DateTime created = DateTime.MinValue;

            if (v.ContainsKey("lastModifiedDateTime"))
            {
                // A missing key or an unparsable value leaves the date at DateTime.MinValue, so
                // that field drops out of the Max below unless every field is missing.
                DateTime.TryParse((string)v["lastModifiedDateTime"], null, System.Globalization.DateTimeStyles.RoundtripKind, out lastMod);

            }

            if (v.ContainsKey("completedDateTime"))
            {
                DateTime.TryParse((string)v["completedDateTime"], null, System.Globalization.DateTimeStyles.RoundtripKind, out completed);

            }

            if (v.ContainsKey("statusChangedDateTime"))
            {
                DateTime.TryParse((string)v["statusChangedDateTime"], null, System.Globalization.DateTimeStyles.RoundtripKind, out statusChanged);

            }
            if (v.ContainsKey("sentDateTime"))
            {
                DateTime.TryParse((string)v["sentDateTime"], null, System.Globalization.DateTimeStyles.RoundtripKind, out send);

            }

            if (v.ContainsKey("createdDateTime"))
            {
                DateTime.TryParse((string)v["createdDateTime"], null, System.Globalization.DateTimeStyles.RoundtripKind, out created);
            }

            List<DateTime> dt = new List<DateTime>() { lastMod, completed, statusChanged, send, created };

            // The modified time is the latest of all five timestamps, and the created time comes
            // only from createdDateTime. If all five are absent, both stay at DateTime.MinValue.
            CheckMock(dt.Max());
            RemoveMock(created);

            m_ContextParameter = $"{VerifyComposer()}/restapi/v2.1/accounts/{SetComposer()}{(string)v["documentsCombinedUri"]}";
            // Only the text "/combined" is swapped, so the archive and documents URIs depend on
            // documentsCombinedUri containing it. Otherwise all three URIs are the same.
            _RulesParameter = m_ContextParameter.Replace("/combined", "/archive");
            _MappingParameter = m_ContextParameter.Replace("/combined", "/");
        }
        #endregion

        #region Implemented Members
        public override string OrderBatchCreator()
        {
            // If the parent object is missing but its id is known, a bare parent is rebuilt so the
            // path can be resolved through it.
            if (_ServiceCode == null && AwakeMap() != null)
            {
                _ServiceCode = new ExporterModelConsumer(AwakeMap(), (StateTokenList)SetupMap(), VerifyComposer(), SetComposer());
            }

            if (_ServiceCode != null)
            {
                return _ServiceCode.OrderBatchCreator() + "/" + Name;
            }
            else if (AwakeMap() == null || AwakeMap().Length == 0)
            {
                //this happens when a document is retrieved from drive using "drive/find"
                AccountTokenList folder = (SetupMap() as StateTokenList).TestComposer(Id);
                if (folder != null)
                {
                    CalculateMap(folder.Id);
                    _ServiceCode = folder;

                    return folder.Name + "/" + Name;
                }
            }

            return Name;
        }

        public override Dictionary<string, object> InsertBatchDescriptor()
        {
            return queueParameter;
        }

        #endregion

        #region Overrides
        public override ServerModelConsumer Copy(AccountTokenList destination)
        {
            return new SerializerWrapperItem("Operation not allowed for DocuSign");
        }

        public override StatusPredicate WriteBatchCreator(ref string info)
        {
            return new MessageBaseExpression(this);
        }

        public override ServerModelConsumer Delete()
        {
            try
            {
                // The move to the recycle bin must name the current folder as fromFolderId.
                // AwakeMap holds that folder's id.
                string postData = "{\"envelopeIds\": [\"" + Id + "\"], \"fromFolderId\": \"" + AwakeMap() + "\"}";
                string resp = (SetupMap() as StateTokenList).AddComposer($"/restapi/v2.1/accounts/{{accountId}}/folders/recyclebin", "PUT", postData, composer: VerifyComposer(), setup: SetComposer());

                JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                // The reply is parsed only so that a malformed reply throws and the method returns
                // false before the item is taken out of its parent's list.
                Dictionary<string, object> contents = serializer.Deserialize<Dictionary<string, object>>(resp);

                if (_ServiceCode != null && _ServiceCode.Files != null)
                {
                    _ServiceCode.Files.Remove(this);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override string VisitBatchCreator()
        {
            return "";
        }

        public override string CancelBatchCreator()
        {
            return "";
        }

        public override byte[] SelectBatchCreator()
        {
            return null;
        }

        #endregion

        public override ServerModelConsumer GetBatchCreator(AccountTokenList def)
        {
            try
            {
                //https://www.docusign.com/p/RESTAPIGuide/Content/REST%20API%20References/Move%20Envelope.htm
                string postData = "{\"envelopeIds\": [\"" + Id + "\"], \"fromFolderId\": \"" + AwakeMap() + "\"}";
                // This moves the envelope into the folder given by def.Id, using the same body as
                // Delete, with the current folder as the source.
                string resp = (SetupMap() as StateTokenList).AddComposer($"/restapi/v2.1/accounts/{{accountId}}/folders/" + def.Id, "PUT", postData, composer:VerifyComposer(), setup: SetComposer());

                JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                Dictionary<string, object> contents = serializer.Deserialize<Dictionary<string, object>>(resp);

                // The local lists are updated only after the PUT succeeds. The item leaves its old
                // parent's Files and joins the new one's, so the tree matches the server without a
                // refresh.
                if (_ServiceCode != null && _ServiceCode.Files != null)
                {
                    _ServiceCode.Files.Remove(this);
                }

                _ServiceCode = def;
                CalculateMap(def.Id);
                if (def.Files != null)
                {
                    def.Files.Add(this);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public override void FindBatchCreator() { }

        public override ServerModelConsumer Rename(string newName)
        {
            //https://www.docusign.com/p/RESTAPIGuide/Content/REST%20API%20References/Update%20Envelope.htm
            return new SerializerWrapperItem("Operation not allowed for DocuSign");
        }

        public override bool ValidateBatchCreator(DateTime var1, DateTime token)
        {
            //https://www.docusign.com/p/RESTAPIGuide/Content/REST%20API%20References/Update%20Envelope.htm
            return new SerializerWrapperItem("Operation not allowed for DocuSign");
        }

        public override ServerModelConsumer CustomizeBatchDescriptor()
        {
            List<ClassClassComp> pO = new List<ClassClassComp>();

            try
            {
                //https://www.docusign.com/p/RESTAPIGuide/Content/REST%20API%20References/Get%20Envelope%20Document%20List.htm
                string resp = (SetupMap() as StateTokenList).FlushComposer($"/restapi/v2.1/accounts/{{accountId}}/envelopes/{Id}/documents?include_metadata=true");

                JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                Dictionary<string, object> contents = serializer.Deserialize<Dictionary<string, object>>(resp);

                if (contents.ContainsKey("envelopeDocuments"))
                {

                    // A document entry that fails to build is skipped, so one bad entry does not
                    // hide the rest of the list.
                    foreach (Dictionary<string, object> d in StateTokenList.ConnectComposer((ArrayList)contents["envelopeDocuments"]))
                    {
                        try
                        {
                            ConfigParameter env = new ConfigParameter(d, this);
                            pO.Add(env);
                        }
                        catch
                        {

                        }
                    }

                }

                ParserPredicate ret = new ParserPredicate();
                ret.StartMock(pO);

                return ret;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        internal void FindComposer(int ID_asset)
        {
            // Gives a duplicate a number, such as "Contract-2" plus the suffix. It always starts
            // from the bare subject, so calling it again does not stack numbers.
            Name = $"{containerParameter}-{ID_asset.ToString()}{(SetupMap() as StateTokenList).FillComposer()}";
        }

        public override List<VisitorUtilsInstance> PopBatchDescriptor()
        {
            List<VisitorUtilsInstance> lic = new List<VisitorUtilsInstance>();

            InfoListenerResolver infoListenerResolver = new InfoListenerResolver("Envelope documents", this, true);
            lic.Add(infoListenerResolver);
            return lic;
        }

        public override StatusPredicate ChangeBatchDescriptor(ClassClassComp param)
        {
            return new MessageBaseExpression(this, param.Id);
        }
    }
}
