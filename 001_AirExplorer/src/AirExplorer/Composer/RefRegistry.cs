/*
 * Uploads one large stream as a chunked upload session over HTTP, in parts sent in parallel by
 * ImporterWrapperItem workers. SortBatchCreator is the entry point. It resumes the session named
 * by State if the server still knows it, and otherwise runs a preflight check and opens a new
 * session. DefineConfiguration then starts a worker for each part offset that is neither finished
 * nor running. Each worker's completion goes to SelectConfiguration, which records the part and
 * starts more work, or commits the file through PrintConfiguration once no part remains. The lock
 * on this instance guards the worker list and the finished-part list, because callbacks arrive on
 * worker threads.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using AirExplorer.Annotations;
using AirExplorer.Items;
using AirExplorer.Roles;
using AirExplorer.Dictionaries;
using Renci.Schemes;
using System.Security.Cryptography;
using AirExplorer.Listeners;
using AirExplorer.Resolver;
using Renci.Instances;
using System.Web.Script.Serialization;
using Renci.Consumers;
using System.Collections;
using AirExplorer.Lists;

namespace AirExplorer.Composer
{
	/// <summary>
	/// for large file
	/// </summary>
	internal class RefRegistry : ProcessErrorDic
	{
		/// <summary>
		/// Target folder or account list: it supplies the parent Id, the existing-file lookup, and
		/// through SetupMap() the access token, HTTP helpers and the parallel-part limit.
		/// </summary>
		private AccountTokenList _MethodRegistry;
		/// <summary>
		/// Upload session id; empty means no session is open yet.
		/// </summary>
		private string _StrategyRegistry = "";
		/// <summary>
		/// Parts the server has confirmed; ContainsOffset on it decides which offsets are skipped.
		/// </summary>
		UploadPartList collectionRegistry;
		/// <summary>
		/// Part size in bytes, taken from the server's session response; zero until a session is
		/// created or resumed.
		/// </summary>
		long schemaRegistry;

		/// <summary>
		/// Workers currently uploading a part; one is added on a successful start and removed in
		/// its completion callback.
		/// </summary>
		List<ImporterWrapperItem> _CodeRegistry = null;

		/// <summary>
		/// Limit on running workers; overwritten from PopConfiguration on every DefineConfiguration
		/// pass.
		/// </summary>
		private int m_PredicateRegistry = 5;
		/// <summary>
		/// recursively set to true if error occurs and signal to all uploads to cancel;
		/// </summary>
		private bool _TemplateRegistry, m_SystemRegistry;

		/// <summary>
		/// result5 is a saved session id: a non-empty value makes SortBatchCreator try to resume
		/// that session before creating a new one.
		/// </summary>
		public RefRegistry(AccountTokenList setup, Stream caller, string proc, long reference2Z, DateTime vis3, DateTime ord4, string result5)
			: base(caller, proc, reference2Z, vis3, ord4, result5)
		{
			// Clears both the error-cancel flag and the user-cancel flag before any work starts.
			this._TemplateRegistry = m_SystemRegistry = false;
			_MethodRegistry = setup;
			this.State = result5;
			collectionRegistry = new UploadPartList();
			_CodeRegistry = new List<ImporterWrapperItem>();
		}

		#region Authenticate

		/// <summary>
		/// Preflight with the OPTIONS verb, using the file name, parent id and total size
		/// m_ClassCode; it targets the existing file's URL when InitMap finds one. A single counter
		/// covers both retry kinds: 429 is retried up to 15 times with a CalcConfiguration backoff,
		/// and 409/404 triggers Refresh and a retry while the counter is below 5. Every other error
		/// is rethrown through VerifyConfiguration.
		/// </summary>
		private bool LogoutConfiguration()
		{
			int dsCode = 0;
			while (true)
			{
				try
				{
					string receiver = "https://api.box.com/2.0/files/content";
					MapperCode @file = _MethodRegistry.InitMap(_CandidateCode);
					if (@file != null)
						receiver = "https://api.box.com/2.0/files/" + @file.Id + "/content";

					string method = AuthenticationInterpreterListener.CollectSetter(_CandidateCode);
					string param = "{\"name\": " + method + ", \"parent\": {\"id\": \"" + _MethodRegistry.Id + "\"}, \"size\": " + m_ClassCode.ToString() + "}";
					using (WebClient line = new WebClient())
					{
						line.Headers.Add(HttpRequestHeader.ContentType, "application/json");
						line.Headers.Add("Authorization", "Bearer " + _MethodRegistry.SetupMap().AccessToken);

						_MethodRegistry.SetupMap().CreateConfiguration(line, receiver, "OPTIONS", param);
					}
					break;
				}
				catch (WebException exLine)
				{
					if (exLine.Message.Contains("429"))//too many requests
					{
						if (dsCode >= 15)
							throw CustomerModelConsumer.VerifyConfiguration(exLine);

						Thread.Sleep(CustomerModelConsumer.CalcConfiguration(dsCode) * 1000);
						dsCode++;
						continue;
					}
					else if (exLine.Message.Contains("409") || exLine.Message.Contains("404"))
					{
						//409 conflict
						if (dsCode < 5)
						{
							_MethodRegistry.Refresh();
							dsCode++;
							continue;
						}
					}

					throw CustomerModelConsumer.VerifyConfiguration(exLine);
				}
			}
			return true;
		}
		#endregion


		#region "Authenticated, but stopped while uploading"
		/// <summary>
		/// Creates the upload session, sending folder_id only for a new file, since an existing
		/// file is addressed by its id in the URL. The counter starts at 1, so a 429 is retried 7
		/// times before the 8th throws. Any other WebException is rethrown at once.
		/// </summary>
		private void InstantiateConfiguration()
		{
			_MethodRegistry.SetupMap().AwakeConfiguration();
			bool errLine = false;
			int dsCode = 1;
			while (!errLine)
			{
				try
				{
					string receiver = "https://upload.box.com/api/2.0/files/upload_sessions";

					MapperCode @file = _MethodRegistry.InitMap(_CandidateCode);
					if (@file != null)
						receiver = "https://upload.box.com/api/2.0/files/" + @file.Id + "/upload_sessions";

					string method = AuthenticationInterpreterListener.CollectSetter(_CandidateCode);
					string param = "{\"file_name\": " + method + ", ";
					if (@file == null)
						param += "\"folder_id\": \"" + _MethodRegistry.Id + "\", ";
					param += " \"file_size\": " + m_ClassCode.ToString() + "}";
					using (WebClient line = new WebClient())
					{
						line.Headers.Add(HttpRequestHeader.ContentType, "application/json");
						line.Headers.Add("Authorization", "Bearer " + _MethodRegistry.SetupMap().AccessToken);

						string VarRelUtil = _MethodRegistry.SetupMap().CreateConfiguration(line, receiver, "POST", param);
						// Stores the part size and session id from the response; the parts cannot
						// be laid out until schemaRegistry is set.
						CompareConfiguration(VarRelUtil);
					}
					errLine = true;
				}
				catch (WebException exLine)
				{
					if (exLine.Message.Contains("429"))//too many requests
					{
						if (dsCode >= 8)
							throw CustomerModelConsumer.VerifyConfiguration(exLine);
					}
					else
						throw CustomerModelConsumer.VerifyConfiguration(exLine);

					Thread.Sleep(CustomerModelConsumer.CalcConfiguration(dsCode) * 1000);
					dsCode++;
				}
			}
		}

		/// <summary>
		/// Parses a session response and stores part_size and id. State is set to the id, so it can
		/// be saved and passed back to the constructor later to resume.
		/// </summary>
		private void CompareConfiguration(string param)
		{
			JavaScriptSerializer encoder = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
			Dictionary<string, object> _ClassUtil = encoder.Deserialize<Dictionary<string, object>>(param);
			this.schemaRegistry = Int64.Parse(_ClassUtil["part_size"].ToString());
			this._StrategyRegistry = (string)_ClassUtil["id"];
			int UtilSer = int.Parse(_ClassUtil["num_parts_processed"].ToString());
			this.State = _StrategyRegistry;
		} 
		#endregion

		#region "Uploading"
		/// <summary>
		/// Resumes an existing session: it reloads the part size, then pages through the uploaded
		/// parts 1000 at a time. For example, 2500 parts come in pages of 1000, 1000 and 500, and
		/// the short page ends the loop. Any exception returns false, so the caller drops the
		/// session and starts a new one.
		/// </summary>
		private bool CallConfiguration()
		{
			try
			{
				using (WebClient line = new WebClient())
				{
					line.Headers.Add(HttpRequestHeader.ContentType, "application/json");
					line.Headers.Add("Authorization", "Bearer " + _MethodRegistry.SetupMap().AccessToken);

					string receiver = "https://upload.box.com/api/2.0/files/upload_sessions/" + this.State;
					string method = _MethodRegistry.SetupMap().ReflectConfiguration(line, receiver);
					CompareConfiguration(method);

					List<UploadPart> _ServiceUtil = new List<UploadPart>();
					int helper2Util = 0;
					int partCount;
					do
					{
						string query = "?limit=" + 1000.ToString() + "&offset=" + helper2Util.ToString();
						string partsJson = _MethodRegistry.SetupMap().ReflectConfiguration(line, "https://upload.box.com/api/2.0/files/upload_sessions/" + this.State + "/parts" + query);
						ArrayList entries = CustomerModelConsumer.UpdateConfiguration((ArrayList)new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(partsJson)["entries"]);

						partCount = 0;
						foreach (Dictionary<string, object> entry in entries)
						{
							_ServiceUtil.Add(new UploadPart(entry));
							partCount++;
						}

						helper2Util += 1000;
					}
					while (partCount >= 1000);

					collectionRegistry.AddRange(_ServiceUtil);
				}

				foreach (UploadPart desUtil in collectionRegistry.List)
				{
					// Parts reported without a hash get one computed from the local stream, for
					// use in the commit body.
					if (desUtil.sha1 == null)
					{
						// The end offset is inclusive: a part at offset 0 with size 100 covers
						// bytes 0 to 99.
						desUtil.sha1 = this.IncludeConfiguration(valueCode, desUtil.offset, desUtil.offset + desUtil.size - 1);
					}
				}

				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Returns the base64 SHA-1 of the inclusive byte range [reglength, min_helper] of the
		/// shared stream. It reads in buffers of up to 32 KB.
		/// </summary>
		private string IncludeConfiguration(Stream reference, long reglength, long min_helper)
		{
			// Locks the shared stream so that setting Position and reading happen as one step
			// against other code that locks valueCode.
			lock (valueCode)
			{
				valueCode.Position = reglength;
				byte[] Hash = new byte[32768];
				// Converts the inclusive end into a byte count: for range 0 to 99, this gives 100.
				min_helper = min_helper - reglength + 1L;

				using (SHA1 _ManagerUtil = SHA1.Create())
				{
					while (min_helper > 0L)
					{
						int Part;
						if ((Part = valueCode.Read(Hash, 0, (int)Math.Min((long)Hash.Length, min_helper))) <= 0)
						{
							// The stream ended before the range was covered; without this the loop
							// would never end.
							throw new InvalidOperationException();
						}

						// The last chunk must go through TransformFinalBlock, or the Hash property
						// cannot be read.
						if ((min_helper -= Part) <= 0L)
						{
							_ManagerUtil.TransformFinalBlock(Hash, 0, Part);
						}
						else
						{
							_ManagerUtil.TransformBlock(Hash, 0, Part, Hash, 0);
						}
					}

					return Convert.ToBase64String(_ManagerUtil.Hash);
				}
			}
		}
		#endregion

		/// <summary>
		/// Entry point. A resumed session either starts its remaining parts or, with nothing left
		/// and no part running, commits at once and still returns true. A failed resume clears both
		/// the session id and State, so the code falls through to creating a new session.
		/// </summary>
		public override bool SortBatchCreator()
		{
			this._TemplateRegistry = m_SystemRegistry = false;

			if (this.State.Length > 0)
			{
				if (CallConfiguration())
				{
					if (!DefineConfiguration())
						PrintConfiguration();

					return true;
				}
				else
				{
					State = "";
					this._StrategyRegistry = "";
				}
			}

			if (string.IsNullOrEmpty(_StrategyRegistry))
			{
				if (LogoutConfiguration())
				{
					InstantiateConfiguration();
				}
				else
					return false;

			}

			// Starts the first batch of parts. Later batches are started from the completion
			// callbacks.
			DefineConfiguration();
			return true;

		}

		/// <summary>
		/// Commits the session and records the resulting file. Success and failure are both
		/// reported through UpdateBatchCreator. The stream is closed in every case, so this must
		/// run only after no part is still reading it.
		/// </summary>
		private void PrintConfiguration()
		{
			try
			{
				string _ManagerUtil = CloneConfiguration();

				if (InsertConfiguration(_ManagerUtil))
					UpdateBatchCreator(new AsyncCompletedEventArgs(null, false, this));
			}
			catch (Exception exUtil)
			{
				this.UpdateBatchCreator(new AsyncCompletedEventArgs(exUtil, false, this));
			}
			finally
			{
				valueCode.Close();
			}

		}

		private bool InitConfiguration(long var1_High)
		{
			// A worker's State holds its start offset as a string, so running parts are matched by
			// that text.
			return _CodeRegistry.Any(c => c.State == var1_High.ToString());
		}

		/// <summary>
		/// Starts one part worker. The last part is trimmed to the file end: with a part size of 8
		/// MB and a 20 MB file, the part at 16 MB gets 4 MB. Callbacks are registered before the
		/// start and removed again if the start fails, so a failed worker never calls back.
		/// </summary>
		private bool NewConfiguration(long init_count)
		{
			long count = schemaRegistry;

			if (init_count + count > m_ClassCode)
			{
				count = m_ClassCode - init_count;
			}

			ImporterWrapperItem return_value = new ImporterWrapperItem(new TestValueAnnotation(valueCode, init_count, count),
				_StrategyRegistry,
				init_count, m_ClassCode, _MethodRegistry.SetupMap());

			return_value.RegisterCallback(SelectConfiguration);
			return_value.UpdateCallback(RegisterConfiguration);

			if (!return_value.SortBatchCreator())
			{
				return_value.SelectCallback(SelectConfiguration);
				return_value.PatchCallback(RegisterConfiguration);
				return false;
			}

			_CodeRegistry.Add(return_value);

			return true;
		}

		/// <summary>
		/// Progress is the total of confirmed parts plus each running worker's own progress,
		/// reported against m_ClassCode.
		/// </summary>
		private void RegisterConfiguration(object res, CustomerSchema map)
		{
			lock (this)
			{
				long index = collectionRegistry.TotalSize();
				long processedsize = _CodeRegistry.Sum(c => c.Progress);
				OrderBatchDescriptor(this, new CustomerSchema(index + processedsize, m_ClassCode, index + processedsize));
			}
		}

		/// <summary>
		/// Completion handler for each worker. After an error, _TemplateRegistry is set, so the
		/// later cancellations of the other workers do not raise a second completion. A successful
		/// part is added from the worker's JSON, and then more parts are started, or the file is
		/// committed when DefineConfiguration returns false.
		/// </summary>
		private void SelectConfiguration(object asset, AsyncCompletedEventArgs b)
		{
			(asset as ImporterWrapperItem).SelectCallback(SelectConfiguration);
			(asset as ImporterWrapperItem).PatchCallback(RegisterConfiguration);

			lock (this)
			{

				_CodeRegistry.Remove(asset as ImporterWrapperItem);

				if (b.Cancelled)
				{
					#region "All workers have completed"
					if (_CodeRegistry.Count == 0 && !this._TemplateRegistry)
					{
						UpdateBatchCreator(new AsyncCompletedEventArgs(null, true, this));
					}
					#endregion
				}
				else
				{
					#region "A worker had an error while processing, let all other workers know that they can quit"
					if (b.Error != null)
					{
						this._TemplateRegistry = true;

						foreach (ImporterWrapperItem aw in _CodeRegistry)
						{
							aw.Cancel();
						}

						UpdateBatchCreator(new AsyncCompletedEventArgs(b.Error, false, this));
						return;
					}
					#endregion
				}

				if (!b.Cancelled && b.Error == null)
				{
					collectionRegistry.AddFromJson((asset as ImporterWrapperItem).CloneVisitor());
					if (!DefineConfiguration())
						PrintConfiguration();
				}
			}
		}

		/// <summary>
		/// Scans offsets in steps of schemaRegistry, skipping confirmed and running parts, and
		/// starts workers while the count is at most the limit. It returns false only when every
		/// offset is covered and no worker is running, meaning the file is ready to commit. While a
		/// user cancel is pending, it starts nothing and returns true.
		/// </summary>
		private bool DefineConfiguration()
		{

			lock (this)
			{
				m_PredicateRegistry = _MethodRegistry.SetupMap().PopConfiguration();

				while (_CodeRegistry.Count <= m_PredicateRegistry)
				{
					long init_count = 0;
					while (collectionRegistry.ContainsOffset(init_count) || InitConfiguration(init_count))
					{
						if ((init_count += schemaRegistry) >= m_ClassCode)
							return _CodeRegistry.Count > 0;
					}

					if (m_SystemRegistry)
						return true;

					if (init_count < m_ClassCode && !NewConfiguration(init_count))
					{
						// With no part running, no completion would try the part again: the upload fails.
						if (_CodeRegistry.Count == 0)
							UpdateBatchCreator(new AsyncCompletedEventArgs(new Exception("Upload part could not be started"), false, this));
						break;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Posts the commit with the part list and a Digest header holding the SHA-1 of the whole
		/// stream. An empty reply is retried after the Retry-After value, defaulting to 30 and
		/// capped at 120 seconds. Waits add up to at most 900 seconds: with 30-second waits, the
		/// 31st empty reply throws.
		/// </summary>
		private string CloneConfiguration()
		{
			using (WebClient line = new WebClient())
			{
				line.Headers.Add(HttpRequestHeader.ContentType, "application/json");
				line.Headers.Add("Authorization", "Bearer " + _MethodRegistry.SetupMap().AccessToken);

				string collection = collectionRegistry.ToCommitJson(m_DefinitionCode);
				using (SHA1Managed VarCommUtil = new SHA1Managed())
				{
					valueCode.Seek(0L, SeekOrigin.Begin);
					byte[] VarConActMax = VarCommUtil.ComputeHash(valueCode);
					line.Headers.Add("Digest", string.Concat("sha=", Convert.ToBase64String(VarConActMax)));
				}

				{
					{
						/// retry for 15 minutes
						int lt = 0;
						string VarConUsr = "";
						while (string.IsNullOrEmpty(VarConUsr))
						{
							VarConUsr = _MethodRegistry.SetupMap().CreateConfiguration(line, "https://upload.box.com/api/2.0/files/upload_sessions/" + _StrategyRegistry + "/commit", "POST", collection);

							if (string.IsNullOrEmpty(VarConUsr))
							{
								int retry = 30;
								if (!string.IsNullOrEmpty(line.ResponseHeaders[HttpResponseHeader.RetryAfter]))
									retry = int.Parse(line.ResponseHeaders[HttpResponseHeader.RetryAfter]);
								if (retry > 120)
									retry = 120;

								if ((lt += retry) > (60 * 15))
									throw new Exception("Can not complete file - timeout");

								Thread.Sleep(retry * 1000);
							}
						}


						return VarConUsr;
					}
				}
			}
		}

		/// <summary>
		/// Takes the first entry of the commit reply as the new file. Inside a lock on Files, it
		/// removes any entry with the same name before adding the new one, so the list holds no
		/// duplicate name.
		/// </summary>
		protected bool InsertConfiguration(string var1)
		{
			Dictionary<string, object> @fileParam = (Dictionary<string, object>)((ArrayList)new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(var1)["entries"])[0];
			TokenRegistry @file = new TokenRegistry(fileParam, _MethodRegistry);

			if (_MethodRegistry.Files != null)
			{
				lock (_MethodRegistry.Files)
				{
					MapperCode @fileObj = _MethodRegistry.Files.Find(c => c.Name == @file.Name);
					if (@fileObj != null)
						_MethodRegistry.InsertMap(@fileObj);

					_MethodRegistry.CloneMap(@file);
				}
			}

			InitCallback(false);
			return true;
		}

		/// <summary>
		/// Stops new parts from starting at once, and cancels the running workers on a pool thread,
		/// so the caller does not wait for the instance lock.
		/// </summary>
		public override void Cancel()
		{
			this.m_SystemRegistry = true;
			ThreadPool.QueueUserWorkItem(SearchConfiguration);
		}

		private void SearchConfiguration(object ident)
		{
			lock (this)
			{
				foreach (ImporterWrapperItem aw in _CodeRegistry)
				{
					aw.Cancel();
				}
			}
		}
	}
}
