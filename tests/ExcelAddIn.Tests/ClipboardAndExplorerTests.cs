using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Spreadsheet;
using OfficeStandIn.Excel;
using Xunit;
using static ExcelAddIn.Tests.DesignSteps;

namespace ExcelAddIn.Tests
{
    /// <summary>
    /// Cut, copy and paste of design elements, copy report, the cell explorer, the context menus'
    /// other items and help, from the ribbon and context menus on a small Mock report.
    /// </summary>
    [Collection("Excel")]
    public class ClipboardAndExplorerTests : WorkbookTests
    {
        public ClipboardAndExplorerTests(ExcelAddIn addIn) : base(addIn)
        {
            addIn.ApplyElements("3:4", "Accounts", "Bank Account", "CD");
            addIn.ApplyElements("C:C", "Time", "January 2010");
        }

        public override void Dispose()
        {
            AddIn.ApplicationViewModel.ApplicationClient.CreateClipboardClient().Clear();
            base.Dispose();
        }

        [Fact]
        public void CopiedRowsArePastedWithTheirElementsAndRefreshedThere()
        {
            addIn.Select("3:4");
            Assert.Empty(addIn.Perform("CopyButton"));
            addIn.Select("7:8");
            Assert.Empty(addIn.Perform("PasteButton"));

            Assert.Equal(new object[] { "Bank Account", "CD" }, ColumnA(7, 8));
            Assert.Equal(new[] { 3, 4, 7, 8 }, Rows());

            addIn.Refresh("RefreshDataBriterelToolbarButton");

            Assert.IsType<double>(Sheet.Range["C7"].Value);
            Assert.Equal(new[] { Sheet.Range["C3"].Value, Sheet.Range["C4"].Value }, new[] { Sheet.Range["C7"].Value, Sheet.Range["C8"].Value });
        }

        [Fact]
        public void RowsCutFromTheContextMenuLeaveTheirPlaceEmptyAndArePastedAtTheNewPlace()
        {
            addIn.Refresh("RefreshDataBriterelToolbarButton");
            addIn.Select("3:4");
            Assert.True(addIn.IsEnabled("cutRow"));
            Assert.Empty(addIn.Perform("cutRow"));
            addIn.Select("10:11");
            Assert.True(addIn.IsEnabled("pasteRow"));
            Assert.Empty(addIn.Perform("pasteRow"));

            Assert.Equal(new[] { 10, 11 }, Rows());
            Assert.Null(Sheet.Range["C3"].Value);
            Assert.Equal(new object[] { "Bank Account", "CD" }, ColumnA(10, 11));

            addIn.Refresh("RefreshDataBriterelToolbarButton");

            Assert.IsType<double>(Sheet.Range["C10"].Value);
            Assert.Null(Sheet.Range["C3"].Value);
        }

        [Fact]
        public void CopyReportCopiesTheSheetIntoTheWorkbookWithAReportOfItsOwn()
        {
            addIn.Refresh("RefreshDataBriterelToolbarButton");
            var value = Sheet.Range["C3"].Value;
            Assert.True(addIn.IsEnabled("CopyReportCommand"));

            // The sheet tab's command passes its checks and stops at the dialog's WPF window (Mono
            // has no WPF). The dialog's view model is then answered as the window would be: a copy,
            // into this workbook, at its end; and the copy is made as the dialog client and its
            // handler do with that answer.
            Assert.Contains("PresentationFramework", Logged(() => Assert.Empty(addIn.Perform("CopyReportCommand"))));
            var client = AddIn.ApplicationViewModel.ApplicationClient;
            var dialog = new CopyMoveSheetViewModel(client, AddIn.ApplicationViewModel.ApplicationDataStorage) { CreateCopy = true };
            var workbookClient = addIn.Workbook();
            Assert.Equal(workbookClient.FullName, dialog.SelectedBook);
            var source = workbookClient.GetActiveWorksheetClient();
            var sources = new[] { new SheetLocationInfo(new SheetInfo(source.GetSheetId(), source.Index, source.SheetName), workbookClient.FullName) };
            var service = AddIn.ApplicationViewModel.CopyMoveSheetService;
            Assert.Equal(CanCopyMoveResult.Allowed, service.CanCopy(sources[0].BookLocationInfo, new BookLocationInfo(dialog.SelectedBook)));
            client.ExecuteAsBusy(() => service.Copy(sources, new BookLocationInfo(dialog.SelectedBook)));

            var document = AddIn.ApplicationViewModel.ApplicationSession.DocumentManager.GetDocument(workbookClient.GetDocumentId());
            Assert.Equal(2, document.Sheets.Count());
            // The copy is made the active sheet.
            var copy = document.GetSheet(workbookClient.GetActiveWorksheetClient().GetSheetId());
            Assert.NotEqual(source.GetSheetId(), copy.Id);
            Assert.Equal(3, copy.GetDefinition<ReportSheetDefinition>().GetParts().Count());

            Sheet.Range["C3"].Value = null;
            addIn.Refresh("RefreshDataBriterelToolbarButton");

            Assert.Equal(value, Sheet.Range["C3"].Value);
        }

