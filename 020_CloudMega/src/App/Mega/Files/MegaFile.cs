/*
 * Models one Mega file node, built from a property dictionary that the provider returns. It keeps
 * the key material needed to read the node's name and contents. ParseProperties splits the key
 * field, tries to decrypt the attributes with the provider's HuC() bytes and then with a shared
 * key, and takes the Name from the result. The node key that worked is stored as base64Key, and
 * the downloader, Rename and GetShareLink read it. Rename, Delete, Move, Copy and GetShareLink
 * each build a request string, send it through DoMegaRequest and treat looked-up error prefixes as
 * failure. Delete and Move also update the parent's cached Files list.
 */
using App.Mega.Download;
using CloudClient.Model;
using CloudMega;
using qx;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using t3;
using ui;

namespace App.Mega.Files
{
  internal class MegaFile : ICloudFile
  {

    /// <summary>
    /// Kept exactly as received, so Copy can send the attributes back unchanged.
    /// </summary>
    private string encryptedAttributes;
    /// <summary>
    /// The part of the key field after the first ':' as ParseProperties cuts it; Rename and Copy
    /// send it back unchanged.
    /// </summary>
    private string nodeKey;
    /// <summary>
    /// The base64 node key that successfully decrypted the attributes; it is null only until
    /// ParseProperties or CopyFrom sets it.
    /// </summary>
    private string base64Key;

    internal string NodeKey { [MethodImpl(MethodImplOptions.NoInlining)] get => nodeKey; }

        [MethodImpl(MethodImplOptions.NoInlining)] [SpecialName] internal string GetBase64Key() => base64Key;

