namespace ElvaVio.Planning.Client
{
    using System.Xml.Serialization;

    /// <summary>
    /// Defines the identifier for a level sheet.
    /// </summary>
    public class LevelSheet
    {
        /// <summary>
        /// Gets or sets the level sheet id.
        /// </summary>
        [XmlAttribute("id")]
        public int SheetId { get; set; }
    }
}
