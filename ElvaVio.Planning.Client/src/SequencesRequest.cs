namespace ElvaVio.Planning.Client
{
    using System;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using ElvaVio.Common;

    /// <summary>
    /// Request object for the api 'exportModelElementSequenceNumbers'
    /// </summary>
    /// <remarks>
    /// Exports current sequence number of additions for each type of Model Element.
    /// </remarks>
    [XmlRoot("call")]
    public class SequencesRequest : Request<SequenceResponse>, IXmlSerializable
    {
        internal const string ApiName = "exportModelElementSequenceNumbers";

        /// <summary>
        /// Gets the method name.
        /// </summary>
        protected override string InternalMethodName
        {
            // Shares the internal ApiName constant so the method name stays in step with other
            // references to it.
            get { return ApiName; }
        }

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
            // The request carries no parameters, so reading consists of the header alone.
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // Process the request header
            this.ReadHeader(reader);
        }

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        /// <param name="writer">The <see cref="XmlWriter" /> stream to which the object is serialized.</param>
        public void WriteXml(XmlWriter writer)
        {
            // Only the header is written; the call has no options element.
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // Write the request header
            this.WriteHeader(writer);
        }
    }
}
