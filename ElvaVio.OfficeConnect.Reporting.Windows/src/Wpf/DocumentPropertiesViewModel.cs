/*
 * Groups the view models of the four document properties areas (general, report filters, formats
 * and explore) into one object for binding; it adds no logic of its own.
 */
using System;
using ElvaVio.OfficeConnect.Reporting.ViewModels;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    public class DocumentPropertiesViewModel
    {
        public DocumentPropertiesGeneralViewModel GeneralTabViewModel { get; }
        public ReportFiltersViewModel ReportFiltersViewModel { get; }
        public DocumentPropertiesFormatsViewModel FormatsTabViewModel { get; }
        public DocumentPropertiesExploreViewModel ExploreTabViewModel { get; }

        public DocumentPropertiesViewModel(
            DocumentPropertiesGeneralViewModel generalTabViewModel,
            ReportFiltersViewModel reportFiltersViewModel,
            DocumentPropertiesFormatsViewModel formatsTabViewModel,
            DocumentPropertiesExploreViewModel exploreTabViewModel)
        {
            // Every part is required: a null argument throws ArgumentNullException naming it,
            // checked in the order general, filters, formats, explore.
            this.GeneralTabViewModel = generalTabViewModel ?? throw new ArgumentNullException(nameof(generalTabViewModel));
            this.ReportFiltersViewModel = reportFiltersViewModel ?? throw new ArgumentNullException(nameof(reportFiltersViewModel));
            this.FormatsTabViewModel = formatsTabViewModel ?? throw new ArgumentNullException(nameof(formatsTabViewModel));
            this.ExploreTabViewModel = exploreTabViewModel ?? throw new ArgumentNullException(nameof(exploreTabViewModel));
        }
    }
}
