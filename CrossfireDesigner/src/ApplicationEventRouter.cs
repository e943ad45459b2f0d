using System;
using Microsoft.Office.Interop.Excel;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel;
using ElvaVio.OfficeConnect.Reporting.Services;
using System.Diagnostics;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Clients;

namespace CrossfireDesigner
{
    /// <summary>
    /// Routes spreadsheet application events to the view model. Every handler body runs inside
    /// HandleException, so one failing step ends only that handler.
    /// </summary>
    public sealed partial class ApplicationEventRouter
    {
        private readonly ApplicationViewModel applicationViewModel;
        private readonly Microsoft.Office.Interop.Excel.Application application;
        private readonly WorkbookClosedMonitor workbookClosedMonitor;
        private readonly WorkbookProtectionStateMonitor workbookProtectionStateMonitor;
        private IKeyboardEvents keyboardEvents;

        public ApplicationEventRouter(ApplicationViewModel applicationViewModel, Microsoft.Office.Interop.Excel.Application application)
        {
            if (applicationViewModel == null)
            {
                throw new ArgumentNullException("applicationViewModel");
            }

            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            this.applicationViewModel = applicationViewModel;
            this.application = application;

            // Both monitors are built from the same application instance that this router
            // receives.
            this.workbookClosedMonitor = new WorkbookClosedMonitor(application);
            this.workbookProtectionStateMonitor = new WorkbookProtectionStateMonitor(application);
        }

        private void OnNewWorkbook(Workbook Wb)
        {
            HandleException(delegate
            {
                string workbookFullName = Wb.FullName;
                Logger.WriteVerbose("New workbook creation has started for " + workbookFullName);
                this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateAllControls();
                Logger.WriteVerbose("New workbook creation has ended for " + workbookFullName);
            });
        }

        private void OnWorkbookBeforeClose(Workbook Wb, ref bool Cancel)
        {
            HandleException(delegate
            {
                string workbookFullName = Wb.FullName;
                Logger.WriteVerbose("Workbook before close has started for " + workbookFullName);
                var workbookClient = new WorkbookClient(Wb);

                // Read the dirty state before suppressing formatting: suppression itself can mark
                // the workbook changed, and a workbook that was clean before must not prompt the
                // user to save on close.
                bool dirty = workbookClient.IsDirty;
                this.applicationViewModel.ReportHighlightViewModel.SuppressFormatting(workbookClient);
                // Only a workbook that was already clean gets its flag reset; a workbook with real
                // unsaved edits keeps its flag so the save prompt still appears.
                if (!dirty)
                {
                    workbookClient.ClearDirtyFlag();
                }

                Logger.WriteVerbose("Workbook before close has ended for " + workbookFullName);
            });
        }

        /// <summary>
        /// Runs after the workbook is gone, so it works from the identity and document id carried
        /// in the event arguments instead of a Workbook object.
        /// </summary>
        private void WorkbookAfterClose(object sender, WorkbookAfterCloseEventArgs e)
        {
            HandleException(delegate
            {
                Logger.WriteVerbose("Workbook after close has started for document " + e.DocumentId.ToString());

                // Per-workbook state is torn down only while logged in.
                if (this.applicationViewModel.ApplicationSession.IsLoggedIn)
                {
                    // A refresh still running for this workbook is cancelled before its client,
                    // stored document and task pane are removed.
                    this.applicationViewModel.RefreshRunner.CancelRefreshIfInProgress(e.WorkbookIdentity);
                    this.applicationViewModel.ApplicationClient.CleanUp(e.WorkbookIdentity);
                    this.applicationViewModel.ApplicationDataStorage.UnloadDocument(e.DocumentId);
                    this.applicationViewModel.ElementsTaskPaneContainerClient.RemoveTaskPane(e.WorkbookIdentity);
                    this.applicationViewModel.CloseMessageList(e.WorkbookIdentity);
                    this.applicationViewModel.CloseManageGroups(e.WorkbookIdentity);
                    this.applicationViewModel.ApplicationSession.CloseDataSession(e.WorkbookIdentity);

                    // The ribbon is refreshed for the whole application only when no workbook
                    // remains open.
                    if (e.IsLastWorkbook)
                    {
                        this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateAllControls();
                    }

                    // The cached document id is removed last, after every step above that uses the
                    // workbook identity.
                    WorkbookClient.RemoveDocumentIdFromCache(e.WorkbookIdentity);
                }

                Logger.WriteVerbose("Workbook after close has ended for document " + e.DocumentId.ToString());
            });
        }

