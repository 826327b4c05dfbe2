/*
 * Represents one trashed item in the recycle bin, built from a file record with the bin as its
 * parent. _LoadFromDictionary adds an IsFolder flag by comparing one string field with a fixed
 * value. Restore and Delete each send one request for this item's Id through the provider's
 * SendRequestWithRetry. When the request succeeds, the item is dropped from the parent's file
 * list. Failures come back as result values instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CloudClient.Export;
using KS;
using CloudClient.Model;
using CloudClientGoogleDrive;
using GoogleDriveFiles;

namespace RecycleBinItems
{
    internal class RecycleBinFile : GoogleDriveFiles.GoogleDriveFile, CloudClient.Model.RecycleBinItem
    {

        public bool IsFolder
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.isFolder;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                this.isFolder = value;
            }
        }

        /// <summary>
        /// cloudProvider is not used here; only the properties and the bin go to the base
        /// constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RecycleBinFile(Dictionary<string, object> properties, CloudClient.Model.ICloudProvider cloudProvider, CloudClient.Model.RecycleBin parentRecycleBin) : base(properties, parentRecycleBin)
        {
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void _LoadFromDictionary(Dictionary<string, object> pFile)
        {
            base._LoadFromDictionary(pFile);
            // The direct index and cast throw if the key is missing or its value is not a string.
            this.IsFolder = ((string)pFile[AppStrings.GetString(966)] == AppStrings.GetString(3868));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CloudClient.Model.CloudResult Restore()
        {
            try
            {
                string pJsonString = ((CloudProviderGoogleDrive)base.CloudProvider).SendRequestWithRetry(AppStrings.GetString(806) + base.Id + AppStrings.GetString(9914), AppStrings.GetString(2954), "", false, AppStrings.GetString(872));
                var js = new System.Web.Script.Serialization.JavaScriptSerializer(){ MaxJsonLength = int.MaxValue };
                // The restored record is wrapped in a GoogleDriveFile only to read its FullPath
                // for the log and the result.
                var file = new GoogleDriveFile(js.Deserialize<Dictionary<string, object>>(pJsonString), base.CloudProvider as CloudProviderGoogleDrive);
                string fullPath = file.FullPath;
                Log.Instance.DoLog(Log.LogImportance.High, AppStrings.GetString(9980) + base.Name + AppStrings.GetString(9994) + fullPath);
                // Removal happens only after the request and parsing succeed. On any exception the
                // item stays in the list, and a CloudResultError carries the message.
                base.Parent.Files.Remove(this);
                return new CloudClient.Model.CloudResultOk
                {
                    ResultInfo = fullPath
                };
            }
            catch (Exception ex)
            {
                return new CloudClient.Model.CloudResultError(ex.Message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CloudClient.Model.CloudResult Delete()
        {
            // An item without a parent returns false before any request is sent. The bool results
            // here rely on CloudResult converting from bool.
            if (this._Parent == null)
            {
                return false;
            }
            try
            {
                ((CloudProviderGoogleDrive)base.CloudProvider).SendRequestWithRetry(AppStrings.GetString(806) + base.Id + AppStrings.GetString(822), AppStrings.GetString(2966), "", false, AppStrings.GetString(872));
                if (this._Parent != null && this._Parent.Files != null)
                {
                    this._Parent.Files.Remove(this);
                }
                return true;
            }
            catch
            {
            }
            // Any exception from the delete request is swallowed and reported only as false.
            return false;
        }

        public override string FullPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The path is the bin's name, then a separator string, then the item's name.
                return this._Parent.Name + AppStrings.GetString(800) + base.Name;
            }
        }

        private bool isFolder;
    }
}
