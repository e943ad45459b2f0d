using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using CrossfireDesigner;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Document;
using OfficeStandIn.Excel;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelAddIn.Tests
{
    /// <summary>
    /// A workbook saved by the legacy add-in, opened after log on: its definition is upgraded, the
    /// refresh writes the account's value into its cell, and saving stores the definition in the
    /// workbook, where it is read back when the workbook is opened again.
    /// </summary>
    [Collection("Excel")]
    public class LegacyWorkbookTests : IDisposable
    {
        /// <summary>
        /// The add-in host is shared by the "Excel" collection, so its tests run one after another.
        /// Each test must therefore leave it logged off, with only one workbook open.
        /// </summary>
        private readonly ExcelAddIn addIn;
        /// <summary>
        /// A new GUID in each file name means a file left behind by an earlier run is never reused.
        /// </summary>
        private readonly string legacyFile = Path.Combine(Path.GetTempPath(), "legacy-" + Guid.NewGuid().ToString("N") + ".xlsx");
        private readonly string savedFile = Path.Combine(Path.GetTempPath(), "saved-" + Guid.NewGuid().ToString("N") + ".xlsx");

        public LegacyWorkbookTests(ExcelAddIn addIn)
        {
            this.addIn = addIn;
        }

        private ThisAddIn AddIn => (ThisAddIn)addIn.Host.AddIn;

        /// <summary>
        /// Closing comes before deleting, so no workbook is still open on either file when it is
        /// removed.
        /// </summary>
        public void Dispose()
        {
            // The log-on button is pressed only while a session is open, so here it logs off.
            if (AddIn.ApplicationViewModel.ApplicationSession.IsLoggedIn)
            {
                addIn.Press("UserLoginButton");
            }

            // Every workbook opened by the test is closed unsaved until one remains.
            while (addIn.Application.Workbooks.Count > 1)
            {
                addIn.Application.ActiveWorkbook.Close(false);
            }

            File.Delete(legacyFile);
            File.Delete(savedFile);
        }

        [Fact]
        public void LegacyWorkbookIsUpgradedOnOpenRefreshedIntoItsCellsAndKeptWhenSaved()
        {
            var session = AddIn.ApplicationViewModel.ApplicationSession;
            SaveLegacyWorkbook(1);

            addIn.Answering(() => addIn.Application.Workbooks.Open(legacyFile));
            var workbook = new WorkbookClient((Excel.Workbook)addIn.Application.ActiveWorkbook);
            // The id read from the workbook resolves to a document only because opening it after
            // log on upgraded and registered the legacy data.
            var document = session.DocumentManager.GetDocument(workbook.GetDocumentId());
            Assert.NotNull(document);
            Assert.True(workbook.IsReportingWorkbook);

            addIn.Press("RefreshDataBriterelSplitButton");
            // B3 is read only after the refresh runner has finished, or it may still hold no
            // value.
            addIn.WaitForRefresh(AddIn.ApplicationViewModel.RefreshRunner);

            // B3 is row 3, column 2, where SaveLegacyWorkbook placed the first account (3 + 0, 2).
            object value = addIn.Sheet.Range["B3"].Value;
            Assert.IsType<double>(value);

            ((ExcelWorkbook)addIn.Application.ActiveWorkbook).SaveAs(savedFile);
            addIn.Application.ActiveWorkbook.Close(false);
            addIn.Answering(() => addIn.Application.Workbooks.Open(savedFile));
            var reopened = new WorkbookClient((Excel.Workbook)addIn.Application.ActiveWorkbook);
            // Saving stored the definition in the current form, beside the legacy data.
            Assert.True(reopened.ContainsXmlProperty("document"));
            // Single holds because the legacy data had one sheet with one part for its one
            // account.
            var part = session.DocumentManager.GetDocument(reopened.GetDocumentId()).Sheets.Single().GetDefinition<ReportSheetDefinition>().GetParts().Single();
            // (3, 2) is B3: the part's location survives the save and reopen unchanged.
            Assert.Equal(new CellAddress(3, 2), LocationHelper.GetCellAddress(part.Location));
            // The cell still holds the value written by the refresh before saving.
            Assert.Equal(value, addIn.Sheet.Range["B3"].Value);
        }

        [Fact]
        public void RefreshOfTheSelectionWritesOnlyItsRows()
        {
            // Two accounts are placed in B3 and B4.
            SaveLegacyWorkbook(2);
            addIn.Answering(() => addIn.Application.Workbooks.Open(legacyFile));

            addIn.Select("B4");
            addIn.Press("RefreshSelectionBriterelToolbarButton");
            addIn.WaitForRefresh(AddIn.ApplicationViewModel.RefreshRunner);

            // B3 was never refreshed, so it stays empty: only the selected row B4 is written.
            Assert.Null(addIn.Sheet.Range["B3"].Value);
            Assert.IsType<double>(addIn.Sheet.Range["B4"].Value);
        }

        /// <summary>Logs on and saves a legacy workbook with the first accounts of the Mock adapter from B3 down.</summary>
        private void SaveLegacyWorkbook(int accountCount)
        {
            addIn.LogOn();
            // After LogOn the active workbook is the one the data session is taken for.
            var dataSession = AddIn.ApplicationViewModel.ApplicationSession.GetDataSession(new WorkbookClient((Excel.Workbook)addIn.Application.ActiveWorkbook).Identity);
            var accounts = dataSession.GetElements(GetElementsOption.MostCurrent).ElementTrees
                .Single(t => t.Value.Name == "Accounts").Descendants.Select(n => n.Value.Id).OfType<ReportElementIdentity>().Take(accountCount).ToArray();
            SaveLegacyWorkbook(dataSession.DataInstance, accounts);
        }

        /// <summary>The legacy add-in's workbook: its document data (the accounts from B3 down) as a custom XML part, the sheet's key on the sheet.</summary>
        private void SaveLegacyWorkbook(DataInstance instance, params ReportElementIdentity[] accounts)
        {
            var legacy = ExcelDocumentData.Create();
            legacy.CurrentVersion = 11;
            var sheet = new WorksheetInfo("Sheet1");
            for (int i = 0; i < accounts.Length; i++)
            {
                var criteria = new ReportCriteria();
                criteria.AddElementSet(instance).AddElementIdentity(accounts[i]);
                // Account i goes to row 3 + i, column 2. For example, i = 1 gives B4.
                var location = LocationHelper.CreateLocation(LocationHelper.GetCellLocationInfo(null, new SheetInfo(sheet.SheetKey), new CellAddress(3 + i, 2)), false);
                var nugget = new NuggetFolioCache(location) { MyDataType = NuggetFolioCache.DataType.EditedNameNugget };
                nugget.AddNuggetData(new NuggetData { Criteria = criteria });
                sheet.AddPart(nugget);
            }

            legacy.SetDesignSheets(new[] { sheet }.ToList());

            var content = new StringWriter();
            using (var writer = XmlWriter.Create(content, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                new XmlSerializer(typeof(DocumentDataWrapper<ExcelDocumentData>)).Serialize(writer, new DocumentDataWrapper<ExcelDocumentData>(legacy));
            }

            var workbook = (ExcelWorkbook)((ExcelWorkbooks)addIn.Application.Workbooks).Add();
            // The sheet id set here equals the WorksheetInfo key, so the parts' locations resolve
            // to Sheet1.
            new WorkbookClient(workbook).GetWorksheetClient("Sheet1").SetSheetId(sheet.SheetKey);
            workbook.CustomXMLParts.Add(content.ToString());
            workbook.SaveAs(legacyFile);
            // The workbook is closed so the test opens it from disk, as a legacy file.
            workbook.Close(false);
        }
    }
}
