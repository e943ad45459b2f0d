namespace ElvaVio.Planning.Client
{
    using System.Collections.ObjectModel;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Defines the element id and name of a dimension
    /// </summary>
    public class DimensionValue : IEntity
    {
        /// <summary>
        /// Gets or sets the id of the dimension value.
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the dimension value.
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets the unique name of a dimension value. This is synonymous with the Name property.
        /// </summary>
        public string UniqueName
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Gets or sets the short name value of the dimension value.
        /// </summary>
        [XmlAttribute("shortName")]
        public string ShortName { get; set; }

        /// <summary>
        /// Serializes the short name when set with a non empty <see cref="ShortName" /> property.
        /// </summary>
        /// <returns>
        /// True if <see cref="ShortName" /> is not empty, false otherwise.
        /// </returns>
        public bool ShouldSerializeShortName()
        {
            // An empty short name writes no shortName attribute.
            return !string.IsNullOrEmpty(ShortName);
        }

        /// <summary>
        /// Gets or sets the description of the dimension value.
        /// </summary>
        [XmlAttribute("description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets a value that indicates whether this object is uncategorized by administrator.
        /// </summary>
        [XmlIgnore]
        public bool IsUncategorized { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this is uncategorized by administrator.
        /// </summary>
        [XmlAttribute("isUncategorized")]
        public string IsUncategorizedValue
        {
            // Always written, as "1" or "0", since nothing suppresses it.
            get { return this.IsUncategorized ? "1" : "0"; }
            // XmlConvert.ToBoolean accepts "1", "0", "true" and "false" and throws on any other
            // value, failing the deserialization.
            set { this.IsUncategorized = XmlConvert.ToBoolean(value); }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether this object is the default.
        /// </summary>
        [XmlAttribute("isDefault")]
        public bool IsDefault { get; set; }

        /// <summary>
        /// Serializes the description when set with a non empty <see cref="Description" /> property.
        /// </summary>
        /// <returns>
        /// True if <see cref="Description" /> is not empty, false otherwise.
        /// </returns>
        public bool ShouldSerializeDescription()
        {
            // A null or empty description writes no description attribute.
            return !string.IsNullOrEmpty(this.Description);
        }

        /// <summary>
        /// Gets the collection of dimension values.
        /// </summary>
        [XmlElement("dimensionValue")]
        public Collection<DimensionValue> DimensionValues { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DimensionValue"/> class.
        /// </summary>
        public DimensionValue()
        {
            // The setter is private, so XmlSerializer appends nested dimensionValue elements into
            // this instance; it must not be null.
            this.DimensionValues = new Collection<DimensionValue>();
        }
    }
}
