using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;

namespace AirExplorer
{
	internal partial class XmlSettings
	{
		public static string GetDefaultFolder()
		{
			string text = string.Concat(new object[]
			{
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				Path.DirectorySeparatorChar,
				AppInfo.GetProductName(),
				Path.DirectorySeparatorChar
			});
			return text;
		}

		public XmlSettings(string path, string fileName)
		{
			AppBootstrap.Loader.Initialize();
			this.properties = new Hashtable();
			this.excludedKeys = new ArrayList();
			this.rootName = AppInfo.GetProductName();
			this.version = "0.1";
			// An empty path selects the per-user application data folder. A null path throws
			// NullReferenceException.
			if (path.Length == 0)
			{
				this.folder = XmlSettings.GetDefaultFolder();
			}
			else
			{
				this.folder = path;
			}
			this.fileName = fileName;
			// A missing or unreadable file leaves the settings empty. Load exceptions, such as a
			// failure to create the directory, are swallowed.
			try
			{
				this.Load();
			}
			catch
			{
			}
		}

		public string FileName
		{
			get
			{
				return this.fileName;
			}
			set
			{
				if (this.fileName != value)
				{
					this.fileName = value;
				}
			}
		}

		public string Folder
		{
			get
			{
				try
				{
					// Reading this property creates the directory as a side effect, and any
					// failure is ignored.
					if (!Directory.Exists(this.folder))
					{
						Directory.CreateDirectory(this.folder);
					}
				}
				catch
				{
				}
				return this.folder;
			}
			set
			{
				if (this.folder != value)
				{
					this.folder = value;
				}
			}
		}

		public string Version
		{
			get
			{
				return this.version;
			}
			set
			{
				this.version = value;
			}
		}

		public void Load()
		{
			// An empty folder means the file name is resolved against the current directory.
			if (this.folder != "" && !Directory.Exists(this.folder))
			{
				Directory.CreateDirectory(this.folder);
			}
			this.LoadFromFile(Path.Combine(this.folder, this.fileName));
		}

		public void Save()
		{
			if (this.folder != "" && !Directory.Exists(this.folder))
			{
				Directory.CreateDirectory(this.folder);
			}
			this.SaveToFile(Path.Combine(this.folder, this.fileName));
		}

		protected bool LoadFromFile(string filepath)
		{
			try
			{
				XmlDocument xmlDocument = new XmlDocument();
				// A null resolver keeps the loader from fetching external DTDs or entities named
				// in the file.
				xmlDocument.XmlResolver = null;
				xmlDocument.Load(filepath);
				// A missing root, version attribute or <properties> element throws here, so Load
				// returns false and Loaded is not raised.
				this.fileVersion = xmlDocument.DocumentElement.Attributes["version"].InnerText;
				this.ReadProperties(xmlDocument.DocumentElement["properties"]);
			}
			catch (Exception)
			{
				return false;
			}
			// Loaded is raised only after a successful parse, with the version read from the file,
			// not this.version.
			this.OnLoaded(new XmlSettings.SettingsLoadedEventArgs(this.fileVersion));
			return true;
		}

		protected void SaveToFile(string filepath)
		{
			// Locks on this instance, so only concurrent saves are serialized. Get and set calls
			// do not take this lock.
			lock (this)
			{
				try
				{
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.LoadXml(string.Concat(new string[]
					{
						"<?xml version=\"1.0\"?>\n<",
						this.rootName,
						" version = \"",
						this.version,
						"\" />"
					}));
					xmlDocument.DocumentElement.AppendChild(this.CreatePropertiesElement(xmlDocument));
					// The file is written to folder and fileName, not to filepath. Any write error
					// is swallowed, so the caller cannot tell that the save failed.
					xmlDocument.Save(Path.Combine(this.folder, this.fileName));
				}
				catch (Exception)
				{
				}
			}
		}

