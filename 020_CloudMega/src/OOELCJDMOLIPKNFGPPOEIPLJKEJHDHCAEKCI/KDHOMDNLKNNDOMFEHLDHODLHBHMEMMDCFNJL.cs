/*
 * Wraps one node of an encrypted cloud listing as a file object. The constructors store the parent
 * and provider, then LoadProperties reads the node dictionary: ids, timestamp, the encrypted key,
 * owner and attributes. It decrypts the file key, first with the account master key and then, for
 * nodes owned by another user, with a shared key. The decrypted key, kept as Base64 in fileKey, is
 * what later decrypts and encrypts the name attributes and goes into share links. Rename, Delete,
 * Move, Copy and GetShareLink each build a request string for the provider's DoMegaRequest, treat
 * certain response prefixes as failure, and then update the cached folder lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CloudClient.Model;
using System.Diagnostics;
using System.Text.RegularExpressions;
using CloudMega;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using AirExplorer;

namespace OOELCJDMOLIPKNFGPPOEIPLJKEJHDHCAEKCI
{
    class KDHOMDNLKNNDOMFEHLDHODLHBHMEMMDCFNJL : ICloudFile
    {
        /// <summary>
        /// The raw node dictionary passed to LoadProperties, kept as given.
        /// </summary>
        Dictionary<string, object> nodeProperties;
        byte[] thumbnail;
        /// <summary>
        /// The node's key after the owner prefix and first colon, still encrypted; Rename and Copy
        /// send it back unchanged.
        /// </summary>
        string encryptedKey;
        /// <summary>
        /// The encrypted attribute blob from the node; Copy sends it as is, so the copy keeps the
        /// same name and key.
        /// </summary>
        string attributes;
        /// <summary>
        /// Base64 text of the decrypted file key; it stays unset if LoadProperties returns early at
        /// its first check.
        /// </summary>
        string fileKey;
        private byte[] Ccloud_file_embedded_key;

        /// <summary>
        /// Exposes the still-encrypted key text to other classes in the assembly.
        /// </summary>
        internal string k { get { return encryptedKey; } }

        internal string CDMHFMBGDFFNHOIEJHAADIBJCMFACLJPADEJ() { return fileKey; }

        /// <summary>
        /// Use this constructor when the containing folder object is already known; the provider is
        /// taken from that folder, so parent must not be null.
        /// </summary>
        public KDHOMDNLKNNDOMFEHLDHODLHBHMEMMDCFNJL(Dictionary<string, object> properties, ICloudFolder parent)
        {
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.ODFOJMHLJIEFBDEDJCBIKDKEEAGFAJGJNKON();
            _Parent = parent;
            CloudProvider = parent.CloudProvider;
            LoadProperties(properties);
        }

        /// <summary>
        /// Use this constructor when there is no folder object; _Parent stays null until FullPath
        /// builds one from Parent_Id.
        /// </summary>
        public KDHOMDNLKNNDOMFEHLDHODLHBHMEMMDCFNJL(Dictionary<string, object> properties, CloudProviderMega provider)
        {
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.ODFOJMHLJIEFBDEDJCBIKDKEEAGFAJGJNKON();
            _Parent = null;
            CloudProvider = provider;
            LoadProperties(properties);
        }
        /// <summary>
        /// Builds the path by asking the parent for its full path, so the cost grows with the depth
        /// of the folder chain.
        /// </summary>
        public override string FullPath
        {
            get
            {
                // Reading FullPath on a file made by the provider constructor sets _Parent as a
                // side effect, and after that Rename, Delete and Move no longer return false at
                // their parent check.
                if (_Parent == null && Parent_Id != null)
                {
                    _Parent = new PBJLDPODGOOHGHFLKMGHHHOJABPPFEGEKPJO(Parent_Id, (CloudProviderMega)CloudProvider);
                }
                if (_Parent != null)
                {
                    return _Parent.FullPath + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2470) + this.Name;
                }
                // A file with neither a parent object nor a Parent_Id gets just its name as its
                // path.
                return this.Name;
            }
        }

        /// <summary>
        /// Fills the file's fields from a node dictionary. Every indexer lookup here except the
        /// size entry throws KeyNotFoundException if its key is missing, and the order matters: the
        /// master key and shared key must be obtained before the attribute blob can be decrypted
        /// into a name.
        /// </summary>
        private void LoadProperties(Dictionary<string, object> node)
        {
            // When this check returns true, none of the fields are set, including Id, Name and
            // fileKey.
            if (PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.GNLKGAFNEGNEKMEOPNEFCFOIJPOIKNDDEBOC(188)) { return; }
            nodeProperties = node;
            Id = (string)node[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2476)];
            Parent_Id = (string)node[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2482)];
            // The unboxing cast only succeeds if the entry holds a boxed int; the same seconds
            // value sets both created and updated time.
            int timestamp=(int)node[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2488)];
            CreatedTime = NLOAAFBFBKKBKINFELANBPFLPKKBJMNDDKNJ.AIGKCJPGGPBJEKEFCAIIFKENFKJJOEBNJHFB(timestamp);
            UpdatedTime = NLOAAFBFBKKBKINFELANBPFLPKKBJMNDDKNJ.AIGKCJPGGPBJEKEFCAIIFKENFKJJOEBNJHFB(timestamp);
            string keyEntry=(string)node[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2496)];
            // The key entry may hold several entries joined by the same separator that FullPath
            // uses; only the first entry is kept.
            if (keyEntry.Contains(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2470)))
            {
                keyEntry=keyEntry.Substring(0,keyEntry.IndexOf(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2470)));
            }
            // Takes everything after the first colon, so for an entry of the form owner:key the
            // owner part is dropped and key becomes encryptedKey.
            encryptedKey = keyEntry.Substring(((string)node[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2496)]).IndexOf(':') + 1);
            // The text before the first colon names the user whose key encrypted this node; with
            // an entry such as ":key" it is empty and no shared key is looked up.
            string keyOwner=keyEntry.Substring(0,keyEntry.IndexOf(':'));
            
            string nodeOwner= (string)node[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2502)];
            byte[] masterKey=((CloudProviderMega)CloudProvider).JCGAOAMEODFKNCLAPOFNDKKPEMHGFLNEECFL();
            byte[] sharedKey=null;
            bool hasSharedKey=false;
            string encryptedSharedKey;
            // A shared key is needed only when the key was written by someone other than the
            // node's owner.
            if (keyOwner.Length>0 && keyOwner!=nodeOwner)
            {
                if (((CloudProviderMega)CloudProvider).SharedKeyMap.TryGetValue(keyOwner, out encryptedSharedKey))
                {
                    hasSharedKey = true;
                }
                else 
                {
                    ((CloudProviderMega)CloudProvider).ForceReloadSharedKeyMap();
                    if (((CloudProviderMega)CloudProvider).SharedKeyMap.TryGetValue(keyOwner, out encryptedSharedKey))
                    {
                        hasSharedKey = true;
                    }
                }
                if(hasSharedKey)
                {
                    // Shared keys are stored encrypted with the account master key, so they are
                    // decrypted before use.
                    sharedKey=FDAADIHJMHHJPMGALBJNCABPDOHDMAOJCEGC.BCJKIDNEEHBKPFABHAHKFMNDBFFHDCDMBLKK(encryptedSharedKey,masterKey);
                }
            }
            attributes = (string)node[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2508)];
            bool useSharedKey = false;
            // First attempt: decrypt the file key with the master key, decrypt the attributes with
            // it, and accept it only if the result matches the name pattern.
            try
            {
                byte[] ownKey = FDAADIHJMHHJPMGALBJNCABPDOHDMAOJCEGC.BCJKIDNEEHBKPFABHAHKFMNDBFFHDCDMBLKK(encryptedKey, masterKey);
                string ownKeyText = Convert.ToBase64String(ownKey);
                string decodedAttributes = FDAADIHJMHHJPMGALBJNCABPDOHDMAOJCEGC.KBOLFLDFKNGPLHFCJEJJBMCEHDFAFEJDHKHF(attributes, ownKeyText);
                Match match = Regex.Match(decodedAttributes, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2514));
                if (match.Success)
                {
                    // The same pattern is matched a second time and its Result replacement pattern
                    // turns the match into the name.
                    this.Name = Regex.Match(decodedAttributes, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2514)).Result(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2448));
                    fileKey = ownKeyText;
                }
                else
                {
                    useSharedKey = true;
                }
            }
            catch
            {
                useSharedKey = true;
            }
            if (useSharedKey)
            {
                // With neither key working, construction fails with an exception instead of
                // producing a file without a name or key.
                if (sharedKey==null)
                {
                    throw new Exception(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2560));
                }
                byte[] sharedFileKey = FDAADIHJMHHJPMGALBJNCABPDOHDMAOJCEGC.BCJKIDNEEHBKPFABHAHKFMNDBFFHDCDMBLKK(encryptedKey, sharedKey);
                string sharedKeyText = Convert.ToBase64String(sharedFileKey);
                string sharedAttributes = FDAADIHJMHHJPMGALBJNCABPDOHDMAOJCEGC.KBOLFLDFKNGPLHFCJEJJBMCEHDFAFEJDHKHF(attributes, sharedKeyText);
                // Unlike the first attempt, this match is not checked for success, so a failed
                // match leaves Name set to whatever Result returns for a failed match.
                this.Name = Regex.Match(sharedAttributes, PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2514)).Result(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2448));
                fileKey = sharedKeyText;
            }
            // Size is optional; when the entry is absent Size keeps its default, and when present
            // its text must parse as a long or a FormatException is thrown.
            if (node.ContainsKey(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2588)))
            {
                this.Size = long.Parse(node[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2588)].ToString());
            }
        }
        #region Operation
        /// <summary>
        /// Sends an attribute update with the new name encrypted under the current file key and the
        /// unchanged encrypted key; returns false without a parent, on either failure prefix in the
        /// response, or on any exception, and changes Name only after success.
        /// </summary>
        public override bool Rename(string newName)
        {
            if (_Parent == null)
                return false;
            try
            {
                string attributeText = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2594)+newName+ PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2620);
                // The attribute key is the file key decrypted during loading, with either the
                // master key or the shared key.
                byte[] key = Convert.FromBase64String(fileKey);
                byte[] encryptedAttributes=FDAADIHJMHHJPMGALBJNCABPDOHDMAOJCEGC.BFDONPEIKHBIFKPGHPNKIPCBODJONFAPMPAL(attributeText,key);
                string GPARAME = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2628)+Id+ PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2662)+NLOAAFBFBKKBKINFELANBPFLPKKBJMNDDKNJ.AAFALJPGAKGNOBBONKMADHFILHMLLAMEFODB(encryptedAttributes)+ PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2688)+encryptedKey+ PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2712);
                string result = ((CloudProviderMega)CloudProvider).DoMegaRequest(GPARAME);
                if (result.StartsWith(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(560)) || result.StartsWith(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2386)))
                    return false;
                this.Name = newName;
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Changing timestamps is not supported for this file type, and the call always reports
        /// failure.
        /// </summary>
        public override bool Touch(DateTime createdTime, DateTime updatedTime)
        { return false; }

        /// <summary>
        /// Asks the server to remove the node; only the first failure prefix is checked, then the
        /// file is dropped from the parent's cached list if that list is loaded.
        /// </summary>
        public override bool Delete()
        {
            if (_Parent == null)
                return false;
            try
            {
                string GPARAME = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2724) + Id + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2376);
                string result = ((CloudProviderMega)CloudProvider).DoMegaRequest(GPARAME);
                if (result.StartsWith(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(560)))
                    return false;
                if (_Parent != null && _Parent.Files != null)
                    _Parent.Files.Remove(this);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns false without a parent or when the target is the current parent object, a
        /// reference comparison, before any request is sent.
        /// </summary>
        public override bool Move(ICloudFolder folder)
        {
            if (_Parent == null)
                return false;
            if (folder == Parent)
                return false;
            try
            {
                string GPARAME = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2758) + Id + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2792)+ folder.Id + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2376);
                string result = ((CloudProviderMega)CloudProvider).DoMegaRequest(GPARAME);
                if (result.StartsWith(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(560)))
                    return false;
                // The cached lists are updated only after the server accepts the move, so a failed
                // request leaves both folders unchanged.
                if (_Parent != null && _Parent.Files != null)
                    _Parent.Files.Remove(this);
                _Parent = folder;
                if (folder.Files != null)
                    folder.Files.Add(this);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Copy needs no parent and sends the node's encrypted attributes and key so the server
        /// makes a node with the same name and key under the target folder.
        /// </summary>
        public override bool Copy(ICloudFolder folder)
        {
            try
            {
                string GPARAME = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2810)+Id+ PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2828)+attributes+ PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2858)+encryptedKey+ PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2376);
                string request = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2878)+folder.Id+ PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2912) + GPARAME + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2928);
                string result = ((CloudProviderMega)CloudProvider).DoMegaRequest(request);
                if (result.StartsWith(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(560)) || result.StartsWith(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2386)))
                    return false;
                // The new node's id is not read from the response; refreshing the target folder
                // brings the copy into its list instead.
                folder.Refresh();
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// The ref parameter is neither read nor assigned; the downloader gets this file and reads
        /// its key and id from it.
        /// </summary>
        public override IDownloader CreateDownloader(ref string t)
        {
            return new IGNFBHEPMGOHEJIBPFDANBNCCIFNAFHIECOE(this);
        }
        /// <summary>
        /// Returns the cached thumbnail bytes, or null when none are held.
        /// </summary>
        public override byte[] GetThumbnail()
        {
            if (thumbnail != null)
                return thumbnail;
            return null;
        }
        /// <summary>
        /// Opens a fixed address in the default browser, whatever this file is; errors from
        /// starting the process are ignored.
        /// </summary>
        public override void OpenInWebBrowser()
        {
            try
            {
                Process.Start(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2936));
            }
            catch { }
        }
        /// <summary>
        /// No direct download address is offered for this file type, and callers always receive an
        /// empty string.
        /// </summary>
        public override string GetDownloadUrl()
        {
            return "";
        }
        /// <summary>
        /// Requests a public handle for the node, removes two substrings from the response, and
        /// joins the handle and the decrypted file key into a link; any failure prefix or exception
        /// gives an empty string.
        /// </summary>
        public override string GetShareLink()
        {
            try
            {
               string result=((CloudProviderMega)CloudProvider).DoMegaRequest(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2976) + Id + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2376));
               if (result.StartsWith(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(560)) || result.StartsWith(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2386)))
                    return "";
                result=result.Replace(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(3010),"").Replace(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(3018),"");
                // The Base64 file key is rewritten by three replacements before being appended, so
                // the key text in the link differs from fileKey.
                return PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(3026) + result + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(3072) + fileKey.Replace(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(3078),"").Replace(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(3084), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(560)).Replace(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2470), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(3090));
            }
            catch { return ""; }
        }
        #endregion
    }
}
