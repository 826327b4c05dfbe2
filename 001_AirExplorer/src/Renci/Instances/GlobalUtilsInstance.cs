using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Text;
using AirExplorer.Listeners;
using Renci.Schemes;
using Renci.Writers;

namespace Renci.Instances
{
	/// <summary>GlobalUtilsInstance.cs</summary>
	internal class GlobalUtilsInstance
	{
		#region Class Member Declarations
		protected string _CodeTokenizer;
		protected string m_CollectionTokenizer;
		protected string m_SchemaTokenizer;
		protected string m_StrategyTokenizer;
		protected string m_PredicateTokenizer;
		//Private storage, because consumers should never modify these values directly
		protected Hashtable refTokenizer = new Hashtable();
		/// <summary>This represents the options that have been set, used to determine when options need to be set on save.</summary>
		protected ArrayList methodTokenizer = new ArrayList();
		private GlobalUtilsInstance.SerializerCandidateProperty m_TemplateTokenizer;
		private GlobalUtilsInstance.BridgeClassComp m_SystemTokenizer;
		#endregion

		#region Class Constructors
		/// <summary>
		/// Loads the file at once; a missing, unreadable or malformed file leaves the store empty
		/// and the object still usable.
		/// </summary>
		public GlobalUtilsInstance(string asset, string cont)
		{
			// The same stub names the root element of the saved XML and the AppData subfolder in
			// PublishAuthentication.
			_CodeTokenizer = FacadeIdentifier.CreateStub();
			// This is the version written on save, kept apart from the version read from the file
			// (m_PredicateTokenizer). It also picks the byte[] encoding in SortAuthentication.
			this.m_StrategyTokenizer = "0.1";
			// An empty directory means the per-user AppData folder. Any other value is used as
			// given.
			if (asset.Length == 0)
			{
				//Attempt to find the AppData location
				m_CollectionTokenizer = PublishAuthentication();
			}
			else
			{
				m_CollectionTokenizer = asset;
			}
			//set the default info in case the xml document has a problem
			m_SchemaTokenizer = cont;
			//Try to load the document
			try
			{
				// TestAuthentication can throw from CreateDirectory; a failed load is not an error
				// here.
				TestAuthentication();
			}
			catch{}//eat it
		}
		#endregion

		#region Class Properties
		/// <summary>Gets the file name for the preferences file.</summary>
		public string SearchInvocation()
		{
			// The file name only, combined with the directory on load and save.
			return m_SchemaTokenizer;
		}

		/// <summary>Sets the file name for the preferences file.</summary>
		public void UpdateInvocation(string v)
		{
			if (m_SchemaTokenizer != v)
			{
				// Changing the name does not reload or move anything; it takes effect on the next
				// load or save.
				m_SchemaTokenizer = v;
			}
		}

		/// <summary>Gets the directory of the preferences file, creating it if needed.</summary>
		public string PopInvocation()
		{
			//Try to make sure CollectionTokenizer exists
			try
			{
				// Creation errors are swallowed, so the returned path may still not exist.
				if (!Directory.Exists(m_CollectionTokenizer))
				{
					Directory.CreateDirectory(m_CollectionTokenizer);
				}
			}
			catch{}//eat it
			return m_CollectionTokenizer;
		}

		/// <summary>Sets the directory of the preferences file.</summary>
		public void CalcInvocation(string reference)
		{
			if (m_CollectionTokenizer != reference)
			{
				m_CollectionTokenizer = reference;
			}
		}

		/// <summary>Gets the entire path to the license file.</summary>
		internal string CreateInvocation()
		{
			// The path comes from the directory of the instance returned by AddAuthentication, not
			// from this instance's directory.
			return Path.Combine(AirExplorer.Properties.StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.PopInvocation(), "license.xml");
		}

		/// <value>Property <c>Version</c> represents the version code.</value>
		/// <summary>This read/write property accesses the Version code.</summary>
		public string Version
		{
			get
			{
				return this.m_StrategyTokenizer;
			}
			set
			{
				// The next save writes this value as the root "version" attribute.
				this.m_StrategyTokenizer = value;
			}
		}
		#endregion

		#region Checking and Saving Function Declarations
		/// <summary>Loads the preferences file from the configured directory and file name,
		/// creating the directory if it does not exist.</summary>
		public void TestAuthentication()
		{
			//Try to make sure we have a directory to save to
			if (m_CollectionTokenizer != "" && !Directory.Exists(m_CollectionTokenizer))
			{
				// When the directory is empty the combined path is just the file name, so it
				// resolves against the working directory.
				Directory.CreateDirectory(m_CollectionTokenizer);
			}
			// Failures are reported only through the return value, and this method ignores it.
			ViewAuthentication(Path.Combine(m_CollectionTokenizer, m_SchemaTokenizer));
		}
		/// <summary>Writes the current preferences to the file, replacing any
		/// existing preferences file.</summary>
		public void FillAuthentication()
		{
			//Try to make sure we have a directory to save to
			if (m_CollectionTokenizer != "" && !Directory.Exists(m_CollectionTokenizer))
			{
				// Unlike PopInvocation, a failure to create the directory throws to the caller.
				Directory.CreateDirectory(m_CollectionTokenizer);
			}
			// Replaces the whole file from the in-memory store; keys held only in the old file are
			// lost.
			DeleteAuthentication(Path.Combine(m_CollectionTokenizer, m_SchemaTokenizer));
		}
		#endregion

