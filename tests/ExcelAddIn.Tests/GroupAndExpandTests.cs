using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Spreadsheet;
using Xunit;

namespace ExcelAddIn.Tests
{
    /// <summary>
    /// Apply as a group (with the children, or the selected siblings only), Expand All and Expand
    /// to Leaf Level from the ribbon on a new workbook with the Mock adapter. Under Mono each of
    /// them stops at its WPF wait cursor after its checks; the test then does what runs under the
    /// cursor, as the elements pane's commands and the ribbon's view model do.
    /// </summary>
    [Collection("Excel")]
    public class GroupAndExpandTests : WorkbookTests
    {
        public GroupAndExpandTests(ExcelAddIn addIn) : base(addIn)
        {
        }

        [Fact]
        public void ApplyGroupAndChildrenMakesAGroupOfTheElementsChildren()
        {
            var actions = ApplyAsGroup("ApplyChildrenGroupButton", "Current Assets");
            actions.ApplyImmediateDescendantsAsGroup(Selected());

            Assert.Equal(new[] { "Bank Account", "CD", "Savings Account", "Other Account", "Accts Receivable", null }, ColumnA(3, 8));
            Assert.Equal(new[] { 3, 4, 5, 6, 7 }, GroupRows());
        }

        [Fact]
        public void ApplyGroupOnlyMakesAGroupOfTheSelectedSiblings()
        {
            var actions = ApplyAsGroup("ApplySelectionGroupButton", "CD", "Other Account");
            actions.ApplySiblingsAsGroup(Selected());

            Assert.Equal(new[] { "CD", "Other Account", null }, ColumnA(3, 5));
            Assert.Equal(new[] { 3, 4 }, GroupRows());
        }

        [Fact]
        public void ExpandAllAddsEveryDescendantRowOfTheSelectedRow()
        {
            Expand("ExpandAllButton", "RibbonViewModel.ExpandAll", HierarchyType.ExpandAll);

            Assert.Equal(new[] { "Assets", "Current Assets", "Bank Account", "CD", "Savings Account", "Other Account", "Swiss Bank", "Accts Receivable", null }, ColumnA(3, 11));
        }

        [Fact]
        public void ExpandToLeafLevelAddsOnlyTheLeafRowsBelowTheSelectedRow()
        {
            Expand("ExpandToLeafLevelButton", "RibbonViewModel.ExpandToLeafLevel", HierarchyType.ExpandToLeafLevel);

            Assert.Equal(new[] { "Assets", "Bank Account", "CD", "Savings Account", "Swiss Bank", "Accts Receivable", null }, ColumnA(3, 9));
        }

        /// <summary>
        /// Selects row 3 and the named elements in the pane and presses the group-apply control,
        /// which stops at its command's wait cursor; the pane's tree actions manager, which the
        /// command runs under that cursor.
        /// </summary>
        private ITreeActionsManager ApplyAsGroup(string id, params string[] names)
        {
            var pane = addIn.ElementsPane();
            addIn.Select("3:3");
            pane.SelectElements(names.Select(n => pane.Elements("Accounts").Single(i => i.Name == n)).ToArray());
            Assert.True(addIn.IsEnabled(id));

            Assert.Contains("WpfOverrideCursor", DesignSteps.Logged(() => Assert.Empty(addIn.Perform(id))));

            return (ITreeActionsManager)typeof(ReportElementsViewModel).GetField("treeActionsManager", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pane.ReportElementsViewModel);
        }

        /// <summary>The pane's selected elements, as its group commands pass them on.</summary>
        private IEnumerable<ITreeItem> Selected() => addIn.ElementsPane().ReportElementsViewModel.SelectedItems.Select(i => i.Value).Cast<ITreeItem>();

        /// <summary>
        /// Applies Assets to row 3, presses the expand control, which passes its checks and stops
        /// at the wait cursor in <paramref name="action"/>, and expands as the view model does there.
        /// </summary>
        private void Expand(string id, string action, HierarchyType type)
        {
            addIn.ApplyElements("3:3", "Accounts", "Assets");
            addIn.Select("3:3");
            Assert.True(addIn.IsEnabled(id));

            var logged = DesignSteps.Logged(() => Assert.Empty(addIn.Perform(id)));

            Assert.Contains("WpfOverrideCursor", logged);
            Assert.Contains(action + " ", logged);
            addIn.ExpandSelection(type);
            addIn.WaitForRefresh(AddIn.ApplicationViewModel.RefreshRunner);
        }

        private int[] GroupRows()
        {
            var workbookClient = addIn.Workbook();
            var sheet = AddIn.ApplicationViewModel.ApplicationSession.DocumentManager.GetDocument(workbookClient.GetDocumentId())
                .GetSheet(workbookClient.GetActiveWorksheetClient().GetSheetId()).GetDefinition<ReportSheetDefinition>();
            return sheet.Groups.Single().Parts.Select(p => LocationHelper.GetCellAddress(p.Location).Row).OrderBy(r => r).ToArray();
        }

        private object[] ColumnA(int first, int last) => Enumerable.Range(first, last - first + 1).Select(r => (object)Sheet.Cells[r, 1].Value).ToArray();
    }
}
