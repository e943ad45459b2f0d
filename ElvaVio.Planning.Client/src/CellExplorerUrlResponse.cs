namespace ElvaVio.Planning.Client
{
    using System.Xml.Serialization;

    /// <summary>
    /// Contains get Cell Explorer URL information.
    /// </summary>
    [XmlRoot("response")]
    public class CellExplorerUrlResponse : Response
    {
        /// <summary>
        /// Gets or sets the output.
        /// </summary>
        [XmlElement("output")]
        public CellExplorerUrlOutput Output { get; set; }
    }
}