		#region File activity declarations
		/// <summary>Private utility function to load the XML document pointed to
		/// by <paramref name="instance">instance</paramref>.</summary>
		/// <param name="instance">instance is the path to the document to load.</param>
		/// <returns>Returns a bool indicating success (true) or failure (false).</returns>
		protected bool ViewAuthentication(string instance)
		{
			XmlDocument document;

			try
			{
				// A missing file is not a failure: the method returns true and version listeners
				// are still notified, with whatever version was last read, null if none yet.
				if (File.Exists(instance))
				{
					document = new XmlDocument();
					// With no resolver the loader fetches no external DTDs or entities.
					document.XmlResolver = null;
					document.Load(instance);//Attempt to read the file in
					//Grab the machine information
					m_PredicateTokenizer = document.DocumentElement.Attributes["version"].InnerText;
					// Values already in the store stay unless the file has the same key, which
					// then overwrites them.
					this.MoveAuthentication(document.DocumentElement["properties"]);
				}
			}
			catch (Exception)
			{
				// On failure the version listeners are not notified.
				return false;
			}
			// Listeners are told about the file's version, not m_StrategyTokenizer.
			this.InsertInvocation(new AirExplorer.Classes.MethodAnnotationClass(m_PredicateTokenizer));
			return true;
		}
		/// <summary>Private utility function saves the preferences to the preferences file.</summary>
		/// <param name="filePath">filePath is the path to the document to save.</param>
		protected void DeleteAuthentication(string filePath)
		{
			// The lock serialises saves on this instance only. Reads and writes to the store are
			// not locked.
			lock (this)
			{
				try
				{
					//create the document instance
					XmlDocument document = new XmlDocument();
					document.XmlResolver = null;
					// The root name comes from CreateStub and the version from
					// m_StrategyTokenizer. A quote in either gives malformed XML, which is logged
					// below.
					document.LoadXml("<?xml version=\"1.0\"?>\n<" + this._CodeTokenizer + " version = \""+ m_StrategyTokenizer +"\" />");
					//Create our property elements
					document.DocumentElement.AppendChild(this.SortAuthentication(document));
					//save the file
					document.Save(Path.Combine(m_CollectionTokenizer, m_SchemaTokenizer));
				}
				catch (Exception eh)
				{
					// Save errors are logged, never rethrown, so callers cannot tell whether the
					// file was written.
					AirExplorer.Licensing.BridgeTokenLicense.CalcProducer().SearchProducer(AirExplorer.Licensing.BridgeTokenLicense.LogImportance.Detailed, "Could not save preferences file: " + eh.ToString());
				}
			}
		}
		/// <summary>Private utility function that parses the properties of the root element
		/// out of the XML into our internal data store.</summary>
		/// <param name="root">root is the properties element of the XmlDocument from the preferences
		/// file being loaded.</param>
		protected void MoveAuthentication(XmlElement root)
		{
			//Scan over all of our properites in our store
			foreach (XmlElement property in root.ChildNodes)
			{
				// Nodes with any other name are skipped. The entries are expected to be the
				// "property" elements written by SortAuthentication.
				if (property.Name == "property")
				{
					// Each property is parsed on its own: one with a missing attribute or an
					// unparsable value is dropped and the rest still load.
					try
					{
						//Determine our type
						string scale = property.Attributes["type"].InnerText;
						// An unknown or missing type stores nothing. Elements saved without a type
						// attribute, such as raw XmlElement values, end up here and are not
						// restored.
						switch (scale)
						{
							case "uint":		//unsigned int
								// Numbers are parsed with the current culture, the same culture
								// ToString uses on save. A file written under another culture may
								// fail to parse, for example "1,5" against "1.5".
								refTokenizer[property.Attributes["key"].InnerText] = uint.Parse(property.Attributes["value"].InnerText);
								break;
							case "int":			//integer
								refTokenizer[property.Attributes["key"].InnerText] = int.Parse(property.Attributes["value"].InnerText);
								break;
							case "byte":
								refTokenizer[property.Attributes["key"].InnerText] = byte.Parse(property.Attributes["value"].InnerText);
								break;
							case "ushort":
								refTokenizer[property.Attributes["key"].InnerText] = ushort.Parse(property.Attributes["value"].InnerText);
								break;
							case "short":
								refTokenizer[property.Attributes["key"].InnerText] = short.Parse(property.Attributes["value"].InnerText);
								break;
							case "ulong":
								refTokenizer[property.Attributes["key"].InnerText] = ulong.Parse(property.Attributes["value"].InnerText);
								break;
							case "long":
								refTokenizer[property.Attributes["key"].InnerText] = long.Parse(property.Attributes["value"].InnerText);
								break;
							case "float":		//real
								refTokenizer[property.Attributes["key"].InnerText] = float.Parse(property.Attributes["value"].InnerText);
								break;
							case "double":		//double precision
								refTokenizer[property.Attributes["key"].InnerText] = double.Parse(property.Attributes["value"].InnerText);
								break;
							case "bool":		//boolean
								refTokenizer[property.Attributes["key"].InnerText] = bool.Parse(property.Attributes["value"].InnerText);
								break;
							case "string":		//string
								refTokenizer[property.Attributes["key"].InnerText] = property.Attributes["value"].InnerText;
								break;
							// Enums come back as their name string. PrintInvocation parses them
							// into the enum type when the caller gives a default of that type.
							case "enum":		//enumeration, kept as its name
								refTokenizer[property.Attributes["key"].InnerText] = property.Attributes["value"].InnerText;
								break;
							case "byte[]":		//byte array
								// Loading always expects Base64, whatever version the file
								// declares.
								byte[] decoded = Convert.FromBase64String(property.Attributes["value"].InnerText);
								refTokenizer[property.Attributes["key"].InnerText] = decoded;
								break;
							case "string[]":	//string arrays
								// An empty array is saved with no children and so is not restored;
								// the key stays missing.
								if (property.HasChildNodes)
								{
									// Sized from ChildNodes, so whitespace or comment nodes would
									// leave trailing null slots or break the cast.
									string[] strArray = new string[property.ChildNodes.Count];
									int iter = 0;
									foreach (XmlElement entry in property)
									{
										strArray[iter] = entry.InnerText;
										++iter;
									}
									refTokenizer[property.Attributes["key"].InnerText] = strArray;
								}
								break;
						}
					}
					catch (Exception){}
				}
			}
		}
		/// <summary>Utility (private) function that creates a properties XmlElement on the XML
		/// root element.</summary>
		/// <param name="ident">ident is the current XmlDocument from which we create the root
		/// element.</param>
		private XmlElement SortAuthentication(XmlDocument ident)
		{
			//Create properties node
			XmlElement props = ident.CreateElement("properties");
			//Scan over all our current properties
			foreach(DictionaryEntry fmt in refTokenizer)
			{
				// Null values and keys set through RegisterInvocation or SelectInvocation are
				// never written to the file.
				if (fmt.Value != null && !methodTokenizer.Contains(fmt.Key))
				{
					//Check to see if we have an XmlElement that we are about to save
					if (fmt.Value is XmlElement)	//Do this since there is no create node from outer xml
					{	
						// An XmlElement belongs to another document, so it must be imported before
						// it is appended. It is stored as-is, with no property wrapper or type.
						props.AppendChild(ident.ImportNode((XmlElement)fmt.Value, true));
					}
					else
					{
						//Create an element in the XML document
						string node = "";
						//The property
						XmlElement anim = ident.CreateElement("property");
						//Its key in our store
						XmlAttribute resvar = ident.CreateAttribute("key");
						// Keys are written with ToString, so any key type round-trips only as a
						// string.
						resvar.InnerText = fmt.Key.ToString();
						anim.Attributes.Append(resvar);
						//Test for numerics
						if (fmt.Value is byte)
						{
							XmlAttribute param = ident.CreateAttribute("value");
							param.InnerText = fmt.Value.ToString();
							anim.Attributes.Append(param);
							node = "byte";
						}
						if (fmt.Value is int)
						{
							XmlAttribute param = ident.CreateAttribute("value");
							param.InnerText = fmt.Value.ToString();
							anim.Attributes.Append(param);
							node = "int";
						}
						if (fmt.Value is uint)
						{
							XmlAttribute param = ident.CreateAttribute("value");
							param.InnerText = fmt.Value.ToString();
							anim.Attributes.Append(param);
							node = "uint";
						}
						if (fmt.Value is bool)
						{
							XmlAttribute param = ident.CreateAttribute("value");
							param.InnerText = fmt.Value.ToString();
							anim.Attributes.Append(param);
							node = "bool";
						}
						//Convert for non-XmlConvert complient
						if (fmt.Value is short)
						{
							XmlAttribute param = ident.CreateAttribute("value");
							param.InnerText = fmt.Value.ToString();
							anim.Attributes.Append(param);
							node = "short";
						}
						if (fmt.Value is ushort)
						{
							XmlAttribute param = ident.CreateAttribute("value");
							param.InnerText = fmt.Value.ToString();
							anim.Attributes.Append(param);
							node = "ushort";
						}
						if (fmt.Value is float)
						{
							XmlAttribute param = ident.CreateAttribute("value");
							param.InnerText = fmt.Value.ToString();
							anim.Attributes.Append(param);
							node = "float";
						}
						if (fmt.Value is long)
						{
							XmlAttribute param = ident.CreateAttribute("value");
							param.InnerText = fmt.Value.ToString();
							anim.Attributes.Append(param);
							node = "long";
						}
						if (fmt.Value is ulong)
						{
							XmlAttribute param = ident.CreateAttribute("value");
							param.InnerText = fmt.Value.ToString();
							anim.Attributes.Append(param);
							node = "ulong";
						}
						if (fmt.Value is double)
						{
							XmlAttribute param = ident.CreateAttribute("value");
							param.InnerText = fmt.Value.ToString();
							anim.Attributes.Append(param);
							node = "double";
						}
						//Handle strings
						if (fmt.Value is string)
						{
							XmlAttribute param = ident.CreateAttribute("value");
							param.InnerText = fmt.Value.ToString();
							anim.Attributes.Append(param);
							node = "string";
						}
						if (fmt.Value is string[])
						{
							node = "string[]";//string[] arrays
							//We can store each array entry for reassembly
							foreach (string str in (string[])(fmt.Value))
							{
								XmlElement val = ident.CreateElement("entry");
								val.InnerText = str;
								anim.AppendChild(val);
							}
						}
						//Handle byte arrays (due to some odd inconsistancies between base64 and base128, we need to do this).
						if (fmt.Value is byte[])
						{
							XmlAttribute param = ident.CreateAttribute("value");
							// Every version but "0.01" writes Base64, the encoding the loader expects.
							switch(this.m_StrategyTokenizer)
							{
								case "0.01":
									// Encoding.Default is the machine's ANSI code page, so bytes
									// may not survive a move to another machine.
									param.InnerText = Encoding.Default.GetString((byte[])fmt.Value);
									break;
								case "0.02":
								default:
									param.InnerText = Convert.ToBase64String((byte[])fmt.Value);
									break;
							}
							anim.Attributes.Append(param);
							node = "byte[]";
						}
						{
							//Handle enumerations
							if (fmt.Value is Enum)
							{
								XmlAttribute param = ident.CreateAttribute("value");
								param.InnerText = fmt.Value.ToString();
								anim.Attributes.Append(param);
								node = "enum";
							}
							//Add type attribute to the node
							if (node != "")
							{
								XmlAttribute type = ident.CreateAttribute("type");
								type.InnerText = node;
								anim.Attributes.Append(type);
							}
							//Append our property to the root element
							props.AppendChild(anim);
						}
					}
				}
			}
			//Return the final XML document
			return props;
		}
		#endregion