        private void OnWorkbookActivate(Workbook wb)
        {
            HandleException(delegate
            {
                string workbookFullName = wb.FullName;
                Logger.WriteVerbose("Workbook activate has started for " + workbookFullName);

                string workbookName = wb.Name;

                TimingEventSource.Log.EventStarted(EventType.ActivateWorkbook, workbookName);

                // When not logged in, only the timing and log entries are written.
                if (this.applicationViewModel.ApplicationSession.IsLoggedIn)
                {
                    IWorkbookClient workbookClient = new WorkbookClient(wb);
                    if (this.applicationViewModel.ApplicationSession.GetDataSession(workbookClient.Identity).IsValid)
                    {
                        // A task pane is added only once per workbook identity, and only when the
                        // data session is valid and the workbook is editable.
                        if (!this.applicationViewModel.ElementsTaskPaneContainerClient.Exists(workbookClient.Identity))
                        {
                            if (workbookClient.IsEditable)
                            {
                                this.applicationViewModel.AddTaskPane(workbookClient);
                                this.applicationViewModel.ElementsTaskPaneContainerClient.Show(workbookClient.Identity);
                            }
                        }
                    }

                    TimingEventSource.Log.SubEventStarted(EventType.ActivateWorkbook, EventType.SetActiveWorkbook, workbookName);
                    this.applicationViewModel.SetActiveWorkbook(workbookClient);
                    TimingEventSource.Log.SubEventCompleted(EventType.ActivateWorkbook, EventType.SetActiveWorkbook, workbookName);

                    TimingEventSource.Log.SubEventStarted(EventType.ActivateWorkbook, EventType.UpdateLocations, workbookName);
                    UpdateLocations(workbookClient);
                    TimingEventSource.Log.SubEventCompleted(EventType.ActivateWorkbook, EventType.UpdateLocations, workbookName);

                    TimingEventSource.Log.SubEventStarted(EventType.ActivateWorkbook, EventType.InvalidateHighlight, workbookName);
                    this.applicationViewModel.ReportHighlightViewModel.InvalidateWorkbook(workbookClient);
                    TimingEventSource.Log.SubEventCompleted(EventType.ActivateWorkbook, EventType.InvalidateHighlight, workbookName);
                }

                TimingEventSource.Log.EventCompleted(EventType.ActivateWorkbook, workbookName);
                Logger.WriteVerbose("Workbook activate has ended for " + workbookFullName);
            });
        }

        /// <summary>
        /// Updates cell locations for the active sheet, but only when the workbook has a known
        /// document and the active sheet is a reporting sheet; otherwise it does nothing.
        /// </summary>
        private void UpdateLocations(IWorkbookClient workbookClient)
        {
            DocumentManager documentManager = this.applicationViewModel.ApplicationSession.DocumentManager;
            Document document = documentManager.GetDocument(workbookClient.GetDocumentId());

            if (document != null)
            {
                IWorksheetClient activeWorksheetClient = workbookClient.GetActiveWorksheetClient();
                if (activeWorksheetClient != null && activeWorksheetClient.IsReportingSheet)
                {
                    Sheet sheet = document.GetSheet(activeWorksheetClient.GetSheetId());

                    UpdateLocationsService updateLocationsService = new UpdateLocationsService(workbookClient.LocationManager, documentManager, document);
                    updateLocationsService.Update(workbookClient.FullName, sheet, true);
                }
            }
        }

