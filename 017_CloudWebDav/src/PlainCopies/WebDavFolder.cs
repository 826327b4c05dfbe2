/*
 * Represents one WebDAV collection as a folder node: its children are loaded by a Depth 1
 * PROPFIND, and folder operations are sent as MKCOL, MOVE, COPY and DELETE requests. Every request
 * goes through the account object in CloudProvider, which supplies the web client, credentials,
 * server root and a shared FullDestination flag. Ids are server paths ending in "/". LoadFromXml
 * derives Id, Parent_Id, name, size and dates from one d:response element, and Refresh uses it
 * both for this folder and for each child. After a rename or move, UpdatePaths rewrites the ids of
 * the whole loaded subtree from the parent down.
 */
using CloudClient.Export;
using CloudClient.Model;
using CloudWebDav;
using CloudWebDav.Upload;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;

namespace CloudWebDavItems
{
    class WebDavFolder : ICloudFolder
    {
        /// <summary>
        /// Label added to the display name when this folder turns out to be a root; only the first
        /// constructor sets it.
        /// </summary>
        string _rootLabel;
       
        /// <summary>
        /// Builds a root entry for a fixed path without contacting the server; rootLabel is appended to
        /// the display name in brackets when the node is parsed later.
        /// </summary>
        public WebDavFolder(string id, string rootLabel, CloudProviderWebDav provider)
        {
            _Parent = null;
            CloudProvider = provider;
            Id = id;
            _rootLabel = rootLabel;
            Name = "";
        }

        /// <summary>
        /// Loads the name, dates and children at once through Refresh, so building one costs a
        /// PROPFIND request.
        /// </summary>
        public WebDavFolder(string id, CloudProviderWebDav provider)
        {
            _Parent = null;
            CloudProvider = provider;
            Id = id;
            Refresh();
        }

        /// <summary>
        /// Builds a child folder from one d:response element; the parent must be a
        /// WebDavFolder because its account object is reused.
        /// </summary>
        public WebDavFolder(XmlNode node, ICloudFolder parent)
        {
            _Parent = parent;
            Parent_Id = parent.Id;
            CloudProvider = parent.CloudProvider;
            LoadFromXml(node);
        }

        /// <summary>
        /// Parses a top-level entry with no parent object; if its Parent_Id is set, FullPath later
        /// builds the parent from that id.
        /// </summary>
        public WebDavFolder(XmlNode node, CloudProviderWebDav provider)
        {
            _Parent = null;
            CloudProvider = provider;
            LoadFromXml(node);
        }

        public override string FullPath
        {
            get
            {
                // A folder parsed without a parent object gets one built lazily from Parent_Id;
                // that constructor runs Refresh, so each missing ancestor costs a request the
                // first time the path is read.
                if (_Parent == null)
                {
                    if (Parent_Id != null)
                    {
                        _Parent = new WebDavFolder(Parent_Id, ((CloudProviderWebDav)CloudProvider));
                    }
                }

                if (_Parent != null)
                {
                    return _Parent.FullPath + "/" + Name;
                }

                // A root named "/" contributes nothing, so its child "docs" yields "/docs" and not
                // "//docs".
                if (Name == "/")
                {
                    return "";
                }

                return Name;
            }
        }

