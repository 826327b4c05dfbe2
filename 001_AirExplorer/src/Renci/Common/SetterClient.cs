/*
 * Holds a week of schedule days, serialized as repeated Day elements. Callers index the list by
 * day number 0 to 6, so list order must match day names.
 */
using AirExplorer.Items;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Renci.Common
{
    public class SetterClient
    {
        private List<BandwidthDay> m_Days;
        [XmlElement(ElementName = "Day")]
        public List<BandwidthDay> Day
        {
            get
            {
                return m_Days;
            }
            set
            {
                m_Days = value;
            }
        }
    }
}
