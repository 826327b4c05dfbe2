/*
 * Represents one file on a WebDAV server, built from a DAV response element and acting through the
 * CloudProviderWebDav it belongs to. LoadFromXml derives Id, Parent_Id, Name, Size and the
 * timestamps from the DAV properties. FullPath walks up the parent chain and creates a
 * WebDavFolder from Parent_Id when needed. Rename, Move and Copy send MOVE or COPY with a
 * Destination header whose base depends on the provider's FullDestination flag; a WebException
 * mentioning "400" flips that flag once and retries. Delete and Move keep the parent folders'
 * Files lists in step with the server.
 */
using System;
using System.Net;
using System.Xml;
using CloudClient.Export;
using CloudClient.Model;
using CloudWebDavItems;

namespace CloudWebDav
{

    internal class WebDavFile : ICloudFile
    {
        /// <summary>
        /// Cached thumbnail bytes, fetched from the provider on the first GetThumbnail call and
        /// reused afterwards; a null result is fetched again on the next call.
        /// </summary>
        private byte[] _thumbnail;

        /// <summary>
        /// Used when the file is listed inside a known folder. The provider must be set before
        /// LoadFromXml because that method casts CloudProvider. LoadFromXml then overwrites
        /// Parent_Id with the value derived from the href.
        /// </summary>
        public WebDavFile(XmlNode node, ICloudFolder parent)
            : base()
        {
            _Parent = parent;
            Parent_Id = parent.Id;

            CloudProvider = parent.CloudProvider;
            LoadFromXml(node);
        }

        /// <summary>
        /// Used without a parent object, so Rename, Delete and Move return false while _Parent is
        /// null. Reading FullPath can fill _Parent from the Parent_Id that LoadFromXml sets.
        /// </summary>
        public WebDavFile(XmlNode node, CloudProviderWebDav service)
            : base()
        {
            _Parent = null;

            CloudProvider = service;
            LoadFromXml(node);
        }

        public override string FullPath
        {
            get
            {
                // Builds the parent folder from Parent_Id on first use and keeps it in _Parent, so
                // even a file created without a parent gets a full path.
                if (_Parent == null && Parent_Id != null)
                {
                    _Parent = new WebDavFolder(Parent_Id, ((CloudProviderWebDav)CloudProvider));
                }

                if (_Parent != null)
                {
                    // Example: a parent whose FullPath is "/docs" and a Name of "a.txt" give
                    // "/docs/a.txt".
                    return _Parent.FullPath + "/" + Name;
                }

                // With no parent, the root name "/" maps to an empty path and any other name
                // stands alone.
                if (Name != "/")
                {
                    return Name;
                }

                return "";
            }
        }

        protected virtual void LoadFromXml(XmlNode node)
        {
            // Binding "d" to the DAV: namespace lets the XPath queries below match the elements
            // whatever prefix the server used.
            var nsmgr = new XmlNamespaceManager(node.OwnerDocument.NameTable);
            nsmgr.AddNamespace("d", "DAV:");

            var href = node.SelectSingleNode("d:href", nsmgr);
            // The href element must exist, or reading InnerText on the null node throws; Id is the
            // provider's conversion of its text.
            Id = ((CloudProviderWebDav)CloudProvider).GetIdFromHref(href.InnerText);

            if (Id == "/")
            {
                Parent_Id = null;
            }
            else
            {
                // Parent_Id is the Id cut at its last "/", so "/docs/a.txt" gives "/docs" and
                // "/a.txt" gives an empty string. An Id with no "/" makes LastIndexOf return -1,
                // and Substring then throws.
                Parent_Id = Id.Substring(0, Id.LastIndexOf("/"));
            }

            var displayProperty = node.SelectSingleNode(".//d:displayname", nsmgr);

            // The display name wins only when the provider does not force names from the Id and
            // the server returned a non-empty displayname.
            if (!((CloudProviderWebDav)CloudProvider).UseIdForName && displayProperty != null && !String.IsNullOrEmpty(displayProperty.InnerText))
            {
                Name = displayProperty.InnerText;
            }
            else
            {
                var path = Id;
                // A trailing "/" is dropped first so the last segment is not empty; for example,
                // "/docs/sub/" gives "/docs/sub" and then the Name "sub".
                if (path.EndsWith("/")) path = path.Substring(0, path.Length - 1);

                if (path.Contains("/"))
                {
                    Name = path.Substring(path.LastIndexOf('/') + 1);
                }
                else
                {
                    Name = path;
                }
                // The href is URL-encoded, so a name taken from it is decoded; the display name is plain text.
                Name = System.Web.HttpUtility.UrlDecode(Name);
            }

            var size = node.SelectSingleNode(".//d:getcontentlength", nsmgr);
            if (size != null)
            {
                long tempSize;
                // Text that does not parse leaves tempSize at 0, so Size becomes 0 rather than
                // failing; a missing element leaves Size unchanged.
                Int64.TryParse(size.InnerText, out tempSize);
                Size = tempSize;
            }

            var date = node.SelectSingleNode(".//d:getlastmodified", nsmgr);

            // creationdate is the fallback when the server sends no getlastmodified.
            if (date == null)
            {
                date = node.SelectSingleNode(".//d:creationdate", nsmgr);
            }

            DateTime time;
            // RoundtripKind carries a UTC or offset marker in the text into the DateTime's Kind.
            // If both elements are missing or the text does not parse, time stays
            // DateTime.MinValue.
            DateTime.TryParse(date != null ? date.InnerText : null, null, System.Globalization.DateTimeStyles.RoundtripKind, out time);

            // The single parsed value serves as both the created and the updated time.
            CreatedTime = time;
            UpdatedTime = time;
        }

