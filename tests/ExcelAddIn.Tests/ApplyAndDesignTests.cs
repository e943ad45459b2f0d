using System;
using System.IO;
using System.Linq;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services;
using OfficeStandIn.Excel;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelAddIn.Tests
{
    /// <summary>
    /// The design jobs from the ribbon on a new workbook with the Mock adapter: elements applied
    /// from the elements pane's view model to rows, columns and cells, then refreshed, cleared,
    /// suppressed, expanded and collapsed, reading the cells (and the saved workbook) back.
    /// </summary>
    [Collection("Excel")]
    public class ApplyAndDesignTests : WorkbookTests
    {
        private readonly string savedFile = Path.Combine(Path.GetTempPath(), "design-" + Guid.NewGuid().ToString("N") + ".xlsx");

        public ApplyAndDesignTests(ExcelAddIn addIn) : base(addIn)
        {
        }

        public override void Dispose()
        {
            base.Dispose();

            // File.Delete doesn't throw for a missing file, so tests that never save need no
            // check.
            File.Delete(savedFile);
        }

        [Fact]
        public void ElementsAppliedToRowsAndAColumnAreRefreshedIntoTheirCrossingsAndKeptWhenSaved()
        {
            addIn.ApplyElements("3:4", "Accounts", "Bank Account", "CD");
            addIn.ApplyElements("C:C", "Time", "January 2010");

            Assert.Equal("Bank Account", Sheet.Range["A3"].Value);
            Assert.Equal("CD", Sheet.Range["A4"].Value);
            // The crossings stay empty until a refresh.
            Assert.Null(Sheet.Range["C3"].Value);

            addIn.Refresh("RefreshDataBriterelToolbarButton");

            Assert.IsType<double>(Sheet.Range["C3"].Value);
            Assert.IsType<double>(Sheet.Range["C4"].Value);
            // The refreshed values are kept to compare with those read back after reopening.
            var values = new[] { Sheet.Range["C3"].Value, Sheet.Range["C4"].Value };

            ((ExcelWorkbook)addIn.Application.ActiveWorkbook).SaveAs(savedFile);
            // The workbook is closed without saving again, so the reopened state comes from the
            // file alone.
            addIn.Application.ActiveWorkbook.Close(false);
            addIn.Application.Workbooks.Open(savedFile);
            var reopened = addIn.Workbook();
            var sheet = AddIn.ApplicationViewModel.ApplicationSession.DocumentManager.GetDocument(reopened.GetDocumentId()).Sheets.Single().GetDefinition<ReportSheetDefinition>();
            // The definition read from the reopened file must still hold the three parts applied
            // before saving.
            Assert.Equal(3, sheet.GetParts().Count());
            Assert.Equal(values, new[] { Sheet.Range["C3"].Value, Sheet.Range["C4"].Value });
        }

        [Fact]
        public void AWorkbookWhoseSaveFailsKeepsItsUnsavedEdits()
        {
            addIn.ApplyElements("3:3", "Accounts", "Bank Account");
            var book = (ExcelWorkbook)addIn.Application.ActiveWorkbook;
            // Applying elements marks the workbook unsaved.
            Assert.False(book.Saved);

            // The folder doesn't exist, so the file can't be written.
            Assert.ThrowsAny<IOException>(() => book.SaveAs(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "design.xlsx")));
            // A failed save leaves the workbook marked unsaved.
            Assert.False(book.Saved);
        }

        [Fact]
        public void UpdateElementsFetchesTheElementsAgainForTheWorkbook()
        {
            addIn.ElementsPane();
            var dataSession = AddIn.ApplicationViewModel.ApplicationSession.GetDataSession(workbook);
            var results = new System.Collections.Concurrent.ConcurrentQueue<ElvaVio.OfficeConnect.Reporting.Controller.ElementResultCompletedEventArgs>();
            // The handler is added before the button is pressed, so a quick completion is not
            // missed.
            dataSession.ElementResultCompleted += (sender, e) => results.Enqueue(e);

            // An empty result means the button raised nothing.
            Assert.Empty(addIn.Perform("UpdateElementsButton"));
            DateTime end = DateTime.Now.AddSeconds(30);
            // The loop waits until a result has arrived and the fetch is over. DoEvents lets
            // events queued for this thread run, and the 30-second limit makes a lost event fail
            // instead of hang.
            while ((results.IsEmpty || dataSession.IsGettingElements) && DateTime.Now < end)
            {
                System.Windows.Forms.Application.DoEvents();
            }

            Assert.True(results.TryDequeue(out var result));
            Assert.NotNull(result.Result.GetElementNode(((ElvaVio.OfficeConnect.Reporting.Clients.Interfaces.EntityIdentityTreeItem)addIn.ElementsPane().Elements("Accounts").First().Value).Value));
        }

        [Fact]
        public void AnElementAppliedToOneCellAsACellIsRefreshedWithItsSheet()
        {
            // buttonCell in the apply dialog applies the element to the single cell instead of to
            // its row or column.
            var dialogs = addIn.ApplyElements("B6", "Accounts", f => DesignSteps.Click(f, "buttonCell"), "Bank Account");

            Assert.Contains(dialogs, d => d.StartsWith("ApplyMasterData"));
            // Applied as a cell, no row label is written in column A.
            Assert.Null(Sheet.Range["A6"].Value);

            addIn.Refresh("RefreshDataSheetBriterelToolbarButton");

            Assert.IsType<double>(Sheet.Range["B6"].Value);
        }

        [Fact]
        public void ClearDataEmptiesTheRefreshedValuesAndKeepsTheLabels()
        {
            addIn.ApplyElements("3:4", "Accounts", "Bank Account", "CD");
            addIn.ApplyElements("C:C", "Time", "January 2010");
            addIn.Refresh("RefreshDataBriterelToolbarButton");
            Assert.NotNull(Sheet.Range["C3"].Value);

            // ResetDataWithDefault is the Clear Data action.
            addIn.Perform("ResetDataWithDefault");

            Assert.Null(Sheet.Range["C3"].Value);
            Assert.Null(Sheet.Range["C4"].Value);
            Assert.Equal("Bank Account", Sheet.Range["A3"].Value);
        }

        [Fact]
        public void HideZerosAndBlanksHidesTheRowsWithoutValuesAndShowsThemAgain()
        {
            addIn.ApplyElements("3:4", "Accounts", "Bank Account", "CD");
            addIn.ApplyElements("C:C", "Time", "January 2010");
            addIn.Refresh("RefreshDataBriterelToolbarButton");

            addIn.Ribbon.PerformPressAction(Control("SuppressionModeBriterelButton"), true);

            Assert.True(addIn.Ribbon.GetPressed(Control("SuppressionModeBriterelButton")));
            // Row 3 holds no value other than zero or blank for January 2010, so suppression hides
            // it.
            Assert.True((bool)Sheet.Range["A3"].EntireRow.Hidden);

            addIn.Ribbon.PerformPressAction(Control("SuppressionModeBriterelButton"), false);

            Assert.False((bool)Sheet.Range["A3"].EntireRow.Hidden);
        }

        [Fact]
        public void HideZerosAndBlanksOffShowsARowWhoseValueChangedWhileItWasHidden()
        {
            addIn.ApplyElements("3:4", "Accounts", "Bank Account", "CD");
            addIn.ApplyElements("C:C", "Time", "January 2010");
            addIn.Refresh("RefreshDataBriterelToolbarButton");
            addIn.Ribbon.PerformPressAction(Control("SuppressionModeBriterelButton"), true);
            Assert.True((bool)Sheet.Range["A3"].EntireRow.Hidden);

            // The value changes while the row is hidden. Switching suppression off must still show
            // the row.
            Sheet.Range["C3"].Value = 5.0;
            addIn.Ribbon.PerformPressAction(Control("SuppressionModeBriterelButton"), false);

            Assert.False((bool)Sheet.Range["A3"].EntireRow.Hidden);
        }

        [Fact]
        public void AdaptiveCellsFillTheCrossingsAndClearThemWhenSwitchedOff()
        {
            addIn.ApplyElements("3:4", "Accounts", "Bank Account", "CD");
            addIn.ApplyElements("C:C", "Time", "January 2010");

            addIn.Ribbon.PerformPressAction(Control("CrossTracksBriterelButton"), true);

            Assert.True(addIn.Ribbon.GetPressed(Control("CrossTracksBriterelButton")));
            Assert.True(addIn.SheetDefinition().ShowContentIntersections);
            Assert.Equal(SettingsProxy.ElementCellsFillColor, (int)Sheet.Range["C3:C4"].Interior.ColorIndex);

            addIn.Ribbon.PerformPressAction(Control("CrossTracksBriterelButton"), false);

            Assert.False(addIn.Ribbon.GetPressed(Control("CrossTracksBriterelButton")));
            Assert.False(addIn.SheetDefinition().ShowContentIntersections);
            // Switching off removes the fill entirely rather than restoring some other colour.
            Assert.Equal((int)Excel.XlColorIndex.xlColorIndexNone, (int)Sheet.Range["C3:C4"].Interior.ColorIndex);
        }

        [Fact]
        public void ExpandAddsTheChildRowsOfTheSelectedRowAndCollapseTakesThemOut()
        {
            ExpandCurrentAssets();

            // Row 9 being empty shows that the expansion added exactly the five children.
            Assert.Equal(new[] { "Current Assets", "Bank Account", "CD", "Savings Account", "Other Account", "Accts Receivable", null }, ColumnA(3, 9));

            // Collapse from the ribbon passes its checks too and stops at the same cursor.
            addIn.Select("3:3");
            Assert.Empty(addIn.Perform("CollapseButton"));
            // The ribbon stops at the wait cursor, so the test collapses and waits for the refresh
            // itself.
            addIn.CollapseSelection();
            addIn.WaitForRefresh(AddIn.ApplicationViewModel.RefreshRunner);

            Assert.Equal(new[] { "Current Assets", null }, ColumnA(3, 4));
        }

        [Fact]
        public void RemoveOnlyTakesTheSelectedRowsOutOfTheExpandedRows()
        {
            ExpandCurrentAssets();
            addIn.Select("4:4");

            Assert.Empty(addIn.Perform("RemoveOnlyButton"));

            // Bank Account, in row 4, is taken out and the rows below move up.
            Assert.Equal(new[] { "Current Assets", "CD", "Savings Account", "Other Account", "Accts Receivable", null }, ColumnA(3, 8));
        }

        [Fact]
        public void KeepOnlyKeepsTheSelectedRowsOfTheExpandedRows()
        {
            ExpandCurrentAssets();
            addIn.Select("5:6");

            Assert.Empty(addIn.Perform("KeepOnlyButton"));

            // Keep Only also drops the parent. CD and Savings Account move up from rows 5 and 6 to
            // rows 3 and 4.
            Assert.Equal(new[] { "CD", "Savings Account", null }, ColumnA(3, 5));
        }

        /// <summary>
        /// Applies Current Assets to row 3 and expands it. Expand from the ribbon passes its checks
        /// and stops at the WPF wait cursor (Mono has no WPF); the hierarchy service then expands as
        /// the ribbon's view model does under that cursor (<see cref="DesignSteps.ExpandSelection"/>).
        /// </summary>
        private void ExpandCurrentAssets()
        {
            addIn.ApplyElements("3:3", "Accounts", "Current Assets");
            addIn.Select("3:3");
            Assert.Empty(addIn.Perform("ExpandButton"));
            addIn.ExpandSelection(HierarchyType.ExpandToLevel);
            addIn.WaitForRefresh(AddIn.ApplicationViewModel.RefreshRunner);
        }

        /// <summary>
        /// Both rows are included: ColumnA(3, 9) reads seven cells.
        /// </summary>
        private object[] ColumnA(int first, int last) => Enumerable.Range(first, last - first + 1).Select(r => (object)Sheet.Cells[r, 1].Value).ToArray();

        /// <summary>
        /// The control is tied to the active window, as the ribbon callbacks receive it.
        /// </summary>
        private OfficeStandIn.RibbonControl Control(string id) => new OfficeStandIn.RibbonControl(id, null, addIn.Application.ActiveWindow);
    }
}
