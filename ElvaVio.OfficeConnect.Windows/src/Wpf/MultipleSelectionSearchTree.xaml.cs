namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    /// <summary>
    /// A control that contains a search box and a panel for displaying a hierachy of items of type <see cref="TreeItem"/>
    /// in a checkbox multiple selection tree
    /// </summary>
    public partial class MultipleSelectionSearchTree : UserControl
    {
        /// <summary>
        /// The key for the resource that defines the context menu item used for this control is a string literal in the XAML.  Use this string constant elsewhere.
        /// </summary>
        private const string TreeViewItemContextMenuResourceKey = "TreeViewItemContextMenu";

        /// <summary>
        /// Indicates whether a drag operation is currently in progress.
        /// </summary>
        private bool isDragging;

        /// <summary>
        /// The position where the left mouse button was initially pressed.
        /// </summary>
        private Point startDraggingPosition;

        /// <summary>
        /// The element that received the last mouse or keyboard input.
        /// </summary>
        private DependencyObject lastItemClicked;

        #region dependency properties

        /// <summary>
        /// Behind property HideContextMenu.
        /// </summary>
        private static readonly DependencyProperty hideContextMenuProperty =
            DependencyProperty.Register(
                "HideContextMenu",
                typeof(bool),
                typeof(MultipleSelectionSearchTree),
                new PropertyMetadata(false));

        /// <summary>
        /// Behind property ShowCheckBoxes.
        /// </summary>
        private static readonly DependencyProperty showCheckBoxesProperty =
            DependencyProperty.Register(
                "ShowCheckBoxes",
                typeof(bool),
                typeof(MultipleSelectionSearchTree),
                new PropertyMetadata(false));

        /// <summary>
        /// Behind property SearchWatermark.
        /// </summary>
        private static readonly DependencyProperty searchWatermarkProperty =
            System.Windows.DependencyProperty.Register(
                "SearchWatermark",
                typeof(string),
                typeof(MultipleSelectionSearchTree),
                new PropertyMetadata(Strings.SearchTextBoxWatermarkText));

        /// <summary>
        /// Behind property SearchText.
        /// </summary>
        private static readonly DependencyProperty searchTextProperty =
            DependencyProperty.Register(
                "SearchText",
                typeof(string),
                typeof(MultipleSelectionSearchTree),
                new PropertyMetadata(string.Empty, SearchChanged));

        /// <summary>
        /// Behind property AllowMultipleSelection.
        /// </summary>
        private static readonly DependencyProperty allowMultipleSelectionProperty =
            DependencyProperty.Register(
                "AllowMultipleSelection",
                typeof(bool),
                typeof(MultipleSelectionSearchTree),
                new PropertyMetadata(false));

        /// <summary>
        /// Behind property AllowSelectAndClearAll.
        /// </summary>
        private static readonly DependencyProperty allowSelectAndClearAllProperty =
            DependencyProperty.Register(
                "AllowSelectAndClearAll",
                typeof(bool),
                typeof(MultipleSelectionSearchTree),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Behind property TopCustomContextMenuItems.
        /// </summary>
        private static readonly DependencyProperty topCustomContextMenuItemsProperty =
                DependencyProperty.Register(
                    "TopCustomContextMenuItems",
                    typeof(IList),
                    typeof(MultipleSelectionSearchTree),
                    new PropertyMetadata(null));

        /// <summary>
        /// Behind property BottomCustomContextMenuItems.
        /// </summary>
        private static readonly DependencyProperty bottomCustomContextMenuItemsProperty =
                DependencyProperty.Register(
                    "BottomCustomContextMenuItems",
                    typeof(IList),
                    typeof(MultipleSelectionSearchTree),
                    new PropertyMetadata(null));

        /// <summary>
        /// Behind property SelectedItems.
        /// </summary>
        private static readonly DependencyProperty selectedItemsProperty =
            DependencyProperty.Register(
                "SelectedItems",
                typeof(ICollection<TreeItem>),
                typeof(MultipleSelectionSearchTree),
                new PropertyMetadata(null));

        /// <summary>
        /// Behind property <see cref="TreeItemsProperty"/>.
        /// </summary>
        public static readonly DependencyProperty TreeItemsProperty =
                    DependencyProperty.Register(
                        "TreeItems",
                        typeof(ICollection<TreeItem>),
                        typeof(MultipleSelectionSearchTree),
                        new PropertyMetadata(null));

        /// <summary>
        /// Behind property <see cref="ItemDragCommand"/>.
        /// </summary>
        private static readonly DependencyProperty itemDragCommandProperty =
                    DependencyProperty.Register(
                        "ItemDragCommand",
                        typeof(IDragDropCommand),
                        typeof(MultipleSelectionSearchTree),
                        new PropertyMetadata(null));

        /// <summary>
        /// Behind property for <see cref="IsFiltered"/>
        /// </summary>
        private static readonly DependencyProperty isFilteredProperty =
            DependencyProperty.Register(
                "IsFiltered",
                typeof(bool),
                typeof(MultipleSelectionSearchTree),
                new PropertyMetadata(false));

        /// <summary>
        /// Behind property <see cref="ShowCheckedOnlyProperty"/>.
        /// </summary>
        private static readonly DependencyProperty showCheckedOnlyProperty =
            DependencyProperty.Register(
                "ShowCheckedOnly",
                typeof(bool),
                typeof(MultipleSelectionSearchTree),
                new PropertyMetadata(false, ShowCheckedOnlyChanged));

        /// <summary>
        /// Behind property AllowFiltering.
        /// </summary>
        private static readonly DependencyProperty allowFilteringProperty =
            DependencyProperty.Register(
                "AllowFiltering",
                typeof(bool),
                typeof(MultipleSelectionSearchTree),
                new PropertyMetadata(true));

        /// <summary>
        /// Behind property EnableTree.
        /// </summary>
        private static readonly DependencyProperty enableTreeProperty =
            DependencyProperty.Register(
                "EnableTree",
                typeof(bool),
                typeof(MultipleSelectionSearchTree),
                new PropertyMetadata(true));

        /// <summary>
        /// Behind property <see cref="DisableBringIntoView"/>.
        /// </summary>
        private static readonly DependencyProperty disableBringIntoViewProperty =
                    DependencyProperty.Register(
                        "DisableBringIntoView",
                        typeof(bool),
                        typeof(MultipleSelectionSearchTree),
                        new PropertyMetadata(false));

        /// <summary>
        /// Behind property for FolderIcon
        /// </summary>
        private static readonly DependencyProperty folderIcon =
            DependencyProperty.Register(
                "FolderIcon",
                typeof(ImageSource),
                typeof(MultipleSelectionSearchTree),
                new PropertyMetadata(null));

        /// <summary>
        /// Behind property for GroupMemberIcon
        /// </summary>
        private static readonly DependencyProperty groupMemberIcon =
            DependencyProperty.Register(
                "GroupMemberIcon",
                typeof(ImageSource),
                typeof(MultipleSelectionSearchTree),
                new PropertyMetadata(null));

        #endregion dependency properties

        /// <summary>
        /// Gets or sets a value indicating whether to enable the search and checkbox tree functionality.
        /// </summary>
        public bool EnableTree
        {
            get { return (bool)GetValue(enableTreeProperty); }
            set { SetValue(enableTreeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the folder icon, which is used when folders are displayed, to avoid using system icons.
        /// </summary>
        public ImageSource FolderIcon
        {
            get { return (ImageSource)GetValue(folderIcon); }
            set { SetValue(folderIcon, value); }
        }

        /// <summary>
        /// Gets or sets the group member icon, which is used when folders are displayed, to avoid using system icons.
        /// </summary>
        public ImageSource GroupMemberIcon
        {
            get { return (ImageSource)GetValue(groupMemberIcon); }
            set { SetValue(groupMemberIcon, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this context menu should be visible.
        /// </summary>
        public bool HideContextMenu
        {
            get { return (bool)GetValue(hideContextMenuProperty); }
            set { SetValue(hideContextMenuProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this tree should show check boxes on its items.
        /// </summary>
        public bool ShowCheckBoxes
        {
            get { return (bool)GetValue(showCheckBoxesProperty); }
            set { SetValue(showCheckBoxesProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text to display in the search watermark.
        /// </summary>
        public string SearchWatermark
        {
            get { return (string)GetValue(searchWatermarkProperty); }
            set { SetValue(searchWatermarkProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text entered in the search text box.
        /// </summary>
        public string SearchText
        {
            get { return (string)GetValue(searchTextProperty); }
            set { SetValue(searchTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to enable multiple selection in the tree.
        /// </summary>
        public bool AllowMultipleSelection
        {
            get { return (bool)GetValue(allowMultipleSelectionProperty); }
            set { SetValue(allowMultipleSelectionProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include select and clear all menu items in the context menu.
        /// </summary>
        public bool AllowSelectAndClearAll
        {
            get { return (bool)GetValue(allowSelectAndClearAllProperty); }
            set { SetValue(allowSelectAndClearAllProperty, value); }
        }

        /// <summary>
        /// Gets or sets a collection of custom menu items that will be added to the top of the context menu.
        /// </summary>
        public IList TopCustomContextMenuItems
        {
            get { return (IList)GetValue(topCustomContextMenuItemsProperty); }
            set { SetValue(topCustomContextMenuItemsProperty, value); }
        }

        /// <summary>
        /// Gets or sets a collection of custom menu items that will be added to the bottom of the context menu.
        /// </summary>
        public IList BottomCustomContextMenuItems
        {
            get { return (IList)GetValue(bottomCustomContextMenuItemsProperty); }
            set { SetValue(bottomCustomContextMenuItemsProperty, value); }
        }

        /// <summary>
        /// Gets the collection of selected items in the tree.
        /// </summary>
        public ObservableHashSet<TreeItem> SelectedItems
        {
            get
            {
                return (ObservableHashSet<TreeItem>)GetValue(selectedItemsProperty);
            }
        }

        /// <summary>
        /// Gets or sets the collection of root TreeItems.
        /// </summary>
        public ObservableCollection<TreeItem> TreeItems
        {
            get { return (ObservableCollection<TreeItem>)GetValue(TreeItemsProperty); }
            set { SetValue(TreeItemsProperty, value); }
        }

        /// <summary>
        /// Gets or sets a command that is executed when appropriate after a drag drop event.
        /// Note that this must be set in order to allow dragging to work.
        /// </summary>
        public IDragDropCommand ItemDragCommand
        {
            get { return (IDragDropCommand)GetValue(itemDragCommandProperty); }
            set { SetValue(itemDragCommandProperty, value); }
        }

        /// <summary>
        /// Gets whether the user has filtered the tree using <see cref="SearchText"/>
        /// </summary>
        public bool IsFiltered
        {
            get { return (bool)GetValue(isFilteredProperty); }
            private set { SetValue(isFilteredProperty, value); }
        }

        /// <summary>
        /// Gets whether the user has filtered the tree to only show checked items.
        /// </summary>
        public bool ShowCheckedOnly
        {
            get { return (bool)GetValue(showCheckedOnlyProperty); }
            private set { SetValue(showCheckedOnlyProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to enable the filtering functionality.
        /// </summary>
        public bool AllowFiltering
        {
            get { return (bool)GetValue(allowFilteringProperty); }
            set { SetValue(allowFilteringProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether to disable the BringIntoView functionality.
        /// This may be desirable when this control is nested in another control that has its own way of handling
        /// RequestBringIntoView in order to avoid making multiple attempts at scrolling.
        /// Note that this tree will still allow the parent controls to handle RequestBringIntoView if they
        /// handle an event from code (BringIntoView is already defaulted to false in XAML).
        /// </summary>
        public bool DisableBringIntoView
        {
            get { return (bool)GetValue(disableBringIntoViewProperty); }
            set { SetValue(disableBringIntoViewProperty, value); }
        }

        /// <summary>
        /// Used as a workaround to avoid further processing of further RequestBringIntoView events while processing one.
        /// </summary>
        private Suppression requestBringIntoView = new Suppression();

        /// <summary>
        /// Occurs when the items in the SelectedItems collection change.
        /// </summary>
        public event EventHandler<SelectedItemsChangedEventArgs> SelectedItemsChanged;

        /// <summary>
        /// Occurs when an item is double-clicked.
        /// </summary>
        public event EventHandler<ItemDoubleClickedEventArgs> ItemDoubleClicked;

        /// <summary>
        /// Occurs when a group action (select all, clear, etc) is started.
        /// </summary>
        public event EventHandler GroupActionStarted;

        /// <summary>
        /// Occurs when a group action is completed.
        /// </summary>
        public event EventHandler GroupActionCompleted;

        /// <summary>
        /// Occurs when an item's context menu is opening, after all default operations have completed.
        /// </summary>
        public event EventHandler<ContextMenuEventArgs> ItemContextMenuOpening;

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MultipleSelectionSearchTree" /> class.
        /// </summary>
        public MultipleSelectionSearchTree()
            :base()
        {
            // load the xaml
            this.InitializeComponent();

            ContextMenu contextMenu = this.Resources[TreeViewItemContextMenuResourceKey] as ContextMenu;
            if (contextMenu != null)
            {
                // The context menu lives in resources, outside the visual tree, so its ElementName
                // bindings to userControl can only resolve once it shares this control's name
                // scope.
                NameScope.SetNameScope(contextMenu, NameScope.GetNameScope(this));
            }

            // Each instance gets its own empty collections rather than a shared default, and
            // HasCustomItems reads Count on both without a null check, so these must stay non-null
            // unless callers replace them.
            this.SetValue(topCustomContextMenuItemsProperty, new Collection<FrameworkElement>());
            this.SetValue(bottomCustomContextMenuItemsProperty, new Collection<FrameworkElement>());

            // add a collection changed handler to handle selection changes on the multiple selection list.
            this.TreeView.SelectedItems.CollectionChanged += (sender, e) => this.OnSelectedItemsChanged();

            // set the property to the collection
            this.SetValue(selectedItemsProperty, this.TreeView.SelectedItems);
            // The handler is registered with handledEventsToo false, so it runs only while no
            // earlier handler has marked the preview event handled.
            this.AddHandler(MultipleSelectionTreeView.PreviewSelectedItemChangedEvent, new RoutedPropertyChangedEventHandler<object>(this.TreeViewPreviewSelectedItemChanged), false);
        }

        #endregion constructor

        /// <summary>
        /// Selects the items in the list that correspond to the items with these names
        /// </summary>
        /// <param name="items">The list of items to select in the tree.</param>
        /// <exception cref="ArgumentException">The list is null or empty</exception>
        public void SelectItems(IEnumerable<TreeItem> items)
        {
            // Both null and empty sequences are rejected before anything reaches the tree view.
            if (items.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.");
            }

            this.TreeView.SelectItems(items);
        }

        /// <summary>
        /// Expands all items necessary to reach the
        /// given item, selects the item, and brings it into view.
        /// </summary>
        /// <param name="item">The TreeItem to bring into view.</param>
        /// <exception cref="ArgumentNullException">Item parameter is null.</exception>
        public void BringItemToView(TreeItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            this.TreeView.BringItemToView(item);
        }

        /// <summary>
        /// Selects the given item if it is a child of one of the tree's TreeItems.
        /// Note that this won't expand nodes in the TreeView if necessary to realize
        /// the corresponding TreeViewItem.
        /// </summary>
        /// <param name="item">The TreeItem to select.</param>
        /// <exception cref="ArgumentNullException">Item is null.</exception>
        public void SelectItem(TreeItem item)
        {
            this.SelectItem(item, false);
        }

        /// <summary>
        /// Selects the given item if it is a child of one of the tree's TreeItems.  Also, optionally
        /// expands the tree to bring the new selected item to view.
        /// Usually, when setting SelectedItem manually, the UI will expand to ensure that the
        /// selection is visible.  The boolean parameter allows for this code to perform the same operation.
        /// </summary>
        /// <param name="item">The TreeItem to select.</param>
        /// <param name="bringToView">True to expand the nodes of the tree if needed to scroll to the new item.</param>
        /// <exception cref="ArgumentNullException">Item is null.</exception>
        public void SelectItem(TreeItem item, bool bringToView)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Selection happens first. The optional bring-into-view step then expands ancestors
            // and marks the realized container selected, so it is highlighted.
            this.TreeView.SelectItem(item);

            if (bringToView)
            {
                TreeViewItem selectionItem = this.TreeView.BringItemToView(item);

                // BringItemToView may find no container, in which case only the logical selection
                // is made.
                if (selectionItem != null)
                {
                    selectionItem.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Sets focus to the Tree control.
        /// </summary>
        /// <returns>True if successful.</returns>
        public bool SetFocusToTree()
        {
            return this.TreeView.Focus();
        }

        /// <summary>
        /// Sets focus to the Search box.
        /// </summary>
        /// <returns>True if successful.</returns>
        public bool SetFocusToSearchBox()
        {
            return this.SearchBox.Focus();
        }

        #region helper methods

        /// <summary>
        /// Raises the SelectedItemsChanged event which notifies all listeners.
        /// </summary>
        private void OnSelectedItemsChanged()
        {
            // The event args carry the live SelectedItems set rather than a snapshot taken at the
            // time of the change.
            SelectedItemsChanged?.Invoke(this, new SelectedItemsChangedEventArgs(this.SelectedItems));
        }

        /// <summary>
        /// Handles the Click event of the ClearSearchButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnClearSearchClick(object sender, RoutedEventArgs e)
        {
            this.SearchText = string.Empty;
        }

        /// <summary>
        /// A preview event for the mouse right button down event for a tree item to select it after checking if the mouse event is not over the check box.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void TreeItemPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.HideContextMenu)
            {
                // if ContextMenu should be hidden, mark this event as handled.
                e.Handled = true;
                return;
            }

            // check if the mouse is over one of the check boxes
            DependencyObject originalSource = e.OriginalSource as DependencyObject;

            this.lastItemClicked = originalSource;

            TreeViewItem clickedTreeViewItem = GetTreeViewItem(originalSource);
            TreeItem clickedTreeItem = clickedTreeViewItem?.DataContext as TreeItem;

            // The comparison with false skips both a selected item and a click outside any tree
            // item, where the null-conditional yields null.
            if (clickedTreeItem?.IsSelected == false)
            {
                // if right clicking on an unselected item, select the item
                if (clickedTreeViewItem.IsFocused)
                {
                    // clear focus without disrupting tree focus
                    DependencyObject scope = FocusManager.GetFocusScope(this.TreeView);
                    // Clearing the focused element in the tree's focus scope keeps keyboard focus
                    // inside the tree while letting the later Focus call take effect again.
                    FocusManager.SetFocusedElement(scope, null);
                }

                // Setting IsSelected to false and back to true refreshes the container's visual
                // state directly, without going through the tree's selection logic.
                if (clickedTreeViewItem.IsSelected)
                {
                    // in order for the item to stay focused, we have to explicitly update the styling state
                    // bypassing our selection changed handler.
                    clickedTreeViewItem.IsSelected = false;
                    clickedTreeViewItem.IsSelected = true;
                }

                // this is an arbitrary choice, but this is enough to keep the clicked item highlighted
                clickedTreeViewItem.Focus();
            }
        }

        /// <summary>
        /// Handles the TreeViewPreviewSelectedItemChanged event of the MultipleSelectionTreeView control.
        /// The event is handled to stop further processing if the last item clicked was the expand button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedPropertyChangedEventArgs{Object}"/> instance containing the event data.</param>
        private void TreeViewPreviewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A selection change is cancelled when the last input landed inside an expand button,
            // so expanding or collapsing a branch never moves the selection. The marker is cleared
            // so that only that one change is blocked.
            if (lastItemClicked.FindVisualAncestor<ExpandButton>() != null)
            {
                this.lastItemClicked = null;
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// A preview event for the mouse left button down event for a tree item to select it after checking if the mouse event is not over the check box.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void TreeItemPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject originalSource = e.OriginalSource as DependencyObject;
            this.lastItemClicked = originalSource;

            Visual originalVisual = originalSource as Visual;

            // ignore clicks on the expand button. This should not trigger selection.
            if (originalVisual != null && originalVisual.FindVisualAncestor<ExpandButton>() != null)
            {
                return;
            }

            TreeViewItem clickedTreeViewItem = GetTreeViewItem(originalSource);

            if (clickedTreeViewItem == null)
            {
                // if the mouse click was not over a tree item, do not select the item
                return;
            }

            // to de-select an item on mouse click ensure that it was already selected
            if (this.TreeView.SelectedItem == clickedTreeViewItem.DataContext as TreeItem)
            {
                // this will not trigger OnSelectedItemsChanged, OnTreeItemLeftClick will simulate unselection
                clickedTreeViewItem.IsSelected = false;
            }
        }

        /// <summary>
        /// Gets the TreeViewItem associated with a source element
        /// by walking the visual tree up until a TreeViewItem is found
        /// </summary>
        /// <param name="source">The UI element to walk up the visual tree.</param>
        /// <returns>The TreeViewItem associated with the source element <paramref name="source"/></returns>
        private static TreeViewItem GetTreeViewItem(DependencyObject source)
        {
            return source.FindVisualAncestor<TreeViewItem>();
        }

        /// <summary>
        /// Handles the Click event of the SelectAll MenuItem.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnSelectAll(object sender, RoutedEventArgs e)
        {
            // Select All and Clear All act on every root in TreeItems and ignore the selection.
            // They still run only when exactly one item is selected, which is the same guard the
            // other menu actions use.
            if (this.SelectedItems.Count != 1)
            {
                return;
            }

            this.ExecuteGroupAction(() => this.TreeView.ChangeTreeCheckedState(this.TreeItems, true));
        }

        /// <summary>
        /// Handles the Click event of the ClearAll MenuItem.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnClearAll(object sender, RoutedEventArgs e)
        {
            if (this.SelectedItems.Count != 1)
            {
                return;
            }

            this.ExecuteGroupAction(() => this.TreeView.ChangeTreeCheckedState(this.TreeItems, false));
        }

        /// <summary>
        /// Handles the Click event of the ExpandAll MenuItem.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnExpandAllClick(object sender, RoutedEventArgs e)
        {
            if (this.SelectedItems.Count != 1)
            {
                return;
            }

            // The guard above ensures First() always has exactly one item to return, so the expand
            // applies to the subtree under that item.
            this.ExecuteGroupAction(() => this.TreeView.ChangeSubtreeExpandedState(this.TreeView.SelectedItems.First(), true));
        }

        /// <summary>
        /// Handles the Click event of the CollapseAll MenuItem.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnCollapseAllClick(object sender, RoutedEventArgs e)
        {
            if (this.SelectedItems.Count != 1)
            {
                return;
            }

            this.ExecuteGroupAction(() => this.TreeView.ChangeSubtreeExpandedState(this.TreeView.SelectedItems.First(), false));
        }

        /// <summary>
        /// Handles the Click event of the SelectImmediateChildren MenuItem.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnSelectImmediateChildrenClick(object sender, RoutedEventArgs e)
        {
            if (this.SelectedItems.Count != 1)
            {
                return;
            }

            // The depth argument matches the menu text: 1 changes only the immediate children, and
            // -1 changes every descendant.
            this.ExecuteGroupAction(() => this.TreeView.ChangeDescendantsCheckedState(this.TreeView.SelectedItems.First(), true, 1));
        }

        /// <summary>
        /// Handles the Click event of the SelectAllDescendants MenuItem.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnSelectAllDescendantsClick(object sender, RoutedEventArgs e)
        {
            if (this.SelectedItems.Count != 1)
            {
                return;
            }
            this.ExecuteGroupAction(() => this.TreeView.ChangeDescendantsCheckedState(this.TreeView.SelectedItems.First(), true, -1));
        }

        /// <summary>
        /// Handles the Click event of the ClearImmediateChildren MenuItem.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnClearImmediateChildrenClick(object sender, RoutedEventArgs e)
        {
            if (this.SelectedItems.Count != 1)
            {
                return;
            }
            this.ExecuteGroupAction(() => this.TreeView.ChangeDescendantsCheckedState(this.TreeView.SelectedItems.First(), false, 1));
        }

        /// <summary>
        /// Handles the Click event of the ClearAllDescendants MenuItem.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnClearAllDescendantsClick(object sender, RoutedEventArgs e)
        {
            if (this.SelectedItems.Count != 1)
            {
                return;
            }
            this.ExecuteGroupAction(() => this.TreeView.ChangeDescendantsCheckedState(this.TreeView.SelectedItems.First(), false, -1));
        }

        /// <summary>
        /// Executes a potentially slow action after setting the appropriate wait cursor.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        private void ExecuteGroupAction(Action action)
        {
            // Listeners get Started before the action runs. Completed is raised in finally, so any
            // state they set up, such as a wait cursor, is undone even when the action throws.
            GroupActionStarted?.Invoke(this, EventArgs.Empty);
            try
            {
                action.Invoke();
            }
            finally
            {
                GroupActionCompleted?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handles the Click event of the context menu.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ContextMenuEventArgs"/> instance containing the event data.</param>
        private void OnTreeItemContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (this.HideContextMenu)
            {
                // if ContextMenu should be hidden, mark this event as handled.
                e.Handled = true;
                return;
            }

            bool HasCustomItems()
            {
                // Any non-empty custom list keeps the menu available, whatever the selection or
                // whether the item has children.
                return this.TopCustomContextMenuItems.Count > 0 || this.BottomCustomContextMenuItems.Count > 0;
            }

            DependencyObject senderElement = (DependencyObject)sender;

            PlacementMode menuPlacement = PlacementMode.Relative;

            TreeViewItem senderItem = sender as TreeViewItem;
            if (senderItem != null)
            {
                // The menu is pushed down by the header row height, so it opens below the clicked
                // item instead of covering it.
                double treeItemHeight = GetTreeItemHeight(senderItem);
                ContextMenuService.SetVerticalOffset(senderElement, treeItemHeight);

                // this logic fixes a bug found on some users' computers where the context menu extends past the width
                // of OfficeConnect and can't be seen or interacted with.

                // calculate the offset to render the context menu since it should still hug the left so long as there's
                // enough space, and should compensate for the offset if it doesn't fit otherwise
                Point treeItemOffset = senderItem.TranslatePoint(new Point(0.0, 0.0), this);
                // Example: an item at X = 120 in a tree 300 wide leaves 180 of free space. A menu
                // 220 wide will not fit, so it is shifted left by 120 and starts at the control's
                // left edge.
                double offsetLeft = treeItemOffset.X;
                double freeSpaceOnScreen = TreeView.ActualWidth - offsetLeft;
                double requestedSpaceWidth = ContextMenuService.GetContextMenu(senderItem).ActualWidth;
                if (freeSpaceOnScreen < requestedSpaceWidth)
                {
                    ContextMenuService.SetHorizontalOffset(senderElement, -offsetLeft);
                }
            }

            // Relative placement lets the vertical and horizontal offsets above measure from the
            // item itself.
            ContextMenuService.SetPlacement(senderElement, menuPlacement);

            ICollection<TreeItem> selectedItems = this.SelectedItems;

            // With no selection there is no target for any menu action, so the menu is suppressed.
            if (selectedItems.Count == 0)
            {
                e.Handled = true;
                return;
            }
            else if (selectedItems.Count > 1)
            {
                // With several items selected, the built-in actions have nothing to act on because
                // each needs exactly one selection. The menu opens only when there are custom
                // items.
                if (!HasCustomItems())
                {
                    e.Handled = true;
                    return;
                }

                ItemContextMenuOpening?.Invoke(sender, e);
                return;
            }

            TreeItem selectedItemForMenu = selectedItems.First();

            // for a single item selection, see if there are any children that should be checked.
            if (!this.AllowSelectAndClearAll && !selectedItemForMenu.HasVisibleChildren && !HasCustomItems())
            {
                e.Handled = true;
                return;
            }

            // Subscribers are notified last, after placement and suppression have been decided, so
            // they see the final state.
            ItemContextMenuOpening?.Invoke(sender, e);
        }

        /// <summary>
        /// Called when [search changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void SearchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultipleSelectionSearchTree control = d as MultipleSelectionSearchTree;
            string text = e.NewValue as string;

            // The control name and the filter text are joined for the timing log. For example, a
            // control named "tree" filtered by "abc" logs "tree | abc".
            string message = string.Format(CultureInfo.InvariantCulture, "{0} | {1}", control.Name, text);

            CommonTimingEventSource.Log.EventStarted(TimingEventType.FilterTree, message);
            // The override cursor is disposed when filtering ends, so it is restored even if
            // Filter throws. The completed timing event is skipped in that case.
            using (new WpfOverrideCursor(Dispatcher.CurrentDispatcher))
            {
                control.Filter(text);
            }

            CommonTimingEventSource.Log.EventCompleted(TimingEventType.FilterTree, message);
        }

        /// <summary>
        /// Applies a filter to the tree with the specified text.
        /// </summary>
        /// <param name="text">The text to use for filtering.</param>
        private void Filter(string text)
        {
            // Null and empty text both count as cleared text, which removes the filter.
            bool clearedText = string.IsNullOrEmpty(text);

            // IsFiltered turns on before the tree filters and turns off only after the tree has
            // been restored. The clear button therefore stays visible throughout any non-empty
            // search.
            if (!clearedText)
            {
                this.IsFiltered = true;
            }

            this.TreeView.Filter(text);

            if (clearedText)
            {
                this.IsFiltered = false;
            }
        }

        /// <summary>
        /// Handles the property change event for ShowCheckedOnly.
        /// </summary>
        /// <param name="d">The source dependency object.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void ShowCheckedOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultipleSelectionSearchTree tree = d as MultipleSelectionSearchTree;
            // The cast is sound because the property is registered as bool, so NewValue is never
            // null here.
            tree.ToggleIsFiltered((bool)e.NewValue);
        }

        /// <summary>
        /// Toggles the property value <see cref="IsFiltered" /> for the filter value.
        /// </summary>
        /// <param name="isFiltered">The updated value of <see cref="IsFiltered" /> corresponding to the filter.</param>
        private void ToggleIsFiltered(bool isFiltered)
        {
            // This filters the tree by checked state only. It does not touch IsFiltered, which
            // tracks text search alone.
            this.TreeView.Filter(isFiltered);
        }

        #region drag drop methods

        /// <summary>
        /// Handles the EventHandler on the tree item mouse move functionality.
        /// This is checking for the left button being pressed if the mouse has been moved a required distance.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event args.</param>
        private void TreeItemMouseMove(object sender, MouseEventArgs e)
        {
            // if we're not enabled for dragging, stop.
            if (this.ItemDragCommand == null)
            {
                return;
            }

            // only mark the mouse position once per press; only continue if not already dragging
            if (!this.isDragging && sender is TreeViewItem)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    this.lastItemClicked = e.OriginalSource as DependencyObject;

                    // begin tracking where the mouse is for the sake of detecting when a drag should occur.
                    Point position = e.GetPosition(null);

                    // startDraggingPosition is recorded in TreeItemMouseLeftButtonDown. Both
                    // points come from GetPosition(null), so they share the same root coordinate
                    // space.
                    Vector diff = startDraggingPosition - position;

                    // Check if the mouse has moved enough to qualify as a drag action.
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        // the copy allows for the item to be dragged without actually being removed from this tree
                        if (this.ItemDragCommand.CanExecute(SelectedItems))
                        {
                            this.isDragging = true;

                            // The data payload is an empty string. The command receives
                            // SelectedItems itself, and only the Copy effect is offered, so the
                            // items stay in this tree.
                            DragDropEffects dragDropResult = DragDrop.DoDragDrop(this.TreeView, string.Empty, DragDropEffects.Copy);

                            // Any effect other than None counts as a completed drop and runs
                            // Execute. Otherwise Cancel is called, so the command is always told
                            // the outcome after CanExecute has approved a drag.
                            if (dragDropResult != DragDropEffects.None)
                            {
                                this.ItemDragCommand.Execute(this.SelectedItems);
                            }
                            else
                            {
                                this.ItemDragCommand.Cancel();
                            }

                            // The flag is reset only on this path. If DoDragDrop throws, it stays
                            // set and further drags are blocked.
                            this.isDragging = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the event on the mouse left button down for the tree item and starts tracking the position.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event args.</param>
        private void TreeItemMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.lastItemClicked = e.OriginalSource as DependencyObject;

            // marks where the left button has initially been pressed to compare later when filtering to a drag event.
            this.startDraggingPosition = e.GetPosition(null);
        }

        /// <summary>
        /// Handles the Click event of the ItemCheckBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnItemCheckBoxClicked(object sender, RoutedEventArgs e)
        {
            // set the focus on the tree item after clicking a checkbox
            TreeViewItem parentItem = GetTreeViewItem(e.OriginalSource as DependencyObject);
            
            // Moving focus to the item's container keeps keyboard navigation and the Space toggle
            // working after a checkbox click, since the checkboxes themselves are not focusable.
            parentItem?.Focus();
        }

        #endregion drag drop methods
        #endregion helper methods

        #region item events

        /// <summary>
        /// Handles the PreviewKeyDown event of the TreeItem. This resets the selection to single selection when using the keyboard to traverse the tree after having done a multiple selection with the ctrl/shift keys.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void TreeItemPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A null lastItemClicked means the previous input was cleared, as after an expander
            // click. The first arrow key then collapses any multiple selection back to the current
            // item and swallows that key press.
            if (this.lastItemClicked == null)
            {
                if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right)
                {
                    TreeItem treeViewItem = this.TreeView.SelectedItem as TreeItem;

                    if (treeViewItem != null)
                    {
                        this.SelectItem(this.TreeView.SelectedItem as TreeItem);
                        this.lastItemClicked = e.OriginalSource as DependencyObject;

                        e.Handled = true;
                        return;
                    }
                }
            }

            // Every other key press just records its source as the latest input.
            this.lastItemClicked = e.OriginalSource as DependencyObject;
        }

        /// <summary>
        /// Handles the KeyDown event of the TreeItem.
        /// </summary>
        /// <remarks>
        /// Space key press toggles check state of the tree item.
        /// </remarks>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void TreeItemKeyDown(object sender, KeyEventArgs e)
        {
            this.lastItemClicked = e.OriginalSource as DependencyObject;

            // Space toggles the check state only while checkboxes are shown. Otherwise the key
            // passes through unhandled.
            if (e.Key != Key.Space || !this.ShowCheckBoxes)
            {
                return;
            }

            TreeViewItem clickedTreeViewItem = GetTreeViewItem(e.OriginalSource as DependencyObject);
            TreeItem clickedTreeItem = clickedTreeViewItem?.DataContext as TreeItem;

            // Unselectable items keep their check state, which matches the disabled checkbox bound
            // to IsSelectable.
            if (clickedTreeItem != null && clickedTreeItem?.IsSelectable == true)
            {
                // The toggle uses logical negation on IsChecked, so it flips between the two
                // boolean states.
                clickedTreeItem.IsChecked = !clickedTreeItem.IsChecked;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles the MouseDoubleClick event of the TreeItem.
        /// If the item is not selectable, then do nothing
        /// otherwise add the item to the selected items list for the tree.
        /// Invoke double click event, notifying all listeners that the
        /// presumably the user double clicked an item on the list.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void TreeItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The sender is the TreeViewItem whose style attached this handler, and the event
            // carries its bound TreeItem. Containers without a TreeItem raise nothing.
            TreeItem treeItem = (sender as TreeViewItem)?.DataContext as TreeItem;
            if (treeItem == null)
            {
                return;
            }

            ItemDoubleClicked?.Invoke(sender, new ItemDoubleClickedEventArgs(treeItem));
        }

        /// <summary>
        /// Handles the event when a TreeItem's RequestBringIntoView is requested and adjusts the padding based on the cursor if available or else expands the tree.
        /// </summary>
        /// <param name="sender">The sender element.</param>
        /// <param name="e">The event args.</param>
        private void TreeItemRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // we want to specialize the behavior of RequestBringIntoView, especially for large trees.
            // walking the visual tree causes lag when switching tabs.
            // thus, this can be enabled or disabled from clients in order to cover cases where
            // they're both using this control and performing specialized bringintoview operations
            if (this.DisableBringIntoView)
            {
                // Marking the request handled stops it here, so enclosing scroll viewers do not
                // scroll for it either.
                e.Handled = true;
                return;
            }

            // WORKAROUND: On some machine configurations, bringing the tree item
            // into view will cause an event to be raised on itself, this event handler
            // causing an infinite loop.
            //
            // To prevent this, suppress the event.
            if (requestBringIntoView.IsSuppressed)
            {
                return;
            }

            try
            {
                // Resume sits in finally, so an exception cannot leave later requests suppressed.
                requestBringIntoView.Suppress();

                TreeViewItem senderItem = sender as TreeViewItem;
                if (senderItem != null)
                {
                    // find the expand button for it.
                    ExpandButton expandButton = senderItem.FindVisualDescendant<ExpandButton>();

                    // get the treeItem's ActualHeight and use it as a basis for the offset.
                    double actualHeight = GetTreeItemHeight(senderItem);

                    // if the required item has an expand button, bring it into view.
                    // otherwise, it's a leaf thus in order to make it visible, you must also display the parent.
                    if (expandButton != null && expandButton.Visibility == Visibility.Visible)
                    {
                        // this prevents the width item from moving every time a user expands/closes branches
                        expandButton.BringIntoView(new Rect(-senderItem.Padding.Left, 0, expandButton.ActualWidth * 3, actualHeight));
                    }
                    else
                    {
                        // convert a hidden expander button into space allotted for another folder
                        double leftOffset = expandButton != null && expandButton.Visibility == Visibility.Hidden ? expandButton.RenderSize.Width : 0;

                        // this check prevents the width item from moving every time a user expands/closes branches
                        senderItem.BringIntoView(new Rect(leftOffset, 0, senderItem.ActualWidth, actualHeight));
                    }

                    // The event is marked handled only when a container was found. Other senders
                    // let it bubble on.
                    e.Handled = true;
                }
            }
            finally
            {
                requestBringIntoView.Resume();
            }
        }

        /// <summary>
        /// Calculates the ActualHeight of a TreeViewItem by getting the Template's PART_Header element and
        /// using the controls parent.ActualWitdh or default value.
        /// This is set up to handle multiple controls in the template in which using searchTree.ActualWitdh would
        /// not be reliable.
        /// </summary>
        /// <param name="treeViewItem">The tree view item to base the calculation from.</param>
        /// <returns>The height of the item relative to the its PART_Header ActualHeight and ItemsHost parent or the default value.</returns>
        private static double GetTreeItemHeight(TreeViewItem treeViewItem)
        {
            // In this template the parent of PART_Header is the HeaderRow panel. The height is
            // therefore that of the header row alone and excludes any expanded child rows.
            FrameworkElement headerControl = (FrameworkElement)treeViewItem.Template.FindName("PART_Header", treeViewItem);
            FrameworkElement itemsHost = VisualTreeHelper.GetParent(headerControl) as FrameworkElement;

            if (itemsHost == null)
            {
                // When the header has no visual parent, for example before the template is
                // applied, a fixed height of 21 is returned.
                const double defaultHeight = 21;
                return defaultHeight;
            }

            return itemsHost.ActualHeight;
        }
        #endregion item events
    }
}