        public override CloudResult Rename(string newName)
        {
            // Without a parent object the rename is refused by returning false, before any request
            // is sent.
            if (_Parent == null)
            {
                return false;
            }

            using (var http = ((CloudProviderWebDav)CloudProvider).CreateWebClient())
            {
                try
                {
                    // Only the new name is escaped, and the folder part of the Id is kept; for
                    // example, Id "/docs/a.txt" with "b c.txt" gives "/docs/b%20c.txt".
                    string target = Id.Substring(0, Id.LastIndexOf("/")) + "/" + Uri.EscapeUriString(newName);

                    string destinationServer;
                    // Destination is either the account server with its trailing "/" dropped, or
                    // the base path from GetDestinationBase.
                    if (((CloudProviderWebDav)CloudProvider).FullDestination)
                    {
                        var server = ((CloudProviderWebDav)CloudProvider).Server;
                        // Trimming prevents a doubled "/" when target begins with "/".
                        if (server.EndsWith("/")) server = server.Substring(0, server.Length - 1);
                        destinationServer = server + target;
                    }
                    else
                    {
                        destinationServer = ((CloudProviderWebDav)CloudProvider).GetDestinationBase() + target;
                    }

                    // Turning off Expect: 100-continue makes the request send its body at once
                    // instead of waiting for an interim reply; this is a process-wide
                    // ServicePointManager setting.
                    ServicePointManager.Expect100Continue = false;

                    http.Credentials = ((CloudProviderWebDav)CloudProvider).GetCredentials();
                    http.Headers.Add("Destination", destinationServer);
                    http.Headers.Add("Accept", "*/*");
                    // Overwrite "T" lets the move replace an item that already exists at the
                    // destination.
                    http.Headers.Add("Overwrite", "T");
                    // The source URL joins Server and Id directly, unlike the Destination header,
                    // which trims the server's trailing "/".
                    http.UploadString(((CloudProviderWebDav)CloudProvider).Server + Id, "MOVE", "");

                    // Local state changes only after UploadString returns without throwing.
                    Name = newName;
                    Id = target;

                    return true;
                }
                catch (WebException ex)
                {
                    // A 400 while using the GetDestinationBase form switches the provider to full
                    // server destinations for all later calls and retries once. With the flag now
                    // true, a second 400 ends in an error result.
                    if (ex.Message.Contains("400") && !((CloudProviderWebDav)CloudProvider).FullDestination)
                    {
                        ((CloudProviderWebDav)CloudProvider).FullDestination = true;
                        return Rename(newName);
                        
                    }

                    return new CloudResultError(ex.Message);
                }
                catch (Exception ex)
                {
                    return new CloudResultError(ex.Message);
                }
            }
        }

