using System;
using System.Collections.Generic;
using CloudClient.Model;
using System.Net;
using System.IO;
using CloudClientOneDriveForBusiness.LocalModel;
using System.Web.Script.Serialization;
using System.Text.RegularExpressions;


namespace CloudClientOneDriveForBusiness
{
    class HttpUploaderOneDriveForBusiness : IHttpUploader
    {
        private ICloudFolder m_ParentFolder;

        public HttpUploaderOneDriveForBusiness(ICloudFolder parentFolder, Stream stream, string filename, long size, DateTime creationTime, DateTime modifiedTime)
            : base(stream, filename, size, creationTime, modifiedTime, "")
        {
            m_ParentFolder = parentFolder;
        }

        public override bool StartUpload()
        {
            // Cleared first so a failed start never leaves a request or stream from an earlier
            // attempt.
            m_HTTPRequest = null;
            m_UploadStream = null;
            try

            {
                string url = (m_ParentFolder.CloudProvider as CloudProviderOneDriveForBusiness).HKKOJJMLKBJGMDEAGMEGGFCHLJCOKGGENPBJ
+ PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(216) + m_ParentFolder.Id
+ PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(3324) + Uri.EscapeDataString(m_Filename)
+ PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(3348);
                m_HTTPRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                m_HTTPRequest.Headers.Add(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0)
, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(30)
+ (m_ParentFolder.CloudProvider as CloudProviderOneDriveForBusiness).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL());
                m_HTTPRequest.Method = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(444);
                m_HTTPRequest.KeepAlive = false;
                m_HTTPRequest.ReadWriteTimeout = 260000;
                // Timeout covers the whole request and response, 86400000 ms = 24 hours;
                // ReadWriteTimeout limits each single read or write to 260000 ms = 260 s.
                m_HTTPRequest.Timeout = 86400000;
                m_HTTPRequest.ContentLength = m_Size;
                // With buffering off, ContentLength must be set before GetRequestStream, and the
                // body is streamed instead of held in memory; m_Size must equal the bytes actually
                // written.
                m_HTTPRequest.AllowWriteStreamBuffering = false;
                m_UploadStream = m_HTTPRequest.GetRequestStream();

                m_ContinueUpload();
            }

            catch
            {
                return false;
            }

            return true;
        }

        internal static string ExtractMatch(string input, string pattern, string replacement)
        {
            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match match = regex.Match(input);
            if (match.Success)
            {
                return match.Result(replacement);
            }
            // No match yields an empty string, never null.
            return "";
        }

        protected override void m_ProcessErrorResponse(string response)
        {
            base.m_ProcessErrorResponse(response);

            string code = ExtractMatch(response, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(454), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(104));
            string message = ExtractMatch(response, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(494), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(104));
            // Throws only when a code is found; the message part may be empty.
            if (code.Length > 0)
            {
                throw new Exception(code + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(540) + message);
            }
        }

        protected override bool m_ProcessResponse(string response)
        {
            JavaScriptSerializer serializer;
            Dictionary<string, object> values;
            serializer = new JavaScriptSerializer()
            {
                MaxJsonLength = Int32.MaxValue
            };
            values = serializer.Deserialize<Dictionary<string, object>>(response);
            var newFile = new DLKOJBFPBCPDFDIEHIJBBEPOFOHAMMHLJNCO(values, m_ParentFolder);

            // A null list means the listing was never loaded, so there is nothing to update.
            if (m_ParentFolder.Files != null)
            {
                // Code that reads or changes this list elsewhere must lock the same list object.
                lock (m_ParentFolder.Files)
                {
                    // Names are compared with ==, which is case-sensitive, so a name differing
                    // only in case adds a second entry.
                    var existingFile = m_ParentFolder.Files.Find(@file => @file.Name == ((IFileSystemItem)newFile).Name);
                    if (existingFile != null)
                    {
                        m_ParentFolder.Files.Remove(existingFile);

                    }
                    m_ParentFolder.Files.Add((ICloudFile)newFile);
                }
            }
            // The cached listing already holds the new entry, so the folder need not be reloaded.
            RefreshFolderOnFinish = false;
            return true;
        }
    }
}
