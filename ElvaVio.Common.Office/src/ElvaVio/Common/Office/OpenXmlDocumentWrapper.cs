using System;
using System.IO;
using System.Xml;
using DocumentFormat.OpenXml.Packaging;

namespace ElvaVio.Common.Office
{
    /// <summary>
    /// Wrapper class for Office Open XML documents.
    /// </summary>
    public class OpenXmlDocumentWrapper : IDisposable
    {
        /// <summary>
        /// Path to underlying document package file.
        /// </summary>
        public string Path { get; }

        private FileStream documentStream;
        private OpenXmlPackage document;
        private readonly OpenXmlDocumentType documentType;
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="OpenXmlDocumentWrapper"/> class, using the specified document path.
        /// </summary>
        /// <param name="documentPath">Path to Office Open XML document to open.</param>
        /// <param name="documentType">OpenXML document type.</param>
        /// <param name="allowEdits">Allow editing the document.</param>
        /// <exception cref="System.ArgumentException">Path to Open XML file can't be null or empty.</exception>
        public OpenXmlDocumentWrapper(string documentPath, OpenXmlDocumentType documentType, bool allowEdits)
        {
            if (string.IsNullOrEmpty(documentPath))
            {
                throw new ArgumentException("Value can't be null or empty.", "documentPath");
            }

            if (!File.Exists(documentPath))
            {
                throw new ArgumentException("Value must be a path for an Office OpenXML Excel file.", "documentPath");
            }

            Path = documentPath;
            this.documentType = documentType;
            // FileShare.ReadWrite lets the file be opened while another process, such as the
            // Office application, already holds it open for writing. With allowEdits false the
            // stream itself is read only.
            documentStream = new FileStream(Path, FileMode.Open, allowEdits ? FileAccess.ReadWrite : FileAccess.Read, FileShare.ReadWrite);
            // The package reads through documentStream, so the stream must stay open for the
            // wrapper's lifetime and is disposed only after the package.
            document = OpenDocument(documentStream, this.documentType, allowEdits);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OpenXmlDocumentWrapper"/> class, using the specified document path.
        /// This instance is opened as read only.
        /// </summary>
        /// <param name="documentPath">Path to Office Open XML document to open.</param>
        /// <param name="documentType">OpenXML document type.</param>
        /// <exception cref="System.ArgumentException">Path to Open XML file can't be null or empty.</exception>
        public OpenXmlDocumentWrapper(string documentPath, OpenXmlDocumentType documentType) : this(documentPath, documentType, false)
        {
        }

        /// <summary>
        /// Gets a stream from Open XML document's custom XML part.
        /// </summary>
        /// <param name="expectedElement">Expected XML element in the custom XML part node.</param>
        /// <returns>A stream if a custom XML part is found in the document; otherwise, returns <c>null</c>.</returns>
        public Stream GetCustomXmlPartStream(string expectedElement)
        {
            if (string.IsNullOrEmpty(expectedElement))
            {
                throw new ArgumentException("Value can't be null or empty.", "expectedElement");
            }

            // Look for parts in main document part
            var mainPart = GetMainPart(document, documentType);
            // A package without a main part yields null, which is reported as no match.
            if (mainPart == null)
            {
                return null;
            }

            // Only custom XML parts related to the main part are searched, not those attached to
            // other parts.
            var parts = mainPart.GetPartsOfType<CustomXmlPart>();
            CustomXmlPart matchingPart = null;

            foreach (var part in parts)
            {
                var stream = part.GetStream();
                // XmlReader.Create leaves the stream open when the reader is disposed, so a
                // matching stream can still be returned after this block.
                using (var reader = XmlReader.Create(stream))
                {
                    // MoveToContent stops on the root element and the first Read moves past it.
                    // The element compared below is therefore the first element inside the root,
                    // not the root itself.
                    reader.MoveToContent();

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // Name is the qualified name, prefix included, and the comparison is
                            // case sensitive. The first element decides for the whole part: any
                            // other name ends the scan of it.
                            if (!reader.Name.Equals(expectedElement, StringComparison.Ordinal))
                            {
                                break;
                            }

                            matchingPart = part;
                            break;
                        }
                    }

                    if (matchingPart == null)
                    {
                        if (stream != null)
                        {
                            // Streams of non-matching parts are closed here. Only the returned
                            // stream stays open, and the caller owns it.
                            stream.Close();
                        }
                        continue;
                    }

                    // Rewinds past what the reader consumed, so the caller reads the part from the
                    // start.
                    stream.Position = 0;
                    return stream;
                }
            }

