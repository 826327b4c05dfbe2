/*
 * XML-mapped entry that holds one hour's name and value as attribute text.
 */
using System.Xml.Serialization;

namespace CloudClient.Bandwidth
{
	[XmlRoot(ElementName = "Hour")]
	public class Hour
	{
		[XmlAttribute(AttributeName = "Name")]
		public string Name { get; set; }

		[XmlAttribute(AttributeName = "Value")]
		public string Value { get; set; }
	}
}
