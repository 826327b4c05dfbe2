/*
 * Represents one file in the account served by CloudProviderMailRu. It is built from a property
 * dictionary and implements the ICloudFile operations on that file. Rename, Delete, Copy, Move and
 * GetShareLink each format a POST body from the encoded Id, the constant 2, the provider's
 * AccessToken and GetDomain, then send it through the provider's HttpPost. Rename, Delete, Copy
 * and Move count the reply as a success when it contains the marker string for 336, and only then
 * update local state: Name, Id, Parent_Id and the Files lists of the folders involved.
 * GetThumbnail and MailRuDownloader build their own HttpWebRequest against an address from the
 * provider's GetDispatcher and send the provider's Cookies container with it.
 */
using AirExplorer;
using CloudClient.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;

namespace CloudMailRu.Model
{
    /// <summary>
    /// File entry whose identity is its Id, a path-like string made of the parent Id, the string
    /// for 36 and the Name; UpdatePath keeps these three consistent after renames and moves.
    /// </summary>
    class MailRuFile : CloudClient.Model.ICloudFile
    {

        #region Fields

        /// <summary>
        /// Raw dictionary passed to Init, kept so that GetThumbnail can later read the value under
        /// key 888 when building the thumbnail address.
        /// </summary>
        Dictionary<string, object> properties;
        /// <summary>
        /// Cached thumbnail bytes; it stays null until a download succeeds, so a failed or skipped
        /// attempt is retried on the next call.
        /// </summary>
        byte[] thumbnail;

        #endregion

        #region Properties

        public override string FullPath
        {
            get
            {
                // A file built with the provider-only constructor has no parent object, so one is
                // created on first use from Parent_Id and kept in _Parent for later calls.
                if (this._Parent == null && this.Parent_Id != null)
                {
                    this._Parent = new CloudMailRu.Items.MailRuFolder(Parent_Id, (CloudProviderMailRu)this.CloudProvider);
                }

                if (this._Parent != null)
                {
                    // The path is built recursively: each folder's FullPath is joined to this Name
                    // with the string for 36. A file with neither a parent nor a Parent_Id yields
                    // just its Name.
                    return this._Parent.FullPath + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(36) + this.Name;
                }
                else
                {
                    return this.Name;
                }
            }
        }

        #endregion

        #region Constructors
        public MailRuFile(Dictionary<string, object> properties, CloudClient.Model.ICloudFolder parentFolder)
        {
            // CloudProvider is taken from the parent folder, so the parent must be non-null here;
            // the other constructor is for files that arrive without a folder object.
            this._Parent = parentFolder;
            this.CloudProvider = parentFolder.CloudProvider;
            Init(properties);
        }

        public MailRuFile(Dictionary<string, object> properties, CloudProviderMailRu provider)
        {
            this._Parent = null;
            this.CloudProvider = provider;
            Init(properties);
        }
        # endregion


