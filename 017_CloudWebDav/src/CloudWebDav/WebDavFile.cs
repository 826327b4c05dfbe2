/*
 * Represents one file on a WebDAV server, built from an XML response node. ParseNode fills Id,
 * Parent_Id, Name, Size and the times, reading element names and namespaces from the string table.
 * Rename, Delete, Move and Copy each send one authenticated WebClient request to the provider's
 * server plus the id. Local state changes only after that call returns, and thumbnails and share
 * links come from the owning CloudProviderWebDav.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using CloudClient.Export;
using CloudClient.Model;
using ProtectedStrings;
using RuntimeProtection;


namespace CloudWebDav
{
	internal class WebDavFile : CloudClient.Model.ICloudFile
	{
		/// <summary>
		/// Cached thumbnail bytes. Null means not fetched yet, so a null result from the provider
		/// is requested again on the next call.
		/// </summary>
		private byte[] _thumbnail;


		/// <summary>
		/// The Parent_Id set here is overwritten by ParseNode whenever the string table is ready,
		/// so it survives only when parsing is skipped.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public WebDavFile(XmlNode node, ICloudFolder parent)
		{
			Guard.Initialize();
			this._Parent = parent;
			this.Parent_Id = parent.Id;
			this.CloudProvider = parent.CloudProvider;
			this.ParseNode(node);
		}

		/// <summary>
		/// With no parent reference, Rename, Delete, Move and Copy return false until FullPath
		/// builds a parent from Parent_Id.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public WebDavFile(XmlNode node, CloudProviderWebDav provider)
		{
			Guard.Initialize();
			this._Parent = null;
			this.CloudProvider = provider;
			this.ParseNode(node);
		}

		public override string FullPath
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				if (this._Parent == null && this.Parent_Id != null)
				{
					// Reading FullPath creates the parent folder lazily, which also satisfies the
					// _Parent check in the write operations.
					this._Parent = new WebDavFolder(this.Parent_Id, (CloudProviderWebDav)this.CloudProvider);
				}
				if (this._Parent != null)
				{
					return ((IFileSystemItem)this._Parent).FullPath + StringTable.Get(10) + this.Name;
				}
				// Without a parent the name is the whole path, except that a name equal to table
				// entry 10 gives an empty string.
				if (this.Name != StringTable.Get(10))
				{
					return this.Name;
				}
				return "";
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void ParseNode(XmlNode node)
		{
			// When entry 0 is not ready, nothing is parsed and every field keeps its earlier
			// value.
			if (StringTable.IsReady(0))
			{
				XmlNamespaceManager namespaceManager = new XmlNamespaceManager(node.OwnerDocument.NameTable);
				namespaceManager.AddNamespace(StringTable.Get(16), StringTable.Get(22));
				XmlNode hrefNode = node.SelectSingleNode(StringTable.Get(34), namespaceManager);
				// The node must contain the element named by entry 34; the provider turns that
				// element's text into the id.
				this.Id = ((CloudProviderWebDav)this.CloudProvider).GetIdFromHref(hrefNode.InnerText);
				if (this.Id == StringTable.Get(10))
				{
					this.Parent_Id = null;
				}
				else
				{
					// Parent_Id is the id cut before the last occurrence of entry 10. An id equal
					// to entry 10 has no parent.
					this.Parent_Id = this.Id.Substring(0, this.Id.LastIndexOf(StringTable.Get(10)));
				}
				XmlNode nameNode = node.SelectSingleNode(StringTable.Get(50), namespaceManager);
				if (((CloudProviderWebDav)this.CloudProvider).UseIdForName || nameNode == null || string.IsNullOrEmpty(nameNode.InnerText))
				{
					if (this.Id.Contains(StringTable.Get(10)))
					{
						// Takes the text after the last '/'. For example, an id ending in
						// "/a%2520b.txt" gives "a%20b.txt", which the second decode below turns
						// into "a b.txt".
						this.Name = HttpUtility.UrlDecode(this.Id.Substring(this.Id.LastIndexOf('/') + 1));
					}
				}
				else
				{
					this.Name = nameNode.InnerText;
				}
				this.Name = HttpUtility.UrlDecode(this.Name);
				XmlNode sizeNode = node.SelectSingleNode(StringTable.Get(86), namespaceManager);
				if (sizeNode != null)
				{
					string sizeText = sizeNode.InnerText;
					long size;
					// A size that fails to parse leaves 0.
					long.TryParse(sizeText, out size);
					this.Size = size;
				}
				XmlNode dateNode = node.SelectSingleNode(StringTable.Get(132), namespaceManager);
				string dateText = dateNode != null ? dateNode.InnerText : null;
				DateTime date;
				// A missing or unparsable date yields DateTime.MinValue, which is stored as both
				// the created and the updated time.
				DateTime.TryParse(dateText, null, System.Globalization.DateTimeStyles.RoundtripKind, out date);
				this.CreatedTime = date;
				this.UpdatedTime = date;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override bool Rename(string newName)
		{
			if (this._Parent == null)
			{
				return false;
			}
			using (WebClient wc = new WebClient())
			{
				try
				{
					// The new id keeps everything before the last entry-10 separator, then adds
					// entry 10 and the URL-escaped new name.
					string text = this.Id.Substring(0, this.Id.LastIndexOf(StringTable.Get(10))) + StringTable.Get(10) + Uri.EscapeUriString(newName);
					// This is a process-wide setting, so it also applies to later requests made
					// elsewhere in the program.
					ServicePointManager.Expect100Continue = false;
					wc.Credentials = ((CloudProviderWebDav)this.CloudProvider).GetCredentials();
					wc.Headers.Add(StringTable.Get(174), ((CloudProviderWebDav)this.CloudProvider).GetDestinationBase() + text);
					wc.Headers.Add(StringTable.Get(200), StringTable.Get(216));
					wc.Headers.Add(StringTable.Get(226), StringTable.Get(248));
					wc.UploadString(((CloudProviderWebDav)this.CloudProvider).Server + this.Id, StringTable.Get(254), "");
					// Name and Id change only after UploadString returns; an exception leaves them
					// untouched and the method returns false.
					this.Name = newName;
					this.Id = text;
					return true;
				}
				catch
				{
					return false;
				}
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override bool Touch(DateTime createdTime, DateTime modifiedTime)
		{
			// Timestamps cannot be changed through this class.
			return false;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override bool Delete()
		{
			if (this._Parent == null)
			{
				return false;
			}
			WebClient wc = new WebClient();
			try
			{
				ServicePointManager.Expect100Continue = false;
				wc.Credentials = ((CloudProviderWebDav)this.CloudProvider).GetCredentials();
				wc.Headers.Add(StringTable.Get(200), StringTable.Get(216));
				wc.UploadString(((CloudProviderWebDav)this.CloudProvider).Server + this.Id, StringTable.Get(266), "");
				// The file is dropped from the parent's cached list only after the server call has
				// succeeded.
				if (this._Parent != null && this._Parent.Files != null)
				{
					this._Parent.Files.Remove(this);
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override bool Move(ICloudFolder folder)
		{
			if (this._Parent == null)
			{
				return false;
			}
			// This is a reference comparison, so only the same folder instance is rejected.
			if ((object)folder == this.Parent)
			{
				return false;
			}
			using (WebClient wc = new WebClient())
			{
				try
				{
					// The target id is the folder id and the escaped name joined directly, with
					// nothing inserted between them.
					string text = folder.Id + Uri.EscapeUriString(this.Name);
					ServicePointManager.Expect100Continue = false;
					wc.Credentials = ((CloudProviderWebDav)this.CloudProvider).GetCredentials();
					wc.Headers.Add(StringTable.Get(174), ((CloudProviderWebDav)this.CloudProvider).GetDestinationBase() + text);
					wc.Headers.Add(StringTable.Get(200), StringTable.Get(216));
					wc.Headers.Add(StringTable.Get(226), StringTable.Get(248));
					wc.UploadString(((CloudProviderWebDav)this.CloudProvider).Server + this.Id, StringTable.Get(254), "");
					this.Id = text;
					// After the server accepts the move, the file is removed from the old folder's
					// list, pointed at the new folder, and added to that folder's list if it is
					// loaded.
					if (this._Parent != null && this._Parent.Files != null)
					{
						this._Parent.Files.Remove(this);
					}
					this._Parent = folder;
					this.Parent_Id = folder.Id;
					if (folder.Files != null)
					{
						folder.Files.Add(this);
					}
					return true;
				}
				catch
				{
					return false;
				}
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override bool Copy(ICloudFolder folder)
		{
			try
			{
				// The guards sit inside the try, so every failure returns false.
				if (this._Parent == null)
				{
					return false;
				}
				if ((object)folder == this.Parent)
				{
					return false;
				}
				using (WebClient wc = new WebClient())
				{
					string text = folder.Id + Uri.EscapeUriString(this.Name);
					ServicePointManager.Expect100Continue = false;
					wc.Credentials = ((CloudProviderWebDav)this.CloudProvider).GetCredentials();
					wc.Headers.Add(StringTable.Get(174), ((CloudProviderWebDav)this.CloudProvider).GetDestinationBase() + text);
					wc.Headers.Add(StringTable.Get(200), StringTable.Get(216));
					wc.Headers.Add(StringTable.Get(226), StringTable.Get(248));
					wc.UploadString(((CloudProviderWebDav)this.CloudProvider).Server + this.Id, StringTable.Get(282), "");
					// No local object is created for the copy; the target folder's Refresh is left
					// to pick it up, and this file keeps its own id and parent.
					folder.Refresh();
					return true;
				}
			}
			catch
			{
				return false;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override IDownloader CreateDownloader(ref string url)
		{
			// The url argument is left unchanged; the downloader takes the server and credentials
			// from this file's provider when it starts.
			WebDavDownloader downloader = new WebDavDownloader(this);
			return downloader;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override byte[] GetThumbnail()
		{
			if (this._thumbnail == null)
			{
				this._thumbnail = ((CloudProviderWebDav)this.CloudProvider).GetThumbnail(this);
			}
			return this._thumbnail;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override void OpenInWebBrowser()
		{
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override string GetDownloadUrl()
		{
			// No direct URL is offered, just as OpenInWebBrowser does nothing.
			return "";
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override string GetShareLink()
		{
			return ((CloudProviderWebDav)this.CloudProvider).GetSharedLink(this);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal void UpdateIdFromParent()
		{
			// Parent must be set. The name is appended unescaped, straight after the parent id.
			this.Parent_Id = this.Parent.Id;
			this.Id = this.Parent.Id + this.Name;
		}

	}
}