		protected void ReadProperties(XmlElement parent)
		{
			XmlNodeList childNodes = parent.ChildNodes;
			foreach (object obj in childNodes)
			{
				// The cast assumes every child is an element. A comment node inside <properties>
				// throws out of the loop, and LoadFromFile then reports the load as failed.
				XmlElement xmlElement = (XmlElement)obj;
				if (!(xmlElement.Name != "property"))
				{
					// Each property is parsed on its own. A bad value, a missing attribute or an
					// unknown type skips only that entry.
					try
					{
						string innerText = xmlElement.Attributes["type"].InnerText;
						switch (innerText)
						{
						case "byte":
							this.properties[xmlElement.Attributes["key"].InnerText] = byte.Parse(xmlElement.Attributes["value"].InnerText);
							break;
						case "int":
							this.properties[xmlElement.Attributes["key"].InnerText] = int.Parse(xmlElement.Attributes["value"].InnerText);
							break;
						case "uint":
							this.properties[xmlElement.Attributes["key"].InnerText] = uint.Parse(xmlElement.Attributes["value"].InnerText);
							break;
						case "bool":
							this.properties[xmlElement.Attributes["key"].InnerText] = bool.Parse(xmlElement.Attributes["value"].InnerText);
							break;
						case "short":
							this.properties[xmlElement.Attributes["key"].InnerText] = short.Parse(xmlElement.Attributes["value"].InnerText);
							break;
						case "ushort":
							this.properties[xmlElement.Attributes["key"].InnerText] = ushort.Parse(xmlElement.Attributes["value"].InnerText);
							break;
						case "float":
							// Parsing uses the current culture, the same culture ToString uses
							// when saving. A file written under a culture with a comma decimal
							// separator may not parse under another culture.
							this.properties[xmlElement.Attributes["key"].InnerText] = float.Parse(xmlElement.Attributes["value"].InnerText);
							break;
						case "long":
							this.properties[xmlElement.Attributes["key"].InnerText] = long.Parse(xmlElement.Attributes["value"].InnerText);
							break;
						case "ulong":
							this.properties[xmlElement.Attributes["key"].InnerText] = ulong.Parse(xmlElement.Attributes["value"].InnerText);
							break;
						case "double":
							this.properties[xmlElement.Attributes["key"].InnerText] = double.Parse(xmlElement.Attributes["value"].InnerText);
							break;
						case "string":
							this.properties[xmlElement.Attributes["key"].InnerText] = xmlElement.Attributes["value"].InnerText;
							break;
						// The entries are read by position. A "string[]" property with no child
						// elements is skipped, so an empty array saved earlier comes back as
						// missing.
						case "string[]":
							if (xmlElement.HasChildNodes)
							{
								string[] array = new string[xmlElement.ChildNodes.Count];
								int index = 0;
								foreach (object child in xmlElement)
								{
									// Every child must be an element. A comment or text node
									// throws here, and the whole property is dropped.
									XmlElement entryElement = (XmlElement)child;
									array[index] = entryElement.InnerText;
									index++;
								}
								this.properties[xmlElement.Attributes["key"].InnerText] = array;
							}
							break;
						case "byte[]":
						{
							byte[] value = null;
							value = Convert.FromBase64String(xmlElement.Attributes["value"].InnerText);
							this.properties[xmlElement.Attributes["key"].InnerText] = value;
							break;
						}
						case "enum":
							this.properties[xmlElement.Attributes["key"].InnerText] = xmlElement.Attributes["value"].InnerText;
							break;
						}
					}
					catch (Exception)
					{
					}
				}
			}
		}

