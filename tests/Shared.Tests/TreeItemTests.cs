using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using Xunit;

namespace Shared.Tests
{
    public class TreeItemTests
    {
        private sealed class Node : ExtendedTreeItem<string, Node>
        {
            public Node(string name, int id, Node parent = null)
                : base(name, id, parent, name)
            {
                parent?.Children.Add(this);
            }
        }

        // A        D
        // ├ B (on) └ E
        // │ └ B1
        // └ C
        private static List<ITreeItem> Source()
        {
            var a = new Node("A", 1);
            var b = new Node("B", 2, a) { ToggleState = ToggleState.On, AllowOnlySingleSelection = true };
            new Node("B1", 3, b);
            new Node("C", 4, a) { AllowOnlySingleSelection = true };
            var d = new Node("D", 5);
            new Node("E", 6, d);
            return new List<ITreeItem> { a, d };
        }

        private static IEnumerable<TreeItem> Flatten(IEnumerable<TreeItem> items)
        {
            // Depth first, with each parent before its children; this is the order in which Index
            // is numbered.
            return items.SelectMany(i => new[] { i }.Concat(Flatten(i.Children)));
        }

        private static string Describe(TreeItem item)
        {
            // Index, name, parent, previous sibling, next sibling, checked, selected. A null
            // reference gives an empty field.
            return string.Join("|", item.Index, item.Name, item.Parent?.Name, item.PreviousSibling?.Name, item.NextSibling?.Name, item.IsChecked, item.IsSelected);
        }

        [Fact]
        public void BuildTree_CopiesTheSourceTreeWithItsStateAndTheSelection()
        {
            // The selection is matched by value, not by instance.
            BuildTreeResult result = new TreeHelper().BuildTree(Source(), new ITreeItem[] { new Node("C", 0), new Node("E", 0) });

            Assert.Equal(new[] { "A", "D" }, result.TreeItems.Select(i => i.Name));
            // Index runs across the whole tree rather than per level, so D is 4. B's
            // ToggleState.On shows as IsChecked. The top-level A and D are linked as siblings.
            Assert.Equal(
                new[]
                {
                    "0|A|||D|False|False", "1|B|A||C|True|False", "2|B1|B|||False|False",
                    "3|C|A|B||False|True", "4|D||A||False|False", "5|E|D|||False|True",
                },
                Flatten(result.TreeItems).Select(Describe));
            Assert.Equal(new[] { "C", "E" }, result.SelectedTreeItems.Select(i => i.Name));
            Assert.IsAssignableFrom<ITreeItem>(result.TreeItems[0].Value);
        }

        [Fact]
        public void BuildTreeIterative_BuildsTheSameTreeAsBuildTree()
        {
            var selected = new ITreeItem[] { new Node("B1", 0) };
            BuildTreeResult recursive = new TreeHelper().BuildTree(Source(), selected);
            BuildTreeResult iterative = new TreeHelper().BuildTreeIterative(Source(), selected);

            // The builds are compared field by field, including indices and sibling links.
            Assert.Equal(Flatten(recursive.TreeItems).Select(Describe), Flatten(iterative.TreeItems).Select(Describe));
            Assert.Equal(new[] { "B1" }, iterative.SelectedTreeItems.Select(i => i.Name));
            // The iterative build suspends notifications and must always resume them, or every
            // later tree stays silent.
            Assert.False(TreeItem.IsNotificationSuspended);
        }

        [Fact]
        public void BuildTreeIterative_KeepsLaterSiblingsUnderTheirParent_WhenAChildHasTheParentsName()
        {
            // A
            // ├ A
            // │ └ A1
            // └ C
            var a = new Node("A", 1);
            // C comes after a child with its parent's name and must still end up under the outer
            // A.
            var inner = new Node("A", 2, a);
            new Node("A1", 3, inner);
            new Node("C", 4, a);
            var source = new List<ITreeItem> { a };

            BuildTreeResult recursive = new TreeHelper().BuildTree(source);
            BuildTreeResult iterative = new TreeHelper().BuildTreeIterative(source);

            Assert.Equal(new[] { "A", "C" }, iterative.TreeItems[0].Children.Select(i => i.Name));
            Assert.Equal(Flatten(recursive.TreeItems).Select(Describe), Flatten(iterative.TreeItems).Select(Describe));
        }

        [Fact]
        public void CheckingASingleSelectionItem_UnchecksItsSiblingsAndReportsEachChange()
        {
            var helper = new TreeHelper();
            var changes = new List<string>();
            helper.TreeItemPropertyChanged += (s, e) => changes.Add(((TreeItem)s).Name + "." + e.PropertyName);
            List<TreeItem> items = Flatten(helper.BuildTree(Source()).TreeItems).ToList();
            TreeItem b = items.Single(i => i.Name == "B"), c = items.Single(i => i.Name == "C");

            c.IsChecked = true;

            Assert.False(b.IsChecked);
            // The sibling's uncheck is reported before the item's own check.
            Assert.Equal(new[] { "B.IsChecked", "C.IsChecked" }, changes);

            // Top-level items are siblings through their sibling links.
            TreeItem a = items.Single(i => i.Name == "A"), d = items.Single(i => i.Name == "D");
            a.AllowOnlySingleSelection = d.AllowOnlySingleSelection = true;
            a.IsChecked = true;
            // Checking D unchecks A, although they have no common parent.
            d.IsChecked = true;
            Assert.False(a.IsChecked);
        }

        [Fact]
        public void SuspendedNotifications_RaiseNoPropertyChangedUntilResumed()
        {
            var item = new TreeItem("A", null);
            var changes = new List<string>();
            item.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            // Suspension is static across all items, so resuming in finally keeps a failure from
            // silencing later tests.
            TreeItem.SuspendNotification();
            try
            {
                item.IsExpanded = true;
                item.IsSelected = true;
            }
            finally
            {
                TreeItem.ResumeNotification();
            }

            item.IsChecked = true;
            Assert.Equal(new[] { "IsChecked" }, changes);
            // Values still change while suspended. No event is raised for them on resume, only for
            // later changes.
            Assert.True(item.IsExpanded && item.IsSelected);
        }
    }
}
