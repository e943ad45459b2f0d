using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Actions.Tests;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.Services.Validations.Apply;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;
using Reporting.Tests;
using Xunit;
using static Reporting.Tests.TestReport;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Services.Tests
{
    public class ServicesTests
    {
        [Fact]
        public async Task RefreshMapsTheAdaptersValuesAndResolvesLabelsIntoOneResultPerSheet()
        {
            var refresh = new ScenarioReport();
            var report = refresh.Report;
            var accountNodes = refresh.TwoAccounts();
            var accounts = accountNodes.Select(IdOf).ToArray();
            var years = refresh.Tree("Custom Calendar").Children.Take(2).Select(IdOf).ToArray();
            report.AddCriteria(2, 0, accounts[0]);
            report.AddCriteria(3, 0, accounts[1]);
            report.AddCriteria(0, 2, years[0]);
            report.AddCriteria(0, 3, years[1]);
            // Cell (3,3) gets year 0 from its own criteria, overriding column 3's year.
            report.AddCriteria(3, 3, years[0]);
            // A column of account names beside the values.
            report.SheetDefinition.AddPart(report.At(0, 4), new ReportLabel("{0}", new[] { accounts[0].ElementType.SupportedLabels.First() }));

            var result = await refresh.Service().GetReportResult(new ReportScope { SheetIds = new[] { report.Sheet.Id } }, CancellationToken.None);

            Assert.True(result.Succeeded);
            var sheet = result.SheetResults.Single();
            Assert.Equal(report.Sheet.Id, sheet.SheetId);
            // ToDictionary throws if two results share an address, so this also checks that each
            // cell has one result.
            var cells = sheet.CellResults.ToDictionary(c => c.CellAddress);
            Assert.NotEqual(cells[new CellAddress(2, 2)].DecimalValue, cells[new CellAddress(2, 3)].DecimalValue);
            // The cell's own year wins over its column's.
            Assert.Equal(cells[new CellAddress(3, 2)].DecimalValue, cells[new CellAddress(3, 3)].DecimalValue);
            var label = cells[new CellAddress(3, 4)];
            Assert.True(label.IsLabel);
            Assert.Equal("'" + accountNodes[1].Value.Name, label.StringValue);
            // The bounds cover the value and label cells only (rows 2 to 3, columns 2 to 4); the
            // criteria cells in row 0 and column 0 lie outside.
            Assert.Equal((2, 2, 3, 4), (sheet.MinRow, sheet.MinColumn, sheet.MaxRow, sheet.MaxColumn));
        }

        [Fact]
        public async Task ARefreshWithoutAScopeMapsTheValuesAndResolvesTheLabels()
        {
            var refresh = new ScenarioReport();
            var report = refresh.Report;
            var account = refresh.Tree("Accounts").Descendants.First(n => n.Children.Any()).FirstChild;
            report.AddCriteria(2, 0, IdOf(account));
            report.AddCriteria(0, 2, IdOf(refresh.Tree("Custom Calendar").FirstChild));
            report.SheetDefinition.AddPart(report.At(0, 4), new ReportLabel("{0}", new[] { IdOf(account).ElementType.SupportedLabels.First() }));

            // A null scope refreshes the whole document, through the overload without a
            // cancellation token.
            var result = await refresh.Service().GetReportResult(null);

            Assert.True(result.Succeeded);
            var cells = result.SheetResults.Single().CellResults.ToDictionary(c => c.CellAddress);
            Assert.True(cells.ContainsKey(new CellAddress(2, 2)));
            // The label column resolves against row 2's account.
            Assert.Equal("'" + account.Value.Name, cells[new CellAddress(2, 4)].StringValue);
        }

        [Fact]
        public async Task ACellLabelBetweenARowAndAColumnOfItsTypeShowsTheColumnsElementOnly()
        {
            var refresh = new ScenarioReport();
            var report = refresh.Report;
            var accountNodes = refresh.TwoAccounts();
            var accounts = accountNodes.Select(IdOf).ToArray();
            report.AddCriteria(2, 0, accounts[0]);
            // Both rows carry accounts[0] and the column carries accounts[1], so the label's
            // result shows which one wins.
            report.AddCriteria(3, 0, accounts[0]);
            report.AddCriteria(0, 2, accounts[1]);
            // The label sits where row 2 and column 2 cross; row 3 keeps a value cell in the report.
            report.SheetDefinition.AddPart(report.At(2, 2), new ReportLabel("{0}", new[] { accounts[0].ElementType.SupportedLabels.First() }));

            var result = await refresh.Service().GetReportResult(new ReportScope { SheetIds = new[] { report.Sheet.Id } }, CancellationToken.None);

            var label = result.SheetResults.Single().CellResults.Single(c => c.CellAddress.Equals(new CellAddress(2, 2)));
            // The label at the crossing names the column's account, not the row's.
            Assert.Equal("'" + accountNodes[1].Value.Name, label.StringValue);
        }

        [Fact]
        public void ClearDataWritesTheReplacementOverValueCellsOnlyAndClearsTheCellsOfRemovedLocations()
        {
            var report = TwoRowsByTwoColumnsReport();
            // Row 4 holds a label, so its crossings with columns 2 and 3 are not value cells and
            // must not be cleared.
            report.SheetDefinition.AddPart(report.At(4, 0), new ReportLabel("Total", Enumerable.Empty<ElvaVio.Reporting.Common.LabelDefinition>()));
            var presentation = new RecordingPresentationService();
            var locations = new RecordingUpdateLocationsService();
            // "n/a" is the text written over every cleared value cell.
            var clearing = new ReportValueClearingService(Book, presentation, locations, new ReportCellProvider(), report.Document, "n/a");

            clearing.Clear();

            // Clearing the whole book first updates the book's locations.
            Assert.Equal(new[] { Book }, locations.UpdatedBooks);
            var cleared = presentation.Results.Single();
            Assert.Equal(report.Sheet.Id, cleared.SheetId);
            // Sorted by row, then by column.
            Assert.Equal(new[] { new CellAddress(2, 2), new CellAddress(2, 3), new CellAddress(3, 2), new CellAddress(3, 3) }, cleared.CellResults.Select(c => c.CellAddress).OrderBy(a => a));
            Assert.All(cleared.CellResults, c => Assert.Equal("n/a", c.StringValue));

            presentation.Results.Clear();
            // Clearing only row 3's location clears its crossings with both columns.
            clearing.Clear(report.Sheet, new[] { report.At(3, 0) });

            Assert.Equal(new[] { new CellAddress(3, 2), new CellAddress(3, 3) }, presentation.Results.Single().CellResults.Select(c => c.CellAddress).OrderBy(a => a));
        }

        [Fact]
        public void ClearingARowAlsoClearsItsCellWithAPartOfItsOwn()
        {
            var report = TwoRowsByTwoColumnsReport();
            // Cell (3,3) gets a part of its own with no elements, and is still cleared together
            // with its row.
            report.AddCriteria(3, 3);
            var presentation = new RecordingPresentationService();
            var clearing = new ReportValueClearingService(Book, presentation, new RecordingUpdateLocationsService(), new ReportCellProvider(), report.Document, "n/a");

            clearing.Clear(report.Sheet, new[] { report.At(3, 0) });

            Assert.Equal(new[] { new CellAddress(3, 2), new CellAddress(3, 3) }, presentation.Results.Single().CellResults.Select(c => c.CellAddress).OrderBy(a => a));
        }

        [Fact]
        public void SelectionRulesRunUntilTheFirstRefusalAndAnEmptyRuleSetIsAnError()
        {
            var sheetId = Guid.NewGuid();
            // Row locations in column 0 of a sheet that no document holds.
            ILocationInfo[] Rows(params int[] rows) => rows.Select(r => LocationHelper.GetLocationInfo(Book, sheetId, new CellAddress(r, 0))).ToArray();
            var contiguous = new ContiguousLocationsRule(Rows(2, 3), false);
            var gap = new ContiguousLocationsRule(Rows(2, 3, 5), false);
            // Five elements applied to rows 2 and 3 run on down to row 6.
            var pastLastRow = new RowOrColumnLimitsExceededRule(Rows(2, 3), false, 5, 3, 1, 5, 5);
            // This differs from pastLastRow only in its sixth argument, 6 instead of 5, and that
            // is enough for it to pass.
            var withinSheet = new RowOrColumnLimitsExceededRule(Rows(2, 3), false, 5, 3, 1, 6, 5);

            Assert.True(new IBusinessRule[] { contiguous, withinSheet }.Run().IsValid);

            // pastLastRow refuses first, so gap never runs and its message is not the one
            // returned.
            var refused = new IBusinessRule[] { contiguous, pastLastRow, gap }.Run();
            Assert.False(refused.IsValid);
            Assert.Equal(Strings.ApplyLimitedBySheetLimitsMessage, refused.ErrorMessage);
            // Run on its own, the gap rule gives its own message.
            Assert.Equal("Selected report elements could not be modified.", new IBusinessRule[] { gap }.Run().ErrorMessage);

            // An empty rule set throws instead of counting as valid.
            Assert.Throws<ArgumentException>(() => new IBusinessRule[0].Run());
        }

        [Fact]
        public void OnlyAnErrorOfTheWholeSheetFailsASheetResult()
        {
            var sheetId = Guid.NewGuid();
            var sheet = new SheetResult(sheetId);

            // An error tied to a cell is kept but does not fail the sheet.
            sheet.AddMessage(new ReportMessage("Bad cell", ResultMessageType.Error, sheetId, 2, 2));
            Assert.True(sheet.Success);

            // Only an error for the whole sheet fails it; both messages remain.
            sheet.AddMessage(new ReportMessage(new ResultMessage("Bad sheet", ResultMessageType.Error), sheetId));
            Assert.False(sheet.Success);
            Assert.Equal(2, sheet.Messages.Count());
        }

        [Fact]
        public void APartialScopeFollowsTheAddedAndRemovedPartsAndAWholeScopeStays()
        {
            var sheetId = Guid.NewGuid();
            var rows = new ReportScope { SheetIds = new[] { sheetId }, Rows = new[] { 4, 5, 6 } };

            // (7,0) adds row 7, (4,2) is a cell in row 4, which is already in scope, and (5,0)
            // removes row 5, so the rows become 4, 6, 7.
            var updated = ReportScopeHelper.UpdateScope(rows, new[] { new CellAddress(7, 0), new CellAddress(4, 2) }, new[] { new CellAddress(5, 0) });

            Assert.Equal(new[] { 4, 6, 7 }, updated.Rows);
            Assert.Null(updated.Columns);
            Assert.Equal(new[] { sheetId }, updated.SheetIds);

            var columns = new ReportScope { SheetIds = new[] { sheetId }, Columns = new[] { 2 } };
            // A column scope works the same way: column 3 is added and column 2 removed.
            Assert.Equal(new[] { 3 }, ReportScopeHelper.UpdateScope(columns, new[] { new CellAddress(0, 3) }, new[] { new CellAddress(0, 2) }).Columns);

            var whole = new ReportScope();
            // A scope with no rows or columns already covers everything and comes back as the same
            // instance.
            Assert.Same(whole, ReportScopeHelper.UpdateScope(whole, new[] { new CellAddress(7, 0) }, null));
        }

        [Fact]
        public async Task UpdateElementsRunsOneRequestPerWorkbookAtATime()
        {
            var logOn = new MockLogOn(MockLogOn.GeneratedDataAdapterId, MockLogOn.ValidUser);
            var session = new DataSession(logOn.Service.GetInstances().Single(), logOn.Service);
            var workbook = new WorkbookIdentity(Book);
            var service = new GetElementsService();
            // The adapter's fetch waits until the test lets it go on.
            var fetching = new ManualResetEventSlim();
            // The handler blocks whichever thread fetches, so GetElements must return before
            // fetching finishes or the test would hang here.
            session.GetElementsStarted += (s, e) => fetching.Wait();

            var first = service.GetElements(workbook, session);
            // A second request for the same workbook while one is running gets the running task,
            // even with a different option.
            var second = service.GetElements(workbook, session, GetElementsOption.LastRetrieved);

            Assert.Same(first, second);
            Assert.True(service.IsGettingElements(workbook));
            fetching.Set();
            Assert.NotEmpty((await first).ElementTrees);
            // Once the task has finished, the workbook no longer counts as being fetched.
            Assert.False(service.IsGettingElements(workbook));
        }

        /// <summary>
        /// A logged-on mock session with its elements, and a report on Sheet1 of Book whose
        /// criteria are the first scenario.
        /// </summary>
        /// <summary>A report with rows 2 and 3 and columns 2 and 3 on a logged-on session's instance.</summary>
        private static TestReport TwoRowsByTwoColumnsReport()
        {
            var logOn = new MockLogOn(MockLogOn.GeneratedDataAdapterId, MockLogOn.ValidUser);
            var report = new TestReport(logOn.Service.GetInstances().Single(), new DateTime(2014, 6, 15));
            report.AddCriteria(2, 0);
            report.AddCriteria(3, 0);
            report.AddCriteria(0, 2);
            report.AddCriteria(0, 3);
            return report;
        }

        /// <summary>
        /// Each instance logs on afresh and builds its own report, so the tests share no session.
        /// </summary>
        private sealed class ScenarioReport
        {
            private readonly DataSession session;
            private readonly ReportElementResult elements;
            private readonly MemoryWorkbookClient workbook;

            public ScenarioReport()
            {
                var logOn = new MockLogOn(MockLogOn.GeneratedDataAdapterId, MockLogOn.ValidUser);
                var instance = logOn.Service.GetInstances().Single();
                session = new DataSession(instance, logOn.Service);
                elements = session.GetElements(GetElementsOption.MostCurrent);
                // Made before the report, so that the report's location manager is the current one.
                workbook = new MemoryWorkbookClient(Book, "Sheet1");
                Report = new TestReport(instance, new DateTime(2014, 6, 15));
                Report.Definition.Criteria = Report.Criteria(IdOf(Tree("Scenarios").FirstChild));
                Report.Definition.IsCriteriaEnabled = true;
            }

            public TestReport Report { get; }

            public ReportElementNode Tree(string name) => elements.ElementTrees.Single(t => t.Value.Name == name);

            /// <summary>The first two children of the first account with two or more.</summary>
            public ReportElementNode[] TwoAccounts() => Tree("Accounts").Descendants.First(n => n.Children.Count() >= 2).Children.Take(2).ToArray();

            /// <summary>
            /// A new service on each call; the label refresh takes the current time when it is
            /// built.
            /// </summary>
            public ReportResultService Service() => new ReportResultService(Book, session, Report.Document, new LabelRefreshService(session, Report.Document, workbook, DateTime.Now));
        }

        private sealed class WorkbookIdentity : Identity
        {
            private readonly string name;

            public WorkbookIdentity(string name)
            {
                this.name = name;
            }

            /// <summary>
            /// Equality by name alone, so two identities of the same book count as one workbook in
            /// GetElementsService; the hash code follows the same name.
            /// </summary>
            public override bool Equals(Identity other) => other is WorkbookIdentity workbook && workbook.name == this.name;

            protected override int GetHashCodeInternal() => this.name.GetHashCode();

            public override XElement ToXml() => new XElement("workbook", this.name);
        }

        private sealed class RecordingPresentationService : IReportPresentationService
        {
            public List<SheetResult> Results { get; } = new List<SheetResult>();

            public void Update(SheetResult sheetRefreshResult) => Results.Add(sheetRefreshResult);

            /// <summary>
            /// Both overloads record the result and ignore the worksheet client and the token.
            /// </summary>
            public void Update(SheetResult sheetRefreshResult, IWorksheetClient worksheetClient, CancellationToken cancellationToken) => Results.Add(sheetRefreshResult);
        }

        private sealed class RecordingUpdateLocationsService : IUpdateLocationsService
        {
            public List<string> UpdatedBooks { get; } = new List<string>();

            public void Update(string bookName, bool deletePartsWithoutLocation) => UpdatedBooks.Add(bookName);

            public void Update(string bookName, Sheet sheet, bool deletePartsWithoutLocation) => UpdatedBooks.Add(bookName);

            /// <summary>
            /// The location-cache members are never expected here and throw if called.
            /// </summary>
            public LocationCacheCollection UpdateAndGetLocationCaches(string bookName, bool deletePartsWithoutLocation) => throw new NotSupportedException();

            public ILocationCache UpdateAndGetLocationCache(string bookName, Sheet sheet, bool deletePartsWithoutLocation) => throw new NotSupportedException();
        }
    }
}
