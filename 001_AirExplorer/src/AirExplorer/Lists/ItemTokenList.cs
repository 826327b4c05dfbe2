/*
 * Represents one remote file built from a JSON record, and issues REST calls on it: metadata,
 * rename, delete, move, copy, thumbnail and download. MapPrinter fills Name, Id, parent, time and
 * Size from a record, and rename and move feed the server's reply back through it. Each call signs
 * the exact URL (query included) and HTTP method with the account's access token through
 * CheckPrinter. The parent folder is kept in _ServiceCode, and its Files list is updated on delete
 * and move. Failures come back as false, null or a SerializerWrapperItem carrying the exception
 * message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using AirExplorer.Annotations;
using AirExplorer.Items;
using AirExplorer.Listeners;
using AirExplorer.Roles;
using AirExplorer.Structs;
using CloudClient.Model;
using Renci.Consumers;
using Renci.Instances;

namespace AirExplorer.Lists
{
	internal class ItemTokenList : MapperCode
	{
		private Dictionary<string, object> _RegWatcher;

		private byte[] m_ComparatorWatcher;

		/// <summary>
		/// The parent is known here, so this file uses the parent's account object.
		/// </summary>
		public ItemTokenList(Dictionary<string, object> asset, AccountTokenList result)
		{
			_ServiceCode = result;
			EnableMap(result.SetupMap());
			MapPrinter(asset);
		}

		/// <summary>
		/// With no parent, OrderBatchCreator builds one later on demand.
		/// </summary>
		public ItemTokenList(Dictionary<string, object> item, MockClassStruct pred)
		{
			_ServiceCode = null;
			EnableMap(pred);
			MapPrinter(item);
		}

		/// <summary>
		/// The path is the parent's path plus "/" plus Name; for example, "/Docs" and "a.txt" give
		/// "/Docs/a.txt". A parent built from AwakeMap() is cached in _ServiceCode, so later calls
		/// reuse it.
		/// </summary>
		public override string OrderBatchCreator()
		{
			if (_ServiceCode == null && AwakeMap() != null)
			{
				_ServiceCode = new TagAnnotationRole(AwakeMap(), (MockClassStruct)(object)SetupMap());
			}
			if (_ServiceCode != null)
			{
				return _ServiceCode.OrderBatchCreator() + "/" + Name;
			}
			return Name;
		}

		/// <summary>
		/// Fetches the file's full record with the exif and id3 fields added; any failure yields
		/// null. MaxJsonLength is raised so that large replies still deserialize.
		/// </summary>
		public override Dictionary<string, object> InsertBatchDescriptor()
		{
			using WebClient webClient = new WebClient();
			try
			{
				string address = "https://api.4shared.com/v1_2/files/" + Id + "?addFields=exif%2Cid3";
				string authHeader = StructValueAnnotation.CheckPrinter(((object)SetupMap() as MockClassStruct).AccessToken, ((object)SetupMap() as MockClassStruct).ComputePrinter(), address, "GET");
				webClient.Encoding = Encoding.UTF8;
				webClient.Headers.Add("Accept", "application/json");
				webClient.Headers.Add("Authorization", authHeader);
				string json = webClient.DownloadString(address);
				return new JavaScriptSerializer
				{
					MaxJsonLength = int.MaxValue
				}.Deserialize<Dictionary<string, object>>(json);
			}
			catch (WebException ex)
			{
				if (ex.Response != null)
				{
					Console.WriteLine(new StreamReader(ex.Response.GetResponseStream()).ReadToEnd());
				}
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// The keys name, id and parentId must be present, or the indexer throws. "modified" may
		/// arrive as a DateTime or as a string. A string that fails to parse leaves result at
		/// default(DateTime), and that value is still applied.
		/// </summary>
		private void MapPrinter(Dictionary<string, object> value)
		{
			_RegWatcher = value;
			Name = (string)value["name"];
			Id = (string)value["id"];
			CalculateMap((string)value["parentId"]);
			if (value.ContainsKey("modified") && value["modified"] != null)
			{
				if (!(value["modified"] is DateTime result))
				{
					DateTime.TryParse((string)value["modified"], null, DateTimeStyles.RoundtripKind, out result);
				}
				RemoveMock(result);
				CheckMock(result);
			}
			if (value.ContainsKey("size") && value["size"] != null)
			{
				// Parsing through ToString() accepts a numeric or a string size; a missing or null
				// size becomes 0.
				Size = long.Parse(value["size"].ToString());
			}
			else
			{
				Size = 0L;
			}
		}

		public override ServerModelConsumer Rename(string newName)
		{
			using WebClient webClient = new WebClient();
			try
			{
				// The header is signed over the URL with the form body appended as a query string,
				// while the same string s is sent as the PUT body, so both must stay identical.
				string s = "name=" + StructValueAnnotation.RateAttr(newName);
				string text = "https://api.4shared.com/v1_2/files/" + Id;
				string authHeader = StructValueAnnotation.CheckPrinter(((object)SetupMap() as MockClassStruct).AccessToken, ((object)SetupMap() as MockClassStruct).ComputePrinter(), text + "?" + s, "PUT");
				webClient.Encoding = Encoding.UTF8;
				webClient.Headers.Add("Accept", "application/json");
				webClient.Headers.Add("Authorization", authHeader);
				webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
				string json = webClient.UploadString(text, "PUT", s);
				Dictionary<string, object> dictionary = new JavaScriptSerializer
				{
					MaxJsonLength = int.MaxValue
				}.Deserialize<Dictionary<string, object>>(json);
				// The server's reply replaces the local fields, so Name reflects what was actually
				// stored.
				MapPrinter(dictionary);
				return true;
			}
			catch (Exception ex)
			{
				return new SerializerWrapperItem(ex.Message);
			}
		}

		/// <summary>
		/// Always reports false and makes no request.
		/// </summary>
		public override bool ValidateBatchCreator(DateTime task, DateTime counter)
		{
			return false;
		}

		public override ServerModelConsumer Delete()
		{
			using WebClient webClient = new WebClient();
			try
			{
				string address = "https://api.4shared.com/v1_2/files/" + Id;
				string authHeader = StructValueAnnotation.CheckPrinter(((object)SetupMap() as MockClassStruct).AccessToken, ((object)SetupMap() as MockClassStruct).ComputePrinter(), address, "DELETE");
				webClient.Encoding = Encoding.UTF8;
				webClient.Headers.Add("Accept", "application/json");
				webClient.Headers.Add("Authorization", authHeader);
				// Only an empty response body counts as success; only then is the file removed
				// from its parent's list.
				if (webClient.UploadString(address, "DELETE", "").Length != 0)
				{
					return false;
				}
				if (_ServiceCode != null && _ServiceCode.Files != null)
				{
					_ServiceCode.Files.Remove(this);
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Moves the file by POSTing the target folder id. The reply is mapped first; then the file
		/// leaves the old parent's Files list, joins the new one, and _ServiceCode points to the
		/// new folder.
		/// </summary>
		public override ServerModelConsumer GetBatchCreator(AccountTokenList reference)
		{
			using WebClient webClient = new WebClient();
			try
			{
				string s = "folderId=" + reference.Id;
				string text = "https://api.4shared.com/v1_2/files/" + Id + "/move";
				string authHeader = StructValueAnnotation.CheckPrinter(((object)SetupMap() as MockClassStruct).AccessToken, ((object)SetupMap() as MockClassStruct).ComputePrinter(), text + "?" + s, "POST");
				webClient.Encoding = Encoding.UTF8;
				webClient.Headers.Add("Accept", "application/json");
				webClient.Headers.Add("Authorization", authHeader);
				webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
				string json = webClient.UploadString(text, "POST", s);
				Dictionary<string, object> dictionary = new JavaScriptSerializer
				{
					MaxJsonLength = int.MaxValue
				}.Deserialize<Dictionary<string, object>>(json);
				MapPrinter(dictionary);
				if (_ServiceCode != null && _ServiceCode.Files != null)
				{
					_ServiceCode.Files.Remove(this);
				}
				_ServiceCode = reference;
				if (reference.Files != null)
				{
					reference.Files.Add(this);
				}
				return true;
			}
			catch (Exception ex)
			{
				return new SerializerWrapperItem(ex.Message);
			}
		}

		/// <summary>
		/// The reply is not parsed; destination.Refresh() reloads the folder so that the new copy
		/// appears there.
		/// </summary>
		public override ServerModelConsumer Copy(AccountTokenList destination)
		{
			using WebClient webClient = new WebClient();
			try
			{
				string s = "folderId=" + destination.Id;
				string text = "https://api.4shared.com/v1_2/files/" + Id + "/copy";
				string authHeader = StructValueAnnotation.CheckPrinter(((object)SetupMap() as MockClassStruct).AccessToken, ((object)SetupMap() as MockClassStruct).ComputePrinter(), text + "?" + s, "POST");
				webClient.Encoding = Encoding.UTF8;
				webClient.Headers.Add("Accept", "application/json");
				webClient.Headers.Add("Authorization", authHeader);
				webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
				webClient.UploadString(text, "POST", s);
				destination.Refresh();
				return true;
			}
			catch (Exception ex)
			{
				return new SerializerWrapperItem(ex.Message);
			}
		}

		/// <summary>
		/// Each call returns a fresh download object for this file; no request is sent until its
		/// ViewBatchCreator runs.
		/// </summary>
		public override StatusPredicate WriteBatchCreator(ref string first)
		{
			return new InvocationValueAnnotation(this);
		}

		/// <summary>
		/// The small thumbnail is cached after the first successful download. A failure caches
		/// nothing and returns null, so the next call tries again.
		/// </summary>
		public override byte[] SelectBatchCreator()
		{
			if (m_ComparatorWatcher == null)
			{
				try
				{
					string address = "https://api.4shared.com/v1_2/files/" + Id + "/thumbnails/s";
					using WebClient webClient = new WebClient();
					string authHeader = StructValueAnnotation.CheckPrinter(((object)SetupMap() as MockClassStruct).AccessToken, ((object)SetupMap() as MockClassStruct).ComputePrinter(), address, "GET");
					webClient.Headers.Add("Accept", "*/*");
					webClient.Headers.Add("Authorization", authHeader);
					return m_ComparatorWatcher = webClient.DownloadData(address);
				}
				catch (WebException ex)
				{
					if (ex.Response != null)
					{
						Console.WriteLine(new StreamReader(ex.Response.GetResponseStream()).ReadToEnd());
					}
				}
				catch
				{
				}
				return null;
			}
			return m_ComparatorWatcher;
		}

		/// <summary>
		/// Hands the record's downloadPage string to InstantiateProducer when it is present; errors
		/// are ignored.
		/// </summary>
		public override void FindBatchCreator()
		{
			if (_RegWatcher == null || !_RegWatcher.ContainsKey("downloadPage") || _RegWatcher["downloadPage"] == null)
			{
				return;
			}
			try
			{
				AuthenticationInterpreterListener.InstantiateProducer(_RegWatcher["downloadPage"] as string);
			}
			catch
			{
			}
		}

		/// <summary>
		/// The same download URL that InvocationValueAnnotation requests.
		/// </summary>
		public override string VisitBatchCreator()
		{
			return "https://api.4shared.com/v1_2/files/" + Id + "/download";
		}

		/// <summary>
		/// Returns the downloadPage string from the last mapped record, or "" when it is absent.
		/// </summary>
		public override string CancelBatchCreator()
		{
			if (_RegWatcher != null && _RegWatcher.ContainsKey("downloadPage") && _RegWatcher["downloadPage"] != null)
			{
				try
				{
					return _RegWatcher["downloadPage"] as string;
				}
				catch
				{
				}
			}
			return "";
		}

		/// <summary>
		/// Only MD5 is answered, from the md5 field of the last mapped record; any other hash kind,
		/// or a missing field, gives null.
		/// </summary>
		public override SetterPredicate LogoutBatchCreator(HashEnum first)
		{
			if (first == HashEnum.MD5 && _RegWatcher.ContainsKey("md5"))
			{
				return new SetterPredicate(HashEnum.MD5, _RegWatcher["md5"] as string);
			}
			return null;
		}
	}
}
