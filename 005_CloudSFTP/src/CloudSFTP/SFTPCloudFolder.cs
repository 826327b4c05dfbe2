/*
 * Represents a remote SFTP directory as a cloud folder whose Id is the remote path, with cached
 * Files and SubDirectories lists rebuilt by Refresh from a directory listing. Refresh creates new
 * SFTPCloudFile and SFTPCloudFolder children with this folder as parent, and those children later
 * edit these same lists when they are deleted or moved. Rename and Move change the path on the
 * server, then SetFullPath rewrites the Ids of the cached subtree. Delete refreshes and walks the
 * tree bottom-up, removing subfolders and files before the folder itself. CreateUploader makes
 * sure a file list is loaded before handing off to SftpUploader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using CloudClient.Model;
using CloudClient.Export;
using Renci.SshNet.Sftp;


using System.Xml.Serialization;

using CloudClient;

using CloudSFTP;

namespace CloudSFTP
{
    class SFTPCloudFolder : CloudClient.Model.ICloudFolder
    {
        private string m_displayName;
        private List<CloudClient.Model.ICloudFile> m_fileList;
        private Dictionary<string, object> m_properties;

        /// <summary>
        /// An id equal to StringTable.Get(0) marks the root: no Parent_Id, zero size, the current
        /// local time and the name StringTable.Get(34); other ids get no name or times here.
        /// </summary>
        public SFTPCloudFolder(string id, string displayName,CloudSFTP.CloudProviderSFTP provider)
        {
			
            _Parent = null;
			CloudProvider = provider;
			
            Id = id;
            m_displayName = displayName;

            if (Id == StringTable.Get(0))
            {
                Parent_Id = null;
                Size = 0;
                CreatedTime = DateTime.Now;
                UpdatedTime = DateTime.Now;
                Name = StringTable.Get(34);
            }

        }

        /// <summary>
        /// Listing happens at construction, so building a folder from just its id costs a server
        /// round trip; FullPath in both item classes uses this to recreate a missing parent.
        /// </summary>
        public SFTPCloudFolder(string id, CloudSFTP.CloudProviderSFTP provider)
        {
            _Parent = null;
            CloudProvider = provider;

            Id = id;
            Refresh();

        }

        //new for sftp
        public SFTPCloudFolder(SftpFile SftpFile, CloudClient.Model.ICloudFolder parent)
        {
            _Parent = parent;
            Parent_Id = parent.Id;
            CloudProvider = parent.CloudProvider;
            Init(SftpFile);

        }




        public override string FullPath
        {
            get
            {
                if (_Parent == null && Parent_Id != null)
                    _Parent = new SFTPCloudFolder(Parent_Id, (CloudSFTP.CloudProviderSFTP)CloudProvider);

                if (_Parent != null)
                    return _Parent.FullPath + StringTable.Get(0) + Name;
                else if (Name != StringTable.Get(0))
                    return Name;
                else
                    return "";

            }
        }

        private void Init(SftpFile SftpFile)
        {
            
            if (Id == StringTable.Get(0))
            {
                Parent_Id = null;
                Size = 0;
                CreatedTime = DateTime.Now;
                UpdatedTime = DateTime.Now;
                Name = "";                
            }
            else
            {
                Name = SftpFile.Name;
                CreatedTime = SftpFile.LastWriteTimeUtc;
                UpdatedTime = SftpFile.LastWriteTimeUtc;
                Size = SftpFile.Length;
                Id = SftpFile.FullName;
            }
        }

        public override bool Refresh()
        {
            try
            {
                // Holding the folder's lock keeps two refreshes, or a refresh and the check in
                // CreateUploader, from interleaving.
                lock (this)
                {
                    // The listing fills fresh local lists, and the folder's lists are only handed
                    // these at the end, after the whole listing has been read.
                    List<CloudClient.Model.ICloudFile> fileList = new List<CloudClient.Model.ICloudFile>();
                    List<CloudClient.Model.ICloudFolder> folderList = new List<CloudClient.Model.ICloudFolder>();


                    //use service here already
                    IEnumerable<SftpFile> sftpdir = ((CloudSFTP.CloudProviderSFTP)CloudProvider).GetFtpClient().ListDirectory(Id, null);
                    foreach (SftpFile sftpFile in sftpdir)
                    {
                        if (sftpFile.Name != StringTable.Get(46) && sftpFile.Name != StringTable.Get(52)) //cut out self-reference and parent-reference
                        {
                            // Every child is a new object with this folder as _Parent, which is
                            // what lets the child's Delete and Move edit this folder's lists.
                            if (sftpFile.IsDirectory)
                            {
                                CloudClient.Model.ICloudFolder folder = new SFTPCloudFolder(sftpFile, this);
                                folderList.Add(folder);
                            }
                            else
                            {
                                CloudClient.Model.ICloudFile aFile = new SFTPCloudFile(sftpFile, this);
                                fileList.Add(aFile);
                            }
                        }
                    }

                    //update information
                    SetSubDirectories(folderList);
                    SetFiles(fileList);
                }

            }
            catch
            {
                // Any failure, including one from the listing call, is logged with the folder name
                // and reported as false rather than thrown.
                Log.Instance.DoLog(Log.LogImportance.medium, StringTable.Get(60) + (Name!=null?Name:""));
            
                return false;
            }
            return true;
        }


        //recursively set paths
        internal void SetFullPath()
        {
            Parent_Id = Parent.Id;
            // Trailing StringTable.Get(0) characters are trimmed from the parent Id before one
            // separator, Name and a closing separator are added, so the folder Id ends with
            // exactly one separator however the parent's Id ended.
            Id = Parent.Id.TrimEnd(StringTable.Get(0).ToCharArray()) + StringTable.Get(0) + Name + StringTable.Get(0);

            // Children are updated after this folder's own Id is set, so each child builds its Id
            // on the new value.
            if (Files != null)
            {
                foreach (SFTPCloudFile child in Files)
                {
                    child.SetFullPath();
                }
            }

            if (SubDirectories != null)
            {
                foreach (SFTPCloudFolder child in SubDirectories)
                {
                    child.SetFullPath();
                }
            }
        }

        #region ICloudItem Member
        public override bool Rename(string newName)
        {
            try
            {
                if (_Parent == null)
                    return false;

                // The trailing separator is trimmed first so LastIndexOf finds the separator
                // before this folder's own name rather than the one at the end; only that last
                // segment is replaced by newName.
                string newFileName = Id.TrimEnd(StringTable.Get(0).ToCharArray());
                newFileName = newFileName.Substring(0, newFileName.LastIndexOf(StringTable.Get(0)))+StringTable.Get(0) + newName;
                ((CloudSFTP.CloudProviderSFTP)CloudProvider).GetFtpClient().RenameFile(Id, newFileName);
                Name = newName;
                // The stored Id regains its trailing separator, then SetFullPath recomputes it
                // from the parent and rewrites the Ids of every cached descendant.
                Id = newFileName+StringTable.Get(0);

                SetFullPath();

                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region ICloudFolder Member

      

        public override bool Move(CloudClient.Model.ICloudFolder newParent)
        {
            if (_Parent == null)
                return false;

            if (newParent == Parent)
                return false;

            try
            {
                // The path is built from newParent.Id and Name; SetFullPath at the end recomputes
                // Id and all cached descendant Ids from the new parent.
                string newFileName = newParent.Id + StringTable.Get(0) + Name;
                ((CloudSFTP.CloudProviderSFTP)CloudProvider).GetFtpClient().RenameFile(Id, newFileName);
                Id = newFileName;

                if (_Parent != null && _Parent.SubDirectories != null)
                    _Parent.SubDirectories.Remove(this);

                _Parent = newParent;
                Parent_Id = newParent.Id;

                if (newParent.SubDirectories != null)
                    newParent.SubDirectories.Add(this);

                SetFullPath();

                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool CreateSubfolder(string newName)
        {
            // An existing subfolder of that name counts as success, so repeating the call does not
            // fail; the check uses the cached list.
            if (GetSubfolderByName(newName) != null)
                return true;

            try
            {

                string newFileName = Id + StringTable.Get(0) + newName;
                ((CloudSFTP.CloudProviderSFTP)CloudProvider).GetFtpClient().CreateDirectory(newFileName);
            
                // The re-listing makes the new folder appear in SubDirectories; its result is not
                // checked, so true is returned even if Refresh fails.
                Refresh();

                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Deletes only this directory entry on the server and detaches it from its parent's cached
        /// list; the directory must already be emptied, which Unsafe_Delete_Impl does first.
        /// </summary>
        private void Unsafe_Delete_Implementation()
        {
            ((CloudSFTP.CloudProviderSFTP)CloudProvider).GetFtpClient().Delete(Id);
            if (_Parent != null && _Parent.SubDirectories != null)
                _Parent.SubDirectories.Remove(this);
        }
        public override bool Delete()
        {
            // A folder without a loaded parent, such as the root built by the first constructor,
            // is not deleted.
            if (_Parent == null)
                return false;
            try
            {

                return Unsafe_Delete_Impl();


            }
            catch
            {
                return false;
            }
        }
        public bool Unsafe_Delete_Impl()
        {
            try
            {
                // Refreshing first makes the lists match the server, so entries that were not yet
                // cached are deleted too.
                Refresh();
                lock (SubDirectories)
                {
                    // Each pass takes the element at index 0, relying on a successful child delete
                    // to remove that child from this list; the count read at the start only bounds
                    // the passes. A failing child stops the walk with false, and whatever was
                    // already deleted stays deleted.
                    for (int i = SubDirectories.Count; i > 0; i--)
                    {
                        if (!(SubDirectories[0] as SFTPCloudFolder).Unsafe_Delete_Impl())
                            return false;
                    }

                }
                lock (Files)
                {
                    for (int i = Files.Count; i > 0; i--)
                    {
                        if (!Files[0].Delete())
                            return false;
                    }
                }

                // The directory itself is removed last, once its contents are gone.
                Unsafe_Delete_Implementation();
            }
            catch
            {
                return false;
            }
            return true;
        }
      
        internal bool HasFolder(string name)
        {
            CloudClient.Model.ICloudFolder res = GetSubfolderByName(name);

            return res != null;
        }
        internal bool HasFile(string name)
        {
            CloudClient.Model.ICloudFile res = GetFileByName(name);

            return res != null;
        }

        #endregion

        #region ICloudItem Member
        public override bool Copy(CloudClient.Model.ICloudFolder newParent)
        {
            // Same pattern as the file Copy but with the command prefix StringTable.Get(122); exit
            // status 0 re-lists newParent and returns true, any other status throws with the
            // command's error output.
            Renci.SshNet.SshCommand sc=((CloudSFTP.CloudProviderSFTP)CloudProvider).GetSshClient().RunCommand(StringTable.Get(122) + Id + StringTable.Get(18) + newParent.Id + StringTable.Get(28));

            bool cmdOK=sc.ExitStatus==0;

            if (cmdOK)
            {
                newParent.Refresh();
                return cmdOK;
            }
            else
                throw new Exception(sc.Error);
        }



        public override CloudClient.Model.IUploader CreateUploader(Stream StreamFile, string CloudFileName, long UploadSize, DateTime ModificationTime, DateTime CreationTime,string appendText="")
        {
            lock (this)
            {
                // A null Files list means no file list is loaded yet; the upload is refused with
                // null if a refresh now fails.
                if (Files == null)
                    if (!Refresh())
                        return null;
            }
            SftpUploader IUploader = new SftpUploader(this, StreamFile, CloudFileName, UploadSize, ModificationTime, CreationTime);
            return IUploader;
        }

         
        
        public override void OpenInWebBrowser()
        {

        }

        public override string GetShareLink()
        {
            return "";
        }
        #endregion
    }
}
