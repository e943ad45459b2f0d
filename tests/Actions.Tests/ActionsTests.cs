/*
 * Runs the reporting actions against an in-memory workbook and a document manager, then checks the
 * document model they leave behind: applying elements to cells, row insertion, aligning elements
 * with locations, moving, inserting and replacing report parts, undoing a composite, and report
 * groups. The constructor logs on through the mock service and picks three sibling accounts and
 * one calendar element for the tests to place on cells. Most tests start with Apply, which turns
 * the workbook into a report and gives the active sheet an id. The Sheet, Definition, At and
 * ElementsAt helpers only resolve after that, and they re-read the model on each use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;
using Reporting.Tests;
using Xunit;

namespace Actions.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own session, workbook and
    /// document manager; building the workbook also replaces the global location manager.
    /// </summary>
    public class ActionsTests
    {
        /// <summary>
        /// The workbook's full name and the book part of every location info built here, so that
        /// selected cells and looked-up locations refer to the same workbook.
        /// </summary>
        private const string Book = "Book1.xlsx";
        private static readonly DateTime ReportDate = new DateTime(2014, 6, 15);

        private readonly DataInstance instance;
        private readonly DataSession session;
        private readonly ReportElementIdentity[] accounts;
        private readonly ReportElementIdentity year;
        private readonly ReportElementNode parent;
        /// <summary>
        /// Its first sheet, Sheet1, is the active one until a test reorders the list.
        /// </summary>
        private readonly MemoryWorkbookClient workbook = new MemoryWorkbookClient(Book, "Sheet1", "Sheet2");
        private readonly DocumentManager documentManager = new DocumentManager();

        public ActionsTests()
        {
            // Single throws unless the mock service exposes exactly one data instance.
            var logOn = new MockLogOn(MockLogOn.MockAdapterId, MockLogOn.ValidUser);
            instance = logOn.Service.GetInstances().Single();
            session = new DataSession(instance, logOn.Service);
            var elements = session.GetElements(GetElementsOption.MostCurrent);
            // The first report element under the first tree that has at least three report-element
            // children, so Take(3) below always yields three sibling accounts; First throws if
            // there is none.
            parent = elements.ElementTrees.First().Descendants.First(n => n.Value is ReportElement && n.Children.Count(c => c.Value is ReportElement) >= 3);
            accounts = parent.Children.Where(c => c.Value is ReportElement).Take(3).Select(c => (ReportElementIdentity)c.Value.Id).ToArray();
            // Single needs exactly one tree named "Time"; its first calendar descendant is an
            // element of another type than the accounts, and the replace cases below depend on
            // that.
            year = (ReportElementIdentity)elements.ElementTrees.Single(t => t.Value.Name == "Time").Descendants.First(n => n.Value is ReportCalendarElement).Value.Id;
        }

        /// <summary>
        /// Uses the active sheet's current id, which is Guid.Empty until an action sets it, so
        /// cells selected before the first apply carry an empty sheet id.
        /// </summary>
        private ILocationInfo Selected(int row, int column) =>
            LocationHelper.GetLocationInfo(Book, new SheetInfo(workbook.ActiveSheet.GetSheetId(), 1, "Sheet1"), new CellAddress(row, column));

        /// <summary>
        /// Builds one location per cell, in the order given, and marks every identity selectable;
        /// for two cells and two identities both totals are 2.
        /// </summary>
        private ApplyActionInput Input(IEnumerable<(int Row, int Column)> cells, params ReportElementIdentity[] identities)
        {
            var input = new ApplyActionInput { Instance = instance, ReportDate = ReportDate };
            input.Locations.AddRange(cells.Select(c => Selected(c.Row, c.Column)));
            input.TotalLocationCount = input.Locations.Count;
            foreach (var identity in identities)
            {
                input.EntityIdentityInfoList.Add(new EntityIdentityInfo { Identity = identity, IsSelectable = true });
            }

            input.TotalCount = identities.Length;
            return input;
        }

        /// <summary>
        /// The answer stands for the user's reply to the replace prompt that the action would
        /// otherwise show.
        /// </summary>
        private ActionResult Apply(ReplacePromptResponse answer, IEnumerable<(int, int)> cells, params ReportElementIdentity[] identities) =>
            new ApplyMultipleLocationAction(workbook, documentManager, Input(cells, identities), instance.DataAdapterId, answer).Execute();

        /// <summary>
        /// Valid only after an apply has set the document id and the active sheet's id; before
        /// that, GetDocument has nothing to find.
        /// </summary>
        private Sheet Sheet => documentManager.GetDocument(workbook.GetDocumentId()).GetSheet(workbook.ActiveSheet.GetSheetId());

        private ReportSheetDefinition Definition => Sheet.GetDefinition<ReportSheetDefinition>();

        private Location At(int row, int column) =>
            workbook.LocationManager.GetLocation(LocationHelper.GetLocationInfo(Book, Sheet.Id, new CellAddress(row, column)), true);

        /// <summary>
        /// Gives an empty sequence when the cell has no part or the part has no criteria, so a
        /// missing part compares as "no elements" instead of throwing.
        /// </summary>
        private IEnumerable<ReportElementIdentity> ElementsAt(int row, int column) =>
            Definition.GetPart(At(row, column))?.Criteria?.GetElementIdentities(instance) ?? Enumerable.Empty<ReportElementIdentity>();

        [Fact]
        public void ApplyingElementsMakesTheWorkbookAReportAndTheAnswerDecidesReplaceOrAppend()
        {
            var changes = new List<SheetChangedEventArgs>();
            // Each sheet change lands in the list, so Assert.Single below shows the two-cell apply
            // raises one notification, not one per cell.
            documentManager.SheetChanged += (s, e) => changes.Add(e);

            // Cells pair with identities in order: row 2 gets accounts[0] and row 3 gets
            // accounts[1].
            Assert.Equal(ActionResult.Success, Apply(ReplacePromptResponse.None, new[] { (2, 0), (3, 0) }, accounts[0], accounts[1]));

            Assert.True(workbook.IsReportingWorkbook);
            Assert.True(workbook.ActiveSheet.IsReportingSheet);
            Assert.Equal(new[] { accounts[0] }, ElementsAt(2, 0));
            Assert.Equal(new[] { accounts[1] }, ElementsAt(3, 0));
            Assert.Single(changes);

            // The prompt's Yes is Replace: an element of the same type gives way, one of another type stays.
            Apply(ReplacePromptResponse.None, new[] { (2, 0) }, year);
            Apply(ReplacePromptResponse.Yes, new[] { (2, 0) }, accounts[2]);
            // Both sides are sorted by string, since the test does not fix the order of elements
            // in the criteria; the result is year kept and accounts[0] replaced by accounts[2].
            Assert.Equal(new[] { year, accounts[2] }.OrderBy(i => i.ToString()), ElementsAt(2, 0).OrderBy(i => i.ToString()));

            // No is Append; Cancel changes nothing.
            Apply(ReplacePromptResponse.No, new[] { (3, 0) }, accounts[2]);
            Apply(ReplacePromptResponse.Cancel, new[] { (3, 0) }, accounts[0]);
            // Row 3 went from accounts[1] to accounts[1] and accounts[2] through No; Cancel left
            // it that way.
            Assert.Equal(new[] { accounts[1], accounts[2] }, ElementsAt(3, 0));
        }

        [Fact]
        public void ApplyingToAColumnInsertsARowWhenRowTwoHoldsAReport()
        {
            Apply(ReplacePromptResponse.None, new[] { (2, 0) }, accounts[0]);
            // Kept before the column apply so its location can be looked up again after rows have
            // moved.
            var rowPart = Definition.GetPart(At(2, 0));

            // The identity is not marked selectable here, unlike in Input.
            var action = new ApplySingleLocationAction(workbook, documentManager, Selected(0, 3),
                new[] { new EntityIdentityInfo { Identity = year } }, ReportDate, instance, ReplacePromptResponse.None);
            Assert.Equal(ActionResult.Success, action.Execute());

            Assert.Equal(new[] { year }, ElementsAt(0, 3));
            // Re-resolving the kept location info gives the part's current cell: the column apply
            // inserted a row at row 2, so the part moved from (2, 0) to (3, 0).
            var rowNow = workbook.LocationManager.GetLocation(rowPart.Location.LocationInfo);
            Assert.Equal(new CellAddress(3, 0), LocationHelper.GetCellAddress(rowNow));
        }

        [Fact]
        public void ApplyingRowElementsToASelectionRepeatsOneElementAndFitsTheRowsToSeveral()
        {
            var one = Input(new[] { (2, 0), (3, 0), (4, 0) }, accounts[0]);
            // One element for three locations: it is repeated, so TotalCount becomes 3 and all
            // three entries are accounts[0].
            one.AlignElementsAndLocations(Book);
            Assert.Equal(3, one.TotalCount);
            Assert.All(one.EntityIdentityInfoList, i => Assert.Equal(accounts[0], i.Identity));

            var fewer = Input(new[] { (5, 0), (2, 0), (3, 0), (4, 0) }, accounts[0], accounts[1]);
            fewer.AlignElementsAndLocations(Book);
            // Four locations but two elements: the locations are cut to two and come back ordered
            // by row, 2 and 3, with row 5 dropped.
            Assert.Equal(new[] { 2, 3 }, fewer.Locations.Select(l => LocationHelper.GetCellAddress(l).Row));

            var more = Input(new[] { (3, 0), (2, 0) }, accounts);
            more.AlignElementsAndLocations(Book);
            // Two locations but three elements: the locations are put in row order and extended to
            // rows 2, 3 and 4.
            Assert.Equal(new[] { 2, 3, 4 }, more.Locations.Select(l => LocationHelper.GetCellAddress(l).Row));

            // Cells are taken as selected.
            var cells = Input(new[] { (2, 2), (3, 2), (4, 2) }, accounts[0], accounts[1]);
            cells.AlignElementsAndLocations(Book);
            // Two elements against three cells in column 2 still leave the location count at 3.
            Assert.Equal(3, cells.TotalLocationCount);
        }

        [Fact]
        public void MovingAPartIsRevertedWithItsContent()
        {
            Apply(ReplacePromptResponse.None, new[] { (2, 0), (3, 0) }, accounts[0], accounts[1]);
            var document = documentManager.GetDocument(workbook.GetDocumentId());
            var label = new ReportLabel("Total", Enumerable.Empty<LabelDefinition>());
            var changes = new List<ReportDefinitionChangeType>();
            // The cast throws if a change arrives with another argument type.
            documentManager.SheetChanged += (s, e) => changes.Add(((ReportDefinitionChangedEventArgs)e).ChangeType);

            // The factory only collects the remove and the two inserts; nothing changes until the
            // action it creates runs.
            var factory = new InsertRemoveReportPartContentActionFactory(documentManager, document);
            factory.Remove(Sheet, At(2, 0));
            // The content is cloned before Execute, so row 5 gets an independent copy of the
            // accounts[0] part that the remove then takes away.
            factory.Insert(Sheet, At(5, 0), Definition.GetPart(At(2, 0)).Content.DeepClone());
            factory.Insert(Sheet, At(3, 0), label);
            var move = (ReversibleAction)factory.CreateAction();

            Assert.Equal(ActionResult.Success, move.Execute());
            Assert.Null(Definition.GetPart(At(2, 0)));
            Assert.Equal(new[] { accounts[0] }, ElementsAt(5, 0));
            Assert.Same(label, Definition.GetPart(At(3, 0)).Content);
            // Three queued steps raise one Added and then one Removed notification.
            Assert.Equal(new List<ReportDefinitionChangeType> { ReportDefinitionChangeType.Added, ReportDefinitionChangeType.Removed }, changes);

            // Revert restores row 2, puts accounts[1] back at row 3 in place of the label, and
            // clears row 5.
            Assert.Equal(ActionResult.Success, move.Revert());
            Assert.Equal(new[] { accounts[0] }, ElementsAt(2, 0));
            Assert.Equal(new[] { accounts[1] }, ElementsAt(3, 0));
            Assert.Null(Definition.GetPart(At(5, 0)));
        }

        [Fact]
        public void InsertingElementsKeepsTheMergedCriteriaApartFromWhatRevertRestores()
        {
            Apply(ReplacePromptResponse.None, new[] { (2, 0) }, accounts[0]);
            // The part at row 2 now holds accounts[0] and year.
            Apply(ReplacePromptResponse.None, new[] { (2, 0) }, year);
            var criteria = new ReportCriteria();
            criteria.AddElementSet(instance).AddElementIdentity(accounts[1]);
            var insert = new InsertElementsAction(criteria, Sheet, At(2, 0));

            Assert.Equal(ActionResult.Success, insert.Execute());
            var merged = Definition.GetPart(At(2, 0)).Criteria.GetElementSet(instance);
            // Disabling elements on the merged set must not affect what Revert restores: the
            // assertions below find year and accounts[0] still enabled and accounts[1] gone.
            merged.EnableElementIdentity(year, false);
            merged.EnableElementIdentity(accounts[0], false);

            Assert.Equal(ActionResult.Success, insert.Revert());
            var reverted = Definition.GetPart(At(2, 0)).Criteria.GetElementSet(instance);
            Assert.True(reverted.IsElementEnabled(year));
            Assert.True(reverted.IsElementEnabled(accounts[0]));
            Assert.False(reverted.Contains(accounts[1]));
        }

        [Fact]
        public void ReplacingElementsSkipsNullPartsInTheList()
        {
            Apply(ReplacePromptResponse.None, new[] { (2, 0) }, accounts[0]);
            var document = documentManager.GetDocument(workbook.GetDocumentId());
            // The null first entry is skipped and the one real part has accounts[0] replaced by
            // accounts[1].
            var replace = new ReplaceReportElementsAction(Book, documentManager, document, Sheet, new[] { null, Definition.GetPart(At(2, 0)) }, instance, new[] { accounts[0] }, new[] { accounts[1] });

            Assert.Equal(ActionResult.Success, replace.Execute());
            Assert.Equal(new[] { accounts[1] }, ElementsAt(2, 0));
        }

        [Fact]
        public void ReplacingElementsOnTwoSheetsNotifiesOnlyTheSheetWhereTheyWereReplaced()
        {
            Apply(ReplacePromptResponse.None, new[] { (2, 0) }, accounts[0]);
            // Taken while Sheet1 is active, so it keeps pointing at Sheet1 after the reorder.
            var first = At(2, 0);
            workbook.Sheets.Reverse(); // Sheet2 becomes the active sheet.
            // The helpers now resolve Sheet2, so year goes to its row 2 and At(2, 0) below is
            // Sheet2's cell.
            Apply(ReplacePromptResponse.None, new[] { (2, 0) }, year);
            var document = documentManager.GetDocument(workbook.GetDocumentId());
            var changes = new List<SheetChangedEventArgs>();
            documentManager.SheetChanged += (s, e) => changes.Add(e);

            var replace = new ReplaceReportElementsAction(documentManager, document, new[] { first, At(2, 0) }, instance, new[] { accounts[0] }, new[] { accounts[1] });

            Assert.Equal(ActionResult.Success, replace.Execute());
            // Only Sheet1's cell held accounts[0], so exactly one notification is raised and it
            // lists only that location.
            Assert.Equal(new[] { first }, ((ReportDefinitionChangedEventArgs)Assert.Single(changes)).Locations);
        }

        [Fact]
        public void RevertingACompositeUndoesItsActionsLastFirst()
        {
            Apply(ReplacePromptResponse.None, new[] { (2, 0) }, accounts[0]);
            var inserts = accounts.Skip(1).Select(account =>
            {
                var criteria = new ReportCriteria();
                criteria.AddElementSet(instance).AddElementIdentity(account);
                // Both inserts target the same part; Execute runs them in list order, adding
                // accounts[1] and then accounts[2].
                return (ReversibleAction)new InsertElementsAction(criteria, Sheet, At(2, 0));
            }).ToList();
            var composite = new CompositeAction(inserts);

            Assert.Equal(ActionResult.Success, composite.Execute());
            Assert.Equal(3, ElementsAt(2, 0).Count());

            // Each insert reverts to the criteria it found before running. Undoing the first
            // insert first would restore accounts[0] alone, and the second's undo would then bring
            // back accounts[0] and accounts[1]. Only reverting last-first leaves accounts[0]
            // alone.
            Assert.Equal(ActionResult.Success, composite.Revert());
            Assert.Equal(new[] { accounts[0] }, ElementsAt(2, 0));
        }

        [Fact]
        public void AGroupIsAppliedToOnlyWhenTheUserKeepsItAndBreakingItKeepsTheParts()
        {
            Apply(ReplacePromptResponse.None, new[] { (2, 0), (3, 0) }, accounts[0], accounts[1]);
            var document = documentManager.GetDocument(workbook.GetDocumentId());
            // A group under the parent element with the first two accounts; its parts are then
            // linked to rows 2 and 3.
            var group = Definition.AddGroup(document.GetDefinition<ReportDocumentDefinition>(), Sheet, instance, (EntityIdentity)parent.Value.Id, accounts.Take(2));
            group.AddPart(new PrimaryElementSet(new[] { accounts[0] }), Definition.GetPart(At(2, 0)));
            group.AddPart(new PrimaryElementSet(new[] { accounts[1] }), Definition.GetPart(At(3, 0)));

            var groupInfo = ReportGroupInfo.GetReportGroupInfo(document, At(3, 0));
            Assert.Same(group, groupInfo.Group);
            Assert.False(ReportGroupInfo.GetReportGroupInfo(document, At(4, 0)).HasReportGroup);
            // ApplyToGroup stays false until the user's answer to the break-group prompt is to
            // keep the group.
            Assert.False(groupInfo.ApplyToGroup);

            groupInfo.BreakGroupPromptResponse = BreakGroupPromptResponse.NoBreakGroup;
            Assert.True(groupInfo.ApplyToGroup);
            groupInfo.BreakGroupPromptResponse = BreakGroupPromptResponse.BreakGroup;
            Assert.False(groupInfo.ApplyToGroup);

            // Removing the group leaves its parts in place, as row 3 still holding accounts[1]
            // shows.
            Assert.Equal(ActionResult.Success, new RemoveReportGroupsAction(documentManager, document, new[] { groupInfo }).Execute());
            Assert.Empty(Definition.Groups);
            Assert.Equal(new[] { accounts[1] }, ElementsAt(3, 0));
        }

        [Fact]
        public void APartAddedToAGroupGetsTheCellPartsOfTheGroupsLastRow()
        {
            Apply(ReplacePromptResponse.None, new[] { (2, 0), (3, 0) }, accounts[0], accounts[1]);
            Apply(ReplacePromptResponse.None, new[] { (3, 2) }, year);
            // Row 3 is the group's last row and carries a cell part at column 2; row 4 lies below
            // the group.
            Apply(ReplacePromptResponse.None, new[] { (4, 2) }, accounts[0]);
            var document = documentManager.GetDocument(workbook.GetDocumentId());
            var group = Definition.AddGroup(document.GetDefinition<ReportDocumentDefinition>(), Sheet, instance, (EntityIdentity)parent.Value.Id, accounts.Take(2), new[] { accounts[2] });
            group.AddPart(new PrimaryElementSet(new[] { accounts[0] }), Definition.GetPart(At(2, 0)));
            group.AddPart(new PrimaryElementSet(new[] { accounts[1] }), Definition.GetPart(At(3, 0)));

            // Enabling the third element inserts its row at the group's last row, which moves down.
            var edit = new EditReportGroupElementsAction(document, (ISpreadsheetApplicationClient)new NullApplicationClient().GetTransparentProxy(), workbook, instance,
                new ReportElementResultProvider(session), ReportGroupInfo.GetReportGroupInfo(document, At(3, 0)), accounts, Enumerable.Empty<ReportElementIdentity>());

            Assert.Equal(ActionResult.Success, edit.Execute());
            // The new part for accounts[2] took row 3 and a copy of the year cell part came with
            // it.
            Assert.Equal(new[] { accounts[2] }, ElementsAt(3, 0));
            Assert.Equal(new[] { year }, ElementsAt(3, 2));
        }
    }
}