		private XmlElement CreatePropertiesElement(XmlDocument doc)
		{
			XmlElement xmlElement = doc.CreateElement("properties");
			foreach (object obj in this.properties)
			{
				DictionaryEntry dictionaryEntry = (DictionaryEntry)obj;
				if (dictionaryEntry.Value != null && !this.excludedKeys.Contains(dictionaryEntry.Key))
				{
					if (dictionaryEntry.Value is XmlElement)
					{
						// XmlElement values are copied into the output as they are, with no key or
						// type attribute added.
						xmlElement.AppendChild(doc.ImportNode((XmlElement)dictionaryEntry.Value, true));
					}
					else
					{
						string text = "";
						XmlElement xmlElement2 = doc.CreateElement("property");
						XmlAttribute xmlAttribute = doc.CreateAttribute("key");
						xmlAttribute.InnerText = dictionaryEntry.Key.ToString();
						xmlElement2.Attributes.Append(xmlAttribute);
						if (dictionaryEntry.Value is byte)
						{
							XmlAttribute xmlAttribute2 = doc.CreateAttribute("value");
							xmlAttribute2.InnerText = dictionaryEntry.Value.ToString();
							xmlElement2.Attributes.Append(xmlAttribute2);
							text = "byte";
						}
						if (dictionaryEntry.Value is int)
						{
							XmlAttribute xmlAttribute3 = doc.CreateAttribute("value");
							xmlAttribute3.InnerText = dictionaryEntry.Value.ToString();
							xmlElement2.Attributes.Append(xmlAttribute3);
							text = "int";
						}
						if (dictionaryEntry.Value is uint)
						{
							XmlAttribute xmlAttribute4 = doc.CreateAttribute("value");
							xmlAttribute4.InnerText = dictionaryEntry.Value.ToString();
							xmlElement2.Attributes.Append(xmlAttribute4);
							text = "uint";
						}
						if (dictionaryEntry.Value is bool)
						{
							XmlAttribute xmlAttribute5 = doc.CreateAttribute("value");
							xmlAttribute5.InnerText = dictionaryEntry.Value.ToString();
							xmlElement2.Attributes.Append(xmlAttribute5);
							text = "bool";
						}
						if (dictionaryEntry.Value is short)
						{
							XmlAttribute xmlAttribute6 = doc.CreateAttribute("value");
							xmlAttribute6.InnerText = dictionaryEntry.Value.ToString();
							xmlElement2.Attributes.Append(xmlAttribute6);
							text = "short";
						}
						if (dictionaryEntry.Value is ushort)
						{
							XmlAttribute xmlAttribute7 = doc.CreateAttribute("value");
							xmlAttribute7.InnerText = dictionaryEntry.Value.ToString();
							xmlElement2.Attributes.Append(xmlAttribute7);
							text = "ushort";
						}
						if (dictionaryEntry.Value is float)
						{
							XmlAttribute xmlAttribute8 = doc.CreateAttribute("value");
							xmlAttribute8.InnerText = dictionaryEntry.Value.ToString();
							xmlElement2.Attributes.Append(xmlAttribute8);
							text = "float";
						}
						if (dictionaryEntry.Value is long)
						{
							XmlAttribute xmlAttribute9 = doc.CreateAttribute("value");
							xmlAttribute9.InnerText = dictionaryEntry.Value.ToString();
							xmlElement2.Attributes.Append(xmlAttribute9);
							text = "long";
						}
						if (dictionaryEntry.Value is ulong)
						{
							XmlAttribute xmlAttribute10 = doc.CreateAttribute("value");
							xmlAttribute10.InnerText = dictionaryEntry.Value.ToString();
							xmlElement2.Attributes.Append(xmlAttribute10);
							text = "ulong";
						}
						if (dictionaryEntry.Value is double)
						{
							XmlAttribute xmlAttribute11 = doc.CreateAttribute("value");
							xmlAttribute11.InnerText = dictionaryEntry.Value.ToString();
							xmlElement2.Attributes.Append(xmlAttribute11);
							text = "double";
						}
						if (dictionaryEntry.Value is string)
						{
							XmlAttribute xmlAttribute12 = doc.CreateAttribute("value");
							xmlAttribute12.InnerText = dictionaryEntry.Value.ToString();
							xmlElement2.Attributes.Append(xmlAttribute12);
							text = "string";
						}
						if (dictionaryEntry.Value is string[])
						{
							text = "string[]";
							foreach (string innerText in ((string[])dictionaryEntry.Value))
							{
								XmlElement xmlElement3 = doc.CreateElement("entry");
								xmlElement3.InnerText = innerText;
								xmlElement2.AppendChild(xmlElement3);
							}
						}
						if (dictionaryEntry.Value is byte[])
						{
							XmlAttribute xmlAttribute13 = doc.CreateAttribute("value");
							string currentVersion = this.version;
							if (currentVersion != null)
							{
								if (!(currentVersion == "0.01"))
								{
									if (currentVersion != "0.01")
									{
										// Every version other than "0.01" writes base64, which is
										// the only form ReadProperties can parse back for "byte[]".
										xmlAttribute13.InnerText = Convert.ToBase64String((byte[])dictionaryEntry.Value);
									}
								}
								else
								{
									// Version "0.01" writes the bytes as text in the system code
									// page. Convert.FromBase64String on load will usually throw
									// for this, and the property is then skipped.
									xmlAttribute13.InnerText = Encoding.Default.GetString((byte[])dictionaryEntry.Value);
								}
							}
							xmlElement2.Attributes.Append(xmlAttribute13);
							text = "byte[]";
						}
						if (dictionaryEntry.Value is Enum)
						{
							XmlAttribute xmlAttribute14 = doc.CreateAttribute("value");
							xmlAttribute14.InnerText = dictionaryEntry.Value.ToString();
							xmlElement2.Attributes.Append(xmlAttribute14);
							text = "enum";
						}
						// A value of any type not handled above is still written as a property
						// element with only a key, and with no type it is ignored when loading.
						if (text != "")
						{
							XmlAttribute xmlAttribute15 = doc.CreateAttribute("type");
							xmlAttribute15.InnerText = text;
							xmlElement2.Attributes.Append(xmlAttribute15);
						}
						xmlElement.AppendChild(xmlElement2);
					}
				}
			}
			return xmlElement;
		}

