using CloudClient.Export;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace CloudClient.Model
{
    /// <summary>
    /// Holds one account's settings. Name, provider, display name, description and password start
    /// as empty strings, Id starts null, and typed extra values live in Properties.
    /// </summary>
    public class Account
    {
        internal const string UserID = "UserID";
        private System.Nullable<uint> m_IteratorPredicate;
        private string processorPredicate;
        private string _HelperPredicate;
        private string descriptorPredicate;
        private bool m_DicPredicate;
        private string mapperPredicate;
        private string _GlobalPredicate;
        private bool _PrototypePredicate;
        private Dictionary<string, object> servicePredicate;

        public string Name { get => _HelperPredicate; set => _HelperPredicate = value; }
        public string DisplayName { get => processorPredicate; set => processorPredicate = value; }
        public string Description { get => descriptorPredicate; set => descriptorPredicate = value; }
        public string Provider { get => mapperPredicate; set => mapperPredicate = value; }
        public string Password { get => _GlobalPredicate; set => _GlobalPredicate = value; }
        public uint? Id { get => m_IteratorPredicate; set => m_IteratorPredicate = value; }
        /// <summary>
        /// The constructor clears it and nothing here reads it.
        /// </summary>
        public bool Reloaded { get => m_DicPredicate; set => m_DicPredicate = value; }
        /// <summary>
        /// Decides whether ExportToXmlElementRaw writes the stored password. Without it an
        /// empty Password attribute is written. InitFromXmlNode turns this on whenever it loads a
        /// non-empty password, so a loaded password is written again.
        /// </summary>
        public bool SavePassword { get => _PrototypePredicate; set => _PrototypePredicate = value; }

        internal Dictionary<string, object> Properties { get => servicePredicate; set => servicePredicate = value; }

        public Account()
        {
            Reloaded = false;
            Name = "";
            DisplayName = "";
            Description = "";
            Provider = "";
            Password = "";
            SavePassword = false;
            Properties = new Dictionary<string, object>();
        }

        /// <summary>
        /// A null value removes the key, and any other value adds or replaces it.
        /// </summary>
        public void SetProperty(string config, Object b)
        {
            if (b != null)
            {
                if (!Properties.ContainsKey(config)) Properties.Add(config, b);
                else
                {
                    Object a = Properties[config];
                    // Assigns only when the value differs by Equals. Arrays compare by reference,
                    // so an equal copy of an array still replaces the old one.
                    if (!b.Equals(a)) Properties[config] = b;
                }
            }
            else
            {
                if (Properties.ContainsKey(config)) Properties.Remove(config);
            }
        }

        /// <summary>
        /// Same as SetProperty(config, b); the plug-ins that pass a third argument (save the accounts
        /// at once when true) get no more than that here.
        /// </summary>
        public void SetProperty(string config, Object b, bool save)
        {
            SetProperty(config, b);
        }

        /// <summary>
        /// Returns the stored value. On a missing key it stores pred as the default and returns it,
        /// so reading also writes. A null default is returned but never stored.
        /// </summary>
        public Object GetProperty(string last, Object pred)
        {
            if (Properties.ContainsKey(last))
                return Properties[last];
            else
            {
                if (pred != null) Properties[last] = pred;
                return pred;
            }
        }

        /// <summary>
        /// Throws if the key is missing and result is null, because ToString is then called on
        /// null. A stored value of another type comes back through its own ToString.
        /// </summary>
        public string GetPropertyString(string instance, string result)
        {
            return GetProperty(instance, result).ToString();
        }
        /// <summary>
        /// The cast throws if the stored value under ident is not a bool, for example a string left
        /// by a hand-edited file.
        /// </summary>
        public bool GetPropertyBool(string ident, bool iscfg)
        {
            return (bool)GetProperty(ident, iscfg);
        }

        /// <summary>
        /// Loads this account from an account element and returns false on the first property that
        /// fails to parse. Fields and properties read before the failure keep their new values.
        /// </summary>
        public bool InitFromXmlNode(XmlElement element)
        {
            Name = element.GetAttribute("Name");
            Provider = element.GetAttribute("Provider");
            // A stored TeraCLOUD provider is renamed to InfiniCLOUD on load.
            if (Provider == "TeraCLOUD")
                Provider = "InfiniCLOUD";
            DisplayName = element.GetAttribute("DisplayName");
            Description = element.GetAttribute("Description");
            // Id and Password keep their earlier values when the attribute is absent, because only
            // present attributes overwrite them.
            if (element.HasAttribute("Id"))
                Id = uint.Parse(element.GetAttribute("Id"));
            if (element.HasAttribute("Password"))
                Password = element.GetAttribute("Password");
            if (!string.IsNullOrEmpty(Password)) SavePassword = true;

            // An empty display name falls back to Name.
            if (string.IsNullOrEmpty(DisplayName))
                DisplayName = Name;
            // Clearing first means keys from an earlier load are dropped, not merged with the new
            // ones.
            Properties.Clear();
            // This cast assumes every child node is an element. A comment or text node under the
            // account element throws an InvalidCastException, which is not caught here.
            foreach (XmlElement xe in element.ChildNodes)
            {
                if (xe.Name == "property")
                {
                    try
                    {
                        // A property with no type attribute fails here and makes the whole load
                        // return false.
                        string type = xe.Attributes["type"].InnerText;
                        switch (type)
                        {
                            case "int":
                                // The numeric Parse calls use the current culture, so a file
                                // written under one culture can fail to load under another, for
                                // example a comma decimal in a float or double.
                                Properties[xe.Attributes["key"].InnerText] = int.Parse(xe.Attributes["value"].InnerText); break;
                            case "uint":
                                Properties[xe.Attributes["key"].InnerText] = uint.Parse(xe.Attributes["value"].InnerText); break;
                            case "enum":
                                // Enums come back as their name string, not as the enum type.
                                // Callers must convert the string themselves.
                                Properties[xe.Attributes["key"].InnerText] = xe.Attributes["value"].InnerText; break;
                            case "bool":
                                Properties[xe.Attributes["key"].InnerText] = bool.Parse(xe.Attributes["value"].InnerText); break;
                            case "byte":
                                Properties[xe.Attributes["key"].InnerText] = byte.Parse(xe.Attributes["value"].InnerText); break;
                            case "short":
                                Properties[xe.Attributes["key"].InnerText] = short.Parse(xe.Attributes["value"].InnerText); break;
                            case "ushort":
                                Properties[xe.Attributes["key"].InnerText] = ushort.Parse(xe.Attributes["value"].InnerText); break;
                            case "float":
                                Properties[xe.Attributes["key"].InnerText] = float.Parse(xe.Attributes["value"].InnerText); break;
                            case "long":
                                Properties[xe.Attributes["key"].InnerText] = long.Parse(xe.Attributes["value"].InnerText); break;
                            case "ulong":
                                Properties[xe.Attributes["key"].InnerText] = ulong.Parse(xe.Attributes["value"].InnerText); break;
                            case "double":
                                Properties[xe.Attributes["key"].InnerText] = double.Parse(xe.Attributes["value"].InnerText); break;
                            case "byte[]":
                                byte[] barr = null;
                                barr = Convert.FromBase64String(xe.Attributes["value"].InnerText);
                                Properties[xe.Attributes["key"].InnerText] = barr;
                                break;
                            case "string":
                                Properties[xe.Attributes["key"].InnerText] = xe.Attributes["value"].InnerText; break;
                            case "stringdec":
                                // Stringdec values are decoded on load. ExportToXmlElement writes them when
                                // ProtectString returns a non-empty result.
                                string valuefc = Utils.UnProtectString(xe.Attributes["value"].InnerText);
                                Properties[xe.Attributes["key"].InnerText] = valuefc; break;
                            case "string[]":
                                // A string[] with no entries is skipped, so an empty array saved
                                // by the writers does not come back on load.
                                if (!xe.HasChildNodes)
                                    continue;
                                // Sized by ChildNodes.Count, so every child must be an element for
                                // the cast in the next loop.
                                string[] target = new string[xe.ChildNodes.Count];
                                int ij = 0;
                                foreach (XmlElement entry in xe)
                                {
                                    target[ij] = entry.InnerText;
                                    ij++;
                                }
                                Properties[xe.Attributes["key"].InnerText] = target;
                                break;
                            case "DateTime":
                                // A DateTime that will not parse becomes DateTime.MinValue, so the
                                // rest of the load goes on.
                                try
                                { Properties[xe.Attributes["key"].InnerText] = DateTime.Parse(xe.Attributes["value"].InnerText); }
                                catch { Properties[xe.Attributes["key"].InnerText] = DateTime.MinValue; }
                                break;
                            // Unknown types are skipped and do not fail the load.
                            default: continue;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the account with the stored password, when SavePassword is set, and with string
        /// properties in plain text. Compare ExportToXmlElement, which encodes strings.
        /// </summary>
        public XmlElement ExportToXmlElementRaw(XmlElement param)
        {

            XmlElement account = param.OwnerDocument.CreateElement("account");
            XmlAttribute name = param.OwnerDocument.CreateAttribute("Name");
            name.Value = Name;
            account.Attributes.Append(name);
            XmlAttribute provider = param.OwnerDocument.CreateAttribute("Provider");
            provider.Value = Provider;
            account.Attributes.Append(provider);
            XmlAttribute displayname = param.OwnerDocument.CreateAttribute("DisplayName");
            displayname.Value = DisplayName;
            account.Attributes.Append(displayname);
            XmlAttribute description = param.OwnerDocument.CreateAttribute("Description");
            description.Value = Description;
            account.Attributes.Append(description);
            // Id is written only when it is set. InitFromXmlNode reads it back with uint.Parse.
            if (Id != null)
            {
                XmlAttribute id = param.OwnerDocument.CreateAttribute("Id");
                id.Value = Id.ToString();
                account.Attributes.Append(id);
            }
            XmlAttribute pass = param.OwnerDocument.CreateAttribute("Password");
            pass.Value = SavePassword ? Password : "";
            account.Attributes.Append(pass);

            XmlDocument xcontainer = param.OwnerDocument;
            // Null values are skipped. A value matching none of the types below still gets a
            // property element, just with no type attribute. InitFromXmlNode then fails on that element
            // and stops loading.
            foreach (KeyValuePair<string, Object> kvp in Properties)
            {
                if (kvp.Value != null)
                {
                    string type = "";
                    XmlElement conf = xcontainer.CreateElement("property");
                    XmlAttribute attr = xcontainer.CreateAttribute("key");
                    attr.InnerText = kvp.Key.ToString();
                    conf.Attributes.Append(attr);
                    if (kvp.Value is byte)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "byte";
                    }
                    if (kvp.Value is int)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "int";
                    }
                    if (kvp.Value is uint)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "uint";
                    }
                    if (kvp.Value is bool)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "bool";
                    }
                    if (kvp.Value is short)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "short";
                    }
                    if (kvp.Value is ushort)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "ushort";
                    }
                    if (kvp.Value is float)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "float";
                    }
                    if (kvp.Value is long)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "long";
                    }
                    if (kvp.Value is ulong)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "ulong";
                    }
                    if (kvp.Value is double)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "double";
                    }
                    if (kvp.Value is string)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "string";
                    }
                    if (kvp.Value is string[])
                    {
                        type = "string[]";
                        foreach (string entry in (string[])kvp.Value)
                        {
                            XmlElement xe = xcontainer.CreateElement("entry");
                            xe.InnerText = entry;
                            conf.AppendChild(xe);
                        }
                    }
                    if (kvp.Value is byte[])
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = Convert.ToBase64String((byte[])kvp.Value);
                        conf.Attributes.Append(value);
                        type = "byte[]";
                    }
                    // Is checks are not exclusive, but no value matches more than one branch, so
                    // each property gets one value attribute.
                    if (kvp.Value is Enum)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "enum";
                    }
                    if (kvp.Value is DateTime)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        // Uses the current culture's format, which DateTime.Parse on load must
                        // read back the same way.
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "DateTime";
                    }
                    if (type != "")
                    {
                        XmlAttribute datatype = xcontainer.CreateAttribute("type");
                        datatype.InnerText = type;
                        conf.Attributes.Append(datatype);
                    }
                    account.AppendChild(conf);
                }

            }



            return account;
        }

        /// <summary>
        /// Same output as ExportToXmlElementRaw except that a string whose ProtectString result is
        /// non-empty is stored as stringdec.
        /// </summary>
        public XmlElement ExportToXmlElement(XmlElement instance)
        {

            XmlElement account = instance.OwnerDocument.CreateElement("account");
            XmlAttribute name = instance.OwnerDocument.CreateAttribute("Name");
            name.Value = Name;
            account.Attributes.Append(name);
            XmlAttribute provider = instance.OwnerDocument.CreateAttribute("Provider");
            provider.Value = Provider;
            account.Attributes.Append(provider);
            XmlAttribute displayname = instance.OwnerDocument.CreateAttribute("DisplayName");
            displayname.Value = DisplayName;
            account.Attributes.Append(displayname);
            XmlAttribute description = instance.OwnerDocument.CreateAttribute("Description");
            description.Value = Description;
            account.Attributes.Append(description);
            if (Id != null)
            {
                XmlAttribute id = instance.OwnerDocument.CreateAttribute("Id");
                id.Value = Id.ToString();
                account.Attributes.Append(id);
            }
            XmlAttribute pass = instance.OwnerDocument.CreateAttribute("Password");
            pass.Value = SavePassword ? Password : "";
            account.Attributes.Append(pass);
            XmlDocument xcontainer = instance.OwnerDocument;
            foreach (KeyValuePair<string, Object> kvp in Properties)
            {
                if (kvp.Value != null)
                {
                    string type = "";
                    XmlElement conf = xcontainer.CreateElement("property");
                    XmlAttribute attr = xcontainer.CreateAttribute("key");
                    attr.InnerText = kvp.Key.ToString();
                    conf.Attributes.Append(attr);
                    if (kvp.Value is byte)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "byte";
                    }
                    if (kvp.Value is int)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "int";
                    }
                    if (kvp.Value is uint)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "uint";
                    }
                    if (kvp.Value is bool)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "bool";
                    }
                    if (kvp.Value is short)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "short";
                    }
                    if (kvp.Value is ushort)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "ushort";
                    }
                    if (kvp.Value is float)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "float";
                    }
                    if (kvp.Value is long)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "long";
                    }
                    if (kvp.Value is ulong)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "ulong";
                    }
                    if (kvp.Value is double)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "double";
                    }
                    if (kvp.Value is string)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        string um = kvp.Value.ToString();
                        string t = Utils.ProtectString(um);
                        // Falls back to the plain string when ProtectString gives null or empty.
                        if (!string.IsNullOrEmpty(t))
                        {
                            value.InnerText = t;
                            type = "stringdec";
                        }
                        else
                        {
                            value.InnerText = um;
                            type = "string";
                        }

                        conf.Attributes.Append(value);
                    }
                    if (kvp.Value is string[])
                    {
                        type = "string[]";
                        foreach (string entry in (string[])kvp.Value)
                        {
                            XmlElement xe = xcontainer.CreateElement("entry");
                            xe.InnerText = entry;

                            conf.AppendChild(xe);
                        }
                    }
                    if (kvp.Value is byte[])
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = Convert.ToBase64String((byte[])kvp.Value);
                        conf.Attributes.Append(value);
                        type = "byte[]";
                    }
                    if (kvp.Value is Enum)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "enum";
                    }
                    if (kvp.Value is DateTime)
                    {
                        XmlAttribute value = xcontainer.CreateAttribute("value");
                        value.InnerText = kvp.Value.ToString();
                        conf.Attributes.Append(value);
                        type = "DateTime";
                    }
                    if (type != "")
                    {
                        XmlAttribute datatype = xcontainer.CreateAttribute("type");
                        datatype.InnerText = type;
                        conf.Attributes.Append(datatype);
                    }
                    account.AppendChild(conf);
                }

            }



            return account;
        }
    }
}
