/*
 * Streams one file's content over HTTP into a caller-supplied stream, resuming from a byte offset
 * when asked. StartDownload stores the output and offset in inherited fields and opens a request
 * for the file's Id with the provider's token. It then hands the response to m_ContinueDownload to
 * copy the data.
 */
namespace CloudDropBox;

using System;
using CloudClient;
using CloudClient.CloudDropBox;
using CloudClient.Model;
using System.Runtime.CompilerServices;
using System.IO;
using System.Net;
using PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE;

internal class DropBoxFileDownloader
    : IHttpDownloader
{
    /// <summary>
    /// Supplies the Id and provider token for each request this downloader makes.
    /// </summary>
    private ICloudFile _File;
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    public DropBoxFileDownloader(CloudClient.Model.ICloudFile file)
    {
        CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.KLCFGEHMHHFMLHCDGLLEMGFIHJKFFGALDNMO();
        _File = file;
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool StartDownload(Stream output, long startPoint)
    {
        m_StartPoint = startPoint;
        m_OutputStream = output;
        // Cleared first so that a failed attempt leaves no request or response from an earlier
        // call.
        m_HTTPRequest = null;
        m_HTTPResponse = null;
        try
        {
            m_HTTPRequest = (
                    HttpWebRequest)HttpWebRequest.Create(
                        MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0) +
                        Uri.EscapeDataString(_File.Id)
                    );

            m_HTTPRequest.Headers.Add(
                MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(98),
                MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(128) + (
                    _File.CloudProvider as CloudProviderDropBox
                ).GetAccessToken()
            );

            if (startPoint > 0)
            {
                // A range is added only for a positive offset; zero or less downloads the whole
                // file.
                CloudClient.Export.Utils.AddRangeToHttpRequest(startPoint, m_HTTPRequest);
            }

            m_HTTPRequest.Method = MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(146);
            m_HTTPRequest.KeepAlive = false;
            // Both timeouts are 160000 ms, that is 160 seconds.
            m_HTTPRequest.ReadWriteTimeout = 160000;
            m_HTTPRequest.Timeout = 160000;
            // An HTTP error status throws WebException here. Like any exception from
            // m_ContinueDownload, it makes the method return false.
            m_HTTPResponse = (HttpWebResponse)m_HTTPRequest.GetResponse();

            m_ContinueDownload();
        }
        catch
        {
            return false;
        }

        return true;
    }
}
