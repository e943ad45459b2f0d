using System.IO;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;

using Word = Microsoft.Office.Interop.Word;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// Converts between Word's Flat OPC text (Range.WordOpenXML, Range.InsertXML) and an Open XML
    /// package, so that a range can be edited with DocumentFormat.OpenXml and written back.
    /// </summary>
    internal static class OpenXmlDocumentHelper
    {
        /// <summary>
        /// Gets the range's content as a word-processing package in a writable stream, positioned at
        /// its start.
        /// </summary>
        public static Stream GetPackageStreamFromRange(Word.Range range)
        {
            var stream = new MemoryStream();
            using (WordprocessingDocument.FromFlatOpcString(range.WordOpenXML, stream, true))
            {
            }

            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Gets a package as Flat OPC, the form Range.InsertXML takes.
        /// </summary>
        public static XDocument OpcToFlatOpc(OpenXmlPackage package)
        {
            return package.ToFlatOpcDocument();
        }
    }
}
