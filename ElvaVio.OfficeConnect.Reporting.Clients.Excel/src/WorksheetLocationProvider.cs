/*
 * Supplies the selected cell locations of one worksheet by delegating to ExcelLocationHelper; the
 * parameterless overload caps the result at 50,000 locations.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using System.Collections.Generic;

    using Interop = Microsoft.Office.Interop.Excel;

    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

    public class WorksheetLocationProvider : ILocationProvider
    {
        private readonly Interop.Worksheet worksheet;
        /// <summary>
        /// Default cap passed through by the parameterless GetSelectedLocations.
        /// </summary>
        private const int MaximumNumberOfCellLocationsAllowed = 50000;

        public WorksheetLocationProvider(Interop.Worksheet worksheet)
        {
            this.worksheet = worksheet ?? throw new System.ArgumentNullException(nameof(worksheet));
        }

        public IEnumerable<ILocationInfo> GetSelectedLocations()
        {
            return GetSelectedLocations(MaximumNumberOfCellLocationsAllowed);
        }

        /// <summary>
        /// The count limit is handed unchanged to ExcelLocationHelper.
        /// </summary>
        public IEnumerable<ILocationInfo> GetSelectedLocations(int maximumCount)
        {
            return ExcelLocationHelper.GetSelectedLocations(this.worksheet, maximumCount);
        }
    }
}
