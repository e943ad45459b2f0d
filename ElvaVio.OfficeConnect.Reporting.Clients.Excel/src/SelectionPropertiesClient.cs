/*
 * Shows the selection properties dialog modally over the parent window and turns the user's
 * choices into a response. The three suppression flags seed the view model. A response is built
 * only when the dialog is confirmed and the view model reports changes.
 */
using System;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    public class SelectionPropertiesClient : ISelectionPropertiesClient
    {
        private readonly IWindowInfoProvider parentWindowInfoProvider;

        public SelectionPropertiesClient(IWindowInfoProvider parentWindowInfoProvider)
        {
            this.parentWindowInfoProvider = parentWindowInfoProvider ?? throw new ArgumentNullException(nameof(parentWindowInfoProvider));
        }

        public SelectionPropertiesDialogResponse ShowDialog(bool? suppressRounding, bool? suppressNull, bool? suppressZero, LocationType locationType)
        {
            var vm = new SelectionPropertiesViewModel(suppressRounding, suppressNull, suppressZero, locationType);
            var window = new SelectionPropertiesWindow{ DataContext = vm};

            // Any result other than true, including null, counts as cancelled.
            var result = window.ShowDialog(parentWindowInfoProvider.WindowHandle, true);

            if(result == true)
            {
                return GenerateResponse(vm);
            }
            else
            {
                return null;
            }      
        }

        private static SelectionPropertiesDialogResponse GenerateResponse(SelectionPropertiesViewModel viewmodel)
        {
            // Confirming without changes also returns null, so callers see the same result as a
            // cancel.
            if (!viewmodel.HasChanges)
            {
                return null;
            }

            return new SelectionPropertiesDialogResponse(viewmodel.SuppressRounding, viewmodel.SuppressNull, viewmodel.SuppressZero);
        }
    }
}
