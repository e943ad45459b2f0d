namespace ElvaVio.Planning.Client
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;
    using ElvaVio.Common;

    /// <summary>
    /// Represents an Attribute from the web services.
    /// </summary>
    public class Attribute : IEntity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Attribute"/> class.
        /// </summary>
        public Attribute()
        {
            // Created up front because the property has only a private setter; XmlSerializer adds
            // items to this collection rather than replacing it.
            this.AttributeValues = new Collection<AttributeValue>();
        }

        /// <summary>
        /// Gets or sets the unique ID of the attribute.
        /// </summary>
        /// <value>The attribute ID.</value>
        [XmlAttribute("id")]
        public string Id { get; set; }
        
        /// <summary>
        /// Gets or sets the name of the attribute.
        /// </summary>
        /// <value>The attribute name.</value>
        [XmlAttribute("name")]
        public string Name { get; set; }
        
        /// <summary>
        /// Gets or sets the sequence number.
        /// </summary>
        /// <value>The sequence number.</value>
        [XmlAttribute("seqNo")]
        public int SequenceNumber { get; set; }

        /// <summary>
        /// Gets the unique name.
        /// </summary>
        /// <value>The unique name.</value>
        public string UniqueName
        {
            // The name is used as the unique key, so two attributes with the same name clash.
            get { return this.Name; }
        }

        /// <summary>
        /// Gets or sets the type of attribute.
        /// </summary>
        [XmlAttribute("type")]
        public AttributeType AttributeType { get; set; }

        /// <summary>
        /// Gets or sets the dimension ID.
        /// </summary>
        /// <value>The dimension ID.</value>
        [XmlAttribute("dimension-id")]
        public string DimensionId { get; set; }

        /// <summary>
        /// Gets the attribute values for this attribute.
        /// </summary>
        [XmlElement("attributeValue")]
        public Collection<AttributeValue> AttributeValues { get; private set; }

        /// <summary>
        /// Indicates if the dimension ID-attribute should be serialized or not.
        /// </summary>
        /// <returns><c>true</c> if the dimension ID should be serialized; otherwise, <c>false</c>.</returns>
        public bool ShouldSerializeDimensionId()
        {
            // Both empty and "0" are treated as having no dimension, and the XML attribute is left
            // out.
            return !string.IsNullOrEmpty(this.DimensionId) && !this.DimensionId.EqualsInvariant("0");
        }
    }
    
    /// <summary>
    /// Represents the raw response XML from the web services API exportAccounts call.
    /// </summary>
    [XmlRoot(ElementName = "response")]
    public class AccountResponse : MemberAccessResponse
    {
        /// <summary>
        /// Gets or sets the output of the response.
        /// </summary>
        [XmlElement("output")]
        public AccountOutput Output { get; set; }
    }
    
    /// <summary>
    /// Represents a collection of attributes from the web services.
    /// </summary>
    public class AttributeOutput
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeOutput"/> class.
        /// </summary>
        public AttributeOutput()
        {
            // Created up front because the setter is private; the serializer fills this instance.
            this.Attributes = new Collection<Attribute>();
        }

        /// <summary>
        /// Gets the collection of attributes.
        /// </summary>
        [XmlArray("attributes")]
        [XmlArrayItem("attribute")]
        public Collection<Attribute> Attributes { get; private set; }
    }

    /// <summary>
    /// The call to make the exportAttributes API request
    /// Example output:
    /// 
    /// <call method="exportAttributes" callerName="OfficeConnect">
    ///		<credentials login="..." password="xxx" locale="en_US" />
    /// </call>
    /// 
    /// Example response:
    /// 
    /// <response>
    ///	<output>
    ///	<attributes>
    ///		<attribute id="1" name="Account" seqNo="1" type="Dimension" dimension-id="11">
    ///			<attributeValue id="61110" name="Advertising" />
    ///			<attributeValue id="61101" name="Advt_and_promo_total" />
    ///		</attribute>
    ///		<attribute id="2" name="Scenario" seqNo="2" type="Flat" />
    /// 	</attributes>
    /// </output>
    /// </response>
    /// </summary>
    [XmlRoot(ElementName = "call")]
    public class AttributeRequest : Request<AttributeResponse>, IXmlSerializable, IFilterableRequest
    {
        /// <summary>
        /// The variable that references the API method name.
        /// </summary>
        internal const string ApiName = "exportAttributes";
        
        /// <summary>
        /// The name of the AttributeIDs element.
        /// </summary>
        private const string AttributeIdsAttributeName = "attributeIDs";
        
        /// <summary>
        /// Keeps track of the filters specified for the call.
        /// </summary>
        private HashSet<string> filterIds = new HashSet<string>();

        /// <summary>
        /// Gets the method name when sent to the web services.
        /// </summary>
        protected override string InternalMethodName
        {
            get { return ApiName; }
        }

        /// <summary>
        /// Gets the list of ids that have been specified for filtering this request
        /// </summary>
        public IEnumerable<string> FilteredIds
        {
            get { return this.filterIds; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this request should retrieve attributes to which no dimension is associated.
        /// The resulting <see cref="AttributeOutput"/> will contain a single instance of an attribute named "Uncategorized".
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the request should retrieve uncategorized attributes; otherwise, <c>false</c>.
        /// </value>
        public bool Uncategorized { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this request should retrieve all attributes, including the
        /// ones whose values the user can't access.
        /// </summary>
        public bool IncludeAll { get; set; }
        
        /// <summary>
        /// Applies the specified filter to the dimension.
        /// </summary>
        /// <param name="id">Unique ID of dimension.</param>
        public void ApplyFilter(string id)
        {
            // This is a HashSet, so adding the same ID twice has no effect and the order of IDs is
            // not kept.
            this.filterIds.Add(id);
        }

        /// <summary>
        /// Applies the specified filters to the dimensions.
        /// </summary>
        /// <param name="ids">List of unique IDs of the dimensions.</param>
        public void ApplyFilter(IEnumerable<string> ids)
        {
            // Throws if ids is null.
            this.filterIds.UnionWith(ids);
        }

        /// <summary>
        /// Gets the schema to the response
        /// </summary>
        /// <returns>returns schema or null</returns>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the xml document representing the response raw xml
        /// to the output property
        /// </summary>
        /// <param name="reader">The reader that hold the raw xml</param>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            this.ReadHeader(reader);

            // Only one optional include element is read, and only if it comes right after the
            // header. Any other element is left unread.
            if (reader.MoveToContent() == System.Xml.XmlNodeType.Element && reader.LocalName == "include")
            {
                string attributeIds = reader.GetAttribute(AttributeIdsAttributeName);
                if (!string.IsNullOrEmpty(attributeIds))
                {
                    // Empty entries from doubled or trailing commas are skipped. Example: "1,,2,"
                    // gives 1 and 2.
                    foreach (string id in attributeIds.Split(','))
                    {
                        if (!string.IsNullOrEmpty(id))
                        {
                            this.filterIds.Add(id);
                        }
                    }
                }

                this.Uncategorized = reader.GetAttributeValue<bool>("uncategorized", false);
                this.IncludeAll = reader.GetAttributeValue<bool>(XmlNames.InaccessibleValues, false);

                // Moves the reader past the include element.
                reader.Read();
            }
        }

        /// <summary>
        /// Writes raw xml from the data on the request object
        /// </summary>
        /// <param name="writer">The writer that will hold the raw xml</param>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            this.WriteHeader(writer);
            // The include element is written only when there is a filter or the Uncategorized flag
            // is set. A null XAttribute passed to XElement is dropped, so each attribute is
            // optional.
            if (this.filterIds.Count > 0 || this.Uncategorized || this.IncludeAll)
            {
                writer.Write(
                    new System.Xml.Linq.XElement(
                        "include",
                        this.filterIds.Count > 0 ? new System.Xml.Linq.XAttribute(AttributeIdsAttributeName, string.Join(",", this.filterIds)) : null,
                        this.Uncategorized ? new System.Xml.Linq.XAttribute("uncategorized", System.Xml.XmlConvert.ToString(this.Uncategorized)) : null,
                        this.IncludeAll ? new System.Xml.Linq.XAttribute(XmlNames.InaccessibleValues, System.Xml.XmlConvert.ToString(this.IncludeAll)) : null));
            }
        }
    }
}
