using System.Collections.Generic;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Represents the result of editing a report group.
    /// </summary>
    public class EditReportGroupResult
    {
        /// <summary>
        /// Gets the list of locations that were added to the report group.
        /// </summary>
        public IEnumerable<Location> LocationsAdded { get; }

        /// <summary>
        /// Gets the list of locations that were removed from the report group.
        /// </summary>
        public IEnumerable<Location> LocationsRemoved { get; }

        /// <summary>
        /// Initializes a new instance of the EditReportGroupResult class.
        /// </summary>
        /// <param name="locationsAdded">List of locations that were added.</param>
        /// <param name="locationsRemoved">List of locations that were removed.</param>
        public EditReportGroupResult(IEnumerable<Location> locationsAdded, IEnumerable<Location> locationsRemoved)
        {
            // Both lists are stored as given, with no null check, so callers must handle null.
            this.LocationsAdded = locationsAdded;
            // A location can appear in both lists if the caller supplies it that way; nothing here
            // prevents it.
            this.LocationsRemoved = locationsRemoved;
        }
    }
}
