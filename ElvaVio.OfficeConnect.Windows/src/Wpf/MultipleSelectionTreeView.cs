namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;

    /// <summary>
    /// Tree view of <see cref="TreeItem"/>s that keeps a set of selected items (Ctrl or Shift with a
    /// click adds to it when the enclosing search tree allows multiple selection), and filters,
    /// checks and expands whole subtrees.
    /// </summary>
    public class MultipleSelectionTreeView : TreeView
    {
        /// <summary>
        /// Raised before a change of the tree's selected item is taken into the selected items; a
        /// handler that marks it handled keeps the selected items as they are.
        /// </summary>
        public static readonly RoutedEvent PreviewSelectedItemChangedEvent =
            EventManager.RegisterRoutedEvent(
                "PreviewSelectedItemChanged",
                RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<object>),
                typeof(MultipleSelectionTreeView));

        private string filterText = string.Empty;
        private bool checkedOnly;

        public ObservableHashSet<TreeItem> SelectedItems { get; } = new ObservableHashSet<TreeItem>();

        private IEnumerable<TreeItem> RootItems => (this.ItemsSource ?? this.Items).OfType<TreeItem>();

        /// <summary>
        /// Makes the given items the selection.
        /// </summary>
        public void SelectItems(IEnumerable<TreeItem> items)
        {
            this.ClearSelection();
            foreach (var item in items)
            {
                this.AddToSelection(item);
            }
        }

        /// <summary>
        /// Makes the given item the only selected item.
        /// </summary>
        public void SelectItem(TreeItem item)
        {
            this.SelectItems(new[] { item });
        }

        /// <summary>
        /// Expands the item's ancestors and scrolls the item into view; returns its container, or
        /// null when none could be made.
        /// </summary>
        public TreeViewItem BringItemToView(TreeItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            var path = new Stack<TreeItem>();
            for (var current = item; current != null; current = current.Parent)
            {
                path.Push(current);
            }

            ItemsControl parent = this;
            TreeViewItem container = null;
            while (path.Count > 0)
            {
                var current = path.Pop();
                parent.UpdateLayout();
                container = parent.ItemContainerGenerator.ContainerFromItem(current) as TreeViewItem;
                if (container == null)
                {
                    return null;
                }

                if (path.Count > 0)
                {
                    current.IsExpanded = true;
                    container.IsExpanded = true;
                }

                parent = container;
            }

            container.BringIntoView();
            return container;
        }

        /// <summary>
        /// Shows only the items whose name contains the text (ignoring case), with their ancestors,
        /// which are expanded; an empty text shows all items again.
        /// </summary>
        public void Filter(string text)
        {
            this.filterText = text ?? string.Empty;
            this.ApplyFilter();
        }

        /// <summary>
        /// With true, shows only the checked items and their ancestors.
        /// </summary>
        public void Filter(bool showCheckedOnly)
        {
            this.checkedOnly = showCheckedOnly;
            this.ApplyFilter();
        }

        /// <summary>
        /// Checks or unchecks the selectable items among the given items and all their descendants.
        /// </summary>
        public void ChangeTreeCheckedState(IEnumerable<TreeItem> items, bool isChecked)
        {
            foreach (var item in items ?? Enumerable.Empty<TreeItem>())
            {
                SetChecked(item, isChecked);
                this.ChangeDescendantsCheckedState(item, isChecked, -1);
            }
        }

        /// <summary>
        /// Checks or unchecks the selectable descendants of the item down to the given depth
        /// (1 = the children only; a negative depth = all levels).
        /// </summary>
        public void ChangeDescendantsCheckedState(TreeItem item, bool isChecked, int depth)
        {
            if (item == null || depth == 0)
            {
                return;
            }

            foreach (var child in item.Children)
            {
                SetChecked(child, isChecked);
                this.ChangeDescendantsCheckedState(child, isChecked, depth - 1);
            }
        }

        /// <summary>
        /// Expands or collapses the item and all its descendants.
        /// </summary>
        public void ChangeSubtreeExpandedState(TreeItem item, bool isExpanded)
        {
            if (item == null)
            {
                return;
            }

            item.IsExpanded = isExpanded;
            foreach (var child in item.Children)
            {
                this.ChangeSubtreeExpandedState(child, isExpanded);
            }
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            var preview = new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, PreviewSelectedItemChangedEvent);
            this.RaiseEvent(preview);
            if (!preview.Handled && e.NewValue is TreeItem item)
            {
                // The search tree unselects the clicked item when it is already the tree's
                // selected item, so a click on it arrives here again: Ctrl then takes it out of
                // the selection, Shift keeps it in, and a plain click makes it the only one.
                var multiple = this.FindVisualAncestor<MultipleSelectionSearchTree>()?.AllowMultipleSelection ?? false;
                var modifiers = multiple ? Keyboard.Modifiers : ModifierKeys.None;
                if ((modifiers & ModifierKeys.Control) != 0 && this.SelectedItems.Contains(item))
                {
                    item.IsSelected = false;
                    this.SelectedItems.Remove(item);
                }
                else
                {
                    if ((modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == 0)
                    {
                        this.ClearSelection();
                    }

                    this.AddToSelection(item);
                }
            }

            base.OnSelectedItemChanged(e);
        }

        private static void SetChecked(TreeItem item, bool isChecked)
        {
            if (item.IsSelectable)
            {
                item.IsChecked = isChecked;
            }
        }

        private void AddToSelection(TreeItem item)
        {
            if (item != null && this.SelectedItems.Add(item))
            {
                item.IsSelected = true;
            }
        }

        private void ClearSelection()
        {
            foreach (var item in this.SelectedItems)
            {
                item.IsSelected = false;
            }

            this.SelectedItems.Clear();
        }

        private void ApplyFilter()
        {
            foreach (var item in this.RootItems)
            {
                this.ApplyFilter(item);
            }
        }

        /// <summary>
        /// Returns whether the item or any descendant passes the filter; the item stays visible if
        /// so, and is expanded when only a descendant passes.
        /// </summary>
        private bool ApplyFilter(TreeItem item)
        {
            var descendantMatches = false;
            foreach (var child in item.Children)
            {
                descendantMatches |= this.ApplyFilter(child);
            }

            var isFiltered = this.filterText.Length > 0 || this.checkedOnly;
            var matches = (this.filterText.Length == 0 || (item.Name ?? string.Empty).IndexOf(this.filterText, StringComparison.CurrentCultureIgnoreCase) >= 0)
                && (!this.checkedOnly || item.IsChecked);

            item.IsVisible = matches || descendantMatches;
            if (isFiltered && descendantMatches)
            {
                item.IsExpanded = true;
            }

            return item.IsVisible;
        }
    }
}
