using System;
using System.Linq;

using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The enabled and pressed state of the ribbon commands. Every value is read from the
    /// application at the time the ribbon asks, so an invalidated control always shows the current
    /// state of the active workbook and sheet.
    /// </summary>
    public class MenuState
    {
        private readonly IApplicationViewModel applicationViewModel;
        private readonly ILogOnViewModel logOnViewModel;

        public MenuState(IApplicationViewModel applicationViewModel, ILogOnViewModel logOnViewModel)
        {
            this.applicationViewModel = applicationViewModel ?? throw new ArgumentNullException(nameof(applicationViewModel));
            this.logOnViewModel = logOnViewModel ?? throw new ArgumentNullException(nameof(logOnViewModel));
        }

        public bool CanLogOn => this.logOnViewModel.IsEnabled;

        /// <summary>
        /// A missing registry entry means the debug features are off.
        /// </summary>
        public bool EnableDebugFeatures => ApplicationRegistry.GetBooleanValue(ApplicationRegistry.Entry.EnableDebugFeatures, false);

        /// <summary>
        /// A logged-in session with an open, editable workbook whose data session is valid.
        /// </summary>
        public bool CanEditDocument
        {
            get
            {
                var workbookClient = this.ActiveWorkbookClient;
                // The null check comes first; each read of ActiveWorkbookClient asks the
                // application again.
                return workbookClient != null && workbookClient.IsEditable && this.HasValidDataSession(workbookClient);
            }
        }

        public bool IsReportingWorkbook => this.ActiveWorkbookClient?.IsReportingWorkbook ?? false;

        public bool CanReadReportingDocument
        {
            get
            {
                var workbookClient = this.ActiveWorkbookClient;
                // This needs a reporting workbook and a valid data session, but not an editable
                // workbook.
                return workbookClient != null && workbookClient.IsReportingWorkbook && this.HasValidDataSession(workbookClient);
            }
        }

        public bool CanEditReportingDocument => this.CanEditDocument && this.IsReportingWorkbook;

        /// <summary>
        /// When CanEditDocument is true the active workbook is non-null; &amp;&amp; keeps it from
        /// being dereferenced otherwise.
        /// </summary>
        public bool CanEditWorkbookStructure => this.CanEditDocument && !this.ActiveWorkbookClient.IsStructureProtected;

        public bool IsActiveWorksheetReporting => this.ActiveWorksheetClient?.IsReportingSheet ?? false;

        /// <summary>
        /// With no active worksheet the comparison is with null, so the result is false.
        /// </summary>
        public bool IsActiveWorksheetPlanning => this.ActiveWorksheetClient?.SheetType == SheetType.Planning;

        /// <summary>
        /// Updating elements is blocked while elements are being fetched for this workbook.
        /// </summary>
        public bool CanUpdateElements => this.CanEditDocument && !this.applicationViewModel.ApplicationSession.IsGettingElements(this.ActiveWorkbookClient.Identity);

        public bool CanRefreshActiveSheet => this.CanEditReportingDocument && this.applicationViewModel.RefreshRunner.CanRefreshActiveSheet(this.ActiveWorkbookClient);

        public bool CanRefreshSelectedRange => this.CanEditReportingDocument && this.applicationViewModel.RefreshRunner.CanRefreshSelectedRange(this.ActiveWorkbookClient);

        public bool CanRefreshSelectedSheets => this.CanEditReportingDocument && this.applicationViewModel.RefreshRunner.CanRefreshSelectedSheets(this.ActiveWorkbookClient);

        /// <summary>
        /// A workbook refresh is refused while a refresh is in progress for it.
        /// </summary>
        public bool CanRefreshWorkbook => this.CanEditReportingDocument && !this.applicationViewModel.RefreshRunner.IsRefreshInProgress(this.ActiveWorkbookClient);

        public bool CanClearData => this.CanEditReportingDocument;

        /// <summary>
        /// Content goes only to an unprotected worksheet that is not a planning sheet.
        /// </summary>
        public bool CanApplyToActiveSheet
        {
            get
            {
                var worksheetClient = this.ActiveWorksheetClient;
                // Planning sheets and protected sheets never take content.
                return this.CanEditDocument && worksheetClient != null && !worksheetClient.IsProtected && worksheetClient.SheetType != SheetType.Planning;
            }
        }

        public bool CanApplyLabels => this.CanApplyToActiveSheet;

        public bool CanApplySelectionProperties => this.CanApplyToActiveSheet && this.IsActiveWorksheetReporting;

        /// <summary>
        /// Exploring is a read, so it also works in a workbook that cannot be edited.
        /// </summary>
        public bool CanExploreSelection => this.CanReadReportingDocument && this.IsActiveWorksheetReporting && this.applicationViewModel.CellExplorerService.CanExploreCell();

        public bool CanCreateRepeatingReports => this.CanEditWorkbookStructure && this.IsActiveWorksheetReporting;

        public bool CanUpdateGroups => this.CanEditWorkbookStructure && this.applicationViewModel.CanUpdateReportGroups(this.ActiveWorkbookClient);

        /// <summary>
        /// The pane lookup runs only after CanEditDocument has made sure there is an active
        /// workbook.
        /// </summary>
        public bool CanChangeTaskPaneVisibility => this.CanEditDocument && this.applicationViewModel.ElementsTaskPaneContainerClient.Exists(this.ActiveWorkbookClient.Identity);

        public bool IsElementsTaskPaneVisible
        {
            get
            {
                var workbookClient = this.ActiveWorkbookClient;
                return workbookClient != null && this.applicationViewModel.ElementsTaskPaneContainerClient.IsVisible(workbookClient.Identity);
            }
        }

        /// <summary>
        /// The task pane of the active workbook holds a loaded element tree.
        /// </summary>
        public bool AreElementsAvailable
        {
            get
            {
                var workbookClient = this.ActiveWorkbookClient;
                if (workbookClient == null || !this.applicationViewModel.ElementsTaskPaneContainerClient.Exists(workbookClient.Identity))
                {
                    return false;
                }

                // A missing pane view model, a missing elements view model or an empty tree all
                // count as no elements.
                var elementTree = this.applicationViewModel.ElementsTaskPaneContainerClient.GetViewModel(workbookClient.Identity)?.ReportElementsViewModel?.ElementTree;
                return elementTree != null && elementTree.Any();
            }
        }

        public bool CanApplyElements => this.CanApplyToActiveSheet && this.AreElementsAvailable;

        /// <summary>
        /// Null while logged out or while no workbook is open.
        /// </summary>
        private IWorkbookClient ActiveWorkbookClient
        {
            get
            {
                var applicationClient = this.applicationViewModel.ApplicationClient;
                // While logged out there is no active workbook client even with a workbook open,
                // so every workbook-dependent state is false.
                if (!this.logOnViewModel.IsLoggedIn || !applicationClient.HasActiveWorkbook)
                {
                    return null;
                }

                return applicationClient.GetActiveWorkbookClient();
            }
        }

        private IWorksheetClient ActiveWorksheetClient => this.ActiveWorkbookClient?.GetActiveWorksheetClient();

        private bool HasValidDataSession(IWorkbookClient workbookClient)
        {
            DataSession dataSession = this.applicationViewModel.ApplicationSession.GetDataSession(workbookClient.Identity);
            // A workbook with no data session counts as invalid.
            return dataSession != null && dataSession.IsValid;
        }
    }
}