		#region Preferences Activity Declarations
		/// <summary>Obtains the value for the XML payload listed in the
		/// preferences file from the location specified in <paramref name="init">init</paramref></summary>
		/// <param name="init">initis the location in the preferences XML file from which to 
		/// retrieve the object value.</param>
		/// <param name="result">resultis the value with which to populate the property if it does not exist.</param>
		/// <returns>Returns an object that contains the entry pointed to by init.</returns>
		public object GetAuthentication(string init, object result)
		{
			//If we don't have a property for the location, we create one using the
			//default passed in to this method.
			if (!refTokenizer.ContainsKey(init))
			{
				//If we aren't passed a null object, we create a property.
				if (result != null)
				{
					//Construct the property for the given object
					refTokenizer.Add(init, result);
				}
				//Return the 'default' object
				return result;
			}
			//unsure on this, but we need an else construct to actually return the value
			else
			{
				// Returns the stored value even if its type differs from the default's. The typed
				// wrappers then throw InvalidCastException.
				return refTokenizer[init];
			}
		}
		/// <summary>Obtains the XML payload listed in the preferences file 
		/// from the location specified in <paramref name="first">first</paramref>.</summary>
		/// <param name="first">first is the location in the preferences XML file from which to retrieve
		/// the object value.</param>
		/// <returns>Returns an object that contains the entry pointed to by first.</returns>
		public object ForgotAuthentication(string first)
		{
			//If we don't have a property for the location, we create one using the
			//default passed in to this method.
			if (!refTokenizer.ContainsKey(first))
			{
				//Construct the event arg structure
				DefinitionObserverWriter eventArg = new DefinitionObserverWriter(first, null);
				//Request the default from the consumers
				CloneInvocation(eventArg);
				//Set the property to the value of event arg's default value
				if (eventArg.Value != null)
				{
					// Only a non-null answer is cached, so listeners are asked again on every call
					// until one answers.
					refTokenizer.Add(first, eventArg.Value);
					//If the consumers didn't respond, we just return null
					return eventArg.Value;
				}
			}
			//return what we found
			return refTokenizer[first];
		}
		/// <summary>Obtains the XML byte value from the preferences file pointed to by
		/// the path specified (<paramref name="first">first</paramref>).</summary>
		/// <param name="first"> first is the location in the preferences XML file from which to retrieve
		/// the XML byte value.</param>
		/// <param name="position_result">resultis the value with which to populate the property if it does not exist.</param>
		/// <returns>Returns a byte value retrieved from the location pointed to by first.</returns>
		public byte InterruptAuthentication(string first, byte position_result)
		{
			// The default is boxed as byte. A value of another numeric type already stored under
			// this key fails the unbox.
			return (byte)this.GetAuthentication(first, position_result);
		}
		/// <summary>Obtains the XML byte value from the preferences file pointed to by
		/// the path specified (<paramref name="first">first</paramref>).</summary>
		/// <param name="first">first is the location in the preferences XML file from which to retrieve
		/// the XML byte value.</param>
		/// <returns>Returns a byte value retrieved from the location pointed to by first.</returns>
		public byte ComputeAuthentication(string key)
		{
			// Throws NullReferenceException when the key is missing and no listener supplies a
			// value, since null cannot be unboxed.
			return (byte)ForgotAuthentication(key);
		}
		/// <summary>Obtains the XML int value from the preferences file pointed to by the path
		/// specified (<paramref name="first">first</paramref>).</summary>
		/// <param name="first">first is the location in the preferences XML file from which to retrieve
		/// the XML int value.</param>
		/// <param name="cfgend">resultis the value with which to populate the property if it does not exist.</param>
		/// <returns>Returns an int value retrieved from the location pointed to by first.</returns>
		public int ReadAuthentication(string value, int cfgend)
		{
			// A byte or long stored under this key fails the unbox even though it would fit in an
			// int.
			return (int)GetAuthentication(value, cfgend);
		}
		/// <summary>Obtains the XML int value from the preferences file pointed to by the path
		/// specified (<paramref name="first">first</paramref>).</summary>
		///<param name="first">first is the location in the preferences XML file from which to retrieve
		/// the XML int value.</param>
		/// <returns>Returns an int value retrieved from the location pointed to by first.</returns>
		public int CancelAuthentication(string param)
		{
			return (int)ForgotAuthentication(param);
		}
		/// <summary>Obtains the XML uint value from the preferences file pointed to by
		/// the path specified (<paramref name="first">first</paramref>).</summary>
		/// <param name="first">first is the location in the preferences XML file from which to retrieve
		/// the XML uint value.</param>
		/// <param name="result">resultis the value with which to populate the property if it does not exist.</param>
		/// <returns>Returns a uint value retrieved from the location pointed to by first.</returns>
		public uint RunAuthentication(string res, uint result)
		{
			// Also accepts a stored int, converted in an unchecked context: a stored -1 returns
			// 4294967295.
			object stored = GetAuthentication(res, result);//result
			if (stored is uint)
			{return (uint)stored;}
			// Any type other than uint or int throws InvalidCastException.
			return (uint)(int)stored;
		}
		/// <summary>Obtains the XML uint value from the preferences file pointed to by
		/// the path specified (<paramref name="first">first</paramref>).</summary>
		///<param name="first">first is the location in the preferences XML file from which to retrieve
		/// the XML uint value.</param>
		/// <returns>Returns a uint value retrieved from the location pointed to by first.</returns>
		public uint WriteAuthentication(string instance)
		{
			object eh = ForgotAuthentication(instance);
			// Throws NullReferenceException when no value is stored or supplied.
			if (eh.GetType() == typeof(uint))
			{return (uint)eh;}
			return (uint)(int)eh;
		}
		/// <summary>Obtains the XML bool value from the preferences file pointed to by
		/// the path specified (<paramref name="first">first</paramref>).</summary>
		/// <param name="first">first is the location in the preferences XML file from which to retrieve
		/// the XML bool value.</param>
		/// <param name="containscounter">resultis the value with which to populate the property if it does not exist.</param>
		/// <returns>Returns a bool value retrieved from the location pointed to by first.</returns>
		public bool CheckAuthentication(string v, bool containscounter)
		{
			// Values loaded from the file keep the type named by its type attribute, so "int" data
			// read here throws.
			return (bool)(GetAuthentication(v, containscounter));//result
		}
		/// <summary>Obtains the XML bool value from the preferences file pointed to by
		/// the path specified (<paramref name="first">first</paramref>).</summary>
		///<param name="first">first is the location in the preferences XML file from which to retrieve
		/// the XML bool value.</param>
		/// <returns>Returns a bool value retrieved from the location pointed to by first.</returns>
		public bool ExcludeAuthentication(string v)
		{
			return (bool)(ForgotAuthentication(v));
		}
		/// <summary>Obtains the XML short value from the preferences file pointed to by
		/// the path specified (<paramref name="first">first</paramref>).</summary>
		/// <param name="first">first is the location in the preferences XML file from which to retrieve
		/// the XML short value.</param>
		/// <param name="pol_Ptr">resultis the value with which to populate the property if it does not exist.</param>
		/// <returns>Returns a short value retrieved from the location pointed to by first.</returns>
		public short CollectAuthentication(string init, short pol_Ptr)
		{
			return (short)(GetAuthentication(init, pol_Ptr));//result
		}
		/// <summary>Obtains the XML short value from the preferences file pointed to by
		/// the path specified (<paramref name="first">first</paramref>).</summary>
		///<param name="first">first is the location in the preferences XML file from which to retrieve
		/// the XML short value.</param>
		/// <returns>Returns a short value retrieved from the location pointed to by first.</returns>
		public short RemoveAuthentication(string first)
		{
			return (short)ForgotAuthentication(first);
		}
		/// <summary>Obtains the XML ushort value from the preferences file pointed to by
		/// the path specified (<paramref name="first">first</paramref>).</summary>
		/// <param name="first">first is the location in the preferences XML file from which to retrieve
		/// the XML ushort value.</param>
		/// <param name="previous_pred">resultis the value with which to populate the property if it does not exist.</param>
		/// <returns>Returns a ushort value retrieved from the location pointed to by first.</returns>
		public ushort ResolveAuthentication(string instance, ushort previous_pred)
		{
			return (ushort)(GetAuthentication(instance, previous_pred));//result
		}
		/// <summary>Obtains the XML ushort value from the preferences file pointed to by
		/// the path specified (<paramref name="first">first</paramref>).</summary>
		///<param name="first">first is the location in the preferences XML file from which to retrieve
		/// the XML ushort value.</param>
		/// <returns>Returns a ushort value retrieved from the location pointed to by first.</returns>
		public ushort CountAuthentication(string asset)
		{
			return (ushort)ForgotAuthentication(asset);
		}
		/// <summary>Obtains the XML float value from the preferences file pointed to by
		/// the path specified (<paramref name="first">first</paramref>).</summary>
		/// <param name="first">first is the location in the preferences XML file from which to retrieve
		/// the XML float value.</param>
		/// <param name="cfg">resultis the value with which to populate the property if it does not exist.</param>
		/// <returns>Returns a float value retrieved from the location pointed to by first.</returns>
		public float RevertAuthentication(string first, float cfg)
		{
			return (float)(GetAuthentication(first, cfg));//result
		}
		/// <summary>Obtains the XML float value from the preferences file pointed to by
		/// the path specified (<paramref name="first">first</paramref>).</summary>
		///<param name="first">first is the location in the preferences XML file from which to retrieve
		/// the XML float value.</param>
		/// <returns>Returns a float value retrieved from the location pointed to by first.</returns>
		public float RateInvocation(string last)
		{
			return (float)(ForgotAuthentication(last));
		}
		/// <summary>Obtains the XML long value from the preferences file pointed to by
		/// the path specified (<paramref name="first">first</paramref>).</summary>
		/// <param name="first">first is the location in the preferences XML file from which to retrieve
		/// the XML long value.</param>
		/// <param name="idx_cont">resultis the value with which to populate the property if it does not exist.</param>
		/// <returns>Returns a long value retrieved from the location pointed to by first.</returns>
		public long ConcatInvocation(string i, long idx_cont)
		{
			return (long)(GetAuthentication(i, idx_cont));//result
		}
		/// <summary>Obtains the XML long value from the preferences file pointed to by
		/// the path specified (<paramref name="first">first</paramref>).</summary>
		///<param name="first">first is the location in the preferences XML file from which to retrieve
		/// the XML long value.</param>
		/// <returns>Returns a long value retrieved from the location pointed to by first.</returns>
		public long PushInvocation(string task)
		{
			return (long)ForgotAuthentication(task);
		}
		/// <summary>Obtains the XML ulong value from the preferences file pointed to by
		/// the path specified (<paramref name="first">first</paramref>).</summary>
		/// <param name="first">first is the location in the preferences XML file from which to retrieve
		/// the XML ulong value.</param>
		/// <param name="previous_caller">resultis the value with which to populate the property if it does not exist.</param>
		/// <returns>Returns a ulong value retrieved from the location pointed to by first.</returns>
		public ulong PrepareInvocation(string last, ulong previous_caller)
		{
			return (ulong)(GetAuthentication(last, previous_caller));//result
		}
		/// <summary>Obtains the XML ulong value from the preferences file pointed to by
		/// the path specified (<paramref name="first">first</paramref>).</summary>
		///<param name="first">first is the location in the preferences XML file from which to retrieve
		/// the XML ulong value.</param>
		/// <returns>Returns a ulong value retrieved from the location pointed to by first.</returns>
		public ulong LoginInvocation(string spec)
		{
			return (ulong)ForgotAuthentication(spec);
		}
		/// <summary>Obtains the XML double value from the preferences file pointed to by
		/// the path specified (<paramref name="first">first</paramref>).</summary>
		/// <param name="first">first is the location in the preferences XML file from which to retrieve
		/// the XML double value.</param>
		/// <param name="col">resultis the value with which to populate the property if it does not exist.</param>
		/// <returns>Returns a double value retrieved from the location pointed to by first.</returns>
		public double QueryInvocation(string v, double col)
		{
			return (double)(GetAuthentication(v, col));//result
		}
		/// <summary>Obtains the XML double value from the preferences file pointed to by
		/// the path specified (<paramref name="first">first</paramref>).</summary>
		///<param name="first">first is the location in the preferences XML file from which to retrieve
		/// the XML double value.</param>
		/// <returns>Returns a double value retrieved from the location pointed to by first.</returns>
		public double RestartInvocation(string v)
		{
			return (double)(ForgotAuthentication(v));
		}
		/// <summary>Obtains the XML string value from the preferences file pointed to by
		/// the path specified (<paramref name="first">first</paramref>).</summary>
		/// <param name="first">first is the location in the preferences XML file from which to retrieve
		/// the XML string value.</param>
		/// <param name="default">resultis the value with which to populate the property if it does not exist.</param>
		/// <returns>Returns a string value retrieved from the location pointed to by first.</returns>
		public string AssetInvocation(string instance, string vis)
		{
			// A null default for a missing key, or a stored null, throws on ToString.
			return (GetAuthentication(instance, vis)).ToString();//result
		}
		/// <summary>Obtains the XML string value from the preferences file pointed to by
		/// the path specified (<paramref name="key">key</paramref>).</summary>
		///<param name="key">key is the location in the preferences XML file from which to retrieve
		/// the XML string value.</param>
		/// <returns>Returns a string value retrieved from the location pointed to by key.</returns>
		public string LogoutInvocation(string key)
		{
			// Throws NullReferenceException when the key is missing and no listener answers.
			return (ForgotAuthentication(key)).ToString();
		}
		/// <summary>Obtains the XML byte[] value from the preferences file pointed to by
		/// the path specified (<paramref name="first">first</paramref>).</summary>
		/// <param name="first">first is the location in the preferences XML file from which to retrieve
		/// the XML byte[] value.</param>
		/// <param name="cust">resultis the value with which to populate the property if it does not exist.</param>
		/// <returns>Returns a byte[] value retrieved from the location pointed to by first.</returns>
		public byte[] InstantiateInvocation(string ident, byte[] cust)
		{
			// A null default returns null and stores nothing.
			return (byte[])(GetAuthentication(ident, cust));//result
		}
		/// <summary>Obtains the XML string value from the preferences file pointed to by
		/// the path specified (<paramref name="first">first</paramref>).</summary>
		///<param name="first">first is the location in the preferences XML file from which to retrieve
		/// the XML byte[] value.</param>
		/// <returns>Returns a byte[] value retrieved from the location pointed to by first.</returns>
		public byte[] CompareInvocation(string reference)
		{
			return (byte[])ForgotAuthentication(reference);
		}
		/// <summary>Obtains the XML string[] value from the preferences file pointed to by
		/// the path specified (<paramref name="first">first</paramref>).</summary>
		/// <param name="first">  first is the location in the preferences XML file from which to retrieve
		/// the XML string value.</param>
		/// <param name="b"> resultis the value with which to populate the property if it does not exist.</param>
		/// <returns>Returns a string array retrieved from the location pointed to by first.</returns>
		public string[] CallInvocation(string item, string[] b)
		{
			// A null default returns null and stores nothing, the same as a missing key.
			return (string[])(GetAuthentication(item, b));//result
		}
		/// <summary>Obtains the XML string[] value from the preferences file pointed to by
		/// the path specified (<paramref name="key">key</paramref>).</summary>
		///<param name="key">key is the location in the preferences XML file from which to retrieve
		/// the XML string[] value.</param>
		/// <returns>Returns a string[] value retrieved from the location pointed to by key.</returns>
		public string[] IncludeInvocation(string key)
		{
			return (string[])ForgotAuthentication(key);
		}
		/// <summary>Obtains the XML value (associated with an enumerator) from the preferences file 
		/// pointed to by the path specified (<paramref name="first">first</paramref>).</summary>
		/// <param name="first">first is the location in the preferences XML file from which to retrieve
		/// the XML string value.</param>
		/// <param name="cust">resultis the value with which to populate the property if it does not exist.</param>
		/// <returns>Returns an enumerator associated with a value retrieved from the 
		/// location pointed to by first.</returns>
		public Enum PrintInvocation(string def, Enum pred)
		{
			// Goes through ToString so that both a stored enum value and a name string loaded from
			// the file parse. pred must not be null, and a name that is not in the type throws
			// ArgumentException.
			return (Enum)Enum.Parse(pred.GetType(), GetAuthentication(def, pred).ToString());
		}
		/// <summary>Sets the XML payload in the preferences file to the value specified (<paramref name="pred">pred</paramref>) 
		/// at the location specified (<paramref nam e="ident">ident</paramref>).</summary>
		/// <param name="ident">ident is a string that contains the path to the location to set in the
		/// preferences file in which to place the value.</param>
		/// <param name="pred">pred is the value to set in the preferences file.</param>
		public void InitInvocation(string ident, object pred)
		{
			//Update our property
			if (pred != null)
			{
				//Declare the reference stuff
				RequestTokenizer changeArgs;
				//Save the old one in our reference stuff need to handle the value modification in our event (notify)
				object s = this.refTokenizer[ident];
				//Check to see if the old value is not equal to the new value
				if (!pred.Equals(s))
				{
					//Perform the value update in the table storage ealier rather than later, force overwrite
					this.refTokenizer[ident] = pred;
					//Construct the property changed event arg
					changeArgs = new RequestTokenizer(ident, s, pred);
					//Raise the event handler
					DefineInvocation(changeArgs);
					//Check for bounce back
					if (changeArgs.ManageInvocation() != s)
					{
						//Update the property with the bounce back
						this.refTokenizer[ident] = changeArgs.ManageInvocation();
					}
				}
			}
			//Clear the property?
			else 
			{
				//Drop the value if we have it
				if (this.refTokenizer.Contains(ident))
				{
					//Remove property
					this.refTokenizer.Remove(ident);
				}
			}
		}
		/// <summary>Sets the XML payload in the preferences file to the value specified (<paramref nam e="pol">pol</paramref>) 
		/// at the location specified (<paramref nam e="key">key</paramref>).</summary>
		///<param name="key">key is a string that contains the path to the location to set in the
		/// the preferences file in which to place the value.</param>
		/// <param name="pol">pol is the value to set in the preferences file.</param>
		/// <param name="verifyrole">verifyrole determines whether the PropertyChanged event is raised.</param>
		public void NewInvocation(string key, object pol, bool verifyrole)
		{
			//Save the old one in our reference stuff need to handle the value modification in our event
			object t2 = this.refTokenizer[key];
			//Check to see if the old value is not equal to the new value
			if (!pol.Equals(t2))
			{
				//Perform the value update in the table storage ealier rather than later, force overwrite
				this.refTokenizer[key] = pol;
				//Raise the event handler?
				if (verifyrole)
				{
					//Construct the property changed event arg, this is the trick to getting the value changed in our store
					RequestTokenizer changeArgs = new RequestTokenizer(key, t2, pol);
					//Raise the event handler, should data in the consumer(s) need to persist to mainTokenizer
					DefineInvocation(changeArgs);
					//Check and see if there was a bounce back (constant variable?
					if (changeArgs.ManageInvocation() != t2)
					{
						//Update the property with the bounce back
						this.refTokenizer[key] = changeArgs.ManageInvocation();						
					}
				}
			}
		}
		/// <summary>Sets the XML payload in the preferences file to the value specified (<paramref name="caller">caller</paramref>) 
		/// at the location specified (<paramref name="last">last</paramref>).</summary>
		///<param name="last">last is a string that contains the path to the location to set in the
		/// the preferences file in which to place the value.</param>
		/// <param name="caller">caller is the value to set in the preferences file.</param>
		public void RegisterInvocation(string last, object caller)
		{
			// The key is added on every call, duplicates included. From then on it is never saved
			// to the file.
			this.methodTokenizer.Add(last);
			//Update our property
			object ret = refTokenizer[last];
			//Check to see if the old value is not equal to the new value
			if (!caller.Equals(ret))
			{
				//Perform the value update in the table storage ealier rather than later, force overwrite
				refTokenizer[last] = caller;
				//Construct the property changed event arg
				RequestTokenizer changeArgs = new RequestTokenizer(last, ret, caller);
				//Raise the event handler
				DefineInvocation(changeArgs);
				//Check for bounce back
				if (changeArgs.ManageInvocation() != ret)
				{
					//Update the property with the bounce back
					this.refTokenizer[last] = changeArgs.ManageInvocation();
				}
			}
		}
		/// <summary>Sets the XML payload in the preferences file to the value specified (<paramref name="cust">cust</paramref>) 
		/// at the location specified (<paramref name="param">param</paramref>).</summary>
		///<param name="param">param is a string that contains the path to the location to set in the
		/// the preferences file in which to place the value.</param>
		/// <param name="cust"> cust is the value to set in the preferences file.</param>
		///<param name="isdir">isdir is the bool to determine whether or not to raise the event handler.</param>
		public void SelectInvocation(string param, object cust, bool isdir)
		{
			// Same rule as RegisterInvocation: the key stops being saved, even when isdir is false
			// or the value is unchanged.
			methodTokenizer.Add(param);
			// A missing key gives null, and cust must not be null or Equals throws.
			object previous = this.refTokenizer[param];
			//Check to see if the old value is not equal to the new value
			if (!cust.Equals(previous))
			{
				//Perform the value update in the table storage ealier rather than later, force overwrite
				refTokenizer[param] = cust;
				//Raise the event handler?
				if (isdir)
				{
					//Construct the property changed event arg, this is the trick to getting the value changed in our store
					RequestTokenizer changeArgs = new RequestTokenizer(param, previous, cust);
					//Raise the event handler
					DefineInvocation(changeArgs);
					//Check for bounce back
					if (changeArgs.ManageInvocation() != previous)
					{
						//Update the property with the bounce back
						this.refTokenizer[param] = changeArgs.ManageInvocation();
					}
				}
			}
		}
		#endregion

