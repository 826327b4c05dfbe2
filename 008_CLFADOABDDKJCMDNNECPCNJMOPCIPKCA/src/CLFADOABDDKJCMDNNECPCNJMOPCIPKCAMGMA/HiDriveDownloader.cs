/*
 * Downloads one cloud file over HTTP. The constructor keeps the file. StartDownload builds an
 * authenticated request from the file's Id and its provider's access token, optionally resumes at
 * a byte offset, then hands the transfer to the base class's m_ContinueDownload through inherited
 * fields.
 */
namespace CLFADOABDDKJCMDNNECPCNJMOPCIPKCAMGMA
{
  using CloudClient.Model;
  using System.IO;
  using System.Net;
  using System.Runtime.CompilerServices;
  internal class HiDriveDownloader : IHttpDownloader
  {
    private ICloudFile m_File;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public HiDriveDownloader(ICloudFile d)
    {
      CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.KLCFGEHMHHFMLHCDGLLEMGFIHJKFFGALDNMO();
      this.m_File = d;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool StartDownload(Stream d, long o)
    {
      this.m_StartPoint = o;
      this.m_OutputStream = d;
      // Clearing both fields first ensures that a failure before GetResponse leaves no request or
      // response from an earlier call.
      this.m_HTTPRequest = null;
      this.m_HTTPResponse = null;
      try
      {
        this.m_HTTPRequest = (HttpWebRequest) WebRequest.Create(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0) + this.m_File.Id);
        this.m_HTTPRequest.Headers.Add(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0x5e), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0x7c) + (this.m_File.CloudProvider as CloudClientHiDrive.CloudProviderHiDrive).GetAccessToken());
        // A Range is added only for a positive offset, so zero starts from the first byte.
        if (o > 0L)
        {
          CloudClient.Export.Utils.AddRangeToHttpRequest(o, this.m_HTTPRequest);
        }
        this.m_HTTPRequest.Method = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0x8e);
        this.m_HTTPRequest.KeepAlive = false;
        // 0x27100 is 160000 milliseconds, so both timeouts allow 160 seconds.
        this.m_HTTPRequest.ReadWriteTimeout = 0x27100;
        this.m_HTTPRequest.Timeout = 0x27100;
        this.m_HTTPResponse = (HttpWebResponse) this.m_HTTPRequest.GetResponse();
        base.m_ContinueDownload();
      }
      catch
      {
        // Any exception, including a null provider from the as-cast, is reported as false.
        return false;
      }
      return true;
    }
  }
}
