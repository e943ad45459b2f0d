/*
 * Declares the ribbon invalidation calls for the spreadsheet, adding to the general ribbon client
 * one parameterless method per button or group of buttons, so callers name the control in the
 * method they call rather than passing an identifier.
 */
using System.Diagnostics.CodeAnalysis;
using ElvaVio.OfficeConnect.Reporting;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface ISpreadsheetRibbonClient : IRibbonClient
    {

        void InvalidateApplyButton();
        void InvalidateSelectionRefreshButton();
        void InvalidateSelectedSheetsRefreshButtons();
		void InvalidateAllRefreshButtons();
        void InvalidateUpdateElementsButton();
		void InvalidateLabelApplyButton();
        void InvalidateCopyReportButton();
		void InvalidateLabelSuppressionButton();
        void InvalidateSelectionPropertiesButton();
        void InvalidateShowTaskPaneButton();
        void InvalidateShowFiltersButton();
        void InvalidateShowReviewPaneButton();
        void InvalidateAdaptiveCellsButton();
		void InvalidateCellExplorerButton();
        void InvalidateRepeatingReportsButton();
        void InvalidatePasteButton();
        void InvalidateClearDataButton();
        /// <summary>
        /// Plural names such as this one and the refresh methods above cover a set of buttons
        /// rather than a single one.
        /// </summary>
        void InvalidateReportGroupButtons();
    }
}
