/*
 * Represents a remote directory as an ICloudFolder whose Id is its absolute path on the server.
 * Refresh lists the directory through the provider's shared SFTP client and rebuilds the child
 * folder and file lists. Rename, Move, CreateSubfolder and Delete call the same client and then
 * patch the in-memory tree, and UpdateDescendantIds repairs the ids under a renamed or moved
 * folder. Copy instead runs a shell command through the provider's SSH client, and CreateUploader
 * hands file writes to SftpUploader.
 */
using System;
using System.Collections.Generic;

using CloudClient.Export;
using CloudClient.Model;
using CloudClient.Plugins;

using Renci.SshNet;
using Renci.SshNet.Sftp;

using CloudSFTP;

namespace SftpFolders
{
    class SftpFolder : ICloudFolder
    {
        /// <summary>
        /// Only the first constructor sets this field.
        /// </summary>
        string remotePath;

        ///////////////////////////////////////

        public SftpFolder(String id, string remote_path, CloudProviderSFTP cp)
        {
            _Parent = null;
            CloudProvider = cp;
            Id = id;
            remotePath = remote_path;
            if (Id == "/")
            {
                Parent_Id = null;
                Size = 0;
                CreatedTime = DateTime.Now;
                UpdatedTime = DateTime.Now;
                Name = "[root]";
            }
        }

        /// <summary>
        /// Lists the path immediately, so it talks to the server. FullPath uses it to rebuild a
        /// parent that is known only by its id.
        /// </summary>
        public SftpFolder(String id, CloudProviderSFTP cp)
        {
            _Parent = null;
            CloudProvider = cp;
            Id = id;
            Refresh();
        }

        /// <summary>
        /// Builds a child from a listing entry. The parent must be an SftpFolder, because the
        /// provider is read through a cast.
        /// </summary>
        public SftpFolder(SftpFile sf, ICloudFolder parent)
        {
            _Parent = parent;
            Parent_Id = parent.Id;
            CloudProvider = ((SftpFolder)parent).CloudProvider;
            analyzeSftpFile(sf);
        }

        /// <summary>
        /// Joins the names upward with "/". A folder "b" under "a" under the root from the first
        /// constructor gives "[root]/a/b".
        /// </summary>
        public override string FullPath
        {
            get
            {
                // A parent rebuilt here is cached in _Parent, so the listing runs only once.
                if (_Parent == null && Parent_Id != null)
                {
                    _Parent = new SftpFolder(Parent_Id, (CloudProviderSFTP)CloudProvider);
                }

                if (_Parent != null)
                    return _Parent.FullPath + "/" + Name;
                else if (Name == "/")
                    return "";
                else
                    return Name;
            }
        }

        /// <summary>
        /// Id is still unset when the third constructor calls this, so entries take the else
        /// branch. The creation time is filled with the last write time, since the listing provides
        /// only that.
        /// </summary>
        private void analyzeSftpFile(SftpFile sf)
        {
            if (Id == "/")
            {
                Parent_Id = null;
                Size = 0;
                CreatedTime = DateTime.Now;
                UpdatedTime = DateTime.Now;
                Name = "";
            }
            else
            {
                Name = sf.Name;
                CreatedTime = sf.LastWriteTimeUtc; 
                UpdatedTime = sf.LastWriteTimeUtc;
                Size = sf.Length;
                Id = sf.FullName;
            }
        }