        /// <summary>
        /// Copies the listing fields into the base properties; nothing is set at all when the check
        /// on 0 returns false.
        /// </summary>
        private void Init(Dictionary<string, object> d)
        {
            if (PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.GNLKGAFNEGNEKMEOPNEFCFOIJPOIKNDDEBOC(0))
            {
                this.properties = d;
                if (d.ContainsKey(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(42)))
                {
                    // Id is read only if key 42 is present; the Substring below depends on Id
                    // being set.
                    this.Id = (string)d[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(42)];
                }
                this.Name = (string)d[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(54)];
                // Parent_Id is everything in Id before the last occurrence of the string for 36.
                // Writing that string as S, an Id of "aSbSc" gives Parent_Id "aSb".
                this.Parent_Id = this.Id.Substring(0, this.Id.LastIndexOf(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(36)));
                long seconds;
                // The time field is read as whole seconds since the Unix epoch; if it does not
                // parse, TryParse leaves seconds at 0 and the time falls back to the epoch itself.
                long.TryParse(d[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(66)].ToString(), out seconds);
                System.DateTime time = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
                // Example: 86400 seconds gives 1970-01-02 00:00 UTC. CreatedTime is stored
                // converted to local time, while UpdatedTime keeps the UTC value.
                time = time.AddSeconds(seconds);
                this.CreatedTime = time.ToLocalTime();
                this.UpdatedTime = time;
                // Unlike the time field, Size uses long.Parse, so a non-numeric value throws out
                // of the constructor.
                this.Size = long.Parse(d[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(80)].ToString());
            }
        }
        public override CloudResult Rename(string newName)
        {
            // The whole operation runs only when the check on 4 returns false; otherwise false is
            // returned without any request.
            if (!PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.GNLKGAFNEGNEKMEOPNEFCFOIJPOIKNDDEBOC(4))
            {
                string dataFormat = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(92);
                // Argument order matches the placeholders of format 92: {0} encoded Id, {1}
                // constant 2, {2} token, {3} domain, {4} encoded new name.
                object[] args = new object[] {
                    HttpUtility.UrlEncode(this.Id),
                    2,
                    ((CloudProviderMailRu)this.CloudProvider).AccessToken,
                    ((CloudProviderMailRu)this.CloudProvider).GetDomain(),
                    HttpUtility.UrlEncode(newName)
                };
                string postData = string.Format(dataFormat, args);
                string url = string.Format(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(242), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(290));
                string extra = "";
                string answer = ((CloudProviderMailRu)this.CloudProvider).HttpPost(url, postData, extra);
                // Success is judged by a substring test on the raw reply, not by parsing it.
                // Rename has no try/catch, so an exception from HttpPost reaches the caller.
                if (answer.Contains(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(336)))
                {
                    this.Name = newName;
                    // Once Name is updated, UpdatePath rebuilds Id from the unchanged parent, so
                    // the file's later requests use the new name.
                    this.UpdatePath();
                    return true;
                }
            }
            return false;
        }

