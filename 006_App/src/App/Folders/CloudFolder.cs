/*
 * Represents a remote folder and its listing. LoadContents requests the folder by Id through the
 * provider's pD call and reloads this folder's own fields from the reply. SetContents then sorts
 * the child entries into CloudFolder and CloudFile objects by a type field and hands them to
 * SetSubDirectories and SetFiles. Of the constructors taking an id, one runs that load immediately
 * and the other only records ids; the constructors taking a dictionary load fields but no listing.
 * Rename, Move, Delete, CreateSubfolder and GetShareLink each send an id-based suffix through pD,
 * and the first four update the local child lists after success. Copy rebuilds the folder under
 * the target recursively, and Refresh and CreateUploader lock on the instance around loading.
 */
using System;
using Json = System.Web.Script.Serialization;
using CloudClient.Model;
using CloudClient.Export;
using System.Collections.Generic;
using Web = System.Web;
using a6;

namespace App.Folders
{
    class CloudFolder : CloudClient.Model.ICloudFolder
    {

        private string parentFolderId;

        private List<ICloudFile> cachedFiles;

        /// <summary>
        /// Set only by LoadFromDictionary, so it stays null until a dictionary has been loaded.
        /// OpenInWebBrowser reads from it.
        /// </summary>
        private Dictionary<string, object> properties;

        /// <summary>
        /// Records ids only and makes no remote call. Name and the listing stay unset until Refresh
        /// runs.
        /// </summary>
        public CloudFolder(string id, string parentId, CloudPCloud.CloudProviderPCloud cloudProviderPCloud)
        {
            _Parent = null;
            CloudProvider = cloudProviderPCloud;
            Id = id;
            parentFolderId = parentId;
        }

        /// <summary>
        /// Loads the listing inside the constructor, and exceptions from LoadContents reach the
        /// caller. FullPath in both CloudFolder and CloudFile creates parents through this
        /// constructor.
        /// </summary>
        public CloudFolder(string id, CloudPCloud.CloudProviderPCloud cloudProviderPCloud)
        {
            _Parent = null;
            CloudProvider = cloudProviderPCloud;
            Id = id;

            LoadContents();
        }

        /// <summary>
        /// d must be a CloudFolder, because it is cast to get the provider. Parent_Id is first set
        /// to d.Id, but LoadFromDictionary then replaces it with the dictionary's value, or with
        /// null when that value is absent.
        /// </summary>
        public CloudFolder(Dictionary<string, object> properties, CloudClient.Model.ICloudFolder d)
        {
            _Parent = d;
            Parent_Id = d.Id;
            CloudProvider = ((CloudFolder)d).CloudProvider;
            LoadFromDictionary(properties);
        }

        public CloudFolder(Dictionary<string, object> properties, CloudPCloud.CloudProviderPCloud d)
        {
            _Parent = null;
            CloudProvider = d;
            LoadFromDictionary(properties);
        }

        public override string FullPath
        {
            get
            {
                // Creates the parent lazily, as CloudFile does, and keeps it. The first read can
                // therefore make a remote listing call and can throw.
                if (_Parent == null && Parent_Id != null)
                {
                    _Parent = new CloudFolder(Parent_Id, CloudProvider as CloudPCloud.CloudProviderPCloud);
                }
                if (_Parent != null)
                    return _Parent.FullPath + ResourceStrings.fgX(0) + Name;
                else
                    return Name;
            }
        }

        /// <summary>
        /// The id comes from fgX(574), a different key from the one CloudFile reads. When
        /// ResourceStrings.vgs(4) is true, nothing is loaded.
        /// </summary>
        private void LoadFromDictionary(Dictionary<string, object> d)
        {
            if (ResourceStrings.vgs(4)) return;
            properties = d;
            Name = (string)d[ResourceStrings.fgX(6)];
            // A folder whose name equals the path separator gets the name "". Its children's
            // FullPath then starts with a single separator instead of two.
            if (Name == ResourceStrings.fgX(0))
                Name = "";
            Id = Convert.ToString(d[ResourceStrings.fgX(574)]);
            if (d.ContainsKey(ResourceStrings.fgX(34)) && d[ResourceStrings.fgX(34)] != null)
            {
                Parent_Id = Convert.ToString(d[ResourceStrings.fgX(34)]);
            }
            else
            {
                Parent_Id = null;
            }
            if (d.ContainsKey(ResourceStrings.fgX(66)) && d.ContainsKey(ResourceStrings.fgX(84)))
            {
                DateTime tr;
                DateTime.TryParse((string)d[ResourceStrings.fgX(66)], null, System.Globalization.DateTimeStyles.RoundtripKind, out tr);
                CreatedTime = tr;
                DateTime.TryParse((string)d[ResourceStrings.fgX(84)], null, System.Globalization.DateTimeStyles.RoundtripKind, out tr);
                UpdatedTime = tr;
            }
            if (d.ContainsKey(ResourceStrings.fgX(104)))
            {
                Size = long.Parse(d[ResourceStrings.fgX(104)].ToString());
            }
        }


