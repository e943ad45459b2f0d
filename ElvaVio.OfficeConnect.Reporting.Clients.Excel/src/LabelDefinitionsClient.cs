/*
 * Opens the label definitions window for the current selection after checking that report labels
 * can be applied there. The selected locations come from the application client's location
 * provider and are checked by ApplyReportLabelService. On failure, the error message is shown
 * through the dialog client and no window opens. Otherwise the window, bound to a view model built
 * from the sessions, criteria and client, is shown modally over the parent window.
 */
using System;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    public class LabelDefinitionsClient : ILabelDefinitionsClient
    {
        private readonly IWindowInfoProvider parentWindowInfoProvider;

        public LabelDefinitionsClient(IWindowInfoProvider parentWindowInfoProvider)
        {
            this.parentWindowInfoProvider = parentWindowInfoProvider ?? throw new ArgumentNullException(nameof(parentWindowInfoProvider));
        }

        /// <summary>
        /// The document is passed on unchecked; the other four reference arguments must not be
        /// null.
        /// </summary>
        public void ShowDialog(Document document, ApplicationSession applicationSession, DataSession dataSession, CriteriaProvider criteriaProvider, string labelExpression, ISpreadsheetApplicationClient applicationClient)
        {
            if (dataSession == null)
            {
                throw new ArgumentNullException(nameof(dataSession));
            }

            if (criteriaProvider == null)
            {
                throw new ArgumentNullException(nameof(criteriaProvider));
            }

            if (applicationSession == null)
            {
                throw new ArgumentNullException(nameof(applicationSession));
            }

            if (applicationClient == null)
            {
                throw new ArgumentNullException(nameof(applicationClient));
            }

            // The view model is built before validation, so it exists even when validation fails
            // and the window is never shown.
            var viewmodel = new LabelDefinitionsViewModel(
                document,
                applicationSession,
                dataSession,
                criteriaProvider,
                applicationClient.DialogClient,
                applicationClient,
                applicationClient.LocationProvider);

            var service = new Services.ApplyReportLabelService(applicationClient, applicationSession.DocumentManager, applicationSession);
            var result = service.Validate(applicationClient.LocationProvider.GetSelectedLocations());
            if (!result.IsValid)
            {
                applicationClient.DialogClient.ShowMessage(result.ErrorMessage);
                return;
            }

            var dialog = new LabelDefinitionsWindow(viewmodel);

            dialog.ShowDialog(this.parentWindowInfoProvider.WindowHandle, true);
        }
    }
}
