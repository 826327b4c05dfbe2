using CloudClient.Export;
using CloudClient.Model;
using CloudClientGoogleDrive;
using GoogleDriveFiles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

namespace RecycleBinItems
{
    /// <summary>
    /// Entry in the trash listing that can be restored or permanently deleted.
    /// The part's own copy (RecycleBinItems/RecycleBinFile.cs) builds its requests from hidden
    /// strings; this is the plain copy, moved here from the program's filler (001
    /// AirExplorer/Serialization/ContainerDispatcherSerializer.cs) onto the shared model's and the
    /// part's names.
    /// </summary>
    class RecycleBinFile : GoogleDriveFile, RecycleBinItem
    {
        bool isFolder;

        public bool IsFolder
        {
            get { return this.isFolder; }
        }

        protected void SetIsFolder(bool isFolder)
        {
            this.isFolder = isFolder;
        }

        public RecycleBinFile(Dictionary<string, object> json, ICloudProvider provider, RecycleBin template) : base(json, template)
        {
        }

        protected override void _LoadFromDictionary(Dictionary<string, object> json)
        {
            base._LoadFromDictionary(json);
            // The folder flag comes from the item's mime type.
            SetIsFolder((string)json["mimeType"] == "application/vnd.google-apps.folder");
        }

        public override string FullPath
        {
            // Shown as the trash folder name, a slash, then the item name.
            get { return this._Parent.Name + "/" + this.Name; }
        }

        /// <summary>
        /// Untrashes the item, logs its restored path and removes it from the trash list. On error
        /// it returns the error message instead.
        /// </summary>
        public CloudResult Restore()
        {
            try
            {
                string trashedfilemessage = (CloudProvider as CloudProviderGoogleDrive).SendRequestWithRetry("files/" + this.Id + "/untrash?supportsAllDrives=true", "POST", "", false, "2");
                JavaScriptSerializer jsonSerializer = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
                Dictionary<string, object> restoredfilejson = jsonSerializer.Deserialize<Dictionary<string, Object>>(trashedfilemessage);
                string restoredfilepath = new GoogleDriveFile(restoredfilejson, CloudProvider as CloudProviderGoogleDrive).FullPath;
                Log.Instance.DoLog(Log.LogImportance.Normal, "File " + Name + " restored at " + restoredfilepath);
                this.Parent.Files.Remove(this);
                CloudResultOk result = new CloudResultOk();
                result.ResultInfo = restoredfilepath;
                return result;
            }
            catch(Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        /// <summary>
        /// Permanently deletes the item; nothing is done when it has no owning folder.
        /// </summary>
        public override CloudResult Delete()
        {
            if (_Parent != null)
            {
                try {
                    (CloudProvider as CloudProviderGoogleDrive).SendRequestWithRetry("files/" + this.Id + "?supportsAllDrives=true", "DELETE", "", false, "2");
                    if (this._Parent != null && this._Parent.Files != null)
                        this._Parent.Files.Remove(this);
                    return true;
                }
                catch { return false; }
            }
            return false;
        }
    }
}
