using System;
using System.IO;
using System.Linq;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using OfficeStandIn.Excel;
using Xunit;

namespace ExcelClient.Tests
{
    /// <summary>
    /// The report definition kept in the workbook by 007's data store clients, over the Excel
    /// stand-in: the document in a custom XML part, each sheet's content compressed in its own
    /// part, both read back after the workbook is saved and opened again.
    /// </summary>
    public sealed class WorkbookStorageTests : IDisposable
    {
        /// <summary>
        /// Document property holding the id of the document's custom XML part.
        /// </summary>
        private const string PartIdProperty = "AdaptiveCustomXmlPartId";
        private readonly string path = Path.Combine(Path.GetTempPath(), "excelclient-" + Guid.NewGuid().ToString("N") + ".xlsx");

        public void Dispose()
        {
            File.Delete(path);
        }

        [Fact]
        public void Document_IsSavedInTheWorkbookAndReadBackWhenItIsOpenedAgain()
        {
            var workbook = (ExcelWorkbook)((ExcelWorkbooks)new ExcelApplication().Workbooks).Add();
            var document = new Document { Name = "Book1.xlsx" };
            Sheet sheet = document.AddSheet("Sheet1");
            new WorkbookClient(workbook).GetXmlDataStoreClient<Document>().StoreContent(document);
            workbook.SaveAs(path);

            // A fresh application opens the saved file, so the content can only come from what was
            // written to disk.
            Workbook reopened = new ExcelApplication().Workbooks.Open(path);
            Document read = new WorkbookClient(reopened).GetXmlDataStoreClient<Document>().GetContent();

            Assert.Equal(document.Id, read.Id);
            Assert.Equal("Book1.xlsx", read.Name);
            Assert.Equal("Sheet1", read.GetSheet(sheet.Id).Name);
        }

        [Fact]
        public void Document_StoredAgain_ReplacesItsPart()
        {
            var workbook = ((ExcelWorkbooks)new ExcelApplication().Workbooks).Add();
            var store = new WorkbookClient(workbook).GetXmlDataStoreClient<Document>();
            store.StoreContent(new Document { Name = "first" });
            store.StoreContent(new Document { Name = "second" });

            // Storing again replaces the part instead of adding one.
            Assert.Equal(1, workbook.CustomXMLParts.Count);
            Assert.Equal("second", store.GetContent().Name);
        }

        [Fact]
        public void Document_WithoutItsPartId_IsFoundByItsPathAndTheIdIsStoredAgain()
        {
            var workbook = (ExcelWorkbook)((ExcelWorkbooks)new ExcelApplication().Workbooks).Add();
            new WorkbookClient(workbook).GetXmlDataStoreClient<Document>().StoreContent(new Document { Name = "older" });
            // Office collections index from 1.
            string partId = workbook.CustomXMLParts[1].Id;
            // Without the property, the store must find its part some other way, by its path.
            workbook.CustomDocumentProperties[PartIdProperty].Delete();

            Document read = new WorkbookClient(workbook).GetXmlDataStoreClient<Document>().GetContent();

            Assert.Equal("older", read.Name);
            // The ids are compared as parsed GUIDs, so brace and letter-case formatting
            // differences don't matter.
            Assert.Equal(Guid.Parse(partId), Guid.Parse(Convert.ToString(workbook.CustomDocumentProperties[PartIdProperty].Value)));
        }

        [Fact]
        public void SheetContent_IsStoredCompressedForItsSheetAndReadBackWhenTheWorkbookIsOpenedAgain()
        {
            var workbook = (ExcelWorkbook)((ExcelWorkbooks)new ExcelApplication().Workbooks).Add();
            var client = new WorkbookClient(workbook);
            var sheetKey = Guid.NewGuid();
            // The sheet id set on the worksheet is the key the sheet's part is stored under.
            client.GetWorksheetClient("Sheet1").SetSheetId(sheetKey);
            var sheet = new Sheet { Name = "Profit and loss" };
            client.GetXmlDataStoreClient<Sheet>(sheetKey).StoreContent(sheet);
            workbook.SaveAs(path);

            Workbook reopened = new ExcelApplication().Workbooks.Open(path);
            // Single holds because only the sheet's part was stored, with no document part.
            CustomXMLPart part = reopened.CustomXMLParts.OfType<CustomXMLPart>().Single();
            Sheet read = new WorkbookClient(reopened).GetXmlDataStoreClient<Sheet>(sheetKey).GetContent();

            // The sheet name is missing from the raw XML only because the content is compressed.
            Assert.DoesNotContain("Profit and loss", part.XML);
            Assert.Equal(sheet.Id, read.Id);
            Assert.Equal("Profit and loss", read.Name);
        }
    }
}
