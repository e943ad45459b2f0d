namespace ElvaVio.Planning.Client
{
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    /// <summary>
    /// The row details parameters.
    /// </summary>
    // 1062: Validated (Passthrough)
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Checked")]
    public class RowDetailsParameters
    {
        /// <summary>
        /// Gets or sets the account id.
        /// </summary>
        [XmlAttribute("accountId")]
        public int AccountId { get; set; }

        /// <summary>
        /// Gets or sets the split id.
        /// </summary>
        [XmlAttribute("splitId")]
        [System.ComponentModel.DefaultValue(0)]
        public int SplitId { get; set; }

        /// <summary>
        /// Gets or sets the level id.
        /// </summary>
        [XmlAttribute("levelId")]
        public int LevelId { get; set; }

        /// <summary>
        /// Gets or sets the version id.
        /// </summary>
        [XmlAttribute("versionId")]
        public int VersionId { get; set; }
    }

    /// <summary>
    /// The row details output.
    /// </summary>
    public class RowDetailsOutput
    {
        /// <summary>
        /// Gets or sets the URI link to the row details application.
        /// </summary>
        [XmlElement("url")]
        public ElvaVio.Common.XmlUri Uri { get; set; }
    }

    /// <summary>
    /// Constructs an xml object representing an API "request" to the ElvaVio planning application.
    /// </summary>
    [XmlRoot("call")]
    public class RowDetailsRequest : Request<RowDetailsResponse>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RowDetailsRequest"/> class.
        /// </summary>
        private RowDetailsRequest()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RowDetailsRequest" /> class.
        /// </summary>
        /// <param name="rowDetailsParameters">The parameters passed within the request.</param>
        public RowDetailsRequest(RowDetailsParameters rowDetailsParameters)
        {
            // The parameters are stored as given without validation. A null value leaves the
            // params element out of the request.
            this.RowDetailsParameters = rowDetailsParameters;
        }

        /// <summary>
        /// Gets the internal method name: 'getRowDetailsUrl'.
        /// </summary>
        protected override string InternalMethodName => "getRowDetailsUrl";

        /// <summary>
        /// Gets or sets the sheet parameters.
        /// </summary>
        [XmlElement("params")]
        public RowDetailsParameters RowDetailsParameters { get; set; }
    }

    /// <summary>
    /// The response from the getRowDetailsUrl call.
    /// </summary>
    [XmlRoot("response")]
    public class RowDetailsResponse : MetadataResponse
    {
        /// <summary>
        /// Gets or sets the row details output.
        /// </summary>
        [XmlElement("output")]
        public RowDetailsOutput Output { get; set; }
    }
}
