/*
 * Keeps typed settings in an in-memory Hashtable keyed by string and persists them as one XML file
 * in a chosen or default directory. The constructor reads the file at once through Load and
 * TryLoad, which parse each property element by its type attribute, while Save rebuilds the whole
 * document from the table through GetPropertiesNode. The typed getters rest either on GetOrAdd,
 * which stores a non-null default, or on GetValue, which asks ValueRequested subscribers about a
 * missing key. Setters raise ValueChanged and may keep a value taken back from the args, and keys
 * set as transient stay in memory but are left out of the saved file.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Text;
using DoHRdoU0fgxr067Y9Sq;
using jAbfZDUHTuM6fGXn5WX;
using yrqX2QUs1qMZJ63IXpt;

namespace Preferences
{
	internal class PreferenceStore
	{
        /// <summary>
        /// Holds every setting by key; getters, setters and saving all work on this one table, and
        /// values read from a file replace keys of the same name.
        /// </summary>
        protected Hashtable dynamicProperties;
        /// <summary>
        /// Keys written through SetTransientValue, which GetPropertiesNode skips on save; a key is
        /// appended on every such call, so it can appear more than once.
        /// </summary>
        protected ArrayList TransientKeys;
		protected string preferencesDirectory;
		protected string preferencesFile;
		/// <summary>
		/// Written into the root element on save, and also picks how byte arrays are encoded in
		/// GetPropertiesNode.
		/// </summary>
		protected string FormatVersion;
		/// <summary>
		/// Set by TryLoad from the root's version attribute and passed on to FileLoaded handlers.
		/// </summary>
		protected string LoadedVersion;
		protected string RootElementName;

		public delegate void ValueRequestedHandler(object sender, ValueRequestedArgs e);
		public delegate void ValueChangedHandler(object sender, ValueChangedArgs e);
		public delegate void FileLoadedHandler(object sender, FileLoadedArgs e);

		public event ValueChangedHandler ValueChanged;
		public event ValueRequestedHandler ValueRequested;
		public event FileLoadedHandler FileLoaded;

		public string FileName
		{
			get
			{
				return this.preferencesFile;
			}
			set
			{
				if (this.preferencesFile != value)
				{
					this.preferencesFile = value;
				}
			}
		}

		public string Version
		{
			get
			{
				return this.FormatVersion;
			}
			set
			{
				this.FormatVersion = value;
			}
		}

		/// <summary>
		/// Reading the path also creates the directory if it is missing; a failure to create it is
		/// swallowed, so callers still get the path and cannot assume the directory exists.
		/// </summary>
		public string Directory
		{
			get
			{
				try
				{
					if (!System.IO.Directory.Exists(this.preferencesDirectory)) System.IO.Directory.CreateDirectory(this.preferencesDirectory);
				}
				catch
				{
				}
				return this.preferencesDirectory;
			}
			set
			{
				if (this.preferencesDirectory != value)
				{
					this.preferencesDirectory = value;
				}
			}
		}

        /// <summary>
        /// Built from the Directory of the object reached through AppServices.AppContext, not from
        /// this instance's own directory, plus the fixed name license.xml.
        /// </summary>
        internal string LicenseFilePath
        {
            get
            {
                return System.IO.Path.Combine(AppServices.AppContext.uHpFD5mwYW().WKeFC9sTpq.Directory, "license.xml");
            }
        }

        /// <summary>
        /// The result ends in a separator: the roaming application data folder, then the value from
        /// StringUtils.SizeFormatter.nMWemhuDb1(), then another separator.
        /// </summary>
        public static string GetDefaultDirectory()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            folder += Path.DirectorySeparatorChar + StringUtils.SizeFormatter.nMWemhuDb1() + Path.DirectorySeparatorChar;
            return folder;
        }

        /// <summary>
        /// An empty directory string selects GetDefaultDirectory, and directory must not be null
        /// since its Length is read. Load runs at once, and any failure, such as a directory that
        /// cannot be created, is swallowed, leaving whatever was read so far.
        /// </summary>
        public PreferenceStore(string directory, string file)
        {
            this.dynamicProperties = new Hashtable();
            this.TransientKeys = new ArrayList();
            // The root element name comes from the same call GetDefaultDirectory uses;
            // FormatVersion 0.1 matches neither special case in GetPropertiesNode, so byte arrays
            // are saved as Base64.
            this.RootElementName = StringUtils.SizeFormatter.nMWemhuDb1();
            this.FormatVersion = "0.1";
            if (directory.Length == 0)
            {
                this.preferencesDirectory = GetDefaultDirectory();
            }
            else
            {
                this.preferencesDirectory = directory;
            }
            this.preferencesFile = file;
            try
            {
                Load();
            }
            catch
            {
            }
        }

        public void Load()
        {
            // An empty directory skips creation, and Path.Combine then yields the bare file name,
            // resolved against the working directory; CreateDirectory failures reach the caller,
            // unlike load errors, which TryLoad absorbs.
            if (this.preferencesDirectory != "" && !System.IO.Directory.Exists(this.preferencesDirectory))
            {
                System.IO.Directory.CreateDirectory(this.preferencesDirectory);
            }
            this.TryLoad(Path.Combine(this.preferencesDirectory, this.preferencesFile));
        }

        public void Save()
        {
            if (this.preferencesDirectory != "" && !System.IO.Directory.Exists(this.preferencesDirectory))
            {
                System.IO.Directory.CreateDirectory(this.preferencesDirectory);
            }
            // Same directory rule as Load; the write itself does not throw, since SaveToFile logs
            // and swallows its errors.
            this.SaveToFile(Path.Combine(this.preferencesDirectory, this.preferencesFile));
        }

        /// <summary>
        /// Returns false and raises no event when the file is missing, is not well-formed XML, or
        /// its root has no version attribute; FileLoaded fires only after the properties have been
        /// read.
        /// </summary>
        protected bool TryLoad(string filePath)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(filePath);
                this.LoadedVersion = xmlDoc.DocumentElement.Attributes["version"].InnerText;
                // A root without a properties child passes null, which throws inside
                // ReadProperties and is reported as a failed load.
                this.ReadProperties(xmlDoc.DocumentElement["properties"]);
            }
            catch (Exception)
            {
                return false;
            }
            this.OnFileLoaded(new FileLoadedArgs(this.LoadedVersion));
            return true;
        }

        protected void SaveToFile(string filePath)
        {
            // Locking on the instance keeps concurrent saves of this store apart; other members
            // take no lock, and if the table changes while GetPropertiesNode enumerates it, the
            // enumerator throws and the save is only logged.
            lock (this)
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // RootElementName and FormatVersion are pasted into the markup unescaped, so
                    // both must be valid in that position; the version attribute written here is
                    // what TryLoad requires when reading.
                    xmlDoc.LoadXml("<?xml version=\"1.0\"?>" + '\n' + '<' + this.RootElementName + " version = \"" + this.FormatVersion + "\" />");
                    xmlDoc.DocumentElement.AppendChild(this.GetPropertiesNode(xmlDoc));
                    // Writes to the path made from the directory and file fields, replacing any
                    // existing file.
                    xmlDoc.Save(Path.Combine(this.preferencesDirectory, this.preferencesFile));
                    return;
                }
                catch (Exception ex)
                {
                    // The failure is only logged at Detailed importance; callers get no signal
                    // that the file was not written.
                    CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Detailed, "Could not save preferences file: " + ex.ToString());

                    return;
                }
            }
        }

        /// <summary>
        /// Each property element yields at most one table entry: the type attribute picks the
        /// parser, an unknown type is ignored, and a missing attribute or parse error drops just
        /// that element while the rest still load.
        /// </summary>
        protected void ReadProperties(XmlElement propertiesNode)
        {
            foreach (XmlElement node in propertiesNode.ChildNodes)
            {
                if (node.Name == "property")
                {
                    try
                    {
                        string type = node.Attributes["type"].InnerText;
                        switch (type)
                        {
                        case "ushort":
                            this.dynamicProperties[node.Attributes["key"].InnerText] = ushort.Parse(node.Attributes["value"].InnerText);
                            break;
                        case "string":
                            this.dynamicProperties[node.Attributes["key"].InnerText] = node.Attributes["value"].InnerText;
                            break;
                        // Entry children become an array sized by the child count; a property with
                        // no children stores nothing, so an empty array saved earlier loads as an
                        // absent key.
                        case "string[]":
                            if (node.HasChildNodes)
                            {
                                string[] s = new string[node.ChildNodes.Count];
                                int sCount = 0;
                                foreach (XmlElement entryNode in node)
                                {
                                    s[sCount] = entryNode.InnerText;
                                    sCount++;
                                }
                                this.dynamicProperties[node.Attributes["key"].InnerText] = s;
                            }
                            break;
                        // Always decoded as Base64, whatever LoadedVersion says.
                        case "byte[]":
                            {
                                byte[] b = null;
                                b = Convert.FromBase64String(node.Attributes["value"].InnerText);
                                this.dynamicProperties[node.Attributes["key"].InnerText] = b;
                            }
                            break;
                        case "byte":
                            this.dynamicProperties[node.Attributes["key"].InnerText] = byte.Parse(node.Attributes["value"].InnerText);
                            break;
                        // Enum values come back as their name string, since the enum type is not
                        // saved; GetEnum turns the name back into a value of the default's type.
                        case "enum":
                            this.dynamicProperties[node.Attributes["key"].InnerText] = node.Attributes["value"].InnerText;
                            break;
                        case "int":
                            this.dynamicProperties[node.Attributes["key"].InnerText] = int.Parse(node.Attributes["value"].InnerText);
                            break;
                        case "ulong":
                            this.dynamicProperties[node.Attributes["key"].InnerText] = ulong.Parse(node.Attributes["value"].InnerText);
                            break;
                        // Numbers are parsed here, and formatted in GetPropertiesNode, with the
                        // current culture, so a file reads back as written only under a culture
                        // with the same number format.
                        case "double":
                            this.dynamicProperties[node.Attributes["key"].InnerText] = double.Parse(node.Attributes["value"].InnerText);
                            break;
                        case "float":
                            this.dynamicProperties[node.Attributes["key"].InnerText] = float.Parse(node.Attributes["value"].InnerText);
                            break;
                        case "short":
                            this.dynamicProperties[node.Attributes["key"].InnerText] = short.Parse(node.Attributes["value"].InnerText);
                            break;
                        case "long":
                            this.dynamicProperties[node.Attributes["key"].InnerText] = long.Parse(node.Attributes["value"].InnerText);
                            break;
                        // bool.Parse accepts the True and False that Boolean.ToString writes,
                        // ignoring case.
                        case "bool":
                            this.dynamicProperties[node.Attributes["key"].InnerText] = bool.Parse(node.Attributes["value"].InnerText);
                            break;
                        case "uint":
                            this.dynamicProperties[node.Attributes["key"].InnerText] = uint.Parse(node.Attributes["value"].InnerText);
                            break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Builds the properties element from every table entry except null values and transient
        /// keys. XmlElement values are deep-imported as they stand; the others become a property
        /// element with a key, a value attribute or entry children, and a type attribute that
        /// ReadProperties reads back.
        /// </summary>
        private XmlElement GetPropertiesNode(XmlDocument xmlDoc)
        {
            XmlElement propertiesNode = xmlDoc.CreateElement("properties");
            foreach (DictionaryEntry entry in this.dynamicProperties)
            {
                if (entry.Value != null && !this.TransientKeys.Contains(entry.Key))
                {
                    if (entry.Value is XmlElement)
                    {
                        propertiesNode.AppendChild(xmlDoc.ImportNode((XmlElement)entry.Value, true));
                    }
                    else
                    {
                        String type = "";
                        XmlElement propertyNode = xmlDoc.CreateElement("property");
                        XmlAttribute attr = xmlDoc.CreateAttribute("key");
                        attr.InnerText = entry.Key.ToString();
                        propertyNode.Attributes.Append(attr);
                        // The type checks are separate ifs, but a boxed value matches at most one
                        // of them; a boxed enum does not test as int, so only the Enum check below
                        // takes it.
                        if (entry.Value is byte)
                        {
                            XmlAttribute attrValue = xmlDoc.CreateAttribute("value");
                            attrValue.InnerText = entry.Value.ToString();
                            propertyNode.Attributes.Append(attrValue);
                            type = "byte";
                        }
                        if (entry.Value is int)
                        {
                            XmlAttribute attrValue = xmlDoc.CreateAttribute("value");
                            attrValue.InnerText = entry.Value.ToString();
                            propertyNode.Attributes.Append(attrValue);
                            type = "int";
                        }
                        if (entry.Value is uint)
                        {
                            XmlAttribute attrValue = xmlDoc.CreateAttribute("value");
                            attrValue.InnerText = entry.Value.ToString();
                            propertyNode.Attributes.Append(attrValue);
                            type = "uint";
                        }
                        if (entry.Value is bool)
                        {
                            XmlAttribute attrValue = xmlDoc.CreateAttribute("value");
                            attrValue.InnerText = entry.Value.ToString();
                            propertyNode.Attributes.Append(attrValue);
                            type = "bool";
                        }
                        if (entry.Value is short)
                        {
                            XmlAttribute attrValue = xmlDoc.CreateAttribute("value");
                            attrValue.InnerText = entry.Value.ToString();
                            propertyNode.Attributes.Append(attrValue);
                            type = "short";
                        }
                        if (entry.Value is ushort)
                        {
                            XmlAttribute attrValue = xmlDoc.CreateAttribute("value");
                            attrValue.InnerText = entry.Value.ToString();
                            propertyNode.Attributes.Append(attrValue);
                            type = "ushort";
                        }
                        if (entry.Value is float)
                        {
                            XmlAttribute attrValue = xmlDoc.CreateAttribute("value");
                            attrValue.InnerText = entry.Value.ToString();
                            propertyNode.Attributes.Append(attrValue);
                            type = "float";
                        }
                        if (entry.Value is long)
                        {
                            XmlAttribute attrValue = xmlDoc.CreateAttribute("value");
                            attrValue.InnerText = entry.Value.ToString();
                            propertyNode.Attributes.Append(attrValue);
                            type = "long";
                        }
                        if (entry.Value is ulong)
                        {
                            XmlAttribute attrValue = xmlDoc.CreateAttribute("value");
                            attrValue.InnerText = entry.Value.ToString();
                            propertyNode.Attributes.Append(attrValue);
                            type = "ulong";
                        }
                        if (entry.Value is double)
                        {
                            XmlAttribute attrValue = xmlDoc.CreateAttribute("value");
                            attrValue.InnerText = entry.Value.ToString();
                            propertyNode.Attributes.Append(attrValue);
                            type = "double";
                        }
                        if (entry.Value is string)
                        {
                            XmlAttribute attrValue = xmlDoc.CreateAttribute("value");
                            attrValue.InnerText = entry.Value.ToString();
                            propertyNode.Attributes.Append(attrValue);
                            type = "string";
                        }
                        // Each string becomes an entry child in array order, and no value
                        // attribute is written for a string array.
                        if (entry.Value is string[])
                        {
                            type = "string[]";
                            foreach (string s in (string[])entry.Value)
                            {
                                XmlElement entryNode = xmlDoc.CreateElement("entry");
                                entryNode.InnerText = s;
                                propertyNode.AppendChild(entryNode);
                            }
                        }
                        if (entry.Value is byte[])
                        {
                            XmlAttribute attrValue = xmlDoc.CreateAttribute("value");
                            // The encoding of byte arrays depends on FormatVersion. A version
                            // matching neither case is written as Base64.
                            switch (this.FormatVersion)
                            {
                            case "0.01":
                                attrValue.InnerText = Encoding.Default.GetString((byte[])entry.Value);
                                break;
                            case "0.02":
                            default:
                                attrValue.InnerText = Convert.ToBase64String((byte[])entry.Value);
                                break;
                            }
                            propertyNode.Attributes.Append(attrValue);
                            type = "byte[]";
                        }
                        // Writes the member name; for example FileAccess.Read is saved as Read
                        // with type enum.
                        if (entry.Value is Enum)
                        {
                            XmlAttribute attrValue = xmlDoc.CreateAttribute("value");
                            attrValue.InnerText = entry.Value.ToString();
                            propertyNode.Attributes.Append(attrValue);
                            type = "enum";
                        }
                        // A value of any other type, such as a DateTime, gets no type attribute;
                        // ReadProperties then throws on the missing attribute and skips that
                        // element, so such a setting lasts only until the next load.
                        if (type != "")
                        {
                            XmlAttribute typeAttr = xmlDoc.CreateAttribute("type");
                            typeAttr.InnerText = type;
                            propertyNode.Attributes.Append(typeAttr);
                        }
                        propertiesNode.AppendChild(propertyNode);
                    }
                }
            }
            return propertiesNode;
        }

        /// <summary>
        /// Returns the stored value when the key exists, even if its type differs from the default.
        /// Otherwise a non-null default is stored, so it is kept and later saved, while a null
        /// default is returned but not stored.
        /// </summary>
        public object GetOrAdd(string key, object defaultValue)
        {
			if (!this.dynamicProperties.ContainsKey(key))
			{
				if (defaultValue != null)
				{
					this.dynamicProperties[key] = defaultValue;
				}
				return defaultValue;
			}
			return this.dynamicProperties[key];
		}

		/// <summary>
		/// For a missing key, ValueRequested handlers may set e.Value, and a non-null answer is
		/// cached in the table. With no answer the Hashtable indexer returns null, so the
		/// value-type getters below throw when unboxing it.
		/// </summary>
		public object GetValue(string key)
		{
			if (!this.dynamicProperties.ContainsKey(key))
			{
				object defaultValue = null;
				ValueRequestedArgs e = new ValueRequestedArgs(key, defaultValue);
				this.OnValueRequested(e);
				if (e.Value != null)
				{
					this.dynamicProperties[key] = e.Value;
					return e.Value;
				}
			}
			return this.dynamicProperties[key];
		}

		public byte GetByte(string key, byte defaultValue)
		{
			return (byte)this.GetOrAdd(key, defaultValue);
		}
		public byte GetByte(string key)
		{
			return (byte)this.GetValue(key);
		}

		public int GetInt(string key, int defaultValue)
		{
			return (int)this.GetOrAdd(key, defaultValue);
		}
		public int GetInt(string key)
		{
			return (int)this.GetValue(key);
		}

		/// <summary>
		/// A key loaded from a file as type int arrives as a boxed int, which cannot unbox straight
		/// to uint, so it is unboxed as int first; for example a stored int 7 returns 7u. Any other
		/// stored type throws.
		/// </summary>
		public uint GetUInt(string key, uint defaultValue)
		{
			object property = this.GetOrAdd(key, defaultValue);
			if (property is uint)
			{
				return (uint)property;
			}
			return (uint)(int)property;
		}
		/// <summary>
		/// Same rule as the overload above, with the type tested by an exact GetType match.
		/// </summary>
		public uint GetUInt(string key)
		{
			object property = this.GetValue(key);
			if (property.GetType() == typeof(uint))
			{
				return (uint)property;
			}
			return (uint)(int)property;
		}

		public bool GetBool(string key, bool defaultValue)
		{
			return (bool)this.GetOrAdd(key, defaultValue);
		}
		public bool GetBool(string key)
		{
			return (bool)this.GetValue(key);
		}

		public short GetShort(string key, short defaultValue)
		{
			return (short)this.GetOrAdd(key, defaultValue);
		}
		public short GetShort(string key)
		{
			return (short)this.GetValue(key);
		}

		public ushort GetUShort(string key, ushort defaultValue)
		{
			return (ushort)this.GetOrAdd(key, defaultValue);
		}
		public ushort GetUShort(string key)
		{
			return (ushort)this.GetValue(key);
		}

		public float GetFloat(string key, float defaultValue)
		{
			return (float)this.GetOrAdd(key, defaultValue);
		}
		public float GetFloat(string key)
		{
			return (float)this.GetValue(key);
		}

		public long GetLong(string key, long defaultValue)
		{
			return (long)this.GetOrAdd(key, defaultValue);
		}
		public long GetLong(string key)
		{
			return (long)this.GetValue(key);
		}

		public ulong GetULong(string key, ulong defaultValue)
		{
			return (ulong)this.GetOrAdd(key, defaultValue);
		}
		public ulong GetULong(string key)
		{
			return (ulong)this.GetValue(key);
		}

		public double GetDouble(string key, double defaultValue)
		{
			return (double)this.GetOrAdd(key, defaultValue);
		}
		public double GetDouble(string key)
		{
			return (double)this.GetValue(key);
		}

		/// <summary>
		/// Returns the stored value's ToString, so a non-string value such as an int 5 comes back
		/// as the text 5.
		/// </summary>
		public string GetString(string key, string defaultValue)
		{
			return this.GetOrAdd(key, defaultValue).ToString();
		}
		public string GetString(string key)
		{
			return this.GetValue(key).ToString();
		}

		public byte[] GetBytes(string key, byte[] defaultValue)
		{
			return (byte[])this.GetOrAdd(key, defaultValue);
		}
		public byte[] GetBytes(string key)
		{
			return (byte[])this.GetValue(key);
		}

		public string[] GetStrings(string key, string[] defaultValue)
		{
			return (string[])this.GetOrAdd(key, defaultValue);
		}
		public string[] GetStrings(string key)
		{
			return (string[])this.GetValue(key);
		}

		/// <summary>
		/// defaultValue must not be null, since it supplies the enum type; a stored enum value and
		/// a name loaded from a file both parse through their ToString, and a name that is not a
		/// member of that type throws.
		/// </summary>
		public Enum GetEnum(string key, Enum defaultValue)
		{
			return (Enum)Enum.Parse(defaultValue.GetType(), this.GetOrAdd(key, defaultValue).ToString());
		}

		/// <summary>
		/// A null value removes the key instead of storing null. Values equal by Equals on the
		/// boxed objects raise no event: an int 5 over a stored int 5 is skipped, but an int 5 over
		/// a stored long 5 counts as a change.
		/// </summary>
		public void SetValue(string key, object value)
		{
			if (value != null)
			{
				object oldValue = this.dynamicProperties[key];
				if (!value.Equals(oldValue))
				{
					this.dynamicProperties[key] = value;
					ValueChangedArgs e = new ValueChangedArgs(key, oldValue, value);
					this.OnValueChanged(e);
					// Both sides are typed object, so this compares references; when
					// e.g0LibkF36w() returns an object other than the old one, that object is
					// stored in place of the value just set.
					if (e.g0LibkF36w() != oldValue)
					{
						this.dynamicProperties[key] = e.g0LibkF36w();
						return;
					}
				}
			}
			else if (this.dynamicProperties.Contains(key))
			{
				this.dynamicProperties.Remove(key);
			}
		}

        /// <summary>
        /// value must not be null, since Equals is called on it; with checkProperty false the
        /// change is stored without raising ValueChanged.
        /// </summary>
        public void SetValue(string key, object value, bool checkProperty)
        {
            object oldValue = this.dynamicProperties[key];
            if (!value.Equals(oldValue))
            {
                this.dynamicProperties[key] = value;
                if (checkProperty)
                {
                    ValueChangedArgs e = new ValueChangedArgs(key, oldValue, value);
                    this.OnValueChanged(e);
                    if (e.g0LibkF36w() != oldValue)
                    {
                        this.dynamicProperties[key] = e.g0LibkF36w();
                    }
                }
            }
        }

        /// <summary>
        /// Marks the key transient before storing, so getters see it but every later save leaves it
        /// out; the mark stays even if the key is later set through SetValue.
        /// </summary>
        public void SetTransientValue(string key, object value)
        {
            this.TransientKeys.Add(key);
            object oldValue = this.dynamicProperties[key];
            if (!value.Equals(oldValue))
            {
                this.dynamicProperties[key] = value;
                ValueChangedArgs e = new ValueChangedArgs(key, oldValue, value);
                this.OnValueChanged(e);
                if (e.g0LibkF36w() != oldValue)
                {
                    this.dynamicProperties[key] = e.g0LibkF36w();
                }
            }
        }

        /// <summary>
        /// Combines SetTransientValue with the checkProperty switch of the three-argument SetValue.
        /// </summary>
        public void SetTransientValue(string key, object value, bool checkProperty)
        {
            this.TransientKeys.Add(key);
            object oldValue = this.dynamicProperties[key];
            if (!value.Equals(oldValue))
            {
                this.dynamicProperties[key] = value;
                if (checkProperty)
                {
                    ValueChangedArgs e = new ValueChangedArgs(key, oldValue, value);
                    this.OnValueChanged(e);
                    if (e.g0LibkF36w() != oldValue)
                    {
                        this.dynamicProperties[key] = e.g0LibkF36w();
                    }
                }
            }
        }

        /// <summary>
        /// Handlers run synchronously, before the setter reads the args back.
        /// </summary>
        public void OnValueChanged(ValueChangedArgs e)
        {
            if (this.ValueChanged != null)
            {
                this.ValueChanged(this, e);
            }
        }

        /// <summary>
        /// Handlers run synchronously, and GetValue reads e.Value right after.
        /// </summary>
        public void OnValueRequested(ValueRequestedArgs e)
        {
            if (this.ValueRequested != null)
            {
                this.ValueRequested(this, e);
            }
        }

        public void OnFileLoaded(FileLoadedArgs e)
        {
            if (this.FileLoaded != null)
            {
                this.FileLoaded(this, e);
            }
        }
	}
}
