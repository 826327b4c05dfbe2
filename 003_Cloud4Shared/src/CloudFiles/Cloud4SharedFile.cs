/*
 * Represents one remote file of a WebDAV-style cloud account and carries out each operation as one
 * signed HTTP request. Both constructors pass the service's JSON property map to ParseProperties,
 * which fills the name, id, parent id, times and size. Rename and Move pass the server's JSON
 * reply back through the same method, so local state follows the server. Each request builds a
 * WebApi-Token header from the provider's username and password, the URL given to the signer and
 * the HTTP verb. Move and Delete also update the cached Files lists of the parent folders.
 */
using System;
using System.IO;
using System.Web;
using System.Text;
using System.Net;
using System.Collections.Generic;
using AirExplorer;
using System.Diagnostics;
using System.Drawing;
using CloudClient.Model;
using CloudClient.View;
using CloudClient.ViewModel;
using System.IO.Compression;
using System.Web.Script.Serialization;
using CloudClient.IO;
using System.Security.Authentication;
using CloudClientCloud4Shared;
using Cloud4Shared.Folders;
using HttpDownloads;
using OAuthSigning;

namespace  CloudFiles
{
    class Cloud4SharedFile : ICloudFile
    {
        /// <summary>
        /// Raw property map from the last ParseProperties call; OpenInWebBrowser, GetShareLink and
        /// GetHash read extra keys from it.
        /// </summary>
        Dictionary<string, object> properties;
        /// <summary>
        /// Holds the bytes from the first successful GetThumbnail; it stays null after failures, so
        /// the next call retries.
        /// </summary>
        byte[] ThumbnailData = null;

        /// <summary>
        /// Used when the file is listed inside a known folder; the provider is taken from that
        /// folder, so parent must not be null.
        /// </summary>
        public Cloud4SharedFile(Dictionary<string, object> properties, ICloudFolder parent)
        {
            this._Parent = parent;
            this.CloudProvider = parent.CloudProvider;
            ParseProperties(properties);
        }
        /// <summary>
        /// Used when no folder object is at hand; FullPath later creates the parent lazily from the
        /// parsed parent id.
        /// </summary>
        public Cloud4SharedFile(Dictionary<string, object> properties, CloudProvider4Shared provider)
        {
            this._Parent = null;
            this.CloudProvider =provider;
            ParseProperties(properties);
        }
        public override string FullPath
        {
            get
            {
                // The parent is built from Parent_Id on first access and kept in _Parent, so later
                // calls and Delete or Move see it.
                if (_Parent == null && Parent_Id != null)
                {
                    _Parent = new Cloud4SharedFolder(Parent_Id, (CloudProvider4Shared)CloudProvider);
                }

                // The path is the parent's FullPath plus "/" plus Name: a parent at "/Docs" and a
                // name "a.txt" give "/Docs/a.txt". With no parent id, the result is just the name.
                if (_Parent != null)
                {
                    return _Parent.FullPath + "/" + Name;
                }
                else
                {
                    return Name;
                }
            }
        }

        public override Dictionary<string, object> GetDetails()
        {
            using (WebClient client = new WebClient())
            {
                try
                {
                    // Asks for the item's metadata as JSON; the same URL and the GET verb are used
                    // both for the token and for the request.
                    string url = "https://webdav.4shared.com/" + Id + "?name=true";
                    string webApiToken = OAuthSigner.BuildSignedQueryLocked(((CloudProvider4Shared)CloudProvider).Username,
                        ((CloudProvider4Shared)CloudProvider).Password, url, "GET");

                    client.Encoding = Encoding.UTF8;
                    client.Headers.Add("User-Agent", "WebDAVFS/2.0.1 (1.9, Build 9871, Windows)");
                    client.Headers.Add("WebApi-Token", webApiToken);

                    string meta = client.DownloadString(url);
                    // MaxJsonLength is raised to Int32.MaxValue so that large replies stay within
                    // the serializer's limit.
                    var jss = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };

                    return jss.Deserialize<Dictionary<string, object>>(meta);
                }
                catch (WebException ex)
                {
                    // Server error bodies are only printed; every failure path falls through to
                    // return null, so callers must handle a null map.
                    if (ex.Response != null)
                    {
                        Console.WriteLine(new StreamReader(ex.Response.GetResponseStream()).ReadToEnd());
                    }
                }
                catch
                {
                }

            }
            return null;
        }
        private void ParseProperties(Dictionary<string, object> properties)
        {
            this.properties = properties;
            // name, id and parentId are required: a missing key throws KeyNotFoundException, and a
            // value that is not a string throws InvalidCastException.
            this.Name = (string)properties["name"];
            this.Id = (string)properties["id"];
            this.Parent_Id = (string)properties["parentId"];

            if (properties.ContainsKey("modifiedTime") && properties["modifiedTime"] != null)
            {
                DateTime dt;

                if (properties["modifiedTime"] is DateTime)            // must do this, because parsing string would provides error ( DateTimeKind is always local, reason unknown )
                {
                    dt = (DateTime)properties["modifiedTime"];
                }
                else
                {
                    // RoundtripKind keeps the zone information of the text: a trailing Z gives a
                    // Utc value, and text with no zone gives Unspecified. If parsing fails, dt
                    // stays DateTime.MinValue and is still stored.
                    DateTime.TryParse((string)properties["modifiedTime"],
                        null,
                        System.Globalization.DateTimeStyles.RoundtripKind,
                        out dt);
                }

                // The reply carries one timestamp, so it serves as both the created and the
                // updated time. Without modifiedTime, both keep their earlier values.
                this.CreatedTime = dt;
                this.UpdatedTime = dt;
            }

            if (properties.ContainsKey("size") && properties["size"] != null)
            {
                // Going through ToString accepts both numeric and string JSON values: the number
                // 1024 and the text "1024" both give 1024. Text that is not a number throws
                // FormatException.
                this.Size = Int64.Parse(properties["size"].ToString());
            }
            else
            {
                this.Size = 0;
            }
        }

