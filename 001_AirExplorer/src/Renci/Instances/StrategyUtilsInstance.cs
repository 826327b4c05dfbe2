using AirExplorer.Annotations;
using AirExplorer.Composer;
using AirExplorer.Dictionaries;
using AirExplorer.Items;
using AirExplorer.Lists;
using AirExplorer.Listeners;
using AirExplorer.Properties;
using AirExplorer.Resolver;
using Renci.Commands;
using Renci.Common;
using Renci.Consumers;
using Renci.Predicates;
using Renci.Schemes;
using Renci.Utils;
using Renci.Writers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using CloudClient.Model;
using Renci.Instances;

namespace Renci.Instances
{
	/// <summary>
	/// One drive file. Its metadata comes from a JSON dictionary. Its operations call the drive
	/// REST API through the CreatorErrorDic returned by SetupMap.
	/// </summary>
	internal class StrategyUtilsInstance : MapperCode
	{
		[SpecialName]
		public string LogoutGlobal()
		{
			return this.methodRole;
		}

		[SpecialName]
		private void InstantiateGlobal(string webUrl)
		{
			this.methodRole = webUrl;
		}

		[SpecialName]
		public string CallGlobal()
		{
			return this._CollectionRole;
		}

		[SpecialName]
		private void IncludeGlobal(string v)
		{
			this._CollectionRole = v;
		}

		[SpecialName]
		public string InitGlobal()
		{
			return this.strategyRole;
		}

		[SpecialName]
		private void NewGlobal(string spec)
		{
			this.strategyRole = spec;
		}

		public StrategyUtilsInstance(Dictionary<string, object> instance, AccountTokenList reg)
		{
			this._ServiceCode = reg;
			this.EnableMap(reg.SetupMap());
			this.QueryGlobal(instance);
		}

		public StrategyUtilsInstance(Dictionary<string, object> key, CreatorErrorDic visitor)
		{
			this._ServiceCode = null;
			this.EnableMap(visitor);
			this.QueryGlobal(key);
		}

		public override void RateBatchCreator(PrototypeCode key)
		{
			base.RateBatchCreator(key);
			this._SchemaRole = (key as StrategyUtilsInstance).PrepareGlobal();
			this.InstantiateGlobal((key as StrategyUtilsInstance).LogoutGlobal());
			this.IncludeGlobal((key as StrategyUtilsInstance).CallGlobal());
			this.NewGlobal((key as StrategyUtilsInstance).InitGlobal());
		}

		internal string PrepareGlobal()
		{
			// If no path was recorded, this falls back to the own-drive form, for example
			// "/drive/items/ABC".
			return this._SchemaRole ?? ("/drive/items/" + this.Id);
		}

		private string LoginGlobal(Dictionary<string, object> reference)
		{
			// A shared item can live in another user's drive. It must then be addressed through
			// that drive's id, because "/drive/items/{id}" only resolves items in the signed-in
			// drive.
			if (reference.ContainsKey("shared"))
			{
				if (reference.ContainsKey("parentReference"))
				{
					string text = (reference["parentReference"] as Dictionary<string, object>)["driveId"] as string;
					return "/drives/" + text + "/items/" + this.Id;
				}
				return "/drive/items/" + this.Id;
			}
			else
			{
				return "/drive/items/" + this.Id;
			}
		}

		[SpecialName]
		public override string OrderBatchCreator()
		{
			// When the instance was built without a parent list, a parent is created lazily from
			// AwakeMap the first time it is needed, so the path can still be composed.
			if (this._ServiceCode == null && this.AwakeMap() != null)
			{
				this._ServiceCode = new ModelObserverWriter(this.AwakeMap(), (CreatorErrorDic)this.SetupMap());
			}
			if (this._ServiceCode != null)
			{
				return this._ServiceCode.OrderBatchCreator() + "/" + this.Name;
			}
			return this.Name;
		}

