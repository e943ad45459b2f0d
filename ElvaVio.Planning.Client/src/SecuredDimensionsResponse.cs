namespace ElvaVio.Planning.Client
{
    using System.Xml.Serialization;

    /// <summary>
    /// Defines the resonse to a secured dimensions request.
    /// </summary>
    [XmlRoot("response")]
    public class SecuredDimensionsResponse : MetadataResponse
    {
        /// <summary>
        /// Gets or sets the output of the response.
        /// </summary>
        [XmlElement("output")]
        public SecuredDimensionsOutput Output { get; set; }
    }
}