            // Reached when there are no custom XML parts or none has the expected first element.
            return null;
        }

        /// <summary>
        /// Gets an item id from Open XML document's custom XML part.
        /// </summary>
        /// <param name="expectedElement">Expected XML element in the custom XML part node.</param>
        /// <returns>A string with the custom XML part item's id if a matching custom XML part is found in the document; otherwise, returns <c>null</c>.</returns>
        public string GetCustomXmlPartItemId(string expectedElement)
        {
            if (string.IsNullOrEmpty(expectedElement))
            {
                throw new ArgumentException("Value can't be null or empty.", "expectedElement");
            }

            // Look for parts in main document part
            var mainPart = GetMainPart(document, documentType);
            if (mainPart == null)
            {
                return null;
            }

            var parts = mainPart.GetPartsOfType<CustomXmlPart>();

            foreach (var part in parts)
            {
                // Only the id leaves this method, so both stream and reader are disposed for every
                // part.
                using (var stream = part.GetStream())
                using (var reader = XmlReader.Create(stream))
                {
                    reader.MoveToContent();

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // Same matching rule as GetCustomXmlPartStream: the first element
                            // inside the root, compared by qualified name, case sensitive.
                            if (!reader.Name.Equals(expectedElement, StringComparison.Ordinal))
                            {
                                break;
                            }

                            // The id comes from the part's custom XML properties part, not from
                            // the XML content itself.
                            return part.CustomXmlPropertiesPart.DataStoreItem.ItemId;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Releases the unmanaged resources used by the object. This method is called by the public Dispose() method and the Finalize method.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing.
            if (disposed)
            {
                return;
            }

            // Managed objects are touched only on the explicit path. When called from the
            // finalizer they may already have been finalized.
            if (disposing)
            {
                if (document != null)
                {
                    // The package is disposed before its stream, because closing a package opened
                    // for editing still writes through the stream.
                    document.Dispose();
                    document = null;
                }

                if (documentStream != null)
                {
                    documentStream.Dispose();
                    documentStream = null;
                }
            }

            disposed = true;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Once managed resources are released there is nothing left for the finalizer.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="OpenXmlDocumentWrapper"/> class.
        /// </summary>
        ~OpenXmlDocumentWrapper()
        {
            Dispose(false);
        }

        /// <summary>
        /// Opens the Office Open Xml document.
        /// </summary>
        /// <param name="stream">File stream.</param>
        /// <param name="documentType">Type of the OpenXML document.</param>
        /// <param name="allowEdits">if set to <c>true</c> allow edits to the document.</param>
        /// <returns>A <see cref="OpenXmlPackage"/> instance.</returns>
        private static OpenXmlPackage OpenDocument(FileStream stream, OpenXmlDocumentType documentType, bool allowEdits)
        {
            switch (documentType)
            {
                case OpenXmlDocumentType.Excel:
                    return DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(stream, allowEdits);
                case OpenXmlDocumentType.Word:
                    return DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(stream, allowEdits);
                case OpenXmlDocumentType.PowerPoint:
                    return DocumentFormat.OpenXml.Packaging.PresentationDocument.Open(stream, allowEdits);
                default:
                    // An undefined type opens no package, and the stream stays open without one.
                    return null;
            }
        }

        /// <summary>
        /// Gets the underlying document wrapper's main part instance.
        /// </summary>
        /// <returns>Document opened.</returns>
        protected internal OpenXmlPart GetMainPart()
        {
            return GetMainPart(this.document, this.documentType);
        }

        /// <summary>
        /// Gets the main part from an Open XML document.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <param name="documentType">Type of the OpenXML document.</param>
        /// <returns>A <see cref="OpenXmlPart"/> instance; otherwise, returns <c>null</c>.</returns>
        private static OpenXmlPart GetMainPart(OpenXmlPackage package, OpenXmlDocumentType documentType)
        {
            OpenXmlPart mainPart = null;

            switch (documentType)
            {
                case OpenXmlDocumentType.Excel:
                    // The package was opened by OpenDocument for this same type, so the cast
                    // matches.
                    mainPart = (package as SpreadsheetDocument).WorkbookPart;
                    break;
                case OpenXmlDocumentType.Word:
                    mainPart = (package as WordprocessingDocument).MainDocumentPart;
                    break;
                case OpenXmlDocumentType.PowerPoint:
                    mainPart = (package as PresentationDocument).PresentationPart;
                    break;
            }

            return mainPart;
        }
    }
}