		public override Dictionary<string, object> InsertBatchDescriptor()
		{
			return ((CreatorErrorDic)this.SetupMap()).SetGlobal(this.PrepareGlobal() + "/", "");
		}

		private void QueryGlobal(Dictionary<string, object> init)
		{
			// The keys "name", "id", "size", "createdDateTime" and "lastModifiedDateTime" must be
			// present, or an exception is thrown. "size" is parsed with long.Parse and throws if
			// it is not numeric.
			this.Name = (string)init["name"];
			this.Id = (string)init["id"];
			if (init.ContainsKey("parentReference"))
			{
				Dictionary<string, object> dictionary = (Dictionary<string, object>)init["parentReference"];
				this.CalculateMap(dictionary["id"] as string);
			}
			Dictionary<string, object> dictionary2 = init;
			// Dates come from "fileSystemInfo" when it is present, and otherwise from the
			// top-level keys.
			if (init.ContainsKey("fileSystemInfo"))
			{
				dictionary2 = (Dictionary<string, object>)init["fileSystemInfo"];
			}
			DateTime dateModifiedGlobal;
			// The TryParse results are ignored, so an unparsable date becomes DateTime.MinValue.
			// RoundtripKind keeps the offset or the UTC kind that the JSON carries.
			DateTime.TryParse((string)dictionary2["createdDateTime"], null, DateTimeStyles.RoundtripKind, out dateModifiedGlobal);
			this.RemoveMock(dateModifiedGlobal);
			DateTime.TryParse((string)dictionary2["lastModifiedDateTime"], null, DateTimeStyles.RoundtripKind, out dateModifiedGlobal);
			this.CheckMock(dateModifiedGlobal);
			this.Size = long.Parse(init["size"].ToString());
			if (init.ContainsKey("webUrl"))
			{
				this.InstantiateGlobal(init["webUrl"] as string);
			}
			this.IncludeGlobal(this.AssetGlobal(init));
			// This must run after Id is set, because the item path is built from it.
			this._SchemaRole = this.LoginGlobal(init);
			if (init.ContainsKey("file"))
			{
				Dictionary<string, object> dictionary3 = init["file"] as Dictionary<string, object>;
				if (dictionary3.ContainsKey("hashes"))
				{
					dictionary3 = (dictionary3["hashes"] as Dictionary<string, object>);
					if (dictionary3.ContainsKey("sha1Hash"))
					{
						// The SHA-1 hash is stored in lower case. A missing hash leaves the
						// previous value unchanged.
						this.NewGlobal((dictionary3["sha1Hash"] as string)?.ToLower());
					}
				}
			}
		}

		/// <summary>
		/// Without a parent list the item is treated as detached, and the rename is rejected
		/// without a request.
		/// </summary>
		public override ServerModelConsumer Rename(string newName)
		{
			if (this._ServiceCode == null)
			{
				return false;
			}
			ServerModelConsumer result;
			try
			{
				// The name is wrapped in quotes but not JSON-escaped, so a name that contains a
				// quote or a backslash yields an invalid body.
				newName = "\"" + newName + "\"";
				string item = "{\"name\": " + newName + "}";
				string sigGlobal = this.PrepareGlobal();
				Dictionary<string, object> dictionary = ((CreatorErrorDic)this.SetupMap()).ValidateGlobal(sigGlobal, item, "PATCH");
				// The server's reply reloads all fields, so Name, dates and path reflect what the
				// server actually stored.
				this.QueryGlobal(dictionary);
				result = true;
			}
			catch (Exception ex)
			{
				result = new SerializerWrapperItem(ex.Message);
			}
			return result;
		}

