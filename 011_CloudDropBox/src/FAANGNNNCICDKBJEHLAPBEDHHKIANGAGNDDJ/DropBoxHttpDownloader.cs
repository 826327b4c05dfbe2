/*
 * Streams one file's content over HTTP for the IHttpDownloader base and can resume from a byte
 * offset. It sends a request to string 0 plus the escaped file Id, with the provider's header, and
 * hands the response to m_ContinueDownload.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using FAANGNNNCICDKBJEHLAPBEDHHKIANGAGNDDJ;
using AirExplorer;
using CloudClient.Export;

namespace FAANGNNNCICDKBJEHLAPBEDHHKIANGAGNDDJ {

internal class DropBoxHttpDownloader : CloudClient.Model.IHttpDownloader
{
	// Fields
	private CloudClient.Model.ICloudFile _file;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public DropBoxHttpDownloader(CloudClient.Model.ICloudFile file)
	{
		CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FDICBJOLBBHOABCFCMCGFEDHMFMKKNOMFPKI();
		this._file = file;
	}

	// Methods
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override bool StartDownload(Stream output, long startPoint)
	{
		// The offset and output stream are stored first, and the previous request and response are
		// cleared. This way an early failure leaves no value from an earlier call behind.
		this.m_StartPoint = startPoint;
		this.m_OutputStream = output;
		this.m_HTTPRequest = null;
		this.m_HTTPResponse = null;
		try
		{
			this.m_HTTPRequest = (HttpWebRequest)WebRequest.Create(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0) + Uri.EscapeDataString(this._file.Id));
			this.m_HTTPRequest.Headers.Add(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(98), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(128) + (this._file.CloudProvider as CloudClientCloudDropBox.CloudProviderDropBox).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL());
			// A Range is added only for a positive offset; 0 requests the whole file.
			if (startPoint > 0L)
			{
				Utils.AddRangeToHttpRequest(startPoint, this.m_HTTPRequest);
			}
			this.m_HTTPRequest.Method = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(146);
			this.m_HTTPRequest.KeepAlive = false;
			// Both timeouts are 0x27100 milliseconds, which is 160 seconds.
			this.m_HTTPRequest.ReadWriteTimeout = 0x27100;
			this.m_HTTPRequest.Timeout = 0x27100;
			this.m_HTTPResponse = (HttpWebResponse)this.m_HTTPRequest.GetResponse();
			// Runs only after a response arrives. An exception from creating, sending or
			// continuing the download makes the method return false.
			base.m_ContinueDownload();
		}
		catch
		{
			return false;
		}
		return true;
	}

}
}
