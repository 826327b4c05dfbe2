using System;
using System.Net;
using System.Xml;
using AirExplorer.Items;
using AirExplorer.Lists;
using AirExplorer.Resolver;
using AirExplorer.Services;
using Renci.Consumers;

namespace AirExplorer.Listeners
{
    using Renci.Instances;

    /// <summary>
    /// A file or folder parsed from one WebDAV multistatus response node.
    /// </summary>
    internal class ParamsAttribute : MapperCode
    {
        private byte[] m_CachedData;

        public ParamsAttribute(XmlNode node, AccountTokenList parent)
            : base()
        {
            _ServiceCode = parent;
            CalculateMap(parent.Id);

            EnableMap(parent.SetupMap());
            ExcludeBatchCreator(node);
        }

        public ParamsAttribute(XmlNode node, AttrAttributeService service)
            : base()
        {
            _ServiceCode = null;

            EnableMap(service);
            ExcludeBatchCreator(node);
        }

        /// <summary>
        /// Path shown for the item: the parent path plus "/" plus Name, or Name alone without a
        /// parent; a root named "/" yields an empty string.
        /// </summary>
        public override string OrderBatchCreator()
        {
            // A missing parent is rebuilt once from the parent id and cached for later calls.
            if (_ServiceCode == null && AwakeMap() != null)
            {
                _ServiceCode = new TaskListenerResolver(AwakeMap(), SetupMap());
            }

            if (_ServiceCode != null)
            {
                return _ServiceCode.OrderBatchCreator() + "/" + Name;
            }

            if (Name != "/")
            {
                return Name;
            }

            return "";
        }

        /// <summary>
        /// Fills Id, parent id, Name, Size and dates from the DAV href and properties.
        /// </summary>
        protected virtual void ExcludeBatchCreator(XmlNode node)
        {
            var nsmgr = new XmlNamespaceManager(node.OwnerDocument.NameTable);
            nsmgr.AddNamespace("d", "DAV:");

            var href = node.SelectSingleNode("d:href", nsmgr);
            Id = SetupMap().PostWrapper(href.InnerText);

            // The root has no parent; for anything else the parent is the text before the last
            // "/", so "/a/b.txt" gives "/a".
            if (Id == "/")
            {
                CalculateMap(null);
            }
            else
            {
                CalculateMap(Id.Substring(0, Id.LastIndexOf("/")));
            }

            var displayProperty = node.SelectSingleNode(".//d:displayname", nsmgr);

            // The display name is used only when the service allows it and it is non-empty;
            // otherwise the last path segment is taken, with a trailing "/" dropped first, so
            // "/a/dir/" gives "dir".
            if (!SetupMap().AddWrapper() && displayProperty != null && !String.IsNullOrEmpty(displayProperty.InnerText))
            {
                Name = displayProperty.InnerText;
            }
            else
            {
                var temp = Id;
                if (temp.EndsWith("/")) temp = temp.Substring(0, temp.Length - 1);

                if (temp.Contains("/"))
                {
                    Name = temp.Substring(temp.LastIndexOf('/') + 1);
                }
                else
                {
                    Name = temp;
                }
            }

            // The href is URL-encoded, so the name is decoded after it is chosen.
            Name = System.Web.HttpUtility.UrlDecode(Name);

            var size = node.SelectSingleNode(".//d:getcontentlength", nsmgr);
            if (size != null)
            {
                long tempSize;
                // A content length that is not a number leaves Size at 0.
                Int64.TryParse(size.InnerText, out tempSize);
                Size = tempSize;
            }

            // creationdate is read only when getlastmodified is absent; with neither, or
            // unparsable text, both dates become DateTime.MinValue.
            var date = node.SelectSingleNode(".//d:getlastmodified", nsmgr);

            if (date == null)
            {
                date = node.SelectSingleNode(".//d:creationdate", nsmgr);
            }

            DateTime w;
            DateTime.TryParse(date != null ? date.InnerText : null, null, System.Globalization.DateTimeStyles.RoundtripKind, out w);

            RemoveMock(w);
            CheckMock(w);
        }

