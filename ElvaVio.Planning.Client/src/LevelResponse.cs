namespace ElvaVio.Planning.Client
{
    using System.Xml.Serialization;

    /// <summary>
    /// Represents the raw response XML from the web services API exportLevels call.
    /// </summary>
    [XmlRoot(ElementName = "response")]
    public class LevelResponse : MemberAccessResponse
    {
        /// <summary>
        /// Gets or sets the output of the response.
        /// </summary>
        [XmlElement("output")]
        public LevelOutput Output { get; set; }
    }
}
