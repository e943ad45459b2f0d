/*
 * Opens the modal document-properties dialog for a report definition and reports whether the user
 * confirmed it. ShowDialog validates its inputs, reads the session's elements, and builds one view
 * model for each tab: general, filters, formats and explore. It combines them into a single view
 * model that becomes the window's data context. The two flags passed to the constructor switch
 * features on those tabs, and the parent window provider both owns the dialog and is passed on to
 * the filter element picker.
 */
using System;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    public class DocumentPropertiesClient : IDocumentPropertiesClient
    {
        private readonly IWindowInfoProvider parentWindowInfoProvider;
        /// <summary>
        /// The two flags are fixed for the client's lifetime and apply to every dialog it opens:
        /// the ad hoc flag goes to the explore tab and the groups flag to the general tab.
        /// </summary>
        private readonly bool adHocAnalysisEnabled;
        private readonly bool groupsEnabled;

        public DocumentPropertiesClient(IWindowInfoProvider parentWindowInfoProvider, bool adHocAnalysisEnabled,
            bool groupsEnabled)
        {
            this.parentWindowInfoProvider = parentWindowInfoProvider ?? throw new ArgumentNullException(nameof(parentWindowInfoProvider));
            this.adHocAnalysisEnabled = adHocAnalysisEnabled;
            this.groupsEnabled = groupsEnabled;
        }

        public bool ShowDialog(DataSession session, IDocumentDefinition definition, DateTime earliestCalendarDate, DateTime latestCalendarDate)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }

            // Only report definitions are supported, so any other IDocumentDefinition
            // implementation is rejected with an ArgumentException before any view model is built.
            var reportDefinition = definition as ReportDocumentDefinition ?? throw new ArgumentException("definition parameter must be of type " + typeof(ReportDocumentDefinition).AssemblyQualifiedName); 
            // The element result is fetched once here; its hierarchy feeds the general tab,
            // alongside the calendar date bounds and the session's data adapter id.
            var dataAdapterUniqueIdResult = session.GetElements();

            var generalViewModel =new DocumentPropertiesGeneralViewModel(reportDefinition, dataAdapterUniqueIdResult.HierarchyResult, earliestCalendarDate, latestCalendarDate,
                session.DataInstance.DataAdapterId, this.groupsEnabled);

            // The filter tab edits criteria through a service bound to this session and
            // definition, and opens its element picker titled with the workbook filters string
            // under the same parent window.
            var filtersViewModel = new ReportFiltersViewModel(new DocumentCriteriaService(session, reportDefinition), new ElementSelectionClient(session, Strings.WorkbookFilters, this.parentWindowInfoProvider));
            var formatsViewModel =new DocumentPropertiesFormatsViewModel(reportDefinition);

            var viewModel = new DocumentPropertiesViewModel(generalViewModel, filtersViewModel, formatsViewModel, new DocumentPropertiesExploreViewModel(reportDefinition, this.adHocAnalysisEnabled));
            var window = new DocumentPropertiesWindow { DataContext = viewModel };
            // A null dialog result becomes false through GetValueOrDefault, so only an explicit
            // true from the window counts as confirmation.
            return window.ShowDialog(this.parentWindowInfoProvider.WindowHandle).GetValueOrDefault() == true;
        }
    }
}