        public override CloudResult Delete()
        {
            try
            {
                string dataFormat = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(364);
                object[] args = new object[] {
                    HttpUtility.UrlEncode(this.Id),
                    2,
                    ((CloudProviderMailRu)this.CloudProvider).AccessToken,
                    ((CloudProviderMailRu)this.CloudProvider).GetDomain()
                };
                string postData = string.Format(dataFormat, args);
                string url = string.Format(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(464), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(290));
                string answer = ((CloudProviderMailRu)this.CloudProvider).HttpPost(url, postData, "");
                if (answer.Contains(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(336)))
                {
                    // The local parent listing is pruned only after the server confirms the
                    // delete, so a failed call leaves the cached Files list unchanged.
                    if (this._Parent != null && this._Parent.Files != null)
                    {
                        this._Parent.Files.Remove(this);
                    }
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch { return false; }
        }

        public override CloudResult Copy(CloudClient.Model.ICloudFolder target)
        {
            try
            {
                string dataFormat = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(512);
                object[] args = new object[] {
                    HttpUtility.UrlEncode(this.Id),
                    2,
                    ((CloudProviderMailRu)this.CloudProvider).AccessToken,
                    ((CloudProviderMailRu)this.CloudProvider).GetDomain(),
                    HttpUtility.UrlEncode(target.Id.Length == 0 ? PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(36) : target.Id)
                };
                string postData = string.Format(dataFormat, args);
                // Copy and Move share body format 512 and URL format 666 and differ only in the
                // third URL argument, 708 here and 720 in Move.
                string url = string.Format(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(666), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(290), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(708));
                string answer = ((CloudProviderMailRu)this.CloudProvider).HttpPost(url, postData, "");
                if (answer.Contains(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(336)))
                {
                    // The copy's new Id is not known locally, so the target folder is refreshed
                    // instead of having this object added to it.
                    target.Refresh();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch { return false; }
        }

        public override CloudResult Move(CloudClient.Model.ICloudFolder target)
        {
            try
            {
                string dataFormat = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(512);
                object[] args = new object[] {
                    HttpUtility.UrlEncode(this.Id),
                    2,
                    ((CloudProviderMailRu)this.CloudProvider).AccessToken,
                    ((CloudProviderMailRu)this.CloudProvider).GetDomain(),
                    HttpUtility.UrlEncode(target.Id.Length == 0 ? PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(36) : target.Id)
                };
                string postData = string.Format(dataFormat, args);
                string url = string.Format(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(666), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(290), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(720));
                string answer = ((CloudProviderMailRu)this.CloudProvider).HttpPost(url, postData, "");
                if (answer.Contains(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(336)))
                {
                    // Local bookkeeping follows a confirmed move: the file leaves the old parent's
                    // list and joins the target's. The lists are touched only when they are
                    // already loaded (non-null).
                    if (this._Parent != null && this._Parent.Files != null)
                    {
                        this._Parent.Files.Remove(this);
                    }
                    this._Parent = target;
                    if (target.Files != null)
                    {
                        target.Files.Add(this);
                    }
                    // UpdatePath must run after _Parent is reassigned so that Id and Parent_Id
                    // take the target's Id.
                    this.UpdatePath();
                    return true;
                }
                return false;
            }
            catch { return false; }
        }

        public override string GetDownloadUrl()
        {
            // Direct URLs are not offered; content is fetched through CreateDownloader.
            throw new NotSupportedException();
        }

        // Получает эскизы картинок
        public override byte[] GetThumbnail()
        {
            if (this.thumbnail != null) { return this.thumbnail; }
            // The extension runs from the last occurrence of the string for 732 to the end,
            // lowercased. Names without it get no thumbnail.
            int extensionStart = this.Name.LastIndexOf(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(732));
            if (extensionStart < 0) { return null; }
            string extension = this.Name.Substring(extensionStart).ToLower();
            string formats = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(738);

            // This is a substring test against the single string for 738, not an exact list
            // lookup.
            if (formats.Contains(extension))
            {
                try
                {
                    string dispatcher = ((CloudProviderMailRu)this.CloudProvider).GetDispatcher(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(854));
                    // The address is the dispatcher plus the string for 878, the value stored
                    // under key 888 in the original properties, and the string for 900.
                    string urlString = dispatcher + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(878) + (string)this.properties[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(888)] + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(900);
                    Uri url = new Uri(urlString);

                    // Get thumbnail
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url.OriginalString);
                    // Getting raw content from web
                    request.CookieContainer = ((CloudProviderMailRu)this.CloudProvider).Cookies;
                    request.Method = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(26);
                    request.Accept = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(912);
                    request.UserAgent = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(922);

                    using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    {
                        // A non-OK status is turned into an exception so the catch below handles
                        // it like any other failure and returns null.
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            throw new Exception(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1122));
                        }

                        using (BinaryReader reader = new BinaryReader(response.GetResponseStream()))
                        {
                            // The read length comes from the response's ContentLength header, and
                            // the bytes are cached only on this success path.
                            this.thumbnail = reader.ReadBytes((Int32)response.ContentLength);
                            return this.thumbnail;
                        }
                    }
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        public override bool Touch(DateTime lastWriteTime, DateTime lastAccessTime)
        {
            // Changing timestamps is not offered for this provider.
            throw new NotSupportedException();
        }

        public override string GetShareLink()
        {
            try
            {
                // The domain is passed twice, filling both placeholders {3} and {4} of format
                // 1152, and {5} receives the string for 42.
                string postData = string.Format(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1152), new object[]
                {
                    HttpUtility.UrlEncode(this.Id),
                    2,
                    ((CloudProviderMailRu)this.CloudProvider).AccessToken,
                    ((CloudProviderMailRu)this.CloudProvider).GetDomain(),
                    ((CloudProviderMailRu)this.CloudProvider).GetDomain(),
                    PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(42)
                });
                string url = string.Format(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(666), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(290), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1250));
                string answer = ((CloudProviderMailRu)this.CloudProvider).HttpPost(url, postData, "");
                JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
                // Raising MaxJsonLength avoids the serializer's default size limit on large
                // replies.
                javaScriptSerializer.MaxJsonLength = int.MaxValue;
                Dictionary<string, object> dictionary = (Dictionary<string, object>)javaScriptSerializer.Deserialize(answer, typeof(Dictionary<string, object>));
                // The link is the prefix string for 1268 followed by the value under key 1330 of
                // the JSON reply. A missing key or bad JSON ends in the catch and yields an empty
                // string.
                return PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1268) + (string)dictionary[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1330)];
            }
            catch { return ""; }
        }