        public override bool Touch(DateTime created, DateTime modified)
        {

            using (var http = ((CloudProviderWebDav)CloudProvider).CreateWebClient())
            {
                try
                {
                    // The value sent is whole seconds since the Unix epoch, computed from
                    // UpdatedTime; one day after the epoch gives 86400.
                    DateTime dtUTC = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    TimeSpan tsDate = UpdatedTime - dtUTC;
                    long dateTime = Convert.ToInt64(tsDate.TotalSeconds);

                    ServicePointManager.Expect100Continue = false;

                    http.Credentials = ((CloudProviderWebDav)CloudProvider).GetCredentials();
                    // Depth 0 limits the PROPPATCH to this single resource.
                    http.Headers.Add("Depth", "0");
                    http.Headers.Add("Accept", "*/*");
                    string request =
                        "<D:propertyupdate xmlns:D=\"DAV:\">\r\n" +
                        "  <D:set>\r\n" +
                        "   <D:prop>\r\n" +
                        "    <DAV:lastmodified xmlns=\"http://webdav.org/cadaver/custom-properties/\">"  + dateTime.ToString() +  "</DAV:lastmodified>\r\n" +
                        "   </D:prop>\r\n" +
                        " </D:set>\r\n" +
                        "</D:propertyupdate>";
                    string strResult = http.UploadString(((CloudProviderWebDav)CloudProvider).Server + Id, "PROPPATCH", request);

                    // A null XmlResolver stops the parser from fetching external resources named
                    // in the reply.
                    XmlDocument result = new XmlDocument()
                    {
                        XmlResolver = null
                    };

                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(result.NameTable);
                    nsmgr.AddNamespace("d", "DAV:");
                    result.LoadXml(strResult);
                    // If the reply has no d:prop element, SelectSingleNode returns null and this
                    // line throws, which the catch turns into false.
                    var fail = result.SelectSingleNode(".//d:prop", nsmgr).InnerText;

                    return true;
                }
                catch
                {
                    // Any network, parse or missing-element error reports the touch as failed.
                    return false;
                }
            }
        }

