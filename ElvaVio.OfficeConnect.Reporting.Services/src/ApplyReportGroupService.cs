/*
 * Applies a report group, meaning a set of selected report elements, along a row or a column of
 * the active worksheet. Apply reads the active workbook, its data session and the report date. If
 * the input has selected locations, it may prompt to remove an existing hierarchy there, then runs
 * a list of business rules that stops at the first failure, then checks the group fits within the
 * sheet's row and column limits. Only after these checks does it build a rows or columns action,
 * execute it and, on success, write the resulting content to the grid. Validate and IsApplyAllowed
 * run the same rule list against an empty action input, while the drag-time overloads always pass.
 * The workbookClient field is shared state, and Apply and ValidateInternal each set it before
 * GetActiveDocumentAndSheet reads it.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services.Validations.Apply;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class ApplyReportGroupService :
        IApplyReportPartContent<ReportGroupApplyInput>
    {
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly DocumentManager documentManager;
        private readonly IApplyUserClient userClient;
        private readonly ApplicationSession applicationSession;
        private readonly IReportElementResultProvider reportElementResultProvider;
        /// <summary>
        /// Set only by Apply and read later in the same call, so it holds the locations of the most
        /// recent Apply.
        /// </summary>
        private IEnumerable<ILocationInfo> locationsToApply;
        /// <summary>
        /// Set from the active workbook by Apply and by validation. GetActiveDocumentAndSheet reads
        /// it, so it holds whichever workbook was active at the last such call.
        /// </summary>
        private IWorkbookClient workbookClient;
        /// <summary>
        /// The constructor always assigns this field, so the null initializer never survives
        /// construction.
        /// </summary>
        private readonly IReportHierarchyService reportHierarchyService = null;

        public ReportGroupApplyInput DataToApply { get; private set; }

        public ApplyReportGroupService(
            ISpreadsheetApplicationClient applicationClient,
            DocumentManager documentManager, IApplyUserClient userClient,
            ApplicationSession applicationSession,
            IReportElementResultProvider reportElementResultProvider,
            IReportHierarchyService reportHierarchyService)
        {
            this.applicationClient = applicationClient 
                ?? throw new ArgumentNullException(nameof(applicationClient));
            this.documentManager = documentManager
                ?? throw new ArgumentNullException(nameof(documentManager));
            this.userClient = userClient 
                ?? throw new ArgumentNullException(nameof(userClient));
            this.applicationSession = applicationSession 
                ?? throw new ArgumentNullException(nameof(applicationSession));
            this.reportElementResultProvider = reportElementResultProvider 
                ?? throw new ArgumentNullException(nameof(reportElementResultProvider));
            // Without an injected hierarchy service, a default one is built from the location
            // manager of the workbook active at construction time, and it stays bound to that
            // workbook.
            this.reportHierarchyService = reportHierarchyService 
                ?? new ReportHierarchyService(this.documentManager, this.applicationClient.GetActiveWorkbookClient().LocationManager);
        }

        /// <summary>
        /// Passes null so the main constructor builds the default hierarchy service.
        /// </summary>
        public ApplyReportGroupService(
            ISpreadsheetApplicationClient applicationClient,
            DocumentManager documentManager, IApplyUserClient userClient,
            ApplicationSession applicationSession,
            IReportElementResultProvider reportElementResultProvider)
            : this(applicationClient, documentManager, userClient, applicationSession, reportElementResultProvider, null)
        { }

        /// <inheritdoc/>
        public bool CanApply(IEnumerable<ILocationInfo> locations,
            ReportGroupApplyInput dataToApply)
        {
            // In ReportGroups we allow user to drag label in case there is no ReportGroup created
            return true;
        }

        /// <inheritdoc/>
        public bool CanApply(IEnumerable<ILocationInfo> locations)
        {
            // The location-only check also always passes; rules are checked only by
            // IsApplyAllowed, the Validate overload that takes input, and Apply.
            return true;
        }

        public bool IsApplyAllowed(IEnumerable<ILocationInfo> locations,
            ReportGroupApplyInput dataToApply)
        {
            // A null input throws instead of returning false.
            if (dataToApply == null) throw new ArgumentNullException(nameof(dataToApply));
            // As a side effect, ValidateInternal replaces workbookClient with the workbook that is
            // active now.
            var validateResult = ValidateInternal(locations, dataToApply);
            return validateResult.IsValid;
        }

        public RuleResult Validate(IEnumerable<ILocationInfo> locations,
            ReportGroupApplyInput dataToApply)
        {
            if (dataToApply == null) throw new ArgumentNullException(nameof(dataToApply));
            return ValidateInternal(locations, dataToApply);
        }

        /// <inheritdoc/>
        public RuleResult Validate(IEnumerable<ILocationInfo> locations)
        {
            // This is used for dragging label drag/drop however in ReportGroup, we decide at apply time
            //   if it's valid to apply.
            return new RuleResult()
            {
                IsValid = true,
                ErrorMessage = String.Empty
            };
        }

        /// <inheritdoc/>
        public void Apply(IEnumerable<ILocationInfo> locations, ReportGroupApplyInput dataToApply)
        {
            locationsToApply = locations ?? throw new ArgumentNullException(nameof(locations));
            // DataToApply must be set before WarnForFailedBusinessRule, which hands the property,
            // not the parameter, to AtLeastOneElementSelectedRule.
            DataToApply = dataToApply ?? throw new ArgumentNullException(nameof(dataToApply));

            TimingEventSource.Log.EventStarted(EventType.ApplyReportGroup, dataToApply.DisplayName);

            // Must be assigned before GetActiveDocumentAndSheet, which reads this field rather
            // than taking a parameter.
            workbookClient = applicationClient.GetActiveWorkbookClient();
            var dataSession = applicationSession.GetDataSession(workbookClient.Identity);
            var dataAdapterId = dataSession.DataInstance.DataAdapterId;

            TimingEventSource.Log.SubEventStarted(EventType.ApplyReportGroup, EventType.PreApplyProcessing, DataToApply.DisplayName);
            var worksheetClient = workbookClient.GetActiveWorksheetClient();
            // document is null when the manager holds none for this workbook, and sheet is then
            // null too.
            var (document, sheet) = GetActiveDocumentAndSheet(worksheetClient);
            var reportDate = ApplyReportPartContentHelper.GetValidReportDate(documentManager, 
                dataSession, applicationClient);
            var areDatesRelative = ApplyReportPartContentHelper.AreDatesRelativeByDefault(document, reportDate);

            // This input only feeds the business rules; the action itself uses the separate input
            // built by ToReportGroupApplyActionInput below.
            ApplyActionInput ruleInput = dataToApply.SelectedElements.ToApplyActionInputCore(
                false, reportDate, areDatesRelative, dataSession, reportElementResultProvider);

            // Exiting earlier if user select not to continue the Apply operation
            if (!dataToApply.SelectedLocations.IsNullOrEmpty()
                && !ApplyReportPartContentHelper.ConditionallyPromptAndRemoveHierarchy(
                    worksheetClient, applicationClient.DialogClient, reportHierarchyService,
                    dataToApply.SelectedLocations, workbookClient.LocationManager, document))
            {
                // A false result from the hierarchy prompt ends Apply before any business rule
                // runs; with no selected locations the prompt is skipped entirely.
                return;
            }

            // Any failing rule has already shown its message through userClient, so Apply just
            // stops here.
            if (!WarnForFailedBusinessRule(document, sheet, locationsToApply, ruleInput, dataToApply.GroupApplyType))
            {
                return;
            }

            var applyReportGroupToApply = dataToApply.ToReportGroupApplyActionInput(applicationClient, reportDate, areDatesRelative, dataSession, reportElementResultProvider);
            // The limit rule is given the group's total element count together with the sheet's
            // last used and maximum rows and columns.
            var businessRule = new RowOrColumnLimitsExceededRule(locationsToApply, true,
                                                                 applyReportGroupToApply.TotalCount,
                                                                 worksheetClient.LastUsedRow,
                                                                 worksheetClient.LastUsedColumn,
                                                                 worksheetClient.MaximumNumberOfRows,
                                                                 worksheetClient.MaximumNumberOfColumns);

            var result = businessRule.IsValid();
            if (!result.IsValid)
            {
                // Unlike the other rules, this message goes through the application's DialogClient
                // rather than userClient.
                applicationClient.DialogClient.ShowMessage(result.ErrorMessage);
                return;
            }

            TimingEventSource.Log.SubEventCompleted(EventType.ApplyReportGroup, EventType.PreApplyProcessing, DataToApply.DisplayName);

            IAction action;
            // Only the row identity selects the rows action; any other target identity takes the
            // columns branch.
            if (applyReportGroupToApply.StartLocation.TargetIdentity == LocationInfo.RowLocationInfoIdentity)
            {
                action = new
                    ApplyReportGroupToRowsAction(workbookClient, documentManager,
                                                 applyReportGroupToApply, dataAdapterId, 
                                                 dataSession.DataInstance, reportDate);
            }
            else
            {
                action = new
                    ApplyReportGroupToColumnsAction(workbookClient, documentManager,
                                                    applyReportGroupToApply, dataAdapterId, 
                                                    dataSession.DataInstance, reportDate);

            }

            TimingEventSource.Log.SubEventStarted(EventType.ApplyReportGroup, EventType.ApplyReportGroupAction, DataToApply.DisplayName);
            var actionResult = action.Execute();
            TimingEventSource.Log.SubEventCompleted(EventType.ApplyReportGroup, EventType.ApplyReportGroupAction, DataToApply.DisplayName);

            TimingEventSource.Log.SubEventStarted(EventType.ApplyReportGroup, EventType.PostActionContentRefresh, DataToApply.DisplayName);
            // Other end states skip the grid refresh, but the refresh and overall timing events
            // are still completed.
            if (actionResult.EndState == ActionEndState.Success)
            {
                // The action's results are read by casting it to IApplyResult, which throws
                // InvalidCastException if the action type does not implement it.
                DisplayContentToGridSurface(
                    documentManager.GetOrCreateReportingDocument(
                        workbookClient, reportDate, dataAdapterId),
                    ((IApplyResult)action).Result,
                    applyReportGroupToApply,
                    workbookClient,
                    dataSession);
            }
            TimingEventSource.Log.SubEventCompleted(EventType.ApplyReportGroup, EventType.PostActionContentRefresh, DataToApply.DisplayName);

            TimingEventSource.Log.EventCompleted(EventType.ApplyReportGroup, dataToApply.DisplayName);
        }

        private bool WarnForFailedBusinessRule(Document document,
            Sheet sheet, IEnumerable<ILocationInfo> locations,
            ApplyActionInput input, ReportGroupApplyType groupApplyType)
        {
            // Returns true only when every rule passes; the first failure shows its message and
            // stops the loop, so at most one message is shown.
            var result = true;

            foreach (var businessRule in RetrieveAllRules(document, sheet, locations, input, groupApplyType, DataToApply))
            {
                var ruleResult = businessRule.IsValid();
                if (!ruleResult.IsValid)
                {
                    userClient.ShowMessage(ruleResult.ErrorMessage);
                    result = false;
                    break;
                }
            }

            return result;
        }

        private IEnumerable<IBusinessRule> RetrieveAllRules(Document document, Sheet sheet,
            IEnumerable<ILocationInfo> locations, ApplyActionInput input, ReportGroupApplyType groupApplyType,
            ReportGroupApplyInput dataToApply)
        {
            // Without a sheet, Guid.Empty is passed to the location rule.
            var sheetId = sheet == null ? Guid.Empty : sheet.Id;

            // These rules are common to Sibling and Children/Parent Validation
            var businessRules = new List<IBusinessRule>()
            {
                new SingleRowOrColumnSelectionRule(locations),
                new LocationInReportGroupRule(document, sheetId, locations),
                new AtLeastOneElementSelectedRule(dataToApply),
                new ReportGroupTimeRule(input)
            };
            // Every type other than Siblings gets the children/parent rule, so exactly five rules
            // are built in either case.
            if (groupApplyType == ReportGroupApplyType.Siblings)
            {
                businessRules.Add(new ReportGroupSiblingSelectionRule(input, groupApplyType));
            }
            else
            {
                businessRules.Add(new ReportGroupChildrenParentValidationRule(input, groupApplyType));
            }

            return businessRules;
        }

        private RuleResult ValidateInternal(IEnumerable<ILocationInfo> locations,
            ReportGroupApplyInput dataToApply)
        {
            // Uses the workbook that is active now.
            workbookClient = applicationClient.GetActiveWorkbookClient();
            var worksheetClient = workbookClient.GetActiveWorksheetClient();
            var (document, sheet) = GetActiveDocumentAndSheet(worksheetClient);

            // Validation uses a new empty ApplyActionInput, not one built from the selected
            // elements as in Apply, so the time and sibling or children rules judge a default
            // input here.
            var input = new ApplyActionInput();

            foreach (IBusinessRule businessRule in 
                RetrieveAllRules(document, sheet, locations, input, dataToApply.GroupApplyType, dataToApply))
            {
                var result = businessRule.IsValid();
                if (!result.IsValid)
                {
                    // The first failing rule's result is returned unchanged, including its error
                    // message.
                    return result;
                }
            }

            return new RuleResult() 
            { 
                IsValid = true,
                ErrorMessage = String.Empty
            };
        }

        private (Document document, Sheet sheet) 
            GetActiveDocumentAndSheet(IWorksheetClient worksheetClient)
        {
            // Uses the workbookClient field, so the caller must have set it first.
            var document = documentManager.GetDocument(workbookClient);
            // The null-conditional keeps a missing document from throwing; sheet is then null.
            var sheet = document?.GetSheet(worksheetClient.GetSheetId());
            return (document, sheet);
        }

        private void DisplayContentToGridSurface(Document document,
            IEnumerable<ApplyResultInfo> elements, ReportGroupInputToAction dataToApply,
            IWorkbookClient workbookClient, DataSession dataSession)
        {
            IContentService contentService = new ContentService(dataSession, document);

            // The grid content is described from the action's results before any cell is written.
            var gridSurface = contentService.GetDescription(elements);

            // Runs the grid write with screen updates suspended; TotalCount is passed so the
            // helper knows how many entries the group spans.
            applicationClient.ExecuteWithoutScreenUpdates(() =>
            {
                ApplyReportPartContentHelper.UpdateGridSurface(
                    dataToApply.TotalCount, gridSurface, elements, workbookClient);
            });
        }
    }
}
