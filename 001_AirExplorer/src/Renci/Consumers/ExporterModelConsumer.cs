#region Imports

using AirExplorer.Annotations;
using AirExplorer.Composer;
using AirExplorer.Consumers;
using AirExplorer.Dictionaries;
using AirExplorer.Items;
using AirExplorer.Lists;
using Renci.Common;
using Renci.Writers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;

#endregion

namespace Renci.Consumers
{
    /// <summary>
    /// A mail folder, such as inbox, sent or one of their subfolders. Refresh loads its subfolders
    /// and then all pages of its envelopes.
    /// </summary>
    internal class ExporterModelConsumer : AccountTokenList
    {
        private string _ConfigurationParameter;
        private string eventParameter;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExporterModelConsumer"/> class.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="cont">The cont.</param>
        /// <param name="template">The template.</param>
        /// <param name="counter2">The counter2.</param>
        /// <param name="setup3">The setup3.</param>
        /// <param name="reg4">The reg4.</param>
        public ExporterModelConsumer(string instance, string cont, StateTokenList template, string counter2, string setup3, AccountTokenList reg4)
        {
            Name = cont;
            _ServiceCode = reg4;
            EnableMap(template);
            Id = instance;

            SetupComposer(setup3);
            ManageComposer(counter2);
        }
        internal string StartComposer()
        {
            return _ConfigurationParameter;
        }
        private void ManageComposer(string i)
        {
            _ConfigurationParameter = i;
        }

