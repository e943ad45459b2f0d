using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;
using Locations.Tests;

namespace Reporting.Tests
{
    /// <summary>
    /// A workbook's report document with one sheet, on cell references kept in memory.
    /// </summary>
    internal sealed class TestReport
    {
        /// <summary>
        /// Every location, criteria provider and service in the tests uses this book name, so they
        /// all find the same document.
        /// </summary>
        public const string Book = "Book1.xlsx";

        public TestReport(DataInstance instance, DateTime reportDate)
        {
            LocationManager = new CellReferenceLocationManager(new MemoryCellReferenceDataSource());
            // This sets the process-wide location manager, so each new TestReport replaces it for
            // every report made earlier; the assembly turns off parallel tests for this reason.
            ElvaVio.OfficeConnect.Locations.LocationManager.Instance = LocationManager;
            Instance = instance;
            Document = new Document { Name = Book };
            Definition = new ReportDocumentDefinition(reportDate, instance.DataAdapterId, new ReportOptions());
            Document.AddDefinition(Definition);
            Sheet = Document.AddSheet("Sheet1");
            SheetDefinition = new ReportSheetDefinition();
            Sheet.AddDefinition(SheetDefinition);
        }

        public ILocationManager LocationManager { get; }

        public DataInstance Instance { get; }

        public Document Document { get; }

        public ReportDocumentDefinition Definition { get; }

        public Sheet Sheet { get; }

        public ReportSheetDefinition SheetDefinition { get; }

        /// <summary>The location of a cell, or of a row (column 0) or a column (row 0).</summary>
        public Location At(int row, int column) =>
            LocationManager.GetLocation(LocationHelper.GetLocationInfo(Book, Sheet.Id, new CellAddress(row, column)), true);

        /// <summary>
        /// One element set for the report's instance holding all the given identities; with none,
        /// the set is empty.
        /// </summary>
        public ReportCriteria Criteria(params ReportElementIdentity[] identities)
        {
            var criteria = new ReportCriteria();
            var set = criteria.AddElementSet(Instance);
            foreach (var identity in identities)
            {
                set.AddElementIdentity(identity);
            }

            return criteria;
        }

        /// <summary>
        /// With no identities, the part only marks the row, column or cell as part of the report.
        /// </summary>
        public ReportPart AddCriteria(int row, int column, params ReportElementIdentity[] identities) =>
            SheetDefinition.AddPart(At(row, column), Criteria(identities));

        /// <summary>Writes the document with its sheet definitions and reads it back.</summary>
        public Document WrittenAndRead()
        {
            var xml = new StringBuilder();
            using (var writer = XmlWriter.Create(xml))
            {
                // The writer is disposed before the text is read, so that all of its output is
                // flushed into the StringBuilder.
                Document.SerializeToXmlWithSheetDefinitions(writer);
            }

            var read = new Document();
            using (var reader = XmlReader.Create(new StringReader(xml.ToString())))
            {
                read.ReadXml(reader);
            }

            return read;
        }

        /// <summary>
        /// Throws InvalidCastException if the node's id is not a ReportElementIdentity.
        /// </summary>
        public static ReportElementIdentity IdOf(ReportElementNode node) => (ReportElementIdentity)node.Value.Id;
    }
}
