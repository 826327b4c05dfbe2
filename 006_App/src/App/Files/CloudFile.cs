/*
 * Represents one remote file built from a property dictionary: _LoadFromDictionary copies Name,
 * Id, Parent_Id, the two timestamps and Size out of it and keeps the dictionary itself as
 * Properties. Rename, Move, Copy, Delete, the download URL, the share link and the checksum lookup
 * each build a query suffix from Id and pass it, with a resource-string key, to the provider's pD
 * call; most of them then deserialize the returned text as JSON and read fields from it. Move and
 * Delete also update the Files lists of the affected parent folders, and Copy adds a new CloudFile
 * to the target's list. Checksums are fetched the first time GetHash needs them and stored back
 * into Properties; the thumbnail is cached in a field after the first successful download.
 */
using System;
using System.Net;
using System.Collections.Generic;
using CloudClient.Model;
using Web = System.Web;
using Json = System.Web.Script.Serialization;
using CloudClient.Export;
using a6;

namespace App.Files
{
    class CloudFile : CloudClient.Model.ICloudFile
    {
        /// <summary>
        /// The dictionary loaded last. GetProperties and GetDetails return this same object, and
        /// LoadChecksums writes into it, so a caller holding it sees those additions.
        /// </summary>
        protected Dictionary<string, object> Properties;

        internal Dictionary<string, object> GetProperties()
        {
            return Properties;
        }

        /// <summary>
        /// Takes the provider from the parent folder, so d must not be null. The cast in Rename and
        /// the other remote calls needs the provider to be the concrete provider type.
        /// </summary>
        public CloudFile(Dictionary<string, object> properties, CloudClient.Model.ICloudFolder d)
        {
            _Parent = d;
            CloudProvider = d.CloudProvider;
            _LoadFromDictionary(properties);
        }

        /// <summary>
        /// Builds a file with no parent object. FullPath can create one later from Parent_Id; until
        /// then Rename and Delete return false.
        /// </summary>
        public CloudFile(Dictionary<string, object> properties, CloudPCloud.CloudProviderPCloud d)
        {
            _Parent = null;
            CloudProvider = d;
            _LoadFromDictionary(properties);
        }

        /// <summary>
        /// item must be a CloudFile: for any other type the as-cast gives null and the call throws.
        /// Afterwards both objects share one Properties dictionary.
        /// </summary>
        public override void CopyFrom(ICloudItem item)
        {
            base.CopyFrom(item);
            Properties = (item as CloudFile).GetProperties();
        }

        public override string FullPath
        {
            get
            {
                // Creates the parent lazily from Parent_Id and keeps it in _Parent. That
                // CloudFolder constructor loads its listing at once, so the first read of FullPath
                // can make a remote call and can throw.
                if (_Parent == null && Parent_Id != null)
                {
                    _Parent = new App.Folders.CloudFolder(Parent_Id, CloudProvider as CloudPCloud.CloudProviderPCloud);
                }
                // Builds the path recursively from the parent's path, the separator string and
                // Name. A root folder whose name equals the separator is blanked to "" by
                // CloudFolder, so a file in it gets the separator followed by its Name.
                if (_Parent != null)
                    return _Parent.FullPath + ResourceStrings.fgX(0) + Name;
                else
                    return Name;
            }
        }

        public override Dictionary<string, object> GetDetails()
        {
            return Properties;
        }

        protected virtual void _LoadFromDictionary(Dictionary<string, object> d)
        {
            // When ResourceStrings.vgs(0) is true, nothing is loaded and every field keeps its
            // previous value.
            if (ResourceStrings.vgs(0)) return;
            Properties = d;
            // The name and id keys are required: a missing key throws KeyNotFoundException.
            // Convert.ToString accepts an id that was deserialized as a number.
            Name = (string)d[ResourceStrings.fgX(6)];
            Id = Convert.ToString(d[ResourceStrings.fgX(18)]);
            // The parent id is optional. When it is absent or null, Parent_Id becomes null, and
            // with no _Parent FullPath returns just Name.
            if (d.ContainsKey(ResourceStrings.fgX(34)) && d[ResourceStrings.fgX(34)] != null)
            {
                Parent_Id = Convert.ToString(d[ResourceStrings.fgX(34)]);
            }
            else
            {
                Parent_Id = null;
            }
            // Both timestamps load only when both keys are present. A failed TryParse sets tr to
            // DateTime.MinValue, and RoundtripKind keeps the offset kind written in the string,
            // for example a trailing Z gives Utc.
            if (d.ContainsKey(ResourceStrings.fgX(66)) && d.ContainsKey(ResourceStrings.fgX(84)))
            {
                DateTime tr;
                DateTime.TryParse((string)d[ResourceStrings.fgX(66)], null, System.Globalization.DateTimeStyles.RoundtripKind, out tr);
                CreatedTime = tr;
                DateTime.TryParse((string)d[ResourceStrings.fgX(84)], null, System.Globalization.DateTimeStyles.RoundtripKind, out tr);
                UpdatedTime = tr;
            }
            // Going through ToString lets the value arrive as int, long or decimal. A non-numeric
            // value throws FormatException, and when the key is absent Size keeps its old value.
            if (d.ContainsKey(ResourceStrings.fgX(104)))
            {
                Size = long.Parse(d[ResourceStrings.fgX(104)].ToString());
            }
        }

