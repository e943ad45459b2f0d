using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.OfficeConnect.Windows;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelAddIn.Tests
{
    /// <summary>
    /// Report groups and repeating reports from the ribbon and the context menus on a new workbook
    /// with the Mock adapter. The manage-groups pane and the repeating-reports form hold WPF
    /// controls, which Mono cannot load: their buttons run up to the window, and the test then
    /// drives the pane's view model and the form's view model as their windows would.
    /// </summary>
    [Collection("Excel")]
    public class ReportGroupTests : WorkbookTests
    {
        public ReportGroupTests(ExcelAddIn addIn) : base(addIn)
        {
        }

        private ReportSheetDefinition SheetDefinition => addIn.SheetDefinition();

        [Fact]
        public void CreateGroupsMakesAGroupOfTheSelectedSiblingRows()
        {
            addIn.ApplyElements("3:4", "Accounts", "Bank Account", "CD");
            Assert.False(addIn.IsEnabled("UpdateGroupsButton"));
            addIn.Select("3:4");

            Assert.Empty(addIn.Perform("CreateGroupsButton"));

            var group = SheetDefinition.Groups.Single();
            Assert.Equal(new[] { "R3C0", "R4C0" }, group.Parts.Select(p => LocationHelper.GetCellAddress(p.Location).ToString()));
            var tier = group.ReportGroupTiers.Single();
            Assert.Equal(2, tier.EnabledElements.Count());
            Assert.Equal(5, tier.Elements.Count());
            Assert.True(addIn.IsEnabled("UpdateGroupsButton"));
        }

        [Fact]
        public void CreateGroupsFromTheColumnMenuMakesAGroupOfTheSelectedColumns()
        {
            addIn.ApplyElements("C:D", "Accounts", "Savings Account", "Accts Receivable");
            addIn.Select("C:D");

            Assert.Empty(addIn.Perform("createReportGroupColumn"));

            Assert.Equal(new[] { "R0C3", "R0C4" }, SheetDefinition.Groups.Single().Parts.Select(p => LocationHelper.GetCellAddress(p.Location).ToString()));
        }

        [Fact]
        public void CreateGroupsRefusesElementsThatAreNotSiblings()
        {
            addIn.ApplyElements("3:3", "Accounts", "Current Assets");
            addIn.ApplyElements("4:4", "Accounts", "Bank Account");
            addIn.Select("3:4");

            var dialogs = addIn.Perform("createReportGroupRow");

            Assert.Contains("Only siblings in the element tree can be grouped.", Assert.Single(dialogs));
            Assert.False(SheetDefinition.HasGroups);
        }

        [Fact]
        public void UpdateGroupsPutsTheGroupsRowsInTheOrderOfTheHierarchy()
        {
            addIn.ApplyElements("3:3", "Accounts", "CD");
            addIn.ApplyElements("4:4", "Accounts", "Bank Account");
            addIn.Select("3:4");
            Assert.Empty(addIn.Perform("createReportGroupRow"));

            Assert.Empty(addIn.Perform("UpdateGroupsButton"));

            Assert.Equal(new object[] { "Bank Account", "CD", null }, new[] { Sheet.Range["A3"].Value, Sheet.Range["A4"].Value, Sheet.Range["A5"].Value });
        }

        [Fact]
        public void ManageGroupsListsTheGroupsAndRemovesTheSelectedOne()
        {
            addIn.ApplyElements("3:4", "Accounts", "Bank Account", "CD");
            addIn.Select("3:4");
            addIn.Perform("CreateGroupsButton");

            // The pane's WPF control does not load under Mono: the button stops at the pane.
            Assert.True(addIn.IsEnabled("ManageGroupsButton"));
            addIn.Perform("ManageGroupsButton");
            var pane = ManageGroupsPane();
            pane.LoadItems();

            var item = pane.Items.Single();
            Assert.Equal("Current Assets", item.PrimaryEntityName);
            Assert.Equal(2, item.EnabledCount);

            // The removal asks for OK first, and the user answers OK.
            var asked = DesignSteps.Answering(() => pane.RemoveCommand.Execute(pane.Items.ToList()), f => DesignSteps.Click(f, "OK"));
            Assert.Contains(ElvaVio.OfficeConnect.Reporting.Common.Strings.RemoveSelectedGroupsMessage, Assert.Single(asked));

            Assert.False(SheetDefinition.HasGroups);
            Assert.False(pane.HasReportGroups);
            Assert.False(addIn.IsEnabled("ManageGroupsButton"));
        }

        [Fact]
        public void RepeatingReportsCopyTheSheetForEachChosenElement()
        {
            addIn.ApplyElements("3:3", "Accounts", "Bank Account");
            addIn.ApplyElements("C:C", "Time", "January 2010");
            var sheetName = Sheet.Name;

            // The form's element tree is WPF, which does not load under Mono: the button stops at
            // the form, and its choices are made on the form's view model.
            addIn.Perform("RepeatingReportsButton");
            var workbookClient = addIn.Workbook();
            var worksheetClient = workbookClient.GetActiveWorksheetClient();
            var dataSession = AddIn.ApplicationViewModel.ApplicationSession.GetDataSession(workbook);
            var viewModel = new RepeatingReportsViewModel(dataSession.GetElements(), worksheetClient.SheetName, Enumerable.Empty<ElvaVio.Reporting.DataAdapter.ReportElementType>());
            viewModel.SelectedTypeIdentity = ((EntityIdentityTreeItem)viewModel.TypesTree.Single(t => t.Name == "Currency")).Value;
            var chosen = viewModel.ElementsTree.Take(2).ToList();
            chosen.ForEach(i => i.IsChecked = true);
            var result = new RepeatingReportSelectionResult(
                new RepeatingReportNameFormat(!viewModel.SelectedReportNameOption.SheetNameFirst, viewModel.SelectedReportNameOption.Delimiter.Value),
                viewModel.SelectedIdentities,
                viewModel.RefreshRepeatedReports);

            // The repeated sheets are refreshed only when no refresh of the workbook is running.
            addIn.WaitForRefresh(AddIn.ApplicationViewModel.RefreshRunner);
            var document = AddIn.ApplicationViewModel.ApplicationSession.DocumentManager.GetDocument(workbookClient.GetDocumentId());
            new RepeatingReportService(dataSession, AddIn.ApplicationViewModel.ApplicationClient, AddIn.ApplicationViewModel.ApplicationSession.DocumentManager, AddIn.ApplicationViewModel.RefreshRunner)
                .Create(workbookClient, worksheetClient, result, document);
            addIn.WaitForRefresh(AddIn.ApplicationViewModel.RefreshRunner);

            // Each copy is a report of its own: Refresh All fills it.
            addIn.Refresh("RefreshDataBriterelToolbarButton");

            // The hyphen delimiter is "- ", as the view models' resources give it.
            var sheets = addIn.Application.ActiveWorkbook.Worksheets.Cast<Excel.Worksheet>().SkipWhile(s => s.Name != sheetName).ToList();
            Assert.Equal(new[] { sheetName }.Concat(chosen.Select(i => sheetName + "- " + i.Name)), sheets.Select(s => s.Name));
            Assert.All(sheets.Skip(1), s => Assert.IsType<double>(s.Range["C3"].Value));
            Assert.Equal(3, document.Sheets.Count());
        }

        /// <summary>
        /// The manage-groups pane's view model of the active workbook, made from the same parts as
        /// ManageGroupsTaskPaneContainerClient makes it beside its WPF control.
        /// </summary>
        private ManageGroupsViewModel ManageGroupsPane()
        {
            var session = AddIn.ApplicationViewModel.ApplicationSession;
            var applicationClient = AddIn.ApplicationViewModel.ApplicationClient;
            var workbookClient = addIn.Workbook();
            var dataSession = session.GetDataSession(workbookClient.Identity);
            var document = session.DocumentManager.GetDocument(workbookClient.GetDocumentId());
            var updateLocationsService = new UpdateLocationsService(workbookClient.LocationManager, session.DocumentManager, document);
            var manageReportGroupService = new ManageReportGroupsService(session.DocumentManager);
            var resultProvider = new ReportElementResultProvider(dataSession);
            var editGroupCommand = new EditGroupCommand(
                new EnableDisableGroupElementsInput(applicationClient, document, workbookClient, dataSession, updateLocationsService),
                new ReportGroupElementSelectionClient("Edit Group", new WorkbookClientWindowInfoProvider(workbookClient), applicationClient.DialogClient),
                manageReportGroupService,
                new UpdateReportGroupsService(session.DocumentManager, dataSession, applicationClient, updateLocationsService),
                resultProvider,
                applicationClient.DialogClient,
                AddIn.ApplicationViewModel.ReportHighlightViewModel);
            return new ManageGroupsViewModel(
                session.DocumentManager,
                workbookClient,
                editGroupCommand,
                manageReportGroupService,
                new ManageGroupsViewModelItemCreator(resultProvider, workbookClient.FullName, workbookClient.LocationManager),
                applicationClient.DialogClient);
        }
    }
}
