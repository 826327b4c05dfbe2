/*
 * Saves a sync configuration as XML and rebuilds it from XML. WriteConfig appends a SyncConf
 * element with a Type attribute and one property child per setting. FromXml reads that element
 * back, picks the class from the Type string and fills in the shared settings. Both methods depend
 * on this layout, where each property element carries a single attribute that FromXml finds by its
 * name. Warning 1591 (missing XML comment) is off until the matching restore.
 */
#pragma warning disable 1591

namespace SyncConfiguration {
    
    
    /// <summary>
    /// Base syncType
    /// </summary>
    internal abstract class SyncConfig {
        
        public ComparisonKind OnlyExistsOnLeft;
        
        public ComparisonKind OnlyExistsOnRight;
        
        public ComparisonKind LeftIsNewer;
        
        public ComparisonKind RightIsNewer;
        
        public string Label;
        
        public string Comment;
        
        /// <summary>
        /// Written verbatim as the Type attribute; FromXml maps Mirror, MirrorUpdate, Update and
        /// Bidirectional to their classes and any other value, including null or empty, to
        /// CustomOptions.
        /// </summary>
        protected string SyncType;
        
        public bool CompareHash;
        
        public string Filter;
        
        /// <summary>
        /// The save method of syncType and its general properties
        /// </summary>
        public void WriteConfig(System.Xml.XmlElement parent) {
            System.Xml.XmlDocument document = parent.OwnerDocument;
            System.Xml.XmlAttribute attribute;
            System.Xml.XmlElement property;
            // The element is built fully and appended to parent only at the end.
            System.Xml.XmlElement syncConf = document.CreateElement("SyncConf");
            attribute = document.CreateAttribute("Type");
            attribute.Value = SyncType;
            syncConf.Attributes.Append(attribute);
            property = document.CreateElement("property");
            attribute = document.CreateAttribute("OnlyExistsOnLeft");
            // Enums are stored as integer text (a member with value 2 becomes "2") and FromXml
            // casts the parsed int back, so changing enum numbering changes what saved files mean.
            attribute.Value = ((int)(OnlyExistsOnLeft)).ToString();
            property.Attributes.Append(attribute);
            syncConf.AppendChild(property);
            property = document.CreateElement("property");
            attribute = document.CreateAttribute("OnlyExistsOnRight");
            attribute.Value = ((int)(OnlyExistsOnRight)).ToString();
            property.Attributes.Append(attribute);
            syncConf.AppendChild(property);
            property = document.CreateElement("property");
            attribute = document.CreateAttribute("LeftIsNewer");
            attribute.Value = ((int)(LeftIsNewer)).ToString();
            property.Attributes.Append(attribute);
            syncConf.AppendChild(property);
            property = document.CreateElement("property");
            attribute = document.CreateAttribute("RightIsNewer");
            attribute.Value = ((int)(RightIsNewer)).ToString();
            property.Attributes.Append(attribute);
            syncConf.AppendChild(property);
            property = document.CreateElement("property");
            attribute = document.CreateAttribute("CompareHash");
            // bool.ToString yields "True" or "False", both of which bool.Parse in FromXml accepts.
            attribute.Value = CompareHash.ToString();
            property.Attributes.Append(attribute);
            syncConf.AppendChild(property);
            property = document.CreateElement("property");
            attribute = document.CreateAttribute("Filter");
            attribute.Value = Filter;
            property.Attributes.Append(attribute);
            syncConf.AppendChild(property);
            parent.AppendChild(syncConf);
        }
        
        /// <summary>
        /// The real factory method to generate different instance of SyncType
        /// </summary>
        public static SyncConfig FromXml(System.Xml.XmlNode parent) {
            // Without a SyncConf child this returns null and the next line throws
            // NullReferenceException; a missing Type attribute fails the same way.
            System.Xml.XmlNode syncConf = parent.SelectSingleNode("SyncConf");
            string type = syncConf.Attributes["Type"].Value;
            SyncConfig config;
            if ((type == "Mirror")) {
                config = new MirrorOptions();
            }
            else {
                if ((type == "MirrorUpdate")) {
                    config = new MirrorUpdateOptions();
                }
                else {
                    if ((type == "Update")) {
                        config = new UpdateOptions();
                    }
                    else {
                        if ((type == "Bidirectional")) {
                            config = new BidirectionalOptions();
                        }
                        else {
                            // Only this fallback restores the four comparison values; for the
                            // named types the saved values are not read. The path property/@Name
                            // matches the first property child carrying that attribute. A missing
                            // attribute throws NullReferenceException and non-numeric text throws
                            // FormatException.
                            config = new CustomOptions() {
                                    OnlyExistsOnLeft = ((ComparisonKind)(int.Parse(syncConf.SelectSingleNode("property/@OnlyExistsOnLeft").Value))),
                                    OnlyExistsOnRight = ((ComparisonKind)(int.Parse(syncConf.SelectSingleNode("property/@OnlyExistsOnRight").Value))),
                                    LeftIsNewer = ((ComparisonKind)(int.Parse(syncConf.SelectSingleNode("property/@LeftIsNewer").Value))),
                                    RightIsNewer = ((ComparisonKind)(int.Parse(syncConf.SelectSingleNode("property/@RightIsNewer").Value)))};
                        }
                    }
                }
            }
            // A file without CompareHash loads as false, while an unparsable value throws
            // FormatException.
            if ((syncConf.SelectSingleNode("property/@CompareHash") != null)) {
                config.CompareHash = bool.Parse(syncConf.SelectSingleNode("property/@CompareHash").Value);
            }
            else {
                config.CompareHash = false;
            }
            if ((syncConf.SelectSingleNode("property/@Filter") != null)) {
                config.Filter = syncConf.SelectSingleNode("property/@Filter").Value;
            }
            else {
                // A missing Filter becomes an empty string, not null.
                config.Filter = "";
            }
            return config;
        }
    }
}
#pragma warning restore 1591
