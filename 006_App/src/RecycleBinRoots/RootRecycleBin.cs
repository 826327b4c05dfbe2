/*
 * Top-level view of the pCloud trash, shown under a localized name that also serves as its full
 * path. Refresh calls listdeleted and rebuilds the file list as RecycleBinEntry objects. Empty
 * calls deletefilepermanently and then refreshes. Folder operations such as creating, uploading,
 * moving, renaming, deleting or sharing all throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using CloudClient.Model;
using AirExplorer.CloudEngine;
using CloudPCloud;
using CloudClient.Export;
using System.IO;
using System.Web.Script.Serialization;
using System.Collections;
using RecycleBinEntries;

namespace RecycleBinRoots
{
    class RootRecycleBin: RecycleBin
    {
        public RootRecycleBin(CloudProviderPCloud provider)
        {
            base.Name = Utils.GetGlobalizationString("RecycleBin");
            // Starts with an empty subfolder list, and Refresh keeps it empty.
            base.SubDirectories = new List<ICloudFolder>();
            base.CloudProvider = provider;
        }

        public override CloudResult Empty()
        {
            try
            {
                (CloudProvider as CloudProviderPCloud).GetMethodResult("deletefilepermanently", "fileid=0");
                // Reloads so the cached list matches the server; the success flag that Refresh
                // returns is not checked here.
                Refresh();
                return true;
            }
            catch (Exception e)
            {
                return new CloudResultError(e.Message);
            }
        }

        public override bool Refresh()
        {
            String Result = "";
            try
            {
                Result = (CloudProvider as CloudProviderPCloud).GetMethodResult("listdeleted", "");
                Dictionary<string, object> json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue}.Deserialize<Dictionary<string, object>>(Result);
                // Entries sit under metadata.contents. A missing key or an unexpected shape
                // throws, so Refresh returns false and the previous lists stay as they were.
                ArrayList results = CloudPCloud.CloudProviderPCloud.ConvertList(((Dictionary<string, object>)json["metadata"])["contents"]);

                List<ICloudFolder> dirList = new List<ICloudFolder>();
                List<ICloudFile> fileList = new List<ICloudFile>();
                // Folders and files alike become RecycleBinEntry items in the file list, told
                // apart by IsFolder, so dirList stays empty.
                foreach (object item in results)
                {
                    RecycleBinEntry newRecycleFile = new RecycleBinEntry((Dictionary<string, object>)item, base.CloudProvider, this);
                    fileList.Add(newRecycleFile);
                }

                base.SetSubDirectories(dirList);
                base.SetFiles(fileList);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override CloudResult CreateSubfolder(string name)
        {
            // Like the overrides below, this rejects an operation the trash does not offer, so
            // callers must expect NotSupportedException.
            throw new NotSupportedException();
        }

        public override CloudClient.Model.IUploader CreateUploader(Stream source, string remoteFilename, long fileSize, DateTime CreateTime, DateTime UpdateTime, string safetyhash = "")
        {
            throw new NotSupportedException();
        }

        public override CloudResult Delete()
        {
            throw new NotSupportedException();
        }

        public override string GetShareLink()
        {
            throw new NotSupportedException();
        }

        public override CloudResult Move(CloudClient.Model.ICloudFolder target)
        {
            throw new NotSupportedException();
        }

        public override void OpenInWebBrowser()
        {
            throw new NotSupportedException();
        }

        public override CloudResult Rename(string newName)
        {
            throw new NotSupportedException();
        }

        public override string FullPath
        {
            get { return Name; }
        }
    }
}