        public override CloudResult Delete()
        {
            // As with Rename and Move, a file without a parent object is not deleted.
            if (_Parent == null)
            {
                return false;
            }

            using (var http = ((CloudProviderWebDav)CloudProvider).CreateWebClient())
            {
                try
                {
                    ServicePointManager.Expect100Continue = false;

                    http.Credentials = ((CloudProviderWebDav)CloudProvider).GetCredentials();
                    http.Headers.Add("Accept", "*/*");
                    http.UploadString(((CloudProviderWebDav)CloudProvider).Server + Id, "DELETE", "");

                    // The file leaves the parent's cached list only after the server accepted the
                    // DELETE; a null list is skipped.
                    if (_Parent != null && _Parent.Files != null)
                    {
                        _Parent.Files.Remove(this);
                    }

                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        public override CloudResult Move(ICloudFolder folder)
        {
            if (_Parent == null)
            {
                return false;
            }

            // Moving into the folder returned by Parent sends nothing and returns false.
            if (folder == Parent)
            {
                return false;
            }

            using (var http = ((CloudProviderWebDav)CloudProvider).CreateWebClient())
            {
                try
                {
                    // The escaped name is appended to the folder Id with no separator added; for
                    // example, folder Id "/docs/" and Name "a b.txt" give "/docs/a%20b.txt".
                    string target = folder.Id + Uri.EscapeUriString(Name);

                    string destinationServer;
                    if (((CloudProviderWebDav)CloudProvider).FullDestination)
                    {
                        var z = ((CloudProviderWebDav)CloudProvider).Server;

                        if (z.EndsWith("/")) z = z.Substring(0, z.Length - 1);

                        destinationServer = z + target;
                    }
                    else
                    {
                        destinationServer = ((CloudProviderWebDav)CloudProvider).GetDestinationBase() + target;
                    }

                    ServicePointManager.Expect100Continue = false;

                    http.Credentials = ((CloudProviderWebDav)CloudProvider).GetCredentials();
                    http.Headers.Add("Destination", destinationServer);
                    http.Headers.Add("Accept", "*/*");
                    http.Headers.Add("Overwrite", "T");
                    http.UploadString(((CloudProviderWebDav)CloudProvider).Server + Id, "MOVE", "");

                    // After a successful MOVE, Id takes the new path. The file then leaves the old
                    // parent's list and joins the new folder's list when that list is non-null.
                    Id = target;

                    if (_Parent != null && _Parent.Files != null)
                    {
                        _Parent.Files.Remove(this);
                    }

                    _Parent = folder;
                    Parent_Id = folder.Id;

                    if (folder.Files != null)
                    {
                        folder.Files.Add(this);
                    }

                    return true;
                }
                catch (WebException ex)
                {
                    // This is the same one-time switch to full destinations and retry as in
                    // Rename.
                    if (ex.Message.Contains("400") && !((CloudProviderWebDav)CloudProvider).FullDestination)
                    {
                        ((CloudProviderWebDav)CloudProvider).FullDestination = true;
                        return Move(folder);

                    }

                    return new CloudResultError(ex.Message);
                }
                catch (Exception ex2)
                {
                    return new CloudResultError(ex2.Message);
                }
            }
        }

        public override CloudResult Copy(ICloudFolder destination)
        {
            try
            {
                // A copy needs a parent object and a destination other than the current Parent; if
                // either check fails it returns false.
                if (_Parent == null || destination == Parent)
                {
                    return false;
                }

                using (var http = ((CloudProviderWebDav)CloudProvider).CreateWebClient())
                {
                    string destinationServer = destination.Id + Uri.EscapeUriString(Name);

                    // The Destination header uses the same two bases as Rename and Move; only the
                    // branch order is reversed here.
                    if (!((CloudProviderWebDav)CloudProvider).FullDestination)
                    {
                        destinationServer = ((CloudProviderWebDav)CloudProvider).GetDestinationBase() + destinationServer;
                    }
                    else
                    {
                        var z = ((CloudProviderWebDav)CloudProvider).Server;
                        if (z.EndsWith("/")) z = z.Substring(0, z.Length - 1);
                        destinationServer = z + destinationServer;
                    }

                    ServicePointManager.Expect100Continue = false;

                    http.Credentials = ((CloudProviderWebDav)CloudProvider).GetCredentials();
                    http.Headers.Add("Destination", destinationServer);
                    http.Headers.Add("Accept", "*/*");
                    http.Headers.Add("Overwrite", "T");
                    http.UploadString(((CloudProviderWebDav)CloudProvider).Server + Id, "COPY", "");

                    // This object stays in its own folder, and the destination learns about the
                    // new copy only through Refresh.
                    destination.Refresh();

                    return true;
                }

            }
            catch (WebException ex)
            {
                // The retry sits in the outer catch, so it runs after the first WebClient was
                // disposed, and the recursive call creates its own client.
                if (ex.Message.Contains("400") && !((CloudProviderWebDav)CloudProvider).FullDestination)
                {
                    ((CloudProviderWebDav)CloudProvider).FullDestination = true;
                    return Copy(destination);
                }
                ex.ReadWebResult();
                return new CloudResultError(ex.Message);
            }
            catch (Exception ex2)
            {
                return new CloudResultError(ex2.Message);
            }
        }

        public override IDownloader CreateDownloader(ref string error)
        {
            // The error argument is left untouched, and every call creates a new WebDavDownloader
            // for this file.
            return new WebDavDownloader(this);
        }

        public override byte[] GetThumbnail()
        {
            if (_thumbnail == null)
            {
                _thumbnail = ((CloudProviderWebDav)CloudProvider).GetThumbnail(this);
            }

            return _thumbnail;
        }

        public override void OpenInWebBrowser()
        {
        }

        /// <summary>
        /// As the part's own copy of this member (src/CloudWebDav/WebDavFile.cs): no URL. This copy
        /// handed Server + Id with the credentials to the program's local streaming relay, which the
        /// program's build does not hold.
        /// </summary>
        public override string GetDownloadUrl()
        {
            return "";
        }

        public override string GetShareLink()
        {
            // The share link comes entirely from the provider, which receives this file object.
            return ((CloudProviderWebDav)CloudProvider).GetSharedLink(this);

        }


        /// <summary>
        /// Rebuilds Id and Parent_Id from the parent after it moved or was renamed.
        /// </summary>
        internal void UpdateIdFromParent()
        {
            // This reads Parent rather than _Parent. Name is appended unescaped and with no
            // separator, so parent Id "/new/" and Name "a b.txt" give "/new/a b.txt".
            Parent_Id = Parent.Id;
            Id = Parent.Id + Name;
        }
    }
}
