/*
 * Represents one uploaded piece of a file that is read from a JSON object and written back as one.
 * FromJson accepts the fields either as a bare object or wrapped under a "part" key, and the
 * constructor reads sha1, part_id, size and offset from them. Instances compare by offset alone,
 * so sorting a list of them puts the parts in order of their position in the file.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace Renci.Instances
{
    class UploadPart : IComparable<UploadPart>
    {
        // Fields
        private string m_Sha1;
        private string m_PartId;
        private long m_Offset;
        private long m_Size;

        // Methods
        public UploadPart(Dictionary<string, object> param)
        {
            this.sha1 = (string)param["sha1"];
            this.part_id = (string)param["part_id"];
            // Size and offset are parsed from their text form, so any numeric type the serializer
            // produced is accepted; a missing key throws KeyNotFoundException.
            this.size = long.Parse(param["size"].ToString());
            this.offset = long.Parse(param["offset"].ToString());
        }

        /// <summary>
        /// Only offsets are compared, so two parts at the same offset count as equal even if their
        /// size or hash differ.
        /// </summary>
        public int CompareTo(UploadPart item)
        {
            if (this.offset == item.offset)
            {
                return 0;
            }
            if (this.offset < item.offset)
            {
                return -1;
            }
            return 1;
        }

        public static UploadPart FromJson(string json)
        {
            var serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };

            Dictionary<string, object> obj = serializer.Deserialize<Dictionary<string, object>>(json);
            Dictionary<string, object> param;
            if (obj.ContainsKey("part"))
            {
                param = (Dictionary<string, object>)obj["part"];
            }
            else
            {
                param = obj;
            }

            return new UploadPart(param);
        }
        public string ToJson()
        {
            // Writes the same four keys that FromJson reads from a bare object, so this output can
            // be parsed back by FromJson.
            return "{\"part_id\":\"" + this.part_id + "\",\"offset\":" + this.offset.ToString() + ",\"size\":" + this.size.ToString() + ",\"sha1\":\"" + this.sha1 + "\"}";
        }

        // Properties
        public string sha1 { get { return this.m_Sha1; } set { this.m_Sha1 = value; } }
        public string part_id { get { return this.m_PartId; } set { this.m_PartId = value; } }

        public long offset { get { return this.m_Offset; } set { this.m_Offset = value; } }

        public long size { get { return this.m_Size; } set { this.m_Size = value; } }
    }
}
