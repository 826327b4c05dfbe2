/*
 * Uploads a stream to a folder in parts. A create call lists every part number and returns one
 * upload URL per part, plus upload and file ids. Each part is sent with its own PUT in turn, and a
 * final complete call closes the upload. m_AttrWatcher holds the next part's start offset,
 * printerWatcher the current part's inclusive end, and _ConsumerWatcher the part index.
 * CreateBatchCreator supplies the bytes of the current part, and EnableBatchCreator ends it and
 * starts the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using AirExplorer.Lists;
using AirExplorer.Resolver;
using AirExplorer.Structs;

namespace AirExplorer.Properties
{
	internal class CollectionCandidateProperty : TagPredicate
	{
		private readonly long _ContainerWatcher;

		private AccountTokenList m_ComposerWatcher;

		private string visitorWatcher;

		private string m_ConfigurationWatcher;

		private List<string> m_EventWatcher;

		private int _ConsumerWatcher;

		private long printerWatcher;

		private long m_AttrWatcher;

		public CollectionCandidateProperty(AccountTokenList folder, Stream cust, string consumer, long v2_Ptr, DateTime instance3, DateTime connection4) : base(cust, consumer, v2_Ptr, instance3, connection4, "")
		{
			m_ComposerWatcher = folder;
			// Part size is 10485760 bytes (10 MiB).
			_ContainerWatcher = 10485760L;
		}

		public override bool SortBatchCreator()
		{
			RepositoryListenerResolver repositoryListenerResolver = (object)m_ComposerWatcher.SetupMap() as RepositoryListenerResolver;
			// Part count is the size divided by the part size, rounded up. For example, 26214400
			// bytes gives 2.5, so parts 1 to 3 are listed; a size of 0 lists none.
			decimal d = Math.Ceiling((decimal)m_ClassCode / (decimal)_ContainerWatcher);
			string text = "";
			int num;
			for (num = 1; (decimal)num <= d; num++)
			{
				if (num > 1)
				{
					text += ",";
				}
				text = text + "{\"part_number\":" + num + "}";
			}
			string postData = "{\"drive_id\":\"" + repositoryListenerResolver.StopPrinter() + "\",\"part_info_list\":[" + text + "],\"parent_file_id\":\"" + m_ComposerWatcher.Id + "\",\"name\":\"" + _CandidateCode + "\",\"type\":\"file\",\"check_name_mode\":\"overwrite\",\"size\":" + m_ClassCode + ",\"create_scene\":\"\",\"device_name\":\"\",\"content_hash\":\"\",\"content_hash_name\":\"none\",\"proof_version\":\"v1\"}";
			Dictionary<string, object> dictionary = repositoryListenerResolver.CalculatePrinter("/adrive/v2/file/createWithFolders", postData, "POST");
			// Both ids are kept for the complete call in ConnectPrinter.
			visitorWatcher = dictionary["upload_id"] as string;
			m_ConfigurationWatcher = dictionary["file_id"] as string;
			ArrayList arrayList = RepositoryListenerResolver.ValidatePrinter((ArrayList)dictionary["part_info_list"]);
			m_EventWatcher = new List<string>();
			foreach (Dictionary<string, object> item in arrayList)
			{
				m_EventWatcher.Add(item["upload_url"] as string);
			}
			_ConsumerWatcher = 0;
			// When no upload URLs come back, the upload is completed at once without sending any
			// part.
			if (m_EventWatcher.Count == 0)
			{
				ConnectPrinter();
				return true;
			}
			OrderPrinter(_ConsumerWatcher);
			return true;
		}

		private void OrderPrinter(int removeITEMAt)
		{
			try
			{
				// The end is capped at the last byte. For example, with size 26214400, part 3
				// starts at 20971520, its end is capped to 26214399, and ContentLength is 5242880.
				printerWatcher = m_AttrWatcher + _ContainerWatcher - 1;
				if (printerWatcher > m_ClassCode - 1)
				{
					printerWatcher = m_ClassCode - 1;
				}
				expressionCode = m_AttrWatcher;
				listenerCode = m_AttrWatcher;
				m_FactoryCode = (HttpWebRequest)WebRequest.Create(m_EventWatcher[removeITEMAt]);
				m_FactoryCode.Method = "PUT";
				m_FactoryCode.KeepAlive = true;
				m_FactoryCode.ReadWriteTimeout = 160000;
				m_FactoryCode.Timeout = 86400000;
				m_FactoryCode.SendChunked = false;
				m_FactoryCode.ContentLength = printerWatcher - m_AttrWatcher + 1;
				// ContentLength is fixed and buffering is off, so exactly that many bytes must be
				// written to utilsCode.
				m_FactoryCode.AllowWriteStreamBuffering = false;
				utilsCode = m_FactoryCode.GetRequestStream();
				AssetCallback();
			}
			catch
			{
				throw;
			}
		}

		protected override int CreateBatchCreator()
		{
			long num;
			// Reads at most 40960 bytes and never past printerWatcher; it returns 0 once the
			// source position has passed the part's end.
			if ((num = printerWatcher - valueCode.Position + 1) <= 0)
			{
				return 0;
			}
			return valueCode.Read(_TokenCode, 0, (num > 40960) ? 40960 : ((int)num));
		}

		protected override void EnableBatchCreator()
		{
			try
			{
				WebResponse webResponse = null;
				try
				{
					// The start advances past this part before the next part is chosen.
					m_AttrWatcher = printerWatcher + 1;
					utilsCode.Close();
					webResponse = m_FactoryCode.GetResponse();
					Stream responseStream = webResponse.GetResponseStream();
					StreamReader streamReader = new StreamReader(responseStream);
					streamReader.ReadToEnd();
					webResponse.Close();
					streamReader.Close();
					responseStream.Close();
					// When bytes remain, the next part goes to the next upload URL; otherwise the
					// upload is completed.
					if (m_AttrWatcher < m_ClassCode)
					{
						OrderPrinter(_ConsumerWatcher += 1);
					}
					else
					{
						ConnectPrinter();
					}
				}
				catch (WebException ex)
				{
					using (Stream stream = ex.Response.GetResponseStream())
					{
						using StreamReader streamReader2 = new StreamReader(stream);
						string text = streamReader2.ReadToEnd();
					}
					throw ex;
				}
			}
			catch (Exception ex2)
			{
				// Any error from a part or from the next request is passed to
				// LogoutBatchDescriptor instead of propagating.
				LogoutBatchDescriptor(ex2);
			}
		}

		private void ConnectPrinter()
		{
			RepositoryListenerResolver repositoryListenerResolver = (object)m_ComposerWatcher.SetupMap() as RepositoryListenerResolver;
			string postData = "{\"drive_id\":\"" + repositoryListenerResolver.StopPrinter() + "\",\"upload_id\":\"" + visitorWatcher + "\",\"file_id\":\"" + m_ConfigurationWatcher + "\"}";
			repositoryListenerResolver.CalculatePrinter("/v2/file/complete", postData, "POST");
			// The state is marked with InitCallback(true) before completion is raised as not
			// cancelled.
			InitCallback(true);
			UpdateBatchCreator(new AsyncCompletedEventArgs(null, false, this));
		}
	}
}