        private void LoadFromXml(XmlNode node)
        {
            XmlNamespaceManager manager = new XmlNamespaceManager(node.OwnerDocument.NameTable);
            manager.AddNamespace("d", "DAV:");

            XmlNode href = node.SelectSingleNode("d:href", manager);
            // Ids come from the href through the provider's GetIdFromHref, and after the next step
            // they always end in "/".
            string href_text = ((CloudProviderWebDav)CloudProvider).GetIdFromHref(href.InnerText); 
            Id = href_text;

            if (!Id.EndsWith("/"))
            {
                Id += "/";
            }

            // Parent_Id is Id without its last segment: "/a/b/" gives "/a/", "/a/" gives "/", and
            // "/" has none. An Id like "x/" with no other slash gives an empty Parent_Id, which is
            // treated as a root below.
            if (Id == "/")
            {
                Parent_Id = null;
            }
            else
            {
                string asName = Id;
                if (Id.EndsWith("/"))
                {
                    asName = Id.Substring(0, Id.Length - 1);
                }

                Parent_Id = asName.Substring(0, asName.LastIndexOf("/") + 1);
            }

            XmlNode name = node.SelectSingleNode(".//d:displayname", manager);
            // The server's display name is used unless the account sets UseIdForName or the
            // element is missing or empty; otherwise the last Id segment is URL-decoded, e.g.
            // "/a/My%20Docs/" gives "My Docs".
            if (!((CloudProviderWebDav)CloudProvider).UseIdForName && name != null && !String.IsNullOrEmpty(name.InnerText))
            {
                Name = name.InnerText;
                if (Name.StartsWith("/"))
                {
                    Name = Name.Substring(1);
                }
            }
            else
            {
                string asName = Id;
                if (Id.EndsWith("/"))
                {
                    asName = Id.Substring(0, Id.Length - 1);
                }

                if (!asName.Contains("/"))
                {
                    Name = asName;
                }
                else
                {
                    Name = asName.Substring(asName.LastIndexOf('/') + 1);
                }

                Name = HttpUtility.UrlDecode(Name);
            }

            XmlNode length = node.SelectSingleNode(".//d:getcontentlength", manager);
            if (length != null)
            {
                long lengthLong;
                // A value that does not parse leaves Size at 0.
                long.TryParse(length.InnerText, out lengthLong);
                Size = lengthLong;
            }

            XmlNode lastModified = node.SelectSingleNode(".//d:getlastmodified", manager);
            // Entries without a modified date fall back to the creation date; both timestamps get
            // the same value, and an unparsable date becomes DateTime.MinValue.
            if (lastModified == null)
            {
                lastModified = node.SelectSingleNode(".//d:creationdate", manager);
            }

            if (lastModified != null)
            {
                DateTime date;
                DateTime.TryParse(lastModified.InnerText, null, DateTimeStyles.RoundtripKind, out date);
                CreatedTime = date;
                UpdatedTime = date;
            }

            // Roots get a display name: the stored label in brackets, or else the name of the
            // provider's matching root folder. Name was reassigned above, so parsing the same
            // entry again never stacks labels.
            if (Parent_Id == null || Parent_Id.Length == 0)
            {
                if (_rootLabel != null)
                {
                    Name = Name + " [" + _rootLabel + "]";
                }
                else
                {
                    ICloudFolder parent = ((CloudProviderWebDav)CloudProvider).FindRootFolder(Id);
                    if (parent != null)
                    {
                        Name = parent.Name;
                    }
                }
            }
        }

