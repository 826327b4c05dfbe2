/*
 * Models the provider's recycle bin as a folder with no subfolders. Refresh fetches the trashed
 * items page by page and keeps only those whose first parent is not also in the trash. It stores
 * them as RecycleBinFile objects. Empty sends one request to clear the bin and then calls Refresh.
 * FullPath is just the localized bin name.
 */
using System.Collections.Generic;
using System.Collections;
using System.Runtime.CompilerServices;
using KS;
using CloudClient.Model;
using CloudClient.Export;
using CloudClientGoogleDrive;
using RecycleBinItems;

namespace RecycleBins
{
    internal class RecycleBinFolder : CloudClient.Model.RecycleBin
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RecycleBinFolder(CloudProviderGoogleDrive pCloudProviderGoogleDrive)
        {
            // The bin's name is a localized string, and FullPath returns it unchanged.
            base.Name = Utils.GetGlobalizationString(AppStrings.GetString(9690));
            // SubDirectories is an empty list, not null, so it can be enumerated.
            base.SubDirectories = new List<CloudClient.Model.ICloudFolder>();
            base.CloudProvider = pCloudProviderGoogleDrive;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetParentId(Dictionary<string, object> pParentRoot)
        {
            string result = null;
            // Reads the list under one key and returns, from its first entry, the same id key that
            // Refresh reads. It returns null when the key is missing or the list is empty; later
            // entries are ignored.
            if (pParentRoot.ContainsKey(AppStrings.GetString(2368)))
            {
                ArrayList arrayList = CloudProviderGoogleDrive.ToArrayList(pParentRoot[AppStrings.GetString(2368)]);
                if (arrayList.Count > 0)
                {
                    result = (string)((Dictionary<string, object>)arrayList[0])[AppStrings.GetString(1370)];
                }
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Refresh()
        {
            List<CloudClient.Model.ICloudFile> list = new List<CloudClient.Model.ICloudFile>();
            string text = "";
            try
            {
                text = ((CloudProviderGoogleDrive)base.CloudProvider).SendGet(AppStrings.GetString(9704), false, AppStrings.GetString(872));
                var js = new System.Web.Script.Serialization.JavaScriptSerializer(){ MaxJsonLength = int.MaxValue };
                Dictionary<string, object> dictionary = js.Deserialize<Dictionary<string, object>>(text);
                // A reply without the items key counts as an empty bin: Files becomes a new empty
                // list and true is returned.
                if (!dictionary.ContainsKey(AppStrings.GetString(3342)))
                {
                    base.Files = new List<CloudClient.Model.ICloudFile>();
                    return true;
                }
                ArrayList arrayList = CloudProviderGoogleDrive.ToArrayList(dictionary[AppStrings.GetString(3342)]);
                // Errors while paging are swallowed, so a failed later page leaves a partial list
                // that is still filtered and stored.
                try
                {
                    // Pages are followed while the reply still has the paging key, and each page's
                    // items are appended to arrayList.
                    while (dictionary.ContainsKey(AppStrings.GetString(5020)))
                    {
                        string text2 = dictionary[AppStrings.GetString(5020)] as string;
                        text = ((CloudProviderGoogleDrive)base.CloudProvider).SendGet(text2, true, AppStrings.GetString(872));
                        dictionary = js.Deserialize<Dictionary<string, object>>(text);
                        ArrayList arrayList2 = CloudProviderGoogleDrive.ToArrayList(dictionary[AppStrings.GetString(3342)]);
                        arrayList.AddRange(arrayList2);
                    }
                }
                catch
                {
                }
                foreach (object obj in arrayList)
                {
                    Dictionary<string, object> dictionary2 = (Dictionary<string, object>)obj;
                    string text3 = (string)dictionary2[AppStrings.GetString(1370)];
                    string text4 = this.GetParentId(dictionary2);
                    bool flag = false;
                    // An item is left out when its parent is also in the trash. For example, a
                    // trashed folder A holding a trashed file B lists only A. Each item scans the
                    // whole list, so the cost grows with the square of the item count.
                    if (!string.IsNullOrEmpty(text4))
                    {
                        foreach (object obj2 in arrayList)
                        {
                            Dictionary<string, object> dictionary3 = (Dictionary<string, object>)obj2;
                            if ((string)dictionary3[AppStrings.GetString(1370)] == text4)
                            {
                                flag = true;
                                break;
                            }
                        }
                    }
                    if (!flag)
                    {
                        list.Add(new RecycleBinFile((Dictionary<string, object>)obj, base.CloudProvider, this));
                    }
                }
                // SetFiles runs only after the whole list is built. Any exception before it leaves
                // the old list in place, and Refresh still returns true.
                base.SetFiles(list);
            }
            catch
            {
            }
            return true;
        }

        public override string FullPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return base.Name;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CloudClient.Model.CloudResult Empty()
        {
            try
            {
                ((CloudProviderGoogleDrive)base.CloudProvider).SendRequestWithRetry(AppStrings.GetString(9888), AppStrings.GetString(2966), "", false, AppStrings.GetString(872));
                this.Refresh();
                return true;
            }
            catch
            {
            }
            return false;
        }
    }
}