		public object GetValue(string key, object def)
		{
			object result;
			if (!this.properties.ContainsKey(key))
			{
				if (def != null)
				{
					// Only a non-null default is cached. The default then gets written on the next
					// Save even if it was never set.
					this.properties[key] = def;
				}
				result = def;
			}
			else
			{
				result = this.properties[key];
			}
			return result;
		}

		public object GetValue(string key)
		{
			object result;
			if (!this.properties.ContainsKey(key))
			{
				// The ValueRequested handler can provide a value by setting it on the args. A
				// non-null answer is cached, and a null answer falls through and returns null.
				object value = null;
				XmlSettings.ValueRequestedEventArgs requestedArgs = new XmlSettings.ValueRequestedEventArgs(key, value);
				this.OnValueRequested(requestedArgs);
				if (requestedArgs.Value != null)
				{
					this.properties[key] = requestedArgs.Value;
					result = requestedArgs.Value;
					return result;
				}
			}
			result = this.properties[key];
			return result;
		}

		public byte GetByte(string key, byte def)
		{
			// The typed getters unbox directly, so a stored value of a different type, for example
			// an int for a byte key, throws InvalidCastException.
			return (byte)this.GetValue(key, def);
		}

		public byte GetByte(string key)
		{
			return (byte)this.GetValue(key);
		}

		public int GetInt(string key, int def)
		{
			return (int)this.GetValue(key, def);
		}

		public int GetInt(string key)
		{
			return (int)this.GetValue(key);
		}

		public uint GetUInt(string key, uint def)
		{
			object obj = this.GetValue(key, def);
			if (obj.GetType() == typeof(uint))
			{
				return (uint)obj;
			}
			// A value stored as int, for example one read with type "int", is cast through int
			// here. This keeps its bits, so -1 becomes 4294967295. A type other than int or uint
			// throws InvalidCastException.
			return (uint)((int)obj);
		}

		public uint GetUInt(string key)
		{
			object obj = this.GetValue(key);
			uint result;
			if (obj.GetType() == typeof(uint))
			{
				result = (uint)obj;
			}
			else
			{
				result = (uint)((int)obj);
			}
			return result;
		}

		public bool GetBool(string key, bool def)
		{
			return (bool)this.GetValue(key, def);
		}

		public bool GetBool(string key)
		{
			return (bool)this.GetValue(key);
		}

		public short GetShort(string key, short def)
		{
			return (short)this.GetValue(key, def);
		}

		public short GetShort(string key)
		{
			return (short)this.GetValue(key);
		}

		public ushort GetUShort(string key, ushort def)
		{
			return (ushort)this.GetValue(key, def);
		}

		public ushort GetUShort(string key)
		{
			return (ushort)this.GetValue(key);
		}

		public float GetFloat(string key, float def)
		{
			return (float)this.GetValue(key, def);
		}

		public float GetFloat(string key)
		{
			return (float)this.GetValue(key);
		}

		public long GetLong(string key, long def)
		{
			return (long)this.GetValue(key, def);
		}

		public long GetLong(string key)
		{
			return (long)this.GetValue(key);
		}

		public ulong GetULong(string key, ulong def)
		{
			return (ulong)this.GetValue(key, def);
		}

		public ulong GetULong(string key)
		{
			return (ulong)this.GetValue(key);
		}

		public double GetDouble(string key, double def)
		{
			return (double)this.GetValue(key, def);
		}

		public double GetDouble(string key)
		{
			return (double)this.GetValue(key);
		}

		public string GetString(string key, string def)
		{
			// Any stored type is turned into text with ToString. A missing key with a null default
			// throws NullReferenceException.
			return this.GetValue(key, def).ToString();
		}

		public string GetString(string key)
		{
			return this.GetValue(key).ToString();
		}

		public byte[] GetBytes(string key, byte[] def)
		{
			return (byte[])this.GetValue(key, def);
		}

		public byte[] GetBytes(string key)
		{
			return (byte[])this.GetValue(key);
		}

		public string[] GetStrings(string key, string[] def)
		{
			return (string[])this.GetValue(key, def);
		}

