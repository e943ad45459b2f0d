using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Represents a Find Replace Service that provides methods for performing Find and Replace operation for different dimensions.
    /// </summary>
    public interface IFindReplaceService
    {
        /// <summary>
        /// Selects a location with next exact match for the specified elements in a specified scope.
        /// </summary>
        /// <param name="scope">The scope.</param>
        /// <param name="identities">The elements to find.</param>
        /// <returns>The Location found. Null otherwise.</returns>
        Location FindNext(FindReplaceScope scope, IEnumerable<ReportElementIdentity> identities);

        /// <summary>
        /// Selects all locations with exact matches for the specified elements in a specified scope.
        /// </summary>
        /// <param name="scope">The scope.</param>
        /// <param name="identities">The elements to find.</param>
        /// <returns>The locations found, or empty if none found.  Never null.</returns>
        IEnumerable<Location> FindAll(FindReplaceScope scope, IEnumerable<ReportElementIdentity> identities);

        /// <summary>
        /// Replaces all occurrences of one element with another in the current selection.
        /// </summary>
        /// <param name="existingIdentities">The old elements.</param>
        /// <param name="newIdentities">The new elements.</param>
        /// <returns>A result object.</returns>
        ReplaceResult Replace(
            IEnumerable<ReportElementIdentity> existingIdentities,
            IEnumerable<ReportElementIdentity> newIdentities);

        /// <summary>
        /// Replaces all occurrences of one element with another in the specified scope.
        /// </summary>
        /// <param name="scope">The scope.</param>
        /// <param name="existingIdentities">The old elements.</param>
        /// <param name="newIdentities">The new elements.</param>
        /// <returns>A list of sheets with a result object.</returns>
        IEnumerable<ReportPartReplaceResult> ReplaceAll(
            FindReplaceScope scope,
            IEnumerable<ReportElementIdentity> existingIdentities,
            IEnumerable<ReportElementIdentity> newIdentities);

        /// <summary>
        /// Removes all occurrences of the specified item(s) in the current selection (last action was a selection).
        /// </summary>
        /// <param name="existingIdentities">The existing items.</param>
        /// <returns>A result object.</returns>
        ReplaceResult Remove(IEnumerable<ReportElementIdentity> existingIdentities);

        /// <summary>
        /// Removes all occurrences of the specified item(s) in the specified scope.
        /// </summary>
        /// <param name="scope">The scope.</param>
        /// <param name="existingIdentities">The existing items.</param>
        /// <returns>A list of sheets with a result object.</returns>
        IEnumerable<ReportPartReplaceResult> RemoveAll(
            FindReplaceScope scope,
            IEnumerable<ReportElementIdentity> existingIdentities);
    }
}
