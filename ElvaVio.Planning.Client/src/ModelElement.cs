namespace ElvaVio.Planning.Client
{
    using System;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using ElvaVio.Common;

    /// <summary>
    /// Defines model element information resulting from a 'exportModelElementSequenceNumbers' API request.
    /// </summary>
    /// <remarks>
    /// A Model Element is any entity related to how data is represented and analyzed.
    /// </remarks>
    public class ModelElement : IXmlSerializable
    {
        private const string IdAttribtueName = "id";

        private const string SequenceNumberAttributeName = "seqNo";

        private const string EntityTypeIdAttributeName = "type";

        /// <summary>
        /// Gets the id.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Gets the sequence number of the update.
        /// </summary>
        public int SequenceNumber { get; private set; }

        /// <summary>
        /// Gets the type of model element.
        /// </summary>
        /// <value>
        /// The type of model element.
        /// </value>
        public ModelElementType EntityType { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelElement"/> class.
        /// </summary>
        public ModelElement()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelElement"/> class.
        /// </summary>
        /// <param name="id">The identifier of the object</param>
        /// <param name="sequenceNumber">The version sequence position of the object</param>
        public ModelElement(string id, int sequenceNumber)
        {
            this.Id = id;
            this.SequenceNumber = sequenceNumber;
        }

        /// <summary>
        /// Gets an XMLSchema that describes the XML representation of the object.
        /// </summary>
        /// <returns>
        /// The XmlSchema that describes the XML representation of the object.
        /// </returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The <see cref="XmlReader" /> stream from which the object is deserialized.</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // MoveToContent skips whitespace and comments; anything that is not an element leaves
            // the object at its defaults.
            if (reader.MoveToContent() != XmlNodeType.Element)
            {
                return;
            }

            // GetAttribute returns null when id is absent, so Id can be null.
            this.Id = reader.GetAttribute(IdAttribtueName);

            this.SequenceNumber = reader.GetAttributeValue<int>(SequenceNumberAttributeName);

            // An unknown or missing type becomes ModelElementType.None instead of failing.
            this.EntityType = ModelElementTypeExtensions.FromStringValue(reader.GetAttribute(EntityTypeIdAttributeName));
        }

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        /// <param name="writer">The <see cref="XmlWriter" /> stream to which the object is serialized.</param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // This writes attributes only; the caller must already have started the modelElement
            // element.
            writer.WriteAttributeString(IdAttribtueName, this.Id);

            writer.WriteAttributeString(SequenceNumberAttributeName, XmlConvert.ToString(this.SequenceNumber));

            // An EntityType of None is written as type="" because ToStringValue returns an empty
            // string.
            writer.WriteAttributeString(EntityTypeIdAttributeName, this.EntityType.ToStringValue());
        }
    }
}
