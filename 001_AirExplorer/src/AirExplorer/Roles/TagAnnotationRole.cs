using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Globalization;
using System.Web.Script.Serialization;
using AirExplorer.Lists;
using AirExplorer.Structs;
using AirExplorer.Instances;
using Renci.Consumers;
using Renci.Common;
using AirExplorer.Dictionaries;
using AirExplorer.Annotations;
using Renci.Instances;
using AirExplorer.Filters;
using AirExplorer.Items;

namespace AirExplorer.Roles
{
	//concrete Class: 4shared Folder
	class TagAnnotationRole : AccountTokenList
	{
		string m_DetectDescriptor = null;

		Dictionary<string, object> m_StubWatcher;

		public TagAnnotationRole(string id, string cust, MockClassStruct state)
		{
			_ServiceCode = null;

			EnableMap(state);

			Id = id;

			m_DetectDescriptor = cust;
		}

		public TagAnnotationRole(string id2, MockClassStruct prod)
		{
			_ServiceCode = null;
			EnableMap(prod);
			Id = id2;

			// This constructor loads its fields right away with a blocking GET, and any
			// WebException is rethrown to the caller.
			this.TestPrinter();
		}

		public TagAnnotationRole(Dictionary<string, object> values, AccountTokenList cont)
		{
			_ServiceCode = cont;

			this.CalculateMap(cont.Id);

			// The cast assumes the parent is also a TagAnnotationRole; any other AccountTokenList
			// type throws InvalidCastException.
			this.EnableMap(((TagAnnotationRole)cont).SetupMap());

			this.FlushPrinter(values);
		}

		public TagAnnotationRole(Dictionary<string, object> param, MockClassStruct col)
		{
			_ServiceCode = null;

			EnableMap(col);

			FlushPrinter(param);
		}

		/// <summary>
		/// Builds the display path by walking up the parents. If only the parent id is known, the
		/// parent node is loaded first; that constructor issues a GET to the folders API, so this
		/// call can block on the network. For example, root "" plus "Docs" plus "2020" gives
		/// "/Docs/2020".
		/// </summary>
		public override string OrderBatchCreator()
		{
			if (_ServiceCode == null && this.AwakeMap() != null)
			{
				_ServiceCode = new TagAnnotationRole(this.AwakeMap(), (MockClassStruct)this.SetupMap());
			}

			if (_ServiceCode != null)
				return _ServiceCode.OrderBatchCreator() + "/" + Name;
			else
				return "";
		}

		/// <summary>
		/// Fills this node from one folder object returned by the folders API. "name", "id", "path"
		/// and "parentId" must be present, or the indexer throws KeyNotFoundException; "modified"
		/// and "size" are optional. The raw dictionary is kept so FindBatchCreator and
		/// CancelBatchCreator can read "folderLink" later.
		/// </summary>
		void FlushPrinter(Dictionary<string, object> value)
		{
			m_StubWatcher = value;

			Name = (string)value["name"];
			Id = (string)value["id"];
			string tmpPath = (string)value["path"];
			CalculateMap((string)value["parentId"]); 

			if (value.ContainsKey("modified") && value["modified"] != null)
			{
				DateTime mTime;

				if (value["modified"] is DateTime)
				{
					mTime = (DateTime)value["modified"];
				}
				else
				{
					// The string form is expected to look like "Mon Jan 05 14:30:00 UTC 2015". If
					// parsing fails, TryParseExact leaves mTime as DateTime.MinValue, and that
					// value is still stored below.
					DateTime.TryParseExact((string)value["modified"], "ddd MMM dd HH:mm:ss UTC yyyy", CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out mTime);
				}

				RemoveMock(mTime);
				
				CheckMock(mTime);
			}

			if (value.ContainsKey("size") && value["size"] != null)
			{
				Size = long.Parse(value["size"].ToString());
			}

			// A folder with no parent id is treated as the root and gets an empty name, so
			// OrderBatchCreator builds paths like "/Docs" rather than repeating the root's own
			// name.
			if (this.AwakeMap() == null || this.AwakeMap().Length == 0)
			{
				Name = "";
			}
		}

		void AddPrinter(Dictionary<string, object> reference, List<AccountTokenList> b = null)
		{
			if (b == null)
			{
				b = DestroyMap();
			}

			TagAnnotationRole tmpNode = new TagAnnotationRole(reference, this);

			// The lock uses the list itself, so every other writer to this list must lock on the
			// same object.
			lock (b)
			{
				b.Add(tmpNode);
			}
		}