        public override CloudResult Rename(string name)
        {
            using (WebClient client = new WebClient())
            {
                try
                {
                    // The new name is percent-encoded once and used both as the form body and,
                    // appended as a query, in the URL that is signed.
                    string escapedName = "name=" + OAuthSigner.PercentEncode(name);
                    string url = "https://webdav.4shared.com/" + Id;
                    string signedUrl = url + "?" + escapedName;
                    string webApiToken = OAuthSigner.BuildSignedQueryLocked(((CloudProvider4Shared)CloudProvider).Username,
                        ((CloudProvider4Shared)CloudProvider).Password, signedUrl, "PROPPATCH");

                    client.Encoding = Encoding.UTF8;
                    client.Headers.Add("User-Agent", "WebDAVFS/2.0.1 (1.9, Build 9871, Windows)");
                    client.Headers.Add("WebApi-Token", webApiToken);

                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    // PROPPATCH carries the name as a form body, and the reply is the item's
                    // updated JSON.
                    string meta = client.UploadString(url, "PROPPATCH", escapedName);

                    var jss = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                    Dictionary<string, object> properties = jss.Deserialize<Dictionary<string, object>>(meta);

                    // Re-parsing replaces Name, Id and the other fields with the server's values,
                    // so the object shows whatever name the server stored.
                    ParseProperties(properties);
                    return true;
                }
                catch (Exception e)
                {
                    // Any failure, including a reply that lacks the required keys, becomes an
                    // error result carrying the exception message.
                    return new CloudResultError(e.Message);
                }
            }
        }

