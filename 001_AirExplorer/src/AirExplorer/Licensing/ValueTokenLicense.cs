using AirExplorer.Dictionaries;
using AirExplorer.Lists;
using AirExplorer.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using Renci.Writers;
using Renci.Instances;
using System.Threading;
using Renci.Services;
using System.Web;
using Renci.Schemes;

namespace AirExplorer.Licensing
{
	/// <summary>
	/// Upload stream that writes a file to a OneDrive for Business folder
	/// </summary>
	class ValueTokenLicense : TagPredicate
	{
		/// <summary>
		/// The folder the file is uploaded to
		/// </summary>
		AccountTokenList m_Folder;
		/// <summary>
		/// Initializes a new instance of the <see cref="ValueTokenLicense"/> class, using the 
		/// folder the file is uploaded to, the stream where the content of the file is located
		/// and the properties of the file.
		/// </summary>
		/// <param name="setup">The folder the file is uploaded to</param>
		/// <param name="cust">The stream containing the file's content</param>
		/// <param name="c">The name of the file being uploaded</param>
		/// <param name="indexOf_task2">The length of the file</param>
		/// <param name="counter3">The last access date of the file</param>
		/// <param name="ord4">The last modification date of the file</param>
		public ValueTokenLicense(AccountTokenList setup, Stream cust, string c, Int64 indexOf_task2, DateTime counter3, DateTime ord4)
			: base(cust, c, indexOf_task2, counter3, ord4, "")
		{
			m_Folder = setup;
		}

		/// <summary>
		/// Creates and posts the web upload request
		/// </summary>
		/// <returns>True when the upload request has been opened</returns>
		public override Boolean SortBatchCreator()
		{
			// A zero length is treated as unknown, so the body is sent chunked instead of with a
			// Content-Length header.
			Boolean isUnknownFileSize = m_ClassCode == 0;
			m_FactoryCode = null;
			utilsCode = null;

			try
			{
				String Url = ((m_Folder as ModelObserverWriter).SelectGlobal());

				// Single quotes are doubled because the name sits inside a quoted path segment,
				// and "#" is escaped so it is not read as a URL fragment; an existing file with
				// the same name is replaced.
				String uploadUrl = (m_Folder.SetupMap() as CreatorErrorDic).algoRole + Url + "/children('" + _CandidateCode.Replace("'", "''").Replace("#", "%23") + "')/content?@name.conflictBehavior=replace";

				m_FactoryCode = (HttpWebRequest)WebRequest.Create(uploadUrl);
				m_FactoryCode.Headers.Add("Authorization", "Bearer " + (m_Folder.SetupMap() as CreatorErrorDic).AccessToken);
				m_FactoryCode.Method = "PUT";
				m_FactoryCode.KeepAlive = true;
				// Write buffering is off, so each written block goes straight to the socket; these
				// long timeouts let large uploads run without the request being aborted.
				m_FactoryCode.ReadWriteTimeout = 260000;
				m_FactoryCode.Timeout = 24 * 60 * 60 * 1000; //1 day
				if (!isUnknownFileSize)
				{
					m_FactoryCode.ContentLength = m_ClassCode;
				}
				m_FactoryCode.SendChunked = isUnknownFileSize;
				m_FactoryCode.AllowWriteStreamBuffering = false;
				utilsCode = m_FactoryCode.GetRequestStream();
				AssetCallback();
			}
			catch (WebException e)
			{
				throw CreatorErrorDic.DestroyGlobal(e);
			}
			return true;
		}

		/// <summary>
		/// Returns the replacement pattern applied to the first match of the case-insensitive
		/// pattern, or an empty string when nothing matches.
		/// </summary>
		internal static String EnableGlobal(String ident, String connection, String dic)
		{
			Regex indexRegex = new Regex(connection, RegexOptions.Singleline | RegexOptions.IgnoreCase);
			Match indexMatch = indexRegex.Match(ident);

			if (indexMatch.Success)
			{
				return indexMatch.Result(dic);
			}
			return "";
		}

		protected override void InitBatchDescriptor(String value, WebResponse vis)
		{
			base.InitBatchDescriptor(value, vis);

			//check the content of the response for OneDrive specific error messages
			String errorCode = EnableGlobal(value, "\"code\":\\s*\"([^\"]+)", "${1}");
			String errorMessage = EnableGlobal(value, "\"message\":\\s*\"([^\"]+)", "${1}");
			// This generic server message is shown as a path length error instead.
			if (errorMessage == "One of the provided arguments is not acceptable.")
			{
				errorMessage = "Path length exceeds OneDrive limit";
			}
			//report the error to the user
			if (errorCode.Length > 0)
				throw new Exception(errorCode + ": " + errorMessage);
		}

		protected override Boolean CompareBatchDescriptor(String response)
		{
			JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
			Dictionary<String, Object> values = serializer.Deserialize<Dictionary<String, Object>>(response);
			StrategyUtilsInstance createdFileResource = new StrategyUtilsInstance(values, m_Folder);

			// Polls the created item at most five times, one second apart, and carries on even if
			// it never becomes available.
			Int32 retryUntilAvailable = 0;
			while (retryUntilAvailable < 5)
			{
				retryUntilAvailable++;
				// Wait until the file becomes available
				if (createdFileResource.ValidateBatchCreator(_WrapperCode, m_DefinitionCode))
					break;
				else
					Thread.Sleep(1000);
			}

			try
			{
				// The cached listing is only updated when it has been loaded; an older entry with
				// the same name is removed before the new one is added.
				if (m_Folder.Files != null)
				{
					lock (m_Folder.Files)
					{
						MapperCode file = m_Folder.InitMap(createdFileResource.Name);
						if (file != null)
							m_Folder.InsertMap(file);
						m_Folder.CloneMap(createdFileResource);
					}
				}
				InitCallback(false);
			}
			catch (Exception) { InitCallback(true); }
			return true;
		}
	}
}
