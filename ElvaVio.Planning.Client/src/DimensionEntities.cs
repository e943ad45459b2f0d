namespace ElvaVio.Planning.Client
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;
    using ElvaVio.Common;

    /// <summary>
    /// Represents a Dimension from the web services.
    /// </summary>
    public class Dimension : IEntity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Dimension"/> class.
        /// </summary>
        public Dimension()
        {
            // Created up front because the setter is private; the serializer fills this instance.
            this.DimensionValues = new Collection<DimensionValue>();
        }

        /// <summary>
        /// Gets or sets the unique ID of the dimension.
        /// </summary>
        /// <value>The dimension ID.</value>
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the dimension.
        /// </summary>
        /// <value>The name of the dimension.</value>
        [XmlAttribute("name")]
        public string Name { get; set; } 

        /// <summary>
        /// Gets the unique name.
        /// </summary>
        /// <value>The unique name.</value>
        public string UniqueName
        {
            get { return this.Name; }
        }
        
        /// <summary>
        /// Gets or sets the sequence number.
        /// </summary>
        /// <value>The sequence number.</value>
        [XmlAttribute("seqNo")]
        public int SequenceNumber { get; set; }

        /// <summary>
        /// Gets or sets whether the dimension allows rolling up the hierarchy (children to parents)
        /// </summary>
        /// <value>True if the allows rollup, False if not</value>
        [XmlAttribute("allowRollup")]
        public bool AllowRollup { get; set; } = true;

        /// <summary>
        /// Gets or sets the short name of the dimension.
        /// </summary>
        /// <value>The short name of the dimension.</value>
        [XmlAttribute("shortName")]
        public string ShortName { get; set; }
        
        /// <summary>
        /// Indicates if the short name attribute should be serialized or not.
        /// </summary>
        /// <returns><c>true</c> if the short name should be serialized; otherwise, <c>false</c>.</returns>
        public bool ShouldSerializeShortName()
        {
            return !string.IsNullOrEmpty(this.ShortName);
        }


        /// <summary>
        /// Indicates if the allow rollup attribute should be serialized or not.
        /// </summary>
        /// <returns><c>true</c> if the allow rollup should be serialized; otherwise, <c>false</c>.</returns>
        public bool ShouldSerializeAllowRollup()
        {
            // Only the value that differs from the default is written.
            return !this.AllowRollup;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this dimension is required when trying to enter or update any values for any sheets using this dimension.
        /// </summary>
        /// <value><c>true</c> if this dimension is required; otherwise, <c>false</c>.</value>
        [XmlAttribute("isRequired")]
        public bool IsRequired { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether validation warnings appear when values are input into a sheet linked to this dimension.
        /// </summary>
        /// <value><c>true</c> if validation warnings should appear; otherwise, <c>false</c>.</value>
        [XmlAttribute("autoCreate")]
        public YesNo AutoCreate { get; set; }
        
        /// <summary>
        /// Gets the dimension values for this dimension.
        /// </summary>
        [XmlElement("dimensionValue")]
        public Collection<DimensionValue> DimensionValues { get; private set; } 
    }

    /// <summary>
    /// Represents the raw response XML from the web services API exportDimensions call.
    /// </summary>
    [XmlRoot(ElementName = "response")]
    public class DimensionResponse : MemberAccessResponse
    {
        /// <summary>
        /// Gets or sets the output of the response.
        /// </summary>
        [XmlElement("output")]
        public DimensionOutput Output { get; set; }
    }
                  
    /// <summary>
    /// Represents a collection of dimensions from the web services.
    /// </summary>
    public class DimensionOutput
    {
        /// <summary>
        /// Gets the collection of dimensions.
        /// </summary>
        [XmlArray("dimensions")]
        [XmlArrayItem("dimension")]
        public Collection<Dimension> Dimensions { get; } = new Collection<Dimension>();

        /// <summary>
        /// Gets the collection of dimension values.
        /// </summary>
        [XmlArray("dimensionValues")]
        [XmlArrayItem("dimensionValue")]
        public Collection<DimensionValue> DimensionValues { get; } = new Collection<DimensionValue>();
    }

    /// <summary>
    /// The call to make the exportDimensions API request
    /// Example output:
    /// 
    /// <call method="exportDimensions" callerName="OfficeConnect">
    ///		<credentials login="..." password="xxx" locale="en_US" />
    /// </call>
    /// 
    /// Example response:
    /// 
    /// <response version="1282064186838">
    /// 	<output>
    /// 		<dimensions>
    /// 			<dimension name="Tip Services" id="10" seqNo="7" allowRollup="yes" shortName="Tip Services">
    /// 			    <dimensionValue name="Free" id="0" />
    /// 			    <dimensionValue name="Basic" id="1" />
    /// 			    <dimensionValue name="BasicPlus" id="1" />
    /// 			    <dimensionValue name="Premium" id="3" />
    /// 			    <dimensionValue name="PremiumPlus" id="4" />
    /// 			    <dimensionValue name="Total_Dev_Accounts" id="777" />
    /// 			</dimension>
    /// 			<dimension name="Segments" id="7" seqNo="31" allowRollup="yes" shortName="Segments">
    /// 			    <dimensionValue name="ALL_Segments" id="0" />
    /// 			    <dimensionValue name="AllRetailIndustries" id="1" />
    /// 			    <dimensionValue name="Bookstore" id="2" />
    /// 			    <dimensionValue name="Restaurant" id="3" />
    /// 			    <dimensionValue name="Software" id="4" />
    /// 			    <dimensionValue name="AllConstructionProfessional" id="5" />
    /// 			    <dimensionValue name="Architecture" id="6" />
    /// 			    <dimensionValue name="General Contracting" id="7" />
    /// 			</dimension>
    ///		</dimensions>
    /// 	</output>
    /// </response>
    /// </summary>
    [XmlRoot(ElementName = "call")]
    public class DimensionRequest : Request<DimensionResponse>, IXmlSerializable, IFilterableRequest
    {
        /// <summary>
        /// The name of the DimensionIDs element.
        /// </summary>
        private const string DimensionIdsAttributeName = "dimensionIDs";

        /// <summary>
        /// The name of the options element.
        /// </summary>
        private const string OptionsElementName = "options";
        
        /// <summary>
        /// The name of the VersionID attribute.
        /// </summary>
        private const string VersionIdAttributeName = "versionID";

        /// <summary>
        /// The name of the IncludeAttributes attribute.
        /// </summary>
        private const string IncludeAttributesAttributeName = "attributes";

        /// <summary>
        /// The name of the exportDimensions API method.
        /// </summary>
        internal const string ApiName = "exportDimensions";

        /// <summary>
        /// Keeps track of the filters specified for the call.
        /// </summary>
        private HashSet<string> filterIds = new HashSet<string>();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DimensionRequest"/> class.
        /// </summary>
        public DimensionRequest()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DimensionRequest"/> class.
        /// </summary>
        /// <param name="options">The search options.</param>
        public DimensionRequest(DimensionOptions options)
        {
            // Unlike the default constructor, this one rejects null options. The exception names
            // "options" as the parameter.
            this.Options = options ?? throw new ArgumentNullException(OptionsElementName);
        }

        /// <summary>
        /// Gets the method name when sent to the web services.
        /// </summary>
        protected override string InternalMethodName
        {
            get { return ApiName; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this request should retrieve dimensions to which no attributes are associated.
        /// The resulting <see cref="DimensionOutput"/> will contain a single instance of a dimension named "Uncategorized".
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the request should retrieve uncategorized dimensions; otherwise, <c>false</c>.
        /// </value>
        public bool Uncategorized { get; set; }

        /// <summary>
        /// Gets or sets the options fo this request.
        /// </summary>
        /// <remarks>
        /// If this property is set to null, no options element is written to the request. If set to a valid
        /// search option object, an options element will be sent to the server.
        /// </remarks>
        public DimensionOptions Options { get; set; }
                
        /// <summary>
        /// Gets the list of Ids that have been specified for filtering the dimensions from the request.
        /// </summary>
        public IEnumerable<string> FilteredIds
        {
            get { return this.filterIds; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to incldue the associated attributes of the dimension. This flag
        /// does not overrule an explicit filter request for attributes, it is, however on by default and unless the user explicityl
        /// unchecks should display all attributes associated with the attributes that match the criteria.
        /// </summary>
        /// <value><c>true</c> if attributes are included; otherwise, <c>false</c>.</value>
        public bool IncludeAttributes { get; set; } = true;
        
        /// <summary>
        /// Gets or sets the unique ID of the version that the attributes to return should be tied to. When this is specified, the
        /// exportDimension web service call must also contain a filter on the attributes that should be retrieved.
        /// </summary>
        /// <value>The version ID.</value>
        public string VersionId { get; set; } = "-1";

        /// <summary>
        /// Applies the specified filter to the dimension.
        /// </summary>
        /// <param name="id">Unique ID of dimension.</param>
        public void ApplyFilter(string id)
        {
            this.filterIds.Add(id);
        }

        /// <summary>
        /// Applies the specified filters to the dimensions.
        /// </summary>
        /// <param name="ids">List of unique IDs of the dimensions.</param>
        public void ApplyFilter(IEnumerable<string> ids)
        {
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

            // Reads sibling elements until a non-element, such as the parent's end tag, is
            // reached. Unknown elements are skipped so the loop always moves forward.
            while (reader.MoveToContent() == System.Xml.XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                    case "include":
                        // A missing versionID becomes the default "-1", matching what the writer omits.
                        this.VersionId = reader.GetAttribute(VersionIdAttributeName) ?? "-1";
                        // A missing attributes flag reads as true, the property's own default.
                        this.IncludeAttributes = reader.GetAttributeValue<bool>(IncludeAttributesAttributeName, true);
                        this.Uncategorized = reader.GetAttributeValue<bool>("uncategorized", false);

                        string dimensionIDs = reader.GetAttribute(DimensionIdsAttributeName);

                        if (!string.IsNullOrEmpty(dimensionIDs))
                        {
                            foreach (string s in dimensionIDs.Split(','))
                            {
                                if (!string.IsNullOrEmpty(s))
                                {
                                    this.filterIds.Add(s);
                                }
                            }
                        }

                        // Moves past the include element so the loop can go on to the next one.
                        reader.Read();
                        break;
                    case OptionsElementName:
                        this.Options = new DimensionOptions();
                        // DimensionOptions.ReadXml is expected to move the reader past the options
                        // element; if it does not, this loop never ends.
                        this.Options.ReadXml(reader);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
        }

        /// <summary>
        /// Writes raw xml from the data on the request object
        /// </summary>
        /// <param name="writer">The writer that will hold the raw xml</param>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            this.WriteHeader(writer);

            // The include element is written only when something differs from the defaults:
            // attributes turned off, filters present, a version set, or Uncategorized set.
            if (!this.IncludeAttributes || this.filterIds.Count > 0 || this.VersionId != "-1" || this.Uncategorized)
            {
                writer.Write(
                    new System.Xml.Linq.XElement(
                        "include",
                        !this.IncludeAttributes ? new System.Xml.Linq.XAttribute(IncludeAttributesAttributeName, System.Xml.XmlConvert.ToString(this.IncludeAttributes)) : null,
                        this.filterIds.Count > 0 ? new System.Xml.Linq.XAttribute(DimensionIdsAttributeName, string.Join(",", this.filterIds)) : null,
                        this.VersionId != "-1" ? new System.Xml.Linq.XAttribute(VersionIdAttributeName, this.VersionId) : null,
                        this.Uncategorized ? new System.Xml.Linq.XAttribute("uncategorized", System.Xml.XmlConvert.ToString(this.Uncategorized)) : null));
            }

            // A null Options writes no options element at all.
            if (this.Options != null)
            {
                writer.WriteStartElement(OptionsElementName);
                this.Options.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
