/*
 * Applies selected reporting entities (element identities) to cell, row or column locations in the
 * active spreadsheet workbook, and reports whether such an apply is allowed. Each entry point
 * turns the entities and locations into an ApplyActionInput, using the workbook's data session, a
 * valid report date and whether dates are relative by default. Apply then runs ordered business
 * rules and user prompts for single cells, hierarchies, existing groups and existing elements. It
 * finishes by executing one document-model action and writing descriptions to the grid. The
 * workbook, its book name and its document are captured once at construction and shared by every
 * method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services.Validations.Apply;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;

using static ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions.DocumentManagerExtensions;
using static ElvaVio.Common.LinqExtensions;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Validate, CanApply and IsApplyAllowed only build input and evaluate rules; Apply is the only
    /// entry point that prompts the user and executes actions.
    /// </summary>
    public class ApplyReportCriteriaService : IApplyReportPartContent<IEnumerable<EntityIdentity>>
    {
        private readonly ISpreadsheetApplicationClient applicationClient;
        /// <summary>
        /// Taken from the application's active workbook when the service is built, so every later
        /// call works on that workbook even if another becomes active.
        /// </summary>
        private readonly IWorkbookClient workbookClient;
        private readonly DocumentManager documentManager;
        private readonly IApplyUserClient userClient;
        private readonly ApplicationSession applicationSession;
        private readonly IReportElementResultProvider reportElementResultProvider;
        /// <summary>
        /// Full name of the captured workbook, used as the tag for every timing event and when
        /// building row, column and cell locations.
        /// </summary>
        private readonly string bookName;
        /// <summary>
        /// Document fetched once at construction; Validate uses it, while Apply and IsApplyAllowed
        /// fetch the document again from the manager.
        /// </summary>
        private readonly Document document;        
        /// <summary>
        /// Set by both constructors; the six-argument constructor decides which instance is kept.
        /// </summary>
        private readonly IReportHierarchyService reportHierarchyService;

        /// <summary>
        /// Accepts an optional hierarchy service; the chained five-argument constructor runs first
        /// and sets every other field.
        /// </summary>
        public ApplyReportCriteriaService(
            ISpreadsheetApplicationClient applicationClient,
            DocumentManager documentManager,
            IApplyUserClient userClient,
            ApplicationSession applicationSession,
            IReportElementResultProvider reportElementResultProvider,
            IReportHierarchyService reportHierarchyService)
            : this(applicationClient, documentManager, userClient, applicationSession, reportElementResultProvider)
        {
            // Replaces the default built by the chained constructor with the supplied service, or
            // builds an equivalent default again when null is passed.
            this.reportHierarchyService = reportHierarchyService ?? new ReportHierarchyService(
                this.documentManager,
                this.workbookClient.LocationManager
            );
        }

        /// <summary>
        /// Requires every dependency except the hierarchy service and throws ArgumentNullException
        /// for a null one. It then captures the active workbook, its name and its document.
        /// </summary>
        public ApplyReportCriteriaService(
            ISpreadsheetApplicationClient applicationClient,
            DocumentManager documentManager,
            IApplyUserClient userClient,
            ApplicationSession applicationSession,
            IReportElementResultProvider reportElementResultProvider)
        {
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.userClient = userClient ?? throw new ArgumentNullException(nameof(userClient));
            this.applicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));
            this.reportElementResultProvider = reportElementResultProvider ?? throw new ArgumentNullException(nameof(reportElementResultProvider));

            // The order matters: bookName, document and the hierarchy service are all derived from
            // this workbook client.
            workbookClient = this.applicationClient.GetActiveWorkbookClient();
            bookName = workbookClient?.FullName;            
            document = this.documentManager.GetDocument(workbookClient);
            reportHierarchyService = new ReportHierarchyService(this.documentManager, workbookClient.LocationManager);
        }

        /// <summary>
        /// Convenience overload with no entities to apply; the overload's empty-data check decides
        /// the result.
        /// </summary>
        public bool CanApply(IEnumerable<ILocationInfo> locations)
        {
            return CanApply(locations, null);
        }

        /// <summary>
        /// Rejects an empty entity list before doing any work, then reports whether every
        /// validation rule passes.
        /// </summary>
        public bool CanApply(IEnumerable<ILocationInfo> locations, IEnumerable<EntityIdentity> dataToApply)
        { 
            if (dataToApply.IsNullOrEmpty())
            {
                return false;
            }

            var validation = Validate(locations, dataToApply);
            return validation.IsValid;
        }

        /// <summary>
        /// Validates the current user selection to determine if apply is allowed.
        /// </summary>
        /// <param name="locations">Used to determine data to be shown.</param>
        /// <param name="dataToApply">Used to determine which entities to apply.</param>
        /// <returns>The result of the validation including whether it is valid and any error message.</returns>
        public RuleResult Validate(IEnumerable<ILocationInfo> locations, IEnumerable<EntityIdentity> dataToApply)
        {
            var dataSession = applicationSession.GetDataSession(
                workbookClient.Identity
            );

            // The report date is resolved from the document and data session and decides whether
            // dates are applied as relative by default; both feed the input that the rules
            // inspect.
            var validReportDate = ApplyReportPartContentHelper.GetValidReportDate(documentManager, dataSession, applicationClient);
            var shouldApplyRelative = ApplyReportPartContentHelper.AreDatesRelativeByDefault(document, validReportDate);

            // Locations are materialised with ToList before conversion, so the rules read a
            // concrete list.
            var input = dataToApply.ToApplyActionInput(
                locations.ToList(),
                applicationClient,
                validReportDate,
                shouldApplyRelative,
                dataSession,
                reportElementResultProvider);

            // Uses the document captured at construction, not a freshly fetched one.
            return ValidateInternal(input, document, workbookClient);
        }

        /// <summary>
        /// Validates with no entity list; the same rule chain as the two-argument overload decides
        /// the result.
        /// </summary>
        public RuleResult Validate(IEnumerable<ILocationInfo> locations)
        {
            return Validate(locations, null);
        }

        /// <summary>
        /// A lighter check than Validate: it requires entities and a data session that reports
        /// data, then runs only the tree item selection rule, ignoring the location, sheet and size
        /// rules.
        /// </summary>
        public bool IsApplyAllowed(IEnumerable<ILocationInfo> locations, IEnumerable<EntityIdentity> dataToApply)
        {
            if (dataToApply.IsNullOrEmpty())
            {
                return false;
            }

            var dataSession = applicationSession.GetDataSession(
                workbookClient.Identity);

            // Comparing with true treats a missing session the same as a session without data.
            if (dataSession?.HasData != true)
            {
                return false;
            }

            var document = documentManager.GetDocument(workbookClient);
            var validReportDate = ApplyReportPartContentHelper.GetValidReportDate(documentManager, dataSession, applicationClient); 
            var shouldApplyRelative = ApplyReportPartContentHelper.AreDatesRelativeByDefault(document, validReportDate);

            var input = dataToApply.ToApplyActionInput(
                locations,
                applicationClient,
                validReportDate,
                shouldApplyRelative,
                dataSession,
                reportElementResultProvider);

            var rule = new TreeItemSelectionRule(input);
            return rule.IsValid().IsValid;
        }

        /// <summary>
        /// Runs the whole apply: build input, validate, prompt, then update the model and grid. Any
        /// failed rule or cancelled prompt returns early. The finally block closes the timing event
        /// on every path, including those returns and exceptions.
        /// </summary>
        public void Apply(IEnumerable<ILocationInfo> locations, IEnumerable<EntityIdentity> dataToApply)
        {
            try
            {
                TimingEventSource.Log.EventStarted(EventType.ApplyElements, bookName);

                var dataSession = applicationSession.GetDataSession(
                    workbookClient.Identity);

                // Fetched again from the manager rather than reusing the field.
                var document = documentManager.GetDocument(workbookClient);
                var validReportDate = ApplyReportPartContentHelper.GetValidReportDate(documentManager, dataSession, applicationClient);
                var shouldApplyRelative = ApplyReportPartContentHelper.AreDatesRelativeByDefault(document, validReportDate);
                
                TimingEventSource.Log.SubEventStarted(EventType.ApplyElements, EventType.ApplyInputTransformation, bookName);

                var input = dataToApply.ToApplyActionInput(
                    locations,
                    applicationClient,
                    validReportDate,
                    shouldApplyRelative,
                    dataSession,
                    reportElementResultProvider);

                TimingEventSource.Log.SubEventCompleted(EventType.ApplyElements, EventType.ApplyInputTransformation, bookName);

                // Worksheet limits and last used cells come from the sheet that is active at the
                // time of the call.
                var worksheetClient = workbookClient.GetActiveWorksheetClient();
                TimingEventSource.Log.SubEventStarted(EventType.ApplyElements, EventType.ApplyInputValidation, bookName);                

                // The first failing rule shows its message and stops the apply; rules are checked
                // in the order RetrieveRules lists them.
                if (!WarnForFailedBusinessRule(RetrieveRules(
                    document,
                    input,
                    workbookClient.CountOfSheetsSelected,
                    worksheetClient.LastUsedRow, 
                    worksheetClient.LastUsedColumn,
                    worksheetClient.MaximumNumberOfRows,
                    worksheetClient.MaximumNumberOfColumns)))
                {
                    return;
                }
                // Alignment runs only once the basic rules have passed; the group selection rule
                // that follows reads the input after this call.
                input.AlignElementsAndLocations(bookName);
                if (!WarnForFailedBusinessRule(RetrieveGeneralGroupApplyRules(document, input)))
                {
                    return;
                }
                TimingEventSource.Log.SubEventCompleted(EventType.ApplyElements, EventType.ApplyInputValidation, bookName);

                TimingEventSource.Log.SubEventStarted(EventType.ApplyElements, EventType.ApplyUserInterfaceProcessing, bookName);

                // May ask the user to widen a single cell to its row or column, which replaces
                // input.Locations, so everything after this line sees the possibly changed
                // locations.
                if (!CheckForCellApply(input, bookName))
                {
                    return;
                }

                // Receives the possibly rewritten locations; a false result stops the apply.
                if (!ApplyReportPartContentHelper.ConditionallyPromptAndRemoveHierarchy(
                    worksheetClient, 
                    applicationClient.DialogClient, 
                    reportHierarchyService, 
                    input.Locations, 
                    workbookClient.LocationManager, 
                    document
                ))
                {
                    return;
                }

                // Group information is looked up only for the first location; CheckForCellApply
                // has already stopped the apply when TotalLocationCount is zero.
                var groupInfo = GetGroupInfo(workbookClient.FullName, document, worksheetClient.GetSheetId(), input.Locations[0]);
                // Answering the group prompt may remove an existing group before the replace
                // prompt below runs.
                if (!VerifyGroupApply(workbookClient, input, groupInfo))
                {
                    return;
                }

                // The response, either Replace or the user's choice, is passed on to the action;
                // only Cancel stops here.
                var replaceResponse = ReplaceOrAppendExistingElements(input, groupInfo, document, bookName, worksheetClient);
                if (replaceResponse == ReplacePromptResponse.Cancel)
                {
                    return;
                }

                TimingEventSource.Log.SubEventCompleted(EventType.ApplyElements, EventType.ApplyUserInterfaceProcessing, bookName);

                // Reached only after every rule passed and no prompt was cancelled.
                this.UpdateDocumentModelAndGrid(workbookClient, worksheetClient, dataSession, input, groupInfo, replaceResponse);
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(EventType.ApplyElements, bookName);
            }
        }

        /// <summary>
        /// Verifies the state of the document and selection to determine if the user should be prompted to either remove an existing group, or specify how they would like to
        /// append elements.
        /// </summary>
        /// <param name="workbookClient">The workbook client</param>
        /// <param name="input">The applyActionInput</param>
        /// <param name="groupInfo">Any information found regarding groupings at the location specified</param>
        private bool VerifyGroupApply(IWorkbookClient workbookClient, ApplyActionInput input, ReportGroupInfo groupInfo)
        {
            // Asks only when a report group exists at the location; the response is stored on
            // groupInfo, which is passed on to the later steps.
            if (groupInfo.HasReportGroup)
            {
                groupInfo.BreakGroupPromptResponse = userClient.ShouldBreakExistingGroup(workbookClient);
                switch (groupInfo.BreakGroupPromptResponse)
                {
                    // Break removes the existing group immediately, before the remaining prompts,
                    // and lets the apply continue.
                    case BreakGroupPromptResponse.Break:
                        (new RemoveReportGroupsAction(documentManager, document, new ReportGroupInfo[] { groupInfo })).Execute();
                        break;
                    // Continue keeps the group, so the applied data must first pass the
                    // group-specific rules.
                    case BreakGroupPromptResponse.Continue:
                        if (!WarnForFailedBusinessRule(RetrieveApplyToGroupRules(input, groupInfo.Group)))
                        {
                            return false;
                        }
                        break;
                    // Any other response counts as a cancel.
                    default:
                        return false;
                }
            }
            return true;

        }

        /// <summary>
        /// Picks exactly one action from the shape of the input and executes it. The checks run in
        /// order: group elements first, then multiple locations (to a group or to each location),
        /// then a single location applied to a group, else a single location. Descriptions are
        /// written to the grid only for a successful non-group action.
        /// </summary>
        private void UpdateDocumentModelAndGrid(IWorkbookClient workbookClient, IWorksheetClient worksheetClient, DataSession dataSession, ApplyActionInput input, ReportGroupInfo groupInfo, ReplacePromptResponse replaceResponse)
        {
            bool groupAction = false;
            TimingEventSource.Log.SubEventStarted(EventType.ApplyElements, EventType.ApplyDocumentModelAction, bookName);
            
            IAction action; 
            if (input.GroupElementCount > 0)
            {
                action = new ApplyGroupElementAction(workbookClient, documentManager, input, input.Instance.DataAdapterId);
            }
            else if (input.TotalLocationCount > 1)
            {
                if (groupInfo.ApplyToGroup)
                {
                    action = new ApplyElementsToReportGroupAction(workbookClient, documentManager, worksheetClient, groupInfo.Group,
                        input.EntityIdentityInfoList.Select(x => x.Identity), input.Instance, replaceResponse);
                    groupAction = true;
                }
                else
                {
                    action = new ApplyMultipleLocationAction(workbookClient, documentManager, input, input.Instance.DataAdapterId, replaceResponse);
                }
            }
            else if (groupInfo.ApplyToGroup)
            {
                action = new ApplyElementsToReportGroupAction(workbookClient, documentManager, worksheetClient, groupInfo.Group, 
                    input.EntityIdentityInfoList.Select(x => x.Identity), input.Instance, replaceResponse);
                groupAction = true;
            }
            else
            {
                // Only the first location is used, because this branch is reached only when
                // TotalLocationCount is at most one.
                action = new ApplySingleLocationAction(
                    workbookClient, 
                    documentManager, 
                    input.Locations[0], 
                    input.EntityIdentityInfoList,                    
                    input.ReportDate, 
                    input.Instance, 
                    replaceResponse
                );
            }
            var actionResult = action.Execute();
            TimingEventSource.Log.SubEventCompleted(EventType.ApplyElements, EventType.ApplyDocumentModelAction, bookName);
            TimingEventSource.Log.SubEventStarted(EventType.ApplyElements, EventType.ApplyGridSurface, bookName);
            if (actionResult.EndState == ActionEndState.Success && !groupAction)
            {
                // Group actions are excluded; the executed action is read as an IApplyResult to
                // get the elements to describe.
                DisplayContentToGridSurface(input, input.Instance.DataAdapterId, input.ReportDate, ((IApplyResult)action).Result, workbookClient, dataSession);
            }
            TimingEventSource.Log.SubEventCompleted(EventType.ApplyElements, EventType.ApplyGridSurface, bookName);
        }

        /// <summary>
        /// Takes the group's element type from the first element of its first primary set, so the
        /// group needs at least one of each, as First throws on an empty sequence. It then checks
        /// whether any applied identity has that type. Example: primary type X and applied types
        /// {Y, X} gives true.
        /// </summary>
        private static bool DoesAnyAppliedElementHaveSameTypeAsPrimaryElements(ReportGroup group, IEnumerable<EntityIdentityInfo> entityIdentityInfoList)
        {
            ReportElementType groupElementType = group.PrimaryElementSets.First().First().ElementType;
            var elementSet = new HashSet<ReportElementType>(entityIdentityInfoList.Select(i => i.Identity.ElementType));
            return elementSet.Contains(groupElementType);
        }

        /// <summary>
        /// Resolves group information for a single location on the given sheet; the lookup itself
        /// belongs to ReportGroupInfo.
        /// </summary>
        private static ReportGroupInfo GetGroupInfo(string bookName, Document document, Guid sheetKey, ILocationInfo locationinfo)
        {
            return ReportGroupInfo.GetReportGroupInfo(bookName, document, sheetKey, locationinfo);
        }

        /// <summary>
        /// Gets or creates the reporting document for the date and adapter, asks a ContentService
        /// for descriptions of the applied elements, and writes them to the grid while screen
        /// updates are suspended.
        /// </summary>
        private void DisplayContentToGridSurface(ApplyActionInput input, int adapterId, DateTime reportDate, IEnumerable<ApplyResultInfo> elements, IWorkbookClient workbookClient, DataSession dataSession)
        {
            var reportingDocument = documentManager.GetOrCreateReportingDocument(workbookClient, reportDate, adapterId);
            IContentService contentService = new ContentService(dataSession, reportingDocument);
            var collection = contentService.GetDescription(elements);
            applicationClient.ExecuteWithoutScreenUpdates(() => ApplyReportPartContentHelper.UpdateGridSurface(input.GroupElementCount, collection, elements, workbookClient));
        }

        /// <summary>
        /// Evaluates rules in list order, shows the first failure's message to the user and stops
        /// there, so later rules are never evaluated. An empty rule list returns true.
        /// </summary>
        private bool WarnForFailedBusinessRule(IEnumerable<IBusinessRule> rules)
        {
            var valid = true;
            foreach (var rule in rules)
            {
                var result = rule.IsValid();
                if (!result.IsValid)
                {
                    userClient.ShowMessage(result.ErrorMessage);
                    valid = false;
                    break;
                }
            }
            return valid;
        }

        /// <summary>
        /// Rules that apply only when the user chose to continue into an existing group.
        /// </summary>
        private static IEnumerable<IBusinessRule> RetrieveApplyToGroupRules(ApplyActionInput input, ReportGroup reportGroup)
        {
            return new List<IBusinessRule>
            {
                new GroupApplyAccountGroupRule(input),
                new GroupApplyMemberExistsRule(input, reportGroup),
                new GroupApplyMultiplePerCoordinateRule(input)
            };
        }

        /// <summary>
        /// Run after alignment: a single rule that checks the locations against the groups in the
        /// document.
        /// </summary>
        private static IEnumerable<IBusinessRule> RetrieveGeneralGroupApplyRules(Document document, ApplyActionInput input)
        {
            return new List<IBusinessRule>
            {
                new MultipleGroupSelectionRule(input.Locations, document)
            };
        }

        /// <summary>
        /// The order decides which message the user sees when several rules fail, because the first
        /// failing rule here wins. The row and column limit rule receives whether any group element
        /// is present (GroupElementCount of at least one) and the number of identities being
        /// applied. It also receives the sheet's last used cell and maximum size.
        /// </summary>
        private static IEnumerable<IBusinessRule> RetrieveRules(Document document, ApplyActionInput input, int selectedSheetsCount, int lastUsedRow, int lastUsedColumn, int maxRows, int maxColumns)
        {
            return new List<IBusinessRule>
            {
                new TreeItemSelectionRule(input),
                new LocationSelectionRule(input.Locations),
                new MultipleSheetSelectionRule(selectedSheetsCount),
                new GroupElementRule(input),
                new LocationTypeValidationRule(input.Locations),
                new ApplyCompatibilityRule(input.Locations, document, true),
                new CellSelectionRule(input),
                new RowOrColumnLimitsExceededRule(input.Locations, input.GroupElementCount >= 1, input.EntityIdentityInfoList.Count, lastUsedRow, lastUsedColumn, maxRows, maxColumns)
            };
        }

        /// <summary>
        /// Same rules and order as Apply, but returns the first failing RuleResult instead of
        /// showing it. Example: if the location rule fails, its result is returned and the sheet
        /// and size rules after it are never evaluated. Only the success path logs completion of
        /// the validation timing event.
        /// </summary>
        private RuleResult ValidateInternal(ApplyActionInput input, Document document, IWorkbookClient workbookClient)
        {
            TimingEventSource.Log.EventStarted(EventType.ApplyInputValidation, bookName);
            var worksheetClient = workbookClient.GetActiveWorksheetClient();
            var rules = RetrieveRules(document, input, workbookClient.CountOfSheetsSelected, worksheetClient.LastUsedRow,
                                      worksheetClient.LastUsedColumn, worksheetClient.MaximumNumberOfRows, worksheetClient.MaximumNumberOfColumns);

            foreach (var rule in rules)
            {
                var result = rule.IsValid();
                if (!result.IsValid)
                {
                    return result;
                }
            }

            TimingEventSource.Log.EventCompleted(EventType.ApplyInputValidation, bookName);
            return new RuleResult { IsValid = true, ErrorMessage = string.Empty };
        }

        // we are applying individual entities to a single selected cell so we need to determine if we should prompt user with group location selection
        private bool CheckForCellApply(ApplyActionInput input, string bookName)
        {
            // Defaults to continuing, so a first location whose address lacks a positive row or
            // column passes without a prompt.
            var result = true;
            if (input.TotalLocationCount == 0)
            {
                // No locations means there is nothing to apply to.
                return false;
            }
            var firstInputLocation = input.Locations.First();
            CellAddress address = LocationHelper.GetCellAddress(firstInputLocation);
            // Both coordinates being positive means the first location addresses an individual
            // cell.
            if (address.Row > 0 && address.Column > 0)
            {
                // single cell with n data
                if (input.TotalLocationCount == 1)
                {
                    var sheetInfo = LocationHelper.GetSheetInfo(firstInputLocation);
                    // The location type the user chooses decides whether the cell stays or is
                    // widened.
                    var response = userClient.WarnAboutApplyingToSingleCell();
                    switch (response)
                    {
                        case LocationType.Cell:
                            break;
                        case LocationType.Column:
                            // Example: a cell at row 5, column 3 with Column chosen becomes a
                            // single column location for column 3 on the same sheet and book,
                            // replacing all input locations.
                            var columnLocation = new CellReferenceLocationInfo(new ColumnLocationInfo(address.Column, sheetInfo, bookName));
                            input.Locations.Clear();
                            input.Locations.Add(columnLocation);
                            break;
                        case LocationType.Row:
                            var rowLocation = new CellReferenceLocationInfo(new RowLocationInfo(address.Row, sheetInfo, bookName));
                            input.Locations.Clear();
                            input.Locations.Add(rowLocation);
                            break;
                        // Any other answer cancels the apply.
                        default:
                            result = false;
                            break;
                    }
                }
                else
                {
                    // more than one selected cell but multiple coordinates
                    result = userClient.WarnAboutApplyingToMultipleCells();
                }
            }
            return result;
        }

        private ReplacePromptResponse ReplaceOrAppendExistingElements(ApplyActionInput input, ReportGroupInfo groupInfo, Document document, string bookName, IWorksheetClient sheetClient)
        {
            // Applying to a group with an element of the group's primary type replaces existing
            // elements without asking.
            if (groupInfo.ApplyToGroup && DoesAnyAppliedElementHaveSameTypeAsPrimaryElements(groupInfo.Group, input.EntityIdentityInfoList))
            {
                return ReplacePromptResponse.Replace;
            }
            else
            {
                // Otherwise the user is asked and told whether matching elements already exist,
                // whether a multiple-per-coordinate restriction is hit and which type triggered
                // it.
                var criteriaTuple = FindReplaceableElementsAndTypes(input, document, bookName, sheetClient);
                return userClient.ShouldReplaceExistingElements(input.Locations, criteriaTuple.found, criteriaTuple.preventMultiple, criteriaTuple.existingElementTypes);
            }
        }

        /// <summary>
        /// Returns the defaults (nothing found, no prompt, empty type) when there is no sheet
        /// client, no location, a sheet id of Guid.Empty, or no sheet in the document for that id.
        /// </summary>
        private static (bool found, bool preventMultiple, string existingElementTypes) FindReplaceableElementsAndTypes(ApplyActionInput input, Document document, string bookName, IWorksheetClient sheetClient)
        {
            if (sheetClient == null || input.TotalLocationCount == 0)
            {
                return (false, false, string.Empty);
            }

            var isFound = false;
            var shouldPrompt = false;
            var existingTypes = string.Empty;
            Guid sheetId = sheetClient.GetSheetId();
            if (sheetId != Guid.Empty)
            {
                var sheet = document.GetSheet(sheetId);
                if (sheet != null)
                {
                    var definition = sheet.GetDefinition<ReportSheetDefinition>();
                    // Several locations are compared pairwise with identities; a single location
                    // is compared against every identity.
                    if (input.TotalLocationCount > 1)
                    {
                        (isFound, shouldPrompt, existingTypes) = FindForMultipleLocations(input, definition);
                    }
                    else
                    {
                        (isFound, shouldPrompt, existingTypes) = FindForSingleLocation(input, bookName, sheet, definition);
                    }
                }
            }
            return (isFound, shouldPrompt, existingTypes);
                   
        }

        /// <summary>
        /// Pairs identities with resolved locations by position; Zip stops at the shorter sequence,
        /// so extra identities or locations are not checked. For each pair whose part holds
        /// ReportCriteria, an existing identity of the same element type counts as found unless it
        /// is an InjectedElementIdentity.
        /// </summary>
        private static (bool, bool, string) FindForMultipleLocations(ApplyActionInput input, ReportSheetDefinition definition)
        {
            bool isFound = false;
            bool shouldPrompt = false;
            string existingTypes = string.Empty;
            var identityAndLocationPairs = input.EntityIdentityInfoList.Zip(LocationManager.Instance.GetLocations(input.Locations), 
                                                                            (e, l) => (e, l));

            foreach (var pair in identityAndLocationPairs)
            {
                EntityIdentityInfo lookupIdentity = pair.e;
                var entityLocation = pair.l;
                var part = definition.GetPart(entityLocation);
                if (part?.Content is ReportCriteria criteria)
                {
                    var existingIdentity = criteria.GetElementSet(input.Instance).ElementIdentities()
                        .FirstOrDefault(ei => ei.ElementType.Equals(lookupIdentity.Identity.ElementType));
                    bool isCurrentFound = existingIdentity != null && !(existingIdentity is InjectedElementIdentity);

                    // Found accumulates over pairs. Example: with pairs (A at L1) and (B at L2),
                    // where only L2 already holds an element of B's type, isFound becomes true at
                    // the second pair, and shouldPrompt is set only if B prevents multiples per
                    // coordinate.
                    isFound |= isCurrentFound;
                    if (isCurrentFound && lookupIdentity.PreventMultiplePerCoordinate)
                    {
                        shouldPrompt = true;
                        existingTypes = lookupIdentity.Identity.ElementType.Name;
                        break;
                    }
                }
            }
            return (isFound, shouldPrompt, existingTypes);
        }

        /// <summary>
        /// Checks every identity against the part at the first location's cell, rebuilt from its
        /// row and column on this sheet and book.
        /// </summary>
        private static (bool, bool, string) FindForSingleLocation(ApplyActionInput input, string bookName, Sheet sheet, ReportSheetDefinition definition)
        {
            bool isFound = false;
            bool shouldPrompt = false;
            string existingType = string.Empty;
            //In some cases, the "Sub actions"/groups are queued after the entity apply, meaning the identities may indicate a group identity, but it has yet to 
            // be applied to the workbook. We will skip this check in that case.
            if (input.IsReportGroupApplySubAction)
            {
                return (isFound, shouldPrompt, existingType);
            }
            var cellAddress = LocationHelper.GetCellAddress(input.Locations.First());
            var reportPart = definition.GetPart(LocationHelper.GetLocation(bookName, sheet.Id, cellAddress.Row, cellAddress.Column));

            if (reportPart?.Content is ReportCriteria criteria)
            {
                // check if we are applying multiple entities in the identity list but there is only a single existing entity of the same type
                // i.e. we are applying an account and an account group to a location where there already exist an account, and that location 
                // prevents multiple accounts
                foreach(var entityIdentityInfo in input.EntityIdentityInfoList)
                {
                    // This is break, not continue, so identities after the first group identity
                    // are not checked either.
                    if (entityIdentityInfo.IsGroup) // grouping information is not available until group data is applied which happens after this check
                    {
                        break;
                    }
                    var existingIdentity = criteria.GetElementIdentities(input.Instance).FirstOrDefault(ei => ei.ElementType.Equals(entityIdentityInfo.Identity.ElementType));
                    var isInjectedElementIdentity = existingIdentity is InjectedElementIdentity;
                    // Injected identities do not count as existing elements.
                    if (existingIdentity != null && !isInjectedElementIdentity)
                    {
                        isFound = true;
                        if (entityIdentityInfo.PreventMultiplePerCoordinate)
                        {
                            shouldPrompt = true;
                            existingType = entityIdentityInfo.Identity.ElementType.Name;
                            break;
                        }
                    }
                }
            }
            return (isFound, shouldPrompt, existingType);
        }
    }
}
