namespace ElvaVio.Planning.Client
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using ElvaVio.Common;

    /// <summary>
    /// Defines the identifier of a Dimension.
    /// </summary>
    public sealed class DimensionOptions : IXmlSerializable
    {
        private const string DimensionOptionsElementName = "options";

        private const string DimensionIdAttributeName = "dimensionId";

        private const string IncludeFilterAttributeName = "includeFilter";

        private const string SheetIdAttributeName = "sheetId";

        private const string LinkedAttributeIdsAttributeName = "linkedAttributeIds";

        /// <summary>
        /// Initializes a new instance of the <see cref="DimensionOptions"/> class.
        /// </summary>
        public DimensionOptions()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DimensionOptions"/> class.
        /// </summary>
        /// <param name="linkedAttributeIds">The list of linked attributes to search.</param>
        public DimensionOptions(ICollection<int> linkedAttributeIds)
        {
            // The exception names the XML attribute constant, which happens to hold the attribute
            // name, not the parameter name "linkedAttributeIds".
            this.LinkedAttributeIds = linkedAttributeIds ?? throw new ArgumentNullException(LinkedAttributeIdsAttributeName);
        }

        /// <summary>
        /// Gets or sets the Dimension Id.
        /// </summary>
        public int? DimensionId { get; set; }

        /// <summary>
        /// Gets or sets whether to include with filter or not.
        /// </summary>
        public bool IncludeFilter { get; set; }

        /// <summary>
        /// Gets or sets the Sheet Id.
        /// </summary>
        public int? SheetId { get; set; }

        /// <summary>
        /// Gets a list of linked attributes to search for.
        /// </summary>
        public ICollection<int> LinkedAttributeIds { get; private set; }

        /// <summary>
        /// Gets an XmlSchema that describes the XML representation of the object.
        /// </summary>
        /// <returns>
        /// The <see cref="XmlSchema"/> that describes the XML representation of the object.
        /// </returns>
        public XmlSchema GetSchema()
        {
            // Returning null is what IXmlSerializable expects when no schema is provided.
            return null;
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The <see cref="XmlReader" /> that will read the object data.</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // Move to the element wrapper for our object type.
            var element = XNode.ReadFrom(reader) as XElement;
            // XNode.ReadFrom returns a non-element node when the reader is not on an element; such
            // input leaves every property untouched.
            if (element == null)
            {
                return;
            }

            // Confirm the wrapper matches the object type.
            element.AssertName(DimensionOptionsElementName);

            // The simple single value attributes are the same so deserialize them directly.
            this.DimensionId = element.GetNullableAttributeValue<int>(DimensionIdAttributeName);
            // Missing attributes leave these ids null rather than zero, so WriteXml omits them
            // again on a round trip.
            this.SheetId = element.GetNullableAttributeValue<int>(SheetIdAttributeName);
            // A missing includeFilter reads as false; WriteXml writes "1" only when true, so false
            // and absent are the same.
            this.IncludeFilter = element.GetAttributeValue<bool>(IncludeFilterAttributeName, false);

            // And the complex one specifically
            var linkedAttributeIds = element.GetAttributeValue(LinkedAttributeIdsAttributeName, default(string))?.Split(new[] { ',' });
            // A missing attribute gives null from the split and leaves LinkedAttributeIds
            // unchanged, which may still be null after the parameterless constructor.
            if (!linkedAttributeIds.IsNullOrEmpty())
            {
                // int.Parse tolerates the leading space that WriteXml puts after each comma, e.g.
                // "3, 7, 12" reads back as 3, 7, 12; an empty entry such as "3,,7" throws
                // FormatException.
                // An empty attribute, as written for an empty collection, reads back as an empty collection.
                this.LinkedAttributeIds = new Collection<int>(linkedAttributeIds.Length == 1 && linkedAttributeIds[0].Length == 0
                    ? new int[0]
                    : Array.ConvertAll(linkedAttributeIds, int.Parse));
            }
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

            // The simple single value attributes are the same so serialize them directly.
            if (this.DimensionId.HasValue)
            {
                // XmlConvert writes culture-invariant digits, so the value does not depend on the
                // thread culture.
                writer.WriteAttributeString(DimensionIdAttributeName, XmlConvert.ToString(this.DimensionId.Value));
            }

            if (this.SheetId.HasValue)
            {
                writer.WriteAttributeString(SheetIdAttributeName, XmlConvert.ToString(this.SheetId.Value));
            }

            if (this.IncludeFilter)
            {
                // Only true is written, as "1"; false leaves the attribute out.
                writer.WriteAttributeString(IncludeFilterAttributeName, "1");
            }

            // And the complex one specifically
            if (this.LinkedAttributeIds != null)
            {
                // Example: ids 3, 7 and 12 give "3, 7, 12". An empty collection still writes
                // linkedAttributeIds="".
                string linkedAttributeIds = string.Join(", ", this.LinkedAttributeIds);
                writer.WriteAttributeString(LinkedAttributeIdsAttributeName, linkedAttributeIds);
            }
        }
    }
}
