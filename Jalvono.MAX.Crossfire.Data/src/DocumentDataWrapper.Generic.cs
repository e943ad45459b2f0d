using System;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common.Configuration;

namespace Jalvono.MAX.Crossfire.Data
{
    /// <summary>
    /// Wrapper type for serializing and deserializing DocumentData objects.
    /// Wrappers are used to invoke the IXmlSerializable interface on objects.
    /// </summary>
    [Serializable]
    [XmlRoot("DocumentDataWrapper")]
    public class DocumentDataWrapper<T> : IXmlSerializable
        where T : DocumentData
    {
        /// <summary>
        /// Must match the element name exposed by DocumentDataWrapper.IdentifyingElement.
        /// </summary>
        private const string folioIdentifierElementName = "FolioIdentifier";
        private const string compressedFolioElementName = "CompressedFolio";
        private const int bufferSize = 4096;
        private const string folioIdentifier = @"www.docvendor.example/DD/V1";

        public T Folio { get; private set; }

        /// <summary>
        /// Initializes a new instance of the DocumentDataWrapper class.
        /// </summary>
        /// <param name="data">
        /// A DocumentData that will be serialized or has just been deserialized.
        /// </param>
        public DocumentDataWrapper(T data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            Folio = data;
        }

        /// <summary>
        /// Initializes a new instance of the DocumentDataWrapper class.
        /// </summary>
        private DocumentDataWrapper()
        { }

        /// <summary>
        /// Gets a XmlSchema that can be used to deserialize the object.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Deserialize a XmlReader into an instance of DocumentData.
        /// </summary>
        /// <param name="reader">An XmlReader from which to deserialize the object.</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Skips ahead to the CompressedFolio element, whatever comes before it, then reads its
            // content as gzip-compressed XML of T.
            reader.ReadToFollowing(compressedFolioElementName);
            reader.ReadStartElement();

            using (XmlBinaryValueStream internalStream = new XmlBinaryValueStream(reader))
            using (GZipStream gzipStream = new GZipStream(internalStream, CompressionMode.Decompress))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                Folio = xmlSerializer.Deserialize(XmlReader.Create(gzipStream, new XmlReaderSettings() { IgnoreWhitespace = false })) as T;
            }

            // Do this flimsy thing to skip past the EndElement IF we hit it. If serializing another XmlSerializable object nested here we
            // will hit some other element. I don't like how fragile this is, but there's not as far as I can tell a bug in the serialization
            // API. First issue is that if you use GZipStream to compress the nested object's XML stream and wrap it in a XmlReader so it can 
            // be serialized as XmlSerializable, the reader moves to the next node incorrectly after serialization and it doesn't see it. The second issue
            // is that the user manually gets stuck inside the compressed stream and never moves to the EndTag for some reason.
            if (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.Read();
            }
            else
            {
                reader.ReadEndElement();
            }

            // Closes the outer wrapper element.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Serialize a DocumentData object to an XmlWriter.
        /// </summary>
        /// <param name="writer">
        /// An XmlWriter which DocumentData shall be serialized to.
        /// </param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The identifier is written ahead of the compressed content; ReadXml skips past it
            // without checking it.
            writer.WriteElementString(folioIdentifierElementName, folioIdentifier);
            writer.WriteStartElement(compressedFolioElementName);

            // With debug features on and an existing directory configured, an uncompressed copy is
            // also written to a randomly named .xml file there. This does not change what goes to
            // the writer.
            string debugOutputPath = ApplicationRegistry.GetStringValue(ApplicationRegistry.Entry.DebugDefinitionOutputPath);

            if (ApplicationRegistry.GetBooleanValue(ApplicationRegistry.Entry.EnableDebugFeatures) &&
                !string.IsNullOrEmpty(debugOutputPath) &&
                System.IO.Directory.Exists(debugOutputPath))
            {
                using (FileStream fileStream = new FileStream(
                    Path.ChangeExtension(Path.Combine(debugOutputPath, Path.GetRandomFileName()), ".xml"),
                    FileMode.OpenOrCreate,
                    FileAccess.Write))
                {
                    XmlSerializer nonCompressedSerializer = new XmlSerializer(typeof(T));
                    nonCompressedSerializer.Serialize(fileStream, Folio);
                }
            }

            // The folio is gzipped into the CompressedFolio element. The gzip stream is disposed
            // before WriteEndElement so that its final block is flushed first.
            using (XmlBinaryValueStream internalStream = new XmlBinaryValueStream(writer))
            using (GZipStream gzipStream = new GZipStream(internalStream, CompressionMode.Compress))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                xmlSerializer.Serialize(gzipStream, Folio);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the wrapped document data to a file.
        /// </summary>
        /// <param name="filePath">
        /// The path to write the data to.
        /// </param>
        public void WriteToFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("Value can't be null or empty.", "filePath");
            }

            Logger.WriteVerbose("Serializing custom data to XML file.");
            // FileMode.Create overwrites any existing file at the path.
            using (FileStream outputStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(DocumentDataWrapper<T>));
                xmlSerializer.Serialize(outputStream, this);
            }
        }
    }
}