		void ListPrinter(Dictionary<string, object> item, List<MapperCode> reg = null)
		{
			if (reg == null)
			{
				reg = Files;
			}

			ItemTokenList _node = new ItemTokenList(item, this);
			reg.Add(_node);
		}

		/// <summary>
		/// info is the JSON from /files and vis is the JSON from /children. The lists are built
		/// locally and only assigned at the end, so a parse error partway through leaves the old
		/// lists in place.
		/// </summary>
		void PublishPrinter(string info, string vis)
		{
			List<AccountTokenList> bloks = new List<AccountTokenList>();
			List<MapperCode> files = new List<MapperCode>();

			JavaScriptSerializer _js = new JavaScriptSerializer();
			// The default JavaScriptSerializer limit is too small for large folder listings, so
			// the limit is raised to the maximum.
			_js.MaxJsonLength = Int32.MaxValue;
			Dictionary<string, object> v1 = _js.Deserialize<Dictionary<string, object>>(info);

			if (v1.ContainsKey("files"))
			{
				foreach (Dictionary<string, object> emp in MockClassStruct.ViewPrinter((System.Collections.ArrayList)v1["files"]))
				{
					ListPrinter(emp, files);
				}
			}
			else
			{
				// When the response has no "files" key, Files is set to an empty list rather than
				// left null, so callers that check Files == null will not refresh again.
				Files = files;
			}

			_js = new JavaScriptSerializer();
			_js.MaxJsonLength = Int32.MaxValue;
			v1 = _js.Deserialize<Dictionary<string, object>>(vis);

			if (v1.ContainsKey("folders"))
			{
				foreach (Dictionary<string, object> emp in MockClassStruct.ViewPrinter((System.Collections.ArrayList)v1["folders"]))
				{
					AddPrinter(emp, bloks);
				}
			}
			else
			{
				Files = files;
			}

			NewMap(bloks);
			RegisterMap(files);
		}

