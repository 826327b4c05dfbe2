/*
 * Defines a WebDAV account type built on AdapterUtilsWriter that keeps its login and share link
 * code but sets its own name, icons and categories, builds thumbnail URLs differently and supplies
 * a different list object.
 */
using AirExplorer.Annotations;
using AirExplorer.Dictionaries;
using AirExplorer.Lists;
using AirExplorer.Roles;
using CloudClient.Properties;
using Renci.Writers;
using System;
using System.Collections.Generic;
using System.Net;

namespace Renci.Instances
{
    class SchemaAttribute : AdapterUtilsWriter
    {
        public SchemaAttribute()
        {
            // The base constructor has already run; these assignments replace the name and icons
            // it set.
            Name = "OwnCloud";

            TestMap(Resources.favicon_owncloud);
            DeleteMap(Resources.favicon_32_owncloud);
            GetMap(Resources.favicon_48_owncloud);

            ComputeMap(MappingCode.CloudTypes.Personal | MappingCode.CloudTypes.NAS);
        }

        internal override byte[] SelectBatchCreator(PrototypeCode key)
        {
            try
            {
                // A name with no dot makes LastIndexOf return -1 and Substring throw, so the catch
                // returns null.
                string ext = key.Name.Substring(key.Name.LastIndexOf(".")).ToLower();
                if (".jpg .jpeg .png .tiff .tif .gif .bmp .avi .mov .mp4 .3gp".Contains(ext))
                {
                    using (WebClient client = new WebClient())
                    {
                        ServicePointManager.Expect100Continue = false;
                        client.Credentials = TestWrapper();

                        // Preview parameters are appended to Server plus key.Id, and credentials
                        // come from TestWrapper instead of a hand-built header.
                        string url = Server + key.Id + "?x=256&y=256&&forceIcon=0&preview=1";
                        return client.DownloadData(url);
                    }
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        protected override List<AccountTokenList> CountBatchCreator()
        {
            var list = new List<AccountTokenList>();
            list.Add(new RegErrorDic(this));
            return list;
        }
    }
}
