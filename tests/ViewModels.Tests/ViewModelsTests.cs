using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using Actions.Tests;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.ViewModels.Properties;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;
using Moq;
using Reporting.Tests;
using Xunit;

namespace ViewModels.Tests
{
    /// <summary>
    /// The reporting view models as the ribbon and the panes call them, over the Mock data adapter.
    /// The spreadsheet is a mock of the client interfaces (the Excel client is not in yet).
    /// </summary>
    public class ViewModelsTests
    {
        /// <summary>
        /// The workbook mock and every selected location use this name, so a selection matches the
        /// active workbook.
        /// </summary>
        private const string Book = "Book1.xlsx";

        /// <summary>
        /// Log on goes through this mock, which records each prompt it shows; the first test
        /// expects exactly one.
        /// </summary>
        private readonly MockLogOn logOn = new MockLogOn(MockLogOn.MockAdapterId, MockLogOn.ValidUser);
        private readonly Mock<IDialogClient> dialog = new Mock<IDialogClient>();
        private readonly Mock<IWorkbookClient> workbook = new Mock<IWorkbookClient>();
        private readonly Mock<IWorksheetClient> worksheet = new Mock<IWorksheetClient>();
        private readonly Mock<ISpreadsheetApplicationClient> application = new Mock<ISpreadsheetApplicationClient>();
        private readonly Mock<ILocationProvider> selection = new Mock<ILocationProvider>();
        private readonly Mock<IRefreshRunner> refreshRunner = new Mock<IRefreshRunner>();
        private readonly Mock<ITaskPaneContainerClient<TaskPaneViewModel>> taskPanes = new Mock<ITaskPaneContainerClient<TaskPaneViewModel>>();
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets fresh mocks and its own
        /// sheet id.
        /// </summary>
        private readonly Guid sheetId = Guid.NewGuid();

        public ViewModelsTests()
        {
            worksheet.Setup(s => s.GetSheetId()).Returns(sheetId);
            worksheet.Setup(s => s.SheetName).Returns("Sheet1");
            worksheet.Setup(s => s.Index).Returns(1);
            workbook.Setup(w => w.Identity).Returns(new TestIdentity(Book));
            workbook.Setup(w => w.FullName).Returns(Book);
            workbook.Setup(w => w.IsEditable).Returns(true);
            workbook.Setup(w => w.GetActiveWorksheetClient()).Returns(worksheet.Object);
            // Any sheet id resolves to the one mocked worksheet, so a lookup by id never comes
            // back empty.
            workbook.Setup(w => w.GetWorksheetClient(It.IsAny<Guid>())).Returns(worksheet.Object);
            // No selection at first, so the selection commands start disabled until a test sets
            // one.
            selection.Setup(s => s.GetSelectedLocations()).Returns(Enumerable.Empty<ILocationInfo>());
            application.Setup(a => a.HasActiveWorkbook).Returns(true);
            application.Setup(a => a.GetActiveWorkbookClient()).Returns(workbook.Object);
            application.Setup(a => a.GetAllOpenContainerClients()).Returns(Enumerable.Empty<IWorkbookClient>());
            application.Setup(a => a.RibbonClient).Returns(Mock.Of<ISpreadsheetRibbonClient>());
            application.Setup(a => a.DialogClient).Returns(dialog.Object);
            application.Setup(a => a.LocationProvider).Returns(selection.Object);
        }

        /// <summary>
        /// The log-on view model is handed out because the ribbon state follows its logged-in
        /// state. The EULA mock reports accepted.
        /// </summary>
        private ApplicationViewModel CreateApplication(out LogOnViewModel logOnViewModel)
        {
            var session = new ApplicationSession(logOn.Service);
            logOnViewModel = new LogOnViewModel(session, Mock.Of<IEulaCheckClient>(e => e.IsEulaAccepted), dialog.Object, new Updater(dialog.Object));
            var ribbon = new RibbonViewModel(Mock.Of<IProcessStartClient>(), Mock.Of<IGetElementsService>(), logOnViewModel);
            var storage = new ApplicationDataStorage(session, application.Object, Mock.Of<IReportMessageClient>(), Mock.Of<IDocumentDataProvider>());
            return new ApplicationViewModel(session, application.Object, ribbon, taskPanes.Object, refreshRunner.Object,
                Mock.Of<IReportHighlightViewModel>(), storage, Mock.Of<ICopyMoveSheetService>(), Mock.Of<ICellExplorerService>(),
                Mock.Of<IReportMessageClient>(), Mock.Of<IManageGroupsClient>(), Mock.Of<IFindReplaceClient>(), ProductFeatures.All);
        }

