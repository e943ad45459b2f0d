namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common.Configuration;

    /// <summary>
    /// Container for compressing/decompressing XML content.
    /// </summary>
    /// <typeparam name="T">Underlying type stored within the container.</typeparam>
    [Serializable]
    [XmlRoot("AdaptiveCompressedXml")]
    public class CompressedXmlContainer<T> : IXmlSerializable
        where T : class, IXmlSerializable, new()
    {
        /// <summary>
        /// The XML serializer to use when serializing the container.
        /// </summary>
        [NonSerialized]
        private readonly XmlSerializer xmlSerializer =
            new XmlSerializer(typeof(T));

        /// <summary>
        /// Initializes a new instance of the <see cref="CompressedXmlContainer&lt;T&gt;"/> class.
        /// </summary>
        public CompressedXmlContainer()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompressedXmlContainer&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="content">The information to serialize into the container.</param>
        public CompressedXmlContainer(T content)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            Content = content;
        }

        /// <summary>
        /// Gets the representation to store information in the container.
        /// </summary>
        public T Content
        {
            get;
            private set;
        }

        /// <summary>
        /// Create a copy of information in the compressed XML container.
        /// </summary>
        /// <returns>Null (xml object model that represents the object is not part of this implementation)</returns>
        public XmlSchema GetSchema()
        {
            // No schema is supplied, as IXmlSerializable allows.
            return null;
        }

        /// <summary>
        /// Read from an XML reader into an instance of the object.
        /// </summary>
        /// <param name="reader">The XML reader.</param>
        /// <remarks>
        /// Content under the "Content" node is stored compressed and base64 encoded as required with Xml serializable classes.
        /// </remarks>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // This consumes the container's start element. The gzip payload follows as binary
            // element content.
            reader.ReadStartElement();
            {
                // The stream order must mirror WriteXml: binary element value, then gzip, then
                // XML. Whitespace is kept so the content's text comes back unchanged.
                using (XmlBinaryValueStream valueStream = new XmlBinaryValueStream(reader))
                using (GZipStream gzipStream = new GZipStream(valueStream, CompressionMode.Decompress))
                using (XmlReader xmlReader = XmlReader.Create(gzipStream, new XmlReaderSettings { IgnoreWhitespace = false }))
                {
                    // A payload that does not deserialize as T leaves Content null instead of
                    // throwing a cast error.
                    this.Content = this.xmlSerializer.Deserialize(xmlReader) as T;
                }
            }

            // The reader may be left on the closing element or on a following node. Either way it
            // moves past, so the next read starts after this container.
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }
            else
            {
                reader.Read();
            }
        }

        /// <summary>
        /// Write information in the instance of the object to an XML writer.
        /// </summary>
        /// <remarks>
        /// Content under the "Content" node will be stored compressed and base64 encoded as required with Xml serializable classes.
        /// </remarks>
        /// <param name="writer">XML writer to which to write the object.</param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // The debug copy is written only when debug features are enabled and the configured
            // directory already exists. The directory is never created.
            var outputLocation = ApplicationRegistry.GetStringValue(ApplicationRegistry.Entry.DebugDefinitionOutputPath);

            // if debug features turned on in the registry then output contents in plain old xml to the 
            // specified directory and file name
            if (ApplicationRegistry.GetBooleanValue(ApplicationRegistry.Entry.EnableDebugFeatures)
                && !string.IsNullOrEmpty(outputLocation)
                && Directory.Exists(outputLocation))
            {
                // A random file name is used so each save writes a new file and does not overwrite
                // an earlier dump.
                var debugDefinitionFileName =
                    Path.ChangeExtension(
                        Path.Combine(
                            outputLocation,
                            Path.GetRandomFileName()),
                            ".xml");

                using (XmlWriter xmlWriter =
                    XmlWriter.Create(
                        debugDefinitionFileName,
                        new XmlWriterSettings { Indent = true }))
                {
                    // The debug file gets uncompressed, indented XML. The compressed output below
                    // is written regardless.
                    this.xmlSerializer.Serialize(xmlWriter, this.Content);
                }
            }

            // optimize and store in xml
            using (var valueStream = new XmlBinaryValueStream(writer))
            using (var gzipStream = new GZipStream(valueStream, CompressionMode.Compress))
            {
                this.xmlSerializer.Serialize(gzipStream, Content);
            }
        }
    }
}
