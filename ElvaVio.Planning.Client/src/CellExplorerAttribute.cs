namespace ElvaVio.Planning.Client
{
    using System.Xml.Serialization;

    /// <summary>
    /// Contains cell explorer User Level Attribute information
    /// </summary>
    public class CellExplorerAttribute
    {
        /// <summary>
        /// Gets or sets the User Level Attribute Id
        /// </summary>
        [XmlAttribute("attrId")]
        public string AttributeId { get; set; }

        /// <summary>
        /// Gets or sets the User Level Attribute Value Id
        /// </summary>
        [XmlAttribute("attrValueId")]
        public string AttributeValueId { get; set; }
    }
}
