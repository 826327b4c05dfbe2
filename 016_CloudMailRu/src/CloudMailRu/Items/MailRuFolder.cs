/*
 * Represents one folder of the cloud storage and talks to the service through the shared provider,
 * whose access token and HTTP helpers every request uses. A folder is built either from an id,
 * after which Refresh fetches its JSON description, or from a property dictionary taken from a
 * parent's listing. LoadProperties derives Id, Parent_Id, Name and Size from that dictionary, and
 * LoadItems turns the listing into child folder and file objects. Operations that change the tree
 * POST to the API, then either reload the listing or patch the cached tree and rewrite ids with
 * UpdatePath.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Web;
using System.Web.Script.Serialization;
using CloudMailRu.Model;

namespace CloudMailRu.Items
{
	internal class MailRuFolder : CloudClient.Model.ICloudFolder
	{
		/// <summary>
		/// Set only by the first constructor; a later LoadProperties on the root appends it to the
		/// root's Name.
		/// </summary>
		private string _accountName;

		/// <summary>
		/// Raw property dictionary most recently passed to LoadProperties.
		/// </summary>
		private Dictionary<string, object> _properties;

		/// <summary>
		/// Makes no request, so Name and the child lists stay unset until Refresh is called.
		/// </summary>
		public MailRuFolder(string id, string accountName, CloudProviderMailRu provider)
		{
			_Parent = null;
			CloudProvider = provider;
			Id = id;
			_accountName = accountName;
		}

		/// <summary>
		/// Loads everything at once; if the request fails, the error is logged and only Id is set.
		/// </summary>
		public MailRuFolder(string id, CloudProviderMailRu provider)
		{
			_Parent = null;
			CloudProvider = provider;
			Id = id;
			Refresh();
		}

		/// <summary>
		/// Builds a child from one entry of a parent's listing; the parent must be a MailRuFolder
		/// or the cast throws. LoadProperties then recomputes Parent_Id from Id.
		/// </summary>
		public MailRuFolder(Dictionary<string, object> properties, CloudClient.Model.ICloudFolder parent)
		{
			_Parent = parent;
			Parent_Id = parent.Id;
			CloudProvider = ((MailRuFolder)parent).CloudProvider;
			LoadProperties(properties);
		}

		public MailRuFolder(Dictionary<string, object> properties, CloudProviderMailRu provider)
		{
			_Parent = null;
			CloudProvider = provider;
			LoadProperties(properties);
		}

		/// <summary>
		/// Builds the parent lazily from Parent_Id, which costs a Refresh request for each missing
		/// ancestor. Example: "/a/b" with Name "b" gives parent "/a", whose parent "" loads the
		/// root, so the result is rootName + "/a/b".
		/// </summary>
		public override string FullPath
		{
			get
			{
				if (_Parent == null && Parent_Id != null)
				{
					_Parent = new MailRuFolder(Parent_Id, (CloudProviderMailRu)CloudProvider);
				}
				if (_Parent != null)
				{
					return _Parent.FullPath + "/" + Name;
				}
				return Name;
			}
		}

		/// <summary>
		/// Example: id "/docs/report" gives Parent_Id "/docs", "/docs" gives "", and "/" becomes Id
		/// "" with Parent_Id null. An id containing no "/" makes LastIndexOf return -1, and
		/// Substring then throws.
		/// </summary>
		private void LoadProperties(Dictionary<string, object> properties)
		{
			_properties = properties;
			Name = (string)properties["name"];
			Id = (string)properties["id"];
			if (Id == "/")
			{
				Id = "";
				Name = "WebDAV";
				Parent_Id = null;
			}
			else
			{
				Parent_Id = Id.Substring(0, Id.LastIndexOf("/"));
			}
			if (properties.ContainsKey("size"))
			{
				// Goes through ToString because the deserializer may return the number as int or
				// long.
				Size = long.Parse(properties["size"].ToString());
			}
			// Top-level folders and the root take a display name: with an account name it is
			// decorated and the method returns; otherwise the provider's FindFolder result for the
			// same Id supplies it.
			if (Parent_Id == null || Parent_Id.Length == 0)
			{
				if (_accountName != null)
				{
					Name = Name + " - " + _accountName + " - https://cloud.mail.ru";
					return;
				}
				CloudClient.Model.ICloudFolder cloudFolder = ((CloudProviderMailRu)CloudProvider).FindFolder(Id);
				if (cloudFolder != null)
				{
					Name = cloudFolder.Name;
				}
			}
		}

		/// <summary>
		/// Uses this folder's own lists when none are passed. Any kind other than "folder" is
		/// treated as a file.
		/// </summary>
		private void AddItem(Dictionary<string, object> folderOrFile, List<CloudClient.Model.ICloudFolder> folders = null, List<CloudClient.Model.ICloudFile> files = null)
		{
			if (folders == null)
			{
				folders = SubDirectories;
			}
			if (files == null)
			{
				files = Files;
			}
			if ((string)folderOrFile["kind"] == "folder")
			{
				MailRuFolder folder = new MailRuFolder(folderOrFile, this);
				folders.Add(folder);
				return;
			}
			MailRuFile file = new MailRuFile(folderOrFile, this);
			files.Add(file);
		}

		/// <summary>
		/// Fills new lists and swaps them in at the end, so the cached contents are replaced as a
		/// whole. A body without "list" leaves both lists empty.
		/// </summary>
		private void LoadItems(Dictionary<string, object> body)
		{
			List<CloudClient.Model.ICloudFolder> folders = new List<CloudClient.Model.ICloudFolder>();
			List<CloudClient.Model.ICloudFile> files = new List<CloudClient.Model.ICloudFile>();
			if (!body.ContainsKey("list"))
			{
				SubDirectories = folders;
				Files = files;
				return;
			}
			// JavaScriptSerializer deserializes untyped JSON arrays as ArrayList and objects as
			// Dictionary<string, object>.
			foreach (object item in (ArrayList)body["list"])
			{
				Dictionary<string, object> folderOrFile = (Dictionary<string, object>)item;
				AddItem(folderOrFile, folders, files);
			}
			SetSubDirectories(folders);
			SetFiles(files);
		}

		/// <summary>
		/// The root's empty Id is sent as "/". Any exception, whether from the network, a missing
		/// "body" key or a cast, is logged and reported as false.
		/// </summary>
		public override bool Refresh()
		{
			string s = "";
			try
			{
				string url = string.Format("{0}/api/m1/folder?access_token={1}&home={2}", CloudProviderMailRu.ApiUrl, ((CloudProviderMailRu)CloudProvider).AccessToken, HttpUtility.UrlEncode((Id.Length == 0) ? "/" : Id));
				s = ((CloudProviderMailRu)CloudProvider).HttpGet(url);
				JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
				// Lifts the serializer's default length cap so large listings deserialize.
				javaScriptSerializer.MaxJsonLength = int.MaxValue;
				Dictionary<string, object> dictionary = javaScriptSerializer.Deserialize<Dictionary<string, object>>(s);
				Dictionary<string, object> body = dictionary["body"] as Dictionary<string, object>;
				LoadProperties(body);
				LoadItems(body);
			}
			catch
			{
				CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Error, "HTTP original folder error" + ((Name != null) ? Name : ""));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Rebuilds Id from the parent's Id and Name, then recurses through the cached files and
		/// subfolders. Example: parent "/new" and Name "b" give "/new/b", and a child "c" gives
		/// "/new/b/c". Parent must be set.
		/// </summary>
		internal void UpdatePath()
		{
			Parent_Id = Parent.Id;
			Id = Parent.Id + "/" + Name;
			if (Files != null)
			{
				foreach (MailRuFile file in Files)
				{
					file.UpdatePath();
				}
			}
			if (SubDirectories == null)
			{
				return;
			}
			foreach (MailRuFolder subDirectory in SubDirectories)
			{
				subDirectory.UpdatePath();
			}
		}

		/// <summary>
		/// Success is judged only by the response text containing "200"; the local Name and the ids
		/// beneath it change only then.
		/// </summary>
		public override CloudClient.Model.CloudResult Rename(string newName)
		{
			try
			{
				string body = string.Format("home={0}&conflict={1}&access_token={2}&external_domain={3}&name={4}", HttpUtility.UrlEncode(Id), 2, ((CloudProviderMailRu)CloudProvider).AccessToken, ((CloudProviderMailRu)CloudProvider).GetDomain(), HttpUtility.UrlEncode(newName));
				string url = string.Format("{0}/api/m1/file/rename", CloudProviderMailRu.ApiUrl);
				string s = "";
				string text = ((CloudProviderMailRu)CloudProvider).HttpPost(url, body, s);
				if (text.Contains("200"))
				{
					Name = newName;
					UpdatePath();
					return true;
				}
				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// This folder's state is not touched; the destination is reloaded so the copy appears in
		/// its listing.
		/// </summary>
		public override CloudClient.Model.CloudResult Copy(CloudClient.Model.ICloudFolder destination)
		{
			try
			{
				string body = string.Format("home={0}&conflict={1}&access_token={2}&external_domain={3}&folder={4}", HttpUtility.UrlEncode(Id), 2, ((CloudProviderMailRu)CloudProvider).AccessToken, ((CloudProviderMailRu)CloudProvider).GetDomain(), HttpUtility.UrlEncode((destination.Id.Length == 0) ? "/" : destination.Id));
				string url = string.Format("{0}/api/m1/file/{1}", CloudProviderMailRu.ApiUrl, "copy");
				string text = ((CloudProviderMailRu)CloudProvider).HttpPost(url, body, "");
				if (text.Contains("200"))
				{
					destination.Refresh();
					return true;
				}
				return false;
			}
			catch
			{
				return false;
			}
		}

		public override CloudClient.Model.CloudResult CreateSubfolder(string name)
		{
			// An existing subfolder of the same name counts as success and no request is sent.
			if (GetSubfolderByName(name) != null)
			{
				return true;
			}
			try
			{
				string s = HttpUtility.UrlEncode(Id + "/" + name);
				string postData = string.Format("\"home\": \"/{0}\",\"conflict\": \"{1}\",\"folder\": \"{2}\"", s, 2, ((CloudProviderMailRu)CloudProvider).AccessToken);
				string url = string.Format("{0}/api/m1/{1}/add", CloudProviderMailRu.ApiUrl, "folder");
				string text = ((CloudProviderMailRu)CloudProvider).HttpPost(url, postData, "");
				if (text.Contains("200"))
				{
					// Reloads this folder so the new subfolder appears in SubDirectories.
					Refresh();
					return true;
				}
				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Only builds the uploader; the transfer happens in MailRuUploader.
		/// </summary>
		public override CloudClient.Model.IUploader CreateUploader(Stream stream, string fileName, long length, DateTime creationTime, DateTime lastWriteTime, string extra = "")
		{
			MailRuUploader uploader = new MailRuUploader(this, stream, fileName, length, creationTime, lastWriteTime);
			return uploader;
		}

		public override CloudClient.Model.CloudResult Delete()
		{
			try
			{
				string body = string.Format("home=/{0}&conflict={1}&access_token={2}&external_domain={3}", HttpUtility.UrlEncode(Id), 2, ((CloudProviderMailRu)CloudProvider).AccessToken, ((CloudProviderMailRu)CloudProvider).GetDomain());
				string url = string.Format("{0}/api/m1/file/remove", CloudProviderMailRu.ApiUrl);
				string text = ((CloudProviderMailRu)CloudProvider).HttpPost(url, body, "");
				if (text.Contains("200"))
				{
					// The parent's reload drops this folder from its cached listing. Without a
					// parent, no cached state changes.
					if (Parent != null)
					{
						Parent.Refresh();
					}
					return true;
				}
				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Appends the response's "body" value to the public link prefix. Any failure yields an
		/// empty string.
		/// </summary>
		public override string GetShareLink()
		{
			try
			{
				string body = string.Format("home={0}&conflict={1}&access_token={2}&external_domain={3}&token={4}&weblink={5}", HttpUtility.UrlEncode(Id), 2, ((CloudProviderMailRu)CloudProvider).AccessToken, ((CloudProviderMailRu)CloudProvider).GetDomain(), ((CloudProviderMailRu)CloudProvider).GetDomain(), "id");
				string url = string.Format("{0}/api/m1/file/{1}", CloudProviderMailRu.ApiUrl, "publish");
				string value = ((CloudProviderMailRu)CloudProvider).HttpPost(url, body, "");
				JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
				javaScriptSerializer.MaxJsonLength = int.MaxValue;
				Dictionary<string, object> dictionary = javaScriptSerializer.Deserialize<Dictionary<string, object>>(value);
				return "https://cloud.mail.ru/public/" + (string)dictionary["body"];
			}
			catch
			{
				return "";
			}
		}

		public override CloudClient.Model.CloudResult Move(CloudClient.Model.ICloudFolder destination)
		{
			try
			{
				string body = string.Format("home={0}&conflict={1}&access_token={2}&external_domain={3}&folder={4}", HttpUtility.UrlEncode(Id), 2, ((CloudProviderMailRu)CloudProvider).AccessToken, ((CloudProviderMailRu)CloudProvider).GetDomain(), HttpUtility.UrlEncode((destination.Id.Length == 0) ? "/" : destination.Id));
				string url = string.Format("{0}/api/m1/file/{1}", CloudProviderMailRu.ApiUrl, "move");
				string text = ((CloudProviderMailRu)CloudProvider).HttpPost(url, body, "");
				// Patches the cached tree instead of fetching it again: removes this folder from
				// the old parent's list, adds it to the destination's list when that list is
				// loaded, then rewrites ids for the whole subtree.
				if (text.Contains("200"))
				{
					if (_Parent != null && _Parent.SubDirectories != null)
					{
						_Parent.SubDirectories.Remove(this);
					}
					_Parent = destination;
					if (destination.SubDirectories != null)
					{
						destination.SubDirectories.Add(this);
					}
					UpdatePath();
					return true;
				}
				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Opens the web interface at this folder's path and ignores any failure to start the
		/// browser.
		/// </summary>
		public override void OpenInWebBrowser()
		{
			try
			{
				Process.Start("https://cloud.mail.ru/home" + Id);
			}
			catch
			{
			}
		}
	}
}
