using System;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using CloudClient.Model;
using CloudSFTP;
using Downloads;
using SftpFolders;

namespace SftpCloud {

    /// <summary>
    /// The SFTP file: the plain copy of this class, moved here from the program's filler
    /// (001 Renci/Instances/ApplicationInstance.cs) onto the shared model's and the part's names.
    /// The part's own copy (SftpCloud/SftpCloud.SftpCloudFile.cs) hides its strings.
    /// </summary>
    internal class SftpCloudFile : ICloudFile {
        /// <summary>
        /// Initializes a new instance of the <see cref="SftpCloudFile" /> class.
        /// </summary>
        /// <param name="file">The item.</param>
        /// <param name="parent">The parent.</param>
        public SftpCloudFile( SftpFile file, ICloudFolder parent ) {
            _Parent = parent;
            Parent_Id = parent.Id;

            CloudProvider = parent.CloudProvider;

            this.LoadFrom( file );
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SftpCloudFile"/> class.
        /// </summary>
        /// <param name="file">The item.</param>
        /// <param name="provider">The provider.</param>
        public SftpCloudFile( SftpFile file, CloudProviderSFTP provider ) {
            _Parent = null;
            this.CloudProvider = provider;

            this.LoadFrom( file );
        }

        /// <summary>
        /// Gets the full path.
        /// </summary>
        /// <value>
        /// The full path.
        /// </value>
        override public string FullPath { get {
            // The parent is built lazily, only when it is missing and Parent_Id has a value.
            if( _Parent == null && Parent_Id != null ) {
                _Parent = new SftpFolder( Parent_Id, ( CloudProviderSFTP )this.CloudProvider );
            }

            // The path is the parent path plus "/" plus the name. For example, a parent "/docs"
            // and the name "a.txt" give "/docs/a.txt". An item without a parent named "/" gives an
            // empty path.
            if( _Parent != null ) {
                return _Parent.FullPath + "/" + this.Name;
            } else if( this.Name != "/" ) {
                return this.Name;
            } else {
                return "";
            }
        } }

        private void LoadFrom( SftpFile file ) {
            this.Name = file.Name;

            CreatedTime = file.LastWriteTimeUtc;
            UpdatedTime = file.LastWriteTimeUtc;
            this.Size = file.Length;
            this.Id = file.FullName;
        }

        /// <summary>
        /// Renames the specified new name.
        /// </summary>
        /// <param name="newName">The new name.</param>
        /// <returns></returns>
        public override CloudResult Rename( string newName ) {
            if( _Parent != null ) {
                try {
                    string newPath = this.Id;
                    // Keeps the directory part of the Id and replaces the last segment. For
                    // example, "/a/b.txt" renamed to "c.txt" becomes "/a/c.txt". An Id with no "/"
                    // makes Substring throw, and that error is returned as an error item.
                    newPath = newPath.Substring( 0, newPath.LastIndexOf( "/" ) ) + "/" + newName;
                    ( ( CloudProviderSFTP )this.CloudProvider ).GetFtpClient().RenameFile( Id, newPath );

                    // Name and Id change only after the server rename succeeds.
                    this.Name = newName;
                    this.Id = newPath;
                    return true;
                } catch( Exception ex ) {
                    return new CloudResultError( ex.Message );
                }
            } else {
                // An item without a parent is never renamed.
                return false;
            }
        }

        public override bool Touch( DateTime created, DateTime modified ) {
            try {
                return false;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// Deletes this instance.
        /// </summary>
        /// <returns></returns>
        public override CloudResult Delete() {
            if( _Parent != null ) {
                try {
                    // Delete the remote item.
                    ( ( CloudProviderSFTP )this.CloudProvider ).GetFtpClient().DeleteFile( Id );

                    // Remove the item from the parent's file list.
                    if( _Parent != null && _Parent.Files != null ) {
                        _Parent.Files.Remove( this );
                    }

                    return true;

                } catch( Exception ex ) {
                    return new CloudResultError( ex.Message );
                }
            } else {
                return false;
            }
        }

        public override CloudResult Move( ICloudFolder destination ) {
            if( _Parent != null ) {

                // Does nothing in case of same value.
                if( destination == Parent ) {
                    return false;
                }

                try {
                    // The moved path is the destination Id plus "/" plus the name.
                    string newPath = destination.Id + "/" + Name;
                    ( ( CloudProviderSFTP )this.CloudProvider ).GetFtpClient().RenameFile( Id, newPath );
                    this.Id = newPath;

                    // Remove the item from the old parent's file list.
                    if( _Parent != null && _Parent.Files != null ) {
                        _Parent.Files.Remove( this );
                    }

                    // The parent links change only after the server move has succeeded.
                    _Parent = destination;
                    this.Parent_Id = destination.Id;

                    if( destination.Files != null ) {
                        destination.Files.Add( this );
                    }

                    return true;

                } catch( Exception ex ) {
                    return new CloudResultError( ex.Message );
                }
            } else {
                return false;
            }
        }

        /// <summary>
        /// Copies the specified destination.
        /// </summary>
        /// <param name="destination">The destination.</param>
        /// <returns></returns>
        public override CloudResult Copy( ICloudFolder destination ) {
            // Runs "cp" with both paths quoted as single shell arguments. Unlike Rename and
            // Delete, a failure here throws instead of returning an error item.
            SshCommand process = ( ( CloudProviderSFTP )this.CloudProvider ).GetSshClient().RunCommand( "cp " + QuoteShellArgument( this.Id ) + " " + QuoteShellArgument( destination.Id ) );
            bool copied = process.ExitStatus == 0;
            if( !copied ) {
                // A non-zero exit code is treated as failure, and the message comes from the
                // process error output.
                throw new Exception( process.Error );
            }
            // The destination is refreshed so its listing includes the copy.
            destination.Refresh();

            return copied;
        }

        /// <summary>
        /// Quotes a value as a single shell argument.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private static string QuoteShellArgument( string value ) {
            // Wraps the value in single quotes and replaces each embedded quote with '\''. For
            // example, it's becomes 'it'\''s', and null becomes ''.
            return "'" + ( value ?? "" ).Replace( "'", "'\\''" ) + "'";
        }

        /// <summary>
        /// Creates a stream object reader
        /// </summary>
        /// <returns></returns>
        public override IDownloader CreateDownloader( ref string error ) {
            // The part's own form: the chunked reader with its own time-out. The program's copy takes
            // it only under a download limit, else an asynchronous transfer resumed at an offset,
            // which the SSH.NET package's BeginDownloadFile does not take.
            return new SftpDownloader( this );
        }

        public override byte[] GetThumbnail() {

            return null;
        }

        public override void OpenInWebBrowser() {

        }

        public override string GetDownloadUrl() {
            // The program's copy asks a program helper (AuthenticationInterpreterListener) that the
            // files don't hold; the part's own form gives no URL.
            return "";
        }

        public override string GetShareLink() {
            return "";
        }

        internal void UpdateIdFromParent() {
            Parent_Id = Parent.Id;
            // The parent Id and the name are joined with no separator added.
            Id = Parent.Id + Name;
        }
    }
}