		public string[] GetStrings(string key)
		{
			return (string[])this.GetValue(key);
		}

		public Enum GetEnum(string key, Enum def)
		{
			// Enums are stored as their name text. A name that no longer exists in the enum type
			// makes Enum.Parse throw. A null def throws before any lookup.
			return (Enum)Enum.Parse(def.GetType(), this.GetValue(key, def).ToString());
		}

		public void SetValue(string key, object value)
		{
			if (value != null)
			{
				object obj = this.properties[key];
				// Equals on the new value decides whether anything changed. An int 5 and a uint 5
				// are not equal, so changing only the stored type still counts as a change and
				// raises ValueChanged.
				if (!value.Equals(obj))
				{
					this.properties[key] = value;
					XmlSettings.ValueChangedEventArgs changedArgs = new XmlSettings.ValueChangedEventArgs(key, obj, value);
					this.OnValueChanged(changedArgs);
					// Compares by reference, so a handler can swap in a different value by
					// updating the event args, and that value is stored instead. A boxed value
					// type is never reference-equal to the old object, so this write runs whenever
					// the value changed.
					if (changedArgs.GetNewValue() != obj)
					{
						this.properties[key] = changedArgs.GetNewValue();
						return;
					}
				}
			}
			else if (this.properties.Contains(key))
			{
				// Setting null removes the key. No ValueChanged event is raised for the removal.
				this.properties.Remove(key);
			}
		}

		public void SetValue(string key, object value, bool send)
		{
			object obj = this.properties[key];
			// Unlike the two-argument SetValue, a null value throws NullReferenceException here
			// instead of removing the key.
			if (!value.Equals(obj))
			{
				this.properties[key] = value;
				if (send)
				{
					XmlSettings.ValueChangedEventArgs changedArgs = new XmlSettings.ValueChangedEventArgs(key, obj, value);
					this.OnValueChanged(changedArgs);
					if (changedArgs.GetNewValue() != obj)
					{
						this.properties[key] = changedArgs.GetNewValue();
					}
				}
			}
		}

		public void SetTransientValue(string key, object value)
		{
			// The key stays excluded from Save for the life of this object, even if SetValue is
			// called on it later. Repeated calls add duplicate entries to the list.
			this.excludedKeys.Add(key);
			object obj = this.properties[key];
			if (!value.Equals(obj))
			{
				this.properties[key] = value;
				XmlSettings.ValueChangedEventArgs changedArgs = new XmlSettings.ValueChangedEventArgs(key, obj, value);
				this.OnValueChanged(changedArgs);
				if (changedArgs.GetNewValue() != obj)
				{
					this.properties[key] = changedArgs.GetNewValue();
				}
			}
		}

		public void SetTransientValue(string key, object value, bool send)
		{
			this.excludedKeys.Add(key);
			object obj = this.properties[key];
			if (!value.Equals(obj))
			{
				this.properties[key] = value;
				if (send)
				{
					XmlSettings.ValueChangedEventArgs changedArgs = new XmlSettings.ValueChangedEventArgs(key, obj, value);
					this.OnValueChanged(changedArgs);
					if (changedArgs.GetNewValue() != obj)
					{
						this.properties[key] = changedArgs.GetNewValue();
					}
				}
			}
		}

		public event XmlSettings.ValueChangedHandler ValueChanged;

		public event XmlSettings.ValueRequestedHandler ValueRequested;

		public event XmlSettings.LoadedHandler Loaded;

		public void OnValueChanged(XmlSettings.ValueChangedEventArgs e)
		{
			if (this.ValueChanged != null)
			{
				this.ValueChanged(this, e);
			}
		}

		public void OnValueRequested(XmlSettings.ValueRequestedEventArgs e)
		{
			if (this.ValueRequested != null)
			{
				this.ValueRequested(this, e);
			}
		}

		public void OnLoaded(XmlSettings.SettingsLoadedEventArgs e)
		{
			if (this.Loaded != null)
			{
				this.Loaded(this, e);
			}
		}

		public delegate void LoadedHandler(object sender, XmlSettings.SettingsLoadedEventArgs e);

		public delegate void ValueRequestedHandler(object sender, XmlSettings.ValueRequestedEventArgs e);

		public delegate void ValueChangedHandler(object sender, XmlSettings.ValueChangedEventArgs e);

		protected Hashtable properties;

		protected ArrayList excludedKeys;

		protected string folder;

		protected string fileName;

		protected string version;

		protected string fileVersion;

		protected string rootName;
	}
}
