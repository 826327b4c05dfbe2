/*
 * Gives the upload schedule its own uploadSpeeds XML root over the shared day list.
 */
using Renci.Common;
using System.Xml.Serialization;

namespace Renci.Schemes
{
    [XmlRoot(ElementName = "uploadSpeeds")]
    public class UploadSpeedTable : SetterClient
    {

    }
}
