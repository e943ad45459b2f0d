using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Windows;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Windows.Wpf;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Lets the user choose the elements of a criteria (filters) in the element selection window:
    /// the session's element tree with the criteria's elements checked. The result holds the
    /// elements checked and unchecked against the criteria.
    /// </summary>
    public class ElementSelectionClient : IElementSelectionClient
    {
        private readonly DataSession session;
        private readonly string viewTitle;
        private readonly IWindowInfoProvider parentWindowInfoProvider;

        public ElementSelectionClient(DataSession session, string viewTitle, IWindowInfoProvider parentWindowInfoProvider)
        {
            // The session may be null here and is checked only when the window is shown.
            this.session = session;
            this.viewTitle = viewTitle ?? throw new ArgumentNullException(nameof(viewTitle));
            this.parentWindowInfoProvider = parentWindowInfoProvider ?? throw new ArgumentNullException(nameof(parentWindowInfoProvider));
        }

        public ElementSelectionResult ShowElementSelection(ReportCriteria reportCriteria)
        {
            if (reportCriteria == null)
            {
                throw new ArgumentNullException(nameof(reportCriteria));
            }

            if (this.session == null)
            {
                throw new InvalidOperationException("Element selection expects a data session.");
            }

            // The tree holds all the session's elements, with the calendar manager used to build
            // it.
            var treeBuildInfo = new ElementTreeBuildInfo(this.session.GetElements(), this.session.CalendarManager);
            // The criteria's current elements are the baseline that added and removed items are
            // measured against.
            var treeManager = new SelectionTreeManager(reportCriteria.GetElementIdentities(this.session.DataInstance));
            var viewModel = new ElementSelectionViewModel(this.viewTitle, null, treeManager, treeBuildInfo);

            // Checking and unchecking items records them against the criteria's elements.
            foreach (TreeItem item in Flatten(viewModel.ElementTree))
            {
                // Only items in the tree at this point get a handler, nested ones included through
                // Flatten.
                item.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(TreeItem.IsChecked))
                    {
                        var treeItem = (TreeItem)sender;
                        if (treeItem.IsChecked)
                        {
                            treeManager.AddSelectedItem(treeItem);
                        }
                        else
                        {
                            treeManager.RemoveSelectedItem(treeItem);
                        }
                    }
                };
            }

            var window = new ElementSelectionWindow(viewModel);
            // ShowDialog returns a nullable bool; only true counts as accepted.
            bool accepted = window.ShowDialog(this.parentWindowInfoProvider.WindowHandle) == true;

            // The lists are copied, so later changes in the manager do not reach the result. Added
            // and removed items are returned even when not accepted, so callers must check
            // Accepted.
            return new ElementSelectionResult(accepted, treeManager.AddedItems.ToList(), treeManager.RemovedItems.ToList());
        }

        private static IEnumerable<TreeItem> Flatten(IEnumerable<TreeItem> items)
        {
            foreach (TreeItem item in items)
            {
                // Parents come before their children, depth first. Each level of depth nests one
                // more iterator.
                yield return item;
                foreach (TreeItem child in Flatten(item.Children))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// The element tree as <see cref="TreeItem"/>s, each holding the
        /// <see cref="EntityIdentityTreeItem"/> it was built from as its value.
        /// </summary>
        private sealed class SelectionTreeManager : TreeManager<TreeItem>
        {
            public SelectionTreeManager(IEnumerable<ReportElementIdentity> selectedIdentities)
                : base(selectedIdentities)
            {
            }

            protected override ICollection<TreeItem> GetTreeInternal(ElementTreeHelperOptions elementTreeHelperOptions, ElementTreeBuildInfo treeBuildInfo)
            {
                return new TreeHelper().BuildTreeIterative(ElementTreeHelper.CreateTree(treeBuildInfo, elementTreeHelperOptions)).TreeItems;
            }

            protected override IEnumerable<EntityIdentity> GetIdentities(IEnumerable<TreeItem> treeItems)
            {
                // A null input gives no identities. Items whose value is not an identity tree
                // item, or that hold a null identity, are skipped.
                return (treeItems ?? Enumerable.Empty<TreeItem>()).Select(i => (i.Value as EntityIdentityTreeItem)?.Value).Where(v => v != null);
            }

            protected override ReportElementIdentity GetElementIdentity(TreeItem treeItem)
            {
                // Null when the value is not an identity tree item or its identity is not a report
                // element identity.
                return (treeItem.Value as EntityIdentityTreeItem)?.Value as ReportElementIdentity;
            }
        }
    }
}
