/*
 * Wraps one Google Drive file as an ICloudFile. It is built from a dictionary of Drive v2 file
 * metadata, usually deserialized from JSON. Init copies the name, id, download URL, export
 * extension, parent id, timestamps and size out of that dictionary, and keeps the dictionary for
 * later lookups of the thumbnail, browser and share links. Rename, Touch, Delete, Move and Copy
 * each send one request to the Drive v2 files endpoint with the provider's access token in the
 * query string. They return false when no parent folder is set or when any exception occurs, and
 * the editing calls re-run Init on the server's reply. FullPath resolves and caches the parent
 * folder lazily, which can also give a file created without a folder the parent those calls need.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using CloudClient.Model;
using System.Net;
using System.Web.Script.Serialization;
using CloudClient.GoogleDrive;
namespace CloudClient.GoogleDrive
{
    class GoogleDriveCloudFile : CloudClient.Model.ICloudFile
    {
        /// <summary>
        /// Content URL, taken from downloadUrl or from an export link; it stays null when the
        /// metadata has neither.
        /// </summary>
        string _DownloadUrl;
        /// <summary>
        /// Extension that CreateDownloader appends to the local path for exported documents; Init
        /// resets it to empty each time.
        /// </summary>
        string _CloudUrl;
        /// <summary>
        /// Metadata dictionary from the most recent Init, read later for thumbnailLink,
        /// alternateLink and webContentLink.
        /// </summary>
        Dictionary<string, object> _CloudData;
        /// <summary>
        /// Thumbnail cache; a failed download leaves it null, so the next call tries again.
        /// </summary>
        byte[] _Thumbnail;
        /// <summary>
        /// string _DownloadUrl getter
        /// </summary>
        internal string DownloadUrl
        {
            get
            {
                return _DownloadUrl;
            }
        }


        /// <summary>
        /// The parent is stored before Init, so the network operations can use it at once; the
        /// provider comes from the folder.
        /// </summary>
        public GoogleDriveCloudFile(Dictionary<string, object> properties, ICloudFolder d)
        {
            _Parent = d;
            base.CloudProvider = d.CloudProvider;
            Init(properties);
        }


        /// <summary>
        /// With no parent the editing operations return false until FullPath builds a parent from
        /// Parent_Id.
        /// </summary>
        public GoogleDriveCloudFile(Dictionary<string, object> properties, CloudProviderGoogleDrive d)
        {
            _Parent = null;
            base.CloudProvider = d;
            Init(properties);
        }

        /// <summary>
        /// Segments are joined with ':'. If a parent folder is found, the path is that folder's
        /// FullPath plus the name, so resolution recurses up the folder chain; for example, parent
        /// path "root:docs" and name "a.txt" give "root:docs:a.txt". Without a parent id the
        /// provider is asked for the parent, and that result contributes only its Name. Otherwise
        /// the path is just Name.
        /// </summary>
        public override string FullPath
        {
            get
            {
                if (_Parent == null && Parent_Id != null)
                {
                    // Builds the folder from its id alone and caches it, so the next call skips
                    // this step.
                    _Parent = new GoogleDriveCloudFolder(Parent_Id, (CloudProviderGoogleDrive)CloudProvider);
                }
                if (_Parent != null)
                {
                    return _Parent.FullPath + ":" + Name;
                }
                if (Parent_Id == null || Parent_Id.Length == 0)
                {
                    // Requires the provider to be a CloudProviderGoogleDrive; the found parent and
                    // its id are cached on success.
                    ICloudFolder p = ((CloudProviderGoogleDrive)CloudProvider).GetParentFromDrive(Id);
                    if (p != null)
                    {
                        Parent_Id = p.Id;
                        _Parent = p;
                        return p.Name + ":" + Name;
                    }
                }
                return Name;
            }
        }

        /// <summary>
        /// title, id, createdDate and modifiedDate must be present, or the dictionary indexer
        /// throws; downloadUrl, export, parents and fileSize are optional. _DownloadUrl is not
        /// cleared first, so a reply without any link keeps the earlier URL.
        /// </summary>
        private void Init(Dictionary<string, object> d)
        {
            _CloudData = d;
            _CloudUrl = "";
            this.Name = (string)d["title"];
            this.Id = (string)d["id"];
            // A direct downloadUrl takes precedence, and no extension is added for it.
            if (d.ContainsKey("downloadUrl"))
            {
                _DownloadUrl = (string)d["downloadUrl"];
            }
            else if (d.ContainsKey("export"))
            {
                // Export keys are checked in this fixed order, and the first match sets both the
                // URL and the local extension.
                Dictionary<string, object> e = (Dictionary<string, object>)d["export"];
                if (e.ContainsKey("downloadUrl"))
                {
                    _DownloadUrl = (string)e["downloadUrl"];
                    _CloudUrl = ".gdoc";
                }
                else if (e.ContainsKey("gdoc"))
                {
                    _DownloadUrl = (string)e["gdoc"];
                    _CloudUrl = ".gdoc";
                }
                else if (e.ContainsKey("gsheet"))
                {
                    _DownloadUrl = (string)e["gsheet"];
                    _CloudUrl = ".gsheet";
                }
                else if (e.ContainsKey("gslides"))
                {
                    _DownloadUrl = (string)e["gslides"];
                    _CloudUrl = ".gslides";
                }
                else if (e.ContainsKey("gmaps"))
                {
                    _DownloadUrl = (string)e["gmaps"];
                    _CloudUrl = ".gslides";
                }
                else if (e.ContainsKey("gtable"))
                {
                    _DownloadUrl = (string)e["gtable"];
                    _CloudUrl = ".gtable";
                }
                else if (e.ContainsKey("gsites"))
                {
                    _DownloadUrl = (string)e["gsites"];
                    _CloudUrl = ".gsites";
                }
                else if (e.ContainsKey("gdraw"))
                {
                    _DownloadUrl = (string)e["gdraw"];
                    _CloudUrl = ".gdraw";
                }
                // If no named key produced a URL, the first entry of the export map is used in
                // enumeration order.
                if (_DownloadUrl == null || _DownloadUrl.Length == 0)
                {
                    foreach (KeyValuePair<string, object> kvp in e)
                    {
                        _DownloadUrl = (string)kvp.Value;
                        break;
                    }
                }
            }
            {
                {
                    ArrayList parents;

                    Dictionary<string, object> parent;
                    // Only the first parent is used; Parent_Id is left unchanged when the list is
                    // missing or empty.
                    if (d.ContainsKey("parents"))
                    {
                        parents = (ArrayList)d["parents"];
                        if (parents.Count > 0)
                        {
                            parent = (Dictionary<string, object>)parents[0];
                            this.Parent_Id = (string)parent["id"];
                        }
                    }
                    DateTime dt;
                    // The TryParse result is ignored, so an unparsable date becomes
                    // DateTime.MinValue. RoundtripKind keeps the UTC kind of a timestamp ending in
                    // 'Z'.
                    DateTime.TryParse((string)d["createdDate"], null, System.Globalization.DateTimeStyles.RoundtripKind, out dt);
                    base.CreatedTime = dt;
                    DateTime.TryParse((string)d["modifiedDate"], null, System.Globalization.DateTimeStyles.RoundtripKind, out dt);
                    base.UpdatedTime = dt;

                    if (d.ContainsKey("fileSize"))
                    {
                        // Parsing via ToString accepts a size delivered as either a string or a
                        // number; without the key Size keeps its previous value.
                        this.Size = Int64.Parse(d["fileSize"].ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Sends a PUT whose body holds only the title; JavaScriptSerializer quotes and escapes the
        /// new name. The returned metadata is passed to Init, so Name and the other fields reflect
        /// the server's result.
        /// </summary>
        public override bool Rename(string t)
        {
            if ((_Parent == null))
            {
                return false;
            }
            WebClient wc = new WebClient();
            try
            {
                string request_body = "{'title': " + new JavaScriptSerializer().Serialize(t) + "}";
                wc.Encoding = System.Text.Encoding.UTF8;
                wc.Headers.Add(HttpRequestHeader.ContentType, "application/json; charset=UTF-8");
                // The token is reached through the parent cast to GoogleDriveCloudFolder; any
                // other parent type throws InvalidCastException, which the catch turns into false.
                string s = wc.UploadString("https://www.googleapis.com/drive/v2/files/" + this.Id + "?access_token=" + (((GoogleDriveCloudFolder)_Parent).CloudProvider as CloudProviderGoogleDrive).GetAccessToken(), "PUT", request_body);

                JavaScriptSerializer jsj = new JavaScriptSerializer();
                Dictionary<string, object> d = jsj.Deserialize<Dictionary<string, object>>(s);
                Init(d);
                return true;

            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Both dates are written with a literal 00:00:00 time, so only the calendar day is sent.
        /// setModifiedDate=true makes the modifiedDate in the body apply, and the reply is passed
        /// to Init.
        /// </summary>
        public override bool Touch(DateTime createTime, DateTime modifyTime)
        {
            if ((_Parent == null))
            {
                return false;
            }
            WebClient wc = new WebClient();
            try
            {
                string request_body = "{ modifiedDate:'" + modifyTime.ToString("yyyy-MM-ddT00:00:00.Z") + "', createdDate: '" + createTime.ToString("yyyy-MM-ddT00:00:00.Z") + "'}";
                wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                string s = wc.UploadString("https://www.googleapis.com/drive/v2/files/" + this.Id + "?setModifiedDate=true&updateViewedDate=false&access_token=" + (((GoogleDriveCloudFolder)_Parent).CloudProvider as CloudProviderGoogleDrive).GetAccessToken(), "PUT", request_body);
                JavaScriptSerializer js = new JavaScriptSerializer();
                Dictionary<string, object> d = js.Deserialize<Dictionary<string, object>>(s);
                Init(d);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// The file is removed from the parent's cached Files list only after the DELETE succeeds,
        /// keeping listings in step with the server.
        /// </summary>
        public override bool Delete()
        {
            if ((_Parent == null)){
                return false;
            }
            WebClient wc = new WebClient();

            try
            {
                string s = wc.UploadString("https://www.googleapis.com/drive/v2/files/" + this.Id + "?access_token=" + (((GoogleDriveCloudFolder)_Parent).CloudProvider as CloudProviderGoogleDrive).GetAccessToken(), "DELETE", "");
                if ((_Parent != null) && _Parent.Files != null)
                {
                    _Parent.Files.Remove(this);
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// A PUT replaces the parents list with the single target folder. Init then refreshes
        /// Parent_Id from the reply, and the object moves from the old folder's cached Files list
        /// to the new one.
        /// </summary>
        public override bool Move(ICloudFolder f)
        {
            if ((_Parent == null))
            {
                return false;
            }
            // This is a reference comparison, so a different folder object with the same id is not
            // rejected.
            if (f == Parent)
            {
                return false;
            }

            WebClient wc = new WebClient();
            try
            {
                string request_body = "{'parents': [{'id': '" + f.Id + "'}]}";
                wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                string s = wc.UploadString("https://www.googleapis.com/drive/v2/files/" + this.Id + "?access_token=" + (((GoogleDriveCloudFolder)_Parent).CloudProvider as CloudProviderGoogleDrive).GetAccessToken(), "PUT", request_body);

                JavaScriptSerializer js = new JavaScriptSerializer();
                Dictionary<string, object> d = js.Deserialize<Dictionary<string, object>>(s);
                Init(d);

                if ((_Parent != null) && _Parent.Files != null)
                {
                    _Parent.Files.Remove(this);
                }

                _Parent = f;

                if (f.Files != null)
                {
                    f.Files.Add(this);
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// POSTs to the copy endpoint with the target as parent. The reply becomes a new file
        /// object attached to f, and this object is left unchanged.
        /// </summary>
        public override bool Copy(ICloudFolder f)
        {
            if ((_Parent == null))
            {
                return false;
            }
            if (f == Parent)
            {
                return false;
            }

            WebClient wc = new WebClient();
            try
            {
                string request_body = "{'parents': [{'id': '" + f.Id + "'}]}";
                wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                string s = wc.UploadString("https://www.googleapis.com/drive/v2/files/" + this.Id + "/copy?access_token=" + (((GoogleDriveCloudFolder)_Parent).CloudProvider as CloudProviderGoogleDrive).GetAccessToken(), "POST", request_body);

                JavaScriptSerializer js = new JavaScriptSerializer();
                Dictionary<string, object> d = js.Deserialize<Dictionary<string, object>>(s);
                GoogleDriveCloudFile newItem = new GoogleDriveCloudFile(d, f);
                if (f.Files != null)
                {
                    f.Files.Add(newItem);
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }


        /// <summary>
        /// Extends the caller's path through ref; for example, "Budget" with extension ".gsheet"
        /// becomes "Budget.gsheet". The downloader is given this object.
        /// </summary>
        public override IDownloader CreateDownloader(ref string newpath)
        {
            if (_CloudUrl != null && _CloudUrl.Length > 0)
            {
                newpath = newpath + _CloudUrl;
            }
            IDownloader downloader = new BackgroundFileDownloder(this);
            return downloader;
        }

        /// <summary>
        /// Fetches thumbnailLink without adding a token. Download errors are swallowed and give
        /// null.
        /// </summary>
        public override byte[] GetThumbnail()
        {
            if (_Thumbnail != null)
            {
                return _Thumbnail;
            }
            if (_CloudData.ContainsKey("thumbnailLink"))
            {
                try
                {
                    string s = _CloudData["thumbnailLink"] as string;
                    WebClient wc = new WebClient();
                    _Thumbnail = wc.DownloadData(s);
                    return _Thumbnail;
                }
                catch (Exception ex)
                {
                }
            }
            return null;

        }

        /// <summary>
        /// The alternateLink lookup happens before the try, so the key must exist. Only absolute
        /// http or https links are opened with the default handler.
        /// </summary>
        public override void OpenInWebBrowser()
        {
            string webContentLink = _CloudData["alternateLink"] as string;
            try
            {
                Uri link;
                if (Uri.TryCreate(webContentLink, UriKind.Absolute, out link)
                    && (link.Scheme == Uri.UriSchemeHttps || link.Scheme == Uri.UriSchemeHttp))
                {
                    System.Diagnostics.Process.Start(link.AbsoluteUri);
                }
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// The token is appended with '&amp;', which assumes DownloadUrl already has a query
        /// string. It uses CloudProvider directly, so no parent is needed.
        /// </summary>
        public override string GetDownloadUrl()
        {
            return DownloadUrl + "&access_token=" + (CloudProvider as CloudProviderGoogleDrive).GetAccessToken();
        }

        /// <summary>
        /// Lists the file's permissions and returns webContentLink if an anyone/reader grant
        /// exists. Otherwise it POSTs that grant and returns the link only if the reply confirms
        /// the same role and type. Any failure, including a null parent or a missing
        /// webContentLink, gives an empty string.
        /// </summary>
        public override string GetShareLink()
        {
            WebClient wc = new WebClient();
            try
            {
                wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                string r = wc.DownloadString("https://www.googleapis.com/drive/v2/files/" + this.Id + "/permissions?access_token=" + (((GoogleDriveCloudFolder)_Parent).CloudProvider as CloudProviderGoogleDrive).GetAccessToken());
                JavaScriptSerializer js = new JavaScriptSerializer();
                Dictionary<string, object> d = js.Deserialize<Dictionary<string, object>>(r);
                ArrayList al = (ArrayList)d["items"];
                foreach (Dictionary<string, object> it in al)
                {
                    if (it.ContainsKey("role") && (string)it["role"] == "reader" && it.ContainsKey("type") && (string)it["type"] == "anyone")
                    {
                        string t = (string)_CloudData["webContentLink"];
                        return t;
                    }
                }


                string request_body = "{'role':'reader','type':'anyone'}";
                wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                r = wc.UploadString("https://www.googleapis.com/drive/v2/files/" + this.Id + "/permissions?access_token=" + (((GoogleDriveCloudFolder)_Parent).CloudProvider as CloudProviderGoogleDrive).GetAccessToken(), "POST", request_body);
                d = js.Deserialize<Dictionary<string, object>>(r);
                if (d.ContainsKey("role") && (string)d["role"] == "reader" && d.ContainsKey("type") && (string)d["type"] == "anyone")
                {
                    string t = (string)_CloudData["webContentLink"];
                    return t;
                }
            }
            catch (Exception ex)
            {
                return "";
            }
            return "";
        }



    }
}
