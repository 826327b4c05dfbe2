using System;
using System.Collections.Generic;
using System.IO;
using System.Net.FtpClient;
using CloudClient.Export;
using CloudClient.Model;

namespace CloudFTP
{
    /// <summary>
    /// An FTP folder. The Id "/" is the root, which has no parent.
    /// The plain copy of the folder class, under the names its callers use (CloudFTP.cs holds the
    /// same class with hidden strings and stays out of the build).
    /// </summary>
    internal class CloudFolderFTP : ICloudFolder
    {
        private string m_Data;

        public CloudFolderFTP(string id, string data, CloudProviderFTP provider)
        {
            _Parent = null;
            CloudProvider = provider;

            Id = id;
            m_Data = data;

            if (Id == "/")
            {
                Parent_Id = null;
                Size = 0;
                CreatedTime = DateTime.Now;
                UpdatedTime = DateTime.Now;
                Name = "ROOT";
            }
        }

        public CloudFolderFTP(string id, CloudProviderFTP provider)
        {
            _Parent = null;
            CloudProvider = provider;

            Id = id;
            // Contents are listed from the server at once when the folder is built from a path.
            Refresh();
        }

        public CloudFolderFTP(FtpListItem item, ICloudFolder parent)
        {
            _Parent = parent;

            Parent_Id = parent.Id;
            CloudProvider = ((CloudFolderFTP)parent).CloudProvider;

            LoadFromListItem(item);
        }

        public override string FullPath
        {
            get
            {
                if (_Parent == null && Parent_Id != null)
                {
                    _Parent = new CloudFolderFTP(Parent_Id, (CloudProviderFTP)CloudProvider);
                }

                if (_Parent != null)
                    return _Parent.FullPath + "/" + Name;

                return (Name != "/" ? Name : "");
            }
        }

        private void LoadFromListItem(FtpListItem item)
        {
            if (Id == "/")
            {
                Parent_Id = null;
                Size = 0;
                CreatedTime = DateTime.Now;
                UpdatedTime = DateTime.Now;
                Name = "";
                return;
            }

            Name = item.Name;

            CreatedTime = item.Created;

            if (item.Modified == DateTime.MinValue)
            {
                UpdatedTime = CreatedTime;
            }
            else
            {
                UpdatedTime = item.Modified;
            }
            if (CreatedTime == DateTime.MinValue)
            {
                CreatedTime = UpdatedTime;
            }

            Size = item.Size;

            Id = item.FullName;
        }

