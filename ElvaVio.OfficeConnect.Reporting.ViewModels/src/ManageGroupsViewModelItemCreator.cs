/*
 * Builds ManageGroupsViewModelItem objects for the Manage Groups window. Each item gets its sheet
 * name and index, a display name for the group's primary entity, and the first and last worksheet
 * locations of the group's parts. Entity names come from the report element result provider.
 * Locations combine the workbook name given to the constructor, the group's sheet id and each
 * part's stored location info, and are then created through the location manager.
 */
namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
    using ElvaVio.OfficeConnect.Spreadsheet;
    using System;
    using System.Linq;

    /// <summary>
    /// Class for creating ManageGroupsViewModelItem.
    /// </summary>
    public class ManageGroupsViewModelItemCreator : IManageGroupsViewModelItemCreator
    {
        private readonly IReportElementResultProvider reportElementResultProvider;
        private readonly Locations.ILocationManager locationManager;
        private readonly string workbookName;

        /// <summary>
        /// Initializes a new instance of the <see cref="ManageGroupsViewModelItemCreator" /> class.
        /// </summary>
        /// <param name="reportElementResultProvider">The ReportElementResultProvider instance.</param>
        /// <param name="workbookName">Name of the workbook.</param>
        /// <param name="locationManager">The LocationManager instance.</param>
        /// <exception cref="System.ArgumentException">workbookName</exception>
        /// <exception cref="ArgumentNullException">reportElementResultProvider or locationManager is null.</exception>
        /// <exception cref="ArgumentException">WorkbookName is null or empty.</exception>
        public ManageGroupsViewModelItemCreator(IReportElementResultProvider reportElementResultProvider, string workbookName, Locations.ILocationManager locationManager)
        {
            // An empty name is rejected as well as null; it goes into every location info built in
            // Create.
            if (string.IsNullOrEmpty(workbookName))
            {
                throw new ArgumentException("Workbook name cannot be null or empty.", nameof(workbookName));
            }

            this.reportElementResultProvider = reportElementResultProvider ?? throw new ArgumentNullException(nameof(reportElementResultProvider));
            this.workbookName = workbookName;
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
        }

        /// <summary>
        /// Creates the ManageGroupsViewModelItem based on the provided reportGroupInfo and sheetName.
        /// </summary>
        /// <param name="reportGroupInfo">The report group information.</param>
        /// <param name="sheetName">Name of the sheet.</param>
        /// <param name="sheetIndex">Index of the sheet.</param>
        /// <returns>The ManageGroupsViewModelItem instance.</returns>
        public ManageGroupsViewModelItem Create(ReportGroupInfo reportGroupInfo, string sheetName, int sheetIndex)
        {
            if (reportGroupInfo is null)
            {
                throw new ArgumentNullException(nameof(reportGroupInfo));
            }

            if (sheetName is null)
            {
                throw new ArgumentNullException(nameof(sheetName));
            }

            // The sheet name and index are taken as given; the sheet used for locations comes from
            // reportGroupInfo instead.
            var group = new ManageGroupsViewModelItem(reportGroupInfo) { SheetIndex = sheetIndex, SheetName = sheetName };
            var reportGroup = reportGroupInfo.Group;

            // Only the first primary entity identity names the group. With no identity, or when
            // the provider returns no node, the unknown-element name is shown.
            var entityIdentity = reportGroup.PrimaryEntityIdentities.FirstOrDefault();
            if (entityIdentity != null)
            {
                var entityResult = this.reportElementResultProvider.GetNode(entityIdentity);
                group.PrimaryEntityName = entityResult?.Value.Name ?? CommonStrings.UnknownElementName;
            }
            else
            {
                group.PrimaryEntityName = CommonStrings.UnknownElementName;
            }

            // Groups without parts leave FirstLocation and LastLocation null.
            if (reportGroup.Parts.Any())
            {
                var sheetInfo = new SheetInfo(reportGroupInfo.Sheet.Id);
                // Part locations are sorted with their type's default ordering, and only the first
                // and last of that order are kept.
                var orderedLocations = reportGroup.Parts.Select(x => x.Location).OrderBy(x => x).ToList();
                var firstLocation = orderedLocations.First();
                var lastLocation = orderedLocations.Last();
                // Each stored location info is placed on this workbook and the group's sheet
                // before a Location is created from it.
                var firstLocationInfo = LocationHelper.GetLocationInfo(this.workbookName, sheetInfo, firstLocation.LocationInfo);
                var lastLocationInfo = LocationHelper.GetLocationInfo(this.workbookName, sheetInfo, lastLocation.LocationInfo);

                // Both ends are created the same way, with false as the second argument of
                // CreateLocation.
                var firstFound = this.locationManager.CreateLocation(firstLocationInfo, false);
                var lastFound = this.locationManager.CreateLocation(lastLocationInfo, false);

                group.FirstLocation = firstFound;
                group.LastLocation = lastFound;
            }

            return group;
        }
    }
}
