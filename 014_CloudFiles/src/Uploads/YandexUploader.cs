/*
 * Uploads a stream to a disk folder. It asks the service for an upload link, then streams the
 * bytes to that link using the HTTP method the service names. When a file had to go up under a
 * temporary name, it renames the file after completion.
 */
using CloudClient.Model;
using CloudYandex;
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;

namespace Uploads
{
	class YandexUploader : IHttpUploader
	{
		private ICloudFolder _CloudFolder;
		private bool _MoveRequired;

		public YandexUploader(ICloudFolder inFolder, Stream inUploadStream, string inUploadFilename, long inFileSize, DateTime inModificationDate, DateTime inCreationDate)
			: base(inUploadStream, inUploadFilename, inFileSize, inModificationDate, inCreationDate, "")
		{
			_CloudFolder = inFolder;
		}

		private System.Collections.Generic.Dictionary<string, object> GetUploadUrl()
		{
			// A file over 31457280 bytes whose lowercased name ends in one of these extensions is
			// uploaded with ".flexos" appended. For example, a 40000000-byte "clip.MP4" goes up as
			// "clip.MP4.flexos", while a small "a.exe" keeps its name.
			_MoveRequired = m_Size > 31457280 && (m_Filename.ToLower().EndsWith(".bin") || m_Filename.ToLower().EndsWith(".exe") || m_Filename.ToLower().EndsWith(".flv") || m_Filename.ToLower().EndsWith(".dmg") || m_Filename.ToLower().EndsWith(".mp3") || m_Filename.ToLower().EndsWith(".wav") || m_Filename.ToLower().EndsWith(".mp4") || m_Filename.ToLower().EndsWith(".mkv"));

			var currentFilename = _MoveRequired ? (m_Filename + ".flexos") : m_Filename;

			string response = ((CloudProviderYandex)_CloudFolder.CloudProvider).SendRequest("resources/upload",
				"path=" + HttpUtility.UrlEncode(CloudProviderYandex.CombineUrl(_CloudFolder.Id, currentFilename)), "GET");

			JavaScriptSerializer js = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

			return js.Deserialize<System.Collections.Generic.Dictionary<string, object>>(response);
		}

		public override bool StartUpload()
		{
			// Both are cleared first, so a failed start leaves no request or stream from an
			// earlier attempt.
			m_HTTPRequest = null;
			m_UploadStream = null;
			try
			{
				System.Collections.Generic.Dictionary<string, object> data = GetUploadUrl();

				string url = (string)data["href"];
				string method = (string)data["method"];

				m_HTTPRequest = (HttpWebRequest)HttpWebRequest.Create(url);

				m_HTTPRequest.Method = method;
				m_HTTPRequest.KeepAlive = true;
				m_HTTPRequest.ReadWriteTimeout = 260 * 1000;
				m_HTTPRequest.Timeout = 24 * 3600 * 1000;
				m_HTTPRequest.ContentLength = m_Size;
				// ContentLength is fixed to m_Size and write buffering is off, so exactly that
				// many bytes must be written to the request stream.
				m_HTTPRequest.AllowWriteStreamBuffering = false;

				m_UploadStream = m_HTTPRequest.GetRequestStream();

				base.m_ContinueUpload();
			}
			catch
			{
				return false;
			}

			return true;
		}

		protected override void OnUploadFileCompleted(System.ComponentModel.AsyncCompletedEventArgs e)
		{
			// Refreshes the folder to find the file under its temporary name, renames it back to
			// m_Filename, and turns off the final folder refresh. Errors here are ignored, so the
			// base completion always runs.
			if (_MoveRequired)
			{
				try
				{
					//Update files list.
					_CloudFolder.Refresh();

					//Get uploaded file object.
					ICloudFile file = _CloudFolder.GetFileByName(m_Filename + ".flexos");

					if (file != null)
						//Move file rename it on the server.
						file.Rename(m_Filename);

					//Dont need to Update list anymore after this.
					base.RefreshFolderOnFinish = false;
				}
				catch
				{
				}
			}

			base.OnUploadFileCompleted(e);
		}

	}
}
