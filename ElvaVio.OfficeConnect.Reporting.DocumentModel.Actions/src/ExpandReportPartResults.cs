/*
 * Immutable outcome of Expand: the locations created, empty on every early exit, and whether
 * expansion stopped because it would exceed the sheet's rows or columns.
 */
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    internal class ExpandReportPartResults
    {
        public IEnumerable<Location> NewLocations { get; }

        public bool ExceedsSheetLimits { get; }

        public ExpandReportPartResults(IEnumerable<Location> newLocations, bool exceedsSheetLimits)
        {
            NewLocations = newLocations;
            ExceedsSheetLimits = exceedsSheetLimits;
        }
    }
}
