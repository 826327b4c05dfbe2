using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using App.Mega.Download;
using CloudClient.Model;
using CloudMega;
using Extensions;
using MegaCrypto;

namespace App.Mega.Files
{
    /// <summary>
    /// A file node built from an API dictionary, holding its encrypted key and attributes and the
    /// decrypted key once found. The part's own copy of this class (App/Mega/Files/MegaFile.cs)
    /// reads every field through hidden strings; this is the plain copy, moved here from the
    /// program's filler (001 Renci/Writers/ExpressionObserverWriter.cs) onto the shared model's and
    /// the part's names.
    /// </summary>
    internal class MegaFile : ICloudFile
    {
        private string encryptedKey;
        private string encryptedAttributes;
        private string base64Key;

        /// <summary>Key text as stored on the server, still encrypted with the account or share key.</summary>
        internal string NodeKey
        {
            get { return encryptedKey; }
        }

        /// <summary>Decrypted node key in base64.</summary>
        internal string GetBase64Key()
        {
            return base64Key;
        }

        internal string EncryptedAttributes
        {
            get { return encryptedAttributes; }
        }

        public MegaFile(Dictionary<string, object> properties, ICloudFolder parent)
        {
            _Parent = parent;
            CloudProvider = parent.CloudProvider;
            ParseProperties(properties);
        }

        public MegaFile(Dictionary<string, object> properties, CloudProviderMega provider)
        {
            _Parent = null;
            CloudProvider = provider;
            ParseProperties(properties);
        }

        private CloudProviderMega Provider
        {
            get { return (CloudProviderMega)CloudProvider; }
        }

        public override void CopyFrom(ICloudItem item)
        {
            base.CopyFrom(item);
            encryptedAttributes = (item as MegaFile).EncryptedAttributes;
            base64Key = (item as MegaFile).GetBase64Key();
            encryptedKey = (item as MegaFile).NodeKey;
        }

        public override string FullPath
        {
            get
            {
                if (_Parent == null && Parent_Id != null)
                {
                    _Parent = new MegaFolder(Parent_Id, Provider);
                }
                // The path is the parent folder path plus the name, or the name alone with no parent.
                return _Parent == null ? Name : _Parent.FullPath + "/" + Name;
            }
        }

