using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CrossfireDesigner;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
using ElvaVio.Reporting.DataAdapter;
using OfficeStandIn.Excel;
using Xunit;

namespace ExcelAddIn.Tests
{
    /// <summary>
    /// The jobs on a report's settings from the ribbon, on a small report made with the Mock
    /// adapter: find and replace, worksheet filters, the Show check boxes, document properties and
    /// user settings. Their windows and panes are WPF, which Mono does not run: each press runs up
    /// to the window, and the test then drives the view model the program made (or, where the
    /// window makes it, the one it would make) as the window does.
    /// </summary>
    [Collection("Excel")]
    public class WorkbookSettingsTests : WorkbookTests
    {
        private readonly string savedFile = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N") + ".xlsx");

        public WorkbookSettingsTests(ExcelAddIn addIn) : base(addIn)
        {
        }

        private FindReplaceTaskPaneContainerClient FindReplaceClient =>
            (FindReplaceTaskPaneContainerClient)typeof(ThisAddIn).GetField("findReplaceTaskPaneContainerClient", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AddIn);

        public override void Dispose()
        {
            FindReplaceClient.RemoveTaskPane(workbook);
            base.Dispose();

            File.Delete(savedFile);
        }

        [Fact]
        public void FindLocatesAnElementAndReplaceAllSwapsItForAnotherInTheDefinition()
        {
            MakeReport();

            Press("FindButton");
            var pane = FindReplaceClient.GetViewModel(workbook);
            Assert.Equal(new[] { "R3C0" }, FindAll(pane, "Bank Account"));

            Press("ReplaceMenuButton");
            pane = FindReplaceClient.GetViewModel(workbook);
            pane.SelectedFindItems = new[] { Item(pane.FindTree, "Bank Account") };
            pane.SelectedReplaceItems = new[] { Item(pane.ReplaceTree, "Savings Account") };
            var seen = DesignSteps.Answering(() => pane.ReplaceAllCommand.Execute(pane.ReplaceParameter));

            Assert.Contains("Bank Account: Replaced 1 occurrence of element", seen.Single());
            Assert.Empty(FindAll(pane, "Bank Account"));
            Assert.Equal(new[] { "R3C0" }, FindAll(pane, "Savings Account"));
            addIn.Refresh("RefreshDataBriterelToolbarButton");
            Assert.IsType<double>(Sheet.Range["C3"].Value);
        }

        [Fact]
        public void ReplaceAllOfAnElementOnTwoRowsNamesItAndCountsBoth()
        {
            MakeReport();
            addIn.ApplyElements("6:6", "Accounts", "Bank Account");

            Press("ReplaceMenuButton");
            var pane = FindReplaceClient.GetViewModel(workbook);
            pane.SelectedFindItems = new[] { Item(pane.FindTree, "Bank Account") };
            pane.SelectedReplaceItems = new[] { Item(pane.ReplaceTree, "Savings Account") };
            var seen = DesignSteps.Answering(() => pane.ReplaceAllCommand.Execute(pane.ReplaceParameter));

            Assert.Contains("Bank Account: Replaced 2 occurrences of element", seen.Single());
            Assert.Equal(new[] { "R3C0", "R6C0" }, FindAll(pane, "Savings Account").OrderBy(c => c));
        }