		public override bool ValidateBatchCreator(DateTime def, DateTime token)
		{
			try
			{
				// Both timestamps are sent in ISO 8601 round-trip format ("o"), for example
				// 2020-01-02T03:04:05.0000000Z for a UTC value.
				string item = string.Concat(new string[]
				{
					"{\"fileSystemInfo\": {\"createdDateTime\" : \"",
					def.ToString("o"),
					"\", \"lastModifiedDateTime\" : \"",
					token.ToString("o"),
					"\"}}"
				});
				Dictionary<string, object> viewGlobal = ((CreatorErrorDic)this.SetupMap()).ValidateGlobal(this.PrepareGlobal(), item, "PATCH");
				this.QueryGlobal(viewGlobal);
				return true;
			}
			catch (WebException ex)
			{
				if (ex.Response != null)
				{
					// The error body is read to the end and discarded. Failure is reported only as
					// false.
					using (Stream responseStream = ex.Response.GetResponseStream())
					{
						using (StreamReader streamReader = new StreamReader(responseStream))
						{
							streamReader.ReadToEnd();
						}
					}
				}
				return false;
			}
			catch
			{
			}
			return false;
		}

		public override ServerModelConsumer Delete()
		{
			if (this._ServiceCode == null)
			{
				return false;
			}
			ServerModelConsumer result;
			try
			{
				((CreatorErrorDic)this.SetupMap()).ValidateGlobal(this.PrepareGlobal(), "", "DELETE");
				// The item is removed from the parent's cached file list only when that list has
				// been loaded.
				bool flag = this._ServiceCode != null && this._ServiceCode.Files != null;
				if (flag)
				{
					this._ServiceCode.InsertMap(this);
				}
				result = true;
			}
			catch (Exception ex)
			{
				result = new SerializerWrapperItem(ex.Message);
			}
			return result;
		}

		public override ServerModelConsumer GetBatchCreator(AccountTokenList item)
		{
			if (this._ServiceCode == null)
			{
				return false;
			}
			// Moving into the current parent is rejected as a failure.
			if (ReferenceEquals(item, this.PostMap()))
			{
				return false;
			}
			ServerModelConsumer result;
			try
			{
				string item2 = "{\"parentReference\" : {\"id\": \"" + item.Id + "\"}}";
				Dictionary<string, object> dictionary = ((CreatorErrorDic)this.SetupMap()).ValidateGlobal(this.PrepareGlobal(), item2, "PATCH");
				this.QueryGlobal(dictionary);
				bool flag = this._ServiceCode != null && this._ServiceCode.Files != null;
				if (flag)
				{
					this._ServiceCode.InsertMap(this);
				}
				// The parent is switched only after the server accepts the move. The item then
				// leaves the old cached list and joins the new one if it is loaded.
				this._ServiceCode = item;
				bool flag2 = item.Files != null;
				if (flag2)
				{
					item.CloneMap(this);
				}
				result = true;
			}
			catch (Exception ex)
			{
				result = new SerializerWrapperItem(ex.Message);
			}
			return result;
		}

		public override ServerModelConsumer DisableBatchDescriptor()
		{
			// Duplicating means copying into the same parent, which triggers the rename branch of
			// Copy.
			return this.Copy(this._ServiceCode);
		}