        public override bool Touch(DateTime creationTime, DateTime modifiedTime)
        {
            // Timestamps are not set; false is returned without contacting the server.
            return false;
        }
        public override CloudResult Delete()
        {
            using (WebClient client = new WebClient())
            {
                try
                {
                    string url = "https://webdav.4shared.com/" + Id;
                    string webApiToken = OAuthSigner.BuildSignedQueryLocked(((CloudProvider4Shared)CloudProvider).Username,
                         ((CloudProvider4Shared)CloudProvider).Password, url, "DELETE");

                    client.Encoding = Encoding.UTF8;
                    client.Headers.Add("User-Agent", "WebDAVFS/2.0.1 (1.9, Build 9871, Windows)");
                    client.Headers.Add("WebApi-Token", webApiToken);

                    string meta = client.UploadString(url, "DELETE", "");
                    // An empty reply counts as success. Any reply body returns false and leaves
                    // the parent's list unchanged.
                    if (meta.Length == 0)
                    {
                        if (_Parent != null && _Parent.Files != null)
                        {
                            // Removing this object from the parent's cached list keeps the folder
                            // view in step without a reload.
                            _Parent.Files.Remove(this);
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
        }

        public override CloudResult Move(ICloudFolder folderDest)
        {
            using (WebClient client = new WebClient())
            {
                try
                {
                    // The destination is sent already percent-encoded as a full address ending in
                    // the target folder id.
                    string escapedFolder = "To=https%3A%2F%2Fwebdav.4shared.com%2F" + folderDest.Id;
                    string url = "https://webdav.4shared.com/" + Id + "?method=MOVE";
                    // The token is signed over the URL with the form body appended as extra query
                    // parameters, while the request itself goes to url with the body.
                    string signedUrl = url + "&" + escapedFolder;
                    string webApiToken = OAuthSigner.BuildSignedQueryLocked(((CloudProvider4Shared)CloudProvider).Username,
                         ((CloudProvider4Shared)CloudProvider).Password, signedUrl, "MOVE");

                    client.Encoding = Encoding.UTF8;
                    client.Headers.Add("User-Agent", "WebDAVFS/2.0.1 (1.9, Build 9871, Windows)");
                    client.Headers.Add("WebApi-Token", webApiToken);

                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    string meta = client.UploadString(url, "MOVE", escapedFolder);

                    var jss = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                    Dictionary<string, object> properties = jss.Deserialize<Dictionary<string, object>>(meta);

                    // The reply is parsed first, which updates Parent_Id and the other fields. If
                    // parsing throws, the cached folder lists are not touched and an error is
                    // returned.
                    ParseProperties(properties);

                    // The file leaves the old parent's cached list and joins the destination's
                    // list only if that list is loaded; an unloaded folder picks it up on its next
                    // listing.
                    if (_Parent != null && _Parent.Files != null)
                    {
                        _Parent.Files.Remove(this);
                    }
                    _Parent = folderDest;

                    if (folderDest.Files != null)
                    {
                        folderDest.Files.Add(this);
                    }
                    return true;
                }
                catch (Exception e)
                {
                    return new CloudResultError(e.Message);
                }
            }

        }
        public override CloudResult Copy(ICloudFolder folderDest)
        {
            using (WebClient client = new WebClient())
            {
                try
                {
                    string escapedFolder = "To=https%3A%2F%2Fwebdav.4shared.com%2F" + folderDest.Id;
                    string url = "https://webdav.4shared.com/" + Id + "?method=COPY";
                    string signedUrl = url + "&" + escapedFolder;
                    string webApiToken = OAuthSigner.BuildSignedQueryLocked(((CloudProvider4Shared)CloudProvider).Username,
                         ((CloudProvider4Shared)CloudProvider).Password, signedUrl, "MOVE");

                    client.Encoding = Encoding.UTF8;
                    client.Headers.Add("User-Agent", "WebDAVFS/2.0.1 (1.9, Build 9871, Windows)");
                    client.Headers.Add("WebApi-Token", webApiToken);

                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    string meta = client.UploadString(url, "MOVE", escapedFolder);

                    // The reply is not parsed, so this object keeps describing the source; the
                    // copy appears by reloading the destination folder.
                    folderDest.Refresh();

                    return true;
                }
                catch (Exception e)
                {
                    return new CloudResultError(e.Message);
                }
            }

        }
        public override IDownloader CreateDownloader(ref string outFilePath)
        {
            // outFilePath is left unchanged; the downloader needs only this file's id and
            // provider.
            return new HttpFileDownloader(this);
        }

        public override byte[] GetThumbnail()
        {
            // After the first success, the cached bytes are returned without a request.
            if (ThumbnailData!=null)
            {
                return ThumbnailData;
            }
            try
            {
                // Fetches the item's address without the dl flag that GetDownloadUrl adds; the
                // whole reply body is kept as the thumbnail.
                string url = "https://webdav.4shared.com/" + Id;
                string webApiToken = OAuthSigner.BuildSignedQueryLocked(((CloudProvider4Shared)CloudProvider).Username,
                    ((CloudProvider4Shared)CloudProvider).Password, url, "GET");

                using (WebClient client = new WebClient())
                {
                    client.Headers.Add("User-Agent", "CloudMan (gzip)");
                    client.Headers.Add("WebApi-Token", webApiToken);

                    ThumbnailData = client.DownloadData(url);
                    return ThumbnailData;
                }
            }
            catch (WebException ex)
            {
                // Failures return null and leave the cache empty, so each call tries again.
                if (ex.Response != null)
                {
                    Console.WriteLine(new StreamReader(ex.Response.GetResponseStream()).ReadToEnd());
                }
            }
            catch
            {
            }
            return null;
        }
        public override void OpenInWebBrowser()
        {
            // Only an absolute http or https link is passed to Process.Start. Other schemes and
            // values that are not strings do nothing, and launch errors are swallowed.
            if (properties != null && properties.ContainsKey("selfLinkRSS") && properties["selfLinkRSS"] != null)
            {
                try                
                {
                    Uri link;
                    if (Uri.TryCreate(properties["selfLinkRSS"] as string, UriKind.Absolute, out link)
                        && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
                    {
                        System.Diagnostics.Process.Start(link.AbsoluteUri);
                    }
                }
                catch
                {
                }
            }
        }
        public override string GetDownloadUrl()
        {
            // The dl=true flag here is the same one HttpFileDownloader requests.
            return "https://webdav.4shared.com/" + Id + "?dl=true";
        }
        public override string GetShareLink()
        {
            if (properties != null && properties.ContainsKey("selfLinkRSS") && properties["selfLinkRSS"] != null)
            {
                try
                {
                    // A value that is not a string yields null from the as cast, while a missing
                    // key gives an empty string.
                    return properties["selfLinkRSS"] as string;
                }
                catch
                {
                }
            }
            return "";
        }
        public override Hash GetHash(HashEnum hashType)
        {
            // Only MD5 is offered, read from the listing's hash property; other hash types or a
            // missing key give null.
            if (hashType == HashEnum.MD5 && properties.ContainsKey("hash"))
            {
                return new Hash(HashEnum.MD5, properties["hash"] as string);
            }
            return null;
        }
    }
}
