/*
 * Runs the hierarchy operations of a report sheet: expanding and collapsing one selected row or
 * column, keeping or removing only some parts of a hierarchy, removing hierarchies, testing sheets
 * or locations for hierarchies, and rebuilding hierarchies for a workbook, a set of sheets or a
 * partial row and column scope. Each user action first runs a sequence of nested business rules
 * through Run(). These rules reject the action while elements are loading or a data refresh is
 * running, and then check the selection. An accepted action builds and executes a document-model
 * action; on success the grid surface is redrawn, and expand and collapse reselect and may start a
 * refresh. Location state is shared through the injected ILocationManager, and the UpdateLocations
 * overloads realign it with the sheet through UpdateLocationsService before parts are read. A
 * report date resolved through the session's calendar manager feeds the element lookups, so
 * calendar elements are matched for that date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services.Properties;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;
using LocationManagerExtensions = ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions.LocationManagerExtensions;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Checks business rules before each hierarchy action and refreshes locations from the sheet
    /// before reading parts, because rows and columns may have moved.
    /// </summary>
    public class ReportHierarchyService : IReportHierarchyService
    {
        /// <summary>
        /// Source of documents, sheets and the report document definition. It is handed to every
        /// document-model action, and KeepOrRemovePartsOfHierarchy raises its sheet-changed event
        /// after a removal.
        /// </summary>
        private readonly DocumentManager documentManager;
        /// <summary>
        /// Shared with every rule and action built here. It turns ILocationInfo values into
        /// Location objects, and the UpdateLocations overloads realign its stored locations with
        /// the current sheet layout.
        /// </summary>
        private readonly ILocationManager locationManager;

        /// <summary>
        /// Both dependencies are required. Null throws at construction rather than at first use.
        /// </summary>
        public ReportHierarchyService(DocumentManager documentManager, ILocationManager locationManager)
        {
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
        }

        /// <summary>
        /// Returns the combined result of the collapse rules without changing anything. The rule
        /// that checks for child parts also refreshes the locations of the selected sheet as a side
        /// effect, if enumeration reaches it.
        /// </summary>
        public RuleResult CanCollapse(DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, ReportSheetDefinition reportSheet, IEnumerable<ILocationInfo> locationsInfo)
        {
            // Only these three arguments are checked here. reportSheet and locationsInfo reach the
            // rules unchecked, and LocationSelectionRule treats a null sequence as a failure.
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            if (refreshRunner == null)
            {
                throw new ArgumentNullException(nameof(refreshRunner));
            }

            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            // GetCollapseRules is an iterator, so no rule object exists, and no Single() call
            // runs, until Run() enumerates the sequence.
            IEnumerable<IBusinessRule> rules = GetCollapseRules(session, refreshRunner, workbookClient, reportSheet, locationsInfo);

            return rules.Run();
        }

        /// <summary>
        /// Resolves the infos through the location manager and delegates to the static overload,
        /// which does all the argument checks.
        /// </summary>
        public RuleResult CanKeepOnly(
            DataSession session,
            IRefreshRunner refreshRunner,
            IWorkbookClient workbookClient,
            ReportSheetDefinition sheetDefinition,
            IEnumerable<ILocationInfo> locationsInfo)
        {
            return CanKeepOnly(session, refreshRunner, workbookClient, sheetDefinition, this.locationManager.GetLocations(locationsInfo));
        }

        /// <summary>
        /// Static because it uses no instance state. KeepOrRemovePartsOfHierarchy calls it with
        /// locations that are already resolved.
        /// </summary>
        public static RuleResult CanKeepOnly(
            DataSession session,
            IRefreshRunner refreshRunner,
            IWorkbookClient workbookClient,
            ReportSheetDefinition sheetDefinition,
            IEnumerable<Location> locations)
        {
            session.CheckNotNull(nameof(session));
            refreshRunner.CheckNotNull(nameof(refreshRunner));
            workbookClient.CheckNotNull(nameof(workbookClient));
            sheetDefinition.CheckNotNull(nameof(sheetDefinition));
            // Unlike the collapse and expand checks, this check also validates the sheet
            // definition and requires at least one location.
            locations.CheckNotNullOrEmpty(nameof(locations));

            // Keep-only and remove-only share one rule list. Only the two messages for the
            // element-loading and refresh cases differ.
            return CanKeepOrRemoveOnly(session, refreshRunner, workbookClient, sheetDefinition, locations, Resources.KeepOnlyUpdatingElementsMessage, Resources.KeepOnlyRefreshingReportMessage);
        }

        /// <summary>
        /// Same shape as the keep-only overload: resolve the infos, then delegate to the static
        /// overload for the checks.
        /// </summary>
        public RuleResult CanRemoveOnly(DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, ReportSheetDefinition sheetDefinition, IEnumerable<ILocationInfo> locations)
        {
            return CanRemoveOnly(session, refreshRunner, workbookClient, sheetDefinition, this.locationManager.GetLocations(locations));
        }

        public static RuleResult CanRemoveOnly(DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, ReportSheetDefinition sheetDefinition, IEnumerable<Location> locations)
        {
            session.CheckNotNull(nameof(session));
            refreshRunner.CheckNotNull(nameof(refreshRunner));
            workbookClient.CheckNotNull(nameof(workbookClient));
            sheetDefinition.CheckNotNull(nameof(sheetDefinition));
            locations.CheckNotNullOrEmpty(nameof(locations));

            // Same rule list as keep-only, with the remove-only wording for the busy-state
            // messages.
            return CanKeepOrRemoveOnly(session, refreshRunner, workbookClient, sheetDefinition, locations, Resources.RemoveOnlyUpdatingElementsMessage, Resources.RemoveOnlyRefreshingReportMessage);
        }

        /// <summary>
        /// Same argument checks as CanCollapse. The rule list also needs the report date, so
        /// calendar elements in the part's criteria can be resolved.
        /// </summary>
        public RuleResult CanExpand(DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, ReportSheetDefinition reportSheet, IEnumerable<ILocationInfo> locationsInfo)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            if (refreshRunner == null)
            {
                throw new ArgumentNullException(nameof(refreshRunner));
            }

            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            // Computed before any rule runs, so it is obtained even when an earlier rule rejects
            // the expand.
            var reportDate = GetReportDate(this.documentManager, workbookClient, session);

            IEnumerable<IBusinessRule> rules = GetExpandRules(session, refreshRunner, workbookClient, reportSheet, locationsInfo, reportDate);

            return rules.Run();
        }

        /// <summary>
        /// The rule order is: the element-loading check, the refresh check, the selection shape
        /// check, and last the child-part check, which is the only one that touches the sheet.
        /// </summary>
        private IEnumerable<IBusinessRule> GetCollapseRules(DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, ReportSheetDefinition reportSheet, IEnumerable<ILocationInfo> locationsInfo)
        {
            yield return new UpdateElementsRunningRule(session, Resources.CollapseUpdatingElementsMessage);
            yield return new DataRefreshRunningRule(refreshRunner, workbookClient, Resources.CollapseRefreshingReportMessage);
            yield return new LocationSelectionRule(locationsInfo, Strings.CollapseNotExpandedMessage);
            // Single() requires exactly one location. The preceding LocationSelectionRule already
            // rejects any other count, but this happens only if Run() stops at the first failing
            // rule before this element is enumerated.
            yield return new SelectionExpandedRule(locationManager, reportSheet, locationsInfo.Single(), l => UpdateLocations(workbookClient, ElvaVio.OfficeConnect.Spreadsheet.LocationHelper.GetSheetInfo(l).SheetKey));
        }

        /// <summary>
        /// Mirrors GetCollapseRules. The last rule asks whether the selected part holds any element
        /// that can be expanded for the report date.
        /// </summary>
        private IEnumerable<IBusinessRule> GetExpandRules(DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, ReportSheetDefinition reportSheet, IEnumerable<ILocationInfo> locationsInfo, DateTime reportDate)
        {
            yield return new UpdateElementsRunningRule(session, Resources.ExpandUpdatingElementsMessage);
            yield return new DataRefreshRunningRule(refreshRunner, workbookClient, Resources.ExpandRefreshingReportMessage);
            yield return new LocationSelectionRule(locationsInfo, Strings.ExpandNoElementsMessage);
            // As in the collapse list, Single() assumes one selected location, and the lambda
            // refreshes only the sheet that holds that location before the rule reads the part.
            yield return new ContainsExpandableElementsRule(locationManager, session, reportSheet, locationsInfo.Single(), l => UpdateLocations(workbookClient, ElvaVio.OfficeConnect.Spreadsheet.LocationHelper.GetSheetInfo(l).SheetKey), reportDate);
        }

        #region Collapse

        /// <summary>
        /// The call runs in this order: argument checks, the protection check, the rules, then the
        /// action. The remaining arguments are null-checked inside CanCollapse.
        /// </summary>
        public void Collapse(DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, Document document, IWorksheetClient worksheetClient, ReportSheetDefinition reportSheet, IEnumerable<ILocationInfo> locationsInfo)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (worksheetClient == null)
            {
                throw new ArgumentNullException(nameof(worksheetClient));
            }

            // A protected sheet makes expand and collapse silent no-ops, without any rule result
            // or message.
            if (worksheetClient.IsProtected)
            {
                return;
            }

            // The rule's ErrorMessage is not shown here. A rejected collapse simply returns.
            if (CanCollapse(session, refreshRunner, workbookClient, reportSheet, locationsInfo).IsValid == false)
            {
                return;
            }

            // Timing starts only after validation passes. A failed action returns before the
            // completion event is logged.
            TimingEventSource.Log.EventStarted(EventType.Collapse, string.Empty);

            // Resolved after CanCollapse, whose last rule refreshed the locations of this sheet,
            // so the Location matches the current positions.
            Location activeLocation = locationManager.GetLocation(locationsInfo.Single());
            // The action receives both the document-model sheet, looked up by the worksheet
            // client's sheet id, and the worksheet client itself, together with the workbook's
            // full name.
            var collapseAction = new CollapseReportPartAction(this.documentManager, this.locationManager, document, workbookClient.FullName, worksheetClient, document.GetSheet(worksheetClient.GetSheetId()), activeLocation);

            if (collapseAction.Execute() != ActionResult.Success)
            {
                // Only a verbose log entry is written. No dialog tells the user that the collapse
                // did nothing.
                Logger.WriteVerbose("Collapse action failed.");
                return;
            }

            // Note: The active location's location may be updated.
            activeLocation = locationManager.GetLocation(activeLocation.LocationInfo);
            // Selecting the collapsed part again keeps the user's selection on the row or column
            // that was acted on.
            worksheetClient.SelectLocation(activeLocation.LocationInfo);

            // A refresh starts only when the document asks for refresh on expand, no refresh is
            // running and the runner accepts the location.
            if (document.GetDefinition<ReportDocumentDefinition>().Options.RefreshOnExpand && !refreshRunner.IsRefreshInProgress(workbookClient) && refreshRunner.CanRefreshLocations(workbookClient, new[] {activeLocation}))
            {
                // After a collapse only the active location is refreshed. After an expand,
                // HandleExpand also refreshes the created locations.
                refreshRunner.RefreshLocations(workbookClient, new[] {activeLocation});
            }

            TimingEventSource.Log.EventCompleted(EventType.Collapse, string.Empty);
        }

        #endregion

        #region Expand

        /// <summary>
        /// The flow is: validate, optionally remove an element group after confirmation, collect
        /// candidate elements, optionally let the user pick, run the expansion, report sheet
        /// limits, then redraw and refresh through HandleExpand.
        /// </summary>
        public void Expand(DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, IElementSelectionClient elementSelectionClient, Document document, IWorksheetClient worksheetClient, ReportSheetDefinition reportSheetDefinition, IEnumerable<ILocationInfo> locationsInfo, HierarchyOptions options)
        {
            if (elementSelectionClient == null)
            {
                throw new ArgumentNullException(nameof(elementSelectionClient));
            }

            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (worksheetClient == null)
            {
                throw new ArgumentNullException(nameof(worksheetClient));
            }

            if (worksheetClient.IsProtected)
            {
                return;
            }

            // CanExpand null-checks session, refresh runner and workbook client. A failing rule
            // ends the call without showing its message.
            if (CanExpand(session, refreshRunner, workbookClient, reportSheetDefinition, locationsInfo).IsValid == false)
            {
                return;
            }

            // Resolved after CanExpand, whose expandable-elements rule has already refreshed the
            // locations of this sheet.
            Location location = locationManager.GetLocation(locationsInfo.Single());

            // The group information is read from the document model for this location.
            // HasReportGroup decides whether the confirmation dialog appears.
            var reportGroupInfo = ReportGroupInfo.GetReportGroupInfo(document, location);
            // An element group on the target must be removed before expanding. Cancelling the
            // dialog or a failed removal aborts the expand.
            if (reportGroupInfo.HasReportGroup)
            {
                var uiConfirmation = workbookClient.DialogClient.GetOkCancelInput(Strings.RemoveGroupMessage);
                if (!uiConfirmation)
                {
                    return;
                }

                // Only the group found at this location is removed.
                var removeGroupsAction = new RemoveReportGroupsAction(this.documentManager, document, new[] { reportGroupInfo });
                if (removeGroupsAction.Execute() != ActionResult.Success)
                {
                    return;
                }
            }
            
            // Computed again with the same inputs as in CanExpand. It feeds the candidate search
            // and the expansion info.
            var reportDate = GetReportDate(this.documentManager, workbookClient, session);

            // The candidates are a lazy iterator. Each enumeration, by HasMoreThanOneItem, by
            // IsNullOrEmpty and later by the expansion helper, reruns the whole body, including
            // session.GetElements().
            IEnumerable<ReportElementIdentity> elements = GetCandidateExpandElements(session, reportSheetDefinition, location, reportDate); 

            // The selection dialog appears only for two or more candidates. A single candidate is
            // expanded directly, and no candidates ends the call silently.
            if (elements.HasMoreThanOneItem())
            {
                // The dialog criteria list all candidates, and those that are already parent
                // entities of the location are marked as excluded.
                ElementSelectionResult selection = elementSelectionClient.ShowElementSelection(GetSelectionCriteria(session, elements, reportSheetDefinition, location));
                if (selection.Accepted == false)
                {
                    return;
                }

                // After the dialog, only the elements the user added are expanded. Accepting with
                // nothing added ends the call at the next check.
                elements = selection.AddedElements;
            }

            if (elements.IsNullOrEmpty())
            {
                return;
            }

            TimingEventSource.Log.EventStarted(EventType.Expand, string.Empty);

            // The part under the selected location supplies the source of the expansion. The
            // helper combines it with the chosen elements, the options and the report date.
            ReportPart activeReportPart = reportSheetDefinition.GetPart(location);
            PartExpansionInfo expansionInfo = PartExpansionInfoHelper.GetExpansionInfo(activeReportPart, elements, options, session, reportDate);
            // The action gets the session's data instance for the element lookups, and the same
            // location manager, so the locations it creates are visible to HandleExpand.
            var expandAction = new ExpandReportPartAction(this.documentManager, this.locationManager, workbookClient, document, worksheetClient, document.GetSheet(worksheetClient.GetSheetId()), session.DataInstance, location, expansionInfo);

            ActionResult result = expandAction.Execute();

            // Sheet limit messages are shown before the result is checked. A partial expansion
            // that created locations gets a different message from one that created nothing.
            if (expandAction.ExceedsSheetLimits)
            {
                if (expandAction.CreatedLocations.Any())
                {
                    workbookClient.DialogClient.ShowMessage(Strings.ExpandLimitedBySheetLimits);
                }
                else
                {
                    workbookClient.DialogClient.ShowMessage(Strings.ExpandNotPossibleDueToExcelLimits);
                }
            }

            // A failed result skips the redraw, the selection and the refresh. Any sheet-limit
            // message above has already been shown.
            if (result != ActionResult.Success)
            {
                Logger.WriteVerbose("Expand action failed.");
                return;
            }

            // The active location is passed as its info, so HandleExpand can resolve it again
            // after the expansion has changed locations.
            HandleExpand(session, refreshRunner, workbookClient, document, worksheetClient, location.LocationInfo, expandAction.CreatedLocations);
            TimingEventSource.Log.EventCompleted(EventType.Expand, string.Empty);
        }
        #endregion

        #region RemoveHierarchy

        /// <summary>
        /// The info overload passes the location manager to the action, so the infos are resolved
        /// there. The Location overload hands resolved locations over directly. The action's result
        /// is not returned.
        /// </summary>
        public void RemoveHierarchy(Document document, Sheet sheet, IEnumerable<ILocationInfo> locationsInfo)
        {
            document.CheckNotNull(nameof(document));
            sheet.CheckNotNull(nameof(sheet));
            locationsInfo.CheckNotNullOrEmpty(nameof(locationsInfo));

            RemoveHierarchyInternal(document, sheet, locationsInfo);
        }

        /// <summary>
        /// Same checks as the info overload. It uses the RemoveHierarchyAction constructor without
        /// a location manager.
        /// </summary>
        public void RemoveHierarchy(Document document, Sheet sheet, IEnumerable<Location> locations)
        {
            document.CheckNotNull(nameof(document));
            sheet.CheckNotNull(nameof(sheet));
            locations.CheckNotNullOrEmpty(nameof(locations));

            RemoveHierarchyInternal(document, sheet, locations);
        }

        #endregion

        #region ContainsHierarchy
        /// <summary>
        /// A workbook that is not a reporting workbook gives false without its document being read.
        /// Otherwise only reporting sheets are inspected. A sheet missing from the document, or one
        /// without a report sheet definition, counts as having no hierarchy. The first match
        /// returns true.
        /// </summary>
        public bool ContainsHierarchy(IWorkbookClient workbookClient)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (!workbookClient.IsReportingWorkbook)
            {
                return false;
            }

            // The document is looked up by the id stored in the workbook. Sheets are then matched
            // to it by the id of each worksheet client.
            var document = this.documentManager.GetDocument(workbookClient.GetDocumentId());

            var reportingSheets = workbookClient.WorksheetClients.Where(c => c.IsReportingSheet);

            foreach (var sheetClient in reportingSheets)
            {
                var sheet = document.GetSheet(sheetClient.GetSheetId());
                if (sheet?.GetDefinition<ReportSheetDefinition>()?.HasHierarchies == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Like the one-argument overload, but only sheets whose ids appear in sheetIds are
        /// inspected. Ids of non-reporting sheets, or of sheets that are not in the workbook, are
        /// ignored.
        /// </summary>
        public bool ContainsHierarchy(IWorkbookClient workbookClient, IEnumerable<Guid> sheetIds)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (sheetIds.IsNullOrEmpty())
            {
                // The parameter name reported here is workbookClient, even though the check is on
                // sheetIds.
                throw new ArgumentException("Value can't be null or empty.", nameof(workbookClient));
            }

            if (!workbookClient.IsReportingWorkbook)
            {
                return false;
            }

            // The set of allowed sheet ids is built lazily, so it is only created once a reporting
            // sheet is actually found.
            var sheetsWithAllowedHiearchies = new Lazy<HashSet<Guid>>(() => new HashSet<Guid>(sheetIds));
            var document = this.documentManager.GetDocument(workbookClient.GetDocumentId());

            var reportingSheets = workbookClient.WorksheetClients.Where(c => c.IsReportingSheet);

            foreach (var sheetClient in reportingSheets)
            {
                var sheetId = sheetClient.GetSheetId();
                // The set gives constant-time membership per sheet. Duplicates in sheetIds
                // collapse into one entry.
                if (sheetsWithAllowedHiearchies.Value.Contains(sheetId))
                {
                    var sheet = document.GetSheet(sheetId);
                    if (sheet?.GetDefinition<ReportSheetDefinition>()?.HasHierarchies == true)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves the infos through the location manager and delegates to the Location overload.
        /// </summary>
        public bool ContainsHierarchy(ReportSheetDefinition reportSheet, IEnumerable<ILocationInfo> locationsInfo)
        {
            return ContainsHierarchy(reportSheet, this.locationManager.GetLocations(locationsInfo));
        }

        public bool ContainsHierarchy(ReportSheetDefinition reportSheet, IEnumerable<Location> locations)
        {
            if (reportSheet == null)
            {
                throw new ArgumentNullException(nameof(reportSheet));
            }

            if (locations.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(locations));
            }

            // HasHierarchies is tested first, so the locations are not enumerated for a sheet
            // without hierarchies. Any one location inside a hierarchy part is enough for true.
            return reportSheet.HasHierarchies && locations.Any(l => reportSheet.IsPartInHierarchy(l));
        }

        #endregion

        #region UpdateHierarchies

        /// <summary>
        /// Rebuilds every hierarchy in the workbook. It realigns all locations, collects the root
        /// parts of every sheet that has a worksheet client and hierarchies, and passes them
        /// together to the private update. The result is never null.
        /// </summary>
        public IEnumerable<ReportMessage> UpdateHierarchies(DataSession session, IWorkbookClient workbookClient)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            TimingEventSource.Log.EventStarted(EventType.UpdateHierarchies, string.Empty);

            string bookName = workbookClient.FullName;
            Document document = this.documentManager.GetDocument(workbookClient.GetDocumentId());
            // No sheets are passed, so the params array is empty and every sheet of the document
            // is realigned. Parts without a location are deleted, and document manager events are
            // not suppressed.
            this.UpdateLocations(document, bookName, false);

            var allRoots = new List<ReportPart>();
            var reportDate = GetReportDate(this.documentManager, workbookClient, session);
            foreach (Sheet sheet in document.Sheets)
            {
                // Sheets of the document without a worksheet client in this workbook are skipped.
                IWorksheetClient worksheetClient = workbookClient.GetWorksheetClient(sheet.Id);
                if (worksheetClient == null)
                {
                    continue;
                }
                ReportSheetDefinition sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
                if (sheetDefinition?.HasHierarchies != true)
                {
                    continue;
                }
                // Roots from several sheets go to one update action, so each copy carries a
                // location qualified with its own book name and sheet id.
                allRoots.AddRange(sheetDefinition.HierarchyRootParts.Select(p => GetPartWithFullLocation(p, bookName, sheet.Id)));
            }

            IEnumerable<ReportMessage> messages = null;
            bool hasSheetUpdatesOrNoHierarchies;

            // The private update runs only when at least one root was found. Otherwise messages
            // stays null and an empty sequence is returned.
            if (allRoots.Count > 0)
            {
                (hasSheetUpdatesOrNoHierarchies, messages) = UpdateHierarchies(session, workbookClient, document, allRoots);
            }

            TimingEventSource.Log.EventCompleted(EventType.UpdateHierarchies, string.Empty);
            return messages ?? Enumerable.Empty<ReportMessage>();
        }

        /// <summary>
        /// Same as the workbook-wide overload, but limited to the given worksheet clients. A null
        /// entry in the list is rejected up front, and only the sheets of these clients are
        /// realigned.
        /// </summary>
        public IEnumerable<ReportMessage> UpdateHierarchies(DataSession session, IWorkbookClient workbookClient, IEnumerable<IWorksheetClient> worksheetClients)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (worksheetClients.IsNullOrEmpty() || worksheetClients.Any(c => c == null))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(worksheetClients));
            }

            TimingEventSource.Log.EventStarted(EventType.UpdateHierarchies, string.Empty);

            string bookName = workbookClient.FullName;
            Document document = this.documentManager.GetDocument(workbookClient.GetDocumentId());
            // The ids go through the Guid overload of UpdateLocations, which maps Guid.Empty to no
            // sheet.
            this.UpdateLocations(document, bookName, worksheetClients.Select(c => c.GetSheetId()));

            var allRoots = new List<ReportPart>();
            var reportDate = GetReportDate(this.documentManager, workbookClient, session);
            // Locations are realigned for every given client, but only reporting sheets contribute
            // roots. Sheet ids unknown to the document are skipped.
            foreach (IWorksheetClient worksheetClient in worksheetClients.Where(c => c.IsReportingSheet))
            {
                var sheetId = worksheetClient.GetSheetId();
                Sheet sheet = document.GetSheet(sheetId);
                if (sheet == null)
                {
                    continue;
                }

                ReportSheetDefinition sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
                if (sheetDefinition?.HasHierarchies != true)
                {
                    continue;
                }

                allRoots.AddRange(sheetDefinition.HierarchyRootParts.Select(p => GetPartWithFullLocation(p, bookName, sheet.Id)));
            }

            IEnumerable<ReportMessage> messages = null;
            bool hasSheetUpdatesOrNoHierarchies;

            if (allRoots.Count > 0)
            {
                (hasSheetUpdatesOrNoHierarchies, messages) = UpdateHierarchies(session, workbookClient, document, allRoots);
            }
            TimingEventSource.Log.EventCompleted(EventType.UpdateHierarchies, string.Empty);
            return messages ?? Enumerable.Empty<ReportMessage>();
        }

        /// <summary>
        /// Rebuilds only the hierarchies that lie wholly inside a partial row and column scope. It
        /// returns that scope adjusted to the part locations after the update, together with any
        /// sheet-limit messages.
        /// </summary>
        public UpdateHierarchiesResult UpdateHierarchies(DataSession session, IWorkbookClient workbookClient, IWorksheetClient worksheetClient, ReportScope reportScope)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (worksheetClient == null)
            {
                throw new ArgumentNullException(nameof(worksheetClient));
            }

            if (reportScope == null)
            {
                throw new ArgumentNullException(nameof(reportScope));
            }

            // A full scope is rejected, because only partial scopes carry the row and column lists
            // turned into locations below.
            if (!reportScope.IsPartialScope)
            {
                throw new InvalidOperationException("This method only supports partial scope.");
            }

            TimingEventSource.Log.EventStarted(EventType.UpdateHierarchies, string.Empty);

            string bookName = workbookClient.FullName;
            Document document = this.documentManager.GetDocument(workbookClient.GetDocumentId());

            if (document == null)
            {
                throw new InvalidOperationException("No document was found for the specified workbook.");
            }

            Guid sheetId = worksheetClient.GetSheetId();
            // Only this worksheet's sheet is realigned before the scope is mapped to locations.
            this.UpdateLocations(document, bookName, new [] { sheetId });

            var locationsInfo = new List<ILocationInfo>();
            if (reportScope.Rows != null)
            {
                // Row and column selections are turned into whole-row or whole-column locations by
                // putting 0 in the other coordinate; row r becomes the cell address (r, 0).
                locationsInfo.AddRange(reportScope.Rows.Select(r => LocationHelper.GetLocationInfo(bookName, sheetId, new CellAddress(r, 0))));
            }

            if (reportScope.Columns != null)
            {
                locationsInfo.AddRange(reportScope.Columns.Select(c => LocationHelper.GetLocationInfo(bookName, sheetId, new CellAddress(0, c))));
            }

            var sheet = document.GetSheet(worksheetClient.GetSheetId());
            var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            // A sheet without hierarchies returns the scope unchanged with no messages. The timing
            // event started above is not completed on this path.
            if (sheetDefinition?.HasHierarchies != true)
            {
                return new UpdateHierarchiesResult(reportScope, Enumerable.Empty<ReportMessage>());
            }

            // A set, so each root is collected once even when several scoped locations fall under
            // it.
            var allRoots = new HashSet<ReportPart>();
            // Collects the cell addresses that lead to an accepted root, plus the addresses of
            // every part of that root. It is compared with the part locations after the update.
            var areasToUpdate = new HashSet<CellAddress>();

            // Locations whose cell address is empty are dropped, so a root whose parts map only to
            // such locations can never satisfy the subset test below.
            var updateLocations = new HashSet<Location>(locationManager.GetLocations(locationsInfo).Where(l => !LocationHelper.GetCellAddress(l).IsEmpty));

            var reportDate = GetReportDate(this.documentManager, workbookClient, session);
            // The infos are resolved a second time here. Unlike updateLocations, this sequence
            // still contains locations with an empty cell address.
            foreach (Location location in this.locationManager.GetLocations(locationsInfo))
            {
                // A location outside any hierarchy has a null root and is skipped.
                var root = sheetDefinition.GetRoot(location);
                if (root != null && !allRoots.Contains(root))
                {
                    HashSet<Location> hierarchySubset = new HashSet<Location>(sheetDefinition.GetDescendantParts(root.Location).Select(p => p.Location));
                    // A root with no descendants is skipped without being added to allRoots, so
                    // another location under the same root repeats this check.
                    if (hierarchySubset.Count == 0)
                    {
                        // No descendent parts
                        continue;
                    }

                    hierarchySubset.Add(root.Location);

                    // A root is taken only when every one of its parts, the root included, lies in
                    // the requested scope, so a partly covered hierarchy is never rebuilt. The Add
                    // call sits after IsSubsetOf so a rejected root stays out of allRoots and can
                    // still be accepted through a later location.
                    if (hierarchySubset.IsSubsetOf(updateLocations) && allRoots.Add(root))
                    {
                        // The scoped location that led to the root is recorded as well, even if it
                        // is not itself a part location.
                        areasToUpdate.Add(LocationHelper.GetCellAddress(location));
                        foreach (var l in hierarchySubset)
                        {
                            areasToUpdate.Add(LocationHelper.GetCellAddress(l));
                        }
                    }
                }
            }

            // When no hierarchy lies completely inside the scope, nothing is rebuilt, and the
            // scope is returned unchanged with no messages.
            if (allRoots.Count == 0)
            {
                return new UpdateHierarchiesResult(reportScope, Enumerable.Empty<ReportMessage>());
            }

            // Only the messages are taken from the tuple. The scope is adjusted below whether or
            // not the update action succeeded.
            IEnumerable<ReportMessage> messages = UpdateHierarchies(session, workbookClient, document, allRoots.Select(p => GetPartWithFullLocation(p, bookName, sheet.Id))).Item2;

            //Expanding the previous UpdateArea with locations of the report structure (for each update child part)
            var partLocations = new HashSet<CellAddress>(allRoots.SelectMany(r => new[] {r.Location}.Concat(sheetDefinition.GetDescendantParts(r.Location).Select(p => p.Location))).Select(ElvaVio.OfficeConnect.Spreadsheet.LocationHelper.GetCellAddress));
            // The scope gains the part addresses that were not requested and loses requested
            // addresses that are no longer part locations. For example, if the parts after the
            // update sit at rows 4 to 7 and the request named rows 4 to 6, row 7 is added.
            var result = new UpdateHierarchiesResult(
                ReportScopeHelper.UpdateScope(reportScope, partLocations.Except(areasToUpdate), areasToUpdate.Except(partLocations)),
                messages);


            // The timing event is completed only on this path. The two early returns above leave
            // it open.
            TimingEventSource.Log.EventCompleted(EventType.UpdateHierarchies, string.Empty);
            return result;
        }

        #endregion

        #region KeepOnly or RemoveOnly
        /// <summary>
        /// Resolves the infos through the location manager and delegates to the Location overload.
        /// </summary>
        public IEnumerable<Location> KeepOnly(ISpreadsheetApplicationClient applicationClient,
            DataSession session,
            IRefreshRunner refreshRunner,
            IWorkbookClient workbookClient,
            Document document,
            Sheet sheet,
            IWorksheetClient worksheetClient,
            IEnumerable<ILocationInfo> locations)
        {
            return this.KeepOnly(applicationClient, session, refreshRunner, workbookClient, document, sheet, worksheetClient, this.locationManager.GetLocations(locations));
        }

        /// <summary>
        /// Checks every argument, then runs the shared keep-or-remove logic in keep mode. It
        /// returns the locations the removal action reported, which is empty when nothing was
        /// removed.
        /// </summary>
        public IEnumerable<Location> KeepOnly(ISpreadsheetApplicationClient applicationClient,
            DataSession session,
            IRefreshRunner refreshRunner,
            IWorkbookClient workbookClient,
            Document document,
            Sheet sheet,
            IWorksheetClient worksheetClient,
            IEnumerable<Location> locations)
        {
            applicationClient.CheckNotNull(nameof(applicationClient));
            session.CheckNotNull(nameof(session));
            refreshRunner.CheckNotNull(nameof(refreshRunner));
            workbookClient.CheckNotNull(nameof(workbookClient));
            document.CheckNotNull(nameof(document));
            sheet.CheckNotNull(nameof(sheet));
            worksheetClient.CheckNotNull(nameof(worksheetClient));
            locations.CheckNotNullOrEmpty(nameof(locations));

            return KeepOrRemovePartsOfHierarchy(applicationClient,
                session,
                refreshRunner,
                workbookClient,
                document,
                sheet,
                worksheetClient,
                locations,
                true);
        }


        /// <summary>
        /// Resolves the infos through the location manager and delegates to the Location overload.
        /// </summary>
        public IEnumerable<Location> RemoveOnly(ISpreadsheetApplicationClient applicationClient,
            DataSession session,
            IRefreshRunner refreshRunner,
            IWorkbookClient workbookClient,
            Document document,
            Sheet sheet,
            IWorksheetClient worksheetClient,
            IEnumerable<ILocationInfo> locations)
        {
            return this.RemoveOnly(applicationClient, session, refreshRunner, workbookClient, document, sheet, worksheetClient, this.locationManager.GetLocations(locations));
        }

        /// <summary>
        /// Same checks as KeepOnly, then runs the shared logic in remove mode, so exactly the given
        /// locations are removed.
        /// </summary>
        public IEnumerable<Location> RemoveOnly(ISpreadsheetApplicationClient applicationClient,
            DataSession session,
            IRefreshRunner refreshRunner,
            IWorkbookClient workbookClient,
            Document document,
            Sheet sheet,
            IWorksheetClient worksheetClient,
            IEnumerable<Location> locations)
        {
            applicationClient.CheckNotNull(nameof(applicationClient));
            session.CheckNotNull(nameof(session));
            refreshRunner.CheckNotNull(nameof(refreshRunner));
            workbookClient.CheckNotNull(nameof(workbookClient));
            document.CheckNotNull(nameof(document));
            sheet.CheckNotNull(nameof(sheet));
            worksheetClient.CheckNotNull(nameof(worksheetClient));
            locations.CheckNotNullOrEmpty(nameof(locations));

            return KeepOrRemovePartsOfHierarchy(applicationClient,
                session,
                refreshRunner,
                workbookClient,
                document,
                sheet,
                worksheetClient,
                locations,
                false);
        }

        #endregion

        /// <summary>
        /// The bool is false when the update action did not succeed. Messages for sheets skipped
        /// because of sheet limits are returned in both cases. The grid surface is redrawn only
        /// after success, one sheet at a time.
        /// </summary>
        private (bool, IEnumerable<ReportMessage>) UpdateHierarchies(DataSession session, IWorkbookClient workbookClient, Document document, IEnumerable<ReportPart> roots)
        {
            // Computed again here, so every public overload passes the same report date to the
            // update action.
            DateTime reportDate = GetReportDate(this.documentManager, workbookClient, session);
            // One action receives all roots, which may span several sheets. Each root carries a
            // fully qualified location.
            var updateReportPartHierarchiesAction = new UpdateReportPartHierarchiesAction(this.documentManager, this.locationManager, workbookClient, session, reportDate, roots);

            IEnumerable<ReportMessage> messages = null;
            var updateActionResult = updateReportPartHierarchiesAction.Execute();

            // Select is deferred, so the messages are built when the caller enumerates them,
            // reading SheetsNotUpdatedDueToLimitations at that time.
            messages = updateReportPartHierarchiesAction.SheetsNotUpdatedDueToLimitations
                .Select(s => new ReportMessage(Strings.CantUpdateAllHierarchiesOrGroupsOnSheet, ResultMessageType.Error, s.Id, 0, 0));

            if (updateActionResult != ActionResult.Success)
            {
                return (false, messages);
            }

            // The content service describes the updated locations, and the grouping by sheet key
            // gives each worksheet client one redraw covering all of its updated locations.
            var content = new ContentService(session, document);
            foreach (var updatedLocationsPerSheet in updateReportPartHierarchiesAction.UpdatedLocations.GroupBy(l => LocationHelper.GetSheetInfo(l).SheetKey))
            {
                var worksheetClient = workbookClient.GetWorksheetClient(updatedLocationsPerSheet.Key);
                ApplyReportPartContentHelper.UpdateGridSurface(worksheetClient, content.GetDescription(updatedLocationsPerSheet));
            }

            return (true, messages);
        }

        private ReportPart GetPartWithFullLocation(ReportPart part, string bookName, Guid sheetId)
        {
            // Builds a new ReportPart from the given one. Its Location is replaced by one created
            // from the part's own location info, qualified with the book name and sheet id.
            return new ReportPart(part)
            {
                Location = locationManager.CreateLocation(
                    LocationHelper.GetLocationInfo(bookName, new SheetInfo(sheetId), part.Location.LocationInfo), false)
            };
        }

        /// <summary>
        /// A lazy iterator over the enabled element identities in the criteria of the part at the
        /// location. It yields an element whose node has at least one child that is a
        /// ReportElement. An element not found in the result is yielded when its calendar node for
        /// the report date has children. A missing part or criteria yields nothing.
        /// </summary>
        private static IEnumerable<ReportElementIdentity> GetCandidateExpandElements(DataSession session, ReportSheetDefinition sheetDefinition, Location location, DateTime reportDate)
        {
            var elementResult = session.GetElements();
            List<ReportElementIdentity> elements = new List<ReportElementIdentity>();
            // The null-conditional makes a missing part or missing criteria give null instead of
            // throwing, and then the iterator ends without yielding.
            IEnumerable<ReportElementIdentity> temporaryElementIdentities = GetCriteria(sheetDefinition, location)?.GetElementIdentities(session.DataInstance, ReportElementFilterOptions.Enabled);

            if (temporaryElementIdentities != null)
            {
                foreach (var element in temporaryElementIdentities)
                {
                    // A direct lookup in the current element result. A null node falls through to
                    // the calendar lookup below.
                    var elementNode = elementResult.GetElementNode(element);
                    if (elementNode != null)
                    {
                        // ignoring collapsed elements
                        if (elementNode.Children.Any(c => c.Value is ReportElement))
                        {
                            yield return element;
                        }
                    }
                    else
                    {
                        var calendarNode = GetCalendarNode(element, session, elementResult, reportDate);

                        if (calendarNode?.HasChildren == true)
                        {
                            yield return element;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null unless the element is a calendar identity that resolves, for the report
        /// date, to an element that is present in the result.
        /// </summary>
        private static ReportElementNode GetCalendarNode(ReportElementIdentity element, DataSession session, ReportElementResult reportElementResult, DateTime reportDate)
        {
            // The cast gives null for identities that are not calendar identities, so the method
            // returns null for them.
            var calendarElement = element as ReportingCalendarElementIdentity;

            if (calendarElement != null)
            {
                // The calendar manager maps the identity to the concrete element for the report
                // date. The result is then looked up by that element's id.
                var expandableElement = session.CalendarManager.GetElement(calendarElement, reportDate);
                if (expandableElement != null)
                {
                    return reportElementResult.GetElementNode(expandableElement.Id);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when no part covers the location or the part has no criteria. Callers
        /// handle the null.
        /// </summary>
        private static ReportCriteria GetCriteria(ReportSheetDefinition sheetDefinition, Location location)
        {
            ReportPart activePart = sheetDefinition.GetPart(location);
            var criteria = activePart?.Criteria;
            return criteria;
        }

        /// <summary>
        /// Builds a fresh criteria object with one element set for the session's data instance. It
        /// lists every candidate, so the selection dialog shows only elements that can be expanded.
        /// </summary>
        private static ReportCriteria GetSelectionCriteria(DataSession session, IEnumerable<ReportElementIdentity> elements, ReportSheetDefinition sheetDefinition, Location location)
        {
            var criteria = new ReportCriteria();
            var elementSet = criteria.AddElementSet(session.DataInstance);

            // The parent entities of the location, meaning elements the location already belongs
            // to, are collected into a set for lookups per candidate.
            var excludedElements = new HashSet<EntityIdentity>(sheetDefinition.GetParentEntities(location));

            foreach (ReportElementIdentity element in elements)
            {
                // Elements that are already parent entities of the location are still listed, but
                // they are flagged so the selection dialog treats them as excluded.
                elementSet.AddElementIdentity(element, excludedElements.Contains(element));
            }

            return criteria;
        }

        /// <summary>
        /// Runs after a successful expansion. It redraws only the created locations, puts the
        /// selection back on the expanded part, and may start a refresh.
        /// </summary>
        private void HandleExpand(DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, Document document, IWorksheetClient worksheetClient, ILocationInfo locationInfo, IEnumerable<Location> createdLocations)
        {
            var content = new ContentService(session, document);
            ApplyReportPartContentHelper.UpdateGridSurface(worksheetClient, content.GetDescription(createdLocations));

            // Resolved again from the info, so the selection uses the location as the location
            // manager holds it after the expansion.
            Location activeLocation = locationManager.GetLocation(locationInfo);

            worksheetClient.SelectLocation(activeLocation.LocationInfo);

            // The check asks only about the created locations, but the refresh also includes the
            // active location.
            if (document.GetDefinition<ReportDocumentDefinition>().Options.RefreshOnExpand && !refreshRunner.IsRefreshInProgress(workbookClient) && refreshRunner.CanRefreshLocations(workbookClient, createdLocations))
            {
                refreshRunner.RefreshLocations(workbookClient, new[] {activeLocation}.Concat(createdLocations));
            }
        }

        /// <summary>
        /// Falls back to today when the workbook has no report document definition. The calendar
        /// manager then maps the date to a valid report date.
        /// </summary>
        private static DateTime GetReportDate(DocumentManager documentManager, IWorkbookClient workbookClient, DataSession dataSession)
        {
            ReportDocumentDefinition documentDefinition = documentManager.GetReportDocumentDefinition(workbookClient);
            // A missing definition or a missing stored date both fall back to today before the
            // calendar manager adjusts the date.
            DateTime reportDate = documentDefinition?.ReportDate ?? DateTime.Today;
            return dataSession.CalendarManager.GetValidReportDate(reportDate);
        }

        /// <summary>
        /// Unlike the lazy collapse and expand lists, this array builds all three rules up front.
        /// The hierarchy rule comes last, after the two busy-state checks.
        /// </summary>
        private static RuleResult CanKeepOrRemoveOnly(
            DataSession session,
            IRefreshRunner refreshRunner,
            IWorkbookClient workbookClient,
            ReportSheetDefinition sheetDefinition,
            IEnumerable<Location> locations,
            string updatingElementsErrorMessage,
            string refreshRunningErrorMessage)
        {
            IEnumerable<IBusinessRule> rules = new IBusinessRule[]
            {
                new UpdateElementsRunningRule(session, updatingElementsErrorMessage),
                new DataRefreshRunningRule(refreshRunner, workbookClient, refreshRunningErrorMessage),
                new ContainsSingleHierarchyRule(sheetDefinition, locations),
            };

            return rules.Run();
        }

        /// <param name="keepLocations">Specifies if locations should be kept, otherwise they will be removed.</param>
        private IEnumerable<Location> KeepOrRemovePartsOfHierarchy(ISpreadsheetApplicationClient applicationClient,
            DataSession session,
            IRefreshRunner refreshRunner,
            IWorkbookClient workbookClient,
            Document document,
            Sheet sheet,
            IWorksheetClient worksheetClient,
            IEnumerable<Location> locations,
            bool keepLocations)
        {
            // Returned as it stands, which is empty, from every early exit: failed rules, a
            // protected sheet, or nothing to remove.
            var removedLocations = Enumerable.Empty<Location>();

            // The rule check runs against this definition, and the roots and descendants below are
            // read from it too.
            var reportSheet = sheet.GetDefinition<ReportSheetDefinition>();
            // The rule check runs before the protection check, but both lead to the same empty
            // result.
            bool isValid = keepLocations ? CanKeepOnly(session, refreshRunner, workbookClient, reportSheet, locations).IsValid : CanRemoveOnly(session, refreshRunner, workbookClient, reportSheet, locations).IsValid;
            if (!isValid || worksheetClient.IsProtected)
            {
                return removedLocations;
            }

            // Only the first location picks the root. The rule check has already required that all
            // locations share a single hierarchy.
            var selectedLocation = locations.First();
            // The root of the hierarchy that holds the first selected location. Its location
            // anchors the keep-only calculation.
            var parentPart = reportSheet.GetRoot(selectedLocation);
            var parentLocation = parentPart?.Location;            
            Location topLeftRegionSelectionLocation = null;

            IEnumerable<Location> locationsToRemove;

            if (keepLocations)
            {
                // Keep-only removes the root and every descendant that was not selected. The first
                // and last descendants, together with the root, decide the top-left corner that is
                // selected again afterwards.
                var descendants = reportSheet.GetDescendantParts(parentLocation).Select(p => p.Location).ToList();
                var descendantLocation1 = descendants[0];
                var descendantLocation2 = descendants[descendants.Count - 1];
                // The smaller of the first and last descendant is taken because descendants can
                // lie before or after the root, depending on the hierarchy's direction.
                topLeftRegionSelectionLocation = descendantLocation1.CompareTo(descendantLocation2) < 0 ? descendantLocation1 : descendantLocation2;
                // Example: with the root at row 3 and descendants from rows 4 to 8, the smaller of
                // 4 and 8 is 4. The root's row 3 is smaller still, so row 3 becomes the top-left
                // selection.
                if (parentLocation.CompareTo(topLeftRegionSelectionLocation) < 0)
                {
                    topLeftRegionSelectionLocation = parentLocation;
                }

                // Example: root row 3, descendants rows 4 to 8, selection rows 5 and 6. Except
                // leaves rows 3, 4, 7 and 8 to remove.
                locationsToRemove = new[] { parentLocation }.Concat(descendants).Except(locations);
            }
            else
            {
                // Remove-only takes the selection as it stands, so a selected root is removed like
                // any other part.
                locationsToRemove = locations;
            }

            // When keep-only selects every part, including the root, nothing is left to remove.
            // The method returns before touching the sheet or the selection.
            if (!locationsToRemove.Any())
            {
                return removedLocations;
            }

            // The book name and sheet id qualify each location before the removal action receives
            // it.
            string bookName = workbookClient.FullName;
            Guid sheetId = worksheetClient.GetSheetId();
            // The locations are resolved again with the book name and sheet id through the
            // workbook's own location manager, so the remove action receives fully qualified
            // locations.
            locationsToRemove = ((IDocumentContainerClient)workbookClient).LocationManager.GetLocations(locationsToRemove.Select(l =>
                LocationHelper.GetLocationInfo(bookName, sheetId, l.LocationInfo)));

            bool locationsWereRemoved = false;

            // Removal, deleting the rows or columns and updating locations all run without screen
            // updates. The flags set inside are read only after this call returns.
            applicationClient.ExecuteWithoutScreenUpdates(() =>
            {
                // The action works on the fully qualified locations. It shares the service's
                // location manager with the later realignment of locations.
                var removeReportPartsAction = new RemoveReportPartsAction(this.documentManager, document, locationManager, locationsToRemove, true);
                ActionResult result = removeReportPartsAction.Execute();

                // Assigned inside the lambda to the captured local, so it is the value returned
                // after the call and passed on to the change event.
                removedLocations = removeReportPartsAction.RemovedElementLocations;

                // Rows or columns are deleted only when the action succeeded and actually reported
                // removed locations. Otherwise the sheet and the change event are left untouched.
                locationsWereRemoved = result.EndState == ActionEndState.Success && removedLocations.Any();

                if (locationsWereRemoved)
                {
                    // Removes the rows or columns of the removed parts from the worksheet. The
                    // sheet's locations are then realigned with events suppressed, because the
                    // change event is raised explicitly afterwards.
                    worksheetClient.Delete(removeReportPartsAction.RemovedElementLocations.Select(l => l.LocationInfo));
                    this.UpdateLocations(document, workbookClient.FullName, true, sheet);
                }
            });

            if (keepLocations)
            {
                // The new selection spans as many rows or columns as were kept, counted from the
                // top-left location. For example, three kept parts starting at row 5 select rows 5
                // to 7.
                var locationInfo = GetLocationNRowsOrColumnsAway(topLeftRegionSelectionLocation, locations.Count() - 1, workbookClient.FullName);
                // Null when the top-left location is not a whole row or column, and the selection
                // then stays as it is. The region is selected whenever keep mode reaches this
                // point, even if the removal action did not succeed.
                if (locationInfo != null)
                {
                    // Selects from the top-left location to the location that is as many rows or
                    // columns away as there were selected locations, minus one.
                    worksheetClient.SelectRegion(topLeftRegionSelectionLocation.LocationInfo, locationInfo);
                }
            }

            if (locationsWereRemoved)
            {
                // Raised after screen updates resume, and only when locations were actually
                // removed. It carries the removed locations with the change type Removed.
                this.documentManager.OnSheetChanged(this, new ReportDefinitionChangedEventArgs(sheet, document, ReportDefinitionChangeType.Removed, removedLocations));
            }

            return removedLocations;
        }

        /// <summary>
        /// Used by the Location overload of RemoveHierarchy. The action gets no location manager
        /// here.
        /// </summary>
        private ActionResult RemoveHierarchyInternal(Document document, Sheet sheet, IEnumerable<Location> locations)
        {
            var action = new RemoveHierarchyAction(this.documentManager, document, sheet, locations);
            return action.Execute();
        }

        /// <summary>
        /// Returns null for a location that is not a whole row or column. A row address of 0 marks
        /// a column, so n moves right; otherwise n moves down.
        /// </summary>
        private static ILocationInfo GetLocationNRowsOrColumnsAway(Location location, int n, string bookName)
        {
            // Sheet and cell address are read before the row-or-column test, which alone decides
            // whether a result is built.
            var sheetInfo = LocationHelper.GetSheetInfo(location.LocationInfo);
            var cellAddress = LocationHelper.GetCellAddress(location.LocationInfo);

            if (!LocationHelper.IsRowOrColumn(location.LocationInfo))
            {
                return null;
            }

            CellAddress cellAddressFromPartLocation;

            if (cellAddress.Row == 0)
            {
                // A column location: for example column 3 with n = 2 gives the address at row 0,
                // column 5.
                cellAddressFromPartLocation = new CellAddress(0, cellAddress.Column + n);
            }
            else
            {
                // A row location: the row moves by n and the column stays 0.
                cellAddressFromPartLocation = new CellAddress(cellAddress.Row + n, 0);
            }

            // The sheet key comes from the given location, and the book name from the caller,
            // which passes the workbook's full name.
            return LocationHelper.GetLocationInfo(bookName, sheetInfo.SheetKey, cellAddressFromPartLocation);
        }

        /// <summary>
        /// Used by the info overload of RemoveHierarchy. The location manager lets the action
        /// resolve the infos itself.
        /// </summary>
        private ActionResult RemoveHierarchyInternal(Document document, Sheet sheet, IEnumerable<ILocationInfo> locations)
        {
            var action = new RemoveHierarchyAction(this.documentManager, this.locationManager, document, sheet, locations);
            return action.Execute();
        }

        /// <summary>
        /// Called by the collapse and expand rules before they read a part. It does nothing when
        /// the workbook has no document. If GetSheet returns null for the id, the one-element array
        /// holds null, so no sheet is realigned at all, rather than the whole document.
        /// </summary>
        private void UpdateLocations(IDocumentContainerClient workbookClient, Guid sheetId)
        {
            var document = this.documentManager.GetDocument(workbookClient);
            if (document == null)
            {
                return;
            }

            // Events are not suppressed, so listeners to the document manager see the realignment
            // triggered by the rules.
            this.UpdateLocations(document, workbookClient.FullName, suppressDocumentManagerEvents: false, document.GetSheet(sheetId));
        }

        private void UpdateLocations(Document document, string bookName, IEnumerable<Guid> sheetIds)
        {
            // Guid.Empty maps to a null sheet, which the overload below skips. If every id maps to
            // null, no sheet is updated at all, because the whole-document update runs only for an
            // empty array.
            this.UpdateLocations(document, bookName, suppressDocumentManagerEvents: false, sheetIds.Select(id => id == Guid.Empty ? null : document.GetSheet(id)).ToArray());
        }

        /// <summary>
        /// Does nothing for a null document. One UpdateLocationsService instance serves every sheet
        /// of the call, and parts whose location no longer exists are deleted in both branches.
        /// </summary>
        private void UpdateLocations(Document document, string bookName, bool suppressDocumentManagerEvents, params Sheet[] sheets)
        {
            if (document == null)
            {
                return;
            }

            var service = new UpdateLocationsService(this.locationManager, this.documentManager, document, suppressDocumentManagerEvents);

            // With no sheets given, every sheet in the document is updated; otherwise only the
            // non-null sheets are updated.
            if (sheets.IsNullOrEmpty())
            {
                service.Update(bookName, deletePartsWithoutLocation: true);
                return;
            }
            // Null entries come from unknown or empty sheet ids and are skipped.
            foreach (var sheet in sheets.Where(s => s != null))
            {
                service.Update(bookName, sheet, deletePartsWithoutLocation: true);
            }
        }

        /// <summary>
        /// Valid only when the sheet has hierarchies and the locations resolve to exactly one root.
        /// Locations outside any hierarchy may give null roots, and those nulls still count toward
        /// the single-item check.
        /// </summary>
        private class ContainsSingleHierarchyRule : IBusinessRule
        {
            /// <summary>
            /// The definition whose hierarchies are checked. HasHierarchies is read before any root
            /// lookup.
            /// </summary>
            private readonly ReportSheetDefinition sheetDefinition;
            /// <summary>
            /// Kept as given and enumerated only when IsValid asks the definition for roots.
            /// </summary>
            private readonly IEnumerable<Location> locations;

            public ContainsSingleHierarchyRule(ReportSheetDefinition sheetDefinition, IEnumerable<Location> locations)
            {
                this.sheetDefinition = sheetDefinition;
                this.locations = locations;
            }

            public RuleResult IsValid()
            {
                // A sheet without hierarchies gives the same message as a selection that touches
                // none.
                if (!this.sheetDefinition.HasHierarchies)
                {
                    return new RuleResult
                    {
                        IsValid = false,
                        ErrorMessage = Strings.KeepOrRemoveOnlyNoHierarchyErrorMessage
                    };
                }

                // The roots are enumerated more than once, by Any and by HasOnlyOneItem. Example:
                // roots [A, null] pass the non-null check but fail the single-item check, which
                // gives the single-hierarchy message.
                var roots = this.sheetDefinition.GetRoots(locations);

                // Fails when no location belongs to any hierarchy.
                if (!roots.Any(r => r != null))
                {
                    return new RuleResult
                    {
                        IsValid = false,
                        ErrorMessage = Strings.KeepOrRemoveOnlyNoHierarchyErrorMessage,
                    };
                }

                // Exactly one root, which is assumed to be non-null given the check above, is the
                // only passing case.
                if (roots.HasOnlyOneItem())
                {
                    return new RuleResult
                    {
                        IsValid = true,
                    };
                }

                return new RuleResult
                {
                    IsValid = false,
                    ErrorMessage = Strings.KeepOrRemoveOnlySingleHierarchyErrorMessage
                };
            }
        }

        /// <summary>
        /// Shared by collapse and expand. It passes only for exactly one selected location that is
        /// a whole row or column, and otherwise fails with the message given by the caller.
        /// </summary>
        private class LocationSelectionRule : IBusinessRule
        {
            /// <summary>
            /// The caller's selection as given. It may be null, and it is enumerated at most twice.
            /// </summary>
            private readonly IEnumerable<ILocationInfo> locations;
            private readonly string errorMessage;

            public LocationSelectionRule(IEnumerable<ILocationInfo> locations, string errorMessage)
            {
                this.locations = locations;
                this.errorMessage = errorMessage;
            }

            public RuleResult IsValid()
            {
                // Take(2) is enough to tell "exactly one" from "more than one" without enumerating
                // the rest. A null sequence counts as zero and fails the rule.
                int count = locations?.Take(2).Count() ?? 0;
                // Example: two selected rows fail on the count, and a single ordinary cell fails
                // on IsRowOrColumn. Single() enumerates the sequence again.
                if (count == 1 && LocationHelper.IsRowOrColumn(locations.Single()))
                {
                    return new RuleResult
                    {
                        IsValid = true
                    };
                }

                return new RuleResult
                {
                    IsValid = false,
                    ErrorMessage = errorMessage,
                };
            }
        }

        /// <summary>
        /// Fails while the session is loading elements. The error message is set only when the rule
        /// fails.
        /// </summary>
        private class UpdateElementsRunningRule : IBusinessRule
        {
            private readonly DataSession session;
            private readonly string errorMessage;

            public UpdateElementsRunningRule(DataSession session, string errorMessage)
            {
                this.session = session;
                this.errorMessage = errorMessage;
            }

            public RuleResult IsValid()
            {
                // Read once, so the validity and the message always agree, even if loading starts
                // or stops meanwhile.
                bool isGettingElements = this.session.IsGettingElements;
                return new RuleResult
                {
                    IsValid = !isGettingElements,
                    ErrorMessage = isGettingElements ? this.errorMessage : string.Empty
                };
            }
        }

        /// <summary>
        /// Fails while a data refresh is running for this workbook, with the message given by the
        /// caller.
        /// </summary>
        private class DataRefreshRunningRule : IBusinessRule
        {
            private readonly IRefreshRunner refreshRunner;
            private readonly IWorkbookClient workbookClient;
            private string errorMessage;

            public DataRefreshRunningRule(IRefreshRunner refreshRunner, IWorkbookClient workbookClient, string errorMessage)
            {
                this.refreshRunner = refreshRunner;
                this.workbookClient = workbookClient;
                this.errorMessage = errorMessage;
            }

            public RuleResult IsValid()
            {
                // Read once, so the validity and the message come from the same answer.
                bool isRefreshInProgress = this.refreshRunner.IsRefreshInProgress(this.workbookClient);
                return new RuleResult
                {
                    IsValid = !isRefreshInProgress,
                    ErrorMessage = isRefreshInProgress ? errorMessage : string.Empty
                };
            }
        }

        /// <summary>
        /// The collapse precondition: after the locations are realigned, the part at the selected
        /// location must have child parts.
        /// </summary>
        private class SelectionExpandedRule : IBusinessRule
        {
            private readonly ReportSheetDefinition reportSheet;
            private readonly ILocationInfo locationInfo;
            /// <summary>
            /// Supplied by GetCollapseRules. It realigns the locations of the sheet that holds the
            /// given info.
            /// </summary>
            private readonly Action<ILocationInfo> updateLocationsAction;
            private readonly ILocationManager locationManager;

            public SelectionExpandedRule(ILocationManager locationManager, ReportSheetDefinition reportSheet, ILocationInfo locationInfo, Action<ILocationInfo> updateLocationsAction)
            {
                this.reportSheet = reportSheet;
                this.locationInfo = locationInfo;
                this.updateLocationsAction = updateLocationsAction;
                this.locationManager = locationManager;
            }

            public RuleResult IsValid()
            {
                // Locations are refreshed before the part is looked up, because sheet edits may
                // have moved the stored locations since the last update.
                this.updateLocationsAction(locationInfo);
                // A null sheet definition counts as having no child parts, so the rule fails with
                // the not-expanded message instead of throwing.
                bool hasChildParts = this.reportSheet?.HasChildParts(this.locationManager.GetLocation(locationInfo)) ?? false;
                return new RuleResult
                {
                    IsValid = hasChildParts,
                    ErrorMessage = hasChildParts ? string.Empty : Strings.CollapseNotExpandedMessage,
                };
            }
        }

        /// <summary>
        /// The expand precondition: the part at the selected location must hold at least one
        /// element that has children in the element result, either directly or as the calendar
        /// element for the report date.
        /// </summary>
        private class ContainsExpandableElementsRule : IBusinessRule
        {
            private readonly DataSession session;
            private readonly ReportSheetDefinition reportSheet;
            private readonly ILocationInfo locationInfo;
            private readonly Action<ILocationInfo> updateLocationsAction;
            private readonly ILocationManager locationManager;
            /// <summary>
            /// Captured when the rule is built, so the check uses the same date that CanExpand
            /// computed.
            /// </summary>
            private readonly DateTime reportDate;

            public ContainsExpandableElementsRule(ILocationManager locationManager, DataSession session, ReportSheetDefinition reportSheet, ILocationInfo locationInfo, Action<ILocationInfo> updateLocationsAction, DateTime reportDate)
            {
                this.session = session;
                this.reportSheet = reportSheet;
                this.locationInfo = locationInfo;
                this.updateLocationsAction = updateLocationsAction;
                this.locationManager = locationManager;
                this.reportDate = reportDate;
            }

            public RuleResult IsValid()
            {
                // Realigns the locations first, as the collapse rule does, so the part lookup sees
                // the current sheet layout.
                this.updateLocationsAction(locationInfo);
                var activeReportPart = this.reportSheet.GetPart(this.locationManager.GetLocation(locationInfo));
                var elementResult = this.session.GetElements();

                string errorMessage = string.Empty;
                // A missing part or a missing element result counts as "nothing to expand" and
                // does not throw.
                if (activeReportPart != null && elementResult != null)
                {
                    // Only enabled identities count. If the criteria yield none, the loop never
                    // runs, the message stays empty, and the rule passes; Expand then finds no
                    // candidates and returns silently.
                    var elementIdentities = activeReportPart.Criteria.GetElementIdentities(this.session.DataInstance, ReportElementFilterOptions.Enabled);
                    foreach (var e in elementIdentities)
                    {
                        var error = string.Empty;

                        // Known calendar elements are rejected outright. Other elements not found
                        // in the result are still tried as calendar elements for the report date.
                        if (e.ElementType.KnownElementType == KnownElementType.Calendar)
                        {
                            // An element typed as a known calendar element is rejected without any
                            // lookup.
                            error = Resources.ExpandTimeOrUnknownElementsMessage;
                        }
                        else
                        {
                            var elementNode = elementResult.GetElementNode(e);
                            if (elementNode == null)
                            {
                                // may be a calendar element present in the element result for a different date. Let's compute the date specific element and try finding it in the result.
                                var calendarNode = GetCalendarNode(e, session, elementResult, reportDate);
                                if (calendarNode == null)
                                {
                                    error = Resources.ExpandTimeOrUnknownElementsMessage;
                                }
                                else
                                {
                                    // A calendar node with children ends the check at once as
                                    // valid.
                                    if (calendarNode.HasChildren)
                                    {
                                        return new RuleResult
                                        {
                                            IsValid = true,
                                            ErrorMessage = string.Empty,
                                        };
                                    }
                                    error = Strings.ExpandNoElementsMessage;
                                }
                            }
                            else if (!elementNode.HasChildren)
                            {
                                error = Strings.ExpandNoElementsMessage;
                            }
                        }

                        // Only the last element's error survives. The loop ends as soon as one
                        // element yields no error, so any single expandable element makes the rule
                        // pass.
                        errorMessage = error;

                        // Example: identities [calendar-typed, other with children] first set the
                        // time message, then clear it and break, so the rule passes. An identity
                        // without children leaves the no-elements message.
                        if (errorMessage.IsNullOrEmpty())
                        {
                            // We found an element the user can expand, no need to repeat the check for other elements.
                            break;
                        }
                    }
                }
                else
                {
                    // A missing part or element result gives the no-elements message, so the rule
                    // fails without throwing.
                    errorMessage = Strings.ExpandNoElementsMessage;
                }

                return new RuleResult
                {
                    IsValid = errorMessage.IsNullOrEmpty(),
                    ErrorMessage = errorMessage
                };
            }
        }
    }
}
