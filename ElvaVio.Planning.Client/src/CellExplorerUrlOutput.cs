namespace ElvaVio.Planning.Client
{
    using System.Xml.Serialization;

    /// <summary>
    /// Contains Cell Explorer URL output information.
    /// </summary>
    public class CellExplorerUrlOutput
    {
        /// <summary>
        /// Gets or sets the Url.
        /// </summary>
        [XmlElement("url")]
        public string Url { get; set; }
    }
}
