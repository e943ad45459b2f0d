/*
 * Provides a static factory that reads a DocumentDataWrapper<T> from a stream with XmlSerializer,
 * which hands the wrapper's own ReadXml the work of unpacking the compressed folio.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Xml.Schema;
using System.Xml.Serialization;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

using ElvaVio.OfficeConnect.Common.Configuration;

namespace Jalvono.MAX.Crossfire.Data
{
    /// <summary>
    /// Creates an object of type DocumentDataWrapper
    /// </summary>
    public static class DocumentDataWrapper
    {
        private const string folioIdentifierElementName = "FolioIdentifier";
        /// <summary>
        /// Exposes the FolioIdentifier element name, the same name the generic wrapper writes first
        /// in WriteXml.
        /// </summary>
        public static string IdentifyingElement { get { return folioIdentifierElementName; } }

        public static DocumentDataWrapper<T> FromStream<T>(Stream stream) where T : DocumentData
        {
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof (DocumentDataWrapper<T>));
                Logger.WriteVerbose("Deserializing content from custom stream.");
                return xmlSerializer.Deserialize(stream) as DocumentDataWrapper<T>;
            }
            catch (InvalidOperationException ioe)
            {
                // XmlSerializer reports read failures as InvalidOperationException. When a
                // ReportDefinitionFormatException is found inside it, the error is logged and a
                // fresh one is thrown; any other error is rethrown unchanged.
                var deserializationException = ioe.Unwrap<ReportDefinitionFormatException>();

                if (deserializationException != null)
                {
                    Logger.LogException(ioe);
                    throw new ReportDefinitionFormatException();
                }

                throw;
            }
        }

    }
}
