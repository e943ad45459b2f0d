/*
 * Inserts blank rows at the first requested cell and gives each entity in the input a location in
 * column 0 of those rows. For non-group entities it also records a one-element report criteria in
 * the sheet's report definition. ExecuteInternal first gets the reporting document and sheet. It
 * then calls CreateRowLocations, which fills the lookup from a fresh correlation Guid to each
 * entity, and walks the created locations, using the lookup to choose between adding a criteria
 * part and keeping only the group name. The sheet-changed event receives every new location, and
 * Result exposes the collected entries only after a successful run.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using global::ElvaVio.OfficeConnect.Common;
    using global::ElvaVio.OfficeConnect.DocumentModel;
    using global::ElvaVio.OfficeConnect.DocumentModel.Managers;
    using global::ElvaVio.OfficeConnect.Locations;
    using global::ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using global::ElvaVio.OfficeConnect.Reporting.Common;
    using global::ElvaVio.OfficeConnect.Spreadsheet;
    using global::ElvaVio.Reporting.DataAdapter;
    using global::ElvaVio.OfficeConnect.Reporting.DocumentModel;

    public class ApplyGroupElementAction : ReversibleAction, IApplyResult
    {
        private readonly IWorkbookClient workbookClient;

        private readonly DocumentManager documentManager;

        private readonly IWorksheetClient worksheetClient;

        private readonly ApplyActionInput input;

        /// <summary>
        /// Filled by CreateRowLocations and read in ExecuteInternal; every key comes from a Guid
        /// generated there, so the indexer lookup in the loop always finds its entity.
        /// </summary>
        private readonly Dictionary<Guid, EntityIdentityInfo> lookup = new Dictionary<Guid, EntityIdentityInfo>();

        private List<ApplyResultInfo> result = new List<ApplyResultInfo>();

        /// <summary>
        /// Starts as None so Result stays empty until ExecuteInternal reaches its final step.
        /// </summary>
        private ActionResult actionResult = new ActionResult(ActionEndState.None);

        private readonly int adapterId;

        public ApplyGroupElementAction(
            IWorkbookClient workbookClient,
            DocumentManager documentManager,
            ApplyActionInput input,
            int adapterId)
        {
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.input = input ?? throw new ArgumentNullException(nameof(input));
            // Captured once here; both the row insertion and the sheet lookup use this client
            // rather than asking for the active sheet again at execution time.
            this.worksheetClient = workbookClient.GetActiveWorksheetClient();
            this.adapterId = adapterId;
        }

        public IEnumerable<ApplyResultInfo> Result
        {
            get
            {
                // Callers see an empty sequence unless the last run ended in Success, even if
                // result already holds entries.
                return this.actionResult == ActionResult.Success 
                           ? this.result : Enumerable.Empty<ApplyResultInfo>();
            }
        }

        protected override ActionResult ExecuteInternal()
        {
            TimingEventSource.Log.EventStarted(EventType.ApplyGroupElements, string.Empty);
            // Reset so that, if a later step throws, the action reports None rather than an
            // earlier Success.
            this.actionResult = new ActionResult(ActionEndState.None);

            TimingEventSource.Log.SubEventStarted(EventType.ApplyGroupElements, EventType.GetOrCreateReportingDocument, string.Empty);
            var document = this.documentManager.GetOrCreateReportingDocument(this.workbookClient, this.input.ReportDate, this.adapterId);
            TimingEventSource.Log.SubEventCompleted(EventType.ApplyGroupElements, EventType.GetOrCreateReportingDocument, string.Empty);
            TimingEventSource.Log.SubEventStarted(EventType.ApplyGroupElements, EventType.GetOrCreateReportingSheet, string.Empty);
            var sheet = document.GetOrCreateReportingSheet(this.worksheetClient, this.documentManager);
            TimingEventSource.Log.SubEventCompleted(EventType.ApplyGroupElements, EventType.GetOrCreateReportingSheet, string.Empty);

            TimingEventSource.Log.SubEventStarted(EventType.ApplyGroupElements, EventType.ApplyLocationProcessing, string.Empty);
            // Must run before the loop below, because it is what fills the lookup keyed by
            // correlation id.
            var locations = this.CreateRowLocations(sheet);
            TimingEventSource.Log.SubEventCompleted(EventType.ApplyGroupElements, EventType.ApplyLocationProcessing, string.Empty);
            TimingEventSource.Log.SubEventStarted(EventType.ApplyGroupElements, EventType.DocumentModelProcessing, string.Empty);
            var definition = sheet.GetDefinition<ReportSheetDefinition>();
            foreach (var location in locations)
            {
                var identityInfo = this.lookup[location.Key];

                ReportCriteria criteria = null;
                string groupName = null;
                // A non-group entity gets a criteria with one element set for input.Instance
                // holding only its identity, stored as a new part at its location. A group row
                // gets no part and only carries its name into the result.
                if (!identityInfo.IsGroup)
                {
                    var newLocation = location.Value.Location;

                    criteria = new ReportCriteria();
                    var elementSet = criteria.AddElementSet(this.input.Instance);
                    elementSet.AddElementIdentity(identityInfo.Identity);
                    definition.AddPart(newLocation, criteria);
                }
                else
                {
                    groupName = identityInfo.Name;
                }
                
                // One entry per location, so Criteria is null for group rows and GroupName is null
                // for element rows.
                this.result.Add(new ApplyResultInfo
                {
                    Criteria = criteria,
                    Location = location.Value.Location,
                    GroupName = groupName
                });
            }
            TimingEventSource.Log.SubEventCompleted(EventType.ApplyGroupElements, EventType.DocumentModelProcessing, string.Empty);
            
            TimingEventSource.Log.SubEventStarted(EventType.ApplyGroupElements, EventType.SheetChangeEventProcessing, string.Empty);
            // Listeners receive all created locations, including group rows that have no part in
            // the definition.
            this.documentManager.OnSheetChanged(
                this,
                new ReportDefinitionChangedEventArgs(
                    sheet,
                    document,
                    ReportDefinitionChangeType.Added,
                    locations.Values.Select(x => x.Location)));
            TimingEventSource.Log.SubEventCompleted(EventType.ApplyGroupElements, EventType.SheetChangeEventProcessing, string.Empty);

            // Success is assigned only after the event has been raised.
            this.actionResult = new ActionResult(ActionEndState.Success);
            TimingEventSource.Log.EventCompleted(EventType.ApplyGroupElements, string.Empty);
            return this.actionResult;
        }

        /// <summary>
        /// Input.Locations must hold at least one entry, because its first cell sets the starting
        /// row. Rows are inserted before any location is created. Entity i is then placed at row
        /// initialRow + i, column 0. For example, with a first row of 5 and three entities,
        /// InsertRows receives 4 and TotalCount, and cells (5,0), (6,0) and (7,0) are used.
        /// TotalCount and the entity count are separate input values.
        /// </summary>
        private Dictionary<Guid, CreateLocationResult<Guid>> CreateRowLocations(Sheet sheet)
        {
            var list = new List<CreateLocationArguments<Guid>>();
            var initialRow = LocationHelper.GetCellAddress(this.input.Locations[0]).Row;
            this.worksheetClient.InsertRows(initialRow - 1, this.input.TotalCount);

            var fullName = this.workbookClient.FullName;
            for (var i = 0; i < input.EntityIdentityInfoList.Count; ++i)
            {
                var correlationId = Guid.NewGuid();
                this.lookup.Add(correlationId, this.input.EntityIdentityInfoList[i]);
                list.Add(
                    new CreateLocationArguments<Guid>(
                        LocationHelper.GetLocationInfo(fullName, sheet.Id, new CellAddress(initialRow + i, 0)),
                        correlationId));
            }

            // An empty entity list returns an empty dictionary without calling LocationManager;
            // otherwise results are keyed by the correlation id that links them back to the
            // lookup.
            return list.Count <= 0 ? new Dictionary<Guid, CreateLocationResult<Guid>>() : LocationManager.Instance.CreateLocations(list).ToDictionary(r => r.CorrelationId);
        }
    }
}