        /// <summary>
        /// The new name is URL-encoded into the suffix, so spaces and reserved characters are
        /// escaped. The object under fgX(178) in the reply is reloaded, so Name ends up as the
        /// provider returned it. Returning false relies on CloudResult converting from bool.
        /// </summary>
        public override CloudResult Rename(string newName)
        {
            if (_Parent == null)
            {
                return false;
            }
            try
			{
				var sufix = ResourceStrings.fgX(116) + Id + ResourceStrings.fgX(134) + Web.HttpUtility.UrlEncode(newName);
				var meta =  ((CloudPCloud.CloudProviderPCloud)CloudProvider).pD(ResourceStrings.fgX(154), sufix);
				var js = new Json.JavaScriptSerializer();
				// Raises JavaScriptSerializer's default length limit so that large replies still
				// deserialize.
				js.MaxJsonLength = Int32.MaxValue;
				var dict = js.Deserialize<Dictionary<string, object>>(meta);
				var d = (Dictionary<string, object>)dict[ResourceStrings.fgX(178)];
				_LoadFromDictionary(d);
				return true;
			}
			catch (Exception e)
			{
				return new CloudResultError(e.Message);
			}
        }

        public override bool Touch(DateTime createdTime, DateTime updatedTime)
        {
            return false;
        }

        /// <summary>
        /// Success is decided only by whether the reply text contains fgX(222). Otherwise the
        /// method returns false and leaves the local lists untouched. On success the file leaves
        /// its parent's Files list before wQ is called.
        /// </summary>
        public override CloudResult Delete()
        {
            if (_Parent == null)
            {
                return false;
            }
            using (var webClient = new WebClient())
            {
                try
                {
					var sufix = ResourceStrings.fgX(116) + Id;
					var res = ((CloudPCloud.CloudProviderPCloud)CloudProvider).pD(ResourceStrings.fgX(198), sufix);
					if(!res.Contains(ResourceStrings.fgX(222))){
						return false;
					}
                    if (_Parent != null && _Parent.Files != null)
                    {
                        _Parent.Files.Remove(this);
                    }
                    ((CloudPCloud.CloudProviderPCloud)CloudProvider).wQ();
                    return true;
                }
                catch (Exception e)
                {
                    return new CloudResultError(e.Message);
                }
            }

        }

        /// <summary>
        /// The parent check compares references. The remote call uses the same key as Rename, with
        /// fgX(246) and the target id appended. After the file is reloaded, it moves from the old
        /// parent's Files to the target's; a list that is still null is skipped.
        /// </summary>
        public override CloudResult Move(ICloudFolder target)
        {
            if (target == Parent)
            {
                return false;
            }
            try
            {
				var sufix = ResourceStrings.fgX(116) + Id + ResourceStrings.fgX(246) + target.Id;
				var meta = ((CloudPCloud.CloudProviderPCloud)CloudProvider).pD(ResourceStrings.fgX(154), sufix);
				var js = new Json.JavaScriptSerializer();
				js.MaxJsonLength = Int32.MaxValue;
				var dict = js.Deserialize<Dictionary<string, object>>(meta);
				var d = (Dictionary<string, object>)dict[ResourceStrings.fgX(178)];
				_LoadFromDictionary(d);
                if (_Parent != null && _Parent.Files != null)
                {
                    _Parent.Files.Remove(this);
                }
                _Parent = target;
                if (target.Files != null)
                    target.Files.Add(this);
                return true;
            }
            catch (Exception e)
            {
                return new CloudResultError(e.Message);
            }
        }

        /// <summary>
        /// The reply describes the new remote copy. It becomes a separate CloudFile whose parent is
        /// the target, and this object is left unchanged.
        /// </summary>
        public override CloudResult Copy(ICloudFolder target)
        {
			
            if (target == Parent)
            {
                return false;
            }
            try
            {
				var sufix = ResourceStrings.fgX(116) + Id + ResourceStrings.fgX(246) + target.Id;
				var meta = ((CloudPCloud.CloudProviderPCloud)CloudProvider).pD(ResourceStrings.fgX(274), sufix);
				var js = new Json.JavaScriptSerializer();
				js.MaxJsonLength = Int32.MaxValue;
				var dict = js.Deserialize<Dictionary<string, object>>(meta);
				var d = (Dictionary<string, object>)dict[ResourceStrings.fgX(178)];

                var f = new CloudFile(d, target);
                if (target.Files != null)
                    target.Files.Add(f);
                return true;
            }
            catch (Exception e)
            {
                return new CloudResultError(e.Message);
            }
            
        }