        public override void OpenInWebBrowser()
        {
            try
            {
                // Opens the string for 1342 joined to the raw Id with the shell's default handler;
                // failures to launch are silently ignored.
                System.Diagnostics.Process.Start(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1342) + this.Id);
            }
            catch { }
        }

        public override CloudClient.Model.IDownloader CreateDownloader(ref string password)
        {
            // The password argument is not used; the downloader needs only the file, whose
            // provider supplies the dispatcher and cookies.
            MailRuDownloader downloader = new MailRuDownloader(this);
            return downloader;
        }

        internal void UpdatePath()
        {
            // This reads the Parent property rather than _Parent, so it expects a parent to be set
            // by this point, as Move does before calling it.
            this.Parent_Id = this.Parent.Id;
            this.Id = this.Parent.Id + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(36) + this.Name;
        }
    }

    /// <summary>
    /// Adapts IHttpDownloader to this provider. It prepares and sends the request, stores it and
    /// the response in the base fields, then hands the transfer to the base class.
    /// </summary>
    internal class MailRuDownloader : CloudClient.Model.IHttpDownloader
    {
        ICloudFile file;

        public MailRuDownloader(ICloudFile file)
        {
            this.file = file;
        }

        public override bool StartDownload(Stream outputStream, long startPoint)
        {
            // Prepare download request
            string downloadURL;
            try
            {
                // The dispatcher is fetched again on every call, including resumed attempts.
                string dispatcher = ((CloudProviderMailRu)this.file.CloudProvider).GetDispatcher(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0));

                // The leading '/' characters are trimmed from Id so that it does not add a second
                // slash when appended to the dispatcher address in format 10.
                downloadURL = string.Format(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(10),
                    dispatcher, this.file.Id.TrimStart('/'));
                if (downloadURL.Length == 0) { return false; }
                // The base class reads m_StartPoint and m_OutputStream while copying, so both must
                // be set before m_ContinueDownload runs.
                m_StartPoint = startPoint; // Start point = 0 for first try
                m_OutputStream = outputStream;

                m_HTTPRequest = null;
                m_HTTPResponse = null;
                // Create web request for file download
                m_HTTPRequest = (HttpWebRequest)WebRequest.Create(downloadURL);
                // A Range header is added only for resumed downloads. For example, a startPoint of
                // 1048576 asks the server to begin from that byte offset, while 0 requests the
                // whole file.
                if (m_StartPoint > 0)
                {
                    CloudClient.Export.Utils.AddRangeToHttpRequest(m_StartPoint, m_HTTPRequest);
                }


                m_HTTPRequest.Method = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(26);
                m_HTTPRequest.KeepAlive = false;
                // Both timeouts are 160000 ms, that is 160 seconds, for connecting and for each
                // read or write.
                m_HTTPRequest.ReadWriteTimeout = 160000;
                m_HTTPRequest.Timeout = 160000;
                // The provider's cookie container is shared so the request carries the same
                // session as the other calls.
                m_HTTPRequest.CookieContainer = ((CloudProviderMailRu)this.file.CloudProvider).Cookies;

                // Getting http response
                m_HTTPResponse = (HttpWebResponse)m_HTTPRequest.GetResponse();

                // Start download file
                base.m_ContinueDownload();
            }
            catch
            {
                // Any failure while preparing, requesting or continuing the download is reported
                // only as false; the caller cannot tell the causes apart.
                return false;
            }
            return true;
        }
    }
}
