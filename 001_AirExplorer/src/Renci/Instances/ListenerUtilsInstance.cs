/*
 * Builds one trash-bin entry from a WebDAV PROPFIND response node and then acts on it on the
 * server. ExcludeBatchCreator fills the Id, parent, Name, Size, dates and folder flag, and stores
 * the href path that Restore and Delete later append to the server address. Restore sends a MOVE
 * to a restore URL and Delete sends a DELETE; on success each removes this entry from the owner's
 * Files list. Rename always refuses.
 */
using AirExplorer.Items;
using AirExplorer.Lists;
using Renci.Consumers;
using AirExplorer.Listeners;
using Renci.Writers;
using System;
using System.Collections.Generic;
using System.Xml;
using AirExplorer.Services;
using AirExplorer.Managers;
using System.Web;
using System.Net;
using AirExplorer.Contracts.Enums;

namespace Renci.Instances
{
    class ListenerUtilsInstance : ParamsAttribute, RegistryObserverWriter
    {
        /// <summary>
        /// Folder flag, set from the resourcetype element while parsing and read back through
        /// FlushBatchCreator.
        /// </summary>
        private bool m_ConfigurationAttribute;
        /// <summary>
        /// Href path as returned by PostWrapper; it is the request path for both MOVE and DELETE.
        /// </summary>
        private string _EventAttribute;

        public bool FlushBatchCreator()
        {
            return m_ConfigurationAttribute;
        }

        protected void ForgotWrapper(bool isi)
        {
            m_ConfigurationAttribute = isi;
        }

        public ListenerUtilsInstance(XmlNode node, ParamWrapperItem caller)
            : base(node, (AccountTokenList)caller)
        { }

        protected override void ExcludeBatchCreator(XmlNode task)
        {
            XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(task.OwnerDocument.NameTable);
            xmlnsManager.AddNamespace("d", "DAV:");
            xmlnsManager.AddNamespace("ns", "http://nextcloud.org/ns");

            XmlNode node = task.SelectSingleNode("d:href", xmlnsManager);

            this._EventAttribute = ((AttrAttributeService)SetupMap()).PostWrapper(node.InnerText);
            // Adding 6 instead of 7 keeps the slash that ends "/trash/", so "…/trash/a.txt.d5"
            // gives Id "/a.txt.d5".
            Id = _EventAttribute.Substring(_EventAttribute.IndexOf("/trash/") + 6);
            if (Id == "/")
            {
                CalculateMap(null);
            }
            else
            {
                // Parent is the Id up to its last slash, e.g. "/dir.d5/b.txt" gives "/dir.d5".
                CalculateMap(Id.Substring(0, Id.LastIndexOf("/")));
            }

            XmlNode origName = task.SelectSingleNode(".//ns:trashbin-filename", xmlnsManager);
            // The original name from trashbin-filename is used only when AddWrapper returns false
            // and that element has text; otherwise the name is derived from the href.
            if (!((AttrAttributeService)SetupMap()).AddWrapper() && origName != null && !String.IsNullOrEmpty(origName.InnerText))
            {
                Name = origName.InnerText;
            }
            else
            {
                string uri = this._EventAttribute;
                if (uri.EndsWith("/"))
                    uri = uri.Substring(0, uri.Length - 1);
                if (!uri.Contains("/"))
                {
                    Name = uri;
                }
                else
                {
                    uri = uri.Substring(uri.LastIndexOf('/') + 1);
                    // Drops the text from the last dot on, e.g. "a.txt.d5" becomes "a.txt".
                    Name = uri.Substring(0, uri.LastIndexOf("."));
                }
                Name = HttpUtility.UrlDecode(Name);
            }

            node = task.SelectSingleNode(".//d:getcontentlength", xmlnsManager);

            if (node != null)
            {
                Int64 size;

                // If parsing fails, size becomes 0.
                Int64.TryParse(node.InnerText, out size);
                Size = size;
            }

            node = task.SelectSingleNode(".//d:getlastmodified", xmlnsManager);

            if (node == null)
            {
                //fallback
                node = task.SelectSingleNode(".//d:creationdate", xmlnsManager);
            }

            DateTime modificationDate = DateTime.MinValue;
            // RoundtripKind keeps any UTC or offset marker in the text; a failed parse leaves
            // DateTime.MinValue, which is still passed on to both setters below.
            DateTime.TryParse(node.InnerText, null, System.Globalization.DateTimeStyles.RoundtripKind, out modificationDate);
            RemoveMock(modificationDate);
            CheckMock(modificationDate);

            node = task.SelectSingleNode(".//d:resourcetype", xmlnsManager);

            // True when the resourcetype XML contains "collection", which marks a folder.
            ForgotWrapper(node != null && node.InnerXml.Contains("collection"));
        }

        public ServerModelConsumer Restore()
        {
            // With no owner, no request is sent and false is returned.
            if (_ServiceCode != null)
            {
                ServerModelConsumer result;

                using (WebClient web = new WebClient())
                {
                    try
                    {
                        string destination = (PostMap() as ParserAttribute).ReadWrapper() + "/restore/" + Id;

                        // This is a process-wide setting, so later requests made through
                        // ServicePointManager also skip the Expect: 100-continue handshake.
                        ServicePointManager.Expect100Continue = false;

                        web.Credentials = ((AttrAttributeService)SetupMap()).TestWrapper();

                        web.Headers.Add("Destination", destination);
                        web.Headers.Add("Accept", "*/*");
                        // "T" lets the MOVE replace an item already at the destination.
                        web.Headers.Add("Overwrite", "T");

                        web.UploadString((PostMap() as ParserAttribute).Server + _EventAttribute, "MOVE", "");

                        if (_ServiceCode != null && _ServiceCode.Files != null) _ServiceCode.Files.Remove(this);

                        result = true;
                    }
                    catch (Exception ex)
                    {
                        // The exception message is returned as the result, unlike Delete, which
                        // returns only false.
                        result = new SerializerWrapperItem(ex.Message);
                    }
                }

                return result;
            }
            else
                return false;
        }

        public override ServerModelConsumer Delete()
        {
            if (_ServiceCode == null)
                return false;

            using (WebClient web = new WebClient())
            {
                try
                {
                    ServicePointManager.Expect100Continue = false;
                    web.Credentials = ((AttrAttributeService)SetupMap()).TestWrapper();
                    web.Headers.Add("Accept", "*/*");

                    web.UploadString((PostMap() as ParserAttribute).Server + _EventAttribute, "DELETE", "");

                    if (_ServiceCode != null && _ServiceCode.Files != null) _ServiceCode.Files.Remove(this);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public override ServerModelConsumer Rename(String newName)
        {
            // Always returns this message without contacting the server.
            return new SerializerWrapperItem("Operation not allowed for a deleted file");
        }
    }
}