        /// <summary>
        /// Returns the first report element with at least count report-element children. Single and
        /// First throw if the mock adapter has more or fewer than one instance, or no such element.
        /// </summary>
        private ReportElementNode FirstElementWithChildren(int count)
        {
            var instance = logOn.Service.GetInstances().Single();
            var elements = new DataSession(instance, logOn.Service).GetElements(GetElementsOption.MostCurrent);
            return elements.ElementTrees.First().Descendants.First(n => n.Value is ReportElement && n.Children.Count(c => c.Value is ReportElement) >= count);
        }

        [Fact]
        public void TheRibbonFollowsLogOnAndARunningRefreshHoldsTheLogOff()
        {
            var application = CreateApplication(out var logOnViewModel);
            var state = application.RibbonViewModel.RibbonState;
            Assert.True(state.CanLogOn);
            Assert.False(state.CanEditDocument);

            // The same command logs on here and logs off on the later calls.
            logOnViewModel.Execute();

            Assert.True(logOnViewModel.IsLoggedIn);
            Assert.Single(logOn.Prompts);
            Assert.True(state.CanEditDocument);
            Assert.True(state.CanUpdateElements);
            // The workbook mock is not a reporting workbook yet, so reporting editing stays off
            // after log on.
            Assert.False(state.CanEditReportingDocument);

            // While a refresh runs, log-off is refused with an error and the task panes are left
            // in place.
            refreshRunner.Setup(r => r.IsRefreshInProgress()).Returns(true);
            logOnViewModel.Execute();
            Assert.True(logOnViewModel.IsLoggedIn);
            dialog.Verify(d => d.ShowError(Resources.LogOutCanceledActiveRefreshError));
            taskPanes.Verify(t => t.RemoveAll(), Times.Never);

            refreshRunner.Setup(r => r.IsRefreshInProgress()).Returns(false);
            logOnViewModel.Execute();
            Assert.False(logOnViewModel.IsLoggedIn);
            Assert.False(state.CanEditDocument);
            taskPanes.Verify(t => t.RemoveAll());
        }

        [Fact]
        public void SelectingAReportCellEnablesItsCommandsUnlessTheSheetIsProtected()
        {
            workbook.Setup(w => w.IsReportingWorkbook).Returns(true);
            worksheet.Setup(s => s.IsReportingSheet).Returns(true);
            var application = CreateApplication(out var logOnViewModel);
            var contextMenu = new ContextMenuViewModel();
            contextMenu.SetApplicationViewModel(application);
            var state = application.RibbonViewModel.RibbonState;
            logOnViewModel.Execute();

            Assert.False(contextMenu.CanClearDesignElements());

            // No event is raised between the setup and the asserts, so the state must be read from
            // the selection each time it is asked for.
            selection.Setup(s => s.GetSelectedLocations()).Returns(new[] { LocationHelper.GetLocationInfo(Book, new SheetInfo(sheetId, 1, "Sheet1"), new CellAddress(2, 1)) });
            Assert.True(contextMenu.CanClearDesignElements());
            Assert.True(contextMenu.AreElementsAvailable);
            Assert.True(state.CanApplySelectionProperties);
            Assert.True(state.CanEditReportingDocument);

            // Protection alone turns the selection commands off again.
            worksheet.Setup(s => s.IsProtected).Returns(true);
            Assert.False(state.CanApplySelectionProperties);
            Assert.False(state.CanApplyLabels);
        }

