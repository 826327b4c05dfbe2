using System;
using System.Net.FtpClient;
using CloudClient.Model;

namespace CloudFTP
{
    /// <summary>
    /// An FTP file. Its parent is loaded on demand and its Id is the full server path.
    /// The plain copy of the file class that CloudFTP.cs calls under a hidden name.
    /// </summary>
    class CloudFileFTP : ICloudFile
    {
        public CloudFileFTP(FtpListItem item, ICloudFolder parent)
        {
            _Parent = parent;

            Parent_Id = parent.Id;
            CloudProvider = parent.CloudProvider;

            LoadFromListItem(item);
        }

        public CloudFileFTP(FtpListItem item, CloudProviderFTP provider)
        {
            _Parent = null;

            CloudProvider = provider;
            LoadFromListItem(item);
        }

        public override string FullPath
        {
            get
            {
                // A file built without a parent gets one created from its parent path the first time
                // its full path is requested.
                if (_Parent == null && Parent_Id != null)
                {
                    _Parent = new CloudFolderFTP(Parent_Id, (CloudProviderFTP)CloudProvider);
                }
                if (_Parent == null)
                    return (Name != "/" ? Name : "");

                return _Parent.FullPath + "/" + Name;
            }
        }

        private void LoadFromListItem(FtpListItem item)
        {
            Name = item.Name;
            CreatedTime = item.Created;
            // If the server gives no modification time the creation time is used, and the reverse,
            // so neither stays at DateTime.MinValue when one is known.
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

        public override CloudResult Rename(string newName)
        {
            // A file with no parent cannot be changed; the operation reports false.
            if (_Parent == null)
                return false;

            try
            {
                string newID = Id;
                // Only the last path part is replaced: "/a/b.txt" renamed to "c.txt" becomes
                // "/a/c.txt".
                newID = newID.Substring(0, newID.LastIndexOf("/")) + "/" + newName;

                ((CloudProviderFTP)CloudProvider).GetFtpClient().Rename(Id, newID);

                // Local state is updated only after the server rename succeeds, so a failure
                // leaves the old name and Id.
                Name = newName;
                Id = newID;

                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override bool Touch(DateTime created, DateTime modified)
        {
            // MFMT is sent only if the server advertises it; otherwise the time is not set and
            // false is returned.
            if (((CloudProviderFTP)CloudProvider).GetFtpClient().HasFeature(FtpCapability.MFMT))
            {
                try
                {
                    // The format string has three "y", which for four-digit years still gives four
                    // digits.
                    FtpReply execResult = ((CloudProviderFTP)CloudProvider).GetFtpClient().Execute("MFMT {0} {1}", modified.ToString("yyyMMddHHmmss"), Id);
                    return execResult.Success;
                }
                catch
                {
                    return false;
                }
            }

            return false;
        }

        public override CloudResult Delete()
        {
            if (_Parent == null)
                return false;

            try
            {
                ((CloudProviderFTP)CloudProvider).GetFtpClient().DeleteFile(Id);

                if (_Parent != null && _Parent.Files != null)
                    _Parent.Files.Remove(this);

                return true;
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

            // Moving into the current parent is reported as false without contacting the server.
            if (destination == Parent)
                return false;

            try
            {
                String newID = destination.Id + "/" + Name;

                ((CloudProviderFTP)CloudProvider).GetFtpClient().Rename(Id, newID);

                Id = newID;

                if (_Parent != null && _Parent.Files != null)
                    _Parent.Files.Remove(this);

                _Parent = destination;

                Parent_Id = destination.Id;

                if (destination.Files != null)
                    destination.Files.Add(this);

                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override CloudResult Copy(ICloudFolder destination)
        {
            return false;
        }

        public override IDownloader CreateDownloader(ref string error)
        {
            return new CloudDownloaderFTP(this);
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

        internal void UpdatePath()
        {
            Parent_Id = Parent.Id;
            // Assumes the parent Id already ends with "/", as the folder's update sets it.
            Id = Parent.Id + Name;
        }
    }
}
