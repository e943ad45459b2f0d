namespace ElvaVio.Planning.Client
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using ElvaVio.Common;

    /// <summary>
    /// Defines the Response object of a api request for 'exportModelElementSequenceNumbers'
    /// </summary>
    [XmlRoot("response")]
    public class SequenceResponse : Response, IXmlSerializable
    {
        private const string OutputElementName = "output";
        
        private const string ModelElementsCollectionElementName = "modelElements";

        private const string ModelElementName = "modelElement";

        /// <summary>
        /// Gets the model elements.
        /// </summary>
        public IEnumerable<ModelElement> ModelElements { get; private set; }

        /// <summary>
        /// Gets an XmlSchema that describes the XML representation of the object.
        /// </summary>
        /// <returns>
        /// An XmlSchema that describes the XML representation of the object.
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

            // A reader not positioned on an element leaves ModelElements null, not empty.
            if (reader.MoveToContent() != XmlNodeType.Element)
            {
                return;
            }

            // Process the response header
            this.ReadHeader(reader);

            // Move to the first element of the query results info.
            if (reader.MoveToContent() == XmlNodeType.Element
                && reader.LocalName.Equals(OutputElementName, StringComparison.Ordinal)
                && reader.Read()
                && reader.MoveToContent() == XmlNodeType.Element
                && reader.LocalName.Equals(ModelElementsCollectionElementName, StringComparison.Ordinal)
                && !reader.IsEmptyElement)
            {
                // Read the element attributes.
                var list = new List<ModelElement>();
                // The loop stops at the first node that is not a modelElement element, including
                // the closing modelElements tag; anything after it is not read.
                while (reader.Read() && reader.MoveToContent() == XmlNodeType.Element && reader.LocalName.Equals(ModelElementName, StringComparison.Ordinal))
                {
                    // ToObject is expected to leave the reader positioned so that the next Read
                    // reaches the following sibling; if it does not, elements would be skipped.
                    list.Add(reader.ToObject(() => new ModelElement()));
                }

                // ModelElements is set only when a non-empty modelElements element was found;
                // otherwise it stays null, and callers must check for null.
                this.ModelElements = list;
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

            // Write the response header
            this.WriteHeader(writer);

            // Write the response values
            writer.WriteStartElement(OutputElementName);

            // ModelElements is written in a modelElements wrapper, with each entry as a
            // modelElement element, matching the names ReadXml expects.
            writer.WriteEnumerable(this.ModelElements, ModelElementsCollectionElementName, ModelElementName);

            writer.WriteEndElement();
        }
    }
}