        /// <summary>
        /// Reads h, p, ts, k, a and optional s; a missing required key or wrong type throws.
        /// </summary>
        private void ParseProperties(Dictionary<string, object> properties)
        {
            Id = (string)properties["h"];
            Parent_Id = (string)properties["p"];
            int timestamp = (int)properties["ts"];
            CreatedTime = EncodingHelper.timestamp_to_datetime(timestamp);
            UpdatedTime = EncodingHelper.timestamp_to_datetime(timestamp);

            string key = (string)properties["k"];
            // Only the first "owner:key" pair is used when k holds several joined with "/".
            if (key.Contains("/"))
            {
                key = key.Substring(0, key.IndexOf("/"));
            }
            // The key part is cut using the colon index in the full string, which matches the
            // shortened one since the first pair comes first.
            encryptedKey = key.Substring(((string)properties["k"]).IndexOf(':') + 1);
            string owner = key.Substring(0, key.IndexOf(':'));

            string user = (string)properties["u"];
            byte[] masterKey = Provider.GetMasterKey();
            byte[] sharedKey = null;

            // A prefix that differs from the owner u names a shared folder, whose key is looked up
            // to use as a second try.
            if (owner.Length > 0 && owner != user)
            {
                string sharedKeyText;
                if (Provider.SharedKeyMap.TryGetValue(owner, out sharedKeyText))
                {
                    sharedKey = CryptoHelper.decrypt_key_new(sharedKeyText, masterKey);
                }
            }

            encryptedAttributes = (string)properties["a"];

            bool otherKey = false;
            try
            {
                string nodeKey = Convert.ToBase64String(CryptoHelper.decrypt_key_new(encryptedKey, masterKey));
                string attributes = CryptoHelper.decrypt_attr(encryptedAttributes, nodeKey);

                // The decrypted attributes count as valid only if they hold an "n" name field;
                // otherwise the shared folder key is tried.
                if (Regex.Match(attributes, @"""n"":\s*""([^""]+)""(}|,)").Success)
                {
                    Name = Regex.Match(attributes, @"""n"":\s*""([^""]+)""(}|,)").Result("${1}");
                    base64Key = nodeKey;
                }
                else
                {
                    otherKey = true;
                }
            }
            catch
            {
                otherKey = true;
            }

            if (otherKey)
            {
                if (sharedKey != null)
                {
                    string nodeKey = Convert.ToBase64String(CryptoHelper.decrypt_key_new(encryptedKey, sharedKey));
                    string attributes = CryptoHelper.decrypt_attr(encryptedAttributes, nodeKey);
                    Name = Regex.Match(attributes, @"""n"":\s*""([^""]+)""(}|,)").Result("${1}");
                    base64Key = nodeKey;
                }
                else
                {
                    // Neither the account key nor a shared folder key could decrypt the attributes.
                    throw new Exception("No masterkey");
                }
            }

            if (properties.ContainsKey("s"))
            {
                Size = long.Parse(properties["s"].ToString());
            }
        }

        /// <summary>
        /// Only nodes with a parent can be renamed; the name is put in raw, so quotes in it would
        /// break the JSON.
        /// </summary>
        public override CloudResult Rename(string newName)
        {
            if (_Parent == null)
            {
                return false;
            }
            try
            {
                byte[] key = Convert.FromBase64String(base64Key);
                byte[] attributes = CryptoHelper.encrypt_attr(@"{""n"": """ + newName + @"""}", key);

                string request = @"[{""a"":""a"",""n"":""" + Id + @""", ""attr"":""" + EncodingHelper.ToUrlSafeBase64(attributes) + @""", ""key"":""" + encryptedKey + @""" }]";
                string response = Provider.DoMegaRequest(request);

                if (!response.StartsWith("-") && !response.StartsWith("[-"))
                {
                    Name = newName;
                    // Kept for Copy, which sends the attributes as they are.
                    encryptedAttributes = EncodingHelper.ToUrlSafeBase64(attributes);
                    return true;
                }
                return new CloudResultError(response);
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override bool Touch(DateTime created, DateTime modified)
        {
            return false;
        }

        public override CloudResult Delete()
        {
            if (_Parent == null)
            {
                return false;
            }

            // With the setting on (default True) and the node not already in the trash folder,
            // delete becomes a move there.
            bool moveToTrash = bool.Parse(Provider.LoggedAccount.GetPropertyString(CloudProviderMega.PropertyMoveToTrashBin, "True"));
            ICloudFolder root = (_Parent as MegaFolder).GetRootFolder();
            if (moveToTrash && root != Provider.GetSecondaryRoot())
            {
                return Move(Provider.GetSecondaryRoot());
            }

            try
            {
                // A reply starting with "-" or "[-" is taken as failure here.
                string response = Provider.DoMegaRequest(@"[{""a"":""d"",""n"":""" + Id + @"""}]");
                if (response.StartsWith("-") || response.StartsWith("[-"))
                {
                    return false;
                }
                if (_Parent.Files != null)
                {
                    _Parent.Files.Remove(this);
                }
                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override CloudResult Move(ICloudFolder destination)
        {
            if (_Parent == null)
            {
                return false;
            }
            // Moving into the current parent is refused.
            if (destination == Parent)
            {
                return false;
            }
            try
            {
                string response = Provider.DoMegaRequest(@"[{""a"":""m"",""n"":""" + Id + @""",""t"":""" + destination.Id + @"""}]");
                if (response.StartsWith("-") || response.StartsWith("[-"))
                {
                    return false;
                }
                // The local lists are kept in step only after the server accepted the move.
                if (_Parent.Files != null)
                {
                    _Parent.Files.Remove(this);
                }
                _Parent = destination;
                if (destination.Files != null)
                {
                    destination.Files.Add(this);
                }
                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override CloudResult Copy(ICloudFolder destination)
        {
            try
            {
                // Copy sends the existing encrypted attributes and key unchanged, so the copy keeps
                // the same name and file key.
                string node = @"[{""h"":""" + Id + @""",""t"":0,""a"":""" + encryptedAttributes + @""",""k"":"":" + encryptedKey + @"""}]";
                string response = Provider.DoMegaRequest(@"[{""a"":""p"",""t"":""" + destination.Id + @""",""n"":" + node + @"}]");
                if (!response.StartsWith("-") && !response.StartsWith("[-"))
                {
                    destination.Refresh();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override IDownloader CreateDownloader(ref string error)
        {
            return new MegaFileDownloader(this);
        }

        /// <summary>Thumbnails come from attributes the uploader adds; the part uploads none, so there is none to fetch.</summary>
        public override byte[] GetThumbnail()
        {
            return null;
        }

        public override void OpenInWebBrowser()
        {
            try
            {
                Process.Start("http://mega.nz/");
            }
            catch
            {
            }
        }

        public override string GetDownloadUrl()
        {
            return "";
        }

        public override string GetShareLink()
        {
            try
            {
                string response = Provider.DoMegaRequest(@"[{""a"":""l"",""n"":""" + Id + @"""}]");
                if (!response.StartsWith("-") && !response.StartsWith("[-"))
                {
                    response = response.Replace("[\"", "").Replace("\"]", "");
                    // The key is turned into URL-safe base64 without padding to make the link
                    // fragment.
                    return "https://mega.nz/file/" + response + "#" + base64Key.Replace("=", "").Replace("+", "-").Replace("/", "_");
                }
                return "";
            }
            catch
            {
                return "";
            }
        }
    }
}
