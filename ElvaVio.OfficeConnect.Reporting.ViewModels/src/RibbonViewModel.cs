/*
 * Backs the spreadsheet ribbon: each command finds the active workbook client through the
 * application view model, looks up its data session and report document, and then hands the work
 * to a service (hierarchies, report groups, suppression, copy/paste, repeating reports) or to a
 * dialog client. Only three dependencies come through the constructor; the application view model,
 * updater, find/replace client and manage-groups client arrive through Set methods.
 * SetApplicationViewModel must run before most commands, because it creates the ribbon state and
 * the content helper that they read. Feature-support answers are computed on first use, cached in
 * nullable fields, and cleared whenever the session reports a log-in. A few commands write
 * diagnostic output or build report content from random orderings and made-up elements.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.ViewModels.Properties;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.OfficeConnect.Windows.Wpf;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// View model for RibbonUI in OfficeConnect
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Refactoring this issue into another class should be aligned with a future milestone.")]
    public class RibbonViewModel
    {
        /// <summary>
        /// The start client
        /// </summary>
        private readonly IProcessStartClient processStartClient;

        /// <summary>
        /// Update Elements Service Manager
        /// </summary>
        private readonly Services.IGetElementsService updateElementsServiceManager;

        /// <summary>
        /// The report content helper
        /// </summary>
        private IReportContentHelper reportContentHelper;

        /// <summary>
        /// The find/replace client
        /// </summary>
        private IFindReplaceClient findReplaceClient;

        /// <summary>
        /// The report groups overview client
        /// </summary>
        private IManageGroupsClient manageGroupsClient;

        /// <summary>
        /// The application view model
        /// </summary>
        private IApplicationViewModel applicationViewModel;

        /// <summary>
        /// The application updater:
        /// </summary>
        private ApplicationUpdater applicationUpdater;

        /// <summary>
        /// A flag that indicates whether Cell Explorer is supported.
        /// Null indicates unknown.
        /// </summary>
        private bool? isCellExplorerSupported;

        /// <summary>
        /// A flag that indicates whether label suppression is supported.
        /// Null indicates unknown.
        /// </summary>
        private bool? isLabelSuppressionSupported;

        /// <summary>
        /// A flag that indicates whether report groups are supported.
        /// Null indicates unknown.
        /// </summary>
        private bool? areReportGroupsSupported;

        /// <summary>
        /// Initializes a new instance of the <see cref="RibbonViewModel"/> class
        /// </summary>
        /// <param name="processStartClient">The process start client</param>
        /// <param name="updateElementsServiceManager">Update Elements Service Manager</param>
        /// <param name="logOnViewModel">View Model associated with logging in or logging out.</param>
        public RibbonViewModel(IProcessStartClient processStartClient, Services.IGetElementsService updateElementsServiceManager, ILogOnViewModel logOnViewModel)
        {
            // Null is rejected up front so later commands can dereference these fields without
            // checks. The other collaborators are not set here and stay null until their Set
            // methods are called.
            this.processStartClient = processStartClient ?? throw new ArgumentNullException("processStartClient");
            this.updateElementsServiceManager = updateElementsServiceManager ?? throw new ArgumentNullException("updateElementsServiceManager");
            this.LogOnViewModel = logOnViewModel ?? throw new ArgumentNullException("logOnViewModel");
        }

        /// <summary>
        /// Gets a value indicating whether the feature is enabled by the user setting
        /// </summary>
        public static bool AreReportGroupsEnabled
        {
            get
            {
                bool result;
                // AppSettings yields null for a missing key, and bool.TryParse fails on null or on
                // any text other than true/false. Case and surrounding whitespace are ignored, so
                // "False" parses to false, while "0" or "no" fails to parse.
                if (!bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["EnableReportGroups"], out result))
                {
                    // A missing or unparsable setting counts as enabled. Only a value that parses
                    // to false turns report groups off.
                    return true;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the ribbon state
        /// </summary>
        public MenuState RibbonState { get; private set; }

        /// <summary>
        /// Gets the log on view model.
        /// </summary>
        public ILogOnViewModel LogOnViewModel
        {
            get;
        }

        /// <summary>
        /// Gets the view model for the task pane on the current worksheet.
        /// </summary>
        /// <value>
        /// View model for the task pane.
        /// </value>
        public TaskPaneViewModel TaskPaneViewModel
        {
            get
            {
                // This is looked up again on every access rather than cached, so it always
                // reflects whichever workbook is active at that moment.
                var workbookClient = this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient();

                // Null when no workbook is active. ApplySiblingsAsGroup and
                // ApplyImmediateDescendantsAsGroup check for this, but
                // ShowSheetCriteriaSelectionDialog and ApplyTestGroup use the result directly.
                return workbookClient != null
                    ? this.applicationViewModel.ElementsTaskPaneContainerClient.GetViewModel(workbookClient.Identity)
                    : null;
            }
        }

        /// <summary>
        /// Open online helpe
        /// </summary>
        public void OpenOnlineHelp()
        {
            // The help address comes from the resource strings and must parse as an absolute URI.
            // Relative or malformed text skips the launch and falls through to the message.
            if (Uri.TryCreate(Strings.OfficeConnectHelpUrl, UriKind.Absolute, out Uri uri))
            {
                this.processStartClient.Start(uri);
                return;
            }

            this.applicationViewModel.ApplicationClient.DialogClient
                .ShowMessage(Strings.OfficeConnectHelpNotValid);
        }

        /// <summary>
        /// Sets the application updater
        /// </summary>
        /// <param name="applicationUpdater">The application updater</param>
        public void SetApplicationUpdater(ApplicationUpdater applicationUpdater)
        {
            // CheckForUpdates uses this field without a null check, so this setter must be called
            // first.
            this.applicationUpdater = applicationUpdater ?? throw new ArgumentNullException("applicationUpdater");
        }

        /// <summary>
        /// Sets the application view model to be used by this view model
        /// </summary>
        /// <param name="applicationViewModel">The application view model</param>
        public void SetApplicationViewModel(IApplicationViewModel applicationViewModel)
        {
            // Everything below depends on this view model, which is why RibbonState and the
            // content helper are built here rather than in the constructor.
            this.applicationViewModel = applicationViewModel ?? throw new ArgumentNullException("applicationViewModel");
            // MenuState combines the application state with the log-on state. Later checks such as
            // CanEditDocument and IsActiveWorksheetPlanning read from it.
            this.RibbonState = new MenuState(this.applicationViewModel, this.LogOnViewModel);
            this.reportContentHelper = new ReportContentHelper(this.applicationViewModel.ApplicationSession, this.applicationViewModel.ApplicationClient);
            // The handler resets all three cached feature flags whenever the session reports a
            // log-in. The next IsCellExplorerSupported, IsLabelSuppressionSupported or
            // AreReportGroupsSupported call then reads SupportedFeatures again for the new
            // connection. A log-out leaves the cached values in place.
            this.applicationViewModel.ApplicationSession.AuthenticationStatusChanged += (sender, e) =>
            {
                if (e.IsLoggedIn)
                {
                    this.isCellExplorerSupported = null;
                    this.isLabelSuppressionSupported = null;
                    this.areReportGroupsSupported = null;
                }
            };
        }

        /// <summary>
        /// Sets the find/replace client.
        /// </summary>
        /// <param name="findReplaceClient">The find/replace client.</param>
        public void SetFindReplaceClient(IFindReplaceClient findReplaceClient)
        {
            // Until this is called, ShowFindReplaceDialog does nothing, because it uses a
            // null-conditional call on this field.
            this.findReplaceClient = findReplaceClient ?? throw new ArgumentNullException("findReplaceClient");
        }

        /// <summary>
        /// Sets the groups overview client.
        /// </summary>
        /// <param name="manageGroupsClient">The report groups overview client.</param>
        public void SetManageGroupsClient(IManageGroupsClient manageGroupsClient)
        {
            // Until this is called, ShowManageGroupsDialog passes its checks but shows no dialog.
            this.manageGroupsClient = manageGroupsClient ?? throw new ArgumentNullException("manageGroupsClient");
        }

        /// <summary>
        /// Checks for updates
        /// </summary>
        public void CheckForUpdates()
        {
            // Dereferences the updater without checking it, so SetApplicationUpdater must already
            // have run.
            applicationUpdater.Update(true);
        }

        /// <summary>
        /// Show about dialog form
        /// </summary>
        public void ShowAbout()
        {
            this.applicationViewModel.ApplicationClient.DialogClient.ShowAboutForm();
        }

        /// <summary>
        /// Shows label definitions
        /// </summary>
        public void ShowLabelDefinitions()
        {
            // Delegates to the helper created in SetApplicationViewModel, which holds the session
            // and the application client.
            this.reportContentHelper.ShowLabelDefinitions();
        }

        /// <summary>
        /// Shows document properties
        /// </summary>
        public void ShowDocumentProperties()
        {
            var applicationClient = this.applicationViewModel.ApplicationClient;
            // The document manager is captured once because it is handed to both the suppression
            // service and the definition service below.
            var documentManager = this.applicationViewModel.ApplicationSession.DocumentManager;
            var workbookClient = applicationClient.GetActiveWorkbookClient();
            var dataSession = this.applicationViewModel.ApplicationSession.GetDataSession(workbookClient.Identity);
            // The clone flag makes the dialog edit a deep copy. If the user cancels, the stored
            // definition is left untouched. When the workbook has no document id yet, a new
            // unsaved definition is returned instead.
            var updatedDefinition = this.GetOrCreateReportDocumentDefinition(workbookClient, dataSession, dataSession.DataInstance.DataAdapterId, true);
            // This reference is taken before the dialog runs, so that the suppressions afterwards
            // can be compared against it.
            var originalSuppressions = updatedDefinition.Suppressions;

            // The properties dialog is created according to whether report groups are supported,
            // which uses the cached flag.
            var documentPropertiesClient = applicationClient.GetDocumentPropertiesClient(this.AreReportGroupsSupported());

            // The calendar bounds are passed to the dialog so that the report date can be chosen
            // within the range the data session knows.
            var earliestCalendarDate = dataSession.CalendarManager.EarliestCalendarDate;
            var latestCalendarDate = dataSession.CalendarManager.LatestCalendarDate;

            // Nothing is written unless the dialog returns true.
            if (documentPropertiesClient.ShowDialog(dataSession, updatedDefinition, earliestCalendarDate, latestCalendarDate))
            {
                // Suppressions are compared with Equals. When they differ, the write happens
                // inside the suppression service's ExecuteWithoutSuppression delegate; when they
                // match, the same write is done directly.
                if (!originalSuppressions.Equals(updatedDefinition.Suppressions))
                {
                    // Update the suppression(s)
                    var suppressionManager = new ReportSuppressionServie(documentManager, workbookClient, applicationClient);
                    suppressionManager.ExecuteWithoutSuppression(() =>
                        {
                            // A new definition service is built for each write. It stores the
                            // edited copy back against this workbook's document.
                            var service = new DocumentDefinitionService(workbookClient, documentManager);
                            service.UpdateDefinition(updatedDefinition);
                        });
                }
                else
                {
                    var service = new DocumentDefinitionService(workbookClient, documentManager);
                    service.UpdateDefinition(updatedDefinition);
                }
            }
        }

        /// <summary>
        /// Shows selection properties
        /// </summary>
        public void ShowSelectionProperties()
        {
            this.reportContentHelper.ShowSelectionProperties();
        }

        /// <summary>
        /// Shows the find/replace dialog.
        /// </summary>
        /// <param name="viewMode">The view mode.</param>
        public void ShowFindReplaceDialog(FindReplaceViewMode viewMode)
        {
            // The dialog is keyed by the active workbook's identity. If no find/replace client has
            // been set, the whole call is skipped.
            this.findReplaceClient?.ShowDialog(this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient().Identity, viewMode);
        }

        /// <summary>
        /// Shows user settings
        /// </summary>
        public void ShowUserSettings()
        {
            // The settings dialog receives the cached report-groups flag, so it reflects the value
            // from the last log-in or the first query.
            this.applicationViewModel.ApplicationClient.DialogClient.ShowUserSettingsDialog(this.AreReportGroupsSupported());
        }

        /// <summary>
        /// Sets the task pane visibility
        /// </summary>
        /// <param name="show">
        /// if set to <c>true</c> the task pane will be shown, otherwise it will be hidden
        /// </param>
        public void SetTaskPaneVisibility(bool show)
        {
            this.applicationViewModel.SetTaskPaneVisibility(show);
        }

        /// <summary>
        /// Refreshes the selected range within the active sheet on the active workbook.
        /// </summary>
        public async Task RefreshSelectedRange()
        {
            // The four refresh commands differ only in which RefreshRunner method they call with
            // the active workbook client. ConfigureAwait(false) lets the continuation after the
            // await run off the calling synchronization context.
            await this.applicationViewModel.RefreshRunner.RefreshSelectedRange(this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient()).ConfigureAwait(false);
        }

        /// <summary>
        /// Refreshes the currently selected worksheets within the active workbook.
        /// </summary>
        public async Task RefreshSelectedSheets()
        {
            await this.applicationViewModel.RefreshRunner.RefreshSelectedSheets(this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient()).ConfigureAwait(false);
        }

        /// <summary>
        /// Refreshes the active sheet on the active workbook.
        /// </summary>
        public async Task RefreshActiveSheet()
        {
            await this.applicationViewModel.RefreshRunner.RefreshActiveSheet(this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient()).ConfigureAwait(false);
        }

        /// <summary>
        /// Refreshes the active workbook.
        /// </summary>
        public async Task RefreshActiveWorkbook()
        {
            await this.applicationViewModel.RefreshRunner.RefreshWorkbook(this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient()).ConfigureAwait(false);
        }

        /// <summary>
        /// Clears all the data in the active worksheet
        /// </summary>
        public void ClearData()
        {
            // With no workbook open there is nothing to clear, so the command returns quietly.
            if (!this.applicationViewModel.ApplicationClient.HasActiveWorkbook)
            {
                return;
            }

            var workbookClient = this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient();
            var dataSession = this.applicationViewModel.ApplicationSession.GetDataSession(workbookClient.Identity);
            // An invalid data session also ends the command quietly.
            if (!dataSession.IsValid)
            {
                return;
            }

            // If we don't have a valid session, then we won't have a document.
            var document = this.applicationViewModel.ApplicationSession.DocumentManager.GetDocument(workbookClient);
            // The helper receives both the workbook client and its document so that it can clear
            // cell content and document state together.
            ClearContentHelper.ClearContent(this.applicationViewModel.ApplicationClient, workbookClient, document, this.applicationViewModel.ApplicationSession.DocumentManager);
        }

        /// <summary>
        /// Updates the elements
        /// </summary>
        public async void UpdateElements()
        {
            // Because this is async void, callers cannot await it. Any exception not caught below
            // goes to the synchronization context instead of back to the ribbon caller.
            try
            {
                var workbookClient = this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient();
                var dataSession = this.applicationViewModel.ApplicationSession.GetDataSession(workbookClient.Identity);
                // CheckSession returning false stops the update before any request is made.
                if (!dataSession.CheckSession())
                {
                    return;
                }

                // MostCurrent is the option the ribbon requests; the service then fills the
                // session for this workbook's identity.
                await this.updateElementsServiceManager.GetElements(workbookClient.Identity, dataSession, GetElementsOption.MostCurrent).ConfigureAwait(false);
            }
            catch (ElementAccessException)
            {
                // Failing to reach elements is logged as information rather than surfaced, so the
                // ribbon command ends without an error dialog.
                Logger.WriteInformation("The Update Elements operation started by the ribbon was unable to access elements.");
            }
            catch (AggregateException ex) when (ex.Flatten().InnerException is OperationCanceledException)
            {
                Logger.WriteInformation("The Update Elements operation started by the ribbon was was canceled.");
            }
            catch (OperationCanceledException)
            {
                // This also catches TaskCanceledException, which derives from
                // OperationCanceledException.
                Logger.WriteInformation("The Update Elements operation started by the ribbon was was canceled.");
            }
        }

        /// <summary>
        /// Executes the update grups operation
        /// </summary>
        public void UpdateGroups()
        {
            var workbookClient = this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient();
            // No active workbook means there are no groups to update.
            if (workbookClient == null)
            {
                return;
            }

            // Every worksheet in the workbook is included, not only report sheets or selected
            // sheets. The list is materialized so that it can be counted and then passed on.
            var reportSheetClients = workbookClient.WorksheetClients.ToList();
            if (reportSheetClients.Count > 0)
            {
                // The update is skipped for a workbook with no worksheet clients.
                this.applicationViewModel.UpdateReportGroups(workbookClient, reportSheetClients);
            }
        }

        /// <summary>
        /// Shows the manage groups dialog.
        /// </summary>
        public void ShowManageGroupsDialog()
        {
            var workbookClient = this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient();
            // The workbook client is not null-checked before its Identity is read, so an active
            // workbook is assumed here.
            var session = this.applicationViewModel.ApplicationSession.GetDataSession(workbookClient.Identity);
            var document = this.GetDocument(workbookClient);

            // Both a data session and a loaded document are required before the dialog can open.
            if (session == null || document == null)
            {
                return;
            }

            this.manageGroupsClient?.ShowDialog(workbookClient);
        }

        /// <summary>
        /// Executes the update grups in selection operation
        /// </summary>
        public void UpdateGroupsInSelection()
        {
            var workbookClient = this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient();
            if (workbookClient == null)
            {
                return;
            }

            // Each guard below returns quietly, so a selection that does not qualify produces no
            // message.
            var reportSheetClient = workbookClient.GetActiveWorksheetClient();
            if (reportSheetClient == null)
            {
                return;
            }

            var sheetId = reportSheetClient.GetSheetId();
            // A default Guid means the sheet has no id assigned yet. Protected sheets are skipped
            // because updating groups would write to them.
            if (sheetId == default(Guid) || reportSheetClient.IsProtected)
            {
                return;
            }

            // The update runs only over the selected rows or columns of the active worksheet.
            var reportScope = GetSelectedScope(reportSheetClient);

            // GetSelectedScope returns null for plain cells or a mix of rows and columns, so such
            // selections are ignored.
            if (reportScope == null)
            {
                return;
            }

            // The private overload performs the document, session and group checks and then runs
            // the update.
            this.UpdateGroups(reportScope);
        }

        /// <summary>
        /// Executes the update groups in selected sheets operation
        /// </summary>
        public void UpdateGroupsInSelectedSheets()
        {
            var workbookClient = this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient();
            // There is no null check here: with no active workbook, GetSelectedSheetsScope throws
            // ArgumentNullException.
            var reportScope = GetSelectedSheetsScope(this.applicationViewModel.ApplicationClient, workbookClient);
            this.UpdateGroups(reportScope);
        }

        /// <summary>
        /// Refreshes the hierarchies on the specific workbook selection
        /// </summary>
        public void UpdateHierarchiesInSelection()
        {
            var client = this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient();
            if (client == null)
            {
                return;
            }

            var reportSheetClient = client.GetActiveWorksheetClient();
            if (reportSheetClient == null)
            {
                return;
            }

            var sheetId = reportSheetClient.GetSheetId();
            if (sheetId == default(Guid) || reportSheetClient.IsProtected)
            {
                return;
            }

            // This uses the same row-or-column scope rules as UpdateGroupsInSelection.
            var reportScope = GetSelectedScope(reportSheetClient);

            if (reportScope == null)
            {
                return;
            }

            // A new hierarchy service is created for each command, with the workbook's own
            // location manager.
            var service = new ReportHierarchyService(this.applicationViewModel.ApplicationSession.DocumentManager, client.LocationManager);
            var result = service.UpdateHierarchies(
                this.applicationViewModel.ApplicationSession.GetDataSession(client.Identity),
                client,
                reportSheetClient,
                reportScope);

            // The result reports which rows or columns the hierarchy update wants refreshed. It is
            // shown to the user rather than refreshed here.
            var reportScopeToShow = result.ReportScope;

            if (reportScopeToShow?.Rows != null)
            {
                // Rows take precedence over columns. For example, a result with Rows 3 and 5 shows
                // "Rows To Refresh:" followed by "3,5" on the next line.
                this.applicationViewModel.ApplicationClient.DialogClient.ShowMessage(string.Format(CultureInfo.CurrentCulture, "Rows To Refresh:\n{0}", string.Join(",", reportScopeToShow.Rows)));
            }
            else if (reportScopeToShow?.Columns != null)
            {
                this.applicationViewModel.ApplicationClient.DialogClient.ShowMessage(string.Format(CultureInfo.CurrentCulture, "Columns To Refresh:\n{0}", string.Join(",", reportScopeToShow.Columns)));
            }
        }

        /// <summary>
        /// Refreshes the hierarchies on the selected sheets of the specific workbook
        /// </summary>
        public void UpdateHierarchiesInSelectedSheets()
        {
            var client = this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient();
            if (client == null)
            {
                return;
            }

            var service = new ReportHierarchyService(this.applicationViewModel.ApplicationSession.DocumentManager, client.LocationManager);
            // This overload works on every selected worksheet, including protected ones, unlike
            // UpdateGroupsInSelectedSheets.
            service.UpdateHierarchies(
                this.applicationViewModel.ApplicationSession.GetDataSession(client.Identity),
                client,
                client.SelectedWorksheetClients);
        }

        /// <summary>
        /// Refreshes the hierarchies on the specific workbook
        /// </summary>
        public void UpdateHierarchies()
        {
            var client = this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient();
            if (client == null)
            {
                return;
            }

            var service = new ReportHierarchyService(this.applicationViewModel.ApplicationSession.DocumentManager, client.LocationManager);
            // With no scope or sheet list, this overload updates hierarchies across the whole
            // workbook.
            service.UpdateHierarchies(
                this.applicationViewModel.ApplicationSession.GetDataSession(client.Identity),
                client);
        }

        /// <summary>
        /// Shows the copy/move sheet dialog
        /// </summary>
        public void ShowCopyMoveSheetDialog()
        {
            // The copy/move handler runs inside ExecuteWithoutFormatting, so the adaptive-cell
            // highlighting is kept out of the way while sheets are copied or moved.
            this.applicationViewModel.ReportHighlightViewModel.ExecuteWithoutFormatting(this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient(),
                () =>
                {
                    CopyMoveSheetHandler.StartCopyMoveSheet(
                        this.applicationViewModel.ApplicationClient,
                        this.applicationViewModel.ApplicationClient.DialogClient,
                        this.applicationViewModel.CopyMoveSheetService,
                        this.applicationViewModel.ApplicationDataStorage);
                });
        }

        /// <summary>
        /// Show Cell Explorer
        /// </summary>
        public void ExploreSelection()
        {
            // The cell explorer service reads the current selection. A null result means there is
            // nothing to explore, and no window is shown.
            var cellExplorerResult = this.applicationViewModel.CellExplorerService.GetCellExplorerResult();
            if (cellExplorerResult != null)
            {
                // Invoke ExploreCell UI
                this.applicationViewModel.ApplicationClient.CellExplorerClient.ShowCellExplorer(cellExplorerResult);
            }
        }

        /// <summary>
        /// Shows the edit sheet criteria selection dialog
        /// </summary>
        public void ShowSheetCriteriaSelectionDialog()
        {
            // TaskPaneViewModel is used without a null check, so this needs an active workbook.
            this.TaskPaneViewModel.ReportFiltersViewModel.ShowFilterSelection();
        }

        /// <summary>
        /// Shows the repeating reports dialog.
        /// </summary>
        public void ShowRepeatingReportsDialog()
        {
            // Repeating reports change the workbook structure, so the command is refused when the
            // ribbon state forbids that.
            if (!this.RibbonState.CanEditWorkbookStructure)
            {
                return;
            }

            var applicationClient = this.applicationViewModel.ApplicationClient;
            var workbookClient = applicationClient.GetActiveWorkbookClient();
            if (workbookClient == null)
            {
                return;
            }

            var worksheetClient = workbookClient.GetActiveWorksheetClient();
            if (worksheetClient == null)
            {
                return;
            }

            // The null-conditional chain yields null when there is no document, no sheet entry for
            // this worksheet, or no report definition on it. All three cases end the command
            // below.
            var document = this.GetActiveDocument();
            var sheet = document
                ?.GetSheet(worksheetClient.GetSheetId())
                ?.GetDefinition<ReportSheetDefinition>();

            if (sheet == null)
            {
                return;
            }

            var dataSession = this.applicationViewModel.ApplicationSession.GetDataSession(workbookClient.Identity);
            // Collects the distinct element types from all enabled criteria of the sheet. If the
            // sheet has no criteria, the null-conditional call makes the whole expression null,
            // and that null is passed on to the dialog.
            var elementTypes = sheet.Criteria?.GetElementIdentities(dataSession.DataInstance, ReportElementFilterOptions.AllEnabled)
                .Select(i => i.ElementType)
                .Distinct();

            // The selection dialog is given the sheet name and the element types. It returns a
            // result whose IsSuccessful flag tells whether to continue.
            var repeatingReportResult = applicationClient.RepeatingReportClient.GetSelection(
                dataSession,
                worksheetClient.SheetName,
                elementTypes);
            if (repeatingReportResult.IsSuccessful)
            {
                var service = new RepeatingReportService(dataSession, applicationClient, this.applicationViewModel.ApplicationSession.DocumentManager, this.applicationViewModel.RefreshRunner);
                // Formatting is suspended for this workbook while the repeating sheets are
                // created, and resumed right after Create returns.
                this.applicationViewModel.ReportHighlightViewModel.SuppressFormatting(workbookClient);
                service.Create(workbookClient, worksheetClient, repeatingReportResult, document);

                this.applicationViewModel.ReportHighlightViewModel.ResumeFormatting(workbookClient);
            }
        }

        /// <summary>
        /// Gets an action to invoke when an unimplemented ribbon action is selected
        /// </summary>
        /// <returns>An action that will be invoked when an unimplemented ribbon action is selected</returns>
        public Action UnimplementedRibbonAction()
        {
            // Returns a delegate that does nothing, so a ribbon control with no handler yet still
            // has something to invoke.
            return () =>
                {
                };
        }

        /// <summary>
        /// Shows the label suppressions
        /// </summary>
        public void ShowLabelSuppressions()
        {
            // Like ClearData, this quietly does nothing when no workbook is open.
            if (!this.applicationViewModel.ApplicationClient.HasActiveWorkbook)
            {
                return;
            }

            this.reportContentHelper.ShowLabelSuppressions();
        }

        /// <summary>
        /// Determines whether the label suppressions should be enabled
        /// </summary>
        /// <returns>
        /// true - if the label suppressions should be enabled
        /// </returns>
        public bool ShouldEnableLabelSuppressions()
        {
            // The comparison with false means a null RibbonState (before SetApplicationViewModel)
            // does not block the command here; only an explicit false does.
            if (this.RibbonState?.CanEditDocument == false)
            {
                return false;
            }

            var workbookClient = this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient();
            if (workbookClient == null)
            {
                return false;
            }

            // The null-conditional here cannot change the result, because a null workbook already
            // returned. The worksheet client itself may still be null, and it is passed on as is.
            var sheetClient = workbookClient?.GetActiveWorksheetClient();

            // Each workbook identity has its own suppression location client, which decides from
            // the workbook, sheet and document manager whether suppressions can be shown.
            var suppressionLocationClient = this.applicationViewModel.ApplicationClient.GetSuppressionLocationClient(workbookClient.Identity);
            return suppressionLocationClient.CanShow(workbookClient, sheetClient, this.applicationViewModel.ApplicationSession.DocumentManager);
        }

        /// <summary>
        /// Determines if CellExplorer is supported
        /// </summary>
        /// <returns>True if it is supported. Otherwise, False.</returns>
        public bool IsCellExplorerSupported()
        {
            // The assignment inside the parentheses stores the computed bool? and yields it, and
            // .Value unwraps it. The first call reads SupportedFeatures; later calls return the
            // cached answer until the next log-in clears it.
            return this.isCellExplorerSupported ?? (this.isCellExplorerSupported = this.applicationViewModel.SupportedFeatures.HasFlag(ProductFeatures.CellExplorer)).Value;
        }

        /// <summary>
        /// Determines if label suppression is supported.
        /// </summary>
        /// <returns>True if it is supported; otherwise, false.</returns>
        public bool IsLabelSuppressionSupported()
        {
            // This uses the same lazy-cache pattern, but tests the LabelSuppression flag.
            return this.isLabelSuppressionSupported ?? (this.isLabelSuppressionSupported = this.applicationViewModel.SupportedFeatures.HasFlag(ProductFeatures.LabelSuppression)).Value;
        }

        /// <summary>
        /// Determines whether report groups are supported.
        /// </summary>
        /// <returns>True if it is supported; otherwise, false.</returns>
        public bool AreReportGroupsSupported()
        {
            // When the application view model is not set yet, the ReportGroups flag itself is used
            // as the fallback. The answer is then true and stays cached until a log-in clears it.
            return this.areReportGroupsSupported ?? (this.areReportGroupsSupported = (this.applicationViewModel?.SupportedFeatures ?? ProductFeatures.ReportGroups).HasFlag(ProductFeatures.ReportGroups)).Value;
        }

        /// <summary>
        /// Gets a value indicating if the "Suppress Zeros and Blanks" toggle is in the "pressed in" state
        /// </summary>
        public bool IsSuppressZerosAndBlanksPressed
        {
            get
            {
                // Unlike ShouldEnableLabelSuppressions, this reads RibbonState directly, so it
                // requires SetApplicationViewModel to have run.
                if (this.RibbonState.CanEditDocument == false)
                {
                    return false;
                }

                // The toggle mirrors the document definition's AreLocationsHidden flag. With no
                // active document or no report definition, it shows as not pressed.
                return this.GetActiveDocument()
                    ?.GetDefinition<ReportDocumentDefinition>()
                    ?.AreLocationsHidden ?? false;
            }
        }

        /// <summary>
        /// Toggles the "Suppress Zeros and Blanks" toggle button in the "pressed in" state
        /// </summary>
        /// <param name="isSuppressActive">True to suppress zeros and blanks; otherwise, false</param>
        public void SetSuppressZerosAndBlanks(bool isSuppressActive)
        {
            // Read-only documents keep their current suppression state; the toggle request is
            // ignored.
            if (!this.RibbonState.CanEditDocument)
            {
                return;
            }

            var applicationClient = this.applicationViewModel.ApplicationClient;
            var workbookClient = applicationClient.GetActiveWorkbookClient();
            var documentManager = this.applicationViewModel.ApplicationSession.DocumentManager;
            // A new suppression service is built for the active workbook on every toggle. It
            // applies the requested state through SetSuppressedState.
            var suppressionManager = new ReportSuppressionServie(documentManager, workbookClient, applicationClient);

            suppressionManager.SetSuppressedState(isSuppressActive);
        }

        /// <summary>
        /// Copies the report definition for the selected items
        /// </summary>
        /// <param name="isCutOperation">Indicates whether the user is performing a cut operation or a copy operation.</param>
        /// <returns>True if the execution is completed</returns>
        public bool CopyReportDefinition(bool isCutOperation)
        {
            // A null RibbonState or a false CanEditReportingDocument skips the whole copy,
            // including the paste-button refresh.
            if (this.RibbonState?.CanEditReportingDocument ?? false)
            {
                var service = this.GetCopyDefinitionService();
                var selectedLocations = this.applicationViewModel.ApplicationClient.LocationProvider.GetSelectedLocations();

                // The cut flag is passed to validation, because a cut may be subject to different
                // rules than a copy. An invalid result shows its message and copies nothing.
                var ruleResult = service.Validate(selectedLocations, isCutOperation);
                if (!ruleResult.IsValid)
                {
                    var dialogClient = this.applicationViewModel.ApplicationClient.DialogClient;
                    dialogClient.ShowMessage(ruleResult.ErrorMessage);
                }
                else
                {
                    service.Copy(isCutOperation);
                }

                // The ribbon is told to query the paste button again, so its enabled state
                // reflects the clipboard after the copy attempt, or after the rejected one.
                this.applicationViewModel.ApplicationClient.RibbonClient.InvalidatePasteButton();
            }

            // Returns true whether the copy ran, was rejected, or was skipped.
            return true;
        }

        /// <summary>
        /// Determines whether report definition can be pasted
        /// </summary>
        /// <returns>True if the paste operation can be performed</returns>
        public bool CanPasteReportDefinition()
        {
            // All three conditions must hold to allow a paste: the document is editable, the
            // active sheet is known to be non-planning (a null value counts as not allowed), and
            // the clipboard is not empty.
            if (this.RibbonState?.CanEditDocument ?? false)
            {
                // Do not allow paste when the sheet is a planning sheet
                if (this.RibbonState?.IsActiveWorksheetPlanning == false)
                {
                    // A fresh clipboard client is created for each check, so the answer reflects
                    // the clipboard at the time of the call.
                    var clipboardClient = this.applicationViewModel.ApplicationClient.CreateClipboardClient();
                    return !clipboardClient.IsEmpty;
                }
            }

            return false;
        }

        /// <summary>
        /// Performs the paste report definition
        /// </summary>
        public void PasteReportDefinition()
        {
            // The paste conditions are checked again here, because the clipboard or the sheet may
            // have changed since the ribbon last asked.
            if (this.CanPasteReportDefinition())
            {
                var clipboardClient = this.applicationViewModel.ApplicationClient.CreateClipboardClient();
                var pasteService = new PasteDefinitionService(
                    this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient(),
                    this.applicationViewModel.ApplicationSession,
                    this.applicationViewModel.ApplicationClient,
                    clipboardClient);

                var selectedLocations = this.applicationViewModel.ApplicationClient.LocationProvider.GetSelectedLocations();
                // A paste needs at least one selected location as its target. The clipboard is
                // checked again on the new client created above.
                if (selectedLocations.Any() && !clipboardClient.IsEmpty)
                {
                    // ReadData returning null, for example when the clipboard content cannot be
                    // read as a definition, ends the paste silently.
                    var copiedDefinition = clipboardClient.ReadData();
                    if (copiedDefinition == null)
                    {
                        return;
                    }

                    // The validation result decides between pasting and showing a message. An
                    // invalid result with an empty message is dropped without any feedback.
                    var ruleResult = pasteService.Validate(selectedLocations, copiedDefinition);
                    if (ruleResult.IsValid)
                    {
                        pasteService.Paste(copiedDefinition, selectedLocations);
                    }
                    else if (!string.IsNullOrEmpty(ruleResult.ErrorMessage))
                    {
                        var dialogClient = this.applicationViewModel.ApplicationClient.DialogClient;
                        dialogClient.ShowMessage(ruleResult.ErrorMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Identifies if the Adaptive Cells are enabled for the current sheet
        /// </summary>
        /// <returns>True if the Adaptive Cells are enabled for the current sheet, otherwise false</returns>
        public bool IsAdaptiveCellsEnabledOnCurrentSheet()
        {
            // Every step is null-safe, so a missing view model, workbook or worksheet all lead to
            // false rather than an exception.
            var workSheetClient = this.applicationViewModel?.ApplicationClient.GetActiveWorkbookClient()?.GetActiveWorksheetClient();

            // A missing highlight view model also gives false.
            return workSheetClient != null
                ? this.applicationViewModel.ReportHighlightViewModel?.IsEnabled(workSheetClient) ?? false
                : false;
        }

        /// <summary>
        /// Sets the Adaptive Cells in the desired state for the current sheet
        /// </summary>
        /// <param name="isEnabled">Indicates if the Adaptive Cells should be enabled or disabled for the current sheet</param>
        public void EnableAdaptiveCells(bool isEnabled)
        {
            var workBook = this.applicationViewModel?.ApplicationClient.GetActiveWorkbookClient();
            if (workBook == null)
            {
                return;
            }

            // Adaptive cells are applied to the whole active workbook, even though
            // IsAdaptiveCellsEnabledOnCurrentSheet checks a single sheet.
            this.applicationViewModel.ReportHighlightViewModel.Apply(workBook, isEnabled);
        }

        /// <summary>
        /// Applies a group that includes the chosen element and its immediate siblings
        /// </summary>
        public void ApplySiblingsAsGroup()
        {
            // TaskPaneViewModel is null when no workbook is active. It is read again on each
            // access below, so both uses see the current workbook's pane.
            if (this.TaskPaneViewModel == null)
            {
                return;
            }

            var selectedItems = this.TaskPaneViewModel.ReportElementsViewModel.SelectedItems;
            // The current selection of the elements pane is passed to the command, which builds a
            // group from the chosen element's siblings.
            this.TaskPaneViewModel.ReportElementsViewModel.ApplySelectionGroupCommand.Execute(selectedItems);
        }

        /// <summary>
        /// Determines whether we can expand or collapse the report.
        /// </summary>
        /// <param name="isExpand">True determines whether we can expand the report. False determines whether we can collapsed it.</param>
        /// <returns>
        /// True if we can expand or collapse
        /// </returns>
        public bool CanExpandCollapse(bool isExpand)
        {
            // Selected locations are read before the document lookups, so the check uses the
            // selection as it was when the ribbon asked.
            var selectedLocations = this.applicationViewModel.ApplicationClient.LocationProvider.GetSelectedLocations();
            var workbookClient = this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient();

            var documentManager = this.applicationViewModel.ApplicationSession.DocumentManager;
            var document = documentManager.GetDocument(workbookClient.GetDocumentId());
            if (document == null)
            {
                // A workbook without a report document cannot expand or collapse anything.
                return false;
            }

            var worksheetClient = workbookClient.GetActiveWorksheetClient();
            // A sheet that is not in the document, or has no report definition, is also rejected.
            var reportSheet = document.GetSheet(worksheetClient.GetSheetId())?.GetDefinition<ReportSheetDefinition>();
            if (reportSheet == null)
            {
                return false;
            }

            var session = this.applicationViewModel.ApplicationSession.GetDataSession(workbookClient.Identity);
            var hierarchyService = new ReportHierarchyService(documentManager, workbookClient.LocationManager);
            // The same arguments are used for both checks; only the direction chooses CanExpand or
            // CanCollapse. Only IsValid is returned, and the error message is dropped.
            var ruleResult = isExpand
                ? hierarchyService.CanExpand(session, this.applicationViewModel.RefreshRunner, workbookClient, reportSheet, selectedLocations)
                : hierarchyService.CanCollapse(session, this.applicationViewModel.RefreshRunner, workbookClient, reportSheet, selectedLocations);

            return ruleResult.IsValid;
        }

        /// <summary>
        /// Invokes expand on the selected locations.
        /// </summary>
        public void Expand()
        {
            // No hierarchy type is given, so ExpandCollapse maps this to expanding one level.
            this.ExpandCollapse(true);
        }

        /// <summary>
        /// Invokes expand all on the selected locations.
        /// </summary>
        public void ExpandAll()
        {
            this.ExpandCollapse(true, HierarchyType.ExpandAll);
        }

        /// <summary>
        /// Invokes expand descendants on the selected locations.
        /// </summary>
        public void ExpandToLeafLevel()
        {
            // ExpandAll and ExpandToLeafLevel pass their type straight through to
            // HierarchyOptions.
            this.ExpandCollapse(true, HierarchyType.ExpandToLeafLevel);
        }

        /// <summary>
        /// Determines whether we can keep or remove only relevant hierarchies.
        /// </summary>
        /// <param name="keepSelectedLocations">
        /// True if we want to keep locations. False if we want to remove locations.
        /// </param>
        /// <returns>
        /// True if we can keep or remove only.
        /// </returns>
        public bool CanKeepOrRemoveOnly(bool keepSelectedLocations)
        {
            // The validation is shared with KeepOrRemoveOnlyLocations. Here only the outcome is
            // used, not the message.
            var ruleResult = this.ValidateKeepOrRemoveOnlyLocations(keepSelectedLocations);

            return ruleResult.IsValid;
        }

        /// <summary>
        /// Keeps the only relevent hierarchies
        /// </summary>
        public void KeepOnly()
        {
            // True keeps the selected locations; RemoveOnly passes false to remove them instead.
            this.KeepOrRemoveOnlyLocations(true);
        }

        /// <summary>
        /// Removes the only relevent hierarchies
        /// </summary>
        public void RemoveOnly()
        {
            this.KeepOrRemoveOnlyLocations(false);
        }

        /// <summary>
        /// Collapse the report.
        /// </summary>
        public void Collapse()
        {
            this.ExpandCollapse(false);
        }

        /// <summary>
        /// Applies a group that includes all the immediate descendants of the chosen element
        /// </summary>
        public void ApplyImmediateDescendantsAsGroup()
        {
            if (this.TaskPaneViewModel == null)
            {
                return;
            }

            var selectedItems = this.TaskPaneViewModel.ReportElementsViewModel.SelectedItems;
            // This mirrors ApplySiblingsAsGroup but runs the children-group command on the same
            // selection.
            this.TaskPaneViewModel.ReportElementsViewModel.ApplyChildrenGroupCommand.Execute(selectedItems);
        }

        /// <summary>
        /// Expands or collapses the report.
        /// </summary>
        /// <param name="isExpand">If it's expanding or collapsing the report.</param>
        /// <param name="hierarchyType">Sets the context's collection of hierarchies to include and how they will be expand.</param>
        private void ExpandCollapse(bool isExpand, HierarchyType hierarchyType = HierarchyType.None)
        {
            // Unlike CanExpandCollapse, this path does not null-check the document or the sheet
            // definition. It relies on the ribbon having enabled the command through that check
            // first.
            var selectedLocations = this.applicationViewModel.ApplicationClient.LocationProvider.GetSelectedLocations();
            var workbookClient = this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient();

            var documentManager = this.applicationViewModel.ApplicationSession.DocumentManager;
            var document = documentManager.GetDocument(workbookClient.GetDocumentId());
            var documentDefinition = document.GetDefinition<ReportDocumentDefinition>();

            var worksheetClient = workbookClient.GetActiveWorksheetClient();
            // Non-reporting sheets get a direction-specific message: one for expand, another for
            // collapse.
            if (!worksheetClient.IsReportingSheet)
            {
                workbookClient.DialogClient.ShowMessage(isExpand ? Strings.ExpandNoElementsMessage : Strings.CollapseNotExpandedMessage);
                return;
            }

            var sheetDefinition = document.GetSheet(worksheetClient.GetSheetId()).GetDefinition<ReportSheetDefinition>();
            var dataSession = this.applicationViewModel.ApplicationSession.GetDataSession(workbookClient.Identity);
            var service = new ReportHierarchyService(documentManager, workbookClient.LocationManager);

            // Protected sheets are refused silently, after the reporting-sheet message but before
            // any validation.
            if (worksheetClient.IsProtected)
            {
                return;
            }

            var ruleResult = isExpand
                ? service.CanExpand(dataSession, this.applicationViewModel.RefreshRunner, workbookClient, sheetDefinition, selectedLocations)
                : service.CanCollapse(dataSession, this.applicationViewModel.RefreshRunner, workbookClient, sheetDefinition, selectedLocations);

            // A failed rule shows its error message and ends the command, so nothing is changed on
            // the sheet.
            if (!ruleResult.IsValid)
            {
                this.applicationViewModel.ApplicationClient.DialogClient.ShowMessage(ruleResult.ErrorMessage);
                return;
            }

            // Screen updates are suspended and a wait cursor is shown on the current dispatcher
            // for the whole operation. The using block restores the cursor even if the expand or
            // collapse throws.
            this.applicationViewModel.ApplicationClient.ExecuteWithoutScreenUpdates(() =>
                {
                    using (new WpfOverrideCursor(Dispatcher.CurrentDispatcher))
                    {
                        if (isExpand)
                        {
                            // Expanding works from exactly one selected location. Single throws
                            // when the selection has none or more than one.
                            var element = workbookClient.LocationManager.GetLocation(selectedLocations.Single());
                            // This flag is true unless the address is a whole row or a whole
                            // column.
                            var addColumnsToLeft = true;

                            var address = LocationHelper.GetCellAddress(element);
                            if (address.IsColumn)
                            {
                                // For a column, the flag is the inverse of ExpandColumnsLeft. For
                                // example, ExpandColumnsLeft set to true gives false here.
                                addColumnsToLeft = !documentDefinition.Options.ExpandColumnsLeft;
                            }
                            else if (address.IsRow)
                            {
                                // For a row, the flag takes the value of ExpandRowsBelow as it
                                // stands.
                                addColumnsToLeft = documentDefinition.Options.ExpandRowsBelow;
                            }

                            HierarchyOptions options;

                            switch (hierarchyType)
                            {
                                case HierarchyType.None:
                                    // A plain Expand becomes ExpandToLevel with a depth of 1.
                                    options = new HierarchyOptions(HierarchyType.ExpandToLevel, 1, addColumnsToLeft);
                                    break;

                                case HierarchyType.ExpandAll:
                                case HierarchyType.ExpandToLeafLevel:
                                    options = new HierarchyOptions(hierarchyType, addColumnsToLeft);
                                    break;

                                default:
                                    // Any other hierarchy type leaves the lambda without
                                    // expanding. OnLocationsChanged below still runs afterwards.
                                    return;
                            }

                            // if it is expand all rows, find all elements at all parent levels
                            IEnumerable<EntityIdentity> parentEntitits = sheetDefinition.GetParentEntities(element);

                            // The expand runs inside ExecuteWithoutFormatting for this sheet. The
                            // element selection client is given the report date, the selected
                            // locations and the parent entities, so the user can choose which
                            // children to add.
                            this.applicationViewModel.ReportHighlightViewModel.ExecuteWithoutFormatting(workbookClient, worksheetClient, () => service.Expand(
                                dataSession,
                                this.applicationViewModel.RefreshRunner,
                                workbookClient,
                                workbookClient.GetPartElementSelectionClient(
                                dataSession,
                                Strings.ExpandElementSelectionWindowTitle,
                                documentDefinition.ReportDate,
                                selectedLocations, parentEntitits),
                                document,
                                worksheetClient,
                                sheetDefinition,
                                selectedLocations,
                                options));
                        }
                        else
                        {
                            // Collapse needs no selection window and no options; the service works
                            // from the selected locations alone.
                            service.Collapse(dataSession, this.applicationViewModel.RefreshRunner, workbookClient, document, worksheetClient, sheetDefinition, selectedLocations);
                        }
                    }
                });

            // Raised after both expand and collapse, so anything tracking cell-reference locations
            // on this sheet is told to read them again.
            workbookClient.LocationManager.OnLocationsChanged(LocationInfo.CellReferenceLocationInfoIdentity, workbookClient.FullName, worksheetClient.SheetName);
        }

        /// <summary>
        /// Gets an instance of CopyReportDefinitionService
        /// </summary>
        /// <returns>CopyReportDefinitionService instance</returns>
        private CopyDefinitionService GetCopyDefinitionService()
        {
            // A new clipboard client is created each time the service is built, so the service
            // always writes to the current clipboard.
            return new CopyDefinitionService(
                this.applicationViewModel.ApplicationClient,
                this.applicationViewModel.ApplicationSession,
                this.applicationViewModel.ApplicationClient.CreateClipboardClient());
        }

        /// <summary>
        /// Gets the current active document definition object
        /// </summary>
        /// <returns>The Document object for the current active workbook client</returns>
        private Document GetActiveDocument()
        {
            // A missing active workbook gives null rather than an exception.
            // IsSuppressZerosAndBlanksPressed and ShowRepeatingReportsDialog rely on this.
            if (!this.applicationViewModel.ApplicationClient.HasActiveWorkbook)
            {
                return null;
            }

            var workbookClient = this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient();
            return workbookClient != null
                ? this.GetDocument(workbookClient)
                : null;
        }

        /// <summary>
        /// Gets the current active document definition object
        /// </summary>
        /// <param name="workbookClient">The active workbook client</param>
        /// <returns>The Document object for the given workbook client</returns>
        private Document GetDocument(IWorkbookClient workbookClient)
        {
            // TryGet turns a missing document into null. This is unlike
            // DocumentManager.GetDocument, which other commands call directly.
            if (!this.applicationViewModel.ApplicationSession.DocumentManager.TryGet(workbookClient.GetDocumentId(), out Document document))
            {
                return null;
            }

            return document;
        }
        
        /// <summary>
        /// Displays the report document XML to the user.
        /// </summary>
        public void ShowDocumentXml()
        {
            // The dump needs a logged-in session; otherwise the user is told and nothing is
            // written.
            if (!this.applicationViewModel.ApplicationSession.IsLoggedIn)
            {
                this.applicationViewModel.ApplicationClient.DialogClient.ShowMessage("User is not logged in.");
                return;
            }

            if (!this.applicationViewModel.ApplicationClient.HasActiveWorkbook)
            {
                return;
            }

            var workbookClient = this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient();
            var documentId = workbookClient.GetDocumentId();

            // An empty document id means the workbook has never received a report document, so
            // there is nothing to dump.
            if (documentId == Guid.Empty)
            {
                this.applicationViewModel.ApplicationClient.DialogClient.ShowMessage("Test data has not been applied.");
                return;
            }

            if (this.applicationViewModel.ApplicationSession.DocumentManager.TryGet(documentId, out Document document))
            {
                var stringBuilder = new StringBuilder();

                // The document is serialized first, followed by each of its sheets, each one on
                // its own, with a line break after every block.
                stringBuilder.Append(Serialize(document));
                stringBuilder.AppendLine();

                foreach (var sheet in document.Sheets)
                {
                    stringBuilder.Append(Serialize(sheet));
                    stringBuilder.AppendLine();
                }

                // GetTempFileName creates a uniquely named file. ChangeExtension then gives a .txt
                // path next to it, which WriteAllText creates or overwrites.
                var path = Path.ChangeExtension(Path.GetTempFileName(), ".txt");
                File.WriteAllText(path, stringBuilder.ToString());

                // The absolute file path becomes a file URI that the process start client opens,
                // normally in the default text viewer.
                if (Uri.TryCreate(path, UriKind.Absolute, out Uri uri))
                {
                    this.processStartClient.Start(uri);
                }
            }
            else
            {
                // A document id that the manager does not know means the document was never loaded
                // for this workbook, so this is treated as an error rather than shown as a
                // message.
                throw new InvalidOperationException("Document does not exist. On workbook open event, document didn't get loaded?");
            }
        }

        /// <summary>
        /// Copies the content for the hidden sheet to the visible sheet, and then makes the visible sheet the active sheet.
        /// </summary>
        public void RestoreHiddenSheets()
        {
            // Unlike the other diagnostic commands, this one requires that the user is logged out.
            if (this.applicationViewModel.ApplicationSession.IsLoggedIn)
            {
                this.applicationViewModel.ApplicationClient.DialogClient.ShowMessage("User should not be logged in.");
                return;
            }

            if (!this.applicationViewModel.ApplicationClient.HasActiveWorkbook)
            {
                return;
            }

            var workbookClient = this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient();
            // A read-only workbook is left alone, because the command stores sheet content back
            // into it.
            if (!workbookClient.IsEditable)
            {
                return;
            }

            var bookName = workbookClient.FullName;

            // The document is read straight from the workbook's XML data store instead of the
            // document manager. A missing store entry ends the command.
            var document = workbookClient.GetXmlDataStoreClient<Document>().GetContent();
            if (null == document)
            {
                return;
            }

            // One provider is shared across the loop, so it collects the data store client of
            // every sheet registered so far.
            var provider = new SheetProvider();
            foreach (var sheet in document.Sheets)
            {
                // Sheets recorded in the document but with no matching worksheet in the workbook
                // are skipped.
                var sheetClient = workbookClient.GetWorksheetClient(sheet.Id);
                if (null == sheetClient)
                {
                    continue;
                }

                provider.AddSheetXmlDataStoreClient(sheet.Id, workbookClient.GetXmlDataStoreClient<Sheet>(sheet.Id));
                // Lazy loading lets the sheet pull its definitions from the provider just
                // registered, which is what makes the GetDefinition call below work.
                sheet.SetupLazyLoading(provider);
                var reportSheet = sheet.GetDefinition<ReportSheetDefinition>();
                if (null == reportSheet)
                {
                    continue;
                }

                // Only parts with a location whose cell address is not empty get a new location.
                // Each request carries the part's Id as its correlation id, so that the result can
                // be matched back to the part.
                var locationInfoArguments = reportSheet.GetParts()
                    .Where(p => (p.Location != null) && (!LocationHelper.GetCellAddress(p.Location).IsEmpty))
                    .Select(p => new CreateLocationArguments(
                            LocationHelper.GetLocationInfo(bookName, new SheetInfo(sheet.Id, sheetClient.SheetName), p.Location.LocationInfo),
                            p.Id));

                // Locations are created through the shared LocationManager instance rather than
                // the workbook client's own manager.
                var results = LocationManager.Instance.CreateLocations(locationInfoArguments);
                var parts = reportSheet
                    .GetParts()
                    .ToDictionary(p => p.Id, p => p);

                // Results whose correlation id matches no part are ignored; matches have their
                // location replaced.
                foreach (var result in results)
                {
                    if (parts.TryGetValue(result.CorrelationId, out ReportPart part))
                    {
                        part.UpdateLocation(result.Location);
                    }
                }

                // The updated sheet, with its new part locations, is written back to the same data
                // store slot it was read from.
                workbookClient.GetXmlDataStoreClient<Sheet>(sheet.Id).StoreContent(sheet);
            }
        }

        /// <summary>
        /// Shuffles the rows / columns, as appropriate, at the selected locations.
        /// </summary>
        public void ShuffleRowsColumns()
        {
            var session = this.applicationViewModel.ApplicationSession;

            if (!session.IsLoggedIn)
            {
                return;
            }

            if (!this.applicationViewModel.ApplicationClient.HasActiveWorkbook)
            {
                return;
            }

            // Every selected location has to be a whole row or a whole column. All returns true
            // for an empty selection, so an empty selection passes this test.
            var selectedLocations = this.applicationViewModel.ApplicationClient.LocationProvider.GetSelectedLocations();
            var cellAddresses = selectedLocations.Select(l => LocationHelper.GetCellAddress(l));

            if (!cellAddresses.All(c => c.IsRow || c.IsColumn))
            {
                return;
            }

            var workbookClient = this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient();

            var dataSession = session.GetDataSession(workbookClient.Identity);
            var documentManager = this.applicationViewModel.ApplicationSession.DocumentManager;
            // If the workbook has no reporting document, one is created with the valid report date
            // nearest today and this session's adapter id. The same applies to the sheet and its
            // definition on the next lines.
            var document = documentManager.GetOrCreateReportingDocument(workbookClient, dataSession.CalendarManager.GetValidReportDate(DateTime.Now), dataSession.DataInstance.DataAdapterId);
            var worksheetClient = workbookClient.GetActiveWorksheetClient();
            var sheet = document.GetOrCreateReportingSheet(worksheetClient, documentManager);
            var sheetDefinition = sheet.GetOrCreateReportSheetDefinition();

            var indicies = new RowColumnRangeCollection<int>();

            // The selection is mapped to workbook-level locations on this sheet. Only those that
            // already carry a report part are kept for the reorder.
            var locations = selectedLocations.Select(l => workbookClient.LocationManager.GetLocation(LocationHelper.GetLocationInfo(workbookClient.FullName, sheet.Id, l)));
            var reportParts = locations.Where(l => sheetDefinition.GetPart(l) != null);

            // Non-adjacent rows or columns are not reordered; for example, rows 3, 4 and 6 end the
            // command.
            if (!reportParts.Select(l => LocationHelper.GetCellAddress(l)).AreContiguous())
            {
                return;
            }

            // Ordering by a fresh Guid for each item gives a random permutation of the selected
            // parts, which the sort action then applies to the sheet.
            indicies.Add(new RowColumnRange<int>(1, reportParts.OrderBy(l => Guid.NewGuid())));
            var sortPartsAction = new SortPartsAction<int>(workbookClient, worksheetClient, sheetDefinition, indicies);
            sortPartsAction.Execute();
        }        

        /// <summary>
        /// Applies a test group to the selected items: add element, remove element, shuffle, or any combination.
        /// </summary>
        public void ApplyTestGroup(bool addElement, bool skipElement, bool shuffle)
        {
            var session = this.applicationViewModel.ApplicationSession;

            if (!session.IsLoggedIn)
            {
                return;
            }

            if (!this.applicationViewModel.ApplicationClient.HasActiveWorkbook)
            {
                return;
            }

            // Exactly one selected tree item is needed, because it becomes the parent of the new
            // group.
            var items = this.TaskPaneViewModel.ReportElementsViewModel.SelectedItems;
            if (items.Count != 1)
            {
                return;
            }

            var parentTreeItem = items.First();

            var selectedElementsTreeItems = new List<ReportElementIdentity>();

            // shuffle, if requested
            var childTreeItems = shuffle
                ? parentTreeItem.Children.OrderBy(_ => Guid.NewGuid())
                : parentTreeItem.Children.AsEnumerable();

            // This is how we should access the entity identity; TreeItem allows us to safely access the backing data
            foreach (var tn in childTreeItems)
            {
                // Only children that wrap a ReportElementIdentity are collected; other tree items
                // are skipped.
                if (tn.Value is EntityIdentityTreeItem entityIdentityTreeItem)
                {
                    if (entityIdentityTreeItem.Value is ReportElementIdentity reportElementIdentity)
                    {
                        selectedElementsTreeItems.Add(reportElementIdentity);
                    }
                }
            }

            if (selectedElementsTreeItems.Count == 0)
            {
                return;
            }

            // remove one element, if requested
            if (skipElement && (selectedElementsTreeItems.Count > 1))
            {
                // The first collected element is dropped, but only if at least one other element
                // remains, so the group never ends up empty.
                selectedElementsTreeItems.RemoveAt(0);
            }

            ReportElementIdentity foodbarReportElementIdentity = null;
            if (addElement)
            {
                // Add a non-real element, and a foodbar
                foodbarReportElementIdentity = DataAdapter.CreateIdentity(
                         ConfigurationInfo.Instance.DataAdapterId,
                         new XElement("element",
                             new XAttribute("id", 42),
                             new XElement(
                                 "type",
                                 new XAttribute("entityType", 42)))) as ReportElementIdentity;

                if (foodbarReportElementIdentity != null)
                {
                    // insert at a random spot
                    var randomPosition = new Random().Next(0, selectedElementsTreeItems.Count - 1);
                    selectedElementsTreeItems.Insert(randomPosition, foodbarReportElementIdentity);
                }
            }

            var selectedLocations = this.applicationViewModel.ApplicationClient.LocationProvider.GetSelectedLocations();
            // First throws if nothing is selected. Only the first selected location decides where
            // the group is written.
            var selectedLocation = selectedLocations.First();
            var selectedLocationAddress = LocationHelper.GetCellAddress(selectedLocation);

            // Any address with a non-zero column is refused.
            if (selectedLocationAddress.Column != 0)
            {
                // only support parent rows
                return;
            }

            var workbookClient = this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient();

            var dataSession = session.GetDataSession(workbookClient.Identity);
            var documentManager = this.applicationViewModel.ApplicationSession.DocumentManager;
            // Like ShuffleRowsColumns, this creates the reporting document, the sheet and the
            // sheet definition when they are missing.
            var document = documentManager.GetOrCreateReportingDocument(workbookClient, dataSession.CalendarManager.GetValidReportDate(DateTime.Now), dataSession.DataInstance.DataAdapterId);
            var documentDefinition = document.GetDefinition<ReportDocumentDefinition>();

            var worksheetClient = workbookClient.GetActiveWorksheetClient();
            var sheet = document.GetOrCreateReportingSheet(worksheetClient, documentManager);
            var sheetDefinition = sheet.GetOrCreateReportSheetDefinition();

            var elements = dataSession.GetElements();
            // The group's parent identity comes from the single selected tree item, and its
            // members are the collected, possibly changed, list.
            var group = sheetDefinition.AddGroup(documentDefinition, sheet, dataSession.DataInstance, (parentTreeItem.Value as EntityIdentityTreeItem).Value, selectedElementsTreeItems);

            var rowIndex = selectedLocationAddress.Row;
            var gridViewPresenter = worksheetClient.GetExcelGridPresenter();
            // The value range covers column 1 from the selected row down through as many rows as
            // there are elements.
            var cellValueItemCollection = new CellValueItemCollection(new RangeInfo(rowIndex, 1, rowIndex + selectedElementsTreeItems.Count, 1));

            foreach (var element in selectedElementsTreeItems)
            {
                // The added element has no node in the session's element list, so a fixed label is
                // written for it instead of a node name.
                var displayElement = element == foodbarReportElementIdentity ? "FoodBar" : elements.GetElementNode(element).Value.Name;
                cellValueItemCollection.Add(rowIndex, 1, new CellValue<string>(displayElement));

                // rowIndex is incremented after both uses, so the value and the part of each
                // element share a row. Starting at row 4 with three elements, values go to (4,1),
                // (5,1), (6,1) and parts to (4,0), (5,0), (6,0).
                var reportPartLocation = LocationHelper.CreateLocation(workbookClient.FullName, new SheetInfo(sheet.Id), new CellAddress(rowIndex++, 0));
                var reportCriteria = new ReportCriteria();
                var elementSet = reportCriteria.AddElementSet(dataSession.DataInstance);
                elementSet.AddElementIdentity(element);
                // Each element gets its own part with single-element criteria, and the part is
                // registered in the new group.
                group.AddPart(new PrimaryElementSet(new[] { element }), sheetDefinition.AddPart(reportPartLocation, reportCriteria));
            }

            // All names are pushed to the grid in one update rather than cell by cell.
            gridViewPresenter.Update(cellValueItemCollection);

            // Listeners of the document manager are told that this sheet changed, with this view
            // model as the sender.
            documentManager.OnSheetChanged(this, new SheetChangedEventArgs(sheet, document));
        }

        /// <summary>
        /// Gets or creates the report document definition.
        /// </summary>
        /// <param name="activeWorkbookClient">The workbook client.</param>
        /// <param name="dataSession">The data session.</param>
        /// <param name="adapterId">The adapter identifier.</param>
        /// <param name="clone">if set to <c>true</c> return a clone.</param>
        /// <returns>
        /// The report document definition.
        /// </returns>
        private ReportDocumentDefinition GetOrCreateReportDocumentDefinition(IWorkbookClient activeWorkbookClient, DataSession dataSession, int adapterId, bool clone = false)
        {
            var workbookId = activeWorkbookClient.GetDocumentId();

            // A workbook without a document id gets a new definition built from the valid report
            // date nearest today, the adapter id and the stored user settings. That definition is
            // not added to any document.
            if (workbookId == Guid.Empty)
            {
                return new ReportDocumentDefinition(
                    dataSession.CalendarManager.GetValidReportDate(DateTime.Now),
                    adapterId,
                    new ReportOptions().ReadSettingsProxy());
            }

            var documentManager = this.applicationViewModel.ApplicationSession.DocumentManager;
            // GetDocument is used here rather than TryGet, so an id the manager does not know is
            // not turned into null by this method.
            var document = documentManager.GetDocument(workbookId);
            var documentDefinition = document.GetDefinition<ReportDocumentDefinition>();

            if (clone)
            {
                // The deep clone lets callers such as ShowDocumentProperties edit freely. A
                // missing definition stays null.
                documentDefinition = documentDefinition?.DeepClone() as ReportDocumentDefinition;
            }

            return documentDefinition;
        }

        /// <summary>
        /// Gets the scope of the selected, unprotected worksheets.
        /// </summary>
        /// <param name="client">The application client.</param>
        /// <param name="workbookClient">The workbook client.</param>
        /// <returns>The report scope for the selected worksheets.</returns>
        private static ReportScope GetSelectedSheetsScope(ISpreadsheetApplicationClient client, IWorkbookClient workbookClient)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            // Only the workbook's selected worksheets are considered.
            var selectedWorksheetClients = workbookClient.SelectedWorksheetClients;

            // Protected sheets are filtered out. The Where and Select run lazily, so protection is
            // checked when the scope is enumerated, not when it is built.
            return new ReportScope
            {
                SheetIds = selectedWorksheetClients.Where(sc => !sc.IsProtected).Select(sc => sc.GetSheetId()),
            };
        }

        /// <summary>
        /// Creates a report group for the selection.
        /// </summary>
        public void CreateReportGroup()
        {
            var selectedLocations = this.applicationViewModel.ApplicationClient.LocationProvider.GetSelectedLocations();
            // An empty selection is ignored without a message.
            if (selectedLocations.IsNullOrEmpty())
            {
                return;
            }

            var workbookClient = this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient();
            var documentManager = this.applicationViewModel.ApplicationSession.DocumentManager;
            if (workbookClient == null || documentManager == null)
            {
                return;
            }

            var reportHierarchyService = new ReportHierarchyService(documentManager, workbookClient.LocationManager);
            var dataSession = this.applicationViewModel.ApplicationSession.GetDataSession(workbookClient.Identity);
            // The group service receives an element provider over this workbook's data session and
            // a hierarchy service, so it can look up elements and the surrounding hierarchy for
            // the selection.
            var service = new CreateReportGroupService(
                this.applicationViewModel.ApplicationSession,
                workbookClient,
                new ReportElementResultProvider(dataSession),
                reportHierarchyService);

            // Validation looks at the selection. On failure, the rule's message is shown and no
            // group is created.
            var ruleResult = service.Validate(selectedLocations);
            if (!ruleResult.IsValid)
            {
                this.applicationViewModel.ApplicationClient.DialogClient.ShowMessage(ruleResult.ErrorMessage);
                return;
            }

            // Execute takes no arguments; it acts on the selection given to Validate above.
            service.Execute();
        }

        /// <summary>
        /// Updates all report groups in the specified worksheets.
        /// </summary>
        /// <param name="reportScope">The worksheets whose groups should be updated.</param>
        private void UpdateGroups(ReportScope reportScope)
        {
            var workbookClient = this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient();
            if (workbookClient == null)
            {
                return;
            }

            // The quiet returns above and below cover a missing workbook, document or data
            // session. Only a document without groups gets a visible error.
            var activeDocument = this.GetDocument(workbookClient);

            if (activeDocument == null)
            {
                return;
            }

            var dataSession = this.applicationViewModel.ApplicationSession.GetDataSession(workbookClient.Identity);
            if (dataSession == null)
            {
                return;
            }
            
            if (!activeDocument.HasReportGroups())
            {
                this.applicationViewModel.ApplicationClient.DialogClient.ShowError(Resources.NoGroupsUpdateErrorMessage);
                return;
            }

            // The update runs while the application is marked busy and screen updates are
            // suspended, in that nesting order.
            this.applicationViewModel.ApplicationClient.ExecuteAsBusy(() =>
            {
                this.applicationViewModel.ApplicationClient.ExecuteWithoutScreenUpdates(() =>
                {
                    // The locations service is bound to this workbook's location manager and the
                    // active document, so location changes made while groups update are applied to
                    // that document.
                    var updateReportGroupsService = new UpdateReportGroupsService(
                        this.applicationViewModel.ApplicationSession.DocumentManager,
                        dataSession,
                        this.applicationViewModel.ApplicationClient,
                        new UpdateLocationsService(workbookClient.LocationManager, this.applicationViewModel.ApplicationSession.DocumentManager, activeDocument));
        
                    updateReportGroupsService.UpdateGroups(workbookClient, reportScope);
                 });
            });
        }

        /// <summary>
        /// Gets the selected scope. Determines if we have a row or column selection (not both)
        /// </summary>
        /// <param name="worksheetClient">The worksheet client.</param>
        /// <returns>The report scope for the selected worksheet rows / columns.</returns>
        private static ReportScope GetSelectedScope(IWorksheetClient worksheetClient)
        {
            // The scope always names the worksheet's sheet. Rows or Columns are filled only when
            // the selection qualifies.
            var scope = new ReportScope { SheetIds = new[] { worksheetClient.GetSheetId() } };
            var cellAddresses = worksheetClient.WorksheetLocationProvider.GetSelectedLocations()
                .Select(l => LocationHelper.GetCellAddress(l));

            // With no selection, the scope is returned with only SheetIds set, so it covers the
            // whole sheet.
            if (cellAddresses.Any())
            {
                var containsRow = false;
                var containsColumn = false;
                var indexes = new List<int>();
                // Each address must be a whole row or a whole column, and rows and columns must
                // not be mixed. The first violation returns null. For example, rows 3 and 5 give
                // Rows [3, 5], while row 3 together with column B gives null.
                foreach (var c in cellAddresses)
                {
                    if (c.IsRow)
                    {
                        indexes.Add(c.Row);
                        containsRow = true;
                        if (containsColumn)
                        {
                            return null;
                        }
                    }
                    else if (c.IsColumn)
                    {
                        indexes.Add(c.Column);
                        containsColumn = true;
                        if (containsRow)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        // A selection of ordinary cells cannot be scoped, so it also gives null.
                        return null;
                    }
                }

                // The indexes go to whichever kind was seen; the checks above ensure that only one
                // kind was.
                if (containsRow)
                {
                    scope.Rows = indexes;
                }
                else
                {
                    scope.Columns = indexes;
                }
            }

            return scope;
        }

        /// <summary>
        /// Validates the rule for keep only or remove only locations.
        /// </summary>
        /// <param name="keepSelectedLocations">
        /// True if we want to keep locations. False if we want to remove locations.
        /// </param>
        /// <returns>
        /// A rule result.
        /// </returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Refactoring this issue into another class should be aligned with a future milestone.")]
        private RuleResult ValidateKeepOrRemoveOnlyLocations(bool keepSelectedLocations)
        {
            var selectedLocations = this.applicationViewModel.ApplicationClient.LocationProvider.GetSelectedLocations();
            // The empty-selection check applies only to a non-null result; a null selection is
            // passed on to the hierarchy service.
            if (selectedLocations != null && !selectedLocations.Any())
            {
                // Every early failure below returns this same message, so the user sees one reason
                // whatever the missing piece was.
                return new RuleResult { IsValid = false, ErrorMessage = Strings.KeepOrRemoveOnlyNoHierarchyErrorMessage };
            }

            var workbookClient = this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient();
            var documentManager = this.applicationViewModel.ApplicationSession.DocumentManager;

            var document = documentManager.GetDocument(workbookClient.GetDocumentId());
            if (document == null)
            {
                return new RuleResult { IsValid = false, ErrorMessage = Strings.KeepOrRemoveOnlyNoHierarchyErrorMessage };
            }

            var worksheetClient = workbookClient.GetActiveWorksheetClient();
            var sheet = document.GetSheet(worksheetClient.GetSheetId());
            if (sheet == null)
            {
                return new RuleResult { IsValid = false, ErrorMessage = Strings.KeepOrRemoveOnlyNoHierarchyErrorMessage };
            }

            // The sheet definition is not null-checked; if it is null, the hierarchy service
            // receives null.
            var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            var dataSession = this.applicationViewModel.ApplicationSession.GetDataSession(workbookClient.Identity);
            var hierarchyService = new ReportHierarchyService(documentManager, workbookClient.LocationManager);

            // The direction chooses CanKeepOnly or CanRemoveOnly. Both get the same session,
            // refresh runner, workbook, definition and selection.
            var ruleResult = keepSelectedLocations
                ? hierarchyService.CanKeepOnly(dataSession, this.applicationViewModel.RefreshRunner, workbookClient, sheetDefinition, selectedLocations)
                : hierarchyService.CanRemoveOnly(dataSession, this.applicationViewModel.RefreshRunner, workbookClient, sheetDefinition, selectedLocations);

            return ruleResult;
        }

        /// <summary>
        /// Invokes keep only on the selected locations, keeping the highest level locations.
        /// </summary>
        /// <param name="keepSelectedLocations">
        /// True if we want to keep locations. False if we want to remove locations.
        /// </param>
        private void KeepOrRemoveOnlyLocations(bool keepSelectedLocations)
        {
            // Validation runs again here even though the ribbon has already asked, because the
            // selection or the document may have changed since.
            var ruleResult = this.ValidateKeepOrRemoveOnlyLocations(keepSelectedLocations);
            var workbookClient = this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient();

            if (!ruleResult.IsValid)
            {
                // The message is shown through the workbook's dialog client, as ExpandCollapse
                // does for non-reporting sheets.
                workbookClient.DialogClient.ShowMessage(ruleResult.ErrorMessage);
                return;
            }

            var documentManager = this.applicationViewModel.ApplicationSession.DocumentManager;
            var dataSession = this.applicationViewModel.ApplicationSession.GetDataSession(workbookClient.Identity);
            // This uses the GetDocument overload that takes the workbook client, rather than the
            // document id used during validation.
            var document = this.applicationViewModel.ApplicationSession.DocumentManager.GetDocument(workbookClient);
            var worksheetClient = workbookClient.GetActiveWorksheetClient();
            var sheet = document.GetSheet(worksheetClient.GetSheetId());

            // The selection is read again after validation, so the operation acts on the current
            // selection.
            var selectedLocations = this.applicationViewModel.ApplicationClient.LocationProvider.GetSelectedLocations();
            var service = new ReportHierarchyService(documentManager, workbookClient.LocationManager);

            if (keepSelectedLocations)
            {
                // KeepOnly and RemoveOnly also receive the application client and the document,
                // beyond what validation needed, because they change the sheet.
                service.KeepOnly(this.applicationViewModel.ApplicationClient, dataSession, this.applicationViewModel.RefreshRunner, workbookClient, document, sheet, worksheetClient, selectedLocations);
            }
            else
            {
                service.RemoveOnly(this.applicationViewModel.ApplicationClient, dataSession, this.applicationViewModel.RefreshRunner, workbookClient, document, sheet, worksheetClient, selectedLocations);
            }
        }

        /// <summary>
        /// Serializes the given object to an XML string.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="toSerialize">The object to serialize.</param>
        /// <returns>The XML text.</returns>
        internal static string Serialize<T>(T toSerialize)
        {
            // GetType uses the runtime type, so a derived object serializes with all its own
            // members rather than only those of T. A null argument throws at this call.
            var xmlSerializer = new XmlSerializer(toSerialize.GetType());
            using (var textWriter = new StringWriter())
            {
                xmlSerializer.Serialize(textWriter, toSerialize);
                // The XML is produced in memory and returned as text; no file is written here.
                return textWriter.ToString();
            }
        }
    }
}
