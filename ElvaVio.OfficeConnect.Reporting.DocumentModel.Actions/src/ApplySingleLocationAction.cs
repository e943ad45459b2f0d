/*
 * Adds a list of entity identities to the report criteria of one cell location on the workbook's
 * active worksheet, as a reversible action. Execution gets or creates the reporting document and
 * sheet, may insert a row, creates the location, then finds or creates that part's criteria and
 * the element set for the data instance, and adds every identity to it. The outcome is kept in
 * actionResult, and Result exposes the collected entries only after a successful run. A
 * sheet-changed notification goes to the document manager unless DontRaiseSheetChangedEvent is
 * set.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.DocumentModel.Managers;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Spreadsheet;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    ///     Action to apply entity result.
    /// </summary>
    public class ApplySingleLocationAction : ReversibleAction, IApplyResult
    {
        #region members

        private readonly IWorkbookClient workbookClient;
        private readonly DocumentManager documentManager;
        private readonly IWorksheetClient worksheetClient;
        private readonly ILocationInfo locationInfo;
        /// <summary>
        /// A copy of the caller's identities made in the constructor, so later changes to the
        /// caller's sequence don't change what is applied; it is never empty after construction.
        /// </summary>
        private List<EntityIdentityInfo> entityIdentities;
        private readonly DateTime reportDate;
        private readonly DataInstance dataInstance;
        /// <summary>
        /// Decides whether an element set that already exists is first stripped of the types it
        /// shares with the incoming identities, or is simply added to.
        /// </summary>
        private readonly ReplacePromptResponse replaceResponse;

        #endregion

        #region properties

        /// <summary>
        /// When true, ExecuteInternal still edits the criteria but skips the OnSheetChanged
        /// notification.
        /// </summary>
        public bool DontRaiseSheetChangedEvent { get; set; }

        /// <summary>
        ///     List of criteria, group names, and locations added.
        /// </summary>
        public IEnumerable<ApplyResultInfo> Result
        {
            get
            {
                // Entries are exposed only when the last run ended in success; a run that found no
                // document or sheet yields an empty sequence.
                if (actionResult == ActionResult.Success)
                {
                    return result;
                }

                return Enumerable.Empty<ApplyResultInfo>();
            }
        }

        /// <summary>
        /// Each successful execution appends one entry, and the list is not cleared when a new
        /// execution starts.
        /// </summary>
        private List<ApplyResultInfo> result = new List<ApplyResultInfo>();
        /// <summary>
        /// Starts as None so that Result is empty before the action has run.
        /// </summary>
        private ActionResult actionResult = new ActionResult(ActionEndState.None);

        #endregion

        #region constructor

        /// <summary>
        ///     Constructs an action to apply entity identities at a location.
        /// </summary>
        /// <param name="workbookClient">The workbook whose document is being edited.</param>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="locationInfo">The location to edit.</param>
        /// <param name="entityIdentities">List of entity identities.</param>
        /// <param name="reportDate">Editable date column header value.</param>
        /// <param name="dataInstance">The data instance info for the report criteria that will be added.</param>
        public ApplySingleLocationAction(IWorkbookClient workbookClient, DocumentManager documentManager, ILocationInfo locationInfo, IEnumerable<EntityIdentityInfo> entityIdentities, DateTime reportDate, DataInstance dataInstance, ReplacePromptResponse replaceResponse)
        {
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.locationInfo = locationInfo ?? throw new ArgumentNullException(nameof(locationInfo));
            // A sequence with no identities is rejected, so a successful run always adds at least
            // one identity.
            if (entityIdentities.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(entityIdentities));
            }

            this.dataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
            // The worksheet is fixed here, so the action applies to the sheet that was active at
            // construction time, not at execution time.
            this.worksheetClient = this.workbookClient.GetActiveWorksheetClient();
            this.entityIdentities = entityIdentities.ToList();
            this.reportDate = reportDate;
            this.replaceResponse = replaceResponse;
        }

        #endregion

        #region protected override methods

        protected override ActionResult ExecuteInternal()
        {
            TimingEventSource.Log.EventStarted(EventType.ApplySingleLocation, string.Empty);
            // Reset so that a rerun which stops at a missing document or sheet does not report an
            // earlier success.
            actionResult = new ActionResult(ActionEndState.None);

            TimingEventSource.Log.SubEventStarted(EventType.ApplySingleLocation, EventType.GetDocument, string.Empty);
            // The document is looked up or created using the workbook, the report date and the
            // data instance's adapter id; a null result skips all edits and returns None.
            var document = documentManager.GetOrCreateReportingDocument(this.workbookClient, this.reportDate, this.dataInstance.DataAdapterId);
            TimingEventSource.Log.SubEventCompleted(EventType.ApplySingleLocation, EventType.GetDocument, string.Empty);

            if (document != null)
            {
                TimingEventSource.Log.SubEventStarted(EventType.ApplySingleLocation, EventType.GetSheet, string.Empty);
                var sheet = document.GetOrCreateReportingSheet(this.worksheetClient, this.documentManager);
                TimingEventSource.Log.SubEventCompleted(EventType.ApplySingleLocation, EventType.GetSheet, string.Empty);

                if (sheet != null)
                {
                    // Must be done as a separate operation, as it modifies the spreadsheet range structure.
                    //  It would corrupt the operations below if they modified the range structure whilst they
                    //  were operating on the spreadsheet.
                    string workbookFullName = this.workbookClient.FullName;

                    TimingEventSource.Log.SubEventStarted(EventType.ApplySingleLocation, EventType.InsertRowConditionally, string.Empty);
                    ApplyActionHelper.ConditionallyInsertRow(workbookFullName, sheet, this.locationInfo, this.worksheetClient);
                    TimingEventSource.Log.SubEventCompleted(EventType.ApplySingleLocation, EventType.InsertRowConditionally, string.Empty);

                    TimingEventSource.Log.SubEventStarted(EventType.ApplySingleLocation, EventType.CreateLocation, string.Empty);
                    // The location is created only after the conditional row insert, so its cell
                    // address reflects any shifted rows.
                    var location = LocationManager.Instance.CreateLocation(LocationHelper.GetLocationInfo(workbookFullName, sheet.Id, locationInfo));
                    var cellAddress = LocationHelper.GetCellAddress(location);
                    TimingEventSource.Log.SubEventCompleted(EventType.ApplySingleLocation, EventType.CreateLocation, string.Empty);

                    TimingEventSource.Log.SubEventStarted(EventType.ApplySingleLocation, EventType.GetReportSheetDefinition, string.Empty);
                    var reportSheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
                    // The part is found from a location rebuilt from the cell's row and column; a
                    // cell with no part gives null criteria and takes the else branch.
                    var reportPart = reportSheetDefinition.GetPart(LocationHelper.GetLocation(workbookFullName, sheet.Id, cellAddress.Row, cellAddress.Column));
                    var reportCriteria = reportPart?.Criteria;

                    ReportElementSet elementSet;
                    if (reportCriteria != null)
                    {
                        // Criteria hold one element set per data instance, so a missing one is
                        // added rather than reused from another instance.
                        elementSet = reportCriteria.GetElementSet(this.dataInstance);

                        if (elementSet == null)
                        {
                            elementSet = reportCriteria.AddElementSet(dataInstance);
                        }
                        else if (replaceResponse == ReplacePromptResponse.ReplaceEntities)
                        {
                            //clear existing element set if we are replacing all
                            ReportCriteria reportCopy = this.CreateCriteria();
                            // The copy holds only the incoming identities, so just the types being
                            // replaced are removed; the identities are then added to elementSet by
                            // the loop below.
                            reportCriteria.RemoveTypesInCommonWith(reportCopy);
                        }
                    }
                    else
                    {
                        // New criteria are built when the cell has no part or its part has no
                        // criteria.
                        reportCriteria = new ReportCriteria();
                        elementSet = reportCriteria.AddElementSet(dataInstance);

                        //case: add to a part that has only suppression settings. need to keep suppressions.
                        reportSheetDefinition.UpdateOrCreatePart(location, reportCriteria);
                    }

                    foreach (var info in this.entityIdentities)
                    {
                        elementSet.AddElementIdentity(info.Identity);
                    }

                    // Criteria is the instance that was edited or created, not a copy, and
                    // GroupName is left null.
                    result.Add(new ApplyResultInfo { Criteria = reportCriteria, GroupName = null, Location = location });
                    TimingEventSource.Log.SubEventCompleted(EventType.ApplySingleLocation, EventType.GetReportSheetDefinition, string.Empty);

                    if (!DontRaiseSheetChangedEvent)
                    {
                        TimingEventSource.Log.SubEventStarted(EventType.ApplySingleLocation, EventType.OnSheetChanged, string.Empty);
                        // The notification carries only this one location, with change type
                        // Updated.
                        this.documentManager.OnSheetChanged(this, new ReportDefinitionChangedEventArgs(sheet, document, ReportDefinitionChangeType.Updated, new[] { location }));
                        TimingEventSource.Log.SubEventCompleted(EventType.ApplySingleLocation, EventType.OnSheetChanged, string.Empty);
                    }

                    // Reached only when both the document and the sheet were obtained; otherwise
                    // actionResult stays None.
                    actionResult = new ActionResult(ActionEndState.Success);
                }
            }

            TimingEventSource.Log.EventCompleted(EventType.ApplySingleLocation, string.Empty);
            return actionResult;
        }

        #endregion

        /// <summary>
        /// Builds detached criteria with one element set for the data instance holding every
        /// identity; they are never attached to a sheet and serve only as the comparison set for
        /// RemoveTypesInCommonWith.
        /// </summary>
        private ReportCriteria CreateCriteria()
        {
            var report = new ReportCriteria();
            var elementSet = report.AddElementSet(this.dataInstance);

            foreach (var info in this.entityIdentities)
            {
                elementSet.AddElementIdentity(info.Identity);
            }

            return report;
        }
    }
}