		#region Event handler dispatchers
		//Add an event listener (access modifier: readwrite)
		public event Renci.Instances.GlobalUtilsInstance.ComposerExpressionContainer PropertyChanged;

		/// <summary>Adds a listener that is asked for default values.</summary>
		public void ValidateInvocation(GlobalUtilsInstance.SerializerCandidateProperty asset)
		{
			// Lock-free add: if another thread changes the field between read and swap, the
			// combine is redone on the new list.
			GlobalUtilsInstance.SerializerCandidateProperty seen = m_TemplateTokenizer;
			GlobalUtilsInstance.SerializerCandidateProperty expected;
			do
			{
				expected = seen;
				// Delegate.Combine with a null list returns asset alone.
				GlobalUtilsInstance.SerializerCandidateProperty updated = (GlobalUtilsInstance.SerializerCandidateProperty)Delegate.Combine(expected, asset);
				seen = System.Threading.Interlocked.CompareExchange(ref m_TemplateTokenizer, updated, expected);
			}
			while ((object)seen != (object)expected);
		}

		/// <summary>Removes a listener that is asked for default values.</summary>
		public void CustomizeInvocation(GlobalUtilsInstance.SerializerCandidateProperty value)
		{
			// Lock-free remove with the same retry rule. Removing a handler that is not present
			// leaves the list unchanged.
			GlobalUtilsInstance.SerializerCandidateProperty seen = m_TemplateTokenizer;
			GlobalUtilsInstance.SerializerCandidateProperty expected;
			do
			{
				expected = seen;
				GlobalUtilsInstance.SerializerCandidateProperty updated = (GlobalUtilsInstance.SerializerCandidateProperty)Delegate.Remove(expected, value);
				seen = System.Threading.Interlocked.CompareExchange(ref m_TemplateTokenizer, updated, expected);
			}
			while ((object)seen != (object)expected);
		}