		public override ServerModelConsumer Copy(AccountTokenList destination)
		{
			if (this._ServiceCode == null)
			{
				return false;
			}
			ServerModelConsumer result;
			try
			{
				string text;
				string item;
				// When copying into the current parent, a new name is derived by RemoveIndexer so
				// the copy does not collide with the original.
				if (ReferenceEquals(destination, this.PostMap()))
				{
					text = FacadeIdentifier.RemoveIndexer(this._ServiceCode, this.Name);
					item = string.Concat(new string[]
					{
						"{\"parentReference\" : {\"id\": \"",
						destination.Id,
						"\"}, \"name\":\"",
						text,
						"\"}"
					});
				}
				else
				{
					item = "{\"parentReference\" : {\"id\": \"" + destination.Id + "\"}}";
				}
				using (WebClient webClient = new WebClient())
				{
					webClient.Encoding = Encoding.UTF8;
					webClient.Headers.Add("Authorization", "Bearer " + ((CreatorErrorDic)this.SetupMap()).AccessToken);
					webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json; charset=utf-8");
					webClient.UploadString(((CreatorErrorDic)this.SetupMap()).algoRole + this.PrepareGlobal() + "/" + ((CreatorErrorDic)this.SetupMap()).ManageGlobal() + "copy", "POST", item);
					// Copying is asynchronous. The Location header is a monitor URL that is polled
					// without the bearer token.
					string text2 = webClient.ResponseHeaders["Location"];
					try
					{
						// The monitor is polled every 2 seconds, up to 1200 times, which is about
						// 40 minutes. Polling errors are swallowed, and the copy is then assumed
						// to have finished.
						int num = 1200;
						using (WebClient webClient2 = new WebClient())
						{
							string text3;
							do
							{
								Thread.Sleep(2000);
								text3 = webClient2.DownloadString(text2);
								num--;
							}
							while (!text3.Contains("status\":\"completed") && num > 0);
							// There is an extra pause after completion before the destination
							// listing is refreshed.
							Thread.Sleep(1500);
						}
					}
					catch
					{
					}
				}
				destination.Refresh();
				result = true;
			}
			catch (Exception ex)
			{
				result = new SerializerWrapperItem(ex.Message);
			}
			return result;
		}

		public override StatusPredicate WriteBatchCreator(ref string def)
		{
			return new InitializerObserverSchema(this, null);
		}

		private Dictionary<string, object> RestartGlobal()
		{
			return ((CreatorErrorDic)this.SetupMap()).SetGlobal(this.PrepareGlobal() + "/thumbnails", "");
		}

		private string AssetGlobal(Dictionary<string, object> i)
		{
			if (i.ContainsKey("thumbnails"))
			{
				try
				{
					// The thumbnail URL prefers medium, then large, then small, taken from the
					// first thumbnail set. It is null if none is present or the data is malformed.
					ArrayList list = CreatorErrorDic.CreateGlobal((ArrayList)i["thumbnails"]);
					string result = "";
					if (list.Count > 0)
					{
						Dictionary<string, object> dictionary = (Dictionary<string, object>)list[0];
						if (dictionary.ContainsKey("medium"))
						{
							result = (string)(dictionary["medium"] as Dictionary<string, object>)["url"];
						}
						else if (dictionary.ContainsKey("large"))
						{
							result = (string)(dictionary["large"] as Dictionary<string, object>)["url"];
						}
						else
						{
							if (!dictionary.ContainsKey("small"))
							{
								return null;
							}
							result = (string)(dictionary["small"] as Dictionary<string, object>)["url"];
						}
						return result;
					}
				}
				catch
				{
					return null;
				}
				return null;
			}
			return null;
		}

		public override byte[] SelectBatchCreator()
		{
			// Thumbnail bytes are cached after the first successful download. Failures are not
			// cached and return null.
			if (this._RefRole != null)
			{
				return this._RefRole;
			}
			try
			{
				// When the listing carried no thumbnails, they are fetched separately once.
				if (string.IsNullOrEmpty(this.CallGlobal()))
				{
					Dictionary<string, object> dictionary = this.RestartGlobal();
					Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
					dictionary2.Add("thumbnails", dictionary["value"]);
					this.IncludeGlobal(this.AssetGlobal(dictionary2));
				}
				if (!string.IsNullOrEmpty(this.CallGlobal()))
				{
					using (WebClient webClient = new WebClient())
					{
						webClient.Headers.Add("Authorization", "Bearer " + ((CreatorErrorDic)this.SetupMap()).AccessToken);
						this._RefRole = webClient.DownloadData(this.CallGlobal());
						return this._RefRole;
					}
				}
			}
			catch
			{
			}
			return null;
		}

		public override void FindBatchCreator()
		{
			try
			{
				AuthenticationInterpreterListener.InstantiateProducer(this.LogoutGlobal());
			}
			catch
			{
			}
		}

