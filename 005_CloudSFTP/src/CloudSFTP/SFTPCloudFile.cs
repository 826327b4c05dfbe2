/*
 * Wraps one remote SFTP file entry as a cloud file, with constructors copying name, size, write
 * time and full remote path from an SftpFile. Id holds that remote path and is what every server
 * call uses. Rename, Move, Delete and Touch go through the provider's SFTP client, and Copy runs a
 * remote command through its SSH client. After a successful server call, Rename, Move and Delete
 * also patch the cached Files lists of the parent folders. Most operations return false on
 * failure, while Copy throws on a non-zero exit status.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Renci.SshNet.Sftp;

using System.Xml.Serialization;

using CloudClient.Model;
using CloudClient;

using System.Security.Cryptography;
using System.Security.Permissions;


using CloudClient.Export;

using CloudSFTP;


namespace CloudSFTP
{
    class SFTPCloudFile : CloudClient.Model.ICloudFile
    {
        //
        // Data
        //
        private byte[] m_buffer;

        ///////////
        // 
        //	Methods
        //
        public SFTPCloudFile(Renci.SshNet.Sftp.SftpFile SftpFile, CloudClient.Model.ICloudFolder parent)
        {
            // Files created by a folder listing get their parent both as object and as Id, which
            // Rename, Delete and Move need, since they refuse to run while _Parent is null.
            _Parent = parent;
            Parent_Id = parent.Id;
            CloudProvider = parent.CloudProvider;
            Init(SftpFile);

        }
        /// <summary>
        /// This constructor leaves _Parent null, so Rename, Delete and Move return false; FullPath
        /// can still rebuild a parent if Parent_Id is set later.
        /// </summary>
        public SFTPCloudFile(Renci.SshNet.Sftp.SftpFile SftpFile, CloudSFTP.CloudProviderSFTP CloudProvider)
        {
            _Parent = null;
            this.CloudProvider = CloudProvider;
            Init(SftpFile);

        }
        public override string FullPath
        {
            get
            {
                // Rebuilding the parent creates a folder that lists its directory on the server,
                // and that folder's FullPath may rebuild its own parent in turn, walking up until
                // an item has no Parent_Id.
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
        private void Init(Renci.SshNet.Sftp.SftpFile SftpFile)
        {
            Name = SftpFile.Name;
            CreatedTime = SftpFile.LastWriteTimeUtc;
            UpdatedTime = SftpFile.LastWriteTimeUtc;
            Size = SftpFile.Length;
            Id = SftpFile.FullName;
        }


        public override bool Rename(string  newName)
        {
            //make sure we have a complete object - not just the bare id
            if(_Parent==null)
                return false;

            try
            {

                

                string newFileName = Id;
                // Keeps everything up to the last StringTable.Get(0) in Id and appends newName, so
                // the file stays in its directory; if Id has no such separator, Substring gets -1
                // and throws, which the catch turns into false.
                newFileName = newFileName.Substring(0, newFileName.LastIndexOf(StringTable.Get(0)))+StringTable.Get(0) + newName;
                ((CloudSFTP.CloudProviderSFTP)CloudProvider).GetFtpClient().RenameFile(Id, newFileName);
                Name = newName;
                Id = newFileName;

                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool Touch(DateTime CreationTime,DateTime ModificationTime)
        {
            try
            {
                ((CloudSFTP.CloudProviderSFTP)CloudProvider).GetFtpClient().SetLastWriteTimeUtc(Id, ModificationTime);

                return true;
            }
            catch
            {
                return false;
            }
        }

       

        public override bool Delete()
        {
            if (_Parent == null)
                return false;
            try
            {
                ((CloudSFTP.CloudProviderSFTP)CloudProvider).GetFtpClient().DeleteFile(Id);
                if (_Parent != null && _Parent.Files!=null)
                    _Parent.Files.Remove(this);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool Move(CloudClient.Model.ICloudFolder newParent)
        {
            if (_Parent == null)
                return false;

            if (newParent == Parent)
                return false;

            try
            {
                // The file keeps its Name under newParent.Id, and both parents' cached file lists
                // change only after the server rename succeeds.
                string newFileName = newParent.Id + StringTable.Get(0) + Name;
                ((CloudSFTP.CloudProviderSFTP)CloudProvider).GetFtpClient().RenameFile(Id, newFileName);
                Id = newFileName;

                if (_Parent != null && _Parent.Files != null)
                    _Parent.Files.Remove(this);

                _Parent = newParent;
                Parent_Id = newParent.Id;

                if (newParent.Files != null)
                    newParent.Files.Add(this);

                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool Copy(CloudClient.Model.ICloudFolder newParent)
        {
            // Builds a remote command from StringTable pieces around the source Id and target
            // folder Id; exit status 0 re-lists newParent and returns true, anything else throws
            // with the command's error output.
            Renci.SshNet.SshCommand sc = ((CloudSFTP.CloudProviderSFTP)CloudProvider).GetSshClient().RunCommand(StringTable.Get(6) + Id + StringTable.Get(18) + newParent.Id + StringTable.Get(28));

            bool cmdOK = sc.ExitStatus == 0;


            if (cmdOK)
            {
                newParent.Refresh();
                return cmdOK;
            }
          
            throw new Exception(sc.Error);
        }



       
        public override CloudClient.Model.IDownloader CreateDownloader(ref String errorDescription)
        {
            SftpDownloader iDownloader = new SftpDownloader(this);
            return iDownloader;
        }

        public override byte[] GetThumbnail()
        {
            return null;
        }

        public override void OpenInWebBrowser()
        {

        }

        public override string GetDownloadUrl()
        {
            return "";
        }

        public override string GetShareLink()
        {
            return "";
        }

        internal void SetFullPath()
        {
            // When called from SFTPCloudFolder.SetFullPath, the parent's Id has just been rebuilt
            // to end with the separator, so Name is appended without one.
            Parent_Id = Parent.Id;
            Id = Parent.Id + Name;
        }
    }

}