        public override bool Refresh()
        {
            try
            {
                // This is a process-wide ServicePointManager setting, not a per-client one.
                ServicePointManager.Expect100Continue = false;

                using (WebClient client = ((CloudProviderWebDav)CloudProvider).CreateWebClient())
                {
                    client.Credentials = ((CloudProviderWebDav)CloudProvider).GetCredentials();
                    // Depth 1 asks for this collection and its direct children only, not deeper
                    // levels.
                    client.Headers.Add("Depth", "1");
                    client.Headers.Add("Accept", "*/*");

                    string response;

                    // The lock is held for the whole request and parse, so two refreshes of one
                    // folder, or a refresh and CreateUploader, do not interleave.
                    lock (this)
                    {
                        client.Encoding = Encoding.UTF8;
                        response = client.UploadString(((CloudProviderWebDav)CloudProvider).Server + Id, "PROPFIND", "");

                        List<ICloudFile> files = new List<ICloudFile>();
                        List<ICloudFolder> directories = new List<ICloudFolder>();

                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.XmlResolver = null;

                        var manager = new XmlNamespaceManager(xmlDocument.NameTable);
                        manager.AddNamespace("d", "DAV:");

                        xmlDocument.LoadXml(response);
                        XmlNodeList elemList = xmlDocument.SelectNodes("//d:response", manager);
                        foreach (XmlNode elem in elemList)
                        {
                            var node = elem.SelectSingleNode("d:href", manager);
                            // The entry for this folder itself, matched with or without its
                            // trailing slash, updates this object's own fields and does not become
                            // a child.
                            if (Id == ((CloudProviderWebDav)CloudProvider).GetIdFromHref(node.InnerText) || Id == (((CloudProviderWebDav)CloudProvider).GetIdFromHref(node.InnerText) + "/"))
                            {
                                LoadFromXml(elem);
                                continue;
                            }

                            var resourceType = elem.SelectSingleNode(".//d:resourcetype", manager);
                            // A resourcetype whose inner XML mentions "collection" marks a folder;
                            // anything else, including a missing resourcetype, is a file. Entries
                            // the provider judges hidden are skipped.
                            if (resourceType != null && resourceType.InnerXml.Contains("collection"))
                            {
                                WebDavFolder directory = new WebDavFolder(elem, this);
                                if (!((CloudProviderWebDav)CloudProvider).IsHidden(directory))
                                {
                                    directories.Add(directory);
                                }
                            }
                            else
                            {
                                WebDavFile file = new WebDavFile(elem, this);
                                if (!((CloudProviderWebDav)CloudProvider).IsHidden(file))
                                {
                                    files.Add(file);
                                }
                            }
                        }

                        // The children are replaced only after the whole reply has been parsed, so
                        // a failure partway leaves the previous lists in place.
                        SetSubDirectories(directories);
                        SetFiles(files);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Instance.DoLog(Log.LogImportance.Status, "Error refreshing Webdav folder " + (Name ?? "") + " " + e.Message);
                return new CloudResultError(e.Message);
            }

            return true;
        }

        /// <summary>
        /// Rebuilds Id from the parent's Id and the escaped Name, then repeats down through every
        /// loaded child; e.g. parent "/a/" and Name "x y" give "/a/x%20y/". It reads Parent first,
        /// so callers set the new parent before calling it.
        /// </summary>
        internal void UpdatePaths()
        {
            Parent_Id = Parent.Id;
            Id = Parent.Id + Uri.EscapeUriString(Name) + "/";

            // Unloaded child lists are null and are skipped, so only the part of the tree already
            // in memory is updated.
            if (Files != null)
            {
                foreach (var file in Files)
                {
                    ((WebDavFile)file).UpdateIdFromParent();
                }
            }

            if (SubDirectories != null)
            {
                foreach (var directory in SubDirectories)
                {
                    ((WebDavFolder)directory).UpdatePaths();
                }
            }
        }

        public override CloudResult Rename(string newName)
        {
            // A folder without a parent object counts as a root and is never renamed.
            if (_Parent == null)
            {
                return false;
            }

            using (WebClient client = ((CloudProviderWebDav)CloudProvider).CreateWebClient())
            {
                try
                {
                    // The last segment of Id is replaced by the escaped new name: "/a/old/" gives
                    // "/a/new", with no trailing slash.
                    string destination = Id.Remove(Id.Length - 1);
                    destination = destination.Substring(0, destination.LastIndexOf("/")) + "/" + Uri.EscapeUriString(newName);

                    string dest;
                    // The Destination header is built either from the base path from GetDestinationBase or
                    // from Server with its trailing slash removed, depending on the account's
                    // flag.
                    if (!((CloudProviderWebDav)CloudProvider).FullDestination)
                    {
                        dest = ((CloudProviderWebDav)CloudProvider).GetDestinationBase() + destination;
                    }
                    else
                    {
                        string root = ((CloudProviderWebDav)CloudProvider).Server;
                        if (root.EndsWith("/"))
                        {
                            root = root.Substring(0, root.Length - 1);
                        }

                        dest = root + destination;
                    }

                    // Overwrite T lets the MOVE replace an existing item at the destination.
                    ServicePointManager.Expect100Continue = false;
                    client.Credentials = ((CloudProviderWebDav)CloudProvider).GetCredentials();
                    client.Headers.Add("Destination", dest);
                    client.Headers.Add("Accept", "*/*");
                    client.Headers.Add("Overwrite", "T");
                    client.UploadString(((CloudProviderWebDav)CloudProvider).Server + Id, "MOVE", "");

                    Name = newName;
                    // Id is set here, but UpdatePaths rebuilds it from the parent and the new Name
                    // and then fixes every loaded descendant.
                    Id = destination + "/";
                    UpdatePaths();
                    return true;
                }
                catch (WebException e)
                {
                    // A WebException whose message contains "400", while the shared flag is off,
                    // switches the whole account to full Destination URLs and tries once more; a
                    // second failure returns the error because the flag is then set.
                    if (e.Message.Contains("400") && !((CloudProviderWebDav)CloudProvider).FullDestination)
                    {
                        ((CloudProviderWebDav)CloudProvider).FullDestination = true;
                        return Rename(newName);
                    }

                    return new CloudResultError(e.Message);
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
            {
                return false;
            }

            // Moving into the current parent is refused with false.
            if (target == Parent)
            {
                return false;
            }

            using (WebClient client = ((CloudProviderWebDav)CloudProvider).CreateWebClient())
            {
                try
                {
                    // The new path is the target's Id plus the escaped Name, without a trailing
                    // slash; UpdatePaths adds the slash after the parent links change.
                    string destination = target.Id + Uri.EscapeUriString(Name);

                    string dest;

                    if (((CloudProviderWebDav)CloudProvider).FullDestination)
                    {
                        string root = ((CloudProviderWebDav)CloudProvider).Server;
                        if (root.EndsWith("/"))
                        {
                            root = root.Substring(0, root.Length - 1);
                        }

                        dest = root + destination;
                    }
                    else
                    {
                        dest = ((CloudProviderWebDav)CloudProvider).GetDestinationBase() + destination;
                    }

                    ServicePointManager.Expect100Continue = false;
                    client.Credentials = ((CloudProviderWebDav)CloudProvider).GetCredentials();
                    client.Headers.Add("Destination", dest);
                    client.Headers.Add("Accept", "*/*");
                    client.Headers.Add("Overwrite", "T");
                    client.UploadString(((CloudProviderWebDav)CloudProvider).Server + Id, "MOVE", "");

                    Id = destination;

                    // The loaded child lists on both sides are updated in place, so neither parent
                    // needs a refresh to show the move.
                    if (_Parent != null && _Parent.SubDirectories != null)
                    {
                        _Parent.SubDirectories.Remove(this);
                    }

                    _Parent = target;

                    Parent_Id = target.Id;

                    if (target.SubDirectories != null)
                    {
                        target.SubDirectories.Add(this);
                    }

                    UpdatePaths();

                    return true;
                }
                catch (WebException e)
                {
                    if (e.Message.Contains("400") && !((CloudProviderWebDav)CloudProvider).FullDestination)
                    {
                        ((CloudProviderWebDav)CloudProvider).FullDestination = true;
                        return Move(target);
                    }

                    return new CloudResultError(e.Message);
                }
                catch (Exception e)
                {
                    return new CloudResultError(e.Message);
                }
            }
        }

        public override CloudResult CreateSubfolder(string name)
        {
            // An existing child found by GetSubfolderByName counts as success, and no request is
            // sent.
            if (GetSubfolderByName(name) != null)
            {
                return true;
            }

            using (WebClient client = ((CloudProviderWebDav)CloudProvider).CreateWebClient())
            {
                try
                {
                    string destination = Id + Uri.EscapeUriString(name);

                    ServicePointManager.Expect100Continue = false;
                    client.Credentials = ((CloudProviderWebDav)CloudProvider).GetCredentials();
                    client.Headers.Add("Accept", "*/*");
                    client.UploadString(((CloudProviderWebDav)CloudProvider).Server + destination, "MKCOL", "");

                    // Refresh reloads this folder so the new child appears in SubDirectories; its
                    // result is not checked.
                    Refresh();

                    return true;
                }
                catch
                {
                    // Every failure, including a server refusal, comes back as plain false with no
                    // message.
                    return false;
                }
            }
        }

        public override CloudResult Delete()
        {
            if (_Parent == null)
            {
                return false;
            }

            using (WebClient client = ((CloudProviderWebDav)CloudProvider).CreateWebClient())
            {
                try
                {
                    ServicePointManager.Expect100Continue = false;
                    client.Credentials = ((CloudProviderWebDav)CloudProvider).GetCredentials();
                    client.Headers.Add("Accept", "*/*");
                    client.UploadString(((CloudProviderWebDav)CloudProvider).Server + Id, "DELETE", "");

                    // Only the parent's loaded folder list is updated; nothing is fetched again.
                    if (_Parent != null && _Parent.SubDirectories != null)
                    {
                        _Parent.SubDirectories.Remove(this);
                    }

                    return true;
                }
                catch (Exception e)
                {
                    return new CloudResultError(e.Message);
                }
            }

        }

        public override CloudResult Copy(ICloudFolder destination)
        {
            try
            {
                // Both child lists must be loaded before copying; a failed Refresh stops the copy.
                if (Files == null || SubDirectories == null)
                {
                    if (!Refresh())
                    {
                        return false;
                    }
                }

                using (WebClient client = ((CloudProviderWebDav)CloudProvider).CreateWebClient())
                {
                    // The copy goes to the target's Id plus the escaped Name, and Overwrite T
                    // replaces anything already there.
                    string dest = destination.Id + Uri.EscapeUriString(Name);

                    if (!((CloudProviderWebDav)CloudProvider).FullDestination)
                    {
                        dest = ((CloudProviderWebDav)CloudProvider).GetDestinationBase() + dest;
                    }
                    else
                    {
                        string root = ((CloudProviderWebDav)CloudProvider).Server;
                        if (root.EndsWith("/"))
                        {
                            root = root.Substring(0, root.Length - 1);
                        }

                        dest = root + dest;
                    }

                    ServicePointManager.Expect100Continue = false;
                    client.Credentials = ((CloudProviderWebDav)CloudProvider).GetCredentials();
                    client.Headers.Add("Destination", dest);
                    client.Headers.Add("Accept", "*/*");
                    client.Headers.Add("Overwrite", "T");
                    string source = ((CloudProviderWebDav)CloudProvider).Server + Id;
                    client.UploadString(source, "COPY", "");

                    // The destination is refreshed so the copy shows among its children; this
                    // folder's own lists stay as they were.
                    destination.Refresh();

                    return true;

                }
            }
            catch (WebException e)
            {
                // The same single retry with full Destination URLs as in Rename and Move.
                if (e.Message.Contains("400") && !((CloudProviderWebDav)CloudProvider).FullDestination)
                {
                    ((CloudProviderWebDav)CloudProvider).FullDestination = true;
                    return Copy(destination);
                }

                return new CloudResultError(e.Message);
            }
            catch (Exception e)
            {
                return new CloudResultError(e.Message);

            }
}

        public override IUploader CreateUploader(Stream stream, string name, long size, DateTime created, DateTime modified, string extra = "")
        {
            lock (this)
            {
	            // The file list must be loaded before an uploader is made; if Refresh fails, null
	            // is returned instead.
	            if (Files == null && !Refresh())
	            {
	                return null;
	            }
            }

            // The uploader is created outside the lock, so only the list check is serialized with
            // Refresh.
            return new WebDavUploader(this, stream, name, size, created, modified);
        }
        public override void OpenInWebBrowser()
        {

        }

        public override string GetShareLink()
        {
            // Share links come from the provider, which is passed this folder.
            return ((CloudProviderWebDav)CloudProvider).GetSharedLink(this);
        }
    }
}
