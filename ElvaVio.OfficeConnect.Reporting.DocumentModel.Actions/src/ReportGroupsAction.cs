namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Spreadsheet;
    using ElvaVio.Reporting.DataAdapter;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Base action for operations that modify one or more <see cref="ReportGroup"/>s.
    /// </summary>
    public abstract class ReportGroupsAction : ReversibleAction
    {
        private readonly DataInstance dataInstance;
        private readonly List<Sheet> updatedSheets = new List<Sheet>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportGroupsAction"/> class.
        /// </summary>
        /// <param name="document">The document <see cref="ReportDocumentDefinition"/> the action is taking place on.</param>
        /// <param name="applicationClient">A client for the application hosting the watched workbook.</param>
        /// <param name="workbookClient">A client for the container EDW workbook.</param>
        /// <param name="dataInstance">The data instance for the service the report queries for data.</param>
        /// <param name="elementResultProvider">Provides the result for query of a node in the document's query tree.</param>
        public ReportGroupsAction(
            Document document,
            ISpreadsheetApplicationClient applicationClient,
            IWorkbookClient workbookClient,
            DataInstance dataInstance,
            IReportElementResultProvider elementResultProvider)
        {
            this.Document = document ?? throw new ArgumentNullException(nameof(document));
            this.ApplicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.WorkbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.dataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
            this.ElementResultProvider = elementResultProvider ?? throw new ArgumentNullException(nameof(elementResultProvider));

            this.Document = document ?? throw new ArgumentNullException(nameof(document));
            this.BookName = this.WorkbookClient.FullName;

            this.ResultsUtility = new ResultsHelper(this.BookName, this.dataInstance, this.WorkbookClient.LocationManager);

            this.CopyCellPartsHelper = new CopyCellPartsHelper(this.WorkbookClient.LocationManager, this.BookName);
        }

        /// <summary>
        /// Gets the document model the action is occurring in.
        /// </summary>
        protected Document Document { get; }

        /// <summary>
        /// Gets the name of the working book.
        /// </summary>
        protected string BookName { get; }

        /// <summary>
        /// Gets the list of locations added by the action.
        /// </summary>
        public List<Location> LocationsAdded { get; } = new List<Location>();

        /// <summary>
        /// Gets the list of locations removed by the action.
        /// </summary>
        public List<Location> LocationsRemoved { get; } = new List<Location>();

        /// <summary>
        /// Gets the groups updated by the action, with the sheet definition of each.
        /// </summary>
        public Dictionary<ReportGroup, ReportSheetDefinition> UpdatedGroups { get; } = new Dictionary<ReportGroup, ReportSheetDefinition>();

        /// <summary>
        /// Gets the list of sheet clients updated during the action.
        /// </summary>
        public List<Sheet> UpdatedSheets
        {
            get { return this.updatedSheets; }
        }

        /// <summary>
        /// Gets the <see cref="ISpreadsheetApplicationClient"/> the action is executing on.
        /// </summary>
        protected ISpreadsheetApplicationClient ApplicationClient { get; }

        /// <summary>
        /// Gets a a provider of results for queries against the document model.
        /// </summary>
        protected IReportElementResultProvider ElementResultProvider { get; }

        /// <summary>
        /// Gets the helper for copying cell parts around in a sheet.
        /// </summary>
        internal CopyCellPartsHelper CopyCellPartsHelper { get; }

        /// <summary>
        /// Gets the <see cref="IWorkbookClient"/> the action is executing on.
        /// </summary>
        public IWorkbookClient WorkbookClient { get; }

        /// <summary>
        /// Gets an object that tracks results of the action.
        /// </summary>
        protected ResultsHelper ResultsUtility { get; }

        /// <summary>
        /// Gets additional information about the outcomes of the action.
        /// </summary>
        public IEnumerable<ApplyResultInfo> Results
        {
            get { return this.ResultsUtility.GetApplyResults(); }
        }

        /// <summary>
        /// Update the locations of related <see cref="Part"/>s, all of which originally existed in a single row or column,
        /// after a change in location represented by locationInfo.
        /// </summary>
        /// <param name="worksheetClientInfo">Information about the sheet containing the group.</param>
        /// <param name="groupInfo">Information about the group being updated.</param>
        /// <returns><see langword="true"/> if any of the locations were changed, otherwise <see langword="false"/>.</returns>
        protected bool UpdateLocations(WorksheetClientInfo worksheetClientInfo, ReportGroupInfo groupInfo)
        {
            if (worksheetClientInfo == null)
            {
                throw new ArgumentNullException(nameof(worksheetClientInfo));
            }

            if (groupInfo == null)
            {
                throw new ArgumentNullException(nameof(groupInfo));
            }

            var hasChanges = false;

            var cache = this.WorkbookClient.LocationManager.CreateCache();
            foreach (var part in groupInfo.Group.Parts)
            {
                // If part's location was updated, it will be reflected in location.
                var locationInfo = LocationHelper.GetLocationInfo(this.BookName, worksheetClientInfo.SheetInfo, part.Location.LocationInfo);
                // The workbook's own manager is tried first, and the shared instance is used when
                // it gives no location. Both use the same cache, which is cleared once at the end.
                var location =
                    this.WorkbookClient.LocationManager.GetLocation(locationInfo, cache) ??
                    LocationManager.Instance.GetLocation(locationInfo, cache);

                // A cell reference with an empty address is not a real location to move to.
                var isEmptyCell = (location as CellReferenceLocation)?.CellLocation.CellAddress == CellAddress.Empty;

                // Update the locations of the Parts to the actual locations.
                if (!isEmptyCell &&
                    LocationHelper.GetCellAddress(part.Location) != LocationHelper.GetCellAddress(location))
                {
                    part.Location = location;
                    hasChanges = true;
                }
            }

            cache?.Clear();

            return hasChanges;
        }

        /// <summary>
        /// Gets the parent property node for a group.
        /// </summary>
        /// <param name="groupInfo">The <see cref="ReportGroup"/> to find the parent node for.</param>
        /// <param name="reportElementResultProvider">The node result provider.</param>
        /// <returns>The <see cref="ReportElementNode"/> contains the group's entity.</returns>
        protected static ReportElementNode GetParentNode(ReportGroupInfo groupInfo, IReportElementResultProvider reportElementResultProvider)
        {
            if (groupInfo == null)
            {
                throw new ArgumentNullException(nameof(groupInfo));
            }

            if (reportElementResultProvider == null)
            {
                throw new ArgumentNullException(nameof(reportElementResultProvider));
            }

            // Get the primary entity identity for the row group.
            var property = groupInfo.Group.PrimaryEntityIdentities.Single();

            // Based on the primary entity for the group, find the associate node in the query tree.
            var parentNode = reportElementResultProvider.GetNode(property);

            return parentNode;
        }

        /// <summary>
        /// Adds parts to the sheet, not available on the sheet to the group.
        /// </summary>
        /// <param name="worksheetClientInfo">Information about the sheet containing the group.</param>
        /// <param name="groupInfo">The info of the <see cref="ReportGroup"/> the parts will be added to.</param>
        /// <param name="lastLocation">The last location in the group, all new parts be inserted in relation to this.</param>
        /// <param name="isEnabled">Method evaluates if the element is enabled or disabled</param>
        /// <returns>If the group was modified or not.</returns>
        protected bool AddParts(WorksheetClientInfo worksheetClientInfo, ReportGroupInfo groupInfo, Location lastLocation, Func<ReportElementIdentity, bool> isEnabled)
        {
            if (worksheetClientInfo == null)
            {
                throw new ArgumentNullException(nameof(worksheetClientInfo));
            }

            if (groupInfo == null)
            {
                throw new ArgumentNullException(nameof(groupInfo));
            }

            if (lastLocation == null)
            {
                throw new ArgumentNullException(nameof(lastLocation));
            }

            // The start address comes from the last location's cell, moved onto this group's
            // sheet, so new rows begin there.
            ILocationInfo location = LocationHelper.GetLocationInfo(this.BookName, groupInfo.Sheet.Id, LocationHelper.GetCellAddress(lastLocation.LocationInfo));

            // Collect the LocationInfos and we'll be able to correlate it with the specific entity that it's
            // associated with.
            var locationsInfosForLocationManager = new List<CreateLocationArguments<PrimaryElementSet>>();
            var setsAdded = 0;

            // Iterate through the combinations we could use to create rows and if they're real rows, add
            // them to the worksheet.
            foreach (var set in groupInfo.Group.UnassignedSets)
            {
                // Only sets with at least one enabled element get a row or column; a set whose
                // elements are all disabled stays unassigned and is skipped.
                if (set.Any(e => isEnabled(e)))
                {
                    // Add the set to our record of the outcomes of the action.
                    this.ResultsUtility.AddSet(groupInfo.Group, set, worksheetClientInfo.SheetInfo.SheetKey);

                    // Keep a count of how many rows we're going to insert and move the row/column identifier
                    // down/right 1 if we need to for the next iteration.
                    if (setsAdded++ > 0)
                    {
                        location = this.GetNextRowOrColumn(groupInfo.Sheet.Id, location);
                    }

                    locationsInfosForLocationManager.Add(new CreateLocationArguments<PrimaryElementSet>(location, set));
                }
            }

            if (locationsInfosForLocationManager.Count == 0)
            {
                // No rows, so nothing to do.
                return false;
            }

            // Insert up to the number of real rows and columns we need to accommodate the combinations.
            // For example. If we're inserting rows, we need numSets number of rows.
            var inserted = worksheetClientInfo.WorksheetClient.InsertRowsOrColumns(
                location: lastLocation.LocationInfo,
                count: locationsInfosForLocationManager.Count,
                fillFormulas: true);

            // If we didn't insert anything, we can't continue.
            if (!inserted)
            {
                return false;
            }

            // The location manager must learn of the insertion before any part is placed, so that
            // the locations resolved afterwards reflect the shifted rows or columns.
            this.OnLocationsChanged(worksheetClientInfo, locationsInfosForLocationManager[0].LocationInfo.Identity);

            var newLocations = this.AddParts(groupInfo, locationsInfosForLocationManager);

            // The cell parts at the last location as it was given, before the insert, are the
            // source copied to every new location: the parts keep their addresses until their
            // locations are updated, so a location read after the insert finds another row's.
            this.CopyCellPartsHelper.CopyCellParts(
                groupInfo.Sheet.Id,
                groupInfo.SheetDefinition,
                newLocations,
                groupInfo.SheetDefinition.GetCellParts(lastLocation));

            // Capture the added parts so that we can later validate that they were
            // properly added.
            this.LocationsAdded.AddRange(newLocations);

            // This is always true here, since an empty list returned false earlier.
            return locationsInfosForLocationManager.Count > 0;
        }

        /// <summary>
        /// Adds missing <see cref="Part"/>s to a resulting list of locations in a sheet to the specified <see cref="ReportGroup"/>.
        /// </summary>
        /// <param name="groupInfo">The <see cref="ReportGroup"/> to use as a source of element identities, and to receive the newly created <see cref="Part"/>s.</param>
        /// <param name="sets">The list of <see cref="Location"/>s and the corresponding PrimaryElementSets.</param>
        /// <returns>The list of added locations.</returns>
        private IEnumerable<Location> AddParts(ReportGroupInfo groupInfo, IEnumerable<CreateLocationArguments<PrimaryElementSet>> sets)
        {
            if (groupInfo == null)
            {
                throw new ArgumentNullException(nameof(groupInfo));
            }

            if (sets == null)
            {
                throw new ArgumentNullException(nameof(sets));
            }

            // Get the secondary element set.
            var secondaryElements = GetSecondaryElements(groupInfo, this.dataInstance);
            var addedLocations = new List<Location>();
            // Keys are cell addresses, which are unique because each kept set gets the next row or
            // column.
            var primaryElements = sets.ToDictionary(k => LocationHelper.GetCellAddress(k.LocationInfo), v => v.CorrelationId);

            // Iterate through all the locations that have been added.
            foreach (var location in this.WorkbookClient.LocationManager.GetLocations(sets.Select(s => s.LocationInfo), true))
            {
                // Create a new criteria.
                var criteria = new ReportCriteria();
                var elementSet = criteria.AddElementSet(this.dataInstance);
                var primaryElementSet = primaryElements[LocationHelper.GetCellAddress(location)];

                // Copy the combination of elements into the criteria being built for the new Part.
                foreach (var combinationElement in primaryElementSet)
                {
                    elementSet.AddElementIdentity(combinationElement);
                }

                // Copy the extra secondary elements into the criteria being built for the new Part.
                foreach (var extraElementForRow in secondaryElements)
                {
                    elementSet.AddElementIdentity(extraElementForRow);
                }

                // Add the Part with the correct location and criteria.
                groupInfo.Group.AddPart(primaryElementSet, groupInfo.SheetDefinition?.AddPart(location, criteria));
                addedLocations.Add(location);
            }

            return addedLocations;
        }

        /// <summary>
        /// Determines the next row or column location after the location given.
        /// </summary>
        /// <param name="sheetId">The id of the sheet the location is in.</param>
        /// <param name="location">The current <see cref="ILocationInfo"/>.</param>
        /// <returns>The location of the next row or column after the location given.</returns>
        protected ILocationInfo GetNextRowOrColumn(Guid sheetId, ILocationInfo location)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            var current = LocationHelper.GetCellAddress(location);

            // A zero row or column is kept at zero, so an address that names only a column moves
            // only right, and one that names only a row moves only down. Row 0, column 5 becomes
            // row 0, column 6.
            var next = new CellAddress(
                current.Row == 0 ? 0 : current.Row + 1, // A row moves down by 1.
                current.Column == 0 ? 0 : current.Column + 1); // A column moves right by 1.

            return LocationHelper.GetLocationInfo(this.BookName, sheetId, next);
        }

        /// <summary>
        /// Get the element identities for immediate children of the node.
        /// </summary>
        /// <param name="node">The node to find allowed element identities in.</param>
        /// <returns>The enumerable element identities.</returns>
        protected static IEnumerable<ReportElementIdentity> GetChildElementIdentities(ReportElementNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // Children marked not for display are skipped, and only nodes whose value is a
            // ReportElement give an identity. Anything else is passed over without an error.
            foreach (var elementNode in node.Children.Where(c => !c.Value.NotForDisplay))
            {
                if (elementNode.Value is ReportElement elementKey)
                {
                    yield return elementKey.Id;
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="IWorksheetClient"/> the action is running on.
        /// </summary>
        /// <param name="sheetId">The sheet key of the desired sheet.</param>
        /// <returns>The <see cref="WorksheetClientInfo"/> of the sheet on the workbook.</returns>
        protected WorksheetClientInfo GetWorksheetClientInfo(Guid sheetId)
        {
            // The application client is asked first, and the workbook client is used when it
            // returns null. If both return null, the info still comes back with a null client and
            // a null sheet name.
            var worksheetClient = this.ApplicationClient.GetWorksheetClient(this.BookName, sheetId) ?? this.WorkbookClient.GetWorksheetClient(sheetId);

            var name = worksheetClient?.SheetName;

            return new WorksheetClientInfo()
            {
                SheetInfo = new SheetInfo(sheetId, name),
                WorksheetClient = worksheetClient
            };
        }

        /// <summary>
        /// Update the <see cref="ReportGroup"/>s from the sheet definition.
        /// </summary>
        /// <param name="documentDefinition">The document to operate on.</param>
        /// <param name="groupInfos">The collection of <see cref="ReportGroupInfo"/>s.</param>
        /// <param name="worksheetClientInfo">Information about the sheet containing the group.</param>
        /// <returns><see langword="true"/> if the groups were modified, otherwise <see langword="false"/>.</returns>
        protected bool UpdateGroups(ReportDocumentDefinition documentDefinition, IEnumerable<ReportGroupInfo> groupInfos, WorksheetClientInfo worksheetClientInfo)
        {
            if (documentDefinition == null)
            {
                throw new ArgumentNullException(nameof(documentDefinition));
            }

            if (groupInfos == null)
            {
                throw new ArgumentNullException(nameof(groupInfos));
            }

            if (worksheetClientInfo == null)
            {
                throw new ArgumentNullException(nameof(worksheetClientInfo));
            }

            var hasChanges = false;

            // As long as any of the groups update successfully, we will be telling document
            // document definition that there's been a change.
            foreach (var groupInfo in groupInfos)
            {
                var wasUpdated = this.UpdateGroup(documentDefinition, worksheetClientInfo, groupInfo);

                // If the sheet still contains the group, and the group is now empty due to the change
                // then delete it.
                var groupRemoved = false;
                // A group is removed only if it is still on the sheet and has no parts left. A
                // group that the override already removed is not removed a second time.
                if (groupInfo.SheetDefinition.GetGroup(groupInfo.Group.Id) != null && !groupInfo.Group.Parts.Any())
                {
                    groupInfo.SheetDefinition.RemoveGroup(documentDefinition, groupInfo.Sheet, groupInfo.Group);
                    groupRemoved = true;
                }

                // Every group is processed even after one reports a change, so removals are never
                // skipped.
                if (wasUpdated || groupRemoved)
                {
                    hasChanges = true;
                }
            }

            return hasChanges;
        }

        /// <summary>
        /// Get the enabled, allowed secondary element identities for an operation on a group of parts.
        /// </summary>
        /// <param name="groupInfo">The group we're getting the secondary elements for.</param>
        /// <param name="dataInstance">The instance of the service we're working with.</param>
        /// <returns>The enumerable of element identities.</returns>
        private static IEnumerable<ReportElementIdentity> GetSecondaryElements(ReportGroupInfo groupInfo, DataInstance dataInstance)
        {
            var sampleSet = groupInfo.Group.AssignedElementSets.FirstOrDefault();

            // We need to add all the elements not in the combination set for each row.
            if (sampleSet == null)
            {
                // There likely weren't any combination items, there isn't anything to change.
                return Enumerable.Empty<ReportElementIdentity>();
            }

            var samplePart = (ReportPart)groupInfo.Group.GetPart(sampleSet);
            // The elements outside the combination are read from one existing part, which assumes
            // every assigned part in the group carries the same extra elements. When the group has
            // no assigned part, new parts get only their combination elements.
            return samplePart.Criteria.GetElementIdentities(dataInstance).Except(sampleSet);
        }

        /// <summary>
        /// Notifies the location manager that locations changed on the sheet.
        /// </summary>
        /// <param name="worksheetClientInfo">Information about the sheet containing the group.</param>
        /// <param name="locationInfoIdentity">The <see cref="LocationInfoIdentity"/> corresponding to what was inserted in a workbook.</param>
        protected void OnLocationsChanged(WorksheetClientInfo worksheetClientInfo, LocationInfoIdentity locationInfoIdentity)
        {
            if (worksheetClientInfo == null)
            {
                throw new ArgumentNullException(nameof(worksheetClientInfo));
            }

            this.WorkbookClient.LocationManager.OnLocationsChanged(locationInfoIdentity, this.BookName, worksheetClientInfo.SheetInfo.SheetName);
        }

        /// <summary>
        /// Gets the final <see cref="Location"/> for the group.
        /// </summary>
        /// <param name="groupInfo">The <see cref="ReportGroup"/> to find the parent node for.</param>
        /// <param name="sheetInfo">The sheet information associated with teh report group.</param>
        /// <returns>The <see cref="Location"/> of the last part in the group.</returns>
        protected Location GetLastLocation(
            ReportGroupInfo groupInfo,
            SheetInfo sheetInfo)
        {
            if (groupInfo == null)
            {
                throw new ArgumentNullException(nameof(groupInfo));
            }

            // Max depends on how Location orders itself, and it gives the location that comes last
            // in that ordering. This call does not create locations.
            return this.WorkbookClient.LocationManager.GetLocations(
                groupInfo.Group.Parts.Select(p => LocationHelper.GetLocationInfo(this.BookName, sheetInfo, p.Location.LocationInfo)))
                .Max();
        }

        /// <summary>
        /// Updates a specific <see cref="ReportGroup"/> from the sheet definition.
        /// </summary>
        /// <param name="documentDefinition">The document to operate on.</param>
        /// <param name="worksheetClientInfo">Information about the sheet containing the group.</param>
        /// <param name="groupInfo">The <see cref="ReportGroupInfo"/> for the sheet's groupDefinition.</param>
        /// <returns><see langword="true"/> if the group was modified, otherwise <see langword="false"/>.</returns>
        protected abstract bool UpdateGroup(ReportDocumentDefinition documentDefinition, WorksheetClientInfo worksheetClientInfo, ReportGroupInfo groupInfo);

        /// <summary>
        /// Extra information about a <see cref="IWorksheetClient"/>, how we bridge the gap between having an
        /// ID and a name for individual sheets.
        /// </summary>
        protected class WorksheetClientInfo
        {
            /// <summary>
            /// Gets or sets the sheet information.
            /// </summary>
            public SheetInfo SheetInfo { get; set; }

            /// <summary>
            /// Gets or sets the client for the sheet.
            /// </summary>
            public IWorksheetClient WorksheetClient { get; set; }
        }

        /// <summary>
        /// Class for tracking the outcomes of the after an action has been applied, also contains
        /// helper methods for returning this information to the client.
        /// </summary>
        protected class ResultsHelper
        {
            private readonly string bookName;
            private readonly DataInstance instance;
            private readonly ILocationManager locationManager;

            // List of tuples for each set we try to add.
            //   * The PrimaryElementSet we were trying to add a part for.
            //   * The ReportGroup the elements are in, needed so that we know the
            //     "non combination elements" don't need to be added again with
            //     the results GetApplyResults.
            //   * The Guid of the sheet, needed for resolving the ResultLocation.
            private readonly List<(ReportGroup, PrimaryElementSet, Guid)> addedSets = new List<(ReportGroup, PrimaryElementSet, Guid)>();

            /// <summary>
            /// Initializes a new instance of the <see cref="ResultsHelper"/> class.
            /// </summary>
            /// <param name="bookName">The name of the workbook the client is instantiated on.</param>
            /// <param name="instance">The instance being added to.</param>
            /// <param name="locationManager">Location manager for creating new result locations.</param>
            public ResultsHelper(string bookName, DataInstance instance, ILocationManager locationManager)
            {
                // Only the book name is checked. The instance and location manager are used
                // without a null check when results are read.
                this.bookName = bookName ?? throw new ArgumentNullException(nameof(bookName));
                this.instance = instance;
                this.locationManager = locationManager;
            }

            /// <summary>
            /// Mark a set that need to be added to the results for the action.
            /// </summary>
            /// <param name="group">The group that the set is being added to.</param>
            /// <param name="set">The elements we're adding a part for in the group.</param>
            /// <param name="sheetId">The ID of the sheet the group is being added to.</param>
            public void AddSet(ReportGroup group, PrimaryElementSet set, Guid sheetId)
            {
                // Only the group, set and sheet are stored. The location is looked up when results
                // are read, so it reflects any inserts that happen later in the action.
                this.addedSets.Add((group, set, sheetId));
            }

            /// <summary>
            /// Returns a list of element keys that were added to the document when it was applied.
            /// </summary>
            /// <returns>
            ///   A list of KeyValuePair's. The key is the criteria, and the value is the result location of the
            ///   Part that had the action applied to it.
            /// </returns>
            public IEnumerable<ApplyResultInfo> GetApplyResults()
            {
                var result = new List<ApplyResultInfo>();

                // A try/finally clears the cache even when a lookup throws partway through.
                var cache = this.locationManager.CreateCache();
                try
                {
                    // Results hold only the combination elements, not the secondary ones, which is
                    // why the group is stored with each set.
                    foreach (var (group, set, sheetId) in this.addedSets)
                    {
                        // Build the criteria out of the elements the client can see.
                        var criteria = new ReportCriteria();
                        var elementSet = criteria.AddElementSet(this.instance);

                        foreach (var element in set)
                        {
                           elementSet.AddElementIdentity(element);
                        }

                        // Get the location of the part in the workbook, as it's now a real location, it will be a cell reference
                        var locationInfo = group.GetPart(set).Location.LocationInfo;

                        // Add the resultant criteria and location to the list of things we'll be sending with the action response.
                        result.Add(new ApplyResultInfo()
                        {
                            Criteria = criteria,
                            Location = this.locationManager.GetLocation(LocationHelper.GetLocationInfo(this.bookName, sheetId, locationInfo), cache) ?? group.GetPart(set).Location,
                        });
                    }
                }
                finally
                {
                    cache?.Clear();
                }

                return result;
            }
        }
    }
}
