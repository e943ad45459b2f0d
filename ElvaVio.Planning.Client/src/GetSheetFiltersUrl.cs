namespace ElvaVio.Planning.Client
{
    using System.Xml.Serialization;

    /// <summary>
    /// The sheet filters parameters.
    /// </summary>
    public class SheetFiltersParameters
    {
        /// <summary>
        /// Gets or sets the sheet id.
        /// </summary>
        [XmlAttribute("sheetId")]
        public int SheetId { get; set; }

        /// <summary>
        /// Gets or sets the version id.
        /// </summary>
        [XmlAttribute("versionId")]
        public int VersionId { get; set; }
    }

    /// <summary>
    /// The sheet filters output.
    /// </summary>
    public class SheetFiltersOutput
    {
        /// <summary>
        /// Gets or sets the URI link to the sheet filter application.
        /// </summary>
        [XmlElement("url")]
        public ElvaVio.Common.XmlUri Uri { get; set; }
    }

    /// <summary>
    /// Constructs an xml object representing an API "request" to the ElvaVio planning application.
    /// </summary>
    [XmlRoot("call")]
    public class SheetFiltersRequest : Request<SheetFiltersResponse>
    {
        /// <summary>
        /// Gets or sets the sheet parameters.
        /// </summary>
        [XmlElement("params")]
        public SheetFiltersParameters SheetFiltersParameters { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="SheetFiltersRequest"/> class.
        /// </summary>
        private SheetFiltersRequest()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SheetFiltersRequest" /> class.
        /// </summary>
        /// <param name="sheetFiltersParameters">The parameters passed within the request.</param>
        public SheetFiltersRequest(SheetFiltersParameters sheetFiltersParameters)
        {
            // The parameters are stored as given without validation. A null value leaves the
            // params element out of the request.
            this.SheetFiltersParameters = sheetFiltersParameters;
        }

        /// <summary>
        /// Gets the internal method name: 'getSheetFilterUrl'.
        /// </summary>
        protected override string InternalMethodName => "getSheetFilterUrl";
    }

    /// <summary>
    /// The response from the getSheetFiltersUrl call.
    /// </summary>
    [XmlRoot("response")]
    public class SheetFiltersResponse : MetadataResponse
    {
        /// <summary>
        /// Gets or sets the sheet filters output.
        /// </summary>
        [XmlElement("output")]
        public SheetFiltersOutput Output { get; set; }
    }
}
