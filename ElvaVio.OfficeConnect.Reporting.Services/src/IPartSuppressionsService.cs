using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Provides service for editing existing suppressions and creating new ones.
    /// </summary>
    public interface IPartSuppressionsService
    {
        /// <summary>
        /// Validates if patterns can be edited and set on locations.
        /// </summary>
        /// <param name="selectedLocations">The list of selected locations.</param>
        /// <returns>True if valid otherwise false.</returns>
        bool Validate(IEnumerable<ILocationInfo> selectedLocations);

        /// <summary>
        /// Whether patterns can be edited and applied for the specified selection.
        /// </summary>
        /// <param name="selectedLocations">The list of selected locations.</param>
        /// <returns>True if patterns can be edited otherwise false.</returns>
        bool CanApply(IEnumerable<ILocationInfo> selectedLocations);

        /// <summary>
        /// Gets the partSuppressions for the selection which indicates individual partSuppression setting for each selected group.
        /// </summary>
        /// <param name="selectedLocations">The list of selected locations</param>
        /// <returns>The part suppression determined by the selected locations.</returns>
        PartSuppressions GetPartSuppressions(IEnumerable<ILocationInfo> selectedLocations);

        /// <summary>
        /// Applies a partSuppression to the group at each location.
        /// </summary>
        /// <param name="partSuppressions">The input partSuppression.</param>
        /// <param name="selectedLocations">The list of selected locations.</param>
        /// <param name="editSuppressionLocations">The value indicating whether to edit suppressed locations.</param>
        void ApplyToSelectedLocations(PartSuppressions partSuppressions, IEnumerable<ILocationInfo> selectedLocations, bool editSuppressionLocations);
    }
}
