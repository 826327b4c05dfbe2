/*
 * Holds one network share's server, name, local path, type flags and remark, and derives from them
 * whether it is an ordinary user share, its UNC name and a DirectoryInfo for it. IsUserShare gates
 * GetDirectory and IsUnderSharePath, so device, IPC and printer shares give null or false there.
 */
using System;
using System.IO;
using CloudClient;

namespace Network.Shares
{
    internal class ShareInfo
	{
		public ShareInfo(string server, string shareName, string path, ShareType shareType, string remark)
		{
			// A share typed exactly Special and named "IPC$" also gets the IPC flag, so
			// IsUserShare rejects it.
			if (ShareType.Special == shareType && "IPC$" == shareName)
			{
				shareType |= ShareType.IPC;
			}
			this.server = server;
			this.shareName = shareName;
			this.path = path;
			this.shareType = shareType;
			this.remark = remark;
		}

		public string Server
		{
			get
			{
				return this.server;
			}
		}

		public string GetShareName()
		{
			return this.shareName;
		}

		public string Path
		{
			get
			{
				return this.path;
			}
		}

		public ShareType GetShareType()
		{
			return this.shareType;
		}

		public string GetRemark()
		{
			return this.remark;
		}

		/// <summary>
		/// Device, IPC and printer flags exclude a share, and one without the Special flag counts.
		/// A Special share counts only when Special is its sole flag and its name is non-empty.
		/// </summary>
		public bool IsUserShare()
		{
			bool result;
			if ((this.shareType & ShareType.Device) != (ShareType)0)
			{
				result = false;
			}
			else if ((this.shareType & ShareType.IPC) != (ShareType)0)
			{
				result = false;
			}
			else if ((this.shareType & ShareType.Printer) != (ShareType)0)
			{
				result = false;
			}
			else if ((this.shareType & ShareType.Special) == (ShareType)0)
			{
				result = true;
			}
			else if (ShareType.Special == this.shareType && this.shareName != null && this.shareName.Length != 0)
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		public DirectoryInfo GetDirectory()
		{
			DirectoryInfo result;
			if (this.IsUserShare())
			{
				if (this.server != null && this.server.Length != 0)
				{
					result = new DirectoryInfo(this.ToString());
				}
				else if (this.path != null && this.path.Length != 0)
				{
					result = new DirectoryInfo(this.path);
				}
				else
				{
					result = new DirectoryInfo(this.ToString());
				}
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Builds the UNC name \\server\share, using the local machine name when server is null or
		/// empty.
		/// </summary>
		public override string ToString()
		{
			string result;
			if (this.server != null && this.server.Length != 0)
			{
				result = string.Format("\\\\{0}\\{1}", this.server, this.shareName);
			}
			else
			{
				result = string.Format("\\\\{0}\\{1}", Environment.MachineName, this.shareName);
			}
			return result;
		}

		/// <summary>
		/// Compares filePath with the share path by prefix, ignoring case; a null or empty filePath
		/// counts as inside any user share.
		/// </summary>
		public bool IsUnderSharePath(string filePath)
		{
			bool result;
			if (!this.IsUserShare())
			{
				result = false;
			}
			else
			{
				result = (filePath == null || filePath.Length == 0 || filePath.ToLower().StartsWith(this.path.ToLower()));
			}
			return result;
		}

		private string server;

		private string shareName;

		private string path;

		private ShareType shareType;

		private string remark;
	}

}
