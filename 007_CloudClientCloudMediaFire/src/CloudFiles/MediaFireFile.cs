/*
 * Represents one remote file built from a property dictionary returned by the service, and
 * performs remote operations on it through form posts that carry the provider's B6() value in the
 * session_token field. ParseProperties fills the base item fields and keeps the raw dictionary,
 * which GetDetails, GetHash and CopyFrom read later. Rename, Delete, Move and Copy each need a
 * known parent and treat a response containing "octet-stream" as success. After success they
 * update the cached Files lists so the local tree matches the server. GetDownloadUrl feeds
 * MediaFireDownloader, and both link getters return an empty string when no link is obtained.
 */
using CloudClient.Model;
using System;
using System.Collections.Generic;
using CloudClient.Export;
using System.Drawing;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;
using CloudClientCloudMediaFire;
using System.Text.RegularExpressions;
using CloudDownloads;
using MediaFire;
using kH;

namespace CloudFiles
{
    class MediaFireFile : ICloudFile
    {
        /// <summary>
        /// Raw service record for this file, held by reference; CopyFrom shares another file's
        /// instance instead of copying it.
        /// </summary>
        Dictionary<string, object> properties;
        byte[] imageData;
        internal Dictionary<string, object> GetProperties()
        {
            return properties;
        }
        /// <summary>
        /// Builds a file whose parent object is known, so remote operations work at once;
        /// ParseProperties may still overwrite Parent_Id from folderkey.
        /// </summary>
        public MediaFireFile(Dictionary<string, object> properties, ICloudFolder parent)
        {
            _Parent = parent;
            this.Parent_Id = parent.Id;
            this.CloudProvider = parent.CloudProvider;
            ParseProperties(properties);
        }

        /// <summary>
        /// Builds a file with no parent object; Rename, Delete, Move and Copy return false until
        /// FullPath has resolved a parent from Parent_Id.
        /// </summary>
        public MediaFireFile(Dictionary<string, object> properties, CloudProviderMediaFire provider)
        {
            _Parent = null;
            this.CloudProvider = provider;
            ParseProperties(properties);
        }


        public override void CopyFrom(ICloudItem item)
        {
            base.CopyFrom(item);
            // item must be a MediaFireFile, because its dictionary is read through the cast.
            this.properties = (item as MediaFireFile).GetProperties();
        }


        public override string FullPath
        {
            get
            {
                // Creates the parent folder from Parent_Id on first use and caches it in _Parent,
                // which also enables the parent-dependent operations. For example, parent path
                // "/Docs" and Name "a.txt" give "/Docs/a.txt".
                if ((_Parent == null) && (Parent_Id != null))
                {
                    _Parent = new MediaFireFolder(Parent_Id, (CloudProviderMediaFire)CloudProvider);
                }

                if (_Parent != null)
                {
                    return _Parent.FullPath + "/" + Name;
                }

                // With neither a parent nor a folder key, the name alone is returned.
                return Name;
            }
        }

        public override Dictionary<string, object> GetDetails()
        {
            Dictionary<string, object> details;

            details = new Dictionary<string, object>();
            // Only keys present in the record are copied, so the result may be empty; the first
            // two are shown under the labels Owner and Created.
            if (properties.ContainsKey("owner_user_name"))
                details.Add("Owner", properties["owner_user_name"]);

            if (properties.ContainsKey("created"))
                details.Add("Created", properties["created"]);

             if (properties.ContainsKey("views"))
                 details.Add("views", properties["views"]);

            if (properties.ContainsKey("hash"))
                details.Add("hash", properties["hash"]);

            // The remaining entries copy StringLookup keys under their own names, again only when
            // present.
            if (properties.ContainsKey(StringLookup.Mdy(284)))
                details.Add(StringLookup.Mdy(284), properties[StringLookup.Mdy(284)]);

            if (properties.ContainsKey(StringLookup.Mdy(304)))
                details.Add(StringLookup.Mdy(304), properties[StringLookup.Mdy(304)]);

            if (properties.ContainsKey(StringLookup.Mdy(326)))
                details.Add(StringLookup.Mdy(326), properties[StringLookup.Mdy(326)]);

            if (properties.ContainsKey(StringLookup.Mdy(344)))
                details.Add(StringLookup.Mdy(344), properties[StringLookup.Mdy(344)]);

            return details;
        }

