/*
 * Wraps one file node from the provider's metadata service, built from a deserialized JSON
 * dictionary. Load unpacks that dictionary into the name, id, first parent id, timestamps and
 * size, and keeps the whole dictionary for later lookups. Rename and Move send authorized JSON
 * requests to the provider's metadata URL and reload the file from the node the server returns.
 * Delete moves the node to trash. These three operations also update the cached Files list of the
 * parent folder when one is present. Thumbnails, share links and MD5 hashes are read from the
 * stored metadata or fetched on demand, and downloads go through HttpFileDownloader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using CloudFileTransfer;
using AmazonFolders;
using CloudClient.Model;
using CloudAmazon;
namespace AmazonFiles
{
	internal class AmazonCloudFile : ICloudFile
	{
		/// <summary>
		/// Raw node dictionary, replaced as a whole by Load and CopyFrom; GetDetails, GetThumbnail,
		/// GetShareLink and GetHash all read from it.
		/// </summary>
		private Dictionary<string, object> metadata;
		/// <summary>
		/// Bytes cached after the first successful thumbnail download; nothing here clears them, so
		/// a later Rename or Move does not refresh them.
		/// </summary>
		private byte[] thumbnail;
		internal Dictionary<string, object> Properties()
		{
			return metadata;
		}
		/// <summary>
		/// The parent must be non-null, since the provider is taken from it.
		/// </summary>
		public AmazonCloudFile(Dictionary<string, object> properties, ICloudFolder parent) : base()
		{
			_Parent = parent;
			CloudProvider = parent.CloudProvider;
			Load(properties);
		}
		/// <summary>
		/// With no parent, Rename, Delete and Move refuse to run until FullPath builds a parent
		/// from Parent_Id.
		/// </summary>
		public AmazonCloudFile(Dictionary<string, object> properties, CloudProviderAmazon provider) : base()
		{
			_Parent = null;
			CloudProvider = provider;
			Load(properties);
		}
		public override void CopyFrom(ICloudItem item)
		{
			base.CopyFrom(item);
			// The item must be an AmazonCloudFile, otherwise the cast gives null and the call
			// throws; afterwards both objects share the same dictionary instance.
			metadata = (item as AmazonCloudFile).Properties();
		}
		public override string FullPath
		{
			get
			{
				// Building the parent lazily also stores it in _Parent, which enables Rename,
				// Delete and Move. Example: parent path "/Docs" and name "a.txt" give
				// "/Docs/a.txt".
				if (_Parent == null && Parent_Id != null)
				{
					_Parent = new AmazonFolder(Parent_Id, (CloudProviderAmazon)CloudProvider);
				}
				if (_Parent != null)
				{
					return _Parent.FullPath + "/" + Name;
				}
				return Name;
			}
		}
		public override Dictionary<string, object> GetDetails()
		{
			// Only these three keys are copied, each when present, so a node without them yields
			// an empty dictionary.
			Dictionary<string, object> details = new Dictionary<string, object>();
			if (metadata.ContainsKey("image_properties"))
			{
				details.Add("image_properties", metadata["image_properties"]);
			}
			if (metadata.ContainsKey("source"))
			{
				details.Add("source", metadata["source"]);
			}
			if (metadata.ContainsKey("content_properties"))
			{
				details.Add("content_properties", metadata["content_properties"]);
			}
			return details;
		}
		private void Load(Dictionary<string, object> properties)
		{
			metadata = properties;
			// "name", "id", "createdDate" and "modifiedDate" must exist, or the indexer throws
			// KeyNotFoundException.
			Name = (string)properties["name"];
			Id = (string)properties["id"];
			if (properties.ContainsKey("parents"))
			{
				// Only the first listed parent is kept; an empty or missing list leaves the file
				// without a parent id.
				ArrayList parents = CloudProviderAmazon.AsArrayList(properties["parents"]);
				if (parents.Count > 0)
				{
					Parent_Id = parents[0] as string;
				}
				else
				{
					Parent_Id = null;
				}
			}
			else
			{
				Parent_Id = null;
			}
			DateTime date;
			// A date that fails to parse leaves DateTime.MinValue; RoundtripKind keeps a trailing
			// "Z" as UTC.
			DateTime.TryParse((string)properties["createdDate"], null, DateTimeStyles.RoundtripKind, out date);
			CreatedTime = date;
			DateTime.TryParse((string)properties["modifiedDate"], null, DateTimeStyles.RoundtripKind, out date);
			UpdatedTime = date;
			if (properties.ContainsKey("content_properties"))
			{
				Dictionary<string, object> content = properties["content_properties"] as Dictionary<string, object>;
				if (content.ContainsKey("size"))
				{
					// The number may arrive as different numeric types, so it goes through its
					// string form; without a size the previous Size is kept.
					Size = long.Parse(content["size"].ToString());
				}
			}
		}
		public override CloudResult Rename(string newName)
		{
			if (_Parent == null)
			{
				return false;
			}
			using (WebClient client = new WebClient())
			{
				try
				{
					// Example: "b.txt" gives the body {"name":"b.txt"}.
					newName = "\"" + newName + "\"";
					string body = "{\"name\":" + newName + "}";
					client.Encoding = Encoding.UTF8;
					client.Headers.Add("Authorization" , "Bearer " + (CloudProvider as CloudProviderAmazon).GetAccessToken());
					// The PATCH response is the updated node, and reloading it makes Name and the
					// other fields match the server.
					string response = client.UploadString((CloudProvider as CloudProviderAmazon).MetadataUrl + "nodes/" + Id, "PATCH", body);
					Dictionary<string, object> result = new JavaScriptSerializer
					{
						MaxJsonLength = 2147483647
					}.Deserialize<Dictionary<string, object>>(response);
					Load(result);
					return true;
				}
				catch (Exception ex)
				{
					// Any network or parsing failure becomes an error result carrying the
					// exception message instead of propagating.
					return new CloudResultError(ex.Message);
				}
			}
		}
		public override bool Touch(DateTime created, DateTime modified)
		{
			return false;
		}
		public override CloudResult Delete()
		{
			if (_Parent == null)
			{
				return false;
			}
			using (WebClient client = new WebClient())
			{
				try
				{
					client.Headers.Add("Authorization" , "Bearer " + (CloudProvider as CloudProviderAmazon).GetAccessToken());
					// The file is moved to trash with an empty PUT body, and the response is
					// ignored.
					client.UploadString((CloudProvider as CloudProviderAmazon).MetadataUrl + "trash/" + Id, "PUT", "");
					// The local cache is changed only after the request succeeded.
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
		}
		public override CloudResult Move(ICloudFolder destination)
		{
			if (_Parent == null)
			{
				return false;
			}
			if (destination == Parent)
			{
				return false;
			}
			using (WebClient client = new WebClient())
			{
				try
				{
					// The body, carrying the current parent id and this node's id, is posted to
					// the destination's children endpoint.
					string body = "{\"parents\": [\"" + Parent_Id + "\",\"" + Id + "\"]}";
					client.Encoding = Encoding.UTF8;
					client.Headers.Add("Authorization" , "Bearer " + (CloudProvider as CloudProviderAmazon).GetAccessToken());
					string response = client.UploadString((CloudProvider as CloudProviderAmazon).MetadataUrl + "nodes/" + destination.Id + "/children", "POST", body);
					Dictionary<string, object> result = new JavaScriptSerializer
					{
						MaxJsonLength = 2147483647
					}.Deserialize<Dictionary<string, object>>(response);
					// Load may replace Parent_Id, but _Parent still points at the old folder here,
					// so it is removed from that folder's list before being reassigned.
					Load(result);
					if (_Parent != null && _Parent.Files != null)
					{
						_Parent.Files.Remove(this);
					}
					_Parent = destination;
					if (destination.Files != null)
					{
						destination.Files.Add(this);
					}
					return true;
				}
				catch (Exception ex)
				{
					return new CloudResultError(ex.Message);
				}
			}
		}
		public override CloudResult Copy(ICloudFolder destination)
		{
			return false;
		}
		public override IDownloader CreateDownloader(ref string error)
		{
			return new HttpFileDownloader(this);
		}
		public override byte[] GetThumbnail()
		{
			if (thumbnail != null)
			{
				return thumbnail;
			}
			string thumbnailUrl = "";
			try
			{
				if (!metadata.ContainsKey("content_properties"))
				{
					return null;
				}
				Dictionary<string, object> content = metadata["content_properties"] as Dictionary<string, object>;
				if (!content.ContainsKey("type"))
				{
					return null;
				}
				string contentType = content["type"] as string;
				// Only image and video content gets a thumbnail.
				if (!contentType.Contains("image/") && !contentType.Contains("video/"))
				{
					return null;
				}
				if (contentType.Contains("image/") && metadata.ContainsKey("thumbnailUrl"))
				{
					// The query suffix asks for a 200×200 cropped image.
					thumbnailUrl = (metadata["thumbnailUrl"] as string) + "&width=200&height=200&crop=true";
				}
				else
				{
					// Videos, and images without a stored URL, need a fresh node lookup filtered
					// to thumbnailUrl.
					using (WebClient client = new WebClient())
					{
						client.Encoding = Encoding.UTF8;
						client.Headers.Add("Authorization" , "Bearer " + (CloudProvider as CloudProviderAmazon).GetAccessToken());
						string response = client.DownloadString((CloudProvider as CloudProviderAmazon).MetadataUrl + "nodes/" + Id + "?filters=thumbnailUrl");
						Dictionary<string, object> result = new JavaScriptSerializer
						{
							MaxJsonLength = 2147483647
						}.Deserialize<Dictionary<string, object>>(response);
						// A "data" list gives the first image node's URL without size parameters,
						// and if no image node matches, the URL stays empty; a single node gets
						// the sized URL.
						if (result.ContainsKey("data"))
						{
							foreach (Dictionary<string, object> node in result["data"] as ArrayList)
							{
								if (node.ContainsKey("content_properties"))
								{
									content = node["content_properties"] as Dictionary<string, object>;
									contentType = content["type"] as string;
									if (contentType.Contains("image/"))
									{
										thumbnailUrl = node["thumbnailUrl"] as string;
										break;
									}
								}
							}
						}
						else
						{
							thumbnailUrl = (result["thumbnailUrl"] as string) + "&width=200&height=200&crop=true";
						}
					}
				}
			}
			catch
			{
				// Any lookup failure returns null without caching anything.
				return null;
			}
			try
			{
				// This request sends no Authorization header.
				using (WebClient client = new WebClient())
				{
					thumbnail = client.DownloadData(thumbnailUrl);
					return thumbnail;
				}
			}
			catch
			{
			}
			// A failed download leaves the cache empty, so the next call tries again.
			return null;
		}
		public override void OpenInWebBrowser()
		{
		}
		public override string GetDownloadUrl()
		{
			// The download URL is the same value as the share link.
			return GetShareLink();
		}
		public override string GetShareLink()
		{
			try
			{
				// The stored thumbnailUrl is used when present; otherwise it is fetched, and any
				// failure gives an empty string.
				if (metadata.ContainsKey("thumbnailUrl"))
				{
					return metadata["thumbnailUrl"] as string;
				}
				using (WebClient client = new WebClient())
				{
					client.Encoding = Encoding.UTF8;
					client.Headers.Add("Authorization", "Bearer " + (CloudProvider as CloudProviderAmazon).GetAccessToken());
					string response = client.DownloadString((CloudProvider as CloudProviderAmazon).MetadataUrl + "nodes/" + Id + "?filters=thumbnailUrl");
					return new JavaScriptSerializer
					{
						MaxJsonLength = 2147483647
					}.Deserialize<Dictionary<string, object>>(response)["thumbnailUrl"] as string;
				}
			}
			catch
			{
				return "";
			}
		}
		public override Hash GetHash(HashEnum hashType)
		{
			// Only MD5 is supported, and only when the node lists one in content_properties.
			if (hashType != HashEnum.Md5 || !metadata.ContainsKey("content_properties"))
			{
				return null;
			}
			Dictionary<string, object> content = metadata["content_properties"] as Dictionary<string, object>;
			if (content.ContainsKey("md5"))
			{
				return new Hash(HashEnum.Md5, content["md5"] as string);
			}
			return null;
		}
	}
}
