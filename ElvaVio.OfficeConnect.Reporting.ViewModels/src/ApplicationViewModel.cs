using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.ViewModels.Properties;
using ElvaVio.OfficeConnect.Reporting.Services;

using Identity = ElvaVio.Common.Identity;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The reporting add-in's application state: the session, the spreadsheet client, the task
    /// panes of the open workbooks and the ribbon. The host's event router calls it when workbooks
    /// and sheets are opened, activated and saved; log on and log off are followed through the
    /// session and the log-on view model.
    /// </summary>
    public class ApplicationViewModel : IApplicationViewModel
    {
        private readonly ILogOnViewModel logOnViewModel;
        private readonly IReportMessageClient reportMessageClient;
        private readonly IManageGroupsClient manageGroupsClient;
        private readonly IFindReplaceClient findReplaceClient;

        /// <summary>
        /// Every argument except the feature set is required. The log-on view model comes from the
        /// ribbon view model, and the ribbon gets this instance and the find-replace and
        /// manage-groups clients.
        /// </summary>
        public ApplicationViewModel(
            ApplicationSession applicationSession,
            ISpreadsheetApplicationClient applicationClient,
            RibbonViewModel ribbonViewModel,
            ITaskPaneContainerClient<TaskPaneViewModel> elementsTaskPaneContainerClient,
            IRefreshRunner refreshRunner,
            IReportHighlightViewModel reportHighlightViewModel,
            ApplicationDataStorage applicationDataStorage,
            ICopyMoveSheetService copyMoveSheetService,
            ICellExplorerService cellExplorerService,
            IReportMessageClient reportMessageClient,
            IManageGroupsClient manageGroupsClient,
            IFindReplaceClient findReplaceClient,
            ProductFeatures supportedFeatures)
        {
            this.ApplicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));
            this.ApplicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.RibbonViewModel = ribbonViewModel ?? throw new ArgumentNullException(nameof(ribbonViewModel));
            this.ElementsTaskPaneContainerClient = elementsTaskPaneContainerClient ?? throw new ArgumentNullException(nameof(elementsTaskPaneContainerClient));
            this.RefreshRunner = refreshRunner ?? throw new ArgumentNullException(nameof(refreshRunner));
            this.ReportHighlightViewModel = reportHighlightViewModel ?? throw new ArgumentNullException(nameof(reportHighlightViewModel));
            this.ApplicationDataStorage = applicationDataStorage ?? throw new ArgumentNullException(nameof(applicationDataStorage));
            this.CopyMoveSheetService = copyMoveSheetService ?? throw new ArgumentNullException(nameof(copyMoveSheetService));
            this.CellExplorerService = cellExplorerService ?? throw new ArgumentNullException(nameof(cellExplorerService));
            this.reportMessageClient = reportMessageClient ?? throw new ArgumentNullException(nameof(reportMessageClient));
            this.manageGroupsClient = manageGroupsClient ?? throw new ArgumentNullException(nameof(manageGroupsClient));
            this.findReplaceClient = findReplaceClient ?? throw new ArgumentNullException(nameof(findReplaceClient));
            this.SupportedFeatures = supportedFeatures;
            this.logOnViewModel = ribbonViewModel.LogOnViewModel;

            // These handlers tie the closing of panes and dialogs to log off, and the loading of
            // workbooks to log on.
            this.logOnViewModel.LogOffStarted += this.LogOnViewModelLogOffStarted;
            this.ApplicationSession.AuthenticationStatusChanged += this.ApplicationSessionAuthenticationStatusChanged;

            ribbonViewModel.SetApplicationViewModel(this);
            ribbonViewModel.SetFindReplaceClient(findReplaceClient);
            ribbonViewModel.SetManageGroupsClient(manageGroupsClient);
        }

        public ApplicationSession ApplicationSession { get; }

        public ISpreadsheetApplicationClient ApplicationClient { get; }

        public RibbonViewModel RibbonViewModel { get; }

        public ProductFeatures SupportedFeatures { get; }

        public ICopyMoveSheetService CopyMoveSheetService { get; }

        public ICellExplorerService CellExplorerService { get; }

        public IReportHighlightViewModel ReportHighlightViewModel { get; }

        public ApplicationDataStorage ApplicationDataStorage { get; }

        public ITaskPaneContainerClient<TaskPaneViewModel> ElementsTaskPaneContainerClient { get; }

        public IRefreshRunner RefreshRunner { get; }

        public void AddTaskPane(IWorkbookClient workbookClient)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            // Panes are keyed by the workbook identity.
            this.ElementsTaskPaneContainerClient.AddTaskPane(workbookClient.Identity);
        }

        /// <summary>
        /// Loads the report definition stored in the workbook into the session's document manager.
        /// </summary>
        public bool LoadDocument(IWorkbookClient workbookClient)
        {
            return this.ApplicationDataStorage.LoadDocument(workbookClient);
        }

        /// <summary>
        /// Makes the workbook's data session the active one and shows its active sheet in the task
        /// pane.
        /// </summary>
        public void SetActiveWorkbook(IWorkbookClient workbookClient)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            // A missing or invalid data session leaves the current active session in place, but
            // the sheet and ribbon are still refreshed.
            var dataSession = this.ApplicationSession.GetDataSession(workbookClient.Identity);
            if (dataSession != null && dataSession.IsValid)
            {
                this.ApplicationSession.SetActiveDataSession(dataSession);
            }

            this.SetActiveSheet(workbookClient);
            // Makes the ribbon query the state of its controls again.
            this.ApplicationClient.RibbonClient.InvalidateAllControls();
        }

        /// <summary>
        /// Shows the active sheet of the active workbook in that workbook's task pane.
        /// </summary>
        public void SetActiveSheet()
        {
            // Does nothing when logged off or when no workbook is active.
            if (!this.ApplicationSession.IsLoggedIn || !this.ApplicationClient.HasActiveWorkbook)
            {
                return;
            }

            this.SetActiveSheet(this.ApplicationClient.GetActiveWorkbookClient());
            this.ApplicationClient.RibbonClient.InvalidateAllControls();
        }

        public void ReloadSelectionDefinition()
        {
            if (!this.ApplicationClient.HasActiveWorkbook)
            {
                return;
            }

            // Does nothing when the workbook has no task pane.
            this.GetTaskPaneViewModel(this.ApplicationClient.GetActiveWorkbookClient())?.ReloadSelectionDefinition();
        }

        public void SetTaskPaneVisibility(bool show)
        {
            var workbookClient = this.ApplicationClient.GetActiveWorkbookClient();
            // No active workbook, or a workbook without a pane, leaves visibility and the ribbon
            // unchanged.
            if (workbookClient == null || !this.ElementsTaskPaneContainerClient.Exists(workbookClient.Identity))
            {
                return;
            }

            if (show)
            {
                this.ElementsTaskPaneContainerClient.Show(workbookClient.Identity, true);
            }
            else
            {
                this.ElementsTaskPaneContainerClient.Hide(workbookClient.Identity, true);
            }

            this.ApplicationClient.RibbonClient.InvalidateAllControls();
        }

        public void CloseMessageList(Identity workbookIdentity)
        {
            this.reportMessageClient.Close(workbookIdentity);
        }

        public void CloseManageGroups(Identity workbookIdentity)
        {
            this.manageGroupsClient.Close(workbookIdentity);
        }

        /// <summary>
        /// Report groups can be updated where they are enabled and supported and the workbook's
        /// document holds groups.
        /// </summary>
        public bool CanUpdateReportGroups(IWorkbookClient workbookClient)
        {
            // The feature checks come before the session and document lookups.
            if (workbookClient == null || !RibbonViewModel.AreReportGroupsEnabled || !this.RibbonViewModel.AreReportGroupsSupported())
            {
                return false;
            }

            var dataSession = this.ApplicationSession.GetDataSession(workbookClient.Identity);
            var document = this.ApplicationSession.DocumentManager.GetDocument(workbookClient.GetDocumentId());
            if (dataSession == null || document == null)
            {
                return false;
            }

            // A new service is built for each check.
            return this.CreateUpdateReportGroupsService(workbookClient, dataSession, document).CanUpdateGroups(workbookClient);
        }

        /// <summary>
        /// Updates the groups on the given unprotected worksheets.
        /// </summary>
        public void UpdateReportGroups(IWorkbookClient workbookClient, IEnumerable<IWorksheetClient> worksheets)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (worksheets == null)
            {
                throw new ArgumentNullException(nameof(worksheets));
            }

            var dataSession = this.ApplicationSession.GetDataSession(workbookClient.Identity);
            var document = this.ApplicationSession.DocumentManager.GetDocument(workbookClient.GetDocumentId());
            if (dataSession == null || document == null)
            {
                return;
            }

            // Protected sheets are left out of the scope, so only unprotected sheets are updated.
            var scope = new ReportScope { SheetIds = worksheets.Where(w => !w.IsProtected).Select(w => w.GetSheetId()).ToList() };
            var service = this.CreateUpdateReportGroupsService(workbookClient, dataSession, document);
            if (!service.CanUpdateGroups(workbookClient, scope))
            {
                // The user gets an error when the scope holds nothing to update.
                this.ApplicationClient.DialogClient.ShowError(Resources.NoGroupsUpdateErrorMessage);
                return;
            }

            // Busy state is outermost, screen updates are off inside it, and report highlighting
            // is suspended for the scope only around the update itself.
            this.ApplicationClient.ExecuteAsBusy(() =>
                this.ApplicationClient.ExecuteWithoutScreenUpdates(() =>
                    this.ReportHighlightViewModel.ExecuteWithoutFormatting(workbookClient, scope, () => service.UpdateGroups(workbookClient, scope))));
        }

        /// <summary>
        /// Saving stores the definition, so the status of the saved workbook's task pane is read
        /// again.
        /// </summary>
        public void OnWorkbookBeforeSave(string bookName)
        {
            // A book name that matches no known container does nothing.
            var workbookClient = this.ApplicationClient.GetContainerClient(bookName);
            if (workbookClient != null)
            {
                this.GetTaskPaneViewModel(workbookClient)?.ReloadStatus();
            }
        }

        public bool IsWorkbookMissingDocument(IWorkbookClient workbookClient)
        {
            return this.ApplicationDataStorage.IsWorkbookMissingDocument(workbookClient);
        }

        private UpdateReportGroupsService CreateUpdateReportGroupsService(IWorkbookClient workbookClient, DataSession dataSession, OfficeConnect.DocumentModel.Document document)
        {
            var documentManager = this.ApplicationSession.DocumentManager;
            return new UpdateReportGroupsService(
                documentManager,
                dataSession,
                this.ApplicationClient,
                new UpdateLocationsService(workbookClient.LocationManager, documentManager, document));
        }

        private void SetActiveSheet(IWorkbookClient workbookClient)
        {
            var taskPaneViewModel = this.GetTaskPaneViewModel(workbookClient);
            if (taskPaneViewModel == null)
            {
                return;
            }

            var worksheetClient = workbookClient.GetActiveWorksheetClient();
            var document = this.ApplicationSession.DocumentManager.GetDocument(workbookClient.GetDocumentId());
            // With no active worksheet or no document, the pane is given a null sheet.
            var sheet = worksheetClient != null ? document?.GetSheet(worksheetClient.GetSheetId()) : null;
            taskPaneViewModel.SetActiveSheet(sheet);
        }

        private TaskPaneViewModel GetTaskPaneViewModel(IWorkbookClient workbookClient)
        {
            return workbookClient != null && this.ElementsTaskPaneContainerClient.Exists(workbookClient.Identity)
                ? this.ElementsTaskPaneContainerClient.GetViewModel(workbookClient.Identity)
                : null;
        }

        /// <summary>
        /// A running refresh cancels the log off; otherwise the panes and dialogs tied to the
        /// session are closed before it ends.
        /// </summary>
        private void LogOnViewModelLogOffStarted(object sender, LogOffStartedEventArgs e)
        {
            // Setting Cancel stops the log off, and nothing is closed.
            if (this.RefreshRunner.IsRefreshInProgress())
            {
                this.ApplicationClient.DialogClient.ShowError(Resources.LogOutCanceledActiveRefreshError);
                e.Cancel = true;
                return;
            }

            // Dialogs are closed, messages cleaned up and highlights cleared before the task panes
            // are removed.
            this.findReplaceClient.CloseAll();
            this.manageGroupsClient.CloseAll();
            this.reportMessageClient.CleanUp();
            this.ReportHighlightViewModel.ClearAllFormatting();
            this.ElementsTaskPaneContainerClient.RemoveAll();
        }

        /// <summary>
        /// After log on the definitions of the open workbooks are loaded and their task panes
        /// added; after log off only the ribbon is refreshed.
        /// </summary>
        private void ApplicationSessionAuthenticationStatusChanged(object sender, AuthenticationStatusChangedEventArgs e)
        {
            if (e.IsLoggedIn)
            {
                // The open workbooks are read into a list before any of them is loaded.
                foreach (var workbookClient in this.ApplicationClient.GetAllOpenContainerClients().ToList())
                {
                    // The load result is not used. Whether a pane is added depends on the data
                    // session alone.
                    this.LoadDocument(workbookClient);
                    var dataSession = this.ApplicationSession.GetDataSession(workbookClient.Identity);
                    // Panes are added only for editable workbooks with a valid session and no pane
                    // yet, so logging on again adds no duplicates.
                    if (dataSession != null && dataSession.IsValid && workbookClient.IsEditable
                        && !this.ElementsTaskPaneContainerClient.Exists(workbookClient.Identity))
                    {
                        this.AddTaskPane(workbookClient);
                        this.ElementsTaskPaneContainerClient.Show(workbookClient.Identity);
                    }
                }

                if (this.ApplicationClient.HasActiveWorkbook)
                {
                    // The active workbook is set after all panes exist, so its pane can show the
                    // active sheet.
                    this.SetActiveWorkbook(this.ApplicationClient.GetActiveWorkbookClient());
                }
            }

            // The ribbon is refreshed on both log on and log off.
            this.ApplicationClient.RibbonClient.InvalidateAllControls();
        }
    }
}
