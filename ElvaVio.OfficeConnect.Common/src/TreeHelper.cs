/*
 * Converts a tree of ITreeItem source nodes into TreeItem display nodes, either recursively
 * (BuildTree through CreateItems and CreateItem) or with explicit stacks (BuildTreeIterative), and
 * both paths create each node through CreateSingleItem. That shared step hands out a pre-order
 * index through a ref counter, copies display state, marks nodes found in the selected set and
 * wires each node's PropertyChanged to TreeItemPropertyChanged. Both builders link siblings
 * through PreviousSibling and NextSibling and return the top-level nodes with the selected nodes
 * in a BuildTreeResult. FindTreeItem searches an already built tree depth first.
 */
namespace ElvaVio.OfficeConnect.Common
{
    using ElvaVio.Common;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// TreeHelper is used for generating Window forms Tree nodes from the TreeItems class.
    /// Useful methods are the GetTreeItemParent which finds that parent of a treenode,
    /// and the GetAllSelectedTreeItems which returns any item that has the isselected=yes.
    /// </summary>
    public class TreeHelper
    {
        /// <summary>
        /// Raised with the original TreeItem as sender whenever any node created by this instance
        /// raises PropertyChanged, so one subscription covers the whole tree.
        /// </summary>
        public event System.EventHandler<PropertyChangedEventArgs> TreeItemPropertyChanged;

        public BuildTreeResult BuildTree(IEnumerable<ITreeItem> treeItems)
        {
            return BuildTree(treeItems, null);
        }

        /// <summary>
        /// Recursive build whose indices follow pre-order: for A with children B (which has child
        /// C) and D, the counter gives A=0, B=1, C=2, D=3.
        /// </summary>
        public BuildTreeResult BuildTree(IEnumerable<ITreeItem> treeItems, IEnumerable<ITreeItem> selectedItems)
        {
            CommonTimingEventSource.Log.EventStarted(TimingEventType.EffortLogger, "TreeHelper");

            try
            {
                var index = 0;
                var selectedTreeItems = new List<TreeItem>();

                HashSet<ITreeItem> selectedTreeItemsHashSet = null;
                // The selection is copied into a HashSet so each node's membership check is a hash
                // lookup using the items' own Equals and GetHashCode; a null or empty selection
                // leaves the set null and nothing is marked.
                if (!selectedItems.IsNullOrEmpty())
                {
                    selectedTreeItemsHashSet = new HashSet<ITreeItem>(selectedItems);
                }

                // index starts at 0 and is advanced by reference through the whole recursion, so
                // indices are unique across all levels rather than per sibling list.
                ObservableCollection<TreeItem> items = this.CreateItems(treeItems, ref index, selectedTreeItems, selectedTreeItemsHashSet);
                return new BuildTreeResult(items, selectedTreeItems);
            }
            finally
            {
                CommonTimingEventSource.Log.EventCompleted(TimingEventType.EffortLogger, "TreeHelper");
            }
        }

        public BuildTreeResult BuildTreeIterative(IEnumerable<ITreeItem> sourceItems)
        {
            return this.BuildTreeIterative(sourceItems, null);
        }

