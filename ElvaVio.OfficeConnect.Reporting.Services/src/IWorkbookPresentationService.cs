/*
 * Declares a contract for hiding and showing a set of sheet locations through a supplied worksheet
 * client.
 */
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Locations;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public interface IWorkbookPresentationService
    {
        void HideSheetLocations(
            IWorksheetClient worksheetClient,
            IEnumerable<Location> locations);

        /// <summary>
        /// Counterpart of HideSheetLocations, taking the same worksheet client and location
        /// arguments.
        /// </summary>
        void ShowSheetLocations(
            IWorksheetClient worksheetClient,
            IEnumerable<Location> locations);
    }
}
