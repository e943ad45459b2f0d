/*
 * Hides or shows the cells behind a set of report locations on one worksheet. Both public methods
 * check their arguments, turn the locations into cell addresses through one shared helper, then
 * set visibility on the sheet. The helper builds names scoped to the workbook and the sheet's id,
 * looks them up in the workbook's location manager and drops empty addresses. Showing also
 * reapplies the sheet's filter when there is one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class WorkbookPresentationService : IWorkbookPresentationService
    {
        private readonly IWorkbookClient workbookClient;
        private readonly string bookName;

        public WorkbookPresentationService(IWorkbookClient workbookClient)
        {
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            // The workbook name is read once here and used for every location lookup.
            this.bookName = this.workbookClient.FullName;
        }

        public void HideSheetLocations(IWorksheetClient worksheetClient, IEnumerable<Location> locations)
        {
            // A null sheet or null locations throws before any lookup is done, so visibility is
            // left as it was.
            if (worksheetClient == null)
            {
                throw new ArgumentNullException(nameof(worksheetClient));
            }

            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }

            // The sheet id becomes the sheet key in every name, so locations resolve only against
            // the sheet passed in.
            IEnumerable<CellAddress> allAddresses = GetCellAddresses(locations, worksheetClient.GetSheetId());

            worksheetClient.SetVisibility(allAddresses, false);
        }

        public void ShowSheetLocations(IWorksheetClient worksheetClient, IEnumerable<Location> locations)
        {
            if (worksheetClient == null)
            {
                throw new ArgumentNullException(nameof(worksheetClient));
            }

            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }

            IEnumerable<CellAddress> allAddresses = GetCellAddresses(locations, worksheetClient.GetSheetId());

            worksheetClient.SetVisibility(allAddresses, true);

            // Filters are applied again after rows are shown, so rows the filter excludes are
            // hidden again.
            IFilterClient filterClient = worksheetClient.GetExcelFilterClient();

            // A sheet with no filter client returns null here, and reapplying the filter is
            // skipped.
            filterClient?.ApplyFilter();
        }

        /// <summary>
        /// The result is a deferred LINQ query: SetVisibility enumerates it, and each further
        /// enumeration calls GetCellAddress again.
        /// </summary>
        private IEnumerable<CellAddress> GetCellAddresses(IEnumerable<Location> locations, Guid sheetKey)
        {
            // Location names are scoped to this workbook and the given sheet.
            var names = locations.Select(l => LocationHelper.GetLocationInfo(bookName, sheetKey, l.LocationInfo));

            // The names sequence is also deferred, so GetLocationInfo runs only when GetLocations
            // enumerates it.
            var allLocations = workbookClient.LocationManager.GetLocations(names);

            var locationAddresses = allLocations.Select(l => LocationHelper.GetCellAddress(l));
            // Empty addresses are dropped before visibility is changed.
            return locationAddresses.Where(a => !a.IsEmpty);
        }
    }

}