        private void OnSheetActivate(object Sh)
        {
            HandleException(delegate
            {
                // Sh may be a chart sheet or another sheet type, so the cast can give null and
                // sheetName can be null. String concatenation turns null into an empty string, so
                // the log line still works.
                string sheetName = (Sh as Microsoft.Office.Interop.Excel._Worksheet)?.Name;
                Logger.WriteVerbose("Sheet activate has started for " + sheetName);

                const string empty = "";

                TimingEventSource.Log.EventStarted(EventType.SheetActivate, empty);
                this.applicationViewModel.SetActiveSheet();

                TimingEventSource.Log.SubEventStarted(EventType.SheetActivate, EventType.UpdateLocations, empty);
                // Locations are updated only for worksheets whose Parent is a Workbook.
                Microsoft.Office.Interop.Excel.Worksheet worksheet = Sh as Microsoft.Office.Interop.Excel.Worksheet;
                if (worksheet != null)
                {
                    Workbook workbook = worksheet.Parent as Workbook;
                    if (workbook != null)
                    {
                        UpdateLocations(new WorkbookClient(workbook));
                    }
                }
                TimingEventSource.Log.SubEventCompleted(EventType.SheetActivate, EventType.UpdateLocations, empty);

                TimingEventSource.Log.EventCompleted(EventType.SheetActivate, empty);
                Logger.WriteVerbose("Sheet activate has ended for " + sheetName);
            });
        }

        private void OnSheetSelectionChange(object Sh, Range Target)
        {
            HandleException(delegate
            {
                string sheetName = (Sh as Microsoft.Office.Interop.Excel._Worksheet)?.Name;
                Logger.WriteVerbose("Sheet selection change has started for " + sheetName);

                const string empty = "";

                TimingEventSource.Log.EventStarted(EventType.RefreshRibbonOnSelectionChanged, empty);

                this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateSelectionRefreshButton();
                this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateSelectedSheetsRefreshButtons();
                this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateLabelApplyButton();
                this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateLabelSuppressionButton();
                this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateSelectionPropertiesButton();
                this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateCellExplorerButton();
                this.applicationViewModel.ApplicationClient.RibbonClient.InvalidatePasteButton();

                this.applicationViewModel.ReloadSelectionDefinition();

                TimingEventSource.Log.EventCompleted(EventType.RefreshRibbonOnSelectionChanged, empty);

                Logger.WriteVerbose("Sheet selection change has ended for " + sheetName);
            });
        }

        private void OnWindowActivate(Workbook Wb, Microsoft.Office.Interop.Excel.Window Wn)
        {
            HandleException(delegate
            {
                string workbookFullName = Wb.FullName;
                Logger.WriteVerbose("Window activate has started for book " + workbookFullName);

                // Under Office15 the message box owner window is never changed here.
                if (OfficeHelper.ExecutableVersion == OfficeVersion.Office2013)
                {
                    return;
                }

                // Later message boxes are owned by the window that was just activated, so they
                // show in front of it.
                ApplicationMessageBox.DefaultOwner = new ElvaVio.OfficeConnect.Windows.Win32Window(new IntPtr(Wn.Hwnd));

                Logger.WriteVerbose("Window activate has ended for book " + workbookFullName);
            });
        }

        private bool CopySelectedReport()
        {
            return this.applicationViewModel.RibbonViewModel.CopyReportDefinition(false);
        }

        private bool CutSelectedReport()
        {
            return this.applicationViewModel.RibbonViewModel.CopyReportDefinition(true);
        }

        /// <summary>
        /// Always returns true, even when pasting throws and HandleException swallows the error.
        /// </summary>
        private bool PasteSelectedReport()
        {
            HandleException(delegate
            {
                this.applicationViewModel.RibbonViewModel.PasteReportDefinition();
            });

            return true;
        }

        private void OnWorkbookBeforeSave(Workbook Wb, bool SaveAsUI, ref bool Cancel)
        {
            HandleException(delegate
            {
                string workbookFullName = Wb.FullName;
                Logger.WriteVerbose("Workbook before save has started for " + workbookFullName);

                var workbookClient = new WorkbookClient(Wb);
                // Highlight formatting is suppressed before the document is stored so that it is
                // not saved into the file; OnWorkbookAfterSave resumes it.
                this.applicationViewModel.ReportHighlightViewModel.SuppressFormatting(workbookClient);
                // SaveAsUI is passed through, so storing can tell a Save As apart from a plain
                // save.
                this.applicationViewModel.ApplicationDataStorage.StoreDocument(workbookClient, SaveAsUI);
                this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateAllControls();
                this.applicationViewModel.OnWorkbookBeforeSave(workbookFullName);

                Logger.WriteVerbose("Workbook before save has ended for " + workbookFullName);
            });
        }

