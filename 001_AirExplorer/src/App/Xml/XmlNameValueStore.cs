/*
 * Keeps string key/value pairs as child elements of one XElement. Each child is named elementName,
 * carries its key in a "name" attribute and its value as text. Writes go through AddOrUpdate, and
 * key lookups take the first child, in document order, whose name matches. SetElement and
 * GetElement instead address children by element name, with no name attribute.
 */
using System.Linq;

namespace App.Xml
{
    internal class XmlNameValueStore
    {
        protected readonly System.Xml.Linq.XElement element;
        protected readonly System.Xml.Linq.XName elementName;

        internal XmlNameValueStore(System.Xml.Linq.XElement element, System.Xml.Linq.XName name)
        {
            // A null element is replaced by a new parentless element named "null", so calls still
            // work but changes reach no outer tree.
            this.element = element ?? new System.Xml.Linq.XElement("null");
            elementName = name;
        }

        public virtual void Add(string key, string value)
        {
            AddOrUpdate(key, value);
        }

        public virtual void AddRange(System.Collections.Generic.IDictionary<string, string> features)
        {
            foreach (var pair in features)
            {
                Add(pair.Key, pair.Value);
            }
        }

        public virtual void Remove(string key)
        {
            // Removes only the first match; later children with the same key stay.
            var match = System.Linq.Enumerable.FirstOrDefault(element.Elements(elementName), e => e.Attribute("name") != null && e.Attribute("name").Value == key);
            if (match != null)
            {
                match.Remove();
            }
        }

        public virtual void Clear()
        {
            // XElement.RemoveAll drops every child and every attribute of the element, not only
            // entries named elementName.
            element.RemoveAll();
        }


        public virtual string GetValue(string key)
        {
            return GetAttributeValue(key);
        }

        public virtual System.Collections.Generic.IDictionary<string, string> AsDictionary()
        {
            // Throws if any entry lacks a name attribute, or if two entries share a key.
            return element.Elements(elementName).ToDictionary(e => e.Attribute("name").Value, e => e.Value);
        }

        public virtual bool Contains(string key)
        {
            return element.Elements(elementName).Any(e => e.Attribute("name") != null && e.Attribute("name").Value == key);
        }

        public virtual bool ContainsAll(string[] keys)
        {
            // True when every entry's key is in keys, not when every key is present. No entries
            // gives true. For keys {"a","b"} and one entry "a", the result is true.
            return element.Elements(elementName).All(e => e.Attribute("name") != null && keys.Contains(e.Attribute("name").Value));
        }

        protected virtual void SetElement(string element, string value)
        {
            var child = this.element.Element(element);
            // Element(element) finds the first child with that name; if there is none, a new child
            // is appended.
            if (child == null)
            {
                child = new System.Xml.Linq.XElement(element);
                this.element.Add(child);
            }
            // A null value leaves an existing text unchanged, and a new child stays empty.
            if (value != null)
            {
                child.Value = value;
            }
        }


        protected virtual void AddOrUpdate(string name, string value)
        {
            var item = System.Linq.Enumerable.FirstOrDefault(element.Elements(elementName), e => e.Attribute("name") != null && e.Attribute("name").Value == name);
            if (item == null)
            {
                item = new System.Xml.Linq.XElement(elementName);
                item.Add(new System.Xml.Linq.XAttribute("name", name));
                element.Add(item);
            }
            // With a null value, a missing key becomes an entry with empty text, and an existing
            // value is kept.
            if (value != null)
            {
                item.Value = value;
            }
        }

        protected virtual string GetElement(string element)
        {
            var child = this.element.Element(element);
            if (child == null)
            {
                // Null marks a missing child, as distinct from an empty string value.
                return null;
            }
            return child.Value;
        }

        protected virtual string GetAttributeValue(string name)
        {
            var item = System.Linq.Enumerable.FirstOrDefault(element.Elements(elementName), e => e.Attribute("name") != null && e.Attribute("name").Value == name);
            if (item == null)
            {
                // Returns null for an absent key and "" for a key present with empty text.
                return null;
            }
            return item.Value;
        }
    }
}
