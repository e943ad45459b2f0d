/*
 * Returns the locations in the active sheet's current selection, capped at a count, and reuses the
 * last result while the selection stays the same. The cache key combines the workbook's full name,
 * sheet id, sheet name, the selection's A1 address and the cap. Tuple equality compares these
 * values, so a change in any one of them recomputes the list. Only one result is kept, and each
 * recompute replaces it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    public class LocationProvider : ILocationProvider
    {
        /// <summary>
        /// Cap used by the parameterless overload.
        /// </summary>
        private const int MaximumNumberOfCellLocationsAllowed = 50000;
        private readonly Excel.Application application;
        private SelectedLocationsCacheKey selectedLocationsKey;
        private IEnumerable<ILocationInfo> previousLocations;

        public LocationProvider(Excel.Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
        }

        public IEnumerable<ILocationInfo> GetSelectedLocations()
        {
            return this.GetSelectedLocations(MaximumNumberOfCellLocationsAllowed);
        }

        public IEnumerable<ILocationInfo> GetSelectedLocations(int maximumCount)
        {
            var key = this.GetCacheKey(maximumCount);
            // A null key means the selection is not a cell range, for example when a shape is
            // selected, so no locations are returned.
            if (key == null)
            {
                return Enumerable.Empty<ILocationInfo>();
            }

            if (this.IsCached(key))
            {
                // The same list instance is handed out again, so every caller shares it.
                return this.previousLocations;
            }

            var locations = ((Excel.Worksheet)this.application.ActiveSheet).GetSelectedLocations(maximumCount).ToList();
            this.SetCache(key, locations);
            return locations;
        }

        private bool IsCached(SelectedLocationsCacheKey key)
        {
            // An empty or missing cached list never counts as a hit, so an empty result is
            // recomputed each time. The key holds no cell contents, so edits inside an unchanged
            // selection do not refresh the result.
            return key.Equals(this.selectedLocationsKey) && !this.previousLocations.IsNullOrEmpty();
        }

        private void SetCache(SelectedLocationsCacheKey key, IEnumerable<ILocationInfo> locations)
        {
            this.selectedLocationsKey = key;
            this.previousLocations = locations;
        }

        private SelectedLocationsCacheKey GetCacheKey(int maximumCount)
        {
            var selectionRange = this.application.Selection as Excel.Range;
            if (selectionRange == null)
            {
                return null;
            }

            var workbook = this.application.ActiveWorkbook;
            var fullName = workbook.FullName;
            var worksheet = new WorksheetClient(workbook.ActiveSheet);
            var sheetId = worksheet.GetSheetId();
            var sheetName = worksheet.SheetName;
            // The address is in A1 style, with the row and column absoluteness arguments left at
            // their defaults.
            var address = selectionRange.Address[Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1];
            return new SelectedLocationsCacheKey(fullName, sheetId, sheetName, address, maximumCount);
        }

        private class SelectedLocationsCacheKey : Tuple<string, Guid, string, string, int>
        {
            public SelectedLocationsCacheKey(string bookName, Guid sheetId, string seetName, string address, int maximumCount)
                : base(bookName, sheetId, seetName, address, maximumCount)
            {
            }
        }
    }
}
