namespace ElvaVio.Planning.Client
{
    using System.Xml.Serialization;

    /// <summary>
    /// Contains cell explorer dimensions information
    /// </summary>
    public class CellExplorerDimension
    {
        /// <summary>
        /// Gets or sets the dimension id
        /// </summary>
        [XmlAttribute("dimId")]
        public string DimensionId { get; set; }

        /// <summary>
        /// Gets or sets the dimension value id
        /// </summary>
        [XmlAttribute("dimValueId")]
        public string DimensionValueId { get; set; }
    }
}