        /// <summary>
        /// Walks each top-level source item depth first with a stack of pending source items, plus
        /// parallel stacks of open source parents and the destination nodes made from them; when a
        /// popped item's Parent is not the current parent, both ancestor stacks are unwound until
        /// they agree.
        /// </summary>
        public BuildTreeResult BuildTreeIterative(IEnumerable<ITreeItem> sourceItems, IEnumerable<ITreeItem> selectedItems)
        {
            CommonTimingEventSource.Log.EventStarted(TimingEventType.EffortLogger, "TreeHelper");
            BuildTreeResult returnValue = null;

            if (sourceItems.IsNullOrEmpty())
            {
                return new BuildTreeResult(new ObservableCollection<TreeItem>(), new Collection<TreeItem>());
            }

            var index = 0;
            var sourceCollectionIterator = sourceItems.GetEnumerator();
            var treeItemsSourceStack = new Stack<ITreeItem>();
            var treeItems = new Collection<TreeItem>();
            var selectedTreeItems = new List<TreeItem>();

            HashSet<ITreeItem> selectedTreeItemsHashSet = null;
            if (!selectedItems.IsNullOrEmpty())
            {
                selectedTreeItemsHashSet = new HashSet<ITreeItem>(selectedItems);
            }

            TreeItem previous = null;

            try
            {
                // Paired with ResumeNotification in the finally block so the suspension is lifted
                // even if building throws.
                TreeItem.SuspendNotification();

                TreeItem newestItem = null;
                while (sourceCollectionIterator.MoveNext())
                {
                    // These stacks start fresh for each top-level item since separate roots share
                    // no ancestors, while previous carries over so consecutive roots are linked as
                    // siblings.
                    var treeItemsDestinationStack = new Stack<TreeItem>();
                    var sourceParentsStack = new Stack<ITreeItem>();
                    TreeItem destinationParent = null;

                    ITreeItem sourceParent = null;
                    newestItem = null;

                    // push each top-level tree view item onto the stack of items to process
                    treeItemsSourceStack.Push(sourceCollectionIterator.Current);

                    // process nodes until the stack of items to process is empty
                    while (treeItemsSourceStack.Count > 0)
                    {
                        // take the news node from the queue of items to process
                        var sourceItem = treeItemsSourceStack.Pop();

                        // Find source parent
                        while (sourceParentsStack.Count > 0 && sourceItem.Parent != sourceParent)
                        {
                            // The last inserted is the correct parent
                            var lastParent = sourceParentsStack.Peek();
                            // Parents are compared by reference, so this relies on each child's
                            // Parent being the same instance that lists it in Children.
                            if (sourceItem.Parent == lastParent)
                            {
                                sourceParent = lastParent;
                                break;
                            }

                            sourceParent = sourceParentsStack.Pop();
                        }

                        // Find destination parent
                        while (treeItemsDestinationStack.Count > 0 &&
                            destinationParent.Value != sourceParent)
                        {
                            // Parents are matched by the source item each destination item was made
                            // from, so parents with the same name are told apart.
                            previous = null;
                            destinationParent = treeItemsDestinationStack.Peek();
                            if (destinationParent.Value == sourceParent)
                            {
                                // Returning to an ancestor after a deeper subtree, its last child
                                // so far becomes previous so the new item is linked after it.
                                // Tracing A(B(C), D): when D is popped, B is unwound from both
                                // stacks, A is matched, and previous becomes B, giving
                                // B.NextSibling = D.
                                previous = destinationParent.Children?.LastOrDefault();
                            }
                            else
                            {
                                destinationParent = treeItemsDestinationStack.Pop();
                            }
                        }

                        var destinationItem = this.CreateSingleItem(sourceItem, ref index, selectedTreeItems, selectedTreeItemsHashSet, destinationParent);

                        if (previous != null)
                        {
                            previous.NextSibling = destinationItem;
                            destinationItem.PreviousSibling = previous;
                        }

                        previous = destinationItem;

                        // Only the first item created in this pass, the top-level one, is kept
                        // here; its descendants are reached through Children.
                        newestItem = newestItem ?? destinationItem;

                        // A top-level item has no destination parent; it is added to treeItems
                        // below instead.
                        destinationParent?.Children.Add(destinationItem);

                        // A null Children gives a null count, which compares false, so such items
                        // are treated as leaves.
                        if (sourceItem.Children?.Count > 0)
                        {
                            // The children start a new sibling chain, and pushing them in reverse
                            // makes them pop in their original order, giving the same pre-order
                            // indices as BuildTree.
                            previous = null;
                            sourceParentsStack.Push(sourceItem);
                            treeItemsDestinationStack.Push(destinationItem);
                            sourceParent = sourceItem;
                            destinationParent = destinationItem;

                            for (int i = sourceItem.Children.Count - 1; i > -1; i--)
                            {
                                treeItemsSourceStack.Push(sourceItem.Children[i]);
                            }
                        }
                    }

                    if (newestItem != null)
                    {
                        // previous may now be the last descendant of this subtree; resetting it to
                        // the root makes the next root link to this one as its sibling.
                        previous = newestItem;
                        treeItems.Add(newestItem);
                    }
                }
            }
            finally
            {
                TreeItem.ResumeNotification();
                sourceCollectionIterator.Dispose();
                returnValue = new BuildTreeResult(new ObservableCollection<TreeItem>(treeItems), selectedTreeItems);

                CommonTimingEventSource.Log.EventCompleted(TimingEventType.EffortLogger, "TreeHelper");
            }

            return returnValue;
        }