		public override string VisitBatchCreator()
		{
			HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(((CreatorErrorDic)this.SetupMap()).algoRole + this.PrepareGlobal() + "/content");
			httpWebRequest.Headers.Add("Authorization", "Bearer " + ((CreatorErrorDic)this.SetupMap()).AccessToken);
			// Redirects are disabled so the pre-authenticated download URL can be read from
			// Location instead of downloading the content. GetResponse throws if the request
			// fails.
			httpWebRequest.AllowAutoRedirect = false;
			HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
			string result = httpWebResponse.Headers["Location"];
			httpWebResponse.Close();
			return result;
		}

		public override string CancelBatchCreator()
		{
			string result;
			try
			{
				// This creates a view-only sharing link. Any failure yields an empty string.
				string text = "{\"type\": \"view\"}";
				Dictionary<string, object> dictionary = ((CreatorErrorDic)this.SetupMap()).ValidateGlobal(this.PrepareGlobal() + "/" + ((CreatorErrorDic)this.SetupMap()).ManageGlobal() + "createLink", text, "POST");
				result = (dictionary["link"] as Dictionary<string, object>)["webUrl"] as string;
			}
			catch
			{
				result = "";
			}
			return result;
		}

		public override SetterPredicate LogoutBatchCreator(HashEnum hashType)
		{
			// Only SHA-1 is available from the metadata. Other hash types, or a missing hash,
			// return null.
			if (hashType != HashEnum.SHA1)
			{
				return null;
			}
			bool flag = !string.IsNullOrEmpty(this.InitGlobal());
			if (flag)
			{
				return new SetterPredicate(HashEnum.SHA1, this.InitGlobal());
			}
			return null;
		}

		public override ServerModelConsumer CustomizeBatchDescriptor()
		{
			BeanCommand beanCommand = new BeanCommand();
			ServerModelConsumer result;
			try
			{
				Dictionary<string, object> dictionary = ((CreatorErrorDic)this.SetupMap()).SetGlobal(this.PrepareGlobal() + "/versions", "");
				bool flag = dictionary.ContainsKey("value");
				if (flag)
				{
					ArrayList list = CreatorErrorDic.CreateGlobal((ArrayList)dictionary["value"]);
					foreach (object obj in list)
					{
						// A version entry that fails to parse is skipped, so the rest of the list
						// is still returned.
						try
						{
							Dictionary<string, object> input = (Dictionary<string, object>)obj;
							PropertyRole value = new PropertyRole(input, this);
							beanCommand.Add(value);
						}
						catch
						{
						}
					}
				}
				ParserPredicate parserPredicate = new ParserPredicate();
				parserPredicate.StartMock(beanCommand);
				result = parserPredicate;
			}
			catch (Exception ex)
			{
				result = new SerializerWrapperItem(ex.Message);
			}
			return result;
		}

		public override StatusPredicate ChangeBatchDescriptor(ClassClassComp key)
		{
			return new InitializerObserverSchema(this, key.Id);
		}

		public override List<VisitorUtilsInstance> PopBatchDescriptor()
		{
			List<VisitorUtilsInstance> list = new List<VisitorUtilsInstance>();
			InfoListenerResolver infoListenerResolver = new InfoListenerResolver(AuthenticationInterpreterListener.CheckSetter("VERSIONSHISTORY"), this, false);
			list.Add(infoListenerResolver);
			return list;
		}

		public override ServerModelConsumer IncludeBatchDescriptor(ClassClassComp version)
		{
			ServerModelConsumer result;
			try
			{
				((CreatorErrorDic)this.SetupMap()).ValidateGlobal(this.PrepareGlobal() + "/versions/" + version.Id + "/restoreVersion", "", "POST");
				result = new ParserPredicate();
			}
			catch (Exception ex)
			{
				result = new SerializerWrapperItem(ex.Message);
			}
			return result;
		}

		private byte[] _RefRole = null;

		private string methodRole = null;

		private string _CollectionRole = null;

		private string _SchemaRole = null;

		private string strategyRole = null;
	}
}
