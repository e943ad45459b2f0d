using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Adapts the wrapped "versions" element so callers get the collection directly.
    /// </summary>
    public class VersionOutput
    {
        /// <summary>
        /// This throws if VersionsContainer was set to null.
        /// </summary>
        [XmlIgnore]
        public Collection<Version> Versions => VersionsContainer.Versions;

        [XmlElement("versions")]
        public VersionsContainer VersionsContainer { get; set; } = new VersionsContainer();
    }
}