        [Fact]
        public void FindReplaceCommandsFillTheResultsAndRemoveOnReplaceRemoves()
        {
            // The in-memory workbook only supplies locations for the mocked service to return.
            var memory = new MemoryWorkbookClient(Book, "Sheet1");
            Location At(int row) => memory.LocationManager.GetLocation(LocationHelper.GetLocationInfo(Book, new SheetInfo(sheetId, 1, "Sheet1"), new CellAddress(row, 0)), true);
            var element = FirstElementWithChildren(1);
            var tree = new List<ITreeItem> { new EntityIdentityTreeItem(element.Value.Name, 1, element.Value.Id) };
            var service = new Mock<IFindReplaceService>();
            var viewModel = new FindReplaceViewModel(Mock.Of<ITaskPaneContainerClient<FindReplaceViewModel>>(), service.Object, dialog.Object, workbook.Object, tree, null);
            viewModel.SelectedFindItems = viewModel.FindTree.ToList();

            service.Setup(s => s.FindAll(FindReplaceScope.Book, It.IsAny<IEnumerable<ReportElementIdentity>>())).Returns(new[] { At(2), At(3) });
            viewModel.FindAllCommand.Execute(viewModel.FindParameter);
            Assert.Equal(2, viewModel.Results.Rows.Count);
            Assert.False(viewModel.IsReplaceResult);

            viewModel.SelectedReplaceItems = viewModel.ReplaceTree.ToList();
            service.Setup(s => s.ReplaceAll(FindReplaceScope.Book, It.IsAny<IEnumerable<ReportElementIdentity>>(), It.IsAny<IEnumerable<ReportElementIdentity>>()))
                .Returns(new[] { new ReportPartReplaceResult(ReplaceResult.Success, At(2)), new ReportPartReplaceResult(ReplaceResult.MultipleElementsOfSameTypeNotAllowed, At(3)) });
            viewModel.ReplaceAllCommand.Execute(viewModel.ReplaceParameter);
            Assert.True(viewModel.IsReplaceResult);
            Assert.Equal(2, viewModel.Results.Rows.Count);
            dialog.Verify(d => d.ShowMessage(It.IsAny<string>()), Times.Never);

            // With remove-on-replace and no replace items, the command stays executable and calls
            // Remove, never Replace. NoMatchFound leads to the not-found message.
            viewModel.RemoveOnReplace = true;
            viewModel.SelectedReplaceItems = null;
            service.Setup(s => s.Remove(It.IsAny<IEnumerable<ReportElementIdentity>>())).Returns(ReplaceResult.NoMatchFound);
            Assert.True(viewModel.ReplaceCommand.CanExecute(viewModel.ReplaceParameter));
            viewModel.ReplaceCommand.Execute(viewModel.ReplaceParameter);
            service.Verify(s => s.Remove(It.IsAny<IEnumerable<ReportElementIdentity>>()));
            service.Verify(s => s.Replace(It.IsAny<IEnumerable<ReportElementIdentity>>(), It.IsAny<IEnumerable<ReportElementIdentity>>()), Times.Never);
            dialog.Verify(d => d.ShowMessage(Strings.FindReplaceElementNotFound));
        }

        [Fact]
        public void ManageGroupsListsTheGroupsAndRemovesThemOnlyWhenConfirmed()
        {
            var memory = new MemoryWorkbookClient(Book, "Sheet1");
            var documentManager = new DocumentManager();
            var instance = logOn.Service.GetInstances().Single();
            var parent = FirstElementWithChildren(2);
            var accounts = parent.Children.Where(c => c.Value is ReportElement).Take(2).Select(c => (ReportElementIdentity)c.Value.Id).ToArray();
            // A constant report date, so the run does not depend on today's date.
            var input = new ApplyActionInput { Instance = instance, ReportDate = new DateTime(2014, 6, 15) };
            // Rows 2 and 3 get one account each; both counts must match the two locations and two
            // accounts.
            input.Locations.AddRange(new[] { 2, 3 }.Select(r => LocationHelper.GetLocationInfo(Book, new SheetInfo(memory.ActiveSheet.GetSheetId(), 1, "Sheet1"), new CellAddress(r, 0))));
            input.TotalLocationCount = 2;
            foreach (var account in accounts)
            {
                input.EntityIdentityInfoList.Add(new EntityIdentityInfo { Identity = account, IsSelectable = true });
            }

            input.TotalCount = 2;
            // Creates the report parts at rows 2 and 3 that the group below refers to.
            new ApplyMultipleLocationAction(memory, documentManager, input, instance.DataAdapterId, ReplacePromptResponse.None).Execute();
            var document = documentManager.GetDocument(memory.GetDocumentId());
            var sheet = document.GetSheet(memory.ActiveSheet.GetSheetId());
            var definition = sheet.GetDefinition<ReportSheetDefinition>();
            Location At(int row) => memory.LocationManager.GetLocation(LocationHelper.GetLocationInfo(Book, sheet.Id, new CellAddress(row, 0)), true);
            var group = definition.AddGroup(document.GetDefinition<ReportDocumentDefinition>(), sheet, instance, (EntityIdentity)parent.Value.Id, accounts);
            group.AddPart(new PrimaryElementSet(new[] { accounts[0] }), definition.GetPart(At(2)));
            group.AddPart(new PrimaryElementSet(new[] { accounts[1] }), definition.GetPart(At(3)));

            // Points the workbook mock at the in-memory document, so the view model finds it in
            // the document manager.
            workbook.Setup(w => w.GetDocumentId()).Returns(memory.GetDocumentId());
            var creator = new ManageGroupsViewModelItemCreator(new ReportElementResultProvider(new DataSession(instance, logOn.Service)), Book, memory.LocationManager);
            var viewModel = new ManageGroupsViewModel(documentManager, workbook.Object, Mock.Of<ICommand>(), new ManageReportGroupsService(documentManager), creator, dialog.Object);

            viewModel.LoadItems();
            Assert.True(viewModel.HasReportGroups);
            var item = Assert.Single(viewModel.Items);
            Assert.Equal("Sheet1", item.SheetName);
            Assert.Equal(parent.Value.Name, item.PrimaryEntityName);

            // The dialog mock answers false unless set up, so this first remove is declined and
            // the group stays.
            viewModel.RemoveCommand.Execute(viewModel.Items.ToList());
            Assert.True(viewModel.HasReportGroups);

            dialog.Setup(d => d.GetOkCancelInput(It.IsAny<string>())).Returns(true);
            // Structure protection disables remove even when the user would confirm.
            workbook.Setup(w => w.IsStructureProtected).Returns(true);
            Assert.False(viewModel.RemoveCommand.CanExecute(viewModel.Items.ToList()));
            workbook.Setup(w => w.IsStructureProtected).Returns(false);
            viewModel.RemoveCommand.Execute(viewModel.Items.ToList());
            Assert.False(viewModel.HasReportGroups);
            Assert.Empty(definition.Groups);
            // Removing the group leaves each part with its own account.
            Assert.Equal(new[] { accounts[1] }, definition.GetPart(At(3)).Criteria.GetElementIdentities(instance));
        }

