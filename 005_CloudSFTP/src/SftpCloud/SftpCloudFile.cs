using System;
using System.Runtime.CompilerServices;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using CloudClient.Model;
using CloudSFTP;
using Downloads;
using SftpFolders;

namespace SftpCloud
{
	/// <summary>
	/// The SFTP file, built instead of SftpCloud.SftpCloudFile.cs, which hides the strings of its
	/// FullPath, Rename, Move and Copy: those four members here are the plain copy of this class
	/// (the program files hold it under another name), the rest is that file's plain code.
	/// </summary>
	internal class SftpCloudFile : ICloudFile
	{
		private byte[] thumbnailData;

		public override string FullPath
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				if (_Parent == null && base.Parent_Id != null)
				{
					_Parent = new SftpFolder(base.Parent_Id, (CloudProviderSFTP)base.CloudProvider);
				}
				if (_Parent != null)
				{
					return Parent.FullPath + "/" + Name;
				}
				if (Name != "/")
				{
					return Name;
				}
				return "";
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SftpCloudFile(SftpFile file, ICloudFolder parent)
		{
			_Parent = parent;
			base.Parent_Id = parent.Id;
			base.CloudProvider = parent.CloudProvider;
			LoadFrom(file);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SftpCloudFile(SftpFile file, CloudProviderSFTP provider)
		{
			_Parent = null;
			base.CloudProvider = provider;
			LoadFrom(file);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadFrom(SftpFile file)
		{
			Name = file.Name;
			base.CreatedTime = file.LastWriteTimeUtc;
			base.UpdatedTime = file.LastWriteTimeUtc;
			base.Size = file.Length;
			base.Id = file.FullName;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override CloudResult Rename(string newName)
		{
			if (_Parent == null)
			{
				return false;
			}
			try
			{
				string newId = base.Id;
				newId = newId.Substring(0, newId.LastIndexOf("/")) + "/" + newName;
				((CloudProviderSFTP)base.CloudProvider).GetFtpClient().RenameFile(base.Id, newId);
				base.Name = newName;
				base.Id = newId;
				return true;
			}
			catch (Exception ex)
			{
				return new CloudResultError(ex.Message);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Touch(DateTime newCreatedTime, DateTime newUpdatedTime)
		{
			try
			{
				((CloudProviderSFTP)base.CloudProvider).GetFtpClient().SetLastWriteTimeUtc(base.Id, newUpdatedTime);
				return true;
			}
			catch
			{
				return false;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override CloudResult Delete()
		{
			if (_Parent == null)
			{
				return false;
			}
			try
			{
				((CloudProviderSFTP)base.CloudProvider).GetFtpClient().DeleteFile(base.Id);
				if (_Parent != null && _Parent.Files != null)
				{
					_Parent.Files.Remove(this);
				}
				return true;
			}
			catch (Exception ex)
			{
				return new CloudResultError(ex.Message);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override CloudResult Move(ICloudFolder folder)
		{
			if (_Parent == null)
			{
				return false;
			}
			if (object.ReferenceEquals(folder, Parent))
			{
				return false;
			}
			try
			{
				string newId = folder.Id + "/" + Name;
				((CloudProviderSFTP)base.CloudProvider).GetFtpClient().RenameFile(base.Id, newId);
				base.Id = newId;
				if (_Parent != null && _Parent.Files != null)
				{
					_Parent.Files.Remove(this);
				}
				_Parent = folder;
				base.Parent_Id = folder.Id;
				if (folder.Files != null)
				{
					folder.Files.Add(this);
				}
				return true;
			}
			catch (Exception ex)
			{
				return new CloudResultError(ex.Message);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override CloudResult Copy(ICloudFolder folder)
		{
			SshCommand command = ((CloudProviderSFTP)base.CloudProvider).GetSshClient().RunCommand("cp " + QuoteShellArgument(base.Id) + " " + QuoteShellArgument(folder.Id));
			bool success = command.ExitStatus == 0;
			if (success)
			{
				folder.Refresh();
			}
			else
			{
				throw new Exception(command.Error);
			}
			return success;
		}

		private static string QuoteShellArgument(string value)
		{
			// Wraps the value in single quotes and replaces each embedded quote with '\''. For
			// example, it's becomes 'it'\''s', and null becomes ''.
			return "'" + (value ?? "").Replace("'", "'\\''") + "'";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IDownloader CreateDownloader(ref string specialFileName)
		{
			return new SftpDownloader(this);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override byte[] GetThumbnail()
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void OpenInWebBrowser()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string GetDownloadUrl()
		{
			return "";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string GetShareLink()
		{
			return "";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void UpdateIdFromParent()
		{
			base.Parent_Id = Parent.Id;
			base.Id = Parent.Id + base.Name;
		}
	}
}
