/*
 * Represents one file on HiDrive, built from the JSON metadata dictionary the API returns, and
 * performs file operations through WebClient calls to the 2.1 REST API with a bearer token.
 * ChangeService copies the id, name, parent id, times and size from each metadata response into
 * the item. Rename, move and copy re-read the returned metadata and keep the parent folders' Files
 * lists in step. Rename, Delete, move and copy need a known parent folder. Without one, Rename,
 * Delete and move return false, and copy does the same. Other calls return empty or null results
 * on failure.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Web;
using Renci.Consumers;

namespace Renci.Common
{
	class FactoryRule : AirExplorer.Lists.MapperCode
	{
		/// <summary>
		/// Raw metadata dictionary last applied by ChangeService or copied by RateBatchCreator.
		/// </summary>
		Dictionary<string, object> m_UtilsRule;

		internal Dictionary<string, object> AddService()
		{
			return m_UtilsRule;
		}

		/// <summary>
		/// Used when the parent folder object is known; the item's token comes from that folder.
		/// </summary>
		public FactoryRule(Dictionary<string, object> var1, AirExplorer.Lists.AccountTokenList result)
		{
			_ServiceCode = result;
			EnableMap(result.SetupMap());
			ChangeService(var1);

		}
		/// <summary>
		/// Used without a parent object; OrderBatchCreator resolves the parent later from
		/// AwakeMap().
		/// </summary>
		public FactoryRule(Dictionary<string, object> first, ConfigModelConsumer cfg)
		{
			_ServiceCode = null;
			EnableMap(cfg);
			ChangeService(first);
		}

		/// <summary>
		/// Thumbnail cache; it stays null after a failed download, so the next call retries.
		/// </summary>
		byte[] m_ObserverRule;
		/// <summary>
		/// Also carries over the other item's raw metadata; the argument is expected to be a
		/// FactoryRule.
		/// </summary>
		public override void RateBatchCreator(AirExplorer.Annotations.PrototypeCode first)
		{
			base.RateBatchCreator(first);
			m_UtilsRule = (first as FactoryRule).AddService();
		}
		/// <summary>
		/// Builds a path as the parent's path plus "/" plus Name. The parent is created from
		/// AwakeMap() on first use and cached in _ServiceCode. With no parent, the path is just
		/// Name.
		/// </summary>
		public override string OrderBatchCreator()
		{
			if (_ServiceCode == null && AwakeMap() != null)
			{
				_ServiceCode = new Schemes.ModelRule(AwakeMap(), (ConfigModelConsumer)SetupMap());
			}
			if (_ServiceCode != null)
			{
				return _ServiceCode.OrderBatchCreator() + "/" + Name;
			}
			return Name;
		}
		/// <summary>
		/// Fetches fresh metadata for the fields listed in the query. On an HTTP error it prints
		/// the response body to the console. Null is returned on any failure.
		/// </summary>
		public override Dictionary<string, object> InsertBatchDescriptor()
		{
			try
			{
				using (WebClient webClient = new WebClient())
				{
					var url = $"https://api.hidrive.strato.com/2.1/meta?fields={"ctime,has_dirs,mtime,readable,size,type,writable,image.exif"}&pid={Id}";
					webClient.Headers.Add("Authorization", "Bearer " + ((SetupMap() as ConfigModelConsumer).AccessToken));
					webClient.Encoding = System.Text.Encoding.UTF8;
					var response = webClient.DownloadString(url);
					var js = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
					Dictionary<string, object> dataDic = js.Deserialize<Dictionary<string, object>>(response);
					return dataDic;
				}
			}
			catch (WebException wex)
			{
				if (wex.Response != null) Console.WriteLine(new StreamReader(wex.Response.GetResponseStream()).ReadToEnd());
			}
			catch { }
			return null;
		}

		/// <summary>
		/// Requires "name", "id", "ctime" and "mtime"; a missing key or a non-numeric time throws.
		/// The name arrives URL-encoded and is decoded.
		/// </summary>
		private void ChangeService(Dictionary<string, object> def)
		{
			m_UtilsRule = def;
			Name = HttpUtility.UrlDecode((string)def["name"]);
			Id = (string)def["id"];

			// A missing or null "parent_id" clears the stored parent id.
			if (def.ContainsKey("parent_id") && def["parent_id"] != null) CalculateMap((string)def["parent_id"]);
			else CalculateMap(null);
			// Both times come as numbers and are converted by ConfigModelConsumer.ForgotService
			// before being stored.
			RemoveMock(ConfigModelConsumer.ForgotService(long.Parse(def["ctime"].ToString())));
			CheckMock(ConfigModelConsumer.ForgotService(long.Parse(def["mtime"].ToString())));



			// When "size" is absent, Size keeps its previous value.
			if (def.ContainsKey("size"))
			{
				Size = long.Parse(def["size"].ToString());
			}


		}

		/// <summary>
		/// Posts the new URL-encoded name with on_exist=overwrite, so an existing file of that name
		/// is replaced. The item then reloads from the response. Errors become an error item
		/// carrying the exception message.
		/// </summary>
		public override ServerModelConsumer Rename(string newName)
		{

			if (_ServiceCode != null)
			{
				using (WebClient webClient = new WebClient())
				{
					webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
					webClient.Encoding = System.Text.Encoding.UTF8;
					try
					{
						newName = HttpUtility.UrlEncode(newName);
						var postData = "pid=" + Id + "&name=" + newName + "&on_exist=overwrite";
						webClient.Headers.Add("Authorization", "Bearer " + ((SetupMap() as ConfigModelConsumer).AccessToken));
						var response = webClient.UploadString("https://api.hidrive.strato.com/2.1/file/rename", "POST", postData);
						var js = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
						Dictionary<string, object> dataDic = js.Deserialize<Dictionary<string, object>>(response);
						var previousId = Id;
						ChangeService(dataDic);
						// A changed id after the rename leads FlushService to reset the parent id
						// from PostMap().
						if (Id != previousId) FlushService();
						return true;
					}
					catch (Exception ex) { return new AirExplorer.Items.SerializerWrapperItem(ex.Message); }


				}
			}
			// Without a parent object no request is sent.
			return false;

		}
		/// <summary>
		/// Sends only the second date as the remote mtime; the first argument is not used. The
		/// local mtime is updated only after the PATCH succeeds.
		/// </summary>
		public override bool ValidateBatchCreator(DateTime instance, DateTime attr)
		{
			using (WebClient webClient = new WebClient())
			{

				try
				{
					var param = $"pid={Id}&mtime={ConfigModelConsumer.InterruptService(attr).ToString()}";
					webClient.Headers.Add("Authorization", "Bearer " + ((SetupMap() as ConfigModelConsumer).AccessToken));
					webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
					webClient.UploadString("https://api.hidrive.strato.com/2.1/meta", "PATCH", param);
					CheckMock(attr);
					return true;
				}
				catch { return false; }
			}
		}
		/// <summary>
		/// The file id goes in a form body of a DELETE request. On success the item is removed from
		/// the parent's listing, if that listing is loaded.
		/// </summary>
		public override ServerModelConsumer Delete()
		{
			if (_ServiceCode == null)
			{
				return false;
			}
			using (WebClient webClient = new WebClient())
			{

				try
				{
					var postData = "pid=" + Id;

					webClient.Headers.Add("Authorization", "Bearer " + ((SetupMap() as ConfigModelConsumer).AccessToken));
					webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
					webClient.Encoding = System.Text.Encoding.UTF8;
					var response = webClient.UploadString("https://api.hidrive.strato.com/2.1/file", "DELETE", postData);
					if (_ServiceCode != null && _ServiceCode.Files != null) _ServiceCode.Files.Remove(this);
					return true;
				}
				catch (Exception ex) { return new AirExplorer.Items.SerializerWrapperItem(ex.Message); }
			}
		}
		/// <summary>
		/// Moves the file into folder last under its current name, overwriting any file of that
		/// name there. It then reloads the metadata and moves this item from the old parent's
		/// listing to the new one.
		/// </summary>
		public override ServerModelConsumer GetBatchCreator(AirExplorer.Lists.AccountTokenList last)
		{

			if (_ServiceCode == null)
			{
				return false;
			}
			if (last == PostMap())
			{
				// Makes no sense to move/copy to the same directory
				return false;
			}
			using (WebClient webClient = new WebClient())
			{
				webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
				webClient.Encoding = System.Text.Encoding.UTF8;
				try
				{
					var postData = "on_exist=overwrite&src_id=" + Id + "&dst=" + HttpUtility.UrlEncode(Name) + "&dst_id=" + last.Id;

					webClient.Headers.Add("Authorization", "Bearer " + ((SetupMap() as ConfigModelConsumer).AccessToken));
					var response = webClient.UploadString("https://api.hidrive.strato.com/2.1/file/move", "POST", postData);
					var js = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
					Dictionary<string, object> dataDic = js.Deserialize<Dictionary<string, object>>(response);

					ChangeService(dataDic);

					if (_ServiceCode != null && _ServiceCode.Files != null) _ServiceCode.Files.Remove(this);
					_ServiceCode = last;
					if (last.Files != null) last.Files.Add(this);
					return true;
				}
				catch (Exception ex) { return new AirExplorer.Items.SerializerWrapperItem(ex.Message); }
			}

		}

		internal void MapService(long position_asset)
		{
			Size = position_asset;
		}

		/// <summary>
		/// Copies into destination under the same name with overwrite. The copy becomes a new
		/// FactoryRule whose parent is destination; this item is left unchanged.
		/// </summary>
		public override ServerModelConsumer Copy(AirExplorer.Lists.AccountTokenList destination)
		{
			if (_ServiceCode == null)
			{
				return false;
			}
			if (destination == PostMap())
			{
				// Makes no sense to copy to the same directory
				return false;
			}
			try
			{
				using (WebClient webClient = new WebClient())
				{
					webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
					webClient.Encoding = System.Text.Encoding.UTF8;
					var postData = "on_exist=overwrite&src_id=" + Id + "&dst=" + HttpUtility.UrlEncode(Name) + "&dst_id=" + destination.Id;

					webClient.Headers.Add("Authorization", "Bearer " + ((SetupMap() as ConfigModelConsumer ).AccessToken));
					var response = webClient.UploadString("https://api.hidrive.strato.com/2.1/file/copy", "POST", postData);
					var js = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
					Dictionary<string, object> dataDic = js.Deserialize<Dictionary<string, object>>(response);
					FactoryRule generic = new FactoryRule(dataDic, destination);
					if (destination.Files != null)
					{
						// Replaces any listed entry of the same name, found by
						// destination.InitMap, so the listing does not hold two entries for one
						// name.
						FactoryRule node = destination.InitMap(Name) as FactoryRule;
						if (node != null) destination.Files.Remove(node);
						destination.Files.Add(generic);
					}
					return true;
				}
			}
			catch (Exception ex) { return new AirExplorer.Items.SerializerWrapperItem(ex.Message); }
		}

		/// <summary>
		/// Returns a ProductBridge wrapping this item; the ref argument is neither read nor
		/// changed.
		/// </summary>
		public override Renci.Instances.StatusPredicate WriteBatchCreator(ref string init)
		{
			return new Renci.Consumers.ProductBridge(this);
		}

		/// <summary>
		/// Downloads a 300 x 300 thumbnail once and serves later calls from the cache.
		/// </summary>
		public override byte[] SelectBatchCreator()
		{
			if (m_ObserverRule != null) return m_ObserverRule;
			try
			{
				using (WebClient webClient = new WebClient())
				{

					webClient.Headers.Add("Authorization", "Bearer " + ((SetupMap() as ConfigModelConsumer).AccessToken));
					m_ObserverRule = webClient.DownloadData("https://api.hidrive.strato.com/2.1/file/thumbnail?width=300&height=300&pid=" + Id);

					return m_ObserverRule;
				}
			}
			catch { }
			return null;
		}

		public override void FindBatchCreator()
		{

		}
		/// <summary>
		/// Asks the API for a URL to the file; returns "" when the response has no "url" key or the
		/// call fails.
		/// </summary>
		public override string VisitBatchCreator()
		{
			try
			{
				using (WebClient webClient = new WebClient())
				{
					webClient.Headers.Add("Authorization", "Bearer " + ((SetupMap() as ConfigModelConsumer).AccessToken));
					string data = webClient.DownloadString("https://api.hidrive.strato.com/2.1/file/url?pid=" + Id);
					var js = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
					Dictionary<string, object> dataDic = js.Deserialize<Dictionary<string, object>>(data);
					if (dataDic.ContainsKey("url"))
					{

						return dataDic["url"] as string;
					}
					return "";
				}
			}
			catch { return ""; }
		}

		/// <summary>
		/// Reuses the first valid share of type "sharelink" from the file's rshare metadata: a PUT
		/// by its id returns its uri. When no such share yields one, a new sharelink is created.
		/// Every failure returns "".
		/// </summary>
		public override string CancelBatchCreator()
		{

			using (WebClient webClient = new WebClient())
			{
				var js = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
				try
				{
					var urlparams = "?pid=" + Id + "&fields=rshare";
					webClient.Headers.Add("Authorization", "Bearer " + ((SetupMap() as ConfigModelConsumer).AccessToken));
					webClient.Encoding = System.Text.Encoding.UTF8;


					var response = webClient.DownloadString("https://api.hidrive.strato.com/2.1/meta" + urlparams);
					var data = js.Deserialize<Dictionary<string, object>>(response);
					if (data.ContainsKey("rshare"))
					{
						Dictionary<string, object>[] dataDic = ConfigModelConsumer.DeleteService((ArrayList)data["rshare"]);

						foreach (Dictionary<string, object> dic in dataDic)
						{
							// Skips shares that are not valid or that are not share links.
							if (dic.ContainsKey("status") && (string)dic["status"] == "valid" && dic.ContainsKey("share_type") && (string)dic["share_type"] == "sharelink")
							{
								using (WebClient client = new WebClient())
								{
									var id = (string)dic["id"];
									client.Headers.Add("Authorization", "Bearer " + ((SetupMap() as ConfigModelConsumer).AccessToken));

									response = client.UploadString("https://api.hidrive.strato.com/2.1/sharelink?id=" + id, "PUT", "");
									data = js.Deserialize<Dictionary<string, object>>(response);

									if (data.ContainsKey("uri"))
									{
										return data["uri"] as string;
									}
								}
							}
						}
					}

					// UploadString without a method argument sends a POST, which creates the new
					// share link.
					using (WebClient client = new WebClient())
					{
						client.Headers.Add("Authorization", "Bearer " + ((SetupMap() as ConfigModelConsumer).AccessToken));
						client.Encoding = System.Text.Encoding.UTF8;

						client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

						var postData = "type=" + "file" + "&pid=" + Id;

						response = client.UploadString("https://api.hidrive.strato.com/2.1/sharelink", postData);
						data = js.Deserialize<Dictionary<string, object>>(response);
						// A response without "uri" throws KeyNotFoundException, which the general
						// catch turns into "".
						return data["uri"] as string;
					}
				}
				catch (WebException wex)
				{
					if (wex.Response != null) Console.WriteLine(new StreamReader(wex.Response.GetResponseStream()).ReadToEnd());
					return "";
				}
				catch { return ""; }
			}
		}

		/// <summary>
		/// Sets the parent id from the object PostMap returns.
		/// </summary>
		internal void FlushService()
		{
			CalculateMap(PostMap().Id);
		}


	}
}
