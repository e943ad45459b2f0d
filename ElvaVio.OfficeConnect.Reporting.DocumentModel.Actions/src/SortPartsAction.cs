using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Sorts the marked row or column ranges through the worksheet client, then moves each report
    /// part, the suppression references to it and the cell-anchored parts on the same row or column
    /// to the new order. T is the ID type of a range.
    /// </summary>
    public class SortPartsAction<T> : ReversibleAction where T : IEquatable<T>
    {
        private readonly IWorksheetClient worksheetClient;

        private readonly RowColumnRangeCollection<T> ranges;

        private readonly ReportSheetDefinition reportSheetDefinition;

        private readonly string bookName;

        private readonly SheetInfo sheetInfo;

        private readonly ILocationManager locationManager;

        private readonly List<T> sortedRanges;

        /// <summary>
        /// Returns the IDs of the sorted ranges from the <see cref="ranges"/> collection.
        /// </summary>
        public IEnumerable<T> SortedRanges => this.sortedRanges;

        public SortPartsAction(IWorkbookClient workbookClient,
            IWorksheetClient worksheetClient,
            ReportSheetDefinition reportSheetDefinition,
            RowColumnRangeCollection<T> ranges)
        {
            // Created before any argument check so that SortedRanges is never null, even before
            // the action has run.
            this.sortedRanges = new List<T>();

            if(workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            this.worksheetClient = worksheetClient ?? throw new ArgumentNullException(nameof(worksheetClient));

            // Empty ranges are rejected here because a sort with nothing to sort could only return
            // the Failed result.
            if(ranges.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(ranges));
            }

            this.ranges = ranges ?? throw new ArgumentNullException(nameof(ranges));
            this.reportSheetDefinition = reportSheetDefinition ?? throw new ArgumentNullException(nameof(reportSheetDefinition));

            // Book name and sheet info are captured once so that every location built later refers
            // to the same sheet.
            this.bookName = workbookClient.FullName;
            this.sheetInfo = new SheetInfo(this.worksheetClient.GetSheetId(), this.worksheetClient.SheetName);
            this.locationManager = workbookClient.LocationManager;
        }

        protected override ActionResult ExecuteInternal()
        {
            // The worksheet client returns the ranges in their sorted order; a null or empty
            // result counts as a failed sort and leaves the report model unchanged.
            var sortedRanges = this.worksheetClient.Sort(this.ranges);

            if(sortedRanges == null || !sortedRanges.Any())
            {
                return ActionResult.Failed;
            }

            this.SortParts(sortedRanges);

            return ActionResult.Success;
        }

        /// <summary>
        /// Loops through each <see cref="RowColumnRange{T}"/> of ranges and checks all ReportParts in each.
        /// Positions are compared to their Locations SortOrder and if they don't match 
        /// they are removed from the report sheet and added back in the corresponding position.
        /// </summary>
        /// <param name="sortedRanges"></param>
        private void SortParts(RowColumnRangeCollection<T> sortedRanges)
        {
            foreach(var range in sortedRanges)
            {
                // Maps each location to its index in the sorted range. Location is the key, so a
                // location listed twice would make ToDictionary throw.
                var positions = range.Locations.Select((Location, SortOrder) => (Location, SortOrder)).ToDictionary(p => p.Location, p => p.SortOrder);
                // The ascending order of the locations gives the slots. Example: sorted locations
                // [A, B, C] with A at index 2 sends the part at A to sortedLocations[2], which is
                // C.
                var sortedLocations = range.Locations.OrderBy(l => l).ToList();
                var partsDestinationMap = new List<ReportPart>(sortedLocations.Count);
                var locationMap = new Dictionary<Location, Location>(sortedLocations.Count);

                foreach(var location in sortedLocations)
                {
                    var part = this.reportSheetDefinition.GetPart(location);
                    var destinationLocation = sortedLocations[positions[location]];

                    // Empty slots and parts that keep their place are skipped, so they are neither
                    // removed nor re-added.
                    if(part == null || location == destinationLocation)
                    {
                        continue;
                    }

                    partsDestinationMap.Add(part);
                    // Every moving part is removed before any is re-added, because a part may move
                    // onto a slot another moving part still holds.
                    this.reportSheetDefinition.RemovePart(location, false);
                    // Each source location appears only once, so Add cannot collide within one
                    // range.
                    locationMap.Add(location, destinationLocation);
                }

                if(partsDestinationMap.Count == 0)
                {
                    continue;
                }

                foreach(var part in partsDestinationMap)
                {
                    // Part.Location still holds the old position here, which is why it can serve
                    // as the key into locationMap.
                    part.Location = locationMap[part.Location];
                    this.reportSheetDefinition.AddPart(part);
                }

                // The parts added with sorted Locations will not have the updated suppressions in their PartSuppressions collections
                // We need to update them so that SlottedSuppression will be being regarded when filtering by the suppressions of the parts.
                var suppressionParts = this.reportSheetDefinition.GetParts().Where(p => p.Suppressions.SuppressionLocations.Count > 0);
                foreach(var part in suppressionParts)
                {
                    UpdateLocationsInSuppressions(part.Suppressions, locationMap);
                }

                // CellParts should be sorted as well, because they store Location information about CellParts which are not placed in part.Suppressions.SuppressionLocations.
                // e.g. Account selector CellParts are not added in the SuppressionLocations, but their position needs to be updated.
                this.UpdateLocationsInCellParts(range, locationMap);

                // Only ranges where at least one part actually moved are reported through
                // SortedRanges.
                this.sortedRanges.Add(range.Id);
            }
        }

        /// <summary>
        /// Updates the mapped locations in <see cref="PartSuppressions.SuppressionLocations"/>.
        /// </summary>
        /// <param name="suppressions"> The suppressions of the <see cref="ReportPart"/></param>
        /// <param name="locationMap"> The updated locations of the parts, key=old, value=new</param>
        private static void UpdateLocationsInSuppressions(PartSuppressions suppressions, IDictionary<Location, Location> locationMap)
        {

            var updatedLocations = new List<Location>();
            var remapped = false;
            foreach(var location in suppressions.SuppressionLocations)
            {
                // Locations that are not in the map are kept as they are.
                if(locationMap.TryGetValue(location, out var suppressionLocation))
                {
                    updatedLocations.Add(suppressionLocation);
                    remapped = true;
                }
                else
                {
                    updatedLocations.Add(location);
                }
            }

            // The collection is rewritten only if at least one location was remapped. Otherwise it
            // stays untouched, even if it holds unmapped entries.
            if(remapped)
            {
                suppressions.ClearSuppressionLocations();
                suppressions.AddSuppressionLocations(updatedLocations);
            }
        }

        /// <summary>
        /// Updates the <see cref="Location"/>s of CellParts in the <paramref name="range"/>.
        /// The key of the map is the old position of the <see cref="CellPart"/> and the value the new.
        /// </summary>
        /// <param name="range"></param>
        /// <param name="locationMap"></param>
        private void UpdateLocationsInCellParts(RowColumnRange<T> range, IDictionary<Location, Location> locationMap)
        {
            var cellParts = new Dictionary<Guid, ReportPart>();
            var locationArguments = new List<CreateLocationArguments>();

            foreach(var entry in locationMap)
            {
                // ToArray takes a snapshot because RemovePart changes the collection that
                // GetCellParts reads from.
                foreach(var part in this.reportSheetDefinition.GetCellParts(entry.Key).ToArray())
                {
                    // A part found under two mapped locations would throw here on the duplicate
                    // Id.
                    cellParts.Add(part.Id, part);
                    this.reportSheetDefinition.RemovePart(part.Location, false);
                    locationArguments.Add(this.GetCreateLocationArgument(range.IsRowRange, part, entry.Value));
                }
            }

            if(cellParts.Count == 0)
            {
                return;
            }

            // The old locations of the cell parts are removed before new ones are created, so the
            // new locations are registered fresh.
            this.locationManager.RemoveLocations(this.locationManager.GetLocations(cellParts.Select(kvp => LocationHelper.GetLocationInfo(this.bookName, this.sheetInfo, kvp.Value.Location.LocationInfo))));
            foreach(var result in this.locationManager.CreateLocations(locationArguments))
            {
                // Each result is matched back to its part through the CorrelationId, which is the
                // part Id set in GetCreateLocationArgument, so the results need not come back in
                // request order.
                var part = cellParts[result.CorrelationId];
                part.Location = result.Location;
                this.reportSheetDefinition.AddPart(part);
            }
        }

        /// <summary>
        /// Constructs a <see cref="CreateLocationArguments"/> class from a new <paramref name="newLocation"/> position for the
        /// <see cref="ReportPart"/>.
        /// If sorting happens with a RowRange then the <see cref="Location.Row"/> of the <paramref name="newLocation"/> and
        /// <see cref="Location.Column"/> of the <paramref name="reportPart"/> will be used for the new Location.
        /// Opposite for a ColumnRange.
        /// </summary>
        /// <param name="isRowRange"> Defines if the sorting is happening for a RowRange or ColumnRange.</param>
        /// <param name="reportPart"> The CellPart that needs to get a new Location.</param> 
        /// <param name="newLocation"> The new position of the CellPart</param>
        /// <returns> Arguments used to create a new Location.</returns>
        private CreateLocationArguments GetCreateLocationArgument(bool isRowRange, ReportPart reportPart, Location newLocation)
        {
            var oldAddress = LocationHelper.GetCellAddress(reportPart.Location);
            var newAddress = LocationHelper.GetCellAddress(newLocation);

            // For a row sort, the cell takes the new row and keeps its own column. For a column
            // sort, it keeps its own row and takes the new column.
            var destinationAddress = isRowRange ? new CellAddress(newAddress.Row, oldAddress.Column) : new CellAddress(oldAddress.Row, newAddress.Column);
            return new CreateLocationArguments(LocationHelper.GetLocationInfo(this.bookName, this.sheetInfo, destinationAddress), reportPart.Id);
        }
    }
}
