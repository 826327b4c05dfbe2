/*
 * Uploads a stream into a HiDrive cloud folder as one chunked HTTP request, then records the
 * result in that folder's cached file list. StartUpload checks the size, builds the request, opens
 * its body stream and passes control to the base class through m_ContinueUpload. m_ProcessResponse
 * turns a JSON reply into a HiDriveFile and puts it into the folder's Files list.
 * m_ProcessErrorResponse uses GetRegexResult to pull a code and a text out of an error reply and
 * throws when a code is found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Threading;
using System.Web.Script.Serialization;

using CloudClient;
using CloudClient.Model;
using CloudClientHiDrive;
using System.Runtime.CompilerServices;
using CLFADOABDDKJCMDNNECPCNJMOPCIPKCAMGMA;


namespace CLFADOABDDKJCMDNNECPCNJMOPCIPKCAMGMA
{
    internal class HiDriveUploader : CloudClient.Model.IHttpUploader
    {

        /// <summary>
        /// Destination folder: its Id goes into the request URL, its provider supplies the access
        /// token, and its Files list receives the new entry.
        /// </summary>
        private CloudClient.Model.ICloudFolder m_TargetFolder; 
        [MethodImpl(MethodImplOptions.NoInlining)]
public HiDriveUploader(CloudClient.Model.ICloudFolder folder, Stream stream, System.String filename, System.Int64 size, System.DateTime createdTime, System.DateTime updatedTime)
			: base(stream, filename, size, createdTime, updatedTime, "")
		{
			CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.KLCFGEHMHHFMLHCDGLLEMGFIHJKFFGALDNMO(); 
			 m_TargetFolder = folder;
		}

[MethodImpl(MethodImplOptions.NoInlining)]
public override Boolean StartUpload()
        {
			 
			// Sizes above Int32.MaxValue are reported through m_AsyncError, not thrown. For
			// example, a 3,000,000,000-byte file stops here and returns false.
			if (this.m_Size > 2147483647) 
			{
				this.m_AsyncError(new Exception(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(3994))); 
				return false; 
			}
			 
			// Both fields are cleared before the try, so a failed attempt leaves neither field
			// holding an object from an earlier call.
			m_HTTPRequest = null;

			m_UploadStream = null; 
			 try 
			{
				m_HTTPRequest = (HttpWebRequest) System.Net.WebRequest.Create(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(4050) +  this.m_TargetFolder.Id + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(548) + HttpUtility.UrlEncode( m_Filename));

				// The `as` cast yields null for any other provider type. The call on it then
				// throws inside the try, and the method returns false.
				m_HTTPRequest.Headers.Add(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(94), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(124) + (this.m_TargetFolder.CloudProvider as CloudClientHiDrive.CloudProviderHiDrive).GetAccessToken());
				m_HTTPRequest.Method = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1660);

				m_HTTPRequest.KeepAlive = false;
				 // A single read or write may take up to 260,000 ms (about 4.3 minutes), while the
				 // whole request may take up to 86,400,000 ms (24 hours).
				 m_HTTPRequest.ReadWriteTimeout = 260000;
				 m_HTTPRequest.Timeout = 86400000;
				 // With write buffering off, HttpWebRequest needs either a ContentLength or
				 // chunked sending. Chunked sending lets the body be streamed without being held
				 // in memory.
				 m_HTTPRequest.SendChunked = true; 
				m_HTTPRequest.AllowWriteStreamBuffering = false; 
				 m_UploadStream = m_HTTPRequest.GetRequestStream();
				this.m_ContinueUpload(); 
			}
			 catch 
			{
				// Any exception while building the request or opening its stream ends here with
				// false. Unlike the size check, it makes no m_AsyncError call.
				return false;
			} 
			return true; 
		}

[MethodImpl(MethodImplOptions.NoInlining)]
 
		protected override System.Boolean m_ProcessResponse(System.String response)
		{
			 JavaScriptSerializer serializer = new JavaScriptSerializer(); 
			// This raises the deserializer's default limit of 2,097,152 characters, so a long
			// reply is not rejected.
			serializer.MaxJsonLength = System.Int32.MaxValue;

            Dictionary<String, Object> values = serializer.Deserialize<Dictionary<String, Object>>(response); 
			HiDriveFile newFile = new HiDriveFile(values, this.m_TargetFolder); 
			if (this.m_TargetFolder.Files != null) 
			{
				lock (this.m_TargetFolder.Files) 
				{
				    // An entry with the same name is replaced, so re-uploading a file leaves one
				    // entry. Find only removes the first match.
				    CloudClient.Model.ICloudFile file = this.m_TargetFolder.Files.Find(g => g.Name == newFile.Name); 
					if (file != null) 
					{
						this.m_TargetFolder.Files.Remove(file); 
					} 
					this.m_TargetFolder.Files.Add(newFile);
				} 
			}
			 // This runs even when Files is null, stamping the new file with the times given to
			 // the constructor.
			 newFile.Touch(m_CreatedTime, this.m_UpdatedTime);
			 base.RefreshFolderOnFinish = false; 
			return true; 
		}


        [MethodImpl(MethodImplOptions.NoInlining)]
internal static System.String GetRegexResult(System.String input, System.String pattern, System.String replacement)
        {
			var re = new Regex(pattern, RegexOptions.Singleline | RegexOptions.IgnoreCase);
			var m = re.Match(input);

			if (m.Success)
			{
				return m.Result(replacement);
			}
			else
			{
				return ""; 
			} 
		}

[MethodImpl(MethodImplOptions.NoInlining)]
 
		protected override void m_ProcessErrorResponse(System.String response)
		{
			// After the base handling, this throws only when a code was found. Without one it
			// returns normally.
			base.m_ProcessErrorResponse(response);

			String resultCode; 
			String resultText; 
			resultCode = GetRegexResult(response, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(4148), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(4184)); 
			resultText = GetRegexResult(response, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(4196), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(4184)); 
			if (resultCode.Length > 0) 
			{
				throw new System.Exception(resultCode + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(4230) + resultText);
			} 
		}

	}
	 
}