        private void OnWorkbookAfterSave(Workbook Wb, bool Success)
        {
            HandleException(delegate
            {
                string workbookFullName = Wb.FullName;
                Logger.WriteVerbose("Workbook after save has started for " + workbookFullName);

                var workbookClient = new WorkbookClient(Wb);
                
                // Pairs with the suppression in OnWorkbookBeforeSave. Restoring the highlight
                // changes cells, so after a successful save the dirty flag is cleared afterwards
                // to leave the just-saved workbook clean.
                this.applicationViewModel.ReportHighlightViewModel.ResumeFormatting(workbookClient);
                if (Success)
                {
                    workbookClient.ClearDirtyFlag();
                }
                Logger.WriteVerbose("Workbook after save has ended for " + workbookFullName);
            });
        }

        private void OnWorkbookOpen(Microsoft.Office.Interop.Excel.Workbook Wb)
        {
            HandleException(delegate
            {
                string workbookFullName = Wb.FullName;
                Logger.WriteVerbose("Workbook open has started for " + workbookFullName);
                
                // The document is loaded only while logged in. A workbook opened while logged out
                // loads nothing here.
                if (this.applicationViewModel.ApplicationSession.IsLoggedIn)
                {
                    var workbookClient = new WorkbookClient(Wb);
                    this.applicationViewModel.LoadDocument(workbookClient);
                    this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateAllControls();
                }

                Logger.WriteVerbose("Workbook open has ended for " + workbookFullName);
            });
        }

        /// <summary>
        /// When the workbook becomes editable with a valid data session, its document is loaded and
        /// a task pane is added if none exists, then shown. When it becomes read-only, the document
        /// is unloaded and the task pane is removed. The ribbon is refreshed in both cases.
        /// </summary>
        private void WorkbookEditableStateChanged(object sender, WorkbookEditableStateChangedEventArgs e)
        {
            HandleException(delegate
            {
                string workbookFullName = e.WorkbookClient.FullName;
                Logger.WriteVerbose("Workbook editable state change has started for " + workbookFullName);

                // Returning early also skips the "ended" log line.
                if (!this.applicationViewModel.ApplicationSession.IsLoggedIn)
                {
                    return;
                }

                if (e.WorkbookClient.IsEditable)
                {
                    if (this.applicationViewModel.ApplicationSession.GetDataSession(e.WorkbookClient.Identity).IsValid)
                    {
                        this.applicationViewModel.LoadDocument(e.WorkbookClient);

                        if (!this.applicationViewModel.ElementsTaskPaneContainerClient.Exists(e.WorkbookClient.Identity))
                        {
                            this.applicationViewModel.AddTaskPane(e.WorkbookClient);
                        }

                        this.applicationViewModel.ElementsTaskPaneContainerClient.Show(e.WorkbookClient.Identity);
                    }
                }
                else
                {
                    // The document is unloaded whether or not the data session is valid.
                    this.applicationViewModel.ApplicationDataStorage.UnloadDocument(e.WorkbookClient.GetDocumentId());
                    this.applicationViewModel.ElementsTaskPaneContainerClient.RemoveTaskPane(e.WorkbookClient.Identity);
                }

                this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateAllControls();

                Logger.WriteVerbose("Workbook editable state change has ended for " + workbookFullName);
            });
        }

        private void WorkbookProtectStructureChanged(object sender, EventArgs e)
        {
            HandleException(delegate
            {
                Logger.WriteVerbose("Workbook protected structure change has started.");

                if (!this.applicationViewModel.ApplicationSession.IsLoggedIn)
                {
                    return;
                }

                this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateAllControls();

                Logger.WriteVerbose("Workbook protected structure change has ended.");
            });
        }

        /// <summary>
        /// Runs an event handler body and logs any exception as critical. Non-critical exceptions
        /// are swallowed so that a failing handler does not take the host application down;
        /// exceptions for which IsCriticalException returns true are rethrown.
        /// </summary>
        private static void HandleException(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception ex)
            {
                Logger.Write(TraceEventType.Critical, "Unhandled exception: {0}{1}", Environment.NewLine, ex.ToString());
                // Rethrowing with a bare throw keeps the original stack trace.
                if (ex.IsCriticalException())
                {
                    throw;
                }
            }
        }
    }
}
