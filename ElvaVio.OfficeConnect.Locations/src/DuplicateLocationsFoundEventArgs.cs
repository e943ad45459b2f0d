using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// Raised by a location manager when its data source holds more than one entry for a place;
    /// only the first is used.
    /// </summary>
    public class DuplicateLocationsFoundEventArgs : EventArgs
    {
        public DuplicateLocationsFoundEventArgs(IEnumerable<ILocationInfo> duplicateLocations)
        {
            DuplicateLocations = duplicateLocations?.ToList() ?? throw new ArgumentNullException(nameof(duplicateLocations));
        }

        /// <summary>
        /// The entries that were left out.
        /// </summary>
        public IEnumerable<ILocationInfo> DuplicateLocations { get; }
    }
}
