using ElvaVio.OfficeConnect.Locations;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Interface for abstracting out the actions from calling alter task that use locations, so that the tasks can work
    /// without directly accessing spreadsheets and thus can run non-interactively with no grids at all. This allows
    /// for these same calls to be site across scenarios or tests.
    /// </summary>
    public interface ILocationProvider
    {
        /// <summary>
        /// With no locations, this returns the locations from the check header/selection in the spreadsheet.
        /// </summary>
        IEnumerable<ILocationInfo> GetSelectedLocations();

        /// <summary>
        /// Like the overload without arguments, but returns at most maximumCount locations.
        /// </summary>
        IEnumerable<ILocationInfo> GetSelectedLocations(int maximumCount);
    }
}
