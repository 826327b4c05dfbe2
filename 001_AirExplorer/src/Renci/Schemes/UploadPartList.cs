/*
 * Collects upload parts, one per offset, and builds the commit request body from them. Parts
 * arrive either singly as JSON or in bulk, and each insert first drops any earlier part at the
 * same offset, so the newest part wins. TotalSize adds up the part sizes, and ToCommitJson sorts
 * the parts by offset and joins their JSON next to a modification timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renci.Schemes
{
    internal class UploadPartList
    {
        // Fields
        private List<Renci.Instances.UploadPart> m_Parts;

        // Methods
        public UploadPartList()
        {
            this.List = new List<Renci.Instances.UploadPart>();
        }

        public void AddRange(List<Renci.Instances.UploadPart> parts)
        {
            foreach (Renci.Instances.UploadPart instance in parts)
            {
                this.Add(instance);
            }
        }

        public void AddFromJson(string json)
        {
            Renci.Instances.UploadPart info = Renci.Instances.UploadPart.FromJson(json);
            this.Add(info);
        }

        private void Add(Renci.Instances.UploadPart value)
        {
            // Removing before adding keeps offsets unique for parts added here: adding a second
            // part at offset 0 replaces the first instead of duplicating it.
            this.List.RemoveAll(d => d.offset == value.offset);

            this.List.Add(value);
        }

        public bool ContainsOffset(long offset)
        {
            return this.List.Any(delegate(Renci.Instances.UploadPart c) {
                return c.offset == offset;
            });
        }

        public long TotalSize()
        {
            // An empty list sums to 0.
            return this.List.Sum(c => c.size);
        }

        public string ToCommitJson(DateTime modified)
        {
            string str = "{\"parts\": [";
            // The invariant culture with "zzz" gives a fixed timestamp layout that ends in the
            // local UTC offset, such as +02:00.
            string str2 = "], \"attributes\": {\"content_modified_at\":\"" + modified.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:sszzz", System.Globalization.CultureInfo.InvariantCulture) + "\"} }";
            // Sorting uses UploadPart.CompareTo, so the stored list itself is reordered into
            // ascending offset.
            this.List.Sort();
            // The flag puts a separator only between items; an empty list yields "parts": [].
            bool flag = true;
            foreach (Renci.Instances.UploadPart instance in this.List)
            {
                if (!flag)
                {
                    str = str + ", ";
                }
                flag = false;
                str = str + instance.ToJson();
            }
            return (str + str2);
        }

        // Properties
        public List<Renci.Instances.UploadPart> List { get { return this.m_Parts; } private set { this.m_Parts = value; } }

    }
}
