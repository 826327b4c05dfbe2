using AirExplorer.Items;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using AirExplorer.Services;
using AirExplorer.Classes;
using AirExplorer.Dictionaries;
using AirExplorer.Licensing;
using Renci.Consumers;
using Renci.Schemes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;

namespace AirExplorer.Resolver
{
    /// <summary>
    /// A WebDAV folder (collection) in the account tree; Id is the server-relative path and always
    /// ends with "/" once built from a PROPFIND response.
    /// </summary>
    class TaskListenerResolver : AccountTokenList
    {
        string methodAttribute;
       
        /// <summary>
        /// Builds a root entry for a fixed path without contacting the server; cust is appended to
        /// the display name in brackets when the node is parsed later.
        /// </summary>
        public TaskListenerResolver(string def, string cust, AttrAttributeService tag)
        {
            _ServiceCode = null;
            EnableMap(tag);
            Id = def;
            methodAttribute = cust;
            Name = "";
        }

        /// <summary>
        /// Builds a folder from a path and lists it right away with a PROPFIND, so the constructor
        /// blocks on the network.
        /// </summary>
        public TaskListenerResolver(string last, AttrAttributeService map)
        {
            _ServiceCode = null;
            EnableMap(map);
            Id = last;
            Refresh();
        }

        /// <summary>
        /// Builds a child folder from one d:response element; the parent must be a
        /// TaskListenerResolver because its account object is reused.
        /// </summary>
        public TaskListenerResolver(XmlNode res, AccountTokenList connection)
        {
            _ServiceCode = connection;
            CalculateMap(connection.Id);
            EnableMap(((TaskListenerResolver)connection).SetupMap());
            ValidateWrapper(res);
        }

        public TaskListenerResolver(XmlNode init, AttrAttributeService token)
        {
            _ServiceCode = null;
            EnableMap(token);
            ValidateWrapper(init);
        }

        /// <summary>
        /// Builds the display path by walking up through parents and joining their names with "/".
        /// A root named "/" gives "" so children do not start with a doubled slash.
        /// </summary>
        public override string OrderBatchCreator()
        {
            if (_ServiceCode == null)
            {
                // A folder made without a parent object rebuilds one from the stored parent path,
                // so it may make a network listing.
                if (AwakeMap() != null)
                {
                    _ServiceCode = new TaskListenerResolver(AwakeMap(), SetupMap());
                }
            }

            if (_ServiceCode != null)
            {
                return _ServiceCode.OrderBatchCreator() + "/" + Name;
            }

            if (Name == "/")
            {
                return "";
            }

            return Name;
        }