        [Fact]
        public void ReportSheetMovedIntoAnotherWorkbookTakesItsReportAlong()
        {
            var workbookClient = addIn.Workbook();
            var source = workbookClient.GetActiveWorksheetClient();
            var sources = new[] { new SheetLocationInfo(new SheetInfo(source.GetSheetId(), source.Index, source.SheetName), workbookClient.FullName) };
            // The source book keeps a sheet, and the target book has a sheet of its own.
            addIn.Application.ActiveWorkbook.Worksheets.Add();
            var target = new WorkbookClient(((ExcelWorkbooks)addIn.Application.Workbooks).Add());

            var service = AddIn.ApplicationViewModel.CopyMoveSheetService;
            AddIn.ApplicationViewModel.ApplicationClient.ExecuteAsBusy(() => service.Move(sources, new BookLocationInfo(target.FullName)));

            // The report goes with the moved sheet; the target book's own sheet stays out of it.
            Assert.Equal(Guid.Empty, target.GetWorksheetClient("Sheet1").GetSheetId());
            var moved = target.WorksheetClients.Single(w => w.GetSheetId() != Guid.Empty);
            var document = AddIn.ApplicationViewModel.ApplicationSession.DocumentManager.GetDocument(target.GetDocumentId());
            Assert.Equal(3, document.GetSheet(moved.GetSheetId()).GetDefinition<ReportSheetDefinition>().GetParts().Count());
        }

        [Fact]
        public void ClearDesignElementsFromTheContextMenuTakesTheRowsOutOfTheReport()
        {
            addIn.Refresh("RefreshDataBriterelToolbarButton");
            addIn.Select("4:4");

            Assert.Empty(addIn.Perform("clearDesignElementsRow"));

            Assert.Equal(new[] { 3 }, Rows());
            Assert.Null(Sheet.Range["C4"].Value);
            Assert.IsType<double>(Sheet.Range["C3"].Value);
        }

        [Fact]
        public void CellExplorerIsOfferedOnlyForACellThatNamesOneElementOfEachType()
        {
            // The Mock adapter explores a cell that names one account, period and level, and one
            // element of its restricted type (department): C3 gets a level and a department.
            var pane = addIn.ElementsPane();
            addIn.Select("C3");
            pane.SelectElements(pane.Elements("Levels").First(i => i.Name == "Corporate"), pane.Elements("Custom Dimensions").First(i => i.Name == "Sales"));
            bool split = RibbonViewModel.AreReportGroupsEnabled && AddIn.ApplicationViewModel.RibbonViewModel.AreReportGroupsSupported();
            addIn.Perform(split ? "ApplySplitButtonApplyButton" : "ApplyButton", f => DesignSteps.Click(f, "buttonCell"));
            addIn.Select("C4");
            Assert.False(addIn.IsEnabled("CellExplorerButton"));
            addIn.Select("C3");
            Assert.True(addIn.IsEnabled("CellExplorerButton"));

            // The Mock adapter has no explorer page (the adapters' default gives no result), so
            // nothing opens and nothing fails.
            Assert.Empty(Logged(() => Assert.Empty(addIn.Perform("cellExplorer"))));
        }

        [Fact]
        public void HelpHandsTheHelpAddressToTheProgramsProcessStartClient()
        {
            // The program's process-start client shell-executes the address. This Mono opens no web address: it
            // looks for xdg-open but runs no program, so the start fails and the ribbon logs the failure.
            string logged = Logged(() => Assert.Empty(addIn.Perform("HelpButton")));

            Assert.Contains("Win32Exception", logged);
            Assert.Contains("ProcessStartClient.Start", logged);
        }

        private int[] Rows()
        {
            var session = AddIn.ApplicationViewModel.ApplicationSession;
            var workbookClient = addIn.Workbook();
            var sheet = session.DocumentManager.GetDocument(workbookClient.GetDocumentId()).GetSheet(workbookClient.GetActiveWorksheetClient().GetSheetId()).GetDefinition<ReportSheetDefinition>();
            return sheet.GetParts().Select(p => p.Location.GetCellAddress()).Where(a => a.Column == 0).Select(a => a.Row).OrderBy(r => r).ToArray();
        }

        private object[] ColumnA(int first, int last) => Enumerable.Range(first, last - first + 1).Select(r => (object)Sheet.Cells[r, 1].Value).ToArray();
    }
}
