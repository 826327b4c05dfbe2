/*
 * Represents one item in the pCloud trash, built from a listdeleted entry, and lets that item be
 * restored or deleted for good. _LoadFromDictionary turns the raw property dictionary into a name,
 * id, parent id, dates, size and a folder flag. Restore and Delete use that flag to choose between
 * folderid and fileid when calling the provider. On success, they remove the entry from its
 * parent's cached file list.
 */
using System;
using System.Collections.Generic;
using CloudClient.Model;
using CloudPCloud;
using System.Web.Script.Serialization;
using AirExplorer.CloudEngine;
using CloudClient.Export;
using App.Files;
using App.Folders;

namespace RecycleBinEntries
{
    class RecycleBinEntry : CloudFile, RecycleBinItem
    {
        private bool isFolder;
        public bool IsFolder
        {
            get { return isFolder; }
            protected set { isFolder = value; }
        }

        public RecycleBinEntry(Dictionary<string, object> properties, ICloudProvider provider, RecycleBin recycleBin)
            : base(properties, recycleBin)
        {
        }

        protected override void _LoadFromDictionary(Dictionary<string, object> Properties)
        {
            // The flag is true only when the value's string form is exactly "True", which is how
            // Convert.ToString renders a boolean true.
            IsFolder = Convert.ToString(Properties["isfolder"]) == "True" ? true : false;
            this.Properties = Properties;
            Name = (string)Properties["name"];
            if (IsFolder)
            {
                // Folders and files keep their ids under different keys; Restore and Delete depend
                // on this choice matching IsFolder.
                Id = Convert.ToString(Properties["folderid"]);
            }
            else
                Id = Convert.ToString(Properties["fileid"]);

            if (Properties.ContainsKey("parentfolderid") && Properties["parentfolderid"] != null)
                Parent_Id = Convert.ToString(Properties["parentfolderid"]);
            else
                Parent_Id = null;

            if (Properties.ContainsKey("created") && Properties.ContainsKey("modified"))
            {
                DateTime dt;
                // If a date does not parse, TryParse leaves dt as DateTime.MinValue, and that
                // value is stored.
                DateTime.TryParse((string)Properties["created"], null, System.Globalization.DateTimeStyles.RoundtripKind, out dt);
                CreatedTime = dt;
                DateTime.TryParse((string)Properties["modified"], null, System.Globalization.DateTimeStyles.RoundtripKind, out dt);
                UpdatedTime = dt;
            }

            if (Properties.ContainsKey("size"))
            {
                    // long.Parse throws on a non-numeric size, which fails the whole load.
                    Size = long.Parse(Properties["size"].ToString());
            }

        }

        public CloudResult Restore()
        {
            try
            {
                string parameters = (IsFolder ? "folderid=" : "fileid=") + this.Id;
                string result = (CloudProvider as CloudProviderPCloud).GetMethodResult("undeletefile", parameters);
                Dictionary<string, object> json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(result);

                // Pointing parentfolderid at the old parent lets the rebuilt item report the path
                // it returns to. A missing oldparentfolderid key throws and ends in a
                // CloudResultError.
                object parentid = Properties["oldparentfolderid"];
                Properties["parentfolderid"] = parentid;
                ICloudItem restoredItem = null;
                if (Convert.ToString(Properties["isfolder"]) == "True")
                {
                    restoredItem = new CloudFolder((Dictionary<string, object>)Properties, CloudProvider as CloudProviderPCloud);
                }
                else
                {
                    restoredItem = new CloudFile((Dictionary<string, object>)Properties, CloudProvider as CloudProviderPCloud);
                }

                // The rebuilt item is used only to compute this path, which goes into the log and
                // into the result's ResultInfo.
                string path = restoredItem.FullPath;
                CloudClient.Export.Log.Instance.DoLog(Log.LogImportance.MID, "Restoring " + this.Name + " to " + path);
                Parent.Files.Remove(this);
                return new CloudResultOk() { ResultInfo = path };
            }
            catch (Exception e)
            {
                return new CloudResultError(e.Message);
            }
        }

        public override CloudResult Delete()
        {
            try
            {
                string parameters = (IsFolder ? "folderid=" : "fileid=")+ this.Id;
                string result = (CloudProvider as CloudProviderPCloud).GetMethodResult("deletefilepermanently", parameters);

                // This only trims the cached list; if the parent or its list is null, the
                // server-side deletion still counts as success.
                if (_Parent != null && _Parent.Files != null)
                {
                    _Parent.Files.Remove(this);
                }
                    
                return true;
            }
            catch (Exception e)
            {
                return new CloudResultError(e.Message);
            }
        }

    }
}
