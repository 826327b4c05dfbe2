/*
 * Gives the download schedule its own downloadSpeeds XML root over the shared day list.
 */
using Renci.Common;
using System.Xml.Serialization;

namespace AirExplorer.Serialization
{
    [XmlRoot(ElementName = "downloadSpeeds")]
    public class DownloadSpeeds : SetterClient
    {
    }
}
