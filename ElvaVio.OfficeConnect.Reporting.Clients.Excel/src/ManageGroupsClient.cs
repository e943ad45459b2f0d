/*
 * Controls the manage-groups task pane, with one pane kept per workbook identity. ShowDialog
 * creates the pane if it is missing and reloads its items every time. It then shows the pane only
 * when the workbook has report groups, and otherwise reports an error through the workbook's
 * dialog client. Close removes one workbook's pane and CloseAll removes every pane.
 */
using System;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    public class ManageGroupsClient : IManageGroupsClient
    {
        private readonly ITaskPaneContainerClient<IManageGroupsViewModel> manageGroupsTaskPaneContainerClient;

        public ManageGroupsClient(
            ITaskPaneContainerClient<IManageGroupsViewModel> manageGroupsTaskPaneContainerClient)
        {
            // The container is required and is the only state this client holds.
            this.manageGroupsTaskPaneContainerClient = manageGroupsTaskPaneContainerClient
                ?? throw new ArgumentNullException(nameof(manageGroupsTaskPaneContainerClient));
        }

        public void CloseAll()
        {
            manageGroupsTaskPaneContainerClient.RemoveAll();
        }

        public void Close(Identity workbookIdentity)
        {
            if (workbookIdentity == null)
            {
                throw new ArgumentNullException("workbookIdentity");
            }

            // Only the pane for this workbook identity is removed.
            manageGroupsTaskPaneContainerClient.RemoveTaskPane(workbookIdentity);
        }

        public void ShowDialog(IWorkbookClient workbookClient)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException("workbookClient");
            }

            if (!manageGroupsTaskPaneContainerClient.Exists(workbookClient.Identity))
            {
                // The pane is created even when no groups exist. It then stays hidden and is
                // reused on the next call.
                manageGroupsTaskPaneContainerClient.AddTaskPane(workbookClient.Identity);
            }

            var viewModel = manageGroupsTaskPaneContainerClient.GetViewModel(workbookClient.Identity);
            // Items are reloaded on every call before HasReportGroups is checked.
            viewModel.LoadItems();

            if (viewModel.HasReportGroups)
            {
                manageGroupsTaskPaneContainerClient.Show(workbookClient.Identity);
            }
            else
            {
                // When there are no groups the pane is not shown; the error message appears
                // instead.
                workbookClient.DialogClient.ShowError(Strings.ManageGroupsNoGroupsErrorMessage);
            }
        }
    }
}
