/*
 * Uploads one stream as a multipart HTTP POST into a cloud folder, then registers the uploaded
 * content in that folder through a separate API call. StartUpload builds the request, writes the
 * opening boundary and part header, and hands off to the base class. m_FinishUpload writes the
 * closing boundary. m_ProcessResponse parses the upload server's reply into a hash and size for
 * AddUploadedFile, which replaces any same-named file and posts the registration. The boundary is
 * kept in a field so the opening and closing markers match, and the provider's cookies and access
 * token carry the session across both requests.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Runtime.CompilerServices;
using CloudClient.Model;
using System.Web;


namespace CloudMailRu
{
    internal class MailRuUploader : IHttpUploader
    {
        /// <summary>
        /// Target folder: its Id builds the Referer and the registration path, and its
        /// CloudProvider supplies the dispatcher, domain, cookies and access token.
        /// </summary>
        private ICloudFolder parentFolder;
        /// <summary>
        /// Set in StartUpload and reused by m_FinishUpload, so StartUpload must run first for the
        /// closing marker to match the opening one.
        /// </summary>
        private String boundary;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MailRuUploader(ICloudFolder folder, Stream stream, String fileName, Int64 size, DateTime created, DateTime modified)
            : base(stream, fileName, size, created, modified, "")
        {
            this.parentFolder = folder;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool StartUpload()
        {
            // A cancelled upload returns false before any request is created.
            if (this.m_Cancelled)
            {
                return false;
            }
            // Cleared first so that a failure below leaves no request or stream from an earlier
            // attempt in place.
            this.m_HTTPRequest = null;
            this.m_UploadStream = null;
            try
            {
                // The upload host is fetched from the provider on each start and combined with the
                // provider's domain into the upload URI.
                string uploadServer = ((CloudProviderMailRu)this.parentFolder.CloudProvider).GetDispatcher(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2612));
                Uri uploadUri = new Uri(String.Format(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2628), uploadServer, ((CloudProviderMailRu)this.parentFolder.CloudProvider).GetDomain()));
                // The boundary ends with the current tick count, so uploads started at different
                // moments get different boundaries.
                this.boundary = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2676) + DateTime.Now.Ticks.ToString(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2734));
                byte[] boundaryBytes = Encoding.ASCII.GetBytes((PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2740) + this.boundary + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2752)));
                string headerFormat = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2760);
                string header = String.Format(headerFormat, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2926), this.m_Filename, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2938));
                byte[] headerBytes = Encoding.UTF8.GetBytes(header);
                this.m_HTTPRequest = (HttpWebRequest)WebRequest.Create(uploadUri);
                // With write buffering off, the body goes straight to the network, so
                // ContentLength has to be known before the first write.
                this.m_HTTPRequest.AllowWriteStreamBuffering = false;
                this.m_HTTPRequest.Referer = String.Format(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2402), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(290), HttpUtility.UrlEncode(this.parentFolder.Id));
                this.m_HTTPRequest.ContentType = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2990) + this.boundary;
                this.m_HTTPRequest.Method = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2390);
                this.m_HTTPRequest.KeepAlive = false;
                this.m_HTTPRequest.ReadWriteTimeout = 260000;
                // ReadWriteTimeout allows 260 000 ms (260 s) per read or write, while Timeout
                // allows 86 400 000 ms, or 24 hours.
                this.m_HTTPRequest.Timeout = 86400000;
                // The body is sent at once, without waiting for a 100 Continue reply.
                this.m_HTTPRequest.ServicePoint.Expect100Continue = false;
                // Counts the file bytes, the opening boundary, the part header, and an
                // equal-length boundary plus two bytes for the closing marker that m_FinishUpload
                // builds from the same prefix and boundary. For example, a 1000-byte file with 40
                // boundary bytes and a 150-byte header gives 1000 + 40 + 150 + 40 + 2 = 1232.
                this.m_HTTPRequest.ContentLength = this.m_Size + boundaryBytes.Length + headerBytes.Length + boundaryBytes.Length + 2L;
                // Shares the provider's cookie container so the upload runs in the same session.
                this.m_HTTPRequest.CookieContainer = ((CloudProviderMailRu)this.parentFolder.CloudProvider).Cookies;
                // The boundary and part header are written here, before anything the base class
                // writes next.
                this.m_UploadStream = this.m_HTTPRequest.GetRequestStream();
                this.m_UploadStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                this.m_UploadStream.Write(headerBytes, 0, headerBytes.Length);
                base.m_ContinueUpload();
            }
            catch
            {
                // Any exception during setup or the first writes is reported as false rather than
                // propagated.
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void m_FinishUpload()
        {
            // Uses the same prefix and boundary as the opening marker with a different suffix, and
            // is written before the base class completes the request.
            byte[] closingBytes = Encoding.ASCII.GetBytes(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2740) + this.boundary + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(3054));
            this.m_UploadStream.Write(closingBytes, 0, closingBytes.Length);
            base.m_FinishUpload();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool m_ProcessResponse(string response)
        {
            // The reply is split on semicolons with empty pieces dropped, so "abc;123" gives hash
            // "abc" and size "123". Any further pieces are ignored.
            String[] parts = response.Split(new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            String fileHash = parts[0].Trim();
            String fileSize = parts[1].Trim();
            return AddUploadedFile(fileHash, fileSize);
        }

        /// <summary>
        /// Registers the uploaded content under the file name in the parent folder, and reports
        /// whether the API reply contains the expected marker.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean AddUploadedFile(String fileHash, String fileSize)
        {
            try
            {
                // The lookup is skipped when the folder has no file list. Otherwise a same-named
                // file is deleted first so the new one takes its place.
                if (this.parentFolder.Files != null)
                {
                    ICloudFile file = this.parentFolder.GetFileByName(this.m_Filename);
                    if (file != null)
                    {
                        file.Delete();
                    }
                }
                // The path is the folder Id joined to the file name, URL-encoded as one form
                // value.
                string folderName = HttpUtility.UrlEncode(this.parentFolder.Id + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(36) + this.m_Filename);
                // The form body combines the path, the constant 2 and the access token, followed
                // by the hash and size from the upload server.
                string postData = String.Format(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(3066), folderName, 2, ((CloudProviderMailRu)this.parentFolder.CloudProvider).AccessToken);
                string fileData = String.Format(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(3154), fileHash, fileSize);
                string apiUrl = String.Format(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1732), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(290), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2926));
                String apiResponse = ((CloudProviderMailRu)this.parentFolder.CloudProvider).HttpPost(apiUrl, postData + fileData, "");
                if (apiResponse.Contains(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(336)))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                // Any failure in the lookup, deletion or post yields false.
                return false;
            }
        }
    }
}