        /// <summary>
        /// Depth-first pre-order search: each node is tested before its children and a whole
        /// subtree is searched before the next sibling, so the first match in that order is
        /// returned, or null when nothing matches.
        /// </summary>
        public static TreeItem FindTreeItem(IEnumerable<TreeItem> treeItems, System.Predicate<TreeItem> predicate)
        {
            if (treeItems == null)
            {
                throw new System.ArgumentNullException("treeItems");
            }

            if (predicate == null)
            {
                throw new System.ArgumentNullException("predicate");
            }

            return FindTreeItemInternal(treeItems, predicate);
        }

        private static TreeItem FindTreeItemInternal(IEnumerable<TreeItem> treeItems, System.Predicate<TreeItem> predicate)
        {
            foreach (TreeItem treeItem in treeItems)
            {
                TreeItem foundTreeItem = FindTreeItem(treeItem, predicate);

                if (foundTreeItem != null)
                {
                    return foundTreeItem;
                }
            }

            return null;
        }

        private static TreeItem FindTreeItem(TreeItem parent, System.Predicate<TreeItem> predicate)
        {
            if (predicate(parent))
            {
                return parent;
            }

            return TreeHelper.FindTreeItemInternal(parent.Children, predicate);
        }

        /// <summary>
        /// Creates one sibling list in order, linking each item to the one before and, when parent
        /// is given, adding it to parent.Children. A null list yields an empty collection, which
        /// ends the recursion at leaves.
        /// </summary>
        private ObservableCollection<TreeItem> CreateItems(
                                                IEnumerable<ITreeItem> treeItems,
                                                 ref int index,
                                                 ICollection<TreeItem> selectedTreeItems,
                                                 HashSet<ITreeItem> selectedItems = null,
                                                 TreeItem parent = null)
        {
            ObservableCollection<TreeItem> items = new ObservableCollection<TreeItem>();

            if (treeItems == null)
            {
                return items;
            }

            TreeItem previous = null;
            foreach (ITreeItem treeItem in treeItems)
            {
                TreeItem item = this.CreateItem(treeItem, ref index, selectedTreeItems, selectedItems, parent);
                if (previous != null)
                {
                    previous.NextSibling = item;
                    item.PreviousSibling = previous;
                }

                parent?.Children.Add(item);
                previous = item;
                items.Add(item);
            }

            return items;
        }

        private TreeItem CreateItem(
                                    ITreeItem item,
                                    ref int index,
                                    ICollection<TreeItem> selectedTreeItems,
                                    HashSet<ITreeItem> selectedItems,
                                    TreeItem parent = null)
        {
            // The node is created before its children so it takes the lower index; the children
            // are then attached to it.
            TreeItem treeItem = this.CreateSingleItem(item, ref index, selectedTreeItems, selectedItems, parent);
            this.CreateItems(item.Children, ref index, selectedTreeItems, selectedItems, treeItem);
            return treeItem;
        }

        private TreeItem CreateSingleItem(
                                    ITreeItem item,
                                    ref int index,
                                    ICollection<TreeItem> selectedTreeItems,
                                    HashSet<ITreeItem> selectedItems = null,
                                    TreeItem parent = null)
        {
            TreeItem treeItem = parent != null ?
                        new TreeItem(item.Name, item, index++, parent) :
                        new TreeItem(item.Name, item, index++);

            treeItem.Description = item.Description;
            treeItem.AllowOnlySingleSelection = item.AllowOnlySingleSelection;
            treeItem.IsSelectable = item.Selectable;
            treeItem.IsSelectableGroup = item.SelectableGroup;
            treeItem.IsExpanded = item.Expanded;
            // Only ToggleState.On counts as checked; every other state maps to false.
            treeItem.IsChecked = item.ToggleState == ToggleState.On;

            if (selectedItems?.Contains(item) == true)
            {
                treeItem.IsSelected = true;
                selectedTreeItems.Add(treeItem);
            }

            treeItem.PropertyChanged += new PropertyChangedEventHandler(this.Treeitem_PropertyChanged);

            return treeItem;
        }

        private void Treeitem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Raise event to notify changes in treeitems
            this.TreeItemPropertyChanged?.Invoke(sender, e);
        }
    }
}
