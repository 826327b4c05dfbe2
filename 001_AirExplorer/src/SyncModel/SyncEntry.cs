/*
 * Holds one synchronization pair, with a path, account, provider and optional alias for each of
 * the left and right sides, plus its options. It converts that pair to and from a Sync XML
 * element. Reading combines each stored path with its provider through SizeFormatter.Combine.
 * Writing emits the fields as attributes on separate property children and then passes the element
 * to SyncConfig for the options.
 */
using System;
using System.Xml;
using StringUtils;

namespace SyncModel
{
    class SyncEntry
    {
        public string Name;
        public string LeftPath;
        public string RightPath;
        public string LeftAccount;
        public string LeftAlias;
        public string RightAccount;
        public string RightAlias;
        public string LeftProvider;
        public string RightProvider;
        public SyncSettings.SyncConfig Options;


        /// <summary>
        /// Expects a Sync element. Each required attribute is read through .Value directly, so a
        /// missing one throws NullReferenceException, while the two aliases use ?. and stay null
        /// when absent.
        /// </summary>
        public SyncEntry(XmlNode node)
        {
            Name = node.SelectSingleNode("@Name").Value;
            // "property/@LeftPath" takes the first property child that carries that attribute, so
            // the attributes may sit on separate property elements, as WriteXml lays them out.
            LeftPath = node.SelectSingleNode("property/@LeftPath").Value;
            RightPath = node.SelectSingleNode("property/@RightPath").Value;
            LeftAccount = node.SelectSingleNode("property/@LeftAccount").Value;
            RightAccount = node.SelectSingleNode("property/@RightAccount").Value;
            LeftProvider = node.SelectSingleNode("property/@LeftProvider").Value;
            RightProvider = node.SelectSingleNode("property/@RightProvider").Value;
            RightAlias = node.SelectSingleNode("property/@RightAlias")?.Value;
            LeftAlias = node.SelectSingleNode("property/@LeftAlias")?.Value;
            Options = SyncSettings.SyncConfig.LoadFromXml(node);
            // Runs after both providers are read, since Combine needs the provider of its own
            // side.
            RightPath = SizeFormatter.Combine(RightProvider, RightPath);
            LeftPath = SizeFormatter.Combine(LeftProvider, LeftPath);
        }

        /// <summary>
        /// The other fields, including Options, stay null until the caller sets them.
        /// </summary>
        public SyncEntry(string name)
        {
            Name = name;
        }

        public void WriteXml(XmlElement parent)
        {
            XmlDocument doc = parent.OwnerDocument;
            XmlElement sltsetting = doc.CreateElement("Sync");
            XmlAttribute attn_name = doc.CreateAttribute("Name");
            attn_name.Value = Name;
            sltsetting.Attributes.Append(attn_name);
            
            XmlElement property_lp = doc.CreateElement("property");
            XmlAttribute attn = doc.CreateAttribute("LeftPath");
            attn.Value = LeftPath;
            property_lp.Attributes.Append(attn);
            sltsetting.AppendChild(property_lp);
            property_lp = doc.CreateElement("property");
            attn = doc.CreateAttribute("RightPath");
            attn.Value = RightPath;
            property_lp.Attributes.Append(attn);
            sltsetting.AppendChild(property_lp);
            property_lp = doc.CreateElement("property");
            attn = doc.CreateAttribute("LeftAccount");
            attn.Value = LeftAccount;
            property_lp.Attributes.Append(attn);
            attn = doc.CreateAttribute("LeftProvider");
            attn.Value = LeftProvider;
            property_lp.Attributes.Append(attn);
            // The alias attribute is written only when it is non-empty, which matches the read
            // side that tolerates its absence.
            if (!String.IsNullOrEmpty(LeftAlias))
            {
                attn = doc.CreateAttribute("LeftAlias");
                attn.Value = LeftAlias;
                property_lp.Attributes.Append(attn);
            }
            sltsetting.AppendChild(property_lp);
            property_lp = doc.CreateElement("property");
            attn = doc.CreateAttribute("RightAccount");
            attn.Value = RightAccount;
            property_lp.Attributes.Append(attn);
            attn = doc.CreateAttribute("RightProvider");
            attn.Value = RightProvider;
            property_lp.Attributes.Append(attn);
            if (!String.IsNullOrEmpty(RightAlias))
            {
                attn = doc.CreateAttribute("RightAlias");
                attn.Value = RightAlias;
                property_lp.Attributes.Append(attn);
            }
            sltsetting.AppendChild(property_lp);
            // Options is handed the Sync element before that element is attached to parent.
            Options.SaveToXml(sltsetting);
            parent.AppendChild(sltsetting);
        }
    }
}