        /// <summary>
        /// Fills Id, parent path, name, size and date from one PROPFIND d:response element. The
        /// element must contain d:href.
        /// </summary>
        private void ValidateWrapper(XmlNode key)
        {
            XmlNamespaceManager manager = new XmlNamespaceManager(key.OwnerDocument.NameTable);
            manager.AddNamespace("d", "DAV:");

            XmlNode href = key.SelectSingleNode("d:href", manager);
            string href_text = SetupMap().PostWrapper(href.InnerText); 
            Id = href_text;

            // Collections are keyed with a trailing slash so that Id == parent Id + name + "/"
            // holds everywhere, e.g. "/dav/a/b/".
            if (!Id.EndsWith("/"))
            {
                Id += "/";
            }

            if (Id == "/")
            {
                CalculateMap(null);
            }
            else
            {
                // Strips the trailing slash and cuts after the last "/": "/dav/a/b/" gives the
                // parent path "/dav/a/".
                string asName = Id;
                if (Id.EndsWith("/"))
                {
                    asName = Id.Substring(0, Id.Length - 1);
                }

                CalculateMap(asName.Substring(0, asName.LastIndexOf("/") + 1));
            }

            XmlNode name = key.SelectSingleNode(".//d:displayname", manager);
            // Uses displayname only when the account allows it; otherwise the name is the last
            // path segment, URL-decoded, e.g. "/dav/My%20Docs/" gives "My Docs".
            if (!SetupMap().AddWrapper() && name != null && !String.IsNullOrEmpty(name.InnerText))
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

            XmlNode length = key.SelectSingleNode(".//d:getcontentlength", manager);
            if (length != null)
            {
                long lengthLong;
                // A size that does not parse is kept as 0 rather than failing the whole entry.
                long.TryParse(length.InnerText, out lengthLong);
                Size = lengthLong;
            }

            XmlNode lastModified = key.SelectSingleNode(".//d:getlastmodified", manager);
            // Some servers leave out getlastmodified; creationdate is used instead.
            if (lastModified == null)
            {
                lastModified = key.SelectSingleNode(".//d:creationdate", manager);
            }

            if (lastModified != null)
            {
                DateTime date;
                // When the date does not parse, DateTime.MinValue is stored.
                DateTime.TryParse(lastModified.InnerText, null, DateTimeStyles.RoundtripKind, out date);
                RemoveMock(date);
                CheckMock(date);
            }

            // Only for a top-level entry: a bracket label is added, or the name is taken from the
            // account's own entry for this Id.
            if (AwakeMap() == null || AwakeMap().Length == 0)
            {
                if (methodAttribute != null)
                {
                    Name = Name + " [" + methodAttribute + "]";
                }
                else
                {
                    AccountTokenList parent = SetupMap().ManageWrapper(Id);
                    if (parent != null)
                    {
                        Name = parent.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Lists the folder with PROPFIND Depth 1 and replaces the child lists. Any failure is
        /// logged and returned as an error result, not thrown.
        /// </summary>
        public override ServerModelConsumer Refresh()
        {
            try
            {
                // Turns off the 100-continue handshake before each request, because some WebDAV
                // servers reject it.
                ServicePointManager.Expect100Continue = false;

                using (WebClient client = SetupMap().StartWrapper())
                {
                    client.Credentials = SetupMap().TestWrapper();
                    client.Headers.Add("Depth", "1");
                    client.Headers.Add("Accept", "*/*");

                    string response;

                    // Serialises listings of the same folder so that the child lists are not
                    // rebuilt by two threads at once.
                    lock (this)
                    {
                        client.Encoding = Encoding.UTF8;
                        response = client.UploadString(SetupMap().Server + Id, "PROPFIND", "");

                        List<MapperCode> files = new List<MapperCode>();
                        List<AccountTokenList> directories = new List<AccountTokenList>();

                        XmlDocument xmlDocument = new XmlDocument();
                        // Stops the response XML from resolving external entities.
                        xmlDocument.XmlResolver = null;

                        var manager = new XmlNamespaceManager(xmlDocument.NameTable);
                        manager.AddNamespace("d", "DAV:");

                        xmlDocument.LoadXml(response);
                        XmlNodeList elemList = xmlDocument.SelectNodes("//d:response", manager);
                        foreach (XmlNode elem in elemList)
                        {
                            var node = elem.SelectSingleNode("d:href", manager);
                            // The server lists the folder itself among its children, with or
                            // without the trailing slash. That entry refreshes this node's own
                            // properties and is not added as a child.
                            if (Id == SetupMap().PostWrapper(node.InnerText) || Id == (SetupMap().PostWrapper(node.InnerText) + "/"))
                            {
                                ValidateWrapper(elem);
                                continue;
                            }

                            var resourceType = elem.SelectSingleNode(".//d:resourcetype", manager);
                            if (resourceType != null && resourceType.InnerXml.Contains("collection"))
                            {
                                TaskListenerResolver directory = new TaskListenerResolver(elem, this);
                                // Items that the account filter reports are left out of the
                                // listing.
                                if (!SetupMap().ConnectBatchCreator(directory))
                                {
                                    directories.Add(directory);
                                }
                            }
                            else
                            {
                                ParamsAttribute file = new ParamsAttribute(elem, this);
                                if (!SetupMap().ConnectBatchCreator(file))
                                {
                                    files.Add(file);
                                }
                            }
                        }

                        NewMap(directories);
                        RegisterMap(files);
                    }
                }
            }
            catch (Exception e)
            {
                BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Status, "Error refreshing Webdav folder " + (Name ?? "") + " " + e.Message);
                return new SerializerWrapperItem(e.Message);
            }

            return true;
        }

        /// <summary>
        /// Recomputes Id from the parent after a rename or move, then repeats this down through
        /// already-loaded children so that their paths follow.
        /// </summary>
        internal void CustomizeWrapper()
        {
            CalculateMap(PostMap().Id);
            Id = PostMap().Id + Name + "/";

            if (Files != null)
            {
                foreach (var file in Files)
                {
                    ((ParamsAttribute)file).SetWrapper();
                }
            }

            if (DestroyMap() != null)
            {
                foreach (var directory in DestroyMap())
                {
                    ((TaskListenerResolver)directory).CustomizeWrapper();
                }
            }
        }

        /// <summary>
        /// Renames through a WebDAV MOVE inside the same parent. The root (no parent) cannot be
        /// renamed.
        /// </summary>
        public override ServerModelConsumer Rename(string newName)
        {
            if (_ServiceCode == null)
            {
                return false;
            }

            using (WebClient client = SetupMap().StartWrapper())
            {
                try
                {
                    // Drops the trailing slash, then swaps the last segment: "/dav/a/old/" with
                    // new name "b" gives "/dav/a/b".
                    string destination = Id.Remove(Id.Length - 1);
                    destination = destination.Substring(0, destination.LastIndexOf("/")) + "/" + AttrAttributeService.ResetWrapper(newName);

                    string dest;
                    // The Destination header is built either from the base URL in SetupWrapper or
                    // from Server with its trailing slash removed, depending on the account's
                    // flag.
                    if (!SetupMap().ChangeWrapper())
                    {
                        dest = SetupMap().SetupWrapper() + destination;
                    }
                    else
                    {
                        string root = SetupMap().Server;
                        if (root.EndsWith("/"))
                        {
                            root = root.Substring(0, root.Length - 1);
                        }

                        dest = root + destination;
                    }

                    ServicePointManager.Expect100Continue = false;
                    client.Credentials = SetupMap().TestWrapper();
                    client.Headers.Add("Destination", dest);
                    client.Headers.Add("Accept", "*/*");
                    client.Headers.Add("Overwrite", "T");
                    client.UploadString(SetupMap().Server + Id, "MOVE", "");

                    Name = newName;
                    Id = destination + "/";
                    CustomizeWrapper();
                    return true;
                }
                catch (WebException e)
                {
                    // After a 400 the other Destination form is tried once. The flag is switched
                    // to true first, so the retry cannot loop.
                    if (e.Message.Contains("400") && !SetupMap().ChangeWrapper())
                    {
                        SetupMap().MapWrapper(true);
                        return Rename(newName);
                    }

                    return new SerializerWrapperItem(e.Message);
                }
                catch (Exception e)
                {
                    return new SerializerWrapperItem(e.Message);
                }
            }
        }

        /// <summary>
        /// Moves this folder under setup via MOVE. The root cannot be moved, and moving into the
        /// current parent is a no-op that returns false.
        /// </summary>
        public override ServerModelConsumer GetBatchCreator(AccountTokenList setup)
        {
            if (_ServiceCode == null)
            {
                return false;
            }

            if (setup == PostMap())
            {
                return false;
            }

            using (WebClient client = SetupMap().StartWrapper())
            {
                try
                {
                    string destination = setup.Id + AttrAttributeService.ResetWrapper(Name);

                    string dest;

                    if (SetupMap().ChangeWrapper())
                    {
                        string root = SetupMap().Server;
                        if (root.EndsWith("/"))
                        {
                            root = root.Substring(0, root.Length - 1);
                        }

                        dest = root + destination;
                    }
                    else
                    {
                        dest = SetupMap().SetupWrapper() + destination;
                    }

                    ServicePointManager.Expect100Continue = false;
                    client.Credentials = SetupMap().TestWrapper();
                    client.Headers.Add("Destination", dest);
                    client.Headers.Add("Accept", "*/*");
                    client.Headers.Add("Overwrite", "T");
                    client.UploadString(SetupMap().Server + Id, "MOVE", "");

                    // The local tree is updated only after the server has accepted the move: the
                    // folder is taken out of the old parent's list, added to the new one, and the
                    // paths below it are rebuilt.
                    Id = destination;

                    if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
                    {
                        _ServiceCode.DestroyMap().Remove(this);
                    }

                    _ServiceCode = setup;

                    CalculateMap(setup.Id);

                    if (setup.DestroyMap() != null)
                    {
                        setup.DestroyMap().Add(this);
                    }

                    CustomizeWrapper();

                    return true;
                }
                catch (WebException e)
                {
                    if (e.Message.Contains("400") && !SetupMap().ChangeWrapper())
                    {
                        SetupMap().MapWrapper(true);
                        return GetBatchCreator(setup);
                    }

                    return new SerializerWrapperItem(e.Message);
                }
                catch (Exception e)
                {
                    return new SerializerWrapperItem(e.Message);
                }
            }
        }

        /// <summary>
        /// Creates a subfolder with MKCOL. An existing child with that name counts as success, and
        /// any failure returns false without detail.
        /// </summary>
        public override ServerModelConsumer InsertBatchCreator(string last)
        {
            if (PrintMap(last) != null)
            {
                return true;
            }

            using (WebClient client = SetupMap().StartWrapper())
            {
                try
                {
                    string destination = Id + AttrAttributeService.ResetWrapper(last);

                    ServicePointManager.Expect100Continue = false;
                    client.Credentials = SetupMap().TestWrapper();
                    client.Headers.Add("Accept", "*/*");
                    client.UploadString(SetupMap().Server + destination, "MKCOL", "");

                    // Lists the folder again so that the new subfolder appears with the server's
                    // own properties.
                    Refresh();

                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Deletes the folder on the server, then removes it from the parent's loaded list. The
        /// root cannot be deleted.
        /// </summary>
        public override ServerModelConsumer Delete()
        {
            if (_ServiceCode == null)
            {
                return false;
            }

            using (WebClient client = SetupMap().StartWrapper())
            {
                try
                {
                    ServicePointManager.Expect100Continue = false;
                    client.Credentials = SetupMap().TestWrapper();
                    client.Headers.Add("Accept", "*/*");
                    client.UploadString(SetupMap().Server + Id, "DELETE", "");

                    if (_ServiceCode != null && _ServiceCode.DestroyMap() != null)
                    {
                        _ServiceCode.DestroyMap().Remove(this);
                    }

                    return true;
                }
                catch (Exception e)
                {
                    return new SerializerWrapperItem(e.Message);
                }
            }

        }

        /// <summary>
        /// Copies the folder with COPY into destination under the same name, overwriting what is
        /// there, then lists destination again.
        /// </summary>
        public override ServerModelConsumer Copy(AccountTokenList destination)
        {
            try
            {
                // The folder is listed first if its contents are not loaded, and the copy is
                // abandoned if that listing fails.
                if (Files == null || DestroyMap() == null)
                {
                    if (!Refresh())
                    {
                        return false;
                    }
                }

                using (WebClient client = SetupMap().StartWrapper())
                {
                    string dest = destination.Id + AttrAttributeService.ResetWrapper(Name);

                    if (!SetupMap().ChangeWrapper())
                    {
                        dest = SetupMap().SetupWrapper() + dest;
                    }
                    else
                    {
                        string root = SetupMap().Server;
                        if (root.EndsWith("/"))
                        {
                            root = root.Substring(0, root.Length - 1);
                        }

                        dest = root + dest;
                    }

                    ServicePointManager.Expect100Continue = false;
                    client.Credentials = SetupMap().TestWrapper();
                    client.Headers.Add("Destination", dest);
                    client.Headers.Add("Accept", "*/*");
                    client.Headers.Add("Overwrite", "T");
                    string source = SetupMap().Server + Id;
                    client.UploadString(source, "COPY", "");

                    destination.Refresh();

                    return true;

                }
            }
            catch (WebException e)
            {
                if (e.Message.Contains("400") && !SetupMap().ChangeWrapper())
                {
                    SetupMap().MapWrapper(true);
                    return Copy(destination);
                }

                return new SerializerWrapperItem(e.Message);
            }
            catch (Exception e)
            {
                return new SerializerWrapperItem(e.Message);

            }
}

        /// <summary>
        /// Makes sure the folder is listed before an upload processor is created. Returns null when
        /// the listing fails.
        /// </summary>
        public override ProcessErrorDic CompareBatchCreator(Stream key, string ord, long previous_template, DateTime create, DateTime modified, string config = "")
        {
            lock (this)
            {
	            if (Files == null && !Refresh())
	            {
	                return null;
	            }
            }

            return new ProcessorAttribute(this, key, ord, previous_template, create, modified);
        }
        public override void FindBatchCreator()
        {

        }

        public override string CancelBatchCreator()
        {
            return SetupMap().FillBatchCreator(this);
        }
    }
}
