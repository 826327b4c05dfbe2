/*
 * Represents one pCloud folder as a node in the client's folder tree and keeps it in step with the
 * server. Folders are built from an id (loaded at once or deferred), from a JSON item with a
 * parent, or from a JSON item with only a provider. LoadFolder fetches the folder, ApplyProperties
 * copies its fields, and BuildFromJson replaces the child folder and file lists. Rename, Move,
 * CreateSubfolder and Delete each send a request through the provider, then patch the cached
 * parent and child lists so the tree matches without a reload. Refresh and CreateUploader lock on
 * the instance around reloading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CloudClient.Model;
using System.Web.Script.Serialization;
using System.Web;
using System.Windows.Forms;
using CloudClient.Export;


namespace CloudPCloud
{



	internal class CloudFolderPCloud : CloudClient.Model.ICloudFolder
	{


		private string _rootPath;

		private List<CloudClient.Model.ICloudFile> _files;

		/// <summary>
		/// Holds the last dictionary passed to ApplyProperties; it stays null for folders made with
		/// the id-and-path constructor, which never applies properties.
		/// </summary>
		private Dictionary<string, object> _properties;




		/// <summary>
		/// Makes no request; only the id and path are stored, and the name stays unset until a
		/// later load.
		/// </summary>
		public CloudFolderPCloud(string id, string path, CloudPCloud.CloudProviderPCloud provider)
		{
			_Parent = null;
			base.CloudProvider = provider;
			base.Id = id;
			_rootPath = path;
		}




		/// <summary>
		/// Loads the folder from the server during construction, so any request or parse error is
		/// thrown to the caller.
		/// </summary>
		public CloudFolderPCloud(string id, CloudPCloud.CloudProviderPCloud provider)
		{
			_Parent = null;
			base.CloudProvider = provider;
			base.Id = id;
			LoadFolder();
		}




		public CloudFolderPCloud(Dictionary<string, object> properties, CloudClient.Model.ICloudFolder parent)
		{
			_Parent = parent;
			base.Parent_Id = parent.Id;
			// Takes the provider from the parent, so the parent must be a CloudFolderPCloud or the
			// cast throws.
			base.CloudProvider = ((CloudFolderPCloud)(object)parent).CloudProvider;
			ApplyProperties(properties);
		}




		public CloudFolderPCloud(Dictionary<string, object> properties, CloudPCloud.CloudProviderPCloud provider)
		{
			_Parent = null;
			base.CloudProvider = provider;
			ApplyProperties(properties);
		}




		/// <summary>
		/// Builds the path by walking up the parents, loading a missing parent by id on first use
		/// (one request per level). Because the root's name is stored as "", a child "docs" of the
		/// root gives "" + "/" + "docs" = "/docs".
		/// </summary>
		public override string FullPath
		{
			get
			{
				if (_Parent == null && base.Parent_Id != null)
				{
					_Parent = new CloudFolderPCloud(base.Parent_Id, (CloudPCloud.CloudProviderPCloud)base.CloudProvider);
				}

				if (_Parent != null)
				{
					return _Parent.FullPath + "/" + base.Name;
				}
				else
				{
					return base.Name;
				}
			}
		}




		/// <summary>
		/// Requires the "Name" and "id" keys; a missing one throws KeyNotFoundException.
		/// </summary>
		private void ApplyProperties(Dictionary<string, object> properties)
		{
			_properties = properties;

			base.Name = (string)properties["Name"];

			if (base.Name == "/")
			{
				base.Name = "";
			}

			base.Id = Convert.ToString(properties["id"]);

			if (properties.ContainsKey("parentid") && properties["parentid"] != null)
			{
				base.Parent_Id = Convert.ToString(properties["parentid"]);
			}
			else
			{
				base.Parent_Id = null;
			}

			// Dates are set only when both keys are present; a value that fails to parse leaves
			// DateTime.MinValue.
			if (properties.ContainsKey("modifydate") && properties.ContainsKey("createdate"))
			{
				DateTime parsed;
				DateTime.TryParse((string)properties["modifydate"], null, System.Globalization.DateTimeStyles.RoundtripKind, out parsed);
				base.UpdatedTime = parsed;

				DateTime.TryParse((string)properties["createdate"], null, System.Globalization.DateTimeStyles.RoundtripKind, out parsed);
				base.CreatedTime = parsed;
			}

			// A value that is not a whole number makes long.Parse throw.
			if (properties.ContainsKey("fileSize"))
			{
				base.Size = long.Parse(properties["fileSize"].ToString());
			}
		}




		private void LoadFolder()
		{
			string response = "";

			try
			{
				// Sends the request through the provider with the folder id after the "/0/"
				// prefix; the folder's own fields come from "data", its children from
				// "data.items".
				response = ((CloudPCloud.CloudProviderPCloud)base.CloudProvider).NPOEBENLEBFKABJIDKFCNFJLADGHFAHFCFBC("POST", "method/folder/get?perpage=1000000&id=/0/" + base.Id);

				JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
				Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(response);
				Dictionary<string, object> data = (Dictionary<string, object>)result["data"];

				ApplyProperties(data);

				ArrayList items = (ArrayList)data["items"];

				BuildFromJson(items);
			}
			catch (System.Exception)
			{
				// Rethrows unchanged so that Refresh can log the failure and return false.
				throw;
			}
		}




		/// <summary>
		/// Fills local lists first and hands them to the base only after every item is read, so a
		/// bad item leaves the earlier children untouched and the method returns false.
		/// </summary>
		private bool BuildFromJson(ArrayList itemList)
		{
			try
			{
				List<CloudClient.Model.ICloudFolder> subDirList = new List<CloudClient.Model.ICloudFolder>();
				List<CloudClient.Model.ICloudFile> fileList = new List<CloudClient.Model.ICloudFile>();
				foreach (Dictionary<string, object> json in itemList)
				{
					// Any "object" value other than "folder" is treated as a file.
					bool isFolder = Convert.ToString(json["object"]) == "folder";

					if (isFolder)
					{
						CloudFolderPCloud folder = new CloudFolderPCloud(json, this);
						subDirList.Add(folder);
					}
					else
					{
						ICAEIJMLLKJHNBCDOLAALDOOBNLEAANBCGMD file = new ICAEIJMLLKJHNBCDOLAALDOOBNLEAANBCGMD(json, this);
						fileList.Add(file);
					}
				}

				base.SetSubDirectories(subDirList);
				base.SetFiles(fileList);
			}
			catch (System.Exception)
			{
				Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.High, "Exception in CloudFolder.BuildValueFromJson: " + (base.Name != null ? base.Name : ""));
				return false;
			}

			return true;
		}




		public override bool Refresh()
		{
			try
			{
				// Locks on the instance so a reload does not overlap the one in CreateUploader.
				lock (this)
				{
					LoadFolder();
				}
			}
			catch (System.Exception)
			{
				Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.High, "Exception in CloudFolder.Refresh: " + (base.Name != null ? base.Name : ""));
				return false;
			}

			return true;
		}




		public override bool Rename(string newName)
		{
			// A folder with no parent, such as the root, is refused before any request.
			if (_Parent == null)
			{
				return false;
			}

			try
			{
				// Sends the id and the URL-encoded new name, then reapplies whatever "data" comes
				// back; any exception, including a missing "data" key, gives false.
				string request = "method/folder/get?perpage=1000000&id=/0/" + base.Id + "&name=" + HttpUtility.UrlEncode(newName);

				string response = ((CloudPCloud.CloudProviderPCloud)base.CloudProvider).NPOEBENLEBFKABJIDKFCNFJLADGHFAHFCFBC("POST", request);

				JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
				Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(response);
				Dictionary<string, object> data = (Dictionary<string, object>)result["data"];

				ApplyProperties(data);

				return true;
			}
			catch
			{
				return false;
			}
		}




		public override bool Move(CloudClient.Model.ICloudFolder target)
		{
			if (_Parent == null)
			{
				return false;
			}

			// Compares by reference, so moving to a different object for the same parent folder is
			// not refused here.
			if (target == base.Parent)
			{
				return false;
			}

			try
			{
				string request = "method/folder/get?perpage=1000000&id=/0/" + base.Id + "&parentid=" + target.Id;

				string response = ((CloudPCloud.CloudProviderPCloud)base.CloudProvider).NPOEBENLEBFKABJIDKFCNFJLADGHFAHFCFBC("POST", request);

				JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
				Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(response);
				Dictionary<string, object> data = (Dictionary<string, object>)result["data"];

				ApplyProperties(data);

				// Updates the cached trees on both sides, touching only lists that are already
				// loaded.
				if (_Parent != null && _Parent.SubDirectories != null)
				{
					_Parent.SubDirectories.Remove((CloudClient.Model.ICloudFolder)this);
				}
				_Parent = target;
				if (target.SubDirectories != null)
				{
					target.SubDirectories.Add((CloudClient.Model.ICloudFolder)this);
				}

				return true;
			}
			catch
			{
				return false;
			}
		}




		public override bool CreateSubfolder(string name)
		{
			// An existing subfolder with that name counts as success, and no request is sent.
			if (base.GetSubfolderByName(name) != null)
			{
				return true;
			}

			try
			{
				string request = "method/folder/get?perpage=1000000&id=/0/" + base.Id + "&name=" + HttpUtility.UrlEncode(name);

				string response = ((CloudPCloud.CloudProviderPCloud)base.CloudProvider).NPOEBENLEBFKABJIDKFCNFJLADGHFAHFCFBC("POST", request);

				JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
				Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(response);
				// Only a "status" of "success" goes on to build the new child from "data".
				if (Convert.ToString(result["status"]) != "success")
				{
					return false;
				}

				result = (Dictionary<string, object>)result["data"];
				CloudFolderPCloud newFolder = new CloudFolderPCloud(result, (CloudClient.Model.ICloudFolder)this);

				base.SubDirectories.Add((CloudClient.Model.ICloudFolder)newFolder);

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
			{
				return false;
			}

			try
			{
				string request = "method/folder/get?perpage=1000000&id=/0/" + base.Id;

				string response = ((CloudPCloud.CloudProviderPCloud)base.CloudProvider).NPOEBENLEBFKABJIDKFCNFJLADGHFAHFCFBC("POST", request);

				// Any response containing the text "success" anywhere is taken as success.
				if (!response.Contains("success"))
				{
					return false;
				}

				if (_Parent != null && _Parent.SubDirectories != null)
				{
					_Parent.SubDirectories.Remove((CloudClient.Model.ICloudFolder)this);
				}

				return true;
			}
			catch
			{
				return false;
			}
		}




		internal bool HasSubfolder(string name)
		{
			CloudClient.Model.ICloudFolder folder = base.GetSubfolderByName(name);

			return folder != null;
		}




		internal bool HasFile(string name)
		{
			CloudClient.Model.ICloudFile file = base.GetFileByName(name);

			return file != null;
		}




		/// <summary>
		/// Copies recursively. The target is cast to CloudFolderPCloud, so any other folder type
		/// throws and the method returns false.
		/// </summary>
		public override bool Copy(CloudClient.Model.ICloudFolder target)
		{
			try
			{
				if (_Parent == null)
				{
					return false;
				}

				if (target == base.Parent)
				{
					return false;
				}

				if (base.Files == null || base.SubDirectories == null)
				{
					Refresh();
				}

				// Creates a subfolder of the same name in the target only when it is missing, then
				// looks it up again to copy into.
				if (!((CloudFolderPCloud)target).HasSubfolder(base.Name))
				{
					target.CreateSubfolder(base.Name);
				}

				CloudClient.Model.ICloudFolder destination = ((CloudFolderPCloud)target).GetSubfolderByName(base.Name);

				// The result of each file copy is ignored; only subfolder copies affect the return
				// value.
				foreach (CloudClient.Model.ICloudFile file in base.Files)
				{
					file.Copy(destination);
				}
				{
					bool success = true;
					foreach (CloudFolderPCloud folder in base.SubDirectories)
					{
						// The && short-circuits, so after the first failed subfolder the later
						// ones are not copied.
						success = success && folder.Copy(destination);
					}
					return success;
				}
			}

			catch
			{
				return false;
			}
		}




		public override CloudClient.Model.IUploader CreateUploader(System.IO.Stream stream, string fileName, long size, DateTime modified, DateTime created, string alternateHash = "")
		{
			lock (this)
			{
				// Loads the file list first so the uploader works against current children; if the
				// load fails, null is returned instead of an uploader.
				if (base.Files == null)
				{
					if (!Refresh())
					{
						return null;
					}
				}
			}

			IKCEMIALHCJCLCCACCMNFKDKOEANBJKOEFJA creater = new IKCEMIALHCJCLCCACCMNFKDKOEANBJKOEFJA(this, stream, fileName, size, modified, created);

			return creater;
		}




		public override void OpenInWebBrowser()
		{
			try
			{
				string url = _properties["fileUrl"] as string;
				Uri uri;
				// Opens only absolute http or https URLs. Null properties, a missing "fileUrl" key
				// or a non-string value end silently.
				if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
				{
					return;
				}
				System.Diagnostics.Process.Start(uri.AbsoluteUri);
			}
			catch
			{

			}
		}




		public override string GetShareLink()
		{
			try
			{
				string request = "method/folder/get?perpage=1000000&id=/0/" + base.Id;

				string response = ((CloudPCloud.CloudProviderPCloud)base.CloudProvider).NPOEBENLEBFKABJIDKFCNFJLADGHFAHFCFBC("GET", request);

				JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
				Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(response);
				// Reads "link" from the top level of the response; a non-string value gives null,
				// while any exception gives the empty string below.
				string link = result["link"] as string;

				return link;
			}
			catch
			{

			}

			return "";
		}



	}
}
