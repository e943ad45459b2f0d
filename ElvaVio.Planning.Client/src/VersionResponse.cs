namespace ElvaVio.Planning.Client
{
    using System.Xml.Serialization;

    /// <summary>
    /// Represents the raw response XML from the web services API exportVersions call.
    /// </summary>
    [XmlRoot(ElementName = "response")]
    public class VersionResponse : MemberAccessResponse
    {
        /// <summary>
        /// Gets or sets the output of the response.
        /// </summary>
        [XmlElement("output")]
        public VersionOutput Output { get; set; }
    }
}