        /// <summary>
        /// The sha256 argument is neither read nor set. The downloader asks this file for its URL
        /// only when StartDownload runs.
        /// </summary>
        public override IDownloader CreateDownloader(ref string sha256)
        {
			return new App.Downloading.HttpFileDownloader(this);
        }

        /// <summary>
        /// The thumbnail is cached only on success. A failed download returns null without caching,
        /// so the next call tries again. The URL is fgX(294), then Id, then fgX(376), then the
        /// provider's auth string.
        /// </summary>
        private byte[] thumbnail;
        public override byte[] GetThumbnail()
        {
            if (thumbnail != null) return thumbnail;
            try
            {
                using (WebClient webClient = new WebClient())
                {
					thumbnail = webClient.DownloadData(ResourceStrings.fgX(294) + Id + ResourceStrings.fgX(376)+ ((CloudPCloud.CloudProviderPCloud)CloudProvider).GetAuthString());
                    
                    return thumbnail;
                }
            }
            catch
            {
            }
            return null;
        }

        public override void OpenInWebBrowser()
        {
        }

        /// <summary>
        /// The link is fgX(460), then the first host from the L2 list, then path. An empty host
        /// list, a missing key or a failed request all end in the catch, so callers get an empty
        /// string instead of an exception.
        /// </summary>
        public override string GetDownloadUrl()
        {
			try
            {
				var sufix = ResourceStrings.fgX(116) + Id;
				var meta = ((CloudPCloud.CloudProviderPCloud)CloudProvider).pD(ResourceStrings.fgX(408), sufix);
				var js = new Json.JavaScriptSerializer();
				js.MaxJsonLength = Int32.MaxValue;
				var dict = js.Deserialize<Dictionary<string, object>>(meta);
				var path = dict[ResourceStrings.fgX(434)] as string;
				var hosts = CloudPCloud.CloudProviderPCloud.L2(dict[ResourceStrings.fgX(446)]);
				var link = ResourceStrings.fgX(460) + hosts[0] + path;
				return link;
			}
			catch
			{
			}
            return "";
        }

		/// <summary>
		/// A missing link key or a failed request returns "". A link value that is not a string
		/// comes back as null through the as-cast.
		/// </summary>
		public override string GetShareLink()
		{
			try
            {
				var sufix = ResourceStrings.fgX(116) + Id;
				var meta = ((CloudPCloud.CloudProviderPCloud)CloudProvider).pD(ResourceStrings.fgX(480), sufix);
				var js = new Json.JavaScriptSerializer();
				js.MaxJsonLength = Int32.MaxValue;
				var dict = js.Deserialize<Dictionary<string, object>>(meta);
				var link = dict[ResourceStrings.fgX(512)] as string;
				return link;
			}
			catch
			{
			}
            return "";
		}


        /// <summary>
        /// Both checksum values are stored, even if null, under their keys. If anything fails,
        /// Properties is unchanged, so a later GetHash call requests them again.
        /// </summary>
        private void LoadChecksums()
        {
			try
            {
				var sufix = ResourceStrings.fgX(116) + Id;
				var meta = ((CloudPCloud.CloudProviderPCloud)CloudProvider).pD(ResourceStrings.fgX(524), sufix);
				var js = new Json.JavaScriptSerializer();
				js.MaxJsonLength = Int32.MaxValue;
				var dict = js.Deserialize<Dictionary<string, object>>(meta);
				var sha = dict[ResourceStrings.fgX(552)] as string;
				var sha1 = dict[ResourceStrings.fgX(564)] as string;
				Properties[ResourceStrings.fgX(552)] = sha;
				Properties[ResourceStrings.fgX(564)] = sha1;
			}
			catch
			{
			}
        }

        /// <summary>
        /// For example, on the first call for SHA256 the fgX(552) key is absent, so LoadChecksums
        /// runs; if it succeeds, the stored value is returned, and if it fails, the result is null.
        /// Once the key exists, no further request is made. SHA1 relies on fgX(564), which is
        /// loaded in the same step. Any other HashEnum value returns null.
        /// </summary>
        public override Hash GetHash(HashEnum type)
        {
            if (!Properties.ContainsKey(ResourceStrings.fgX(552)))
            {
                LoadChecksums();
            }
            if (type == HashEnum.SHA256 && Properties.ContainsKey(ResourceStrings.fgX(552)))
            {
                return new Hash(HashEnum.SHA256, Properties[ResourceStrings.fgX(552)] as string);
            }
            if (type == HashEnum.SHA1 && Properties.ContainsKey(ResourceStrings.fgX(564)))
            {
                return new Hash(HashEnum.SHA1, Properties[ResourceStrings.fgX(564)] as string);
            }
            return null;
        }
    }
}