        public override bool Refresh()
        {
            try
            {
                // The provider's one FtpClient is shared by all its folders: the change of folder and
                // the listing must not interleave with another folder's (the search lists several at once).
                lock (((CloudProviderFTP)CloudProvider).GetFtpClient())
                {
                    var result = new List<ICloudFile>();
                    var resultDir = new List<ICloudFolder>();

                    // Changing to the folder first is best-effort; a failure is ignored and the
                    // listing is still attempted.
                    try
                    {
                        ((CloudProviderFTP)CloudProvider).GetFtpClient().SetWorkingDirectory(Id);
                    }
                    catch
                    {

                    }

                    foreach (FtpListItem item in ((CloudProviderFTP)CloudProvider).GetFtpClient().GetListing(Id, FtpListOption.SizeModify))
                    {
                        if (item.Type == FtpFileSystemObjectType.Directory)
                        {
                            // Skips entries that point back to this folder or to the root, so the
                            // folder does not list itself as a child.
                            if ("ROOT" + item.FullName != FullPath && (item.FullName != "/" || FullPath != "ROOT"))
                            {
                                var dir = new CloudFolderFTP(item, this);
                                resultDir.Add(dir);
                            }
                        }
                        else
                        {
                            var fil = new CloudFileFTP(item, this);
                            result.Add(fil);
                        }
                    }

                    // Both lists are replaced only after the whole listing succeeds; an error
                    // leaves the old contents.
                    SetSubDirectories(resultDir);
                    SetFiles(result);
                }
            }
            catch (Exception ex)
            {
                Log.Instance.DoLog(Log.LogImportance.Status, "Error refreshing FTP folder " + (Name != null ? Name : "") + " " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// After a rename or move, rebuilds Ids down the whole subtree so children keep matching
        /// paths. A listed parent's Id has no trailing "/", one renamed or moved has.
        /// </summary>
        internal void UpdatePaths()
        {
            Parent_Id = Parent.Id;
            Id = Parent.Id.TrimEnd('/') + "/" + Name + "/";
            if (Files != null)
                foreach (ICloudFile item in Files)
                {
                    ((CloudFileFTP)item).UpdatePath();
                }
            if (SubDirectories != null)
                foreach (CloudFolderFTP item in SubDirectories)
                {
                    item.UpdatePaths();
                }
        }

        public override CloudResult Rename(string newName)
        {
            try
            {
                if (_Parent != null)
                {
                    var newID = Id.TrimEnd('/');
                    newID = newID.Substring(0, newID.LastIndexOf("/")) + "/" + newName;

                    ((CloudProviderFTP)CloudProvider).GetFtpClient().Rename(Id, newID);

                    Name = newName;
                    // Folder Ids end with "/" so that child Ids formed as parent Id plus name are
                    // full paths.
                    Id = newID + "/";

                    UpdatePaths();

                    return true;
                }
                else return false;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override CloudResult Move(ICloudFolder destination)
        {
            if (_Parent == null)
                return false;
            if (destination == Parent)
                return false;

            try
            {
                var newID = destination.Id + "/" + Name;

                ((CloudProviderFTP)CloudProvider).GetFtpClient().Rename(Id, newID);

                // The server rename comes first; if it throws, parent lists and Id are left
                // unchanged.
                Id = newID;

                if (_Parent != null && _Parent.SubDirectories != null)
                    _Parent.SubDirectories.Remove(this);

                _Parent = destination;

                Parent_Id = destination.Id;

                if (destination.SubDirectories != null)
                    destination.SubDirectories.Add(this);

                UpdatePaths();

                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override CloudResult CreateSubfolder(string name)
        {
            // An existing child folder with that name counts as success, so no new folder is
            // created.
            if (GetSubfolderByName(name) != null)
                return true;

            try
            {
                string newID = Id + "/" + name;

                ((CloudProviderFTP)CloudProvider).GetFtpClient().CreateDirectory(newID);
                // The folder is listed again so the new child appears with the server's own data.
                Refresh();

                return true;
            }
            catch
            {
                return false;
            }
        }

        public override CloudResult Delete()
        {
            if (_Parent == null)
                return false;

            try
            {
                // A listing leaves the connection in the folder listed: the folder (or one below it) must not stay its working folder
                // once gone, as the check of a new folder's parent returns there.
                ((CloudProviderFTP)CloudProvider).GetFtpClient().SetWorkingDirectory(_Parent.Id);
                ((CloudProviderFTP)CloudProvider).GetFtpClient().DeleteDirectory(Id, true);

                if (_Parent != null && _Parent.SubDirectories != null)
                    _Parent.SubDirectories.Remove(this);

                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override CloudResult Copy(ICloudFolder destination)
        {
            try
            {
                return false;
            }
            catch
            {
                return false;
            }
        }

        public override IUploader CreateUploader(Stream stream, string fileName, long size, DateTime createdTime, DateTime updatedTime, string extra = "")
        {
            lock (this)
            {
                // Contents are loaded on first use; if loading fails null is returned and no
                // writer is created.
                if (Files == null && !Refresh())
                {
                    return null;
                }
            }
            return new CloudUploaderFTP(this, stream, fileName, size, createdTime, updatedTime);
        }

        public override void OpenInWebBrowser()
        {

        }

        public override string GetShareLink()
        {
            return "";
        }
    }
}