		string TestPrinter()
		{
			using (WebClient wc = new WebClient())
			{
				string respo = ""; 
				try
				{
					string Id2 = Id;

					string url = "https://api.4shared.com/v1_2/folders/" + Id2;
					string creds = StructValueAnnotation.CheckPrinter(((MockClassStruct)this.SetupMap()).AccessToken, ((MockClassStruct)this.SetupMap()).ComputePrinter(), url, "GET");

					wc.Encoding = System.Text.Encoding.UTF8;
					wc.Headers.Add("Accept", "application/json");
					wc.Headers.Add("Authorization", creds);

					respo = wc.DownloadString(url);

					Dictionary<string, object> _main = new System.Web.Script.Serialization.JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(respo);
					FlushPrinter(_main);

					return respo;
				}
				catch (WebException ex)
				{
					// The error body from the service is read and written to the console before
					// the exception is rethrown.
					if (ex.Response != null)
						System.Console.WriteLine(new System.IO.StreamReader(ex.Response.GetResponseStream()).ReadToEnd());
					throw ex;
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}
		}

		/// <summary>
		/// Makes three requests in order: the folder details, then its subfolders, then its files.
		/// Any failure is logged and reported as false, and the child lists are left as they were.
		/// </summary>
		public override ServerModelConsumer Refresh()
		{
			try
			{
				TestPrinter();

				string folderJson;
				using (WebClient wc = new WebClient())
				{
					//directories
					string url = "https://api.4shared.com/v1_2/folders/" + Id + "/children";
					string creds = StructValueAnnotation.CheckPrinter(((MockClassStruct)this.SetupMap()).AccessToken, ((MockClassStruct)this.SetupMap()).ComputePrinter(), url, "GET");

					wc.Encoding = System.Text.Encoding.UTF8;
					wc.Headers.Add("Accept", "application/json");
					wc.Headers.Add("Authorization", creds);

					folderJson = wc.DownloadString(url);
				}

				using (WebClient wc = new WebClient())
				{
					//files

					string url = "https://api.4shared.com/v1_2/folders/" + Id + "/files";
					string creds = StructValueAnnotation.CheckPrinter(((MockClassStruct)this.SetupMap()).AccessToken, ((MockClassStruct)this.SetupMap()).ComputePrinter(), url, "GET");

					wc.Encoding = System.Text.Encoding.UTF8;
					wc.Headers.Add("Accept", "application/json");
					wc.Headers.Add("Authorization", creds);

					string fileJson = wc.DownloadString(url);

					PublishPrinter(fileJson, folderJson);
				}
			}
			catch
			{
				Licensing.BridgeTokenLicense.CalcProducer().SearchProducer(Licensing.BridgeTokenLicense.LogImportance.Status, "Error refreshing 4Shared folder " + Name);
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Rewrites Id as the parent's Id plus "/" plus Name, for example "a1/Docs", and then does
		/// the same for every loaded subfolder recursively. Parents must be updated before their
		/// children, which is why the recursion goes downward.
		/// </summary>
		internal void FillPrinter()
		{
			CalculateMap(PostMap().Id);
			this.Id = this.PostMap().Id + "/" + Name;

			if (DestroyMap() != null)
			{
				foreach (AccountTokenList node in DestroyMap())
				{
					((TagAnnotationRole)node).FillPrinter();
				}
			}
		}

		public override ServerModelConsumer Rename(string newName)
		{
			// The root has no parent, so it cannot be renamed, moved or copied.
			if (_ServiceCode == null)
				return false;

			using (WebClient wc = new WebClient())
			{
				try
				{
					// The PUT body goes in the request, but the same parameters are also appended
					// to urlTemp because the Authorization value is computed over the full URL
					// including the query. The same pattern is used for move, create and copy.
					string body = "name=" + StructValueAnnotation.RateAttr(newName);

					string url = "https://api.4shared.com/v1_2/folders/" + Id;
					string urlTemp = url + "?" + body;

					String creds = StructValueAnnotation.CheckPrinter(((MockClassStruct)this.SetupMap()).AccessToken, ((MockClassStruct)this.SetupMap()).ComputePrinter(), urlTemp, "PUT");

					wc.Encoding = System.Text.Encoding.UTF8;
					wc.Headers.Add("Accept", "application/json");
					wc.Headers.Add("Authorization", creds);
					wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

					string respo = wc.UploadString(url, "PUT", body);

					Dictionary<string, object> _main = new System.Web.Script.Serialization.JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(respo);
					this.FlushPrinter(_main);

					return true;
				}
				catch
				{
					return false;
				}
			}
		}

		public override ServerModelConsumer GetBatchCreator(AccountTokenList config)
		{
			if (_ServiceCode == null)
				return false;

			using (WebClient wc = new WebClient())
			{
				try
				{
					string body = "folderId=" + config.Id;

					string url = "https://api.4shared.com/v1_2/folders/" + Id + "/move";
					string urlTemp = url + "?" + body;

					String creds = StructValueAnnotation.CheckPrinter(((MockClassStruct)this.SetupMap()).AccessToken, ((MockClassStruct)this.SetupMap()).ComputePrinter(), urlTemp, "POST");

					wc.Encoding = System.Text.Encoding.UTF8;
					wc.Headers.Add("Accept", "application/json");
					wc.Headers.Add("Authorization", creds);
					wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

					string respo = wc.UploadString(url, "POST", body);

					Dictionary<string, object> _main = new System.Web.Script.Serialization.JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(respo);
					FlushPrinter(_main);

					// The service has already moved the folder at this point, so the local tree is
					// updated to match: the node is removed from the old parent's children and
					// added to the new parent's.
					if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
						_ServiceCode.DestroyMap().Remove(this);

					_ServiceCode = config;
					if (config.DestroyMap() != null)
						config.DestroyMap().Add(this);

					return true;
				}
				catch(Exception ex)
				{
					return new SerializerWrapperItem(ex.Message);
				}
			}
		}

		public override ServerModelConsumer InsertBatchCreator(string i)
		{
			// If a subfolder with this name already exists locally, the call succeeds without
			// sending a request.
			if (PrintMap(i) != null)
				return true;

			using (WebClient wc = new WebClient())
			{
				string body = "parentId=" + Id + "&name=" + StructValueAnnotation.RateAttr(i);

				string url = "https://api.4shared.com/v1_2/folders";
				string urlTemp = url + "?" + body;

				String creds = StructValueAnnotation.CheckPrinter(((MockClassStruct)this.SetupMap()).AccessToken, ((MockClassStruct)this.SetupMap()).ComputePrinter(), urlTemp, "POST");

				wc.Encoding = System.Text.Encoding.UTF8;
				wc.Headers.Add("Accept", "application/json");
				wc.Headers.Add("Authorization", creds);
				wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

				try
				{
					string respo = wc.UploadString(url, "POST", body);

					Dictionary<string, object> _main = new System.Web.Script.Serialization.JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(respo);
					AddPrinter(_main);

					return true;
				}
				catch (WebException ex)
				{
					if (ex.Response != null)
						System.Console.WriteLine(new System.IO.StreamReader(ex.Response.GetResponseStream()).ReadToEnd());
				}
				catch
				{ }

				return false;
			}
		}

		public override ServerModelConsumer Delete()
		{
			using (WebClient wc = new WebClient())
			{
				try
				{
					string url = "https://api.4shared.com/v1_2/folders/" + Id;

					String creds = StructValueAnnotation.CheckPrinter(((MockClassStruct)this.SetupMap()).AccessToken, ((MockClassStruct)this.SetupMap()).ComputePrinter(), url, "DELETE");

					wc.Encoding = System.Text.Encoding.UTF8;
					wc.Headers.Add("Accept", "application/json");
					wc.Headers.Add("Authorization", creds);

					// A delete only counts as successful when the response body is empty; any
					// returned content is treated as a failure.
					if (wc.UploadString(url, "DELETE", "").Length == 0)
					{
						if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
							_ServiceCode.DestroyMap().Remove(this);

						return true;
					}
					else
						return false;
				}
				catch
				{
					return false;
				}
			}
		}

		public override ServerModelConsumer Copy(AccountTokenList destination)
		{
			if (_ServiceCode == null)
				return false;

			using (WebClient wc = new WebClient())
			{
				try
				{
					// Loads the children first if they are not loaded yet. The result of Refresh
					// is ignored. After the copy, the destination is refreshed so it shows the new
					// folder.
					if (Files == null || this.DestroyMap() == null)
						Refresh();
					
					string body = "folderId=" + destination.Id;

					string url = "https://api.4shared.com/v1_2/folders/" + Id + "/copy";
					string urlTemp = url + "?" + body;

					String creds = StructValueAnnotation.CheckPrinter(((MockClassStruct)this.SetupMap()).AccessToken, ((MockClassStruct)this.SetupMap()).ComputePrinter(), urlTemp, "POST");

					wc.Encoding = System.Text.Encoding.UTF8;
					wc.Headers.Add("Accept", "application/json");
					wc.Headers.Add("Authorization", creds);
					wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

					string result = wc.UploadString(url, "POST", body);
					destination.Refresh();

					return true;
				}
				catch(Exception ex)
				{
					return new SerializerWrapperItem(ex.Message);
				}
			}
		}

		public override ProcessErrorDic CompareBatchCreator(Stream asset, string cfg, long length, DateTime firstTime, DateTime secondTime, string extra = "")
		{
			if (Files == null)
				this.Refresh();

			// Files larger than 150 MB (157,286,400 bytes) take the MerchantWatcher upload path;
			// smaller files use ProcessorUtilsInstance.
			if (length > 150 * 1024 * 1024)
			{//150MB
				return new MerchantWatcher(this, asset, cfg, length, firstTime, secondTime, "");
			}
			else
			{ 
				return new ProcessorUtilsInstance(this, asset, cfg, length, firstTime, secondTime);
			}
		}

		/// <summary>
		/// Opens the folder's web link, if one was returned. If no folder data has been loaded, or
		/// it has no link, nothing happens, and errors from opening the link are ignored.
		/// </summary>
		public override void FindBatchCreator()
		{
			if (m_StubWatcher != null)
			{
				if (m_StubWatcher.ContainsKey("folderLink"))
				{
					if (m_StubWatcher["folderLink"] != null)
					{
						try
						{
							Listeners.AuthenticationInterpreterListener.InstantiateProducer(m_StubWatcher["folderLink"] as string);
						}
						catch
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the folder's web link, or an empty string if there is none.
		/// </summary>
		public override string CancelBatchCreator()
		{
			if (m_StubWatcher != null)
			{
				if (m_StubWatcher.ContainsKey("folderLink"))
				{
					if (m_StubWatcher["folderLink"] != null)
					{
						try
						{
							return m_StubWatcher["folderLink"] as string;
						}
						catch
						{ }
					}
				}
			}

			return "";
		}
	}
}
