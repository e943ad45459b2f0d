using System;
using System.Linq;
using System.Windows.Forms;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using Jalvono.MAX.Crossfire.DesignerControls;
using Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking;
using Jalvono.MAX.Crossfire.DesignerControls.ReviewersGuide;
using Jalvono.MAX.Crossfire.Presenters.ReviewersGuide;
using Syncfusion.Windows.Forms.Tools;
using Xunit;

namespace DesignerControls.Tests
{
    public class PaneTests
    {
        [Fact]
        public void ReviewResultsAreNestedUnderTheirParents_AndNoResultsShowTheDefaultNode()
        {
            var pane = new ExplorerPane();
            var section = new ExplorerItem { Key = Guid.NewGuid(), Label = "Section 1" };
            var table = new ExplorerItem { Key = Guid.NewGuid(), ParentKey = section.Key, Label = "Revenue" };
            var cell = new ExplorerItem { Key = Guid.NewGuid(), ParentKey = table.Key, Label = "100" };

            // The child comes first in the list, so nesting must not depend on input order.
            pane.SetReviewFilter(new IExplorerItem[] { cell, section, table });
            // All review results hang under one "Document" root.
            var root = pane.Tree.Nodes.Cast<TreeNode>().Single();
            Assert.Equal("Document", root.Text);
            var sectionNode = root.Nodes.Cast<TreeNode>().Single(n => n.Text == "Section 1");
            Assert.Equal("Revenue", sectionNode.Nodes.Cast<TreeNode>().Single().Text);
            Assert.Equal("100", sectionNode.Nodes[0].Nodes.Cast<TreeNode>().Single().Text);

            pane.SetReviewFilter(new IExplorerItem[0]);
            // An empty filter puts back the default node rather than leaving an empty "Document"
            // root.
            Assert.NotEqual("Document", pane.Tree.Nodes.Cast<TreeNode>().Single().Text);
        }

        [Fact]
        public void ReviewResultsWithAParentShowOnlyUnderIt()
        {
            var pane = new ExplorerPane();
            var section = new ExplorerItem { Key = Guid.NewGuid(), Label = "Section 1" };
            var table = new ExplorerItem { Key = Guid.NewGuid(), ParentKey = section.Key, Label = "Revenue" };

            pane.SetReviewFilter(new IExplorerItem[] { section, table });
            var root = pane.Tree.Nodes.Cast<TreeNode>().Single();
            // An item with a parent shows under that parent only, not also at the top level.
            Assert.Equal(new[] { "Section 1" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal("Revenue", root.Nodes[0].Nodes.Cast<TreeNode>().Single().Text);
        }

        [Fact]
        public void AddingAWorkbookAgainRebuildsItsNodeInsteadOfAddingAnother()
        {
            var links = new UCCrossfireLinks();
            var tree = links.Controls.OfType<TreeViewAdv>().Single();
            // Both calls build the same header (name, location and type), so the second counts as
            // the same workbook: its node is rebuilt with "Costs" only.
            links.AddToTree(Workbook("Sales"));
            links.AddToTree(Workbook("Costs"));

            var root = tree.Nodes.Cast<TreeNodeAdv>().Single();
            Assert.Equal("Book.xlsx", root.Text);
            Assert.Equal("Costs", root.Nodes.Cast<TreeNodeAdv>().Single().Text);
        }

        [Fact]
        public void APredefinedFilterNarrowsToTheSectionOnlyWhenOneIsNamed()
        {
            // With no section named, no filter is added and the package covers the whole document.
            var whole = WordControlsInteractionManager.CreatePredefinedFilterPackage(PredefinedFilterType.LinkedTable, string.Empty, string.Empty);
            Assert.Equal(PredefinedFilterType.LinkedTable, whole.PredefinedFilterType);
            Assert.Empty(whole.Filters);

            var section = WordControlsInteractionManager.CreatePredefinedFilterPackage(PredefinedFilterType.LinkedTable, "Notes", "7");
            var filter = Assert.Single(section.Filters);
            Assert.Equal(ReviewFilterField.Section, filter.FieldName);
            Assert.Equal(FilterOperatorType.Equals, filter.Operator);
            Assert.Equal("Notes", filter.FieldValue);
            // The section id rides on the package, not in a filter.
            Assert.Equal("7", section.SectionId);
        }

        private static CrossfireLinkTreeItem Workbook(string sheet)
        {
            var header = new LibraryObjectHeader { ObjectName = "Book.xlsx", ObjectRelativeLocation = "/tmp", MyObjectType = ObjectType.ExcelFile };
            var item = new CrossfireLinkTreeItem { DisplayName = header.ObjectName, MyHeader = header, MyType = CrossfireLinkTreeItem.NodeType.Root };
            item.MyChildren.Add(new CrossfireLinkTreeItem { DisplayName = sheet, MyType = CrossfireLinkTreeItem.NodeType.Parent });
            return item;
        }

        /// <summary>
        /// This subclass only exposes the designer's treeView1 field to the tests.
        /// </summary>
        private class ExplorerPane : ExplorerControl
        {
            public TreeView Tree => treeView1;
        }
    }
}
