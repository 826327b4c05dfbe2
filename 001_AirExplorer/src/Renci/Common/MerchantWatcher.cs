/*
 * Uploads a stream in chunks through an upload session. InvokePrinter first creates the session
 * from the folder id, total size and encoded name, and keeps the returned id. ChangePrinter then
 * POSTs each chunk of up to 10 MiB with a Content-Range header. EnableBatchCreator either finishes
 * after the last chunk or moves on to the next one. SortBatchCreator runs these steps in that
 * order, because the chunk URL needs the session id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using AirExplorer.Annotations;
using AirExplorer.Lists;
using AirExplorer.Properties;
using AirExplorer.Structs;

namespace Renci.Common
{
	internal class MerchantWatcher : TagPredicate
	{
		private AccountTokenList authenticationWatcher;

		private long structWatcher;

		private long _ReaderWatcher;

		private long _GetterWatcher = 10485760L;

		/// <summary>
		/// The session id from InvokePrinter; it is appended to every chunk URL.
		/// </summary>
		private string _InvocationWatcher = "";

		public MerchantWatcher(AccountTokenList item, Stream cust, string template, long v2_length, DateTime vis3, DateTime cfg4, string reference5)
			: base(cust, template, v2_length, vis3, cfg4, reference5)
		{
			authenticationWatcher = item;
		}

		/// <summary>
		/// HTTP error bodies are printed, and every exception is rethrown so that SortBatchCreator
		/// fails.
		/// </summary>
		private void InvokePrinter()
		{
			using WebClient webClient = new WebClient();
			try
			{
				string text = "https://upload.4shared.com/v1_2/upload";
				string s = "folderId=" + authenticationWatcher.Id + "&size=" + m_ClassCode + "&name=" + StructValueAnnotation.RateAttr(_CandidateCode);
				string authHeader = StructValueAnnotation.CheckPrinter(((object)authenticationWatcher.SetupMap() as MockClassStruct).AccessToken, ((object)authenticationWatcher.SetupMap() as MockClassStruct).ComputePrinter(), text + "?" + s, "POST");
				webClient.Encoding = Encoding.UTF8;
				webClient.Headers.Add("Accept", "application/json");
				webClient.Headers.Add("Authorization", authHeader);
				webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
				string json = webClient.UploadString(text, "POST", s);
				Dictionary<string, object> dictionary = new JavaScriptSerializer
				{
					MaxJsonLength = int.MaxValue
				}.Deserialize<Dictionary<string, object>>(json);
				_InvocationWatcher = (string)dictionary["id"];
			}
			catch (WebException ex)
			{
				Console.WriteLine(new StreamReader(ex.Response.GetResponseStream()).ReadToEnd());
				throw ex;
			}
			catch (Exception ex2)
			{
				throw ex2;
			}
		}

		private void ChangePrinter()
		{
			m_FactoryCode = null;
			utilsCode = null;
			// The end offset is inclusive. For example, with size 15728640, the first chunk sends
			// "bytes 0-10485759/15728640", and the second sends 10485760-15728639 with
			// ContentLength 5242880.
			structWatcher = _ReaderWatcher + _GetterWatcher - 1;
			if (structWatcher > m_ClassCode - 1)
			{
				structWatcher = m_ClassCode - 1;
			}
			string method = "POST";
			string text = "https://upload.4shared.com/v1_2/upload/" + _InvocationWatcher;
			// The signature covers the session URL without a query, matching the URL that is
			// requested.
			string value = StructValueAnnotation.CheckPrinter(((object)authenticationWatcher.SetupMap() as MockClassStruct).AccessToken, ((object)authenticationWatcher.SetupMap() as MockClassStruct).ComputePrinter(), text, method);
			m_FactoryCode = (HttpWebRequest)WebRequest.Create(text);
			m_FactoryCode.Headers.Add("Authorization", value);
			m_FactoryCode.ContentType = "application/octet-stream";
			m_FactoryCode.Headers.Add("Content-Range", "bytes " + _ReaderWatcher + "-" + structWatcher + "/" + m_ClassCode);
			m_FactoryCode.Method = method;
			m_FactoryCode.KeepAlive = true;
			m_FactoryCode.ReadWriteTimeout = 260000;
			m_FactoryCode.Timeout = 86400000;
			m_FactoryCode.AllowAutoRedirect = true;
			m_FactoryCode.ContentLength = structWatcher - _ReaderWatcher + 1;
			m_FactoryCode.AllowWriteStreamBuffering = false;
			utilsCode = m_FactoryCode.GetRequestStream();
			AssetCallback();
		}

		public override bool SortBatchCreator()
		{
			InvokePrinter();
			ChangePrinter();
			return true;
		}

		protected override int CreateBatchCreator()
		{
			long num;
			// Same rule as the chunk end: at most 40960 bytes per read, and nothing beyond
			// structWatcher.
			if ((num = structWatcher - valueCode.Position + 1) > 0)
			{
				return valueCode.Read(_TokenCode, 0, (num > 40960) ? 40960 : ((int)num));
			}
			return 0;
		}

		protected override void EnableBatchCreator()
		{
			try
			{
				WebResponse webResponse = null;
				string text = "";
				try
				{
					utilsCode.Close();
					webResponse = m_FactoryCode.GetResponse();
					Stream responseStream = webResponse.GetResponseStream();
					StreamReader streamReader = new StreamReader(responseStream);
					text = streamReader.ReadToEnd();
					webResponse.Close();
					streamReader.Close();
					responseStream.Close();
					// The chunk ending at the last byte finishes the upload: the source closes,
					// the final reply goes to CompareBatchDescriptor, and completion is raised.
					if (structWatcher >= m_ClassCode - 1)
					{
						valueCode.Close();
						CompareBatchDescriptor(text);
						UpdateBatchCreator(new AsyncCompletedEventArgs(null, false, this));
					}
					else
					{
						_ReaderWatcher = structWatcher + 1;
						ChangePrinter();
					}
				}
				catch (WebException ex)
				{
					ex.Response?.Close();
					// A WebException whose message contains "308" counts as an accepted chunk and
					// the upload continues; other errors go on to LogoutBatchDescriptor.
					if (!ex.Message.Contains("308"))
					{
						throw;
					}
					_ReaderWatcher = structWatcher + 1;
					ChangePrinter();
				}
			}
			catch (Exception ex2)
			{
				LogoutBatchDescriptor(ex2);
			}
		}
	}
}
