/*
 * Represents the account's trash as a root folder. Refresh pages through the trash listing and
 * turns each entry into a file object. Empty clears the trash, waits for the server to finish, and
 * then lists the trash again.
 */
using CloudClient.Export;
using CloudClient.Model;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;

namespace RecycleFolders
{
	class YandexRecycleBin : RecycleBin
	{
		public override string FullPath
		{
			get { return Name; }
		}

		public YandexRecycleBin(CloudYandex.CloudProviderYandex cloudProvider)
		{
			Name = Utils.GetGlobalizationString("IDS_YANDEXRECYCLEBIN");
			SubDirectories = new System.Collections.Generic.List<ICloudFolder>();
			CloudProvider = cloudProvider;
		}

		/// <summary>
		/// An empty response counts as done. A JSON body with href is a pending operation that
		/// WaitForConfirmation polls. Any other body is a failure. Refresh runs whatever the
		/// outcome, and an exception becomes a CloudResultError carrying its message.
		/// </summary>
		public override CloudResult Empty()
		{
			try
			{
				CloudResult result;
				CloudYandex.CloudProviderYandex yandex = (CloudYandex.CloudProviderYandex)CloudProvider;
				string response = yandex.SendRequest("trash/resources", "", "DELETE");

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

				Refresh();
				return result;
			}
			catch (Exception ex)
			{
				return new CloudResultError(ex.Message);
			}
		}

		/// <summary>
		/// Refreshes directory content list by requesting data from cloud
		/// </summary>
		public override bool Refresh()
		{
			var js = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
			List<ICloudFolder> folders = new List<ICloudFolder>();
			List<ICloudFile> files = new List<ICloudFile>();

			// Pages hold 1000 items. With total 2500, requests use offsets 0, 1000 and 2000, and
			// the loop stops once offset reaches 3000.
			int offset = 0;
			int limit = 1000;
			try
			{
				while (true)
				{
					string json = ((CloudYandex.CloudProviderYandex)CloudProvider).SendRequest("trash/resources",
						"fields=_embedded.total%2C_embedded.items.type%2C_embedded.items.name%2C_embedded.items.size%2C_embedded.items.modified%2C_embedded.items.created%2C_embedded.items.sha256%2C_embedded.items.md5%2C_embedded.items.path%2C_embedded.items.origin_path%2C_embedded.items.preview" +
						"&offset=" + offset + "&limit=" + limit + "&path=" + HttpUtility.UrlEncode(Id), "GET");


					var data = js.Deserialize<Dictionary<string, object>>(json);

					data = data["_embedded"] as Dictionary<string, object>;

					if (!data.ContainsKey("items"))
						break;

					foreach (var item in CloudYandex.CloudProviderYandex.AsArrayList(data["items"]))
					{
						// Every entry, folders included, becomes a RecycleBinFile, so the folder
						// list passed to SetSubDirectories stays empty.
						files.Add(new RecycleItems.RecycleBinFile(item as Dictionary<string, object>, CloudProvider as CloudYandex.CloudProviderYandex, this));
					}

					{
						int total = (int)data["total"];

						offset += limit;

						if (total <= offset)
							break;
					}
				}


				//Set list
				SetSubDirectories(folders);
				SetFiles(files);

				return true;

			}
			catch (Exception ex)
			{
				Log.Instance.DoLog(Log.LogImportance.Warning, "Failed to parse directory " + (Name != null ? Name : "") + ", error message: " + ex.Message.ToString());
				return false;
			}
		}
	}
}
