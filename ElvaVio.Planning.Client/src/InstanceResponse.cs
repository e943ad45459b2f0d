/*
 * Reply to the instance export, with its payload in the "output" element.
 */
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    [XmlRoot("response")]
    public class InstanceResponse : MetadataResponse
    {
        [XmlElement("output")]
        public InstanceOutput? Output { get; set; }
    }
}
