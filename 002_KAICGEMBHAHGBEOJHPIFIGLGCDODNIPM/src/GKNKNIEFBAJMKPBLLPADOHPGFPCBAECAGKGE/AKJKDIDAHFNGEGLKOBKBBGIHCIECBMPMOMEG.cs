/*
 * Represents one folder of a remote cloud store as a node in an ICloudFolder tree, with
 * CloudClient.CloudCopy.CloudProviderCopy supplying the values used to sign each web request. A
 * folder can be built from an id alone, from an id fetched at once through GetFolderInfo, or from
 * a deserialized property dictionary handed down by a parent's listing. Refresh downloads the
 * folder's JSON once, applies it to the folder itself through InitProperties, then rebuilds the
 * child folders and files from the same text through ParseDirectorytree and ParseProperties.
 * Rename, Move, CreateSubfolder, Delete and GetShareLink each send one signed request and report
 * failure as false or an empty string. Ids are slash-separated paths, and the parent id is cut
 * from that path.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.IO;
using CloudClient;
using System.Net;
using System.Text;
using CloudClient.Model;
using System.Runtime.CompilerServices;

namespace GKNKNIEFBAJMKPBLLPADOHPGFPCBAECAGKGE
{
    class AKJKDIDAHFNGEGLKOBKBBGIHCIECBMPMOMEG : ICloudFolder
    {
        /// <summary>
        /// Set only by the id-and-root-path constructor; InitProperties reads it to label a
        /// top-level folder.
        /// </summary>
        string rootPath;
        /// <summary>
        /// Holds the last dictionary accepted by InitProperties.
        /// </summary>
        Dictionary<string, object> folderProperties;
        /// <summary>
        /// Makes no network call, so Name, the times and Parent_Id stay unset until InitProperties
        /// runs, for example through Refresh; only then is rootPath appended to a top-level name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AKJKDIDAHFNGEGLKOBKBBGIHCIECBMPMOMEG(string id, string RootPath, CloudClient.CloudCopy.CloudProviderCopy cl)
        {
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.KLCFGEHMHHFMLHCDGLLEMGFIHJKFFGALDNMO();
            _Parent = null;
            CloudProvider = cl;
            Id = id;
            rootPath = RootPath;
        }
        /// <summary>
        /// Downloads and applies the folder's properties immediately, so a network or parse failure
        /// escapes from the constructor. FullPath uses this form to create a missing parent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AKJKDIDAHFNGEGLKOBKBBGIHCIECBMPMOMEG(string id, CloudClient.CloudCopy.CloudProviderCopy cl)
        {
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.KLCFGEHMHHFMLHCDGLLEMGFIHJKFFGALDNMO();
            _Parent = null;
            CloudProvider = cl;
            Id = id;

            GetFolderInfo();
        }
        /// <summary>
        /// Child form used by ParseProperties; d must be an instance of this class, because the
        /// cast that takes its CloudProvider throws InvalidCastException otherwise.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AKJKDIDAHFNGEGLKOBKBBGIHCIECBMPMOMEG(Dictionary<string, object> properties, ICloudFolder d)
        {
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.KLCFGEHMHHFMLHCDGLLEMGFIHJKFFGALDNMO();
            _Parent = d;
            CloudProvider = ((AKJKDIDAHFNGEGLKOBKBBGIHCIECBMPMOMEG)(d)).CloudProvider;
            InitProperties(properties);
        }
        /// <summary>
        /// Like the child form, but with the provider given directly and no cached parent; FullPath
        /// creates the parent from Parent_Id when first asked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AKJKDIDAHFNGEGLKOBKBBGIHCIECBMPMOMEG(Dictionary<string, object> properties, CloudClient.CloudCopy.CloudProviderCopy d)
        {
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.KLCFGEHMHHFMLHCDGLLEMGFIHJKFFGALDNMO();
            _Parent = null;
            CloudProvider = d;
            InitProperties(properties);
        }
        public override string FullPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Builds the parent chain lazily: each missing ancestor is downloaded with the id
                // constructor, so the first call on a deep folder can issue one request per
                // uncached ancestor. The chain ends where Parent_Id is null.
                if (_Parent == null && (Parent_Id) != null)
                {
                    _Parent = new AKJKDIDAHFNGEGLKOBKBBGIHCIECBMPMOMEG(Parent_Id, (CloudClient.CloudCopy.CloudProviderCopy)CloudProvider);
                }

                if (_Parent != null)
                {
                    // A root contributes only its Name, so a root named "Home" with a child "docs"
                    // gives "Home/docs".
                    return _Parent.FullPath + '/' + Name;
                }
                else
                {
                    return Name;
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void InitProperties(Dictionary<String, object> properties)
        {
            // The body runs only when this call with 4 returns false; otherwise the folder keeps
            // its current properties.
            if (!PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.GNLKGAFNEGNEKMEOPNEFCFOIJPOIKNDDEBOC(4))
            {
                folderProperties = properties;
                // The "name" and "path" keys are both required; a missing key throws
                // KeyNotFoundException and a value that is not a string throws
                // InvalidCastException.
                Name = (string)properties["name"];
                Id = (string)properties["path"];

                // The parent id is everything before the last slash: "/docs/reports" gives
                // "/docs", and "/docs" gives "", which becomes null to mark a top-level folder. A
                // path with no slash makes LastIndexOf return -1, and Substring then throws.
                Parent_Id = Id.Substring(0, Id.LastIndexOf('/'));
                if (Parent_Id.Length == 0)
                {
                    Parent_Id = null;
                }
                if (properties.ContainsKey("created") && properties["created"] != null)
                {
                    // The unboxing cast requires the deserialized value to be a boxed int. It is
                    // scaled by 1000, so 1500 becomes 1500000.
                    CreatedTime = CloudClient.CloudCopy.CloudProviderCopy.MBGNFADBODKNIOHGHOEJGDNODGNHFKLLCJGH((int)(properties["created"]) * 1000L);
                    // UpdatedTime is taken from the same "created" value with the same conversion.
                    UpdatedTime = CloudClient.CloudCopy.CloudProviderCopy.MBGNFADBODKNIOHGHOEJGDNODGNHFKLLCJGH((int)(properties["created"]) * 1000L);
                }
                if (properties.ContainsKey("size") && properties["size"] != null)
                {
                    // Parsing through ToString accepts whichever boxed integral type the
                    // serializer produced; a fractional or non-numeric value throws
                    // FormatException.
                    Size = long.Parse(properties["size"].ToString());
                }
                // Top-level naming: with rootPath set, "Files" and "/sync" give "Files [/sync]";
                // without it the name comes from the provider's lookup by Id, and a null lookup
                // leaves the server name.
                if (Parent_Id == null || Parent_Id.Length == 0)
                {
                    if (rootPath != null)
                    {
                        Name = Name + " [" + rootPath + "]";
                    }
                    else
                    {
                        ICloudFolder providerroot = ((CloudClient.CloudCopy.CloudProviderCopy)CloudProvider).FKKMEIOEMAMDLEONCFGLBMEDHDIJAELIELKG((string)Id);
                        if (providerroot != null)
                        {
                            Name = providerroot.Name;
                        }
                    }
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ParseProperties(Dictionary<string, object> folderOrFile, List<ICloudFolder> folders = null, List<ICloudFile> files = null)
        {
            // The body runs only when this call with 8 returns true.
            if (PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.GNLKGAFNEGNEKMEOPNEFCFOIJPOIKNDDEBOC(8))
            {
                // Null lists fall back to the live SubDirectories and Files, so CreateSubfolder
                // adds straight into the current children; if those are also null, Add throws and
                // CreateSubfolder returns false.
                if (folders == null) { folders = SubDirectories; }
                if (files == null) { files = Files; }

                // "folder" and "bundle" both become folder nodes, "file" becomes a file node, and
                // any other type is skipped; a missing "type" key throws.
                if ((string)folderOrFile["type"] == "folder" || (string)folderOrFile["type"] == "bundle")
                {
                    AKJKDIDAHFNGEGLKOBKBBGIHCIECBMPMOMEG nfshi = new AKJKDIDAHFNGEGLKOBKBBGIHCIECBMPMOMEG(folderOrFile, this);
                    folders.Add(nfshi);
                }
                else if ((string)folderOrFile["type"] == "file")
                {
                    DGCMCDCNOLICNHHPJAEMHENGPCJKIOFDBOED io = new DGCMCDCNOLICNHHPJAEMHENGPCJKIOFDBOED(folderOrFile, this);
                    files.Add(io);
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ParseDirectorytree(string s)
        {
            // Parsing happens only when this call with 12 returns false; otherwise the existing
            // children stay as they are.
            if (PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.GNLKGAFNEGNEKMEOPNEFCFOIJPOIKNDDEBOC(12))
            {
            }
            else
            {
                JavaScriptSerializer nap = new JavaScriptSerializer();
                Dictionary<string, object> src = nap.Deserialize<Dictionary<string, object>>(s);

                List<ICloudFolder> icf = new List<ICloudFolder>();
                List<ICloudFile> cf = new List<ICloudFile>();

                // A reply without "content" leaves empty rather than null lists, assigned directly
                // instead of through SetSubDirectories and SetFiles.
                if (!src.ContainsKey("content"))
                {
                    SubDirectories = icf;
                    Files = cf;
                    return;
                }
                // "content" must deserialize as an ArrayList whose elements are dictionaries; any
                // other shape throws, and Refresh turns that into false.
                System.Collections.ArrayList arrlist = (System.Collections.ArrayList)src["content"];
                foreach (object o in arrlist)
                {
                    Dictionary<string, object> folderOrFile = (Dictionary<string, object>)o;
                    ParseProperties(folderOrFile, icf, cf);
                }

                // Both lists are filled completely before being handed over, so a failure partway
                // through the loop leaves the previous children in place.
                SetSubDirectories(icf);
                SetFiles(cf);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetFolderInfo()
        {
            WebClient fold = new WebClient();
            string s = "";
            try
            {
                // The Id is appended to the looked-up prefix as it stands, without the
                // EscapeUriString call used by Rename and Delete.
                var url = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(790) + Id;
                // The Authorization value is computed from the provider's two values, the full URL
                // and a looked-up string, so it has to be recomputed whenever the URL changes.
                string pb = FFGJFPLIAGFFECLOEPAOPKILAHDELDNOGJCF.JKJFNCOCCNCFIKLOKCAKHGGMPOIDFLNBEAOD((CloudProvider as CloudClient.CloudCopy.CloudProviderCopy).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL(), (CloudProvider as CloudClient.CloudCopy.CloudProviderCopy).EMDAADNPMHPMHCJANPGGLEKDKEOAIAIGJBBD(), url, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(66));

                fold.Encoding = System.Text.Encoding.UTF8;
                fold.Headers.Add("Content-Type", "application/json; charset=utf-8");
                fold.Headers.Add("Accept-Language", "en");
                fold.Headers.Add("Authorization", pb);
                // The reply describes the folder itself; InitProperties applies it here, and the
                // raw text is returned so Refresh can read the listing from the same response
                // without a second download.
                s = fold.DownloadString(url);
                JavaScriptSerializer nap = new JavaScriptSerializer();
                Dictionary<string, object> src = nap.Deserialize<Dictionary<string, object>>(s);
                InitProperties(src);
                return s;
            }
            catch (Exception p)
            {

                // Every failure reaches the caller; Refresh is the one that converts it to false.
                throw p;
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Refresh()
        {
            // Order matters: the folder's own properties are refreshed first and the same text is
            // then parsed for children. Any exception is logged with the current Name and yields
            // false, leaving earlier children untouched.
            try
            {
                string s = GetFolderInfo();
                ParseDirectorytree(s);
            }
            catch
            {
                Log.Instance.DoLog(Log.LogImportance.Error, "Failed to refresh folder: " + Name);
                return false;
            }
            return true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void FixupTree()
        {
            // The body runs only when this call with 16 returns true, and it requires Parent to be
            // set.
            if (PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.GNLKGAFNEGNEKMEOPNEFCFOIJPOIKNDDEBOC(16))
            {
                // Ids are rebuilt from the parent's Id and this Name, so parent "/docs" and name
                // "old" give "/docs/old"; the recursion then pushes the new prefix down to every
                // loaded file and subfolder. Loaded files must be
                // DGCMCDCNOLICNHHPJAEMHENGPCJKIOFDBOED and subfolders this class, or the loop
                // casts throw.
                Parent_Id = Parent.Id;
                Id = Parent.Id + '/' + Name;
                if (Files != null)
                {
                    foreach (DGCMCDCNOLICNHHPJAEMHENGPCJKIOFDBOED icfifl in Files)
                    {
                        icfifl.FixupTree();
                    }
                }
                if (SubDirectories != null)
                {
                    foreach (AKJKDIDAHFNGEGLKOBKBBGIHCIECBMPMOMEG nfs in SubDirectories)
                    {
                        nfs.FixupTree();
                    }
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Rename(string s)
        {
            // A folder with no cached parent cannot be renamed; this includes folders built with
            // no parent argument whose FullPath has not yet been read.
            if (_Parent == null)
            {
                return false;
            }

            WebClient fold = new WebClient();
            try
            {
                // The Id is escaped with EscapeUriString and the new name goes through
                // NPBKPNCGMBJJBKPKFHEMFJPBCCHDOJADJEFM before a looked-up suffix is appended.
                var url = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0) + System.Uri.EscapeUriString(Id) + "/rename?new_name=" + FFGJFPLIAGFFECLOEPAOPKILAHDELDNOGJCF.NPBKPNCGMBJJBKPKFHEMFJPBCCHDOJADJEFM(s) + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(266);
                string pb = FFGJFPLIAGFFECLOEPAOPKILAHDELDNOGJCF.JKJFNCOCCNCFIKLOKCAKHGGMPOIDFLNBEAOD((CloudProvider as CloudClient.CloudCopy.CloudProviderCopy).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL(), (CloudProvider as CloudClient.CloudCopy.CloudProviderCopy).EMDAADNPMHPMHCJANPGGLEKDKEOAIAIGJBBD(), url, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(300));
                fold.Encoding = System.Text.Encoding.UTF8;
                fold.Headers.Add("Content-Type", "application/json; charset=utf-8");
                fold.Headers.Add("Accept-Language", "en");
                fold.Headers.Add("Authorization", pb);
                try
                {
                    // The request sends an empty body, and the string passed as the HTTP method is
                    // the same one used to compute the Authorization value.
                    string result = fold.UploadString(url, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(300), "");

                    JavaScriptSerializer nap = new JavaScriptSerializer();
                    Dictionary<string, object> src = nap.Deserialize<Dictionary<string, object>>(result);
                    // The reply nests the item under "data". Here "created" arrives as a string
                    // and is parsed, so "1500" becomes 1500000, unlike the unboxed int read by
                    // InitProperties.
                    src = (Dictionary<string, object>)(src["data"]);

                    Name = s;
                    Id = (string)src["path"];
                    if (src.ContainsKey("created") && src["created"] != null)
                    {
                        CreatedTime = CloudClient.CloudCopy.CloudProviderCopy.MBGNFADBODKNIOHGHOEJGDNODGNHFKLLCJGH(int.Parse((string)(src["created"])) * 1000L);
                        UpdatedTime = CloudClient.CloudCopy.CloudProviderCopy.MBGNFADBODKNIOHGHOEJGDNODGNHFKLLCJGH(int.Parse((string)(src["created"])) * 1000L);
                    }
                    // When FixupTree's guard passes, it recomputes Id from the parent and the new
                    // Name, overwriting the server path just read, and renames every loaded
                    // descendant's id.
                    FixupTree();
                }
                catch (System.Net.WebException exc)
                {
                    // The server's error body is printed; if the exception carries no response,
                    // Response is null, the resulting NullReferenceException reaches the outer
                    // catch, and the result is still false.
                    var s1 = new StreamReader(exc.Response.GetResponseStream()).ReadToEnd();
                    Console.WriteLine(s1);
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Move(ICloudFolder folder)
        {
            // A move needs a cached parent, and moving to the current Parent object, compared by
            // reference, returns false without a request.
            if (_Parent == null) { return false; }
            if (folder == Parent)
            {
                return false;
            }

            WebClient fold = new WebClient();
            try
            {
                // The destination is the target Id plus the current Name, so the folder keeps its
                // name: target "/archive" and name "docs" give "/archive/docs".
                var url = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0) + Id + "/move?destination=" + FFGJFPLIAGFFECLOEPAOPKILAHDELDNOGJCF.NPBKPNCGMBJJBKPKFHEMFJPBCCHDOJADJEFM(folder.Id + '/' + Name);

                string pb = FFGJFPLIAGFFECLOEPAOPKILAHDELDNOGJCF.JKJFNCOCCNCFIKLOKCAKHGGMPOIDFLNBEAOD((CloudProvider as CloudClient.CloudCopy.CloudProviderCopy).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL(), (CloudProvider as CloudClient.CloudCopy.CloudProviderCopy).EMDAADNPMHPMHCJANPGGLEKDKEOAIAIGJBBD(), url, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(300));
                fold.Encoding = System.Text.Encoding.UTF8;
                fold.Headers.Add("Content-Type", "application/json; charset=utf-8");
                fold.Headers.Add("Accept-Language", "en");
                fold.Headers.Add("Authorization", pb);
                try
                {
                    string result = fold.UploadString(url, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(300), "");

                    JavaScriptSerializer nap = new JavaScriptSerializer();
                    Dictionary<string, object> src = nap.Deserialize<Dictionary<string, object>>(result);
                    src = (Dictionary<string, object>)(src["data"]);
                    Id = (string)src["path"];
                    if (src.ContainsKey("created") && src["created"] != null)
                    {
                        CreatedTime = CloudClient.CloudCopy.CloudProviderCopy.MBGNFADBODKNIOHGHOEJGDNODGNHFKLLCJGH(int.Parse((string)(src["created"])) * 1000L);
                        UpdatedTime = CloudClient.CloudCopy.CloudProviderCopy.MBGNFADBODKNIOHGHOEJGDNODGNHFKLLCJGH(int.Parse((string)(src["created"])) * 1000L);
                    }
                }
                catch (System.Net.WebException exc)
                {

                    var s1 = new StreamReader(exc.Response.GetResponseStream()).ReadToEnd();
                    Console.WriteLine(s1);
                    return false;
                }
                // The local tree changes only after the server accepts: the folder leaves the old
                // parent's list, joins the target's list when that list is loaded, and FixupTree
                // then re-derives the ids of this folder and its descendants.
                if (_Parent != null && _Parent.SubDirectories != null)
                {
                    _Parent.SubDirectories.Remove(this);
                }
                _Parent = folder;
                if (folder.SubDirectories != null)
                {
                    folder.SubDirectories.Add(this);
                }

                FixupTree();

                return true;
            }
            catch
            {
                return false;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CreateSubfolder(string s)
        {

            // An existing subfolder with this name counts as success without a request; the check
            // sees only the children already loaded.
            if (GetSubfolderByName(s) != null)
            {
                return true;
            }

            WebClient fold = new WebClient();
            try
            {
                // The URL joins the prefix, this Id, the escaped name and a looked-up suffix.
                var url = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0) + Id + '/' + Uri.EscapeUriString(s) + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(926);

                string pb = FFGJFPLIAGFFECLOEPAOPKILAHDELDNOGJCF.JKJFNCOCCNCFIKLOKCAKHGGMPOIDFLNBEAOD((CloudProvider as CloudClient.CloudCopy.CloudProviderCopy).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL(), (CloudProvider as CloudClient.CloudCopy.CloudProviderCopy).EMDAADNPMHPMHCJANPGGLEKDKEOAIAIGJBBD(), url, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(590));
                fold.Encoding = System.Text.Encoding.UTF8;
                fold.Headers.Add("Content-Type", "application/json; charset=utf-8");
                fold.Headers.Add("Accept-Language", "en");
                fold.Headers.Add("Authorization", pb);
                string result = fold.UploadString(url, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(590), "");

                JavaScriptSerializer nap = new JavaScriptSerializer();
                Dictionary<string, object> src = nap.Deserialize<Dictionary<string, object>>(result);
                // The reply is handled like a listing entry and appended to this folder's current
                // SubDirectories or Files by its "type"; a reply lacking "type" throws, so false
                // can be returned even though the server call succeeded.
                ParseProperties(src);

                return true;
            }
            catch
            {
                return false;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Delete()
        {
            // A folder without a cached parent is never deleted.
            if (_Parent == null) { return false; }
            WebClient fold = new WebClient();
            try
            {
                var url = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(0) + System.Uri.EscapeUriString(Id);
                string pb = FFGJFPLIAGFFECLOEPAOPKILAHDELDNOGJCF.JKJFNCOCCNCFIKLOKCAKHGGMPOIDFLNBEAOD((CloudProvider as CloudClient.CloudCopy.CloudProviderCopy).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL(), (CloudProvider as CloudClient.CloudCopy.CloudProviderCopy).EMDAADNPMHPMHCJANPGGLEKDKEOAIAIGJBBD(), url, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(342));
                fold.Encoding = System.Text.Encoding.UTF8;
                fold.Headers.Add("Content-Type", "application/json; charset=utf-8");
                fold.Headers.Add("Accept-Language", "en");
                fold.Headers.Add("Authorization", pb);
                // The reply body is not read; success means only that no exception was thrown.
                fold.UploadString(url, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(342), "");

                // Only the parent's list changes; descendant objects are left as they were.
                if (_Parent != null && _Parent.SubDirectories != null)
                {
                    _Parent.SubDirectories.Remove(this);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool CheckForDirectory(string name)
        {
            ICloudFolder subfolder = GetSubfolderByName(name);
            return (subfolder != null);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool CheckForFile(string name)
        {
            ICloudFile file = GetFileByName(name);
            return (file != null);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Copy(ICloudFolder destination)
        {
            try
            {
                // Returns false on every path; its only effect is a Refresh when either list has
                // never been loaded, and Refresh reports its own failures as false rather than
                // throwing.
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
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IUploader CreateUploader(Stream stream, string destName, long size, DateTime createTime, DateTime updateTime, string tempName = "")
        {
            // Loads the listing once if Files has never been filled; a failed Refresh still goes
            // on to build the uploader.
            if (Files == null)
            {
                Refresh();
            }
            EDIOKNBOBOCNIKHONLJEJDJDHDFFKPEHNLFL icusio = new EDIOKNBOBOCNIKHONLJEJDJDHDFFKPEHNLFL(this, stream, destName, size, createTime, updateTime);
            return icusio;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OpenInWebBrowser()
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetShareLink()
        {
            try
            {
                WebClient fold = new WebClient();
                // The URL depends only on the looked-up string, not on this folder; the folder is
                // identified in the body instead.
                var url = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(524);
                string pb = FFGJFPLIAGFFECLOEPAOPKILAHDELDNOGJCF.JKJFNCOCCNCFIKLOKCAKHGGMPOIDFLNBEAOD((CloudProvider as CloudClient.CloudCopy.CloudProviderCopy).MCJIEAPEKBMCLIMKKIODKNCLNHDJFIOEHJAL(), (CloudProvider as CloudClient.CloudCopy.CloudProviderCopy).EMDAADNPMHPMHCJANPGGLEKDKEOAIAIGJBBD(), url, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(590));
                fold.Encoding = System.Text.Encoding.UTF8;
                fold.Headers.Add("Content-Type", "application/json; charset=utf-8");
                fold.Headers.Add("Accept-Language", "en");
                fold.Headers.Add("Authorization", pb);

                // Name "docs" and Id "/docs" give {"path":"docs","dir":"/docs","invites":[]}.
                string pbody = "{\"path\":\"" + this.Name + "\",\"dir\":\"" + this.Id + "\",\"invites\":[]}";

                string result = fold.UploadString(url, pbody);
                JavaScriptSerializer nap = new JavaScriptSerializer();
                Dictionary<string, object> src = nap.Deserialize<Dictionary<string, object>>(result);
                // Any failure, including a missing "shareUrl" key or a value that is not a string,
                // falls through to the empty string returned below.
                string s = (string)src["shareUrl"];
                return s;
            }
            catch
            {
            }
            return "";
        }
    }
}
