namespace ElvaVio.Planning.Client
{
    using System.Xml.Serialization;

    /// <summary>
    /// Defines information used to for a dimension.
    /// </summary>
    public class SecuredDimension
    {
        /// <summary>
        /// Gets or sets the id of the dimension.
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the dimension.
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of the dimension.
        /// </summary>
        [XmlAttribute("type")]
        public SecuredDimensionType DimensionType { get; set; }
    }
}