        [Fact]
        public void ARefreshFromTheRibbonIsTheSheetsLastRefreshThroughSaveAndInTheElementsPane()
        {
            DateTime start = DateTime.Now;
            MakeReport();
            DateTime refreshed = addIn.SheetDefinition().LastRefreshTime;
            Assert.InRange(refreshed, start, DateTime.Now);
            Assert.False(addIn.SheetDefinition().HasChanges);

            // A refresh of some rows keeps the sheet's time, as its labels do.
            addIn.Select("3:3");
            addIn.Refresh("RefreshSelectionBriterelToolbarButton");
            Assert.Equal(refreshed, addIn.SheetDefinition().LastRefreshTime);

            ((ExcelWorkbook)addIn.Application.ActiveWorkbook).SaveAs(savedFile);
            addIn.Application.ActiveWorkbook.Close(false);
            addIn.Application.Workbooks.Open(savedFile);

            Assert.Equal(refreshed, addIn.SheetDefinition().LastRefreshTime);
            Assert.False(addIn.SheetDefinition().HasChanges);
            // Activating the sheet sets it as its pane's sheet and reloads the status, as the pane's
            // SetActiveSheet starts; Mono runs none of that method, which requeries WPF commands.
            var pane = addIn.ElementsPane();
            typeof(TaskPaneViewModel).GetProperty(nameof(pane.ActiveSheet)).SetValue(pane, Document().GetSheet(addIn.Workbook().GetActiveWorksheetClient().GetSheetId()));
            pane.ReloadStatus();
            Assert.Equal("Current", pane.StatusText);
            Assert.Equal("Last Text Refresh: " + refreshed.ToShortDateString() + " " + refreshed.ToShortTimeString() + " (" + TimeZoneInfo.Local.StandardName + ")", pane.DocumentLastUpdatedMessage);
        }

        [Fact]
        public void AWorksheetFilterIsAddedToTheSheetAndSwitchedOnInTheFiltersTab()
        {
            MakeReport();
            var pane = addIn.ElementsPane();

            // The press runs to the WPF element selection window; its OK hands the picked element
            // to the sheet's criteria as ShowFilterSelection does with the window's result.
            Press("ParameterButton");
            var retail = Identity(pane, "Custom Dimensions", "Retail");
            var criteria = (IReportCriteriaService)typeof(ReportFiltersViewModel).GetField("criteriaService", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pane.ReportFiltersViewModel);
            criteria.AddRemoveElements(new[] { retail }, Enumerable.Empty<ReportElementIdentity>());
            pane.ReportFiltersViewModel.Reload();

            // A new filter element comes unchecked; its check box in the Filters tab switches it on.
            var item = Items(pane.ReportFiltersViewModel.FiltersTree).Single(i => i.Name == "Retail");
            Assert.False(item.IsChecked);
            Assert.Empty(addIn.SheetDefinition().Criteria.GetElementIdentities(DataSession.DataInstance));

            item.IsChecked = true;

            Assert.Equal(new[] { retail }, addIn.SheetDefinition().Criteria.GetElementIdentities(DataSession.DataInstance));
            addIn.Refresh("RefreshDataBriterelToolbarButton");
            Assert.IsType<double>(Sheet.Range["C3"].Value);
        }

        [Fact]
        public void TheShowCheckBoxesSwitchTheElementsPaneToTheFiltersAndTheReviewTab()
        {
            MakeReport();
            var pane = addIn.ElementsPane();

            addIn.Ribbon.PerformPressAction(Control("ShowFilterTab"), true);

            Assert.True(addIn.Ribbon.GetPressed(Control("ShowFilterTab")));
            Assert.Equal(TaskPaneTab.Filters, pane.SelectedTab);

            addIn.Ribbon.PerformPressAction(Control("ShowReviewPane"), true);

            Assert.True(addIn.Ribbon.GetPressed(Control("ShowReviewPane")));
            Assert.Equal(TaskPaneTab.SelectionDefinition, pane.SelectedTab);

            addIn.Ribbon.PerformPressAction(Control("ShowReviewPane"), false);

            Assert.Equal(TaskPaneTab.Elements, pane.SelectedTab);
        }