        /// <summary>
        /// The fgX(178) object in the reply does two jobs: it reloads this folder's fields, and its
        /// fgX(640) entry, turned into a list by L2, supplies the children. Exceptions are rethrown
        /// unchanged.
        /// </summary>
        private void LoadContents()
        {
            string js = "";
            try
            {

				var sufix = ResourceStrings.fgX(618) + Id;
				js = ((CloudPCloud.CloudProviderPCloud)CloudProvider).pD(ResourceStrings.fgX(594), sufix);


				var json = new Json.JavaScriptSerializer();
				json.MaxJsonLength = Int32.MaxValue;
                var dir = (Dictionary<string, object>)json.Deserialize<Dictionary<string, object>>(js)[ResourceStrings.fgX(178)];
                this.LoadFromDictionary(dir);
                var contents = CloudPCloud.CloudProviderPCloud.L2(dir[ResourceStrings.fgX(640)]);
                this.SetContents(contents);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// An entry becomes a subfolder when its fgX(660) value, as a string, equals fgX(680);
        /// every other entry becomes a file. Both lists are built completely before either setter
        /// runs, so an exception partway through leaves the previous listing in place, logs the
        /// error and returns false.
        /// </summary>
        private bool SetContents(System.Collections.ArrayList contents)
        {
            try
            {
                var folders = new List<ICloudFolder>();
                var files = new List<ICloudFile>();
                foreach (Dictionary<string, object> dir in contents)
                {
                    if (Convert.ToString(dir[ResourceStrings.fgX(660)]) == ResourceStrings.fgX(680))
                    {
                        CloudFolder a = new CloudFolder(dir, this);
                        folders.Add(a);
                    }
                    else
                    {
                        App.Files.CloudFile a = new App.Files.CloudFile(dir, this);
                        files.Add(a);
                    }
                }
                SetSubDirectories(folders);
                SetFiles(files);
            }
            catch (Exception)
            {
                Log.Instance.DoLog(Log.LogImportance.Error, ResourceStrings.fgX(692)+ (string.IsNullOrEmpty(Name) ? "" : Name));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Locking this makes a refresh wait for, or hold back, another refresh or a CreateUploader
        /// on the same folder. A failure is logged with the folder name and turned into false.
        /// </summary>
        public override bool Refresh()
        {
            try
            {
                lock (this)
                {
                    LoadContents();
                }
            }
            catch (Exception)
            {
                Log.Instance.DoLog(Log.LogImportance.Error, ResourceStrings.fgX(758) + (string.IsNullOrEmpty(Name) ? "" : Name));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Follows the same request-and-reload pattern as the file version, but with the folder id
        /// prefix fgX(618) and the key fgX(824). A folder with no parent object returns false.
        /// </summary>
        public override CloudResult Rename(string newName)
        {
            if (_Parent == null)
            {
                return false;
            }
            try
            {
				var sufix = ResourceStrings.fgX(618) + Id + ResourceStrings.fgX(134) + Web.HttpUtility.UrlEncode(newName);
				var meta = ((CloudPCloud.CloudProviderPCloud)CloudProvider).pD(ResourceStrings.fgX(824), sufix);
				var js = new Json.JavaScriptSerializer();
				js.MaxJsonLength = Int32.MaxValue;
				var dict = js.Deserialize<Dictionary<string, object>>(meta);
				var res = (Dictionary<string, object>)dict[ResourceStrings.fgX(178)];


                LoadFromDictionary(res);
                return true;
            }
            catch (Exception e)
            {
                return new CloudResultError(e.Message);
            }
        }

        /// <summary>
        /// Refuses when there is no parent object or when the target is the current parent by
        /// reference. After the folder is reloaded, it moves from the old parent's SubDirectories
        /// to the target's; null lists are skipped.
        /// </summary>
        public override CloudResult Move(ICloudFolder target)
        {
            if (_Parent == null)
            {
                return false;
            }
            if (target == Parent)
            {
                return false;
            }
            try
            {
				var sufix = ResourceStrings.fgX(618) + Id + ResourceStrings.fgX(246) + target.Id;
				var meta = ((CloudPCloud.CloudProviderPCloud)CloudProvider).pD(ResourceStrings.fgX(824), sufix);
				var js = new Json.JavaScriptSerializer();
				js.MaxJsonLength = Int32.MaxValue;
				var dict = js.Deserialize<Dictionary<string, object>>(meta);
				var res = (Dictionary<string, object>)dict[ResourceStrings.fgX(178)];
                LoadFromDictionary(res);
                if (_Parent != null && _Parent.SubDirectories != null)
                {
                    _Parent.SubDirectories.Remove(this);
                }
                _Parent = target;
                if (target.SubDirectories != null)
                    target.SubDirectories.Add(this);
                return true;
            }
            catch (Exception e)
            {
                return new CloudResultError(e.Message);
            }
        }

        /// <summary>
        /// An existing subfolder with that name counts as success and sends no request. A reply
        /// whose fgX(896) value differs from fgX(912) returns false. Any exception also returns
        /// false, with no error message.
        /// </summary>
        public override CloudResult CreateSubfolder(string name)
        {
            if (GetSubfolderByName(name) != null)
            {
                return true;
            }
            try
            {
				var sufix = ResourceStrings.fgX(618) + Id + ResourceStrings.fgX(852) + Web.HttpUtility.UrlEncode(name);
				var js = ((CloudPCloud.CloudProviderPCloud)CloudProvider).pD(ResourceStrings.fgX(868), sufix);
				var json = new Json.JavaScriptSerializer();
				json.MaxJsonLength = Int32.MaxValue;


                var jsn = json.Deserialize<Dictionary<string, object>>(js);

                if (Convert.ToString(jsn[ResourceStrings.fgX(896)]) != ResourceStrings.fgX(912))
                    return false;

                jsn = (Dictionary<string, object>)jsn[ResourceStrings.fgX(178)];
                var folderDescription = new CloudFolder(jsn, this);
                SubDirectories.Add(folderDescription);
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// As in the file version, success means the reply contains fgX(222). Only then is the
        /// folder removed from its parent's SubDirectories and wQ called.
        /// </summary>
        public override CloudResult Delete()
        {
            if (_Parent == null)
            {
                return false;
            }
                try
                {
				var sufix = ResourceStrings.fgX(618) + Id;
				var res = ((CloudPCloud.CloudProviderPCloud)CloudProvider).pD(ResourceStrings.fgX(918), sufix);
				if(!res.Contains(ResourceStrings.fgX(222))){
					return false;
				}
                    if (_Parent != null && _Parent.SubDirectories != null)
                    {
                        _Parent.SubDirectories.Remove(this);
                    }
                    ((CloudPCloud.CloudProviderPCloud)CloudProvider).wQ();
                    return true;
                }
                catch (Exception e)
                {
                    return new CloudResultError(e.Message);
                }
        }


        /// <summary>
        /// Copy calls this on the target folder before deciding whether to create the subfolder
        /// there.
        /// </summary>
        internal bool ExistSubfolder(string name)
        {
            return GetSubfolderByName(name) != null;
        }

        /// <summary>
        /// The target must be a CloudFolder, because it is cast. The method loads this folder's
        /// listing if it is missing, makes sure the target has a subfolder with this Name, copies
        /// each file into that subfolder, then recurses into each child folder.
        /// </summary>
        public override CloudResult Copy(ICloudFolder target)
        {
            
            try
            {
                if (_Parent == null)
                {
                    return false;
                }
                if (target == Parent)
                {
                    return false;
                }

                if (Files == null || SubDirectories == null)
                {
                    Refresh();
                }
                if (!((CloudFolder)target).ExistSubfolder(Name))
                {
                    target.CreateSubfolder(Name);
                }
                var newTarget = ((CloudFolder)target).GetSubfolderByName(Name);
                foreach (var CloudFile in Files)
                {
                    CloudFile.Copy(newTarget);
                }
                // Only subfolder results feed the return value, and && short-circuits. For
                // example, if of two subfolders B and C the copy of B returns false, C is never
                // copied and the result is false.
                bool retVal = true;
                foreach (CloudFolder subDir in SubDirectories)
                {
                    retVal = retVal && (bool)subDir.Copy(newTarget);
                }
                return retVal;
            }
            catch (Exception e)
            {
                return new CloudResultError(e.Message);
            }
            
        }


        /// <summary>
        /// The listing is loaded under the lock before the uploader is created. If Refresh fails,
        /// the method returns null instead of an uploader.
        /// </summary>
        public override IUploader CreateUploader(System.IO.Stream s, string name, long sz, DateTime createdTime, DateTime updatedTime, string descr = "")
        {
            lock (this)
            {
                if (Files == null) if (!Refresh())
                        return null;
            }

            return new App.Uploads.PCloudFileUploader(this, s, name, sz, createdTime, updatedTime);
        }
        /// <summary>
        /// Starts the URL stored under fgX(964) through Process.Start. A failure to start it is
        /// swallowed.
        /// </summary>
        public override void OpenInWebBrowser()
        {
            string url = properties[ResourceStrings.fgX(964)] as string;
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch
            {
            }
        }

		/// <summary>
		/// Same pattern as the file share link, using fgX(618) and fgX(974). Any failure returns
		/// "".
		/// </summary>
		public override string GetShareLink()
		{
			try
            {
				var sufix = ResourceStrings.fgX(618) + Id;
				var meta = ((CloudPCloud.CloudProviderPCloud)CloudProvider).pD(ResourceStrings.fgX(974), sufix);
				var js = new Json.JavaScriptSerializer();
				js.MaxJsonLength = Int32.MaxValue;
				var dict = js.Deserialize<Dictionary<string, object>>(meta);
				var link = dict[ResourceStrings.fgX(512)] as string;
				return link;
			}
			catch
			{
			}
            return "";
		}
    }
}
