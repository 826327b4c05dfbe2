/*
 * Represents one trashed item, loaded from the same JSON as a disk file plus a folder flag taken
 * from type. Restore and Delete send trash requests through the provider and follow any returned
 * status link. Afterwards they remove the item from its parent's file list.
 */
using CloudClient.Export;
using CloudClient.Model;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

namespace RecycleItems
{
	class RecycleBinFile : CloudFiles.YandexCloudFile, RecycleBinItem
	{
		private bool _IsFolder;
		public bool IsFolder
		{
			get { return _IsFolder; }
			protected set { _IsFolder = value; }
		}

		/// <summary>
		/// Dictionary contructor.
		/// </summary>
		public RecycleBinFile(Dictionary<string, object> properties, ICloudProvider inCloudProvider, RecycleBin recycleBin)
			: base(properties, recycleBin)
		{ }

		protected override void _LoadFromDictionary(Dictionary<string, object> data)
		{
			base._LoadFromDictionary(data);
			// True only when type is exactly "dir".
			IsFolder = ((string)data["type"] == "dir");

		}

		/// <summary>
		/// Turns resource JSON into a disk folder or file, depending on type; any parse failure
		/// returns null.
		/// </summary>
		private ICloudItem DeleteRequest(string content)
		{
			try
			{
				var js = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
				var data = js.Deserialize<Dictionary<string, object>>(content);

				if ((string)data["type"] == "dir")
				{
					return new YandexDiskFolders.YandexFolder(data, CloudProvider as CloudYandex.CloudProviderYandex);
				}
				else
				{
					return new CloudFiles.YandexCloudFile(data, CloudProvider as CloudYandex.CloudProviderYandex);
				}
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Restores file/folder into original location.
		/// </summary>
		public CloudResult Restore()
		{
			try
			{
				String FileNewLocation = "";

				//Do request 
				CloudYandex.CloudProviderYandex yandex = (CloudYandex.CloudProviderYandex)CloudProvider;
				// PUT puts the item at Id back in its original place. If the reply has an href,
				// that link is fetched. A literal "null" body means the operation is still
				// pending, so it is polled. Any other body is parsed as the restored resource, and
				// its path is prefixed with the name of the disk root, Roots[0].
				string response = yandex.SendRequest("trash/resources/restore", "path=" + HttpUtility.UrlEncode(Id), "PUT");

				if (response.Length > 0)
				{
					var js = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
					var data = js.Deserialize<Dictionary<string, object>>(response);

					if (data.ContainsKey("href"))
					{
						string jsonResult = (string)data["href"];

						try
						{
							using (WebClient client = new WebClient())
							{
								client.Headers.Add("Authorization", "OAuth " + ((CloudYandex.CloudProviderYandex)CloudProvider).GetAccessToken());
								client.Encoding = Encoding.UTF8;
								response = client.DownloadString(jsonResult);

								if (response == "null")
								{
									((CloudYandex.CloudProviderYandex)CloudProvider).WaitForConfirmation(((string)data["href"]));
								}
								else
								{
									ICloudItem item = DeleteRequest(response);
									FileNewLocation = ((CloudYandex.CloudProviderYandex)CloudProvider).Roots[0].Name + "/" + item.FullPath;
								}
							}
						}
						catch
						{ }

					}
				}

				// Errors while following the link are swallowed, so the result can be ok with an
				// empty ResultInfo; only a failure of the restore request itself returns
				// CloudResultError.
				Log.Instance.DoLog(Log.LogImportance.Critical, "RECYCLE BIN - restore file of '" + Name + "' url " + FileNewLocation);

				//Remove from parent list.
				if (Parent != null)
					if (Parent.Files != null)
						Parent.Files.Remove(this);

				CloudResultOk result = new CloudResultOk();
				result.ResultInfo = FileNewLocation;
				return result;
			}
			catch (Exception ex)
			{
				return new CloudResultError(ex.Message);
			}
		}

		public override CloudResult Delete()
		{
			try
			{
				CloudResult result;
				CloudYandex.CloudProviderYandex yandex = (CloudYandex.CloudProviderYandex)CloudProvider;
				// Permanently deletes this one item from the trash; the response is handled as in
				// the recycle bin's Empty.
				string response = yandex.SendRequest("trash/resources", "path=" + HttpUtility.UrlEncode(Id), "DELETE");

				if (response.Length == 0)
				{
					result = true;
				}
				else
				{
					var js = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
					var data = js.Deserialize<Dictionary<string, object>>(response);

					if (data.ContainsKey("href"))
					{
						result = ((CloudYandex.CloudProviderYandex)CloudProvider).WaitForConfirmation((string)data["href"]);
					}
					else
					{
						result = false;
					}

				}

				// The item leaves the parent list even when the result is false.
				if (_Parent != null)
					if (_Parent.Files != null)
						_Parent.Files.Remove(this);

				return result;
			}
			catch (Exception ex)
			{
				return new CloudResultError(ex.Message);
			}
		}
	}

}
