namespace ElvaVio.Planning.Client
{
    using System.Xml.Serialization;

    /// <summary>
    /// Defines information used to for requesting secured dimensions.
    /// </summary>
    public sealed class SecuredDimensionOptions
    {
        /// <summary>
        /// Gets or sets the Secured Dimension Type used to filter the results
        /// </summary>
        [XmlAttribute("filterBy")]
        public SecuredDimensionsFilterByType FilterBy { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecuredDimensionOptions" /> class.
        /// </summary>
        public SecuredDimensionOptions()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecuredDimensionOptions" /> class.
        /// </summary>
        /// <param name="filterBy">The Secured Dimension Type to filter by.</param>
        public SecuredDimensionOptions(SecuredDimensionsFilterByType filterBy)
        {
            // Without this constructor FilterBy holds its enum default, which is still written as
            // the filterBy attribute.
            this.FilterBy = filterBy;
        }
    }
}