        /// <summary>
        /// MOVE within the same folder; the top-level item (no parent) cannot be renamed.
        /// </summary>
        public override ServerModelConsumer Rename(string newName)
        {
            if (_ServiceCode == null)
            {
                return false;
            }

            using (var http = SetupMap().StartWrapper())
            {
                try
                {
                    string target = Id.Substring(0, Id.LastIndexOf("/")) + "/" + AttrAttributeService.ResetWrapper(newName);

                    string destinationServer;
                    // Destination is either the account server with its trailing "/" dropped, or
                    // the alternative address from SetupWrapper.
                    if (SetupMap().ChangeWrapper())
                    {
                        var z = SetupMap().Server;
                        if (z.EndsWith("/")) z = z.Substring(0, z.Length - 1);
                        destinationServer = z + target;
                    }
                    else
                    {
                        destinationServer = SetupMap().SetupWrapper() + target;
                    }

                    // Turned off so the request body is sent without waiting for a 100-continue
                    // reply.
                    ServicePointManager.Expect100Continue = false;

                    http.Credentials = SetupMap().TestWrapper();
                    http.Headers.Add("Destination", destinationServer);
                    http.Headers.Add("Accept", "*/*");
                    http.Headers.Add("Overwrite", "T");
                    http.UploadString(SetupMap().Server + Id, "MOVE", "");

                    // Local Name and Id change only after the server accepted the MOVE.
                    Name = newName;
                    Id = target;

                    return true;
                }
                catch (WebException ex)
                {
                    // A 400 while using the alternative destination switches to the server address
                    // and retries once; the flag stops further retries.
                    if (ex.Message.Contains("400") && !SetupMap().ChangeWrapper())
                    {
                        SetupMap().MapWrapper(true);
                        return Rename(newName);
                        
                    }

                    return new SerializerWrapperItem(ex.Message);
                }
                catch (Exception ex)
                {
                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }

        /// <summary>
        /// Sends the stored modified time as Unix seconds through PROPPATCH; the arguments are not
        /// used, and any error gives false.
        /// </summary>
        public override bool ValidateBatchCreator(DateTime spec, DateTime selection)
        {

            using (var http = SetupMap().StartWrapper())
            {
                try
                {
                    // Seconds since 1970-01-01 UTC, e.g. 2000-01-01 00:00 UTC gives 946684800.
                    DateTime dtUTC = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    TimeSpan tsDate = WriteMock() - dtUTC;
                    long dateTime = Convert.ToInt64(tsDate.TotalSeconds);

                    ServicePointManager.Expect100Continue = false;

                    http.Credentials = SetupMap().TestWrapper();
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
                    string strResult = http.UploadString(SetupMap().Server + Id, "PROPPATCH", request);

                    XmlDocument result = new XmlDocument()
                    {
                        XmlResolver = null
                    };

                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(result.NameTable);
                    nsmgr.AddNamespace("d", "DAV:");
                    result.LoadXml(strResult);
                    // Throws when the reply has no prop element, so the catch returns false.
                    var fail = result.SelectSingleNode(".//d:prop", nsmgr).InnerText;

                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The top-level item cannot be deleted; after a successful DELETE the item leaves the
        /// parent's cached file list.
        /// </summary>
        public override ServerModelConsumer Delete()
        {
            if (_ServiceCode == null)
            {
                return false;
            }

            using (var http = SetupMap().StartWrapper())
            {
                try
                {
                    ServicePointManager.Expect100Continue = false;

                    http.Credentials = SetupMap().TestWrapper();
                    http.Headers.Add("Accept", "*/*");
                    http.UploadString(SetupMap().Server + Id, "DELETE", "");

                    if (_ServiceCode != null && _ServiceCode.Files != null)
                    {
                        _ServiceCode.Files.Remove(this);
                    }

                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Moves the item into folder; moving into its current parent or from the top level is
        /// refused.
        /// </summary>
        public override ServerModelConsumer GetBatchCreator(AccountTokenList folder)
        {
            if (_ServiceCode == null)
            {
                return false;
            }

            if (folder == PostMap())
            {
                return false;
            }

            using (var http = SetupMap().StartWrapper())
            {
                try
                {
                    // folder.Id is used as is, so it is expected to end with "/".
                    string target = folder.Id + AttrAttributeService.ResetWrapper(Name);

                    string destinationServer;
                    if (SetupMap().ChangeWrapper())
                    {
                        var z = SetupMap().Server;

                        if (z.EndsWith("/")) z = z.Substring(0, z.Length - 1);

                        destinationServer = z + target;
                    }
                    else
                    {
                        destinationServer = SetupMap().SetupWrapper() + target;
                    }

                    ServicePointManager.Expect100Continue = false;

                    http.Credentials = SetupMap().TestWrapper();
                    http.Headers.Add("Destination", destinationServer);
                    http.Headers.Add("Accept", "*/*");
                    http.Headers.Add("Overwrite", "T");
                    http.UploadString(SetupMap().Server + Id, "MOVE", "");

                    // Id, parent link and both folders' cached lists are updated only after the
                    // MOVE succeeded.
                    Id = target;

                    if (_ServiceCode != null && _ServiceCode.Files != null)
                    {
                        _ServiceCode.Files.Remove(this);
                    }

                    _ServiceCode = folder;
                    CalculateMap(folder.Id);

                    if (folder.Files != null)
                    {
                        folder.Files.Add(this);
                    }

                    return true;
                }
                catch (WebException ex)
                {
                    if (ex.Message.Contains("400") && !SetupMap().ChangeWrapper())
                    {
                        SetupMap().MapWrapper(true);
                        return GetBatchCreator(folder);

                    }

                    return new SerializerWrapperItem(ex.Message);
                }
                catch (Exception ex2)
                {
                    return new SerializerWrapperItem(ex2.Message);
                }
            }
        }

        /// <summary>
        /// COPY into destination, then the destination is refreshed to list the new copy; the same
        /// 400 retry as the move applies.
        /// </summary>
        public override ServerModelConsumer Copy(AccountTokenList destination)
        {
            try
            {
                if (_ServiceCode == null || destination == PostMap())
                {
                    return false;
                }

                using (var http = SetupMap().StartWrapper())
                {
                    string destinationServer = destination.Id + AttrAttributeService.ResetWrapper(Name);

                    if (!SetupMap().ChangeWrapper())
                    {
                        destinationServer = SetupMap().SetupWrapper() + destinationServer;
                    }
                    else
                    {
                        var z = SetupMap().Server;
                        if (z.EndsWith("/")) z = z.Substring(0, z.Length - 1);
                        destinationServer = z + destinationServer;
                    }

                    ServicePointManager.Expect100Continue = false;

                    http.Credentials = SetupMap().TestWrapper();
                    http.Headers.Add("Destination", destinationServer);
                    http.Headers.Add("Accept", "*/*");
                    http.Headers.Add("Overwrite", "T");
                    http.UploadString(SetupMap().Server + Id, "COPY", "");

                    destination.Refresh();

                    return true;
                }

            }
            catch (WebException ex)
            {
                if (ex.Message.Contains("400") && !SetupMap().ChangeWrapper())
                {
                    SetupMap().MapWrapper(true);
                    return Copy(destination);
                }
                AuthenticationInterpreterListener.ConcatProducer(ex);
                return new SerializerWrapperItem(ex.Message);
            }
            catch (Exception ex2)
            {
                return new SerializerWrapperItem(ex2.Message);
            }
        }

        public override StatusPredicate WriteBatchCreator(ref string ident)
        {
            return new IdentifierAttribute(this);
        }

        /// <summary>
        /// Fetched once and cached for the life of the object.
        /// </summary>
        public override byte[] SelectBatchCreator()
        {
            if (m_CachedData == null)
            {
                m_CachedData = SetupMap().SelectBatchCreator(this);
            }

            return m_CachedData;
        }

        public override void FindBatchCreator()
        {
        }

        public override string VisitBatchCreator()
        {
            string specification_URI = SetupMap().Server + Id;

            var credential = SetupMap().TestWrapper();

            return AuthenticationInterpreterListener.PushProducer(specification_URI, null, credential, null);
        }

        public override string CancelBatchCreator()
        {
            return SetupMap().FillBatchCreator(this);

        }


        /// <summary>
        /// Sets the wrapper.
        /// </summary>
        internal void SetWrapper()
        {
            CalculateMap(PostMap().Id);
            Id = PostMap().Id + Name;
        }
    }
}
