namespace ElvaVio.Planning.Client
{
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Defines a container for the Level Collection.
    /// </summary>
    public class LevelsContainer
    {
        /// <summary>
        /// Gets or sets the sequence number of the source data used to generate the level information.
        /// </summary>
        [XmlAttribute("seqNo")]
        public int SequenceNumber { get; set; }

        /// <summary>
        /// Gets the Collection of Levels
        /// </summary>
        [XmlElement("level")]
        public Collection<Level> Levels { get; } = new Collection<Level>();
    }
}
