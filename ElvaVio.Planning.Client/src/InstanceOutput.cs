/*
 * Holds the exported instances, each "instance" item inside an "instances" element, read through
 * Instance's own XML handling.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    public class InstanceOutput
    {
        [XmlArray("instances")]
        [XmlArrayItem("instance")]
        public Collection<Instance> Instances { get; private set; }

        public InstanceOutput() => Instances = new Collection<Instance>();
    }
}
