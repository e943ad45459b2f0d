namespace ElvaVio.Planning.Client
{
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Defines a container for the Currencies Collection.
    /// </summary>
    public class CurrenciesContainer
    {
        /// <summary>
        /// Gets or sets the sequence number of the source data used to generate the Currencies information. 
        /// </summary>
        [XmlAttribute("seqNo")]
        public int SequenceNumber { get; set; }

        /// <summary>
        /// Gets the collection of currencies.
        /// </summary>
        [XmlElement("currency")]
        public Collection<Currency> Currencies { get; } = new Collection<Currency>();
    }
}