        void ParseProperties(Dictionary<string, object> values)
        {
            DateTime created;

            // Kept by reference so that later reads by GetDetails and GetHash see this record.
            properties = values;

            // filename, quickkey, created and size are required, and a missing key throws here;
            // folderkey alone is optional.
            this.Name = (string)values["filename"];
            this.Id = (string)values["quickkey"];

            if (values.ContainsKey("folderkey"))
                Parent_Id = (string)values["folderkey"];

            // The service time is parsed, then treated as Eastern Standard Time and converted to
            // UTC; the same value serves as both created and updated time.
            DateTime.TryParse((string)values["created"], null, System.Globalization.DateTimeStyles.RoundtripKind, out created);
            created = TimeZoneInfo.ConvertTimeToUtc(created, TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time"));
            this.CreatedTime = created;
            this.UpdatedTime = created;

            // Going through ToString accepts either a numeric or a string JSON value; for example,
            // "1024" gives 1024, and non-integer text throws.
            this.Size = Int64.Parse( values["size"].ToString());

        }

        

        public override CloudResult Rename(string newName)
        {
            // Without a parent object, the rename is refused before any request is made.
            if (_Parent == null)
                return false;

            using (System.Net.WebClient client = new System.Net.WebClient())
            {
                try
                {
                    
                    // The new name is URL-encoded so that spaces or ampersands don't split the
                    // form fields.
                    string body = "https://www.mediafire.com/api/1.4/file/rename.php?filename="+HttpUtility.UrlEncode(newName)+"&response_format=json&session_token=" +(CloudProvider as CloudProviderMediaFire).B6()+ "&signature=";

                    body += "&quick_key=" + Id;
                    

                    // The local Name changes only when the response contains the success marker.
                    if (client.UploadString(@"https://www.mediafire.com/api/1.4/file/rename.php", body).Contains("octet-stream"))
                    {
                        this.Name = newName;

                        return true;
                    }

                    return false;
                }
                catch (Exception e)
                {
                    // Network or server errors become an error result carrying the exception
                    // message, instead of propagating.
                    return new CloudResultError(e.Message);
                }
            }
        }

        public override bool Touch(DateTime created, DateTime modified)
        {
            // Setting timestamps is not supported, so callers always get false.
            return false;
        }

        public override CloudResult Delete()
        {
            if (_Parent == null)
                return false;

            using (System.Net.WebClient client = new System.Net.WebClient())
            {
                try
                {
                   
                    string body = "https://www.mediafire.com/api/1.4/file/delete.php?response_format=json&session_token=" + (CloudProvider as CloudProviderMediaFire).B6()+ "&signature=";

                    body += "&quick_key=" + Id;

                    

                    if (client.UploadString(@"https://www.mediafire.com/api/1.4/file/delete.php", body).Contains("octet-stream"))
                    {
                        // After a confirmed delete, the file is dropped from the parent's cached
                        // list if that list is loaded.
                        if (_Parent != null && _Parent.Files != null)
                            _Parent.Files.Remove(this);

                        return true;
                    }

                    return false;
                }
                catch (Exception e)
                {
                    return new CloudResultError(e.Message);
                }
            }
        }

        public override CloudResult Move(ICloudFolder target)
        {
            if (_Parent == null)
                return false;

            // Moving into the current parent is refused.
            if (target == Parent)
                return false;

            using (System.Net.WebClient client = new System.Net.WebClient())
            {
                try
                {
                    // A file with the same name in the target is deleted first, so the moved file
                    // takes its place.
                    ICloudFile existing = target.GetFileByName(Name);
                    if (existing != null)
                        existing.Delete();
                    
                    string body = "https://www.mediafire.com/api/1.4/file/move.php?quick_key=" + Id + "&folder_key="+target.Id +"&response_format=json&session_token=" + (CloudProvider as CloudProviderMediaFire).B6()+ "&signature=";
                  

                    if (client.UploadString(@"https://www.mediafire.com/api/1.4/file/move.php", body).Contains("octet-stream"))
                    {
                        if (_Parent != null && _Parent.Files != null)
                            _Parent.Files.Remove(this);

                        // Local state follows the server: the file is removed from the old list,
                        // _Parent and Parent_Id are switched, and it is added to the target list
                        // when that list is loaded.
                        _Parent = target;

                        this.Parent_Id = target.Id;
                            
                        if(target.Files!= null)
                            target.Files.Add(this);

                        return true;
                    }

                    return false;
                }
                catch (Exception e)
                {
                    return new CloudResultError( e.Message);
                }
            }
        }

        public override CloudResult Copy(ICloudFolder target)
        {
            if (_Parent == null)
                return false;

            if (target == Parent)
                return false;

            using (System.Net.WebClient client = new System.Net.WebClient())
            {
                try
                {
                    ICloudFile existing = target.GetFileByName(Name);
                    if (existing != null)
                        existing.Delete();
                    
                    string body = "https://www.mediafire.com/api/1.4/file/copy.php?quick_key=" + Id + "&folder_key=" + target.Id+ "&response_format=json&session_token=" + (CloudProvider as CloudProviderMediaFire).B6() + "&signature=";
                    // Same replace-then-post steps as Move, except that the service creates a new
                    // file with its own quick key.
                    string response = client.UploadString(@"https://www.mediafire.com/api/1.4/file/copy.php", body);
                    if (response.Contains("octet-stream"))
                    {
                        // The new key is taken from the JSON text as letters and digits; if it is
                        // absent, Result throws and the catch turns this into an error result.
                        Regex quickKeyRegex = new Regex("new_quickkey\":\\s*\"([a-zA-Z0-9]+)\"");
                        string newQuickKey = quickKeyRegex.Match(response).Result("$1");

                        body = "session_token=" + (CloudProvider as CloudProviderMediaFire).B6() + "&signature=";

                        body += "&quick_key=" + newQuickKey;

                        // A second call fetches the copy's full record, so it can be built like
                        // any listed file.
                        string info = client.DownloadString("https://www.mediafire.com/api/1.4/file/get_info.php?" + body);

                        // The record sits under result.file_info; the copy gets target as its
                        // parent, while this file keeps its own place.
                        MediaFireFile copy = new MediaFireFile((Dictionary<string, object>)((Dictionary<string, object>)(new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(info)["result"]))["file_info"], target);
                        if (target.Files != null)
                            target.Files.Add(copy);

                        return true;
                    }

                    return false;
                }
                catch (Exception e)
                {
                    return new CloudResultError(e.Message);
                }
            }
        }

        public override IDownloader CreateDownloader(ref string message)
        {
            // The file itself is passed so the downloader fetches a fresh direct link each time a
            // download starts.
            return new MediaFireDownloader(this);
        }

        public override byte[] GetThumbnail()
        {
            return null;
        }

        public override void OpenInWebBrowser()
        {
            try
            {
                // Opens the service's web app rather than this file's page; any failure to launch
                // a browser is ignored.
                System.Diagnostics.Process.Start("https://app.mediafire.com/#");
            }
            catch { }
        }

        public override string GetDownloadUrl()
        {
            using (System.Net.WebClient client = new System.Net.WebClient())
            {
                try
                {
                    // Requests the direct_download link type; MediaFireDownloader treats the empty
                    // string returned here as failure.
                    string body = "https://www.mediafire.com/api/1.4/file/get_links.php?quick_key=" + Id +"&link_type=direct_download" + "&session_token=" + (CloudProvider as CloudProviderMediaFire).B6() + "&signature=";


                    string response = client.UploadString(@"https://www.mediafire.com/api/1.4/file/get_links.php", body);

                    if (response.Contains("octet-stream"))
                    {
                        // The lazy capture stops at the first closing quote, so only the link
                        // value is taken.
                        Regex linkRegex = new Regex("direct_download\":\\s*\"(.+?)\"");
                        return linkRegex.Match(response).Result("$1");

                    }

                    return "";
                }
                catch
                {
                    return "";
                }
            }
        }

        public override string GetShareLink()
        {
            using (System.Net.WebClient client = new System.Net.WebClient())
            {
                try
                {
                    // Same steps as GetDownloadUrl, but for the normal_download link, which is
                    // returned as the share link.
                    string body = "https://www.mediafire.com/api/1.4/file/get_links.php?quick_key=" + Id + "&link_type=normal_download" + "&session_token=" + (CloudProvider as CloudProviderMediaFire).B6() + "&signature=";


                    string response = client.UploadString(@"https://www.mediafire.com/api/1.4/file/get_links.php", body);

                    if (response.Contains("octet-stream"))
                    {
                        Regex linkRegex = new Regex("normal_download\":\\s*\"(.+?)\"");
                        return linkRegex.Match(response).Result("$1");

                    }

                    return "";
                }
                catch
                {
                    return "";
                }
            }
        }

        public override CloudClient.Model.Hash GetHash(CloudClient.Model.HashEnum hashType)
        {
            // Only MD5 is offered, taken from the stored hash field; any other type, or a missing
            // field, gives null.
            if (hashType == HashEnum.MD5 && properties.ContainsKey("hash"))
                return new Hash(HashEnum.MD5, properties["hash"] as string);

            return null;
        }
    }
}
