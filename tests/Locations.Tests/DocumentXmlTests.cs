using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Spreadsheet;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Locations.Tests
{
    public class DocumentXmlTests
    {
        private const string Book = "Book1.xlsx";

        [Fact]
        public void DocumentWithSheetsAndPartsReadsBackEqual()
        {
            LocationManager.Instance = new CellReferenceLocationManager(new MemoryCellReferenceDataSource());
            var document = new Document { Name = "Report" };
            var sheet = document.AddSheet("Sheet1");
            document.AddSheet("Sheet2");
            var sheetInfo = new SheetInfo(sheet.Id);
            var definition = new TestSheetDefinition();
            foreach (var location in new[]
            {
                new CellReferenceLocation(new CellReferenceLocationInfo(7, new RowLocationInfo(5, sheetInfo, Book, LocationInfo.SuppressionCategory))),
                LocationFactory.Create(new ColumnLocationInfo(3, sheetInfo, Book)),
                new CellLocation(new CellLocationInfo(new CellAddress(2, 4), sheetInfo, Book)),
                new SheetLocation(new SheetLocationInfo(sheetInfo, Book)),
            })
            {
                definition.Add(new TestPart(location));
            }
            sheet.AddDefinition(definition);

            var xml = new StringBuilder();
            using (var writer = XmlWriter.Create(xml))
            {
                document.SerializeToXmlWithSheetDefinitions(writer);
            }
            var read = new Document();
            using (var reader = XmlReader.Create(new StringReader(xml.ToString())))
            {
                read.ReadXml(reader);
            }

            Assert.Equal(document.Id, read.Id);
            Assert.Equal("Report", read.Name);
            Assert.Equal(document.Sheets.Select(s => (s.Id, s.Name)), read.Sheets.Select(s => (s.Id, s.Name)));
            var readDefinition = read.GetSheet(sheet.Id).GetDefinition<TestSheetDefinition>();
            Assert.Equal(4, readDefinition.GetParts().Count());
            foreach (var part in definition.GetParts())
            {
                Assert.Equal(part.Id, readDefinition.GetPart(part.Location)?.Id);
            }
        }

        [Fact]
        public void ReadingAPartOfAnUnknownKindFails()
        {
            LocationManager.Instance = new CellReferenceLocationManager(new MemoryCellReferenceDataSource());
            var xml = "<document Id=\"" + Guid.NewGuid() + "\"><sheets><sheet Id=\"" + Guid.NewGuid() + "\" Name=\"S\"><sheetDefinitions>"
                + "<testSheetDefinition><parts><otherPart Id=\"" + Guid.NewGuid() + "\"/></parts></testSheetDefinition>"
                + "</sheetDefinitions></sheet></sheets></document>";

            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                Assert.Throws<System.Runtime.Serialization.SerializationException>(() => new Document().ReadXml(reader));
            }
        }
    }
}
