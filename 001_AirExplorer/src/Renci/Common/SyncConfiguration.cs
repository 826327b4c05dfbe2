/*
 * Holds the four per-case sync actions plus the hash, encryption and filter settings, and
 * round-trips them through XML. Save writes one SyncConf element with a Type attribute and one
 * property child per setting, then lets the filter append its own data. On the way back, Load uses
 * Type to pick the preset subclass, whose constructor supplies the actions, Name and Description.
 * Any other Type rebuilds a custom configuration from the stored actions.
 */
using System.Linq;
using System;
using System.Xml;
using Renci.Instances;
using AirExplorer.Listeners;

namespace Renci.Common
{
	internal abstract class SyncConfiguration
	{
		/// <summary>
		/// Action for an item present only on the left; the next three fields cover the other
		/// comparison outcomes.
		/// </summary>
		public CloudClient.Sync.SyncAction OnlyExistsOnLeft;

		public CloudClient.Sync.SyncAction OnlyExistsOnRight;

		public CloudClient.Sync.SyncAction LeftIsNewer;

		public CloudClient.Sync.SyncAction RightIsNewer;

		public string Description;

		private string _name;

		/// <summary>
		/// Type tag that Save writes and Load switches on; each subclass constructor sets it.
		/// </summary>
		protected string m_SyncType;

		public bool CompareHash;

		private PropertyUtilsInstance _filter;

		private int _encryptionLevel;

