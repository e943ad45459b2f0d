using System;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Extension methods for ReportOptions class.
    /// </summary>
    public static class ReportOptionsExtensions
    {
        /// <summary>
        /// Polulates the report sheet options with defaults as defined by <see cref="SettingsProxy"/>.
        /// </summary>
        /// <param name="reportOptions">Report options object to modify.</param>
        /// <returns>Modified report options.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="reportOptions"/> argument is <c>null</c>.</exception>
        public static ReportOptions ReadSettingsProxy(this ReportOptions reportOptions)
        {
            // Every listed option is overwritten, so any values set earlier on the same object are
            // lost; the same instance is returned for chaining.
            if (reportOptions == null)
            {
                throw new ArgumentNullException(nameof(reportOptions));
            }

            // The no-data default setting feeds DisplayZeroForBlank; these two names differ but
            // map to each other.
            reportOptions.DisplayZeroForBlank = SettingsProxy.DisplayZeroForNoDataDefault;
            reportOptions.ClearDataOnSave = SettingsProxy.ClearDataOnSave;
            reportOptions.Rounding = SettingsProxy.Rounding;
            reportOptions.RefreshOnExpand = SettingsProxy.RefreshOnExpand;
            reportOptions.ExpandColumnsLeft = SettingsProxy.ExpandColumnsLeft;
            reportOptions.ExpandRowsBelow = SettingsProxy.ExpandRowsBelow;
            reportOptions.UpdateExpandedElementsOnRefresh = SettingsProxy.UpdateExpandedElementsOnRefresh;
            reportOptions.UpdateReportGroupsOnRefresh = SettingsProxy.UpdateReportGroupsOnRefresh;

            return reportOptions;
        }
    }
}
