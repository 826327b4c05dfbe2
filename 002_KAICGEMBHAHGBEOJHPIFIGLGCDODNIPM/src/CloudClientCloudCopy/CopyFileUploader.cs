/*
 * Uploads a file stream to a cloud folder as one multipart HTTP request, then records the created
 * file in that folder's list. StartUpload builds the URL from the folder id, signs it with OAuth
 * using the provider's token and secret, opens an unbuffered request stream of precomputed length,
 * writes the opening boundary and part header, and hands off to the base class to send file data.
 * m_FinishUpload needs the boundary and stream that StartUpload set, and closes the body.
 * m_ProcessResponse parses the JSON reply and swaps in the new file entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web.Script.Serialization;

namespace CloudClientCloudCopy {
    
internal class CopyFileUploader : CloudClient.Model.IHttpUploader {
    /// <summary>
    /// Target folder: supplies the id for the URL and the provider for signing, and its Files list
    /// is updated from the response.
    /// </summary>
    private CloudClient.Model.ICloudFolder m_Folder;
    /// <summary>
    /// Kept between calls because the closing boundary written in m_FinishUpload must repeat the
    /// one in the Content-Type header.
    /// </summary>
    private string m_Boundary;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public CopyFileUploader(CloudClient.Model.ICloudFolder folder, Stream stream, string filename, long size, DateTime created, DateTime modified) : base(stream, filename, size, created, modified, "") {
        CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.HBHGGJJFLGPBFPDLEBOHGDPILGNMOGMKAMPN();
        this.m_Folder = folder;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool StartUpload() {
        // Cleared first so a failed attempt leaves no request or stream from an earlier call,
        // though a failure later in the try can still leave them set.
        this.m_HTTPRequest = null;
        this.m_UploadStream = null;
        try {
            string url = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0) + this.m_Folder.Id + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1598);
            // If the folder's provider is not a CloudProviderCopy, the cast gives null and the
            // call throws, which the catch turns into false.
            string authorization = OAuthSigner.GetAuthorizationHeader((this.m_Folder.CloudProvider as CloudClientCloudCopy.CloudProviderCopy).GetAccessToken(), (this.m_Folder.CloudProvider as CloudClientCloudCopy.CloudProviderCopy).GetAccessTokenSecret(), url, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(590));
            // The prefix plus the current tick count keeps the boundary distinct between uploads.
            this.m_Boundary = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1634) + DateTime.Now.Ticks.ToString(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1692));
            byte[] boundaryBytes = Encoding.ASCII.GetBytes(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1698) + this.m_Boundary + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1710));
            string headerFormat = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1718);
            string header = string.Format(headerFormat, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(758), this.m_Filename, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1884));
            byte[] headerBytes = Encoding.UTF8.GetBytes(header);
            this.m_HTTPRequest = (HttpWebRequest)WebRequest.Create(url);
            this.m_HTTPRequest.Headers.Add(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(76), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(106));
            this.m_HTTPRequest.Accept = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(112);
            this.m_HTTPRequest.Headers.Add(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(148), authorization);
            // With buffering off the body is streamed as written, so ContentLength must be exact
            // and set before GetRequestStream.
            this.m_HTTPRequest.AllowWriteStreamBuffering = false;
            this.m_HTTPRequest.ContentType = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1936) + this.m_Boundary;
            this.m_HTTPRequest.Method = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(590);
            this.m_HTTPRequest.KeepAlive = false;
            // The read/write timeout is 260 seconds and the overall timeout 24 hours, both in
            // milliseconds.
            this.m_HTTPRequest.ReadWriteTimeout = 260000;
            this.m_HTTPRequest.Timeout = 86400000;
            // Allows for file bytes, opening boundary and part header, plus a closing part counted
            // as one more boundary length plus two bytes; e.g. size 1000, boundary 40, header 150
            // gives 1000+40+150+40+2 = 1232. The trailer in m_FinishUpload must match this.
            this.m_HTTPRequest.ContentLength = this.m_Size + boundaryBytes.Length + headerBytes.Length + boundaryBytes.Length + 2L;
            this.m_UploadStream = this.m_HTTPRequest.GetRequestStream();
            this.m_UploadStream.Write(boundaryBytes, 0, boundaryBytes.Length);
            this.m_UploadStream.Write(headerBytes, 0, headerBytes.Length);
            base.m_ContinueUpload();
            return true;
        }
        catch {
            // Any exception here, including one from m_ContinueUpload, is reported only as false.
            return false;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void m_FinishUpload() {
        byte[] trailerBytes = Encoding.ASCII.GetBytes(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1698) + this.m_Boundary + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2000));
        this.m_UploadStream.Write(trailerBytes, 0, trailerBytes.Length);
        // The trailer must be written before the base call, since the declared ContentLength
        // counts it.
        base.m_FinishUpload();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override bool m_ProcessResponse(string response) {
        JavaScriptSerializer serializer = new JavaScriptSerializer();
        serializer.MaxJsonLength = int.MaxValue;
        Dictionary<string, object> dictionary = serializer.Deserialize<Dictionary<string, object>>(response);
        // A missing key or an empty list throws here; nothing in this method catches it.
        ArrayList arrayList = (ArrayList)dictionary[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2012)];
        Dictionary<string, object> dictionary2 = (Dictionary<string, object>)arrayList[0];
        CloudClientCloudCopy.CloudFileCopy newFile = new CloudClientCloudCopy.CloudFileCopy(dictionary2, this.m_Folder);
        // Locking the list keeps the find, remove and add together so no other user of the lock
        // sees the name missing or twice.
        lock (this.m_Folder.Files) {
            // Only the first entry with a matching name is replaced.
            CloudClient.Model.ICloudFile file = this.m_Folder.Files.Find(existing => existing.Name == newFile.Name);
            if (file != null) {
                this.m_Folder.Files.Remove(file);
            }
            this.m_Folder.Files.Add(newFile);
        }
        // The folder list is already current at this point, so this base flag is cleared.
        base.RefreshFolderOnFinish = false;
        return true;
    }
}

}
