/*
 * Holds the weekly upload and download schedules as one XML document, together with the path of
 * the file it came from. PrintIssuer loads a file and falls back to an empty week on any failure;
 * DefineIssuer writes the document back out. InitIssuer makes a deep copy by serializing and then
 * deserializing. GetCurrentSpeed reads the value for the present weekday and hour, and returns 0
 * when the cell is empty or not an integer.
 */
using AirExplorer.Licensing;
using AirExplorer.Items;
using AirExplorer.Containers;
using Renci.Common;
using Renci.Schemes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using AirExplorer.Serialization;

namespace AirExplorer.Properties
{
    [XmlRoot(ElementName = "bandwidthTables")]
    public class BandwidthTables
    {
        private UploadSpeedTable m_UploadSpeeds;
        private DownloadSpeeds m_DownloadSpeeds;
        /// <summary>
        /// Being private, this is neither written nor read by the XmlSerializer, so loaders set it
        /// through CreateIssuer.
        /// </summary>
        private string m_FilePath;
        #region Properties
        [XmlElement(ElementName = "uploadSpeeds")]
        public UploadSpeedTable UpdateIssuer
        {
            get
            {
                return m_UploadSpeeds;
            }
            set
            {
                m_UploadSpeeds = value;
            }
        }

        [XmlElement(ElementName = "downloadSpeeds")]
        public DownloadSpeeds CalcIssuer
        {
            get
            {
                return m_DownloadSpeeds;
            }
            set
            {
                m_DownloadSpeeds = value;
            }
        }


        [System.Runtime.CompilerServices.SpecialName]
        public string ReflectIssuer()
        {
            return m_FilePath;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void CreateIssuer(string last)
        {
            m_FilePath = last;
        }
        #endregion


        /// <summary>
        /// Builds 7 days named "0" to "6", each with 24 hours named "0" to "23" and empty values.
        /// All 168 cells start unlimited, and each list position matches its name.
        /// </summary>
        private static List<BandwidthDay> CreateEmptyWeek()
        {
            List<BandwidthDay> list = new List<BandwidthDay>();

            for (int i = 0; i < 7; i++)
            {
                BandwidthDay day = new BandwidthDay() { Name = i.ToString() };
                day.RestartIssuer = new List<BandwidthHour>();
                for (int j = 0; j < 24; j++)
                {
                    BandwidthHour hour = new BandwidthHour() { Name = j.ToString(), Value = "" };
                    day.RestartIssuer.Add(hour);
                }
                list.Add(day);
            }

            return list;
        }

        /// <summary>
        /// Returns null when the root is not a BandwidthTables, and throws on malformed
        /// XML.
        /// </summary>
        internal static BandwidthTables IncludeIssuer(string xml)
        {
            XmlSerializer deserializer = new XmlSerializer(typeof(BandwidthTables));
            using (StringReader reader = new StringReader(xml))
            {
                return deserializer.Deserialize(reader) as BandwidthTables;
            }
        }

        /// <summary>
        /// Any failure yields a fresh schedule with both directions empty; failures include a
        /// missing file, malformed XML, or a null result from IncludeIssuer that throws at
        /// CreateIssuer. The path is recorded in both outcomes.
        /// </summary>
        internal static BandwidthTables PrintIssuer(string path)
        {
            try
            {
                var config = IncludeIssuer(File.ReadAllText(path));
                config.CreateIssuer(path);
                return config;
            }
            catch
            {
                BandwidthTables config = new BandwidthTables();
                config.CreateIssuer(path);
                config.UpdateIssuer = new UploadSpeedTable();
                config.UpdateIssuer.Day = CreateEmptyWeek();
                config.CalcIssuer = new DownloadSpeeds();
                config.CalcIssuer.Day = CreateEmptyWeek();
                return config;
            }
        }

        /// <summary>
        /// The copy has no file path, because that field is not serialized.
        /// </summary>
        internal BandwidthTables InitIssuer()
        {
            return IncludeIssuer(SerializeToXml());
        }

        public int NewIssuer()
        {
            return this.GetCurrentSpeed(false);
        }

        public int RegisterIssuer()
        {
            return this.GetCurrentSpeed(true);
        }

        /// <summary>
        /// Sunday is day 0, following DayOfWeek. A value such as "12.5" or "abc" is logged and
        /// treated as 0, the same as an empty cell.
        /// </summary>
        private int GetCurrentSpeed(bool upload)
        {
            DateTime now = DateTime.Now;
            int day = (int)now.DayOfWeek;
            now = DateTime.Now;
            int hour = now.Hour;
            SetterClient current;
            if (!upload)
                current = CalcIssuer;
            else
                current = UpdateIssuer;

            string getSpeed = current.Day[day].RestartIssuer[hour].Value;

            if (!String.IsNullOrEmpty(getSpeed))
            {
                int result;
                if (int.TryParse(getSpeed, out result))
                    return result;

                CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Normal, $"Invalid value in the bandwidth scheduler, it must be an integer: {getSpeed}");
                return 0;
            }

            return 0;
        }

        /// <summary>
        /// Overwrites the file at def, and returns false instead of throwing when serialization or
        /// the write fails.
        /// </summary>
        public bool DefineIssuer(string def)
        {
            try
            {
                var barch = this.SerializeToXml();
                File.WriteAllText(def, barch);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses GetType() so that a derived instance serializes under its own type.
        /// </summary>
        private string SerializeToXml()
        {
            XmlSerializer serializer = new XmlSerializer(GetType());
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, this);
                return writer.ToString();
            }
        }
    }
}