        internal string EncryptedAttributes { [MethodImpl(MethodImplOptions.NoInlining)] get => encryptedAttributes; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public MegaFile(Dictionary<string, object> properties, ICloudFolder parent)
    {
      this._Parent = parent;
      this.CloudProvider = parent.CloudProvider;
      this.ParseProperties(properties);
    }

    /// <summary>
    /// With no parent, FullPath later builds a MegaFolder from Parent_Id.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public MegaFile(Dictionary<string, object> properties, CloudMega.CloudProviderMega driver)
    {
      this._Parent = (ICloudFolder) null;
      this.CloudProvider = (ICloudProvider) driver;
      this.ParseProperties(properties);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void CopyFrom(ICloudItem obj)
    {
      // obj must be a MegaFile, because the casts below yield null otherwise and the property
      // reads throw.
      base.CopyFrom(obj);
      this.encryptedAttributes = (obj as MegaFile).EncryptedAttributes;
      this.base64Key = (obj as MegaFile).GetBase64Key();
      this.nodeKey = (obj as MegaFile).NodeKey;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ParseProperties(Dictionary<string, object> properties)
    {
      this.Id = properties[StringLookup.DJC(2490)] as string;
      this.Parent_Id = properties[StringLookup.DJC(2496)] as string;
      // The value must be boxed as an int for this unboxing cast to succeed. Created and updated
      // time both come from this one timestamp.
      int nTiemstamp = (int) properties[StringLookup.DJC(2502)];
      this.CreatedTime = EncodingHelper.uaC(nTiemstamp);
      this.UpdatedTime = EncodingHelper.uaC(nTiemstamp);
      string source = properties[StringLookup.DJC(2510)] as string;
      // Only the text before the looked-up separator is kept.
      if (source.Contains(StringLookup.DJC(2484)))
        source = source.Substring(0, source.IndexOf(StringLookup.DJC(2484)));
      // For a key field "u1:K1", nodeKey becomes "K1" and str1 becomes "u1". A field with no ':'
      // makes the str1 substring throw.
      this.nodeKey = source.Substring((properties[StringLookup.DJC(2510)] as string).IndexOf(':') + 1);
      string str1 = source.Substring(0, source.IndexOf(':'));
      string str2 = properties[StringLookup.DJC(2516)] as string;
      byte[] internalPSW = (this.CloudProvider as CloudMega.CloudProviderMega).HuC();
      byte[] sharedKey = (byte[]) null;
      bool flag = false;
      // A shared key is looked up only when the prefix is non-empty and differs from the property
      // read into str2. A miss reloads the shared key map once before giving up.
      if (str1.Length > 0 && str1 != str2)
      {
        string pkey;
        if ((this.CloudProvider as CloudMega.CloudProviderMega).SharedKeyMap.TryGetValue(str1, out pkey))
        {
          flag = true;
        }
        else
        {
          (this.CloudProvider as CloudMega.CloudProviderMega).ForceReloadSharedKeyMap();
          if ((this.CloudProvider as CloudMega.CloudProviderMega).SharedKeyMap.TryGetValue(str1, out pkey))
            flag = true;
        }
        if (flag)
          sharedKey = CryptoHelper.AaE(pkey, internalPSW);
      }
      this.encryptedAttributes = properties[StringLookup.DJC(2522)] as string;
      bool flag1 = false;
      try
      {
        // The first attempt uses the provider's HuC() bytes. A regex miss or any exception here
        // falls back to the shared key.
        string inString = Convert.ToBase64String(CryptoHelper.AaE(nodeKey, internalPSW));
        string str3 = CryptoHelper.MaP(encryptedAttributes, inString);
        if (Regex.Match(str3, StringLookup.DJC(2528)).Success)
        {
          this.Name = Regex.Match(str3, StringLookup.DJC(2528)).Result(StringLookup.DJC(2462));
          this.base64Key = inString;
        }
        else
          flag1 = true;
      }
      catch
      {
        flag1 = true;
      }
      if (flag1)
      {
        // The fallback is not wrapped in a try, so its errors propagate. With no shared key,
        // parsing throws and no file is made.
        if (sharedKey != null)
        {
          string inString = Convert.ToBase64String(CryptoHelper.AaE(nodeKey, sharedKey));
          string str3 = CryptoHelper.MaP(encryptedAttributes, inString);
          this.Name = Regex.Match(str3, StringLookup.DJC(2528)).Result(StringLookup.DJC(2462));
          this.base64Key = inString;
        }
        else
          throw new Exception(StringLookup.DJC(2574));
      }
      // Size is optional, and when it is absent the property is left unchanged.
      if (!properties.ContainsKey(StringLookup.DJC(2602)))
        return;
      this.Size = long.Parse(properties[StringLookup.DJC(2602)].ToString());
    }

    public override string FullPath
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        // The folder created from Parent_Id is cached in _Parent, which also lets Rename, Delete
        // and Move go ahead afterwards.
        if (this._Parent == null && this.Parent_Id != null)
          this._Parent = new MegaFolder(this.Parent_Id, (CloudMega.CloudProviderMega) this.CloudProvider);
        if (this._Parent != null)
          return this._Parent.FullPath + StringLookup.DJC(2484) + this.Name;
        return this.Name;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override CloudResult Rename(string sNewName)
    {
      // Files without a known parent cannot be renamed.
      if (this._Parent == null)
        return (CloudResult) false;
      try
      {
        string attributesText = StringLookup.DJC(2608) + sNewName + StringLookup.DJC(2634);
        // Attributes are encrypted again with the node key that decrypted the name, from the
        // account key or the shared key.
        byte[] key = Convert.FromBase64String(this.base64Key);
        byte[] attributes = CryptoHelper.naY(attributesText, key);
        // The request carries the Id, the newly encrypted attributes and the unchanged nodeKey.
        string request = StringLookup.DJC(2642) + this.Id + StringLookup.DJC(2676) + EncodingHelper.eaD(attributes) + StringLookup.DJC(2702) + this.nodeKey + StringLookup.DJC(2726);
        string response = (this.CloudProvider as CloudMega.CloudProviderMega).DoMegaRequest(request);
        if (response.StartsWith(StringLookup.DJC(574)) || response.StartsWith(StringLookup.DJC(2400)))
            return (CloudResult)false;
        // The local name changes only after the server accepts the request.
        this.Name = sNewName;
        return (CloudResult) true;
      }
      catch (Exception ex)
      {
        return (CloudResult) new CloudResultError(ex.Message);
      }
    }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Touch(DateTime dt, DateTime dtLastAccess) => false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CloudResult Delete()
        {
            if (_Parent == null)
            {
                return false;
            }
            // The setting is read from the logged-in account with a looked-up default and parsed
            // as a bool. A value other than "true" or "false" makes bool.Parse throw.
            bool flag = bool.Parse(base.CloudProvider.LoggedAccount.GetPropertyString(StringLookup.DJC(2738), StringLookup.DJC(2780)));
            ICloudFolder parent = ((_Parent as MegaFolder).GetRootFolder() as ICloudFolder);
            // When the setting is on and the file's root is not Cuq(), deleting becomes a Move
            // into Cuq(). Otherwise the delete request is sent.
            if (flag && parent != (base.CloudProvider as CloudMega.CloudProviderMega).Cuq() as ICloudFolder)
            {
                return Move((base.CloudProvider as CloudMega.CloudProviderMega).Cuq());
            }

            try
            {
                string text = StringLookup.DJC(2792) + base.Id + StringLookup.DJC(2390);
                // Only the first error prefix is checked here, unlike Rename and Copy.
                if ((base.CloudProvider as CloudMega.CloudProviderMega).DoMegaRequest(text).StartsWith(StringLookup.DJC(574)))
                {
                    return false;
                }
                if (_Parent != null && _Parent.Files != null)
                {
                    _Parent.Files.Remove(this);
                }
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CloudResult Move(ICloudFolder folderDest)
        {
            if (_Parent == null)
            {
                return false;
            }

            // Moving to the current parent is refused without sending a request.
            if (folderDest == base.Parent)
            {
                return false;
            }

            try
            {
                string text = StringLookup.DJC(2826) + base.Id + StringLookup.DJC(2860) + folderDest.Id + StringLookup.DJC(2390);
                if ((base.CloudProvider as CloudMega.CloudProviderMega).DoMegaRequest(text).StartsWith(StringLookup.DJC(574)))
                {
                    return false;
                }

                if (_Parent != null && _Parent.Files != null)
                {
                    _Parent.Files.Remove(this);
                }

                // The destination list is updated only if it is already loaded; otherwise it picks
                // up the file when it loads.
                _Parent = folderDest;
                if (folderDest.Files != null)
                {
                    folderDest.Files.Add(this);
                }
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CloudResult Copy(ICloudFolder folderDest)
        {
            try
            {
                // The node description reuses the same Id, encrypted attributes and node key, so
                // the copy shares this file's key material.
                string text = StringLookup.DJC(2878) + Id + StringLookup.DJC(2896) + encryptedAttributes + StringLookup.DJC(2926) + nodeKey + StringLookup.DJC(2390);
                string text2 = StringLookup.DJC(2946) + folderDest.Id + StringLookup.DJC(2980) + text + StringLookup.DJC(2996);
                string obj2 = (base.CloudProvider as CloudMega.CloudProviderMega).DoMegaRequest(text2);
                if (obj2.StartsWith(StringLookup.DJC(574)) || obj2.StartsWith(StringLookup.DJC(2400)))
                {
                    return false;
                }

                // The destination is reloaded rather than given a local object, because no new
                // node is built from the reply.
                folderDest.Refresh();
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IDownloader CreateDownloader(ref string sError)
        {
            // sError is never set, and a new downloader is returned on every call.
            return new MegaFileDownloader(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override byte[] GetThumbnail() => null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OpenInWebBrowser()
        {
            try
            {
                // Opens a fixed looked-up address, and any failure to start it is ignored.
                Process.Start(StringLookup.DJC(3004));
            }
            catch
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetDownloadUrl()
        {
            // An empty string is returned because downloads go through CreateDownloader instead.
            return "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetShareLink()
        {
            try
            {
                string obj = StringLookup.DJC(3044) + Id + StringLookup.DJC(2390);
                string url = (base.CloudProvider as CloudMega.CloudProviderMega).DoMegaRequest(obj);
                if (url.StartsWith(StringLookup.DJC(574)) || url.StartsWith(StringLookup.DJC(2400)))
                {
                    return "";
                }

                // Two looked-up substrings are stripped from the reply before it is used as the
                // link handle.
                url = url.Replace(StringLookup.DJC(3078), "").Replace(StringLookup.DJC(3086), "");
                // The link joins the handle with base64Key after the looked-up substitutions. If
                // base64Key is null, the exception lands in the catch and the result is an empty
                // string.
                return StringLookup.DJC(3094) + url + StringLookup.DJC(3140) + base64Key.Replace(StringLookup.DJC(3146), "").Replace(StringLookup.DJC(3152), StringLookup.DJC(574)).Replace(StringLookup.DJC(2484), StringLookup.DJC(3158));
            }
            catch
            {
                return "";
            }
        }
  }
}
