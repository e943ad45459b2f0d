/*
 * Copies or cuts report definitions from the selected cells to a clipboard client and, on a cut,
 * removes them from the sheet. The public Copy and Cut entry points read the selection, order it
 * by cell address and pass it to the internal Copy. That method first runs the same business rules
 * that Validate and CanCopy expose. A valid selection becomes a CopyDefinitionInfo holding one
 * content entry per cell, plus the range's width and height. For a cut, the selection is then
 * checked for report groups and hierarchies, the user must confirm breaking them, and a chain of
 * remove actions runs before the cell contents are cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Spreadsheet;
using static ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions.DocumentManagerExtensions;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class CopyDefinitionService : ICopyDefinitionService
    {
        private readonly ApplicationSession applicationSession;
        /// <summary>
        /// Taken from the application session at construction and shared by validation, clipboard
        /// setup and the remove actions.
        /// </summary>
        private readonly DocumentManager documentManager;
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly IClipboardClient<CopyDefinitionInfo> clipboardClient;

        public CopyDefinitionService(
            ISpreadsheetApplicationClient applicationClient,
            ApplicationSession applicationSession,
            IClipboardClient<CopyDefinitionInfo> clipboardClient)
        {
            this.applicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.clipboardClient = clipboardClient ?? throw new ArgumentNullException(nameof(clipboardClient));
            this.documentManager = this.applicationSession.DocumentManager;
        }

        public void Copy()
        {
            this.Copy(false);
        }

        public void Cut()
        {
            this.Copy(true);
        }

        /// <summary>
        /// Timing events bracket the whole operation. The finally block closes the outer event even
        /// when reading the selection or copying throws, while the sub-event only completes once
        /// the selection has been read.
        /// </summary>
        public void Copy(bool isCutOperation)
        {
            var eventType = isCutOperation ? EventType.CutDefinition : EventType.CopyDefinition;
            var subEventType = EventType.GetSelectedLocations;

            try
            {
                TimingEventSource.Log.EventStarted(eventType, string.Empty);
                TimingEventSource.Log.SubEventStarted(eventType, subEventType, string.Empty);
                ILocationProvider locationProvider = this.applicationClient.LocationProvider;
                IEnumerable<ILocationInfo> selectedLocations = locationProvider.GetSelectedLocations();
                // GetWidthAndHeight later treats the first and last entries of this order as the
                // opposite corners of the range.
                selectedLocations = selectedLocations.OrderBy(LocationHelper.GetCellAddress);
                TimingEventSource.Log.SubEventCompleted(eventType, subEventType, string.Empty);
                this.Copy(selectedLocations, isCutOperation);
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(eventType, string.Empty);
            }
        }

        /// <summary>
        /// Does nothing when any rule fails or when the active workbook has no document. The
        /// clipboard is filled for copy and cut alike, before any removal, so a cut the user
        /// cancels has to clear it again.
        /// </summary>
        internal void Copy(IEnumerable<ILocationInfo> locations, bool isCutOperation)
        {
            if (!this.CanCopy(locations, isCutOperation))
            {
                return;
            }

            IWorkbookClient workbookClient = this.applicationClient.GetActiveWorkbookClient();
            Document document = this.documentManager.GetDocument(workbookClient);
            if (document == null)
            {
                return;
            }

            this.SetupClipBoard(locations, document, workbookClient, isCutOperation);
            if (isCutOperation)
            {
                bool containsGroups = false;
                // Maps the selection info to document locations, which the group lookup, the
                // hierarchy check and the remove actions work on.
                IEnumerable<Location> actualLocations = workbookClient.LocationManager.GetLocations(locations);
                // Keyed by group id, so a group touched by several selected cells is listed and
                // removed only once.
                Dictionary<Guid, ReportGroupInfo> reportGroupInfoDictionary = new Dictionary<Guid, ReportGroupInfo>();
                if (document != null && document.HasReportGroups())
                {
                    var reportGroupInfos = ReportGroupInfo.GetReportGroupInfos(
                        document,
                        actualLocations);
                    foreach (ReportGroupInfo groupInfo in reportGroupInfos)
                    {
                        if (groupInfo?.Group != null)
                        {
                            reportGroupInfoDictionary[groupInfo.Group.Id] = groupInfo;
                        }
                    }
                }

                // The sheet is taken from the first selected location only.
                var sheet = document.GetSheet(
                    LocationHelper.GetSheetInfo(locations.First()).SheetKey);

                var reportSheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();

                var reportHierarchyService = new ReportHierarchyService(
                    this.documentManager,
                    workbookClient.LocationManager);

                var hierarchyContentMatrix = reportHierarchyService.ContainsHierarchy(
                    reportSheetDefinition,
                    actualLocations);

                bool isGroupSelected = reportGroupInfoDictionary.Any();
                // Both checks have already been evaluated, so the non-short-circuit operator only
                // combines them. Cancelling clears the clipboard and returns, so nothing is
                // removed and nothing is left to paste.
                if (isGroupSelected | hierarchyContentMatrix)
                {
                    if (!this.applicationClient.DialogClient.GetOkCancelInput(
                        Strings.RemoveGroupsAndHierarchiesMessage))
                    {
                        clipboardClient.Clear();
                        return;
                    }

                    // After confirmation this flag also covers the case where only a hierarchy was
                    // found. When the user is never asked, the group dictionary is empty, so no
                    // groups are passed on.
                    containsGroups = true;
                }

                this.CreateAndExecuteActions(
                    this.documentManager,
                    document,
                    sheet,
                    workbookClient,
                    actualLocations,
                    reportGroupInfoDictionary.Values,
                    containsGroups,
                    hierarchyContentMatrix);
            }
        }

        /// <summary>
        /// CanCopy and Validate run the same rule chain; CanCopy keeps only the verdict, while
        /// Validate also returns the failing rule's message.
        /// </summary>
        public bool CanCopy(IEnumerable<ILocationInfo> locations, bool isCutOperation)
        {
            return ValidateInternal(locations, isCutOperation).IsValid;
        }

        public RuleResult Validate(IEnumerable<ILocationInfo> locations, bool isCutOperation)
        {
            return ValidateInternal(locations, isCutOperation);
        }

        private void ClearContent(
            IEnumerable<Location> locations,
            IWorkbookClient workbookClient,
            Document document)
        {
            // Skips the clear when nothing was removed.
            if (locations.Any())
            {
                ClearContentHelper.ClearContent(
                    this.applicationClient,
                    workbookClient,
                    document,
                    locations,
                    this.documentManager);
            }
        }

        /// <summary>
        /// Rules are listed in the order they are checked: selection, location type, sheet count,
        /// contiguity, and then report definition existence. Cut and copy differ only in the
        /// contiguity message and in the flag handed to the definition rule.
        /// </summary>
        private IEnumerable<IBusinessRule> RetrieveRules(IEnumerable<ILocationInfo> locations, bool isCutOperation)
        {
            IWorkbookClient workbookClient = this.applicationClient.GetActiveWorkbookClient();
            Document document = this.documentManager.GetDocument(workbookClient);

            List<IBusinessRule> rules = new List<IBusinessRule>
            {
                new LocationSelectionRule(
                    locations),
                new LocationTypeValidationRule(
                    locations),
                new MultipleSheetSelectionRule(
                    workbookClient.CountOfSheetsSelected),
                isCutOperation
                    ? new ContiguousLocationsRule(
                        locations,
                        Strings.CuttingNoncontiguousCellRangeNotAllowed,
                        true,
                        false)
                    : new ContiguousLocationsRule(
                        locations,
                        Strings.CopyingNoncontiguousCellRangeNotAllowed,
                        true,
                        false),
                new ReportDefinitionExistRule(
                    document,
                    workbookClient.LocationManager,
                    locations,
                    isCutOperation)
            };

            return rules;
        }

        /// <summary>
        /// Stops at the first failing rule and returns its result; later rules are not evaluated.
        /// When every rule passes, a valid result with an empty message is returned.
        /// </summary>
        private RuleResult ValidateInternal(IEnumerable<ILocationInfo> locations, bool isCutOperation)
        {
            IEnumerable<IBusinessRule> rules = this.RetrieveRules(locations, isCutOperation);
            foreach (IBusinessRule rule in rules)
            {
                RuleResult ruleResult = rule.IsValid();
                if (!ruleResult.IsValid)
                {
                    return ruleResult;
                }
            }

            return new RuleResult
            {
                IsValid = true,
                ErrorMessage = string.Empty,
            };
        }

        /// <summary>
        /// Pairs the n-th resolved location with the n-th selected location info. Each one gets an
        /// entry holding its report criteria, its report label, or no content when the cell has no
        /// part or another kind of content. The list therefore has one entry per resolved location.
        /// </summary>
        private static List<ReportPartContent> GetReportPartContents(
            IEnumerable<ILocationInfo> locations,
            Document document,
            IWorkbookClient workbookClient)
        {
            var reportSheetDefinition = document.GetReportSheetDefinition(
                workbookClient.GetActiveWorksheetClient());
            List<ReportPartContent> reportPartContents = new List<ReportPartContent>();
            ILocationInfo[] locationInfoArray = locations.ToArray();
            int locationInfoArrayIdx = 0;
            foreach (var location in workbookClient.LocationManager.GetLocations(locationInfoArray))
            {
                ReportPartContent reportPartContent = null;
                var currentSelectedLocation = locationInfoArray[locationInfoArrayIdx++];
                var reportPart = reportSheetDefinition.GetPart(location);
                if (reportPart?.Content is ReportCriteria)
                {
                    reportPartContent = new ReportPartContent(
                        currentSelectedLocation,
                        (ReportCriteria)reportPart.Content);
                }
                else if (reportPart?.Content is ReportLabel)
                {
                    reportPartContent = new ReportPartContent(
                        currentSelectedLocation,
                        (ReportLabel)reportPart.Content);
                }
                else
                {
                    reportPartContent =
                        new ReportPartContent(currentSelectedLocation);
                }

                reportPartContents.Add(reportPartContent);
            }

            return reportPartContents;
        }

        /// <summary>
        /// For a range from B2 to D5, columns run from 2 to 4 and rows from 2 to 5, giving a width
        /// of 3 and a height of 4.
        /// </summary>
        private static (int width, int height) GetWidthAndHeight(IList<ILocationInfo> locations)
        {
            var start = LocationHelper.GetCellAddress(locations.First());
            var end = LocationHelper.GetCellAddress(locations.Last());
            var columnCount = end.Column - start.Column + 1;
            var rowCount = end.Row - start.Row + 1;
            return (columnCount, rowCount);
        }

        private void SetupClipBoard(
            IEnumerable<ILocationInfo> locations,
            Document document,
            IWorkbookClient workbookClient,
            bool isCutOperation)
        {
            // Clearing first means that a failure while building the contents leaves an empty
            // clipboard rather than the previous copy.
            clipboardClient.Clear();
            List<ReportPartContent> reportPartContents = GetReportPartContents(
                locations,
                document,
                workbookClient);
            var (width, height) = GetWidthAndHeight(locations.ToList());
            this.clipboardClient.SetData(
                new CopyDefinitionInfo
                {
                    IsCutOperation = isCutOperation,
                    ReportDefinitions = reportPartContents,
                    Height = height,
                    Width = width,
                });
        }

        /// <summary>
        /// An existing hierarchy is removed first, and if that does not succeed the method returns
        /// with nothing else removed. Content and group removal then run together in a
        /// CutElementsAction. Only on success are cells cleared, and only at the locations the
        /// content action reports as removed.
        /// </summary>
        private void CreateAndExecuteActions(
            DocumentManager documentManager,
            Document document,
            global::ElvaVio.OfficeConnect.DocumentModel.Sheet sheet,
            IWorkbookClient workbookClient,
            IEnumerable<Location> locations,
            IEnumerable<ReportGroupInfo> reportGroupInfos,
            bool breakGroupsAndHierarchies,
            bool containsHierarchies)
        {
            var withRemoveContentAction = new RemoveReportPartContentsAction(
                documentManager,
                document,
                workbookClient.LocationManager,
                locations);

            ActionResult actionResult;

            // Hierarchies are removed only when the user confirmed breaking them and the selection
            // contains one.
            if (breakGroupsAndHierarchies)
            {
                if (containsHierarchies)
                {
                    var removeHierarchyAction =
                        new RemoveHierarchyAction(
                            documentManager,
                            document,
                            sheet,
                            locations);
                    actionResult = removeHierarchyAction.Execute();
                    if (actionResult.EndState != ActionEndState.Success)
                    {
                        return;
                    }
                }
            }

            var removeGroupsAction =
                new RemoveReportGroupsAction(documentManager, document, reportGroupInfos);

            var copyAndDeleteActions = new CutElementsAction(
                withRemoveContentAction,
                removeGroupsAction,
                breakGroupsAndHierarchies);

            actionResult = copyAndDeleteActions.Execute();
            if (actionResult.EndState == ActionEndState.Success)
            {
                this.ClearContent(
                    withRemoveContentAction.RemovedContentLocations,
                    workbookClient,
                    document);
            }
        }
    }
}
