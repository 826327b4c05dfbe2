/*
 * Wraps one remote file of the Google Drive provider behind ICloudFile. _LoadFromDictionary fills
 * the fields from a JSON object deserialized into a dictionary, both at construction and after
 * Rename, Touch and Move, whose server responses are fed back through it. Requests go through the
 * provider's SendGet and SendRequestWithRetry, except in Touch and GetThumbnail, which use
 * WebClient directly. The parent folder held in _Parent gates Rename, Touch, Delete, Move and
 * Copy, which fail at once while it is null; reading FullPath can resolve and store it. Move, Copy
 * and Delete also update the Files lists of the folders they affect.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Web.Script.Serialization;
using System.Net;
using System.Globalization;
using System.Runtime.CompilerServices;

using CloudClient.Export;
using CloudClient.Model;

#endregion

namespace GoogleDriveFiles
{
    internal class GoogleDriveFile : CloudClient.Model.ICloudFile
    {
        /// <summary>
        /// Base URL for the content. GetDownloadUrl appends the access token to it, and CopyFrom
        /// copies it between instances.
        /// </summary>
        private string downloadUrl;
        /// <summary>
        /// Suffix that CreateDownloader appends to the local path. It is reset to empty on each
        /// load and set only when the download URL comes from the nested dictionary.
        /// </summary>
        private string fileExtension;
        private string md5Checksum;
        private string thumbnail;
        private string webViewLink;
        private string shareLink;
        /// <summary>
        /// Thumbnail bytes cached by GetThumbnail after the first successful download. Nothing in
        /// this class clears them.
        /// </summary>
        private byte[] thumbnailBytes;

        internal string GetDownloadBaseUrl()
        {
            return this.downloadUrl;
        }

        internal string GetThumbnailLink()
        {
            return thumbnail;
        }

        internal string GetWebViewLink()
        {
            return webViewLink;
        }

        internal string GetStoredShareLink()
        {
            return shareLink;
        }

        internal string GetMd5Checksum()
        {
            return this.md5Checksum;
        }

        /// <summary>
        /// Builds a file that belongs to a known folder. The provider is taken from that folder, so
        /// d must not be null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GoogleDriveFile(Dictionary<string, object> properties, ICloudFolder d)
        {
            _Parent=d;
            base.CloudProvider=d.CloudProvider;
            _LoadFromDictionary(properties);
        }

        /// <summary>
        /// Builds a file with no parent folder. The operations that check _Parent return false
        /// until FullPath resolves a parent from Parent_Id or from the provider's root search.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GoogleDriveFile(Dictionary<string, object> properties, CloudClientGoogleDrive.CloudProviderGoogleDrive d)
        {
            _Parent=null;
            base.CloudProvider=d;
            _LoadFromDictionary(properties);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void CopyFrom(ICloudItem d)
        {
            // The casts below assume that d is a GoogleDriveFile. For any other ICloudItem, `as`
            // yields null and the first getter call throws.
            base.CopyFrom(d);
            this.downloadUrl=(d as GoogleDriveFile).GetDownloadBaseUrl();
            this.md5Checksum=(d as GoogleDriveFile).GetMd5Checksum();
            thumbnail=(d as GoogleDriveFile).GetThumbnailLink();
            webViewLink=(d as GoogleDriveFile).GetWebViewLink();
            shareLink=(d as GoogleDriveFile).GetStoredShareLink();
        }

        public override string FullPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // While the KS.AppStrings.oWz(8) check is false, the parent is resolved from
                // Parent_Id. Otherwise, and whenever no parent is found, control falls through to
                // the provider's root search.
                if(!KS.AppStrings.oWz(8))
                {
					// Creates the parent folder lazily and keeps it in _Parent, so reading this
					// property also makes Rename, Delete, Move and Copy usable.
					if (_Parent == null && base.Parent_Id != null)
						_Parent = new GoogleDriveFolders.GoogleDriveFolder(base.Parent_Id, (CloudClientGoogleDrive.CloudProviderGoogleDrive)base.CloudProvider);
					if (_Parent != null)
						return _Parent.FullPath + KS.AppStrings.oCQ(800) + base.Name;
                    if(base.Parent_Id != null && base.Parent_Id.Length != 0)
                        return base.Name;
                }
				
				// Asks the provider for a root folder containing this Id and stores that folder as
				// the parent. A root-level file therefore gets a two-part path, root name and file
				// name, without a further lookup on later reads.
				CloudClient.Model.ICloudFolder parents = ((CloudClientGoogleDrive.CloudProviderGoogleDrive)base.CloudProvider).FindRootContaining(base.Id);
				if (parents != null)
				{
					base.Parent_Id = parents.Id;
					_Parent = parents;
					return parents.Name + KS.AppStrings.oCQ(800) + base.Name;
				}
				return base.Name;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Dictionary<String, Object> GetDetails()
        {
            // Fetches the file's metadata and flattens it into a display dictionary. Selected
            // top-level keys are copied under new names, a list is joined into one string, and two
            // nested objects are merged in.
            string json1 = ((CloudClientGoogleDrive.CloudProviderGoogleDrive)base.CloudProvider).SendGet(KS.AppStrings.oCQ(806) +base.Id + KS.AppStrings.oCQ(822), false, KS.AppStrings.oCQ(872));
            JavaScriptSerializer jSS = new JavaScriptSerializer();
            jSS.MaxJsonLength=Int32.MaxValue;
            Dictionary<string, object> jSResult = jSS.Deserialize<Dictionary<string, object>>(json1);

            Dictionary<string, object> d = new Dictionary<string, object>();
            // Each top-level value is copied only when present, so a sparse response just yields
            // fewer entries.
            if (jSResult.ContainsKey(KS.AppStrings.oCQ(878)))
                d.Add(KS.AppStrings.oCQ(924), jSResult[KS.AppStrings.oCQ(878)]);
            if (jSResult.ContainsKey(KS.AppStrings.oCQ(966)))
                d.Add(KS.AppStrings.oCQ(986), jSResult[KS.AppStrings.oCQ(966)]);
            if (jSResult.ContainsKey(KS.AppStrings.oCQ(998)))
                d.Add(KS.AppStrings.oCQ(1014), jSResult[KS.AppStrings.oCQ(998)]);
            if (jSResult.ContainsKey(KS.AppStrings.oCQ(1030)))
            {
				string oh = "";
				// The separator is added after every element, so a list of two items "a" and "b"
				// becomes "a" + sep + "b" + sep, ending in a separator, and an empty list adds an
				// empty string.
				foreach(string o in CloudClientGoogleDrive.CloudProviderGoogleDrive.ToArrayList(jSResult[KS.AppStrings.oCQ(1030)]))
				{
					oh += o + KS.AppStrings.oCQ(1054);
				}
				d.Add(KS.AppStrings.oCQ(1060), oh);
			}
            if (jSResult.ContainsKey(KS.AppStrings.oCQ(1076)))
                d.Add(KS.AppStrings.oCQ(1102), jSResult[KS.AppStrings.oCQ(1076)]);

            if (jSResult.ContainsKey(KS.AppStrings.oCQ(1112)))
            {
                // Entries are merged with Add. A key that is already in d throws
                // ArgumentException, which reaches the caller because this method has no catch.
                foreach (KeyValuePair<string, object> o in (Dictionary<string, object>)jSResult[KS.AppStrings.oCQ(1112)])
                {
                    d.Add(o.Key, o.Value);
                }
            }
            if (jSResult.ContainsKey(KS.AppStrings.oCQ(1152)))
            {
                foreach (KeyValuePair<string, object> o in (Dictionary<string, object>)jSResult[KS.AppStrings.oCQ(1152)])
                {
                    if (o.Key == KS.AppStrings.oCQ(1192))
                    {
                        // The value is read as milliseconds and shown as a DateTime counted from
                        // DateTime.MinValue, so 90061000 becomes 1 day, 1 hour, 1 minute and 1
                        // second past it. A value above Int32.MaxValue, about 24.8 days, makes
                        // int.Parse throw OverflowException.
                        int ms = int.Parse(o.Value.ToString());
                        var timeSpan = new System.TimeSpan(0, 0, 0, 0, ms);
                        d.Add(KS.AppStrings.oCQ(1224), new System.DateTime(timeSpan.Ticks).ToString(KS.AppStrings.oCQ(1244)));
                    }
                    else
                        d.Add(o.Key, o.Value);
                }
            }

            return d;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ReadStringValue(string a, Dictionary<string, object> d)
        {
            // Returns null both for a missing key and for a value that is not a string, because of
            // the `as` cast.
            if (d.ContainsKey(a))
                return d[a] as string;
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void _LoadFromDictionary(Dictionary<string, object> d)
        {
            // When the KS.AppStrings.oWz(12) check is true, the dictionary is ignored and every
            // field keeps its current value.
            if(KS.AppStrings.oWz(12)) {}
            else
            {
                webViewLink= ReadStringValue(KS.AppStrings.oCQ(1264), d);
                thumbnail= ReadStringValue(KS.AppStrings.oCQ(1294), d);
                shareLink= ReadStringValue(KS.AppStrings.oCQ(1324), d);

                this.md5Checksum=ReadStringValue(KS.AppStrings.oCQ(1076), d);
                fileExtension="";
                // Name and Id are read with the indexer and a direct cast, so a response without
                // them throws KeyNotFoundException. The optional fields above use ReadStringValue
                // and become null instead.
                base.Name=(string)d[KS.AppStrings.oCQ(1356)];
                base.Id=(string)d[KS.AppStrings.oCQ(1370)];
                // A direct URL key wins. Otherwise the nested dictionary is searched in a fixed
                // priority order, and each match also sets the extension that is later appended to
                // the local file name. If neither key is present, downloadUrl keeps the value from
                // an earlier load.
                if (d.ContainsKey(KS.AppStrings.oCQ(1378)))
                    this.downloadUrl=(string)d[KS.AppStrings.oCQ(1378)];
                else if (d.ContainsKey(KS.AppStrings.oCQ(1404)))
                {
                    Dictionary<string, object> dj = (Dictionary<string, object>)d[KS.AppStrings.oCQ(1404)];
                    if (dj.ContainsKey(KS.AppStrings.oCQ(1430)))
                    {
                        this.downloadUrl = (string)dj[KS.AppStrings.oCQ(1430)];
                        fileExtension = KS.AppStrings.oCQ(1576);
                    }
                    else if (dj.ContainsKey(KS.AppStrings.oCQ(1590)))
                    {
                        downloadUrl = (string)dj[KS.AppStrings.oCQ(1590)];
                        fileExtension = KS.AppStrings.oCQ(1724);
                    }
                    else if (dj.ContainsKey(KS.AppStrings.oCQ(1738)))
                    {
                        downloadUrl = (string)dj[KS.AppStrings.oCQ(1738)];
                        fileExtension = KS.AppStrings.oCQ(1838);
                    }
                    else if (dj.ContainsKey(KS.AppStrings.oCQ(1850)))
                    {
                        downloadUrl = (string)dj[KS.AppStrings.oCQ(1850)];
                        fileExtension = KS.AppStrings.oCQ(1838);
                    }
                    else if (dj.ContainsKey(KS.AppStrings.oCQ(1932)))
                    {
                        downloadUrl = (string)dj[KS.AppStrings.oCQ(1932)];
                        fileExtension = KS.AppStrings.oCQ(2082);
                    }
                    else if (dj.ContainsKey(KS.AppStrings.oCQ(2096)))
                    {
                        downloadUrl = (string)dj[KS.AppStrings.oCQ(2096)];
                        fileExtension = KS.AppStrings.oCQ(2194);
                    }
                    else if (dj.ContainsKey(KS.AppStrings.oCQ(2206)))
                    {
                        downloadUrl = (string)dj[KS.AppStrings.oCQ(2206)];
                        fileExtension = KS.AppStrings.oCQ(2240);
                    }
                    else if (dj.ContainsKey(KS.AppStrings.oCQ(2252)))
                    {
                        downloadUrl = (string)dj[KS.AppStrings.oCQ(2252)];
                        fileExtension = KS.AppStrings.oCQ(2286);
                    }
                    else if (dj.ContainsKey(KS.AppStrings.oCQ(2298)))
                    {
                        downloadUrl = (string)dj[KS.AppStrings.oCQ(2298)];
                        fileExtension = KS.AppStrings.oCQ(2320);
                    }
                    else if (dj.ContainsKey(KS.AppStrings.oCQ(2332)))
                    {
                        downloadUrl = (string)dj[KS.AppStrings.oCQ(2332)];
                        fileExtension = KS.AppStrings.oCQ(2356);
                    }
                    // If no listed key matched, the first entry the nested dictionary yields is
                    // used as the URL with no extension. An empty nested dictionary leaves
                    // downloadUrl unchanged.
                    if (downloadUrl == null || downloadUrl.Length == 0)
                    {
                        foreach (KeyValuePair<string, object> o in dj)
                        {
                            downloadUrl = (string)o.Value;
                            break;
                        }
                    }

                }
                if(d.ContainsKey(KS.AppStrings.oCQ(2368)))
                {
                    // Only the first parent is kept, and its id is read with the same key as the
                    // file's own Id. A file listed under several parents is treated as belonging
                    // to the first one.
                    ArrayList parents=CloudClientGoogleDrive.CloudProviderGoogleDrive.ToArrayList(d[KS.AppStrings.oCQ(2368)]);
                    if(parents.Count>0)
                    {
                        Dictionary<string,object> parentD=(Dictionary<string,object>)parents[0];
                        base.Parent_Id=(string)parentD[KS.AppStrings.oCQ(1370)];
                    }
                    
                }
                DateTime parsedDate;
                // A failed parse leaves parsedDate at default(DateTime), so an unparsable
                // timestamp becomes DateTime.MinValue. A missing key still throws, because the
                // indexer is used.
                DateTime.TryParse((string)d[KS.AppStrings.oCQ(2386)], null, System.Globalization.DateTimeStyles.RoundtripKind, out parsedDate);
                base.CreatedTime=parsedDate;
                DateTime.TryParse((string)d[KS.AppStrings.oCQ(2412)], null, System.Globalization.DateTimeStyles.RoundtripKind, out parsedDate);
                base.UpdatedTime=parsedDate;
                // Size is parsed with long.Parse, so a value that is not numeric throws and aborts
                // the load after the other fields are already set.
                if (d.ContainsKey(KS.AppStrings.oCQ(2440)))
                    base.Size = long.Parse(d[KS.AppStrings.oCQ(2440)].ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CloudResult Rename(String value)
        {
            if(_Parent==null)
                return (CloudResult)false;
            try
            {
                // Serializing the string as JSON escapes quotes and control characters, and
                // Substring drops the surrounding quotes. For example, a"b becomes "a\"b" and then
                // a\"b, and null becomes "" and then an empty string, which is placed inside the
                // request body.
                string escaped = new JavaScriptSerializer().Serialize(value ?? "");
                string json = KS.AppStrings.oCQ(2460) + escaped.Substring(1, escaped.Length - 2) +KS.AppStrings.oCQ(2486);
                string r = ((CloudClientGoogleDrive.CloudProviderGoogleDrive)base.CloudProvider).SendRequestWithRetry(KS.AppStrings.oCQ(806) +base.Id + KS.AppStrings.oCQ(822), KS.AppStrings.oCQ(2494), json, false, KS.AppStrings.oCQ(872));
                JavaScriptSerializer jSS = new JavaScriptSerializer();
                jSS.MaxJsonLength=Int32.MaxValue;
                Dictionary<string, object> res = jSS.Deserialize<Dictionary<string, object>>(r);
                // The server's reply replaces the local fields, so the new Name comes from the
                // response and not from value.
                _LoadFromDictionary(res);
                return (CloudResult)true;
            }
            catch (Exception ex)
            {
                // Any failure, including an error reply or a body that cannot be parsed, is
                // returned as a CloudResultError carrying the exception message.
                return new CloudResultError(ex.Message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Touch(DateTime before, DateTime after)
        {
            if(_Parent==null)
                return false;
            // Builds the request itself with WebClient rather than through the provider, putting
            // the access token from the parent's provider into the URL. Only the after value is
            // sent, formatted with the shared time format.
            using (WebClient c = new WebClient())
            {
                try
                {
                    string json = KS.AppStrings.oCQ(2504) + after.ToString(KS.AppStrings.oCQ(2544)) + KS.AppStrings.oCQ(2486);
                    c.Encoding = System.Text.Encoding.UTF8;
                    c.Headers.Add(HttpRequestHeader.ContentType, KS.AppStrings.oCQ(2550));
                    string r=c.UploadString(KS.AppStrings.oCQ(2616) + base.Id + KS.AppStrings.oCQ(2704) + (((GoogleDriveFolders.GoogleDriveFolder)_Parent).CloudProvider as CloudClientGoogleDrive.CloudProviderGoogleDrive).GetAccessToken(), KS.AppStrings.oCQ(2494), json);
                    JavaScriptSerializer jSS = new JavaScriptSerializer();
                    jSS.MaxJsonLength=Int32.MaxValue;
                    Dictionary<string, object> res = jSS.Deserialize<Dictionary<string, object>>(r);
                    _LoadFromDictionary(res);
                    return true;
                }
                catch { }
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CloudResult Delete()
        {
			if(_Parent == null)
				return (CloudResult)false;
            try
            {
				// An account setting, with a default given as the second argument, picks between
				// two requests, each with its own method and URL suffix. A setting that
				// Boolean.Parse cannot read throws FormatException and ends in the catch,
				// returning false.
				if (Boolean.Parse(base.CloudProvider.LoggedAccount.GetPropertyString(KS.AppStrings.oCQ(2824), KS.AppStrings.oCQ(2880))))
					((CloudClientGoogleDrive.CloudProviderGoogleDrive)base.CloudProvider).SendRequestWithRetry(KS.AppStrings.oCQ(806) + base.Id + KS.AppStrings.oCQ(2892), KS.AppStrings.oCQ(2954), "", false, KS.AppStrings.oCQ(872));
				else
					((CloudClientGoogleDrive.CloudProviderGoogleDrive)base.CloudProvider).SendRequestWithRetry(KS.AppStrings.oCQ(806) + base.Id + KS.AppStrings.oCQ(822), KS.AppStrings.oCQ(2966), "", false, KS.AppStrings.oCQ(872));
				// The local list is changed only after the request returned without an exception,
				// so a failed delete leaves the folder contents unchanged.
				if (_Parent != null && _Parent.Files != null)
					_Parent.Files.Remove(this);
                ((CloudClientGoogleDrive.CloudProviderGoogleDrive)base.CloudProvider).ResetRecycleBinContent();
                return (CloudResult)true;
            }
            catch
            {
                return (CloudResult)false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CloudResult Move(ICloudFolder f)
        {
			if (_Parent == null)
				return (CloudResult)false;
			// Compares references, so a different object for the same folder is not caught here
			// and goes on to the request.
			if (f == Parent)
				return (CloudResult)false;
            try
            {
                // The body carries the target folder id and the current UpdatedTime, formatted
                // with the same format string as in Touch.
                string json = KS.AppStrings.oCQ(2982) + f.Id + KS.AppStrings.oCQ(3026) + base.UpdatedTime.ToString(KS.AppStrings.oCQ(2544)) + KS.AppStrings.oCQ(3074);
                string r = ((CloudClientGoogleDrive.CloudProviderGoogleDrive)base.CloudProvider).SendRequestWithRetry(KS.AppStrings.oCQ(806) +base.Id + KS.AppStrings.oCQ(3084), KS.AppStrings.oCQ(2494), json, false, KS.AppStrings.oCQ(872));
                JavaScriptSerializer jSS = new JavaScriptSerializer();
                jSS.MaxJsonLength=Int32.MaxValue;
                Dictionary<string, object> res = jSS.Deserialize<Dictionary<string, object>>(r);
                // Order matters: the fields are reloaded from the reply first, and then the file
                // is taken out of the old parent's list, re-pointed and added to the target's
                // list. The lists are left untouched if the request throws.
                _LoadFromDictionary(res);
                if (_Parent != null && _Parent.Files != null)
                    _Parent.Files.Remove(this);
                _Parent = f;
                if (f.Files != null) f.Files.Add(this);
                return (CloudResult)true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CloudResult Copy(ICloudFolder f)
        {
			if (_Parent == null)
				return (CloudResult)false;
			if (f == Parent)
				return (CloudResult)false;
            try
            {
                string json = KS.AppStrings.oCQ(2982) + f.Id + KS.AppStrings.oCQ(3026) + base.UpdatedTime.ToString(KS.AppStrings.oCQ(2544)) + KS.AppStrings.oCQ(3074);
                // Sends the same body as Move to a different URL suffix. The reply describes the
                // new copy, which becomes a separate GoogleDriveFile owned by f, while this
                // instance stays unchanged.
                string r = ((CloudClientGoogleDrive.CloudProviderGoogleDrive)base.CloudProvider).SendRequestWithRetry(KS.AppStrings.oCQ(806) +base.Id + KS.AppStrings.oCQ(3176), KS.AppStrings.oCQ(2954), json, false, KS.AppStrings.oCQ(872));
                JavaScriptSerializer jSS = new JavaScriptSerializer();
                jSS.MaxJsonLength=Int32.MaxValue;
                Dictionary<string, object> res = jSS.Deserialize<Dictionary<string, object>>(r);
                GoogleDriveFile o=new GoogleDriveFile(res,f);
                if (f.Files != null)
					f.Files.Add(o);
                return (CloudResult)true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IDownloader CreateDownloader(ref String p)
        {
			// p is passed by reference, so the caller's path gains the extension. For example,
			// "report" with extension ".x" comes back as "report.x". An empty extension leaves it
			// unchanged.
			if (fileExtension != null && fileExtension.Length > 0) 
				p = p + fileExtension;

            return new Downloads.HttpFileDownloader(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override byte[] GetThumbnail()
        {
            // Once a download succeeds, the bytes are returned from memory. A failed download is
            // not cached, so the next call tries again.
            if (thumbnailBytes != null)
                return thumbnailBytes;
            if (!string.IsNullOrEmpty(thumbnail))
            {
                try
                {
                    string uri = thumbnail;
                    using (WebClient c = new WebClient())
                    {
                        thumbnailBytes = c.DownloadData(uri);
                        return thumbnailBytes;
                    }
                }
                catch { }
            }
            return null;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OpenInWebBrowser()
        {
            // Process.Start opens the link with the system's default handler. Failures are
            // ignored, so a missing or unusable link does nothing.
            if (string.IsNullOrEmpty(webViewLink)) return;
            try
            {
                Process.Start(webViewLink);
            }
            catch { }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetDownloadUrl()
        {
            // Fetches the access token on every call and adds it to the stored base URL. A null
            // downloadUrl still yields a string made only of the suffix and token.
            return downloadUrl+KS.AppStrings.oCQ(3236)+((CloudClientGoogleDrive.CloudProviderGoogleDrive)base.CloudProvider).GetAccessToken();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetShareLink()
        {
			try
			{
				// Lists the file's permissions first. If one already matches both expected values,
				// the stored shareLink is returned without making a change.
				string result = ((CloudClientGoogleDrive.CloudProviderGoogleDrive)CloudProvider).SendGet(KS.AppStrings.oCQ(806) + Id + KS.AppStrings.oCQ(3268), false, KS.AppStrings.oCQ(872));
				JavaScriptSerializer serializers = new JavaScriptSerializer();
				serializers.MaxJsonLength = Int32.MaxValue;
				Dictionary<string, object> resultJson = serializers.Deserialize<Dictionary<string, object>>(result);
				var permissions = CloudClientGoogleDrive.CloudProviderGoogleDrive.ToArrayList(resultJson[KS.AppStrings.oCQ(3342)]);
				foreach (Dictionary<string, object> permission in permissions)
				{
					if (permission.ContainsKey(KS.AppStrings.oCQ(3356)) && (string)permission[KS.AppStrings.oCQ(3356)] == KS.AppStrings.oCQ(3368) && permission.ContainsKey(KS.AppStrings.oCQ(3384)) && (string)permission[KS.AppStrings.oCQ(3384)] == KS.AppStrings.oCQ(3396))
						return shareLink;
				}

				// Otherwise posts a fixed body to create the permission and checks the reply for
				// the same two values. Even on success, the link returned is the one stored at the
				// last load, not one taken from the reply.
				string body = KS.AppStrings.oCQ(3412);
				result = ((CloudClientGoogleDrive.CloudProviderGoogleDrive)CloudProvider).SendRequestWithRetry(KS.AppStrings.oCQ(806) + Id + KS.AppStrings.oCQ(3268), KS.AppStrings.oCQ(2954), body, false, KS.AppStrings.oCQ(872));
				var s = serializers.Deserialize<Dictionary<String, object>>(result);
				if (s.ContainsKey(KS.AppStrings.oCQ(3356)) && (string)s[KS.AppStrings.oCQ(3356)] == KS.AppStrings.oCQ(3368) && s.ContainsKey(KS.AppStrings.oCQ(3384)) && (string)s[KS.AppStrings.oCQ(3384)] == KS.AppStrings.oCQ(3396))
					return shareLink;
			
			}
			catch { return ""; }
			return "";
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Hash GetHash(HashEnum h)
        {
            // Only MD5 is available, and only when the metadata carried a checksum. Every other
            // hash kind returns null.
            if (h == HashEnum.MD5 && !string.IsNullOrEmpty(md5Checksum))
            { 
                return new Hash(HashEnum.MD5, md5Checksum); 
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CloudResult GetVersions()
        {
            List<FileVersion> files = new List<FileVersion>();
            try
            {
                string json1 = ((CloudClientGoogleDrive.CloudProviderGoogleDrive)base.CloudProvider).SendGet(KS.AppStrings.oCQ(806) +base.Id + KS.AppStrings.oCQ(3526), false, KS.AppStrings.oCQ(872));
                JavaScriptSerializer jSS = new JavaScriptSerializer();
                jSS.MaxJsonLength = Int32.MaxValue;
                Dictionary<string, object> jSResult = jSS.Deserialize<Dictionary<string, object>>(json1);
                if (jSResult.ContainsKey(KS.AppStrings.oCQ(3342)))
                {
                    // Each entry is parsed on its own, so a malformed version is skipped while the
                    // rest are still returned. A response without the list gives an Ok result with
                    // an empty list.
                    foreach (Dictionary<string, object> jj in CloudClientGoogleDrive.CloudProviderGoogleDrive.ToArrayList(jSResult[KS.AppStrings.oCQ(3342)]))
                    {
                        try
                        {
                            FileVersions.FileVersionWithUrl f = new FileVersions.FileVersionWithUrl(jj,this);
                            files.Add(f);
                        }
                        catch { }
                    }
                }

                return new CloudResultOk() { ResultObject = files };
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IDownloader GetVersionDownloader(FileVersion v)
        {
            // Returns a downloader for a chosen version, unlike CreateDownloader, which builds an
            // HttpFileDownloader for the current content.
            return new Downloads.FileDownloader(this, v);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<PropertiesPage> GetPropertiesPages()
        {
            List<PropertiesPage> pp = new List<PropertiesPage>();
            // Offers one page, the versions page, titled with a localized string. The false
            // argument is passed through to VersionsPropertiesPage.
            VersionsPropertiesPage g = new VersionsPropertiesPage(Utils.GetGlobalizationString(KS.AppStrings.oCQ(3582)), this, false);
            pp.Add(g);
            return pp;
        }
    }
}
