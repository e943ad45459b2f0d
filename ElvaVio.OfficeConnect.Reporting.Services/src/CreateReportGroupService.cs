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
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// The actual implementation of <see cref="ICreateReportGroupService"/>.
    /// </summary>
    public class CreateReportGroupService : ICreateReportGroupService
    {
        private readonly DocumentManager documentManager;
        private readonly IWorkbookClient workbookClient;
        private readonly DataInstance dataInstance;
        private readonly IReportElementResultProvider elementsProvider;
        private readonly DataSession dataSession;
        private readonly IReportHierarchyService reportHierarchyService;
        private IEnumerable<Location> actualLocations;
        private IEnumerable<ReportPart> reportParts;
        private IEnumerable<ReportElementIdentity> enabledElements;
        private IEnumerable<ReportElementIdentity> disabledElements;
        private EntityIdentity parentEntity;

        /// <summary>
        /// Initializes a new instance of the CreateReportGroupService class.
        /// </summary>
        /// <param name="applicationSession"><see cref="ApplicationSession"/> for the workbook.</param>
        /// <param name="workbookClient">Workbook client interface.</param>
        /// <param name="elementsProvider">Element provider.</param>
        /// <param name="reportHierarchyService">Report hierarchy service</param>
        public CreateReportGroupService(
            ApplicationSession applicationSession,
            IWorkbookClient workbookClient,
            IReportElementResultProvider elementsProvider,
            IReportHierarchyService reportHierarchyService)
        {
            if (applicationSession == null)
            {
                throw new ArgumentNullException("applicationSession");
            }

            this.workbookClient = workbookClient ?? throw new ArgumentNullException("workbookClient");
            this.elementsProvider = elementsProvider ?? throw new ArgumentNullException("elementsProvider");
            this.reportHierarchyService = reportHierarchyService ?? throw new ArgumentNullException("reportHierarchyService");

            documentManager = applicationSession.DocumentManager;
            this.dataSession = applicationSession.GetDataSession(this.workbookClient.Identity);
            this.dataInstance = this.dataSession.DataInstance;
        }

        /// <summary>
        /// This runs locations through every business rule in this service.
        /// </summary>
        /// <param name="locationInfos">Locations to create report group with.</param>
        /// <returns>
        /// Rule result that returns whether the locations passed all rules or outputs
        /// the first that it failed on.
        /// </returns>
        public RuleResult Validate(IEnumerable<ILocationInfo> locationInfos)
        {
            // The selection's count before any resolution; the rules below compare it against
            // parts and elements found, so a mismatch means some location had no single element.
            int locationCount = locationInfos.Count();

            // Stored for Execute, which needs the same resolved locations to test and remove
            // existing groupings.
            this.actualLocations = this.workbookClient.LocationManager.GetLocations(locationInfos);

            Document document = this.documentManager.GetDocument(this.workbookClient.GetDocumentId());
            IWorksheetClient worksheetClient = this.workbookClient.GetActiveWorksheetClient();
            Sheet sheet = document?.GetSheet(worksheetClient.GetSheetId());
            if (sheet == null)
            {
                // A missing document or sheet reports the no-elements error, since nothing on the
                // sheet can be grouped.
                return new RuleResult { ErrorMessage = Strings.CreateGroupsNoOrMultipleElementsError, IsValid = false };
            }

            // Stops at the first location without a report part, so a shorter list than
            // locationCount signals an unsupported location.
            this.reportParts = GetReportParts(this.actualLocations, sheet);

            var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();

            IBusinessRule contiguousLocationsRule = new RowColumnSelectionRule(locationInfos);
            IBusinessRule noElementsRule = new NoElementsBusinessRule(locationCount, this.reportParts);
            // These two checks run before element identities are read, because that step needs
            // every part to be present and non-null.
            RuleResult result = WarnForFailedBusinessRule(new[] { contiguousLocationsRule, noElementsRule });
            if (!result.IsValid)
            {
                return result;
            }

            // One identity list per part is flattened here; later rules and Execute all share this
            // list.
            this.enabledElements = GetReportElementIdentities(this.reportParts);

            int elementsCount = this.enabledElements.Count();
            // Each location must resolve to exactly one element; for example three rows yielding
            // four elements fail here.
            IBusinessRule sameElementsCountRule = new MultipleElementsPerLocationRule(locationCount, elementsCount);
            IBusinessRule nonContiguousRule = new ContiguousLocationsRule(locationInfos, Strings.CreateGroupsNoncontiguousRowsOrColumnsError, false);
            IBusinessRule duplicateElementsRule = new DuplicateElementsRule(this.enabledElements);
            IBusinessRule hierarchyBusinessRule = new LocationsInReportGroupRule(document, sheet.Id, this.actualLocations, Strings.CreateGroupsExistingGroupLocationError);
            IBusinessRule timeElementRule = new TimeElementRule(this.enabledElements);
            IBusinessRule unsupportedElementsRule = new UnsupportedElementsRule(this.enabledElements, this.elementsProvider);

            // Give the user a warning regarding the reason(s) this is not allowed.
            result = WarnForFailedBusinessRule(new List<IBusinessRule>
                                               {
                                                   sameElementsCountRule,
                                                   contiguousLocationsRule,
                                                   nonContiguousRule,
                                                   duplicateElementsRule,
                                                   hierarchyBusinessRule,
                                                   timeElementRule,
                                                   unsupportedElementsRule
                                               });

            if (!result.IsValid)
            {
                return result;
            }

            // Preexecution preparation
            this.disabledElements = this.GetDisabledElements(this.enabledElements);
            // Safe to take First because the count rule guaranteed at least one element per
            // location; the sibling rule makes this parent common to all.
            this.parentEntity = this.elementsProvider.GetNode(this.enabledElements.First()).Parent.Value.Id;

            // Validate must succeed before Execute, which relies on the fields set above.
            return new RuleResult { IsValid = true, ErrorMessage = string.Empty };
        }

        /// <summary>
        /// Instantiates and executes the action.
        /// </summary>
        public void Execute()
        {
            // The document and sheet are fetched again because the user may have changed the
            // active sheet since validation.
            Document document = this.documentManager.GetDocument(this.workbookClient.GetDocumentId());
            IWorksheetClient worksheetClient = this.workbookClient.GetActiveWorksheetClient();
            Sheet sheet = document?.GetSheet(worksheetClient.GetSheetId());
            ReportSheetDefinition sheetDefinition = sheet?.GetDefinition<ReportSheetDefinition>();

            // If there are conflicting groups find and remove them.
            if (this.reportHierarchyService.ContainsHierarchy(sheetDefinition, this.actualLocations))
            {
                // Present warning to user that Sheet's existing grouping would be reset if they proceed.
                if (!this.workbookClient.DialogClient.GetOkCancelInput(Strings.RemoveHierarchyMessage))
                {
                    // Cancelling leaves the sheet untouched and creates no group.
                    return;
                }

                // Existing grouping is removed first so the new group does not overlap it.
                this.reportHierarchyService.RemoveHierarchy(document, sheet, this.actualLocations);
            }

            var createReportGroupAction = new CreateReportGroupAction(
                this.workbookClient,
                this.documentManager,
                this.dataInstance,
                this.parentEntity,
                this.enabledElements,
                this.disabledElements,
                this.reportParts);

            // Uses the state captured during Validate, not the sheet's current selection.
            createReportGroupAction.Execute();
        }

        /// <summary>
        /// Gets a list of the report parts from the list of locations passed in.
        /// </summary>
        /// <param name="locations">List of locations selected.</param>
        /// <param name="sheet">Sheet containing the locations.</param>
        /// <returns>List of report parts that exist in the selected locations.</returns>
        private static IEnumerable<ReportPart> GetReportParts(IEnumerable<Location> locations, Sheet sheet)
        {
            var reportParts = new List<ReportPart>();

            foreach (var location in locations)
            {
                // If we ever encounter unsupported parts then stop parsing through the list.
                var reportPart = sheet.GetReportPart(location);
                
                if (reportPart == null)
                {
                    // Parts after an unsupported location are dropped, making the count check fail
                    // instead of grouping a partial selection.
                    break;
                }

                reportParts.Add(reportPart);
            }

            return reportParts;
        }

        /// <summary>
        /// Get the disabled elements in a report group.
        /// </summary>
        /// <param name="elements">List of report elements in a group.</param>
        /// <returns>List of disabled elements.</returns>
        private IEnumerable<ReportElementIdentity> GetDisabledElements(IEnumerable<ReportElementIdentity> elements)
        {
            // Assumes all elements share this parent, which the sibling rule has already checked.
            ReportElementNode parentNode = this.elementsProvider.GetNode(elements.First()).Parent;

            IEnumerable<ReportElementIdentity> potentialDisabledElements =
                parentNode.Children.Select(x => x.Value.Id as ReportElementIdentity);

            // Siblings outside the selection become the disabled elements; children whose ids are
            // not report element identities are skipped.
            return potentialDisabledElements.Where(x => x != null && !elements.Contains(x));
        }

        /// <summary>
        /// Gets a list of <see cref="ReportElementIdentity"/> for all of the report parts.
        /// </summary>
        /// <param name="reportParts">List of report parts to retrieve the elements for.</param>
        /// <returns>
        /// A list of report element identities.
        /// </returns>
        private IEnumerable<ReportElementIdentity> GetReportElementIdentities(IEnumerable<ReportPart> reportParts)
        {
            var reportElementIdentities = new List<ReportElementIdentity>();

            foreach (var reportPart in reportParts)
            {
                // Only child-level identities are taken for each part.
                var identities = reportPart.Criteria.GetElementIdentities(this.dataInstance, ReportElementFilterOptions.Enabled);

                reportElementIdentities.AddRange(identities);
            }

            return reportElementIdentities;
        }

        /// <summary>
        /// Takes a list of rules, performs them, and returns the first failed result or a valid result.
        /// </summary>
        /// <param name="rules">List of rules to execute.</param>
        /// <returns>Returns the first result that failed.</returns>
        private static RuleResult WarnForFailedBusinessRule(IEnumerable<IBusinessRule> rules)
        {
            // An empty rule list yields a valid result here, unlike Run, which throws.
            var result = new RuleResult { IsValid = true, ErrorMessage = string.Empty };
            foreach (var rule in rules)
            {
                result = rule.IsValid();

                if (!result.IsValid)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Represents a business rule that checks if there are no report elements in the selected locations.
        /// </summary>
        private class NoElementsBusinessRule : IBusinessRule
        {
            private int locationsCount;
            private IEnumerable<ReportPart> reportParts;

            public NoElementsBusinessRule(int locationsCount, IEnumerable<ReportPart> reportParts)
            {
                this.locationsCount = locationsCount;
                this.reportParts = reportParts;
            }

            /// <inheritdoc/>
            public RuleResult IsValid()
            {
                // Zero locations, a null list, or fewer parts than locations all count as having
                // no element to group.
                if (this.locationsCount == 0 ||
                    this.reportParts == null ||
                    this.reportParts.Count() != this.locationsCount)
                {
                    return new RuleResult { IsValid = false, ErrorMessage = Strings.CreateGroupsNoOrMultipleElementsError };
                }

                return new RuleResult { IsValid = true, ErrorMessage = string.Empty };
            }
        }

        /// <summary>
        /// Represents a business rule that asserts that every report part has only one element.
        /// </summary>
        private class MultipleElementsPerLocationRule : IBusinessRule
        {
            private int totalLocationsCount;
            private int totalElementsCount;

            public MultipleElementsPerLocationRule(int totalLocationsCount, int totalElementsCount)
            {
                this.totalLocationsCount = totalLocationsCount;
                this.totalElementsCount = totalElementsCount;
            }

            /// <inheritdoc/>
            public RuleResult IsValid()
            {
                var errorMessage = (string)null;

                // Equal totals are required; this cannot spot one location with two elements
                // offset by another with none, which the earlier part check covers.
                if (this.totalElementsCount != this.totalLocationsCount)
                {
                    errorMessage = Strings.CreateGroupsNoOrMultipleElementsError;
                }

                var isValid = errorMessage.IsNullOrEmpty();

                return new RuleResult { IsValid = isValid, ErrorMessage = errorMessage };
            }
        }

        /// <summary>
        /// Represents a business rule that asserts that there are no non-groupable or calendar element identities selected.
        /// </summary>
        private class TimeElementRule : IBusinessRule
        {
            private IEnumerable<ReportElementIdentity> reportElementIdentities;

            public TimeElementRule(IEnumerable<ReportElementIdentity> reportElementIdentities)
            {
                this.reportElementIdentities = reportElementIdentities;
            }

            public RuleResult IsValid()
            {
                var errorMessage = string.Empty;

                foreach (var elementIdentity in this.reportElementIdentities)
                {
                    // We cannot combine non summable elements or calendar elements.
                    if (!elementIdentity.ElementType.CanGroup)
                    {
                        errorMessage = Strings.CreateGroupsTimeElementError;
                        break;
                    }
                    else if (elementIdentity is ReportingCalendarElementTypeIdentity || elementIdentity is CalendarElementIdentity)
                    {
                        errorMessage = Strings.CreateGroupsTimeElementError;
                        break;
                    }
                }

                return new RuleResult { IsValid = errorMessage.IsNullOrEmpty(), ErrorMessage = errorMessage };
            }
        }

        /// <summary>
        /// Represents a business rule that checks if any unsupported entities were found in the locations.
        /// </summary>
        private class UnsupportedElementsRule : IBusinessRule
        {
            private IEnumerable<ReportElementIdentity> reportElementIdentities;
            private IReportElementResultProvider reportElementResultProvider;

            public UnsupportedElementsRule(IEnumerable<ReportElementIdentity> reportElementIdentities, IReportElementResultProvider elementsProvider)
            {
                this.reportElementIdentities = reportElementIdentities;
                this.reportElementResultProvider = elementsProvider;
            }

            public RuleResult IsValid()
            {
                ReportElementNode parent = null;
                var errorMessage = string.Empty;
                bool isValid = true;

                foreach (var entityIdentity in this.reportElementIdentities)
                {
                    ReportElementNode currentNode = this.reportElementResultProvider.GetNode(entityIdentity);

                    // Validate the node and that the node exists in the grid definition
                    if (currentNode == null)
                    {
                        isValid = false;
                        errorMessage = Strings.CreateGroupsUnknownElementsError;
                        break;
                    }

                    if (parent == null)
                    {
                        // The first element's parent becomes the reference against which all
                        // others are compared.
                        parent = currentNode.Parent;
                    }
                    else if (parent != currentNode.Parent)
                    {
                        // Is not a sibling to the first element
                        errorMessage = Strings.CreateGroupsSiblingError;
                        isValid = false;
                        break;
                    }
                }

                return new RuleResult { IsValid = isValid, ErrorMessage = errorMessage };
            }
        }
    }
}
