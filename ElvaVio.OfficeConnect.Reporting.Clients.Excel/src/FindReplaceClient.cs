/*
 * Opens the find/replace task pane for a workbook, with one pane kept per workbook identity. An
 * existing pane is reused, and otherwise a pane is created before it is shown. Its view model is
 * then switched between find and find-and-replace mode. When element identities are given, the
 * matching tree items are preselected, and identities with no match in the tree get placeholder
 * items named as unknown. Timing events mark the start and end of each open.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    public class FindReplaceClient : IFindReplaceClient
    {
        private readonly
            ITaskPaneContainerClient<FindReplaceViewModel> findReplaceTaskPaneContainerClient;

        public FindReplaceClient(
            ITaskPaneContainerClient<FindReplaceViewModel> findReplaceTaskPaneContainerClient)
        {
            // The container is required and is the only state this client holds.
            this.findReplaceTaskPaneContainerClient = findReplaceTaskPaneContainerClient ??
                                                      throw new ArgumentNullException(
                                                          nameof(findReplaceTaskPaneContainerClient));
        }

        /// <summary>
        /// This removes the panes for every workbook.
        /// </summary>
        public void CloseAll()
        {
            findReplaceTaskPaneContainerClient.RemoveAll();
        }

        public void ShowDialog(Identity workbookIdentity, FindReplaceViewMode viewMode)
        {
            // Passing null identities leaves the pane's current selection untouched.
            ShowDialog(workbookIdentity, viewMode, null);
        }

        public void ShowDialog(
            Identity workbookIdentity,
            FindReplaceViewMode viewMode,
            IEnumerable<ReportElementIdentity> elementIdentitiesToFind)
        {
            if (workbookIdentity == null)
            {
                throw new ArgumentNullException("workbookIdentity");
            }

            TimingEventSource.Log.EventStarted(EventType.OpenFindReplace, string.Empty);
            if (findReplaceTaskPaneContainerClient.Exists(workbookIdentity))
            {
                findReplaceTaskPaneContainerClient.Show(workbookIdentity);
            }
            else
            {
                // A pane is created only for a workbook that has none, and it is then shown the
                // same way as an existing one.
                findReplaceTaskPaneContainerClient.AddTaskPane(workbookIdentity);
                findReplaceTaskPaneContainerClient.Show(workbookIdentity);
            }

            FindReplaceViewModel viewModel = findReplaceTaskPaneContainerClient.GetViewModel(workbookIdentity);
            // Any view mode other than FindAndReplace selects plain find mode.
            viewModel.IsReplaceMode = viewMode == FindReplaceViewMode.FindAndReplace;
            IEnumerable<TreeItem> elements = FindItems(viewModel.FindTree, elementIdentitiesToFind);

            // The selection is replaced only when there are items to select, so a null result from
            // FindItems leaves it as it was.
            if (!elements.IsNullOrEmpty())
            {
                viewModel.SelectedFindItems = elements;
            }

            TimingEventSource.Log.EventCompleted(EventType.OpenFindReplace, string.Empty);
        }

        /// <summary>
        /// Yields one item per identity, in input order: the tree item whose EntityIdentityTreeItem
        /// value equals the identity, or a new placeholder built from the unknown-name string, 0
        /// and the identity. Select is lazy, so each enumeration searches the tree again and
        /// creates new placeholder instances.
        /// </summary>
        private static IEnumerable<TreeItem> FindItems(
            IEnumerable<TreeItem> treeItems,
            IEnumerable<ReportElementIdentity> identities)
        {
            if (identities == null)
            {
                // Null here, not an empty sequence, is the signal that no preselection was
                // requested.
                return null;
            }

            return
                identities.Select(
                    i =>
                        TreeHelper.FindTreeItem(
                            treeItems,
                            item => item.Value is EntityIdentityTreeItem &&
                                    ((EntityIdentityTreeItem)item.Value).Value?.Equals(i) == true)
                        ?? new TreeItem(
                                CommonStrings.UnknownElementName,
                                new EntityIdentityTreeItem(CommonStrings.UnknownElementName, 0, i)));
        }
    }
}
