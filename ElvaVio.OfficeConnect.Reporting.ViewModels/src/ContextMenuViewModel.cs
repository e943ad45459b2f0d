using System;
using System.Linq;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The commands of the reporting context menus that the ribbon view model does not hold:
    /// clearing the design elements of the selected cells and copying the report sheet.
    /// </summary>
    public class ContextMenuViewModel
    {
        private ApplicationViewModel applicationViewModel;

        /// <summary>
        /// Joins the application view model, which is made after the ribbon that holds this view model.
        /// </summary>
        public void SetApplicationViewModel(ApplicationViewModel applicationViewModel)
        {
            this.applicationViewModel = applicationViewModel ?? throw new ArgumentNullException(nameof(applicationViewModel));
        }

        /// <summary>
        /// The reporting submenu works on a logged-in reporting workbook.
        /// </summary>
        public bool AreElementsAvailable => this.RibbonState?.CanReadReportingDocument ?? false;

        public bool CanCopyReport => (this.RibbonState?.CanEditWorkbookStructure ?? false) && (this.RibbonState?.IsReportingWorkbook ?? false);

        private MenuState RibbonState => this.applicationViewModel?.RibbonViewModel.RibbonState;

        public bool CanClearDesignElements()
        {
            if (!(this.RibbonState?.CanEditReportingDocument ?? false) || !this.RibbonState.IsActiveWorksheetReporting)
            {
                return false;
            }

            return !this.applicationViewModel.ApplicationClient.LocationProvider.GetSelectedLocations().IsNullOrEmpty();
        }

        /// <summary>
        /// Removes the report content (elements, labels, suppressions, groups) from the selected
        /// cells.
        /// </summary>
        public void ClearDesignElements()
        {
            if (!this.CanClearDesignElements())
            {
                return;
            }

            var applicationClient = this.applicationViewModel.ApplicationClient;
            var workbookClient = applicationClient.GetActiveWorkbookClient();
            var documentManager = this.applicationViewModel.ApplicationSession.DocumentManager;
            if (!documentManager.TryGet(workbookClient.GetDocumentId(), out OfficeConnect.DocumentModel.Document document))
            {
                return;
            }

            var locations = applicationClient.LocationProvider.GetSelectedLocations().ToList();
            var service = new ClearReportContentService(
                applicationClient,
                workbookClient,
                documentManager,
                new UpdateLocationsService(workbookClient.LocationManager, documentManager, document));

            this.applicationViewModel.ReportHighlightViewModel.ExecuteWithoutFormatting(
                workbookClient,
                () => applicationClient.ExecuteWithoutScreenUpdates(() => service.Clear(locations)));
            applicationClient.RibbonClient.InvalidateAllControls();
        }

        public void ShowCopyMoveSheetDialog()
        {
            if (!this.CanCopyReport)
            {
                return;
            }

            this.applicationViewModel.RibbonViewModel.ShowCopyMoveSheetDialog();
        }
    }
}