        /// <summary>
        /// The lock serializes refreshes of the same folder. On any failure the error is logged,
        /// false is returned, and the previous lists are kept.
        /// </summary>
        public override bool Refresh()
        {
            try
            {
                lock (this)
                {
                    List<ICloudFile> f = new List<ICloudFile>();
                    List<ICloudFolder> e = new List<ICloudFolder>();
                    foreach (SftpFile file in ((CloudProviderSFTP)CloudProvider).GetFtpClient().ListDirectory(Id))
                    {
                        // Skips the self and parent entries so that folders never contain
                        // themselves or their parent.
                        if (file.Name == "." || file.Name == "..") continue;

                        if (file.IsDirectory)
                        {
                            SftpFolder newdir = new SftpFolder(file, this);
                            e.Add(newdir);
                        }
                        else
                        {
                            SftpCloud.SftpCloudFile nd = new SftpCloud.SftpCloudFile(file, this);
                            f.Add(nd);
                        }
                    }

                    SetSubDirectories(e);
                    SetFiles(f);
                }
            }
            catch
            {
                Log.Instance.DoLog(Log.LogImportance.High, "Error, SFTP Refreshing " + (Name != null ? Name : ""));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rebuilds ids downward from the parent with a trailing slash, e.g. parent "/a" or "/a/" and
        /// Name "b" give "/a/b/". Only children already loaded are updated.
        /// </summary>
        internal void UpdateDescendantIds()
        {
            // Recursion reaches every loaded level, because each child folder repeats this using
            // its own freshly computed id.
            Parent_Id = Parent.Id;
            Id = Parent.Id.TrimEnd('/') + "/" + Name + "/";

            if (Files != null)
            {
                foreach (ICloudFile f in Files)
                    ((SftpCloud.SftpCloudFile)f).UpdateIdFromParent();
            }
            if (SubDirectories != null)
            {
                foreach (ICloudFolder d in SubDirectories)
                    ((SftpFolder)d).UpdateDescendantIds();
            }
        }

        /// <summary>
        /// Strips the trailing slash and replaces the last segment, so Id "/a/b/" renamed to "c"
        /// goes to "/a/c" on the server and becomes "/a/c/" locally. A folder with no loaded parent
        /// returns false without calling the server.
        /// </summary>
        public override CloudResult Rename(string name)
        {
            try
            {
                if (_Parent == null) return false;
                string newpath = Id.TrimEnd('/');
                newpath = newpath.Substring(0, newpath.LastIndexOf("/")) + "/" + name;
                ((CloudProviderSFTP) CloudProvider).GetFtpClient().RenameFile(Id, newpath);
                Name = name;
                Id = newpath + "/";
                UpdateDescendantIds();
                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        /// <summary>
        /// Moving "b" into a parent with Id "/x" renames it on the server to "/x/b". The folder is
        /// then unlinked from its old parent's loaded list and added to the new one's. Finally
        /// UpdateDescendantIds turns the Id into "/x/b/".
        /// </summary>
        public override CloudResult Move(ICloudFolder new_parent)
        {
            if (_Parent == null) return false;
            if (new_parent == Parent) return false;
            try
            {
                string newpath = new_parent.Id + "/" + Name;
                ((CloudProviderSFTP)CloudProvider).GetFtpClient().RenameFile(Id, newpath);
                Id = newpath;
                if (_Parent != null && _Parent.SubDirectories != null)
                    _Parent.SubDirectories.Remove(this);
                _Parent = new_parent;
                Parent_Id = new_parent.Id;
                if (new_parent.SubDirectories != null)
                    new_parent.SubDirectories.Add(this);
                UpdateDescendantIds();
                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        /// <summary>
        /// A child that already exists counts as success. After creating the directory, Refresh
        /// reloads the list so the new folder appears. Any failure returns false.
        /// </summary>
        public override CloudResult CreateSubfolder(string foldername)
        {
            if (GetSubfolderByName(foldername) != null) return true; // it exists already, so is created :)

            try
            {
                string path = Id + "/" + foldername;
                ((CloudProviderSFTP)CloudProvider).GetFtpClient().CreateDirectory(path);
                Refresh();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Removes only this path, which DeleteRecursive has already emptied, and unlinks it from
        /// the parent's loaded list.
        /// </summary>
        void RecursiveDelete()
        {
            ((CloudProviderSFTP)CloudProvider).GetFtpClient().Delete(Id);
            if (_Parent != null && _Parent.SubDirectories != null)
                _Parent.SubDirectories.Remove(this);
        }

        public override CloudResult Delete()
        {
            if (_Parent == null) return false;
            try
            {
                return DeleteRecursive();
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        /// <summary>
        /// Refreshes to get the current listing, then deletes child folders depth first, then
        /// files, then this folder. A successful subfolder delete removes that subfolder from this
        /// list, so index 0 is always the next one and the count only limits the number of passes.
        /// The first failure returns false, and anything already deleted stays deleted.
        /// </summary>
        public bool DeleteRecursive()
        {
            try
            {
                Refresh();

                lock (SubDirectories)
                    for (int i = SubDirectories.Count; i > 0; i--)
                        if (!((SftpFolder)SubDirectories[0]).DeleteRecursive())
                            return false;

                lock (Files)
                    for (int i = Files.Count; i > 0; i--)
                        if (!(bool)Files[0].Delete())
                            return false;

                RecursiveDelete();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Wraps the value in single quotes and turns each embedded quote into '\'' so the shell
        /// keeps it literal. For example, a'b becomes 'a'\''b', and null becomes ''.
        /// </summary>
        static string ShellQuote(string value)
        {
            return "'" + (value ?? "").Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Runs cp -R on the server into the destination directory. A non-zero exit status throws
        /// with the command's error output. On success the destination is refreshed so the copy
        /// shows up.
        /// </summary>
        public override CloudResult Copy(ICloudFolder CopyDirectory)
        {
            SshCommand cmd = ((CloudProviderSFTP)CloudProvider).GetSshClient().RunCommand("cp -R " + ShellQuote(Id) + " " + ShellQuote(CopyDirectory.Id + "/"));
            bool ret = cmd.ExitStatus == 0;
            if (!ret)
                throw new Exception(cmd.Error);
            else
                CopyDirectory.Refresh();
            return ret;
        }

        /// <summary>
        /// Loads the file list first if it has never been loaded, and returns null if that load
        /// fails.
        /// </summary>
        public override CloudClient.Model.IUploader CreateUploader(System.IO.Stream fileStream, String fileName, long fileSize, DateTime updatedTime, DateTime createdTime, String sharelink = "")
        {
            lock (this)
            {
                if (Files == null)
                {
                    if (!Refresh())
                        return null;
                }
            }

            return new SftpUploads.SftpUploader(this, fileStream, fileName, fileSize, updatedTime, createdTime);
        }

        public override void OpenInWebBrowser()
        {
        }

        public override string GetShareLink()
        {
            return "";  // no sharing possible
        }
    }
}
