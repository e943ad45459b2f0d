using System.IO;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Jalvono.MAX.Common.Data;
using Xunit;
using S = DocumentFormat.OpenXml.Spreadsheet;

namespace Crossfire.Tests
{
    public class CustomXmlPartTests
    {
        private const string FolioXml = "<folio xmlns=\"" + Utilities.CustomXmlNamespace + "\"><name>Annual report</name></folio>";

        /// <summary>
        /// Adds the part to a Word main part, otherwise to a workbook part; any other container
        /// fails the cast.
        /// </summary>
        private static void AddCustomXml(OpenXmlPartContainer container, string xml)
        {
            CustomXmlPart part = container is MainDocumentPart main
                ? main.AddCustomXmlPart(CustomXmlPartType.CustomXml)
                : ((WorkbookPart)container).AddCustomXmlPart(CustomXmlPartType.CustomXml);
            using (var stream = part.GetStream(FileMode.Create))
            {
                var bytes = Encoding.UTF8.GetBytes(xml);
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        [Fact]
        public void DesignDocument_FolioXmlIsFoundAndRemoved()
        {
            // A .docx as the Excel-to-Word conversion writes it: a document holding one table.
            var document = new Aspose.Words.Document();
            var builder = new Aspose.Words.DocumentBuilder(document);
            builder.StartTable();
            builder.InsertCell();
            builder.Write("Revenue");
            builder.InsertCell();
            builder.Write("1,200");
            builder.EndTable();
            byte[] data;
            using (var stream = new MemoryStream())
            {
                document.Save(stream);
                using (var package = WordprocessingDocument.Open(stream, true))
                {
                    // A part in another namespace comes first, so the lookup must pick by
                    // namespace rather than take the first part.
                    AddCustomXml(package.MainDocumentPart, "<other xmlns=\"urn:other\"/>");
                    AddCustomXml(package.MainDocumentPart, FolioXml);
                }
                data = stream.ToArray();
            }

            // true removes the found part from data, passed by ref; the second call on the changed
            // bytes then finds nothing.
            var xml = Utilities.GetBriterelCustomXMLFromDesignDocument(ref data, true);

            // The returned text may start with a byte-order mark, so it is trimmed before
            // comparing.
            Assert.Equal(FolioXml, xml.TrimStart('\uFEFF'));
            Assert.Null(Utilities.GetBriterelCustomXMLFromDesignDocument(ref data, false));
            using (var package = WordprocessingDocument.Open(new MemoryStream(data), false))
            {
                // Only the unrelated part remains, and the table text is left as it was.
                Assert.Single(package.MainDocumentPart.CustomXmlParts);
                Assert.Equal("Revenue1,200", package.MainDocumentPart.Document.Body.InnerText);
            }
        }

        [Fact]
        public void Workbook_FolioXmlIsFound_OnlyWhenPresent()
        {
            byte[] Workbook(string customXml)
            {
                using (var stream = new MemoryStream())
                {
                    using (var package = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
                    {
                        var workbookPart = package.AddWorkbookPart();
                        workbookPart.Workbook = new S.Workbook(new S.Sheets());
                        if (customXml != null)
                        {
                            AddCustomXml(workbookPart, customXml);
                        }
                    }
                    return stream.ToArray();
                }
            }

            Assert.Equal(FolioXml, Utilities.GetBriterelCustomXMLFromWorkbook(Workbook(FolioXml)).TrimStart('\uFEFF'));
            // A workbook whose only custom part is in another namespace gives null.
            Assert.Null(Utilities.GetBriterelCustomXMLFromWorkbook(Workbook("<other xmlns=\"urn:other\"/>")));
        }
    }
}
