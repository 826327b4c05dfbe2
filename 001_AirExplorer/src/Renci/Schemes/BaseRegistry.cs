/*
 * Represents one Box folder and carries out folder operations against the Box REST API through
 * WebClient requests, each authorized with the bearer token of the account consumer returned by
 * SetupMap(). Every constructor fills the folder's fields through CalculateVisitor, either from a
 * JSON dictionary it is given or from one fetched by Id in StartVisitor. Refresh loads the
 * children in ResetVisitor, which fetches offset pages in parallel on the thread pool.
 * ResetVisitor falls back to PostVisitor's sequential marker paging when the folder is very large
 * or the gathered rows don't add up to the reported total. StopVisitor turns each listing entry
 * into a child folder or file. Most failures are logged through BridgeTokenLicense's producer and
 * returned as false or as a SerializerWrapperItem instead of being thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web.Script.Serialization;
using AirExplorer.Annotations;
using AirExplorer.Composer;
using AirExplorer.Dictionaries;
using AirExplorer.Items;
using AirExplorer.Licensing;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using AirExplorer.Resolver;
using CloudClient.Model;
using Renci.Consumers;
using Renci.Instances;

namespace Renci.Schemes
{
	internal class BaseRegistry : AccountTokenList
	{
		/// <summary>
		/// Fetches the folder by id; vis is appended to the name as " [vis]" when AwakeMap() yields
		/// null or empty after parsing.
		/// </summary>
		public BaseRegistry(string config, string vis, CustomerModelConsumer helper)
		{
			// A null _ServiceCode means no parent object is attached, and Rename, GetBatchCreator
			// and Delete then return false without any request.
			_ServiceCode = null;
			EnableMap(helper);
			Id = config;
			_InterpreterRegistry = vis;
			// Passing false means a failed fetch is only logged, so the object is still built with
			// just Id set.
			StartVisitor(false);
		}

		public BaseRegistry(string last, CustomerModelConsumer visitor)
		{
			_ServiceCode = null;
			EnableMap(visitor);
			Id = last;
			StartVisitor(false);
		}
			
		/// <summary>
		/// Builds a child from a listing entry; selection must be a BaseRegistry because the cast
		/// that shares its map throws otherwise.
		/// </summary>
		public BaseRegistry(Dictionary<string, object> param, AccountTokenList selection)
		{
			_ServiceCode = selection;
			EnableMap(((BaseRegistry)selection).SetupMap());
			CalculateVisitor(param);
		}
			
		public BaseRegistry(Dictionary<string, object> item, CustomerModelConsumer connection)
		{
			_ServiceCode = null;
			EnableMap(connection);
			CalculateVisitor(item);
		}

		/// <summary>
		/// After the base copy, takes the Box-specific fields from res; if res is not a
		/// BaseRegistry, the first access throws NullReferenceException.
		/// </summary>
		public override void RateBatchCreator(PrototypeCode res)
		{
			base.RateBatchCreator(res);

			_CandidateRegistry = (res as BaseRegistry).MapVisitor();
			classRegistry = (res as BaseRegistry).AddVisitor();
			valueRegistry = (res as BaseRegistry).PublishVisitor();
			m_WrapperRegistry = (res as BaseRegistry).OrderVisitor();
			definitionRegistry = (res as BaseRegistry).InvokeVisitor();
			m_RoleRegistry = (res as BaseRegistry).Tags;
		}

		/// <summary>
		/// Builds a slash path by recursing through parents, e.g. "All Files" &gt; "A" &gt; "B"
		/// gives "All Files/A/B". A parent whose id comes from AwakeMap() is created and cached on
		/// first use, so the first call can issue one fetch per ancestor level.
		/// </summary>
		public override string OrderBatchCreator()
		{
			if (_ServiceCode == null && AwakeMap() != null)
				_ServiceCode = new BaseRegistry(AwakeMap(), (CustomerModelConsumer)SetupMap());

			if (_ServiceCode != null)
				return _ServiceCode.OrderBatchCreator() + "/" + Name;
			return Name;
		}

		void CalculateVisitor(Dictionary<string, object> init)
		{
			// Records the local time of the last parse; RateBatchCreator copies it through
			// PublishVisitor.
			valueRegistry = DateTime.Now;

			if (init.ContainsKey("url"))
				classRegistry = (string)init["url"];
			else
				classRegistry = null;

			if (init.ContainsKey("shared_link"))
				_CandidateRegistry = init["shared_link"] as Dictionary<string, object>;
			else
				_CandidateRegistry = null;

			 // "name" and "id" are required: a missing key throws KeyNotFoundException, which
			 // StartVisitor catches and logs.
			 Name = (string)init["name"];
			 Id = (string)init["id"];

			if (init.ContainsKey("parent") && init["parent"] != null)
			{
				Dictionary<string, object> parent = (Dictionary<string, object>)init["parent"];
				CalculateMap((string)parent["id"]);
			}
			else
			{
				CalculateMap(null);
			}

			DateTime time;
			// RoundtripKind keeps the offset or UTC kind of the ISO 8601 timestamp. A null or
			// unparsable value leaves time at DateTime.MinValue, and that value is what gets
			// stored.
			DateTime.TryParse((string)init["content_created_at"], null, System.Globalization.DateTimeStyles.RoundtripKind, out time);
			RemoveMock(time);
			DateTime.TryParse((string)init["content_modified_at"], null, System.Globalization.DateTimeStyles.RoundtripKind, out time);
			CheckMock(time);

			// The deserializer produces different numeric types depending on magnitude, so parsing
			// the ToString text accepts any of them.
			if (init.ContainsKey("size"))
				Size = long.Parse(init["size"].ToString());

			// A failed TryParse writes false into the field, so the field never keeps an older
			// value.
			if (init.ContainsKey("has_collaborations"))
				bool.TryParse(init["has_collaborations"].ToString(), out m_WrapperRegistry);

			if (init.ContainsKey("is_externally_owned"))
				bool.TryParse(init["is_externally_owned"].ToString(), out definitionRegistry);

			// Applies only to folders with no parent id. The name gets the vis suffix when one was
			// given; otherwise it is replaced by the consumer's root entry for this Id, if that
			// entry exists.
			if ((AwakeMap() == null || AwakeMap().Length == 0))
			{
				if (_InterpreterRegistry != null)
					Name += " [" + _InterpreterRegistry + "]";
				else
				{
					AccountTokenList myroot = ((CustomerModelConsumer)SetupMap()).CustomizeConfiguration(Id);
					if (myroot != null)
						Name = myroot.Name;
				}
			}

			if (init.ContainsKey("tags"))
			{
				// When "tags" is absent, the previous tags are kept.
				m_RoleRegistry = CustomerModelConsumer.UpdateConfiguration((ArrayList)init["tags"]);
			}
		}
			
		/// <summary>
		/// Converts one listing entry into a child. counter and filter default to this folder's
		/// live lists. An entry whose name IncludeMap matches against an existing child is dropped
		/// and null is returned, as it is for any type other than folder or file.
		/// </summary>
		PrototypeCode StopVisitor(Dictionary<string, object> setup, List<AccountTokenList> counter = null, List<MapperCode> filter = null)
		{
			if (counter == null)
				counter = DestroyMap();

			if (filter == null)
				filter = Files;

			if ((string)setup["type"] == "folder")
			{
				BaseRegistry f2 = new BaseRegistry(setup, this);
				// The folder check and the add happen under one lock, so concurrent callers cannot
				// both add the same name.
				lock (counter)
				{
					if (counter.Any(f => IncludeMap(f.Name, f2.Name)))
						return null;
					counter.Add(f2);
					return f2;
				}
			}
			else if ((string)setup["type"] == "file")
			{
				TokenRegistry f2 = new TokenRegistry(setup, this);
				if (!filter.Any(f => IncludeMap(f.Name, f2.Name)))
				{
					filter.Add(f2);
					return f2;
				}
			}
			return null;
		}

		/// <summary>
		/// Refetches this folder's metadata by Id. When isvalue is true the error is rethrown after
		/// logging; the constructors pass false.
		/// </summary>
		void StartVisitor(bool isvalue = true)
		{
			using (WebClient wc = new WebClient())
			{
				string response = "";
				try
				{
					var id = Id;
					wc.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);
					// The fields list limits the response to the attributes CalculateVisitor
					// reads.
					response = (SetupMap() as CustomerModelConsumer).ReflectConfiguration(wc, "https://api.box.com/2.0/folders/" + id + "?fields=id,name,content_created_at,parent,content_modified_at,size,shared_link,sha1,lock,has_collaborations,is_externally_owned,tags");

					// MaxJsonLength is raised because the serializer's default limit would reject
					// very large responses.
					JavaScriptSerializer ser = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
					var dict = ser.Deserialize<Dictionary<string, object>>(response);
					CalculateVisitor(dict);
				}
				catch (Exception ex)
				{
					var tip = BridgeTokenLicense.CalcProducer();
					var key = BridgeTokenLicense.LogImportance.Detailed;
					var value = "Error refreshing informtaion for Box folder " + (Name ?? "") + ex.Message;
					tip.SearchProducer(key, value);

					if (isvalue)
						throw;
				}
			}
		}

		/// <summary>
		/// Fetches one offset page: limit indexOf_var1 from offset map_Z, e.g. 100 and 250 asks for
		/// items 250–349. role receives Box's total_count, and is 0 whenever null is returned.
		/// </summary>
		ArrayList ManageVisitor(int indexOf_var1, int map_Z, out int role)
		{
			try
			{
				// When PostConfiguration(null) is false, the shorter list omits the collaboration,
				// ownership and tag fields, so those flags parse as false.
				string fields = (SetupMap() as CustomerModelConsumer).PostConfiguration(null) ?
							"fields=id,name,content_created_at,parent,content_modified_at,size,shared_link,sha1,lock,has_collaborations,is_externally_owned,tags"
							: "fields=id,name,content_created_at,parent,content_modified_at,size,shared_link,sha1";
				JavaScriptSerializer ser = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
				using (WebClient wc = new WebClient())
				{
					string range = fields + "&limit=" + indexOf_var1 + "&offset=" + map_Z;
					wc.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);
					wc.Encoding = System.Text.Encoding.UTF8;
					string result = (SetupMap() as CustomerModelConsumer).ReflectConfiguration(wc, "https://api.box.com/2.0/folders/" + Id + "/items?" + range);
					Dictionary<string, object> dict = ser.Deserialize<Dictionary<string, object>>(result);

					if (!dict.ContainsKey("entries"))
					{
						var tip3 = BridgeTokenLicense.CalcProducer();
						var key3 = BridgeTokenLicense.LogImportance.Detailed;
						var value3 = "Error refreshing Box folder " + (Name ?? "") + ", Box didn't return the list of entries in the folder";
						tip3.SearchProducer(key3, value3);

						role = 0;
						return null;
					}
					else
					{
						role = int.Parse(dict["total_count"].ToString());
						return CustomerModelConsumer.UpdateConfiguration((ArrayList)dict["entries"]);
					}
				}
			}
			catch (Exception ex)
			{
				string msg = ex.Message;
				if (ex.InnerException != null)
					msg += " " + ex.InnerException.Message;

				role = 0;
				var name = Name ?? "";
				try
				{
					// The full path is only for the log message; OrderBatchCreator may go to the
					// network and fail, and the empty catch then keeps the plain name.
					name = OrderBatchCreator();
				}
				catch
				{
				}

				var tip5 = BridgeTokenLicense.CalcProducer();
				var key5 = BridgeTokenLicense.LogImportance.Status;
				var value5 = "Error refreshing Box folder " + name + " " + msg;
				tip5.SearchProducer(key5, value5);
				return null;
			}
		}
			
		/// <summary>
		/// Lists children sequentially with marker paging, 300 entries per request. It gathers into
		/// fresh lists and installs them with NewMap and RegisterMap only after the last page.
		/// </summary>
		bool PostVisitor()
		{
			string result = "";
			try
			{
				string fields = (SetupMap() as CustomerModelConsumer).PostConfiguration(null) ?
							"fields=id,name,content_created_at,parent,content_modified_at,size,shared_link,sha1,lock,has_collaborations,is_externally_owned,tags"
							: "fields=id,name,content_created_at,parent,content_modified_at,size,shared_link,sha1";
				List<AccountTokenList> myresult2 = new List<AccountTokenList>();
				List<MapperCode> myfiles2 = new List<MapperCode>();
				JavaScriptSerializer ser = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
				int count = 0;
				string next = "";

				do
				{
					using (WebClient wc = new WebClient())
					{
						// usemarker=true makes Box return a next_marker, which is fed back in
						// until none comes.
						string range = fields + "&limit=" + 300 + "&usemarker=true";
						if (!string.IsNullOrEmpty(next))
							range += "&marker=" + next;
						wc.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);
						wc.Encoding = System.Text.Encoding.UTF8;
						result = (SetupMap() as CustomerModelConsumer).ReflectConfiguration(wc, "https://api.box.com/2.0/folders/" + Id + "/items?" + range);
					}

					Dictionary<string, object> dict = ser.Deserialize<Dictionary<string, object>>(result);
					if (!dict.ContainsKey("entries"))
					{
						// On a response without entries, the pages gathered so far are installed
						// before returning false.
						DisableMap(myresult2);
						Files = myfiles2;
						var tip3 = BridgeTokenLicense.CalcProducer();
						var key3 = BridgeTokenLicense.LogImportance.Detailed;
						var value3 = "Error refreshing Box folder " + (Name == null ? "" : Name) + ", Box didn't return the list of entries in the folder";
						tip3.SearchProducer(key3, value3);
						return false;
					}
					count = 0;
					foreach (Dictionary<string, object> child in CustomerModelConsumer.UpdateConfiguration((ArrayList)dict["entries"]))
					{
						StopVisitor(child, myresult2, myfiles2);
						count++;
					}

					// A missing, null or empty next_marker ends the loop.
					if (dict.ContainsKey("next_marker"))
					{
						next = dict["next_marker"] as string;
					}
					else
					{
						next = "";
					}
				}
				while (!string.IsNullOrEmpty(next));

				NewMap(myresult2);
				RegisterMap(myfiles2);
			}
			catch (Exception ex)
			{
				string msg = ex.Message;
				if (ex.InnerException != null)
					msg += " " + ex.InnerException.Message;

				var tip5 = BridgeTokenLicense.CalcProducer();
				var key5 = BridgeTokenLicense.LogImportance.Status;
				var value5 = "Error refreshing Box folder " + (Name != null ? Name : "") + " " + msg;
				tip5.SearchProducer(key5, value5);
				return false;
			}
			return true;
		}
			
		/// <summary>
		/// Requests 150 entries at offset 0 to learn the total, then queues one 100-entry request
		/// per remaining page. For a total of 420, workers start at offsets 150, 250 and 350, and
		/// all of them are awaited before the rows are used.
		/// </summary>
		ServerModelConsumer ResetVisitor()
		{
			DateTime t1 = DateTime.Now;
			try
			{
				List<AccountTokenList> myresult2 = new List<AccountTokenList>();
				List<MapperCode> myfiles2 = new List<MapperCode>();
				int cursor = 150;
				int existing_count = 0;
				int count;
				ArrayList rows = ManageVisitor(cursor, 0, out count);

				if (rows != null)
				{
					// At 299000 or more items the offset approach is skipped and the whole listing
					// uses marker paging.
					if (count >= 299000)
					{
						return PostVisitor();
					}
					bool failed = false;
					List<ManualResetEvent> handles = new List<ManualResetEvent>();
					existing_count += cursor;
					// The workers capture the cursor variable itself, and it does not change after
					// this point, so every worker requests 100.
					cursor = 100;

					while (existing_count < count)
					{
						ManualResetEvent oEvent = new ManualResetEvent(false);
						// Each worker's offset comes in through the state argument, because
						// existing_count keeps advancing in the loop. oEvent is set in finally, so
						// WaitOne cannot hang if a worker throws.
						ThreadPool.QueueUserWorkItem(delegate(object arg)
							{
								try
								{
									int _count;
									ArrayList _rows = ManageVisitor(cursor, (int)arg, out _count);
									if (_rows != null)
									{
										// Rows are appended in completion order, not offset order,
										// under a lock on the shared list.
										lock (rows)
											rows.AddRange(_rows);
									}
									else
										failed = true;
								}
								finally
								{
									oEvent.Set();
								}
							}, existing_count);
						handles.Add(oEvent);

						existing_count += cursor;
					}

					if (handles.Count > 0)
					{
						foreach (ManualResetEvent ev in handles)
						{
							ev.WaitOne();
						}
					}

					// A row count that differs from total_count (e.g. items changed between
					// requests, or a page failed) triggers a full marker rescan. A failure with
					// matching counts returns false.
					if (rows.Count != count)
					{
						return PostVisitor();
					}
					else if (failed)
					{
						return false;
					}
					else
					{
						// StopVisitor's name check drops duplicates that page shifts may introduce
						// between offset requests.
						foreach (Dictionary<string, object> child in rows)
						{
							StopVisitor(child, myresult2, myfiles2);
						}
						NewMap(myresult2);
						RegisterMap(myfiles2);
					}
				}
				else
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				string msg = ex.Message;
				if (ex.InnerException != null)
					msg += " " + ex.InnerException.Message;

				string name = Name == null ? "" : Name;
				try
				{
					name = OrderBatchCreator();
				}
				catch
				{
				}

				var tip5 = BridgeTokenLicense.CalcProducer();
				var key5 = BridgeTokenLicense.LogImportance.Status;
				var value5 = "Error refreshing Box folder " + name + " " + msg;
				tip5.SearchProducer(key5, value5);
				// Unlike the non-exception paths, an exception returns the message as a
				// SerializerWrapperItem rather than false.
				return new SerializerWrapperItem(msg);
			}
			return true;
		}

		public override ServerModelConsumer Refresh()
		{
			return ResetVisitor();
		}

		/// <summary>
		/// The result of CollectSetter is placed into the JSON unquoted, so it must already be a
		/// JSON string literal. On success the response is re-parsed, which updates Name.
		/// </summary>
		public override ServerModelConsumer Rename(string newName)
		{
			if (_ServiceCode != null)
			{
				using (WebClient wc = new WebClient())
				{
					try
					{
						newName = AuthenticationInterpreterListener.CollectSetter(newName);
						string payload = "{\"name\": " + newName + "}";
						wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
						wc.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);
						string result = (SetupMap() as CustomerModelConsumer).CreateConfiguration(wc, "https://api.box.com/2.0/folders/" + Id, "PUT", payload);

						JavaScriptSerializer ser = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
						var dict = ser.Deserialize<Dictionary<string, object>>(result);
						CalculateVisitor(dict);

						return true;
					}
					catch (Exception ex)
					{
						return new SerializerWrapperItem(ex.Message);
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Moves this folder under asset by PUTting a new parent; it returns false when asset is
		/// the object PostMap() returns. On success the folder is moved from the old parent's child
		/// list to the new parent's list, and it becomes the new _ServiceCode.
		/// </summary>
		public override ServerModelConsumer GetBatchCreator(AccountTokenList asset)
		{
			if (_ServiceCode != null)
			{
				if (asset == PostMap())
					return false;

				string payload = "{\"parent\": { \"id\": " + asset.Id + "} }";
				int progress = 0;

				do
				{
					using (WebClient wc = new WebClient())
					{
						try
						{
							wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
							wc.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);
							string result = (SetupMap() as CustomerModelConsumer).CreateConfiguration(wc, "https://api.box.com/2.0/folders/" + Id, "PUT", payload);

							JavaScriptSerializer ser = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
							var dict = ser.Deserialize<Dictionary<string, object>>(result);
							CalculateVisitor(dict);

							if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
								_ServiceCode.DestroyMap().Remove(this);
							_ServiceCode = asset;
							if (asset.DestroyMap() != null)
								asset.DestroyMap().Add(this);

							return true;
						}
						catch (Exception ex)
						{
							// For the collaborated-subfolder error on the first try, the request
							// is retried once with owned_by set to the account user. progress
							// becomes 1, the loop repeats, and any second failure returns its
							// message.
							if (ex.Message.Contains("Cannot move a collaborated subfolder to a private folder") && progress == 0)
							{
								payload = "{\"parent\": { \"id\": " + asset.Id + "}, \"owned_by\": { \"id\": " + (SetupMap() as CustomerModelConsumer).UserId + "} }";
								if ((++progress) >= 2)
									return new SerializerWrapperItem(ex.Message);
								continue;
							}
							return new SerializerWrapperItem(ex.Message);
						}
					}
				}
				while (progress <= 1);

				return false;
			}

			return false;
		}

		/// <summary>
		/// Creates a subfolder named param. When PrintMap(param) is non-null, a ParserPredicate is
		/// returned without any request.
		/// </summary>
		public override ServerModelConsumer InsertBatchCreator(string param)
		{
			if (PrintMap(param) != null)
				return new ParserPredicate();

			using (WebClient wc = new WebClient())
			{
				try
				{
					param = AuthenticationInterpreterListener.CollectSetter(param);
					string payload = "{\"name\": " + param + ", \"parent\": {\"id\": \"" + Id + "\"}}";
					wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
					wc.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);
					string result = (SetupMap() as CustomerModelConsumer).CreateConfiguration(wc, "https://api.box.com/2.0/folders", "POST", payload);

					JavaScriptSerializer ser = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
					var dict = ser.Deserialize<Dictionary<string, object>>(result);
					// StopVisitor adds the new folder to this folder's live child lists; it
					// returns null if the name is already there.
					var newFolder = StopVisitor(dict) as BaseRegistry;
					if (newFolder != null)
					{
						// Empty lists, rather than null ones, keep Copy and CompareBatchCreator
						// from triggering a Refresh on the new folder.
						newFolder.DisableMap(new List<AccountTokenList>());
						newFolder.Files = new List<MapperCode>();
					}

					return new ParserPredicate();
				}
				catch (Exception ex)
				{
					return new SerializerWrapperItem(ex.Message);
				}
			}
		}

		/// <summary>
		/// recursive=true lets Box delete a non-empty folder. Afterwards the folder is removed from
		/// its parent's list and VisitConfiguration is called; any exception yields false.
		/// </summary>
		public override ServerModelConsumer Delete()
		{
			if (_ServiceCode == null)
				return false;

			using (WebClient wc = new WebClient())
			{
				try
				{
					wc.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);
					(SetupMap() as CustomerModelConsumer).CreateConfiguration(wc, "https://api.box.com/2.0/folders/" + Id + "?recursive=true", "DELETE", "");
					if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
						_ServiceCode.DestroyMap().Remove(this);
					(SetupMap() as CustomerModelConsumer).VisitConfiguration();
					return true;
				}
				catch
				{
					return false;
				}
			}
		}

		public override ServerModelConsumer Copy(AccountTokenList destination)
		{
			try
			{
				// The children must already be loaded, or a Refresh must succeed, before the copy
				// request is sent.
				if ((Files != null && DestroyMap() != null || (bool)Refresh()))
				{
					using (WebClient wc = new WebClient())
					{
						string payload = "{\"parent\": {\"id\" : " + destination.Id + "}}";
						wc.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);
						(SetupMap() as CustomerModelConsumer).CreateConfiguration(wc, "https://api.box.com/2.0/folders/" + Id + "/copy", "POST", payload);
						// The destination is refreshed so that the copy shows up in its listing.
						destination.Refresh();
						return true;
					}
				}
				else
					return false;
			}
			catch (Exception ex)
			{
				// A message containing "409" (HTTP Conflict) falls back to the base class copy.
				if (ex.Message.Contains("409"))
					return base.Copy(destination);

				return new SerializerWrapperItem(ex.Message);
			}
		}

		/// <summary>
		/// Errors from the refetch are only logged, so this always reports true.
		/// </summary>
		public ServerModelConsumer SetupVisitor()
		{
			StartVisitor(false);
			return true;
		}

		public ServerModelConsumer EnableVisitor(string[] info)
		{
			using (WebClient wc = new WebClient())
			{
				try
				{
					JavaScriptSerializer ser = new JavaScriptSerializer();
					ser.MaxJsonLength = Int32.MaxValue;
					// e.g. {"a","b"} joins to a","b, gets wrapped to "a","b" and yields
					// {"tags":["a","b"]}; an empty array sends [] and clears the tags. Values are
					// inserted unescaped, so they must not contain quotes or backslashes.
					string tags = string.Join("\",\"", info);
					if(tags.Length > 0)
					{
						tags = "\"" + tags + "\"";
					}
					string payload = "{\"tags\":[" + tags + "]}";
					wc.Headers.Add(HttpRequestHeader.ContentType, "application/json; charset=utf-8");
					wc.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);
					(SetupMap() as CustomerModelConsumer).CreateConfiguration(wc, "https://api.box.com/2.0/folders/" + Id, "PUT", payload);

					// The local tags are replaced only after the PUT succeeds.
					m_RoleRegistry = new ArrayList(info);

					return true;
				}
				catch (Exception ex)
				{
					return new SerializerWrapperItem(ex.Message);
				}
			}
		}

		/// <summary>
		/// Returns the upload object for a file in this folder, or null when the children are not
		/// loaded and Refresh fails. The lock makes concurrent callers wait for one listing instead
		/// of each refreshing.
		/// </summary>
		public override ProcessErrorDic CompareBatchCreator(Stream task, string connection, long dirlow, DateTime token2, DateTime map3, string vis4 = "")
		{
			lock (this)
			{
				if (Files == null && !(bool)Refresh())
					return null;
			}

			// Above 41943040 bytes (40 MiB), a seekable stream and PatchConfiguration() both lead
			// to RefRegistry; every other case uses ThreadWrapperItem.
			if (dirlow > 41943040 && task.CanSeek && (SetupMap() as CustomerModelConsumer).PatchConfiguration())
				return new RefRegistry(this, task, connection, dirlow, token2, map3, vis4);

			return new ThreadWrapperItem(this, task, connection, dirlow, token2, map3);
		}

		/// <summary>
		/// Opens the stored "url" when it is present, otherwise the folder's page built from Id;
		/// any exception is ignored.
		/// </summary>
		public override void FindBatchCreator()
		{
			var full = classRegistry;
			try
			{
				if (!string.IsNullOrEmpty(classRegistry))
					AuthenticationInterpreterListener.InstantiateProducer(full);
				else
					AuthenticationInterpreterListener.InstantiateProducer("https://app.box.com/folder/" + Id);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Reuses a cached shared link only when its access is "open" and it has a url or
		/// download_url; otherwise it PUTs a request for an open link. "url" is preferred, and
		/// failures return "".
		/// </summary>
		public override string CancelBatchCreator()
		{
            using (WebClient wc = new WebClient())
            {
                try
                {
                    Dictionary<string, object> link;
                    if (_CandidateRegistry != null)
                    {
                        link = _CandidateRegistry;
                        if (link != null && link.ContainsKey("access") && (string)link["access"] == "open")
                        {
                            if (link.ContainsKey("url"))
                                return (string)link["url"];
                            else if (link.ContainsKey("download_url"))
                                return (string)link["download_url"];
                        }
                    }

                    string payload = "{\"shared_link\": {\"access\": \"open\"}}";
                    wc.Headers.Add("Authorization", "Bearer " + (SetupMap() as CustomerModelConsumer).AccessToken);
                    string result = (SetupMap() as CustomerModelConsumer).CreateConfiguration(wc, "https://api.box.com/2.0/folders/" + Id, "PUT", payload);

                    JavaScriptSerializer ser = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                    var dict = ser.Deserialize<Dictionary<string, object>>(result);
                    link = (Dictionary<string, object>)dict["shared_link"];
                    _CandidateRegistry = link;

                    if (link.ContainsKey("url"))
                        return (string)link["url"];
                    else if (link.ContainsKey("download_url"))
                        return (string)link["download_url"];
                    else
                        return "";
                }
                catch
                {
                    return "";
                }
            }
		}

		/// <summary>
		/// Builds three action entries, metadata, collaborators and tags, each bound to this folder
		/// and labelled through CheckSetter.
		/// </summary>
		public override List<VisitorUtilsInstance> PopBatchDescriptor()
		{
			List<VisitorUtilsInstance> result = new List<VisitorUtilsInstance>();

			var metadataButton = new TaskModelConsumer(AuthenticationInterpreterListener.CheckSetter("METADATA"),
										new AttrUtilsInstance(this), "METADATA");
			result.Add(metadataButton);

            var collaboratorButton = new TestsPredicate(AuthenticationInterpreterListener.CheckSetter("COLLABORATORS"),
                                        new ServiceRegistry(this));
            result.Add(collaboratorButton);

            var tagsButton = new TaskModelConsumer(AuthenticationInterpreterListener.CheckSetter("TAGS"),
                                new AnnotationClient(this), "TAGS");
            result.Add(tagsButton);

			return result;
		}

		private DateTime valueRegistry = DateTime.MinValue;
		string _InterpreterRegistry;
		/// <summary>
		/// The shared_link object from the last parse or link request; CancelBatchCreator reads it.
		/// </summary>
		Dictionary <string,object> _CandidateRegistry;
		/// <summary>
		/// The "url" field, used by FindBatchCreator.
		/// </summary>
		string classRegistry;
		/// <summary>
		/// has_collaborations; it drives the icon and TestBatchDescriptor.
		/// </summary>
		bool m_WrapperRegistry;
		/// <summary>
		/// is_externally_owned; it picks the grey icon over the blue one.
		/// </summary>
		bool definitionRegistry;

		/// <summary>
		/// Tags from the last parse or from EnableVisitor.
		/// </summary>
		ArrayList m_RoleRegistry;
		public ArrayList Tags => m_RoleRegistry;

		/// <summary>
		/// A collaborated folder gets the grey icon when it is externally owned and the blue icon
		/// otherwise; a folder without collaborations gets no custom icon.
		/// </summary>
		public override CustomIcons InstantiateBatchInfo()
		{
            return m_WrapperRegistry
                ? (definitionRegistry ? CustomIcons.SharedFolderGrey : CustomIcons.SharedFolderBlue)
                : CustomIcons.None;
		}

        protected override void InterruptBatchInfo(CustomIcons def)
        {
            base.InterruptBatchInfo(def);
        }

		/// <summary>
		/// These accessors let RateBatchCreator copy private fields from another instance.
		/// </summary>
		internal DateTime PublishVisitor() { return valueRegistry; }
		internal string AddVisitor() { return classRegistry; }
		internal bool OrderVisitor() { return m_WrapperRegistry; }
		internal bool InvokeVisitor() { return definitionRegistry; }
		internal Dictionary<string, object> MapVisitor() { return _CandidateRegistry; }

		/// <summary>
		/// Reports has_collaborations as stored by the last parse.
		/// </summary>
		public override bool TestBatchDescriptor()
		{
			return m_WrapperRegistry;
		}
	}
}
