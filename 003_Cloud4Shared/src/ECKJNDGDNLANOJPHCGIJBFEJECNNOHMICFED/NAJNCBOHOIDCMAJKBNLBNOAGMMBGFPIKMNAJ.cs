/*
 * Represents one remote folder of a CloudProvider4Shared account and keeps its id, name, parent
 * id, times and size, all read from a JSON property dictionary. A folder can be built from an id,
 * which downloads its metadata through LoadInfo, or from a dictionary that a listing or the caller
 * supplies; every path that reads properties ends in ParseProperties. Refresh reloads the
 * metadata, downloads two listings and passes them to ParseListing, which builds child folders and
 * files whose parent is this instance. Each request uses a URL made from Texts pieces and the
 * provider's static value, plus a header that JKJFNCOCCNCFIKLOKCAKHGGMPOIDFLNBEAOD computes from
 * that URL.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using CloudClient.Model;
using CloudClientCloud4Shared;
using CloudClient.Export;
using CloudClient;
using Texts = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC;

namespace ECKJNDGDNLANOJPHCGIJBFEJECNNOHMICFED
{
    class NAJNCBOHOIDCMAJKBNLBNOAGMMBGFPIKMNAJ : ICloudFolder
    {
        /// <summary>
        /// Set only by the two-string constructor.
        /// </summary>
        private string _extraInfo;
        /// <summary>
        /// Raw dictionary last accepted by ParseProperties, kept only when the Texts check at its
        /// start passes.
        /// </summary>
        private Dictionary<string, object> _properties;

        /// <summary>
        /// Makes no network call, so Name, Parent_Id and the other properties stay unset until
        /// LoadInfo or Refresh runs.
        /// </summary>
        public NAJNCBOHOIDCMAJKBNLBNOAGMMBGFPIKMNAJ(string d, string o, CloudProvider4Shared x)
        {
            _Parent = null;
            CloudProvider = x;
            Id = d;
            _extraInfo = o;
        }

        /// <summary>
        /// Downloads the metadata at once through LoadInfo, so this constructor blocks on the
        /// network and lets any exception reach the caller. FullPath uses it to create a parent
        /// that is not cached yet.
        /// </summary>
        public NAJNCBOHOIDCMAJKBNLBNOAGMMBGFPIKMNAJ(string d,CloudProvider4Shared o)
        {
            _Parent = null;
            CloudProvider = o;
            Id = d;
            LoadInfo();
        }

        /// <summary>
        /// Used by AddFolder for listing entries. The parent must be this same class, because the
        /// cast takes its CloudProvider. _Parent is set before ParseProperties runs, since
        /// ParseProperties reads it to fill Parent_Id.
        /// </summary>
        public NAJNCBOHOIDCMAJKBNLBNOAGMMBGFPIKMNAJ(Dictionary<string, object> properties,ICloudFolder d)
        {
            _Parent = d;
            Parent_Id = d.Id;
            CloudProvider = ((NAJNCBOHOIDCMAJKBNLBNOAGMMBGFPIKMNAJ)d).CloudProvider;
            ParseProperties(properties);
        }

        /// <summary>
        /// With no parent object, ParseProperties only assigns Parent_Id when the marker matches.
        /// In every other case Parent_Id keeps its default.
        /// </summary>
        public NAJNCBOHOIDCMAJKBNLBNOAGMMBGFPIKMNAJ(Dictionary<string, object> properties, CloudProvider4Shared d)
        {
            _Parent = null;
            CloudProvider = d;
            ParseProperties(properties);
        }

        /// <summary>
        /// Recursive. Each ancestor that is not cached costs one download through the id
        /// constructor, and the result is then kept in _Parent. A folder with no parent id returns
        /// "", which ends the chain. Example: the root gives "", a child "A" gives "" + sep + "A",
        /// and its child "B" gives "" + sep + "A" + sep + "B", where sep is the Texts value with
        /// argument 76.
        /// </summary>
        public override string FullPath
        {
            get
            {
                if (_Parent == null && Parent_Id != null)
                {
                    _Parent = new NAJNCBOHOIDCMAJKBNLBNOAGMMBGFPIKMNAJ(Parent_Id, (CloudProvider4Shared)CloudProvider);
                }
                if(_Parent != null)
                {
                    return _Parent.FullPath + Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(76) + Name;
                }
                return "";
            }
        }

        private void ParseProperties(Dictionary<string, object> d)
        {
            // All parsing depends on this Texts check. When it returns false, no property changes.
            if (Texts.GNLKGAFNEGNEKMEOPNEFCFOIJPOIKNDDEBOC(8))
            {
                _properties = d;
                // Name, Id and the parent marker are required keys: if one is missing, indexing
                // throws KeyNotFoundException and the exception leaves ParseProperties.
                Name =(string) d[Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(82)];
                Id = (string)d[Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(94)];
                string x = (string)d[Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(102)];
                // The marker is compared with the same Texts value that FullPath uses as a joiner.
                // A match marks a top-level folder.
                if (x == Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(76))
                {
                    Parent_Id = null;
                }
                else if (_Parent != null)
                {
                    // Any other value takes the id from _Parent when it is set. Without a parent,
                    // Parent_Id is left as it is: the value read is no folder id.
                    Parent_Id = _Parent.Id;
                }
                if (d.ContainsKey(Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(114)) && d[Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(114)] != null)
                {
                    DateTime t=new DateTime();
                    // The return value is ignored. When parsing fails, t is DateTime.MinValue, and
                    // both the created and updated times get that same value.
                    DateTime.TryParseExact((string)d[Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(114)], Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(134), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out t);
                    CreatedTime = t;
                    UpdatedTime = t;
                }
                if (d.ContainsKey(Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(194)) && d[Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(194)] != null)
                {
                    // The value is parsed from its ToString text, so a non-integer value throws
                    // FormatException.
                    Size = Int64.Parse(d[Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(194)].ToString());
                }
                // A folder without a parent id gets an empty Name, so no name appears at the start
                // of any descendant's FullPath.
                if (Parent_Id == null || Parent_Id.Length == 0)
                {
                    Name = "";
                }
            }
        }

        /// <summary>
        /// With no list passed, the child goes into SubDirectories, which must not be null at that
        /// point. CreateSubfolder takes this route.
        /// </summary>
        private void AddFolder(Dictionary<string, object> folderOrFile, List<ICloudFolder> folders = null)
        {
            if (folders == null)
            {
                folders = SubDirectories;
            }
            NAJNCBOHOIDCMAJKBNLBNOAGMMBGFPIKMNAJ t = new NAJNCBOHOIDCMAJKBNLBNOAGMMBGFPIKMNAJ(folderOrFile, this);
            folders.Add(t);
        }

        /// <summary>
        /// Works like AddFolder, but for files: the entry becomes a
        /// KICEDKKNOCNKIGLHNIMPJCFDBJIHMDIKBJDB owned by this folder.
        /// </summary>
        private void AddFile(Dictionary<string, object> folderOrFile, List<ICloudFile> files = null)
        {
            if (files == null)
            {
                files = Files;
            }
            KICEDKKNOCNKIGLHNIMPJCFDBJIHMDIKBJDB t = new KICEDKKNOCNKIGLHNIMPJCFDBJIHMDIKBJDB(folderOrFile, this);
            files.Add(t);
        }

        /// <summary>
        /// d supplies the file entries and o the folder entries; Refresh passes its second download
        /// first. Both lists are built in locals and published together at the end. If the folder
        /// key is missing, only Files is replaced and SubDirectories keeps its old contents.
        /// </summary>
        private void ParseListing(string d, string o)
        {
            // Like ParseProperties, this method does nothing when this Texts check fails.
            if (Texts.GNLKGAFNEGNEKMEOPNEFCFOIJPOIKNDDEBOC(12))
            {
                List<ICloudFolder> t = new List<ICloudFolder>();
                List<ICloudFile> a = new List<ICloudFile>();
                JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                Dictionary<string, object> json = serializer.Deserialize<Dictionary<string, object>>(d);
                // When the file key is missing, Files becomes the still-empty list, and parsing
                // continues with the folder JSON.
                if (!json.ContainsKey(Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(576)))
                {
                    Files = a;
                }
                else
                {
                    // JavaScriptSerializer returns JSON arrays as ArrayList and objects as
                    // Dictionary<string, object>. Any other shape throws InvalidCastException,
                    // which Refresh catches.
                    var myArryList = (ArrayList)json[Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(576)];

                    foreach (var n in myArryList)
                    {
                        var bla = (Dictionary<string, object>)n;
                        AddFile(bla, a);
                    }
                }
                json = serializer.Deserialize<Dictionary<string, object>>(o);
                if (!json.ContainsKey(Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(590)))
                {
                    Files = a;
                    return;
                }
                var myArryListFolder = (ArrayList)json[Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(590)];
                foreach (var n in myArryListFolder)
                {
                    var bla = (Dictionary<string, object>)n;
                    AddFolder(bla, t);
                }
                SetSubDirectories(t);
                SetFiles(a);
            }
        }

        /// <summary>
        /// Sends a GET to the metadata URL, feeds the JSON to ParseProperties and returns the raw
        /// text. Failures are rethrown, so the id constructor passes them to its caller, while
        /// Refresh turns them into false. Rename and Delete use the same URL form.
        /// </summary>
        private string LoadInfo()
        {
            WebClient o = new WebClient();
            string x = "";
            try
            {
                var t = this.Id;
                string a = Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(608) + this.Id + Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(276) + CloudProvider4Shared.EKABJDONPPCJKECCMCMJCIIBJPENHDAPJHJO;
                // The header value is computed for this exact URL and method text, so every other
                // request recomputes it for its own URL.
                string mo = FFGJFPLIAGFFECLOEPAOPKILAHDELDNOGJCF.JKJFNCOCCNCFIKLOKCAKHGGMPOIDFLNBEAOD(((CloudProvider4Shared)this.CloudProvider).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL(), ((CloudProvider4Shared)this.CloudProvider).EMDAADNPMHPMHCJANPGGLEKDKEOAIAIGJBBD(), a, Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0));
                o.Encoding = Encoding.UTF8;
                o.Headers.Add(Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(330), Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(10));
                o.Headers.Add(Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(46), mo);
                x = o.DownloadString(a);
                JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                Dictionary<string, object> json = serializer.Deserialize<Dictionary<string, object>>(x);
                ParseProperties(json);
                return x;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// LoadInfo runs first so that Id and the other properties are fresh before the two listing
        /// URLs are built from Id. The two GETs share one WebClient.
        /// </summary>
        public override bool Refresh()
        {
            try
            {
                LoadInfo();
                WebClient o = new WebClient();
                string url = Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(608) + Id + Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(682) + CloudProvider4Shared.EKABJDONPPCJKECCMCMJCIIBJPENHDAPJHJO + Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(744);
                string mo = FFGJFPLIAGFFECLOEPAOPKILAHDELDNOGJCF.JKJFNCOCCNCFIKLOKCAKHGGMPOIDFLNBEAOD(((CloudProvider4Shared)this.CloudProvider).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL(), ((CloudProvider4Shared)this.CloudProvider).EMDAADNPMHPMHCJANPGGLEKDKEOAIAIGJBBD(), url, Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0));
                o.Encoding = Encoding.UTF8;
                o.Headers.Add(Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(330), Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(10));
                o.Headers.Add(Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(46), mo);
                var r = o.DownloadString(url);
                url = Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(608) + Id + Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(770) + CloudProvider4Shared.EKABJDONPPCJKECCMCMJCIIBJPENHDAPJHJO + Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(744);
                mo = FFGJFPLIAGFFECLOEPAOPKILAHDELDNOGJCF.JKJFNCOCCNCFIKLOKCAKHGGMPOIDFLNBEAOD(((CloudProvider4Shared)this.CloudProvider).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL(), ((CloudProvider4Shared)this.CloudProvider).EMDAADNPMHPMHCJANPGGLEKDKEOAIAIGJBBD(), url, Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0));
                o.Encoding = Encoding.UTF8;
                // These use Set because the headers are already on the reused client.
                // WebHeaderCollection.Add would join a second value onto the same header name.
                o.Headers.Set(Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(330), Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(10));
                o.Headers.Set(Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(46), mo);
                var sfolderlist = o.DownloadString(url);
                ParseListing(sfolderlist, r);
            }
            catch
            {
                // Any failure in the network, JSON or casts is logged with Name and becomes false.
                // The cached lists stay as they were, unless ParseListing had already replaced
                // Files.
                Log.Instance.DoLog(Log.LogImportance.High, Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(826) + Name);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds Ids in path form from the Parent property and applies this to every cached
        /// child in turn. Example: parent Id "P" and Name "X" give Id "P" + sep + "X", and that Id
        /// becomes the prefix for the children. Each child must be of this class because of the
        /// cast in the loop.
        /// </summary>
        internal void UpdateIdsFromParent()
        {
            Parent_Id = Parent.Id;
            Id = Parent.Id + Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(76) + Name;
            if (SubDirectories != null)
            {
                foreach (NAJNCBOHOIDCMAJKBNLBNOAGMMBGFPIKMNAJ d in SubDirectories)
                {
                    d.UpdateIdsFromParent();
                }
            }
        }

        /// <summary>
        /// A folder with no parent object is refused without sending a request. The reply is parsed
        /// back into the properties, so Name comes from the server reply, not straight from t.
        /// </summary>
        public override bool Rename(string t)
        {
            if (_Parent == null)
            {
                return false;
            }
            WebClient o = new WebClient();
            try
            {
                string url = Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(608) + Id + Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(276) + CloudProvider4Shared.EKABJDONPPCJKECCMCMJCIIBJPENHDAPJHJO;
                string mo = FFGJFPLIAGFFECLOEPAOPKILAHDELDNOGJCF.JKJFNCOCCNCFIKLOKCAKHGGMPOIDFLNBEAOD(((CloudProvider4Shared)this.CloudProvider).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL(), ((CloudProvider4Shared)this.CloudProvider).EMDAADNPMHPMHCJANPGGLEKDKEOAIAIGJBBD(), url, Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0));
                o.Encoding = Encoding.UTF8;
                o.Headers.Add(Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(330), Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(10));
                o.Headers.Add(Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(46), mo);
                try
                {
                    var result = o.UploadString(url, Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(320), Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(416) + HttpUtility.UrlEncode(t));
                    JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                    Dictionary<string, object> json = serializer.Deserialize<Dictionary<string, object>>(result);
                    ParseProperties(json);
                }
                catch (WebException ex)
                {
                    // If a WebException carries no Response, this line throws, and the outer catch
                    // returns false.
                    var b = new System.IO.StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                    Console.WriteLine(b);
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Not supported here: always returns false.
        /// </summary>
        public override bool Move(ICloudFolder t)
        {
            return false;
        }

        /// <summary>
        /// A name that already exists counts as success and sends no request. Otherwise the body
        /// carries this folder's Id and the encoded name, and the reply becomes a new entry in
        /// SubDirectories. The URL and header are built outside the try, so an exception there
        /// reaches the caller.
        /// </summary>
        public override bool CreateSubfolder(string d)
        {
            if (GetSubfolderByName(d) != null)
            {
                return true;
            }
            WebClient o = new WebClient();
            string url = Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(894) + CloudProvider4Shared.EKABJDONPPCJKECCMCMJCIIBJPENHDAPJHJO;
            string mo = FFGJFPLIAGFFECLOEPAOPKILAHDELDNOGJCF.JKJFNCOCCNCFIKLOKCAKHGGMPOIDFLNBEAOD(((CloudProvider4Shared)this.CloudProvider).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL(), ((CloudProvider4Shared)this.CloudProvider).EMDAADNPMHPMHCJANPGGLEKDKEOAIAIGJBBD(), url, Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0));
            o.Encoding = Encoding.UTF8;
            o.Headers.Add(Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(330), Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(10));
            o.Headers.Add(Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(46), mo);
            try
            {
                var result = o.UploadString(url, Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1006), Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1018) + Id + Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1040) + HttpUtility.UrlEncode(d));
                JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                Dictionary<string, object> json = serializer.Deserialize<Dictionary<string, object>>(result);
                AddFolder(json, null);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Needs a parent object. The same Texts method value is used for the header computation
        /// and for the request.
        /// </summary>
        public override bool Delete()
        {
            if (_Parent == null)
            {
                return false;
            }
            WebClient o = new WebClient();
            try
            {
                string url = Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(608) + Id + Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(276) + CloudProvider4Shared.EKABJDONPPCJKECCMCMJCIIBJPENHDAPJHJO;
                string mo = FFGJFPLIAGFFECLOEPAOPKILAHDELDNOGJCF.JKJFNCOCCNCFIKLOKCAKHGGMPOIDFLNBEAOD(((CloudProvider4Shared)this.CloudProvider).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL(), ((CloudProvider4Shared)this.CloudProvider).EMDAADNPMHPMHCJANPGGLEKDKEOAIAIGJBBD(), url, Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(430));
                o.Encoding = Encoding.UTF8;
                o.Headers.Add(Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(446), Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(476));
                o.Headers.Add(Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(330), Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(10));
                o.Headers.Add(Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(46), mo);
                var result = o.UploadString(url, Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(430), "");
                // Success is judged only by whether the reply contains this substring. Any other
                // reply gives false and leaves the parent's cache unchanged.
                if (result.Contains(Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(482)))
                {
                    if (_Parent != null && _Parent.SubDirectories != null)
                    {
                        // Removing the folder from the parent's cached list keeps that list
                        // current without a Refresh.
                        _Parent.SubDirectories.Remove(this);
                    }
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks only the cached children and sends no request.
        /// </summary>
        internal bool HasSubfolder(string d)
        {
            ICloudFolder subdir = GetSubfolderByName(d);
            return subdir != null;
        }

        internal bool HasFile(string d)
        {
            ICloudFile file = GetFileByName(d);
            return file != null;
        }

        /// <summary>
        /// May load the listings when they are missing, but returns false in every case.
        /// </summary>
        public override bool Copy(ICloudFolder t)
        {
            try
            {
                if (Files == null || SubDirectories == null)
                {
                    Refresh();
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The listing is loaded when Files is null, and Refresh's result is ignored. The
        /// description argument is not passed to the uploader.
        /// </summary>
        public override IUploader CreateUploader(Stream s, string name, long size, DateTime createdTS, DateTime updatedTS, string description = "")
        {
            if (Files == null)
            {
                Refresh();
            }
            LPNADMFBFBHDOGMNMJFMPKDMNJENKGGMDADG Uploader = new LPNADMFBFBHDOGMNMJFMPKDMNJENKGGMDADG(this, s, name, size, createdTS, updatedTS);
            return Uploader;
        }

        public override void OpenInWebBrowser()
        {
        }

        /// <summary>
        /// The URL does not depend on this folder; Name and Id go in the body instead. UploadString
        /// without a method sends a POST.
        /// </summary>
        public override String GetShareLink()
        {
            try
            {
                WebClient o = new WebClient();
                string url2 = Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1056);
                string mo = FFGJFPLIAGFFECLOEPAOPKILAHDELDNOGJCF.JKJFNCOCCNCFIKLOKCAKHGGMPOIDFLNBEAOD(((CloudProvider4Shared)this.CloudProvider).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL(), ((CloudProvider4Shared)this.CloudProvider).EMDAADNPMHPMHCJANPGGLEKDKEOAIAIGJBBD(), url2, Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1006));
                o.Encoding = Encoding.UTF8;
                o.Headers.Add(Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(446), Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(476));
                o.Headers.Add(Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(330), Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(10));
                o.Headers.Add(Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(46), mo);
                var postdata = Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1122) + Name + Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1180) + this.Id + Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1214);
                var result = o.UploadString(url2, postdata);
                JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                Dictionary<string, object> json = serializer.Deserialize<Dictionary<string, object>>(result);
                // If the key is missing or the value is not a string, the exception is caught
                // below and the method returns "".
                var res=(string)json[Texts.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1228)];
                return res;
            }
            catch
            {

            }
            // The empty string is the only failure signal callers receive.
            return "";
        }
    }
}
