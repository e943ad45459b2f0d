/*
 * Holds the element tree shown in the task pane and the commands that act on tree items.
 * UpdateElements asks the tree provider for a new tree under treeLock, refills the single
 * ElementTree collection in place and clears the selection. The view reports selection changes
 * through OnTreeSelectionChangedEvent, which stores them and raises TreeSelectionChangedEvent.
 * Apply and Find read tree items from their command parameter and hand them to the tree actions
 * manager, which also decides whether they may run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The element tree of the task pane and the commands that apply or find the selected
    /// elements. The tree is one collection for the view model's lifetime; a new element result
    /// replaces its contents.
    /// </summary>
    public class ReportElementsViewModel : INotifyPropertyChanged
    {
        private readonly ITreeActionsManager treeActionsManager;
        private readonly ITreeManager<ITreeItem> treeProvider;
        private readonly ProductFeatures supportedFeatures;
        /// <summary>
        /// Both UpdateElements and CleanUp hold this lock while they change ElementTree, and
        /// ElementTreeLock hands the same object to the view.
        /// </summary>
        private readonly object treeLock = new object();
        /// <summary>
        /// Never null, because the setter turns null into an empty list.
        /// </summary>
        private ICollection<TreeItem> selectedItems = new List<TreeItem>();

        public ReportElementsViewModel(ITreeActionsManager treeActionsManager, ITreeManager<ITreeItem> treeProvider, ProductFeatures supportedFeatures)
        {
            this.treeActionsManager = treeActionsManager ?? throw new ArgumentNullException(nameof(treeActionsManager));
            this.treeProvider = treeProvider ?? throw new ArgumentNullException(nameof(treeProvider));
            this.supportedFeatures = supportedFeatures;

            this.ApplyCommand = new RelayCommand(
                p => this.treeActionsManager.Apply(FindReplaceCommandUtilitites.CastTreeItemsParameter(p)),
                p => CanRun(p, this.treeActionsManager.CanApply));
            this.FindCommand = new RelayCommand(
                p => this.treeActionsManager.Find(FindReplaceCommandUtilitites.CastTreeItemsParameter(p)),
                p => this.treeActionsManager.CanFind && FindReplaceCommandUtilitites.DoAllHaveElementIdentity(FindReplaceCommandUtilitites.CastTreeItemsParameter(p)));
            this.ApplySelectionGroupCommand = new ApplyGroupCommand(treeActionsManager, ApplyGroupCommand.ApplyGroupSelection.Selection);
            this.ApplyChildrenGroupCommand = new ApplyGroupCommand(treeActionsManager, ApplyGroupCommand.ApplyGroupSelection.Children);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the tree's selection changes, so the ribbon can update its Apply buttons.
        /// </summary>
        public event EventHandler TreeSelectionChangedEvent = delegate { };

        public ObservableCollection<TreeItem> ElementTree { get; } = new ObservableCollection<TreeItem>();

        /// <summary>
        /// The lock held while <see cref="ElementTree"/> is changed, for the view to synchronise on.
        /// </summary>
        public object ElementTreeLock => this.treeLock;

        public ICollection<TreeItem> SelectedItems
        {
            get => this.selectedItems;
            private set
            {
                this.selectedItems = value ?? new List<TreeItem>();
                this.OnPropertyChanged();
            }
        }

        public ICommand ApplyCommand { get; }

        public ICommand FindCommand { get; }

        public ICommand ApplySelectionGroupCommand { get; }

        public ICommand ApplyChildrenGroupCommand { get; }

        /// <summary>
        /// Group commands are offered only where report groups are both enabled and supported.
        /// </summary>
        public bool ApplyGroupsVisible => RibbonViewModel.AreReportGroupsEnabled && this.supportedFeatures.HasFlag(ProductFeatures.ReportGroups);

        /// <summary>
        /// Rebuilds the tree from the element result. With restoreTreeState the nodes that were
        /// expanded stay expanded.
        /// </summary>
        public void UpdateElements(bool restoreTreeState, ElementTreeBuildInfo elementTreeBuildInfo)
        {
            if (elementTreeBuildInfo == null)
            {
                throw new ArgumentNullException(nameof(elementTreeBuildInfo));
            }

            lock (this.treeLock)
            {
                // Only the ITreeItem values of expanded nodes are kept, because the new tree is
                // built from fresh TreeItem objects; the values go to the provider through the
                // options.
                var expandedItems = restoreTreeState
                    ? GetExpandedItems(this.ElementTree).ToList()
                    : new List<ITreeItem>();

                var treeOptions = new ElementTreeOptions<ITreeItem>(expandedItems)
                {
                    TreeOptions = this.supportedFeatures.HasFlag(ProductFeatures.ComponentDates)
                        ? ElementTreeContentOptions.Instances | ElementTreeContentOptions.ComponentDates
                        : ElementTreeContentOptions.Instances,
                    SelectionType = ElementTreeSelectionType.Selected,
                    ExpandRootNodes = !restoreTreeState,
                };

                var tree = this.treeProvider.GetTree(elementTreeBuildInfo, treeOptions);
                var treeItems = new TreeHelper().BuildTree(tree).TreeItems;

                // The collection is refilled rather than replaced, so anything bound to
                // ElementTree keeps the same instance.
                this.ElementTree.Clear();
                foreach (var treeItem in treeItems)
                {
                    this.ElementTree.Add(treeItem);
                }

                // The old selected items belong to the discarded tree, so the selection is reset.
                this.SelectedItems = new List<TreeItem>();
            }

            // Raised after the lock is released.
            this.OnPropertyChanged(nameof(this.ElementTree));
        }

        /// <summary>
        /// Called by the view when the tree's selection changes.
        /// </summary>
        public void OnTreeSelectionChangedEvent(object sender, SelectedItemsChangedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // The setter turns a null selection into an empty list, so listeners of
            // TreeSelectionChangedEvent see the new SelectedItems.
            this.SelectedItems = e.SelectedItems?.ToList();
            this.TreeSelectionChangedEvent(this, EventArgs.Empty);
        }

        public void CleanUp()
        {
            lock (this.treeLock)
            {
                this.ElementTree.Clear();
                this.SelectedItems = new List<TreeItem>();
            }
        }

        private static bool CanRun(object parameter, Func<IEnumerable<ITreeItem>, bool> canRun)
        {
            var items = FindReplaceCommandUtilitites.CastTreeItemsParameter(parameter);
            // A null or empty item list gives false without calling canRun.
            return !items.IsNullOrEmpty() && canRun(items);
        }

        private static IEnumerable<ITreeItem> GetExpandedItems(IEnumerable<TreeItem> treeItems)
        {
            // Depth-first, with parents before children. Children are searched even under a
            // collapsed node, so an expanded child of a collapsed parent is still returned. A node
            // whose Value is not an ITreeItem is skipped, but its children are still visited.
            foreach (var treeItem in treeItems)
            {
                if (treeItem.IsExpanded && treeItem.Value is ITreeItem value)
                {
                    yield return value;
                }

                foreach (var child in GetExpandedItems(treeItem.Children))
                {
                    yield return child;
                }
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The name defaults to the calling member, so the SelectedItems setter raises a change
            // for SelectedItems.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
