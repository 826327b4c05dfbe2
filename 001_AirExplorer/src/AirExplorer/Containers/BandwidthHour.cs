/*
 * Holds one hour cell of the weekly bandwidth schedule as an XML Hour element; Name is the hour
 * number as text, and an empty Value is read back as no limit.
 */
using System.Xml.Serialization;

namespace AirExplorer.Containers
{
    [XmlRoot(ElementName= "Hour")]
    public class BandwidthHour {
        private string m_Name;
        private string m_Value;
        [XmlAttribute(AttributeName="Name")]
        public string Name {
            get {
                return this.m_Name;
            }
            set {
                this.m_Name = value;
            }
        }
        [XmlAttribute(AttributeName="Value")]
        public string Value {
            get {
                return this.m_Value;
            }
            set {
                this.m_Value = value;
            }
        }
    }
}
