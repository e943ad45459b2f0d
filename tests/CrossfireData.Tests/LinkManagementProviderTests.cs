using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Interfaces;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Document;
using Jalvono.MAX.Crossfire.Managers;
using Jalvono.MAX.Crossfire.Managers.DataProviders;
using Xunit;
using Word = DocumentFormat.OpenXml.Wordprocessing;

namespace CrossfireData.Tests
{
    public class LinkManagementProviderTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "h032-" + Guid.NewGuid());

        public LinkManagementProviderTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The link engine loads the Aspose licences when it is made. No licence file ships and the
        /// licence check stays in force, so linking a workbook is refused there.
        /// </summary>
        [Fact]
        public void TheLinkEngineIsRefusedWithoutAnAsposeLicence()
        {
            var id = new DocumentContainerIdentity(4242);
            DocumentDataManager.TheMgr.GetOrCreateWordDocumentData(id);
            var header = new LibraryObjectHeader { ObjectRelativeLocation = folder, ObjectName = "Book.xlsx" };
            WriteWorkbook(header.GetObjectLocation());

            var refusal = Assert.ThrowsAny<Exception>(() => new LinkManagementProvider(id));
            Assert.Contains("licence", refusal.Message);
        }

        /// <summary>
        /// Writes Sheet1 with A1:B4 = Item/Amount, Sales/100, Fees/200, Total/300, and the names
        /// Revenue (A1:B3) and Total (B4).
        /// </summary>
        private static void WriteWorkbook(string path)
        {
            using (var document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                var workbookPart = document.AddWorkbookPart();
                var sheetPart = workbookPart.AddNewPart<WorksheetPart>();
                var data = new SheetData();
                var values = new[] { new object[] { "Item", "Amount" }, new object[] { "Sales", 100 }, new object[] { "Fees", 200 }, new object[] { "Total", 300 } };
                for (int r = 0; r < values.Length; r++)
                {
                    var row = new Row { RowIndex = (uint)(r + 1) };
                    for (int c = 0; c < 2; c++)
                    {
                        string reference = (char)('A' + c) + (r + 1).ToString();
                        row.Append(values[r][c] is string text
                            ? new Cell { CellReference = reference, DataType = CellValues.InlineString, InlineString = new InlineString(new Text(text)) }
                            : new Cell { CellReference = reference, CellValue = new CellValue(values[r][c].ToString()) });
                    }
                    data.Append(row);
                }
                sheetPart.Worksheet = new Worksheet(data);
                workbookPart.Workbook = new Workbook(
                    new Sheets(new Sheet { Id = workbookPart.GetIdOfPart(sheetPart), SheetId = 1, Name = "Sheet1" }),
                    new DefinedNames(
                        new DefinedName("Sheet1!$A$1:$B$3") { Name = "Revenue" },
                        new DefinedName("Sheet1!$B$4") { Name = "Total" }));
            }
        }
    }
}