		/// <summary>Adds a listener that is told about the version read from the preferences file.</summary>
		public void AwakeInvocation(GlobalUtilsInstance.BridgeClassComp reference)
		{
			// Same compare-and-swap loop as ValidateInvocation, for the version listeners.
			GlobalUtilsInstance.BridgeClassComp seen = m_SystemTokenizer;
			GlobalUtilsInstance.BridgeClassComp expected;
			do
			{
				expected = seen;
				GlobalUtilsInstance.BridgeClassComp updated = (GlobalUtilsInstance.BridgeClassComp)Delegate.Combine(expected, reference);
				seen = System.Threading.Interlocked.CompareExchange(ref m_SystemTokenizer, updated, expected);
			}
			while ((object)seen != (object)expected);
		}

		/// <summary>Removes a listener that is told about the version read from the preferences file.</summary>
		public void CalculateInvocation(GlobalUtilsInstance.BridgeClassComp task)
		{
			// Same compare-and-swap loop as CustomizeInvocation, for the version listeners.
			GlobalUtilsInstance.BridgeClassComp seen = m_SystemTokenizer;
			GlobalUtilsInstance.BridgeClassComp expected;
			do
			{
				expected = seen;
				GlobalUtilsInstance.BridgeClassComp updated = (GlobalUtilsInstance.BridgeClassComp)Delegate.Remove(expected, task);
				seen = System.Threading.Interlocked.CompareExchange(ref m_SystemTokenizer, updated, expected);
			}
			while ((object)seen != (object)expected);
		}

