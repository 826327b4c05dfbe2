/*
 * Holds one day of the schedule as a Day element whose Name is the day number; its Hour children
 * are serialized through RestartIssuer, one per hour.
 */
using AirExplorer.Containers;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace AirExplorer.Items
{
    [XmlRoot(ElementName = "Day")]
    public class BandwidthDay
    {
        private List<BandwidthHour> m_Hours;
        private string m_Name;

        [XmlElement(ElementName = "Hour")]
        public List<BandwidthHour> RestartIssuer
        {
            get
            {
                return m_Hours;
            }
            set
            {
                m_Hours = value;
            }
        }

        [XmlAttribute(AttributeName = "Name")]
        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }

        /// <summary>
        /// Maps the day number to the current culture's day name for a grid header, so "0" gives
        /// Sunday's name; a Name that is not a number from 0 to 6 throws.
        /// </summary>
        public string PrepareIssuer()
        {
            return CultureInfo.CurrentCulture.DateTimeFormat.DayNames[int.Parse(Name)];
        }
    }
}
