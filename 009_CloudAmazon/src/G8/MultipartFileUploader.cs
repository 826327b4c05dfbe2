/*
 * Uploads one stream into a cloud folder as a multipart HTTP request. When the folder already
 * holds a file of that name, the request targets that file by Id; otherwise it uses a new-item
 * URL. StartUpload writes the opening boundary, a metadata part for new files only and a file
 * header, then hands off to the base class to stream the body. m_FinishUpload appends the closing
 * boundary from the shared boundary field, so StartUpload must run first. m_ProcessResponse swaps
 * the folder's cached entry for the parsed new file, and m_ProcessErrorResponse turns matched
 * error text into an exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using AmazonFiles;
using CloudAmazon;
using CloudClient.Model;

namespace G8
{
	internal class MultipartFileUploader : IHttpUploader
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public MultipartFileUploader(ICloudFolder folder, Stream stream, string fileName, long size, DateTime created, DateTime modified) : base(stream, fileName, size, created, modified, "")
		{
			this.folder = folder;
		}

		/// <summary>
		/// An as-cast yields null for any other provider type; the URL building then throws, and
		/// StartUpload returns false.
		/// </summary>
		private CloudProviderAmazon Provider
		{
			get
			{
				return ((ICloudItem)this.folder).CloudProvider as CloudProviderAmazon;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool StartUpload()
		{
			// Cleared first so a failed start leaves nothing from an earlier attempt.
			m_HTTPRequest = null;
			m_UploadStream = null;
			try
			{
				string url;
				string method;
				ICloudFile existing = this.folder.GetFileByName(m_Filename);
				if (existing != null)
				{
					url = this.Provider.ContentUrl + rJ.gN.Ji(0) + ((ICloudItem)existing).Id + rJ.gN.Ji(16);
					method = rJ.gN.Ji(388);
					// The local stream and the existing remote file are both empty, so nothing is
					// sent and completion is raised at once.
					if (m_Size == 0L && ((IFileSystemItem)existing).Size == 0L)
					{
						this.OnUploadFileCompleted(new AsyncCompletedEventArgs(null, false, this));
						return true;
					}
				}
				else
				{
					url = this.Provider.ContentUrl + rJ.gN.Ji(2756);
					method = rJ.gN.Ji(498);
				}
				string metadata = rJ.gN.Ji(2816) + m_Filename + rJ.gN.Ji(2838) + ((ICloudItem)this.folder).Id + rJ.gN.Ji(1062);
				// Chunked sending is used whenever the size is non-zero, so the explicit length
				// below is computed only for an empty body.
				bool chunked = m_Size != 0L;
				// The tick count varies per call, and the field keeps the value for the closing
				// boundary.
				this.boundary = rJ.gN.Ji(2898) + DateTime.Now.Ticks.ToString(rJ.gN.Ji(2956));
				byte[] boundaryBytes = Encoding.ASCII.GetBytes(rJ.gN.Ji(2962) + this.boundary + rJ.gN.Ji(2974));
				string metadataPart = string.Format(rJ.gN.Ji(2982), rJ.gN.Ji(3084), metadata);
				byte[] metadataBytes = Encoding.UTF8.GetBytes(metadataPart);
				string fileHeader = string.Format(rJ.gN.Ji(3104), rJ.gN.Ji(3270), m_Filename, rJ.gN.Ji(3288));
				byte[] fileHeaderBytes = Encoding.UTF8.GetBytes(fileHeader);
				m_HTTPRequest = (HttpWebRequest)WebRequest.Create(url);
				m_HTTPRequest.SendChunked = chunked;
				m_HTTPRequest.AllowWriteStreamBuffering = false;
				m_HTTPRequest.ContentType = rJ.gN.Ji(3340) + this.boundary;
				m_HTTPRequest.Headers.Add(rJ.gN.Ji(36), rJ.gN.Ji(66) + this.Provider.GetAccessToken());
				m_HTTPRequest.Method = method;
				m_HTTPRequest.KeepAlive = true;
				m_HTTPRequest.ReadWriteTimeout = 260000;
				m_HTTPRequest.Timeout = 86400000;
				if (!chunked)
				{
					// Counts every byte written. For example, with size 0, a 40-byte boundary and
					// a 100-byte header: 0+40+100+40+2 = 182. A new file adds a 60-byte metadata
					// part plus another boundary, giving 282.
					long length = m_Size + boundaryBytes.Length + fileHeaderBytes.Length + boundaryBytes.Length + 2L;
					if (existing == null)
					{
						length += metadataBytes.Length + boundaryBytes.Length;
					}
					m_HTTPRequest.ContentLength = length;
				}
				// Parts must follow this order: boundary, then metadata and boundary for new files
				// only, then the file header, before the body.
				m_UploadStream = m_HTTPRequest.GetRequestStream();
				m_UploadStream.Write(boundaryBytes, 0, boundaryBytes.Length);
				if (existing == null)
				{
					m_UploadStream.Write(metadataBytes, 0, metadataBytes.Length);
					m_UploadStream.Write(boundaryBytes, 0, boundaryBytes.Length);
				}
				m_UploadStream.Write(fileHeaderBytes, 0, fileHeaderBytes.Length);
				base.m_ContinueUpload();
			}
			catch
			{
				// Any failure, from the provider cast to the network, reports false instead of
				// throwing.
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void m_FinishUpload()
		{
			// Reuses the boundary from StartUpload with a different suffix, written after the body
			// and before the base finish.
			byte[] closingBoundary = Encoding.ASCII.GetBytes(rJ.gN.Ji(2962) + this.boundary + rJ.gN.Ji(3404));
			m_UploadStream.Write(closingBoundary, 0, closingBoundary.Length);
			base.m_FinishUpload();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool m_ProcessResponse(string response)
		{
			// The raised limit keeps large replies within the serializer's bounds.
			Dictionary<string, object> json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(response);
			// Only a loaded cache is updated; a null list is left alone.
			if (this.folder.Files != null)
			{
				NewFileMatcher matcher = new NewFileMatcher();
				matcher.newFile = new AmazonCloudFile(json, this.folder);
				List<ICloudFile> files = this.folder.Files;
				// The lock keeps find, remove and add as one step, replacing the first same-named
				// entry.
				lock (files)
				{
					ICloudFile oldFile = this.folder.Files.Find(new Predicate<ICloudFile>(matcher.IsSameName));
					if (oldFile != null)
					{
						this.folder.Files.Remove(oldFile);
					}
					this.folder.Files.Add((ICloudFile)matcher.newFile);
				}
			}
			// The cache is already current, so the base class skips refreshing the folder.
			base.RefreshFolderOnFinish = false;
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string ExtractMatch(string input, string pattern, string replacement)
		{
			Regex regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
			Match match = regex.Match(input);
			if (match.Success)
			{
				return match.Result(replacement);
			}
			// No match gives an empty string, which the error handler treats as absent.
			return "";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void m_ProcessErrorResponse(string response, WebResponse webResponse)
		{
			string detail = ExtractMatch(response, rJ.gN.Ji(3416), rJ.gN.Ji(3456));
			string title = ExtractMatch(response, rJ.gN.Ji(3468), rJ.gN.Ji(3456));
			// When neither pattern matches, the method returns without throwing.
			if (detail.Length > 0 || title.Length > 0)
			{
				throw new Exception(title + rJ.gN.Ji(3514) + detail);
			}
		}

		private ICloudFolder folder;

		private string boundary;

		private sealed class NewFileMatcher
		{
			public AmazonCloudFile newFile;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal bool IsSameName(ICloudFile file)
			{
				// The == comparison makes matching ordinal and case-sensitive.
				return ((IFileSystemItem)file).Name == ((IFileSystemItem)newFile).Name;
			}
		}
	}
}