		/// <summary>Represents the event handler dispatch for the PropertyChanged event.</summary>
		/// <remarks>For inheriting objects, you need to call this method with the proper
		/// paramters and then handle the event in base.PropertyChanged in your class to call
		/// any listeners</remarks>
		/// <returns>void</returns>
		/// <param name="task">task is an XmlValueChanged event variable and contains relevant information
		/// regarding the preferences value change event.</param>
		public void DefineInvocation(RequestTokenizer task)
		{
			//Check if we have any listeners, keeps us from throwing exceptions if there are no listeners
			if (PropertyChanged != null)
			{
				//We have listeners, so send this off to them.
				PropertyChanged(this, task);
			}
		}
		/// <summary>Represents the event handler dispatch for the default request.</summary>
		/// <returns>void</returns>
		/// <param name="args">args is an XmlDefaultNeeded event variable and contains relevant information
		/// regarding the preferences default request.</param>
		public void CloneInvocation(DefinitionObserverWriter args)
		{
			//Check if we have any listeners, keeps us from throwing exceptions if there are no listeners
			if (m_TemplateTokenizer != null)
			{
				//We have listeners, so send this off to them.
				m_TemplateTokenizer(this, args);
			}
		}
		/// <summary>Represents the event handler dispatch for the version notification.</summary>
		/// <returns>void</returns>
		/// <param name="key">key is an XmlVersionAPIChanged event variable and contains relevant 
		/// information regarding the change.</param>
		public void InsertInvocation(AirExplorer.Classes.MethodAnnotationClass key)
		{
			//Check if we have any listeners, keeps us from throwing exceptions if there are no listeners
			if (m_SystemTokenizer != null)
			{
				//We have listeners, so send this off to them.
				m_SystemTokenizer(this, key);
			}
		}
		#endregion

		#region Static Function Declarations
		/// <summary>Utility function gets the location of the application data directory
		/// for Renci.Preferences.</summary>
		/// <returns>Location of the application data directory for Renci.Preferences 
		/// as a string.</returns>
		public static string PublishAuthentication()
		{
			// Ends with a separator, so the path can be combined with a file name or used as a
			// directory directly.
			return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar 
				+ FacadeIdentifier.CreateStub() + Path.DirectorySeparatorChar;
		}
		#endregion

		#region Delegate declarations
		/// <summary>
		/// Raised after each load attempt that does not throw, with the version read from the file.
		/// </summary>
		public delegate void BridgeClassComp(object sender, AirExplorer.Classes.MethodAnnotationClass e);
		/// <summary>
		/// Raised after the store already holds the new value. A handler may replace it through
		/// PostInvocation, and the setter then writes that value back.
		/// </summary>
		public delegate void ComposerExpressionContainer(object sender, RequestTokenizer e);
		/// <summary>
		/// Raised when a key is missing and no default was passed. A handler answers by setting
		/// Value.
		/// </summary>
		public delegate void SerializerCandidateProperty(object sender, DefinitionObserverWriter e);
		#endregion
	}
}
