namespace ElvaVio.Planning.Client
{
    using System.Xml.Serialization;

    /// <summary>
    /// Defines the identifier for an account sheet.
    /// </summary>
    public sealed class AccountSheet
    {
        /// <summary>
        /// Gets or sets the account sheet id.
        /// </summary>
        [XmlAttribute("id")]
        public int Id { get; set; }
    }
}