		private string _encryptionPassword;

		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				this._name = value;
			}
		}

		public PropertyUtilsInstance Filter
		{
			get
			{
				return this._filter;
			}
			set
			{
				this._filter = value;
			}
		}

		public int EncryptionLevel
		{
			get
			{
				return this._encryptionLevel;
			}
			set
			{
				this._encryptionLevel = value;
			}
		}

		public string EncryptionPassword
		{
			get
			{
				return this._encryptionPassword;
			}
			set
			{
				this._encryptionPassword = value;
			}
		}

		/// Save the element to xml
		public void Save(XmlElement synctask)
		{
			// Name and Description are not written; on load they come from the subclass
			// constructor.
			XmlDocument xmlDocument = synctask.OwnerDocument;
			XmlElement xmlElement = xmlDocument.CreateElement("SyncConf");
			XmlAttribute xmlAttribute = xmlDocument.CreateAttribute("Type");
			xmlAttribute.Value = this.m_SyncType;
			xmlElement.Attributes.Append(xmlAttribute);
			XmlElement xmlElement2 = xmlDocument.CreateElement("property");
			xmlAttribute = xmlDocument.CreateAttribute("OnlyExistsOnLeft");
			// Actions are stored as integer enum values, which Load casts back after int.Parse.
			xmlAttribute.Value = ((int)this.OnlyExistsOnLeft).ToString();
			xmlElement2.Attributes.Append(xmlAttribute);
			xmlElement.AppendChild(xmlElement2);
			xmlElement2 = xmlDocument.CreateElement("property");
			xmlAttribute = xmlDocument.CreateAttribute("OnlyExistsOnRight");
			xmlAttribute.Value = ((int)this.OnlyExistsOnRight).ToString();
			xmlElement2.Attributes.Append(xmlAttribute);
			xmlElement.AppendChild(xmlElement2);
			xmlElement2 = xmlDocument.CreateElement("property");
			xmlAttribute = xmlDocument.CreateAttribute("LeftIsNewer");
			xmlAttribute.Value = ((int)this.LeftIsNewer).ToString();
			xmlElement2.Attributes.Append(xmlAttribute);
			xmlElement.AppendChild(xmlElement2);
			xmlElement2 = xmlDocument.CreateElement("property");
			xmlAttribute = xmlDocument.CreateAttribute("RightIsNewer");
			xmlAttribute.Value = ((int)this.RightIsNewer).ToString();
			xmlElement2.Attributes.Append(xmlAttribute);
			xmlElement.AppendChild(xmlElement2);
			xmlElement2 = xmlDocument.CreateElement("property");
			xmlAttribute = xmlDocument.CreateAttribute("CompareHash");
			// bool.ToString gives True or False, which bool.Parse in Load accepts.
			xmlAttribute.Value = this.CompareHash.ToString();
			xmlElement2.Attributes.Append(xmlAttribute);
			xmlElement.AppendChild(xmlElement2);
			xmlElement2 = xmlDocument.CreateElement("property");
			xmlAttribute = xmlDocument.CreateAttribute("EncryptionLevel");
			xmlAttribute.Value = this.EncryptionLevel.ToString();
			xmlElement2.Attributes.Append(xmlAttribute);
			xmlElement.AppendChild(xmlElement2);
			xmlElement2 = xmlDocument.CreateElement("property");
			xmlAttribute = xmlDocument.CreateAttribute("EncryptionPassword");
			// Load applies CountSetter to this stored text, so the two calls must stay paired.
			xmlAttribute.Value = AuthenticationInterpreterListener.ResolveSetter(this.EncryptionPassword);
			xmlElement2.Attributes.Append(xmlAttribute);
			xmlElement.AppendChild(xmlElement2);
			// Filter must be non-null here; every shown constructor assigns one. The filter writes
			// into SyncConf, which is why Load builds it from that same node.
			this.Filter.Save(xmlElement);
			synctask.AppendChild(xmlElement);
		}

		public static SyncConfiguration Load(XmlNode instance)
		{
			// instance must contain a SyncConf child with a Type attribute, or reading it throws.
			XmlNode xmlNode = instance.SelectSingleNode("SyncConf");
			string value = xmlNode.Attributes["Type"].Value;
			SyncConfiguration syncConfiguration;
			// For the four preset types, stored action attributes are ignored and the
			// constructor's values win.
			if (value == "Mirror")
			{
				syncConfiguration = new AirExplorer.Expressions.MirrorSyncConfiguration();
			}
			else if (value == "MirrorUpdate")
			{
				syncConfiguration = new AirExplorer.Lists.MirrorUpdateSyncConfiguration();
			}
			else if (value == "Update")
			{
				syncConfiguration = new Instances.UpdateSyncConfiguration();
			}
			else if (value == "Bidirectional")
			{
				syncConfiguration = new Common.BidirectionalSyncConfiguration();
			}
			else
			{
				// Any other Type, including Custom, takes its four actions from XML. For example,
				// OnlyExistsOnLeft="1" becomes the SyncAction whose value is 1. Each of these
				// attributes must be present, or reading its Value throws.
				syncConfiguration = new Consumers.CustomSyncConfiguration
				{
					OnlyExistsOnLeft = (CloudClient.Sync.SyncAction)int.Parse(xmlNode.SelectSingleNode("property/@OnlyExistsOnLeft").Value),
					OnlyExistsOnRight = (CloudClient.Sync.SyncAction)int.Parse(xmlNode.SelectSingleNode("property/@OnlyExistsOnRight").Value),
					LeftIsNewer = (CloudClient.Sync.SyncAction)int.Parse(xmlNode.SelectSingleNode("property/@LeftIsNewer").Value),
					RightIsNewer = (CloudClient.Sync.SyncAction)int.Parse(xmlNode.SelectSingleNode("property/@RightIsNewer").Value)
				};
			}
			// Each lookup finds the property child carrying that attribute. Older files without it
			// default to false, and to 0 or an empty password below.
			if (xmlNode.SelectSingleNode("property/@CompareHash") != null)
			{
				syncConfiguration.CompareHash = bool.Parse(xmlNode.SelectSingleNode("property/@CompareHash").Value);
			}
			else
			{
				syncConfiguration.CompareHash = false;
			}
			if (xmlNode.SelectSingleNode("property/@EncryptionLevel") != null)
			{
				syncConfiguration.EncryptionLevel = int.Parse(xmlNode.SelectSingleNode("property/@EncryptionLevel").Value);
			}
			else
			{
				syncConfiguration.EncryptionLevel = 0;
			}
			if (xmlNode.SelectSingleNode("property/@EncryptionPassword") != null)
			{
				syncConfiguration.EncryptionPassword = AuthenticationInterpreterListener.CountSetter(xmlNode.SelectSingleNode("property/@EncryptionPassword").Value);
			}
			else
			{
				syncConfiguration.EncryptionPassword = "";
			}
			// Replaces the empty filter that the subclass constructor set.
			syncConfiguration.Filter = new PropertyUtilsInstance(xmlNode);
			return syncConfiguration;
		}
	}
}
