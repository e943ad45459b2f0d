namespace ElvaVio.Planning.Client
{
    using System.Xml.Serialization;

    /// <summary>
    /// Defines the properties of an Cell Explorer URL Parameters.
    /// </summary>
    public sealed class CellExplorerUrlParameters
    {
        /// <summary>
        /// Gets or sets the account id.
        /// </summary>
        [XmlAttribute("acctId")]
        public string AccountId { get; set; }

        /// <summary>
        /// Gets or sets the level id.
        /// </summary>
        [XmlAttribute("levelId")]
        public string LevelId { get; set; }

        /// <summary>
        /// Gets or sets the version id.
        /// </summary>
        [XmlAttribute("versionId")]
        public string VersionId { get; set; }

        /// <summary>
        /// Gets or sets the time id.
        /// </summary>
        [XmlAttribute("timeId")]
        public string TimeId { get; set; }

        /// <summary>
        /// Gets or sets the value that indicates whether this Cell Explorer should be level rollup.
        /// </summary>
        [XmlAttribute("levelRollup")]
        public YesNo IsLevelRollup { get; set; } = YesNo.Yes;
    }
}
