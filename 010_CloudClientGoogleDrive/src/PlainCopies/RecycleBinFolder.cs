/*
 * Shows the Drive trash as a virtual folder. Refresh collects every trashed item across drives,
 * page by page. It keeps only items whose first parent is not itself in the trashed list, so a
 * trashed folder is shown without its trashed contents. Empty deletes the whole trash and then
 * refreshes. Failures are swallowed: Refresh returns true and Empty returns false.
 */
using CloudClient.Export;
using CloudClient.Model;
using CloudClientGoogleDrive;
using RecycleBinItems;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace RecycleBins
{
    /// <summary>
    /// Virtual Trash folder listing every trashed item across the account, including items in
    /// shared drives.
    /// The part's own copy (RecycleBins/RecycleBinFolder.cs) builds its requests from hidden
    /// strings; this is the plain copy, moved here from the program's filler (001
    /// Renci/Consumers/IndexerModelConsumer.cs) onto the shared model's and the part's names.
    /// </summary>
    class RecycleBinFolder : RecycleBin
    {
        /// <summary>
        /// The folder has a localized name, no subdirectories, and a provider that must be a
        /// CloudProviderGoogleDrive for the casts below to work.
        /// </summary>
        public RecycleBinFolder(CloudProviderGoogleDrive provider)
        {
            Name = Utils.GetGlobalizationString("TRASH");
            SubDirectories = new List<ICloudFolder>();
            CloudProvider = provider;
        }

        /// <summary>
        /// Returns the id of the first parent only, or null when "parents" is missing or empty.
        /// </summary>
        private string GetParentId(Dictionary<string, object> item)
        {
            string pId = null;
            if (item.ContainsKey("parents"))
            {
                ArrayList parents = ((ArrayList)item["parents"]);
                parents = CloudProviderGoogleDrive.ToArrayList(parents);
                if (parents.Count > 0)
                {
                    pId = ((Dictionary<string, object>)parents[0])["id"] as string;
                }
            }
            return pId;
        }

        public override bool Refresh()
        {
            List<ICloudFile> files = new List<ICloudFile>();
            string rawResponse = "";
            try
            {
                // The first page asks for up to 1000 trashed items from all drives.
                rawResponse = (CloudProvider as CloudProviderGoogleDrive).SendGet("files?q=trashed=true&maxResults=1000&supportsAllDrives=true&includeItemsFromAllDrives=true", false, "2");
                System.Web.Script.Serialization.JavaScriptSerializer jsonSerFilesSerializer = new System.Web.Script.Serialization.JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
                Dictionary<string, object> json = jsonSerFilesSerializer.Deserialize<Dictionary<string, Object>>(rawResponse);
                if (json.ContainsKey("items"))
                {
                    ArrayList FilesList = CloudProviderGoogleDrive.ToArrayList(((ArrayList)json["items"]));
                    // A failed page ends paging, but the items already gathered are still listed.
                    try
                    {
                        while (json.ContainsKey("nextLink"))
                        {
                            string nextpage = json["nextLink"] as string;
                            rawResponse = (CloudProvider as CloudProviderGoogleDrive).SendGet(nextpage, true, "2");

                            json = jsonSerFilesSerializer.Deserialize<Dictionary<string, Object>>(rawResponse);
                            ArrayList newFilesList = CloudProviderGoogleDrive.ToArrayList(((ArrayList)json["items"]));
                            FilesList.AddRange(newFilesList);
                        }
                    }
                    catch { }
                    foreach (object item1 in FilesList)
                    {
                        Dictionary<string, object> item = (Dictionary<string, object>)item1;

                        string parentId = GetParentId(item);
                        bool exists = false;

                        // For example, if folder A and its child B are both trashed, B is skipped
                        // because its parent A is in the list; a trashed file whose folder is not
                        // trashed is listed.
                        if (!string.IsNullOrEmpty(parentId))
                        {
                            // Each item scans the whole list, so the cost grows with the square of
                            // the trash size.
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
                            files.Add(new RecycleBinFile((Dictionary<string, object>)item1, CloudProvider, this));
                        }
                    }

                    SetFiles(files);
                }
                else
                    Files = new List<ICloudFile>();
            }
            catch
            {
            }
            // Returns true even when the request or parsing failed; in that case Files keeps its
            // previous content.
            return true;
        }
        public override string FullPath
        {
            // The trash has no parent, so its path is just its name.
            get { return Name; }
        }

        public override CloudResult Empty()
        {
            try
            {
                (CloudProvider as CloudProviderGoogleDrive).SendRequestWithRetry("files/trash", "DELETE", "", false, "2");
                // Refreshing after the delete keeps the listing in line with the now-empty trash.
                this.Refresh();
                return true;
            }
            catch
            {
                // Any failure, including one in the refresh, is reported as false.
                return false;
            }
        }
    }
}