        /// <summary>
        /// In "Total {Account} now" the token runs from index 6 for 9 chars. A caret inside it (8)
        /// moves to cover 6,9. A selection 2,6 ends inside it, so it widens to 2,13.
        /// </summary>
        [Theory]
        [InlineData("Total {Account} now", 3, 0, true, 3, 0)]
        [InlineData("Total {Account} now", 8, 0, false, 6, 9)]
        [InlineData("Total {Account} now", 2, 6, false, 2, 13)]
        [InlineData("Total {Account} now", 6, 9, true, 6, 9)]
        public void TheCaretMayNotSplitALabelToken(string text, int start, int length, bool isValid, int validatedStart, int validatedLength)
        {
            var result = LabelExpressionValidator.ValidateInsertionPoint(text, start, length);

            Assert.Equal(isValid, result.IsValidInsertionPoint);
            Assert.Equal(validatedStart, result.ValidatedSelectionStart);
            Assert.Equal(validatedLength, result.ValidatedSelectionLength);
        }

        [Fact]
        public void ALabelExpressionNamingAnUnknownLabelIsRefused()
        {
            var instance = logOn.Service.GetInstances().Single();
            var dataSession = new DataSession(instance, logOn.Service);
            var criteria = Mock.Of<ICriteriaProvider>(c => c.UserDefaultCriteria == new ReportCriteria());
            var viewModel = new LabelDefinitionsViewModel(null, new ApplicationSession(logOn.Service), dataSession, criteria, dialog.Object, application.Object, selection.Object);
            var closed = false;
            viewModel.UserRequestedWindowClose += (s, e) => closed = true;

            Assert.NotEmpty(viewModel.LabelTypes);
            // Plain text without tokens is a valid label.
            viewModel.LabelExpressionText = "Total";
            Assert.NotNull(viewModel.CreateLabel());

            // An unknown token is refused with a message, and the window stays open.
            viewModel.LabelExpressionText = "Total {Bogus}";
            Assert.False(viewModel.Apply());
            dialog.Verify(d => d.ShowMessage(Strings.UnrecognizedLabelMessage));
            Assert.False(closed);
        }

        /// <summary>The update check of a host; the release expiry check is the product's own.</summary>
        private sealed class Updater : ApplicationUpdater
        {
            public Updater(IDialogClient dialogClient)
                : base(dialogClient)
            {
            }

            /// <summary>
            /// Left empty so nothing the updater triggers closes the test host.
            /// </summary>
            public override void CloseApplication()
            {
            }
        }

        private sealed class TestIdentity : Identity
        {
            private readonly string name;

            public TestIdentity(string name)
            {
                this.name = name;
            }

            /// <summary>
            /// Equal by name only; the hash code uses the same name, so the two agree.
            /// </summary>
            public override bool Equals(Identity other) => other is TestIdentity t && t.name == name;

            public override XElement ToXml() => new XElement("book", name);

            protected override int GetHashCodeInternal() => name.GetHashCode();
        }
    }
}
