using AirExplorer.Classes;
using AirExplorer.Composer;
using AirExplorer.Dictionaries;
using AirExplorer.Expressions;
using AirExplorer.Listeners;
using AirExplorer.Serialization;
using Renci.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace Renci.Consumers
{
    /// <summary>
    /// Virtual Trash folder listing every trashed item across the account, including items in
    /// shared drives.
    /// </summary>
    class IndexerModelConsumer : AirExplorer.Items.ParamWrapperItem
    {
        public IndexerModelConsumer(FieldRule last)
        {
            Name = AuthenticationInterpreterListener.CheckSetter("TRASH");
            DisableMap(new List<AirExplorer.Lists.AccountTokenList>());
            EnableMap(last);
        }

        /// <summary>
        /// Returns the first parent's id, or null when the item has no parents.
        /// </summary>
        private string CancelProperty(Dictionary<string, object> def)
        {
            string pId = null;
            if (def.ContainsKey("parents"))
            {
                ArrayList parents = ((ArrayList)def["parents"]);
                parents = FieldRule.StartProperty(parents);
                if (parents.Count > 0)
                {
                    pId = ((Dictionary<string, object>)parents[0])["id"] as string;
                }
            }
            return pId;
        }

        public override ServerModelConsumer Refresh()
        {
            List<AirExplorer.Lists.MapperCode> files = new List<AirExplorer.Lists.MapperCode>();
            string rawResponse = "";
            try
            {
                rawResponse = (SetupMap() as FieldRule).ConnectProperty("files?q=trashed=true&maxResults=1000&supportsAllDrives=true&includeItemsFromAllDrives=true", false, "2");
                System.Web.Script.Serialization.JavaScriptSerializer jsonSerFilesSerializer = new System.Web.Script.Serialization.JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
                Dictionary<string, object> json = jsonSerFilesSerializer.Deserialize<Dictionary<string, Object>>(rawResponse);
                if (json.ContainsKey("items"))
                {
                    // Pages are followed through nextLink. A failure partway keeps the pages
                    // already fetched rather than discarding them.
                    ArrayList FilesList = FieldRule.StartProperty(((ArrayList)json["items"]));
                    try
                    {
                        while (json.ContainsKey("nextLink"))
                        {
                            string nextpage = json["nextLink"] as string;
                            rawResponse = (SetupMap() as FieldRule).ConnectProperty(nextpage, true, "2");

                            json = jsonSerFilesSerializer.Deserialize<Dictionary<string, Object>>(rawResponse);
                            ArrayList newFilesList = FieldRule.StartProperty(((ArrayList)json["items"]));
                            FilesList.AddRange(newFilesList);
                        }
                    }
                    catch { }
                    foreach (object item1 in FilesList)
                    {
                        Dictionary<string, object> item = (Dictionary<string, object>)item1;

                        string parentId = CancelProperty(item);
                        bool exists = false;

                        // Items whose parent is also trashed are hidden, so only the top trashed
                        // item of a trashed folder shows up.
                        if (!string.IsNullOrEmpty(parentId))
                        {
                            foreach (object cntId1 in FilesList)
                            {
                                var cntId = (Dictionary<string, object>)cntId1;
                                if (((string)cntId["id"]) == parentId)
                                {
                                    exists = true;
                                    break;
                                }
                            }
                        }
                        if (!exists)
                        {
                            files.Add(new ContainerDispatcherSerializer((Dictionary<string, object>)item1, SetupMap(), this));
                        }
                    }

                    RegisterMap(files);
                }
                else
                    Files = new List<AirExplorer.Lists.MapperCode>();
            }
            catch
            {
            }
            // Errors while listing are swallowed, and the call still reports success.
            return true;
        }
        public override string OrderBatchCreator()
        {
            return Name;
        }

        /// <summary>
        /// Empties the trash on the server, then reloads the listing; it returns false on any
        /// failure.
        /// </summary>
        public override ServerModelConsumer Empty()
        {
            try
            {
                (SetupMap() as FieldRule).InvokeProperty("files/trash", "DELETE", "", false, "2");
                this.Refresh();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