        /// <summary>
        /// Rates the batch creator.
        /// </summary>
        /// <param name="info">The information.</param>
        public override void RateBatchCreator(PrototypeCode info)
        {
            base.RateBatchCreator(info);
            // This assumes info is an ExporterModelConsumer. Both the base URI and the account id
            // are copied.
            ManageComposer((info as ExporterModelConsumer).StartComposer());
            SetupComposer((info as ExporterModelConsumer).ResetComposer());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExporterModelConsumer"/> class.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="vis">The vis.</param>
        /// <param name="dir">The dir.</param>
        /// <param name="first2">The first2.</param>
        public ExporterModelConsumer(string item, StateTokenList vis, string dir, string first2)
        {
            _ServiceCode = null;
            EnableMap(vis);
            Id = item;

            SetupComposer(first2);
            ManageComposer(dir);
        }
        internal string ResetComposer()
        {
            return eventParameter;
        }
        private void SetupComposer(string info)
        {
            eventParameter = info;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ExporterModelConsumer"/> class.
        /// </summary>
        /// <param name="var1">The var1.</param>
        /// <param name="counter">The counter.</param>
        public ExporterModelConsumer(Dictionary<string, object> var1, AccountTokenList counter)
        {
            // A subfolder taken from a folders reply. It gets the base URI and account id from its
            // parent, which must be an ExporterModelConsumer.
            _ServiceCode = counter;
            CalculateMap(counter.Id);
            EnableMap((counter as ExporterModelConsumer).SetupMap());

            SetupComposer((counter as ExporterModelConsumer).ResetComposer());
            ManageComposer((counter as ExporterModelConsumer).StartComposer());

            VisitComposer(var1);
        }

        #region Implemented Members
        public override string OrderBatchCreator()
        {
            if (_ServiceCode == null && AwakeMap() != null)
            {
                _ServiceCode = new ExporterModelConsumer(AwakeMap(), (StateTokenList)SetupMap(), StartComposer(), ResetComposer());
            }

            if (_ServiceCode != null)
            {
                return _ServiceCode.OrderBatchCreator() + "/" + Name;
            }
            else
                if (AwakeMap() == null || AwakeMap().Length == 0)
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

        public override ServerModelConsumer InsertBatchCreator(string v)
        {
            return new SerializerWrapperItem("Operation not allowed for DocuSign");
        }

        public override ProcessErrorDic CompareBatchCreator(Stream def, string cont, long flags_dir, DateTime caller2, DateTime ident3, string first4 = "")
        {
            // This throws rather than returning an error item, because the method returns a
            // ProcessErrorDic.
            throw new Exception("Operation not allowed for DocuSign");
        }
        #endregion

        #region Overrides
        public override ServerModelConsumer Delete()
        {
            //https://www.docusign.com/p/RESTAPIGuide/Content/REST%20API%20References/Delete%20Folders.htm

            //https://www.docusign.com/p/RESTAPIGuide/Content/REST%20API%20References/Move%20an%20Envelope%20to%20the%20Recycle%20Bin.htm
            return new SerializerWrapperItem("Operation not allowed for DocuSign");
        }

        public override string CancelBatchCreator()
        {
            return "";
        }

        public override ServerModelConsumer GetBatchCreator(AccountTokenList info)
        {
            return new SerializerWrapperItem("Operation not allowed for DocuSign");
        }
        #endregion

        public override void FindBatchCreator() { }

        private void VisitComposer(Dictionary<string, object> config)
        {
            Name = (string) config["name"];
            Id = (string)config["folderId"];
        }

        #region Folders
        public override ServerModelConsumer Refresh()
        {
            //https://www.docusign.com/p/RESTAPIGuide/Content/REST%20API%20References/List%20Folders.htm

            AwakeComposer();
            // Subfolders are loaded before envelopes. Both results are ignored and true is always
            // returned, although an exception in the folder request still escapes.
            CalculateComposer();

            return true;
        }

        private bool AwakeComposer()
        {
            string folder_id = string.Concat("/", Id);

            string resp = (SetupMap() as StateTokenList).FlushComposer($"/restapi/v2.1/accounts/{{accountId}}/folders{folder_id}");

            JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
            Dictionary<string, object> contents = serializer.Deserialize<Dictionary<string, object>>(resp);

            // The reply wraps the requested folder as the first element of "folders", and its
            // children sit under its own "folders" key. An empty array would throw here.
            contents = StateTokenList.ConnectComposer((ArrayList)contents["folders"])[0] as Dictionary<string, object>;

            if (contents.ContainsKey("folders"))
            {
                List<AccountTokenList> folders = new List<AccountTokenList>();
                foreach (Dictionary<string, object> d in StateTokenList.ConnectComposer((ArrayList)contents["folders"]))
                {
                    ExporterModelConsumer f = new ExporterModelConsumer(d, this);
                    folders.Add(f);
                }
                NewMap(folders);
            }
            else
            {
                List<AccountTokenList> folders = new List<AccountTokenList>();
                // A folder with no children gets an empty list, which marks it as loaded rather
                // than leaving it unloaded.
                NewMap(folders);
            }

            return true;
        }
        #endregion

        #region Files
        /// <summary>
        /// https://www.docusign.com/p/RESTAPIGuide/Content/REST%20API%20References/List%20Envelopes.htm
        /// </summary>
        /// <returns></returns>
        private bool CalculateComposer()
        {
            string folder_id = string.Concat("?folder_ids=", Id);

            string resp = (SetupMap() as StateTokenList).FlushComposer($"/restapi/v2.1/accounts/{{accountId}}/envelopes{folder_id}");

            JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
            Dictionary<string, object> contents = serializer.Deserialize<Dictionary<string, object>>(resp);

            if (contents.ContainsKey("envelopes"))
            {
                ArrayList docs = StateTokenList.ConnectComposer((ArrayList)contents["envelopes"]);
                try
                {
                    List<MapperCode> fileItems = new List<MapperCode>();
                    // Pages are followed while nextUri is present and not empty. nextUri is
                    // relative, so it is passed as the path.
                    while (contents.ContainsKey("nextUri"))
                    {
                        if ((string)contents["nextUri"] != "")
                        {
                            string nexturi = contents["nextUri"] as string;

                            resp = (SetupMap() as StateTokenList).FlushComposer("" + nexturi);
                            contents = serializer.Deserialize<Dictionary<string, object>>(resp);

                            ArrayList docs2 = StateTokenList.ConnectComposer((ArrayList)contents["envelopes"]);
                            docs.AddRange(docs2);
                        }
                        else
                        {
                            break;
                        }
                    }
                    foreach (Dictionary<string, object> item in docs)
                    {
                        PropertyParameter fileItem = new PropertyParameter(item, this, StartComposer(), ResetComposer());
                        fileItems.Add(fileItem);
                    }

                    // Duplicate names must be numbered before the list is published, or the items
                    // would collide by name.
                    StopComposer(fileItems);

                    RegisterMap(fileItems);
                }
                catch
                {
                    return false;
                }

                return true;
            }
            else
            {
                List<MapperCode> fileItems = new List<MapperCode>();

                RegisterMap(fileItems);

                return true;
            }
        }
        #endregion

        /// <summary>
        /// For some reason when retrieving envelopes from a folder, DocuSign retrieves one item multiple time
        /// hence the need to add an ID to the item name
        /// </summary>
        /// <param name="last"></param>
        private void StopComposer(List<MapperCode> last)
        {
            foreach (MapperCode doc in last)
            {
                // Items with the same name are numbered in the order given by WriteMock. Each
                // duplicate group is numbered once for each of its members, but every pass gives
                // the same numbers.
                List<MapperCode> docs = last.FindAll(f2 => f2.Name == doc.Name).OrderBy(f3 => f3.WriteMock()).ToList();
                if (docs.Count() > 1)
                {
                    int ID_asset = 1;
                    foreach (MapperCode item in docs)
                    {
                        (item as PropertyParameter)?.FindComposer(ID_asset);
                        ID_asset += 1;
                    }
                }
            }
        }
        #region Files
        public override ServerModelConsumer Rename(string newName)
        {
            //https://www.docusign.com/p/RESTAPIGuide/Content/REST%20API%20References/Rename%20a%20Folder.htm
            return new SerializerWrapperItem("Operation not allowed for DocuSign");
        }
        #endregion
    }
}