        [Fact]
        public void ADocumentPropertyChangedInTheGeneralTabIsSavedInTheWorkbook()
        {
            MakeReport();
            Assert.IsType<double>(Sheet.Range["C3"].Value);

            // The press runs to the WPF properties window; its OK stores the edited copy of the
            // definition as ShowDocumentProperties does.
            Press("DocumentPropertiesButton");
            var definition = (ReportDocumentDefinition)Document().GetDefinition<ReportDocumentDefinition>().DeepClone();
            var general = new DocumentPropertiesGeneralViewModel(definition, DataSession.GetElements().HierarchyResult, DataSession.CalendarManager.EarliestCalendarDate,
                DataSession.CalendarManager.LatestCalendarDate, DataSession.DataInstance.DataAdapterId, AddIn.ApplicationViewModel.RibbonViewModel.AreReportGroupsSupported());
            general.ClearDataOnSave = true;
            new DocumentDefinitionService(addIn.Workbook(), AddIn.ApplicationViewModel.ApplicationSession.DocumentManager).UpdateDefinition(definition);

            ((ExcelWorkbook)addIn.Application.ActiveWorkbook).SaveAs(savedFile);
            addIn.Application.ActiveWorkbook.Close(false);
            addIn.Application.Workbooks.Open(savedFile);

            Assert.True(Document().GetDefinition<ReportDocumentDefinition>().Options.ClearDataOnSave);
            Assert.Null(Sheet.Range["C3"].Value);
        }

        [Fact]
        public void TheUserSettingToShowNoZerosLeavesCellsWithoutDataEmpty()
        {
            var showZeros = SettingsProxy.DisplayZeroForNoDataDefault;
            try
            {
                // The press runs to the settings dialog, which stops at its WPF colour options; its
                // OK saves the settings as below.
                Press("UserSettingsButton");
                SettingsProxy.DisplayZeroForNoDataDefault = false;
                SettingsProxy.Save();

                MakeReport();

                Assert.Null(Sheet.Range["C3"].Value);
            }
            finally
            {
                SettingsProxy.DisplayZeroForNoDataDefault = showZeros;
                SettingsProxy.Save();
            }
        }

        /// <summary>Bank Account and CD on rows 3 and 4, January 2010 on column C, refreshed.</summary>
        private void MakeReport()
        {
            addIn.ApplyElements("3:4", "Accounts", "Bank Account", "CD");
            addIn.ApplyElements("C:C", "Time", "January 2010");
            addIn.Refresh("RefreshDataBriterelToolbarButton");
        }

        private DataSession DataSession => AddIn.ApplicationViewModel.ApplicationSession.GetDataSession(workbook);

        private ElvaVio.OfficeConnect.DocumentModel.Document Document() =>
            AddIn.ApplicationViewModel.ApplicationSession.DocumentManager.GetDocument(addIn.Workbook().GetDocumentId());

        private static ReportElementIdentity Identity(TaskPaneViewModel pane, string root, string name) =>
            (ReportElementIdentity)((EntityIdentityTreeItem)pane.Elements(root).First(i => i.Name == name).Value).Value;

        /// <summary>Finds all parts holding the element, as the pane's Find All button does; their cells.</summary>
        private IEnumerable<string> FindAll(FindReplaceViewModel pane, string name)
        {
            pane.SelectedFindItems = new[] { Item(pane.FindTree, name) };
            addIn.Answering(() => pane.FindAllCommand.Execute(pane.FindParameter));
            return pane.Results.Rows.Cast<System.Data.DataRow>().Select(r => (string)r[FindReplaceViewModel.CellColumnName]).ToList();
        }

        private static TreeItem Item(IEnumerable<TreeItem> items, string name) => Items(items).First(i => i.Name == name);

        private static IEnumerable<TreeItem> Items(IEnumerable<TreeItem> items) => items.SelectMany(i => new[] { i }.Concat(Items(i.Children)));

        /// <summary>Presses an enabled ribbon button, as Office does.</summary>
        private void Press(string id)
        {
            Assert.True(addIn.IsEnabled(id), id + " is disabled.");
            addIn.Perform(id);
        }

        private OfficeStandIn.RibbonControl Control(string id) => new OfficeStandIn.RibbonControl(id, null, addIn.Application.ActiveWindow);
    }
}
