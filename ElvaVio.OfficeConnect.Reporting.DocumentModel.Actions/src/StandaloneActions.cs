using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;

using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// A composite reversible action that contains other actions.
    /// </summary>
    public class CompositeAction : ReversibleAction
    {
        private readonly IEnumerable<ReversibleAction> actions;

        /// <summary>
        /// Initializes an instance of the <see cref="CompositeAction"/> class.
        /// </summary>
        /// <param name="actions">The actions to include in the composite action.</param>
        public CompositeAction(IEnumerable<ReversibleAction> actions)
        {
            this.actions = actions ?? throw new ArgumentNullException(nameof(actions));
            // The check enumerates the sequence once and execution enumerates it again, so a
            // lazily built sequence must yield the same actions each time.
            if (actions.Any(c => c == null))
            {
                throw new System.ArgumentException("One of the actions is null.", nameof(actions));
            }
            this.actions = actions;

        }

        /// <inheritdoc />
        protected override ActionResult ExecuteInternal()
        {
            // Actions run in order and stop at the first one that does not succeed; later actions
            // keep their not executed status.
            foreach (var action in this.actions)
            {
                var result = action.Execute();
                if (result.EndState != ActionEndState.Success)
                {
                    return result;
                }
            }

            return ActionResult.Success;
        }

        /// <inheritdoc />
        protected override ActionResult RevertInternal()
        {
            // Revert runs in the reverse order of execute, so each action is undone on the state it
            // left, and skips actions that did not execute successfully.
            foreach (var action in this.actions.Reverse())
            {
                if (action.Status == ReversibleActionStatus.Executed)
                {
                    var result = action.Revert();
                    // A failed revert stops here and leaves the earlier executed actions untouched.
                    if (result.EndState != ActionEndState.Success)
                    {
                        return result;
                    }
                }
            }

            return ActionResult.Success;
        }
    }

    /// <summary>
    /// An action that removes all the design elements (<see cref="ReportGroup" /> and <see cref="ReportPart" />) from the sheet.
    /// </summary>
    public class ClearDesignElementsAction : ReversibleAction
    {
        private readonly RemoveReportPartsAction removeReportPartsAction;
        private readonly RemoveReportGroupsAction removeReportGroupAction;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClearDesignElementsAction"/> class.
        /// </summary>
        /// <param name="removeReportPartsAction">An action that removes report parts on the sheet.</param>
        /// <param name="removeReportGroupAction">An action that removes report groups on the sheet.</param>
        public ClearDesignElementsAction(RemoveReportPartsAction removeReportPartsAction, RemoveReportGroupsAction removeReportGroupAction)
        {
            this.removeReportPartsAction = removeReportPartsAction ?? throw new ArgumentNullException(nameof(removeReportPartsAction));
            this.removeReportGroupAction = removeReportGroupAction ?? throw new ArgumentNullException(nameof(removeReportGroupAction));
        }

        /// <inheritdoc />
        protected override ActionResult ExecuteInternal()
        {
            // Groups are removed before parts; the results of both calls are ignored, so this
            // always reports success.
            this.removeReportGroupAction.Execute();
            this.removeReportPartsAction.Execute();
            return ActionResult.Success;
        }

        /// <inheritdoc />
        protected override ActionResult RevertInternal()
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Collapses elements of an existing design element in the sheet.
    /// </summary>
    public class CollapseReportPartAction : ReversibleAction
    {
        private readonly DocumentManager documentManager;
        private readonly Document document;
        private readonly Sheet sheet;
        private readonly IWorksheetClient worksheetClient;
        private readonly Location location;
        private readonly ILocationManager locationManager;
        private readonly string bookName;

        /// <summary>
        /// Initializes a new instance of the <see cref="CollapseReportPartAction"/> class.
        /// </summary>
        /// <param name="documentManager">The document manager to update.</param>
        /// <param name="locationManager">The location manager to remove locations from.</param>
        /// <param name="document">The document to add the element to.</param>
        /// <param name="bookName">The name of the workbook.</param>
        /// <param name="worksheetClient">The client to perform actions for the worksheet.</param>
        /// <param name="sheet">The sheet to add the element to.</param>
        /// <param name="location">The location of the source report part to remove.</param>
        public CollapseReportPartAction(
            DocumentManager documentManager,
            ILocationManager locationManager,
            Document document,
            string bookName,
            IWorksheetClient worksheetClient,
            Sheet sheet,
            Location location)
        {
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
            this.document = document ?? throw new ArgumentNullException(nameof(document));

            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.");
            }
            this.bookName = bookName;

            this.worksheetClient = worksheetClient ?? throw new ArgumentNullException(nameof(worksheetClient));
            this.sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
            this.location = location ?? throw new ArgumentNullException(nameof(location));
        }

        internal static bool Execute(ILocationManager locationManager, string bookName, ReportSheetDefinition sheetDefinition, IWorksheetClient worksheetClient, Location location)
        {
            // This overload never raises the locations changed notification.
            return Execute(locationManager, bookName, sheetDefinition, worksheetClient, location, false);
        }

        internal static bool Execute(ILocationManager locationManager, string bookName, ReportSheetDefinition sheetDefinition, IWorksheetClient worksheetClient, Location location, bool triggerLocationsChange)
        {
            if (locationManager == null)
            {
                throw new ArgumentNullException(nameof(locationManager));
            }
            if (sheetDefinition == null)
            {
                throw new ArgumentNullException(nameof(sheetDefinition));
            }
            if (worksheetClient == null)
            {
                throw new ArgumentNullException(nameof(worksheetClient));
            }
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            // Descendant locations are gathered before RemoveHierarchy, since once the hierarchy
            // is gone they can no longer be found.
            var allLocations = sheetDefinition.GetDescendantParts(location).Select(p => LocationHelper.GetLocationInfo(bookName, worksheetClient.GetSheetId(), p.Location.LocationInfo)).ToList();

            // When there are no descendants, nothing is removed from the definition and the action
            // reports failure.
            if (allLocations.Count == 0 || !sheetDefinition.RemoveHierarchy(location))
            {
                return false;
            }

            // Cells are deleted only after the definition has changed, so a failed removal leaves
            // the sheet intact.
            worksheetClient.Delete(locationManager.GetLocations(allLocations).Select(l => l.LocationInfo));

            if (triggerLocationsChange)
            {
                // Only the first location's identity is passed; one notification covers all
                // deleted locations.
                locationManager.OnLocationsChanged(allLocations[0].Identity, bookName, worksheetClient.SheetName);
            }

            return true;
        }

        /// <inheritdoc />
        protected override ActionResult ExecuteInternal()
        {
            var definition = this.sheet.GetDefinition<ReportSheetDefinition>();
            var result = Execute(this.locationManager, this.bookName, definition, this.worksheetClient, this.location);

            if (result)
            {
                // The false argument sets a flag on the sheet change event that the other actions
                // do not pass.
                this.documentManager.OnSheetChanged(this, new SheetChangedEventArgs(this.sheet, this.document, false));
                return ActionResult.Success;
            }

            return ActionResult.Failed;
        }

        /// <inheritdoc />
        protected override ActionResult RevertInternal()
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Copy <see cref="ReportPart" /> Cells onto all <see cref="ReportPart" /> Groups.
    /// </summary>
    internal class CopyCellPartsHelper
    {
        private readonly ILocationManager locationManager;
        private readonly string bookName;

        public CopyCellPartsHelper(ILocationManager locationManager, string bookName)
        {
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));

            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            this.bookName = bookName;
        }

        /// <summary>
        /// Apply all cell parts to report groups on the sheet.
        /// </summary>
        /// <param name="sheetId">The sheet to apply the cell parts.</param>
        /// <param name="reportSheetDefinition">The report sheet definition containing part information for the sheet.</param>
        /// <param name="locations">Group locations to apply the parts to.</param>
        /// <param name="cellParts">The cell parts to apply to the report group.</param>
        public void CopyCellParts(Guid sheetId, ReportSheetDefinition reportSheetDefinition, IEnumerable<Location> locations, IEnumerable<ReportPart> cellParts)
        {
            if (sheetId.Equals(Guid.Empty))
            {
                throw new ArgumentException("Value can't be empty.", nameof(sheetId));
            }

            if (reportSheetDefinition == null)
            {
                throw new ArgumentNullException(nameof(reportSheetDefinition));
            }

            // Null or empty input on either side is a no-op instead of an error.
            if (locations.IsNullOrEmpty() || cellParts.IsNullOrEmpty())
            {
                return;
            }

            // A single ordinary cell location rejects the whole call before any part is created.
            if (locations.Select(l => LocationHelper.GetCellAddress(l)).Any(c => !c.IsRow && !c.IsColumn))
            {
                throw new ArgumentException("Value can only contain row or column locations.", nameof(locations));
            }

            var toCreate = new List<CreateLocationArguments>();
            var lookup = new Dictionary<Guid, ReportPart>();

            foreach (var cellPart in cellParts)
            {
                //Get a location for each part on the group.
                foreach (var groupLoc in locations)
                {
                    // Each cell part is copied once per group location, so 2 parts on 3 rows
                    // create 6 parts.
                    var newPart = new ReportPart(cellPart);
                    // Each copy has its own Id, which is the correlation id used to match results
                    // from CreateLocations.
                    lookup.Add(newPart.Id, newPart);
                    toCreate.Add(new CreateLocationArguments(this.GetCellOnRowOrColumn(sheetId, groupLoc, cellPart.Location), newPart.Id));
                }
            }

            // Creating all locations in one batch and matching by correlation id does not depend
            // on the order of results.
            var result = this.locationManager.CreateLocations(toCreate);
            foreach (CreateLocationResult<Guid> res in result)
            {
                // Only parts whose location was returned are added to the definition; copies
                // without a result are dropped.
                var part = lookup[res.CorrelationId];
                part.UpdateLocation(res.Location);
                reportSheetDefinition.AddPart(part);
            }
        }

        /// <summary>
        /// Get a cell location on a group row or column. This uses the cell location to provide the offset to the group location.
        /// </summary>
        /// <param name="sheetId">The sheet id.</param>
        /// <param name="groupMemberLocation">An existing group location.</param>
        /// <param name="cellLocation">A cell location.</param>
        /// <returns><see cref="ILocationInfo" /></returns>
        private ILocationInfo GetCellOnRowOrColumn(Guid sheetId, Location groupMemberLocation, Location cellLocation)
        {
            //Copy the cell on the group in the same offset.
            var coordinate = LocationHelper.GetCellAddress(cellLocation);
            var groupCoordinate = LocationHelper.GetCellAddress(groupMemberLocation);
            // A column 0 group location is a row: the cell keeps its column and takes the group
            // row, so cell (2,4) on row 7 becomes (7,4).
            if (groupCoordinate.Column == 0)
            {
                coordinate = new CellAddress(groupCoordinate.Row, coordinate.Column);
            }
            else if (groupCoordinate.Row == 0)
            {
                coordinate = new CellAddress(coordinate.Row, groupCoordinate.Column);
            }

            return LocationHelper.GetLocationInfo(
                this.bookName,
                sheetId,
                coordinate);
        }
    }
}
