/*
 * Applies a list of entity identities to report cells and records the criteria in the reporting
 * sheet's definition. It either creates new locations at the input's cell addresses, or reuses
 * input.CreatedLocations when the input marks it as a report group apply sub-action.
 * ExecuteInternal gets the reporting document and sheet, may insert a row at the first location,
 * and builds a correlation-id dictionary of locations while filling the lookup with the matching
 * entities. Apply then merges each entity into the criteria at its location, guided by the replace
 * prompt response. Raising the sheet-changed event is optional, and Result returns entries only
 * after success.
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

    /// <summary>
    /// The class to apply multiple locations.
    /// It does all the update(creation) at Document level
    /// </summary>
    public class ApplyMultipleLocationAction : ReversibleAction, IApplyResult
    {
        private readonly IWorkbookClient workbookClient;

        private readonly DocumentManager documentManager;

        private readonly IWorksheetClient worksheetClient;

        private readonly ApplyActionInput input;

        /// <summary>
        /// Maps each correlation Guid to its entity; filled by whichever location step runs and
        /// read by Apply, so Apply must come after that step.
        /// </summary>
        private readonly Dictionary<Guid, EntityIdentityInfo> lookup = new Dictionary<Guid, EntityIdentityInfo>();

        /// <summary>
        /// Set by ExecuteInternal; it stays null until the action has run.
        /// </summary>
        private Document document;

        /// <summary>
        /// Taken at construction; CreateLocations reads it by position, so it must have at least
        /// TotalLocationCount entries.
        /// </summary>
        private List<EntityIdentityInfo> entityIdentityInfos;

        private List<ApplyResultInfo> result = new List<ApplyResultInfo>();

        private ActionResult actionResult = new ActionResult(ActionEndState.None);

        private readonly int adapterId;
        private readonly ReplacePromptResponse replaceResponse;
        /// <summary>
        /// The initializer is overwritten by both constructors, so the passed flag always decides.
        /// </summary>
        private readonly bool fireSheetChangeEvent = true;

        /// <summary>
        /// Empty unless the last run ended in Success, even when result already holds entries.
        /// </summary>
        public IEnumerable<ApplyResultInfo> Result => this.actionResult == ActionResult.Success 
                                                          ? this.result : Enumerable.Empty<ApplyResultInfo>();
        /// <summary>
        /// Always raises the sheet-changed event after applying.
        /// </summary>
        public ApplyMultipleLocationAction(
            IWorkbookClient workbookClient,
            DocumentManager documentManager,
            ApplyActionInput input,
            int adapterId,
            ReplacePromptResponse replaceResponse)
            : this(workbookClient, documentManager, input, adapterId, replaceResponse, true)
        {
        }

        /// <summary>
        /// The class to apply multiple locations.
        /// It does all the update(creation) at Document level
        /// </summary>
        /// <param name="workbookClient">The workbook client containing the document</param>
        /// <param name="documentManager">The document manager</param>
        /// <param name="input">The input of the action</param>
        /// <param name="adapterId">The data adapter being used for this sheet</param>
        /// <param name="replaceResponse">The response on whether or not we should replace the existing data</param>
        /// <param name="fireSheetChangeEvent">The boolean on whether or not to fire a sheet changed event</param>
        public ApplyMultipleLocationAction(
            IWorkbookClient workbookClient,
            DocumentManager documentManager,
            ApplyActionInput input,
            int adapterId,
            ReplacePromptResponse replaceResponse,
            bool fireSheetChangeEvent)
        {
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.input = input ?? throw new ArgumentNullException(nameof(input));
            this.worksheetClient = workbookClient.GetActiveWorksheetClient();
            // A list copy, so CreateLocations can index entities by position.
            this.entityIdentityInfos = this.input.EntityIdentityInfoList.ToList();
            this.adapterId = adapterId;
            this.replaceResponse = replaceResponse;
            this.fireSheetChangeEvent = fireSheetChangeEvent;
        }

        /// <summary>
        /// All the update(creation) happen at Document level.
        /// </summary>
        /// <returns>
        /// returns the action result
        /// </returns>
        protected override ActionResult ExecuteInternal()
        {
            TimingEventSource.Log.EventStarted(EventType.ApplyMultipleLocations, string.Empty);
            // Reset so a run that stops early, through a null document or sheet or an exception,
            // reports None.
            this.actionResult = new ActionResult(ActionEndState.None);

            TimingEventSource.Log.SubEventStarted(EventType.ApplyMultipleLocations, EventType.GetOrCreateReportingDocument, string.Empty);
            this.document = this.documentManager.GetOrCreateReportingDocument(this.workbookClient, this.input.ReportDate, this.adapterId);
            TimingEventSource.Log.SubEventCompleted(EventType.ApplyMultipleLocations, EventType.GetOrCreateReportingDocument, string.Empty);

            // If the document or sheet is null, nothing is applied, no event is raised and Result
            // stays empty, but the completed timing event is still logged.
            if (this.document != null)
            {
                TimingEventSource.Log.SubEventStarted(EventType.ApplyMultipleLocations, EventType.GetOrCreateReportingSheet, string.Empty);
                var sheet = this.document.GetOrCreateReportingSheet(this.worksheetClient, this.documentManager);
                TimingEventSource.Log.SubEventCompleted(EventType.ApplyMultipleLocations, EventType.GetOrCreateReportingSheet, string.Empty);

                if (sheet != null)
                {
                    var fullName = this.workbookClient.FullName;
                    TimingEventSource.Log.SubEventStarted(EventType.ApplyMultipleLocations, EventType.InsertRowConditionally, string.Empty);
                    // Uses only the first input location, so Locations must not be empty.
                    ApplyActionHelper.ConditionallyInsertRow(fullName, sheet, this.input.Locations[0], this.worksheetClient);
                    TimingEventSource.Log.SubEventCompleted(EventType.ApplyMultipleLocations, EventType.InsertRowConditionally, string.Empty);

                    TimingEventSource.Log.SubEventStarted(EventType.ApplyMultipleLocations, EventType.ApplyLocationProcessing, string.Empty);
                    // Both branches fill the lookup as a side effect. The sub-action branch pairs
                    // entities with input.CreatedLocations, while the other branch creates new
                    // locations from input.Locations.
                    var locations = this.input.IsReportGroupApplySubAction 
                                        ? this.CreateLocationLookupFromExistingLocations()
                                        : this.CreateLocations(fullName, sheet);
                    TimingEventSource.Log.SubEventCompleted(EventType.ApplyMultipleLocations, EventType.ApplyLocationProcessing, string.Empty);

                    TimingEventSource.Log.SubEventStarted(EventType.ApplyMultipleLocations, EventType.DocumentModelProcessing, string.Empty);
                    var definition = sheet.GetDefinition<ReportSheetDefinition>();
                    // Must follow the location step, because Apply resolves each location's entity
                    // through the lookup.
                    this.Apply(definition, locations);
                    TimingEventSource.Log.SubEventCompleted(EventType.ApplyMultipleLocations, EventType.DocumentModelProcessing, string.Empty);
                    
                    TimingEventSource.Log.SubEventStarted(EventType.ApplyMultipleLocations, EventType.SheetChangeEventProcessing, string.Empty);
                    // The timing sub-event is logged whether or not the event is raised.
                    if (this.fireSheetChangeEvent)
                    {
                        this.documentManager.OnSheetChanged(
                            this,
                            new ReportDefinitionChangedEventArgs(
                                sheet,
                                this.document,
                                ReportDefinitionChangeType.Added,
                                locations.Values.Select(x => x.Location)));
                    }
                    TimingEventSource.Log.SubEventCompleted(EventType.ApplyMultipleLocations, EventType.SheetChangeEventProcessing, string.Empty);

                    this.actionResult = new ActionResult(ActionEndState.Success);
                }
            }

            TimingEventSource.Log.EventCompleted(EventType.ApplyMultipleLocations, string.Empty);
            return this.actionResult;
        }

        /// <summary>
        /// Update the locations in the document.
        /// </summary>
        /// <param name="definition">The definition to apply the locations to</param>
        /// <param name="locations">The locations to apply to the definition</param>
        private void Apply(
            ReportSheetDefinition definition,
            Dictionary<Guid, CreateLocationResult<Guid>> locations)
        {
            // Each location's existing part is reused when it has criteria, and its criteria
            // object is changed in place. Otherwise a new one-element criteria for input.Instance
            // is stored through UpdateOrCreatePart. Every entry added to result has a null
            // GroupName.
            foreach (var location in locations)
            {
                var info = this.lookup[location.Key];
                var part = definition.GetPart(location.Value.Location);

                ReportCriteria criteria = null;
                // A missing part and a part without criteria are handled the same way.
                if (part?.Criteria != null)
                {
                    criteria = part.Criteria;
                    this.UpdateCriteria(criteria, info);
                }
                else
                {
                    criteria = new ReportCriteria();
                    var elementSet = criteria.AddElementSet(this.input.Instance);
                    elementSet.AddElementIdentity(info.Identity);
                    definition.UpdateOrCreatePart(location.Value.Location, criteria);
                }
                this.result.Add(new ApplyResultInfo
                {
                    Criteria = criteria,
                    Location = location.Value.Location,
                    GroupName = null
                });
            }
        }

        /// <summary>
        /// The candidates are the identities in the instance's element set whose ElementType equals
        /// the new identity's type. With candidates and ReplaceAll, they are replaced by the new
        /// identity. With no candidates, or with Unknown or AppendAll, the new identity is added.
        /// Any other response with candidates leaves the criteria unchanged. For example, if the
        /// set holds one identity of type X and the new one is also type X, AppendAll keeps both
        /// and ReplaceAll keeps only the new one.
        /// </summary>
        private void UpdateCriteria(ReportCriteria criteria, EntityIdentityInfo newElementIdentity)
        {
            var elementsToReplace = this.GetElements(criteria, newElementIdentity);
            
            if (elementsToReplace.Any() && this.replaceResponse.Equals(ReplacePromptResponse.ReplaceAll))
            {
                criteria.Replace(this.input.Instance, elementsToReplace, new [] { newElementIdentity.Identity });
            }
            else if (!elementsToReplace.Any() || this.replaceResponse.Equals(ReplacePromptResponse.Unknown) || this.replaceResponse.Equals(ReplacePromptResponse.AppendAll))
            {
                criteria.GetElementSet(this.input.Instance).AddElementIdentity(newElementIdentity.Identity);
            }
        }

        /// <summary>
        /// Input location i is paired with entity i for each index below TotalLocationCount. When
        /// that count is zero or less, an empty dictionary is returned and LocationManager is not
        /// called. Otherwise the results are keyed by correlation id.
        /// </summary>
        private Dictionary<Guid, CreateLocationResult<Guid>> CreateLocations(string bookName, Sheet sheet)
        {
            var list = new List<CreateLocationArguments<Guid>>();
            for (var i = 0; i < this.input.TotalLocationCount; i++)
            {
                var correlationId = Guid.NewGuid();
                this.lookup.Add(correlationId, this.entityIdentityInfos[i]);
                var locationInfo = LocationHelper.GetLocationInfo(
                    bookName,
                    sheet.Id,
                    this.input.Locations[i]);

                list.Add(new CreateLocationArguments<Guid>(locationInfo, correlationId));
            }

            return this.input.TotalLocationCount <= 0? new Dictionary<Guid, CreateLocationResult<Guid>>(): LocationManager.Instance.CreateLocations(list).ToDictionary(r => r.CorrelationId);
        }

        /// <summary>
        /// Zip stops at the shorter sequence, so extra entities or created locations are ignored.
        /// The lookup is filled while ToDictionary enumerates the sequence, because
        /// CreateLocationLookupItem runs as Zip's selector.
        /// </summary>
        private Dictionary<Guid, CreateLocationResult<Guid>> CreateLocationLookupFromExistingLocations()
        {
            var combine = this.input.EntityIdentityInfoList.Zip(this.input.CreatedLocations, CreateLocationLookupItem);
            return combine.Select(r => r.Item2).ToDictionary(ci => ci.CorrelationId);
        }

        private (Guid, CreateLocationResult<Guid>) CreateLocationLookupItem(
            EntityIdentityInfo entity,
            Location existingLocation)
        {
            // A fresh Guid links this existing location to its entity in the lookup, just as
            // CreateLocations does for new locations.
            var correlationId = Guid.NewGuid();
            this.lookup.Add(correlationId, entity);
            var locationResult = new CreateLocationResult<Guid>(existingLocation, correlationId);

            return (correlationId, locationResult);
        }

        /// <summary>
        /// The sequence is lazy, so it is evaluated again each time it is enumerated.
        /// </summary>
        private IEnumerable<ReportElementIdentity> GetElements(
            ReportCriteria criteria,
            EntityIdentityInfo lookupIdentity) =>
            criteria.GetElementSet(this.input.Instance)
                .ElementIdentities()
                .Where(e => e.ElementType.Equals(lookupIdentity.Identity.ElementType));
    }
}
