namespace ElvaVio.Planning.Client
{
    using System.Collections.ObjectModel;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Defines an account attribute value and its related properties.
    /// </summary>
    public class AttributeValue : IEntity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeValue" /> class.
        /// </summary>
        public AttributeValue()
        {
            // The setter is private, so XmlSerializer adds child attributeValue elements into this
            // instance; it must exist before reading.
            this.AttributeValues = new Collection<AttributeValue>();
        }

        /// <summary>
        /// Gets or sets the id of the attribute value.
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the attribute value.
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets the unique name of an account attribute value. This is synonymous with the Name property.
        /// </summary>
        public string UniqueName
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Gets a value that indicates whether this object is uncategorized by administrator.
        /// </summary>
        [XmlIgnore]
        public bool IsUncategorized { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this object is uncategorized by administrator.
        /// </summary>
        [XmlAttribute("isUncategorized")]
        public string IsUncategorizedValue
        {
            // Always writes isUncategorized, as "1" or "0", because no ShouldSerialize method
            // suppresses it.
            get { return this.IsUncategorized ? "1" : "0"; }
            // XmlConvert.ToBoolean accepts "1", "0", "true" and "false" (trimmed) and throws
            // FormatException on anything else, so an unexpected value fails the whole
            // deserialization.
            set { this.IsUncategorized = XmlConvert.ToBoolean(value); }
        }

        /// <summary>
        /// Gets the collection of account attribute values.
        /// </summary>
        [XmlElement("attributeValue")]
        public Collection<AttributeValue> AttributeValues { get; private set; }
    }
}
