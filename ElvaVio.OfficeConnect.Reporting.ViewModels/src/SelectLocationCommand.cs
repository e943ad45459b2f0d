/*
 * Selects a workbook location through IWorkbookClient when the command parameter is a Location.
 */
using System;

using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.ViewModels;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public class SelectLocationCommand : BaseCommand
    {
        private readonly IWorkbookClient workbookClient;

        public SelectLocationCommand(IWorkbookClient workbookClient)
        {
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            // Any other parameter type, or null, disables the command.
            return (parameter as Location) != null;
        }

        protected override void ExecuteInternal(object parameter)
        {
            // The type test is repeated here, so a non-Location parameter is ignored instead of
            // throwing.
            var location = (parameter as Location);
            if (location != null)
            {
                this.workbookClient.SelectLocation(location.LocationInfo);
            }
        }
    }
}
